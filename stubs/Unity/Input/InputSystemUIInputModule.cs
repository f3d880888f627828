// Stand-in for the Input System package's InputSystemUIInputModule (not the package): sends Navigate/Submit/Cancel from its UI actions to the selected object.
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule
    {
        public InputActionAsset actionsAsset { get; set; }
        /// <summary>
        /// The pointer references are only stored, and Process reads just move, submit and cancel;
        /// Unity's module also drives pointer events from them.
        /// </summary>
        public InputActionReference point { get; set; }
        public InputActionReference leftClick { get; set; }
        public InputActionReference rightClick { get; set; }
        public InputActionReference middleClick { get; set; }
        public InputActionReference scrollWheel { get; set; }
        public InputActionReference move { get; set; }
        public InputActionReference submit { get; set; }
        public InputActionReference cancel { get; set; }
        /// <summary>
        /// These are fixed here; Unity exposes them as settable moveRepeatDelay and moveRepeatRate,
        /// with these values as defaults.
        /// </summary>
        const float MoveRepeatDelay = 0.5f, MoveRepeatRate = 0.1f;

        MoveDirection _lastDir = MoveDirection.None;
        float _nextMove;

        internal override void Process(EventSystem es)
        {
            if (!isActiveAndEnabled) return;
            GameObject selected = es.currentSelectedGameObject;

            // A held direction moves once, then repeats after 0.5 s every 0.1 s (unscaled time).
            Vector2 v = move?.action != null ? move.action.ReadValue<Vector2>() : Vector2.zero;
            MoveDirection dir = v.sqrMagnitude < 0.36f ? MoveDirection.None
                : Mathf.Abs(v.x) > Mathf.Abs(v.y) ? (v.x > 0f ? MoveDirection.Right : MoveDirection.Left)
                : (v.y > 0f ? MoveDirection.Up : MoveDirection.Down);
            float now = Time.unscaledTime;
            bool fire = dir != MoveDirection.None && (dir != _lastDir || now >= _nextMove);
            if (fire) _nextMove = now + (dir != _lastDir ? MoveRepeatDelay : MoveRepeatRate);
            _lastDir = dir;
            if (fire && selected != null)
                ExecuteEvents.Execute(selected, new AxisEventData(es) { moveDir = dir }, ExecuteEvents.moveHandler);

            selected = es.currentSelectedGameObject;
            if (selected == null) return;
            if (submit?.action != null && submit.action.WasPressedThisFrame())
                ExecuteEvents.Execute(selected, new BaseEventData(es), ExecuteEvents.submitHandler);
            if (cancel?.action != null && cancel.action.WasPressedThisFrame())
                ExecuteEvents.Execute(selected, new BaseEventData(es), ExecuteEvents.cancelHandler);
        }
    }
}
