/*
 * Draws a full-screen overlay image on its own canvas and controls its opacity. Awake builds the
 * stretched image with raycasting switched off, so the overlay never catches clicks. Set writes
 * the clamped alpha into the image colour, and FadeTo is a coroutine that drives Set over unscaled
 * time. The tint is kept apart from the alpha in _color, so SetColor and PrepareColor change the
 * hue while keeping the current opacity.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace LastRide.UI
{
    /// <summary>Полноэкранное затемнение поверх всего интерфейса.</summary>
    public sealed class ScreenFader : MonoBehaviour
    {
        public static readonly Color DarkColor = new Color(0.02f, 0.03f, 0.06f, 1f);
        public static readonly Color WhiteColor = new Color(1f, 1f, 1f, 1f);
        private Image _image;
        private Color _color = DarkColor;
        private float _alpha;

        public float Alpha => _alpha;

        private void Awake()
        {
            var canvas = UiKit.CreateCanvas(transform, "FadeCanvas", 500);
            var ray = canvas.GetComponent<GraphicRaycaster>();
            if (ray != null)
            {
                ray.enabled = false;
            }

            _image = UiKit.Panel(canvas.transform, "Fade", DarkColor);
            _image.raycastTarget = false;
            var rt = _image.rectTransform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = rt.offsetMax = Vector2.zero;
            // Starts fully transparent, which replaces any alpha set before Awake.
            Set(0f);
        }

        /// <summary>Прямая установка alpha (без корутин, работает с paused/timeScale=0).</summary>
        public void Set(float alpha)
        {
            _alpha = Mathf.Clamp01(alpha);
            // Before Awake builds the image, the clamped alpha is only stored; it is applied on a
            // later Set.
            if (_image == null)
            {
                return;
            }

            var c = _color;
            c.a = _alpha;
            _image.color = c;
            _image.enabled = _alpha > 0.001f;
        }

        public void SetColor(Color color)
        {
            _color = color;
            Set(_alpha);
        }

        /// <summary>Выставить цвет, только пока экран полностью прозрачен.</summary>
        public void PrepareColor(Color color)
        {
            // The 0.01 threshold is looser than the 0.001 cutoff in Set, so a screen that is
            // nearly faded out still accepts a new tint.
            if (_alpha < 0.01f)
            {
                SetColor(color);
            }
        }

        /// <summary>Плавное затемнение/высветление за seconds (unscaled time).</summary>
        public IEnumerator FadeTo(float target, float seconds)
        {
            float start = _alpha;
            // If seconds is zero or negative, the loop is skipped and the final Set jumps straight
            // to target; halfway through, SmoothStep(0, 1, 0.5) gives 0.5.
            for (float t = 0f; t < seconds; t += Time.unscaledDeltaTime)
            {
                Set(Mathf.Lerp(start, target, Mathf.SmoothStep(0f, 1f, t / seconds)));
                yield return null;
            }

            Set(target);
        }
    }
}
