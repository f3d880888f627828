/*
 * Wraps the project-wide Input System actions asset. Initialize resolves five maps and their
 * actions by name and then disables the whole asset. From then on, ApplyContext is the only code
 * that turns maps on, based on game state and player mode. The Van and OnFoot maps depend on
 * opposite values of the in-van flag, so at most one of them is enabled at a time. The public
 * properties read the cached actions and return false or zero when an action's map is off, so
 * gameplay code can poll them every frame in any context.
 */
using LastRide.Save;
using UnityEngine;
using UnityEngine.InputSystem;

namespace LastRide.Core
{
    /// <summary>
    /// Единственная точка доступа к вводу через Input System.
    /// Контекст включается и выключается ЯВНО по состоянию игры и режиму игрока —
    /// карты ввода не могут оказаться активными одновременно.
    /// </summary>
    public static class GameInput
    {
        public static InputActionAsset Asset { get; private set; }
        public static bool IsReady => Asset != null;

        /// <summary>
        /// These fields stay null until Initialize finds the asset, so accessors that null-check
        /// them return neutral values before that point.
        /// </summary>
        private static InputActionMap _global, _van, _foot, _ui, _debug;
        private static InputAction _pause;
        private static InputAction _vanOrbit, _vanDrive, _vanLook, _handbrake, _exitVan, _stove, _vanFuel1, _vanFuel2, _vanFuel3;
        private static InputAction _move, _footLook, _interact, _lamp, _footFuel1, _footFuel2, _footFuel3;
        private static InputAction _dbgOverlay, _dbgCheckpoint, _dbgFuel, _dbgGod, _dbgTime;

        public static void Initialize()
        {
            // InputSystem.actions is the project-wide actions asset. When it is unassigned, every
            // later call becomes a no-op through IsReady.
            Asset = InputSystem.actions;
            if (Asset == null)
            {
                Debug.LogError("[GameInput] Project-wide Input Actions не назначены. Запусти «The Last Ride/Setup/Create Input Actions».");
                return;
            }

            // Passing true makes a missing map or action throw here instead of returning null. A
            // renamed map or action therefore fails at startup rather than during play.
            _global = Asset.FindActionMap("Global", true);
            _van = Asset.FindActionMap("Van", true);
            _foot = Asset.FindActionMap("OnFoot", true);
            _ui = Asset.FindActionMap("UI", true);
            _debug = Asset.FindActionMap("Debug", true);

            _pause = _global.FindAction("Pause", true);

            _vanDrive = _van.FindAction("Drive", true);
            _vanLook = _van.FindAction("Look", true);
            _vanOrbit = _van.FindAction("Orbit", true);
            _handbrake = _van.FindAction("Handbrake", true);
            _exitVan = _van.FindAction("ExitVan", true);
            _stove = _van.FindAction("Stove", true);
            _vanFuel1 = _van.FindAction("Fuel1", true);
            _vanFuel2 = _van.FindAction("Fuel2", true);
            _vanFuel3 = _van.FindAction("Fuel3", true);

            _move = _foot.FindAction("Move", true);
            _footLook = _foot.FindAction("Look", true);
            _interact = _foot.FindAction("Interact", true);
            _lamp = _foot.FindAction("Lamp", true);
            _footFuel1 = _foot.FindAction("Fuel1", true);
            _footFuel2 = _foot.FindAction("Fuel2", true);
            _footFuel3 = _foot.FindAction("Fuel3", true);

            _dbgOverlay = _debug.FindAction("Overlay", true);
            _dbgCheckpoint = _debug.FindAction("NextCheckpoint", true);
            _dbgFuel = _debug.FindAction("AddFuel", true);
            _dbgGod = _debug.FindAction("GodMode", true);
            _dbgTime = _debug.FindAction("TimeScale", true);

            // Everything starts disabled, so no action is live until GameManager applies the first
            // context.
            Asset.Disable();
        }

        /// <summary>
        /// Единственное место, где карты включаются и выключаются.
        /// </summary>
        public static void ApplyContext(GameState state, PlayerMode mode)
        {
            // Before a successful Initialize the map fields are null, so this guard prevents Set
            // from dereferencing them.
            if (!IsReady) return;

            bool playing = state == GameState.Playing;
            bool inVan = mode == PlayerMode.InVan;

            // Example: state Paused with mode InVan enables Global and UI and disables Van, OnFoot
            // and Debug. State Playing with mode OnFoot enables Global and OnFoot, plus Debug only
            // when developer mode is on.
            Set(_global, state == GameState.Playing || state == GameState.Paused);
            Set(_van, playing && inVan);
            Set(_foot, playing && !inVan);
            Set(_ui, state == GameState.MainMenu || state == GameState.Paused || state == GameState.Credits);
            Set(_debug, playing && GameSettings.DeveloperMode);
        }

        public static bool IsMapEnabled(string mapName)
        {
            var map = Asset != null ? Asset.FindActionMap(mapName, false) : null;
            return map != null && map.enabled;
        }

        /// <summary>
        /// The map is only toggled when its current enabled flag differs from the wanted one.
        /// </summary>
        private static void Set(InputActionMap map, bool on)
        {
            if (on && !map.enabled) map.Enable();
            else if (!on && map.enabled) map.Disable();
        }

        public static bool PausePressed => Pressed(_pause);

        /// <summary>
        /// The van's Look is preferred when the Van map is on. Otherwise the on-foot Look is used,
        /// and with neither map on the result is zero.
        /// </summary>
        public static Vector2 Look => _van != null && _van.enabled ? _vanLook.ReadValue<Vector2>()
            : _foot != null && _foot.enabled ? _footLook.ReadValue<Vector2>() : Vector2.zero;

        public static int FuelSlotPressed
        {
            get
            {
                // Returns 1–3 for the slot pressed this frame. It returns 0 when no slot was
                // pressed or when neither gameplay map is enabled.
                if (_van != null && _van.enabled) return Slot(_vanFuel1, _vanFuel2, _vanFuel3);
                if (_foot != null && _foot.enabled) return Slot(_footFuel1, _footFuel2, _footFuel3);
                return 0;
            }
        }

        // Van
        public static bool OrbitHeld => _vanOrbit != null && _vanOrbit.enabled && _vanOrbit.IsPressed();
        public static Vector2 Drive => Read(_vanDrive);
        public static bool Handbrake => _handbrake != null && _handbrake.enabled && _handbrake.IsPressed();
        public static bool ExitVanPressed => Pressed(_exitVan);
        public static bool StovePressed => Pressed(_stove);

        // On foot
        public static Vector2 Move => Read(_move);
        public static bool InteractPressed => Pressed(_interact);
        public static bool LampPressed => Pressed(_lamp);

        // Debug
        public static bool DebugOverlayPressed => Pressed(_dbgOverlay);
        public static bool DebugNextCheckpointPressed => Pressed(_dbgCheckpoint);
        public static bool DebugAddFuelPressed => Pressed(_dbgFuel);
        public static bool DebugGodModePressed => Pressed(_dbgGod);
        public static bool DebugTimeScalePressed => Pressed(_dbgTime);

        /// <summary>
        /// True only on the frame the press happened and only while the action is enabled. Once
        /// ApplyContext disables a map, its buttons read false.
        /// </summary>
        private static bool Pressed(InputAction a) => a != null && a.enabled && a.WasPressedThisFrame();
        /// <summary>
        /// Disabled or missing actions read as zero, so movement stops when the context changes.
        /// </summary>
        private static Vector2 Read(InputAction a) => a != null && a.enabled ? a.ReadValue<Vector2>() : Vector2.zero;

        /// <summary>
        /// If several slots are pressed in the same frame, the lowest slot wins. The actions are
        /// not null-checked here; callers only get here after confirming the owning map is enabled.
        /// </summary>
        private static int Slot(InputAction a, InputAction b, InputAction c)
        {
            if (a.WasPressedThisFrame()) return 1;
            if (b.WasPressedThisFrame()) return 2;
            return c.WasPressedThisFrame() ? 3 : 0;
        }
    }
}
