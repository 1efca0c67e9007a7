using System;

/// <summary>
/// The player's counters in the save profile, shown in the header's stats panel.
/// </summary>
[Serializable]
public struct SL_Stats {
    public int matchesPlayed;
    public int matchesWon;
    public int matchesLost;
    public int matchesWinStreak;
    public int matchesCurrentWinStreak;
    public int upgradesBought;
    public int heroesBought;
    public int coinsWon;
    public int usdSpent;
    public bool rewardForm;
}
