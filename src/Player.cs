using System;
using UnityEngine;

/// <summary>
/// A hero in the arena: a Ball that always moves forward along its heading at its speed and turns
/// left or right by currentMoveDirection. Its physics body (physicsTransform, kept under
/// playersContainer) is what PhysicsController moves; the visible model (this transform) follows
/// it, immediately or lerped. Hits on the opponent hurt it by this player's damage; leaving the
/// floor makes the player fall and lose. Each fixed step's state is recorded in historyTable, so
/// the network code can rewind and replay it.
/// </summary>
public class Player : Ball {

    public enum MoveDirection {
        None,
        Left,
        Right
    }

    public enum FallDirection {
        None,
        Forward,
        Backward
    }

    public enum DamageType {
        None,
        Collision,
        Zone,
        Fall
    }

    /// <summary>
    /// Units per second along the heading.
    /// </summary>
    public float speed = 5f;

    /// <summary>
    /// Degrees per second while turning.
    /// </summary>
    [SerializeField] private float turnSpeed = 180f;

    [SerializeField] private float speedBoostFactor = 1.5f;
    [SerializeField] private float fallSpeed = 6f;
    [SerializeField] private float fallTiltSpeed = 180f;
    [SerializeField] private float lerpSpeed = 15f;

    [HideInInspector]
    public bool updatePositionImmediate = true;
    [HideInInspector]
    public bool updateRotationImmediate = true;
    [HideInInspector]
    public bool lerpPosition;
    [HideInInspector]
    public bool lerpRotation;

    /// <summary>
    /// (Id, fraction of the maximum health left).
    /// </summary>
    public event Action<int, float> HealthChangedEvent = delegate { };
    public event Action<int, float> SpeedChangedEvent = delegate { };
    public event Action<int, bool> DoubleDamageChangedEvent = delegate { };

    public MoveDirection currentMoveDirection { get; set; }

    /// <summary>
    /// Set to make the player fall on its next step (leaving the floor sets it).
    /// </summary>
    public FallDirection PrepareToFall { get; set; }

    public CharacterPowerUps CharacterPowerUp { get; private set; }
    public int PhotonId { get; private set; }

    /// <summary>
    /// Index in GameMaster.players, which is also the registration order in PhysicsController.players.
    /// </summary>
    public int Id { get; private set; }
    public bool IsLocal { get; private set; }
    public float Health { get; private set; }

    public Transform playersContainer {
        get { return physicsTransform.parent; }
        set { physicsTransform.SetParent(value, true); }
    }

    private PlayerNetworkInputs networkInputs;
    private float healthMax;
    private float damage;
    private float currentSpeed;
    private bool isDoubleDamage;
    private bool isFalling;
    private FallDirection fallDirection;
    private float fallTilt;
    private bool hitOpponent;
    private Player contactPlayer;
    private int contactFrame;

    /// <summary>
    /// Setting the velocity also turns the body to it, since each step drives along the heading.
    /// </summary>
    public override Vector2 velocity {
        get { return v; }
        set { v = value; TurnTowards(v); }
    }

    public bool IsEnabledPhysicsCollision {
        get { return !isFalling; }
    }

    private Vector2 Heading {
        get {
            Vector3 forward = physicsTransform.forward;
            return new Vector2(forward.x, forward.z).normalized;
        }
    }

    protected override void Awake() {
        base.Awake();
        CharacterPowerUp = new CharacterPowerUps(this);
        currentSpeed = speed;
        Transform input = transform.Find("Input");
        if(input != null) {
            networkInputs = input.GetComponent<PlayerNetworkInputs>();
            if(networkInputs != null && networkInputs.player == null) {
                networkInputs.player = this;
            }
        }
        PlayerNetwork network = GetComponent<PlayerNetwork>();
        if(network != null && network.player == null) {
            network.player = this;
        }
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        if(physicsTransform != null && physicsTransform != transform) {
            Destroy(physicsTransform.gameObject);
        }
    }

    /// <summary>
    /// The body is a separate object, so the model can trail it without moving it.
    /// </summary>
    protected override Transform CreatePhysicsTransform() {
        Transform body = new GameObject(name + " Physics").transform;
        body.position = transform.position;
        body.rotation = transform.rotation;
        return body;
    }

    protected override void RegisterInPhysics() {
        if(!Singleton<PhysicsController>.IsNull && !Singleton<PhysicsController>.Instance.players.Contains(this)) {
            Singleton<PhysicsController>.Instance.Register(this);
        }
    }

    protected override void UnRegisterFromPhysics() {
        if(!Singleton<PhysicsController>.IsNull) {
            Singleton<PhysicsController>.Instance.UnRegister(this);
        }
    }

    /// <summary>
    /// isMineIndex is 0 for the local player's hero. damage is what each hit takes from the
    /// opponent; puUpgrade lengthens the special.
    /// </summary>
    public void Init(int photonId, int index, int animatorViewId, CharacterPowerUps.Type puType, HeroPreferences.ModelType modelType, int isMineIndex, int healthMax, int puUpgrade, float damage) {
        PhotonId = photonId;
        Id = index;
        IsLocal = isMineIndex == 0;
        this.healthMax = healthMax;
        this.damage = damage;
        name = "Player" + photonId;
        physicsTransform.name = name + " Physics";
        CharacterPowerUp.Init(puType, puUpgrade);
        ResetData();
    }

    /// <summary>
    /// Full health, standing still on the floor, no special running.
    /// </summary>
    public void ResetData() {
        Health = healthMax;
        currentMoveDirection = MoveDirection.None;
        PrepareToFall = FallDirection.None;
        isFalling = false;
        fallTilt = 0f;
        hitOpponent = false;
        contactPlayer = null;
        isDoubleDamage = false;
        currentSpeed = speed;
        ClearColliderGroups();
        CharacterPowerUp.ResetData();
        HealthChangedEvent(Id, HealthFraction);
        SpeedChangedEvent(Id, currentSpeed);
        DoubleDamageChangedEvent(Id, false);
    }

    /// <summary>
    /// Puts body and model on the placeholder, facing its heading, at rest.
    /// </summary>
    public void ResetTransform(Transform placeholder) {
        physicsTransform.position = placeholder.position;
        physicsTransform.rotation = Quaternion.Euler(0f, placeholder.eulerAngles.y, 0f);
        transform.position = physicsTransform.position;
        transform.rotation = physicsTransform.rotation;
        v = Vector2.zero;
        isFalling = false;
        fallTilt = 0f;
        PrepareToFall = FallDirection.None;
        ClearColliderGroups();
    }

    /// <summary>
    /// The match starts at the current frame: the player is (again) in the physics and its
    /// starting state is the first history sample.
    /// </summary>
    public void StartGame() {
        RegisterInPhysics();
        v = Heading * currentSpeed;
        UpdateHistory(GameStateManager.frame);
    }

    /// <summary>
    /// Game frames restart after a synchronization, so the recorded frames no longer apply; the
    /// model jumps to the body.
    /// </summary>
    public void Synchronization() {
        historyTable.Clear(int.MinValue);
        transform.position = physicsTransform.position;
        transform.rotation = physicsTransform.rotation;
    }

    public void AddDamage(float amount, DamageType type) {
        // Replays of past frames must not hurt twice.
        if(GameStateManager.isSimulation || Health <= 0f) {
            return;
        }
        Health = Mathf.Max(0f, Health - amount);
        HealthChangedEvent(Id, HealthFraction);
    }

    /// <summary>
    /// Hands each fixed step's direction to the Input object, which sends the batch to the master.
    /// </summary>
    public void SendInputData() {
        if(networkInputs != null) {
            networkInputs.AddInputData(currentMoveDirection);
        }
    }

    /// <summary>
    /// The special's window decides, frame by frame, the damage and the speed.
    /// </summary>
    public void UpdateEvents(int frame) {
        bool doubleDamage = CharacterPowerUp.IsActive(CharacterPowerUps.Type.DoubleDamage, frame);
        if(doubleDamage != isDoubleDamage) {
            isDoubleDamage = doubleDamage;
            DoubleDamageChangedEvent(Id, doubleDamage);
        }
        float newSpeed = CharacterPowerUp.IsActive(CharacterPowerUps.Type.SpeedBoost, frame) ? speed * speedBoostFactor : speed;
        if(newSpeed != currentSpeed) {
            currentSpeed = newSpeed;
            SpeedChangedEvent(Id, currentSpeed);
        }
    }

    /// <summary>
    /// A requested fall starts here: the player stops steering, sinks, and loses all its health.
    /// </summary>
    public void UpdateStates() {
        if(PrepareToFall != FallDirection.None && !isFalling) {
            isFalling = true;
            fallDirection = PrepareToFall;
            AddDamage(Health, DamageType.Fall);
        }
        PrepareToFall = FallDirection.None;
    }

    /// <summary>
    /// Left turns counter-clockwise seen from above (the y angle decreases), Right clockwise.
    /// </summary>
    public override void UpdateRotation() {
        if(isFalling || currentMoveDirection == MoveDirection.None) {
            return;
        }
        float turn = turnSpeed * Time.fixedDeltaTime;
        if(currentMoveDirection == MoveDirection.Left) {
            turn = -turn;
        }
        physicsTransform.rotation = Quaternion.Euler(0f, physicsTransform.eulerAngles.y + turn, 0f);
    }

    /// <summary>
    /// v = heading * speed; a falling player keeps its last velocity and sinks.
    /// </summary>
    public override void UpdatePosition() {
        if(!isFalling) {
            v = Heading * currentSpeed;
        }
        p += v * Time.fixedDeltaTime;
        if(isFalling) {
            Vector3 position = physicsTransform.position;
            position.y -= fallSpeed * Time.fixedDeltaTime;
            physicsTransform.position = position;
        }
    }

    public override void OnEnterToLineCollider(LineCollider line, float distance) {
        base.OnEnterToLineCollider(line, distance);
        TurnTowards(v);
    }

    public void OnEnterToLog(LineCollider line, float distance) {
        Debug.Log(name + " touched wall " + line.name + " at " + distance.ToString("0.000") + " frame:" + GameStateManager.frameInProcess);
    }

    public override void OnStayInLineColliderGroup(LineColliderGroup group) {
        if(group.damagePerSecond > 0f) {
            AddDamage(group.damagePerSecond * Time.fixedDeltaTime, DamageType.Zone);
        }
    }

    public override void OnExitFromLineColliderGroup(LineColliderGroup group) {
        if(group.isFloor && !isFalling) {
            PrepareToFall = Vector2.Dot(v, Heading) >= 0f ? FallDirection.Forward : FallDirection.Backward;
        }
    }

    /// <summary>
    /// A hit hurts the other player once per contact: while the two stay in touch on consecutive
    /// frames it is the same hit.
    /// </summary>
    public void OnCollisionWithPlayer(Player other) {
        bool isNewContact = other != contactPlayer || GameStateManager.frameInProcess != contactFrame + 1;
        contactPlayer = other;
        contactFrame = GameStateManager.frameInProcess;
        if(!isNewContact || !IsEnabledPhysicsCollision || !other.IsEnabledPhysicsCollision) {
            return;
        }
        other.AddDamage(isDoubleDamage ? damage * 2f : damage, DamageType.Collision);
        hitOpponent = true;
    }

    /// <summary>
    /// After the collision is resolved: a landed hit earns a special point.
    /// </summary>
    public void OnLateExecutionEvent() {
        if(hitOpponent) {
            CharacterPowerUp.SendEvent_AddPoint(true);
        }
    }

    /// <summary>
    /// The player heads off the way the collision bounced it.
    /// </summary>
    public void OnResolvedCollisionWithPlayer(Player other) {
        if(IsEnabledPhysicsCollision && other.IsEnabledPhysicsCollision) {
            TurnTowards(v);
        }
    }

    public void ResetDataAfterCollisionWithPlayer() {
        hitOpponent = false;
    }

    public void OnCollisionWithStaticObject() {
        TurnTowards(v);
    }

    /// <summary>
    /// A falling model tips over toward its fall direction.
    /// </summary>
    public void DoAnimations() {
        if(isFalling) {
            fallTilt = Mathf.MoveTowards(fallTilt, 90f, fallTiltSpeed * Time.fixedDeltaTime);
        }
    }

    public override void UpdateHistory(int frame) {
        base.UpdateHistory(frame);
        historyTable.Set("rotation", frame, physicsTransform.rotation);
        historyTable.Set("direction", frame, currentMoveDirection);
    }

    public override void LoadDataFromHistory(int frame) {
        if(historyTable.IsExist(frame)) {
            base.LoadDataFromHistory(frame);
            physicsTransform.rotation = historyTable.Get<Quaternion>("rotation", frame);
        }
    }

    /// <summary>
    /// The direction the player steered with on that frame (None if it is not recorded).
    /// </summary>
    public MoveDirection LoadInputDataFromHistory(int frame) {
        return historyTable.Get<MoveDirection>("direction", frame);
    }

    private float HealthFraction {
        get { return healthMax > 0f ? Health / healthMax : 0f; }
    }

    private void TurnTowards(Vector2 direction) {
        if(direction.sqrMagnitude > 1e-8f) {
            physicsTransform.rotation = Quaternion.Euler(0f, Mathf.Atan2(direction.x, direction.y) * Mathf.Rad2Deg, 0f);
        }
    }

    /// <summary>
    /// The model follows the body: at once, lerped, or not at all, by the flags GameMaster sets.
    /// </summary>
    private void LateUpdate() {
        float tilt = fallDirection == FallDirection.Backward ? -fallTilt : fallTilt;
        Quaternion rotation = physicsTransform.rotation * Quaternion.Euler(tilt, 0f, 0f);
        float t = Mathf.Clamp01(lerpSpeed * Time.deltaTime);
        if(updatePositionImmediate) {
            transform.position = physicsTransform.position;
        } else if(lerpPosition) {
            transform.position = Vector3.Lerp(transform.position, physicsTransform.position, t);
        }
        if(updateRotationImmediate) {
            transform.rotation = rotation;
        } else if(lerpRotation) {
            transform.rotation = Quaternion.Slerp(transform.rotation, rotation, t);
        }
    }
}
