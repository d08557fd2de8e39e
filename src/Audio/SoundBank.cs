/*
 * Renders the audio for every Snd value once on background threads and hands out Godot streams
 * built from it. Prepare maps each enum name to a public static method of Recipes and its
 * SoundAttribute. Start sorts the sounds by urgency and renders each variant to 16-bit bytes in
 * parallel. On the caller's thread, Get prints queued messages and wraps the bytes in an
 * AudioStreamWav, returning null while the sound is pending. Export renders to WAV files
 * synchronously, without Start.
 */
using Godot;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace CampingManager.Audio;

/// <summary>
/// Renders every sound from its recipe in Recipes, found by name, and holds the results.
///
/// Rendering is paid once: a seed composes the samples, the samples become bytes, and the bytes
/// become a stream on first use. The worker publishes into `_pcm[s]` and then
/// `Volatile.Write(ref _ready[s], 1)`, so a sound is only played once it is complete.
/// </summary>
public static class SoundBank
{
    static readonly Snd[] All = Enum.GetValues<Snd>();

    static MethodInfo[] _recipes;
    static SoundAttribute[] _info;
    static byte[][][] _pcm;                // every variant's bytes, once rendered
    static AudioStreamWav[][] _streams;    // a stream per variant, built from the bytes
    static int[] _ready;                   // set once a sound's bytes are in _pcm
    static readonly ConcurrentQueue<string> Errors = new();
    static readonly Rand Pick = new(System.Environment.TickCount);
    /// <summary>
    /// Set after the whole parallel pass, whether or not every sound succeeded.
    /// </summary>
    static int _done;

    public static bool Started { get; private set; }

    public static void Start()
    {
        if (Started)
        {
            return;
        }

        Started = true;
        Prepare();

        // Most urgent sounds first.
        var order = (Snd[])All.Clone();
        Array.Sort(order, (a, b) => Priority(a).CompareTo(Priority(b)));

        Task.Run(() =>
        {
            var clock = Stopwatch.StartNew();
            // One core is left for the main thread, and with a single core the pass still runs on
            // one worker.
            Parallel.ForEach(order, new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, System.Environment.ProcessorCount - 1) }, s =>
            {
                try
                {
                    var variants = new byte[_info[(int)s].Variants][];
                    for (var v = 0; v < variants.Length; v++)
                    {
                        // The dither seed is fixed per sound and variant, so the bytes repeat
                        // across runs: enum value 2 with variant 1 gives 2 * 31 + 1 = 63.
                        variants[v] = Wav.ToPcm16(Render(s, v), (int)s * 31 + v);
                    }

                    _pcm[(int)s] = variants;
                    Volatile.Write(ref _ready[(int)s], 1);
                }
                catch (Exception e)
                {
                    // A failing sound only logs: its ready flag stays 0, so Get keeps returning
                    // null for it and Play stays silent. The message waits in the queue until Get
                    // prints it.
                    Errors.Enqueue($"Sound {s} failed: {e.InnerException?.Message ?? e.Message}");
                }
            });

            Errors.Enqueue($"info: {All.Length} sounds rendered in {clock.ElapsedMilliseconds} ms");
            Volatile.Write(ref _done, 1);
        });
    }

    /// Four buckets, lowest rendered first.
    static int Priority(Snd s)
    {
        // Sounds whose enum name starts with Ui are rendered first. The other buckets read _info,
        // so Prepare must have run.
        if (s.ToString().StartsWith("Ui"))
        {
            return 0;
        }

        return s is Snd.Songbird or Snd.Crickets or Snd.Wind or Snd.Crowd
            ? 1
            : _info[(int)s].Loop
                ? 2
                : 3;
    }

    /// Builds the lookup tables without rendering anything.
    static void Prepare()
    {
        if (_recipes != null)
        {
            return;
        }

        _recipes = new MethodInfo[All.Length];
        _info = new SoundAttribute[All.Length];
        _pcm = new byte[All.Length][][];
        _streams = new AudioStreamWav[All.Length][];
        _ready = new int[All.Length];
        foreach (var s in All)
        {
            // Each enum name must match a public static method of Recipes exactly, or Prepare
            // throws. A missing SoundAttribute falls back to its constructor's defaults.
            var m = typeof(Recipes).GetMethod(s.ToString(), BindingFlags.Public | BindingFlags.Static)
                    ?? throw new InvalidOperationException($"No recipe for the sound {s}");
            _recipes[(int)s] = m;
            _info[(int)s] = m.GetCustomAttribute<SoundAttribute>() ?? new SoundAttribute();
        }
    }

    /// The recipe's own stream, seeded so a re-render is byte-identical.
    static float[] Render(Snd s, int v)
    {
        var rng = new Rand(Rand.Seed(s.ToString(), v));
        // The recipe is invoked with the seeded generator and the variant index and must return
        // float samples.
        return (float[])_recipes[(int)s].Invoke(null, [rng, v]);
    }

    /// True once every sound has finished rendering.
    public static bool AllReady => Started && Volatile.Read(ref _done) != 0;

    /// True when the sound was declared as a loop.
    public static bool IsLoop(Snd s) => _info != null && _info[(int)s].Loop;

    /// How many variants a sound has.
    public static int Variants(Snd s) => _info?[(int)s].Variants ?? 1;

    /// The rendered stream, or null this early. Unless a variant is named, one is picked at random.
    public static AudioStreamWav Get(Snd s, int variant = -1)
    {
        // Worker messages are drained on every call. Those tagged "info: " are printed without the
        // 6-character tag, and the rest are pushed as errors.
        while (Errors.TryDequeue(out var failure))
        {
            if (failure.StartsWith("info: "))
            {
                GD.Print(failure[6..]);
                continue;
            }

            GD.PushError(failure);
        }

        if (!Started || Volatile.Read(ref _ready[(int)s]) == 0)
        {
            return null;   // still rendering — play again in a moment
        }

        var pcm = _pcm[(int)s];                           // every variant's bytes
        var streams = _streams[(int)s] ??= new AudioStreamWav[pcm.Length];
        // A named variant wraps around, so variant 5 of a three-variant sound gives 2.
        var n = variant < 0 ? Pick.Int(pcm.Length) : variant % pcm.Length;
        if (streams[n] == null)
        {
            streams[n] = new AudioStreamWav
            {
                Format = AudioStreamWav.FormatEnum.Format16Bits,
                MixRate = Dsp.Rate,
                Stereo = false,
                Data = pcm[n],
            };

            if (_info[(int)s].Loop)
            {
                streams[n].LoopMode = AudioStreamWav.LoopModeEnum.Forward;
                streams[n].LoopBegin = 0;
                // Mono 16-bit audio takes two bytes per frame, so 88200 bytes end the loop at
                // frame 44100, one second at 44100 Hz.
                streams[n].LoopEnd = pcm[n].Length / 2;   // frames
            }
        }

        return streams[n];
    }

    /// Releases every stream.
    public static void Release()
    {
        if (_streams == null)
        {
            return;
        }

        foreach (var variants in _streams)
        {
            if (variants == null)
            {
                continue;
            }

            for (var v = 0; v < variants.Length; v++)
            {
                variants[v]?.Dispose();
                // Only the streams are cleared. _pcm and the ready flags stay, so a later Get
                // builds fresh streams from the kept bytes.
                variants[v] = null;
            }
        }
    }

    /// Writes every variant of every sound to `dir/Name_N.wav` for auditioning, and returns how
    /// many failed.
    public static int Export(string dir)
    {
        // Needs only the lookup tables. Rendering runs here on the calling thread, and the same
        // seeds give the same samples as in game.
        Prepare();
        Directory.CreateDirectory(dir);
        var failures = 0;
        var clock = Stopwatch.StartNew();
        foreach (var s in All)
        {
            for (var v = 0; v < _info[(int)s].Variants; v++)
            {
                try
                {
                    var audio = Render(s, v);
                    // File numbers are 1-based, so variant 0 becomes Name_1.wav. Write dithers
                    // with its default seed 1, so the file bytes can differ slightly from those
                    // played in game.
                    Wav.Write(Path.Combine(dir, $"{s}_{v + 1}.wav"), audio);
                }
                catch (Exception e)
                {
                    GD.PrintErr($"{s} {v + 1}: {e.InnerException?.Message ?? e.Message}");
                    failures++;
                }
            }
        }

        GD.Print($"Wrote {All.Length} sounds to {dir} in {clock.Elapsed.TotalSeconds:0.0} s.");
        return failures;
    }
}

/// Turns float samples into dithered 16-bit PCM and writes a canonical mono WAV with a 44-byte
/// header.
public static class Wav
{
    public static byte[] ToPcm16(float[] samples, int seed = 1)
    {
        var rng = new Rand(seed);
        var bytes = new byte[samples.Length * 2];
        for (var i = 0; i < samples.Length; i++)
        {
            // Each sample is scaled by 32767, offset by the difference of two generator draws,
            // rounded and clamped, so 0.5 gives 16383.5 before the offset and values beyond ±1
            // saturate. The result is stored low byte first.
            var s = (short)Math.Clamp(MathF.Round(samples[i] * 32767 + (rng.Next() - rng.Next())), short.MinValue, short.MaxValue);
            bytes[i * 2] = (byte)(s & 0xFF);
            bytes[i * 2 + 1] = (byte)((s >> 8) & 0xFF);
        }

        return bytes;
    }

    public static void Write(string path, float[] samples, int rate = Dsp.Rate)
    {
        var data = ToPcm16(samples);
        using var o = new BinaryWriter(File.Create(path));
        o.Write("RIFF"u8);
        // The RIFF size counts everything after these 8 bytes, which is 36 header bytes plus the
        // data, so one second of mono audio at 44100 Hz gives 88200 + 36 = 88236.
        o.Write(36 + data.Length);
        o.Write("WAVEfmt "u8);
        o.Write(16);
        o.Write((short)1);
        o.Write((short)1);
        o.Write(rate);
        // The byte rate and block align assume one channel of 16-bit samples, two bytes per frame.
        o.Write(rate * 2);
        o.Write((short)2);
        o.Write((short)16);
        o.Write("data"u8);
        o.Write(data.Length);
        o.Write(data);
    }
}
