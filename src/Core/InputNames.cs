/*
 * Central string constants for input map names, action names and debug actions, so the names are
 * written once.
 */
namespace LastRide.Core
{
    public static class InputNames
    {
        /// <summary>
        /// Map names, carrying the Map prefix.
        /// </summary>
        public const string MapGlobal = "Global";
        public const string MapVan = "Van";
        public const string MapOnFoot = "OnFoot";
        public const string MapUI = "UI";
        public const string MapDebug = "Debug";

        /// <summary>
        /// Action names shared across the maps.
        /// </summary>
        public const string Pause = "Pause";
        public const string Look = "Look";
        public const string Orbit = "Orbit";
        public const string Drive = "Drive";
        public const string Handbrake = "Handbrake";
        public const string ExitVan = "ExitVan";
        public const string Stove = "Stove";
        public const string Move = "Move";
        public const string Interact = "Interact";
        public const string Lamp = "Lamp";
        public const string Fuel1 = "Fuel1";
        public const string Fuel2 = "Fuel2";
        public const string Fuel3 = "Fuel3";

        /// <summary>
        /// Debug action names; the constant names differ from their string values for the overlay.
        /// </summary>
        public const string DebugOverlay = "Overlay";
        public const string DebugNextCheckpoint = "NextCheckpoint";
        public const string DebugAddFuel = "AddFuel";
        public const string DebugGodMode = "GodMode";
        public const string DebugTimeScale = "TimeScale";
    }
}
