/*
 * Moves this Cinemachine camera's transform every LateUpdate so it trails the assigned van. A
 * smoothed heading follows the van's flat yaw, and the player's orbit yaw and pitch are added on
 * top; after idle time, while the van moves, the orbit eases back behind it. A pivot above the van
 * leads by velocity and is smoothed. The camera sits on a sphere around that pivot, pulled in by a
 * sphere cast against ground geometry. Rotation shake mixes suspension bumps, speed, storm and
 * gusts, and the last enabled instance is exposed statically so AddTrauma can reach it.
 */
using LastRide.Core;
using LastRide.Save;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;

namespace LastRide.Vehicle
{
    /// <summary>
    /// Камера, следующая за фургоном: курс с задержкой, орбита по вводу обзора с возвратом за спину,
    /// зум колёсиком, отвод от препятствий, дрожь от кочек, скорости и погоды.
    /// Угол обзора задаётся линзе CinemachineCamera на том же объекте.
    /// </summary>
    [RequireComponent(typeof(CinemachineCamera))]
    [DefaultExecutionOrder(-200)]
    public sealed class VanCamera : MonoBehaviour
    {
        public VanController van;

        /// <summary>
        /// Set on enable and cleared on disable only if it still points here, so with several
        /// cameras the most recently enabled one receives trauma.
        /// </summary>
        static VanCamera _active;
        public static VanCamera Active => _active;

        CinemachineCamera _cm;
        /// <summary>
        /// Default settings, created once and reused when neither the GameManager balance nor
        /// GameConfig supplies camera settings.
        /// </summary>
        GameBalance.VanCameraSettings _fallback;

        float _baseYaw;
        float _baseYawVel;

        // Орбита.
        float _orbitYaw;
        float _orbitPitch;
        /// <summary>
        /// Seconds since look input last passed the threshold; recentering waits until this exceeds
        /// recenterDelay.
        /// </summary>
        float _idleTime;

        // Точка слежения.
        Vector3 _pivot;
        Vector3 _pivotVel;
        /// <summary>
        /// Actual pivot-to-camera distance after collision; it may drop at once but grows at most 6
        /// units per second.
        /// </summary>
        float _distanceCurrent;

        // Дрожь от удара.
        float _trauma;
        /// <summary>
        /// Previous frame's suspension compression; the frame-to-frame difference is what adds bump
        /// trauma.
        /// </summary>
        float _lastCompression;
        /// <summary>
        /// False until the first Snap, so smoothing never starts from zeroed pivot and yaw.
        /// </summary>
        bool _initialized;
        public bool mouseLookEnabled = true;
        /// <summary>
        /// Caps the look vector per frame so one huge input delta cannot whip the orbit around.
        /// </summary>
        const float MaxLookDeltaPerFrame = 250f;
        float _zoomTarget = 1f, _zoom = 1f;

        /// <summary>
        /// Lookup order: GameManager balance, then GameConfig.Load(), then the cached fallback.
        /// </summary>
        GameBalance.VanCameraSettings Settings
        {
            get
            {
                var gm = GameManager.Instance;
                if (gm != null && gm.Balance != null)
                    return gm.Balance.vanCamera;

                var cfg = GameConfig.Load();
                if (cfg != null && cfg.balance != null)
                    return cfg.balance.vanCamera;

                return _fallback ??= new GameBalance.VanCameraSettings();
            }
        }

        /// <summary>
        /// Does nothing when no camera is active; the sum is clamped to 0..1. Shake grows with
        /// trauma squared, so 0.5 gives a quarter of maxShakeAngle.
        /// </summary>
        public static void AddTrauma(float amount)
        {
            if (_active != null)
                _active._trauma = Mathf.Clamp01(_active._trauma + amount);
        }

        public float OrbitYaw => _orbitYaw;
        public float OrbitPitch => _orbitPitch;

        void Awake() => _cm = GetComponent<CinemachineCamera>();
        void OnEnable() => _active = this;
        void OnDisable() { if (_active == this) _active = null; }

        /// <summary>Сразу встать за фургоном, без сглаживания.</summary>
        public void Snap()
        {
            if (van == null)
                return;

            _baseYaw = FlatYaw(van.transform);
            _baseYawVel = 0f;
            _orbitYaw = _orbitPitch = 0f;
            _pivot = PivotTarget(Settings);
            _pivotVel = Vector3.zero;
            _distanceCurrent = Radius(Settings);
            _initialized = true;
            // _initialized is already true here, so this LateUpdate does not call Snap again, and
            // the camera is placed within the same call.
            LateUpdate();
        }

        void LateUpdate()
        {
            if (van == null)
                return;

            var s = Settings;
            // Unscaled time keeps the camera responsive when the time scale is zero.
            float dt = Time.unscaledDeltaTime;
            if (dt <= 0f)
                return;

            if (!_initialized)
                Snap();

            // 1. Базовый курс крутится с фургоном, с задержкой. SmoothDampAngle идёт по короткой дуге.
            float carYaw = FlatYaw(van.transform);
            _baseYaw = Mathf.SmoothDampAngle(_baseYaw, carYaw, ref _baseYawVel, s.yawSmoothTime, float.PositiveInfinity, dt);

            // 2. Орбита: ввод обзора — вокруг курса, без ввода на ходу — возврат за спину.
            Vector2 look = mouseLookEnabled
                ? Vector2.ClampMagnitude(GameInput.Look, MaxLookDeltaPerFrame)
                : Vector2.zero; // ограничение рывка за один кадр
            // Squared magnitude 0.25 means input shorter than 0.5 counts as idle and lets
            // recentering run.
            if (look.sqrMagnitude > 0.25f)
            {
                float sens = s.orbitSensitivity * GameSettings.MouseSensitivity;
                _orbitYaw += look.x * sens;
                // InvertY flips the vertical sign, and the result is clamped to orbitPitchRange (x
                // is min, y is max).
                _orbitPitch = Mathf.Clamp(_orbitPitch + (GameSettings.InvertY ? look.y : -look.y) * sens, s.orbitPitchRange.x, s.orbitPitchRange.y);
                _idleTime = 0f;
            }
            else
            {
                _idleTime += dt;
                // Recentering requires speed above 2, so a parked van keeps the chosen view; both
                // angles move at recenterSpeed degrees per second.
                if (_idleTime > s.recenterDelay && van.Speed > 2f)
                {
                    float t = s.recenterSpeed * dt;
                    _orbitYaw = Mathf.MoveTowardsAngle(_orbitYaw, 0f, t);
                    _orbitPitch = Mathf.MoveTowards(_orbitPitch, 0f, t);
                }
            }
            // Wraps yaw into [-180, 180): for example 190 becomes Repeat(370, 360) - 180 = -170.
            _orbitYaw = Mathf.Repeat(_orbitYaw + 180f, 360f) - 180f;

            // Колёсико — приблизить/отдалить (только в режиме фургона).
            var gmz = GameManager.Instance;
            // Scroll zoom only works during gameplay with the player in the van.
            if (mouseLookEnabled && gmz != null && gmz.IsGameplayActive && gmz.PlayerMode == PlayerMode.InVan)
            {
                var mz = Mouse.current;
                float sc = mz != null ? mz.scroll.ReadValue().y : 0f;
                if (Mathf.Abs(sc) > 0.01f)
                    _zoomTarget = Mathf.Clamp(_zoomTarget - Mathf.Clamp(sc, -1f, 1f) * s.zoomStep, s.zoomMin, s.zoomMax);
            }
            // Clamped again every frame so changed zoom limits take effect even without scrolling.
            _zoomTarget = Mathf.Clamp(_zoomTarget, s.zoomMin, s.zoomMax);
            // Frame-rate independent smoothing: with zoomSmooth 10 and dt 0.016, about 15% of the
            // remaining gap closes this frame.
            _zoom = Mathf.Lerp(_zoom, _zoomTarget, 1f - Mathf.Exp(-s.zoomSmooth * dt));

            _pivot = Vector3.SmoothDamp(_pivot, PivotTarget(s), ref _pivotVel, s.followSmoothTime, float.PositiveInfinity, dt);

            // 4. Положение камеры: дистанция с учётом зума и препятствий.
            float azimuth = _baseYaw + _orbitYaw;
            // rot * Vector3.back points from the pivot toward the camera, tilted by base pitch
            // plus orbit pitch.
            var rot = Quaternion.Euler(s.pitchDown + _orbitPitch, azimuth, 0f);
            float R = Radius(s) * _zoom;

            float wanted = R;
            // On a ground hit the camera sits 0.05 in front of it, but never closer than 0.8;
            // triggers are ignored.
            if (Physics.SphereCast(_pivot, s.collisionRadius, rot * Vector3.back, out var hit, R, Layers.GroundMask, QueryTriggerInteraction.Ignore))
                wanted = Mathf.Max(0.8f, hit.distance - 0.05f);

            // Shrinking happens instantly so the camera does not clip through geometry; growing is
            // gradual so it does not pop back out.
            _distanceCurrent = wanted < _distanceCurrent
                ? wanted
                : Mathf.MoveTowards(_distanceCurrent, wanted, 6f * dt);

            // 5. Дрожь от кочек — по просадке подвески; от скорости и погоды — ровный гул.
            float compression = van.SuspensionCompression01;
            float spikes = Mathf.Abs(compression - _lastCompression);
            _lastCompression = compression;
            // Bump trauma only accumulates while grounded, so airborne suspension changes add
            // nothing.
            _trauma = Mathf.Clamp01(_trauma + spikes * s.bumpTraumaScale * (van.IsGrounded ? 1f : 0f));

            var gm = GameManager.Instance;
            // Without a balance, 14 is used as the top speed for the rumble ratio.
            float maxSpeed = gm != null && gm.Balance != null ? gm.Balance.van.maxSpeed : 14f;
            float driving = Mathf.Clamp01(van.Speed / Mathf.Max(0.1f, maxSpeed));
            // At full speed with no trauma the shake is rumbleAtMaxSpeed; trauma 1 adds the whole
            // maxShakeAngle.
            float shakeAngle = s.rumbleAtMaxSpeed * driving + s.maxShakeAngle * _trauma * _trauma;
            if (gm != null && gm.Weather != null && gm.Balance != null)
            {
                var wv = gm.Balance.weather;
                shakeAngle += wv.vanCameraStormRumbleDeg * gm.Weather.StormMix
                              + wv.vanCameraGustRumbleDeg * gm.Weather.GustStrength01 * gm.Weather.GustPower;
            }
            // Decay is linear and comes after shakeAngle, so this frame still uses the undecayed
            // trauma.
            _trauma = Mathf.Max(0f, _trauma - s.traumaDecay * dt);

            float u = Time.unscaledTime * s.shakeFrequency;
            // Each axis samples Perlin noise on a different fixed row so the axes are
            // uncorrelated; pitch and yaw span about ±shakeAngle, roll about ±0.6 of it.
            var shake = Quaternion.Euler(
                (Mathf.PerlinNoise(u, 0.30f) - 0.5f) * 2f * shakeAngle,
                (Mathf.PerlinNoise(0.70f, u) - 0.5f) * 2f * shakeAngle,
                (Mathf.PerlinNoise(u, 5.10f) - 0.5f) * 1.2f * shakeAngle);

            // Shake only rotates the camera; the position comes from the smoothed pivot and
            // collision distance.
            transform.SetPositionAndRotation(_pivot + rot * Vector3.back * _distanceCurrent, rot * shake);

            // Угол обзора — из настроек.
            var lens = _cm.Lens;
            lens.FieldOfView = s.fieldOfView;
            _cm.Lens = lens;
        }

        /// <summary>Куда смотрит камера: над фургоном, с опережением по скорости.</summary>
        Vector3 PivotTarget(GameBalance.VanCameraSettings s)
        {
            // Высота с поправкой на наклон камеры.
            float height = s.height - s.distance * Mathf.Tan(s.pitchDown * Mathf.Deg2Rad);
            // The height is lowered by distance·tan(pitchDown) so the view aims at the van.
            // Velocity times followSmoothTime leads the target, offsetting the lag added by
            // SmoothDamp.
            var lead = van.Body.linearVelocity * s.followSmoothTime;
            return van.transform.position + lead + Vector3.up * height;
        }

        /// <summary>Полный радиус так, чтобы горизонтально оставалось distance.</summary>
        static float Radius(GameBalance.VanCameraSettings s)
            => s.distance / Mathf.Max(0.05f, Mathf.Cos(s.pitchDown * Mathf.Deg2Rad));

        /// <summary>Направление фургона в плоскости земли.</summary>
        static float FlatYaw(Transform t)
        {
            // A nearly vertical forward (squared length ≤ 0.0001) falls back to euler yaw;
            // otherwise Atan2(x, z) gives 0° along +z and 90° along +x.
            var fwd = Vector3.ProjectOnPlane(t.forward, Vector3.up);
            return fwd.sqrMagnitude > 0.0001f
                ? Mathf.Atan2(fwd.x, fwd.z) * Mathf.Rad2Deg
                : t.eulerAngles.y;
        }
    }
}
