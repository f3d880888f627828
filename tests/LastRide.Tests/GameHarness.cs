using System;
using System.Collections.Generic;
using System.IO;
using LastRide.Core;
using LastRide.UI;
using UnityEngine;
using UnityEngine.InputSystem;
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

        public List<string> Screen() => ScreenReader.Lines();

        public string ScreenText() => string.Join("\n", Screen());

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
