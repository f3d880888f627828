/*
 * Builds simple flat-faceted meshes as Shape objects. Every primitive has a short overload that
 * passes Surface.Default. The full overload adds vertex positions to a new Shape, then adds
 * triangles and quads by vertex index, each with an outward direction vector, a color and a
 * surface. BeveledBox and Icosphere cache indices so that faces meeting at a point reuse one
 * vertex. Cylinder caps, grid cells and extrusion caps ask NewGroup for a group and pass it to
 * every triangle of that piece. Each call returns a fresh Shape, and no state is kept between
 * calls.
 */
using UnityEngine;

namespace LastRide.ProcGen
{
    public static class Primitives
    {
        // Flat-shaded box centred at the origin.
        public static Shape Box(Vector3 size, Color color)
            { return Box(size, color, Surface.Default); }

        /// <summary>
        /// The box has eight shared corners and six quads; each quad's four corners all share one
        /// fixed sign bit.
        /// </summary>
        public static Shape Box(Vector3 size, Color color, Surface surface)
        {
            var s = new Shape();
            // Half extents place the box symmetrically about the origin, so size (2,4,6) spans x
            // -1..1, y -2..2 and z -3..3.
            Vector3 h = size * 0.5f;

            // 8 corners as bitmask: bit0=+x, bit1=+y, bit2=+z
            int[] v = new int[8];
            // Corner i takes a sign per axis from its bits: for example i=6 (binary 110) becomes
            // (-h.x, +h.y, +h.z).
            for (int i = 0; i < 8; i++)
                v[i] = s.AddVertex(new Vector3((i & 1) == 0 ? -h.x : h.x,
                                               (i & 2) == 0 ? -h.y : h.y,
                                               (i & 4) == 0 ? -h.z : h.z));

            // The -x face uses the corners with bit0 clear (0,2,4,6), and each following line
            // picks the four corners for its own axis and sign.
            s.AddQuadFacing(v[0], v[2], v[6], v[4], Vector3.left,    color, surface); // -x
            s.AddQuadFacing(v[1], v[5], v[7], v[3], Vector3.right,   color, surface); // +x
            s.AddQuadFacing(v[0], v[4], v[5], v[1], Vector3.down,    color, surface); // -y
            s.AddQuadFacing(v[2], v[3], v[7], v[6], Vector3.up,      color, surface); // +y
            s.AddQuadFacing(v[0], v[1], v[3], v[2], Vector3.back,    color, surface); // -z
            s.AddQuadFacing(v[4], v[6], v[7], v[5], Vector3.forward, color, surface); // +z
            return s;
        }

        // Box with beveled edges and corners: 8 corner triangles + 12 edge quads + 6 faces.
        public static Shape BeveledBox(Vector3 size, float bevel, Color color)
            { return BeveledBox(size, bevel, color, Surface.Default); }

        /// <summary>
        /// The mesh has 24 vertices, three per octant, one pushed out along each axis. It has 6
        /// face quads, 12 edge quads and 8 corner triangles, all indexing those shared vertices.
        /// </summary>
        public static Shape BeveledBox(Vector3 size, float bevel, Color color, Surface surface)
        {
            Vector3 h = size * 0.5f;
            // The bevel is capped at 99% of the smallest half extent so that h - bevel stays
            // positive and the flat faces keep some area; size (2,1,4) gives h (1,0.5,2) and a
            // maximum bevel of 0.495.
            bevel = Mathf.Clamp(bevel, 0f, Mathf.Min(h.x, Mathf.Min(h.y, h.z)) * 0.99f);
            // A negative bevel, or one that is too small to see, falls back to the eight-vertex
            // plain box.
            if (bevel <= 1e-4f) return Box(size, color, surface);

            // Outer coordinate on the vertex's own axis, inner coordinate (h - bevel) elsewhere.
            // Vertex slot = axis*8 + octant.
            var s = new Shape();
            // Maps a slot key to its vertex index, so each of the 24 slots is added once however
            // many faces ask for it.
            var idx = new System.Collections.Generic.Dictionary<int, int>();
            int Key(int axis, int sx, int sy, int sz)
            {
                // For example axis 1 with signs (+,-,+) gives 8 + 1 + 0 + 4 = 13; keys run from 0
                // to 23.
                return axis * 8 + (sx > 0 ? 1 : 0) + (sy > 0 ? 2 : 0) + (sz > 0 ? 4 : 0);
            }
            int V(int axis, int sx, int sy, int sz)
            {
                int k = Key(axis, sx, sy, sz);
                if (idx.TryGetValue(k, out int found)) return found;
                // With h=(1,1,1) and bevel 0.2, V(0,1,-1,1) is (1,-0.8,0.8): the outer value on x
                // and inset values on y and z.
                var p = new Vector3(sx * (axis == 0 ? h.x : h.x - bevel),
                                    sy * (axis == 1 ? h.y : h.y - bevel),
                                    sz * (axis == 2 ? h.z : h.z - bevel));
                int id = s.AddVertex(p);
                idx[k] = id;
                return id;
            }
            int[] octs = { -1, 1 };

            // 6 faces: outer grid on the face's axis, inner grid elsewhere.
            foreach (int a in octs)
            {
                // Each face quad uses the four vertices owned by the face's axis, with the other
                // two signs stepping through their four combinations.
                s.AddQuadFacing(V(0,a,-1,-1), V(0,a,1,-1), V(0,a,1,1), V(0,a,-1,1), new Vector3(a, 0, 0), color, surface);
                s.AddQuadFacing(V(1,-1,a,-1), V(1,1,a,-1), V(1,1,a,1), V(1,-1,a,1), new Vector3(0, a, 0), color, surface);
                s.AddQuadFacing(V(2,-1,-1,a), V(2, 1,-1,a), V(2,1,1,a), V(2,-1,1,a), new Vector3(0, 0, a), color, surface);
            }
            // 12 edges: shared-axis coords reference the flat face vertices so mesh stays welded.
            foreach (int sX in octs)
                foreach (int sZ in octs)
                {
                    // The second loop sign fills the y slot here, so this quad joins the x-owned
                    // and y-owned vertices along the edge that runs in z. Its facing (sX, sZ, 0)
                    // points diagonally out.
                    s.AddQuadFacing(V(0,sX,sZ,-1), V(0,sX,sZ, 1), V(1,sX,sZ, 1), V(1,sX,sZ,-1),
                        new Vector3(sX, sZ, 0), color, surface);
                    // Joins the x-owned and z-owned vertices along the edge that runs in y.
                    s.AddQuadFacing(V(0,sX,-1,sZ), V(0,sX, 1,sZ), V(2,sX, 1,sZ), V(2,sX,-1,sZ),
                        new Vector3(sX, 0, sZ), color, surface);
                    // Joins the y-owned and z-owned vertices along the edge that runs in x.
                    s.AddQuadFacing(V(1,-1,sX,sZ), V(1, 1,sX,sZ), V(2, 1,sX,sZ), V(2,-1,sX,sZ),
                        new Vector3(0, sX, sZ), color, surface);
                }
            // 8 corners.
            foreach (int sX in octs)
                foreach (int sY in octs)
                    foreach (int sZ in octs)
                        s.AddTriangleFacing(V(0,sX,sY,sZ), V(1,sX,sY,sZ), V(2,sX,sY,sZ),
                            new Vector3(sX, sY, sZ), color, surface);
            // Each corner triangle joins the three vertices of one octant and faces along that
            // octant's diagonal.
            return s;
        }

        // Triangular prism. Height along Y, depth along Z; the slope rises toward -Z.
        public static Shape Wedge(Vector3 size, Color color)
            { return Wedge(size, color, Surface.Default); }

        /// <summary>
        /// Six vertices: a, b, c, d form the bottom at y = -h.y, and e, f form the top ridge above
        /// the -z edge. There is no top face and no +z face; the slope runs from the ridge down to
        /// the bottom's +z edge.
        /// </summary>
        public static Shape Wedge(Vector3 size, Color color, Surface surface)
        {
            var s = new Shape();
            Vector3 h = size * 0.5f;
            int a = s.AddVertex(new Vector3(-h.x, -h.y, -h.z));
            int b = s.AddVertex(new Vector3( h.x, -h.y, -h.z));
            int c = s.AddVertex(new Vector3( h.x, -h.y,  h.z));
            int d = s.AddVertex(new Vector3(-h.x, -h.y,  h.z));
            int e = s.AddVertex(new Vector3(-h.x,  h.y, -h.z));
            int f = s.AddVertex(new Vector3( h.x,  h.y, -h.z));
            // The slope runs along (0, -size.y, size.z), and this vector has zero dot product with
            // it, so it points up and toward +z. For size (1,2,4) it is (0,4,2).
            var slopeNormal = new Vector3(0f, size.z, size.y);
            s.AddQuadFacing(a, b, c, d, Vector3.down, color, surface);
            s.AddQuadFacing(a, e, f, b, Vector3.back, color, surface);
            s.AddQuadFacing(e, d, c, f, slopeNormal, color, surface);
            s.AddTriangleFacing(a, d, e, Vector3.left, color, surface);
            s.AddTriangleFacing(b, f, c, Vector3.right, color, surface);
            return s;
        }

        // Cylinder along Y with its base at y=0 (so legs/posts sit on the ground).
        // Each side is a flat facet; a near-zero top radius gives a cone.
        public static Shape Cylinder(float radiusBottom, float radiusTop, float height,
                                     int sides, Color color, bool capBottom = true, bool capTop = true)
            { return Cylinder(radiusBottom, radiusTop, height, sides, color, Surface.Default, capBottom, capTop); }

        public static Shape Cylinder(float radiusBottom, float radiusTop, float height,
                                     int sides, Color color, Surface surface,
                                     bool capBottom = true, bool capTop = true)
        {
            // Fewer than three sides would not enclose any volume, so sides are raised to at least
            // 3.
            sides = Mathf.Max(3, sides);
            var s = new Shape();
            // A top radius at or below 1e-4 collapses the top ring into a single apex vertex; the
            // top array then stays null.
            bool cone = radiusTop <= 1e-4f;
            var bottom = new int[sides];
            var top = cone ? null : new int[sides];
            for (int i = 0; i < sides; i++)
            {
                // Ring vertices start on +x and step evenly around; with 4 sides the angles are 0,
                // 90, 180 and 270 degrees.
                float a = i * Mathf.PI * 2f / sides;
                var dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                bottom[i] = s.AddVertex(dir * radiusBottom);
                if (!cone) top[i] = s.AddVertex(dir * radiusTop + Vector3.up * height);
            }
            // The apex index is -1 when no cone is made and is then never read.
            int apex = cone ? s.AddVertex(Vector3.up * height) : -1;
            for (int i = 0; i < sides; i++)
            {
                int j = (i + 1) % sides;
                // Each facet's normal uses the angle halfway between its two ring vertices, so it
                // points at the middle of the flat side.
                float mid = (i + 0.5f) * Mathf.PI * 2f / sides;
                var n = new Vector3(Mathf.Cos(mid), 0f, Mathf.Sin(mid));
                // The normal tilts up when the shape narrows toward the top: bottom radius 1, top
                // 0.5 and height 1 give n.y = 0.5. The height floor keeps a zero height from
                // dividing by zero.
                n.y = (radiusBottom - radiusTop) / Mathf.Max(height, 1e-4f);
                if (cone)
                    s.AddTriangleFacing(bottom[i], bottom[j], apex, n, color, surface);
                else
                    s.AddQuadFacing(bottom[i], bottom[j], top[j], top[i], n, color, surface);
            }
            if (capBottom) AddCap(s, bottom, Vector3.zero, Vector3.down, color, surface);
            // A cone has no top ring, so the top cap is skipped even when capTop is true.
            if (capTop && !cone) AddCap(s, top, Vector3.up * height, Vector3.up, color, surface);
            return s;
        }

        // Triangle fan for a cap. Uses a group so sides.Length triangles stay one faceted cap.
        // The single cap vertex is shared across triangles — fine visually since it's a flat disc.
        static void AddCap(Shape s, int[] ring, Vector3 center, Vector3 normal, Color color, Surface surface)
        {
            // Each cap adds its own centre vertex and one triangle per ring vertex, wrapping back
            // to ring[0] at the end.
            int c = s.AddVertex(center);
            int g = s.NewGroup();
            for (int i = 0; i < ring.Length; i++)
                s.AddTriangleFacing(c, ring[i], ring[(i + 1) % ring.Length], normal, color, surface, g);
        }

        // Icosphere (subdivided icosahedron projected onto the sphere).
        // subdivisions 1 = 80 faces, 2 = 320, 3 = 1280.
        public static Shape Icosphere(float radius, int subdivisions, Color color)
            { return Icosphere(radius, subdivisions, color, Surface.Default); }

        public static Shape Icosphere(float radius, int subdivisions, Color color, Surface surface)
        {
            // The golden ratio places the twelve icosahedron vertices. Normalizing puts them on
            // the unit sphere, and the radius is applied only at the end.
            float t = (1f + Mathf.Sqrt(5f)) / 2f;
            var verts = new System.Collections.Generic.List<Vector3>
            {
                new Vector3(-1,  t, 0), new Vector3( 1,  t, 0), new Vector3(-1, -t, 0), new Vector3( 1, -t, 0),
                new Vector3(0, -1,  t), new Vector3(0,  1,  t), new Vector3(0, -1, -t), new Vector3(0,  1, -t),
                new Vector3( t, 0, -1), new Vector3( t, 0,  1), new Vector3(-t, 0, -1), new Vector3(-t, 0,  1)
            };
            for (int i = 0; i < verts.Count; i++) verts[i] = verts[i].normalized;

            // These are the 20 icosahedron faces, as index triples into verts.
            var tris = new System.Collections.Generic.List<int>
            {
                0,11,5, 0,5,1, 0,1,7, 0,7,10, 0,10,11, 1,5,9, 5,11,4, 11,10,2, 10,7,6, 7,1,8,
                3,9,4, 3,4,2, 3,2,6, 3,6,8, 3,8,9, 4,9,5, 2,4,11, 6,2,10, 8,6,7, 9,8,1
            };

            // Subdivisions are clamped to 0..4. Each level splits every triangle into four, so the
            // count goes 20, 80, 320, 1280 and at most 5120.
            for (int level = 0; level < Mathf.Clamp(subdivisions, 0, 4); level++)
            {
                // The cache is rebuilt each level because the edges are those of the current
                // triangle list.
                var cache = new System.Collections.Generic.Dictionary<long, int>();
                int Mid(int a, int b)
                {
                    // The smaller index goes in the high 32 bits, so (3,5) and (5,3) both give
                    // (3<<32)|5 and neighbouring triangles share one midpoint.
                    long k = a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;
                    if (cache.TryGetValue(k, out int found)) return found;
                    // Normalizing the chord midpoint moves it back onto the unit sphere.
                    verts.Add(((verts[a] + verts[b]) * 0.5f).normalized);
                    found = verts.Count - 1;
                    cache[k] = found;
                    return found;
                }
                var next = new System.Collections.Generic.List<int>(tris.Count * 4);
                for (int i = 0; i < tris.Count; i += 3)
                {
                    int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                    int ab = Mid(a, b), bc = Mid(b, c), ca = Mid(c, a);
                    // Three corner triangles and one centre triangle follow the parent's vertex
                    // order a, b, c.
                    next.AddRange(new[] { a, ab, ca, b, bc, ab, c, ca, bc, ab, bc, ca });
                }
                tris = next;
            }

            var s = new Shape();
            // The triangles below pass tris indices straight to the shape, so they rely on the
            // shape's indices following the order of verts.
            foreach (var v in verts) s.AddVertex(v * radius);
            for (int i = 0; i < tris.Count; i += 3)
            {
                // The mean of three unit vectors on one triangle points away from the sphere's
                // centre.
                Vector3 n = (verts[tris[i]] + verts[tris[i + 1]] + verts[tris[i + 2]]) / 3f; // outward-facing centroid
                s.AddTriangleFacing(tris[i], tris[i + 1], tris[i + 2], n, color, surface);
            }
            return s;
        }

        // Capsule along Y: cylinder of the given total height, hemispheres of `radius` on each end.
        public static Shape Capsule(float radius, float height, int sides, int hemisphereRings, Color color)
            { return Capsule(radius, height, sides, hemisphereRings, color, Surface.Default); }

        public static Shape Capsule(float radius, float height, int sides, int hemisphereRings, Color color, Surface surface)
        {
            sides = Mathf.Max(3, sides);
            hemisphereRings = Mathf.Max(1, hemisphereRings);
            // cyl is half the length of the straight section. Height 3 with radius 0.5 gives cyl
            // 1, so the tips sit at ±1.5. Any height up to 2·radius gives cyl 0, which makes a
            // sphere of the given radius.
            float cyl = Mathf.Max(0f, height * 0.5f - radius);
            var s = new Shape();
            var rings = new System.Collections.Generic.List<int[]>();

            void Ring(float y, float r)
            {
                var ring = new int[sides];
                for (int i = 0; i < sides; i++)
                {
                    float a = i * Mathf.PI * 2f / sides;
                    ring[i] = s.AddVertex(new Vector3(Mathf.Cos(a) * r, y, Mathf.Sin(a) * r));
                }
                rings.Add(ring);
            }

            // Outward normal: the vertex minus the nearest point on the core segment's y range.
            Vector3 Outward(Vector3 v) => v - new Vector3(0, Mathf.Clamp(v.y, -cyl, cyl), 0);

            // The angle p runs from just above the south pole up to the equator (i equals the ring
            // count gives p = 0); two rings give -45° and 0°.
            for (int i = 1; i <= hemisphereRings; i++) // bottom bulge: skip the pole (bottom cap)
            {
                float p = -Mathf.PI * 0.5f + i * (Mathf.PI * 0.5f / hemisphereRings);
                Ring(-cyl + Mathf.Sin(p) * radius, Mathf.Cos(p) * radius);
            }
            for (int i = 0; i < hemisphereRings; i++) // top bulge: skip the pole (top cap) and the duplicate equator when cyl=0
            {
                // When cyl is 0 the top equator would land exactly on the bottom's last ring, so
                // it is skipped. With hemisphereRings 1 this leaves a single equator ring and two
                // cone fans.
                if (i == 0 && cyl <= 1e-4f) continue;
                float p = i * (Mathf.PI * 0.5f / hemisphereRings);
                Ring(cyl + Mathf.Sin(p) * radius, Mathf.Cos(p) * radius);
            }
            // The poles sit at ±(cyl + radius). They are added after all rings, so the rings keep
            // their order from bottom to top.
            int bottom = s.AddVertex(new Vector3(0, -cyl - radius, 0));
            int topC = s.AddVertex(new Vector3(0, cyl + radius, 0));

            for (int i = 0; i < sides; i++)
            {
                int j = (i + 1) % sides;
                int[] first = rings[0], last = rings[rings.Count - 1];
                s.AddTriangleFacing(bottom, first[i], first[j], Vector3.down, color, surface);
                // The vertex order is reversed compared with the bottom fan, matching the opposite
                // facing.
                s.AddTriangleFacing(topC, last[j], last[i], Vector3.up, color, surface);
                for (int r = 0; r < rings.Count - 1; r++)
                {
                    int[] a = rings[r], b = rings[r + 1];
                    // The band's centre minus the nearest point on the core segment is horizontal
                    // along the straight section and radial from ±cyl on the hemispheres.
                    Vector3 center = (s.Vertices[a[i]] + s.Vertices[a[j]] + s.Vertices[b[i]] + s.Vertices[b[j]]) * 0.25f;
                    s.AddQuadFacing(a[i], a[j], b[j], b[i], Outward(center), color, surface);
                }
            }
            return s;
        }

        // Torus lying in the XZ plane, centred at the origin.
        public static Shape Torus(float majorRadius, float minorRadius, int segments, int sides, Color color)
            { return Torus(majorRadius, minorRadius, segments, sides, color, Surface.Default); }

        public static Shape Torus(float majorRadius, float minorRadius, int segments, int sides,
                                  Color color, Surface surface)
        {
            segments = Mathf.Max(3, segments);
            sides = Mathf.Max(3, sides);
            var s = new Shape();
            var idx = new int[segments, sides];
            for (int i = 0; i < segments; i++)
            {
                float u = i * Mathf.PI * 2f / segments;
                var c = new Vector3(Mathf.Cos(u), 0, Mathf.Sin(u));
                for (int j = 0; j < sides; j++)
                {
                    float v = j * Mathf.PI * 2f / sides;
                    // Tube angle v = 0 is the outermost point (distance majorRadius + minorRadius
                    // from the Y axis), and 90° is the top of the tube.
                    Vector3 p = c * (majorRadius + Mathf.Cos(v) * minorRadius) + Vector3.up * (Mathf.Sin(v) * minorRadius);
                    idx[i, j] = s.AddVertex(p);
                }
            }
            for (int i = 0; i < segments; i++)
            {
                int i2 = (i + 1) % segments;
                float u = (i + 0.5f) * Mathf.PI * 2f / segments;
                // This point is on the tube's core circle, at the quad's mid angle, so center -
                // axis points away from the tube core.
                Vector3 axis = new Vector3(Mathf.Cos(u), 0, Mathf.Sin(u)) * majorRadius;
                for (int j = 0; j < sides; j++)
                {
                    int j2 = (j + 1) % sides;
                    Vector3 center = (s.Vertices[idx[i, j]] + s.Vertices[idx[i2, j]]
                                        + s.Vertices[idx[i2, j2]] + s.Vertices[idx[i, j2]]) * 0.25f;
                    s.AddQuadFacing(idx[i, j], idx[i2, j], idx[i2, j2], idx[i, j2], center - axis, color, surface);
                }
            }
            return s;
        }

        // Subdivided ground plane on XZ, normals up. Alternating per-cell triangle diagonal so the
        // surface doesn't show a uniform crease grid in one direction.
        public static Shape Grid(float sizeX, float sizeZ, int cellsX, int cellsZ, Color color)
            { return Grid(sizeX, sizeZ, cellsX, cellsZ, color, Surface.Default); }

        public static Shape Grid(float sizeX, float sizeZ, int cellsX, int cellsZ, Color color, Surface surface)
        {
            cellsX = Mathf.Max(1, cellsX);
            cellsZ = Mathf.Max(1, cellsZ);
            var s = new Shape();
            // There are (cellsX+1)·(cellsZ+1) vertices, spanning -size/2 to +size/2 on each axis,
            // and cells share their edge vertices.
            var v = new int[cellsX + 1, cellsZ + 1];
            for (int x = 0; x <= cellsX; x++)
                for (int z = 0; z <= cellsZ; z++)
                    v[x, z] = s.AddVertex(new Vector3((x / (float)cellsX - 0.5f) * sizeX, 0f,
                                                      (z / (float)cellsZ - 0.5f) * sizeZ));
            for (int x = 0; x < cellsX; x++)
                for (int z = 0; z < cellsZ; z++)
                {
                    // Each cell gets its own group, which is passed to both of its triangles.
                    int g = s.NewGroup();
                    // Cells alternate like a checkerboard: even cells split along (x,z)-(x+1,z+1),
                    // and odd cells along (x+1,z)-(x,z+1).
                    if (((x + z) & 1) == 0)
                    {
                        s.AddTriangleFacing(v[x, z], v[x + 1, z], v[x + 1, z + 1], Vector3.up, color, surface, g);
                        s.AddTriangleFacing(v[x, z], v[x + 1, z + 1], v[x, z + 1], Vector3.up, color, surface, g);
                    }
                    else
                    {
                        s.AddTriangleFacing(v[x, z], v[x + 1, z], v[x, z + 1], Vector3.up, color, surface, g);
                        s.AddTriangleFacing(v[x + 1, z], v[x + 1, z + 1], v[x, z + 1], Vector3.up, color, surface, g);
                    }
                }
            return s;
        }

        // Prism from a convex polygon in the local XY plane, extruded along Z by ±depth/2 and
        // centred at the origin. To build concave silhouettes, place several convex extrusions overlapping.
        public static Shape ExtrudeConvex(Vector2[] polygon, float depth, Color color)
            { return ExtrudeConvex(polygon, depth, color, Surface.Default); }

        public static Shape ExtrudeConvex(Vector2[] polygon, float depth, Color color, Surface surface)
        {
            int n = polygon.Length;
            var s = new Shape();
            // An input with fewer than three points yields an empty Shape rather than an
            // exception.
            if (n < 3) return s;

            float z = depth * 0.5f;
            // This is the plain mean of the points. For a convex polygon it lies inside, so each
            // edge midpoint minus it points out of the side.
            var centroid = Vector2.zero;
            foreach (var p in polygon) centroid += p;
            centroid /= n;

            var back = new int[n];  // z-, faces -Z
            var front = new int[n]; // z+, faces +Z
            for (int i = 0; i < n; i++)
            {
                back[i] = s.AddVertex(new Vector3(polygon[i].x, polygon[i].y, -z));
                front[i] = s.AddVertex(new Vector3(polygon[i].x, polygon[i].y, z));
            }
            int gBack = s.NewGroup(), gFront = s.NewGroup();
            // Fan from v0 for both caps.
            for (int i = 1; i < n - 1; i++)
            {
                s.AddTriangleFacing(back[0], back[i], back[i + 1], Vector3.back, color, surface, gBack);
                s.AddTriangleFacing(front[0], front[i], front[i + 1], Vector3.forward, color, surface, gFront);
            }
            for (int i = 0; i < n; i++)
            {
                int j = (i + 1) % n;
                Vector2 mid = (polygon[i] + polygon[j]) * 0.5f - centroid;
                // Side quads reuse the cap vertices, and each side's facing is its edge midpoint
                // pushed away from the centroid in the XY plane.
                s.AddQuadFacing(back[i], back[j], front[j], front[i],
                    new Vector3(mid.x, mid.y, 0f), color, surface);
            }
            return s;
        }
    }
}
