/*
 * Synthesises one-shot mechanical sounds and seamless engine loops at 44.1 kHz by adding damped
 * sinusoids, short noise grains and filtered noise into float sample buffers. Most one-shot
 * helpers add into a caller's buffer at a sample offset and are built from Ring plus grain,
 * envelope and filter helpers from Dsp. BoomMotor and Starter allocate and return their own
 * finished buffers. For engines, EngineLoop builds a list of firings and RenderEngine renders each
 * layer into buffers longer than the loop, folds the overhang back onto the loop length and runs
 * every filter twice around the loop so the filter state at the seam matches the end. The Loop*
 * noise, drift and phase helpers likewise produce sequences whose last sample runs into their
 * first.
 */
namespace CampingManager.Audio;

using static Dsp;

/// <summary>Shared synthesis helpers for the mechanical and engine generators. Loops are
/// rendered by folding their events onto an exact wrap so they repeat without a seam.</summary>
internal static class MachineKit
{
    /// <summary>
    /// Sample rate used by N, Ring, Pipe and every seconds-to-samples conversion in this class.
    /// </summary>
    private const int SR = Rate;

    /// <summary>A damped sinusoid added into the buffer. The oscillator rotates a phasor instead
    /// of calling sin per sample; 1.15 x T60 samples are rendered, with an optional
    /// exponential attack.</summary>
    public static void Ring(float[] b, int at, float hz, float t60, float amp,
                            float attack = 0f, float phase = 0f)
    {
        // Frequencies at or above 19845 Hz (0.45 of the sample rate), non-positive frequencies and
        // zero amplitude add nothing.
        if (hz <= 0f || hz >= 19845f || amp == 0f) return;
        // Renders 1.15 x T60 so the tail is well below -60 dB, clipped to the buffer end; for
        // example t60 = 0.2 gives 10143 samples. If at is past the end, n is negative and nothing
        // runs.
        int n = Math.Min(b.Length - at, (int)(t60 * 1.15f * SR));
        // (c, s) starts at the cosine and sine of phase and is rotated by w each sample, so only
        // one cos and one sin are computed per call.
        float w = MathF.Tau * hz / SR;
        float co = MathF.Cos(w), si = MathF.Sin(w);
        float c = MathF.Cos(phase), s = MathF.Sin(phase);
        // Per-sample decay factor: 6.9078 is ln(1000), so the amplitude falls by a factor of 1000
        // (60 dB) after t60 seconds.
        float env = MathF.Exp(-6.9078f / (t60 * SR));
        float A = amp;
        // With no attack, atk is 0, so h becomes 0 after the first sample: that first sample gets
        // weight 0 and full level follows. With an attack time, 1 - h rises from 0 towards 1 with
        // that time constant.
        float atk = attack > 0f ? MathF.Exp(-1f / (attack * SR)) : 0f;
        float h = 1f;
        for (int k = 0; k < n; k++)
        {
            int i = at + k;
            // Negative positions are skipped but still advance phase and decay, so a ring may
            // start before the buffer and only its tail is heard.
            if (i >= 0) b[i] += s * A * (1f - h);
            h *= atk;
            // The old cosine is kept in cn so both rotated values use the same previous pair.
            float cn = c * co - s * si; s = c * si + s * co; c = cn;
            A *= env;
        }
    }

    /// <summary>A motor run: a latch click, a buzzing rotor at 96 Hz (times pitch) with a resonant
    /// clack band that fades in and out, then a stop thunk, a metal ring and four small ticks
    /// roughly 60 ms apart.</summary>
    public static float[] BoomMotor(float run, float pitch, Rand r)
    {
        // Buffer sized for the run plus 0.6 s for the stop sounds and their ring-out.
        float[] b = Buf(run + 0.6f);
        // The latch fires after 20 ms of silence and the rotor starts 50 ms after the latch.
        int off = Dsp.N(0.02f);                   // short lead-in silence
        int o = off + Dsp.N(0.05f);
        int n = Dsp.N(run);
        Latch(b, off, 0.22f, r);                  // contact transient
        var jw = new Drift(r, 7f);
        var clack = Biquad.BandPass(1400f * pitch, 2.5f);
        var buzz = Biquad.BandPass(3200f, 0.8f);
        float ph = 0f;
        // The rotor loop stops early if it reaches the buffer end.
        for (int s = 0; s < n && o + s < b.Length; s++)
        {
            float t = s / (float)SR;
            // eO sets both rotor speed and clack level: it rises over the first 0.18 s and sinks
            // to 0.65 over the last 0.45 s. eF, with its edges reversed, fades the whole rotor in
            // over 70 ms and out over the last 80 ms.
            float eO = Smooth(0f, 0.18f, t) * (1f - 0.35f * Smooth(run - 0.45f, run, t));
            float eF = Smooth(0f, 0.07f, t) * Smooth(run, run - 0.08f, t);
            // The phase step scales with eO, so pitch ramps with the envelope; at pitch 1 and full
            // eO the rotor runs at 96 cycles per second with about 1.2 % drift.
            ph += 96f * pitch * eO * (1f + 0.012f * jw.Next()) / SR;
            ph %= 1f;
            // Harmonics 1, 2, 3 and 8 of the rotor phase, with falling weights.
            float tri = 0.50f * MathF.Sin(MathF.Tau * ph) + 0.30f * MathF.Sin(2 * MathF.Tau * ph)
                      + 0.16f * MathF.Sin(3 * MathF.Tau * ph) + 0.10f * MathF.Sin(8 * MathF.Tau * ph);
            // One white sample feeds both band-passes, so clack and buzz share the same noise.
            float ws = r.White();
            b[o + s] += eF * (0.42f * tri + eO * (0.50f * clack.Process(ws) + 0.12f * buzz.Process(ws)));
        }
        // The stop sounds are placed at the sample where the rotor loop ends.
        int tick = o + n;
        Ring(b, tick, 96f, 0.2f, 0.6f, 0.003f); Ring(b, tick, 168f, 0.14f, 0.4f, 0.002f);
        Metal(b, tick, 520f, 0.18f, 0.2f, r, 6);
        // Four ticks at about 50, 110, 170 and 230 ms after the stop, each delayed up to another
        // 15 ms, with levels 0.08, 0.04, 0.027 and 0.02.
        for (int k = 0; k < 4; k++)
            Tick(b, tick + Dsp.N(0.05f + 0.06f * k + r.Range(0f, 0.015f)), r.Range(1200f, 2400f), 0.08f / (1 + k), 0.02f, r);
        // Space adds reverb to the whole buffer before Finish.
        Space(b, 0.08f, 0.3f, 0.5f);
        return Finish(b, -1f, 0.01f);
    }

    /// <summary>
    /// A click grain plus four inharmonic rings; each higher partial is quieter and decays faster,
    /// as ring / (1 + 0.5 i). For hz = 2000 the partials sit near 2000, 2940, 4180 and 5220 Hz,
    /// each detuned up to 3 % with a random start phase.
    /// </summary>
    public static void Tick(float[] b, int at, float hz, float amp, float ring, Rand r)
    {
        Grain(b, at, hz * r.Range(0.9f, 1.15f), 1.2f, 0.0006f, amp, r);
        float[] ps = { 1f, 1.47f, 2.09f, 2.61f };
        for (int i = 0; i < 4; i++)
            Ring(b, at, hz * ps[i] * (1f + 0.03f * r.White()), ring / (1f + 0.5f * i),
                 amp * 0.35f / (1f + 0.6f * i), 0f, r.Range(0f, MathF.Tau));
    }

    /// <summary>
    /// A bright click grain plus five rings above a random base of 2.3 to 3.1 kHz; each later mode
    /// is shorter and quieter.
    /// </summary>
    public static void Latch(float[] b, int at, float amp, Rand r)
    {
        Grain(b, at, r.Range(3500f, 5500f), 1.3f, 0.0007f, amp, r);
        float f0 = r.Range(2300f, 3100f);
        float[] ps = { 1f, 1.52f, 2.23f, 2.87f, 3.6f };
        for (int i = 0; i < 5; i++)
            Ring(b, at, f0 * ps[i] * (1f + 0.02f * r.White()), r.Range(0.02f, 0.04f) / (1f + 0.3f * i),
                 amp * 0.25f / (1f + 0.4f * i), 0f, r.Range(0f, MathF.Tau));
    }

    /// <summary>Mode frequency ratios of a thin metal plate, shared by every metallic ring.</summary>
    public static readonly float[] Plate =
        { 1f, 1.594f, 2.136f, 2.296f, 2.653f, 2.918f, 3.156f, 3.501f, 3.600f, 4.06f };
    /// <summary>
    /// The click grain sits at four times hz, capped at 9 kHz. The mode count is also capped by the
    /// ten Plate ratios. Each mode decays over t60 / sqrt(ratio), so for the second mode (ratio
    /// 1.594) t60 is divided by about 1.26.
    /// </summary>
    public static void Metal(float[] b, int at, float hz, float amp, float t60, Rand r, int modes = 8)
    {
        Grain(b, at, MathF.Min(hz * 4f, 9000f), 1.0f, 0.0008f, amp * 0.6f, r);
        for (int i = 0; i < modes && i < Plate.Length; i++)
        {
            float pr = Plate[i] * (1f + 0.02f * r.White());
            Ring(b, at, hz * pr, t60 / MathF.Sqrt(pr), amp * r.Range(0.4f, 1f) / (1f + 0.35f * i),
                 0f, r.Range(0f, MathF.Tau));
        }
    }

    /// <summary>
    /// bright scales both the click frequency and its level. The five modes decay over t60 /
    /// ratio^0.8 and each has a 0.3 ms attack, so onsets are softer than metal.
    /// </summary>
    public static void Wood(float[] b, int at, float hz, float amp, float t60, Rand r, float bright = 1f)
    {
        Grain(b, at, r.Range(1500f, 2600f) * bright, 0.9f, 0.0009f, amp * 0.45f * bright, r);
        float[] rt = { 1f, 1.38f, 2.756f, 3.9f, 5.404f };
        float[] lv = { 1f, 0.5f, 0.45f, 0.25f, 0.18f };
        for (int i = 0; i < rt.Length; i++)
            Ring(b, at, hz * rt[i] * (1f + 0.03f * r.White()), t60 / MathF.Pow(rt[i], 0.8f),
                 amp * lv[i] * r.Range(0.6f, 1f), 0.0003f, 0f);
    }

    /// <summary>Two planks knocking: a wood ring, a short click, and a higher second contact
    /// a few milliseconds later.</summary>
    public static void Plank(float[] b, int at, float amp, Rand r)
    {
        // One random base pitch is shared by both contacts; the second is 1.6 to 2.6 times higher
        // and arrives 12 to 40 ms later.
        float hz = r.Range(160f, 340f);
        Wood(b, at, hz, amp, r.Range(0.10f, 0.18f), r);
        Grain(b, at, r.Range(900f, 1600f), 0.8f, 0.002f, amp * 0.5f, r);
        Wood(b, at + N(r.Range(0.012f, 0.04f)), hz * r.Range(1.6f, 2.6f), amp * r.Range(0.3f, 0.6f),
             r.Range(0.05f, 0.10f), r);
    }

    /// <summary>A hammer strike on a stake: a bright impact click, a wood body, two metallic
    /// rings and a low thump ring.</summary>
    public static void Hammer(float[] b, int at, float amp, Rand r)
    {
        // Level splits between a loud click and wood body at 0.8, bright rings at 0.12 and 0.08,
        // and a 110 to 140 Hz thump at 0.30 with a 2 ms attack.
        Grain(b, at, r.Range(3000f, 4200f), 1.2f, 0.0006f, amp * 0.8f, r);
        Wood(b, at, r.Range(380f, 520f), amp * 0.8f, 0.07f, r, 1.4f);
        Ring(b, at, r.Range(2900f, 3400f), 0.05f, amp * 0.12f, 0f, r.Range(0f, MathF.Tau));
        Ring(b, at, r.Range(5000f, 5800f), 0.025f, amp * 0.08f, 0f, r.Range(0f, MathF.Tau));
        Ring(b, at, r.Range(110f, 140f), 0.08f, amp * 0.30f, 0.002f, 0f);
    }

    /// <summary>A heavy case being set down: three low thump rings, a dull wood body and a
    /// short low-passed noise puff.</summary>
    public static void HeavyThud(float[] b, int at, float amp, Rand r)
    {
        // The three thump rings near 58, 94 and 142 Hz get shorter and quieter upward; their
        // few-millisecond attacks soften the onset.
        Ring(b, at, r.Range(052f, 064f), 0.28f, amp, 0.004f, 0f);
        Ring(b, at, r.Range(088f, 100f), 0.22f, amp * 0.7f, 0.004f, 0f);
        Ring(b, at, r.Range(135f, 150f), 0.15f, amp * 0.45f, 0.003f, 0f);
        Wood(b, at, r.Range(150f, 200f), amp * 0.40f, 0.14f, r, 0.7f);
        // The noise puff lasts 0.2 s under an AD envelope with 5 ms attack and 0.15 s decay.
        NoiseBurst(b, at, 0.20f, t => AD(t, 0.005f, 0.15f), amp * 0.15f, r, Biquad.LowPass(1500f, 0.7f));
    }

    /// <summary>A struck coin: a short click and six inharmonic rings.</summary>
    public static void CoinHit(float[] b, int at, float hz, float amp, float damp, Rand r)
    {
        // The click sits at 1.6 times hz, capped at 9.5 kHz.
        Grain(b, at, MathF.Min(hz * 1.6f, 9500f), 2.0f, 0.0003f, amp * 0.4f, r);
        float[] ps = { 1f, 1.71f, 2.33f, 2.89f, 3.92f, 4.12f };
        float[] lv = { 1f, 0.7f, 0.5f, 0.35f, 0.25f, 0.2f };
        // damp scales every decay time, and higher partials also decay over a random time divided
        // by the square root of their ratio.
        for (int i = 0; i < 6; i++)
            Ring(b, at, hz * ps[i] * (1f + 0.01f * r.White()),
                 r.Range(0.08f, 0.25f) * damp / MathF.Sqrt(ps[i]), amp * lv[i] * 0.3f, 0f,
                 r.Range(0f, MathF.Tau));
    }

    /// <summary>
    /// A bright click at twice hz, capped at 9 kHz, plus partials at 1, 2.32 and 4.25 times hz;
    /// each higher one has half, then a third, of the level and decay range.
    /// </summary>
    public static void Glass(float[] b, int at, float hz, float amp, Rand r)
    {
        Grain(b, at, MathF.Min(hz * 2f, 9000f), 2.0f, 0.0003f, amp, r);
        float[] ps = { 1f, 2.32f, 4.25f };
        for (int i = 0; i < 3; i++)
            Ring(b, at, hz * ps[i] * (1f + 0.01f * r.White()), r.Range(0.08f, 0.2f) / (1 + i), amp * 0.5f / (1 + i), 0f, r.Range(0f, MathF.Tau));
    }

    /// <summary>A tin can hit: a click and six short panel modes between 420 Hz and 5.2 kHz.</summary>
    public static void CanHit(float[] b, int at, float amp, Rand r)
    {
        // Fixed panel modes with matching decays and levels; each is detuned up to 4 % per hit, so
        // repeated hits differ.
        Grain(b, at, 2500f, 1f, 0.0008f, amp * 0.5f, r);
        float[] hz = { 420, 1050, 1620, 2730, 3950, 5200 };
        float[] t = { 0.05f, 0.04f, 0.03f, 0.025f, 0.02f, 0.015f };
        float[] a = { 1.0f, 0.6f, 0.5f, 0.4f, 0.3f, 0.2f };
        for (int i = 0; i < 6; i++)
            Ring(b, at, hz[i] * (1f + 0.04f * r.White()), t[i], amp * a[i] * 0.4f, 0f, r.Range(0f, MathF.Tau));
    }

    /// <summary>
    /// A high click grain, four fixed bright rings and two low body rings; last adds a 240 Hz ring
    /// so the final click of a run sounds heavier.
    /// </summary>
    public static void PawlClick(float[] b, int at, float a, bool last, Rand r)
    {
        Grain(b, at, r.Range(4000f, 6000f), 1.5f, 0.0005f, a * 0.8f, r);
        float[] ps = { 2900f, 4300f, 5900f, 7600f };
        for (int i = 0; i < 4; i++)
            Ring(b, at, ps[i] * (1f + 0.03f * r.White()), r.Range(0.012f, 0.025f),
                 a * 0.15f / (1f + 0.3f * i), 0f, r.Range(0f, MathF.Tau));
        Ring(b, at, r.Range(380f, 460f), 0.025f, a * 0.15f, 0.0004f);
        Ring(b, at, r.Range(800f, 950f), 0.018f, a * 0.1f, 0.0003f);
        if (last) Ring(b, at, 240f, 0.05f, a * 0.3f, 0.001f);
    }

    /// <summary>
    /// head sets the three body rings at 1, 2.32 and 3.70 times its value; the other rings use
    /// fixed random ranges.
    /// </summary>
    public static void RatchetClick(float[] b, int at, float a, float head, Rand r)
    {
        Grain(b, at, r.Range(6000f, 8000f), 2.0f, 0.0003f, a * 0.8f, r);
        Ring(b, at, head * (1f + 0.01f * r.White()), 0.02f, a * 0.12f, 0f, r.Range(0f, MathF.Tau));
        Ring(b, at, head * 2.32f, 0.012f, a * 0.08f, 0f, r.Range(0f, MathF.Tau));
        Ring(b, at, head * 3.70f, 0.008f, a * 0.05f, 0f, r.Range(0f, MathF.Tau));
        Ring(b, at, r.Range(5200f, 6400f), 0.006f, a * 0.15f, 0f, r.Range(0f, MathF.Tau));
        Ring(b, at, r.Range(900f, 1100f), 0.01f, a * 0.06f, 0.0003f);
    }

    /// <summary>
    /// pitch scales every frequency here. A second, lower grain follows 1.5 ms after the first.
    /// </summary>
    public static void ShutterClick(float[] b, int at, float a, float pitch, Rand r)
    {
        Grain(b, at, 5500f * pitch, 1.2f, 0.0004f, a * 0.7f, r);
        Grain(b, at + N(0.0015f), 3000f * pitch, 1.0f, 0.0008f, a * 0.5f, r);
        float[] ps = { 1250f, 1900f, 2700f, 3600f, 4800f };
        for (int i = 0; i < 5; i++)
            Ring(b, at, ps[i] * pitch * (1f + 0.03f * r.White()), r.Range(0.012f, 0.03f),
                 a * 0.12f / (1f + 0.3f * i), 0f, r.Range(0f, MathF.Tau));
        Ring(b, at, 420f * pitch, 0.02f, a * 0.25f, 0.0005f);
        Ring(b, at, 680f * pitch, 0.015f, a * 0.15f, 0.0005f);
        Ring(b, at, r.Range(3200f, 3600f) * pitch, 0.05f, a * 0.03f, 0f, r.Range(0f, MathF.Tau));
    }

    /// <summary>One stick-slip squeak: a skewed saw with drifting pitch and amplitude under a
    /// Hann envelope, high-passed and band-passed around 1.9x and 3.4x the pitch.</summary>
    public static void Squeak(float[] b, int at, float len, float hz, float amp, Rand r)
    {
        // n is clipped to the buffer end; no check for negative at is made, so at must be at least
        // 0.
        int n = Math.Min(N(len), b.Length - at);
        var hw = new Drift(r, 18f);
        var am = new Drift(r, 60f);
        var bp = Biquad.BandPass(hz * 1.9f, 3f);
        var bp2 = Biquad.BandPass(hz * 3.4f, 4f);
        var hp = Biquad.HighPass(hz * 0.7f, 0.7071f);
        double ph = 0d;
        for (int i = 0; i < n; i++)
        {
            float t = i / (float)n;
            // Pitch wanders by about 6 % and glides from 4 % flat to 4 % sharp across the squeak.
            float inst = hz * (1f + 0.06f * hw.Next() + 0.08f * (t - 0.5f));
            ph += inst / SR;
            // The phase accumulates in double and only its fraction is used, so precision holds
            // over long squeaks.
            float fr = (float)(ph - Math.Floor(ph));
            // The wave ramps up over 85 % of each period and drops over the remaining 15 %, scaled
            // from -1 to 1, then windowed by Hann over the whole squeak.
            float saw = ((fr < 0.85f ? fr / 0.85f : (1f - fr) / 0.15f) * 2f - 1f) * Hann(t) * (0.7f + 0.3f * am.Next());
            b[at + i] += amp * (0.4f * hp.Process(saw) + bp.Process(saw) + 0.6f * bp2.Process(saw));
        }
    }

    /// <summary>Random short clicks at the given rate, decaying over len, with an occasional
    /// small ring.</summary>
    public static void Crunch(float[] b, int at, float len, float rate, float amp, Rand r)
    {
        // Each r.Poisson(rate) is the gap to the next click; the loop ends once the running time
        // reaches len.
        for (float t = r.Poisson(rate); t < len; t += r.Poisson(rate))
        {
            // Level decays with a time constant of 0.4 len and is scattered log-normally by
            // exp(0.7 x Gauss).
            float k = MathF.Exp(-t / (len * 0.4f)) * MathF.Exp(0.7f * r.Gauss());
            int i = at + N(t);
            Grain(b, i, r.Range(900f, 6500f), r.Range(0.7f, 2.0f), r.Range(0.0003f, 0.002f), amp * k * 0.5f, r);
            // About one click in ten also gets a 6 ms ring.
            if (r.Chance(0.1f)) Ring(b, i, r.Range(2000f, 5000f), 0.006f, amp * k * 0.3f, 0f, r.Range(0f, MathF.Tau));
        }
    }

    /// <summary>Splintering wood: random cracks at the given rate that fade in quickly and
    /// decay over len, with an occasional wood tap.</summary>
    public static void Splinter(float[] b, int at, float len, float rate, float amp, Rand r)
    {
        // The first crack is at time 0, where Smooth gives it zero level; cracks fade in over the
        // first 10 ms.
        for (float t0 = 0f; t0 < len; t0 += r.Poisson(rate))
        {
            float shk = Smooth(0f, 0.01f, t0) * MathF.Exp(-t0 / (len * 0.4f)) * MathF.Exp(0.7f * r.Gauss());
            float k = amp * shk * 0.25f;
            int i = at + N(t0);
            Grain(b, i, r.Range(1500f, 9000f), r.Range(0.8f, 2.5f), r.Range(0.0002f, 0.0012f),
                  k, r);
            // About one crack in twenty also gets a bright wood tap at 1.5 times its level.
            if (r.Chance(0.05f)) Wood(b, i, r.Range(500f, 1100f), k * 1.5f, 0.03f, r, 1.6f);
        }
    }

    /// <summary>A soft puff: a Hann-shaped swell plus low-passed noise.</summary>
    public static void Puff(float[] b, int at, float len, float amp, float lpHz, Rand r)
    {
        var lp = Biquad.LowPass(lpHz, 0.7f);
        // Samples that fall outside the buffer are skipped, so at may be negative or near the end.
        for (int n = N(len), i = 0; i < n; i++)
        {
            int j = at + i;
            if (j < 0 || j >= b.Length) continue;
            float e = Hann(i / (float)n);
            // The Hann envelope both adds a low swell directly and shapes the noise before the
            // low-pass.
            b[j] += amp * (0.6f * e + 0.5f * lp.Process(r.White() * e * 3f));
        }
    }

    /// <summary>Envelope-shaped noise burst run through a chain of filters</summary>
    public static void NoiseBurst(float[] b, int at, float len,
        Func<float, float> env, float amp, Rand r, params Biquad[] f)
    {
        // Writing stops at the buffer end; the envelope receives time in seconds from the burst
        // start.
        for (int n = N(len), i = 0; i < n; i++)
        {
            int j = at + i;
            if (j >= b.Length) break;
            float s = r.White() * env(i / (float)SR);
            // Samples before index 0 still pass through the filters, so the filter state is
            // already warm when the first audible sample is written.
            for (int k = 0; k < f.Length; k++) s = f[k].Process(s);
            if (j >= 0) b[j] += s * amp;
        }
    }

    /// <summary>A liquid slosh: a band-passed noise swell, a low body ring, a few bubbles and
    /// an occasional tick or metallic ping.</summary>
    public static void Slosh(float[] b, int at, float amp, Rand r)
    {
        // A 0.5 s swell of noise band-passed around 400 to 550 Hz, then low-passed at 1.8 kHz,
        // under an AD envelope of 70 ms attack and 0.35 s decay.
        var bp = Biquad.BandPass(r.Range(400f, 550f), 0.6f);
        var lp = Biquad.LowPass(1800f, 0.7f);
        for (int n = N(0.5f), i = 0; i < n && at + i < b.Length; i++)
        {
            float t = i / (float)SR;
            b[at + i] += amp * 0.6f * lp.Process(bp.Process(r.White() * AD(t, 0.07f, 0.35f)));
        }
        // A low body ring at 70 to 100 Hz, 30 ms after the slosh starts.
        Ring(b, at + N(0.03f), r.Range(70f, 100f), 0.12f, amp * 0.25f, 0.01f);
        // 2 + r.Int(5) bubbles are placed 20 to 300 ms into the slosh.
        for (int i = 0, k = 2 + r.Int(5); i < k; i++)
            Dsp.Bubble(b, at + N(r.Range(0.02f, 0.3f)), r.Range(2f, 7f), amp * r.Range(0.01f, 0.04f), 0.1f);
        // About one slosh in seven also gets a bright tick.
        if (r.Chance(0.15f)) Tick(b, at + N(r.Range(0.02f, 0.1f)), r.Range(2500f, 4000f), amp * 0.08f, 0.05f, r);
        // Occasional metallic ping
        if (r.Chance(0.1f))
        {
            int p = at + N(r.Range(0.03f, 0.12f));
            Ring(b, p, r.Range(110f, 150f), 0.08f, amp * 0.30f, 0.002f);
            Metal(b, p, r.Range(700f, 950f), amp * 0.08f, 0.10f, r, 6);
        }
    }

    /// <summary>Cosine fade over the last sec seconds of the buffer</summary>
    public static void FadeOut(float[] b, float sec)
    {
        // n is clipped to the buffer length. The gain follows a half cosine from just under 1 to
        // exactly 0 at the last sample, because of the (i + 1) / n step.
        for (int n = Math.Min(b.Length, N(sec)), i = 0; i < n; i++)
            b[b.Length - n + i] *= 0.5f + 0.5f * MathF.Cos(MathF.PI * (i + 1) / n);
    }

    /// <summary>A reed horn voice: each honk is a band-limited pulse wave at f0 that glides up
    /// onto its pitch, with a pop on every period, then shaped by resonance filters scaled by
    /// sqrt(f0 / 450) and soft-saturated.</summary>
    public static void HornVoice(float[] b, float f0, (float at, float dur)[] honks, Rand r)
    {
        // Every honk is first summed into tmp, so all resonators filter the combined source in one
        // pass over the buffer.
        var tmp = new float[b.Length];
        var jw = new Drift(r, 40f);
        foreach (var (at, dur) in honks)
        {
            // Each honk runs for its duration plus a 40 ms tail, clipped to the buffer length.
            int s = N(at), n = Math.Min(b.Length, N(at + dur + 0.04f));
            double p = r.Next();
            for (int i = s; i < n; i++)
            {
                float t = (i - s) / (float)SR;
                // A 12 ms fade-in, then after dur an exponential release with a 7 ms time
                // constant.
                float e = Smooth(0f, 0.012f, t) * (t > dur ? MathF.Exp(-(t - dur) / 0.007f) : 1f);
                // Each honk starts 4 % flat and settles onto f0 with a 25 ms time constant, plus
                // 0.4 % drift.
                float f = f0 * (1f - 0.04f * MathF.Exp(-t / 0.025f)) * (1f + 0.004f * jw.Next());
                double prev = p;
                p += f / SR;
                float ph = (float)(p - Math.Floor(p));
                float T = f / SR;
                // A pulse at 0.3 for 70 % of the period and -0.7 for 30 %, which averages to zero
                // (0.3 x 0.7 = 0.7 x 0.3). The step up at phase 0 and the step down at 0.7 each
                // get a PolyBLEP correction.
                float v = (ph < 0.7f ? 0.3f : -0.7f) + 0.5f * (Blep(ph, T) - Blep((ph - 0.7f + 1f) % 1f, T));
                tmp[i] += e * v;
                // A change in the integer part of p marks the start of a new period, so one pop is
                // added per cycle.
                if (Math.Floor(p) != Math.Floor(prev))
                    tmp[i] += e * 1.5f * (1f + 0.1f * r.Gauss());  // closure pop
            }
        }
        // Resonances move with the square root of pitch; f0 = 450 leaves them unchanged, and f0 =
        // 900 raises them by about 1.41.
        float scale = MathF.Sqrt(f0 / 450f);
        var rA = Biquad.HighPass(330f * scale, 0.7f);
        var rB = Biquad.BandPass(1100f * scale, 2.0f);
        var rC = Biquad.BandPass(2200f * scale, 2.5f);
        var rD = Biquad.BandPass(3300f * scale, 3.0f);
        var rE = Biquad.BandPass(4600f * scale, 3.0f);
        var lp = Biquad.LowPass(6500f, 0.7f);
        for (int i = 0; i < b.Length; i++)
        {
            float h = tmp[i];
            float d = 0.30f * rA.Process(h) + rB.Process(h) + rC.Process(h)
                    + 0.7f * rD.Process(h) + 0.4f * rE.Process(h);
            // tanh soft-saturates the resonated sum, then the result is low-passed and halved.
            b[i] += lp.Process(MathF.Tanh(2f * d)) * 0.5f;  // lip-reed saturation
        }
    }

    /// <summary>PolyBLEP residual for a step at phase zero</summary>
    private static float Blep(float t, float dt)
    {
        // Correction just after the step (t < dt) and just before the next one (t > 1 - dt); it is
        // zero elsewhere in the period.
        if (t < dt) { t /= dt; return t + t - t * t - 1f; }
        if (t > 1f - dt) { t = (t - 1f) / dt; return t * t + t + t + 1f; }
        return 0f;
    }

    /// <summary>A starter motor: a whine whose pitch follows rpm, a once-per-turn lobe and a
    /// brush hiss scaled by load; after release the pitch briefly rises and spins down.</summary>
    public static float[] Starter(float[] rpm, float[] load, float on, float off, Rand r)
    {
        int n = rpm.Length;
        // Rendering starts 10 ms before the switch-on time, clamped to the buffer start, and
        // reaches up to the end of the rpm track.
        int start = Math.Max(0, N(on - 0.01f));
        int stop = N(off);
        var o = new float[n];
        var hiss = Biquad.BandPass(2800f, 0.7f);
        var hp = Biquad.HighPass(150f, 0.7f);
        var body = Biquad.Peak(900f, 1.2f, 6f);
        double ph = 0d;
        float last = 0f;
        for (int i = start; i < n; i++)
        {
            float t = i / (float)SR;
            float hz, env;
            if (i < stop)
            {
                // While engaged, phase rate is rpm / 60 x 12.5; at 240 rpm that is 50 Hz, which
                // puts the first whine harmonic (11 x p) at 550 Hz and the lobe (24 x p) at 1200
                // Hz.
                hz = rpm[i] / 60f * 12.5f;
                // Level runs from 0.55 unloaded to 1 at full load and fades in over 50 ms around
                // the switch-on time.
                env = (0.55f + 0.45f * load[i]) * Smooth(on - 0.01f, on + 0.04f, t);
                last = hz;
            }
            else
            {
                float u = (i - stop) / (float)SR;
                // After release the pitch rises up to 50 % with a 40 ms time constant while
                // falling with a 0.3 s one. Level decays with 70 ms and the loop stops once it is
                // below 0.0001, about 0.65 s after release.
                hz = last * (1f + 0.5f * (1f - MathF.Exp(-u / 0.04f))) * MathF.Exp(-u / 0.3f);
                env = MathF.Exp(-u / 0.07f);
                if (env < 0.0001f) break;
            }
            ph += hz / SR;
            float p = (float)(ph - Math.Floor(ph));
            float whine = 0f;
            for (int k = 1; k <= 6; k++)
                whine += MathF.Sin(MathF.Tau * (11 * k * p % 1f)) / MathF.Pow(k, 1.1f);
            float lobe = 0.35f * MathF.Sin(MathF.Tau * (24f * p % 1f));
            // load is still read after release, so rpm and load must both cover the whole output
            // length.
            float v = env * (0.45f * whine + lobe + 0.8f * hiss.Process(r.White()) * (0.4f + 0.6f * load[i]));
            o[i] = hp.Process(body.Process(v));
        }
        return Normalize(o, 0f);
    }

    /// <summary>Seconds to samples</summary>
    public static int N(float sec) => (int)(sec * SR);

    /// <summary>Wraps a buffer onto n samples by summing every overhang back to the start.</summary>
    public static float[] Fold(float[] b, int n)
    {
        // Each sample lands at its index modulo n; with n = 100, sample 130 adds onto 30. Buffers
        // longer than 2n wrap more than once.
        var o = new float[n];
        for (int i = 0; i < b.Length; i++) o[i % n] += b[i];
        return o;
    }

    /// <summary>Filters a loop twice so the filter state is already warm at the seam.</summary>
    public static float[] LoopFilter(float[] x, params Biquad[] f)
    {
        // The first pass only warms the filters; its outputs are overwritten by the second pass,
        // which starts with state carried over from the loop end.
        var o = new float[x.Length];
        for (int pass = 0; pass < 2; pass++)
            for (int i = 0; i < x.Length; i++)
            {
                float v = x[i];
                for (int k = 0; k < f.Length; k++) v = f[k].Process(v);
                o[i] = v;
            }
        return o;
    }

    public static float[] LoopWhite(Rand r, int n)
    {
        var o = new float[n];
        for (int i = 0; i < n; i++) o[i] = r.White();
        return o;
    }

    /// <summary>Seamless pink noise: white noise through a pink filter, run twice around the loop.</summary>
    public static float[] LoopPink(Rand r, int n)
    {
        var w = LoopWhite(r, n);
        var o = new float[n];
        // Six leaky one-pole sections plus a one-sample delay term, summed to tilt white noise
        // towards pink. The first pass only settles them so the kept pass is seamless.
        float b0 = 0f, b1 = 0f, b2 = 0f, b3 = 0f, b4 = 0f, b5 = 0f, b6 = 0f;
        for (int pass = 0; pass < 2; pass++)
            for (int i = 0; i < n; i++)
            {
                float x = w[i];
                b0 = 0.99886f * b0 + x * 0.0555179f;
                b1 = 0.99332f * b1 + x * 0.0750759f;
                b2 = 0.969f * b2 + x * 0.153852f;
                b3 = 0.8665f * b3 + x * 0.3104856f;
                b4 = 0.55f * b4 + x * 0.5329522f;
                b5 = -0.7616f * b5 - x * 0.016898f;
                o[i] = (b0 + b1 + b2 + b3 + b4 + b5 + b6 + x * 0.5362f) * 0.11f;
                // b6 is updated after the output, so it adds the previous input on the next
                // sample.
                b6 = x * 0.115926f;
            }
        return o;
    }

    /// <summary>Seamless brown noise: leaky integrated white noise, run twice around the loop.</summary>
    public static float[] LoopBrown(Rand r, int n)
    {
        var w = LoopWhite(r, n);
        var o = new float[n];
        float acc = 0f;
        for (int pass = 0; pass < 2; pass++)
            for (int i = 0; i < n; i++)
            {
                // The 0.998 leak keeps the integrator bounded; 3.5 brings the output back up to a
                // usable level.
                acc = (acc + w[i] * 0.02f) * 0.998f;
                o[i] = acc * 3.5f;
            }
        return o;
    }

    /// <summary>A slow zero-mean random curve over n samples, cosine-interpolated between random
    /// points at about hz per second, wrapping exactly at the loop end.</summary>
    public static float[] LoopDrift(Rand r, int n, float hz)
    {
        // k random points over the loop, at least 2. A 10 s loop (441000 samples) at 0.5 Hz gives
        // 5 points.
        int k = Math.Max(2, (int)MathF.Round(hz * n / SR));
        var pts = new float[k];
        for (int i = 0; i < k; i++) pts[i] = r.White();
        var o = new float[n];
        double sum = 0d;
        for (int i = 0; i < n; i++)
        {
            // x maps the sample position onto the point index; the last segment blends pts[k - 1]
            // back into pts[0], so the curve wraps exactly.
            double x = (double)i * k / n;
            int j = (int)x;
            float w = 0.5f - 0.5f * MathF.Cos(MathF.PI * (float)(x - j));
            o[i] = pts[j] + (pts[(j + 1) % k] - pts[j]) * w;
            sum += o[i];
        }
        // The mean is removed after the curve is built, so it is zero over the loop.
        float mean = (float)(sum / n);
        for (int i = 0; i < n; i++) o[i] -= mean;
        return o;
    }

    /// <summary>Integrates a per-sample frequency track into a phase track, nudged so it
    /// completes a whole number of cycles over the loop.</summary>
    public static float[] LoopPhase(float[] hz)
    {
        // cycles is the total phase the frequency track would cover over the loop.
        int n = hz.Length;
        double cycles = 0d;
        foreach (float h in hz) cycles += h;
        cycles /= SR;
        // The distance to the nearest whole cycle count is spread evenly over every sample. A
        // steady 100.3 Hz over 44100 samples gives 100.3 cycles, so each step drops 0.3 / 44100
        // and the phase closes at exactly 100.
        double fix = (Math.Round(cycles) - cycles) / n;
        double p = 0d;
        var o = new float[n];
        for (int i = 0; i < n; i++)
        {
            // Output is the wrapped phase in [0, 1), starting at 0 on the first sample.
            o[i] = (float)(p - Math.Floor(p));
            p += hz[i] / (double)SR + fix;
        }
        return o;
    }

    /// <summary>Linearly interpolated read at a fractional position, wrapping around the loop.</summary>
    public static float ReadLoop(float[] b, float pos)
    {
        int n = b.Length;
        // Negative positions wrap as well: with n = 100, pos = -0.25 gives i = 99 and fr = 0.75,
        // so the read is 0.75 of the way from b[99] to b[0].
        int i = (int)MathF.Floor(pos);
        float fr = pos - i;
        i = (i % n + n) % n;
        return b[i] + (b[(i + 1) % n] - b[i]) * fr;
    }

    /// <summary>Adds src into dst scaled to the given RMS level.</summary>
    public static void AddRms(float[] dst, float[] src, float rms)
    {
        // RMS is measured over the whole source; a silent source is skipped so there is no
        // division by zero.
        float cur = Rms(src);
        if (cur < 1e-12f) return;
        float g = rms / cur;
        // Only the overlap of the two arrays is mixed.
        for (int i = 0; i < dst.Length && i < src.Length; i++) dst[i] += src[i] * g;
    }

    /// <summary>Reverb for a loop: runs two copies back to back and keeps the second so the
    /// tail of the end wraps into the start.</summary>
    public static void LoopSpace(float[] b, float wet, float size, float damp)
    {
        // The second copy starts with the reverb tail of the first already ringing, so the kept
        // half sounds as if the loop had been playing before.
        int n = b.Length;
        var two = new float[2 * n];
        Array.Copy(b, two, n);
        Array.Copy(b, 0, two, n, n);
        Space(two, wet, size, damp);
        Array.Copy(two, n, b, 0, n);
    }

    /// <summary>Removes DC from a loop (twice round so the blocker is settled), sets its RMS level
    /// and soft-limits it.</summary>
    public static float[] LoopFinish(float[] b, float rmsDb = -20f)
    {
        // The first pass only settles the DC blocker; the second pass writes the kept output.
        var dc = default(DcBlocker);
        var o = new float[b.Length];
        for (int pass = 0; pass < 2; pass++)
            for (int i = 0; i < b.Length; i++) o[i] = dc.Process(b[i]);
        float rms = Rms(o);
        // Db turns the target level into a gain; the default -20 dB gives an RMS of 0.1.
        // Near-silent loops are left unscaled.
        if (rms > 1e-9f) Scale(o, Db(rmsDb) / rms);
        SoftLimit(o, -1f);
        return o;
    }

    /// <summary>One combustion event: loop position in samples, level, cylinder and the local
    /// firing period in samples.</summary>
    public struct Firing
    {
        /// <summary>
        /// T is a double so fractional sample positions stay exact across long loops.
        /// </summary>
        public double T; public float Amp; public int Cyl; public float Period;
        public Firing(double t, float amp, int cyl, float period) { T = t; Amp = amp; Cyl = cyl; Period = period; }
    }

    /// <summary>
    /// Parameter set for EngineLoop and RenderEngine; any layer level at or below -90 dB skips that
    /// layer entirely.
    /// </summary>
    public sealed class EngineSpec
    {
        // Firing pattern: per-cylinder level and timing offsets (in firing slots), random jitter
        // and a slow sinusoidal timing hunt over HuntCycles periods of the loop.
        public int Cyl = 4, Cycles = 20, HuntCycles = 1;
        /// <summary>
        /// Cycles engine cycles of two revolutions each set the loop length together with Rpm.
        /// </summary>
        public float Rpm = 1000f;
        /// <summary>
        /// Per-cylinder level factor, indexed by firing number modulo Cyl; null means 1 for every
        /// cylinder, otherwise it needs at least Cyl entries.
        /// </summary>
        public float[] CylAmp;
        /// <summary>
        /// Per-cylinder timing offset in firing slots; null means none, otherwise it needs at least
        /// Cyl entries.
        /// </summary>
        public float[] CylTime;
        public float AmpJit = 0.05f, TimeJit = 0.004f, Hunt;
        // Gas pulse rise and decay times
        public float RiseMs = 0.25f, DecayMs = 3f;
        // Band-passed turbulence noise per firing
        public float Turb = 0.3f, TurbMs = 3f, TurbHz = 1000f;
        // Exhaust delay rings, each (ms, feedback, damping)
        public (float ms, float fb, float damp)[] Pipes = { (5f, -0.50f, 2500f) };
        // Peaking EQ bands on the exhaust, each (hz, q, dB)
        public (float hz, float q, float db)[] Peaks = Array.Empty<(float, float, float)>();
        /// <summary>
        /// LowPass is the exhaust cutoff, with a second, gentler low-pass at 2.5 times it. Drive
        /// sets how hard the peak-normalised exhaust hits tanh.
        /// </summary>
        public float LowPass = 1500f, HighPass = 28f, Drive = 1.2f;
        /// <summary>
        /// Mechanical noise level relative to exhaust RMS, its band centre, the decay of its
        /// per-firing bursts, and the base level it keeps between firings.
        /// </summary>
        public float MechDb = -24f, MechHz = 2500f, MechMs = 6f, MechFloor = 0.3f;
        // Optional layers; a level at or below -90 dB switches the layer off.
        public float KnockDb = -99f, KnockHz = 1200f, KnockMs = 18f, KnockLead = 0.78f;
        public float ValveDb = -99f, RattleDb = -99f, RattleHz = 2000f, RattleChance = 0.5f;
        /// <summary>
        /// Intake noise level relative to exhaust RMS and its low-pass cutoff.
        /// </summary>
        public float IntakeDb = -30f, IntakeHz = 600f;
    }

    /// <summary>Inharmonic mode ratios of the knock ring</summary>
    private static readonly float[] KnockRatios = { 1f, 1.37f, 1.86f, 2.41f, 2.93f, 3.62f, 4.40f };

    /// <summary>Default four-cylinder petrol idle.</summary>
    public static EngineSpec PetrolEngine() => new EngineSpec
    {
        Cyl = 4, Rpm = 1000f, Cycles = 20,
        CylAmp = new[] { 1f, 0.92f, 1.06f, 0.95f },
        CylTime = new[] { 0f, 0.012f, -0.008f, 0.006f },
        AmpJit = 0.06f, TimeJit = 0.006f, Hunt = 0.012f, HuntCycles = 2,
        RiseMs = 0.25f, DecayMs = 3f,
        Turb = 0.4f, TurbMs = 3f, TurbHz = 900f,
        Pipes = new[] { (5.2f, -0.45f, 2500f), (1.9f, 0.3f, 4000f) },
        Peaks = new[] { (95f, 1.2f, 3f), (230f, 2f, 4f), (480f, 2.5f, 3f) },
        LowPass = 1500f, HighPass = 35f, Drive = 1.3f,
        MechDb = -22f, MechHz = 2800f, MechMs = 6f, MechFloor = 0.4f,
        ValveDb = -30f, IntakeDb = -26f,
    };

    /// <summary>Renders Cycles engine cycles (two revolutions each) as one seamless loop: evenly
    /// spaced firings with per-cylinder offsets and levels, a slow sinusoidal timing hunt and
    /// random jitter. tweak may edit the firing list before rendering.</summary>
    public static float[] EngineLoop(EngineSpec s, Rand r, Action<List<Firing>, Rand> tweak = null)
    {
        // Each engine cycle is 120 / Rpm seconds; at 1000 rpm and 20 cycles R is 105840 samples,
        // or 2.4 s.
        int R = (int)Math.Round(SR * 120.0 / s.Rpm * s.Cycles);
        int fires = s.Cycles * s.Cyl;
        // With four cylinders that is 80 firings, one every 1323 samples, about 30 ms.
        double step = (double)R / fires;
        // The offset amplitude is chosen so its slope over ideal equals Hunt; the local firing
        // period then varies by plus or minus Hunt, matching the Period stored below. Hunt = 0.012
        // gives a 1.2 % swing.
        double wave = s.Hunt * R / (MathF.Tau * Math.Max(1, s.HuntCycles));  // sinusoidal period error
        double jp = r.Range(0f, MathF.Tau);
        var list = new List<Firing>(fires);
        for (int n = 0; n < fires; n++)
        {
            int cyl = n % s.Cyl;
            double ideal = n * step;
            double pos = ideal + wave * Math.Sin(MathF.Tau * s.HuntCycles * ideal / R + jp)
                       + (s.CylTime != null ? s.CylTime[cyl] : 0f) * step
                       + r.Gauss() * s.TimeJit * step;
            float a = (s.CylAmp != null ? s.CylAmp[cyl] : 1f) * (1f + s.AmpJit * r.Gauss());
            // Offsets may push a firing past either end of the loop, so its position is wrapped
            // back into [0, R).
            pos = (pos % R + R) % R;
            // Negative levels from the jitter are clamped to 0.
            list.Add(new Firing(pos, MathF.Max(0f, a), cyl, (float)(step * (1.0 + s.Hunt * Math.Cos(MathF.Tau * s.HuntCycles * ideal / R + jp)))));
        }
        // tweak sees the finished firing list and may change it before rendering.
        if (tweak != null) tweak(list, r);
        // Rendered in loop mode with n = R, then DC-blocked, levelled and limited.
        return LoopFinish(RenderEngine(s, list, R, true, r));
    }

    /// <summary>
    /// In loop mode every time wraps into [0, n); otherwise times outside [0, m) return -1, which
    /// callers test for and skip.
    /// </summary>
    private static double Place(double t, int n, int m, bool loop)
        => loop ? ((t % n) + n) % n : ((t < 0 || t >= m) ? -1 : t);

    /// <summary>
    /// In loop mode f runs over the loop twice; the first pass only warms filter state, and the
    /// second overwrites every output.
    /// </summary>
    private static void Run(int n, bool loop, Action<int> f)
    {
        if (loop) for (int i = 0; i < n; i++) f(i);
        for (int i = 0; i < n; i++) f(i);
    }

    /// <summary>Renders a list of firings: gas pulses through the exhaust pipes, drive and
    /// filters, plus mechanical noise, knock, valve ticks, panel rattle and intake layers mixed
    /// relative to the exhaust level. In loop mode every layer is folded onto n samples and
    /// each filter runs twice around the loop.</summary>
    public static float[] RenderEngine(EngineSpec s, List<Firing> fires, int n, bool loop, Rand r)
    {
        // Loop buffers get an extra third of a second (14700 samples) so pulses and rings from
        // late firings are captured before folding.
        int len = loop ? n + SR / 3 : n;
        var ex = new float[len];   // gas pulses
        var tb = new float[len];   // turbulence
        var me = new float[len];   // excitation for mechanical noise
        var ie = new float[len];   // intake pulses
        var kn = new float[len];
        var va = new float[len];
        var ra = new float[len];
        // Nominal samples between firings; at 1000 rpm and four cylinders it is 1323.
        float t0 = SR * 120f / (s.Rpm * s.Cyl);
        // Each cylinder gets its own knock modes, detuned up to 5 %, so knocks differ by cylinder.
        var micro = new float[s.Cyl][];
        for (int i = 0; i < s.Cyl; i++)
        {
            micro[i] = new float[KnockRatios.Length];
            for (int k = 0; k < KnockRatios.Length; k++)
                micro[i][k] = s.KnockHz * KnockRatios[k] * (1f + 0.05f * r.White());
        }
        foreach (var f in fires)
        {
            // Pulse time constants scale with the local firing period
            float sc = Math.Clamp(f.Period / t0, 0.6f, 3f);
            float fs = 0.001f * SR * sc;
            float rise = s.RiseMs * fs;
            float decay = s.DecayMs * fs;
            float trb = s.TurbMs * fs;
            float mech = s.MechMs * fs;
            int centre = (int)Math.Floor(f.T);
            float frac = (float)(f.T - centre);
            // Each pulse runs to 8 times its longest time constant, where exp(-8) is about 0.0003.
            // With MechMs 6 at nominal pace that is 264 x 8 + 2 = 2114 samples.
            int reach = (int)MathF.Max(decay, MathF.Max(trb, mech)) * 8 + 2;
            for (int k = 0; k < reach; k++)
            {
                int i = centre + k;
                if (i >= len) break;
                // dx measures from the exact fractional firing time; the first sample is skipped
                // when it falls before it.
                float dx = k - frac;
                if (i < 0 || dx < 0) continue;
                // Gas pulse shape: a fast rise over rise samples times a slower decay over decay
                // samples.
                ex[i] += f.Amp * (1f - MathF.Exp(-dx / rise)) * MathF.Exp(-dx / decay);
                tb[i] += f.Amp * r.White() * MathF.Exp(-dx / trb);
                me[i] += f.Amp * MathF.Exp(-dx / mech);
            }
            // Intake pulse: a Hann window centred half a period after the firing
            var vph = Place(f.T + 0.5 * f.Period, n, len, loop);
            if (vph >= 0)
            {
                // The window spans 60 % of the period and may start before the buffer; in loop
                // mode such samples wrap to the loop end.
                int wlen = Math.Max(2, (int)(0.6f * f.Period));
                int vs = (int)vph - wlen / 2;
                for (int k = 0; k < wlen; k++)
                {
                    int i = vs + k;
                    if (loop) i = (i % n + n) % n;
                    if (i >= 0 && i < len)
                        ie[i] += f.Amp * Hann((k + 0.5f) / wlen);
                }
            }
            // Knock ahead of the firing, ringing on the cylinder's own mode set
            if (s.KnockDb > -90f)
            {
                // The knock lands KnockLead periods before the firing (0.78 by default).
                var ktr = Place(f.T - s.KnockLead * f.Period, n, len, loop);
                if (ktr >= 0)
                    Knock(kn, (int)ktr, micro[f.Cyl % s.Cyl], f.Amp * (1f + 0.25f * r.Gauss()), s.KnockMs, r);
            }
            if (s.ValveDb > -90f)
                for (int k = 0; k < 2; k++)
                {
                    // Two valve ticks per firing, at 31 % and 83 % of the period, each jittered by
                    // about 1 % of a period.
                    var vt = Place(f.T + (k == 0 ? 0.31 : 0.83) * f.Period + r.Gauss() * 0.01 * f.Period, n, len, loop);
                    if (vt >= 0) ValveTick(va, (int)vt, r.Range(0.5f, 1f), r);
                }
            // Panel rattle on a random share of the firings
            if (s.RattleDb > -90f && r.Chance(s.RattleChance * Math.Min(1f, f.Amp)))
            {
                // Rattles start 1 to 4 ms after the firing, converted here to samples.
                var at = Place(f.T + r.Range(0.001f, 0.004f) * SR, n, len, loop);
                if (at >= 0)
                    Rattle(ra, (int)at, s.RattleHz, f.Amp * r.Range(0.4f, 1f), r);
            }
        }
        // Overhang past the loop end, including pulse tails, is summed back onto its start.
        if (loop) { ex = Fold(ex, n); tb = Fold(tb, n); me = Fold(me, n); ie = Fold(ie, n); kn = Fold(kn, n); va = Fold(va, n); ra = Fold(ra, n); }
        var pipes = new Pipe[s.Pipes.Length];
        for (int i = 0; i < pipes.Length; i++)
            pipes[i] = new Pipe(s.Pipes[i].ms, s.Pipes[i].fb, s.Pipes[i].damp);
        var peaks = new Biquad[s.Peaks.Length];
        for (int i = 0; i < peaks.Length; i++)
            peaks[i] = Biquad.Peak(s.Peaks[i].hz, s.Peaks[i].q, s.Peaks[i].db);
        var tbf = Biquad.BandPass(s.TurbHz, 0.7f);
        var dc = default(DcBlocker);
        var exh = new float[n];
        // Turbulence is band-passed and added to the gas pulses, then run through the pipes in
        // series and DC-blocked.
        Run(n, loop, i =>
        {
            float v = ex[i] + s.Turb * tbf.Process(tb[i]);
            for (int k = 0; k < pipes.Length; k++) v = pipes[k].Process(v);
            exh[i] = dc.Process(v);
        });
        // Peak normalisation means Drive alone sets how hard tanh is hit; gl rescales so a
        // full-scale peak returns to 1. At Drive 1.3, tanh is 0.862 and gl is about 1.16.
        var pk = MathF.Max(Peak(exh), 1e-9f);
        var dr = s.Drive / pk;
        var gl = 1f / MathF.Tanh(s.Drive);
        for (int i = 0; i < n; i++) exh[i] = MathF.Tanh(exh[i] * dr) * gl;
        var lp1 = Biquad.LowPass(s.LowPass, 0.75f);
        var lp2 = Biquad.LowPass(s.LowPass * 2.5f, 0.6f);
        var hp = Biquad.HighPass(s.HighPass, 0.7f);
        var pre = exh;
        exh = new float[n];
        Run(n, loop, i =>
        {
            float v = pre[i];
            for (int k = 0; k < peaks.Length; k++) v = peaks[k].Process(v);
            exh[i] = hp.Process(lp2.Process(lp1.Process(v)));
        });
        // Exhaust RMS is the reference for every added layer; MechDb = -22 puts mechanical noise
        // at about 0.079 of it.
        float k2 = Rms(exh);
        var mix = (float[])exh.Clone();
        if (s.MechDb > -90f)
        {
            var w = LoopWhite(r, n);
            var mech = new float[n];
            var bp = Biquad.BandPass(s.MechHz, 0.9f);
            var mhp = Biquad.HighPass(600f, 0.7f);
            // Mechanical noise follows the per-firing bursts in me on top of the steady MechFloor.
            Run(n, loop, i => mech[i] = mhp.Process(bp.Process(w[i] * (s.MechFloor + me[i]))));
            AddRms(mix, mech, k2 * Db(s.MechDb));
        }
        if (s.KnockDb > -90f) AddRms(mix, kn, k2 * Db(s.KnockDb));
        if (s.ValveDb > -90f) AddRms(mix, va, k2 * Db(s.ValveDb));
        if (s.RattleDb > -90f) AddRms(mix, ra, k2 * Db(s.RattleDb));
        if (s.IntakeDb > -90f)
        {
            var q = LoopPink(r, n);
            var inl = new float[n];
            var ilp = Biquad.LowPass(s.IntakeHz, 0.7f);
            // Intake pink noise keeps a base of 0.4 and swells with each intake window.
            Run(n, loop, i => inl[i] = ilp.Process(q[i] * (0.4f + ie[i])));
            AddRms(mix, inl, k2 * Db(s.IntakeDb));
        }
        // A final 25 Hz high-pass over the whole mix, also run twice in loop mode.
        var fhp = Biquad.HighPass(25f, 0.7f);
        var o = new float[n];
        Run(n, loop, i => o[i] = fhp.Process(mix[i]));
        return o;
    }

    /// <summary>One knock: two short noise grains above the lowest mode, then the cylinder's
    /// mode set ringing out with falling levels.</summary>
    private static void Knock(float[] b, int at, float[] hz, float amp, float ms, Rand r)
    {
        // Both grains are placed relative to the cylinder's lowest knock mode.
        Grain(b, at, hz[0] * 2.2f, 0.5f, 0.0012f, amp * 1.6f, r);
        Grain(b, at, hz[0] * 4.5f, 0.7f, 0.0005f, amp * 0.8f, r);
        for (int i = 0; i < hz.Length; i++)
            Ring(b, at, hz[i] * (1f + 0.015f * r.White()), ms * 0.001f * r.Range(0.4f, 1.1f),
                 amp * r.Range(0.3f, 1f) / (1f + 0.25f * i), 0f, r.Range(0f, MathF.Tau));
    }

    /// <summary>
    /// A bright grain at full level plus one short ring at 0.3 of it.
    /// </summary>
    private static void ValveTick(float[] b, int at, float a, Rand r)
    {
        Grain(b, at, r.Range(4500f, 7500f), 2f, 0.0004f, a, r);
        Ring(b, at, r.Range(3000f, 4200f), 0.008f, a * 0.3f, 0f, r.Range(0f, MathF.Tau));
    }

    /// <summary>A panel rattle: one to three hits a few milliseconds apart, each a click and
    /// the first six plate modes, every hit quieter than the last.</summary>
    private static void Rattle(float[] b, int at, float hz, float amp, Rand r)
    {
        // Hits stop early if their start moves past the buffer end.
        int hits = 1 + r.Int(3);
        float a = amp;
        for (int k = 0; k < hits && at < b.Length; k++)
        {
            Grain(b, at, hz * 2f, 1f, 0.0005f, a * 0.5f, r);
            int m = 6;  // first six plate modes
            for (int i = 0; i < m; i++)
                Ring(b, at, hz * Plate[i] * (1f + 0.02f * r.White()),
                     r.Range(0.015f, 0.035f), a * r.Range(0.3f, 1f) / (1f + 0.4f * i), 0f, r.Range(0f, MathF.Tau));
            // Hits are 4 to 10 ms apart, and each is 40 to 80 % as loud as the one before.
            at += N(r.Range(0.004f, 0.01f));
            a *= r.Range(0.4f, 0.8f);
        }
    }

    /// <summary>Exhaust delay ring: y[n] = x[n] + g * lp(y[n - D])</summary>
    private sealed class Pipe
    {
        /// <summary>
        /// Circular delay line; a 5.2 ms pipe gives 229 samples, and at least one sample is kept.
        /// </summary>
        private readonly float[] _d;
        private readonly float _g;
        private int _w;
        private OnePole _lp;
        public Pipe(float ms, float fb, float damp)
        {
            _d = new float[Math.Max(1, (int)(ms * 0.001f * SR))];
            _g = fb;
            // The one-pole filter damps each trip around the delay, so high frequencies die out
            // faster.
            _lp = new OnePole(damp);
        }
        public float Process(float x)
        {
            // The slot at _w holds the oldest output, exactly one delay length back, so it is read
            // before being overwritten. A negative fb flips the sign on every trip.
            float y = x + _g * _lp.Process(_d[_w]);
            _d[_w] = y;
            if (++_w >= _d.Length) _w = 0;
            return y;
        }
    }
}
