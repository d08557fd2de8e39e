/*
 * Tests of the sound library: every Snd rendered by its recipe and written as a WAV file the way
 * the --sounds export does it, then the rules the rendering rests on: filters, 16-bit conversion,
 * seeded repeatability and the length and level a loop and a one-shot are finished to.
 */
using System.Reflection;
using CampingManager.Audio;
using Xunit;

namespace CampingManager.Tests;

public class AudioTests
{
    /// <summary>Renders a sound the way SoundBank does: the recipe named after it, seeded by name and variant.</summary>
    static float[] Render(Snd s, int v)
    {
        var m = typeof(Recipes).GetMethod(s.ToString(), BindingFlags.Public | BindingFlags.Static);
        Assert.True(m != null, $"no recipe for {s}");
        return (float[])m!.Invoke(null, [new Rand(Rand.Seed(s.ToString(), v)), v])!;
    }

    [Fact]
    public void EverySoundExportsAsAValidNonSilentWav()
    {
        var dir = Path.Combine(Path.GetTempPath(), "cm-sounds-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            foreach (var s in Enum.GetValues<Snd>())
            {
                var path = Path.Combine(dir, $"{s}_1.wav");
                Wav.Write(path, Render(s, 0));
                var bytes = File.ReadAllBytes(path);
                Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(bytes, 0, 4));
                Assert.Equal("WAVE", System.Text.Encoding.ASCII.GetString(bytes, 8, 4));
                Assert.Equal(bytes.Length - 8, BitConverter.ToInt32(bytes, 4));
                Assert.Equal(44100, BitConverter.ToInt32(bytes, 24));
                Assert.Equal(bytes.Length - 44, BitConverter.ToInt32(bytes, 40));
                int peak = 0;
                for (int i = 44; i + 1 < bytes.Length; i += 2) peak = Math.Max(peak, Math.Abs((int)BitConverter.ToInt16(bytes, i)));
                Assert.True(peak > 3000, $"{s} is silent (peak {peak})");
            }
        }
        finally { Directory.Delete(dir, true); }
    }

    [Fact]
    public void LowAndHighPassSplitTheSpectrum()
    {
        static float Through(Biquad f, float hz)
        {
            var y = new float[4410];
            for (int i = 0; i < y.Length; i++) y[i] = f.Process(MathF.Sin(Dsp.Tau * hz * i / Dsp.Rate));
            return Dsp.Rms(y[2205..]) / MathF.Sqrt(0.5f);
        }
        Assert.True(Through(Biquad.LowPass(1000f), 100f) > 0.95f);
        Assert.True(Through(Biquad.LowPass(1000f), 8000f) < 0.03f);
        Assert.True(Through(Biquad.HighPass(1000f), 100f) < 0.03f);
        Assert.True(Through(Biquad.HighPass(1000f), 8000f) > 0.95f);
        // A band-pass built by the cookbook's 0 dB form passes its centre at unity.
        Assert.InRange(Through(Biquad.BandPass(2000f, 4f), 2000f), 0.95f, 1.05f);
    }

    [Fact]
    public void Pcm16RoundsAndSaturates()
    {
        var pcm = Wav.ToPcm16([1.5f, -1.5f, 0f, 0.5f]);
        short At(int i) => BitConverter.ToInt16(pcm, i * 2);
        Assert.Equal(short.MaxValue, At(0));
        Assert.Equal(short.MinValue, At(1));
        // The dither is the difference of two draws in [0, 1), so it moves a sample by at most one step.
        Assert.InRange(At(2), -1, 1);
        Assert.InRange(At(3), 16383 - 1, 16384 + 1);
    }

    [Fact]
    public void TheSameSeedRendersTheSameSamples()
    {
        Assert.Equal(Render(Snd.Songbird, 3), Render(Snd.Songbird, 3));
        Assert.NotEqual(Render(Snd.Songbird, 3), Render(Snd.Songbird, 4));
    }

    [Fact]
    public void LoopsAndOneShotsAreFinishedToTheirLengthAndLevel()
    {
        // Wind renders 18.5 s and its 2.5 s crossfade is folded away, leaving a 16 s loop at -20 dB RMS.
        var wind = Render(Snd.Wind, 0);
        Assert.Equal(Dsp.N(18.5f) - Dsp.N(2.5f), wind.Length);
        Assert.InRange(Dsp.ToDb(Dsp.Rms(wind)), -20.5f, -19.5f);
        Assert.True(Dsp.Peak(wind) <= Dsp.Db(-1f) + 1e-4f);
        // Crickets are mixed by LoopMix onto exactly 10 s, and the wrap is no bigger a step than the loop's own.
        var crickets = Render(Snd.Crickets, 0);
        Assert.Equal(Dsp.N(10f), crickets.Length);
        Assert.True(MathF.Abs(crickets[0] - crickets[^1]) < 4f * Dsp.Rms(crickets));
        // A one-shot keeps its buffer length and is normalised to a -1 dB peak.
        var plop = Render(Snd.Plop, 0);
        Assert.Equal(Dsp.N(0.45f), plop.Length);
        Assert.Equal(Dsp.Db(-1f), Dsp.Peak(plop), 3);
    }
}
