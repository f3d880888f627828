// Stand-in for uGUI's Selectable, Button and Slider (not uGUI): interactable state, focus navigation, clicks, submit and slider values.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float fadeDuration;
    }

    public class Selectable : UIBehaviour, IMoveHandler
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
        public ColorBlock colors { get; set; } = new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f), pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), fadeDuration = 0.1f
        };

        // Active and enabled Selectables.
        public static Selectable[] allSelectablesArray
            => System.Array.FindAll(FindObjectsByType<Selectable>(), s => s.isActiveAndEnabled);

        // interactable, and no enclosing CanvasGroup turns interaction off.
        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            foreach (CanvasGroup g in ScreenReader.Groups(transform)) if (!g.interactable) return false;
            return true;
        }

        internal bool IsInteractableAndShown() => IsInteractable() && ScreenReader.Shown(transform);

        public virtual void Select()
        {
            EventSystem es = EventSystem.current;
            if (es != null) es.SetSelectedGameObject(gameObject);
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = eventData.moveDir == MoveDirection.Left || eventData.moveDir == MoveDirection.Up ? Neighbour(-1)
                : eventData.moveDir == MoveDirection.Right || eventData.moveDir == MoveDirection.Down ? Neighbour(1) : null;
            if (next != null) next.Select();
        }

        // Automatic navigation here: the previous/next active, interactable, shown Selectable in hierarchy order.
        Selectable Neighbour(int step)
        {
            var list = new List<Selectable>();
            foreach (Selectable s in allSelectablesArray) if (s == this || s.IsInteractableAndShown()) list.Add(s);
            list.Sort((a, b) => ScreenReader.CompareHierarchy(a.transform, b.transform));
            int i = list.IndexOf(this) + step;
            return i >= 0 && i < list.Count ? list[i] : null;
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public UnityEvent onClick { get; } = new UnityEvent();

        void Press()
        {
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }

        /// <summary>
        /// The event data is ignored, so any pointer button presses the button; Unity's Button
        /// answers only the left button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) => Press();

        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Slider : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }

        float _min, _max = 1f, _value;

        /// <summary>
        /// These are only stored: Unity's Slider moves the anchors of fillRect and handleRect to
        /// show the value, but this stub never touches them.
        /// </summary>
        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
        public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();
        public float minValue { get => _min; set { _min = value; Set(_value, true); } }
        public float maxValue { get => _max; set { _max = value; Set(_value, true); } }
        public float value { get => _value; set => Set(value, true); }

        public void SetValueWithoutNotify(float input) => Set(input, false);

        void Set(float input, bool notify)
        {
            float v = Mathf.Clamp(input, _min, _max);
            if (v == _value) return;
            _value = v;
            if (notify) onValueChanged.Invoke(v);
        }

        // Navigation along the slider's axis moves the value by a tenth of the range.
        public override void OnMove(AxisEventData eventData)
        {
            bool horizontal = direction == Direction.LeftToRight || direction == Direction.RightToLeft;
            bool reverse = direction == Direction.RightToLeft || direction == Direction.TopToBottom;
            int sign = eventData.moveDir switch
            {
                MoveDirection.Left when horizontal => -1,
                MoveDirection.Right when horizontal => 1,
                MoveDirection.Down when !horizontal => -1,
                MoveDirection.Up when !horizontal => 1,
                _ => 0
            };
            if (sign == 0 || !IsActive() || !IsInteractable()) { base.OnMove(eventData); return; }
            Set(_value + (reverse ? -sign : sign) * (_max - _min) * 0.1f, true);
        }
    }
}
