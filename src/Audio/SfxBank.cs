/*
 * Builds the game's sound effects as AudioClips entirely in code, so no recorded audio is loaded.
 * Build creates an SfxBank and fills each public clip field by calling one private Make method per
 * sound, plus several seeded variants for each footstep surface. Each Make method passes
 * ProcAudio.Render a clip name, a length in seconds and a callback that receives a sample index
 * and sample rate. The callback's closure owns its own random generator, biquad filters and
 * counters, so state carries from one sample to the next. Most callbacks rebuild filter
 * coefficients only every 32 or 64 invocations and compute time as index divided by rate.
 */
using UnityEngine;

namespace LastRide.Audio
{
    /// <summary>
    /// All one-shot game sounds, procedurally synthesised at boot (see ProcAudio).
    /// Every sound is DSP authored in code.
    /// </summary>
    public sealed class SfxBank
    {
        /// <summary>
        /// Clip fields are null until Build assigns them, so the bank should only be used as
        /// returned by Build.
        /// </summary>
        public AudioClip Pickup, FlapOpen, FlapClose, Throw, Rekindle, EmbersAlarm, Extinguish,
                         DoorSlam, Clang, WindKey, TapeClick, StaticBurst, StaticLoop,
                         GustThump, WindDown, Clink;

        /// <summary>
        /// Footstep variants per surface; a caller can pick any element to avoid repeating the same
        /// step sound.
        /// </summary>
        public AudioClip[] StepSnow, StepDeep, StepIce;

        // ---- Primitives ---------------------------------------------------------------

        private static float Sine(float hz, float t) => Mathf.Sin(6.2831855f * hz * t);

        /// <summary>
        /// Builds every clip up front in a fixed order; nothing is rendered lazily later.
        /// </summary>
        public static SfxBank Build()
        {
            var b = new SfxBank();
            b.Pickup      = MakePickup();
            b.FlapOpen    = MakeFlap(true);
            b.FlapClose   = MakeFlap(false);
            b.Throw       = MakeThrow();
            b.Rekindle    = MakeRekindle();
            b.EmbersAlarm = MakeAlarm();
            b.Extinguish  = MakeExtinguish();
            b.DoorSlam    = MakeDoor();
            b.Clang       = MakeClang();
            b.WindKey     = MakeWindKey();
            b.TapeClick   = MakeTapeClick();
            b.StaticBurst = MakeStaticBurst();
            b.StaticLoop  = MakeStaticLoop();
            b.GustThump   = MakeGust();
            b.WindDown    = MakeWindDown();
            b.Clink       = MakeClink();
            // Array lengths set the variant counts: 4 for snow, 3 for deep snow and 3 for ice.
            b.StepSnow = new AudioClip[4]; b.StepDeep = new AudioClip[3]; b.StepIce = new AudioClip[3];
            // Seeds step by a prime so each variant gets different noise. For example, snow gets
            // 100, 8019, 15938 and 23857. The seed also goes into the clip name, which keeps the
            // names distinct.
            for (int i = 0; i < b.StepSnow.Length; i++) b.StepSnow[i] = MakeStep(0, (uint)(100 + i * 7919));
            // Deep-snow seeds are 300, 6307 and 12314.
            for (int i = 0; i < b.StepDeep.Length; i++) b.StepDeep[i] = MakeStep(1, (uint)(300 + i * 6007));
            // Ice seeds are 500, 4909 and 9318.
            for (int i = 0; i < b.StepIce.Length;  i++) b.StepIce[i]  = MakeStep(2, (uint)(500 + i * 4409));
            return b;
        }

        private static AudioClip MakePickup()
        {
            // A fixed seed means the same noise every boot, so the sound is identical each run.
            var rng = new ProcAudio.Rng(11);
            return ProcAudio.Render("sfx_pickup", 0.22f, (i, sr) =>
            {
                float t = i / (float)sr;
                // The pitch glides from 520 to 820 Hz over the first 80 ms, then holds at 820 for
                // the rest of the clip.
                float f = Mathf.Lerp(520f, 820f, Mathf.Clamp01(t / 0.08f));
                // The fundamental plus a softer octave that fades out faster than the base tone.
                float tone = Sine(f, t) * ProcAudio.AttackDecay(t, 0.003f, 0.07f)
                           + 0.35f * Sine(f * 2f, t) * ProcAudio.AttackDecay(t, 0.002f, 0.04f);
                // Short noise burst layered at the onset to give the tone a hard edge.
                float ping = rng.Next() * ProcAudio.AttackDecay(t, 0.0005f, 0.004f) * 0.4f;
                return tone + ping;
            }, 0.7f, 4f);
        }

        // Open: airy swoosh (band sweeping up) + felt clack at ~0.38s.
        // Close: just the clack at 0.02s.
        private static AudioClip MakeFlap(bool open)
        {
            // Open and close use different seeds, so their noise differs even where the shapes
            // overlap.
            var rng = new ProcAudio.Rng(open ? 21u : 22u);
            var bpA = new ProcAudio.Biquad(); var bpB = new ProcAudio.Biquad();
            float dur = open ? 0.55f : 0.35f;
            float clackAt = open ? 0.38f : 0.02f;
            // n counts callback invocations, so the first invocation always configures bpA before
            // it is used.
            int n = 0;
            return ProcAudio.Render(open ? "sfx_flap_open" : "sfx_flap_close", dur, (i, sr) =>
            {
                float t = i / (float)sr;
                // Filter coefficients are recomputed once every 32 invocations, not per sample, to
                // keep the per-sample cost low.
                if ((n++ & 31) == 0)
                {
                    // Open sweeps 260 to 720 Hz and arrives exactly when the clack starts. Close
                    // would fall from 600 to 300 Hz, but its sweep is never heard.
                    float f = open ? Mathf.Lerp(260f, 720f, Mathf.Clamp01(t / clackAt))
                                   : Mathf.Lerp(600f, 300f, Mathf.Clamp01(t / 0.3f));
                    bpA.Set(ProcAudio.BiquadType.BandPass, f, 6f, sr);
                }
                float sweep = 0f;
                // For close, end is 0, so t < end is never true. This also prevents the division
                // by end in the window below.
                float end = open ? clackAt : 0f;
                if (t < end)
                    sweep = bpA.Process(rng.Next()) * 1.4f * Mathf.Sin(Mathf.PI * t / end);
                float dT = t - clackAt;
                float clack = 0f;
                if (dT >= 0f)
                {
                    // n was already incremented above, so this matches the same invocations on
                    // which bpA is reset.
                    if ((n & 31) == 1) bpB.Set(ProcAudio.BiquadType.BandPass, 1700f, 1.5f, sr);
                    // The clack is a narrow noise tick near 1700 Hz plus a low body tone. The tone
                    // is 330 Hz for open and 150 Hz with a longer tail for close.
                    clack = bpB.Process(rng.Next()) * ProcAudio.AttackDecay(dT, 0.0003f, 0.012f) * 1.6f
                          + Sine(open ? 330f : 150f, dT) * ProcAudio.AttackDecay(dT, 0.001f, open ? 0.05f : 0.09f) * 0.7f;
                }
                return sweep * 0.5f + clack;
            }, 0.75f, 4f);
        }

        private static AudioClip MakeThrow()
        {
            var rng = new ProcAudio.Rng(31);
            var lp = new ProcAudio.Biquad(); var cr = new ProcAudio.Biquad();
            // Ratchet click times in seconds, which must lie inside the 0.7 s clip to be heard.
            float[] clicks = { 0.18f, 0.23f, 0.27f, 0.33f, 0.36f, 0.44f };
            int n = 0;
            return ProcAudio.Render("sfx_throw", 0.7f, (i, sr) =>
            {
                float t = i / (float)sr;
                if ((n++ & 15) == 0) {
                    // Cutoff rises from 500 Hz to 2700 Hz at t = 0.25 s and returns to 500 Hz at
                    // 0.5 s.
                    float f = 500f + 2200f * Mathf.Sin(Mathf.PI * Mathf.Clamp01(t / 0.5f)); // wind up, then fling forward
                    lp.Set(ProcAudio.BiquadType.LowPass, f, 0.8f, sr);
                    cr.Set(ProcAudio.BiquadType.BandPass, 2600f, 1.2f, sr);
                }
                // The same half-sine shapes the loudness. After 0.5 s the clamp holds the sine at
                // π, so the whoosh falls silent.
                float whoosh = lp.Process(rng.Next()) * Mathf.Sin(Mathf.PI * Mathf.Clamp01(t / 0.5f)) * 1.2f;
                float ratchet = 0f;
                for (int k = 0; k < clicks.Length; k++)
                    if (t >= clicks[k]) ratchet += ProcAudio.AttackDecay(t - clicks[k], 0.0002f, 0.01f);
                // The summed click envelope gates band-passed noise near 2600 Hz, giving each
                // click a metallic timbre.
                return whoosh + cr.Process(rng.Next()) * ratchet * 1.8f;
            }, 0.75f, 4f);
        }

        // Low hiss + low warm sine, widening and opening: "relight" = it's back.
        private static AudioClip MakeRekindle()
        {
            var rng = new ProcAudio.Rng(41);
            var bp = new ProcAudio.Biquad();
            int n = 0;
            return ProcAudio.Render("sfx_rekindle", 0.9f, (i, sr) =>
            {
                float t = i / (float)sr;
                // Band centre climbs from 280 Hz to 2300 Hz over the first half-second, then stays
                // put.
                if ((n++ & 15) == 0) bp.Set(ProcAudio.BiquadType.BandPass,
                    Mathf.Lerp(280f, 2300f, Mathf.Clamp01(t / 0.5f)), 0.9f, sr);
                // A single envelope shapes both the noise and the 88 Hz tone, so they swell and
                // fade together.
                float gate = ProcAudio.AttackDecay(t, 0.28f, 0.22f);
                return bp.Process(rng.Next()) * gate * 2f + Sine(88f, t) * gate * 0.5f;
            }, 0.75f, 4f);
        }

        // Two low sine pulses (embers at death) - G3 then D3, warm, slowish.
        private static AudioClip MakeAlarm()
        {
            return ProcAudio.Render("sfx_embers_alarm", 0.55f, (i, sr) =>
            {
                float t = i / (float)sr;
                // The second sine is an octave above, at low level, to add warmth.
                float A = Sine(196f, t) * 0.8f + Sine(392f, t) * 0.12f;    // G3
                // The second pulse starts 0.25 s in.
                float BT = t - 0.25f;
                // Before the second pulse starts, BT is negative and B is forced to 0, so its
                // envelope term adds nothing.
                float B = (BT >= 0f ? Sine(147f, BT) * 0.8f + Sine(294f, BT) * 0.12f : 0f); // D3
                return A * ProcAudio.AttackDecay(t, 0.01f, 0.09f) + B * ProcAudio.AttackDecay(BT, 0.01f, 0.1f);
            }, 0.6f, 8f);
        }

        // White noise through a downward band-pass sweep + gentle warm tone fading away: quietus.
        private static AudioClip MakeExtinguish()
        {
            var rng = new ProcAudio.Rng(51);
            var bp = new ProcAudio.Biquad();
            int n = 0;
            return ProcAudio.Render("sfx_extinguish", 1.5f, (i, sr) =>
            {
                float t = i / (float)sr;
                if ((n++ & 15) == 0)
                    bp.Set(ProcAudio.BiquadType.BandPass, Mathf.Lerp(2600f, 380f, Mathf.Clamp01(t / 1.2f)), 0.8f, sr);
                float hiss = bp.Process(rng.Next()) * ProcAudio.AttackDecay(t, 0.02f, 0.45f) * 2f;
                // The tone drops from 90 Hz to 38 Hz over the first second.
                return hiss + Sine(Mathf.Lerp(90f, 38f, Mathf.Clamp01(t / 1.0f)), t) * ProcAudio.AttackDecay(t, 0.01f, 0.5f) * 0.7f;
            }, 0.75f, 4f);
        }

        // Soft "ching" - three quick high partials (bell-like, clean).
        private static AudioClip MakeClink()
        {
            return ProcAudio.Render("sfx_clink", 0.35f, (i, sr) =>
            {
                float t = i / (float)sr;
                // Higher partials are quieter and decay faster, which leaves the 2100 Hz tone
                // ringing last.
                return Sine(2100f, t) * ProcAudio.AttackDecay(t, 0.0005f, 0.09f)
                     + 0.6f * Sine(3170f, t) * ProcAudio.AttackDecay(t, 0.0005f, 0.06f)
                     + 0.3f * Sine(4650f, t) * ProcAudio.AttackDecay(t, 0.0005f, 0.03f);
            }, 0.6f, 4f);
        }

        // Metal door slam: sub thump + broadband clatter + a short two-tone metallic ring.
        private static AudioClip MakeDoor()
        {
            var rng = new ProcAudio.Rng(61);
            var lp = new ProcAudio.Biquad();
            int n = 0;
            return ProcAudio.Render("sfx_door", 0.7f, (i, sr) =>
            {
                float t = i / (float)sr;
                // The cutoff stays fixed at 900 Hz; it is simply re-applied on the same
                // 32-invocation cadence as the other filters.
                if ((n++ & 31) == 0) lp.Set(ProcAudio.BiquadType.LowPass, 900f, 0.8f, sr);
                // The thump pitch falls from 110 Hz to 42 Hz within 120 ms.
                float thump = Sine(Mathf.Lerp(110f, 42f, Mathf.Clamp01(t / 0.12f)), t) * ProcAudio.AttackDecay(t, 0.001f, 0.13f);
                float clatter = lp.Process(rng.Next()) * ProcAudio.AttackDecay(t, 0.0005f, 0.04f) * 2f;
                // The metallic ring's envelope starts 10 ms after the hit.
                float ring = (Sine(412f, t) + 0.7f * Sine(587f, t)) * ProcAudio.AttackDecay(t - 0.01f, 0.002f, 0.16f) * 0.22f;
                return thump * 1.2f + clatter + ring;
            }, 0.85f, 4f);
        }

        // Bell/anvil strike: inharmonic partial stack (the anvil's own modes), hot sub-thump,
        // sharp metallic attack click. Everything decays ring-like.
        private static AudioClip MakeClang()
        {
            var rng = new ProcAudio.Rng(71);
            // p, amp and dec are parallel arrays indexed together, so they must keep the same
            // length.
            float[] p = { 158f, 244f, 391f, 563f, 811f, 1187f };
            float[] amp = { 1f, 0.8f, 0.65f, 0.45f, 0.3f, 0.2f };
            // Decay shrinks as the partial rises, so the clang darkens as it rings out.
            float[] dec = { 1.5f, 1.2f, 0.9f, 0.7f, 0.5f, 0.35f };
            return ProcAudio.Render("sfx_clang", 2.4f, (i, sr) =>
            {
                float t = i / (float)sr;
                float tones = 0f;
                for (int k = 0; k < p.Length; k++)
                    tones += amp[k] * (Sine(p[k], t) + 0.6f * Sine(p[k] * 1.0035f, t)) * ProcAudio.AttackDecay(t, 0.0008f, dec[k]);
                // A sub tone falls from 90 Hz to 48 Hz over 0.2 s.
                float sub = Sine(Mathf.Lerp(90f, 48f, Mathf.Clamp01(t / 0.2f)), t) * ProcAudio.AttackDecay(t, 0.001f, 0.3f) * 2.5f;
                float click = rng.Next() * ProcAudio.AttackDecay(t, 0.0002f, 0.012f) * 3f;
                return tones * 0.5f + sub + click;
            }, 0.9f, 6f);
        }
        // Quick mechanical wind-key: several tiny tick clicks (ratchet) + faint gear hum.
        private static AudioClip MakeWindKey()
        {
            var rng = new ProcAudio.Rng(91);
            var bp = new ProcAudio.Biquad();
            int clicks = 14;
            float[] times = new float[clicks];
            float acc = 0.02f;
            // The first click is at 0.02 s, and the gaps widen from 45 ms toward 95 ms. For
            // example, times[1] = 0.065, and the last of the 14 clicks lands near 0.884 s.
            for (int i = 0; i < clicks; i++) { times[i] = acc; acc += Mathf.Lerp(0.045f, 0.095f, i / (float)clicks); } // tiny, slowing
            int n = 0;
            return ProcAudio.Render("sfx_windkey", 1.4f, (i, sr) =>
            {
                float t = i / (float)sr;
                if ((n++ & 31) == 0) bp.Set(ProcAudio.BiquadType.BandPass, 2100f, 2.5f, sr);
                float tick = 0f;
                for (int k = 0; k < clicks; k++)
                {
                    float dt = t - times[k];
                    // Click times ascend, so once one lies in the future, every later one does
                    // too.
                    if (dt < 0f) break;
                    // Clicks more than 50 ms old have decayed and are skipped.
                    if (dt > 0.05f) continue;
                    // The sin(k·1.7) term varies loudness from click to click, and each click also
                    // gets a short tone that rises 25 Hz per click.
                    tick += ProcAudio.AttackDecay(dt, 0.0002f, 0.007f) * (0.7f + 0.3f * Mathf.Sin(k * 1.7f))
                          + Sine(680f + k * 25f, dt) * ProcAudio.AttackDecay(dt, 0.0005f, 0.012f) * 0.4f;
                }
                float hum = 0f;
                // The gear hum stops at the last click.
                if (t < times[clicks - 1])
                    hum = (Mathf.Repeat(t * (150f + 80f * t), 1f) * 2f - 1f) * 0.08f * (0.6f + 0.4f * rng.Next01());
                // The summed tick envelope both gates band-passed noise and is added raw as a dry
                // click.
                return bp.Process(rng.Next()) * tick * 1.5f + tick * 0.5f + hum;
            }, 0.7f, 4f);
        }
        // Wind-down: a sawtooth whose rate slows exponentially, through a closing lowpass,
        // with sparse ticks on top, all under one fade to silence by 2.4s.
        private static AudioClip MakeWindDown()
        {
            var rng = new ProcAudio.Rng(101);
            var lp = new ProcAudio.Biquad();
            // A running phase accumulator lets the sawtooth follow the changing rate without
            // jumps.
            float phase = 0f;
            int n = 0;
            return ProcAudio.Render("sfx_winddown", 2.6f, (i, sr) =>
            {
                float t = i / (float)sr;
                // u runs from 0 to 1 over 2.4 s and then holds, driving the rate, cutoff, tick
                // spacing and fade.
                float u = Mathf.Clamp01(t / 2.4f);
                // The rate falls from 240 per second at u = 0 to 28.8 at u = 1.
                float rate = 240f * Mathf.Pow(0.12f, u); // slows turn->tick like a real escapement
                phase += rate / sr;
                // One subtraction is enough to wrap the phase as long as rate / sr stays below 1.
                if (phase >= 1f) phase -= 1f;
                if ((n++ & 63) == 0) lp.Set(ProcAudio.BiquadType.LowPass, Mathf.Lerp(1800f, 200f, u), 0.8f, sr);
                float saw = phase * 2f - 1f;
                // The tick is on only while the sine exceeds 0.9, giving short pulses that space
                // out as the frequency drops from 40 to 6.
                float repeater = Mathf.Sin(t * Mathf.Lerp(40f, 6f, u)) > 0.9f ? 1f : 0f;
                // The squared fade reaches exactly 0 at 2.4 s, leaving the last 0.2 s silent.
                float env = (1f - u) * (1f - u);
                return lp.Process(saw * 0.6f + rng.Next() * 0.15f) * env + repeater * 0.15f * env;
            }, 0.7f, 20f);
        }

        // Cassette transition: crisp narrow-band click.
        private static AudioClip MakeTapeClick()
        {
            var rng = new ProcAudio.Rng(111);
            var bp = new ProcAudio.Biquad();
            int n = 0;
            return ProcAudio.Render("sfx_tapeclick", 0.14f, (i, sr) =>
            {
                float t = i / (float)sr;
                if ((n++ & 31) == 0) bp.Set(ProcAudio.BiquadType.BandPass, 2800f, 1.1f, sr);
                // A very short noise tick near 2800 Hz over a 170 Hz thump.
                return bp.Process(rng.Next()) * ProcAudio.AttackDecay(t, 0.0002f, 0.004f) * 3f
                     + Sine(170f, t) * ProcAudio.AttackDecay(t, 0.0005f, 0.03f) * 0.9f;
            }, 0.8f, 1.5f);
        }
        // Harsher, broader static crackle for transition noise (punctuates, then releases).
        private static AudioClip MakeStaticBurst()
        {
            var rng = new ProcAudio.Rng(121);
            var hp = new ProcAudio.Biquad(); var lp = new ProcAudio.Biquad();
            int n = 0; float gate = 1f;
            return ProcAudio.Render("sfx_staticburst", 0.45f, (i, sr) =>
            {
                float t = i / (float)sr;
                if ((n++ & 31) == 0)
                {
                    // Chained with lp, hp passes roughly 500 to 4200 Hz.
                    hp.Set(ProcAudio.BiquadType.HighPass, 500f, 0.7f, sr);
                    lp.Set(ProcAudio.BiquadType.LowPass, 4200f, 0.7f, sr);
                }
                // Amplitude switching noise (not AM of a carrier - that would be a fuzz hum).
                gate += ((rng.Next01() > 0.5f ? 1f : 0.3f) - gate) * 0.003f;
                // The noise is filtered to a band, enveloped, then scaled by the gate.
                return lp.Process(hp.Process(rng.Next())) * ProcAudio.AttackDecay(t, 0.004f, 0.16f) * gate * 2f;
            }, 0.7f, 3f);
        }

        // Continuous analog-tape hiss for transitions: slight wavering and rare pops
        // so it isn't a static "fuzz" hum.
        private static AudioClip MakeStaticLoop()
        {
            var rng = new ProcAudio.Rng(131);
            var hp = new ProcAudio.Biquad(); var lp = new ProcAudio.Biquad();
            float gate = 1f, pop = 0f;
            int n = 0;
            return ProcAudio.Render("sfx_staticloop", 3f, (i, sr) =>
            {
                int id = n++;
                if ((id & 31) == 0)
                {
                    hp.Set(ProcAudio.BiquadType.HighPass, 420f, 0.7f, sr);
                    lp.Set(ProcAudio.BiquadType.LowPass, 3600f, 0.7f, sr);
                }
                // Slower drift toward a target between 0.45 and 1.0, at 0.06% per sample, so the
                // level wavers rather than crackles.
                gate += ((0.45f + 0.55f * rng.Next01()) - gate) * 0.0006f; // slow tape-ish wavering
                // When a rare draw clears 0.9996, the pop restarts at full strength.
                if (rng.Next01() > 0.9996f) pop = 1f;                      // rare static pop
                // The pop decays by 0.5% per sample, halving in roughly 138 samples.
                pop *= 0.995f;
                // Pops are raw, unfiltered noise added on top of the band-limited hiss.
                return lp.Process(hp.Process(rng.Next())) * gate * 1.6f + rng.Next() * pop * 0.8f;
            }, 0.6f, 0f);
        }

        // Low gust: lowpassed noise swell + sub thump.
        private static AudioClip MakeGust()
        {
            var rng = new ProcAudio.Rng(81);
            var lp = new ProcAudio.Biquad();
            int n = 0;
            return ProcAudio.Render("sfx_gust", 1.0f, (i, sr) =>
            {
                float t = i / (float)sr;
                if ((n++ & 31) == 0) lp.Set(ProcAudio.BiquadType.LowPass,
                    Mathf.Lerp(180f, 420f, Mathf.Clamp01(t / 0.3f)), 0.7f, sr);
                return lp.Process(rng.Next()) * ProcAudio.AttackDecay(t, 0.05f, 0.3f) * 3f
                     + Sine(54f, t) * ProcAudio.AttackDecay(t, 0.01f, 0.35f) * 0.8f;
            }, 0.8f, 4f);
        }

        // kind: 0 = snow, 1 = deep snow, 2 = ice
        private static AudioClip MakeStep(int kind, uint seed)
        {
            var rng = new ProcAudio.Rng(seed);
            var hp = new ProcAudio.Biquad(); var lp = new ProcAudio.Biquad();
            int n = 0;
            // Deep snow lasts 0.34 s, ice 0.16 s, and snow 0.2 s. A kind other than 1 or 2 gets
            // snow settings throughout.
            float dur = kind == 1 ? 0.34f : kind == 2 ? 0.16f : 0.2f;
            return ProcAudio.Render("sfx_step_" + kind + "_" + seed, dur, (i, sr) =>
            {
                float t = i / (float)sr;
                // Step filters are reset only every 64 invocations, since their cutoffs never
                // change.
                if ((n++ & 63) == 0)
                {
                    hp.Set(ProcAudio.BiquadType.HighPass,
                        kind == 2 ? 3000f : kind == 1 ? 700f : 1400f, 0.7f, sr);
                    lp.Set(ProcAudio.BiquadType.LowPass,
                        kind == 1 ? 260f : 220f, 0.8f, sr);
                }
                // grain sparsity: individual crystals sizzle, snow itself is soft
                float sparsity = rng.Next01() > 0.35f ? 1f : 0.25f;
                float crunchDecay = kind == 1 ? 0.11f : kind == 2 ? 0.012f : 0.045f;
                // Deep snow gets a slower attack and a longer, quieter crunch, while ice gets a 12
                // ms snap.
                float crunch = hp.Process(rng.Next()) * sparsity
                             * ProcAudio.AttackDecay(t, kind == 1 ? 0.012f : 0.002f, crunchDecay)
                             * (kind == 1 ? 0.9f : 1.6f);
                // A low-passed thud, longer for deep snow, gives the step its weight.
                float thud = lp.Process(rng.Next()) * ProcAudio.AttackDecay(t, 0.003f,
                    kind == 1 ? 0.1f : 0.06f) * 3f;
                // tiny glinting click for ice
                float glint = kind == 2
                    ? Sine(2200f, t) * ProcAudio.AttackDecay(t, 0.0003f, 0.005f) * 0.6f : 0f;
                // The thud is boosted for deep snow and lowered for the others, and the glint is
                // non-zero only for ice.
                return crunch + thud * (kind == 1 ? 1.2f : 0.8f) + glint;
            }, 0.7f, 2f);
        }
    }
}
