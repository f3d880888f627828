using UnityEngine;

namespace LastRide.Level
{
    // ------------------------------------------------------------------
    // Terrain support pad — a flat disc of terrain near the road
    // ------------------------------------------------------------------
    public struct TerrainPad
    {
        /// <summary>
        /// Horizontal position only; the pad's vertical level comes from height.
        /// </summary>
        public Vector2 center;
        /// <summary>Distance from centre at which the pad starts fading (blend transitions to edge).</summary>
        public float radius;
        /// <summary>Width of the soft blend zone around the pad.</summary>
        public float blend;
        /// <summary>
        /// Level the flat disc is held at inside radius, before the blend zone.
        /// </summary>
        public float height;
        /// <summary>When true the pad shape is ignored by the road-proximity fade-out (undulation).</summary>
        public bool ignoreRoadFade;
    }
}
