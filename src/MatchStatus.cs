/// <summary>
/// What the center image announces during a match (UiScreenGame.ShowText).
/// </summary>
public enum MatchStatus {
    victory,
    defeat,
    suddenDeath
}
