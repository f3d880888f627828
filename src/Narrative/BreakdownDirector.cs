/*
 * Runs the engine-breakdown scene once. A VanBrokeDown event or Trigger only marks it pending, and
 * Update starts the Run coroutine once gameplay is active and the player is in the van. Run brakes
 * the van to a stop and plays audio log A3_01. It then takes the robot out on foot with the lamp,
 * turns it toward the van window, raises the lamp and moves the Spark into it. Finally it starts
 * Act 3 and hands control back. During the scene Run overrides robot movement and look and makes
 * Warmth invulnerable; Restore undoes these if a save is loaded mid-scene and sets the final state
 * directly.
 */
using System.Collections;
using LastRide.Core;
using static LastRide.Core.GameBalance;
using LastRide.Level;
using LastRide.Player;
using LastRide.Save;
using LastRide.Vehicle;
using UnityEngine;

namespace LastRide.Narrative
{
    /// <summary>
    /// Инцидент двигателя. Фургон ломается и контролируемо останавливается
    /// (<see cref="VanController.ForcedBrakeDeceleration"/>), звучит аудиолог A3_01. Робот выходит из
    /// кабины с лампой, смотрит на окно фургона и поднимает лампу — Искра переносится в неё. Дальше —
    /// третий акт: взгляд вдоль дороги и подсказка «лампа взята».
    /// </summary>
    public sealed class BreakdownDirector : MonoBehaviour
    {
        public const string LogId = "A3_01";

        public VanController van;
        public RobotController robot;
        public VanBoarding boarding;

        /// <summary>
        /// Set by the event or Trigger and cleared when Run starts or on Restore, so a breakdown
        /// that fires while the player is on foot waits until they are back in the van.
        /// </summary>
        private bool _pending;
        private bool _running;
        private BreakdownSettings _fallback;
        /// <summary>
        /// Kept so OnDestroy and Restore can unsubscribe the log listener that Run registered if
        /// the scene ends early.
        /// </summary>
        private System.Action<AudioLogFinished> _onLogFinished;

        public bool Done { get; private set; }
        public bool Running => _running;

        private BreakdownSettings Cfg
        {
            get
            {
                var gm = GameManager.Instance;
                if (gm != null && gm.Balance != null) return gm.Balance.breakdown;
                return _fallback ?? (_fallback = new BreakdownSettings());
            }
        }

        private void Start()
        {
            if (van == null) van = FindAnyObjectByType<VanController>();
            if (robot == null) robot = FindAnyObjectByType<RobotController>();
            if (boarding == null) boarding = FindAnyObjectByType<VanBoarding>();
        }

        private void OnEnable()
        {
            EventBus<VanBrokeDown>.Subscribe(OnBrokeDown);
        }

        private void OnDisable()
        {
            EventBus<VanBrokeDown>.Unsubscribe(OnBrokeDown);
        }

        private void OnDestroy()
        {
            EventBus<AudioLogFinished>.Unsubscribe(_onLogFinished);
        }

        private void OnBrokeDown(VanBrokeDown e)
        {
            if (Done || _running) return;
            _pending = true; // запуск — в Update, когда игрок в фургоне
        }

        private void Update()
        {
            var gm = GameManager.Instance;
            if (!_pending || _running || Done || gm == null || !gm.IsGameplayActive) return;
            if (gm.PlayerMode == PlayerMode.InVan && van != null && robot != null)
            {
                _pending = false;
                StartCoroutine(Run(gm));
            }
        }

        /// <summary>
        /// Восстановить состояние из сохранения (<see cref="SaveData"/>): сцена
        /// просто появляется уже пройденной.
        /// </summary>
        public void Restore(bool done)
        {
            var gm = GameManager.Instance;
            // StopAllCoroutines skips the end of Run, so an interrupted scene would leave robot
            // input overridden and warmth invulnerable; those are reset here.
            if (_running)
            {
                StopAllCoroutines();
                EventBus<AudioLogFinished>.Unsubscribe(_onLogFinished);
                if (gm != null) gm.Warmth.Invulnerable = false;
                if (robot != null)
                {
                    robot.MoveOverride = null;
                    robot.mouseLookEnabled = true;
                }
            }
            _running = false;
            _pending = false;
            Done = done;
            if (van != null)
            {
                van.ForcedBrakeDeceleration = 0f;
                // A finished breakdown keeps the van undrivable and boarding locked, which matches
                // where Run leaves them.
                van.CanDrive = !done;
            }
            if (boarding != null) boarding.boardingLocked = done;
        }

        public void Trigger()
        {
            if (!Done && !_running) _pending = true;
        }

        // -------------------- сцена --------------------

        private IEnumerator Run(GameManager gm)
        {
            _running = true;
            BreakdownSettings cfg = Cfg;
            van.CanDrive = false; // газ больше не достучится — «остановка» ниже
            float v = van.Speed;
            // Uses the larger of the deceleration that stops within stopSeconds and the one that
            // stops within maxStopDistance (v²/2d). Example: v=10 with stopSeconds=2 gives 5, and
            // maxStopDistance=20 gives 2.5, so 5 is used and the van stops in 2 s over 10 m.
            van.ForcedBrakeDeceleration = Mathf.Max(v / cfg.stopSeconds,
                                                    v * v / (2f * cfg.maxStopDistance));
            if (boarding != null) boarding.boardingLocked = true;
            VanCamera.AddTrauma(cfg.cameraTrauma);

            // 1. Остановка и аудиолог.
            yield return new WaitForSeconds(cfg.logDelaySeconds);
            // logDone is set from the bus callback only for log A3_01, so other logs finishing do
            // not end the wait.
            bool logDone = false;
            var onFinished = _onLogFinished = new System.Action<AudioLogFinished>(
                e => { if (e.Log != null && e.Log.id == LogId) logDone = true; });
            EventBus<AudioLogFinished>.Subscribe(onFinished);
            gm.AudioLogs.Play(LogId);
            // waited starts at logDelaySeconds, so maxWaitSeconds caps the time since the
            // breakdown rather than since the log began. The loop ends when the log has finished
            // and the van is at or below 0.3, or at that cap.
            float waited = cfg.logDelaySeconds;
            while ((!logDone || van.Speed > 0.3f) && waited < cfg.maxWaitSeconds)
            {
                waited += Time.deltaTime;
                yield return null;
            }
            EventBus<AudioLogFinished>.Unsubscribe(onFinished);
            van.ForcedBrakeDeceleration = 0f; // остановилась — стоит

            yield return new WaitForSeconds(cfg.sceneDelaySeconds);

            // 2. Робот выходит из кабины с лампой.
            bool prevInvulnerable = gm.Warmth.Invulnerable;
            gm.Warmth.Invulnerable = true;   // сценарный режим: холод не действует
            robot.MoveOverride = Vector2.zero;
            robot.mouseLookEnabled = false;
            gm.SetPlayerMode(PlayerMode.OnFoot);
            // Waits at most 3 s for the robot to leave the seat, so a robot that stays seated does
            // not stall the scene.
            float t = 0f;
            while (robot.Seated && t < 3f)
            {
                t += Time.deltaTime;
                yield return null;
            }
            yield return new WaitForSeconds(cfg.exitSeconds);
            HeldLamp held = robot.GetComponent<HeldLamp>();
            if (held != null) held.SetHeld(true, 0f);
            else Debug.LogWarning("[BreakdownDirector] У робота нет HeldLamp — пересобери геймплейные префабы (Setup/Build Gameplay Prefabs).");

            // 3. Взгляд на окно фургона, лампа поднимается — Искра переходит в неё.
            Vector3 window = WindowPoint();
            yield return LookAt(window, cfg.lookAtVanSeconds, cfg.stepBackSeconds);
            bool moved = false;
            // Raise01 goes from 0 to 1 over raiseSeconds, and the Spark moves once when it passes
            // 0.5. If raiseSeconds is 0 or less the loop does not run, and the check after the
            // loop moves it instead.
            for (float e = 0f; e < cfg.raiseSeconds; e += Time.deltaTime)
            {
                float k = e / cfg.raiseSeconds;
                if (held != null) held.Raise01 = k;
                if (!moved && k >= 0.5f)
                {
                    moved = true;
                    MoveSpark(gm);
                }
                yield return null;
            }
            if (held != null) held.Raise01 = 1f;
            if (!moved) MoveSpark(gm);
            yield return new WaitForSeconds(cfg.holdSeconds);

            // 4. Третий акт: теперь с лампой — дальше.
            gm.Acts.StartAct(ActId.Act3, true, false);
            gm.SetPlayerMode(PlayerMode.OnFootWithLamp);
            yield return LookAt(PathAhead(gm), cfg.lookAlongPathSeconds, 0f);
            robot.MoveOverride = null;
            robot.mouseLookEnabled = true;
            // Restores the invulnerability value saved before the scene rather than forcing false.
            gm.Warmth.Invulnerable = prevInvulnerable;
            gm.Tutorial.Hint("lamp_taken", cfg.hintText, 0f);
            gm.Tutorial.LampTaken();

            // Done is set only after every step has run; Restore(true) produces the same end state
            // directly.
            Done = true;
            _running = false;
        }

        /// <summary>Перенести Искру в лампу.</summary>
        private static void MoveSpark(GameManager gm)
        {
            // A failed transfer is only logged, and the scene continues either way.
            if (!gm.Spark.MoveToLamp())
                Debug.LogWarning("[BreakdownDirector] Искра не перенесена в лампу: " + gm.Spark?.ToString());
        }

        /// <summary>Точка окна фургона (дочерний объект «Window»), иначе — над фургоном.</summary>
        private Vector3 WindowPoint()
        {
            // Searches inactive children too, and the first object named Window wins. Without one,
            // the target is 1.3 units above the van's origin.
            foreach (Transform c in van.GetComponentsInChildren<Transform>(true))
                if (c.name == "Window") return c.position;
            return van.transform.position + Vector3.up * 1.3f;
        }

        /// <summary>Точка на дороге впереди игрока (или прямо перед роботом, если пути нет).</summary>
        private Vector3 PathAhead(GameManager gm)
        {
            RoadPath path = RoadPath.Load();
            Vector3 pos = robot.transform.position;
            if (path == null) return pos + robot.transform.forward * 20f;
            // Progress is ticked before Distance is read. The target lies 30 units further along
            // the road, clamped to the path end: Distance 100 on a 120-long path gives 120, raised
            // 1.2 for eye height.
            gm.Progress.Tick(gm);
            return path.Evaluate(Mathf.Min(gm.Progress.Distance + 30f, path.Length)).position + Vector3.up * 1.2f;
        }

        /// <summary>Плавно повернуть взгляд робота на точку; первые <paramref name="stepBackSeconds"/> — шаг назад.</summary>
        private IEnumerator LookAt(Vector3 worldPoint, float seconds, float stepBackSeconds = 0f)
        {
            Transform eye = robot.cameraPivot != null ? robot.cameraPivot : robot.transform;
            Vector3 d = worldPoint - eye.position;
            // Yaw is measured from +Z toward +X, and pitch is the negated elevation, so a target 1
            // up and 1 ahead gives -45. The 0.01 floor keeps the horizontal distance nonzero for a
            // point straight above or below.
            float targetYaw = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
            float flat = new Vector2(d.x, d.z).magnitude;
            float targetPitch = -Mathf.Atan2(d.y, Mathf.Max(0.01f, flat)) * Mathf.Rad2Deg;
            float yaw0 = robot.Yaw;
            float pitch0 = robot.Pitch;
            // The robot walks backward until stepBackSeconds have elapsed, then stands still for
            // the rest of the turn.
            if (stepBackSeconds > 0f) robot.MoveOverride = new Vector2(0f, -1f);
            for (float e = 0f; e < seconds; e += Time.deltaTime)
            {
                // SmoothStep eases the turn in and out. LerpAngle takes the short way round, e.g.
                // from 350 to 10 degrees through 0.
                float k = Mathf.SmoothStep(0f, 1f, e / seconds);
                robot.SetLook(Mathf.LerpAngle(yaw0, targetYaw, k), Mathf.Lerp(pitch0, targetPitch, k));
                if (e >= stepBackSeconds) robot.MoveOverride = Vector2.zero;
                yield return null;
            }
            // The loop stops before k reaches 1, so the look is snapped to the exact target here
            // and movement is left zeroed for the caller.
            robot.MoveOverride = Vector2.zero;
            robot.SetLook(targetYaw, targetPitch);
        }
    }
}
