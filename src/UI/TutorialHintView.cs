/*
 * Builds a top-centre hint banner at runtime and shows text from TutorialHintRequested events,
 * hiding it on empty text or after an optional duration. Awake creates the overlay canvas,
 * background and label. OnHint sets the text, resizes the background and arms the timer. Update
 * fades the CanvasGroup linearly towards full or zero alpha, and the banner only shows while the
 * GameManager reports gameplay as active. All timing uses unscaled time, so time scaling does not
 * stall the timer or the fade.
 */
using LastRide.Core;
using static LastRide.Core.GameBalance;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LastRide.UI
{
    /// <summary>Tutorial hint banner: a translucent panel with centred text near the top of the screen
    /// that fades in while gameplay is active. Subscribes to TutorialHintRequested.</summary>
    public sealed class TutorialHintView : MonoBehaviour
    {
        static readonly Color TextColor = new Color(0.96f, 0.98f, 1f, 1f);
        static readonly Color BackgroundColor = new Color(0.05f, 0.07f, 0.11f, 0.78f);
        const float PaddingX = 28f, PaddingY = 10f;

        CanvasGroup _group;
        Image _background;
        TextMeshProUGUI _label;
        bool _show;
        /// <summary>
        /// A value of -1 means the hint has no automatic hide time.
        /// </summary>
        float _hideAt = -1f;
        TutorialSettings _fallback;

        /// <summary>
        /// Uses the tutorial settings from the GameManager's balance when it is available;
        /// otherwise it creates a default TutorialSettings once and caches it in _fallback.
        /// </summary>
        TutorialSettings Cfg
        {
            get
            {
                var gm = GameManager.Instance;
                if (gm != null && gm.Balance != null) return gm.Balance.tutorial;
                return _fallback ?? (_fallback = new TutorialSettings());
            }
        }

        void Awake()
        {
            var go = new GameObject("TutorialHintCanvas");
            go.transform.SetParent(transform, false);
            var canvas = go.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 55;
            var scaler = go.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.matchWidthOrHeight = 0.5f;

            _group = go.AddComponent<CanvasGroup>();
            // The group starts invisible and never takes clicks, so the banner cannot block UI
            // beneath it.
            _group.alpha = 0f;
            _group.blocksRaycasts = false;
            _group.interactable = false;

            var bg = new GameObject("HintBackground");
            bg.transform.SetParent(go.transform, false);
            _background = bg.AddComponent<Image>();
            _background.color = BackgroundColor;
            _background.raycastTarget = false;
            var rt = _background.rectTransform;
            rt.anchorMax = rt.anchorMin = new Vector2(0.5f, 1f);
            rt.pivot = new Vector2(0.5f, 1f);

            var txt = new GameObject("HintText");
            txt.transform.SetParent(go.transform, false);
            _label = txt.AddComponent<TextMeshProUGUI>();
            _label.alignment = TextAlignmentOptions.Top;
            _label.fontSize = Cfg.hintFontSize;
            _label.color = TextColor;
            _label.raycastTarget = false;
            _label.outlineWidth = 0.22f;
            _label.outlineColor = new Color32(24, 28, 40, 255);
            _label.textWrappingMode = TextWrappingModes.Normal;
            var lr = _label.rectTransform;
            lr.anchorMax = lr.anchorMin = new Vector2(0.5f, 1f);
            lr.pivot = new Vector2(0.5f, 1f);
            lr.anchoredPosition = new Vector2(0f, -Cfg.hintTopOffset);
            lr.sizeDelta = new Vector2(1300f, 100f);

            // The background top sits PaddingY above the label top, so the vertical padding added
            // in FitBackground frames the text evenly.
            _background.rectTransform.anchoredPosition = lr.anchoredPosition + new Vector2(0f, PaddingY);
        }

        void FitBackground()
        {
            // ForceMeshUpdate makes preferredWidth and preferredHeight reflect the text that was
            // just set.
            _label.ForceMeshUpdate();
            // The width is capped at the label's 1300 box plus padding on both sides. For example,
            // a preferred width of 900 and height of 40 give a background of 956 by 60.
            var w = Mathf.Min(_label.preferredWidth, 1300f) + PaddingX * 2f;
            var h = _label.preferredHeight + PaddingY * 2f;
            _background.rectTransform.sizeDelta = new Vector2(w, h);
        }

        void OnEnable() => EventBus<TutorialHintRequested>.Subscribe(OnHint);
        void OnDisable() => EventBus<TutorialHintRequested>.Unsubscribe(OnHint);

        void OnHint(TutorialHintRequested e)
        {
            if (string.IsNullOrEmpty(e.Text))
            {
                // Empty text clears _show but keeps the old text, which fades out.
                _show = false;
                return;
            }
            _label.text = e.Text;
            FitBackground();
            _show = true;
            // A duration of 0 or less keeps the hint until it is replaced or cleared. A duration
            // of 4 at unscaled time 10 hides it at 14.
            _hideAt = e.Duration > 0f ? Time.unscaledTime + e.Duration : -1f;
        }

        void Update()
        {
            var gm = GameManager.Instance;
            if (_show && _hideAt >= 0f && Time.unscaledTime >= _hideAt) _show = false;

            bool visible = _show && gm != null && gm.IsGameplayActive;
            // With a hintFadeSpeed of 4, a full fade in or out takes 0.25 seconds.
            _group.alpha = Mathf.MoveTowards(_group.alpha, visible ? 1f : 0f,
                Cfg.hintFadeSpeed * Time.unscaledDeltaTime);
        }
    }
}
