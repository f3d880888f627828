using System.Collections;
using LastRide.Core;
using LastRide.Player;
using LastRide.Save;
using UnityEngine;

namespace LastRide.Narrative
{
    /// <summary>
    /// Старт пролога «Печная Искра»: либо восстановление из ожидающего сохранения,
    /// либо новая игра — режим «пешком», начало обучения и контрольная точка NEW_GAME.
    /// </summary>
    public sealed class PrologueStart : MonoBehaviour
    {
        /// <summary>
        /// Start runs as a coroutine so a save load can wait one frame.
        /// </summary>
        private IEnumerator Start()
        {
            var gm = GameManager.Instance;
            if (gm == null) yield break;

            // Сохранение: при загрузке — восстановить состояние вместо новой игры.
            SaveData pending = gm.Flow != null ? gm.Flow.TakePending() : null;
            // A pending save replaces new-game setup entirely: no mode reset, no tutorial and no
            // NEW_GAME checkpoint.
            if (pending != null)
            {
                yield return null; // объекты сцены успевают пройти свой Start
                gm.Checkpoints.Restore(pending);
                yield break;
            }

            gm.ResetPlayerMode(PlayerMode.OnFoot);
            gm.Tutorial.Begin();
            // Captured last, after the mode and tutorial are set, so the checkpoint includes them.
            gm.Checkpoints.SetLast(gm.Checkpoints.Capture("NEW_GAME"));
        }
    }
}
