/*
 * Turns game events into one log line each, as the event name followed by space-separated
 * key=value pairs, all written through a single private Log method.
 */
using UnityEngine;

/// <summary>
/// Game events for analytics. No analytics service is available, so every event goes to the log.
/// </summary>
public class Analytics {

    public static readonly Analytics Instance = new Analytics();

    public void LogStartMatch(string hero, bool isRematch, int bet) {
        Log("StartMatch", "hero=" + hero + " rematch=" + isRematch + " bet=" + bet);
    }

    public void LogEndMatch(string hero, bool won, int avgPing, int highestPing, int syncCount, int regionIndex, int gameTimeSec, int arenaId) {
        Log("EndMatch", "hero=" + hero + " won=" + won + " avgPing=" + avgPing + " highestPing=" + highestPing
            + " syncCount=" + syncCount + " region=" + regionIndex + " gameTime=" + gameTimeSec + " arena=" + arenaId);
    }

    public void LogCloseEvent() {
        // Close has no parameters, so its line ends in the space after the event name.
        Log("Close", "");
    }

    public void LogUpgradeEvent(string hero, string upgrade) {
        Log("Upgrade", "hero=" + hero + " upgrade=" + upgrade);
    }

    public void LogAddStamina(int amount) {
        Log("AddStamina", "amount=" + amount);
    }

    public void LogPurchaseEvent(string hero) {
        Log("Purchase", "hero=" + hero);
    }

    /// <summary>
    /// Every line reads "Analytics", then the event name, then the parameters, for example
    /// "Analytics AddStamina amount=1".
    /// </summary>
    private void Log(string eventName, string parameters) {
        Debug.Log("Analytics " + eventName + " " + parameters);
    }
}
