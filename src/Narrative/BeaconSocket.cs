using LastRide.Player;
using UnityEngine;

namespace LastRide.Narrative
{
    /// <summary>
    /// Гнездо на основании маяка — ключ «вставить искру». Тонкая обёртка: вся логика —
    /// в <see cref="BeaconFinale"/>.
    /// </summary>
    public sealed class BeaconSocket : MonoBehaviour, IInteractable
    {
        private BeaconFinale _finale;

        /// <summary>
        /// Found once in the parents and cached. If none is found, the lookup repeats on every
        /// access.
        /// </summary>
        private BeaconFinale Finale =>
            _finale != null ? _finale : (_finale = GetComponentInParent<BeaconFinale>());

        public string PromptText => Finale != null ? Finale.PromptText : "Вставить Искру";

        public bool CanInteract => Finale != null && Finale.CanInsert;

        public void Interact(Interactor who)
        {
            // Rechecked here because Interact may be called without a prior CanInteract check.
            if (!CanInteract) return;
            Finale.Begin();
        }
    }
}
