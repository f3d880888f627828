using System.Collections.Generic;
using LastRide.Core;
using UnityEngine;

namespace LastRide.Fire
{
    /// <summary>
    /// Groups FuelPickup objects belonging to one route segment and applies the
    /// resolved profile count: optional pickups are ordered by a stable hash, the
    /// first X stay and the rest are suppressed, the same on every run.
    /// </summary>
    public sealed class PickupSegment : MonoBehaviour
    {
        public string segmentId = "";

        void Start()
        {
            Apply(GameManager.Instance != null ? GameManager.Instance.Difficulty : null);
        }

        public void Apply(DifficultyProfile difficulty)
        {
            var optional = new List<FuelPickup>();
            foreach (FuelPickup p in GetComponentsInChildren<FuelPickup>(true))
                if (p.optional) optional.Add(p);

            int kept = difficulty != null ? difficulty.ResolvePickupCount(optional.Count) : optional.Count;
            // The key includes the object name, so pickups with empty ids still sort apart. The
            // order does not depend on hierarchy order.
            optional.Sort((a, b) => StableHash(segmentId + "|" + a.pickupId + "|" + a.name)
                .CompareTo(StableHash(segmentId + "|" + b.pickupId + "|" + b.name)));
            // Non-optional pickups are never touched. A kept count at or above the list size
            // suppresses none.
            for (int i = 0; i < optional.Count; i++) optional[i].SetSuppressed(i >= kept);
        }

        /// <summary>
        /// 32-bit FNV-1a. Unlike string.GetHashCode, it is fixed across runs.
        /// </summary>
        static uint StableHash(string s)
        {
            unchecked
            {
                uint h = 2166136261u;
                for (int i = 0; i < s.Length; i++) { h ^= s[i]; h *= 16777619u; }
                return h;
            }
        }
    }
}
