// Stand-in for Unity's coroutine types (Coroutine, YieldInstruction, WaitForSeconds, AsyncOperation...) (not the engine): written from the game's calls and Unity's documented behaviour.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSecondsRealtime(float time) { m_Seconds = time; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    /// <summary>
    /// Only progress, isDone and allowSceneActivation are kept here; Unity's AsyncOperation also
    /// has priority and a completed event.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        internal float m_Progress;
        internal bool m_Done;
        public float progress => m_Progress;
        public bool isDone => m_Done;
        public bool allowSceneActivation { get; set; } = true;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done, m_Fixed;
        Coroutine m_Waiter;
        object m_Wait;
        float m_WaitUntil = -1f;
        bool m_Realtime;
        int m_StepFrame, m_FixedStamp;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_Owner = owner; m_Stack.Push(routine); }

        internal void Stop() { m_Done = true; m_Stack.Clear(); }

        internal bool ReadyForUpdate()
        {
            if (m_Done || m_Fixed || m_StepFrame == Time.frameCount) return false;
            if (m_WaitUntil >= 0f) return (m_Realtime ? (float)Time.s_UnscaledTime : Time.time) >= m_WaitUntil;
            if (m_Wait is Coroutine c) return c.m_Done;
            if (m_Wait is AsyncOperation op) return op.isDone;
            return true;
        }

        internal bool ReadyForFixed(int stamp) => !m_Done && m_Fixed && m_FixedStamp != stamp;

        internal void StepFixed(int stamp) { m_FixedStamp = stamp; Step(); }

        internal void Step()
        {
            m_StepFrame = Time.frameCount;
            m_Wait = null; m_WaitUntil = -1f; m_Fixed = false;
            while (!m_Done)
            {
                IEnumerator top = m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (m_Done) return;
                if (!more)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count > 0) continue;
                    m_Done = true;
                    if (m_Waiter != null && !m_Waiter.m_Done && m_Waiter.m_Wait == this) m_Waiter.Step();
                    return;
                }
                switch (top.Current)
                {
                    case WaitForSeconds w: m_WaitUntil = Time.time + w.m_Seconds; m_Realtime = false; return;
                    case WaitForSecondsRealtime w: m_WaitUntil = (float)Time.s_UnscaledTime + w.m_Seconds; m_Realtime = true; return;
                    case WaitForFixedUpdate: m_Fixed = true; return;
                    case Coroutine c: m_Wait = c; if (!c.m_Done) c.m_Waiter = this; return;
                    case AsyncOperation op: m_Wait = op; return;
                    case IEnumerator e: m_Stack.Push(e); continue;
                    default: return;
                }
            }
        }
    }
}
