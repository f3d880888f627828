// Stand-in for Unity's UnityEngine.Physics (not the engine): collider registry, queries, rigidbody steps and triggers, written from the game's calls and Unity's documented behaviour.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        static readonly Vector3 s_DefaultGravity = new Vector3(0f, -9.81f, 0f);
        public static Vector3 gravity { get; set; } = s_DefaultGravity;

        static readonly uint[] s_Ignore = new uint[32];
        static readonly List<Collider> s_Colliders = new List<Collider>(), s_Pending = new List<Collider>(), s_Now = new List<Collider>();
        static readonly List<Rigidbody> s_Bodies = new List<Rigidbody>();
        static readonly List<CharacterController> s_Controllers = new List<CharacterController>();
        static readonly List<PhysicsContact> s_Contacts = new List<PhysicsContact>(), s_Probe = new List<PhysicsContact>(1);
        static readonly Vector3[] s_Samples = new Vector3[26];
        static bool s_BodiesDirty, s_AttachAll, s_Full = true, s_GridDirty = true;
        static int s_Round, s_Stamp;
        // Broad phase: static colliders in 16 m cells on x/z; bodies' colliders, controllers and huge ones in s_Loose.
        const float Cell = 16f;
        static readonly Dictionary<long, List<Collider>> s_Cells = new Dictionary<long, List<Collider>>();
        static readonly List<Collider> s_Loose = new List<Collider>(), s_Found = new List<Collider>();

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) { s_Ignore[layer1] |= 1u << layer2; s_Ignore[layer2] |= 1u << layer1; }
            else { s_Ignore[layer1] &= ~(1u << layer2); s_Ignore[layer2] &= ~(1u << layer1); }
        }

        internal static bool LayersCollide(int a, int b) => (s_Ignore[a] & (1u << b)) == 0;

        internal static void EngineReset()
        {
            gravity = s_DefaultGravity;
            Array.Clear(s_Ignore);
            s_Colliders.Clear(); s_Pending.Clear(); s_Bodies.Clear(); s_Controllers.Clear(); s_Cells.Clear(); s_Loose.Clear();
            s_Full = s_GridDirty = true;
        }

        // ---- registry

        internal static void Register(Collider c)
        {
            c.m_Index = s_Colliders.Count;
            s_Colliders.Add(c);
            if (c is CharacterController cc) s_Controllers.Add(cc);
            Changed(c);
            s_BodiesDirty = s_GridDirty = true;
        }

        internal static void Unregister(Collider c)
        {
            if (c.m_Index < 0 || c.m_Index >= s_Colliders.Count || !ReferenceEquals(s_Colliders[c.m_Index], c)) return;
            Collider last = s_Colliders[s_Colliders.Count - 1];
            s_Colliders[c.m_Index] = last;
            last.m_Index = c.m_Index;
            s_Colliders.RemoveAt(s_Colliders.Count - 1);
            c.m_Index = -1;
            if (c is CharacterController cc) s_Controllers.Remove(cc);
            c.m_Inside?.Clear();
            s_BodiesDirty = s_GridDirty = true;
            if (c.m_Body is not null) c.m_Body.m_PropsDirty = true;
        }

        internal static void Register(Rigidbody b) { s_Bodies.Add(b); s_AttachAll = s_BodiesDirty = s_GridDirty = true; }
        internal static void Unregister(Rigidbody b) { s_Bodies.Remove(b); s_AttachAll = s_BodiesDirty = s_GridDirty = true; }

        internal static void Changed(Collider c)
        {
            if (c.m_Index >= 0) s_Pending.Add(c);
            c.m_Still = 0;
            c.m_Synced = false;
            if (c.m_InGrid) s_GridDirty = true;
            if (c.m_Body is not null) c.m_Body.m_PropsDirty = true;
        }

        // A body's transform was set: its colliders follow (now when asked to, else at the next query).
        internal static void Moved(Rigidbody b, bool now = false)
        {
            foreach (Collider c in b.m_Colliders)
                if (c.m_Index >= 0) { if (now) c.Sync(); else s_Pending.Add(c); }
        }

        // Brings the colliders' world shapes up to date: all of them at each fixed step (other transform changes
        // are seen then, as with Unity's default autoSyncTransforms off), new or changed colliders at once.
        internal static void EngineSync()
        {
            if (s_Full)
            {
                s_Full = false;
                s_Round++;
                for (int i = 0; i < s_Colliders.Count; i++)
                {
                    // Static colliders that have not moved for a while are checked every 32nd step.
                    Collider c = s_Colliders[i];
                    // A static collider that has synced unchanged more than 25 times in a row is
                    // synced here only when (s_Round + i) is a multiple of 32. A transform change
                    // to it that did not go through Changed can therefore go unseen for up to 31
                    // steps, while Unity syncs every changed transform at each simulation step.
                    if (c.m_Still > 25 && c.m_Body is null && ((s_Round + i) & 31) != 0 && !(c is CharacterController)) continue;
                    SyncOne(c);
                }
                s_Pending.Clear();
            }
            else if (s_Pending.Count > 0)
            {
                for (int i = 0; i < s_Pending.Count; i++) if (s_Pending[i].m_Index >= 0) SyncOne(s_Pending[i]);
                s_Pending.Clear();
            }
            if (!s_BodiesDirty) return;
            s_BodiesDirty = false;
            foreach (Rigidbody b in s_Bodies) { b.m_Colliders.Clear(); b.m_PropsDirty = true; }
            foreach (Collider c in s_Colliders)
            {
                if (s_AttachAll || c.m_NeedAttach) { c.m_Body = c.GetComponentInParent<Rigidbody>(true); c.m_NeedAttach = false; }
                if (c.m_Body is not null) c.m_Body.m_Colliders.Add(c);
            }
            s_AttachAll = false;
        }

        static void SyncOne(Collider c)
        {
            Vector3 min = c.m_Min, max = c.m_Max;
            c.Sync();
            bool same = min.x == c.m_Min.x && min.y == c.m_Min.y && min.z == c.m_Min.z && max.x == c.m_Max.x && max.y == c.m_Max.y && max.z == c.m_Max.z;
            if (!c.m_Synced) { c.m_Synced = true; return; }
            // A static collider that moves leaves the grid until it has stood still for a while.
            if (!same) { c.m_Still = 0; if (c.m_InGrid) { c.m_Moving = true; s_GridDirty = true; } }
            else if (++c.m_Still == 50 && c.m_Moving) { c.m_Moving = false; s_GridDirty = true; }
        }

        static int CellOf(float v) => (int)MathF.Floor(Math.Clamp(v / Cell, -1e6f, 1e6f));
        static long Key(int x, int z) => ((long)x << 32) ^ (uint)z;

        static void BuildGrid()
        {
            s_GridDirty = false;
            foreach (var list in s_Cells.Values) list.Clear();
            s_Loose.Clear();
            foreach (Collider c in s_Colliders)
            {
                int x0 = CellOf(c.m_Min.x), x1 = CellOf(c.m_Max.x), z0 = CellOf(c.m_Min.z), z1 = CellOf(c.m_Max.z);
                c.m_InGrid = !(c.m_Body is not null || c is CharacterController || c.m_Moving || (long)(x1 - x0 + 1) * (z1 - z0 + 1) > 64);
                if (!c.m_InGrid) { s_Loose.Add(c); continue; }
                for (int x = x0; x <= x1; x++)
                    for (int z = z0; z <= z1; z++)
                    {
                        if (!s_Cells.TryGetValue(Key(x, z), out var list)) s_Cells[Key(x, z)] = list = new List<Collider>();
                        list.Add(c);
                    }
            }
        }

        // Colliders whose bounds may overlap the box min-max (shared list: use before calling out).
        static List<Collider> Near(Vector3 min, Vector3 max)
        {
            if (s_GridDirty) BuildGrid();
            s_Found.Clear();
            int x0 = CellOf(min.x), x1 = CellOf(max.x), z0 = CellOf(min.z), z1 = CellOf(max.z);
            if ((long)(x1 - x0 + 1) * (z1 - z0 + 1) > 256) { s_Found.AddRange(s_Colliders); return s_Found; }
            s_Stamp++;
            for (int x = x0; x <= x1; x++)
                for (int z = z0; z <= z1; z++)
                    if (s_Cells.TryGetValue(Key(x, z), out var list))
                        foreach (Collider c in list)
                            if (c.m_Stamp != s_Stamp) { c.m_Stamp = s_Stamp; s_Found.Add(c); }
            s_Found.AddRange(s_Loose);
            return s_Found;
        }

        // ---- queries

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, 0f, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, radius, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        static bool Cast(Vector3 o, float r, Vector3 dir, out RaycastHit hit, float maxDistance, int mask, QueryTriggerInteraction q)
        {
            hit = default;
            float len = dir.magnitude;
            if (len < 1e-8f || maxDistance < 0f) return false;
            EngineSync();
            Vector3 d = dir / len;
            float best = MathF.Min(maxDistance, 1e7f);
            // UseGlobal is taken here as hitting triggers. Unity instead reads its
            // queriesHitTriggers setting for UseGlobal, so the two agree only while that setting
            // keeps its default of true.
            bool triggers = q != QueryTriggerInteraction.Ignore, found = false;
            var tmp = default(RaycastHit);
            Vector3 end = o + d * MathF.Min(best, 1e5f), grow = new Vector3(r, r, r);
            foreach (Collider c in Near(Vector3.Min(o, end) - grow, Vector3.Max(o, end) + grow))
            {
                if ((mask & (1 << c.Layer)) == 0 || (c.isTrigger && !triggers) || !c.Live) continue;
                if (!PhysicsGeometry.RayAabb(o, d, best, r, c.m_Min, c.m_Max)) continue;
                if (!c.Cast(o, d, best, r, ref tmp)) continue;
                best = tmp.distance;
                hit = tmp;
                hit.m_Collider = c;
                found = true;
            }
            return found;
        }

        // Non-trigger colliders of colliding layers touching a character controller's capsule.
        internal static void CapsuleContacts(CharacterController cc, Vector3 a, Vector3 b, float r, List<PhysicsContact> list)
        {
            Vector3 min = Vector3.Min(a, b) - new Vector3(r, r, r), max = Vector3.Max(a, b) + new Vector3(r, r, r);
            int layer = cc.Layer;
            foreach (Collider c in Near(min, max))
            {
                if (ReferenceEquals(c, cc) || c.isTrigger || !PhysicsGeometry.Overlap(min, max, c.m_Min, c.m_Max) || !c.Live || !LayersCollide(layer, c.Layer)) continue;
                c.CapsuleContacts(a, b, r, list);
            }
        }

        // ---- simulation

        internal static void EngineSimulate(float dt)
        {
            s_Full = true;
            EngineSync();
            for (int i = 0; i < s_Bodies.Count; i++)
                if (s_Bodies[i].Live) s_Bodies[i].Step(dt);
            for (int i = 0; i < s_Bodies.Count; i++)
            {
                var cols = s_Bodies[i].m_Colliders;
                for (int j = 0; j < cols.Count; j++) UpdateTriggers(cols[j]);
            }
            for (int i = 0; i < s_Controllers.Count; i++) UpdateTriggers(s_Controllers[i]);
        }

        // Contacts of a body's non-trigger boxes with static (no rigidbody, non-trigger) colliders: sample points of
        // each box inside or within margin of the other shape, and a static box's corners inside the body's box.
        internal static List<PhysicsContact> BodyContacts(Rigidbody body, float margin)
        {
            s_Contacts.Clear();
            Vector3 grow = new Vector3(margin, margin, margin);
            foreach (Collider bc in body.m_Colliders)
            {
                // Only a body's BoxColliders get contacts here, and only against colliders with no
                // rigidbody. So in this method bodies never push each other and other shapes on a
                // body are skipped, whereas Unity collides rigidbodies with one another and with
                // every collider shape.
                if (!(bc is BoxCollider box) || box.isTrigger || !box.Live) continue;
                int layer = box.Layer;
                bool sampled = false;
                foreach (Collider s in Near(box.m_Min - grow, box.m_Max + grow))
                {
                    if (s.m_Body is not null || s.isTrigger || s is CharacterController || !PhysicsGeometry.Overlap(box.m_Min, box.m_Max, s.m_Min, s.m_Max, margin)
                        || !s.Live || !LayersCollide(layer, s.Layer)) continue;
                    if (!sampled)
                    {
                        // The box's 26 sample points (corners, edge middles, face centres; not the centre), once per box.
                        sampled = true;
                        for (int i = 0, k = 0; i < 27; i++)
                            if (i != 13) s_Samples[k++] = box.ToWorld(Vector3.Scale(new Vector3(i % 3 - 1, i / 3 % 3 - 1, i / 9 - 1), box.m_H));
                    }
                    foreach (Vector3 p in s_Samples)
                        if (s.PointDepth(p, margin, out float sd, out Vector3 n)) Add(p, n, -sd, box, s);
                    if (s is BoxCollider sb)
                        for (int i = 0; i < 8; i++)
                        {
                            Vector3 p = sb.Corner(i);
                            if (box.PointDepth(p, margin, out float sd, out Vector3 n)) Add(p, -n, -sd, box, s);
                        }
                }
            }
            return s_Contacts;
        }

        static void Add(Vector3 p, Vector3 n, float depth, Collider own, Collider other)
        {
            PhysicsMaterial a = own.sharedMaterial, b = other.sharedMaterial;
            float sa = a != null ? a.staticFriction : 0.6f, da = a != null ? a.dynamicFriction : 0.6f, ba = a != null ? a.bounciness : 0f;
            float sb = b != null ? b.staticFriction : 0.6f, db = b != null ? b.dynamicFriction : 0.6f, bb = b != null ? b.bounciness : 0f;
            var fa = a != null ? a.frictionCombine : PhysicsMaterialCombine.Average;
            var fb = b != null ? b.frictionCombine : PhysicsMaterialCombine.Average;
            s_Contacts.Add(new PhysicsContact
            {
                point = p, normal = n, depth = depth,
                muS = PhysicsMaterial.Combine(sa, fa, sb, fb),
                muD = PhysicsMaterial.Combine(da, fa, db, fb),
                target = PhysicsMaterial.Combine(ba, a != null ? a.bounceCombine : 0, bb, b != null ? b.bounceCombine : 0),
            });
        }

        // Sequential impulses on the body's velocity: no approach beyond a gap, bounce, static/dynamic friction.
        internal static void SolveContacts(Rigidbody body, List<PhysicsContact> cs, Vector3 com, Quaternion q, ref Vector3 v, ref Vector3 w, float dt)
        {
            float invM = 1f / body.mass;
            var span = System.Runtime.InteropServices.CollectionsMarshal.AsSpan(cs);
            for (int i = 0; i < span.Length; i++)
            {
                ref PhysicsContact c = ref span[i];
                c.r = c.point - com;
                Vector3 rn = Vector3.Cross(c.r, c.normal);
                c.kn = invM + Vector3.Dot(rn, body.InvI(q, rn));
                float vn = Vector3.Dot(v + Vector3.Cross(w, c.r), c.normal), bounce = c.target;
                c.target = c.depth < 0f ? c.depth / dt : 0f; // a gap may close within this step
                if (bounce > 0f && vn < -1f && vn * dt < c.depth) c.target = MathF.Max(c.target, -bounce * vn);
            }
            for (int it = 0; it < 10; it++)
                for (int i = 0; i < span.Length; i++)
                {
                    ref PhysicsContact c = ref span[i];
                    Vector3 vel = v + Vector3.Cross(w, c.r);
                    float jn = MathF.Max(0f, c.jn + (c.target - Vector3.Dot(vel, c.normal)) / c.kn), dj = jn - c.jn;
                    c.jn = jn;
                    Apply(body, q, c.normal * dj, c.r, invM, ref v, ref w);
                    vel = v + Vector3.Cross(w, c.r);
                    Vector3 vt = vel - c.normal * Vector3.Dot(vel, c.normal);
                    float vtl = vt.magnitude;
                    if (vtl < 1e-7f) continue;
                    Vector3 t = vt / vtl, rt = Vector3.Cross(c.r, t);
                    float kt = invM + Vector3.Dot(rt, body.InvI(q, rt));
                    Vector3 jt = c.jt - t * (vtl / kt);
                    if (jt.magnitude > c.muS * c.jn) jt = jt.normalized * (c.muD * c.jn);
                    Apply(body, q, jt - c.jt, c.r, invM, ref v, ref w);
                    c.jt = jt;
                }
        }

        static void Apply(Rigidbody body, Quaternion q, Vector3 j, Vector3 r, float invM, ref Vector3 v, ref Vector3 w)
        {
            v += j * invM;
            w += body.InvI(q, Vector3.Cross(r, j));
        }

        // ---- triggers

        // Sends OnTriggerEnter/OnTriggerExit for the trigger colliders a moving collider started or stopped overlapping.
        internal static void UpdateTriggers(Collider m)
        {
            var inside = m.m_Inside ??= new List<Collider>();
            s_Now.Clear();
            if (m.Live)
                foreach (Collider t in Near(m.m_Min, m.m_Max))
                {
                    if (!t.isTrigger || ReferenceEquals(t, m) || (t.m_Body is not null && ReferenceEquals(t.m_Body, m.m_Body)) || !PhysicsGeometry.Overlap(m.m_Min, m.m_Max, t.m_Min, t.m_Max)
                        || !t.Live || !LayersCollide(m.Layer, t.Layer) || !Overlaps(m, t)) continue;
                    s_Now.Add(t);
                }
            bool same = inside.Count == s_Now.Count;
            for (int i = 0; same && i < s_Now.Count; i++) same = inside.Contains(s_Now[i]);
            // This method sends no OnTriggerStay while an overlap continues; Unity sends
            // OnTriggerStay at each physics step for every pair still overlapping.
            if (same) return;
            var now = s_Now.ToArray(); // messages may run queries
            for (int i = inside.Count - 1; i >= 0; i--)
            {
                Collider t = inside[i];
                if (Array.IndexOf(now, t) >= 0) continue;
                inside.RemoveAt(i);
                // A collider disabled or destroyed inside a trigger sends no exit, as in Unity.
                if (t.Live && m.Live) Send(t, m, "OnTriggerExit");
            }
            foreach (Collider t in now)
                if (!inside.Contains(t)) { inside.Add(t); Send(t, m, "OnTriggerEnter"); }
        }

        static bool Overlaps(Collider m, Collider t)
        {
            if (!(t is BoxCollider tb)) return true; // other trigger shapes: by bounds
            if (m is BoxCollider mb) return PhysicsGeometry.BoxesOverlap(mb, tb);
            if (m is CharacterController cc)
            {
                s_Probe.Clear();
                tb.CapsuleContacts(cc.m_A, cc.m_B, cc.m_R, s_Probe);
                return s_Probe.Count > 0;
            }
            // Any other moving shape, such as a MeshCollider on a body, counts as inside a box
            // trigger as soon as the bounds overlap; Unity tests the shapes themselves.
            return true;
        }

        static void Send(Collider trigger, Collider other, string message)
        {
            Dispatch(trigger, other, message);
            Dispatch(other, trigger, message);
        }

        static void Dispatch(Collider to, Collider arg, string message)
        {
            if (to.m_Destroyed) return;
            MonoBehaviour.EngineSendMessage(to.gameObject, message, arg);
            if (to.m_Body is not null && !ReferenceEquals(to.m_Body.gameObject, to.gameObject)) MonoBehaviour.EngineSendMessage(to.m_Body.gameObject, message, arg);
        }
    }
}
