// Stand-in engine part (not Unity): advances AudioSources each frame and, when a WAV is open, mixes them into it at 48000 Hz stereo.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class AudioEngine
    {
        internal const int SampleRate = 48000;
        const int Channels = 2;
        internal static readonly List<AudioSource> sources = new List<AudioSource>();
        internal static readonly List<AudioListener> listeners = new List<AudioListener>();
        static double _acc;
        static BinaryWriter _wav;
        static float[] _mix = new float[0], _buf = new float[0];
        static byte[] _pcm = new byte[0];
        static readonly Dictionary<Type, MethodInfo> _filters = new Dictionary<Type, MethodInfo>();
        static readonly object[] _args = new object[2];

        public static void OpenWav(string path)
        {
            CloseWav();
            _wav = new BinaryWriter(File.Create(path));
            WriteHeader(0);
        }

        public static void CloseWav()
        {
            if (_wav == null) return;
            long data = _wav.BaseStream.Length - 44;
            _wav.Seek(0, SeekOrigin.Begin);
            WriteHeader((int)data);
            _wav.Dispose();
            _wav = null;
        }

        static void WriteHeader(int dataBytes)
        {
            var w = _wav;
            w.Write("RIFF"u8); w.Write(36 + dataBytes); w.Write("WAVEfmt "u8);
            w.Write(16); w.Write((short)1); w.Write((short)Channels); w.Write(SampleRate);
            w.Write(SampleRate * Channels * 2); w.Write((short)(Channels * 2)); w.Write((short)16);
            w.Write("data"u8); w.Write(dataBytes);
        }

        internal static void EngineReset()
        {
            sources.Clear();
            listeners.Clear();
            _acc = 0;
        }

        internal static void EngineMixFrame(float unscaledDelta)
        {
            _acc += unscaledDelta * (double)SampleRate;
            int n = (int)_acc;
            _acc -= n;
            if (n <= 0) return;
            bool write = _wav != null;
            if (write)
            {
                if (_mix.Length != n * Channels) { _mix = new float[n * Channels]; _buf = new float[n * Channels]; }
                Array.Clear(_mix);
            }
            // Only the filters run game code that may add or remove sources, so only a written mix iterates a copy.
            IReadOnlyList<AudioSource> list = write ? sources.ToArray() : sources;
            for (int j = 0; j < list.Count; j++)
            {
                var s = list[j];
                if (!s.isPlaying) continue;
                if (write) Array.Clear(_buf);
                if (!Render(s.main, n, s.pitch, s.loop, write)) s.main = null;
                if (!write) continue;
                Filter(s.gameObject, _buf);
                var g = s.outputAudioMixerGroup;
                // Unlike Unity, which attenuates and pans by spatialBlend and the distance to the
                // listener, the gain here is only the source volume times its mixer group chain.
                float gain = s.volume * (g != null && g.audioMixer != null ? g.audioMixer.Gain(g) : 1f);
                for (int i = 0; i < _mix.Length; i++) _mix[i] += _buf[i] * gain;
            }
            if (!write) return;
            var listener = listeners.Find(l => l.isActiveAndEnabled);
            if (listener == null) Array.Clear(_mix);
            else Filter(listener.gameObject, _mix);
            if (_pcm.Length != _mix.Length * 2) _pcm = new byte[_mix.Length * 2];
            for (int i = 0; i < _mix.Length; i++)
            {
                short v = (short)Math.Round(Math.Clamp(_mix[i], -1f, 1f) * 32767f);
                _pcm[2 * i] = (byte)v;
                _pcm[2 * i + 1] = (byte)(v >> 8);
            }
            _wav.Write(_pcm);
        }

        // Adds n frames of the voice (linear interpolation at its pitch) to _buf; false once a non-looping clip has ended.
        static bool Render(AudioSource.Voice v, int n, float pitch, bool loop, bool write)
        {
            var c = v.clip;
            if (c == null || c.samples == 0) return false;
            double step = Math.Max(0f, pitch) * c.frequency / SampleRate;
            int len = c.samples, ch = c.channels;
            if (!write) v.pos += step * n;
            else for (int i = 0; i < n; i++)
            {
                if (v.pos >= len) { if (!loop) return false; v.pos %= len; }
                int a = (int)v.pos, b = a + 1 < len ? a + 1 : loop ? 0 : a;
                float f = (float)(v.pos - a);
                for (int k = 0; k < Channels; k++)
                {
                    int sc = Math.Min(k, ch - 1);
                    float s0 = c.data[a * ch + sc], s1 = c.data[b * ch + sc];
                    _buf[i * Channels + k] += s0 + (s1 - s0) * f;
                }
                v.pos += step;
            }
            if (v.pos >= len) { if (!loop) return false; v.pos %= len; }
            return true;
        }

        // Runs OnAudioFilterRead(float[], int) of the enabled MonoBehaviours on the object over buf, in component order.
        static void Filter(GameObject go, float[] buf)
        {
            // Unlike Unity, which calls OnAudioFilterRead on its audio thread, this calls it on
            // the frame's thread, and only while a WAV is being written.
            foreach (var mb in go.GetComponents<MonoBehaviour>())
            {
                if (!mb.enabled) continue;
                var t = mb.GetType();
                if (!_filters.TryGetValue(t, out var m))
                {
                    for (var k = t; m == null && k != null && k != typeof(MonoBehaviour); k = k.BaseType)
                        m = k.GetMethod("OnAudioFilterRead", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                            null, new[] { typeof(float[]), typeof(int) }, null);
                    _filters[t] = m;
                }
                if (m == null) continue;
                _args[0] = buf; _args[1] = Channels;
                m.Invoke(mb, _args);
            }
        }
    }
}
