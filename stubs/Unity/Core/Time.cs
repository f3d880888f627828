// Stand-in for Unity's UnityEngine.Time (not the engine): game time advances 1/60 s per frame, never the wall clock.
using System;

namespace UnityEngine
{
    public static class Time
    {
        internal const float FrameSeconds = 1f / 60f;
        internal static double s_Time, s_UnscaledTime, s_FixedTime;
        internal static float s_Delta, s_UnscaledDelta, s_TimeScale = 1f, s_FixedDelta = 0.02f;
        internal static int s_Frame;
        internal static bool s_InFixed;

        internal static void Reset()
        {
            s_Time = s_UnscaledTime = s_FixedTime = s_Delta = s_UnscaledDelta = 0f;
            s_TimeScale = 1f; s_FixedDelta = 0.02f; s_Frame = 0; s_InFixed = false;
        }

        internal static void BeginFrame()
        {
            s_Frame++;
            s_UnscaledDelta = FrameSeconds;
            s_UnscaledTime += FrameSeconds;
            s_Delta = Math.Min(FrameSeconds * s_TimeScale, 1f / 3f);
            s_Time += s_Delta;
        }

        public static float deltaTime => s_InFixed ? s_FixedDelta : s_Delta;
        public static float unscaledDeltaTime => s_UnscaledDelta;
        public static float time => (float)(s_InFixed ? s_FixedTime : s_Time);
        public static float unscaledTime => (float)s_UnscaledTime;
        public static int frameCount => s_Frame;
        public static float fixedDeltaTime { get => s_FixedDelta; set => s_FixedDelta = Math.Max(value, 0.0001f); }
        public static float timeScale
        {
            get => s_TimeScale;
            set { if (value < 0f || value > 100f) Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100."); s_TimeScale = Math.Clamp(value, 0f, 100f); }
        }
    }
}
