/*
 * A stove opening that the player can use only in the JarTaken tutorial step; Interact rechecks
 * that step and hands placement to Tutorial.PlaceSparkInStove.
 */
using LastRide.Core;
using LastRide.Player;
using UnityEngine;

namespace LastRide.Narrative
{
    /// <summary>
    /// Отверстие печи — в него игрок ставит взятую лампу с Искрой.
    /// </summary>
    public sealed class StoveSocket : MonoBehaviour, IInteractable
    {
        public string PromptText => "Поставить Искру в печку";
        public bool CanInteract
        {
            get { var gm = GameManager.Instance; return gm != null && gm.Tutorial.State == PrologueState.JarTaken; }
        }

        public void Interact(Interactor who)
        {
            if (!CanInteract) return;
            GameManager.Instance.Tutorial.PlaceSparkInStove();
        }
    }
}
