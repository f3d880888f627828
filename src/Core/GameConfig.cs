/*
 * Holds the demo level's tuning data as one ScriptableObject. Load reads it from Resources once
 * and caches it in a static field. Each lookup method scans its array in order, skips null entries
 * and returns the first entry whose key matches. An unknown act, fuel or audio log gives null,
 * while an unknown difficulty falls back to defaultDifficulty.
 */
using LastRide.Fire;
using LastRide.Narrative;
using UnityEngine;
using UnityEngine.Audio;

namespace LastRide.Core
{
    /// <summary>
    /// Единственный источник настроек демо-уровня. Всё значимое — здесь.
    /// </summary>
    [CreateAssetMenu(menuName = "The Last Ride/Game Config", fileName = "GameConfig")]
    public sealed class GameConfig : ScriptableObject
    {
        public const string ResourcePath = "GameConfig";

        public GameBalance balance;
        public DifficultyProfile defaultDifficulty;

        [Tooltip("Микшер игры (Master/Music/SFX/Ambience/Voice). Создаётся «The Last Ride/Setup/Create Audio Mixer».")]
        public AudioMixer mixer;

        [Tooltip("Акты по порядку: 1, 2, 3.")]
        public ActSettings[] acts = new ActSettings[0];

        [Tooltip("Типы топлива по порядку клавиш 1–3.")]
        public FuelType[] fuelTypes = new FuelType[0];
        public DifficultyProfile[] difficulties = new DifficultyProfile[0];
        public AudioLogData[] audioLogs = new AudioLogData[0];

        /// <summary>
        /// Shared by every Load call. If the asset is missing this stays null, so every later Load
        /// tries Resources.Load again and logs the error again.
        /// </summary>
        private static GameConfig _cached;

        public static GameConfig Load()
        {
            if (_cached == null)
            {
                _cached = Resources.Load<GameConfig>(ResourcePath);
                if (_cached == null)
                {
                    Debug.LogError("[GameConfig] Не найден Resources/" + ResourcePath +
                                   ". Запусти «The Last Ride/Setup/Create Config Assets».");
                }
            }
            return _cached;
        }

        public ActSettings GetAct(ActId id)
        {
            foreach (var a in acts)
            {
                // The first match wins, so a later entry with a duplicate act is never returned.
                if (a != null && a.act == id) return a;
            }
            return null;
        }

        public FuelType GetFuel(string id)
        {
            foreach (var f in fuelTypes)
            {
                if (f != null && f.id == id) return f;
            }
            return null;
        }

        public DifficultyProfile GetDifficulty(string id)
        {
            foreach (var d in difficulties)
            {
                if (d != null && d.id == id) return d;
            }
            // The fallback is defaultDifficulty, which can itself be null if that field is
            // unassigned.
            return defaultDifficulty;
        }

        public AudioLogData GetAudioLog(string id)
        {
            foreach (var l in audioLogs)
            {
                if (l != null && l.id == id) return l;
            }
            return null;
        }
    }
}
