/*
 * Runs one scripted scenario against a RobotController in Play Mode and publishes a one-line
 * result through the static LastReport and the Unity log. Run blocks a second start while one is
 * in progress, finds a robot if none is set, and starts RunRoutine as a coroutine. RunRoutine puts
 * the player on foot, turns off mouse look and makes Warmth invulnerable. It then drives the robot
 * through MoveOverride, samples speed, position or camera pose each frame, and appends the
 * readings to a StringBuilder. Last, it restores that state. The local iterators Go and Mode are
 * yielded from the routine, so Unity runs each one to its end before the routine resumes.
 */
using System.Collections;
using System.Text;
using LastRide.Core;
using LastRide.Player;
using UnityEngine;

namespace LastRide.DebugTools
{
    /// <summary>
    /// Прогон сценариев робота в открытом Play Mode; итог пишется в LastReport и в лог.
    /// </summary>
    public sealed class RobotTestDriver : MonoBehaviour
    {
        public enum Scenario
        {
            Settle, WalkWarm, WalkCold, DeepSnow, IceStop, Jams, Bob, CameraBlend
        }

        /// <summary>
        /// Static, so only one scenario runs at a time across all driver instances. It becomes true
        /// when RunRoutine starts and false only after the report is written.
        /// </summary>
        public static bool IsRunning { get; private set; }
        public static string LastReport { get; private set; } = "";

        public RobotController robot;

        /// <summary>
        /// Finds the robot in the scene when none is assigned; with none there, nothing runs.
        /// </summary>
        public void Run(Scenario s)
        {
            // A Run call made while a scenario is active is dropped without touching LastReport.
            if (IsRunning) return;
            if (robot == null) robot = FindAnyObjectByType<RobotController>();
            if (robot == null) { LastReport = s + ": нет робота"; return; }
            StartCoroutine(RunRoutine(s));
        }

        private IEnumerator RunRoutine(Scenario s)
        {
            IsRunning = true;
            LastReport = s + ": running…";
            var sb = new StringBuilder().Append(s).Append(": ");
            var gm = GameManager.Instance;
            if (gm != null) gm.SetPlayerMode(PlayerMode.OnFoot);
            yield return null;
            yield return null;

            robot.mouseLookEnabled = false;
            // Saves the current flag so it can be restored at the end. It is false when there is
            // no GameManager.
            bool prevInvulnerable = gm != null && gm.Warmth.Invulnerable;
            if (gm != null) gm.Warmth.Invulnerable = true; // холод от кода теста не выкидывает в окно замерзания

            // Declared outside the switch because the local Mode iterator reads it. Only
            // CameraBlend assigns it.
            Unity.Cinemachine.CinemachineBrain brain = null;
            // Each scenario starts at warmth 100 unless its case sets another value.
            robot.warmth = 100f;
            switch (s)
            {
                case Scenario.WalkWarm: case Scenario.WalkCold:
                    robot.warmth = s == Scenario.WalkWarm ? 100f : 0f;
                    robot.Teleport(new Vector3(0, 0.5f, -60f), 0f); yield return Go(0.5f, Vector2.zero);
                {
                    var p0 = robot.transform.position;
                    float vmax = 0f, t = 0f;
                    robot.MoveOverride = Vector2.up;
                    // Records the peak Speed over about 3 s of scaled time. t grows after each
                    // yield, so the last sample falls just before 3 s is reached.
                    while (t < 3f) { vmax = Mathf.Max(vmax, robot.Speed); yield return null; t += Time.deltaTime; }
                    var dist = Vector3.Distance(p0, robot.transform.position);
                    // The distance divided by 3 can be checked against WalkSpeed. For example, a
                    // WalkSpeed of 1.40 should give about 4.2 m.
                    sb.Append($"vmax {vmax:0.00} м/с, за 3 с {dist:0.0} м (ожидаемая {robot.WalkSpeed:0.00} м/с)");
                }
                    break;
                case Scenario.DeepSnow:
                    robot.Teleport(new Vector3(-24, 0.5f, 5), 0f); yield return Go(0.3f, Vector2.zero);
                    robot.MoveOverride = Vector2.up; yield return new WaitForSeconds(1.5f);
                    // The expected value is 60% of WalkSpeed. For example, 1.50 gives 0.90.
                    sb.Append($"surface {robot.Surface}, v {robot.Speed:0.00} м/с (ожидаемая {robot.WalkSpeed * 0.6f:0.00})");
                    break;
                case Scenario.IceStop:
                    robot.Teleport(new Vector3(-24, 0.5f, -40), 0f); yield return Go(0.3f, Vector2.zero);
                    robot.MoveOverride = Vector2.up; yield return new WaitForSeconds(1.5f);
                {
                    float vBefore = robot.Speed;
                    var p0 = robot.transform.position;
                    robot.MoveOverride = Vector2.zero;
                    float t = 0f;
                    // Stops counting once Speed is 0.05 or less, with a limit of 3 s. A robot that
                    // never slows down reports about 3.00 s.
                    while (robot.Speed > 0.05f && t < 3f) { t += Time.deltaTime; yield return null; }
                    sb.Append($"surface {robot.Surface}, v {vBefore:0.00} м/с, остановка {t:0.00} с, пробег {Vector3.Distance(p0, robot.transform.position):0.00} м");
                }
                    break;
                case Scenario.Jams:
                    robot.warmth = 10f;
                    // There is no Go wait here, so walking starts on the frame right after the
                    // teleport.
                    robot.Teleport(new Vector3(0, 0.5f, -60f), 0f);
                    robot.MoveOverride = Vector2.up;
                {
                    // jams counts false-to-true changes of IsJammed, and stuck adds up all the
                    // frames spent jammed. For example, the frame pattern off,on,on,off,on gives
                    // jams 2.
                    int jams = 0; bool prev = false; float stuck = 0f, t = 0f;
                    while (t < 12f)
                    {
                        if (robot.IsJammed && !prev) jams++;
                        if (robot.IsJammed) stuck += Time.deltaTime;
                        prev = robot.IsJammed;
                        yield return null; t += Time.deltaTime;
                    }
                    sb.Append($"заеданий за 12 с при тепле 10: {jams}, суммарно {stuck:0.0} с");
                }
                    break;
                case Scenario.Bob:
                    robot.Teleport(new Vector3(0, 0.5f, -60f), 0f);
                {
                    int steps = 0;
                    foreach (float w in new[] { 100f, 0f })
                    {
                        robot.warmth = w;
                        robot.MoveOverride = Vector2.up;
                        // Counting begins only after 0.6 s of walking at the new warmth.
                        yield return new WaitForSeconds(0.6f);
                        // A step is counted each time the pivot's local x crosses from below 0 to
                        // 0 or above. steps/4 turns the count into a per-second rate, so 10
                        // crossings gives 2.5.
                        float prev = robot.cameraPivot.localPosition.x, t = 0f;
                        while (t < 4f)
                        {
                            float x = robot.cameraPivot.localPosition.x;
                            if (prev < 0f && x >= 0f) steps++;
                            prev = x; yield return null; t += Time.deltaTime;
                        }
                        sb.Append($"тепло {w:0}: {steps / 4f:0.0} шаг/с; ");
                        // Resets the count so the second warmth pass starts from zero.
                        steps = 0;
                    }
                }
                    break;
                case Scenario.CameraBlend:
                    brain = Camera.main != null ? Camera.main.GetComponent<Unity.Cinemachine.CinemachineBrain>() : null;
                    // Breaking out of the switch here still reaches the cleanup and report code
                    // below.
                    if (brain == null) { sb.Append("нет CinemachineBrain"); break; }
                    if (gm == null) { sb.Append("нет GameManager"); break; }
                    robot.Teleport(new Vector3(0, 0.5f, -60f), 0f);
                    yield return new WaitForSeconds(0.5f);
                    // The mode change is first made without measuring, so the two Mode calls
                    // measure exit from the van and then entry.
                    gm.SetPlayerMode(PlayerMode.InVan);
                    yield return new WaitForSeconds(2f);
                    yield return Mode(PlayerMode.OnFoot, "выход");
                    yield return new WaitForSeconds(0.5f);
                    yield return Mode(PlayerMode.InVan, "посадка");
                    break;
                case Scenario.Settle:
                    robot.Teleport(new Vector3(0, 1f, -60f), 0f);
                    yield return Go(1.5f, Vector2.zero);
                    sb.Append($"y {robot.transform.position.y:0.00}, grounded {robot.IsGrounded}, speed {robot.Speed:0.000}");
                    break;
            }

            // Setting the override to null removes the override applied by the scenario.
            robot.MoveOverride = null;
            robot.mouseLookEnabled = true;
            if (gm != null) gm.Warmth.Invulnerable = prevInvulnerable;
            LastReport = sb.ToString();
            Debug.Log("[RobotTest] " + LastReport);
            IsRunning = false;

            // Switches mode, then tracks the largest camera move and turn between consecutive
            // frames. It stops after a blend has been seen and has ended, or after 3 s of unscaled
            // time. The time scale does not affect its timing. It needs brain and Camera.main to
            // be non-null, which CameraBlend checks before calling it.
            IEnumerator Mode(PlayerMode to, string label)
            {
                var cam = Camera.main.transform; // CinemachineBrain стоит на камере, Brain.transform — её же
                gm.SetPlayerMode(to);
                var prevPos = cam.position;
                var prevRot = cam.rotation;
                float t0 = Time.unscaledTime;
                float maxMove = 0f, maxTurn = 0f;
                // Yields once so the first sample compares against the camera pose from the frame
                // the switch was made.
                yield return null;
                bool sawBlend = false;
                while (Time.unscaledTime - t0 < 3f)
                {
                    if (brain.IsBlending) sawBlend = true;
                    maxMove = Mathf.Max(maxMove, Vector3.Distance(prevPos, cam.position));
                    maxTurn = Mathf.Max(maxTurn, Quaternion.Angle(prevRot, cam.rotation));
                    prevPos = cam.position;
                    prevRot = cam.rotation;
                    if (sawBlend && !brain.IsBlending) break;
                    yield return null;
                }
                // The measured time runs from the mode switch, so it includes any frames before
                // the blend began.
                float blendTime = Time.unscaledTime - t0;
                bool van = GameInput.IsMapEnabled("Van"), foot = GameInput.IsMapEnabled("OnFoot");
                sb.Append($"{label}: бленд {(sawBlend ? blendTime.ToString("0.00") + " с" : "НЕ БЫЛО")}, макс. скачок за кадр {maxMove:0.00} м / {maxTurn:0.0}°, карты Van={van} OnFoot={foot}; ");
            }

            // Sets the override and waits for scaled seconds. The override stays set after this
            // returns.
            IEnumerator Go(float seconds, Vector2 input)
            {
                robot.MoveOverride = input;
                yield return new WaitForSeconds(seconds);
            }
        }
    }
}
