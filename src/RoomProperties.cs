/// <summary>
/// Holds the string keys for the room's bet and game version.
/// </summary>
public static class RoomProperties
{
    public static string Bet = "bet";
    public static string GameVersion = "gameVersion";
}
