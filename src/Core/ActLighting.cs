/*
 * Holds one act's look as plain serializable values: color grading and post-processing strengths,
 * sun color, intensity and rotation, three ambient colors, and the sky's zenith and horizon
 * colors. The Range and Min attributes only constrain Inspector editing, so values assigned from
 * code are not clamped here.
 */
using System;
using UnityEngine;

namespace LastRide.Core
{
    /// <summary>
    /// Параметры цвета, света, неба и пост-обработки одного акта.
    /// </summary>
    [Serializable]
    public sealed class ActLighting
    {
        [Header("Цвет и пост-обработка")]
        [Tooltip("Color Adjustments / White Balance: температура (−100..100).")]
        [Range(-100f, 100f)]
        public float colorTemperature;

        [Tooltip("Color Adjustments: экспозиция после обработки (EV). Акт 3 уходит в белое.")]
        [Range(-2f, 2f)]
        public float postExposure;

        /// <summary>
        /// Saturation and contrast use the same −100..100 scale and start at 0 because they have no
        /// initializer.
        /// </summary>
        [Range(-100f, 100f)]
        public float saturation;

        [Range(-100f, 100f)]
        public float contrast;

        [Tooltip("Color Adjustments: цветовой фильтр (множитель цвета кадра).")]
        public Color colorFilter = Color.white;

        [Tooltip("Film Grain: сила зерна, 0..1.")]
        [Range(0f, 1f)]
        public float filmGrain = 0.15f;

        [Tooltip("Базовая виньетка (холод добавляется сверху).")]
        [Range(0f, 1f)]
        public float vignette = 0.2f;

        [Tooltip("Bloom: сила свечения (Искра, огни Маяка).")]
        [Range(0f, 3f)]
        public float bloom = 0.6f;

        public Color sunColor = new Color(1f, 0.8f, 0.6f);

        [Min(0f)]
        public float sunIntensity = 1.1f;

        /// <summary>
        /// These are Euler angles in degrees; the default gives a pitch of 15 and a yaw of −40.
        /// </summary>
        public Vector3 sunEuler = new Vector3(15f, -40f, 0f);

        /// <summary>
        /// The ambient defaults darken from sky to equator to ground, and the ground color leans
        /// most toward blue.
        /// </summary>
        public Color ambientSky = new Color(0.7f, 0.65f, 0.7f);
        public Color ambientEquator = new Color(0.55f, 0.52f, 0.58f);
        public Color ambientGround = new Color(0.35f, 0.38f, 0.5f);

        [Header("Небо")]
        [Tooltip("Цвет неба в зените.")]
        public Color skyZenith = new Color(0.35f, 0.5f, 0.75f);

        [Tooltip("Цвет неба у горизонта (закат в акте 1).")]
        public Color skyHorizon = new Color(1f, 0.78f, 0.62f);
    }
}
