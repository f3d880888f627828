/*
 * Builds low-poly meshes in code for a lantern and its spark jar, for roadside nature props, and
 * for a jointed robot. Each builder takes colors from PaletteAsset, makes primitive shapes, moves,
 * deforms or recolors them, and merges them into a MeshBuilder that it returns. The seeded
 * builders draw every random choice from Rng and Noise3 objects created from the seed argument.
 * BuildPosed puts the robot part meshes together through a chain of matrices: root, then torso,
 * then head, arms and key. The frozen variants pose the robot the same way and then add a snow
 * drift under it.
 */
using UnityEngine;

namespace LastRide.ProcGen.Models
{
    /// <summary>
    /// The lantern. Origin at the ground, handle extends upward.
    /// </summary>
    public static class LampModel
    {
        /// <summary>
        /// HandleTop takes its y from this value, so changing it moves the spark's receiving point
        /// as well.
        /// </summary>
        public const float Height = 0.36f;

        /// <summary>The iron frame and rack-glass skeleton, without the flame.</summary>
        public static MeshBuilder BuildFrame()
        {
            var mb = new MeshBuilder();
            var dark = PaletteAsset.Get(PaletteColor.MetalDark);
            var mid = PaletteAsset.Get(PaletteColor.RobotBody);

            // Base plate
            mb.Add(Primitives.Cylinder(0.10f, 0.095f, 0.04f, 8, dark,
                Surface.NoSnow, true, true));
            // Four corner struts
            for (int i = 0; i < 4; i++)
            {
                // Adding 45° puts the struts on the diagonals (45°, 135°, 225°, 315°) at radius
                // 0.08 instead of on the x and z axes.
                float a = (i * 90f + 45f) * Mathf.Deg2Rad;
                mb.Add(Primitives.Box(new Vector3(0.014f, 0.16f, 0.014f), mid, Surface.NoSnow)
                    .Translate(new Vector3(Mathf.Cos(a) * 0.08f, 0.12f, Mathf.Sin(a) * 0.08f)));
            }
            // Top cap
            mb.Add(Primitives.Cylinder(0.10f, 0.04f, 0.06f, 8, dark, Surface.NoSnow, true, true)
                .Translate(Vector3.up * 0.20f));
            // Wick pipe
            mb.Add(Primitives.Cylinder(0.025f, 0.025f, 0.03f, 6, mid, Surface.NoSnow, true, true)
                .Translate(Vector3.up * 0.26f));
            // Handle torus
            var handle = Primitives.Torus(0.07f, 0.008f, 14, 4, dark, Surface.NoSnow)
                .Rotate(new Vector3(90f, 0f, 0f));
            // Removes triangles whose centers lie below the ring's center, which leaves an arch.
            // This has to happen before the translate, because the test uses the ring's local y.
            // After lifting, every y would be near 0.29 and nothing would be removed. The small
            // -0.005 tolerance keeps triangles that sit on the centerline.
            handle.RemoveTriangles(t => handle.TriangleCenter(t).y < -0.005f);
            mb.Add(handle.Translate(Vector3.up * 0.29f));
            return mb;
        }

        /// <summary>The inner lens: glowing cylinder.</summary>
        public static MeshBuilder BuildGlass()
        {
            var warm = PaletteAsset.Get(PaletteColor.WarmGlow);
            var mb = new MeshBuilder();
            // Same radius, height and position as the dark lens that BuildDead puts in, so the lit
            // and spent lamps line up.
            mb.Add(Primitives.Cylinder(0.072f, 0.072f, 0.16f, 8, warm,
                Surface.Glow(1f), true, true).Translate(new Vector3(0f, 0.04f, 0f)));
            return mb;
        }

        /// <summary>The spent lamp for ground litter: frame only, laid on its side.</summary>
        public static MeshBuilder BuildDead()
        {
            var dark = PaletteAsset.Get(PaletteColor.MetalDark);
            // The frame plus a MetalDark copy of the lens, so the spent lamp has no Glow surface.
            var mb = BuildFrame();
            mb.Add(Primitives.Cylinder(0.072f, 0.072f, 0.16f, 8, dark,
                Surface.NoSnow, true, true).Translate(new Vector3(0f, 0.04f, 0f)));
            // Rolls the whole lamp 70° about z, around a point lifted 0.02, so it lies on its
            // side.
            var lying = new MeshBuilder().Add(mb, Matrix4x4.TRS(
                new Vector3(0f, 0.02f, 0f), Quaternion.Euler(0f, 0f, 70f), Vector3.one));
            // Moves the lowest point to -0.01. If min.y is -0.15, the offset is 0.15 - 0.01 =
            // 0.14, which sinks the lamp 1 cm into the ground.
            return lying.Offset(new Vector3(0f, -lying.ComputeBounds().min.y - 0.01f, 0f));
        }

        // ---- Spark ammo -----------------------------------------------------

        /// <summary>Tiny glowing jar the robot throws.</summary>
        public static MeshBuilder BuildSparkJar()
        {
            var mb = new MeshBuilder();
            var concrete = PaletteAsset.Get(PaletteColor.Concrete);
            var dark = PaletteAsset.Get(PaletteColor.MetalDark);
            var warm = PaletteAsset.Get(PaletteColor.WarmGlow);
            var body = Primitives.Cylinder(0.07f, 0.07f, 0.12f, 9, concrete, Surface.NoSnow, true, false);
            // The jar walls get a second, MetalDark-colored side.
            body.MakeDoubleSided(dark);
            mb.Add(body);
            // The rim ring sits at y 0.12, the body's height.
            mb.Add(Primitives.Torus(0.07f, 0.006f, 9, 3, dark, Surface.NoSnow).Translate(new Vector3(0f, 0.12f, 0f)));
            // The spark inside the jar
            var spark = Primitives.Icosphere(0.045f, 0, warm, Surface.Glow(1f));
            // A constant seed of 21 makes the spark's jitter the same on every call.
            Deform.Jitter(spark, new Rng(21), 0.01f);
            // Squashed to 70% height, then lifted to 0.07 so it sits inside the 0.12-tall body.
            mb.Add(spark.Scale(new Vector3(1f, 0.7f, 1f)).Translate(new Vector3(0f, 0.07f, 0f)));
            return mb;
        }

        /// <summary>Flame center in local space, where the spark spawns.</summary>
        public static readonly Vector3 FlamePoint = new Vector3(0f, 0.12f, 0f);
        /// <summary>Handle top, where the key's wick receives the spark.</summary>
        public static readonly Vector3 HandleTop = new Vector3(0f, Height, 0f);
    }

    public static class NatureModels
    {
        /// <summary>
        /// Stacks tiers of noisy cones on a trunk, then bends the whole shape. Every size and angle
        /// comes from one rng in the order written below.
        /// </summary>
        public static MeshBuilder BuildTree(int seed)
        {
            var rng = new Rng(seed);
            // Derived from the seed so the noise field differs from the rng stream. For example,
            // seed 2 gives 27.
            var noise = new Noise3(seed * 13 + 1);
            var green = PaletteAsset.Get(PaletteColor.Pine);
            // Multiplying a Color also scales alpha, so alpha is set back to 1.
            var greenLo = green * 0.8f; greenLo.a = 1f;
            var bark = PaletteAsset.Get(PaletteColor.WoodDark);

            int tiers = rng.Range(3, 6);
            float baseR = rng.Range(1.0f, 1.4f);
            float h = rng.Range(1.5f, 2.0f);
            // Each tier starts 0.55h above the one below it while being h tall, so neighboring
            // cones overlap by 45% of their height.
            float stagger = h * 0.55f;
            float trunkH = rng.Range(0.6f, 1f);

            var tree = new Shape();
            // Is 0.3 taller than trunkH, so it reaches up into the lowest cone, which starts at
            // trunkH.
            tree.Append(Primitives.Cylinder(0.2f, 0.15f, trunkH + 0.3f, 5, bark));
            for (int i = 0; i < tiers; i++)
            {
                // Runs from 0 at the bottom tier to 1 at the top. With 4 tiers it gives 0, 1/3,
                // 2/3 and 1. Max(1, …) avoids dividing by zero if tiers were 1.
                float t = (float)i / Mathf.Max(1, tiers - 1);
                // The radius shrinks linearly to 35% of baseR. With baseR 1.2 and 4 tiers, the
                // radii are 1.2, 0.92, 0.64 and 0.42.
                float r = Mathf.Lerp(baseR, baseR * 0.35f, t);
                var cone = Primitives.Cylinder(r, 0f, h, rng.Range(6, 9),
                    i % 2 == 0 ? green : greenLo);
                // A random yaw per cone keeps the facets of stacked tiers from lining up.
                cone.Rotate(new Vector3(0f, rng.Range(0f, 360f), 0f));
                // Pine needles are spiky, so noise each axis independently.
                Deform.NoisePerAxis(cone, noise,
                    new Vector3(0.14f, 0.10f, 0.14f) * r, 1.4f,
                    new Vector3(i * 5.3f, 0, 0));
                tree.Append(cone, Matrix4x4.Translate(Vector3.up * (trunkH + i * stagger)));
            }
            // The height passed is trunkH + tiers*stagger + h. With trunkH 0.8, 4 tiers and h 1.8,
            // stagger is 0.99, giving 6.56.
            Deform.Bend(tree, rng.Range(-6f, 6f), trunkH + tiers * stagger + h);
            return new MeshBuilder().Add(tree);
        }

        public static MeshBuilder BuildRock(int seed, float size)
        {
            var rng = new Rng(seed);
            var pale = PaletteAsset.Get(PaletteColor.RockLight);
            var dark = PaletteAsset.Get(PaletteColor.RockDark);
            // Rocks larger than 2.5 get subdivision level 2, all others level 1.
            var rock = Primitives.Icosphere(0.5f, size > 2.5f ? 2 : 1, pale,
                new Surface(0.8f, 0f));
            // Displaces the 0.5-radius sphere before scaling, so the bumps grow in proportion to
            // size.
            Deform.NoiseAlongNormal(rock, new Noise3(seed * 7 + 3), 0.22f,
                rng.Range(1.4f, 2.4f), 2, new Vector3(seed, 0, 0));
            Deform.Jitter(rock, rng.Fork(1), 0.04f); // faceted, not smooth
            rock.Scale(new Vector3(rng.Range(0.9f, 1.3f), rng.Range(0.8f, 1.15f), rng.Range(0.85f, 1.2f)) * size);
            rock.Rotate(new Vector3(0f, rng.Range(0f, 360f), rng.Range(-8f, 8f)));
            // Runs after the rotation, so the faces that end up facing downward (n.y below -0.2)
            // get the dark color.
            Deform.PaintWhere(rock, n => n.y < -0.2f, dark);
            // Set it in the ground slightly.
            var bounds = rock.ComputeBounds();
            // Puts the bottom at 0 and then sinks the rock by 15% of its height. With min.y -0.6
            // and height 1.2, the move is 0.6 - 0.18 = 0.42, leaving the bottom at -0.18.
            rock.Translate(new Vector3(0f, -bounds.min.y - bounds.size.y * 0.15f, 0f));
            return new MeshBuilder().Add(rock);
        }

        public static MeshBuilder BuildPowerPole()
        {
            var bark = PaletteAsset.Get(PaletteColor.WoodDark);
            var insulator = PaletteAsset.Get(PaletteColor.SnowShadow);
            var pole = new Shape();
            pole.Append(Primitives.Cylinder(0.14f, 0.11f, 7f, 6, bark));
            pole.Append(Primitives.Box(new Vector3(1.8f, 0.14f, 0.14f), bark),
                Matrix4x4.Translate(new Vector3(0, 6.4f, 0)));
            pole.Append(Primitives.Box(new Vector3(0.08f, 0.9f, 0.08f), bark),
                Matrix4x4.TRS(new Vector3(0.45f, 6.0f, 0f), Quaternion.Euler(0, 0, 40f), Vector3.one));
            // Three insulators on the crossarm at x -0.8, -0.3 and 0.8, just above its 6.4 height.
            foreach (var x in new float[] { -0.8f, -0.3f, 0.8f })
                pole.Append(Primitives.Cylinder(0.05f, 0.04f, 0.16f, 5, insulator, Surface.NoSnow, true, true),
                    Matrix4x4.Translate(new Vector3(x, 6.47f, 0)));
            // Runs after every part is appended, so the crossarm, brace and insulators follow the
            // pole's bend over its 7 m height.
            Deform.Bend(pole, 2.5f, 7f);
            return new MeshBuilder().Add(pole);
        }

        /// <summary>
        /// A roadside marker. Anchors at its base.
        /// </summary>
        public static MeshBuilder BuildMarker(int seed)
        {
            var rng = new Rng(seed);
            var wood = PaletteAsset.Get(PaletteColor.WoodDark);
            var plate = PaletteAsset.Get(PaletteColor.Fabric);
            var glow = PaletteAsset.Get(PaletteColor.BeaconLight);
            var m = new Shape();
            float height = rng.Range(1.5f, 1.8f);
            m.Append(Primitives.Cylinder(0.035f, 0.03f, height, 5, wood));
            var sign = Primitives.Grid(0.45f, 0.28f, 4, 2, plate, Surface.NoSnow);
            // Turns the grid upright and moves it 0.24 in x so it hangs off one side of the post.
            sign.Rotate(new Vector3(-90f, 0, 0)).Translate(new Vector3(0.24f, 0, 0));
            Deform.NoisePerAxis(sign, new Noise3(seed + 5), new Vector3(0.03f, 0.04f, 0.08f), 5f);
            // Runs after the noise, so the back faces follow the deformed shape.
            sign.MakeDoubleSided();
            m.Append(sign, Matrix4x4.Translate(new Vector3(0.02f, height - 0.18f, 0)));
            foreach (var z in new float[] { -1f, 1f })
                m.Append(Primitives.Box(new Vector3(0.06f, 0.1f, 0.012f), glow, Surface.Glow(0.5f)),
                    Matrix4x4.Translate(new Vector3(0, height - 0.5f, z * 0.035f)));
            return new MeshBuilder().Add(m);
        }
    }

    /// <summary>
    /// The robot. Origin at the FEET; y-up; faces +z.
    /// </summary>
    public static class RobotModel
    {
        public const float HipHeight = 0.36f;
        public const float TotalHeight = 1.72f;

        /// <summary>
        /// Joint positions are in foot-origin space. BuildPosed subtracts TorsoPivot to turn them
        /// into offsets from the torso.
        /// </summary>
        public static readonly Vector3 HipLeft = new Vector3(-0.13f, HipHeight, 0f);
        public static readonly Vector3 HipRight = new Vector3(0.13f, HipHeight, 0f);
        public static readonly Vector3 TorsoPivot = new Vector3(0f, HipHeight, 0f);
        public static readonly Vector3 ShoulderLeft = new Vector3(-0.33f, 0.88f, 0f);
        public static readonly Vector3 ShoulderRight = new Vector3(0.33f, 0.88f, 0f);
        public static readonly Vector3 Neck = new Vector3(0f, 1.1f, 0f);
        /// <summary>
        /// Lies at negative z, behind the robot, which faces +z. Relative to TorsoPivot it is (0,
        /// 0.42, -0.29), next to the back anchor in BuildTorso at (0, 0.42, -0.27).
        /// </summary>
        public static readonly Vector3 KeyMount = new Vector3(0f, 0.78f, -0.29f);
        public static readonly Vector3 Eye = new Vector3(0f, 1.32f, 0.05f);

        /// <summary>
        /// Euler angles in degrees for each joint, plus the height of the hip pivot. default(Pose)
        /// has hipHeight 0, which is why Standing sets HipHeight.
        /// </summary>
        public struct Pose
        {
            public Vector3 rootEuler, torsoEuler, headEuler;
            public Vector3 armLeftEuler, armRightEuler;
            public Vector3 legLeftEuler, legRightEuler;
            public float hipHeight;

            public static Pose Standing => new Pose { hipHeight = HipHeight };
        }

        public enum FrozenPose { Sitting, Lying, Reaching }

        /// <summary>Builds the robot in a given pose. `sink` buries the feet slightly.</summary>
        public static MeshBuilder BuildPosed(Pose p, float sink = 0.04f)
        {
            // Arm and leg meshes are built once here and added twice, each time under a different
            // matrix.
            var torso = BuildTorso();
            var head = BuildHead();
            var glass = BuildHeadGlass();
            var key = BuildKey();
            var arm = BuildArm();
            var leg = BuildLeg();

            // Rotates the whole robot about the foot origin.
            var root = Matrix4x4.Rotate(Quaternion.Euler(p.rootEuler));
            var hip = new Vector3(0, p.hipHeight, 0);
            // The torso rotates about the hip point, after the root rotation.
            var torsoTRS = root * Matrix4x4.TRS(hip, Quaternion.Euler(p.torsoEuler), Vector3.one);
            // The head is a child of the torso. Its offset Neck - TorsoPivot is (0, 0.74, 0).
            var headTRS = torsoTRS * Matrix4x4.TRS(Neck - TorsoPivot,
                Quaternion.Euler(p.headEuler), Vector3.one);

            var mb = new MeshBuilder();
            mb.Add(torso, torsoTRS);
            mb.Add(head, headTRS);
            mb.Add(glass, headTRS);
            // The key has no rotation of its own and follows the torso.
            mb.Add(key, torsoTRS * Matrix4x4.Translate(KeyMount - TorsoPivot));
            mb.Add(arm, torsoTRS * Matrix4x4.TRS(ShoulderLeft - TorsoPivot, Quaternion.Euler(p.armLeftEuler), Vector3.one));
            mb.Add(arm, torsoTRS * Matrix4x4.TRS(ShoulderRight - TorsoPivot, Quaternion.Euler(p.armRightEuler), Vector3.one));
            // The legs hang from root, not torsoTRS, so torsoEuler does not swing them. The pivot
            // works out to (±0.13, p.hipHeight, 0). The sitting pose's 0.13 lowers it.
            mb.Add(leg, root * Matrix4x4.TRS(HipLeft - TorsoPivot + hip, Quaternion.Euler(p.legLeftEuler), Vector3.one));
            mb.Add(leg, root * Matrix4x4.TRS(HipRight - TorsoPivot + hip, Quaternion.Euler(p.legRightEuler), Vector3.one));
            // Grounds any pose by moving the lowest point to -sink. With min.y -0.3 and sink 0.04,
            // the offset is 0.26. This matters for Lying, whose root roll pushes parts below zero.
            mb.Offset(new Vector3(0, -mb.ComputeBounds().min.y - sink, 0));
            return mb;
        }

        /// <summary>The pose of the robot fixed mid-failure.</summary>
        public static Pose GetFrozenPose(FrozenPose kind)
        {
            switch (kind)
            {
                case FrozenPose.Lying:
                    // A roll of 86° about z lays the robot on its side.
                    return new Pose {
                        rootEuler = new Vector3(0, 0, 86f), hipHeight = HipHeight,
                        torsoEuler = new Vector3(18f, 0, 0), headEuler = new Vector3(20, 0, -10),
                        armLeftEuler = new Vector3(-70, 0, 10), armRightEuler = new Vector3(-55, 0, -5),
                        legLeftEuler = new Vector3(-60, 0, 0), legRightEuler = new Vector3(-45, 0, 0)
                    };
                case FrozenPose.Reaching:
                    // A pitch of 78° about x tips it forward, and the left arm at -165° points
                    // ahead past the head.
                    return new Pose {
                        rootEuler = new Vector3(78f, 0, 0), hipHeight = HipHeight,
                        torsoEuler = new Vector3(6f, 0, 0), headEuler = new Vector3(-35, 15, 0),
                        armLeftEuler = new Vector3(-165, 0, -6), armRightEuler = new Vector3(-20, 0, 15),
                        legLeftEuler = new Vector3(5, 0, 3), legRightEuler = new Vector3(-12, 0, -3)
                    };
                // Sitting, and any value not matched above. A lowered hip and legs near -85° stick
                // forward roughly level.
                default:
                    return new Pose {
                        hipHeight = 0.13f,
                        torsoEuler = new Vector3(16f, 0, 0), headEuler = new Vector3(30, 0, 8),
                        armLeftEuler = new Vector3(-52, 0, 12), armRightEuler = new Vector3(-48, 0, -12),
                        legLeftEuler = new Vector3(-86, -8, 0), legRightEuler = new Vector3(-82, 8, 0)
                    };
            }
        }

        public static MeshBuilder BuildFrozen(FrozenPose kind, int seed)
        {
            var mb = BuildPosed(GetFrozenPose(kind), sink: 0.04f);
            var b = mb.ComputeBounds();
            // A 0.5-radius sphere, so the drift's size is simply the scale factor.
            var drift = Primitives.Icosphere(0.5f, 1, PaletteAsset.Get(PaletteColor.Snow));
            Deform.NoiseAlongNormal(drift, new Noise3(seed), 0.12f, 2.5f);
            // Each horizontal extent is the robot's bounds plus 0.5, but at least 0.9. Bounds 1.6
            // wide give 2.1. The height is a fixed 0.45.
            drift.Scale(new Vector3(Mathf.Max(0.9f, b.size.x + 0.5f), 0.45f, Mathf.Max(0.9f, b.size.z + 0.5f)));
            // Centered under the robot in x and z and lowered to -0.06, so part of the drift lies
            // below ground.
            mb.Add(drift.Translate(new Vector3(b.center.x, -0.06f, b.center.z)));
            return mb;
        }

        // ---- parts ----

        public static MeshBuilder BuildTorso()
        {
            var body = PaletteAsset.Get(PaletteColor.RobotBody);
            var dark = PaletteAsset.Get(PaletteColor.MetalDark);
            var mb = new MeshBuilder();
            mb.Add(Primitives.Capsule(0.28f, 0.78f, 8, 3, body).Translate(Vector3.up * 0.39f));
            // Chest plate
            mb.Add(Primitives.BeveledBox(new Vector3(0.3f, 0.26f, 0.06f), 0.02f, dark)
                .Translate(new Vector3(0f, 0.47f, 0.26f)));
            // Belt
            mb.Add(Primitives.Cylinder(0.29f, 0.29f, 0.05f, 8, dark, true, true).Translate(Vector3.up * 0.2f));
            // Spark jar rail anchor on the back
            mb.Add(Primitives.Cylinder(0.06f, 0.06f, 0.04f, 6, dark, true, true)
                .Rotate(new Vector3(-90f, 0f, 0f)).Translate(new Vector3(0f, 0.42f, -0.27f)));
            // Shoulder caps
            foreach (float s in new[] { -1f, 1f })
                mb.Add(Primitives.Icosphere(0.07f, 0, dark).Translate(new Vector3(s * 0.30f, 0.52f, 0f)));
            return mb;
        }

        public static MeshBuilder BuildHead()
        {
            var body = PaletteAsset.Get(PaletteColor.RobotBody);
            var dark = PaletteAsset.Get(PaletteColor.MetalDark);
            var mb = new MeshBuilder();
            mb.Add(Primitives.Cylinder(0.06f, 0.06f, 0.09f, 6, dark, true, true)); // neck
            mb.Add(Primitives.Cylinder(0.21f, 0.20f, 0.06f, 8, dark, true, true).Translate(new Vector3(0, 0.09f, 0)));
            // Four vertical bars (the rack frame)
            for (int i = 0; i < 4; i++)
            {
                float a = (i * 90f + 45f) * Mathf.Deg2Rad;
                // The rack bars stand on the diagonals at radius 0.185, just outside the
                // 0.17-radius glass from BuildHeadGlass.
                var o = new Vector3(Mathf.Cos(a) * 0.185f, 0.25f, Mathf.Sin(a) * 0.185f);
                mb.Add(Primitives.Box(new Vector3(0.035f, 0.22f, 0.035f), body).Translate(o));
            }
            mb.Add(Primitives.Cylinder(0.22f, 0.21f, 0.04f, 8, body, true, true).Translate(new Vector3(0, 0.36f, 0)));
            mb.Add(Primitives.Cylinder(0.2f, 0.03f, 0.12f, 8, dark, true, true).Translate(new Vector3(0, 0.40f, 0)));
            // Top handle ring
            var handle = Primitives.Torus(0.05f, 0.012f, 10, 4, dark)
                .Rotate(new Vector3(90f, 0f, 0f)).Translate(new Vector3(0f, 0.56f, 0f));
            mb.Add(handle);
            return mb;
        }

        public static MeshBuilder BuildHeadGlass()
        {
            var warm = PaletteAsset.Get(PaletteColor.WarmGlow);
            return new MeshBuilder().Add(Primitives.Cylinder(0.17f, 0.17f, 0.21f, 8, warm,
                Surface.Glow(1f), true, true).Translate(new Vector3(0, 0.14f, 0)));
        }

        /// <summary>Jumbo wind-up key, child of the torso.</summary>
        public static MeshBuilder BuildKey()
        {
            // The brass part uses the WoodLight palette color.
            var brass = PaletteAsset.Get(PaletteColor.WoodLight);
            var mb = new MeshBuilder();
            mb.Add(Primitives.Cylinder(0.02f, 0.02f, 0.14f, 5, brass, true, true)
                .Rotate(new Vector3(-90f, 0, 0)));
            var blade = new[] {
                new Vector2(0, -0.03f), new Vector2(0.12f, -0.07f),
                new Vector2(0.15f, 0f), new Vector2(0.12f, 0.07f), new Vector2(0, 0.03f) };
            foreach (float s in new[] { -1f, 1f })
            {
                var hand = Primitives.ExtrudeConvex(blade, 0.025f, brass);
                // The s = -1 copy is mirrored in x, so the two blades form a symmetric bow at z
                // -0.15.
                if (s < 0) hand.Scale(new Vector3(-1, 1, 1));
                mb.Add(hand.Translate(new Vector3(0, 0, -0.15f)));
            }
            return mb;
        }

        public static MeshBuilder BuildArm()
        {
            var body = PaletteAsset.Get(PaletteColor.RobotBody);
            var dark = PaletteAsset.Get(PaletteColor.MetalDark);
            var mb = new MeshBuilder();
            // Every part has negative y, so the arm hangs down from its shoulder pivot.
            mb.Add(Primitives.Cylinder(0.05f, 0.045f, 0.24f, 6, dark, true, true).Translate(new Vector3(0, -0.26f, 0)));
            mb.Add(Primitives.Icosphere(0.06f, 0, body).Translate(new Vector3(0, -0.28f, 0)));
            mb.Add(Primitives.Cylinder(0.055f, 0.05f, 0.22f, 6, body, true, true).Translate(new Vector3(0, -0.52f, 0)));
            mb.Add(Primitives.BeveledBox(new Vector3(0.09f, 0.11f, 0.07f), 0.015f, dark).Translate(new Vector3(0, -0.58f, 0f)));
            return mb;
        }

        public static MeshBuilder BuildLeg()
        {
            var body = PaletteAsset.Get(PaletteColor.RobotBody);
            var dark = PaletteAsset.Get(PaletteColor.MetalDark);
            var mb = new MeshBuilder();
            mb.Add(Primitives.Icosphere(0.065f, 0, dark));
            mb.Add(Primitives.Cylinder(0.065f, 0.06f, 0.27f, 6, dark, true, true).Translate(new Vector3(0, -0.30f, 0)));
            // The foot box is moved 0.04 forward along +z, the robot's facing.
            mb.Add(Primitives.BeveledBox(new Vector3(0.14f, 0.07f, 0.24f), 0.02f, body)
                .Translate(new Vector3(0f, -0.325f, 0.04f)));
            return mb;
        }

        /// <summary>First-person arm.</summary>
        public static MeshBuilder BuildFirstPersonArm()
        {
            var body = PaletteAsset.Get(PaletteColor.RobotBody);
            var dark = PaletteAsset.Get(PaletteColor.MetalDark);
            var mb = new MeshBuilder();
            mb.Add(Primitives.Cylinder(0.05f, 0.045f, 0.30f, 7, body, true, true)
                .Rotate(new Vector3(90, 0, 0)));
            mb.Add(Primitives.Cylinder(0.052f, 0.052f, 0.03f, 7, dark, true, true)
                .Rotate(new Vector3(90, 0, 0)).Translate(new Vector3(0, 0, 0.22f)));
            mb.Add(Primitives.BeveledBox(new Vector3(0.10f, 0.045f, 0.09f), 0.012f, dark)
                .Translate(new Vector3(0, 0, 0.34f)));
            // Three fingers at x -0.03, 0 and 0.03. The separate box after them, turned -40° and
            // set at x -0.06, forms a thumb.
            for (int i = 0; i < 3; i++) // fingers
                mb.Add(Primitives.Box(new Vector3(0.022f, 0.022f, 0.07f), body)
                    .Translate(new Vector3(-0.03f + i * 0.03f, -0.005f, 0.415f)));
            mb.Add(Primitives.Box(new Vector3(0.022f, 0.022f, 0.05f), body)
                .Rotate(new Vector3(0, -40, 0)).Translate(new Vector3(-0.06f, 0f, 0.35f)));
            return mb;
        }
    }
}
