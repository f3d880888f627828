/*
 * Turns gameplay events from the event bus into one-shot sounds played through AudioManager, and
 * runs the radio voice and static for audio logs plus a repeating embers alarm. OnEnable and
 * OnDisable pair each subscription with its removal, so handlers run only while the component is
 * enabled. Awake has to run first: it caches AudioManager, builds the clip bank and creates the
 * two child sources that the log handlers rely on. Mix levels come from the balance settings
 * through Cfg, and Update drives the alarm from the spark's state each frame.
 */
using System;
using LastRide.Core;
using LastRide.Fire;
using LastRide.Narrative;
using LastRide.Player;
using LastRide.Vehicle;
using UnityEngine;

namespace LastRide.Audio
{
    /// <summary>
    /// The single owner of the dry one-shots: pickups, stove flap, fuel, rekindle/extinguish, spark
    /// moves, mode changes, breakdowns, footsteps, warmth warnings, gusts and audio-log radio.
    ///
    /// The embers alarm ticks on a timer whose period follows the spark's embers fraction, and
    /// stops whenever the spark leaves embers, the fire goes out or a checkpoint is restored.
    /// </summary>
    public sealed class SfxDirector : MonoBehaviour
    {
        SfxBank _bank;
        AudioManager _am;
        AudioSource _voice;          // audio-log voice clip
        AudioSource _staticLoop;     // radio static under the voice

        /// <summary>
        /// Seconds until the next embers alarm. Zero means the next Update in embers rings at once,
        /// so every reset makes a later return to embers alarm immediately.
        /// </summary>
        float _alarmTimer;
        float _readyAt;              // no gated one-shots until a second after load (suppresses boot noise)
        GameBalance.AudioSettingsData _fallback;
        /// <summary>
        /// Reads the live balance audio settings when GameManager and its Balance exist, and
        /// otherwise a default-constructed settings object that is created once and reused.
        /// </summary>
        GameBalance.AudioSettingsData Cfg =>
            GameManager.Instance != null && GameManager.Instance.Balance != null
                ? GameManager.Instance.Balance.audio
                : (_fallback ??= new GameBalance.AudioSettingsData());

        void Awake()
        {
            // AudioManager is cached here, before NewSource runs, because NewSource uses it to
            // pick mixer groups; if it is null, every Play and SetLogDuck call does nothing.
            _am = AudioManager.Instance;
            _bank = SfxBank.Build();
            _readyAt = Time.unscaledTime + 1f;
            _voice = NewSource("Voice_Log", AudioBus.Voice, false);
            _staticLoop = NewSource("Voice_Static", AudioBus.Voice, true);
            // The bank must be built before this line because the looping source takes its clip
            // from it; the voice source gets its clip per log instead.
            _staticLoop.clip = _bank.StaticLoop;
        }

        /// <summary>
        /// Creates a child GameObject with a non-spatial (2D) AudioSource that does not play on
        /// awake, routed to the mixer group for the given bus when AudioManager exists.
        /// </summary>
        AudioSource NewSource(string n, AudioBus bus, bool loop)
        {
            var go = new GameObject(n);
            go.transform.SetParent(transform, false);
            var s = go.AddComponent<AudioSource>();
            s.playOnAwake = false;
            s.loop = loop;
            s.spatialBlend = 0f;
            s.outputAudioMixerGroup = _am != null ? _am.Group(bus) : null;
            return s;
        }

        void OnEnable()
        {
            EventBus<InventoryChanged>.Subscribe(OnInventory);
            EventBus<StoveFlapChanged>.Subscribe(OnFlap);
            EventBus<FuelThrown>.Subscribe(OnThrown);
            EventBus<FireRekindled>.Subscribe(OnRekindle);
            EventBus<FireExtinguished>.Subscribe(OnExtinguish);
            EventBus<SparkMoved>.Subscribe(OnSparkMoved);
            EventBus<PlayerModeChanged>.Subscribe(OnMode);
            EventBus<VanBrokeDown>.Subscribe(OnBreakdown);
            EventBus<RobotStep>.Subscribe(OnStep);
            EventBus<WarmthCritical>.Subscribe(OnWarmthCritical);
            EventBus<PlayerFreezing>.Subscribe(OnFreezing);
            EventBus<WindGustStarted>.Subscribe(OnGust);
            EventBus<AudioLogStarted>.Subscribe(OnLogStarted);
            EventBus<AudioLogFinished>.Subscribe(OnLogFinished);
            EventBus<CheckpointRestored>.Subscribe(OnRestored);
        }

        void OnDisable()
        {
            EventBus<InventoryChanged>.Unsubscribe(OnInventory);
            EventBus<StoveFlapChanged>.Unsubscribe(OnFlap);
            EventBus<FuelThrown>.Unsubscribe(OnThrown);
            EventBus<FireRekindled>.Unsubscribe(OnRekindle);
            EventBus<FireExtinguished>.Unsubscribe(OnExtinguish);
            EventBus<SparkMoved>.Unsubscribe(OnSparkMoved);
            EventBus<PlayerModeChanged>.Unsubscribe(OnMode);
            EventBus<VanBrokeDown>.Unsubscribe(OnBreakdown);
            EventBus<RobotStep>.Unsubscribe(OnStep);
            EventBus<WarmthCritical>.Unsubscribe(OnWarmthCritical);
            EventBus<PlayerFreezing>.Unsubscribe(OnFreezing);
            EventBus<WindGustStarted>.Unsubscribe(OnGust);
            EventBus<AudioLogStarted>.Unsubscribe(OnLogStarted);
            EventBus<AudioLogFinished>.Unsubscribe(OnLogFinished);
            EventBus<CheckpointRestored>.Unsubscribe(OnRestored);
        }

        /// <summary>
        /// Gate for the pickup, door and warmth sounds only: false for one unscaled second after
        /// Awake, while no GameManager exists, and on the main menu.
        /// </summary>
        bool Ready => Time.unscaledTime >= _readyAt && GameManager.Instance != null
                      && GameManager.Instance.State != GameState.MainMenu;

        /// <summary>
        /// Random pitch multiplier around 1; with a pitchJitter of 0.05 it falls between 0.95 and
        /// 1.05.
        /// </summary>
        float Jitter() => 1f + UnityEngine.Random.Range(-Cfg.pitchJitter, Cfg.pitchJitter);

        void Play(AudioClip clip, float vol, float pitch = 1f, AudioBus bus = AudioBus.SFX)
        {
            if (_am == null) return;
            _am.PlaySfx(clip, vol, pitch, bus);
        }

        void OnInventory(InventoryChanged e)
        {
            // Only gains play the pickup sound; spending fuel (Delta of zero or less) stays
            // silent.
            if (e.Delta > 0 && Ready) Play(_bank.Pickup, Cfg.interactGain, Jitter());
        }

        void OnFlap(StoveFlapChanged e)
        {
            Play(e.Open ? _bank.FlapOpen : _bank.FlapClose, Cfg.interactGain);
        }

        void OnThrown(FuelThrown e)
        {
            // Lower pitch with a bigger body of fuel: a small splinter tosses light, a stack of
            // timber clunks down.
            float bigness = Mathf.Clamp01(e.AddedSeconds / 120f);
            // Worked example: 60 added seconds gives a bigness of 0.5 and a pitch of about 0.985
            // before jitter; 120 seconds or more bottoms out at 0.85.
            Play(_bank.Throw, Cfg.interactGain, Mathf.Lerp(1.12f, 0.85f, bigness) * Jitter());
        }

        void OnRekindle(FireRekindled e) => Play(_bank.Rekindle, Cfg.interactGain);

        void OnExtinguish(FireExtinguished e)
        {
            // Clears the alarm so that a spark lit again later starts with a fresh alarm instead
            // of a half-spent countdown.
            _alarmTimer = 0f;
            Play(_bank.Extinguish, Cfg.interactGain);
        }

        void OnSparkMoved(SparkMoved e)
        {
            Play(_bank.Clink, Cfg.interactGain);
            // The rekindle clip is layered under the clink, quieter and pitched up, so a move
            // sounds different from a plain rekindle.
            Play(_bank.Rekindle, Cfg.interactGain * 0.7f, 1.1f);
        }

        void OnMode(PlayerModeChanged e)
        {
            if (!Ready) return;
            // Swapping in/out of the van is the one "door" the game really has.
            if (e.Previous == PlayerMode.InVan || e.Current == PlayerMode.InVan)
                Play(_bank.DoorSlam, Cfg.vanGain, Jitter());
        }

        void OnBreakdown(VanBrokeDown e)
        {
            // The same clang whatever gave out.
            Play(_bank.Clang, Cfg.vanGain);
        }

        void OnStep(RobotStep e)
        {
            // Deep snow and ice each have their own clip pool; any other surface uses the snow
            // pool.
            AudioClip[] pool = e.Surface == SurfaceType.DeepSnow ? _bank.StepDeep
                             : e.Surface == SurfaceType.Ice ? _bank.StepIce
                             : _bank.StepSnow;
            AudioClip clip = pool[UnityEngine.Random.Range(0, pool.Length)];
            // Mathf.Lerp clamps Strength to 0..1, so a step of strength 0.5 plays at 0.775 times
            // footstepGain and stronger values cap at full gain.
            float gain = Cfg.footstepGain * Mathf.Lerp(0.55f, 1f, e.Strength);
            Play(clip, gain, Jitter() * (e.Surface == SurfaceType.DeepSnow ? 0.9f : 1f));
        }

        void OnWarmthCritical(WarmthCritical e)
        {
            // A single wind-key tell when warmth leaves the critical range.
            if (!e.Entered && Ready) Play(_bank.WindKey, Cfg.interactGain);
        }

        void OnFreezing(PlayerFreezing e) => Play(_bank.WindDown, Cfg.interactGain);

        void OnGust(WindGustStarted e)
        {
            var gm = GameManager.Instance;
            // Gusts are heard only from inside the van.
            if (gm == null || gm.PlayerMode != PlayerMode.InVan) return;
            // Worked example: windFullAt 20 gives a divisor of 24, so a force of magnitude 12 maps
            // to 0.5 and plays at 0.7 times vanGain.
            float force = Mathf.Clamp01(e.Force.magnitude / Mathf.Max(1f, Cfg.windFullAt * 1.2f));
            Play(_bank.GustThump, Cfg.vanGain * Mathf.Lerp(0.4f, 1f, force), Jitter());
        }

        /// <summary>
        /// Ducks the music and ambience buses by their configured amounts while a log plays, and
        /// sets both back to 0 dB when off.
        /// </summary>
        void SetLogDuck(bool on)
        {
            if (_am == null) return;
            _am.SetDuck(AudioBus.Music, on ? Cfg.duckDb : 0f);
            _am.SetDuck(AudioBus.Ambience, on ? Cfg.duckAmbienceDb : 0f);
        }

        void OnLogStarted(AudioLogStarted e)
        {
            SetLogDuck(true);
            Play(_bank.TapeClick, Cfg.radioGain, 1f, AudioBus.Voice);
            Play(_bank.StaticBurst, Cfg.radioGain, 1f, AudioBus.Voice);
            // A log with no clip still gets the clicks and static, just with no voice.
            if (e.Log != null && e.Log.clip != null)
            {
                _voice.clip = e.Log.clip;
                _voice.volume = Cfg.voiceClipGain;
                _voice.Play();
                // Static drops to 40% under a spoken clip and plays at full level when there is no
                // voice.
                _staticLoop.volume = Cfg.radioStaticGain * 0.4f;
            }
            else
            {
                _staticLoop.volume = Cfg.radioStaticGain;
            }
            _staticLoop.Play();
        }

        /// <summary>
        /// Undoes OnLogStarted in reverse: removes the duck, stops both sources, then a softer
        /// burst and a lower-pitched click close the tape.
        /// </summary>
        void OnLogFinished(AudioLogFinished e)
        {
            SetLogDuck(false);
            _voice.Stop();
            _staticLoop.Stop();
            Play(_bank.StaticBurst, Cfg.radioGain * 0.8f, 1f, AudioBus.Voice);
            Play(_bank.TapeClick, Cfg.radioGain, 0.9f, AudioBus.Voice);
        }

        /// <summary>
        /// Silences and un-ducks any running log with no closing clicks, and resets the alarm so
        /// the restored state starts without a pending countdown.
        /// </summary>
        void OnRestored(CheckpointRestored e)
        {
            _alarmTimer = 0f;
            _voice.Stop();
            _staticLoop.Stop();
            SetLogDuck(false);
        }

        void Update()
        {
            var gm = GameManager.Instance;
            // Needs Balance here even though Cfg has a fallback, so the alarm only runs with real
            // settings loaded.
            if (gm == null || gm.Spark == null || gm.Balance == null) return;
            if (gm.State == GameState.Playing && gm.Spark.State == SparkState.Embers)
            {
                // Counts in unscaled time, so slow motion does not slow the alarm.
                _alarmTimer -= Time.unscaledDeltaTime;
                if (_alarmTimer <= 0f)
                {
                    var range = Cfg.embersAlarmInterval;
                    // The interval comes from embersAlarmInterval, reversed by the embers
                    // fraction: with a range of (0.5, 2), a fraction of 0 gives 2 seconds, 1 gives
                    // 0.5, and 0.25 gives 1.625.
                    _alarmTimer = Mathf.Lerp(range.y, range.x, gm.Spark.EmbersFraction);
                    Play(_bank.EmbersAlarm, Cfg.interactGain);
                }
            }
            else
            {
                // Any state other than playing in embers clears the timer, so the alarm stops and
                // will ring at once on the next entry.
                _alarmTimer = 0f;
            }
        }
    }
}
