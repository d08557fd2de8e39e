/*
 * Synthesises every sound in the game as static recipes. Each recipe takes a Rand and a variant
 * index and returns a float sample buffer. One-shot recipes size a buffer with Dsp.Buf, place
 * timed events into it through MachineKit, NatureKit, PeopleKit and Dsp helpers, and end with
 * Dsp.Finish. Loop recipes work on a length n, often with spare tail room, and close through
 * LoopFinish, FinishLoop or LoopMix. Where a recipe converts between seconds and samples itself,
 * it multiplies or divides by 44100. The draws from r are taken in code order, so adding, removing
 * or moving one changes every later draw and so the sound rendered for a given seed.
 */
using System;
using System.Collections.Generic;

namespace CampingManager.Audio;

/// <summary>The camping manager's sound library.</summary>
/// <remarks>
/// A recipe receives <c>r</c> and <c>variant</c> in [0, variants) and returns
/// the rendered samples.
/// </remarks>
public static class Recipes
{
    // ---------------- vehicles ----------------

    /// <summary>A petrol car idling.</summary>
    [Sound(Loop = true)]
    public static float[] EnginePetrol(Rand r, int v) => MachineKit.EngineLoop(MachineKit.PetrolEngine(), r, null);

    /// <summary>Diesel engine loop: heavier cycle, low clatter.</summary>
    [Sound(Loop = true)]
    public static float[] EngineDiesel(Rand r, int v) => MachineKit.EngineLoop(new MachineKit.EngineSpec
    {
        Cyl = 4, Rpm = 900f, Cycles = 18,
        CylAmp = new float[] { 1.00f, 0.86f, 1.10f, 0.93f },
        CylTime = new float[] { 0, 0.02f, -0.012f, 0.01f },
        AmpJit = 0.08f, TimeJit = 0.007f, Hunt = 0.010f, HuntCycles = 1,
        RiseMs = 0.20f, DecayMs = 3.5f,
        Turb = 0.35f, TurbMs = 4f, TurbHz = 700f,
        Pipes = new (float, float, float)[] { (8.5f, -0.5f, 1800f), (2.6f, 0.35f, 3000f) },
        Peaks = new (float, float, float)[] {
            (70f, 1, 4), (160f, 2, 3), (330f, 2, 3) },
        LowPass = 1200f, Drive = 1.4f,
        KnockDb = -10f, KnockHz = 1150f, KnockMs = 11f, ValveDb = -22f,
        MechDb = -20f, MechHz = 2000f, IntakeDb = -24f,
    }, r, null);

    /// <summary>Six-cylinder sports car at speed.</summary>
    [Sound(Loop = true)]
    public static float[] EngineSports(Rand r, int v) => MachineKit.EngineLoop(new MachineKit.EngineSpec
    {
        Cyl = 6, Rpm = 2800f, Cycles = 60,
        CylAmp = new float[] { 1, 0.90f, 1.08f, 0.95f, 1.04f, 0.88f },
        CylTime = new float[] { 0, 0.02f, -0.012f, 0.008f, -0.02f, 0.014f },
        AmpJit = 0.05f, TimeJit = 0.004f, Hunt = 0.006f, HuntCycles = 2,
        RiseMs = 0.08f, DecayMs = 1.0f,
        Turb = 0.5f, TurbMs = 1.2f, TurbHz = 2200f,
        Pipes = new (float, float, float)[] { (2.3f, -0.4f, 5000f), (0.85f, 0.3f, 7000f) },
        Peaks = new (float, float, float)[] {
            (180f, 1.5f, 3), (520f, 2, 4), (1300f, 2, 3) },
        LowPass = 4000f, Drive = 2.2f,
        MechDb = -27f, MechHz = 4000f, MechMs = 2f,
        ValveDb = -40f, IntakeDb = -26f, IntakeHz = 900f,
    }, r, null);

    /// <summary>A rough old four-cylinder with an uneven firing and two
    /// stumbles per loop.</summary>
    [Sound(Loop = true)]
    public static float[] EngineBanger(Rand r, int v) => MachineKit.EngineLoop(new MachineKit.EngineSpec
    {
        Cyl = 4, Rpm = 840f, Cycles = 21,
        CylAmp = new float[] { 1, 0.68f, 1.10f, 0.85f },
        CylTime = new float[] { 0, 0.040f, -0.030f, 0.025f },
        AmpJit = 0.15f, TimeJit = 0.020f, Hunt = 0.035f, HuntCycles = 3,
        RiseMs = 0.30f, DecayMs = 3.2f,
        Turb = 0.6f, TurbMs = 3.5f, TurbHz = 1100f,
        Pipes = new (float, float, float)[] { (5.8f, -0.35f, 2200f), (2.2f, 0.25f, 3500f) },
        Peaks = new (float, float, float)[] { (85f, 1.2f, 3), (260f, 2, 3) },
        LowPass = 2000f, Drive = 1.8f,
        MechDb = -18f, MechHz = 2400f, MechMs = 8f, MechFloor = 0.5f,
        ValveDb = -20f,
        IntakeDb = -26f,
        RattleDb=-14, RattleHz=1900, RattleChance=0.55f,
    }, r, (f, rr) =>
    {
        // Two firings nearly die and the one after fires harder.
        foreach (int i in new[] { 15 + rr.Int(8), 58 + rr.Int(10) })
        {
            // Scaling a firing by 0.06 leaves it barely audible. One index is 15 plus r.Int(8) and
            // the other is 58 plus r.Int(10), so each loop stumbles at different places. `with`
            // builds a new value rather than changing f[i] in place, which is why the result is
            // stored back into the list.
            f[i] = f[i] with { Amp = f[i].Amp * 0.06f };
            // The firing right after each weak one gets 1.25 times its amplitude. Because it reads
            // i + 1, the firing list must reach at least one entry past the later drawn index.
            f[i + 1] = f[i + 1] with { Amp = f[i + 1].Amp * 1.25f };
        }
    });

    /// <summary>High-revving eight-cylinder race engine.</summary>
    [Sound(Loop = true)]
    public static float[] EngineRace(Rand r, int v) => MachineKit.EngineLoop(new MachineKit.EngineSpec
    {
        Cyl = 8, Rpm = 7000f, Cycles = 117,
        CylAmp = new float[] { 1, 0.86f, 1.08f, 0.9f, 1.04f, 0.84f, 1.1f, 0.93f },
        CylTime = new float[] { 0, 0.03f, -0.015f, 0.02f, 0.008f, -0.025f, 0.015f, -0.01f },
        AmpJit = 0.05f, TimeJit = 0.006f, Hunt = 0.004f, HuntCycles = 1,
        RiseMs = 0.025f, DecayMs = 0.3f,
        Turb = 0.4f, TurbMs = 0.5f, TurbHz = 3500f,
        Pipes = new (float, float, float)[] { (1.7f, -0.45f, 9000f), (0.55f, 0.35f, 12000f) },
        Peaks = new (float, float, float)[] { (900f, 1.5f, 4), (2400f, 2, 4), (5200f, 2, 3) },
        LowPass = 9000f, Drive = 3f,
        MechDb = -28f, MechHz = 6000f, MechMs = 0.8f,
        IntakeDb = -24f, IntakeHz = 2500f,
    }, r, null);

    /// <summary>Tyres rolling over gravel: grit grains, the odd stone flick
    /// with small bounces, and a low rumble.</summary>
    [Sound(Loop = true)]
    public static float[] TyresGravel(Rand r, int v)
    {
        // grit gets 22050 entries beyond n, half of 44100, so grains and rings started close to t
        // = 4 have room to run on before Fold(grit, n) produces the mix that the n-length beds are
        // added to.
        int n = Dsp.N(4f);
        float[] grit = new float[n + 22050];
        // The same drift array first thins and thickens the grit density and later swells the
        // rumble, so the two layers rise and fall together.
        float[] drift = MachineKit.LoopDrift(r, n, 1.5f);
        // Two grit layers use independent random phases for their density sine; the second plays
        // at 0.7 of the first.
        for (int layer = 0; layer < 2; layer++)
        {
            float phase = r.Next();
            float level = layer == 0 ? 1f : 0.7f;
            // Event times step by successive r.Poisson(65f) draws until they pass 4; each time
            // becomes a sample index by multiplying by 44100.
            for (double t = r.Poisson(65f); t < 4d; t += r.Poisson(65f))
            {
                // at stays below 4 × 44100 = 176400 and is also the index into drift, so drift
                // must be at least that long.
                int at = (int)(t * 44100d);
                // Density is 0.55 plus a sine swing of ±0.25 plus 0.2 times drift. The term 5t/4
                // makes exactly five cycles between t = 0 and t = 4, so the pattern meets itself
                // at the loop end. At t = 0.4 with phase 0 the sine term is sin(2π·0.5) = 0,
                // leaving 0.55 plus the drift share.
                float density = 0.55f + 0.25f * MathF.Sin(Dsp.Tau * (5f * (float)t / 4f + phase)) + 0.2f * drift[at];
                // An event survives only when r.Next() does not exceed density, so stretches with
                // higher density keep more grain clusters.
                if (r.Next() > density)
                {
                    continue;
                }
                // Drawing between the logs of 600 and 5000 and then exponentiating spreads centre
                // frequencies evenly per octave: with an even draw, 600–1200 Hz gets the same
                // share as 2500–5000 Hz.
                float freq = MathF.Exp(r.Range(MathF.Log(600f), MathF.Log(5000f)));
                float spread = r.Range(0.004f, 0.03f);
                // exp(0.6·Gauss) spreads loudness multiplicatively: a draw of +1 gives about 1.82
                // times the 0.12 base and a draw of −1 about 0.55 times.
                float amp = level * 0.12f * MathF.Exp(0.6f * r.Gauss());
                // Each kept event becomes a cluster of 2 + r.Int(8) grains scattered over its
                // spread window. Each grain is detuned by 0.75–1.3 from the cluster frequency.
                for (int k = 0, count = 2 + r.Int(8); k < count; k++)
                {
                    Dsp.Grain(grit, at + Dsp.N(r.Next() * spread), freq * r.Range(0.75f, 1.3f), r.Range(0.8f, 2.5f), r.Range(0.0003f, 0.002f), amp * r.Range(0.3f, 1f), r);
                }
                // About 15 percent of events add a short ring at a random phase on top of their
                // grains.
                if (r.Chance(0.15f))
                {
                    MachineKit.Ring(grit, at, r.Range(2200f, 5500f), r.Range(0.004f, 0.012f), amp * 0.5f, 0f, r.Range(0f, Dsp.Tau));
                }
            }
            // A second, denser scatter of quiet grains at a fixed 0.03 base level fills the gaps
            // between clusters.
            for (double t = r.Poisson(150f); t < 4d; t += r.Poisson(150f))
            {
                Dsp.Grain(grit, (int)(t * 44100d), r.Range(1000f, 7000f), 1.2f, r.Range(0.0003f, 0.001f), level * 0.03f * r.Range(0.3f, 1f), r);
            }
        }
        // Stone flicks are sparse and placed once, outside the layer loop. Each flick is a bright
        // tick plus a 350–700 Hz ring at 0.4 of its level.
        for (double t = r.Poisson(3.5f); t < 4d; t += r.Poisson(3.5f))
        {
            int at = (int)(t * 44100d);
            float amp = r.Range(0.25f, 0.6f);
            MachineKit.Tick(grit, at, r.Range(2500f, 4500f), amp, 0.01f, r);
            MachineKit.Ring(grit, at, r.Range(350f, 700f), 0.02f, amp * 0.4f, 0.0005f, 0f);
            // Forty percent of flicks get follow-up bounces starting Dsp.N(0.06–0.25) after the
            // flick.
            if (r.Chance(0.4f))
            {
                int bounce = at + Dsp.N(r.Range(0.06f, 0.25f));
                int count = 1 + r.Int(3);
                for (int k = 0; k < count; k++)
                {
                    // Bounce k plays at amp × 0.15–0.35 divided by 1 + k, so the first, second and
                    // third bounces get full, half and a third of that share.
                    MachineKit.Tick(grit, bounce, r.Range(2800f, 5000f), amp * r.Range(0.15f, 0.35f) / (1 + k), 0.006f, r);
                    bounce += Dsp.N(r.Range(0.015f, 0.05f));
                }
            }
        }
        // mix holds the grit alone. Its RMS, level0, is the reference for the rumble and crunch
        // levels added below.
        float[] mix = MachineKit.Fold(grit, n);
        float level0 = Dsp.Rms(mix);
        float[] rumble = MachineKit.LoopFilter(MachineKit.LoopBrown(r, n), new[] { Biquad.LowPass(170f, 0.7f) });
        for (int i = 0; i < n; i++)
        {
            // The drift that shaped grit density also scales the rumble by 0.75 + 0.25 × drift, so
            // dense grit stretches get a fuller rumble.
            rumble[i] *= 0.75f + 0.25f * drift[i];
        }
        // crunch is white noise band-passed around 480 Hz, a steady mid layer under the grit.
        float[] crunch = MachineKit.LoopFilter(MachineKit.LoopWhite(r, n), new[] { Biquad.BandPass(480f, 0.8f) });
        // AddRms receives level0 scaled by Dsp.Db(-4f), and the next call level0 scaled by
        // Dsp.Db(-14f), so rumble and crunch follow whatever level the grit reached for this seed.
        MachineKit.AddRms(mix, rumble, level0 * Dsp.Db(-4f));
        MachineKit.AddRms(mix, crunch, level0 * Dsp.Db(-14f));
        return MachineKit.LoopFinish(mix, -20f);
    }

    /// <summary>Petrol engine start: starter cranking against compression,
    /// the catch and the flare settling to idle. Variant 2 stumbles while
    /// cranking.</summary>
    [Sound(Variants = 3)]
    public static float[] EngineStart(Rand r, int v)
    {
        MachineKit.EngineSpec spec = MachineKit.PetrolEngine();
        // lead is 0.05 s before cranking starts; the starter call below uses the same 0.05 as its
        // start.
        float lead = 0.05f;
        // Variant 0 catches after 0.42 s of cranking, variant 1 after 0.8 s and variant 2 after 1
        // s. Variant 2's long crank leaves room for its stumble window at 0.42–0.62 s.
        float crank = v switch { 0 => 0.42f, 1 => 0.8f, _ => 1f };
        float catchAt = lead + crank;
        // The buffer covers the crank plus 1.25 beyond the catch for the flare and the settling to
        // idle.
        int n = Dsp.N(catchAt + 1.25f);
        float crankRpm = r.Range(220f, 260f);
        float flareRpm = r.Range(1350f, 1600f);
        // idleRpm is fixed while the crank and flare speeds are drawn, so every seed settles
        // toward the same 950.
        float idleRpm = 950f;
        var firings = new List<MachineKit.Firing>();
        float[] rpm = new float[n];
        float[] load = new float[n];
        // The crank angle is in degrees and starts between 30 and 150, so the first 180-degree
        // boundary arrives after a different part of a stroke each time.
        double angle = r.Range(30f, 150f);
        // stroke counts completed half-turns; a firing is emitted each time floor(angle / 180)
        // changes.
        long stroke = (long)Math.Floor(angle / 180d);
        int caught = 0;
        for (int i = 0; i < n; i++)
        {
            float t = i / 44100f;
            // frac is the position inside the current 180-degree stroke, from 0 up to just under
            // 1.
            float frac = (float)(angle / 180d - Math.Floor(angle / 180d));
            // compression is 1 when frac + 0.08 is a whole number, which is at frac = 0.92 just
            // before each boundary, and 0 at frac = 0.42. The fourth power narrows the peak.
            float compression = MathF.Pow(0.5f + 0.5f * MathF.Cos(Dsp.Tau * (frac + 0.08f)), 4f);
            // Only variant 2 stumbles, and only between 0.42 and 0.62 s, which lies inside its
            // 1.05 s cranking span.
            bool stumble = v == 2 && t > 0.42f && t < 0.62f;
            float speed;
            if (t < catchAt)
            {
                // While cranking, speed dips by up to 40 percent at each compression peak, and
                // Dsp.Smooth(0.04f, 0.15f, t) shapes the start of cranking. With crankRpm 240 and
                // compression 1, the first two factors give 144.
                speed = crankRpm * (1f - 0.4f * compression) * Dsp.Smooth(0.04f, 0.15f, t);
                if (stumble)
                {
                    // The stumble multiplies speed by 1 plus 1.1 times a Hann window over its 0.2
                    // s span, so at the window's top the crank runs up to 2.1 times faster.
                    speed *= 1f + 1.1f * Dsp.Hann((t - 0.42f) / 0.2f);
                }
            }
            else
            {
                float since = t - catchAt;
                // target holds flareRpm for 0.18 s after the catch, then decays toward idle with a
                // 0.3 s constant. With flare 1500 and idle 950, at 0.48 s after the catch target
                // is 950 + 550 × e^−1 ≈ 1152.
                float target = idleRpm + (flareRpm - idleRpm) * MathF.Exp(-MathF.Max(0f, since - 0.18f) / 0.3f);
                // During the first 0.18 s after the catch, speed moves from 0.8 of the crank speed
                // toward target, so the engine does not jump straight to the flare speed.
                speed = Dsp.Lerp(crankRpm * 0.8f, target, Dsp.Smooth(0f, 0.18f, since));
            }
            // rpm and load are stored for every sample because the starter is rendered afterwards
            // from these arrays.
            rpm[i] = speed;
            // Load follows compression while cranking and is zero once the engine has caught.
            load[i] = t < catchAt ? compression : 0f;
            // speed / 60 gives turns per second; times 360 degrees and divided by 44100 samples
            // per second, this is the angle gained per sample. At 240 rpm that is about 0.0327
            // degrees.
            angle += speed / 60d * 360d / 44100d;
            long next = (long)Math.Floor(angle / 180d);
            // A changed stroke index means a 180-degree boundary was crossed on this sample. At
            // these speeds the angle moves far less than 180 degrees per sample, so at most one
            // boundary is crossed.
            if (next != stroke)
            {
                stroke = next;
                // period is samples per 180 degrees: 44100 × 60 / (2 × speed) = 1.323e6 / speed,
                // for example about 1393 samples at 950 rpm. Below 60 rpm the value 60 is used
                // instead, which caps period at 22050 samples.
                float period = 1.323e6f / MathF.Max(speed, 60f);
                float amp;
                if (t >= catchAt)
                {
                    // After the catch, the first two firings get 0.8; later ones rise by up to 0.5
                    // as speed moves from idle toward flare. Each carries an 8 percent Gaussian
                    // spread. caught++ counts the firings after the catch.
                    amp = (caught++ < 2 ? 0.8f : 0.8f + 0.5f * Dsp.Clamp01((speed - idleRpm) / (flareRpm - idleRpm))) * (1f + 0.08f * r.Gauss());
                }
                else if (stumble)
                {
                    // During the stumble, 70 percent of strokes fire partly, at 0.3–0.75, and the
                    // rest barely, at 0.06.
                    amp = r.Chance(0.7f) ? r.Range(0.3f, 0.75f) : 0.06f;
                }
                else
                {
                    // Ordinary cranking strokes stay weak at 0.12 with a 20 percent Gaussian
                    // spread.
                    amp = 0.12f * (1f + 0.2f * r.Gauss());
                }
                // The cylinder index cycles 0 to 3 from the running stroke count; period is passed
                // on with each firing.
                firings.Add(new MachineKit.Firing(i, amp, (int)(next % 4L), period));
            }
        }
        // RenderEngine receives the firing list built above, so the timing and amplitudes set here
        // drive the whole engine voice.
        float[] engine = MachineKit.RenderEngine(spec, firings, n, false, r);
        // The engine is normalized before mixing, so the 0.55 starter weight below is relative to
        // the normalized level.
        Dsp.Normalize(engine, 0f);
        // The starter is rendered from the recorded rpm and load arrays, with 0.05 and the catch
        // time plus 0.05 as its bounds.
        float[] starter = MachineKit.Starter(rpm, load, 0.05f, catchAt + 0.05f, r);
        float[] mix = new float[n];
        for (int i = 0; i < n; i++)
        {
            // engine, starter and mix all have length n, so the sum covers every sample.
            mix[i] = engine[i] + 0.55f * starter[i];
        }
        // A latch and a 160 Hz ring at Dsp.N(0.008f) and a metal tap at Dsp.N(0.05f) add short
        // clicks around the start of cranking.
        MachineKit.Latch(mix, Dsp.N(0.008f), 0.35f, r);
        MachineKit.Ring(mix, Dsp.N(0.008f), 160f, 0.04f, 0.25f, 0.001f, 0f);
        MachineKit.Metal(mix, Dsp.N(0.05f), 1250f, 0.12f, 0.05f, r, 6);
        // FadeOut with 0.35 closes the sound after the idle settles.
        MachineKit.FadeOut(mix, 0.35f);
        return Dsp.Finish(mix, -1f, 0.01f);
    }

    // ---------------- doors ----------------

    /// <summary>Car door closing: panel modes, latch and small rattles.</summary>
    [Sound(Variants = 4)]
    public static float[] CarDoor(Rand r, int v)
    {
        // Mode frequencies are divided by scale, so variant 1 at 0.8 sounds 1.25 times higher (72
        // Hz becomes 90 Hz) and variant 2 at 1.05 slightly lower.
        float scale = v switch { 0 => 1f, 1 => 0.8f, 2 => 1.05f, _ => 0.97f };
        // speed sets how hard the door closes: 1.6 for variant 2 and 0.45 for variant 3. It scales
        // amplitudes and onsets below.
        float speed = v switch { 2 => 1.6f, 3 => 0.45f, _ => 1f };
        // The hardest close, variant 2, gets a longer buffer for its louder tail.
        float[] b = Dsp.Buf(v == 2 ? 0.8f : 0.65f);
        // pop is the impact position, Dsp.N of 0.040 plus up to 0.010. The puff, rings, latches
        // and rattles below are all placed from it.
        int pop = Dsp.N(0.040f + r.Range(0f, 0.010f));
        // The puff starts Dsp.N(0.022f) before pop and gets 0.034 as its length, so it continues
        // past the impact.
        MachineKit.Puff(b, pop - Dsp.N(0.022f), 0.034f, 0.4f * speed, 240f, r);
        float[] door = new float[] { 72, 104, 138, 181, 236 };
        float[] dec = new float[] { 0.24f, 0.19f, 0.15f, 0.11f, 0.085f };
        float[] amp = new float[] { 1f, 0.8f, 0.62f, 0.45f, 0.3f };
        // tau shrinks for faster closes: 0.0025 / √1.6 ≈ 0.0020 for variant 2 and 0.0025 / √0.45 ≈
        // 0.0037 for variant 3. It goes in as Ring's sixth argument.
        float tau = 0.0025f / MathF.Sqrt(speed);
        for (int i = 0; i < door.Length; i++)
        {
            // Each panel mode is detuned by 0.05 times r.White(), and its amplitude scales
            // linearly with speed.
            MachineKit.Ring(b, pop, door[i] / scale * (1f + 0.05f * r.White()), dec[i], amp[i] * speed, tau, 0f);
        }
        float[] chan = new float[] { 300, 430, 590, 820 };
        for (int i = 0; i < chan.Length; i++)
        {
            // The four channel modes decay faster, from 0.05 down to 0.026, and scale with speed
            // to the power 1.5. The hard close gets 2.02 times and the gentle one 0.30 times, a
            // wider spread than the panel modes have.
            MachineKit.Ring(b, pop, chan[i] / scale * (1f + 0.06f * r.White()), 0.05f - 0.008f * i, 0.3f * speed * MathF.Sqrt(speed) * (1f - 0.2f * i), 0.001f, 0f);
        }
        // The first latch sits Dsp.N(0.001–0.004) after pop, and a second, softer one
        // Dsp.N(0.008–0.016) after that. Both scale with √speed.
        int latch = pop + Dsp.N(r.Range(0.001f, 0.004f));
        MachineKit.Latch(b, latch, 0.40f * MathF.Sqrt(speed), r);
        MachineKit.Latch(b, latch + Dsp.N(r.Range(0.008f, 0.016f)), 0.18f * MathF.Sqrt(speed), r);
        for (int i = 0; i < 3; i++)
        {
            // Three small rattles start Dsp.N offsets of about 0.002, 0.009 and 0.016 after pop
            // plus up to 0.003 jitter, falling to 0.75 and 0.5 of the first.
            MachineKit.Ring(b, pop + Dsp.N(0.002f + 0.007f * i + r.Range(0f, 0.003f)), r.Range(1100f, 2400f), r.Range(0.02f, 0.05f), 0.05f * speed * (1f - 0.25f * i), 0.0003f, r.Range(0f, Dsp.Tau));
        }
        Dsp.Space(b, 0.08f, 0.3f, 0.5f);
        return Dsp.Finish(b, -1f, 0.01f);
    }

    /// <summary>Boot lid closing. Variant 1 is the lower lid with extra rattle.</summary>
    [Sound(Variants = 2)]
    public static float[] CarBoot(Rand r, int v)
    {
        // Variant 1 gets a longer buffer and a 0.9 pitch factor that lowers every mode by 10
        // percent.
        float[] b = Dsp.Buf(v == 0 ? 0.85f : 0.95f);
        // s is the impact position; the puff begins Dsp.N(0.020f) before it.
        int s = Dsp.N(0.03f);
        float pitch = v == 0 ? 1.0f : 0.9f;
        MachineKit.Puff(b, s - Dsp.N(0.020f), 0.03f, 0.25f, 220f, r);
        // Six low lid modes from 54 to 247 Hz, with decays from 0.32 down to 0.10 and gains from 1
        // down to 0.3, give the main thump.
        float[] rat = new float[] { 54, 79, 106, 141, 186, 247 };
        float[] dr = new float[] { 0.32f, 0.27f, 0.22f, 0.17f, 0.13f, 0.10f };
        float[] gn = new float[] { 1f, 0.85f, 0.7f, 0.55f, 0.4f, 0.3f };
        for (int i = 0; i < rat.Length; i++)
        {
            MachineKit.Ring(b, s, rat[i] * pitch * (1f + 0.05f * r.White()), dr[i], gn[i], 0.002f, 0f);
        }
        float[] body = new float[] { 330, 480, 655, 905, 1220, 1580 };
        for (int i = 0; i < body.Length; i++)
        {
            // The higher body modes get random decays of 0.08–0.16 and gains of 0.18 / (1 +
            // 0.25i): 0.18 for the first and 0.08 for the sixth.
            MachineKit.Ring(b, s, body[i] * pitch * (1f + 0.04f * r.White()), r.Range(0.08f, 0.16f), 0.18f / (1f + 0.25f * i), 0.0008f, 0f);
        }
        // Two latch clicks: a firm one just after the impact and a softer one Dsp.N(0.01–0.02)
        // after it.
        MachineKit.Latch(b, s + Dsp.N(0.002f), 0.5f, r);
        MachineKit.Latch(b, s + Dsp.N(r.Range(0.01f, 0.02f)), 0.25f, r);
        // Only variant 1 adds five bright rattles scattered within Dsp.N(0.03f) of the impact.
        if (v == 1)
        {
            for (int i = 0; i < 5; i++)
            {
                MachineKit.Ring(b, s + Dsp.N(r.Range(0.001f, 0.03f)), r.Range(900f, 3000f), r.Range(0.03f, 0.06f), 0.10f, 0.0003f, r.Range(0f, Dsp.Tau));
            }
        }
        Dsp.Space(b, 0.10f, 0.35f, 0.5f);
        return Dsp.Finish(b, -1f, 0.01f);
    }

    /// <summary>Car horn: a two-tone honk, a double single-tone toot, or a
    /// long low two-tone.</summary>
    [Sound(Variants = 3)]
    public static float[] CarHorn(Rand r, int v)
    {
        // Variants 0 and 2 sound two tones together and variant 1 a single tone. Every tone plays
        // every note of its variant.
        float[] tones = v switch
        {
            0 => new float[] { 404f, 507f },
            1 => new float[] { 438f },
            _ => new float[] { 352f, 441f },
        };
        (float at, float dur)[] notes = v switch
        {
            0 => new[] { (0.01f, 0.30f) },
            1 => new[] { (0.01f, 0.10f), (0.19f, 0.15f) },
            _ => new[] { (0.01f, 0.52f) },
        };
        // The buffer ends 0.35 after the last note: 0.66 for variant 0, 0.69 for variant 1 and
        // 0.88 for variant 2.
        float[] b = Dsp.Buf(notes[notes.Length - 1].at + notes[notes.Length - 1].dur + 0.35f);
        foreach (float hz in tones)
        {
            // Each tone is detuned by 0.004 times r.White(), so two-tone horns beat slightly
            // against each other.
            MachineKit.HornVoice(b, hz * (1f + 0.004f * r.White()), notes, r);
        }
        Dsp.Space(b, 0.12f, 0.45f, 0.45f);
        return Dsp.Finish(b, -1f, 0.01f);
    }

    /// <summary>Air brake release: valve clunk and a decaying hiss.</summary>
    [Sound(Variants = 2)]
    public static float[] AirBrake(Rand r, int v)
    {
        // press is how long the hiss runs before it is cut: 0.8 for variant 0 and 1.12 for variant
        // 1.
        float press = v == 0 ? 0.8f : 1.12f;
        float[] b = Dsp.Buf(press + 0.15f);
        // The clunk at s is two low rings at 92 and 157 Hz plus a 2400 Hz grain.
        int s = Dsp.N(0.006f);
        MachineKit.Ring(b, s, 92f, 0.06f, 0.35f, 0.001f, 0f);
        MachineKit.Ring(b, s, 157f, 0.045f, 0.25f, 0.001f, 0f);
        Dsp.Grain(b, s, 2400f, 1f, 0.0015f, 0.35f, r);
        // hp feeds the resonant peak res, bp is the sweeping band and ring is a fixed 900 Hz band.
        // The 5000 Hz given to bp here is replaced at the first sample by the sweep below.
        Biquad hp = Biquad.HighPass(900f, 0.7f), bp = Biquad.BandPass(5000f, 0.7f);
        Biquad res = Biquad.Peak(7800f, 1.5f, 5f); Biquad ring = Biquad.BandPass(900f, 0.8f);
        // slow and ripple add independent amplitude wobble to the hiss, weighted 0.10 and 0.06.
        Drift slow = new Drift(r, 40f), ripple = new Drift(r, 5f);
        float decay = v == 0 ? 0.4f : 0.55f;
        // The loop runs up to the limit i, Dsp.N(press + 0.1f), or to the buffer end, whichever
        // comes first.
        for (int i = Dsp.N(press + 0.1f), n = 0; n < i && s + n < b.Length; n++)
        {
            float t = n / 44100f;
            // The envelope is a fast 45 ms decay weighted 0.45 plus a slower one weighted 0.55,
            // with a 0.4 or 0.55 s constant by variant.
            float env = 0.45f * MathF.Exp(-t / 0.045f) + 0.55f * MathF.Exp(-t / decay);
            float vv = Dsp.Smooth(0f, 0.003f, t) * env * (1f + 0.10f * slow.Next() + 0.06f * ripple.Next());
            if (t > press)
            {
                // Past press the hiss is cut: quickly for variant 0 with a 4 ms constant, more
                // gradually for variant 1 with 30 ms.
                vv *= MathF.Exp(-(t - press) / (v == 0 ? 0.004f : 0.03f));
            }
            // Every 16 samples, including sample 0, the band centre moves to 2400 + 3200 × env.
            // That is 5600 Hz at the start, falling toward 2400 Hz as the envelope decays.
            if ((n & 15) == 0)
            {
                bp.SetBandPass(2400f + 3200f * env, 0.6f);
            }
            float nz = r.White() * vv;
            // One noise sample feeds all three branches; the 900 Hz branch also fades with its own
            // 60 ms constant.
            b[s + n] += 0.8f * bp.Process(nz)
                + 0.45f * res.Process(hp.Process(nz))
                + 0.5f * ring.Process(nz) * MathF.Exp(-t / 0.06f);
        }
        // Variant 0, whose hiss stops abruptly, adds a small grain at the cutoff point.
        if (v == 0)
        {
            Dsp.Grain(b, s + Dsp.N(press), 1800f, 1f, 0.001f, 0.05f, r);
        }
        return Dsp.Finish(b, -1f, 0.01f);
    }

    /// <summary>Bus door: air hiss, the door swinging with stick-slip clicks,
    /// the hit at the end of travel and a last puff.</summary>
    [Sound(Variants = 2)]
    public static float[] BusDoor(Rand r, int v)
    {
        // lift is when the door reaches the end of travel; the swing rumble ends 0.10 before it.
        float lift = v == 0 ? 0.70f : 0.60f;
        float swing = lift - 0.10f;
        float[] b = Dsp.Buf(lift + 0.6f);
        // The opening hiss is 0.50 long, its envelope a 60 ms decay weighted 0.6 plus a 200 ms
        // decay weighted 0.4, through a 700 Hz high-pass and a 2300 Hz band.
        MachineKit.NoiseBurst(b, Dsp.N(0.005f), 0.50f, t => Dsp.Smooth(0f, 0.004f, t) * (0.6f * MathF.Exp(-t / 0.06f) + 0.4f * MathF.Exp(-t / 0.20f)), 0.9f, r,
            new[] { Biquad.HighPass(700f, 0.7071f), Biquad.BandPass(2300f, 0.6f) });
        // The swing rumble lasts swing and grows linearly from 0.4 to 1 of its level. The last
        // Dsp.Smooth takes its edges in the order swing, then swing − 0.020, spanning the final 20
        // ms.
        MachineKit.NoiseBurst(b, Dsp.N(0.10f), swing, t => Dsp.Smooth(0f, 0.08f, t) * (0.4f + 0.6f * t / swing) * Dsp.Smooth(swing, swing - 0.020f, t), 0.5f, r,
            new[] { Biquad.BandPass(380f, 0.8f), Biquad.LowPass(1500f, 0.7071f) });
        // Stick-slip grains start at 0.12 and are spaced by Poisson(45) draws until lift.
        for (double t = 0.12; t < lift; t += r.Poisson(45f))
        {
            Dsp.Grain(b, (int)(t * 44100d), r.Range(800f, 2500f), 1.5f, 0.002f, 0.08f * r.Range(0.3f, 1f), r);
        }
        // rg is the hit at the end of travel; every resonance, rattle, latch and the last puff
        // below is placed from it.
        int rg = Dsp.N(lift);
        float[] door = new float[] { 84, 126, 188, 262 };
        float[] dt = new float[] { 0.14f, 0.11f, 0.08f, 0.06f };
        float[] an = new float[] { 1f, 0.7f, 0.5f, 0.35f };
        for (int i = 0; i < door.Length; i++)
        {
            MachineKit.Ring(b, rg, door[i] * (1f + 0.05f * r.White()), dt[i], an[i], 0.004f, 0f);
        }
        MachineKit.Ring(b, rg, 430f, 0.04f, 0.25f, 0.001f, 0f);
        MachineKit.Ring(b, rg, 650f, 0.035f, 0.18f, 0.001f, 0f);
        // Four rattles scatter within Dsp.N(0.03f) of the hit at random frequencies and phases.
        for (int i = 0; i < 4; i++)
        {
            MachineKit.Ring(b, rg + Dsp.N(r.Range(0f, 0.03f)), r.Range(1500f, 3200f), r.Range(0.03f, 0.06f), 0.07f, 0.0003f, r.Range(0f, Dsp.Tau));
        }
        MachineKit.Latch(b, rg + Dsp.N(0.004f), 0.12f, r);
        // The last puff begins Dsp.N(0.10–0.16) after the hit and fades with a 60 ms constant.
        MachineKit.NoiseBurst(b, rg + Dsp.N(r.Range(0.10f, 0.16f)), 0.25f, t => Dsp.Smooth(0f, 0.006f, t) * MathF.Exp(-t / 0.06f), 0.35f, r,
            new[] { Biquad.BandPass(1700f, 0.7f) });
        Dsp.Space(b, 0.10f, 0.4f, 0.5f);
        return Dsp.Finish(b, -1f, 0.01f);
    }

    /// <summary>Handbrake lever: pawl ratchet clicks.</summary>
    [Sound(Variants = 2)]
    public static float[] Handbrake(Rand r, int v)
    {
        // Variant 0 pulls through eight pawl clicks and variant 1 through six.
        int clicks = v == 0 ? 8 : 6;
        float[] b = Dsp.Buf(v == 0 ? 0.55f : 0.42f);
        float at = 0.02f;
        float start = at;
        for (int i = 0; i < clicks; i++)
        {
            // k runs from 0 at the first click to 1 at the last. Dividing by clicks − 1 needs at
            // least two clicks, which both variants have.
            float k = i / (float)(clicks - 1);
            // Level rises from 0.55 to 0.90 across the pull with ±12 percent jitter, and the final
            // click is 1.3 times louder.
            float level = (0.55f + 0.35f * k) * r.Range(0.85f, 1.1f) * (i == clicks - 1 ? 1.3f : 1f);
            // The boolean argument is true only for the final click.
            MachineKit.PawlClick(b, Dsp.N(at), level, i == clicks - 1, r);
            // Gaps widen with k squared. Variant 0's first gap is 0.042 and its last 0.042 × 2.2 ≈
            // 0.092, each with ±12 percent jitter, so the pull slows toward the top.
            at += (v == 0 ? 0.042f : 0.036f) * (1 + 1.2f * k * k) * r.Range(0.88f, 1.12f);
        }
        // end includes the gap added after the last click, so the underlying noise runs a little
        // past the final click.
        float end = at;
        // The faint 3000 Hz band noise spans from the first click to end, shaped by Dsp.Gate with
        // edges 0.02 and 0.05.
        MachineKit.NoiseBurst(b, Dsp.N(start), end - start, x => Dsp.Gate(x, 0.02f, end - start, 0.05f), 0.03f, r,
            new[] { Biquad.BandPass(3000f, 1.0f) });
        Dsp.Space(b, 0.05f, 0.2f, 0.5f);
        return Dsp.Finish(b, -1f, 0.01f);
    }

    /// <summary>Caravan hitch engaging.</summary>
    [Sound(Variants = 2)]
    public static float[] CaravanHitch(Rand r, int v)
    {
        float[] b = Dsp.Buf(v == 0 ? 0.9f : 0.95f);
        // Variant 0 squeaks twice, clunks at 0.38 and latches shortly after. Variant 1 reverses
        // the order: latches first, then scrape and clunk, then squeaks.
        if (v == 0)
        {
            MachineKit.Squeak(b, Dsp.N(0.02f), 0.12f, r.Range(850f, 1000f), 0.25f, r);
            MachineKit.Squeak(b, Dsp.N(0.20f), 0.10f, r.Range(900f, 1050f), 0.20f, r);
            int at = Dsp.N(0.38f);
            // The coupling clunk is three low rings at 88, 132 and 196 Hz plus a 640 Hz metal
            // component.
            MachineKit.Ring(b, at, 88f, 0.12f, 0.6f, 0.002f, 0f);
            MachineKit.Ring(b, at, 132f, 0.09f, 0.4f, 0.002f, 0f);
            MachineKit.Ring(b, at, 196f, 0.07f, 0.3f, 0.0015f, 0f);
            MachineKit.Metal(b, at, 640f, 0.6f, 0.25f, r, 9);
            int latch = at + Dsp.N(r.Range(0.05f, 0.08f));
            MachineKit.Latch(b, latch, 0.6f, r);
            MachineKit.Latch(b, latch + Dsp.N(0.012f), 0.3f, r);
            // Four settling ticks follow the latch at Dsp.N offsets of about 0.04, 0.07, 0.10 and
            // 0.13 plus up to 0.015, at 0.12 divided by 1, 2, 3 and 4.
            for (int i = 0; i < 4; i++)
            {
                MachineKit.Tick(b, latch + Dsp.N(0.04f + 0.03f * i + r.Range(0f, 0.015f)), r.Range(2500f, 4000f), 0.12f / (1 + i), 0.01f, r);
            }
        }
        else
        {
            MachineKit.Latch(b, Dsp.N(0.02f), 0.5f, r);
            MachineKit.Latch(b, Dsp.N(0.035f), 0.4f, r);
            MachineKit.Ring(b, Dsp.N(0.02f), 500f, 0.04f, 0.2f, 0.0005f, 0f);
            // The scrape is 0.12 long and Dsp.Hann receives x / 0.12, so the window spans exactly
            // that length.
            MachineKit.NoiseBurst(b, Dsp.N(0.22f), 0.12f, x => Dsp.Hann(x / 0.12f), 0.3f, r, new[] { Biquad.BandPass(2400f, 2f) });
            MachineKit.Metal(b, Dsp.N(0.30f), 700f, 0.35f, 0.18f, r, 8);
            MachineKit.Ring(b, Dsp.N(0.30f), 110f, 0.08f, 0.3f, 0.002f, 0f);
            MachineKit.Squeak(b, Dsp.N(0.48f), 0.20f, r.Range(800f, 950f), 0.30f, r);
            MachineKit.Squeak(b, Dsp.N(0.72f), 0.14f, r.Range(850f, 1000f), 0.22f, r);
        }
        Dsp.Space(b, 0.10f, 0.4f, 0.5f);
        return Dsp.Finish(b, -1f, 0.01f);
    }

    // ---------------- barrier ----------------

    /// <summary>Barrier rising.</summary>
    [Sound]
    public static float[] BarrierUp(Rand r, int v) => MachineKit.BoomMotor(1.6f, 1f, r);

    /// <summary>Barrier lowering.</summary>
    [Sound]
    public static float[] BarrierDown(Rand r, int v) => MachineKit.BoomMotor(2.3f, 0.86f, r);

    // ---------------- machines ----------------

    /// <summary>Washing machine: drum turns, motor hum, belt chirp and water slosh.</summary>
    [Sound(Loop = true)]
    public static float[] WashingMachine(Rand r, int v)
    {
        // Every layer below is built or folded to length n so that they can be summed sample by
        // sample.
        int n = Dsp.N(8f);
        float[] burst = new float[n];
        for (int i = 0; i < n; i++)
        {
            float t = i / 44100f;
            // burst is the sum of two Dsp.Gate windows offset to 0.30 and 4.35. Most layers are
            // multiplied by it, so drum speed, drum tone, air and thud share the same on and off
            // timing.
            burst[i] = Dsp.Gate(t - 0.30f, 0.4f, 3.3f, 0.5f) + Dsp.Gate(t - 4.35f, 0.4f, 3.2f, 0.5f);
        }
        float[] bd = MachineKit.LoopDrift(r, n, 2.5f);
        float[] freq = new float[n];
        for (int i = 0; i < n; i++)
        {
            // The drum rate is 24 while burst is fully on, with 1.5 percent drift, and it is zero
            // wherever burst is zero, so the drum phase stops between tumbles.
            freq[i] = 24f * burst[i] * (1f + 0.015f * bd[i]);
        }
        // LoopPhase turns the rate array into the phase read by the drum waveform below.
        float[] ph = MachineKit.LoopPhase(freq);
        float[] load = MachineKit.LoopDrift(r, n, 0.7f);
        float[] rot = new float[n];
        for (int i = 0; i < n; i++)
        {
            float b = burst[i], p = ph[i]; float t = i / 44100f;
            // The drum wave sums phase harmonics 1, 2, 12, 24 and 36; each product is taken modulo
            // 1 before the sine.
            float wave = 0.35f * MathF.Sin(Dsp.Tau * (12f * p % 1f))
                + 0.15f * MathF.Sin(Dsp.Tau * (24f * p % 1f))
                + 0.08f * MathF.Sin(Dsp.Tau * (36f * p % 1f))
                + 0.40f * MathF.Sin(Dsp.Tau * p) + 0.20f * MathF.Sin(Dsp.Tau * (2f * p % 1f));
            // 628.31854 is 2π × 100 and 1256.6371 is 2π × 200, so these are fixed 100 and 200
            // cycle-per-second tones in t that complete whole cycles over 8 seconds.
            float motor = 0.12f * MathF.Sin(628.31854f * t) + 0.05f * MathF.Sin(1256.6371f * t + 1f);
            rot[i] = b * (wave + motor * (1f + 0.2f * load[i]));
        }
        float[] air = MachineKit.LoopWhite(r, n);
        for (int i = 0; i < n; i++)
        {
            air[i] *= burst[i];
        }
        air = MachineKit.LoopFilter(air, new[] { Biquad.BandPass(4000f, 0.8f) });
        // slosh gets 44100 spare entries past n so a splash started near the end can finish before
        // Fold(slosh, n).
        float[] slosh = new float[n + 44100];
        // Sloshes fall only inside 0.55–3.55 and 4.6–7.6, close to the two burst windows, one
        // every 0.28–0.55.
        foreach (var (a, e) in new[] { (0.55f, 3.55f), (4.6f, 7.6f) })
        {
            for (float t = a + r.Range(0f, 0.15f); t < e; t += r.Range(0.28f, 0.55f))
            {
                MachineKit.Slosh(slosh, Dsp.N(t), r.Range(0.4f, 1f), r);
            }
        }
        float[] water = MachineKit.Fold(slosh, n);
        float[] thud = MachineKit.LoopWhite(r, n);
        for (int i = 0; i < n; i++)
        {
            // Thud noise keeps a floor of 0.2 between tumbles and reaches full level during them,
            // before the 700 Hz low-pass.
            thud[i] *= 0.2f + 0.8f * burst[i];
        }
        thud = MachineKit.LoopFilter(thud, new[] { Biquad.LowPass(700f, 0.7f) });
        float[] chirp = new float[n];
        float[] chDrift = MachineKit.LoopDrift(r, n, 0.5f);
        for (int i = 0; i < n; i++)
        {
            float t = i / 44100f;
            // f0 is the phase of a 13.375 cycle-per-second tone. 13.375 × 8 = 107, so it completes
            // whole cycles over 8 seconds, as the 1520 tone does with 12160.
            float f0 = 13.375f * t;
            float square = 0f;
            for (int h = 1; h <= 6; h++)
            {
                // Harmonics 1 to 6 are summed with amplitude 1/h, each offset by h radians.
                square += MathF.Sin(Dsp.Tau * (h * f0 % 1f) + h) / h;
            }
            chirp[i] = square * (0.8f + 0.2f * chDrift[i]) + 0.08f * MathF.Sin(Dsp.Tau * (1520f * t % 1f));
        }
        float[] belt = MachineKit.LoopFilter(MachineKit.LoopWhite(r, n), new[] { Biquad.BandPass(2500f, 0.7f) });
        var mix = new float[n];
        // All six layers are set relative to the water's RMS, wr: the water at wr and the others
        // at wr times Dsp.Db of −8, −6, −24, −12 and −22.
        var wr = Dsp.Rms(water);
        MachineKit.AddRms(mix, water, wr);
        MachineKit.AddRms(mix, thud, wr * Dsp.Db(-8f));
        MachineKit.AddRms(mix, rot, wr * Dsp.Db(-6f));
        MachineKit.AddRms(mix, air, wr * Dsp.Db(-24f));
        MachineKit.AddRms(mix, chirp, wr * Dsp.Db(-12f));
        MachineKit.AddRms(mix, belt, wr * Dsp.Db(-22f));
        // LoopSpace works on the summed mix, before LoopFinish.
        MachineKit.LoopSpace(mix, 0.18f, 0.5f, 0.5f);
        return MachineKit.LoopFinish(mix, -20f);
    }

    /// <summary>Blower running: blade harmonics, mains hum, whistle and air rush.</summary>
    [Sound(Loop = true)]
    public static float[] Blower(Rand r, int v)
    {
        // With a blade rate of 47.5, four seconds hold 190 rotations.
        int n = Dsp.N(4f);
        float[] sd = MachineKit.LoopDrift(r, n, 0.6f);
        float[] blade = new float[n];
        for (int i = 0; i < n; i++)
        {
            // Blade speed drifts by only 0.2 percent, keeping the blade tones steady.
            blade[i] = 47.5f * (1f + 0.002f * sd[i]);
        }
        float[] bph = MachineKit.LoopPhase(blade);
        float[] whine = MachineKit.LoopDrift(r, n, 3f);
        float[] air = new float[n];
        for (int i = 0; i < n; i++)
        {
            float bp = bph[i]; float t = i / 44100f;
            // The main tone is the 12th harmonic of blade phase, 12 × 47.5 = 570 cycles per
            // second, plus the 24th at 0.35. whine varies its level by a quarter of the drift.
            float fund = MathF.Sin(Dsp.Tau * (12f * bp % 1f)) * (1f + 0.25f * whine[i])
                + 0.35f * MathF.Sin(Dsp.Tau * (24f * bp % 1f) + 0.7f);
            // Fixed 100, 200 and 300 tones in t, each a whole number of cycles over four seconds.
            float motor = 0.5f * MathF.Sin(Dsp.Tau * (100f * t % 1f))
                + 0.2f * MathF.Sin(Dsp.Tau * (200f * t % 1f) + 0.4f)
                + 0.08f * MathF.Sin(Dsp.Tau * (300f * t % 1f) + 2f);
            // crossing is one cycle per blade rotation.
            float crossing = 0.3f * MathF.Sin(Dsp.Tau * bp);
            air[i] = 0.5f * fund + 0.45f * motor + crossing;
        }
        float[] hiss = MachineKit.LoopWhite(r, n);
        for (int i = 0; i < n; i++)
        {
            // The hiss swells once per rotation by up to ±40 percent, then goes through a narrow
            // band-pass at 570 Hz, the same frequency as the 12th-harmonic tone.
            hiss[i] *= 1f + 0.4f * MathF.Sin(Dsp.Tau * bph[i]);
        }
        hiss = MachineKit.LoopFilter(hiss, new[] { Biquad.BandPass(570f, 12f) });
        float[] dens = MachineKit.LoopPink(r, n);
        for (int i = 0; i < n; i++)
        {
            // The pink layer gets a 12 percent per-rotation swell plus 0.1 of whine, then a 650 Hz
            // band-pass and a 3500 Hz low-pass.
            dens[i] *= 1f + 0.12f * MathF.Sin(Dsp.Tau * bph[i]) + 0.1f * whine[i];
        }
        dens = MachineKit.LoopFilter(dens, new[] { Biquad.BandPass(650f, 0.5f), Biquad.LowPass(3500f, 0.7f) });
        // rush is brown noise between a 45 Hz high-pass and a 220 Hz low-pass.
        float[] rush = MachineKit.LoopFilter(MachineKit.LoopBrown(r, n), new[] { Biquad.LowPass(220f, 0.7f), Biquad.HighPass(45f, 0.7f) });
        var mix = new float[n];
        // The other three layers are set relative to the pink layer's RMS, ws.
        var ws = Dsp.Rms(dens);
        MachineKit.AddRms(mix, dens, ws);
        MachineKit.AddRms(mix, rush, ws * Dsp.Db(-9f));
        MachineKit.AddRms(mix, air, ws * Dsp.Db(-4f));
        MachineKit.AddRms(mix, hiss, ws * Dsp.Db(-7f));
        return MachineKit.LoopFinish(mix, -20f);
    }

    // ---------------- The UFO ----------------

    /// <summary>The UFO's hum: beating engine tones, mains-like partials, a
    /// high glitter, a sweeping band and a modulated echo.</summary>
    [Sound(Loop = true)]
    public static float[] UfoHum(Rand r, int v)
    {
        // p runs from 0 to 1 across the six-second span of t.
        int n = Dsp.N(6f);
        float[] mod = MachineKit.LoopDrift(r, n, 0.8f);
        float[] drone = MachineKit.LoopDrift(r, n, 2f);
        float[] body = new float[n];
        for (int i = 0; i < n; i++)
        {
            float t = i / 44100f;
            float p = t / 6f;
            // Tones at 46 and 47.5 beat 1.5 times per second; over six seconds they make 276 and
            // 285 whole cycles.
            float beat = MathF.Sin(Dsp.Tau * (46f * t % 1f))
                + MathF.Sin(Dsp.Tau * (47.5f * t % 1f) + 1.3f);
            // tanh(1.8 × beat) saturates a sum that can reach 2, rounding the tone and adding
            // harmonics.
            float engine = MathF.Tanh(1.8f * beat);
            float mains = 0.25f * MathF.Sin(Dsp.Tau * (124.67f * t % 1f))
                + 0.18f * MathF.Sin(Dsp.Tau * (180.83f * t % 1f) + 2f)
                + 0.1f * MathF.Sin(Dsp.Tau * (247.17f * t % 1f) + 0.5f);
            // 25.132742 is 2π × 4, so swell rises and falls four times as p goes from 0 to 1, by
            // ±0.35 plus 0.1 of mod.
            float swell = 1f + 0.35f * MathF.Sin(25.132742f * p) + 0.1f * mod[i];
            // Three close tones near 1880 beat against each other. Over six seconds each makes
            // close to a whole number of cycles. An 11.5 per second tremolo, 69 cycles per six
            // seconds, and the drone drift shape their level.
            float gl = (MathF.Sin(Dsp.Tau * (1873.5f * t % 1f))
                + MathF.Sin(Dsp.Tau * (1880.1667f * t % 1f) + 2f)
                + 0.7f * MathF.Sin(Dsp.Tau * (1891.3333f * t % 1f) + 4f))
                * (0.6f + 0.4f * MathF.Sin(Dsp.Tau * (11.5f * t % 1f)))
                * (0.7f + 0.3f * drone[i]);
            // body is the swelling engine and partials plus the glitter at 0.045.
            body[i] = swell * (0.6f * engine + mains) + 0.045f * gl;
        }
        // A band-pass sweeping once around the loop, run twice so the filter
        // state is settled at the seam.
        var aurora = new float[n];
        Biquad sg = default;
        // gr randomizes where in the loop the sweep starts.
        float gr = r.Next();
        for (int pass = 0; pass < 2; pass++)
        {
            for (int i = 0; i < n; i++)
            {
                // Coefficients are recomputed once every 32 samples.
                if ((i & 31) == 0)
                {
                    // The centre moves between 250 Hz and 250 × 2.8 = 700 Hz once as i / n runs
                    // from 0 to 1.
                    sg.SetBandPass(250f * MathF.Pow(2.8f, 0.5f + 0.5f * MathF.Sin(Dsp.Tau * ((float)i / n + gr))), 4f);
                }
                // Only the second pass's output remains in aurora, since each pass overwrites the
                // array.
                aurora[i] = sg.Process(body[i]);
            }
        }
        // aurora is added at the body's RMS times Dsp.Db(-8f), and the low pink layer after it at
        // the new RMS times Dsp.Db(-20f).
        MachineKit.AddRms(body, aurora, Dsp.Rms(body) * Dsp.Db(-8f));
        float[] low = MachineKit.LoopFilter(MachineKit.LoopPink(r, n), new[] { Biquad.LowPass(400f, 0.7f) });
        MachineKit.AddRms(body, low, Dsp.Rms(body) * Dsp.Db(-20f));
        var echo = new float[n];
        for (int i = 0; i < n; i++)
        {
            float t = i / (float)n;
            // The echo delay in samples is (2.5 + 2 sin(2πt) + 0.3 mod) × 0.001 × 44100. Before
            // mod that is about 22 to 198 samples, sweeping once across the loop.
            float d = (2.5f + 2f * MathF.Sin(Dsp.Tau * t) + 0.3f * mod[i]) * 0.001f * 44100f;
            // For the first samples i − d is negative; ReadLoop receives that index as it is.
            echo[i] = body[i] + 0.75f * MachineKit.ReadLoop(body, i - d);
        }
        return MachineKit.LoopFinish(echo, -20f);
    }

    /// <summary>The UFO whooshing: a rising detuned tone pair with tracking
    /// noise bands and a closing comb echo. Variant 1 adds a short falling
    /// chirp at the start.</summary>
    [Sound(Variants = 2)]
    public static float[] UfoWhoosh(Rand r, int v)
    {
        // Variant 0 lasts 2.6 and variant 1 2.1; k below is the fraction of that duration.
        float dur = v == 0 ? 2.6f : 2.1f;
        int n = Dsp.N(dur);
        float[] r1 = new float[n];
        Biquad bg1 = Biquad.BandPass(300f, 3f), bg2 = Biquad.BandPass(600f, 5f);
        double x1 = 0, x2 = 0;
        for (int i = 0; i < n; i++)
        {
            float t = i / 44100f, k = t / dur;
            // Variant 0 rises from 55 to 55 × 40 = 2200 and variant 1 from 70 to 70 × 35 = 2450.
            // The exponents 1.6 and 1.2 on k keep the rise slow at first.
            float f = v == 0
                ? 55f * MathF.Pow(40f, MathF.Pow(k, 1.6f))
                : 70f * MathF.Pow(35f, MathF.Pow(k, 1.2f));
            // The envelope fades in over 0.25 and fades out across the second half, from k = 0.55
            // to 1.
            float env = Dsp.Smooth(0f, 0.25f, t) * (1f - Dsp.Smooth(0.55f, 1f, k));
            // Two phase accumulators in double, the second running at 1.013 times the rate. At
            // 1000 cycles per second they beat 13 times a second.
            x1 += f / 44100f;
            x2 += f * 1.013f / 44100f;
            float tone = MathF.Tanh(1.5f * (MathF.Sin(Dsp.Tau * (float)(x1 % 1d)) + MathF.Sin(Dsp.Tau * (float)(x2 % 1d))));
            if ((i & 15) == 0)
            {
                // Every 16 samples the two noise bands follow 3 and 5.1 times the tone frequency,
                // capped at 16000 and 17000 Hz.
                bg1.SetBandPass(MathF.Min(f * 3f, 16000f), 3f);
                bg2.SetBandPass(MathF.Min(f * 5.1f, 17000f), 5f);
            }
            float nz = r.White();
            r1[i] = env * (0.5f * tone + 1.2f * bg1.Process(nz) + 0.7f * bg2.Process(nz));
        }
        // Variant 1 adds a chirp falling from 3200 toward 200 cycles per second with a 25 ms
        // constant.
        if (v == 1)
        {
            double phase = 0d;
            for (int i = 0; i < Dsp.N(0.08f); i++)
            {
                float t = i / 44100f;
                phase += (3000f * MathF.Exp(-t / 0.025f) + 200f) / 44100f;
                r1[i] += 0.5f * MathF.Sin(Dsp.Tau * (float)(phase % 1d)) * Dsp.AD(t, 0.002f, 0.07f);
            }
        }
        // warp is 0.4 longer than r1, and that tail stays zero until Dsp.Space.
        var warp = Dsp.Buf(dur + 0.4f);
        for (int i = 0; i < n; i++)
        {
            float t = (float)i / n;
            // The comb delay shrinks from 6.3 ms, about 278 samples, at the start to 0.3 ms, about
            // 13 samples, at the end, closing as the tone rises.
            float d = (6f * MathF.Pow(1f - t, 2f) + 0.3f) * 0.001f * 44100f;
            float dix = i - d;
            // While i − d is still negative, no echo is added.
            warp[i] = r1[i] + (dix >= 0f ? 0.8f * MachineKit.ReadLoop(r1, dix) : 0f);
        }
        Dsp.Space(warp, 0.18f, 0.5f, 0.4f);
        MachineKit.FadeOut(warp, 0.3f);
        return Dsp.Finish(warp, -1f, 0.01f);
    }

    // ---------------- shop and office ----------------

    /// <summary>Vending machine: the coil motor turns, then a can drops,
    /// bounces once and rattles.</summary>
    [Sound(Variants = 2)]
    public static float[] VendingDrop(Rand r, int v)
    {
        float[] b = Dsp.Buf(v == 0 ? 1.3f : 1.2f);
        // The coil motor runs from 0.04 to release (0.7 or 0.6), with 0.10 more for its stop.
        float start = 0.04f, release = v == 0 ? 0.7f : 0.6f;
        MachineKit.Tick(b, Dsp.N(0.025f), 3200f, 0.15f, 0.015f, r);
        // f0 sets the motor rate, 118 for variant 0 and 146 for variant 1; the mesh band sits at 9
        // × f0, 1062 or 1314 Hz.
        float f0 = v == 0 ? 118f : 146f;
        Biquad mesh = Biquad.BandPass(f0 * 9f, 2f);
        Biquad rush = Biquad.BandPass(900f, 1f);
        Drift wob = new Drift(r, 8f);
        double phase = 0d;
        for (int i = Dsp.N(start); i < Dsp.N(release + 0.12f); i++)
        {
            float t = i / 44100f;
            float env = Dsp.Smooth(start, start + 0.07f, t) * (1f - Dsp.Smooth(release, release + 0.10f, t));
            // The motor phase advances by f0 times env, so the motor speeds up and slows with the
            // envelope, plus 2 percent wobble.
            phase += f0 * env * (1f + 0.02f * wob.Next()) / 44100f;
            float p = (float)(phase % 1d);
            float comb = 0f;
            for (int k = 1; k <= 14; k++)
            {
                // Harmonic k is weighted sin(0.3πk)/k. The weight is zero at k = 10 because
                // sin(3π) = 0, so that harmonic drops out of the comb.
                comb += MathF.Sin(Dsp.Tau * (k * p % 1f)) * MathF.Sin(MathF.PI * k * 0.3f) / k;
            }
            float nz = r.White();
            b[i] += env * (0.25f * comb
                + 0.3f * mesh.Process(nz)
                + 0.12f * rush.Process(nz) * (0.5f + 0.5f * MathF.Sin(Dsp.Tau * (float)(phase / 40d % 1d))));
        }
        MachineKit.Tick(b, Dsp.N(release + 0.1f), 2800f, 0.1f, 0.012f, r);
        // The can lands at Dsp.N(release + 0.17f) with three low rings.
        int land = Dsp.N(release + 0.17f);
        MachineKit.CanHit(b, land, 1f, r);
        MachineKit.Ring(b, land, 105f, 0.1f, 0.5f, 0.002f, 0f);
        MachineKit.Ring(b, land, 162f, 0.08f, 0.35f, 0.002f, 0f);
        MachineKit.Ring(b, land, 241f, 0.06f, 0.25f, 0.0015f, 0f);
        // It bounces once Dsp.N(0.07–0.1) later at 0.35 of the landing level.
        int bounce = land + Dsp.N(r.Range(0.07f, 0.1f));
        MachineKit.CanHit(b, bounce, 0.35f, r);
        MachineKit.Ring(b, bounce, 108f, 0.06f, 0.15f, 0.002f, 0f);
        // Rattle grains start Dsp.N(0.03) past the bounce and fade linearly to zero across t from
        // 0 to 0.18.
        for (double t = 0d; t < 0.18; t += r.Poisson(60f))
        {
            Dsp.Grain(b, bounce + Dsp.N(0.03f + (float)t), r.Range(1500f, 3500f), 2f, 0.001f, 0.04f * (1f - (float)t / 0.18f), r);
        }
        Dsp.Space(b, 0.12f, 0.25f, 0.4f);
        return Dsp.Finish(b, -1f, 0.01f);
    }

    /// <summary>Camera shutter: open and close clicks.</summary>
    [Sound(Variants = 3)]
    public static float[] CameraShutter(Rand r, int v)
    {
        // Variants set the gap between open and close clicks (0.085, 0.05 or 0.115) and the pitch
        // (1, 1.25 or 0.8).
        float gap = v switch { 0 => 0.085f, 1 => 0.05f, _ => 0.115f };
        float pitch = v switch { 0 => 1f, 1 => 1.25f, _ => 0.8f };
        float[] b = Dsp.Buf(gap + 0.17f);
        MachineKit.ShutterClick(b, Dsp.N(0.008f), 1f, pitch, r);
        // The closing click is 0.8 as loud and 8 percent lower.
        MachineKit.ShutterClick(b, Dsp.N(0.008f + gap), 0.8f, pitch * 0.92f, r);
        Dsp.Space(b, 0.04f, 0.15f, 0.5f);
        return Dsp.Finish(b, -1f, 0.01f);
    }

    /// <summary>Ratchet strap or wrench: runs of clicks, each ending with a
    /// small squeak.</summary>
    [Sound(Variants = 3)]
    public static float[] Ratchet(Rand r, int v)
    {
        (int clicks, float gap)[] runs = v switch
        {
            0 => new[] { (9, 0.026f), (10, 0.024f) },
            1 => new[] { (6, 0.02f), (5, 0.021f), (6, 0.019f) },
            _ => new[] { (16, 0.035f) },
        };
        // Buffer lengths are 0.8, 0.85 and 0.75 for variants 0, 1 and 2.
        float[] b = Dsp.Buf(v == 2 ? 0.75f : v == 1 ? 0.85f : 0.8f);
        float at = 0.015f;
        // One click pitch is drawn per sound and shared by all runs.
        float pitch = r.Range(2300f, 2800f);
        foreach (var (clicks, gap) in runs)
        {
            for (int i = 0; i < clicks; i++)
            {
                // k is the position within a run; a one-click run gets 0 instead of dividing by
                // zero.
                float k = clicks > 1 ? (float)i / (clicks - 1) : 0f;
                // speed is 0.55 at both ends of a run and 1 at its middle, following sin(πk).
                float speed = 0.55f + 0.45f * MathF.Sin(MathF.PI * k);
                MachineKit.RatchetClick(b, Dsp.N(at), r.Range(0.7f, 1f) * (0.75f + 0.25f * speed), pitch, r);
                // The gap is divided by speed, so at a run's ends a 0.026 gap becomes about 0.047;
                // each run starts and finishes slower than its middle.
                at += gap / speed * r.Range(0.9f, 1.1f);
            }
            // Each run ends with a low squeak 0.01 after its last gap, then a 0.12–0.18 pause
            // before the next run.
            MachineKit.Squeak(b, Dsp.N(at + 0.01f), 0.1f, r.Range(160f, 220f), 0.02f, r);
            at += r.Range(0.12f, 0.18f);
        }
        Dsp.Space(b, 0.05f, 0.2f, 0.5f);
        return Dsp.Finish(b, -1f, 0.01f);
    }

    /// <summary>Cash till: the drawer opening and the coins in it jingling.</summary>
    [Sound(Variants = 2)]
    public static float[] Till(Rand r, int v)
    {
        float[] b = Dsp.Buf(1.05f);
        int hit;
        // Variant 0 is a key press, a latch release and a slide to the stop. Variant 1 is two
        // metal clunks and a shorter slide to an earlier stop.
        if (v == 0)
        {
            int key = Dsp.N(0.015f);
            Dsp.Grain(b, key, 2200f, 1f, 0.001f, 0.3f, r);
            MachineKit.Ring(b, key, 1150f, 0.015f, 0.1f, 0.0003f, 0f);
            MachineKit.Ring(b, key, 2600f, 0.01f, 0.05f, 0.0003f, 0f);
            int release = Dsp.N(0.13f);
            MachineKit.Latch(b, release, 0.45f, r);
            MachineKit.Ring(b, release, 310f, 0.04f, 0.2f, 0.0005f, 0f);
            hit = Dsp.N(0.285f);
            // The slide noise starts Dsp.N(0.008f) after release and lasts Dsp.Sec(hit − release),
            // with level rising by 0.5 + 3t.
            MachineKit.NoiseBurst(b, release + Dsp.N(0.008f), Dsp.Sec(hit - release), t => Dsp.Smooth(0f, 0.03f, t) * (0.5f + 3f * t), 0.25f, r,
                new[] { Biquad.BandPass(420f, 0.7f) });
            // Slide grains are spaced by Poisson(90) draws over the same span and placed from the
            // release sample.
            for (double t = 0d; t < Dsp.Sec(hit - release); t += r.Poisson(90f))
            {
                Dsp.Grain(b, release + (int)(t * 44100d), r.Range(900f, 2200f), 1.5f, 0.0015f, 0.06f, r);
            }
        }
        else
        {
            MachineKit.Metal(b, Dsp.N(0.02f), 520f, 0.4f, 0.06f, r, 7);
            MachineKit.Ring(b, Dsp.N(0.02f), 180f, 0.05f, 0.4f, 0.0008f, 0f);
            MachineKit.Metal(b, Dsp.N(0.095f), 410f, 0.5f, 0.08f, r, 7);
            MachineKit.Ring(b, Dsp.N(0.095f), 140f, 0.06f, 0.5f, 0.0008f, 0f);
            hit = Dsp.N(0.235f);
            MachineKit.NoiseBurst(b, Dsp.N(0.12f), 0.115f, t => Dsp.Smooth(0f, 0.02f, t) * (0.4f + 6f * t), 0.3f, r,
                new[] { Biquad.BandPass(380f, 0.7f) });
        }
        // Variant 1's drawer is larger: size 1.25 divides the drawer mode and metal frequencies
        // and raises their amplitudes.
        float size = v == 0 ? 1f : 1.25f;
        float[] modes = new float[] { 150, 230, 340, 520, 760 };
        for (int i = 0; i < modes.Length; i++)
        {
            // Mode i decays at 0.12 − 0.015i, from 0.12 to 0.06, with amplitude 0.7 × size / (1 +
            // 0.3i).
            MachineKit.Ring(b, hit, modes[i] / size * (1f + 0.04f * r.White()), 0.12f - 0.015f * i, 0.7f * size / (1f + 0.3f * i), 0.001f, 0f);
        }
        MachineKit.Metal(b, hit, 880f / size, 0.35f * size, 0.12f, r, 7);
        int coins = v == 0 ? 10 : 14;
        for (int i = 0; i < coins; i++)
        {
            // Raising r.Next() to 1.8 favours short delays, up to 0.353. With Next 0.5 the delay
            // is 0.003 + 0.35 × 0.287 ≈ 0.104.
            float delay = 0.003f + 0.35f * MathF.Pow(r.Next(), 1.8f);
            // Later coins are quieter: the factor 1 − delay / 0.4 is 0.74 at 0.104 and about 0.12
            // at the longest delay.
            MachineKit.CoinHit(b, hit + Dsp.N(delay), r.Range(2800f, 5200f), 0.3f * r.Range(0.4f, 1f) * (1f - delay / 0.4f), 0.4f, r);
        }
        Dsp.Space(b, 0.08f, 0.3f, 0.5f);
        return Dsp.Finish(b, -1f, 0.01f);
    }

    /// <summary>Coins dropped on a counter. Variant 0 lands in a hand.</summary>
    [Sound(Variants = 4)]
    public static float[] Coins(Rand r, int v)
    {
        // Variants 0 to 3 drop 3, 4, 6 and 5 coins.
        int count = v switch { 0 => 3, 1 => 4, 2 => 6, _ => 5 };
        float[] b = Dsp.Buf(v switch { 0 => 0.4f, 1 => 0.6f, 2 => 0.55f, _ => 0.6f });
        // ring goes to every CoinHit: 0.25 for variant 0, 0.6 for variant 2 and 1 otherwise.
        float ring = v switch { 0 => 0.25f, 2 => 0.6f, _ => 1f };
        float at = 0.01f;
        for (int i = 0; i < count; i++)
        {
            float pitch = r.Range(2600f, 5200f);
            float t = at;
            float amp = r.Range(0.6f, 1f);
            // Each coin bounces 1 + r.Int(2) times in variant 0 and 1 + r.Int(3) times otherwise.
            for (int bounces = 1 + r.Int(v == 0 ? 2 : 3), k = 0; k < bounces; k++)
            {
                MachineKit.CoinHit(b, Dsp.N(t), pitch, amp, ring, r);
                // Variants 1 and 3 add a 1100–1500 Hz counter ring at 0.08 of each hit.
                if (v == 1 || v == 3)
                {
                    MachineKit.Ring(b, Dsp.N(t), r.Range(1100f, 1500f), 0.06f, amp * 0.08f, 0f, r.Range(0f, Dsp.Tau));
                }
                // The next bounce follows after 0.02–0.06, shortened by 0.3 per bounce, and keeps
                // only 30–60 percent of the level.
                t += r.Range(0.02f, 0.06f) * (1f - 0.3f * k);
                amp *= r.Range(0.3f, 0.6f);
            }
            // Variants 3 and 2 drop coins in quick succession; variants 0 and 1 leave 0.05–0.12
            // between coins.
            at += v switch
            {
                3 => r.Range(0.015f, 0.05f),
                2 => r.Range(0.02f, 0.08f),
                _ => r.Range(0.05f, 0.12f),
            };
        }
        // For variant 0, a 140 Hz thud and a short 1200 Hz noise come right after the first coin.
        if (v == 0)
        {
            MachineKit.Ring(b, Dsp.N(0.012f), 140f, 0.04f, 0.3f, 0.003f, 0f);
            MachineKit.NoiseBurst(b, Dsp.N(0.01f), 0.05f, x => Dsp.AD(x, 0.003f, 0.04f), 0.08f, r, new[] { Biquad.BandPass(1200f, 0.7f) });
        }
        Dsp.Space(b, 0.06f, 0.25f, 0.5f);
        return Dsp.Finish(b, -1f, 0.01f);
    }

    /// <summary>Reception desk bell.</summary>
    [Sound(Variants = 2)]
    public static float[] DeskBell(Rand r, int v)
    {
        float[] b = Dsp.Buf(1.5f);
        float pitch = v == 0 ? 2350f : 2720f;
        int at = Dsp.N(0.01f);
        // The strike is a 7000 Hz grain plus short low rings at 420, 610 and 170 Hz.
        Dsp.Grain(b, at, 7000f, 1.5f, 0.0004f, 0.35f, r);
        MachineKit.Ring(b, at, 420f * r.Range(0.95f, 1.05f), 0.03f, 0.12f, 0.0005f, 0f);
        MachineKit.Ring(b, at, 610f * r.Range(0.95f, 1.05f), 0.025f, 0.08f, 0.0005f, 0f);
        MachineKit.Ring(b, at, 170f, 0.05f, 0.08f, 0.002f, 0f);
        (float ratio, float gain, float decay)[] partials =
        {
            (1f, 1f, 1.7f), (2.76f, 0.45f, 0.8f), (5.4f, 0.18f, 0.35f), (1.73f, 0.08f, 0.6f), (4.1f, 0.1f, 0.4f),
        };
        // upper lowers only the partials above twice the pitch (ratios 2.76, 5.4 and 4.1) to 0.8,
        // for variant 1.
        float upper = v == 0 ? 1f : 0.8f;
        foreach (var (ratio, gain, decay) in partials)
        {
            float f = pitch * ratio * (1f + 0.004f * r.White());
            // beat sets a second copy 0.03–0.07 percent sharp. At 2350 Hz and 0.0005 it sits about
            // 1.2 Hz higher, so each partial beats slowly.
            float beat = 1f + r.Range(0.0003f, 0.0007f);
            float phase = r.Range(0f, Dsp.Tau);
            float g = gain * (ratio > 2f ? upper : 1f);
            // The two copies share a phase and split the gain 0.75 to 0.25, the sharp one decaying
            // 10 percent faster.
            MachineKit.Ring(b, at, f, decay, g * 0.75f, 0f, phase);
            MachineKit.Ring(b, at, f * beat, decay * 0.9f, g * 0.25f, 0f, phase);
        }
        Dsp.Space(b, 0.06f, 0.3f, 0.5f);
        // FadeOut with 0.35 ends the 1.5 buffer while the 1.7 decay of the fundamental is still
        // ringing.
        MachineKit.FadeOut(b, 0.35f);
        return Dsp.Finish(b, -1f, 0.01f);
    }

    /// <summary>Rubber stamp on a desk. Variant 1 lifts it off again.</summary>
    [Sound(Variants = 2)]
    public static float[] Stamp(Rand r, int v)
    {
        float[] b = Dsp.Buf(0.38f);
        int at = Dsp.N(0.012f);
        // Variant 1 presses 1.3 times harder, scaling the modes, the wood knock and the noise.
        float force = v == 0 ? 1f : 1.3f;
        float[] modes = new float[] { 118, 186, 290, 410, 640 };
        float[] dec = new float[] { 0.09f, 0.07f, 0.05f, 0.04f, 0.03f };
        float[] amp = new float[] { 1f, 0.8f, 0.6f, 0.4f, 0.25f };
        for (int i = 0; i < modes.Length; i++)
        {
            MachineKit.Ring(b, at, modes[i] * (1f + 0.05f * r.White()), dec[i], amp[i] * force, 0.002f, 0f);
        }
        MachineKit.Wood(b, at, r.Range(850f, 1000f), 0.25f * force, 0.03f, r, 1f);
        MachineKit.NoiseBurst(b, at, 0.02f, t => Dsp.Decay(t, 0.004f), 0.3f * force, r, new[] { Biquad.BandPass(2500f, 0.7f) });
        if (v == 1)
        {
            // The lift-off comes Dsp.N(0.16–0.2) after the press, with a small grain and a 3500 Hz
            // noise tick.
            int lift = at + Dsp.N(r.Range(0.16f, 0.2f));
            Dsp.Grain(b, lift, 1500f, 1f, 0.0008f, 0.08f, r);
            MachineKit.NoiseBurst(b, lift, 0.03f, t => Dsp.AD(t, 0.002f, 0.02f), 0.05f, r, new[] { Biquad.BandPass(3500f, 0.8f) });
        }
        Dsp.Space(b, 0.06f, 0.15f, 0.5f);
        return Dsp.Finish(b, -1f, 0.01f);
    }

    // ---------------- building ----------------

    /// <summary>Building work: planks set down, hammer blows and a heavy thud.</summary>
    [Sound(Variants = 4)]
    public static float[] BuildThud(Rand r, int v)
    {
        // The local functions below write into b and draw from r, so calling them in another order
        // changes both the layout and the random values.
        float[] b = Dsp.Buf(1.45f);

        // Planks are set down 0.03–0.08 apart, each quieter by 1 / (1 + 0.2i).
        void Planks(float at, int count)
        {
            float t = at;
            for (int i = 0; i < count; i++)
            {
                MachineKit.Plank(b, Dsp.N(t), r.Range(0.5f, 1f) / (1f + 0.2f * i), r);
                t += r.Range(0.03f, 0.08f);
            }
        }

        void Hammers(float at, int count, float gap)
        {
            for (int i = 0; i < count; i++)
            {
                // Blow i lands at at + i × gap with ±8 percent jitter on the whole offset rather
                // than on each step. With gap 0.28, blow 1 falls 0.258–0.302 after the first.
                MachineKit.Hammer(b, Dsp.N(at + i * gap * r.Range(0.92f, 1.08f)), r.Range(0.75f, 1f), r);
            }
        }

        // Each variant orders planks, hammer blows and the heavy thud differently within the 1.45
        // buffer.
        switch (v)
        {
            case 0:
                Planks(0.01f, 3);
                Hammers(0.45f, 2, 0.28f);
                MachineKit.HeavyThud(b, Dsp.N(1.05f), 1f, r);
                break;
            case 1:
                Hammers(0.01f, 2, 0.25f);
                Planks(0.55f, 4);
                MachineKit.HeavyThud(b, Dsp.N(0.95f), 1f, r);
                break;
            case 2:
                MachineKit.HeavyThud(b, Dsp.N(0.01f), 1f, r);
                Planks(0.32f, 3);
                Hammers(0.7f, 2, 0.3f);
                break;
            default:
                Planks(0.01f, 2);
                Hammers(0.3f, 3, 0.2f);
                MachineKit.HeavyThud(b, Dsp.N(0.95f), 0.9f, r);
                break;
        }
        Dsp.Space(b, 0.12f, 0.45f, 0.45f);
        // In variant 0 the heavy thud starts 0.4 before the buffer ends, and FadeOut with 0.08
        // closes whatever is still ringing.
        MachineKit.FadeOut(b, 0.08f);
        return Dsp.Finish(b, -1f, 0.01f);
    }

    /// <summary>Demolishing a wooden structure: creak, splinter, falling
    /// planks, thuds and debris.</summary>
    [Sound(Variants = 3)]
    public static float[] Demolish(Rand r, int v)
    {
        float[] b = Dsp.Buf(1.9f);
        // Variant 1 breaks at once, at 0.02; the others creak first and break at 0.18.
        float breakAt = v == 1 ? 0.02f : 0.18f;
        if (v != 1)
        {
            MachineKit.Squeak(b, Dsp.N(0.01f), 0.2f, r.Range(95f, 140f), 0.18f, r);
        }
        MachineKit.Splinter(b, Dsp.N(breakAt), 0.35f, 1800f, 1f, r);
        MachineKit.Wood(b, Dsp.N(breakAt), r.Range(260f, 340f), 0.6f, 0.08f, r, 1.4f);
        // Variant 2 adds a second, smaller splinter 0.45 after the first.
        if (v == 2)
        {
            MachineKit.Splinter(b, Dsp.N(breakAt + 0.45f), 0.25f, 1200f, 0.6f, r);
        }
        int planks = v switch { 1 => 12, 0 => 9, _ => 8 };
        for (int i = 0; i < planks; i++)
        {
            // Planks fall between 0.12 and 1.22 after the break; the 1.3 exponent favours earlier
            // falls.
            float t = breakAt + 0.12f + 1.1f * MathF.Pow(r.Next(), 1.3f);
            // Plank level drops with time since the break: at the latest fall, 1.22, the factor is
            // 1 − 0.4 × 1.22 / 1.3 ≈ 0.62.
            MachineKit.Plank(b, Dsp.N(t), r.Range(0.3f, 0.9f) * (1f - 0.4f * (t - breakAt) / 1.3f), r);
        }
        // The main thud lands 0.35–0.55 after the break, and variant 1 adds a second one at 0.8–1.
        MachineKit.HeavyThud(b, Dsp.N(breakAt + r.Range(0.35f, 0.55f)), 1.1f, r);
        if (v == 1)
        {
            MachineKit.HeavyThud(b, Dsp.N(breakAt + r.Range(0.8f, 1f)), 0.7f, r);
        }
        for (double t = breakAt + 0.3; t < 1.75; t += r.Poisson(70f))
        {
            // Debris grains run from 0.3 after the break to 1.75, fading with a 0.45 constant
            // measured from their start.
            float fade = MathF.Exp(-(float)(t - breakAt - 0.3) / 0.45f);
            Dsp.Grain(b, (int)(t * 44100d), r.Range(1000f, 4500f), 1.2f, r.Range(0.0005f, 0.002f), 0.12f * fade * MathF.Exp(0.6f * r.Gauss()), r);
        }
        // A 1.3-long low-passed noise starts with the debris.
        MachineKit.NoiseBurst(b, Dsp.N(breakAt + 0.3f), 1.3f, t => Dsp.AD(t, 0.1f, 1f), 0.05f, r, new[] { Biquad.LowPass(2000f, 0.7f) });
        Dsp.Space(b, 0.15f, 0.55f, 0.45f);
        MachineKit.FadeOut(b, 0.15f);
        return Dsp.Finish(b, -1f, 0.01f);
    }

    /// <summary>A spade digging in and the soil thrown down.</summary>
    [Sound(Variants = 3)]
    public static float[] Dig(Rand r, int v)
    {
        // grit scales the crunch and noise layers and weight the low rings: variant 1 is grittier
        // and lighter, variant 2 softer and heavier.
        float grit = v switch { 2 => 0.4f, 1 => 1.6f, _ => 1f };
        float weight = v == 2 ? 1.4f : v == 1 ? 0.7f : 1f;
        float[] b = Dsp.Buf(0.75f);
        // Three stages: the blade going in at at, a push Dsp.N(0.09–0.13) later and the dump at
        // Dsp.N(0.40–0.46).
        int at = Dsp.N(0.02f);
        MachineKit.NoiseBurst(b, at, 0.15f, t => Dsp.AD(t, 0.002f, 0.12f), 0.35f * grit, r, new[] { Biquad.BandPass(2300f, 0.9f) });
        // Crunch frequencies are also multiplied by grit, so grittier soil sounds brighter.
        MachineKit.Crunch(b, at, 0.13f, 1800f * grit, 0.4f * grit, r);
        MachineKit.Ring(b, at, r.Range(75f, 95f), 0.07f, 0.6f * weight, 0.004f, 0f);
        MachineKit.Ring(b, at, r.Range(130f, 160f), 0.05f, 0.35f * weight, 0.003f, 0f);
        // Two quiet high rings with random phases give the blade's metallic edge.
        MachineKit.Ring(b, at, r.Range(1500f, 1800f), 0.06f, 0.04f, 0f, r.Range(0f, Dsp.Tau));
        MachineKit.Ring(b, at, r.Range(2500f, 2800f), 0.04f, 0.03f, 0f, r.Range(0f, Dsp.Tau));
        int push = at + Dsp.N(r.Range(0.09f, 0.13f));
        MachineKit.Crunch(b, push, 0.07f, 1200f * grit, 0.25f * grit, r);
        MachineKit.Ring(b, push, 80f, 0.05f, 0.25f * weight, 0.004f, 0f);
        int dump = Dsp.N(r.Range(0.4f, 0.46f));
        MachineKit.NoiseBurst(b, dump, 0.25f, t => Dsp.AD(t, 0.015f, 0.16f), 0.5f * weight, r, new[] { Biquad.LowPass(900f, 0.7f) });
        MachineKit.Ring(b, dump, r.Range(60f, 75f), 0.09f, 0.5f * weight, 0.01f, 0f);
        MachineKit.Crunch(b, dump, 0.22f, 500f * grit, 0.18f * grit, r);
        Dsp.Space(b, 0.06f, 0.3f, 0.5f);
        return Dsp.Finish(b, -1f, 0.01f);
    }

    /// <summary>An explosion: pressure pulse, body modes, breaking glass and
    /// a falling debris hiss.</summary>
    [Sound(Variants = 2)]
    public static float[] Bang(Rand r, int v)
    {
        float[] b = Dsp.Buf(1.5f);
        int at = Dsp.N(0.01f);
        // width sets the pressure pulse: 0.006 for variant 0, and 0.0035 with a brighter low-pass
        // for variant 1.
        float width = v == 0 ? 0.006f : 0.0035f;
        Biquad lp = Biquad.LowPass(v == 0 ? 900f : 1400f, 0.7f);
        for (int i = 0; i < Dsp.N(0.25f); i++)
        {
            float t = i / 44100f;
            // pulse starts at 1, crosses zero at t = width and goes negative, while the
            // exponential with constant 1.2 × width draws it back toward zero.
            float pulse = (1f - t / width) * MathF.Exp(-t / (width * 1.2f));
            // Noise decaying over 20 ms rides on the pulse, and both go through the low-pass.
            // Writing at + i requires the buffer to reach Dsp.N(0.25f) past at.
            b[at + i] += lp.Process(pulse + 0.5f * r.White() * MathF.Exp(-t / 0.02f));
        }
        // Body modes at 46, 73 and 118 Hz decay over 0.35, 0.28 and 0.2.
        MachineKit.Ring(b, at, 46f, 0.35f, 0.5f, 0.003f, 0f);
        MachineKit.Ring(b, at, 73f, 0.28f, 0.4f, 0.003f, 0f);
        MachineKit.Ring(b, at, 118f, 0.2f, 0.3f, 0.002f, 0f);
        MachineKit.Wood(b, at + Dsp.N(0.004f), 230f, 0.3f, 0.15f, r, 0.6f);
        // Glass shards fall Dsp.N(0.01–0.3) after the blast: four for variant 0 and seven for
        // variant 1.
        for (int i = 0, shards = v == 0 ? 4 : 7; i < shards; i++)
        {
            MachineKit.Glass(b, at + Dsp.N(r.Range(0.01f, 0.3f)), r.Range(2200f, 5200f), r.Range(0.04f, 0.12f), r);
        }
        Biquad hp = Biquad.HighPass(2500f, 0.7f);
        Drift flutter = new Drift(r, 25f);
        float fall = v == 0 ? 0.45f : 0.6f;
        // The debris hiss runs from Dsp.N(0.08f) to the buffer end, entering between 0.08 and 0.15
        // and decaying with fall, 0.45 or 0.6.
        for (int i = Dsp.N(0.08f); i < b.Length; i++)
        {
            float t = i / 44100f;
            float env = Dsp.Smooth(0.08f, 0.15f, t) * MathF.Exp(-(t - 0.08f) / fall) * (0.6f + 0.4f * flutter.Next());
            b[i] += 0.045f * env * hp.Process(r.White());
        }
        // Falling grains between 0.1 and 1.3 decay with the same fall constant.
        for (double t = 0.1; t < 1.3; t += r.Poisson(40f))
        {
            Dsp.Grain(b, (int)(t * 44100d), r.Range(4000f, 9000f), 1.5f, 0.0003f, 0.07f * MathF.Exp(-(float)(t - 0.1) / fall), r);
        }
        Dsp.Space(b, 0.2f, 0.35f, 0.45f);
        MachineKit.FadeOut(b, 0.3f);
        return Dsp.Finish(b, -1f, 0.01f);
    }

    // ---------------- birds and animals ----------------

    /// <summary>Songbirds, one species per variant.</summary>
    [Sound(Variants = 10)]
    public static float[] Songbird(Rand r, int v)
    {
        // dur sets the buffer at dur + 0.6; only the species functions that take dur receive it.
        float dur = v switch
        {
            0 => 2.4f, 1 => 1.9f, 2 => 2.5f, 3 => 2.6f, 4 => 2f,
            5 => 2.6f, 6 => 2.4f, 7 => 1.9f, 8 => 3f, _ => 1.9f,
        };
        float[] b = Dsp.Buf(dur + 0.6f);
        // Each variant calls one species function that writes into b.
        switch (v)
        {
            case 0: NatureKit.Warbler(b, r, dur); break;
            case 1: NatureKit.Wren(b, r); break;
            case 2: NatureKit.ChiffChaff(b, r, dur); break;
            case 3: NatureKit.Blackbird(b, r); break;
            case 4: NatureKit.GreatTit(b, r); break;
            case 5: NatureKit.WoodPigeon(b, r); break;
            case 6: NatureKit.Robin(b, r, dur); break;
            case 7: NatureKit.Sparrow(b, r, dur); break;
            case 8: NatureKit.Lark(b, r, dur); break;
            default: NatureKit.Finch(b, r); break;
        }
        // Variant 5 gets a 150 Hz high-pass; all other variants get 900 Hz.
        NatureKit.HighPass(b, v == 5 ? 150f : 900f, 0.7071f);
        Dsp.Space(b, 0.07f, 0.35f, 0.5f);
        return Dsp.Finish(b, -1f, 0.1f);
    }

    /// <summary>Gull calls: long call, single squeal, triple and a chatter.</summary>
    [Sound(Variants = 4)]
    public static float[] Gull(Rand r, int v)
    {
        float dur = v switch { 0 => 2.4f, 1 => 1.1f, 2 => 1.5f, _ => 1.2f };
        float[] b = Dsp.Buf(dur + 0.5f);
        // One tract configuration is passed to every gull note in all variants.
        var tract = new NatureKit.Tract
        {
            F = new float[] { 1300f, 2500f, 3700f, 5000f },
            Bw = new float[] { 500f, 700f, 900f, 1300f },
            G = new float[] { 1f, 0.9f, 0.5f, 0.2f },
            Tilt = -3f, Noise = 0.25f, NoiseSharp = 4f, Jitter = 0.008f,
            Shimmer = 0.1f, Sub = 0.06f, MaxHz = 10000f,
        };
        // One pitch factor per sound multiplies every note frequency.
        float pitch = r.Range(0.92f, 1.08f);
        switch (v)
        {
            case 0:
                {
                    NatureKit.GullNote(b, 0.04f, 0.38f, 760f * pitch, 1180f * pitch, 820f * pitch, 1f, tract, r);
                    float at = 0.62f;
                    float gap = 0.25f;
                    // Up to seven short notes follow the long call, stopping once at passes dur −
                    // 0.12.
                    for (int i = 0; i < 7 && at < dur - 0.12f; i++)
                    {
                        // Notes shorten from 0.15 by 0.008 each, and their level falls from 0.95
                        // by 0.07 each.
                        NatureKit.GullNote(b, at, 0.15f - 0.008f * i, 880f * pitch, 1040f * pitch, 860f * pitch, 0.95f - 0.07f * i, tract, r);
                        at += gap * r.Range(0.95f, 1.05f);
                        // Gaps shrink by 7 percent each. Without the ±5 percent jitter, notes
                        // starting at 0.62 fall near 0.87, 1.10, 1.32, 1.52, 1.71 and 1.88, so all
                        // seven fit before 2.28.
                        gap *= 0.93f;
                    }
                    break;
                }
            case 1:
                NatureKit.GullNote(b, 0.04f, 0.85f, 820f * pitch, 1300f * pitch, 700f * pitch, 1f, tract, r);
                break;
            case 2:
                for (int i = 0; i < 3; i++)
                {
                    // Three calls 0.44–0.5 apart times their index, each 0.1 quieter than the
                    // last.
                    NatureKit.GullNote(b, 0.04f + i * r.Range(0.44f, 0.5f), r.Range(0.26f, 0.32f), 780f * pitch, 1150f * pitch, 800f * pitch, 1f - 0.1f * i, tract, r);
                }
                break;
            default:
                {
                    float at = 0.04f;
                    for (int i = 0; i < 6; i++)
                    {
                        // The chatter is six short notes 0.15–0.19 apart with random levels.
                        NatureKit.GullNote(b, at, r.Range(0.08f, 0.1f), 950f * pitch, 1080f * pitch, 930f * pitch, r.Range(0.75f, 1f), tract, r);
                        at += r.Range(0.15f, 0.19f);
                    }
                    break;
                }
        }
        NatureKit.HighPass(b, 400f, 0.7071f);
        Dsp.Space(b, 0.08f, 0.3f, 0.5f);
        return Dsp.Finish(b, -1f, 0.05f);
    }

    /// <summary>Owl: a hoot pair, a stuttered long hoot, or a short screech.</summary>
    [Sound(Variants = 3)]
    public static float[] Owl(Rand r, int v)
    {
        float dur = v switch { 0 => 1.5f, 1 => 2.3f, _ => 1f };
        // The buffer extends a full second past dur.
        float[] b = Dsp.Buf(dur + 1f);
        float pitch = r.Range(560f, 640f);
        switch (v)
        {
            case 0:
                // A long 0.8 hoot, then a short, quieter one at 1.15, 4 percent lower.
                NatureKit.Hoot(b, 0.05f, 0.8f, pitch, 0.07f, 1f, 0f, r);
                NatureKit.Hoot(b, 1.15f, 0.22f, pitch * 0.96f, 0.03f, 0.3f, 0f, r);
                break;
            case 1:
                {
                    float at = 0.05f;
                    for (int i = 0; i < 3; i++)
                    {
                        // Three stutters rise in pitch (0.94, 0.97, 1.00) and level (0.5, 0.6,
                        // 0.7), then a 1.6-long hoot starts 0.04 after the last gap.
                        NatureKit.Hoot(b, at, 0.08f, pitch * (0.94f + 0.03f * i), 0.02f, 0.5f + 0.1f * i, 0f, r);
                        at += r.Range(0.14f, 0.18f);
                    }
                    NatureKit.Hoot(b, at + 0.04f, 1.6f, pitch * 1.03f, 0.05f, 1f, 1f, r);
                    break;
                }
            default:
                {
                    var tract = new NatureKit.Tract
                    {
                        F = new float[] { 1600f, 3100f, 4500f },
                        Bw = new float[] { 600f, 800f, 1100f },
                        G = new float[] { 1f, 0.6f, 0.25f },
                        Tilt = -4f, Noise = 0.45f, NoiseSharp = 2f, Jitter = 0.02f,
                        Shimmer = 0.15f, Sub = 0.2f, MaxHz = 8000f,
                    };
                    float shift = r.Range(0.95f, 1.05f);
                    // The screech opens with a flat 0.06 note at 1150 Hz times shift.
                    NatureKit.Voice(b, 0.05f, 0.06f, u => 1150f * shift, u => NatureKit.Bell(u, 0.15f, 0.4f), u => 1f, tract, r, 0.45f);
                    // The main screech starts at 1300 and rises to about 1903 at u = 0.3125, where
                    // u × 1.6 = 0.5. It falls back to about 1206 at u = 0.625 and ends at 1150 at
                    // u = 1, all times shift.
                    NatureKit.Voice(b, 0.16f, 0.26f,
                        u => shift * (1300f + 650f * MathF.Sin(MathF.PI * MathF.Min(1f, u * 1.6f)) - 150f * u),
                        u => NatureKit.Bell(u, 0.08f, 0.45f), u => 1.1f - 0.2f * u, tract, r, 1f);
                    break;
                }
        }
        // The 3200 Hz low-pass applies to all three variants.
        NatureKit.LowPass(b, 3200f, 0.7071f);
        Dsp.Space(b, 0.25f, 0.65f, 0.5f);
        return Dsp.Finish(b, -1f, 0.15f);
    }

    /// <summary>Crow cawing two or three times.</summary>
    [Sound(Variants = 3)]
    public static float[] Crow(Rand r, int v)
    {
        // Variant 1 caws twice and the others three times.
        int calls = v == 1 ? 2 : 3;
        float[] b = Dsp.Buf(2.1f);
        var tract = new NatureKit.Tract
        {
            F = new float[] { 1150f, 1850f, 2900f, 4100f },
            Bw = new float[] { 350f, 450f, 650f, 900f },
            G = new float[] { 1f, 0.9f, 0.5f, 0.2f },
            Tilt = -4f, Noise = 0.6f, NoiseSharp = 2f, Jitter = 0.035f, JitterHz = 60f,
            Shimmer = 0.25f, Sub = 0.4f, MaxHz = 8000f,
        };
        float pitch = r.Range(480f, 580f);
        float at = 0.04f;
        for (int i = 0; i < calls; i++)
        {
            // The last caw is 15 percent shorter.
            float len = r.Range(0.3f, 0.4f) * (i == calls - 1 ? 0.85f : 1f);
            float shift = r.Range(0.96f, 1.04f);
            // Pitch starts at 0.9, rises by 0.14 over the first fifth of the caw and falls by 0.16
            // from u = 0.55, ending at 0.88 times pitch × shift. Level falls from 1.08 to 0.88.
            NatureKit.Voice(b, at, len,
                u => pitch * shift * (0.9f + 0.14f * Dsp.Smooth(0f, 0.2f, u) - 0.16f * Dsp.Smooth(0.55f, 1f, u)),
                u => NatureKit.Bell(u, 0.06f, 0.3f), u => 1.08f - 0.2f * u, tract, r, r.Range(0.8f, 1f));
            // A 2200 Hz tick marks the start of every caw.
            NatureKit.Tick(b, Dsp.N(at), 2200f, 1.2f, 0.006f, 0.15f, r);
            // The next caw follows 0.12–0.2 after this one ends.
            at += len + r.Range(0.12f, 0.2f);
        }
        Dsp.Space(b, 0.12f, 0.4f, 0.5f);
        return Dsp.Finish(b, -1f, 0.1f);
    }

    /// <summary>Duck quacks. Variant 3 is a lower, rougher drake.</summary>
    [Sound(Variants = 4)]
    public static float[] Duck(Rand r, int v)
    {
        float[] b = Dsp.Buf(1.6f);
        // Variant 3 gets 0.9 noise in the tract instead of 0.45, and its formant values lowered by
        // 20 percent.
        bool drake = v == 3;
        var tract = new NatureKit.Tract
        {
            F = new float[] { 950f, 1800f, 2700f, 3700f },
            Bw = new float[] { 220f, 300f, 400f, 600f },
            G = new float[] { 1f, 0.8f, 0.9f, 0.35f },
            Tilt = -2f, Noise = drake ? 0.9f : 0.45f, NoiseSharp = 3f, Jitter = 0.03f, JitterHz = 50f,
            Shimmer = 0.2f, Sub = 0.35f, MaxHz = 7500f,
        };
        if (drake)
        {
            // tract.F is a new array built above, so scaling it affects only this sound.
            for (int i = 0; i < tract.F.Length; i++)
            {
                tract.F[i] *= 0.8f;
            }
        }
        // Variants 0 to 3 quack 4, 2, 5 and 3 times.
        int quacks = v switch { 0 => 4, 1 => 2, 2 => 5, _ => 3 };
        float pitch = drake ? r.Range(150f, 180f) : r.Range(250f, 300f);
        float at = 0.03f;
        for (int i = 0; i < quacks; i++)
        {
            // Quacks last 0.2 for the drake, 0.13 for variant 2 and 0.17 otherwise, each later one
            // 6 percent shorter.
            float len = (drake ? 0.2f : v == 2 ? 0.13f : 0.17f) * (1f - 0.06f * i) * r.Range(0.92f, 1.08f);
            float level = (1f - 0.12f * i) * r.Range(0.9f, 1f);
            float shift = r.Range(0.95f, 1.05f) * (1f - 0.03f * i);
            // Pitch rises from 0.82 to 1.10 within the first quarter of the quack and sinks by
            // 0.25 from u = 0.35, ending at 0.85. Level falls from 1.1 to 0.88.
            NatureKit.Voice(b, at, len,
                u => pitch * shift * (0.82f + 0.28f * Dsp.Smooth(0f, 0.25f, u) - 0.25f * Dsp.Smooth(0.35f, 1f, u)),
                u => NatureKit.Bell(u, 0.06f, 0.4f), u => 1.1f - 0.22f * u, tract, r, level);
            // Variant 2 keeps its gaps at 0.06–0.09; the others use 0.08–0.14.
            at += len + (v == 2 ? r.Range(0.06f, 0.09f) : r.Range(0.08f, 0.14f));
        }
        Dsp.Space(b, 0.07f, 0.3f, 0.5f);
        return Dsp.Finish(b, -1f, 0.05f);
    }

    /// <summary>Woodpecker drumming; variant 1 tries a few pecks first.</summary>
    [Sound(Variants = 2)]
    public static float[] Woodpecker(Rand r, int v)
    {
        float[] b = Dsp.Buf(v == 0 ? 1.4f : 2f);
        // Variant 1 is pitched 20 percent lower and adds three tentative pecks before the roll.
        float pitch = r.Range(400f, 520f) * (v == 1 ? 0.8f : 1f);
        float at = 0.05f;
        if (v == 1)
        {
            for (int i = 0; i < 3; i++)
            {
                NatureKit.Peck(b, at, pitch, r.Range(0.25f, 0.45f), r);
                at += r.Range(0.17f, 0.32f);
            }
            at += r.Range(0.1f, 0.2f);
        }
        // The roll has 14 + r.Int(6) pecks.
        int pecks = 14 + r.Int(6);
        float gap = r.Range(0.05f, 0.058f);
        for (int i = 0; i < pecks; i++)
        {
            // Level builds through Dsp.Smooth from −1 to 3 over the first pecks and falls toward
            // 0.45 over the last six.
            float level = Dsp.Smooth(-1f, 3f, i) * (1f - 0.55f * Dsp.Smooth(pecks - 6, pecks, i));
            NatureKit.Peck(b, at, pitch, level * r.Range(0.75f, 1f), r);
            at += gap * r.Range(0.88f, 1.12f);
            // The gap shrinks 1.5 percent per peck, so the roll speeds up; after 19 pecks it is
            // about 0.75 of the first.
            gap *= 0.985f;
        }
        NatureKit.LowPass(b, 3500f, 0.7071f);
        Dsp.Space(b, 0.3f, 0.55f, 0.45f);
        return Dsp.Finish(b, -1f, 0.1f);
    }

    /// <summary>Night crickets: a shimmering bed and six chirping individuals.</summary>
    [Sound(Loop = true)]
    public static float[] Crickets(Rand r, int v)
    {
        // bed reaches Dsp.N(2f) past n, matching the 2f that LoopMix receives with it.
        int n = Dsp.N(10f);
        float[] bed = new float[n + Dsp.N(2f)];
        // Each band uses two identical filters in series, narrowing the bands around 4700 and 4300
        // Hz.
        Biquad hiA = Biquad.BandPass(4700f, 4f), hiB = Biquad.BandPass(4700f, 4f);
        Biquad loA = Biquad.BandPass(4300f, 5f), loB = Biquad.BandPass(4300f, 5f);
        Biquad hum = Biquad.LowPass(300f, 0.7071f);
        PinkNoise pink = new PinkNoise();
        OnePole flutter = new OnePole(30f);
        float flutterScale = NatureKit.ScaleFor(30f);
        Drift drift = new Drift(r, 0.3f);
        for (int i = 0; i < bed.Length; i++)
        {
            // Filtered white noise flutters the bed level around 0.6, clipped at zero.
            float amp = MathF.Max(0f, 0.6f + 0.4f * flutter.Process(r.White()) * flutterScale);
            float nz = r.White();
            bed[i] = (hiB.Process(hiA.Process(nz)) + 0.6f * loB.Process(loA.Process(nz))) * 0.07f * amp * (0.8f + 0.2f * drift.Next())
                + hum.Process(pink.Next(r)) * 0.02f;
        }
        float[] chirps = new float[n + Dsp.N(1.5f)];
        for (int c = 0; c < 6; c++)
        {
            float pitch = r.Range(4300f, 5100f);
            // The first insect is loudest at 1, the second at 0.5–0.7 and the other four at
            // 0.12–0.4.
            float level = c switch { 0 => 1f, 1 => r.Range(0.5f, 0.7f), _ => r.Range(0.12f, 0.4f) };
            int pulses = 3 + r.Int(2);
            float pulseLen = r.Range(0.015f, 0.021f);
            float pulseGap = pulseLen + r.Range(0.011f, 0.017f);
            // count rounds 10 divided by a 0.34–0.62 spacing, giving 16 to 29, and period = 10 /
            // count fits the chirps evenly into the 10 span. A spacing of 0.5 gives 20 chirps 0.5
            // apart.
            int count = (int)MathF.Round(10f / r.Range(0.34f, 0.62f));
            float period = 10f / count;
            // offset staggers each insect within its first period.
            float offset = r.Range(0.015f, period);
            float bleed = 0.12f * level;
            for (int k = 0; k < count; k++)
            {
                // About 5 percent of chirps are skipped.
                if (r.Chance(0.05f))
                {
                    continue;
                }
                float at = offset + k * period + r.Range(-0.01f, 0.01f);
                for (int p = 0; p < pulses; p++)
                {
                    // Pulses are pulseGap apart, and the first pulse of each chirp plays at 0.65.
                    NatureKit.CricketPulse(chirps, at + p * pulseGap, pulseLen * r.Range(0.93f, 1.07f), pitch * r.Range(0.996f, 1.004f), level * (p == 0 ? 0.65f : 1f) * r.Range(0.85f, 1f), bleed);
                }
            }
        }
        Dsp.Space(chirps, 0.12f, 0.45f, 0.4f);
        return NatureKit.LoopMix(bed, 2f, chirps, n, -20f);
    }

    /// <summary>Summer meadow: grass and air bed, cicadas and grasshopper echemes.</summary>
    [Sound(Loop = true)]
    public static float[] Grasshoppers(Rand r, int v)
    {
        int n = Dsp.N(10f);
        float[] bed = new float[n + Dsp.N(2f)];
        PinkNoise pink = new PinkNoise();
        Drift breeze = new Drift(r, 0.15f);
        Biquad low = Biquad.BandPass(450f, 0.7f);
        Biquad high = Biquad.BandPass(8500f, 1.2f);
        Drift shimmer = new Drift(r, 0.4f);
        for (int i = 0; i < bed.Length; i++)
        {
            // k follows the breeze drift around 0.5 and scales the low grass band by 0.3 + k.
            float k = 0.5f + 0.5f * breeze.Next();
            bed[i] = low.Process(pink.Next(r)) * 0.03f * (0.3f + k) + high.Process(r.White()) * 0.008f * (0.7f + 0.3f * shimmer.Next());
        }
        // calls reaches Dsp.N(8f) past n because the later cicada and the echemes can extend well
        // beyond 10.
        float[] calls = new float[n + Dsp.N(8f)];
        float start = r.Range(0f, 1f);
        // The first cicada starts 0–1 in and sings for 5.5–6.5. The second, quieter and higher,
        // starts 4.5–5.5 after that and lasts 6–7, so it can run to about 13.5.
        NatureKit.Cicada(calls, start, r.Range(5.5f, 6.5f), r.Range(5000f, 5600f), r.Range(110f, 140f), 0.4f, r);
        NatureKit.Cicada(calls, start + r.Range(4.5f, 5.5f), r.Range(6f, 7f), r.Range(6000f, 6800f), r.Range(150f, 180f), 0.2f, r);
        for (int i = 0; i < 3; i++)
        {
            // Three longer grasshopper calls start near 0, 3.3 and 6.7 plus up to 1.5.
            float at = i * 10f / 3f + r.Range(0f, 1.5f);
            NatureKit.Echeme(calls, at, 10 + r.Int(8), r.Range(8f, 11f), r.Range(0.04f, 0.06f), r.Range(8500f, 11000f), i == 0 ? 1f : r.Range(0.3f, 0.6f), r);
        }
        for (int i = 0; i < 6; i++)
        {
            // Six shorter, faster calls start near every sixth of 10 plus up to 0.8.
            float at = i * 10f / 6f + r.Range(0f, 0.8f);
            NatureKit.Echeme(calls, at, 6 + r.Int(4), r.Range(18f, 24f), r.Range(0.02f, 0.03f), r.Range(7000f, 9000f), r.Range(0.25f, 0.6f), r);
        }
        Dsp.Space(calls, 0.06f, 0.3f, 0.5f);
        return NatureKit.LoopMix(bed, 2f, calls, n, -20f);
    }

    // ---------------- weather ----------------

    /// <summary>Gusting wind with debris ticks in the strong gusts.</summary>
    [Sound(Loop = true)]
    public static float[] Wind(Rand r, int v)
    {
        float[] b = Dsp.Buf(18.5f);
        // gusts holds one value per sample of b; every layer and the debris ticks read it.
        float[] gusts = NatureKit.Gusts(r, b.Length, 0.15f, 0.35f, 0.75f, 5.5f);
        PinkNoise pinkA = new PinkNoise();
        PinkNoise pinkB = new PinkNoise();
        Biquad low = default;
        Biquad mid = default;
        Biquad hp = Biquad.HighPass(2200f, 0.7071f);
        Biquad lp = Biquad.LowPass(9000f, 0.7071f);
        OnePole flutter = new OnePole(14f);
        float flutterScale = NatureKit.ScaleFor(14f);
        for (int i = 0; i < b.Length; i++)
        {
            float g = gusts[i];
            if ((i & 31) == 0)
            {
                // Every 32 samples the band centres follow the gust: 140 to 540 Hz for the body
                // and 600 to 1600 Hz for the whistle as g goes from 0 to 1.
                low.SetBandPass(140f + 400f * g, 0.6f);
                mid.SetBandPass(600f + 1000f * g, 1f);
            }
            // The body keeps a 0.06 floor in calm and grows with g squared. Whistle and hiss
            // vanish without a gust, and the hiss grows with g cubed.
            float body = low.Process(pinkA.Next(r)) * (0.06f + 0.94f * g * g);
            float whistle = mid.Process(pinkB.Next(r)) * 0.35f * g * g;
            // Flutter level is 0.6 plus 0.4 of filtered noise, clipped at zero.
            float amp = MathF.Max(0f, 0.6f + 0.4f * flutter.Process(r.White()) * flutterScale);
            float hiss = lp.Process(hp.Process(r.White())) * 0.12f * g * g * g * amp;
            b[i] = body + whistle + hiss;
        }
        var wobble = new NatureKit.Wobble(r, 0.8f);
        // Debris candidates are spaced by Poisson(900) draws over the whole 18.5.
        for (float t = 0f; t < 18.5f; t += r.Poisson(900f))
        {
            // Math.Min keeps the gusts index at or below its last entry.
            float g = gusts[Math.Min(gusts.Length - 1, Dsp.N(t))];
            // Tick chance grows with g squared: at g = 0.5 it is at most 0.25, and Clamp01 keeps
            // the wobble factor between 0 and 1.
            float chance = g * g * Dsp.Clamp01(0.5f + 0.7f * wobble.At(t));
            if (r.Next() > chance)
            {
                continue;
            }
            // Tick level is biased toward quiet by the cubic draw and scaled by g.
            NatureKit.Tick(b, Dsp.N(t), r.Range(2500f, 8000f), r.Range(0.7f, 1.5f), r.Range(0.0008f, 0.004f), (0.015f + 0.12f * MathF.Pow(r.Next(), 3f)) * g, r);
        }
        return Dsp.FinishLoop(b, 2.5f, -20f);
    }

    /// <summary>A gale: roaring body, howling resonances and buffeting.</summary>
    [Sound(Loop = true)]
    public static float[] Gale(Rand r, int v)
    {
        float[] b = Dsp.Buf(18.5f);
        float[] gusts = NatureKit.Gusts(r, b.Length, 0.35f, 0.25f, 0.5f, 3.2f);
        BrownNoise brown = new BrownNoise();
        PinkNoise pink = new PinkNoise();
        PinkNoise howlSource = new PinkNoise();
        Biquad roarA = default;
        Biquad roarB = default;
        Biquad body = default;
        Biquad hiss = Biquad.HighPass(1800f, 0.7071f);
        Biquad[] howlA = new Biquad[3];
        Biquad[] howlB = new Biquad[3];
        Drift[] pitchDrift = new Drift[3];
        Drift[] levelDrift = new Drift[3];
        Drift[] gateDrift = new Drift[3];
        float[] howlGain = new float[3];
        // Three howl frequencies, each a narrow band with Q 30, 40 and 50.
        float[] howlHz = new float[] { r.Range(520f, 680f), r.Range(880f, 1100f), r.Range(1350f, 1700f) };
        float[] howlQ = new float[] { 30f, 40f, 50f };
        float[] howlOnset = new float[] { 0.45f, 0.55f, 0.62f };
        // These drifts advance only in the 32-sample block below, so their rates count blocks,
        // whereas buffetRate advances every sample.
        for (int k = 0; k < 3; k++)
        {
            pitchDrift[k] = new Drift(r, 38.4f);
            levelDrift[k] = new Drift(r, 96f);
            gateDrift[k] = new Drift(r, 9.6f);
        }
        Biquad buffet = Biquad.LowPass(300f, 0.8f);
        Drift buffetRate = new Drift(r, 0.7f);
        float buffetPhase = 0f;
        // gs is g passed through OnePole(0.7f), so howls follow a slowed copy of the gust rather
        // than each peak.
        OnePole slow = new OnePole(0.7f);
        for (int i = 0; i < b.Length; i++)
        {
            float g = gusts[i];
            float gs = slow.Process(g);
            if ((i & 31) == 0)
            {
                roarA.SetLowPass(220f + 700f * g, 0.7f);
                roarB.SetLowPass(300f + 900f * g, 0.6f);
                body.SetBandPass(450f + 1800f * g, 0.7f);
                for (int k = 0; k < 3; k++)
                {
                    // Howl pitch follows gs, from 0.75 times in calm to 1.25 times at full gust,
                    // plus 5 percent drift.
                    float hz = howlHz[k] * (0.75f + 0.5f * gs + 0.05f * pitchDrift[k].Next());
                    howlA[k].SetBandPass(hz, howlQ[k]);
                    howlB[k].SetBandPass(hz, howlQ[k]);
                    // Each howl fades in as gs passes from its onset to onset + 0.2, so the 0.62
                    // howl needs a stronger gust than the 0.45 one. gateDrift through Smooth(−0.4,
                    // 0.3) switches howls in and out.
                    howlGain[k] = Dsp.Smooth(howlOnset[k], howlOnset[k] + 0.2f, gs) * (0.5f + 0.5f * levelDrift[k].Next()) * Dsp.Smooth(-0.4f, 0.3f, gateDrift[k].Next());
                }
            }
            // Two low-passes in series on brown noise form the roar: 0.15 in calm plus 0.6 g².
            float s = roarB.Process(roarA.Process(brown.Next(r))) * (0.15f + 0.6f * g * g);
            s += body.Process(pink.Next(r)) * 0.7f * g * g;
            s += hiss.Process(r.White()) * 0.12f * g * g * g;
            float howl = howlSource.Next(r);
            for (int k = 0; k < 3; k++)
            {
                // Each howl runs its band-pass twice in series and is multiplied by its gain and
                // 10.
                s += howlB[k].Process(howlA[k].Process(howl)) * howlGain[k] * 10f;
            }
            // Buffeting repeats about 7 times per second, moved up to ±3 by drift; the phase wraps
            // at 1.
            buffetPhase += (7f + 3f * buffetRate.Next()) / 44100f;
            if (buffetPhase >= 1f)
            {
                buffetPhase--;
            }
            // The sixth power of the raised cosine leaves one short pulse per cycle.
            float pulse = MathF.Pow(0.5f + 0.5f * MathF.Cos(Dsp.Tau * buffetPhase), 6f);
            // Buffet only sounds once g passes about 0.68 and reaches full level near 0.9.
            s += buffet.Process(r.White()) * pulse * Dsp.Smooth(0.68f, 0.9f, g) * 0.9f;
            b[i] = s;
        }
        return Dsp.FinishLoop(b, 2.5f, -20f);
    }

    /// <summary>Light rain: soft hiss with drops on leaves, canvas and puddles.</summary>
    [Sound(Loop = true)]
    public static float[] RainLight(Rand r, int v)
    {
        float[] b = Dsp.Buf(12f);
        PinkNoise pink = new PinkNoise();
        Biquad hp = Biquad.HighPass(900f, 0.7071f);
        Biquad lp = Biquad.LowPass(7000f, 0.7071f);
        Drift drift = new Drift(r, 0.15f);
        for (int i = 0; i < b.Length; i++)
        {
            // The hiss bed is pink noise between 900 and 7000 Hz, varying ±15 percent with drift.
            b[i] = lp.Process(hp.Process(pink.Next(r))) * 0.05f * (0.85f + 0.15f * drift.Next());
        }
        for (float t = 0f; t < 12f; t += r.Poisson(75f))
        {
            int at = Dsp.N(t);
            // The fourth power makes most drops quiet: r.Next() of 0.5 gives 0.018, and the
            // largest drop is 0.168.
            float amp = 0.008f + 0.16f * MathF.Pow(r.Next(), 4f);
            // kind picks 55 percent leaf ticks, 25 percent low thumps, 16 percent bubbles and 4
            // percent large drops.
            float kind = r.Next();
            if (kind < 0.55f)
            {
                NatureKit.Tick(b, at, r.Range(2500f, 7500f), r.Range(0.7f, 1.5f), r.Range(0.0006f, 0.0025f), amp, r);
            }
            else if (kind < 0.8f)
            {
                // A low-thump drop is a 500–1100 Hz tick at 1.3 times amp with a faint 4500 Hz
                // click.
                NatureKit.Tick(b, at, r.Range(500f, 1100f), 1.5f, r.Range(0.003f, 0.006f), amp * 1.3f, r);
                NatureKit.Tick(b, at, 4500f, 1f, 0.0004f, amp * 0.4f, r);
            }
            else if (kind < 0.96f)
            {
                NatureKit.Bubble(b, at, r.Range(0.7f, 2.5f), amp * 0.35f, r.Range(0.1f, 0.3f));
                NatureKit.Tick(b, at, 5000f, 1f, 0.0003f, amp * 0.3f, r);
            }
            else
            {
                // Large drops use fixed levels, independent of amp.
                NatureKit.Tick(b, at, r.Range(1200f, 2200f), 1.2f, 0.004f, 0.09f, r);
                NatureKit.Bubble(b, at + Dsp.N(0.002f), r.Range(2f, 3.5f), 0.045f, 0.3f);
            }
        }
        return Dsp.FinishLoop(b, 2f, -20f);
    }

    /// <summary>Heavy rain with dense drops, puddle bubbles and gutter runs.</summary>
    [Sound(Loop = true)]
    public static float[] RainHeavy(Rand r, int v)
    {
        float[] b = Dsp.Buf(12f);
        PinkNoise pink = new PinkNoise();
        BrownNoise brown = new BrownNoise();
        Biquad hp = Biquad.HighPass(450f, 0.7071f);
        Biquad peak = Biquad.Peak(3500f, 0.7f, 4f);
        Biquad lp = Biquad.LowPass(320f, 0.7071f);
        Drift drift = new Drift(r, 0.2f);
        for (int i = 0; i < b.Length; i++)
        {
            float k = 0.85f + 0.15f * drift.Next();
            // Pink noise above 450 Hz with a 3500 Hz peak, plus low-passed brown noise, forms the
            // bed; both follow the same drift through k.
            b[i] = peak.Process(hp.Process(pink.Next(r))) * 0.3f * k + lp.Process(brown.Next(r)) * 0.15f * k;
        }
        // Dense ticks are spaced by Poisson(900) draws, biased toward quiet by the cubic draw.
        for (float t = 0f; t < 12f; t += r.Poisson(900f))
        {
            NatureKit.Tick(b, Dsp.N(t), r.Range(1500f, 9000f), r.Range(0.6f, 1.2f), r.Range(0.0005f, 0.003f), 0.02f + 0.2f * MathF.Pow(r.Next(), 3f), r);
        }
        for (float t = 0f; t < 12f; t += r.Poisson(250f))
        {
            NatureKit.Bubble(b, Dsp.N(t), r.Range(0.5f, 3f), 0.01f + 0.05f * MathF.Pow(r.Next(), 2f), r.Range(0.1f, 0.4f));
        }
        float[] runs = new float[b.Length];
        // Gutter runs start Poisson(2.5) apart, each 3 to 10 bubbles spaced 0.015–0.045, into the
        // separate runs buffer.
        for (float t = 0f; t < 12f; t += r.Poisson(2.5f))
        {
            int count = 3 + r.Int(8);
            float at = t;
            for (int k = 0; k < count; k++)
            {
                NatureKit.Bubble(runs, Dsp.N(at), r.Range(3f, 9f), r.Range(0.06f, 0.18f), r.Range(0.2f, 0.35f));
                at += r.Range(0.015f, 0.045f);
            }
        }
        for (float t = 0f; t < 12f; t += r.Poisson(40f))
        {
            NatureKit.Bubble(runs, Dsp.N(t), r.Range(1.5f, 4f), r.Range(0.02f, 0.05f), r.Range(0.2f, 0.4f));
        }
        // Runs are low-passed at 2500 Hz before being added at 0.8; the whole bed is then
        // low-passed at 12000 Hz.
        NatureKit.LowPass(runs, 2500f, 0.7071f);
        Dsp.Add(b, runs, 0, 0.8f);
        NatureKit.LowPass(b, 12000f, 0.7071f);
        return Dsp.FinishLoop(b, 2f, -20f);
    }

    /// <summary>Nearby thunder: crack, long rumble and echo.</summary>
    [Sound(Variants = 3)]
    public static float[] ThunderNear(Rand r, int v)
    {
        // Duration grows with the variant: 6.4–6.8, 7.1–7.5 and 7.8–8.2.
        float dur = 6.4f + 0.7f * v + r.Range(0f, 0.4f);
        float[] b = Dsp.Buf(dur);
        float at = 0.03f + r.Range(0f, 0.03f);
        // The crack is built in its own buffer so its 6500 Hz low-pass does not touch the rumble
        // added later.
        float[] crack = new float[b.Length];
        // Later variants get longer cracks, 0.08 more each, and the integer argument rises 180,
        // 240, 300.
        NatureKit.Crack(crack, at, r.Range(0.22f, 0.4f) + 0.08f * v, 180 + 60 * v, r);
        NatureKit.LowPass(crack, 6500f, 0.7071f);
        Dsp.Add(b, crack, 0, 1f);
        // The rumble starts 0.02 after the crack and runs to 0.02 before the buffer ends.
        NatureKit.Rumble(b, at + 0.02f, dur - at - 0.05f, r.Range(1100f, 1500f), r.Range(90f, 130f), 5 + r.Int(3), 0.08f, r, 0.9f);
        NatureKit.Noise(b, at, 0.8f, t => Dsp.AD(t, 0.01f, 0.5f), 25f, 140f, 0.9f, r, 0f, 30f, false);
        NatureKit.Echo(b, r.Range(0.35f, 0.7f), 0.3f, 700f);
        Dsp.Space(b, 0.25f, 0.85f, 0.55f);
        // Normalize and SoftLimit with −8 come after the echo and Dsp.Space and before Finish.
        Dsp.Normalize(b, 0f);
        Dsp.SoftLimit(b, -8f);
        return Dsp.Finish(b, -1f, 0.4f);
    }

    /// <summary>Distant thunder: a muffled rumble.</summary>
    [Sound(Variants = 3)]
    public static float[] ThunderFar(Rand r, int v)
    {
        // Duration is 6 + 1.1v plus up to 0.8.
        float dur = 6f + 1.1f * v + r.Range(0f, 0.8f);
        float[] b = Dsp.Buf(dur);
        NatureKit.Rumble(b, 0.05f, dur - 0.1f, r.Range(550f, 750f), r.Range(110f, 150f), 4 + r.Int(3), r.Range(0.5f, 1f), r, 1f);
        // The 1200 Hz low-pass muffles the whole rumble.
        NatureKit.LowPass(b, 1200f, 0.7071f);
        Dsp.Space(b, 0.35f, 0.9f, 0.6f);
        return Dsp.Finish(b, -1f, 0.5f);
    }

    // ---------------- water ----------------

    /// <summary>Sea waves breaking on a beach.</summary>
    [Sound(Loop = true)]
    public static float[] Waves(Rand r, int v)
    {
        // bed reaches Dsp.N(3f) past n, matching the 3f passed to LoopMix. The wave buffer reaches
        // Dsp.N(13f) past n because the third wave can start near 15.
        int n = Dsp.N(20f);
        float[] bed = new float[n + Dsp.N(3f)];
        BrownNoise brown = new BrownNoise();
        PinkNoise pink = new PinkNoise();
        Biquad lp = Biquad.LowPass(350f, 0.6f);
        Biquad bp = Biquad.BandPass(1400f, 0.7f);
        Drift drift = new Drift(r, 0.2f);
        for (int i = 0; i < bed.Length; i++)
        {
            bed[i] = lp.Process(brown.Next(r)) * 0.1f * (0.8f + 0.2f * drift.Next()) + bp.Process(pink.Next(r)) * 0.025f;
        }
        float[] waves = new float[n + Dsp.N(13f)];
        float at = r.Range(0f, 0.8f);
        for (int i = 0; i < 3; i++)
        {
            // The middle wave plays at full level and the others at 0.65–0.9.
            NatureKit.Wave(waves, at, i == 1 ? 1f : r.Range(0.65f, 0.9f), r);
            // Waves start 6.1–7.1 apart.
            at += r.Range(6.1f, 7.1f);
        }
        return NatureKit.LoopMix(bed, 3f, waves, n, -20f);
    }

    /// <summary>Lake water lapping at a shore.</summary>
    [Sound(Loop = true)]
    public static float[] LakeLapping(Rand r, int v)
    {
        int n = Dsp.N(10f);
        float[] bed = new float[n + Dsp.N(2f)];
        PinkNoise pink = new PinkNoise();
        Biquad bp = Biquad.BandPass(650f, 0.8f);
        Drift drift = new Drift(r, 0.6f);
        for (int i = 0; i < bed.Length; i++)
        {
            bed[i] = bp.Process(pink.Next(r)) * 0.03f * (0.6f + 0.4f * drift.Next());
        }
        // Bubbles run to 12, covering the 10 plus 2 passed to LoopMix.
        for (float t = 0f; t < 12f; t += r.Poisson(5f))
        {
            NatureKit.Bubble(bed, Dsp.N(t), r.Range(1.2f, 3.5f), r.Range(0.004f, 0.015f), r.Range(0.1f, 0.4f));
        }
        float[] laps = new float[n + Dsp.N(1.5f)];
        int count = 7 + r.Int(3);
        // 7 to 9 laps each get an equal slot of 10 / count and start within the first 60 percent
        // of it. With 8 laps, slot 3 starts between 3.75 and 4.5.
        float period = 10f / count;
        for (int i = 0; i < count; i++)
        {
            // A 45 percent chance sets the boolean passed to Lap.
            NatureKit.Lap(laps, i * period + r.Range(0f, period * 0.6f), r.Range(0.4f, 1f), r.Chance(0.45f), r);
        }
        return NatureKit.LoopMix(bed, 2f, laps, n, -20f);
    }

    /// <summary>Fountain splashing into its basin.</summary>
    [Sound(Loop = true)]
    public static float[] Fountain(Rand r, int v)
    {
        float[] b = Dsp.Buf(10f);
        Biquad bp = Biquad.BandPass(2200f, 0.6f);
        Biquad lp = Biquad.LowPass(600f, 0.7f);
        OnePole flutter = new OnePole(40f);
        float flutterScale = NatureKit.ScaleFor(40f);
        Drift drift = new Drift(r, 0.5f);
        for (int i = 0; i < b.Length; i++)
        {
            float amp = MathF.Max(0f, 0.7f + 0.3f * flutter.Process(r.White()) * flutterScale);
            float nz = r.White();
            // One white noise sample feeds both the fluttering 2200 Hz band and the slowly
            // drifting 600 Hz low-pass.
            b[i] = bp.Process(nz) * 0.1f * amp + lp.Process(nz) * 0.06f * (0.8f + 0.2f * drift.Next());
        }
        for (float t = 0f; t < 10f; t += r.Poisson(500f))
        {
            // Bubble sizes are log-uniform from 0.6 to 4, and amplitude grows with √size, so a
            // size-4 bubble is twice as loud as a size-1 bubble at the same draw.
            float size = MathF.Exp(r.Range(MathF.Log(0.6f), MathF.Log(4f)));
            NatureKit.Bubble(b, Dsp.N(t), size, r.Range(0.01f, 0.05f) * MathF.Sqrt(size), r.Range(0.1f, 0.4f));
        }
        for (float t = 0f; t < 10f; t += r.Poisson(18f))
        {
            // Larger splash bubbles of size 4–8 are spaced by Poisson(18) draws.
            NatureKit.Bubble(b, Dsp.N(t), r.Range(4f, 8f), r.Range(0.04f, 0.1f), r.Range(0.2f, 0.5f));
        }
        Dsp.Space(b, 0.08f, 0.3f, 0.5f);
        return Dsp.FinishLoop(b, 2f, -20f);
    }

    /// <summary>Splash pad with jets switching on and off.</summary>
    [Sound(Loop = true)]
    public static float[] SplashPad(Rand r, int v)
    {
        float[] b = Dsp.Buf(7.5f);
        Biquad spray = Biquad.BandPass(4800f, 0.7f);
        Biquad jetA = Biquad.BandPass(3300f, 0.8f);
        Biquad jetB = Biquad.BandPass(6000f, 0.6f);
        Biquad splash = Biquad.LowPass(900f, 0.7f);
        OnePole flutterA = new OnePole(80f);
        OnePole flutterB = new OnePole(50f);
        float scaleA = NatureKit.ScaleFor(80f);
        float scaleB = NatureKit.ScaleFor(50f);
        // Two independent on/off schedules over 7.5 drive jets A and B.
        float[] switchesA = NatureKit.Switches(r, 7.5f, 0.8f, 2.2f);
        float[] switchesB = NatureKit.Switches(r, 7.5f, 0.4f, 3f);
        float[] activity = new float[b.Length];
        for (int i = 0; i < b.Length; i++)
        {
            float t = i / 44100f;
            // Gated turns each schedule into a level, a and c, with 0.15 and 0.1 as their last
            // argument.
            float a = NatureKit.Gated(switchesA, t, 0.15f);
            float c = NatureKit.Gated(switchesB, t, 0.1f);
            float nz = r.White();
            float fa = MathF.Max(0f, 0.75f + 0.25f * flutterA.Process(r.White()) * scaleA);
            float fb = MathF.Max(0f, 0.7f + 0.3f * flutterB.Process(r.White()) * scaleB);
            // level runs from 0.5 with both jets off to 1.15 with both on; it is stored per sample
            // for the tick pass below.
            float level = 0.5f + 0.35f * a + 0.3f * c;
            activity[i] = level;
            b[i] = spray.Process(nz) * 0.1f * fa + jetA.Process(nz) * 0.12f * a * fb + jetB.Process(nz) * 0.1f * c * fa + splash.Process(nz) * 0.05f * level * fb;
        }
        for (float t = 0f; t < 7.5f; t += r.Poisson(900f))
        {
            // Tick loudness follows the recorded activity at the tick's time, with the index kept
            // at or below the last entry.
            float level = activity[Math.Min(activity.Length - 1, Dsp.N(t))];
            NatureKit.Tick(b, Dsp.N(t), r.Range(1200f, 7000f), r.Range(0.6f, 1.4f), r.Range(0.0004f, 0.002f), (0.01f + 0.08f * MathF.Pow(r.Next(), 3f)) * level, r);
        }
        for (float t = 0f; t < 7.5f; t += r.Poisson(100f))
        {
            NatureKit.Bubble(b, Dsp.N(t), r.Range(0.7f, 3f), r.Range(0.01f, 0.04f), r.Range(0.1f, 0.4f));
        }
        Dsp.Space(b, 0.06f, 0.3f, 0.5f);
        return Dsp.FinishLoop(b, 1.5f, -20f);
    }

    /// <summary>Shower running in a cubicle.</summary>
    [Sound(Loop = true)]
    public static float[] ShowerRunning(Rand r, int v)
    {
        float[] b = Dsp.Buf(7.5f);
        PinkNoise pink = new PinkNoise();
        Biquad hp = Biquad.HighPass(600f, 0.7071f);
        Biquad peak = Biquad.Peak(2800f, 0.8f, 5f);
        Drift drift = new Drift(r, 0.4f);
        OnePole flutter = new OnePole(60f);
        float flutterScale = NatureKit.ScaleFor(60f);
        for (int i = 0; i < b.Length; i++)
        {
            float amp = MathF.Max(0f, 0.85f + 0.15f * flutter.Process(r.White()) * flutterScale);
            b[i] = peak.Process(hp.Process(pink.Next(r))) * 0.1f * (0.9f + 0.1f * drift.Next()) * amp;
        }
        for (float t = 0f; t < 7.5f; t += r.Poisson(1400f))
        {
            NatureKit.Tick(b, Dsp.N(t), r.Range(1500f, 7000f), r.Range(0.6f, 1.4f), r.Range(0.0004f, 0.0015f), 0.02f + 0.1f * MathF.Pow(r.Next(), 3f), r);
        }
        // Drain gurgles come every 0.8–2 as 2–4 bubbles spaced 0.02–0.06.
        for (float t = r.Range(0.2f, 1f); t < 7.5f; t += r.Range(0.8f, 2f))
        {
            int count = 2 + r.Int(3);
            float at = t;
            for (int k = 0; k < count; k++)
            {
                NatureKit.Bubble(b, Dsp.N(at), r.Range(3f, 6f), r.Range(0.02f, 0.05f), r.Range(0.3f, 0.6f));
                at += r.Range(0.02f, 0.06f);
            }
        }
        // The output of Dsp.Space then goes through the 5500 Hz low-pass and the 350 Hz peak.
        Dsp.Space(b, 0.35f, 0.7f, 0.25f);
        NatureKit.LowPass(b, 5500f, 0.7071f);
        NatureKit.PeakEq(b, 350f, 1f, 3f);
        return Dsp.FinishLoop(b, 1.5f, -20f);
    }

    /// <summary>Hot tub: bubbling jets and pump hum.</summary>
    [Sound(Loop = true)]
    public static float[] HotTub(Rand r, int v)
    {
        int n = Dsp.N(8f);
        float[] bed = new float[n + Dsp.N(2f)];
        BrownNoise brown = new BrownNoise();
        PinkNoise pink = new PinkNoise();
        Biquad lp = Biquad.LowPass(1200f, 0.7f);
        Biquad bp = Biquad.BandPass(2500f, 0.7f);
        OnePole flutter = new OnePole(25f);
        float flutterScale = NatureKit.ScaleFor(25f);
        for (int i = 0; i < bed.Length; i++)
        {
            // One flutter value scales both the brown low band and the pink 2500 Hz band.
            float amp = MathF.Max(0f, 0.7f + 0.3f * flutter.Process(r.White()) * flutterScale);
            bed[i] = lp.Process(brown.Next(r)) * 0.2f * amp + bp.Process(pink.Next(r)) * 0.05f * amp;
        }
        // Jet bursts are spaced by Poisson(9) draws, each 4 to 15 bubbles spaced 0.005–0.02.
        for (float t = 0f; t < 10f; t += r.Poisson(9f))
        {
            int count = 4 + r.Int(12);
            float at = t;
            for (int k = 0; k < count; k++)
            {
                NatureKit.Bubble(bed, Dsp.N(at), r.Range(1.5f, 5f), r.Range(0.03f, 0.12f), r.Range(0.2f, 0.5f));
                at += r.Range(0.005f, 0.02f);
            }
        }
        for (float t = 0f; t < 10f; t += r.Poisson(150f))
        {
            NatureKit.Bubble(bed, Dsp.N(t), r.Range(1f, 4f), r.Range(0.01f, 0.05f), r.Range(0.1f, 0.4f));
        }
        // Surface pops pair a tick and a small bubble that share amp.
        for (float t = 0f; t < 10f; t += r.Poisson(40f))
        {
            int at = Dsp.N(t);
            float amp = r.Range(0.03f, 0.12f);
            NatureKit.Tick(bed, at, r.Range(3000f, 7000f), 1f, 0.0005f, amp, r);
            NatureKit.Bubble(bed, at, r.Range(0.7f, 1.3f), amp * 0.4f, 0.6f);
        }
        float[] pump = new float[n];
        // Pump partials at 48, 96 and 144 and at 100, 200 and 300 all complete whole cycles in 8,
        // and each gets a random phase.
        float[] freqs = new float[] { 48f, 96f, 100f, 144f, 200f, 300f };
        float[] amps = new float[] { 0.05f, 0.03f, 0.035f, 0.012f, 0.012f, 0.006f };
        float[] phases = new float[freqs.Length];
        for (int k = 0; k < freqs.Length; k++)
        {
            phases[k] = r.Range(0f, Dsp.Tau);
        }
        for (int i = 0; i < n; i++)
        {
            float t = i / 44100f;
            float s = 0f;
            for (int k = 0; k < freqs.Length; k++)
            {
                s += amps[k] * MathF.Sin(Dsp.Tau * freqs[k] * t + phases[k]);
            }
            // 2.3561945 is 3π/4, so the 8 percent swell completes 3 cycles in 8 and meets itself
            // there.
            pump[i] = s * (1f + 0.08f * MathF.Sin(2.3561945f * t));
        }
        // The pump is the n-length layer; the bed reaches Dsp.N(2f) past n to match the 2f
        // argument.
        return NatureKit.LoopMix(bed, 2f, pump, n, -20f);
    }

    // ---------------- fire and cooking ----------------

    /// <summary>Campfire: low roar, crackle bursts, pops and the odd hiss.</summary>
    [Sound(Loop = true)]
    public static float[] Campfire(Rand r, int v)
    {
        float[] b = Dsp.Buf(12f);
        BrownNoise brown = new BrownNoise();
        PinkNoise pink = new PinkNoise();
        Biquad lp = Biquad.LowPass(420f, 0.6f);
        Biquad bp = Biquad.BandPass(1800f, 0.7f);
        Drift flicker = new Drift(r, 1.6f);
        Drift swell = new Drift(r, 0.35f);
        Drift flutter = new Drift(r, 6f);
        for (int i = 0; i < b.Length; i++)
        {
            // k combines flicker and swell around 0.55 and scales the roar and the pink band
            // together.
            float k = 0.55f + 0.25f * flicker.Next() + 0.2f * swell.Next();
            float f = 0.8f + 0.2f * flutter.Next();
            b[i] = lp.Process(brown.Next(r)) * 0.22f * k * f + bp.Process(pink.Next(r)) * 0.02f * k;
        }
        float[] crackle = new float[b.Length];
        for (float t = 0f; t < 12f; t += r.Poisson(2.5f))
        {
            // Burst size 1 + Next² × 22 favours short bursts: Next 0.5 gives 6 crackles, and the
            // most is 22.
            int count = 1 + (int)(MathF.Pow(r.Next(), 2f) * 22f);
            float amp = 0.1f + 0.9f * MathF.Pow(r.Next(), 2.5f);
            float at = t;
            // Each burst gets its own crackle rate for its Poisson spacing.
            float rate = r.Range(30f, 250f);
            for (int k = 0; k < count; k++)
            {
                NatureKit.Impulse(crackle, Dsp.N(at), amp * r.Range(0.15f, 1f), 1 + r.Int(4), r);
                at += r.Poisson(rate);
            }
        }
        for (float t = 0f; t < 12f; t += r.Poisson(12f))
        {
            NatureKit.Impulse(crackle, Dsp.N(t), 0.03f + 0.25f * MathF.Pow(r.Next(), 3f), 1 + r.Int(3), r);
        }
        // Two identical high-passes in series steepen the cut below 1200 Hz.
        NatureKit.HighPass(crackle, 1200f, 0.7071f);
        NatureKit.HighPass(crackle, 1200f, 0.7071f);
        NatureKit.LowPass(crackle, 10000f, 0.7071f);
        // Crackle is added at twice its level.
        Dsp.Add(b, crackle, 0, 2f);
        for (float t = 0f; t < 12f; t += r.Poisson(1.5f))
        {
            NatureKit.Tick(b, Dsp.N(t), r.Range(1500f, 4000f), r.Range(2f, 5f), r.Range(0.001f, 0.003f), r.Range(0.1f, 0.35f), r);
        }
        // Big pops come every 1.5–4 as an impulse, a mode and a tick. Forty percent of them are
        // followed 0.02 later by a 4500 Hz hiss lasting 0.3–0.9.
        for (float t = r.Range(0.5f, 2f); t < 12f; t += r.Range(1.5f, 4f))
        {
            int at = Dsp.N(t);
            NatureKit.Impulse(b, at, 0.7f, 2, r);
            Dsp.Mode(b, at, r.Range(700f, 1600f), r.Range(0.015f, 0.04f), r.Range(0.25f, 0.5f), 0f);
            NatureKit.Tick(b, at, r.Range(2000f, 4000f), 0.8f, 0.004f, 0.45f, r);
            if (r.Chance(0.4f))
            {
                float dur = r.Range(0.3f, 0.9f);
                NatureKit.NoiseBand(b, t + 0.02f, dur, tt => NatureKit.Bell(tt / dur, 0.1f, 0.6f), tt => 4500f, 2f, 0.05f, r, 0.6f, 30f, false);
            }
        }
        return Dsp.FinishLoop(b, 2f, -20f);
    }

    /// <summary>Food sizzling on a grill.</summary>
    [Sound(Loop = true)]
    public static float[] GrillSizzle(Rand r, int v)
    {
        float[] b = Dsp.Buf(9.5f);
        Biquad hp = Biquad.HighPass(2500f, 0.7071f);
        Biquad peak = Biquad.Peak(6000f, 0.8f, 4f);
        OnePole flutter = new OnePole(250f);
        float flutterScale = NatureKit.ScaleFor(250f);
        Drift slow = new Drift(r, 0.25f);
        Drift fast = new Drift(r, 2f);
        Biquad lp = Biquad.LowPass(300f, 0.7071f);
        BrownNoise brown = new BrownNoise();
        for (int i = 0; i < b.Length; i++)
        {
            float t = flutter.Process(r.White()) * flutterScale;
            // Squaring the flutter makes fizz non-negative and peaky, so the sizzle pulses rather
            // than wobbles.
            float fizz = t * t * 0.5f;
            float level = 0.75f + 0.15f * slow.Next() + 0.1f * fast.Next();
            b[i] = peak.Process(hp.Process(r.White())) * 0.08f * fizz * level + lp.Process(brown.Next(r)) * 0.03f;
        }
        float[] spits = new float[b.Length];
        for (float t = 0f; t < 9.5f; t += r.Poisson(2500f))
        {
            // Spits are spaced by Poisson(2500) draws, with a fourth-power bias toward quiet.
            NatureKit.Impulse(spits, Dsp.N(t), 0.02f + 0.3f * MathF.Pow(r.Next(), 4f), 1 + r.Int(2), r);
        }
        NatureKit.HighPass(spits, 2000f, 0.7071f);
        Dsp.Add(b, spits, 0, 0.5f);
        for (float t = 0f; t < 9.5f; t += r.Poisson(4f))
        {
            int at = Dsp.N(t);
            NatureKit.Impulse(b, at, r.Range(0.2f, 0.6f), 2, r);
            NatureKit.Tick(b, at, r.Range(3000f, 7000f), 1f, r.Range(0.001f, 0.004f), r.Range(0.1f, 0.3f), r);
        }
        // Every 2.5–5 a 0.5–1.2 hiss swells while its band rises from 3500 to 5000 Hz.
        for (float t = r.Range(0.5f, 3f); t < 9.5f; t += r.Range(2.5f, 5f))
        {
            float dur = r.Range(0.5f, 1.2f);
            NatureKit.NoiseBand(b, t, dur, tt => NatureKit.Bell(tt / dur, 0.15f, 0.6f), tt => 3500f + 1500f * tt / dur, 0.9f, 0.12f, r, 1.2f, 120f, false);
        }
        return Dsp.FinishLoop(b, 1.5f, -20f);
    }

    // ---------------- swimming ----------------

    /// <summary>Swimming splashes: strokes, kicks, a dive and bubbles.</summary>
    [Sound(Variants = 6)]
    public static float[] SwimSplash(Rand r, int v)
    {
        // Variants 2 and 5 hold more than one splash and get a 0.95 buffer.
        float[] b = Dsp.Buf(v == 2 || v == 5 ? 0.95f : 0.75f);
        switch (v)
        {
            case 0:
                NatureKit.Splash(b, 0.01f, 0.35f, 0.3f, 1f, 0.5f, 0.6f, r);
                break;
            case 1:
                NatureKit.Splash(b, 0.01f, 0.3f, 1f, 0.4f, 0.8f, 0.8f, r);
                break;
            case 2:
                {
                    float at = 0.01f;
                    // Three strokes 0.1–0.14 apart.
                    for (int i = 0; i < 3; i++)
                    {
                        NatureKit.Splash(b, at, r.Range(0.15f, 0.25f), 0.7f, 0.5f, 0.9f, 0.5f, r);
                        at += r.Range(0.1f, 0.14f);
                    }
                    break;
                }
            case 3:
                NatureKit.Splash(b, 0.01f, 0.25f, 0.5f, 0.6f, 1f, 1f, r);
                for (int i = 0; i < 5; i++)
                {
                    NatureKit.Bubble(b, Dsp.N(r.Range(0.25f, 0.6f)), r.Range(1f, 2.5f), r.Range(0.03f, 0.08f), r.Range(0.2f, 0.5f));
                }
                break;
            case 4:
                // Variant 4 is a noise sweep from 500 to 710 Hz over 0.35 (500 + 600t at t = 0.35)
                // with a splash at 0.2.
                NatureKit.NoiseBand(b, 0.01f, 0.35f, t => NatureKit.Bell(t / 0.35f, 0.4f, 0.4f), t => 500f + 600f * t, 0.9f, 0.25f, r, 0.8f, 30f, false);
                NatureKit.Splash(b, 0.2f, 0.2f, 0.4f, 0.8f, 0.5f, 0.6f, r);
                break;
            default:
                NatureKit.Splash(b, 0.01f, 0.28f, 0.6f, 0.8f, 0.7f, 0.6f, r);
                // The second kick lands 0.34–0.42 in.
                NatureKit.Splash(b, r.Range(0.34f, 0.42f), 0.25f, 0.5f, 0.8f, 0.7f, 0.6f, r);
                break;
        }
        Dsp.Space(b, 0.06f, 0.25f, 0.5f);
        return Dsp.Finish(b, -1f, 0.05f);
    }

    /// <summary>Something big hitting the water; variant 2 is smaller and duller.</summary>
    [Sound(Variants = 3)]
    public static float[] BigSplash(Rand r, int v)
    {
        float[] b = Dsp.Buf(v == 2 ? 1.4f : 2.1f);
        // size is 1 for variant 0, 1.3 for variant 1 and 0.6 for variant 2; Splash receives at
        // most 1.
        float size = v switch { 0 => 1f, 1 => 1.3f, _ => 0.6f };
        float at = 0.02f;
        NatureKit.Noise(b, at, 0.5f, t => Dsp.AD(t, 0.004f, 0.25f), 30f, 180f, 0.7f * size, r, 0f, 30f, false);
        NatureKit.Splash(b, at, MathF.Min(1f, size), v == 2 ? 0.7f : 1f, 1f, v == 2 ? 0.4f : 1f, v == 2 ? 0.4f : 1f, r);
        // The cavity bubbles follow 0.12–0.22 after impact, scaled by size.
        float cavity = at + r.Range(0.12f, 0.22f) * size;
        // The bound 2 + r.Int(2) is redrawn at every check, so the loop stops at the first i that
        // reaches its fresh bound. If r.Int(2) gives 0 or 1, i = 0 and 1 always pass and a third
        // pass needs the check at i = 2 to draw 3.
        for (int i = 0; i < 2 + r.Int(2); i++)
        {
            // The large bubbles also scale their size argument by size.
            NatureKit.Bubble(b, Dsp.N(cavity + r.Range(0f, 0.05f)), r.Range(12f, 22f) * size, r.Range(0.3f, 0.5f), r.Range(0.2f, 0.35f));
        }
        for (int i = 0; i < 6; i++)
        {
            NatureKit.Bubble(b, Dsp.N(cavity + r.Range(-0.03f, 0.12f)), r.Range(4f, 10f), r.Range(0.08f, 0.2f), r.Range(0.15f, 0.4f));
        }
        if (v != 2)
        {
            NatureKit.NoiseBand(b, at + 0.05f, 1.2f, t => Dsp.AD(t, 0.15f, 0.9f), t => 3000f, 0.5f, 0.12f * size, r, 1f, 150f, false);
            // Droplet spacing uses a rate that falls from 410 toward 10 as Decay with 1.1 runs
            // down, so the droplets thin out.
            for (float t = 0.15f; t < 1.4f; t += r.Poisson(400f * Dsp.Decay(t - 0.15f, 1.1f) + 10f))
            {
                float fade = Dsp.Decay(t - 0.15f, 1.3f);
                // Half the droplets are bubbles and half ticks, both faded by Decay with 1.3.
                if (r.Chance(0.5f))
                {
                    NatureKit.Bubble(b, Dsp.N(at + t), r.Range(0.7f, 3f), r.Range(0.02f, 0.08f) * fade, r.Range(0.1f, 0.5f));
                }
                else
                {
                    NatureKit.Tick(b, Dsp.N(at + t), r.Range(1500f, 6000f), 1f, r.Range(0.0005f, 0.002f), r.Range(0.03f, 0.12f) * fade, r);
                }
            }
            // A low 450 Hz wash from 0.75 closes variants 0 and 1.
            NatureKit.NoiseBand(b, 0.75f, 0.9f, t => NatureKit.Bell(t / 0.9f, 0.3f, 0.6f), t => 450f, 1f, 0.25f, r, 0.8f, 20f, false);
        }
        else
        {
            for (int i = 0; i < 6; i++)
            {
                NatureKit.Bubble(b, Dsp.N(r.Range(0.3f, 0.9f)), r.Range(1f, 3f), r.Range(0.03f, 0.08f), r.Range(0.2f, 0.5f));
            }
            // Variant 2 gets six late bubbles and a 7000 Hz low-pass instead of the spray and
            // droplets.
            NatureKit.LowPass(b, 7000f, 0.7071f);
        }
        Dsp.Space(b, v == 2 ? 0.1f : 0.14f, 0.4f, 0.5f);
        return Dsp.Finish(b, -1f, 0.1f);
    }

    /// <summary>A small object plopping into water.</summary>
    [Sound(Variants = 4)]
    public static float[] Plop(Rand r, int v)
    {
        float[] b = Dsp.Buf(0.45f);
        // All four plops place a tick or noise and a main bubble at at, then smaller bubbles after
        // it.
        int at = Dsp.N(0.008f);
        switch (v)
        {
            case 0:
                NatureKit.Tick(b, at, 3000f, 1f, 0.001f, 0.1f, r);
                NatureKit.Bubble(b, at + Dsp.N(0.002f), r.Range(2.2f, 3f), 0.6f, r.Range(0.3f, 0.4f));
                NatureKit.Bubble(b, at + Dsp.N(r.Range(0.03f, 0.05f)), r.Range(1f, 1.5f), 0.12f, 0.2f);
                break;
            case 1:
                NatureKit.Tick(b, at, 2500f, 1f, 0.0015f, 0.15f, r);
                NatureKit.Bubble(b, at + Dsp.N(0.003f), r.Range(3.5f, 4.5f), 0.8f, r.Range(0.4f, 0.55f));
                for (int i = 0; i < 2; i++)
                {
                    NatureKit.Bubble(b, at + Dsp.N(r.Range(0.08f, 0.16f)), r.Range(1f, 1.8f), 0.1f, 0.2f);
                }
                break;
            case 2:
                // Variant 2 replaces the tick with a short 200–2500 Hz noise and adds three late
                // bubbles.
                NatureKit.Noise(b, 0.008f, 0.1f, t => Dsp.AD(t, 0.002f, 0.05f), 200f, 2500f, 0.25f, r, 0f, 30f, false);
                NatureKit.Bubble(b, at + Dsp.N(0.004f), r.Range(5.5f, 7f), 0.8f, r.Range(0.3f, 0.4f));
                NatureKit.Bubble(b, at + Dsp.N(0.025f), r.Range(2.5f, 3.5f), 0.3f, 0.25f);
                for (int i = 0; i < 3; i++)
                {
                    NatureKit.Bubble(b, at + Dsp.N(r.Range(0.1f, 0.2f)), r.Range(0.8f, 1.8f), 0.08f, 0.2f);
                }
                break;
            default:
                NatureKit.Tick(b, at, 2000f, 1f, 0.001f, 0.12f, r);
                NatureKit.Bubble(b, at + Dsp.N(0.002f), r.Range(4.2f, 5f), 0.7f, r.Range(0.35f, 0.45f));
                NatureKit.Bubble(b, at + Dsp.N(r.Range(0.03f, 0.045f)), r.Range(2.6f, 3.2f), 0.35f, 0.35f);
                NatureKit.Bubble(b, at + Dsp.N(r.Range(0.12f, 0.2f)), r.Range(1.2f, 1.8f), 0.08f, 0.2f);
                break;
        }
        Dsp.Space(b, 0.05f, 0.25f, 0.5f);
        return Dsp.Finish(b, -1f, 0.05f);
    }

    // ---------------- facilities ----------------

    /// <summary>Toilet flush: handle, swirling rush, gurgle and cistern refill.</summary>
    [Sound(Variants = 3)]
    public static float[] ToiletFlush(Rand r, int v)
    {
        // Duration grows by 0.35 per variant from 3.2, and the buffer adds 0.3.
        float dur = 3.2f + 0.35f * v;
        float[] b = Dsp.Buf(dur + 0.3f);
        NatureKit.Tick(b, 0, 3200f, 2f, 0.0015f, 0.4f, r);
        // The handle strike uses partial ratios 1, 2.27, 3.8 and 5.1 on a 420–560 Hz base.
        Dsp.Strike(b, Dsp.N(0.01f), r.Range(420f, 560f), new float[] { 1f, 2.27f, 3.8f, 5.1f }, new float[] { 1f, 0.5f, 0.3f, 0.15f }, 0.07f, 0.3f, r, 0.01f);
        Dsp.Mode(b, Dsp.N(0.09f), r.Range(110f, 140f), 0.08f, 0.35f, 0f);
        NatureKit.Tick(b, Dsp.N(0.09f), 900f, 1f, 0.006f, 0.25f, r);
        // rushEnd is 1.5 + 0.2v, within ±0.1.
        float rushEnd = 1.5f + 0.2f * v + r.Range(-0.1f, 0.1f);
        float swirl = r.Range(2.2f, 3.4f);
        float sp = r.Range(0f, Dsp.Tau);
        float rd = rushEnd + 0.4f;
        // The rush band swirls ±35 percent around 1100 Hz at 2.2–3.4 cycles per second and drops
        // 25 percent over rd. Its level fades to 0.65 and closes out between rushEnd − 0.2 and rd.
        NatureKit.NoiseBand(b, 0.1f, rd,
            t => Dsp.Smooth(0f, 0.18f, t) * (1f - 0.35f * t / rd) * (1f - Dsp.Smooth(rushEnd - 0.2f, rd, t)),
            t => 1100f * (1f + 0.35f * MathF.Sin(Dsp.Tau * swirl * t + sp)) * (1f - 0.25f * t / rd),
            0.5f, 1f, r, 0.6f, 25f, true);
        NatureKit.Noise(b, 0.1f, rd, t => Dsp.Smooth(0f, 0.18f, t) * (1f - Dsp.Smooth(rushEnd - 0.3f, rd, t)), 80f, 500f, 0.5f, r, 0.8f, 8f, false);
        // Rush bubbles run from 0.15 to rushEnd.
        for (float t = 0.15f; t < rushEnd; t += r.Poisson(110f))
        {
            NatureKit.Bubble(b, Dsp.N(t), r.Range(1.5f, 6f), r.Range(0.03f, 0.1f), r.Range(0.1f, 0.3f));
        }
        // The gurgle starts 0.15 before the rush ends, so the two overlap.
        float gurgle = rushEnd - 0.15f;
        int bursts = 6 + r.Int(3);
        for (int i = 0; i < bursts; i++)
        {
            int count = 2 + r.Int(4);
            float at = gurgle + i * r.Range(0.08f, 0.14f);
            for (int k = 0; k < count; k++)
            {
                // Burst i plays at 1 − i/10 of its drawn level: the eighth burst, i = 7, at 0.3.
                NatureKit.Bubble(b, Dsp.N(at), r.Range(7f, 16f), r.Range(0.1f, 0.25f) * (1f - i / 10f), r.Range(0.2f, 0.45f));
                at += r.Range(0.015f, 0.045f);
            }
        }
        // The gurgle band falls from 600 Hz by 200 per unit of t over its 0.8 span.
        NatureKit.NoiseBand(b, gurgle, 0.8f, t => NatureKit.Bell(t / 0.8f, 0.2f, 0.5f), t => 600f - 200f * t, 2.5f, 0.25f, r, 1.2f, 12f, false);
        float refill = rushEnd + 0.2f;
        // refillDur runs to the buffer end, dur + 0.3.
        float refillDur = dur + 0.3f - refill;
        float valve = r.Range(2400f, 3400f);
        NatureKit.NoiseBand(b, refill, refillDur, t => Dsp.Smooth(0f, 0.4f, t), t => valve, 4f, 0.06f, r, 0.3f, 40f, false);
        // The second refill band sits at 0.62 of the valve frequency with a narrow Q of 60.
        NatureKit.NoiseBand(b, refill, refillDur, t => Dsp.Smooth(0.1f, 0.6f, t), t => valve * 0.62f, 60f, 0.08f, r, 0.4f, 8f, false);
        // Refill bubbles stop at dur, 0.3 before the buffer ends.
        for (float t = refill; t < dur; t += r.Poisson(40f))
        {
            NatureKit.Bubble(b, Dsp.N(t), r.Range(1f, 2.5f), r.Range(0.006f, 0.015f), 0.25f);
        }
        Dsp.Space(b, 0.3f, 0.6f, 0.4f);
        return Dsp.Finish(b, -1f, 0.35f);
    }

    /// <summary>Mop and bucket: sloshing, wringing and the handle clacking.</summary>
    [Sound(Variants = 3)]
    public static float[] MopBucket(Rand r, int v)
    {
        float[] b = Dsp.Buf(1.3f);
        // Variant 0 is two sloshes and a wring; variant 1 a slosh, three bubbles, a wring and
        // drips; variant 2 the handle clacking around a wring.
        switch (v)
        {
            case 0:
                NatureKit.Slosh(b, 0.02f, 1f, r);
                NatureKit.Slosh(b, r.Range(0.2f, 0.26f), 0.8f, r);
                NatureKit.Wring(b, 0.52f, 0.55f, r);
                break;
            case 1:
                NatureKit.Slosh(b, 0.02f, 1f, r);
                for (int i = 0; i < 3; i++)
                {
                    NatureKit.Bubble(b, Dsp.N(0.04f + r.Range(0f, 0.06f)), r.Range(8f, 14f), r.Range(0.1f, 0.2f), 0.3f);
                }
                NatureKit.Wring(b, 0.35f, 0.45f, r);
                for (int i = 0; i < 4; i++)
                {
                    // Drips fall from 0.85, spaced by i times 0.07–0.12.
                    NatureKit.Bubble(b, Dsp.N(0.85f + i * r.Range(0.07f, 0.12f)), r.Range(1.5f, 3f), r.Range(0.05f, 0.1f), 0.25f);
                }
                break;
            default:
                NatureKit.Clack(b, 0.05f, 0.8f, r);
                NatureKit.Wring(b, 0.1f, 0.65f, r);
                NatureKit.Clack(b, 0.85f, 0.6f, r);
                break;
        }
        Dsp.Space(b, 0.15f, 0.35f, 0.5f);
        return Dsp.Finish(b, -1f, 0.05f);
    }

    /// <summary>Goat bleats; variant 1 is a kid.</summary>
    [Sound(Variants = 4)]
    public static float[] Goat(Rand r, int v)
    {
        // Variant 1 is a kid: formants raised 20 percent, pitch 520–640 instead of 260–330 and
        // rate 9–11 instead of 6.5–8.5.
        bool kid = v == 1;
        float dur = v switch { 0 => 1.2f, 1 => 0.7f, 2 => 1.4f, _ => 0.95f };
        float[] b = Dsp.Buf(dur + 0.35f);
        var tract = new NatureKit.Tract
        {
            F = new float[] { 700f, 1750f, 2700f, 3700f },
            Bw = new float[] { 130f, 170f, 230f, 320f },
            G = new float[] { 1f, 0.65f, 0.5f, 0.25f },
            Tilt = -5f, Noise = 0.25f, NoiseSharp = 3f, Jitter = 0.02f,
            Shimmer = 0.12f, Sub = v == 2 ? 0.3f : 0.15f, MaxHz = 9000f,
        };
        if (kid)
        {
            for (int i = 0; i < tract.F.Length; i++)
            {
                tract.F[i] *= 1.2f;
            }
        }
        float pitch = kid ? r.Range(520f, 640f) : r.Range(260f, 330f);
        float rate = kid ? r.Range(9f, 11f) : r.Range(6.5f, 8.5f);
        // Variant 2 gets a depth of 0.09 and a Sub of 0.3; the others get 0.06 and 0.15.
        float depth = v == 2 ? 0.09f : 0.06f;
        if (v == 3)
        {
            // Variant 3 bleats twice, the second starting 0.48–0.55 in, 5 percent lower and at
            // 0.85.
            NatureKit.Bleat(b, 0.03f, 0.32f, pitch, rate, depth, tract, r, 1f);
            NatureKit.Bleat(b, r.Range(0.48f, 0.55f), 0.38f, pitch * 0.95f, rate, depth, tract, r, 0.85f);
        }
        else
        {
            // Other variants bleat once for dur − 0.05.
            NatureKit.Bleat(b, 0.03f, dur - 0.05f, pitch, rate, depth, tract, r, 1f);
        }
        Dsp.Space(b, 0.06f, 0.3f, 0.5f);
        return Dsp.Finish(b, -1f, 0.05f);
    }

    /// <summary>Raccoons raiding the bins.</summary>
    [Sound(Variants = 3)]
    public static float[] Raccoons(Rand r, int v)
    {
        float[] b = Dsp.Buf(v == 2 ? 1.9f : 2.5f);
        // Each variant orders rustle, scrabble and lid clatter differently; variant 1 ends with a
        // chitter.
        switch (v)
        {
            case 0:
                NatureKit.Rustle(b, 0.02f, 1.1f, 900f, 0.3f, r);
                NatureKit.Scrabble(b, 0.3f, 0.7f, r);
                NatureKit.LidClatter(b, 1.15f, 1f, r);
                break;
            case 1:
                NatureKit.LidClatter(b, 0.05f, 0.9f, r);
                NatureKit.Scrabble(b, 0.9f, 0.6f, r);
                NatureKit.Rustle(b, 1f, 1.3f, 1100f, 0.35f, r);
                NatureKit.Chitter(b, 1.7f, r);
                break;
            default:
                NatureKit.Rustle(b, 0.02f, 1.6f, 1200f, 0.4f, r);
                NatureKit.Scrabble(b, 0.2f, 0.5f, r);
                for (int i = 0; i < 3; i++)
                {
                    // Variant 2 adds three low 180–260 Hz thumps at random points between 0.3 and
                    // 1.3.
                    Dsp.Mode(b, Dsp.N(r.Range(0.3f, 1.3f)), r.Range(180f, 260f), 0.08f, r.Range(0.15f, 0.3f), 0f);
                }
                NatureKit.LidClatter(b, 1.35f, 0.4f, r);
                break;
        }
        Dsp.Space(b, 0.15f, 0.5f, 0.5f);
        return Dsp.Finish(b, -1f, 0.1f);
    }

    /// <summary>A swarm of wasps around a nest.</summary>
    [Sound(Loop = true)]
    public static float[] WaspSwarm(Rand r, int v)
    {
        int n = Dsp.N(6f);
        // b reaches Dsp.N(6f) past n because wasps starting near the end can last up to 5.
        float[] b = new float[n + Dsp.N(6f)];
        for (int i = 0; i < 8; i++)
        {
            float dur = r.Range(3f, 5f);
            // Eight wasps start about 0.75 apart plus up to 0.5, each lasting 3–5.
            NatureKit.Wasp(b, i * 6f / 8f + r.Range(0f, 0.5f), dur, r.Range(150f, 215f), r.Range(1.2f, 3.5f), r.Range(0.3f, 0.8f), r, 1f);
        }
        for (int i = 0; i < 3; i++)
        {
            float dur = r.Range(1.2f, 2f);
            // Three shorter passes of 1.2–2 start about 2 apart.
            NatureKit.Wasp(b, i * 6f / 3f + r.Range(0f, 1f), dur, r.Range(160f, 220f), r.Range(0.15f, 0.35f), r.Range(0.8f, 1.5f), r, 1f);
        }
        // The bed handed to LoopMix is a new array that nothing writes to, so only the wasps
        // contribute.
        return NatureKit.LoopMix(new float[n + Dsp.N(1f)], 1f, b, n, -20f);
    }

    // ---------------- footsteps ----------------

    /// <summary>Footstep on grass.</summary>
    [Sound(Variants = 6)]
    public static float[] StepGrass(Rand r, int v)
    {
        float[] b = Dsp.Buf(0.24f);
        // force scales every layer between 0.75 and 1.1.
        float force = r.Range(0.75f, 1.1f);
        float heel = r.Range(0.022f, 0.03f);
        // The toe lands 0.08–0.11 after the heel, which is at 0.022–0.03.
        float toe = heel + r.Range(0.08f, 0.11f);
        // Rustles start 0.02 before the heel and 0.008 before the toe.
        PeopleKit.Rustle(b, heel - 0.02f, r.Range(0.08f, 0.11f), 0.25f, 0.3f * force, 1500f, 6000f, r);
        PeopleKit.Rustle(b, toe - 0.008f, r.Range(0.06f, 0.08f), 0.3f, 0.17f * force, 1800f, 6500f, r);
        PeopleKit.Crackle(b, heel - 0.008f, 0.09f, 260f, 2000f, 8000f, 2f, 0.0005f, 0.0015f, 0.4f * force, x => PeopleKit.Swell(x, 0.2f), r);
        PeopleKit.Crackle(b, toe - 0.004f, 0.06f, 160f, 2500f, 8000f, 2f, 0.0005f, 0.0012f, 0.25f * force, x => PeopleKit.Swell(x, 0.25f), r);
        // The heel thud at 70–95 Hz is the loudest layer at 1.8 × force, with a 180–260 Hz thud
        // 0.002 later.
        PeopleKit.Thud(b, heel, r.Range(70f, 95f), 10f, 0.07f, 1.8f * force, r);
        PeopleKit.Thud(b, heel + 0.002f, r.Range(180f, 260f), 5f, 0.035f, 0.5f * force, r);
        PeopleKit.Thud(b, toe, r.Range(100f, 130f), 7f, 0.05f, 0.6f * force, r);
        return Dsp.Finish(b, -1f, 0.02f);
    }

    /// <summary>Footstep on gravel.</summary>
    [Sound(Variants = 6)]
    public static float[] StepGravel(Rand r, int v)
    {
        float[] b = Dsp.Buf(0.3f);
        float force = r.Range(0.8f, 1.1f);
        float heel = r.Range(0.01f, 0.02f);
        float toe = heel + r.Range(0.075f, 0.11f);
        // Each contact gets a bright crackle (1500–11000) and a darker one (700–2600). Only the
        // heel's bright layer scales the value after its duration by force.
        PeopleKit.Crackle(b, heel, r.Range(0.09f, 0.13f), 3200f * force, 1500f, 11000f, 2.2f, 0.0004f, 0.0025f, 0.55f * force, x => PeopleKit.Swell(x, 0.08f), r);
        PeopleKit.Crackle(b, heel, 0.1f, 160f, 700f, 2600f, 4f, 0.003f, 0.009f, 0.5f * force, x => PeopleKit.Swell(x, 0.1f), r);
        PeopleKit.Crackle(b, toe, r.Range(0.06f, 0.09f), 2200f, 1800f, 11000f, 2.2f, 0.0004f, 0.002f, 0.35f * force, x => PeopleKit.Swell(x, 0.15f), r);
        PeopleKit.Crackle(b, toe, 0.07f, 90f, 800f, 2600f, 4f, 0.003f, 0.008f, 0.3f * force, x => PeopleKit.Swell(x, 0.15f), r);
        // A last settling crackle starts 0.05 after the toe and fades linearly.
        PeopleKit.Crackle(b, toe + 0.05f, 0.1f, 60f, 2000f, 9000f, 2f, 0.0005f, 0.002f, 0.12f, x => 1f - x, r);
        PeopleKit.Thud(b, heel + 0.004f, r.Range(80f, 110f), 6f, 0.05f, 0.45f * force, r);
        return Dsp.Finish(b, -1f, 0.02f);
    }

    /// <summary>Footstep on a hard floor; variant pairs differ in shoe.</summary>
    [Sound(Variants = 6)]
    public static float[] StepHard(Rand r, int v)
    {
        float[] b = Dsp.Buf(0.2f);
        // Variants come in pairs: 0–1, 2–3 and 4–5 use shoe 0, 1 and 2.
        int shoe = v / 2;
        float force = r.Range(0.8f, 1.1f);
        float heel = r.Range(0.008f, 0.014f);
        float toe = heel + r.Range(0.055f, 0.09f);
        // Shoe 0 gets low softness and full click, shoe 1 high softness and little click, and shoe
        // 2 sits between.
        float softness = shoe switch { 0 => 0.2f, 1 => 1.2f, _ => 0.6f };
        float click = shoe switch { 0 => 1f, 1 => 0.25f, _ => 0.55f };
        PeopleKit.Heel(b, heel, softness, click, force, r);
        // The toe is 1.3 times softer, clicks at 0.7 and lands at 0.45–0.7 of force.
        PeopleKit.Heel(b, toe, softness * 1.3f, click * 0.7f, force * r.Range(0.45f, 0.7f), r);
        float scuff = toe + r.Range(0.005f, 0.015f);
        // Shoe 1's scuff is also quieter, at 0.6.
        PeopleKit.Rustle(b, scuff, r.Range(0.03f, 0.06f), 0.3f, 0.12f * force * (shoe == 1 ? 0.6f : 1f), 1400f, 6000f, r);
        PeopleKit.Crackle(b, scuff, 0.05f, 300f, 2500f, 9000f, 1.8f, 0.0004f, 0.001f, 0.1f, x => PeopleKit.Swell(x, 0.3f), r);
        PeopleKit.Slap(b, 0.25f, r);
        return Dsp.Finish(b, -1f, 0.03f);
    }

    /// <summary>Footstep on wooden decking.</summary>
    [Sound(Variants = 4)]
    public static float[] StepWood(Rand r, int v)
    {
        float[] b = Dsp.Buf(0.28f);
        float force = r.Range(0.85f, 1.1f);
        float heel = r.Range(0.008f, 0.014f);
        float toe = heel + r.Range(0.08f, 0.11f);
        float pitch = r.Range(95f, 140f);
        PeopleKit.Knock(b, heel, pitch, r.Range(1.2f, 2f), 0.18f, force, r);
        PeopleKit.Knock(b, toe, pitch * r.Range(1.05f, 1.25f), r.Range(1.5f, 2.5f), 0.14f, force * r.Range(0.4f, 0.6f), r);
        // A 55–70 Hz ring with a wide contact shape gives the deck a low body under the knock.
        PeopleKit.Ring(b, PeopleKit.Contact(4f), Dsp.N(heel), r.Range(55f, 75f), 0.14f, 0.6f * force);
        // Variant 3 always adds a higher knock, and the others do so with a 30 percent chance.
        // Because || stops at v == 3, variant 3 draws no Chance value here, which shifts its later
        // draws.
        if (v == 3 || r.Chance(0.3f))
        {
            PeopleKit.Knock(b, heel + r.Range(0.018f, 0.03f), pitch * 2.2f, 0.6f, 0.05f, force * 0.15f, r);
        }
        PeopleKit.Rustle(b, toe + 0.008f, 0.04f, 0.3f, 0.05f * force, 1500f, 5000f, r);
        PeopleKit.Slap(b, 0.2f, r);
        return Dsp.Finish(b, -1f, 0.03f);
    }

    // ---------------- people ----------------

    /// <summary>A crowd milling about: near, mid and far talkers plus a few
    /// laughers.</summary>
    [Sound(Loop = true)]
    public static float[] Crowd(Rand r, int v)
    {
        int n = Dsp.N(18.5f);
        var babble = new PeopleKit.Babble(n);
        // Four near talkers on bus 1 at −3 to 0, eight mid on bus 2 at −9 to −4, twelve far on bus
        // 4 at −15 to −8, and two laughers on bus 2.
        for (int i = 0; i < 4; i++)
        {
            babble.Add(1, PeopleKit.Chat(r, PeopleKit.Kind(r, 0.05f), 18.5f, 1.1f, 1f, 0.07f, 0.01f, null), r.Range(-3f, 0f), r);
        }
        for (int i = 0; i < 8; i++)
        {
            babble.Add(2, PeopleKit.Chat(r, PeopleKit.Kind(r, 0.12f), 18.5f, 1.2f, 1f, 0.06f, 0.03f, null), r.Range(-9f, -4f), r);
        }
        for (int i = 0; i < 12; i++)
        {
            babble.Add(4, PeopleKit.Chat(r, PeopleKit.Kind(r, 0.1f), 18.5f, 1f, 1f, 0.05f, 0.02f, null), r.Range(-15f, -8f), r);
        }
        for (int i = 0; i < 2; i++)
        {
            // The two laughers use kind 2 and higher values, 2.2 and 1.3, in Chat.
            babble.Add(2, PeopleKit.Chat(r, 2, 18.5f, 2.2f, 1.3f, 0.05f, 0.35f, null), r.Range(-12f, -8f), r);
        }
        float[] near = babble.Bus(1);
        float[] mid = babble.Bus(2);
        float[] far = babble.Bus(4);
        // Each bus gets its own PeopleKit.Hp and PeopleKit.Lp settings: near 120 and 4500, mid 140
        // and 3000, far only Lp at 1500 and 1700.
        PeopleKit.Hp(near, 120f, 0.7071f);
        PeopleKit.Lp(near, 4500f, 0.7071f);
        PeopleKit.Hp(mid, 140f, 0.7071f);
        PeopleKit.Lp(mid, 3000f, 0.7071f);
        PeopleKit.Lp(far, 1500f, 0.7071f);
        PeopleKit.Lp(far, 1700f, 0.7071f);
        Dsp.Space(far, 0.5f, 0.7f, 0.5f);
        Dsp.Space(mid, 0.25f, 0.55f, 0.45f);
        float[] mix = new float[n];
        for (int i = 0; i < n; i++)
        {
            mix[i] = near[i] + mid[i] + far[i];
        }
        Dsp.Space(mix, 0.08f, 0.5f, 0.4f);
        return Dsp.FinishLoop(mix, 2.5f, -20f);
    }

    /// <summary>Bar chatter with shared laughs, glasses, plates and a chair scrape.</summary>
    [Sound(Loop = true)]
    public static float[] BarChatter(Rand r, int v)
    {
        int n = Dsp.N(16.5f);
        var babble = new PeopleKit.Babble(n);
        float[] laughs = new float[] { r.Range(2.5f, 5f), r.Range(9f, 12f) };
        for (int i = 0; i < 5; i++)
        {
            babble.Add(1, PeopleKit.Chat(r, PeopleKit.Kind(r, 0f), 16.5f, 0.9f, 1.4f, 0.12f, 0.02f, i < 3 ? laughs : null), r.Range(-3f, 0f), r);
        }
        for (int i = 0; i < 8; i++)
        {
            babble.Add(2, PeopleKit.Chat(r, PeopleKit.Kind(r, 0f), 16.5f, 0.9f, 1.3f, 0.12f, 0.02f, i < 3 ? laughs : null), r.Range(-8f, -3f), r);
        }
        for (int i = 0; i < 6; i++)
        {
            babble.Add(4, PeopleKit.Chat(r, PeopleKit.Kind(r, 0f), 16.5f, 0.8f, 1.2f, 0.08f, 0f, null), r.Range(-13f, -7f), r);
        }
        float[] near = babble.Bus(1);
        float[] mid = babble.Bus(2);
        float[] far = babble.Bus(4);
        PeopleKit.Hp(near, 110f, 0.7071f);
        PeopleKit.Lp(near, 7000f, 0.7071f);
        PeopleKit.Hp(mid, 130f, 0.7071f);
        PeopleKit.Lp(mid, 3800f, 0.7071f);
        PeopleKit.Lp(far, 1800f, 0.7071f);
        PeopleKit.Lp(far, 2000f, 0.7071f);
        Dsp.Space(far, 0.4f, 0.6f, 0.4f);
        float[] clatter = new float[n];
        int clinks = 7 + r.Int(4);
        for (int i = 0; i < clinks; i++)
        {
            PeopleKit.Clink(clatter, r.Range(0.2f, 15.5f), r.Range(0.15f, 0.5f), r.Int(3), r);
        }
        for (int i = 0; i < 2; i++)
        {
            PeopleKit.PlateClatter(clatter, r.Range(0.5f, 15f), r.Range(0.15f, 0.3f), r);
        }
        PeopleKit.ChairScrape(clatter, r.Range(1f, 15f), 0.12f, r);
        PeopleKit.Lp(clatter, 6500f, 0.7071f);
        float voices = Dsp.Rms(near) + Dsp.Rms(mid);
        Dsp.Scale(clatter, voices * 0.9f / MathF.Max(1e-6f, Dsp.Rms(clatter)) * 0.35f);
        float[] mix = new float[n];
        for (int i = 0; i < n; i++)
        {
            mix[i] = near[i] + mid[i] + far[i] + clatter[i];
        }
        Dsp.Space(mix, 0.16f, 0.5f, 0.45f);
        return Dsp.FinishLoop(mix, 2.5f, -20f);
    }

    /// <summary>Festival crowd: a raised murmur with cheering peaks, clapping
    /// and whistles.</summary>
    [Sound(Loop = true)]
    public static float[] FestivalCrowd(Rand r, int v)
    {
        int n = Dsp.N(23f);
        var murmur = new PeopleKit.Babble(n);
        for (int i = 0; i < 28; i++)
        {
            PeopleKit.Talker talker = PeopleKit.Person(r, PeopleKit.Kind(r, 0.04f));
            talker.F0 *= r.Range(1.1f, 1.3f);
            talker.Tilt *= 1.6f;
            PeopleKit.Talk(talker, r, -r.Range(0.5f, 3f), 23f, 0.45f, 1.25f, 0.06f, 0.08f, null);
            murmur.Add(4, talker, r.Range(-9f, 0f), r);
        }
        float[] bed = murmur.Bus(4);
        float[] peaks = new float[] { r.Range(3f, 6f), r.Range(11.5f, 15f) };
        float[] lulls = new float[] { r.Range(0.5f, 2.5f), r.Range(7.5f, 10f), r.Range(16.5f, 19f) };
        var cheers = new PeopleKit.Babble(n);
        float[] claps = new float[n];
        for (int k = 0; k < peaks.Length + lulls.Length; k++)
        {
            bool peak = k < peaks.Length;
            float at = peak ? peaks[k] : lulls[k - peaks.Length];
            int voices = peak ? 12 : 3 + r.Int(2);
            int clappers = peak ? 40 : 8;
            for (int i = 0; i < voices; i++)
            {
                PeopleKit.Talker talker = PeopleKit.Person(r, PeopleKit.Kind(r, 0.05f));
                PeopleKit.Whoop(talker, r, at + r.Range(-0.1f, 0.1f) + r.Poisson(2.5f), 1f, r.Range(0.5f, 1.3f));
                if (r.Chance(0.35f))
                {
                    PeopleKit.Syl last = talker.Score[talker.Score.Count - 1];
                    PeopleKit.Whoop(talker, r, last.End + r.Range(0.1f, 0.4f), 0.8f, r.Range(0.4f, 0.8f));
                }
                cheers.Add(4, talker, r.Range(-8f, 0f) - (peak ? 0f : 4f), r);
            }
            for (int i = 0; i < clappers; i++)
            {
                float pitch = 900f * MathF.Pow(2.6f, r.Next());
                float q = r.Range(1.3f, 3f);
                float rate = r.Range(3.5f, 5.5f);
                float t = at + 0.15f + r.Poisson(2f);
                float end = at + r.Range(1.6f, 3.2f) * (peak ? 1f : 0.6f);
                while (t < end)
                {
                    PeopleKit.Clap(claps, Dsp.N(t), pitch * (1f + 0.05f * r.Gauss()), q, r.Range(0.006f, 0.012f), r.Range(0.3f, 1f) * (peak ? 1f : 0.5f), 0f, r);
                    t += 1f / rate * (1f + 0.07f * r.Gauss());
                }
            }
        }
        float[] cheer = cheers.Bus(4);
        float[] walla = new float[n];
        PinkNoise pink = new PinkNoise();
        Biquad low = Biquad.BandPass(500f, 0.7f);
        Biquad high = Biquad.BandPass(1200f, 1.2f);
        Drift drift = new Drift(r, 5f);
        for (int i = 0; i < n; i++)
        {
            float nz = pink.Next(r);
            walla[i] = (low.Process(nz) + 0.5f * high.Process(nz)) * (1f + 0.2f * drift.Next());
        }
        float level = Dsp.Rms(bed);
        Dsp.Scale(walla, level * 0.6f / MathF.Max(1e-6f, Dsp.Rms(walla)));
        Drift surge = new Drift(r, 0.09f);
        float cheerGain = level * 1.1f / MathF.Max(1e-6f, Dsp.Rms(cheer)) * 2.5f;
        float clapGain = level * 0.5f / MathF.Max(1e-6f, Dsp.Rms(claps)) * 2.5f;
        float[] mix = new float[n];
        for (int i = 0; i < n; i++)
        {
            float t = Dsp.Sec(i);
            float swell = 0f;
            foreach (float peakAt in peaks)
            {
                swell += Dsp.Hann((t - peakAt + 0.6f) / 3.8f);
            }
            float gain = Dsp.Db(4.5f * surge.Next() + 5f * swell);
            mix[i] = (bed[i] + walla[i]) * gain + cheer[i] * cheerGain + claps[i] * clapGain;
        }
        PeopleKit.Lp(mix, 2000f, 0.6f);
        PeopleKit.Lp(mix, 2600f, 0.7071f);
        PeopleKit.Hp(mix, 90f, 0.7071f);
        float[] whistles = new float[n];
        int count = 3 + r.Int(2);
        for (int i = 0; i < count; i++)
        {
            float at = i < 2 ? peaks[i] + r.Range(0.2f, 1.2f) : r.Range(0.5f, 21.5f);
            PeopleKit.Whistle(whistles, at, r.Range(2300f, 3300f), r.Range(0.4f, 0.9f), r.Range(0.5f, 1f), r);
        }
        PeopleKit.Lp(whistles, 4500f, 0.7071f);
        Dsp.Scale(whistles, level * 0.35f);
        for (int i = 0; i < n; i++)
        {
            mix[i] += whistles[i];
        }
        Dsp.Space(mix, 0.45f, 0.85f, 0.5f);
        return Dsp.FinishLoop(mix, 3f, -20f);
    }

    /// <summary>Film dialogue heard through a cinema's sound system.</summary>
    [Sound(Loop = true)]
    public static float[] CinemaDialogue(Rand r, int v)
    {
        int n = Dsp.N(14f);
        PeopleKit.Talker first = PeopleKit.Person(r, 0);
        PeopleKit.Talker second = PeopleKit.Person(r, 1);
        float t = -r.Range(0.5f, 2f);
        bool firstSpeaks = r.Chance(0.5f);
        while (t < 14f)
        {
            PeopleKit.Talker speaker = firstSpeaks ? first : second;
            t = PeopleKit.Phrase(speaker, r, t, 3 + r.Int(10), 1.2f, r.Chance(0.15f) ? 1.6f : 1f);
            if (r.Chance(0.35f))
            {
                t = PeopleKit.Phrase(speaker, r, t + r.Range(0.15f, 0.45f), 2 + r.Int(7), 1.1f, 1f);
            }
            t += r.Chance(0.15f) ? r.Range(1.2f, 2.2f) : r.Range(0.25f, 0.7f);
            firstSpeaks = !firstSpeaks;
        }
        float[] dry = new float[n];
        float[] scratch = new float[n + 8];
        PeopleKit.Voice(dry, 44100f, first, r, 1f, scratch);
        PeopleKit.Voice(dry, 44100f, second, r, 1f, scratch);
        Biquad hp1 = Biquad.HighPass(200f, 0.9f);
        Biquad hp2 = Biquad.HighPass(210f, 0.6f);
        Biquad lp1 = Biquad.LowPass(4000f, 0.8f);
        Biquad lp2 = Biquad.LowPass(4200f, 0.6f);
        Biquad presence = Biquad.Peak(r.Range(1800f, 2500f), 1.5f, 5f);
        Biquad boxy = Biquad.Peak(r.Range(350f, 450f), 2f, 3f);
        for (int i = 0; i < n; i++)
        {
            float x = presence.Process(boxy.Process(lp2.Process(lp1.Process(hp2.Process(hp1.Process(dry[i] * 0.4f))))));
            dry[i] = MathF.Tanh(x * 1.2f) / 1.2f;
        }
        float[] room = new float[n];
        int early = Dsp.N(r.Range(0.17f, 0.23f));
        int late = Dsp.N(r.Range(0.34f, 0.42f));
        Biquad earlyLp = Biquad.LowPass(2500f, 0.7071f);
        Biquad lateLp = Biquad.LowPass(1800f, 0.7071f);
        for (int i = 0; i < n; i++)
        {
            float e = i >= early ? dry[i - early] : 0f;
            float l = i >= late ? dry[i - late] : 0f;
            room[i] = dry[i] + 0.3f * earlyLp.Process(e) + 0.15f * lateLp.Process(l);
        }
        PeopleKit.Lp(room, 2800f, 0.7071f);
        Dsp.Space(room, 0.15f, 0.55f, 0.5f);
        PinkNoise pink = new PinkNoise();
        Biquad hissLp = Biquad.LowPass(1500f, 0.7071f);
        float hiss = Dsp.Rms(room) * 0.04f;
        for (int i = 0; i < n; i++)
        {
            room[i] += hissLp.Process(pink.Next(r)) * hiss * 3f;
        }
        return Dsp.FinishLoop(room, 2f, -20f);
    }

    /// <summary>Applause with a whoop or two.</summary>
    [Sound(Variants = 3)]
    public static float[] Applause(Rand r, int v)
    {
        float dur = 2.5f + 0.55f * v + r.Range(0f, 0.3f);
        float[] b = Dsp.Buf(dur + 0.6f);
        int clappers = 24 + r.Int(14) + 4 * v;
        for (int i = 0; i < clappers; i++)
        {
            float near = r.Next();
            float pitch = 850f * MathF.Pow(2.9f, r.Next());
            float q = r.Range(1.3f, 3.2f);
            float rate = r.Range(3.3f, 5.3f);
            float start = 0.02f + MathF.Min(1f, r.Poisson(2.3f));
            float end = dur * (0.4f + 0.55f * MathF.Pow(r.Next(), 0.6f));
            float level = Dsp.Db(-14f * (1f - near)) * r.Range(0.6f, 1f);
            float width = r.Range(0.006f, 0.013f);
            float t = start;
            while (t < end)
            {
                float fade = 1f - 0.4f * Dsp.Smooth(start, end, t);
                PeopleKit.Clap(b, Dsp.N(t), pitch * (1f + 0.05f * r.Gauss()), q, width, level * fade * r.Range(0.75f, 1.1f), near, r);
                t += 1f / rate * (1f + 0.07f * r.Gauss());
            }
        }
        float rms = Dsp.Rms(b);
        float[] scratch = new float[b.Length + 8];
        PeopleKit.Talker fan = PeopleKit.Person(r, r.Chance(0.5f) ? 0 : 1);
        PeopleKit.Whoop(fan, r, r.Range(0.25f, 0.6f), 1f, r.Range(0.45f, 0.7f));
        PeopleKit.Voice(b, 44100f, fan, r, rms * 1.4f, scratch);
        if (v == 2)
        {
            PeopleKit.Talker second = PeopleKit.Person(r, 0);
            PeopleKit.Whoop(second, r, r.Range(1.1f, 1.5f), 1f, r.Range(0.4f, 0.55f));
            PeopleKit.Voice(b, 44100f, second, r, rms * 0.9f, scratch);
        }
        PeopleKit.Lp(b, 9000f, 0.7071f);
        Dsp.Space(b, 0.18f, 0.45f, 0.4f);
        return Dsp.Finish(b, -1f, 0.2f);
    }

    /// <summary>Snoring; variants 2 and 3 snore twice, odd variants whistle
    /// on the out-breath.</summary>
    [Sound(Variants = 4)]
    public static float[] Snore(Rand r, int v)
    {
        bool quick = v >= 2;
        float rattle = r.Range(22f, 38f);
        int breaths = quick ? 2 : 1;
        float[] inhale = new float[breaths];
        float[] exhale = new float[breaths];
        float[] pause = new float[breaths];
        float lead = r.Range(0.1f, 0.2f);
        float total = lead;
        for (int i = 0; i < breaths; i++)
        {
            inhale[i] = quick ? r.Range(0.75f, 0.9f) : r.Range(1f, 1.25f);
            exhale[i] = quick ? r.Range(0.65f, 0.8f) : r.Range(0.85f, 1.05f);
            pause[i] = r.Range(0.1f, 0.22f);
            total += inhale[i] + pause[i] + exhale[i] + (i < breaths - 1 ? r.Range(0.2f, 0.35f) : 0f);
        }
        float[] b = Dsp.Buf(total + 0.15f);
        float at = lead;
        for (int i = 0; i < breaths; i++)
        {
            PeopleKit.SnoreBreath(b, at, inhale[i], rattle * r.Range(0.95f, 1.05f), r.Range(0.75f, 1f), true, 1f, r);
            at += inhale[i] + pause[i];
            PeopleKit.SnoreBreath(b, at, exhale[i], rattle * 0.6f, (v & 1) == 1 ? 0.45f : 0.12f, false, 0.45f, r);
            at += exhale[i] + r.Range(0.2f, 0.35f);
        }
        PeopleKit.Lp(b, 2600f, 0.7071f);
        return Dsp.Finish(b, -1f, 0.08f);
    }

    // ---------------- camp and play ----------------

    /// <summary>Tent zip: teeth clicking at the slider's speed over fabric
    /// rustle. Variants 1 and 2 snag midway; all but 1 end with a stop click.</summary>
    [Sound(Variants = 4)]
    public static float[] TentZip(Rand r, int v)
    {
        float baseDur = v switch { 0 => 0.62f, 1 => 0.95f, 2 => 1.2f, _ => 0.5f };
        float dur = baseDur * r.Range(0.95f, 1.05f);
        float[] b = Dsp.Buf(dur + 0.2f);
        int start = Dsp.N(0.03f);
        int n = Dsp.N(dur);
        float[] teeth = new float[b.Length];
        float[] speedEnv = new float[n];
        float rate = v == 3 ? r.Range(480f, 560f) : r.Range(300f, 420f);
        bool snag = v == 1 || v == 2;
        float snagAt = r.Range(0.35f, 0.6f);
        float snagLen = r.Range(0.08f, 0.14f);
        Drift jerk = new Drift(r, 7f);
        float phase = 0f;
        for (int i = 0; i < n; i++)
        {
            float k = (float)i / n;
            float speed = Dsp.Smooth(0f, 0.07f, k) * (1f - 0.8f * Dsp.Smooth(0.86f, 1f, k));
            speed *= 1f + 0.22f * jerk.Next();
            if (snag)
            {
                speed *= 1f - 0.65f * Dsp.Hann((k - snagAt) / snagLen + 0.5f);
            }
            speedEnv[i] = speed;
            phase += rate * speed / 44100f;
            if (phase >= 1f)
            {
                phase--;
                float period = 44100f / MathF.Max(50f, rate * speed);
                int at = start + i + (int)(0.14f * period * r.Gauss());
                float x = r.Next();
                float amp = (0.15f + 0.85f * MathF.Sqrt(x)) * (0.35f + 0.65f * speed);
                for (int len = 3 + r.Int(6), j = 0; j < len; j++)
                {
                    if (at + j >= 0 && at + j < teeth.Length)
                    {
                        teeth[at + j] += amp * r.White() * (1f - (float)j / len);
                    }
                }
            }
        }
        Biquad hp = Biquad.HighPass(2500f, 0.7071f);
        Biquad bright = Biquad.BandPass(r.Range(3800f, 5200f), 2.5f);
        Biquad mid = Biquad.BandPass(r.Range(1100f, 1700f), 1.6f);
        Biquad low = Biquad.BandPass(r.Range(350f, 500f), 1.2f);
        for (int i = 0; i < b.Length; i++)
        {
            float x = teeth[i];
            b[i] += hp.Process(x) * 0.5f + bright.Process(x) * 0.9f + mid.Process(x) * 0.7f + low.Process(x) * 0.35f;
        }
        Biquad fabricHp = Biquad.HighPass(1200f, 0.7071f);
        Biquad fabricLp = Biquad.LowPass(6500f, 0.7071f);
        Biquad canvas = Biquad.BandPass(r.Range(250f, 400f), 0.8f);
        Drift grain = new Drift(r, 90f);
        Drift sway = new Drift(r, 12f);
        for (int i = 0; i < n; i++)
        {
            float g = grain.Next();
            float s = sway.Next();
            float nz = r.White();
            b[start + i] += (fabricLp.Process(fabricHp.Process(nz)) * (0.3f + 1.2f * g * g) * 0.12f + canvas.Process(nz) * (0.3f + 0.7f * s * s) * 0.1f) * speedEnv[i];
        }
        if (v != 1)
        {
            PeopleKit.Tick(b, start + n - Dsp.N(0.01f), r.Range(3000f, 4000f), 2f, 0.003f, 0.6f, r);
        }
        PeopleKit.Lp(b, 10000f, 0.7071f);
        return Dsp.Finish(b, -1f, 0.03f);
    }

    /// <summary>Hammer blows: variants 0-2 on tent pegs, 3-5 on nails and wood.</summary>
    [Sound(Variants = 6)]
    public static float[] Hammer(Rand r, int v)
    {
        float[] b = Dsp.Buf(r.Range(0.3f, 0.38f));
        float t0 = 0.006f;
        int at = Dsp.N(t0);
        if (v < 3)
        {
            float contact = v switch { 0 => r.Range(2.5f, 3.5f), 1 => r.Range(0.6f, 0.9f), _ => r.Range(0.12f, 0.2f) };
            float[] shape = PeopleKit.Contact(contact);
            PeopleKit.Modes(b, shape, at, r.Range(1250f, 1900f), PeopleKit.PegR, PeopleKit.PegA, r.Range(0.12f, 0.2f), 0.5f, 1f, r, 0.01f);
            if (v == 0)
            {
                PeopleKit.Ring(b, shape, at, r.Range(260f, 340f), 0.025f, 2.5f);
            }
            else if (v == 1)
            {
                PeopleKit.Knock(b, t0, r.Range(520f, 700f), 0.6f, 0.05f, 0.8f, r);
            }
            else
            {
                PeopleKit.Modes(b, shape, at, r.Range(3800f, 4600f), PeopleKit.HeadR, PeopleKit.HeadA, 0.15f, 0.6f, 0.35f, r, 0.01f);
                PeopleKit.Tick(b, at, 6000f, 0.8f, 0.0008f, 0.6f, r);
            }
            PeopleKit.Thud(b, t0 + 0.001f, r.Range(70f, 95f), 5f, 0.06f, 1.2f, r);
        }
        else
        {
            float[] shape = PeopleKit.Contact(v == 5 ? 0.35f : 0.18f);
            if (v < 5)
            {
                PeopleKit.Modes(b, shape, at, v == 3 ? r.Range(2400f, 3000f) : r.Range(3600f, 4400f), PeopleKit.NailR, PeopleKit.NailA, v == 3 ? 0.14f : 0.08f, 0.5f, 0.8f, r, 0.01f);
            }
            PeopleKit.Knock(b, t0, r.Range(150f, 220f), 0.4f, 0.12f, v == 5 ? 1.4f : 0.9f, r);
            PeopleKit.Modes(b, shape, at, r.Range(5200f, 6800f), PeopleKit.HeadR, PeopleKit.HeadA, 0.12f, 0.6f, 0.15f, r, 0.01f);
            PeopleKit.Tick(b, at, r.Range(4000f, 6000f), 0.8f, 0.0009f, 0.7f, r);
        }
        PeopleKit.Slap(b, 0.3f, r);
        return Dsp.Finish(b, -1f, 0.03f);
    }

    /// <summary>A broom stroke.</summary>
    [Sound(Variants = 4)]
    public static float[] Sweep(Rand r, int v)
    {
        float dur = r.Range(0.3f, 0.42f);
        float[] b = Dsp.Buf(dur + 0.15f);
        float t0 = 0.02f;
        int start = Dsp.N(t0);
        int n = Dsp.N(dur);
        float peakAt = r.Range(0.35f, 0.55f);
        float shape = MathF.Log(0.5f) / MathF.Log(peakAt);
        Func<float, float> env = x => x <= 0f || x >= 1f ? 0f : MathF.Pow(MathF.Sin(MathF.PI * MathF.Pow(x, shape)), 0.8f);
        Biquad hp = Biquad.HighPass(700f, 0.7071f);
        Biquad bp = Biquad.BandPass(3000f, 0.6f);
        Biquad lp = Biquad.LowPass(500f, 0.7071f);
        Drift bristles = new Drift(r, 260f);
        Drift strands = new Drift(r, 38f);
        Drift pressure = new Drift(r, 14f);
        for (int i = 0; i < n; i++)
        {
            float k = (float)i / n;
            float level = env(k) * (1f + 0.18f * pressure.Next());
            if ((i & 31) == 0)
            {
                bp.SetBandPass(1800f + 2400f * level, 0.6f);
            }
            float q = bristles.Next();
            float s = strands.Next();
            float nz = r.White();
            b[start + i] += (bp.Process(hp.Process(nz)) * (0.45f + 0.9f * q * q) + lp.Process(nz) * 0.25f) * level * (0.35f + 1.3f * s * s);
        }
        PeopleKit.Crackle(b, t0, dur, 900f, 2000f, 8000f, 2f, 0.0003f, 0.0012f, 0.5f, env, r);
        PeopleKit.Thud(b, t0, r.Range(160f, 230f), 4f, 0.04f, 0.4f, r);
        PeopleKit.Crackle(b, t0 + dur * 0.8f, 0.12f, 250f, 3000f, 9000f, 2.5f, 0.0004f, 0.0015f, 0.3f, x => 1f - x, r);
        PeopleKit.Lp(b, 9000f, 0.7071f);
        PeopleKit.Slap(b, 0.3f, r);
        return Dsp.Finish(b, -1f, 0.03f);
    }

    /// <summary>A wooden door creaking shut and latching.</summary>
    [Sound(Variants = 4)]
    public static float[] WoodDoor(Rand r, int v)
    {
        float swing = r.Range(0.18f, 0.32f);
        float shut = 0.03f + swing + r.Range(0.02f, 0.06f);
        float[] b = Dsp.Buf(shut + r.Range(0.5f, 0.6f));
        float creak = r.Range(110f, 260f);
        float[] modes = new float[] { r.Range(190f, 240f), r.Range(430f, 520f), r.Range(760f, 900f), r.Range(1200f, 1450f), r.Range(2300f, 2700f) };
        float[] widths = new float[] { 0.04f, 0.03f, 0.025f, 0.02f, 0.015f };
        float[] gains = new float[] { 0.5f, 0.8f, 1f, 0.7f, 0.35f };
        PeopleKit.Creak(b, 0.03f, swing, creak * r.Range(0.8f, 1f), creak * r.Range(1.1f, 1.5f), modes, widths, gains, v == 3 ? 0.35f : 0.18f, 0.2f, r, 0.15f, 0.3f);
        PeopleKit.Tick(b, Dsp.N(shut - r.Range(0.008f, 0.014f)), r.Range(3000f, 4000f), 3f, 0.004f, 0.3f, r);
        int at = Dsp.N(shut);
        float[] contact = PeopleKit.Contact(r.Range(1.2f, 1.8f));
        PeopleKit.Modes(b, contact, at, r.Range(85f, 115f), PeopleKit.DoorR, PeopleKit.DoorA, r.Range(0.22f, 0.3f), 0.6f, 1.6f, r, 0.02f);
        PeopleKit.Ring(b, contact, at, r.Range(220f, 280f), 0.12f, 0.6f);
        PeopleKit.Burst(b, shut, Biquad.LowPass(2000f, 0.7071f), 0.0008f, 0.02f, 0.5f, r);
        for (int i = 1; i <= 2; i++)
        {
            PeopleKit.Knock(b, shut + i * r.Range(0.025f, 0.04f), r.Range(300f, 420f), 0.5f, 0.04f, 0.25f / i, r);
        }
        float latch = shut + r.Range(0.008f, 0.025f);
        PeopleKit.Modes(b, PeopleKit.Contact(0.08f), Dsp.N(latch), r.Range(2700f, 3500f), PeopleKit.LatchR, PeopleKit.LatchA, 0.06f, 0.5f, 0.35f, r, 0.01f);
        PeopleKit.Tick(b, Dsp.N(latch), 5000f, 1f, 0.0008f, 0.8f, r);
        Dsp.Space(b, 0.12f, 0.3f, 0.5f);
        return Dsp.Finish(b, -1f, 0.05f);
    }

    /// <summary>Two boules clacking together; odd variants then land in gravel.</summary>
    [Sound(Variants = 4)]
    public static float[] BoulesClack(Rand r, int v)
    {
        float[] b = Dsp.Buf(r.Range(0.42f, 0.55f));
        float t0 = 0.006f;
        int at = Dsp.N(t0);
        float[] contact = PeopleKit.Contact(r.Range(0.08f, 0.14f));
        float pitch = r.Range(2900f, 3800f);
        PeopleKit.Modes(b, contact, at, pitch, PeopleKit.BallR, PeopleKit.BallA, r.Range(0.15f, 0.24f), 0.7f, 1f, r, 0.006f);
        PeopleKit.Modes(b, contact, at, pitch * r.Range(1.04f, 1.12f), PeopleKit.BallR, PeopleKit.BallA, r.Range(0.13f, 0.22f), 0.7f, 0.8f, r, 0.006f);
        PeopleKit.Tick(b, at, r.Range(5000f, 7000f), 0.7f, 0.0007f, 2.5f, r);
        PeopleKit.Ring(b, contact, at, r.Range(600f, 900f), 0.015f, 0.5f);
        if ((v & 1) == 1)
        {
            float land = t0 + r.Range(0.12f, 0.2f);
            PeopleKit.Thud(b, land, r.Range(75f, 95f), 3f, 0.05f, 0.5f, r);
            PeopleKit.Crackle(b, land, 0.06f, 2500f, 1500f, 10000f, 2.2f, 0.0004f, 0.002f, 0.3f, x => PeopleKit.Swell(x, 0.05f), r);
        }
        PeopleKit.Slap(b, 0.3f, r);
        return Dsp.Finish(b, -1f, 0.03f);
    }

    /// <summary>A boule landing and rolling in gravel.</summary>
    [Sound(Variants = 3)]
    public static float[] BoulesLand(Rand r, int v)
    {
        float[] b = Dsp.Buf(r.Range(0.4f, 0.48f));
        float at = 0.01f;
        PeopleKit.Thud(b, at, r.Range(70f, 95f), 3f, 0.07f, 1f, r);
        PeopleKit.Thud(b, at, r.Range(180f, 240f), 2f, 0.04f, 0.5f, r);
        PeopleKit.Crackle(b, at, 0.06f, 3500f, 1500f, 11000f, 2.2f, 0.0004f, 0.002f, 0.7f, x => PeopleKit.Swell(x, 0.05f), r);
        PeopleKit.Crackle(b, at, 0.06f, 200f, 700f, 2500f, 4f, 0.003f, 0.008f, 0.6f, x => PeopleKit.Swell(x, 0.05f), r);
        PeopleKit.Modes(b, PeopleKit.Contact(0.3f), Dsp.N(at), r.Range(2900f, 3600f), PeopleKit.BallR, PeopleKit.BallA, 0.08f, 0.7f, 0.06f, r, 0.01f);
        float roll = r.Range(0.18f, 0.3f);
        PeopleKit.Crackle(b, at + 0.04f, roll, 900f, 1200f, 9000f, 2f, 0.0005f, 0.003f, 0.35f, x => (1f - x) * (1f - x), r);
        PeopleKit.Crackle(b, at + 0.04f, roll, 60f, 600f, 2000f, 3f, 0.004f, 0.01f, 0.3f, x => 1f - x, r);
        return Dsp.Finish(b, -1f, 0.03f);
    }

    /// <summary>A tennis racket hitting the ball.</summary>
    [Sound(Variants = 4)]
    public static float[] TennisHit(Rand r, int v)
    {
        float[] b = Dsp.Buf(r.Range(0.22f, 0.28f));
        float t0 = r.Range(0.06f, 0.08f);
        PeopleKit.Swish(b, t0 - 0.06f, 0.075f, 500f, 1800f, 0.06f, 0.3f, r);
        float[] contact = PeopleKit.Contact(r.Range(1f, 1.4f));
        int at = Dsp.N(t0);
        float strings = r.Range(500f, 620f);
        PeopleKit.Ring(b, contact, at, strings, 0.07f, 1f);
        PeopleKit.Ring(b, contact, at, strings * r.Range(1.9f, 2.2f), 0.04f, 0.5f);
        PeopleKit.Ring(b, contact, at, r.Range(1150f, 1450f), 0.035f, 0.8f);
        PeopleKit.Ring(b, contact, at, r.Range(130f, 170f), 0.09f, 0.6f);
        PeopleKit.Ring(b, PeopleKit.Contact(0.3f), at, r.Range(2400f, 3000f), 0.02f, 0.12f);
        PeopleKit.Burst(b, t0, Biquad.BandPass(r.Range(1200f, 2000f), 0.8f), 0.0008f, 0.008f, 0.8f, r);
        PeopleKit.Slap(b, 0.3f, r);
        return Dsp.Finish(b, -1f, 0.02f);
    }

    /// <summary>A tennis ball bouncing on the court.</summary>
    [Sound(Variants = 3)]
    public static float[] TennisBounce(Rand r, int v)
    {
        float[] b = Dsp.Buf(r.Range(0.17f, 0.22f));
        float t0 = 0.008f;
        int at = Dsp.N(t0);
        float[] contact = PeopleKit.Contact(r.Range(1.3f, 1.8f));
        PeopleKit.Ring(b, contact, at, r.Range(260f, 320f), 0.05f, 0.8f);
        PeopleKit.Ring(b, contact, at, r.Range(900f, 1100f), 0.03f, 1f);
        PeopleKit.Ring(b, contact, at, r.Range(1500f, 1800f), 0.022f, 0.7f);
        PeopleKit.Ring(b, contact, at, r.Range(2300f, 2700f), 0.015f, 0.35f);
        PeopleKit.Burst(b, t0, Biquad.BandPass(1800f, 0.7f), 0.0005f, 0.006f, 0.5f, r);
        PeopleKit.Tick(b, at, 4500f, 0.8f, 0.001f, 0.25f, r);
        PeopleKit.Slap(b, 0.3f, r);
        return Dsp.Finish(b, -1f, 0.02f);
    }

    /// <summary>A putter striking a golf ball, which rolls away.</summary>
    [Sound(Variants = 3)]
    public static float[] Putt(Rand r, int v)
    {
        float[] b = Dsp.Buf(r.Range(0.22f, 0.28f));
        float t0 = 0.008f;
        int at = Dsp.N(t0);
        float[] contact = PeopleKit.Contact(r.Range(0.3f, 0.5f));
        float pitch = r.Range(2100f, 2900f);
        PeopleKit.Ring(b, contact, at, pitch, 0.035f, 0.6f);
        PeopleKit.Ring(b, contact, at, pitch * r.Range(1.55f, 1.7f), 0.025f, 0.35f);
        PeopleKit.Ring(b, contact, at, pitch * r.Range(2.6f, 2.9f), 0.015f, 0.2f);
        PeopleKit.Ring(b, contact, at, r.Range(1000f, 1300f), 0.018f, 0.8f);
        PeopleKit.Ring(b, contact, at, r.Range(5200f, 6200f), 0.006f, 0.3f);
        PeopleKit.Ring(b, contact, at, r.Range(180f, 240f), 0.06f, 0.2f);
        PeopleKit.Tick(b, at, 3500f, 1f, 0.0012f, 0.35f, r);
        PeopleKit.Noise(b, t0 + 0.01f, 0.2f, x => Dsp.Smooth(0f, 0.1f, x) * (1f - x) * (1f - x), 0.05f, r, Biquad.LowPass(500f, 0.7071f), Biquad.HighPass(80f, 0.7071f));
        PeopleKit.Slap(b, 0.25f, r);
        return Dsp.Finish(b, -1f, 0.02f);
    }

    /// <summary>A golf ball dropping into the cup and rattling to rest.</summary>
    [Sound(Variants = 2)]
    public static float[] GolfCup(Rand r, int v)
    {
        float[] b = Dsp.Buf(v == 0 ? 0.5f : 0.6f);
        float at = 0.012f;
        float pitch = r.Range(560f, 720f);
        if (v == 1)
        {
            PeopleKit.CupHit(b, at, pitch * 1.6f, 0.35f, true, r);
            at += r.Range(0.035f, 0.05f);
        }
        float gap = r.Range(0.07f, 0.09f);
        float level = 1f;
        for (int i = 0; i < 7 && at < Dsp.Sec(b.Length) - 0.15f && gap > 0.008f; i++)
        {
            PeopleKit.CupHit(b, at, pitch, level, i > 0 && r.Chance(0.35f), r);
            at += gap;
            gap *= r.Range(0.62f, 0.74f);
            level *= r.Range(0.45f, 0.6f);
        }
        PeopleKit.Crackle(b, at, 0.12f, 60f, 900f, 2500f, 6f, 0.004f, 0.01f, 0.25f, x => 1f - x, r);
        return Dsp.Finish(b, -1f, 0.03f);
    }

    /// <summary>A jump on a bouncy castle or trampoline; variant 3 squeaks.</summary>
    [Sound(Variants = 4)]
    public static float[] BounceThump(Rand r, int v)
    {
        float[] b = Dsp.Buf(r.Range(0.4f, 0.48f));
        float t0 = 0.012f;
        int start = Dsp.N(t0);
        int n = b.Length - start;
        PeopleKit.Burst(b, t0, Biquad.BandPass(r.Range(500f, 900f), 0.7f), 0.002f, 0.03f, 0.35f, r);
        float low = r.Range(48f, 68f);
        float wobble = r.Range(7f, 12f);
        float mid = r.Range(130f, 180f);
        float phaseLow = 0f;
        float phaseMid = 0f;
        for (int i = 0; i < n; i++)
        {
            float t = Dsp.Sec(i);
            float fLow = low * (1f + 0.35f * Dsp.Decay(t, 0.12f));
            float wob = 1f + 0.35f * MathF.Sin(Dsp.Tau * wobble * t) * Dsp.Decay(t, 0.25f);
            phaseLow += fLow / 44100f;
            phaseMid += mid * (1f + 0.2f * Dsp.Decay(t, 0.08f)) / 44100f;
            if (phaseLow > 1f)
            {
                phaseLow--;
            }
            if (phaseMid > 1f)
            {
                phaseMid--;
            }
            float s = MathF.Sin(Dsp.Tau * phaseLow) * Dsp.AD(t, 0.014f, 0.32f) * wob
                + 0.45f * MathF.Sin(Dsp.Tau * phaseMid) * Dsp.AD(t, 0.008f, 0.12f) * wob;
            b[start + i] += s;
        }
        PeopleKit.Burst(b, t0 + 0.01f, Biquad.LowPass(900f, 0.7071f), 0.03f, 0.2f, 0.12f, r);
        if (v == 3)
        {
            PeopleKit.Creak(b, t0 + 0.02f, 0.06f, 700f, 900f, new float[] { 1400f, 2800f }, new float[] { 0.02f, 0.015f }, new float[] { 1f, 0.4f }, 0.06f, 0.15f, r, 0.12f, 0f);
        }
        return Dsp.Finish(b, -1f, 0.04f);
    }

    /// <summary>A playground swing creaking forth and back.</summary>
    [Sound(Variants = 3)]
    public static float[] SwingCreak(Rand r, int v)
    {
        float[] b = Dsp.Buf(r.Range(0.95f, 1.15f));
        float dur = Dsp.Sec(b.Length);
        float pitch = r.Range(380f, 650f);
        float[] modes = new float[] { r.Range(1100f, 1600f), r.Range(2200f, 2900f), r.Range(650f, 850f), r.Range(3500f, 4200f) };
        float[] widths = new float[] { 0.012f, 0.009f, 0.015f, 0.006f };
        float[] gains = new float[] { 1f, 0.6f, 0.7f, 0.3f };
        float forth = r.Range(0.02f, 0.06f);
        float forthLen = r.Range(0.22f, 0.32f);
        float back = dur * 0.48f + r.Range(-0.03f, 0.05f);
        float backLen = r.Range(0.2f, 0.3f);
        PeopleKit.Creak(b, forth, forthLen, pitch * 0.75f, pitch * 1.2f, modes, widths, gains, 1f, 0.12f, r, 0.18f, 0.5f);
        PeopleKit.Creak(b, back, backLen, pitch * 1.15f, pitch * 0.8f, modes, widths, gains, 0.8f, 0.12f, r, 0.18f, 0.5f);
        foreach (float at in new float[] { forth, back })
        {
            for (int i = 0; i < 3 + r.Int(3); i++)
            {
                PeopleKit.Tick(b, Dsp.N(at + r.Range(-0.02f, 0.2f)), r.Range(3500f, 6000f), 6f, r.Range(0.004f, 0.008f), 0.25f, r);
            }
        }
        PeopleKit.Slap(b, 0.3f, r);
        return Dsp.Finish(b, -1f, 0.05f);
    }

    /// <summary>Glasses clinking.</summary>
    [Sound(Variants = 3)]
    public static float[] GlassClink(Rand r, int v)
    {
        float[] b = Dsp.Buf(v == 2 ? 0.42f : 0.68f);
        PeopleKit.Clink(b, 0.006f, 1f, v, r);
        Dsp.Space(b, 0.05f, 0.35f, 0.4f);
        return Dsp.Finish(b, -1f, 0.04f);
    }

    /// <summary>Cutlery tapping and scraping on a plate.</summary>
    [Sound(Variants = 3)]
    public static float[] Cutlery(Rand r, int v)
    {
        float[] b = Dsp.Buf(r.Range(0.55f, 0.66f));
        float pitch = r.Range(1000f, 1300f);
        if (v == 0)
        {
            PeopleKit.CutleryTap(b, 0.01f, pitch, 1f, r);
            PeopleKit.Scrape(b, 0.1f, r.Range(0.15f, 0.22f), pitch, 0.8f, r);
            PeopleKit.CutleryTap(b, r.Range(0.38f, 0.42f), pitch, 0.7f, r);
        }
        else if (v == 1)
        {
            PeopleKit.CutleryTap(b, 0.01f, pitch, 0.8f, r);
            PeopleKit.CutleryTap(b, r.Range(0.1f, 0.14f), pitch, 0.6f, r);
            PeopleKit.Scrape(b, r.Range(0.22f, 0.26f), r.Range(0.14f, 0.2f), pitch, 1f, r);
        }
        else
        {
            PeopleKit.Scrape(b, 0.01f, r.Range(0.16f, 0.22f), pitch, 1f, r);
            float at = r.Range(0.3f, 0.34f);
            PeopleKit.CutleryTap(b, at, pitch, 0.9f, r);
            PeopleKit.CutleryTap(b, at + r.Range(0.015f, 0.03f), pitch, 0.5f, r);
        }
        Dsp.Space(b, 0.06f, 0.35f, 0.4f);
        return Dsp.Finish(b, -1f, 0.04f);
    }

    /// <summary>Fishing cast: rod swish, line paying out, the lure's plop,
    /// the bail closing and a few reel clicks.</summary>
    [Sound(Variants = 2)]
    public static float[] FishingCast(Rand r, int v)
    {
        float[] b = Dsp.Buf(v == 0 ? 1.3f : 1.45f);
        float swish = r.Range(0.17f, 0.22f);
        PeopleKit.Swish(b, 0.01f, swish, 350f, 2400f, 1f, 1.5f, r);
        float lineStart = 0.01f + swish * 0.7f;
        float lineDur = r.Range(0.5f, 0.62f);
        int start = Dsp.N(lineStart);
        int n = Dsp.N(lineDur);
        float[] clicks = new float[n];
        float phase = 0f;
        float rate = r.Range(140f, 190f);
        Biquad hp = Biquad.HighPass(3500f, 0.7071f);
        Biquad lp = Biquad.LowPass(9000f, 0.7071f);
        for (int i = 0; i < n && start + i < b.Length; i++)
        {
            float k = (float)i / n;
            float f = rate * MathF.Exp(-1.6f * k);
            float level = Dsp.Smooth(0f, 0.05f, k) * MathF.Pow(1f - k, 1.2f);
            phase += f / 44100f;
            if (phase >= 1f)
            {
                phase--;
                clicks[i] = level * r.Range(0.6f, 1f);
            }
            b[start + i] += lp.Process(hp.Process(r.White())) * level * 0.04f;
        }
        PeopleKit.Ring(b, clicks, start, r.Range(2200f, 2800f), 0.006f, 0.5f);
        PeopleKit.Ring(b, clicks, start, r.Range(4200f, 5200f), 0.004f, 0.3f);
        PeopleKit.Ring(b, clicks, start, r.Range(700f, 900f), 0.01f, 0.25f);
        Dsp.Bubble(b, Dsp.N(lineStart + lineDur + r.Range(0.02f, 0.08f)), r.Range(2.5f, 4f), 0.04f, 0.1f);
        float bail = lineStart + lineDur + r.Range(0.12f, 0.2f);
        PeopleKit.Modes(b, PeopleKit.Contact(0.1f), Dsp.N(bail), r.Range(2800f, 3400f), PeopleKit.LatchR, PeopleKit.LatchA, 0.05f, 0.5f, 0.5f, r, 0.01f);
        PeopleKit.Tick(b, Dsp.N(bail), 5500f, 1f, 0.0008f, 1f, r);
        float reel = bail + r.Range(0.1f, 0.16f);
        float reelDur = v == 0 ? 0.26f : 0.36f;
        float reelRate = r.Range(16f, 22f);
        float t = reel;
        while (t < reel + reelDur)
        {
            PeopleKit.Tick(b, Dsp.N(t), r.Range(4500f, 6000f), 3f, 0.0015f, 0.4f, r);
            PeopleKit.Ring(b, PeopleKit.Contact(0.1f), Dsp.N(t), r.Range(3300f, 3700f), 0.01f, 0.06f);
            t += 1f / reelRate * r.Range(0.9f, 1.1f);
        }
        PeopleKit.Noise(b, reel, reelDur, x => Dsp.Hann(x), 0.03f, r, Biquad.BandPass(r.Range(900f, 1300f), 2f), Biquad.HighPass(300f, 0.7071f));
        return Dsp.Finish(b, -1f, 0.03f);
    }

    // ---------------- interface ----------------

    /// <summary>Button click.</summary>
    [Sound(Variants = 3)]
    public static float[] UiClick(Rand r, int v)
    {
        float[] b = Dsp.Buf(0.06f);
        float pitch = v switch { 0 => 1f, 1 => 1.12f, _ => 0.88f };
        int at = Dsp.N(0.003f);
        PeopleKit.Tick(b, at, 3000f * pitch, 1.2f, 0.0018f, 1f, r);
        PeopleKit.Ring(b, PeopleKit.Contact(0.3f), at, r.Range(900f, 1200f) * pitch, 0.012f, 0.6f);
        PeopleKit.Ring(b, PeopleKit.Contact(0.3f), at, r.Range(1900f, 2300f) * pitch, 0.008f, 0.3f);
        PeopleKit.Tick(b, at + Dsp.N(r.Range(0.006f, 0.009f)), 2200f * pitch, 1.2f, 0.0012f, 0.35f, r);
        PeopleKit.Lp(b, 7000f, 0.7071f);
        return Dsp.Finish(b, -1f, 0.01f);
    }

    /// <summary>Toggle switch: two-part click.</summary>
    [Sound(Variants = 2)]
    public static float[] UiToggle(Rand r, int v)
    {
        float[] b = Dsp.Buf(0.1f);
        float pitch = v == 0 ? 1f : 0.9f;
        int first = Dsp.N(0.003f);
        int second = first + Dsp.N(r.Range(0.035f, 0.045f));
        PeopleKit.Tick(b, first, 1900f * pitch, 1.1f, 0.002f, 0.6f, r);
        PeopleKit.Ring(b, PeopleKit.Contact(0.4f), first, r.Range(700f, 850f) * pitch, 0.012f, 0.4f);
        PeopleKit.Tick(b, second, 2500f * pitch, 1.1f, 0.0018f, 1f, r);
        PeopleKit.Ring(b, PeopleKit.Contact(0.35f), second, r.Range(800f, 1000f) * pitch, 0.014f, 0.6f);
        PeopleKit.Ring(b, PeopleKit.Contact(0.35f), second, r.Range(1700f, 2000f) * pitch, 0.008f, 0.25f);
        PeopleKit.Lp(b, 6500f, 0.7071f);
        return Dsp.Finish(b, -1f, 0.01f);
    }

    /// <summary>Panel opening: a short slide.</summary>
    [Sound(Variants = 2)]
    public static float[] UiOpen(Rand r, int v)
    {
        float[] b = Dsp.Buf(0.2f);
        PeopleKit.Slide(b, 0.004f, r.Range(0.13f, 0.16f), true, 1f, r);
        PeopleKit.Lp(b, 6000f, 0.7071f);
        return Dsp.Finish(b, -1f, 0.02f);
    }

    /// <summary>Panel closing: a slide ending in a soft thud.</summary>
    [Sound(Variants = 2)]
    public static float[] UiClose(Rand r, int v)
    {
        float[] b = Dsp.Buf(0.22f);
        float dur = r.Range(0.11f, 0.13f);
        PeopleKit.Slide(b, 0.004f, dur, false, 0.8f, r);
        float at = 0.004f + dur * 0.85f;
        PeopleKit.Thud(b, at, r.Range(170f, 230f), 3f, 0.03f, 0.9f, r);
        PeopleKit.Burst(b, at, Biquad.LowPass(1600f, 0.7071f), 0.001f, 0.012f, 0.4f, r);
        PeopleKit.Lp(b, 6000f, 0.7071f);
        return Dsp.Finish(b, -1f, 0.02f);
    }

    /// <summary>Action refused: a dull knock.</summary>
    [Sound(Variants = 2)]
    public static float[] UiDeny(Rand r, int v)
    {
        float[] b = Dsp.Buf(0.15f);
        PeopleKit.Knock(b, 0.004f, v == 0 ? r.Range(175f, 195f) : r.Range(150f, 170f), r.Range(1.2f, 1.6f), 0.07f, 1f, r);
        PeopleKit.Burst(b, 0.004f, Biquad.LowPass(1200f, 0.7071f), 0.0008f, 0.01f, 0.3f, r);
        PeopleKit.Lp(b, 3000f, 0.7071f);
        return Dsp.Finish(b, -1f, 0.02f);
    }

    /// <summary>Notification: a double knock.</summary>
    [Sound(Variants = 2)]
    public static float[] UiNotify(Rand r, int v)
    {
        float[] b = Dsp.Buf(0.2f);
        float pitch = v == 0 ? r.Range(440f, 500f) : r.Range(380f, 420f);
        float gap = r.Range(0.075f, 0.09f);
        PeopleKit.Knock(b, 0.004f, pitch, 0.8f, 0.045f, 1f, r);
        PeopleKit.Knock(b, 0.004f + gap, pitch * r.Range(0.98f, 1.02f), 0.9f, 0.04f, 0.7f, r);
        PeopleKit.Lp(b, 5000f, 0.7071f);
        return Dsp.Finish(b, -1f, 0.02f);
    }

    /// <summary>Bad news: a low, heavy knock.</summary>
    [Sound(Variants = 2)]
    public static float[] UiBadNews(Rand r, int v)
    {
        float[] b = Dsp.Buf(0.25f);
        PeopleKit.Knock(b, 0.005f, v == 0 ? r.Range(120f, 135f) : r.Range(105f, 118f), r.Range(2.2f, 2.8f), 0.1f, 1f, r);
        PeopleKit.Ring(b, PeopleKit.Contact(4f), Dsp.N(0.005f), r.Range(60f, 70f), 0.1f, 0.6f);
        PeopleKit.Lp(b, 2000f, 0.7071f);
        return Dsp.Finish(b, -1f, 0.03f);
    }

    /// <summary>Page turn.</summary>
    [Sound(Variants = 3)]
    public static float[] UiPage(Rand r, int v)
    {
        float[] b = Dsp.Buf(r.Range(0.24f, 0.28f));
        PeopleKit.Crackle(b, 0.005f, 0.06f, 250f, 2500f, 8000f, 2.5f, 0.0004f, 0.0012f, 0.5f, x => 1f - x * 0.5f, r);
        float dur = r.Range(0.12f, 0.16f);
        PeopleKit.Slide(b, 0.03f, dur, v != 1, 1f, r);
        float at = 0.03f + dur * 0.9f;
        PeopleKit.Thud(b, at, r.Range(220f, 320f), 2.5f, 0.025f, 0.5f, r);
        PeopleKit.Burst(b, at, Biquad.BandPass(3000f, 0.7f), 0.001f, 0.012f, 0.4f, r);
        PeopleKit.Lp(b, 6500f, 0.7071f);
        return Dsp.Finish(b, -1f, 0.02f);
    }
    /// <summary>Game paused: the pause panel sliding open, as UiOpen.</summary>
    [Sound(Variants = 2)]
    public static float[] Pause(Rand r, int v) => UiOpen(r, v);

    /// <summary>Game resumed: the pause panel sliding shut, as UiClose.</summary>
    [Sound(Variants = 2)]
    public static float[] Unpause(Rand r, int v) => UiClose(r, v);
}
