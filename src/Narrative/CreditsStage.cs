using LastRide.Core;
using UnityEngine;

namespace LastRide.Narrative
{
    /// <summary>
    /// Финальная сцена — титры: растущий цветок <see cref="FlowerGrowth"/>,
    /// камера титров между двумя точками и цель взгляда.
    /// </summary>
    public sealed class CreditsStage : MonoBehaviour
    {
        public FlowerGrowth flower;

        /// <summary>
        /// Start and end poses for the credits camera. This component only holds references and
        /// moves nothing itself.
        /// </summary>
        public Transform cameraStart;
        public Transform cameraEnd;

        public Transform lookTarget;

        [Tooltip("Поле зрения камеры титров, градусов.")]
        public float fieldOfView = 38f;
    }
}
