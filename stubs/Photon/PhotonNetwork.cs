// Stand-in for Photon PUN classic (PhotonNetwork) and for the Photon cloud server it talks to:
// nothing leaves the machine. Offline mode works as in PUN; online, the server's answers are made
// here, as an empty server would give them (a room holds this client and the remote players that a
// test announces), and are handed over on the following frames by PhotonHandler.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ExitGames.Client.Photon;
using UnityEngine;

public static class PhotonNetwork
{
    public const int MAX_VIEW_IDS = 1000;

    /// <summary>The stand-in's cloud master server: it answers in this process.</summary>
    private const string CloudMasterAddress = "127.0.0.1:5055";

    private enum Stage { Disconnected, Connecting, OnMaster, Joining, InRoom, Disconnecting }

    public delegate void EventCallback(byte eventCode, object content, int senderId);

    /// <summary>Receives the events (RaiseEvent) that reach this client.</summary>
    public static EventCallback OnEventCall;

    public static readonly ServerSettings PhotonServerSettings = new ServerSettings();
    public static readonly NetworkingPeer networkingPeer = new NetworkingPeer();

    /// <summary>When set (CacheSendMonoMessageTargets), only these GameObjects get PUN's messages.</summary>
    public static HashSet<GameObject> SendMonoMessageTargets;
    public static Type SendMonoMessageTargetType = typeof(MonoBehaviour);

    public static bool autoJoinLobby = true;
    public static int sendRate = 20;
    public static int sendRateOnSerialize = 10;

    /// <summary>The address of the server this client last connected to.</summary>
    public static string ServerAddress { get; private set; } = string.Empty;

    private static bool isOfflineMode;
    private static Stage stage = Stage.Disconnected;
    private static Room currentRoom;
    private static readonly PhotonPlayer localPlayer = new PhotonPlayer(true, -1, string.Empty);
    private static readonly List<PhotonPlayer> actors = new List<PhotonPlayer> { localPlayer };
    private static int nextActorNumber;
    private static int lastUsedViewSubId;
    internal static int masterClientId;

    public static bool offlineMode {
        get { return isOfflineMode; }
        set {
            if (value == isOfflineMode) return;
            if (value && connected) {
                Debug.LogError("Can't start OFFLINE mode while connected!");
                return;
            }
            if (stage != Stage.Disconnected) {
                // Still connecting or disconnecting: the connection is dropped at once.
                stage = Stage.Disconnected;
                LeftRoomCleanup();
                SendMonoMessage("OnDisconnectedFromPhoton");
            }
            isOfflineMode = value;
            LeftRoomCleanup();
            if (isOfflineMode) SendMonoMessage("OnConnectedToMaster");
        }
    }

    public static bool connected {
        get {
            return isOfflineMode || stage == Stage.OnMaster || stage == Stage.Joining || stage == Stage.InRoom;
        }
    }

    public static Room room {
        get { return currentRoom; }
    }

    public static bool inRoom {
        get { return isOfflineMode ? currentRoom != null : stage == Stage.InRoom; }
    }

    public static PhotonPlayer player {
        get { return localPlayer; }
    }

    /// <summary>The players in the room, this one included, by ID (this one alone outside a room).</summary>
    public static PhotonPlayer[] playerList {
        get { return actors.OrderBy(p => p.ID).ToArray(); }
    }

    public static bool isMasterClient {
        get { return isOfflineMode || masterClientId == localPlayer.ID; }
    }

    /// <summary>Server time in seconds. It follows the engine's clock, so runs are repeatable.</summary>
    public static double time {
        get { return Time.time; }
    }

    private static int ServerTimestamp {
        get { return (int) (time * 1000); }
    }

    /// <summary>
    /// Round trip time in milliseconds: 0 offline or disconnected; the simulated lag (incoming +
    /// outgoing) when the network simulation is enabled; else the engine time the server's last
    /// answer waited for its handover.
    /// </summary>
    public static int GetPing()
    {
        if (isOfflineMode || !connected) return 0;
        NetworkSimulationSet simulation = networkingPeer.NetworkSimulationSettings;
        if (simulation.IsSimulationEnabled) return simulation.IncomingLag + simulation.OutgoingLag;
        return PhotonHandler.AnswerDelay;
    }

    /// <summary>A new view id owned by this player (player ID * 1000 + a running number).</summary>
    public static int AllocateViewID()
    {
        if (lastUsedViewSubId + 1 >= MAX_VIEW_IDS) {
            throw new Exception("AllocateViewID() failed. User " + localPlayer.ID + " is out of subIds, as all viewIDs are used.");
        }
        lastUsedViewSubId++;
        return localPlayer.ID * MAX_VIEW_IDS + lastUsedViewSubId;
    }

    public static void CacheSendMonoMessageTargets(Type type)
    {
        if (type == null) type = SendMonoMessageTargetType;
        SendMonoMessageTargets = FindGameObjectsWithComponent(type);
    }

    public static HashSet<GameObject> FindGameObjectsWithComponent(Type type)
    {
        HashSet<GameObject> objects = new HashSet<GameObject>();
        foreach (MonoBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>()) {
            if (type.IsInstanceOfType(behaviour)) objects.Add(behaviour.gameObject);
        }
        return objects;
    }

    #region Connection and matchmaking

    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (PhotonServerSettings.HostType == ServerSettings.HostingOption.OfflineMode) {
            offlineMode = true;
            return true;
        }
        if (PhotonServerSettings.HostType == ServerSettings.HostingOption.SelfHosted) {
            return Connect(PhotonServerSettings.ServerAddress + ":" + PhotonServerSettings.ServerPort);
        }
        return Connect(CloudMasterAddress);
    }

    public static bool ConnectToMaster(string masterServerAddress, int port, string appID, string gameVersion)
    {
        return Connect(masterServerAddress + ":" + port);
    }

    public static bool ConnectToBestCloudServer(string gameVersion)
    {
        return Connect(CloudMasterAddress);
    }

    private static bool Connect(string address)
    {
        if (stage != Stage.Disconnected) {
            Debug.LogWarning("Connect failed. Can only connect while in state 'Disconnected'. Current state: " + stage);
            return false;
        }
        if (isOfflineMode) {
            offlineMode = false;
            Debug.LogWarning("Connecting disabled the offline mode. No longer offline.");
        }
        ServerAddress = address;
        stage = Stage.Connecting;
        Answer(Stage.Connecting, () => {
            SendMonoMessage("OnConnectedToPhoton");
            Answer(Stage.Connecting, ArriveOnMaster);
        });
        return true;
    }

    private static void ArriveOnMaster()
    {
        stage = Stage.OnMaster;
        if (autoJoinLobby) JoinLobby();
        else SendMonoMessage("OnConnectedToMaster");
    }

    public static bool JoinLobby()
    {
        if (isOfflineMode || stage != Stage.OnMaster) return false;
        // Answered also when the client has meanwhile asked to join a room.
        Answer(new[] { Stage.OnMaster, Stage.Joining }, () => SendMonoMessage("OnJoinedLobby"));
        return true;
    }

    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
    {
        if (isOfflineMode) return EnterOfflineRoom("offline room", null, true, "JoinRandomRoom");
        if (!ReadyOnMaster("JoinRandomRoom")) return false;
        stage = Stage.Joining;
        Answer(Stage.Joining, () => {
            // The stand-in's server holds no room but the one this client is in, so none matches.
            Debug.Log("JoinRandomRoom: no open room matches " + expectedCustomRoomProperties + " (max players " + expectedMaxPlayers + ")");
            stage = Stage.OnMaster;
            SendMonoMessage("OnPhotonRandomJoinFailed", (short) 32760, "No match found");
        });
        return true;
    }

    public static bool JoinRoom(string roomName)
    {
        if (isOfflineMode) return EnterOfflineRoom(roomName, null, true, "JoinRoom");
        if (string.IsNullOrEmpty(roomName)) {
            Debug.LogError("JoinRoom failed. A roomname is required. If you don't know one, how will you join?");
            return false;
        }
        if (!ReadyOnMaster("JoinRoom")) return false;
        stage = Stage.Joining;
        Answer(Stage.Joining, () => {
            stage = Stage.OnMaster;
            SendMonoMessage("OnPhotonJoinRoomFailed", (short) 32758, "Game does not exist");
        });
        return true;
    }

    public static bool CreateRoom(string roomName)
    {
        return CreateRoom(roomName, null, null, null);
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        return CreateRoom(roomName, roomOptions, typedLobby, null);
    }

    /// <summary>Creates and joins a room; a null name gets one from the server.</summary>
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby, string[] expectedUsers)
    {
        if (isOfflineMode) return EnterOfflineRoom(roomName, roomOptions, true, "CreateRoom");
        if (!ReadyOnMaster("CreateRoom")) return false;
        stage = Stage.Joining;
        string name = string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName;
        Answer(Stage.Joining, () => {
            EnterRoom(new Room(name, roomOptions, expectedUsers));
            stage = Stage.InRoom;
            SendMonoMessage("OnCreatedRoom");
            SendMonoMessage("OnJoinedRoom");
        });
        return true;
    }

    public static void Disconnect()
    {
        if (isOfflineMode) {
            offlineMode = false;
            SendMonoMessage("OnDisconnectedFromPhoton");
            return;
        }
        if (stage == Stage.Disconnected || stage == Stage.Disconnecting) {
            Debug.LogWarning("Can't execute Disconnect() while not connected. Nothing changed. State: " + stage);
            return;
        }
        stage = Stage.Disconnecting;
        Answer(Stage.Disconnecting, () => {
            LeftRoomCleanup();
            stage = Stage.Disconnected;
            SendMonoMessage("OnDisconnectedFromPhoton");
        });
    }

    private static bool ReadyOnMaster(string operation)
    {
        if (stage == Stage.OnMaster) return true;
        Debug.LogError(operation + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster.");
        return false;
    }

    private static bool EnterOfflineRoom(string roomName, RoomOptions roomOptions, bool createdRoom, string operation)
    {
        if (currentRoom != null) {
            Debug.LogError(operation + " failed. In offline mode you still have to leave a room to enter another.");
            return false;
        }
        EnterRoom(new Room(roomName, roomOptions, null));
        if (createdRoom) SendMonoMessage("OnCreatedRoom");
        SendMonoMessage("OnJoinedRoom");
        return true;
    }

    /// <summary>This client alone in a new room: actor 1, master client.</summary>
    private static void EnterRoom(Room newRoom)
    {
        currentRoom = newRoom;
        actors.Clear();
        actors.Add(localPlayer);
        localPlayer.ChangeLocalID(1);
        nextActorNumber = 2;
        masterClientId = 1;
        lastUsedViewSubId = 0;
    }

    private static void LeftRoomCleanup()
    {
        currentRoom = null;
        actors.Clear();
        actors.Add(localPlayer);
        localPlayer.ChangeLocalID(-1);
        masterClientId = 0;
        lastUsedViewSubId = 0;
    }

    /// <summary>Asks the server to make another player of the room the master client (OnMasterClientSwitched).</summary>
    public static bool SetMasterClient(PhotonPlayer masterClientPlayer)
    {
        if (!inRoom || isOfflineMode || !actors.Contains(masterClientPlayer)) {
            Debug.Log("Can not SetMasterClient(). Not in room or in offlineMode.");
            return false;
        }
        Answer(Stage.InRoom, () => {
            if (!actors.Contains(masterClientPlayer)) return;
            masterClientId = masterClientPlayer.ID;
            SendMonoMessage("OnMasterClientSwitched", masterClientPlayer);
        });
        return true;
    }

    /// <summary>
    /// Merges into this player's properties (a null value removes the key, a null table removes
    /// all). In a room this raises OnPhotonPlayerPropertiesChanged; outside one it only caches.
    /// </summary>
    public static void SetPlayerCustomProperties(Hashtable customProperties)
    {
        if (customProperties == null) {
            customProperties = new Hashtable();
            foreach (object key in localPlayer.CustomProperties.Keys) customProperties[key] = null;
        }
        if (currentRoom != null) localPlayer.SetCustomProperties(customProperties);
        else localPlayer.InternalCacheProperties(customProperties);
    }

    #endregion

    #region Test-only: the other clients, as the server announces them

    /// <summary>
    /// Test-only (not PUN): a remote player (next free actor ID) joins the room this client is in
    /// online, as the server announces it: OnPhotonPlayerConnected(player), then
    /// OnPhotonPlayerPropertiesChanged with its properties. The player has no client of its own:
    /// its state changes are played through its SetCustomProperties.
    /// </summary>
    public static PhotonPlayer AddRemotePlayer(string nickName, Hashtable customProperties)
    {
        if (isOfflineMode || stage != Stage.InRoom) throw new InvalidOperationException("AddRemotePlayer needs an online room that this client has joined.");
        if (currentRoom.MaxPlayers > 0 && actors.Count >= currentRoom.MaxPlayers) throw new InvalidOperationException("The room is full.");
        PhotonPlayer remote = new PhotonPlayer(false, nextActorNumber++, nickName);
        Hashtable announced = remote.InternalCacheProperties(customProperties ?? new Hashtable());
        actors.Add(remote);
        SendMonoMessage("OnPhotonPlayerConnected", remote);
        SendMonoMessage("OnPhotonPlayerPropertiesChanged", remote, announced);
        return remote;
    }

    /// <summary>
    /// Test-only (not PUN): a remote player leaves the room, as the server announces it: a new
    /// master client (the lowest ID) if it was master (OnMasterClientSwitched), then
    /// OnPhotonPlayerDisconnected(player).
    /// </summary>
    public static void RemoveRemotePlayer(PhotonPlayer remote)
    {
        if (remote == null || remote.IsLocal || !actors.Remove(remote)) throw new InvalidOperationException("Not a remote player of this room.");
        if (masterClientId == remote.ID) {
            PhotonPlayer newMaster = playerList[0];
            masterClientId = newMaster.ID;
            SendMonoMessage("OnMasterClientSwitched", newMaster);
        }
        SendMonoMessage("OnPhotonPlayerDisconnected", remote);
    }

    #endregion

    #region RPCs and events

    internal static void RPC(PhotonView view, string methodName, PhotonTargets target, object[] parameters)
    {
        if (!connected) {
            Debug.LogError("Cannot send messages when not connected. Either connect to Photon OR use offline mode!");
            return;
        }
        if (currentRoom == null) Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
        if (view.viewID < 1) Debug.LogError("Illegal view ID:" + view.viewID + " method: " + methodName + " GO:" + view.gameObject.name);
        parameters = parameters ?? new object[0];
        PhotonMessageInfo info = new PhotonMessageInfo(localPlayer, ServerTimestamp, view);
        switch (target) {
            case PhotonTargets.All:
            case PhotonTargets.AllBuffered:
                ExecuteRpc(view, methodName, parameters, info);
                break;
            case PhotonTargets.MasterClient:
                if (isMasterClient) ExecuteRpc(view, methodName, parameters, info);
                break;
            case PhotonTargets.AllViaServer:
            case PhotonTargets.AllBufferedViaServer:
                if (isOfflineMode) ExecuteRpc(view, methodName, parameters, info);
                else Answer(Stage.InRoom, () => ExecuteRpc(view, methodName, parameters, info));
                break;
        }
    }

    /// <summary>Calls the [PunRPC] methods of that name on the view's components, as PUN matches them.</summary>
    private static void ExecuteRpc(PhotonView view, string methodName, object[] parameters, PhotonMessageInfo info)
    {
        if (view == null) return;
        int found = 0, receivers = 0;
        foreach (MonoBehaviour behaviour in view.GetComponents<MonoBehaviour>()) {
            if (behaviour == null) continue;
            foreach (MethodInfo method in behaviour.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)) {
                if (method.Name != methodName || !method.IsDefined(typeof(PunRPC), true)) continue;
                found++;
                ParameterInfo[] methodParameters = method.GetParameters();
                object[] arguments = null;
                if (methodParameters.Length == parameters.Length) {
                    if (TypesMatch(methodParameters, parameters)) arguments = parameters;
                } else if (methodParameters.Length == parameters.Length + 1) {
                    if (methodParameters[parameters.Length].ParameterType == typeof(PhotonMessageInfo) && TypesMatch(methodParameters, parameters)) {
                        arguments = parameters.Concat(new object[] { info }).ToArray();
                    }
                }
                if (arguments == null) continue;
                receivers++;
                method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, ConvertEnums(methodParameters, arguments), null);
            }
        }
        if (receivers == 1) return;
        string args = string.Join(", ", parameters.Select(p => p == null ? "null" : p.GetType().Name));
        if (found == 0) {
            Debug.LogError("PhotonView with ID " + view.viewID + " has no method \"" + methodName + "\" marked with the [PunRPC](C#) or @PunRPC(JS) property! Args: " + args);
        } else if (receivers == 0) {
            Debug.LogError("PhotonView with ID " + view.viewID + " has no method \"" + methodName + "\" that takes " + parameters.Length + " argument(s): " + args);
        } else {
            Debug.LogError("PhotonView with ID " + view.viewID + " has " + receivers + " methods \"" + methodName + "\" that takes " + parameters.Length + " argument(s): " + args + ". Should be just one?");
        }
    }

    /// <summary>As PUN: each argument fits its parameter, an enum parameter also taking its underlying type.</summary>
    private static bool TypesMatch(ParameterInfo[] methodParameters, object[] parameters)
    {
        for (int i = 0; i < parameters.Length; i++) {
            if (parameters[i] == null) continue;
            Type type = methodParameters[i].ParameterType;
            Type argumentType = parameters[i].GetType();
            if (!type.IsAssignableFrom(argumentType) && !(type.IsEnum && Enum.GetUnderlyingType(type).IsAssignableFrom(argumentType))) return false;
        }
        return true;
    }

    private static object[] ConvertEnums(ParameterInfo[] methodParameters, object[] arguments)
    {
        object[] converted = (object[]) arguments.Clone();
        for (int i = 0; i < converted.Length; i++) {
            Type type = methodParameters[i].ParameterType;
            if (type.IsEnum && converted[i] != null && !type.IsInstanceOfType(converted[i])) converted[i] = Enum.ToObject(type, converted[i]);
        }
        return converted;
    }

    /// <summary>
    /// Sends an event to the room. Events reach OnEventCall of this client through the server
    /// when the receivers include it (ReceiverGroup.All, MasterClient while master, or its ID among
    /// TargetActors); the default receivers are the others. Offline nothing is sent, as in PUN.
    /// </summary>
    public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
    {
        if (!inRoom || eventCode >= 200) {
            Debug.LogWarning("RaiseEvent() failed. Your event is not being sent! Check if your are in a Room and the eventCode must be less than 200 (0..199).");
            return false;
        }
        if (isOfflineMode) return false;
        options = options ?? RaiseEventOptions.Default;
        int senderId = localPlayer.ID;
        bool toThisClient = options.TargetActors != null
            ? options.TargetActors.Contains(senderId)
            : options.Receivers == ReceiverGroup.All || options.Receivers == ReceiverGroup.MasterClient && isMasterClient;
        if (toThisClient) {
            Answer(Stage.InRoom, () => {
                if (OnEventCall != null) OnEventCall(eventCode, eventContent, senderId);
            });
        }
        return true;
    }

    internal static void RequestOwnership()
    {
        if (isOfflineMode || !inRoom) return;
        Answer(Stage.InRoom, () => Debug.LogWarning("Ownership mode == fixed. Ignoring request."));
    }

    #endregion

    #region Messages

    /// <summary>
    /// Calls the method of that name (private ones too) on every MonoBehaviour of the target
    /// GameObjects, as Unity's SendMessage does for PUN: with the single parameter, or the
    /// parameters as one object[], or with none when the method declares none.
    /// </summary>
    internal static void SendMonoMessage(string methodName, params object[] parameters)
    {
        IEnumerable<GameObject> targets = SendMonoMessageTargets ?? FindGameObjectsWithComponent(SendMonoMessageTargetType);
        object callParameter = parameters != null && parameters.Length == 1 ? parameters[0] : parameters;
        foreach (GameObject target in targets.ToList()) {
            if (target == null || !target.activeInHierarchy) continue;
            foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>()) {
                if (behaviour == null) continue;
                MethodInfo method = FindMessageMethod(behaviour.GetType(), methodName, callParameter);
                if (method == null) continue;
                try {
                    object[] arguments = method.GetParameters().Length == 0 ? null : new object[] { callParameter };
                    method.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, arguments, null);
                } catch (Exception exception) {
                    Debug.LogException(exception);
                }
            }
        }
    }

    private static MethodInfo FindMessageMethod(Type type, string methodName, object parameter)
    {
        MethodInfo withoutParameter = null;
        for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType) {
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)) {
                if (method.Name != methodName) continue;
                ParameterInfo[] methodParameters = method.GetParameters();
                if (methodParameters.Length == 0 && withoutParameter == null) withoutParameter = method;
                if (methodParameters.Length == 1 && (parameter == null ? !methodParameters[0].ParameterType.IsValueType : methodParameters[0].ParameterType.IsInstanceOfType(parameter))) return method;
            }
        }
        return withoutParameter;
    }

    /// <summary>The server's answer, handed over on a following frame if the client is still where it asked.</summary>
    private static void Answer(Stage expected, Action answer)
    {
        Answer(new[] { expected }, answer);
    }

    private static void Answer(Stage[] expected, Action answer)
    {
        PhotonHandler.Enqueue(() => {
            if (expected.Contains(stage)) answer();
        });
    }

    #endregion
}

/// <summary>
/// PUN's PhotonHandler: a GameObject kept across scene loads whose Update hands the server's
/// answers to the game, one round per frame (answers queued meanwhile wait for the next frame). It
/// is made again when it was destroyed; answers still queued in a destroyed one are lost.
/// </summary>
public class PhotonHandler : MonoBehaviour
{
    private static PhotonHandler instance;
    private readonly Queue<KeyValuePair<int, Action>> answers = new Queue<KeyValuePair<int, Action>>();

    /// <summary>Milliseconds of the engine clock the last answer waited: the frames since it was asked.</summary>
    internal static int AnswerDelay;

    internal static void Enqueue(Action answer)
    {
        if (instance == null) {
            GameObject handlerObject = new GameObject("PhotonMono");
            DontDestroyOnLoad(handlerObject);
            instance = handlerObject.AddComponent<PhotonHandler>();
        }
        instance.answers.Enqueue(new KeyValuePair<int, Action>(Time.frameCount, answer));
    }

    private void Update()
    {
        for (int count = answers.Count; count > 0; count--) {
            KeyValuePair<int, Action> asked = answers.Dequeue();
            AnswerDelay = Mathf.RoundToInt((Time.frameCount - asked.Key) * Time.deltaTime * 1000f);
            asked.Value();
        }
    }
}

public class NetworkingPeer
{
    public readonly NetworkSimulationSet NetworkSimulationSettings = new NetworkSimulationSet();

    public bool IsSimulationEnabled {
        get { return NetworkSimulationSettings.IsSimulationEnabled; }
        set { NetworkSimulationSettings.IsSimulationEnabled = value; }
    }
}

/// <summary>The lag and loss to simulate. The stand-in shows the lag in GetPing; nothing is lost.</summary>
public class NetworkSimulationSet
{
    public bool IsSimulationEnabled;
    public int IncomingLag = 100;
    public int OutgoingLag = 100;
    public int IncomingLossPercentage = 1;
    public int OutgoingLossPercentage = 1;
}

/// <summary>PUN's PhotonServerSettings asset.</summary>
public class ServerSettings
{
    public enum HostingOption { PhotonCloud, SelfHosted, OfflineMode }

    public HostingOption HostType = HostingOption.PhotonCloud;
    public string ServerAddress = "127.0.0.1";
    public int ServerPort = 5055;
    public string AppID = string.Empty;
}
