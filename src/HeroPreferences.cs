using System;
using System.Collections.Generic;

/// <summary>
/// The heroes of the game and their progress; GameSettings saves and loads the progress through
/// Save/Load, and Update gives stamina back as the refill timers run out.
/// </summary>
public class HeroPreferences : Singleton<HeroPreferences> {

    /// <summary>
    /// The character model a hero plays with.
    /// </summary>
    public enum ModelType {
        Knight,
        Viking,
        Ninja
    }

    public List<HeroSettings> heroSettings;

    public int HeroCount {
        get {
            return heroSettings.Count;
        }
    }

    /// <summary>
    /// One stamina comes back each time a hero's refill time passes; the next refill is counted
    /// from the previous one, so time spent away from the game counts too. At the cap the timer
    /// stops (UseStamina starts it again).
    /// </summary>
    private void Update() {
        bool refilled = false;
        DateTime now = DateTime.UtcNow;
        foreach(HeroSettings hero in heroSettings) {
            while(hero.stamina < hero.GetUpgradeMaxStaminaValue() && hero.staminaRefillTime <= now) {
                hero.stamina++;
                hero.staminaRefillTime = hero.staminaRefillTime.AddMinutes(hero.STAMINA_REFILL_TIME);
                refilled = true;
            }
        }

        if(refilled) {
            Singleton<GameSettings>.Instance.SaveAll();
        }
    }

    /// <summary>
    /// Copies every hero's progress into saveData.heroes.
    /// </summary>
    public void Save() {
        SL_Hero[] heroes = Singleton<GameSettings>.Instance.saveData.heroes;
        for(int i = 0; i < heroes.Length && i < heroSettings.Count; i++) {
            HeroSettings hero = heroSettings[i];
            heroes[i].isBought = hero.isBought;
            heroes[i].upgradesHealth = GetFlags(hero.upgradesHealth);
            heroes[i].upgradesStamina = GetFlags(hero.upgradesStamina);
            heroes[i].upgradesAttack = GetFlags(hero.upgradesAttack);
            heroes[i].upgradesDamage = GetFlags(hero.upgradesDamage);
            heroes[i].stamina = hero.stamina;
            heroes[i].staminaRefillTime = hero.staminaRefillTime;
        }
    }

    /// <summary>
    /// Copies saveData.heroes back into the heroes.
    /// </summary>
    public void Load() {
        SL_Hero[] heroes = Singleton<GameSettings>.Instance.saveData.heroes;
        for(int i = 0; i < heroes.Length && i < heroSettings.Count; i++) {
            HeroSettings hero = heroSettings[i];
            hero.isBought = heroes[i].isBought;
            SetFlags(hero.upgradesHealth, heroes[i].upgradesHealth);
            SetFlags(hero.upgradesStamina, heroes[i].upgradesStamina);
            SetFlags(hero.upgradesAttack, heroes[i].upgradesAttack);
            SetFlags(hero.upgradesDamage, heroes[i].upgradesDamage);
            hero.stamina = heroes[i].stamina;
            hero.staminaRefillTime = heroes[i].staminaRefillTime;
        }
    }

    private static bool[] GetFlags(List<HeroUpgrades> upgrades) {
        bool[] flags = new bool[upgrades.Count];
        for(int i = 0; i < flags.Length; i++) {
            flags[i] = upgrades[i].Bought;
        }
        return flags;
    }

    private static void SetFlags(List<HeroUpgrades> upgrades, bool[] flags) {
        for(int i = 0; i < upgrades.Count && i < flags.Length; i++) {
            upgrades[i].Bought = flags[i];
        }
    }
}
