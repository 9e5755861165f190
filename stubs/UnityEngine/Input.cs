// Stand-in for the engine's UnityEngine.Input and KeyCode (the engine is not in the repository).
// The host feeds key states through SetKey and ends each frame with EndFrame.
using System.Collections.Generic;

namespace UnityEngine {

    public enum KeyCode {
        None = 0,
        Plus = 43,
        Minus = 45,
        Equals = 61,
        KeypadMinus = 269,
        KeypadPlus = 270,
    }

    public static class Input {

        private static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _up = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) { return _held.Contains(key); }

        public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }

        public static bool GetKeyUp(KeyCode key) { return _up.Contains(key); }

        #region Host

        /// <summary>
        /// A key pressed or let go by the host; seen as down or up until the frame ends.
        /// </summary>
        public static void SetKey(KeyCode key, bool pressed) {
            if(pressed) {
                if(_held.Add(key)) _down.Add(key);
            } else {
                if(_held.Remove(key)) _up.Add(key);
            }
        }

        public static void EndFrame() {
            _down.Clear();
            _up.Clear();
        }

        #endregion
    }
}
