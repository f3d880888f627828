// Stand-in for Unity's UnityEngine.CharacterController (not the engine): upright capsule moved by collide-and-slide, written from Unity's documented behaviour.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's CharacterController, this has no skinWidth, minMoveDistance, velocity,
    /// collisionFlags or SimpleMove, and Move sends no OnControllerColliderHit messages.
    /// </summary>
    public class CharacterController : Collider
    {
        internal Vector3 m_A, m_B; // world axis ends
        internal float m_R;
        static readonly List<PhysicsContact> s_Contacts = new List<PhysicsContact>();

        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }
        public float slopeLimit { get; set; } = 45f;
        public float stepOffset { get; set; } = 0.3f;
        public bool isGrounded { get; private set; }

        internal override void Sync()
        {
            PhysicsGeometry.WorldPose(transform, out Vector3 pos, out Quaternion rot, out Vector3 s);
            Vector3 c = pos + rot * Vector3.Scale(s, center);
            m_R = radius * MathF.Max(MathF.Abs(s.x), MathF.Abs(s.z));
            float half = MathF.Max(height * MathF.Abs(s.y) * 0.5f - m_R, 0f);
            m_A = c - Vector3.up * half; m_B = c + Vector3.up * half;
            Vector3 e = new Vector3(m_R, m_R, m_R);
            m_Min = m_A - e; m_Max = m_B + e;
        }

        internal override bool Cast(Vector3 o, Vector3 d, float maxT, float r, ref RaycastHit hit)
        {
            float rr = m_R + r;
            if ((PhysicsGeometry.ClosestOnSegment(o, m_A, m_B) - o).sqrMagnitude <= rr * rr) return false;
            if (!PhysicsGeometry.RayCapsule(o, d, m_A, m_B, rr, out float t) || t > maxT) return false;
            Vector3 centre = o + d * t, axis = PhysicsGeometry.ClosestOnSegment(centre, m_A, m_B);
            hit.normal = (centre - axis).normalized;
            hit.point = axis + hit.normal * m_R;
            hit.distance = t;
            return true;
        }

        /// <summary>
        /// Every motion is applied here, however short; Unity does not move at all when the motion
        /// is shorter than minMoveDistance, which defaults to 0.001.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            if (!Live) return CollisionFlags.None;
            Physics.EngineSync();
            Sync();
            bool wasGrounded = isGrounded;
            var flags = CollisionFlags.None;
            Vector3 offset = Vector3.zero;
            int n = Math.Clamp((int)MathF.Ceiling(motion.magnitude / MathF.Max(m_R * 0.5f, 0.01f)), 1, 64);
            for (int i = 0; i < n; i++)
            {
                offset += motion / n;
                flags |= Resolve(ref offset, wasGrounded);
            }
            // Walking down a slope or off a small step: stay on the ground within stepOffset.
            if (wasGrounded && motion.y <= 0f && (flags & CollisionFlags.Below) == 0 && stepOffset > 0f)
            {
                Vector3 low = offset + Vector3.down * stepOffset;
                if ((Resolve(ref low, true) & CollisionFlags.Below) != 0) { offset = low; flags |= CollisionFlags.Below; }
            }
            transform.position += offset;
            Sync();
            isGrounded = (flags & CollisionFlags.Below) != 0;
            Physics.UpdateTriggers(this);
            return flags;
        }

        // Pushes the capsule (moved by offset) out of non-trigger colliders of colliding layers.
        CollisionFlags Resolve(ref Vector3 offset, bool grounded)
        {
            var flags = CollisionFlags.None;
            float cosSlope = MathF.Cos(slopeLimit * Mathf.Deg2Rad);
            for (int iter = 0; iter < 4; iter++)
            {
                Vector3 a = m_A + offset, b = m_B + offset;
                s_Contacts.Clear();
                Physics.CapsuleContacts(this, a, b, m_R, s_Contacts);
                if (s_Contacts.Count == 0) break;
                // Walkable ground lifts straight up, so standing on a slope does not slide.
                float up = 0f;
                foreach (var c in s_Contacts)
                    if (c.normal.y >= cosSlope) { up = MathF.Max(up, c.depth / c.normal.y); flags |= CollisionFlags.Below; }
                Vector3 done = Vector3.up * up;
                foreach (var c in s_Contacts)
                {
                    if (c.normal.y >= cosSlope) continue;
                    float d = c.depth - Vector3.Dot(done, c.normal);
                    if (d <= 1e-5f) continue;
                    Vector3 push;
                    if (c.normal.y < -0.3f && c.point.y > (a.y + b.y) * 0.5f) { flags |= CollisionFlags.Above; push = c.normal * d; }
                    else
                    {
                        flags |= CollisionFlags.Sides;
                        Vector3 h = new Vector3(c.normal.x, 0f, c.normal.z);
                        float l = h.magnitude;
                        if (c.edge && grounded && c.normal.y > 0.05f && c.point.y - (a.y - m_R) <= stepOffset)
                            push = Vector3.up * MathF.Min(d / c.normal.y, stepOffset); // climbing a step
                        else if (l < 1e-4f) push = c.normal * d;
                        else push = h / l * MathF.Min(d / l, m_R);
                    }
                    done += push;
                }
                offset += done;
                if (done.sqrMagnitude < 1e-10f) break;
            }
            return flags;
        }
    }
}
