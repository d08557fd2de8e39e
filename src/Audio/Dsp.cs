/*
 * Static helpers that build and post-process mono float buffers at a fixed 44100 Hz. Generators
 * such as Mode, Strike, Bubble and Grain add into a buffer the caller owns, starting at a sample
 * offset, and drop whatever falls outside it. Finish and FinishLoop then tidy a whole buffer: DC
 * removal, fades or a loop crossfade, and levelling. Every random draw comes from a Rand passed in
 * by the caller, so the output depends on both the seed and the order of the calls. The filter
 * structs and noise classes keep per-sample state, so each stream needs its own instance.
 */
using System;

namespace CampingManager.Audio;

/// <summary>
/// Primitives for procedural sound. Everything operates on mono float buffers at 44.1 kHz:
/// noise, resonators, short impulses and a small feedback reverb.
/// </summary>
public static class Dsp
{
	public const int Rate = 44100;
	public const float Tau = MathF.PI * 2f;

	/// <summary>
	/// Allocates at least one sample, so even a zero or negative duration gives a usable buffer.
	/// </summary>
	public static float[] Buf(float seconds) => new float[Math.Max(1, (int)(seconds * Rate))];
	/// <summary>
	/// Truncates toward zero. For example, 0.010 s gives 441 samples.
	/// </summary>
	public static int N(float seconds) => (int)(seconds * Rate);
	public static float Sec(int samples) => (float)samples / Rate;

	public static float Db(float db) => MathF.Pow(10f, db / 20f);
	/// <summary>
	/// The amplitude is floored at 1e-9, so silence reads as -180 dB rather than negative infinity.
	/// </summary>
	public static float ToDb(float amp) => 20f * MathF.Log10(MathF.Max(amp, 1e-9f));
	public static float Lerp(float a, float b, float t) => a + (b - a) * t;
	public static float Clamp01(float x) => x < 0f ? 0f : (x > 1f ? 1f : x);

	/// <summary>Hermite smoothstep; useful for natural-looking ramps.</summary>
	public static float Smooth(float a, float b, float x)
	{
		// When both edges are equal, the ramp becomes a hard step at a.
		if (b == a) return x < a ? 0f : 1f;
		float t = Clamp01((x - a) / (b - a));
		return t * t * (3f - 2f * t);
	}

	/// <summary>Exponential decay, multiplier at time t for a given T60.</summary>
	public static float Decay(float t, float t60) => t < 0f ? 0f : MathF.Exp(-6.9078f * t / t60);

	/// <summary>
	/// A linear rise from 0 to 1 over attack seconds, then an exponential fall that starts at 1;
	/// because exp(-6.9078) is 0.001, the fall is -60 dB once t60 seconds have passed.
	/// </summary>
	public static float AD(float t, float attack, float t60)
	{
		if (t < 0f) return 0f;
		return t < attack ? t / attack : Decay(t - attack, t60);
	}

	/// <summary>Raised-cosine window for segment boundaries.</summary>
	public static float Hann(float x)
	{
		// A full raised-cosine period across [0,1]. It peaks at 1 when x is 0.5 and is zero
		// outside that range.
		if (x <= 0f || x >= 1f) return 0f;
		return 0.5f - 0.5f * MathF.Cos(Tau * x);
	}

	/// <summary>Linear attack/release gate for a sound that has a definite length.</summary>
	public static float Gate(float t, float attack, float length, float release)
	{
		if (t < 0f || t > length) return 0f;
		// A zero attack or release turns that ramp off instead of dividing by zero.
		float a = attack > 0f ? Clamp01(t / attack) : 1f;
		float r = release > 0f ? Clamp01((length - t) / release) : 1f;
		// Takes the lower of the two ramps, so a release that overlaps the attack caps it. With
		// attack 0.1, length 0.15 and release 0.1, t = 0.1 gives min(1, 0.5) = 0.5.
		return MathF.Min(a, r);
	}

	// ------------------------------------------------------------------- mixing

	public static void Add(float[] dst, float[] src, int at, float gain = 1f)
	{
		// Mixes src into dst starting at at, skipping samples before index 0 and stopping at the
		// end of dst.
		for (int i = 0; i < src.Length; i++)
		{
			int j = at + i;
			if (j < 0) continue;
			if (j >= dst.Length) break;
			dst[j] += src[i] * gain;
		}
	}

	public static void Scale(float[] b, float gain)
	{
		for (int i = 0; i < b.Length; i++) b[i] *= gain;
	}

	public static float Peak(float[] b)
	{
		float m = 0f;
		foreach (float s in b) m = MathF.Max(m, MathF.Abs(s));
		return m;
	}

	public static float Rms(float[] b)
	{
		// Sums in double so that long buffers keep their precision. Dividing by Max(1, length)
		// makes an empty buffer give 0.
		double sum = 0;
		foreach (float s in b) sum += s * s;
		return (float)Math.Sqrt(sum / Math.Max(1, b.Length));
	}

	/// <summary>Short cosine fades at both ends; removes clicks at the seam.</summary>
	public static void Fade(float[] b, float inSec, float outSec)
	{
		// A fade longer than the buffer is shortened to the buffer's length. A fade of zero
		// samples skips its loop, which also avoids dividing by zero.
		int fin = Math.Min(b.Length, N(inSec));
		int fout = Math.Min(b.Length, N(outSec));
		for (int i = 0; i < fin; i++) b[i] *= 0.5f - 0.5f * MathF.Cos(MathF.PI * i / fin);
		// Counts from the last sample backwards, so the last sample is multiplied by 0.
		for (int i = 0; i < fout; i++) b[b.Length - 1 - i] *= 0.5f - 0.5f * MathF.Cos(MathF.PI * i / fout);
	}

	public static void RemoveDc(float[] b)
	{
		// A fresh blocker per call, so no filter state carries over from one buffer to the next.
		var dc = default(DcBlocker);
		for (int i = 0; i < b.Length; i++) b[i] = dc.Process(b[i]);
	}

	public static float[] Normalize(float[] b, float peakDb = -1f)
	{
		float peak = Peak(b);
		// Near-silent buffers are left as they are instead of being boosted without limit. The
		// same array comes back.
		if (peak > 1e-9f) Scale(b, Db(peakDb) / peak);
		return b;
	}

	/// <summary>
	/// Soft-clip above a knee below <paramref name="ceilingDb"/>. Used after summing
	/// several procedural layers so overlapping events round off instead of hard-clipping.
	/// </summary>
	public static void SoftLimit(float[] b, float ceilingDb = -1f)
	{
		float ceiling = Db(ceilingDb);
		// Samples at or below 70% of the ceiling pass through unchanged. For -1 dB the ceiling is
		// about 0.891 and the knee about 0.624.
		float knee = ceiling * 0.7f;
		for (int i = 0; i < b.Length; i++)
		{
			float s = b[i];
			float a = MathF.Abs(s);
			if (a <= knee) continue;
			float over = (a - knee) / (ceiling - knee);
			// tanh keeps the result under the ceiling. With -1 dB, an input of 1.0 gives over ≈
			// 1.41 and comes out at about 0.861.
			b[i] = MathF.Sign(s) * (knee + (ceiling - knee) * MathF.Tanh(over));
		}
	}

	public static float[] Finish(float[] b, float peakDb = -1f, float fadeOut = 0.010f)
	{
		// The DC offset is removed first so the fades start from a centred signal. Normalising
		// last sets the final peak exactly, whatever the fades did.
		RemoveDc(b);
		Fade(b, 0.002f, fadeOut);
		return Normalize(b, peakDb);
	}

	/// <summary>
	/// Make a clip that repeats without an audible seam by equal-power blending its
	/// tail back over its head, then level it to the given RMS.
	/// </summary>
	public static float[] FinishLoop(float[] b, float crossfade = 1f, float rmsDb = -20f)
	{
		RemoveDc(b);
		var loop = MakeLoop(b, crossfade);
		float rms = Rms(loop);
		// Levelling to an RMS target can push peaks past full scale, which is why the soft limit
		// follows.
		if (rms > 1e-9f) Scale(loop, Db(rmsDb) / rms);
		SoftLimit(loop, -1f);
		return loop;
	}

	public static float[] MakeLoop(float[] b, float crossfade)
	{
		// The crossfade is capped at half the buffer. The loop loses n samples: a 3 s buffer with
		// a 1 s crossfade gives n = 44100 and a 2 s loop.
		int n = Math.Min(N(crossfade), b.Length / 2);
		int length = b.Length - n;
		var loop = new float[length];
		Array.Copy(b, loop, length);
		for (int i = 0; i < n; i++)
		{
			float t = (i + 0.5f) / n;
			// The head fades in with sin while the tail that would follow the loop's last sample
			// fades out with cos. Because sin² + cos² = 1, power stays level, and b[length-1] runs
			// straight on into the blend at the wrap.
			loop[i] = b[i] * MathF.Sin(t * MathF.PI * 0.5f)
				+ b[length + i] * MathF.Cos(t * MathF.PI * 0.5f);
		}
		return loop;
	}

	// ------------------------------------------------------------------- modes

	/// <summary>
	/// One decaying vibration mode, generated by a two-pole recursion whose state is
	/// primed from the starting phase, so the sample loop runs no transcendental functions.
	/// </summary>
	public static void Mode(float[] b, int at, float freq, float t60, float amp, float phase = 0f)
	{
		// Skips frequencies at or near Nyquist, where the recursion would alias.
		if (freq <= 0f || freq >= Rate * 0.49f) return;
		// Rings for 1.2 × t60 so the tail runs past -60 dB, and stops at the end of the buffer.
		int n = Math.Min(b.Length - at, N(t60 * 1.2f));
		float w = Tau * freq / Rate;
		// The per-sample pole radius, chosen so the amplitude drops by a factor of 1000 over t60 ×
		// Rate samples.
		float r = MathF.Exp(-6.9078f / (t60 * Rate));
		float r2 = r * r;
		float a1 = 2f * MathF.Cos(w) * r;
		// Primes the two previous outputs as r⁻¹·sin(phase−w) and r⁻²·sin(phase−2w). The first
		// value produced is then exactly sin(phase), and each later one is rⁿ·sin(phase+n·w).
		float y1 = MathF.Sin(phase - w) / r;
		float y2 = MathF.Sin(phase - 2f * w) / r2;
		for (int i = 0; i < n; i++)
		{
			float y = a1 * y1 - r2 * y2;
			y2 = y1;
			y1 = y;
			// A negative offset still runs the recursion, but samples before index 0 are not
			// written, so the tail appears partway through.
			if (at + i >= 0) b[at + i] += y * amp;
		}
	}

	/// <summary>Many modes at once. Partial ratios make the strike pitch-true rather than noisy.</summary>
	public static void Strike(float[] b, int at, float freq, float[] ratios, float[] amps, float t60, float amp, Rand r, float detune = 0.01f)
	{
		for (int i = 0; i < ratios.Length; i++)
		{
			// Each partial is detuned by a random factor within ±detune and draws one value from
			// r.
			float f = freq * ratios[i] * (1f + r.White() * detune);
			// Higher partials die sooner. A ratio of 4 rings for half the base t60.
			Mode(b, at, f, t60 / MathF.Sqrt(ratios[i]), amp * amps[i]);
		}
	}

	/// <summary>
	/// Minnaert bubble: a damped sinusoid whose pitch rises while it rings. The radius has
	/// a small floor so tiny bubbles don't go out of range.
	/// </summary>
	public static void Bubble(float[] b, int at, float radiusMm, float amp, float rise = 0.10f)
	{
		float a = MathF.Max(0.15f, radiusMm) * 0.001f;
		// The radius is in metres here. A 1 mm radius gives about 3260 Hz. The floor gives about
		// 21733 Hz, which is over the 0.45 × Rate limit, so radii below about 0.165 mm add
		// nothing.
		float f0 = 3.26f / a;
		if (f0 > Rate * 0.45f) return;
		// For 1 mm this is about 140 + 261 ≈ 401 per second, so t60 ≈ 17 ms. The pitch rises by
		// rise × damping, or about 40% per second.
		float damping = 0.043f * f0 + 0.0014f * MathF.Pow(f0, 1.5f);
		float chirp = rise * damping;
		float t60 = 6.9f / damping;
		int n = Math.Min(b.Length - at, N(t60));
		float phase = 0f;
		for (int i = 0; i < n; i++)
		{
			float t = (float)i / Rate;
			float f = f0 * (1f + chirp * t);
			// The phase is accumulated sample by sample because the frequency keeps changing, so
			// sin(2π·f·t) would jump.
			phase += Tau * f / Rate;
			if (at + i >= 0) b[at + i] += amp * MathF.Exp(-damping * t) * MathF.Sin(phase);
		}
	}

	/// <summary>A short burst of decaying noise passed through a 2-pole bandpass.</summary>
	public static void Grain(float[] b, int at, float centerHz, float q, float lengthSec, float amp, Rand r)
	{
		var bp = Biquad.BandPass(centerHz, q);
		// At least two samples of excitation, whatever lengthSec is.
		int n = Math.Max(2, N(lengthSec));
		// Feeds 10 ms of silence after the burst so the bandpass can ring down instead of stopping
		// abruptly.
		int tail = N(0.010f);
		for (int i = 0; i < n + tail; i++)
		{
			int j = at + i;
			if (j >= b.Length) break;
			// The noise follows Decay with lengthSec as its T60, so it is -60 dB by the end of the
			// burst.
			float noise = r.White() * (i < n ? Decay(i / (float)Rate, lengthSec) : 0f);
			float y = bp.Process(noise);
			if (j >= 0) b[j] += y * amp;
		}
	}

	/// <summary>
	/// Small feedback reverb (four damped combs into two allpasses), mixed into the
	/// buffer in place at the given wet level.
	/// </summary>
	public static void Space(float[] b, float wet, float size = 0.5f, float damp = 0.4f)
	{
		int[] combLengths = { 1116, 1188, 1277, 1356 };
		int[] allpassLengths = { 556, 441 };
		// Size is clamped to [0,1], which maps feedback from 0.7 to 0.97.
		float feedback = 0.7f + 0.27f * Clamp01(size);
		var combs = new float[combLengths.Length][];
		var combPos = new int[combLengths.Length];
		var combLow = new float[combLengths.Length];
		for (int k = 0; k < combLengths.Length; k++) combs[k] = new float[combLengths[k]];
		var allpasses = new float[allpassLengths.Length][];
		var allpassPos = new int[allpassLengths.Length];
		for (int k = 0; k < allpassLengths.Length; k++) allpasses[k] = new float[allpassLengths[k]];
		for (int i = 0; i < b.Length; i++)
		{
			// Scales the input by a quarter because the four comb outputs are summed.
			float input = b[i] * 0.25f;
			float sum = 0f;
			for (int k = 0; k < combLengths.Length; k++)
			{
				float delayed = combs[k][combPos[k]];
				// A one-pole lowpass inside each comb's feedback path. A higher damp darkens later
				// echoes faster.
				combLow[k] = delayed * (1f - damp) + combLow[k] * damp;
				combs[k][combPos[k]] = input + combLow[k] * feedback;
				if (++combPos[k] >= combLengths[k]) combPos[k] = 0;
				sum += delayed;
			}
			for (int k = 0; k < allpassLengths.Length; k++)
			{
				float delayed = allpasses[k][allpassPos[k]];
				allpasses[k][allpassPos[k]] = sum + delayed * 0.5f;
				// An allpass with coefficient 0.5 that spreads echo density without colouring the
				// spectrum.
				sum = delayed - sum * 0.5f;
				if (++allpassPos[k] >= allpassLengths[k]) allpassPos[k] = 0;
			}
			// The reverb is added on top of the dry signal. Any tail that would run past the
			// buffer's end is not written.
			b[i] += sum * wet;
		}
	}
}

/// <summary>
/// Deterministic pseudo-random generator. Seeds can be derived from a name and variant,
/// so the same declaration always builds the same samples on every machine and every run.
/// </summary>
public sealed class Rand
{
	private ulong _s;

	public Rand(int seed)
	{
		// Multiplies the seed by a constant and adds an offset, so neighbouring seeds start far
		// apart.
		_s = (ulong)seed * 0x9E3779B97F4A7C15UL + 7146057691288625177UL;
		// Throws away the first output.
		Next();
	}

	public static int Seed(string name, int variant)
	{
		unchecked
		{
			int h = 17;
			// Wraps on overflow inside unchecked. For name "a" and variant 0, h = 17·31 + 97 = 624
			// and the seed is 624·7919 = 4941456.
			foreach (char c in name) h = h * 31 + c;
			return h * 7919 + variant * 104729;
		}
	}

	private ulong Mix()
	{
		// Steps the state by a fixed constant, then bit-mixes the result.
		ulong z = unchecked(_s += 0x9E3779B97F4A7C15UL);
		z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
		z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
		return z ^ (z >> 31);
	}

	/// <summary>Uniform in [0,1).</summary>
	public float Next() => (Mix() >> 40) * (1f / (1u << 24));

	public float Range(float a, float b) => a + (b - a) * Next();

	/// <summary>Uniform in [-1,1).</summary>
	public float White() => Next() * 2f - 1f;

	/// <summary>
	/// Next keeps the top 24 bits, so values are multiples of 2⁻²⁴. The Min keeps a product that
	/// rounds up to maxExclusive in range. A non-positive bound gives 0.
	/// </summary>
	public int Int(int maxExclusive) => maxExclusive <= 0 ? 0 : Math.Min(maxExclusive - 1, (int)(Next() * maxExclusive));

	public bool Chance(float p) => Next() < p;

	public T Pick<T>(T[] items) => items[Int(items.Length)];

	/// <summary>Box-Muller.</summary>
	public float Gauss()
	{
		// u1 is floored so the log never sees zero.
		float u1 = MathF.Max(1e-7f, Next()), u2 = Next();
		return MathF.Sqrt(-2f * MathF.Log(u1)) * MathF.Cos(Dsp.Tau * u2);
	}

	/// <summary>Time to the next arrival of a Poisson process.</summary>
	public float Poisson(float perSecond) => -MathF.Log(MathF.Max(1e-7f, 1f - Next())) / perSecond;
}

/// <summary>
/// Audio EQ Cookbook biquad, direct form I. One instance per mono channel.
/// </summary>
public struct Biquad
{
	private float _b0, _b1, _b2, _a1, _a2;
	private float _x1, _x2, _y1, _y2;

	public static Biquad LowPass(float hz, float q = 0.7071f) { var f = default(Biquad); f.SetLowPass(hz, q); return f; }
	public static Biquad HighPass(float hz, float q = 0.7071f) { var f = default(Biquad); f.SetHighPass(hz, q); return f; }
	public static Biquad BandPass(float hz, float q = 1f) { var f = default(Biquad); f.SetBandPass(hz, q); return f; }
	public static Biquad Peak(float hz, float q, float gainDb) { var f = default(Biquad); f.SetPeak(hz, q, gainDb); return f; }
	public static Biquad LowShelf(float hz, float gainDb) { var f = default(Biquad); f.SetShelf(hz, gainDb, false); return f; }
	public static Biquad HighShelf(float hz, float gainDb) { var f = default(Biquad); f.SetShelf(hz, gainDb, true); return f; }

	private static (float cos, float alpha) W(float hz, float q)
	{
		// The frequency is clamped to [10 Hz, 0.45 × Rate] and Q is floored at 0.05, which keeps
		// the coefficients finite.
		float w = Dsp.Tau * Math.Clamp(hz, 10f, Dsp.Rate * 0.45f) / Dsp.Rate;
		return (MathF.Cos(w), MathF.Sin(w) / (2f * Math.Max(0.05f, q)));
	}

	private void Set(float b0, float b1, float b2, float a0, float a1, float a2)
	{
		// Divides every coefficient by a0, so Process works with a0 = 1.
		_b0 = b0 / a0; _b1 = b1 / a0; _b2 = b2 / a0; _a1 = a1 / a0; _a2 = a2 / a0;
	}

	public void SetLowPass(float hz, float q = 0.7071f)
	{
		var (c, al) = W(hz, q);
		Set((1 - c) / 2, 1 - c, (1 - c) / 2, 1 + al, -2 * c, 1 - al);
	}

	public void SetHighPass(float hz, float q = 0.7071f)
	{
		var (c, al) = W(hz, q);
		Set((1 + c) / 2, -(1 + c), (1 + c) / 2, 1 + al, -2 * c, 1 - al);
	}

	public void SetBandPass(float hz, float q = 1f)
	{
		var (c, al) = W(hz, q);
		Set(al, 0, -al, 1 + al, -2 * c, 1 - al);
	}

	public void SetPeak(float hz, float q, float gainDb)
	{
		var (c, al) = W(hz, q);
		// A is the square root of the linear gain. For example, +6 dB gives A ≈ 1.41.
		float A = MathF.Pow(10f, gainDb / 40f);
		Set(1 + al * A, -2 * c, 1 - al * A, 1 + al / A, -2 * c, 1 - al / A);
	}

	public void SetShelf(float hz, float gainDb, bool high)
	{
		var (c, al) = W(hz, 0.7071f);
		float A = MathF.Pow(10f, gainDb / 40f);
		float beta = 2f * MathF.Sqrt(A) * al;
		if (high)
			Set(A * ((A + 1) + (A - 1) * c + beta), -2 * A * ((A - 1) + (A + 1) * c), A * ((A + 1) + (A - 1) * c - beta),
				(A + 1) - (A - 1) * c + beta, 2 * ((A - 1) - (A + 1) * c), (A + 1) - (A - 1) * c - beta);
		else
			Set(A * ((A + 1) - (A - 1) * c + beta), 2 * A * ((A - 1) - (A + 1) * c), A * ((A + 1) - (A - 1) * c - beta),
				(A + 1) + (A - 1) * c + beta, -2 * ((A - 1) + (A + 1) * c), (A + 1) + (A - 1) * c - beta);
	}

	public float Process(float x)
	{
		// The difference equation keeps the last two inputs and outputs. Changing coefficients
		// through a Set method keeps this history, and copying the struct copies the history too.
		float y = _b0 * x + _b1 * _x1 + _b2 * _x2 - _a1 * _y1 - _a2 * _y2;
		_x2 = _x1; _x1 = x;
		_y2 = _y1; _y1 = y;
		return y;
	}
}

/// <summary>One-pole filter for smoothing things or doing a cheap low/high split.</summary>
public struct OnePole
{
	private float _a, _z;

	public OnePole(float hz) { _a = 0; _z = 0; SetHz(hz); }

	/// <summary>
	/// A cutoff at or below zero is floored at 0.01 Hz.
	/// </summary>
	public void SetHz(float hz) => _a = MathF.Exp(-Dsp.Tau * Math.Max(0.01f, hz) / Dsp.Rate);

	/// <summary>
	/// Moves toward x by (1 − a) each sample. A larger hz gives a smaller a and a faster response.
	/// </summary>
	public float Process(float x) => _z = x + (_z - x) * _a;

	/// <summary>
	/// Advances the same state as Process, so calling both on one sample steps the filter twice.
	/// </summary>
	public float High(float x) => x - Process(x);
}

/// <summary>First-order high-pass at a few hertz; kills DC.</summary>
public struct DcBlocker
{
	private float _x1, _y1;

	public float Process(float x)
	{
		// The 0.9986 pole puts the corner near (1 − 0.9986)·44100/2π ≈ 10 Hz.
		float y = x - _x1 + 0.9986f * _y1;
		_x1 = x;
		_y1 = y;
		return y;
	}
}

/// <summary>Pink noise from a bank of one-pole filters over white noise.</summary>
public sealed class PinkNoise
{
	private float _b0, _b1, _b2, _b3, _b4, _b5, _b6;

	public float Next(Rand r)
	{
		float w = r.White();
		_b0 = 0.99886f * _b0 + w * 0.0555179f;
		_b1 = 0.99332f * _b1 + w * 0.0750759f;
		_b2 = 0.96900f * _b2 + w * 0.1538520f;
		_b3 = 0.86650f * _b3 + w * 0.3104856f;
		_b4 = 0.55000f * _b4 + w * 0.5329522f;
		_b5 = -0.7616f * _b5 - w * 0.0168980f;
		float p = _b0 + _b1 + _b2 + _b3 + _b4 + _b5 + _b6 + w * 0.5362f;
		// Set after the sum, so the output uses the previous sample's white value times 0.115926.
		_b6 = w * 0.115926f;
		return p * 0.11f;
	}
}

/// <summary>Brown (red) noise with a slow relaxation so it stays inside [-1,1].</summary>
public sealed class BrownNoise
{
	private float _y;

	public float Next(Rand r)
	{
		// Each step adds a small random amount and then leaks 0.2%, pulling the walk back toward
		// zero.
		_y = (_y + r.White() * 0.02f) * 0.998f;
		return _y * 3.5f;
	}
}

/// <summary>
/// Smooth random curve: cosine interpolation between random targets, for amplitude or
/// position modulation that must not sound like noise.
/// </summary>
public sealed class Drift
{
	private readonly Rand _r;
	private readonly float _step;
	private float _a, _b, _t;

	public Drift(Rand r, float hz)
	{
		_r = r;
		// The fraction of a segment covered per sample. At 2 Hz, a new target is drawn every 22050
		// samples.
		_step = hz / Dsp.Rate;
		_a = r.White();
		_b = r.White();
	}

	public float Next()
	{
		_t += _step;
		// On reaching the target, it becomes the new start and one more value is drawn from the
		// shared Rand.
		if (_t >= 1f) { _t -= 1f; _a = _b; _b = _r.White(); }
		// A cosine ease, so the curve arrives at each target with zero slope and has no corners.
		float s = 0.5f - 0.5f * MathF.Cos(MathF.PI * _t);
		return _a + (_b - _a) * s;
	}
}
