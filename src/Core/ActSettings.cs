/*
 * Gathers one act's setup into an asset: which act it is, switches for the storm cycle, the summit
 * blend and gusts, a transition time, three weather presets, lighting, and a freeze time for when
 * the lamp is out. Per the tooltips, calm is the main weather, storm alternates with it in act 2,
 * and summit is the end point of act 3's blend.
 */
using UnityEngine;

namespace LastRide.Core
{
    /// <summary>
    /// Настройки одного акта: погода, свет, цвет и пост-обработка.
    /// </summary>
    [CreateAssetMenu(menuName = "The Last Ride/Act Settings", fileName = "ActSettings")]
    public sealed class ActSettings : ScriptableObject
    {
        public ActId act = ActId.Act1;

        [Tooltip("Включить цикл «Шторм ↔ Затишье» (только акт 2).")]
        public bool stormCycle;

        [Tooltip("Погода стихает к концу акта: интерполяция calm → summit по прогрессу пути (акт 3).")]
        public bool blendToSummit;

        [Tooltip("Порывы ветра в этом акте.")]
        public bool gusts;

        [Tooltip("Длительность плавного перехода к параметрам этого акта, с.")]
        [Min(0f)]
        public float transitionSeconds = 15f;

        [Header("Погода")]
        [Tooltip("Основная погода акта (в акте 2 — фаза «Затишье», в акте 3 — у подножия).")]
        public WeatherPreset calm = new WeatherPreset();

        public WeatherPreset storm = new WeatherPreset();

        /// <summary>
        /// x is the minimum and y the maximum; nothing here keeps x ≤ y.
        /// </summary>
        [Tooltip("Длительность шторма (мин, макс), с.")]
        public Vector2 stormSeconds = new Vector2(40f, 60f);

        [Tooltip("Длительность затишья (мин, макс), с.")]
        public Vector2 calmSeconds = new Vector2(30f, 40f);

        /// <summary>
        /// Used only as the blend target when blendToSummit is set, according to that field's
        /// tooltip.
        /// </summary>
        public WeatherPreset summit = new WeatherPreset();

        [Header("Свет и цвет")]
        public ActLighting lighting = new ActLighting();

        /// <summary>
        /// The 0.1 floor keeps the lamp-out freeze time above zero in the Inspector.
        /// </summary>
        [Header("Лампа (акт 3)")]
        [Tooltip("Время замерзания, если лампа погасла, с. Пока лампа горит — используется freezeSeconds погоды.")]
        [Min(0.1f)]
        public float freezeSecondsLampOut = 20f;
    }
}
