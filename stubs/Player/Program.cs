// Host for the stand-in for Unity (not the engine): boots the game on the engine stand-in and plays an input script.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace LastRide.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string scene = "MainMenu", script = null, wav = null, data = null;
            float seconds = 0f;
            for (int i = 0; i < args.Length; i++)
            {
                string next = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--scene": scene = next; i++; break;
                    case "--script": script = next; i++; break;
                    case "--seconds": seconds = Num(next); i++; break;
                    case "--wav": wav = next; i++; break;
                    case "--data": data = next; i++; break;
                }
            }

            EngineHost.Boot(typeof(LastRide.Core.GameManager).Assembly, scene, data);
            if (wav != null) AudioEngine.OpenWav(wav);
            try
            {
                if (script != null)
                {
                    foreach (string raw in File.ReadAllLines(script))
                    {
                        if (EngineHost.QuitRequested) break;
                        int hash = raw.IndexOf('#');
                        string line = (hash >= 0 ? raw.Substring(0, hash) : raw).Trim();
                        try
                        {
                            if (line.Length > 0) Command(line);
                        }
                        catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
                        {
                            Console.Error.WriteLine("script> bad line: " + line);
                        }
                    }
                }
                Wait(seconds);
                // The game's perf run (-lr-perf) ends the program itself, as a player runs until Quit.
                while (Array.IndexOf(args, "-lr-perf") >= 0 && !EngineHost.QuitRequested) EngineHost.Frame();
            }
            finally
            {
                if (wav != null) AudioEngine.CloseWav();
                EngineHost.Shutdown();
            }
            return 0;
        }

        static void Command(string line)
        {
            string[] p = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            string rest = line.Substring(p[0].Length).Trim();
            switch (p[0])
            {
                case "wait": Wait(Num(p[1])); break;
                case "press": Set(p[1], true); Frame(); Set(p[1], false); Frame(); break;
                case "down": Set(p[1], true); Frame(); break;
                case "up": Set(p[1], false); Frame(); break;
                case "hold": Set(p[1], true); Wait(Num(p[2])); Set(p[1], false); Frame(); break;
                case "scroll": InputHost.Scroll(Num(p[1])); Frame(); break;
                case "mouse":
                    var d = new Vector2(Num(p[1]), Num(p[2]));
                    if (p.Length > 3)
                    {
                        InputHost.SetMouseDeltaPerFrame(d);
                        Wait(Num(p[3]));
                        InputHost.SetMouseDeltaPerFrame(Vector2.zero);
                    }
                    else InputHost.AddMouseDelta(d);
                    Frame();
                    break;
                case "click":
                    if (!ScreenReader.Click(rest)) Console.WriteLine("click> not found: " + rest);
                    Frame();
                    break;
                case "screen":
                    foreach (string s in ScreenReader.Lines()) Console.WriteLine("screen> " + s.Replace("\n", "\nscreen> "));
                    break;
                default: Console.Error.WriteLine("script> unknown command: " + line); break;
            }
        }

        /// <summary>KEY is a Key name; LeftButton, RightButton and MiddleButton are the mouse buttons.</summary>
        static void Set(string key, bool down)
        {
            int button = Array.IndexOf(new[] { "leftbutton", "rightbutton", "middlebutton" }, key.ToLowerInvariant());
            if (button >= 0) InputHost.SetMouseButton(button, down);
            else InputHost.SetKey(Enum.Parse<Key>(key, true), down);
        }

        static void Frame()
        {
            if (!EngineHost.QuitRequested) EngineHost.Frame();
        }

        static void Wait(float seconds)
        {
            for (int n = Mathf.RoundToInt(seconds * 60f); n > 0 && !EngineHost.QuitRequested; n--) EngineHost.Frame();
        }

        static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    }
}
