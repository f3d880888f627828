using LastRide.Core;
using LastRide.UI;
using UnityEngine;

namespace LastRide.Player
{
    /// <summary>
    /// The robot raycasts from its eye point (<see cref="RobotController.cameraPivot"/>) up to
    /// <see cref="GameBalance.MovementSettings.interactDistance"/> m. An
    /// <see cref="IInteractable"/> on the hit collider or its parents that
    /// <see cref="IInteractable.CanInteract"/> gets a button prompt in
    /// <see cref="InteractionPrompt"/>, and <see cref="GameInput.InteractPressed"/> uses it.
    /// Inactive while the robot is <see cref="RobotController.Seated"/>.
    /// </summary>
    [RequireComponent(typeof(RobotController))]
    public sealed class Interactor : MonoBehaviour
    {
        /// <summary>Priority of the button prompt: high, so other prompts do not hide it.</summary>
        public const int PromptPriority = 10;

        RobotController _robot;
        IInteractable _target;
        GameBalance.MovementSettings _fallback;

        public IInteractable Target => _target;

        GameBalance.MovementSettings Settings
        {
            get
            {
                var gm = GameManager.Instance;
                if (gm != null && gm.Balance != null)
                    return gm.Balance.movement;
                return _fallback ??= new GameBalance.MovementSettings();
            }
        }

        void Awake()
        {
            _robot = GetComponent<RobotController>();
        }

        void OnDisable()
        {
            _target = null;
            // Clears this component's prompt, so it does not stay on screen after disabling.
            InteractionPrompt.Hide(this);
        }

        void Update()
        {
            var gm = GameManager.Instance;
            // Without a GameManager, interaction is always on unless seated.
            bool active = !_robot.Seated &&
                (gm == null || (gm.IsGameplayActive && gm.PlayerMode != PlayerMode.InVan));

            _target = active ? Aim() : null;

            if (_target == null)
            {
                // Called every frame with no target, which also clears a prompt left from the
                // previous frame.
                InteractionPrompt.Hide(this);
                return;
            }
            InteractionPrompt.Show(this,
                InteractionPrompt.Key("E", _target.PromptText), PromptPriority);

            if (GameInput.InteractPressed)
                _target.Interact(this);
        }

        IInteractable Aim()
        {
            Transform eye = _robot.cameraPivot != null
                ? _robot.cameraPivot
                : transform;
            // Skips the robot's own colliders and road walls, so the ray does not stop on them
            // first.
            int mask = ~LayerMask.GetMask("Player", "RoadWall", "Ignore Raycast");
            // Triggers are hit too, so a trigger-only interactable can be aimed at.
            if (!Physics.Raycast(eye.position, eye.forward, out RaycastHit hit,
                    Settings.interactDistance, mask, QueryTriggerInteraction.Collide))
                return null;
            // The interactable may sit on a parent of the collider that was hit.
            var target = hit.collider.GetComponentInParent<IInteractable>();
            if (target == null || !target.CanInteract)
                return null;
            return target;
        }
    }
}
