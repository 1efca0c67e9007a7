using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Menu screens, the hero carousel and the refill popup (issue 6), run from the start's
/// Menu scene (Loader, then Menu, against the backend stand-in).
/// </summary>
public class UiTests : World {

    private const float Frame = 1f / 60f;

    private UiManager ui;
    private ListPositionCtrl carousel;
    private GameSettings settings;

    /// <summary>A first start on the test's profile folder, run until the Menu shows the Play screen.</summary>
    private void Menu() {
        ToMenu();
        EngineHost.Step(Frame);
        ui = Singleton<UiManager>.Instance;
        carousel = ListPositionCtrl.Instance;
        settings = Singleton<GameSettings>.Instance;
    }

    private List<string> RecordEvents() {
        List<string> events = new List<string>();
        ui.ScreenDeactivated += s => events.Add("off " + s);
        ui.ScreenActivated += s => events.Add("on " + s);
        return events;
    }

    private float Unit => carousel.unitPos_L.x;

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

        ui.SwitchToScreen(UiManager.Screens.Play, 0f);
        ui.screenPlay.ExecutePlay();
        List<string> events = RecordEvents();
        header.ExecutePlayerSettings();
        header.ExecuteMeats();
        header.ExecuteStats();
        Assert.Equal(UiManager.Screens.Lobby, ui.currentScreen);
        Assert.Empty(events);
        Assert.Equal(statsShown, stats.activeSelf);
    }

    // (a)
    [Fact]
    public void InternetChangeReachesBothHeaders() {
        Menu();
        GameObject wifi = Get<GameObject>(Singleton<UiHeader>.Instance, "wifi");
        GameObject gameWifi = Get<GameObject>(ui.uiHeaderGame, "wifi");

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
        HeroSettings sprinter = settings.heroPreferences.heroSettings[1];
        sprinter.isBought = true;
        carousel.ClickRight();
        ui.screenPlay.ExecutePlay();

        PhotonController.RoomSettings room = Singleton<PhotonController>.Instance.roomSettings;
        Assert.Equal((1, sprinter.modelType, sprinter.specialType, 100, 0), (room.Hero, room.CharacterModelType, room.CharacterPowerUpType, room.Bet, room.Arena));
        // A player who has not played a match yet plays offline.
        Assert.True(NetworkSettings.OFFLINE_MODE && PhotonNetwork.offlineMode && PhotonNetwork.inRoom);
        Assert.Equal(UiManager.Screens.Lobby, ui.currentScreen);
        Assert.Same(sprinter.image, Get<Image>(ui.screenLobby, "playerImage").sprite);
        Assert.Equal(Functions.GetNumberFormat(100), Get<Text>(ui.screenLobby, "playerBet").text);
    }

    // (c)
    [Fact]
    public void DragAndButtonMoveTheCarouselAndSelectTheNextHero() {
        Menu();
        ListBox[] boxes = carousel.listBoxes;
        float pixelsPerUnit = Camera.main.pixelWidth / (2f * carousel.divideFactor);

        // Press, drag left 0.8 of a box in four frames, release: the fling and the centring finish it.
        Input.mousePosition = new Vector3(640f, 360f, 0f);
        Input.SetMouseButton(0, true);
        EngineHost.Step(Frame);
        for (int i = 1; i <= 4; i++) {
            Input.mousePosition = new Vector3(640f - 0.2f * pixelsPerUnit * i, 360f, 0f);
            EngineHost.Step(Frame);
        }
        Input.SetMouseButton(0, false);
        Assert.True(EngineHost.RunUntil(() => ui.screenPlay.selectedHero == 1, 120, Frame));
        Assert.Equal(0f, X(boxes[2]), 3);
        Assert.Equal(1, boxes[2].contentID);

        carousel.ClickRight();
        Assert.Equal(2, ui.screenPlay.selectedHero);
    }

    // (d)
    [Fact]
    public void RefillPopupShowsAfterAMatch() {
        Menu();
        ui.screenPlay.ExecutePlay();
        HeroSettings hero = settings.heroPreferences.heroSettings[0];
        hero.stamina = 2;
        hero.staminaRefillTime = DateTime.UtcNow.AddMinutes(5);
        UiRefillPopup popup = Get<UiRefillPopup>(ui.screenLobby, "staminaDetails");
        GameObject details = Get<GameObject>(ui.screenLobby, "staminaDetailsGO");
        details.SetActive(false);

        ui.screenLobby.ExecuteStaminaDetail();
        Assert.False(details.activeSelf);
        ui.screenLobby.PrepareAftermatch(true);
        ui.screenLobby.ExecuteStaminaDetail();

        Assert.True(details.activeSelf);
        Assert.Equal("2/3", Get<Text>(popup, "staminaText").text);
        Assert.Matches("^0[45]:[0-5][0-9]$", Get<Text>(popup, "refillTimeText").text);
        ui.screenLobby.ExecuteOneStamina();
        Assert.Equal("3/3", Get<Text>(popup, "staminaText").text);
        Assert.Equal("FULL", Get<Text>(popup, "refillTimeText").text);
    }

    // Rule: the selection wraps at both ends, and a box leaving one end comes back at the other.
    [Fact]
    public void CarouselWrapsAtBothEnds() {
        Menu();
        ListBox[] boxes = carousel.listBoxes;

        carousel.ClickLeft();
        Assert.Equal(2, ui.screenPlay.selectedHero);
        EngineHost.RunFrames(carousel.slidingFrames * 2, Frame);
        // The right box left past the right end and came back on the left, three heroes back.
        Assert.Equal(-Unit, X(boxes[2]), 3);
        Assert.Equal(1, boxes[2].contentID);
        Assert.Equal(2, boxes[0].contentID);
        Assert.Same(settings.heroPreferences.heroSettings[1].image, Get<Image>(boxes[2], "image").sprite);

        carousel.ClickRight();
        carousel.ClickRight();
        Assert.Equal(1, ui.screenPlay.selectedHero);
        EngineHost.RunFrames(carousel.slidingFrames * 2, Frame);
        Assert.Equal(1, boxes[2].contentID);
        Assert.Equal(0f, X(boxes[2]), 3);
    }
}
