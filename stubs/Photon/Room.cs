// Stand-in for Photon PUN classic (rooms, lobbies and their options): plain in-process types;
// nothing leaves the machine.
using ExitGames.Client.Photon;

/// <summary>What the server tells about a room.</summary>
public class RoomInfo
{
    public string Name { get; protected set; }
    public int MaxPlayers { get; protected set; }
    public Hashtable CustomProperties { get; protected set; }
}

/// <summary>The room this client is in (PhotonNetwork.room).</summary>
public class Room : RoomInfo
{
    public string[] ExpectedUsers { get; private set; }
    public string[] PropertiesListedInLobby { get; private set; }

    internal Room(string roomName, RoomOptions options, string[] expectedUsers)
    {
        options = options ?? new RoomOptions();
        Name = roomName;
        MaxPlayers = options.MaxPlayers;
        CustomProperties = options.CustomRoomProperties == null ? new Hashtable() : new Hashtable(options.CustomRoomProperties);
        PropertiesListedInLobby = options.CustomRoomPropertiesForLobby ?? new string[0];
        ExpectedUsers = expectedUsers;
    }

    public void ClearExpectedUsers()
    {
        ExpectedUsers = new string[0];
    }
}

public class RoomOptions
{
    public byte MaxPlayers;
    public int EmptyRoomTtl;
    public Hashtable CustomRoomProperties;
    public string[] CustomRoomPropertiesForLobby = new string[0];
}

public class TypedLobby
{
}

public enum ReceiverGroup
{
    Others = 0,
    All = 1,
    MasterClient = 2
}

public class RaiseEventOptions
{
    public static readonly RaiseEventOptions Default = new RaiseEventOptions();

    public ReceiverGroup Receivers;
    public int[] TargetActors;
}
