/*
 * Drives online play from the menu through Photon's connect, lobby and room flow, then checks what
 * the game shows and sends. The helpers build on each other. StartMenu points the server settings
 * at local addresses and attaches a Recorder. JoinOnline presses Play and waits for a room.
 * PlayOnline adds a remote opponent and sets its properties step by step until the match runs. The
 * opponent is only a PhotonPlayer, so each stage the game waits on is released by setting the
 * property it waits for. Write and Read call OnPhotonSerializeView directly, so serialization
 * tests pass data between two local objects without any network.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Online play on the Photon stand-in: the game's own scenes (example/Scenes) after the
/// Loader, a profile that has played once, and an opponent that the stand-in's server announces.
/// The opponent has no client of its own: its state changes are played through its properties.
/// </summary>
public class OnlineTests : World {

    /// <summary>
    /// The one user a room expects when the custom-server setting is on; test (a) asserts it in
    /// ExpectedUsers and expects null otherwise.
    /// </summary>
    private const string ServerName = "CBSERVER_HOST01";

    /// <summary>
    /// The game started up to the menu (Loader, then Menu) with a profile that has played a match,
    /// so Play goes online; a recorder on the GameMaster object sees PUN's messages.
    /// </summary>
    private Recorder StartMenu() {
        ToMenu();
        // Set after ToMenu, so it overrides whatever count the loaded profile held.
        Singleton<GameSettings>.Instance.saveData.stats.matchesPlayed = 1;
        NetworkSettings.BEST_REGION_SERVER_ADDRESS = "127.0.0.3";
        PhotonNetwork.PhotonServerSettings.HostType = ServerSettings.HostingOption.SelfHosted;
        PhotonNetwork.PhotonServerSettings.ServerAddress = "127.0.0.2";
        // As a MonoBehaviour on the GameMaster object, the Recorder receives the callbacks PUN
        // sends to that object by method name.
        return Singleton<GameMaster>.Instance.gameObject.AddComponent<Recorder>();
    }

    /// <summary>Play pressed in the menu: online, joined as the only player, waiting.</summary>
    private void JoinOnline() {
        StartMenu();
        Singleton<UiManager>.Instance.screenPlay.ExecutePlay();
        // RunUntil returns false if the condition is not met within its limit, so a failed join
        // fails here rather than in later steps.
        Assert.True(EngineHost.RunUntil(() => PhotonNetwork.inRoom, 20));
    }

    /// <summary>What the opponent's game sets when it joins (GameMaster.SetCustomPropertites).</summary>
    private static Hashtable OpponentProperties(int unlockedArena) {
        // The keys mirror what a joining game sets. A negative unlockedArena leaves UnlockedArena
        // out, which test (b) uses to keep the lobby from showing the opponent until that key
        // arrives.
        Hashtable properties = new Hashtable {
            { PlayerProperties.CharacterPowerUp, CharacterPowerUps.Type.SpeedBoost },
            { PlayerProperties.CharacterModelType, HeroPreferences.ModelType.Ninja },
            { PlayerProperties.Nickname, "Rival" },
            { PlayerProperties.HeroId, 1 },
            { PlayerProperties.BlazonId, 1 },
            { PlayerProperties.Rank, 3 },
            { PlayerProperties.HealthMax, 90 },
            { PlayerProperties.Damage, 0.8f },
            { PlayerProperties.CharacterPowerUpUpgrade, 0 },
            { PlayerProperties.WantRematch, false },
            { PlayerProperties.CantRematch, false },
            { PlayerProperties.MatchesPlayed, 7 }
        };
        // 0 is a valid arena and is added; only negative values are skipped.
        if(unlockedArena >= 0) properties.Add(PlayerProperties.UnlockedArena, unlockedArena);
        return properties;
    }

    /// <summary>
    /// Joined online, the opponent announced: the lobby shows it, both arenas load, both lobbies
    /// finish and both players are ready, so the master starts the match.
    /// </summary>
    private PhotonPlayer PlayOnline() {
        JoinOnline();
        // The opponent comes with arena 1 already set, so the lobby can show it without waiting
        // for a later property.
        PhotonPlayer opponent = PhotonNetwork.AddRemotePlayer("Rival", OpponentProperties(1));
        Assert.True(EngineHost.RunUntil(() => Lobby<Text>("opponentName").text == "Rival", 120));
        // Both flags in one call. Test (b) shows the master stays on the Lobby screen with no
        // players until the opponent has set them.
        opponent.SetCustomProperties(new Hashtable { { PlayerProperties.IsArenaLoaded, true }, { PlayerProperties.LobbyAnimationFinished, true } });
        // The limit is 60 * 20 here because loading both arenas and the lobby animation take far
        // longer than joining.
        Assert.True(EngineHost.RunUntil(() => Singleton<UiManager>.Instance.currentScreen == UiManager.Screens.Game, 60 * 20));
        // ReadyForGame is the opponent's last step; GameStateManager only starts running after it.
        opponent.SetCustomProperties(new Hashtable { { PlayerProperties.ReadyForGame, true }, { PlayerProperties.WantRematch, false } });
        Assert.True(EngineHost.RunUntil(() => GameStateManager.IsRunning, 60 * 10));
        return opponent;
    }

    /// <summary>
    /// Reads a named member of the lobby screen through Get, so tests can check UI elements the
    /// screen does not expose.
    /// </summary>
    private static T Lobby<T>(string field) => Get<T>(Singleton<UiManager>.Instance.screenLobby, field);

    /// <summary>Records PUN's messages to the GameMaster object, by name.</summary>
    private class Recorder : MonoBehaviour {
        public readonly List<string> Messages = new List<string>();
        private void OnConnectedToPhoton() { Messages.Add("OnConnectedToPhoton"); }
        private void OnConnectedToMaster() { Messages.Add("OnConnectedToMaster"); }
        private void OnJoinedLobby() { Messages.Add("OnJoinedLobby"); }
        private void OnPhotonRandomJoinFailed() { Messages.Add("OnPhotonRandomJoinFailed"); }
        private void OnCreatedRoom() { Messages.Add("OnCreatedRoom"); }
        private void OnJoinedRoom() { Messages.Add("OnJoinedRoom"); }
    }

    // (a)
    [Theory]
    [InlineData(false, false, false, "127.0.0.2:5055")] // ConnectUsingSettings (self-hosted in the settings)
    [InlineData(true, false, false, "127.0.0.1:5055")]  // automatic, cloud: the best cloud region
    [InlineData(true, true, true, "127.0.0.1:5055")]    // automatic, custom server emulated on the cloud
    [InlineData(true, true, false, "127.0.0.3:5055")]   // automatic, self-hosted custom server: the best region's address
    public void Matchmaking_EachServerSetting_LobbyRandomJoinThenCreatedRoomWaitsForOpponent(bool automatic, bool customServer, bool cloudEmulation, string server) {
        // The NetworkSettings flags are set after StartMenu and before Play, so each row's
        // combination is what ExecutePlay reads.
        Recorder recorder = StartMenu();
        NetworkSettings.AUTO_SERVER_SETTINGS = automatic;
        NetworkSettings.CUSTOM_SERVER = customServer;
        NetworkSettings.CLOUD_SERVER_EMUL = cloudEmulation;
        Singleton<UiManager>.Instance.screenPlay.ExecutePlay();
        // All six callbacks are expected within these 10 frames.
        EngineHost.RunFrames(10);

        Assert.Equal(server, PhotonNetwork.ServerAddress);
        // The random join fails because no room exists yet, so the game creates a room and joins
        // it as its only player.
        Assert.Equal(new[] { "OnConnectedToPhoton", "OnConnectedToMaster", "OnJoinedLobby", "OnPhotonRandomJoinFailed", "OnCreatedRoom", "OnJoinedRoom" }, recorder.Messages);
        Room room = PhotonNetwork.room;
        Assert.Equal(2, room.MaxPlayers);
        Assert.Equal(100, room.CustomProperties[RoomProperties.Bet]);
        // Only custom-server rooms carry gameVersion, list it in the lobby next to bet, and name
        // an expected user.
        Assert.Equal(customServer ? "1.0" : null, room.CustomProperties[RoomProperties.GameVersion]);
        Assert.Equal(customServer ? new[] { "bet", "gameVersion" } : new[] { "bet" }, room.PropertiesListedInLobby);
        Assert.Equal(customServer ? new[] { ServerName } : null, room.ExpectedUsers);
        Assert.True(Singleton<PhotonController>.Instance.isJoined && GameStateManager.IsConnected);
        Assert.Equal(UiManager.Screens.Lobby, Singleton<UiManager>.Instance.currentScreen);
        // While waiting alone in the room, the player can leave through the cancel button.
        Assert.True(Lobby<GameObject>("cancelButton").activeSelf);
    }

    // (b)
    [Fact]
    public void OpponentAnnounced_MasterShowsLobbyWithArenaFromProperties_LaterStepsWaitForEveryPlayer() {
        // Connect is called directly so that Arena can be -1, the case of a player with no arena
        // unlocked.
        StartMenu();
        // Play as UiScreenPlay.ExecutePlay does it, for a player with no arena unlocked: the arena
        // comes from the opponent's property.
        Singleton<PhotonController>.Instance.Connect(new PhotonController.RoomSettings {
            Hero = 0, Bet = 100, Arena = -1, CharacterModelType = HeroPreferences.ModelType.Knight, CharacterPowerUpType = CharacterPowerUps.Type.DoubleDamage
        });
        Singleton<UiManager>.Instance.screenLobby.PrepareLobby();
        Singleton<UiManager>.Instance.SwitchToScreen(UiManager.Screens.Lobby, 0f);
        Assert.True(EngineHost.RunUntil(() => PhotonNetwork.inRoom, 20));

        // Without an UnlockedArena key, the lobby has no arena to pick from the opponent.
        PhotonPlayer opponent = PhotonNetwork.AddRemotePlayer("Rival", OpponentProperties(-1));
        EngineHost.RunFrames(60);
        // After 60 frames the opponent's name is still not shown: the lobby waits for the arena
        // key.
        Assert.NotEqual("Rival", Lobby<Text>("opponentName").text);

        // Arena index 2 is picked up from the property; the assertion two lines down expects the
        // scene named Arena3 to load for it.
        opponent.SetCustomProperties(new Hashtable { { PlayerProperties.UnlockedArena, 2 } });
        Assert.True(EngineHost.RunUntil(() => Lobby<Text>("opponentName").text == "Rival", 30));
        Assert.True(EngineHost.RunUntil(() => SceneManager.GetSceneByName("Arena3").isLoaded, 30));
        // Only the local player's own LobbyAnimationFinished flag is set at this point.
        Assert.True(EngineHost.RunUntil(() => (bool?)PhotonNetwork.player.CustomProperties[PlayerProperties.LobbyAnimationFinished] == true, 60 * 10));

        // Three seconds of frames without the opponent's flags: the master stays on the Lobby
        // screen and creates no players.
        EngineHost.RunFrames(60 * 3);
        Assert.Equal(UiManager.Screens.Lobby, Singleton<UiManager>.Instance.currentScreen);
        Assert.Empty(GameMaster.players);

        opponent.SetCustomProperties(new Hashtable { { PlayerProperties.IsArenaLoaded, true }, { PlayerProperties.LobbyAnimationFinished, true } });
        Assert.True(EngineHost.RunUntil(() => Singleton<UiManager>.Instance.currentScreen == UiManager.Screens.Game, 60 * 3));
        // Once the opponent's flags arrive, both players are created.
        Assert.Equal(2, GameMaster.players.Count);
    }

    // (c)
    [Fact]
    public void OpponentRematchCantRematchAndDisconnect_ReachTheAftermatchLobby() {
        PhotonPlayer opponent = PlayOnline();
        // Finds the Player object that belongs to the opponent through its Photon ID.
        Player rival = GameMaster.players[GameMaster.GetPlayerIndex(opponent.ID)];
        // The opponent's HealthMax is 90, so 1000 collision damage ends the match and leads back
        // to the lobby.
        rival.AddDamage(1000f, Player.DamageType.Collision);
        Assert.True(EngineHost.RunUntil(() => Singleton<UiManager>.Instance.currentScreen == UiManager.Screens.Lobby, 60 * 6));
        Text bubbleText = Lobby<Text>("bubbleText");
        GameObject bubble = Lobby<GameObject>("bubble");

        // No frames run between setting a property and the assertions, so the lobby must update
        // within the property-change handling itself.
        opponent.SetCustomProperties(new Hashtable { { PlayerProperties.WantRematch, true } });
        Assert.True(bubble.activeSelf);
        Assert.Equal("Play Again?", bubbleText.text);

        // With CantRematch set, the bubble switches text and the rematch button is hidden.
        opponent.SetCustomProperties(new Hashtable { { PlayerProperties.CantRematch, true } });
        Assert.Equal("Sorry Can't Play Now", bubbleText.text);
        Assert.False(Lobby<GameObject>("rematchButtonGO").activeSelf);

        // CantRematch is still set, yet the text follows the latest change and shows the question
        // again.
        opponent.SetCustomProperties(new Hashtable { { PlayerProperties.WantRematch, true } });
        Assert.Equal("Play Again?", bubbleText.text);
        // When the opponent leaves, the game disconnects within 2 frames but stays on the Lobby
        // screen, shows the refusal text and offers cancel.
        PhotonNetwork.RemoveRemotePlayer(opponent);
        EngineHost.RunFrames(2);
        Assert.False(PhotonNetwork.connected);
        Assert.Equal(UiManager.Screens.Lobby, Singleton<UiManager>.Instance.currentScreen);
        Assert.Equal("Sorry Can't Play Now", bubbleText.text);
        Assert.True(Lobby<GameObject>("cancelButton").activeSelf);
    }

    // (d)
    [Fact]
    public void InputsAndStateCrossTheStream_MasterRewindsTheSender_ClientReplaysTheCorrection_MissingBatchCounted() {
        // Both copies are on one offline Pitch, so one PhotonStream can be passed between them by
        // hand.
        Pitch pitch = new Pitch();
        // The same hero twice, far apart: "client" is the sender's own copy, "master" the master's copy of it.
        Player client = pitch.Spawn(new Vector3(-3f, 0f, -5f));
        Player master = pitch.Spawn(new Vector3(-3f, 0f, 5f));
        PlayerNetworkInputs clientInputs = client.transform.Find("Input").GetComponent<PlayerNetworkInputs>();
        PlayerNetworkInputs masterInputs = master.transform.Find("Input").GetComponent<PlayerNetworkInputs>();
        // Only the client's inputs are marked as the sender's own, so Write on them writes a batch
        // and Read on the master's copy reads it.
        clientInputs.isMine = true;
        // Timestamp 0 and the local player as sender; both the input and the state exchanges below
        // reuse this info.
        PhotonMessageInfo info = new PhotonMessageInfo(PhotonNetwork.player, 0, clientInputs.photonView);

        // Right held for 6 frames, the batch sent while it is still held.
        Pitch.Run(10);
        client.currentMoveDirection = Player.MoveDirection.Right;
        Pitch.Run(6);
        Read(masterInputs, Write(clientInputs, info), info);
        // 90 degrees at the start plus 3.6 per held frame: 90 + 6 * 3.6 = 111.6.
        Assert.Equal(90f + 6 * 3.6f, client.physicsTransform.eulerAngles.y, 3);
        Assert.Equal(client.physicsTransform.eulerAngles.y, master.physicsTransform.eulerAngles.y, 3);
        Assert.Equal(0, PhotonController.missingPackets);

        // This batch is written and then dropped, so the next batch reaches the master out of
        // sequence and is counted as one missing packet.
        Write(clientInputs, info);
        Read(masterInputs, Write(clientInputs, info), info);
        Assert.Equal(1, PhotonController.missingPackets);

        // Right let go: the copy, still turning as last heard, heads 36 deg off when the master's
        // state of its hero reaches it three frames late.
        client.currentMoveDirection = Player.MoveDirection.None;
        // Ten frames at 3.6 degrees is where the 36 degrees in the comment above comes from.
        Pitch.Run(10);
        PlayerNetwork sender = client.GetComponent<PlayerNetwork>();
        PlayerNetwork receiver = master.GetComponent<PlayerNetwork>();
        // Marks the client's PlayerNetwork as the sender, so Write serializes its state.
        sender.isMyPlayer = true;
        object[] state = Write(sender, info);
        Pitch.Run(3);
        Assert.NotEqual(client.physicsTransform.position, master.physicsTransform.position);
        // The state was written three frames ago. Position and velocity still match within 1e-4
        // after Read, so the receiver must bring the old state up to the current frame.
        Read(receiver, state, info);
        Assert.True(Vector3.Distance(client.physicsTransform.position, master.physicsTransform.position) < 1e-4f);
        Assert.True((client.velocity - master.velocity).magnitude < 1e-4f);
    }

    private static object[] Write(IPunObservable observed, PhotonMessageInfo info) {
        // A stream in writing mode; ToArray returns the values OnPhotonSerializeView wrote, in
        // order.
        PhotonStream stream = new PhotonStream(true, null);
        observed.OnPhotonSerializeView(stream, info);
        return stream.ToArray();
    }

    private static void Read(IPunObservable observed, object[] data, PhotonMessageInfo info) {
        // A stream in reading mode over data. The object reads values in the order its Write side
        // wrote them, so data must come from the same component type.
        observed.OnPhotonSerializeView(new PhotonStream(false, data), info);
    }

    // (e)
    [Fact]
    public void ForcedDesync_MasterSynchronisesPlayers_SyncEventRestartsFrameCount() {
        // Sixty frames of a normal match do not trigger a synchronization, and the history still
        // holds the current frame.
        PlayOnline();
        NetworkStats stats = Singleton<PhotonController>.Instance.networkStats;
        EngineHost.RunFrames(60);
        Assert.Equal(0, stats.SynchronizationCount);
        Player local = GameMaster.players[GameMaster.GetLocalPlayerIndex()];
        int before = GameStateManager.frame;
        Assert.True(local.historyTable.IsExist(before));

        // The clock says five seconds more have passed since the start than the frames show.
        PhotonController.gameStartedTime -= 5.0;
        Assert.True(EngineHost.RunUntil(() => stats.SynchronizationCount > 0, 60));
        Assert.False(GameStateManager.IsRunning);
        // During synchronization the game stops and its history no longer holds the earlier frame.
        Assert.False(local.historyTable.IsExist(before));
        Assert.True(EngineHost.RunUntil(() => GameStateManager.IsRunning, 120));
        Assert.True(GameStateManager.frame < 10);

        EngineHost.RunFrames(120);
        // Exactly one synchronization: after the restart, the clock and the frame count agree
        // again.
        Assert.Equal(1, stats.SynchronizationCount);
        // The frame is counted from 0 again after the restart. For this range to hold,
        // gameStartedTime must have moved with the restart.
        int expected = (int)((PhotonNetwork.time - PhotonController.gameStartedTime) * 100);
        Assert.InRange(GameStateManager.frame, expected - 10, expected + 10);
    }

    // (f)
    [Fact]
    public void EventBuffer_OnClientThatIsNotMaster_ReplaysEventsRaisedLongAfterTheFirstFrameOnce() {
        JoinOnline();
        // A server player joins: the game hands it the master client.
        PhotonNetwork.AddRemotePlayer("Server", new Hashtable { { PlayerProperties.IsServer, true } });
        Assert.True(EngineHost.RunUntil(() => !PhotonNetwork.isMasterClient, 10));
        // 120 frames pass first, so the events are raised long after the game's first frame.
        EngineHost.RunFrames(120);

        List<string> received = new List<string>();
        // Each event is recorded as code, content and sender ID joined by colons, so both order
        // and sender are checked.
        EventBuffer.OnEventCall = (code, content, sender) => received.Add(code + ":" + content + ":" + sender);
        RaiseEventOptions toAll = new RaiseEventOptions { Receivers = ReceiverGroup.All };
        // Reliable and sent to All, the local player included; the expected sender 1 is the local
        // player's ID.
        PhotonNetwork.RaiseEvent(1, "first", true, toAll);
        PhotonNetwork.RaiseEvent(2, "second", true, toAll);
        // One step delivers both events, in the order they were raised.
        EngineHost.Step(1 / 60f);

        Assert.Equal(new[] { "1:first:1", "2:second:1" }, received);
        EngineHost.RunFrames(10);
        // Ten more frames add nothing, so no buffered event is replayed a second time.
        Assert.Equal(2, received.Count);
    }

    // (g)
    [Fact]
    public void NetworkStats_SamplesPingWhileGameRuns_AverageAndHighest() {
        JoinOnline();
        NetworkStats stats = Singleton<PhotonController>.Instance.networkStats;
        // The peer's simulated lag is added in each direction, so 40 + 40 gives a round trip near
        // 80 ms.
        NetworkSimulationSet lag = PhotonNetwork.networkingPeer.NetworkSimulationSettings;
        PhotonNetwork.networkingPeer.IsSimulationEnabled = true;
        lag.IncomingLag = 40;
        lag.OutgoingLag = 40;
        EngineHost.RunFrames(60);
        // While the game is not running, ping is not sampled.
        Assert.False(stats.IsAnyData());

        GameStateManager.IsRunning = true;
        EngineHost.RunFrames(60);
        // 60 + 60 gives about 120 ms, the highest value the final check expects.
        lag.IncomingLag = 60;
        lag.OutgoingLag = 60;
        EngineHost.RunFrames(60);
        // The 500 ms incoming lag starts after the game stops; if it were sampled, the highest
        // ping would exceed 120.
        GameStateManager.IsRunning = false;
        lag.IncomingLag = 500;
        EngineHost.RunFrames(60);

        Assert.Equal(120, stats.GetHighestPing());
        // Samples near 80 and near 120 in equal time average to about 100.
        Assert.InRange(stats.GetAveragePing(), 90, 110);
    }
}
