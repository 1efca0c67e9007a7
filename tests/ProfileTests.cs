using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The player profile and the hero economy (issue 4): GameSettings, HeroSettings and the header on a
/// built menu scene; a restart is a new engine on the same profile folder.
/// </summary>
public class ProfileTests : IDisposable {

    private readonly string dataPath = Path.Combine(Path.GetTempPath(), "profile-tests-" + Guid.NewGuid().ToString("N"));
    private AudioClip epic, noMoney;
    private AudioSource uiSource, musicSource, gameSource;
    private List<Sprite> blazons;
    private UiHeader header;
    private Image headerBlazon;
    private GameObject statsPanel;
    private Text statsText;

    public void Dispose() {
        EngineHost.Reset();
        if(Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
    }

    /// <summary>A (re)start of the game on the test's profile folder.</summary>
    private void Launch() {
        EngineHost.Reset();
        Directory.CreateDirectory(dataPath);
        Application.persistentDataPath = dataPath;
        SceneManager.RegisterScene("Menu", BuildMenu);
        SceneManager.LoadScene("Menu");
        EngineHost.Step(1 / 60f);
    }

    private static HeroUpgrades Up(Currency currency, int price, int value) =>
        new HeroUpgrades { currency = currency, price = price, value = value };

    private static HeroSettings Hero(string name, Currency currency, int price) => new HeroSettings {
        name = name, currency = currency, price = price, health = 10, damage = 5,
        stamina = 3, maxStamina = 3, STAMINA_REFILL_TIME = 10,
        upgradesHealth = new List<HeroUpgrades> { Up(Currency.coins, 100, 2), Up(Currency.meats, 2, 3) },
        upgradesStamina = new List<HeroUpgrades> { Up(Currency.coins, 200, 2) },
        upgradesAttack = new List<HeroUpgrades> { Up(Currency.meats, 3, 1) },
        upgradesDamage = new List<HeroUpgrades> { Up(Currency.coins, 300, 4) } };

    private static T Child<T>(GameObject parent, string name) where T : Component {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }

    private void BuildMenu() {
        GameObject root = new GameObject("GameSettings");
        HeroPreferences heroes = root.AddComponent<HeroPreferences>();
        heroes.heroSettings = new List<HeroSettings> { Hero("Knight", Currency.coins, 0), Hero("Viking", Currency.coins, 1000),
            Hero("Ninja", Currency.meats, 5), Hero("Pirate", Currency.meats, 50) };
        blazons = new List<Sprite> { new Sprite(), new Sprite(), new Sprite() };
        root.AddComponent<BlazonManager>().blazons = blazons;
        EngineHost.SetField(root.AddComponent<RankPreferences>(), "expForRank", new[] { 0, 3, 10 });
        EngineHost.SetField(root.AddComponent<DatabaseHandler>(), "serverUrl", "http://127.0.0.1:9/");
        root.AddComponent<QualityManager>();
        GameSettings settings = root.AddComponent<GameSettings>();
        Set(settings, "heroPreferences", heroes, "FPS_TEST", false, "FULL_STAMINA", false);

        GameObject audio = new GameObject("Audio");
        AudioManager manager = audio.AddComponent<AudioManager>();
        (epic, noMoney) = (new AudioClip(), new AudioClip());
        musicSource = Child<AudioSource>(audio, "Music");
        (musicSource.clip, musicSource.volume) = (new AudioClip(), 0.8f);
        Set(manager, "uiSource", uiSource = Child<AudioSource>(audio, "Ui"), "gameSource", gameSource = Child<AudioSource>(audio, "Game"), "musicSource", musicSource,
            "ambientSource", Child<AudioSource>(audio, "Ambient"), "sounds", new List<AudioManager.Sound> {
            new AudioManager.Sound { type = AudioManager.SoundType.Epic, clips = new[] { epic } },
            new AudioManager.Sound { type = AudioManager.SoundType.NoMoney, clips = new[] { noMoney } } });

        GameObject canvas = new GameObject("Canvas");
        // Not started, so the Play screen stays current and the header takes taps.
        canvas.AddComponent<UiManager>().enabled = false;
        header = canvas.AddComponent<UiHeader>();
        Text[] texts = Array.ConvertAll(new[] { "Nickname", "Rank", "Coins", "CoinsTween", "Meats", "MeatsTween", "Stats" },
            name => Child<Text>(canvas, name));
        Set(header, "nicknameText", texts[0], "rankText", texts[1], "coinsText", texts[2], "coinsTweenText", texts[3],
            "meatsText", texts[4], "meatsTweenText", texts[5], "statsText", statsText = texts[6],
            "expFill", Child<Image>(canvas, "Exp"), "blazon", headerBlazon = Child<Image>(canvas, "Blazon"),
            "coinsPlayer", Child<Tween.Player>(canvas, "CoinsPlayer"), "meatsPlayer", Child<Tween.Player>(canvas, "MeatsPlayer"),
            "stats", statsPanel = new GameObject("StatsPanel"), "wifi", new GameObject("Wifi"), "optionsIcon", new GameObject("Options"));
        statsPanel.SetActive(false);
    }

    private static void Set(object target, params object[] namesAndValues) {
        for(int i = 0; i < namesAndValues.Length; i += 2) EngineHost.SetField(target, (string)namesAndValues[i], namesAndValues[i + 1]);
    }

    private static SaveData Save => Singleton<GameSettings>.Instance.saveData;
    private static List<HeroSettings> Heroes => Singleton<HeroPreferences>.Instance.heroSettings;
    private int Plays(AudioClip clip) => uiSource.played.FindAll(c => c == clip).Count;

    /// <summary>The profile in memory, the heroes and what is stored.</summary>
    private static string Snapshot() => CBSerializer.SerializeObject(Save) + CBSerializer.SerializeObject(Heroes)
        + Singleton<GameSettings>.Instance.GetStringValue("savedata");

    [Fact]
    public void FirstStartCreatesAndSavesTheProfile_RestartLoadsItWithHeroProgress() {
        Launch();
        Assert.Equal(new[] { 6000, 10, 1 }, new[] { Save.player.coins, Save.player.meats, Save.stats.heroesBought });
        Assert.InRange(Save.blazonID, 0, 2);
        Assert.True(Heroes[0].isBought && !Heroes[1].isBought);
        // Stored encrypted under the encrypted "savedata" key.
        Assert.False(PlayerPrefs.HasKey("savedata"));
        string stored = PlayerPrefs.GetString(new AESKrypto().Encrypt("savedata"));
        Assert.DoesNotContain("coins", stored);
        Assert.Equal(6000, CBSerializer.DeserializeObject<SaveData>(new AESKrypto().Decrypt(stored)).player.coins);

        Heroes[1].Buy();
        Heroes[0].Upgrade(1);
        Heroes[0].UseStamina();
        DateTime refill = Heroes[0].staminaRefillTime;
        int blazon = Save.blazonID;

        Launch();
        Assert.Equal(4800, Save.player.coins);
        Assert.Equal(blazon, Save.blazonID);
        Assert.Equal(new[] { 2, 1, 1 }, new[] { Save.stats.heroesBought, Save.stats.upgradesBought, Save.stats.matchesPlayed });
        Assert.True(Heroes[1].isBought && Heroes[0].upgradesStamina[0].Bought);
        Assert.Equal(4, Heroes[0].stamina);
        Assert.Equal(refill, Heroes[0].staminaRefillTime);
    }

    [Fact]
    public void HeroesAreBoughtWithCoinsAndWithMeats() {
        Launch();
        Heroes[1].Buy();
        Heroes[2].Buy();
        Assert.Equal(new[] { 5000, 5, 3, 2 }, new[] { Save.player.coins, Save.player.meats, Save.stats.heroesBought, Plays(epic) });

        Launch();
        Assert.Equal((true, true, 5), (Heroes[1].isBought, Heroes[2].isBought, Save.player.meats));
    }

    [Fact]
    public void UpgradesAreBoughtInListOrderWithTheirCurrency() {
        Launch();
        HeroSettings knight = Heroes[0];
        knight.Upgrade(0);
        Assert.Equal((true, false, 5900), (knight.upgradesHealth[0].Bought, knight.upgradesHealth[1].Bought, Save.player.coins));
        knight.Upgrade(0);
        Assert.Equal((8, 15), (Save.player.meats, knight.GetUpgradeHealthValue()));
        knight.Upgrade(0);                      // all bought
        Assert.Equal(1, Plays(noMoney));
        knight.Upgrade(2);
        knight.Upgrade(3);
        Assert.Equal(new[] { 5, 5600, 2, 1, 9, 4 }, new[] { Save.player.meats, Save.player.coins, knight.GetUpgradeAttackValue(),
            knight.GetUpgradeAttackIndex(), knight.GetUpgradeDamageValue(), Save.stats.upgradesBought });

        Launch();
        knight = Heroes[0];
        Assert.True(knight.upgradesHealth[1].Bought && knight.upgradesAttack[0].Bought && knight.upgradesDamage[0].Bought);
        Assert.False(knight.upgradesStamina[0].Bought);
    }

    [Fact]
    public void StaminaIsUsedPerMatchAndBoughtWithCoinsMeatsOrAVideo() {
        Launch();
        HeroSettings knight = Heroes[0];
        knight.UseStamina();
        knight.UseStamina();
        Assert.Equal((1, 2), (knight.stamina, Save.stats.matchesPlayed));
        Assert.InRange((knight.staminaRefillTime - DateTime.UtcNow).TotalMinutes, 9.9, 10);
        knight.BuyStamina(Currency.coins, 100);
        Assert.Equal(new[] { 2, 5900 }, new[] { knight.stamina, Save.player.coins });
        knight.BuyStamina(Currency.meats, 5);
        Assert.Equal(new[] { 3, 5 }, new[] { knight.stamina, Save.player.meats });

        // The video's stamina goes to the hero selected for the room, once the video is watched.
        Heroes[1].Buy();
        HeroSettings viking = Heroes[1];
        viking.UseStamina();
        PhotonController photon = new GameObject("Photon").AddComponent<PhotonController>();
        EngineHost.SetField(photon, "roomSettings", new PhotonController.RoomSettings { Hero = 1 });
        viking.BuyStamina(Currency.video, 0);   // not watched
        Assert.Equal(2, viking.stamina);
        Ads.RewardedVideo.SetNextResult(Ads.ShowResult.Finished);
        viking.BuyStamina(Currency.video, 0);
        Assert.Equal(3, viking.stamina);

        Launch();
        Assert.Equal(new[] { 3, 3, 4900, 5, 3 }, new[] { Heroes[0].stamina, Heroes[1].stamina, Save.player.coins,
            Save.player.meats, Save.stats.matchesPlayed });
    }

    [Fact]
    public void StaminaComesBackEachRefillTimeUpToTheCap() {
        Launch();
        HeroSettings knight = Heroes[0];
        for(int i = 0; i < 3; i++) knight.UseStamina();
        Assert.Equal(0, knight.stamina);
        Assert.InRange(knight.NextStaminaPercentage(), 0f, 0.01f);
        knight.staminaRefillTime = DateTime.UtcNow.AddMinutes(4);
        Assert.InRange(knight.NextStaminaPercentage(), 0.59f, 0.61f);

        DateTime due = DateTime.UtcNow.AddMinutes(-1);
        knight.staminaRefillTime = due;
        EngineHost.Step(1 / 60f);
        Assert.Equal((1, due.AddMinutes(10)), (knight.stamina, knight.staminaRefillTime));
        Assert.InRange(knight.NextStaminaPercentage(), 0.09f, 0.11f);

        // Three intervals passed (say, while the game was closed): two more, then the cap stops it.
        knight.staminaRefillTime = DateTime.UtcNow.AddMinutes(-25);
        EngineHost.Step(1 / 60f);
        Assert.Equal((3, 0f), (knight.stamina, knight.NextStaminaPercentage()));

        Launch();
        Assert.Equal(3, Heroes[0].stamina);
    }

    [Fact]
    public void RefusedPurchasesChangeNothingAndPlayNoMoney() {
        Launch();
        HeroSettings knight = Heroes[0];
        string before = Snapshot();
        Heroes[1].Upgrade(0);                   // hero not owned
        knight.BuyStamina(Currency.coins, 100); // stamina full
        knight.BuyStamina(Currency.meats, 5);
        Ads.RewardedVideo.SetNextResult(Ads.ShowResult.Finished);
        knight.BuyStamina(Currency.video, 0);
        Ads.RewardedVideo.SetNextResult(Ads.ShowResult.Failed);
        Assert.Equal(before, Snapshot());

        knight.stamina = 2;
        Save.player.coins = 50;
        Save.player.meats = 1;
        before = Snapshot();
        Heroes[1].Buy();                        // coins short
        Heroes[3].Buy();                        // meats short
        knight.Upgrade(0);
        knight.Upgrade(2);
        knight.BuyStamina(Currency.coins, 100);
        knight.BuyStamina(Currency.meats, 5);
        Assert.Equal(before, Snapshot());
        Assert.Equal(10, Plays(noMoney));
        Assert.Equal(0, Plays(epic));
    }

    [Fact]
    public void StoredValuesAreReadWithAndWithoutADefault() {
        Launch();
        GameSettings settings = Singleton<GameSettings>.Instance;
        settings.SetIntValue("wins", 7);
        settings.SetStringValue("name", "Ann");
        Assert.False(PlayerPrefs.HasKey("wins"));
        Assert.Equal(new[] { 7, 7, 0, 3 }, new[] { settings.GetIntValue("wins"), settings.GetIntValue("wins", true, "3"),
            settings.GetIntValue("losses"), settings.GetIntValue("losses", true, "3") });
        Assert.Equal(new[] { "Ann", "Ann", "", "-1" }, new[] { settings.GetStringValue("name"), settings.GetStringValue("name", true),
            settings.GetStringValue("nick"), settings.GetStringValue("nick", true) });
    }

    [Fact]
    public void HeaderCountsToTheNewBalanceAndShowsProfileAndStats() {
        Launch();
        Assert.Equal(new[] { "6 000", "10", "1", "" }, new[] { header.coinsText.text, header.meatsText.text,
            header.rankText.text, header.nicknameText.text });
        Assert.Same(blazons[Save.blazonID], headerBlazon.sprite);

        Heroes[1].Buy();
        EngineHost.Step(1 / 60f);
        Assert.Equal("-1 000", header.coinsTweenText.text);
        Assert.InRange(int.Parse(header.coinsText.text.Replace(" ", "")), 5001, 5999);
        EngineHost.RunFrames(20);
        Assert.Equal("5 000", header.coinsText.text);
        Heroes[2].Buy();
        EngineHost.RunFrames(20);
        Assert.Equal(new[] { "-5", "5" }, new[] { header.meatsTweenText.text, header.meatsText.text });

        Save.player.exp = 3;
        Save.playerName = "Ann";
        header.UpdateHeader();
        Assert.Equal(new[] { "2", "Ann" }, new[] { header.rankText.text, header.nicknameText.text });

        header.ExecuteStats();
        Assert.Equal((true, "0/0\n0\n0\n3\n0"), (statsPanel.activeSelf, statsText.text));
        header.ExecuteStats();
        Assert.False(statsPanel.activeSelf);
    }

    [Fact]
    public void LeaderboardRowShowsThePlayer() {
        Launch();
        GameObject row = new GameObject("Row");
        UiLeaderboardItem item = row.AddComponent<UiLeaderboardItem>();
        Sprite me = new Sprite(), others = new Sprite();
        Text nickname, rank, score;
        Image blazon, side;
        Set(item, "nickname", nickname = Child<Text>(row, "Nickname"), "rank", rank = Child<Text>(row, "Rank"),
            "score", score = Child<Text>(row, "Score"), "blazon", blazon = Child<Image>(row, "Blazon"),
            "leftSideImage", side = Child<Image>(row, "Side"), "meSprite", me, "othersSprite", others);

        item.Init("Ann", 3, 1200, true, 2);
        Assert.Equal(("Ann", "3.", "1200", Color.black), (nickname.text, rank.text, score.text, nickname.color));
        Assert.True(blazon.sprite == blazons[2] && side.sprite == me);

        item.Init("Bob", 4, 900, false, 0);
        Assert.Same(others, side.sprite);
        Assert.Equal(185f / 255f, rank.color.r, 3);
    }

    [Fact]
    public void MusicAndGameVolumeFadeOverFrames() {
        Launch();
        AudioManager audio = Singleton<AudioManager>.Instance;
        audio.MusicFadeIn();
        Assert.Equal((true, 0f), (musicSource.isPlaying, musicSource.volume));
        EngineHost.Step(0.5f);
        Assert.InRange(musicSource.volume, 0.1f, 0.7f);
        EngineHost.RunFrames(10, 0.1f);
        Assert.Equal(0.8f, musicSource.volume);
        audio.MusicFadeOut();
        EngineHost.RunFrames(10, 0.1f);
        Assert.False(musicSource.isPlaying);

        audio.GameFadeOut();
        EngineHost.RunFrames(12, 0.1f);
        Assert.Equal(0f, gameSource.volume);
        audio.RestoreGameVolume();
        Assert.Equal(1f, gameSource.volume);
    }
}
