/*
 * Shows the lamp fuel panel and handles throwing fuel into the lamp. Each frame, Update checks
 * whether the lamp can be used: gameplay is active, the player is on foot with the lamp, and the
 * spark is lit from the lamp. If not, the panel is forced closed; if so, R toggles it and, while
 * it is open, keys 1–3 go to TryThrow. TryThrow asks SparkFire.ThrowFuel to burn the configured
 * fuel type and starts a flash or deny timer for that row. Refresh runs on every frame to fade and
 * slide the panel toward IsOpen, and it updates the contents only while the panel is visible.
 * BuildUi creates the panel's own overlay canvas in Awake and stores the references that Refresh
 * writes to.
 */
using LastRide.Core;
using LastRide.Fire;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LastRide.UI
{
    /// <summary>
    /// Панель лампы по R: запас лампы (полоса и секунды, при тлении — мигающее «Тлеет!») и три
    /// строки топлива «[N] Имя +X с ×K». Клавиша 1–3 бросает топливо в лампу — строка
    /// вспыхивает, при отказе краснеет и дрожит; топлива нет — строка тускнеет.
    /// </summary>
    public sealed class LampPanel : MonoBehaviour
    {
        const int SlotCount = 3;
        const float PanelWidth = 360f;
        const float RowHeight = 52f;

        static readonly Color TextColor = new Color(1f, 0.93f, 0.8f, 0.96f);
        static readonly Color DimColor = new Color(1f, 0.93f, 0.8f, 0.4f);
        static readonly Color WarnColor = new Color(1f, 0.28f, 0.18f, 1f);
        static readonly Color RowColor = new Color(1f, 0.85f, 0.6f, 0.08f);
        static readonly Color FlashColor = new Color(1f, 0.8f, 0.4f, 0.5f);
        static readonly Color DenyColor = new Color(1f, 0.2f, 0.15f, 0.45f);

        CanvasGroup _group;
        RectTransform _panel;
        RectTransform _fill;
        Image _fillImage;
        TextMeshProUGUI _reserveLabel;
        TextMeshProUGUI _reserveSeconds;
        /// <summary>
        /// Visible amount from 0 to 1, lagging behind IsOpen; it drives the canvas alpha and the
        /// horizontal slide.
        /// </summary>
        float _open;
        /// <summary>
        /// Default settings, created lazily once, used when there is no GameManager or no Balance.
        /// </summary>
        GameBalance.LampHandSettings _fallback;

        readonly Image[] _rowBg = new Image[SlotCount];
        readonly TextMeshProUGUI[] _rowName = new TextMeshProUGUI[SlotCount];
        readonly TextMeshProUGUI[] _rowCount = new TextMeshProUGUI[SlotCount];
        readonly TextMeshProUGUI[] _rowBonus = new TextMeshProUGUI[SlotCount];
        /// <summary>
        /// Per-row timers set to 1 by TryThrow; Refresh decays them at 4 per second, so an effect
        /// lasts about 0.25 s.
        /// </summary>
        readonly float[] _flash = new float[SlotCount];
        readonly float[] _deny = new float[SlotCount];

        public bool IsOpen { get; private set; }

        GameBalance.LampHandSettings Cfg
        {
            get
            {
                GameManager gm = GameManager.Instance;
                if (gm != null && gm.Balance != null) return gm.Balance.lampHand;
                return _fallback ?? (_fallback = new GameBalance.LampHandSettings());
            }
        }

        void Awake()
        {
            BuildUi();
        }

        void Update()
        {
            GameManager gm = GameManager.Instance;
            // The lamp counts as usable only if all of these hold; a dim or extinguished spark, or
            // another fire source, closes the panel.
            bool usable = gm != null && gm.IsGameplayActive && gm.PlayerMode == PlayerMode.OnFootWithLamp
                          && gm.Spark.IsLit && gm.Spark.Source == FireSourceKind.Lamp;
            if (!usable)
            {
                IsOpen = false;
            }
            else
            {
                if (GameInput.LampPressed)
                {
                    IsOpen = !IsOpen;
                    // The tutorial is notified on every opening, not only the first.
                    if (IsOpen) gm.Tutorial.LampPanelOpened();
                }

                if (IsOpen)
                {
                    // Slots are numbered from 1, and 0 means no key was pressed this frame.
                    int slot = GameInput.FuelSlotPressed;
                    if (slot > 0) TryThrow(slot);
                }
            }

            Refresh(gm);
        }

        /// <summary>
        /// Takes slot 1–3 and uses config fuel type slot-1. An out-of-range slot, a slot missing
        /// from config, or no GameManager or config returns false with no flash or deny. It does
        /// not check IsOpen itself.
        /// </summary>
        public bool TryThrow(int slot)
        {
            GameManager gm = GameManager.Instance;
            GameConfig cfg = GameConfig.Load();
            if (gm == null || cfg == null || slot < 1 || slot > SlotCount || slot > cfg.fuelTypes.Length) return false;
            bool ok = gm.Spark.ThrowFuel(cfg.fuelTypes[slot - 1]);
            if (ok) _flash[slot - 1] = 1f;
            else _deny[slot - 1] = 1f;
            return ok;
        }

        void Refresh(GameManager gm)
        {
            float dt = Time.unscaledDeltaTime;
            // The step is dt divided by the fade time, with a floor of 0.05 s; with
            // panelFadeSeconds 0.2 and dt 0.016 the step is 0.08, so a full fade takes about 12–13
            // frames.
            _open = Mathf.MoveTowards(_open, IsOpen ? 1f : 0f, dt / Mathf.Max(0.05f, Cfg.panelFadeSeconds));
            _group.alpha = _open;
            // At _open 0 the panel sits 40 px to the right of its open position (-8 instead of
            // -48).
            _panel.anchoredPosition = new Vector2(-48f + (1f - _open) * 40f, 0f);
            // Returning here also stops the flash and deny timers from decaying while the panel is
            // hidden.
            if (_open <= 0.001f || gm == null) return;

            SparkFire spark = gm.Spark;
            GameConfig cfg = GameConfig.Load();
            bool embers = spark.State == SparkState.Embers;
            // While smouldering, the bar and seconds show the ember timer instead of the fuel
            // reserve.
            float fraction = embers ? spark.EmbersFraction : spark.Fraction;
            _fill.anchorMax = new Vector2(Mathf.Clamp01(fraction), 1f);
            // The pulse runs from 0 to 1 along a sine at 10 rad/s, about 1.6 Hz, on unscaled time.
            float pulse = embers ? 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 10f) : 1f;
            _fillImage.color = embers
                ? Color.Lerp(new Color(0.4f, 0.05f, 0.03f), WarnColor, pulse)
                : Color.Lerp(new Color(0.9f, 0.55f, 0.2f), new Color(1f, 0.8f, 0.45f), spark.Fraction);
            _reserveLabel.text = embers ? "Тлеет!" : "Запас лампы";
            _reserveLabel.color = embers ? Color.Lerp(DimColor, WarnColor, pulse) : TextColor;
            _reserveSeconds.text = embers ? $"{spark.EmbersLeft:0} с" : $"{spark.Reserve:0} с";

            for (int i = 0; i < SlotCount; i++)
            {
                // Rows beyond the configured fuel types show a dash and a count of 0, and are
                // drawn dim.
                FuelType t = cfg != null && i < cfg.fuelTypes.Length ? cfg.fuelTypes[i] : null;
                int have = t != null ? gm.Inventory.Count(t) : 0;
                _rowName[i].text = t != null ? $"[{i + 1}]  {t.displayName}" : "—";
                _rowCount[i].text = "×" + have;
                _rowBonus[i].text = t != null ? $"+{t.burnSeconds:0} с" : "";

                bool available = have > 0;
                _rowName[i].color = available ? TextColor : DimColor;
                _rowCount[i].color = available ? TextColor : DimColor;
                _rowBonus[i].color = available ? new Color(1f, 0.75f, 0.4f, 0.9f) : DimColor;

                _flash[i] = Mathf.MoveTowards(_flash[i], 0f, dt * 4f);
                _deny[i] = Mathf.MoveTowards(_deny[i], 0f, dt * 4f);
                // Flash is blended first and deny on top of it, so a deny outweighs a flash when
                // both are active.
                _rowBg[i].color = Color.Lerp(Color.Lerp(RowColor, FlashColor, _flash[i]), DenyColor, _deny[i]);
                // The shake amplitude shrinks with deny; at deny 0.5 the offset is sin(15)·6·0.5 ≈
                // 1.95 px, and at 0 the row is back at its own Y.
                _rowBg[i].rectTransform.anchoredPosition = new Vector2(Mathf.Sin(_deny[i] * 30f) * 6f * _deny[i], RowY(i));
            }
        }

        /// <summary>
        /// Rows sit at -128, -186 and -244 from the panel top; at 52 px high this leaves 6 px gaps,
        /// and the last row ends at -296, above the footer at -312.
        /// </summary>
        static float RowY(int i) => -128f - i * 58f;

        void BuildUi()
        {
            var canvasGo = new GameObject("LampPanelCanvas");
            canvasGo.transform.SetParent(transform, false);
            Canvas canvas = canvasGo.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 40;
            CanvasScaler scaler = canvasGo.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.matchWidthOrHeight = 0.5f;
            _group = canvasGo.AddComponent<CanvasGroup>();
            _group.alpha = 0f;
            _group.interactable = false;
            // The panel takes no pointer input; all of its control comes through GameInput in
            // Update.
            _group.blocksRaycasts = false;

            _panel = NewRect("Panel", canvasGo.transform);
            _panel.anchorMin = _panel.anchorMax = new Vector2(1f, 0.5f);
            _panel.pivot = new Vector2(1f, 0.5f);
            _panel.sizeDelta = new Vector2(PanelWidth, 340f);
            _panel.anchoredPosition = new Vector2(-48f, 0f);
            Image bg = _panel.gameObject.AddComponent<Image>();
            bg.color = new Color(0.06f, 0.06f, 0.09f, 0.8f);
            bg.raycastTarget = false;

            AddText("Title", _panel, "Лампа", 30f, TextAlignmentOptions.Center, TextColor,
                new Vector2(0f, -14f), new Vector2(PanelWidth, 40f), false);
            _reserveLabel = AddText("ReserveLabel", _panel, "Запас лампы", 24f, TextAlignmentOptions.Left, TextColor,
                new Vector2(-70f, -58f), new Vector2(200f, 32f), false);
            _reserveSeconds = AddText("ReserveSeconds", _panel, "0 с", 24f, TextAlignmentOptions.Right, TextColor,
                new Vector2(100f, -58f), new Vector2(140f, 32f), false);

            RectTransform bar = NewRect("ReserveBar", _panel);
            SetTop(bar, new Vector2(0f, -94f), new Vector2(320f, 10f));
            Image barBg = bar.gameObject.AddComponent<Image>();
            barBg.color = new Color(1f, 1f, 1f, 0.12f);
            barBg.raycastTarget = false;

            // The fill starts stretched over the whole bar, and Refresh narrows it by setting
            // anchorMax.x to the clamped fraction.
            _fill = NewRect("Fill", bar);
            _fill.anchorMin = Vector2.zero;
            _fill.anchorMax = Vector2.one;
            _fill.offsetMin = _fill.offsetMax = Vector2.zero;
            _fillImage = _fill.gameObject.AddComponent<Image>();
            _fillImage.raycastTarget = false;

            for (int i = 0; i < SlotCount; i++)
            {
                RectTransform row = NewRect("Row" + (i + 1), _panel);
                SetTop(row, new Vector2(0f, RowY(i)), new Vector2(320f, RowHeight));
                _rowBg[i] = row.gameObject.AddComponent<Image>();
                _rowBg[i].color = RowColor;
                _rowBg[i].raycastTarget = false;
                _rowName[i] = AddText("Name", row, "", 26f, TextAlignmentOptions.Left, TextColor,
                    new Vector2(-75f, 0f), new Vector2(150f, RowHeight), true);
                _rowBonus[i] = AddText("Bonus", row, "", 22f, TextAlignmentOptions.Right, TextColor,
                    new Vector2(30f, 0f), new Vector2(90f, RowHeight), true);
                _rowCount[i] = AddText("Count", row, "", 28f, TextAlignmentOptions.Right, TextColor,
                    new Vector2(110f, 0f), new Vector2(90f, RowHeight), true);
            }

            AddText("Footer", _panel, "R — закрыть", 20f, TextAlignmentOptions.Center, DimColor,
                new Vector2(0f, -312f), new Vector2(PanelWidth, 28f), false);
        }

        static RectTransform NewRect(string name, Transform parent)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        /// <summary>
        /// With the anchor and pivot at the top centre, pos.y is the distance down from the
        /// parent's top edge.
        /// </summary>
        static void SetTop(RectTransform rt, Vector2 pos, Vector2 size)
        {
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 1f);
            rt.pivot = new Vector2(0.5f, 1f);
            rt.anchoredPosition = pos;
            rt.sizeDelta = size;
        }

        /// <summary>
        /// When middle is false, the label hangs from the parent's top centre like SetTop; when
        /// true, it is centred in the parent. The label never wraps and ignores raycasts.
        /// </summary>
        static TextMeshProUGUI AddText(string name, RectTransform parent, string text, float size,
            TextAlignmentOptions align, Color color, Vector2 pos, Vector2 box, bool middle = false)
        {
            RectTransform rt = NewRect(name, parent);
            if (middle)
            {
                rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
                rt.pivot = new Vector2(0.5f, 0.5f);
            }
            else
            {
                rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 1f);
                rt.pivot = new Vector2(0.5f, 1f);
            }
            rt.anchoredPosition = pos;
            rt.sizeDelta = box;
            TextMeshProUGUI label = rt.gameObject.AddComponent<TextMeshProUGUI>();
            label.text = text;
            label.fontSize = size;
            label.alignment = align;
            label.color = color;
            label.raycastTarget = false;
            label.textWrappingMode = TextWrappingModes.NoWrap;
            return label;
        }
    }
}
