/*
 * Plays the game through GameHarness by pressing keys, holding input and stepping frames, then
 * checks game state, events and on-screen text. Start boots the harness, turns on developer mode,
 * starts a new game, runs the prologue and boards the van unless onFoot is set. Every test reads
 * the running GameManager through G. Record gathers events of one type from the moment it is
 * called. Fast scales game time, so long timers pass in few frames, and tests set it back to 1
 * before timing-sensitive checks and key presses.
 */
using System.IO;
using LastRide.Audio;
using LastRide.Level;
using LastRide.Weather;
using UnityEngine.SceneManagement;
using O = UnityEngine.Object;

namespace LastRide.Tests
{
    // Jobs 12-20 by keys; developer keys (F2/F3) and the debug time scale shorten the way.
    public class ProgressTests
    {
        /// <summary>
        /// The property reads Instance on each access, so after a new boot it resolves to that
        /// boot's GameManager.
        /// </summary>
        static GameManager G => GameManager.Instance;

        /// <summary>
        /// dir is handed to Boot as the data directory, which lets Job18 boot twice over the same
        /// save folder.
        /// </summary>
        static GameHarness Start(bool onFoot = false, string dir = null)
        {
            var h = GameHarness.Boot(dataDir: dir);
            GameSettings.DeveloperMode = true;
            h.NewGame("Лёгкая").Prologue();
            h.Seconds(1f);
            // One second after the prologue the spark must be burning, because the tests below
            // start from a lit fire.
            Assert.Equal(SparkState.Burning, G.Spark.State);
            if (!onFoot) h.Board();
            return h;
        }

        /// <summary>
        /// Tests use 10 to wait out burn and freeze timers and 4 for the on-foot gust wait, and set
        /// it back to 1 before exact timing or input checks.
        /// </summary>
        static void Fast(float k) => G.DebugTimeMultiplier = k;

        static void DriveIntoAct2(GameHarness h) // F2 twice (1060 m), drive on to the trigger at 1400 m
        {
            h.Press(Key.F2);
            h.Press(Key.F2);
            // Two jumps should land on the second act 1 checkpoint; checking it first makes a
            // failed jump show up here rather than as a timeout.
            Assert.Equal("CP_A1_2", G.Checkpoints.LastId);
            // The key is set directly rather than through Hold, so the van keeps driving until the
            // act actually changes, for up to 60 s.
            InputHost.SetKey(Key.W, true);
            h.Until(() => G.Acts.Current == ActId.Act2, 60f);
            InputHost.SetKey(Key.W, false);
            // The act change is noticed only on a frame boundary, so distance is accepted a little
            // past the 1400 m trigger, up to 1420 m.
            Assert.InRange(G.Progress.Distance, 1395f, 1420f);
        }

        /// <summary>
        /// list.Add is subscribed to the bus for T, so the list grows with each such event
        /// published after this call; earlier events are not in it.
        /// </summary>
        static List<T> Record<T>() where T : struct, IGameEvent
        {
            var list = new List<T>();
            EventBus<T>.Subscribe(list.Add);
            return list;
        }

        [Fact]
        public void Job12_FireEmbersAlarmRekindleThenOut()
        {
            using var h = Start();
            var alarms = Record<FireEmbersStarted>();
            var rekindled = Record<FireRekindled>();
            Fast(10f);
            // At ten times speed the fire burns down; it must stop at embers with exactly one
            // alarm and still count as lit.
            h.Until(() => G.Spark.State != SparkState.Burning, 15f);
            Assert.Equal((SparkState.Embers, 1, true), (G.Spark.State, alarms.Count, G.Spark.IsLit));
            Fast(1f);
            h.Press(Key.Tab);
            Assert.Contains("Тлеет!", h.Screen());
            // Digit1 with the stove open feeds the first configured fuel type, and the count is
            // taken first so the check can require exactly one item used.
            FuelType kindling = G.Config.fuelTypes[0];
            int n = G.Inventory.Count(kindling);
            h.Press(Key.Digit1);
            Assert.Equal((SparkState.Burning, n - 1, 1), (G.Spark.State, G.Inventory.Count(kindling), rekindled.Count));
            h.Press(Key.Tab);
            Fast(10f);
            // With no more fuel, the rekindled fire burns down again: a second embers alarm, then
            // it goes out and the game enters Dying.
            h.Until(() => G.State == GameState.Dying, 5f);
            Assert.Equal((SparkState.Extinguished, 2, false), (G.Spark.State, alarms.Count, G.Spark.IsLit));
            Assert.Equal(0f, G.Spark.AddBurnSeconds(20f)); // an extinguished fire takes no fuel
        }

        [Fact]
        public void Job13_WarmthCoolsWarmsCriticalFreezes()
        {
            using var h = Start(onFoot: true);
            var crit = Record<WarmthCritical>();
            var freezing = Record<PlayerFreezing>();
            var died = Record<PlayerDied>();
            float w0 = G.Warmth.Value;
            h.Seconds(1f);
            // On foot, warmth falls by 100 over freezeSeconds, which is 100 / 90 ≈ 1.11 per
            // second, compared to one decimal place.
            Assert.Equal(w0 - 100f / 90f, G.Warmth.Value, 1); // act 1 freezes in 90 s
            Fast(10f);
            h.Until(() => G.Warmth.IsCritical, 10f);
            // Crossing into critical warmth must raise WarmthCritical exactly once, with Entered
            // true.
            Assert.True(crit.Count == 1 && crit[0].Entered);
            Fast(1f);
            h.Board();
            float w = G.Warmth.Value;
            h.Seconds(1f);
            // With the stove burning in the van, warmth recovers 100 / 8 = 12.5 per second,
            // compared to zero decimals.
            Assert.Equal(w + 12.5f, G.Warmth.Value, 0); // vanRecoverSeconds 8
            h.Press(Key.F3); // +10 of each fuel: a briquette keeps the fire past the freeze
            h.Press(Key.Tab);
            h.Press(Key.Digit3);
            h.Press(Key.Tab);
            h.Seconds(8f);
            Assert.False(G.Warmth.IsCritical);
            // Leaving the critical range raises the same event with Entered false, so the record
            // is one entry and then one exit.
            Assert.Equal(new[] { true, false }, crit.ConvertAll(e => e.Entered));
            // Once the player is out of the van, warmth falls again while the briquette keeps the
            // fire burning, so the death below comes from cold alone.
            h.Press(Key.E);
            Fast(10f);
            h.Until(() => G.State == GameState.Dying, 15f);
            Assert.True(G.Warmth.IsFrozenDead && G.Spark.State == SparkState.Burning);
            // Single() also requires that PlayerDied was raised exactly once.
            Assert.Equal((1, DeathCause.Frozen), (freezing.Count, died.Single().Cause));
        }

        [Fact]
        public void Job14_WeatherActsStormGustsViews()
        {
            using var h = Start();
            WeatherSystem w = G.Weather;
            // Act 1 has no weather phase, a 90 s freeze time and fog density 0.004 in the render
            // settings.
            Assert.Equal((ActId.Act1, WeatherPhase.None, 90f, 0.004f), (w.Act, w.Phase, w.Current.freezeSeconds, RenderSettings.fogDensity));
            DriveIntoAct2(h);
            // A fixed seed makes the storm, calm and gust sequence repeat from run to run, so the
            // bounded loop below can rely on seeing each one.
            w.Reseed(7);
            Fast(10f);
            h.Press(Key.Space);
            var van = O.FindAnyObjectByType<VanController>();
            bool storm = false, calm = false, grip = false;
            // The loop runs at most 1200 frames at ten times speed and stops early once it has
            // seen three things: a storm with freeze time under 55 s, a calm with freeze time over
            // 70 s, and a gust that lowers the van's grip.
            for (int i = 0; i < 1200 && !(storm && calm && grip); i++)
            {
                h.Frame();
                storm |= w.Phase == WeatherPhase.Storm && w.Current.freezeSeconds < 55f;
                calm |= w.Phase == WeatherPhase.Calm && w.Current.freezeSeconds > 70f;
                grip |= w.GustActive && van.GripMultiplier < 1f;
            }
            Assert.Equal((true, true, true), (storm, calm, grip));
            // The weather's current fog density must be the value pushed to RenderSettings, and
            // the frost overlay must have built up past 0.05.
            Assert.True(w.Current.fogDensity == RenderSettings.fogDensity && O.FindAnyObjectByType<FrostView>().Frost > 0.05f);
            Fast(1f);
            // The van must nearly stop before E, so the robot steps out into the wind.
            h.Until(() => van.Speed < 0.5f, 5f);
            h.Press(Key.E); // out into the wind
            Fast(4f);
            var robot = RobotController.Active;
            h.Until(() => w.GustActive && robot.ExternalVelocity.magnitude > 0.2f, 30f);
            // A dot product above 0.99 means the wind's push on the robot points along the gust
            // direction within about 8 degrees.
            Assert.True(Vector3.Dot(w.GustDirection, robot.ExternalVelocity.normalized) > 0.99f);
        }

        [Fact]
        public void Job15_ProgressAct2TimersHud()
        {
            using var h = Start();
            Transform hud = O.FindAnyObjectByType<Hud>().transform.Find("HudCanvas/Root");
            // The fill width of the flame bar, read from anchorMax.x, must equal the spark
            // fraction to two decimals, and the gear bar starts full.
            Assert.Equal(G.Spark.Fraction, ((RectTransform)hud.Find("Flame/Bar/Fill")).anchorMax.x, 2);
            Assert.Equal(1f, ((RectTransform)hud.Find("Gear/Bar/Fill")).anchorMax.x, 2);
            // The wind indicator stays hidden in act 1 and must be shown once the van is in act 2
            // by position.
            Assert.False(hud.Find("Wind").gameObject.activeSelf);
            float d0 = G.Progress.Distance;
            h.Hold(Key.W, 6f);
            // Six seconds of holding W must cover more than 20 m.
            Assert.True(G.Progress.Distance > d0 + 20f);
            float a1 = G.Acts.GetSeconds(ActId.Act1);
            DriveIntoAct2(h);
            Assert.True(G.Acts.GetSeconds(ActId.Act1) > a1 + 10f);
            h.Seconds(2f);
            // Two seconds after the act change, the act 2 timer must read 2 ± 0.1 s, so each act
            // times only its own play.
            Assert.InRange(G.Acts.GetSeconds(ActId.Act2), 1.9f, 2.1f);
            Assert.True(G.Progress.ActByPosition == ActId.Act2 && hud.Find("Wind").gameObject.activeSelf);
            h.Press(Key.F1);
            Assert.Contains("Act2 ", string.Join("\n", h.Screen()));
            // The gear's turn follows warmth from frame to frame, without jumps when warmth changes.
            Transform gear = hud.Find("Gear/Icon");
            foreach (float warmth in new[] { 50f, 20f, 45f })
            {
                Quaternion before = gear.localRotation;
                G.Warmth.SetValue(warmth);
                h.Frame();
                // After each warmth change the icon turns less than 1° in one frame, including on
                // the rise from 20 to 45, so it eases toward the new angle instead of snapping.
                Assert.True(Quaternion.Angle(before, gear.localRotation) < 1f);
            }
        }

        [Fact]
        public void Job16_TriggersHintSaveLogBreakdown()
        {
            using var h = Start();
            InputHost.SetKey(Key.W, true);
            // The test drives past 253 m and waits one second, after which the stove hint must be
            // on screen.
            h.Until(() => G.Progress.Distance > 253f, 40f);
            InputHost.SetKey(Key.W, false);
            h.Seconds(1f);
            Assert.Contains(h.Screen(), l => l.StartsWith("Tab — открыть печку"));
            // No save file exists before the first checkpoint, and the F2 jump writes one for
            // CP_A1_1 inside the harness data directory.
            Assert.False(SaveSystem.Exists);
            h.Press(Key.F2);
            Assert.True(SaveSystem.TryLoad(out SaveData d) && d.checkpointId == "CP_A1_1");
            Assert.StartsWith(h.DataDir, SaveSystem.FilePath);
            h.Press(Key.F2); // passes the story trigger A1_03 at 850 m
            Assert.True(G.AudioLogs.HasPlayed("A1_03"));
            var bd = O.FindAnyObjectByType<BreakdownDirector>();
            int listeners = EventBus<AudioLogFinished>.SubscriberCount;
            // F2 is pressed up to eight more times until the breakdown scene runs; by then the
            // BREAKDOWN trigger has fired and log A2_02 has played.
            for (int i = 0; i < 8 && !bd.Running; i++) h.Press(Key.F2);
            Assert.True(bd.Running && LevelTrigger.HasFired("BREAKDOWN") && G.AudioLogs.HasPlayed("A2_02"));
            // Back to the checkpoint while the scene waits for A3_01: the scene's listener goes with it.
            h.Until(() => EventBus<AudioLogFinished>.SubscriberCount > listeners, 10f);
            // The wait above for a higher subscriber count proves the scene's listener was
            // attached, so the equal count after Restore shows it was removed, not just never
            // added.
            G.Checkpoints.Restore(G.Checkpoints.Last);
            Assert.False(bd.Running);
            Assert.Equal(listeners, EventBus<AudioLogFinished>.SubscriberCount);
        }

        [Fact]
        public void Job17_LogSubtitlesVoiceDuck()
        {
            using var h = Start();
            // The opening log is allowed to finish and the mixer to settle, so the baseline music
            // and ambience levels are taken undisturbed.
            h.Until(() => !G.AudioLogs.IsBusy, 40f);
            h.Seconds(2f);
            var mixer = AudioManager.Instance.Mixer;
            mixer.GetFloat("MusicVol", out float music);
            mixer.GetFloat("AmbienceVol", out float ambience);
            var lines = Record<AudioLogLineChanged>();
            h.Press(Key.F2);
            h.Press(Key.F2); // the story trigger A1_03 on the way
            // The log can start some frames after the trigger fires, so the test waits up to 5 s
            // for it.
            h.Until(() => G.AudioLogs.Current != null, 5f);
            var log = G.AudioLogs.Current;
            Assert.Equal("A1_03", log.id);
            h.Seconds(1.5f); // past the static glitch
            Assert.Contains(log.lines[0].text, h.Screen());
            mixer.GetFloat("MusicVol", out float ducked);
            mixer.GetFloat("AmbienceVol", out float ambienceDucked);
            // While the log plays, music and ambience must each sit more than 3 below their
            // baselines, and some source on the voice bus must be playing.
            Assert.True(ducked < music - 3f && ambienceDucked < ambience - 3f);
            Assert.Contains(O.FindObjectsByType<AudioSource>(),
                a => a.isPlaying && a.outputAudioMixerGroup == AudioManager.Instance.Group(AudioBus.Voice));
            h.Until(() => lines.Count >= 2, 15f);
            h.Seconds(1.5f);
            Assert.Contains(log.lines[1].text, h.Screen());
            h.Until(() => G.AudioLogs.Current == null, 20f);
            // Line indices 0 and 1 are followed by -1 when the log ends, which marks the subtitle
            // being cleared.
            Assert.Equal(new[] { 0, 1, -1 }, lines.ConvertAll(e => e.LineIndex));
            h.Seconds(2f);
            mixer.GetFloat("MusicVol", out float back);
            // Two seconds after the log ends, the music level must be back at its baseline,
            // compared to zero decimals.
            Assert.Equal(music, back, 0);
        }

        [Fact]
        public void Job18_SaveQuitContinueRestores()
        {
            // A fresh temporary folder lets the second boot read exactly the save written by the
            // first.
            string dir = Directory.CreateTempSubdirectory("lastride-").FullName;
            SaveData d;
            using (var h = Start(dir: dir))
            {
                h.Press(Key.F3);
                h.Press(Key.F2);
                d = G.Checkpoints.Last;
                Assert.Equal("CP_A1_1", d.checkpointId);
                // Driving after the save moves the van away from the checkpoint, so the checks
                // below show that Continue restores the saved state rather than the last live one.
                h.Hold(Key.W, 3f); // the world moves on after the save
            }
            using (var h = GameHarness.Boot(dataDir: dir))
            {
                // Before Continue is clicked, the main menu shows the saved act and difficulty.
                Assert.Contains("Акт 1 · Лёгкая", h.Screen());
                Assert.True(h.Click("Продолжить"));
                h.Until(() => G.Checkpoints.LastId == "CP_A1_1", 5f);
                h.Frame(2);
                Assert.Equal((GameState.Playing, PlayerMode.InVan, 530f), (G.State, G.PlayerMode, Mathf.Round(G.Progress.Distance)));
                Assert.True((O.FindAnyObjectByType<VanController>().transform.position - d.van.position).magnitude < 1f);
                // Both inventories are serialized through JsonUtility inside a SaveData, so the
                // arrays are compared by content rather than by reference.
                Assert.Equal(JsonUtility.ToJson(new SaveData { inventory = d.inventory }), JsonUtility.ToJson(new SaveData { inventory = G.Inventory.ToArray() }));
                // On restore the fire reserve is raised to at least 90 s; a saved 40 must read
                // between 89 and 90, and a saved 120 between 119 and 120, allowing for a second of
                // burning.
                Assert.InRange(G.Spark.Reserve, Math.Max(90f, d.spark.reserve) - 1f, Math.Max(90f, d.spark.reserve));
                Assert.Equal(d.act1Seconds, G.Acts.GetSeconds(ActId.Act1), 0);
                Assert.True(G.Tutorial.State == PrologueState.SparkPlaced && LevelTrigger.HasFired("CP_A1_1") && G.AudioLogs.HasPlayed("A1_01"));
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void Job19_DeathRestoresLastCheckpoint()
        {
            using var h = Start();
            h.Press(Key.F2);
            h.Hold(Key.W, 4f);
            // Past 545 m the van is beyond CP_A1_1 at 530 m, so the restore below must move it
            // back.
            Assert.True(G.Progress.Distance > 545f);
            var states = Record<GameStateChanged>();
            Fast(10f);
            h.Until(() => G.State == GameState.Dying, 20f);
            Fast(1f);
            h.Seconds(1f);
            // A second into Dying, the frost overlay must fill more than half the screen.
            Assert.True(O.FindAnyObjectByType<FrostView>().Fill > 0.5f);
            h.Until(() => G.State == GameState.Playing, 5f);
            h.Frame(2);
            // The state changes recorded after the drive must be exactly Dying, then Restoring,
            // then Playing, with nothing in between.
            Assert.Equal(new[] { GameState.Dying, GameState.Restoring, GameState.Playing }, states.ConvertAll(e => e.Current));
            // Restore puts the van back at 530 m with the player inside and warmth refilled to
            // 100.
            Assert.Equal((530f, PlayerMode.InVan, "CP_A1_1", 100f), (Mathf.Round(G.Progress.Distance), G.PlayerMode, G.Checkpoints.LastId, G.Warmth.Value));
            Assert.True(G.Spark.State == SparkState.Burning && G.Spark.Reserve > 85f); // restoreMinBurnSeconds 90
        }

        [Fact]
        public void Job20_PauseAndItsButtons()
        {
            using var h = Start();
            h.Hold(Key.W, 3f);
            h.Press(Key.Escape);
            // Pausing sets Time.timeScale to 0.
            Assert.Equal((GameState.Paused, 0f), (G.State, Time.timeScale));
            foreach (var b in "Пауза|Продолжить|Начать с чекпоинта|Настройки|В главное меню".Split('|')) Assert.Contains(b, h.Screen());
            float r = G.Spark.Reserve, t = G.Acts.TotalSeconds;
            h.Seconds(2f);
            // With time scale 0, two seconds of frames change neither the fire reserve nor the
            // total act time.
            Assert.Equal((r, t), (G.Spark.Reserve, G.Acts.TotalSeconds));
            // While paused, both a request to enter Dying and a direct death must be refused; if
            // either returns true, the test fails.
            Assert.False(G.RequestState(GameState.Dying) || G.Death.Die());
            Assert.True(h.Click("Продолжить"));
            Assert.Equal((GameState.Playing, 1f, false), (G.State, Time.timeScale, h.Screen().Contains("Пауза")));
            h.Press(Key.Escape);
            Assert.True(h.Click("Настройки"));
            Assert.True(SettingsView.IsOpen && h.Screen().Contains("Общая громкость"));
            h.Press(Key.Escape);
            // Escape closes only the settings view, and the game stays paused.
            Assert.Equal((false, GameState.Paused), (SettingsView.IsOpen, G.State));
            Assert.True(h.Click("Начать с чекпоинта"));
            h.Until(() => G.State == GameState.Playing, 5f);
            h.Frame(2);
            // NEW_GAME: on foot at the start, the jar on its stand again
            Assert.Equal((PlayerMode.OnFoot, SparkState.Unlit, PrologueState.FindJar), (G.PlayerMode, G.Spark.State, G.Tutorial.State));
            h.Press(Key.Escape);
            Assert.True(h.Click("В главное меню"));
            // The test waits until the flow is no longer busy, so the scene check below sees the
            // finished menu load.
            h.Until(() => G.State == GameState.MainMenu && !G.Flow.Busy, 8f);
            Assert.True(SceneManager.GetActiveScene().name == "MainMenu" && h.Screen().Contains("Новая игра"));
        }
    }
}
