/*
 * Builds a screen-space overlay HUD at runtime and drives it every frame from GameManager state: a
 * flame row for the spark fire, a gear row for engine warmth, and a wind flag shown only when the
 * weather allows it. Awake calls BuildUi, which creates the canvas, rows and flag strips and keeps
 * the images in fields. Update reads GameManager.Instance, eases each bar's fill toward its
 * target, picks colours and blinking, and passes the wind value to AnimateFlag. The icons come
 * from MakeSprite, which turns FlameShape and GearShape into 64-pixel alpha textures. All timing
 * uses unscaled time, so the HUD keeps moving while Time.timeScale is zero.
 */
using LastRide.Core;
using LastRide.Fire;
using UnityEngine;
using UnityEngine.UI;

namespace LastRide.UI
{
    /// <summary>
    /// Always-visible gameplay readouts, drawn top-left in pixel art: the spark (a flame) and the
    /// engine warmth (a turning gear). No text anywhere: a bar that fills from the left, colour
    /// shifting with state, and the glyph itself giving the information.
    /// </summary>
    public sealed class Hud : MonoBehaviour
    {
        /// <summary>
        /// Size of each bar background in canvas reference pixels; the fill is stretched inside it,
        /// so its visible width is BarWidth times anchorMax.x.
        /// </summary>
        private const float BarWidth = 190f;
        private const float BarHeight = 7f;

        /// <summary>
        /// Warm tints the flame row and the flag strips, Cold the gear row, and Alarm either row
        /// while it is below the critical fraction.
        /// </summary>
        private static readonly Color Warm = new Color(1.00f, 0.78f, 0.42f, 1f);
        private static readonly Color Cold = new Color(0.62f, 0.85f, 1.00f, 1f);
        private static readonly Color Alarm = new Color(1.00f, 0.25f, 0.18f, 1f);

        private CanvasGroup _group;
        private Image _flameIcon, _flameFill;
        private Image _gearIcon, _gearFill;
        private Image _windPole;
        private RectTransform _windRoot; // the pole and the cloth strips of the wind flag
        private Image[] _stripImages;
        /// <summary>
        /// FlagStrips is a const, so it can size this array even though it is declared further
        /// down.
        /// </summary>
        private readonly RectTransform[] _strips = new RectTransform[FlagStrips];

        /// <summary>
        /// The fill fractions currently drawn; each moves toward its target by at most hudBarSpeed
        /// per second, so a sudden change slides instead of jumping.
        /// </summary>
        private float _flameShown, _gearShown;
        private float _gearAngle;
        private float _alpha;
        private GameBalance.PresentationSettings _fallback;
        /// <summary>
        /// With no GameManager or Balance, a default PresentationSettings is created once, cached
        /// in _fallback, and reused on later calls.
        /// </summary>
        private GameBalance.PresentationSettings P => GameManager.Instance != null &&
                                                      GameManager.Instance.Balance != null
            ? GameManager.Instance.Balance.presentation
            : (_fallback ??= new GameBalance.PresentationSettings());

        private void Awake() => BuildUi();

        // ------------------------------------------------------------------ presentation

        private void Update()
        {
            GameManager gm = GameManager.Instance;
            // Takes a local copy so the property is evaluated once per frame.
            GameBalance.PresentationSettings P = this.P;
            bool show = gm != null && gm.IsGameplayActive;
            // The fade moves 3 units per second, so a full fade takes about a third of a second.
            // It runs before the early return so the HUD can still fade out once gameplay stops.
            _alpha = Mathf.MoveTowards(_alpha, show ? 1f : 0f, Time.unscaledDeltaTime * 3f);
            _group.alpha = _alpha * P.hudAlpha;
            // This also covers a missing GameManager, since every read after this point
            // dereferences gm.
            if (_alpha <= 0.001f || gm == null) return;

            float dt = Time.unscaledDeltaTime;
            float speed = P.hudBarSpeed * dt;

            // spark: fraction of the full cycle
            SparkFire spark = gm.Spark;
            bool gateOpen = spark.IsLit;
            bool embers = spark.State == SparkState.Embers;
            // A closed gate drives the bar toward empty, whatever the fraction is.
            float flameTarget = gateOpen ? spark.Fraction : 0f;
            _flameShown = Mathf.MoveTowards(_flameShown, flameTarget, speed);
            // Extinguished is left out so a dead fire shows a dim icon instead of an alarm. Embers blink
            // twice as fast.
            bool flameCritical = spark.State != SparkState.Extinguished && flameTarget < P.hudCriticalFraction;
            float blink = flameCritical ? Blink(P.hudBlinkHz * (embers ? 2f : 1f)) : 1f;
            // Color times a float scales alpha as well, so the critical fill swings between half
            // and full alpha. A healthy flame brightens from 85% of Warm toward full Warm as the
            // fraction rises.
            Color flameCol = flameCritical
                ? Color.Lerp(Alarm * 0.5f, Alarm, blink)
                : Color.Lerp(Warm * 0.85f, Warm, flameTarget);
            // Offsets are zero, so anchorMax.x alone sets the width: a fraction of 0.5 gives 95 of
            // the 190 pixels.
            _flameFill.rectTransform.anchorMax = new Vector2(Mathf.Clamp01(_flameShown), 1f);
            _flameFill.color = flameCol;
            _flameIcon.color = spark.State == SparkState.Extinguished ? new Color(1f, 1f, 1f, 0.25f) : flameCol;
            // SetAlpha overwrites the alpha of the colour set just above, so it must come after
            // it. An Extinguished fire ends at 0.25 alpha.
            SetAlpha(_flameIcon, flameCritical ? 0.4f + 0.6f * blink : 1f, spark.State == SparkState.Extinguished ? 0.25f : 1f);

            // warmth
            float gearTarget = gm.Warmth.Fraction;
            _gearShown = Mathf.MoveTowards(_gearShown, gearTarget, speed);
            // Unlike the flame, warmth has no exempt state, so any value below the threshold
            // blinks.
            bool coldCritical = gearTarget < P.hudCriticalFraction;
            float blink2 = coldCritical ? Blink(P.hudBlinkHz) : 1f;
            Color gearCol = coldCritical
                ? Color.Lerp(Alarm * 0.5f, Alarm, blink2)
                : Color.Lerp(Cold * 0.8f, Cold, gearTarget);
            _gearFill.rectTransform.anchorMax = new Vector2(Mathf.Clamp01(_gearShown), 1f);
            _gearFill.color = gearCol;
            _gearIcon.color = gearCol;
            SetAlpha(_gearIcon, coldCritical ? 0.4f + 0.6f * blink2 : 1f, 1f);
            // the gear turns faster as the engine warms
            _gearAngle = Mathf.Repeat(_gearAngle - dt * 20f * gearTarget, 360f);
            _gearIcon.rectTransform.localRotation = Quaternion.Euler(0f, 0f, _gearAngle);

            // wind: a flag (pole + waving streamers), shown only when the weather says the
            // indicator is visible.
            bool windVisible = gm.Weather != null && gm.Weather.WindIndicatorVisible;
            // Set every frame, so the flag follows the weather as soon as its visibility changes.
            _windRoot.gameObject.SetActive(windVisible);
            if (windVisible) AnimateFlag(gm.Weather.WindIndicator01);
        }

        /// <summary>
        /// Maps a sine to 0..1 at hz cycles per second; for example, hz 2 repeats every half
        /// second.
        /// </summary>
        private static float Blink(float hz) => 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * hz * Mathf.PI * 2f);

        /// <summary>
        /// The final alpha is baseAlpha times k. A critical icon at blink 0 therefore sits at 0.4,
        /// and an extinguished flame never rises above 0.25.
        /// </summary>
        private static void SetAlpha(Image img, float k, float baseAlpha)
        {
            Color c = img.color;
            c.a = baseAlpha * k;
            img.color = c;
        }

        /// <summary>
        /// The flag in the wind. The cloth is six strips, each placed further along than the
        /// last and lifted by a shared rolling wave; with little wind the cloth droops, and the
        /// wave's speed and amplitude grow with the wind.
        /// </summary>
        private void AnimateFlag(float wind)
        {
            float t = Time.unscaledTime;
            for (int i = 0; i < FlagStrips; i++)
            {
                // Worked case for the hem strip (i 5, along 1): with wind 0, roll is 12 and waver
                // is 0, so it hangs 12 px low. With wind 1, roll is 0, the wave runs at 18 rad/s,
                // and its amplitude is 7 px.
                float along = (i + 1f) / FlagStrips;          // toward 1 at the hem
                float roll = (1f - wind) * along * 12f;       // the droop, toward no-wind
                // The 1.1 rad phase step per strip makes the wave travel from the pole toward the
                // hem.
                float waver = Mathf.Sin(t * (4f + wind * 14f) - i * 1.1f) * wind * (2f + 5f * along);
                // The 4.5 px spacing matches the strip width, so neighbouring strips meet edge to
                // edge.
                _strips[i].anchoredPosition = new Vector2(i * 4.5f, -roll + waver);
                // Height shrinks toward the hem: 12 at the pole side, about 9 at the hem, since
                // along is scaled by 0.6.
                _strips[i].sizeDelta = new Vector2(4.5f, Mathf.Lerp(12f, 7f, along * 0.6f));
            }
        }

        /// <summary>
        /// The number of cloth strips in the wind flag; it sizes _strips and _stripImages.
        /// </summary>
        private const int FlagStrips = 6;

        // ------------------------------------------------------------------ UI

        private void BuildUi()
        {
            GameObject go = new GameObject("HudCanvas");
            go.transform.SetParent(transform, false);
            Canvas canvas = go.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Overlay canvases draw by sortingOrder, so this one is drawn above any overlay canvas
            // with a lower order.
            canvas.sortingOrder = 30;
            CanvasScaler scaler = go.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            // 0.5 blends width and height matching equally against the 1920x1080 reference.
            scaler.matchWidthOrHeight = 0.5f;

            _group = go.AddComponent<CanvasGroup>();
            // Starts invisible so nothing flashes before the first fade. It ignores input so the
            // HUD never catches clicks.
            _group.alpha = 0f;
            _group.interactable = false;
            _group.blocksRaycasts = false;

            RectTransform root = NewRect("Root", go.transform);
            // top-left corner of the screen
            root.anchorMin = root.anchorMax = root.pivot = new Vector2(0f, 1f);
            root.anchoredPosition = new Vector2(40f, -36f);
            root.sizeDelta = new Vector2(260f, 120f);

            Sprite flameSprite = MakeSprite(FlameShape);
            Sprite gearSprite = MakeSprite(GearShape);

            // The rows are 40 units apart; the wind flag sits below them at -86.
            _flameIcon = BuildRow(root, "Flame", 0f, flameSprite, out _flameFill);
            _gearIcon  = BuildRow(root, "Gear", -40f, gearSprite, out _gearFill);

            // A pole with a streamer that waves in the wind. No words, no arrowhead.
            _windRoot = NewRect("Wind", root);
            _windRoot.anchorMin = _windRoot.anchorMax = _windRoot.pivot = new Vector2(0f, 1f);
            _windRoot.anchoredPosition = new Vector2(4f, -86f);
            _windRoot.sizeDelta = new Vector2(60f, 28f);
            RectTransform pole = NewRect("Pole", _windRoot);
            pole.anchorMin = pole.anchorMax = new Vector2(0f, 1f);
            pole.pivot = new Vector2(0.5f, 1f);
            pole.anchoredPosition = Vector2.zero;
            pole.sizeDelta = new Vector2(3f, 28f);
            _windPole = pole.gameObject.AddComponent<Image>();
            _windPole.color = new Color(1f, 1f, 1f, 0.8f);
            _windPole.raycastTarget = false;

            // The cloth: six strips, each a step further from the pole than the last.
            // AnimateFlag places and sizes each strip every frame.
            RectTransform cloth = NewRect("Cloth", _windRoot);
            cloth.anchorMin = cloth.anchorMax = new Vector2(0f, 1f);
            cloth.pivot = new Vector2(0f, 1f);
            cloth.anchoredPosition = new Vector2(3f, 0f);

            _stripImages = new Image[FlagStrips];
            for (int i = 0; i < FlagStrips; i++)
            {
                RectTransform strip = NewRect("Strip" + i, cloth);
                strip.anchorMin = strip.anchorMax = new Vector2(0f, 1f);
                strip.pivot = new Vector2(0f, 1f);
                _strips[i] = strip;
                _stripImages[i] = strip.gameObject.AddComponent<Image>();
                _stripImages[i].color = Color.Lerp(Warm, Color.white, 0.4f);
                _stripImages[i].raycastTarget = false;
            }
            // Starts hidden; Update turns it on only when the weather reports the indicator as
            // visible.
            _windRoot.gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns the icon image and hands back the fill image through the out parameter. The fill
        /// has no sprite, so it draws as a plain rectangle whose colour Update sets each frame.
        /// </summary>
        private static Image BuildRow(RectTransform root, string name, float y, Sprite icon, out Image fill)
        {
            RectTransform row = NewRect(name, root);
            row.anchorMin = row.anchorMax = new Vector2(0f, 1f);
            row.pivot = new Vector2(0f, 1f);
            row.anchoredPosition = new Vector2(0f, y);
            row.sizeDelta = new Vector2(260f, 32f);

            RectTransform iconR = NewRect("Icon", row);
            iconR.anchorMin = iconR.anchorMax = new Vector2(0f, 0.5f);
            iconR.pivot = new Vector2(0.5f, 0.5f);
            iconR.anchoredPosition = new Vector2(16f, 0f);
            iconR.sizeDelta = new Vector2(30f, 30f);
            Image iconImg = iconR.gameObject.AddComponent<Image>();
            iconImg.sprite = icon;
            iconImg.raycastTarget = false;
            AddDarkOutline(iconR.gameObject);

            RectTransform barR = NewRect("Bar", row);
            barR.anchorMin = barR.anchorMax = new Vector2(0f, 0.5f);
            barR.pivot = new Vector2(0f, 0.5f);
            barR.anchoredPosition = new Vector2(44f, 0f);
            barR.sizeDelta = new Vector2(BarWidth, BarHeight);
            Image bg = barR.gameObject.AddComponent<Image>();
            bg.color = new Color(1f, 1f, 1f, 0.16f);
            bg.raycastTarget = false;
            AddDarkOutline(barR.gameObject);

            RectTransform fillR = NewRect("Fill", barR);
            // Stretch anchors with zero offsets make the fill match the bar exactly, which leaves
            // width to Update's anchorMax.x.
            fillR.anchorMin = Vector2.zero;
            fillR.anchorMax = Vector2.one;
            fillR.offsetMin = fillR.offsetMax = Vector2.zero;
            fill = fillR.gameObject.AddComponent<Image>();
            fill.raycastTarget = false;
            return iconImg;
        }

        private static void AddDarkOutline(GameObject go)
        {
            Outline o = go.AddComponent<Outline>();
            o.effectColor = new Color(0.04f, 0.05f, 0.09f, 0.7f);
            o.effectDistance = new Vector2(1.5f, -1.5f);
            // The outline keeps its own 0.7 alpha instead of inheriting the graphic's, so it stays
            // visible around the faint 0.16 bar background.
            o.useGraphicAlpha = false;
        }

        private static RectTransform NewRect(string name, Transform parent)
        {
            // Passing typeof(RectTransform) makes the transform a RectTransform, so the cast below
            // succeeds.
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        // ------------------------------------------------------------------ procedural shapes

        private static float FlameShape(float u, float v)
        {
            // u around the middle, v bottom..top; a teardrop narrowing with height
            float du = Mathf.Abs(u - 0.5f);
            // Remaps v so the flame spans from 0.06 to 0.96 of the texture height; samples outside
            // that band are empty.
            float h = (v - 0.06f) / 0.90f;
            if (h < 0f || h > 1f) return 0f;
            // The half-width narrows to nothing at the tip. Near the base, the sqrt term ramps it
            // up and stops limiting it from h of about 0.21, so the widest point is 0.36.
            float width = 0.36f * Mathf.Pow(1f - h, 0.70f) * Mathf.Clamp01(Mathf.Sqrt(h) * 2.2f);
            // Cuts a central gap between h 0.12 and 0.52. At h 0.12, inner is 0.10, so the gap is
            // 0.06 either side of centre, and it closes by h 0.52.
            float inner = 0.10f * Mathf.Pow(1f - Mathf.Clamp01((h - 0.12f) / 0.40f), 0.8f);
            bool hole = h > 0.12f && h < 0.52f && du < inner * 0.6f;
            return (du < width && !hole) ? 1f : 0f;
        }

        private static float GearShape(float u, float v)
        {
            float dx = u - 0.5f, dy = v - 0.5f;
            float r = Mathf.Sqrt(dx * dx + dy * dy);
            // Cosine of eight times the angle gives eight lobes; where it exceeds 0.1, the radius
            // grows from 0.33 to 0.43. The 0.13 inner bound leaves a hole at the hub.
            float teeth = Mathf.Cos(Mathf.Atan2(dy, dx) * 8f) > 0.1f ? 0.10f : 0f;
            float outer = 0.33f + teeth;
            return (r < outer && r > 0.13f) ? 1f : 0f;
        }

        private static Sprite MakeSprite(System.Func<float, float, float> shape)
        {
            const int size = 64;
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            Color32[] px = new Color32[size * size];
            // Each pixel is sampled at 3x3 sub-pixel centres. For example, 4 of 9 samples inside
            // gives alpha 255*4/9, about 113.
            const int ss = 3; // supersample for clean edges
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float cover = 0f;
                    for (int sy = 0; sy < ss; sy++)
                        for (int sx = 0; sx < ss; sx++)
                            cover += shape((x + (sx + 0.5f) / ss) / size, (y + (sy + 0.5f) / ss) / size);
                    byte a = (byte)Mathf.RoundToInt(255f * cover / (ss * ss));
                    // The colour stays white so that Image.color alone sets the icon's tint.
                    px[y * size + x] = new Color32(255, 255, 255, a);
                }
            tex.SetPixels32(px);
            // Uploads without mipmaps and releases the CPU-side copy, so the texture cannot be
            // read back afterwards.
            tex.Apply(false, true);
            // The pivot is at the centre with 100 pixels per unit; the Image rect of 30 units
            // controls the size shown on screen.
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100f);
        }
    }
}
