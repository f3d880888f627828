// Stand-in for Unity's UnityEngine.Video.VideoPlayer (not the engine): plays a file for the duration in its MP4 header, on unscaled frame time.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }
    public enum VideoRenderMode { RenderTexture = 2 }
    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        static readonly List<VideoPlayer> _active = new List<VideoPlayer>();
        // _preparing: Prepare() has run and its outcome is not yet reported.
        bool _preparing, _startPending;
        string _error;

        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;

        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public VideoSource source { get; set; }
        public string url { get; set; }
        public VideoRenderMode renderMode { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; }
        public ushort controlledAudioTrackCount { get; set; }
        /// <summary>
        /// No frames are ever drawn into this texture; Unity's VideoPlayer renders decoded frames
        /// into it in RenderTexture mode.
        /// </summary>
        public RenderTexture targetTexture { get; set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        /// <summary>
        /// Setting time only moves the counter; Unity seeks the video to that time.
        /// </summary>
        public double time { get; set; }
        public double length { get; private set; }
        public uint width { get; private set; }
        public uint height { get; private set; }

        /// <summary>
        /// Both audio calls are empty here, so no sound is routed or played; in Unity they enable a
        /// track and send it to an AudioSource.
        /// </summary>
        public void EnableAudioTrack(ushort trackIndex, bool enabled) { }
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { }

        // Preparation reads the file at once; the outcome is reported on the next frame, as Unity prepares asynchronously.
        public void Prepare()
        {
            if (isPrepared || _preparing) return;
            _preparing = true;
            _error = null;
            try
            {
                string path = url != null && url.Contains("://") ? new Uri(url).LocalPath : url;
                if (string.IsNullOrEmpty(path) || !File.Exists(path)) _error = "Cannot read file " + url;
                else
                {
                    var (len, w, h) = Mp4Header.Read(path);
                    if (len <= 0) _error = "Not a playable MP4: " + url;
                    else { length = len; width = w; height = h; isPrepared = true; }
                }
            }
            catch (Exception e) { _error = e.Message; }
            if (!_active.Contains(this)) _active.Add(this);
        }

        public void Play()
        {
            if (isPlaying && !isPaused) return;
            isPaused = false;
            _startPending = !isPlaying;
            isPlaying = true;
            Prepare();
        }

        public void Pause() { if (isPlaying) isPaused = true; }

        public void Stop()
        {
            isPlaying = isPaused = isPrepared = _preparing = _startPending = false;
            time = 0;
            _active.Remove(this);
        }

        void Advance(float dt)
        {
            if (_preparing)
            {
                _preparing = false;
                if (_error != null) { isPlaying = false; _active.Remove(this); errorReceived?.Invoke(this, _error); return; }
            }
            if (!isPlaying || isPaused || !isPrepared || !isActiveAndEnabled) return;
            // Playback starts advancing one frame after it begins, as Unity's start is asynchronous.
            if (_startPending) { _startPending = false; return; }
            time += dt;
            if (time < length) return;
            if (isLooping) time %= length;
            else { time = length; isPlaying = false; }
            loopPointReached?.Invoke(this);
        }

        internal static void EngineAdvance(float dt)
        {
            foreach (var v in _active.ToArray()) if (v != null) v.Advance(dt);
        }

        internal static void EngineReset() => _active.Clear();

        internal override void EngineDetach() { _active.Remove(this); base.EngineDetach(); }
    }

    // Reads the movie duration ('moov'/'mvhd') and the largest track size ('trak'/'tkhd') from an MP4/MOV file.
    static class Mp4Header
    {
        internal static (double, uint, uint) Read(string path)
        {
            byte[] b = File.ReadAllBytes(path);
            double len = 0; uint w = 0, h = 0;
            void Walk(long from, long to)
            {
                for (long p = from; p + 8 <= to;)
                {
                    long size = U32(b, p);
                    string type = System.Text.Encoding.ASCII.GetString(b, (int)p + 4, 4);
                    int head = 8;
                    if (size == 1) { size = (long)((ulong)U32(b, p + 8) << 32 | U32(b, p + 12)); head = 16; }
                    else if (size == 0) size = to - p;
                    if (size < head || p + size > to) return;
                    long d = p + head;
                    bool v1 = d < to && b[d] == 1;
                    if (type == "moov" || type == "trak") Walk(d, p + size);
                    else if (type == "mvhd")
                    {
                        uint scale = U32(b, d + (v1 ? 20 : 12));
                        ulong dur = v1 ? (ulong)U32(b, d + 24) << 32 | U32(b, d + 28) : U32(b, d + 16);
                        if (scale > 0) len = dur / (double)scale;
                    }
                    else if (type == "tkhd")
                    {
                        long o = d + (v1 ? 88 : 76);
                        w = Math.Max(w, U32(b, o) >> 16);
                        h = Math.Max(h, U32(b, o + 4) >> 16);
                    }
                    p += size;
                }
            }
            Walk(0, b.Length);
            return (len, w, h);
        }

        static uint U32(byte[] b, long p) => (uint)(b[p] << 24 | b[p + 1] << 16 | b[p + 2] << 8 | b[p + 3]);
    }
}
