// Stand-in for Unity's RenderSettings, QualitySettings, Screen, SystemInfo and Gizmos (not the engine): settings held, nothing drawn.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum FogMode { Linear = 1, Exponential, ExponentialSquared }
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; }
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; }
        public static AmbientMode ambientMode { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static Material skybox { get; set; }
        public static Light sun { get; set; }

        // Called from EngineHost.ResetStatics: every rendering static back to a new project's values.
        internal static void EngineReset()
        {
            fog = false; fogMode = FogMode.ExponentialSquared; fogColor = new Color(0.5f, 0.5f, 0.5f, 1f); fogDensity = 0.01f;
            ambientMode = AmbientMode.Skybox; ambientSkyColor = new Color(0.212f, 0.227f, 0.259f, 1f);
            ambientEquatorColor = new Color(0.114f, 0.125f, 0.133f, 1f); ambientGroundColor = new Color(0.047f, 0.043f, 0.035f, 1f);
            skybox = null; sun = null;
            QualitySettings.Reset();
            Screen.Reset();
        }

        static RenderSettings() => EngineReset();
    }

    public static class QualitySettings
    {
        internal static int level;
        public static string[] names { get; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static int vSyncCount { get; set; }
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = Math.Clamp(index, 0, names.Length - 1);
        internal static void Reset() { level = names.Length - 1; vSyncCount = 1; }
        static QualitySettings() => Reset();
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    public static class Screen
    {
        public static int width { get; private set; }
        public static int height { get; private set; }
        public static FullScreenMode fullScreenMode { get; set; }
        /// <summary>
        /// Read-only here and derived from the mode; Unity's Screen.fullScreen can also be set.
        /// </summary>
        public static bool fullScreen => fullScreenMode != FullScreenMode.Windowed;

        // The sizes the stand-in display offers (a 1920x1080 monitor).
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1024, height = 768 }, new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1280, height = 1024 }, new Resolution { width = 1366, height = 768 },
            new Resolution { width = 1600, height = 900 }, new Resolution { width = 1920, height = 1080 },
        };

        /// <summary>
        /// Width, height and mode change at once here; in Unity a resolution switch takes effect
        /// only after the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width; Screen.height = height; fullScreenMode = fullscreenMode;
        }

        internal static void Reset() => SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
        static Screen() => Reset();
    }

    // A headless player has no graphics device, so it reports the Null device, as Unity does under -nographics.
    public static class SystemInfo
    {
        public static string graphicsDeviceName => "Null Device";
        public static int graphicsMemorySize => 0;
        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Null;
        public static string processorType => Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
        public static int processorCount => Environment.ProcessorCount;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
    }

    public static class Gizmos
    {
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static Color color { get; set; } = Color.white;
        /// <summary>
        /// Gizmo draws do nothing here; Unity draws them in the editor's Scene view and, when
        /// gizmos are enabled, in the Game view.
        /// </summary>
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
