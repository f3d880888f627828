/*
 * Drives the procedural music layer. Each frame it picks targets for pad, melody, dissonance,
 * brightness, drone and chord time from game state, act, storm mix and progress, bends them by a
 * tension value, and eases them in before passing them to the MusicLayer. A separate master level
 * fades with game state into the layer's gain. SparkDelivered switches to fixed coda values, and a
 * checkpoint restore or a return to the main menu clears them.
 */
using LastRide.Core;
using LastRide.Fire;
using LastRide.Weather;
using UnityEngine;

namespace LastRide.Audio
{
    /// <summary>
    /// 음악 감독 — 게임 상태·막·폭풍·진행도·긴장으로 음악 레이어의 목표값을 정하고
    /// 부드럽게 따라간다. 불씨가 전달되면 코다, 체크포인트 복원 시 해제.
    /// </summary>
    public sealed class MusicDirector : MonoBehaviour
    {
        public MusicLayer Layer { get; private set; }
        public bool CodaOn { get; private set; }
        public float Tension { get; private set; }

        float _pad, _melody, _diss, _drone, _master;
        float _bright = 0.7f, _chord = 9f;

        void Start()
        {
            var am = AudioManager.Instance;
            // Without a manager the director turns itself off and creates no layer.
            if (am == null) { enabled = false; return; }
            Layer = am.CreateLayer<MusicLayer>("Layer_Music", AudioBus.Music);
        }

        void OnEnable()
        {
            // Subscribed in OnEnable, which runs before Start, so the handlers check Layer for
            // null.
            EventBus<SparkDelivered>.Subscribe(OnDelivered);
            EventBus<CheckpointRestored>.Subscribe(OnRestored);
        }

        void OnDisable()
        {
            EventBus<SparkDelivered>.Unsubscribe(OnDelivered);
            EventBus<CheckpointRestored>.Unsubscribe(OnRestored);
        }

        void OnDelivered(SparkDelivered _)
        {
            CodaOn = true;
            var gm = GameManager.Instance;
            // Falls back to 0.6 for the coda pad when balance data is missing.
            if (Layer != null) Layer.TriggerCoda(gm != null && gm.Balance != null ? gm.Balance.audio.codaPad : 0.6f);
        }

        void OnRestored(CheckpointRestored _) => ResetCoda();

        public void ResetCoda()
        {
            CodaOn = false;
            if (Layer != null) Layer.ResetCoda();
        }

        static float Smooth01(float a, float b, float x)
        {
            float t = Mathf.Clamp01((x - a) / Mathf.Max(0.0001f, b - a));
            // Smoothstep: e.g. a 0.3, b 1 and x 0.65 give t 0.5 and a result of 0.5; the Max
            // guards against a equal to b.
            return t * t * (3f - 2f * t);
        }

        void Update()
        {
            var gm = GameManager.Instance;
            if (gm == null || gm.Balance == null || Layer == null || gm.Weather == null) return;
            var a = gm.Balance.audio;
            float dt = Time.unscaledDeltaTime; // 일시정지로 멈추지 않는 램프

            // 메인 메뉴로 돌아오면 코다를 해제한다.
            if (gm.State == GameState.MainMenu && CodaOn) ResetCoda();

            float targetMood;
            switch (gm.State)
            {
                case GameState.Playing:
                case GameState.Dying:
                case GameState.Restoring:
                case GameState.Ending:
                case GameState.Credits:
                    targetMood = 1f;
                    break;
                case GameState.Paused:
                    targetMood = 0.5f;
                    break;
                case GameState.MainMenu:
                    targetMood = a.menuMusicLevel;
                    break;
                default:
                    targetMood = 0f;
                    break;
            }
            // The master level moves 1.5 per second, so a full fade between 0 and 1 takes about
            // 0.67 s.
            _master = Mathf.MoveTowards(_master, targetMood, dt * 1.5f);

            float pad, melody, diss, bright, drone, chord;
            var w = gm.Weather;
            float storm = Mathf.Clamp01(w.StormMix);
            float acc = Mathf.Clamp01(w.Progress01);

            if (CodaOn)
            {
                pad = a.codaPad;
                melody = a.codaMelody;
                diss = 0f;
                bright = 0.95f;
                drone = 0f;
                // The coda uses three quarters of the Act 3 chord time.
                chord = a.chordSeconds.z * 0.75f;
            }
            else
            {
                switch (w.Act)
                {
                    case ActId.Act1:
                        pad = a.act1Pad;
                        melody = a.act1Melody;
                        diss = 0f;
                        bright = 0.7f;
                        drone = 0f;
                        chord = a.chordSeconds.x;
                        break;
                    case ActId.Act2:
                        pad = Mathf.Lerp(a.act2Pad, a.act2Pad * 0.6f, storm); // 폭풍일수록 패드가 물러난다
                        melody = 0f;                                          // 멜로디 없음
                        diss = Mathf.Lerp(a.act2DissonanceCalm, a.act2DissonanceStorm, storm);
                        bright = Mathf.Lerp(0.3f, 0.18f, storm);
                        drone = a.act2Drone * Mathf.Lerp(0.5f, 1f, storm);
                        chord = a.chordSeconds.y;
                        break;
                    default: // Act3
                        // Example at progress 0.65: the pad ramp is 0.5, while the melody ramp has
                        // t 0.3 and gives 0.216, so melody enters later than pad.
                        pad = 0.02f + a.act3PadAtSummit * Smooth01(0.3f, 1f, acc);
                        melody = a.act3MelodyAtSummit * Smooth01(0.5f, 1f, acc);
                        diss = 0.1f * (1f - acc);
                        bright = Mathf.Lerp(0.25f, 0.8f, acc);
                        drone = a.act3Drone * (1f - 0.7f * acc); // 정상에 가까울수록 드론이 준다
                        chord = a.chordSeconds.z;
                        break;
                }
            }

            // 긴장: 죽어 가거나 불씨가 잔불이면 1, 추위가 위험하면 0.7
            float tTarget = 0f;
            if (!CodaOn)
            {
                if (gm.State == GameState.Dying) tTarget = 1f;
                else if (gm.State == GameState.Playing)
                {
                    if (gm.Spark != null && gm.Spark.State == SparkState.Embers) tTarget = 1f;
                    else if (gm.Warmth != null && gm.Warmth.IsCritical) tTarget = 0.7f;
                }
            }
            // Tension rises at 0.7 per second and falls at 0.3, so it builds faster than it eases.
            Tension = Mathf.MoveTowards(Tension, tTarget, dt * (tTarget > Tension ? 0.7f : 0.3f));
            // Tension cuts pad and brightness through tensionSqueeze, removes melody entirely at
            // tension 1, adds up to 0.3 dissonance and raises the drone to at least tensionDrone ×
            // tension.
            float squeeze = a.tensionSqueeze * Tension;
            pad *= 1f - squeeze;
            melody *= 1f - Tension;
            diss = Mathf.Clamp01(diss + 0.3f * Tension);
            bright *= 1f - 0.5f * squeeze;
            drone = Mathf.Max(drone, a.tensionDrone * Tension);

            // 지수 램프로 목표를 따라간다
            float mood = 1f - Mathf.Exp(-a.musicMoodSpeed * dt);
            _pad += (pad - _pad) * mood;
            _melody += (melody - _melody) * mood;
            _diss += (diss - _diss) * mood;
            _bright += (bright - _bright) * mood;
            _drone += (drone - _drone) * mood;
            _chord += (chord - _chord) * mood;

            Layer.Set(_pad, _melody, _diss, _bright, _drone, _chord);
            // Layer values keep easing even at master 0; only the gain follows the state fade.
            Layer.Gain = a.musicGain * _master;
        }
    }
}
