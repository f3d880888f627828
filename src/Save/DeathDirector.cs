using System.Collections;
using LastRide.Core;
using UnityEngine;

namespace LastRide.Save
{
    /// <summary>
    /// Скрипт конца кольца: «смерть» = гаснет костёр = холод забирает игрока до конца. После
    /// небольшой паузы игрок снова у костра на последнем чекпоинте. «Жизней» нет — сгорел костёр,
    /// пробуешь заново с последней искры.
    /// </summary>
    public sealed class DeathDirector : MonoBehaviour
    {
        /// <summary>
        /// Non-null while a death or restore sequence runs. Die and RestartFromCheckpoint refuse to
        /// start a second one while it is set.
        /// </summary>
        Coroutine _routine;

        public bool Busy => _routine != null;

        void OnEnable()
        {
            EventBus<PlayerDied>.Subscribe(OnPlayerDied);
            EventBus<FireExtinguished>.Subscribe(OnFireExtinguished);
        }

        void OnDisable()
        {
            EventBus<PlayerDied>.Unsubscribe(OnPlayerDied);
            EventBus<FireExtinguished>.Unsubscribe(OnFireExtinguished);
        }

        public void Cancel()
        {
            // Cancel only stops the coroutine and clears the busy flag. The game stays in whatever
            // state the sequence last requested.
            StopAllCoroutines();
            _routine = null;
        }

        void OnFireExtinguished(FireExtinguished e)
        {
            // A dead fire is turned into an ordinary death, so both causes pass through
            // OnPlayerDied and the same guards in Die.
            EventBus<PlayerDied>.Publish(new PlayerDied { Cause = DeathCause.SparkExtinguished });
        }

        void OnPlayerDied(PlayerDied e) => Die();

        /// <summary>Запустить цепочку смерти. false, если цепочка уже идёт или сейчас нельзя.</summary>
        public bool Die()
        {
            var gm = GameManager.Instance;
            // Death counts only from Playing. A repeat event during Dying or Restoring is ignored.
            if (gm == null || _routine != null || gm.State != GameState.Playing) return false;
            if (!gm.RequestState(GameState.Dying)) return false;
            _routine = StartCoroutine(Sequence(fromDeath: true));
            return true;
        }

        /// <summary>Перезапуск с последнего чекпоинта (кнопка из паузы) — без эффекта смерти.</summary>
        public bool RestartFromCheckpoint()
        {
            var gm = GameManager.Instance;
            if (gm == null || _routine != null) return false;
            if (!gm.RequestState(GameState.Restoring)) return false;
            _routine = StartCoroutine(Sequence(fromDeath: false));
            return true;
        }

        IEnumerator Sequence(bool fromDeath)
        {
            var gm = GameManager.Instance;
            var bal = gm.Balance;

            if (fromDeath)
            {
                float fill = bal != null ? bal.frost.deathFillSeconds : 1.5f;
                float hold = bal != null ? bal.death.holdFullFrostSeconds : 0.35f;
                // These are realtime waits, so they run even when the time scale is zero. With the
                // defaults the player waits 1.5 + 0.35 = 1.85 s before the restore.
                yield return new WaitForSecondsRealtime(fill + hold);
                gm.RequestState(GameState.Restoring);
            }

            // Прогресс — у последнего чекпоинта; если его нет — из сохранения на диске.
            var data = gm.Checkpoints.Last;
            // The in-memory checkpoint wins over the file on disk.
            if (data == null && SaveSystem.TryLoad(out var disk)) data = disk;

            if (data != null)
            {
                gm.Checkpoints.Restore(data);
            }
            else
            {
                Debug.LogWarning("[Death] Нет чекпоинта для восстановления — продолжаем с текущего состояния.");
            }

            yield return new WaitForSecondsRealtime(bal != null ? bal.death.restoreHoldSeconds : 0.6f);
            gm.RequestState(GameState.Playing);
            // Cleared last, so Busy stays true until Playing has been requested.
            _routine = null;
        }
    }
}
