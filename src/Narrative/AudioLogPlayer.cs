/*
 * Queues the Creator's voice logs and plays them one at a time as timed subtitle lines.
 * `AudioLogData` holds the lines and an optional clip, and turns them into per-line seconds.
 * `AudioLogPlayer` takes logs by id, either from `Play` or from a story trigger with the same
 * name. It records each id as played the moment it is queued. Each `Tick` either counts down the
 * pause between logs, starts the next one, or moves through the current log's lines. It publishes
 * started, line-changed and finished events along the way.
 */
using System.Collections.Generic;
using LastRide.Core;
using UnityEngine;

namespace LastRide.Narrative
{
    /// <summary>
    /// Одно голосовое сообщение Создателя. Голос — поле <see cref="clip"/>; пока клипа
    /// нет, играют радиопомехи, а субтитры идут по авто-таймингу. Субтитры ведутся по
    /// <see cref="AudioLogLineChanged"/> и появляются и тогда, когда клипа ещё нет.
    /// </summary>
    [CreateAssetMenu(menuName = "The Last Ride/Audio Log", fileName = "AudioLog")]
    public sealed class AudioLogData : ScriptableObject
    {
        /// <summary>
        /// One subtitle line: its text, plus an optional length that is only used when the log has
        /// a clip.
        /// </summary>
        [System.Serializable]
        public sealed class SubtitleLine
        {
            [TextArea(1, 3)]
            public string text;

            /// <summary>
            /// Without a clip, this value is ignored and the auto length based on character count
            /// applies.
            /// </summary>
            [Tooltip("Длительность строки, с. 0 — авто (по числу символов). Используется, когда есть клип.")]
            [Min(0f)]
            public float duration;
        }

        /// <summary>Стабильный ключ учёта прослушанного.</summary>
        public string id = "A1_01";

        public ActId act = ActId.Act1;

        [Tooltip("Обязательная реплика.")]
        public bool required;

        public SubtitleLine[] lines = System.Array.Empty<SubtitleLine>();

        [Tooltip("Голос создателя. Пусто — играют радиопомехи, субтитры по авто-таймингу.")]
        public AudioClip clip;

        /// <summary>
        /// Длительности строк: заданные (при наличии клипа) или авто; при наличии клипа
        /// все строки масштабируются на его длину.
        /// </summary>
        public float[] ResolveLineDurations(float secondsPerChar, float minLineSeconds)
        {
            // There is one length per line, in the same order as `lines`, so `PublishLine` can
            // index both arrays with `_line`.
            var result = new float[lines.Length];
            float total = 0f;
            for (int i = 0; i < lines.Length; i++)
            {
                float auto = AutoDuration(lines[i].text, secondsPerChar, minLineSeconds);
                // A set length is taken only when a clip exists; otherwise the auto length is used
                // even if a duration is set.
                result[i] = clip != null && lines[i].duration > 0f ? lines[i].duration : auto;
                total += result[i];
            }
            if (clip != null && total > 0f)
            {
                // Stretches or shrinks every line so the sum matches the clip. For example,
                // lengths 1 and 2 (total 3) with a 6 s clip give a scale of 2, so the lines become
                // 2 and 4.
                float scale = clip.length / total;
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] *= scale;
                }
            }
            return result;
        }

        /// <summary>
        /// For example, with secondsPerChar 0.05 and min 1.5, a 40-character line lasts 2.0 s and a
        /// 10-character line lasts 1.5 s. Null or empty text gets the minimum.
        /// </summary>
        public static float AutoDuration(string text, float secondsPerChar, float minLineSeconds)
        {
            int chars = string.IsNullOrEmpty(text) ? 0 : text.Length;
            return Mathf.Max(minLineSeconds, chars * secondsPerChar);
        }
    }

    /// <summary>
    /// Проигрыватель радиологов: очередь с паузами, тайминги строк, учёт прослушанного.
    /// Запись запускается и сюжетным триггером с тем же идентификатором — через
    /// подписку на <see cref="StoryTriggerFired"/>. Продвигается из <see cref="GameManager"/>.
    /// </summary>
    public sealed class AudioLogPlayer
    {
        private readonly GameConfig _config;
        private readonly GameBalance _balance;
        /// <summary>
        /// Created once, on first use, and only when no balance asset was passed in.
        /// </summary>
        private GameBalance.SubtitleSettings _fallback;

        private AudioLogData _current;
        private float[] _durations;
        /// <summary>
        /// `_line` is the line now shown, `_lineElapsed` the seconds spent on it, and `_gapLeft`
        /// the pause still owed before the next queued log. `_holdingLast` is set once every line
        /// has passed.
        /// </summary>
        private int _line;
        private float _lineElapsed;
        private float _gapLeft;
        private bool _holdingLast;
        /// <summary>
        /// Ids are added when queued, not when heard. A repeat `Play` of the same id is refused
        /// even while the first copy is still waiting.
        /// </summary>
        private readonly HashSet<string> _played = new HashSet<string>();
        private readonly Queue<AudioLogData> _queue = new Queue<AudioLogData>();

        public AudioLogPlayer(GameConfig config, GameBalance balance)
        {
            _config = config;
            _balance = balance;
            EventBus<StoryTriggerFired>.Subscribe(OnStoryTrigger);
        }

        private GameBalance.SubtitleSettings Cfg
        {
            get { return _balance != null ? _balance.subtitles : (_fallback ?? (_fallback = new GameBalance.SubtitleSettings())); }
        }

        public AudioLogData Current => _current;
        public int QueuedCount => _queue.Count;
        /// <summary>
        /// Also true during the pause between queued logs, when nothing is playing.
        /// </summary>
        public bool IsBusy => _current != null || _queue.Count > 0;
        public IReadOnlyCollection<string> Played => _played;
        public bool HasPlayed(string id) => _played.Contains(id);

        /// <summary>Отметить прослушанным без воспроизведения.</summary>
        public void MarkPlayed(IEnumerable<string> ids)
        {
            if (ids == null)
            {
                return;
            }
            foreach (string id in ids)
            {
                _played.Add(id);
            }
        }

        public void ClearPlayed() => _played.Clear();

        /// <summary>Положить запись на проигрывание по идентификатору из ассета конфигурации.</summary>
        public bool Play(string id)
        {
            AudioLogData log = _config != null ? _config.GetAudioLog(id) : null;
            if (log == null)
            {
                Debug.LogWarning($"[AudioLogs] Запись «{id}» не найдена в GameConfig.audioLogs.");
                return false;
            }
            return Play(log);
        }

        public bool Play(AudioLogData log)
        {
            if (log == null || string.IsNullOrEmpty(log.id))
            {
                return false;
            }
            // Once an id is recorded, it stays refused until `ClearPlayed`, including after
            // `ResetPlayback` drops it from the queue.
            if (_played.Contains(log.id))
            {
                return false;
            }
            _played.Add(log.id);
            _queue.Enqueue(log);
            return true;
        }

        /// <summary>Прервать текущую запись и очистить очередь.</summary>
        public void ResetPlayback()
        {
            // `Finish` publishes the finished event and sets the queue pause; that pause is zeroed
            // below, so the next log queued after a reset starts with no wait.
            if (_current != null)
            {
                Finish();
            }
            _queue.Clear();
            _gapLeft = 0f;
        }

        public void Tick(float dt)
        {
            if (_current == null)
            {
                if (_queue.Count == 0)
                {
                    return;
                }
                // Паузы между записями в очереди.
                if (_gapLeft > 0f)
                {
                    _gapLeft -= dt;
                    return;
                }
                // The frame that starts a log does not count its dt toward the first line.
                Begin(_queue.Dequeue());
                return;
            }

            _lineElapsed += dt;
            if (_holdingLast)
            {
                // После последней строки запись удерживается заданное время.
                if (_lineElapsed >= Cfg.lastLineHoldSeconds)
                {
                    Finish();
                }
                return;
            }

            while (_line < _durations.Length && _lineElapsed >= _durations[_line])
            {
                _lineElapsed -= _durations[_line];
                _line++;
                if (_line < _durations.Length)
                {
                    PublishLine();
                    continue;
                }
                // Строки кончились: субтитры гаснут, запись удерживается до завершения.
                EventBus<AudioLogLineChanged>.Publish(new AudioLogLineChanged { Log = _current, LineIndex = -1, Text = string.Empty });
                _holdingLast = true;
                // Time left over from the last line is dropped; the hold is timed from zero.
                _lineElapsed = 0f;
                // A zero or negative hold ends the log on this same frame.
                if (Cfg.lastLineHoldSeconds <= 0f)
                {
                    Finish();
                }
                break;
            }
        }

        public override string ToString()
        {
            if (_current == null)
            {
                return _queue.Count > 0 ? $"пауза, в очереди {_queue.Count}" : $"нет (прослушано {_played.Count})";
            }
            // During the hold, `_line` equals the line count, so it is clamped to show the last
            // line rather than one past it.
            return $"{_current.id} строка {Mathf.Min(_line + 1, _durations.Length)}/{_durations.Length}, в очереди {_queue.Count}";
        }

        private void Begin(AudioLogData log)
        {
            _current = log;
            // Lengths are computed once per start, so changes to the subtitle settings mid-log do
            // not affect it.
            _durations = log.ResolveLineDurations(Cfg.secondsPerChar, Cfg.minLineSeconds);
            _line = 0;
            _lineElapsed = 0f;
            _holdingLast = false;
            EventBus<AudioLogStarted>.Publish(new AudioLogStarted { Log = log });
            // A log with no lines still publishes started and then finished, with no line events
            // in between.
            if (_durations.Length == 0)
            {
                Finish();
                return;
            }
            PublishLine();
        }

        private void PublishLine()
        {
            EventBus<AudioLogLineChanged>.Publish(new AudioLogLineChanged
            {
                Log = _current,
                LineIndex = _line,
                Text = _current.lines[_line].text,
                Duration = _durations[_line]
            });
        }

        private void Finish()
        {
            AudioLogData done = _current;
            _current = null;
            _durations = null;
            _holdingLast = false;
            // Every finish, including an interrupted one, sets up the pause before the next queued
            // log.
            _gapLeft = Cfg.queueGapSeconds;
            if (done != null)
            {
                EventBus<AudioLogFinished>.Publish(new AudioLogFinished { Log = done });
            }
        }

        /// <summary>
        /// Runs for every story trigger. It plays only when the config has a log with exactly that
        /// id, and `Play` still refuses ids already heard.
        /// </summary>
        private void OnStoryTrigger(StoryTriggerFired e)
        {
            // Триггер с иным смыслом может носить то же имя — берём только если
            // радиолог с этим именем действительно есть в конфигурации.
            if (_config != null && _config.GetAudioLog(e.TriggerId) != null)
            {
                Play(e.TriggerId);
            }
        }
    }
}
