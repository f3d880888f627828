/*
 * Handles getting the robot into and out of the van. Each frame, `Update` first matches the
 * robot's seat to the game's player mode, then shows the door prompt and reacts to input. Exiting
 * needs the robot seated, the cooldown expired and the van slow enough; pressing exit while too
 * fast shows a short stop hint instead. Boarding needs the robot on foot within reach of
 * `DoorPoint`, no other interaction target and no cooldown. `SyncSeat` delays sitting until the
 * camera blend has had time to finish, and on leaving it teleports the robot to `ExitPoint`.
 */
using LastRide.Core;
using LastRide.UI;
using LastRide.Vehicle;
using UnityEngine;

namespace LastRide.Player
{
    /// <summary>
    /// Посадка и высадка. Пешком у двери фургона — подсказка «Сесть» (E), если
    /// взаимодействие не занято другой целью. В кабине — подсказка «Выйти»; высадка
    /// разрешена только когда фургон достаточно медленный, иначе на короткое время
    /// показывается просьба остановиться. Якоря ExitPoint и DoorPoint ищутся среди
    /// потомков фургона.
    /// </summary>
    public sealed class VanBoarding : MonoBehaviour
    {
        public VanController van;
        public RobotController robot;

        /// <summary>
        /// While set, the prompt is hidden and neither boarding nor exiting is possible, but the
        /// seat still follows the player mode.
        /// </summary>
        public bool boardingLocked;

        private Transform _exitPoint;
        private Transform _doorPoint;
        /// <summary>
        /// Set to `boardingCooldown` after each boarding or exit. It only counts down while
        /// gameplay is active and boarding is unlocked.
        /// </summary>
        private float _cooldown;
        private Interactor _interactor;
        private GameBalance.MovementSettings _fallback;

        private const int DoorPromptPriority = 5;
        private const float MovingHintSeconds = 1.5f;
        /// <summary>
        /// Unscaled time at which the stop-the-van hint may be hidden.
        /// </summary>
        private float _movingHintUntil;
        /// <summary>
        /// Unscaled time when sitting was first requested; −1 means no sit is pending.
        /// </summary>
        private float _sitRequestedAt = -1f;

        public bool RobotNearDoor
        {
            get
            {
                if (van == null || robot == null || robot.Seated || _doorPoint == null)
                {
                    return false;
                }
                // Height is ignored. For example, a robot at (0,2,0) and a door at (3,0,4) are 5
                // apart.
                return HorizontalDistance(robot.transform.position, _doorPoint.position) <= Settings.interactDistance;
            }
        }

        public bool VanSlowEnough
        {
            get
            {
                if (van == null)
                {
                    return false;
                }
                // Inclusive, so a van moving exactly at `maxExitVanSpeed` still allows exit.
                return van.Speed <= Settings.maxExitVanSpeed;
            }
        }

        private GameBalance.MovementSettings Settings
        {
            get
            {
                var gm = GameManager.Instance;
                if (gm != null && gm.Balance != null)
                {
                    return gm.Balance.movement;
                }
                return _fallback ?? (_fallback = new GameBalance.MovementSettings());
            }
        }

        private void Start()
        {
            if (van == null)
            {
                van = FindAnyObjectByType<VanController>();
            }
            if (robot == null)
            {
                robot = FindAnyObjectByType<RobotController>();
            }
            if (robot != null)
            {
                _interactor = robot.GetComponent<Interactor>();
            }
            // Both anchors are looked up once here. If the van has no anchors, the door prompt
            // never appears and exits use the fallback position.
            _exitPoint = FindDeep(van != null ? van.transform : null, "ExitPoint");
            _doorPoint = FindDeep(van != null ? van.transform : null, "DoorPoint");
            if (_exitPoint == null || _doorPoint == null)
            {
                Debug.LogError("[VanBoarding] У фургона нет якорей ExitPoint/DoorPoint.");
            }
        }

        private void Update()
        {
            var gm = GameManager.Instance;
            if (gm == null || van == null || robot == null)
            {
                return;
            }

            // Посадка следует за режимом игрока, даже если его сменили извне.
            SyncSeat(gm.PlayerMode);

            if (!gm.IsGameplayActive || boardingLocked)
            {
                InteractionPrompt.Hide(this);
                return;
            }

            // Unscaled, so the cooldown is not slowed or stopped by `Time.timeScale`.
            _cooldown -= Time.unscaledDeltaTime;

            if (gm.PlayerMode == PlayerMode.InVan)
            {
                // Высадка.
                bool canExit = robot.Seated && _cooldown <= 0f;
                // Input is read only when exit is possible at all.
                bool exitPressed = canExit && GameInput.ExitVanPressed;

                if (!canExit)
                {
                    InteractionPrompt.Hide(this);
                    return;
                }
                if (VanSlowEnough)
                {
                    // Duration 0 is passed, and the prompt is re-shown every frame while the van
                    // is slow.
                    InteractionPrompt.Show(this, InteractionPrompt.Key("E", "Выйти"), DoorPromptPriority, 0f);
                    if (exitPressed)
                    {
                        _cooldown = Settings.boardingCooldown;
                        InteractionPrompt.Hide(this);
                        gm.SetPlayerMode(PlayerMode.OnFoot);
                        SyncSeat(gm.PlayerMode);
                        return;
                    }
                }
                else
                {
                    if (exitPressed)
                    {
                        // Pressing exit while moving starts a 1.5 s hint. Until that ends, the
                        // branch below leaves the hint on screen.
                        _movingHintUntil = Time.unscaledTime + MovingHintSeconds;
                        InteractionPrompt.Show(this, "Остановите фургон, чтобы выйти", DoorPromptPriority, MovingHintSeconds);
                        return;
                    }
                    if (Time.unscaledTime >= _movingHintUntil)
                    {
                        InteractionPrompt.Hide(this);
                        return;
                    }
                }
            }
            else if (!robot.Seated && RobotNearDoor)
            {
                // Посадка: другая цель взаимодействия важнее двери.
                if ((_interactor != null && _interactor.Target != null) || _cooldown > 0f)
                {
                    InteractionPrompt.Hide(this);
                    return;
                }
                InteractionPrompt.Show(this, InteractionPrompt.Key("E", "Сесть"), DoorPromptPriority, 0f);
                if (GameInput.InteractPressed)
                {
                    _cooldown = Settings.boardingCooldown;
                    InteractionPrompt.Hide(this);
                    gm.SetPlayerMode(PlayerMode.InVan);
                    SyncSeat(gm.PlayerMode);
                    return;
                }
            }
            else
            {
                InteractionPrompt.Hide(this);
            }
        }

        private void SyncSeat(PlayerMode mode)
        {
            // Any state other than "should sit but is not seated yet" clears the pending request,
            // so the delay restarts on each new attempt.
            bool shouldSit = mode == PlayerMode.InVan;
            if (!shouldSit || robot.Seated)
            {
                _sitRequestedAt = -1f;
            }
            if (shouldSit && !robot.Seated)
            {
                if (_sitRequestedAt < 0f)
                {
                    _sitRequestedAt = Time.unscaledTime;
                }
                // Садим робота, когда камера успела перейти в кабину.
                var gm = GameManager.Instance;
                float blend = gm != null && gm.Balance != null ? gm.Balance.presentation.cameraBlendSeconds : 0.6f;
                // For example, with a blend of 0.6 s, the robot sits 0.65 s after the mode first
                // became `InVan`. The value 0.6 is used when no balance is available.
                if (Time.unscaledTime - _sitRequestedAt >= blend + 0.05f)
                {
                    robot.SetSeated(true, van.transform);
                }
            }
            else if (!shouldSit && robot.Seated)
            {
                robot.SetSeated(false, null);
                // Without `ExitPoint`, the robot is placed 1.6 units to the van's left.
                Vector3 exit = _exitPoint != null ? _exitPoint.position : van.transform.position + van.transform.right * -1.6f;
                float yaw = van.transform.eulerAngles.y;
                // Raised 0.05 above the anchor and turned to face the van's yaw.
                robot.Teleport(exit + Vector3.up * 0.05f, yaw);
            }
        }

        private static float HorizontalDistance(Vector3 a, Vector3 b)
        {
            a.y = 0f;
            b.y = 0f;
            return Vector3.Distance(a, b);
        }

        private static Transform FindDeep(Transform root, string name)
        {
            if (root == null)
            {
                return null;
            }
            // Includes inactive children and the root itself; the first match in hierarchy order
            // wins.
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
            {
                if (t.name == name)
                {
                    return t;
                }
            }
            return null;
        }
    }
}
