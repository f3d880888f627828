using UnityEngine;

namespace LastRide.ProcGen
{
    // Per-vertex surface channels:
    //   snow     : how much settled snow this surface may show.
    //   emission : 0 normal lighting, >0 self-lit.
    // Surface.Default is 1 (snow all over), NoSnow is 0.
    public struct Surface
    {
        public float snow, emission;
        public Surface(float snow, float emission) { this.snow = snow; this.emission = emission; }
        /// <summary>
        /// Glow clears snow, so self-lit surfaces never show settled snow.
        /// </summary>
        public static Surface Glow(float emission) => new Surface(0f, emission);
        /// <summary>
        /// x holds snow, y holds emission.
        /// </summary>
        public Vector2 ToVector() => new Vector2(snow, emission);

        public static readonly Surface Default = new Surface(1f, 0f);
        public static readonly Surface NoSnow = new Surface(0f, 0f);
    }
}
