/*
 * Checks the saved profile and the hero economy. Launch runs to the menu and waits for the
 * backend's player ID; calling it again reloads the stored profile, so each purchase is checked
 * both in memory and after a restart. Balances and counts are read from Save, hero state from the
 * HeroPreferences list, and feedback sounds through Plays. Snapshot turns everything a purchase
 * can change into one string, so a refused purchase is proved to change nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The player profile and the hero economy on the start's scenes: heroes Brawler (coins,
/// owned), Sprinter (2000 coins) and Tank (5 meats); a restart is a new engine on the same profile folder.
/// </summary>
public class ProfileTests : World {

    /// <summary>A (re)start run to the menu, the backend's player answer in.</summary>
    private void Launch() {
        Load();
        // Both conditions are needed: the menu can appear before the backend has returned the
        // player ID.
        Assert.True(Until(() => InMenu() && Save.playerId != 0));
    }

    private static List<HeroSettings> Heroes => Singleton<HeroPreferences>.Instance.heroSettings;
    private static AudioSource Source(string name) => Get<AudioSource>(Singleton<AudioManager>.Instance, name);
    /// <summary>
    /// Counts how many clips of that name the UI audio source has played; each refused purchase
    /// below adds one NoMoney.
    /// </summary>
    private static int Plays(string sound) => Source("uiSource").played.FindAll(c => c.name == sound).Count;

    /// <summary>The profile in memory, the heroes' progress and what is stored.</summary>
    private static string Snapshot() => CBSerializer.SerializeObject(Save) + Singleton<GameSettings>.Instance.GetStringValue("savedata")
        + string.Join(";", Heroes.Select(h => $"{h.isBought} {h.stamina} {h.staminaRefillTime.Ticks} " + string.Concat(
            h.upgradesHealth.Concat(h.upgradesStamina).Concat(h.upgradesAttack).Concat(h.upgradesDamage).Select(u => u.Bought ? 1 : 0))));

    /// <summary>
    /// The first start gives 6000 coins, 10 meats and one hero. The profile is stored encrypted
    /// under an encrypted key, so no plain savedata key or readable field name appears in
    /// PlayerPrefs.
    /// </summary>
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

        // Buying Sprinter costs 2000 coins (6000 to 4000). The stamina upgrade costs 2 meats (10
        // to 8). UseStamina takes stamina from 4 to 3 and raises matchesPlayed to 1. The restart
        // must restore all of this.
        Heroes[1].Buy();
        Heroes[0].Upgrade(1);                   // stamina: cap 4, stamina 4
        Heroes[0].UseStamina();
        DateTime refill = Heroes[0].staminaRefillTime;
        int blazon = Save.blazonID;

        Launch();
        Assert.Equal(new[] { 4000, 8 }, new[] { Save.player.coins, Save.player.meats });
        Assert.Equal(blazon, Save.blazonID);
        Assert.Equal(new[] { 2, 1, 1 }, new[] { Save.stats.heroesBought, Save.stats.upgradesBought, Save.stats.matchesPlayed });
        Assert.True(Heroes[1].isBought && Heroes[0].upgradesStamina[0].Bought);
        Assert.Equal(3, Heroes[0].stamina);
        // The refill time is stored exactly, not recomputed on load.
        Assert.Equal(refill, Heroes[0].staminaRefillTime);
    }

    /// <summary>
    /// Sprinter takes 2000 coins and Tank 5 meats, 10 to 5; each purchase plays Epic once.
    /// </summary>
    [Fact]
    public void HeroesAreBoughtWithCoinsAndWithMeats() {
        Launch();
        Heroes[1].Buy();
        Heroes[2].Buy();
        Assert.Equal(new[] { 4000, 5, 3, 2 }, new[] { Save.player.coins, Save.player.meats, Save.stats.heroesBought, Plays("Epic") });

        Launch();
        Assert.Equal((true, true, 5), (Heroes[1].isBought, Heroes[2].isBought, Save.player.meats));
    }

    /// <summary>
    /// Upgrade's argument selects a list: 0 health, 1 stamina, 2 attack, 3 damage. Within a list,
    /// entries are bought in order. The first health upgrade costs 500 coins (6000 to 5500) and the
    /// second 1000 (to 4500), giving a health value of 140.
    /// </summary>
    [Fact]
    public void UpgradesAreBoughtInListOrderWithTheirCurrency() {
        Launch();
        HeroSettings brawler = Heroes[0];
        brawler.Upgrade(0);
        Assert.Equal((true, false, 5500), (brawler.upgradesHealth[0].Bought, brawler.upgradesHealth[1].Bought, Save.player.coins));
        brawler.Upgrade(0);
        Assert.Equal((4500, 140), (Save.player.coins, brawler.GetUpgradeHealthValue()));
        // The health list has two entries, so a third call is refused with NoMoney.
        brawler.Upgrade(0);                     // all bought
        Assert.Equal(1, Plays("NoMoney"));
        // Attack costs 800 coins (4500 to 3700) and damage 3 meats (10 to 7); upgradesBought
        // counts all 4.
        brawler.Upgrade(2);
        brawler.Upgrade(3);
        Assert.Equal(new[] { 7, 3700, 2, 1, 15, 4 }, new[] { Save.player.meats, Save.player.coins, brawler.GetUpgradeAttackValue(),
            brawler.GetUpgradeAttackIndex(), brawler.GetUpgradeDamageValue(), Save.stats.upgradesBought });

        Launch();
        brawler = Heroes[0];
        Assert.True(brawler.upgradesHealth[1].Bought && brawler.upgradesAttack[0].Bought && brawler.upgradesDamage[0].Bought);
        Assert.False(brawler.upgradesStamina[0].Bought);
    }

    /// <summary>
    /// Each UseStamina costs one stamina and counts one match: two uses take stamina from 3 to 1
    /// and matchesPlayed from 0 to 2. The first use sets the next refill about 10 minutes ahead.
    /// </summary>
    [Fact]
    public void StaminaIsUsedPerMatchAndBoughtWithCoinsMeatsOrAVideo() {
        Launch();
        HeroSettings brawler = Heroes[0];
        brawler.UseStamina();
        brawler.UseStamina();
        Assert.Equal((1, 2), (brawler.stamina, Save.stats.matchesPlayed));
        Assert.InRange((brawler.staminaRefillTime - DateTime.UtcNow).TotalMinutes, 9.9, 10);
        // Coins buy one point for 100 (6000 to 5900).
        brawler.BuyStamina(Currency.coins, 100);
        Assert.Equal(new[] { 2, 5900 }, new[] { brawler.stamina, Save.player.coins });
        brawler.stamina = 1;                    // meats fill it, not one more
        // Meats fill stamina up to the cap of 3 for 5 meats: from 1 that is two points, not one.
        brawler.BuyStamina(Currency.meats, 5);
        Assert.Equal(new[] { 3, 5 }, new[] { brawler.stamina, Save.player.meats });

        // The video's stamina goes to the hero selected for the room, once the video is watched.
        Heroes[1].Buy();
        HeroSettings sprinter = Heroes[1];
        sprinter.UseStamina();
        // The video reward goes to the hero in PhotonController's roomSettings, which is set to
        // Sprinter here.
        EngineHost.SetField(Singleton<PhotonController>.Instance, "roomSettings", new PhotonController.RoomSettings { Hero = 1 });
        // No ad result has been set, so the video counts as not watched and stamina stays at 2.
        sprinter.BuyStamina(Currency.video, 0); // not watched
        Assert.Equal(2, sprinter.stamina);
        Ads.RewardedVideo.SetNextResult(Ads.ShowResult.Finished);
        sprinter.BuyStamina(Currency.video, 0);
        Assert.Equal(3, sprinter.stamina);

        Launch();
        // The coins are 6000 - 100 - 2000 = 3900, and there were three uses in all.
        Assert.Equal(new[] { 3, 3, 3900, 5, 3 }, new[] { Heroes[0].stamina, Heroes[1].stamina, Save.player.coins,
            Save.player.meats, Save.stats.matchesPlayed });
    }

    /// <summary>
    /// Stamina refills one point every 10 minutes up to the cap. NextStaminaPercentage is the part
    /// of the current interval already passed: with the refill 4 minutes away, 6 of 10 minutes have
    /// passed, which is 0.6.
    /// </summary>
    [Fact]
    public void StaminaComesBackEachRefillTimeUpToTheCap() {
        Launch();
        HeroSettings brawler = Heroes[0];
        for(int i = 0; i < 3; i++) brawler.UseStamina();
        Assert.Equal(0, brawler.stamina);
        Assert.InRange(brawler.NextStaminaPercentage(), 0f, 0.01f);
        brawler.staminaRefillTime = DateTime.UtcNow.AddMinutes(4);
        Assert.InRange(brawler.NextStaminaPercentage(), 0.59f, 0.61f);

        DateTime due = DateTime.UtcNow.AddMinutes(-1);
        brawler.staminaRefillTime = due;
        // A refill that fell due 1 minute ago adds one point on the next frame. The next refill
        // time is due + 10, which is 9 minutes ahead, so 0.1 of the interval has passed.
        EngineHost.Step(1 / 60f);
        Assert.Equal((1, due.AddMinutes(10)), (brawler.stamina, brawler.staminaRefillTime));
        Assert.InRange(brawler.NextStaminaPercentage(), 0.09f, 0.11f);

        // Three intervals passed (say, while the game was closed): two more, then the cap stops it.
        brawler.staminaRefillTime = DateTime.UtcNow.AddMinutes(-25);
        EngineHost.Step(1 / 60f);
        Assert.Equal((3, 0f), (brawler.stamina, brawler.NextStaminaPercentage()));

        Launch();
        Assert.Equal(3, Heroes[0].stamina);
    }

    /// <summary>
    /// Every call below is refused, and each refusal plays NoMoney once: 4 in the first group and 6
    /// in the second make 10. No refusal plays Epic.
    /// </summary>
    [Fact]
    public void RefusedPurchasesChangeNothingAndPlayNoMoney() {
        Launch();
        HeroSettings brawler = Heroes[0];
        string before = Snapshot();
        Heroes[1].Upgrade(0);                   // hero not owned
        brawler.BuyStamina(Currency.coins, 100); // stamina full
        brawler.BuyStamina(Currency.meats, 5);
        Ads.RewardedVideo.SetNextResult(Ads.ShowResult.Finished);
        brawler.BuyStamina(Currency.video, 0);
        // Resets the ad result so the Finished result set above cannot carry into a later call.
        Ads.RewardedVideo.SetNextResult(Ads.ShowResult.Failed);
        Assert.Equal(before, Snapshot());

        // Stamina is lowered so the stamina purchases are refused for lack of currency, not
        // because stamina is full.
        brawler.stamina = 2;
        Save.player.coins = 50;
        Save.player.meats = 1;
        before = Snapshot();
        Heroes[1].Buy();                        // coins short
        Heroes[2].Buy();                        // meats short
        brawler.Upgrade(0);                     // coins
        brawler.Upgrade(3);                     // meats
        brawler.BuyStamina(Currency.coins, 100);
        brawler.BuyStamina(Currency.meats, 5);
        Assert.Equal(before, Snapshot());
        Assert.Equal(10, Plays("NoMoney"));
        Assert.Equal(0, Plays("Epic"));
    }

    /// <summary>
    /// Values are not stored under the plain key. A missing int reads as 0, or as the given default
    /// when the flag is true. A missing string reads as empty, or "-1" with the flag and no
    /// default.
    /// </summary>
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

    /// <summary>
    /// The header groups thousands with a space. After a purchase it shows the change in a tween
    /// text and counts toward the new balance over the next frames. Rank follows exp (3 gives rank
    /// 2). ExecuteStats toggles the stats panel.
    /// </summary>
    [Fact]
    public void HeaderCountsToTheNewBalanceAndShowsProfileAndStats() {
        Launch();
        UiHeader header = Singleton<UiHeader>.Instance;
        Assert.Equal(new[] { "6 000", "10", "1" }, new[] { header.coinsText.text, header.meatsText.text, header.rankText.text });
        Assert.Same(Singleton<BlazonManager>.Instance.blazons[Save.blazonID], Get<Image>(header, "blazon").sprite);

        Heroes[1].Buy();
        EngineHost.Step(1 / 60f);
        Assert.Equal("-2 000", header.coinsTweenText.text);
        // One frame after the purchase the shown coins are strictly between the old and new
        // balances.
        Assert.InRange(int.Parse(header.coinsText.text.Replace(" ", "")), 4001, 5999);
        EngineHost.RunFrames(20);
        Assert.Equal("4 000", header.coinsText.text);
        Heroes[2].Buy();
        EngineHost.RunFrames(20);
        Assert.Equal(new[] { "-5", "5" }, new[] { header.meatsTweenText.text, header.meatsText.text });

        Save.player.exp = 3;
        Save.playerName = "Ann";
        header.UpdateHeader();
        Assert.Equal(new[] { "2", "Ann" }, new[] { header.rankText.text, header.nicknameText.text });

        GameObject stats = Get<GameObject>(header, "stats");
        stats.SetActive(false);
        header.ExecuteStats();
        Assert.Equal((true, "0/0\n0\n0\n3\n0"), (stats.activeSelf, Get<Text>(header, "statsText").text));
        header.ExecuteStats();
        Assert.False(stats.activeSelf);
    }

    [Fact]
    public void LeaderboardRowShowsThePlayer() {
        Launch();
        GameObject row = new GameObject("Row");
        // Fields are read by name through Get, because Init writes to them.
        UiLeaderboardItem item = Blank.Fill(row.AddComponent<UiLeaderboardItem>());
        Text nickname = Get<Text>(item, "nickname"), rank = Get<Text>(item, "rank");
        Image side = Get<Image>(item, "leftSideImage");

        item.Init("Ann", 3, 1200, true, 2);
        // Init's arguments are name, rank, score, whether the row is the player's own, and blazon.
        // The rank gets a trailing dot; the player's own row has a black nickname and meSprite.
        Assert.Equal(("Ann", "3.", "1200", Color.black), (nickname.text, rank.text, Get<Text>(item, "score").text, nickname.color));
        Assert.True(Get<Image>(item, "blazon").sprite == Singleton<BlazonManager>.Instance.blazons[2] && side.sprite == Get<Sprite>(item, "meSprite"));

        item.Init("Bob", 4, 900, false, 0);
        Assert.Same(Get<Sprite>(item, "othersSprite"), side.sprite);
        // Other players' rows use othersSprite, and the rank's red channel is 185/255.
        Assert.Equal(185f / 255f, rank.color.r, 3);
    }
}
