// Stand-in for Unity's UnityEngine.ScriptableObject (not the engine): written from the game's calls and Unity's documented behaviour.
using System;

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
            so.Send("Awake");
            so.Send("OnEnable");
            return so;
        }

        void Send(string message)
        {
            var m = MonoBehaviour.EngineFindMethod(GetType(), message);
            if (m != null && m.GetParameters().Length == 0) MonoBehaviour.Run(() => m.Invoke(this, null));
        }

        internal override void EngineDestroy()
        {
            if (m_Destroyed) return;
            Send("OnDisable");
            Send("OnDestroy");
            base.EngineDestroy();
        }
    }
}
