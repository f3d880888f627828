/*
 * Shows a pause overlay when the game state changes to Paused and hides it for any other state,
 * listening for GameStateChanged only while the component is enabled. The canvas is built lazily
 * on the first Show and reused afterwards. While the overlay is up, Update toggles pause on the
 * pause input, deferring to the settings panel and ignoring the frame the overlay opened, so the
 * press that paused does not also resume. The buttons resume, restart from the checkpoint, open
 * settings or return to the main menu through GameManager's subsystems.
 */
using LastRide.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LastRide.UI
{
    // Pause opens the same settings panel as the main menu (UiKit.OpenSettings).
    public sealed class PauseMenuView : MonoBehaviour
    {
        private const float ButtonWidth = 560f;
        private const float ButtonHeight = 76f;

        private GameObject _root;
        private Button _resume, _restart, _settings, _toMenu;

        private void OnEnable()
        {
            // Paired with the Unsubscribe in OnDisable, so a disabled or destroyed view receives
            // no state events.
            EventBus<GameStateChanged>.Subscribe(OnState);
        }

        private void OnDisable()
        {
            EventBus<GameStateChanged>.Unsubscribe(OnState);
        }

        private void OnState(GameStateChanged e)
        {
            if (e.Current == GameState.Paused)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }

        private void Update()
        {
            GameManager gm = GameManager.Instance;
            if (_root == null || !_root.activeSelf || gm == null)
            {
                return;
            }

            // Hides itself if the state left Paused without the event reaching this view, for
            // example while it was disabled.
            if (gm.State != GameState.Paused)
            {
                Hide();
                return;
            }

            // Settings own Escape themselves: while open and in the frame they
            // closed, the pause toggle is ignored.
            if (SettingsView.IsOpen || Time.frameCount == SettingsView.ClosedFrame)
            {
                return;
            }

            if (Time.frameCount != _shownFrame && GameInput.PausePressed)
            {
                gm.TogglePause();
            }
        }

        /// <summary>
        /// Starts at -1, which matches no frame, so the same-frame check never blocks before the
        /// first Show.
        /// </summary>
        private int _shownFrame = -1;

        private void Show()
        {
            if (_root == null)
            {
                Build();
            }

            _root.SetActive(true);
            _shownFrame = Time.frameCount;
            // Rechecked on every Show, since a settings handler may be registered after the
            // overlay was built.
            _settings.interactable = UiKit.OpenSettings != null;
            UiKit.Select(_resume.gameObject);
        }

        private void Hide()
        {
            if (_root != null && _root.activeSelf)
            {
                _root.SetActive(false);
            }
        }

        private void Build()
        {
            // _root is the canvas GameObject, so Hide disables the whole overlay at once.
            Canvas canvas = UiKit.CreateCanvas(transform, "PauseCanvas", 120);
            _root = canvas.gameObject;

            Image dim = UiKit.Panel(canvas.transform, "Dim", new Color(0.02f, 0.03f, 0.06f, 0.62f));
            RectTransform dimRect = dim.rectTransform;
            dimRect.anchorMin = Vector2.zero;
            dimRect.anchorMax = Vector2.one;
            dimRect.offsetMin = dimRect.offsetMax = Vector2.zero;

            TextMeshProUGUI title = UiKit.Label(dimRect, "\u041F\u0430\u0443\u0437\u0430", 84f, UiKit.TextColor,
                TextAlignmentOptions.Center, FontStyles.Bold);
            RectTransform titleRect = title.rectTransform;
            titleRect.anchorMin = titleRect.anchorMax = new Vector2(0.5f, 0.5f);
            titleRect.anchoredPosition = new Vector2(0f, 270f);
            titleRect.sizeDelta = new Vector2(900f, 110f);

            // Same list as the main menu: buttons stacked along the central axis.
            // The group drives positions only; sizes come from the buttons.
            RectTransform list = UiKit.Rect(dimRect, "Buttons");
            list.anchorMin = list.anchorMax = new Vector2(0.5f, 0.5f);
            list.pivot = new Vector2(0.5f, 0.5f);
            list.anchoredPosition = new Vector2(0f, -10f);
            // The 400 height fits four 76-unit buttons plus three 16-unit gaps (352).
            list.sizeDelta = new Vector2(ButtonWidth, 400f);
            VerticalLayoutGroup group = list.gameObject.AddComponent<VerticalLayoutGroup>();
            group.spacing = 16f;
            group.childAlignment = TextAnchor.MiddleCenter;
            group.childControlWidth = false;
            group.childControlHeight = false;
            group.childForceExpandWidth = false;
            group.childForceExpandHeight = false;

            var gm = GameManager.Instance;
            float font = gm != null && gm.Balance != null ? gm.Balance.menu.buttonFontSize : 36f;
            _resume = UiKit.MakeButton(list, "Продолжить", ButtonWidth, ButtonHeight, OnResume, font);
            _restart = UiKit.MakeButton(list, "Начать с чекпоинта", ButtonWidth, ButtonHeight, OnRestart, font);
            _settings = UiKit.MakeButton(list, "Настройки", ButtonWidth, ButtonHeight, () => UiKit.OpenSettings?.Invoke(), font);
            _toMenu = UiKit.MakeButton(list, "В главное меню", ButtonWidth, ButtonHeight, OnToMenu, font);
        }

        private static void OnResume()
        {
            // Toggling pause back leaves the overlay to hide when the GameStateChanged event
            // arrives, or when Update sees the state is no longer Paused.
            GameManager.Instance?.TogglePause();
        }

        private static void OnRestart()
        {
            GameManager gm = GameManager.Instance;
            if (gm != null && gm.Death != null)
            {
                // Does nothing without a manager or its Death component.
                gm.Death.RestartFromCheckpoint();
            }
        }

        private static void OnToMenu()
        {
            GameManager gm = GameManager.Instance;
            if (gm != null && gm.Flow != null)
            {
                gm.Flow.ToMainMenu();
            }
        }
    }
}
