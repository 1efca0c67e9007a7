 /// <summary>
 /// Holds the string keys that name player-level values such as hero, rank, health, bet, damage,
 /// match count, readiness and rematch flags. Each key equals its field name with a lowercase first
 /// letter. The fields are static and assignable rather than const, so every reader sees any
 /// reassignment.
 /// </summary>
 public static class PlayerProperties
{
    public static string CharacterPowerUp = "characterPowerUp";
    public static string CharacterModelType = "characterModelType";
    public static string UnlockedArena = "unlockedArena";
    public static string IsArenaLoaded = "isArenaLoaded";
    public static string Nickname = "nickname";
    public static string HeroId = "heroId";
    public static string BlazonId = "blazonId";
    public static string Rank = "rank";
    public static string HealthMax = "healthMax";
    public static string CharacterPowerUpUpgrade = "characterPowerUpUpgrade";
    public static string ReadyForGame = "readyForGame";
    public static string LobbyAnimationFinished = "lobbyAnimationFinished";
    public static string WantRematch = "wantRematch";
    public static string CantRematch = "cantRematch";
    public static string IsServer = "isServer";
    public static string Bet = "bet";
    public static string Damage = "damage";
    public static string MatchesPlayed = "matchesPlayed";
    
}
