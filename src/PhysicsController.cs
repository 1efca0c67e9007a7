/*
 * Runs the fixed-step simulation for players and ball obstacles and replays one player's recent
 * frames when past inputs arrive. Components register themselves into the lists here, and each
 * FixedUpdate trims history, advances the shared frame counter and runs UpdatePhysics. That pass
 * moves every body, resolves collisions with walls, area groups and each other, then writes a
 * history sample per body for the frame. ClientRewind and MasterRewind rebuild one player's
 * history by stepping it again from an earlier frame through `GameStateManager.simulatedFrame`.
 */
using System.Collections.Generic;
using UnityEngine;

public class PhysicsController : Singleton<PhysicsController>
{
    public GameMaster gm;
    /// <summary>
    /// Caps both the history the manager keeps each tick and how far back MasterRewind will replay.
    /// </summary>
    private const int MaxHistorySamples = 200;
    private int updateCountHistory;
    private int updateCountNotHistory;
    public List<Player> players = new List<Player>();
    public List<Ball> ballObstacles = new List<Ball>();
    // Colliders
    [HideInInspector]
    public List<LineCollider> lineColliders = new List<LineCollider>();
    [HideInInspector]
    public List<LineColliderGroup> lineColliderGroups = new List<LineColliderGroup>();

    /////////////////////// OPERATIONS
    private void Start()
    {
        gm = Singleton<GameMaster>.Instance;
    }

    public void Register(LineCollider line)
    {
        lineColliders.Add(line);
    }

    public void UnRegister(LineCollider line)
    {
        lineColliders.Remove(line);
    }

    public void Register(LineColliderGroup group)
    {
        lineColliderGroups.Add(group);
    }

    public void UnRegister(LineColliderGroup group)
    {
        lineColliderGroups.Remove(group);
    }

    public void Register(Ball ball)
    {
        ballObstacles.Add(ball);
    }

    public void UnRegister(Ball ball)
    {        
        ballObstacles.Remove(ball);
    }

    public void Register(Player player)
    {
        players.Add(player);
    }

    public void UnRegister(Player player)
    {
        players.Remove(player);
    }

    /// <summary>
    /// Replays `player` from `fromFrame` up to the current frame against line colliders and
    /// collider groups only. With `loadInputs`, the stored direction for each frame drives that
    /// step. Otherwise the first step keeps the current direction and every later step uses None.
    /// For example, with frame 50 and `fromFrame` 46, frames 47 to 50 are re-simulated and
    /// re-recorded.
    /// </summary>
    public void ClientRewind(Player player, int fromFrame, bool loadInputs)
    {        
        var currentFrame = GameStateManager.frame;
        var frameCount = currentFrame - fromFrame;
        GameStateManager.simulatedFrame = fromFrame;
        List<Player.MoveDirection> pastInputs = new List<Player.MoveDirection>();        
        // Stored inputs are read in a separate pass before the history table is cleared and
        // rewritten by the replay below.
        if (loadInputs)
        {
            for (int k = 0; k < frameCount; k++)
            {
                GameStateManager.simulatedFrame++;
                pastInputs.Add(player.LoadInputDataFromHistory(GameStateManager.simulatedFrame));
            }
        }
        
        // Resets the counter moved by the input pass so that the replay starts again at the first
        // frame after `fromFrame`.
        GameStateManager.simulatedFrame = fromFrame;
        player.historyTable.Clear(GameStateManager.simulatedFrame);
        for (int k = 0; k < frameCount; k++)
        {            
            GameStateManager.simulatedFrame++;
            if (loadInputs)
            {
                // Guards the list index: when `frameCount` is zero or negative no inputs were
                // collected and the loop does not run.
                if (k < pastInputs.Count)
                {
                    player.currentMoveDirection = pastInputs[k];
                }
            }
            else
            {
                if (k > 0)
                {
                    player.currentMoveDirection = Player.MoveDirection.None;
                }
            }            
            // Update physics
            player.UpdateEvents(GameStateManager.simulatedFrame);
            player.UpdateRotation();
            player.UpdatePosition();
            // A hit counts when the distance from the segment to the centre is within the radius.
            for (int x = 0; x < lineColliders.Count; x++)
            {
                var distance = Functions.DistanceTo(player.physicsTransform.position, lineColliders[x].@from.position, lineColliders[x].to.position);
                if (distance - player.r <= 0 && lineColliders[x].enabled)
                    player.OnEnterToLineCollider(lineColliders[x], (float)distance);
            }
            for (int j = 0; j < lineColliderGroups.Count; j++)
            {
                if (player.EnteredToColliderGroup(lineColliderGroups[j]))
                    player.OnEnterToLineColliderGroup(lineColliderGroups[j]);
                if (player.IsStayingInColliderGroup(lineColliderGroups[j]))
                    player.OnStayInLineColliderGroup(lineColliderGroups[j]);
                if (player.LeavedColliderGroup(lineColliderGroups[j]))
                    player.OnExitFromLineColliderGroup(lineColliderGroups[j]);
            }
            
            player.UpdateHistory(GameStateManager.simulatedFrame);
        }
        GameStateManager.isSimulation = false;
    }

    /// <summary>
    /// Rebuilds a player's history from a received batch of stamped directions. It loads the state
    /// saved just before the batch, then steps forward to the current frame. The k-th direction
    /// drives the k-th replayed frame, and frames past the end of the batch use None. Example: the
    /// current frame is 110 and the batch frames are 105, 106 and 107. Then `fromFrame` is 104 and
    /// `frameCount` is 6, so three steps use received directions and three use None.
    /// </summary>
    public void MasterRewind(int playerId, int[] gameFrames, byte[] directionData)
    {
        if (gameFrames == null || directionData == null || gameFrames.Length == 0)
            return;
        var currentFrame = GameStateManager.frame;
        // Each entry is stamped with the frame it was applied on: the replay starts from the state
        // before the batch's first frame.
        var fromFrame = gameFrames[0] - 1;
        var frameCount = currentFrame - fromFrame;
        // Skips batches older than the retained history, since the starting state may already have
        // been trimmed.
        if (frameCount > MaxHistorySamples)
            return;
        var inputCount = Mathf.Min(gameFrames.Length, directionData.Length);
        GameStateManager.isSimulation = true;
        // `playerId` is used directly as a list index, so the registration order must match the
        // ids.
        var player = players[playerId];
        GameStateManager.simulatedFrame = fromFrame;
        // State must be restored before Clear and the replay, so that stepping starts from the
        // recorded pre-batch position.
        player.LoadDataFromHistory(fromFrame);
        player.historyTable.Clear(GameStateManager.simulatedFrame);
        for (int k = 0; k < frameCount; k++)
        {
            GameStateManager.simulatedFrame++;
            if (k < inputCount)
            {
                // Each byte is cast straight to the enum. The sender wrote it from the same enum.
                player.currentMoveDirection = (Player.MoveDirection)directionData[k];
            }
            else
            {
                player.currentMoveDirection = Player.MoveDirection.None;
            }
            // Update physics
            player.UpdateEvents(GameStateManager.simulatedFrame);
            player.UpdateRotation();
            player.UpdatePosition();
            for (int x = 0; x < lineColliders.Count; x++)
            {
                var distance = Functions.DistanceTo(player.physicsTransform.position, lineColliders[x].@from.position, lineColliders[x].to.position);
                if (distance - player.r <= 0 && lineColliders[x].enabled)
                    player.OnEnterToLineCollider(lineColliders[x], (float)distance);
            }
            for (int j = 0; j < lineColliderGroups.Count; j++)
            {
                if (player.EnteredToColliderGroup(lineColliderGroups[j]))
                    player.OnEnterToLineColliderGroup(lineColliderGroups[j]);
                if (player.IsStayingInColliderGroup(lineColliderGroups[j]))
                    player.OnStayInLineColliderGroup(lineColliderGroups[j]);
                if (player.LeavedColliderGroup(lineColliderGroups[j]))
                    player.OnExitFromLineColliderGroup(lineColliderGroups[j]);
            }
            
            player.UpdateHistory(GameStateManager.simulatedFrame);
        }
        GameStateManager.isSimulation = false;
    }

    /// <summary>
    /// The history is trimmed before the frame advances, so each tick starts within the sample cap.
    /// Simulated time only advances while the game is running, but the frame counter always does.
    /// </summary>
    private void FixedUpdate()
    {
        Singleton<HistoryTableManager>.Instance.ClearWithMaxSamples(MaxHistorySamples);
        GameStateManager.frame++;
        if (GameStateManager.IsRunning)
        {
            GameStateManager.Time += Time.fixedDeltaTime;
        }
        UpdatePhysics(GameStateManager.frame);
    }

    /// <summary>
    /// Runs one full step for `gameFrame`. The order matters: bodies are moved first, then
    /// collisions are resolved, then traps run, then animations, and only then is history recorded,
    /// so each sample holds the post-collision state. When `isHistory` is set, input gathering and
    /// the game-logic update are skipped and the step is marked as a simulation.
    /// </summary>
    public void UpdatePhysics(int gameFrame, bool isHistory = false)
    {        
        if (gm.IsGameRunning)
        {
            if (isHistory)
            {
                updateCountHistory++;
                GameStateManager.isSimulation = true;
            }
            else
            {
                gm.UpdateInputs();
                gm.UpdateGame(Time.fixedDeltaTime);
                updateCountNotHistory++;
                GameStateManager.isSimulation = false;
            }

            // Players are passed wherever a Ball is expected below, so they share the sphere
            // collision code.
            for (var i = 0; i < players.Count; i++)
            {
                players[i].SendInputData();
                players[i].UpdateEvents(gameFrame);
                players[i].UpdateStates();
                players[i].UpdateRotation();
                players[i].UpdatePosition();
            }
            for (var i = 0; i < ballObstacles.Count; i++)
            {
                ballObstacles[i].UpdateVelocity();
                ballObstacles[i].UpdateRotation();
                ballObstacles[i].UpdatePosition();
            }
            // Players collisions
            if (PhotonNetwork.isMasterClient)
            {
                // The `i < j` pairing visits each unordered pair once. For example, three players
                // give the pairs (0,1), (0,2) and (1,2). Only the master client runs this block.
                for (int i = 0; i < players.Count - 1; i++)
                {
                    for (int j = i + 1; j < players.Count; j++)
                    {
                        if (IsColliding(players[i], players[j]))
                        {
                            players[i].OnCollisionWithPlayer(players[j]);
                            players[j].OnCollisionWithPlayer(players[i]);
                            // Both sides are notified of any overlap, but the bounce only happens
                            // when both have physics collision enabled.
                            if (players[i].IsEnabledPhysicsCollision && players[j].IsEnabledPhysicsCollision)
                            {
                                ResolveCollision(players[i], players[j]);
                                print("ResolveCollision");
                            }
                            players[i].OnLateExecutionEvent();
                            players[j].OnLateExecutionEvent();
                            players[i].OnResolvedCollisionWithPlayer(players[j]);
                            players[j].OnResolvedCollisionWithPlayer(players[i]);

                            // Per-collision data is reset right after the callbacks, so the next
                            // pair starts clean.
                            players[i].ResetDataAfterCollisionWithPlayer();
                            players[j].ResetDataAfterCollisionWithPlayer();
                        }
                    }
                }
            }
            // Players With Walls
            for (int i = 0; i < players.Count; i++)
            {
                for (int j = 0; j < lineColliders.Count; j++)
                {
                    var distance = Functions.DistanceTo(players[i].physicsTransform.position, lineColliders[j].@from.position, lineColliders[j].to.position);
                    if (distance - players[i].r <= 0 && lineColliders[j].enabled)
                    {
                        players[i].OnEnterToLineCollider(lineColliders[j], (float)distance);
                        players[i].OnEnterToLog(lineColliders[j], (float)distance);
                    }
                }
            }
            
            for (int i = 0; i < players.Count; i++)
            {
                // Colliders Inside Area Collider?
                for (int j = 0; j < lineColliderGroups.Count; j++)
                {
                    // The enter, stay and exit checks are independent, so more than one callback
                    // can fire for a group in the same frame.
                    if (players[i].EnteredToColliderGroup(lineColliderGroups[j]))
                        players[i].OnEnterToLineColliderGroup(lineColliderGroups[j]);
                    if (players[i].IsStayingInColliderGroup(lineColliderGroups[j]))
                        players[i].OnStayInLineColliderGroup(lineColliderGroups[j]);
                    if (players[i].LeavedColliderGroup(lineColliderGroups[j]))
                        players[i].OnExitFromLineColliderGroup(lineColliderGroups[j]);
                }
            }

            for (int i = 0; i < ballObstacles.Count; i++)
            {
                for (int j = 0; j < lineColliders.Count; j++)
                {
                    var distance = Functions.DistanceTo(ballObstacles[i].physicsTransform.position, lineColliders[j].@from.position, lineColliders[j].to.position);
                    if (distance - ballObstacles[i].r <= 0 && lineColliders[j].enabled)
                        ballObstacles[i].OnEnterToLineCollider(lineColliders[j], (float)distance);
                }
            }

            for (int i = 0; i < ballObstacles.Count - 1; i++)
            {
                for (int j = i + 1; j < ballObstacles.Count; j++)
                {
                    if (IsColliding(ballObstacles[i], ballObstacles[j]))
                    {
                        ResolveCollision(ballObstacles[i], ballObstacles[j]);
                    }
                }
            }

            for (int i = 0; i < ballObstacles.Count; i++)
            {
                for (int j = 0; j < lineColliderGroups.Count; j++)
                {
                    // Colliders Enter Area Collider?
                    if (ballObstacles[i].EnteredToColliderGroup(lineColliderGroups[j]))
                        ballObstacles[i].OnEnterToLineColliderGroup(lineColliderGroups[j]);
                    if (ballObstacles[i].IsStayingInColliderGroup(lineColliderGroups[j]))
                        ballObstacles[i].OnStayInLineColliderGroup(lineColliderGroups[j]);
                    if (ballObstacles[i].LeavedColliderGroup(lineColliderGroups[j]))
                        ballObstacles[i].OnExitFromLineColliderGroup(lineColliderGroups[j]);
                }
            }

            for (int i = 0; i < players.Count; i++)
            {
                for (int j = 0; j < ballObstacles.Count; j++)
                {
                    if (IsColliding(players[i], ballObstacles[j]))
                    {
                        // Collision resolution writes both velocities, but a side flagged
                        // `staticObject` keeps its own values.
                        ResolveCollision(players[i], ballObstacles[j]);
                        players[i].OnCollisionWithStaticObject();
                    }
                }
            }

            Singleton<Traps.Manager>.Instance.TrapsUpdate(Time.fixedDeltaTime);

            for (int i = 0; i < players.Count; i++)
            {
                players[i].DoAnimations();
            }
            for (int i = 0; i < players.Count; i++)
            {
                players[i].UpdateHistory(gameFrame);
            }           
            for (int i = 0; i < ballObstacles.Count; i++)
            {
                ballObstacles[i].UpdateHistory(gameFrame);
            }
        }       
    }

    //Detect collision between two spheres
    public bool IsColliding(Ball _ball1, Ball _ball2)
    {
        // Touching counts as colliding because the test is `<=` the sum of the radii.
        if (Vector3.Distance(_ball1.physicsTransform.position, _ball2.physicsTransform.position) <= _ball1.r + _ball2.r)
            return true;
        else
            return false;
    }

    /// <summary>
    /// Performs a 2D elastic bounce. Both velocities are rotated into the frame of the line of
    /// centres (`theta`), and the components along that line are exchanged with the one-dimensional
    /// elastic formula. The perpendicular components are kept, and the results are rotated back.
    /// The overlap is then split between the two bodies in inverse proportion to their masses.
    /// </summary>
    public void ResolveCollision(Ball _ball1, Ball _ball2)
    {
        // Get the mtd
        float theta = Mathf.Atan2(_ball2.p.y - _ball1.p.y, _ball2.p.x - _ball1.p.x);
        //Get the components of the velocity vectors which are parallel to the collision.
        //The perpendicular component remains the same for both balls
        float v1 = Functions.Length(_ball1.v);
        float v2 = Functions.Length(_ball2.v);

        float dir1 = Mathf.Atan2(_ball1.v.y, _ball1.v.x);
        float dir2 = Mathf.Atan2(_ball2.v.y, _ball2.v.x);

        float v1x = v1 * Mathf.Cos(dir1 - theta);
        float v1y = v1 * Mathf.Sin(dir1 - theta);
        float v2x = v2 * Mathf.Cos(dir2 - theta);
        float v2y = v2 * Mathf.Sin(dir2 - theta);
        //Calculate the velocities of them after they bounce with
        //each other

        float vOneX = ((_ball1.m - _ball2.m) * v1x + (_ball2.m + _ball2.m) * v2x) / (_ball1.m + _ball2.m); // _one
        float vTwoX = ((_ball1.m + _ball1.m) * v1x + (_ball2.m - _ball1.m) * v2x) / (_ball1.m + _ball2.m); // _two        
        float vOneY = v1y;
        float vTwoY = v2y;
        //Now that we have the components of the velocities, we can decompose them to get their
        //components relative to our x-y axis
        float cos_angle = Mathf.Cos(theta);
        float sin_angle = Mathf.Sin(theta);
        // A static ball keeps its velocity and position but still affects the other ball through
        // its mass.
        if (!_ball1.staticObject)
        {
            _ball1.v.x = cos_angle * vOneX - sin_angle * vOneY;
            _ball1.v.y = sin_angle * vOneX + cos_angle * vOneY;
        }
        if (!_ball2.staticObject)
        {
            _ball2.v.x = cos_angle * vTwoX - sin_angle * vTwoY;
            _ball2.v.y = sin_angle * vTwoX + cos_angle * vTwoY;
        }
        //Now, if these two balls are still going to collide,
        //we set them apart to avoid overlap issues
        Vector2 p1 = new Vector2(_ball1.p.x, _ball1.p.y);
        Vector2 p2 = new Vector2(_ball2.p.x, _ball2.p.y);
        Vector2 pDiff = p1 - p2;
        float distance = Functions.Length(pDiff);
        // This avoids dividing by zero when the centres coincide. `pDiff` is then zero, so no push
        // is applied.
        if (distance == 0)
            distance = 1;
        // The overlap vector points from ball 2 towards ball 1. Example: both radii are 1, the
        // distance is 1.5 and the masses are equal. The overlap is 0.5, so each ball moves 0.25
        // apart.
        Vector2 v = pDiff * ((_ball1.r + _ball2.r - distance) / distance);
        float invMass1 = 1 / _ball1.m;
        float invMass2 = 1 / _ball2.m;
        p1 += v * (invMass1 / (invMass1 + invMass2));
        p2 -= v * (invMass2 / (invMass1 + invMass2));
        if (!_ball1.staticObject)
        {
            _ball1.p = p1;
            // For non-movable balls, the new velocity is also copied into `velocity`.
            if (!_ball1.movable)
                _ball1.velocity = _ball1.v; // Velocity Reset in Pexeso
        }
        if (!_ball2.staticObject)
        {
            _ball2.p = p2;
            if (!_ball2.movable)
                _ball2.velocity = _ball2.v; // Velocity Reset in Pexeso
        }
    }

    // Resolve Collisions Simple
    public void ResolveCollision(SimpleBall _ball1, SimpleBall _ball2)
    {
        float theta = Mathf.Atan2(_ball2.p.y - _ball1.p.y, _ball2.p.x - _ball1.p.x);
        float v1 = Functions.Length(_ball1.v);
        float v2 = Functions.Length(_ball2.v);

        float dir1 = Mathf.Atan2(_ball1.v.y, _ball1.v.x);
        float dir2 = Mathf.Atan2(_ball2.v.y, _ball2.v.x);

        float v1x = v1 * Mathf.Cos(dir1 - theta);
        float v1y = v1 * Mathf.Sin(dir1 - theta);
        float v2x = v2 * Mathf.Cos(dir2 - theta);
        float v2y = v2 * Mathf.Sin(dir2 - theta);

        float vOneX = ((_ball1.m - _ball2.m) * v1x + (_ball2.m + _ball2.m) * v2x) / (_ball1.m + _ball2.m); // _one
        float vTwoX = ((_ball1.m + _ball1.m) * v1x + (_ball2.m - _ball1.m) * v2x) / (_ball1.m + _ball2.m); // _two        
        float vOneY = v1y;
        float vTwoY = v2y;
        float cos_angle = Mathf.Cos(theta);
        float sin_angle = Mathf.Sin(theta);
        
        _ball1.v.x = cos_angle * vOneX - sin_angle * vOneY;
        _ball1.v.y = sin_angle * vOneX + cos_angle * vOneY;
        
        _ball2.v.x = cos_angle * vTwoX - sin_angle * vTwoY;
        _ball2.v.y = sin_angle * vTwoX + cos_angle * vTwoY;
        
        Vector2 p1 = new Vector2(_ball1.p.x, _ball1.p.y);
        Vector2 p2 = new Vector2(_ball2.p.x, _ball2.p.y);
        Vector2 pDiff = p1 - p2;
        float distance = Functions.Length(pDiff);
        if (distance == 0)
            distance = 1;
        Vector2 v = pDiff * ((_ball1.r + _ball2.r - distance) / distance);
        float invMass1 = 1 / _ball1.m;
        float invMass2 = 1 / _ball2.m;
        p1 += v * (invMass1 / (invMass1 + invMass2));
        p2 -= v * (invMass2 / (invMass1 + invMass2));

        _ball1.p = p1;
        _ball2.p = p2;        
    }    

    /// <summary>
    /// Converts seconds to whole fixed steps, rounded. For example, 0.5 s with a step of 0.02 s
    /// gives 25.
    /// </summary>
    public static int GetFramesCount(float duration)
    {
        return ((int)Mathf.Round(duration / Time.fixedDeltaTime));
    }
}
