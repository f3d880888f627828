/*
 * Serializable group of weather settings edited in the Unity inspector: base screen frost, snow
 * density and fall speed, wind strength and heading, Exp2 fog density and colour, and the seconds
 * it takes to freeze from full warmth.
 */
using System;
using UnityEngine;

namespace LastRide.Core
{
    /// <summary>Пресет погоды: иней, снег, ветер, туман и время замерзания.</summary>
    [Serializable]
    public sealed class WeatherPreset
    {
        [Tooltip("Базовый иней на экране, 0..1 (холод добавляется сверху).")]
        [Range(0f, 1f)] public float frost;
        [Tooltip("Плотность снега, 0..1 (масштаб эмиссии частиц).")]
        [Range(0f, 1f)] public float snowDensity = 0.2f;
        [Tooltip("Скорость падения/сноса снега, м/с.")]
        [Min(0f)] public float snowSpeed = 1f;
        [Tooltip("Сила ветра, м/с.")]
        [Min(0f)] public float windStrength = 2f;
        [Tooltip("Направление ветра в градусах (0 = вдоль +Z мира).")]
        public float windDirectionDeg = 90f;
        [Tooltip("Плотность тумана (Exp2).")]
        [Min(0f)] public float fogDensity = 0.004f;
        /// <summary>
        /// Fog colour has no tooltip or range; its default is a pale bluish grey with alpha 1 from
        /// the three-argument Color constructor.
        /// </summary>
        public Color fogColor = new Color(0.75f, 0.78f, 0.86f);
        /// <summary>
        /// The Min attribute clamps only values typed in the inspector, so code that assigns
        /// freezeSeconds directly can still set it below 0.1.
        /// </summary>
        [Tooltip("Время от полного тепла до 0 снаружи, с.")]
        [Min(0.1f)] public float freezeSeconds = 90f;
    }
}
