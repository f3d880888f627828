// Stand-in for Unity's UnityEngine.MeshCollider (not the engine): world-space triangles in a coarse XZ grid, written from Unity's documented behaviour.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        Mesh m_Mesh, m_Built;
        Vector3 m_Pos, m_Scale;
        Quaternion m_Rot;
        Vector3[] m_V, m_N; // world vertices, face normals
        int[] m_T, m_Start, m_Items, m_TriStamp;
        int m_Nx, m_Nz, m_StampId;
        float m_X0, m_Z0, m_Cell;
        static readonly List<int> s_Cand = new List<int>();

        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; m_Built = null; Physics.Changed(this); } }

        internal override void EngineAttach()
        {
            // Added to an object with a mesh, the collider takes that mesh.
            m_Mesh = GetComponent<MeshFilter>()?.sharedMesh;
            base.EngineAttach();
        }

        internal override void Sync()
        {
            if (m_Mesh == null) { m_V = null; base.Sync(); return; }
            PhysicsGeometry.WorldPose(transform, out Vector3 pos, out Quaternion rot, out Vector3 scale);
            if (ReferenceEquals(m_Built, m_Mesh) && pos.x == m_Pos.x && pos.y == m_Pos.y && pos.z == m_Pos.z && rot.x == m_Rot.x && rot.y == m_Rot.y && rot.z == m_Rot.z && rot.w == m_Rot.w
                && scale.x == m_Scale.x && scale.y == m_Scale.y && scale.z == m_Scale.z) return;
            m_Built = m_Mesh; m_Pos = pos; m_Rot = rot; m_Scale = scale;
            Vector3[] v = m_Mesh.vertices;
            m_T = m_Mesh.triangles;
            Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
            for (int i = 0; i < v.Length; i++) { v[i] = pos + rot * Vector3.Scale(scale, v[i]); min = Vector3.Min(min, v[i]); max = Vector3.Max(max, v[i]); }
            m_V = v;
            if (v.Length == 0) min = max = pos;
            m_Min = min; m_Max = max;
            int tc = m_T.Length / 3;
            m_N = new Vector3[tc];
            m_TriStamp = new int[tc];
            for (int t = 0; t < tc; t++)
            {
                Vector3 a = v[m_T[3 * t]];
                m_N[t] = Vector3.Cross(v[m_T[3 * t + 1]] - a, v[m_T[3 * t + 2]] - a).normalized;
            }
            // About two triangles per cell.
            float ex = max.x - min.x, ez = max.z - min.z;
            m_Cell = MathF.Max(0.5f, MathF.Sqrt(MathF.Max(ex * ez, 1e-4f) / MathF.Max(1f, tc * 0.5f)));
            m_Nx = Math.Clamp((int)(ex / m_Cell) + 1, 1, 2048);
            m_Nz = Math.Clamp((int)(ez / m_Cell) + 1, 1, 2048);
            m_X0 = min.x; m_Z0 = min.z;
            m_Start = new int[m_Nx * m_Nz + 1];
            for (int pass = 0; pass < 2; pass++)
            {
                if (pass == 1)
                {
                    for (int i = 1; i < m_Start.Length; i++) m_Start[i] += m_Start[i - 1];
                    m_Items = new int[m_Start[m_Start.Length - 1]];
                }
                for (int t = 0; t < tc; t++)
                {
                    Vector3 a = v[m_T[3 * t]], b = v[m_T[3 * t + 1]], c = v[m_T[3 * t + 2]];
                    int x0 = CellX(MathF.Min(a.x, MathF.Min(b.x, c.x))), x1 = CellX(MathF.Max(a.x, MathF.Max(b.x, c.x)));
                    int z0 = CellZ(MathF.Min(a.z, MathF.Min(b.z, c.z))), z1 = CellZ(MathF.Max(a.z, MathF.Max(b.z, c.z)));
                    for (int z = z0; z <= z1; z++)
                        for (int x = x0; x <= x1; x++)
                        {
                            int cell = z * m_Nx + x;
                            if (pass == 0) m_Start[cell + 1]++;
                            else m_Items[--m_Start[cell + 1]] = t;
                        }
                }
            }
            // The fill pass decremented each end back to its start; shift so cell k spans [m_Start[k], m_Start[k+1]).
            Array.Copy(m_Start, 1, m_Start, 0, m_Start.Length - 1);
            m_Start[m_Start.Length - 1] = m_Items.Length;
        }

        int CellX(float x) => Math.Clamp((int)((x - m_X0) / m_Cell), 0, m_Nx - 1);
        int CellZ(float z) => Math.Clamp((int)((z - m_Z0) / m_Cell), 0, m_Nz - 1);

        // Triangles whose cells the segment p0-p1 grown by r passes over, each once.
        List<int> Gather(Vector3 p0, Vector3 p1, float r)
        {
            s_Cand.Clear();
            if (m_V == null || m_Items.Length == 0) return s_Cand;
            if (++m_StampId == int.MaxValue) { Array.Clear(m_TriStamp); m_StampId = 1; }
            float minX = MathF.Min(p0.x, p1.x) - r, maxX = MathF.Max(p0.x, p1.x) + r, dx = p1.x - p0.x;
            if (maxX < m_X0 || minX > m_X0 + m_Nx * m_Cell) return s_Cand;
            for (int x = CellX(minX), xe = CellX(maxX); x <= xe; x++)
            {
                float za = p0.z, zb = p1.z;
                if (MathF.Abs(dx) > 1e-6f)
                {
                    // The part of the segment over this column (grown by r).
                    float ca = m_X0 + x * m_Cell - r, cb = ca + m_Cell + 2f * r;
                    float ta = Mathf.Clamp01((ca - p0.x) / dx), tb = Mathf.Clamp01((cb - p0.x) / dx);
                    za = p0.z + (p1.z - p0.z) * ta; zb = p0.z + (p1.z - p0.z) * tb;
                }
                for (int z = CellZ(MathF.Min(za, zb) - r), ze = CellZ(MathF.Max(za, zb) + r); z <= ze; z++)
                {
                    int cell = z * m_Nx + x;
                    for (int k = m_Start[cell], end = m_Start[cell + 1]; k < end; k++)
                    {
                        int t = m_Items[k];
                        if (m_TriStamp[t] == m_StampId) continue;
                        m_TriStamp[t] = m_StampId;
                        s_Cand.Add(t);
                    }
                }
            }
            return s_Cand;
        }

        internal override bool Cast(Vector3 o, Vector3 d, float maxT, float r, ref RaycastHit hit)
        {
            var cand = Gather(o, o + d * MathF.Min(maxT, 1e5f), r);
            bool found = false;
            float best = maxT;
            foreach (int t in cand)
            {
                Vector3 n = m_N[t];
                float dn = Vector3.Dot(d, n);
                if (dn >= 0f) continue; // back faces are not hit
                Vector3 a = m_V[m_T[3 * t]], b = m_V[m_T[3 * t + 1]], c = m_V[m_T[3 * t + 2]];
                float h = Vector3.Dot(o - a, n);
                if (r <= 0f)
                {
                    float tt = -h / dn;
                    if (h < 0f || tt > best) continue;
                    Vector3 p = o + d * tt;
                    if (!InFace(o - a + d * tt, b - a, c - a)) continue;
                    best = tt; hit.point = p; hit.normal = n; found = true;
                    continue;
                }
                // Only the triangle the sphere already overlaps is skipped, so the cast can still
                // hit other triangles of this same mesh; Unity's SphereCast does not detect a
                // collider that the sphere overlaps at its start.
                if ((PhysicsGeometry.ClosestOnTriangle(o, a, b, c) - o).sqrMagnitude < r * r) continue; // starts overlapping
                float tp = (h - r) / -dn;
                if (h >= r && tp <= best)
                {
                    Vector3 q = o + d * tp - n * r;
                    if (InFace(o - a + d * tp - n * r, b - a, c - a))
                    {
                        best = tp; hit.point = q; hit.normal = n; found = true;
                        continue;
                    }
                }
                // The sphere meets an edge or a corner.
                for (int e = 0; e < 3; e++)
                {
                    Vector3 e0 = e == 0 ? a : e == 1 ? b : c, e1 = e == 0 ? b : e == 1 ? c : a;
                    if (!PhysicsGeometry.RayCapsule(o, d, e0, e1, r, out float te) || te > best) continue;
                    Vector3 centre = o + d * te, q = PhysicsGeometry.ClosestOnSegment(centre, e0, e1);
                    best = te; hit.point = q; hit.normal = (centre - q).normalized; found = true;
                }
            }
            if (found) hit.distance = best;
            return found;
        }

        // Whether p, a point of the triangle's plane taken from its first corner, lies in the triangle whose other corners
        // are e1 and e2 from it. Barycentric and relative, so far from the origin float error does not open cracks
        // in a face; a hair of slack closes the shared edges.
        static bool InFace(Vector3 p, Vector3 e1, Vector3 e2)
        {
            float d11 = Vector3.Dot(e1, e1), d12 = Vector3.Dot(e1, e2), d22 = Vector3.Dot(e2, e2);
            float p1 = Vector3.Dot(p, e1), p2 = Vector3.Dot(p, e2), den = d11 * d22 - d12 * d12;
            float u = (d22 * p1 - d12 * p2) / den, v = (d11 * p2 - d12 * p1) / den;
            return u >= -1e-5f && v >= -1e-5f && u + v <= 1f + 1e-5f;
        }

        internal override void CapsuleContacts(Vector3 a, Vector3 b, float r, List<PhysicsContact> list)
        {
            foreach (int t in Gather(a, b, r))
            {
                Vector3 v0 = m_V[m_T[3 * t]], v1 = m_V[m_T[3 * t + 1]], v2 = m_V[m_T[3 * t + 2]], fn = m_N[t];
                float da = Vector3.Dot(a - v0, fn), db = Vector3.Dot(b - v0, fn);
                if (MathF.Min(da, db) >= r || MathF.Max(da, db) < -2f * r - 0.5f) continue; // too far from the plane
                Vector3 q = (a + b) * 0.5f, p = q;
                for (int k = 0; k < 3; k++) { p = PhysicsGeometry.ClosestOnTriangle(q, v0, v1, v2); q = PhysicsGeometry.ClosestOnSegment(p, a, b); }
                Vector3 diff = q - p;
                float dist = diff.magnitude;
                if (dist >= r) continue;
                var c = new PhysicsContact { point = p };
                if (dist < 1e-5f || Vector3.Dot(diff, fn) < 0f)
                {
                    // Crossing or behind the face: out through the front, past the deeper end.
                    c.normal = fn;
                    c.depth = r - MathF.Min(Vector3.Dot(a - v0, fn), Vector3.Dot(b - v0, fn));
                    if (c.depth > 2f * r + 0.5f) continue;
                }
                else
                {
                    c.normal = diff / dist;
                    c.depth = r - dist;
                    c.edge = Vector3.Dot(c.normal, fn) < 0.98f;
                }
                list.Add(c);
            }
        }

        internal override bool PointDepth(Vector3 p, float margin, out float s, out Vector3 n)
        {
            s = float.MaxValue; n = Vector3.up;
            Vector3 bestP = p;
            int bestT = -1;
            foreach (int t in Gather(p, p, 0.5f))
            {
                Vector3 v0 = m_V[m_T[3 * t]];
                if (MathF.Abs(Vector3.Dot(p - v0, m_N[t])) > 0.5f) continue;
                Vector3 q = PhysicsGeometry.ClosestOnTriangle(p, v0, m_V[m_T[3 * t + 1]], m_V[m_T[3 * t + 2]]);
                float d2 = (p - q).sqrMagnitude;
                if (d2 < s) { s = d2; bestP = q; bestT = t; }
            }
            if (bestT < 0) return false;
            s = MathF.Sqrt(s);
            if (s > 0.5f) return false;
            Vector3 fn = m_N[bestT], diff = p - bestP;
            if (Vector3.Dot(diff, fn) >= 0f)
            {
                n = s > 1e-6f ? diff / s : fn;
                return s < margin;
            }
            n = -diff / s; // behind the surface: out the nearest way
            s = -s;
            return true;
        }
    }
}
