using System;
using LastRide.Core;
using LastRide.Fire;

namespace LastRide.Save
{
    /// <summary>
    /// Полный снимок прогресса. Один файл на один игровой слот. Пишется на чекпоинтах.
    /// </summary>
    [Serializable]
    public sealed class SaveData
    {
        /// <summary>
        /// TryLoad rejects any file whose version differs from this, so raising it discards
        /// existing saves.
        /// </summary>
        public const int CurrentVersion = 1;

        public int version = CurrentVersion;
        /// <summary>Id последнего чекпоинта; без него сохранение не считается годным (см. <see cref="SaveSystem"/>).</summary>
        public string checkpointId;
        public string savedAtUtc;
        public string difficultyId;
        public bool completed; // финал пройден — «Продолжить» ничего не загружает

        public SparkSave spark;
        public float warmth;
        public PlayerMode playerMode;
        public ActId act;
        public float act1Seconds, act2Seconds, act3Seconds;

        // флаги
        public LastRide.Narrative.PrologueState prologue;
        public bool breakdownDone;

        // транспорт
        public PoseSave van;
        public PoseSave robot;
        public bool hasVan;
        public bool hasRobot;

        /// <summary>
        /// Arrays start empty rather than null, so a fresh snapshot can be iterated directly.
        /// </summary>
        public FuelStack[] inventory = Array.Empty<FuelStack>();

        // уже произошедшее (строками id — человекочитаемо и устойчиво к добавлению)
        public string[] playedLogs = Array.Empty<string>();
        public string[] shownHints = Array.Empty<string>();
        public string[] firedTriggers = Array.Empty<string>();
        public string[] collectedPickups = Array.Empty<string>();
    }
}
