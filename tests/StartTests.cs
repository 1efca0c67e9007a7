/*
 * Checks the Loader's start against a local backend. Each test sets the backend's state (version,
 * maintenance, stopped, player data) before Launch, then reads the outcome from the UiLoading
 * panels, Save, NetworkSettings or the backend. Launch runs one frame so the panel references
 * exist and stores them in fields; a second Launch is a restart on the same profile. Ping tests
 * use Load instead, hooking sceneLoaded to change settings before the loader's Start runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The start of the game: the start's Loader scene against the backend stand-in on 127.0.0.1.
/// </summary>
public class StartTests : World {

    /// <summary>
    /// These are reassigned on every Launch, because a restart creates new panel objects.
    /// </summary>
    private GameObject updatePanel, noInternetPanel, maintenancePanel;

    /// <summary>A (re)start, one frame in: the Loader's objects awake and started.</summary>
    private void Launch() {
        Load();
        // One frame makes the Loader's objects run Awake and Start, so UiLoading can be found.
        EngineHost.Step(1 / 60f);
        UiLoading loading = UnityEngine.Object.FindObjectOfType<UiLoading>();
        (updatePanel, noInternetPanel, maintenancePanel) =
            (Get<GameObject>(loading, "updateAvailable"), Get<GameObject>(loading, "noInternet"), Get<GameObject>(loading, "maintenance"));
    }

    [Fact]
    public void SettingsAllowIt_MenuIsReached() {
        Launch();
        Assert.True(Until(InMenu));
    }

    [Fact]
    public void VersionRaised_UpdatePanelAndStorePage() {
        // Version 2 on the backend makes the game show the update panel. After 30 more frames
        // there is still no menu and no maintenance panel.
        backend.SetVersion(2);
        Launch();
        Assert.True(Until(() => updatePanel.activeSelf));
        Frames(30);
        Assert.False(InMenu());
        Assert.False(maintenancePanel.activeSelf);

        UnityEngine.Object.FindObjectOfType<UiLoading>().ExecuteUpdateGame();
        // The update button opens the store address from Functions.
        Assert.Equal(Functions.STORE_URL, Application.lastOpenedURL);
    }

    [Fact]
    public void Maintenance_PanelAndNoMenu() {
        // In maintenance the game stops at its panel and never shows the update panel.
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
        // Without the backend, no player ID is assigned.
        Assert.Equal(0, Save.playerId);

        // Reachability goes off for 2 frames and comes back after the backend restarts on the same
        // port; the loader then reaches the menu and gets a player ID.
        Application.internetReachability = NetworkReachability.NotReachable;
        Frames(2);
        backend.Start(backend.Port);
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Assert.True(Until(InMenu));
        Assert.True(Until(() => Save.playerId != 0));
    }

    [Fact]
    public void AutomaticSelfHosted_PingsBothServers_LowestAverageChosen() {
        Load();
        // The Loader's NetworkSettings set to automatic and self-hosted: after its Awake, before any Start.
        SceneManager.sceneLoaded += (scene, mode) => NetworkSettings.AUTO_SERVER_SETTINGS = NetworkSettings.CUSTOM_SERVER = true;
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        // Console output is captured to read the per-server ping log, and restored in finally so
        // later output is not lost even if an assertion fails.
        Console.SetOut(log);
        try {
            EngineHost.Step(1 / 60f);
            Assert.True(NetworkSettings.CanPingServer);
            Assert.True(Until(InMenu));
        } finally {
            Console.SetOut(console);
        }
        string[] servers = { "127.0.0.1", "127.0.0.2" };
        Assert.Equal(servers[NetworkSettings.BEST_REGION_INDEX], NetworkSettings.BEST_REGION_SERVER_ADDRESS);
        Assert.Equal(Singleton<DatabaseHandler>.Instance.settings.serversLocation[NetworkSettings.BEST_REGION_INDEX], NetworkSettings.BEST_REGION);

        // Maps each logged address to its average ping; ToDictionary throws if an address is
        // logged twice.
        Dictionary<string, int> averages = Regex.Matches(log.ToString(), @"Test Server:.* (127\.0\.0\.\d) avgPing:(\d+)")
            .ToDictionary(m => m.Groups[1].Value, m => int.Parse(m.Groups[2].Value));
        Assert.Equal(servers.Length, averages.Count);
        // The chosen address is the one with the lowest logged average.
        Assert.Equal(averages.Values.Min(), averages[NetworkSettings.BEST_REGION_SERVER_ADDRESS]);
    }

    [Fact]
    public void AutomaticSelfHosted_NoServerAnswers_PingEndsUnavailable() {
        Load();
        SceneManager.sceneLoaded += (scene, mode) => {
            NetworkSettings.AUTO_SERVER_SETTINGS = NetworkSettings.CUSTOM_SERVER = true;
            // Runs before NetworkSettings' handler, which subscribes in its Start.
            Singleton<DatabaseHandler>.Instance.OnServerDone += found => Singleton<DatabaseHandler>.Instance.settings.servers = new[] { "unanswered.invalid" };
        };
        NetworkSettings.PingServerEventArgs result = null;
        EventHandler<NetworkSettings.PingServerEventArgs> done = (sender, e) => result = e;
        NetworkSettings.PingServersDone += done;
        try {
            Assert.True(Until(() => result != null));
        } finally {
            // PingServersDone is static, so the handler is removed even on failure and cannot fire
            // in later tests.
            NetworkSettings.PingServersDone -= done;
        }
        Assert.False(result.IsAvailable || NetworkSettings.IS_SERVER_AVAILABLE);
        Assert.False(InMenu());
    }

    /// <summary>
    /// The backend assigns an ID, a name of "Player" plus that ID, and a secret. After a rename on
    /// the backend, a restart keeps the ID, picks up the new name, and registers no second player.
    /// </summary>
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
        Assert.Equal((PlayerNameType.Custom, 1), (Save.playerNameType, backend.PlayerCount));
    }

    /// <summary>
    /// The rank is sent once the player exists. A reward granted on the backend (500 coins, 3
    /// meats) is credited on the next start: 6000 + 500 and 10 + 3.
    /// </summary>
    [Fact]
    public void Rewards_Credited_AndRankSentToLeaderboard() {
        Launch();
        Assert.True(Until(() => Save.playerId != 0 && backend.GetPlayer(Save.playerId).ranked));
        int id = Save.playerId;
        Assert.Equal(Singleton<RankPreferences>.Instance.CurrentRank(), backend.GetPlayer(id).rank);

        backend.GrantReward(id, 500, 3);
        Launch();
        Assert.True(Until(() => Save.player.coins == 6500));
        Assert.Equal(13, Save.player.meats);
    }

    /// <summary>
    /// On the first start the FPS test ends quickly at maximum quality and drops to the lowest
    /// level. On a restart the saved flag restores level 0 at once, and no test runs in 240 frames.
    /// </summary>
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
