// Stand-in for the Unity engine (UnityEngine): Input. There is no device: the host sets keys, mouse buttons,
// the mouse position and one finger's touch; a state holds until changed, and the Down/Up variants and a
// touch's phase are true during the first frame after the change.
using System;
using System.Collections.Generic;

namespace UnityEngine {

    public static class Input {

        private static readonly HashSet<int> s_Held = new HashSet<int>();
        private static readonly Dictionary<int, int> s_DownFrame = new Dictionary<int, int>();
        private static readonly Dictionary<int, int> s_UpFrame = new Dictionary<int, int>();
        private static Touch s_Touch = new Touch { phase = TouchPhase.Ended };
        private static int s_TouchFrame = -1;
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

        /// <summary>An ended touch is gone after its frame.</summary>
        public static int touchCount {
            get { return s_Touch.phase == TouchPhase.Ended && Time.frameCount > s_TouchFrame ? 0 : 1; }
        }

        /// <summary>After the frame of its phase, a finger still down is Stationary.</summary>
        public static Touch GetTouch(int index) {
            if(index != 0 || touchCount == 0) {
                throw new ArgumentException("Index out of bounds.");
            }
            return Time.frameCount > s_TouchFrame ? new Touch { phase = TouchPhase.Stationary, position = s_Touch.position } : s_Touch;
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

        /// <summary>Host: one finger begins a touch, moves or lifts (Ended) at a screen position, from the next frame on.</summary>
        public static void SetTouch(TouchPhase phase, Vector2 position) {
            s_Touch = new Touch { phase = phase, position = position };
            s_TouchFrame = Time.frameCount + 1;
        }

        internal static void Reset() {
            s_Held.Clear();
            s_DownFrame.Clear();
            s_UpFrame.Clear();
            mousePosition = Vector3.zero;
            s_Touch = new Touch { phase = TouchPhase.Ended };
            s_TouchFrame = -1;
        }
    }

    public enum TouchPhase {
        Began,
        Moved,
        Stationary,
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
