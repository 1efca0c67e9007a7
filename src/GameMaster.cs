/*
 * Drives a two-player Photon match from lobby to afterscreen: it loads the arena scene additively,
 * spawns player objects through RPCs, runs the start countdown, detects the winner and arranges
 * rematches. Progress is gated by one-shot flags (_shouldShowLobby, _shouldShowGame,
 * _shouldStartGame, _shouldRematch, _shouldRematchShowGame). Online, the master client checks them
 * in CheckNewCustomProperties whenever a player's custom properties change; offline,
 * CheckOfflineGameState checks them against local flags. Peers advance the match by publishing
 * properties such as IsArenaLoaded, LobbyAnimationFinished, ReadyForGame and WantRematch, and the
 * master answers with RPC_ShowLobby, RPC_ShowGame, RPC_StartGame or RPC_Rematch. The static player
 * list is index-aligned with the arena's placeholders, and a server process skips all UI work.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Stores;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameMaster : Singleton<GameMaster> {

    /// <summary>
    /// Set from the "Arena" object once the additive arena scene has loaded; ResetGame,
    /// RPC_CreatePlayer and the camera zoom read its placeholders and zoom points, so they need a
    /// loaded arena.
    /// </summary>
    public Arena arena;

    public PhotonView photonView;
    public GameObject playerPrefab;
    public Transform playersContainer;

    /// <summary>
    /// While its isRunning is true, UpdateInputs leaves keyboard and touch direction handling
    /// alone.
    /// </summary>
    public SimpleInputAI simpleInputAI;

    /// <summary>
    /// Static so the static index helpers can search it; entry i is placed on
    /// arena.playerPlaceholders[i], and the order is the order in which player objects were
    /// created. CheckPlayerHealth compares entries 0 and 1.
    /// </summary>
    [HideInInspector]
    public static List<Player> players = new List<Player>();
    /// <summary>
    /// Same objects in the same order as players; Clear destroys these and empties both lists
    /// together.
    /// </summary>
    [HideInInspector]
    public List<GameObject> playersGo = new List<GameObject>();

    /// <summary>
    /// Set when a rematch's RPC_ShowGame is sent and reported to analytics at match start; it is
    /// cleared only in OnDisconnect.
    /// </summary>
    public bool isRematchGame;
    [HideInInspector]
    public Player.MoveDirection playersMoveDirection;

    /// <summary>
    /// Set by ShowGame; it decides whether a disconnect opens the afterscreen and whether Clear
    /// resets the UiController.
    /// </summary>
    public bool IsGamePlayed;

    [HideInInspector]
    public SuddenDeathController SuddenDeathController;

    protected bool isHoldingRight, isHoldingLeft;
    /// <summary>
    /// Each _should... flag is armed by setting it true and is cleared the moment its RPC is sent,
    /// so repeated checks on every property change produce one RPC per trigger. The show-game and
    /// start-game gates start armed; the lobby gate waits for RequestShowLobby.
    /// </summary>
    private bool _shouldShowLobby, _shouldShowGame = true, _shouldStartGame = true;
    /// <summary>
    /// Seconds left in the start countdown; together with _countdownValue, the next whole number to
    /// display, it drives the timer in Update.
    /// </summary>
    private float _startGameTime;
    private int _countdownValue;
    /// <summary>
    /// Seconds until ShowAfterscreen runs; GameEnd sets 3 and OnDisconnect zeroes it so a pending
    /// afterscreen is cancelled.
    /// </summary>
    private float _timeToShowAfterscreen;
    private bool _isLocalPlayerWinner;
    private int _playerWinnerPhotonId;
    private Scene _arenaScene;
    /// <summary>
    /// Set by LoadArena and polled by Update; _isArenaSceneLoaded then gates UnloadArena and the
    /// offline show-game steps.
    /// </summary>
    private bool _isLoadingArenaScene;
    private bool _isArenaSceneLoaded;
    private bool _shouldRematchShowGame, _shouldRematch;
    /// <summary>
    /// Makes AllPlayersConnected fire once per connection; OnDisconnect clears it for the next one.
    /// </summary>
    private bool _wasConnectedWithAllPlayers;
    /// <summary>
    /// Local copies of the LobbyAnimationFinished, ReadyForGame and WantRematch properties; only
    /// CheckOfflineGameState reads them, since offline there is no other peer to report them.
    /// </summary>
    private bool _lobbyAnimationFinished;
    private bool _readyForGame;
    private bool _wantRematch;

    /// <summary>
    /// Arena index passed to LoadArena, reported again with the match-end analytics.
    /// </summary>
    private int _arenaID;

    /// <summary>
    /// Proxies the static GameStateManager.IsRunning, so this instance and every other reader share
    /// one running flag.
    /// </summary>
    public bool IsGameRunning {

        get { return GameStateManager.IsRunning; }
        set { GameStateManager.IsRunning = value; }
    }

    /// <summary>
    /// If no object tagged GameSettings exists, the Loader scene replaces the current one and the
    /// method returns; later code reads Singleton&lt;GameSettings&gt; and expects it to be present.
    /// </summary>
    private void Awake() {

        if (GameObject.FindWithTag ( "GameSettings" ) == null) {

            SceneManager.LoadScene ( "Loader" );
            return;
        }
    }

    private void Start() {

        // Starting and stopping network stats follows the running flag through
        // OnRunningStateChanged.
        GameStateManager.RunningStateChanged += OnRunningStateChanged;

        SuddenDeathController = new SuddenDeathController();

        // A server process has no UI, so screen events, which wire the input buttons and the lobby
        // animation callback, are hooked only on clients.
        if (!NetworkSettings.IS_SERVER) {

            Singleton<UiManager>.Instance.ScreenDeactivated += OnDeactivatedScreen;
            Singleton<UiManager>.Instance.ScreenActivated += OnActivatedScreen;
        }

        Singleton<PhotonController>.Instance.AutoConnect = false;

        IsGameRunning = false;
    }

    private void Update() {

        // An additive LoadScene finishes on a later frame, so the scene handle kept by LoadArena
        // is polled here each frame. The loading flag is cleared first, so this block runs once
        // per load.
        if (_isLoadingArenaScene && _arenaScene.isLoaded) {

            _isLoadingArenaScene = false;
            _isArenaSceneLoaded = true;

            arena = GameObject.Find ( "Arena" ).GetComponent<Arena>();
            ArenaSceneLoaded?.Invoke ( this, EventArgs.Empty );

            // Publishing IsArenaLoaded is what lets the master's show-game checks proceed for this
            // peer; offline, _isArenaSceneLoaded is read directly instead.
            Hashtable props = new Hashtable {

                { PlayerProperties.IsArenaLoaded, true }
            };
            PhotonNetwork.SetPlayerCustomProperties(props );

            Singleton<GameSettings>.Instance.SetServerProcessPriority();
            CheckOfflineGameState();
        }

        // Counts down the 3 s set by GameEnd; once the value drops to zero or below, the branch no
        // longer runs, so the afterscreen opens once.
        if (_timeToShowAfterscreen > 0) {

            _timeToShowAfterscreen -= Time.deltaTime;
            if (_timeToShowAfterscreen <= 0) ShowAfterscreen(false);
        }

        if (!NetworkSettings.IS_SERVER) {

            // During play, a ping above 120 shows the header's wifi warning unless it is already
            // visible.
            if (IsGameRunning && PhotonNetwork.GetPing () > 120 && !Singleton<UiManager>.Instance.uiHeaderGame.IsWifiVisible) {

                Singleton<UiManager>.Instance.uiHeaderGame.ShowWifi ( 2 );
            }

            // Example with StartGameCountdown(4.9): _countdownValue starts at 4. When the
            // remaining time falls below 4 it becomes 3, and 3 is shown with the CountDown sound;
            // 2 and 1 follow below 3 and 2. Below 1 it becomes 0, shown with the Go sound, and at
            // zero time the timer gets -1. Only one step is taken per frame.
            if (_startGameTime > 0) {

                _startGameTime -= Time.deltaTime;
                if (_startGameTime <= 0) {

                    if (!Singleton<UiManager>.IsNull) Singleton<UiManager>.Instance.screenGame.ShowTimer ( -1 );
                } else if (!Singleton<UiController>.IsNull) {

                    if (_startGameTime < _countdownValue) {

                        _countdownValue--;
                        if (_countdownValue > 0) {

                            Singleton<UiManager>.Instance.screenGame.ShowTimer ( _countdownValue );
                            Singleton<AudioManager>.Instance.PlayOneShotSound( AudioManager.SoundType.CountDown, 0, 0 );
                        } else if (_countdownValue > -1) {

                            Singleton<UiManager>.Instance.screenGame.ShowTimer ( 0 );
                            Singleton<AudioManager>.Instance.PlayOneShotSound( AudioManager.SoundType.Go, 0, 0 );
                        } else Singleton<UiManager>.Instance.screenGame.ShowTimer ( -1 );
                    }
                }
            }
        }

        // Debug keys: P passes the current running flag to ChangeGameState, R calls
        // PhotonController.ResetGame, and T makes the local player fall backward.
        if (Singleton<GameSettings>.Instance.DEBUG) {

            if (Input.GetKeyDown ( KeyCode.P )) {

                Singleton<PhotonController>.Instance.ChangeGameState ( GameStateManager.IsRunning, 0f );
            }

            if (Input.GetKeyDown ( KeyCode.R ))
                Singleton<PhotonController>.Instance.ResetGame ();

            if (Input.GetKeyDown ( KeyCode.T )) {

                // The loop stops on the entry whose index equals the local player's index.
                for (var i = 0; i < players.Count; i++) {

                    if (GetLocalPlayerIndex().Equals ( i )) {

                        players[i].PrepareToFall = Player.FallDirection.Backward;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Arms the lobby gate and runs both checkers at once. Online, only a master in a full room
    /// sends RPC_ShowLobby; offline, it is sent immediately.
    /// </summary>
    public void RequestShowLobby () {

        print ( "RequestShowLobby" );
        _shouldShowLobby = true;
        CheckNewCustomProperties();
        CheckOfflineGameState();
    }

    /// <summary>
    /// The opponent is the first non-local player, and with a custom server also not the master
    /// client, which is the server. Its nickname, hero, blazon and rank are cast straight from
    /// custom properties, so all four must already be set, as SetCustomPropertites does on join.
    /// </summary>
    public void ShowLobby () {

        for (var i = 0; i < PhotonNetwork.playerList.Length; i++) {

            if (!PhotonNetwork.playerList[i].IsLocal && !PhotonNetwork.playerList[i].IsMasterClient && NetworkSettings.CUSTOM_SERVER
            || !PhotonNetwork.playerList[i].IsLocal && !NetworkSettings.CUSTOM_SERVER) {

                var opponentNickname = (string)PhotonNetwork.playerList[i].CustomProperties[PlayerProperties.Nickname];
                var opponentHero = (int)PhotonNetwork.playerList[i].CustomProperties[PlayerProperties.HeroId];
                var opponentBlazon = (int)PhotonNetwork.playerList[i].CustomProperties[PlayerProperties.BlazonId];
                var opponentRank = (int)PhotonNetwork.playerList[i].CustomProperties[PlayerProperties.Rank];

                if (!NetworkSettings.IS_SERVER) Singleton<UiManager>.Instance.screenLobby.InitOpponent ( opponentNickname, opponentHero, opponentBlazon, opponentRank );
                break;
            }
        }

        // Offline, a generated AI profile is shown as the opponent, overwriting anything set by
        // the loop.
        if (PhotonNetwork.offlineMode && !NetworkSettings.IS_SERVER) {

            var profile = Ai.Profiles.GenerateSimplePlayer();
            Singleton<UiManager>.Instance.screenLobby.InitOpponent (
                profile.NickName, profile.HeroId, profile.BlazonId, profile.Rank );
        }

        // A server process has no lobby screen to animate, so it confirms the lobby animation
        // immediately.
        if (NetworkSettings.IS_SERVER) OnLobbyAnimationsFinished();
    }

    /// <summary>
    /// Reads the opponent's rank for the header, using the same opponent filter as ShowLobby.
    /// </summary>
    public void ShowGame () {

        print ( "ShowGame" );
        for (var i = 0; i < PhotonNetwork.playerList.Length; i++) {

            if (!PhotonNetwork.playerList[i].IsLocal && !PhotonNetwork.playerList[i].IsMasterClient && NetworkSettings.CUSTOM_SERVER
                || !PhotonNetwork.playerList[i].IsLocal && !NetworkSettings.CUSTOM_SERVER) {

                var opponentRank = (int)PhotonNetwork.playerList[i].CustomProperties[PlayerProperties.Rank];

                if (!NetworkSettings.IS_SERVER) Singleton<UiManager>.Instance.uiHeaderGame.Init ( "", opponentRank, -1 );
                break;
            }
        }

        // SetActiveScene needs the arena loaded; the show-game checks send RPC_ShowGame only after
        // the arena load is reported.
        SceneManager.SetActiveScene ( _arenaScene );

        if (!NetworkSettings.IS_SERVER) Singleton<UiManager>.Instance.SwitchToScreen ( UiManager.Screens.Game, 0f );

        // Puts players on their placeholders before ReadyForGame is published; the master's
        // ReadyForGame check then sends RPC_StartGame.
        ResetGame();
        Hashtable props = new Hashtable {

           { PlayerProperties.ReadyForGame, true },
           { PlayerProperties.WantRematch, false },
        };
        PhotonNetwork.SetPlayerCustomProperties(props );
        IsGamePlayed = true;

        // Clearing the rematch gates and local flags here keeps a rematch request from the
        // previous round from firing again in this one.
        _shouldRematchShowGame = false;
        _shouldRematch = false;

        _readyForGame = true;
        _wantRematch = false;

        CheckOfflineGameState();
        GameStateManager.IsInGame = true;
    }

    /// <summary>
    /// Runs 3 s after GameEnd, or with disconnected=true from OnDisconnect. Clients that are not
    /// already on the Lobby or Play screen fill the aftermatch panel and switch to Lobby. The start
    /// and rematch gates are then re-armed and ReadyForGame is withdrawn, so the next round waits
    /// for a fresh ShowGame.
    /// </summary>
    public void ShowAfterscreen ( bool disconnected = false ) {

        print ( "ShowAfterscreen disconnected:" + disconnected );
        if (!NetworkSettings.IS_SERVER && Singleton<UiManager>.Instance.currentScreen != UiManager.Screens.Lobby && Singleton<UiManager>.Instance.currentScreen != UiManager.Screens.Play) {

            // Stays false if no opponent has a WantRematch key; if several match, the last one
            // read wins.
            var opponentWantRematch = false;
            for (var i = 0; i < PhotonNetwork.playerList.Length; i++) {

                // With a custom server the master client is the server, not the opponent.
                if (!PhotonNetwork.playerList[i].IsLocal && !(NetworkSettings.CUSTOM_SERVER && PhotonNetwork.playerList[i].IsMasterClient)) {

                    if (PhotonNetwork.playerList[i].CustomProperties.ContainsKey ( PlayerProperties.WantRematch )) {
                        opponentWantRematch = (bool)PhotonNetwork.playerList[i].CustomProperties[PlayerProperties.WantRematch];
                    }
                }
            }

            // Offline, rematch availability comes from the AI profile. When it is not allowed, the
            // opponent is reported as unable to rematch after the screen switch.
            if (PhotonNetwork.offlineMode) {

                if (Ai.Profiles.CurrentPlayer.IsRematchAllowed) {

                    Singleton<UiManager>.Instance.screenLobby.PrepareAftermatch ( _isLocalPlayerWinner, true, false );
                } else {

                    Singleton<UiManager>.Instance.screenLobby.PrepareAftermatch ( _isLocalPlayerWinner, false, false );
                }
            } else Singleton<UiManager>.Instance.screenLobby.PrepareAftermatch ( _isLocalPlayerWinner,  opponentWantRematch, disconnected );
            Singleton<UiManager>.Instance.SwitchToScreen ( UiManager.Screens.Lobby, 0f );
            if (PhotonNetwork.offlineMode && !Ai.Profiles.CurrentPlayer.IsRematchAllowed) Singleton<PhotonController>.Instance.OnOpponentChangeState( PhotonController.ChangePlayerStateType.CantRematch, true );
        }

        // On a disconnect, OnDisconnect has already cleared the players and unloaded the arena
        // before calling this, so the reset is skipped.
        if (!disconnected) {

            for (var i = 0; i < players.Count; i++)
                players[i].ResetData ();

            Singleton<PowerUps.Manager>.Instance.ResetData ();
            UnloadArena();
        }

        Hashtable props = new Hashtable {

            { PlayerProperties.ReadyForGame, false },
        };
        PhotonNetwork.SetPlayerCustomProperties(props );

        _shouldStartGame = true;

        _shouldRematch = true;
        _shouldRematchShowGame = true;
        _readyForGame = false;

        // A server process has no lobby screen, so it requests the rematch and confirms the lobby
        // animation at once.
        if (NetworkSettings.IS_SERVER) {

            SendRematch();
            OnLobbyAnimationsFinished();
        }

        Singleton<GameStateManager>.Instance.OnShowingAfterscreen( disconnected );

        CheckOfflineGameState();
        GameStateManager.IsInGame = false;
    }

    /// <summary>
    /// The whole part of the time is the first value counted down from, e.g. 4.9 gives 4; see the
    /// trace in Update.
    /// </summary>
    public void StartGameCountdown ( float time ) {

        _countdownValue = Mathf.FloorToInt ( time );
        _startGameTime = time;
    }

    /// <summary>
    /// Logs analytics with the hero's name, resets the arena, starts each player and sets the
    /// running flag. LobbyAnimationFinished is withdrawn both as a property and locally, so the
    /// rematch show-game gate needs a new lobby animation.
    /// </summary>
    public void StartGame () {

        Analytics.Instance.LogStartMatch ( Singleton<HeroPreferences>.Instance.heroSettings[Singleton<PhotonController>.Instance.roomSettings.Hero].name, isRematchGame, Singleton<PhotonController>.Instance.roomSettings.Bet );

        print ( "StartGame" );

        ResetGame();

        for (var i = 0; i < players.Count; i++) {

            players[i].StartGame ();
        }

        IsGameRunning = true;

        Hashtable props = new Hashtable
        {
            { PlayerProperties.LobbyAnimationFinished, false }
        };
        PhotonNetwork.SetPlayerCustomProperties(props );
        _lobbyAnimationFinished = false;

        Singleton<QualityManager>.Instance.CheckFps();
    }

    /// <summary>
    /// Puts player i on placeholder i and zeroes the frame counter, game time, missing packets,
    /// traps, power-ups and sudden death. It needs arena set and at least as many placeholders as
    /// players. It leaves IsGameRunning false, which is why StartGame sets it afterwards.
    /// </summary>
    public void ResetGame () {

        print ( "ResetGame" );

        if (!Singleton<UiController>.IsNull) Singleton<UiController>.Instance.HideNetworkStats ();

        Singleton<PhotonController>.Instance.networkStats.Reset ();
        GameStateManager.frame = 0;
        isHoldingLeft = false;
        isHoldingRight = false;

        // With both holds cleared just above, this sets the direction to None.
        CheckPlayerMoveDirection();

        for (var i = 0; i < players.Count; i++) {

            players[i].ResetTransform ( arena.playerPlaceholders[i] );
            players[i].ResetData ();
        }

        for (var i = 0; i < Singleton<PhysicsController>.Instance.ballObstacles.Count; i++) {
            Singleton<PhysicsController>.Instance.ballObstacles[i].Reset();
        }

        Singleton<PowerUps.Manager>.Instance.ResetData ();

        IsGameRunning = false;
        GameStateManager.IsGameEnded = false;
        // Only the master clears the history table.
        if (PhotonNetwork.isMasterClient) Singleton<HistoryTableManager>.Instance.Clear ();

        Singleton<Traps.Manager>.Instance.Reset ();

        PhotonController.missingPackets = 0;

        SuddenDeathController.ResetData();

        if (Singleton<GameSettings>.Instance.DEBUG_AUTO_CONSOLE_CLEAR) {
            EditorFunctions.ClearConsole ();
        }

        GameStateManager.Time = 0;
    }

    /// <summary>
    /// Sent to all peers by the master's CheckPlayerHealth with the winner's Photon ID. Without a
    /// custom server, every peer shows victory or defeat. With one, only non-server processes that
    /// are non-master, or master in offline mode, do so. When skipped, _isLocalPlayerWinner keeps
    /// its previous value, which still goes to OnGameEnd and analytics.
    /// </summary>
    [PunRPC]
    private void GameEnd ( int winnerPhotonId ) {

        _playerWinnerPhotonId = winnerPhotonId;

        if (PhotonNetwork.isMasterClient) {
            Singleton<PhotonController>.Instance.ChangeGameState (true,1.0f  );
        }

        var applyVictory = false;

        if (NetworkSettings.CUSTOM_SERVER) {

            if (!NetworkSettings.IS_SERVER) {

                if (PhotonNetwork.isMasterClient && PhotonNetwork.offlineMode || !PhotonNetwork.isMasterClient) {
                    applyVictory = true;
                }
            }
        } else {

            applyVictory = true;
        }

        if (applyVictory) {

            if (winnerPhotonId == GetLocalPlayerPhotonId()) {

                Singleton<AudioManager>.Instance.PlayUiOneShotSound ( AudioManager.SoundType.Win, 0, 0 );
                Singleton<UiManager>.Instance.screenGame.ShowText ( MatchStatus.victory );
                _isLocalPlayerWinner = true;
            } else {

                Singleton<AudioManager>.Instance.PlayUiOneShotSound ( AudioManager.SoundType.Lose, 0, 0 );
                Singleton<UiManager>.Instance.screenGame.ShowText ( MatchStatus.defeat );
                _isLocalPlayerWinner = false;
            }
        }

        Singleton<GameStateManager>.Instance.OnGameEnd ( winnerPhotonId, _isLocalPlayerWinner );

        // Game time is cast to int for analytics, so 63.8 s is logged as 63.
        var stats = Singleton<PhotonController>.Instance.networkStats;
        print ( "GameTime:" + GameStateManager.Time + " desync:" + stats.SynchronizationCount );
        var heroName = Singleton<HeroPreferences>.Instance.heroSettings[Singleton<PhotonController>.Instance.roomSettings.Hero].name;
        Analytics.Instance.LogEndMatch ( heroName, _isLocalPlayerWinner, stats.GetAveragePing (), stats.GetHighestPing (), stats.SynchronizationCount,
            NetworkSettings.BEST_REGION_INDEX, (int) GameStateManager.Time, _arenaID );
        stats.PrintStats ();

        // Update counts this down and opens the afterscreen after 3 s.
        _timeToShowAfterscreen = 3f;

        Singleton<AudioManager>.Instance.GameFadeOut();
        Singleton<AudioManager>.Instance.AmbientFadeOut();
    }

    /// <summary>
    /// Forwards synchronization to each player in list order.
    /// </summary>
    public void Synchronization () {

        for (var i = 0; i < players.Count; i++) {

            players[i].Synchronization();
        }
    }

    /// <summary>
    /// When the AI input is not running and the game is running, the local player's direction comes
    /// from keyboard A/D or, without them, from the touch-button holds. When the game is not
    /// running, the holds are cleared so the direction returns to None.
    /// </summary>
    public void UpdateInputs () {

        if (!simpleInputAI.isRunning) {

            if (IsGameRunning) {

                for (var i = 0; i < players.Count; i++) {

                    if (players[i].PhotonId == GetLocalPlayerPhotonId()) {

                        // A is checked before D, so holding both moves left. Clearing the touch
                        // holds means that after the key is released the direction stays None
                        // until a button is pressed again.
                        if (Input.GetKey ( KeyCode.A ) ) {

                            isHoldingLeft = false;
                            isHoldingRight = false;
                            playersMoveDirection = Player.MoveDirection.Left;
                        }
                        else if (Input.GetKey ( KeyCode.D )) {

                            isHoldingLeft = false;
                            isHoldingRight = false;
                            playersMoveDirection = Player.MoveDirection.Right;
                        }
                        else {

                            CheckPlayerMoveDirection();

                            // Keeps any of the three known values unchanged and throws for any
                            // other enum value.
                            switch (playersMoveDirection) {
                                case Player.MoveDirection.None:
                                    playersMoveDirection = Player.MoveDirection.None;
                                    break;
                                case Player.MoveDirection.Right:
                                    break;
                                case Player.MoveDirection.Left:
                                    break;
                                default:
                                    throw new ArgumentOutOfRangeException();
                            }
                        }

                        // Only the local player's entry receives a direction here.
                        players[i].currentMoveDirection = playersMoveDirection;
                        break;
                    }
                }
            }
            else {

                isHoldingLeft = false;
                isHoldingRight = false;
                CheckPlayerMoveDirection();
            }

        }
    }

    /// <summary>
    /// Runs only on the master. The health check can send GameEnd, and sudden death stops advancing
    /// once the game has ended.
    /// </summary>
    public void UpdateGame ( float delta ) {

        if (IsGameRunning) {

            if (PhotonNetwork.isMasterClient) CheckPlayerHealth();

            if (PhotonNetwork.isMasterClient && !GameStateManager.IsGameEnded) {
                SuddenDeathController.Update(delta);
            }
        }
    }

    /// <summary>
    /// Left wins when both holds are set; with neither, the direction is None.
    /// </summary>
    private void CheckPlayerMoveDirection () {

        if (isHoldingLeft) playersMoveDirection = Player.MoveDirection.Left;
        else if (isHoldingRight) playersMoveDirection = Player.MoveDirection.Right;
        else playersMoveDirection = Player.MoveDirection.None;
    }

    /// <summary>
    /// For each player to spawn, allocates three view IDs on this peer and sends them, with stats
    /// read from that player's properties, in RPC_CreatePlayer to all peers, so every peer builds
    /// the object with the same IDs. With a custom server the master client gets no object.
    /// Offline, every listed player is spawned and an AI opponent is then added locally.
    /// </summary>
    public void CreatePlayers () {

        for (var i = 0; i < PhotonNetwork.playerList.Length; i++) {

            if (!PhotonNetwork.playerList[i].IsMasterClient && NetworkSettings.CUSTOM_SERVER || !NetworkSettings.CUSTOM_SERVER || PhotonNetwork.offlineMode) {

                var playerViewId = PhotonNetwork.AllocateViewID();
                var controllerViewId = PhotonNetwork.AllocateViewID();
                var animatorViewId = PhotonNetwork.AllocateViewID();
                // These casts need CharacterModelType, CharacterPowerUp, HealthMax, Damage as a
                // float and CharacterPowerUpUpgrade to be set, which SetCustomPropertites does.
                var modelType = (HeroPreferences.ModelType) PhotonNetwork.playerList[i].CustomProperties[PlayerProperties.CharacterModelType];
                var puType = (CharacterPowerUps.Type) PhotonNetwork.playerList[i].CustomProperties[PlayerProperties.CharacterPowerUp];
                var healthMax = (int) PhotonNetwork.playerList[i].CustomProperties[PlayerProperties.HealthMax];
                var damage = (float) PhotonNetwork.playerList[i].CustomProperties[PlayerProperties.Damage];
                var puUpgrade = (int) PhotonNetwork.playerList[i].CustomProperties[PlayerProperties.CharacterPowerUpUpgrade];

                photonView.RPC("RPC_CreatePlayer", PhotonTargets.All, playerViewId, controllerViewId, animatorViewId,
                    PhotonNetwork.playerList[i].ID, puType, modelType, healthMax, puUpgrade, damage);
            }
        }

        if (PhotonNetwork.offlineMode) CreateOfflinePlayer( Ai.Profiles.SimplePlayer);
    }

    /// <summary>
    /// Builds the AI opponent only on this peer, without an RPC, using Photon ID 2 and the
    /// profile's stats, then hands the AI component the other players to watch.
    /// </summary>
    private void CreateOfflinePlayer ( Ai.Profile profile ) {

        var playerViewId = PhotonNetwork.AllocateViewID();
        var controllerViewId = PhotonNetwork.AllocateViewID();
        var animatorViewId = PhotonNetwork.AllocateViewID();

        var modelType = profile.CharacterModelType;
        var healthMax = profile.HealthMax;
        var damage = profile.GameDamage;
        var puUpgrade = profile.CharacterPowerUpUpgrade;
        var puType = profile.CharacterPowerUpType;

        var player = Instantiate( playerPrefab, this.playersContainer );
        player.GetComponent<PhotonView>().viewID = playerViewId;
        player.transform.Find ( "Input" ).GetComponent<PlayerNetworkInputs>().photonView.viewID = controllerViewId;
        players.Add ( player.GetComponent<Player>() );
        playersGo.Add ( player );
        players[players.Count - 1].playersContainer = playersContainer;

        // The AI is treated as the local player's object only if the local ID is also 2; otherwise
        // it gets index 1.
        var isMineIndex = GetLocalPlayerPhotonId()  == 2 ? 0 : 1;
        var simpleAi = players[players.Count - 1].gameObject.AddComponent<Ai.SimplePlayer>();

        players[players.Count - 1].Init (
            2,
            players.Count - 1,
            animatorViewId,
            puType,
            modelType,
            isMineIndex,
            healthMax,
            puUpgrade,
            damage);

        // Every player except the one just added becomes an opponent for the AI to analyze.
        var analyzedPlayers = new List<Player>();
        for (var i = 0; i < players.Count; i++) {

            if (i != players.Count - 1)
                analyzedPlayers.Add ( players[i] );
        }

        // GetPlayerIndex(2) returns the first entry with ID 2. That entry gets the view settings
        // used for the master's own player, with network input disabled, and is placed on its
        // placeholder.
        var playerIndex = GetPlayerIndex( 2 );
        simpleAi.Init ( player.GetComponent<Player>(), analyzedPlayers.ToArray () );

        players[playerIndex].GetComponent<PlayerNetwork>().isMyPlayer = true;
        players[playerIndex].updatePositionImmediate = false;
        players[playerIndex].updateRotationImmediate = false;
        players[playerIndex].lerpPosition = true;
        players[playerIndex].lerpRotation = true;
        players[playerIndex].transform.Find ( "Input" ).GetComponent<PlayerNetworkInputs>().enabled = false;
        players[playerIndex].ResetTransform ( arena.playerPlaceholders[playerIndex] );
    }

    /// <summary>
    /// Runs on every peer. It instantiates the prefab, applies the sender's view IDs, appends the
    /// player so its index is its creation order, and calls Init with 0 for the local player and 1
    /// otherwise. All branches set the same lerp flags; they differ in isMyPlayer, which is true
    /// only for the local player, in whether PlayerNetworkInputs is enabled, and in its isMine
    /// flag.
    /// </summary>
    [PunRPC]
    private void RPC_CreatePlayer (
        int viewID, int inputViewId, int animatorViewId, int photonId, 
        CharacterPowerUps.Type puType, HeroPreferences.ModelType modelType, 
        int healthMax, int chPuUpgrade, float damage) {

        var player = Instantiate( playerPrefab, this.playersContainer );
        player.GetComponent<PhotonView>().viewID = viewID;
        player.transform.Find ( "Input" ).GetComponent<PlayerNetworkInputs>().photonView.viewID = inputViewId;
        players.Add ( player.GetComponent<Player>() );
        playersGo.Add ( player );
        players[players.Count - 1].playersContainer = playersContainer;

        var isMineIndex = photonId == GetLocalPlayerPhotonId() ? 0 : 1;
        players[players.Count - 1].Init (
            photonId,
            players.Count-1,
            animatorViewId,
            puType,
            modelType,
            isMineIndex,
            healthMax,
            chPuUpgrade,
            damage);

        var playerIndex = GetPlayerIndex( photonId );
        // Without a custom server, the master runs the input component only for the remote player.
        // A non-master runs it only for its own player, marked isMine.
        if (!NetworkSettings.CUSTOM_SERVER) {

            // firstly find master client
            if (PhotonNetwork.isMasterClient) {

                if (players[playerIndex].PhotonId == GetLocalPlayerPhotonId()) {

                    players[playerIndex].GetComponent<PlayerNetwork>().isMyPlayer = true;
                    players[playerIndex].updatePositionImmediate = false;
                    players[playerIndex].updateRotationImmediate = false;
                    players[playerIndex].lerpPosition = true;
                    players[playerIndex].lerpRotation = true;
                    players[playerIndex].transform.Find ( "Input" ).GetComponent<PlayerNetworkInputs>().enabled = false;
                }
                else {

                    players[playerIndex].GetComponent<PlayerNetwork>().isMyPlayer = false;
                    players[playerIndex].updatePositionImmediate = false;
                    players[playerIndex].updateRotationImmediate = false;
                    players[playerIndex].lerpPosition = true;
                    players[playerIndex].lerpRotation = true;
                    players[playerIndex].transform.Find ( "Input" ).GetComponent<PlayerNetworkInputs>().enabled = true;
                }
            }
            else {

                if (players[playerIndex].PhotonId == GetLocalPlayerPhotonId()) {

                    players[playerIndex].GetComponent<PlayerNetwork>().isMyPlayer = true;
                    players[playerIndex].updatePositionImmediate = false;
                    players[playerIndex].updateRotationImmediate = false;
                    players[playerIndex].lerpPosition = true;
                    players[playerIndex].lerpRotation = true;
                    players[playerIndex].transform.Find ( "Input" ).GetComponent<PlayerNetworkInputs>().enabled = true;
                    players[playerIndex].transform.Find ( "Input" ).GetComponent<PlayerNetworkInputs>().isMine = true;
                }
                else {

                    players[playerIndex].GetComponent<PlayerNetwork>().isMyPlayer = false;
                    players[playerIndex].updatePositionImmediate = false;
                    players[playerIndex].updateRotationImmediate = false;
                    players[playerIndex].lerpPosition = true;
                    players[playerIndex].lerpRotation = true;
                    players[playerIndex].transform.Find ( "Input" ).GetComponent<PlayerNetworkInputs>().enabled = false;
                }
            }
        }
        else {

            // With a custom server, the local player's input always runs, marked isMine. A remote
            // player's input runs, not marked isMine, only on the master.
            if (players[playerIndex].PhotonId == GetLocalPlayerPhotonId()) {

                players[playerIndex].GetComponent<PlayerNetwork>().isMyPlayer = true;
                players[playerIndex].updatePositionImmediate = false;
                players[playerIndex].updateRotationImmediate = false;
                players[playerIndex].lerpPosition = true;
                players[playerIndex].lerpRotation = true;
                players[playerIndex].transform.Find ( "Input" ).GetComponent<PlayerNetworkInputs>().enabled = true;
                players[playerIndex].transform.Find ( "Input" ).GetComponent<PlayerNetworkInputs>().isMine = true;
            } else {

                if (PhotonNetwork.isMasterClient) {

                    players[playerIndex].GetComponent<PlayerNetwork>().isMyPlayer = false;
                    players[playerIndex].updatePositionImmediate = false;
                    players[playerIndex].updateRotationImmediate = false;
                    players[playerIndex].lerpPosition = true;
                    players[playerIndex].lerpRotation = true;
                    players[playerIndex].transform.Find ( "Input" ).GetComponent<PlayerNetworkInputs>().enabled = true;
                    players[playerIndex].transform.Find ( "Input" ).GetComponent<PlayerNetworkInputs>().isMine = false;
                }
                else {

                    players[playerIndex].GetComponent<PlayerNetwork>().isMyPlayer = false;
                    players[playerIndex].updatePositionImmediate = false;
                    players[playerIndex].updateRotationImmediate = false;
                    players[playerIndex].lerpPosition = true;
                    players[playerIndex].lerpRotation = true;
                    players[playerIndex].transform.Find ( "Input" ).GetComponent<PlayerNetworkInputs>().enabled = false;
                }
            }
        }

        // The placeholder is the one matching the player's list index.
        players[playerIndex].ResetTransform ( arena.playerPlaceholders[playerIndex] );
    }

    /// <summary>
    /// Once either health is 0 or below, the player with strictly higher health wins; a tie goes to
    /// players[1]. Example: 0 and -5 make players[0] the winner, and -5 and -5 make players[1] the
    /// winner. The IsGameEnded check stops a repeat.
    /// </summary>
    private void CheckPlayerHealth () {

        if (PhotonNetwork.isMasterClient && !GameStateManager.IsGameEnded && players.Count > 1) {

            if (players[0].Health <= 0 || players[1].Health <= 0) {

                print ( "CheckPlayerHealth " + players[0].Health + " " + players[1].Health );
                if (players[0].Health > players[1].Health)
                    photonView.RPC ( "GameEnd", PhotonTargets.All, players[0].PhotonId );
                else photonView.RPC ( "GameEnd", PhotonTargets.All, players[1].PhotonId );
            }
        }
    }

    /// <summary>
    /// Only a server process acts here, confirming the lobby animation since it has no lobby
    /// screen.
    /// </summary>
    public void Rematch () {

        if (NetworkSettings.IS_SERVER) OnLobbyAnimationsFinished();
    }

    /// <summary>
    /// Publishes WantRematch and mirrors it locally. Offline, the opponent is reported as wanting a
    /// rematch too, and the offline check can then send RPC_Rematch.
    /// </summary>
    public void SendRematch () {

        Hashtable props = new Hashtable {
            { PlayerProperties.WantRematch, true },
        };
        PhotonNetwork.SetPlayerCustomProperties(props );
        _wantRematch = true;

        if (PhotonNetwork.offlineMode)
            Singleton<PhotonController>.Instance.OnOpponentChangeState( PhotonController.ChangePlayerStateType.Rematch, true );

        CheckOfflineGameState();
    }

    /// <summary>
    /// Publishes CantRematch only; no local flag or gate changes.
    /// </summary>
    public void SendCantRematch () {
        Hashtable props = new Hashtable {
            { PlayerProperties.CantRematch, true },
        };
        PhotonNetwork.SetPlayerCustomProperties(props );

    }

    /// <summary>
    /// Publishes every property that ShowLobby, CreatePlayers and the arena choice read, using hero
    /// upgrade values from HeroPreferences. Damage is the upgrade value divided by 10f, e.g. 25
    /// becomes 2.5. WantRematch and CantRematch start false for the new room.
    /// </summary>
    public void SetCustomPropertites () {

        print ( "SetCustomPropertites" );
        Hashtable props = new Hashtable {
            { PlayerProperties.CharacterPowerUp, Singleton<PhotonController>.Instance.roomSettings.CharacterPowerUpType },
            { PlayerProperties.CharacterModelType, Singleton<PhotonController>.Instance.roomSettings.CharacterModelType },
            { PlayerProperties.UnlockedArena, Singleton<PhotonController>.Instance.roomSettings.Arena },
            { PlayerProperties.Nickname, Singleton<GameSettings>.Instance.saveData.playerName },
            { PlayerProperties.HeroId, Singleton<PhotonController>.Instance.roomSettings.Hero },
            { PlayerProperties.BlazonId, Singleton<GameSettings>.Instance.saveData.blazonID },
            { PlayerProperties.Rank, Singleton<RankPreferences>.Instance.CurrentRank() },
            { PlayerProperties.HealthMax, Singleton<HeroPreferences>.Instance.heroSettings[Singleton<PhotonController>.Instance.roomSettings.Hero].GetUpgradeHealthValue() },
            { PlayerProperties.Damage, Singleton<HeroPreferences>.Instance.heroSettings[Singleton<PhotonController>.Instance.roomSettings.Hero].GetUpgradeDamageValue()/10f },
            { PlayerProperties.CharacterPowerUpUpgrade, Singleton<HeroPreferences>.Instance.heroSettings[Singleton<PhotonController>.Instance.roomSettings.Hero].GetUpgradeAttackIndex() },
            { PlayerProperties.WantRematch, false },
            { PlayerProperties.CantRematch, false },
            { PlayerProperties.MatchesPlayed, Singleton<GameSettings>.Instance.saveData.stats.matchesPlayed }
        };
        PhotonNetwork.SetPlayerCustomProperties(props);
        _wantRematch = false;
    }

    /// <summary>
    /// Unregisters players from the game screen before destroying their objects, then empties both
    /// lists and clears the local step flags. The gates are left as they are; OnDisconnect re-arms
    /// the show and start gates itself.
    /// </summary>
    public void Clear () {
        
        Singleton<PowerUps.Manager>.Instance.ResetData ();

        if (!NetworkSettings.IS_SERVER) {

            if (IsGamePlayed) Singleton<UiController>.Instance.Clear ();

            for (var i = 0; i < players.Count; i++) {
                Singleton<UiManager>.Instance.screenGame.UnRegister ( players[i] );
            }
        }

        for (var i = 0; i < playersGo.Count; i++) {
            
            Destroy(playersGo[i]);
        }

        playersGo.Clear ();
        players.Clear ();

        _lobbyAnimationFinished = false;
        _readyForGame = false;
        _wantRematch = false;
    }

    /// <summary>
    /// Linear search by Photon ID. On a miss it logs an error and returns 0, so callers get the
    /// first player rather than an exception.
    /// </summary>
    public static int GetPlayerIndex ( int photonId ) {

        for (var i = 0; i < players.Count; i++) {

            if (players[i].PhotonId == photonId) return i;
        }

        Debug.LogError ( "GetPlayerIndex, index not found." );
        return 0;
    }

    /// <summary>
    /// Maps the local Photon player to its list index; it returns 0 with an error log if there is
    /// no local player, and GetPlayerIndex may also return 0 on a miss.
    /// </summary>
    public static int GetLocalPlayerIndex () {

        for (var i = 0; i < PhotonNetwork.playerList.Length; i++) {

            if (PhotonNetwork.playerList[i].IsLocal) return GetPlayerIndex ( PhotonNetwork.playerList[i].ID );
        }

        Debug.LogError ( "PlayerIndex not found" );
        return 0;
    }

    /// <summary>
    /// Returns 0 with an error log when no local player is listed.
    /// </summary>
    public static int GetLocalPlayerPhotonId () {

        for (var i = 0; i < PhotonNetwork.playerList.Length; i++) {

            if (PhotonNetwork.playerList[i].IsLocal) return PhotonNetwork.playerList[i].ID;
        }

        Debug.LogError ( "PhotonId not found" );
        return 0;
    }

    /// <summary>
    /// Both events start with empty delegates, so they can be invoked without a null check.
    /// </summary>
    public event EventHandler ArenaSceneLoaded = delegate { }, AllPlayersConnected = delegate { };

    /// <summary>
    /// The index selects the scene name in ArenaPreferences. The handle is taken right after the
    /// additive load starts and stays unloaded until Update sees isLoaded.
    /// </summary>
    public void LoadArena ( int arena ) {

        _arenaID = arena;

        var arenaName = Singleton<ArenaPreferences>.Instance.arenaSettings[arena].loadName;
        SceneManager.LoadScene ( arenaName, LoadSceneMode.Additive );

        _arenaScene = SceneManager.GetSceneByName ( arenaName );

        _isArenaSceneLoaded = false;
        _isLoadingArenaScene = true;
    }

    /// <summary>
    /// Acts only on a fully loaded arena; the unload runs asynchronously, and IsArenaLoaded is
    /// withdrawn right away.
    /// </summary>
    public void UnloadArena () {

        if (_isArenaSceneLoaded) {

            SceneManager.UnloadSceneAsync ( _arenaScene );
            _isArenaSceneLoaded = false;
            Hashtable props = new Hashtable {

                { PlayerProperties.IsArenaLoaded, false }
            };
            PhotonNetwork.SetPlayerCustomProperties(props );
        }
    }

    /// <summary>
    /// Offline counterpart of CheckNewCustomProperties: the same steps are gated by local flags,
    /// since this peer is the only real participant. It returns at once when online.
    /// </summary>
    private void CheckOfflineGameState () {

        if (!PhotonNetwork.offlineMode) return;

        print ( "CheckOfflineGameState" );

        // Offline, everyone counts as connected straight away, firing the event once per
        // connection.
        if (!_wasConnectedWithAllPlayers) AllPlayersConnected ( this, EventArgs.Empty );
        _wasConnectedWithAllPlayers = true;

        if (_shouldShowLobby) {

            _shouldShowLobby = false;
            // Arena choice by the player's match count: 0 or 1 gives arena 0; 2 or 3 gives 0 or 2
            // with equal chance; more gives Random.Range(0, 3), which is 0, 1 or 2.
            var arena = 0;
            var playerMatches = Singleton<GameSettings>.Instance.saveData.stats.matchesPlayed;

            if (playerMatches <= 1) arena = 0;
            else if (playerMatches <= 3) {

                arena = 0;
                if (UnityEngine.Random.value >= 0.5f) arena = 2;
            } else {

                print ( "Generate arena" );
                arena = UnityEngine.Random.Range ( 0, 3 );
            }

            photonView.RPC ( "RPC_ShowLobby", PhotonTargets.All, PhotonNetwork.time, arena );
        }

        // The game is shown once the arena is loaded and the lobby animation has finished; players
        // are created before the RPC so they exist when the game screen opens.
        if (_shouldShowGame && _isArenaSceneLoaded && _lobbyAnimationFinished) {

            CreatePlayers();
            // RPC_ShowGame carries a time 2 s ahead and RPC_StartGame one 4.9 s ahead of the
            // current network time.
            photonView.RPC ( "RPC_ShowGame", PhotonTargets.All, PhotonNetwork.time + 2 );
            _shouldShowGame = false;
        }

        if (_shouldStartGame && _readyForGame) {

            photonView.RPC ( "RPC_StartGame", PhotonTargets.All, PhotonNetwork.time + 4.9 );
            _shouldStartGame = false;
        }

        // Same arena rule as the lobby, drawn again for the rematch.
        if (_shouldRematch && _wantRematch) {

            _shouldRematch = false;

            var arena = 0;
            var playerMatches = Singleton<GameSettings>.Instance.saveData.stats.matchesPlayed;

            if (playerMatches <= 1) arena = 0;
            else if (playerMatches <= 3) {

                arena = 0;
                if (UnityEngine.Random.value >= 0.5f) arena = 2;
            } else {

                print ( "Generate arena" );
                arena = UnityEngine.Random.Range ( 0, 3 );
            }

            photonView.RPC ( "RPC_Rematch", PhotonTargets.All, PhotonNetwork.time, arena );
        }

        // A rematch is shown only after the player asked for it, the lobby animation has finished
        // and the new arena is loaded.
        if (_shouldRematchShowGame && _lobbyAnimationFinished && _wantRematch && _isArenaSceneLoaded) {

            isRematchGame = true;
            photonView.RPC ( "RPC_ShowGame", PhotonTargets.All, PhotonNetwork.time + 2 );
            _shouldRematchShowGame = false;
        }
    }

    /// <summary>
    /// Online progression, run whenever any player's properties change. Once the room holds
    /// MAX_PLAYERS, the master steps through lobby, show game, start game, rematch and rematch show
    /// game, each guarded by its one-shot gate and the readiness reported by PhotonController for
    /// the matching property.
    /// </summary>
    private void CheckNewCustomProperties () {

        // Every peer fires AllPlayersConnected once when the room is full, not only the master.
        if (PhotonNetwork.playerList.Length >= NetworkSettings.MAX_PLAYERS) {

            if (!_wasConnectedWithAllPlayers) AllPlayersConnected ( this, EventArgs.Empty );
            _wasConnectedWithAllPlayers = true;
        }

        if (PhotonNetwork.isMasterClient && PhotonNetwork.playerList.Length >= NetworkSettings.MAX_PLAYERS) {

            // Same selection as GenerateArena, inlined: the first counted player with
            // UnlockedArena of 0 or more decides the arena; otherwise the lowest MatchesPlayed
            // feeds the match-count rule.
            if (_shouldShowLobby && Singleton<PhotonController>.Instance.IsCustomPropertiesExist ( PlayerProperties.UnlockedArena )) {

                _shouldShowLobby = false;

                var arena = 0;
                var arenaProp = -1;
                var playersMatches = 100;
                for (var i = 0; i < PhotonNetwork.playerList.Length; i++) {

                    if (NetworkSettings.CUSTOM_SERVER && !PhotonNetwork.playerList[i].IsMasterClient || !NetworkSettings.CUSTOM_SERVER) {

                        arenaProp = (int) PhotonNetwork.playerList[i].CustomProperties[PlayerProperties.UnlockedArena];
                        if (arenaProp >= 0) {

                            arena = arenaProp;
                            break;
                        } else {

                            var playerMatches = (int)PhotonNetwork.playerList[i].CustomProperties[PlayerProperties.MatchesPlayed];
                            if (playerMatches < playersMatches) playersMatches = playerMatches;
                        }
                    }
                }

                if (arenaProp == -1) {

                    if (playersMatches <= 1) arena = 0;
                    else if (playersMatches <= 3) {

                        arena = 0;
                        if (UnityEngine.Random.value >= 0.5f) arena = 2;
                    } else {

                        print ( "Generate arena" );
                        arena = UnityEngine.Random.Range ( 0, 3 );
                    }
                }

                photonView.RPC ( "RPC_ShowLobby", PhotonTargets.All, PhotonNetwork.time, arena );
            }

            // Players are created before RPC_ShowGame so they exist when ShowGame resets them onto
            // their placeholders.
            if (_shouldShowGame && Singleton<PhotonController>.Instance.IsCustomPropertiesValid ( PlayerProperties.IsArenaLoaded ) && Singleton<PhotonController>.Instance.IsCustomPropertiesValid ( PlayerProperties.LobbyAnimationFinished )) {

                CreatePlayers();
                photonView.RPC ( "RPC_ShowGame", PhotonTargets.All, PhotonNetwork.time + 2 );
                _shouldShowGame = false;
            }

            if (_shouldStartGame && Singleton<PhotonController>.Instance.IsCustomPropertiesValid ( PlayerProperties.ReadyForGame )) {

                photonView.RPC ( "RPC_StartGame", PhotonTargets.All, PhotonNetwork.time + 4.9 );
                _shouldStartGame = false;
            }

            // The rematch arena is drawn fresh through GenerateArena.
            if (_shouldRematch && Singleton<PhotonController>.Instance.IsCustomPropertiesValid (PlayerProperties.WantRematch)) {

                _shouldRematch = false;
                var arena = GenerateArena();
                photonView.RPC ( "RPC_Rematch", PhotonTargets.All, PhotonNetwork.time, arena );
            }

            // A rematch is shown only once lobby animation, rematch request and arena load are all
            // reported valid.
            if (_shouldRematchShowGame && 
                Singleton<PhotonController>.Instance.IsCustomPropertiesValid ( PlayerProperties.LobbyAnimationFinished ) && 
                Singleton<PhotonController>.Instance.IsCustomPropertiesValid(PlayerProperties.WantRematch) &&
                Singleton<PhotonController>.Instance.IsCustomPropertiesValid ( PlayerProperties.IsArenaLoaded )) {

                isRematchGame = true;
                photonView.RPC ( "RPC_ShowGame", PhotonTargets.All, PhotonNetwork.time + 2 );
                _shouldRematchShowGame = false;
            }
        }
    }

    /// <summary>
    /// Players counted exclude the master under a custom server. The first with UnlockedArena of 0
    /// or more decides the arena. Otherwise the lowest MatchesPlayed, starting from 100, picks as
    /// in the offline rule. Example: two players at -1 with 5 and 2 matches give a minimum of 2, so
    /// arena 0 or 2.
    /// </summary>
    private int GenerateArena () {

        var arena = 0;
        var arenaProp = -1;
        var playersMatches = 100;
        for (var i = 0; i < PhotonNetwork.playerList.Length; i++) {

            if (NetworkSettings.CUSTOM_SERVER && !PhotonNetwork.playerList[i].IsMasterClient || !NetworkSettings.CUSTOM_SERVER) {

                arenaProp = (int) PhotonNetwork.playerList[i].CustomProperties[PlayerProperties.UnlockedArena];
                if (arenaProp >= 0) {

                    arena = arenaProp;
                    break;
                } else {

                    var playerMatches = (int)PhotonNetwork.playerList[i].CustomProperties[PlayerProperties.MatchesPlayed];
                    if (playerMatches < playersMatches) playersMatches = playerMatches;
                }
            }
        }

        // The match-count rule applies only when the last value read is exactly -1. With no player
        // counted, the value stays -1 and the minimum stays 100, so the choice is Random.Range(0,
        // 3).
        if (arenaProp == -1) {

            if (playersMatches <= 1) arena = 0;
            else if (playersMatches <= 3) {

                arena = 0;
                if (UnityEngine.Random.value >= 0.5f) arena = 2;
            } else {

                print ( "Generate arena" );
                arena = UnityEngine.Random.Range ( 0, 3 );
            }
        }

        return arena;
    }

    /// <summary>
    /// PUN passes the changed player and the changed properties in one array. Every change re-runs
    /// the master's checks, which is how online progression advances.
    /// </summary>
    private void OnPhotonPlayerPropertiesChanged ( object[] playerAndUpdatedProps ) {

        var player = playerAndUpdatedProps[0] as PhotonPlayer;
        var props = playerAndUpdatedProps[1] as Hashtable;

        print ( "OnPhotonPlayerPropertiesChanged Props from id:" + player.ID + " userId:" + player.UserId + " nick:" + player.NickName + " isLocal:" + player.IsLocal 
            + " properties:" + props );
        CheckNewCustomProperties();
    }

    /// <summary>
    /// Publishes LobbyAnimationFinished for the master's checks and sets the local flag for the
    /// offline check.
    /// </summary>
    private void OnLobbyAnimationsFinished () {

        print ( "received event LobbyAnimation" );
        Hashtable props = new Hashtable {
            { PlayerProperties.LobbyAnimationFinished, true },
        };
        PhotonNetwork.SetPlayerCustomProperties(props);
        _lobbyAnimationFinished = true;

        CheckOfflineGameState();
    }

    /// <summary>
    /// Holds are stored and the direction recomputed at once, with left taking priority.
    /// </summary>
    private void OnButtonPressedRight ( bool isDown ) {

        isHoldingRight = isDown;
        CheckPlayerMoveDirection();
    }

    private void OnButtonPressedLeft ( bool isDown ) {

        isHoldingLeft = isDown;
        CheckPlayerMoveDirection();
    }

    /// <summary>
    /// Publishes this player's properties on joining. Offline there is no master waiting on a full
    /// room, so the lobby is requested directly.
    /// </summary>
    private void OnJoinedRoom () {

        IsGameRunning = false;
        GameStateManager.IsConnected = true;
        SetCustomPropertites();

        if (PhotonNetwork.offlineMode) {

            Singleton<GameMaster>.Instance.RequestShowLobby();
        }
    }

    /// <summary>
    /// Re-arms the show and start gates, cancels any pending afterscreen, then clears players,
    /// local properties and the arena. If a game was played, the afterscreen opens in disconnected
    /// mode; otherwise a client that had a full room returns to the Play screen.
    /// </summary>
    public void OnDisconnect () {

        print ( "Gamemaster OnDisconnect" );

        GameStateManager.IsConnected = false;
        IsGameRunning = false;
        _shouldShowGame = true;
        _shouldStartGame = true;
        isRematchGame = false;
        _timeToShowAfterscreen = 0;

        if (!NetworkSettings.IS_SERVER && Singleton<UiManager>.Instance.currentScreen == UiManager.Screens.Game) Singleton<UiController>.Instance.disconnectedGo.SetActive(true);

        Clear();
        PhotonNetwork.player.CustomProperties.Clear ();
        UnloadArena();

        if (IsGamePlayed) ShowAfterscreen(true);
        else if (_wasConnectedWithAllPlayers && !NetworkSettings.IS_SERVER) Singleton<UiManager>.Instance.SwitchToScreen ( UiManager.Screens.Play, 0f );

        // Cleared after the screen decision above, which reads it, so the next connection fires
        // AllPlayersConnected again.
        _wasConnectedWithAllPlayers = false;

        CheckOfflineGameState();
    }

    /// <summary>
    /// Runs network stats while the game runs. When it stops after an ended game on a debug client,
    /// the stats are shown.
    /// </summary>
    private void OnRunningStateChanged ( bool isRunning ) {

        if (Singleton<PhotonController>.instance.networkStats != null) {
            if (isRunning) {
                Singleton<PhotonController>.Instance.networkStats.Run ();
            } else {
                Singleton<PhotonController>.Instance.networkStats.Stop ();

                if (GameStateManager.IsGameEnded && !NetworkSettings.IS_SERVER && Singleton<GameSettings>.Instance.DEBUG && !Singleton<UiController>.IsNull) {
                    Singleton<UiController>.Instance.ShowNetworkStats ( Singleton<PhotonController>.Instance.networkStats );
                }
            }
        } 
    }

    /// <summary>
    /// On entering the game screen, hooks the touch buttons and registers each player with the
    /// screen. On entering the lobby, it hooks the animation-done callback that publishes
    /// LobbyAnimationFinished.
    /// </summary>
    private void OnActivatedScreen ( UiManager.Screens screen ) {

        if (screen == UiManager.Screens.Game) {

            Singleton<UiManager>.Instance.screenGame.onButtonPressedLeft += OnButtonPressedLeft;
            Singleton<UiManager>.Instance.screenGame.onButtonPressedRight += OnButtonPressedRight;

            for (var i = 0; i < players.Count; i++) {
                Singleton<UiManager>.Instance.screenGame.RegisterPlayer ( players[i] );
                players[i].ResetData();
            }

            if (PhotonNetwork.isMasterClient) Singleton<UiController>.Instance.masterClientText.text = "Master";
            else Singleton<UiController>.Instance.masterClientText.text = "Client";

            if (!NetworkSettings.IS_SERVER && arena.CameraZoom != null) arena.CameraZoom.ZoomOut ( arena.playerCameraZoomPoints[GetLocalPlayerIndex ()] );
            if (!Singleton<UiController>.IsNull) Singleton<UiController>.Instance.HideNetworkStats ();

            Singleton<AudioManager>.Instance.RestoreGameVolume();
            Singleton<AudioManager>.Instance.AmbientFadeIn();
            Singleton<AudioManager>.Instance.MusicFadeOut();

        } else if (screen == UiManager.Screens.Lobby) {

            Singleton<UiManager>.Instance.screenLobby.onAnimationsDone += OnLobbyAnimationsFinished;
        }
    }

    /// <summary>
    /// Removes exactly the handlers OnActivatedScreen adds, so re-entering a screen does not stack
    /// duplicate subscriptions.
    /// </summary>
    private void OnDeactivatedScreen ( UiManager.Screens screen ) {

        if (screen == UiManager.Screens.Game) {

            Singleton<UiManager>.Instance.screenGame.onButtonPressedLeft -= OnButtonPressedLeft;
            Singleton<UiManager>.Instance.screenGame.onButtonPressedRight -= OnButtonPressedRight;

            for (var i = 0; i < players.Count; i++) {
                Singleton<UiManager>.Instance.screenGame.UnRegister ( players[i] );
            }

            Singleton<AudioManager>.Instance.MusicFadeIn();
            Singleton<AudioManager>.Instance.StopAmbient();

        } else if (screen == UiManager.Screens.Lobby) {

            Singleton<UiManager>.Instance.screenLobby.onAnimationsDone -= OnLobbyAnimationsFinished;
            Debug.Log ( "leaved lobby" );
        }
    }
}
