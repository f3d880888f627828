/*
 * Plays an intro video before the main menu as a coroutine run by GameManager. Play steps
 * PlayInner by hand so that an exception in any step is logged; Cleanup then removes the intro
 * objects and lifts the audio ducking, and control passes on to the menu. PlayInner marks Played
 * and exits at once under -lr-perf or when no file is found. Otherwise it builds a black overlay
 * canvas, ducks Music and Ambience, and prepares a VideoPlayer with a timeout. It then plays the
 * clip into a RenderTexture until the clip ends, an error arrives, playback stops or the player
 * skips, and finally tears everything down.
 */
using System;
using System.Collections;
using LastRide.Audio;
using LastRide.Core;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.Video;

namespace LastRide.UI
{
    /// <summary>
    /// Заставка перед главным меню: ролик из Assets/StreamingAssets (Intro.mp4 / .mov / .webm),
    /// звук остальных шин на время ролика приглушён. Файла нет или видео не подготовилось —
    /// заставку пропускают без блокировки меню; любая клавиша или клик пропускают её в любой
    /// момент. Заставка — корутина GameManager'а (как и меню).
    /// </summary>
    public static class IntroSplash
    {
        /// <summary>
        /// Order matters: FindFile returns the first name that exists, so .mp4 wins over .mov and
        /// .webm, and each capitalised name is tried before the lower-case one.
        /// </summary>
        static readonly string[] FileNames =
        {
            "Intro.mp4", "intro.mp4", "Intro.mov", "intro.mov", "Intro.webm", "intro.webm",
        };

        const float SkipAfterSeconds = 0.5f; // нажатие сразу после старта не считается пропуском
        const float FadeSeconds = 0.5f;
        /// <summary>
        /// Seconds of unscaled time that Prepare may take before the intro is abandoned; at 60 fps
        /// that is about 1200 frames.
        /// </summary>
        const float PrepareTimeout = 20f;

        /// <summary>
        /// Set at the very start of PlayInner, so it is true even when the intro is skipped for
        /// -lr-perf or a missing file.
        /// </summary>
        public static bool Played { get; private set; }

        /// <summary>
        /// При отключённой перезагрузке домена статические поля живут между входами в
        /// Play Mode — без этого сброса Played залипает.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetStatics()
        {
            Played = false;
        }

        /// <summary>Полный путь к файлу заставки или null.</summary>
        public static string FindFile()
        {
            string dir = Application.streamingAssetsPath;
            foreach (string name in FileNames)
            {
                string path = System.IO.Path.Combine(dir, name);
                if (System.IO.File.Exists(path)) return path;
            }
            return null;
        }

        public static IEnumerator Play(GameManager gm)
        {
            // A yield return cannot sit inside a try block that has a catch, so only MoveNext and
            // Current are guarded and the yield happens outside the try.
            var inner = PlayInner(gm);
            while (true)
            {
                object current;
                try
                {
                    if (!inner.MoveNext()) break;
                    current = inner.Current;
                }
                catch (Exception ex)
                {
                    Debug.LogError("[Intro] Сбой заставки, переходим в меню: " + ex);
                    // Cleanup finds the objects by the names PlayInner gives them, so it works no
                    // matter how far PlayInner got.
                    Cleanup(gm);
                    break;
                }
                yield return current;
            }
        }

        static void Cleanup(GameManager gm)
        {
            // These names must match the ones used in PlayInner ("IntroCanvas", "IntroVideo");
            // renaming one side leaves the objects behind after a failure.
            var canvas = gm.transform.Find("IntroCanvas");
            if (canvas != null) UnityEngine.Object.Destroy(canvas.gameObject);
            var video = gm.transform.Find("IntroVideo");
            if (video != null) UnityEngine.Object.Destroy(video.gameObject);
            var am = AudioManager.Instance;
            if (am != null)
            {
                // A duck of 0 removes the -60 attenuation applied in PlayInner.
                am.SetDuck(AudioBus.Music, 0f);
                am.SetDuck(AudioBus.Ambience, 0f);
            }
        }

        static IEnumerator PlayInner(GameManager gm)
        {
            Played = true;
            Debug.Log("[Intro] Старт, файл: " + (FindFile() ?? "нет"));
            // Замер производительности (-lr-perf): заставка только мешает — пропускаем.
            string[] args = Environment.GetCommandLineArgs();
            // The exit happens before any object is created or any bus is ducked, so nothing needs
            // tearing down.
            if (Array.IndexOf(args, "-lr-perf") >= 0) yield break;
            string path = FindFile();
            if (path == null) yield break; // заставки нет — меню сразу

            Canvas canvas = UiKit.CreateCanvas(gm.transform, "IntroCanvas", 400);
            var raycaster = canvas.GetComponent<GraphicRaycaster>();
            // With the raycaster off, the overlay does not swallow clicks; skipping reads devices
            // directly in SkipPressed.
            if (raycaster != null) raycaster.enabled = false;
            Stretch(UiKit.Panel(canvas.transform, "Black", Color.black).rectTransform);

            RectTransform videoRect = UiKit.Rect(canvas.transform, "Video");
            Stretch(videoRect);
            var raw = videoRect.gameObject.AddComponent<RawImage>();
            raw.color = Color.black; // до первого кадра — чёрный
            raw.raycastTarget = false;
            var fit = videoRect.gameObject.AddComponent<AspectRatioFitter>();
            fit.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
            // Placeholder ratio until Prepare reports the real size; it is then replaced with
            // width/height.
            fit.aspectRatio = 16f / 9f;

            TextMeshProUGUI hint = UiKit.Label(canvas.transform, "Esc — пропустить", 26,
                new Color(1f, 1f, 1f, 0.5f), TextAlignmentOptions.BottomRight);
            RectTransform hintRt = hint.rectTransform;
            hintRt.anchorMin = hintRt.anchorMax = new Vector2(1f, 0f);
            hintRt.pivot = new Vector2(1f, 0f);
            hintRt.anchoredPosition = new Vector2(-40f, 30f);
            hintRt.sizeDelta = new Vector2(500f, 50f);
            // The hint starts hidden; the play loop shows it at 0.5 alpha once more than one
            // second has passed.
            hint.alpha = 0f;

            var host = new GameObject("IntroVideo");
            host.transform.SetParent(gm.transform, false);
            AudioSource audio = host.AddComponent<AudioSource>();
            audio.playOnAwake = false;
            AudioManager am = AudioManager.Instance;
            // The video's sound goes through the SFX group, which is not ducked, so it stays
            // audible while Music and Ambience are at -60.
            if (am != null) audio.outputAudioMixerGroup = am.Group(AudioBus.SFX);

            VideoPlayer vp = host.AddComponent<VideoPlayer>();
            vp.playOnAwake = false;
            vp.isLooping = false;
            vp.source = VideoSource.Url;
            vp.url = new Uri(path).AbsoluteUri; // file:///… с пробелами — кодирует сам Uri
            vp.renderMode = VideoRenderMode.RenderTexture;
            vp.audioOutputMode = VideoAudioOutputMode.AudioSource;
            // Only track 0 is routed, to the AudioSource created above.
            vp.controlledAudioTrackCount = 1;
            vp.EnableAudioTrack(0, true);
            vp.SetTargetAudioSource(0, audio);

            bool failed = false;
            bool finished = false;
            // The handlers only set flags captured from this method; the wait and play loops below
            // poll these flags every frame.
            vp.errorReceived += (_, msg) => { failed = true; Debug.LogWarning("[Intro] Ошибка видео: " + msg); };
            vp.loopPointReached += _ => finished = true;

            if (am != null)
            {
                am.SetDuck(AudioBus.Music, -60f);
                am.SetDuck(AudioBus.Ambience, -60f);
            }

            RenderTexture rt = null;
            vp.Prepare();
            float wait = 0f;
            // The loop exits on success, on an error or after 20 s of unscaled time, whichever
            // comes first.
            while (!vp.isPrepared && !failed && wait < PrepareTimeout)
            {
                wait += Time.unscaledDeltaTime;
                yield return null;
            }

            if (vp.isPrepared && !failed)
            {
                // Clamped to at least 16 px in case the player reports a zero size; for 1920×1080
                // the ratio below becomes 1.777….
                int w = Mathf.Max(16, (int)vp.width);
                int h = Mathf.Max(16, (int)vp.height);
                rt = new RenderTexture(w, h, 0, RenderTextureFormat.Default);
                vp.targetTexture = rt;
                raw.texture = rt;
                raw.color = Color.white;
                fit.aspectRatio = w / (float)h;

                vp.Play();
                ScreenFader fader = gm.Fader;
                if (fader != null) yield return fader.FadeTo(0f, FadeSeconds);

                float t = 0f;
                while (!finished && !failed)
                {
                    t += Time.unscaledDeltaTime;
                    hint.alpha = t > 1f ? 0.5f : 0f;
                    // The loop breaks on a skip press after 0.5 s, or after 1 s if the player is
                    // neither playing nor paused, which catches a stop that never raised
                    // loopPointReached.
                    if ((t > SkipAfterSeconds && SkipPressed())
                        || (t > 1f && !vp.isPlaying && !vp.isPaused)) break;
                    yield return null;
                }

                if (fader != null) yield return fader.FadeTo(1f, FadeSeconds);
            }
            else
            {
                Debug.LogWarning($"[Intro] Видео не подготовилось (failed={failed}, prepared={vp.isPrepared}) — пропускаем заставку.");
            }

            // Teardown shared by the success and failure branches: stop, destroy both objects,
            // free the texture and lift the ducking.
            vp.Stop();
            UnityEngine.Object.Destroy(host);
            UnityEngine.Object.Destroy(canvas.gameObject);
            if (rt != null)
            {
                // Release frees the GPU memory, and Destroy removes the texture object itself.
                rt.Release();
                UnityEngine.Object.Destroy(rt);
            }
            if (am != null)
            {
                am.SetDuck(AudioBus.Music, 0f);
                am.SetDuck(AudioBus.Ambience, 0f);
            }
            Debug.Log("[Intro] Конец заставки.");
        }

        // Пропуск — любая клавиша или левый клик мыши.
        static bool SkipPressed()
        {
            // Either device may be null when it is not connected, so each one is checked before
            // being read.
            Keyboard keyboard = Keyboard.current;
            Mouse mouse = Mouse.current;
            return (keyboard != null && keyboard.anyKey.wasPressedThisFrame)
                   || (mouse != null && mouse.leftButton.wasPressedThisFrame);
        }

        /// <summary>
        /// Anchors the rect to all four corners of its parent with zero offsets, so it fills the
        /// parent.
        /// </summary>
        static void Stretch(RectTransform rt)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = rt.offsetMax = Vector2.zero;
        }
    }
}
