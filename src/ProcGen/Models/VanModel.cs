/*
 * Builds three separate meshes from palette-coloured primitives in the van's local space: the
 * body, a single wheel and the glowing windows. Ground is y = 0, and the cab, headlights and front
 * bumper sit at positive z. The public points share that space. Wheel arches use the wheel points,
 * the window glow uses Size, and BuildWheel makes one wheel to place at each wheel point. Most
 * parts use the NoSnow surface, the roof trim uses Default, and the headlights and windows use
 * Glow.
 */
using UnityEngine;

namespace LastRide.ProcGen.Models
{
    /// <summary>
    /// Procedural van built from primitives: chassis, body, cab with a sloped roof, side
    /// door, rear door, window frames, bumpers, headlights, chimney and wheel arches. The
    /// wheels and the glowing night windows are separate meshes.
    /// </summary>
    public static class VanModel
    {
        /// <summary>
        /// Also the y of every wheel point, so the wheels rest on y = 0.
        /// </summary>
        public const float WheelRadius = 0.42f;
        public const float WheelWidth = 0.30f;

        public static MeshBuilder BuildBody()
        {
            var rust = PaletteAsset.Get(PaletteColor.Rust);
            var metal = PaletteAsset.Get(PaletteColor.MetalDark);
            // Multiplying a Color scales alpha too, so alpha is set back to 1.
            var frost = PaletteAsset.Get(PaletteColor.Ice) * 0.55f;
            frost.a = 1f;
            var warm = PaletteAsset.Get(PaletteColor.WarmGlow);
            // Same alpha reset as frost.
            var rubber = rust * 0.9f; rubber.a = 1f;
            Surface plain = Surface.NoSnow;
            var b = new MeshBuilder();

            // Chassis frame.
            b.Add(Primitives.Box(new Vector3(1.7f, 0.25f, 4.3f), metal, plain)
                .Translate(new Vector3(0f, 0.48f, 0.05f)));

            // Main body box + a roof trim strip; vertical ribs along both sides.
            b.Add(Primitives.BeveledBox(new Vector3(2f, 1.75f, 2.9f), 0.08f, rust, plain)
                .Translate(new Vector3(0f, 1.425f, -0.75f)));
            // 4 cm wider and longer than the body and centred at 2.33. It covers the body's top
            // edge at 2.3 (1.425 + 1.75 / 2).
            b.Add(Primitives.BeveledBox(new Vector3(2.04f, 0.08f, 2.94f), 0.03f, rubber, Surface.Default)
                .Translate(new Vector3(0f, 2.33f, -0.75f)));
            // Three ribs per side at z -1.9, -1.3 and -0.7, at x ±1.01, just outside the body's
            // half-width of 1.
            for (int w = 0; w < 3; w++)
            {
                float zc = -1.9f + w * 0.6f;
                foreach (float side in new[] { -1f, 1f })
                    b.Add(Primitives.Box(new Vector3(0.03f, 1.5f, 0.06f), rubber, plain)
                        .Translate(new Vector3(side * 1.01f, 1.4f, zc)));
            }

            // Cab nose with a sloped roof.
            b.Add(Primitives.BeveledBox(new Vector3(1.9f, 0.6f, 1.6f), 0.08f, rust, plain)
                .Translate(new Vector3(0f, 0.85f, 1.5f)));
            // Kept as a Shape so it can be painted before it is added.
            Shape cap = Primitives.Wedge(new Vector3(1.86f, 0.6f, 0.9f), rust, plain)
                .Translate(new Vector3(0f, 1.45f, 1.15f));
            // Frost tint on the forward-up and side faces of the slope.
            Deform.PaintWhere(cap, n => n.z > 0.3f && n.y > 0.3f, frost);
            // Faces whose normal points mostly sideways.
            Deform.PaintWhere(cap, n => Mathf.Abs(n.x) > 0.9f, frost);
            b.Add(cap);

            // Side door.
            b.Add(Primitives.Box(new Vector3(0.02f, 0.55f, 0.75f), metal, plain)
                .Translate(new Vector3(-0.96f, 0.88f, 1.1f)));
            // Rear door.
            b.Add(Primitives.Box(new Vector3(1.2f, 1.4f, 0.02f), rubber, plain)
                .Translate(new Vector3(0f, 1.35f, -2.21f)));
            // Window frames on both sides.
            foreach (float side in new[] { -1f, 1f })
                b.Add(Primitives.Box(new Vector3(0.03f, 0.6f, 0.9f), metal, plain)
                    .Translate(new Vector3(side * 1.005f, 1.6f, -0.9f)));

            // Front and rear bumpers.
            b.Add(Primitives.Box(new Vector3(1.95f, 0.18f, 0.15f), metal, plain)
                .Translate(new Vector3(0f, 0.62f, 2.35f)));
            // Mirrors the front bumper at the rear, z -2.27.
            b.Add(Primitives.Box(new Vector3(1.95f, 0.18f, 0.15f), metal, plain)
                .Translate(new Vector3(0f, 0.62f, -2.27f)));

            // Headlights.
            foreach (float x in new[] { -0.68f, 0.68f })
            {
                // A 90° turn about x points the cylinder's axis along z, so the lamp faces
                // forward.
                Shape headlight = Primitives.Cylinder(0.11f, 0.11f, 0.06f, 8, warm, Surface.Glow(0.6f));
                b.Add(headlight.Rotate(new Vector3(90f, 0f, 0f))
                    .Translate(new Vector3(x, 0.92f, 2.29f)));
            }

            // Chimney pipe and its cap.
            b.Add(Primitives.Cylinder(0.09f, 0.09f, 0.55f, 7, metal, plain)
                .Translate(new Vector3(0.6f, 2.37f, -1.7f)));
            // Radius narrows from 0.17 to 0.02, giving a tapered cap above the pipe.
            b.Add(Primitives.Cylinder(0.17f, 0.02f, 0.1f, 7, metal, plain)
                .Translate(new Vector3(0.6f, 2.88f, -1.7f)));

            // Wheel arches above the four wheels.
            foreach (Vector3 wl in new[] { WheelFrontLeft, WheelFrontRight,
                                            WheelRearLeft, WheelRearRight })
                b.Add(Primitives.Box(new Vector3(0.36f, 0.08f, 1.0f), metal, plain)
                    .Translate(new Vector3(wl.x, 0.93f, wl.z)));

            // Wheels and windows are not included. They come from the other builders.
            return b;
        }

        public static MeshBuilder BuildWheel()
        {
            var tire = PaletteAsset.Get(PaletteColor.MetalDark);
            var rim = PaletteAsset.Get(PaletteColor.Concrete);
            // The cylinder's axis starts along y, as the upright chimney shows. The 90° z rotation
            // at the end lays it along x, so the wheel faces sideways.
            Shape r = Primitives.Cylinder(WheelRadius, WheelRadius, WheelWidth, 10, tire,
                    Surface.NoSnow)
                .Translate(new Vector3(0f, -0.15f, 0f));
            // The wheel hub sticking out of the side.
            r.Append(Primitives.Cylinder(0.2f, 0.2f, WheelWidth + 0.02f, 6, rim, Surface.NoSnow)
                .Translate(new Vector3(0f, -0.16f, 0f)));
            r.Rotate(new Vector3(0f, 0f, 90f));
            return new MeshBuilder().Add(r);
        }

        public static MeshBuilder BuildWindow()
        {
            var warm = PaletteAsset.Get(PaletteColor.WarmGlow);
            var b = new MeshBuilder();
            // Night windows: warm light from inside on both sides.
            foreach (float side in new[] { -1f, 1f })
                b.Add(Primitives.Box(new Vector3(0.02f, 0.5f, 0.8f), warm, Surface.Glow(1f))
                    .Translate(new Vector3(side * (Size.x / 2f + 0.02f), 1.6f, -0.9f)));
            return b;
        }

        /// <summary>
        /// Wheels sit at x ±0.92, with front axle z 1.55 and rear axle z -1.35. The arches in
        /// BuildBody use the same x and z.
        /// </summary>
        public static readonly Vector3 WheelFrontLeft = new Vector3(-0.92f, WheelRadius, 1.55f);
        public static readonly Vector3 WheelFrontRight = new Vector3(0.92f, WheelRadius, 1.55f);
        public static readonly Vector3 WheelRearLeft = new Vector3(-0.92f, WheelRadius, -1.35f);
        public static readonly Vector3 WheelRearRight = new Vector3(0.92f, WheelRadius, -1.35f);
        /// <summary>
        /// On the ground at x -1.6, beyond the left side (half-width 1), level with the side door
        /// at z 1.1.
        /// </summary>
        public static readonly Vector3 ExitPoint = new Vector3(-1.6f, 0f, 1.1f);
        /// <summary>
        /// On the side door's plane (x -0.96, z 1.1), at roughly door height.
        /// </summary>
        public static readonly Vector3 DoorPoint = new Vector3(-1f, 1.1f, 1.1f);
        public static readonly Vector3 StoveLightPoint = new Vector3(0f, 1.45f, -0.9f);
        /// <summary>Upper end of the chimney.</summary>
        public static readonly Vector3 ChimneyTop = new Vector3(0.6f, 2.98f, -1.7f);
        /// <summary>
        /// Overall extent. BuildWindow uses its x to place the glow.
        /// </summary>
        public static readonly Vector3 Size = new Vector3(2f, 2.4f, 4.7f);
    }
}
