using UnityEngine;

/// <summary>
/// An area of the arena plane: the polygon its child line colliders bound. Bodies are told when
/// they enter, stay in and leave it. Leaving the floor makes a player fall; staying in a zone
/// with damagePerSecond hurts it.
/// </summary>
public class LineColliderGroup : MonoBehaviour {

    public bool isFloor;
    public float damagePerSecond;

    private LineCollider[] lineColliders;

    private void Awake() {
        lineColliders = GetComponentsInChildren<LineCollider>(true);
        if(!Singleton<PhysicsController>.IsNull) {
            Singleton<PhysicsController>.Instance.Register(this);
        }
    }

    private void OnDestroy() {
        if(!Singleton<PhysicsController>.IsNull) {
            Singleton<PhysicsController>.Instance.UnRegister(this);
        }
    }

    /// <summary>
    /// Even-odd rule: a ray from the point toward +x crosses the outline an odd number of times
    /// when the point is inside. The segments only need to form closed loops, in any order.
    /// </summary>
    public bool IsInside(Vector2 point) {
        bool inside = false;
        for(int i = 0; i < lineColliders.Length; i++) {
            Vector2 a = lineColliders[i].@from.position.ToVector2();
            Vector2 b = lineColliders[i].to.position.ToVector2();
            if((a.y > point.y) != (b.y > point.y)) {
                float x = a.x + (point.y - a.y) * (b.x - a.x) / (b.y - a.y);
                if(point.x < x) {
                    inside = !inside;
                }
            }
        }
        return inside;
    }
}
