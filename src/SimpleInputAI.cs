using UnityEngine;

/// <summary>
/// Autopilot for the local player (the debug panel's "simple AI" button). While isRunning it
/// steers the local player toward the nearest opponent every fixed step of a running match, as
/// Ai.SimplePlayer steers the offline opponent; GameMaster.UpdateInputs leaves the local
/// player's direction alone meanwhile.
/// </summary>
public class SimpleInputAI : MonoBehaviour {

    public bool isRunning;

    private void FixedUpdate() {
        if(!isRunning || !GameStateManager.IsRunning) {
            return;
        }

        int localPhotonId = GameMaster.GetLocalPlayerPhotonId();
        for(int i = 0; i < GameMaster.players.Count; i++) {
            Player player = GameMaster.players[i];
            if(player.PhotonId == localPhotonId) {
                Ai.SimplePlayer.SteerToNearest(player, GameMaster.players);
                break;
            }
        }
    }
}
