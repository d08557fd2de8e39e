/*
 * Puts the objects that stand on the map's features: a name board at every landmark, the main
 * stage at the festival, race cars lapping the racetrack's centre line during race hours, and a
 * saucer over the crop circles while the sim reports one. The ground itself (track, festival
 * ground, wheat and its flattened circles) is painted by TerrainView; this layer only reads the
 * world and never writes to it. Everything is built once in _Ready, since features do not move.
 */
using System.Collections.Generic;
using Godot;
using CampingManager.Core;
using CampingManager.Sim;

namespace CampingManager.View;

/// <summary>
/// Scenery for the map's features. Racers lists the race-car nodes, which SoundScape gives an
/// engine each; a car's Visible is false outside race hours.
/// </summary>
public sealed partial class FeatureLayer : Node3D
{
    /// <summary>Cars on the track at once and their speed along the loop in metres per second.</summary>
    const int RacerCount = 4;
    const float RaceSpeed = 28f;

    readonly World _w;
    readonly TerrainView _terrain;
    public readonly List<Node3D> Racers = new();
    readonly List<(Feature f, Node3D ufo)> _ufos = new();
    Feature? _track;
    /// <summary>Loop length in metres and the distance driven by the lead car.</summary>
    float _loopLen, _driven;
    float _lastSim;

    public FeatureLayer(World w, TerrainView terrain) { _w = w; _terrain = terrain; Name = "Features"; }

    public override void _Ready()
    {
        _lastSim = _w.SimTime;
        foreach (var f in _w.Features)
        {
            AddChild(NameBoard(f));
            switch (f.Kind)
            {
                case FeatureKind.Festival: AddStage(f); break;
                case FeatureKind.Racetrack when f.Loop.Count > 1: AddRacers(f); break;
                case FeatureKind.CropCircles when f.Circles.Count > 0: AddSaucer(f); break;
            }
        }
    }

    /// <summary>Ground height at a world point, so objects sit on the terrain's hills.</summary>
    Vector3 OnGround(Vector3 p) => new(p.X, _terrain.HeightAt(p.X, p.Z), p.Z);

    /// <summary>
    /// Two posts and a 2.4 m board at the landmark, turned by LandmarkYaw, with the feature's name
    /// on both faces.
    /// </summary>
    Node3D NameBoard(Feature f)
    {
        var k = new MeshKit();
        k.Set(Mat.Wood, new Color(0.36f, 0.24f, 0.15f));
        k.Box(new Vector3(-1.05f, 0.95f, 0), new Vector3(0.12f, 1.9f, 0.12f));
        k.Box(new Vector3(1.05f, 0.95f, 0), new Vector3(0.12f, 1.9f, 0.12f));
        k.Set(Mat.Paint, new Color(0.93f, 0.9f, 0.8f));
        k.Box(new Vector3(0, 1.55f, 0), new Vector3(2.4f, 0.6f, 0.06f));
        var root = new Node3D { Name = $"Landmark{f.Index}", Position = OnGround(f.Landmark), Rotation = new Vector3(0, f.LandmarkYaw, 0) };
        root.AddChild(new MeshInstance3D { Mesh = k.Commit() });
        root.AddChild(new Label3D
        {
            Text = Loc.T(f.Name), FontSize = 48, PixelSize = 0.004f, OutlineSize = 0,
            Position = new Vector3(0, 1.55f, 0), Modulate = new Color(0.15f, 0.12f, 0.1f),
            DoubleSided = true, VisibilityRangeEnd = 160,
        });
        return root;
    }

    /// <summary>The stage model at StagePos, its sign templates filled with the feature's name.</summary>
    void AddStage(Feature f)
    {
        var m = StructureModels.Get(BuildKind.Stage, 0);
        var root = new Node3D { Name = "FestivalStage", Position = OnGround(f.StagePos), Rotation = new Vector3(0, f.StageYaw, 0) };
        root.AddChild(new MeshInstance3D { Mesh = m.Mesh });
        foreach (var sp in m.Signs)
            root.AddChild(new Label3D
            {
                Text = Loc.T(sp.Text).Replace("{name}", Loc.T(f.Name)), PixelSize = sp.Size, FontSize = 48,
                Position = sp.Pos, Rotation = new Vector3(0, sp.Yaw, 0), Modulate = sp.Color,
                OutlineSize = 0, Shaded = !sp.Glow, DoubleSided = false,
            });
        AddChild(root);
    }

    /// <summary>
    /// Race cars of four styles, each a body with per-instance paint and its axles, spaced evenly
    /// round the loop.
    /// </summary>
    void AddRacers(Feature f)
    {
        _track = f;
        for (int i = 0; i < f.Loop.Count; i++) _loopLen += f.Loop[i].DistanceTo(f.Loop[(i + 1) % f.Loop.Count]);
        Color[] paints = { new(0.85f, 0.1f, 0.08f), new(0.1f, 0.3f, 0.85f), new(0.95f, 0.75f, 0.1f), new(0.1f, 0.6f, 0.25f) };
        for (int i = 0; i < RacerCount; i++)
        {
            var m = VehicleModels.Get(VehicleKind.RaceCar, i);
            var car = new Node3D { Name = $"Racer{i}", Visible = false };
            var body = new MeshInstance3D { Mesh = m.Body };
            body.SetInstanceShaderParameter("paint", paints[i % paints.Length].SrgbToLinear());
            body.SetInstanceShaderParameter("accent", Colors.White.SrgbToLinear());
            car.AddChild(body);
            foreach (float z in m.Axles) car.AddChild(new MeshInstance3D { Mesh = m.Axle, Position = new Vector3(0, m.WheelR, z) });
            AddChild(car);
            Racers.Add(car);
        }
    }

    /// <summary>A chrome saucer with a glowing rim, hidden until the crop circles report a UFO.</summary>
    void AddSaucer(Feature f)
    {
        var k = new MeshKit();
        k.Set(Mat.Chrome, new Color(0.8f, 0.82f, 0.85f));
        k.Sphere(Vector3.Zero, new Vector3(3.2f, 0.55f, 3.2f), 24, 8);
        k.Set(Mat.Glass, new Color(0.5f, 0.8f, 0.7f));
        k.Sphere(new Vector3(0, 0.35f, 0), new Vector3(1.2f, 0.9f, 1.2f), 16, 6, lat0: 0);
        k.Set(Mat.Light, new Color(0.4f, 1f, 0.6f, 1f));
        for (int i = 0; i < 12; i++)
        {
            float a = i / 12f * Mathf.Tau;
            k.Sphere(new Vector3(Mathf.Sin(a) * 2.9f, -0.1f, Mathf.Cos(a) * 2.9f), new Vector3(0.18f, 0.18f, 0.18f), 6, 4);
        }
        var ufo = new MeshInstance3D { Name = "Ufo", Mesh = k.Commit(), Visible = false };
        ufo.AddChild(new OmniLight3D { LightColor = new Color(0.5f, 1f, 0.65f), LightEnergy = 3f, OmniRange = 22f, Position = new Vector3(0, -1.5f, 0) });
        AddChild(ufo);
        _ufos.Add((f, ufo));
    }

    public override void _Process(double delta)
    {
        // Cars and saucer move with sim time, so they stop when the game is paused; a jump such
        // as loading a save is capped at a quarter second.
        float dt = Mathf.Clamp(_w.SimTime - _lastSim, 0f, 0.25f);
        _lastSim = _w.SimTime;
        float hour = _w.Clock.Hour;
        if (_track != null) UpdateRacers(_track.RacesOn(hour), dt);
        foreach (var (f, ufo) in _ufos)
        {
            ufo.Visible = f.UfoActive;
            if (!f.UfoActive) continue;
            // Hovers 14 m over the first circle, bobbing and turning slowly.
            var c = f.Circles[0];
            float t = _w.SimTime;
            ufo.Position = new Vector3(c.X, _terrain.HeightAt(c.X, c.Z) + 14f + Mathf.Sin(t * 1.7f) * 0.6f, c.Z);
            ufo.Rotation = new Vector3(Mathf.Sin(t * 0.9f) * 0.08f, t * 0.8f, 0);
        }
    }

    void UpdateRacers(bool on, float dt)
    {
        if (!on || _loopLen <= 0f)
        {
            foreach (var car in Racers) car.Visible = false;
            return;
        }
        _driven = (_driven + RaceSpeed * dt) % _loopLen;
        for (int i = 0; i < Racers.Count; i++)
        {
            // Each car trails the one ahead by an equal share of the lap, with a small wobble in
            // speed so the gaps open and close.
            float d = _driven - i * _loopLen / Racers.Count + Mathf.Sin(_lastSim * 0.3f + i * 1.9f) * 6f;
            var (pos, yaw) = AlongLoop(_track!.Loop, _loopLen, d);
            Racers[i].Visible = true;
            Racers[i].Position = OnGround(pos);
            Racers[i].Rotation = new Vector3(0, yaw, 0);
        }
    }

    /// <summary>
    /// The point and heading at distance d round a closed polyline of total length len; d may be
    /// negative or past one lap.
    /// </summary>
    public static (Vector3 pos, float yaw) AlongLoop(IReadOnlyList<Vector3> loop, float len, float d)
    {
        d = ((d % len) + len) % len;
        for (int i = 0; i < loop.Count; i++)
        {
            Vector3 a = loop[i], b = loop[(i + 1) % loop.Count];
            float seg = a.DistanceTo(b);
            if (d <= seg && seg > 0f) return (a.Lerp(b, d / seg), MathUtil.YawOf(b - a));
            d -= seg;
        }
        return (loop[0], MathUtil.YawOf(loop[1 % loop.Count] - loop[0]));
    }
}
