using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Backend;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The start of the game (issue 5): the Loader scene against the backend stand-in on 127.0.0.1.
/// </summary>
public class StartTests : IDisposable {

    private readonly BackendServer backend = new BackendServer();
    private readonly string dataPath = Path.Combine(Path.GetTempPath(), "start-tests-" + Guid.NewGuid().ToString("N"));
    private GameObject updatePanel, noInternetPanel, maintenancePanel;
    private bool pingServers;

    public StartTests() {
        backend.Start();
    }

    public void Dispose() {
        EngineHost.Reset();
        backend.Stop();
        if(Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
    }

    /// <summary>A fresh engine on the test's profile folder, then the Loader scene.</summary>
    private void Launch() {
        EngineHost.Reset();
        Directory.CreateDirectory(dataPath);
        Application.persistentDataPath = dataPath;
        EngineHost.DefineTags("GameSettings");
        SceneManager.RegisterScene("Loader", BuildLoader);
        SceneManager.RegisterScene("Menu", () => new GameObject("Menu"));
        SceneManager.LoadScene("Loader");
        EngineHost.Step(1 / 60f);
    }

    private void BuildLoader() {
        GameObject root = new GameObject("GameSettings");
        root.tag = "GameSettings"; // GameSettings keeps this object across scenes
        HeroPreferences heroes = root.AddComponent<HeroPreferences>();
        heroes.heroSettings = new List<HeroSettings> { new HeroSettings {
            name = "Hero", upgradesHealth = new List<HeroUpgrades>(), upgradesStamina = new List<HeroUpgrades>(),
            upgradesAttack = new List<HeroUpgrades>(), upgradesDamage = new List<HeroUpgrades>() } };
        root.AddComponent<BlazonManager>().blazons = new List<Sprite> { new Sprite() };
        root.AddComponent<RankPreferences>();
        EngineHost.SetField(root.AddComponent<DatabaseHandler>(), "serverUrl", backend.Url);
        EngineHost.SetField(root.AddComponent<QualityManager>(), "fpsTester", root.AddComponent<FpsTester>());
        GameSettings settings = root.AddComponent<GameSettings>();
        settings.heroPreferences = heroes;
        settings.appVersion = 1;

        NetworkSettings network = new GameObject("NetworkSettings").AddComponent<NetworkSettings>();
        EngineHost.SetField(network, "_autoServerSettings", pingServers);
        EngineHost.SetField(network, "_customServer", pingServers);
        EngineHost.SetField(network, "_maxPlayers", (byte)2);

        GameObject canvas = new GameObject("Canvas");
        updatePanel = Panel(canvas, "UpdateAvailable");
        noInternetPanel = Panel(canvas, "NoInternet");
        maintenancePanel = Panel(canvas, "Maintenance");
        UiLoading loading = canvas.AddComponent<UiLoading>();
        EngineHost.SetField(loading, "updateAvailable", updatePanel);
        EngineHost.SetField(loading, "noInternet", noInternetPanel);
        EngineHost.SetField(loading, "maintenance", maintenancePanel);
        EngineHost.SetField(loading, "loadingCircle", Panel(canvas, "LoadingCircle").transform);
    }

    private static GameObject Panel(GameObject parent, string name) {
        GameObject panel = new GameObject(name);
        panel.transform.SetParent(parent.transform);
        return panel;
    }

    /// <summary>Frames until the condition holds; requests and pings answer in real time.</summary>
    private static bool Until(Func<bool> condition, float deltaTime = 1 / 60f, int seconds = 15) {
        DateTime end = DateTime.UtcNow.AddSeconds(seconds);
        while(!condition()) {
            if(DateTime.UtcNow > end) return false;
            EngineHost.Step(deltaTime);
            Thread.Sleep(1);
        }
        return true;
    }

    private static void Frames(int count, float deltaTime = 1 / 60f) {
        for(int i = 0; i < count; i++) {
            EngineHost.Step(deltaTime);
            Thread.Sleep(1);
        }
    }

    private static bool InMenu() => SceneManager.GetActiveScene().name == "Menu";
    private static SaveData Save => Singleton<GameSettings>.Instance.saveData;

    [Fact]
    public void SettingsAllowIt_MenuIsReached() {
        Launch();
        Assert.True(Until(InMenu));
        Assert.True(NetworkSettings.IS_SERVER_AVAILABLE);
    }

    [Fact]
    public void VersionRaised_UpdatePanelAndStorePage() {
        backend.SetVersion(2);
        Launch();
        Assert.True(Until(() => updatePanel.activeSelf));
        Frames(30);
        Assert.False(InMenu());
        Assert.False(maintenancePanel.activeSelf);

        UnityEngine.Object.FindObjectOfType<UiLoading>().ExecuteUpdateGame();
        Assert.Equal(Functions.STORE_URL, Application.lastOpenedURL);
    }

    [Fact]
    public void Maintenance_PanelAndNoMenu() {
        backend.SetMaintenance(true);
        Launch();
        Assert.True(Until(() => maintenancePanel.activeSelf));
        Frames(30);
        Assert.False(InMenu());
        Assert.False(updatePanel.activeSelf);
    }

    [Fact]
    public void BackendUnreachable_NoInternetPanel_ThenBackReadsAgain() {
        backend.Stop();
        Launch();
        Assert.True(Until(() => noInternetPanel.activeSelf));
        Frames(30);
        Assert.False(InMenu());
        Assert.Equal(0, Save.playerId);

        Application.internetReachability = NetworkReachability.NotReachable;
        Frames(2);
        backend.Start(backend.Port);
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Assert.True(Until(InMenu));
        Assert.True(Until(() => Save.playerId != 0));
    }

    [Fact]
    public void AutomaticSelfHosted_PingsBothServers_LowestAverageChosen() {
        pingServers = true;
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try {
            Launch();
            Assert.True(NetworkSettings.CanPingServer);
            Assert.True(Until(InMenu));
        } finally {
            Console.SetOut(console);
        }
        string[] servers = { "127.0.0.1", "127.0.0.2" };
        Assert.Contains(NetworkSettings.BEST_REGION_SERVER_ADDRESS, servers);
        Assert.Equal(servers[NetworkSettings.BEST_REGION_INDEX], NetworkSettings.BEST_REGION_SERVER_ADDRESS);
        Assert.Equal(Singleton<DatabaseHandler>.Instance.settings.serversLocation[NetworkSettings.BEST_REGION_INDEX], NetworkSettings.BEST_REGION);

        Dictionary<string, int> averages = Regex.Matches(log.ToString(), @"Test Server:.* (127\.0\.0\.\d) avgPing:(\d+)")
            .ToDictionary(m => m.Groups[1].Value, m => int.Parse(m.Groups[2].Value));
        Assert.Equal(servers.Length, averages.Count);
        Assert.Equal(averages.Values.Min(), averages[NetworkSettings.BEST_REGION_SERVER_ADDRESS]);
    }

    [Fact]
    public void PlayerId_FromBackend_ThenReidentifiedOnRestart() {
        Launch();
        Assert.True(Until(() => Save.playerId != 0 && InMenu()));
        int id = Save.playerId;
        Assert.Equal("Player" + id, Save.playerName);
        Assert.Equal(backend.GetPlayer(id).secret, Save.playerSecret);

        backend.SetPlayerName(id, "Renamed", (int)PlayerNameType.Custom);
        Launch();
        Assert.Equal(id, Save.playerId);
        Assert.True(Until(() => Save.playerName == "Renamed"));
        Assert.Equal(PlayerNameType.Custom, Save.playerNameType);
        Assert.Equal(id, Save.playerId);
        Assert.Equal(1, backend.PlayerCount);
    }

    [Fact]
    public void Rewards_CreditedOnce_AndRankSentToLeaderboard() {
        Launch();
        Assert.True(Until(() => Save.playerId != 0 && backend.GetPlayer(Save.playerId).ranked));
        int id = Save.playerId;
        Assert.Equal(Singleton<RankPreferences>.Instance.CurrentRank(), backend.GetPlayer(id).rank);

        backend.GrantReward(id, 500, 3);
        Launch();
        Assert.True(Until(() => Save.player.coins == 6500));
        Assert.Equal(13, Save.player.meats);
        Assert.Equal(0, backend.GetPlayer(id).pendingCoins);

        Launch();
        Assert.True(Until(() => InMenu() && backend.RequestCount >= 12));
        Frames(10);
        Assert.Equal(6500, Save.player.coins);
    }

    [Fact]
    public void FpsTest_FirstStartOnly_KeepsLowestQualityWhenSlow() {
        Launch();
        QualitySettings.SetQualityLevel(QualitySettings.names.Length - 1);
        Assert.True(Until(() => Save.isFpsTested, 0.1f));
        Assert.True(Save.isLowestQuality);
        Assert.Equal(0, QualitySettings.GetQualityLevel());

        QualitySettings.SetQualityLevel(QualitySettings.names.Length - 1);
        Launch();
        bool tested = false;
        UnityEngine.Object.FindObjectOfType<FpsTester>().TestEnded += (s, e) => tested = true;
        Assert.Equal(0, QualitySettings.GetQualityLevel());
        Frames(240);
        Assert.False(tested);
        Assert.True(Save.isLowestQuality);
    }
}
