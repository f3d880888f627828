// Stand-in for Unity's UnityEngine.Collider and BoxCollider (not the engine): written from the game's calls and Unity's documented behaviour.
using System;
using System.Collections.Generic;
using static UnityEngine.PhysicsGeometry;

namespace UnityEngine
{
    public class Collider : Component
    {
        bool m_Enabled = true, m_IsTrigger;
        internal int m_Index = -1, m_Still, m_Stamp;
        internal bool m_NeedAttach = true, m_Synced, m_InGrid, m_Moving;
        internal Rigidbody m_Body;                 // attached rigidbody (on this object or a parent)
        internal Vector3 m_Min, m_Max;             // world bounds of the last sync
        internal List<Collider> m_Inside;          // trigger colliders this one is inside

        public bool enabled
        {
            get => m_Enabled;
            set { if (m_Enabled == value) return; m_Enabled = value; m_Inside?.Clear(); Physics.Changed(this); }
        }

        public bool isTrigger { get => m_IsTrigger; set { m_IsTrigger = value; Physics.Changed(this); } }
        public PhysicsMaterial sharedMaterial { get; set; }

        internal bool Live => m_Enabled && !m_Destroyed && m_GameObject is not null && m_GameObject.m_ActiveInHierarchy;
        internal int Layer => m_GameObject.layer;

        internal override void EngineAttach() => Physics.Register(this);
        internal override void EngineDetach() => Physics.Unregister(this);

        // Refreshes the world-space shape from the transform.
        internal virtual void Sync() { m_Min = m_Max = transform.position; }
        // Ray (r = 0) or sphere sweep from o along unit d; true when a hit nearer than maxT is found (hit filled, collider not).
        internal virtual bool Cast(Vector3 o, Vector3 d, float maxT, float r, ref RaycastHit hit) => false;
        // Contacts of the capsule a-b of radius r with this shape (depth > 0).
        internal virtual void CapsuleContacts(Vector3 a, Vector3 b, float r, List<PhysicsContact> list) { }
        // Signed distance of p from this shape (negative inside) and the normal pushing p out; false when farther than margin.
        internal virtual bool PointDepth(Vector3 p, float margin, out float s, out Vector3 n) { s = 0f; n = Vector3.up; return false; }
    }

    public class BoxCollider : Collider
    {
        Vector3 m_Center, m_Size = Vector3.one;
        internal Vector3 m_C, m_A0, m_A1, m_A2, m_H; // world centre, unit axes, half extents

        public Vector3 center { get => m_Center; set { m_Center = value; Physics.Changed(this); } }
        public Vector3 size { get => m_Size; set { m_Size = value; Physics.Changed(this); } }

        internal override void EngineAttach()
        {
            // Added to an object with a mesh, the box fits the mesh bounds.
            Mesh mesh = GetComponent<MeshFilter>()?.sharedMesh;
            if (mesh != null) { m_Center = mesh.bounds.center; m_Size = mesh.bounds.size; }
            base.EngineAttach();
        }

        internal Vector3 Axis(int i) => i == 0 ? m_A0 : i == 1 ? m_A1 : m_A2;
        internal float Radius(Vector3 ax) =>
            m_H.x * MathF.Abs(Vector3.Dot(ax, m_A0)) + m_H.y * MathF.Abs(Vector3.Dot(ax, m_A1)) + m_H.z * MathF.Abs(Vector3.Dot(ax, m_A2));
        internal Vector3 ToLocal(Vector3 p) { Vector3 d = p - m_C; return new Vector3(Vector3.Dot(d, m_A0), Vector3.Dot(d, m_A1), Vector3.Dot(d, m_A2)); }
        internal Vector3 ToWorld(Vector3 l) => m_C + m_A0 * l.x + m_A1 * l.y + m_A2 * l.z;
        internal Vector3 Corner(int i) => ToWorld(new Vector3((i & 1) != 0 ? m_H.x : -m_H.x, (i & 2) != 0 ? m_H.y : -m_H.y, (i & 4) != 0 ? m_H.z : -m_H.z));

        internal override void Sync()
        {
            WorldPose(transform, out Vector3 pos, out Quaternion rot, out Vector3 scale);
            m_C = pos + rot * Vector3.Scale(scale, m_Center);
            m_A0 = rot * Vector3.right; m_A1 = rot * Vector3.up; m_A2 = rot * Vector3.forward;
            m_H = Vector3.Scale(scale, m_Size) * 0.5f;
            m_H = new Vector3(MathF.Abs(m_H.x), MathF.Abs(m_H.y), MathF.Abs(m_H.z));
            Vector3 e = new Vector3(Radius(Vector3.right), Radius(Vector3.up), Radius(Vector3.forward));
            m_Min = m_C - e; m_Max = m_C + e;
        }

        internal override bool Cast(Vector3 o, Vector3 d, float maxT, float r, ref RaycastHit hit)
        {
            // Sphere sweeps use the box grown by r (corners treated as square).
            Vector3 lo = ToLocal(o), ld = new Vector3(Vector3.Dot(d, m_A0), Vector3.Dot(d, m_A1), Vector3.Dot(d, m_A2));
            float t0 = float.MinValue, t1 = float.MaxValue;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                float h = C(m_H, i) + r, oi = C(lo, i), di = C(ld, i);
                if (MathF.Abs(di) < 1e-9f) { if (oi < -h || oi > h) return false; continue; }
                float a = (-h - oi) / di, b = (h - oi) / di;
                if (a > b) (a, b) = (b, a);
                if (a > t0) { t0 = a; axis = i; }
                if (b < t1) t1 = b;
                if (t0 > t1) return false;
            }
            if (axis < 0 || t0 < 0f || t0 > maxT) return false; // starting inside never hits
            Vector3 n = Axis(axis) * (C(ld, axis) > 0f ? -1f : 1f);
            hit.distance = t0;
            hit.normal = n;
            hit.point = o + d * t0 - n * r;
            return true;
        }

        internal override void CapsuleContacts(Vector3 a, Vector3 b, float r, List<PhysicsContact> list)
        {
            Vector3 la = ToLocal(a), lb = ToLocal(b), q = (la + lb) * 0.5f, p = q;
            for (int k = 0; k < 4; k++) { p = Clamp(q); q = PhysicsGeometry.ClosestOnSegment(p, la, lb); }
            p = Clamp(q);
            Vector3 diff = q - p;
            float dist = diff.magnitude;
            if (dist >= r) return;
            var c = new PhysicsContact();
            if (dist > 1e-6f)
            {
                c.normal = ToWorld(diff / dist) - m_C;
                c.depth = r - dist;
                int clamped = 0;
                for (int i = 0; i < 3; i++) if (MathF.Abs(C(q, i)) > C(m_H, i)) clamped++;
                c.edge = clamped >= 2;
            }
            else
            {
                // Axis inside the box: leave along the face needing the least travel for the whole segment.
                float best = float.MaxValue;
                for (int i = 0; i < 3; i++)
                {
                    float sgn = C(q, i) >= 0f ? 1f : -1f, depth = C(m_H, i) + r - MathF.Min(sgn * C(la, i), sgn * C(lb, i));
                    if (depth < best) { best = depth; c.normal = Axis(i) * sgn; }
                }
                c.depth = best;
            }
            c.point = ToWorld(p);
            list.Add(c);
        }

        internal override bool PointDepth(Vector3 p, float margin, out float s, out Vector3 n)
        {
            Vector3 l = ToLocal(p), q = Clamp(l), diff = l - q;
            float dist = diff.magnitude;
            if (dist > 0f)
            {
                s = dist; n = ToWorld(diff / dist) - m_C;
                return dist < margin;
            }
            s = float.MaxValue; n = Vector3.up;
            for (int i = 0; i < 3; i++)
            {
                float pen = C(m_H, i) - MathF.Abs(C(l, i));
                if (pen < s) { s = pen; n = Axis(i) * (C(l, i) >= 0f ? 1f : -1f); }
            }
            s = -s;
            return true;
        }

        Vector3 Clamp(Vector3 l) => new Vector3(Mathf.Clamp(l.x, -m_H.x, m_H.x), Mathf.Clamp(l.y, -m_H.y, m_H.y), Mathf.Clamp(l.z, -m_H.z, m_H.z));
    }
}
