// Stand-in for Unity's physics enums, PhysicsMaterial and RaycastHit (not the engine): written from the game's calls and Unity's documented behaviour.
namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }
    public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }
    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2, ContinuousSpeculative = 3 }
    [System.Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }
    public enum PhysicsMaterialCombine { Average = 0, Multiply = 1, Minimum = 2, Maximum = 3 }

    public sealed class PhysicsMaterial : Object
    {
        public PhysicsMaterial() { }
        public PhysicsMaterial(string name) { this.name = name; }

        public float dynamicFriction { get; set; } = 0.6f;
        public float staticFriction { get; set; } = 0.6f;
        public float bounciness { get; set; }
        public PhysicsMaterialCombine frictionCombine { get; set; }
        public PhysicsMaterialCombine bounceCombine { get; set; }

        // The mode of higher priority wins: Average < Minimum < Multiply < Maximum.
        static int Rank(PhysicsMaterialCombine m) => m == PhysicsMaterialCombine.Minimum ? 1 : m == PhysicsMaterialCombine.Multiply ? 2 : (int)m;

        internal static float Combine(float a, PhysicsMaterialCombine ma, float b, PhysicsMaterialCombine mb)
        {
            switch (Rank(ma) >= Rank(mb) ? ma : mb)
            {
                case PhysicsMaterialCombine.Minimum: return Mathf.Min(a, b);
                case PhysicsMaterialCombine.Maximum: return Mathf.Max(a, b);
                case PhysicsMaterialCombine.Multiply: return a * b;
                default: return (a + b) * 0.5f;
            }
        }
    }

    /// <summary>
    /// This stub's RaycastHit holds only collider, point, normal and distance, while Unity's also
    /// exposes members such as rigidbody, transform and triangleIndex.
    /// </summary>
    public struct RaycastHit
    {
        internal Collider m_Collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_Collider;
    }
}
