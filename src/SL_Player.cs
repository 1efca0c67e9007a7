using System;

/// <summary>
/// The player's balances and experience in the save profile.
/// </summary>
[Serializable]
public struct SL_Player {
    public int coins;
    public int meats;
    public DateTime nextFreeCoins;
    public int exp;
}
