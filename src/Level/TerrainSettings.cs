/*
 * Tuning asset for generated terrain, loaded from Resources under a fixed name. TerrainModel reads
 * its road-margin, slope, bias, noise and summit values on every height query. The other groups
 * size road meshes, invisible walls, snow berms and the near and far terrain chunks.
 */
using UnityEngine;

namespace LastRide.Level
{
    [CreateAssetMenu(menuName = "The Last Ride/Terrain Settings", fileName = "TerrainSettings")]
    public sealed class TerrainSettings : ScriptableObject
    {
        public const string ResourcePath = "TerrainSettings";
        /// <summary>
        /// Returns null when no asset of this type exists at that Resources path.
        /// </summary>
        public static TerrainSettings Load() { return Resources.Load<TerrainSettings>(ResourcePath); }

        [Header("Дорога и обочина")]
        [Tooltip("Ширина обочины за кромкой дороги, м")]
        public float shoulderWidth = 1.5f;
        /// <summary>
        /// Subtracted from the path height under the road and again at the summit plateau.
        /// </summary>
        [Tooltip("Насколько рельеф «утоплен» под дорогой и обочиной, м (дорога — отдельный меш с коллайдером)")]
        public float roadSink = 0.35f;
        [Tooltip("Дорожный меш выше оси пути на столько, м")]
        public float roadLift = 0.03f;
        [Tooltip("Шаг дорожного меша вдоль оси, м")]
        public float roadStep = 1f;
        [Tooltip("Длина куска дорожного меша, м")]
        public float roadChunkLength = 250f;

        [Header("Невидимые стены и сугробы")]
        [Tooltip("Стена начинается на столько дальше внешнего края обочины, м")]
        public float wallOffset = 0.8f;
        [Tooltip("То же для пешей тропы акта 3, м")]
        public float trailWallOffset = 3f;
        public float wallThickness = 1f;
        public float wallHeight = 3f;
        [Tooltip("Шаг вдоль оси для стены и сугроба, м")]
        public float wallStep = 2f;
        [Tooltip("Высота гребня сугроба, м (случайно в пределах 0.5…1)")]
        public float bermHeight = 1f;
        public float bermWidth = 1.6f;

        [Header("Чанки")]
        public float nearChunkSize = 64f;
        public float nearSpacing = 2f;
        [Tooltip("Ближняя полоса рельефа с коллайдером вокруг оси, м")]
        public float nearBand = 110f;
        public float farChunkSize = 256f;
        public float farSpacing = 8f;
        [Tooltip("Дальний рельеф без коллайдера вокруг оси, м")]
        public float farBand = 600f;
        [Tooltip("Дальний рельеф опущен, чтобы не мерцал с ближним, м")]
        public float farSink = 0.8f;

        [Header("Форма склонов")]
        [Tooltip("Максимальный подъём стороны-горы, м")]
        public float mountainRise = 80f;
        public float mountainSlopeMin = 0.30f;
        public float mountainSlopeMax = 1.00f;
        /// <summary>
        /// Also scaled by bias strength, with no linear term, so the drop levels off at cliffDepth
        /// × strength.
        /// </summary>
        [Tooltip("Глубина обрыва на внешней стороне поворота, м")]
        public float cliffDepth = 40f;
        public float cliffSlopeMin = 0.25f;
        public float cliffSlopeMax = 1.00f;
        [Tooltip("Окно усреднения поворота для выбора стороны горы/обрыва, м")]
        public float biasWindow = 150f;
        [Tooltip("Чувствительность стороны к суммарному повороту (рад⁻¹)")]
        public float biasGain = 1.2f;

        [Header("Шум")]
        public float noiseAmplitude = 2.5f;
        public float noiseScale = 25f;
        public float ridgeAmplitude = 8f;
        public float ridgeScale = 90f;
        /// <summary>
        /// Noise is scaled by a smoothstep of edge over this distance, with a floor of 0.01 on the
        /// divisor.
        /// </summary>
        [Tooltip("Расстояние от кромки, на котором шум набирает полную силу, м")]
        public float noiseFadeDistance = 15f;
        public int   seed = 7;

        [Header("Вершина")]
        [Tooltip("Плоская площадка вокруг конца пути (под Маяк), радиус м")]
        public float summitPlateauRadius = 40f;
        [Tooltip("Радиус, на котором площадка сходит на нет, м")]
        public float summitBlendRadius = 90f;
    }
}
