/*
 * Turns the state of the single shared fire into light, glass glow and sparks for one source,
 * stove or lamp. Each enabled instance claims a static slot for its kind, which For returns. Every
 * frame, Update picks target brightness, colour blend, spark rate and flicker from the fire state:
 * burning, embers, or dark for anything else. Brightness and blend then move toward those targets
 * at configured speeds, so changes fade instead of jumping. Settings come from the game balance,
 * or from a cached default instance when there is none.
 */
using LastRide.Core;
using UnityEngine;
using static LastRide.Core.GameBalance;

namespace LastRide.Fire
{
    /// <summary>
    /// Визуал и свет огня. Яркость (Brightness) подчиняется дискретному состоянию
    /// SparkFire, но экспонента яркости, цвета и частота искр настраиваются
    /// в SparkVisualSettings.
    /// </summary>
    public sealed class SparkGlow : MonoBehaviour
    {
        public FireSourceKind kind;

        [Tooltip("Свечение стекла при яркости 1 (HDR-множитель).")]
        public float glassEmission = 3f;

        public Light glowLight;
        public Renderer[] glassRenderers;
        public ParticleSystem sparks;

        /// <summary>
        /// One slot per kind; a later OnEnable of the same kind overwrites the earlier instance.
        /// </summary>
        static SparkGlow _stove;
        static SparkGlow _lamp;

        public float Brightness { get; private set; }
        public Color CurrentColor { get; private set; } = Color.white;
        /// <summary>
        /// 1 means flame colours, 0 means ember colours; it starts at flame.
        /// </summary>
        float _colorBlend = 1f;

        private static readonly int EmissionIntensity = Shader.PropertyToID("_EmissionIntensity");
        private static readonly int EmissionTint = Shader.PropertyToID("_EmissionTint");

        MaterialPropertyBlock _block;
        float _baseLightIntensity;
        float _noiseSeed;
        float _gust;
        LampHandSettings _lampFallback;
        SparkVisualSettings _fallback;

        /// <summary>
        /// Any kind other than Stove maps to the lamp slot.
        /// </summary>
        public static SparkGlow For(FireSourceKind k) =>
            k == FireSourceKind.Stove ? _stove : _lamp;

        void OnEnable()
        {
            if (kind == FireSourceKind.Stove) _stove = this;
            else _lamp = this;
        }

        void OnDisable()
        {
            // A slot is cleared only if this instance still holds it, so disabling an overwritten
            // instance does not drop the newer one.
            if (_stove == this) _stove = null;
            if (_lamp == this) _lamp = null;
        }

        /// <summary>
        /// Smoothed gust strength, 0 to 1; it only changes while burning, so otherwise it holds its
        /// last value.
        /// </summary>
        public float GustBend => _gust;

        SparkVisualSettings Settings
        {
            get
            {
                var gm = GameManager.Instance;
                if (gm != null && gm.Balance != null) return gm.Balance.sparkVisual;
                return _fallback ??= new SparkVisualSettings();
            }
        }

        void Awake()
        {
            _block = new MaterialPropertyBlock();
            _baseLightIntensity = glowLight != null ? glowLight.intensity : 1f;
            // A random per-instance seed keeps separate flames from flickering in sync.
            _noiseSeed = Random.value * 100f;
        }

        void Update()
        {
            var gm = GameManager.Instance;
            var fire = gm != null ? gm.Spark : null;
            var cfg = Settings;

            float targetBright = 0f;
            float targetBlend = 1f;       // 1 — пламя, 0 — угли
            float sparkRate = 0f;
            float flicker = 1f;

            // Only the instance matching the fire's current source lights up; the other fades to
            // dark.
            if (fire != null && fire.Source == kind)
            {
                if (fire.State == SparkState.Burning)
                {
                    // Fraction 0.5 with exponent 2 gives 0.25; with minBurnBrightness 0.2 the
                    // target is 0.2 + 0.8·0.25 = 0.4.
                    float d = Mathf.Pow(fire.Fraction, cfg.brightnessExponent);
                    targetBright = Mathf.Lerp(cfg.minBurnBrightness, 1f, d);
                    // Искры пропорциональны размеру пламени; порыв ветра
                    // у фонаря добавляет искр и мерцания.
                    sparkRate = cfg.maxSparksPerSecond * targetBright * targetBright;
                    float gustT = 0f;
                    if (kind == FireSourceKind.Lamp &&
                        gm.Weather != null && gm.Weather.GustActive)
                        gustT = Mathf.Clamp01(gm.Weather.GustStrength01);
                    // gm is non-null here because fire was read from it.
                    var lh = gm.Balance != null ? gm.Balance.lampHand : (_lampFallback ??= new LampHandSettings());
                    // Moves at 4 units per second, so a full gust builds up in 0.25 s.
                    _gust = Mathf.MoveTowards(_gust, gustT, 4f * Time.deltaTime);
                    float hz = cfg.flickerHz * Mathf.Lerp(1f, lh.gustFlickerMultiplier, _gust);
                    float amp = cfg.flickerAmount + lh.gustFlickerExtra * _gust;
                    float noise = (Mathf.PerlinNoise(_noiseSeed, Time.time * hz) * 2f - 1f);
                    // Perlin noise is remapped to roughly -1 to 1 and scaled by the amplitude; a
                    // gust then dims the result by up to gustDimAmount.
                    flicker = (1f + noise * amp) * (1f - lh.gustDimAmount * _gust);
                    // At full gust the spark rate is multiplied by 2.5.
                    sparkRate *= 1f + 1.5f * _gust;
                }
                else if (fire.State == SparkState.Embers)
                {
                    // The pulse runs from 0 to 1, so at its peak brightness drops by
                    // embersPulseDepth; the remaining embers scale it between 50% and 100%.
                    float pulse = 0.5f + 0.5f * Mathf.Sin(Time.time * cfg.embersPulseHz * Mathf.PI * 2f);
                    targetBright = cfg.embersBrightness * (1f - cfg.embersPulseDepth * pulse) *
                                   Mathf.Lerp(0.5f, 1f, fire.EmbersFraction);
                    targetBlend = 0f;
                    sparkRate = cfg.embersSparksPerSecond;
                }
                // Остальные состояния: всё гаснет.
            }

            float dt = Time.deltaTime;
            // Flicker is left out of the smoothed value and applied only to the outputs below, so
            // Brightness stays steady.
            Brightness = Mathf.MoveTowards(Brightness, targetBright, cfg.brightnessSpeed * dt);
            _colorBlend = Mathf.MoveTowards(_colorBlend, targetBlend, cfg.colorBlendSpeed * dt);
            var color = Color.Lerp(cfg.embersColor, cfg.flameColor, _colorBlend);
            CurrentColor = color;

            if (glowLight != null)
            {
                // The light is switched off once brightness is effectively zero.
                glowLight.enabled = Brightness > 0.001f;
                glowLight.intensity = _baseLightIntensity * Brightness * flicker;
                glowLight.color = color; // свет плавно тянет к цвету угольков
            }

            if (glassRenderers != null)
            {
                // The glass tints toward a brightened ember colour as embers take over and toward
                // white while flames burn.
                var tint = Color.Lerp(cfg.embersColor * 1.6f, Color.white, _colorBlend);
                _block.SetFloat(EmissionIntensity, glassEmission * Brightness * flicker);
                _block.SetColor(EmissionTint, tint);
                // One shared property block sets per-renderer values without creating material
                // instances.
                foreach (var r in glassRenderers)
                    if (r != null) r.SetPropertyBlock(_block);
            }

            if (sparks != null)
            {
                var em = sparks.emission;
                em.rateOverTime = sparkRate;
                // StopEmitting lets sparks already in flight finish instead of vanishing.
                if (sparkRate > 0.01f && !sparks.isPlaying) sparks.Play();
                else if (sparkRate <= 0.01f && sparks.isPlaying)
                    sparks.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            }
        }

    }
}
