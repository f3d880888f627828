using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LastRide.UI
{
    /// <summary>
    /// The line at the bottom of the screen that says what the next key will do: [E] Liguoti
    /// saugiklius, [F] Skiesti, [Tab] Žemėlapis.
    ///
    /// Any system can raise a prompt on its own terms, and the claim with the highest
    /// priority is the one shown.
    /// </summary>
    public static class InteractionPrompt
    {
        private struct Entry
        {
            public string text;
            public int priority;
            public float expiresAt;
        }

        /// <summary>
        /// One claim per owner; showing again replaces that owner's claim.
        /// </summary>
        private static readonly Dictionary<object, Entry> Entries = new Dictionary<object, Entry>();

        /// <summary>A key glyph in brackets — the house style of every prompt in the game.</summary>
        public static string Key(string key, string action) => $"[{key}] {action}";

        /// <summary>
        /// Say what the next press will do. A higher priority wins. A positive
        /// <paramref name="duration"/> makes the claim lapse on its own; a plain prompt holds
        /// until the owner says otherwise. Null or empty text withdraws the owner's prompt.
        /// </summary>
        public static void Show(object owner, string text, int priority = 0, float duration = 0f)
        {
            // A null owner claims nothing, and Hide ignores null.
            if (owner == null || string.IsNullOrEmpty(text)) { Hide(owner); return; }
            Entries[owner] = new Entry
            {
                text = text,
                priority = priority,
                expiresAt = duration > 0f ? Time.unscaledTime + duration : float.PositiveInfinity,
            };
        }

        /// <summary>Withdraw owner's prompt. Safe to call when none is claimed.</summary>
        public static void Hide(object owner)
        {
            if (owner != null) Entries.Remove(owner);
        }

        /// <summary>The text to display right now, or null when nothing asks to be said.</summary>
        public static string Current
        {
            // Reading this drops lapsed claims, so it changes state.
            get
            {
                string best = null;
                // The comparison is strict, so a claim at int.MinValue is never chosen. On equal
                // priority, the entry the enumeration meets first wins.
                int bestPriority = int.MinValue;
                float now = Time.unscaledTime;
                // Lapsed claims are collected and dropped after the scan.
                List<object> lapsed = null;
                foreach (KeyValuePair<object, Entry> kv in Entries)
                {
                    // A claim is still shown at the exact instant it expires.
                    if (kv.Value.expiresAt < now) { (lapsed ??= new List<object>()).Add(kv.Key); continue; }
                    if (kv.Value.priority > bestPriority)
                    {
                        bestPriority = kv.Value.priority;
                        best = kv.Value.text;
                    }
                }
                if (lapsed != null) foreach (object owner in lapsed) Entries.Remove(owner);
                return best;
            }
        }

        /// <summary>
        /// Clears claims left over from a previous play session when the domain is not reloaded.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Reset() => Entries.Clear();
    }

    /// <summary>
    /// The screen half of <see cref="InteractionPrompt"/>: a line of text at the bottom of the
    /// screen on a canvas of its own, fading in while there is a prompt and out when there is none.
    /// </summary>
    public sealed class InteractionPromptView : MonoBehaviour
    {
        public float fadeSpeed = 8f;
        public float bottomOffset = 150f;
        public float fontSize = 34f;
        public Color color = new Color(1f, 0.93f, 0.80f, 0.95f);

        private CanvasGroup _group;
        private TextMeshProUGUI _label;
        private string _shown = "";

        private void Awake()
        {
            var canvasGo = new GameObject("PromptCanvas");
            canvasGo.transform.SetParent(transform, false);
            Canvas canvas = canvasGo.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 50; // above the Hud's 30
            var scaler = canvasGo.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.matchWidthOrHeight = 0.5f;

            _group = canvasGo.AddComponent<CanvasGroup>();
            _group.alpha = 0f;
            _group.blocksRaycasts = false;
            _group.interactable = false;

            var textGo = new GameObject("PromptText");
            textGo.transform.SetParent(canvasGo.transform, false);
            _label = textGo.AddComponent<TextMeshProUGUI>();
            _label.alignment = TextAlignmentOptions.Center;
            // fontSize, color and bottomOffset are read only here; fadeSpeed is read every frame.
            _label.fontSize = fontSize;
            _label.color = color;
            _label.raycastTarget = false;
            _label.outlineWidth = 0.22f;
            _label.outlineColor = new Color32(28, 24, 38, 255);
            _label.textWrappingMode = TextWrappingModes.NoWrap;
            RectTransform rt = _label.rectTransform;
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0f);
            rt.pivot = new Vector2(0.5f, 0f);
            rt.anchoredPosition = new Vector2(0f, bottomOffset);
            rt.sizeDelta = new Vector2(1200f, 60f);
        }

        private void Update()
        {
            string text = InteractionPrompt.Current;
            // An empty prompt keeps the old label, so the last text fades out instead of
            // vanishing.
            if (!string.IsNullOrEmpty(text) && text != _shown)
            {
                _shown = text;
                _label.text = text;
            }
            float target = string.IsNullOrEmpty(text) ? 0f : 1f;
            // At a fadeSpeed of 8, a full fade takes an eighth of a second.
            _group.alpha = Mathf.MoveTowards(_group.alpha, target, fadeSpeed * Time.unscaledDeltaTime);
        }
    }
}
