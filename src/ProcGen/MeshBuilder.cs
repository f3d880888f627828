/*
 * Collects triangles from shapes or other builders into four parallel vertex lists and writes them
 * into a Unity Mesh. Push and Pop keep a stack of matrices, and each Add transforms incoming
 * vertices by the current product. Each triangle gets three vertices of its own with one shared
 * face normal, color and UV, so shading and color come out faceted. When a transform mirrors
 * geometry, winding is reversed so faces keep pointing outward. ToMesh and WriteTo index the
 * vertices 0..n-1 in order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering; // IndexFormat

namespace LastRide.ProcGen
{
    /// <summary>
    /// Сборщик мешей: объединяет <see cref="Shape"/> в один <see cref="Mesh"/>
    /// с плоскими нормалями граней и цветом на вершину. Вершины не разделяются между гранями.
    /// UV0 хранит поверхность грани.
    /// </summary>
    public sealed class MeshBuilder
    {
        /// <summary>
        /// The four lists stay in step: entry k in each describes the same vertex, and every three
        /// consecutive entries form one triangle, which TriangleCount and WriteTo rely on.
        /// </summary>
        readonly List<Vector3> _positions = new List<Vector3>();
        readonly List<Vector3> _normals = new List<Vector3>();
        readonly List<Color> _colors = new List<Color>();
        readonly List<Vector2> _uv0 = new List<Vector2>();

        /// <summary>
        /// _current is the product of every matrix pushed so far, and the stack holds the earlier
        /// values that Pop restores.
        /// </summary>
        readonly Stack<Matrix4x4> _stack = new Stack<Matrix4x4>();
        Matrix4x4 _current = Matrix4x4.identity;

        public int VertexCount => _positions.Count;
        public int TriangleCount => _positions.Count / 3;

        public MeshBuilder Push(Matrix4x4 local)
        {
            _stack.Push(_current);
            // Multiplying on the right applies local to vertices before the outer transforms, so
            // pushing a translation and then a rotation turns shapes about their own origin first
            // and only then moves them.
            _current = _current * local;
            return this;
        }
        public MeshBuilder Push(Vector3 position, Quaternion rotation, Vector3 scale) =>
            Push(Matrix4x4.TRS(position, rotation, scale));
        public MeshBuilder Push(Vector3 position) => Push(Matrix4x4.Translate(position));

        public MeshBuilder Pop()
        {
            // Calling Pop on an empty stack resets the transform to identity instead of throwing.
            _current = _stack.Count > 0 ? _stack.Pop() : Matrix4x4.identity;
            return this;
        }

        /// <summary>Вклеить фигуру в текущей системе координат.</summary>
        public MeshBuilder Add(Shape shape) => Add(shape, Matrix4x4.identity);

        /// <summary>
        /// Вклеить фигуру, применяя к её вершинам накопленную матрицу и <paramref name="local"/>.
        /// Зеркалирование (det &lt; 0) переворачивает порядок вершин (чтобы нормали
        /// не уходили на другую сторону); вырожденные грани пропускаются.
        /// </summary>
        public MeshBuilder Add(Shape shape, Matrix4x4 local)
        {
            var composed = _current * local;
            // A negative determinant means an odd number of mirrored axes, for example scale (-1,
            // 1, 1), which would otherwise reverse the winding and turn the cross-product normal
            // inward.
            bool flip = composed.determinant < 0f;

            var indices = shape.Indices;
            var verts = shape.Vertices;
            for (int t = 0; t < shape.TriangleCount; t++)
            {
                int b = t * 3;
                Vector3 a0 = composed.MultiplyPoint3x4(verts[indices[b]]);
                Vector3 a1 = composed.MultiplyPoint3x4(verts[indices[b + 1]]);
                Vector3 a2 = composed.MultiplyPoint3x4(verts[indices[b + 2]]);
                if (flip) { var tmp = a2; a2 = a1; a1 = tmp; }

                // The cross product's length is twice the triangle's area, so zero-area triangles
                // are dropped; for example, Deform.Taper with a scale of 0 collapses a ring to the
                // axis, and those triangles never reach the lists.
                Vector3 nrm = Vector3.Cross(a1 - a0, a2 - a0);
                float len = nrm.magnitude;
                if (len < 1e-8f) continue; // вырожденная грань — пропускаем
                nrm /= len;

                // Color and surface belong to the whole triangle and are copied to all three of
                // its vertices.
                Color col = shape.TriColors[t];
                Vector2 uv0 = shape.TriSurfaces[t].ToVector();

                _positions.Add(a0); _positions.Add(a1); _positions.Add(a2);
                _normals.Add(nrm); _normals.Add(nrm); _normals.Add(nrm);
                _colors.Add(col); _colors.Add(col); _colors.Add(col);
                _uv0.Add(uv0); _uv0.Add(uv0); _uv0.Add(uv0);
            }
            return this;
        }

        /// <summary>Вклеить другой <see cref="MeshBuilder"/> в этот, переводя позиции и нормали через матрицу. Пригодится для выноса куска (снег, сетка).</summary>
        public MeshBuilder Add(MeshBuilder other, Matrix4x4 local)
        {
            var composed = _current * local;
            bool flip = composed.determinant < 0f;
            // Normals are transformed by the inverse transpose so they stay perpendicular under
            // non-uniform scale, and CopyVertex normalises them again afterwards.
            var normalMatrix = composed.inverse.transpose;

            int n = other._positions.Count;
            for (int i = 0; i < n; i += 3)
            {
                CopyVertex(other, i, composed, normalMatrix);
                // Swapping the second and third vertex of each triangle reverses winding, just as
                // Add(Shape) does for mirrored transforms.
                CopyVertex(other, flip ? i + 2 : i + 1, composed, normalMatrix);
                CopyVertex(other, flip ? i + 1 : i + 2, composed, normalMatrix);
            }
            return this;
        }

        void CopyVertex(MeshBuilder other, int k, Matrix4x4 m, Matrix4x4 normalMatrix)
        {
            _positions.Add(m.MultiplyPoint3x4(other._positions[k]));
            _normals.Add(normalMatrix.MultiplyVector(other._normals[k]).normalized);
            _colors.Add(other._colors[k]);
            _uv0.Add(other._uv0[k]);
        }

        public MeshBuilder Offset(Vector3 delta)
        {
            // Only positions move, because a translation does not change a normal's direction.
            for (int i = 0; i < _positions.Count; i++) _positions[i] += delta;
            return this;
        }

        public Bounds ComputeBounds()
        {
            // An empty builder returns default Bounds. Otherwise the box starts at the first point
            // with zero size, so the origin is not pulled in unless a vertex lies there.
            if (_positions.Count == 0) return default;
            var b = new Bounds(_positions[0], Vector3.zero);
            foreach (var p in _positions) b.Encapsulate(p);
            return b;
        }

        public void Clear()
        {
            _positions.Clear();
            _normals.Clear();
            _colors.Clear();
            _uv0.Clear();
            // The transform stack is reset as well, so a reused builder starts again at identity.
            _stack.Clear();
            _current = Matrix4x4.identity;
        }

        /// <summary>Новый меш из накопленного. Индексы — последовательные (0..n-1), без шэринга вершин.</summary>
        public Mesh ToMesh(string name)
        {
            var mesh = new Mesh { name = name };
            WriteTo(mesh);
            return mesh;
        }

        public void WriteTo(Mesh mesh)
        {
            mesh.Clear();
            int n = _positions.Count;
            // Indices run up to n-1, and 32-bit indices are chosen once the vertex count exceeds
            // 65535.
            mesh.indexFormat = n > 65535 ? IndexFormat.UInt32 : IndexFormat.UInt16;
            mesh.SetVertices(_positions);
            mesh.SetNormals(_normals);
            mesh.SetColors(_colors);
            mesh.SetUVs(0, _uv0);
            // Index i points at vertex i because vertices are never shared, so the mesh has n/3
            // triangles.
            var tris = new int[n];
            for (int i = 0; i < n; i++) tris[i] = i;
            mesh.SetTriangles(tris, 0, true);
            mesh.RecalculateBounds();
        }
    }
}
