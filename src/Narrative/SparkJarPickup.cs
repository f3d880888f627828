/*
 * A jar pickup that can be taken only in the FindJar tutorial step. Interact disables its
 * colliders, advances the tutorial at once and starts a flight toward the player's camera pivot.
 * Update moves and shrinks the jar with eased progress, then deactivates it. SetTaken applies the
 * saved state directly.
 */
using LastRide.Core;
using LastRide.Player;
using UnityEngine;

namespace LastRide.Narrative
{
    /// <summary>
    /// Баночка со Искрой — взлетает к игроку и исчезает при взятии.
    /// </summary>
    public sealed class SparkJarPickup : MonoBehaviour, IInteractable
    {
        private bool _flying;
        private bool _taken;
        private float _t;
        private float _duration;
        private Vector3 _from;
        private Vector3 _homeScale;
        private Vector3 _homePosition;
        private Collider[] _colliders;

        public string PromptText => "Взять лампу с Искрой";
        public bool CanInteract
        {
            get { var gm = GameManager.Instance; return !_taken && gm != null && gm.Tutorial.State == PrologueState.FindJar; }
        }

        private void Awake()
        {
            _homeScale = transform.localScale;
            _homePosition = transform.position;
            _colliders = GetComponentsInChildren<Collider>(true);
        }

        /// <summary>Состояние из сохранения: появляется уже взятая,
        /// коллайдеры выключены; иначе — на исходном месте.</summary>
        public void SetTaken(bool taken)
        {
            // SetTaken may run before Awake, for example on an inactive object during restore, so
            // the cached home values are filled first.
            if (_colliders == null) Awake();
            _taken = taken;
            _flying = false;
            transform.localScale = _homeScale;
            if (!taken) transform.position = _homePosition;
            foreach (var col in _colliders) if (col != null) col.enabled = !taken;
            gameObject.SetActive(!taken);
        }

        public void Interact(Interactor who)
        {
            if (!CanInteract) return;
            var gm = GameManager.Instance;
            _taken = true;
            foreach (var col in _colliders) if (col != null) col.enabled = false;
            gm.Tutorial.TakeJar(); // состояние обучения меняется сразу, не дожидаясь конца полёта
            _flying = true;
            _t = 0f;
            _from = transform.position;
            _duration = gm.Balance != null ? gm.Balance.presentation.pickupFlySeconds : 0.35f;
        }

        private void Update()
        {
            if (!_flying) return;
            // Unscaled time keeps the flight moving even when the time scale is 0. A duration of 0
            // or less finishes in one frame.
            _t += Time.unscaledDeltaTime;
            float u = _duration > 0f ? Mathf.Clamp01(_t / _duration) : 1f;
            // к камере игрока, чуть ниже
            var r = RobotController.Active;
            // Without an active robot the target is the start point, so the jar shrinks in place.
            Vector3 to = r != null && r.cameraPivot != null ? r.cameraPivot.position + Vector3.down * 0.25f : _from;
            // Squaring u eases in: at u=0.5 the jar has covered 25% of the path and its scale is 1
            // - 0.85·0.25 ≈ 0.79.
            transform.position = Vector3.Lerp(_from, to, u * u);
            transform.localScale = _homeScale * Mathf.Lerp(1f, 0.15f, u * u);
            if (u >= 1f)
            {
                _flying = false;
                gameObject.SetActive(false);
            }
        }
    }
}
