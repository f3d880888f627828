/*
 * Simulates a four-wheeled van on a Rigidbody with one downward raycast per wheel instead of wheel
 * colliders. Each physics step FixedUpdate takes drive input or its overrides (zeroed while
 * CanDrive is false) and moves the steering angle toward its target. It then sets each wheel's
 * spring length, load and surface from its ray, applies an anti-roll force per axle, and applies
 * tire forces capped by those loads. Last, it checks whether the van is stuck and sets it upright
 * if so. The Wheel records carry this state between the steps, and Update reads it to place and
 * spin the wheel meshes; other code reads the exposed speed and surface values and can push, brake
 * or reset the body.
 */
using LastRide.Core;
using UnityEngine;

namespace LastRide.Vehicle
{
    /// <summary>
    /// Физика фургона без WheelCollider: четыре независимых луча из «осей».
    ///
    /// Каждая сила применяется в своей точке: пружина — в верхней точке хода колеса,
    /// силы шин — над точкой контакта на высоте центра масс, стабилизатор — в точках контакта.
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    [DefaultExecutionOrder(-50)]
    public sealed class VanController : MonoBehaviour
    {
        /// <summary>
        /// Holds a wheel's mesh, the rest local position and rotation captured in Awake and its
        /// axle and side flags, plus contact, spring and load state rewritten each physics step.
        /// </summary>
        private sealed class Wheel
        {
            public Transform visual;
            public Vector3 localCenter;
            public Quaternion baseLocalRotation;
            public bool front;
            public bool left;

            public bool grounded;
            public RaycastHit hit;
            /// <summary>
            /// Distance from the top of travel, taken as the ray hit distance minus 0.42 and
            /// clamped to 0..rest + travel; an airborne wheel gets the full length.
            /// </summary>
            public float springLength;
            public float lastSpringLength;
            /// <summary>
            /// Spring force in newtons, never negative; it also caps side and drive forces for this
            /// wheel.
            /// </summary>
            public float load;
            public float spinDeg;
            public SurfaceType surface;
        }

        /// <summary>
        /// Order is FL, FR, RL, RR; FixedUpdate pairs indices 0/1 and 2/3 as the front and rear
        /// axles for anti-roll.
        /// </summary>
        private Wheel[] _wheels;
        private Rigidbody _rb;
        private GameBalance.VanSettings _cfg;
        private float _steerAngle;
        /// <summary>
        /// Seconds for which the van has been tipped over or airborne and nearly still; reset as
        /// soon as neither holds.
        /// </summary>
        private float _stuckTimer;
        private PhysicsMaterial _bodyMaterial;

        // ------------------------------------------------------------------ состояние, читаемое извне

        public float ForwardSpeed { get; private set; }
        public float Speed => Mathf.Abs(ForwardSpeed);
        public float Throttle { get; private set; }
        public float SteerAngle => _steerAngle;
        public int GroundedWheels { get; private set; }
        public bool IsGrounded => GroundedWheels > 0;
        public bool IsHandbrake { get; private set; }

        /// <summary>0 — рессоры разжаты до отказа, 1 — упор в буфер.</summary>
        public float SuspensionCompression01 { get; private set; }

        /// <summary>Доля колёс на наледи.</summary>
        public float IceFraction { get; private set; }

        /// <summary>
        /// Share of grounded wheels on deep snow; it lowers the top speed and adds drag in
        /// ApplyTireForces.
        /// </summary>
        public float DeepSnowFraction { get; private set; }

        /// <summary>
        /// Механический тормоз постороннего источника, м/с². Растёт не линейно от скорости,
        /// как coast/drag, а добавляется целиком.
        /// </summary>
        public float ForcedBrakeDeceleration { get; set; }

        /// <summary>
        /// When set, these replace GameInput for drive and handbrake, but CanDrive false still
        /// zeroes them.
        /// </summary>
        public Vector2? InputOverride { get; set; }
        public bool? HandbrakeOverride { get; set; }

        // ------------------------------------------------------------------ публичный API

        public Rigidbody Body => _rb;

        /// <inheritdoc/>
        private void Awake()
        {
            // Adds VanSnowTint when missing, so the roof snow colour is applied to every van.
            if (GetComponent<VanSnowTint>() == null)
            {
                gameObject.AddComponent<VanSnowTint>();
            }

            _rb = GetComponent<Rigidbody>();
            // Settings are resolved once and kept in _cfg for every later step.
            _cfg = ResolveConfig();

            _rb.mass = _cfg.mass;
            _rb.interpolation = RigidbodyInterpolation.Interpolate;
            _rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            _rb.linearDamping = 0f; // аэродинамика и качение задаются явно
            _rb.angularDamping = 0.5f;
            _rb.maxAngularVelocity = 6f;
            // A fixed centre of mass from the settings keeps the balance independent of the
            // collider shapes.
            _rb.automaticCenterOfMass = false;
            _rb.centerOfMass = _cfg.centerOfMass;

            // Трение кузова о сугробы и стены не нужно — всё это уже учтено шинами,
            // а лишнее трение даёт ложное торможение при прижатии к сугробу на склоне.
            _bodyMaterial = new PhysicsMaterial("VanBody")
            {
                dynamicFriction = 0f,
                staticFriction = 0f,
                bounciness = 0.05f,
                frictionCombine = PhysicsMaterialCombine.Minimum,
                bounceCombine = PhysicsMaterialCombine.Minimum,
            };
            // Only non-trigger colliders get the frictionless material; triggers keep their own.
            foreach (Collider c in GetComponentsInChildren<Collider>())
            {
                if (!c.isTrigger)
                {
                    c.sharedMaterial = _bodyMaterial;
                }
            }

            // The child names and this order must match the index pairs used for anti-roll.
            _wheels = new[]
            {
                CreateWheel("Wheel_FL", front: true, left: true),
                CreateWheel("Wheel_FR", front: true, left: false),
                CreateWheel("Wheel_RL", front: false, left: true),
                CreateWheel("Wheel_RR", front: false, left: false),
            };
        }

        private static GameBalance.VanSettings ResolveConfig()
        {
            // Looks for GameManager's balance first, then GameConfig.Load, then falls back to
            // default VanSettings.
            GameBalance balance = GameManager.Instance != null ? GameManager.Instance.Balance : null;
            if (balance == null)
            {
                GameConfig config = GameConfig.Load();
                balance = config != null ? config.balance : null;
            }
            return balance != null ? balance.van : new GameBalance.VanSettings();
        }

        private Wheel CreateWheel(string name, bool front, bool left)
        {
            // A missing child only logs an error: the wheel still casts from the van's local
            // origin, and Update skips it because its visual is null.
            Transform t = transform.Find(name);
            if (t == null)
            {
                Debug.LogError($"[VanController] Не найдено колесо {name}");
            }
            return new Wheel
            {
                visual = t,
                localCenter = t != null ? t.localPosition : Vector3.zero,
                baseLocalRotation = t != null ? t.localRotation : Quaternion.identity,
                front = front,
                left = left,
                springLength = _cfg.suspensionRest,
                lastSpringLength = _cfg.suspensionRest,
            };
        }

        /// <summary>
        /// The overlay line shows speed in km/h (m/s × 3.6), the grounded wheel count, the steering
        /// angle and flags for ice, deep snow and CanDrive off.
        /// </summary>
        private void OnEnable() => DebugTools.DebugOverlay.RegisterLine("Фургон",
            () => $"{Speed * 3.6f:0} км/ч  колёс на земле {GroundedWheels}/4  руль {_steerAngle:0}°"
                + (IceFraction > 0f ? "  ЛЁД" : "") + (DeepSnowFraction > 0f ? "  ГЛУБ.СНЕГ" : "") + (CanDrive ? "" : "  НЕ ЕДЕТ"));
        private void OnDisable() => DebugTools.DebugOverlay.UnregisterLine("Фургон");

        private void OnDestroy()
        {
            // The material is created in Awake and belongs to this component, so it is destroyed
            // with it.
            if (_bodyMaterial != null) Destroy(_bodyMaterial);
        }

        /// <inheritdoc/>
        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            Vector2 input = InputOverride ?? GameInput.Drive;
            bool handbrake = HandbrakeOverride ?? GameInput.Handbrake;
            if (!CanDrive)
            {
                input = Vector2.zero;
                handbrake = false;
            }
            // Throttle is clamped here, and steering input inside UpdateSteering.
            Throttle = Mathf.Clamp(input.y, -1f, 1f);
            IsHandbrake = handbrake;

            Vector3 up = transform.up;
            ForwardSpeed = Vector3.Dot(_rb.linearVelocity, transform.forward);

            UpdateSteering(input.x, dt);
            // Suspension must run before the anti-roll and tire steps because it sets the grounded
            // flags, hits and loads they read.
            UpdateSuspension(up, dt);
            ApplyAntiRoll(up, _wheels[0], _wheels[1]);
            ApplyAntiRoll(up, _wheels[2], _wheels[3]);
            ApplyTireForces(dt);
            UpdateStuck(up, dt);
        }

        // ------------------------------------------------------------------ руль

        private void UpdateSteering(float steerInput, float dt)
        {
            // The steering limit blends from the low-speed angle to the high-speed one by the
            // speed fraction; with a maxSpeed of 20 at 10 m/s and angles of 35 and 10, the limit
            // is 22.5°.
            float speed01 = Mathf.Clamp01(Speed / Mathf.Max(0.1f, _cfg.maxSpeed));
            float maxAngle = Mathf.Lerp(_cfg.steerAngleLowSpeed, _cfg.steerAngleHighSpeed, speed01);
            float target = Mathf.Clamp(steerInput, -1f, 1f) * maxAngle;

            // The faster steerSpeed applies only when turning further out in the same direction;
            // easing back, or crossing toward the other side, uses steerReturnSpeed. At 10° with a
            // target of −20°, the signs differ, so the return rate is used.
            float rate = Mathf.Abs(target) > Mathf.Abs(_steerAngle) && Mathf.Sign(target) == Mathf.Sign(_steerAngle == 0f ? target : _steerAngle)
                ? _cfg.steerSpeed
                : _cfg.steerReturnSpeed;
            _steerAngle = Mathf.MoveTowards(_steerAngle, target, rate * dt);
        }

        // ------------------------------------------------------------------ подвеска

        private void UpdateSuspension(Vector3 up, float dt)
        {
            float restLength = _cfg.suspensionRest;
            float maxLength = restLength + _cfg.suspensionTravel;
            int grounded = 0;
            float compressionSum = 0f;
            int mask = Layers.GroundMask;
            // Static sag: the compression each of four springs needs to carry the van's weight.
            // Adding it to the rest length makes a spring at rest length push about mass × g / 4,
            // so the van settles at rest height. With 2000 kg, g = 9.81 and a stiffness of 40000,
            // sag ≈ 0.123.
            float sag = _cfg.springStiffness > 0f ? _rb.mass * Physics.gravity.magnitude / (4f * _cfg.springStiffness) : 0f;

            foreach (Wheel w in _wheels)
            {
                // The ray starts at the wheel centre raised by the rest length, so it follows the
                // body's tilt.
                Vector3 top = transform.TransformPoint(w.localCenter) + up * restLength;
                w.lastSpringLength = w.springLength;

                if (Physics.Raycast(top, -up, out w.hit, maxLength + 0.42f, mask, QueryTriggerInteraction.Ignore))
                {
                    w.grounded = true;
                    // A hit nearer than 0.42 gives a length of 0, fully compressed.
                    w.springLength = Mathf.Clamp(w.hit.distance - 0.42f, 0f, maxLength);

                    // Positive while the spring shortens, so the damper adds to the push on
                    // compression and subtracts from it on rebound.
                    float compressionVelocity = (w.lastSpringLength - w.springLength) / dt;
                    float force = _cfg.springStiffness * (restLength + sag - w.springLength) + _cfg.springDamper * compressionVelocity;
                    // Clamped at 0 so a fast rebound never pulls the body down.
                    w.load = Mathf.Max(0f, force);

                    _rb.AddForceAtPosition(up * w.load, top);
                    w.surface = Surfaces.At(w.hit.point);
                    grounded++;
                }
                else
                {
                    w.grounded = false;
                    // An airborne wheel keeps its last surface, but surface is only read for
                    // grounded wheels.
                    w.springLength = maxLength;
                    w.load = 0f;
                }
                // Per-wheel compression fraction; a maxLength of 0.5 and a spring length of 0.2
                // give 0.6, and the result is averaged over all four wheels.
                compressionSum += Mathf.Clamp01((maxLength - w.springLength) / maxLength);
            }

            GroundedWheels = grounded;
            SuspensionCompression01 = compressionSum / _wheels.Length;
        }

        /// <summary>
        /// Общий для оси стабилизатор поперечной устойчивости: чем больше разница
        /// в сжатии колёс одной оси, тем сильнее поднимает сжатую сторону и прижимает разгруженную.
        /// </summary>
        private void ApplyAntiRoll(Vector3 up, Wheel left, Wheel right)
        {
            float max = _cfg.suspensionRest + _cfg.suspensionTravel;
            float lc = (max - left.springLength) / max;
            float rc = (max - right.springLength) / max;
            // With a left compression of 0.6 and a right of 0.2, force = 0.4 × antiRoll: the left
            // contact is pushed up and the right pulled down, each only if that wheel is grounded.
            float force = (lc - rc) * _cfg.antiRoll;

            if (left.grounded)
            {
                _rb.AddForceAtPosition(up * force, left.hit.point);
            }
            if (right.grounded)
            {
                _rb.AddForceAtPosition(-up * force, right.hit.point);
            }
        }

        // ------------------------------------------------------------------ силы от колёс

        private void ApplyTireForces(float dt)
        {
            if (GroundedWheels == 0)
            {
                // With no wheel down there is no tire force, and the surface fractions drop to 0.
                IceFraction = DeepSnowFraction = 0f;
                return;
            }

            int iceWheels = 0, deepWheels = 0;
            foreach (Wheel w in _wheels)
            {
                if (!w.grounded) continue;
                if (w.surface == SurfaceType.Ice) iceWheels++;
                else if (w.surface == SurfaceType.DeepSnow) deepWheels++;
            }
            // Fractions are over grounded wheels only: with three grounded and one of them on ice,
            // IceFraction is 1/3.
            IceFraction = (float)iceWheels / GroundedWheels;
            DeepSnowFraction = (float)deepWheels / GroundedWheels;

            float v = ForwardSpeed;
            float vSign = Mathf.Abs(v) > 0.01f ? Mathf.Sign(v) : 0f;
            // A maxSpeed of 25, a multiplier of 0.4 and half the wheels in deep snow give vMax =
            // 25 × 0.7 = 17.5.
            float vMax = _cfg.maxSpeed * Mathf.Lerp(1f, _cfg.deepSnowMaxSpeedMultiplier, DeepSnowFraction);

            float wheelForce = 0f;
            float bodyDeceleration = 0f;
            if (Throttle > 0.05f)
            {
                // Forward throttle while rolling back faster than 0.5 m/s brakes instead of
                // driving.
                if (v < -0.5f)
                {
                    bodyDeceleration += _cfg.brakeDeceleration * Throttle; // газ вперёд при движении назад тормозит
                }
                else
                {
                    float x = Mathf.Clamp01(v / vMax);
                    // Drive falls off as 1 − x³ (x = 0.5 gives 0.875 of driveAcceleration). The
                    // airDrag·v² term, present only below vMax, offsets the drag added further
                    // down, so at full throttle drag only matters at top speed.
                    wheelForce = Throttle * (_cfg.driveAcceleration * (1f - x * x * x) + (x < 1f ? _cfg.airDrag * v * v : 0f));
                }
            }
            else if (Throttle < -0.05f)
            {
                if (v > 0.5f)
                {
                    bodyDeceleration += _cfg.brakeDeceleration * (-Throttle);
                }
                else
                {
                    // Reverse drive falls off as 1 − backT²: a reverseMaxSpeed of 5 at −2.5 m/s
                    // gives 0.75.
                    float backT = Mathf.Max(0f, -v) / Mathf.Max(0.1f, _cfg.reverseMaxSpeed);
                    wheelForce = -_cfg.reverseAcceleration * (-Throttle) * Mathf.Clamp01(1f - backT * backT);
                }
            }
            else
            {
                // Coast deceleration applies only while throttle is inside the ±0.05 dead zone.
                bodyDeceleration += _cfg.coastDeceleration;
            }
            if (IsHandbrake)
            {
                bodyDeceleration += _cfg.handbrakeDeceleration;
            }
            bodyDeceleration += ForcedBrakeDeceleration;
            bodyDeceleration += _cfg.airDrag * v * v;

            if (DeepSnowFraction > 0f)
            {
                bool overLimit = Mathf.Abs(v) > vMax + 0.3f;
                bool cruising = Mathf.Abs(Throttle) < 0.05f;
                // Deep-snow drag is full above vMax + 0.3, half while coasting, and 0.12 under
                // throttle, then scaled by the deep-snow fraction.
                float k = overLimit ? 1f : (cruising ? 0.5f : 0.12f);
                bodyDeceleration += _cfg.deepSnowDrag * k * DeepSnowFraction;
            }
            // Торможение за один шаг не может сменить знак скорости.
            bodyDeceleration = Mathf.Min(bodyDeceleration, Mathf.Abs(v) / dt);

            // With no throttle and nearly stopped, the longitudinal force below cancels rolling
            // speed like static friction, so the van stays put on a slope.
            bool coasting = Mathf.Abs(Throttle) < 0.05f && Mathf.Abs(v) < 0.5f;
            // Mass is shared equally over grounded wheels, so a per-wheel force is an acceleration
            // times this share.
            float springedMass = _rb.mass / GroundedWheels;

            foreach (Wheel w in _wheels)
            {
                if (!w.grounded) continue;

                Vector3 n = w.hit.normal;
                Vector3 steering = w.front
                    ? Quaternion.AngleAxis(_steerAngle, transform.up) * transform.forward
                    : transform.forward;
                Vector3 rollDir = Vector3.ProjectOnPlane(steering, n).normalized;
                // n × rollDir gives the sideways direction within the contact plane, at right
                // angles to rolling.
                Vector3 sideDir = Vector3.Cross(n, rollDir);

                Vector3 tirePointVelocity = _rb.GetPointVelocity(w.hit.point);
                float sideSpeed = Vector3.Dot(tirePointVelocity, sideDir);
                float rollSpeed = Vector3.Dot(tirePointVelocity, rollDir);

                bool ice = w.surface == SurfaceType.Ice;
                float iceP = ice ? _cfg.iceGripMultiplier : 1f;
                float sideGrip = _cfg.lateralGrip * iceP * GripMultiplier
                    * (IsHandbrake && !w.front ? _cfg.handbrakeRearGrip : 1f)
                    * (ice && !w.front ? _cfg.iceRearGripBias : 1f);

                // This is the force that would cancel the sideways slip in one step, scaled by
                // gripResponse, then limited to sideGrip × load.
                float side = -sideSpeed * springedMass / dt * _cfg.gripResponse;
                side = Mathf.Clamp(side, -sideGrip * w.load, sideGrip * w.load);

                float longi;
                if (coasting)
                {
                    longi = -rollSpeed * springedMass / dt * _cfg.gripResponse;
                    float cap = _cfg.brakeTraction * iceP * w.load;
                    longi = Mathf.Clamp(longi, -cap, cap);
                }
                else
                {
                    float driveCap = _cfg.driveTraction * iceP * w.load;
                    float brakeCap = _cfg.brakeTraction * iceP * w.load;
                    // Drive is capped by driveTraction; braking always opposes the current
                    // velocity, is capped by brakeTraction, and disappears when vSign is 0.
                    longi = Mathf.Clamp(wheelForce * springedMass, -driveCap, driveCap)
                            - vSign * Mathf.Min(bodyDeceleration * springedMass, brakeCap);
                }

                // Суммарная сила шины ограничена общим кругом сцепления.
                float allowed = Mathf.Max(sideGrip, _cfg.brakeTraction * iceP) * w.load;
                Vector2 tireForce = new Vector2(side, longi);
                // Example: side 300 and longi 400 with allowed 250 give magnitude 500, scaled to
                // (150, 200).
                if (tireForce.magnitude > allowed && allowed > 0f)
                {
                    tireForce = tireForce.normalized * allowed;
                }

                // Силу прикладываем над точкой контакта на высоте центра масс.
                Vector3 com = _rb.worldCenterOfMass;
                // Projects the centre of mass onto the line through the contact along the surface
                // normal.
                Vector3 contact = w.hit.point + n * Vector3.Dot(com - w.hit.point, n);
                _rb.AddForceAtPosition(sideDir * tireForce.x + rollDir * tireForce.y, contact);
            }
        }

        // ------------------------------------------------------------------ стабилизация

        private void UpdateStuck(Vector3 up, float dt)
        {
            // Tipped means body up is more than about 69.5° from world up (dot < 0.35); stuck in
            // air means no wheel is down and speed is under 0.5 m/s.
            bool belly = Vector3.Dot(up, Vector3.up) < 0.35f;
            bool inAir = GroundedWheels == 0 && _rb.linearVelocity.sqrMagnitude < 0.25f;
            _stuckTimer = (belly || inAir) ? _stuckTimer + dt : 0f;

            // After uprightAfterSeconds the van is reset 1.5 higher, facing its horizontal
            // heading, or world forward when it points straight up or down.
            if (_stuckTimer > _cfg.uprightAfterSeconds)
            {
                _stuckTimer = 0f;
                Vector3 fwd = Vector3.ProjectOnPlane(transform.forward, Vector3.up);
                if (fwd.sqrMagnitude < 1e-4f)
                {
                    fwd = Vector3.forward;
                }
                Vector3 pos = transform.position + Vector3.up * 1.5f;
                ResetTo(pos, Quaternion.LookRotation(fwd.normalized, Vector3.up));
            }
        }

        // ------------------------------------------------------------------ визуал

        /// <inheritdoc/>
        private void Update()
        {
            if (_wheels == null) return;
            float rest = _cfg.suspensionRest;
            float dt = Time.deltaTime;

            foreach (Wheel w in _wheels)
            {
                if (w.visual == null) continue;
                // Raises the mesh when the spring is shorter than rest and lowers it when longer.
                w.visual.localPosition = w.localCenter + Vector3.up * (rest - w.springLength);
                // Spin angle grows with forward speed divided by 0.42, in degrees and wrapped to
                // 0..360; the left side uses the negated angle.
                w.spinDeg = Mathf.Repeat(w.spinDeg + ForwardSpeed / 0.42f * Mathf.Rad2Deg * dt, 360f);
                float spin = w.left ? -w.spinDeg : w.spinDeg;
                Quaternion steer = Quaternion.Euler(0f, w.front ? _steerAngle : 0f, 0f);
                w.visual.localRotation = steer * w.baseLocalRotation * Quaternion.Euler(spin, 0f, 0f);
            }
        }

        // ------------------------------------------------------------------ управление состоянием (вызывается из механик)

        /// <summary>Толчок по корпусу (например, отбрасывание при ударе).</summary>
        public void AddImpulse(Vector3 worldImpulse)
        {
            _rb.AddForce(worldImpulse, ForceMode.Impulse);
        }

        public void AddForce(Vector3 worldForce)
        {
            _rb.AddForce(worldForce, ForceMode.Force);
        }

        public void ResetTo(Vector3 position, Quaternion rotation)
        {
            _rb.linearVelocity = Vector3.zero;
            _rb.angularVelocity = Vector3.zero;
            _rb.position = position;
            _rb.rotation = rotation;
            // Both the body and the transform are set, so the move applies at once rather than at
            // the next physics step.
            transform.SetPositionAndRotation(position, rotation);
            _steerAngle = 0f;
            foreach (Wheel w in _wheels)
            {
                w.springLength = w.lastSpringLength = _cfg.suspensionRest; // без этого демпфер получает ложную скорость сжатия
            }
        }

        /// <summary>
        /// False zeroes input and handbrake every FixedUpdate; suspension and tire forces keep
        /// running.
        /// </summary>
        public bool CanDrive { get; set; } = true;
        /// <summary>
        /// Scales lateral grip only, and through it the combined grip limit.
        /// </summary>
        public float GripMultiplier { get; set; } = 1f;
    }
}
