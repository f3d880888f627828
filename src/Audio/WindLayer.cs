using UnityEngine;

namespace LastRide.Audio
{
    /// <summary>
    /// Wind, derived from the same <c>windStrength</c> the gust system produces, so the audio and
    /// the mechanic are driven by one number.
    ///
    /// Two bands: a LOW-PASS rumble whose cutoff opens with the wind, and a BAND-PASS howl whose
    /// center and amplitude rise with the wind and sway on a slow LFO. Gusts brighten and lift
    /// both. In the van everything is low-passed toward the in-van cutoff and scaled by the
    /// in-van gain.
    /// </summary>
    public sealed class WindLayer : ProceduralLayer
    {
        // Config, pushed from the director each frame.
        volatile float _wind;      // 0..~1.3 (windStrength / windFullAt)
        /// <summary>
        /// The values Set writes are volatile and are read once at the top of Generate, so one
        /// block works from a single snapshot.
        /// </summary>
        volatile float _gust;      // 0..1 strongest active gust strength
        volatile float _muffle;    // 0 outdoors .. 1 in-van (smoothed by the director)
        volatile float _inVanCutoff = 450f;
        volatile float _floor = 0.12f;
        volatile float _inVanGain = 0.6f;

        public void Set(float wind01, float gust01, float muffle01, float floor, float inVanGain, float inVanCutoff)
        {
            _wind = wind01; _gust = gust01; _muffle = muffle01;
            _floor = floor; _inVanGain = inVanGain; _inVanCutoff = inVanCutoff;
        }

        ProcAudio.PinkNoise _n1, _n2;
        ProcAudio.Biquad _low, _howl, _mufflef;
        float _w, _g, _m;          // smoothed params
        float _lfoA, _lfoB;
        int _coefCounter;

        protected override void OnInit()
        {
            _n1 = new ProcAudio.PinkNoise(0x1234567);
            // Two different seeds keep the rumble and howl noise uncorrelated.
            _n2 = new ProcAudio.PinkNoise(0x9E3779B9);
            _lfoB = 1.7f;
        }

        protected override void Generate(float[] mono, int frames)
        {
            int sr = SampleRate;
            float wT = _wind, gT = _gust, mT = _muffle;
            float floor = _floor, inVanGain = _inVanGain, inVanCutoff = _inVanCutoff;

            // Param smoothing (~250 ms) so state changes feel continuous.
            float dt = 1f / sr;
            // Per-block smoothing factor: 1024 frames at 48 kHz gives about 0.085 per block for
            // wind and muffle and 0.26 for gusts. It is capped at 1 for very large blocks.
            float sw = Mathf.Min(1f, 4f * frames * dt);
            float sg = Mathf.Min(1f, 12f * frames * dt);
            _w += (wT - _w) * sw;
            _g += (gT - _g) * sg;
            _m += (mT - _m) * sw;

            float wind = Mathf.Clamp(_w, 0f, 1.3f);
            // With floor 0.12 and wind 0.25 the gain is 0.12 + 0.88 × 0.5 = 0.56, and a full gust
            // multiplies it by 1.6.
            float laneGain = (floor + (1f - floor) * Mathf.Sqrt(Mathf.Clamp01(wind))) * (1f + 0.6f * _g);
            // In-van: the whole bed comes down by the in-van gain.
            laneGain *= Mathf.Lerp(1f, inVanGain, _m);

            // Per-block target coefficients for the three filters.
            float lfoAval = 0.5f + 0.5f * Mathf.Sin(_lfoA * 2f * Mathf.PI);
            float lowCut = Mathf.Lerp(90f, 380f, wind) * Mathf.Lerp(1f, 0.55f, _m);
            float howlCut = Mathf.Lerp(380f, 900f, wind) * (0.8f + 0.5f * lfoAval) * (1f + 0.9f * _g);
            howlCut *= Mathf.Lerp(1f, 0.4f, _m); // in-van: the howl is pulled down
            float howlQ = Mathf.Lerp(1.2f, 3.2f, wind);
            _low.Set(ProcAudio.BiquadType.LowPass, lowCut, 0.70f, sr);
            _howl.Set(ProcAudio.BiquadType.BandPass, howlCut, howlQ, sr);
            // 8 kHz outdoors leaves the muffle filter mostly open; in the van it closes toward
            // inVanCutoff.
            _mufflef.Set(ProcAudio.BiquadType.LowPass, Mathf.Lerp(8000f, inVanCutoff, _m), 0.7f, sr);

            float howlAmp = Mathf.Lerp(0.20f, 1.10f, wind) * (0.55f + 0.45f * lfoAval) * (1f + 0.7f * _g);

            // Drift LFOs once per block (modulating the filter coefficients per sample would thrash biquads).
            float lowMod = 1f;
            // LFO phases stay within 0..1.
            _lfoA += frames * dt * 0.11f; if (_lfoA > 1f) _lfoA -= 1f;
            _lfoB += frames * dt * 0.27f; if (_lfoB > 1f) _lfoB -= 1f;

            for (int i = 0; i < frames; i++)
            {
                float low = _low.Process(_n1.Next()) * lowMod;
                float howl = _howl.Process(_n2.Next()) * howlAmp * 2.2f;
                mono[i] = _mufflef.Process((low * 2.6f + howl) * laneGain) * 0.8f;
            }
        }
    }

    /// <summary>
    /// Each source and layer is routed to the mixer group of its bus; log ducking targets Music and
    /// Ambience.
    /// </summary>
    public enum AudioBus { Master, Music, SFX, Ambience, Voice }
}
