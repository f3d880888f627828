/*
 * Turns a segment's authored count of optional pickups into the count for this difficulty by
 * scaling it and then applying a guaranteed floor.
 */
using UnityEngine;

namespace LastRide.Core
{
    /// <summary>
    /// Профиль сложности: влияет на количество необязательных подборов.
    /// </summary>
    [CreateAssetMenu(menuName = "The Last Ride/Difficulty Profile", fileName = "Difficulty")]
    public sealed class DifficultyProfile : ScriptableObject
    {
        public string id = "easy";
        public string displayName = "Лёгкая";

        [TextArea]
        public string description = "Акцент на истории.";

        [Tooltip("Множитель количества необязательных подборов.")]
        [Range(0f, 1f)]
        public float optionalPickupMultiplier = 1f;

        [Tooltip("Гарантированный минимум необязательных подборов на каждом отрезке пути.")]
        [Min(0)]
        public int guaranteedPickupsPerSegment = 1;

        /// <summary>Итоговое количество подборов на отрезке.</summary>
        public int ResolvePickupCount(int authored)
        {
            // A zero or negative authored count returns 0 before the guarantee applies.
            if (authored <= 0)
            {
                return 0;
            }

            int scaled = Mathf.RoundToInt(authored * optionalPickupMultiplier);
            // The clamp caps the guarantee at authored: authored 2, multiplier 0, guarantee 3
            // gives max(0, 3) = 3, clamped to 2.
            return Mathf.Clamp(Mathf.Max(scaled, guaranteedPickupsPerSegment), 0, authored);
        }
    }
}
