using System.Collections.Generic;
using UnityEngine;

namespace LastRide.ProcGen.Models
{
    /// <summary>An opening in a wall: rect in the wall's own (u, v) plane.
    /// Doors reach the ground (y0 = 0 or below).</summary>
    public struct Opening
    {
        public float x0, x1, y0, y1;

        public Opening(float x0, float x1, float y0, float y1)
        {
            this.x0 = x0;
            this.x1 = x1;
            this.y0 = y0;
            this.y1 = y1;
        }

        /// <summary>
        /// y0 = −1 lies below the wall's base at 0, so the cut removes the column right down to the
        /// ground.
        /// </summary>
        public static Opening Door(float center, float width, float height) =>
            new Opening(center - width * 0.5f, center + width * 0.5f, -1f, height);

        public static Opening Window(float center, float width, float sill, float top) =>
            new Opening(center - width * 0.5f, center + width * 0.5f, sill, top);
    }

    /// <summary>
    /// Shared construction kit for the city. Builds along a wall span with
    /// jagged roof edges and per-column heights. Coordinate convention for
    /// walls: a wall runs along +X — callers position/rotate the returned shape.
    /// </summary>
    public static class BuildingKit
    {
        /// <summary>
        /// A solid wall along +X, y 0..<paramref name="height"/>,
        /// with openings cut by splitting the span into boxes per column;
        /// the top edge gets per-column heights from smooth noise so roofs read
        /// as damaged rather than flat. No rng = flat.
        /// </summary>
        public static Shape Wall(float length, float height, float thickness,
            IList<Opening> openings, Color color, Surface surface,
            Rng jagged = null, float jaggedDepth = 0f, float pieceLength = 0.35f)
        {
            // The noise seed and the offset are both drawn from the rng, and the order of these
            // draws fixes the result for a given rng.
            var noise = jagged != null ? new Noise3((int)jagged.NextUInt()) : null;
            float seed = jagged != null ? jagged.Range(0f, 100f) : 0f;
            var shape = new Shape();
            openings = openings ?? System.Array.Empty<Opening>();
            // Column boundaries: span edges, every opening edge, plus fine
            // segments when jagged so the top line has resolution to damage.
            var xs = new List<float> { 0f, length };
            foreach (var o in openings)
            {
                // Clamped so an opening that overhangs the span adds no columns outside 0..length.
                xs.Add(Mathf.Clamp(o.x0, 0f, length));
                xs.Add(Mathf.Clamp(o.x1, 0f, length));
            }
            if (jagged != null)
            {
                // At least one piece. For example, length 3.5 with pieceLength 0.35 gives 10
                // columns.
                int fine = Mathf.Max(1, Mathf.RoundToInt(length / pieceLength));
                for (int i = 1; i < fine; i++) xs.Add(length * i / fine);
            }
            xs.Sort();
            for (int s = 0; s < xs.Count - 1; s++)
            {
                float a = xs[s], b = xs[s + 1];
                // Coinciding boundaries, such as an opening edge landing on a fine split, give
                // zero-width columns that are skipped.
                if (b - a < 0.001f) continue;
                float mid = (a + b) * 0.5f;
                float top = height;
                if (noise != null)
                {
                    // Damage is strongest toward the middle of the span and
                    // fades near its ends.
                    float raw = 0.5f + 0.5f * noise.Fbm(new Vector3(mid * 0.55f + seed, 0f, 0f),
                        2, 2f, 0.5f);
                    float favorMiddle = Mathf.Sin(Mathf.Clamp01(mid / length) * Mathf.PI);
                    // The top never drops below 0.3, whatever jaggedDepth is.
                    top = Mathf.Max(0.3f, height - Mathf.Clamp01(raw * 1.3f) * jaggedDepth *
                        Mathf.Lerp(0.15f, 1f, favorMiddle));
                }
                // Subtract opening rects from the column's y range.
                var segs = new List<Vector2> { new Vector2(0f, top) }; // (y0, y1)
                foreach (var o in openings)
                {
                    // Every opening edge is a column boundary, so testing the midpoint puts each
                    // column wholly inside or wholly outside an opening.
                    if (mid <= o.x0 || mid >= o.x1) continue;
                    var next = new List<Vector2>();
                    foreach (var seg in segs)
                    {
                        // Each Vector2 holds (bottom, top) in x and y. Parts that miss the opening
                        // are kept whole.
                        if (o.y1 <= seg.x || o.y0 >= seg.y)
                        {
                            next.Add(seg);
                            continue;
                        }
                        // A window splits a part into a piece below the sill and a piece above the
                        // top.
                        if (o.y0 > seg.x) next.Add(new Vector2(seg.x, o.y0));
                        if (o.y1 < seg.y) next.Add(new Vector2(o.y1, seg.y));
                    }
                    segs = next;
                }
                foreach (Vector2 seg in segs)
                {
                    float segH = seg.y - seg.x;
                    // Drops slivers shorter than 0.02.
                    if (segH < 0.02f) continue;
                    var box = Primitives.Box(new Vector3(b - a, segH, thickness), color, surface);
                    shape.Append(box,
                        Matrix4x4.Translate(new Vector3(mid, seg.x + segH * 0.5f, 0f)));
                }
            }
            return shape;
        }

        /// <summary>Wall from point A to B (built along +X, then rotated about Y
        /// onto the horizontal direction from A to B).</summary>
        public static Shape WallBetween(Vector3 from, Vector3 to, float height, float thickness,
            IList<Opening> openings, Color color, Surface surface, Rng jagged = null,
            float jaggedDepth = 0f)
        {
            Vector3 d = to - from;
            // Height difference is ignored, so the wall always stands on from.y.
            d.y = 0f;
            Shape s = Wall(d.magnitude, height, thickness, openings, color, surface, jagged, jaggedDepth);
            // Negating z is needed because positive yaw turns +X toward −Z. For d = (0, 0, 5), yaw
            // = −90°, which maps +X onto +Z.
            float yaw = Mathf.Atan2(-d.z, d.x) * Mathf.Rad2Deg;
            return s.Transform(Matrix4x4.TRS(from, Quaternion.Euler(0f, yaw, 0f), Vector3.one));
        }

        /// <summary>
        /// A pitched roof of two tilted slabs meeting over the center line
        /// (running along Z) above the eave height, with overhang.
        /// </summary>
        public static Shape GableRoof(float width, float length, float eaveHeight,
            float pitchDeg, float thickness, float overhang, Color color)
        {
            var shape = new Shape();
            float half = width * 0.5f + overhang;
            float pitch = pitchDeg * Mathf.Deg2Rad;
            // Dividing by cos(pitch) makes each slab's horizontal footprint cover half the width
            // plus the overhang.
            float slabW = half / Mathf.Cos(pitch);
            // Rise is measured over the half-width without overhang. Width 8 at 30° gives 4 × tan
            // 30° ≈ 2.31.
            float rise = width * 0.5f * Mathf.Tan(pitch);
            foreach (float side in new[] { -1f, 1f })
            {
                var slab = Primitives.Box(new Vector3(slabW, thickness, length + overhang * 2f),
                    color, Surface.Default);
                Vector3 center = new Vector3(side * half * 0.5f,
                    eaveHeight + rise - Mathf.Tan(pitch) * half * 0.5f + thickness * 0.5f, 0f);
                shape.Append(slab, Matrix4x4.TRS(center,
                    Quaternion.Euler(0f, 0f, -side * pitchDeg), Vector3.one));
            }
            return shape;
        }

        /// <summary>Triangular gable end (extruded) for a roof's flank.</summary>
        public static Shape Gable(float width, float eaveHeight, float pitchDeg,
            float thickness, Color color, Surface surface)
        {
            // Same rise as GableRoof for equal width and pitch, so the gable end meets the slabs.
            float rise = width * 0.5f * Mathf.Tan(pitchDeg * Mathf.Deg2Rad);
            var prof = new[]
            {
                new Vector2(-width * 0.5f, eaveHeight),
                new Vector2(width * 0.5f, eaveHeight),
                new Vector2(0f, eaveHeight + rise),
            };
            return Primitives.ExtrudeConvex(prof, thickness, color, surface);
        }

        /// <summary>A raised concrete slab floor/landing.</summary>
        public static Shape Floor(float width, float length, float height, Color color)
        {
            // Raised by half its height so the slab rests on y = 0 with its top at height.
            return Primitives.Box(new Vector3(width, height, length), color, Surface.NoSnow)
                .Translate(new Vector3(0f, height * 0.5f, 0f));
        }
    }
}
