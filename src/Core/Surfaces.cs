using System;
using LastRide.Fire;
using UnityEngine;

namespace LastRide.Core
{
    /// <summary>
    /// Какая поверхность под точкой.
    /// SurfaceZone регистрирует резолвер при включении.
    /// </summary>
    public static class Surfaces
    {
        /// <summary>
        /// With no resolver, At reports Snow everywhere.
        /// </summary>
        public static Func<Vector3, SurfaceType> Resolver;

        public static SurfaceType At(Vector3 worldPosition) =>
            Resolver != null ? Resolver(worldPosition) : SurfaceType.Snow;

        /// <summary>
        /// Drops a resolver left from an earlier play session.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void Reset() => Resolver = null;
    }
}
