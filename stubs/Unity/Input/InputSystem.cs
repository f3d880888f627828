// Stand-in for the Input System package's InputSystem and InputSettings (not the package): written from the game's calls and its documented behaviour.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem
{
    public class InputSettings
    {
        public enum BackgroundBehavior { ResetAndDisableNonBackgroundActions, ResetAndDisableAllDevices, IgnoreFocus }
        /// <summary>
        /// This value is only stored and nothing in this stub reads it; Unity uses it to decide
        /// what happens to devices and actions when focus is lost.
        /// </summary>
        public BackgroundBehavior backgroundBehavior { get; set; }
    }

    public static class InputSystem
    {
        static InputActionAsset _actions;
        static bool _loaded;
        static readonly List<(InputDevice device, MouseState state)> _queue = new List<(InputDevice, MouseState)>();
        internal static readonly List<InputAction> s_Enabled = new List<InputAction>();
        internal static int s_Frame;

        public static InputSettings settings { get; private set; } = new InputSettings();

        // The project-wide actions, read from InputSystem_Actions.inputactions beside the program on first use.
        public static InputActionAsset actions
        {
            get
            {
                if (!_loaded)
                {
                    _loaded = true;
                    string path = Path.Combine(EngineHost.ContentRoot, "InputSystem_Actions.inputactions");
                    _actions = File.Exists(path) ? InputActionAsset.FromJson(File.ReadAllText(path)) : null;
                }
                return _actions;
            }
        }

        public static void QueueStateEvent(InputDevice device, MouseState state) => _queue.Add((device, state));

        internal static void EngineBeginFrame()
        {
            s_Frame++;
            Mouse m = Mouse.current;
            foreach (var (device, s) in _queue)
            {
                // Events for any device but the current mouse are dropped here, unlike Unity,
                // which applies each event to its device.
                if (device != m) continue;
                for (int i = 0; i < 3; i++) m.Button(i).raw = (s.buttons & (1 << i)) != 0;
                m.pendingDelta += s.delta;
                m.pendingScroll += s.scroll;
                m.position.value = s.position;
            }
            _queue.Clear();
            Keyboard.current.Latch();
            m.Latch();
            foreach (InputAction a in s_Enabled) a.Update(s_Frame);
        }

        internal static void EngineReset()
        {
            Keyboard.current.Clear();
            Mouse.current.Clear();
            _queue.Clear();
            foreach (InputAction a in s_Enabled.ToArray()) a.Disable();
            _actions = null;
            _loaded = false;
            settings = new InputSettings();
        }
    }
}
