/*
 * Reads and writes the player's graphics, input and developer options in PlayerPrefs under fixed
 * keys. Setters for quality, resolution and fullscreen store the value and apply it to the engine
 * at once, while the mouse and toggle settings are only stored. ApplyOnStartup applies the saved
 * values at launch, and only those that were ever set. Setters do not flush to disk; Save does
 * that.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LastRide.Save
{
    /// <summary>
    /// Настройки графики, управления и меню разработчика — персистятся в PlayerPrefs.
    /// Единственное место, где читаются/пишутся эти ключи, — сюда ходят и экран настроек,
    /// и пауза, и контроллеры. Чувствительность мыши ограничена диапазоном 0.2–3.
    /// </summary>
    public static class GameSettings
    {
        /// <summary>
        /// These key strings are what PlayerPrefs stores, so renaming one drops the value already
        /// saved under it.
        /// </summary>
        public const string KeyQuality = "opt_quality";
        public const string KeyFullscreen = "opt_fullscreen";
        public const string KeyResWidth = "opt_res_w";
        public const string KeyResHeight = "opt_res_h";
        public const string KeyMouse = "opt_mouse";
        public const string KeyInvertY = "opt_invert_y";
        public const string KeyDeveloper = "opt_dev_mode";

        public const float MouseMin = 0.2f, MouseMax = 3f;
        public const int MinResolutionWidth = 1024;

        public static float MouseSensitivity
        {
            // The value is clamped both on read and on write, so a stored value outside range
            // still comes back within 0.2..3; the default is 1.
            get => Mathf.Clamp(PlayerPrefs.GetFloat(KeyMouse, 1f), MouseMin, MouseMax);
            set => PlayerPrefs.SetFloat(KeyMouse, Mathf.Clamp(value, MouseMin, MouseMax));
        }

        public static bool InvertY
        {
            get => PlayerPrefs.GetInt(KeyInvertY, 0) != 0;
            set => PlayerPrefs.SetInt(KeyInvertY, value ? 1 : 0);
        }

        public static bool DeveloperMode
        {
            get => PlayerPrefs.GetInt(KeyDeveloper, 0) != 0;
            set => PlayerPrefs.SetInt(KeyDeveloper, value ? 1 : 0);
        }

        /// <summary>Имена качеств графики проекта (Project Settings → Quality).</summary>
        public static string[] QualityNames => QualitySettings.names;

        public static int QualityLevel
        {
            // The getter reports the engine's live quality level, not the stored key.
            get => QualitySettings.GetQualityLevel();
            set
            {
                // The index is clamped to the defined levels; with three names, 5 becomes 2.
                // Passing true also applies the expensive changes.
                int idx = Mathf.Clamp(value, 0, QualitySettings.names.Length - 1);
                QualitySettings.SetQualityLevel(idx, true);
                PlayerPrefs.SetInt(KeyQuality, idx);
            }
        }

        /// <summary>Полноэкранный режим; если настройка никогда не задавалась — текущее состояние экрана.</summary>
        public static bool Fullscreen
        {
            get => PlayerPrefs.HasKey(KeyFullscreen)
                ? PlayerPrefs.GetInt(KeyFullscreen) != 0
                : Screen.fullScreen;
            set
            {
                // ApplyScreen reads back both Resolution and Fullscreen, so changing either one
                // applies the pair together.
                PlayerPrefs.SetInt(KeyFullscreen, value ? 1 : 0);
                ApplyScreen();
            }
        }

        public static Vector2Int Resolution
        {
            get => PlayerPrefs.HasKey(KeyResWidth) && PlayerPrefs.HasKey(KeyResHeight)
                ? new Vector2Int(PlayerPrefs.GetInt(KeyResWidth), PlayerPrefs.GetInt(KeyResHeight))
                : new Vector2Int(Screen.width, Screen.height);
            set
            {
                PlayerPrefs.SetInt(KeyResWidth, value.x);
                PlayerPrefs.SetInt(KeyResHeight, value.y);
                ApplyScreen();
            }
        }

        /// <summary>
        /// Разрешения монитора, отсортированные, без дублей и не уже <see cref="MinResolutionWidth"/>.
        /// Текущее сохранённое разрешение попадает в список принудительно, даже если монитор его не предлагает.
        /// </summary>
        public static List<Vector2Int> AvailableResolutions()
        {
            var list = new List<Vector2Int>();
            foreach (var r in Screen.resolutions)
            {
                var v = new Vector2Int(r.width, r.height);
                // Refresh-rate variants repeat the same width and height, so duplicates are
                // skipped; widths under 1024 are dropped.
                if (v.x >= MinResolutionWidth && !list.Contains(v)) list.Add(v);
            }
            var res = Resolution;
            // The current resolution is added so the settings list can always select it.
            if (!list.Contains(res)) list.Add(res);
            // The list is sorted by width, then by height.
            list.Sort((a, b) => a.x != b.x ? a.x.CompareTo(b.x) : a.y.CompareTo(b.y));
            return list;
        }

        public static void ApplyScreen()
        {
            var res = Resolution;
            // Fullscreen uses exclusive mode; otherwise the game runs windowed.
            Screen.SetResolution(res.x, res.y, Fullscreen ? FullScreenMode.ExclusiveFullScreen : FullScreenMode.Windowed);
        }

        public static void ApplyOnStartup()
        {
            if (PlayerPrefs.HasKey(KeyQuality))
                QualitySettings.SetQualityLevel(
                    Mathf.Clamp(PlayerPrefs.GetInt(KeyQuality), 0, QualitySettings.names.Length - 1), true);
            // If only fullscreen was saved, Resolution falls back to the current screen size when
            // the screen is applied.
            if (PlayerPrefs.HasKey(KeyResWidth) || PlayerPrefs.HasKey(KeyFullscreen)) ApplyScreen();
        }

        public static void Save() => PlayerPrefs.Save();
    }
}
