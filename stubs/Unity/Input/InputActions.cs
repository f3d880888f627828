// Stand-in for the Input System package's InputActionAsset/Map/Action/Reference (not the package): written from the game's calls and its documented behaviour.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine.InputSystem
{
    public class InputActionAsset
    {
        readonly List<InputActionMap> _maps = new List<InputActionMap>();
        string name;

        /// <summary>
        /// Only map names are compared, case-insensitively, so a map ID passed as nameOrId never
        /// matches here; Unity's FindActionMap also accepts map IDs.
        /// </summary>
        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            foreach (InputActionMap m in _maps)
                if (string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase)) return m;
            if (throwIfNotFound) throw new ArgumentException("Cannot find action map '" + nameOrId + "' in '" + name + "'");
            return null;
        }

        public void Disable() { foreach (InputActionMap m in _maps) m.Disable(); }

        // Reads Unity's .inputactions JSON: maps with actions and bindings (composites followed by their parts).
        internal static InputActionAsset FromJson(string json)
        {
            using JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
            var asset = new InputActionAsset { name = Str(doc.RootElement, "name") };
            foreach (JsonElement jm in doc.RootElement.GetProperty("maps").EnumerateArray())
            {
                var map = new InputActionMap(Str(jm, "name"));
                foreach (JsonElement ja in jm.GetProperty("actions").EnumerateArray())
                    map.actions.Add(new InputAction(Str(ja, "name")));
                Binding composite = null;
                // Each binding is read only for its action, path, name and composite flags.
                // Processors and interactions in the JSON are ignored, so values come out
                // unprocessed, unlike Unity, which applies them.
                foreach (JsonElement jb in jm.GetProperty("bindings").EnumerateArray())
                {
                    InputAction action = map.FindAction(Str(jb, "action"));
                    string path = Str(jb, "path");
                    if (Flag(jb, "isComposite"))
                    {
                        composite = new Binding { composite = path };
                        action?.bindings.Add(composite);
                    }
                    else if (Flag(jb, "isPartOfComposite"))
                    {
                        InputControl c = Resolve(path);
                        if (composite != null && c != null) composite.parts.Add((Str(jb, "name").ToLowerInvariant(), c));
                    }
                    else
                    {
                        composite = null;
                        InputControl c = Resolve(path);
                        if (c != null) action?.bindings.Add(new Binding { control = c });
                    }
                }
                asset._maps.Add(map);
            }
            return asset;
        }

        static string Str(JsonElement e, string p) => e.TryGetProperty(p, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : "";
        static bool Flag(JsonElement e, string p) => e.TryGetProperty(p, out JsonElement v) && v.ValueKind == JsonValueKind.True;

        // "<Keyboard>/w", "<Mouse>/delta"; other devices (gamepads...) are not present here.
        static InputControl Resolve(string path)
        {
            int slash = path.IndexOf('/');
            if (slash < 0) return null;
            string device = path.Substring(0, slash).Trim('<', '>'), control = path.Substring(slash + 1);
            if (device == "Keyboard") return Keyboard.current.Control(control);
            if (device == "Mouse" || device == "Pointer") return Mouse.current.Control(control);
            return null;
        }
    }

    public class InputActionMap
    {
        public string name { get; }
        internal readonly List<InputAction> actions = new List<InputAction>();

        internal InputActionMap(string name) { this.name = name; }

        public bool enabled => actions.Exists(a => a.enabled);

        /// <summary>
        /// Only action names match here, case-insensitively; Unity's FindAction also accepts action
        /// IDs.
        /// </summary>
        public InputAction FindAction(string nameOrId, bool throwIfNotFound = false)
        {
            foreach (InputAction a in actions) if (string.Equals(a.name, nameOrId, StringComparison.OrdinalIgnoreCase)) return a;
            if (throwIfNotFound) throw new ArgumentException("No action '" + nameOrId + "' in map '" + name + "'");
            return null;
        }

        public void Enable() { foreach (InputAction a in actions) a.Enable(); }
        public void Disable() { foreach (InputAction a in actions) a.Disable(); }
    }

    // One binding: a control, or a composite ("2DVector", "2DVector(mode=1)", "OneModifier") with its parts.
    internal sealed class Binding
    {
        public InputControl control;
        public string composite;
        public readonly List<(string part, InputControl control)> parts = new List<(string, InputControl)>();

        bool Part(string name)
        {
            foreach (var (p, c) in parts) if (p == name && c.Actuated) return true;
            return false;
        }

        public Vector2 Value()
        {
            if (composite == null) return control.Value2;
            if (composite.StartsWith("OneModifier"))
            {
                if (!Part("modifier")) return Vector2.zero;
                Vector2 best = Vector2.zero;
                foreach (var (p, c) in parts) if (p == "binding" && c.Value2.sqrMagnitude > best.sqrMagnitude) best = c.Value2;
                return best;
            }
            // Every composite other than OneModifier is read from up/down/left/right parts. A
            // 1DAxis composite, with positive/negative parts, therefore always gives zero here,
            // while Unity gives it a value.
            var v = new Vector2((Part("right") ? 1f : 0f) - (Part("left") ? 1f : 0f), (Part("up") ? 1f : 0f) - (Part("down") ? 1f : 0f));
            // 2DVector's default mode (0, DigitalNormalized) normalizes diagonals; 1 and 2 keep each axis at full value.
            return composite.Contains("mode=1") || composite.Contains("mode=2") ? v : v.normalized;
        }
    }

    public class InputAction
    {
        public string name { get; }
        public bool enabled { get; private set; }
        internal readonly List<Binding> bindings = new List<Binding>();
        bool _pressed;
        int _pressedFrame = -1;

        internal InputAction(string name) { this.name = name; }

        Vector2 Raw()
        {
            Vector2 best = Vector2.zero;
            foreach (Binding b in bindings) { Vector2 v = b.Value(); if (v.sqrMagnitude > best.sqrMagnitude) best = v; }
            return best;
        }

        /// <summary>
        /// The press point is fixed at 0.5 and there is no separate release threshold; Unity takes
        /// both from its input settings.
        /// </summary>
        bool Actuated() => Raw().magnitude >= 0.5f;

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            // A button already held when the action is enabled does not count as a press.
            _pressed = Actuated();
            InputSystem.s_Enabled.Add(this);
        }

        public void Disable()
        {
            if (!enabled) return;
            enabled = false;
            _pressed = false;
            InputSystem.s_Enabled.Remove(this);
        }

        internal void Update(int frame)
        {
            bool now = Actuated();
            if (now && !_pressed) _pressedFrame = frame;
            _pressed = now;
        }

        public bool IsPressed() => enabled && _pressed;
        public bool WasPressedThisFrame() => enabled && _pressedFrame == InputSystem.s_Frame;

        /// <summary>
        /// Only Vector2 works here and any other TValue throws, whereas Unity also reads float and
        /// other value types that fit the action's controls.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            Vector2 v = enabled ? Raw() : Vector2.zero;
            if (typeof(TValue) == typeof(Vector2)) return (TValue)(object)v;
            throw new InvalidOperationException("Cannot read value of type " + typeof(TValue).Name + " from action " + name);
        }
    }

    public class InputActionReference
    {
        public InputAction action { get; private set; }
        public static InputActionReference Create(InputAction action) => action == null ? null : new InputActionReference { action = action };
    }
}
