// Stand-in for Unity's UnityEngine.AudioSource, AudioListener and AudioSettings (not the engine): played by AudioEngine.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        // One playing clip: the source's own clip or a PlayOneShot voice.
        internal sealed class Voice { public AudioClip clip; public double pos; public float scale = 1f; }

        AudioClip _clip;
        float _volume = 1f;
        internal Voice main;
        internal readonly List<Voice> shots = new List<Voice>();

        public AudioClip clip { get => _clip; set { if (_clip != value) { _clip = value; main = null; } } }
        public float volume { get => _volume; set => _volume = Mathf.Clamp01(value); }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying => (main != null || shots.Count > 0) && isActiveAndEnabled;

        public float time
        {
            get => main != null && _clip != null ? (float)(main.pos / _clip.frequency) : 0f;
            set { if (main != null && _clip != null) main.pos = Mathf.Clamp(value, 0f, _clip.length) * (double)_clip.frequency; }
        }

        public void Play()
        {
            main = _clip != null ? new Voice { clip = _clip } : null;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip != null) shots.Add(new Voice { clip = clip, scale = volumeScale });
        }

        public void Stop() { main = null; shots.Clear(); }

        internal override void EngineAttach() { base.EngineAttach(); AudioEngine.sources.Add(this); }
        internal override void EngineDetach() { AudioEngine.sources.Remove(this); base.EngineDetach(); }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public static class AudioSettings
    {
        public static int outputSampleRate => AudioEngine.SampleRate;
        public static double dspTime => AudioEngine.mixedFrames / (double)AudioEngine.SampleRate;
    }
}
