/*
 * Synthesizes a clockwork mechanism from three parts: a tick loop alternating tick and tock, a
 * randomly gated creak scaled by cold, and band-passed noise grinding that crossfades in when
 * jammed. Set's values are eased per buffer, with jam eased fastest, and the alive level scales
 * the final mix.
 */
using UnityEngine;

namespace LastRide.Audio
{
    /// <summary>
    /// 기계 — 틱/톡 박자, 추위에 커지는 삐걱임, 막혔을 때 갈리는 소리.
    /// </summary>
    public sealed class MechanismLayer : ProceduralLayer
    {
        ProcAudio.Rng _rng;
        ProcAudio.Biquad _clickBp;
        ProcAudio.Biquad _grind;

        // 틱 — 틱마다 틱/톡 번갈아
        float _phase;
        bool _tock;
        float _env;
        float _blipPhase, _blipHz, _blipEnv;

        // 삐걱임 — 느리게 흘러가는 난수 게이팅
        float _creakPhase, _creakLfo, _creakGate;

        // 그라인드 흔들림 위상 — 버퍼를 넘어 이어짐
        float _grindSway;

        float _a = 1f;
        volatile float _rate = 2.5f;   // 틱/초
        volatile float _pitch = 1f;
        volatile float _creak;
        volatile float _jam;
        volatile float _alive = 1f;
        volatile float _creakGain = 0.5f;
        float _j, _c;

        public void Set(float ticksPerSecond, float pitch, float creak01, bool jammed, float alive01, float creakGain)
        {
            _rate = ticksPerSecond;
            _pitch = pitch;
            _creak = creak01;
            _jam = jammed ? 1f : 0f;
            _alive = alive01;
            _creakGain = creakGain;
        }

        protected override void OnInit()
        {
            _rng = new ProcAudio.Rng(0xC10C4u);
        }

        protected override void Generate(float[] mono, int frames)
        {
            int sr = SampleRate;
            float dt = 1f / sr;
            float chunk = frames * dt;
            float smooth = Mathf.Min(1f, 8f * chunk);
            _a += (_alive - _a) * smooth;
            // Jam eases at 30 times the buffer length versus 8 times for the others, so the
            // tick-to-grind swap is quick.
            _j += (_jam - _j) * Mathf.Min(1f, 30f * chunk);
            _c += (_creak - _c) * smooth;

            // The 0.05 rate floor means at most 20 s between ticks; pitch is held to 0.3..1.2.
            float rate = Mathf.Max(0.05f, _rate);
            float pitch = Mathf.Clamp(_pitch, 0.3f, 1.2f);
            float tickGain = 1f - _j; // 막히면 틱 대신 그라인드
            _clickBp.Set(ProcAudio.BiquadType.BandPass, 2400f * pitch, 2.2f, sr);
            _grind.Set(ProcAudio.BiquadType.BandPass, 420f + 300f * _c, 1.2f, sr);
            float creakGain = _c * _creakGain;

            for (int i = 0; i < frames; i++)
            {
                _phase += rate * dt;
                // Each tick flips tick/tock and restarts both envelopes; the blip is 940 Hz on
                // tick and 620 Hz on tock, times pitch. At 2.5 ticks per second a tick lands every
                // 0.4 s.
                if (_phase >= 1f)
                {
                    _phase -= 1f;
                    _tock = !_tock;
                    _env = 1f;
                    _blipHz = (_tock ? 620f : 940f) * pitch;
                    _blipEnv = 1f;
                    _blipPhase = 0f;
                }
                // 틱 — 밴드패스 임펄스 + 틱/톡 블립
                float click = _clickBp.Process(_rng.Next()) * _env * 3.0f;
                _env *= 0.9965f - 0.0015f * (1f - pitch); // 음이 낮을수록 딸깍이 길게
                _blipPhase += _blipHz * dt;
                if (_blipPhase > 1f) _blipPhase -= 1f;
                float blip = Mathf.Sin(_blipPhase * 6.28318530718f) * _blipEnv * 0.45f;
                _blipEnv *= 0.9988f;
                float tick = (click + blip) * tickGain;

                // 삐걱임 — 느린 게이팅으로 가끔, 추위가 올릴수록 분명히
                float creak = 0f;
                // Below this gain the creak oscillator, LFO and gate are frozen, not just silent.
                if (creakGain > 0.005f)
                {
                    _creakLfo += (_rng.Next() - _creakLfo) * 0.0008f;
                    // The gate opens while the slow random LFO is above 0.1 and moves toward open
                    // or closed by 0.0015 per sample, so creaks come and go gradually.
                    _creakGate += ((_creakLfo > 0.1f ? 1f : 0f) - _creakGate) * 0.0015f;
                    float fm = (680f + 380f * _creakLfo) * (0.7f + 0.3f * pitch);
                    _creakPhase += fm * dt;
                    if (_creakPhase > 1f) _creakPhase -= 1f;
                    // 톱니와 사인을 섞은 삐걱임
                    creak = ((_creakPhase * 2f - 1f) * 0.5f + Mathf.Sin(_creakPhase * 6.28318530718f) * 0.5f)
                          * creakGain * _creakGate * 0.35f;
                }

                // 그라인드 — 막힌 기계가 갈리는 소리(노이즈 + 밴드패스)
                _grindSway = (_grindSway + 0.004f) % 6.28318530718f;
                // The sway advances 0.004 rad per sample, about 30 Hz at 48 kHz, and wraps at 2π.
                // The grind filter runs only while jam exceeds 0.01, so its state holds between
                // jams.
                float grind = _j > 0.01f ? _grind.Process(_rng.Next()) * _j * 1.4f * (0.6f + 0.4f * Mathf.Sin(_grindSway)) : 0f;

                mono[i] = (tick + creak + grind) * _a;
            }
        }
    }
}
