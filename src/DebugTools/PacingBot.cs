/*
 * Runs scripted debug passes through the level as coroutines: it drives the van or walks the robot
 * along the road path and logs its progress, sweeps checkpoints with a death-and-restore check,
 * and checks that fuel pickups can be reached. Each public entry point does nothing while Running
 * is true, and otherwise starts its coroutine. That coroutine calls Begin, which clears the shared
 * log, sets the game's debug time multiplier and raises Running. Row and Fail append to the same
 * log, and Report is refreshed from it. Drive and Walk end through Finish, while the sweep and
 * reach passes reset the multiplier and Running themselves.
 */
using System.Text;
using LastRide.Core;
using LastRide.Fire;
using LastRide.Level;
using LastRide.Player;
using LastRide.Save;
using LastRide.Vehicle;
using UnityEngine;

namespace LastRide.DebugTools
{
    /// <summary>
    /// Проезжает отрезок дороги или проходит его пешком со скоростью в t раз выше обычной и
    /// пишет отчёт каждые 100 м: метр дистанции, секунды игрового времени, скорость и состояние.
    ///
    /// Бот ведёт без AI: держит одометр дороги у проекции машины или робота, рулит на точку
    /// впереди по пути, а пешком подкидывает топливо, только когда запас огня падает.
    /// </summary>
    public sealed class PacingBot : MonoBehaviour
    {
        /// <summary>
        /// Report spacing in metres for Drive and Walk. The first row is due at from + reportEvery,
        /// and each row moves the threshold on by this amount, so a walk from 0 with 100 logs once
        /// the projection passes 100, 200 and so on.
        /// </summary>
        [Tooltip("Расстояние между строками отчёта, м.")]
        public float              reportEvery = 100f;

        /// <summary>
        /// Raised in Begin and lowered at the end of each pass; every public entry point checks it
        /// so only one pass runs at a time.
        /// </summary>
        public bool   Running { get; private set; }
        /// <summary>
        /// Cleared in Begin; set by Fail, or at the end of a sweep or reach pass when any step
        /// failed.
        /// </summary>
        public bool   Failed  { get; private set; }

        /// <summary>Итоговый отчёт. Пока <c>Running</c> — текущий.</summary>
        public string Report  { get; private set; } = "";

        /// <summary>
        /// from and to are distances along the road path in metres; timeScale becomes the game's
        /// DebugTimeMultiplier for the whole drive.
        /// </summary>
        public void DriveVan(float from, float to, float timeScale = 4f)
        {
            if (Running) { return; }
            StartCoroutine(Drive(from, to, timeScale));
        }

        public void WalkRobot(float from, float to, float timeScale = 4f,
                              bool throwFuel = true, bool rest = false)
        {
            if (Running) { return; }
            StartCoroutine(Walk(from, to, timeScale, throwFuel, rest));
        }

        /// <summary>
        /// Shared by all passes: Begin clears it, so starting a new pass discards the previous
        /// report text.
        /// </summary>
        readonly StringBuilder _log = new StringBuilder();

        // ─── Поездка ───

        System.Collections.IEnumerator Drive(float from, float to, float timeScale)
        {
            Begin("DRIVE", timeScale);
            GameManager    gm   = GameManager.Instance;
            VanController  van  = FindAnyObjectByType<VanController>();
            RoadPath       path = RoadPath.Load();

            // Fire and warmth cannot run out during the drive, so the report measures only pace
            // and stalls. Both are given back as they were when the drive ends.
            bool prevSpark = gm.Spark.Invulnerable, prevWarmth = gm.Warmth.Invulnerable;
            gm.Spark.Invulnerable   = true;
            gm.Warmth.Invulnerable  = true;
            // The player is put in the van before the van is placed at the start.
            gm.SetPlayerMode(PlayerMode.InVan);

            RoadSample start = path.Evaluate(from);
            // The van is placed 0.6 m above the road sample and faces along the flat tangent, so
            // it starts on the road pointing forward.
            van.ResetTo(start.position + Vector3.up * 0.6f, Quaternion.LookRotation(start.flatTangent, Vector3.up));
            gm.Progress.ResetHint();

            // hint holds the last known road distance and is passed to Project as its starting
            // guess. lastD and stuckFor together detect a stall.
            float hint      = from;
            float nextReport = from + reportEvery;
            float t0        = Time.time;
            float stuckFor  = 0f;
            float lastD     = from;

            while (true)
            {
                RoadProjection p = path.Project(van.transform.position, hint);
                hint = p.distance;
                // The drive ends as soon as the van's projection reaches to, checked before any
                // input is sent this frame.
                if (hint >= to) { break; }

                float v = van.Speed;
                // Куда смотрим: точка впереди по пути, тем дальше, чем выше скорость.
                float lookAhead = 10f + v * 0.9f;
                // Look-ahead grows with speed: at 10 m/s the aim point is 19 m ahead. It is
                // clamped to the path length so near the end the van aims at the last point.
                Vector3 aim = path.Evaluate(Mathf.Min(path.Length, hint + lookAhead)).position;
                Vector3 local = van.transform.InverseTransformPoint(aim);
                // Steering is the aim point's bearing in van space, atan2 of x over z, divided by
                // 22 degrees, so 22 degrees or more to either side gives full lock and 11 degrees
                // right gives 0.5.
                float steer = Mathf.Clamp(Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg / 22f, -1f, 1f);

                // Кривизна впереди ограничивает целевую скорость: v = √(6 / кривизна), не выше 14.
                float targetSpeed = 14f;
                // Tangents 15, 30, 45 and 60 m ahead are compared with the current one, and turn
                // is the heading change per metre in radians. For example, 90 degrees over 15 m
                // gives 0.105 rad/m and a cap of √(6/0.105) ≈ 7.6 m/s. 30 degrees over 30 m gives
                // about 18.5, so the cap stays at 14.
                Vector3 here = path.Evaluate(hint).flatTangent;
                for (float d = 15f; d <= 60f; d += 15f)
                {
                    float turn = Vector3.Angle(here,
                        path.Evaluate(Mathf.Min(path.Length, hint + d)).flatTangent) * Mathf.Deg2Rad / d;
                    // The 1e-4 floor skips near-straight samples, where 6 / turn would blow up.
                    if (turn > 1e-4f) { targetSpeed = Mathf.Min(targetSpeed, Mathf.Sqrt(6f / turn)); }
                }
                targetSpeed = Mathf.Max(targetSpeed, 4f);   // скорость не ниже вялого хода

                // Газ: по разнице целевой и текущей скорости.
                float throttle = Mathf.Clamp((targetSpeed - v) * 0.6f, -1f, 1f);

                // Throttle gain is 0.6 per m/s of error. With a target of 14, a speed of 12 gives
                // 1.2, which is clamped to full throttle, and a speed of 15 gives −0.6, which
                // brakes.
                van.InputOverride   = new Vector2(steer, throttle);
                // Both overrides stay set for the whole drive and are set back to null after the
                // loop so the player regains control.
                van.HandbrakeOverride = false;

                // The stall timer grows only while speed is under 0.4 m/s and the projection moved
                // less than 5 cm since the last frame; any movement resets it. It counts scaled
                // time, so 8 s means 8 game seconds, not real ones.
                stuckFor = v < 0.4f && Mathf.Abs(hint - lastD) < 0.05f ? stuckFor + Time.deltaTime : 0f;
                lastD    = hint;
                if (stuckFor > 8f)
                {
                    Fail($"застрял на {hint:0} м");
                    break;
                }

                // A row logs the actual distance, not the threshold. If the van jumps past two
                // thresholds in one frame, the second row comes a frame later.
                if (hint >= nextReport)
                {
                    Row(hint, t0, $"v {v:0.0}");
                    nextReport += reportEvery;
                }

                // One control step per rendered frame.
                yield return null;
            }

            van.InputOverride     = null;
            van.HandbrakeOverride = null;
            gm.Spark.Invulnerable  = prevSpark;
            gm.Warmth.Invulnerable = prevWarmth;
            // Finish marks the total with an aborted note when Fail was called.
            Finish(t0, "DRIVE");
        }

        // ─── Пеший путь ───

        System.Collections.IEnumerator Walk(float from, float to, float timeScale,
                                            bool throwFuel, bool rest)
        {
            Begin("WALK", timeScale);
            GameManager   gm    = GameManager.Instance;
            RobotController robot = RobotController.Active;
            RoadPath       path  = RoadPath.Load();

            gm.Progress.ResetHint();
            RoadSample start = path.Evaluate(from);
            // Mouse look is disabled so SetLook alone sets the heading; it is enabled again after
            // the loop.
            robot.mouseLookEnabled = false;
            // The yaw comes from the tangent through atan2(x, z) in degrees, so a tangent along +x
            // gives 90.
            robot.Teleport(start.position + Vector3.up * 0.8f,
                           Mathf.Atan2(start.flatTangent.x, start.flatTangent.z) * Mathf.Rad2Deg);

            float hint      = from;
            float nextReport = from + reportEvery;
            float t0        = Time.time;
            float rested    = 0f;
            bool  resting   = false;

            while (true)
            {
                // Any state other than Playing ends the walk as failed and logs the state and
                // distance.
                if (gm.State != GameState.Playing)
                {
                    Fail($"состояние {gm.State} на {hint:0} м (смерть?)");
                    break;
                }

                RoadProjection p = path.Project(robot.transform.position, hint, 40f);
                hint = p.distance;
                if (hint >= to) { break; }

                // The robot heads for the road point 7 m ahead, with pitch held at 0.
                Vector3 ahead = path.Evaluate(Mathf.Min(path.Length, hint + 7f)).position - robot.transform.position;
                robot.SetLook(Mathf.Atan2(ahead.x, ahead.z) * Mathf.Rad2Deg, 0f);

                if (rest)
                {
                    // Hysteresis: resting starts when warmth falls below 20 % and ends only above
                    // 90 %, so the robot does not switch every frame around one threshold.
                    if (!resting && gm.Warmth.Fraction < 0.2f) { resting = true; }
                    else if (resting && gm.Warmth.Fraction > 0.9f) { resting = false; }
                    if (resting)
                    {
                        // Scaled delta time is summed, so rested is in game seconds.
                        rested += Time.deltaTime;
                        // Учёт в игровом времени.
                    }
                }

                // Zero input while resting; otherwise full forward.
                robot.MoveOverride = resting ? Vector2.zero : new Vector2(0f, 1f);

                // At most one fuel is thrown per frame: the first type in config order that the
                // inventory holds, and only while the fire is lit and its reserve is under 60.
                if (throwFuel && gm.Spark.IsLit && gm.Spark.Reserve < 60f)
                {
                    foreach (FuelType ft in gm.Config.fuelTypes)
                    {
                        if (ft != null && gm.Inventory.Count(ft) > 0)
                        {
                            gm.Spark.ThrowFuel(ft);
                            break;
                        }
                    }
                }

                if (hint >= nextReport)
                {
                    Row(hint, t0, $"тепло {gm.Warmth.Value:0}, v {robot.Speed:0.0}, огонь {gm.Spark.Reserve:0}");
                    nextReport += reportEvery;
                }

                yield return null;
            }

            robot.MoveOverride    = null;
            robot.mouseLookEnabled = true;
            // The rest time goes into the log before the total line, so it appears above it in
            // Report.
            _log.AppendLine($"отдыхал у лампы: {rested:0} с");
            Finish(t0, "WALK");
        }

        // ─── Прогон чекпоинтов ───

        /// <summary>
        /// Проходит чекпоинты подряд: телепортом к следующему, затем смерть и проверка, что
        /// восстановление вернуло инвентарь, огонь, тепло, акт, режим, позицию и состояние фургона.
        /// </summary>
        public void CheckpointSweep(float timeScale = 4f)
        {
            if (Running) { return; }
            StartCoroutine(Sweep(timeScale));
        }

        System.Collections.IEnumerator Sweep(float timeScale)
        {
            // Begin runs before the prologue steps below, so Running is already set while they
            // execute.
            Begin("SWEEP", timeScale);
            GameManager gm = GameManager.Instance;
            float t0 = Time.time;

            // Пролог закрывается до прогона: банка взята, искра в печи.
            if (gm.Tutorial.State == Narrative.PrologueState.FindJar) { gm.Tutorial.TakeJar(); }
            // These run in order: the first call can move the state to JarTaken, so a run starting
            // from FindJar finishes both steps.
            if (gm.Tutorial.State == Narrative.PrologueState.JarTaken) { gm.Tutorial.PlaceSparkInStove(); }

            // Both flags are saved here and restored after the loop, so the sweep leaves them as
            // it found them.
            bool prevSpark = gm.Spark.Invulnerable, prevWarmth = gm.Warmth.Invulnerable;
            gm.Warmth.Invulnerable = true;
            gm.Spark.Invulnerable  = true;

            // The first configured fuel type; 5 of it are added before each death, so the
            // inventory check catches a restore that did not roll back to the snapshot.
            FuelType    fuel       = gm.Config.fuelTypes[0];
            // This may be null: the wait loop and the breakdown-flag check are then skipped.
            var breakdown = FindAnyObjectByType<Narrative.BreakdownDirector>();

            int passed = 0, failed = 0, idle = 0;
            string lastId = gm.Checkpoints.LastId;
            // At most 14 steps, and the sweep stops early after 3 idle steps in a row.
            for (int step = 0; step < 14 && idle < 3; step++)
            {
                DebugOverlay.TeleportToNextCheckpoint(gm);

                // Ждём, пока сцена поломки доиграет: в фургоне даём ей до 5 с начаться, всего — до 120 с.
                float wait = 0f;
                yield return new WaitForSeconds(0.6f);
                // The wait counter uses unscaled delta time, so 5 and 120 are real seconds, while
                // the WaitForSeconds calls around it run in scaled time. The loop continues while
                // the breakdown runs, or while the player is in the van and the breakdown is not
                // done, for the first 5 s only.
                while (breakdown != null && (breakdown.Running ||
                       (gm.PlayerMode == PlayerMode.InVan && !breakdown.Done && wait < 5f)) && wait < 120f)
                {
                    wait += Time.unscaledDeltaTime;
                    yield return null;
                }
                yield return new WaitForSeconds(0.8f);

                // An unchanged LastId means the teleport did not register a new checkpoint.
                if (gm.Checkpoints.LastId == lastId)
                {
                    // Новый чекпоинт не взят — шаг холостой.
                    idle++;
                    _log.AppendLine($"  (шаг {step}: новый чекпоинт не взят, breakdownDone={(breakdown != null && breakdown.Done)})");
                    continue;
                }
                idle   = 0;
                lastId = gm.Checkpoints.LastId;

                // The snapshot is read before inventory, fire, warmth and position are disturbed
                // below, and every later check compares against it.
                SaveData snap = gm.Checkpoints.Last;
                gm.Inventory.Add(fuel, 5);

                // Перед смертью огонь и тепло почти на нуле — восстановление должно поднять их само.
                gm.Spark.PlaceSpark(gm.Spark.Source, 3f);
                gm.Warmth.SetValue(4f);

                RobotController robot = RobotController.Active;
                VanController   van   = FindAnyObjectByType<VanController>();
                if (gm.PlayerMode == PlayerMode.InVan)
                {
                    // The van is moved 30 m along −z, or the robot 40 m along +x, so a correct
                    // restore must bring it back to within the 3 m the checks allow.
                    van.ResetTo(van.transform.position + new Vector3(0f, 0f, -30f), van.transform.rotation);
                }
                else
                {
                    robot.Teleport(robot.transform.position + new Vector3(40f, 0f, 0f), 90f);
                }

                gm.Death.Die();
                float rw = 0f;
                // After Die, the sweep waits up to 20 real seconds for Playing with no death
                // sequence in progress.
                while ((gm.State != GameState.Playing || gm.Death.Busy) && rw < 20f)
                {
                    rw += Time.unscaledDeltaTime;
                    yield return null;
                }
                yield return new WaitForSeconds(0.3f);

                var sb = new StringBuilder();
                // The restored inventory total must equal the sum of the snapshot's stacks, so the
                // 5 added fuel must be gone.
                int invAfter = gm.Inventory.Total;
                int invBefore = 0;
                foreach (FuelStack f in snap.inventory) { invBefore += f.count; }
                if (invAfter != invBefore) { sb.Append($" инвентарь {invAfter}≠{invBefore};"); }
                // The fire source is checked only when the snapshot fire was not Unlit.
                if (gm.Spark.Source != snap.spark.source && snap.spark.state != SparkState.Unlit)
                    sb.Append(" источник огня;");
                // Допуск 5 с к минимальному запасу огня после восстановления.
                if (snap.spark.state != SparkState.Unlit && gm.Spark.Reserve < gm.Balance.fire.restoreMinBurnSeconds - 5f)
                    sb.Append($" запас {gm.Spark.Reserve:0}<{gm.Balance.fire.restoreMinBurnSeconds:0};");
                // Warmth was set to 4 before death, so the restore must raise it to at least 95.
                if (gm.Warmth.Value < 95f)                          sb.Append($" тепло {gm.Warmth.Value:0};");
                if (gm.Acts.Current != snap.act)                    sb.Append($" акт {gm.Acts.Current}≠{snap.act};");
                if (gm.PlayerMode != snap.playerMode)               sb.Append($" режим {gm.PlayerMode}≠{snap.playerMode};");
                // Position is checked for the body that was active in the snapshot.
                if (snap.playerMode == PlayerMode.InVan)
                {
                    float d = Vector3.Distance(FindAnyObjectByType<VanController>().transform.position, snap.van.position);
                    if (d > 3f) { sb.Append($" фургон смещён на {d:0} м;"); }
                }
                else
                {
                    float d = Vector3.Distance(RobotController.Active.transform.position, snap.robot.position);
                    if (d > 3f) { sb.Append($" робот смещён на {d:0} м;"); }
                }
                if (breakdown != null && breakdown.Done != snap.breakdownDone) sb.Append(" флаг поломки;");
                var vanNow = FindAnyObjectByType<VanController>();
                // The van must be unable to drive if the snapshot was taken after the breakdown,
                // and able to drive if it was taken before.
                if (snap.breakdownDone && vanNow.CanDrive)  sb.Append(" фургон на ходу после поломки;");
                if (!snap.breakdownDone && !vanNow.CanDrive) sb.Append(" фургон не едет;");
                if (gm.State != GameState.Playing)                  sb.Append($" состояние {gm.State};");

                // Each check that fails appends its own fragment, so any non-empty text marks the
                // step as failed and lists every mismatch on one log line.
                bool ok = sb.Length == 0;
                if (ok) { passed++; } else { failed++; }
                _log.AppendLine($"{(ok ? "ОК " : "СБОЙ")} {lastId} ({snap.act}, {snap.playerMode}, запас {snap.spark.reserve:0}→{gm.Spark.Reserve:0}){sb}");
                // Report is refreshed after each checkpoint so progress is visible during the
                // sweep.
                Report = _log.ToString();
            }

            Failed = failed > 0;
            _log.AppendLine($"SWEEP: ок {passed}, сбоев {failed}, {Time.time - t0:0} с игрового времени");
            Report = _log.ToString();
            gm.Warmth.Invulnerable = prevWarmth;
            gm.Spark.Invulnerable  = prevSpark;
            Running = false;
            // The sweep does not call Finish, so it clears Running and resets the multiplier
            // itself.
            gm.DebugTimeMultiplier = 1f;
        }

        /// <summary>
        /// Бот подходит к каждому топливу от ближайшей точки дороги и проверяет, что до него
        /// можно дотянуться на дистанции взаимодействия.
        /// </summary>
        public void PickupReach(float timeScale = 4f)
        {
            if (Running) { return; }
            StartCoroutine(Reach(timeScale));
        }

        System.Collections.IEnumerator Reach(float timeScale)
        {
            Begin("REACH", timeScale);
            GameManager gm = GameManager.Instance;
            RobotController robot = RobotController.Active;
            RoadPath path = RoadPath.Load();

            bool prevSpark = gm.Spark.Invulnerable, prevWarmth = gm.Warmth.Invulnerable;
            gm.Warmth.Invulnerable = true;
            gm.Spark.Invulnerable  = true;
            // The pass forces on-foot mode so the robot is the controlled body.
            gm.SetPlayerMode(PlayerMode.OnFoot);
            robot.mouseLookEnabled = false;

            float interact = gm.Balance.movement.interactDistance;
            int ok = 0, bad = 0;

            // Only active pickups are collected. They are sorted by road distance from a
            // projection with hint −1, which is recomputed on every comparison, so the robot
            // visits them in road order.
            var list = new System.Collections.Generic.List<FuelPickup>(
                Object.FindObjectsByType<FuelPickup>(FindObjectsInactive.Exclude));
            list.Sort((a, b) => path.Project(a.transform.position, -1f).distance
                                    .CompareTo(path.Project(b.transform.position, -1f).distance));

            foreach (FuelPickup fp in list)
            {
                // Suppressed or collected pickups are skipped and counted as neither passed nor
                // failed.
                if (fp == null || fp.Suppressed || fp.Collected) { continue; }

                RoadProjection proj = path.Project(fp.transform.position, -1f);
                RoadSample     near = path.Evaluate(proj.distance);
                // side is the horizontal perpendicular to the road. The sign of the lateral offset
                // chooses the pickup's side, and Mathf.Sign returns 1 for 0, so a pickup on the
                // axis uses the side that Cross(up, tangent) points to. The start is 1.5 m off the
                // road sample and 1 m up.
                Vector3 side = Vector3.Cross(Vector3.up, near.flatTangent).normalized;
                Vector3 spot = near.position + side * Mathf.Sign(proj.lateral) * 1.5f + Vector3.up;

                robot.Teleport(spot, 0f);
                gm.Progress.ResetHint();

                float t = 0f, best = float.MaxValue;
                // The robot walks for at most 14 game seconds, measuring horizontal distance only,
                // and stops early at 80 % of the interact distance.
                while (t < 14f)
                {
                    Vector3 to = fp.transform.position - robot.transform.position;
                    float horiz = new Vector2(to.x, to.z).magnitude;
                    best = Mathf.Min(best, horiz);
                    if (horiz <= interact * 0.8f) { break; }
                    robot.SetLook(Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg, 0f);
                    robot.MoveOverride = new Vector2(0f, 1f);
                    t += Time.deltaTime;
                    yield return null;
                }
                robot.MoveOverride = Vector2.zero;

                // The pickup passes if the closest approach ever came within interact distance,
                // even if the loop timed out. With an interact distance of 2, the robot stops at
                // 1.6, but a best of 1.9 still passes.
                bool reachable = best <= interact;
                if (reachable) { ok++; } else { bad++; }
                if (!reachable)
                    _log.AppendLine($"СБОЙ {fp.pickupId} на {proj.distance:0} м, от оси {proj.lateral:0.0}: ближе всего {best:0.0} м");
                Report = _log.ToString();
            }

            robot.MoveOverride    = null;
            robot.mouseLookEnabled = true;
            Failed = bad > 0;
            _log.AppendLine($"REACH: дотянулся {ok}, недоступно {bad}");
            Report = _log.ToString();
            gm.Warmth.Invulnerable = prevWarmth;
            gm.Spark.Invulnerable  = prevSpark;
            Running = false;
            gm.DebugTimeMultiplier = 1f;
        }

        /// <summary>
        /// То же, но со всех восьми сторон и только по заданным префиксам id.
        /// </summary>
        public void PickupReachRing(string[] idPrefixes, float timeScale = 4f)
        {
            if (Running) { return; }
            StartCoroutine(ReachRing(idPrefixes, timeScale));
        }

        System.Collections.IEnumerator ReachRing(string[] prefixes, float timeScale)
        {
            Begin("REACH-RING", timeScale);
            GameManager gm = GameManager.Instance;
            RobotController robot = RobotController.Active;

            bool prevSpark = gm.Spark.Invulnerable, prevWarmth = gm.Warmth.Invulnerable;
            gm.Warmth.Invulnerable = true;
            gm.Spark.Invulnerable  = true;
            gm.SetPlayerMode(PlayerMode.OnFoot);
            robot.mouseLookEnabled = false;

            float interact = gm.Balance.movement.interactDistance;
            int ok = 0, bad = 0;

            foreach (FuelPickup fp in Object.FindObjectsByType<FuelPickup>(FindObjectsInactive.Exclude))
            {
                if (fp == null || fp.Suppressed || fp.Collected) { continue; }
                bool match = false;
                // A pickup must start with at least one of the prefixes, so an empty array matches
                // nothing.
                foreach (string pref in prefixes) { if (fp.pickupId.StartsWith(pref)) { match = true; } }
                if (!match) { continue; }

                float bestAll = float.MaxValue;
                int fromSide = -1;
                // Up to eight starts are tried, 10 m from the pickup at 45-degree steps, and the
                // loop stops at the first side that reaches it. Side 0 lies along +z and side 2
                // along +x.
                for (int side = 0; side < 8 && fromSide < 0; side++)
                {
                    float a = side * 45f * Mathf.Deg2Rad;
                    Vector3 spot = fp.transform.position + new Vector3(Mathf.Sin(a), 0f, Mathf.Cos(a)) * 10f;
                    // A ray cast from 30 m above, reaching 80 m down against the ground mask,
                    // places the start 0.8 m above the ground. If nothing is hit, the start stays
                    // at the pickup's height.
                    if (Physics.Raycast(spot + Vector3.up * 30f, Vector3.down, out RaycastHit h, 80f, Core.Layers.GroundMask))
                        spot = h.point + Vector3.up * 0.8f;   // точки старта — на сам грунт
                    robot.Teleport(spot, 0f);

                    float t = 0f, best = float.MaxValue;
                    // Each side gets 9 game seconds and uses the same 80 % stop and full-distance
                    // pass rule as Reach.
                    while (t < 9f)
                    {
                        Vector3 to = fp.transform.position - robot.transform.position;
                        float horiz = new Vector2(to.x, to.z).magnitude;
                        best = Mathf.Min(best, horiz);
                        if (horiz <= interact * 0.8f) { break; }
                        robot.SetLook(Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg, 0f);
                        robot.MoveOverride = new Vector2(0f, 1f);
                        t += Time.deltaTime;
                        yield return null;
                    }
                    robot.MoveOverride = Vector2.zero;
                    bestAll = Mathf.Min(bestAll, best);
                    if (best <= interact) { fromSide = side; }
                }

                // The logged angle is the first side that worked, in degrees from +z.
                if (fromSide >= 0) { ok++; _log.AppendLine($"ок   {fp.pickupId} (со стороны {fromSide * 45}°)"); }
                else { bad++; _log.AppendLine($"СБОЙ {fp.pickupId}: ближе всего {bestAll:0.0} м со всех 8 сторон"); }
                Report = _log.ToString();
            }

            robot.MoveOverride    = null;
            robot.mouseLookEnabled = true;
            Failed = bad > 0;
            _log.AppendLine($"REACH-RING: достижимо {ok}, недоступно {bad}");
            Report = _log.ToString();
            gm.Warmth.Invulnerable = prevWarmth;
            gm.Spark.Invulnerable  = prevSpark;
            Running = false;
            gm.DebugTimeMultiplier = 1f;
        }

        /// <summary>
        /// Begin resets Running, Failed and the log before it sets the multiplier, and publishes
        /// the header line to Report at once.
        /// </summary>
        void Begin(string what, float timeScale)
        {
            Running = true;
            Failed  = false;
            _log.Clear();
            _log.AppendLine($"{what}: ×{timeScale:0}");
            GameManager.Instance.DebugTimeMultiplier = timeScale;
            Report = _log.ToString();
        }

        /// <summary>
        /// The distance is right-aligned in 6 characters. The time is game seconds since t0, since
        /// Time.time follows the time multiplier.
        /// </summary>
        void Row(float d, float t0, string extra)
        {
            _log.AppendLine($"{d,6:0} м  t={Time.time - t0:0} с  {extra}");
            Report = _log.ToString();
        }

        /// <summary>
        /// Fail only appends to the log; Report picks up the line on the next Row or Finish.
        /// </summary>
        void Fail(string why)
        {
            Failed = true;
            _log.AppendLine("СБОЙ: " + why);
        }

        /// <summary>
        /// Finish ends Drive and Walk: it logs the total game time, publishes Report, clears
        /// Running and sets the multiplier back to 1.
        /// </summary>
        void Finish(float t0, string what)
        {
            _log.AppendLine($"{what}: итого {Time.time - t0:0} с игрового времени{(Failed ? " (прервано)" : "")}");
            Report = _log.ToString();
            Running = false;
            GameManager.Instance.DebugTimeMultiplier = 1f;
        }
    }
}
