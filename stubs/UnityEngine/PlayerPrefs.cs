// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, kept in memory and written by Save() (and on quit)
// to the file PlayerPrefs.txt under Application.persistentDataPath; read back on the first access after that
// path changes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine {

    public static class PlayerPrefs {

        private const string FileName = "PlayerPrefs.txt";

        private static Dictionary<string, string> s_Values;
        private static string s_LoadedFrom;
        private static bool s_Dirty;

        private static Dictionary<string, string> Values {
            get {
                // Prefs here are tied to Application.persistentDataPath: when it changes, the
                // dictionary is reloaded from the file under the new path and unsaved changes are
                // dropped, unlike Unity, whose store does not depend on that path.
                if(s_Values == null || s_LoadedFrom != Application.persistentDataPath) {
                    Load();
                }
                return s_Values;
            }
        }

        private static string FilePath {
            get { return Path.Combine(Application.persistentDataPath, FileName); }
        }

        private static void Load() {
            s_Values = new Dictionary<string, string>();
            s_LoadedFrom = Application.persistentDataPath;
            s_Dirty = false;
            if(!File.Exists(FilePath)) {
                return;
            }
            foreach(string line in File.ReadAllLines(FilePath, Encoding.UTF8)) {
                string[] parts = line.Split('\t');
                if(parts.Length == 2) {
                    s_Values[Uri.UnescapeDataString(parts[0])] = Uri.UnescapeDataString(parts[1]);
                }
            }
        }

        public static void Save() {
            StringBuilder text = new StringBuilder();
            foreach(KeyValuePair<string, string> pair in Values) {
                text.Append(Uri.EscapeDataString(pair.Key)).Append('\t').Append(Uri.EscapeDataString(pair.Value)).Append('\n');
            }
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, text.ToString(), Encoding.UTF8);
            s_Dirty = false;
        }

        internal static void SaveIfChanged() {
            if(s_Values != null && s_Dirty && s_LoadedFrom == Application.persistentDataPath) {
                Save();
            }
        }

        internal static void DropCache() {
            s_Values = null;
            s_LoadedFrom = null;
            s_Dirty = false;
        }

        public static void SetString(string key, string value) {
            Values[key] = value ?? "";
            s_Dirty = true;
        }

        public static string GetString(string key) { return GetString(key, ""); }

        public static string GetString(string key, string defaultValue) {
            string value;
            return Values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static bool HasKey(string key) {
            return Values.ContainsKey(key);
        }
    }
}
