// Stand-in for Unity's UnityEngine.Light and Camera (not the engine): they hold their settings; Camera.main finds the main camera.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum LightType { Spot, Directional, Point }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
    }

    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> _all = new List<Camera>();

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;

        // The first enabled camera tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (var c in _all) if (c != null && c.isActiveAndEnabled && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        internal override void EngineAttach() { base.EngineAttach(); _all.Add(this); }
        internal override void EngineDetach() { _all.Remove(this); base.EngineDetach(); }
    }
}
