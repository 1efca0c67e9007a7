using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Talks to the game's backend at serverUrl: the settings document (version, maintenance, server
/// list), the player's identity, the rewards it holds for the player and the leaderboard.
/// </summary>
public class DatabaseHandler : Singleton<DatabaseHandler> {

    [Serializable]
    public class Settings {
        public int version;
        public bool maintenance;
        public string[] servers;
        public string[] serversLocation;
    }

    [Serializable]
    private class PlayerData {
        public int id;
        public string secret;
        public string name;
        public int nameType;
    }

    [Serializable]
    private class RewardsData {
        public int coins;
        public int meats;
    }

    [Serializable]
    private class LeaderboardData {
        public int position;
        public int count;
    }

    [Tooltip("Address of the game's backend, ending with a slash")]
    [SerializeField] private string serverUrl = "http://127.0.0.1:8080/";

    public Settings settings = new Settings();

    public event Action<bool> OnServerDone = delegate { };
    public event Action<bool> OnChangeVersion = delegate { };
    public event Action OnVersionError = delegate { };
    public event Action<bool> OnServerMaintenance = delegate { };

    private Coroutine playerRequest;

    /// <summary>
    /// Maintenance is reported before the version, so the loading screen's check sees it.
    /// </summary>
    public IEnumerator IE_ReadSettings() {
        UnityWebRequest request = UnityWebRequest.Get(serverUrl + "settings");
        yield return request.SendWebRequest();
        string answer = Answer(request, "settings not read");
        if(answer == null) {
            OnVersionError();
            yield break;
        }
        settings = JsonUtility.FromJson<Settings>(answer);

        OnServerMaintenance(settings.maintenance);
        OnServerDone(settings.servers != null && settings.servers.Length > 0);
        OnChangeVersion(settings.version > Singleton<GameSettings>.Instance.appVersion);
    }

    /// <summary>
    /// A new player (id 0) is registered; a known one re-identifies with its secret and gets its
    /// stored name. The request runs on this object, once at a time, so it finishes even when the
    /// caller (the loading screen) is gone before the answer.
    /// </summary>
    public IEnumerator IE_RequestStartingData() {
        if(playerRequest == null) {
            playerRequest = StartCoroutine(IE_RequestPlayer());
        }
        yield return playerRequest;
    }

    private IEnumerator IE_RequestPlayer() {
        GameSettings gameSettings = Singleton<GameSettings>.Instance;
        UnityWebRequest request = UnityWebRequest.Post(serverUrl + "player", PlayerForm(gameSettings));
        yield return request.SendWebRequest();
        playerRequest = null;
        string answer = Answer(request, "starting data not read");
        if(answer == null) {
            yield break;
        }
        PlayerData player = JsonUtility.FromJson<PlayerData>(answer);

        gameSettings.saveData.playerId = player.id;
        gameSettings.saveData.playerSecret = player.secret;
        gameSettings.saveData.playerName = player.name;
        gameSettings.saveData.playerNameType = (PlayerNameType)player.nameType;
        gameSettings.SaveAll();
    }

    /// <summary>
    /// Waits for the player's id; the backend hands each reward out once.
    /// </summary>
    public IEnumerator IE_RequestRewards() {
        GameSettings gameSettings = Singleton<GameSettings>.Instance;
        yield return new WaitUntil(() => gameSettings.saveData.playerId != 0);

        UnityWebRequest request = UnityWebRequest.Post(serverUrl + "rewards", PlayerForm(gameSettings));
        yield return request.SendWebRequest();
        string answer = Answer(request, "rewards not read");
        if(answer == null) {
            yield break;
        }
        RewardsData rewards = JsonUtility.FromJson<RewardsData>(answer);

        if(rewards.coins != 0 || rewards.meats != 0) {
            gameSettings.saveData.player.coins += rewards.coins;
            gameSettings.saveData.player.meats += rewards.meats;
            gameSettings.SaveAll();
        }
    }

    public IEnumerator IE_RequestUpdateLeaderboard(int rank) {
        GameSettings gameSettings = Singleton<GameSettings>.Instance;
        yield return new WaitUntil(() => gameSettings.saveData.playerId != 0);

        WWWForm form = PlayerForm(gameSettings);
        form.AddField("rank", rank);
        UnityWebRequest request = UnityWebRequest.Post(serverUrl + "leaderboard", form);
        yield return request.SendWebRequest();
        string answer = Answer(request, "leaderboard not updated");
        if(answer != null) {
            LeaderboardData leaderboard = JsonUtility.FromJson<LeaderboardData>(answer);
            Debug.Log("DatabaseHandler - leaderboard position " + leaderboard.position + "/" + leaderboard.count);
        }
    }

    /// <summary>
    /// The text of a finished request, or null (logged with failure) when it failed. Disposes the request.
    /// </summary>
    private static string Answer(UnityWebRequest request, string failure) {
        string answer = null;
        if(request.isNetworkError || request.isHttpError) {
            Debug.Log("DatabaseHandler - " + failure + ": " + request.error);
        } else {
            answer = request.downloadHandler.text;
        }
        request.Dispose();
        return answer;
    }

    private WWWForm PlayerForm(GameSettings gameSettings) {
        WWWForm form = new WWWForm();
        form.AddField("id", gameSettings.saveData.playerId);
        form.AddField("secret", gameSettings.saveData.playerSecret);
        return form;
    }
}
