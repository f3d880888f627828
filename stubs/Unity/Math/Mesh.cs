// Stand-in for Unity's UnityEngine.Mesh and UnityEngine.Rendering.IndexFormat (not the engine): written from the game's calls and Unity's documented behaviour.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
}

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Mesh, it has no uv, normals or vertexCount property, so data given to
    /// SetNormals and SetUVs cannot be read back.
    /// </summary>
    public sealed class Mesh : Object
    {
        Vector3[] _vertices = Array.Empty<Vector3>();
        Vector3[] _normals = Array.Empty<Vector3>();
        Color[] _colors = Array.Empty<Color>();
        Vector2[] _uv = Array.Empty<Vector2>();
        int[] _triangles = Array.Empty<int>();

        public Mesh() { }

        public Rendering.IndexFormat indexFormat { get; set; }
        public Bounds bounds { get; set; }

        // Array getters return copies, as in Unity.
        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set
            {
                _vertices = Copy(value);
                RecalculateBounds();
            }
        }
        public Color[] colors { get => (Color[])_colors.Clone(); set => _colors = Copy(value); }
        public int[] triangles
        {
            get => (int[])_triangles.Clone();
            set => SetTriangles(value, 0, true);
        }

        static T[] Copy<T>(T[] a) => a == null ? Array.Empty<T>() : (T[])a.Clone();

        public void MarkDynamic() { }

        public void Clear()
        {
            _vertices = Array.Empty<Vector3>();
            _normals = Array.Empty<Vector3>();
            _colors = Array.Empty<Color>();
            _uv = Array.Empty<Vector2>();
            _triangles = Array.Empty<int>();
            bounds = default;
        }

        public void SetVertices(List<Vector3> inVertices)
        {
            _vertices = inVertices.ToArray();
            RecalculateBounds();
        }
        public void SetNormals(List<Vector3> inNormals) => _normals = inNormals.ToArray();
        public void SetColors(List<Color> inColors) => _colors = inColors.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs)
        {
            // Only UV channel 0 is stored and other channels are silently dropped, whereas Unity
            // keeps up to eight.
            if (channel == 0) _uv = uvs.ToArray();
        }

        public void SetTriangles(int[] tris, int submesh, bool calculateBounds = true)
        {
            // Any submesh other than 0 throws here, while Unity meshes can hold several submeshes
            // set through subMeshCount.
            if (submesh != 0) throw new ArgumentException("Mesh stand-in holds one submesh");
            tris ??= Array.Empty<int>();
            if (tris.Length % 3 != 0) throw new ArgumentException("Triangle index count must be a multiple of 3");
            foreach (int i in tris)
                if (i < 0 || i >= _vertices.Length)
                    throw new ArgumentException("Mesh.triangles: some indices are referencing out of bounds vertices");
            _triangles = (int[])tris.Clone();
            if (calculateBounds) RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(_vertices[0], Vector3.zero);
            foreach (var v in _vertices) b.Encapsulate(v);
            bounds = b;
        }
    }
}
