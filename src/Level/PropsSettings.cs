/*
 * Holds editor-tunable data for scattering props along the road, created as an asset from the
 * editor menu and with no logic of its own. It groups a seed, a check step, per-act densities,
 * distance bands from the wall, slope limits, clearing markers and power-pole placement.
 * ResourcePath matches the asset's default fileName.
 */
using UnityEngine;

namespace LastRide.Level
{
    /// <summary>
    /// Настройки раскидки деревьев, камней и столбов ЛЭП вдоль пути.
    /// </summary>
    [CreateAssetMenu(menuName = "The Last Ride/Props Settings", fileName = "PropsSettings")]
    public sealed class PropsSettings : ScriptableObject
    {
        public const string ResourcePath = "PropsSettings";

        public int seed = 11;

        [Tooltip("Шаг проверки вдоль оси, м")]
        public float step = 5f;

        /// <summary>
        /// Entries are ordered by act, and the defaults fill exactly three. The inspector can
        /// change the array's length, so the code that reads it decides what happens when an entry
        /// is missing.
        /// </summary>
        [Header("Плотность по актам: [0] акт 1, [1] акт 2, [2] акт 3")]
        public ActProps[] acts = new[]
        {
            new ActProps { treeGroups = 0.35f, rocks = 0.5f, bigRocks = 0.12f, farTreeGroups = 0.5f, farRocks = 0.2f },
            new ActProps { treeGroups = 0.12f, rocks = 0.8f, bigRocks = 0.3f, farTreeGroups = 0.15f, farRocks = 0.4f },
            new ActProps { treeGroups = 0f, rocks = 0.7f, bigRocks = 0.4f, farTreeGroups = 0f, farRocks = 0.5f },
        };

        /// <summary>
        /// Bands share a zero point: with the defaults, the near band covers 0 to 28 m, and the far
        /// band starts at 28 m, right where the near band ends.
        /// </summary>
        [Header("Расстояния от внешнего края стены, м")]
        [Tooltip("Ближняя полоса: от стены на столько вглубь")]
        public float nearDepth = 28f;
        [Tooltip("Дальняя полоса: от и до, м от стены")]
        public Vector2 farRange = new Vector2(28f, 95f);
        [Tooltip("Минимальный просвет между пропсом и стеной, м")]
        public float roadClearance = 1.2f;

        [Header("Ограничения")]
        public float treeMaxSlopeDeg = 32f;
        public float bigRockMaxSlopeDeg = 55f;

        [Tooltip("Поляна: на таком расстоянии вдоль оси от стоянок/старта/вершины нет деревьев и камней, м")]
        public float clearingAlong = 35f;
        [Tooltip("…и в такой полосе от оси, м")]
        public float clearingAcross = 28f;
        /// <summary>
        /// These are RoadPath marker ids; "Summit" is the same string as RoadPath.SummitMarker.
        /// </summary>
        public string[] clearingMarkers =
        {
            "Start", "Stop_A1_1", "Stop_A1_2", "Stop_A2_1", "Stop_A2_2", "Stop_A2_3", "Stop_A2_4", "Summit",
        };

        [Header("Столбы ЛЭП (акт 1)")]
        public bool poles = true;
        /// <summary>
        /// The pole span is given as a marker id plus an offset in metres. The defaults run from
        /// Start + 30 m to Stop_A1_2 + 60 m, with poles 36 m apart.
        /// </summary>
        public string polesFromMarker = "Start";
        public float polesFromOffset = 30f;
        public string polesToMarker = "Stop_A1_2";
        public float polesToOffset = 60f;
        public float polesSpacing = 36f;
        [Tooltip("Расстояние от стены, м (минус — слева по ходу)")]
        public float polesSide = -3.5f;
        [Tooltip("Доля покосившихся столбов")]
        public float leaningShare = 0.15f;

        [System.Serializable]
        public struct ActProps
        {
            [Tooltip("Группы ёлок у дороги (в группе 2–5 деревьев)")]
            public float treeGroups;
            [Tooltip("Мелкие и средние камни у дороги")]
            public float rocks;
            [Tooltip("Крупные скалы чуть дальше от дороги")]
            public float bigRocks;
            [Tooltip("Группы ёлок вдали (фон, полоса «далеко»)")]
            public float farTreeGroups;
            [Tooltip("Камни и скалы вдали")]
            public float farRocks;
        }
    }
}
