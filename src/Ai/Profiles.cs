using System.Collections.Generic;
using UnityEngine;

namespace Ai {

    /// <summary>
    /// Makes up the offline opponent. The lobby generates one per match series; the match and
    /// its rematches are played against that same one.
    /// </summary>
    public static class Profiles {

        private const float RematchChance = 0.7f;

        private static readonly string[] NickNames = {
            "Rocky", "Bumper", "Spinner", "Dizzy", "Tumble", "Whirl", "Brick", "Pebble", "Nugget", "Zigzag"
        };

        public static Profile CurrentPlayer { get; private set; }

        /// <summary>
        /// The profile the offline AI plays: the one the lobby showed.
        /// </summary>
        public static Profile SimplePlayer {
            get { return CurrentPlayer; }
        }

        /// <summary>
        /// A random opponent: any hero with a random share of its upgrades, any blazon, a rank
        /// next to the local player's.
        /// </summary>
        public static Profile GenerateSimplePlayer() {
            HeroPreferences heroes = Singleton<HeroPreferences>.Instance;
            int heroId = Random.Range(0, heroes.HeroCount);
            HeroSettings hero = heroes.heroSettings[heroId];

            CurrentPlayer = new Profile {
                NickName = NickNames[Random.Range(0, NickNames.Length)] + Random.Range(1, 100),
                HeroId = heroId,
                BlazonId = Random.Range(0, Singleton<BlazonManager>.Instance.blazons.Count),
                Rank = Mathf.Max(1, Singleton<RankPreferences>.Instance.CurrentRank() + Random.Range(-1, 2)),
                IsRematchAllowed = Random.value < RematchChance,
                CharacterModelType = hero.modelType,
                CharacterPowerUpType = hero.specialType,
                HealthMax = hero.health + RandomUpgrades(hero.upgradesHealth),
                GameDamage = (hero.damage + RandomUpgrades(hero.upgradesDamage)) / 10f,
                CharacterPowerUpUpgrade = Random.Range(0, hero.upgradesAttack.Count + 1)
            };
            return CurrentPlayer;
        }

        /// <summary>
        /// The sum of a random number of the first upgrades of a list, as if bought in order.
        /// </summary>
        private static int RandomUpgrades(List<HeroUpgrades> upgrades) {
            int count = Random.Range(0, upgrades.Count + 1);
            int value = 0;
            for(int i = 0; i < count; i++) {
                value += upgrades[i].value;
            }
            return value;
        }
    }
}
