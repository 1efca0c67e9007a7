using System.Collections.Generic;

/// <summary>
/// Trims and clears every HistoryTable at once. Tables register themselves when they are created
/// and leave when their owner is destroyed, so the registry does not depend on which scene holds
/// the manager.
/// </summary>
public class HistoryTableManager : Singleton<HistoryTableManager> {

    private static readonly List<HistoryTable> tables = new List<HistoryTable>();

    public static void Register(HistoryTable table) {
        tables.Add(table);
    }

    public static void UnRegister(HistoryTable table) {
        tables.Remove(table);
    }

    public void Clear() {
        for(int i = 0; i < tables.Count; i++) {
            tables[i].Clear(int.MinValue);
        }
    }

    /// <summary>
    /// Drops, in every table, the samples older than the newest maxSamples.
    /// </summary>
    public void ClearWithMaxSamples(int maxSamples) {
        for(int i = 0; i < tables.Count; i++) {
            tables[i].ClearWithMaxSamples(maxSamples);
        }
    }
}
