// Stand-in for the Anti-Cheat Toolkit's ObscuredPrefs (the package is not in the repository).
// The real one stores encrypted keys and values in PlayerPrefs; this one hands on to the engine's
// PlayerPrefs with the same keys and plain values.
using UnityEngine;

namespace CodeStage.AntiCheat.Storage {

    public static class ObscuredPrefs {

        public static float GetFloat(string key, float defaultValue = 0f) { return PlayerPrefs.GetFloat(key, defaultValue); }

        public static void SetFloat(string key, float value) { PlayerPrefs.SetFloat(key, value); }

        public static bool HasKey(string key) { return PlayerPrefs.HasKey(key); }

        public static void DeleteKey(string key) { PlayerPrefs.DeleteKey(key); }
    }
}
