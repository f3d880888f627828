using System.IO;
using System.Linq;
using LastRide.Core;
using LastRide.DebugTools;
using LastRide.Fire;
using LastRide.Level;
using LastRide.Save;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace LastRide.Tests
{
    /// <summary>Jobs 25-27: the developer overlay and keys, the perf run, the pacing bot's drive and checks.</summary>
    public class DebugToolsTests
    {
        static GameManager Gm => GameManager.Instance;

        static bool Overlay(GameHarness h) => h.Screen().Any(l => l.StartsWith("FPS:") && l.Contains("Состояние: Playing"));

        static void Keys(GameHarness h, params Key[] keys) { foreach (Key k in keys) h.Press(k); }

        [Fact]
        public void Job25_DeveloperKeysWorkOnlyInDeveloperMode()
        {
            using var h = GameHarness.Boot().NewGame();
            Keys(h, Key.F1, Key.F2, Key.F3, Key.F4, Key.F5);
            Assert.False(Overlay(h));
            Assert.Equal((0, 1f, false, "NEW_GAME"), (Gm.Inventory.Total, Gm.DebugTimeMultiplier, Gm.Warmth.Invulnerable, Gm.Checkpoints.LastId));

            // Developer mode on from the pause menu's settings (its row is the last cycle, showing Выкл).
            h.Press(Key.Escape);
            Assert.True(h.Click("Настройки"));
            Assert.True(h.Click("Выкл"));
            Assert.True(GameSettings.DeveloperMode);
            Assert.True(h.Click("Назад"));
            Assert.True(h.Click("Продолжить"));
            h.Frame(5);
            Assert.Equal(GameState.Playing, Gm.State);

            h.Press(Key.F1);
            Assert.True(Overlay(h));
            Keys(h, Key.F3, Key.F4, Key.F5);
            Assert.Equal((30, 4f, true, true), (Gm.Inventory.Total, Gm.DebugTimeMultiplier, Gm.Warmth.Invulnerable, Gm.Spark.Invulnerable));
            Assert.Contains(h.Screen(), l => l.Contains("Время: ×4") && l.Contains("БЕССМЕРТИЕ: вкл"));
            h.Press(Key.F2);
            Assert.Equal("CP_A1_1", Gm.Checkpoints.LastId);
            Assert.False(LevelTrigger.HasFired("A1_03"));
            h.Press(Key.F2); // passes the story log at 850 m on the way to 1060 m
            Assert.Equal("CP_A1_2", Gm.Checkpoints.LastId);
            Assert.True(LevelTrigger.HasFired("A1_03"));
            Assert.InRange(Gm.Progress.Distance, 1055f, 1065f);
            Keys(h, Key.F4, Key.F5, Key.F1);
            Assert.Equal((1f, false), (Gm.DebugTimeMultiplier, Gm.Warmth.Invulnerable));
            Assert.False(Overlay(h));
        }

        [Fact]
        public void Job26_PerfRunDrivesWalksWritesReportAndQuits()
        {
            using var h = GameHarness.Boot();
            // The game starts it for -lr-perf from the command line; a test calls the same launch.
            PerfRun run = PerfRun.Launch();
            string drive = null;
            for (int f = 0; f < 60000 && !EngineHost.QuitRequested; f++)
            {
                h.Frame();
                PacingBot bot = Gm.GetComponent<PacingBot>();
                if (drive == null && bot != null && bot.Report.Contains("DRIVE: итого")) drive = bot.Report;
            }
            Assert.True(EngineHost.QuitRequested && run.Finished);
            Assert.NotNull(drive);
            Assert.DoesNotContain("СБОЙ", drive);
            Assert.Contains("  3010 м", drive);
            string report = File.ReadAllText(Path.Combine(h.DataDir, "perf_report.txt"));
            foreach (string s in new[] { "Акт 1 ", "Акт 2 шторм", "Акт 2 затишье", "Акт 3 ", "ВСЁ", "Бот: ок", "WALK: итого" })
                Assert.Contains(s, report);
            Assert.DoesNotContain("прервано", report);
        }

        [Fact]
        public void Job27_PacingBotChecksRestoreEveryCheckpointAndReachEveryPickup()
        {
            // Each check in a fresh game: a teleport more than maxRobotFallMeters below the robot's
            // last safe point is undone by GameManager.KeepRobotNearRoad (the game's rule), so a
            // check cannot start where an earlier one left the robot high up the road.
            string Run(System.Action<PacingBot> start, string ok)
            {
                using var h = GameHarness.Boot().NewGame();
                var bot = Gm.gameObject.AddComponent<PacingBot>();
                h.Frame();
                int pickups = Object.FindObjectsByType<FuelPickup>(FindObjectsInactive.Exclude).Count(p => !p.Suppressed && !p.Collected);
                start(bot);
                for (int f = 0; f < 20000 && bot.Running; f++) h.Frame();
                Assert.False(bot.Running);
                Assert.False(bot.Failed, bot.Report);
                Assert.Contains(string.Format(ok, pickups), bot.Report);
                Assert.False(Gm.Warmth.Invulnerable || Gm.Spark.Invulnerable); // play goes on as before the run
                return bot.Report;
            }

            Run(b => b.DriveVan(10f, 110f), "DRIVE: итого");

            string sweep = Run(b => b.CheckpointSweep(), "SWEEP: ок 8, сбоев 0");
            foreach (string cp in new[] { "CP_A1_1", "CP_A1_2", "CP_A2_1", "CP_A2_2", "CP_A2_3", "CP_A2_4", "CP_A3_1", "CP_A3_2" })
                Assert.Contains("ОК  " + cp + " (", sweep);
            Run(b => b.PickupReach(), "REACH: дотянулся {0}, недоступно 0");
            Run(b => b.PickupReachRing(new[] { "A1_", "A2_", "A3_" }), "REACH-RING: достижимо {0}, недоступно 0");
        }
    }
}
