// Stand-in for Unity's UnityEngine.PlayerPrefs (not the engine): kept in PlayerPrefs.json under persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static Store s_Store;
        static bool s_Dirty;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Store Data
        {
            get
            {
                if (s_Store != null) return s_Store;
                try { s_Store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : null; }
                catch (JsonException e) { Debug.LogWarning("PlayerPrefs: " + e.Message); }
                return s_Store ??= new Store();
            }
        }

        internal static void Reset() { s_Store = null; s_Dirty = false; }

        static void Remove(string key) { Data.ints.Remove(key); Data.floats.Remove(key); Data.strings.Remove(key); }

        public static void SetInt(string key, int value) { Remove(key); Data.ints[key] = value; s_Dirty = true; }
        public static void SetFloat(string key, float value) { Remove(key); Data.floats[key] = value; s_Dirty = true; }
        public static void SetString(string key, string value) { Remove(key); Data.strings[key] = value; s_Dirty = true; }
        public static int GetInt(string key, int defaultValue = 0) => Data.ints.TryGetValue(key, out int v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Data.floats.TryGetValue(key, out float v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Data.strings.TryGetValue(key, out string v) ? v : defaultValue;
        public static bool HasKey(string key) => Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key);

        /// <summary>
        /// Values reach the file only through this method, and it writes nothing if no value
        /// changed since the last load or save; Unity also writes preferences on its own when the
        /// application quits, which nothing in this class does.
        /// </summary>
        public static void Save()
        {
            if (s_Store == null || !s_Dirty || Application.persistentDataPath == null) return;
            File.WriteAllText(FilePath, JsonSerializer.Serialize(s_Store, new JsonSerializerOptions { WriteIndented = true }));
            s_Dirty = false;
        }
    }
}
