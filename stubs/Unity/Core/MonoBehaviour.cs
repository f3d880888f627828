// Stand-in for Unity's UnityEngine.MonoBehaviour (not the engine): written from the game's calls and Unity's documented behaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        // Messages found by reflection once per type.
        internal sealed class Messages
        {
            public MethodInfo Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnGUI, OnDisable, OnDestroy;
            public int Order;
        }

        static readonly Dictionary<Type, Messages> s_Messages = new Dictionary<Type, Messages>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

        internal Messages m_Msg;
        internal Action m_FixedUpdate, m_Update, m_LateUpdate, m_OnGUI;
        internal bool m_Awoken, m_EnableCalled, m_Started;

        // Finds an instance method by name on the type or its bases up to MonoBehaviour (cached).
        internal static MethodInfo EngineFindMethod(Type type, string name)
        {
            if (s_Methods.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && !mi.IsGenericMethodDefinition) { m = mi; break; }
            return s_Methods[(type, name)] = m;
        }

        static MethodInfo Find0(Type t, string name)
        {
            MethodInfo m = EngineFindMethod(t, name);
            return m != null && m.GetParameters().Length == 0 ? m : null;
        }

        internal static Messages GetMessages(Type t)
        {
            if (s_Messages.TryGetValue(t, out Messages m)) return m;
            m = new Messages
            {
                Awake = Find0(t, "Awake"), OnEnable = Find0(t, "OnEnable"), Start = Find0(t, "Start"),
                FixedUpdate = Find0(t, "FixedUpdate"), Update = Find0(t, "Update"), LateUpdate = Find0(t, "LateUpdate"),
                OnGUI = Find0(t, "OnGUI"), OnDisable = Find0(t, "OnDisable"), OnDestroy = Find0(t, "OnDestroy"),
                Order = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0,
            };
            return s_Messages[t] = m;
        }

        Action Bind(MethodInfo m)
        {
            if (m == null) return null;
            if (m.ReturnType == typeof(IEnumerator))
            {
                var f = m.CreateDelegate<Func<IEnumerator>>(this);
                return () => StartCoroutine(f());
            }
            if (m.ReturnType == typeof(void)) return m.CreateDelegate<Action>(this);
            return () => m.Invoke(this, null);
        }

        internal void Call(MethodInfo m)
        {
            if (m != null) Run(Bind(m));
        }

        internal static void Run(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e is TargetInvocationException t ? t.InnerException : e); }
        }

        // Sends a message with one argument to every script on the object (used by physics for OnTriggerEnter/Exit).
        internal static void EngineSendMessage(GameObject go, string method, object arg)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is not MonoBehaviour mb || mb.m_Destroyed) continue;
                MethodInfo m = EngineFindMethod(mb.GetType(), method);
                if (m == null) continue;
                int n = m.GetParameters().Length;
                Run(() => m.Invoke(mb, n == 0 ? null : new[] { arg }));
            }
        }

        internal void EngineCreated(bool active)
        {
            m_Msg = GetMessages(GetType());
            m_FixedUpdate = Bind(m_Msg.FixedUpdate);
            m_Update = Bind(m_Msg.Update);
            m_LateUpdate = Bind(m_Msg.LateUpdate);
            m_OnGUI = Bind(m_Msg.OnGUI);
            EngineHost.Register(this);
            if (active) EngineActivate();
        }

        internal void EngineActivate()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                Call(m_Msg.Awake);
                if (m_Destroyed || !m_GameObject.m_ActiveInHierarchy) return;
            }
            if (m_Enabled && !m_EnableCalled) { m_EnableCalled = true; Call(m_Msg.OnEnable); }
        }

        internal void EngineDeactivate(bool objectInactive)
        {
            if (m_EnableCalled) { m_EnableCalled = false; Call(m_Msg.OnDisable); }
            if (objectInactive) StopAllCoroutines();
        }

        internal void EngineEnabledChanged()
        {
            if (!m_GameObject.m_ActiveInHierarchy || !m_Awoken) return;
            if (m_Enabled) EngineActivate(); else EngineDeactivate(false);
        }

        internal void EngineStart()
        {
            m_Started = true;
            Call(m_Msg.Start);
        }

        internal override void EngineDestroy()
        {
            if (m_Destroyed) return;
            EngineDeactivate(true);
            if (m_Awoken) Call(m_Msg.OnDestroy);
            base.EngineDestroy();
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_Destroyed || !m_GameObject.m_ActiveInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            EngineHost.s_Coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in EngineHost.s_Coroutines) if (c.m_Owner == this) c.Stop();
        }
    }
}
