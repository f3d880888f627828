using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using LastRide.Core;
using LastRide.DebugTools;
using LastRide.Player;
using LastRide.ProcGen.Models;
using UnityEngine;
using Xunit;
using R = LastRide.DebugTools.RobotTestDriver.Scenario;

namespace LastRide.Tests
{
    /// <summary>Job 28: the game's own robot and van test drivers on the test track; each report is held to
    /// what the drivers' texts and comments and GameBalance's documentation say.</summary>
    public class VehicleTests
    {
        /// <summary>The numbers after the scenario name, in order: "Brake: from 14.0 m/s: 16.6 m in 2.4 s" gives 14, 16.6, 2.4.</summary>
        static float[] N(string line) => Regex.Matches(line[(line.IndexOf(':') + 1)..], @"-?\d+(\.\d+)?")
            .Select(m => float.Parse(m.Value, CultureInfo.InvariantCulture)).ToArray();

        static bool Near(float a, float b, float tol) => Mathf.Abs(a - b) <= tol;

        static GameHarness Boot()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var h = GameHarness.Boot("TestTrack");
            h.Seconds(0.5f);
            return h;
        }

        [Fact]
        public void RobotScenarios()
        {
            using var h = Boot();
            var d = UnityEngine.Object.FindAnyObjectByType<RobotTestDriver>();
            var robot = UnityEngine.Object.FindAnyObjectByType<RobotController>();
            var bal = GameManager.Instance.Balance;
            var mv = bal.movement;
            void Check(R s, Func<string, float[], bool> ok)
            {
                d.Run(s);
                for (int i = 0; i < 3000 && (i == 0 || RobotTestDriver.IsRunning); i++) h.Frame();
                string r = RobotTestDriver.LastReport;
                Assert.False(RobotTestDriver.IsRunning, r);
                Assert.True(ok(r, N(r)), r);
            }

            Check(R.Settle, (r, n) => r.Contains("grounded True") && n[0] > -0.02f && n[0] < 0.1f && n[1] < 0.01f);
            // vmax, 3 s, distance, expected WalkSpeed: the distance stays a little under 3 s × WalkSpeed.
            Check(R.WalkWarm, (r, n) => Near(n[3], mv.walkSpeedWarm, 0.01f) && Near(n[0], n[3], 0.05f)
                                        && n[2] <= 3f * n[3] + 0.05f && n[2] > 2.7f * n[3]);
            // Warmth 0 is below the jam threshold: a jam may stop the walk for jamDuration.
            Check(R.WalkCold, (r, n) => Near(n[3], mv.walkSpeedCold, 0.01f) && Near(n[0], n[3], 0.05f)
                                        && n[2] <= 3f * n[3] + 0.05f && n[2] > 2.3f * n[3]);
            Check(R.DeepSnow, (r, n) => r.Contains("surface DeepSnow")
                                        && Near(n[1], mv.walkSpeedWarm * mv.deepSnowSpeedMultiplier, 0.01f) && Near(n[0], n[1], 0.05f));
            // Ice: speed sheds over iceInertiaSeconds, so the slide is about v·t/2.
            Check(R.IceStop, (r, n) => r.Contains("surface Ice") && Near(n[0], mv.walkSpeedWarm, 0.05f)
                                       && Near(n[1], mv.iceInertiaSeconds, 0.1f) && Near(n[2], n[0] * n[1] / 2f, 0.2f));
            // Warmth 10: a jam every lerp(1.2, 4, 1/3) ≈ 2.1 s ±30%, each jamDuration long.
            Check(R.Jams, (r, n) => n[2] >= 2 && n[2] <= 7 && Near(n[3], n[2] * bal.warmth.jamDuration, 0.05f + 0.05f * n[2]));
            // Steps/s are zero crossings in 4 s (±0.25). Cold (warmth 0) also jams; a jam that halts the sway
            // left of centre lands it on 0, which the driver counts as one more step.
            Check(R.Bob, (r, n) => Near(n[1], robot.bobStepsPerSecondWarm, 0.2f) && n[3] < n[1]
                                   && n[3] >= robot.bobStepsPerSecondCold - 0.2f && n[3] <= robot.bobStepsPerSecondCold + 0.65f);
            float blend = bal.presentation.cameraBlendSeconds;
            Check(R.CameraBlend, (r, n) => !r.Contains("НЕ БЫЛО") && r.Contains("Van=False OnFoot=True; посадка")
                                           && r.EndsWith("Van=True OnFoot=False; ") && n.Length == 6
                                           && n[0] >= blend && n[0] < blend + 0.1f && n[3] >= blend && n[3] < blend + 0.1f
                                           && n[1] < 1f && n[4] < 1f && n[2] < 10f && n[5] < 10f);
        }

        [Fact]
        public void VanScenarios()
        {
            using var h = Boot();
            UnityEngine.Object.FindAnyObjectByType<VanTestDriver>().RunAll();
            for (int i = 0; i < 6000 && (i == 0 || !VanTestDriver.AllDone); i++) h.Frame();
            Assert.True(VanTestDriver.AllDone, VanTestDriver.LastReport);
            var lines = VanTestDriver.AllReport.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .ToDictionary(l => l[..l.IndexOf(':')]);
            Assert.Equal(13, lines.Count);
            var v = GameManager.Instance.Balance.van;
            void Check(string s, Func<string, float[], bool> ok) => Assert.True(ok(lines[s], N(lines[s])), lines[s]);

            // drift cm, 2 s, max |v|, height, wheels n/4
            Check("Settle", (r, n) => n[0] < 2f && n[2] < 0.05f && Near(n[3], 0f, 0.2f) && n[4] == 4);
            // 0→5, 0→10, 0→13 (-1 = never), top speed: drive acceleration caps the climb; top speed is maxSpeed.
            Check("Accelerate", (r, n) => n[2] >= 5f / v.driveAcceleration - 0.05f && n[5] > n[2] && n[8] > n[5]
                                          && n[8] < 14f && Near(n[9], v.maxSpeed, 0.5f));
            // from v: d m in t s, a = v²/2d near brakeDeceleration (brakeTraction 0.6 g caps it).
            Check("Brake", (r, n) => n[0] > v.maxSpeed - 1.5f && n[0] * n[0] / (2f * n[1]) is > 4.5f and < 6.6f
                                     && Near(n[2], 2f * n[1] / n[0], 0.2f));
            // Radius a little over the wheelbase's kinematic one at the speed-narrowed steer angle, grip-limited.
            float wheelbase = VanModel.WheelFrontLeft.z - VanModel.WheelRearLeft.z;
            Check("Turn", (r, n) =>
            {
                float steer = Mathf.Lerp(v.steerAngleLowSpeed, v.steerAngleHighSpeed, n[0] / v.maxSpeed);
                float kin = wheelbase / Mathf.Tan(steer * Mathf.Deg2Rad);
                return n[3] > 0.9f && n[2] >= kin * 0.95f && n[2] < kin * 1.5f
                       && n[0] * n[0] / n[2] <= v.lateralGrip * Physics.gravity.magnitude;
            });
            Check("Handbrake", (r, n) => r.Contains("не перевернулся") && n[0] > 12f && Mathf.Abs(n[1]) > 45f && n[2] > 0.5f);
            Check("Bumps", (r, n) => n[0] < 10f && n[2] <= 5 && n[3] > 10f);
            // driveTraction 0.3 lies between tan 14° and tan 20°: up to 14° from a standstill, 20° only with a run-up.
            foreach (var hill in new[] { "HillGentle", "HillMax14Standing", "HillSteepRunUp" })
                Check(hill, (r, n) => r.Contains("ВЗЯЛ"));
            Check("HillSteepStanding", (r, n) => r.Contains("не взял"));
            // entry, yaw, max slip angle, on ice %, end speed: the tail slides on ice, not on snow.
            float snowSlip = N(lines["SlipSnow"])[2];
            Check("SlipSnow", (r, n) => n[0] >= 10f && n[3] == 0f);
            Check("SlipIce", (r, n) => n[0] >= 10f && n[3] >= 95f && n[2] >= 15f && n[2] > snowSlip + 10f);
            // entry, 1.5 s, max speed inside after it, limit = maxSpeed × deepSnowMaxSpeedMultiplier, time inside
            Check("DeepSnow", (r, n) => Near(n[3], v.maxSpeed * v.deepSnowMaxSpeedMultiplier, 0.05f)
                                        && n[2] <= n[3] + 0.1f && n[2] > 0.5f * n[3] && n[4] > 1.5f);
        }
    }
}
