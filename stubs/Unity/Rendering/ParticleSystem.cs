// Stand-in for Unity's UnityEngine.ParticleSystem, its modules and ParticleSystemRenderer (not the engine): settings held, no particles simulated.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemSimulationSpace { Local, World, Custom }
    /// <summary>
    /// Only four of Unity's shape types are declared, each with Unity's own number; Unity's values
    /// 1 and 3 and those above 5 name shapes that cannot be chosen here.
    /// </summary>
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5 }
    public enum ParticleSystemNoiseQuality { Low, Medium, High }
    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, VerticalBillboard, Mesh }
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
    }

    public sealed class ParticleSystem : Component
    {
        /// <summary>
        /// Holds only constant modes; Unity's MinMaxCurve can also carry curves, which this struct
        /// has no fields for.
        /// </summary>
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constantMin, constantMax;
            public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = constantMax = constant; }
            public MinMaxCurve(float min, float max) { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        // Modules are classes here, so `var m = ps.main; m.loop = true;` changes the system as Unity's module structs do.
        public sealed class MainModule
        {
            public ParticleSystemSimulationSpace simulationSpace { get; set; }
            public bool loop { get; set; } = true;
            public bool playOnAwake { get; set; } = true;
            public MinMaxCurve gravityModifier { get; set; }
            public int maxParticles { get; set; } = 1000;
            public MinMaxCurve startLifetime { get; set; } = 5f;
            public MinMaxCurve startSize { get; set; } = 1f;
            public MinMaxCurve startSpeed { get; set; } = 5f;
            public MinMaxGradient startColor { get; set; } = Color.white;
        }

        public sealed class EmissionModule
        {
            public bool enabled { get; set; } = true;
            public MinMaxCurve rateOverTime { get; set; } = 10f;
        }

        public sealed class ShapeModule
        {
            public bool enabled { get; set; } = true;
            public ParticleSystemShapeType shapeType { get; set; } = ParticleSystemShapeType.Cone;
            public Vector3 scale { get; set; } = Vector3.one;
        }

        public sealed class VelocityOverLifetimeModule
        {
            public bool enabled { get; set; }
            public ParticleSystemSimulationSpace space { get; set; }
            public MinMaxCurve x { get; set; }
            public MinMaxCurve y { get; set; }
            public MinMaxCurve z { get; set; }
        }

        public sealed class NoiseModule
        {
            public bool enabled { get; set; }
            public ParticleSystemNoiseQuality quality { get; set; } = ParticleSystemNoiseQuality.High;
            public float frequency { get; set; } = 0.5f;
            public MinMaxCurve scrollSpeed { get; set; }
            public bool damping { get; set; } = true;
            public MinMaxCurve strength { get; set; } = 1f;
        }

        public MainModule main { get; } = new MainModule();
        public EmissionModule emission { get; } = new EmissionModule();
        public ShapeModule shape { get; } = new ShapeModule();
        public VelocityOverLifetimeModule velocityOverLifetime { get; } = new VelocityOverLifetimeModule();
        public NoiseModule noise { get; } = new NoiseModule();

        public bool isPlaying { get; private set; }

        public void Play(bool withChildren = true) { isPlaying = true; ForChildren(withChildren, p => p.isPlaying = true); }

        /// <summary>
        /// stopBehavior is ignored, since no particles are held: both behaviours just clear
        /// isPlaying here and, with withChildren, on child systems, where Unity's
        /// StopEmittingAndClear also removes the live particles.
        /// </summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            isPlaying = false;
            ForChildren(withChildren, p => p.isPlaying = false);
        }

        void ForChildren(bool withChildren, System.Action<ParticleSystem> act)
        {
            if (!withChildren) return;
            foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) if (p != this) act(p);
        }

        // A system added at run time starts playing when its main module says playOnAwake, and comes with its renderer.
        internal override void EngineAttach()
        {
            base.EngineAttach();
            if (GetComponent<ParticleSystemRenderer>() == null) gameObject.AddComponent<ParticleSystemRenderer>();
            isPlaying = main.playOnAwake && gameObject.activeInHierarchy;
        }
    }
}
