/*
 * Each LateUpdate runs only once the game manager, its weather and the current Act's settings all
 * exist. It then finds a sun light, clones the sky material once, and eases cached copies of the
 * Act's lighting toward their targets. The storm mix dims the sun and the ambient colours. The
 * current weather preset sets the fog density and colour, and the fog density measured against the
 * balance's whiteout density gives the Whiteout value. The results go to the sun light, to
 * RenderSettings and to the runtime sky material's shader properties.
 */
using UnityEngine;
using UnityEngine.Rendering;
using LastRide.Core;

namespace LastRide.Weather
{
    /// <summary>
    /// Moves the sun, the ambient light and the sky's gradients toward the current Act's lighting, dimmed by the
    /// storm, and owns <see cref="RenderSettings.fog"/>, driven from the current weather preset. The sky is a
    /// runtime copy of the balance asset's sky material, installed as the skybox. Read-only of gameplay.
    /// </summary>
    public sealed class AtmosphereView : MonoBehaviour
    {
        /// <summary>
        /// The property IDs are looked up once, so the per-frame SetColor and SetFloat calls below
        /// skip string lookups.
        /// </summary>
        static readonly int Zenith = Shader.PropertyToID("_Zenith");
        static readonly int Horizon = Shader.PropertyToID("_Horizon");
        static readonly int Ground = Shader.PropertyToID("_Ground");
        static readonly int FogColorId = Shader.PropertyToID("_FogColor");
        static readonly int WhiteoutId = Shader.PropertyToID("_Whiteout");

        Light _sun;
        Material _sky;
        /// <summary>
        /// This is set after the first attempt, so a missing sky material is not retried every
        /// frame.
        /// </summary>
        bool _skyTried;

        /// <summary>
        /// This stays false until the first LateUpdate that has an Act, where the cached values
        /// below are snapped to their targets instead of eased.
        /// </summary>
        bool _init;
        Color _sunColor, _skyA, _equatorA, _groundA, _zenith, _horizon;
        float _sunIntensity;
        Vector3 _sunEuler;

        /// <summary>How close the whole-field whiteout is right now, 0..1, eased. Read-only for anything that
        /// wants to know the world has gone white.</summary>
        public float Whiteout { get; private set; }

        /// <summary>
        /// When there is no game manager or balance, Cfg uses this default-constructed settings
        /// object, which is built once and then reused.
        /// </summary>
        LastRide.Core.GameBalance.AtmosphereSettings _fallback;
        LastRide.Core.GameBalance.AtmosphereSettings Cfg =>
            GameManager.Instance != null && GameManager.Instance.Balance != null
                ? GameManager.Instance.Balance.atmosphere
                : _fallback ?? (_fallback = new LastRide.Core.GameBalance.AtmosphereSettings());

        void Awake()
        {
            RenderSettings.fog = true;
            RenderSettings.fogMode = FogMode.ExponentialSquared;
            RenderSettings.ambientMode = AmbientMode.Trilight;
        }

        void OnDestroy()
        {
            // The skybox is a clone made in EnsureSky, so only that copy is destroyed here and the
            // source asset is left untouched.
            if (_sky != null) Object.Destroy(_sky);
        }

        /// <summary>
        /// This looks first at RenderSettings.sun, then takes the first directional light found,
        /// and searches again each frame while none exists.
        /// </summary>
        void EnsureSun()
        {
            if (_sun != null) return;
            _sun = RenderSettings.sun;
            if (_sun != null) return;
            foreach (var l in Object.FindObjectsByType<Light>())
                if (l.type == LightType.Directional) { _sun = l; return; }
        }

        void EnsureSky()
        {
            if (_sky != null || _skyTried) return;
            _skyTried = true;
            var src = Cfg.skyMaterial;
            if (src == null) return;
            // The material is cloned so that the per-frame SetColor calls do not change the shared
            // asset.
            _sky = new Material(src) { name = src.name + "_Runtime" };
            RenderSettings.skybox = _sky;
        }

        void LateUpdate()
        {
            var gm = GameManager.Instance;
            if (gm == null || gm.Weather == null) return;

            var act = gm.Weather.ActSettings;
            if (act == null) return;

            EnsureSun();
            EnsureSky();

            var cfg = Cfg;
            var target = act.lighting;
            float dt = Time.unscaledDeltaTime;

            if (!_init)
            {
                _init = true;
                _sunColor = target.sunColor; _sunIntensity = target.sunIntensity; _sunEuler = target.sunEuler;
                _skyA = target.ambientSky; _equatorA = target.ambientEquator; _groundA = target.ambientGround;
                _zenith = target.skyZenith; _horizon = target.skyHorizon;
            }
            else
            {
                // This is a frame-rate-independent exponential ease. With smoothing 3, a 6 s
                // transition and dt 0.02, k = 1 - e^-0.01 ≈ 0.00995. Transition times under 0.5 s
                // count as 0.5.
                float k = 1f - Mathf.Exp(-cfg.lightingSmoothing / Mathf.Max(0.5f, act.transitionSeconds) * dt);
                _sunColor = Color.Lerp(_sunColor, target.sunColor, k);
                _sunIntensity = Mathf.Lerp(_sunIntensity, target.sunIntensity, k);
                // LerpAngle takes the shortest way round on each axis, so 350° to 10° moves 20°
                // instead of 340°.
                _sunEuler = new Vector3(
                    Mathf.LerpAngle(_sunEuler.x, target.sunEuler.x, k),
                    Mathf.LerpAngle(_sunEuler.y, target.sunEuler.y, k),
                    Mathf.LerpAngle(_sunEuler.z, target.sunEuler.z, k));
                _skyA = Color.Lerp(_skyA, target.ambientSky, k);
                _equatorA = Color.Lerp(_equatorA, target.ambientEquator, k);
                _groundA = Color.Lerp(_groundA, target.ambientGround, k);
                _zenith = Color.Lerp(_zenith, target.skyZenith, k);
                _horizon = Color.Lerp(_horizon, target.skyHorizon, k);
            }

            float mix = gm.Weather.StormMix;
            // With stormSunDim 0.6 and a mix of 0.5, the sun's intensity is multiplied by 0.7.
            float sunDim = 1f - cfg.stormSunDim * mix;
            float ambDim = 1f - cfg.stormAmbientDim * mix;

            if (_sun != null)
            {
                _sun.color = _sunColor;
                _sun.intensity = _sunIntensity * sunDim;
                _sun.transform.rotation = Quaternion.Euler(_sunEuler);
            }

            RenderSettings.ambientSkyColor = _skyA * ambDim;
            RenderSettings.ambientEquatorColor = _equatorA * ambDim;
            RenderSettings.ambientGroundColor = _groundA * ambDim;

            // Fog, owned here, driven from the current weather preset.
            var p = gm.Weather.Current;
            // The fog settings are set again every frame as well as in Awake, so the fog stays on
            // in this mode whatever else sets it.
            RenderSettings.fog = true;
            RenderSettings.fogMode = FogMode.ExponentialSquared;
            RenderSettings.fogDensity = p.fogDensity;
            RenderSettings.fogColor = p.fogColor;

            // The whole-field whiteout: the fog's density against the balance's whiteout density, as 0..1, eased.
            float w = Mathf.Clamp01(p.fogDensity / Mathf.Max(0.001f, cfg.whiteoutFogDensity));
            // This applies smoothstep to w, so 0.5 stays 0.5 and 0.25 becomes about 0.156. The Max
            // above stops a zero whiteout density from dividing by zero.
            Whiteout = w * w * (3f - 2f * w);

            if (_sky != null)
            {
                _sky.SetColor(Zenith, _zenith * ambDim);
                _sky.SetColor(Horizon, _horizon * ambDim);
                // The ground and fog colours come unsmoothed from the preset, so the base of the
                // sky matches the fog exactly.
                _sky.SetColor(Ground, p.fogColor);
                _sky.SetColor(FogColorId, p.fogColor);
                _sky.SetFloat(WhiteoutId, Whiteout);
            }
        }
    }
}
