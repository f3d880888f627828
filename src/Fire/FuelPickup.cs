/*
 * Gives fuel to the run inventory when a pickup is interacted with, then flies it toward the
 * active robot and hides it. Collection is recorded in the static registry's id set when pickupId
 * is non-empty, or in a per-instance flag when it is empty. PickupRegistry keeps every awake
 * pickup so that ApplyCollected can replace the id set and call Refresh on each one. Refresh
 * combines collected state with the difficulty suppression flag to restore or hide the pickup.
 */
using System.Collections.Generic;
using LastRide.Core;
using LastRide.Player;
using UnityEngine;

namespace LastRide.Fire
{
    /// <summary>
    /// Hand-placed fuel pickup. On collect it animates toward the robot and
    /// disappears.
    /// </summary>
    public sealed class FuelPickup : MonoBehaviour, IInteractable
    {
        /// <summary>
        /// Units added per collect; Inventory.Add silently ignores non-positive amounts.
        /// </summary>
        [Min(1)] public int amount = 1;
        public FuelType fuel;

        /// <summary>
        /// With an empty id the registry never reports this pickup as collected, so only
        /// _collectedLocal hides it and ApplyCollected cannot bring it back.
        /// </summary>
        [Tooltip("Стабильный id для сохранений. Пусто — предмет не запоминается " +
                 "(возвращается при перезагрузке сцены).")]
        public string pickupId = "";

        [Tooltip("Необязательный предмет: профиль сложности может его убрать.")]
        public bool optional = true;

        /// <summary>
        /// Captured once in Awake; flight moves and shrinks the object, and Refresh puts this pose
        /// back.
        /// </summary>
        Vector3 _homePos;
        Vector3 _homeScale;
        Quaternion _homeRot;
        Collider[] _colliders;
        bool _suppressed;
        bool _flying;
        float _flyT;
        float _flyDuration;
        Vector3 _flyFrom;
        bool _collectedLocal; // fallback when no id

        public bool Collected => PickupRegistry.IsCollected(pickupId) || _collectedLocal;
        public bool Suppressed => _suppressed;
        public string PromptText => fuel != null ? $"Подобрать {fuel.promptName}" : "Подобрать";
        /// <summary>
        /// Interact rechecks this, so a second press during flight or after collection does
        /// nothing.
        /// </summary>
        public bool CanInteract => fuel != null && !_flying && !Collected && !_suppressed;

        void Awake()
        {
            _homePos   = transform.position;
            _homeRot   = transform.rotation;
            _homeScale = transform.localScale;
            // includeInactive is true, so colliders on disabled children are toggled as well.
            _colliders = GetComponentsInChildren<Collider>(true);
            // Registering in Awake lets ApplyCollected reach the pickup even after Refresh
            // deactivates it.
            PickupRegistry.Register(this);
        }
        void OnDestroy() { PickupRegistry.Unregister(this); }

        /// <summary>Hides or restores the pickup for the difficulty profile.</summary>
        public void SetSuppressed(bool suppressed)
        {
            _suppressed = suppressed;
            Refresh();
        }

        /// <summary>Apply suppressed + collected state after a save load / registry change.</summary>
        public void Refresh()
        {
            if (!Collected) _collectedLocal = false;
            bool visible = !Collected && !_suppressed;
            // Refresh cancels a flight in progress; a visible pickup snaps back to its home pose
            // and scale.
            _flying = false;
            if (visible) { transform.SetPositionAndRotation(_homePos, _homeRot); transform.localScale = _homeScale; }
            SetCollidersEnabled(visible);
            // Deactivation also stops Update, so no flight can continue on a hidden pickup.
            gameObject.SetActive(visible);
        }

        public void Interact(Interactor who)
        {
            if (!CanInteract) return;
            GameManager gm = GameManager.Instance;
            // Without a GameManager no fuel is added, but the pickup is still marked collected and
            // flies away.
            if (gm != null) gm.Inventory.Add(fuel, amount);
            if (string.IsNullOrEmpty(pickupId)) _collectedLocal = true;
            else PickupRegistry.MarkCollected(pickupId);
            // Disabled at once so the pickup stops taking hits while it flies.
            SetCollidersEnabled(false);

            _flying = true;
            _flyT = 0f;
            _flyFrom = transform.position;
            // Falls back to 0.35 s when no balance asset is available.
            _flyDuration = gm != null && gm.Balance != null ? gm.Balance.presentation.pickupFlySeconds : 0.35f;
        }

        void Update()
        {
            if (!_flying) return;
            // Unscaled time lets the flight finish even when timeScale is 0.
            _flyT += Time.unscaledDeltaTime;
            float u = _flyDuration > 0f ? Mathf.Clamp01(_flyT / _flyDuration) : 1f;
            // Quadratic ease-in: halfway through, e = 0.25, so the pickup has covered a quarter of
            // the path and its scale is Lerp(1, 0.15, 0.25) = 0.7875 of home.
            float e = u * u;
            RobotController r = RobotController.Active;
            // The target is re-read every frame so the pickup follows a moving robot; without one
            // it shrinks in place.
            Vector3 target = r != null && r.cameraPivot != null ? r.cameraPivot.position + Vector3.down * 0.25f : _flyFrom;
            transform.position = Vector3.Lerp(_flyFrom, target, e);
            transform.localScale = _homeScale * Mathf.Lerp(1f, 0.15f, e);
            // The home pose is not restored here; only a later Refresh does that.
            if (u >= 1f) { _flying = false; gameObject.SetActive(false); }
        }

        void SetCollidersEnabled(bool on)
        {
            if (_colliders == null) return;
            foreach (Collider c in _colliders) if (c != null) c.enabled = on;
        }
    }

    /// <summary>
    /// Registry of pickups and of collected pickup ids. Statics are cleared at
    /// subsystem registration, so it also works with domain reload disabled.
    /// </summary>
    public static class PickupRegistry
    {
        static readonly List<FuelPickup> All = new List<FuelPickup>();
        static readonly HashSet<string> Collected = new HashSet<string>();

        public static IReadOnlyCollection<string> CollectedIds => Collected;

        internal static void Register(FuelPickup p) { if (!All.Contains(p)) All.Add(p); }
        internal static void Unregister(FuelPickup p) { All.Remove(p); }
        /// <summary>
        /// Null or empty ids never count as collected.
        /// </summary>
        internal static bool IsCollected(string id) => !string.IsNullOrEmpty(id) && Collected.Contains(id);
        internal static void MarkCollected(string id) { if (!string.IsNullOrEmpty(id)) Collected.Add(id); }

        /// <summary>Replace collected set (save load / new game) and refresh every pickup.</summary>
        public static void ApplyCollected(IEnumerable<string> ids)
        {
            Collected.Clear();
            // Empty ids are skipped, and duplicates collapse in the set.
            if (ids != null) foreach (string id in ids) if (!string.IsNullOrEmpty(id)) Collected.Add(id);
            // Entries whose objects are already destroyed compare equal to null and are skipped.
            foreach (FuelPickup p in All) if (p != null) p.Refresh();
        }

        /// <summary>
        /// An empty set makes every id-tracked pickup visible again unless it is suppressed.
        /// </summary>
        public static void Reset() => ApplyCollected(null);

        /// <summary>
        /// Runs before the first scene loads on entering play, so entries left over from a previous
        /// session are dropped.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ClearStatics()
        {
            All.Clear();
            Collected.Clear();
        }
    }
}
