/*
 * Synthesises campsite people sounds into float buffers. Most generators add into the caller's
 * buffer from a start time rather than overwrite it, so events can be layered; Lp and Hp filter a
 * buffer in place instead. Impacts are a short contact pulse driving decaying two-pole resonators
 * (Ring, Modes) plus filtered noise bursts and ticks, while rubs, zips and creaks shape noise or
 * pulse trains over an event's 0..1 clock. Speech works in two stages: Talk, Phrase, Laugh, Call
 * and Whoop append timed syllables to a Talker's score, then Render turns that score into audio
 * through a glottal source and formant resonators. Voice scales one rendered talker by its
 * speaking time, and Babble sums talkers on decimated buses and interpolates them back up. The
 * impact and noise helpers assume 44.1 kHz, while Render takes its sample rate as a parameter.
 */
using System;
using System.Collections.Generic;
using static CampingManager.Audio.Dsp;

namespace CampingManager.Audio;

/// <summary>
/// The sound of people around the site. Speech is a formant voice driven through the vowel space
/// of a simple syllable grammar, so what comes out is a continuous babble that sounds like a
/// language being spoken. Laughter is a train of breathy syllables, calls and whoops are raised,
/// effortful syllables, and snoring and whistling have their own generators.
///
/// Crowds are built from several talkers at different pitches and tempos, mixed into buses at
/// reduced rates and brought back up to the output rate.
///
/// The clatter of meals shares one set of ring modes: glasses, cutlery on plates, scraping,
/// cups and chairs.
/// </summary>
static class PeopleKit
{
    /// <summary>
    /// Render multiplies each syllable's frication target by this after the syllable's Amp, so a
    /// CAmp of 0.5 at Amp 1 becomes a noise target of 1.75.
    /// </summary>
    const float FricGain = 3.5f;

    // ---------------------------------------------------------------- inharmonic ring modes
    public static readonly float[] PegR = [1f, 1.71f, 2.93f, 4.4f, 6.1f],
        PegA = [1f, 0.6f, 0.5f, 0.3f, 0.2f];
    public static readonly float[] NailR = [1f, 2.76f, 5.4f], NailA = [1f, 0.5f, 0.25f];
    public static readonly float[] HeadR = [1f, 1.47f, 2.09f, 2.6f], HeadA = [1f, 0.7f, 0.5f, 0.3f];
    public static readonly float[] BallR = [1f, 1.53f, 2.07f, 2.49f, 3.12f, 3.71f, 4.33f],
        BallA = [1f, 0.8f, 0.7f, 0.5f, 0.4f, 0.3f, 0.2f];
    public static readonly float[] DoorR = [1f, 1.9f, 2.9f, 4.3f, 6.1f, 8f],
        DoorA = [1f, 0.8f, 0.6f, 0.4f, 0.25f, 0.15f];
    public static readonly float[] LatchR = [1f, 1.86f, 2.7f], LatchA = [1f, 0.6f, 0.35f];
    public static readonly float[] WoodR = [1f, 2.42f, 3.95f, 5.6f, 7.7f],
        WoodA = [1f, 0.6f, 0.38f, 0.22f, 0.12f];
    /// <summary>
    /// Glass takes only these ratios and levels and works out each mode's decay from its ratio.
    /// </summary>
    public static readonly float[] GlassR = [1f, 2.42f, 4.36f, 6.65f, 9.3f],
        GlassA = [1f, 0.55f, 0.32f, 0.16f, 0.08f];
    /// <summary>
    /// PlateR entries 3 and 4 also set the squeal frequencies in Scrape.
    /// </summary>
    public static readonly float[] PlateR = [1f, 1.72f, 2.65f, 3.4f, 4.6f, 5.9f],
        PlateA = [0.7f, 1f, 0.8f, 0.6f, 0.4f, 0.25f];
    public static readonly float[] CupR = [1f, 1.58f, 2.21f, 3.1f, 4.3f],
        CupA = [1f, 0.7f, 0.5f, 0.35f, 0.2f];

    /// <summary>A smooth 0→peak(0..1)→0 swell, for the lifts and fades rubbing is mostly made of.</summary>
    public static float Swell(float x, float peak)
    {
        // Outside the open interval 0..1 the swell is zero. Before the peak it follows Smooth;
        // after it, the remaining fraction is squared. Example: peak 0.35 and x 0.675 give (0.325
        // / 0.65)² = 0.25.
        if (x <= 0f || x >= 1f) return 0f;
        return x < peak ? Smooth(0f, peak, x) : MathF.Pow((1f - x) / (1f - peak), 2f);
    }

    /// <summary>Low-pass in place.</summary>
    public static void Lp(float[] b, float hz, float q = 0.7071f)
    {
        // A new filter is built on each call, so its state starts at zero and nothing carries over
        // from an earlier buffer. The default q of 1/√2 gives a Butterworth response for a
        // second-order section.
        var f = Biquad.LowPass(hz, q);
        for (var i = 0; i < b.Length; i++) b[i] = f.Process(b[i]);
    }

    /// <summary>High-pass in place.</summary>
    public static void Hp(float[] b, float hz, float q = 0.7071f)
    {
        // Same fresh-state rule as Lp.
        var f = Biquad.HighPass(hz, q);
        for (var i = 0; i < b.Length; i++) b[i] = f.Process(b[i]);
    }

    /// <summary>
    /// Early reflections: eight taps at short random delays with decaying gains of random sign,
    /// low-passed and mixed back into the buffer.
    /// </summary>
    public static void Slap(float[] b, float wet, Rand r)
    {
        // d holds each tap's delay in samples and g its signed gain.
        const int K = 8;
        var d = new int[K]; var g = new float[K];
        for (var i = 0; i < K; i++)
        {
            // x puts tap i in its own eighth of 0..1 with a random offset, so the taps stay in
            // time order. With an offset of 0.5, tap 0 sits at 0.0625 and tap 7 at 0.9375.
            var x = (i + r.Range(0.2f, 0.8f)) / K;
            // Delay grows with the square of x, from 7 ms to 70 ms, so the early taps bunch
            // together. x = 0.0625 gives about 7.2 ms and x = 0.9375 about 62 ms.
            d[i] = N(0.007f + 0.063f * x * x);
            // Gain falls as (1 − x)^1.5 and has a random sign. That is 0.42 × 0.908 ≈ 0.38 for the
            // first tap against about 0.0066 for the last.
            g[i] = 0.42f * MathF.Pow(1f - x, 1.5f) * (r.Chance(0.5f) ? 1f : -1f);
        }
        // Echoes are read from this dry copy, so each tap repeats only the original sound. Reading
        // b directly would feed echoes into later echoes.
        var src = (float[])b.Clone();
        // A single low-pass on the summed taps darkens the reflections and leaves the dry signal
        // untouched.
        var lp = Biquad.LowPass(r.Range(3000f, 4500f));
        for (var i = 0; i < b.Length; i++)
        {
            var echo = 0f;
            for (var k = 0; k < K; k++)
                if (i >= d[k])
                    echo += src[i - d[k]] * g[k];
            b[i] += lp.Process(echo) * wet;
        }
    }

    // ------------------------------------------------------------------------ ring + contact
    public static float[] Contact(float ms)
    {
        // T is a quarter of the contact time, in samples at 44.1 kHz, with a floor of 0.02 ms. The
        // kernel w·e^(−w) peaks where w = 1, about T samples in.
        var T = MathF.Max(0.02f, ms) * 0.001f / 4f * 44100f;
        // The pulse is cut after ten time constants, where it has fallen to about 0.1 % of its
        // peak. Example: 0.12 ms gives T ≈ 1.32 and 14 samples, and the 0.02 ms floor gives T ≈
        // 0.22 and 3 samples.
        var n = Math.Max(1, (int)(T * 10f) + 1);
        var e = new float[n];
        var s = 0f;
        for (var i = 0; i < n; i++) { var w = (i + 0.5f) / T; e[i] = w * MathF.Exp(-w); s += e[i]; }
        // Scaling to a unit sum gives every contact length the same total push. A longer contact
        // therefore lowers the peak and carries less high-frequency energy instead of adding
        // level.
        for (var i = 0; i < n; i++) e[i] /= s;
        return e;
    }

    public static void Ring(float[] b, float[] exc, int at, float hz, float t60, float amp)
    {
        // Modes below 20 Hz, above 45 % of 44.1 kHz, or with no decay time add nothing. This keeps
        // the pole angle below Nyquist and the decay factor finite.
        if (hz < 20f || hz > 44100f * 0.45f || t60 <= 0f) return;
        var w = MathF.Tau * hz / 44100f;
        // r is the per-sample pole radius that falls by a factor of 1000 (60 dB) after t60
        // seconds; 6.9078 is ln 1000.
        var r = MathF.Exp(-6.9078f / (t60 * 44100f));
        var a1 = 2f * r * MathF.Cos(w); var a2 = -r * r;
        // This resonator's impulse response is r^n·sin((n+1)w)/sin(w). Multiplying the input by
        // sin(w) therefore makes a unit impulse ring at amplitude amp at any frequency.
        var gn = amp * MathF.Sin(w);
        // Rendering stops 15 % past t60, beyond the −60 dB point, or at the buffer end. A start
        // past the end makes n zero or negative, and nothing is written.
        var n = Math.Min(b.Length - at, exc.Length + N(t60 * 1.15f));
        var y1 = 0f; var y2 = 0f;
        for (var i = 0; i < n; i++)
        {
            var e = i < exc.Length ? exc[i] : 0f;
            var y = gn * e + a1 * y1 + a2 * y2;
            y2 = y1; y1 = y;
            var k = at + i;
            // A negative start is allowed: the resonator still runs through the samples before
            // zero, so the audible part begins mid-ring.
            if (k >= 0) b[k] += y;
        }
    }

    public static void Modes(float[] b, float[] c, int at, float f0, float[] ratios, float[] amps,
        float t60, float tExp, float amp, Rand r, float detune = 0.01f)
    {
        for (var k = 0; k < ratios.Length; k++)
            Ring(b, c, at, f0 * ratios[k] * (1f + detune * r.Gauss()),
                t60 / MathF.Pow(ratios[k], tExp), amp * amps[k] * (r.Chance(0.5f) ? 1f : -1f));
    }

    /// <summary>
    /// A crackle that is a tap and not a sine: a few samples of decaying broadband noise through a
    /// band-pass, followed by the filter's own ring as it decays.
    /// </summary>
    public static void Tick(float[] b, int at, float hz, float q, float t60, float amp, Rand r)
    {
        var f = Biquad.BandPass(hz, q);
        // noiseLen is the number of samples that receive noise; the noise envelope reaches −60 dB
        // at its end.
        var noiseLen = Math.Max(2, N(t60));
        // After the noise stops, the band-pass runs on silence for about three of its decay time
        // constants, q/(π·hz) seconds each, plus 8 samples, capped at 20 ms. Example: 4500 Hz at q
        // 1 gives 9 + 8 = 17 samples.
        var ringOut = Math.Min(N(0.020f), (int)(3f * q * 44100f / (MathF.PI * hz)) + 8);
        // Per-sample decay of the noise. The t60 in samples is floored at 2 so that very short
        // ticks still get a finite factor.
        var r0 = MathF.Exp(-6.9078f / MathF.Max(2f, t60 * 44100f));
        var e = 1f;
        for (var i = 0; i < noiseLen + ringOut; i++)
        {
            var k = at + i;
            // Samples past the end are dropped. Samples before the start still go through the
            // filter but are not written.
            if (k >= b.Length) break;
            var x = 0f;
            if (i < noiseLen)
            {
                x = r.White() * e;
                e *= r0;
            }
            var y = f.Process(x);
            if (k >= 0) b[k] += y * amp;
        }
    }

    /// <summary>A filtered noise burst with a linear attack and an exponential tail.</summary>
    public static void Burst(float[] b, float t0, Biquad f, float attack, float t60, float amp, Rand r)
    {
        var i0 = N(t0);
        var a = Math.Max(1, N(attack));
        // Length covers the attack, 5 % past the −60 dB point, and 4 ms for the filter to ring
        // down.
        var n = a + N(t60 * 1.05f) + N(0.004f);
        var r60 = MathF.Exp(-6.9078f / (t60 * 44100f));
        var e = 1f;
        for (var i = 0; i < n; i++)
        {
            var k = i0 + i;
            if (k >= b.Length) break;
            float env;
            // The level rises linearly over a samples, then decays by r60 per sample. a is at
            // least 1, so a zero attack starts at full level.
            if (i < a) env = (i + 1f) / a;
            else { env = e; e *= r60; }
            var y = f.Process(r.White() * env);
            if (k >= 0) b[k] += y * amp;
        }
    }

    /// <summary>White noise through two filters under an envelope over the event's 0..1 clock.</summary>
    public static void Noise(float[] b, float t0, float len, Func<float, float> env,
        float amp, Rand r, Biquad f1, Biquad f2)
    {
        var i0 = N(t0);
        var n = N(len);
        for (var i = 0; i < n; i++)
        {
            var k = i0 + i;
            if (k >= b.Length) break;
            // env gets i/n, which starts at 0 and approaches 1 without reaching it. f1 and f2 are
            // passed in, so a caller that reuses them carries their state into this event.
            var y = f2.Process(f1.Process(r.White() * env(i / (float)n)));
            if (k >= 0) b[k] += y * amp;
        }
    }

    /// <summary>A thud: a low-Q contact resonance plus a blunt tap, for feet on raised wood and wood on wood.</summary>
    public static void Thud(float[] b, float t0, float hz, float contactMs, float t60, float amp, Rand r)
    {
        var i0 = N(t0);
        // The ring takes the contact pulse at full level. The burst's attack is contactMs
        // converted to seconds and halved, and it has half the decay and half the level.
        Ring(b, Contact(contactMs), i0, hz, t60, amp);
        Burst(b, t0, Biquad.LowPass(hz * 4f), contactMs * 0.0005f, t60 * 0.5f, amp * 0.5f, r);
    }

    /// <summary>Hard wood struck with wood: the five wood modes over a sharp contact.</summary>
    public static void Knock(float[] b, float t0, float f0, float contactMs, float t60, float amp, Rand r)
    {
        var c = Contact(contactMs);
        var i0 = N(t0);
        // Works like Modes with the wood table, 2 % detune and a decay exponent of 0.8. The mode
        // at 2.42 × f0 keeps t60 / 2.42^0.8 ≈ 0.49 of the decay.
        for (var k = 0; k < WoodR.Length; k++)
            Ring(b, c, i0, f0 * WoodR[k] * (1f + 0.02f * r.Gauss()),
                t60 / MathF.Pow(WoodR[k], 0.8f), amp * WoodA[k] * (r.Chance(0.5f) ? 1f : -1f));
        // A noise tap with a 0.3 ms attack and a 6 ms decay, low-passed at 2.5 kHz, marks the
        // moment of contact.
        Burst(b, t0, Biquad.LowPass(2500f), 0.0003f, 0.006f, amp * 0.2f, r);
    }

    /// <summary>A heel strike: four contact rings, the upper two scaled by brightness, and two ticks.</summary>
    public static void Heel(float[] b, float t0, float contactMs, float bright, float amp, Rand r)
    {
        var c = Contact(contactMs);
        var i0 = N(t0);
        // The two lower rings and the lower tick ignore brightness. The upper rings and the high
        // tick scale with bright, so bright 0 leaves only the low body and the low tick.
        Ring(b, c, i0, r.Range(95f, 130f), 0.05f, 0.9f * amp);
        Ring(b, c, i0, r.Range(450f, 700f), 0.03f, 0.6f * amp);
        Ring(b, c, i0, r.Range(1400f, 2200f), 0.018f, 0.45f * amp * bright);
        Ring(b, c, i0, r.Range(2800f, 3800f), 0.012f, 0.3f * amp * bright);
        Tick(b, i0, r.Range(3000f, 5000f), 0.8f, 0.0012f, 1.2f * amp * bright, r);
        Tick(b, i0, r.Range(900f, 1400f), 0.9f, 0.006f, 0.8f * amp, r);
    }

    /// <summary>
    /// Ticks at Poisson-distributed times filling a window, each at a log-uniform pitch between
    /// loHz and hiHz, gated and scaled by the envelope over the window's 0..1 clock.
    /// </summary>
    public static void Crackle(float[] b, float t0, float len, float perSec,
        float loHz, float hiHz, float q, float t60Lo, float t60Hi, float amp, Func<float, float> env,
        Rand r)
    {
        // The log of the band ratio, used to draw log-uniform pitches.
        var lnR = MathF.Log(hiHz / loHz);
        // Each step adds a value from r.Poisson(perSec) to the running time, and ticks continue
        // until that time passes len.
        for (var t = r.Poisson(perSec); t < len; t += r.Poisson(perSec))
        {
            var g = Clamp01(env(t / len));
            // A tick survives with probability g, so the envelope thins the crackle as well as
            // scaling it. At g 0 or below, every tick is dropped.
            if (r.Next() >= g) continue;
            // Log-uniform pitch: with 2500 to 7000 Hz and a draw of 0.5, the pitch is √(2500·7000)
            // ≈ 4183 Hz.
            var f = loHz * MathF.Exp(lnR * r.Next());
            var p = r.Next();
            // Level mixes the envelope (at least 30 %) with a squared random draw, so most ticks
            // are quiet. p = 0.5 gives 0.1 + 0.225 = 0.325 of the scaled level.
            var a = amp * (0.3f + 0.7f * g) * (0.1f + 0.9f * p * p);
            Tick(b, N(t0 + t), f, q, r.Range(t60Lo, t60Hi), a, r);
        }
    }

    /// <summary>
    /// Cloth rubbing: band-limited noise under a swell that peaks at <paramref name="peak"/> of the
    /// event's 0..1 clock, broken up by a slowly drifting gain.
    /// </summary>
    public static void Rustle(float[] b, float t0, float len, float peak,
        float amp, float hpHz, float lpHz, Rand r)
    {
        var i0 = N(t0);
        var n = N(len);
        var f1 = Biquad.HighPass(hpHz); var f2 = Biquad.LowPass(lpHz);
        var sign = new Drift(r, 220f);
        // The loop runs 3 ms past the event on zero input so that the filters decay instead of
        // being cut off.
        for (var i = 0; i < n + N(0.003f); i++)
        {
            var k = i0 + i;
            if (k >= b.Length) break;
            var eI = i < n ? Swell(i / (float)n, peak) : 0f;
            // The drift value is squared and mapped to 0.35 + 1.3·s². The gain dips to 0.35 near
            // zero drift and swells where the drift is large.
            var s = sign.Next(); s = 0.35f + 1.3f * s * s;
            var y = f2.Process(f1.Process(r.White() * eI * s));
            if (k >= 0) b[k] += y * amp;
        }
    }

    /// <summary>
    /// A zip: a band-pass sweeping up (rising) or down over high-passed noise with a drifting gain,
    /// a low rumble underneath, and a crackle of the teeth on top.
    /// </summary>
    public static void Slide(float[] b, float t0, float len, bool rising, float amp, Rand r)
    {
        var i0 = N(t0);
        var n = N(len);
        const float pkB = 0.35f;
        var hp = Biquad.HighPass(600f);
        var bpA = Biquad.BandPass(2000f, 0.6f);
        var lo = Biquad.LowPass(700f);
        var sign = new Drift(r, 300f);
        var f0 = r.Range(1500f, 1900f); var f1 = r.Range(3800f, 4800f);
        for (var i = 0; i < n; i++)
        {
            var k = i0 + i;
            if (k >= b.Length) break;
            var ph = (float)i / n;
            // The band-pass centre is retuned every 16th sample, about 0.36 ms apart. It moves
            // linearly from f0 to f1 for a rising zip and from f1 to f0 for a falling one.
            if ((i & 15) == 0) bpA.SetBandPass(rising ? Lerp(f0, f1, ph) : Lerp(f1, f0, ph), 0.6f);
            var lift = Swell(ph, pkB);
            var s = sign.Next(); s = 0.5f + 0.9f * s * s;
            var w = r.White();
            // One white sample feeds both the swept band and the 700 Hz rumble, so the two layers
            // move together.
            b[k] += (bpA.Process(hp.Process(w)) * s + lo.Process(w) * 0.25f) * lift * amp;
        }
        // The teeth crackle follows the same swell peak as the noise, so the ticks cluster where
        // the zip is loudest.
        Crackle(b, t0, len, 120f, 2500f, 7000f, 2.5f, 0.0004f, 0.001f, 0.25f * amp, x => Swell(x, pkB), r);
    }

    /// <summary>
    /// A garment swished through the air: band-passed noise whose band follows the swing from
    /// loHz to hiHz and back, with a narrow whistle line above it.
    /// </summary>
    public static void Swish(float[] b, float t0, float len, float loHz, float hiHz,
        float amp, float whistle, Rand r)
    {
        var i0 = N(t0);
        var n = N(len);
        var bp = Biquad.BandPass(loHz, 0.8f);
        var whist = Biquad.BandPass(loHz, 9f);
        for (var i = 0; i < n; i++)
        {
            var k = i0 + i;
            if (k >= b.Length) break;
            var ph = (float)i / n;
            // lift is sin²(π·ph^1.3), which peaks at ph ≈ 0.59 rather than at the middle, so the
            // swing builds for longer than it dies away.
            var lift = MathF.Sin(MathF.PI * MathF.Pow(ph, 1.3f)); lift *= lift;
            if ((i & 15) == 0)
            {
                // The band centre follows lift from loHz at the ends to hiHz at the peak, updated
                // every 16 samples. The whistle line sits 1.6 times higher.
                var hz = loHz + (hiHz - loHz) * lift;
                bp.SetBandPass(hz, 0.8f);
                whist.SetBandPass(hz * 1.6f, 9f);
            }
            var w = r.White();
            // The broad band scales with lift² and the whistle with lift³ times whistle, so the
            // narrow line shows only near the top of the swing.
            var y = bp.Process(w) * (lift * lift) + whist.Process(w) * (lift * lift * lift) * whistle;
            if (k >= 0) b[k] += y * amp;
        }
    }

    /// <summary>
    /// A stick-slip creak: pulses at a rate drifting from rate0 to rate1, with jittered periods,
    /// drive a set of resonances.
    /// </summary>
    public static void Creak(float[] b, float t0, float dur, float rate0, float rate1, float[] hz,
        float[] t60, float[] amps, float amp, float jitter, Rand r, float wander = 0.12f, float chatter = 0f)
    {
        var n = N(dur);
        // exc collects the slip pulses and a little noise. It is built first, then every resonance
        // rings from it, so all the resonances share the same stick-slip timing.
        var exc = new float[n];
        var drift = new Drift(r, 9f);
        var chat = new Drift(r, 30f);
        var ph = 0f;
        var period = 1f;
        for (var i = 0; i < n; i++)
        {
            var x = (float)i / n;
            var c = chat.Next();
            // The envelope rises and falls as sin^0.6 over the event. chatter blends in a squared
            // fast drift: chatter 0 leaves the envelope smooth, and 1 makes it follow the drift
            // entirely.
            var env = MathF.Pow(MathF.Sin(MathF.PI * x), 0.6f) * (1f - chatter + chatter * c * c);
            // The rate slides linearly from rate0 to rate1, with a slow wander of up to wander
            // times the drift around it.
            var rate = Lerp(rate0, rate1, x) * (1f + wander * drift.Next());
            ph += rate / 44100f;
            // A pulse fires each time the phase crosses the current period, and the next period is
            // redrawn around 1 with jitter, never below 0.3. Example: 80 slips per second with a
            // period of 1.2 gives a slip after 15 ms.
            if (ph >= period)
            {
                ph -= period;
                period = MathF.Max(0.3f, 1f + jitter * r.Gauss());
                exc[i] += env * (0.55f + 0.45f * r.Next());
            }
            exc[i] += env * 0.04f * r.White();
        }
        var at = N(t0);
        for (var k = 0; k < hz.Length; k++)
            Ring(b, exc, at, hz[k] * (1f + 0.01f * r.Gauss()), t60[k], amp * amps[k]);
    }

    /// <summary>A hand clap: a short noise burst through a body band and a brighter upper band.</summary>
    public static void Clap(float[] b, int at, float hz, float q, float t60, float amp, float bright, Rand r)
    {
        var body = Biquad.BandPass(hz, q);
        var top = Biquad.BandPass(hz * 2.2f, 0.8f);
        // A ten-sample linear attack, then the decay, then 2 ms of zero input for the two
        // band-passes to settle.
        const int attack = 10;
        var decay = N(t60);
        var n = attack + decay + N(0.002f);
        var r60 = MathF.Exp(-6.9078f / (t60 * 44100f));
        var e = 1f;
        for (var i = 0; i < n; i++)
        {
            var k = at + i;
            if (k >= b.Length) break;
            float env;
            if (i < attack) env = (i + 1f) / attack;
            else if (i < attack + decay) { env = e; e *= r60; }
            else env = 0f;
            var x = r.White() * env;
            // The upper band at 2.2 × hz is mixed at 0.35 × bright, so bright 0 leaves only the
            // body band.
            var y = body.Process(x) + top.Process(x) * 0.35f * bright;
            if (k >= 0) b[k] += y * amp;
        }
    }

    /// <summary>The glass modes, each doubled by a slightly detuned twin for the beating of real glass.</summary>
    public static void Glass(float[] b, float[] c, int at, float f, float t60, float amp, Rand r)
    {
        for (var k = 0; k < GlassR.Length; k++)
        {
            var hz = f * GlassR[k] * (1f + 0.004f * r.Gauss());
            // Higher modes decay sooner because t60 is divided by ratio^0.7. The 9.3 × mode lasts
            // about 0.21 of the fundamental's time.
            var t = t60 / MathF.Pow(GlassR[k], 0.7f);
            Ring(b, c, at, hz, t, amp * GlassA[k]);
            // The twin sits 0.1 % to 0.4 % higher, at 60 % level and with the same decay. On a
            // 2000 Hz mode that gives 2 to 8 Hz of beating.
            Ring(b, c, at, hz * (1f + r.Range(0.001f, 0.004f)), t, amp * GlassA[k] * 0.6f);
        }
    }

    /// <summary>Glasses touching: kind 0 two wine glasses, kind 1 two small glasses, otherwise a double knock on wood with glass.</summary>
    public static void Clink(float[] b, float t, float amp, int kind, Rand r)
    {
        var at = N(t);
        if (kind == 0)
        {
            var c = Contact(0.08f);
            var f1 = r.Range(760f, 980f);
            // The second glass is 4 % to 13 % above the first, so the two are heard as separate
            // glasses.
            var f2 = f1 * r.Range(1.04f, 1.13f);
            Glass(b, c, at, f1, 0.6f, amp, r);
            Glass(b, c, at, f2, 0.55f, amp * r.Range(0.6f, 0.9f), r);
            Tick(b, at, r.Range(5000f, 7000f), 1f, 0.0008f, amp * 0.8f, r);
            return;
        }
        if (kind == 1)
        {
            var c = Contact(0.12f);
            var f1 = r.Range(1700f, 2300f);
            var f2 = f1 * r.Range(1.05f, 1.2f);
            Glass(b, c, at, f1, 0.22f, amp, r);
            Glass(b, c, at, f2, 0.2f, amp * 0.8f, r);
            // Under the two small glasses, a short low ring on a softer half-millisecond contact.
            Ring(b, Contact(0.5f), at, r.Range(550f, 750f), 0.03f, amp * 0.5f);
            Tick(b, at, 4500f, 1f, 0.001f, amp * 0.8f, r);
            return;
        }
        // Any other kind gives two knocks 12 to 25 ms apart, the first at 60 % level. Each knock
        // is paired with a brief glass ring at the same offset.
        var gap = r.Range(0.012f, 0.025f);
        for (var j = 0; j < 2; j++)
        {
            var w = j == 0 ? 0.6f : 1f;
            Knock(b, t + j * gap, r.Range(170f, 240f), 0.5f, 0.08f, amp * w, r);
            Glass(b, Contact(0.25f), at + N(j * gap), r.Range(1500f, 2200f), 0.07f, amp * 0.5f * w, r);
        }
    }

    /// <summary>Cutlery on a plate: the plate's modes, the metal's own ring and a tick.</summary>
    public static void CutleryTap(float[] b, float t, float plate, float amp, Rand r)
    {
        var at = N(t);
        var c = Contact(0.12f);
        // The plate pitch varies by ±2 % per tap and decays over 0.22–0.3 s, shorter for higher
        // modes as ratio^0.5. The metal's own ring uses NailR around 2.7–3.2 kHz with an 80 ms
        // decay.
        Modes(b, c, at, plate * r.Range(0.98f, 1.02f), PlateR, PlateA, r.Range(0.22f, 0.3f), 0.5f, amp, r, 0.005f);
        Modes(b, c, at, r.Range(2700f, 3200f), NailR, NailA, 0.08f, 0.5f, amp * 0.5f, r, 0.01f);
        Tick(b, at, r.Range(4000f, 6000f), 1f, 0.0007f, amp * 0.8f, r);
    }

    /// <summary>Cutlery scraped across a plate: dense random impulses into the plate modes, hiss and a squeal.</summary>
    public static void Scrape(float[] b, float t0, float len, float plate, float amp, Rand r)
    {
        var i0 = N(t0);
        var n = N(len);
        var exc = new float[n];
        // Impulses are spaced by draws from r.Poisson(900f). Each is shaped by sin^0.7 across the
        // stroke and has a random size and sign.
        for (var t = r.Poisson(900f); t < len; t += r.Poisson(900f))
        {
            var x = t / len;
            // The index is clamped to n − 1 so that a time just under len cannot land past the
            // array.
            exc[Math.Min(n - 1, N(t))] += MathF.Pow(MathF.Sin(MathF.PI * x), 0.7f) * r.Range(0.2f, 1f) * (r.Chance(0.5f) ? 1f : -1f);
        }
        for (var k = 0; k < PlateR.Length; k++)
            Ring(b, exc, i0, plate * PlateR[k] * (1f + 0.005f * r.Gauss()),
                0.08f / MathF.Pow(PlateR[k], 0.4f), amp * PlateA[k] * 0.25f);
        // The hiss uses the same sin^0.7 envelope as the impulses.
        Noise(b, t0, len, x => MathF.Pow(MathF.Sin(MathF.PI * x), 0.7f), amp * 0.12f, r,
            Biquad.BandPass(r.Range(2500f, 4000f), 1.2f), Biquad.HighPass(1000f));
        // A squeal over the middle 60 % of the stroke: a Creak at 900 to 1500 slips per second
        // driving plate modes 3 and 4.
        Creak(b, t0 + len * 0.2f, len * 0.6f, r.Range(900f, 1300f), r.Range(1000f, 1500f),
            [plate * PlateR[3], plate * PlateR[4]], [0.03f, 0.025f], [1f, 0.6f], amp * 0.05f, 0.3f, r);
    }

    /// <summary>Two to four cutlery taps on the same plate in quick succession.</summary>
    public static void PlateClatter(float[] b, float t, float amp, Rand r)
    {
        // Every tap in the clatter shares this plate pitch.
        var plate = r.Range(1000f, 1300f);
        var n = 2 + r.Int(3);
        for (var i = 0; i < n; i++)
        {
            CutleryTap(b, t, plate, amp * r.Range(0.4f, 1f), r);
            // Taps follow each other 40 to 150 ms apart.
            t += r.Range(0.04f, 0.15f);
        }
    }

    /// <summary>A chair dragged over the ground: a low creak and scraping noise.</summary>
    public static void ChairScrape(float[] b, float t, float amp, Rand r)
    {
        var len = r.Range(0.25f, 0.4f);
        // Stick-slip starting at 60–90 slips per second and ending at 90–130, with 40 % period
        // jitter, through three resonances that decay faster as they rise.
        Creak(b, t, len, r.Range(60f, 90f), r.Range(90f, 130f),
            [r.Range(450f, 600f), r.Range(1200f, 1500f), r.Range(2500f, 3000f)],
            [0.04f, 0.03f, 0.02f], [1f, 0.7f, 0.4f], amp, 0.4f, r);
        // Hiss with an envelope close to the creak's own sin^0.6 shape.
        Noise(b, t, len, x => MathF.Pow(MathF.Sin(MathF.PI * x), 0.6f), amp * 0.15f, r,
            Biquad.BandPass(2500f, 0.8f), Biquad.HighPass(600f));
    }

    /// <summary>A cup set down (with the table's thud) or knocked on its side.</summary>
    public static void CupHit(float[] b, float t, float cup, float amp, bool side, Rand r)
    {
        var at = N(t);
        var c = Contact(side ? 0.25f : 0.35f);
        // Knocked on its side, the cup sounds 35 % higher and has a shorter contact. Set down, it
        // gets the table thud instead.
        Modes(b, c, at, side ? cup * 1.35f : cup, CupR, CupA, 0.07f, 0.6f, amp, r, 0.015f);
        Ring(b, c, at, r.Range(780f, 900f), 0.06f, amp * 0.5f);
        if (!side)
            Thud(b, t, r.Range(110f, 150f), 1.5f, 0.03f, amp * 0.6f, r);
        Tick(b, at, 4500f, 1f, 0.0007f, amp * 0.5f, r);
    }

    /// <summary>
    /// One snoring breath: noise and a fluttering soft-palate pulse train through three formants
    /// and a nasal resonance, with an inhale or exhale envelope.
    /// </summary>
    public static void SnoreBreath(float[] b, float t0, float dur, float flutter, float strength,
        bool inhale, float amp, Rand r)
    {
        var i0 = N(t0);
        var n = N(dur);
        // Three formants in series plus a nasal resonance in parallel. The inhale bands are
        // narrower, and the inhale sits lower in F1, than the exhale.
        var f1 = new Reso(); var f2 = new Reso(); var f3 = new Reso(); var nasal = new Reso();
        const float sr = 44100f;
        if (inhale)
        {
            f1.Set(r.Range(420f, 560f), 160f, sr);
            f2.Set(r.Range(1050f, 1350f), 220f, sr);
            f3.Set(r.Range(2300f, 2700f), 300f, sr);
        }
        else
        {
            f1.Set(r.Range(550f, 700f), 200f, sr);
            f2.Set(r.Range(1100f, 1300f), 250f, sr);
            f3.Set(2500f, 350f, sr);
        }
        nasal.Set(r.Range(240f, 300f), 90f, sr);
        var wobble = new Drift(r, 2.5f);
        var body = new OnePole(700f);
        var ph = 0f;
        var gain = 1f;
        var open = r.Range(0.35f, 0.5f);
        // The loop stops at the buffer end. Samples before zero are processed but not written.
        for (var i = 0; i < n && i0 + i < b.Length; i++)
        {
            var x = (float)i / n;
            // The inhale swells over the first 30 % and fades over the last 28 %. The exhale comes
            // in over 12 % and then falls as (1 − x)^1.4.
            var env = inhale
                ? Smooth(0f, 0.3f, x) * (1f - Smooth(0.72f, 1f, x))
                : Smooth(0f, 0.12f, x) * MathF.Pow(1f - x, 1.4f);
            // The flutter runs at 85 % of its rate when quiet and 110 % at full envelope, with a 7
            // % wobble.
            var rate = flutter * (0.85f + 0.25f * env) * (1f + 0.07f * wobble.Next());
            ph += rate / sr;
            // At each cycle wrap the pulse gain is redrawn, and the open fraction takes a random
            // step clamped to 0.3..0.55.
            if (ph >= 1f)
            {
                ph--;
                gain = MathF.Max(0.3f, 1f + 0.25f * r.Gauss());
                open = Math.Clamp(open + 0.04f * r.Gauss(), 0.3f, 0.55f);
            }
            // The pulse is a half sine over the open fraction and zero for the rest of the cycle.
            // Cubing it narrows the peaks.
            var s = ph < open ? MathF.Sin(MathF.PI * ph / open) : 0f;
            s = s * s * s * gain;
            // Palate modulation starts once the envelope passes 0.15 and is full by 0.6, scaled by
            // strength, so the quiet edges of a breath are plain air.
            var depth = strength * Smooth(0.15f, 0.6f, env);
            // At depth 1 the breath noise is gated fully by the pulse; at depth 0 it follows the
            // envelope alone.
            var a = env * (1f - depth + depth * s);
            // The low-passed pulse itself is added as a direct body component, weighted by depth
            // and envelope.
            var src = r.White() * a * 0.6f + body.Process(s) * depth * env * 2.5f;
            var y = f3.Process(f2.Process(f1.Process(src))) + nasal.Process(src) * 0.6f;
            if (i0 + i >= 0) b[i0 + i] += y * amp;
        }
    }

    /// <summary>A whistled note: a sine scooping up to pitch, drooping at the end, with a breathy band of noise.</summary>
    public static void Whistle(float[] b, float t0, float f, float len, float amp, Rand r)
    {
        var i0 = N(t0);
        var n = N(len);
        var drift = new Drift(r, 9f);
        // The air band stays at f and does not follow the glide.
        var air = Biquad.BandPass(f, 6f);
        var ph = 0f;
        var rise = r.Range(0f, 0.08f);
        for (var i = 0; i < n; i++)
        {
            var k = i0 + i;
            if (k >= b.Length) break;
            var x = (float)i / n;
            // Pitch starts at 78 % of f and reaches f after 12 % of the note. rise adds up to 8 %
            // more across the note, the last 15 % droops by 20 %, and the drift adds ±1.2 %.
            // Example: at x = 0.5 with rise 0.04 the pitch is f × 1.02.
            var hz = f * (0.78f + 0.22f * Smooth(0f, 0.12f, x)) * (1f + rise * x)
                * (1f - 0.2f * Smooth(0.85f, 1f, x)) * (1f + 0.012f * drift.Next());
            ph += hz / 44100f;
            if (ph > 1f) ph--;
            // A 6 % fade-in and a 20 % fade-out over the note.
            var env = Smooth(0f, 0.06f, x) * (1f - Smooth(0.8f, 1f, x));
            var tone = MathF.Sin(MathF.Tau * ph) + 0.08f * MathF.Sin(2f * MathF.Tau * ph);
            if (k >= 0) b[k] += (tone + air.Process(r.White()) * 0.4f) * env * amp;
        }
    }

    // ------------------------------------------------------------------------ voices

    static int Pick(Rand r, float[] w)
    {
        var sum = 0f;
        foreach (var x in w) sum += x;
        // Weighted draw. Example: weights [0.2, 0.5, 0.3] with u = 0.6 leave 0.4 after the first
        // weight and −0.1 after the second, so index 1 is picked.
        var u = r.Next() * sum;
        for (var i = 0; i < w.Length; i++)
        {
            u -= w[i];
            if (u < 0f) return i;
        }
        // Reached only if rounding leaves u at or above zero after all the weights.
        return w.Length - 1;
    }

    /// <summary>A random kind of person: 2 (a child) with the given share, else 0 or 1 evenly.</summary>
    public static int Kind(Rand r, float childShare)
    {
        if (r.Chance(childShare)) return 2;
        return r.Chance(0.5f) ? 0 : 1;
    }

    public static Talker Person(Rand r, int kind)
    {
        var tk = new Talker();
        // Kinds other than 0 and 1 all take the highest pitch and formant ranges.
        if (kind == 0)
        {
            tk.F0 = r.Range(92f, 140f);
            tk.Fs = r.Range(0.95f, 1.05f);
            tk.Breath = r.Range(0.02f, 0.06f);
        }
        else if (kind == 1)
        {
            tk.F0 = r.Range(170f, 245f);
            tk.Fs = r.Range(1.12f, 1.22f);
            tk.Breath = r.Range(0.05f, 0.12f);
        }
        else
        {
            tk.F0 = r.Range(240f, 320f);
            tk.Fs = r.Range(1.3f, 1.4f);
            tk.Breath = r.Range(0.04f, 0.1f);
        }
        tk.Tilt = r.Range(1800f, 3200f);
        tk.Rate = r.Range(4.2f, 6f);
        // Kinds other than 0 get a 20 % wider pitch range.
        tk.Range = r.Range(0.12f, 0.26f) * (kind == 0 ? 1f : 1.2f);
        tk.Jitter = r.Range(0.006f, 0.014f);
        tk.Shimmer = r.Range(0.04f, 0.09f);
        return tk;
    }

    /// <summary>A new person already talking, from a little before zero until <paramref name="until"/>.</summary>
    public static Talker Chat(Rand r, int kind, float until, float pause, float anim, float laughP,
        float callP, float[] laughAt = null)
    {
        var tk = Person(r, kind);
        // Talking starts 0.5 to 4 s before zero so the person is already mid-flow at time zero.
        // Voice clamps the part before zero away.
        Talk(tk, r, -r.Range(0.5f, 4f), until, pause, anim, laughP, callP, laughAt);
        return tk;
    }

    /// <summary>
    /// Fills the score from t to t1 with phrases, laughs and calls separated by pauses. Laughs
    /// listed in <paramref name="laughAt"/> are hit on time: a phrase that would run into one is
    /// cut short.
    /// </summary>
    public static void Talk(Talker tk, Rand r, float t, float t1, float pause, float anim,
        float laughP, float callP, float[] laughAt = null)
    {
        // li indexes laughAt, which must be in ascending order because li only ever moves forward.
        var li = 0;
        while (t < t1)
        {
            while (laughAt != null && li < laughAt.Length && laughAt[li] < t - 0.3f) li++;
            var next = laughAt != null && li < laughAt.Length ? laughAt[li] : float.MaxValue;
            var n = 2 + r.Int(11);
            // A phrase of n syllables is estimated at n / Rate × 1.1 seconds. Example: Rate 5 and
            // n 6 give 1.32 s, so at t = 10 with a laugh due at 11 the phrase would overrun 10.9
            // and is cut.
            if (t + n / tk.Rate * 1.1f > next - 0.1f)
            {
                // The number of syllables that end by 0.15 s before the laugh; in the example,
                // (int)(0.85 × 5 / 1.1) = 3. Fewer than two means no phrase at all.
                var fit = (int)((next - 0.15f - t) * tk.Rate / 1.1f);
                if (fit >= 2) t = Phrase(tk, r, t, fit, anim, 1f);
                // The laugh starts at least 50 ms after the cut phrase and 0 to 250 ms after its
                // scheduled time.
                t = MathF.Max(t + 0.05f, next + r.Range(0f, 0.25f));
                t = Laugh(tk, r, t, r.Range(0.8f, 1.2f)) + r.Range(0.2f, 0.8f);
                li++;
            }
            else
            {
                var u = r.Next();
                if (u < laughP) t = Laugh(tk, r, t, r.Range(0.6f, 1f));
                else if (u < laughP + callP) t = Call(tk, r, t, r.Range(1.3f, 1.7f));
                else t = Phrase(tk, r, t, n, anim, 1f);
                // The pause is capped at the next scheduled laugh but never moves t backwards.
                // With no laughs, next is float.MaxValue and the full pause is taken.
                t = MathF.Min(t + pause * (0.15f + r.Poisson(1f)), MathF.Max(t, next));
            }
        }
    }

    /// <summary>A phrase of n syllables on a falling pitch line, sometimes rising at the end like a question.</summary>
    public static float Phrase(Talker tk, Rand r, float t, int n, float anim, float level = 1f)
    {
        // Only the top of the pitch line scales with anim. The bottom falls 30 % to 60 % of the
        // range below the talker's base.
        var top = 1f + tk.Range * r.Range(0.3f, 0.7f) * anim;
        var bottom = 1f - tk.Range * r.Range(0.3f, 0.6f);
        var question = r.Chance(0.12f);
        // Phrases louder than level 1.2 carry effort 0.7, which Render uses to raise F1 and
        // brighten the source.
        var effort = level > 1.2f ? 0.7f : 0f;
        for (var i = 0; i < n; i++)
        {
            var stressed = r.Chance(0.33f);
            var last = i == n - 1;
            var s = new Syl { T = t };
            s.C1 = Pick(r, OnsetW);
            s.V = Pick(r, VowW);
            s.V2 = r.Chance(0.18f) ? Pick(r, VowW) : s.V;
            // A coda is more likely on the last syllable. 0 means no coda.
            s.C2 = r.Chance(last ? 0.5f : 0.35f) ? Codas[Pick(r, CodaW)] : 0;
            // At Rate 5 the base is 0.2 s, stretched ×1.25 when stressed, ×0.9 when not, and ×1.4
            // on the last syllable, with a random ±30 %.
            var len = 1f / tk.Rate * r.Range(0.7f, 1.3f) * (stressed ? 1.25f : 0.9f) * (last ? 1.4f : 1f);
            s.On = s.C1 == 0 ? 0f : CDur[s.C1] * r.Range(0.75f, 1.25f);
            s.Co = s.C2 == 0 ? 0f : CDur[s.C2] * r.Range(0.6f, 1f);
            // The vowel gets whatever the consonants leave, but never less than 45 ms.
            s.Vo = MathF.Max(0.045f, len - s.On - s.Co);
            // Pitch falls linearly from top to bottom across the phrase, and each syllable glides
            // over its own slice of that line.
            s.P0 = Lerp(top, bottom, (float)i / n);
            s.P1 = Lerp(top, bottom, (i + 1f) / n);
            // A question raises the end pitch of the last two syllables by 1.3 × Range.
            if (question && i >= n - 2) s.P1 *= 1f + tk.Range * 1.3f;
            // Stressed syllables get a pitch hump scaled by anim; the others get a tiny random
            // one.
            s.Bump = stressed ? tk.Range * r.Range(0.4f, 1.1f) * anim : r.Range(-0.03f, 0.03f);
            s.Amp = level * (stressed ? 1f : r.Range(0.6f, 0.85f)) * (last ? 0.8f : 1f);
            s.Effort = effort;
            s.Fall = last ? r.Range(0.04f, 0.08f) : 0f;
            tk.Score.Add(s);
            // The next syllable starts at this one's End, which is T + On + Vo + Co.
            t = s.End;
            if (!last && r.Chance(0.12f)) t += r.Range(0.02f, 0.09f);
        }
        return t;
    }

    /// <summary>A laugh: a train of breathy "ha" syllables slowing and falling, sometimes with an in-breath after.</summary>
    public static float Laugh(Talker tk, Rand r, float t, float strength)
    {
        var n = 3 + r.Int(6);
        var pitch = r.Range(1.3f, 1.75f);
        var step = r.Range(0.16f, 0.22f);
        var v = r.Pick(LaughVowels);
        for (var i = 0; i < n; i++)
        {
            // x runs from 0 to 1 across the syllables. The denominator is floored at 1 so that a
            // single syllable does not divide by zero.
            var x = (float)i / Math.Max(1, n - 1);
            // A 12 % lift peaks a quarter of the way through and is gone by the middle, on top of
            // a 20 % fall across the laugh.
            var p = pitch * (1f + 0.12f * MathF.Sin(MathF.PI * MathF.Min(1f, x * 2f))) * (1f - 0.2f * x);
            // Each "ha" step lengthens by up to 25 % towards the end.
            var len = step * (1f + 0.25f * x) * r.Range(0.92f, 1.08f);
            // C1 18 is the entry that CKind marks as aspiration, so each "ha" opens with breath.
            // On + Vo fill 70 % to 92 % of the step, and t advances by the whole step, which
            // leaves a silence before the next "ha".
            tk.Score.Add(new Syl
            {
                T = t, C1 = 18, V = v, V2 = v,
                On = len * r.Range(0.3f, 0.4f),
                Vo = len * r.Range(0.4f, 0.52f),
                P0 = p, P1 = p * r.Range(0.85f, 0.94f),
                Bump = 0.04f,
                Amp = strength * (1f - 0.45f * x) * r.Range(0.8f, 1.1f),
                Breath = r.Range(0.3f, 0.6f),
                Effort = 0.4f, Fall = 0.03f,
            });
            t += len;
        }
        // The in-breath's Mute 1 silences voicing in Render, leaving breath noise through formants
        // gliding from vowel 0 to vowel 12. t advances 0.4 s to cover it.
        if (r.Chance(0.4f))
        {
            tk.Score.Add(new Syl
            {
                T = t + 0.05f, V = 0, V2 = 12, Vo = r.Range(0.18f, 0.3f), P0 = 1f, P1 = 1f,
                Amp = strength * 0.5f, Breath = 0.8f, Mute = 1f, Fall = 0.08f,
            });
            t += 0.4f;
        }
        return t;
    }

    /// <summary>A call across the site: one or two loud syllables, the last one long and falling.</summary>
    public static float Call(Talker tk, Rand r, float t, float level)
    {
        var n = 1 + r.Int(2);
        for (var i = 0; i < n; i++)
        {
            var last = i == n - 1;
            var s = new Syl
            {
                T = t, C1 = r.Pick(CallOnsets), V = r.Pick(CallVowels), Effort = 1f, Amp = level, Breath = 0.08f,
            };
            // A fixed 60 ms onset, or none when the drawn onset is 0.
            s.On = s.C1 == 0 ? 0f : 0.06f;
            s.Vo = last ? r.Range(0.28f, 0.5f) : r.Range(0.12f, 0.18f);
            // Half the time the last syllable glides to vowel 0.
            s.V2 = last && r.Chance(0.5f) ? 0 : s.V;
            // Earlier syllables rise from 1.45 to 1.6 × F0; the last falls from 1.75 to 1.3 with a
            // hump.
            s.P0 = last ? 1.75f : 1.45f;
            s.P1 = last ? 1.3f : 1.6f;
            s.Bump = last ? 0.1f : 0f;
            s.Fall = last ? 0.12f : 0f;
            tk.Score.Add(s);
            t = s.End + 0.02f;
        }
        return t;
    }

    /// <summary>A single high, gliding whoop of the given length.</summary>
    public static float Whoop(Talker tk, Rand r, float t, float level, float len)
    {
        // One of two fixed onset and vowel-glide pairs, 55 % to 45 %, with a strong pitch hump and
        // the last 30 % fading.
        var w = r.Chance(0.55f);
        var s = new Syl
        {
            T = t, C1 = w ? 16 : 17, V = w ? 9 : 3, V2 = w ? 7 : 5, On = 0.05f, Vo = len,
            Effort = 1f, Amp = level, Breath = 0.15f,
            P0 = r.Range(1.4f, 1.7f), P1 = r.Range(1.3f, 1.6f), Bump = r.Range(0.35f, 0.6f),
            Fall = len * 0.3f,
        };
        tk.Score.Add(s);
        return s.End;
    }

    /// <summary>
    /// Polynomial correction for the sawtooth's reset. Within one increment dt on either side of
    /// the wrap it returns a quadratic that, subtracted from 2·phase − 1, rounds off the jump and
    /// cuts aliasing. Example: t = 0.5·dt after the wrap gives 1 − 0.25 − 1 = −0.25.
    /// </summary>
    static float PolyBlep(float t, float dt)
    {
        if (t < dt)
        {
            t /= dt;
            return t + t - t * t - 1f;
        }
        if (t > 1f - dt)
        {
            t = (t - 1f) / dt;
            return t * t + t + t + 1f;
        }
        return 0f;
    }

    /// <summary>
    /// Sets targets for one control block of a consonant. x is the 0..1 position within it, coda
    /// says whether it closes a syllable, and v1..v3 are the neighbouring vowel's formants. Render
    /// passes tV, tA and tN in as zero. nHz and nQ keep their last values when a branch does not
    /// set them, so frication stays on its last band while it fades.
    /// </summary>
    static void Consonant(int c, float x, bool coda, float v1, float v2, float v3,
        ref float tV, ref float tA, ref float tN, ref float nHz, ref float nQ,
        ref float f1, ref float f2, ref float f3)
    {
        var c1 = CF[c, 0];
        var c2 = CF[c, 1];
        var c3 = CF[c, 2];
        switch (CKind[c])
        {
            // An onset stop is a closure with a voice bar at CVoice, a burst of band noise from 60
            // % to 72 % of its length, then a transition into the vowel.
            case 1: // stop
                f1 = c1;
                f2 = Lerp(c2, v2, 0.35f);
                f3 = Lerp(c3, v3, 0.35f);
                if (!coda)
                {
                    if (x < 0.6f) { tV = CVoice[c]; return; }
                    if (x < 0.72f)
                    {
                        tN = CAmp[c]; nHz = CHz[c]; nQ = CQ[c];
                        tV = CVoice[c] * 2f;
                        return;
                    }
                    f1 = Lerp(c1, v1, 0.5f);
                    f2 = Lerp(c2, v2, 0.6f);
                    f3 = Lerp(c3, v3, 0.6f);
                    // A voiced stop releases into voicing at 0.7; an unvoiced one releases into
                    // aspiration with a quarter-strength burst.
                    if (CVoiced[c]) { tV = 0.7f; return; }
                    tA = 0.45f;
                    tN = CAmp[c] * 0.25f; nHz = CHz[c]; nQ = CQ[c];
                    return;
                }
                // A coda stop first moves the formants halfway towards the consonant while still
                // voiced, closes until 85 %, then releases weak noise.
                if (x < 0.3f)
                {
                    tV = 0.6f;
                    f1 = Lerp(v1, c1, 0.5f);
                    f2 = Lerp(v2, c2, 0.5f);
                    f3 = Lerp(v3, c3, 0.5f);
                    return;
                }
                if (x < 0.85f) { tV = CVoice[c]; return; }
                tN = CAmp[c] * 0.4f; nHz = CHz[c]; nQ = CQ[c];
                return;
            case 2: // fricative
                // Frication fades in over the first 20 % and out over the last 20 %; F2 leans 30 %
                // towards the vowel.
                var env = Smooth(0f, 0.2f, x) * (1f - Smooth(0.8f, 1f, x));
                tN = CAmp[c] * env; nHz = CHz[c]; nQ = CQ[c];
                tV = CVoice[c];
                f1 = c1;
                f2 = Lerp(c2, v2, 0.3f);
                f3 = c3;
                return;
            case 3: // sonorant
                tV = CVoice[c];
                f1 = c1; f2 = c2; f3 = c3;
                return;
            case 4: // aspiration
                // Breath rises over the first 30 % on the vowel's own formants, so the aspiration
                // takes the colour of the vowel that follows.
                tA = 0.55f * Smooth(0f, 0.3f, x);
                f1 = v1; f2 = v2; f3 = v3;
                return;
            default:
                // Index 0 (no consonant, kind 0) gives plain voicing on the vowel formants.
                tV = 1f;
                f1 = v1; f2 = v2; f3 = v3;
                return;
        }
    }

    /// <summary>
    /// Renders a talker's score into o[i0..i1): a band-limited glottal sawtooth with jitter and
    /// shimmer, plus aspiration and frication noise, through three or four formant resonators.
    /// Control values are updated once per block and skipped silences are not rendered.
    /// </summary>
    public static void Render(Talker tk, float[] o, int i0, int i1, float sr, Rand r)
    {
        var score = tk.Score;
        if (score.Count == 0) return;
        // Control values update once per block of 1/700 s, with at least 8 samples: 63 samples at
        // 44.1 kHz and 15 at 11.025 kHz.
        var block = Math.Max(8, (int)(sr / 700f));
        var dt = block / sr;
        var fMax = sr * 0.45f;
        // One-pole smoothing coefficients per block for time constants of 16 ms (formants), 40 ms
        // (pitch, effort, breathiness), 6 ms (voice and breath) and 1.8 ms (frication). At 44.1
        // kHz kForm ≈ 0.085.
        var kForm = 1f - MathF.Exp(-dt / 0.016f);
        var kPitch = 1f - MathF.Exp(-dt / 0.04f);
        var kAmp = 1f - MathF.Exp(-dt / 0.006f);
        var kFric = 1f - MathF.Exp(-dt / 0.0018f);
        var r1 = new Reso(); var r2 = new Reso(); var r3 = new Reso(); var r4 = new Reso();
        var fric = new Bp();
        var fs = tk.Fs;
        var f1 = 500f * fs; var f2 = 1500f * fs; var f3 = 2500f * fs; var f4 = 3500f * fs;
        // F4 is fixed and is left out when it sits near the band limit. At 11.025 kHz, fMax × 0.92
        // ≈ 4564 Hz, so Fs 1.35 puts F4 at 4725 Hz and it is skipped.
        var useF4 = f4 < fMax * 0.92f;
        if (useF4) r4.Set(f4, 280f, sr);
        var voice = 0f; var breath = 0f; var noise = 0f;
        var nHz = 5000f; var nQ = 2f;
        // Pitch starts at the first syllable's P0 so the first block does not glide in from
        // elsewhere.
        var pitch = score[0].P0 > 0f ? score[0].P0 : 1f;
        var effort = 0f; var breathy = 0f;
        var phase = r.Next();
        var period = 1f; var shim = 1f;
        var glot = 0f;
        var tiltEffort = 0f;
        // The tilt low-pass starts at the talker's Tilt frequency, limited to fMax.
        var tiltK = 1f - MathF.Exp(-MathF.Tau * MathF.Min(tk.Tilt, fMax) / sr);
        var vib = new Drift(r, 3.5f * dt * 44100f);
        var idx = 0;
        var lastEnd = -10f;
        // Rendering begins 20 ms before the first syllable, or at i0 if that is later.
        for (var s0 = Math.Max(i0, (int)((score[0].T - 0.02f) * sr)); s0 < i1; s0 += block)
        {
            var t = s0 / sr;
            // idx moves past every syllable that has finished by this block; lastEnd keeps the
            // latest of their ends.
            while (idx < score.Count && score[idx].End <= t)
            {
                lastEnd = score[idx].End;
                idx++;
            }
            // The silence test uses the smoothed levels, so a release fades out fully before any
            // skip or early return.
            var silent = voice < 0.0001f && breath < 0.0001f && noise < 0.0001f;
            if (idx >= score.Count)
            {
                // After the score ends, rendering stops once 60 ms of silence have passed.
                if (silent && t > lastEnd + 0.06f) return;
            }
            else if (silent && t > lastEnd + 0.06f && t < score[idx].T - 0.03f)
            {
                // Across a long silence, jump to 20 ms before the next syllable. s0 is set one
                // block earlier because the loop adds block. The filters and glot get no input
                // across the jump, so they are cleared; phase, pitch and formants are kept.
                var skip = (int)((score[idx].T - 0.02f) * sr);
                if (skip > s0 + block)
                {
                    s0 = skip - block;
                    r1.Reset(); r2.Reset(); r3.Reset(); r4.Reset(); fric.Reset();
                    glot = 0f;
                    continue;
                }
            }
            float tV = 0f, tA = 0f, tN = 0f;
            float tF1 = f1, tF2 = f2, tF3 = f3;
            float tP = pitch, tE = effort, tB = breathy;
            // Between syllables the level targets stay at zero while the formant, pitch, effort
            // and breathiness targets hold their current values.
            if (idx < score.Count && t >= score[idx].T)
            {
                var sy = score[idx];
                var x = t - sy.T;
                var len = sy.End - sy.T;
                float v1 = Vow[sy.V, 0], v2 = Vow[sy.V, 1], v3 = Vow[sy.V, 2];
                float w1 = Vow[sy.V2, 0], w2 = Vow[sy.V2, 1], w3 = Vow[sy.V2, 2];
                // x picks onset, vowel or coda. The coda branch is reached only when Co > 0,
                // because idx moves on once End ≤ t.
                if (x < sy.On)
                    Consonant(sy.C1, x / sy.On, false, v1, v2, v3,
                        ref tV, ref tA, ref tN, ref nHz, ref nQ, ref tF1, ref tF2, ref tF3);
                else if (x < sy.On + sy.Vo)
                {
                    var u = (x - sy.On) / sy.Vo;
                    var glide = Smooth(0.3f, 1f, u);
                    // Vowel voicing rises from 0.55 to 1 and back over the vowel, peaking a little
                    // before the middle.
                    tV = 0.55f + 0.45f * MathF.Sin(MathF.PI * MathF.Pow(u, 0.8f));
                    tA = sy.Breath * tV;
                    tF1 = Lerp(v1, w1, glide);
                    tF2 = Lerp(v2, w2, glide);
                    tF3 = Lerp(v3, w3, glide);
                }
                else
                    Consonant(sy.C2, (x - sy.On - sy.Vo) / sy.Co, true, w1, w2, w3,
                        ref tV, ref tA, ref tN, ref nHz, ref nQ, ref tF1, ref tF2, ref tF3);
                if (sy.Fall > 0f)
                {
                    // Levels fade linearly over the last Fall seconds of the syllable.
                    var fade = Clamp01((len - x) / sy.Fall);
                    tV *= fade;
                    tA *= fade;
                    tN *= fade;
                }
                var p = Clamp01(x / len);
                // Pitch glides from P0 to P1, and the bump's hump peaks at p ≈ 0.4.
                tP = Lerp(sy.P0, sy.P1, p) * (1f + sy.Bump * MathF.Sin(MathF.PI * MathF.Pow(p, 0.75f)));
                // The talker's own breath is added in proportion to voicing before Mute applies,
                // so a muted syllable still breathes.
                tA += tk.Breath * tV;
                tV *= (1f - sy.Mute) * sy.Amp;
                tA *= sy.Amp;
                tN *= sy.Amp * FricGain;
                tE = sy.Effort;
                tB = sy.Breath;
                // Effort raises F1 by up to 12 %, and Fs then scales every formant for the
                // speaker's size.
                tF1 *= fs * (1f + 0.12f * sy.Effort);
                tF2 *= fs;
                tF3 *= fs;
            }
            f1 += (tF1 - f1) * kForm;
            f2 += (tF2 - f2) * kForm;
            f3 += (tF3 - f3) * kForm;
            pitch += (tP - pitch) * kPitch;
            effort += (tE - effort) * kPitch;
            breathy += (tB - breathy) * kPitch;
            // The previous block's levels are kept so the inner loop can ramp each level linearly
            // across the block instead of stepping.
            var voice0 = voice; var breath0 = breath; var noise0 = noise;
            voice += (tV - voice) * kAmp;
            breath += (tA - breath) * kAmp;
            noise += (tN - noise) * kFric;
            // Bandwidths grow with formant frequency and widen up to 2.2 times with breathiness.
            var widen = 1f + 1.2f * breathy;
            r1.Set(MathF.Min(f1, fMax), (55f + 0.05f * f1) * widen, sr);
            r2.Set(MathF.Min(f2, fMax), (70f + 0.04f * f2) * widen, sr);
            r3.Set(MathF.Min(f3, fMax), (100f + 0.04f * f3) * widen, sr);
            // The frication filter is retuned only while noise is present in this block or the
            // last one.
            var hasFric = noise > 0.0001f || noise0 > 0.0001f;
            if (hasFric) fric.Set(nHz, nQ, sr);
            // The tilt cutoff rises up to 2.5 times at full effort, and is recomputed only when
            // effort has moved by more than 0.02.
            if (MathF.Abs(effort - tiltEffort) > 0.02f)
            {
                tiltEffort = effort;
                tiltK = 1f - MathF.Exp(-MathF.Tau * MathF.Min(tk.Tilt * (1f + 1.5f * effort), fMax) / sr);
            }
            // F0 for the block: the talker's base × the smoothed pitch multiple, with up to 2 %
            // drift.
            var f0 = tk.F0 * pitch * (1f + 0.02f * vib.Next());
            // The last block may be shorter so that writes stay below i1.
            var m = Math.Min(block, i1 - s0);
            for (var j = 0; j < m; j++)
            {
                var u = (j + 1f) / m;
                var vAmp = voice0 + (voice - voice0) * u;
                var bAmp = breath0 + (breath - breath0) * u;
                // Per-cycle jitter scales the phase increment, and shimmer scales the amplitude.
                var inc = f0 * period / sr;
                phase += inc;
                if (phase >= 1f)
                {
                    phase--;
                    period = 1f + tk.Jitter * r.Gauss();
                    shim = 1f + tk.Shimmer * r.Gauss();
                }
                // A band-limited sawtooth from the naive ramp and the PolyBLEP correction.
                var saw = 2f * phase - 1f - PolyBlep(phase, inc);
                // A one-pole low-pass at the tilt cutoff sets the source's brightness.
                glot += (saw - glot) * tiltK;
                var w = r.White();
                // The inverted, tilted sawtooth times voice level and shimmer, plus breath noise
                // at full strength in the first 55 % of each cycle and 0.4 after it.
                var src = -glot * vAmp * shim + w * bAmp * (phase < 0.55f ? 1f : 0.4f);
                var y = r3.Process(r2.Process(r1.Process(src)));
                if (useF4) y = r4.Process(y);
                // Frication runs in parallel with the formants and uses the same white sample as
                // the breath.
                if (hasFric) y += fric.Process(w * (noise0 + (noise - noise0) * u));
                o[s0 + j] += y;
            }
        }
    }

    /// <summary>
    /// Renders a talker into the scratch buffer and adds it to the bus, scaled so that its RMS
    /// over the time it is actually speaking equals <paramref name="level"/>.
    /// </summary>
    public static void Voice(float[] bus, float sr, Talker tk, Rand r, float level, float[] scr)
    {
        var score = tk.Score;
        if (score.Count == 0) return;
        var dur = bus.Length / sr;
        // The render window opens 50 ms before the first syllable, clamped to zero, and ends 200
        // ms after the last End, clamped to the bus. The score must be in time order for this to
        // hold.
        var i0 = Math.Max(0, (int)((score[0].T - 0.05f) * sr));
        var i1 = Math.Min(bus.Length, (int)((score[^1].End + 0.2f) * sr));
        if (i1 <= i0) return;
        // Render adds into the scratch buffer, so only this window is cleared before use.
        Array.Clear(scr, i0, i1 - i0);
        Render(tk, scr, i0, i1, sr, r);
        var energy = 0d;
        for (var i = i0; i < i1; i++) energy += scr[i] * scr[i];
        var spoken = 0d;
        // Speaking time is the sum of syllable spans clipped to 0..dur. Overlaps and gaps inside
        // syllables count as speech.
        foreach (var s in score)
            spoken += Math.Max(0f, Math.Min(s.End, dur) - Math.Max(s.T, 0f));
        // Energy is averaged over the spoken samples, at least one. Example: level 0.1 with an RMS
        // of 0.05 gives a gain of 2.
        var rms = (float)Math.Sqrt(energy / Math.Max(1d, spoken * sr));
        // A silent render adds nothing and avoids dividing by zero.
        if (rms < 1e-9f) return;
        var g = level / rms;
        for (var i = i0; i < i1; i++) bus[i] += scr[i] * g;
    }

    /// <summary>Linear interpolation of a decimated buffer back up to n samples.</summary>
    public static float[] Up(float[] lo, int dec, int n)
    {
        var o = new float[n];
        for (var i = 0; i < n; i++)
        {
            // Example: dec 4 and i 6 give j 1 and x 0.5, halfway between lo[1] and lo[2].
            var j = i / dec;
            var x = (float)(i - j * dec) / dec;
            var a = j < lo.Length ? lo[j] : 0f;
            // Samples beyond lo read as zero, so the tail fades towards silence.
            var b = j + 1 < lo.Length ? lo[j + 1] : 0f;
            o[i] = a + (b - a) * x;
        }
        return o;
    }

    // ------------------------------------------------------------------------ grammar tables
    static readonly float[,] Vow =
    {
        { 300f, 2300f, 3000f }, { 420f, 2000f, 2650f }, { 480f, 2050f, 2650f }, { 580f, 1800f, 2600f },
        { 680f, 1720f, 2450f }, { 760f, 1300f, 2500f }, { 640f, 1000f, 2500f }, { 500f, 900f, 2450f },
        { 460f, 1120f, 2400f }, { 350f, 950f, 2300f }, { 620f, 1200f, 2550f }, { 480f, 1380f, 1700f },
        { 520f, 1480f, 2500f },
    };
    /// <summary>
    /// Vow rows are F1, F2 and F3 in Hz for vowels 0 to 12. VowW holds one pick weight per row and
    /// must keep 13 entries.
    /// </summary>
    static readonly float[] VowW = [0.07f, 0.12f, 0.06f, 0.1f, 0.08f, 0.08f, 0.05f, 0.06f, 0.03f, 0.05f, 0.1f, 0.04f, 0.16f];
    /// <summary>
    /// Consonant kind per id: 0 none, 1 stop, 2 fricative, 3 sonorant, 4 aspiration. All the
    /// consonant tables have 19 entries indexed by the same id.
    /// </summary>
    static readonly int[] CKind = [0, 1, 1, 1, 1, 1, 1, 2, 2, 2, 2, 2, 3, 3, 3, 3, 3, 3, 4];
    /// <summary>
    /// Onset durations in seconds, varied ±25 % by Phrase. Codas use 60 % to 100 % of the value.
    /// </summary>
    static readonly float[] CDur =
        [0f, 0.085f, 0.08f, 0.085f, 0.065f, 0.06f, 0.065f, 0.1f, 0.1f, 0.09f, 0.08f, 0.07f, 0.07f, 0.065f, 0.06f, 0.06f, 0.055f, 0.05f, 0.065f];
    /// <summary>
    /// Centre of the frication band in Hz. Zero where the consonant makes no noise.
    /// </summary>
    static readonly float[] CHz =
        [0f, 1000f, 4200f, 2300f, 1000f, 3800f, 2200f, 5800f, 3000f, 5000f, 5800f, 4500f, 0f, 0f, 0f, 0f, 0f, 0f, 0f];
    /// <summary>
    /// Q of the frication band.
    /// </summary>
    static readonly float[] CQ = [1f, 0.7f, 1.2f, 2f, 0.7f, 1.2f, 2f, 3f, 2.2f, 0.5f, 3f, 0.5f, 1f, 1f, 1f, 1f, 1f, 1f, 1f];
    /// <summary>
    /// Frication level before Amp and FricGain.
    /// </summary>
    static readonly float[] CAmp =
        [0f, 0.6f, 0.7f, 0.7f, 0.3f, 0.35f, 0.35f, 0.5f, 0.5f, 0.14f, 0.3f, 0.08f, 0f, 0f, 0f, 0f, 0f, 0f, 0f];
    /// <summary>
    /// Voicing level held during the consonant's closure or body.
    /// </summary>
    static readonly float[] CVoice =
        [1f, 0f, 0f, 0f, 0.1f, 0.1f, 0.1f, 0f, 0f, 0f, 0.3f, 0.3f, 0.25f, 0.27f, 0.45f, 0.5f, 0.45f, 0.5f, 0f];
    /// <summary>
    /// For stops, whether the release goes into voicing or into aspiration.
    /// </summary>
    static readonly bool[] CVoiced =
        [true, false, false, false, true, true, true, false, false, false, true, true, true, true, true, true, true, true, false];
    /// <summary>
    /// Formant loci F1, F2 and F3 of each consonant, which the branches in Consonant blend towards
    /// the vowel.
    /// </summary>
    static readonly float[,] CF =
    {
        { 0f, 0f, 0f }, { 300f, 900f, 2300f }, { 300f, 1800f, 2700f }, { 300f, 2100f, 2600f },
        { 250f, 900f, 2300f }, { 250f, 1700f, 2700f }, { 250f, 2000f, 2500f }, { 320f, 1700f, 2700f },
        { 320f, 1900f, 2500f }, { 320f, 1000f, 2300f }, { 280f, 1700f, 2700f }, { 280f, 1000f, 2300f },
        { 280f, 1000f, 2200f }, { 280f, 1650f, 2600f }, { 360f, 1150f, 2800f }, { 420f, 1250f, 1650f },
        { 300f, 700f, 2200f }, { 280f, 2250f, 3000f }, { 0f, 0f, 0f },
    };
    /// <summary>
    /// Onset pick weights per consonant id. Index 0 is no onset.
    /// </summary>
    static readonly float[] OnsetW =
        [0.14f, 0.05f, 0.08f, 0.06f, 0.05f, 0.07f, 0.03f, 0.07f, 0.03f, 0.05f, 0.02f, 0.03f, 0.06f, 0.07f, 0.06f, 0.05f, 0.05f, 0.03f, 0.05f];
    /// <summary>
    /// Consonant ids allowed as codas; CodaW holds one weight for each.
    /// </summary>
    static readonly int[] Codas = [13, 2, 7, 15, 14, 3, 12, 10, 5];
    static readonly float[] CodaW = [0.25f, 0.16f, 0.16f, 0.1f, 0.1f, 0.08f, 0.07f, 0.05f, 0.03f];
    /// <summary>
    /// Vowel ids used by laughs, and the onsets and vowels used by calls. Onset 0 means none.
    /// </summary>
    static readonly int[] LaughVowels = [5, 10, 12, 3];
    static readonly int[] CallOnsets = [18, 16, 13, 14, 5, 0];
    static readonly int[] CallVowels = [2, 3, 5, 7, 6];

    /// <summary>One syllable of a score: onset, vowel (gliding to V2) and coda, with its pitch line and levels.</summary>
    public struct Syl
    {
        /// <summary>
        /// Start time in seconds.
        /// </summary>
        public float T;
        /// <summary>
        /// Onset, vowel and coda durations in seconds. A zero onset or coda skips that part.
        /// </summary>
        public float On;
        public float Vo;
        public float Co;
        /// <summary>
        /// Length in seconds of the linear fade at the syllable's end, counted inside it.
        /// </summary>
        public float Fall;
        /// <summary>
        /// Onset and coda consonant ids. 0 means none.
        /// </summary>
        public int C1;
        /// <summary>
        /// Start and end vowel rows in Vow; the vowel glides from V to V2.
        /// </summary>
        public int V;
        public int V2;
        public int C2;
        /// <summary>
        /// Pitch at the start and end as multiples of the talker's F0.
        /// </summary>
        public float P0;
        public float P1;
        /// <summary>
        /// Height of the pitch hump as a fraction, peaking about 40 % into the syllable.
        /// </summary>
        public float Bump;
        /// <summary>
        /// Level of voice, breath and frication.
        /// </summary>
        public float Amp;
        /// <summary>
        /// Breathiness: aspiration in the vowel and the widening of the formant bandwidths.
        /// </summary>
        public float Breath;
        /// <summary>
        /// 0..1. Raises F1 and brightens the glottal source.
        /// </summary>
        public float Effort;
        /// <summary>
        /// 1 silences voicing and leaves only the breath.
        /// </summary>
        public float Mute;

        /// <summary>
        /// The end of the coda. Render, Talk and Voice all use it as the syllable's end.
        /// </summary>
        public readonly float End => T + On + Vo + Co;
    }

    /// <summary>A voice and its score.</summary>
    public sealed class Talker
    {
        /// <summary>
        /// Base pitch in Hz.
        /// </summary>
        public float F0 = 120f;
        /// <summary>
        /// Scale applied to all formant frequencies.
        /// </summary>
        public float Fs = 1f;
        /// <summary>
        /// Breath noise added in proportion to voicing.
        /// </summary>
        public float Breath = 0.04f;
        /// <summary>
        /// Cutoff in Hz of the source's low-pass, raised with effort.
        /// </summary>
        public float Tilt = 2500f;
        /// <summary>
        /// Per-cycle spread of period and amplitude.
        /// </summary>
        public float Jitter = 0.01f;
        public float Shimmer = 0.06f;
        /// <summary>
        /// Syllables per second, used to size phrases.
        /// </summary>
        public float Rate = 5f;
        /// <summary>
        /// Pitch range as a fraction of F0.
        /// </summary>
        public float Range = 0.2f;
        /// <summary>
        /// Syllables in time order, appended by the phrase builders and read by Render and Voice.
        /// </summary>
        public readonly List<Syl> Score = new();
    }

    /// <summary>A two-pole resonator with unity gain at DC.</summary>
    public struct Reso
    {
        /// <summary>
        /// _a is the input gain, _b and _c the feedback terms, _y1 and _y2 the last two outputs.
        /// </summary>
        float _a, _b, _c, _y1, _y2;

        public void Set(float hz, float bw, float sr)
        {
            // Pole radius for a bandwidth of bw Hz.
            var p = MathF.Exp(-MathF.PI * bw / sr);
            _c = -p * p;
            _b = 2f * p * MathF.Cos(MathF.Tau * hz / sr);
            // The coefficients sum to 1 − _b − _c; choosing _a this way makes a constant input
            // come out unchanged.
            _a = 1f - _b - _c;
        }

        public float Process(float x)
        {
            var y = _a * x + _b * _y1 + _c * _y2;
            _y2 = _y1;
            _y1 = y;
            return y;
        }

        /// <summary>
        /// Clears the history but keeps the tuning.
        /// </summary>
        public void Reset() => _y1 = _y2 = 0f;
    }

    /// <summary>A constant-peak band-pass.</summary>
    public struct Bp
    {
        float _b0, _a1, _a2, _x1, _x2, _y1, _y2;

        public void Set(float hz, float q, float sr)
        {
            // The centre is limited to 45 % of the sample rate.
            var w = MathF.Tau * MathF.Min(hz, sr * 0.45f) / sr;
            var alpha = MathF.Sin(w) / (2f * q);
            var a0 = 1f + alpha;
            // With b1 = 0 and b2 = −b0, this band-pass has a peak gain of 1 at the centre for any
            // q.
            _b0 = alpha / a0;
            _a1 = -2f * MathF.Cos(w) / a0;
            _a2 = (1f - alpha) / a0;
        }

        public float Process(float x)
        {
            // Only x − x2 is needed because the numerator is b0·(1 − z⁻²).
            var y = _b0 * (x - _x2) - _a1 * _y1 - _a2 * _y2;
            _x2 = _x1;
            _x1 = x;
            _y2 = _y1;
            _y1 = y;
            return y;
        }

        public void Reset() => _x1 = _x2 = _y1 = _y2 = 0f;
    }

    /// <summary>
    /// A crowd mixed into buses at decimated rates (far voices need less bandwidth), brought back
    /// up to full rate on request.
    /// </summary>
    public sealed class Babble
    {
        /// <summary>
        /// _n is the output length at full rate, and _scr is the scratch buffer that Voice renders
        /// into.
        /// </summary>
        readonly int _n;
        readonly float[] _scr;
        /// <summary>
        /// One bus per decimation factor, indexed by the factor itself and created on first use.
        /// </summary>
        readonly float[][] _bus = new float[5][];

        public Babble(int n)
        {
            _n = n;
            // The scratch is full length plus 8 samples, so it also covers any decimated bus.
            _scr = new float[n + 8];
        }

        public void Add(int dec, Talker tk, float levelDb, Rand r)
        {
            if (_bus[dec] == null)
                _bus[dec] = new float[dec == 1 ? _n : _n / dec + 2];
            // The talker is rendered at 44100 / dec, and levelDb is converted by Db into a linear
            // RMS target.
            Voice(_bus[dec], 44100f / dec, tk, r, Db(levelDb), _scr);
        }

        public float[] Bus(int dec)
        {
            // A bus with no talkers comes back as silence of full length.
            if (_bus[dec] == null) return new float[_n];
            // Bus 1 is returned as it is; other buses are interpolated up to n samples.
            return dec == 1 ? _bus[1] : Up(_bus[dec], dec, _n);
        }
    }
}
