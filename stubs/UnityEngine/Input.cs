// Stand-in for the Unity engine (UnityEngine): Input. There is no device: the host sets keys, mouse buttons,
// the mouse position and touches; a state holds until changed, and the Down/Up variants are true during the
// first frame after the change.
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

        public static Touch[] touches {
            get { return (Touch[])s_Touches.Clone(); }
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

        /// <summary>Host: the touches of the coming frames (none when called without arguments).</summary>
        public static void SetTouches(params Touch[] touches) {
            s_Touches = touches == null ? new Touch[0] : (Touch[])touches.Clone();
        }

        internal static void Reset() {
            s_Held.Clear();
            s_DownFrame.Clear();
            s_UpFrame.Clear();
            s_Touches = new Touch[0];
            mousePosition = Vector3.zero;
        }
    }

    public enum TouchPhase {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch {

        public int fingerId { get; set; }
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public int tapCount { get; set; }
    }

    public enum KeyCode {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadEnter = 271,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }
}
