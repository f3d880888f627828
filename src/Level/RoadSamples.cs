using UnityEngine;

namespace LastRide.Level
{
    /// <summary>
    /// One sampled point on the road's reference axis.
    /// </summary>
    public struct RoadProjection
    {
        /// <summary>Arc-length distance along the spine at this sample point.</summary>
        public float distance;

        /// <summary>Signed lateral offset from axis centre (positive = right).</summary>
        public float lateral;

        /// <summary>
        /// Vertical offset of the probe point from the axis at the sampled point.
        /// </summary>
        public float height;

        /// <summary>World XZ distance from probe point to nearest axis sample.</summary>
        public float axisDistance;

        /// <summary>World-space position of the sampled axis point.</summary>
        public Vector3 axisPoint;
    }

    /// <summary>Full geometric sample at a spine position.</summary>
    public struct RoadSample
    {
        /// <summary>
        /// Spine position the sample was taken at; every other field describes the road at that
        /// point.
        /// </summary>
        public float    distance;
        public Vector3  position;
        public Vector3  tangent;
        public Vector3  flatTangent;
        /// <summary>
        /// right, up and tangent are separate vectors, and nothing here guarantees they stay
        /// orthogonal.
        /// </summary>
        public Vector3  right;
        public Vector3  up;
        public float    width;
        public float    slopeDeg;
    }
}
