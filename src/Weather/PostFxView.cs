using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using LastRide.Core;

namespace LastRide.Weather
{
    /// <summary>
    /// The camera's grade, all of it from things the URP ships: a global volume with bloom, depth of field, colour
    /// adjustments, a film grain, a vignette and a white balance, created under the component so the project
    /// carries no volume profile asset and the whole effect is deleted with it. Every value is blended toward the
    /// current Act's lighting preset, and the player's cold adds vignette, desaturation and blur on top.
    /// </summary>
    public sealed class PostFxView : MonoBehaviour
    {
        Volume _volume;
        VolumeProfile _profile;
        Bloom _bloom;
        Vignette _vignette;
        ColorAdjustments _color;
        WhiteBalance _wb;
        FilmGrain _grain;
        DepthOfField _dof;

        bool _init;
        float _bloomV, _exposure, _grainV, _saturation, _contrast, _temperature, _vignetteV;
        Color _filter;
        float _cold;

        LastRide.Core.GameBalance.PostFxSettings _fallback;
        LastRide.Core.GameBalance.PostFxSettings Cfg =>
            GameManager.Instance != null && GameManager.Instance.Balance != null
                ? GameManager.Instance.Balance.postFx
                : _fallback ?? (_fallback = new LastRide.Core.GameBalance.PostFxSettings());

        /// <summary>How far the player's body has gone toward the cold extreme, 0 warm to 1 at the limit, smoothed.
        /// The frost view reads it without re-deriving it.</summary>
        public float Cold => _cold;

        void Awake()
        {
            _profile = ScriptableObject.CreateInstance<VolumeProfile>();
            _profile.name = "PostFx_Runtime";

            // Add<T>(true) marks every parameter as overridden, so this volume's defaults apply
            // even for values never set here.
            _bloom = _profile.Add<Bloom>(true);
            _vignette = _profile.Add<Vignette>(true);
            _color = _profile.Add<ColorAdjustments>(true);
            _wb = _profile.Add<WhiteBalance>(true);
            _grain = _profile.Add<FilmGrain>(true);
            _dof = _profile.Add<DepthOfField>(true);

            _bloom.threshold.Override(1f);
            _bloom.scatter.Override(0.6f);
            _vignette.smoothness.Override(0.55f);
            _vignette.rounded.Override(false);
            _grain.type.Override(FilmGrainLookup.Thin1);
            _dof.mode.Override(DepthOfFieldMode.Gaussian);
            _dof.highQualitySampling.Override(false);

            var go = new GameObject("PostFxVolume");
            // As a child, the volume object goes with this component's object. The profile is a
            // ScriptableObject and is destroyed separately in OnDestroy.
            go.transform.SetParent(transform, false);
            _volume = go.AddComponent<Volume>();
            _volume.isGlobal = true;
            // Priority 10 places this global volume above global volumes of lower priority in the
            // scene.
            _volume.priority = 10f;
            _volume.sharedProfile = _profile;
        }

        void OnDestroy()
        {
            if (_profile != null) Object.Destroy(_profile);
        }

        void LateUpdate()
        {
            var gm = GameManager.Instance;
            if (gm == null || gm.Weather == null) return;

            var act = gm.Weather.ActSettings;
            if (act == null) return;

            var target = act.lighting;
            var cfg = Cfg;
            float dt = Time.unscaledDeltaTime;

            // Snap to the Act's grade on the first frame, then ease toward it over the Act's transition time.
            if (!_init)
            {
                _init = true;
                _bloomV = target.bloom; _exposure = target.postExposure; _grainV = target.filmGrain;
                _saturation = target.saturation; _contrast = target.contrast;
                _temperature = target.colorTemperature; _vignetteV = target.vignette; _filter = target.colorFilter;
            }
            else
            {
                // Fixed rate 3 over the Act's transition time: about 95% of the way there after
                // transitionSeconds (1 - e^-3). The floor is 0.5 s.
                float k = 1f - Mathf.Exp(-3f / Mathf.Max(0.5f, act.transitionSeconds) * dt);
                _bloomV = Mathf.Lerp(_bloomV, target.bloom, k);
                _exposure = Mathf.Lerp(_exposure, target.postExposure, k);
                _grainV = Mathf.Lerp(_grainV, target.filmGrain, k);
                _saturation = Mathf.Lerp(_saturation, target.saturation, k);
                _contrast = Mathf.Lerp(_contrast, target.contrast, k);
                _temperature = Mathf.Lerp(_temperature, target.colorTemperature, k);
                _vignetteV = Mathf.Lerp(_vignetteV, target.vignette, k);
                _filter = Color.Lerp(_filter, target.colorFilter, k);
            }

            float cold = 0f;
            if (gm.IsGameplayActive || gm.State == GameState.Dying)
                cold = Mathf.Clamp01((1f - gm.Warmth.Fraction - cfg.coldStart) / Mathf.Max(0.01f, 1f - cfg.coldStart));

            // Exponential smoothing at coldSmoothing per second, independent of frame rate and of
            // time scale.
            _cold = Mathf.Lerp(_cold, cold, 1f - Mathf.Exp(-cfg.coldSmoothing * dt));
            // Smoothstep of the smoothed cold. Vignette and desaturation ramp in gently and level
            // off near the limit.
            float coldE = _cold * _cold * (3f - 2f * _cold);

            // Threshold and scatter were already overridden in Awake, so assigning .value is
            // enough to keep them applied.
            _bloom.threshold.value = cfg.bloomThreshold;
            _bloom.scatter.value = cfg.bloomScatter;
            _bloom.intensity.Override(_bloomV);

            _vignette.intensity.Override(Mathf.Clamp01(_vignetteV + cfg.coldVignette * coldE));
            _color.postExposure.Override(_exposure);
            _color.colorFilter.Override(_filter);
            _color.contrast.Override(_contrast);
            _color.saturation.Override(_saturation - cfg.coldDesaturation * coldE);
            _wb.temperature.Override(_temperature);
            _grain.intensity.Override(_grainV);

            // Blur begins only past blurStart. Example: blurStart 0.6 and cold 0.8 gives blur 0.5.
            float blur = Mathf.Clamp01((_cold - cfg.blurStart) / Mathf.Max(0.01f, 1f - cfg.blurStart));
            // Below 1% the effect is switched off rather than run at a near-zero strength.
            _dof.active = blur > 0.01f;
            if (_dof.active)
            {
                _dof.gaussianStart.Override(Mathf.Lerp(cfg.blurStartDistance.x, cfg.blurStartDistance.y, blur));
                _dof.gaussianEnd.Override(Mathf.Lerp(cfg.blurEndDistance.x, cfg.blurEndDistance.y, blur));
                // The blur radius starts at 0.5 at onset and reaches blurMaxRadius at full blur.
                _dof.gaussianMaxRadius.Override(Mathf.Lerp(0.5f, cfg.blurMaxRadius, blur));
            }
        }
    }
}
