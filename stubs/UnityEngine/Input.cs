// Stand-in for the Unity engine (UnityEngine): Input. There is no device: the host sets keys, mouse buttons
// and the mouse position (there are no touches); a state holds until changed, and the Down/Up variants are
// true during the first frame after the change.
using System;
using System.Collections.Generic;

namespace UnityEngine {

    public static class Input {

        private static readonly HashSet<int> s_Held = new HashSet<int>();
        private static readonly Dictionary<int, int> s_DownFrame = new Dictionary<int, int>();
        private static readonly Dictionary<int, int> s_UpFrame = new Dictionary<int, int>();
        private static Touch[] s_Touches = new Touch[0];
        private const int MouseBase = (int)KeyCode.Mouse0;

        public static Vector3 mousePosition { get; set; }

        public static bool GetKey(KeyCode key) {
            return s_Held.Contains((int)key);
        }

        public static bool GetKeyDown(KeyCode key) {
            int frame;
            return s_DownFrame.TryGetValue((int)key, out frame) && frame == Time.frameCount;
        }

        public static bool GetKeyUp(KeyCode key) {
            int frame;
            return s_UpFrame.TryGetValue((int)key, out frame) && frame == Time.frameCount;
        }

        public static bool GetMouseButton(int button) {
            return GetKey((KeyCode)(MouseBase + button));
        }

        public static bool GetMouseButtonDown(int button) {
            return GetKeyDown((KeyCode)(MouseBase + button));
        }

        public static bool GetMouseButtonUp(int button) {
            return GetKeyUp((KeyCode)(MouseBase + button));
        }

        public static int touchCount {
            get { return s_Touches.Length; }
        }

        public static Touch GetTouch(int index) {
            if(index < 0 || index >= s_Touches.Length) {
                throw new ArgumentException("Index out of bounds.");
            }
            return s_Touches[index];
        }

        // ---------------------------------------------------------------- host side

        /// <summary>Host: holds or releases a key from the next frame on.</summary>
        public static void SetKey(KeyCode key, bool held) {
            int k = (int)key;
            if(held == s_Held.Contains(k)) {
                return;
            }
            if(held) {
                s_Held.Add(k);
                s_DownFrame[k] = Time.frameCount + 1;
            } else {
                s_Held.Remove(k);
                s_UpFrame[k] = Time.frameCount + 1;
            }
        }

        /// <summary>Host: holds or releases mouse button 0 (left), 1 (right) or 2 (middle).</summary>
        public static void SetMouseButton(int button, bool held) {
            SetKey((KeyCode)(MouseBase + button), held);
        }

        internal static void Reset() {
            s_Held.Clear();
            s_DownFrame.Clear();
            s_UpFrame.Clear();
            mousePosition = Vector3.zero;
        }
    }

    public enum TouchPhase {
        Began,
        Moved,
        Ended
    }

    public struct Touch {

        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
    }

    public enum KeyCode {
        Escape = 27, A = 97, D = 100, P = 112, Q, R, T = 116,
        Mouse0 = 323
    }
}
