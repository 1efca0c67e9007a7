using System;
using System.IO;
using Backend;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Does the host's part of Unity: registers the scenes, starts the backend stand-in, loads the
/// Loader scene and runs frames. In the menu it presses Play and lets the simple AI steer the
/// local player; after the match it quits, which saves the profile.
/// </summary>
public static class Program {

    private const float FrameTime = 1f / 60f;
    private const int MaxFrames = 60 * 180;

    public static int Main() {
        Application.persistentDataPath = Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "persistent")).FullName;
        BackendServer backend = new BackendServer(Path.Combine(Application.persistentDataPath, "backend-players.json"));
        backend.Start(0);
        Scenes.Register(backend.Url);

        string winner = "none";
        GameStateManager.GameEnd += (sender, e) => winner = "player " + e.WinnerPhotonId + (e.IsLocalPlayerWinner ? " (you)" : " (the opponent)");

        SceneManager.LoadScene("Loader");
        int frames = 0;
        bool inMenu = Run(ref frames, () => !Singleton<UiManager>.IsNull && Singleton<UiManager>.Instance.currentScreen == UiManager.Screens.Play);
        bool afterscreen = false;
        if(inMenu) {
            Console.WriteLine("== Menu reached with the profile: " + Profile());
            Console.WriteLine("== Pressing Play with the simple AI steering");
            Singleton<UiManager>.Instance.screenPlay.ExecutePlay();
            Singleton<UiController>.Instance.ExecuteSimpleAi();
            bool played = Run(ref frames, () => Singleton<UiManager>.Instance.currentScreen == UiManager.Screens.Game);
            afterscreen = played && Run(ref frames, () => Singleton<UiManager>.Instance.currentScreen == UiManager.Screens.Lobby);
            if(afterscreen) {
                // The payout counts into the header while the afterscreen shows.
                EngineHost.RunFrames(60 * 5, FrameTime);
            }
        }
        if(!afterscreen) {
            Console.WriteLine("== Stopped after " + frames + " frames: no match reached its afterscreen (online, the stand-in server brings no opponent)");
        }

        EngineHost.Quit();
        backend.Stop();

        Console.WriteLine("== Winner: " + winner + (afterscreen ? ", who takes the pot of " + 2 * Singleton<PhotonController>.Instance.roomSettings.Bet + " coins" : ""));
        Console.WriteLine("== Profile: " + Profile());
        return 0;
    }

    private static string Profile() {
        SaveData save = Singleton<GameSettings>.Instance.saveData;
        return "coins " + save.player.coins + ", meats " + save.player.meats + ", matches played " + save.stats.matchesPlayed
            + ", won " + save.stats.matchesWon + ", lost " + save.stats.matchesLost;
    }

    /// <summary>
    /// Runs frames until the condition holds, within the frame budget left.
    /// </summary>
    private static bool Run(ref int frames, Func<bool> condition) {
        int start = Time.frameCount;
        bool reached = EngineHost.RunUntil(condition, MaxFrames - frames, FrameTime);
        frames += Time.frameCount - start;
        return reached;
    }
}
