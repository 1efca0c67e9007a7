using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules a match rests on, run through PhysicsController's fixed step on the stand-ins with
/// players spawned from a prefab the way GameMaster spawns them.
/// </summary>
public class MatchPhysicsTests {

    private const float Tolerance = 1e-4f;

    private PhysicsController physics;
    private GameObject playerPrefab;
    private Transform playersContainer;

    /// <summary>
    /// The fixed-step world: PhysicsController with the history and trap managers, and a
    /// GameMaster that only gates the step (it is never started, so no lobby or UI runs).
    /// </summary>
    private void CreateWorld() {
        World.Reset();
        PhotonNetwork.offlineMode = true;

        GameObject master = new GameObject("GameMaster");
        master.SetActive(false);
        GameMaster gm = master.AddComponent<GameMaster>();
        gm.simpleInputAI = master.AddComponent<SimpleInputAI>();
        gm.SuddenDeathController = new SuddenDeathController();
        Singleton<GameMaster>.instance = gm;
        // GameMaster's running-state handler reads this one.
        Singleton<PhotonController>.instance = master.AddComponent<PhotonController>();

        GameObject core = new GameObject("Physics", typeof(PhysicsController), typeof(HistoryTableManager), typeof(Traps.Manager));
        physics = core.GetComponent<PhysicsController>();
        physics.gm = gm;
        playersContainer = new GameObject("Players").transform;

        playerPrefab = new GameObject("Player");
        playerPrefab.SetActive(false);
        playerPrefab.AddComponent<Player>();
        GameObject input = new GameObject("Input");
        input.transform.SetParent(playerPrefab.transform, false);
        input.AddComponent<PlayerNetworkInputs>();
        EngineHost.MakePrefab(playerPrefab);

        EngineHost.Step(Time.fixedDeltaTime);
        GameStateManager.frame = 0;
        GameStateManager.IsRunning = true;
    }

    private Player Spawn(Vector3 at, float yaw, float speed = 5f, float mass = 1f, float damage = 10f) {
        GameObject go = Object.Instantiate(playerPrefab, playersContainer);
        go.SetActive(true);
        Player player = go.GetComponent<Player>();
        player.playersContainer = playersContainer;
        player.speed = speed;
        player.m = mass;
        int index = physics.players.Count - 1;
        player.Init(index + 1, index, 0, CharacterPowerUps.Type.DoubleDamage, HeroPreferences.ModelType.Knight, index, 100, 0, damage);
        Transform placeholder = new GameObject("Start" + index).transform;
        placeholder.position = at;
        placeholder.rotation = Quaternion.Euler(0f, yaw, 0f);
        player.ResetTransform(placeholder);
        player.StartGame();
        return player;
    }

    private static LineCollider Line(Transform parent, Vector3 from, Vector3 to, bool isWall) {
        GameObject go = new GameObject("Line");
        go.SetActive(false);
        go.transform.SetParent(parent, false);
        LineCollider line = go.AddComponent<LineCollider>();
        line.@from = new GameObject("From").transform;
        line.@from.position = from;
        line.to = new GameObject("To").transform;
        line.to.position = to;
        line.enabled = isWall;
        go.SetActive(true);
        return line;
    }

    /// <summary>
    /// One fixed step per call; direction(frame) steers the player for the frame about to run.
    /// </summary>
    private static void Run(int frames, Player player = null, System.Func<int, Player.MoveDirection> direction = null) {
        for(int i = 0; i < frames; i++) {
            int next = GameStateManager.frame + 1;
            if(direction != null) {
                player.currentMoveDirection = direction(next);
            }
            EngineHost.Step(Time.fixedDeltaTime);
            Assert.Equal(next, GameStateManager.frame);
        }
    }

    private static float Distance(Player a, Player b) {
        return Vector3.Distance(a.physicsTransform.position, b.physicsTransform.position);
    }

    [Fact]
    public void HeadOnPlayersBounceElasticallyApartAndHurtEachOther() {
        CreateWorld();
        Player a = Spawn(new Vector3(-1.13f, 0f, 0f), 90f, mass: 1f, damage: 10f);
        Player b = Spawn(new Vector3(1.13f, 0f, 0f), -90f, mass: 2f, damage: 7f);
        List<float> healthOfB = new List<float>();
        b.HealthChangedEvent += (id, fraction) => healthOfB.Add(fraction);
        // A's special (double damage) fills up before the hit.
        for(int i = 0; i < CharacterPowerUps.MaxPoints; i++) {
            a.CharacterPowerUp.SendEvent_AddPoint(true);
        }

        Run(6);
        Assert.True(Distance(a, b) > a.r + b.r);
        Run(1);

        // Equal speeds 5 and -5 with masses 1 and 2: momentum -5 and energy 37.5 are kept.
        Assert.Equal(-25f / 3f, a.v.x, 3);
        Assert.Equal(5f / 3f, b.v.x, 3);
        Assert.Equal(a.m * 5f - b.m * 5f, a.m * a.v.x + b.m * b.v.x, 3);
        Assert.Equal(a.r + b.r, Distance(a, b), 3);
        Assert.Equal(100f - 7f, a.Health);
        Assert.Equal(100f - 2f * 10f, b.Health);
        Assert.Equal(new[] { 0.8f }, healthOfB);

        // Each now heads the way it bounced, so they part and the contact hurts no more.
        Run(5);
        Assert.True(a.physicsTransform.forward.x < -0.99f && b.physicsTransform.forward.x > 0.99f);
        Assert.True(Distance(a, b) > a.r + b.r + 0.4f);
        Assert.Equal(80f, b.Health);
    }

    [Fact]
    public void OverlappingPlayersArePushedApartByInverseMass() {
        CreateWorld();
        Player light = Spawn(new Vector3(-0.3f, 0f, 0f), 0f, speed: 0f, mass: 1f);
        Player heavy = Spawn(new Vector3(0.3f, 0f, 0f), 0f, speed: 0f, mass: 3f);

        Run(1);

        // Overlap 0.4: the light one moves 0.3, the heavy one 0.1.
        Assert.Equal(-0.6f, light.p.x, 4);
        Assert.Equal(0.4f, heavy.p.x, 4);
        Assert.Equal(light.r + heavy.r, Distance(light, heavy), 4);
    }

    [Fact]
    public void PlayerBouncesOffAWallLikeAMirror() {
        CreateWorld();
        Line(null, new Vector3(-5f, 0f, 2f), new Vector3(5f, 0f, 2f), true);
        Player player = Spawn(Vector3.zero, 45f);

        Assert.True(EngineHost.RunUntil(() => player.v.y < 0f, 60, Time.fixedDeltaTime));

        float s = 5f * Mathf.Sqrt(0.5f);
        Assert.Equal(s, player.v.x, 3);
        Assert.Equal(-s, player.v.y, 3);
        Assert.True(player.p.y <= 2f - player.r + Tolerance);
        Assert.Equal(135f, player.physicsTransform.eulerAngles.y, 2);
        float z = player.p.y;
        Run(3);
        Assert.True(player.p.y < z);
    }

    [Fact]
    public void LeavingTheFloorMakesThePlayerFallAndLose() {
        CreateWorld();
        GameObject floor = new GameObject("Floor");
        floor.SetActive(false);
        Vector3[] corners = { new Vector3(-3f, 0f, -3f), new Vector3(3f, 0f, -3f), new Vector3(3f, 0f, 3f), new Vector3(-3f, 0f, 3f) };
        for(int i = 0; i < corners.Length; i++) {
            Line(floor.transform, corners[i], corners[(i + 1) % corners.Length], false);
        }
        floor.AddComponent<LineColliderGroup>().isFloor = true;
        floor.SetActive(true);
        Player player = Spawn(Vector3.zero, 90f);
        float lastHealth = 1f;
        player.HealthChangedEvent += (id, fraction) => lastHealth = fraction;

        Run(30);
        Assert.Equal(100f, player.Health);
        Assert.True(EngineHost.RunUntil(() => player.Health == 0f, 5, Time.fixedDeltaTime));
        Assert.Equal(0f, lastHealth);
        Assert.False(player.IsEnabledPhysicsCollision);

        // A falling player sinks and no longer steers.
        float yaw = player.physicsTransform.eulerAngles.y;
        Run(10, player, frame => Player.MoveDirection.Left);
        Assert.True(player.physicsTransform.position.y < -1f);
        Assert.Equal(yaw, player.physicsTransform.eulerAngles.y);
    }

    [Fact]
    public void DamageDrainsHealthToZeroButReplaysDoNotHurt() {
        CreateWorld();
        Player player = Spawn(Vector3.zero, 0f);
        List<float> reported = new List<float>();
        player.HealthChangedEvent += (id, fraction) => reported.Add(fraction);

        player.AddDamage(30f, Player.DamageType.None);
        GameStateManager.isSimulation = true;
        player.AddDamage(30f, Player.DamageType.Collision);
        GameStateManager.isSimulation = false;
        player.AddDamage(200f, Player.DamageType.None);
        player.AddDamage(10f, Player.DamageType.None);

        Assert.Equal(0f, player.Health);
        Assert.Equal(new[] { 0.7f, 0f }, reported);
    }

    [Fact]
    public void RewindsReplayTheSameStateAsTheStraightRun() {
        CreateWorld();
        Player player = Spawn(Vector3.zero, 90f);
        Spawn(new Vector3(0f, 0f, 20f), 0f, speed: 0f);
        System.Func<int, Player.MoveDirection> steering = frame =>
            frame > 10 && frame <= 18 ? Player.MoveDirection.Left :
            frame > 18 && frame <= 24 ? Player.MoveDirection.Right : Player.MoveDirection.None;

        Run(18, player, steering);
        // Left turns counter-clockwise seen from above: 8 steps of 180 deg/s * 0.02 s.
        Assert.Equal(90f - 8 * 3.6f, player.physicsTransform.eulerAngles.y, 3);
        Run(22, player, steering);
        Vector3 position = player.physicsTransform.position;
        Vector2 velocity = player.v;
        float yaw = player.physicsTransform.eulerAngles.y;

        // The master replays from frame 10 with the batch of directions for frames 11 to 24.
        List<int> frames = new List<int>();
        List<byte> directions = new List<byte>();
        for(int frame = 11; frame <= 24; frame++) {
            frames.Add(frame - 1);
            directions.Add((byte)steering(frame));
        }
        player.physicsTransform.position = new Vector3(9f, 0f, 9f);
        physics.MasterRewind(player.Id, frames.ToArray(), directions.ToArray());
        AssertState(player, position, velocity, yaw);

        // The client replays its own recorded directions from frame 20.
        player.physicsTransform.rotation = Quaternion.identity;
        GameStateManager.isSimulation = true;
        player.LoadDataFromHistory(20);
        physics.ClientRewind(player, 20, true);
        AssertState(player, position, velocity, yaw);
        Assert.False(GameStateManager.isSimulation);
    }

    private static void AssertState(Player player, Vector3 position, Vector2 velocity, float yaw) {
        Assert.True(Vector3.Distance(position, player.physicsTransform.position) < Tolerance);
        Assert.True((velocity - player.v).magnitude < Tolerance);
        Assert.Equal(yaw, player.physicsTransform.eulerAngles.y, 3);
    }
}

/// <summary>
/// The offline match (issue 7) through GameMaster, from the start's scenes (Loader, Menu, an
/// arena) against the backend stand-in: the AI opponent, the end, the afterscreen and the rematch.
/// </summary>
public class MatchFlowTests : World {

    private const float Frame = 1f / 60f;

    private static UiManager Ui => Singleton<UiManager>.Instance;
    private static GameMaster Master => Singleton<GameMaster>.Instance;
    private static Player Local => GameMaster.players[GameMaster.GetLocalPlayerIndex()];
    private static Player Opponent => GameMaster.players[1 - GameMaster.GetLocalPlayerIndex()];

    private static T Field<T>(object target, string name) {
        return (T)target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);
    }

    private static Sprite EndSprite(int index) => Field<Sprite[]>(Ui.screenGame, "endSprites")[index];

    /// <summary>
    /// A first start (so Play goes offline) up to the menu, then Play: run until the match runs.
    /// </summary>
    private void StartMatch() {
        ToMenu();
        Ui.screenPlay.ExecutePlay();
        Assert.True(PhotonNetwork.offlineMode);
        Assert.True(EngineHost.RunUntil(() => GameStateManager.IsRunning, 60 * 30, Frame));
    }

    private static bool RunUntilAfterscreen() {
        return EngineHost.RunUntil(() => GameStateManager.IsGameEnded, 60 * 120, Frame)
            && EngineHost.RunUntil(() => Ui.currentScreen == UiManager.Screens.Lobby, 60 * 5, Frame);
    }

    [Fact]
    public void OfflineMatchIsPlayedToAWinnerAndPaidOnTheAfterscreen() {
        StartMatch();
        SaveData save = Singleton<GameSettings>.Instance.saveData;
        int bet = Singleton<PhotonController>.Instance.roomSettings.Bet;
        int coins = save.player.coins;
        Ai.Profile ai = Ai.Profiles.CurrentPlayer;
        Assert.Equal(ai.NickName, Field<UnityEngine.UI.Text>(Ui.screenLobby, "opponentName").text);
        Assert.Same(ai, Ai.Profiles.SimplePlayer);
        Assert.Equal(2, GameMaster.players.Count);
        Assert.Equal(2, Opponent.PhotonId);
        Assert.Equal((float)ai.HealthMax, Opponent.Health);
        Assert.NotNull(Opponent.GetComponent<Ai.SimplePlayer>());
        ai.IsRematchAllowed = true;

        // The debug panel's button hands the local player to the simple AI too.
        Singleton<UiController>.Instance.ExecuteSimpleAi();
        Assert.True(Master.simpleInputAI.isRunning);
        int winner = 0;
        float loserHealth = -1f;
        System.EventHandler<GameState.GameEndEventArgs> onEnd = (s, e) => {
            winner = e.WinnerPhotonId;
            loserHealth = (winner == 1 ? Opponent : Local).Health;
        };
        GameStateManager.GameEnd += onEnd;
        try {
            Assert.True(RunUntilAfterscreen());
        } finally {
            GameStateManager.GameEnd -= onEnd;
        }

        bool won = winner == 1;
        Assert.True(winner == 1 || winner == 2);
        Assert.Equal(0f, loserHealth);
        Assert.Equal(EndSprite(won ? 0 : 1), Ui.screenGame.centerImage.sprite);
        // The pot (both stakes) goes to the winner once the afterscreen has counted it out.
        EngineHost.RunFrames(60 * 3, Frame);
        Assert.Equal(coins + (won ? 2 * bet : 0), save.player.coins);
        Assert.Equal(won ? 1 : 0, save.stats.matchesWon);
        Assert.Equal(won ? 0 : 1, save.stats.matchesLost);
    }

    [Fact]
    public void SuddenDeathDrainsBothPlayersUntilTheMatchEnds() {
        StartMatch();
        Master.SuddenDeathController.timeLimit = 0.5f;
        float localMax = Local.Health, opponentMax = Opponent.Health;
        foreach(Player player in GameMaster.players) player.speed = 0f;

        Assert.True(EngineHost.RunUntil(() => GameStateManager.Time > 0.6f, 120, Frame));
        Assert.Equal(EndSprite(2), Ui.screenGame.centerImage.sprite);
        Assert.True(Local.Health < localMax && Opponent.Health < opponentMax);
        Assert.Equal(localMax - Local.Health, opponentMax - Opponent.Health, 3);

        Assert.True(EngineHost.RunUntil(() => GameStateManager.IsGameEnded, 60 * 30, Frame));
        Assert.Equal(0f, Mathf.Min(Local.Health, Opponent.Health));
    }

    [Fact]
    public void TheArenaGateSwitchesEachPeriodOfPlayAndResetPutsItBack() {
        StartMatch();
        LineCollider gate = Master.arena.transform.Find("Traps/Gate").GetComponent<LineCollider>();
        Assert.True(gate.enabled);
        foreach(Player player in GameMaster.players) player.speed = 0f;
        Assert.True(EngineHost.RunUntil(() => !gate.enabled, 60 * 5, Frame));
        Assert.InRange(GameStateManager.Time, 2.99f, 3.02f);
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

        EngineHost.Step(Time.fixedDeltaTime);
        Assert.Equal(Player.MoveDirection.Right, ai.currentMoveDirection);
        Assert.True(EngineHost.RunUntil(() => ai.currentMoveDirection == Player.MoveDirection.None, 60, Frame));
        Assert.True(EngineHost.RunUntil(() => target.Health < health, 60 * 3, Frame));
    }

    [Fact]
    public void RematchWhenTheAiAllowsItElseCancelBackToPlay() {
        StartMatch();
        Ai.Profile ai = Ai.Profiles.CurrentPlayer;
        ai.IsRematchAllowed = true;
        Singleton<UiController>.Instance.ExecuteKill2();
        Assert.True(RunUntilAfterscreen());
        Assert.False(Field<GameObject>(Ui.screenLobby, "bubble").activeSelf);
        Assert.True(Field<UnityEngine.UI.Button>(Ui.screenLobby, "rematchButton").interactable);

        Ui.screenLobby.ExecuteRematch();
        Assert.True(EngineHost.RunUntil(() => GameStateManager.IsRunning, 60 * 30, Frame));
        Assert.True(Master.isRematchGame);
        Assert.Same(ai, Ai.Profiles.CurrentPlayer);
        Assert.Equal((float)ai.HealthMax, Opponent.Health);

        ai.IsRematchAllowed = false;
        Singleton<UiController>.Instance.ExecuteKill1();
        Assert.True(RunUntilAfterscreen());
        Assert.True(Field<GameObject>(Ui.screenLobby, "bubble").activeSelf);
        Assert.Equal("Sorry Can't Play Now", Field<UnityEngine.UI.Text>(Ui.screenLobby, "bubbleText").text);

        Ui.screenLobby.ExecuteCancelRematch();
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
        Singleton<GameSettings>.Instance.DEBUG = true;
        int points = 0;
        Local.CharacterPowerUp.onPointsChangedEvent += (id, p) => points = id == Local.Id ? p : -1;
        debug.ExecuteButtonSpecial();
        Assert.Equal(1, points);
        debug.ExecuteSimpleAi();
        Assert.True(Master.simpleInputAI.isRunning && debug.simpleAiImage.color == Color.green);
        debug.ExecuteSimpleAi();
        Assert.True(!Master.simpleInputAI.isRunning && debug.simpleAiImage.color == Color.grey);

        // The emoji shows at once, its sound follows 0.8 s later; a second within 4 s is dropped.
        var played = Field<AudioSource>(Singleton<AudioManager>.Instance, "gameSource").played;
        game.ExecuteSendEmoji(2);
        game.ExecuteSendEmoji(0);
        Assert.Same(Field<Sprite[]>(game, "emojis")[2], Field<UnityEngine.UI.Image>(game, "spriteEmojiLocal").sprite);
        EngineHost.RunFrames(30, Frame);
        Assert.NotEqual("Emoji3", played[played.Count - 1].name);
        EngineHost.RunFrames(30, Frame);
        Assert.Equal("Emoji3", played[played.Count - 1].name);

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
        Assert.True(EngineHost.RunUntil(() => GameStateManager.IsRunning, 150, Frame));

        // Kill 1 loses; once stopped, the match shows its network stats (DEBUG).
        Ai.Profiles.CurrentPlayer.IsRematchAllowed = true;
        debug.ExecuteKill1();
        Assert.True(EngineHost.RunUntil(() => !GameStateManager.IsRunning, 120, Frame));
        Assert.True(Local.Health == 0f && game.centerImage.sprite == EndSprite(1));
        GameObject stats = Field<GameObject>(debug, "uiNetworkStats");
        Assert.True(stats.activeSelf);
        Assert.StartsWith("AVG. ping: ", stats.transform.Find("AvgPing").GetComponent<UnityEngine.UI.Text>().text);
        bool shown = Singleton<PhotonLagSimulationGui>.Instance.Visible;
        debug.ExecuteLagSimButton();
        Assert.NotEqual(shown, Singleton<PhotonLagSimulationGui>.Instance.Visible);

        // Kill 2 wins the rematch, which hid the stats.
        Assert.True(RunUntilAfterscreen());
        Ui.screenLobby.ExecuteRematch();
        Assert.True(EngineHost.RunUntil(() => GameStateManager.IsRunning, 60 * 30, Frame));
        Assert.False(stats.activeSelf);
        debug.ExecuteKill2();
        Assert.True(EngineHost.RunUntil(() => GameStateManager.IsGameEnded, 5, Frame));
        Assert.True(Opponent.Health == 0f && game.centerImage.sprite == EndSprite(0));
    }
}
