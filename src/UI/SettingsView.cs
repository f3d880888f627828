/*
 * Builds a modal settings screen on the first Open and keeps it in sync with GameSettings,
 * SubtitleView and AudioManager, or with PlayerPrefs when no AudioManager exists. Awake publishes
 * Open through UiKit.OpenSettings so other menus can show this screen. Open refreshes the controls
 * from current values, shows the canvas and switches off other interactable Selectables; Close
 * saves the settings and restores exactly the Selectables it switched off. Control callbacks write
 * the new value straight into the settings, and Refresh re-reads everything so the labels show
 * what was stored. The static IsOpen and ClosedFrame expose the open state and the frame of the
 * last close.
 */
using System;
using System.Collections.Generic;
using LastRide.Audio;
using LastRide.Core;
using LastRide.Save;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace LastRide.UI
{
    /// <summary>Единый экран настроек (меню / пауза): звук по шинам, графика,
    /// мышь, инверсия, субтитры, режим разработчика. Открывается поверх под-меню;
    /// закрытие возвращает туда же.</summary>
    public sealed class SettingsView : MonoBehaviour
    {
        /// <summary>
        /// Static, so it reflects the shared open state; Open and Close check it first, which makes
        /// repeated calls no-ops.
        /// </summary>
        public static bool IsOpen { get; private set; }

        private const float RowHeight = 62f;
        private const float LabelWidth = 470f;
        private const float ControlWidth = 430f;

        /// <summary>
        /// Parallel to VolumeNames and to the slider and label arrays: index i in each refers to
        /// the same bus.
        /// </summary>
        static readonly AudioBus[] VolumeBuses =
        {
            AudioBus.Master, AudioBus.Music, AudioBus.SFX, AudioBus.Voice
        };

        static readonly string[] VolumeNames =
        {
            "Общая громкость", "Музыка", "Эффекты", "Голос"
        };

        private readonly List<Selectable> _disabledBehind = new List<Selectable>();
        private GameObject _root;
        private Button _back;
        /// <summary>
        /// Update ignores Escape in the frame recorded here, so an Escape press in the same frame
        /// that Open ran cannot also close the screen.
        /// </summary>
        private int _openedFrame = -1;

        private readonly Slider[] _volumeSliders = new Slider[VolumeBuses.Length];
        private readonly TextMeshProUGUI[] _volumeTexts = new TextMeshProUGUI[VolumeBuses.Length];
        private Slider _mouse;
        private TextMeshProUGUI _mouseText;
        private TextMeshProUGUI _quality;
        private TextMeshProUGUI _resolution;
        private TextMeshProUGUI _fullscreen;
        private TextMeshProUGUI _invert;
        private TextMeshProUGUI _subtitles;
        private TextMeshProUGUI _developer;
        private List<Vector2Int> _resolutions = new List<Vector2Int>();

        /// <summary>
        /// Stays -1 until the first close; other code can compare it with Time.frameCount to tell
        /// whether the screen closed this frame.
        /// </summary>
        public static int ClosedFrame { get; private set; } = -1;

        private void Awake()
        {
            UiKit.OpenSettings = Open;
            GameSettings.ApplyOnStartup();
        }

        private void OnDestroy()
        {
            // Delegate equality compares target and method, so only this instance's own
            // registration is cleared and a hook set by another instance is left alone.
            if (UiKit.OpenSettings == (Action)Open)
            {
                UiKit.OpenSettings = null;
            }
        }

        private void Update()
        {
            if (!IsOpen)
            {
                return;
            }

            var kb = Keyboard.current;
            // Keyboard.current is null when no keyboard is present; Escape handling is then
            // skipped.
            if (Time.frameCount != _openedFrame && kb != null
                && kb.escapeKey.wasPressedThisFrame)
            {
                Close();
            }
        }

        public void Open()
        {
            if (IsOpen)
            {
                return;
            }

            // The UI is built lazily on the first Open and reused afterwards; Build leaves it
            // inactive.
            if (_root == null)
            {
                Build();
            }

            // Refresh runs before the screen is shown; it uses SetValueWithoutNotify, so filling
            // the sliders does not fire OnVolume or OnMouse.
            Refresh();
            _root.SetActive(true);
            IsOpen = true;
            _openedFrame = Time.frameCount;

            // Экран модальный: всё, что под ним, неактивно.
            _disabledBehind.Clear();
            foreach (var s in Selectable.allSelectablesArray)
            {
                // Only Selectables that were interactable and lie outside this screen are disabled
                // and remembered, so Close re-enables those alone and leaves already-disabled
                // controls as they were.
                if (s != null && s.interactable && !s.transform.IsChildOf(_root.transform))
                {
                    s.interactable = false;
                    _disabledBehind.Add(s);
                }
            }

            UiKit.Select(_volumeSliders[0].gameObject);
        }

        public void Close()
        {
            if (!IsOpen)
            {
                return;
            }

            // Settings are persisted before the screen hides; the PlayerPrefs flush also covers
            // volumes written through the fallback path in OnVolume.
            GameSettings.Save();
            AudioManagerPrefsSave();
            _root.SetActive(false);
            IsOpen = false;
            ClosedFrame = Time.frameCount;
            foreach (var s in _disabledBehind)
            {
                // Selectables destroyed while the screen was open are skipped.
                if (s != null)
                {
                    s.interactable = true;
                }
            }

            _disabledBehind.Clear();
        }

        private static void AudioManagerPrefsSave()
        {
            PlayerPrefs.Save();
        }

        private void Build()
        {
            var canvas = UiKit.CreateCanvas(transform, "SettingsCanvas", 150);
            _root = canvas.gameObject;
            var dim = UiKit.Panel(canvas.transform, "Dim", new Color(0.02f, 0.03f, 0.06f, 0.92f)).rectTransform;
            dim.anchorMin = Vector2.zero;
            dim.anchorMax = Vector2.one;
            dim.offsetMax = dim.offsetMin = Vector2.zero;

            var title = UiKit.Label(dim, "Настройки", 68f, UiKit.TextColor, TextAlignmentOptions.Center,
                FontStyles.Bold).rectTransform;
            title.anchorMax = title.anchorMin = new Vector2(0.5f, 1f);
            title.pivot = new Vector2(0.5f, 1f);
            title.anchoredPosition = new Vector2(0f, -36f);
            title.sizeDelta = new Vector2(900f, 90f);

            // Колонка строк настроек.
            var col = UiKit.Rect(dim, "Rows");
            col.anchorMax = col.anchorMin = new Vector2(0.5f, 1f);
            col.pivot = new Vector2(0.5f, 1f);
            col.anchoredPosition = new Vector2(0f, -140f);
            col.sizeDelta = new Vector2(990f, 900f);
            var colLayout = col.gameObject.AddComponent<VerticalLayoutGroup>();
            colLayout.spacing = 6f;
            colLayout.childAlignment = TextAnchor.UpperCenter;
            colLayout.childControlWidth = colLayout.childControlHeight = false;
            colLayout.childForceExpandWidth = colLayout.childForceExpandHeight = false;

            for (int i = 0; i < VolumeBuses.Length; i++)
            {
                // A C# for-loop variable is shared by every lambda created in the loop; capturing
                // i would make every slider use index 4, past the end of the arrays.
                int idx = i;
                var row = Row(col, VolumeNames[i]);
                // The slider and its percentage label split ControlWidth: 430 − 96 = 334 for the
                // slider plus 96 for the label, and with the 470 label that fills the 900-wide
                // row.
                _volumeSliders[i] = UiKit.MakeSlider(row, 0f, 1f, 1f,
                    v => OnVolume(idx, v), ControlWidth - 96f, 54f);
                _volumeTexts[i] = UiKit.Label(row, "100%", 28f, UiKit.DimColor, TextAlignmentOptions.Right);
                SizeLabel(_volumeTexts[i], 96f);
            }

            // Графика.
            UiKit.MakeCycle(Row(col, "Качество графики"), d => StepQuality(d), out _quality,
                ControlWidth, 54f);
            UiKit.MakeCycle(Row(col, "Разрешение"), d => StepResolution(d), out _resolution,
                ControlWidth, 54f);
            // The fullscreen, invert and subtitle cycles ignore the step direction and simply
            // toggle.
            UiKit.MakeCycle(Row(col, "Полный экран"), _ =>
            {
                GameSettings.Fullscreen = !GameSettings.Fullscreen;
                Refresh();
            }, out _fullscreen, ControlWidth, 54f);

            // Управление.
            var mouseRow = Row(col, "Чувствительность мыши");
            // Range 0.2 to 3 with a default of 1; OnMouse rounds each value to one decimal.
            _mouse = UiKit.MakeSlider(mouseRow, 0.2f, 3f, 1f, OnMouse, ControlWidth - 96f, 54f);
            _mouseText = UiKit.Label(mouseRow, "×1.0", 28f, UiKit.DimColor, TextAlignmentOptions.Right);
            SizeLabel(_mouseText, 96f);
            UiKit.MakeCycle(Row(col, "Инверсия оси Y"), _ =>
            {
                GameSettings.InvertY = !GameSettings.InvertY;
                Refresh();
            }, out _invert, ControlWidth, 54f);

            // Интерфейс.
            UiKit.MakeCycle(Row(col, "Субтитры"), _ =>
            {
                SubtitleView.Enabled = !SubtitleView.Enabled;
                Refresh();
            }, out _subtitles, ControlWidth, 54f);
            UiKit.MakeCycle(Row(col, "Режим разработчика (F1–F5)"), _ => ToggleDeveloper(),
                out _developer, ControlWidth, 54f);

            var gm = GameManager.Instance;
            // Falls back to 36 when there is no GameManager or balance data.
            float fontSize = gm != null && gm.Balance != null
                ? gm.Balance.menu.buttonFontSize : 36f;
            var footer = UiKit.Rect(col, "BackRow");
            footer.sizeDelta = new Vector2(900f, 90f);
            var footLayout = footer.gameObject.AddComponent<LayoutElement>();
            footLayout.preferredWidth = 900f;
            footLayout.preferredHeight = 90f;
            var footH = footer.gameObject.AddComponent<HorizontalLayoutGroup>();
            footH.childAlignment = TextAnchor.MiddleCenter;
            footH.childControlWidth = footH.childControlHeight = false;
            footH.childForceExpandWidth = footH.childForceExpandHeight = false;
            _back = UiKit.MakeButton(footer, "Назад", 360f, 70f, Close, fontSize);

            _root.SetActive(false);
        }

        /// <summary>Строка: подпись слева + контрол справа.</summary>
        private static Transform Row(Transform parent, string label)
        {
            var row = UiKit.Rect(parent, "Row_" + label);
            row.sizeDelta = new Vector2(900f, RowHeight);
            var le = row.gameObject.AddComponent<LayoutElement>();
            le.preferredWidth = 900f;
            le.preferredHeight = RowHeight;
            var h = row.gameObject.AddComponent<HorizontalLayoutGroup>();
            h.childAlignment = TextAnchor.MiddleLeft;
            h.childControlWidth = h.childControlHeight = false;
            h.childForceExpandWidth = h.childForceExpandHeight = false;
            h.spacing = 0f;
            // Every row starts with the same fixed 470-wide label, so the controls line up in one
            // column.
            SizeLabel(UiKit.Label(row, label, 32f, UiKit.TextColor, TextAlignmentOptions.Left), LabelWidth);
            return row;
        }

        /// <summary>Фиксированная ширина текста без переноса строк.</summary>
        private static void SizeLabel(TextMeshProUGUI t, float width)
        {
            // NoWrap keeps a long label on a single line inside its fixed width.
            t.textWrappingMode = TextWrappingModes.NoWrap;
            t.rectTransform.sizeDelta = new Vector2(width, RowHeight);
            var le = t.gameObject.AddComponent<LayoutElement>();
            le.preferredWidth = width;
            le.preferredHeight = RowHeight;
        }

        private void Refresh()
        {
            var am = AudioManager.Instance;
            for (int i = 0; i < VolumeBuses.Length; i++)
            {
                // Without an AudioManager, the value comes from the bus's PlayerPrefs key, which
                // is the same key OnVolume writes in that case, and defaults to 1, shown as 100%.
                float v = am != null
                    ? am.GetUserVolume(VolumeBuses[i])
                    : PlayerPrefs.GetFloat(AudioBusInfo.PrefKeys[(int)VolumeBuses[i]], 1f);
                _volumeSliders[i].SetValueWithoutNotify(v);
                _volumeTexts[i].text = Mathf.RoundToInt(v * 100f) + "%";
            }

            string[] qualities = GameSettings.QualityNames;
            _quality.text = qualities.Length > 0
                ? qualities[Mathf.Clamp(GameSettings.QualityLevel, 0, qualities.Length - 1)] : "—";
            // The list is re-read on every Refresh, so StepResolution works on the current list.
            _resolutions = GameSettings.AvailableResolutions();
            var res = GameSettings.Resolution;
            _resolution.text = res.x + " × " + res.y;
            _fullscreen.text = GameSettings.Fullscreen ? "Вкл" : "Выкл";

            float sens = GameSettings.MouseSensitivity;
            _mouse.SetValueWithoutNotify(sens);
            _mouseText.text = "×" + sens.ToString("0.0");
            _invert.text = GameSettings.InvertY ? "Вкл" : "Выкл";
            _subtitles.text = SubtitleView.Enabled ? "Вкл" : "Выкл";
            _developer.text = GameSettings.DeveloperMode ? "Вкл" : "Выкл";
        }

        private void ToggleDeveloper()
        {
            bool on = !GameSettings.DeveloperMode;
            GameSettings.DeveloperMode = on;
            var gm = GameManager.Instance;
            // Turning the mode off also disables debug effects; in both directions the input
            // context is re-applied from the current game state and player mode.
            if (!on && gm != null)
            {
                gm.DisableDebugEffects();
            }

            if (gm != null)
            {
                GameInput.ApplyContext(gm.State, gm.PlayerMode);
            }

            Refresh();
        }

        private void OnVolume(int index, float v)
        {
            var am = AudioManager.Instance;
            if (am != null)
            {
                am.SetUserVolume(VolumeBuses[index], v);
            }
            else
            {
                PlayerPrefs.SetFloat(AudioBusInfo.PrefKeys[(int)VolumeBuses[index]], v);
            }

            // Rounds for the label only, e.g. 0.756 shows as 76%; the raw value has already been
            // stored.
            _volumeTexts[index].text = Mathf.RoundToInt(v * 100f) + "%";
        }

        private void OnMouse(float v)
        {
            // Rounds to one decimal to match the label, e.g. 1.37 → 13.7 → 14 → 1.4.
            v = Mathf.Round(v * 10f) / 10f;
            GameSettings.MouseSensitivity = v;
            _mouseText.text = "×" + v.ToString("0.0");
        }

        private void StepQuality(int d)
        {
            int count = GameSettings.QualityNames.Length;
            if (count == 0)
            {
                return;
            }

            // Adding count before the modulo keeps the result non-negative for d = −1: with 4
            // levels at level 0, (0 − 1 + 4) % 4 = 3 wraps to the last level.
            GameSettings.QualityLevel = (GameSettings.QualityLevel + d + count) % count;
            Refresh();
        }

        private void StepResolution(int d)
        {
            if (_resolutions.Count == 0)
            {
                return;
            }

            // IndexOf gives −1 when the current resolution is not in the list, and Max turns that
            // into 0; for example, with 5 entries, not found and d = +1, the result is index 1.
            int i = Mathf.Max(0, _resolutions.IndexOf(GameSettings.Resolution));
            GameSettings.Resolution = _resolutions[(i + d + _resolutions.Count) % _resolutions.Count];
            Refresh();
        }
    }
}
