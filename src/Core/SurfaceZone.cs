/*
 * Marks a box-shaped area as having a surface type. Enabled zones add themselves to a static list
 * and install Resolve as Surfaces.Resolver. For a given point, Resolve returns the type of the
 * highest-priority zone that contains it, or Snow when none does. Containment is computed
 * geometrically from the BoxCollider's center and size, not through physics contacts.
 */
using System;
using System.Collections.Generic;
using LastRide.Fire;
using UnityEngine;

namespace LastRide.Core
{
    [RequireComponent(typeof(BoxCollider))]
    public sealed class SurfaceZone : MonoBehaviour
    {
        public SurfaceType type = SurfaceType.Ice;

        /// <summary>
        /// When zones overlap with equal priority, the one earlier in the active list wins, because
        /// Resolve only replaces a result on a strictly higher priority.
        /// </summary>
        [Tooltip("При пересечении зон выигрывает больший приоритет.")]
        public int priority;

        /// <summary>
        /// The list is static and shared by all zones. OnEnable adds a zone once and OnDisable
        /// removes it.
        /// </summary>
        private static readonly List<SurfaceZone> Active = new List<SurfaceZone>();
        public static IReadOnlyList<SurfaceZone> All => Active;

        private BoxCollider _box;

        private void Awake()
        {
            _box = GetComponent<BoxCollider>();
            // The collider is made a trigger so the zone never physically blocks anything.
            _box.isTrigger = true;
        }

        private void OnEnable()
        {
            if (!Active.Contains(this)) Active.Add(this);
            // Every enabled zone assigns the same static method, so repeated assignment has no
            // extra effect. Disabling zones leaves the resolver set, and with an empty list it
            // returns Snow.
            Surfaces.Resolver = Resolve;
        }

        private void OnDisable() => Active.Remove(this);

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetStatics() => Active.Clear();

        public bool Contains(Vector3 worldPoint)
        {
            if (_box == null) _box = GetComponent<BoxCollider>();
            // Working in local space takes the transform's position, rotation and scale into
            // account. Example: with size (4,2,4) and center zero, a local point (1.5, 0.5, -2) is
            // inside because bounds are inclusive, while (2.1, 0, 0) is outside.
            var local = transform.InverseTransformPoint(worldPoint) - _box.center;
            var half = _box.size * 0.5f;
            return Mathf.Abs(local.x) <= half.x && Mathf.Abs(local.y) <= half.y && Mathf.Abs(local.z) <= half.z;
        }

        private static SurfaceType Resolve(Vector3 worldPoint)
        {
            var type = SurfaceType.Snow;
            // Starting from int.MinValue lets any zone win, except one whose own priority is
            // int.MinValue. Example: an Ice zone with priority 0 and a Snow zone with priority 5
            // both containing the point resolve to Snow.
            int best = int.MinValue;
            for (int i = 0; i < Active.Count; i++)
            {
                var z = Active[i];
                if (z.priority <= best || !z.Contains(worldPoint)) continue;
                best = z.priority;
                type = z.type;
            }
            return type;
        }

        private void OnDrawGizmos()
        {
            // Fetches the collider directly because gizmos can draw in the editor before Awake has
            // run.
            var box = GetComponent<BoxCollider>();
            if (box == null) return;
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.color = type == SurfaceType.Ice ? new Color(0.4f, 0.8f, 1f, 0.25f) : new Color(1f, 1f, 1f, 0.25f);
            Gizmos.DrawCube(box.center, box.size);
            Gizmos.color = type == SurfaceType.Ice ? new Color(0.4f, 0.8f, 1f, 0.9f) : new Color(0.9f, 0.9f, 0.9f, 0.9f);
            Gizmos.DrawWireCube(box.center, box.size);
        }
    }
}
