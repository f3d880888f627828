using LastRide.Core;
using LastRide.Fire;
using LastRide.Narrative;
using LastRide.Player;
using LastRide.ProcGen;
using LastRide.ProcGen.Models;
using LastRide.Vehicle;
using Unity.Cinemachine;
using UnityEngine;

namespace LastRide.Level
{
    /// <summary>
    /// Builds what the scenes held as prefabs: the van, the robot, the main camera and the sun,
    /// with meshes and anchor points from the ProcGen models. A van or robot is assembled inactive
    /// and switched on at the end, so every Awake finds its children and fields already in place.
    /// </summary>
    public static class ActorFactory
    {
        /// <summary>Van camera priority: above the robot's eye in the van (0), below it on foot (20).</summary>
        public const int VanCameraPriority = 10;

        /// <summary>The left pane of the night windows; BreakdownDirector looks at "Window".</summary>
        static readonly Vector3 WindowPoint = new Vector3(-(VanModel.Size.x / 2f + 0.02f), 1.6f, -0.9f);
        /// <summary>The stove door is reached through the rear door, outside the body box.</summary>
        static readonly Vector3 StoveSocketPoint = new Vector3(0f, 1.3f, -2.35f);
        /// <summary>Rest pose of the first-person right arm in eye space: the hand on the thigh.</summary>
        static readonly Vector3 ArmRest = new Vector3(0.3f, -0.5f, 0.05f);

        public static GameObject BuildVan(Vector3 position, Quaternion rotation)
        {
            var root = new GameObject("Van");
            root.SetActive(false);
            root.transform.SetPositionAndRotation(position, rotation);
            Transform t = root.transform;

            AddMesh(t, Anchors.VanBody, VanModel.BuildBody(), Vector3.zero);
            Renderer window = AddMesh(t, Anchors.VanWindow, VanModel.BuildWindow().Offset(-WindowPoint), WindowPoint);
            Mesh wheel = VanModel.BuildWheel().ToMesh("VanWheel");
            AddWheel(t, Anchors.WheelFrontLeft, VanModel.WheelFrontLeft, wheel, true);
            AddWheel(t, Anchors.WheelFrontRight, VanModel.WheelFrontRight, wheel, false);
            AddWheel(t, Anchors.WheelRearLeft, VanModel.WheelRearLeft, wheel, true);
            AddWheel(t, Anchors.WheelRearRight, VanModel.WheelRearRight, wheel, false);
            Child(t, Anchors.ExitPoint, VanModel.ExitPoint);
            Child(t, Anchors.DoorPoint, VanModel.DoorPoint);
            Child(t, Anchors.ChimneyTop, VanModel.ChimneyTop);

            // The body rides on the wheel rays: the cargo box and the cab stay above the suspension
            // travel, so only the rays touch the ground.
            AddBox(root, new Vector3(0f, 1.45f, -0.75f), new Vector3(2f, 1.8f, 2.95f), false);
            AddBox(root, new Vector3(0f, 1.05f, 1.5f), new Vector3(1.9f, 1.2f, 1.7f), false);

            Transform stove = Child(t, Anchors.StoveLight, VanModel.StoveLightPoint);
            var glow = stove.gameObject.AddComponent<SparkGlow>();
            glow.kind = FireSourceKind.Stove;
            glow.glowLight = AddLight(stove.gameObject, 6f, 2f);
            glow.glassRenderers = new[] { window };

            var van = root.AddComponent<VanController>();
            root.AddComponent<VanBoarding>().van = van;
            SetLayer(root, Layers.Vehicle);

            Transform socket = Child(t, "StoveSocket", StoveSocketPoint);
            AddBox(socket.gameObject, Vector3.zero, new Vector3(1f, 0.9f, 0.3f), true);
            socket.gameObject.AddComponent<StoveSocket>();
            socket.gameObject.layer = LayerMask.NameToLayer(Layers.Interactable);
            root.SetActive(true);

            // A root of its own: VanCamera places itself in world space behind the van.
            var cameraGo = new GameObject("VanCamera");
            cameraGo.AddComponent<CinemachineCamera>().Priority =
                new PrioritySettings { Enabled = true, Value = VanCameraPriority };
            cameraGo.AddComponent<VanCamera>().van = van;
            return root;
        }

        public static GameObject BuildRobot(Vector3 position, Quaternion rotation)
        {
            var root = new GameObject("Robot");
            root.SetActive(false);
            root.transform.SetPositionAndRotation(position, rotation);

            AddMesh(root.transform, "Model", RobotModel.BuildPosed(RobotModel.Pose.Standing), Vector3.zero);
            Transform eye = Child(root.transform, Anchors.RobotEye, RobotModel.Eye);
            Child(eye, "EyeCamera", Vector3.zero).gameObject.AddComponent<CinemachineCamera>();
            Transform arm = AddMesh(eye, Anchors.FPArmRight, RobotModel.BuildFirstPersonArm(), ArmRest).transform;

            // The lamp hangs under the eye point; HeldLamp shows it when the Spark moves in.
            Transform lamp = Child(eye, "Lamp", Vector3.zero);
            AddMesh(lamp, Anchors.LampFrame, LampModel.BuildFrame(), Vector3.zero);
            Renderer glass = AddMesh(lamp, Anchors.LampGlass, LampModel.BuildGlass(), Vector3.zero);
            var glow = lamp.gameObject.AddComponent<SparkGlow>();
            glow.kind = FireSourceKind.Lamp;
            glow.glowLight = AddLight(Child(lamp, Anchors.FlameLight, LampModel.FlamePoint).gameObject, 5f, 1.5f);
            glow.glassRenderers = new[] { glass };

            var cc = root.AddComponent<CharacterController>();
            cc.height = RobotModel.TotalHeight;
            cc.radius = 0.3f;
            cc.center = new Vector3(0f, RobotModel.TotalHeight / 2f, 0f);
            cc.stepOffset = 0.3f;
            cc.slopeLimit = 45f;
            root.AddComponent<RobotController>().cameraPivot = eye;
            root.AddComponent<Interactor>();
            var held = root.AddComponent<HeldLamp>();
            held.lamp = lamp;
            held.rightArm = arm;
            SetLayer(root, Layers.Player);
            root.SetActive(true);
            return root;
        }

        public static GameObject BuildMainCamera()
        {
            var go = new GameObject("Main Camera") { tag = "MainCamera" };
            go.AddComponent<Camera>().nearClipPlane = 0.05f;
            // The blend the boarding code waits for before seating the robot.
            GameManager gm = GameManager.Instance;
            float blend = gm != null && gm.Balance != null ? gm.Balance.presentation.cameraBlendSeconds : 0.6f;
            go.AddComponent<CinemachineBrain>().DefaultBlend =
                new CinemachineBlendDefinition(CinemachineBlendDefinition.Styles.EaseInOut, blend);
            return go;
        }

        /// <summary>AtmosphereView takes the first directional light as the sun and drives it per act.</summary>
        public static GameObject BuildSun()
        {
            var go = new GameObject("Sun");
            go.transform.rotation = Quaternion.Euler(50f, -30f, 0f);
            go.AddComponent<Light>().type = LightType.Directional;
            return go;
        }

        internal static Transform Child(Transform parent, string name, Vector3 localPosition)
        {
            Transform t = new GameObject(name).transform;
            t.SetParent(parent, false);
            t.localPosition = localPosition;
            return t;
        }

        static Renderer AddMesh(Transform parent, string name, MeshBuilder model, Vector3 localPosition) =>
            Model(Child(parent, name, localPosition).gameObject, model, name);

        internal static Renderer Model(GameObject go, MeshBuilder model, string name)
        {
            go.AddComponent<MeshFilter>().sharedMesh = model.ToMesh(name);
            return go.AddComponent<MeshRenderer>();
        }

        /// <summary>Left wheels are turned half round, as VanController's mirrored spin expects.</summary>
        static void AddWheel(Transform van, string name, Vector3 point, Mesh mesh, bool left)
        {
            Transform t = Child(van, name, point);
            if (left) t.localRotation = Quaternion.Euler(0f, 180f, 0f);
            t.gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
            t.gameObject.AddComponent<MeshRenderer>();
        }

        internal static void AddBox(GameObject go, Vector3 center, Vector3 size, bool trigger)
        {
            var box = go.AddComponent<BoxCollider>();
            box.center = center;
            box.size = size;
            box.isTrigger = trigger;
        }

        internal static GameObject Box(Transform parent, string name, Vector3 position, Quaternion rotation, Vector3 size, int layer, bool trigger)
        {
            var go = new GameObject(name) { layer = layer };
            go.transform.SetParent(parent, false);
            go.transform.SetPositionAndRotation(position, rotation);
            AddBox(go, Vector3.zero, size, trigger);
            return go;
        }

        internal static Light AddLight(GameObject go, float range, float intensity)
        {
            var light = go.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = PaletteAsset.Get(PaletteColor.WarmGlow);
            light.range = range;
            light.intensity = intensity;
            return light;
        }

        static void SetLayer(GameObject root, string layer)
        {
            int index = LayerMask.NameToLayer(layer);
            foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
                t.gameObject.layer = index;
        }
    }
}
