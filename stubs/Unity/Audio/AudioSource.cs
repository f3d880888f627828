// Stand-in for Unity's UnityEngine.AudioSource, AudioListener and AudioSettings (not the engine): played by AudioEngine.
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        // The playing clip and its read position in sample frames.
        internal sealed class Voice { public AudioClip clip; public double pos; }

        AudioClip _clip;
        float _volume = 1f;
        internal Voice main;

        public AudioClip clip { get => _clip; set { if (_clip != value) { _clip = value; main = null; } } }
        public float volume { get => _volume; set => _volume = Mathf.Clamp01(value); }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        /// <summary>
        /// Stored only: AudioEngine never reads it, so sources stay 2D, unlike Unity's distance
        /// attenuation.
        /// </summary>
        public float spatialBlend { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying => main != null && isActiveAndEnabled;

        public float time
        {
            get => main != null && _clip != null ? (float)(main.pos / _clip.frequency) : 0f;
            set { if (main != null && _clip != null) main.pos = Mathf.Clamp(value, 0f, _clip.length) * (double)_clip.frequency; }
        }

        public void Play()
        {
            main = _clip != null ? new Voice { clip = _clip } : null;
        }

        public void Stop() { main = null; }

        internal override void EngineAttach() { base.EngineAttach(); AudioEngine.sources.Add(this); }
        internal override void EngineDetach() { AudioEngine.sources.Remove(this); base.EngineDetach(); }
    }

    public sealed class AudioListener : Behaviour
    {
        internal override void EngineAttach() { base.EngineAttach(); AudioEngine.listeners.Add(this); }
        internal override void EngineDetach() { AudioEngine.listeners.Remove(this); base.EngineDetach(); }
    }

    public static class AudioSettings
    {
        public static int outputSampleRate => AudioEngine.SampleRate;
    }
}
