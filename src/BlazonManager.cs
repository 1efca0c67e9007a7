using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The blazons a player can wear; the profile keeps the player's one as saveData.blazonID.
/// </summary>
public class BlazonManager : Singleton<BlazonManager> {

    public List<Sprite> blazons;

    public Sprite GetPlayerBlazon() {
        return GetBlazon(Singleton<GameSettings>.Instance.saveData.blazonID);
    }

    public Sprite GetBlazon(int id) {
        return blazons[id];
    }
}
