/*
 * Builds fuel pickup meshes in three variants. Kindling and planks draw their counts, sizes and
 * placements from an Rng seeded by the caller, so one seed always gives the same pickup, while the
 * briquette is fixed. Every part uses PickupSurface except the briquette's seams, which get a
 * brighter surface. Each method appends its parts to a Shape and wraps it in a new MeshBuilder.
 */
using UnityEngine;

namespace LastRide.ProcGen.Models
{
    /// <summary>Fuel pickups in three tiers: a bundle of kindling, a few planks, and a briquette.</summary>
    public static class FuelModels
    {
        /// <summary>Surface shared by every fuel pickup.</summary>
        public static readonly Surface PickupSurface = new Surface(0f, 0.12f);

        public static MeshBuilder BuildKindling(int seed)
        {
            var rng = new Rng(seed);
            Color light = PaletteAsset.Get(PaletteColor.WoodLight);
            Color dark = PaletteAsset.Get(PaletteColor.WoodDark);
            var shape = new Shape();
            // The twig count comes from Range(5, 8). Each twig is a four-sided tapering cylinder,
            // light or dark by index parity.
            int count = rng.Range(5, 8);
            for (int i = 0; i < count; i++)
            {
                float length = rng.Range(0.4f, 0.6f);
                // Shifted down by half its length so it pivots about its middle when the
                // orientation below turns it close to 90 degrees, to lie along z.
                var twig = Primitives.Cylinder(rng.Range(0.018f, 0.030f), 0.015f, length, 4, i % 2 == 0 ? light : dark, PickupSurface, true, true)
                    .Translate(new Vector3(0, -length * 0.5f, 0));
                Quaternion orient = Quaternion.Euler(90f + rng.Range(-12f, 12f), rng.Range(-25f, 25f), 0f);
                // Small offsets keep the twigs bunched within ±0.06 in x and between 0.04 and 0.10
                // in height.
                var at = new Vector3(rng.Range(-0.06f, 0.06f), 0.04f + rng.Range(0f, 0.06f), rng.Range(-0.03f, 0.03f));
                shape.Append(twig, Matrix4x4.TRS(at, orient, Vector3.one));
            }
            // a twist of scrap tied around them: something is holding the bundle together
            shape.Append(Primitives.Torus(0.07f, 0.008f, 8, 3, PaletteAsset.Get(PaletteColor.Fabric), PickupSurface),
                Matrix4x4.TRS(new Vector3(0, 0.07f, 0), Quaternion.Euler(90f, 0, 0), new Vector3(1f, 1f, 0.8f)));
            return new MeshBuilder().Add(shape);
        }

        public static MeshBuilder BuildPlanks(int seed)
        {
            var rng = new Rng(seed);
            Color light = PaletteAsset.Get(PaletteColor.WoodLight);
            Color dark = PaletteAsset.Get(PaletteColor.WoodDark);
            var shape = new Shape();
            // The plank count comes from Range(2, 4). Each plank is 0.035 thick, and they stack
            // 0.037 apart starting at 0.02, leaving a 0.002 gap between boards.
            int count = rng.Range(2, 4);
            for (int i = 0; i < count; i++)
            {
                var plank = Primitives.Box(new Vector3(0.16f, 0.035f, rng.Range(0.75f, 0.95f)), i % 2 == 0 ? light : dark, PickupSurface);
                // Each plank is jittered by up to 0.008 from its own fork.
                Deform.Jitter(plank, rng.Fork(i), 0.008f);
                shape.Append(plank, Matrix4x4.TRS(new Vector3(rng.Range(-0.03f, 0.03f), 0.02f + i * 0.037f, 0),
                    Quaternion.Euler(0, rng.Range(-10f, 10f), 0), Vector3.one));
            }
            return new MeshBuilder().Add(shape);
        }

        public static MeshBuilder BuildBriquette()
        {
            Color stone = PaletteAsset.Get(PaletteColor.RockDark);
            Color seam = PaletteAsset.Get(PaletteColor.WarmGlow);
            var shape = new Shape();
            // The seams are 0.115 by 0.165, slightly larger than this 0.11 by 0.16 block, so they
            // stand 0.0025 proud of its faces and stay visible. At x = -0.07, 0 and 0.07 they stay
            // within its 0.13 half-length.
            var block = Primitives.BeveledBox(new Vector3(0.26f, 0.11f, 0.16f), 0.02f, stone, PickupSurface);
            // Raising the block by half its 0.11 height sets it on the ground.
            shape.Append(block, Matrix4x4.Translate(new Vector3(0, 0.055f, 0)));
            // three glowing seams across the block
            foreach (var x in new[] { -0.07f, 0f, 0.07f })
                shape.Append(Primitives.Box(new Vector3(0.012f, 0.115f, 0.165f), seam, new Surface(0f, 0.35f)),
                    Matrix4x4.Translate(new Vector3(x, 0.055f, 0)));
            return new MeshBuilder().Add(shape);
        }
    }
}
