using UnityEngine;

namespace LastRide.Audio
{
    /// <summary>
    /// One procedurally generated layer. An AudioSource plays a silent loop whose
    /// OnAudioFilterRead replaces the buffer with generated, limited sample data.
    /// The per-layer limiter bounds audible peaks using the threshold passed to Init.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public abstract class ProceduralLayer : MonoBehaviour
    {
        AudioSource _source;
        volatile float _targetGain;
        float _gain;
        volatile bool _ready;
        float _lastSample;
        volatile float _limitThreshold = 0.8f;
        /// <summary>
        /// The buffer only ever grows, to the largest block seen.
        /// </summary>
        float[] _mono = new float[4096];

        protected int SampleRate { get; private set; }
        protected int Channels { get; private set; }

        /// <summary>Main-thread setter (0..1).</summary>
        public float Gain { get => _targetGain; set => _targetGain = Mathf.Clamp01(value); }
        public AudioSource Source => _source;
        public float Peak { get; private set; }      // max |sample| (post gain+limit) this block
        public float Rms { get; private set; }       // block RMS
        public float MaxPeak { get; private set; }   // max peak since ResetStats
        public float MaxStep { get; private set; }   // max |new - old| sample step since ResetStats

        public void ResetStats() { MaxPeak = 0; MaxStep = 0; }

        public void Init(UnityEngine.Audio.AudioMixerGroup group, float limitThreshold)
        {
            SampleRate = ProcAudio.SampleRate;
            _limitThreshold = limitThreshold;
            _source = GetComponent<AudioSource>();
            _source.clip = ProcAudio.SilentLoop;
            _source.loop = true;
            _source.playOnAwake = false;
            _source.spatialBlend = 0f;
            _source.outputAudioMixerGroup = group;
            OnInit();
            // _ready is set after OnInit so the audio thread never runs Generate on uninitialised
            // state. Play comes last.
            _ready = true;
            _source.Play();
        }

        protected virtual void OnInit() { }

        /// <summary>Fill mono[0..frames) with analytic sample values (audio thread).</summary>
        protected abstract void Generate(float[] mono, int frames);

        void OnAudioFilterRead(float[] data, int channels)
        {
            if (!_ready) return;
            Channels = channels;
            int frames = data.Length / channels;
            // Reallocates only when a block is larger than any seen before.
            if (_mono.Length < frames) _mono = new float[frames];

            Generate(_mono, frames);

            float target = _targetGain;
            float g = _gain;
            float th = _limitThreshold;
            // A full 0→1 gain change takes 30 ms. At 48000 Hz the step is about 0.00069 per
            // sample.
            float step = 1f / (0.03f * SampleRate); // 30 ms gain ramp
            float pk = 0f, sq = 0f, ms = 0f, prev = _lastSample;
            for (int n = 0; n < frames; n++)
            {
                if (g < target) { g += step; if (g > target) g = target; }
                else if (g > target) { g -= step; if (g < target) g = target; }

                // Gain is applied before the limiter, so the limiter bounds the final output at
                // any gain.
                float s = ProcAudio.Limit(_mono[n] * g, th);
                if (float.IsNaN(s)) s = 0f;

                int baseIdx = n * channels;
                // The same mono sample goes to every channel.
                for (int c = 0; c < channels; c++) data[baseIdx + c] = s;

                float a = s < 0 ? -s : s;
                if (a > pk) pk = a;
                sq += s * s;
                // prev starts from the previous block's last sample, so jumps across block
                // boundaries count toward MaxStep.
                float d = s - prev; if (d < 0) d = -d;
                if (d > ms) ms = d;
                prev = s;
            }
            _lastSample = prev;
            _gain = g;
            Peak = pk;
            // Max(1, frames) avoids dividing by zero on an empty block.
            Rms = Mathf.Sqrt(sq / Mathf.Max(1, frames));
            if (pk > MaxPeak) MaxPeak = pk;
            if (ms > MaxStep) MaxStep = ms;
        }
    }
}
