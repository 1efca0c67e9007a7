// Stand-in for the Unity engine (UnityEngine): Application, SystemInfo, Screen, QualitySettings and the iOS
// notification registration. Platform calls that would leave the process (OpenURL, notifications) are only
// recorded.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine {

    public enum RuntimePlatform {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public enum NetworkReachability {
        NotReachable,
        ReachableViaCarrierDataNetwork,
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

        public static bool isPlaying {
            get { return true; }
        }

        public static RuntimePlatform platform {
            get {
                if(RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
                    return RuntimePlatform.WindowsPlayer;
                }
                return RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
            }
        }

        /// <summary>The game's version (settable by the host: the stand-in has no player settings).</summary>
        public static string version { get; set; } = "1.0";

        public static int targetFrameRate { get; set; } = -1;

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
            targetFrameRate = -1;
        }
    }

    public static class SystemInfo {

        public static string deviceUniqueIdentifier {
            get {
                byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }

        public static string deviceModel {
            get { return "PC"; }
        }

        public static string operatingSystem {
            get { return RuntimeInformation.OSDescription; }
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

        /// <summary>The host sets the screen size this way (default 1280x720).</summary>
        public static void SetResolution(int width, int height, bool fullscreen) {
            s_Width = width;
            s_Height = height;
        }

        internal static void Reset() {
            s_Width = 1280;
            s_Height = 720;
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
        None = 0,
        Badge = 1,
        Sound = 2,
        Alert = 4
    }

    public static class NotificationServices {

        /// <summary>Stand-in: the types last registered (nothing is shown).</summary>
        public static NotificationType enabledNotificationTypes { get; private set; }

        public static void RegisterForNotifications(NotificationType notificationTypes) {
            enabledNotificationTypes = notificationTypes;
        }

        internal static void Reset() {
            enabledNotificationTypes = NotificationType.None;
        }
    }
}
