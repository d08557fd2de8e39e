/*
 * Plays all of the game's audio from a per-frame read of the world and camera, and never writes
 * back to either. _Process puts the listener above the camera focus, then runs the passes in a
 * fixed order: weather and crowd beds on non-positional players, a capped set of positional loops
 * chosen by score, Doppler-pitched race cars, agent reactions and footsteps, vehicle and building
 * state changes, the barrier, and wildlife timers. Every one-off sound goes through Shot, which
 * shares a round-robin pool of voices and enforces a 30 ms gap per sound. Delayed sounds wait in a
 * queue that is drained at the end of each frame. World removal events drop the matching entries
 * from the listening, car and use-count dictionaries.
 */
using System;
using System.Collections.Generic;
using CampingManager.Audio;
using CampingManager.Content;
using CampingManager.Core;
using CampingManager.Sim;
using Godot;

namespace CampingManager.View;

/// <summary>
/// Everything you hear. Reads the world but never changes it.
///
/// A player pool with round-robin so the same crunch is not heard twice, a
/// short gap per sound so a swarm does not bury the rest, beds whose volume
/// tracks a condition, loops keyed to a thing, state changes that audibly go
/// past, and engines that rise with revs rather than once.
/// </summary>
public sealed partial class SoundScape : Node3D
{
    private readonly Game _g;
    /// <summary>
    /// Read through the game on every access, so it follows whichever World the game holds at that
    /// moment.
    /// </summary>
    private World W => _g.W;
    /// <summary>
    /// Fixed seed, so the random pitches, offsets and timings follow the same sequence whenever the
    /// calls come in the same order.
    /// </summary>
    private readonly Rng _r = new(9137);

    /// <summary>
    /// The only listener; _Ready makes it current, so 3D players are heard from here and not from
    /// the camera.
    /// </summary>
    private AudioListener3D _ear;
    /// <summary>
    /// Camera focus on the ground. It is the centre for every distance gate except Shot's and
    /// Wish's, which measure from the raised ear.
    /// </summary>
    private Vector3 _ground;
    /// <summary>
    /// Zoom weight from camera distance. The beds and crowd use it as a blend between close-up (0)
    /// and high overhead (1).
    /// </summary>
    private float _height;
    /// <summary>
    /// Game speed capped at 2. At zero or below, the sim-timed reactions, engines, race cars and
    /// car events stop.
    /// </summary>
    private float _simRate;
    /// <summary>
    /// Real seconds, built from clamped frame times. The 30 ms shot gap and the delayed queue both
    /// run on this clock, not on sim time.
    /// </summary>
    private float _time;

    public SoundScape(Game g)
    {
        _g = g;
        Name = "SoundScape";
    }

    /// <summary>
    /// Builds every player up front: the listener, then the one-shot pool, then the loop spots.
    /// After that, Shot and UpdatePlaced only reuse players and never create them.
    /// </summary>
    public override void _Ready()
    {
        _ear = new AudioListener3D();
        AddChild(_ear);
        _ear.MakeCurrent();
        // ShotVoices players, all children of this node, so the FindChildren in _ExitTree reaches
        // them.
        for (int i = 0; i < ShotVoices; i++)
        {
            var p = Player3D();
            AddChild(p);
            _shots.Add(p);
        }
        // One spot per loop voice. A null Key marks a spot as free.
        for (int i = 0; i < PlacedLoops; i++)
        {
            var p = Player3D();
            AddChild(p);
            _spots.Add(new Spot { P = p });
        }
        // Entries for removed objects are dropped here, so a dictionary keyed by a removed agent,
        // vehicle or structure does not keep it.
        W.GuestRemoved += g => _ears.Remove(g);
        W.StaffRemoved += s => _ears.Remove(s);
        W.AnimalRemoved += a => _ears.Remove(a);
        W.VehicleRemoved += v => _cars.Remove(v);
        W.StructureRemoved += s => _uses.Remove(s);
        // A new animal bleats once at -4 dB. Shot's 70 m range check still applies, so an animal
        // added far off is silent.
        W.AnimalAdded += a => Shot(Snd.Goat, a.Pos, -4, 7);
        W.MessagePosted += OnMessage;
        // A static event, subscribed here and unsubscribed in _ExitTree.
        EnvironmentView.Lightning += OnLightning;
    }

    /// <summary>
    /// Stops every player and drops its stream before the node leaves the tree.
    /// </summary>
    public override void _ExitTree()
    {
        EnvironmentView.Lightning -= OnLightning;
        // A recursive search with owned set to false, so pool voices, loop spots and bed players
        // added by code are all found.
        foreach (var n in FindChildren("*", "AudioStreamPlayer3D", true, false)) Silence(n);
        foreach (var n in FindChildren("*", "AudioStreamPlayer", true, false)) Silence(n);
        // Race-car players hang under the racer nodes, not under this one, so the searches above
        // do not reach them.
        foreach (var r in _race) Silence(r.p);
    }

    /// <summary>
    /// Handles both player types. Any other node is ignored.
    /// </summary>
    private static void Silence(Node n)
    {
        if (n is AudioStreamPlayer3D a)
        {
            a.Stop();
            a.Stream = null;
            return;
        }
        if (n is AudioStreamPlayer b)
        {
            b.Stop();
            b.Stream = null;
        }
    }

    /// <summary>
    /// Shared settings for every positional voice: the World bus, inverse-distance falloff, a
    /// distance filter starting at 6 kHz with -18 dB, and a 3 dB ceiling.
    /// </summary>
    private static AudioStreamPlayer3D Player3D() => new()
    {
        Bus = "World",
        AttenuationModel = AudioStreamPlayer3D.AttenuationModelEnum.InverseDistance,
        AttenuationFilterCutoffHz = 6000,
        AttenuationFilterDb = -18,
        MaxDb = 3,
    };

    public override void _Process(double delta)
    {
        // Frame time is clamped to 0.1 s, so after a stall the fades, countdowns and the race-car
        // velocity estimate advance by at most a tenth of a second.
        float dt = (float)Math.Min(delta, 0.1);
        _time += dt;
        var cam = _g.Cam;
        _ground = cam.Focus;
        // Zooming from 15 to 160 units moves _height across its range.
        _height = Dsp.Smooth(15, 160, cam.Distance);
        // The ear rises with zoom, 2 m plus 30% of camera distance. At distance 100 it sits 32 m
        // above the focus, so close sounds thin out as the player zooms out.
        _ear.GlobalPosition = cam.Focus + Vector3.Up * (2 + cam.Distance * 0.3f);
        // Orientation copied from the camera, so left and right panning matches the screen.
        _ear.GlobalBasis = cam.Camera.GlobalBasis;
        _simRate = MathF.Min(Game.Speeds[_g.Speed], 2);
        // The beds come first and the delayed queue comes last. Sounds that a pass queues this
        // frame are then checked against the clock in the same frame.
        UpdateBeds(dt);
        UpdatePlaced(dt);
        UpdateRaceCars(dt);
        UpdatePeople(dt);
        UpdateCars(dt);
        UpdateBuildings();
        UpdateBarrier();
        UpdateWildlife(dt);
        UpdateDelayed();
    }

    /// <summary>
    /// A text summary: playing beds with their linear level in dB plus the bed offset, occupied
    /// loop spots with volume and distance to the ear, the count of audible race cars, and the
    /// total number of shots.
    /// </summary>
    public string Describe()
    {
        var beds = new List<string>();
        foreach (var (s, b) in _beds)
            if (b.P != null && b.P.Playing)
                beds.Add($"{s} {Mathf.LinearToDb(b.Vol) + BedGain(s):0} dB");
        var places = new List<string>();
        foreach (var sp in _spots)
            if (sp.Key != null)
                places.Add($"{sp.S} {sp.P.VolumeDb:0} dB at {sp.Pos.DistanceTo(_ear.GlobalPosition):0} m");
        // Counts race cars whose player is running, which is those visible while the sim runs.
        int racing = 0;
        foreach (var r in _race)
            if (r.p.Playing) racing++;
        return $"race cars: {racing}, beds: {string.Join(", ", beds)}\nplaces: {string.Join(", ", places)}\nshots so far: {_shotCount}";
    }

    // ===========================================================================
    //  One-shots
    // ===========================================================================

    /// <summary>Steps, doors, taps. Round-robin so the same crunch is not three feet.</summary>
    private const int ShotVoices = 32;
    /// <summary>
    /// Pool of one-shot voices, filled in _Ready.
    /// </summary>
    private readonly List<AudioStreamPlayer3D> _shots = [];
    /// <summary>
    /// Round-robin cursor. It advances once per played shot, whichever voice was used.
    /// </summary>
    private int _nextShot;
    /// <summary>
    /// Last time, in _time seconds, that each sound was started. Only sounds that actually played
    /// are recorded.
    /// </summary>
    private readonly Dictionary<Snd, float> _lastShot = [];
    /// <summary>
    /// Three gates run before a voice is touched: distance from the ear against range, the
    /// per-sound 30 ms gap, and a missing stream. For example, StepGrass at 5.00 s plays, at 5.02 s
    /// it is dropped, and at 5.04 s it plays again.
    /// </summary>
    public void Shot(Snd s, Vector3 pos, float db = 0, float unit = 6, float pitch = 1, float range = 70)
    {
        // Measured from the raised ear, so zooming out also culls ground sounds.
        if (pos.DistanceTo(_ear.GlobalPosition) > range) return;
        // No more than one per 30 ms, or a wasp swarm buries everything.
        if (_lastShot.TryGetValue(s, out var t0) && _time - t0 < 0.03f) return;
        // A missing stream returns before the gap time is stamped, so it does not hold back the
        // next attempt.
        var st = SoundBank.Get(s);
        if (st == null) return;
        _lastShot[s] = _time;
        // Take the first voice that is free; if all are busy, the next in turn
        // is cut off.
        AudioStreamPlayer3D p = null;
        // The search starts at the cursor. With the cursor at 5, voices 5 and 6 busy and voice 7
        // idle, voice 7 is chosen.
        for (int k = 0; k < _shots.Count && p == null; k++)
        {
            var c = _shots[(_nextShot + k) % _shots.Count];
            if (!c.Playing) p = c;
        }
        // When every voice is busy, the voice at the cursor is restarted with the new sound.
        p ??= _shots[_nextShot];
        _nextShot = (_nextShot + 1) % _shots.Count;
        p.Stream = st;
        p.GlobalPosition = pos;
        p.UnitSize = unit;
        // MaxDistance equals the gate range, so the player falls silent at the distance where Shot
        // stops accepting the sound.
        p.MaxDistance = range;
        // Caller's dB plus the per-sound mix offset from Gain.
        p.VolumeDb = db + Gain(s);
        // About ±4% random pitch on top of the caller's pitch.
        p.PitchScale = pitch * _r.Range(0.96f, 1.04f); // No two steps alike.
        p.Play();
        // Counted only for Describe.
        _shotCount++;
    }
    private int _shotCount;

    /// <summary>
    /// Fires once, later: the doors after the handbrake, the bounce after the
    /// hit, the flush after the door.
    /// </summary>
    private readonly List<(float at, Snd s, Vector3 pos, float db, float unit)> _later = [];
    /// <summary>
    /// Stores an absolute due time on the _time clock. Unit and dB pass through, and pitch and
    /// range are fixed when the sound is fired.
    /// </summary>
    private void Later(float delay, Snd s, Vector3 pos, float db = 0, float unit = 6)
        => _later.Add((_time + delay, s, pos, db, unit));

    /// <summary>
    /// Walks backwards, so RemoveAt does not skip an entry. Items due in the same frame therefore
    /// fire newest first.
    /// </summary>
    private void UpdateDelayed()
    {
        for (int i = _later.Count - 1; i >= 0; i--)
        {
            var q = _later[i];
            // Not yet due; it stays in the queue. A due item that Shot then drops, because of the
            // gap or a missing stream, is gone and is not retried.
            if (_time < q.at) continue;
            _later.RemoveAt(i);
            // A wide range, so a queued sound is still heard after the camera
            // has moved on.
            Shot(q.s, q.pos, q.db, q.unit, 1, 400);
        }
    }

    /// <summary>
    /// The mix: a gain in dB per sound. Footsteps sit lowest; thunder and
    /// building work on top.
    /// </summary>
    private static float Gain(Snd s) => s switch
    {
        Snd.StepGrass or Snd.StepGravel or Snd.StepHard or Snd.StepWood => -16,
        Snd.Songbird => -10, Snd.Gull or Snd.Crow => -12,
        Snd.Owl or Snd.Duck or Snd.Woodpecker => -13,
        Snd.ThunderNear => 2, Snd.ThunderFar => -2,
        Snd.Hammer => -8,
        Snd.Sweep or Snd.GlassClink or Snd.Cutlery => -14,
        Snd.SwimSplash or Snd.Plop => -11,
        Snd.Snore => -14, Snd.TentZip or Snd.WoodDoor => -10, Snd.ToiletFlush => -12,
        Snd.CameraShutter => -14,
        Snd.CarHorn => -10, Snd.CarDoor or Snd.CarBoot or Snd.Handbrake => -9,
        Snd.Till or Snd.Coins or Snd.DeskBell => -12,
        Snd.BuildThud or Snd.Demolish => -4, Snd.Dig => -8,
        _ => -8,
    };

    /// <summary>
    /// UI cue first, only when the UI is shown. Then, for messages with a focus position, a
    /// positional raccoon sound, whether or not the UI is shown.
    /// </summary>
    private void OnMessage(Message m)
    {
        // The news desk, not the campers: raccoons sneaking off, ovens smoking.
        if (_g.ShowUi)
            Sfx.Play(m.Kind switch
            {
                MsgKind.Bad    => Snd.UiBadNews,
                MsgKind.Review => Snd.UiPage,
                MsgKind.Money  => Snd.Coins,
                _              => Snd.UiNotify,
            });
        // Focus is nullable. Without it there is nowhere to place the sound, so the raccoon check
        // is skipped. The sound is heard within 200 m of the ear.
        if (m.Focus is { } at)
        {
            // Animals at a Focus are, to the roster, raccoons. The message is the
            // only thing that says so.
            if (m.Text.Contains("raccoons", StringComparison.OrdinalIgnoreCase) || IsRaccoonNews(m.Text))
                Shot(Snd.Raccoons, at, 0, 8, 1, 200);
        }
    }

    /// <summary>
    /// Whether a news message is one of the vermin's. Compares against the
    /// translated text, so it keeps working in any language.
    /// </summary>
    private static bool IsRaccoonNews(string text)
        => Fits(text, Loc.T("The night watch spotted raccoons sneaking towards {0} and shone a torch at them. They left, muttering."))
        || Fits(text, Loc.T("A gang of raccoons raided {0} overnight. They took the crisps and left the wrappers. More bins might discourage them."));

    /// <summary>Whether <paramref name="text"/> has the shape of this format, whatever its numbers are.</summary>
    private static bool Fits(string text, string format)
    {
        // Only the first {0} is treated as a hole: the text must start with everything before it
        // and end with everything after it. For example, "A {0} B" matches "A lake B". Without {0}
        // the text must equal the format exactly.
        int i = format.IndexOf("{0}", StringComparison.Ordinal);
        return i < 0 ? text == format
            : text.StartsWith(format[..i], StringComparison.Ordinal) && text.EndsWith(format[(i + 3)..], StringComparison.Ordinal);
    }

    /// <summary>
    /// A 35% chance of a near crack 0.1–0.6 s after the flash, placed up to 60 m sideways and 80 m
    /// up from where the ear was. Otherwise a far roll 1.5–5 s later, up to 200 m sideways and 150
    /// m up, at most about 320 m away, still inside the queue's 400 m range.
    /// </summary>
    private void OnLightning()
    {
        // A near crack soon after the flash, or a far roll a few seconds later.
        if (_r.Chance(0.35f)) Later(_r.Range(0.1f, 0.6f), Snd.ThunderNear,
            _ear.GlobalPosition + new Vector3(_r.Range(-60, 60), 80, _r.Range(-60, 60)), 0, 200);
        else Later(_r.Range(1.5f, 5f), Snd.ThunderFar,
            _ear.GlobalPosition + new Vector3(_r.Range(-200, 200), 150, _r.Range(-200, 200)), 0, 300);
    }

    // ===========================================================================
    //  Beds
    // ===========================================================================
    private float _rain, _gale;

    /// <summary>
    /// P is a non-positional player created the first time the target rises above zero. Vol is the
    /// current linear level and Target the level it moves toward.
    /// </summary>
    private sealed class Bed { public AudioStreamPlayer P; public float Vol, Target; }
    private readonly Dictionary<Snd, Bed> _beds = [];

    /// <summary>
    /// Creates the entry on first use. Targets are clamped to 0–1, so callers can pass raw
    /// products.
    /// </summary>
    private void BedTo(Snd s, float target)
    {
        if (!_beds.TryGetValue(s, out var b))
            b = _beds[s] = new Bed();
        b.Target = Math.Clamp(target, 0, 1);
    }

    /// <summary>
    /// Works out a target for every bed from weather, hour, zoom and guests, then moves each bed's
    /// volume toward its target and starts or stops its player.
    /// </summary>
    private void UpdateBeds(float dt)
    {
        var w = W.Weather;
        float h = W.Clock.Hour;
        // _rain eases toward 1 in a storm, 0.6 in rain, and 0 otherwise, closing dt/6 of the gap
        // each frame (about 0.27% at 60 fps). A weather change therefore fades in over several
        // seconds.
        _rain += ((w is Weather.Rain or Weather.Storm ? w == Weather.Storm ? 1f : 0.6f : 0f) - _rain) * MathF.Min(1, dt / 6);
        // The same easing for storm-only gale, slightly quicker, at dt/5.
        _gale += ((w == Weather.Storm ? 1f : 0) - _gale) * MathF.Min(1, dt / 5);

        // Base wind level per weather. Storm falls to the 0.35 default, and the gale takes over
        // from there.
        float wind = w switch { Weather.Cloudy => 0.42f, Weather.Rain => 0.5f, Weather.Sunny => 0.3f, Weather.Heatwave => 0.2f, _ => 0.35f };
        // Wind grows with height, from ×0.6 to ×1.3, and gives up to 60% to the gale. Cloudy at
        // full height with no gale gives 0.42 × 1.3 = 0.546.
        BedTo(Snd.Wind, wind * (0.6f + 0.7f * _height) * (1 - _gale * 0.6f));
        // Gale level follows _gale, scaled from 70% close up to 100% high.
        BedTo(Snd.Gale, _gale * (0.7f + 0.3f * _height));

        // Light rain ramps in as _rain goes from 0.02 to 0.4, then loses up to half between 0.6
        // and 1. A full storm keeps half a light layer under the heavy one.
        BedTo(Snd.RainLight, Dsp.Smooth(0.02f, 0.4f, _rain) * (1f - 0.5f * Dsp.Smooth(0.6f, 1f, _rain)));
        // Heavy rain only starts once _rain passes 0.55, so plain rain at 0.6 adds only a little
        // of it.
        BedTo(Snd.RainHeavy, Dsp.Smooth(0.55f, 1f, _rain));

        // Insects take over when the birds stop. Up high, they are almost gone.
        float insects = h < 12 ? 1 - Dsp.Smooth(4.5f, 5.8f, h) : Dsp.Smooth(20.5f, 21.8f, h);
        // Insects is 1 before about 4.5 h and from about 21.8 h, and 0 in the day. Crickets top
        // out at 0.8, are silenced entirely at _rain 1, and are halved at full height.
        BedTo(Snd.Crickets, 0.8f * insects * (1f - _rain) * (1 - 0.5f * _height));
        bool hot = w is Weather.Sunny or Weather.Heatwave;
        // Grasshoppers need sunny or heatwave weather above 21 degrees, and play between about 10
        // h and 19.5 h.
        BedTo(Snd.Grasshoppers, hot && W.Temperature > 21
            ? 0.55f * Dsp.Smooth(10f, 12f, h) * (1 - Dsp.Smooth(18f, 19.5f, h)) * (1 - 0.6f * _height)
            : 0);

        // How many people, within earshot. "People" is the bed that carries the
        // length of the site, so it is rated by distance rather than being either
        // on or off the whole time you are there.
        int near = 0, any = 0;
        // Guests within 40 m of the focus count as near. The comparison uses squared distances.
        float r2 = 40f * 40f;
        // Only awake, visible guests are counted, both near and site-wide.
        foreach (var a in W.Guests)
            if (!a.Asleep && a.Visible)
            {
                any++;
                if (a.Pos.DistanceSquaredTo(_ground) < r2) near++;
            }
        // The close crowd grows with the square root of the near count and saturates at 36 guests.
        // Nine guests give 0.5. It thins with height.
        float crowd = Dsp.Clamp01(MathF.Sqrt(near) / 6f) * (1 - 0.6f * _height);
        // The site-wide crowd saturates at 144 guests, is scaled to 0.55, and grows with height.
        // Zoomed out, the whole site is heard faintly.
        float far = Dsp.Clamp01(MathF.Sqrt(any) / 12f) * 0.55f * _height;
        // The louder of the two wins, and full rain halves it.
        BedTo(Snd.Crowd, MathF.Max(crowd, far) * (1 - 0.5f * _rain));

        foreach (var (s, b) in _beds)
        {
            // Each bed's volume moves at most 0.5 per second toward its target, so a full fade
            // takes two seconds.
            b.Vol += Math.Clamp(b.Target - b.Vol, -dt * 0.5f, dt * 0.5f);
            if (b.P == null)
            {
                // No player is created while the target is zero. A missing stream leaves P null
                // and is retried the next frame.
                if (b.Target <= 0) continue;
                var st = SoundBank.Get(s);
                if (st == null) continue;
                // Plain players on the Ambience bus, so beds have no position and ignore the
                // listener.
                b.P = new AudioStreamPlayer { Stream = st, Bus = "Ambience" };
                AddChild(b.P);
            }
            // The 0.0001 floor keeps LinearToDb finite, at -80 dB.
            b.P.VolumeDb = Mathf.LinearToDb(MathF.Max(b.Vol, 0.0001f)) + BedGain(s);
            // Each bed starts at a random point in its stream, so beds started together are out of
            // step. Below 0.002 linear the player is stopped, not left playing silently.
            if (b.Vol > 0.002f && !b.P.Playing) b.P.Play((float)(_r.F() * b.P.Stream.GetLength()));
            else if (b.Vol <= 0.002f && b.P.Playing) b.P.Stop();
        }
    }

    /// <summary>
    /// Mix offsets in dB for beds, added on top of the linear level here and in Describe.
    /// </summary>
    private static float BedGain(Snd s) => s switch
    {
        Snd.Wind => -6, Snd.Gale => -3, Snd.RainLight => -7, Snd.RainHeavy => -2,
        Snd.Crickets => -10, Snd.Grasshoppers => -13, Snd.Crowd => -8,
        _ => -6,
    };

    // ===========================================================================
    //  Loops keyed to a thing
    // ===========================================================================

    private sealed class Spot
    {
        /// <summary>
        /// Owned for the spot's whole life; only its stream and settings change.
        /// </summary>
        public AudioStreamPlayer3D P;
        /// <summary>
        /// The owner of the loop: a feature, structure, vehicle, or a (object, Snd) tuple. Tuples
        /// compare by value through Equals, which is how matching finds them again. Null means the
        /// spot is free.
        /// </summary>
        public object Key;
        public Snd S;
        /// <summary>
        /// Linear current and target volume. Target is reset to zero every frame and only restored
        /// for kept wishes.
        /// </summary>
        public float Vol, Target;
        public Vector3 Pos;
        /// <summary>
        /// Target pitch. The player's PitchScale eases toward it, so engine revs glide.
        /// </summary>
        public float Pitch = 1;
    }
    private readonly List<Spot> _spots = [];

    /// <summary>
    /// Fourteen loops at most. Later camp sites have hundreds of buildings
    /// within earshot, and one voice per building is a roar; the loudest and
    /// nearest are what you hear.
    /// </summary>
    private const int PlacedLoops = 14;
    /// <summary>
    /// Rebuilt from scratch every frame.
    /// </summary>
    private readonly List<Want> _wants = [];
    private struct Want { public object Key; public Snd S; public Vector3 Pos; public float Vol, Pitch, Unit, Score; }
    /// <summary>
    /// Wishes under 0.01 volume or beyond 14 unit sizes are dropped. Score is vol × unit /
    /// max(unit, d): full volume inside the unit size, then 1/d beyond it. Waves (1, unit 14) at 28
    /// m score 0.5; a campfire (0.8, unit 4) at 2 m scores 0.8.
    /// </summary>
    private void Wish(object key, Snd s, Vector3 pos, float vol, float unit = 8, float pitch = 1)
    {
        if (vol <= 0.01f) return;
        float d = pos.DistanceTo(_ear.GlobalPosition);
        if (d > unit * 14) return;
        _wants.Add(new Want { Key = key, S = s, Pos = pos, Vol = vol, Pitch = pitch,
            Unit = unit, Score = vol * unit / MathF.Max(unit, d) });
    }

    /// <summary>
    /// Reused list of candidate engines with squared distance.
    /// </summary>
    private readonly List<(float d, Vehicle v)> _engines = [];

    /// <summary>
    /// Collects wishes from features, structures and nearby engines, keeps the highest scores up to
    /// PlacedLoops, then matches them to spots by key and sound and fades every spot toward its
    /// target.
    /// </summary>
    private void UpdatePlaced(float dt)
    {
        _wants.Clear();
        float h = W.Clock.Hour;
        // The focus on the ground plane, used to find each feature's nearest point.
        var onH = new Vector2(_ground.X, _ground.Z);

        foreach (var f in W.Features)
        {
            // Feature bounds are inclusive cell indices scaled by 3 to world units, so cells 2–4
            // become 6–15.
            var lo = new Vector2(f.X0 * 3, f.Z0 * 3); var hi = new Vector2((f.X1 + 1) * 3, (f.Z1 + 1) * 3);
            // Nearest point of the feature on the plan, and a spot in the air
            // above it. Anywhere, no state, nothing can go wrong.
            var p = onH.Clamp(lo, hi);
            // Half a metre above the nearest edge or inside point. As the camera moves along a
            // beach, the waves follow.
            var at = new Vector3(p.X, 0.5f, p.Y);
            switch (f.Kind)
            {
                case FeatureKind.Beach:
                    Wish(f, Snd.Waves, at, 1, 14);
                    break;
                case FeatureKind.Lake:
                    Wish(f, Snd.LakeLapping, at, 0.8f, 7);
                    break;
                // Festival noise only while the music is on, at full level from 21 h until 3 h and
                // 0.65 otherwise.
                case FeatureKind.Festival when f.MusicOn(h):
                    Wish(f, Snd.FestivalCrowd, f.StagePos + Vector3.Up * 3, h >= 21 || h < 3 ? 1 : 0.65f, 30);
                    break;
                case FeatureKind.CropCircles when f.UfoActive:
                    Wish(f, Snd.UfoHum, f.Center + Vector3.Up * 12, 1, 20);
                    break;
            }
        }

        // Only structures within 90 m of the focus can wish. A disabled food or bar structure also
        // wishes for a wasp swarm under a (structure, WaspSwarm) key, so it has its own spot.
        foreach (var s in W.Structures)
        {
            if (s.Center.DistanceSquaredTo(_ground) > 90 * 90) continue;
            var at = s.Center + Vector3.Up;
            // Computed once per structure and shared by the cases below.
            bool usable = s.IsUsable(W);
            switch (s.Def.Kind)
            {
                case BuildKind.Fountain when W.LightsOn:
                    Wish(s, Snd.Fountain, at, 0.7f, 4); break;
                case BuildKind.DuckPond:
                    Wish(s, Snd.LakeLapping, at, 0.35f, 4, 1.15f); break;
                case BuildKind.Showers:
                    // Showers get louder with occupants: 0.5 + 0.15 each, capped at 1. Three
                    // inside give 0.95.
                    if (s.Inside > 0) Wish(s, Snd.ShowerRunning, at, Math.Min(1f, 0.5f + s.Inside * 0.15f), 4); break;
                case BuildKind.HotTub:
                    if (usable) Wish(s, Snd.HotTub, at, 0.6f, 4); break;
                case BuildKind.SplashPad when usable && W.LightsOn:
                    Wish(s, Snd.SplashPad, at, 0.8f, 5); break;
                case BuildKind.Campfire:
                    // A campfire also crackles when it is unusable but someone is inside.
                    if (usable || s.Inside > 0) Wish(s, Snd.Campfire, at, 0.8f, 4); break;
                case BuildKind.BbqGrill:
                    // Sizzle only while some point is occupied by someone in the Grill animation.
                    if (s.Points.Exists(p => p.Occupant != null && p.Anim == Anim.Grill))
                        Wish(s, Snd.GrillSizzle, at, 0.7f, 3);
                    break;
                // Bar chatter grows with Busy: 0.35 + 0.1 per person, capped at 1. Four people
                // give 0.75.
                case BuildKind.Bar when usable && Busy(s) > 0:
                    Wish(s, Snd.BarChatter, at, Math.Min(1, 0.35f + Busy(s) * 0.1f), 7); break;
                case BuildKind.Laundrette:
                    if (s.Inside > 0) Wish(s, Snd.WashingMachine, at, 0.6f, 4); break;
                case BuildKind.BouncyCastle when usable && W.LightsOn:
                    Wish(s, Snd.Blower, at, 0.5f, 3); break;
                case BuildKind.Cinema when Busy(s) > 0:
                    // Dialogue is raised 3 m higher than the other building loops and carries
                    // further, at unit 9.
                    Wish(s, Snd.CinemaDialogue, at + Vector3.Up * 3, 0.8f, 9); break;
            }
            // A closed food stall or bar draws wasps.
            if (s.DisabledUntil > W.SimTime && (s.Def.Service is Service.Food or Service.Bar))
                Wish((s, Snd.WaspSwarm), Snd.WaspSwarm, at, 1, 4);
        }

        // Engines: the five nearest, pitched by power and revs. One voice each
        // is too many at forty vehicles.
        if (_simRate > 0)
        {
            // Skipped when the sim is stopped. The engine spots get no wishes, so they fade out.
            _engines.Clear();
            foreach (var v in W.Vehicles)
            {
                // Caravans, and anything parking or parked, have no running engine.
                if (v.Kind == VehicleKind.Caravan || v.State is VState.Waiting or VState.Parked) continue;
                float d2 = v.Pos.DistanceSquaredTo(_ground);
                // Only vehicles within 120 m of the focus are considered.
                if (d2 >= 120 * 120) continue;
                _engines.Add((d2, v));
            }
            // Nearest first, by squared distance.
            _engines.Sort((a, b) => a.d.CompareTo(b.d));
            // At most five engines reach the wish list, where they still compete with every other
            // loop.
            for (int k = 0; k < _engines.Count && k < 5; k++)
            {
                var v = _engines[k].v;
                // Speed can be negative; only its size matters here.
                float spd = MathF.Abs(v.Speed);
                var (snd, power) = EngineOf(v);
                // Pitch = power × a per-vehicle offset of 0.92–1.07 from Id mod 7 × revs of
                // 0.85–1.55 from speed capped at 14. A petrol car with Id 10 at 7 m/s gives 1 ×
                // 0.995 × 1.2 ≈ 1.19.
                float pitch = power * (0.92f + (v.Id % 7) * 0.025f)
                    * (0.85f + Math.Min(spd, 14) / 14f * 0.7f);
                // Idle at 0.35 below 0.2 speed. Moving starts at 0.55 and adds 0.045 per unit up
                // to speed 10, reaching 1.0. Buses carry further, at unit 9.
                Wish(v, snd, v.Pos + Vector3.Up * 0.5f,
                    (spd < 0.2f ? 0.35f : 0.55f) + Math.Min(spd, 10) * 0.045f,
                    v.Kind == VehicleKind.Bus ? 9 : 6, pitch);
                // Tyre noise only above 0.4 speed on a path or road cell. It reaches 0.7 at speed
                // 5, and its pitch goes from 0.8 to 1.3 by speed 8.
                var tc = W.CellAt(v.Pos);
                if (spd > 0.4f && tc >= 0 && W.Surf[tc] is Surface.Path or Surface.Road)
                    Wish((v, Snd.TyresGravel), Snd.TyresGravel, v.Pos,
                        Math.Min(1, spd / 5) * 0.7f, 4, 0.8f + Math.Min(spd, 8) / 8 * 0.5f);
            }
        }

        // Highest score first, then trimmed to the number of spots.
        _wants.Sort((a, b) => b.Score.CompareTo(a.Score));
        if (_wants.Count > PlacedLoops) _wants.RemoveRange(PlacedLoops, _wants.Count - PlacedLoops);

        // Every target is zeroed, so a spot with no wish this frame fades out and is then freed.
        foreach (var s in _spots) s.Target = 0;
        foreach (var w in _wants)
        {
            // An existing spot with the same key and sound keeps its stream and position in the
            // loop.
            var sp = _spots.Find(x => x.Key != null && x.Key.Equals(w.Key) && x.S == w.S);
            if (sp == null)
            {
                // A new wish with no stream is skipped.
                var st = SoundBank.Get(w.S);
                if (st == null) continue;
                // A free spot first. Otherwise a spot that is nearly silent (under 0.02) and whose
                // key and sound no kept wish wants. If neither exists, this wish waits for a later
                // frame.
                sp = _spots.Find(x => x.Key == null)
                  ?? _spots.Find(x => x.Vol < 0.02f && !_wants.Exists(y => y.Key.Equals(x.Key) && y.S == x.S));
                if (sp == null) continue;
                // A taken spot starts at zero volume, so it fades in instead of popping. Its pitch
                // is set directly, not eased.
                sp.Key = w.Key; sp.S = w.S; sp.Vol = 0;
                sp.P.Stream = st; sp.P.PitchScale = w.Pitch;
                // Starts at a random point in the stream, so two loops of the same sound are out
                // of step.
                sp.P.Play((float)(_r.F() * st.GetLength()));
            }
            sp.Target = w.Vol; sp.Pos = w.Pos; sp.Pitch = w.Pitch;
            // MaxDistance of 14 unit sizes matches the cut-off in Wish.
            sp.P.UnitSize = w.Unit; sp.P.MaxDistance = w.Unit * 14;
        }
        foreach (var s in _spots)
        {
            if (s.Key == null) continue;
            // Fades at 1.2 per second, so 0 to 1 takes about 0.83 s.
            s.Vol += Math.Clamp(s.Target - s.Vol, -dt * 1.2f, dt * 1.2f);
            s.P.GlobalPosition = s.Pos;
            // Pitch covers dt × 4 of the gap per frame, about 6.5% at 60 fps.
            s.P.PitchScale = Mathf.Lerp(s.P.PitchScale, s.Pitch, MathF.Min(1, dt * 4));
            // Same -80 dB floor as the beds, plus the per-loop mix offset.
            s.P.VolumeDb = Mathf.LinearToDb(MathF.Max(s.Vol, 0.0001f)) + LoopGain(s.S);
            // Released only once the target is zero and the fade has finished.
            if (s.Target <= 0 && s.Vol <= 0.001f) { s.P.Stop(); s.Key = null; }
        }
    }

    /// <summary>
    /// People inside, plus the queue, plus each occupied point.
    /// </summary>
    private static int Busy(Structure s)
    {
        int n = s.Inside + s.Queue.Count;
        foreach (var p in s.Points) if (p.Occupant != null) n++;
        return n;
    }

    /// <summary>
    /// The engine sound per vehicle kind, with a power factor that scales its pitch. Kinds not
    /// listed use petrol at 1.
    /// </summary>
    private static (Snd snd, float power) EngineOf(Vehicle v) => v.Kind switch
    {
        VehicleKind.Bus => (Snd.EngineDiesel, 0.85f),
        VehicleKind.Van or VehicleKind.Motorhome => (Snd.EngineDiesel, 1f),
        VehicleKind.Sports => (Snd.EngineSports, 1),
        VehicleKind.Banger => (Snd.EngineBanger, 1),
        VehicleKind.RaceCar => (Snd.EngineRace, 1),
        VehicleKind.Suv or VehicleKind.Pickup => (Snd.EnginePetrol, 0.9f),
        _ => (Snd.EnginePetrol, 1f),
    };

    /// <summary>
    /// Mix offsets in dB for each loop sound; unlisted sounds use -8.
    /// </summary>
    private static float LoopGain(Snd s) => s switch
    {
        Snd.Waves => -4, Snd.LakeLapping => -8, Snd.FestivalCrowd => -2, Snd.UfoHum => -6,
        Snd.Fountain => -8, Snd.ShowerRunning => -10, Snd.HotTub => -10, Snd.SplashPad => -8,
        Snd.Campfire => -6, Snd.GrillSizzle => -9, Snd.BarChatter => -6, Snd.WashingMachine => -12,
        Snd.Blower => -12, Snd.CinemaDialogue => -6, Snd.WaspSwarm => -10,
        Snd.TyresGravel => -10, Snd.EngineDiesel => -6,
        _ => -8,
    };

    // ===========================================================================
    //  Race cars: from the per-frame displacement, so it is real Doppler
    // ===========================================================================

    /// <summary>Replayed cars own their own nodes, so they can carry the sound too.</summary>
    private readonly List<(Node3D node, AudioStreamPlayer3D p, Vector3 last)> _race = [];

    /// <summary>
    /// The players are built once, on the first frame with an empty list and at least one racer. A
    /// missing stream returns early and is retried every frame.
    /// </summary>
    private void UpdateRaceCars(float dt)
    {
        if (_race.Count == 0 && _g.Features.Racers.Count > 0)
        {
            var st = SoundBank.Get(Snd.EngineRace, 0);
            if (st == null) return;
            foreach (var n in _g.Features.Racers)
            {
                var p = Player3D();
                // Unit 10 and a 400 m cut-off, parented to the racer node, so each sound rides
                // with its car.
                p.Stream = st; p.UnitSize = 10; p.MaxDistance = 400; p.VolumeDb = -6;
                n.AddChild(p);
                // The current position seeds the first velocity sample.
                _race.Add((n, p, n.GlobalPosition));
            }
        }
        for (int i = 0; i < _race.Count; i++)
        {
            var (n, p, last) = _race[i];
            // Audible only while the node is visible and the sim runs. Starting picks a random
            // point in the stream.
            bool on = n.Visible && _simRate > 0;
            if (on != p.Playing) { if (on) p.Play((float)(_r.F() * p.Stream.GetLength())); else p.Stop(); }
            var now = n.GlobalPosition;
            if (on && dt > 0)
            {
                // Velocity comes from this frame's displacement over the clamped dt.
                var vel = (now - last) / dt;
                float speed = vel.Length();
                var toward = (now - _ear.GlobalPosition).Normalized();
                // The direction runs from the ear to the car, so positive closing means moving
                // away, and the divisor above 343 then lowers the pitch.
                float closing = vel.Dot(toward);
                // Keep the closing speed, and the Doppler with it, inside what
                // is real, and the pitch within bounds.
                float doppler = 343f / (343f + Math.Clamp(closing, -120, 120));
                // Closing speed is clamped to ±120. A car closing at 60 m/s gives 343/283 ≈ 1.21,
                // times a speed term of 0.7 + 60/60 = 1.7, for about 2.06. Receding at the same
                // speed gives about 1.45.
                p.PitchScale = Math.Clamp((0.7f + speed / 60f) * doppler, 0.4f, 2.5f);
            }
            // Position is stored every frame, even while silent, so a car that reappears does not
            // produce one huge velocity.
            _race[i] = (n, p, now);
        }
    }

    // ---------------------------------------------------------------------
    //  Agents: per-frame reactions, then footsteps.
    // ---------------------------------------------------------------------
    private sealed class Ear
    {
        /// <summary>
        /// The animation last seen. A change resets the reaction timer.
        /// </summary>
        public Anim Anim;
        /// <summary>
        /// Countdown in sim seconds to the next reaction sound.
        /// </summary>
        public float Next;
        /// <summary>
        /// Countdown in real seconds to the next footstep.
        /// </summary>
        public float Step;
        /// <summary>
        /// Reactions in the current animation; hammering uses it to place its longer pauses.
        /// </summary>
        public int Count;
        public bool Visible = true;
    }
    /// <summary>
    /// Per-agent listening state for guests, staff and animals. Entries are created on sight and
    /// removed when an agent leaves Listen's radius or the world.
    /// </summary>
    private readonly Dictionary<Agent, Ear> _ears = [];
    private readonly List<(float d, Agent a)> _walkers = [];

    /// <summary>
    /// Runs reactions for people and animals within a zoom-dependent radius, then plays footsteps
    /// for the nearest walkers.
    /// </summary>
    private void UpdatePeople(float dt)
    {
        // Gated by distance, so a hundred-odd people cost nothing at the click
        // area's far edge; they are heard as a bed, and nearly drowned by it.
        float near = Math.Clamp(_g.Cam.Distance * 0.9f, 30, 80);
        float r2 = near * near;
        _walkers.Clear();

        foreach (var g in W.Guests) Listen(g, dt, r2);
        foreach (var s in W.Staff) Listen(s, dt, r2);
        foreach (var a in W.Animals)
        {
            if (a.Pos.DistanceSquaredTo(_ground) > r2) continue;
            // A goat every so often.
            var e = EarOf(a);
            // The countdown runs on sim time, so bleats pause with the game. The next one comes
            // 6–15 s later.
            if ((e.Next -= dt * _simRate) > 0) continue;
            e.Next = _r.Range(6, 15);
            Shot(Snd.Goat, a.Pos + Vector3.Up * 0.6f, -6, 6, _r.Range(0.9f, 1.1f));
        }

        // Footsteps: nearest few only, and not in fast-forward, where the clock
        // would wear them out.
        if (_g.Cam.Distance < 45 && _g.Speed == 1)
        {
            _walkers.Sort((a, b) => a.d.CompareTo(b.d));
            // The six nearest walkers gathered by Listen this frame.
            for (int i = 0; i < _walkers.Count && i < 6; i++)
                Steps(_walkers[i].a, dt);
        }
    }

    /// <summary>
    /// A new entry copies the agent's current visibility and animation, so the first comparison
    /// sees no change.
    /// </summary>
    private Ear EarOf(Agent a)
    {
        if (!_ears.TryGetValue(a, out var e)) _ears[a] = e = new Ear
        { Visible = a.Visible, Anim = a.Anim };
        return e;
    }

    /// <summary>Everything an agent's animation is, heard once when it has just become one.</summary>
    private void Listen(Agent a, float dt, float r2)
    {
        // Works out reactions from changes in visibility and animation, queues walkers for
        // footsteps, and plays the current animation's sound when its timer runs out.
        float d2 = a.Pos.DistanceSquaredTo(_ground);
        // Leaving the radius forgets the agent. On return they are treated as new and are silent
        // for that frame.
        if (d2 > r2) { _ears.Remove(a); return; }
        bool fresh = !_ears.ContainsKey(a);
        var e = EarOf(a);
        if (fresh) return; // Do not shout on the frame she joins you.

        // A visibility flip counts as going through a door; it is only heard within 35 m.
        if (a.Visible != e.Visible)
        {
            e.Visible = a.Visible;
            if (d2 < 35 * 35) DoorFor(a);
        }
        // A new animation gets its first sound 0.2–1.2 s later, and its count starts again.
        // Walkers within 22 m that are visible and moving faster than 0.3 are then collected
        // below.
        if (a.Anim != e.Anim)
        {
            e.Anim = a.Anim; e.Next = _r.Range(0.2f, 1.2f); e.Count = 0;
        }

        // Footsteps are cost-ranked below; collecting them is free.
        if (a.Anim is Anim.Walk or Anim.Sleepwalk && a.Visible && a.MoveSpeed > 0.3f
            && d2 < 22 * 22) _walkers.Add((d2, a));

        // The timer runs in sim time. When it expires, Activity plays a sound and returns the next
        // interval.
        if (_simRate <= 0 || (e.Next -= dt * _simRate) > 0) return;
        e.Next = Activity(a, e);
    }

    /// <summary>The noise a finished stretch of any animation is, next stretch's timing to match.</summary>
    private float Activity(Agent a, Ear e)
    {
        // Hand height for sounds made with the hands; ground sounds use a.Pos.
        var at = a.Pos + Vector3.Up * 0.8f;
        bool child = a is Guest g && g.Child;
        switch (a.Anim)
        {
            case Anim.Hammer:
                Shot(Snd.Hammer, at, 0, 6);
                // A longer pause every few blows.
                return ++e.Count % _r.IntRange(4, 7) != 0 ? _r.Range(0.45f, 0.75f) : _r.Range(1.2f, 2.5f);
            case Anim.Repair:
                Shot(Snd.Ratchet, at, -4, 5); return _r.Range(1.5f, 3.5f);
            case Anim.Sweep:
                Shot(Snd.Sweep, a.Pos, 0, 4); return _r.Range(0.9f, 1.4f);
            case Anim.Swim:
                Shot(Snd.SwimSplash, a.Pos, child ? -3 : 0, 5); return _r.Range(0.7f, 1.6f);
            case Anim.Surf:
                Shot(Snd.SwimSplash, a.Pos, 2, 7, 0.8f); return _r.Range(2, 4);
            case Anim.Boules:
                // The landing thud, or the clack when her boule goes through another.
                if (_r.Chance(0.35f)) Shot(Snd.BoulesClack, a.Pos, 0, 5);
                else Shot(Snd.BoulesLand, a.Pos, -2, 4);
                return _r.Range(3, 6);
            case Anim.Racket:
                Shot(Snd.TennisHit, at, 0, 6);
                // The bounce lands up to 4 m off, 0.4–0.7 s after the hit.
                Later(_r.Range(0.4f, 0.7f), Snd.TennisBounce,
                    a.Pos + new Vector3(_r.Range(-4, 4), 0, _r.Range(-4, 4)), -3, 5);
                return _r.Range(1.6f, 2.6f);
            case Anim.Putt: // Part of a round, so a beat apart from the tapping along it.
                Shot(Snd.Putt, a.Pos, -2, 4);
                // A 30% chance of the cup 1–1.6 s after the putt.
                if (_r.Chance(0.3f)) Later(_r.Range(1f, 1.6f), Snd.GolfCup, a.Pos, -4, 4);
                return _r.Range(4, 8);
            case Anim.Bounce:
                Shot(Snd.BounceThump, a.Pos, child ? 0 : 2, 5, child ? 1.1f : 0.9f);
                return _r.Range(0.5f, 0.9f);
            case Anim.Play:
                // Only within 6 m of a playground, and half the time. Otherwise it falls through
                // to the default interval.
                if (Near(a.Pos, BuildKind.Playground, 6) && _r.Chance(0.5f))
                { Shot(Snd.SwingCreak, at, -4, 5); return _r.Range(1.8f, 2.6f); }
                break;
            case Anim.Selfie:
                Shot(Snd.CameraShutter, at, 0, 3); return _r.Range(3, 8);
            case Anim.Fish:
                Shot(Snd.FishingCast, at, -4, 5);
                // The plop lands exactly 1.1 s after the cast, up to 6 m away. The next cast comes
                // 15–35 s later.
                Later(1.1f, Snd.Plop, a.Pos + new Vector3(_r.Range(-6, 6), 0, _r.Range(-6, 6)), -6, 5);
                return _r.Range(15, 35);
            case Anim.Eat:
                Shot(Snd.Cutlery, at, -4, 3); return _r.Range(3, 7);
            case Anim.Drink:
                Shot(Snd.GlassClink, at, -6, 3); return _r.Range(5, 12);
            case Anim.Pet:
                if (_r.Chance(0.4f)) Shot(Snd.Goat, a.Pos, -8, 5, _r.Range(1f, 1.25f));
                return _r.Range(5, 10);
            // Snores need a sleeping guest with the Snorer trait, at night.
            case Anim.Hidden:
                // A snorer, now and then. Only at night, of course: nobody
                // snores in the sun.
                if (a is Guest q && q.Asleep && q.Has(Trait.Snorer) && W.Clock.IsNight)
                { Shot(Snd.Snore, a.Pos + Vector3.Up * 0.4f, 0, 4, _r.Range(0.9f, 1.1f)); return _r.Range(3.5f, 7); }
                break;
        }
        // Animations with no sound, and cases that fell through, check again in 1–3 s.
        return _r.Range(1, 3);
    }

    // ---------------------------------------------------------------------
    //  Footsteps under her, and not just hers: a bare floor of your own is
    //  the one that makes it feel lived in.
    // ---------------------------------------------------------------------
    private void Steps(Agent a, float dt)
    {
        // Footstep timing runs on real dt, so it does not speed up with the sim.
        var e = EarOf(a);
        if ((e.Step -= dt) > 0) return;
        // The interval is 0.7 / max(0.5, speed), clamped to 0.3–0.8 s. Speed 1.4 gives 0.5 s;
        // speed 0.4 gives 1.4 s, clamped to 0.8 s.
        e.Step = Math.Clamp(0.7f / MathF.Max(0.5f, a.MoveSpeed), 0.3f, 0.8f) * _r.Range(0.95f, 1.05f);

        bool child = a is Guest g && g.Child;
        int cell = W.CellAt(a.Pos);
        var (snd, pitch) = Underfoot(cell);
        // Children step 5 dB quieter and 15% higher. Steps are cut off beyond 30 m.
        Shot(snd, a.Pos, child ? -5 : 0, 3, pitch * (child ? 1.15f : 1), 30);
    }

    /// <summary>
    /// Picks the step sound and pitch for a cell. The first match wins: off the map, deck, under a
    /// building, surface type, a structure's cell, then terrain.
    /// </summary>
    private (Snd, float) Underfoot(int cell)
    {
        if (cell < 0) return (Snd.StepGrass, 1);
        if (W.Deck[cell]) return (Snd.StepWood, 1);            // A deck over the lake.
        if (W.Under[cell] > 0) return (Snd.StepHard, 0.95f);    // Under a building.
        // Unpaved cells fall back to the cell's structure, then public road or track terrain, then
        // sand, which is grass pitched down to 0.75.
        return W.Surf[cell] switch
        {
            Surface.Path => (Snd.StepGravel, 1),
            Surface.Road => (Snd.StepGravel, 0.9f),
            Surface.Parking => (Snd.StepHard, 1),
            _ => W.StructAt[cell] >= 0 ? (Snd.StepHard, 1.05f) // tarmac, the hall
                : W.Ter[cell] is Terrain.PublicRoad or Terrain.Track ? (Snd.StepHard, 1)
                : W.Ter[cell] == Terrain.Sand ? (Snd.StepGrass, 0.75f) : (Snd.StepGrass, 1),
        };
    }

    /// <summary>A door by the body, by who it is and what she is going inside.</summary>
    private void DoorFor(Agent a)
    {
        // A guest within 4 m of their party's home gets a door for their accommodation. Anyone
        // else only gets one when standing in one of the listed service buildings.
        var at = a.Pos + Vector3.Up * 0.5f;
        if (a is Guest g && g.Party?.Unit != null
            && g.Pos.DistanceTo(g.Party.Home) < 4) // Her own, not somebody passing.
            switch (g.Party.Acc)
            {
                case Accommodation.Tent or Accommodation.Glamping:
                    Shot(Snd.TentZip, at, 0, 4); return;
                case Accommodation.Caravan or Accommodation.Motorhome:
                    // Caravans and motorhomes reuse the car door, 8 dB quieter and pitched up by a
                    // quarter.
                    Shot(Snd.CarDoor, at, -8, 4, 1.25f); return;
                default:
                    Shot(Snd.WoodDoor, at, -2, 4); return;
            }
        // No structure, or one of another kind, means no door sound.
        var st = W.StructureAtCell(W.CellAt(a.Pos));
        if (st != null && st.Def.Kind is BuildKind.Reception or BuildKind.SnackBar or BuildKind.Bar
            or BuildKind.Showers or BuildKind.Toilets or BuildKind.Laundrette or BuildKind.MiniMarket)
            Shot(Snd.WoodDoor, at, -2, 4, _r.Range(0.95f, 1.08f));
    }

    /// <summary>
    /// Scans every structure and compares squared distances. It returns true on the first of that
    /// kind within dist.
    /// </summary>
    private bool Near(Vector3 p, BuildKind kind, float dist)
    {
        foreach (var s in W.Structures)
            if (s.Def.Kind == kind && s.Center.DistanceSquaredTo(p) < dist * dist) return true;
        return false;
    }

    // ---------------------------------------------------------------------
    //  Cars: the kiss of the driver's shoe on the gravel, and the people
    //  getting out of them. They park in silence without these.
    // ---------------------------------------------------------------------
    private sealed class CarEar
    {
        /// <summary>
        /// The state last seen. A change is what triggers the arrival and departure sounds.
        /// </summary>
        public VState State;
        /// <summary>
        /// The hitch state last seen, used for the coupling clink.
        /// </summary>
        public bool Hitched;
        /// <summary>
        /// Sim seconds spent in Waiting since the last state change.
        /// </summary>
        public float Waiting;
        /// <summary>
        /// Set once a honk has been tried, hit or miss, so each wait honks at most once.
        /// </summary>
        public bool Honked;
    }
    private readonly Dictionary<Vehicle, CarEar> _cars = [];

    /// <summary>
    /// Returns at once when the sim is stopped. Changes made while paused are heard on the first
    /// running frame, if the car is still within 70 m.
    /// </summary>
    private void UpdateCars(float dt)
    {
        if (_simRate <= 0) return;
        foreach (var v in W.Vehicles)
        {
            bool near = v.Pos.DistanceSquaredTo(_ground) < 70 * 70;
            // First sighting only records the state, so vehicles already on site do not all sound
            // at once.
            if (!_cars.TryGetValue(v, out var e))
            {
                _cars[v] = new CarEar { State = v.State, Hitched = v.Hitched };
                continue;
            }

            // The hitch clinking as the caravan is coupled or let go.
            if (v.Hitched != e.Hitched)
            {
                // Recorded at any distance. Only caravans within 70 m clink.
                e.Hitched = v.Hitched;
                if (near && v.Kind == VehicleKind.Caravan)
                    Shot(Snd.CaravanHitch, v.Pos, 0, 4);
            }

            if (v.State != e.State)
            {
                // A state change resets the wait and the honk flag. Ambient vehicles and caravans
                // are silent, and so is anything beyond 70 m.
                var was = e.State; e.State = v.State; e.Waiting = 0; e.Honked = false;
                if (near && !v.Ambient && v.Kind != VehicleKind.Caravan) Arrived(v, was);
            }

            // A car kept waiting for a while may honk, once.
            if (v.State == VState.Waiting)
            {
                // After 6 sim seconds waiting, one 30% roll for a honk, heard up to 120 m.
                e.Waiting += dt * _simRate;
                if (!e.Honked && e.Waiting > 6)
                {
                    e.Honked = true;
                    if (near && v.Kind != VehicleKind.Caravan && _r.Chance(0.3f))
                        Shot(Snd.CarHorn, v.Pos, 0, 8, _r.Range(0.9f, 1.1f), 120);
                }
            }
        }
    }

    /// <summary>The pull on the handbrake, the doors, and somebody going round the back to the boot.</summary>
    private void Arrived(Vehicle v, VState was)
    {
        // Handles the two transitions with sounds: Driving to Parked, and Parked to Driving. Other
        // changes are silent.
        var at = v.Pos + Vector3.Up * 0.6f;

        // Pulled up and parked: the brake, the doors, sometimes the boot.
        if (v.State == VState.Parked && was == VState.Driving)
        {
            // A bus gets the air brake and, 0.9 s later, its door, and nothing else.
            if (v.Kind == VehicleKind.Bus) { Shot(Snd.AirBrake, at, 0, 8); Later(0.9f, Snd.BusDoor, v.DoorPoint(0)); return; }
            // Cars: a 70% handbrake, the driver's door after 1–1.8 s, a 60% second door at 2–3 s,
            // and a 40% boot at 4–7 s.
            if (_r.Chance(0.7f)) Shot(Snd.Handbrake, at, 0, 4);
            Later(_r.Range(1f, 1.8f), Snd.CarDoor, v.DoorPoint(0), 0, 5);
            if (_r.Chance(0.6f)) Later(_r.Range(2f, 3f), Snd.CarDoor, v.DoorPoint(1), -2, 5);
            if (_r.Chance(0.4f)) Later(_r.Range(4f, 7f), Snd.CarBoot, v.RearPoint, 0, 5);
        }
        // Pulling away: a door, then the starter.
        else if (v.State == VState.Driving && was == VState.Parked)
        {
            // Leaving: a bus door, or a car door followed 0.7 s later by the starter.
            if (v.Kind == VehicleKind.Bus) Shot(Snd.BusDoor, v.DoorPoint(0), 0, 6, 0.95f);
            else
            { Shot(Snd.CarDoor, v.DoorPoint(0), 0, 5); Later(0.7f, Snd.EngineStart, at); }
        }
    }

    // ---------------------------------------------------------------------
    //  Buildings: doors shut, games finish, and the clerk
    // ---------------------------------------------------------------------
    private readonly Dictionary<Structure, int> _uses = [];
    /// <summary>
    /// Show state last seen per stage, so an ending show can be detected.
    /// </summary>
    private readonly Dictionary<Structure, bool> _shows = [];

    /// <summary>
    /// Compares each structure's use count and show state with the last frame, then watches
    /// research, the lake and the crop circles for one-off events.
    /// </summary>
    private void UpdateBuildings()
    {
        foreach (var s in W.Structures)
        {
            bool near = s.Center.DistanceSquaredTo(_ground) < 60 * 60;
            // Structures seen for the first time, or beyond 60 m, only record their counters. Uses
            // made while out of range are not replayed when the camera returns.
            if (!_uses.TryGetValue(s, out int seen) || !near)
            { _uses[s] = s.UsesTotal; if (s.Def.Kind == BuildKind.Stage) _shows[s] = s.ShowOn; continue; }

            // One sound per frame, however far the count jumped.
            if (s.UsesTotal > seen) { _uses[s] = s.UsesTotal; Used(s); }
            if (s.Def.Kind == BuildKind.Stage)
            {
                bool was = _shows.TryGetValue(s, out var w) && w;
                _shows[s] = s.ShowOn;
                // Applause only when a show ends while the stage is within 60 m.
                if (was && !s.ShowOn) Shot(Snd.Applause, s.Center + Vector3.Up, 2, 10);
            }
        }

        // The shed's boom, once per thing learnt.
        int known = W.Research.Known.Count;
        // _known starts at -1, so the first frame only records the count.
        if (_known >= 0 && known > _known)
        {
            // The first BoffinShed in the list; the bang carries 200 m.
            var shed = W.Structures.Find(x => x.Def.Kind == BuildKind.BoffinShed);
            if (shed != null) Shot(Snd.Bang, shed.Center + Vector3.Up, 0, 8, 1, 200);
        }
        _known = known;

        // Gary with his splash, at the lake's landmark if it has one.
        var lake = W.Features.Find(f => f.Kind == FeatureKind.Lake);
        // Uses the first lake feature. The splash fires when GaryTimer has risen by more than 1
        // since the last frame; smaller rises are silent.
        if (lake != null)
        {
            if (lake.GaryTimer > _gary + 1) Shot(Snd.BigSplash,
                lake.Landmark != Vector3.Zero ? lake.Landmark : lake.Center, 4, 10, 0.8f, 250);
            _gary = lake.GaryTimer;
        }
        // The whoosh as it comes and goes.
        var crop = W.Features.Find(f => f.Kind == FeatureKind.CropCircles);
        if (crop != null)
        {
            // A whoosh on every change, pitched lower when it appears and higher when it goes. If
            // it is already active on the first frame, that counts as a change.
            if (crop.UfoActive != _ufo)
                Shot(Snd.UfoWhoosh, crop.Center + Vector3.Up * 12, 0, 20, crop.UfoActive ? 0.85f : 1.1f, 400);
            _ufo = crop.UfoActive;
        }
    }

    /// <summary>
    /// -1 until the first frame records the research count.
    /// </summary>
    private int _known = -1;
    /// <summary>
    /// The lake's GaryTimer as of the last frame.
    /// </summary>
    private float _gary;
    /// <summary>
    /// The crop-circle UfoActive flag as of the last frame.
    /// </summary>
    private bool _ufo;

    /// <summary>
    /// Plays one sound per flip of Rising. The flag starts false, so a barrier that is rising on
    /// the first frame sounds at once.
    /// </summary>
    private void UpdateBarrier()
    {
        var b = W.Barrier;
        if (b == null || b.Rising == _boomRising) return;
        _boomRising = b.Rising;
        Shot(b.Rising ? Snd.BarrierUp : Snd.BarrierDown, b.Pivot, 0, 5);
    }
    /// <summary>
    /// The barrier's Rising state as of the last frame.
    /// </summary>
    private bool _boomRising;

    /// <summary>
    /// One use sound per kind, placed at the door if the structure has one and otherwise at its
    /// centre.
    /// </summary>
    private void Used(Structure s)
    {
        var at = (s.Door != Vector3.Zero ? s.Door : s.Center) + Vector3.Up * 0.8f;
        switch (s.Def.Kind)
        {
            case BuildKind.Toilets:
                // Door first, then the flush 2.5–5 s later at the building's centre.
                Shot(Snd.WoodDoor, at, -2, 4); Later(_r.Range(2.5f, 5f), Snd.ToiletFlush, s.Center + Vector3.Up, -2, 4); break;
            case BuildKind.Showers:
                Shot(Snd.WoodDoor, at, -2, 4); break; // The hiss is the loop; this is the door.
            case BuildKind.Reception:
                Shot(Snd.DeskBell, at, 0, 4); break;
            case BuildKind.SnackBar or BuildKind.MiniMarket or BuildKind.IceCreamStand
              or BuildKind.Bakery or BuildKind.CoffeeCart or BuildKind.ClothingStand or BuildKind.BikeRental:
                Shot(_r.Chance(0.4f) ? Snd.Till : Snd.Coins, at, -2, 4); break;
            case BuildKind.VendingMachine:
                Shot(Snd.VendingDrop, at, 0, 4); break;
            case BuildKind.Bar:
                Shot(Snd.GlassClink, at, 0, 4); break;
            case BuildKind.Bistro:
                Shot(Snd.Cutlery, at, 0, 4); break;
            case BuildKind.Arcade:
                Shot(Snd.Coins, at, -4, 4); break;
            case BuildKind.Recycling:
                Shot(Snd.GlassClink, at, 2, 4, 0.9f); break;
        }
    }

    // ===========================================================================
    //  Building work and the wildlife
    // ===========================================================================

    /// <summary>
    /// A dig for surfaces and small scenery, a thud for anything bigger, heard
    /// from anywhere the player can build.
    /// </summary>
    public void Built(BuildDef d, Vector3 at)
    {
        // && binds tighter than ||, so any surface digs, and so do scenery items of the listed
        // kinds. Everything else thuds. Both carry 400 m, so zoomed-out building is heard.
        if (d.IsSurface || d.Category == "Scenery"
            && d.Kind is BuildKind.Oak or BuildKind.Pine or BuildKind.Birch or BuildKind.Hedge or BuildKind.FlowerBed or BuildKind.Lamp)
            Shot(Snd.Dig, at, 0, 8, 1, 400);
        else
            Shot(Snd.BuildThud, at + Vector3.Up, 0, 10, 1, 400);
    }

    /// <summary>The crowbar, the way in; the skip, the way out.</summary>
    public void Demolished(Vector3 at) => Shot(Snd.Demolish, at + Vector3.Up, 0, 10, 1, 400);

    /// <summary>The hoe: the back half of an edit.</summary>
    public void Cleared(Vector3 at) => Shot(Snd.Dig, at, -2, 8, 1.1f, 400);

    // ---------------------------------------------------------------------
    //  Wildlife: parameterised on the clock, so day birds and night birds
    // ---------------------------------------------------------------------
    private float _bird = 2, _gull = 5, _duck = 6, _crow = 20, _peck = 30, _owl = 10;

    /// <summary>
    /// Each bird timer counts down in real dt, so wildlife keeps calling while the sim is paused.
    /// When a timer runs out it resets, whether or not the conditions let that bird play.
    /// </summary>
    private void UpdateWildlife(float dt)
    {
        float h = W.Clock.Hour;
        // Quiet is 1 when dry and drops to 0.15 as _rain goes from 0.1 to 0.6. It stretches the
        // songbird intervals.
        float quiet = 1 - 0.85f * Dsp.Smooth(0.1f, 0.6f, _rain);
        bool stormy = W.Weather == Weather.Storm;

        // Songbirds: densest at dawn and dusk, gone by night, mostly silent in
        // the heat of the afternoon, washed out by the rain.
        bool day = h is >= 4.8f and < 21;
        // Songbird rate is 0.35 before 9 h, 0.12 until 19 h, then 0.18, and zero at night or in a
        // storm.
        float birdRate = !day || stormy ? 0 : h < 9 ? 0.35f : h < 19 ? 0.12f : 0.18f;
        if ((_bird -= dt) <= 0)
        {
            // The interval is 0.4–1.6 s divided by rate × quiet. A dry dawn gives 1.1–4.6 s, dry
            // midday 3.3–13.3 s, and a rainy dawn (quiet 0.15) 7.6–30 s. With no birds it checks
            // again every 3 s.
            _bird = birdRate > 0 ? _r.Range(0.4f, 1.6f) / (birdRate * quiet) : 3;
            if (birdRate > 0) Shot(Snd.Songbird, BirdSpot(), 0, 8, _r.Range(0.94f, 1.06f), 60);
        }

        // Gulls over the coast, and ducks on a quiet lake or pond.
        var beach = Nearest(FeatureKind.Beach, 140);
        if ((_gull -= dt) <= 0)
        {
            _gull = _r.Range(8, 22);
            if (beach is { } b && day && !stormy)
                Shot(Snd.Gull, b + new Vector3(_r.Range(-20, 20), _r.Range(8, 18), _r.Range(-20, 20)), 0, 12, _r.Range(0.95f, 1.05f), 160);
        }
        if ((_duck -= dt) <= 0)
        {
            _duck = _r.Range(10, 25);
            // The first lake within 90 m, otherwise the first duck pond within 50 m.
            var w = Nearest(FeatureKind.Lake, 90) ?? NearestPond(50);
            if (w is { } q && day) Shot(Snd.Duck, q, 0, 6, _r.Range(0.95f, 1.05f), 70);
        }

        // Crows and woodpeckers by day; owls at night, when you least expect
        // them, which is the one that makes people jump.
        if ((_crow -= dt) <= 0)
        {
            // Crows come every 25–60 s by day when there is no storm, 4 m above a bird spot.
            _crow = _r.Range(25, 60);
            if (day && !stormy) Shot(Snd.Crow, BirdSpot() + Vector3.Up * 4, 0, 12, _r.Range(0.95f, 1.05f), 120);
        }
        var forest = Nearest(FeatureKind.Forest, 120);
        if ((_peck -= dt) <= 0)
        {
            _peck = _r.Range(30, 70);
            // Woodpeckers need a forest within 120 m, daytime after 7 h, and no storm.
            if (forest is { } f && day && h > 7 && !stormy)
                Shot(Snd.Woodpecker, f + Vector3.Up * 6, 0, 10, _r.Range(0.95f, 1.05f), 160);
        }
        if ((_owl -= dt) <= 0)
        {
            _owl = _r.Range(15, 40);
            // Owls need night, plus a forest or more than 6 of 12 sampled cells with trees within
            // 25 m of the focus.
            if (!day && (forest != null || TreesNear(_ground, 25) > 6))
                Shot(Snd.Owl, (forest ?? BirdSpot()) + Vector3.Up * 6, 0, 10, _r.Range(0.95f, 1.05f), 160);
        }
    }

    /// <summary>
    /// Up to 8 random tries within 35 m of the focus for a tree cell or a listed scenery kind,
    /// returning 5 m above it. Otherwise a random point within 30 m, 6 m up.
    /// </summary>
    private Vector3 BirdSpot()
    {
        for (int i = 0; i < 8; i++)
        {
            var p = _ground + new Vector3(_r.Range(-35, 35), 0, _r.Range(-35, 35));
            int c = W.CellAt(p);
            if (c >= 0 && (W.Tree[c] > 0 || W.StructureAtCell(c)?.Def.Kind
                    is BuildKind.Oak or BuildKind.Pine or BuildKind.Birch or BuildKind.Hedge))
                return p + Vector3.Up * 5;
        }
        return _ground + new Vector3(_r.Range(-30, 30), 6, _r.Range(-30, 30));
    }
    /// <summary>
    /// A sampled estimate, not a count: 12 random cells in a square of half-width r. The result
    /// runs from 0 to 12 and can change from call to call.
    /// </summary>
    private int TreesNear(Vector3 p, float r)
    {
        int n = 0;
        for (int i = 0; i < 12; i++)
        {
            int c = W.CellAt(p + new Vector3(_r.Range(-r, r), 0, _r.Range(-r, r)));
            if (c >= 0 && W.Tree[c] > 0) n++;
        }
        return n;
    }

    /// <summary>
    /// Returns the nearest point of the first feature of that kind within range, 0.5 m up. It is
    /// the first in list order, not necessarily the closest feature.
    /// </summary>
    private Vector3? Nearest(FeatureKind kind, float range)
    {
        foreach (var f in W.Features)
            if (f.Kind == kind)
            {
                var p = new Vector2(_ground.X, _ground.Z)
                    .Clamp(new Vector2(f.X0 * 3, f.Z0 * 3), new Vector2((f.X1 + 1) * 3, (f.Z1 + 1) * 3));
                var a = new Vector3(p.X, 0.5f, p.Y);
                if (a.DistanceTo(_ground) < range) return a;
            }
        return null;
    }

    /// <summary>
    /// The centre of the first duck pond within range, or null.
    /// </summary>
    private Vector3? NearestPond(float range)
    {
        foreach (var s in W.Structures)
            if (s.Def.Kind == BuildKind.DuckPond && s.Center.DistanceTo(_ground) < range) return s.Center;
        return null;
    }
}
