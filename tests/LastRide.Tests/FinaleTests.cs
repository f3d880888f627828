/*
 * Drives a booted game through GameHarness into act 3 and the beacon finale, checking state
 * through GameManager, scene objects and the text on screen. ToBreakdown turns developer mode on
 * with the keyboard, plays the prologue until the Spark burns in the stove, then presses F2 until
 * the robot is in the van and the breakdown scene has finished. Most tests start from ToBreakdown,
 * and WalkToSocket then carries the robot to the beacon socket. The rest build a fresh game to
 * check the finale's listener cleanup, a lamp held before activation and the socket's refusal.
 */
namespace LastRide.Tests
{
    /// <summary>Jobs 21, 10, 13 (lamp), 22, 23: New Game, the prologue, developer mode and F2 to the breakdown, then on foot.</summary>
    public class FinaleTests
    {
        static GameManager Gm => GameManager.Instance;

        /// <summary>Developer mode in Settings, New Game, jar and stove by E, then F2 until the breakdown scene has run.</summary>
        static GameHarness ToBreakdown()
        {
            var h = GameHarness.Boot();
            h.Click("Настройки");
            // Ten Down presses then one Right turn developer mode on; the F2 jumps below work only
            // in developer mode, as DebugToolsTests shows.
            for (int i = 0; i < 10; i++) h.Press(Key.DownArrow);
            h.Press(Key.RightArrow);
            h.Press(Key.Escape);
            h.Seconds(1f);
            h.NewGame().Prologue();
            Assert.Equal(FireSourceKind.Stove, Gm.Spark.Source);
            Assert.True(Gm.Spark.IsLit);
            // Seven F2 jumps with 2 s after each; the assert below needs the robot seated in the
            // van when they are done.
            for (int i = 0; i < 7; i++) { h.Press(Key.F2); h.Seconds(2f); }
            Assert.Equal(PlayerMode.InVan, Gm.PlayerMode);
            // The story logs F2 passed play first, then A3_01 and the scene.
            var bd = Object.FindAnyObjectByType<BreakdownDirector>();
            h.Until(() => bd.Done, 60f);
            h.Seconds(1f);
            return h;
        }

        /// <summary>F2 to the last checkpoint, then W steered by the mouse to the beacon socket, aimed at it.</summary>
        static BeaconFinale WalkToSocket(GameHarness h)
        {
            h.Press(Key.F2); h.Seconds(1f);
            h.Press(Key.F2); h.Seconds(1f);
            var finale = Object.FindAnyObjectByType<BeaconFinale>();
            Vector3 target = finale.socket.position + Vector3.up * 0.2f;
            h.WalkTo(target, 1.4f);
            h.AimAt(target);
            return finale;
        }

        [Fact]
        public void Job21_BreakdownStopsVanMovesSparkToLampAct3OnFootBoardingLocked()
        {
            using var h = ToBreakdown();
            var van = Object.FindAnyObjectByType<VanController>();
            Vector3 stopped = van.transform.position;
            Assert.True(Gm.AudioLogs.HasPlayed(BreakdownDirector.LogId));
            Assert.False(van.CanDrive);
            Assert.True(van.Speed < 0.3f);
            Assert.Equal(FireSourceKind.Lamp, Gm.Spark.Source);
            Assert.True(Gm.Spark.IsLit);
            Assert.Equal(ActId.Act3, Gm.Acts.Current);
            Assert.Equal(PlayerMode.OnFootWithLamp, Gm.PlayerMode);
            Assert.True(RobotController.Active.GetComponent<HeldLamp>().Held);

            // At the door E no longer boards: the lock holds.
            var boarding = Object.FindAnyObjectByType<VanBoarding>();
            // boardingLocked is already true after the breakdown; the teleport below puts the
            // robot right at the door, so the refusal that follows comes from the lock and not
            // from distance.
            Assert.True(boarding.boardingLocked);
            Transform door = van.GetComponentsInChildren<Transform>().First(t => t.name == "DoorPoint");
            RobotController.Active.Teleport(door.position, 0f);
            h.Seconds(0.5f);
            Assert.True(boarding.RobotNearDoor);
            // Near the door the board prompt is not shown, and pressing E still leaves the robot
            // standing in lamp mode.
            Assert.DoesNotContain("[E] Сесть", h.Screen());
            h.Press(Key.E);
            h.Seconds(1f);
            Assert.Equal(PlayerMode.OnFootWithLamp, Gm.PlayerMode);
            Assert.False(RobotController.Active.Seated);

            // The dead van stands where it stopped.
            h.Seconds(60f);
            Assert.True(Vector3.Distance(stopped, van.transform.position) < 10f);
        }

        [Fact]
        public void Job10_LampPanelTakesFuelAndRefusesAnEmptySlot()
        {
            using var h = ToBreakdown();
            var panel = Object.FindAnyObjectByType<LampPanel>();
            FuelType[] fuels = Gm.Config.fuelTypes;
            h.Press(Key.R);
            h.Seconds(0.5f);
            Assert.True(panel.IsOpen);
            Assert.Contains("Запас лампы", h.Screen());
            // fuels[0] must be in stock and fuels[1] empty for the refusal below.
            int kindling = Gm.Inventory.Count(fuels[0]);
            Assert.True(kindling > 0);
            Assert.Equal(0, Gm.Inventory.Count(fuels[1]));
            float reserve = Gm.Spark.Reserve;
            h.Press(Key.Digit1);
            Assert.Equal(kindling - 1, Gm.Inventory.Count(fuels[0]));
            // The reserve must rise by over half of one kindling's burnSeconds, e.g. more than 10
            // for a 20-second burn.
            Assert.True(Gm.Spark.Reserve > reserve + fuels[0].burnSeconds * 0.5f);
            reserve = Gm.Spark.Reserve;
            h.Press(Key.Digit2); // no planks: refused
            // Compared with <= because the lamp may keep burning down while nothing is added.
            Assert.True(Gm.Spark.Reserve <= reserve);
            Assert.Equal(kindling - 1, Gm.Inventory.Count(fuels[0]));
            Assert.Equal(0, Gm.Inventory.Count(fuels[1]));
            Assert.Equal(FireSourceKind.Lamp, Gm.Spark.Source);
            h.Press(Key.R);
            h.Seconds(0.5f);
            Assert.False(panel.IsOpen);
            Assert.DoesNotContain("Запас лампы", h.Screen());
        }

        [Fact]
        public void Job13_StandingByTheBurningLampWarms()
        {
            using var h = ToBreakdown();
            // While W is held the robot walks and warmth drains, so the value ends below 97 with a
            // negative last rate.
            h.Hold(Key.W, 8f);
            float walked = Gm.Warmth.Value;
            Assert.True(walked < 97f);
            Assert.True(Gm.Warmth.LastRate < 0f);
            h.Seconds(4f);
            var cfg = Gm.Balance.warmth;
            // Standing still, warmth must rise at max / lampWarmSeconds per second to three
            // decimals, e.g. 100 / 50 = 2 per second.
            Assert.Equal(cfg.max / cfg.lampWarmSeconds, Gm.Warmth.LastRate, 3);
            Assert.True(Gm.Warmth.Value > walked + 5f);
        }

        [Fact]
        public void Job22_FinaleAtTheSocketLiftsCageLightsRowsAndPlaysFinalLog()
        {
            using var h = ToBreakdown();
            var lights = Object.FindAnyObjectByType<BeaconLights>();
            var finale = WalkToSocket(h);
            // The Interactor's target must be the socket, so the E press below goes to it.
            Assert.IsType<BeaconSocket>(RobotController.Active.GetComponent<Interactor>().Target);
            Assert.Contains("[E] Вставить Искру", h.Screen());
            Vector3 bottom = finale.cage.position;
            h.Press(Key.E);
            Assert.True(finale.Started);
            h.Seconds(4f);
            Assert.True(finale.Delivered);
            Assert.True(finale.cageLamp.activeSelf);
            int lastLit = 0;
            // Up to 80 steps of 0.25 s give the lift at most 20 s to arrive, with lit rows checked
            // after each step.
            for (int i = 0; i < 20 * 4 && !finale.Arrived; i++)
            {
                h.Seconds(0.25f);
                int lit = lights.RowsLit;
                Assert.True(lit >= lastLit); // rows come on one by one, never going dark again
                lastLit = lit;
            }
            Assert.True(finale.Arrived);
            Assert.Equal(finale.liftTop.position, finale.cage.position);
            Assert.True(finale.cage.position.y > bottom.y + 20f);
            h.Seconds(1f);
            Assert.Equal(lights.rows.Length, lights.RowsLit);
            h.Seconds(2f);
            Assert.Equal(BeaconFinale.FinalLogId, Gm.AudioLogs.Current?.id);
            h.Until(() => finale.Completed, 90f);
            Assert.True(Gm.Credits.Running);
        }

        [Fact]
        public void Job23_CreditsShowLinesGrowFlowerSkipAndReturnToMenuWithoutSave()
        {
            using var h = ToBreakdown();
            var finale = WalkToSocket(h);
            h.Press(Key.E);
            h.Until(() => Gm.State == GameState.Credits, 120f);
            // A save exists when the credits begin and must be gone once the menu is back, with no
            // Continue offered.
            Assert.True(SaveSystem.Exists);
            var flower = Object.FindAnyObjectByType<FlowerGrowth>();
            string[] lines = Gm.Balance.finale.creditsLines;
            h.Seconds(1f);
            h.Press(Key.Escape); // before skipAfterSeconds: ignored
            Assert.True(Gm.Credits.Running);
            Assert.DoesNotContain("Esc — пропустить", h.Screen());
            // At 3.5 s into the credits the first line shows, the second does not yet, and the
            // skip hint has appeared.
            h.Seconds(2.5f); // line 0 in the middle of its slot
            Assert.Contains(lines[0], h.Screen());
            Assert.DoesNotContain(lines[1], h.Screen());
            Assert.Contains("Esc — пропустить", h.Screen());
            float grown = flower.Growth01;
            Assert.True(grown > 0.05f);
            h.Seconds(5f);
            Assert.Contains(lines[1], h.Screen());
            Assert.DoesNotContain(lines[0], h.Screen());
            Assert.True(flower.Growth01 > grown);
            h.Press(Key.Escape);
            // After the accepted Escape, waits up to 10 s for the main menu, then 2 s more.
            for (int i = 0; i < 10 && Gm.State != GameState.MainMenu; i++) h.Seconds(1f);
            h.Seconds(2f);
            Assert.Equal(GameState.MainMenu, Gm.State);
            Assert.False(SaveSystem.Exists);
            Assert.Contains("Новая игра", h.Screen());
            Assert.DoesNotContain("Продолжить", h.Screen());
        }

        [Fact]
        public void Job22_RobotStandsAfterALiftItBacksUpThroughoutAndTheFinaleLeavesNoListener()
        {
            using var h = GameHarness.Boot().NewGame();
            var cfg = Gm.Balance.finale;
            // Shortened timings, 0.1 s for the waits and 1 s for the lift and retreat, let the
            // lift arrive within the 5 s limit below.
            cfg.lookSeconds = cfg.lowerSeconds = cfg.preLiftSeconds = cfg.finalLogDelaySeconds = 0.1f;
            cfg.liftSeconds = cfg.retreatSeconds = 1f;
            var finale = Object.FindAnyObjectByType<BeaconFinale>();
            int listeners = EventBus<AudioLogFinished>.SubscriberCount;
            Assert.True(finale.Begin());
            h.Until(() => finale.Arrived, 5f);
            // After arriving the robot stands, with no movement override left.
            Assert.Equal(Vector2.zero, RobotController.Active.MoveOverride);
            // Gone while the final log plays (the scene is left): the finale's listener goes too.
            h.Until(() => EventBus<AudioLogFinished>.SubscriberCount > listeners, 2f);
            Object.Destroy(finale.gameObject);
            // One frame lets the destroy take effect before the count is checked.
            h.Frame();
            Assert.Equal(listeners, EventBus<AudioLogFinished>.SubscriberCount);
        }

        [Fact]
        public void Job10_LampHeldBeforeItWakesStaysInHand()
        {
            using var h = GameHarness.Boot(skipIntro: false);
            var robot = new GameObject("Robot");
            robot.SetActive(false);
            var lamp = new GameObject("Lamp");
            lamp.transform.SetParent(robot.transform);
            var held = robot.AddComponent<HeldLamp>();
            held.lamp = lamp.transform;
            // The robot is still inactive when SetHeld runs, so this checks that a hold set before
            // activation survives the robot becoming active.
            held.SetHeld(true, 1f);
            robot.SetActive(true);
            h.Frame();
            Assert.True(held.Held && lamp.activeSelf);
        }

        [Fact]
        public void Job22_SocketRefusesWhileTheSparkIsNotInTheLamp()
        {
            using var h = GameHarness.Boot().NewGame();
            var socket = Object.FindAnyObjectByType<BeaconSocket>();
            Assert.False(socket.CanInteract); // on foot, the Spark not yet taken
            // Interact is called directly even though CanInteract is false, and the finale must
            // still not start.
            socket.Interact(null);
            Assert.False(Object.FindAnyObjectByType<BeaconFinale>().Started);
        }
    }
}
