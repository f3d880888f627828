global using System;
global using System.Collections.Generic;
global using System.Linq;
global using LastRide.Core;
global using LastRide.Fire;
global using LastRide.Narrative;
global using LastRide.Player;
global using LastRide.Save;
global using LastRide.UI;
global using LastRide.Vehicle;
global using UnityEngine;
global using UnityEngine.InputSystem;
global using Xunit;
global using Object = UnityEngine.Object;
using System.IO;
using UnityEngine.UI;

namespace LastRide.Tests
{
    /// <summary>Boots the game on the engine stand-in in-process, as the Player does, and drives it.</summary>
    public sealed class GameHarness : IDisposable
    {
        public string DataDir { get; }
        readonly bool _ownsDir;

        GameHarness(string dataDir, bool ownsDir)
        {
            DataDir = dataDir;
            _ownsDir = ownsDir;
        }

        /// <summary>A fresh temp data dir unless one is given (to boot again over the same save).</summary>
        public static GameHarness Boot(string scene = "MainMenu", bool skipIntro = true, string dataDir = null)
        {
            bool owns = dataDir == null;
            dataDir ??= Path.Combine(Path.GetTempPath(), "lastride-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataDir);
            EngineHost.Boot(typeof(GameManager).Assembly, scene, dataDir);
            var h = new GameHarness(dataDir, owns);
            if (skipIntro && scene == "MainMenu") h.SkipIntro();
            return h;
        }

        /// <summary>Waits for the intro to start, presses Esc until it is gone, then lets the menu fade in.</summary>
        void SkipIntro()
        {
            for (int i = 0; i < 600 && !IntroSplash.Played; i++) Frame();
            for (int i = 0; i < 1800 && IntroCanvas() != null; i++)
            {
                if (i % 20 == 19) Press(Key.Escape);
                else Frame();
            }
            Seconds(2f);
        }

        static Transform IntroCanvas() =>
            GameManager.Instance != null ? GameManager.Instance.transform.Find("IntroCanvas") : null;

        public void Frame(int n = 1)
        {
            for (int i = 0; i < n; i++) EngineHost.Frame();
        }

        public void Seconds(float s) => Frame(Mathf.RoundToInt(s * 60f));

        public void Press(Key k)
        {
            InputHost.SetKey(k, true);
            Frame();
            InputHost.SetKey(k, false);
            Frame();
        }

        public void Hold(Key k, float s)
        {
            InputHost.SetKey(k, true);
            Seconds(s);
            InputHost.SetKey(k, false);
            Frame();
        }

        /// <summary>Pointer click on the element labelled text; false when nothing matches.</summary>
        public bool Click(string text)
        {
            bool hit = ScreenReader.Click(text);
            Frame();
            return hit;
        }

        public void Until(Func<bool> done, float s)
        {
            for (int i = 0; i < s * 60 && !done(); i++) Frame();
            Assert.True(done());
        }

        // Game steps as a player makes them: clicks, keys and the mouse.
        static GameManager Gm => GameManager.Instance;
        static RobotController Robot => RobotController.Active;
        static Transform Van => Object.FindAnyObjectByType<VanController>().transform;
        static float Sens => Gm.Balance.movement.mouseSensitivity * GameSettings.MouseSensitivity;

        /// <summary>New Game from the main menu at the difficulty, then 3 s into the Game scene.</summary>
        public GameHarness NewGame(string difficulty = "Обычная")
        {
            Assert.True(Click("Новая игра"));
            Assert.True(Click(difficulty));
            Seconds(3f);
            return this;
        }

        /// <summary>Turns with the mouse toward p and walks (W) while facing it, until within near.</summary>
        public void WalkTo(Vector3 p, float near = 0.4f)
        {
            for (int i = 0; i < 9000; i++) // up to 150 s
            {
                Vector3 d = p - Robot.transform.position;
                if (new Vector2(d.x, d.z).magnitude < near) break;
                float err = Mathf.DeltaAngle(Robot.Yaw, Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg);
                InputHost.AddMouseDelta(new Vector2(err * 0.5f / Sens, 0f));
                InputHost.SetKey(Key.W, Mathf.Abs(err) < 20f);
                Frame();
            }
            InputHost.SetKey(Key.W, false);
            Seconds(0.3f);
        }

        public void AimAt(Vector3 p)
        {
            for (int i = 0; i < 90; i++)
            {
                Vector3 e = Quaternion.LookRotation(p - Robot.cameraPivot.position).eulerAngles;
                InputHost.AddMouseDelta(new Vector2(Mathf.DeltaAngle(Robot.Yaw, e.y), Mathf.DeltaAngle(e.x, Robot.Pitch)) * 0.5f / Sens);
                Frame();
            }
        }

        /// <summary>The jar the robot faces in the garage (E), out of the door to the stove at the van's back (E).</summary>
        public GameHarness Prologue(bool take = true)
        {
            if (take) Press(Key.E);
            Transform garage = Object.FindAnyObjectByType<PrologueStart>().transform.parent.Find("Garage");
            WalkTo(garage.TransformPoint(new Vector3(0f, 0f, 6f)));
            WalkTo(Van.TransformPoint(new Vector3(0f, 0f, -3.6f)));
            AimAt(Van.Find("StoveSocket").position);
            if (take) Press(Key.E);
            return this;
        }

        /// <summary>Round the van's left side to the door by the cab; E to sit.</summary>
        public void Board(bool sit = true)
        {
            WalkTo(Van.TransformPoint(new Vector3(-1.9f, 0f, -3.4f)));
            WalkTo(Van.TransformPoint(new Vector3(-1.8f, 0f, 1.1f)));
            if (!sit) return;
            Press(Key.E);
            Seconds(2f);
            Assert.Equal(PlayerMode.InVan, Gm.PlayerMode);
        }

        public List<string> Screen() => ScreenReader.Lines();

        public void Dispose()
        {
            EngineHost.Shutdown();
            if (_ownsDir)
            {
                try { Directory.Delete(DataDir, true); } catch (IOException) { }
            }
        }
    }
}
