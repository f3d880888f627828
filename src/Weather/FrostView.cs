using UnityEngine;
using LastRide.Core;

namespace LastRide.Weather
{
    /// <summary>
    /// Drives the two values the frost shader gets: <c>_LR_Frost</c>, how much frost covers the screen (the
    /// weather's frost, or the player's cold if that is higher), and <c>_LR_Fill</c>, how far the white has
    /// climbed over the camera (the player's freezing, or the death fill). Read-only over the game.
    /// </summary>
    public sealed class FrostView : MonoBehaviour
    {
        static readonly int FrostId = Shader.PropertyToID("_LR_Frost");
        static readonly int FillId = Shader.PropertyToID("_LR_Fill");

        PostFxView _post;
        float _frost;
        float _fill;
        float _death;

        public float Frost => _frost;
        public float Fill => _fill;

        LastRide.Core.GameBalance.FrostSettings _fallback;
        LastRide.Core.GameBalance.FrostSettings Cfg =>
            GameManager.Instance != null && GameManager.Instance.Balance != null
                ? GameManager.Instance.Balance.frost
                : _fallback ?? (_fallback = new LastRide.Core.GameBalance.FrostSettings());

        void Update()
        {
            var gm = GameManager.Instance;
            if (gm == null || gm.Weather == null) return;
            // Without a PostFxView on this object, cold reads 0 and only the weather drives frost.
            if (_post == null) _post = GetComponent<PostFxView>();

            var cfg = Cfg;
            float dt = Time.unscaledDeltaTime;

            // Frost: whichever is higher, what the weather asks for or what the body's cold has earned.
            float cold = _post != null ? _post.Cold : 0f;
            // Smoothstep of cold, scaled: cold 0.5 gives 0.5 × coldStrength. Cold 1 gives the full
            // coldStrength.
            float bodyFrost = cfg.coldStrength * cold * cold * (3f - 2f * cold);
            float target = Mathf.Clamp01(Mathf.Max(gm.Weather.Current.frost * cfg.weatherStrength, bodyFrost));
            _frost = Mathf.MoveTowards(_frost, target, cfg.growSpeed * dt);
            // When the frost is above target it has already moved growSpeed × dt this frame, so it
            // falls at growSpeed + meltSpeed per second.
            if (_frost > target) _frost = Mathf.MoveTowards(_frost, target, cfg.meltSpeed * dt);

            // Fill: the death slip while dying, clearing again over the melt time, or the freeze progress,
            // whichever is higher.
            bool dying = gm.State == GameState.Dying;
            // Rate is dt / seconds: a full 0→1 fill takes deathFillSeconds, and clearing 1→0 takes
            // meltSeconds. The 0.05 s floor guards against zero settings.
            _death = Mathf.MoveTowards(_death, dying ? 1f : 0f, dt / Mathf.Max(0.05f, dying ? cfg.deathFillSeconds : cfg.meltSeconds));
            float freeze = gm.Warmth != null ? gm.Warmth.FreezeProgress : 0f;
            _fill = Mathf.Max(_death, freeze);

            Shader.SetGlobalFloat(FrostId, _frost);
            Shader.SetGlobalFloat(FillId, _fill);
        }

        void OnDisable()
        {
            // Shader globals outlive this component, so they are zeroed to stop frost staying on
            // screen after it is disabled.
            Shader.SetGlobalFloat(FrostId, 0f);
            Shader.SetGlobalFloat(FillId, 0f);
        }
    }
}
