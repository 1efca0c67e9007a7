using System;

/// <summary>
/// One hero's saved progress. A struct, because GameSettings.LoadAll fills the entries of a new
/// array without allocating them. HeroPreferences.Save/Load copy it to and from HeroSettings.
/// </summary>
[Serializable]
public struct SL_Hero {
    public bool isBought;
    public bool[] upgradesHealth;
    public bool[] upgradesStamina;
    public bool[] upgradesAttack;
    public bool[] upgradesDamage;
    public int stamina;
    /// <summary>
    /// UTC time at which the next stamina point comes back.
    /// </summary>
    public DateTime staminaRefillTime;
}
