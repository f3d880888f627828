using LastRide.Core;
using LastRide.Fire;
using UnityEngine;

namespace LastRide.Player
{
    /// <summary>
    /// Lamp in hand in first person. The right arm rests on the thigh; raising blends the
    /// hand from <see cref="GameBalance.LampHandSettings.hiddenHand"/> to
    /// <see cref="GameBalance.LampHandSettings.carryHand"/> (elbow from rest to
    /// <see cref="GameBalance.LampHandSettings.carryElbow"/>) with easing. While walking the
    /// lamp sways and tilts by <see cref="GameBalance.LampHandSettings.swingDegrees"/>; wind
    /// gusts bend it further.
    /// </summary>
    public sealed class HeldLamp : MonoBehaviour
    {
        [Tooltip("Лампа (вариант префаба Lamp) под точкой глаз.")]
        public Transform lamp;

        [Tooltip("Правая рука от 1-го лица (FPArm_R).")]
        public Transform rightArm;

        Vector3 _armRestPos;
        Quaternion _armRestRot;
        bool _restCaptured;
        float _raise01;            // 0 — рука на ноге, 1 — лампа поднята
        float _sway;               // phase of step sway, rad
        float _swayAmount;         // eased 0..1: the lamp sways at a walking pace
        RobotController _robot;

        public bool Held { get; private set; }

        public float Raise01
        {
            get => _raise01;
            set => _raise01 = Mathf.Clamp01(value);
        }

        GameBalance.LampHandSettings Cfg
        {
            get
            {
                var gm = GameManager.Instance;
                if (gm != null && gm.Balance != null)
                    return gm.Balance.lampHand;
                // Created once, on demand, so the lamp still poses when no GameManager or balance
                // exists.
                return _fallback ??= new GameBalance.LampHandSettings();
            }
        }

        GameBalance.LampHandSettings _fallback;

        void Awake()
        {
            _robot = GetComponent<RobotController>();
            CaptureRest();
            // The lamp stays hidden until SetHeld(true), which may already have come.
            if (lamp != null) lamp.gameObject.SetActive(Held);
        }

        /// <summary>Rest pose of the arm — as imported (hand on the thigh).</summary>
        void CaptureRest()
        {
            // Runs only once. SetHeld also calls this, so the rest pose is taken before the first
            // Pose moves the arm even if SetHeld comes before Awake.
            if (_restCaptured || rightArm == null)
                return;
            _armRestPos = rightArm.localPosition;
            _armRestRot = rightArm.localRotation;
            _restCaptured = true;
        }

        public void SetHeld(bool held, float raise01 = 0f)
        {
            CaptureRest();
            Held = held;
            _raise01 = Mathf.Clamp01(raise01);
            if (lamp != null) lamp.gameObject.SetActive(held);
            if (!held && rightArm != null)
            {
                // Lowering puts the arm back exactly in the captured pose.
                rightArm.localPosition = _armRestPos;
                rightArm.localRotation = _armRestRot;
            }
            if (held) Pose();
        }

        // After the animators, so the arm pose is not overwritten.
        void LateUpdate()
        {
            if (!Held)
                return;
            if (_robot != null)
            {
                // Full sway at 1.5 m/s or faster. At 0.75 m/s it is 0.5, and in the air it is 0.
                float sway01 = _robot.IsGrounded ? Mathf.Clamp01(_robot.Speed / 1.5f) : 0f;
                // At 6 per second, sway goes from none to full in about 0.17 s.
                _swayAmount = Mathf.MoveTowards(_swayAmount, sway01, 6f * Time.deltaTime);
                // Phase advance is scaled by _swayAmount, so the phase holds still when standing.
                _sway += Cfg.swayStepsPerSecond * Mathf.PI * 2f * Time.deltaTime * _swayAmount;
            }
            Pose();
        }

        void Pose()
        {
            if (lamp == null || rightArm == null)
                return;
            var c = Cfg;
            float e = Mathf.SmoothStep(0f, 1f, _raise01);

            Vector3 hand = Vector3.Lerp(c.hiddenHand, c.carryHand, e);
            // Side sway follows the step phase and vertical sway runs at twice that rate. Both are
            // scaled by e, so a lowered hand does not sway.
            hand += new Vector3(Mathf.Cos(_sway) * c.swaySide,
                                Mathf.Sin(_sway * 2f) * c.swayVertical, 0f) * (_swayAmount * e);
            Vector3 elbow = Vector3.Lerp(_armRestPos, c.carryElbow, e);

            // The arm is a straight bone from the elbow to the hand.
            Vector3 dir = hand - elbow;
            // Keeps LookRotation from getting a near-zero direction when hand and elbow coincide.
            if (dir.sqrMagnitude < 1e-4f) dir = Vector3.forward;
            dir.Normalize();
            rightArm.localRotation = Quaternion.LookRotation(dir, Vector3.up);
            // The bone is placed armLength back along dir, so its far end lands on the hand.
            rightArm.localPosition = hand - dir * c.armLength;

            // The lamp hangs below the hand.
            lamp.localPosition = hand + Vector3.down * c.lampBelowHand;
            // The step sway tilts the lamp; the wind gust bend is added to it.
            float tilt = Mathf.Sin(_sway) * c.swingDegrees * _swayAmount * e;
            float windTilt = 0f;
            var gm = GameManager.Instance;
            var spark = SparkGlow.For(FireSourceKind.Lamp);
            if (gm != null && gm.Weather != null && spark != null && spark.GustBend > 0.001f)
                windTilt = -Vector3.Dot(gm.Weather.GustDirection, transform.right)
                    * spark.GustBend * c.gustLampTiltDegrees * e;
            lamp.localRotation = Quaternion.Euler(0f, 0f, tilt + windTilt);
        }
    }
}
