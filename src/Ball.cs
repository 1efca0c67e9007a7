using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A circular body that PhysicsController moves on the arena plane (world x/z) and resolves against
/// other bodies, walls and areas. p is the position of physicsTransform on that plane (its x and
/// z); v is the velocity the collisions act on. A static object never moves; a movable ball glides
/// and slows down, while a ball that is not movable keeps driving at `velocity` (a bounce resets
/// `velocity` to the bounced v).
/// </summary>
public class Ball : MonoBehaviour {

    [HideInInspector]
    public Transform physicsTransform;

    public Vector2 v;
    public float m = 1f;
    public float r = 0.5f;
    public bool staticObject;
    public bool movable = true;

    /// <summary>
    /// Fraction of the speed a movable ball loses per second.
    /// </summary>
    [SerializeField] private float drag = 0.5f;

    [SerializeField]
    private Vector2 driveVelocity;

    public HistoryTable historyTable { get; private set; }

    private Vector3 startPosition;
    private Quaternion startRotation;
    private Vector2 startVelocity;
    private readonly Dictionary<LineColliderGroup, bool> insideGroups = new Dictionary<LineColliderGroup, bool>();
    private readonly Dictionary<LineColliderGroup, bool> wasInsideGroups = new Dictionary<LineColliderGroup, bool>();

    public Vector2 p {
        get { return physicsTransform.position.ToVector2(); }
        set { physicsTransform.position = new Vector3(value.x, physicsTransform.position.y, value.y); }
    }

    public virtual Vector2 velocity {
        get { return driveVelocity; }
        set { driveVelocity = value; }
    }

    protected virtual void Awake() {
        if(physicsTransform == null) {
            physicsTransform = CreatePhysicsTransform();
        }
        historyTable = new HistoryTable();
        startPosition = physicsTransform.position;
        startRotation = physicsTransform.rotation;
        startVelocity = driveVelocity;
        v = driveVelocity;
    }

    protected virtual void OnEnable() {
        RegisterInPhysics();
    }

    protected virtual void OnDestroy() {
        UnRegisterFromPhysics();
        if(historyTable != null) {
            historyTable.Release();
        }
    }

    protected virtual Transform CreatePhysicsTransform() {
        return transform;
    }

    protected virtual void RegisterInPhysics() {
        if(!Singleton<PhysicsController>.IsNull && !Singleton<PhysicsController>.Instance.ballObstacles.Contains(this)) {
            Singleton<PhysicsController>.Instance.Register(this);
        }
    }

    protected virtual void UnRegisterFromPhysics() {
        if(!Singleton<PhysicsController>.IsNull) {
            Singleton<PhysicsController>.Instance.UnRegister(this);
        }
    }

    /// <summary>
    /// Back to where and how the scene placed it.
    /// </summary>
    public void Reset() {
        physicsTransform.position = startPosition;
        physicsTransform.rotation = startRotation;
        driveVelocity = startVelocity;
        v = startVelocity;
        ClearColliderGroups();
    }

    public virtual void UpdateVelocity() {
        if(staticObject) {
            v = Vector2.zero;
        } else if(!movable) {
            v = velocity;
        } else {
            v *= Mathf.Max(0f, 1f - drag * Time.fixedDeltaTime);
        }
    }

    /// <summary>
    /// A ball rolls: it turns about the horizontal axis across its motion by the distance covered
    /// over its radius.
    /// </summary>
    public virtual void UpdateRotation() {
        float distance = Functions.Length(v) * Time.fixedDeltaTime;
        if(distance > 0f) {
            Vector3 axis = new Vector3(v.y, 0f, -v.x).normalized;
            physicsTransform.rotation = Quaternion.AngleAxis(distance / r * Mathf.Rad2Deg, axis) * physicsTransform.rotation;
        }
    }

    public virtual void UpdatePosition() {
        if(!staticObject) {
            p += v * Time.fixedDeltaTime;
        }
    }

    /// <summary>
    /// Touching a wall (distance from the centre to the segment at most r): the velocity is
    /// mirrored about the wall's normal if it points into the wall, and the body is pushed out to
    /// exactly r from it.
    /// </summary>
    public virtual void OnEnterToLineCollider(LineCollider line, float distance) {
        if(staticObject) {
            return;
        }

        Vector2 a = line.@from.position.ToVector2();
        Vector2 b = line.to.position.ToVector2();
        Vector2 ab = b - a;
        float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / ab.sqrMagnitude) : 0f;
        Vector2 away = p - (a + ab * t);
        Vector2 normal;
        if(away.sqrMagnitude > 1e-10f) {
            normal = away.normalized;
        } else {
            // The centre lies on the wall: take the side the body came from.
            normal = new Vector2(-ab.y, ab.x).normalized;
            if(Vector2.Dot(normal, v) > 0f) {
                normal = -normal;
            }
        }

        float into = Vector2.Dot(v, normal);
        if(into < 0f) {
            v -= normal * (2f * into);
        }
        p += normal * (r - distance);
        if(!movable) {
            velocity = v;
        }
    }

    /// <summary>
    /// Refreshes the inside state for group; PhysicsController asks this first for every group on
    /// every step, then IsStaying and Leaved read the same state. A body seen for the first time
    /// neither enters nor leaves.
    /// </summary>
    public bool EnteredToColliderGroup(LineColliderGroup group) {
        bool isInside = group.IsInside(p);
        bool wasInside;
        if(!insideGroups.TryGetValue(group, out wasInside)) {
            wasInside = isInside;
        }
        wasInsideGroups[group] = wasInside;
        insideGroups[group] = isInside;
        return isInside && !wasInside;
    }

    public bool IsStayingInColliderGroup(LineColliderGroup group) {
        return WasInside(group) && IsInside(group);
    }

    public bool LeavedColliderGroup(LineColliderGroup group) {
        return WasInside(group) && !IsInside(group);
    }

    public virtual void OnEnterToLineColliderGroup(LineColliderGroup group) {
    }

    public virtual void OnStayInLineColliderGroup(LineColliderGroup group) {
    }

    public virtual void OnExitFromLineColliderGroup(LineColliderGroup group) {
    }

    public virtual void UpdateHistory(int frame) {
        historyTable.Set("position", frame, physicsTransform.position);
        historyTable.Set("velocity", frame, v);
    }

    public virtual void LoadDataFromHistory(int frame) {
        if(historyTable.IsExist(frame)) {
            physicsTransform.position = historyTable.Get<Vector3>("position", frame);
            v = historyTable.Get<Vector2>("velocity", frame);
        }
    }

    protected void ClearColliderGroups() {
        insideGroups.Clear();
        wasInsideGroups.Clear();
    }

    private bool IsInside(LineColliderGroup group) {
        bool inside;
        return insideGroups.TryGetValue(group, out inside) && inside;
    }

    private bool WasInside(LineColliderGroup group) {
        bool inside;
        return wasInsideGroups.TryGetValue(group, out inside) && inside;
    }
}
