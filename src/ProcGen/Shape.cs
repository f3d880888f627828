using System.Collections.Generic;
using UnityEngine;

namespace LastRide.ProcGen
{
    /// <summary>
    /// Lightweight mesh primitive used by the headless generators (terrain, trees,
    /// models). Vertices are shared so normals computed from neighbouring triangle
    /// faces come out smooth; every TRIANGLE carries its own color + surface tag,
    /// which the builder (MeshBuilder) bakes into per-vertex attributes. Pure
    /// data + operations, no Unity object lifecycle — testable in edit mode.
    /// </summary>
    public sealed class Shape
    {
        public readonly List<Vector3> Vertices = new List<Vector3>();
        public readonly List<int> Indices = new List<int>();          // triangle list
        public readonly List<Color> TriColors = new List<Color>();    // per triangle
        public readonly List<Surface> TriSurfaces = new List<Surface>();
        public readonly List<int> TriGroups = new List<int>();        // face groups
        /// <summary>
        /// Group ids come from this counter only, so they are unique within one shape and only ever
        /// increase.
        /// </summary>
        int _nextGroup;

        /// <summary>
        /// Counted from TriColors, so Indices (three per triangle), TriColors, TriSurfaces and
        /// TriGroups must always grow and shrink together.
        /// </summary>
        public int TriangleCount => TriColors.Count;
        public int VertexCount => Vertices.Count;

        public int AddVertex(Vector3 v)
        {
            Vertices.Add(v);
            return Vertices.Count - 1;
        }

        public int NewGroup() => _nextGroup++;

        /// <summary>
        /// A negative group gives the triangle a fresh group of its own. Pass an id from NewGroup
        /// to share a group.
        /// </summary>
        public void AddTriangle(int a, int b, int c, Color color, Surface surface, int group = -1)
        {
            Indices.Add(a);
            Indices.Add(b);
            Indices.Add(c);
            TriColors.Add(color);
            TriSurfaces.Add(surface);
            TriGroups.Add(group < 0 ? NewGroup() : group);
        }

        /// <summary>Add a triangle orienting its winding so its face normal points
        /// the same way as <paramref name="outward"/> (extrusions don't have to
        /// remember which winding faces out).</summary>
        public void AddTriangleFacing(int a, int b, int c, Vector3 outward, Color color,
            Surface surface, int group = -1)
        {
            // The cross product of (b − a, c − a) follows the current winding. For a degenerate
            // triangle it is zero, the dot is not negative, and the given order is kept.
            Vector3 n = Vector3.Cross(Vertices[b] - Vertices[a], Vertices[c] - Vertices[a]);
            if (Vector3.Dot(n, outward) < 0f)
            {
                int t = c;
                c = b;
                b = t;
            }
            AddTriangle(a, b, c, color, surface, group);
        }

        public void AddQuadFacing(int a, int b, int c, int d, Vector3 outward,
            Color color, Surface surface)
        {
            // Both halves share one group, so the quad counts as a single face.
            int g = NewGroup();
            AddTriangleFacing(a, b, c, outward, color, surface, g);
            AddTriangleFacing(a, c, d, outward, color, surface, g);
        }

        public Vector3 TriangleCenter(int tri)
        {
            // Triangle t occupies Indices[3t], Indices[3t + 1] and Indices[3t + 2].
            int o = tri * 3;
            return (Vertices[Indices[o]] + Vertices[Indices[o + 1]] + Vertices[Indices[o + 2]]) / 3f;
        }

        public Vector3 TriangleNormal(int tri)
        {
            int o = tri * 3;
            Vector3 a = Vertices[Indices[o]], b = Vertices[Indices[o + 1]],
                c = Vertices[Indices[o + 2]];
            return Vector3.Cross(b - a, c - a).normalized;
        }

        // --- transforms -----------------------------------------------------

        public Shape Transform(Matrix4x4 m)
        {
            // Mutates this shape in place and returns it for chaining. Clone first to keep the
            // original.
            for (int i = 0; i < Vertices.Count; i++)
                Vertices[i] = m.MultiplyPoint3x4(Vertices[i]);
            // A mirroring transform (negative determinant) flips face orientation.
            if (m.determinant < 0f)
                FlipWinding();
            return this;
        }

        public Shape Translate(Vector3 offset) => Transform(Matrix4x4.Translate(offset));

        public Shape Rotate(Vector3 euler) => Transform(Matrix4x4.Rotate(Quaternion.Euler(euler)));

        public Shape Scale(Vector3 scale) => Transform(Matrix4x4.Scale(scale));

        public Shape FlipWinding()
        {
            // Swapping the second and third index reverses the winding and keeps the first vertex
            // in place.
            for (int t = 0; t < Indices.Count; t += 3)
                (Indices[t + 1], Indices[t + 2]) = (Indices[t + 2], Indices[t + 1]);
            return this;
        }

        public Shape Paint(Color color)
        {
            for (int i = 0; i < TriColors.Count; i++)
                TriColors[i] = color;
            return this;
        }

        public Shape SetSurface(Surface surface)
        {
            for (int i = 0; i < TriSurfaces.Count; i++)
                TriSurfaces[i] = surface;
            return this;
        }

        /// <summary>Append another shape. Group ids are remapped so merged parts
        /// keep their own outline groups.</summary>
        public Shape Append(Shape other, Matrix4x4? transform = null)
        {
            Matrix4x4 m = transform ?? Matrix4x4.identity;
            bool mirrored = m.determinant < 0f;
            // The other shape's indices are shifted by this shape's vertex count before they are
            // recorded.
            int vbase = Vertices.Count;
            foreach (Vector3 v in other.Vertices)
                Vertices.Add(m.MultiplyPoint3x4(v));
            // The map is local to this call, so appending the same shape twice gives two sets of
            // new groups. Source triangles that shared a group still share one.
            var groupMap = new Dictionary<int, int>();
            for (int t = 0; t < other.TriangleCount; t++)
            {
                int o = t * 3;
                int a = other.Indices[o] + vbase, b = other.Indices[o + 1] + vbase,
                    c = other.Indices[o + 2] + vbase;
                if (mirrored)
                {
                    // Mirroring flips face orientation — restore the outward
                    // winding the transformed normals expect.
                    int swap = c;
                    c = b;
                    b = swap;
                }
                int g = other.TriGroups[t];
                if (!groupMap.TryGetValue(g, out int ng))
                {
                    ng = NewGroup();
                    groupMap[g] = ng;
                }
                AddTriangle(a, b, c, other.TriColors[t], other.TriSurfaces[t], ng);
            }
            return this;
        }

        /// <summary>
        /// Give the shape an inside as well as an outside: duplicate every
        /// vertex into a new layer and mirror the triangles with reversed
        /// winding, colored <paramref name="innerColor"/> when given.
        /// </summary>
        public Shape MakeDoubleSided(Color? innerColor = null)
        {
            // Read before the loop so the triangles added below are not mirrored again.
            int triangles = TriangleCount;
            int vbase = Vertices.Count;
            for (int v = 0; v < vbase; v++)
                Vertices.Add(Vertices[v]);
            for (int t = 0; t < triangles; t++)
            {
                int o = t * 3;
                int a = Indices[o] + vbase, b = Indices[o + 1] + vbase, c = Indices[o + 2] + vbase;
                // The b/c swap reverses the winding. The inner triangle reuses its source's group,
                // so inside and outside faces are grouped together.
                AddTriangle(a, c, b, innerColor ?? TriColors[t], TriSurfaces[t], TriGroups[t]);
            }
            return this;
        }

        /// <summary>Deep copy (transforming helpers return and mutate this shape).
        /// Append() copies via AddTriangle, which re-records each triangle's group.</summary>
        public Shape Clone() => new Shape().Append(this);

        /// <summary>Remove the flagged triangles (vertices are left in place).</summary>
        public Shape RemoveTriangles(System.Predicate<int> shouldRemove)
        {
            // Unreferenced vertices stay, so the kept indices remain valid without remapping.
            var indices = new List<int>(Indices.Count);
            var colors = new List<Color>(TriColors.Count);
            var surfaces = new List<Surface>(TriSurfaces.Count);
            var groups = new List<int>(TriGroups.Count);
            for (int t = 0; t < TriangleCount; t++)
            {
                if (shouldRemove(t)) continue;
                indices.Add(Indices[t * 3]);
                indices.Add(Indices[t * 3 + 1]);
                indices.Add(Indices[t * 3 + 2]);
                colors.Add(TriColors[t]);
                surfaces.Add(TriSurfaces[t]);
                groups.Add(TriGroups[t]);
            }
            // The lists are readonly fields, so they are refilled rather than replaced.
            Indices.Clear();
            Indices.AddRange(indices);
            TriColors.Clear();
            TriColors.AddRange(colors);
            TriSurfaces.Clear();
            TriSurfaces.AddRange(surfaces);
            TriGroups.Clear();
            TriGroups.AddRange(groups);
            return this;
        }

        /// <summary>Area-weighted smooth vertex normals.</summary>
        public Vector3[] ComputeVertexNormals()
        {
            var normals = new Vector3[Vertices.Count];
            for (int t = 0; t < TriangleCount; t++)
            {
                int o = t * 3;
                int a = Indices[o], b = Indices[o + 1], c = Indices[o + 2];
                // Un-normalized cross = area-weighted face normal.
                Vector3 n = Vector3.Cross(Vertices[b] - Vertices[a], Vertices[c] - Vertices[a]);
                normals[a] += n;
                normals[b] += n;
                normals[c] += n;
            }
            for (int i = 0; i < normals.Length; i++)
                normals[i] = normals[i].sqrMagnitude > 1e-12f ? normals[i].normalized : Vector3.up;
            return normals;
        }

        public Bounds ComputeBounds()
        {
            if (Vertices.Count == 0) return default;
            // Starting from the first vertex rather than default keeps the origin out of the
            // bounds.
            var b = new Bounds(Vertices[0], Vector3.zero);
            foreach (Vector3 v in Vertices) b.Encapsulate(v);
            return b;
        }
    }
}
