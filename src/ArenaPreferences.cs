using System;
using System.Collections.Generic;

/// <summary>
/// The arenas a match can be played in: GameMaster.LoadArena(i) loads the scene
/// arenaSettings[i].loadName next to the menu.
/// </summary>
public class ArenaPreferences : Singleton<ArenaPreferences> {

    [Serializable]
    public class ArenaSettings {
        public string loadName;
    }

    public List<ArenaSettings> arenaSettings = new List<ArenaSettings>();
}
