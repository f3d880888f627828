using System.Collections;
using LastRide.Core;
using LastRide.Player;
using UnityEngine;

namespace LastRide.Narrative
{
    /// <summary>
    /// Финал локации: робот с горящей лампой поворачивается к месту для Искры в клетке,
    /// опускает лампу, лампа в клетке загорается, клетка поднимается, робот пятится и
    /// следит за ней взглядом. Затем — финальный радиолог и завершение финала.
    /// </summary>
    public sealed class BeaconFinale : MonoBehaviour
    {
        public Transform cage;
        public Transform liftBottom;
        public Transform liftTop;
        public Transform socket;

        [Tooltip("Лампа в кабинке (выключена, пока Искры в ней нет).")]
        public GameObject cageLamp;

        private GameBalance.FinaleSettings _fallback;
        private System.Action<AudioLogFinished> _onFinal;

        public const string FinalLogId = "A3_FINAL";

        public bool Started { get; private set; }
        public bool Delivered { get; private set; }
        public bool Arrived { get; private set; }
        public bool Completed { get; private set; }

        /// <summary>Подъём клетки 0→1.</summary>
        public float LiftProgress01 { get; private set; }

        private GameBalance.FinaleSettings Cfg
        {
            get
            {
                var gm = GameManager.Instance;
                return gm != null && gm.Balance != null ? gm.Balance.finale : (_fallback ?? (_fallback = new GameBalance.FinaleSettings()));
            }
        }

        /// <summary>Текст подсказки у места для Искры.</summary>
        public string PromptText => Cfg.socketPrompt;

        public bool CanInsert
        {
            get
            {
                var gm = GameManager.Instance;
                var r = RobotController.Active;
                // The finale can start only once, on foot, outside the van, with the Spark burning
                // in the lamp.
                return !Started && gm != null && gm.IsGameplayActive && r != null && !r.Seated
                   && gm.PlayerMode == PlayerMode.OnFootWithLamp
                   && gm.Spark.IsLit && gm.Spark.Source == FireSourceKind.Lamp;
            }
        }

        private void Awake()
        {
            if (cageLamp != null)
            {
                cageLamp.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            EventBus<AudioLogFinished>.Unsubscribe(_onFinal);
        }

        /// <summary>Старт финала. false — уже идёт.</summary>
        public bool Begin()
        {
            if (Started)
            {
                return false;
            }
            Started = true;
            StartCoroutine(Run());
            return true;
        }

        private IEnumerator Run()
        {
            var gm = GameManager.Instance;
            var robot = RobotController.Active;
            var cfg = Cfg;

            // Warmth and the Spark stay unchanged for the whole sequence.
            gm.Warmth.Invulnerable = true;
            gm.Spark.Invulnerable = true;
            robot.MoveOverride = Vector2.zero;
            robot.mouseLookEnabled = false;
            gm.Tutorial.Hide();

            // Поворачивается к месту для Искры.
            yield return LookAt(robot, socket.position + Vector3.up * 0.3f, cfg.lookSeconds);

            // Лампа опускается и убирается.
            var held = robot.GetComponent<HeldLamp>();
            // t is advanced after the yield, so the first frame shows the lamp fully raised. If
            // lowerSeconds is 0 or less, the lowering is skipped.
            float t = 0f;
            while (t < cfg.lowerSeconds)
            {
                if (held != null)
                {
                    held.Raise01 = 1f - (t / cfg.lowerSeconds);
                }
                yield return null;
                t += Time.deltaTime;
            }
            if (held != null)
            {
                held.SetHeld(false, 0f);
            }
            if (cageLamp != null)
            {
                cageLamp.SetActive(true);
            }

            // Delivered and SparkDelivered come only after the cage lamp has been lit and the
            // pause has run.
            yield return new WaitForSeconds(cfg.preLiftSeconds);
            Delivered = true;
            EventBus<SparkDelivered>.Publish(default);

            // Клетка поднимается; робот пятится и следит за ней.
            t = 0f;
            while (t < cfg.liftSeconds)
            {
                // SmoothStep eases the start and the end of the lift. Its last frame stays below
                // 1, so the cage is snapped to the top after the loop.
                float u = Mathf.SmoothStep(0f, 1f, t / cfg.liftSeconds);
                LiftProgress01 = u;
                cage.position = Vector3.Lerp(liftBottom.position, liftTop.position, u);
                // The robot backs up only during the first retreatSeconds of the lift. If that
                // equals or exceeds liftSeconds, it backs up for the whole lift and stops at its
                // end.
                robot.MoveOverride = t < cfg.retreatSeconds ? new Vector2(0f, -1f) : Vector2.zero;
                Follow(robot, cage.position, cfg.cameraFollow);
                yield return null;
                t += Time.deltaTime;
            }
            LiftProgress01 = 1f;
            cage.position = liftTop.position;
            robot.MoveOverride = Vector2.zero;
            Arrived = true;
            EventBus<FinaleLiftArrived>.Publish(default);

            // Пауза до финального радиолога, затем ожидание его окончания.
            yield return new WaitForSeconds(cfg.finalLogDelaySeconds);
            bool logDone = false;
            void OnFinal(AudioLogFinished a)
            {
                if (a.Log != null && a.Log.id == FinalLogId)
                {
                    logDone = true;
                }
            }
            // The subscription comes before Play, so the finish of this log cannot be missed.
            // OnDestroy releases it if the object goes before the log ends.
            _onFinal = OnFinal;
            EventBus<AudioLogFinished>.Subscribe(_onFinal);
            // Play returns false when the log is missing or already played, and then there is
            // nothing to wait for.
            if (!gm.AudioLogs.Play(FinalLogId))
            {
                logDone = true;
            }
            float waited = 0f;
            // The wait is capped at 60 s of scaled time, so the finale still completes if the log
            // never reports its finish.
            while (!logDone && waited < 60f)
            {
                waited += Time.deltaTime;
                yield return null;
            }
            EventBus<AudioLogFinished>.Unsubscribe(_onFinal);

            yield return new WaitForSeconds(cfg.afterLogSeconds);
            Completed = true;
            EventBus<FinaleCompleted>.Publish(default);
        }

        private static void AimAngles(RobotController robot, Vector3 worldPoint, out float yaw, out float pitch)
        {
            var head = robot.cameraPivot != null ? robot.cameraPivot : robot.transform;
            Vector3 dir = worldPoint - head.position;
            // Yaw is 0 toward +Z and 90 toward +X.
            yaw = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
            float horiz = new Vector2(dir.x, dir.z).magnitude;
            // Pitch is negative when looking up. The 0.01 floor keeps a point straight above or
            // below just short of 90 degrees.
            pitch = -Mathf.Atan2(dir.y, Mathf.Max(0.01f, horiz)) * Mathf.Rad2Deg;
        }

        private static IEnumerator LookAt(RobotController robot, Vector3 worldPoint, float seconds)
        {
            AimAngles(robot, worldPoint, out float ty, out float tp);
            float y0 = robot.Yaw;
            float p0 = robot.Pitch;
            // If seconds is 0 or less, the loop is skipped and the view snaps to the target.
            for (float t = 0f; t < seconds; t += Time.deltaTime)
            {
                float u = Mathf.SmoothStep(0f, 1f, t / seconds);
                // LerpAngle takes the shorter way around for yaw. Pitch has no wrap, so a plain
                // Lerp is enough.
                robot.SetLook(Mathf.LerpAngle(y0, ty, u), Mathf.Lerp(p0, tp, u));
                yield return null;
            }
            robot.SetLook(ty, tp);
        }

        /// <summary>Следить за движущейся точкой (за клеткой) — плавно, без рывков.</summary>
        private static void Follow(RobotController robot, Vector3 worldPoint, float speed)
        {
            AimAngles(robot, worldPoint, out float ty, out float tp);
            // This smoothing does not depend on frame rate. For example, speed 5 at 60 fps gives k
            // of about 0.08 per frame.
            float k = 1f - Mathf.Exp(-speed * Time.deltaTime);
            robot.SetLook(Mathf.LerpAngle(robot.Yaw, ty, k), Mathf.Lerp(robot.Pitch, tp, k));
        }
    }
}
