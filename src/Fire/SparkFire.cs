using LastRide.Core;
using UnityEngine;

namespace LastRide.Fire
{
    /// <summary>
    /// The one fire: burn reserve, embers and extinction, held in the stove or the
    /// lamp. Pure C#: the owner advances it through <see cref="Tick"/>.
    /// </summary>
    public sealed class SparkFire
    {
        readonly GameBalance _balance;
        GameBalance.FireSettings _fallback;

        public SparkState State { get; private set; }
        public FireSourceKind Source { get; private set; }

        /// <summary>Seconds of active burn left.</summary>
        public float Reserve { get; private set; }

        /// <summary>Seconds of embers left once the reserve is gone.</summary>
        public float EmbersLeft { get; private set; }

        /// <summary>While set, the fire does not decay.</summary>
        public bool Invulnerable { get; set; }

        public SparkFire(GameBalance balance) => _balance = balance;

        /// <summary>
        /// Without a balance asset, default settings are created once and reused.
        /// </summary>
        GameBalance.FireSettings Settings =>
            _balance != null ? _balance.fire : (_fallback ?? (_fallback = new GameBalance.FireSettings()));

        /// <summary>Burning or embers — either way light and warmth exist.</summary>
        public bool IsLit => State == SparkState.Burning || State == SparkState.Embers;

        /// <summary>
        /// Depends on Source, so Source must be set before any clamp against it.
        /// </summary>
        public float MaxReserve => Source == FireSourceKind.Stove ? Settings.stoveMaxBurnSeconds : Settings.lampMaxBurnSeconds;
        public float Fraction => MaxReserve > 0f ? Mathf.Clamp01(Reserve / MaxReserve) : 0f;
        public float EmbersFraction => Settings.embersSeconds > 0f ? Mathf.Clamp01(EmbersLeft / Settings.embersSeconds) : 0f;

        /// <summary>
        /// Places the spark into a source with the reserve clamped to its cap; an
        /// empty reserve starts as embers for a full <c>embersSeconds</c>.
        /// </summary>
        public void PlaceSpark(FireSourceKind source, float reserveSeconds)
        {
            Source = source;
            Reserve = Mathf.Clamp(reserveSeconds, 0f, MaxReserve);
            if (Reserve > 0f)
            {
                State = SparkState.Burning;
                EmbersLeft = 0f;
            }
            else
            {
                // An empty reserve starts smouldering, so fuel can still rekindle it.
                State = SparkState.Embers;
                EmbersLeft = Settings.embersSeconds;
            }
        }

        /// <summary>
        /// Save-restore path: identical to <see cref="PlaceSpark"/> except that with
        /// the guard on the reserve is raised to at least <c>restoreMinBurnSeconds</c>,
        /// so a save taken in the last seconds of a burn can never load as instantly dead.
        /// </summary>
        public void Restore(FireSourceKind source, float reserveSeconds, bool applyDeadlockGuard = true)
        {
            // The guard can only raise the reserve, and PlaceSpark still caps it. With a 5 s
            // guard, a saved 1.2 s loads as 5 s.
            float r = applyDeadlockGuard ? Mathf.Max(reserveSeconds, Settings.restoreMinBurnSeconds) : reserveSeconds;
            PlaceSpark(source, r);
        }

        /// <summary>Throw one unit of fuel into the current burn.</summary>
        public bool ThrowFuel(FuelType fuel)
        {
            GameManager run = GameManager.Instance;
            // An unlit or extinguished fire refuses fuel. The count is checked first so TryTake
            // succeeds. The unit is consumed even when the reserve is full and nothing is added.
            if (fuel == null || run == null || !IsLit || run.Inventory.Count(fuel) <= 0) return false;
            run.Inventory.TryTake(fuel, 1);
            float added = AddBurnSeconds(fuel.burnSeconds);
            EventBus<FuelThrown>.Publish(new FuelThrown { Fuel = fuel, Source = Source, AddedSeconds = added });
            return true;
        }

        /// <summary>
        /// Adds burn time up to the active source cap; from embers it rekindles into
        /// a burn. Returns seconds actually added (0 on an unlit spark).
        /// </summary>
        public float AddBurnSeconds(float seconds)
        {
            // Extinguished counts as unlit here; only PlaceSpark or Restore can start it again.
            if (!IsLit || seconds <= 0f) return 0f;
            float before = Reserve;
            // With a 60 s cap, a 50 s reserve and 20 s thrown, the reserve becomes 60 and 10 is
            // returned.
            Reserve = Mathf.Min(Reserve + seconds, MaxReserve);
            if (State == SparkState.Embers)
            {
                State = SparkState.Burning;
                EmbersLeft = 0f;
                EventBus<FireRekindled>.Publish(new FireRekindled { Source = Source });
            }
            return Reserve - before;
        }

        /// <summary>
        /// Carry the lit spark from the stove into the lamp; the reserve is clamped
        /// to the lamp's cap.
        /// </summary>
        public bool MoveToLamp()
        {
            if (!IsLit || Source == FireSourceKind.Lamp) return false;
            FireSourceKind from = Source;
            Source = FireSourceKind.Lamp;
            // Any reserve above the lamp cap is lost.
            Reserve = Mathf.Min(Reserve, MaxReserve);
            EventBus<SparkMoved>.Publish(new SparkMoved { From = from, To = FireSourceKind.Lamp });
            return true;
        }

        public void Reset()
        {
            State = SparkState.Unlit;
            Source = FireSourceKind.Stove;
            Reserve = 0f;
            EmbersLeft = 0f;
        }

        public void Tick(float dt)
        {
            // Invulnerable freezes both burn and embers. Unlit and extinguished fires have nothing
            // to tick.
            if (dt <= 0f || Invulnerable) return;
            switch (State)
            {
                case SparkState.Burning:
                    Reserve -= dt;
                    if (Reserve <= 0f)
                    {
                        // Overshoot is discarded, so embers always start from the full
                        // embersSeconds.
                        Reserve = 0f;
                        State = SparkState.Embers;
                        // With embersSeconds 0, the fire goes out on the next Tick.
                        EmbersLeft = Settings.embersSeconds;
                        EventBus<FireEmbersStarted>.Publish(new FireEmbersStarted { Source = Source });
                    }
                    break;
                case SparkState.Embers:
                    EmbersLeft -= dt;
                    if (EmbersLeft <= 0f)
                    {
                        EmbersLeft = 0f;
                        State = SparkState.Extinguished;
                        EventBus<FireExtinguished>.Publish(new FireExtinguished { Source = Source });
                    }
                    break;
            }
        }

        public override string ToString() =>
            State switch
            {
                SparkState.Unlit => "Искры нет",
                SparkState.Burning => $"{Source}: горит, запас {Reserve:0.0}/{MaxReserve:0} с",
                SparkState.Embers => $"{Source}: ТЛЕЕТ, осталось {EmbersLeft:0.0} с",
                _ => "ПОГАСЛА",
            };
    }
}
