/*
 * Synthesizes a steady 55 Hz drone from six slightly detuned harmonics plus low-passed pink noise,
 * both scaled by a slow swell; Set's level and richness are eased in once per buffer before the
 * sample loop.
 */
using UnityEngine;

namespace LastRide.Audio
{
    /// <summary>
    /// 정상 비콘 — 55Hz 기음과 약간 어긋난 배음들 + 저역 통과 핑크 노이즈 웅웅거림,
    /// 느린 숨결 맥동.
    /// </summary>
    public sealed class BeaconLayer : ProceduralLayer
    {
        static readonly float[] Ratio = { 1f, 2f, 3f, 4f, 5f, 6f };
        static readonly float[] Detune = { 1f, 1.002f, 0.998f, 1.003f, 1.0015f, 0.997f };
        static readonly float[] Weight = { 1f, 0.5f, 0.32f, 0.22f, 0.14f, 0.09f };
        const int Partials = 6;

        readonly float[] _ph = new float[Partials];
        float _l, _r, _breath;
        ProcAudio.PinkNoise _noise;
        ProcAudio.Biquad _rumble;

        volatile float _level;
        volatile float _rich;

        /// <summary>level 0..1, richness 0..1.</summary>
        public void Set(float level01, float richness01)
        {
            _level = level01;
            _rich = richness01;
        }

        protected override void OnInit()
        {
            _noise = new ProcAudio.PinkNoise(0xB3AC0Eu);
        }

        protected override void Generate(float[] mono, int frames)
        {
            int sr = SampleRate;
            float dt = 1f / sr;
            // Per-buffer easing factor, 1.5 times the buffer's length in seconds, capped at 1;
            // e.g. 1024 frames at 48 kHz gives about 0.032.
            float sm = Mathf.Min(1f, 1.5f * frames * dt);
            _l += (_level - _l) * sm;
            _r += (_rich - _r) * sm;
            float l = Mathf.Clamp01(_l), r = Mathf.Clamp01(_r);
            float r2 = r * r;
            // Rumble cutoff rises from 90 Hz at level 0 to 210 Hz at level 1.
            _rumble.Set(ProcAudio.BiquadType.LowPass, 90f + 120f * l, 0.8f, sr);

            for (int i = 0; i < frames; i++)
            {
                _breath += dt * 0.17f; // 천천한 숨결(비콘의 맥동)
                if (_breath > 1f) _breath -= 1f;
                // The swell ranges over 0.76..1.0, with a cycle of about 5.9 s (1/0.17).
                float swell = 0.88f + 0.12f * Mathf.Sin(_breath * 6.28318530718f);

                float tones = 0f;
                for (int k = 0; k < Partials; k++)
                {
                    _ph[k] += 55f * Ratio[k] * Detune[k] * dt;
                    if (_ph[k] >= 1f) _ph[k] -= 1f;
                    // Overtones go from 25% weight at richness 0 to full weight at 1; squaring
                    // richness keeps low values near the minimum.
                    float w = Weight[k] * (k == 0 ? 1f : Mathf.Lerp(0.25f, 1f, r2)); // 풍부도 → 배음 세기
                    tones += Mathf.Sin(_ph[k] * 6.28318530718f) * w;
                }
                float rum = _rumble.Process(_noise.Next()) * 1.5f;
                // Level multiplies the whole sample, so level 0 is silence.
                mono[i] = (tones * 0.42f + rum * 0.25f) * l * swell;
            }
        }
    }
}
