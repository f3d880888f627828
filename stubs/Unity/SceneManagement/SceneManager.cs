// Stand-in for Unity's UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode) (not the engine): scenes are named, empty when loaded, and filled by the game on sceneLoaded.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal int m_Handle;
        public string name => m_Handle > 0 ? SceneManager.s_Names[m_Handle - 1] : null;

        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public override bool Equals(object o) => o is Scene s && s.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        internal static readonly List<string> s_Names = new List<string>();
        static Scene s_Active;
        static string s_PendingName;
        static AsyncOperation s_PendingOp;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        internal static Scene DontDestroyScene => new Scene { m_Handle = 1 };

        internal static void Reset()
        {
            s_Names.Clear();
            s_Names.Add("DontDestroyOnLoad");
            s_Active = default;
            s_PendingName = null;
            s_PendingOp = null;
            sceneLoaded = null;
        }

        public static Scene GetActiveScene() => s_Active;

        /// <summary>
        /// Any name is accepted here, where Unity returns null with an error for a scene not in the
        /// build; the load runs at a frame's end in EngineFrameEnd.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            s_PendingName = sceneName;
            s_PendingOp = new AsyncOperation();
            return s_PendingOp;
        }

        // Makes a new empty scene active (before the first scene's BeforeSceneLoad callbacks).
        internal static void EngineCreateScene(string sceneName)
        {
            s_Names.Add(sceneName);
            s_Active = new Scene { m_Handle = s_Names.Count };
        }

        internal static void EngineRaiseLoaded()
        {
            Scene s = s_Active;
            foreach (Action<Scene, LoadSceneMode> h in sceneLoaded?.GetInvocationList() ?? Array.Empty<Delegate>())
                MonoBehaviour.Run(() => h(s, LoadSceneMode.Single));
        }

        // End of frame: a requested load reaches 0.9, then activates once allowSceneActivation is set.
        internal static void EngineFrameEnd()
        {
            AsyncOperation op = s_PendingOp;
            if (op == null) return;
            op.m_Progress = 0.9f;
            if (!op.allowSceneActivation) return;
            string sceneName = s_PendingName;
            s_PendingOp = null;
            s_PendingName = null;
            GameObject.EngineDestroyRoots(true);
            EngineCreateScene(sceneName);
            op.m_Progress = 1f;
            op.m_Done = true;
            EngineRaiseLoaded();
        }
    }
}
