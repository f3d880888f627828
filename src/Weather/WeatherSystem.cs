/*
 * Holds the live weather as a preset blended from the current act's presets. SetAct resets phase
 * and progress. It then either copies the new target into Current or starts a timed crossfade from
 * the previous Current. Each Tick advances the storm/calm timer and phase mix, recomputes the
 * target, and eases Current toward it. It also runs the gust state machine and passes freeze
 * values to a WarmthSystem. Act, phase and gust changes are published on the EventBus, and every
 * random roll uses one System.Random that Reseed replaces.
 */
using LastRide.Core;
using LastRide.Player;
using LastRide.Vehicle;
using UnityEngine;

namespace LastRide.Weather
{
    /// <summary>
    /// Погода акта. Акт задаёт пресеты: при цикле бурь затишье и шторм сменяют друг друга
    /// с плавным смешиванием, иначе погода идёт от пресета calm (или к пресету summit по прогрессу).
    /// Порывы ветра стартуют через случайные интервалы. Параметры мороза отдаются в WarmthSystem.
    /// </summary>
    public sealed class WeatherSystem
    {
        readonly GameConfig _config;
        readonly GameBalance _balance;
        /// <summary>
        /// Created lazily only when no balance was passed in.
        /// </summary>
        GameBalance.WeatherSettings _fallbackWeather;
        GameBalance.GustSettings _fallbackGusts;

        ActSettings _act;
        /// <summary>
        /// 0 is calm and 1 is storm; it moves gradually after each phase flip.
        /// </summary>
        float _phaseMix;
        float _gustElapsed;
        float _gustDuration;
        /// <summary>
        /// Countdown to the next gust; it is 0 when the act has no gusts.
        /// </summary>
        float _nextGustIn;

        System.Random _rng = new();
        /// <summary>
        /// Snapshot of Current at the last act change, used as the fixed start of the crossfade.
        /// </summary>
        readonly WeatherPreset _from = new();
        readonly WeatherPreset _target = new();
        /// <summary>
        /// Crossfade progress from _from to _target; 1 means no transition is running.
        /// </summary>
        float _transT = 1f;

        public ActId Act { get; private set; } = ActId.Act1;
        public WeatherPreset Current { get; } = new();
        public Vector3 GustDirection { get; private set; } = Vector3.forward;

        GameBalance.WeatherSettings Cfg => _balance != null ? _balance.weather : _fallbackWeather ??= new GameBalance.WeatherSettings();
        GameBalance.GustSettings GustCfg => _balance != null ? _balance.gusts : _fallbackGusts ??= new GameBalance.GustSettings();

        public WeatherPhase Phase { get; private set; }
        public float PhaseTimeLeft { get; private set; }
        public float Progress01 { get; private set; }
        public float StormMix => _phaseMix;
        public bool GustActive { get; private set; }
        public float GustStrength01 { get; private set; }
        public Vector3 WindDirection => Dir(Current.windDirectionDeg);
        /// <summary>
        /// Wind relative to referenceWind, clamped: wind 12 with reference 8 gives 1.5, and wind 2
        /// gives 0.25, raised to 0.4.
        /// </summary>
        public float GustPower => Mathf.Clamp(Current.windStrength / Mathf.Max(1f, GustCfg.referenceWind), 0.4f, 1.5f);
        public float NextGustIn => _nextGustIn;
        public bool WindIndicatorVisible => _act != null && _act.stormCycle;
        /// <summary>
        /// A gust alone can raise the indicator to at most 0.7.
        /// </summary>
        public float WindIndicator01 => Mathf.Clamp01(Mathf.Max(_phaseMix, GustStrength01 * 0.7f));
        public ActSettings ActSettings => _act;

        public WeatherSystem(GameConfig config, GameBalance balance)
        {
            _config = config;
            _balance = balance;
            // Applies Act1 instantly so Current holds real values from the start.
            SetAct(ActId.Act1, instant: true);
        }

        /// <summary>Сид генератора случайных чисел погоды.</summary>
        public void Reseed(int seed) => _rng = new System.Random(seed);

        public void SetAct(ActId id, bool instant = false)
        {
            var act = _config != null ? _config.GetAct(id) : null;
            ActId previousAct = Act;
            WeatherPhase previousPhase = Phase;
            // Only true when an act was already set and the id differs, so the first call or
            // re-selecting the same act publishes no ActChanged.
            bool changing = _act != null && previousAct != id;
            // Ending a running gust publishes WindGustEnded; the next interval it rolls is
            // replaced further down.
            if (GustActive)
                EndGust();

            // The present Current becomes the crossfade start.
            Copy(Current, _from);
            _act = act;
            Act = id;
            Progress01 = 0f;
            if (_act != null && _act.stormCycle)
            {
                Phase = Cfg.stormCycleStartsWithStorm ? WeatherPhase.Storm : WeatherPhase.Calm;
                _phaseMix = Phase == WeatherPhase.Storm ? 1f : 0f;
                PhaseTimeLeft = PhaseDuration(Phase);
            }
            else
            {
                Phase = WeatherPhase.None;
                _phaseMix = 0f;
                PhaseTimeLeft = 0f;
            }

            // Rolls the first gust interval for the new act.
            _nextGustIn = _act != null && _act.gusts ? Range(GustCfg.interval) : 0f;
            ComputeTarget();

            // A missing act or an instant change copies the target at once; otherwise Tick fades
            // over transitionSeconds.
            if (instant || _act == null)
            {
                _transT = 1f;
                Copy(_target, Current);
            }
            else
            {
                _transT = 0f;
            }

            if (changing)
                EventBus<ActChanged>.Publish(new ActChanged { Previous = previousAct, Current = id });
            if (Phase != previousPhase)
                EventBus<WeatherPhaseChanged>.Publish(new WeatherPhaseChanged { Previous = previousPhase, Current = Phase });
        }

        /// <summary>Прогресс пути 0..1: по нему погода смешивается к пресету вершины.</summary>
        public void SetProgress01(float p) => Progress01 = Mathf.Clamp01(p);

        /// <summary>warmth (может быть null) получает параметры мороза.</summary>
        public void Tick(float dt, WarmthSystem warmth)
        {
            if (dt <= 0f || _act == null)
                return;

            if (_act.stormCycle)
            {
                PhaseTimeLeft -= dt;
                // On flip, the new phase gets a fresh random duration and any time overshoot is
                // dropped.
                if (PhaseTimeLeft <= 0f)
                {
                    WeatherPhase previous = Phase;
                    Phase = Phase == WeatherPhase.Storm ? WeatherPhase.Calm : WeatherPhase.Storm;
                    PhaseTimeLeft = PhaseDuration(Phase);
                    EventBus<WeatherPhaseChanged>.Publish(new WeatherPhaseChanged { Previous = previous, Current = Phase });
                }
                // With phaseBlendSeconds 20 the mix travels 0 to 1 in 20 seconds; blend times
                // below 0.1 s are treated as 0.1.
                _phaseMix = Mathf.MoveTowards(_phaseMix, Phase == WeatherPhase.Storm ? 1f : 0f, dt / Mathf.Max(0.1f, Cfg.phaseBlendSeconds));
            }

            if (_transT < 1f)
                _transT = Mathf.Min(1f, _transT + dt / Mathf.Max(0.01f, _act.transitionSeconds));
            // Recomputed every tick because the phase mix and progress change the target.
            ComputeTarget();

            // Smoothstep: t = 0.25 gives 0.15625 and t = 0.5 gives 0.5, easing both ends of the
            // crossfade.
            float k = _transT * _transT * (3f - 2f * _transT);

            // Blending from the fixed _from means Current equals the target once _transT reaches
            // 1.
            Lerp(_from, _target, k, Current);
            TickGusts(dt);

            if (warmth != null)
            {
                warmth.OutsideFreezeSeconds = Current.freezeSeconds;
                warmth.LampOutFreezeSeconds = _act.freezeSecondsLampOut;
                // The multiplier applies only while a gust is active.
                warmth.ExposureMultiplier = GustActive ? GustCfg.warmthLossMultiplier : 1f;
            }
        }

        void TickGusts(float dt)
        {
            // Acts without gusts end any gust still running.
            if (_act == null || !_act.gusts)
            {
                if (GustActive) EndGust();
                return;
            }
            var g = GustCfg;
            if (GustActive)
            {
                _gustElapsed += dt;
                float a = Mathf.Max(0.05f, g.attackSeconds), r = Mathf.Max(0.05f, g.releaseSeconds);
                // The envelope is the lower of the attack ramp and release ramp. With attack 1,
                // release 2 and duration 6: 0.5 at 0.5 s, 1 at 3 s, 0.5 at 5 s.
                float v = Mathf.Min(_gustElapsed / a, (_gustDuration - _gustElapsed) / r);
                GustStrength01 = Smooth(Mathf.Clamp01(v));
                if (_gustElapsed >= _gustDuration)
                    EndGust();
                return;
            }
            // The countdown runs only between gusts, so intervals are measured from the end of the
            // previous gust.
            _nextGustIn -= dt;
            if (_nextGustIn <= 0f)
                StartGust();
        }

        void StartGust()
        {
            var g = GustCfg;
            GustActive = true;
            _gustElapsed = 0f;
            _gustDuration = Range(g.duration);
            // Uniform offset within ±directionJitterDeg of the current wind direction.
            float jitter = ((float)_rng.NextDouble() * 2f - 1f) * g.directionJitterDeg;
            GustDirection = Dir(Current.windDirectionDeg + jitter);
            GustStrength01 = 0f;
            // The published force equals the gust direction times wind strength times GustPower.
            EventBus<WindGustStarted>.Publish(new WindGustStarted { Force = GustDirection * (Current.windStrength * GustPower), Duration = _gustDuration });
        }

        void EndGust()
        {
            GustActive = false;
            GustStrength01 = 0f;
            _nextGustIn = _act != null && _act.gusts ? Range(GustCfg.interval) : 0f;
            EventBus<WindGustEnded>.Publish(new WindGustEnded());
        }

        void ComputeTarget()
        {
            if (_act == null)
                return;
            if (_act.stormCycle)
                Lerp(_act.calm, _act.storm, _phaseMix, _target);
            else if (_act.blendToSummit)
                Lerp(_act.calm, _act.summit, Progress01, _target); // к погоде вершины по прогрессу
            else
                Copy(_act.calm, _target);
        }

        float PhaseDuration(WeatherPhase p) => Range(p == WeatherPhase.Storm ? _act.stormSeconds : _act.calmSeconds);

        /// <summary>
        /// Uniform value between x and y; if y is below x the result is always x.
        /// </summary>
        float Range(Vector2 r) => r.x + (float)_rng.NextDouble() * Mathf.Max(0f, r.y - r.x);

        static float Smooth(float t) => t * t * (3f - 2f * t);

        /// <summary>
        /// Heading in degrees clockwise from +z on the ground plane: 0 gives forward, 90 gives +x.
        /// </summary>
        static Vector3 Dir(float deg)
        {
            float r = deg * Mathf.Deg2Rad;
            return new Vector3(Mathf.Sin(r), 0f, Mathf.Cos(r));
        }

        /// <summary>Копирует пресет s в d.</summary>
        static void Copy(WeatherPreset s, WeatherPreset d) => Lerp(s, s, 0f, d);

        static void Lerp(WeatherPreset a, WeatherPreset b, float t, WeatherPreset d)
        {
            d.snowDensity = Mathf.Lerp(a.snowDensity, b.snowDensity, t);
            d.snowSpeed = Mathf.Lerp(a.snowSpeed, b.snowSpeed, t);
            d.windStrength = Mathf.Lerp(a.windStrength, b.windStrength, t);
            // LerpAngle takes the short arc, so 350 to 10 passes through 0.
            d.windDirectionDeg = Mathf.LerpAngle(a.windDirectionDeg, b.windDirectionDeg, t);
            d.fogDensity = Mathf.Lerp(a.fogDensity, b.fogDensity, t);
            d.fogColor = Color.Lerp(a.fogColor, b.fogColor, t);
            d.frost = Mathf.Lerp(a.frost, b.frost, t);
            d.freezeSeconds = Mathf.Lerp(a.freezeSeconds, b.freezeSeconds, t);
        }

        public override string ToString()
        {
            // Phase text appears only for storm-cycle acts; gust text appears only for acts with
            // gusts.
            string phase = Phase == WeatherPhase.None ? "" : $", {(Phase == WeatherPhase.Storm ? "ШТОРМ" : "затишье")} ещё {PhaseTimeLeft:0} с (микс {_phaseMix:0.00})";
            string gust = GustActive ? $", ПОРЫВ {GustStrength01:0.00}" : _act != null && _act.gusts ? $", порыв через {_nextGustIn:0} с" : "";
            return $"{Act}{phase}: ветер {Current.windStrength:0.0} м/с, снег {Current.snowDensity:0.00}, туман {Current.fogDensity:0.000}, мороз {Current.freezeSeconds:0} с{gust}";
        }
    }
}
