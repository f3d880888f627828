/*
 * Builds the landmark beacon as independent mesh builders: the stepped tower body, its glowing
 * light rows and lantern head, the lift cab, and an outlying station with lit windows. The tier
 * radius and height tables are the single source of geometry. TierBase, RadiusAt, LightRowHeight,
 * TowerTop and LiftTop all derive from them, so the separately built pieces line up without
 * passing data between calls. Each Build method only reads static values and palette colors, so
 * they can be called in any order and any number of times.
 */
using UnityEngine;

namespace LastRide.ProcGen.Models
{
    /// <summary>
    /// The landmark: a tall stepped concrete relay tower with a bright
    /// lantern at the top. Local origin at the tile center, base on
    /// the ground.
    /// </summary>
    public static class BeaconModel
    {
        public const int Sides = 8;
        /// <summary>
        /// Tiers run bottom to top, and each array index pairs a radius with a height; both arrays
        /// must stay the same length. The squat first tier is drawn in dark rock as a plinth.
        /// </summary>
        static readonly float[] TierRadius = { 6.0f, 4.8f, 3.8f, 2.9f };
        static readonly float[] TierHeight = { 2.0f, 13.0f, 11.0f, 9.0f };

        /// <summary>
        /// Sums the heights of the tiers below tier i, giving its base height. The results are 0,
        /// 2, 15 and 24, and passing the tier count gives the stack top of 35.
        /// </summary>
        static float TierBase(int i)
        {
            float y = 0f;
            for (int k = 0; k < i; k++) y += TierHeight[k];
            return y;
        }

        public static float TowerTop => TierBase(TierRadius.Length);
        public const int LightRows = 8;
        public static readonly float LanternHeight = 4.0f;
        /// <summary>
        /// With the current tables this is 35 + 4 + 4 = 43. The extra 4 sits above the lantern and
        /// covers the roof cap.
        /// </summary>
        public static float TotalHeight => TowerTop + LanternHeight + 4f;
        /// <summary>
        /// The socket sits just outside the 6.0 plinth radius on the +Z face. BuildTower uses its z
        /// for the socket plate and rail frame.
        /// </summary>
        public static readonly Vector3 SocketPoint = new Vector3(0f, 1.25f, 6.9f);
        public static readonly Vector3 LiftBottom = new Vector3(0f, 1.0f, 6.9f);

        /// <summary>Top of the service lift tower.</summary>
        public static Vector3 LiftTop => new Vector3(0f, TowerTop - 1f, TierRadius[3] + 0.9f);
        /// <summary>
        /// The centre lies half a lantern above TowerTop, at y = 37 with the current tables.
        /// </summary>
        public static Vector3 LanternCenter => new Vector3(0f, TowerTop + LanternHeight * 0.5f, 0f);

        /// <summary>Height of beacon light row i (evenly spread down the tower).</summary>
        public static float LightRowHeight(int i) => Mathf.Lerp(3.5f, TowerTop - 2.5f, i / (float)(LightRows - 1));

        /// <summary>Tower radius at height y (stepped setbacks, slight taper).</summary>
        public static float RadiusAt(float y)
        {
            // Searches from the top tier down, so the first tier whose base is at or below y wins.
            // Heights below the ground fall through to the plinth radius.
            for (int i = TierRadius.Length - 1; i >= 0; i--)
            {
                if (y >= TierBase(i))
                {
                    // f is clamped, so heights above the stack keep the top tier's tapered radius,
                    // 2.9 × 0.94 = 2.726. Example: y = 20 falls in tier 2 (base 15), so f = 5/11 ≈
                    // 0.45 and the radius is about 3.70.
                    float f = Mathf.Clamp01((y - TierBase(i)) / TierHeight[i]);
                    return Mathf.Lerp(TierRadius[i], TierRadius[i] * 0.94f, f);
                }
            }
            return TierRadius[0];
        }

        /// <summary>Tower stack, gallery and lift rails (the glowing lantern head
        /// is built separately). Local origin at base center.</summary>
        public static MeshBuilder BuildTower()
        {
            // PaletteAsset supplies the colours, so recolouring the palette changes every part
            // without touching this geometry.
            Color concrete = PaletteAsset.Get(PaletteColor.Concrete);
            Color steel = PaletteAsset.Get(PaletteColor.MetalDark);
            Color rockDark = PaletteAsset.Get(PaletteColor.RockDark);

            var parts = new Shape();
            // Tier drums (octagonal).
            for (int i = 0; i < TierRadius.Length; i++)
            {
                float baseY = TierBase(i);
                {
                    var drum = Primitives.Cylinder(TierRadius[i], TierRadius[i] * 0.94f,
                        TierHeight[i], Sides, i == 0 ? rockDark : concrete);
                    // Every octagonal part is turned by the same 22.5°, half of a 45° side step,
                    // so drums, bands, deck and lantern share one face orientation.
                    drum.Rotate(new Vector3(0, 22.5f, 0));
                    // The translation puts each drum at its tier base. The drums therefore stack
                    // without gaps because TierBase is the running sum of the heights below.
                    parts.Append(drum, Matrix4x4.Translate(new Vector3(0, baseY, 0)));
                }
                if (i > 0)
                {
                    // Dark setback band between tiers, overlapping both drums.
                    var band = Primitives.Cylinder(TierRadius[i] + 0.35f, TierRadius[i] + 0.35f,
                        0.4f, Sides, steel);
                    band.Rotate(new Vector3(0, 22.5f, 0));
                    parts.Append(band,
                        Matrix4x4.Translate(new Vector3(0, baseY - 0.2f, 0)));
                }
            }
            // The deck, posts and cap are stacked from this height. BuildLantern uses the same top
            // + 0.4 offset, so the glowing head fills the space between the deck and the cap.
            float top = TowerTop;
            // Gallery deck around the lantern.
            var deck = Primitives.Cylinder(3.6f, 3.6f, 0.4f, Sides, steel);
            deck.Rotate(new Vector3(0, 22.5f, 0));
            parts.Append(deck, Matrix4x4.Translate(new Vector3(0, top, 0)));

            // Gallery posts.
            for (int p = 0; p < Sides; p++)
            {
                // The posts sit at 22.5° plus multiples of 45° on a 2.2 ring, just outside the 2.1
                // radius of the lantern head built in BuildLantern.
                float a = (p * 45f + 22.5f) * Mathf.Deg2Rad;
                parts.Append(Primitives.Box(new Vector3(0.25f, LanternHeight, 0.25f), steel),
                    Matrix4x4.Translate(new Vector3(Mathf.Cos(a) * 2.2f, top + 0.4f + LanternHeight * 0.5f,
                        Mathf.Sin(a) * 2.2f)));
            }
            // Lantern roof cap.
            var lantern = Primitives.Cylinder(2.8f, 0.3f, 3.6f, Sides, steel);
            lantern.Rotate(new Vector3(0, 22.5f, 0));
            parts.Append(lantern, Matrix4x4.Translate(new Vector3(0, top + 0.4f + LanternHeight, 0)));

            // Vertical rails up each tier + setback step slabs between tiers.
            for (int i = 0; i < TierRadius.Length; i++)
            {
                float baseY = TierBase(i);
                float r = TierRadius[i] + 0.25f;
                // A pair of rails at x = ±0.6 climbs the +Z face of each tier, 0.25 outside that
                // tier's base radius.
                foreach (float ox in new[] { -0.6f, 0.6f })
                    parts.Append(Primitives.Box(new Vector3(0.12f, TierHeight[i], 0.18f), steel),
                        Matrix4x4.Translate(new Vector3(ox, baseY + TierHeight[i] * 0.5f, r)));
                if (i > 0)
                {
                    // Each slab spans the ledge between the lower and upper radius plus 0.4. For
                    // tier 1 that gives a depth of 6.0 − 4.8 + 0.4 = 1.6, centred at z = 5.4 +
                    // 0.25 = 5.65.
                    parts.Append(Primitives.Box(
                        new Vector3(1.4f, 0.2f, TierRadius[i - 1] - TierRadius[i] + 0.4f), steel),
                        Matrix4x4.Translate(new Vector3(0, baseY,
                            (TierRadius[i - 1] + TierRadius[i]) * 0.5f + 0.25f)));
                }
            }
            // Lift socket plate + short rail frame on the +Z face.
            parts.Append(Primitives.BeveledBox(new Vector3(1.4f, 1f, 1f), 0.08f, concrete),
                Matrix4x4.Translate(new Vector3(0, 0.5f, SocketPoint.z)));
            parts.Append(Primitives.Cylinder(0.32f, 0.42f, 0.22f, 8, steel, Surface.NoSnow),
                Matrix4x4.Translate(new Vector3(0, 1.0f, SocketPoint.z)));
            // The two frame posts run from y = 0 to 3.2. The 1.85-wide crossbar above them covers
            // the outer edges of both posts at ±0.92.
            foreach (float ox in new[] { -0.85f, 0.85f })
                parts.Append(Primitives.Box(new Vector3(0.14f, 3.2f, 0.14f), steel),
                    Matrix4x4.Translate(new Vector3(ox, 1.6f, SocketPoint.z)));
            parts.Append(Primitives.Box(new Vector3(1.85f, 0.16f, 0.3f), steel),
                Matrix4x4.Translate(new Vector3(0, 3.25f, SocketPoint.z)));
            return new MeshBuilder().Add(parts);
        }

        /// <summary>One light row (8 glowing emitter faces at a given height).</summary>
        public static MeshBuilder BuildLightRow(int row)
        {
            Color glow = PaletteAsset.Get(PaletteColor.BeaconLight);
            float y = LightRowHeight(row);
            // Scaling by cos(π/8), about 0.924, turns an octagon's corner radius into the distance
            // to the middle of a flat side. The extra 0.03 lifts the emitters just off that face.
            // Row 0 at y = 3.5 gives about 4.77 × 0.924 + 0.03 ≈ 4.43.
            float r = RadiusAt(y) * Mathf.Cos(Mathf.PI / 8f) + 0.03f;
            var mb = new MeshBuilder();
            for (int o = 0; o < Sides; o++)
            {
                float ang = o * 45f;
                // Rotating by the negative angle swings the local +X axis around the ring. That
                // keeps each box's thin 0.12 side pointing radially outward.
                var rot = Quaternion.Euler(0f, -ang, 0f);
                Vector3 pos = rot * new Vector3(r, 0f, 0f) + Vector3.up * y;
                mb.Add(Primitives.Box(new Vector3(0.12f, 0.7f, 0.9f), glow,
                        Surface.Glow(1f)), Matrix4x4.TRS(pos, rot, Vector3.one));
            }
            return mb;
        }

        /// <summary>Lantern head (glowing octagonal drum) above the tower.
        /// Local origin at the tower base (see BuildTower).</summary>
        public static MeshBuilder BuildLantern()
        {
            Color glow = PaletteAsset.Get(PaletteColor.BeaconLight);
            // The head is given the glow surface, while the tower's deck, posts and cap are not.
            // It is a separate builder so it can be handled apart from the tower.
            var head = Primitives.Cylinder(2.1f, 2.1f, LanternHeight, Sides, glow, Surface.Glow(1f));
            head.Rotate(new Vector3(0, 22.5f, 0));
            // The head starts on top of the 0.4-thick gallery deck, measured from the tower base
            // origin.
            return new MeshBuilder().Add(head.Translate(new Vector3(0, TowerTop + 0.4f, 0)));
        }

        /// <summary>Lift cab: platform, corner posts and roof.</summary>
        public static MeshBuilder BuildLiftCage()
        {
            Color steel = PaletteAsset.Get(PaletteColor.MetalDark);
            Color pole = PaletteAsset.Get(PaletteColor.RobotBody);
            var parts = new Shape();
            // The origin is the centre of the floor plate. The four posts at x = ±0.5 and z =
            // ±0.35 rise 0.9 to the roof plate.
            parts.Append(Primitives.Box(new Vector3(1.1f, 0.08f, 0.8f), steel, Surface.NoSnow));
            foreach (float ox in new[] { -0.5f, 0.5f })
                foreach (float oz in new[] { -0.35f, 0.35f })
                    parts.Append(Primitives.Box(new Vector3(0.05f, 0.9f, 0.05f), pole, Surface.NoSnow),
                        Matrix4x4.Translate(new Vector3(ox, 0.45f, oz)));
            parts.Append(Primitives.Box(new Vector3(1.1f, 0.06f, 0.8f), steel, Surface.NoSnow),
                Matrix4x4.Translate(new Vector3(0, 0.9f, 0)));
            return new MeshBuilder().Add(parts);
        }

        public static MeshBuilder BuildStation()
        {
            Color concrete = PaletteAsset.Get(PaletteColor.Concrete);
            Color steel = PaletteAsset.Get(PaletteColor.MetalDark);
            Color rust = PaletteAsset.Get(PaletteColor.Rust);
            var parts = new Shape();
            // Long low main building.
            parts.Append(Primitives.BeveledBox(new Vector3(12f, 6f, 8f), 0.15f, concrete),
                Matrix4x4.Translate(new Vector3(0f, 3f, 0f)));
            // Roof slab.
            parts.Append(Primitives.Box(new Vector3(12.6f, 0.4f, 8.6f), steel),
                Matrix4x4.Translate(new Vector3(0, 6.2f, 0)));
            // Entrance door panel.
            parts.Append(Primitives.Box(new Vector3(3f, 3.6f, 0.1f), steel, Surface.NoSnow),
                Matrix4x4.Translate(new Vector3(-2.5f, 1.8f, 4.02f)));
            // Three tall tanks behind the building, each with a cap and a pipe stub.
            for (int i = 0; i < 3; i++)
            {
                // Only the middle of the three tanks is rust coloured. The tanks sit at x = −4, 0
                // and 4, behind the back wall at z = −4.
                Color tank = i == 1 ? rust : steel;
                var drum = Primitives.Cylinder(1.4f, 1.4f, 5.0f, 10, tank);
                parts.Append(drum, Matrix4x4.Translate(new Vector3(-4f + i * 4f, 0f, -6f)));
                parts.Append(Primitives.Cylinder(1.45f, 0.4f, 0.8f, 10, steel),
                        Matrix4x4.Translate(new Vector3(-4f + i * 4f, 5f, -6f)));
                parts.Append(Primitives.Box(new Vector3(0.4f, 0.4f, 1.6f), steel),
                        Matrix4x4.Translate(new Vector3(-4f + i * 4f, 3.5f, -4.4f)));
            }
            // Tall chimney/stack.
            parts.Append(Primitives.Cylinder(0.8f, 0.6f, 14f, 8, concrete),
                Matrix4x4.Translate(new Vector3(4.5f, 0, 1.5f)));
            parts.Append(Primitives.Cylinder(0.75f, 0.75f, 0.4f, 8, steel),
                Matrix4x4.Translate(new Vector3(4.5f, 13.6f, 1.5f)));
            // Pipe run from the station towards the beacon.
            float run = -StationOffset.x - 6f - 5f;
            parts.Append(Primitives.Box(new Vector3(run, 0.5f, 0.5f), steel),
                Matrix4x4.Translate(new Vector3(6f + run * 0.5f, 4.5f, -StationOffset.z)));
            // The three supports stand at x = 6, 8.5 and 11, which are the two ends and the middle
            // of the pipe.
            for (int i = 0; i <= 2; i++)
                parts.Append(Primitives.Box(new Vector3(0.3f, 4.5f, 0.3f), steel),
                    Matrix4x4.Translate(new Vector3(6f + run * i * 0.5f, 2.25f, -StationOffset.z)));
            return new MeshBuilder().Add(parts);
        }

        /// <summary>
        /// This is a static readonly field, so it is initialised before any method runs, even
        /// though it is declared after BuildStation reads it.
        /// </summary>
        public static readonly Vector3 StationOffset = new Vector3(-16f, 0f, -2f);

        /// <summary>Glowing window panels on the station's +Z and +X walls.</summary>
        public static MeshBuilder BuildStationWindows()
        {
            Color glow = PaletteAsset.Get(PaletteColor.WarmGlow);
            var mb = new MeshBuilder();
            // These window panels sit 0.04 outside the 4.0 front wall and are spaced 2.4 apart
            // from x = −4.8 to 4.8.
            for (int i = 0; i < 5; i++)
                mb.Add(Primitives.Box(new Vector3(1.2f, 1.0f, 0.06f), glow, Surface.Glow(1f)),
                    Matrix4x4.Translate(new Vector3(-4.8f + i * 2.4f, 4.4f, 4.04f)));
            // These three panels sit 0.04 outside the x = 6 side wall, at z = −2.4, 0 and 2.4.
            for (int i = 0; i < 3; i++)
                mb.Add(Primitives.Box(new Vector3(0.06f, 1.0f, 1.2f), glow, Surface.Glow(1f)),
                    Matrix4x4.Translate(new Vector3(6.04f, 4.4f, -2.4f + i * 2.4f)));
            return mb;
        }
    }
}
