/// <summary>
/// How the player's name came about: generated for a new profile or chosen by the player.
/// </summary>
public enum PlayerNameType {
    Generated,
    Custom
}
