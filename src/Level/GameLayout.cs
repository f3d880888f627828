using LastRide.Core;

namespace LastRide.Level
{
    /// <summary>
    /// What stands along the road of the Game scene, in metres from the start of Resources/RoadPath
    /// (markers Act2Start 1400, Act3Start 3205, Summit 3690). The breakdown lies past the perf
    /// run's drive (10-3181 m) and before its walk (3226-3675 m), on a 2% landing (3140-3240 m)
    /// where the dead van stands.
    /// </summary>
    public static class GameLayout
    {
        /// <summary>The van waits on the road in front of the garage, which stands behind the road's start.</summary>
        public const float VanAt = 11f;

        public static readonly (LevelTriggerKind kind, string id, float at, string hint)[] Triggers =
        {
            (LevelTriggerKind.Tutorial, "TUT_Stove", 250f, "Tab — открыть печку, 1 · 2 · 3 — подкинуть топливо. Не дайте Искре погаснуть"),
            (LevelTriggerKind.Tutorial, "TUT_Fuel", 390f, "Топливо лежит у дороги: остановитесь, выйдите [E] и подберите его [E]"),
            (LevelTriggerKind.Checkpoint, "CP_A1_1", 530f, null),
            (LevelTriggerKind.Tutorial, "TUT_Ice", 650f, "Впереди лёд: сбавьте скорость и не тормозите резко"),
            (LevelTriggerKind.Story, "A1_03", 850f, null),
            (LevelTriggerKind.Checkpoint, "CP_A1_2", 1060f, null),
            (LevelTriggerKind.Tutorial, "TUT_DeepSnow", 1110f, "Глубокий снег: фургон вязнет, пешком идти тяжелее"),
            (LevelTriggerKind.ActStart, "A2_01", 1400f, null),
            (LevelTriggerKind.Checkpoint, "CP_A2_1", 1470f, null),
            (LevelTriggerKind.Checkpoint, "CP_A2_2", 2060f, null),
            (LevelTriggerKind.Story, "A2_02", 2300f, null),
            (LevelTriggerKind.Checkpoint, "CP_A2_3", 2570f, null),
            (LevelTriggerKind.Checkpoint, "CP_A2_4", 3020f, null),
            (LevelTriggerKind.Breakdown, "BREAKDOWN", 3192f, null),
            (LevelTriggerKind.Checkpoint, "CP_A3_1", 3265f, null),
            (LevelTriggerKind.Story, "A3_02", 3420f, null),
            (LevelTriggerKind.Checkpoint, "CP_A3_2", 3545f, null),
            (LevelTriggerKind.Summit, "SUMMIT", 3690f, null),
        };

        /// <summary>Fuel per pickup, 12 m apart: k kindling, p planks, b briquettes
        /// (GameConfig.fuelTypes 0-2); a capital letter is a pickup no difficulty removes.</summary>
        public static readonly (string id, float at, string fuels)[] Pickups =
        {
            ("A1_P1", 420f, "KKkp"),
            ("A1_P2", 960f, "Kkpb"),
            ("A2_P1", 1600f, "KPkb"),
            ("A2_P2", 2200f, "KkpP"),
            ("A2_P3", 2860f, "KPkb"),
            ("A3_P1", 3320f, "KPk"),
            ("A3_P2", 3580f, "KBp"),
        };

        /// <summary>Ice and deep-snow stretches; the road's grade stays under 3% on them. No ice in act 2:
        /// its gusts take the van's grip, and on ice they pin it to the wall.</summary>
        public static readonly (SurfaceType type, float from, float to)[] Zones =
        {
            (SurfaceType.Ice, 690f, 760f),
            (SurfaceType.DeepSnow, 1150f, 1210f),
            (SurfaceType.Ice, 1290f, 1340f),
            (SurfaceType.DeepSnow, 1900f, 1960f),
            (SurfaceType.DeepSnow, 2350f, 2410f),
            (SurfaceType.Ice, 3370f, 3400f),
            (SurfaceType.DeepSnow, 3470f, 3510f),
        };
    }
}
