/*
 * Each unseated frame, Update runs Look, Walk and Bob in that order. Look turns the body by yaw
 * and the eye point by pitch. Walk picks a target speed from warmth, surface, jams and freezing,
 * then moves the CharacterController. Bob offsets and tilts the eye point with step bob, a jam
 * kick, storm tremor and gust lean. Warmth is read and written through the manager's warmth holder
 * when one exists; otherwise a local value is used. Walk and Bob share the jam timer and _jamKick,
 * and Bob publishes step events. Teleport and SetSeated clear the movement state. Execution order
 * -100 makes this Update run before default-order scripts.
 */
using System;
using LastRide.Core;
using LastRide.Save;
using Unity.Cinemachine;
using UnityEngine;

namespace LastRide.Player
{
    /// <summary>
    /// First-person robot: moved by a <see cref="CharacterController"/> with gravity, looked
    /// around with the mouse through the child eye point <see cref="cameraPivot"/>. Walking
    /// speed and camera bob depend on warmth; in the cold the mechanism jams now and then.
    /// Balance comes from <see cref="GameManager.Balance"/> when a manager exists, otherwise
    /// from default settings.
    /// </summary>
    [DefaultExecutionOrder(-100)]
    [RequireComponent(typeof(CharacterController))]
    public sealed class RobotController : MonoBehaviour
    {
        /// <summary>
        /// Awake saves its local position as the rest point for bob offsets. Its local rotation is
        /// rewritten every frame.
        /// </summary>
        [Tooltip("Точка глаз: сюда ставится камера. Поворачивается по тангажу.")]
        public Transform cameraPivot;
        /// <summary>
        /// If left empty, Awake looks for one among cameraPivot's children. ApplyCameraPriority
        /// switches its priority between 20 and 0.
        /// </summary>
        public CinemachineCamera cinemachineCamera;
        [Header("Обзор")]
        public Vector2 pitchLimits = new Vector2(-80f, 80f);
        [Tooltip("Защита от скачков дельты мыши, пикселей за кадр.")]
        public float maxLookDeltaPerFrame = 250f;
        public bool mouseLookEnabled = true;
        /// <summary>
        /// Combined with the global InvertY by XOR, so turning both on gives normal look.
        /// </summary>
        public bool invertY;

        [Header("Движение")]
        public float gravity = 20f;
        public float groundSnap = 0.3f;

        [Header("Покачивание камеры")]
        [Tooltip("Шагов в секунду при полном тепле (при холоде — реже).")]
        public float bobStepsPerSecondWarm = 1.9f;
        public float bobStepsPerSecondCold = 0.9f;
        /// <summary>
        /// These amplitudes are multiplied by _bobAmount, so they reach full size only at walking
        /// speed.
        /// </summary>
        public float bobVertical = 0.035f;
        public float bobSide = 0.02f;
        public float bobRollDegrees = 0.5f;

        [Header("Заедание механизма")]
        [Tooltip("Просадка камеры при заедании, м.")]
        public float jamKickDrop = 0.05f;
        [Tooltip("Наклон камеры вниз при заедании, градусов.")]
        public float jamKickPitch = 1.6f;
        [Tooltip("Скорость затухания толчка, 1/с.")]
        public float jamKickDecay = 7f;

        CharacterController _cc;
        /// <summary>
        /// Only the horizontal part carries over between frames. Walk zeroes y after each move and
        /// keeps fall speed in _verticalSpeed.
        /// </summary>
        Vector3 _velocity;
        float _yaw;
        float _pitch;
        float _verticalSpeed;
        /// <summary>
        /// Radians. It advances only while the bob amount is above 0.01.
        /// </summary>
        float _bobPhase;
        float _bobAmount;
        /// <summary>
        /// Seconds left in the current jam. Any value above zero counts as jammed.
        /// </summary>
        float _jamTimeLeft;
        /// <summary>
        /// Countdown to the next jam. It only ticks while warmth is below the jam threshold.
        /// </summary>
        float _nextJamIn;
        Vector3 _pivotRest;

        // Fallback settings when there is no GameManager.
        GameBalance.MovementSettings _fallbackMove;
        GameBalance.WarmthSettings _fallbackWarmth;

        /// <summary>
        /// The setter passes the value to the manager's warmth holder, or to _localWarmth when
        /// there is none. No clamping happens here.
        /// </summary>
        public float warmth
        {
            get
            {
                var gm = GameManager.Instance;
                if (gm == null || gm.Warmth == null)
                    return _localWarmth;
                return gm.Warmth.Value;
            }
            set
            {
                var gm = GameManager.Instance;
                if (gm != null && gm.Warmth != null)
                    gm.Warmth.SetValue(value);
                else
                    _localWarmth = value;
            }
        }
        float _localWarmth = 100f;

        /// <summary>Active robot of the level; set in <see cref="OnEnable"/>.</summary>
        public static RobotController Active { get; private set; }

        /// <summary>
        /// Horizontal only. A velocity of (3, -2, 4) gives 5.
        /// </summary>
        public float Speed => new Vector2(_velocity.x, _velocity.z).magnitude;
        public Vector3 Velocity => _velocity;
        public bool IsGrounded => _cc != null && _cc.isGrounded;
        public bool IsJammed => _jamTimeLeft > 0f;
        public float Yaw => _yaw;
        public float Pitch => _pitch;
        public SurfaceType Surface { get; private set; }
        public CharacterController Body => _cc;

        /// <summary>Current walking speed: between the cold and warm speeds by warmth.</summary>
        public float WalkSpeed =>
            Mathf.Lerp(Move.walkSpeedCold, Move.walkSpeedWarm,
                       Mathf.Clamp01(warmth / WarmMax));

        GameBalance.MovementSettings Move
        {
            get
            {
                var gm = GameManager.Instance;
                if (gm != null && gm.Balance != null)
                    return gm.Balance.movement;
                return _fallbackMove ??= new GameBalance.MovementSettings();
            }
        }

        GameBalance.WarmthSettings WarmthCfg
        {
            get
            {
                var gm = GameManager.Instance;
                if (gm != null && gm.Balance != null)
                    return gm.Balance.warmth;
                return _fallbackWarmth ??= new GameBalance.WarmthSettings();
            }
        }

        float WarmMax => WarmthCfg.max;

        /// <summary>External velocity added to the movement each frame.</summary>
        public Vector3 ExternalVelocity { get; set; }

        /// <summary>Replaces the movement input when set.</summary>
        public Vector2? MoveOverride { get; set; }

        /// <summary>
        /// Yaw is taken from the object's current heading, so the view starts where the robot
        /// faces. Pitch starts at zero.
        /// </summary>
        void Awake()
        {
            _cc = GetComponent<CharacterController>();
            if (cinemachineCamera == null && cameraPivot != null)
                cinemachineCamera = cameraPivot.GetComponentInChildren<CinemachineCamera>();
            if (cameraPivot != null)
                _pivotRest = cameraPivot.localPosition;
            _yaw = transform.eulerAngles.y;
            _nextJamIn = NextJamInterval();
        }

        void OnEnable()
        {
            Active = this;
            EventBus<PlayerModeChanged>.Subscribe(OnModeChanged);
            ApplyCameraPriority();
        }

        void OnDisable()
        {
            // The field is cleared only if it still points here, so a robot enabled later keeps
            // Active.
            if (Active == this) Active = null;
            EventBus<PlayerModeChanged>.Unsubscribe(OnModeChanged);
        }

        void Start()
        {
            // The line reads Active rather than this, so it shows whichever robot is active when
            // it is drawn.
            DebugTools.DebugOverlay.RegisterLine("Робот", () =>
                Active == null ? "—"
                    : $"v {Active.Speed:0.00} м/с (ходьба {Active.WalkSpeed:0.00}), {Active.Surface}, "
                      + $"тепло {Active.warmth:0}{(Active.IsJammed ? ", ЗАЕДАНИЕ" : "")}");
        }

        void OnModeChanged(PlayerModeChanged e) => ApplyCameraPriority();

        /// <summary>
        /// Also true when there is no manager.
        /// </summary>
        bool IsActiveMode =>
            GameManager.Instance == null || GameManager.Instance.PlayerMode != PlayerMode.InVan;

        void ApplyCameraPriority()
        {
            if (cinemachineCamera == null) return;
            // 20 while the robot is in use, 0 while the player is in the van.
            cinemachineCamera.Priority = new PrioritySettings
            {
                Enabled = true,
                Value = IsActiveMode ? 20 : 0,
            };
        }

        /// <summary>Instant move to a point (level load, portal).
        /// The controller is disabled so it does not override the new position.</summary>
        public void Teleport(Vector3 position, float yaw)
        {
            _cc.enabled = false;
            transform.position = position;
            _cc.enabled = true;
            // Clearing both speeds keeps a fall or run from carrying over to the new spot.
            _yaw = yaw;
            _pitch = 0f;
            _velocity = Vector3.zero;
            _verticalSpeed = 0f;
            ApplyRotation();
        }

        public bool Seated { get; private set; }

        /// <summary>Seated in the vehicle: the CharacterController and movement are parked
        /// and the body is attached to the seat.</summary>
        public void SetSeated(bool seated, Transform seat)
        {
            Seated = seated;
            if (seated)
            {
                _cc.enabled = false;
                // worldPositionStays is false, and the local pose is then zeroed, so the body sits
                // exactly on the seat.
                transform.SetParent(seat, false);
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
                _velocity = Vector3.zero;
                _verticalSpeed = 0f;
                // A leftover override cannot move the robot after it stands up.
                MoveOverride = null;
            }
            else
            {
                // Keeps the world pose left by the seat. _yaw is unchanged, so the next Look
                // resets the body heading to it.
                transform.SetParent(null, true);
                _cc.enabled = true;
            }
        }

        /// <summary>Sets the view angles directly; pitch is clamped to the limits.</summary>
        public void SetLook(float yaw, float pitch)
        {
            _yaw = yaw;
            _pitch = Mathf.Clamp(pitch, pitchLimits.x, pitchLimits.y);
            ApplyRotation();
        }

        // =========================================================== Dynamics

        void Update()
        {
            // While seated, look, walk and bob all stop, so the eye point keeps its last pose.
            if (Seated) return;

            float dt = Time.deltaTime;
            // A zero delta, such as when time scale is 0, skips the frame so nothing advances.
            if (dt <= 0f) return;

            bool active = IsActiveMode && (GameManager.Instance == null ||
                                           GameManager.Instance.IsGameplayActive);

            // Look runs first so Walk uses this frame's right and forward. Bob runs last so it
            // reads the new Speed and grounded state.
            Look(active);
            Walk(active, dt);
            Bob(dt);
        }

        void Look(bool active)
        {
            // Rotation is still applied so bob roll keeps working while input is off.
            if (!active || !mouseLookEnabled)
            {
                ApplyRotation();
                return;
            }

            // Clamp first, then multiply by the balance and user sensitivities.
            Vector2 d = Vector2.ClampMagnitude(GameInput.Look, maxLookDeltaPerFrame)
                      * Move.mouseSensitivity * GameSettings.MouseSensitivity;
            _yaw += d.x;
            // With no inversion the mouse y is negated before being added to pitch. With inversion
            // it is added as it is.
            _pitch = Mathf.Clamp(_pitch + (invertY ^ GameSettings.InvertY ? d.y : -d.y),
                                 pitchLimits.x, pitchLimits.y);
            ApplyRotation();
        }

        void ApplyRotation()
        {
            // The body takes only yaw. The pivot adds pitch and the previous frame's bob roll, and
            // Bob may overwrite it later this frame.
            transform.rotation = Quaternion.Euler(0f, _yaw, 0f);
            if (cameraPivot != null)
                cameraPivot.localRotation = Quaternion.Euler(_pitch, 0f, 0f)
                    * Quaternion.Euler(0f, 0f, _bobRoll);
        }

        /// <summary>Number of mechanism jams so far.</summary>
        public int JamCount { get; private set; }
        /// <summary>
        /// Set to 1 when a jam starts. Bob decays it toward 0.
        /// </summary>
        float _jamKick;
        /// <summary>
        /// Written by Bob and reused by ApplyRotation.
        /// </summary>
        float _bobRoll;

        void Walk(bool active, float dt)
        {
            // Surface under the robot.
            var move = Move;
            // Sampled at the current position every frame, before the speed is picked.
            Surface = Surfaces.At(transform.position);
            Vector2 inMove = active
                ? (MoveOverride ?? GameInput.Move)
                : Vector2.zero;
            // Only inputs longer than 1 are normalized, so a diagonal does not run faster but a
            // half-pressed stick still gives half speed.
            if (inMove.sqrMagnitude > 1f) inMove.Normalize();

            // Runs before the target speed is set, so a jam that starts this frame stops the robot
            // at once.
            UpdateJam(dt);

            // For example, a walk speed of 2 with a deep snow multiplier of 0.5 gives 1. A freeze
            // progress of 0.25 then leaves 0.75.
            float target = WalkSpeed;
            if (Surface == SurfaceType.DeepSnow)
                target *= move.deepSnowSpeedMultiplier;
            if (IsJammed) target = 0f;

            // Freezing slows the robot down.
            var gm = GameManager.Instance;
            if (gm != null && gm.Warmth != null)
                target *= 1f - gm.Warmth.FreezeProgress;

            Vector3 wishDir = transform.right * inMove.x + transform.forward * inMove.y;
            Vector3 wishVelocity = wishDir * target;

            // Inertia on ice: steer more slowly. Elsewhere - almost instantaneous.
            float accelSeconds = Surface == SurfaceType.Ice
                ? Mathf.Max(0.01f, move.iceInertiaSeconds)
                : 0.08f;
            // A jam brakes hard, reaching zero within about 0.05 s.
            if (IsJammed) accelSeconds = 0.05f;

            Vector3 horizontal = new Vector3(_velocity.x, 0f, _velocity.z);
            // The step is walkSpeedWarm divided by accelSeconds, per second. With a warm speed of
            // 3 and 0.08 s, that is 37.5 m/s², so full speed comes in 0.08 s. With 1 s of ice
            // inertia it takes a full second.
            horizontal = Vector3.MoveTowards(horizontal, wishVelocity,
                                             move.walkSpeedWarm / accelSeconds * dt);

            // Gravity.
            if (_cc.isGrounded && _verticalSpeed < 0f)
                _verticalSpeed = -2f;
            else
                _verticalSpeed -= gravity * dt;

            // When grounded and falling, _verticalSpeed was pinned to -2 so the controller keeps
            // pressing into the ground. In the air, gravity builds up.
            _velocity = new Vector3(horizontal.x, _verticalSpeed, horizontal.z);

            // External velocity only adds displacement. It is not stored, so it never builds up or
            // shows in Speed.
            _cc.Move((_velocity + ExternalVelocity) * dt);
            // Velocity therefore always reports y as 0.
            _velocity.y = 0f;
        }

        void UpdateJam(float dt)
        {
            var warmthCfg = WarmthCfg;
            // During a jam only its timer runs, and the next interval is left alone.
            if (_jamTimeLeft > 0f)
            {
                _jamTimeLeft -= dt;
                return;
            }

            // At or above the threshold the interval is re-rolled every frame, so the countdown
            // starts fresh once warmth drops below it.
            if (warmth >= warmthCfg.jamThreshold)
            {
                _nextJamIn = NextJamInterval();
                return;
            }

            _nextJamIn -= dt;
            if (_nextJamIn <= 0f)
            {
                // Duration, kick, count and event all come from one trigger. A new interval is
                // rolled at once.
                _jamTimeLeft = warmthCfg.jamDuration;
                _nextJamIn = NextJamInterval();
                _jamKick = 1f;
                JamCount++;
                EventBus<MechanismJammed>.Publish(new MechanismJammed
                {
                    Duration = warmthCfg.jamDuration,
                });
            }
        }

        /// <summary>The colder it is, the sooner the next jam.</summary>
        float NextJamInterval()
        {
            var warmthCfg = WarmthCfg;
            // Warmth is taken relative to the threshold, which is floored at 1. With a threshold
            // of 40 and warmth 10, t is 0.25, so the interval lies a quarter of the way from
            // jamInterval.y to jamInterval.x, then is scaled by 0.7 to 1.3.
            float t = Mathf.Clamp01(warmth / Mathf.Max(1f, warmthCfg.jamThreshold));
            return Mathf.Lerp(warmthCfg.jamInterval.y, warmthCfg.jamInterval.x, t)
                   * UnityEngine.Random.Range(0.7f, 1.3f);
        }

        void Bob(float dt)
        {
            if (cameraPivot == null) return;

            // Warmth over max sets the step rate. Speed over the cold walk speed sets the
            // amplitude, so even a cold robot at its walking pace bobs fully.
            float warmth01 = Mathf.Clamp01(warmth / WarmMax);
            float spsNow = Mathf.Lerp(bobStepsPerSecondCold, bobStepsPerSecondWarm, warmth01);
            float targetAmp = _cc.isGrounded
                ? Mathf.Clamp01(Speed / Mathf.Max(0.1f, Move.walkSpeedCold))
                : 0f;
            // The amplitude eases toward its target at 6 per second, taking about 0.17 s from 0 to
            // 1.
            _bobAmount = Mathf.MoveTowards(_bobAmount, targetAmp, 6f * dt);

            float prev = _bobPhase;
            // The phase holds still when the robot stands, so the bob picks up where it stopped.
            _bobPhase += spsNow * Mathf.PI * 2f * dt * (_bobAmount > 0.01f ? 1f : 0f);

            // A step event twice per bob cycle.
            if (_bobAmount > 0.3f &&
                Mathf.FloorToInt(_bobPhase / Mathf.PI) != Mathf.FloorToInt(prev / Mathf.PI))
            {
                EventBus<RobotStep>.Publish(new RobotStep
                {
                    Surface = Surface,
                    Strength = Mathf.Clamp01(Speed / Mathf.Max(0.1f, Move.walkSpeedWarm)),
                });
            }

            // Vertical runs at twice the side frequency, so the camera dips on every step while
            // swaying once per cycle.
            float vert = Mathf.Sin(_bobPhase * 2f) * bobVertical;
            float side = Mathf.Cos(_bobPhase) * bobSide;

            // After a jam the camera drops and tilts down, then recovers.
            _jamKick = Mathf.MoveTowards(_jamKick, 0f, jamKickDecay * dt);

            // Storm: Perlin tremor in pitch and roll, scaled by
            // <see cref="GameBalance.WeatherSettings.robotStormTremorDeg"/> and the storm mix;
            // gusts lean the view sideways.
            float tremorPitch = 0f, tremorRoll = 0f, gustLean = 0f;
            var gmW = GameManager.Instance;
            if (gmW != null && gmW.Weather != null && gmW.Balance != null)
            {
                var w = gmW.Balance.weather;
                // Unscaled time keeps the tremor running whatever the time scale. Different fixed
                // Perlin coordinates keep pitch and roll independent.
                float t = Time.unscaledTime * 17f;
                float mix = gmW.Weather.StormMix;
                // Perlin output from 0 to 1 is mapped to about -1 to 1, then scaled by the tremor
                // degrees and the storm mix.
                tremorPitch = (Mathf.PerlinNoise(t, 1.7f) - 0.5f) * 2f * w.robotStormTremorDeg * mix;
                tremorRoll = (Mathf.PerlinNoise(2.9f, t) - 0.5f) * 2f * w.robotStormTremorDeg * mix;
                // Positive when the gust blows along the robot's right. The negated value gives
                // the lean.
                float push = Vector3.Dot(gmW.Weather.GustDirection, transform.right);
                gustLean = -push * w.robotGustLeanDeg * gmW.Weather.GustStrength01 * gmW.Weather.GustPower;
            }
            // Rest position plus bob scaled by amplitude, minus the jam drop.
            cameraPivot.localPosition = _pivotRest + new Vector3(side, vert, 0f) * _bobAmount
                                        + Vector3.down * (jamKickDrop * _jamKick);
            _bobRoll = Mathf.Cos(_bobPhase) * bobRollDegrees * _bobAmount;
            // This replaces the rotation Look set this frame, adding the jam pitch, tremor and
            // gust lean on top of pitch and bob roll.
            cameraPivot.localRotation = Quaternion.Euler(_pitch + jamKickPitch * _jamKick + tremorPitch,
                                                         0f, _bobRoll + tremorRoll + gustLean);
        }
    }
}
