/*
 * Synthesizes a vehicle from three parts: an engine tone whose frequency ramps toward a target set
 * by speed and throttle, wheel noise that grows with speed, and high-passed hiss scaled by ice.
 * Set's targets are eased once per buffer, then the per-sample loop mixes the body and wheel
 * parts.
 */
using UnityEngine;

namespace LastRide.Audio
{
    /// <summary>
    /// 차량 — ① 엔진(회전수 램프·떨림) ② 속력에 따른 바퀴 소리 ③ 얼음 위 고역 잡음.
    /// </summary>
    public sealed class EngineLayer : ProceduralLayer
    {
        ProcAudio.Rng _rng;
        ProcAudio.PinkNoise _wheel;
        ProcAudio.Biquad _body;
        ProcAudio.Biquad _wheelLp;
        ProcAudio.Biquad _iceHp;

        volatile float _speed01;
        volatile float _throttle;
        volatile bool _running;
        volatile float _ice;
        volatile float _deep;

        volatile float _idleHz = 34f;
        volatile float _maxHz = 88f;
        volatile float _up = 45f;
        volatile float _down = 14f;
        volatile float _wheelGain = 0.5f;
        float _hz;
        float _phase, _wobble;
        float _spd, _thr, _ice1, _deep1;

        public void Set(bool running, float speed01, float throttle01, float ice01, float deep01,
            float idleHz, float maxHz, float revUp, float revDown, float wheelGain)
        {
            _running = running; _speed01 = speed01; _throttle = throttle01; _ice = ice01; _deep = deep01;
            _idleHz = idleHz; _maxHz = maxHz; _up = revUp; _down = revDown; _wheelGain = wheelGain;
        }

        protected override void OnInit()
        {
            _rng = new ProcAudio.Rng(0xE9915u);
            _wheel = new ProcAudio.PinkNoise(0x77AA55u);
        }

        protected override void Generate(float[] mono, int frames)
        {
            int sr = SampleRate;
            float dt = 1f / sr;
            float chunk = frames * dt;
            // All four inputs ease by 6 times the buffer length per buffer, capped at 1.
            float smooth = Mathf.Min(1f, 6f * chunk);
            _spd += (_speed01 - _spd) * smooth;
            _thr += (_throttle - _thr) * smooth;
            _ice1 += (_ice - _ice1) * smooth;
            _deep1 += (_deep - _deep1) * smooth;

            // 회전수를 목표 쪽으로 램프한다(관성)
            float idle = _idleHz;
            float maxHz = _maxHz;
            // Example: idle 34, max 88, speed 0.5 and throttle 0.4 give 34 + 54 × 0.6 = 66.4 Hz;
            // when not running the target is 0.
            float target = _running ? Mathf.Lerp(idle, maxHz, Mathf.Clamp01(_spd + 0.25f * _thr)) : 0f;
            // Rises at revUp Hz per second. It falls at revUp while running but at revDown once
            // stopped, so with the defaults (45 vs 14) shutdown winds down more slowly.
            if (_hz < target) _hz = Mathf.Min(target, _hz + _up * chunk);
            else _hz = Mathf.Max(target, _hz - (_running ? _up : _down) * chunk);

            // Below idle the body fades with the square of hz/idle, so half idle gives 0.25;
            // Max(1, idle) avoids dividing by zero.
            float rev = Mathf.Clamp01(_hz / Mathf.Max(1f, idle));
            rev = rev * rev; // 아이들 아래로 떨어지면 몸체 음량이 준다
            float throb = 0.7f + 0.3f * _thr;
            _body.Set(ProcAudio.BiquadType.LowPass, 160f + 260f * _spd + 120f * _thr, 0.9f, sr);
            _wheelLp.Set(ProcAudio.BiquadType.LowPass, Mathf.Lerp(900f, 350f, _deep1) + 500f * _spd, 0.7f, sr);
            _iceHp.Set(ProcAudio.BiquadType.HighPass, 2500f, 0.8f, sr);
            // The 1.2 exponent keeps wheel noise quieter at low speed than a linear curve would.
            float wheelAmt = _wheelGain * Mathf.Pow(_spd, 1.2f) * (1f - 0.35f * _deep1); // 깊을수록 작고 먹먹하게
            float iceAmt = _ice1 * _spd * 0.35f * _wheelGain;

            for (int i = 0; i < frames; i++)
            {
                // 느린 무작위로 회전수를 ±1.2% 떨게
                _wobble += (_rng.Next() - _wobble) * 0.0006f;
                // Frequency is recomputed every sample, so the phase accumulator stays continuous
                // while hz changes.
                float hz = _hz * (1f + 0.012f * _wobble);
                _phase += hz * dt;
                if (_phase >= 1f) _phase -= 1f;
                // 톱니 + 삼각파 + 2배 사인 합성
                float p = _phase;
                float tri = p < 0.5f ? p * 4f - 1f : 3f - p * 4f;
                float bp = p * 2f - 1f;
                // Mixes a sawtooth and a triangle, both -1..1, with a sine at twice the engine
                // frequency.
                float shape = bp * 0.55f + tri * 0.45f + Mathf.Sin(p * 4f * Mathf.PI) * 0.30f;
                float body = _body.Process(shape) * 0.9f * rev * throb;
                // 바퀴 — 속력에 따라 커지는 노이즈
                float wn = _wheel.Next();
                // Ice hiss is white noise from _rng through a 2.5 kHz high-pass; at speed 0 both
                // wheel terms are silent.
                float wheel = _wheelLp.Process(wn) * 3.0f * wheelAmt + _iceHp.Process(_rng.Next()) * iceAmt;
                mono[i] = body + wheel;
            }
        }
    }
}
