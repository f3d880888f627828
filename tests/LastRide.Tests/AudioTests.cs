/*
 * Plays the booted game through GameHarness while AudioEngine writes its mix to WAV files, then
 * checks levels read back from those files and each procedural layer's Rms and Gain. One test
 * follows the menu, walking on foot, riding in the van and delivering to the beacon through the
 * soundscape and music layers. One publishes game events and checks which AudioSource plays and on
 * which mixer group. One compares the mix during the intro with the menu after it.
 */
using System;
using System.IO;
using System.Linq;
using LastRide.Audio;
using LastRide.Core;
using LastRide.Fire;
using LastRide.UI;
using UnityEngine;
using Xunit;

namespace LastRide.Tests
{
    /// <summary>Job 24: the game's own audio, mixed for real through AudioEngine into WAV files.</summary>
    public class AudioTests
    {
        static AudioManager Am => AudioManager.Instance;
        static GameManager Gm => GameManager.Instance;

        /// <summary>Mixes s seconds into a fresh WAV and returns its (rms, peak) as 16-bit PCM reads back.</summary>
        static (double rms, double peak) Record(GameHarness h, float s)
        {
            string path = Path.Combine(h.DataDir, Guid.NewGuid().ToString("N") + ".wav");
            AudioEngine.OpenWav(path);
            // finally closes the WAV even when the harness throws, so a failed run does not leave
            // the writer open for the next recording.
            try { h.Seconds(s); } finally { AudioEngine.CloseWav(); }
            byte[] b = File.ReadAllBytes(path);
            double sq = 0, peak = 0;
            // Skips a 44-byte header and reads the rest as 16-bit samples with every channel
            // counted, e.g. a 44,144-byte file gives (44,144 − 44) / 2 = 22,050 samples.
            int n = (b.Length - 44) / 2;
            for (int i = 0; i < n; i++)
            {
                // Dividing by 32767 puts full scale at 1, so rms and peak compare directly with
                // the limiter ceiling.
                double v = BitConverter.ToInt16(b, 44 + 2 * i) / 32767.0;
                sq += v * v;
                peak = Math.Max(peak, Math.Abs(v));
            }
            // Max(1, n) keeps an empty file at rms 0 instead of dividing by zero.
            return (Math.Sqrt(sq / Math.Max(1, n)), peak);
        }

        [Fact]
        public void SoundscapeAndMusicFollowTheGame()
        {
            using var h = GameHarness.Boot();
            var sd = Am.GetComponent<SoundscapeDirector>();
            var md = Am.GetComponent<MusicDirector>();
            ProceduralLayer[] layers = { sd.Wind, sd.Fire, sd.Engine, sd.Mechanism, sd.Beacon, md.Layer };
            float[] Loudest(float s)
            {
                var m = new float[layers.Length];
                string path = Path.Combine(h.DataDir, "l.wav");
                AudioEngine.OpenWav(path);
                // Counts 60 frames a second, e.g. 1.5 s gives 90 frames, and keeps each layer's
                // highest Rms seen in any of them.
                for (int f = 0; f < s * 60; f++) { h.Frame(); for (int i = 0; i < m.Length; i++) m[i] = Math.Max(m[i], layers[i].Rms); }
                AudioEngine.CloseWav();
                return m;
            }
            var menu = Loudest(2f);   // wind, fire, engine, mechanism, beacon, music
            Assert.True(menu[0] > 0.005f && menu[5] > 0.005f, "menu wind and music");
            Assert.True(menu[1] == 0f && menu[2] == 0f && menu[3] == 0f && menu[4] == 0f);
            float menuMusicGain = md.Layer.Gain;

            h.NewGame();
            Assert.True(md.Layer.Gain > menuMusicGain && sd.Wind.Gain > 0f);
            Gm.Spark.PlaceSpark(FireSourceKind.Stove, 60f);
            var foot = Loudest(1.5f);
            Assert.True(foot[1] > 0.005f && foot[2] < 0.001f, "fire burns, no engine on foot");
            float footMech = sd.Mechanism.Gain;

            Gm.SetPlayerMode(PlayerMode.InVan);
            var van = Loudest(1.5f);
            Assert.True(van[2] > 0.01f, "engine in the van");
            // In the van the mechanism gain drops below its on-foot level, and the beacon stays
            // silent until the delivery below.
            Assert.True(sd.Mechanism.Gain < footMech && van[4] == 0f);

            EventBus<SparkDelivered>.Publish(new SparkDelivered());
            Assert.True(Loudest(3f)[4] > 0.001f, "beacon swells after delivery");

            var (rms, peak) = Record(h, 2f);
            Assert.True(rms > 0.01);
            // The 1e-4 margin is wider than one 16-bit step (1/32767, about 3e-5), so rounding in
            // the file cannot fail the ceiling check.
            Assert.True(peak <= Gm.Balance.audio.limiterCeiling + 1e-4 && Am.Limiter.MaxPeak <= Gm.Balance.audio.limiterCeiling);
        }

        [Fact]
        public void EventsPlayTheirClipsOnTheirBus()
        {
            using var h = GameHarness.Boot().NewGame();
            void Heard(string clip, AudioBus bus)
            {
                h.Frame();
                // A prefix match, so "sfx_step_" accepts a step clip for any surface name.
                var src = Am.GetComponentsInChildren<AudioSource>().FirstOrDefault(s => s.isPlaying && s.clip != null && s.clip.name.StartsWith(clip));
                Assert.True(src != null, clip);
                Assert.Same(Am.Group(bus), src.outputAudioMixerGroup);
            }
            Gm.Inventory.Add(Gm.Config.GetFuel("kindling"), 1);
            Heard("sfx_pickup", AudioBus.SFX);
            EventBus<StoveFlapChanged>.Publish(new StoveFlapChanged { Open = true });
            Heard("sfx_flap_open", AudioBus.SFX);
            EventBus<FuelThrown>.Publish(new FuelThrown { Source = FireSourceKind.Stove, AddedSeconds = 20f });
            Heard("sfx_throw", AudioBus.SFX);
            EventBus<RobotStep>.Publish(new RobotStep { Surface = SurfaceType.Ice, Strength = 1f });
            Heard("sfx_step_", AudioBus.SFX);
            Gm.SetPlayerMode(PlayerMode.InVan);
            Heard("sfx_door", AudioBus.SFX);
            Assert.True(Gm.AudioLogs.Play("A1_01"));
            Heard("sfx_tapeclick", AudioBus.Voice);
            Heard("sfx_staticloop", AudioBus.Voice);
            Assert.True(Record(h, 0.5f).peak > 0.05);
        }

        [Fact]
        public void TheIntroDucksTheMixedLevel()
        {
            using var h = GameHarness.Boot(skipIntro: false);
            // Waits up to 600 frames until IntroSplash.Played is set before recording.
            for (int i = 0; i < 600 && !IntroSplash.Played; i++) h.Frame();
            h.Seconds(2f);
            var intro = Record(h, 1f);
            h.Seconds(10f);   // the placeholder intro ends and the duck releases
            var menu = Record(h, 1f);
            // The intro must stay below rms 0.002 and the menu must be over ten times louder, e.g.
            // 0.001 against more than 0.01.
            Assert.True(intro.rms < 0.002 && menu.rms > 10 * intro.rms, $"{intro.rms} {menu.rms}");
        }
    }
}
