// Stand-in engine host (not Unity): boots the game assembly on the stand-in and runs Unity's player loop, one frame = 1/60 s of game time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<(Object obj, double at)> s_DestroyQueue = new List<(Object, double)>();
        static MonoBehaviour[] s_Snapshot = Array.Empty<MonoBehaviour>();
        static bool s_Dirty;
        static int s_FixedStep;

        public static string ContentRoot { get; set; } = AppContext.BaseDirectory;
        public static bool QuitRequested { get; set; }

        internal static void Register(MonoBehaviour mb)
        {
            int i = s_Behaviours.Count;
            while (i > 0 && s_Behaviours[i - 1].m_Msg.Order > mb.m_Msg.Order) i--;
            s_Behaviours.Insert(i, mb);
            s_PendingStart.Add(mb);
            s_Dirty = true;
        }

        internal static void QueueDestroy(Object obj, float t) =>
            s_DestroyQueue.Add((obj, t > 0f ? Time.s_Time + t : double.MinValue));

        public static void Boot(Assembly game, string firstScene, string dataDir = null)
        {
            DestroyAll();
            ResetStatics();
            AssemblyName name = game.GetName();
            Application.Reset(dataDir, name.Name);
            Application.s_Version = name.Version?.ToString() ?? "";
            var methods = game.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(x => x.a != null && x.m.GetParameters().Length == 0).ToList();
            void RunInit(RuntimeInitializeLoadType type)
            {
                foreach (var (m, a) in methods)
                    if (a.loadType == type) MonoBehaviour.Run(() => m.Invoke(null, null));
            }
            RunInit(RuntimeInitializeLoadType.SubsystemRegistration);
            RunInit(RuntimeInitializeLoadType.AfterAssembliesLoaded);
            RunInit(RuntimeInitializeLoadType.BeforeSplashScreen);
            SceneManager.EngineCreateScene(firstScene);
            RunInit(RuntimeInitializeLoadType.BeforeSceneLoad);
            SceneManager.EngineRaiseLoaded();
            RunInit(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        public static void Frame()
        {
            Time.BeginFrame();
            InputSystem.InputSystem.EngineBeginFrame();
            RunStarts();

            while (Time.s_FixedTime + Time.s_FixedDelta <= Time.s_Time + 1e-7)
            {
                Time.s_FixedTime += Time.s_FixedDelta;
                Time.s_InFixed = true;
                foreach (MonoBehaviour mb in Snapshot()) if (mb.m_FixedUpdate != null && Live(mb)) MonoBehaviour.Run(mb.m_FixedUpdate);
                Physics.EngineSimulate(Time.s_FixedDelta);
                s_FixedStep++;
                // Coroutines started meanwhile are appended, so the first n are those there at the start.
                for (int i = 0, n = s_Coroutines.Count; i < n && i < s_Coroutines.Count; i++)
                    if (s_Coroutines[i].ReadyForFixed(s_FixedStep)) s_Coroutines[i].StepFixed(s_FixedStep);
                Time.s_InFixed = false;
            }

            foreach (MonoBehaviour mb in Snapshot()) if (mb.m_Update != null && Live(mb)) MonoBehaviour.Run(mb.m_Update);
            for (int i = 0, n = s_Coroutines.Count; i < n && i < s_Coroutines.Count; i++)
                if (s_Coroutines[i].ReadyForUpdate()) s_Coroutines[i].Step();
            s_Coroutines.RemoveAll(c => c.m_Done);
            foreach (MonoBehaviour mb in Snapshot()) if (mb.m_LateUpdate != null && Live(mb)) MonoBehaviour.Run(mb.m_LateUpdate);

            GUI.EngineBeginFrame();
            foreach (MonoBehaviour mb in Snapshot()) if (mb.m_OnGUI != null && Live(mb)) MonoBehaviour.Run(mb.m_OnGUI);

            Video.VideoPlayer.EngineAdvance(Time.s_UnscaledDelta);
            AudioEngine.EngineMixFrame(Time.s_UnscaledDelta);
            // Queued destructions fall due only here, after OnGUI has run, whereas Unity carries
            // out Object.Destroy before rendering and so before OnGUI; an object destroyed during
            // Update or LateUpdate still gets OnGUI in this frame.
            RunDestroyQueue();
            SceneManager.EngineFrameEnd();
            Compact();
        }

        static bool Live(MonoBehaviour mb) => mb.m_Started && mb.isActiveAndEnabled;

        static MonoBehaviour[] Snapshot()
        {
            if (s_Dirty) { s_Snapshot = s_Behaviours.ToArray(); s_Dirty = false; }
            return s_Snapshot;
        }

        static void RunStarts()
        {
            if (s_PendingStart.Count == 0) return;
            var ordered = s_PendingStart.OrderBy(mb => mb.m_Msg.Order).ToList();
            s_PendingStart.Clear();
            s_PendingStart.AddRange(ordered);
            for (int i = 0; i < s_PendingStart.Count; i++)
            {
                MonoBehaviour mb = s_PendingStart[i];
                if (!mb.m_Started && !mb.m_Destroyed && mb.isActiveAndEnabled) mb.EngineStart();
            }
            s_PendingStart.RemoveAll(mb => mb.m_Started || mb.m_Destroyed);
        }

        static void RunDestroyQueue()
        {
            for (int pass = 0; pass < 8 && s_DestroyQueue.Count > 0; pass++)
            {
                double now = Time.s_Time;
                var due = s_DestroyQueue.Where(d => d.at <= now).ToList();
                if (due.Count == 0) break;
                s_DestroyQueue.RemoveAll(d => d.at <= now);
                foreach (var d in due) d.obj.EngineDestroy();
            }
        }

        static void Compact()
        {
            GameObject.s_All.RemoveAll(go => go.m_Destroyed);
            if (s_Behaviours.RemoveAll(mb => mb.m_Destroyed) > 0) s_Dirty = true;
            s_PendingStart.RemoveAll(mb => mb.m_Destroyed);
        }

        static void DestroyAll()
        {
            GameObject.EngineDestroyRoots(false);
            Resources.DestroyAll();
            PlayerPrefs.Save();
        }

        static void ResetStatics()
        {
            GameObject.s_All.Clear();
            s_Behaviours.Clear(); s_PendingStart.Clear(); s_Coroutines.Clear(); s_DestroyQueue.Clear();
            s_Snapshot = Array.Empty<MonoBehaviour>(); s_Dirty = false; s_FixedStep = 0;
            QuitRequested = false;
            Time.Reset();
            SceneManager.Reset();
            TagManager.Reset();
            Cursor.Reset();
            PlayerPrefs.Reset();
            Physics.EngineReset();
            AudioEngine.EngineReset();
            Video.VideoPlayer.EngineReset();
            RenderSettings.EngineReset();
            InputSystem.InputSystem.EngineReset();
            GUI.EngineReset();
        }

        public static void Shutdown()
        {
            DestroyAll();
            ResetStatics();
        }
    }
}
