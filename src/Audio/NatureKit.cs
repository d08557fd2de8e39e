/*
 * Synthesises the outdoor sounds at 44.1 kHz: songbirds, calls, insects, wind, rain, thunder,
 * water, fire and the odd animal at the bins. Every generator adds into a buffer the caller owns;
 * a float position is seconds from the buffer start and an int position is a sample offset, and
 * whatever falls outside the buffer is dropped. Calls that take a Tract run a harmonic source with
 * jitter, shimmer, period doubling and pulsed breath noise through parallel formant band-passes.
 * Songbirds are gliding sine notes. Noise and NoiseBand shape filtered noise by envelopes in
 * seconds with an optional random flutter. Gusts, Switches and Wobble are control curves, and
 * LoopMix turns a bed with a spare tail plus an event buffer into a seamless, levelled loop. Every
 * random draw comes from the Rand passed in, so the output depends on the seed and the call order.
 */
using System;
using System.Collections.Generic;

namespace CampingManager.Audio;

using static Dsp;

/// <summary>Synthesis helpers for wildlife, weather and water. Built like MachineKit and
/// PeopleKit: damped modes, noise grains and filtered noise mixed into float buffers.</summary>
internal static class NatureKit
{
    /// <summary>Sample rate used by every seconds-to-samples conversion in this class.</summary>
    private const int SR = Rate;

    /// <summary>Harmonic levels k^(dB/oct / 6.02) are looked up up to this harmonic number.</summary>
    private const int MaxPartials = 400;

    // ------------------------------------------------------------------ filters and curves

    /// <summary>Low-pass in place; a fresh filter on each call, so two calls steepen the slope.</summary>
    public static void LowPass(float[] b, float hz, float q)
    {
        var f = Biquad.LowPass(hz, q);
        for (int i = 0; i < b.Length; i++) b[i] = f.Process(b[i]);
    }

    /// <summary>High-pass in place; a fresh filter on each call, so two calls steepen the slope.</summary>
    public static void HighPass(float[] b, float hz, float q)
    {
        var f = Biquad.HighPass(hz, q);
        for (int i = 0; i < b.Length; i++) b[i] = f.Process(b[i]);
    }

    /// <summary>Peaking equaliser in place: gainDb around hz with the given Q.</summary>
    public static void PeakEq(float[] b, float hz, float q, float gainDb)
    {
        var f = Biquad.Peak(hz, q, gainDb);
        for (int i = 0; i < b.Length; i++) b[i] = f.Process(b[i]);
    }

    /// <summary>
    /// The gain that brings white noise in [-1, 1) through a OnePole at hz back to unit RMS. The
    /// pole is exp(-2π·hz/SR), as in OnePole, and the filter keeps (1 - a) / (1 + a) of the
    /// variance of white noise, whose own variance is 1/3.
    /// </summary>
    public static float ScaleFor(float hz)
    {
        float a = MathF.Exp(-Tau * MathF.Max(0.01f, hz) / SR);
        return MathF.Sqrt(3f * (1f + a) / (1f - a));
    }

    /// <summary>
    /// A smooth 0→1→0 envelope over u in [0, 1]: a Hermite rise over the first <paramref name="rise"/>
    /// and a fall over the last <paramref name="fall"/> of the span, zero outside it.
    /// </summary>
    public static float Bell(float u, float rise, float fall)
    {
        if (u <= 0f || u >= 1f) return 0f;
        return Smooth(0f, rise, u) * (1f - Smooth(1f - fall, 1f, u));
    }

    /// <summary>
    /// Turns a bed with <paramref name="tail"/> seconds of spare samples after n into an n-sample
    /// loop by crossfading the tail over its head, folds every event past n back onto the start,
    /// sums the two and levels the loop to <paramref name="rmsDb"/>.
    /// </summary>
    public static float[] LoopMix(float[] bed, float tail, float[] events, int n, float rmsDb)
    {
        var loop = MakeLoop(bed, tail);
        var mix = new float[n];
        Array.Copy(loop, mix, Math.Min(n, loop.Length));
        var ev = MachineKit.Fold(events, n);
        for (int i = 0; i < n; i++) mix[i] += ev[i];
        return MachineKit.LoopFinish(mix, rmsDb);
    }

    /// <summary>
    /// A wind strength curve in [0, 1], one value per sample: a base of <paramref name="floor"/>, a
    /// slow swell of up to <paramref name="swell"/>, and gusts of up to <paramref name="peak"/>
    /// arriving on average every <paramref name="every"/> seconds, each rising over 0.6–2 s and
    /// dying away over a few seconds. Values over 0.8 are compressed so the curve never passes 1.
    /// </summary>
    public static float[] Gusts(Rand r, int n, float floor, float swell, float peak, float every)
    {
        var g = new float[n];
        var slow = new Drift(r, 0.06f);
        var fast = new Drift(r, 1.2f);
        for (int i = 0; i < n; i++) g[i] = floor + swell * (0.5f + 0.5f * slow.Next()) + 0.04f * fast.Next();
        float len = (float)n / SR;
        for (float t = r.Range(0f, every); t < len; t += r.Poisson(1f / every) + 0.5f)
        {
            float rise = r.Range(0.6f, 2f), fall = r.Range(1.2f, 3.5f), h = peak * r.Range(0.45f, 1f);
            // Each gust rises smoothly, then decays with time constant fall, rendered to 4 × fall.
            for (int s = N(t), k = 0, m = N(rise + 4f * fall); k < m && s + k < n; k++)
            {
                float x = (float)k / SR;
                g[s + k] += h * (x < rise ? Smooth(0f, rise, x) : MathF.Exp(-(x - rise) / fall));
            }
        }
        for (int i = 0; i < n; i++)
        {
            float x = MathF.Max(0f, g[i]);
            g[i] = x < 0.8f ? x : 0.8f + 0.2f * MathF.Tanh((x - 0.8f) / 0.2f);
        }
        return g;
    }

    /// <summary>
    /// Toggle times over <paramref name="len"/> seconds for something that switches on and off:
    /// each state holds between <paramref name="minHold"/> and <paramref name="maxHold"/> seconds.
    /// Even entries switch on and odd entries switch off; the state before the first is off.
    /// </summary>
    public static float[] Switches(Rand r, float len, float minHold, float maxHold)
    {
        var times = new List<float>();
        for (float t = r.Range(0f, maxHold); t < len; t += r.Range(minHold, maxHold)) times.Add(t);
        return times.ToArray();
    }

    /// <summary>
    /// The level at time t of a schedule from Switches: 0 off, 1 on, with a smooth ramp of
    /// <paramref name="ramp"/> seconds after every toggle.
    /// </summary>
    public static float Gated(float[] switches, float t, float ramp)
    {
        int k = 0;
        while (k < switches.Length && switches[k] <= t) k++;
        if (k == 0) return 0f;
        float x = Smooth(switches[k - 1], switches[k - 1] + ramp, t);
        // After an odd number of toggles the schedule is on.
        return (k & 1) == 1 ? x : 1f - x;
    }

    /// <summary>
    /// A smooth random curve in about [-1, 1] that can be read at any time: three sines near
    /// <c>hz</c> with random rates and phases.
    /// </summary>
    public sealed class Wobble
    {
        private readonly float[] _hz = new float[3];
        private readonly float[] _phase = new float[3];
        private static readonly float[] Amp = { 0.5f, 0.3f, 0.2f };

        /// <summary>Draws the three rates (about 0.5, 1 and 1.7 times hz) and phases.</summary>
        public Wobble(Rand r, float hz)
        {
            float[] spread = { 0.5f, 1f, 1.7f };
            for (int k = 0; k < 3; k++)
            {
                _hz[k] = hz * spread[k] * r.Range(0.8f, 1.25f);
                _phase[k] = r.Range(0f, Tau);
            }
        }

        /// <summary>The curve at t seconds.</summary>
        public float At(float t)
        {
            float s = 0f;
            for (int k = 0; k < 3; k++) s += Amp[k] * MathF.Sin(Tau * _hz[k] * t + _phase[k]);
            return s;
        }
    }

    // ------------------------------------------------------------------ noise, ticks, bubbles

    /// <summary>A tick: decaying noise of <paramref name="len"/> seconds through a band-pass at hz.</summary>
    public static void Tick(float[] b, int at, float hz, float q, float len, float amp, Rand r)
        => Grain(b, at, hz, q, len, amp, r);

    /// <summary>A single bubble (Minnaert resonance) of the given radius in millimetres.</summary>
    public static void Bubble(float[] b, int at, float radiusMm, float amp, float rise)
        => Dsp.Bubble(b, at, radiusMm, amp, rise);

    /// <summary>
    /// A crackle: <paramref name="count"/> broadband clicks a fraction of a millisecond apart, each
    /// a few samples of decaying noise with a random sign, the later ones quieter.
    /// </summary>
    public static void Impulse(float[] b, int at, float amp, int count, Rand r)
    {
        int j = at;
        for (int k = 0; k < count; k++)
        {
            float a = amp * (k == 0 ? 1f : r.Range(0.3f, 0.8f)) * (r.Chance(0.5f) ? 1f : -1f);
            float e = 1f;
            for (int i = 0; i < 6; i++)
            {
                int x = j + i;
                if (x >= 0 && x < b.Length) b[x] += a * e * (i == 0 ? 1f : r.White());
                e *= 0.45f;
            }
            j += 1 + r.Int(N(0.0006f));
        }
    }

    /// <summary>
    /// Noise between loHz and hiHz from <paramref name="at"/> for len seconds, shaped by env(t) in
    /// seconds. <paramref name="flutter"/> is the depth of a random gain wobble at flutterHz (0
    /// leaves it steady), and <paramref name="pink"/> picks pink noise instead of white.
    /// </summary>
    public static void Noise(float[] b, float at, float len, Func<float, float> env, float loHz, float hiHz,
        float amp, Rand r, float flutter, float flutterHz, bool pink)
    {
        var hp = Biquad.HighPass(loHz);
        var lp = Biquad.LowPass(hiHz);
        var src = new Source(r, flutter, flutterHz, pink);
        int i0 = N(at), n = N(len);
        // 10 ms of silence after the event lets the filters ring down.
        for (int i = 0, m = n + N(0.01f); i < m; i++)
        {
            int j = i0 + i;
            if (j >= b.Length) break;
            float x = i < n ? src.Next() * env(i / (float)SR) : 0f;
            float y = lp.Process(hp.Process(x));
            if (j >= 0) b[j] += y * amp;
        }
    }

    /// <summary>
    /// Noise through a band-pass whose centre follows hz(t) (retuned every 32 samples) at the given
    /// Q, shaped by env(t); t is seconds from <paramref name="at"/>. Flutter and pink as in Noise.
    /// </summary>
    public static void NoiseBand(float[] b, float at, float len, Func<float, float> env, Func<float, float> hz,
        float q, float amp, Rand r, float flutter, float flutterHz, bool pink)
    {
        var bp = default(Biquad);
        var src = new Source(r, flutter, flutterHz, pink);
        int i0 = N(at), n = N(len);
        for (int i = 0, m = n + N(0.01f); i < m; i++)
        {
            int j = i0 + i;
            if (j >= b.Length) break;
            float t = i / (float)SR;
            if ((i & 31) == 0 && i < n) bp.SetBandPass(hz(t), q);
            float x = i < n ? src.Next() * env(t) : 0f;
            float y = bp.Process(x);
            if (j >= 0) b[j] += y * amp;
        }
    }

    /// <summary>White or pink noise with an optional fluttering gain, for Noise and NoiseBand.</summary>
    private sealed class Source
    {
        private readonly Rand _r;
        private readonly PinkNoise? _pink;
        private readonly float _depth, _scale;
        private OnePole _flutter;

        public Source(Rand r, float depth, float hz, bool pink)
        {
            _r = r;
            _pink = pink ? new PinkNoise() : null;
            _depth = depth;
            _flutter = new OnePole(hz);
            _scale = ScaleFor(hz);
        }

        public float Next()
        {
            float x = _pink != null ? _pink.Next(_r) : _r.White();
            if (_depth <= 0f) return x;
            // The flutter has unit RMS, so depth 1 swings the gain by about its own size and
            // clips it at zero now and then, which breaks the noise into spits.
            return x * MathF.Max(0f, 1f + _depth * _flutter.Process(_r.White()) * _scale);
        }
    }

    /// <summary>
    /// A delayed, darkened repeat of the whole buffer fed back into itself: each echo comes
    /// <paramref name="delay"/> seconds later at <paramref name="gain"/> times the level, low-passed
    /// at lpHz, so hills answer a thunderclap a few times.
    /// </summary>
    public static void Echo(float[] b, float delay, float gain, float lpHz)
    {
        int d = Math.Max(1, N(delay));
        var lp = Biquad.LowPass(lpHz);
        // b[i - d] already holds its own echoes, which is what makes the repeats.
        for (int i = d; i < b.Length; i++) b[i] += gain * lp.Process(b[i - d]);
    }

    // ------------------------------------------------------------------ weather

    /// <summary>
    /// The tearing crack of close lightning: <paramref name="count"/> bright grains over len
    /// seconds, bunched at the start, over a ripping noise burst.
    /// </summary>
    public static void Crack(float[] b, float at, float len, int count, Rand r)
    {
        Noise(b, at, len, t => AD(t, 0.002f, len), 200f, 9000f, 0.5f, r, 1.2f, 300f, false);
        for (int k = 0; k < count; k++)
        {
            float t = len * MathF.Pow(r.Next(), 1.8f);
            float a = MathF.Exp(-2.5f * t / len) * (0.3f + 0.7f * MathF.Pow(r.Next(), 2f));
            Grain(b, N(at + t), r.Range(800f, 6000f), 0.7f, r.Range(0.0005f, 0.004f), a * 0.6f, r);
        }
    }

    /// <summary>
    /// A thunder roll from <paramref name="at"/> for len seconds: brown noise whose low-pass falls
    /// from hiHz towards twice loHz, with a body peak at loHz, swelling in over
    /// <paramref name="attack"/> seconds and rising and falling through <paramref name="rolls"/>
    /// separate rolls, each smaller than the last.
    /// </summary>
    public static void Rumble(float[] b, float at, float len, float hiHz, float loHz, int rolls, float attack, Rand r, float level)
    {
        var centre = new float[rolls];
        var width = new float[rolls];
        var height = new float[rolls];
        for (int k = 0; k < rolls; k++)
        {
            // Rolls bunch towards the start and shrink with their index.
            centre[k] = len * MathF.Pow((k + r.Range(0.1f, 0.9f)) / rolls, 1.4f);
            width[k] = r.Range(0.25f, 0.9f) * (1f + 0.5f * k / rolls);
            height[k] = r.Range(0.6f, 1f) / (1f + 0.35f * k);
        }
        var brown = new BrownNoise();
        var lpA = default(Biquad);
        var lpB = default(Biquad);
        var body = Biquad.Peak(loHz, 1f, 6f);
        var flick = new Drift(r, 3f);
        int i0 = N(at), n = N(len);
        for (int i = 0; i < n; i++)
        {
            int j = i0 + i;
            if (j >= b.Length) break;
            float t = i / (float)SR, u = t / len;
            float rollEnv = 0f;
            for (int k = 0; k < rolls; k++)
            {
                float x = (t - centre[k]) / width[k];
                rollEnv += height[k] * MathF.Exp(-x * x);
            }
            float e = Smooth(0f, attack, t) * (0.25f * MathF.Exp(-3f * u) + rollEnv) * (1f - Smooth(0.85f, 1f, u))
                    * (0.85f + 0.15f * flick.Next());
            if ((i & 31) == 0)
            {
                // Louder rolls open the filter a little; the whole roll darkens as it goes.
                float cut = hiHz * MathF.Pow(2f * loHz / hiHz, MathF.Pow(u, 0.7f)) * (1f + 0.5f * MathF.Min(1f, rollEnv));
                lpA.SetLowPass(cut, 0.7f);
                lpB.SetLowPass(cut * 1.3f, 0.6f);
            }
            float y = body.Process(lpB.Process(lpA.Process(brown.Next(r))));
            if (j >= 0) b[j] += y * e * level;
        }
    }

    // ------------------------------------------------------------------ water

    /// <summary>
    /// A sea wave: the low roar of the approach, the crash, a fizzing wash of foam and the hiss
    /// and pebble rattle of the backwash, about eight seconds in all.
    /// </summary>
    public static void Wave(float[] b, float at, float level, Rand r)
    {
        float rise = r.Range(1.6f, 2.6f);
        float crash = at + rise;
        float wash = r.Range(2.5f, 3.5f);
        float back = r.Range(1.8f, 2.6f);
        Noise(b, at, rise + 0.6f, t => Smooth(0f, rise, t) * Smooth(0f, rise, t) * (1f - Smooth(rise, rise + 0.6f, t)),
              50f, 450f, 0.9f * level, r, 0.3f, 3f, true);
        Noise(b, crash, wash, t => AD(t, 0.08f, wash * 0.8f), 120f, 5000f, 1.4f * level, r, 0.5f, 12f, true);
        Noise(b, crash + 0.05f, wash, t => Smooth(0f, 0.3f, t) * Decay(t, wash), 2500f, 12000f, 0.25f * level, r, 1f, 40f, false);
        // Foam: small bubbles and ticks thinning out as the wash runs up the beach.
        for (float t = 0f; t < wash; t += r.Poisson(400f * Decay(t, wash) + 20f))
        {
            float fade = Decay(t, wash * 0.9f);
            if (r.Chance(0.5f)) Tick(b, N(crash + t), r.Range(2000f, 9000f), 1f, r.Range(0.0003f, 0.0015f), r.Range(0.01f, 0.04f) * fade * level, r);
            else Bubble(b, N(crash + t), r.Range(0.5f, 2.5f), r.Range(0.01f, 0.03f) * fade * level, r.Range(0.1f, 0.4f));
        }
        // Backwash: a falling hiss and pebbles dragged down the slope.
        float pull = crash + wash * 0.6f;
        NoiseBand(b, pull, back, t => Bell(t / back, 0.3f, 0.6f), t => 3000f - 1500f * t / back, 0.8f, 0.3f * level, r, 0.8f, 20f, false);
        for (float t = r.Poisson(600f); t < back; t += r.Poisson(600f))
        {
            float e = Bell(t / back, 0.25f, 0.6f);
            if (r.Next() > e) continue;
            Tick(b, N(pull + t), r.Range(1500f, 6000f), r.Range(1.5f, 4f), r.Range(0.001f, 0.004f), r.Range(0.01f, 0.05f) * e * level, r);
        }
    }

    /// <summary>
    /// Lake water slapping the shore: a thump, a short churn and bubbles; with
    /// <paramref name="suck"/> the water draws back afterwards through a rising gurgle.
    /// </summary>
    public static void Lap(float[] b, float at, float level, bool suck, Rand r)
    {
        float len = r.Range(0.35f, 0.6f);
        float hz = r.Range(500f, 900f);
        NoiseBand(b, at, len, t => AD(t, 0.03f, len * 0.7f), t => hz * (1f - 0.3f * t / len), 1.2f, 0.5f * level, r, 0.6f, 25f, true);
        Noise(b, at, 0.15f, t => AD(t, 0.005f, 0.1f), 60f, 400f, 0.6f * level, r, 0f, 30f, true);
        Mode(b, N(at), r.Range(90f, 150f), 0.12f, 0.15f * level);
        for (int i = 0, k = 3 + r.Int(5); i < k; i++)
            Bubble(b, N(at + r.Range(0.01f, len * 0.6f)), r.Range(2f, 7f), r.Range(0.02f, 0.08f) * level, r.Range(0.1f, 0.4f));
        if (!suck) return;
        float s = at + len * 0.7f;
        NoiseBand(b, s, 0.35f, t => Bell(t / 0.35f, 0.3f, 0.5f), t => 350f + 900f * t, 2f, 0.25f * level, r, 1f, 15f, false);
        for (int i = 0, k = 3 + r.Int(3); i < k; i++)
            Bubble(b, N(s + 0.05f + 0.06f * i + r.Range(0f, 0.03f)), r.Range(3f, 6f), r.Range(0.03f, 0.07f) * level, r.Range(0.4f, 0.8f));
    }

    /// <summary>
    /// Something hitting water: a slap scaled by <paramref name="impact"/>, a churn of noise and
    /// bubbles over len seconds scaled by <paramref name="body"/>, spray falling back scaled by
    /// <paramref name="spray"/>; <paramref name="bright"/> opens the filters and raises the drops.
    /// </summary>
    public static void Splash(float[] b, float at, float len, float impact, float body, float spray, float bright, Rand r)
    {
        float lp = 2500f + 6000f * bright;
        Noise(b, at, 0.06f, t => AD(t, 0.001f, 0.035f), 300f, lp, 0.9f * impact, r, 0f, 30f, false);
        Mode(b, N(at), r.Range(110f, 190f), 0.06f, 0.35f * impact);
        float c = r.Range(700f, 1200f) * (0.7f + 0.6f * bright);
        NoiseBand(b, at + 0.005f, len, t => Bell(t / len, 0.15f, 0.7f), t => c * (1f + 0.3f * t / len), 0.8f, 0.6f * body, r, 0.9f, 30f, false);
        for (float t = r.Poisson(80f); t < len; t += r.Poisson(80f * body + 10f))
            Bubble(b, N(at + t), r.Range(1.5f, 8f), r.Range(0.04f, 0.15f) * body * Bell(t / len, 0.1f, 0.8f), r.Range(0.1f, 0.4f));
        for (float t = len * 0.3f; t < len * 1.6f; t += r.Poisson(150f * spray + 5f))
        {
            float fade = Decay(t - len * 0.3f, len * 1.3f);
            if (r.Chance(0.5f)) Tick(b, N(at + t), r.Range(2000f, 5000f + 3000f * bright), 1f, r.Range(0.0005f, 0.002f), r.Range(0.03f, 0.1f) * spray * fade, r);
            else Bubble(b, N(at + t), r.Range(0.8f, 3f), r.Range(0.02f, 0.06f) * spray * fade, r.Range(0.1f, 0.5f));
        }
    }

    /// <summary>Water sloshing in a bucket, as MachineKit.Slosh at a time in seconds.</summary>
    public static void Slosh(float[] b, float at, float amp, Rand r) => MachineKit.Slosh(b, N(at), amp, r);

    /// <summary>
    /// A mop wrung out over len seconds: a squelch of low noise, water streaming out as a
    /// trickle band and drips, and a squeak of the twisting cloth.
    /// </summary>
    public static void Wring(float[] b, float at, float len, Rand r)
    {
        Noise(b, at, len, t => Bell(t / len, 0.15f, 0.5f), 150f, 1200f, 0.4f, r, 1.1f, 18f, true);
        float hz = r.Range(1400f, 2200f);
        NoiseBand(b, at + len * 0.15f, len, t => Bell(t / len, 0.2f, 0.6f), t => hz * (1f - 0.2f * t / len), 1.5f, 0.3f, r, 1f, 40f, false);
        for (float t = len * 0.1f; t < len * 1.1f; t += r.Poisson(120f))
            Bubble(b, N(at + t), r.Range(1.2f, 4f), r.Range(0.02f, 0.07f) * Bell(t / (len * 1.1f), 0.15f, 0.5f), r.Range(0.1f, 0.4f));
        int sq = N(at + len * 0.3f);
        if (sq >= 0 && sq < b.Length) MachineKit.Squeak(b, sq, 0.12f, r.Range(500f, 800f), 0.05f, r);
    }

    /// <summary>A mop handle clacking on the bucket rim: two hard contacts and a click.</summary>
    public static void Clack(float[] b, float at, float amp, Rand r)
    {
        int i = N(at);
        MachineKit.Wood(b, i, r.Range(700f, 1000f), amp, 0.05f, r, 1.4f);
        MachineKit.Tick(b, i, r.Range(2500f, 3500f), amp * 0.4f, 0.02f, r);
        MachineKit.Wood(b, i + N(r.Range(0.008f, 0.02f)), r.Range(1100f, 1500f), amp * 0.4f, 0.03f, r, 1.2f);
    }

    // ------------------------------------------------------------------ insects

    /// <summary>
    /// One cricket wing-stroke pulse: a sine at hz under a half-sine envelope of len seconds,
    /// gliding down 1 % as the stroke slows, plus a ring of <paramref name="bleed"/> that carries
    /// on for a few milliseconds after the stroke.
    /// </summary>
    public static void CricketPulse(float[] b, float at, float len, float hz, float level, float bleed)
    {
        int i0 = N(at), n = Math.Max(2, N(len)), m = n + N(0.03f);
        double ph = 0;
        for (int i = 0; i < m; i++)
        {
            int j = i0 + i;
            if (j >= b.Length) break;
            float t = i / (float)SR;
            float e = i < n ? MathF.Sin(MathF.PI * i / n) : 0f;
            float ring = bleed * Smooth(0f, len, t) * (t > len ? MathF.Exp(-(t - len) / 0.006f) : 1f);
            ph += hz * (1f - 0.01f * MathF.Min(1f, t / len)) / SR;
            float th = Tau * (float)(ph - Math.Floor(ph));
            if (j >= 0) b[j] += (level * e * e + ring) * (MathF.Sin(th) + 0.12f * MathF.Sin(2f * th));
        }
    }

    /// <summary>
    /// A cicada singing for len seconds: a tone and band noise at hz chopped by tymbal pulses at
    /// <paramref name="pulseHz"/>, swelling in, and slowing and sagging as it dies away.
    /// </summary>
    public static void Cicada(float[] b, float at, float len, float hz, float pulseHz, float level, Rand r)
    {
        var bp = Biquad.BandPass(hz, 6f);
        var rate = new Drift(r, 0.5f);
        var lvl = new Drift(r, 0.3f);
        float swellIn = MathF.Min(1.2f, len * 0.25f), fadeOut = MathF.Min(1.5f, len * 0.3f);
        double ph = 0, carrier = 0;
        int i0 = N(at), n = N(len);
        for (int i = 0; i < n; i++)
        {
            int j = i0 + i;
            if (j >= b.Length) break;
            float t = i / (float)SR;
            float dying = Smooth(len - fadeOut, len, t);
            float e = Smooth(0f, swellIn, t) * (1f - dying) * (0.85f + 0.15f * lvl.Next());
            ph += pulseHz * (1f + 0.04f * rate.Next()) * (1f - 0.15f * dying) / SR;
            float p = 0.5f + 0.5f * MathF.Cos(Tau * (float)(ph - Math.Floor(ph)));
            p *= p; p *= p;
            carrier += hz * (1f - 0.03f * dying) / SR;
            float tone = MathF.Sin(Tau * (float)(carrier - Math.Floor(carrier)));
            float y = e * p * (0.6f * tone + 1.2f * bp.Process(r.White()));
            if (j >= 0) b[j] += y * level;
        }
    }

    /// <summary>
    /// A grasshopper echeme: <paramref name="count"/> syllables at <paramref name="rate"/> per
    /// second, each len seconds of file-teeth clicks at about hz, growing louder through the call.
    /// </summary>
    public static void Echeme(float[] b, float at, int count, float rate, float len, float hz, float level, Rand r)
    {
        for (int k = 0; k < count; k++)
        {
            float s0 = at + k / rate * (1f + 0.03f * r.White());
            float x = (float)k / count;
            float cres = Smooth(-0.2f, 0.5f, x) * (1f - 0.4f * Smooth(0.8f, 1f, (k + 1f) / count));
            float teeth = r.Range(350f, 600f);
            for (float t = 0f; t < len; t += r.Range(0.8f, 1.2f) / teeth)
                Grain(b, N(s0 + t), hz * r.Range(0.85f, 1.15f), 2.5f, 0.0008f, level * cres * Bell(t / len, 0.3f, 0.5f) * r.Range(0.6f, 1f), r);
        }
    }

    /// <summary>
    /// One wasp for dur seconds: a buzzing wingbeat at hz with falling harmonics, moving about at
    /// <paramref name="moveHz"/>, which with <paramref name="depth"/> swings its pitch (Doppler),
    /// its loudness and its brightness (distance).
    /// </summary>
    public static void Wasp(float[] b, float at, float dur, float hz, float moveHz, float depth, Rand r, float level)
    {
        var move = new Drift(r, moveHz);
        var near = new Drift(r, moveHz * 0.7f);
        var flut = new Drift(r, 25f);
        var body = Biquad.Peak(r.Range(1800f, 2600f), 1.2f, 8f);
        var lp = default(Biquad);
        var hp = Biquad.HighPass(hz * 0.8f);
        var amps = Slope(-1f);
        float fade = MathF.Min(0.4f, dur * 0.2f);
        double ph = 0;
        int i0 = N(at), n = N(dur);
        for (int i = 0; i < n; i++)
        {
            int j = i0 + i;
            if (j >= b.Length) break;
            float t = i / (float)SR;
            float dist = 1f + depth * (1f + near.Next());
            if ((i & 63) == 0) lp.SetLowPass(2500f + 5000f / dist, 0.7f);
            float f = hz * (1f + 0.03f * depth * move.Next() + 0.01f * flut.Next());
            ph += f / SR;
            int K = Math.Clamp((int)(7000f / f), 1, MaxPartials - 1);
            float s = Partials(Tau * (float)(ph - Math.Floor(ph)), K, amps) * 0.3f;
            float e = Smooth(0f, fade, t) * (1f - Smooth(dur - fade, dur, t)) / dist;
            float y = lp.Process(body.Process(hp.Process(s + 0.05f * r.White())));
            if (j >= 0) b[j] += y * e * level;
        }
    }

    // ------------------------------------------------------------------ calls

    /// <summary>
    /// A vocal tract for Voice: formant centres F, bandwidths Bw and gains G, the source tilt in dB
    /// per octave, breath Noise and how sharply it pulses with each cycle (NoiseSharp), pitch
    /// Jitter varying at JitterHz, per-cycle Shimmer, Sub for period doubling (every other cycle
    /// quieter by Sub) and MaxHz, the highest harmonic and breath frequency.
    /// </summary>
    public sealed class Tract
    {
        /// <summary>Formant centre frequencies in Hz.</summary>
        public float[] F = { 800f, 1600f, 2800f };
        /// <summary>Formant bandwidths in Hz.</summary>
        public float[] Bw = { 200f, 300f, 400f };
        /// <summary>Formant gains.</summary>
        public float[] G = { 1f, 0.6f, 0.3f };
        /// <summary>Source slope in dB per octave of harmonic number.</summary>
        public float Tilt = -3f;
        /// <summary>Breath noise level against the voiced source.</summary>
        public float Noise = 0.2f;
        /// <summary>Exponent that gathers the breath noise around each glottal closure.</summary>
        public float NoiseSharp = 2f;
        /// <summary>Relative pitch wander.</summary>
        public float Jitter = 0.01f;
        /// <summary>Rate of the pitch wander.</summary>
        public float JitterHz = 30f;
        /// <summary>Random level change per cycle.</summary>
        public float Shimmer = 0.1f;
        /// <summary>Level drop of every other cycle, which adds a subharmonic roughness.</summary>
        public float Sub;
        /// <summary>Top of the harmonic and breath spectrum.</summary>
        public float MaxHz = 8000f;
    }

    /// <summary>
    /// A voiced call from <paramref name="at"/> for len seconds through a Tract. pitch, env and
    /// open are read at u in [0, 1] over the call: the fundamental in Hz, the level envelope, and
    /// a factor on every formant frequency (the beak or mouth opening).
    /// </summary>
    public static void Voice(float[] b, float at, float len, Func<float, float> pitch, Func<float, float> env,
        Func<float, float> open, Tract tr, Rand r, float level)
    {
        int i0 = N(at), n = N(len);
        if (n <= 0) return;
        int bands = tr.F.Length;
        var bp = new Biquad[bands];
        var jit = new Drift(r, tr.JitterHz);
        var hp = Biquad.HighPass(600f);
        var lp = Biquad.LowPass(tr.MaxHz);
        var amps = Slope(tr.Tilt / 6.0206f);
        // norm[K] sets the voiced source to unit RMS whatever the harmonic count.
        var norm = new float[MaxPartials];
        double sq = 0;
        for (int k = 1; k < MaxPartials; k++) { sq += amps[k] * amps[k]; norm[k] = (float)(1.0 / Math.Sqrt(0.5 * sq)); }
        float top = MathF.Min(tr.MaxHz, SR * 0.45f);
        double ph = 0;
        int cycle = 0;
        float cycleGain = 1f;
        for (int i = 0; i < n; i++)
        {
            int j = i0 + i;
            if (j >= b.Length) break;
            float u = (float)i / n;
            if ((i & 31) == 0)
            {
                float o = open(u);
                for (int k = 0; k < bands; k++)
                {
                    float fc = MathF.Min(tr.F[k] * o, SR * 0.45f);
                    bp[k].SetBandPass(fc, fc / MathF.Max(1f, tr.Bw[k] * o));
                }
            }
            float f = MathF.Max(20f, pitch(u) * (1f + tr.Jitter * jit.Next()));
            double prev = ph;
            ph += f / SR;
            if (Math.Floor(ph) != Math.Floor(prev))
            {
                // A new glottal cycle: fresh shimmer, and every other cycle drops by Sub.
                cycle++;
                cycleGain = (1f + tr.Shimmer * r.White()) * ((cycle & 1) == 1 ? 1f - tr.Sub : 1f);
            }
            float th = Tau * (float)(ph - Math.Floor(ph));
            int K = Math.Clamp((int)(top / f), 1, MaxPartials - 1);
            float voiced = Partials(th, K, amps) * norm[K] * cycleGain;
            float pulse = MathF.Pow(0.5f + 0.5f * MathF.Cos(th), tr.NoiseSharp);
            float breath = lp.Process(hp.Process(r.White())) * (0.3f + 0.7f * pulse);
            float src = voiced + tr.Noise * breath * 1.5f;
            float y = 0f;
            for (int k = 0; k < bands; k++) y += tr.G[k] * bp[k].Process(src);
            if (j >= 0) b[j] += y * env(u) * level;
        }
    }

    /// <summary>
    /// A gull note: the pitch climbs from f0 to fPeak over the first 30 % and falls to fEnd, with
    /// the bill opening towards the middle.
    /// </summary>
    public static void GullNote(float[] b, float at, float len, float f0, float fPeak, float fEnd, float level, Tract tract, Rand r)
    {
        Voice(b, at, len,
            u => u < 0.3f ? Lerp(f0, fPeak, Smooth(0f, 0.3f, u)) : Lerp(fPeak, fEnd, Smooth(0.3f, 1f, u)),
            u => Bell(u, 0.05f, 0.45f),
            u => 0.9f + 0.2f * MathF.Sin(MathF.PI * u),
            tract, r, level);
    }

    /// <summary>
    /// A goat bleat: the pitch and level tremble at <paramref name="rate"/> per second by
    /// <paramref name="depth"/>, the mouth opens early and the pitch sags at the end.
    /// </summary>
    public static void Bleat(float[] b, float at, float len, float pitch, float rate, float depth, Tract tract, Rand r, float level)
    {
        float phase = r.Range(0f, Tau);
        float am = MathF.Min(0.6f, depth * 5f);
        Voice(b, at, len,
            u => pitch * (1f + 0.05f * Smooth(0f, 0.2f, u) - 0.1f * Smooth(0.65f, 1f, u))
                 * (1f + depth * MathF.Sin(Tau * rate * u * len + phase)),
            u => Bell(u, 0.1f, 0.35f) * (1f - am * (0.5f + 0.5f * MathF.Sin(Tau * rate * u * len + phase + 1f))),
            u => 0.9f + 0.15f * Smooth(0f, 0.2f, u) - 0.1f * Smooth(0.6f, 1f, u),
            tract, r, level);
    }

    /// <summary>
    /// An owl hoot: a near-pure tone at pitch with a little breath, rising onto its pitch and
    /// sagging at the end, fading in over <paramref name="attack"/> seconds. With
    /// <paramref name="quaver"/> the second half wavers at about ten times a second.
    /// </summary>
    public static void Hoot(float[] b, float at, float len, float pitch, float attack, float level, float quaver, Rand r)
    {
        int i0 = N(at), n = N(len);
        var breath = Biquad.BandPass(pitch * 2f, 2f);
        var wob = new Drift(r, 5f);
        float qHz = r.Range(8f, 11f);
        float release = MathF.Min(0.3f * len, 0.25f);
        double ph = 0;
        for (int i = 0; i < n; i++)
        {
            int j = i0 + i;
            if (j >= b.Length) break;
            float t = i / (float)SR, u = (float)i / n;
            float q = quaver * Smooth(0.3f, 0.6f, u);
            float w = MathF.Sin(Tau * qHz * t);
            float e = Smooth(0f, attack, t) * (1f - Smooth(len - release, len, t)) * (1f - 0.55f * q * (0.5f + 0.5f * w));
            float f = pitch * (0.93f + 0.07f * Smooth(0f, 0.2f, u) - 0.06f * Smooth(0.6f, 1f, u))
                    * (1f + 0.004f * wob.Next() + 0.01f * q * w);
            ph += f / SR;
            float th = Tau * (float)(ph - Math.Floor(ph));
            float s = MathF.Sin(th) + 0.08f * MathF.Sin(2f * th) + 0.03f * MathF.Sin(3f * th);
            float y = s + 0.15f * breath.Process(r.White());
            if (j >= 0) b[j] += y * e * level;
        }
    }

    /// <summary>A woodpecker's beak on a trunk: a hard wood knock at pitch, a click and a low thump.</summary>
    public static void Peck(float[] b, float at, float pitch, float level, Rand r)
    {
        int i = N(at);
        MachineKit.Wood(b, i, pitch * r.Range(0.97f, 1.03f), level, 0.05f, r, 1.2f);
        Grain(b, i, r.Range(2500f, 4000f), 1.2f, 0.0005f, level * 0.5f, r);
        MachineKit.Ring(b, i, r.Range(120f, 180f), 0.06f, level * 0.3f, 0.001f);
    }

    /// <summary>
    /// A raccoon chittering: six to eleven quick, nasal, upward-squeaking syllables.
    /// </summary>
    public static void Chitter(float[] b, float at, Rand r)
    {
        var tract = new Tract
        {
            F = new[] { 1800f, 3200f, 4800f },
            Bw = new[] { 400f, 600f, 900f },
            G = new[] { 1f, 0.6f, 0.3f },
            Tilt = -4f, Noise = 0.3f, NoiseSharp = 2f, Jitter = 0.03f,
            Shimmer = 0.2f, Sub = 0.1f, MaxHz = 9000f,
        };
        float t = at;
        for (int i = 0, k = 6 + r.Int(6); i < k; i++)
        {
            float len = r.Range(0.025f, 0.045f);
            float f = r.Range(1200f, 2200f);
            Voice(b, t, len, u => f * (1f + 0.3f * u), u => Bell(u, 0.2f, 0.5f), u => 1f, tract, r, r.Range(0.5f, 1f));
            t += len + r.Range(0.015f, 0.04f);
        }
    }

    /// <summary>
    /// Rummaging in a rubbish bag for len seconds: band noise around twice hz and crinkle ticks
    /// above hz, both following a jerky rummaging level.
    /// </summary>
    public static void Rustle(float[] b, float at, float len, float hz, float level, Rand r)
    {
        var drift = new Drift(r, 5f);
        var hp = Biquad.HighPass(hz);
        var bp = Biquad.BandPass(hz * 2f, 0.8f);
        int i0 = N(at), n = Math.Max(1, N(len));
        var env = new float[n];
        for (int i = 0; i < n; i++)
        {
            float d = drift.Next();
            env[i] = Bell((float)i / n, 0.1f, 0.3f) * (0.2f + 0.8f * d * d);
            int j = i0 + i;
            float y = bp.Process(hp.Process(r.White()));
            if (j >= 0 && j < b.Length) b[j] += y * env[i] * level * 0.3f;
        }
        for (float t = r.Poisson(400f); t < len; t += r.Poisson(400f))
        {
            float e = env[Math.Min(n - 1, N(t))];
            if (r.Next() > e) continue;
            Tick(b, N(at + t), hz * MathF.Exp(r.Range(0.3f, 2f)), r.Range(1f, 3f), r.Range(0.0003f, 0.0015f), level * e * r.Range(0.3f, 1f), r);
        }
    }

    /// <summary>Claws scrabbling for len seconds: short scraping strokes, each catching a few times.</summary>
    public static void Scrabble(float[] b, float at, float len, Rand r)
    {
        for (float t = 0f; t < len; t += r.Range(0.05f, 0.12f))
        {
            float sl = r.Range(0.015f, 0.04f);
            float hz = r.Range(2000f, 4500f);
            float a = Bell(t / len, 0.1f, 0.3f) * r.Range(0.3f, 0.8f);
            NoiseBand(b, at + t, sl, x => Bell(x / sl, 0.2f, 0.6f), x => hz, 1.5f, a * 0.4f, r, 1.2f, 200f, false);
            for (int k = 0, m = 2 + r.Int(4); k < m; k++)
                Tick(b, N(at + t + r.Range(0f, sl)), r.Range(3000f, 7000f), 1.5f, 0.0005f, a * 0.3f, r);
        }
    }

    /// <summary>
    /// A metal bin lid knocked off: a ringing hit, then faster and quieter hits as it spins down
    /// and settles.
    /// </summary>
    public static void LidClatter(float[] b, float at, float amp, Rand r)
    {
        float hz = r.Range(260f, 380f);
        float t = at, gap = r.Range(0.1f, 0.16f), a = amp;
        MachineKit.Metal(b, N(t), hz, a, 0.6f, r, 8);
        for (int k = 0, m = 8 + r.Int(6); k < m && gap > 0.012f; k++)
        {
            t += gap;
            gap *= r.Range(0.75f, 0.88f);
            a *= r.Range(0.7f, 0.85f);
            MachineKit.Metal(b, N(t), hz * r.Range(0.98f, 1.02f), a, 0.25f, r, 6);
        }
    }

    // ------------------------------------------------------------------ songbirds

    /// <summary>A reed warbler: a long run of short, scratchy, varied notes with the odd breath.</summary>
    public static void Warbler(float[] b, Rand r, float dur)
    {
        float t = 0.05f, centre = r.Range(3200f, 4200f);
        while (t < dur - 0.05f)
        {
            float len = r.Range(0.025f, 0.07f);
            float f0 = centre * MathF.Exp(r.Range(-0.45f, 0.45f));
            float f1 = f0 * MathF.Exp(r.Range(-0.5f, 0.5f));
            if (r.Chance(0.25f)) Note(b, t, len, f0, f1, r.Range(0.5f, 1f), 0f, r.Range(60f, 110f), r.Range(0.05f, 0.12f));
            else Note(b, t, len, f0, f1, r.Range(0.5f, 1f), r.Range(-0.2f, 0.2f));
            t += len + r.Range(0.004f, 0.03f);
            if (r.Chance(0.08f)) t += r.Range(0.1f, 0.25f);
            centre = Math.Clamp(centre * MathF.Exp(r.Range(-0.1f, 0.1f)), 2500f, 5500f);
        }
    }

    /// <summary>A wren: a few sharp notes, three loud trills at different pitches and a flourish.</summary>
    public static void Wren(float[] b, Rand r)
    {
        float t = 0.05f;
        for (int i = 0, k = 3 + r.Int(3); i < k; i++)
        {
            Note(b, t, 0.035f, r.Range(5500f, 7000f), r.Range(4000f, 5000f), 0.8f);
            t += r.Range(0.06f, 0.08f);
        }
        for (int s = 0; s < 3; s++)
        {
            float f = r.Range(4000f, 7500f), gap = r.Range(0.022f, 0.035f);
            for (int i = 0, k = 8 + r.Int(8); i < k; i++)
            {
                Note(b, t, gap * 0.75f, f * 1.15f, f * 0.85f, r.Range(0.8f, 1f));
                t += gap;
            }
            t += r.Range(0.02f, 0.06f);
        }
        Note(b, t, 0.08f, r.Range(3500f, 4500f), r.Range(6000f, 7500f), 0.9f, 0.1f);
    }

    /// <summary>A chiffchaff: two down-slurred notes, mostly alternating, about three a second.</summary>
    public static void ChiffChaff(float[] b, Rand r, float dur)
    {
        float hi = r.Range(5200f, 6000f), lo = r.Range(4000f, 4600f);
        bool high = r.Chance(0.5f);
        for (float t = 0.05f; t < dur - 0.1f; t += r.Range(0.3f, 0.42f))
        {
            float f = high ? hi : lo;
            Note(b, t, r.Range(0.07f, 0.1f), f * 1.08f, f * 0.82f, high ? 1f : 0.85f, 0.05f);
            if (r.Chance(0.8f)) high = !high;
        }
    }

    /// <summary>A blackbird: a slow fluting phrase of low, bent notes ending in a high twitter.</summary>
    public static void Blackbird(float[] b, Rand r)
    {
        float t = 0.05f, f = r.Range(1700f, 2300f);
        for (int i = 0, k = 4 + r.Int(4); i < k && t < 2.1f; i++)
        {
            float len = r.Range(0.1f, 0.28f);
            float f1 = f * MathF.Exp(r.Range(-0.35f, 0.35f));
            bool trill = r.Chance(0.3f);
            Note(b, t, len, f, f1, r.Range(0.7f, 1f), r.Range(-0.15f, 0.25f), trill ? r.Range(18f, 30f) : 0f, trill ? 0.03f : 0f, 0.2f);
            t += len + r.Range(0.02f, 0.08f);
            f = Math.Clamp(f1 * MathF.Exp(r.Range(-0.25f, 0.25f)), 1400f, 3200f);
        }
        t += 0.05f;
        for (int i = 0, k = 5 + r.Int(6); i < k && t < 2.6f; i++)
        {
            Note(b, t, r.Range(0.015f, 0.035f), r.Range(5000f, 8000f), r.Range(4000f, 7000f), r.Range(0.25f, 0.45f));
            t += r.Range(0.025f, 0.045f);
        }
    }

    /// <summary>A great tit: "tea-cher" pairs, a high note then a lower one, four or five times.</summary>
    public static void GreatTit(float[] b, Rand r)
    {
        float hi = r.Range(5200f, 6200f), lo = r.Range(3300f, 3900f), period = r.Range(0.34f, 0.42f);
        for (int i = 0, k = 4 + r.Int(2); i < k; i++)
        {
            float t = 0.05f + i * period;
            Note(b, t, 0.08f, hi * 1.03f, hi * 0.93f, 1f, 0.02f);
            Note(b, t + period * 0.45f, 0.11f, lo * 1.02f, lo * 0.98f, 0.85f, 0.03f, 0f, 0f, 0.2f);
        }
    }

    /// <summary>A wood pigeon: the five-note coo with the second note stressed.</summary>
    public static void WoodPigeon(float[] b, Rand r)
    {
        float pitch = r.Range(330f, 420f);
        float[] at = { 0.05f, 0.42f, 1f, 1.4f, 1.78f };
        float[] len = { 0.28f, 0.45f, 0.22f, 0.26f, 0.3f };
        float[] lvl = { 0.7f, 1f, 0.65f, 0.75f, 0.7f };
        float[] up = { 1f, 1.06f, 0.98f, 1f, 0.97f };
        for (int i = 0; i < at.Length; i++)
            Hoot(b, at[i] + r.Range(-0.02f, 0.02f), len[i], pitch * up[i], 0.05f, lvl[i] * r.Range(0.9f, 1f), 0f, r);
    }

    /// <summary>A robin: short phrases of thin, quick, varied notes, each phrase at its own pitch.</summary>
    public static void Robin(float[] b, Rand r, float dur)
    {
        float t = 0.05f;
        while (t < dur - 0.2f)
        {
            float centre = r.Range(3000f, 6500f);
            float end = MathF.Min(dur, t + r.Range(0.3f, 0.6f));
            while (t < end)
            {
                float len = r.Range(0.02f, 0.06f);
                float f0 = centre * MathF.Exp(r.Range(-0.3f, 0.3f));
                bool trill = r.Chance(0.2f);
                Note(b, t, len, f0, f0 * MathF.Exp(r.Range(-0.4f, 0.4f)), r.Range(0.4f, 1f), r.Range(-0.2f, 0.3f), trill ? r.Range(80f, 140f) : 0f, trill ? 0.06f : 0f);
                t += len + r.Range(0.005f, 0.025f);
            }
            t += r.Range(0.2f, 0.4f);
        }
    }

    /// <summary>A house sparrow: harsh "cheep" chirps, up-and-down bends, now and then doubled.</summary>
    public static void Sparrow(float[] b, Rand r, float dur)
    {
        for (float t = 0.05f; t < dur - 0.1f; t += r.Range(0.18f, 0.4f))
        {
            float f = r.Range(3000f, 4200f);
            float len = r.Range(0.06f, 0.1f);
            Note(b, t, len, f * 0.85f, f * 0.9f, r.Range(0.6f, 1f), 0.35f, 0f, 0f, 0.5f);
            if (r.Chance(0.3f)) Note(b, t + len + 0.02f, len * 0.7f, f * 0.9f, f * 0.8f, r.Range(0.4f, 0.7f), 0.25f, 0f, 0f, 0.5f);
        }
    }

    /// <summary>A skylark: an unbroken high stream of quick notes and trills.</summary>
    public static void Lark(float[] b, Rand r, float dur)
    {
        float t = 0.05f, centre = r.Range(3500f, 5000f);
        while (t < dur - 0.03f)
        {
            bool trill = r.Chance(0.3f);
            float len = r.Range(0.02f, 0.05f) * (trill ? 2.5f : 1f);
            float f0 = centre * MathF.Exp(r.Range(-0.35f, 0.35f));
            Note(b, t, len, f0, f0 * MathF.Exp(r.Range(-0.3f, 0.3f)), r.Range(0.5f, 1f), r.Range(-0.2f, 0.2f), trill ? r.Range(40f, 70f) : 0f, trill ? 0.08f : 0f);
            t += len + r.Range(0.002f, 0.012f);
            centre = Math.Clamp(centre * MathF.Exp(r.Range(-0.08f, 0.08f)), 2800f, 6000f);
        }
    }

    /// <summary>A chaffinch: three trills, each lower and quicker, then the closing flourish.</summary>
    public static void Finch(float[] b, Rand r)
    {
        float t = 0.05f, f = r.Range(6000f, 7000f), gap = r.Range(0.09f, 0.11f);
        for (int s = 0; s < 3; s++)
        {
            for (int i = 0, k = 4 + r.Int(3); i < k; i++)
            {
                Note(b, t, gap * 0.6f, f * 1.1f, f * 0.8f, 0.55f + 0.15f * s, 0.1f);
                t += gap;
            }
            f *= r.Range(0.72f, 0.8f);
            gap *= 0.8f;
        }
        Note(b, t + 0.02f, 0.12f, r.Range(2600f, 3000f), r.Range(2200f, 2500f), 1f, 0.6f);
        Note(b, t + 0.16f, 0.06f, r.Range(4300f, 4800f), r.Range(2900f, 3300f), 0.6f);
    }

    /// <summary>
    /// One bird note: a sine gliding exponentially from f0 to f1, bowed up by
    /// <paramref name="bend"/> in the middle, optionally trilled, with a little second and third
    /// harmonic set by <paramref name="harm"/>.
    /// </summary>
    private static void Note(float[] b, float at, float len, float f0, float f1, float amp,
        float bend = 0f, float trillHz = 0f, float trillDepth = 0f, float harm = 0.12f)
    {
        int i0 = N(at), n = N(len);
        if (n < 2) return;
        float l0 = MathF.Log(f0), l1 = MathF.Log(f1);
        double ph = 0;
        for (int i = 0; i < n; i++)
        {
            int j = i0 + i;
            if (j >= b.Length) break;
            float u = (float)i / n;
            float f = MathF.Exp(Lerp(l0, l1, u)) * (1f + bend * MathF.Sin(MathF.PI * u));
            if (trillDepth > 0f) f *= 1f + trillDepth * MathF.Sin(Tau * trillHz * i / SR);
            ph += f / SR;
            float th = Tau * (float)(ph - Math.Floor(ph));
            float s = MathF.Sin(th);
            if (2f * f < SR * 0.45f) s += harm * MathF.Sin(2f * th);
            if (3f * f < SR * 0.45f) s += harm * 0.35f * MathF.Sin(3f * th);
            float e = Smooth(0f, 0.12f, u) * (1f - Smooth(0.55f, 1f, u));
            if (j >= 0) b[j] += amp * e * s;
        }
    }

    // ------------------------------------------------------------------ harmonic source

    /// <summary>Harmonic levels k^slope for k = 1 .. MaxPartials - 1 (index 0 unused).</summary>
    private static float[] Slope(float slope)
    {
        var a = new float[MaxPartials];
        for (int k = 1; k < MaxPartials; k++) a[k] = MathF.Pow(k, slope);
        return a;
    }

    /// <summary>
    /// Σ amps[k]·sin(k·th) for k = 1..K, with sin(k·th) from the Chebyshev recurrence
    /// sin(kθ) = 2cosθ·sin((k-1)θ) - sin((k-2)θ), so one sine and one cosine serve every harmonic.
    /// </summary>
    private static float Partials(float th, int K, float[] amps)
    {
        float c2 = 2f * MathF.Cos(th), prev = 0f, cur = MathF.Sin(th), sum = 0f;
        for (int k = 1; k <= K; k++)
        {
            sum += amps[k] * cur;
            float next = c2 * cur - prev;
            prev = cur;
            cur = next;
        }
        return sum;
    }
}
