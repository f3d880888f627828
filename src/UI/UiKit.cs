/*
 * Static helpers that build uGUI elements in code with shared colours: overlay canvases scaled
 * from a 1920x1080 reference, plain rects, panels, outlined TextMeshPro labels, buttons, sliders
 * and cycle selectors. EnsureEventSystem finds or creates an EventSystem and binds its
 * InputSystemUIInputModule to the UI action map of GameInput.Asset. The builders nest: Rect
 * underlies Panel and Label, and the button, slider and cycle widgets are put together from those.
 * Select moves focus through the current EventSystem.
 */
using System;
using LastRide.Core;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace LastRide.UI
{
    /// <summary>Runtime UI construction helpers.</summary>
    public static class UiKit
    {
        public static readonly Color Accent = new Color(1f, 0.62f, 0.25f, 1f);        // warm amber
        public static readonly Color PanelColor = new Color(0.05f, 0.07f, 0.11f, 0.84f);
        public static readonly Color TextColor = new Color(0.96f, 0.98f, 1f, 1f);
        public static readonly Color DimColor = new Color(0.62f, 0.68f, 0.78f, 1f);
        public static readonly Color ButtonColor = new Color(0.06f, 0.09f, 0.14f, 0.82f);

        /// <summary>Hook that opens the settings menu.</summary>
        public static Action OpenSettings { get; set; }

        /// <summary>Ensures a UI EventSystem bound to the project's InputActionAsset (UI map) exists.
        /// New Input System has no fallback module, so every canvas needs one to react.</summary>
        public static void EnsureEventSystem(Transform parent)
        {
            // An existing EventSystem is reused; parent is only applied to a newly created one.
            var es = UnityEngine.Object.FindAnyObjectByType<EventSystem>();
            if (es == null)
            {
                var go = new GameObject("EventSystem");
                if (parent != null) go.transform.SetParent(parent, false);
                es = go.AddComponent<EventSystem>();
            }

            var module = es.GetComponent<InputSystemUIInputModule>();
            // The module is added only when absent, so repeated calls do not stack modules.
            if (module == null) module = es.gameObject.AddComponent<InputSystemUIInputModule>();

            var asset = GameInput.Asset;
            var ui = asset != null ? asset.FindActionMap("UI", false) : null;
            // Without an asset or a UI map, the module keeps its existing bindings and the method
            // returns early.
            if (ui == null) return;
            module.actionsAsset = asset;
            // Each action is looked up by name; an action that is not found leaves that slot null
            // instead of throwing.
            module.point = Ref(ui, "Point");
            module.leftClick = Ref(ui, "Click");
            module.rightClick = Ref(ui, "RightClick");
            module.middleClick = Ref(ui, "MiddleClick");
            module.scrollWheel = Ref(ui, "ScrollWheel");
            module.move = Ref(ui, "Navigate");
            module.submit = Ref(ui, "Submit");
            module.cancel = Ref(ui, "Cancel");
        }

        static InputActionReference Ref(InputActionMap map, string action)
        {
            var a = map.FindAction(action, false);
            return a != null ? InputActionReference.Create(a) : null;
        }

        public static Canvas CreateCanvas(Transform parent, string name, int sortingOrder)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            var canvas = go.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Between overlay canvases, a higher sortingOrder draws on top.
            canvas.sortingOrder = sortingOrder;
            var scaler = go.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            // A match of 0.5 blends width and height scaling, so at 3840x2160 the UI scales by 2.
            scaler.matchWidthOrHeight = 0.5f;
            // GraphicRaycaster lets selectables on this canvas receive pointer events.
            go.AddComponent<GraphicRaycaster>();
            return canvas;
        }

        public static RectTransform Rect(Transform parent, string name)
        {
            // Creating the object with typeof(RectTransform) makes the cast on return valid.
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        public static Image Panel(Transform parent, string name, Color color)
        {
            var img = Rect(parent, name).gameObject.AddComponent<Image>();
            img.color = color;
            return img;
        }

        public static TextMeshProUGUI Label(Transform parent, string text, float size, Color color,
            TextAlignmentOptions align = TextAlignmentOptions.Left,
            FontStyles style = FontStyles.Normal)
        {
            var t = Rect(parent, "Label").gameObject.AddComponent<TextMeshProUGUI>();
            t.text = text;
            t.fontSize = size;
            t.color = color;
            t.alignment = align;
            t.fontStyle = style;
            // Labels ignore raycasts, so pointer events reach the button or panel beneath them.
            t.raycastTarget = false;
            t.textWrappingMode = TextWrappingModes.Normal;
            t.outlineWidth = 0.16f;
            t.outlineColor = new Color32(14, 18, 28, 255);
            return t;
        }

        public static Button MakeButton(Transform parent, string text, float width, float height,
            UnityEngine.Events.UnityAction onClick, float fontSize = 34f)
        {
            var img = Panel(parent, "Button_" + text, ButtonColor);
            var rt = img.rectTransform;
            rt.sizeDelta = new Vector2(width, height);
            // The preferred sizes let layout groups that control child size keep the button at
            // width by height.
            var le = rt.gameObject.AddComponent<LayoutElement>();
            le.preferredWidth = width;
            le.preferredHeight = height;

            var btn = rt.gameObject.AddComponent<Button>();
            btn.targetGraphic = img;
            var colors = btn.colors;
            // Tints multiply the image colour, so components above 1 brighten the dark ButtonColor
            // towards amber on highlight and press.
            colors.normalColor = Color.white;
            colors.highlightedColor = new Color(1.9f, 1.25f, 0.8f, 1f);
            colors.selectedColor = new Color(1.9f, 1.25f, 0.8f, 1f);
            colors.pressedColor = new Color(2.2f, 1.4f, 0.8f, 1f);
            colors.disabledColor = new Color(0.6f, 0.6f, 0.6f, 0.55f);
            colors.fadeDuration = 0.08f;
            btn.colors = colors;
            if (onClick != null) btn.onClick.AddListener(onClick);

            var label = Label(rt, text, fontSize, TextColor);
            label.gameObject.name = "Text";
            var lr = label.rectTransform;
            lr.anchorMin = Vector2.zero; lr.anchorMax = Vector2.one;
            // The label fills the button, inset 34 on the left and 16 on the right.
            lr.offsetMin = new Vector2(34f, 0f); lr.offsetMax = new Vector2(-16f, 0f);
            label.alignment = TextAlignmentOptions.MidlineLeft;   // room left for the focus arrow (GTA-menu grammar)

            return btn;
        }

        public static Slider MakeSlider(Transform parent, float min, float max, float value,
            UnityEngine.Events.UnityAction<float> onChange, float width = 420f, float height = 44f)
        {
            var rt = Rect(parent, "Slider");
            rt.sizeDelta = new Vector2(width, height);
            var le = rt.gameObject.AddComponent<LayoutElement>();
            le.preferredWidth = width;
            le.preferredHeight = height;

            var bg = Panel(rt, "Background", ButtonColor);
            bg.rectTransform.anchorMin = new Vector2(0f, 0.32f);
            bg.rectTransform.anchorMax = new Vector2(1f, 0.68f);
            // The track spans the middle band of the slider height, from 0.32 to 0.68.
            bg.rectTransform.offsetMin = bg.rectTransform.offsetMax = Vector2.zero;

            var fillArea = Rect(rt, "Fill Area");
            fillArea.anchorMin = new Vector2(0f, 0.32f);
            fillArea.anchorMax = new Vector2(1f, 0.68f);
            fillArea.offsetMin = new Vector2(0f, 0f);
            fillArea.offsetMax = new Vector2(-12f, 0f);
            var fill = Panel(fillArea, "Fill", Accent);
            // A zero sizeDelta lets the Slider size the fill purely through the anchors it sets.
            fill.rectTransform.sizeDelta = Vector2.zero;

            var handleArea = Rect(rt, "Handle Slide Area");
            handleArea.anchorMin = Vector2.zero;
            handleArea.anchorMax = Vector2.one;
            handleArea.offsetMin = new Vector2(6f, 0f);
            handleArea.offsetMax = new Vector2(-6f, 0f);
            var handle = Panel(handleArea, "Handle", TextColor);
            // A height of 0 makes the handle follow its vertical anchors, which the Slider sets,
            // leaving it 18 wide.
            handle.rectTransform.sizeDelta = new Vector2(18f, 0f);

            var slider = rt.gameObject.AddComponent<Slider>();
            slider.fillRect = fill.rectTransform;
            slider.handleRect = handle.rectTransform;
            slider.targetGraphic = handle;
            slider.direction = Slider.Direction.LeftToRight;
            slider.minValue = min;
            slider.maxValue = max;
            // The initial value is applied without raising onValueChanged.
            slider.SetValueWithoutNotify(value);
            var sc = slider.colors;
            sc.highlightedColor = new Color(1f, 0.78f, 0.5f, 1f);
            sc.selectedColor = new Color(1f, 0.78f, 0.5f, 1f);
            sc.pressedColor = new Color(1f, 0.7f, 0.35f, 1f);
            slider.colors = sc;
            if (onChange != null) slider.onValueChanged.AddListener(onChange);
            return slider;
        }

        public static CycleSelector MakeCycle(Transform parent, UnityEngine.Events.UnityAction<int> onStep, out TextMeshProUGUI valueLabel,
            float width = 420f, float height = 54f)
        {
            var img = Panel(parent, "Cycle", ButtonColor);
            var rt = img.rectTransform;
            rt.sizeDelta = new Vector2(width, height);
            var le = rt.gameObject.AddComponent<LayoutElement>();
            le.preferredWidth = width;
            le.preferredHeight = height;

            var cycle = rt.gameObject.AddComponent<CycleSelector>();
            cycle.targetGraphic = img;
            var colors = cycle.colors;
            colors.normalColor = Color.white;
            colors.highlightedColor = new Color(1.9f, 1.25f, 0.8f, 1f);
            colors.selectedColor = new Color(1.9f, 1.25f, 0.8f, 1f);
            colors.pressedColor = new Color(2.2f, 1.4f, 0.8f, 1f);
            colors.fadeDuration = 0.08f;
            cycle.colors = colors;
            // The step direction is passed on to onStep; with a null onStep, steps do nothing.
            cycle.Step = d => onStep?.Invoke(d);

            valueLabel = Label(rt, "", 30f, TextColor, TextAlignmentOptions.Center);
            var vr = valueLabel.rectTransform;
            vr.anchorMin = Vector2.zero; vr.anchorMax = Vector2.one;
            // The value text is inset 46 on each side to clear the arrow glyphs placed 14 from the
            // edges.
            vr.offsetMin = new Vector2(46f, 0f); vr.offsetMax = new Vector2(-46f, 0f);

            var lArrow = Label(rt, "◄", 28f, DimColor, TextAlignmentOptions.MidlineLeft);
            var lr = lArrow.rectTransform;
            lr.anchorMin = Vector2.zero; lr.anchorMax = Vector2.one;
            lr.offsetMin = new Vector2(14f, 0f); lr.offsetMax = Vector2.zero;
            var rArrow = Label(rt, "►", 28f, DimColor, TextAlignmentOptions.MidlineRight);
            var rr = rArrow.rectTransform;
            rr.anchorMin = Vector2.zero; rr.anchorMax = Vector2.one;
            rr.offsetMin = Vector2.zero; rr.offsetMax = new Vector2(-14f, 0f);
            return cycle;
        }

        public static void Select(GameObject go)
        {
            // Does nothing when there is no current EventSystem or go is null.
            if (EventSystem.current != null && go != null) EventSystem.current.SetSelectedGameObject(go);
        }
    }
}
