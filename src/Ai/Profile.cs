namespace Ai {

    /// <summary>
    /// An offline opponent: what the lobby shows of it and the hero stats its player is created
    /// with.
    /// </summary>
    public class Profile {

        public string NickName { get; set; }
        public int HeroId { get; set; }
        public int BlazonId { get; set; }
        public int Rank { get; set; }

        /// <summary>
        /// Whether this opponent plays again after a match; if not, the afterscreen says it can't.
        /// </summary>
        public bool IsRematchAllowed { get; set; }

        public HeroPreferences.ModelType CharacterModelType { get; set; }
        public int HealthMax { get; set; }
        public float GameDamage { get; set; }
        public int CharacterPowerUpUpgrade { get; set; }
        public CharacterPowerUps.Type CharacterPowerUpType { get; set; }
    }
}
