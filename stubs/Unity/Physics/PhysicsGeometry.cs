// Stand-in for Unity's physics (not the engine): plain geometry helpers for the collider queries below.
using System;

namespace UnityEngine
{
    internal struct PhysicsContact
    {
        public Vector3 point, normal; // normal points from the other shape towards the moving one
        public float depth;           // > 0 penetrating; for bodies a negative depth is a gap (speculative)
        public bool edge;             // touching an edge or corner rather than a face
        // solver state
        public Vector3 r, jt;
        public float kn, jn, target, muS, muD;
    }

    internal static class PhysicsGeometry
    {
        public static float C(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
        public static Quaternion Conj(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

        // World position, rotation and (lossy) scale composed from the local values up the hierarchy.
        public static void WorldPose(Transform t, out Vector3 pos, out Quaternion rot, out Vector3 scale)
        {
            pos = t.localPosition; rot = t.localRotation; scale = t.localScale;
            for (Transform p = t.m_Parent; p != null; p = p.m_Parent)
            {
                Quaternion pr = p.localRotation;
                Vector3 ps = p.localScale;
                pos = p.localPosition + pr * Vector3.Scale(ps, pos);
                rot = pr * rot;
                scale = Vector3.Scale(ps, scale);
            }
        }

        // q turned by the angular velocity w over dt, normalised.
        public static Quaternion Turn(Quaternion q, Vector3 w, float dt)
        {
            float l = w.magnitude, half = l * dt * 0.5f;
            if (half < 1e-9f) return q;
            Vector3 a = w * (MathF.Sin(half) / l);
            return Quaternion.Normalize(new Quaternion(a.x, a.y, a.z, MathF.Cos(half)) * q);
        }

        public static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float l2 = Vector3.Dot(ab, ab);
            if (l2 < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l2);
        }

        // Closest point on triangle abc to p (Voronoi regions of vertices, edges and face).
        public static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0f && d2 <= 0f) return a;
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0f && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && d4 - d3 >= 0f && d5 - d6 >= 0f) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            float den = 1f / (va + vb + vc);
            return a + ab * (vb * den) + ac * (vc * den);
        }

        // First t >= 0 where the ray o + d t (d unit) meets the capsule p0-p1 of radius r.
        public static bool RayCapsule(Vector3 o, Vector3 d, Vector3 p0, Vector3 p1, float r, out float t)
        {
            t = float.MaxValue;
            Vector3 ba = p1 - p0, oa = o - p0;
            float baba = Vector3.Dot(ba, ba), bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa);
            float a = baba - bard * bard;
            if (a > 1e-9f)
            {
                float b = baba * Vector3.Dot(d, oa) - baoa * bard;
                float c = baba * Vector3.Dot(oa, oa) - baoa * baoa - r * r * baba;
                float h = b * b - a * c;
                if (h < 0f) return false;
                float tc = (-b - MathF.Sqrt(h)) / a, y = baoa + tc * bard;
                if (y > 0f && y < baba && tc >= 0f) { t = tc; return true; }
            }
            RaySphere(o, d, p0, r, ref t);
            RaySphere(o, d, p1, r, ref t);
            return t < float.MaxValue;
        }

        static void RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, ref float t)
        {
            Vector3 oc = o - c;
            float b = Vector3.Dot(d, oc), h = b * b - (Vector3.Dot(oc, oc) - r * r);
            if (h < 0f) return;
            float tt = -b - MathF.Sqrt(h);
            if (tt >= 0f && tt < t) t = tt;
        }

        // Slab test of a ray against an axis-aligned box grown by r; true when it enters before maxT (or starts inside).
        public static bool RayAabb(Vector3 o, Vector3 d, float maxT, float r, Vector3 min, Vector3 max)
        {
            float t0 = 0f, t1 = maxT;
            for (int i = 0; i < 3; i++)
            {
                float lo = C(min, i) - r, hi = C(max, i) + r, oi = C(o, i), di = C(d, i);
                if (MathF.Abs(di) < 1e-9f) { if (oi < lo || oi > hi) return false; continue; }
                float inv = 1f / di, a = (lo - oi) * inv, b = (hi - oi) * inv;
                if (a > b) (a, b) = (b, a);
                if (a > t0) t0 = a;
                if (b < t1) t1 = b;
                if (t0 > t1) return false;
            }
            return true;
        }

        public static bool Overlap(Vector3 aMin, Vector3 aMax, Vector3 bMin, Vector3 bMax, float margin = 0f) =>
            aMin.x <= bMax.x + margin && aMax.x + margin >= bMin.x && aMin.y <= bMax.y + margin && aMax.y + margin >= bMin.y &&
            aMin.z <= bMax.z + margin && aMax.z + margin >= bMin.z;

        // Separating-axis test of two oriented boxes.
        public static bool BoxesOverlap(BoxCollider a, BoxCollider b)
        {
            Vector3 d = b.m_C - a.m_C;
            for (int i = 0; i < 3; i++)
            {
                if (Separated(a.Axis(i), a, b, d) || Separated(b.Axis(i), a, b, d)) return false;
                for (int j = 0; j < 3; j++)
                {
                    Vector3 ax = Vector3.Cross(a.Axis(i), b.Axis(j));
                    if (ax.sqrMagnitude > 1e-8f && Separated(ax, a, b, d)) return false;
                }
            }
            return true;
        }

        static bool Separated(Vector3 ax, BoxCollider a, BoxCollider b, Vector3 d) =>
            MathF.Abs(Vector3.Dot(d, ax)) > a.Radius(ax) + b.Radius(ax);
    }
}
