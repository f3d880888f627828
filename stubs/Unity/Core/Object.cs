// Stand-in for Unity's UnityEngine.Object (not the engine): written from the game's calls and Unity's documented behaviour.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude = 0, Include = 1 }

    public class Object
    {
        static int s_NextId;
        internal readonly int m_InstanceID = ++s_NextId;
        internal bool m_Destroyed;
        string m_Name;

        public virtual string name { get => m_Name ?? ""; set => m_Name = value; }

        public int GetInstanceID() => m_InstanceID;
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override int GetHashCode() => m_InstanceID;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && m_Destroyed;

        static bool IsNull(Object o) => o is null || o.m_Destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
            EngineHost.QueueDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsNull(go)) return;
            if (go.transform.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            go.m_Scene = SceneManagement.SceneManager.DontDestroyScene;
        }

        // Actually destroys now: called by the destroy queue (and Shutdown).
        internal virtual void EngineDestroy() { m_Destroyed = true; }

        public static T FindAnyObjectByType<T>() where T : Object
        {
            foreach (T t in Enumerate<T>(false)) return t;
            return null;
        }

        public static T[] FindObjectsByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude);
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive) where T : Object =>
            new List<T>(Enumerate<T>(findObjectsInactive == FindObjectsInactive.Include)).ToArray();

        static IEnumerable<T> Enumerate<T>(bool includeInactive) where T : Object
        {
            var all = GameObject.s_All;
            for (int i = 0; i < all.Count; i++)
            {
                GameObject go = all[i];
                if (go.m_Destroyed || (!includeInactive && !go.m_ActiveInHierarchy)) continue;
                if (go is T g) { yield return g; continue; }
                var comps = go.m_Components;
                for (int j = 0; j < comps.Count; j++)
                    if (comps[j] is T t && !t.m_Destroyed) yield return t;
            }
        }
    }
}
