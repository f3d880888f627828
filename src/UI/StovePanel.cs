/*
 * Builds and drives an overlay panel for feeding fuel into the stove, shown only while the player
 * is in the van and the spark burns in the stove. Update gates opening on that state, toggles the
 * panel on the stove key and turns number keys into TryThrow calls while it is open.
 * AnimateAndRefresh runs every frame after that, so the fade and the flap keep moving even after
 * the panel is forced shut. BuildUi creates the whole hierarchy once in Awake and caches the
 * pieces in fields that AnimateAndRefresh rewrites each frame. SetOpen is the single point that
 * changes IsOpen, so every change publishes StoveFlapChanged exactly once.
 */
using LastRide.Core;
using LastRide.Fire;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LastRide.UI
{
    /// <summary>
    /// Три кнопки кидания в печку. Открывается клавишей печки, пока печка горит;
    /// при открытии и закрытии публикуется <see cref="StoveFlapChanged"/>.
    /// </summary>
    public sealed class StovePanel : MonoBehaviour
    {
        /// <summary>
        /// The panel is 470 tall. The rows start 262 below its top and step down by 60, each 54
        /// tall, which leaves a 6 px gap between rows.
        /// </summary>
        private const float PanelWidth = 400f;
        private const float WindowHeight = 110f;
        private const float RowHeight = 54f;

        private CanvasGroup _group;
        private RectTransform _panel;
        private RectTransform _flap;
        private RectTransform _reserveFill;
        private Image _glow;
        private TextMeshProUGUI _reserveLabel, _reserveSeconds;
        private Image _reserveFillImage;
        private readonly Image[] _rowBg = new Image[3];
        private readonly TextMeshProUGUI[] _rowName = new TextMeshProUGUI[3];
        private readonly TextMeshProUGUI[] _rowCount = new TextMeshProUGUI[3];
        private readonly TextMeshProUGUI[] _rowBonus = new TextMeshProUGUI[3];
        /// <summary>
        /// Per-row pulse strengths in 0..1. TryThrow sets one of them to 1 and AnimateAndRefresh
        /// fades it back to 0 at 4 per second, about 0.25 s.
        /// </summary>
        private readonly float[] _flash = new float[3];
        private readonly float[] _deny = new float[3];

        /// <summary>
        /// Animated open amount in 0..1 that eases toward IsOpen. IsOpen changes at once, while
        /// this value trails it.
        /// </summary>
        private float _open;

        private GameBalance.PresentationSettings _fallback;
        private GameBalance.PresentationSettings Presentation
        {
            get
            {
                GameManager gm = GameManager.Instance;
                if (gm != null && gm.Balance != null) return gm.Balance.presentation;
                // With no GameManager or no balance data, a default settings object is created
                // once and reused, so the flap duration always has a value.
                return _fallback ?? (_fallback = new GameBalance.PresentationSettings());
            }
        }

        public bool IsOpen { get; private set; }
        public float OpenProgress => _open;

        private static readonly Color TextColor = new Color(1f, 0.93f, 0.8f, 0.96f);
        private static readonly Color DimColor = new Color(1f, 0.93f, 0.8f, 0.40f);
        private static readonly Color WarnColor = new Color(1f, 0.28f, 0.18f, 1f);
        private static readonly Color RowColor = new Color(1f, 0.85f, 0.6f, 0.08f);
        private static readonly Color FlashColor = new Color(1f, 0.8f, 0.4f, 0.5f);
        private static readonly Color DenyColor = new Color(1f, 0.2f, 0.15f, 0.45f);

        private void Awake() => BuildUi();

        private void Update()
        {
            GameManager gm = GameManager.Instance;

            // Открыть можно только при горящей печке.
            if (gm != null && gm.IsGameplayActive
                && gm.PlayerMode == PlayerMode.InVan
                && gm.Spark.IsLit
                && gm.Spark.Source == FireSourceKind.Stove)
            {
                // When the fire leaves the stove or the van, the else branch forces the panel
                // shut. Without it the panel would stay open over a fire it no longer controls.
                if (GameInput.StovePressed) SetOpen(!IsOpen);

                if (IsOpen)
                {
                    int slot = GameInput.FuelSlotPressed;
                    if (slot > 0) TryThrow(slot);
                }
            }
            else if (IsOpen)
            {
                SetOpen(false);
            }

            AnimateAndRefresh(gm);
        }

        /// <summary>
        /// Меняет видимость и публикует событие заслонки.
        /// </summary>
        public void SetOpen(bool open)
        {
            // Returns early when nothing changes, so repeated calls with the same value publish no
            // duplicate events.
            if (IsOpen == open) return;
            IsOpen = open;
            EventBus<StoveFlapChanged>.Publish(new StoveFlapChanged { Open = open });
        }

        /// <summary>
        /// Кинуть в печку топливо из слота 1..3. False — если бросить не удалось.
        /// </summary>
        public bool TryThrow(int slot)
        {
            GameManager gm = GameManager.Instance;
            GameConfig c = GameConfig.Load();
            // Rejects slots outside 1..3 and slots beyond the configured fuel types. No pulse is
            // set in that case, so the row does not shake.
            if (gm == null || c == null || slot < 1 || slot > 3 || slot > c.fuelTypes.Length) return false;

            // The spark decides whether the throw succeeds. A successful throw flashes the row
            // warm, and a refusal shakes it red.
            bool ok = gm.Spark.ThrowFuel(c.fuelTypes[slot - 1]);
            if (ok) _flash[slot - 1] = 1f;
            else _deny[slot - 1] = 1f;
            return ok;
        }

        private void AnimateAndRefresh(GameManager gm)
        {
            // Uses unscaled time, so the panel animates even when the time scale is 0.
            float dt = Time.unscaledDeltaTime;
            // The duration is clamped to at least 0.05 s, which avoids dividing by zero. With 0.25
            // s the value crosses from 0 to 1 in 0.25 s of real time.
            float dur = Mathf.Max(0.05f, Presentation.stoveFlapSeconds);
            _open = Mathf.MoveTowards(_open, IsOpen ? 1f : 0f, dt / dur);
            // Smoothstep easing, 3t² − 2t³. For example, t = 0.25 gives e ≈ 0.156 and t = 0.5
            // gives e = 0.5.
            float e = _open * _open * (3f - 2f * _open);

            // Alpha doubles the open amount, so the panel is fully opaque once it is half open.
            _group.alpha = Mathf.Clamp01(_open * 2f);
            _group.blocksRaycasts = false;
            // The panel slides in from the right edge, from x = 22 when closed to x = −48 when
            // open. The flap rises 114 px, more than the 110 px window, so the window mask clips
            // it out of sight.
            _panel.anchoredPosition = new Vector2(-48f + (1f - e) * 70f, 0f);
            _flap.anchoredPosition = new Vector2(0f, e * 114f);

            // While the panel is hidden, or without a GameManager, the text, the bar and the rows
            // are not refreshed. The row pulses also stop fading until the panel shows again.
            if (_open <= 0.001f || gm == null) return;

            SparkFire f = gm.Spark;
            GameConfig c = GameConfig.Load();

            // окно светится цветом огня печки
            SparkGlow g = SparkGlow.For(FireSourceKind.Stove);
            // When the stove has no glow source, brightness falls back to the fire fraction and
            // the colour to white. Each colour channel is scaled from 15% to 100% of the fire
            // colour.
            float lit = g != null ? g.Brightness : f.Fraction;
            Color sc = g != null ? g.CurrentColor : Color.white;
            _glow.color = new Color(sc.r * Mathf.Lerp(0.15f, 1f, lit), sc.g * Mathf.Lerp(0.15f, 1f, lit), sc.b * Mathf.Lerp(0.15f, 1f, lit), 1f);

            bool embers = f.State == SparkState.Embers;
            float frac = embers ? f.EmbersFraction : f.Fraction;
            // Only the right anchor moves, so the fill width is the fraction of the bar. For
            // example, 0.4 fills 40%.
            _reserveFill.anchorMax = new Vector2(Mathf.Clamp01(frac), 1f);
            // While the fire smoulders, the bar and the label pulse with a sine at 10 rad/s, about
            // a 0.63 s period.
            float blink = embers ? 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 10f) : 1f;
            _reserveFillImage.color = embers
                ? Color.Lerp(new Color(0.40f, 0.05f, 0.03f), WarnColor, blink)
                : Color.Lerp(new Color(0.90f, 0.55f, 0.20f), new Color(1f, 0.80f, 0.45f), f.Fraction);
            _reserveLabel.text = embers ? "Тлеет!" : "Запас огня";
            _reserveLabel.color = embers ? Color.Lerp(DimColor, WarnColor, blink) : TextColor;
            _reserveSeconds.text = embers ? $"{f.EmbersLeft:0} с" : $"{f.Reserve:0} с";

            for (int i = 0; i < 3; i++)
            {
                // A row with no configured fuel shows a dash and a count of zero.
                var fuel = c != null && i < c.fuelTypes.Length ? c.fuelTypes[i] : null;
                int have = fuel != null ? gm.Inventory.Count(fuel) : 0;

                _rowName[i].text = fuel != null ? $"[{i + 1}]  {fuel.displayName}" : "—";
                _rowCount[i].text = "×" + have;
                _rowBonus[i].text = fuel != null ? $"+{fuel.burnSeconds:0} с" : "";

                bool has = have > 0;
                _rowName[i].color = has ? TextColor : DimColor;
                _rowCount[i].color = has ? TextColor : DimColor;
                _rowBonus[i].color = has ? new Color(1f, 0.75f, 0.4f, 0.9f) : DimColor;

                _flash[i] = Mathf.MoveTowards(_flash[i], 0f, dt * 4f);
                _deny[i] = Mathf.MoveTowards(_deny[i], 0f, dt * 4f);
                Color fill = RowColor;
                fill = Color.Lerp(fill, FlashColor, _flash[i]);
                fill = Color.Lerp(fill, DenyColor, _deny[i]);
                _rowBg[i].color = fill;
                // The shake moves the row sideways only, with an amplitude of 6·deny px that dies
                // out with the pulse. Y is taken again from RowY so the row stays on its line.
                _rowBg[i].rectTransform.anchoredPosition = new Vector2(Mathf.Sin(_deny[i] * 30f) * 6f * _deny[i], RowY(i));
            }
        }

        /// <summary>
        /// Shared by BuildUi and AnimateAndRefresh, so a row keeps the same vertical position while
        /// it shakes. Row Y values are −262, −322 and −382.
        /// </summary>
        private static float RowY(int i) => -262f - i * 60f;

        private void BuildUi()
        {
            var cobj = new GameObject("StovePanelCanvas");
            cobj.transform.SetParent(transform, false);
            var canvas = cobj.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Sorting order 40 draws this panel under the subtitle canvas, which uses 60.
            canvas.sortingOrder = 40;
            var scaler = cobj.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.matchWidthOrHeight = 0.5f;

            _group = cobj.AddComponent<CanvasGroup>();
            // The panel starts fully transparent and never takes pointer input. It is driven only
            // by keys.
            _group.alpha = 0f; _group.interactable = false; _group.blocksRaycasts = false;

            _panel = NewRect("Panel", cobj.transform);
            // The panel is anchored and pivoted on its right edge, so the x offset is measured
            // from the right side of the screen.
            _panel.anchorMin = _panel.anchorMax = new Vector2(1f, 0.5f);
            _panel.pivot = new Vector2(1f, 0.5f);
            _panel.sizeDelta = new Vector2(PanelWidth, 470f);
            _panel.anchoredPosition = new Vector2(-48f, 0f);

            var plate = _panel.gameObject.AddComponent<Image>();
            plate.color = new Color(0.06f, 0.06f, 0.09f, 0.80f);
            plate.raycastTarget = false;

            AddText("Title", _panel, "Печка", 30f, TextAlignmentOptions.Center, TextColor,
                new Vector2(0f, -16f), new Vector2(PanelWidth, 40f));

            RectTransform win = NewRect("Window", _panel);
            SetTop(win, new Vector2(0f, -66f), new Vector2(360f, WindowHeight));
            // RectMask2D clips the flap to the window, so lifting the flap reveals the glow
            // underneath.
            win.gameObject.AddComponent<RectMask2D>();
            var winBg = win.gameObject.AddComponent<Image>();
            winBg.color = new Color(0.03f, 0.02f, 0.02f, 1f);
            winBg.raycastTarget = false;

            RectTransform gl = NewRect("Glow", win);
            Stretch(gl, 6f);
            _glow = gl.gameObject.AddComponent<Image>();
            _glow.color = new Color(0.20f, 0.10f, 0.05f, 1f);
            _glow.raycastTarget = false;

            _flap = NewRect("Flap", win);
            Stretch(_flap, 0f);
            var flapImg = _flap.gameObject.AddComponent<Image>();
            flapImg.color = new Color(0.17f, 0.17f, 0.20f, 1f);
            flapImg.raycastTarget = false;
            // Four dark ribs are laid on the flap from its bottom edge at y = 14, 38, 62 and 86.
            // Each rib is inset 12 px on both sides.
            for (int i = 0; i < 4; i++)
            {
                var rib = NewRect("Rib" + i, _flap);
                rib.anchorMin = new Vector2(0f, 0f);
                rib.anchorMax = new Vector2(1f, 0f);
                rib.pivot = new Vector2(0.5f, 0f);
                rib.sizeDelta = new Vector2(-24f, 5f);
                rib.anchoredPosition = new Vector2(0f, 14f + i * 24f);
                var im = rib.gameObject.AddComponent<Image>();
                im.color = new Color(0.10f, 0.10f, 0.12f, 1f);
                im.raycastTarget = false;
            }

            _reserveLabel = AddText("ReserveLabel", _panel, "Запас огня", 24f,
                TextAlignmentOptions.Left, TextColor, new Vector2(-80f, -190f), new Vector2(200f, 32f));
            _reserveSeconds = AddText("ReserveSeconds", _panel, "0 с", 24f,
                TextAlignmentOptions.Right, TextColor, new Vector2(100f, -190f), new Vector2(160f, 32f));

            RectTransform bar = NewRect("ReserveBar", _panel);
            SetTop(bar, new Vector2(0f, -226f), new Vector2(360f, 10f));
            var barBg = bar.gameObject.AddComponent<Image>();
            barBg.color = new Color(1f, 1f, 1f, 0.12f);
            barBg.raycastTarget = false;

            _reserveFill = NewRect("Fill", bar);
            _reserveFill.anchorMin = Vector2.zero;
            _reserveFill.anchorMax = Vector2.one;
            // The fill starts stretched over the whole bar with zero offsets, so its width later
            // follows anchorMax.x alone.
            _reserveFill.offsetMax = _reserveFill.offsetMin = Vector2.zero;
            _reserveFillImage = _reserveFill.gameObject.AddComponent<Image>();
            _reserveFillImage.raycastTarget = false;

            const int rows = 3;
            for (int i = 0; i < rows; i++)
            {
                RectTransform row = NewRect("Row" + (i + 1), _panel);
                SetTop(row, new Vector2(0f, RowY(i)), new Vector2(360f, RowHeight));
                _rowBg[i] = row.gameObject.AddComponent<Image>();
                _rowBg[i].color = RowColor;
                _rowBg[i].raycastTarget = false;

                _rowName[i] = AddText("Name", row, "", 26f, TextAlignmentOptions.Left, TextColor,
                    new Vector2(-95f, 0f), new Vector2(150f, RowHeight), true);
                _rowBonus[i] = AddText("Bonus", row, "", 22f, TextAlignmentOptions.Right, TextColor,
                    new Vector2(25f, 0f), new Vector2(90f, RowHeight), true);
                _rowCount[i] = AddText("Count", row, "", 28f, TextAlignmentOptions.Right, TextColor,
                    new Vector2(120f, 0f), new Vector2(100f, RowHeight), true);
            }

            AddText("Footer", _panel, "Tab — закрыть", 20f, TextAlignmentOptions.Center, DimColor,
                new Vector2(0f, -442f), new Vector2(PanelWidth, 28f));
        }

        private static RectTransform NewRect(string name, Transform parent)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        private static void SetTop(RectTransform rt, Vector2 pos, Vector2 size)
        {
            // Anchor and pivot sit at the top centre, so a negative y places the element that far
            // down from the parent's top.
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 1f);
            rt.pivot = new Vector2(0.5f, 1f);
            rt.anchoredPosition = pos;
            rt.sizeDelta = size;
        }

        private static void Stretch(RectTransform rt, float inset)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(inset, inset);
            rt.offsetMax = new Vector2(-inset, -inset);
        }

        private static TextMeshProUGUI AddText(string name, RectTransform parent, string text, float size,
            TextAlignmentOptions align, Color color, Vector2 pos, Vector2 box, bool middle = false)
        {
            RectTransform rt = NewRect(name, parent);
            // Row texts set middle to centre themselves vertically inside the row. All other texts
            // hang from the top of the panel.
            if (middle) rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            else rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 1f);
            rt.pivot = middle ? new Vector2(0.5f, 0.5f) : new Vector2(0.5f, 1f);
            rt.anchoredPosition = pos;
            rt.sizeDelta = box;

            var t = rt.gameObject.AddComponent<TextMeshProUGUI>();
            t.text = text;
            t.fontSize = size;
            t.alignment = align;
            t.color = color;
            t.raycastTarget = false;
            t.textWrappingMode = TextWrappingModes.NoWrap;
            return t;
        }
    }
}
