using System.Collections.Generic;

/// <summary>
/// Named values recorded per game frame (a body's state at the end of each fixed step), so a
/// rewind can restore a past frame. Every table registers with HistoryTableManager, which trims
/// them all.
/// </summary>
public class HistoryTable {

    private readonly SortedList<int, Dictionary<string, object>> frames = new SortedList<int, Dictionary<string, object>>();

    public HistoryTable() {
        HistoryTableManager.Register(this);
    }

    /// <summary>
    /// Stops the manager from trimming this table; call when its owner is destroyed.
    /// </summary>
    public void Release() {
        HistoryTableManager.UnRegister(this);
    }

    public void Set<T>(string name, int frame, T value) {
        Dictionary<string, object> values;
        if(!frames.TryGetValue(frame, out values)) {
            values = new Dictionary<string, object>();
            frames.Add(frame, values);
        }
        values[name] = value;
    }

    /// <summary>
    /// The value recorded under name at frame, or default(T) when that frame or name is missing.
    /// </summary>
    public T Get<T>(string name, int frame) {
        Dictionary<string, object> values;
        object value;
        if(frames.TryGetValue(frame, out values) && values.TryGetValue(name, out value)) {
            return (T)value;
        }
        return default(T);
    }

    public bool IsExist(int frame) {
        return frames.ContainsKey(frame);
    }

    /// <summary>
    /// Removes fromFrame and every later frame.
    /// </summary>
    public void Clear(int fromFrame) {
        while(frames.Count > 0 && frames.Keys[frames.Count - 1] >= fromFrame) {
            frames.RemoveAt(frames.Count - 1);
        }
    }

    /// <summary>
    /// Keeps only the newest maxSamples frames.
    /// </summary>
    public void ClearWithMaxSamples(int maxSamples) {
        int excess = frames.Count - maxSamples;
        for(int i = 0; i < excess; i++) {
            frames.RemoveAt(0);
        }
    }
}
