/*
 * Synthesizes a slowly changing score into the mono buffer that the base layer requests on the
 * audio thread. The main thread only writes volatile targets through Set, TriggerCoda and
 * ResetCoda. Each Generate call first eases private copies toward those targets and consumes the
 * coda flags. It then runs block-length timers that schedule pad chords, melody and dissonance
 * notes, coda steps and the drone by setting voice targets. The voices are rendered with linear
 * amplitude ramps, summed, and passed through one low-pass filter whose cutoff follows brightness.
 */
using UnityEngine;

namespace LastRide.Audio
{
    /// <summary>
    /// Generative minor-key music: minor chord progression (Am–F–C–G),
    /// random melody from the scale, dissonance from chaos, brightness from speed,
    /// a low drone, and a victory coda.
    /// </summary>
    public sealed class MusicLayer : ProceduralLayer
    {
        // write sides (main thread)
        volatile float _pad, _melody, _dissonance, _bright, _drone, _chordSeconds = 9f;
        /// <summary>
        /// One-shot flags handed to the audio thread; the next Generate call clears them, and a
        /// reset is handled before a request in the same block.
        /// </summary>
        volatile bool _codaRequest, _codaReset;
        volatile float _codaLevel = 0.6f;

        /// <summary>
        /// Values are targets only; Generate eases toward them each block, and chordSeconds takes
        /// effect at the next chord change, floored at 3 s.
        /// </summary>
        public void Set(float pad, float melody, float dissonance, float brightness01, float drone, float chordSeconds)
        {
            _pad = pad; _melody = melody; _dissonance = dissonance; _bright = brightness01; _drone = drone;
            _chordSeconds = chordSeconds;
        }
        /// <summary>
        /// Ignored while a coda is already running; the level is latched only when a coda starts.
        /// </summary>
        public void TriggerCoda(float level) { _codaLevel = level; _codaRequest = true; }
        public void ResetCoda() { _codaReset = true; }   // a new run ends a victory coda

        /// <summary>Current chord index (main thread), for color reactions.</summary>
        public int ChordIndex => _chordIdx;
        /// <summary>
        /// Reads a flag that the audio thread writes, so it can lag by one block.
        /// </summary>
        public bool CodaActive => _coda;

        // Voice bank
        struct Voice
        {
            /// <summary>
            /// atk and rel are the seconds a full 0-to-1 ramp would take, not the time to reach
            /// tgt; hold counts down while a note sounds, and values of 1e8 or more mean held until
            /// released.
            /// </summary>
            public float hz, amp, tgt, atk, rel, hold;
            public float p1, p2;      // phases
            public int kind;          // 0 pad, 1 melody, 2 dissonance, 3 coda, 4 drone
        }
        /// <summary>
        /// Index layout: 0–3 pad bank A, 4–7 pad bank B, 8–9 melody, 10–11 dissonance, 12–17 coda
        /// (one per CodaNotes entry), 18 drone; OnInit, the hold loop and the pad layer gain all
        /// rely on these ranges.
        /// </summary>
        const int PadA = 0, PadB = 4, Mel = 8, Dis = 10, CodaV = 12, Drone = 18, VoiceCount = 19;
        readonly Voice[] _v = new Voice[VoiceCount];

        /// <summary>
        /// MIDI note numbers, four per chord; the first entry is the bass note and gets the larger
        /// amplitude.
        /// </summary>
        static readonly int[][] Chords =
        {
            new[] { 45, 57, 60, 64 }, // Am
            new[] { 41, 57, 60, 65 }, // F
            new[] { 48, 55, 60, 64 }, // C
            new[] { 43, 55, 59, 62 }, // G
        };
        /// <summary>
        /// Pitch class of each chord's root, parallel to Chords, used to place dissonance intervals
        /// relative to the current chord.
        /// </summary>
        static readonly int[] ChordRootPc = { 9, 5, 0, 7 };
        static readonly int[] MelodyScale = { 67, 69, 72, 74, 76, 79, 81, 84 };
        static readonly int[] DissIntervals = { 1, 6, 8, 13, 11 };

        /// <summary>
        /// _chordIdx starts at -1 so that the first chord change wraps it to 0.
        /// </summary>
        int _chordIdx = -1, _melIdx = 3;
        ProcAudio.Rng _rng;
        ProcAudio.Biquad _lp;
        /// <summary>
        /// Audio-thread copies of the volatile targets, smoothed once per block.
        /// </summary>
        float _pa, _me, _di, _br, _dr;
        float _chordTimer, _melTimer, _disTimer;
        bool _bankB;
        bool _coda;
        float _codaT, _codaLevelNow = 0.6f;
        int _codaStep;
        /// <summary>
        /// Start times in seconds after the coda begins, parallel to CodaNotes.
        /// </summary>
        static readonly float[] CodaTimes = { 0f, 3f, 6f, 9.5f, 13f, 17f };
        static readonly int[] CodaNotes = { 48, 55, 60, 64, 67, 74 };

        public int ActiveVoices { get; private set; }

        /// <summary>
        /// Init calls this before setting the ready flag, so it completes before the first Generate
        /// call.
        /// </summary>
        protected override void OnInit()
        {
            // A fixed seed repeats the same note choices after every Init.
            _rng = new ProcAudio.Rng(0x5EED1234u);
            for (int i = 0; i < VoiceCount; i++)
            {
                _v[i].kind = i >= Drone ? 4 : (i >= CodaV ? 3 : (i >= Dis ? 2 : (i >= Mel ? 1 : 0)));
                _v[i].hz = 110f; _v[i].atk = 3f; _v[i].rel = 3f;
            }
            // The chord timer starts at zero, so the first Generate call starts a chord; melody
            // and dissonance first wait 5 s and 6 s.
            _chordTimer = 0f;       // first chord right away
            _melTimer = 5f;
            _disTimer = 6f;
        }

        /// <summary>
        /// Triangle wave over phase 0..1: 1 at 0, -1 at 0.5, back to 1 at 1.
        /// </summary>
        static float Tri(float p) => 4f * Mathf.Abs(p - 0.5f) - 1f;

        /// <summary>
        /// Sets targets only; amplitude ramps in the mix loop, and the phase is kept, so a
        /// retriggered voice glides without a click.
        /// </summary>
        void NoteOn(int idx, float midi, float amp, float attack, float hold, float release)
        {
            ref Voice v = ref _v[idx];
            v.hz = ProcAudio.MidiToHz(midi);
            v.tgt = amp;
            v.atk = Mathf.Max(0.01f, attack);
            v.rel = Mathf.Max(0.05f, release);
            v.hold = hold;
        }
        /// <summary>
        /// Leaves rel unchanged and zeroes hold, so the hold countdown no longer touches the voice.
        /// </summary>
        void NoteOff(int idx)
        {
            _v[idx].tgt = 0f;
            _v[idx].hold = 0f;
        }
        void NoteRelease(int idx, float release)
        {
            _v[idx].tgt = 0f;
            _v[idx].rel = Mathf.Max(0.05f, release);
        }

        protected override void Generate(float[] mono, int frames)
        {
            int sr = SampleRate;
            float dt = 1f / sr;
            float blockDur = frames * dt;
            // Per-block smoothing factor; at 48000 Hz with 1024 frames, blockDur ≈ 0.0213 s and k
            // ≈ 0.053. Long blocks cap k at 1, which jumps straight to the target.
            float k = Mathf.Min(1f, 2.5f * blockDur);
            _pa += (_pad - _pa) * k;
            _me += (_melody - _me) * k;
            _di += (_dissonance - _di) * k;
            _br += (_bright - _br) * k;
            _dr += (_drone - _dr) * k;

            // coda lifecycle
            if (_codaReset) { _codaReset = false; _coda = false; _codaT = 0; _codaStep = 0; for (int i = CodaV; i < Drone; i++) NoteOff(i); }
            if (_codaRequest)
            {
                _codaRequest = false;
                // Zeroing the chord timer forces a chord change in this same block, which restarts
                // the progression position for the coda.
                if (!_coda) { _coda = true; _codaT = 0; _codaStep = 0; _codaLevelNow = _codaLevel; _chordTimer = 0f; }
            }

            // ---------- new chord (slow pad, two alternating banks = slow cross-fade) ----------
            _chordTimer -= blockDur;
            if (_chordTimer <= 0f)
            {
                _chordTimer = Mathf.Max(3f, _chordSeconds);
                // The mask wraps 3 back to 0, and turns the initial -1 into 0.
                _chordIdx = (_chordIdx + 1) & 3;
                int oldBase = _bankB ? PadB : PadA;
                _bankB = !_bankB;
                int newBase = _bankB ? PadB : PadA;
                int[] ch = Chords[_chordIdx];
                // For 9 s chords, attack is 4.05 s and release 5.4 s, so the old bank is still
                // fading while the new one rises. A 0.25 target takes 0.25 × 4.05 ≈ 1 s to reach.
                float attack = _chordTimer * 0.45f;
                float release = _chordTimer * 0.6f;
                for (int n = 0; n < 4; n++)
                {
                    // old bank release
                    NoteRelease(oldBase + n, release);
                    // Bass note at 0.30, upper notes at 0.20, each scaled by a random 0.85–1.15.
                    float amp = (n == 0 ? 0.30f : 0.20f) * (0.85f + 0.30f * _rng.Next01());
                    // A hold of 1e9 keeps the pad sounding until the next chord change releases
                    // this bank.
                    NoteOn(newBase + n, ch[n], amp, attack, 1e9f, release);
                }
            }

            // ---------- melody notes (random from scale, sparse when calm) ----------
            _melTimer -= blockDur;
            if (_melTimer <= 0f)
            {
                // The mean gap runs from 16 s at melody 0 to 3.5 s at melody 1, and a random
                // factor of 0.6–1.4 is then applied; the timer restarts even when no note is
                // played.
                float mean = Mathf.Lerp(16f, 3.5f, Mathf.Clamp01(_me));
                _melTimer = mean * (0.6f + 0.8f * _rng.Next01());
                // Play probability rises from 0.3 to 0.9 with melody level; below 0.03 no note is
                // played.
                if (_me > 0.03f && _rng.Next01() < Mathf.Lerp(0.3f, 0.9f, Mathf.Clamp01(_me)))
                {
                    // Next() spans -1..1, so the step rounds to -2..+2 scale degrees, clamped to
                    // the 8-note scale.
                    _melIdx = Mathf.Clamp(_melIdx + Mathf.RoundToInt(_rng.Next() * 2.2f), 0, MelodyScale.Length - 1);
                    // alternate between two lead voices so notes can overlap
                    int vi = (_v[Mel].amp <= _v[Mel + 1].amp) ? Mel : Mel + 1;
                    // Amplitude 0.17–0.34, fast 0.04 s attack, 0.5–2 s hold, then a 3.2 s release.
                    NoteOn(vi, MelodyScale[_melIdx], 0.34f * Mathf.Lerp(0.5f, 1.0f, _me), 0.04f, 0.5f + 1.5f * _rng.Next01(), 3.2f);
                }
            }

            // ---------- dissonance notes ----------
            _disTimer -= blockDur;
            if (_disTimer <= 0f)
            {
                float t = Mathf.Clamp01(_di);
                _disTimer = Mathf.Lerp(16f, 3.5f, t) * (0.6f + 0.8f * _rng.Next01());
                if (t > 0.03f)
                {
                    int chordRoot = ChordRootPc[Mathf.Max(0, _chordIdx)];
                    // The modulo keeps the index inside the five intervals.
                    int interval = DissIntervals[(int)(_rng.Next01() * DissIntervals.Length) % DissIntervals.Length];
                    // Example: chord F (pitch class 5), interval 6 and octave 0 give MIDI 60 + 5 +
                    // 6 = 71.
                    int root = 60 + (int)(_rng.Next01() * 2f) * 12;    // middle C or one octave up
                    int vi = (_v[Dis].amp <= _v[Dis + 1].amp) ? Dis : Dis + 1;
                    NoteOn(vi, root + chordRoot + interval, 0.22f * Mathf.Lerp(0.5f, 1.0f, t), 2.5f, 3f + 5f * _rng.Next01(), 4f);
                }
            }

            // ---------- victory coda: slow rising glockenspiel arpeggio ----------
            if (_coda)
            {
                _codaT += blockDur;
                // A while loop so that one long block can start several due steps; at 6 s, steps
                // 0, 1 and 2 have all fired.
                while (_codaStep < CodaNotes.Length && _codaT >= CodaTimes[_codaStep])
                {
                    // Level is 0.20 × the latched coda level, 0.8 times that for the top two
                    // notes. Hold 1e9 keeps every note until ResetCoda.
                    NoteOn(CodaV + _codaStep, CodaNotes[_codaStep], 0.20f * _codaLevelNow * (_codaStep >= 4 ? 0.8f : 1f), 3.5f, 1e9f, 6f);
                    _codaStep++;
                }
            }

            // ---------- drone ----------
            _v[Drone].tgt = 0.35f * _dr;
            // MIDI 33 is 55 Hz; the drone's settings are rewritten every block, and only its
            // target follows the drone level.
            _v[Drone].hz = ProcAudio.MidiToHz(33f);
            _v[Drone].atk = 4f; _v[Drone].rel = 4f; _v[Drone].hold = 1e9f;
            // hold timers of melody, dissonance and coda voices
            for (int i = Mel; i < Drone; i++)
            {
                // Skips held voices (hold ≥ 1e8) and silent ones, so a hold counts down only while
                // its note is sounding.
                if (_v[i].hold < 1e8f && _v[i].tgt > 0)
                {
                    _v[i].hold -= blockDur;
                    if (_v[i].hold <= 0) _v[i].tgt = 0f;
                }
            }

            // ---------- master brightness filter (speed) ----------
            float cut = Mathf.Lerp(380f, 4200f, Mathf.Clamp01(_br));
            // Cutoff runs from 380 Hz at brightness 0 to 4200 Hz at 1; the filter state survives
            // re-tuning each block.
            _lp.Set(ProcAudio.BiquadType.LowPass, cut, 0.6f, sr);

            // ---------- mix voices ----------
            float padNow = _coda ? Mathf.Max(_pa, 0f) : _pa;
            int active = 0;
            // Voices add into the buffer, so it is cleared first.
            for (int n = 0; n < frames; n++) mono[n] = 0f;
            for (int vi = 0; vi < VoiceCount; vi++)
            {
                ref Voice v = ref _v[vi];
                // Silent voices with no target are skipped and not counted in ActiveVoices.
                if (v.amp < 1e-5f && v.tgt <= 0f) continue;
                active++;
                float aStep = dt / v.atk, rStep = dt / v.rel;
                float layer = vi < Mel ? padNow : 1f;
                // The second oscillator is detuned by 0.6% for the drone and 0.35% for the other
                // voices; on the 55 Hz drone that beats at about 0.33 Hz.
                float hz = v.hz, hzR = v.hz * (v.kind == 4 ? 1.006f : 1.0035f);
                float inc = hz * dt, incR = hzR * dt;
                float amp = v.amp, tgt = v.tgt;
                float a1 = v.p1, a2 = v.p2;
                int kind = v.kind;
                for (int n = 0; n < frames; n++)
                {
                    if (amp < tgt) { amp += aStep; if (amp > tgt) amp = tgt; }
                    else if (amp > tgt) { amp -= rStep; if (amp < tgt) amp = tgt; }
                    a1 += inc; if (a1 >= 1f) a1 -= 1f;
                    a2 += incR; if (a2 >= 1f) a2 -= 1f;
                    float s;
                    switch (kind)
                    {
                        case 0: // pad: fundamental + detuned (kept low, no fizz)
                            s = Tri(a1) * 0.55f + Tri(a2) * 0.45f;
                            break;
                        case 1: // melody lead: soft sine
                            s = Mathf.Sin(a1 * Mathf.PI * 2f) * 0.75f + Mathf.Sin(a1 * Mathf.PI * 4f) * 0.14f + Tri(a2) * 0.1f;
                            break;
                        case 2: // dissonance: mellow, cello-like
                            s = Mathf.Sin(a1 * Mathf.PI * 2f) * 0.7f + Tri(a2) * 0.3f;
                            break;
                        case 3: // glockenspiel coda: sine + soft 2nd/3rd partials
                            s = Mathf.Sin(a1 * Mathf.PI * 2f) * 0.65f + Mathf.Sin(a1 * Mathf.PI * 4f) * 0.22f + Mathf.Sin(a1 * Mathf.PI * 6f) * 0.10f + Tri(a2) * 0.15f;
                            break;
                        default: // drone: sine-ish
                            s = Mathf.Sin(a1 * Mathf.PI * 2f) * 0.7f + Mathf.Sin(a2 * Mathf.PI * 2f) * 0.5f;
                            break;
                    }
                    mono[n] += s * amp * layer;
                }
                // Writing amplitude and phases back keeps every voice continuous across blocks.
                v.amp = amp; v.p1 = a1; v.p2 = a2;
            }
            ActiveVoices = active;

            // ---------- master filter (speed brightness) ----------
            for (int n = 0; n < frames; n++) mono[n] = _lp.Process(mono[n]);
        }
    }
}
