/*
 * Keeps the game's persistent state in one serialized SaveData object and stores it, along with
 * any single value, in PlayerPrefs with both key and value encrypted by AESKrypto. On Awake the
 * object survives scene loads, loads or creates the save, then starts the server requests. Pausing
 * or quitting writes everything back. LoadAll treats the stored string "-1" as "no save yet" and
 * builds a starting profile sized from heroPreferences, whose own Save and Load run alongside the
 * save data. Other classes change saveData directly and call SaveAll to persist it.
 */
using System;
using UnityEngine;

[System.Serializable]
public class SaveData {
    public SL_Hero[] heroes;
    public SL_Player player;
    public SL_Stats stats;
    public int blazonID;
    public PlayerNameType playerNameType;
    public string playerName = string.Empty;
    public string playerSecret = string.Empty;
    public int playerId;
    public int usdSpent;
    public bool soundEnabled = true;
    public bool musicEnabled = true;
    public bool isLowestQuality;
    public bool isFpsTested;
    /// <summary>
    /// App version the save was last loaded with; LoadAll compares it against appVersion and then
    /// overwrites it.
    /// </summary>
    public int currentAppVersion;
}

public class GameSettings : Singleton<GameSettings> {

    public SaveData saveData;
    public bool DEBUG;
    public bool DEBUG_LOG = true;
    public bool DEBUG_AUTO_CONSOLE_CLEAR = true;
    /// <summary>
    /// When true, HeroSettings.UseStamina leaves stamina untouched.
    /// </summary>
    public bool FULL_STAMINA = true;
    public bool FPS_TEST = true;

    public HeroPreferences heroPreferences;

    public int appVersion;

    private void Awake() {
        // Persistence keeps this object, its coroutines and its pause and quit handlers alive
        // across scene changes.
        DontDestroyOnLoad(gameObject);
        if(DEBUG_LOG) {
            Debug.logger.logEnabled = true;
        } else {
            Debug.logger.logEnabled = false;
        }

        // Runs before the coroutines are started, so saveData already exists when their first step
        // executes.
        LoadAll();
        
        StartCoroutine(DatabaseHandler.Instance.IE_RequestStartingData());
        StartCoroutine(DatabaseHandler.Instance.IE_RequestRewards());
        StartCoroutine(DatabaseHandler.Instance.IE_RequestUpdateLeaderboard(RankPreferences.Instance.CurrentRank()));
    }

    private void Start() {
        QualityManager.Instance.SetQuality(FPS_TEST);
    }

    void OnApplicationPause(bool pauseStatus) {
        if(pauseStatus) {
            Analytics.Instance.LogCloseEvent();
            SaveAll();
        } else {
            //Resuming game
        }
    }

    private void OnApplicationQuit() {
        // Reuses the pause path to log the close event and save; in the editor a second save
        // follows.
        OnApplicationPause(true);
        if(Application.isEditor) {
            SaveAll();
        }
    }

    #region Save_And_Load
    /// <summary>
    /// With a default, a stored string equal to defaultValue, including the one PlayerPrefs returns
    /// for a missing key, is parsed directly instead of decrypted. For example, GetIntValue("k",
    /// true, "5") with no entry returns 5. A parse failure leaves 0.
    /// </summary>
    public int GetIntValue(string stringKey, bool hasDefaultValue = false, string defaultValue = "0") {
        int value = 0;
        if(hasDefaultValue) {
            // Lookup uses the encrypted key, so stored entries are found only if Encrypt gives the
            // same output for the same key on every call.
            string defVal = PlayerPrefs.GetString(new AESKrypto().Encrypt(stringKey), defaultValue);
            if(defVal.Equals(defaultValue)) {
                int.TryParse(defaultValue, out value);
            } else {
                int.TryParse(new AESKrypto().Decrypt(defVal), out value);
            }
        } else {
            int.TryParse(new AESKrypto().Decrypt(PlayerPrefs.GetString(new AESKrypto().Encrypt(stringKey))), out value);
        }

        return value;
    }

    /// <summary>
    /// Same flow as GetIntValue. The default "0" is not a valid bool string, so a missing key
    /// yields false unless a default such as "True" is passed.
    /// </summary>
    public bool GetBoolValue(string stringKey, bool hasDefaultValue = false, string defaultValue = "0") {
        bool value = false;
        if(hasDefaultValue) {
            string defVal = PlayerPrefs.GetString(new AESKrypto().Encrypt(stringKey), defaultValue);
            if(defVal.Equals(defaultValue)) {
                bool.TryParse(defaultValue, out value);
            } else {
                bool.TryParse(new AESKrypto().Decrypt(defVal), out value);
            }
        } else {
            bool.TryParse(new AESKrypto().Decrypt(PlayerPrefs.GetString(new AESKrypto().Encrypt(stringKey))), out value);
        }

        return value;
    }

    public float GetFloatValue(string stringKey, bool hasDefaultValue = false, string defaultValue = "0") {
        float value = 0f;
        if(hasDefaultValue) {
            string defVal = PlayerPrefs.GetString(new AESKrypto().Encrypt(stringKey), defaultValue);
            if(defVal.Equals(defaultValue)) {
                float.TryParse(defaultValue, out value);
            } else {
                float.TryParse(new AESKrypto().Decrypt(defVal), out value);
            }
        } else {
            float.TryParse(new AESKrypto().Decrypt(PlayerPrefs.GetString(new AESKrypto().Encrypt(stringKey))), out value);
        }

        return value;
    }

    /// <summary>
    /// Returns defaultValue unchanged when nothing, or the default itself, is stored; LoadAll
    /// relies on the "-1" sentinel here to detect a first start.
    /// </summary>
    public string GetStringValue(string stringKey, bool hasDefaultValue = false, string defaultValue = "-1") {
        string value = "";
        if(hasDefaultValue) {
            string encrVal = PlayerPrefs.GetString(new AESKrypto().Encrypt(stringKey), defaultValue);
            value = encrVal.Equals(defaultValue) ? defaultValue : new AESKrypto().Decrypt(encrVal);
        } else {
            value = new AESKrypto().Decrypt(PlayerPrefs.GetString(new AESKrypto().Encrypt(stringKey)));
        }

        return value;
    }

    public void SetIntValue(string stringKey, int value) {
        // Every type is stored as an encrypted string; the matching Get method decrypts it and
        // parses it back.
        PlayerPrefs.SetString(new AESKrypto().Encrypt(stringKey), new AESKrypto().Encrypt(value.ToString()));
    }

    public void SetBoolValue(string stringKey, bool value) {
        PlayerPrefs.SetString(new AESKrypto().Encrypt(stringKey), new AESKrypto().Encrypt(value.ToString()));
    }

    public void SetFloatValue(string stringKey, float value) {
        PlayerPrefs.SetString(new AESKrypto().Encrypt(stringKey), new AESKrypto().Encrypt(value.ToString()));
    }

    public void SetStringValue(string stringKey, string value) {
        PlayerPrefs.SetString(new AESKrypto().Encrypt(stringKey), new AESKrypto().Encrypt(value));
    }

    /// <summary>
    /// heroPreferences saves its own data first. The whole saveData is then serialized into one
    /// encrypted entry, and PlayerPrefs.Save flushes all pending entries to disk.
    /// </summary>
    public void SaveAll() {
        Debug.Log("Save All");
        // PlayerPrefs data.
        heroPreferences.Save();
        SetStringValue("savedata", CBSerializer.SerializeObject<SaveData>(saveData));
        PlayerPrefs.Save();
    }

    public void LoadAll() {
        string playerData = GetStringValue("savedata", true, "-1");
        if(playerData.Equals("-1")) {
            saveData = new SaveData();
            Debug.Log("Load All First start");

            saveData.currentAppVersion = appVersion;
            // Hero and upgrade arrays are sized from heroPreferences, so each index lines up with
            // heroSettings[i] and its upgrade lists.
            saveData.heroes = new SL_Hero[ heroPreferences.HeroCount ];
            for(int i = 0; i < saveData.heroes.Length; i++) {
                saveData.heroes[i].upgradesAttack = new bool[heroPreferences.heroSettings[i].upgradesAttack.Count];
                saveData.heroes[i].upgradesHealth = new bool[heroPreferences.heroSettings[i].upgradesHealth.Count];
                saveData.heroes[i].upgradesStamina = new bool[heroPreferences.heroSettings[i].upgradesStamina.Count];
                saveData.heroes[i].upgradesDamage = new bool[heroPreferences.heroSettings[i].upgradesDamage.Count];
            }

            saveData.player.coins = 6000;
            saveData.player.meats = 10;
            saveData.player.nextFreeCoins = DateTime.UtcNow;
            // Integer Random.Range excludes the upper bound, so the id is a valid index into
            // blazons.
            saveData.blazonID = UnityEngine.Random.Range(0, BlazonManager.Instance.blazons.Count);
            // The first hero is marked bought both in its settings and in the save, so the two
            // agree; heroesBought below starts at 1 to match.
            heroPreferences.heroSettings[0].isBought = true;
            saveData.heroes[0].isBought = true;
            
            //stats
            saveData.stats.matchesPlayed = 0;
            saveData.stats.matchesWon = 0;
            saveData.stats.matchesLost = 0;
            saveData.stats.matchesWinStreak = 0;
            saveData.stats.upgradesBought = 0;
            saveData.stats.heroesBought = 1;
            saveData.stats.coinsWon = 0;
            saveData.stats.usdSpent = 0;
            saveData.stats.rewardForm = false;
            //player
            saveData.isLowestQuality = false;
            saveData.isFpsTested = false;
            //save
            SaveAll();
            Functions.RegisterForNotifications();
        }  else {
            Debug.Log("Load All");
            saveData = CBSerializer.DeserializeObject<SaveData>(playerData);
            // heroPreferences loads only here; on first start, SaveAll stores its in-memory
            // settings instead.
            heroPreferences.Load();
            if(saveData.currentAppVersion < appVersion) {
                print("Save data - new update");
            }

            // Once this version is saved, the next load sees equal versions and does not print the
            // update message again.
            saveData.currentAppVersion = appVersion;
        }
    }

    public void SetServerProcessPriority() {

    }
    #endregion

    public HeroPreferences HeroPreferences {
        get {
            return heroPreferences;
        }
        set {
            heroPreferences = value;
        }
    }
}
