// Stand-in for Unity's UnityEngine.Rigidbody (not the engine): semi-implicit Euler body, written from the game's calls and Unity's documented behaviour.
using System;
using System.Collections.Generic;
using static UnityEngine.PhysicsGeometry;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        float m_Mass = 1f;
        Vector3 m_Com;
        bool m_AutoCom = true;
        internal bool m_PropsDirty = true;
        internal readonly List<Collider> m_Colliders = new List<Collider>();
        // Inverse inertia tensor about the centre of mass, in the body's local axes (row-major 3x3).
        readonly float[] m_InvI = new float[9];
        Vector3 m_Force, m_Torque, m_AngAcc, m_DV, m_DW, m_AngImpulse;

        public float mass { get => m_Mass; set { m_Mass = Mathf.Max(1e-7f, value); m_PropsDirty = true; } }
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public float maxAngularVelocity { get; set; } = 50f;
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        public bool automaticCenterOfMass { get => m_AutoCom; set { m_AutoCom = value; m_PropsDirty = true; } }
        public Vector3 centerOfMass
        {
            get { EnsureProps(); return m_Com; }
            set { m_Com = value; m_AutoCom = false; m_PropsDirty = true; }
        }
        public Vector3 worldCenterOfMass => transform.position + transform.rotation * centerOfMass;

        public Vector3 position
        {
            get => transform.position;
            // Unlike Unity, where a write to Rigidbody.position reaches the Transform only after
            // the next physics step, this stub moves the transform at once and then tells Physics
            // the body moved.
            set { transform.position = value; Physics.Moved(this); }
        }
        public Quaternion rotation
        {
            get => transform.rotation;
            set { transform.rotation = value; Physics.Moved(this); }
        }

        internal override void EngineAttach() => Physics.Register(this);
        internal override void EngineDetach() => Physics.Unregister(this);

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: m_Force += force; break;
                case ForceMode.Acceleration: m_Force += force * m_Mass; break;
                case ForceMode.Impulse: m_DV += force / m_Mass; break;
                default: m_DV += force; break;
            }
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: m_Torque += torque; break;
                case ForceMode.Acceleration: m_AngAcc += torque; break;
                case ForceMode.Impulse: m_AngImpulse += torque; break;
                default: m_DW += torque; break;
            }
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.Acceleration) { force *= m_Mass; mode = ForceMode.Force; }
            else if (mode == ForceMode.VelocityChange) { force *= m_Mass; mode = ForceMode.Impulse; }
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint) =>
            linearVelocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass);

        internal bool Live => !m_Destroyed && m_GameObject is not null && m_GameObject.m_ActiveInHierarchy;

        // Inverse inertia applied to a world vector for the body rotation q.
        internal Vector3 InvI(Quaternion q, Vector3 w)
        {
            Vector3 l = Conj(q) * w;
            float[] m = m_InvI;
            return q * new Vector3(m[0] * l.x + m[1] * l.y + m[2] * l.z, m[3] * l.x + m[4] * l.y + m[5] * l.z, m[6] * l.x + m[7] * l.y + m[8] * l.z);
        }

        /// <summary>
        /// This stub derives the centre of mass and inertia only from the body's live, non-trigger
        /// BoxColliders, sharing mass by box volume, whereas Unity also counts sphere, capsule and
        /// mesh colliders. A body with none of these boxes gets its automatic centre at the local
        /// origin.
        /// </summary>
        internal void EnsureProps()
        {
            if (!m_PropsDirty) return;
            Physics.EngineSync();
            m_PropsDirty = false;
            Quaternion qi = Conj(transform.rotation);
            Vector3 pos = transform.position;
            float total = 0f;
            Vector3 com = Vector3.zero;
            foreach (Collider c in m_Colliders)
                if (c is BoxCollider b && !b.isTrigger && b.Live) { float v = Volume(b); total += v; com += (qi * (b.m_C - pos)) * v; }
            if (m_AutoCom) m_Com = total > 0f ? com / total : Vector3.zero;
            // Inertia of the boxes (mass shared by volume) about the centre of mass; a unit cube without boxes.
            var I = new float[9];
            if (total <= 0f) I[0] = I[4] = I[8] = m_Mass / 6f;
            foreach (Collider c in m_Colliders)
            {
                if (!(c is BoxCollider b) || b.isTrigger || !b.Live) continue;
                float mi = m_Mass * Volume(b) / total;
                Vector3 h2 = Vector3.Scale(b.m_H, b.m_H), d = qi * (b.m_C - pos) - m_Com;
                Vector3 diag = new Vector3(h2.y + h2.z, h2.x + h2.z, h2.x + h2.y) * (mi / 3f);
                Vector3 r0 = qi * b.m_A0, r1 = qi * b.m_A1, r2 = qi * b.m_A2;
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 3; j++)
                        I[3 * i + j] += C(r0, i) * C(r0, j) * diag.x + C(r1, i) * C(r1, j) * diag.y + C(r2, i) * C(r2, j) * diag.z
                                        + mi * ((i == j ? d.sqrMagnitude : 0f) - C(d, i) * C(d, j));
            }
            Invert(I, m_InvI);
        }

        static float Volume(BoxCollider b) => MathF.Max(8f * b.m_H.x * b.m_H.y * b.m_H.z, 1e-6f);

        static void Invert(float[] m, float[] o)
        {
            float c0 = m[4] * m[8] - m[5] * m[7], c1 = m[5] * m[6] - m[3] * m[8], c2 = m[3] * m[7] - m[4] * m[6];
            float det = m[0] * c0 + m[1] * c1 + m[2] * c2;
            if (MathF.Abs(det) < 1e-20f) { Array.Clear(o); return; }
            float k = 1f / det;
            o[0] = c0 * k; o[1] = (m[2] * m[7] - m[1] * m[8]) * k; o[2] = (m[1] * m[5] - m[2] * m[4]) * k;
            o[3] = c1 * k; o[4] = (m[0] * m[8] - m[2] * m[6]) * k; o[5] = (m[2] * m[3] - m[0] * m[5]) * k;
            o[6] = c2 * k; o[7] = (m[1] * m[6] - m[0] * m[7]) * k; o[8] = (m[0] * m[4] - m[1] * m[3]) * k;
        }

        // One fixed step: forces, gravity, damping, contacts with static colliders, integration, push-out.
        internal void Step(float dt)
        {
            EnsureProps();
            Transform t = transform;
            Quaternion q = t.rotation;
            Vector3 com = t.position + q * m_Com;
            Vector3 v = linearVelocity + (m_Force / m_Mass + Physics.gravity) * dt + m_DV;
            Vector3 w = angularVelocity + InvI(q, m_Torque * dt + m_AngImpulse) + m_AngAcc * dt + m_DW;
            m_Force = m_Torque = m_AngAcc = m_DV = m_DW = m_AngImpulse = Vector3.zero;
            v *= MathF.Max(0f, 1f - linearDamping * dt);
            w *= MathF.Max(0f, 1f - angularDamping * dt);
            if (w.magnitude > maxAngularVelocity) w = w.normalized * maxAngularVelocity;

            var contacts = Physics.BodyContacts(this, 0.05f + v.magnitude * dt);
            if (contacts.Count > 0) Physics.SolveContacts(this, contacts, com, q, ref v, ref w, dt);

            com += v * dt;
            q = Turn(q, w, dt);
            t.SetPositionAndRotation(com - q * m_Com, q);
            linearVelocity = v;
            angularVelocity = w;
            Physics.Moved(this, true);

            // Push out of what it still sinks into, deepest first.
            for (int k = 0; k < 3; k++)
            {
                contacts = Physics.BodyContacts(this, 0f);
                float deepest = 0.004f;
                Vector3 n = Vector3.zero;
                foreach (var c in contacts) if (c.depth > deepest) { deepest = c.depth; n = c.normal; }
                if (n == Vector3.zero) break;
                t.position += n * (deepest - 0.003f);
                Physics.Moved(this, true);
            }
        }
    }
}
