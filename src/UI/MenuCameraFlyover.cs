using LastRide.Core;
using UnityEngine;

namespace LastRide.UI
{
    // Menu camera flight: orbits the target with a breathing radius and height
    // and a sideways look offset. Reads its parameters from Balance.menu each
    // frame, falling back to defaults, so the shot is re-tunable in the asset
    // without touching the scene.
    public sealed class MenuCameraFlyover : MonoBehaviour
    {
        public Vector3 target = new Vector3(0f, 0.8f, 0f);
        public float startAngleDegrees = 200f;

        private float _angle;
        private GameBalance.MenuSettings _fallback;

        private GameBalance.MenuSettings Cfg
        {
            get
            {
                GameManager gm = GameManager.Instance;
                return gm != null && gm.Balance != null
                    ? gm.Balance.menu
                    : _fallback ?? (_fallback = new GameBalance.MenuSettings());
            }
        }

        private void OnEnable()
        {
            // Every enable restarts the orbit from the same angle. Apply(0) places the camera
            // immediately rather than at the first Update.
            _angle = startAngleDegrees;
            Apply(0f);
        }

        private void Update()
        {
            // Unscaled time keeps the flight moving while timeScale is 0.
            Apply(Time.unscaledDeltaTime);
        }

        private void Apply(float dt)
        {
            GameBalance.MenuSettings cfg = Cfg;
            _angle += cfg.cameraOrbitDegreesPerSecond * dt;

            // 0..1..0 breath between the near and far ends of radius and height.
            float breathPeriod = Mathf.Max(1f, cfg.cameraBreathSeconds);
            // With a 10 s period: wave is 0 at t = 0, 1 at t = 5 and back to 0 at t = 10.
            float wave = 0.5f - 0.5f * Mathf.Cos(Time.unscaledTime / breathPeriod * Mathf.PI * 2f);
            float radius = Mathf.Lerp(cfg.cameraRadius.x, cfg.cameraRadius.y, wave);
            float height = Mathf.Lerp(cfg.cameraHeight.x, cfg.cameraHeight.y, wave);

            float azimuth = _angle * Mathf.Deg2Rad;
            // Sine on x and cosine on z: angle 0 puts the camera on the +z side of the target.
            Vector3 position = target + new Vector3(Mathf.Sin(azimuth) * radius, height,
                Mathf.Cos(azimuth) * radius);
            transform.position = position;

            // Shift the look point sideways along the tangent instead of aiming straight at the target.
            Vector3 toTarget = (target - position).normalized;
            Vector3 side = Vector3.Cross(Vector3.up, toTarget).normalized;
            transform.rotation = Quaternion.LookRotation(
                target - side * cfg.lookSideOffset - position, Vector3.up);
        }
    }

    // Menu ember: the light breathes with noise; the particles are the emitters' own job.
    // Takes the child light if none is set in the inspector.
    public sealed class MenuEmber : MonoBehaviour
    {
        public Light glow;
        public float baseIntensity = 2.2f;
        public float flicker = 0.35f; // amplitude of the flicker (fraction of the base)
        public float speed = 1.7f;

        private float _seed;

        private void Awake()
        {
            // A random phase per ember keeps several embers from flickering in step.
            _seed = Random.value * 100f;
            if (glow == null)
            {
                glow = GetComponentInChildren<Light>();
            }

            // A non-positive inspector value takes the light's own intensity instead.
            if (glow != null && baseIntensity <= 0f)
            {
                baseIntensity = glow.intensity;
            }
        }

        private void Update()
        {
            if (glow == null)
            {
                return;
            }

            float n = Time.unscaledTime * speed + _seed;
            // Two noise layers weighted 0.7 and 0.3 keep the sum roughly within 0..1.
            float noise = Mathf.PerlinNoise(n, 0.37f) * 0.7f + Mathf.PerlinNoise(n * 3.1f, 7.1f) * 0.3f;
            // Maps noise 0..1 onto (1 − flicker)..(1 + flicker) of the base. With 2.2 and 0.35
            // that is 1.43..2.97.
            glow.intensity = baseIntensity * (1f - flicker + 2f * flicker * noise);
        }
    }
}
