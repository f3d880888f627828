// Stand-in for Unity's UnityEngine.Resources (not the engine): assets are JSON files under <ContentRoot>/Resources.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
        {
            if (s_Loaded.TryGetValue(path, out Object cached) && cached) return cached as T;
            string file = Path.Combine(EngineHost.ContentRoot, "Resources", path + ".json");
            // Only ScriptableObject types load; any other T gives null, unlike Unity, which loads
            // every asset type.
            if (!File.Exists(file) || !typeof(ScriptableObject).IsAssignableFrom(typeof(T))) return null;
            string json = File.ReadAllText(file);
            var so = ScriptableObject.CreateInstance(typeof(T), o => JsonUtility.FromJsonOverwrite(json, o));
            so.name = Path.GetFileName(path);
            s_Loaded[path] = so;
            return (T)(Object)so;
        }

        internal static void DestroyAll()
        {
            foreach (Object o in s_Loaded.Values) o.EngineDestroy();
            s_Loaded.Clear();
        }
    }
}
