using UnityEngine;

/// <summary>
/// Shows one menu screen at a time and tells the current screen and both headers when the internet
/// connection changes.
/// </summary>
public class UiManager : Singleton<UiManager> {

    public enum Screens {
        Play,
        Pub,
        Shop,
        Player,
        PlayerTree,
        Lobby,
        Game
    }

    public delegate void ScreenEventHandler(Screens screen);

    public event ScreenEventHandler ScreenDeactivated = delegate { };
    public event ScreenEventHandler ScreenActivated = delegate { };

    public UiScreenGame screenGame;
    public UiScreenLobby screenLobby;
    public UiScreenPlay screenPlay;
    public UiScreenPub screenPub;
    public UiHeaderGame uiHeaderGame;
    public UiBottom uiBottom;

    /// <summary>
    /// One screen per Screens value, in the enum's order (the named screens above included).
    /// </summary>
    [SerializeField] private UiScreen[] screens = null;
    [SerializeField] private UiScreen screenOptions = null;

    public Screens currentScreen { get; private set; }

    // The headers start with the wifi icon hidden, that is online.
    private bool isOnline = true;

    /// <summary>
    /// Only the Play screen stays shown; the others are hidden without their deactivation hooks.
    /// </summary>
    private void Start() {
        currentScreen = Screens.Play;
        for (int i = 0; i < screens.Length; i++) {
            if (i != (int)currentScreen) {
                screens[i].gameObject.SetActive(false);
            }
        }
        screenOptions.gameObject.SetActive(false);
        ActivateScreen(currentScreen);
    }

    private void Update() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            GetScreen(currentScreen).GoBack();
        }
        bool online = InternetConnectionStatus.IsInternetConnection();
        if (online != isOnline) {
            isOnline = online;
            GetScreen(currentScreen).NotifyInternetConnectionChanged();
            Singleton<UiHeader>.Instance.InternetChanged(online);
            uiHeaderGame.InternetChanged(online);
        }
    }

    public UiScreen GetScreen(Screens screen) {
        return screens[(int)screen];
    }

    /// <summary>
    /// The current screen is hidden (ScreenDeactivated) and the new one shown (ScreenActivated).
    /// Every caller passes a delay of 0.
    /// </summary>
    public void SwitchToScreen(Screens screen, float delay) {
        UiScreen current = GetScreen(currentScreen);
        if (current.gameObject.activeSelf) {
            current.Deactivate();
            ScreenDeactivated(currentScreen);
        }

        currentScreen = screen;
        ActivateScreen(screen);
    }

    /// <summary>
    /// Options open over the current screen, which stays current.
    /// </summary>
    public void ShowOptions() {
        screenOptions.Activate();
    }

    private void ActivateScreen(Screens screen) {
        GetScreen(screen).Activate();
        ScreenActivated(screen);
    }
}
