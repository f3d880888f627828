using UnityEngine;
using UnityEngine.Rendering;
using LastRide.Core;

namespace LastRide.Weather
{
    /// <summary>
    /// The storm's snowfall, on two particle systems in world space (so already-falling flakes are not dragged
    /// along when the camera moves), re-centred around the camera every frame and led by its smoothed velocity.
    /// The near system is a small cloud just in front of the lens that blends in with the storm (fully in Act 3);
    /// the far system is the long fall column. Rates and speeds come from the current
    /// <see cref="WeatherPreset"/>, the spawn volumes from the balance asset. The flake sprite is made here
    /// (a soft white disc) unless the asset names a material; both systems share one material.
    /// </summary>
    public sealed class SnowfallView : MonoBehaviour
    {
        ParticleSystem _far;
        ParticleSystem _near;
        Transform _farT;
        Transform _nearT;
        Camera _cam;
        Vector3 _lastCamPos;
        Vector3 _camVelocity;
        float _nearWeight;

        Texture2D _fallbackTex;
        Material _fallbackMat;

        LastRide.Core.GameBalance.SnowfallSettings _fallback;
        LastRide.Core.GameBalance.SnowfallSettings Cfg =>
            GameManager.Instance != null && GameManager.Instance.Balance != null
                ? GameManager.Instance.Balance.snowfall
                : _fallback ?? (_fallback = new LastRide.Core.GameBalance.SnowfallSettings());

        void Awake()
        {
            _far = Create("Snow_Far", out _farT);
            _near = Create("Snow_Near", out _nearT);
            ApplyStatic();
        }

        void OnDestroy()
        {
            if (_fallbackTex != null) Object.Destroy(_fallbackTex);
            if (_fallbackMat != null) Object.Destroy(_fallbackMat);
        }

        ParticleSystem Create(string name, out Transform t)
        {
            var go = new GameObject(name);
            go.transform.SetParent(transform, false);
            t = go.transform;
            var ps = go.AddComponent<ParticleSystem>();
            // A freshly added system may already be playing with default settings. It is stopped
            // and cleared so nothing emits before Setup and the first Drive.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            var main = ps.main;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.loop = true;
            main.playOnAwake = false;
            // No gravity: all fall comes from velocity over lifetime, so the preset's speed alone
            // sets it.
            main.gravityModifier = 0f;
            main.maxParticles = 20000;

            // The emission shape is a box the size of the whole fall column (sized in Setup).
            var shape = ps.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Box;

            var vel = ps.velocityOverLifetime;
            vel.enabled = true;
            vel.space = ParticleSystemSimulationSpace.World;

            // A slow noise on the flight, so the flakes sway rather than fall in straight lines.
            var noise = ps.noise;
            noise.enabled = true;
            noise.quality = ParticleSystemNoiseQuality.Low;
            noise.frequency = 0.25f;
            noise.scrollSpeed = 0.3f;
            noise.damping = true;

            var r = go.GetComponent<ParticleSystemRenderer>();
            r.renderMode = ParticleSystemRenderMode.Billboard;
            r.shadowCastingMode = ShadowCastingMode.Off;
            r.receiveShadows = false;
            r.lightProbeUsage = LightProbeUsage.Off;
            r.reflectionProbeUsage = ReflectionProbeUsage.Off;
            return ps;
        }

        Material FlakeMaterial
        {
            get
            {
                var cfg = Cfg;
                // An asset material is used as is and never destroyed here. The fallback is built
                // once and destroyed in OnDestroy.
                if (cfg.flakeMaterial != null) return cfg.flakeMaterial;
                if (_fallbackMat != null) return _fallbackMat;
                var shader = Shader.Find("Universal Render Pipeline/Particles/Unlit") ?? Shader.Find("Sprites/Default");
                // With neither shader found, this returns null and the renderers keep their own
                // material.
                if (shader == null) return null;
                _fallbackTex = MakeSoftCircle(32);
                _fallbackMat = new Material(shader) { name = "M_Snowflake_Runtime", mainTexture = _fallbackTex };
                // Transparency is set property by property, and the keyword enabled by hand,
                // because setting properties from code does not run the editor's keyword setup.
                _fallbackMat.SetFloat("_Surface", 1f);
                _fallbackMat.SetFloat("_Blend", 0f);
                _fallbackMat.SetFloat("_SrcBlend", (float)BlendMode.SrcAlpha);
                _fallbackMat.SetFloat("_DstBlend", (float)BlendMode.OneMinusSrcAlpha);
                _fallbackMat.SetFloat("_ZWrite", 0f);
                _fallbackMat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
                _fallbackMat.renderQueue = (int)RenderQueue.Transparent;
                return _fallbackMat;
            }
        }

        public static Texture2D MakeSoftCircle(int size)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, name = "T_SnowSoft" };
            // Distance is measured from the centre in units of the radius. For size 32, mid is
            // 15.5, so the edge midpoints reach alpha 0 and the corners clamp to 0.
            float mid = (size - 1) * 0.5f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float d = Mathf.Sqrt((x - mid) * (x - mid) + (y - mid) * (y - mid)) / mid;
                    float a = Mathf.Clamp01(1f - d);
                    // Smoothstep of the linear falloff softens both the centre and the rim.
                    a = a * a * (3f - 2f * a);
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
                }
            // Apply uploads the pixels; without it the texture stays blank on the GPU.
            tex.Apply();
            return tex;
        }

        void ApplyStatic()
        {
            var cfg = Cfg;
            var mat = FlakeMaterial;
            Setup(_far, _farT, cfg.farVolume, cfg.farLifetime, cfg.farSize, cfg.farAlpha, mat);
            Setup(_near, _nearT, cfg.nearVolume, cfg.nearLifetime, cfg.nearSize, cfg.nearAlpha, mat);
        }

        static void Setup(ParticleSystem ps, Transform t, Vector3 volume, float life, Vector2 size, float alpha, Material mat)
        {
            var main = ps.main;
            main.startLifetime = life;
            main.startSize = new ParticleSystem.MinMaxCurve(size.x, size.y);
            main.startSpeed = 0f;
            main.startColor = new Color(1f, 1f, 1f, alpha);
            var shape = ps.shape;
            shape.scale = volume;
            var r = ps.GetComponent<ParticleSystemRenderer>();
            if (mat != null) r.sharedMaterial = mat;
        }

        void LateUpdate()
        {
            var gm = GameManager.Instance;
            if (gm == null || gm.Weather == null) return;
            if (_cam == null)
            {
                _cam = Camera.main;
                if (_cam == null) return;
                // The last position is seeded on first sight of the camera, so the first velocity
                // is not a jump from the origin.
                _lastCamPos = _cam.transform.position;
            }

            // Scaled time: while paused dt is 0, the velocity is left alone, and the guard avoids
            // dividing by zero.
            float dt = Time.deltaTime;
            var cfg = Cfg;
            var w = gm.Weather;
            var preset = w.Current;

            var camPos = _cam.transform.position;
            if (dt > 1e-5f)
            {
                var inst = (camPos - _lastCamPos) / dt;
                // A 30 units/s cap keeps a teleport or cut from flinging the far column away.
                inst = Vector3.ClampMagnitude(inst, 30f);
                // Smoothed, so the far column's lead follows the camera instead of buzzing with it.
                _camVelocity = Vector3.Lerp(_camVelocity, inst, 1f - Mathf.Exp(-4f * dt));
            }
            _lastCamPos = camPos;

            // Act 3 gets the full near cloud; otherwise it follows the storm.
            float nearTarget = gm.Acts != null && gm.Acts.Current == ActId.Act3 ? 1f : w.StormMix * cfg.nearStormShare;
            // With nearBlendSpeed 0.5, the near cloud takes 2 s to go from none to full.
            _nearWeight = Mathf.MoveTowards(_nearWeight, nearTarget, cfg.nearBlendSpeed * dt);

            // Example: gustBoost 0.5 during a full-strength gust carries flakes 1.5 times as far.
            float gust = 1f + cfg.gustBoost * (w.GustActive ? w.GustStrength01 : 0f);
            float windLen = preset.windStrength * cfg.windCarry * gust;
            var windVec = w.WindDirection * windLen;
            // Example: snowSpeed 10 falls at 3.5, and never slower than minFallSpeed.
            float fall = Mathf.Max(cfg.minFallSpeed, preset.snowSpeed * 0.35f);

            // The far column leads the camera's horizontal travel, sits upwind and is raised a quarter of its
            // height; the near cloud hangs just in front of the lens.
            _farT.position = camPos + new Vector3(_camVelocity.x, 0f, _camVelocity.z) * cfg.leadSeconds + windVec * -0.5f + Vector3.up * (cfg.farVolume.y * 0.25f);
            _nearT.position = camPos + _cam.transform.forward * 1.5f;

            Drive(_far, preset.snowDensity * cfg.farRate, windVec, fall, cfg.turbulence);
            Drive(_near, preset.snowDensity * cfg.nearRate * _nearWeight, windVec * 1.15f, fall * 0.8f, cfg.turbulence * 1.5f);
        }

        static void Drive(ParticleSystem ps, float rate, Vector3 wind, float fall, float turbulence)
        {
            var em = ps.emission;
            em.rateOverTime = rate;
            // Stopping only stops emission, so flakes already in the air finish their fall instead
            // of vanishing.
            if (rate > 0.5f && !ps.isPlaying) ps.Play();
            else if (rate <= 0.5f && ps.isPlaying) ps.Stop(false, ParticleSystemStopBehavior.StopEmitting);

            var vel = ps.velocityOverLifetime;
            vel.x = wind.x;
            // Falling is negative y; any vertical wind component adds to it.
            vel.y = -fall + wind.y;
            vel.z = wind.z;

            var noise = ps.noise;
            noise.strength = turbulence;
        }
    }
}
