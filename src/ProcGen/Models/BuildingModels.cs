/*
 * Builds four building meshes by combining primitives with BuildingKit walls, gables and roofs
 * into a Shape. Each part is placed with a translate or TRS matrix, and the Shape is then wrapped
 * in a new MeshBuilder. The workshop and shed have fixed layouts. The shed's log pile and the
 * truck wreck use fixed Rng seeds, so they come out the same on every call, while BuildRuin varies
 * its size, openings and debris with the caller's seed. Sub-assemblies such as the bench and the
 * rack are built in their own local Shape and placed as one unit.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LastRide.ProcGen.Models
{
    /// <summary>The larger structures: workshop, shed, ruins and a truck wreck.</summary>
    public static class BuildingModels
    {
        public static readonly Vector3 WorkshopSize = new Vector3(7f, 3.2f, 9f);
        /// <summary>
        /// Its x and z place the bench in BuildWorkshop. Its y of 1.02 is not read there, but it
        /// equals the bench's 0.08 floor offset plus the slab top at 0.94, so changing either bench
        /// height means updating it by hand.
        /// </summary>
        public static readonly Vector3 WorkshopBenchTop = new Vector3(-2.1f, 1.02f, -2.5f);
        public static readonly Vector3 ShedSize = new Vector3(3.4f, 2.5f, 2.6f);
        /// <summary>
        /// Used for the workshop walls and gables, and by BuildRuin as the depth of its rafters.
        /// The shed and ruin walls pass their own thickness instead.
        /// </summary>
        private const float WallThickness = 0.16f;

        public static MeshBuilder BuildWorkshop()
        {
            Color wood = PaletteAsset.Get(PaletteColor.WoodLight);
            Color woodDark = PaletteAsset.Get(PaletteColor.WoodDark);
            Color rust = PaletteAsset.Get(PaletteColor.Rust);
            Color metal = PaletteAsset.Get(PaletteColor.MetalDark);
            Color warm = PaletteAsset.Get(PaletteColor.WarmGlow);
            Surface s = Surface.NoSnow;

            // Half extents put the origin at the floor centre: with 7 by 9, the corners sit at x =
            // ±3.5 and z = ±4.5.
            float w = WorkshopSize.x, h = WorkshopSize.y, d = WorkshopSize.z;
            float hw = w * 0.5f, hd = d * 0.5f;
            var shape = new Shape();

            // walls: wide door on the front (+z), a door and a window on the right, one window at the back, two on the left
            shape.Append(BuildingKit.WallBetween(new Vector3(-hw, 0, hd), new Vector3(hw, 0, hd), h, WallThickness,
                new[] { Opening.Door(w * 0.5f, 3.6f, 2.7f) }, wood, s));
            // The four walls run corner to corner around the building, each starting where the
            // last ended: front at +z, then this right wall from z 4.5 to -4.5, then back, then
            // left. The 2.2 and 5.5 here fall inside the 9-unit side, and w * 0.5 on the front and
            // back walls is 3.5, half the 7-unit width.
            shape.Append(BuildingKit.WallBetween(new Vector3(hw, 0, hd), new Vector3(hw, 0, -hd), h, WallThickness,
                new[] { Opening.Door(2.2f, 1.0f, 2.1f), Opening.Window(5.5f, 1.4f, 1.1f, 2.1f) }, wood, s));
            shape.Append(BuildingKit.WallBetween(new Vector3(hw, 0, -hd), new Vector3(-hw, 0, -hd), h, WallThickness,
                new[] { Opening.Window(w * 0.5f, 1.6f, 1.2f, 2.2f) }, wood, s));
            shape.Append(BuildingKit.WallBetween(new Vector3(-hw, 0, -hd), new Vector3(-hw, 0, hd), h, WallThickness,
                new[] { Opening.Window(3.0f, 1.4f, 1.1f, 2.1f), Opening.Window(6.0f, 1.4f, 1.1f, 2.1f) }, wood, s));

            // corner posts and a beam over the front door
            foreach (var x in new[] { -hw, hw })
                foreach (var z in new[] { -hd, hd })
                    shape.Append(Primitives.Box(new Vector3(0.24f, h, 0.24f), woodDark, s),
                        Matrix4x4.Translate(new Vector3(x, h * 0.5f, z)));
            // Boxes of height h lifted by h * 0.5, like the posts above, span floor to eaves. This
            // beam's 3.9 width covers the 3.6 passed for the front door, and its centre at 2.8
            // sits above the door's 2.7.
            shape.Append(Primitives.Box(new Vector3(3.9f, 0.2f, 0.24f), woodDark, s),
                Matrix4x4.Translate(new Vector3(0f, 2.8f, hd)));

            // One gable on each end wall, at z = ±4.5, given the same 28 pitch value as the roof.
            foreach (var z in new[] { -hd, hd })
                shape.Append(BuildingKit.Gable(w, h, 28f, WallThickness, wood, s), Matrix4x4.Translate(new Vector3(0, 0, z)));
            shape.Append(BuildingKit.GableRoof(w, d, h, 28f, 0.14f, 0.45f, rust));
            // Inset by 0.1, so the 6.9 by 8.9 floor sits within the wall lines. Its 0.08 thickness
            // matches the 0.08 by which the bench and rack are raised.
            shape.Append(BuildingKit.Floor(w - 0.1f, d - 0.1f, 0.08f, woodDark));

            // work bench with a vise and a lamp
            var bench = new Shape();
            // Bench space has its origin on the floor under the bench centre. The 0.86-tall legs
            // centred at 0.43 meet the underside of the 0.08 slab centred at 0.9, whose top at
            // 0.94 is the height the vise and lamp base use.
            bench.Append(Primitives.Box(new Vector3(2.4f, 0.08f, 0.8f), woodDark, s),
                Matrix4x4.Translate(new Vector3(0, 0.9f, 0f)));
            // Legs at x = ±1.1 and z = ±0.32 stay inside the 2.4 by 0.8 top, 0.1 and 0.08 in from
            // its edges.
            foreach (var x in new[] { -1.1f, 1.1f })
                foreach (var z in new[] { -0.32f, 0.32f })
                    bench.Append(Primitives.Box(new Vector3(0.08f, 0.86f, 0.08f), woodDark, s),
                        Matrix4x4.Translate(new Vector3(x, 0.43f, z)));
            bench.Append(Primitives.Box(new Vector3(2.3f, 0.05f, 0.7f), woodDark, s),
                Matrix4x4.Translate(new Vector3(0, 0.3f, 0f))); // lower shelf
            bench.Append(Primitives.Cylinder(0.12f, 0.09f, 0.18f, 8, metal, s, true, true),
                Matrix4x4.Translate(new Vector3(0.6f, 0.94f, 0.05f))); // vise
            // Tipped 55 degrees about z so the lever angles out beside the vise at x 0.6.
            bench.Append(Primitives.Cylinder(0.025f, 0.015f, 0.14f, 5, metal, s, true, true),
                Matrix4x4.TRS(new Vector3(0.71f, 1.0f, 0.05f), Quaternion.Euler(0f, 0f, -55f), Vector3.one)); // lever
            bench.Append(Primitives.Torus(0.07f, 0.01f, 8, 3, metal, s),
                Matrix4x4.TRS(new Vector3(0.6f, 1.17f, 0.05f), Quaternion.Euler(90f, 0f, 0f), Vector3.one)); // flywheel
            bench.Append(Primitives.Cylinder(0.08f, 0.08f, 0.03f, 6, metal, s, true, true),
                Matrix4x4.Translate(new Vector3(-0.8f, 0.94f, -0.15f))); // lamp base
            bench.Append(Primitives.Cylinder(0.015f, 0.015f, 0.35f, 4, metal, s, true, true),
                Matrix4x4.Translate(new Vector3(-0.8f, 0.97f, -0.15f)));
            // The lamp shade is the only bench part with a glowing surface; the rest use NoSnow.
            bench.Append(Primitives.Cylinder(0.16f, 0.06f, 0.14f, 7, warm, Surface.Glow(0.4f), true, true),
                Matrix4x4.Translate(new Vector3(-0.8f, 1.27f, -0.15f)));
            shape.Append(bench, Matrix4x4.Translate(new Vector3(WorkshopBenchTop.x, 0.08f, WorkshopBenchTop.z)));

            // plate rack against the right wall, near the tool window
            var rack = new Shape();
            // Four shelves 0.6 apart. The side panels, 2.3 tall and centred at 1.15, run from the
            // rack floor to just above the top shelf at 2.2.
            foreach (var y in new[] { 0.4f, 1.0f, 1.6f, 2.2f })
                rack.Append(Primitives.Box(new Vector3(0.5f, 0.05f, 2.0f), woodDark, s),
                    Matrix4x4.Translate(new Vector3(0, y, 0)));
            foreach (var z in new[] { -0.95f, 0.95f })
                rack.Append(Primitives.Box(new Vector3(0.5f, 2.3f, 0.06f), woodDark, s),
                    Matrix4x4.Translate(new Vector3(0, 1.15f, z)));
            rack.Append(Primitives.Box(new Vector3(0.35f, 0.3f, 0.4f), rust, s),
                Matrix4x4.Translate(new Vector3(0, 1.18f, -0.4f))); // metal sheet standing on a shelf
            rack.Append(Primitives.Cylinder(0.14f, 0.14f, 0.35f, 7, metal, s, true, true),
                Matrix4x4.Translate(new Vector3(0, 0.43f, 0.5f))); // barrel
            // The rack centre at x = 3.5 - 0.45 = 3.05 means its 0.5 width spans 2.8 to 3.3,
            // inside the right wall line at 3.5.
            shape.Append(rack, Matrix4x4.Translate(new Vector3(hw - 0.45f, 0.08f, -1.8f)));

            return new MeshBuilder().Add(shape);
        }

        /// <summary>
        /// Open-fronted lean-to: walls stand only at the back and sides, full-height posts stand at
        /// the front, and one roof slab slopes down from front to back.
        /// </summary>
        public static MeshBuilder BuildShed()
        {
            Color wood = PaletteAsset.Get(PaletteColor.WoodDark);
            Color plank = PaletteAsset.Get(PaletteColor.WoodLight);
            Color rust = PaletteAsset.Get(PaletteColor.Rust);
            Surface s = Surface.NoSnow;
            float w = ShedSize.x, h = ShedSize.y, d = ShedSize.z;
            // With h = 2.5 the eaves sit at 2.0. The walls stop there, and the 0.5 difference is
            // the rise of the single-pitch roof.
            float eaves = h - 0.5f;
            float hw = w * 0.5f, hd = d * 0.5f;
            var shape = new Shape();

            shape.Append(BuildingKit.WallBetween(new Vector3(hw, 0, -hd), new Vector3(-hw, 0, -hd), eaves, 0.1f, null, wood, s));
            foreach (var x in new[] { -hw, hw })
            {
                // The side walls are plain boxes rather than WallBetween, and they use
                // Surface.Default instead of NoSnow, as the roof does.
                shape.Append(Primitives.Box(new Vector3(0.1f, eaves, d), wood, Surface.Default),
                    Matrix4x4.Translate(new Vector3(x, eaves * 0.5f, 0f)));
                // gable fill as one flat panel per side so the gable reads as a triangle, not a shoebox
                var left = new[] { new Vector2(-hd, eaves), new Vector2(hd, eaves), new Vector2(hd, h) };
                // The profile is a right triangle from (-1.3, 2.0) to (1.3, 2.0) and up to (1.3,
                // 2.5), so it is high at +hd, where the posts reach full height. The -90 degree
                // yaw turns it into the side wall at x = ±1.7.
                shape.Append(Primitives.ExtrudeConvex(left, 0.1f, wood, s),
                    Matrix4x4.TRS(new Vector3(x, 0, 0), Quaternion.Euler(0, -90, 0), Vector3.one));
            }
            // Front posts at z = +hd, each h tall, carry the high edge of the roof.
            foreach (var x in new[] { -hw, hw })
                shape.Append(Primitives.Box(new Vector3(0.14f, h, 0.14f), wood, s), Matrix4x4.Translate(new Vector3(x, h * 0.5f, hd)));

            // sloped roof: one panel, quick and sheddy
            var pitch = Mathf.Atan2(h - eaves, d) * Mathf.Rad2Deg;
            // The slab's slope is atan2(0.5, 2.6), about 10.9 degrees. Its length is the slope run
            // sqrt(2.6² + 0.5²) ≈ 2.65 plus 0.6 of overhang, about 3.25.
            var runLen = Mathf.Sqrt(d * d + (h - eaves) * (h - eaves)) + 0.6f;
            // Centred halfway between eaves and ridge at 2.25, plus 0.06 for half the 0.1 slab
            // thickness and a small gap. The negative pitch about x lifts the +z end, matching the
            // high front.
            shape.Append(Primitives.Box(new Vector3(w + 0.5f, 0.1f, runLen), rust, Surface.Default),
                Matrix4x4.TRS(new Vector3(0, (h + eaves) * 0.5f + 0.06f, 0f), Quaternion.Euler(-pitch, 0, 0), Vector3.one));

            // log pile inside, rings showing on the ends
            var rng = new Rng(77);
            // Fixed seed 77 makes every shed's log pile identical. The layers hold 6, 5, 4 and 3
            // logs, 18 in all. Logs are 0.24 across but the layers are only 0.21 apart, so each
            // row sinks a little into the one below.
            for (int layer = 0; layer < 4; layer++)
            {
                int count = 6 - layer;
                for (int i = 0; i < count; i++)
                {
                    // Centres each row on x = 0 with 0.42 spacing, so layer 0 runs from -1.05 to
                    // 1.05. Odd layers shift by 0.05 so the logs do not stack straight.
                    float along = (i - (count - 1) * 0.5f) * 0.42f + (layer % 2) * 0.05f;
                    var log = Primitives.Cylinder(0.12f, 0.12f, 0.7f, 6, plank, s, true, true);
                    // 90 degrees about x lays each log along z with its ends facing front and
                    // back, at z = -1.15 against the back wall. The yaw adds only ±5 degrees of
                    // jitter.
                    shape.Append(log, Matrix4x4.TRS(new Vector3(along, 0.12f + layer * 0.21f, -hd + 0.15f),
                        Quaternion.Euler(90f, rng.Range(-5f, 5f), 0f), Vector3.one));
                }
            }
            return new MeshBuilder().Add(shape);
        }

        /// <summary>
        /// Every dimension, opening and piece of debris comes from one Rng stream in a fixed order
        /// of calls, so the same seed rebuilds the same ruin. Adding, removing or reordering a draw
        /// changes everything drawn after it. When stone is true the walls are Concrete and 0.28
        /// thick; otherwise they are dark wood and 0.14 thick.
        /// </summary>
        public static MeshBuilder BuildRuin(int seed, bool stone)
        {
            var rng = new Rng(seed);
            Color wallColor = stone ? PaletteAsset.Get(PaletteColor.Concrete) : PaletteAsset.Get(PaletteColor.WoodDark);
            Color inner = PaletteAsset.Get(PaletteColor.WoodDark);
            Color rust = PaletteAsset.Get(PaletteColor.Rust);
            float w = rng.Range(4.2f, 6.0f), d = rng.Range(4.0f, 5.5f);
            float h = rng.Range(2.5f, 2.9f);
            float hw = w * 0.5f, hd = d * 0.5f;
            float thickness = stone ? 0.28f : 0.14f;
            var shape = new Shape();

            // Wall i runs from corner i to corner i + 1, with the modulo closing the loop back to
            // corner 0. Wall 0 is the front, at +z.
            var corners = new[] { new Vector3(-hw, 0, hd), new Vector3(hw, 0, hd), new Vector3(hw, 0, -hd), new Vector3(-hw, 0, -hd) };
            for (int i = 0; i < 4; i++)
            {
                var start = corners[i];
                var end = corners[(i + 1) % 4];
                float len = Vector3.Distance(start, end);
                var openings = new List<Opening>();
                // The front always gets a door between 35% and 65% of its length and never a
                // window. Each other wall gets a window with 70% chance.
                if (i == 0) openings.Add(Opening.Door(len * rng.Range(0.35f, 0.65f), 1.1f, 2.0f));
                else if (rng.Chance(0.7f)) openings.Add(Opening.Window(len * rng.Range(0.3f, 0.7f), 1, 1, 1.8f));
                // The i != 0 test comes first, so the front wall makes no Chance draw here. The
                // extra opening starts at 15% of the length, and its last value, h + 1, is past
                // the wall height, where a window's is 1.8.
                if (i != 0 && rng.Chance(0.35f)) openings.Add(new Opening(len * 0.15f, len * rng.Range(0.4f, 0.6f), rng.Range(0.4f, 1f), h + 1));
                shape.Append(BuildingKit.WallBetween(start, end, h, thickness, openings.ToArray(), wallColor, Surface.Default, rng.Fork(i), rng.Range(0.6f, 1.4f)));
            }

            // a few broken rafters still standing on the long walls
            for (int r = 0; r < 3; r++)
            {
                // Each of the three rafter slots is kept with 60% chance. A skipped slot makes
                // none of its other draws, which shifts every value drawn after it.
                if (!rng.Chance(0.6f)) continue;
                // r / 2 gives 0, 0.5 and 1, so the slots sit at z = -hd + 0.6, 0 and hd - 0.6.
                float z = Mathf.Lerp(-hd + 0.6f, hd - 0.6f, r / 2f);
                // Rafters lie along x, up to the full width, with WallThickness as their depth.
                // They take the inner dark wood colour, which nothing else in this method uses.
                shape.Append(Primitives.Box(new Vector3(w * rng.Range(0.5f, 1f), 0.14f, WallThickness), inner),
                    Matrix4x4.TRS(new Vector3(rng.Range(-0.4f, 0.4f), h - 0.6f - rng.Value * 0.4f, z),
                        Quaternion.Euler(0, rng.Range(-8f, 8f), rng.Range(-10f, 10f)), Vector3.one));
            }

            // collapsed panel of roof lying across the floor
            var fallen = Primitives.Box(new Vector3(w * 0.6f, 0.12f, d * 0.55f), rust);
            // Held at 0.9 and tilted 15 to 25 degrees about x, so the panel leans across the floor
            // in the back half, at z = -0.35 hd.
            shape.Append(fallen, Matrix4x4.TRS(new Vector3(rng.Range(-0.6f, 0.6f), 0.9f, -hd * 0.35f),
                Quaternion.Euler(rng.Range(15f, 25f), rng.Range(-20f, 20f), rng.Range(-12f, 12f)), Vector3.one));

            // rubble mounds
            for (int i = 0; i < 4; i++)
            {
                // Subdivision 0 keeps each mound a coarse icosphere. Their jitter forks use
                // indices 20 to 23, distinct from the walls' 0 to 3.
                var mound = Primitives.Icosphere(rng.Range(0.15f, 0.3f), 0, wallColor);
                Deform.Jitter(mound, rng.Fork(20 + i), 0.05f);
                // Positions stay within 80% of the half extents, so the mounds land inside the
                // walls.
                var p = new Vector3(rng.Range(-hw, hw) * 0.8f, 0.05f, rng.Range(-hd, hd) * 0.8f);
                shape.Append(mound, Matrix4x4.Translate(p));
            }
            return new MeshBuilder().Add(shape);
        }

        /// <summary>
        /// Fixed seed 404 makes the wreck the same on every call. The parts are built upright
        /// around the origin, and the whole shape is tilted at the end.
        /// </summary>
        public static MeshBuilder BuildTruckWreck()
        {
            var rng = new Rng(404);
            Color rust = PaletteAsset.Get(PaletteColor.Rust);
            // Multiplying a Color by a float scales alpha too, so alpha is reset to 1 to keep the
            // darker shade opaque.
            Color rustDark = rust * 0.7f; rustDark.a = 1f;
            Color chrome = PaletteAsset.Get(PaletteColor.MetalDark);
            Color wood = PaletteAsset.Get(PaletteColor.WoodDark);
            var shape = new Shape();

            // Two frame rails, 5.8 long, run along z at x = ±0.55.
            foreach (var x in new[] { -0.55f, 0.55f })
                shape.Append(Primitives.Box(new Vector3(0.18f, 0.25f, 5.8f), chrome),
                    Matrix4x4.Translate(new Vector3(x, 0.55f, 0f)));

            // cargo: sides and back take the darker shade, the rest keeps the base colour
            var body = Primitives.BeveledBox(new Vector3(2.1f, 1.6f, 1.7f), 0.12f, rust);
            // Faces whose normal points mostly along +z or ±x take the dark shade. The 0.7 cut
            // also takes in tilted faces such as bevels, while the punching below uses 0.9 and
            // keeps to faces almost square to an axis.
            Deform.PaintWhere(body, n => n.z > 0.7f || Mathf.Abs(n.x) > 0.7f, rustDark);
            // The back is punched with amount 1.0 and the sides with 0.5, each from its own fork.
            Deform.PunchFaces(body, rng.Fork(1), 1.0f, n => n.z > 0.9f); // split the back (rust panel falling away)
            Deform.PunchFaces(body, rng.Fork(2), 0.5f, n => Mathf.Abs(n.x) > 0.9f);
            // Runs after both punches, once the body's faces are final.
            body.MakeDoubleSided(chrome);
            shape.Append(body, Matrix4x4.Translate(new Vector3(0f, 1.55f, 2f)));

            // The cab sits ahead of the box body, at z 3.3 against the body's 2.0.
            var cab = Primitives.BeveledBox(new Vector3(1.9f, 0.8f, 1.2f), 0.1f, rust);
            shape.Append(cab, Matrix4x4.Translate(new Vector3(0f, 1.1f, 3.3f)));

            // flatbed floor, still in one piece
            shape.Append(Primitives.Box(new Vector3(2.2f, 0.1f, 3.8f), wood), Matrix4x4.Translate(new Vector3(0f, 0.78f, -1f)));
            // Three side boards per side at x = ±1.08, just inside the 2.2-wide bed, at heights
            // 1.0, 1.22 and 1.44. Each survives with 70% chance, and a skipped board makes no
            // length, offset or tilt draws.
            foreach (var x in new[] { -1.08f, 1.08f })
                for (int i = 0; i < 3; i++)
                    if (!rng.Chance(0.3f)) // a plank missing or flung aside
                        shape.Append(Primitives.Box(new Vector3(0.06f, 0.18f, 3.8f * rng.Range(0.5f, 1f)), wood),
                            Matrix4x4.TRS(new Vector3(x, 1.0f + i * 0.22f, -1f + rng.Range(-0.4f, 0.4f)),
                                Quaternion.Euler(rng.Range(-3f, 3f), 0, 0), Vector3.one));

            // two wheels left on, with hubs on the opposite sides
            var tyre = new[] { new Vector3(-1.05f, 0.5f, 2.6f), new Vector3(1.05f, 0.45f, -2f) };
            // Two wheels: front-left at z 2.6 and rear-right at z -2, at slightly different
            // heights.
            foreach (var t in tyre)
            {
                // The cylinder is shifted down by half its 0.35 height to centre it about the
                // origin. It is then turned 90 degrees about z so its axis points along x, and
                // placed at the wheel position.
                var wheel = Primitives.Cylinder(0.5f, 0.5f, 0.35f, 9, chrome, true, true).Translate(new Vector3(0, -0.175f, 0));
                wheel.Rotate(new Vector3(0, 0, 90));
                shape.Append(wheel, Matrix4x4.Translate(t));
            }
            // Each hub sits on the other side from a wheel at the same z: x = 1.0 opposite -1.05,
            // and -1.0 opposite 1.05. Hubs are turned like the wheels but not re-centred.
            foreach (var t in new[] { new Vector3(1.0f, 0.35f, 2.6f), new Vector3(-1.0f, 0.3f, -2f) })
                shape.Append(Primitives.Cylinder(0.18f, 0.18f, 0.2f, 6, chrome, true, true).Rotate(new Vector3(0, 0, 90)),
                    Matrix4x4.Translate(t));

            // Tilts the whole wreck 2 degrees about x and 5 about z around the origin, after every
            // part has been placed.
            shape.Transform(Matrix4x4.Rotate(Quaternion.Euler(2f, 0f, -5f)));
            return new MeshBuilder().Add(shape);
        }
    }
}
