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
