using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules a match rests on, run through PhysicsController's fixed step on the stand-ins with
/// players spawned from a prefab the way GameMaster spawns them.
/// </summary>
public class MatchPhysicsTests {

    /// <summary>
    /// Bound for position and velocity distances and for how far a player may sit past a wall.
    /// </summary>
    private const float Tolerance = 1e-4f;

    /// <summary>
    /// The object stays inactive until it is parented and its endpoints and enabled flag are set,
    /// so it only becomes active fully set up. isWall becomes the component's enabled flag; floor
    /// edges pass false.
    /// </summary>
    private static LineCollider Line(Transform parent, Vector3 from, Vector3 to, bool isWall) {
        GameObject go = new GameObject("Line");
        go.SetActive(false);
        go.transform.SetParent(parent, false);
        LineCollider line = go.AddComponent<LineCollider>();
        // From and To are root objects, not children of the line, so setting position places them
        // in world coordinates.
        line.@from = new GameObject("From").transform;
        line.@from.position = from;
        line.to = new GameObject("To").transform;
        line.to.position = to;
        line.enabled = isWall;
        go.SetActive(true);
        return line;
    }

    /// <summary>
    /// Distance between the two centres, compared with the sum of the radii.
    /// </summary>
    private static float Distance(Player a, Player b) => Vector3.Distance(a.physicsTransform.position, b.physicsTransform.position);

    [Fact]
    public void HeadOnPlayersBounceElasticallyApartAndHurtEachOther() {
        Pitch pitch = new Pitch();
        Player a = pitch.Spawn(new Vector3(-1.13f, 0f, 0f));
        // B faces -90 degrees, toward A, with mass 2 and damage 7; A keeps the defaults.
        Player b = pitch.Spawn(new Vector3(1.13f, 0f, 0f), -90f, mass: 2f, damage: 7f);
        List<float> healthOfB = new List<float>();
        b.HealthChangedEvent += (id, fraction) => healthOfB.Add(fraction);
        // A's special (double damage) fills up before the hit.
        for(int i = 0; i < CharacterPowerUps.MaxPoints; i++) {
            a.CharacterPowerUp.SendEvent_AddPoint(true);
        }

        // Closing at 0.2 per step (5 each at 0.02 s), the gap of 2.26 is 1.06 after six steps,
        // still apart. After the seventh it would be 0.86, so that step is the hit.
        Pitch.Run(6);
        Assert.True(Distance(a, b) > a.r + b.r);
        Pitch.Run(1);

        // Equal speeds 5 and -5 with masses 1 and 2: momentum -5 and energy 37.5 are kept.
        Assert.Equal(-25f / 3f, a.v.x, 3);
        // The 1-D elastic formula gives ((1-2)·5 + 2·2·(-5))/3 = -25/3 for A and ((2-1)·(-5) +
        // 2·1·5)/3 = 5/3 for B.
        Assert.Equal(5f / 3f, b.v.x, 3);
        Assert.Equal(a.r + b.r, Distance(a, b), 3);
        // A takes B's 7; B takes twice the default 10 because A's special is full.
        Assert.Equal((100f - 7f, 100f - 2f * 10f), (a.Health, b.Health));

        // Each now heads the way it bounced, so they part and the contact hurts no more.
        Pitch.Run(5);
        Assert.True(a.physicsTransform.forward.x < -0.99f && b.physicsTransform.forward.x > 0.99f);
        Assert.True(Distance(a, b) > a.r + b.r + 0.4f);
        // B's only health event is 80/100 = 0.8, so the contact hurt once.
        Assert.Equal(new[] { 0.8f }, healthOfB);
    }

    [Fact]
    public void OverlappingPlayersArePushedApartByInverseMass() {
        Pitch pitch = new Pitch();
        Player light = pitch.Spawn(new Vector3(-0.3f, 0f, 0f), 0f, speed: 0f);
        // Speed 0 on both, so only the overlap correction moves them: centres 0.6 apart against
        // radii summing to 1.0.
        Player heavy = pitch.Spawn(new Vector3(0.3f, 0f, 0f), 0f, speed: 0f, mass: 3f);

        Pitch.Run(1);

        // Overlap 0.4: the light one moves 0.3, the heavy one 0.1.
        Assert.Equal(-0.6f, light.p.x, 4);
        // The 0.4 overlap splits by inverse masses 1 and 1/3, that is 3/4 and 1/4 of it.
        Assert.Equal(0.4f, heavy.p.x, 4);
        Assert.Equal(light.r + heavy.r, Distance(light, heavy), 4);
    }

    [Fact]
    public void PlayerBouncesOffAWallLikeAMirror() {
        Pitch pitch = new Pitch();
        // A wall along z = 2, which is p.y in the player's 2-D state.
        Line(null, new Vector3(-5f, 0f, 2f), new Vector3(5f, 0f, 2f), true);
        Player player = pitch.Spawn(Vector3.zero, 45f);

        // Yaw 45 heads equally along +x and +z; the check passes once the z velocity turns
        // negative, and fails after 60 frames.
        Assert.True(EngineHost.RunUntil(() => player.v.y < 0f, 60, Time.fixedDeltaTime));

        // Speed 5 split evenly: each component is 5·√0.5 ≈ 3.536. Only the component across the
        // wall flips, which turns yaw 45 into 135.
        float s = 5f * Mathf.Sqrt(0.5f);
        Assert.Equal(s, player.v.x, 3);
        Assert.Equal(-s, player.v.y, 3);
        // The centre stays at least one radius inside the wall, within Tolerance.
        Assert.True(player.p.y <= 2f - player.r + Tolerance);
        Assert.Equal(135f, player.physicsTransform.eulerAngles.y, 2);
        float z = player.p.y;
        Pitch.Run(3);
        // Three more steps must carry it further from the wall.
        Assert.True(player.p.y < z);
    }

    [Fact]
    public void LeavingTheFloorMakesThePlayerFallAndLose() {
        Pitch pitch = new Pitch();
        GameObject floor = new GameObject("Floor");
        floor.SetActive(false);
        // A 6 by 6 square of non-wall lines around the origin; the parent stays inactive until the
        // LineColliderGroup marks it as floor.
        Vector3[] corners = { new Vector3(-3f, 0f, -3f), new Vector3(3f, 0f, -3f), new Vector3(3f, 0f, 3f), new Vector3(-3f, 0f, 3f) };
        for(int i = 0; i < corners.Length; i++) {
            Line(floor.transform, corners[i], corners[(i + 1) % corners.Length], false);
        }
        floor.AddComponent<LineColliderGroup>().isFloor = true;
        floor.SetActive(true);
        Player player = pitch.Spawn(Vector3.zero);
        float lastHealth = 1f;
        player.HealthChangedEvent += (id, fraction) => lastHealth = fraction;

        // Heading +x at 5 per second, 30 steps bring the centre to x = 3.0, the floor's edge, with
        // health still full.
        Pitch.Run(30);
        Assert.Equal(100f, player.Health);
        // Within five more steps health drops to 0 and the last event reports fraction 0.
        Assert.True(EngineHost.RunUntil(() => player.Health == 0f, 5, Time.fixedDeltaTime));
        Assert.Equal(0f, lastHealth);
        Assert.False(player.IsEnabledPhysicsCollision);

        // A falling player sinks and no longer steers.
        float yaw = player.physicsTransform.eulerAngles.y;
        // This Run overload feeds the player a direction per frame; Left is held throughout, yet
        // the yaw must not change.
        Pitch.Run(10, player, frame => Player.MoveDirection.Left);
        Assert.True(player.physicsTransform.position.y < -1f);
        Assert.Equal(yaw, player.physicsTransform.eulerAngles.y);
    }

    [Fact]
    public void RewindsReplayTheSameStateAsTheStraightRun() {
        Pitch pitch = new Pitch();
        Player player = pitch.Spawn(Vector3.zero);
        // A second, motionless player far up +z.
        pitch.Spawn(new Vector3(0f, 0f, 20f), 0f, speed: 0f);
        // None for frames 1 to 10, Left for 11 to 18, Right for 19 to 24, None after.
        System.Func<int, Player.MoveDirection> steering = frame =>
            frame > 10 && frame <= 18 ? Player.MoveDirection.Left :
            frame > 18 && frame <= 24 ? Player.MoveDirection.Right : Player.MoveDirection.None;

        Pitch.Run(18, player, steering);
        // Left turns counter-clockwise seen from above: 8 steps of 180 deg/s * 0.02 s.
        Assert.Equal(90f - 8 * 3.6f, player.physicsTransform.eulerAngles.y, 3);
        // Continues to frame 40, through the six Right frames; the state here is the reference for
        // both replays.
        Pitch.Run(22, player, steering);
        Vector3 position = player.physicsTransform.position;
        Vector2 velocity = player.v;
        float yaw = player.physicsTransform.eulerAngles.y;

        // The master replays from frame 10 with the batch of directions for frames 11 to 24.
        List<int> frames = new List<int>();
        List<byte> directions = new List<byte>();
        for(int frame = 11; frame <= 24; frame++) {
            frames.Add(frame);
            directions.Add((byte)steering(frame));
        }
        // Moves the player off its path first, so AssertState proves the rewind rebuilt the state.
        player.physicsTransform.position = new Vector3(9f, 0f, 9f);
        // Takes the player's id and the frames with their directions as bytes, one per frame.
        pitch.physics.MasterRewind(player.Id, frames.ToArray(), directions.ToArray());
        AssertState(player, position, velocity, yaw);

        // The client replays its own recorded directions from frame 20.
        player.physicsTransform.rotation = Quaternion.identity;
        GameStateManager.isSimulation = true;
        player.LoadDataFromHistory(20);
        // Restores the history of frame 20 and replays from there.
        pitch.physics.ClientRewind(player, 20, true);
        AssertState(player, position, velocity, yaw);
        Assert.False(GameStateManager.isSimulation);
    }

    /// <summary>
    /// Position and velocity must be within Tolerance; yaw must match to three decimals.
    /// </summary>
    private static void AssertState(Player player, Vector3 position, Vector2 velocity, float yaw) {
        Assert.True(Vector3.Distance(position, player.physicsTransform.position) < Tolerance);
        Assert.True((velocity - player.v).magnitude < Tolerance);
        Assert.Equal(yaw, player.physicsTransform.eulerAngles.y, 3);
    }
}

/// <summary>
/// The offline match through GameMaster, from the start's scenes (Loader, Menu, an
/// arena) against the backend stand-in: the AI opponent, the end, the afterscreen and the rematch.
/// </summary>
public class MatchFlowTests : World {

    /// <summary>
    /// Render frame time, apart from the 0.02 s fixed step; limits such as 60 * 30 count frames, so
    /// 30 s here.
    /// </summary>
    private const float Frame = 1f / 60f;

    private static UiManager Ui => Singleton<UiManager>.Instance;
    private static GameMaster Master => Singleton<GameMaster>.Instance;
    /// <summary>
    /// Two players are assumed: index 0 or 1 and its complement.
    /// </summary>
    private static Player Local => GameMaster.players[GameMaster.GetLocalPlayerIndex()];
    private static Player Opponent => GameMaster.players[1 - GameMaster.GetLocalPlayerIndex()];

    /// <summary>
    /// By the asserts below, 0 shows on a win, 1 on a loss and 2 during sudden death.
    /// </summary>
    private static Sprite EndSprite(int index) => Get<Sprite[]>(Ui.screenGame, "endSprites")[index];

    /// <summary>
    /// A first start (so Play goes offline) up to the menu, then Play: run until the match runs.
    /// </summary>
    private void StartMatch() {
        ToMenu();
        Ui.screenPlay.ExecutePlay();
        Assert.True(PhotonNetwork.offlineMode);
        Assert.True(EngineHost.RunUntil(() => GameStateManager.IsRunning, 60 * 30, Frame));
    }

    /// <summary>
    /// Up to 120 s for the end, then up to 5 s for the lobby screen; the second wait runs only if
    /// the first succeeded.
    /// </summary>
    private static bool RunUntilAfterscreen() {
        return EngineHost.RunUntil(() => GameStateManager.IsGameEnded, 60 * 120, Frame)
            && EngineHost.RunUntil(() => Ui.currentScreen == UiManager.Screens.Lobby, 60 * 5, Frame);
    }

    [Fact]
    public void OfflineMatchIsPlayedToAWinnerAndPaidOnTheAfterscreen() {
        StartMatch();
        // Coins start at 6000, so after the stake they read 6000 - bet.
        int bet = Singleton<PhotonController>.Instance.roomSettings.Bet;
        Ai.Profile ai = Ai.Profiles.CurrentPlayer;
        // The stake went into the pot and the hero's stamina was used in the lobby.
        Assert.Equal((6000 - bet, 1), (Save.player.coins, Save.stats.matchesPlayed));
        Assert.Equal(ai.NickName, Get<UnityEngine.UI.Text>(Ui.screenLobby, "opponentName").text);
        // The opponent has photon id 2 and starts at the AI profile's HealthMax.
        Assert.Equal((2, 2, (float)ai.HealthMax), (GameMaster.players.Count, Opponent.PhotonId, Opponent.Health));
        Assert.NotNull(Opponent.GetComponent<Ai.SimplePlayer>());

        // The debug panel's button hands the local player to the simple AI too.
        Singleton<UiController>.Instance.ExecuteSimpleAi();
        Assert.True(EngineHost.RunUntil(() => GameStateManager.IsGameEnded, 60 * 120, Frame));
        Assert.Equal(0f, Mathf.Min(Local.Health, Opponent.Health));
        // Counts as a win whenever the opponent is at 0.
        bool won = Opponent.Health == 0f;
        Assert.Equal(EndSprite(won ? 0 : 1), Ui.screenGame.centerImage.sprite);
        Assert.True(RunUntilAfterscreen());
        // The pot (both stakes) goes to the winner once the afterscreen has counted it out.
        EngineHost.RunFrames(60 * 3, Frame);
        Assert.Equal((6000 + (won ? bet : -bet), won ? 1 : 0, won ? 0 : 1), (Save.player.coins, Save.stats.matchesWon, Save.stats.matchesLost));
    }

    [Fact]
    public void SuddenDeathDrainsBothPlayersUntilTheMatchEnds() {
        StartMatch();
        // A half-second limit, with both players still so that only the drain can lower health.
        Master.SuddenDeathController.timeLimit = 0.5f;
        float localMax = Local.Health, opponentMax = Opponent.Health;
        foreach(Player player in GameMaster.players) player.speed = 0f;

        // Game time past 0.6 s within 120 frames, 2 s.
        Assert.True(EngineHost.RunUntil(() => GameStateManager.Time > 0.6f, 120, Frame));
        Assert.Equal(EndSprite(2), Ui.screenGame.centerImage.sprite);
        Assert.True(Local.Health < localMax && Opponent.Health < opponentMax);
        // Both must have lost the same amount, to three decimals.
        Assert.Equal(localMax - Local.Health, opponentMax - Opponent.Health, 3);

        Assert.True(EngineHost.RunUntil(() => GameStateManager.IsGameEnded, 60 * 30, Frame));
        Assert.Equal(0f, Mathf.Min(Local.Health, Opponent.Health));
    }

    [Fact]
    public void TheArenaGateSwitchesEachPeriodOfPlayAndResetPutsItBack() {
        StartMatch();
        // Find follows the path one child name at a time.
        LineCollider gate = Master.arena.transform.Find("Traps/Gate").GetComponent<LineCollider>();
        Assert.True(gate.enabled);
        foreach(Player player in GameMaster.players) player.speed = 0f;
        Assert.True(EngineHost.RunUntil(() => !gate.enabled, 60 * 5, Frame));
        // The gate switched off at about 3 s of game time.
        Assert.InRange(GameStateManager.Time, 2.99f, 3.02f);
        // ResetGame must switch it back on at once.
        Master.ResetGame();
        Assert.True(gate.enabled);
    }

    [Fact]
    public void TheAiTurnsTowardItsOpponentAndRunsIntoIt() {
        StartMatch();
        Player ai = Opponent, target = Local;
        target.speed = 0f;
        // The AI heads west; its opponent stands to the north-west, on its right: only turning
        // brings them together.
        target.p = new Vector2(ai.p.x - 3f, ai.p.y + 4f);
        float health = target.Health;

        // One fixed step is enough for the AI to pick Right.
        EngineHost.Step(Time.fixedDeltaTime);
        Assert.Equal(Player.MoveDirection.Right, ai.currentMoveDirection);
        // Then, facing the target, it straightens within 60 frames and must hit within 3 s.
        Assert.True(EngineHost.RunUntil(() => ai.currentMoveDirection == Player.MoveDirection.None, 60, Frame));
        Assert.True(EngineHost.RunUntil(() => target.Health < health, 60 * 3, Frame));
    }

    [Fact]
    public void TheLocalPlayerSteersByTheKeysAndTheOnScreenButtons() {
        StartMatch();
        System.Func<Player.MoveDirection> step = () => { EngineHost.Step(Time.fixedDeltaTime); return Local.currentMoveDirection; };
        // D gives Right and A gives Left; with neither held the direction is None.
        Input.SetKey(KeyCode.D, true);
        Assert.Equal(Player.MoveDirection.Right, step());
        Input.SetKey(KeyCode.D, false);
        Input.SetKey(KeyCode.A, true);
        Assert.Equal(Player.MoveDirection.Left, step());
        Input.SetKey(KeyCode.A, false);
        Assert.Equal(Player.MoveDirection.None, step());
        // The on-screen buttons give the same result as the keys.
        Ui.screenGame.ExecuteButtonRightDown();
        Assert.Equal(Player.MoveDirection.Right, step());
        Ui.screenGame.ExecuteButtonRightUp();
        Ui.screenGame.ExecuteButtonLeftDown();
        Assert.Equal(Player.MoveDirection.Left, step());
    }

    [Fact]
    public void KillsEndTheMatchForTheRightWinner_RematchWhenTheAiAllowsItElseCancelBackToPlay() {
        StartMatch();
        // DEBUG lets the network stats show once the match stops.
        Singleton<GameSettings>.Instance.DEBUG = true;
        UiController debug = Singleton<UiController>.Instance;
        Ai.Profile ai = Ai.Profiles.CurrentPlayer;
        ai.IsRematchAllowed = true;
        Save.player.exp = 2;
        // Here Kill2 ends in the win sprite; Kill1 below ends in the loss sprite.
        debug.ExecuteKill2();
        Assert.True(RunUntilAfterscreen());
        Assert.Equal(EndSprite(0), Ui.screenGame.centerImage.sprite);
        // A win sends the new rank (exp 3: rank 2) to the leaderboard.
        Assert.True(Until(() => backend.GetPlayer(Save.playerId).rank == 2));
        // Once stopped, the match shows its network stats (DEBUG).
        GameObject stats = Get<GameObject>(debug, "uiNetworkStats");
        Assert.True(stats.activeSelf);
        Assert.StartsWith("AVG. ping: ", stats.transform.Find("AvgPing").GetComponent<UnityEngine.UI.Text>().text);
        Assert.False(Get<GameObject>(Ui.screenLobby, "bubble").activeSelf);
        // Offered because the profile allows a rematch.
        Assert.True(Get<UnityEngine.UI.Button>(Ui.screenLobby, "rematchButton").interactable);

        Ui.screenLobby.ExecuteRematch();
        Assert.True(EngineHost.RunUntil(() => GameStateManager.IsRunning, 60 * 30, Frame));
        // The rematch keeps the same AI profile and brings the opponent back to HealthMax; the
        // stats panel hides again.
        Assert.True(Master.isRematchGame && !stats.activeSelf);
        Assert.Same(ai, Ai.Profiles.CurrentPlayer);
        Assert.Equal((float)ai.HealthMax, Opponent.Health);

        ai.IsRematchAllowed = false;
        debug.ExecuteKill1();
        Assert.True(RunUntilAfterscreen());
        Assert.Equal(EndSprite(1), Ui.screenGame.centerImage.sprite);
        Assert.True(Get<GameObject>(Ui.screenLobby, "bubble").activeSelf);
        // The declined rematch shows this bubble text.
        Assert.Equal("Sorry Can't Play Now", Get<UnityEngine.UI.Text>(Ui.screenLobby, "bubbleText").text);
        // The AI declining a rematch leaves the loss standing: won then lost, the stakes even.
        EngineHost.RunFrames(60 * 3, Frame);
        // One win (+bet) and one loss (-bet) bring the coins back to 6000.
        Assert.Equal((6000, 1, 1), (Save.player.coins, Save.stats.matchesWon, Save.stats.matchesLost));

        Ui.screenLobby.ExecuteCancelRematch();
        // Two frames after cancelling: back on Play and disconnected.
        EngineHost.RunFrames(2, Frame);
        Assert.Equal(UiManager.Screens.Play, Ui.currentScreen);
        Assert.False(PhotonNetwork.connected);
    }

    [Fact]
    public void AnEmojiAndTheDebugButtonsActAsTheirCodeSays() {
        StartMatch();
        UiController debug = Singleton<UiController>.Instance;
        UiScreenGame game = Ui.screenGame;
        float full = Local.Health;
        int points = 0;
        // Any event for another id sets -1, so it would fail the check below.
        Local.CharacterPowerUp.onPointsChangedEvent += (id, p) => points = id == Local.Id ? p : -1;
        debug.ExecuteButtonSpecial();
        Assert.Equal(1, points);
        // The first press switches the simple AI on (as in the match test), the second off.
        debug.ExecuteSimpleAi();
        debug.ExecuteSimpleAi();
        // After the second press the simple AI is off and its image is grey.
        Assert.True(!Master.simpleInputAI.isRunning && debug.simpleAiImage.color == Color.grey);
        bool shown = Singleton<PhotonLagSimulationGui>.Instance.Visible;
        debug.ExecuteLagSimButton();
        // The lag-simulation button flips the panel's visibility.
        Assert.NotEqual(shown, Singleton<PhotonLagSimulationGui>.Instance.Visible);

        // The emoji shows at once, its sound follows 0.8 s later; a second within 4 s is dropped.
        var played = Get<AudioSource>(Singleton<AudioManager>.Instance, "gameSource").played;
        game.ExecuteSendEmoji(2);
        game.ExecuteSendEmoji(0);
        Assert.Same(Get<Sprite[]>(game, "emojis")[2], Get<UnityEngine.UI.Image>(game, "spriteEmojiLocal").sprite);
        // 30 frames at 1/60 s is 0.5 s, before the 0.8 s delay; 30 more make 1.0 s, past it.
        EngineHost.RunFrames(30, Frame);
        Assert.NotEqual("Emoji3", played[played.Count - 1].name);
        EngineHost.RunFrames(30, Frame);
        Assert.Equal("Emoji3", played[played.Count - 1].name);

        // Pause stops the match within 20 frames, and 30 more frames leave the position unchanged;
        // the second press resumes it.
        debug.ExecuteButtonPause();
        Assert.True(EngineHost.RunUntil(() => !GameStateManager.IsRunning, 20, Frame));
        Vector2 at = Local.p;
        EngineHost.RunFrames(30, Frame);
        Assert.Equal(at, Local.p);
        debug.ExecuteButtonPause();
        Assert.True(EngineHost.RunUntil(() => Local.p != at, 20, Frame));

        // Reset: back whole on the start at once, running again 2 s later.
        Local.AddDamage(30f, Player.DamageType.None);
        debug.ExecuteButtonReset();
        Assert.True(!GameStateManager.IsRunning && Local.Health == full);
        Assert.Equal(Master.arena.playerPlaceholders[Local.Id].position, Local.physicsTransform.position);
        // 150 frames is 2.5 s, room for the 2 s wait.
        Assert.True(EngineHost.RunUntil(() => GameStateManager.IsRunning, 150, Frame));
    }
}
