using System.Collections.Generic;
using LastRide.Core;
using UnityEngine;

namespace LastRide.Level
{
    /// <summary>
    /// Триггер на сцене: коллайдер с галкой Is Trigger. Сработал — запустил акт, контрольную точку,
    /// подсказку или историю через EventBus и остался нажатым: второго раза не будет (FiredIds).
    /// Сработавшим считается фургон или робот (<see cref="Player.RobotController"/>).
    /// </summary>
    [RequireComponent(typeof(BoxCollider))]
    public sealed class LevelTrigger : MonoBehaviour
    {
        /// <summary>Что уже сработало за эту игру. Между Play-сессиями в редакторе обнуляется
        /// в SubsystemRegistration.</summary>
        static readonly HashSet<string> FiredIds = new HashSet<string>();
        /// <summary>Все триггеры на активных сценах, по порядку пути.</summary>
        static readonly List<LevelTrigger> Registry = new List<LevelTrigger>();

        public LevelTriggerKind kind;
        [Tooltip("Для ActStart: какой акт начинается")]
        public ActId act = ActId.Act2;
        /// <summary>
        /// Key in FiredIds: triggers that share an id and have once set fire only once between
        /// them.
        /// </summary>
        public string id;
        [Tooltip("Расстояние вдоль оси пути, м (для отладки и порядка)")]
        public float distance;
        [Tooltip("Для Tutorial: текст подсказки")] [TextArea]
        public string hintText;
        public float hintDuration = 6f;
        /// <summary>
        /// With once off, the id is never recorded, and every fresh entry fires again.
        /// </summary>
        public bool once = true;

        /// <summary>
        /// Counts player colliders inside. The van can bring several, so only the first entry fires
        /// and the rest only change the count.
        /// </summary>
        int _inside;

        /// <summary>Что уже сработало за эту игру — для сохранения.</summary>
        public static IReadOnlyCollection<string> Fired => FiredIds;
        /// <summary>Все триггеры на активных сценах — для проверок и отладки.</summary>
        public static IReadOnlyList<LevelTrigger> All => Registry;
        /// <summary>Забыть прежние срабатывания.</summary>
        public static void ClearFired() => FiredIds.Clear();
        /// <summary>Вписать сохранённые ID: эти триггеры снова не сработают.</summary>
        public static void MarkFired(IEnumerable<string> ids)
        {
            if (ids == null) return;
            foreach (string fired in ids) FiredIds.Add(fired);
        }
        public static bool HasFired(string triggerId) => FiredIds.Contains(triggerId);

        /// <summary>
        /// Runs before the first scene loads on each Play, so the static sets start empty even when
        /// domain reload is off.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics()
        {
            FiredIds.Clear();
            Registry.Clear();
        }

        void OnEnable()
        {
            Registry.Add(this);
            // The list is re-sorted on every enable. Triggers with equal distance keep no
            // guaranteed order, because List.Sort is not stable.
            Registry.Sort((a, b) => a.distance.CompareTo(b.distance));
        }
        void OnDisable() => Registry.Remove(this);

        void OnTriggerEnter(Collider other)
        {
            if (!IsPlayer(other)) return;
            if (_inside++ == 0) Fire();
        }

        void OnTriggerExit(Collider other)
        {
            // Ignores an exit without a matching enter, so the counter never goes below zero.
            if (IsPlayer(other) && _inside > 0)
                _inside--;
        }

        static bool IsPlayer(Collider c) =>
            c.GetComponentInParent<Vehicle.VanController>() != null ||
            c.GetComponentInParent<Player.RobotController>() != null;

        /// <summary>Сработать по правилам. true — если правда сработало.</summary>
        public bool Fire()
        {
            var gm = GameManager.Instance;
            // A refused attempt is not recorded in FiredIds. The counter was already raised,
            // though, so the player must leave fully and enter again to retry.
            if (gm == null || !gm.IsGameplayActive) return false;
            if (once && !FiredIds.Add(id)) return false; // Add — одним движением и проверка, и отметка

            switch (kind)
            {
                case LevelTriggerKind.ActStart:
                    // Only forward (force: false); the weather blends in (instant: false).
                    gm.Acts.StartAct(act);
                    Story();
                    break;
                case LevelTriggerKind.Checkpoint:
                    EventBus<CheckpointReached>.Publish(new CheckpointReached { CheckpointId = id });
                    break; // КП-триггер истории не несёт
                case LevelTriggerKind.Tutorial:
                    gm.Tutorial.ShowTriggerHint(id, hintText, hintDuration); // TUT_Stove при открытой печке — молчит
                    break; // у Tutorial своя шина, в историю не идёт
                case LevelTriggerKind.Breakdown:
                    EventBus<VanBrokeDown>.Publish(default); // поломка фургона, история — как у прочих
                    Story();
                    break;
                default:
                    Story();
                    break;
            }

            return true;
        }

        void Story() => EventBus<StoryTriggerFired>.Publish(new StoryTriggerFired { TriggerId = id });
    }
}
