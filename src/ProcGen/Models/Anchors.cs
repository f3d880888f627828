/*
 * String constants naming anchor points inside generated models, grouped by the model named in
 * each group comment. Because they are const, the values are inlined into referencing code at
 * compile time, so a changed value takes effect only where that code is rebuilt. Every value here
 * is distinct.
 */
using LastRide.Core;
using UnityEngine;

namespace LastRide.ProcGen.Models
{
    public static class Anchors
    {
        // VanWrecked
        public const string VanBody = "Body";
        public const string VanWindow = "Window";
        /// <summary>
        /// Wheel suffixes pair front or rear with left or right: FL, FR, RL, RR.
        /// </summary>
        public const string WheelFrontLeft = "Wheel_FL";
        public const string WheelFrontRight = "Wheel_FR";
        public const string WheelRearLeft = "Wheel_RL";
        public const string WheelRearRight = "Wheel_RR";
        public const string StoveLight = "StoveLight";

        // RoutineVanWrecked
        public const string ExitPoint = "ExitPoint";
        public const string DoorPoint = "DoorPoint";
        public const string ChimneyTop = "ChimneyTop";

        // Robot
        public const string RobotTorso = "Torso";
        public const string RobotHead = "Head";
        public const string RobotHeadGlass = "HeadGlass";
        public const string RobotKey = "Key";
        public const string RobotArmLeft = "Arm_L";
        public const string RobotArmRight = "Arm_R";
        public const string RobotLegLeft = "Leg_L";
        public const string RobotLegRight = "Leg_R";
        public const string RobotEye = "Eye";

        // PrologueHands / FirstPersonHands
        public const string FPArmLeft = "FPArm_L";
        public const string FPArmRight = "FPArm_R";

        // CoalLamp
        public const string LampFrame = "Frame";
        public const string LampGlass = "Glass";
        public const string FlameLight = "FlameLight";
        public const string HandleTop = "HandleTop";

        // CoalJar
        public const string JarLight = "CoalLight";

        // LighthouseBeacon
        public const string BeaconTower = "Tower";
        public const string BeaconLantern = "Lantern";
        public const string BeaconLiftCage = "LiftCage";
        public const string BeaconStation = "Station";
        public const string BeaconStationWindows = "StationWindows";
        /// <summary>
        /// Unlike the other entries, this ends in an underscore and is a prefix rather than a whole
        /// name.
        /// </summary>
        public const string BeaconLightRowPrefix = "LightRow_";
        public const string BeaconSocket = "Socket";
        public const string BeaconLiftBottom = "LiftBottom";
        public const string BeaconLiftTop = "LiftTop";

        // ArcticFlower
        public const string FlowerMound = "Mound";
    }
}
