/*
 * Runs the ending as one coroutine, started either by a FinaleCompleted event or by a direct Begin
 * call, with the _running flag refusing a second start. Run fades to white and moves the game into
 * the Ending and then the Credits state. If a complete CreditsStage and a main camera exist, it
 * shows a flower in front of that camera, then builds a credits canvas and fades back in. It then
 * loops on unscaled time, growing the flower, moving the camera and fading each credits line in
 * and out, until the time runs out or a skip key is pressed. Last, it fades to white, destroys the
 * canvas, calls SaveSystem.Delete, clears checkpoints, clears the flag and calls the flow's
 * ToMainMenu.
 */
using System.Collections;
using LastRide.Core;
using LastRide.Narrative;
using LastRide.Save;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;

namespace LastRide.UI
{
    /// <summary>
    /// Финал и титры: белое затемнение, растущий цветок и строки титров, затем главное меню.
    /// </summary>
    public sealed class CreditsDirector : MonoBehaviour
    {
        /// <summary>
        /// Used for every label built in BuildUi, each paired with OutlineColor as its outline.
        /// </summary>
        private static readonly Color TextColor = new Color(0.16f, 0.22f, 0.32f, 1f);
        private static readonly Color32 OutlineColor = new Color32(236, 242, 250, 255);
        /// <summary>
        /// Starts as an empty array rather than null, so its Length can be read before BuildUi
        /// replaces it with one label per credits line.
        /// </summary>
        private TextMeshProUGUI[] _lines = new TextMeshProUGUI[0];
        /// <summary>
        /// Set in Begin and cleared only at the end of Run, on both the skip path and the normal
        /// path; while true, Begin refuses to start again.
        /// </summary>
        private bool _running;
        private TextMeshProUGUI _skipHint;
        /// <summary>
        /// Root of the credits canvas, kept so Run can destroy it after the closing fade.
        /// </summary>
        private GameObject _canvas;

        /// <summary>Идёт ли финальная последовательность.</summary>
        public bool Running => _running;

        private void OnEnable() => EventBus<FinaleCompleted>.Subscribe(OnFinaleCompleted);
        private void OnDisable() => EventBus<FinaleCompleted>.Unsubscribe(OnFinaleCompleted);
        /// <summary>
        /// The event payload is ignored; the event passes through the same checks as a direct Begin
        /// call.
        /// </summary>
        private void OnFinaleCompleted(FinaleCompleted e) => Begin();

        /// <summary>
        /// Returns false and does nothing if a run is already active, no GameManager exists or
        /// gameplay is not active; otherwise it sets the flag, starts Run and returns true.
        /// </summary>
        public bool Begin()
        {
            GameManager gm = GameManager.Instance;
            if (_running || gm == null || !gm.IsGameplayActive)
            {
                return false;
            }

            _running = true;
            StartCoroutine(Run(gm));
            return true;
        }

        private IEnumerator Run(GameManager gm)
        {
            // With no balance, a default-constructed FinaleSettings supplies every timing and text
            // used below.
            GameBalance.FinaleSettings c = gm.Balance != null ? gm.Balance.finale : new GameBalance.FinaleSettings();
            ScreenFader fader = gm.Fader;

            gm.DebugTimeMultiplier = 1f;
            gm.RequestState(GameState.Ending);
            if (fader != null)
            {
                // Run waits for this fade to finish, so the stage and camera switch below happen
                // behind a fully white screen.
                fader.PrepareColor(ScreenFader.WhiteColor);
                yield return fader.FadeTo(1f, c.whiteFadeSeconds);
            }

            // FindStage also finds inactive stages, which is why the stage is switched on here.
            CreditsStage stage = FindStage();
            Camera cam = Camera.main;
            if (stage != null && cam != null)
            {
                stage.gameObject.SetActive(true);
                stage.flower.SetGrowth(0f);
                foreach (Light l in stage.GetComponentsInChildren<Light>(true))
                {
                    l.intensity = c.stageLightIntensity;
                }
                // The Cinemachine brain is disabled because it would otherwise keep driving the
                // camera transform and overwrite PlaceCamera each frame.
                CinemachineBrain brain = cam.GetComponent<CinemachineBrain>();
                if (brain != null)
                {
                    brain.enabled = false;
                }
                cam.fieldOfView = stage.fieldOfView;
                cam.nearClipPlane = 0.03f;
                PlaceCamera(cam, stage, 0f);
            }
            else
            {
                // Without a stage or camera the credits still play, only without flower or camera
                // motion; the loop checks both again each frame.
                Debug.LogWarning("[Credits] Нет CreditsStage или камеры — титры без цветка (пересобери «Level/Build Finale»).");
            }
            gm.Weather?.SetProgress01(1f);

            gm.RequestState(GameState.Credits);

            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;

            BuildUi(c);
            if (fader != null)
            {
                // This fade-in is started as its own coroutine and not waited on, so the credits
                // timer starts while the white clears.
                StartCoroutine(fader.FadeTo(0f, c.clearFadeSeconds));
            }

            int lineCount = c.creditsLines != null ? c.creditsLines.Length : 0;
            // Example: a 2 s start delay, 10 lines of 4 s each and a 3 s hold give 2 + 40 + 3 = 45
            // s; if flowerGrowSeconds is 60, total becomes 60.
            float total = c.creditsStartDelaySeconds + lineCount * c.creditsLineSeconds + c.creditsHoldSeconds;
            total = Mathf.Max(total, c.flowerGrowSeconds);

            // Unscaled time keeps the sequence length independent of Time.timeScale; each pass
            // yields one frame.
            for (float t = 0f; t < total; t += Time.unscaledDeltaTime)
            {
                if (stage != null && cam != null)
                {
                    // Growth uses its own duration and Ease clamps it at 1, so the flower stays
                    // full once grown while the camera keeps moving over the whole total.
                    stage.flower.SetGrowth(Ease(t / c.flowerGrowSeconds));
                    PlaceCamera(cam, stage, t / total);
                }
                UpdateLines(c, t);
                if (_skipHint != null)
                {
                    _skipHint.alpha = t > c.skipAfterSeconds ? 0.55f : 0f;
                }
                // A skip is only accepted after skipAfterSeconds, and breaking out still runs the
                // closing fade and cleanup below.
                if (t > c.skipAfterSeconds && SkipPressed())
                {
                    break;
                }
                yield return null;
            }

            if (fader != null)
            {
                fader.SetColor(ScreenFader.WhiteColor);
                // Run waits for this fade, so the canvas is destroyed and the menu is opened
                // behind full white.
                yield return fader.FadeTo(1f, c.endFadeSeconds);
            }

            if (_canvas != null)
            {
                Destroy(_canvas);
            }
            SaveSystem.Delete();
            gm.Checkpoints.Clear();
            _running = false;
            if (gm.Flow != null)
            {
                gm.Flow.ToMainMenu();
            }
        }

        /// <summary>
        /// Returns the first CreditsStage that has a flower, cameraStart and cameraEnd; lookTarget
        /// may be missing because PlaceCamera falls back to the flower.
        /// </summary>
        private static CreditsStage FindStage()
        {
            foreach (CreditsStage s in Object.FindObjectsByType<CreditsStage>(FindObjectsInactive.Include))
            {
                if (s != null && s.flower != null && s.cameraStart != null && s.cameraEnd != null)
                {
                    return s;
                }
            }
            return null;
        }

        /// <summary>
        /// Smoothstep: clamps k to 0..1, then returns 3k² − 2k³, so the change starts and ends
        /// slowly; k = 0.25 gives 0.0625 × 2.5 = 0.15625 and k = 0.5 gives 0.5.
        /// </summary>
        private static float Ease(float k)
        {
            k = Mathf.Clamp01(k);
            return k * k * (3f - 2f * k);
        }

        /// <summary>
        /// Puts the camera on the straight line from cameraStart to cameraEnd at eased progress k,
        /// aimed at lookTarget, or at a point 0.12 above the flower when no lookTarget is set.
        /// </summary>
        private static void PlaceCamera(Camera cam, CreditsStage stage, float k)
        {
            k = Ease(k);
            Vector3 pos = Vector3.Lerp(stage.cameraStart.position, stage.cameraEnd.position, k);
            Vector3 look = stage.lookTarget != null ? stage.lookTarget.position : stage.flower.transform.position + Vector3.up * 0.12f;
            cam.transform.SetPositionAndRotation(pos, Quaternion.LookRotation(look - pos, Vector3.up));
        }

        /// <summary>
        /// With no keyboard this always returns false, and the credits then run to the end.
        /// </summary>
        private static bool SkipPressed()
        {
            var kb = UnityEngine.InputSystem.Keyboard.current;
            return kb != null && (kb.escapeKey.wasPressedThisFrame || kb.enterKey.wasPressedThisFrame || kb.spaceKey.wasPressedThisFrame);
        }

        private void BuildUi(GameBalance.FinaleSettings c)
        {
            Canvas canvas = UiKit.CreateCanvas(transform, "CreditsCanvas", sortingOrder: 130);
            _canvas = canvas.gameObject;
            GraphicRaycaster rc = canvas.GetComponent<GraphicRaycaster>();
            if (rc != null)
            {
                // With the raycaster off, the canvas takes no pointer events.
                rc.enabled = false;
            }

            int n = c.creditsLines != null ? c.creditsLines.Length : 0;
            _lines = new TextMeshProUGUI[n];
            for (int i = 0; i < n; i++)
            {
                // The first line is bold at 104; the last is bold at 76 only when there are more
                // than two lines; all others are normal at 56. With two lines, the second one is
                // 56 normal.
                bool big = i == 0;
                bool quiet = i == n - 1 && n > 2;
                TextMeshProUGUI t = UiKit.Label(canvas.transform, c.creditsLines[i], big ? 104f : quiet ? 76f : 56f, TextColor, TextAlignmentOptions.Center, big || quiet ? FontStyles.Bold : FontStyles.Normal);
                t.outlineColor = OutlineColor;
                t.outlineWidth = 0.14f;
                RectTransform rt = t.rectTransform;
                rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
                // All lines share one position; they never overlap on screen because UpdateLines
                // shows at most one line at a time.
                rt.anchoredPosition = new Vector2(0f, 330f);
                rt.sizeDelta = new Vector2(1500f, 220f);
                t.alpha = 0f;
                _lines[i] = t;
            }

            _skipHint = UiKit.Label(canvas.transform, "Esc — пропустить", 26f, TextColor, TextAlignmentOptions.BottomRight, FontStyles.Normal);
            _skipHint.outlineColor = OutlineColor;
            RectTransform sr = _skipHint.rectTransform;
            sr.anchorMin = sr.anchorMax = new Vector2(1f, 0f);
            sr.pivot = new Vector2(1f, 0f);
            sr.anchoredPosition = new Vector2(-40f, 30f);
            sr.sizeDelta = new Vector2(500f, 50f);
            _skipHint.alpha = 0f;
        }

        private void UpdateLines(GameBalance.FinaleSettings c, float t)
        {
            for (int i = 0; i < _lines.Length; ++i)
            {
                float start = c.creditsStartDelaySeconds + i * c.creditsLineSeconds;
                float k = (t - start) / c.creditsLineSeconds;
                float a = k <= 0f || k >= 1f ? 0f : Mathf.Clamp01(Mathf.Min(k / 0.22f, (1f - k) / 0.22f));
                _lines[i].alpha = a;
            }
        }
    }
}
