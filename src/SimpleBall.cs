using UnityEngine;

/// <summary>
/// A bare circle for PhysicsController.ResolveCollision(SimpleBall, SimpleBall): position and
/// velocity on the arena plane, mass and radius.
/// </summary>
public class SimpleBall {

    public Vector2 p;
    public Vector2 v;
    public float m = 1f;
    public float r = 0.5f;
}
