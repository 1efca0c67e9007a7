/*
 * Runs the Photon session for a match: it connects, finds or creates a room filtered by bet, and
 * passes opponent state changes to listeners through onOpponentChangeState. The match-flow RPCs do
 * not act at once. Each one queues a GameEvent stamped with a shared Photon time, and FixedUpdate
 * fires it once PhotonNetwork.time reaches that stamp, so every client switches state at the same
 * network moment. FixedUpdate also compares the local frame counter with the frame implied by
 * elapsed Photon time, and on drift it runs a resync through the master client. Photon callbacks
 * chain the connection steps: master server, lobby, random join, and room creation when no room
 * matches.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;


public class PhotonController : Singleton<PhotonController>, IPunCallbacks
{
    /// <summary>
    /// Matchmaking settings passed to Connect. Only Bet is read in this file, as the room property
    /// used to filter and create rooms.
    /// </summary>
    public struct RoomSettings
    {
        public CharacterPowerUps.Type CharacterPowerUpType;
        public HeroPreferences.ModelType CharacterModelType;
        public int Arena;
        public int Bet;
        public int Hero;
    }

    public const bool PREDICTION = true;

    public enum ChangePlayerStateType
    {
        Connected,
        Rematch,
        CantRematch
    }

    public delegate void PlayerChangeState(ChangePlayerStateType type, bool value);

    /// <summary>
    /// Starts with an empty handler, so raising the event needs no null check even when nobody has
    /// subscribed.
    /// </summary>
    public event PlayerChangeState onOpponentChangeState = (a, b) => { };

    /// <summary>
    /// Used as UserId and NickName of the server process, and as the expected user reserved in
    /// rooms created in custom-server mode.
    /// </summary>
    private const string SNAME = "CBSERVER_HOST01";

    public bool AutoConnect = true;
    public static float simulationGameTime = 0;

    public double updatedPhotonTime;
    public double startTimer;

    private bool ConnectInUpdate = true;

    public static int missingPackets;
    /// <summary>
    /// Photon time at which the current run started. The desync check treats 0 as not started and
    /// skips until a Start, Restart or Sync event sets it.
    /// </summary>
    public static double gameStartedTime;

    public NetworkStats networkStats;
    public bool isJoined;
    public bool isLevelLoaded;

    /// <summary>
    /// False while GameStateManager.isSimulation is set, so re-simulated frames do not broadcast
    /// RPCs; see GetPhotonTarget.
    /// </summary>
    public static bool isRPCSendingAllowed
    {
        get { return !GameStateManager.isSimulation; }
    }

    public RoomSettings roomSettings { get; private set; }

    /// <summary>
    /// Seconds of fixed time left until the next desync check; set back to 0.5 each time it runs
    /// out.
    /// </summary>
    private float timeToCheckDesync = 0.5f;
    /// <summary>
    /// Pending events, each applied by FixedUpdate once PhotonNetwork.time reaches its photonTime;
    /// cleared on disconnect.
    /// </summary>
    private List<GameEvent> gameEventList = new List<GameEvent>();

    /// <summary>
    /// Makes sure the Connected(true) notification is raised only once per session; reset on
    /// disconnect.
    /// </summary>
    bool _isOpponentPlayerConnected = false;

    public virtual void Start()
    {
        // Caches objects that hold a GameMaster component as targets for PUN's callback messages.
        PhotonNetwork.CacheSendMonoMessageTargets(typeof (GameMaster));
        // With this off, the lobby is joined explicitly in OnConnectedToMaster.
        PhotonNetwork.autoJoinLobby = false;
        PhotonNetwork.sendRate = NetworkSettings.SEND_RATE;
        PhotonNetwork.sendRateOnSerialize = NetworkSettings.SEND_RATE;
        // Sets PUN's network simulation values to 50 ms of lag in each direction and no packet
        // loss.
        PhotonNetwork.networkingPeer.NetworkSimulationSettings.IncomingLag = 50;
        PhotonNetwork.networkingPeer.NetworkSimulationSettings.OutgoingLag = 50;
        PhotonNetwork.networkingPeer.NetworkSimulationSettings.IncomingLossPercentage = 0;
        PhotonNetwork.networkingPeer.NetworkSimulationSettings.OutgoingLossPercentage = 0;
    }

    private void FixedUpdate()
    {
        // Desync checks run only while the game is running and not in offline mode.
        if (GameStateManager.IsRunning && !PhotonNetwork.offlineMode)
        {
            if (timeToCheckDesync > 0)
            {
                timeToCheckDesync -= Time.fixedDeltaTime;

                if (timeToCheckDesync <= 0)
                {
                    timeToCheckDesync = 0.5f;

                    if (gameStartedTime != 0)
                    {
                        // Expected frame from elapsed Photon time at 100 frames per second. For
                        // example, 2.37 s since the start gives ft 237, so frames 227 to 247 pass
                        // and any frame outside that range triggers a resync.
                        double diff = PhotonNetwork.time - gameStartedTime;
                        int ft = (int) (diff*100f);

                        if (GameStateManager.frame < ft - 10 || GameStateManager.frame > ft + 10)
                        {
                            Debug.LogError($"Desync - frame:{GameStateManager.frame} gameFrameFromPhoton:{ft}");

                            // The master restarts the shared clock for everyone; a client stops
                            // and asks the master to do it.
                            if (PhotonNetwork.isMasterClient)
                            {
                                Synchronization();
                            }
                            else
                            {
                                SynchronizationRequest();
                            }

                            if (!NetworkSettings.IS_SERVER)
                            {
                                // Only clients show the connection warning and count resyncs in
                                // networkStats.
                                Singleton<UiManager>.Instance.uiHeaderGame.ShowWifi(2.0f);

                                Singleton<PhotonController>.Instance.networkStats.SynchronizationCount++;
                            }
                        }
                    }
                }
            }
        }

        // The emoji cooldown counts down only while in game, so time spent outside a match does
        // not shorten it.
        if (GameStateManager.IsInGame)
        {
            if (_emojiSendingDelay > 0)
            {
                _emojiSendingDelay -= Time.fixedDeltaTime;
            }
        }

        // Walks the queue in insertion order and fires every event whose time has come, so several
        // events can fire in one step.
        for (int i = 0; i < gameEventList.Count; i++)
        {
            if (gameEventList[i].photonTime <= PhotonNetwork.time)
            {
                switch (gameEventList[i].type)
                {
                    // Shows the lobby, then loads the arena index carried by the RPC.
                    case GameEvent.Type.ShowLobby:
                        print("Received event ShowLobby and load arena:" + gameEventList[i].arena);
                        Singleton<GameMaster>.Instance.ShowLobby();
                        Singleton<GameMaster>.Instance.LoadArena(gameEventList[i].arena);
                        break;
                    case GameEvent.Type.Rematch:
                        print("Received event Rematch and load arena:" + gameEventList[i].arena);
                        Singleton<GameMaster>.Instance.Rematch();
                        Singleton<GameMaster>.Instance.LoadArena(gameEventList[i].arena);
                        break;
                    case GameEvent.Type.ShowGame:
                        print("Received event ShowGame" + gameEventList[i].arena);
                        Singleton<GameMaster>.Instance.ShowGame();
                        break;
                    case GameEvent.Type.Start:
                        print("Received event Start");
                        Singleton<GameMaster>.Instance.StartGame();
                        // The scheduled start time, not the time the RPC arrived, becomes the
                        // reference for the desync check.
                        gameStartedTime = gameEventList[i].photonTime;
                        break;
                    case GameEvent.Type.Restart:
                        print("Received event restart");
                        Singleton<GameMaster>.Instance.StartGame();
                        gameStartedTime = gameEventList[i].photonTime;
                        break;
                    case GameEvent.Type.Pause:
                        GameStateManager.IsRunning = false;
                        break;
                    case GameEvent.Type.Unpause:
                        GameStateManager.IsRunning = true;
                        break;
                    case GameEvent.Type.Sync:
                        print("Received event Sync");

                        // Restarts the frame counter and the reference time together, so the next
                        // desync check measures both from the same moment.
                        GameStateManager.frame = 0;
                        GameStateManager.IsRunning = true;
                        gameStartedTime = gameEventList[i].photonTime;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // Removing an item shifts the next event into index i, so i is stepped back to
                // avoid skipping it.
                gameEventList.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Starts a connection according to NetworkSettings; the rest of matchmaking continues in the
    /// Photon callbacks. When already connected online it starts nothing.
    /// </summary>
    private void ConnectToRoom()
    {
        //offline mode for first init level
        if (NetworkSettings.OFFLINE_MODE)
        {
            // Offline mode needs no server, so a local room is created directly and the online
            // steps are skipped.
            PhotonNetwork.offlineMode = true;
            PhotonNetwork.CreateRoom("OfflineRoom");
            print("Create offline room, photonVersion:" + NetworkSettings.PHOTON_VERSION);
            return;
        }


        PhotonNetwork.offlineMode = false;

        if (!PhotonNetwork.connected)
        {
            // The server process identifies itself as SNAME, which matches the expected user that
            // rooms created in custom-server mode reserve.
            if (NetworkSettings.IS_SERVER)
            {
                PhotonNetwork.player.UserId = SNAME;
                PhotonNetwork.player.NickName = SNAME;
            }

            // Chooses the connect call. With auto settings and a custom server, it either picks
            // the best cloud region (cloud emulation) or connects straight to the configured
            // master address. With auto settings and no custom server, it picks the best cloud
            // region. Without auto settings, it uses the project's server settings.
            if (NetworkSettings.AUTO_SERVER_SETTINGS)
            {
                if (NetworkSettings.CUSTOM_SERVER)
                {
                    if (NetworkSettings.CLOUD_SERVER_EMUL)
                    {
                        PhotonNetwork.ConnectToBestCloudServer(NetworkSettings.PHOTON_VERSION);
                        print("Try Connect via ConnectToBestCloudServer, photonVersion:" +
                            NetworkSettings.PHOTON_VERSION);
                    }
                    else
                    {
                        PhotonNetwork.ConnectToMaster(NetworkSettings.BEST_REGION_SERVER_ADDRESS,
                                                      PhotonNetwork.PhotonServerSettings.ServerPort,
                                                      PhotonNetwork.PhotonServerSettings.AppID,
                                                      NetworkSettings.PHOTON_VERSION);
                        print("Try Connect via ConnectToMaster, photonVersion:" + NetworkSettings.PHOTON_VERSION+" ServerAddress:"+ NetworkSettings.BEST_REGION_SERVER_ADDRESS);
                    }
                
                }
                else
                {
                    PhotonNetwork.ConnectToBestCloudServer(NetworkSettings.PHOTON_VERSION);
                    print("Try Connect via ConnectToBestCloudServer, photonVersion:" +
                        NetworkSettings.PHOTON_VERSION);
                }
            }
            else
            {
                PhotonNetwork.ConnectUsingSettings(NetworkSettings.PHOTON_VERSION);
                print("Try Connect via ConnectUsingSettings, photonVersion:" + NetworkSettings.PHOTON_VERSION +
                    " HostType:" + PhotonNetwork.PhotonServerSettings.HostType +" ServerAddress:"+ PhotonNetwork.PhotonServerSettings.ServerAddress);
            }
        }
    }

    /// <summary>
    /// During re-simulation any RPC target is narrowed to the master client; otherwise the
    /// requested target is returned unchanged.
    /// </summary>
    public static PhotonTargets GetPhotonTarget(PhotonTargets target)
    {
        if (isRPCSendingAllowed)
            return target;

        return PhotonTargets.MasterClient;
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        // When the app is paused on the lobby screen, the lobby is cancelled. The IsNull check
        // skips this when no UiManager exists.
        if (pauseStatus && !Singleton<UiManager>.IsNull)
        {
            if (Singleton<UiManager>.Instance.currentScreen == UiManager.Screens.Lobby)
            {
                Singleton<UiManager>.Instance.screenLobby.ExecuteCancel();
            }
        }
    }

    /// <summary>
    /// Raises onOpponentChangeState; it is virtual, so a subclass can extend it.
    /// </summary>
    public virtual void OnOpponentChangeState(ChangePlayerStateType state, bool value)
    {
        onOpponentChangeState(state, value);
    }

    #region UNITY_PHOTON_EVENTS

    public void OnConnectedToPhoton()
    {
        print("OnConnectedToPhoton");

        // Clears IsGamePlayed on every new connection.
        Singleton<GameMaster>.Instance.IsGamePlayed = false;

        if (NetworkSettings.IS_SERVER)
        {
            // Tags the server's player with IsServer, so the master client can hand it the master
            // role in OnPhotonPlayerConnected.
            PhotonNetwork.player.CustomProperties = new Hashtable() {{PlayerProperties.IsServer, true}};
        }
    }

    public void OnLeftRoom()
    {
        print("OnLeftRoom");
    }

    public void OnMasterClientSwitched(PhotonPlayer newMasterClient)
    {
        print("OnMasterClientSwitched");

        // In custom-server mode the lobby is opened by the server once it holds the master role,
        // not when players join.
        if (NetworkSettings.CUSTOM_SERVER && PhotonNetwork.isMasterClient && NetworkSettings.IS_SERVER)
        {
            Singleton<GameMaster>.Instance.RequestShowLobby();
        }
    }

    public void OnPhotonCreateRoomFailed(object[] codeAndMsg)
    {
    }

    public void OnPhotonJoinRoomFailed(object[] codeAndMsg)
    {
        Debug.LogError(PhotonNetwork.player.UserId);

        // A server process that cannot join its room quits.
        if (NetworkSettings.IS_SERVER)
        {
            Application.Quit();
        }
    }


    public void OnCreatedRoom()
    {
        print("Room Created");
    }

    /// <summary>
    /// Chooses how to find a room. A custom server either joins a random room matching its bet
    /// (cloud emulation) or joins the fixed ROOM_ID. Custom-server clients filter by bet and game
    /// version, and otherwise only bet is used. An expected max player count of 0 leaves room size
    /// unfiltered. A failed random join continues in OnPhotonRandomJoinFailed.
    /// </summary>
    public void OnJoinedLobby()
    {
        print("OnJoinedLobby");

        Hashtable hash = new Hashtable();


        //cloudserver settings
        if (NetworkSettings.CUSTOM_SERVER)
        {
            if (NetworkSettings.IS_SERVER)
            {
                if (NetworkSettings.CLOUD_SERVER_EMUL)
                {
                    hash.Add(RoomProperties.Bet, roomSettings.Bet);
                    PhotonNetwork.JoinRandomRoom(hash, 0);
                }
                else
                {
                    PhotonNetwork.JoinRoom(NetworkSettings.ROOM_ID);
                }
            }
            else
            {
                hash.Add(RoomProperties.Bet, roomSettings.Bet);
                hash.Add(RoomProperties.GameVersion, NetworkSettings.PHOTON_VERSION);
                PhotonNetwork.JoinRandomRoom(hash, 0);
            }
        }
        else
        {
            hash.Add(RoomProperties.Bet, roomSettings.Bet);
            PhotonNetwork.JoinRandomRoom(hash, 0);
        }
    }

    public void OnLeftLobby()
    {
    }

    public void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
    }

    public void OnConnectionFail(DisconnectCause cause)
    {
        print("OnConnectionFail " + cause);
    }

    public void OnDisconnectedFromPhoton()
    {
        print("OnDisconnectedFromPhoton");

        // Events still queued belong to the ended session and must not fire after a reconnect.
        gameEventList.Clear();

        isJoined = false;
        isLevelLoaded = false;
        Singleton<GameMaster>.Instance.OnDisconnect();

        _isOpponentPlayerConnected = false;
        // Listeners learn the opponent is gone, and the cleared flag lets Connected(true) fire
        // again in the next session.
        OnOpponentChangeState(ChangePlayerStateType.Connected, false);

        if (NetworkSettings.IS_SERVER)
        {
            Application.Quit();
        }
    }

    public void OnPhotonInstantiate(PhotonMessageInfo info)
    {
    }

    public void OnReceivedRoomListUpdate()
    {
        print("OnReceivedRoomListUpdate");
    }

    public void OnJoinedRoom()
    {
        print("OnJoinedRoom " + PhotonNetwork.room.Name);
        // Tracks room membership; cleared in OnDisconnectedFromPhoton.
        isJoined = true;

        if (NetworkSettings.IS_SERVER)
        {
            // Once the server is inside, the reserved expected-user slot is no longer needed and
            // is cleared.
            PhotonNetwork.room.ClearExpectedUsers();
        }
    }

    public void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        print("OnPhotonPlayerConnected newPlayer ID:" + newPlayer.ID + " userID:" + newPlayer.UserId + " nick:" + newPlayer.NickName);

        for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
        {
            print("Player:" + i + " id:" + PhotonNetwork.playerList[i].ID + " userId:" + PhotonNetwork.playerList[i].UserId+" nick:"+PhotonNetwork.playerList[i].NickName + " isLocal:" + PhotonNetwork.playerList[i].IsLocal);
        }

        // The current master hands the master role to a joining player flagged IsServer.
        if (PhotonNetwork.isMasterClient)
        {
            if (newPlayer.CustomProperties.ContainsKey(PlayerProperties.IsServer) &&
                (bool) newPlayer.CustomProperties[PlayerProperties.IsServer])
            {
                Debug.Log("<color=orange>Switching master to player " + newPlayer.NickName + "</color>");
                PhotonNetwork.SetMasterClient(newPlayer);
            }
        }

        // Without a custom server, the master client opens the lobby itself whenever a player
        // joins.
        if (PhotonNetwork.isMasterClient && !NetworkSettings.CUSTOM_SERVER)
        {
            Singleton<GameMaster>.Instance.RequestShowLobby();
        }
    }

    public void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        print("OnPhotonPlayerDisconnected name:" + otherPlayer.NickName);
        // Any other player leaving disconnects this client too; cleanup runs in
        // OnDisconnectedFromPhoton.
        PhotonNetwork.Disconnect();
    }

    /// <summary>
    /// No room matched, so a new one is created. It exposes the same bet (and, in custom-server
    /// mode, the game version) as lobby-visible properties, so later searches with the same filter
    /// find it. EmptyRoomTtl 0 closes the room as soon as it is empty.
    /// </summary>
    public void OnPhotonRandomJoinFailed(object[] codeAndMsg)
    {
        RoomOptions options;
        if (NetworkSettings.CUSTOM_SERVER)
        {
            options = new RoomOptions()
            {
                MaxPlayers = NetworkSettings.MAX_PLAYERS,
                EmptyRoomTtl = 0,
                CustomRoomProperties =
                    new Hashtable()
                        {{RoomProperties.Bet, roomSettings.Bet}, {RoomProperties.GameVersion, NetworkSettings.PHOTON_VERSION}},
                CustomRoomPropertiesForLobby = new string[] {RoomProperties.Bet, RoomProperties.GameVersion}
            };
        }
        else
        {
            options = new RoomOptions()
            {
                MaxPlayers = NetworkSettings.MAX_PLAYERS,
                CustomRoomProperties = new Hashtable() {{RoomProperties.Bet, roomSettings.Bet}},
                CustomRoomPropertiesForLobby = new string[] {RoomProperties.Bet}
            };
        }

        if (NetworkSettings.CUSTOM_SERVER)
        {
            // A null name lets Photon assign one. SNAME is passed as an expected user, which
            // reserves a slot for the server process.
            PhotonNetwork.CreateRoom(null, options, null, new string[] {SNAME});
        }
        else
        {
            PhotonNetwork.CreateRoom(null, options, null);
        }
    }

    public void OnConnectedToMaster()
    {
        // The lobby is joined explicitly because autoJoinLobby is off; matchmaking continues in
        // OnJoinedLobby.
        PhotonNetwork.JoinLobby();
    }

    public void OnPhotonMaxCccuReached()
    {
        print("OnPhotonMaxCccuReached");
    }

    public void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged)
    {
    }

    public void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
    {
        // PUN passes the player and the changed properties as the two items of the array.
        PhotonPlayer player = playerAndUpdatedProps[0] as PhotonPlayer;
        Hashtable playerProps = playerAndUpdatedProps[1] as Hashtable;

        // Treated as the opponent: any remote player without a custom server, or, with a custom
        // server, a remote player that is not the master, since there the master is the server.
        if (!player.IsLocal && !player.IsMasterClient && NetworkSettings.CUSTOM_SERVER ||
            !player.IsLocal && !NetworkSettings.CUSTOM_SERVER)
        {
            if (playerProps.ContainsKey(PlayerProperties.WantRematch))
            {
                OnOpponentChangeState(ChangePlayerStateType.Rematch,
                    (bool) playerProps[PlayerProperties.WantRematch]);
            }

            if (playerProps.ContainsKey(PlayerProperties.CantRematch))
            {
                OnOpponentChangeState(ChangePlayerStateType.CantRematch,
                    (bool) playerProps[PlayerProperties.CantRematch]);
            }
        }

        // Connected(true) fires the first time the room is full when any player's properties
        // change.
        if (PhotonNetwork.playerList.Length == NetworkSettings.MAX_PLAYERS && !_isOpponentPlayerConnected)
        {
            _isOpponentPlayerConnected = true;
            OnOpponentChangeState(ChangePlayerStateType.Connected, true);
        }
    }

    public void OnUpdatedFriendList()
    {
        print("OnUpdatedFriendList");
    }

    public void OnCustomAuthenticationFailed(string debugMessage)
    {
    }

    public void OnCustomAuthenticationResponse(Dictionary<string, object> data)
    {
    }

    public void OnWebRpcResponse(OperationResponse response)
    {
    }

    public void OnOwnershipRequest(object[] viewAndPlayer)
    {
    }

    public void OnLobbyStatisticsUpdate()
    {
    }

    public void OnPhotonPlayerActivityChanged(PhotonPlayer otherPlayer)
    {
    }

    public void OnOwnershipTransfered(object[] viewAndPlayers)
    {
        print("OnOwnershipTransfered");
    }

    #endregion

    /// <summary>
    /// True only if every player has the key set to true; an empty player list gives true. The
    /// value is cast to bool, so it must be stored as a bool.
    /// </summary>
    public bool IsCustomPropertiesValid(string type)
    {
        bool valid = true;
        for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
        {
            if (PhotonNetwork.playerList[i].CustomProperties.ContainsKey(type) &&
                (bool) PhotonNetwork.playerList[i].CustomProperties[type])
            {
                continue;
            }
            else
            {
                valid = false;
                break;
            }
        }

        return valid;
    }

    /// <summary>
    /// True only if every player has the key, whatever its value; an empty player list gives true.
    /// </summary>
    public bool IsCustomPropertiesExist(string type)
    {
        for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
        {
            if (!PhotonNetwork.playerList[i].CustomProperties.ContainsKey(type))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The settings must be stored before connecting, because OnJoinedLobby and
    /// OnPhotonRandomJoinFailed read roomSettings.Bet.
    /// </summary>
    public void Connect(RoomSettings settings)
    {
        print("Connect to photon, room settings:" + settings);
        roomSettings = settings;
        ConnectToRoom();
    }

    [PunRPC]
    private void RPC_ShowLobby(double photonTime, int arena, PhotonMessageInfo info)
    {
        print("Received RPC_ShowLobby");

        // Queues the event instead of acting, so the lobby shows at photonTime on every client.
        GameEvent newEvent = new GameEvent(GameEvent.Type.ShowLobby, photonTime);
        newEvent.arena = arena;
        this.gameEventList.Add(newEvent);
    }

    [PunRPC]
    private void RPC_Rematch(double photonTime, int arena, PhotonMessageInfo info)
    {
        print("Received RPC_Rematch");

        GameEvent newEvent = new GameEvent(GameEvent.Type.Rematch, photonTime);
        newEvent.arena = arena;
        this.gameEventList.Add(newEvent);
    }

    [PunRPC]
    private void RPC_StartGame(double photonTime, PhotonMessageInfo info)
    {
        //restart check desync
        gameStartedTime = 0f;

        // The Start event sets gameStartedTime when it fires, so desync checks resume from the
        // real start.
        gameEventList.Add(new GameEvent(GameEvent.Type.Start, photonTime));

        print("Countdown s:" + photonTime + " " + PhotonNetwork.time);
        // The countdown is the time left until the scheduled start. For example, photonTime 105.0
        // received at 102.3 gives 2.7 s.
        Singleton<GameMaster>.Instance.StartGameCountdown((float) (photonTime - PhotonNetwork.time));
    }

    [PunRPC]
    private void RPC_ShowGame(double photonTime)
    {
        gameEventList.Add(new GameEvent(GameEvent.Type.ShowGame, photonTime));
    }

    public void ResetGame()
    {
        PhotonView view = PhotonView.Get(this);
        // Every client, the sender included, queues the restart for the same moment 2 s ahead.
        view.RPC("RPC_ResetGame", PhotonTargets.All, PhotonNetwork.time + 2f);
    }

    [PunRPC]
    private void RPC_ResetGame(double photonTime)
    {
        //restart check desync
        gameStartedTime = 0f;
        gameEventList.Add(new GameEvent(GameEvent.Type.Restart, photonTime));

        Singleton<GameMaster>.Instance.ResetGame();
    }

    public void ChangeGameState(bool pause, float delay = 0f)
    {
        PhotonView view = PhotonView.Get(this);
        // Pause or unpause fires 0.2 s plus delay ahead on all clients. For example, delay 1 sent
        // at time 50.0 applies at 51.2.
        view.RPC("RPC_ChangeGameState", PhotonTargets.All, PhotonNetwork.time + 0.2 + delay, pause);
    }

    [PunRPC]
    public void RPC_ChangeGameState(double photonTime, bool pause)
    {
        if (pause)
        {
            gameEventList.Add(new GameEvent(GameEvent.Type.Pause, photonTime));
        }
        else
        {
            gameEventList.Add(new GameEvent(GameEvent.Type.Unpause, photonTime));
        }
    }

    /// <summary>
    /// Master side of a resync: it stops its own run, lets GameMaster prepare, then schedules a
    /// Sync event 1.2 s ahead on all clients, itself included.
    /// </summary>
    private void Synchronization()
    {
        GameStateManager.IsRunning = false;

        PhotonView view = PhotonView.Get(this);

        Singleton<GameMaster>.Instance.Synchronization();

        view.RPC("RPC_Synchronization", PhotonTargets.All, PhotonNetwork.time + 1.2f);
    }

    [PunRPC]
    private void RPC_Synchronization(double photonTime)
    {
        // Stopping at once keeps frames from advancing between receipt of the RPC and the
        // scheduled Sync.
        GameStateManager.IsRunning = false;

        GameEvent newEvent = new GameEvent(GameEvent.Type.Sync, photonTime);
        gameEventList.Add(newEvent);
    }

    /// <summary>
    /// A client halts and asks the master for a resync; the master handles it in
    /// RPC_SynchronizationRequest.
    /// </summary>
    private void SynchronizationRequest()
    {
        GameStateManager.IsRunning = false;

        PhotonView view = PhotonView.Get(this);
        view.RPC("RPC_SynchronizationRequest", PhotonTargets.MasterClient);
    }

    [PunRPC]
    private void RPC_SynchronizationRequest()
    {
        // Ignored unless this client still holds the master role.
        if (PhotonNetwork.isMasterClient)
        {
            Synchronization();
        }
    }

    /// <summary>
    /// Seconds left before another emoji may be sent; decremented in FixedUpdate.
    /// </summary>
    float _emojiSendingDelay;

    public void SendEmoji(int emojiType)
    {
        if (GameStateManager.IsInGame && _emojiSendingDelay <= 0)
        {
            // Allows at most one emoji per 4 seconds of in-game time.
            _emojiSendingDelay = 4f;

            PhotonView view = PhotonView.Get(this);
            // Sent to all, the sender included, so the sender's own display also goes through
            // RPC_SendEmoji.
            view.RPC("RPC_SendEmoji", PhotonTargets.All, GameMaster.GetLocalPlayerPhotonId(), emojiType);
        }
    }

    [PunRPC]
    private void RPC_SendEmoji(int senderPhotonId, int emojiType)
    {
        if (!NetworkSettings.IS_SERVER)
        {
            print("Received RPC_SendEmoji");
        
            // The sender id decides whether the emoji is shown as this player's own or as the
            // opponent's.
            if (senderPhotonId == GameMaster.GetLocalPlayerPhotonId())
            {
                Singleton<UiManager>.Instance.screenGame.ExecuteReceiveEmoji(true, emojiType);
            }
            else
            {
                Singleton<UiManager>.Instance.screenGame.ExecuteReceiveEmoji(false, emojiType);
            }
        }
    }
}
