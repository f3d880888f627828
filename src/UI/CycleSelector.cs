using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace LastRide.UI
{
    /// <summary>
    /// «Качелька» выбора: ← значение →.
    ///
    /// Стрелка влево и клик по левой трети → предыдущее; стрелка вправо,
    /// Space/Enter и клик по остальной части → следующее.
    /// </summary>
    public sealed class CycleSelector : Selectable, IMoveHandler, ISubmitHandler, IPointerClickHandler
    {
        /// <summary>Сдвиг на шаг: -1 или +1.</summary>
        public Action<int> Step;

        /// <inheritdoc/>
        public override void OnMove(AxisEventData e)
        {
            // Left/right are consumed so they change the value instead of moving focus. Other
            // directions navigate as usual.
            switch (e.moveDir)
            {
                case MoveDirection.Left:
                    Step?.Invoke(-1);
                    e.Use();
                    break;
                case MoveDirection.Right:
                    Step?.Invoke(1);
                    e.Use();
                    break;
                default:
                    base.OnMove(e);
                    break;
            }
        }

        /// <summary>Submit (Space/Enter) — следующее значение.</summary>
        public void OnSubmit(BaseEventData eventData) => Step?.Invoke(1);

        /// <inheritdoc/>
        public void OnPointerClick(PointerEventData e)
        {
            // Clicks do nothing while the selector is not interactable.
            if (!IsInteractable()) return;
            RectTransform rt = (RectTransform)transform;
            Vector2 local;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, e.position, e.pressEventCamera, out local);
            // Fraction across the width, clamped to 0–1. Only the left third steps back.
            float side = Mathf.InverseLerp(rt.rect.xMin, rt.rect.xMax, local.x);
            Step?.Invoke(side < 0.33f ? -1 : 1);
        }
    }
}
