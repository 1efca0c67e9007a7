using UnityEngine;

/// <summary>
/// Rank from the player's experience.
/// </summary>
public class RankPreferences : Singleton<RankPreferences> {

    /// <summary>
    /// Rank r starts at expForRank[r - 1] (ascending; the first entry is normally 0).
    /// </summary>
    [SerializeField] private int[] expForRank = { 0 };

    public int CurrentRank() {
        int exp = Singleton<GameSettings>.Instance.saveData.player.exp;
        int rank = 0;
        for(int i = 0; i < expForRank.Length; i++) {
            if(exp >= expForRank[i]) {
                rank = i + 1;
            }
        }
        return rank;
    }
}
