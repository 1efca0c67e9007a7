/*
 * Tests the game's menu by booting the real Loader and Menu scenes through World, then pressing
 * buttons or feeding mouse, touch and key input while stepping the engine frame by frame. Menu
 * caches the UI manager, carousel and settings singletons in fields, so it must run first in every
 * test before those fields are used. RecordEvents hooks the manager's screen events so a test can
 * check which transitions fired and in what order. Private UI fields are read by name through
 * World's reflective Get.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Menu screens, the hero carousel, the Pub and the refill popup, run from the
/// start's Menu scene (Loader, then Menu, against the backend stand-in).
/// </summary>
public class UiTests : World {

    /// <summary>
    /// One sixtieth of a second, so each Step is one frame at 60 fps.
    /// </summary>
    private const float Frame = 1f / 60f;

    private UiManager ui;
    private ListPositionCtrl carousel;
    private GameSettings settings;

    /// <summary>A first start on the test's profile folder, run until the Menu shows the Play screen.</summary>
    private void Menu() {
        ToMenu();
        EngineHost.Step(Frame);
        // Cached only after ToMenu has reached the Play screen, so every test reads the instances
        // of its own run.
        ui = Singleton<UiManager>.Instance;
        carousel = ListPositionCtrl.Instance;
        settings = Singleton<GameSettings>.Instance;
    }

    /// <summary>
    /// Only transitions after the call are captured, so tests subscribe after their setup steps,
    /// and the handlers stay attached for the rest of the test.
    /// </summary>
    private List<string> RecordEvents() {
        List<string> events = new List<string>();
        ui.ScreenDeactivated += s => events.Add("off " + s);
        ui.ScreenActivated += s => events.Add("on " + s);
        return events;
    }

    /// <summary>
    /// The carousel's one-box offset, used to check where a wrapped box lands.
    /// </summary>
    private float Unit => carousel.unitPos_L.x;

    /// <summary>
    /// Local x, so the centred box reads 0 whatever the parent's position.
    /// </summary>
    private static float X(ListBox box) => box.transform.localPosition.x;

    // (a)
    [Fact]
    public void HeaderButtonsOpenTheirScreensAndNothingOnTheLobby() {
        Menu();
        UiHeader header = Singleton<UiHeader>.Instance;

        header.ExecutePlayerSettings();
        Assert.Equal(UiManager.Screens.Player, ui.currentScreen);
        header.ExecutePlayerTree();
        Assert.Equal(UiManager.Screens.PlayerTree, ui.currentScreen);
        header.ExecuteCoins();
        Assert.True(ui.GetScreen(UiManager.Screens.Shop).gameObject.activeSelf);
        header.ExecuteOptions();
        Assert.True(Get<UiScreen>(ui, "screenOptions").gameObject.activeSelf);
        GameObject stats = Get<GameObject>(header, "stats");
        bool statsShown = stats.activeSelf;

        // Switching with a zero delay and then pressing Play puts the menu in the Lobby before
        // recording starts, so only the header presses made on the Lobby are checked.
        ui.SwitchToScreen(UiManager.Screens.Play, 0f);
        ui.screenPlay.ExecutePlay();
        List<string> events = RecordEvents();
        header.ExecutePlayerSettings();
        header.ExecuteMeats();
        header.ExecuteStats();
        Assert.Equal(UiManager.Screens.Lobby, ui.currentScreen);
        Assert.Empty(events);
        // Stats visibility is compared with its value from before, so a toggle on the Lobby would
        // fail here.
        Assert.Equal(statsShown, stats.activeSelf);
    }

    // (a)
    [Fact]
    public void InternetChangeReachesBothHeaders() {
        Menu();
        GameObject wifi = Get<GameObject>(Singleton<UiHeader>.Instance, "wifi");
        GameObject gameWifi = Get<GameObject>(ui.uiHeaderGame, "wifi");

        // The wifi icons are active while the internet is unreachable and inactive when it is
        // reachable; one frame updates both headers.
        Application.internetReachability = NetworkReachability.NotReachable;
        EngineHost.Step(Frame);
        Assert.Equal((true, true), (wifi.activeSelf, gameWifi.activeSelf));

        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        EngineHost.Step(Frame);
        Assert.Equal((false, false), (wifi.activeSelf, gameWifi.activeSelf));
    }

    // (b)
    [Fact]
    public void PlayLeadsIntoTheLobbyWithTheSelectedHero() {
        Menu();
        // Index 1 is marked bought before ClickRight moves the selection from hero 0 to it.
        HeroSettings sprinter = settings.heroPreferences.heroSettings[1];
        sprinter.isBought = true;
        carousel.ClickRight();
        ui.screenPlay.ExecutePlay();

        PhotonController.RoomSettings room = Singleton<PhotonController>.Instance.roomSettings;
        // Hero index, the hero's model and special type, a bet of 100 and arena 0 are checked in a
        // single tuple.
        Assert.Equal((1, sprinter.modelType, sprinter.specialType, 100, 0), (room.Hero, room.CharacterModelType, room.CharacterPowerUpType, room.Bet, room.Arena));
        // A player who has not played a match yet plays offline.
        Assert.True(NetworkSettings.OFFLINE_MODE && PhotonNetwork.offlineMode && PhotonNetwork.inRoom);
        Assert.Equal(UiManager.Screens.Lobby, ui.currentScreen);
        Assert.Same(sprinter.image, Get<Image>(ui.screenLobby, "playerImage").sprite);
        Assert.Equal(Functions.GetNumberFormat(100), Get<Text>(ui.screenLobby, "playerBet").text);
    }

    // (c)
    [Fact]
    public void MouseAndFingerDragsMoveTheCarouselToTheNextHero() {
        Menu();
        ListBox[] boxes = carousel.listBoxes;
        // At(step, y) starts at x 640 and moves left 0.2 of a box per step. For example, a width
        // of 1280 with a divideFactor of 2 gives 320 pixels per box, so step 4 sits at 640 - 256 =
        // 384.
        float pixelsPerUnit = Camera.main.pixelWidth / (2f * carousel.divideFactor);
        Vector2 At(int step, float y) => new Vector2(640f - 0.2f * pixelsPerUnit * step, y);

        // Press, drag left 0.8 of a box in four frames, release: the fling and the centring finish it.
        Input.mousePosition = At(0, 360f);
        Input.SetMouseButton(0, true);
        EngineHost.Step(Frame);
        for (int i = 1; i <= 4; i++) {
            Input.mousePosition = At(i, 360f);
            EngineHost.Step(Frame);
        }
        Input.SetMouseButton(0, false);
        // Allows up to 120 frames for the fling and centring. Afterwards boxes[2] sits at x 0 and
        // holds hero 1.
        Assert.True(EngineHost.RunUntil(() => ui.screenPlay.selectedHero == 1, 120, Frame));
        Assert.Equal(0f, X(boxes[2]), 3);
        Assert.Equal(1, boxes[2].contentID);

        // A finger the same way, begun in the carousel's touch band (y 1184 to 1284).
        Input.SetTouch(TouchPhase.Began, At(0, 1234f));
        EngineHost.Step(Frame);
        for (int i = 1; i <= 4; i++) {
            Input.SetTouch(TouchPhase.Moved, At(i, 1234f));
            EngineHost.Step(Frame);
        }
        // Ended at the last move's position, so the release adds no extra distance.
        Input.SetTouch(TouchPhase.Ended, At(4, 1234f));
        Assert.True(EngineHost.RunUntil(() => ui.screenPlay.selectedHero == 2, 120, Frame));
    }

    // (d)
    [Fact]
    public void RefillPopupShowsAfterAMatch() {
        Menu();
        ui.screenPlay.ExecutePlay();
        HeroSettings hero = settings.heroPreferences.heroSettings[0];
        // Two of three stamina, with the refill five minutes away, so the timer shows 04:xx or
        // 05:xx depending on how long the test has run.
        hero.stamina = 2;
        hero.staminaRefillTime = DateTime.UtcNow.AddMinutes(5);
        UiRefillPopup popup = Get<UiRefillPopup>(ui.screenLobby, "staminaDetails");

        ui.screenLobby.ExecuteStaminaDetail();
        // Before PrepareAftermatch the detail button leaves the popup closed.
        Assert.False(popup.gameObject.activeSelf);
        ui.screenLobby.PrepareAftermatch(true);
        ui.screenLobby.ExecuteStaminaDetail();

        Assert.True(popup.gameObject.activeSelf);
        Assert.Equal("2/3", Get<Text>(popup, "staminaText").text);
        Assert.Matches("^0[45]:[0-5][0-9]$", Get<Text>(popup, "refillTimeText").text);
        // Adding one stamina fills the hero to 3/3, and the timer text then reads FULL.
        ui.screenLobby.ExecuteOneStamina();
        Assert.Equal("3/3", Get<Text>(popup, "staminaText").text);
        Assert.Equal("FULL", Get<Text>(popup, "refillTimeText").text);
    }

    // The back key returns to Play (the lobby ignores it).
    [Fact]
    public void BackKeyReturnsToPlayButNotFromTheLobby() {
        Menu();
        // Escape is held for exactly one step and then released.
        void Back() {
            Input.SetKey(KeyCode.Escape, true);
            EngineHost.Step(Frame);
            Input.SetKey(KeyCode.Escape, false);
        }
        ui.uiBottom.ExecuteButtonShop();
        List<string> events = RecordEvents();
        Back();
        // Deactivation of the old screen is recorded before activation of the new one.
        Assert.Equal(new[] { "off Shop", "on Play" }, events);
        Assert.Equal((UiManager.Screens.Play, true), (ui.currentScreen, ui.screenPlay.gameObject.activeSelf));
        ui.screenPlay.ExecutePlay();
        Back();
        Assert.Equal(UiManager.Screens.Lobby, ui.currentScreen);
    }

    // The Pub buys and upgrades the carousel's hero; back on Play, that hero starts the match.
    [Fact]
    public void PubBuysAndUpgradesTheCarouselsHero_PlayStartsWithIt() {
        Menu();
        UiScreenPub pub = ui.screenPub;
        HeroSettings tank = settings.heroPreferences.heroSettings[2];
        carousel.ClickRight();                  // the Sprinter, on Play
        ui.uiBottom.ExecuteButtonPub();
        Assert.Equal("Sprinter", Get<Text>(pub, "heroName").text);
        carousel.ClickRight();                  // the Tank, on the Pub

        Save.player.meats = 4;                  // the Tank costs 5
        pub.ExecuteBuy();
        // The buy fails and the meats are left untouched.
        Assert.Equal((false, 4), (tank.isBought, Save.player.meats));
        // With 8 meats the buy costs 5, leaving 3; the first upgrade spends those 3, and the
        // second, at 6, fails with 0 left.
        Save.player.meats = 8;
        pub.ExecuteBuy();
        pub.ExecuteUpgrade(3);                  // damage for 3 meats
        pub.ExecuteUpgrade(3);                  // the next costs 6
        // The header's meat text is checked only after 20 frames have run.
        EngineHost.RunFrames(20, Frame);
        Assert.Equal((true, true, false, 0, "0"), (tank.isBought, tank.upgradesDamage[0].Bought, tank.upgradesDamage[1].Bought,
            Save.player.meats, Singleton<UiHeader>.Instance.meatsText.text));

        // Going back shows the Pub's last carousel choice on Play, and that hero then starts the
        // room.
        pub.GoBack();
        Assert.Equal("Tank", Get<Text>(ui.screenPlay, "heroName").text);
        ui.screenPlay.ExecutePlay();
        Assert.Equal((UiManager.Screens.Lobby, 2), (ui.currentScreen, Singleton<PhotonController>.Instance.roomSettings.Hero));
    }

    // Rule: the selection wraps at both ends, and a box leaving one end comes back at the other.
    [Fact]
    public void CarouselWrapsAtBothEnds() {
        Menu();
        ListBox[] boxes = carousel.listBoxes;

        // Left from hero 0 wraps to hero 2, the last of three.
        carousel.ClickLeft();
        Assert.Equal(2, ui.screenPlay.selectedHero);
        // Twice slidingFrames lets the slide finish before positions are read.
        EngineHost.RunFrames(carousel.slidingFrames * 2, Frame);
        // The right box left past the right end and came back on the left, three heroes back.
        Assert.Equal(-Unit, X(boxes[2]), 3);
        Assert.Equal(1, boxes[2].contentID);
        Assert.Equal(2, boxes[0].contentID);
        Assert.Same(settings.heroPreferences.heroSettings[1].image, Get<Image>(boxes[2], "image").sprite);

        // Two right clicks from hero 2 wrap through 0 to 1.
        carousel.ClickRight();
        carousel.ClickRight();
        Assert.Equal(1, ui.screenPlay.selectedHero);
        EngineHost.RunFrames(carousel.slidingFrames * 2, Frame);
        Assert.Equal(1, boxes[2].contentID);
        Assert.Equal(0f, X(boxes[2]), 3);
    }
}
