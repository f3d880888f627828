// Stand-in for Unity's UnityEngine.LayerMask and the project's tag/layer table (not the engine): read from ProjectSettings/TagManager.json.
using System;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public struct LayerMask
    {
        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(TagManager.Layers, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) mask |= 1 << l;
            }
            return mask;
        }
    }

    internal static class TagManager
    {
        static string[] s_Layers, s_Tags;

        internal static string[] Layers { get { Load(); return s_Layers; } }
        internal static bool IsTag(string tag) { Load(); return Array.IndexOf(s_Tags, tag) >= 0; }
        internal static void Reset() { s_Layers = null; s_Tags = null; }

        static void Load()
        {
            if (s_Layers != null) return;
            s_Layers = new string[32];
            for (int i = 0; i < 32; i++) s_Layers[i] = "";
            s_Tags = new[] { "Untagged" };
            string path = Path.Combine(EngineHost.ContentRoot, "ProjectSettings", "TagManager.json");
            // When this file is missing, every layer stays empty, so even "Default" gives -1 from
            // NameToLayer, unlike Unity, where the built-in Default layer is always 0.
            if (!File.Exists(path)) { Debug.LogError("Missing " + path); return; }
            using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path));
            int k = 0;
            foreach (JsonElement e in doc.RootElement.GetProperty("layers").EnumerateArray()) if (k < 32) s_Layers[k++] = e.GetString() ?? "";
            var tags = new System.Collections.Generic.List<string>(s_Tags);
            foreach (JsonElement e in doc.RootElement.GetProperty("tags").EnumerateArray()) if (!tags.Contains(e.GetString())) tags.Add(e.GetString());
            s_Tags = tags.ToArray();
        }
    }
}
