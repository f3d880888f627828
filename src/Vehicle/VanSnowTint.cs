/*
 * Each LateUpdate takes the roof snow colour from the GameManager balance, or from default
 * VanSettings, and writes it to _SnowColor on the child renderer named "Body" through a
 * MaterialPropertyBlock. The block is only rewritten when the colour changes.
 */
using LastRide.Core;
using UnityEngine;

namespace LastRide.Vehicle
{
    /// <summary>
    /// Тонирует снег на кузове фургона цветом из баланса через MaterialPropertyBlock.
    /// Цвет читается из GameManager, без него берётся значение по умолчанию.
    /// </summary>
    public sealed class VanSnowTint : MonoBehaviour
    {
        private static readonly int SnowColorId = Shader.PropertyToID("_SnowColor");

        private Renderer _body;
        private MaterialPropertyBlock _block;
        /// <summary>
        /// A red value of −1 differs from ordinary colours, so the first LateUpdate applies the
        /// tint.
        /// </summary>
        private Color _applied = new Color(-1f, 0f, 0f, 0f);

        private void Awake()
        {
            _block = new MaterialPropertyBlock();
            foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
            {
                if (r.name == "Body")
                {
                    _body = r;
                    break;
                }
            }
        }

        private void LateUpdate()
        {
            if (_body == null) return;
            GameManager gm = GameManager.Instance;
            Color tint = gm != null && gm.Balance != null ? gm.Balance.van.roofSnowColor : new GameBalance.VanSettings().roofSnowColor;
            if (tint == _applied) return;

            _applied = tint;
            // Reads the renderer's current block first, so other properties already set on it are
            // kept.
            _body.GetPropertyBlock(_block);
            _block.SetColor(SnowColorId, tint);
            _body.SetPropertyBlock(_block);
        }
    }
}
