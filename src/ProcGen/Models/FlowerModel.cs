/*
 * Builds one growth stage of a flower from a single growth value clamped to 0 to 1. That value is
 * mapped into four overlapping, smoothstepped stage factors for the stem, sepals, petals and
 * bloom. Each part's size, angle or glow follows its factor, so rebuilding with a rising growth
 * value animates the flower. A caller may pass a MeshBuilder to rebuild into; it is cleared and
 * returned. BuildMound gives the bare snow plot and does not depend on growth.
 */
using UnityEngine;

namespace LastRide.ProcGen.Models
{
    /// <summary>A flower that grows from a bare stem to an open bloom with a glowing heart as growth goes from 0 to 1.</summary>
    public static class FlowerModel
    {
        public const float StemLength = 0.24f;
        public const int PetalCount = 6;

        public static MeshBuilder BuildFlower(float growth, MeshBuilder reuse = null)
        {
            growth = Mathf.Clamp01(growth);
            // Both a supplied builder and a fresh one are cleared, so the result holds only this
            // stage.
            var shape = reuse ?? new MeshBuilder();
            shape.Clear();
            Color stemColor = PaletteAsset.Get(PaletteColor.Pine);
            Color sepalColor = Color.Lerp(stemColor, PaletteAsset.Get(PaletteColor.WoodLight), 0.25f);
            Color petalColor = PaletteAsset.Get(PaletteColor.WarmGlow);
            Color fibreColor = PaletteAsset.Get(PaletteColor.BeaconLight);
            Surface flat = Surface.NoSnow;

            // InverseLerp clamps, and the stage windows overlap. At growth 0.5, stemT is 1, sepalT
            // is smoothstep(0.714) ≈ 0.80, petalT is smoothstep(0.2) = 0.104 and fibreT is 0.
            float stemT = Smooth(Mathf.InverseLerp(0f, 0.4f, growth));
            float sepalT = Smooth(Mathf.InverseLerp(0.25f, 0.6f, growth));
            float petalT = Smooth(Mathf.InverseLerp(0.45f, 0.7f, growth));
            float fibreT = Smooth(Mathf.InverseLerp(0.65f, 1f, growth));

            float length = Mathf.Max(0.001f, StemLength * stemT);
            // At growth 0 the cleared builder comes back empty.
            if (stemT <= 0.001f) return shape;

            // stem: thin tapered ribbon, slightly curved
            var stem = Primitives.Cylinder(0.009f, 0.006f, length, 5, stemColor, flat, true, true);
            Deform.Bend(stem, 14f * stemT, length);
            shape.Add(stem);

            // bud: where the stem top ends
            float bend = 14f * stemT * Mathf.Deg2Rad;
            // Treats the stem as a circular arc of length L turning through bend radians toward
            // +x, with radius L / bend. At full growth, 14 degrees ≈ 0.244 rad and L = 0.24 give a
            // tip near (0.029, 0.238, 0).
            Vector3 top = bend > 0.0001f ? new Vector3(length / bend * (1 - Mathf.Cos(bend)), length / bend * Mathf.Sin(bend), 0f) : new Vector3(0, length, 0);
            // A negative angle about z leans the up axis toward +x, so the petals and heart follow
            // the bent tip.
            Quaternion tilt = Quaternion.Euler(0f, 0f, -14f * stemT);

            // sepals: two small green bracts clasping around the stem
            if (sepalT > 0.001f)
            {
                var sepalProfile = new[] { new Vector2(0f, 0f), new Vector2(0.032f, 0.05f), new Vector2(0f, 0.12f), new Vector2(-0.032f, 0.05f) };
                for (int i = 0; i < 2; i++)
                {
                    var sepal = Primitives.ExtrudeConvex(sepalProfile, 0.003f, sepalColor, flat);
                    float yaw = i * 180f + 30f;
                    float outward = Mathf.Lerp(10f, 62f, sepalT);
                    // Sepals sit low on the stem, at 0.035 and 0.055, on opposite sides at yaw 30
                    // and 210. They open from 10 to 62 degrees and scale with sepalT.
                    shape.Add(sepal, Matrix4x4.TRS(new Vector3(0, 0.035f + i * 0.02f, 0f), Quaternion.Euler(0f, yaw, 0f) * Quaternion.Euler(outward, 0f, 0f), Vector3.one * sepalT));
                }
            }

            // petals: pointed wedges opening out of the bud, with a glowing heart in the middle
            if (petalT > 0.001f)
            {
                var petalProfile = new[] { new Vector2(0f, 0f), new Vector2(0.026f, 0.034f), new Vector2(0.016f, 0.075f), new Vector2(-0.016f, 0.075f), new Vector2(-0.026f, 0.034f) };
                // Spread and final size follow fibreT, not petalT. At growth 0.7, petalT is 1 but
                // fibreT ≈ 0.055, so the petals are about 0.53 of full size and open only about 12
                // degrees.
                float spread = Mathf.Lerp(8f, 78f, fibreT);
                float scale = Mathf.Lerp(0.5f, 1f, fibreT) * petalT;
                // higher glow the more it has come into bloom
                var petalSurface = new Surface(0f, Mathf.Lerp(0.05f, 0.35f, fibreT));
                for (int i = 0; i < PetalCount; i++)
                {
                    var petal = Primitives.ExtrudeConvex(petalProfile, 0.0025f, petalColor, petalSurface);
                    // Applied right to left: open by spread about x, turn to one of six 60-degree
                    // slots, then lean with the stem tip.
                    Quaternion orient = tilt * Quaternion.Euler(0f, i * 60f, 0f) * Quaternion.Euler(spread, 0f, 0f);
                    shape.Add(petal, Matrix4x4.TRS(top, orient, Vector3.one * scale));
                }

                var gem = Primitives.Icosphere(0.016f, 1, fibreColor, new Surface(0f, Mathf.Lerp(0.2f, 0.8f, fibreT)));
                // Lifted 0.004 along the tilted axis and scaled by petalT, so the heart appears
                // together with the petals.
                shape.Add(gem, Matrix4x4.TRS(top + tilt * new Vector3(0f, 0.004f, 0f), tilt, Vector3.one * petalT));
            }
            return shape;
        }

        /// <summary>The empty plot: bare snow.</summary>
        public static MeshBuilder BuildMound()
        {
            var shape = Primitives.Icosphere(0.5f, 2, PaletteAsset.Get(PaletteColor.Snow));
            Deform.NoiseAlongNormal(shape, new Noise3(2026), amplitude: 0.08f, frequency: 3f, octaves: 2);
            // Noise is applied before this scale, so the bumps flatten with the sphere to 0.45 in
            // radius and 0.09 in height. The -0.06 drop then sinks its lower part below the
            // origin.
            shape.Scale(new Vector3(0.9f, 0.18f, 0.9f)).Translate(new Vector3(0f, -0.06f, 0f));
            return new MeshBuilder().Add(shape);
        }

        /// <summary>
        /// Smoothstep, 3t² - 2t³: 0 and 1 map to themselves with zero slope, and 0.5 stays 0.5.
        /// </summary>
        private static float Smooth(float t) => t * t * (3f - 2f * t);
    }
}
