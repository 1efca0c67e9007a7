using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Backend;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine and Photon stand-ins hold global state, as Unity and PUN do: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// What every test starts from. Reset: a fresh engine, Photon disconnected and online, the game's
/// statics as at launch. A test class deriving from World also gets the backend stand-in on
/// 127.0.0.1 and a profile folder of its own, and (re)starts the game's own scenes (example/Scenes)
/// on them; Dispose resets, stops the backend and deletes the folder.
/// </summary>
public abstract class World : IDisposable {

    protected readonly BackendServer backend = new BackendServer();
    private readonly string dataPath = Path.Combine(Path.GetTempPath(), "world-" + Guid.NewGuid().ToString("N"));

    protected World() {
        backend.Start();
        Reset();
    }

    public void Dispose() {
        Reset();
        backend.Stop();
        if(Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
    }

    public static void Reset() {
        EngineHost.Reset();
        PhotonNetwork.Disconnect();
        PhotonNetwork.offlineMode = false;
        EngineHost.RunFrames(1); // the disconnect's answer reaches an empty world
        PhotonNetwork.SendMonoMessageTargets = null;
        PhotonNetwork.networkingPeer.IsSimulationEnabled = false;
        PhotonNetwork.autoJoinLobby = false;
        PhotonNetwork.PhotonServerSettings.HostType = ServerSettings.HostingOption.PhotonCloud;
        PhotonNetwork.PhotonServerSettings.ServerAddress = "127.0.0.1";
        NetworkSettings.AUTO_SERVER_SETTINGS = NetworkSettings.CUSTOM_SERVER = NetworkSettings.CLOUD_SERVER_EMUL = false;
        NetworkSettings.BEST_REGION_SERVER_ADDRESS = string.Empty;
        PhotonController.gameStartedTime = 0;
        PhotonController.missingPackets = 0;
        EventBuffer.OnEventCall = null;
        Ads.RewardedVideo.SetNextResult(Ads.ShowResult.Failed);
        GameMaster.players.Clear();
        GameStateManager.IsRunning = GameStateManager.IsGameEnded = GameStateManager.IsConnected = GameStateManager.isSimulation = false;
    }

    /// <summary>A (re)start: a fresh world on the same backend and profile folder, the scene loading next frame.</summary>
    protected void Load(string scene = "Loader") {
        Reset();
        Directory.CreateDirectory(dataPath);
        Application.persistentDataPath = dataPath;
        Scenes.Register(backend.Url);
        SceneManager.LoadScene(scene);
    }

    /// <summary>A (re)start run until the menu shows the Play screen.</summary>
    protected void ToMenu() {
        Load();
        Assert.True(Until(() => !Singleton<UiManager>.IsNull && Singleton<UiManager>.Instance.currentScreen == UiManager.Screens.Play), "menu not reached");
    }

    /// <summary>Frames until the condition holds; requests and pings answer in real time.</summary>
    protected static bool Until(Func<bool> condition, float deltaTime = 1 / 60f, int seconds = 15) {
        DateTime end = DateTime.UtcNow.AddSeconds(seconds);
        while(!condition()) {
            if(DateTime.UtcNow > end) return false;
            EngineHost.Step(deltaTime);
            Thread.Sleep(1);
        }
        return true;
    }

    protected static void Frames(int count) {
        for(int i = 0; i < count; i++) {
            EngineHost.Step(1 / 60f);
            Thread.Sleep(1);
        }
    }

    protected static T Get<T>(object target, string field) =>
        (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);

    protected static bool InMenu() => SceneManager.GetActiveScene().name == "Menu";
    protected static SaveData Save => Singleton<GameSettings>.Instance.saveData;
}

/// <summary>
/// PhysicsController's fixed step in an offline room, with players spawned from a prefab as
/// GameMaster spawns them (Player, PhotonView, PlayerNetwork; Input with PlayerNetworkInputs).
/// The GameMaster is never started: it only gates the step, so no lobby or UI runs.
/// </summary>
public class Pitch {

    public readonly PhysicsController physics;
    private readonly GameObject prefab;
    private readonly Transform container;

    public Pitch() {
        World.Reset();
        PhotonNetwork.offlineMode = true;
        PhotonNetwork.CreateRoom("Match");
        GameObject root = new GameObject("GameMaster");
        root.SetActive(false);
        GameMaster gm = Singleton<GameMaster>.instance = root.AddComponent<GameMaster>();
        gm.simpleInputAI = root.AddComponent<SimpleInputAI>();
        gm.SuddenDeathController = new SuddenDeathController();
        gm.photonView = root.AddComponent<PhotonView>();
        Singleton<PhotonController>.instance = root.AddComponent<PhotonController>(); // read by GameMaster's running-state handler
        physics = new GameObject("Physics", typeof(PhysicsController), typeof(HistoryTableManager), typeof(Traps.Manager)).GetComponent<PhysicsController>();
        container = new GameObject("Players").transform;

        prefab = new GameObject("Player");
        prefab.SetActive(false);
        foreach(Type type in new[] { typeof(Player), typeof(PhotonView), typeof(PlayerNetwork) }) prefab.AddComponent(type);
        GameObject input = new GameObject("Input");
        input.transform.SetParent(prefab.transform, false);
        input.AddComponent<PlayerNetworkInputs>().photonView = input.AddComponent<PhotonView>();
        EngineHost.MakePrefab(prefab);

        EngineHost.Step(Time.fixedDeltaTime);
        GameStateManager.frame = 0;
        GameStateManager.IsRunning = true;
    }

    public Player Spawn(Vector3 at, float yaw = 90f, float speed = 5f, float mass = 1f, float damage = 10f) {
        GameObject go = UnityEngine.Object.Instantiate(prefab, container);
        go.SetActive(true);
        go.GetComponent<PhotonView>().viewID = PhotonNetwork.AllocateViewID();
        go.transform.Find("Input").GetComponent<PlayerNetworkInputs>().photonView.viewID = PhotonNetwork.AllocateViewID();
        Player player = go.GetComponent<Player>();
        player.playersContainer = container;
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

    /// <summary>One fixed step per frame; direction(frame) steers the player for the frame about to run.</summary>
    public static void Run(int frames, Player player = null, Func<int, Player.MoveDirection> direction = null) {
        for(int i = 0; i < frames; i++) {
            int next = GameStateManager.frame + 1;
            if(direction != null) player.currentMoveDirection = direction(next);
            EngineHost.Step(Time.fixedDeltaTime);
            Assert.Equal(next, GameStateManager.frame);
        }
    }
}
