// Stand-in for the Unity engine (UnityEngine): Application, Screen, QualitySettings and the iOS
// notification registration. Platform calls that would leave the process are only recorded (OpenURL) or
// ignored (notifications).
using System;
using System.IO;

namespace UnityEngine {

    public enum NetworkReachability {
        NotReachable,
        ReachableViaLocalAreaNetwork
    }

    public static class Application {

        private static string s_PersistentDataPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
            "ArenaGame");

        /// <summary>Where PlayerPrefs and saved files live; the host may point it elsewhere (e.g. a temp folder).</summary>
        public static string persistentDataPath {
            get { return s_PersistentDataPath; }
            set { s_PersistentDataPath = value; }
        }

        public static bool isEditor {
            get { return false; }
        }

        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>Stand-in only: the last URL passed to OpenURL (nothing is opened).</summary>
        public static string lastOpenedURL { get; private set; }

        public static void OpenURL(string url) {
            lastOpenedURL = url;
        }

        /// <summary>Sends OnApplicationQuit (once) as EngineHost.Quit does; the host decides when to stop.</summary>
        public static void Quit() {
            if(!EngineHost.HasQuit) {
                EngineHost.Quit();
            }
        }

        internal static void Reset() {
            internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            lastOpenedURL = null;
        }
    }

    public static class Screen {

        private static int s_Width = 1280, s_Height = 720;

        public static int width {
            get { return s_Width; }
        }

        public static int height {
            get { return s_Height; }
        }
    }

    public static class QualitySettings {

        private static readonly string[] s_Names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        private const int DefaultLevel = 5;
        private static int s_Level = DefaultLevel;

        public static string[] names {
            get { return (string[])s_Names.Clone(); }
        }

        public static int GetQualityLevel() {
            return s_Level;
        }

        public static void SetQualityLevel(int index) {
            SetQualityLevel(index, true);
        }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges) {
            s_Level = Mathf.Clamp(index, 0, s_Names.Length - 1);
        }

        internal static void Reset() {
            s_Level = DefaultLevel;
        }
    }
}

namespace UnityEngine.iOS {

    [Flags]
    public enum NotificationType {
        Badge = 1,
        Sound = 2,
        Alert = 4
    }

    public static class NotificationServices {

        public static void RegisterForNotifications(NotificationType notificationTypes) { }
    }
}
