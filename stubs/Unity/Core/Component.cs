// Stand-in for Unity's UnityEngine.Component and Behaviour (not the engine): written from the game's calls and Unity's documented behaviour.

namespace UnityEngine
{
    /// <summary>
    /// Only name, gameObject, transform and the GetComponent lookups are given here; Unity's
    /// Component also has tag, CompareTag, TryGetComponent and SendMessage.
    /// </summary>
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.m_Transform;
        public override string name { get => m_GameObject != null ? m_GameObject.name : base.name; set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; } }

        // Called right after the component is created and attached (before Awake), and when it is destroyed.
        internal virtual void EngineAttach() { }
        internal virtual void EngineDetach() { }

        internal override void EngineDestroy()
        {
            if (m_Destroyed) return;
            m_GameObject?.m_Components.Remove(this);
            EngineDetach();
            m_Destroyed = true;
        }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour mb && !m_Destroyed) mb.EngineEnabledChanged();
            }
        }

        public bool isActiveAndEnabled => m_Enabled && !m_Destroyed && m_GameObject != null && m_GameObject.m_ActiveInHierarchy;
    }
}
