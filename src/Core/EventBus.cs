using System;
using System.Collections.Generic;
using UnityEngine;

namespace LastRide.Core
{
    /// <summary>
    /// Шина событий: публикация/подписка без жёстких ссылок между системами.
    /// Типизированные struct-события, например EventBus&lt;PhaseChanged&gt;.Publish(evt).
    /// Подписчики регистрируются в OnEnable и снимаются в OnDisable.
    ///
    /// Инварианты:
    ///  - исключение одного обработчика логируется, остальные всё равно получают событие;
    ///  - подписчик, добавленный внутри обработчика, получит событие только со следующего Publish;
    ///    подписчик, снятый по ходу публикации, больше не вызывается;
    ///  - повторная подписка того же обработчика игнорируется.
    /// </summary>
    public static class EventBus<T> where T : struct, IGameEvent
    {
        private static readonly List<Action<T>> Handlers;

        // Глубина вложенной публикации и флаг «во время публикации была отписка».
        private static int _publishDepth;
        private static bool _dirty;

        static EventBus()
        {
            Handlers = new List<Action<T>>();

            // Each closed generic type registers its own Clear once, when its static constructor
            // runs, so only buses that have been touched are reset.
            EventBusRegistry.Register(Clear);
        }

        public static void Subscribe(Action<T> handler)
        {
            // Delegate equality makes the same method on the same target count as a duplicate.
            if (handler == null || Handlers.Contains(handler))
            {
                return;
            }

            Handlers.Add(handler);
        }

        public static void Unsubscribe(Action<T> handler)
        {
            int i = Handlers.IndexOf(handler);
            if (i < 0)
            {
                return;
            }

            // Any publish in progress, including an outer one further up the stack, means indices
            // must not shift.
            if (_publishDepth > 0)
            {
                // Обнуляем слот, а не удаляем: удаление сдвинет элементы влево,
                // и итерация пропустит подписчика. Пустые слоты чистятся по выходу из публикации.
                Handlers[i] = null;
                _dirty = true;
            }
            else
            {
                Handlers.RemoveAt(i);
            }
        }

        public static void Publish(T evt)
        {
            _publishDepth++;
            try
            {
                // The count is taken once, so handlers added during this publish sit past it and
                // are first called on the next Publish.
                int count = Handlers.Count;
                for (int i = 0; i < count; i++)
                {
                    Action<T> handler = Handlers[i];
                    if (handler == null)
                    {
                        continue;
                    }

                    try
                    {
                        handler(evt);
                    }
                    catch (Exception e)
                    {
                        // Исключение обработчика не прерывает публикацию:
                        // остальные подписчики всё равно получают событие.
                        Debug.LogException(e);
                    }
                }
            }
            finally
            {
                _publishDepth--;
                // Nulled slots are compacted only when the outermost publish exits, so no
                // enclosing loop sees its indices move.
                if (_publishDepth == 0 && _dirty)
                {
                    Handlers.RemoveAll(static h => h == null);
                    _dirty = false;
                }
            }
        }

        /// <summary>
        /// Slots nulled during publish are skipped, so this counts only live subscribers.
        /// </summary>
        public static int SubscriberCount
        {
            get
            {
                int count = 0;
                foreach (Action<T> h in Handlers)
                {
                    if (h != null)
                    {
                        count++;
                    }
                }

                return count;
            }
        }

        private static void Clear()
        {
            Handlers.Clear();
            // Depth is zeroed too, so a reset that interrupts a publish does not leave the bus
            // stuck in deferred-removal mode.
            _publishDepth = 0;
            _dirty = false;
        }
    }

    /// <summary>Глобальный сброс всех шин на входе в Play Mode.</summary>
    public static class EventBusRegistry
    {
        private static readonly List<Action> Clearers = new List<Action>();

        internal static void Register(Action clear)
        {
            Clearers.Add(clear);
        }

        [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.SubsystemRegistration)]
        public static void ClearAll()
        {
            foreach (Action clear in Clearers)
            {
                clear();
            }
        }
    }
}
