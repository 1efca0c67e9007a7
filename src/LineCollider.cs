using UnityEngine;

/// <summary>
/// A wall segment from `from` to `to` on the arena plane. Registered with PhysicsController for its
/// whole life; bodies bounce off it only while it is enabled (traps switch it on and off), and a
/// LineColliderGroup may use disabled ones just to outline an area.
/// </summary>
public class LineCollider : MonoBehaviour {

    public Transform @from;
    public Transform to;

    private void Awake() {
        if(!Singleton<PhysicsController>.IsNull) {
            Singleton<PhysicsController>.Instance.Register(this);
        }
    }

    private void OnDestroy() {
        if(!Singleton<PhysicsController>.IsNull) {
            Singleton<PhysicsController>.Instance.UnRegister(this);
        }
    }
}
