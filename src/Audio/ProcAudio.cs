/*
 * Supplies the shared DSP building blocks used by the procedural layers. It covers a cached output
 * sample rate and a shared silent clip, unit conversions, and a soft clipper that the limiter
 * builds on. It also has an envelope, an offline clip renderer, and a seeded RNG that also drives
 * the pink noise generator. One-pole and biquad filters round it out. The RNG, noise and filter
 * types are structs that carry their own state, so each copy advances independently.
 */
using UnityEngine;

namespace LastRide.Audio
{
    /// <summary>
    /// Pure DSP helpers for the procedural audio engine: RNG, noise, filters, clipping limiter,
    /// and offline clip rendering. No Unity scene dependencies.
    /// </summary>
    public static class ProcAudio
    {
        // ---------- system ----------
        static int _sr;
        /// <summary>
        /// Queries AudioSettings until it returns a positive rate, then caches it.
        /// </summary>
        public static int SampleRate => _sr <= 0 ? _sr = AudioSettings.outputSampleRate : _sr;

        static AudioClip _silence;
        public static AudioClip SilentLoop
        {
            get
            {
                // Built once on first access: 4096 frames of zeros at the output rate, meant to
                // loop under a layer's filter callback.
                if (_silence == null)
                {
                    _silence = AudioClip.Create("LR_Silence", 4096, 1, SampleRate, false);
                    _silence.SetData(new float[4096], 0);
                }
                return _silence;
            }
        }

        /// <summary>
        /// Example: -6 dB gives about 0.501.
        /// </summary>
        public static float DbToLinear(float db) => Mathf.Pow(10f, db / 20f);
        /// <summary>
        /// Levels at or below 0.0001 (-80 dB) are floored to -80.
        /// </summary>
        public static float LinearToDb(float v) => v <= 0.0001f ? -80f : 20f * Mathf.Log10(v);
        /// <summary>
        /// MIDI 69 maps to 440 Hz; each 12 steps doubles it, so 57 gives 220 Hz.
        /// </summary>
        public static float MidiToHz(float note) => 440f * Mathf.Pow(2f, (note - 69f) / 12f);

        // ---------- clipping / limiter ----------
        /// <summary>Smooth saturation; input clamped to ±3, output bounded to ±1.</summary>
        public static float SoftClip(float x)
        {
            if (x > 3f) x = 3f;
            else if (x < -3f) x = -3f;
            // At x = 3 this gives 108/108 = 1 with zero slope, so the clamp joins smoothly; at x =
            // 1 it gives 28/36 ≈ 0.78.
            return x * (27f + x * x) / (27f + 9f * x * x);
        }

        /// <summary>Linear below threshold, smooth soft-knee limit above (never exceeds 1).</summary>
        public static float Limit(float x, float threshold)
        {
            float ax = x < 0 ? -x : x;
            if (ax <= threshold) return x;
            float over = 1f - threshold;
            // The excess above threshold is scaled by 0.5/over before clipping. With threshold
            // 0.8, input 1.0 maps to SoftClip(0.5) ≈ 0.466 and y ≈ 0.893. Full saturation comes at
            // 0.8 + 6 × 0.2 = 2.0.
            float y = threshold + over * SoftClip((ax - threshold) / Mathf.Max(1e-4f, over) * 0.5f) * 1f;
            // SoftClip max is 1 => y max = threshold + over = 1
            return x < 0 ? -y : y;
        }

        // ---------- envelope ----------
        /// <summary>Attack/decay amplitude: 0..1..0, t in sec. attack=0 -> instant decay.</summary>
        public static float AttackDecay(float t, float attack, float decay)
        {
            if (t < 0f) return 0f;
            if (t < attack) return attack <= 0f ? 1f : t / attack;
            // Exponential decay with time constant decay; with attack 0.01 and decay 0.2, t = 0.21
            // gives e^-1 ≈ 0.368.
            return Mathf.Exp(-(t - attack) / Mathf.Max(1e-4f, decay));
        }

        // ---------- offline clip rendering ----------
        /// <summary>Render a normalized+faded mono clip from an analytic per-sample function.</summary>
        public static AudioClip Render(string name, float seconds, System.Func<int, int, float> sample, float peak = 0.8f, float fadeMs = 4f)
        {
            int sr = SampleRate;
            // Produces at least 16 samples, so the fades always have room.
            int n = Mathf.Max(16, Mathf.CeilToInt(seconds * sr));
            var data = new float[n];
            float m = 0f;
            for (int i = 0; i < n; i++)
            {
                float v = sample(i, sr);
                data[i] = v;
                float av = v < 0 ? -v : v;
                if (av > m) m = av;
            }
            // Scales the loudest sample to peak; for example, a peak of 0.4 with peak 0.8 gives
            // gain 2. Near-silent output is left at gain 1.
            float g = m > 1e-4f ? peak / m : 1f;
            // At 48000 Hz, 4 ms gives a 192-sample fade, capped at half the clip.
            int fade = Mathf.Min(n / 2, Mathf.Max(1, Mathf.RoundToInt(fadeMs * 0.001f * sr)));
            for (int i = 0; i < n; i++)
            {
                float env = g;
                if (i < fade) env *= i / (float)fade;
                else if (i >= n - fade) env *= (n - 1 - i) / (float)fade;
                data[i] = data[i] * env;
            }
            var clip = AudioClip.Create(name, n, 1, sr, false);
            clip.SetData(data, 0);
            return clip;
        }

        // ---------- RNG / noise ----------
        /// <summary>Tiny xorshift RNG; deterministic, audio-thread friendly.</summary>
        public struct Rng
        {
            uint _s;
            /// <summary>
            /// A zero state would stay zero forever under xorshift, so it is replaced.
            /// </summary>
            public Rng(uint seed) => _s = seed == 0 ? 2463534242u : seed;
            public float Next()
            {
                _s ^= _s << 13; _s ^= _s >> 17; _s ^= _s << 5;
                // The low 24 bits divided by 2^23, minus 1, fall in [-1, 1).
                return (_s & 0xFFFFFF) / 8388608f - 1f; // -1..1
            }
            /// <summary>
            /// Maps Next to [0, 1).
            /// </summary>
            public float Next01() => Next() * 0.5f + 0.5f;
        }

        /// <summary>Pink noise (Paul Kellett economy filter).</summary>
        public struct PinkNoise
        {
            Rng _rng;
            float _b0, _b1, _b2, _b3, _b4, _b5, _b6;
            public PinkNoise(uint seed) { _rng = new Rng(seed); _b0 = _b1 = _b2 = _b3 = _b4 = _b5 = _b6 = 0f; }
            public float Next()
            {
                float w = _rng.Next();
                _b0 = 0.99886f * _b0 + w * 0.0555179f;
                _b1 = 0.99332f * _b1 + w * 0.0750759f;
                _b2 = 0.96900f * _b2 + w * 0.1538520f;
                _b3 = 0.86650f * _b3 + w * 0.3104856f;
                _b4 = 0.55000f * _b4 + w * 0.5329522f;
                _b5 = -0.7616f * _b5 - w * 0.0168980f;
                // Sums leaky integrators with different decay rates plus a direct white term,
                // tilting the spectrum downward; 0.11 scales the sum back toward ±1.
                float p = _b0 + _b1 + _b2 + _b3 + _b4 + _b5 + _b6 + w * 0.5362f;
                _b6 = w * 0.115926f;
                return p * 0.11f;
            }
        }

        // ---------- filters ----------
        /// <summary>One-pole LP/HP. alpha = 1 - exp(-2*pi*fc/sr).</summary>
        public struct OnePoleLP
        {
            float _y;
            float _a;
            /// <summary>
            /// Cutoff is clamped to 1 Hz..0.45·sr; 1000 Hz at 48000 gives alpha ≈ 0.123.
            /// </summary>
            public void SetCutoff(float hz, int sr) => _a = 1f - Mathf.Exp(-2f * Mathf.PI * Mathf.Clamp(hz, 1f, sr * 0.45f) / sr);
            public float Process(float x) { _y += _a * (x - _y); return _y; }
            public void Reset() => _y = 0f;
        }
        public struct OnePoleHP
        {
            float _lp;
            float _a;
            public void SetCutoff(float hz, int sr) => _a = 1f - Mathf.Exp(-2f * Mathf.PI * Mathf.Clamp(hz, 1f, sr * 0.45f) / sr);
            /// <summary>
            /// High-pass output is the input minus its own low-passed copy.
            /// </summary>
            public float Process(float x) { _lp += _a * (x - _lp); return x - _lp; }
            public void Reset() => _lp = 0f;
        }

        public enum BiquadType { LowPass, HighPass, BandPass }

        /// <summary>RBJ biquad (LP / HP / Bandpass), direct form I.</summary>
        public struct Biquad
        {
            float _b0, _b1, _b2, _a1, _a2, _x1, _x2, _y1, _y2;
            public void Set(BiquadType type, float hz, float q, int sr)
            {
                // Keeps the cutoff below Nyquist and Q positive.
                hz = Mathf.Clamp(hz, 10f, sr * 0.45f);
                q = Mathf.Max(0.1f, q);
                float w0 = 2f * Mathf.PI * hz / sr;
                float cw = Mathf.Cos(w0);
                float alpha = Mathf.Sin(w0) / (2f * q);
                float a0 = 1f + alpha;
                switch (type)
                {
                    case BiquadType.LowPass:
                        _b0 = (1f - cw) * 0.5f; _b1 = 1f - cw; _b2 = (1f - cw) * 0.5f;
                        break;
                    case BiquadType.HighPass:
                        _b0 = (1f + cw) * 0.5f; _b1 = -(1f + cw); _b2 = (1f + cw) * 0.5f;
                        break;
                    default: // bandpass (constant peak gain)
                        _b0 = alpha; _b1 = 0f; _b2 = -alpha;
                        break;
                }
                _a1 = -2f * cw / a0; _a2 = (1f - alpha) / a0;
                // Normalizing by a0 lets Process omit it; the history is kept, so re-tuning
                // between blocks does not reset the filter.
                _b0 /= a0; _b1 /= a0; _b2 /= a0;
            }
            public float Process(float x)
            {
                float y = _b0 * x + _b1 * _x1 + _b2 * _x2 - _a1 * _y1 - _a2 * _y2;
                _x2 = _x1; _x1 = x; _y2 = _y1; _y1 = y;
                // If the output passes ±8 or becomes NaN, the history is cleared and silence is
                // returned, so the filter recovers instead of staying stuck.
                if (y > 8f || y < -8f || float.IsNaN(y)) { _x1 = _x2 = _y1 = _y2 = 0; return 0f; }
                return y;
            }
        }
    }
}
