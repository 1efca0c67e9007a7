// Stand-in for Photon PUN classic (rooms, lobbies and their options): plain in-process types;
// nothing leaves the machine.
using ExitGames.Client.Photon;

/// <summary>What the server tells about a room.</summary>
public class RoomInfo
{
    public string Name { get; protected set; }
    public int MaxPlayers { get; protected set; }
    public bool IsOpen { get; protected set; }
    public bool IsVisible { get; protected set; }
    public Hashtable CustomProperties { get; protected set; }

    public virtual int PlayerCount {
        get { return 0; }
    }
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
        IsOpen = options.IsOpen;
        IsVisible = options.IsVisible;
        CustomProperties = options.CustomRoomProperties == null ? new Hashtable() : new Hashtable(options.CustomRoomProperties);
        PropertiesListedInLobby = options.CustomRoomPropertiesForLobby ?? new string[0];
        ExpectedUsers = expectedUsers;
    }

    public override int PlayerCount {
        get { return PhotonNetwork.playerList.Length; }
    }

    public void ClearExpectedUsers()
    {
        ExpectedUsers = new string[0];
    }

    public override string ToString()
    {
        return string.Format("Room: '{0}' {1},{2} {3}/{4} players.", Name, IsVisible ? "visible" : "hidden", IsOpen ? "open" : "closed", PlayerCount, MaxPlayers);
    }
}

public class RoomOptions
{
    public byte MaxPlayers;
    public bool IsOpen = true;
    public bool IsVisible = true;
    public int EmptyRoomTtl;
    public Hashtable CustomRoomProperties;
    public string[] CustomRoomPropertiesForLobby = new string[0];
}

public class TypedLobby
{
    public string Name = string.Empty;

    public static readonly TypedLobby Default = new TypedLobby();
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
