// Stand-in for the engine's PlayerPrefs (the engine is not in the repository): keys and values
// kept in a JSON file under the data folder, written on every change.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine {

    /// <summary>
    /// Values load into one dictionary on first access; each getter gives the default unless the
    /// stored object is the long, double or string Newtonsoft.Json makes from JSON numbers and
    /// text.
    /// </summary>
    public static class PlayerPrefs {

        internal static Dictionary<string, object> s_Values;

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        private static Dictionary<string, object> Values {
            get {
                if(s_Values == null) {
                    s_Values = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, object>()
                        : new Dictionary<string, object>();
                }
                return s_Values;
            }
        }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }

        public static void DeleteKey(string key) { Values.Remove(key); Save(); }

        public static void SetFloat(string key, float value) { Values[key] = (double)value; Save(); }

        public static void SetString(string key, string value) { Values[key] = value; Save(); }

        public static int GetInt(string key, int defaultValue = 0) {
            object v;
            return Values.TryGetValue(key, out v) && v is long ? (int)(long)v : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f) {
            object v;
            return Values.TryGetValue(key, out v) && v is double ? (float)(double)v : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "") {
            object v;
            return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
        }

        public static void Save() {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
        }
    }
}
