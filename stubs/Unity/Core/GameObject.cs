// Stand-in for Unity's UnityEngine.GameObject (not the engine): written from the game's calls and Unity's documented behaviour.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Calls on a destroyed game object are not refused here, where Unity throws
    /// MissingReferenceException: SetActive does nothing, AddComponent logs an error and returns
    /// null, and transform and the GetComponent lookups still answer from what is left, such as the
    /// kept Transform. Unity's GameObject also has CompareTag, Find, FindWithTag, SendMessage and
    /// TryGetComponent, which this stub lacks.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_All = new List<GameObject>();

        // Destroys every live root object; with keepDontDestroyOnLoad, not those moved to the DontDestroyOnLoad scene.
        internal static void EngineDestroyRoots(bool keepDontDestroyOnLoad)
        {
            foreach (GameObject go in s_All.ToArray())
                if (!go.m_Destroyed && go.transform.parent == null && !(keepDontDestroyOnLoad && go.m_Scene == SceneManager.DontDestroyScene)) go.EngineDestroy();
        }

        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true, m_ActiveInHierarchy = true;
        internal Scene m_Scene;
        int m_Layer;
        string m_Tag = "Untagged";

        public GameObject() : this(null) { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name ?? "New Game Object";
            m_Scene = SceneManager.GetActiveScene();
            s_All.Add(this);
            Type tt = typeof(Transform);
            if (components != null) foreach (Type t in components) if (typeof(Transform).IsAssignableFrom(t)) tt = t;
            m_Transform = (Transform)Activator.CreateInstance(tt, true);
            Attach(m_Transform);
            if (components != null) foreach (Type t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform => m_Transform;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveInHierarchy;
        internal Scene scene => m_Transform.root.gameObject.m_Scene;

        public int layer
        {
            get => m_Layer;
            set { if (value < 0 || value > 31) Debug.LogError("A game object can only be in one layer. The layer needs to be in the range [0...31]"); else m_Layer = value; }
        }

        public string tag
        {
            get => m_Tag;
            set { if (!TagManager.IsTag(value)) throw new UnityException("Tag: " + value + " is not defined."); m_Tag = value; }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (m_Destroyed || componentType == null || componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError("AddComponent: cannot add " + componentType + " to " + name);
                return null;
            }
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1 })
                    if (req != null && GetComponent(req) == null) AddComponent(req);
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(m_Transform)) return m_Transform;
                return ReplaceTransform(componentType);
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            return c;
        }

        void Attach(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
            c.EngineAttach();
            if (c is MonoBehaviour mb) mb.EngineCreated(m_ActiveInHierarchy);
        }

        Transform ReplaceTransform(Type t)
        {
            Transform old = m_Transform, nt = (Transform)Activator.CreateInstance(t, true);
            nt.CopyFrom(old);
            m_Components[m_Components.IndexOf(old)] = nt;
            nt.m_GameObject = this;
            m_Transform = nt;
            old.EngineDetach();
            old.m_Destroyed = true;
            nt.EngineAttach();
            return nt;
        }

        public T GetComponent<T>()
        {
            for (int i = 0; i < m_Components.Count; i++) if (m_Components[i] is T t) return t;
            return default;
        }

        internal Component GetComponent(Type type)
        {
            for (int i = 0; i < m_Components.Count; i++) if (type.IsInstanceOfType(m_Components[i])) return m_Components[i];
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in m_Components) if (c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !m_ActiveInHierarchy) return default;
            T t = GetComponent<T>();
            if (t != null) return t;
            foreach (Transform child in m_Transform.m_Children)
            {
                t = child.m_GameObject.GetComponentInChildren<T>(includeInactive);
                if (t != null) return t;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            CollectInChildren(list, includeInactive);
            return list.ToArray();
        }

        void CollectInChildren<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !m_ActiveInHierarchy) return;
            foreach (Component c in m_Components) if (c is T t) list.Add(t);
            foreach (Transform child in m_Transform.m_Children) child.m_GameObject.CollectInChildren(list, includeInactive);
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform p = m_Transform; p != null; p = p.m_Parent)
            {
                if (!includeInactive && !p.m_GameObject.m_ActiveInHierarchy) continue;
                T t = p.m_GameObject.GetComponent<T>();
                if (t != null) return t;
            }
            return default;
        }

        public void SetActive(bool value)
        {
            if (m_Destroyed || value == m_ActiveSelf) return;
            m_ActiveSelf = value;
            RefreshActive();
        }

        // Recomputes activeInHierarchy below this object, then sends OnEnable/OnDisable (Awake on first activation).
        internal void RefreshActive()
        {
            var changed = new List<GameObject>();
            CollectActiveChanges(changed);
            foreach (GameObject go in changed)
            {
                if (go.m_Destroyed) continue;
                foreach (Component c in go.m_Components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_Destroyed)
                    {
                        if (go.m_ActiveInHierarchy) mb.EngineActivate(); else mb.EngineDeactivate(true);
                    }
            }
        }

        void CollectActiveChanges(List<GameObject> changed)
        {
            Transform p = m_Transform.m_Parent;
            bool now = m_ActiveSelf && (p == null || p.m_GameObject.m_ActiveInHierarchy);
            if (now == m_ActiveInHierarchy) return;
            m_ActiveInHierarchy = now;
            changed.Add(this);
            foreach (Transform child in m_Transform.m_Children) child.m_GameObject.CollectActiveChanges(changed);
        }

        internal override void EngineDestroy()
        {
            if (m_Destroyed) return;
            foreach (Transform child in m_Transform.m_Children.ToArray()) child.m_GameObject.EngineDestroy();
            if (m_ActiveInHierarchy)
                foreach (Component c in m_Components.ToArray()) if (c is MonoBehaviour mb) mb.EngineDeactivate(true);
            foreach (Component c in m_Components.ToArray()) if (c != m_Transform) c.EngineDestroy();
            m_Transform.m_Parent?.m_Children.Remove(m_Transform);
            m_Transform.EngineDetach();
            m_Transform.m_Destroyed = true;
            m_Destroyed = true;
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }
}
