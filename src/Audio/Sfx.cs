/*
 * Sets up three audio buses under Master and a six-player pool that plays effects rendered by
 * SoundBank. Init returns at once while an instance exists; otherwise it adds the buses if absent,
 * attaches a single instance to the host and applies the volumes. _Ready then fills the pool and
 * watches the scene tree, so each button added to the tree afterwards plays a click or toggle. The
 * static Play goes through that instance and returns silently before Init, within 40 ms of the
 * same sound, or while the sound has no rendered data.
 */
using Godot;
using System;
using System.Collections.Generic;

namespace CampingManager.Audio;

/// <summary>
/// Plays the game's sound effects through a small pool of players. It also sets up the buses they
/// run on: Ambience, World and Interface, all feeding Master.
/// </summary>
public sealed partial class Sfx : Node
{
    public const string AmbienceBus = "Ambience";
    public const string WorldBus = "World";
    public const string InterfaceBus = "Interface";

    static Sfx _instance;

    public static void Init(Node host)
    {
        if (_instance != null)
        {
            return;
        }

        // Three buses — Ambience for the place, World for what the player does to it, Interface
        // for the player — all feeding Master.
        if (AudioServer.GetBusIndex(WorldBus) < 0)
        {
            // The World bus stands for all three, so if it already exists this whole block is
            // skipped, limiter included, and a later Init adds nothing twice.
            foreach (var name in new[] { AmbienceBus, WorldBus, InterfaceBus })
            {
                AudioServer.AddBus();
                var bus = AudioServer.BusCount - 1;
                AudioServer.SetBusName(bus, name);
                AudioServer.SetBusSend(bus, "Master");
            }

            // Bus 0 is Master, so the limiter caps the summed output of every bus at -0.5 dB.
            AudioServer.AddBusEffect(0, new AudioEffectHardLimiter { CeilingDb = -0.5f, PreGainDb = 0 });
        }

        _instance = new Sfx { Name = "Sfx" };
        host.AddChild(_instance);
        ApplyVolumes();
    }

    /// Push the three volume settings to their buses.
    public static void ApplyVolumes()
    {
        Set("Master", Settings.Volume(VolumeKind.Master));
        Set(AmbienceBus, Settings.Volume(VolumeKind.Ambience));
        Set(InterfaceBus, Settings.Volume(VolumeKind.Interface));
    }

    static void Set(string bus, float v)
    {
        var i = AudioServer.GetBusIndex(bus);
        if (i < 0)
        {
            return;
        }

        // The level is squared before conversion and muted below 0.005: v = 0.5 gives 0.25, about
        // -12 dB, and v = 0 mutes while the 0.0001 floor keeps the level at -80 dB rather than
        // negative infinity.
        AudioServer.SetBusMute(i, v < 0.005f);
        AudioServer.SetBusVolumeDb(i, Mathf.LinearToDb(Mathf.Max(v * v, 0.0001f)));
    }

    readonly AudioStreamPlayer[] _players = new AudioStreamPlayer[6];
    readonly Dictionary<Snd, ulong> _lastPlayed = [];
    int _next;
    readonly Rand _r = new(77);

    public override void _Ready()
    {
        for (var slot = 0; slot < _players.Length; slot++)
        {
            _players[slot] = new AudioStreamPlayer { Bus = InterfaceBus };
            AddChild(_players[slot]);
        }

        GetTree().NodeAdded += Hook;
    }

    public override void _ExitTree()
    {
        GetTree().NodeAdded -= Hook;
        if (_instance == this)
        {
            _instance = null;
        }

        foreach (var p in _players)
        {
            p.Stop();
            p.Stream = null;
        }

        SoundBank.Release();
    }

    /// Every button in the scene — the whole overlay tree and whatever gets built later — clicks
    /// and toggles without the code that made it knowing this class exists.
    void Hook(Node n)
    {
        if (n is not BaseButton b || b.HasMeta("sfx"))
        {
            return;
        }

        // The marker stops a second handler from being attached when the same button leaves and
        // re-enters the tree and NodeAdded fires again.
        b.SetMeta("sfx", true);
        b.Pressed += () =>
        {
            Play(b.ToggleMode ? Snd.UiToggle : Snd.UiClick);
        };
    }

    /// Play once, immediately, with an extra gain in dB. The same sound again within 40 ms is dropped.
    public static void Play(Snd s, float db = 0)
    {
        var me = _instance;
        if (me == null)
        {
            return;
        }

        var ms = Time.GetTicksMsec();
        if (me._lastPlayed.TryGetValue(s, out var last) && ms - last < 40)
        {
            return;
        }

        var pcm = SoundBank.Get(s);
        if (pcm == null)
        {
            return;
        }

        // Stamped only when the sound actually plays, so a click at 1000 ms drops one at 1030 ms
        // but plays one at 1045 ms.
        me._lastPlayed[s] = ms;
        var p = me._players[me._next];
        me._next = (me._next + 1) % me._players.Length;
        p.Stream = pcm;
        p.VolumeDb = db + Gain(s);
        p.PitchScale = me._r.Range(0.97f, 1.03f);
        p.Play();
    }

    static float Gain(Snd s) => s switch
    {
        Snd.UiClick or Snd.UiToggle => -14,
        Snd.UiOpen or Snd.UiClose or Snd.UiPage or Snd.Pause or Snd.Unpause => -16,
        Snd.UiDeny => -12,
        Snd.UiNotify or Snd.UiBadNews => -15,
        Snd.Coins or Snd.Stamp => -12,
        _ => -10,
    };
}
