using LastRide.Core;
using LastRide.Fire;
using UnityEngine;

namespace LastRide.Player
{
    /// <summary>
    /// Тепло робота 0..max. В кабине с горящей Искрой тепло восстанавливается; снаружи
    /// остывает (время остывания настраивается отдельно для улицы и для лампы без огня);
    /// с горящей лампой, стоя или медленно двигаясь, робот греется. На нуле нарастает
    /// замерзание, по его завершении робот погибает.
    /// </summary>
    public sealed class WarmthSystem
    {
        private readonly GameBalance _balance;
        private GameBalance.WarmthSettings _fallback;

        private bool _wasCritical;
        private bool _wasZero;

        /// <summary>
        /// Zero or a negative value means the value from Settings is used; the same rule holds for
        /// LampOutFreezeSeconds.
        /// </summary>
        public float OutsideFreezeSeconds { get; set; } = -1f;
        public float LampOutFreezeSeconds { get; set; } = -1f;
        public float ExposureMultiplier { get; set; } = 1f;

        public WarmthSystem(GameBalance balance)
        {
            _balance = balance;
            Reset();
        }

        private GameBalance.WarmthSettings Settings
        {
            get { return _balance != null ? _balance.warmth : (_fallback ?? (_fallback = new GameBalance.WarmthSettings())); }
        }

        public float Value { get; private set; }
        /// <summary>
        /// If max is 0 or less, Fraction stays 0.
        /// </summary>
        public float Fraction => Settings.max > 0f ? Mathf.Clamp01(Value / Settings.max) : 0f;

        /// <summary>Темп щелчка дыхания: от холодного значения к тёплому по доле тепла.</summary>
        public float TickRate => Mathf.Lerp(Settings.tickRateCold, Settings.tickRateWarm, Fraction);
        /// <summary>Питч щелчка: ниже, когда тепла мало.</summary>
        public float TickPitch => Mathf.Lerp(Settings.tickPitchCold, 1f, Fraction);
        /// <summary>
        /// Скрип: растёт, когда тепла мало.
        /// For example, with jamThreshold 20 and Value 5, Creak is 0.75. At or above the threshold
        /// it is 0.
        /// </summary>
        public float Creak { get { return Settings.jamThreshold > 0f ? Mathf.Clamp01(1f - Value / Settings.jamThreshold) : 0f; } }

        public bool IsCritical => Fraction < Settings.criticalFraction;

        public float FreezeProgress { get; private set; }
        public bool IsFrozenDead { get; private set; }

        /// <summary>Во время сцен: ни остывания, ни растаивания.</summary>
        public bool Invulnerable { get; set; }
        /// <summary>Текущая планарная скорость робота — для обогрева лампой на месте.</summary>
        public float MoveSpeed { get; set; }
        /// <summary>Темп последнего тика, ед./с (для отладки).</summary>
        public float LastRate { get; private set; }

        private float EffectiveOutsideSeconds
        {
            get { return OutsideFreezeSeconds > 0f ? OutsideFreezeSeconds : Settings.defaultFreezeSeconds; }
        }

        private float EffectiveLampOutSeconds
        {
            get { return LampOutFreezeSeconds > 0f ? LampOutFreezeSeconds : Settings.lampOutFreezeSeconds; }
        }

        /// <summary>
        /// Also sets ExposureMultiplier back to 1 and clears the frozen-dead state.
        /// </summary>
        public void Reset()
        {
            Value = Settings.max;
            FreezeProgress = 0f;
            IsFrozenDead = false;
            _wasCritical = false;
            _wasZero = false;
            ExposureMultiplier = 1f;
        }

        /// <summary>
        /// The edge flags are set to match the restored value, so a restore publishes no
        /// WarmthCritical or PlayerFreezing.
        /// </summary>
        public void Restore(float value)
        {
            Reset();
            Value = Mathf.Clamp(value, 0f, Settings.max);
            _wasCritical = IsCritical;
            _wasZero = Value <= 0f;
        }

        /// <summary>Сцены двигают тепло напрямую.</summary>
        public void SetValue(float value)
        {
            // Publishes critical and zero edges just as a tick would, but leaves freeze progress
            // alone.
            Value = Mathf.Clamp(value, 0f, Settings.max);
            PublishEdges();
        }

        /// <summary>Один тик: тепло ± и прогресс замерзания робота.</summary>
        public void Tick(float dt, PlayerMode mode, SparkFire spark)
        {
            if (dt <= 0f)
            {
                return;
            }
            var cfg = Settings;

            // Робот неуязвим: тепло не меняется, а замерзание снимается.
            if (Invulnerable)
            {
                // IsFrozenDead is not cleared here; only Reset or Restore clears it.
                LastRate = 0f;
                FreezeProgress = Mathf.MoveTowards(FreezeProgress, 0f, dt / Mathf.Max(0.1f, cfg.freezeToStopSeconds));
                return;
            }

            // Чистый темп греющего/остужающего источника, ед./с.
            float rate = 0f;
            if (mode == PlayerMode.InVan)
            {
                // In the cab only a burning stove-source Spark warms. Otherwise the rate is 0, so
                // there is no cooling either.
                if (spark != null && spark.State == SparkState.Burning && spark.Source == FireSourceKind.Stove)
                {
                    rate = cfg.max / Mathf.Max(0.1f, cfg.vanRecoverSeconds);
                }
            }
            else
            {
                bool sparkLit = spark != null && spark.State == SparkState.Burning && spark.Source == FireSourceKind.Lamp;
                // On foot with the lamp unlit, the lamp-out time is used. Plain on foot, or a lit
                // lamp while moving, uses the outside time.
                float outsideSeconds = mode == PlayerMode.OnFootWithLamp && !sparkLit
                    ? EffectiveLampOutSeconds
                    : EffectiveOutsideSeconds;
                // For example, max 100 and 50 s give -2/s, and ExposureMultiplier 1.5 makes it
                // -3/s. A negative multiplier counts as 0.
                rate = -cfg.max / Mathf.Max(0.1f, outsideSeconds) * Mathf.Max(0f, ExposureMultiplier);

                // С горящей лампой на улице и при скорости не выше порога робот греется, а не мёрзнет.
                if (mode == PlayerMode.OnFootWithLamp && sparkLit && MoveSpeed <= cfg.lampStandSpeed && cfg.lampWarmSeconds > 0f)
                {
                    // A lampWarmSeconds of 0 or less turns off warming in place.
                    rate = cfg.max / cfg.lampWarmSeconds;
                }
            }
            LastRate = rate;

            Value = Mathf.Clamp(Value + rate * dt, 0f, cfg.max);
            PublishEdges();

            // Замерзание нарастает на нуле тепла и спадает, когда тепло есть.
            if (!IsFrozenDead)
            {
                // Freezing rises and falls at the same speed. For example, with
                // freezeToStopSeconds 10, death comes after 10 s at zero warmth.
                float step = dt / Mathf.Max(0.1f, cfg.freezeToStopSeconds);
                FreezeProgress = Mathf.Clamp01(FreezeProgress + (Value <= 0f ? step : -step));
                if (FreezeProgress >= 1f)
                {
                    IsFrozenDead = true;
                    EventBus<PlayerDied>.Publish(new PlayerDied { Cause = DeathCause.Frozen });
                }
            }
        }

        /// <summary>
        /// WarmthCritical fires on entering and on leaving. PlayerFreezing fires only when warmth
        /// first reaches zero.
        /// </summary>
        private void PublishEdges()
        {
            bool critNow = IsCritical;
            if (critNow != _wasCritical)
            {
                _wasCritical = critNow;
                EventBus<WarmthCritical>.Publish(new WarmthCritical { Entered = critNow });
            }

            bool zeroNow = Value <= 0f;
            if (zeroNow && !_wasZero)
            {
                EventBus<PlayerFreezing>.Publish(default);
            }
            _wasZero = zeroNow;
        }

        public override string ToString()
        {
            string dir = LastRate > 0f ? "греется" : LastRate < 0f ? "остывает" : "ровно";
            string frz = IsFrozenDead ? ", ЗАМЁРЗ" : FreezeProgress > 0f ? $", застывает {FreezeProgress:P0}" : "";
            return $"{Value:0.0}/{Settings.max:0} ({dir} {Mathf.Abs(LastRate):0.00}/с){(Invulnerable ? ", бессмертие" : "")}{frz}";
        }
    }
}
