/*
 * Synthesizes fire from filtered pink-noise rumble with random flicker, band-passed noise crackles
 * fired as random events, and faint ember noise. All of it passes through a low-pass that opens
 * with proximity. Inputs are eased per buffer, and crackle timing and pitch are drawn per sample
 * from one Rng.
 */
using UnityEngine;

namespace LastRide.Audio
{
    /// <summary>
    /// 불 — 저역 우르릉(세기 비례) 위에 간헐적인 장작 딱 소리, 잔불의 근접 잡음.
    /// 가까울수록 저역 통과 필터가 열린다.
    /// </summary>
    public sealed class FireLayer : ProceduralLayer
    {
        ProcAudio.Rng _rng;
        ProcAudio.PinkNoise _rumbleNoise;
        ProcAudio.Biquad _rumble, _crackBp, _near;

        volatile float _intensity;
        volatile float _embers;
        volatile float _proximity;
        volatile float _crackleMax = 14f;

        float _i, _e, _p;
        float _flickerA, _flickerB;
        float _clickHz = 2500f;
        float _clickEnv, _clickDecay;
        int _coef;

        public void Set(float intensity01, float embers01, float proximity01, float crackleRateMax)
        {
            _intensity = intensity01;
            _embers = embers01;
            _proximity = proximity01;
            _crackleMax = crackleRateMax;
        }

        protected override void OnInit()
        {
            _rng = new ProcAudio.Rng(0xBEEF1234u);
            _rumbleNoise = new ProcAudio.PinkNoise(0xA5A5A5A5u);
            _clickDecay = 0.995f;
        }

        protected override void Generate(float[] mono, int frames)
        {
            int sr = SampleRate;
            float dt = 1f / sr;
            float chunk = frames * dt;
            _i += (_intensity - _i) * Mathf.Min(1f, 6f * chunk);
            _e += (_embers - _e) * Mathf.Min(1f, 6f * chunk);
            _p += (_proximity - _p) * Mathf.Min(1f, 6f * chunk);
            float intensity = Mathf.Clamp01(_i);
            float prox = Mathf.Clamp01(_p);
            // Overall gain; it drops to zero when either intensity or proximity does.
            float feltAmt = intensity * prox;

            // 장작 타는 우르릉(저역, 세기 비례)
            float rf = Mathf.Lerp(70f, 170f, intensity);
            _rumble.Set(ProcAudio.BiquadType.LowPass, rf, 0.8f, sr);
            _crackBp.Set(ProcAudio.BiquadType.BandPass, _clickHz, 1.4f, sr);
            _near.Set(ProcAudio.BiquadType.LowPass, Mathf.Lerp(700f, 9000f, prox * prox), 0.7f, sr);

            // Crackles per second: with a max of 14, intensity 0 gives 2.1 and intensity 1 gives
            // 14; embers with intensity under 0.05 switch to a fixed 2 per second.
            float crackleRate = _crackleMax * Mathf.Lerp(0.15f, 1f, intensity);
            if (_e > 0f && intensity < 0.05f) crackleRate = 2f; // 잔불 구간의 산발 팝콘

            for (int i = 0; i < frames; i++)
            {
                _flickerA += (_rng.Next() - _flickerA) * 0.0004f;
                _flickerB += (_rng.Next() - _flickerB) * 0.003f;
                float flicker = 0.7f + 0.9f * _flickerA + 0.3f * _flickerB;
                float rum = _rumble.Process(_rumbleNoise.Next()) * flicker * 3.2f;

                // 장작 딱 소리 — 짧은 임펄스의 포아송 과정
                if (_rng.Next01() < crackleRate * dt)
                {
                    // A crackle starts when a uniform draw falls below rate × dt, e.g. 14/48000 at
                    // 48 kHz, which averages out to the requested rate.
                    _clickEnv = 0.3f + 0.7f * _rng.Next01();
                    // A per-sample decay between 0.992 and 0.9985 halves the click in roughly 86
                    // to 460 samples.
                    _clickDecay = Mathf.Lerp(0.992f, 0.9985f, _rng.Next01());
                    _clickHz = Mathf.Lerp(1200f, 4200f, _rng.Next01());
                    // The filter is retuned to the new pitch on only one crackle in ten; otherwise
                    // _clickHz takes effect at the next buffer's Set.
                    if (_rng.Next01() < 0.1f) _crackBp.Set(ProcAudio.BiquadType.BandPass, _clickHz, 1.4f, sr);
                }
                float click = _crackBp.Process(_rng.Next()) * _clickEnv * 1.9f;
                _clickEnv *= _clickDecay;

                // 잔불 성분
                float near = 0f;
                if (_e > 0.01f) near = _rng.Next() * 0.04f * _e * (0.5f + 0.5f * _flickerB);
                // The 0.02 × prox × embers floor keeps embers faintly audible after intensity
                // reaches 0.
                mono[i] = _near.Process(rum * (0.5f + 0.5f * intensity) + click * (0.35f + 0.65f * intensity) + near)
                        * Mathf.Max(feltAmt, 0.02f * prox * _e);
            }
        }
    }
}
