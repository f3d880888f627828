/*
 * Scripted driving tests for a VanController, run as Unity coroutines. Run and RunAll find the van
 * if none is assigned and start a coroutine; the static IsRunning flag makes either call return at
 * once while a test is in progress. RunRoutine places the van, feeds steer/throttle/handbrake
 * through the van's override properties one fixed step at a time, samples physics and camera
 * state, then clears the overrides and logs a one-line report. RunAllRoutine chains the non-camera
 * scenarios in enum order at 4× game time and joins their reports. Results are published through
 * static properties so other code can poll them.
 */
using System;
using System.Collections;
using System.Text;
using LastRide.Core;
using LastRide.Vehicle;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;

namespace LastRide.DebugTools
{
    /// <summary>
    /// Автотест управления фургона: ставит машину, подаёт входы на FixedUpdate и пишет
    /// результаты сценариев в консоль.
    /// </summary>
    public sealed class VanTestDriver : MonoBehaviour
    {
        /// <summary>
        /// Static, so it is shared by every instance; it is set at the start of RunRoutine and
        /// cleared at its end.
        /// </summary>
        public static bool IsRunning { get; private set; }
        /// <summary>
        /// Holds "&lt;Scenario&gt;: running…" while a scenario runs, then its final report.
        /// </summary>
        public static string LastReport { get; private set; } = "";
        /// <summary>Отчёт полного прогона: по строке на сценарий.</summary>
        public static string AllReport { get; private set; } = "";
        /// <summary>
        /// Reset to false when RunAll starts and set to true only after every non-camera scenario
        /// has finished and AllReport is filled.
        /// </summary>
        public static bool AllDone { get; private set; }

        /// <summary>
        /// Can be left empty in the inspector; Run and RunAll look it up the first time either is
        /// called.
        /// </summary>
        public VanController van;

        /// <summary>
        /// Queues a mouse state event for the input system to apply on its next update. Bit 0 of
        /// buttons is the left button, and delta is in pixels, so callers yield a frame after each
        /// call to let it be processed.
        /// </summary>
        static void SendMouse(bool lmb, Vector2 delta, ref Mouse m)
        {
            InputSystem.QueueStateEvent(m, new MouseState
            {
                buttons = lmb ? (ushort)1 : (ushort)0,
                delta = delta
            });
        }

        /// <summary>
        /// Enum.GetValues returns these in declaration order, so this order is also the order
        /// RunAll uses.
        /// </summary>
        public enum Scenario
        {
            Settle,
            Accelerate,
            Brake,
            Turn,
            Handbrake,
            Bumps,
            HillGentle,
            HillMax14Standing,
            HillSteepStanding,
            HillSteepRunUp,
            SlipSnow,
            SlipIce,
            DeepSnow,
            CameraFollow,
            CameraShake,
            CameraOrbit,
        }

        /// <summary>
        /// The call is ignored while another scenario or a full run is in progress.
        /// </summary>
        public void Run(Scenario s)
        {
            if (IsRunning) return;
            if (van == null) van = FindAnyObjectByType<VanController>();
            StartCoroutine(RunRoutine(s));
        }

        /// <summary>Все сценарии, кроме камерных, подряд — для регресса после правок физики.</summary>
        public void RunAll()
        {
            if (IsRunning) return;
            if (van == null) van = FindAnyObjectByType<VanController>();
            StartCoroutine(RunAllRoutine());
        }

        /// <summary>
        /// Game time runs at 4× during the batch and is then set to 1, not to whatever value it had
        /// before.
        /// </summary>
        IEnumerator RunAllRoutine()
        {
            AllDone = false;
            var gm = GameManager.Instance;
            if (gm != null) gm.DebugTimeMultiplier = 4f; // прогон быстрее, чем реальное время
            var all = new StringBuilder();
            foreach (Scenario s in Enum.GetValues(typeof(Scenario)))
            {
                if (s == Scenario.CameraFollow || s == Scenario.CameraShake || s == Scenario.CameraOrbit)
                    continue; // камерные сценарии — только вручную
                // Unity runs the nested IEnumerator as its own coroutine and resumes here only
                // when it finishes, so LastReport then holds that scenario's result.
                yield return RunRoutine(s);
                all.AppendLine(LastReport);
            }
            if (gm != null) gm.DebugTimeMultiplier = 1f;
            AllReport = all.ToString();
            AllDone = true;
        }

        IEnumerator RunRoutine(Scenario s)
        {
            IsRunning = true;
            LastReport = s + ": running…";
            var sb = new StringBuilder(s.ToString()).Append(": ");
            var wait = new WaitForFixedUpdate();
            // Lowest world-space Y of the van's up vector seen so far: 1 means upright, 0 on its
            // side, negative upside down. Only Drive updates it, so hand-written sampling loops do
            // not.
            float minUp = 1f;

            void Place(Vector3 pos, float yaw)
            {
                van.ResetTo(pos, Quaternion.Euler(0f, yaw, 0f));
                var cam = VanCamera.Active;
                if (cam != null) cam.Snap(); // видеть машину сразу, а не через сглаженный заход
            }

            // Sets both overrides and waits whole fixed steps until the elapsed time reaches
            // seconds (1.5 s at a 0.02 s step is 75 steps). The overrides stay in place after it
            // returns.
            IEnumerator Drive(float seconds, float throttle, float steer, bool handbrake = false)
            {
                // x is steering and y is throttle, matching every other InputOverride call in this
                // file.
                van.InputOverride = new Vector2(steer, throttle);
                van.HandbrakeOverride = handbrake;
                float t = 0f;
                while (t < seconds)
                {
                    minUp = Mathf.Min(minUp, van.transform.up.y);
                    t += Time.fixedDeltaTime;
                    yield return wait;
                }
            }

            switch (s)
            {
                // The van is dropped from 0.5 m and left idle for 1.5 s to settle before the 2 s
                // stillness check.
                case Scenario.Settle:
                    Place(new Vector3(0f, 0.5f, -80f), 0f);
                    yield return Drive(1.5f, 0f, 0f, false);
                    var p0 = van.transform.position;
                    float maxMove = 0f;
                    van.InputOverride = Vector2.zero;
                    float t = 0f;
                    while (t < 2f)
                    {
                        maxMove = Mathf.Max(maxMove, van.Body.linearVelocity.magnitude);
                        t += Time.fixedDeltaTime;
                        yield return wait;
                    }
                    // Net displacement in metres times 100 gives centimetres, so 0.012 m prints as
                    // 1.2 cm.
                    sb.Append($"drift {(van.transform.position - p0).magnitude * 100f:0.0} cm in 2 s, " +
                              $"max |v| {maxMove:0.000} m/s, height {van.transform.position.y:0.00}, " +
                              $"wheels {van.GroundedWheels}/4");
                    break;

                case Scenario.Accelerate:
                    Place(new Vector3(0f, 0.5f, -88f), 0f);
                    yield return Drive(1f, 0f, 0f, false);
                    // A threshold time that stays at -1 means that speed was never reached within
                    // the 14 s run.
                    float t5 = -1f, t10 = -1f, t13 = -1f, peak = 0f, el = 0f;
                    van.InputOverride = new Vector2(0f, 1f);
                    while (el < 14f)
                    {
                        float f = van.ForwardSpeed;
                        peak = Mathf.Max(peak, f);
                        // el is read before it is incremented, so the recorded time is the time
                        // elapsed before the sample that first reached the speed.
                        if (t5 < 0f && f >= 5f) t5 = el;
                        if (t10 < 0f && f >= 10f) t10 = el;
                        if (t13 < 0f && f >= 13f) t13 = el;
                        el += Time.fixedDeltaTime;
                        yield return wait;
                    }
                    sb.Append($"0→5 {t5:0.0}s, 0→10 {t10:0.0}s, 0→13 {t13:0.0}s, max {peak:0.00} m/s");
                    break;

                case Scenario.Brake:
                    Place(new Vector3(0f, 0.5f, -88f), 0f);
                    yield return Drive(10f, 1f, 0f, false);
                    float fromSpeed = van.ForwardSpeed;
                    Vector3 bp0 = van.transform.position;
                    float stoppingTime = 0f;
                    // Full reverse throttle acts as the brake. stoppingTime counts seconds, capped
                    // at 10, and the loop ends at the first sample below 0.3 m/s.
                    van.InputOverride = new Vector2(0f, -1f);
                    // держим газ назад: машина тормозит и встаёт — измеряем, где встала в первый раз
                    while (van.ForwardSpeed > 0.3f && stoppingTime < 10f)
                    {
                        stoppingTime += Time.fixedDeltaTime;
                        yield return wait;
                    }
                    // The distance is straight-line displacement from where braking began, not the
                    // length of the path.
                    sb.Append($"from {fromSpeed:0.0} m/s: {(van.transform.position - bp0).magnitude:0.0} m in {stoppingTime:0.0} s");
                    break;

                case Scenario.Turn:
                    // разгон, заход в поворот, затем установившийся поворот: средние скорость и рыскание → радиус
                    Place(new Vector3(-60f, 0.5f, -70f), 0f);
                    yield return Drive(4f, 0.6f, 0f, false);
                    yield return Drive(2f, 0.4f, 1f, false);
                    // The hold loop runs at least once because holdSeconds is positive, so samples
                    // is never zero when the sums are divided.
                    const float holdSeconds = 3f;
                    float yawRate = 0f, avgSpeed = 0f, turnTime = 0f;
                    int samples = 0;
                    // Set directly rather than through Drive, so minUp in the report covers only
                    // the two entry phases.
                    van.InputOverride = new Vector2(1f, 0.4f);
                    while (turnTime < holdSeconds)
                    {
                        yawRate += Mathf.Abs(van.Body.angularVelocity.y);
                        avgSpeed += van.Speed;
                        samples++;
                        yield return wait;
                        turnTime += Time.fixedDeltaTime;
                    }
                    // Radius is speed divided by yaw rate: 8 m/s at an average 0.5 rad/s gives 16
                    // m. The 0.01 floor stops a division by zero when the van does not turn.
                    yawRate /= samples;
                    avgSpeed /= samples;
                    sb.Append($"speed {avgSpeed:0.0} m/s, yaw {yawRate * Mathf.Rad2Deg:0} °/s, " +
                              $"radius {(avgSpeed / Mathf.Max(0.01f, yawRate)):0.0} m, min up {minUp:0.00}");
                    break;

                case Scenario.Handbrake:
                    // разгон, ручник с рулём, затем отпускаем всё и смотрим, не перевернулись ли
                    Place(new Vector3(60f, 0.5f, -90f), 0f);
                    yield return Drive(8f, 1f, 0f, false);
                    float hbSpeed = van.Speed;
                    yield return Drive(1.6f, 0f, 1f, true);
                    yield return Drive(2f, 0f, 0f, false);
                    // The van starts at yaw 0, so DeltaAngle turns the 0..360 heading into a
                    // signed turn (350° reads as -10°). minUp above 0.5 means it never tilted more
                    // than 60°, since cos 60° = 0.5.
                    sb.Append($"from {hbSpeed:0.0} m/s: yaw turned {Mathf.DeltaAngle(0f, van.transform.eulerAngles.y):0}°, " +
                              $"min up {minUp:0.00} ({(minUp > 0.5f ? "не перевернулся" : "ПЕРЕВОРОТ")})");
                    break;

                case Scenario.Bumps:
                    Place(new Vector3(0f, 0.5f, 15f), 0f);
                    yield return Drive(0.5f, 0f, 0f, false);
                    float maxPitch = 0f, maxVz = 0f;
                    int airborneSteps = 0;
                    van.InputOverride = new Vector2(0f, 1f);
                    float bumpEl = 0f;
                    while (bumpEl < 7f)
                    {
                        // eulerAngles.x is in 0..360, so DeltaAngle maps 350 to -10 and Abs gives
                        // a 10° pitch either way.
                        float pitch = Mathf.Abs(Mathf.DeltaAngle(0f, van.transform.eulerAngles.x));
                        maxPitch = Mathf.Max(maxPitch, pitch);
                        maxVz = Mathf.Max(maxVz, van.Body.linearVelocity.y);
                        // This counts fixed steps with no wheel on the ground; multiply by the
                        // fixed step to get seconds in the air.
                        if (van.GroundedWheels == 0) airborneSteps++;
                        yield return wait;
                        bumpEl += Time.fixedDeltaTime;
                    }
                    sb.Append($"max pitch {maxPitch:0.0}°, max vertical speed {maxVz:0.00} m/s, " +
                              $"airborne steps {airborneSteps}, end speed {van.Speed:0.0}");
                    break;

                case Scenario.CameraFollow:
                {
                    var cam = VanCamera.Active;
                    // This break leaves the switch, so the coroutine still clears the overrides
                    // and publishes this message as the report.
                    if (cam == null) { sb.Append("нет VanCamera"); break; }
                    // мышь выключена — проверяем только преследование на разгоне
                    cam.mouseLookEnabled = false;
                    Place(new Vector3(0f, 0.5f, -88f), 0f);
                    van.InputOverride = new Vector2(0f, 1f);
                    // camMin starts at 99 so the first sample replaces it. If the van never
                    // exceeds 13 m/s, the report shows 99.00..0.00. camHeight and camPitch keep only
                    // the last sample.
                    float camMin = 99f, camMax = 0f, camHeight = 0f, camPitch = 0f;
                    float camEl = 0f;
                    while (camEl < 9f)
                    {
                        if (van.Speed > 13f)
                        {
                            // Only the XZ part of the offset is used, so height changes do not
                            // affect the follow distance.
                            Vector3 o = van.transform.position - cam.transform.position;
                            Vector2 h = new Vector2(o.x, o.z);
                            camMin = Mathf.Min(camMin, h.magnitude);
                            camMax = Mathf.Max(camMax, h.magnitude);
                            camHeight = cam.transform.position.y - van.transform.position.y;
                            // Read raw from eulerAngles, so the pitch is in 0..360 rather than
                            // signed.
                            camPitch = cam.transform.eulerAngles.x;
                        }
                        yield return wait;
                        camEl += Time.fixedDeltaTime;
                    }
                    // Re-enabled unconditionally, whatever it was before the test.
                    cam.mouseLookEnabled = true;
                    sb.Append($"at >13 m/s horizontal distance {camMin:0.00}..{camMax:0.00} m, " +
                              $"height {camHeight:0.00} m, pitch {camPitch:0.0}°");
                    break;
                }

                case Scenario.CameraOrbit:
                {
                    var cam = VanCamera.Active;
                    var mouse = Mouse.current;
                    // Both a camera and a mouse device are needed, because the test injects mouse
                    // events.
                    if (cam == null || mouse == null) { sb.Append("нет камеры или мыши"); break; }
                    cam.mouseLookEnabled = true;
                    // стоим на месте: 20 импульсов по 20 px без ЛКМ, затем 20 с ЛКМ
                    Place(new Vector3(0f, 0.5f, -88f), 0f);
                    van.InputOverride = Vector2.zero;
                    // Zero input for 1.5 s lets the van settle before the orbit baseline is read.
                    yield return Drive(1.5f, 0f, 0f, false);
                    float orbitStart = cam.OrbitYaw;
                    for (int i = 0; i < 20; i++)
                    {
                        // Twenty 20 px steps make 400 px in all. The report expects 0° without the
                        // button and 400 × orbitSensitivity with it, e.g. 100° at 0.25.
                        SendMouse(false, new Vector2(20f, 0f), ref mouse);
                        // Waiting a rendered frame, not a fixed step, lets each queued event be
                        // processed on its own.
                        yield return null; // кадр рендера
                    }
                    float noBtn = cam.OrbitYaw - orbitStart;
                    float btnStart = cam.OrbitYaw;
                    for (int i = 0; i < 20; i++)
                    {
                        SendMouse(true, new Vector2(20f, 0f), ref mouse);
                        yield return null;
                    }
                    float withBtn = cam.OrbitYaw - btnStart;
                    // released is read straight after this event is queued, before the input
                    // system has applied it.
                    SendMouse(false, Vector2.zero, ref mouse);
                    float released = cam.OrbitYaw;
                    // Three seconds of standing with no input checks that the orbit angle holds
                    // while parked.
                    yield return Drive(3f, 0f, 0f, false); // стоим 3 с
                    float idleAfter = cam.OrbitYaw;
                    van.InputOverride = new Vector2(0f, 1f); // поехали — ждём возврата орбиты
                    yield return Drive(4f, 1f, 0f, false);
                    // Read after 4 s at full throttle to see whether driving has brought the orbit
                    // back to 0.
                    float recentered = cam.OrbitYaw;
                    // The expected value is rebuilt from the loaded config's orbitSensitivity
                    // times the 400 px sent above.
                    sb.Append($"без ЛКМ {noBtn:0.0}° (ждём 0), с ЛКМ {withBtn:0.0}° " +
                              $"(ждём {400f * GameConfig.Load().balance.vanCamera.orbitSensitivity:0.0}), " +
                              $"после отпускания на стоянке {released:0.0}→{idleAfter:0.0}° " +
                              $"(ждём без изменений), после 4 с езды {recentered:0.0}° (ждём 0)");
                    break;
                }

                case Scenario.CameraShake:
                {
                    var cam = VanCamera.Active;
                    if (cam == null) { sb.Append("нет VanCamera"); break; }
                    // на месте камера не должна гулять; после AddTrauma — тряска и затухание
                    cam.mouseLookEnabled = false;
                    Place(new Vector3(0f, 0.5f, -88f), 0f);
                    van.InputOverride = Vector2.zero;
                    yield return Drive(2f, 0f, 0f, false);
                    // All angles below are measured from this rotation, taken after 2 s of
                    // standing.
                    var rot0 = cam.transform.rotation;
                    float idle = 0f, shakePeak = 0f;
                    float measure = 0f;
                    while (measure < 0.5f)
                    {
                        // idle is the largest drift from the baseline over 0.5 s before any trauma
                        // is added.
                        idle = Mathf.Max(idle, Quaternion.Angle(rot0, cam.transform.rotation));
                        yield return wait;
                        measure += Time.fixedDeltaTime;
                    }
                    // Full trauma of 1 is added through the static method; shakePeak records the
                    // largest deviation over the next 0.6 s.
                    VanCamera.AddTrauma(1f);
                    measure = 0f;
                    while (measure < 0.6f)
                    {
                        shakePeak = Mathf.Max(shakePeak, Quaternion.Angle(rot0, cam.transform.rotation));
                        yield return wait;
                        measure += Time.fixedDeltaTime;
                    }
                    yield return Drive(3f, 0f, 0f, false); // trauma decays
                    // One sample 3 s later shows how much of the shake is left.
                    float endRot = Quaternion.Angle(rot0, cam.transform.rotation);
                    cam.mouseLookEnabled = true;
                    sb.Append($"standing still: {idle:0.00}°, after AddTrauma(1): up to {shakePeak:0.00}°, 3 s later: {endRot:0.00}°");
                    break;
                }

                case Scenario.SlipSnow:
                case Scenario.SlipIce:
                    // разгон до 10 м/с (на льду — пока не въедем целиком), затем полный руль на малом газе
                    {
                        bool ice = s == Scenario.SlipIce;
                        // Ice and snow use separate start points; both face yaw 0.
                        Place(ice ? new Vector3(-24f, 0.5f, -75f) : new Vector3(-60f, 0.5f, -50f), 0f);
                        yield return Drive(1f, 0f, 0f, false);
                        van.InputOverride = new Vector2(0f, 1f);
                        float runUp = 0f;
                        // The run-up stops once the van reaches 10 m/s, or after 12 s. On ice it
                        // also keeps going until more than 99% of the van is on ice.
                        while (runUp < 12f && (van.Speed < 10f || (ice && van.IceFraction <= 0.99f)))
                        {
                            yield return wait;
                            runUp += Time.fixedDeltaTime;
                        }

                        float entry = van.Speed, yawStart = van.transform.eulerAngles.y;
                        float peakSlip = 0f, onIce = 0f;
                        int steps = 0;
                        // Full right steer at 0.3 throttle for 2.5 s.
                        van.InputOverride = new Vector2(1f, 0.3f);
                        float span = 0f;
                        while (span < 2.5f)
                        {
                            // Both vectors are flattened onto the horizontal so a slope does not
                            // add to the slip angle between travel direction and heading.
                            Vector3 velFlat = Vector3.ProjectOnPlane(van.Body.linearVelocity, Vector3.up);
                            Vector3 headFlat = Vector3.ProjectOnPlane(van.transform.forward, Vector3.up);
                            // угол скольжения меряем только выше 2 м/с — на малой скорости он шумит
                            if (velFlat.magnitude > 2f)
                                peakSlip = Mathf.Max(peakSlip, Vector3.Angle(velFlat, headFlat));
                            // Summing the per-step fraction and dividing by steps gives the
                            // average share on ice: 0.8 on half the steps and 0 on the rest
                            // reports 40%.
                            onIce += van.IceFraction;
                            steps++;
                            yield return wait;
                            span += Time.fixedDeltaTime;
                        }

                        // DeltaAngle gives the signed yaw change from the start of the turn, so
                        // wrapping past 360 does not distort it.
                        sb.Append($"entry {entry:0.0} m/s, yaw +{Mathf.DeltaAngle(yawStart, van.transform.eulerAngles.y):0}°, " +
                                  $"max slip angle {peakSlip:0}°, on ice {onIce / steps * 100f:0}%, " +
                                  $"end speed {van.Speed:0.0}");
                        break;
                    }

                case Scenario.DeepSnow:
                    // полный газ через глубокий снег; максимум скорости считаем после 1.5 с внутри
                    Place(new Vector3(-24f, 0.5f, -14f), 0f);
                    yield return Drive(0.5f, 0f, 0f, false);
                    van.InputOverride = new Vector2(0f, 1f);
                    // entryDeep stays at -1 if the van is never more than 99% in deep snow.
                    // deepClock counts only steps spent inside.
                    float entryDeep = -1f, peakDeep = 0f, deepClock = 0f, deepEl = 0f;
                    while (deepEl < 20f)
                    {
                        if (van.DeepSnowFraction > 0.99f)
                        {
                            if (entryDeep < 0f) entryDeep = van.Speed;
                            deepClock += Time.fixedDeltaTime;
                            // Speeds from the first 1.5 s inside are ignored, so the entry speed
                            // does not count as the in-snow maximum.
                            if (deepClock > 1.5f) peakDeep = Mathf.Max(peakDeep, van.Speed);
                        }
                        // Once the van is past z = 31 the loop ends without waiting for the last
                        // step.
                        if (van.transform.position.z > 31f) break;
                        yield return wait;
                        deepEl += Time.fixedDeltaTime;
                    }
                    // The reported limit is maxSpeed times deepSnowMaxSpeedMultiplier from the
                    // loaded config, e.g. 14 × 0.5 = 7 m/s.
                    var pc = GameConfig.Load().balance.van;
                    sb.Append($"entry {entryDeep:0.0} m/s, max speed inside after 1.5 s {peakDeep:0.0} m/s " +
                              $"(limit {pc.maxSpeed * pc.deepSnowMaxSpeedMultiplier:0.0}), " +
                              $"time inside {deepClock:0.0}s");
                    break;

                case Scenario.HillGentle:
                case Scenario.HillMax14Standing:
                case Scenario.HillSteepStanding:
                case Scenario.HillSteepRunUp:
                    // подъём на полном газу: фиксируем максимальную высоту и сравниваем с нужной
                    bool steep = s == Scenario.HillSteepStanding || s == Scenario.HillSteepRunUp;
                    bool max = s == Scenario.HillMax14Standing;
                    // Start X picks the slope: 62 for steep, 84 for the 14° hill, 40 for gentle. Z
                    // is -50 for the run-up variant and 19 or 15 for the others.
                    float entryX = steep ? 62f : max ? 84f : 40f;
                    float entryZ = s == Scenario.HillSteepRunUp ? -50f : steep || max ? 19f : 15f;
                    Place(new Vector3(entryX, 0.5f, entryZ), 0f);
                    yield return Drive(1f, 0f, 0f, false);
                    float High = 0f;
                    float hillEl = 0f;
                    van.InputOverride = new Vector2(0f, 1f);
                    while (hillEl < 14f)
                    {
                        // High is the absolute world Y of the van's pivot, not height gained from
                        // the 0.5 m start.
                        High = Mathf.Max(High, van.transform.position.y);
                        // The climb stops once the van is past z = 43, or after 14 s.
                        if (van.transform.position.z > 43f) break;
                        yield return wait;
                        hillEl += Time.fixedDeltaTime;
                    }
                    // The 14° target is 16 × tan 14° ≈ 16 × 0.249 ≈ 3.99 m. A climb passes if High
                    // is within 0.6 m of the target, so the steep hill needs more than 5.4 m.
                    float needed = steep ? 6f : max ? 16f * Mathf.Tan(14f * Mathf.Deg2Rad) : 3.5f;
                    sb.Append($"max height {High:0.0} / {needed} m → {(High > needed - 0.6f ? "ВЗЯЛ подъём" : "не взял")}");
                    break;
            }

            // Both overrides are cleared after every scenario, including the camera ones that exit
            // early, so the scripted input does not carry over.
            van.InputOverride = null;
            van.HandbrakeOverride = null;
            LastReport = sb.ToString();
            Debug.Log("[VanTest] " + LastReport);
            // Cleared only after the report is logged, so Run and RunAll cannot start a new
            // scenario until this one is finished.
            IsRunning = false;
        }
    }
}
