// Stand-in for the Input System package's devices and controls (not the package): written from the game's calls and its documented behaviour.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket,
        Minus, Equals, A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete, CapsLock,
        NumLock, PrintScreen, ScrollLock, Pause, NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus,
        NumpadPeriod, NumpadEquals, Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public abstract class InputControl
    {
        internal abstract bool Actuated { get; }
        internal abstract Vector2 Value2 { get; }
    }

    // A button: the raw state set by the host becomes this frame's state at the start of a frame.
    public class ButtonControl : InputControl
    {
        internal bool raw, cur, prev;
        internal virtual void Latch() { prev = cur; cur = raw; }
        internal void Clear() => raw = cur = prev = false;
        public bool wasPressedThisFrame => cur && !prev;
        public float ReadValue() => cur ? 1f : 0f;
        internal override bool Actuated => cur;
        internal override Vector2 Value2 => new Vector2(ReadValue(), 0f);
    }

    public class KeyControl : ButtonControl { }

    public class Vector2Control : InputControl
    {
        internal Vector2 value;
        public Vector2 ReadValue() => value;
        internal override bool Actuated => value.sqrMagnitude > 0f;
        internal override Vector2 Value2 => value;
    }

    public abstract class InputDevice
    {
        internal abstract void Latch();
        internal abstract void Clear();
        internal abstract InputControl Control(string name);
    }

    public class Keyboard : InputDevice
    {
        /// <summary>
        /// Always the same instance and never null, unlike the Input System, where Keyboard.current
        /// is null while no keyboard is present.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();
        readonly KeyControl[] _keys;
        readonly ButtonControl _any = new ButtonControl();

        internal Keyboard()
        {
            _keys = new KeyControl[(int)Key.F12 + 1];
            for (int i = 1; i < _keys.Length; i++) _keys[i] = new KeyControl();
        }

        public KeyControl this[Key key] => _keys[(int)key];
        public ButtonControl anyKey => _any;
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl spaceKey => this[Key.Space];

        internal override void Latch()
        {
            bool any = false;
            for (int i = 1; i < _keys.Length; i++) { _keys[i].Latch(); any |= _keys[i].cur; }
            _any.raw = any;
            _any.Latch();
        }

        internal override void Clear()
        {
            for (int i = 1; i < _keys.Length; i++) _keys[i].Clear();
            _any.Clear();
        }

        // Control names as in binding paths: "w", "1" (Digit1), "space", "leftShift", "f1", "anyKey".
        internal override InputControl Control(string name)
        {
            if (string.Equals(name, "anyKey", StringComparison.OrdinalIgnoreCase)) return _any;
            foreach (Key k in Enum.GetValues(typeof(Key)))
            {
                string s = k.ToString();
                if (s.StartsWith("Digit")) s = s.Substring(5);
                if (k != Key.None && string.Equals(s, name, StringComparison.OrdinalIgnoreCase)) return this[k];
            }
            return null;
        }
    }

    public class Mouse : InputDevice
    {
        /// <summary>
        /// Always the same instance and never null, unlike the Input System, where Mouse.current is
        /// null while no mouse is present.
        /// </summary>
        public static Mouse current { get; } = new Mouse();
        public ButtonControl leftButton { get; } = new ButtonControl();
        public ButtonControl rightButton { get; } = new ButtonControl();
        public ButtonControl middleButton { get; } = new ButtonControl();
        public Vector2Control delta { get; } = new Vector2Control();
        public Vector2Control scroll { get; } = new Vector2Control();
        public Vector2Control position { get; } = new Vector2Control();

        // Accumulated between frames; becomes the frame's delta/scroll at the start of the frame.
        internal Vector2 pendingDelta, heldDelta, pendingScroll;

        internal ButtonControl Button(int i) => i == 0 ? leftButton : i == 1 ? rightButton : middleButton;

        internal override void Latch()
        {
            leftButton.Latch(); rightButton.Latch(); middleButton.Latch();
            delta.value = pendingDelta + heldDelta;
            scroll.value = pendingScroll;
            pendingDelta = pendingScroll = Vector2.zero;
        }

        internal override void Clear()
        {
            leftButton.Clear(); rightButton.Clear(); middleButton.Clear();
            delta.value = scroll.value = position.value = pendingDelta = heldDelta = pendingScroll = Vector2.zero;
        }

        internal override InputControl Control(string name)
        {
            switch (name)
            {
                case "leftButton": return leftButton;
                case "rightButton": return rightButton;
                case "middleButton": return middleButton;
                case "delta": return delta;
                case "scroll": return scroll;
                case "position": return position;
                default: return null;
            }
        }
    }

    // What the Player and tests use to drive the devices.
    public static class InputHost
    {
        public static void SetKey(Key key, bool down) => Keyboard.current[key].raw = down;
        public static void SetMouseButton(int button, bool down) => Mouse.current.Button(button).raw = down;
        public static void AddMouseDelta(Vector2 d) => Mouse.current.pendingDelta += d;
        public static void SetMouseDeltaPerFrame(Vector2 d) => Mouse.current.heldDelta = d;
        public static void Scroll(float dy) => Mouse.current.pendingScroll += new Vector2(0f, dy);
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    public struct MouseState
    {
        public Vector2 position, delta, scroll;
        public ushort buttons;
    }
}
