// Stand-in for the engine's UnityEngine.Input and KeyCode (the engine is not in the repository).
// The host feeds keys, mouse buttons and the pointer position, and ends each frame with EndFrame;
// a key or button is "down" or "up" in the frame it changed.
using System.Collections.Generic;

namespace UnityEngine {

    public enum KeyCode {
        None = 0,
        Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Equals = 61,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        RightCommand = 309, LeftCommand = 310,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325,
    }

    public static class Input {

        private static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _up = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; private set; }

        public static Vector2 mouseScrollDelta { get; private set; }

        public static bool anyKeyDown { get { return _down.Count > 0; } }

        public static bool GetKey(KeyCode key) { return _held.Contains(key); }

        public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }

        public static bool GetKeyUp(KeyCode key) { return _up.Contains(key); }

        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }

        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }

        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        #region Host

        /// <summary>
        /// A key (or mouse button, Mouse0-2) pressed or let go by the host; seen as down or up until
        /// the frame ends.
        /// </summary>
        public static void SetKey(KeyCode key, bool pressed) {
            if(pressed) {
                if(_held.Add(key)) _down.Add(key);
            } else {
                if(_held.Remove(key)) _up.Add(key);
            }
        }

        public static void SetMousePosition(Vector3 position) { mousePosition = position; }

        /// <summary>A scroll seen in the frame it happens.</summary>

        /// <summary>Every key and button let go, the pointer at the origin (the application quit).</summary>
        internal static void Reset() {
            _held.Clear();
            mousePosition = Vector3.zero;
            EndFrame();
        }

        public static void EndFrame() {
            mouseScrollDelta = Vector2.zero;
            _down.Clear();
            _up.Clear();
        }

        #endregion
    }
}
