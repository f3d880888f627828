/*
 * Defines fuel kinds as assets and counts the player's fuel by each kind's id string. Every count
 * change publishes InventoryChanged with the new count and the delta. Save and load go through
 * FuelStack arrays, which are resolved back to assets by id through GameConfig. Ids that
 * GameConfig cannot resolve are dropped on restore and raise no event on clear.
 */
using System.Collections.Generic;
using LastRide.Core;
using UnityEngine;

namespace LastRide.Fire
{
    /// <summary>A kind of fuel: id, names, burn time, hotkey and tint.</summary>
    [CreateAssetMenu(menuName = "The Last Ride/Fuel Type", fileName = "Fuel")]
    public sealed class FuelType : ScriptableObject
    {
        /// <summary>
        /// Used as the inventory key, so two assets with the same id share one count.
        /// </summary>
        [Tooltip("Стабильный id для сохранений.")]
        public string id = "kindling";
        [Tooltip("Название для HUD и панели печки.")]
        public string displayName = "Щепки";
        [Tooltip("Для подсказки «[E] Подобрать …».")]
        public string promptName = "щепки";
        [Tooltip("Время горения, с.")]
        [Min(0f)] public float burnSeconds = 20f;
        [Tooltip("Клавиша на панели печки / в лампе (1, 2, 3).")]
        [Range(1, 9)] public int hotkey = 1;
        [Tooltip("Цвет иконки / тёплого контура предмета.")]
        public Color tint = new Color(1f, 0.7f, 0.35f);
    }

    /// <summary>
    /// Fuel counts by fuel id. Every change goes through InventoryChanged.
    /// </summary>
    public sealed class Inventory
    {
        /// <summary>
        /// Keyed by id rather than by asset reference, so a loaded asset with a matching id finds
        /// the same count.
        /// </summary>
        readonly Dictionary<string, int> _counts = new Dictionary<string, int>();

        /// <summary>
        /// Null fuel or an id that has never been added returns 0.
        /// </summary>
        public int Count(FuelType fuel) =>
            fuel != null && _counts.TryGetValue(fuel.id, out int c) ? c : 0;

        public int Total
        {
            get { int s = 0; foreach (int c in _counts.Values) s += c; return s; }
        }

        public void Add(FuelType fuel, int amount = 1)
        {
            if (fuel == null || amount <= 0) return;
            Set(fuel, Count(fuel) + amount, amount);
        }

        public bool TryTake(FuelType fuel, int amount = 1)
        {
            // Fails without any change when stock is short: holding 1 and asking for 2 returns
            // false and publishes nothing.
            if (fuel == null || amount <= 0 || Count(fuel) < amount) return false;
            Set(fuel, Count(fuel) - amount, -amount);
            return true;
        }

        public void Clear()
        {
            // Keys are copied before clearing so that each resolvable fuel can then publish a zero
            // count with a zero delta.
            var keys = new List<string>(_counts.Keys);
            _counts.Clear();
            GameConfig cfg = GameConfig.Load();
            foreach (string k in keys)
            {
                FuelType f = cfg != null ? cfg.GetFuel(k) : null;
                if (f != null)
                    EventBus<InventoryChanged>.Publish(new InventoryChanged
                        { Fuel = f, Count = 0, Delta = 0 });
            }
        }

        public FuelStack[] ToArray()
        {
            var list = new List<FuelStack>();
            foreach (var kv in _counts)
                if (kv.Value > 0) list.Add(new FuelStack { id = kv.Key, count = kv.Value });
            return list.ToArray();
        }

        public void Restore(FuelStack[] stacks)
        {
            // Clearing first publishes zeros; each stack then goes through Add, so it publishes
            // its count as the delta, and duplicate ids add up.
            Clear();
            if (stacks == null) return;
            GameConfig cfg = GameConfig.Load();
            foreach (FuelStack s in stacks)
            {
                FuelType f = cfg != null ? cfg.GetFuel(s.id) : null;
                if (f != null) Add(f, s.count);
            }
        }

        public override string ToString()
        {
            GameConfig cfg = GameConfig.Load();
            var sb = new System.Text.StringBuilder();
            // Lists only the fuels in the config's fuelTypes, in that order, including those with
            // a count of 0.
            if (cfg != null)
                foreach (FuelType f in cfg.fuelTypes)
                    if (f != null) sb.Append(f.displayName).Append(' ').Append(Count(f)).Append("  ");
            return sb.ToString().TrimEnd();
        }

        void Set(FuelType fuel, int value, int delta)
        {
            // Overwrites the stored value, then notifies listeners; Add and TryTake pass in the
            // already computed total.
            _counts[fuel.id] = value;
            EventBus<InventoryChanged>.Publish(new InventoryChanged
                { Fuel = fuel, Count = value, Delta = delta });
        }
    }
}
