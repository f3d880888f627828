/*
 * Performs scene changes as coroutines on the persistent manager object. Each change fades to
 * black, resets game state, loads the scene asynchronously with activation held back, switches
 * GameState just before activation, waits for the load plus two frames, then fades back in. The
 * Busy flag rejects overlapping requests and is also checked by GameManager before pausing. When
 * continuing a save, the loaded SaveData is held in _pending until something calls TakePending.
 */
using System.Collections;
using LastRide.Save;
using LastRide.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

namespace LastRide.Core
{
    /// <summary>
    /// Единственный владелец смены сцен. Всегда через LoadSceneAsync с затемнением.
    /// </summary>
    public sealed class SceneFlow : MonoBehaviour
    {
        public bool Busy { get; private set; }

        private SaveData _pending;
        /// <summary>
        /// Without a manager or balance, a fresh MenuSettings supplies the fade durations.
        /// </summary>
        private GameBalance.MenuSettings Cfg => GameManager.Instance != null && GameManager.Instance.Balance != null
            ? GameManager.Instance.Balance.menu : new GameBalance.MenuSettings();

        /// <summary>
        /// Hands over the pending save once. A second call returns null until another Continue
        /// stores new data.
        /// </summary>
        public SaveData TakePending()
        {
            var t = _pending;
            _pending = null;
            return t;
        }

        public bool StartNewGame(DifficultyProfile difficulty = null)
        {
            if (Busy) return false;       // дабл-клик не запускает гонку загрузок
            StartCoroutine(LoadGame(null, difficulty));
            return true;
        }

        public bool ContinueGame()
        {
            // Continue is refused while busy, when no save loads, or when the save is marked
            // completed.
            if (Busy || !SaveSystem.TryLoad(out var data) || data.completed) return false;
            StartCoroutine(LoadGame(data, null));
            return true;
        }

        public bool ToMainMenu()
        {
            if (Busy) return false;
            StartCoroutine(LoadMenu());
            return true;
        }

        private IEnumerator LoadGame(SaveData data, DifficultyProfile newGameDifficulty)
        {
            Busy = true;
            var gm = GameManager.Instance;
            var fader = gm.Fader;
            if (fader != null)
            {
                // FadeTo берёт цвет с текущего alpha — без подготовки цвета
                // чёрный экран просто исчезал вместо затемнения.
                fader.PrepareColor(ScreenFader.DarkColor);
                yield return fader.FadeTo(1f, Cfg.fadeOutSeconds);
            }

            // A null save means a new game. The old save is deleted only once the screen is black,
            // not when StartNewGame is called.
            if (data == null) SaveSystem.Delete();   // Новая игра стирает прогресс только сразу перед стартом.
            gm.ResetForNewGame();
            // A new game uses the passed profile, or otherwise keeps the default set by
            // ResetForNewGame. A continued game looks up its saved id; GetDifficulty falls back to
            // the default, and SetDifficulty ignores null.
            if (data == null && newGameDifficulty != null) gm.SetDifficulty(newGameDifficulty);
            if (data != null)
            {
                var d = gm.Config != null ? gm.Config.GetDifficulty(data.difficultyId) : null;
                gm.SetDifficulty(d);
            }
            _pending = data;

            var op = SceneManager.LoadSceneAsync("Game");
            // With activation held back, progress stops at 0.9 until activation is allowed, which
            // is why the loop waits for that value.
            op.allowSceneActivation = false;
            // Ждём загрузку, затем активацию сцены.
            while (op.progress < 0.9f) yield return null;
            // The state switches before the new scene activates, so the scene's objects start with
            // Playing input and cursor already applied.
            gm.RequestState(GameState.Playing);
            op.allowSceneActivation = true;
            while (!op.isDone) yield return null;
            // Two extra frames let the freshly activated scene run its first updates before the
            // fade-in starts.
            yield return null;
            yield return null;

            if (fader != null) yield return fader.FadeTo(0f, Cfg.fadeInSeconds);
            Busy = false;
        }

        private IEnumerator LoadMenu()
        {
            Busy = true;
            var gm = GameManager.Instance;
            var fader = gm.Fader;
            if (fader != null)
            {
                fader.PrepareColor(ScreenFader.DarkColor);
                yield return fader.FadeTo(1f, Cfg.fadeOutSeconds);
            }
            // Returning to the menu also wipes run state, after the screen is already dark.
            gm.ResetForNewGame();

            var op = SceneManager.LoadSceneAsync("MainMenu");
            // Загрузка идёт поверх чёрного экрана.
            op.allowSceneActivation = false;
            while (op.progress < 0.9f) yield return null;
            // MainMenu is a permitted target from Playing, Paused and Credits in the Transitions
            // table.
            gm.RequestState(GameState.MainMenu);
            op.allowSceneActivation = true;
            while (!op.isDone) yield return null;
            yield return null;
            yield return null;

            if (fader != null) yield return fader.FadeTo(0f, Cfg.fadeInSeconds);
            Busy = false;
        }
    }
}
