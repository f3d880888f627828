/*
 * Builds the main menu in code on Start. It then runs a main button list and two popups: a
 * new-game confirmation and a difficulty picker, each a GameObject shown or hidden with SetActive.
 * Start forces the MainMenu state, holds the fader, builds and refreshes the UI, and waits one
 * frame. It then plays the intro once per session if the flow is idle, fades in, and only then
 * selects a default button. New Game goes through the confirmation when a save can be continued,
 * then through the picker to StartWith, which stores the choice in PlayerPrefs and hands it to the
 * game flow.
 */
using System.Collections;
using System.Collections.Generic;
using LastRide.Core;
using LastRide.Save;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace LastRide.UI
{
    // Fullscreen main menu over the flyover camera (MenuCameraFlyover). The menu
    // lives in the left half of the canvas; the right half is the window into
    // the scene.
    public sealed class MainMenuView : MonoBehaviour
    {
        private const float ButtonWidth = 520f;
        private const float ButtonHeight = 76f;

        /// <summary>
        /// PlayerPrefs key holding the id of the last difficulty started: StartWith writes it and
        /// OpenDifficulty reads it to preselect the matching button.
        /// </summary>
        public const string DifficultyPrefKey = "opt_difficulty";

        private GameObject _mainGroup, _confirmGroup, _difficultyGroup;
        /// <summary>
        /// Filled by BuildDifficulty in the order of Config.difficulties, skipping null entries;
        /// OpenDifficulty matches these buttons by GameObject name, not by index.
        /// </summary>
        private readonly List<Button> _difficultyButtons = new List<Button>();
        private Button _continue, _newGame, _settings, _quit, _confirmNo, _difficultyBack;
        /// <summary>
        /// Overlay text inside the Continue button showing the saved act and, when several profiles
        /// exist, the saved difficulty; Refresh sets it empty when there is nothing to continue.
        /// </summary>
        private TextMeshProUGUI _continueNote;

        // Escape closes whichever popup is open.
        private void Update()
        {
            // Keyboard.current is null when no keyboard is present, and then Escape is simply not
            // handled.
            var keyboard = Keyboard.current;
            if (keyboard == null || !keyboard.escapeKey.wasPressedThisFrame)
            {
                return;
            }

            // The picker is checked first, so if both popups were active at once one press would
            // close only the picker.
            if (_difficultyGroup != null && _difficultyGroup.activeSelf)
            {
                CloseDifficulty();
            }
            else if (_confirmGroup != null && _confirmGroup.activeSelf)
            {
                CloseConfirm();
            }
        }

        /// <summary>
        /// Runs as a coroutine so the intro and fade-in can be awaited; each GameManager access is
        /// null-checked, so without a manager the menu still builds but skips the state change,
        /// intro and fade.
        /// </summary>
        private IEnumerator Start()
        {
            var gm = GameManager.Instance;
            if (gm != null && gm.State != GameState.MainMenu)
            {
                // Forces the MainMenu state when the scene is entered while the manager is in
                // another state.
                gm.RequestState(GameState.MainMenu);
            }

            // Hide the scene behind the fader until the intro and fade-in.
            if (gm != null && gm.Fader != null)
            {
                gm.Fader.Set(1f);
            }

            // Build must run before Refresh, which reads _continue, _continueNote and _settings
            // created there.
            Build();
            Refresh();

            // One frame so the built UI is in place before the intro.
            yield return null;

            // The intro runs on the menu, once per session, and not while the
            // game flow is busy.
            if (gm != null && !IntroSplash.Played)
            {
                if (gm.Flow == null || !gm.Flow.Busy)
                {
                    yield return IntroSplash.Play(gm);
                }
            }

            // Fade the menu in afterwards.
            if (gm != null && gm.Fader != null && gm.Flow != null && !gm.Flow.Busy)
            {
                // Without a balance asset the fade-in lasts 1.3 seconds.
                float fadeIn = gm.Balance != null ? gm.Balance.menu.fadeInSeconds : 1.3f;
                yield return gm.Fader.FadeTo(0f, fadeIn);
            }

            // Selection comes last, after the intro and fade: Continue if Refresh left it visible,
            // otherwise New Game.
            SelectDefault();
        }

        private void Build()
        {
            // Everything below is created under this canvas at runtime with sort order 100; the
            // pause menu builds its own canvas with 120.
            Canvas canvas = UiKit.CreateCanvas(transform, "MainMenuCanvas", 100);
            // Button font size comes from the balance asset, 36 without one; popup buttons use
            // this size minus 4.
            float font = GameManager.Instance != null && GameManager.Instance.Balance != null
                ? GameManager.Instance.Balance.menu.buttonFontSize
                : 36f;

            // Left half shade: the window into the scene starts at mid-screen.
            // A light veil keeps the scene visible and the menu readable.
            Image shade = UiKit.Panel(canvas.transform, "Shade",
                new Color(0.03f, 0.05f, 0.09f, 0.62f));
            shade.raycastTarget = false; // purely visual
            RectTransform shadeRect = shade.rectTransform;
            // Anchors span x 0 to 0.5 and full height with zero offsets, so the shade covers
            // exactly the left half of the canvas.
            shadeRect.anchorMin = new Vector2(0f, 0f);
            shadeRect.anchorMax = new Vector2(0.5f, 1f);
            shadeRect.offsetMin = shadeRect.offsetMax = Vector2.zero;

            // Main shares the shade's left-half anchors but is inset 110 units from the left edge;
            // it holds the title, subtitle and button list.
            _mainGroup = UiKit.Rect(canvas.transform, "Main").gameObject;
            RectTransform main = (RectTransform)_mainGroup.transform;
            main.anchorMin = new Vector2(0f, 0f);
            main.anchorMax = new Vector2(0.5f, 1f);
            main.offsetMin = new Vector2(110f, 0f);
            main.offsetMax = Vector2.zero;

            TextMeshProUGUI title = UiKit.Label(main, "THE LAST RIDE", 86f, UiKit.TextColor,
                TextAlignmentOptions.TopLeft, FontStyles.Bold);
            RectTransform titleRect = title.rectTransform;
            // Anchor and pivot at the top-left corner, so anchoredPosition y of -150 puts the
            // title's top edge 150 units below the top of Main.
            titleRect.anchorMin = titleRect.anchorMax = new Vector2(0f, 1f);
            titleRect.pivot = new Vector2(0f, 1f);
            titleRect.anchoredPosition = new Vector2(0f, -150f);
            titleRect.sizeDelta = new Vector2(900f, 120f);
            // NoWrap keeps the title on one line even if it is wider than its 900-unit box.
            title.textWrappingMode = TextWrappingModes.NoWrap;

            TextMeshProUGUI subtitle = UiKit.Label(main, "Довези Искру до Вершины", 40f,
                new Color(1f, 0.86f, 0.62f, 1f), TextAlignmentOptions.TopLeft, FontStyles.Bold);
            subtitle.outlineWidth = 0.3f;
            RectTransform subRect = subtitle.rectTransform;
            subRect.anchorMin = subRect.anchorMax = new Vector2(0f, 1f);
            subRect.pivot = new Vector2(0f, 1f);
            // The title spans -150 to -270 (120 high), so the subtitle starts right beneath it, 4
            // units further right.
            subRect.anchoredPosition = new Vector2(4f, -270f);
            subRect.sizeDelta = new Vector2(800f, 50f);

            // One vertical list on the left: no dividers, the spacing is the
            // delimiter. The group drives positions only; sizes come from the buttons.
            RectTransform list = UiKit.Rect(main, "Buttons");
            // Anchored at the left edge's vertical middle and moved 90 units down; the 420 height
            // fits four 76-unit buttons plus three 16-unit gaps (352).
            list.anchorMin = list.anchorMax = new Vector2(0f, 0.5f);
            list.pivot = new Vector2(0f, 0.5f);
            list.anchoredPosition = new Vector2(0f, -90f);
            list.sizeDelta = new Vector2(ButtonWidth, 420f);
            VerticalLayoutGroup group = list.gameObject.AddComponent<VerticalLayoutGroup>();
            group.spacing = 16f;
            group.childAlignment = TextAnchor.UpperLeft;
            group.childControlWidth = false;
            group.childControlHeight = false;
            group.childForceExpandWidth = false;
            group.childForceExpandHeight = false;

            // The order of these calls is the top-to-bottom order; when Refresh hides Continue,
            // the layout group skips the inactive child and stacks the other three from the top.
            _continue = UiKit.MakeButton(list, "Продолжить", ButtonWidth, ButtonHeight, OnContinue, font);
            _newGame = UiKit.MakeButton(list, "Новая игра", ButtonWidth, ButtonHeight, OnNewGame, font);
            _settings = UiKit.MakeButton(list, "Настройки", ButtonWidth, ButtonHeight, OnSettings, font);
            _quit = UiKit.MakeButton(list, "Выход", ButtonWidth, ButtonHeight, OnQuit, font);

            // The note is an overlay inside the Continue button, so the button
            // size does not change.
            _continueNote = UiKit.Label(_continue.transform, "", 24f, UiKit.DimColor,
                TextAlignmentOptions.MidlineRight, FontStyles.Normal);
            // Stretched over the whole button with a 20-unit left and 26-unit right inset, text
            // aligned to the right edge.
            RectTransform noteRect = _continueNote.rectTransform;
            noteRect.anchorMin = Vector2.zero;
            noteRect.anchorMax = Vector2.one;
            noteRect.offsetMin = new Vector2(20f, 0f);
            noteRect.offsetMax = new Vector2(-26f, 0f);

            // Popups are built after Main, so as later siblings under the canvas they draw on top
            // of it.
            BuildConfirm(canvas.transform, font);
            BuildDifficulty(canvas.transform, font);
        }

        private void BuildDifficulty(Transform canvas, float font)
        {
            // Full-screen dim with a box in the MIDDLE: the list belongs to the
            // screen center, not to the menu list on the left.
            Image dim = UiKit.Panel(canvas, "DifficultyPicker", new Color(0f, 0f, 0f, 0.7f));
            // The full-screen dim panel itself is the group that OpenDifficulty and
            // CloseDifficulty toggle.
            _difficultyGroup = dim.gameObject;
            RectTransform dimRect = dim.rectTransform;
            dimRect.anchorMin = Vector2.zero;
            dimRect.anchorMax = Vector2.one;
            dimRect.offsetMin = dimRect.offsetMax = Vector2.zero;

            Image box = UiKit.Panel(dimRect, "Box", PopupColor());
            RectTransform boxRect = box.rectTransform;
            boxRect.anchorMin = boxRect.anchorMax = new Vector2(0.5f, 0.5f);
            // A 900 by 620 box centred on the screen.
            boxRect.sizeDelta = new Vector2(900f, 620f);

            TextMeshProUGUI header = UiKit.Label(boxRect, "Сложность", 54f, UiKit.TextColor,
                TextAlignmentOptions.Center, FontStyles.Bold);
            RectTransform headRect = header.rectTransform;
            headRect.anchorMin = new Vector2(0f, 1f);
            headRect.anchorMax = new Vector2(1f, 1f);
            headRect.pivot = new Vector2(0.5f, 1f);
            headRect.anchoredPosition = new Vector2(0f, -24f);
            // The header stretches across the box top, 80 high and 24 below the top edge.
            headRect.sizeDelta = new Vector2(0f, 80f);

            RectTransform row = UiKit.Rect(boxRect, "Options");
            row.anchorMin = new Vector2(0.5f, 0f);
            row.anchorMax = new Vector2(0.5f, 1f);
            // The column is 780 wide (±390 around the centre), matching the 780-wide buttons, and
            // runs from 30 above the box bottom to 110 below its top, clearing the header (24 + 80
            // = 104).
            row.offsetMin = new Vector2(-390f, 30f);
            row.offsetMax = new Vector2(390f, -110f);
            VerticalLayoutGroup group = row.gameObject.AddComponent<VerticalLayoutGroup>();
            group.spacing = 16f;
            group.childAlignment = TextAnchor.UpperCenter;
            group.childControlWidth = false;
            group.childControlHeight = false;
            group.childForceExpandWidth = false;
            group.childForceExpandHeight = false;

            var manager = GameManager.Instance;
            // Without a manager or config the loop runs over an empty array, and the picker holds
            // only the Back button.
            foreach (DifficultyProfile profile in
                     manager != null && manager.Config != null ? manager.Config.difficulties : new DifficultyProfile[0])
            {
                if (profile == null)
                {
                    continue;
                }

                // A local copy so each delegate captures its own profile.
                DifficultyProfile captured = profile;
                Button button = UiKit.MakeButton(row, profile.displayName, 780f, 130f,
                    delegate { StartWith(captured); }, font);
                // The name is bigger and higher, the description is smaller at the bottom: one button, two lines.
                TextMeshProUGUI name = button.GetComponentInChildren<TextMeshProUGUI>();
                name.alignment = TextAlignmentOptions.TopLeft;
                name.rectTransform.offsetMin = new Vector2(34f, 0f);
                // The name keeps a 34-unit left inset and sits 14 units below the button top; the
                // description below takes the bottom, 12 units up.
                name.rectTransform.offsetMax = new Vector2(-16f, -14f);
                TextMeshProUGUI note = UiKit.Label(button.transform, profile.description,
                    26f, UiKit.DimColor, TextAlignmentOptions.BottomLeft, FontStyles.Normal);
                note.rectTransform.anchorMin = Vector2.zero;
                note.rectTransform.anchorMax = Vector2.one;
                note.rectTransform.offsetMin = new Vector2(34f, 12f);
                note.rectTransform.offsetMax = new Vector2(-24f, 0f);
                // The name carries the profile id; OpenDifficulty compares it with the id saved
                // under DifficultyPrefKey.
                button.gameObject.name = "Difficulty_" + profile.id;
                _difficultyButtons.Add(button);
            }

            // Back is added last to the same column, so it sits below every profile.
            _difficultyBack = UiKit.MakeButton(row, "Назад", 780f, ButtonHeight,
                CloseDifficulty, font - 4f);

            // Built hidden; only OpenDifficulty shows it.
            _difficultyGroup.SetActive(false);
        }

        // Shared popup opacity from the balance asset: raise it if the
        // background shows through.
        private static Color PopupColor()
        {
            // Alpha is 0.97 without a balance asset; RGB comes from UiKit.PanelColor. Color is a
            // struct, so setting a on the local leaves PanelColor unchanged.
            GameManager gm = GameManager.Instance;
            float alpha = gm != null && gm.Balance != null
                ? gm.Balance.menu.popupBackgroundAlpha
                : 0.97f;
            Color color = UiKit.PanelColor;
            color.a = alpha;
            return color;
        }

        private void BuildConfirm(Transform canvas, float font)
        {
            // Same structure as the picker: a full-screen dim panel that is itself the toggled
            // group, with a centred 860 by 380 box.
            Image dim = UiKit.Panel(canvas, "Confirm", new Color(0f, 0f, 0f, 0.62f));
            _confirmGroup = dim.gameObject;
            RectTransform dimRect = dim.rectTransform;
            dimRect.anchorMin = Vector2.zero;
            dimRect.anchorMax = Vector2.one;
            dimRect.offsetMin = dimRect.offsetMax = Vector2.zero;

            Image box = UiKit.Panel(dimRect, "Box", PopupColor());
            RectTransform boxRect = box.rectTransform;
            boxRect.anchorMin = boxRect.anchorMax = new Vector2(0.5f, 0.5f);
            boxRect.sizeDelta = new Vector2(860f, 380f);

            TextMeshProUGUI text = UiKit.Label(boxRect, "Начать заново?\n" +
                "Текущее сохранение будет удалено.", 38f, UiKit.TextColor,
                TextAlignmentOptions.Center, FontStyles.Normal);
            RectTransform textRect = text.rectTransform;
            // Text takes the box's upper 55% (anchor y 0.45 to 1), and the button row takes the
            // lower 45%.
            textRect.anchorMin = new Vector2(0f, 0.45f);
            textRect.anchorMax = new Vector2(1f, 1f);
            textRect.offsetMin = new Vector2(30f, 0f);
            textRect.offsetMax = new Vector2(-30f, -20f);

            RectTransform row = UiKit.Rect(boxRect, "Row");
            row.anchorMin = new Vector2(0f, 0f);
            row.anchorMax = new Vector2(1f, 0.45f);
            row.offsetMin = row.offsetMax = Vector2.zero;
            HorizontalLayoutGroup group = row.gameObject.AddComponent<HorizontalLayoutGroup>();
            group.spacing = 30f;
            group.childAlignment = TextAnchor.MiddleCenter;
            group.childControlWidth = false;
            group.childControlHeight = false;
            group.childForceExpandWidth = false;
            group.childForceExpandHeight = false;

            // Yes is not kept in a field: focus starts on No, and Yes is reached only by click or
            // navigation.
            UiKit.MakeButton(row, "Да, заново", 340f, ButtonHeight, ConfirmNewGame, font - 4f);
            // No is focused when the popup opens, so an immediate confirm keeps the save.
            _confirmNo = UiKit.MakeButton(row, "Нет", 340f, ButtonHeight, CloseConfirm, font - 4f);

            _confirmGroup.SetActive(false);
        }

        private void Refresh()
        {
            // Continue shows only when a save loads and is not marked completed; && means
            // data.completed is read only after a successful load.
            bool hasContinue = SaveSystem.TryLoad(out SaveData data) && !data.completed;
            _continue.gameObject.SetActive(hasContinue);

            string difficultyNote = string.Empty;
            if (hasContinue && GameManager.Instance != null && GameManager.Instance.Config != null)
            {
                // A null result from GetDifficulty leaves the note empty.
                DifficultyProfile saved = GameManager.Instance.Config.GetDifficulty(data.difficultyId);
                // The note only matters if there is a choice: with one profile the line would be noise.
                if (saved != null && GameManager.Instance.Config.difficulties.Length > 1)
                {
                    difficultyNote = " · " + saved.displayName;
                }
            }

            // The act is cast to int; for example, act 2 of a save whose profile is named Hard,
            // among several profiles, gives "Акт 2 · Hard".
            _continueNote.text = hasContinue ? $"Акт {(int)data.act}{difficultyNote}" : string.Empty;
            // Settings is disabled when no handler is registered in UiKit.OpenSettings; this is
            // rechecked on each Refresh.
            _settings.interactable = UiKit.OpenSettings != null;
        }

        private void SelectDefault()
        {
            UiKit.Select(_continue.gameObject.activeSelf ? _continue.gameObject : _newGame.gameObject);
        }

        private void OnContinue()
        {
            GameManager gm = GameManager.Instance;
            if (gm == null || gm.Flow == null)
            {
                return;
            }

            // False means the continue did not start; Refresh re-reads the save so the Continue
            // button and note match what SaveSystem now reports.
            if (!gm.Flow.ContinueGame())
            {
                Refresh();
            }
        }

        private void OnNewGame()
        {
            // Confirmation is asked only when there is a save that a new game would replace.
            if (SaveSystem.HasContinue)
            {
                OpenConfirm();
            }
            else
            {
                OpenDifficulty();
            }
        }

        private void ConfirmNewGame()
        {
            // The confirmation is hidden before the picker opens, so Escape in Update then closes
            // the picker rather than a stale confirmation.
            _confirmGroup.SetActive(false);
            OpenDifficulty();
        }

        private void OpenDifficulty()
        {
            GameManager gm = GameManager.Instance;
            // With one or no profiles the picker is skipped and the config's default difficulty
            // starts at once.
            if (gm != null && gm.Config != null && gm.Config.difficulties.Length <= 1)
            {
                StartWith(gm.Config.defaultDifficulty);
                return;
            }

            _difficultyGroup.SetActive(true);
            string saved = PlayerPrefs.GetString(DifficultyPrefKey, string.Empty);
            // Default focus is the first profile, or Back when no profile button exists; a saved
            // id with no matching button leaves this choice as is.
            Button chosen = _difficultyButtons.Count > 0 ? _difficultyButtons[0] : _difficultyBack;
            foreach (Button button in _difficultyButtons)
            {
                if (button.name == "Difficulty_" + saved)
                {
                    chosen = button;
                }
            }

            UiKit.Select(chosen.gameObject);
        }

        private void CloseDifficulty()
        {
            _difficultyGroup.SetActive(false);
            // Focus returns to New Game, the button that opened the picker.
            UiKit.Select(_newGame.gameObject);
        }

        private void StartWith(DifficultyProfile difficulty)
        {
            GameManager gm = GameManager.Instance;
            // A null difficulty skips the PlayerPrefs write but is still passed to StartNewGame.
            if (difficulty != null)
            {
                // Remember the choice as the default for the next new game.
                PlayerPrefs.SetString(DifficultyPrefKey, difficulty.id);
                // Save flushes PlayerPrefs right away instead of waiting for the application to
                // exit.
                PlayerPrefs.Save();
            }

            if (gm != null && gm.Flow != null)
            {
                gm.Flow.StartNewGame(difficulty);
            }
        }

        private void OpenConfirm()
        {
            _confirmGroup.SetActive(true);
            UiKit.Select(_confirmNo.gameObject);
        }

        private void CloseConfirm()
        {
            _confirmGroup.SetActive(false);
            UiKit.Select(_newGame.gameObject);
        }

        private void OnSettings()
        {
            // Does nothing when no handler is registered; Refresh also disables the button in that
            // case.
            UiKit.OpenSettings?.Invoke();
        }

        private void OnQuit()
        {
            // Application.Quit has no effect when running in the editor.
            Application.Quit();
        }
    }
}
