using LastRide.Core;
using LastRide.DebugTools;
using LastRide.Player;
using LastRide.Vehicle;
using UnityEngine;

namespace LastRide.Level
{
    /// <summary>
    /// Test track for TestSceneBootstrap, RobotTestDriver and VanTestDriver, laid out at the
    /// coordinates their scenarios use: the flat lane x = 0 (settle, acceleration, braking, robot
    /// walks at z = -60) with bumps from z = 30; the turning and snow area around x = -60; ice
    /// (x = -36..-6, z = -56..-22) and deep snow (x = -24, z = -6..34); from z = 22 the hills at
    /// x = 40 (gentle, 9°, 3.5 m), 62 (steep, 20°, 6 m) and 84 (14°, 16 m long).
    /// The drivers start nothing themselves: call RobotTestDriver.Run or VanTestDriver.Run/RunAll.
    /// </summary>
    public static class TestTrackScene
    {
        public const string SceneName = "TestTrack";

        public static void Build()
        {
            ActorFactory.BuildSun();
            ActorFactory.BuildMainCamera();
            Transform track = new GameObject("Track").transform;
            Block(track, "Ground", new Vector3(10f, -0.5f, 0f), new Vector3(260f, 1f, 260f), Quaternion.identity);

            // The van reaches 10 m/s on snow before the ice (SlipIce starts at z = -75).
            Zone(track, SurfaceType.Ice, -36f, -6f, -56f, -22f);
            Zone(track, SurfaceType.DeepSnow, -36f, -12f, -6f, 34f);
            Zone(track, SurfaceType.Snow, -80f, -40f, -60f, 0f);

            // Low humps across the lane, 15 cm high and 2 m long.
            for (int i = 0; i < 8; i++)
            {
                float z = 30f + i * 6f;
                Slope(track, "Bump", 0f, 8f, z, 0f, z + 1f, 0.15f);
                Slope(track, "Bump", 0f, 8f, z + 1f, 0.15f, z + 2f, 0f);
            }

            // Drive torque beats gravity up to 14° from a standstill; 20° needs a run-up (GameBalance.VanSettings).
            Hill(track, "HillGentle", 40f, 18f, 9f, 3.5f);
            Hill(track, "HillSteep", 62f, 22f, 20f, 6f);
            Hill(track, "HillMax14", 84f, 22f, 14f, 16f * Mathf.Tan(14f * Mathf.Deg2Rad));

            // The track lies off the road: the road limit would take the robot back to RoadPath.
            GameManager gm = GameManager.Instance;
            if (gm != null && gm.Balance != null) gm.Balance.movement.maxRobotDistanceFromRoad = float.MaxValue;

            GameObject van = ActorFactory.BuildVan(new Vector3(0f, 0.5f, -80f), Quaternion.identity);
            GameObject robot = ActorFactory.BuildRobot(new Vector3(-3f, 0.05f, -78f), Quaternion.identity);
            var drivers = new GameObject("TestDrivers");
            drivers.AddComponent<TestSceneBootstrap>();
            drivers.AddComponent<RobotTestDriver>().robot = robot.GetComponent<RobotController>();
            drivers.AddComponent<VanTestDriver>().van = van.GetComponent<VanController>();
        }

        /// <summary>A ramp rising along +z from the ground to height, then a 20 m plateau.</summary>
        static void Hill(Transform parent, string name, float x, float z0, float degrees, float height)
        {
            float z1 = z0 + height / Mathf.Tan(degrees * Mathf.Deg2Rad);
            Slope(parent, name, x, 14f, z0, 0f, z1, height);
            Block(parent, name, new Vector3(x, (height - 1f) / 2f, z1 + 10f), new Vector3(14f, height + 1f, 20f), Quaternion.identity);
        }

        /// <summary>A box whose top face runs from (z0, y0) to (z1, y1); the rest lies below it.</summary>
        static void Slope(Transform parent, string name, float x, float width, float z0, float y0, float z1, float y1)
        {
            var a = new Vector3(x, y0, z0);
            var b = new Vector3(x, y1, z1);
            Quaternion rotation = Quaternion.LookRotation(b - a);
            const float thickness = 2f;
            Block(parent, name, (a + b) / 2f - rotation * Vector3.up * (thickness / 2f),
                new Vector3(width, thickness, (b - a).magnitude), rotation);
        }

        static void Block(Transform parent, string name, Vector3 center, Vector3 size, Quaternion rotation) =>
            ActorFactory.Box(parent, name, center, rotation, size, 0, false);

        static void Zone(Transform parent, SurfaceType type, float x0, float x1, float z0, float z1)
        {
            var go = new GameObject(type + "Zone");
            go.transform.SetParent(parent, false);
            go.transform.position = new Vector3((x0 + x1) / 2f, 0.5f, (z0 + z1) / 2f);
            go.layer = LayerMask.NameToLayer("Ignore Raycast");
            var zone = go.AddComponent<SurfaceZone>();
            zone.type = type;
            // Ice and deep snow win over the plain snow around them.
            zone.priority = type == SurfaceType.Snow ? 0 : 1;
            go.GetComponent<BoxCollider>().size = new Vector3(x1 - x0, 3f, z1 - z0);
        }
    }
}
