/*
 * Owns the five procedural ambience layers and feeds them fresh values every frame from game,
 * weather, spark, warmth and van state. Start creates the layers through AudioManager, and Update
 * does nothing until they exist. It then eases a master fade and an in-van blend, finds the van,
 * and calls the five per-layer updates, each of which sets that layer's parameters and a gain
 * scaled by the master fade. Two events drive the finale: delivery starts the beacon swell and a
 * checkpoint restore clears it.
 */
using System;
using LastRide.Core;
using LastRide.Fire;
using LastRide.Player;
using LastRide.Vehicle;
using UnityEngine;

namespace LastRide.Audio
{
    /// <summary>
    /// The procedural bed. Creates the wind / fire / engine / mechanism / beacon layers on start,
    /// then each frame derives their parameters from the game state — wind from
    /// <c>windStrength</c> + gust strength, mechanism from the live <c>WarmthSystem</c>, fire from
    /// the spark + the stove-vs-robot distance, engine from the van — and pushes them in as plain
    /// values, scaled by a master fade that follows the game state.
    /// </summary>
    public sealed class SoundscapeDirector : MonoBehaviour
    {
        public WindLayer Wind { get; private set; }
        public FireLayer Fire { get; private set; }
        public MechanismLayer Mechanism { get; private set; }
        public EngineLayer Engine { get; private set; }
        public BeaconLayer Beacon { get; private set; }

        /// <summary>0 → 1 after the spark is delivered: the beacon swells to full.</summary>
        public float Finale { get; private set; }
        /// <summary>
        /// Set by delivery; while true, UpdateBeacon raises Finale toward 1 each frame.
        /// </summary>
        bool _finaleOn;

        void OnEnable()
        {
            EventBus<SparkDelivered>.Subscribe(OnDelivered);
            EventBus<CheckpointRestored>.Subscribe(OnRestored);
        }

        void OnDisable()
        {
            EventBus<SparkDelivered>.Unsubscribe(OnDelivered);
            EventBus<CheckpointRestored>.Unsubscribe(OnRestored);
        }

        void OnDelivered(SparkDelivered e) => _finaleOn = true;

        void OnRestored(CheckpointRestored e)
        {
            // A restore puts the finale back to not having happened.
            _finaleOn = false;
            Finale = 0f;
        }

        void Start()
        {
            var am = AudioManager.Instance;
            // With no AudioManager the component disables itself, so Update never runs without
            // layers.
            if (am == null) { enabled = false; return; }
            Wind = am.CreateLayer<WindLayer>("Layer_Wind", AudioBus.Ambience);
            Fire = am.CreateLayer<FireLayer>("Layer_Fire", AudioBus.Ambience);
            Engine = am.CreateLayer<EngineLayer>("Layer_Engine", AudioBus.Ambience);
            // The mechanism goes to the SFX bus, unlike the other four layers, which go to
            // Ambience.
            Mechanism = am.CreateLayer<MechanismLayer>("Layer_Mechanism", AudioBus.SFX);
            Beacon = am.CreateLayer<BeaconLayer>("Layer_Beacon", AudioBus.Ambience);
        }

        void Update()
        {
            var gm = GameManager.Instance;
            // The Wind check stands in for all five layers because Start creates them together.
            if (gm == null || gm.Balance == null || Wind == null) return;
            var c = gm.Balance.audio;

            // The whole bed's fade, by game state.
            float stageTarget;
            switch (gm.State)
            {
                case GameState.Playing:
                case GameState.Dying:
                case GameState.Restoring:
                case GameState.Ending:
                    stageTarget = 1f; break;
                case GameState.Paused:
                    stageTarget = 0.25f; break;
                case GameState.MainMenu:
                    stageTarget = c.menuAmbienceLevel; break;
                default:
                    stageTarget = 0f; break;
            }
            // At 2.5 per second, dropping from 1 to the paused level of 0.25 takes 0.3 seconds;
            // Credits and any other unlisted state fade to silence.
            _master = Mathf.MoveTowards(_master, stageTarget, Time.unscaledDeltaTime * 2.5f);

            bool inVanMode = gm.PlayerMode == PlayerMode.InVan;
            // A smoothed 0..1 blend over about a third of a second, used by the wind and mechanism
            // layers; the engine uses the raw bool instead.
            _inVan = Mathf.MoveTowards(_inVan, inVanMode ? 1f : 0f, Time.unscaledDeltaTime * 3f);

            // Searches at most once a second while no van is found, and stops once one is cached;
            // the search runs before the fire and engine updates that read the van.
            if (_van == null && Time.unscaledTime >= _nextVanSearch)
            {
                _van = FindAnyObjectByType<VanController>();
                _nextVanSearch = Time.unscaledTime + 1f;
            }

            UpdateWind(gm, c);
            UpdateFire(gm, c);
            UpdateMechanism(gm, c);
            UpdateEngine(gm, c, inVanMode);
            UpdateBeacon(gm, c, Time.unscaledDeltaTime);
        }

        float _master = 1f;

        void UpdateBeacon(GameManager gm, GameBalance.AudioSettingsData c, float dt)
        {
            // Reset on the main menu.
            if (gm.State == GameState.MainMenu)
            {
                // Runs every frame on the menu, so no finale carries over into a new game.
                _finaleOn = false;
                Finale = 0f;
            }

            // Rise of the summit's own presence once the spark is delivered.
            if (_finaleOn)
                Finale = Mathf.MoveTowards(Finale, 1f, dt / Mathf.Max(1f, c.beaconFinaleRise));

            // Weather progress drives the base: silent below the start progress, ramping to
            // summitLevel at the end of Act 3. Outside Act 3 it stays at 0.
            float target = 0f;
            if (gm.Weather != null && gm.Weather.Act == ActId.Act3)
            {
                // Worked example: start progress 0.6 and weather progress 0.8 give t = 0.5, which
                // smoothsteps to 0.5, so the target is half of beaconSummitLevel.
                float t = Mathf.Clamp01(
                    (Mathf.Clamp01(gm.Weather.Progress01) - c.beaconStartProgress)
                    / Mathf.Max(0.01f, 1f - c.beaconStartProgress));
                target = c.beaconSummitLevel * t * t * (3f - 2f * t);   // smoothstep
            }
            target = Mathf.Lerp(target, 1f, Finale);                    // after delivery, pour out fully
            // The second value is half the target before delivery and follows Finale after it.
            float through = Mathf.Clamp01(Mathf.Max(target * 0.5f, Finale));
            Beacon.Set(target, through);
            Beacon.Gain = c.beaconGain * _master;
        }

        void UpdateWind(GameManager gm, GameBalance.AudioSettingsData c)
        {
            var w = gm.Weather;
            // Wind strength is normalised by windFullAt (at least 1) and may overshoot to 1.3 for
            // storms stronger than the full point.
            float wind01 = w != null
                ? Mathf.Clamp(w.Current.windStrength / Mathf.Max(1f, c.windFullAt), 0f, 1.3f)
                : 0f;
            float gust01 = w != null ? w.GustStrength01 : 0f;
            Wind.Set(wind01, gust01, _inVan, c.windFloor, c.windInVanGain, c.windInVanCutoff);
            Wind.Gain = c.windGain * _master;
        }

        void UpdateFire(GameManager gm, GameBalance.AudioSettingsData c)
        {
            var spark = gm.Spark;
            float state = 0f;
            float embers = 0f;
            float proximity = 0f;
            // An unlit spark leaves state, embers and proximity at zero, so the fire layer goes
            // quiet while its gain is still set.
            if (spark != null && spark.IsLit)
            {
                if (spark.State == SparkState.Embers)
                {
                    // A low smoulder.
                    state = 0.08f;
                    embers = spark.EmbersFraction;
                }
                else
                {
                    // Square root makes a low fuel fraction still sound substantial: a fraction of
                    // 0.25 gives 0.6.
                    state = 0.2f + 0.8f * Mathf.Sqrt(spark.Fraction);
                }
                if (spark.Source == FireSourceKind.Lamp)
                {
                    // Lamp fire is carried by hand, so its level is a fixed setting rather than a
                    // distance.
                    proximity = c.lampHandGain;
                }
                else if (gm.PlayerMode == PlayerMode.InVan)
                {
                    proximity = 1f;
                }
                else
                {
                    var robot = RobotController.Active;
                    if (_van != null && robot != null)
                    {
                        float d = Vector3.Distance(_van.transform.position, robot.transform.position);
                        // Worked example: stoveHearRange 20 and the robot 10 units from the van
                        // give t = 0.5 and proximity 0.25; the 0.04 floor keeps a faint stove at
                        // any range.
                        float t = Mathf.Clamp01(1f - d / Mathf.Max(1f, c.stoveHearRange));
                        proximity = Mathf.Max(0.04f, t * t);
                    }
                    else proximity = 0.3f;
                }
            }
            Fire.Set(state, embers, proximity, c.crackleRateMax);
            Fire.Gain = c.fireGain * _master;
        }

        void UpdateMechanism(GameManager gm, GameBalance.AudioSettingsData c)
        {
            var warmth = gm.Warmth;
            // Only MainMenu and Credits are outside this list, so the mechanism is silent exactly
            // there.
            bool hidden = gm.State != GameState.Playing && gm.State != GameState.Paused
                          && gm.State != GameState.Dying && gm.State != GameState.Restoring
                          && gm.State != GameState.Ending;
            if (warmth == null || hidden)
            {
                Mechanism.Gain = 0f;
                return;
            }
            var robot = RobotController.Active;
            bool jammed = robot != null && robot.IsJammed;
            // Inverted so 1 means unfrozen and 0 means fully frozen.
            float freeze = 1f - Mathf.Clamp01(warmth.FreezeProgress);
            Mechanism.Set(warmth.TickRate, warmth.TickPitch, warmth.Creak, jammed, freeze, c.creakGain);
            // In the van the mechanism level blends toward mechanismInVanGain with the smoothed
            // in-van value.
            Mechanism.Gain = c.mechanismGain * _master * Mathf.Lerp(1f, c.mechanismInVanGain, _inVan);
        }

        void UpdateEngine(GameManager gm, GameBalance.AudioSettingsData c, bool inVanMode)
        {
            if (_van == null) { Engine.Gain = 0f; return; }
            // The engine is audible only in van mode, when the van can drive, and outside the main
            // menu.
            bool audible = inVanMode && _van.CanDrive && gm.State != GameState.MainMenu;
            // Speed is normalised by the balance maximum, at least 1, so a zero maximum cannot
            // divide by zero.
            float maxSpeed = Mathf.Max(1f, gm.Balance.van.maxSpeed);
            Engine.Set(
                audible,
                Mathf.Clamp01(_van.Speed / maxSpeed),
                Mathf.Clamp01(Mathf.Abs(_van.Throttle)),
                _van.IceFraction, _van.DeepSnowFraction,
                c.engineIdleHz, c.engineMaxHz, c.engineRevUp, c.engineRevDown, c.wheelNoiseGain);
            Engine.Gain = c.engineGain * _master;
        }

        VanController _van;
        float _nextVanSearch;
        float _inVan;
    }
}
