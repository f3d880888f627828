// Stand-in for Unity's UnityEngine.ScriptableObject (not the engine): written from the game's calls and Unity's documented behaviour.
using System;
using System.Reflection;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T), null);

        // Creates the instance, lets `fill` set its fields (as deserialization does), then sends Awake and OnEnable.
        internal static ScriptableObject CreateInstance(Type type, Action<ScriptableObject> fill)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            fill?.Invoke(so);
            var msg = MonoBehaviour.GetMessages(type);
            so.Send(msg.Awake);
            so.Send(msg.OnEnable);
            return so;
        }

        void Send(MethodInfo m)
        {
            if (m != null) MonoBehaviour.Run(() => m.Invoke(this, null));
        }

        internal override void EngineDestroy()
        {
            if (m_Destroyed) return;
            var msg = MonoBehaviour.GetMessages(GetType());
            Send(msg.OnDisable);
            Send(msg.OnDestroy);
            base.EngineDestroy();
        }
    }
}
