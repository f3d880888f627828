/*
 * Plays a new game through GameHarness with simulated keys and mouse, reading state straight from
 * GameManager, the active robot and the van. The tests cover the prologue of carrying the jar to
 * the stove, walking on different surfaces, jamming in the cold and the road distance limit. They
 * also cover boarding and leaving the van, driving with steering, braking and the orbit camera,
 * the stove panel, and fuel pickups thinned by difficulty. RoadAt and the van's ResetTo place
 * things at distances along the road path. The tests rely on snow near 300, ice near 725 and deep
 * snow near 1155–1180.
 */
using LastRide.Level;

namespace LastRide.Tests
{
    /// <summary>Jobs 5-9, 11: a new game from the main menu, then a player's keys and mouse.</summary>
    public class PlayTests
    {
        static GameManager Gm => GameManager.Instance;
        static RobotController Robot => RobotController.Active;
        static VanController Van => Object.FindAnyObjectByType<VanController>();
        static FuelType Fuel(string id) => Gm.Config.GetFuel(id);
        /// <summary>
        /// Matches substrings, so a prompt counts as shown even when it is part of a longer line.
        /// </summary>
        static bool Shows(GameHarness h, string text) => h.Screen().Any(l => l.Contains(text));

        /// <summary>
        /// Holds a constant mouse delta on every frame for the given time. At 60 frames a second,
        /// 0.5 s of dx 40 adds up to 30 frames of turning.
        /// </summary>
        static void Look(GameHarness h, float dx, float seconds)
        {
            InputHost.SetMouseDeltaPerFrame(new Vector2(dx, 0f));
            h.Seconds(seconds);
            InputHost.SetMouseDeltaPerFrame(Vector2.zero);
        }

        /// <summary>
        /// A point d along the road, moved sideways along the road's right vector. It is lifted 0.5
        /// up so a teleport lands above the surface.
        /// </summary>
        static Vector3 RoadAt(float d, float side = 0f)
        {
            RoadSample s = Gm.Progress.Path.Evaluate(d);
            return s.position + s.right * side + Vector3.up * 0.5f;
        }

        [Fact]
        public void NewGame_Prologue_JarToStove()
        {
            using var h = GameHarness.Boot();
            h.Click("Новая игра");
            h.Click("Обычная");
            float darkest = 0f;
            // Over 180 frames (3 s), the fade must pass 0.9 alpha on the way into the scene and be
            // almost clear by the end.
            for (int i = 0; i < 180; i++) { h.Frame(); darkest = Mathf.Max(darkest, Gm.Fader.Alpha); }
            Assert.True(darkest > 0.9f);
            Assert.True(Gm.Fader.Alpha < 0.05f);
            Assert.Equal("Game", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.True(Shows(h, "[E] Взять лампу с Искрой"));
            Assert.True(Shows(h, "WASD"));
            // At the start the robot faces the jar, so E takes it straight away.
            h.Press(Key.E);
            Assert.Equal(PrologueState.JarTaken, Gm.Tutorial.State);
            Assert.True(Shows(h, "Отнесите Искру к фургону"));
            // Walks to the stove without pressing E, so the stove prompt can be checked before
            // placing.
            h.Prologue(false);
            Assert.True(Shows(h, "[E] Поставить Искру в печку"));
            h.Press(Key.E);
            Assert.Equal(PrologueState.SparkPlaced, Gm.Tutorial.State);
            // Placing the spark grants the configured starting kindling and plays the first audio
            // log.
            Assert.Equal(Gm.Balance.tutorial.startKindling, Gm.Inventory.Count(Fuel("kindling")));
            Assert.True(Gm.AudioLogs.HasPlayed("A1_01"));
            h.Seconds(Gm.Balance.tutorial.sitHintDelaySeconds + 0.5f);
            Assert.True(Shows(h, "Подойдите к двери фургона и нажмите [E]"));
        }

        [Fact]
        public void NothingInReach_E_DoesNothing()
        {
            using var h = GameHarness.Boot().NewGame();
            // Turning away for half a second leaves nothing in reach. No [E] prompt shows, and E
            // changes neither the tutorial, the mode nor the inventory.
            Look(h, 40f, 0.5f);
            h.Frame();
            Assert.False(Shows(h, "[E]"));
            h.Press(Key.E);
            Assert.Equal(PrologueState.FindJar, Gm.Tutorial.State);
            Assert.Equal(PlayerMode.OnFoot, Gm.PlayerMode);
            Assert.Equal(0, Gm.Inventory.Total);
        }

        [Fact]
        public void Walking_MovesLooksSurfacesJamAndLimit()
        {
            using var h = GameHarness.Boot().NewGame();
            // Collects the surface of every step event. The handler is unsubscribed in the finally
            // so it does not stay on the bus after the test.
            var steps = new HashSet<SurfaceType>();
            void OnStep(RobotStep e) => steps.Add(e.Surface);
            EventBus<RobotStep>.Subscribe(OnStep);
            try
            {
                float yaw = Robot.Yaw;
                Look(h, 30f, 0.5f);
                Assert.True(Mathf.DeltaAngle(yaw, Robot.Yaw) > 10f);
                Vector3 p = Robot.transform.position;
                // Holding S for a second must move the robot more than 1.5 m, on snow.
                h.Hold(Key.S, 1f);
                Assert.True((Robot.transform.position - p).magnitude > 1.5f);
                Assert.Contains(SurfaceType.Snow, steps);

                // Ice: slow to start; deep snow: slower walk.
                float Walk(float d, float seconds)
                {
                    // Teleports the robot facing along the road's flat tangent and lets it settle
                    // for 0.3 s. It then holds W for the given time and samples the speed before
                    // releasing. The final second lets the robot stop before the next run.
                    Robot.Teleport(RoadAt(d), Quaternion.LookRotation(Gm.Progress.Path.Evaluate(d).flatTangent).eulerAngles.y);
                    h.Seconds(0.3f);
                    InputHost.SetKey(Key.W, true);
                    h.Seconds(seconds);
                    float v = Robot.Speed;
                    InputHost.SetKey(Key.W, false);
                    h.Seconds(1f);
                    return v;
                }
                // Snow and ice are sampled after only 0.15 s to catch acceleration, and ice must
                // reach under 60% of snow. Deep snow gets a full second, and even then must stay
                // under 70% of WalkSpeed.
                float snow = Walk(300f, 0.15f), ice = Walk(725f, 0.15f), deep = Walk(1180f, 1f);
                Assert.Contains(SurfaceType.Ice, steps);
                Assert.Contains(SurfaceType.DeepSnow, steps);
                Assert.True(ice < snow * 0.6f, $"ice {ice} snow {snow}");
                Assert.True(deep < Robot.WalkSpeed * 0.7f, $"deep {deep}");

                // Cold: the mechanism jams.
                int jams = Robot.JamCount;
                // Warmth is set to a third of the jam threshold, well inside the cold range.
                Gm.Warmth.SetValue(Gm.Balance.warmth.jamThreshold / 3f);
                // The first countdown may have been rolled while warm (up to 4 s x 1.3).
                h.Hold(Key.W, 6f);
                Assert.True(Robot.JamCount > jams);
                // Warmth goes back to 100 so the robot does not jam in the steps that follow.
                Gm.Warmth.SetValue(100f);

                // Stray past the road limit: back to the last safe place.
                h.Seconds(1f);
                // Places the robot 15 beyond the allowed distance to the side of the road at 1180.
                // Within three frames it must be back inside the limit.
                Robot.Teleport(RoadAt(1180f, Gm.Balance.movement.maxRobotDistanceFromRoad + 15f), 0f);
                h.Frame(3);
                Assert.True(Gm.Progress.AxisDistance < Gm.Balance.movement.maxRobotDistanceFromRoad);
            }
            finally { EventBus<RobotStep>.Unsubscribe(OnStep); }
        }

        [Fact]
        public void Boarding_SeatAndExit_NotWhileMoving()
        {
            using var h = GameHarness.Boot().NewGame();
            h.Prologue();
            // Stops at the cab door without pressing E, so the "[E] Сесть" prompt can be checked
            // first.
            h.Board(false);
            Assert.True(Shows(h, "[E] Сесть"));
            h.Press(Key.E);
            h.Seconds(2f);
            Assert.Equal(PlayerMode.InVan, Gm.PlayerMode);
            var robot = Object.FindAnyObjectByType<RobotController>();
            Assert.True(robot.Seated);
            Assert.True(Shows(h, "[E] Выйти"));

            // Three seconds of W gets the van moving, so E is refused and a stop message is shown.
            h.Hold(Key.W, 3f);
            h.Press(Key.E);
            Assert.Equal(PlayerMode.InVan, Gm.PlayerMode);
            Assert.True(Shows(h, "Остановите фургон, чтобы выйти"));

            // Brakes with Space until the speed is under 0.3, for at most 600 frames (10 s).
            for (int i = 0; i < 600 && Van.Speed > 0.3f; i++) { InputHost.SetKey(Key.Space, true); h.Frame(); }
            InputHost.SetKey(Key.Space, false);
            h.Press(Key.E);
            Assert.Equal(PlayerMode.OnFoot, Gm.PlayerMode);
            Assert.False(robot.Seated);
            Vector3 exit = Van.transform.Find("ExitPoint").position;
            // Getting out puts the robot within 0.6 of the van's ExitPoint.
            Assert.True(Vector3.Distance(robot.transform.position, exit) < 0.6f);

            // Seated again, then a restore on foot with no robot pose saved: the robot walks from the seat.
            h.Board();
            Assert.True(robot.Seated);
            // The checkpoint is captured while seated, then edited into an on-foot state with no
            // robot pose before it is restored.
            SaveData d = Gm.Checkpoints.Capture("ON_FOOT");
            d.playerMode = PlayerMode.OnFoot;
            d.hasRobot = false;
            Gm.Checkpoints.Restore(d);
            // After the restore the robot is still at the seat, and walking must carry it more
            // than 0.3 away and out of it.
            Vector3 seat = robot.transform.position;
            h.Hold(Key.W, 1.5f);
            Assert.False(robot.Seated);
            Assert.True(Vector3.Distance(seat, robot.transform.position) > 0.3f);
        }

        [Fact]
        public void Driving_RoadSuspensionSurfacesCamera()
        {
            using var h = GameHarness.Boot().NewGame();
            h.Prologue();
            h.Board();
            var van = Van;
            var cam = VanCamera.Active;
            float d0 = Gm.Progress.Distance;
            // Four seconds of W must cover more than 20 along the road. The van must also be on
            // all four wheels with some suspension compression.
            h.Hold(Key.W, 4f);
            Assert.True(Gm.Progress.Distance - d0 > 20f);
            Assert.Equal(4, van.GroundedWheels);
            Assert.True(van.SuspensionCompression01 > 0f);

            float heading = van.transform.eulerAngles.y;
            // Holding D for 0.8 s must turn the wheels over 5° and, after release, the heading
            // over 3°.
            InputHost.SetKey(Key.D, true);
            h.Seconds(0.8f);
            Assert.True(van.SteerAngle > 5f);
            InputHost.SetKey(Key.D, false);
            h.Frame();
            Assert.True(Mathf.DeltaAngle(heading, van.transform.eulerAngles.y) > 3f);
            float v = van.Speed;
            // One second of Space must cut the speed by more than 2.
            h.Hold(Key.Space, 1f);
            Assert.True(van.Speed < v - 2f);

            // Orbit: the look drags while the left button is held.
            Look(h, 30f, 0.3f);
            // Mouse movement without the left button leaves the orbit yaw at 0.
            Assert.Equal(0f, cam.OrbitYaw);
            InputHost.SetMouseButton(0, true);
            Look(h, 30f, 0.3f);
            InputHost.SetMouseButton(0, false);
            Assert.True(cam.OrbitYaw > 5f);
            h.Hold(Key.S, 3f);
            float Far() => (cam.transform.position - van.transform.position).magnitude;
            float far = Far();
            // Four scroll steps and a second of settling must bring the camera more than 0.5
            // closer to the van.
            for (int i = 0; i < 4; i++) { InputHost.Scroll(1f); h.Frame(); }
            h.Seconds(1f);
            Assert.True(Far() < far - 0.5f);

            // Ice and deep snow under the wheels.
            Vector3 Place(float d)
            {
                RoadSample s = Gm.Progress.Path.Evaluate(d);
                // Resets the van 0.6 above the road point, facing along the road, and gives it 0.5
                // s to land.
                van.ResetTo(s.position + Vector3.up * 0.6f, Quaternion.LookRotation(s.flatTangent));
                h.Seconds(0.5f);
                return van.transform.position;
            }
            Place(725f);
            Assert.True(van.IceFraction > 0.9f);
            float Pull(float d)
            {
                Vector3 p = Place(d);
                h.Hold(Key.W, 2.5f);
                return (van.transform.position - p).magnitude;
            }
            // Both runs last 2.5 s from a standstill. The deep-snow run must cover under 90% of
            // the snow run, and the van is still on deep snow when the fraction is read.
            float snowRun = Pull(300f), deepRun = Pull(1155f);
            Assert.True(van.DeepSnowFraction > 0.9f);
            Assert.True(deepRun < snowRun * 0.9f, $"deep {deepRun} snow {snowRun}");
        }

        [Fact]
        public void StovePanel_ThrowsFuel_RefusesEmptySlot()
        {
            using var h = GameHarness.Boot().NewGame();
            h.Prologue();
            h.Board();
            var panel = Object.FindAnyObjectByType<StovePanel>();
            h.Press(Key.Tab);
            h.Seconds(0.5f);
            Assert.True(panel.IsOpen);
            Assert.True(Shows(h, "Запас огня"));
            float r = Gm.Spark.Reserve;
            int k = Gm.Inventory.Count(Fuel("kindling"));
            // Key 1 throws one kindling. The reserve must rise by more than half a kindling's
            // burnSeconds, and exactly one kindling leaves the inventory.
            h.Press(Key.Digit1);
            Assert.True(Gm.Spark.Reserve > r + Fuel("kindling").burnSeconds * 0.5f);
            Assert.Equal(k - 1, Gm.Inventory.Count(Fuel("kindling")));
            Assert.True(Gm.AudioLogs.HasPlayed("A1_02"));

            // Planks: none in the inventory, the throw is refused.
            r = Gm.Spark.Reserve;
            // Key 2 is the slot for fuelTypes[1], of which none is held. The reserve does not
            // rise.
            h.Press(Key.Digit2);
            Assert.True(Gm.Spark.Reserve <= r);
            Assert.Equal(0, Gm.Inventory.Count(Gm.Config.fuelTypes[1]));
        }

        [Fact]
        public void FuelPickups_AimTakeRemember_DifficultyThins()
        {
            // Counts the pickups left active after difficulty thinning.
            int Left() => Object.FindObjectsByType<FuelPickup>().Count(p => !p.Suppressed);
            int easy, hard;
            // The easy game is booted, counted and disposed before the harsh one boots.
            using (GameHarness.Boot().NewGame("Лёгкая")) easy = Left();
            using var h = GameHarness.Boot().NewGame("Суровая");
            hard = Left();
            Assert.True(hard < easy, $"hard {hard} easy {easy}");

            // Takes the pickup with the lowest pickupId, so every run picks the same target.
            FuelPickup target = Object.FindObjectsByType<FuelPickup>()
                .Where(p => !p.Suppressed).OrderBy(p => p.pickupId).First();
            Vector3 at = target.transform.position;
            // Horizontal direction from the pickup toward the road axis. The robot is set 1.6
            // along it and 0.3 up, then aims with the mouse.
            Vector3 toRoad = Vector3.ProjectOnPlane(Gm.Progress.Path.Project(at).axisPoint - at, Vector3.up).normalized;
            // The walk there is a Player run; here the robot is put beside the pickup and aims with the mouse.
            Robot.Teleport(at + toRoad * 1.6f + Vector3.up * 0.3f, 0f);
            h.Seconds(0.5f);
            h.AimAt(target.transform.position);
            Assert.True(Shows(h, "[E] Подобрать"));
            int before = Gm.Inventory.Count(target.fuel);
            h.Press(Key.E);
            h.Seconds(1f);
            Assert.Equal(before + 1, Gm.Inventory.Count(target.fuel));
            // A taken pickup is deactivated, and its id is recorded in PickupRegistry.
            Assert.False(target.gameObject.activeSelf);
            Assert.Contains(target.pickupId, PickupRegistry.CollectedIds);
        }
    }
}
