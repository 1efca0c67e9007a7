// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, kept in memory and written by Save() (and on quit)
// to the file PlayerPrefs.txt under Application.persistentDataPath; read back on the first access after that
// path changes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine {

    public static class PlayerPrefs {

        private const string FileName = "PlayerPrefs.txt";

        private static Dictionary<string, object> s_Values;
        private static string s_LoadedFrom;
        private static bool s_Dirty;

        private static Dictionary<string, object> Values {
            get {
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
            s_Values = new Dictionary<string, object>();
            s_LoadedFrom = Application.persistentDataPath;
            s_Dirty = false;
            if(!File.Exists(FilePath)) {
                return;
            }
            foreach(string line in File.ReadAllLines(FilePath, Encoding.UTF8)) {
                string[] parts = line.Split('\t');
                if(parts.Length != 3) {
                    continue;
                }
                string key = Uri.UnescapeDataString(parts[1]);
                string value = Uri.UnescapeDataString(parts[2]);
                switch(parts[0]) {
                    case "i":
                        s_Values[key] = int.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    case "f":
                        s_Values[key] = float.Parse(value, CultureInfo.InvariantCulture);
                        break;
                    default:
                        s_Values[key] = value;
                        break;
                }
            }
        }

        public static void Save() {
            Dictionary<string, object> values = Values;
            StringBuilder text = new StringBuilder();
            foreach(KeyValuePair<string, object> pair in values) {
                string kind = pair.Value is int ? "i" : (pair.Value is float ? "f" : "s");
                string value = Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
                if(pair.Value is float) {
                    value = ((float)pair.Value).ToString("R", CultureInfo.InvariantCulture);
                }
                text.Append(kind).Append('\t').Append(Uri.EscapeDataString(pair.Key)).Append('\t')
                    .Append(Uri.EscapeDataString(value)).Append('\n');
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

        private static void Set(string key, object value) {
            Values[key] = value;
            s_Dirty = true;
        }

        private static T Get<T>(string key, T defaultValue) {
            object value;
            return Values.TryGetValue(key, out value) && value is T ? (T)value : defaultValue;
        }

        public static void SetString(string key, string value) { Set(key, value ?? ""); }

        public static string GetString(string key) { return Get(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }

        public static bool HasKey(string key) {
            return Values.ContainsKey(key);
        }
    }
}
