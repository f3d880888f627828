// Stand-in for Unity's UnityEngine.Application (not the engine): written from the game's calls and Unity's documented behaviour.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        internal static string s_PersistentDataPath;
        internal static string s_Version = "";
        static string s_Product = "";

        public static string persistentDataPath => s_PersistentDataPath;
        public static string streamingAssetsPath => Path.Combine(EngineHost.ContentRoot, "StreamingAssets");
        // A player's data folder sits beside the program: <root>/<game>_Data.
        public static string dataPath => Path.Combine(EngineHost.ContentRoot.TrimEnd('/', '\\'), s_Product + "_Data");
        public static bool isEditor => false;
        public static string version => s_Version;
        public static string unityVersion => "6000.0 (stand-in)";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        public static void Quit() => EngineHost.QuitRequested = true;

        // The game's assembly names its data folders.
        internal static void Reset(string dataDir, string product)
        {
            s_Product = product;
            s_PersistentDataPath = Path.GetFullPath(dataDir ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), product));
            Directory.CreateDirectory(s_PersistentDataPath);
            targetFrameRate = -1;
            runInBackground = false;
        }
    }
}
