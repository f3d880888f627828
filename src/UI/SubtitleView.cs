/*
 * Shows subtitles for audio-log lines on a screen overlay, driven by events on the EventBus.
 * OnLine stores the new text and restarts its age, and OnLine with empty text or OnFinished only
 * clears the wish to show it. Update fades the group toward that wish, gated by the PlayerPrefs
 * toggle. During the first glitchSeconds of a line it replaces letters with noise glyphs and
 * jitters and flickers the text, and the effect dies out quadratically.
 */
using System.Text;
using LastRide.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LastRide.UI
{
    /// <summary>
    /// Субтитры аудиозаписей: показывает текущую строку, проявляет и гасит её, в начале строки
    /// искажает глиф-шумом. Включение хранится в PlayerPrefs (opt_subtitles, 1/0).
    /// </summary>
    public sealed class SubtitleView : MonoBehaviour
    {
        public const string PrefKey = "opt_subtitles";
        public static bool Enabled
        {
            // Read from PlayerPrefs on every access, with a default of on, so a change takes
            // effect on the next frame.
            get => PlayerPrefs.GetInt(PrefKey, 1) != 0;
            set => PlayerPrefs.SetInt(PrefKey, value ? 1 : 0);
        }

        private CanvasGroup _group;
        private TextMeshProUGUI _label;
        private RectTransform _rt;
        private string _target = string.Empty;
        private Vector2 _basePos;

        private static readonly Color TextColor = new Color(0.92f, 0.95f, 0.86f, 1f);
        private static readonly Color OutlineColor = new Color32(0x16, 0x1A, 0x1E, 0xFF);
        private const string NoiseGlyphs = "#%&*+=/<>?|~";

        private GameBalance.SubtitleSettings _fallback;
        private GameBalance.SubtitleSettings Cfg
        {
            get
            {
                GameManager gm = GameManager.Instance;
                if (gm != null && gm.Balance != null) return gm.Balance.subtitles;
                return _fallback ?? (_fallback = new GameBalance.SubtitleSettings());
            }
        }
        private System.Text.StringBuilder _sb = new System.Text.StringBuilder(128);
        private float _lineAge;
        private bool _wantVisible;

        private void Awake()
        {
            var canvasObj = new GameObject("SubtitleCanvas");
            canvasObj.transform.SetParent(transform, false);
            var canvas = canvasObj.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 60;
            var scaler = canvasObj.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.matchWidthOrHeight = 0.5f;

            _group = canvasObj.AddComponent<CanvasGroup>();
            _group.alpha = 0f;
            _group.blocksRaycasts = false;
            _group.interactable = false;

            var textObj = new GameObject("SubtitleText");
            textObj.transform.SetParent(canvasObj.transform, false);
            _label = textObj.AddComponent<TextMeshProUGUI>();
            _label.alignment = TextAlignmentOptions.Bottom;
            // Font size and bottom offset are read once, in Awake. Later changes to the settings
            // do not move or resize the label.
            _label.fontSize = Cfg.fontSize;
            _label.color = TextColor;
            _label.raycastTarget = false;
            _label.outlineWidth = 0.25f;
            _label.outlineColor = OutlineColor;
            _label.textWrappingMode = TextWrappingModes.Normal; // абзац влезает на пару строк
            // Rich text is off, so tag characters in a line and the noise glyphs appear literally.
            _label.richText = false;

            _rt = _label.rectTransform;
            _rt.anchorMin = _rt.anchorMax = new Vector2(0.5f, 0f);
            _rt.pivot = new Vector2(0.5f, 0f);
            _basePos = new Vector2(0f, Cfg.bottomOffset);
            _rt.anchoredPosition = _basePos;
            _rt.sizeDelta = new Vector2(1400f, 130f);
        }

        private void OnEnable()
        {
            // Subscribed in OnEnable and unsubscribed in OnDisable as a pair, so a disabled view
            // gets no events.
            EventBus<AudioLogLineChanged>.Subscribe(OnLine);
            EventBus<AudioLogFinished>.Subscribe(OnFinished);
        }

        private void OnDisable()
        {
            EventBus<AudioLogLineChanged>.Unsubscribe(OnLine);
            EventBus<AudioLogFinished>.Unsubscribe(OnFinished);
        }

        private void OnLine(AudioLogLineChanged e)
        {
            // пустая строка — субтитры тают
            if (string.IsNullOrEmpty(e.Text)) { _wantVisible = false; return; }
            // An empty line only hides the label and leaves _target alone, so the previous text
            // stays on screen while it fades.
            _target = e.Text;
            _lineAge = 0f;
            _wantVisible = true;
        }

        private void OnFinished(AudioLogFinished e) => _wantVisible = false;

        private void Update()
        {
            GameBalance.SubtitleSettings cfg = Cfg;
            float dt = Time.unscaledDeltaTime;

            bool show = _wantVisible && Enabled;
            // Alpha moves at fadeSpeed per second. For example, a speed of 4 fades fully in or out
            // in 0.25 s.
            _group.alpha = Mathf.MoveTowards(_group.alpha, show ? 1f : 0f, cfg.fadeSpeed * dt);
            // When the label is invisible the line age does not advance, so a line that appears
            // later still starts with the full glitch.
            if (_group.alpha <= 0.001f) return;

            _lineAge += dt;

            // в начале строки глиф-шум и дрожь затухают за glitchSeconds
            float t = cfg.glitchSeconds > 0f ? Mathf.Clamp01(1f - _lineAge / cfg.glitchSeconds) : 0f;
            float chance = t * t; // доля букв с чужими глифами; пробелы не искажаем

            // Once chance drops to 0.01, when t reaches 0.1, the exact text is shown without
            // noise.
            _label.text = chance > 0.01f ? Scramble(_target, chance) : _target;

            Vector2 jitter = chance > 0.01f
                ? new Vector2(Random.Range(-1f, 1f), Random.Range(-1f, 1f)) * (cfg.glitchJitterPixels * chance)
                : Vector2.zero;
            _rt.anchoredPosition = _basePos + jitter;

            // общая мерцалка прозрачности + провалы во время глитча
            float flicker = 1f - cfg.flickerAmount * Mathf.PerlinNoise(Time.unscaledTime * 18f, 0.37f);
            float dropout = 1f - 0.5f * chance * Random.value;
            // PerlinNoise gives about 0..1, so flicker dims the text by up to flickerAmount.
            // Dropout removes up to half of chance at random, and the result multiplies with the
            // group alpha.
            _label.alpha = flicker * dropout;
        }

        private string Scramble(string text, float chance)
        {
            _sb.Clear();
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                // Only the plain space character is exempt. Every other character is replaced with
                // probability chance, using a glyph picked uniformly, since the upper bound of the
                // integer Random.Range is exclusive.
                if (c != ' ' && Random.value < chance)
                    _sb.Append(NoiseGlyphs[Random.Range(0, NoiseGlyphs.Length)]);
                else
                    _sb.Append(c);
            }
            // The builder is reused between frames, but a new string is still built on every call.
            return _sb.ToString();
        }
    }
}
