// Stand-in for Unity's UnityEngine.Application (not the engine): written from the game's calls and Unity's documented behaviour.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        internal static string s_PersistentDataPath;
        internal static string s_Version = "";

        public static string persistentDataPath => s_PersistentDataPath;
        public static string streamingAssetsPath => Path.Combine(EngineHost.ContentRoot, "StreamingAssets");
        // A player's data folder sits beside the program: <root>/LastRide_Data.
        public static string dataPath => Path.Combine(EngineHost.ContentRoot.TrimEnd('/', '\\'), "LastRide_Data");
        public static bool isEditor => false;
        public static string version => s_Version;
        public static string unityVersion => "6000.0 (stand-in)";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        public static void Quit() => EngineHost.QuitRequested = true;

        internal static void Reset(string dataDir, string[] args)
        {
            args ??= Environment.GetCommandLineArgs();
            int i = Array.IndexOf(args, "--data");
            if (dataDir == null && i >= 0 && i + 1 < args.Length) dataDir = args[i + 1];
            s_PersistentDataPath = Path.GetFullPath(dataDir ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LastRide"));
            Directory.CreateDirectory(s_PersistentDataPath);
            targetFrameRate = -1;
            runInBackground = false;
        }
    }
}
