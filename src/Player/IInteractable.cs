/*
 * Contract for objects an Interactor can use, with prompt and availability.
 */
namespace LastRide.Player
{
    public interface IInteractable
    {
        string PromptText { get; }
        bool CanInteract { get; }
        void Interact(Interactor who);
    }
}
