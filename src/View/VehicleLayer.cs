/*
 * Mirrors the world's vehicles as views: existing ones when ready, later ones through the world's
 * added and removed events. Each frame it updates every view with the camera position and the
 * night level, then collects the visible views whose headlights are on. It moves a fixed pool of
 * eight spot lights onto the nearest of those within 140 m. Pick answers clicks by testing a ray
 * against each visible vehicle's box.
 */
using System;
using System.Collections.Generic;
using Godot;
using CampingManager.Sim;

namespace CampingManager.View;

/// Keeps a `VehicleView` for every vehicle that exists, now or later.
public sealed partial class VehicleLayer : Node3D
{
    private const int MaxBeams = 8;

    private readonly World _w;
    private readonly Dictionary<Vehicle, VehicleView> _views = new();
    // A small pool of headlamp spots handed to the nearest vehicles with their
    // headlights on. Invisible until needed.
    private readonly SpotLight3D[] _beams = new SpotLight3D[MaxBeams];
    private readonly List<(float dist, VehicleView view)> _lit = new();

    public VehicleLayer(World w) { _w = w; Name = "Vehicles"; }

    public override void _Ready()
    {
        // Existing vehicles are added before subscribing; Add ignores a vehicle that already has a
        // view, so a vehicle reported twice is harmless.
        foreach (var v in _w.Vehicles) Add(v);
        _w.VehicleAdded += Add;
        // Removing a vehicle queues its view's node tree to be freed.
        _w.VehicleRemoved += v => { if (_views.Remove(v, out var view)) view.Free(); };
        for (int i = 0; i < _beams.Length; i++)
        {
            _beams[i] = new SpotLight3D
            {
                LightColor = new Color(1f, 0.93f, 0.8f),
                LightEnergy = 3.5f, SpotRange = 26f, SpotAngle = 32f,
                SpotAttenuation = 1.2f, ShadowEnabled = false,
                Visible = false,
                // Lights the volumetric fog a little, so the beam shows.
                LightVolumetricFogEnergy = 0.3f,
            };
            AddChild(_beams[i]);
        }
    }

    private void Add(Vehicle v)
    {
        if (!_views.ContainsKey(v)) _views[v] = new VehicleView(v, this);
    }

    public VehicleView ViewOf(Vehicle v) => (v != null && _views.TryGetValue(v, out var view)) ? view : null;

    public override void _Process(double delta)
    {
        float dt = (float)delta;
        var cam3 = GetViewport().GetCamera3D();
        // Without a camera, distances are measured from the origin.
        var cam = cam3?.GlobalPosition ?? Vector3.Zero;
        float night = EnvironmentView.NightLight;
        _lit.Clear();
        foreach (var view in _views.Values)
        {
            view.Update(dt, cam, night);
            // Reads the lamps Update has just set, so the beams follow this frame's state.
            if (view.Lights.X > 0.5f && view.Root.Visible)
                _lit.Add((cam.DistanceSquaredTo(view.V.Pos), view));
        }
        // The nearest to the camera, within 140 m, get the real beams; the rest
        // are plain lamps in the body.
        _lit.Sort((a, b) => a.dist.CompareTo(b.dist));
        for (int i = 0; i < _beams.Length; i++)
        {
            var spot = _beams[i];
            // The list is sorted nearest first, so once one lit vehicle is past 140 m, every
            // remaining slot is hidden too.
            if (i >= _lit.Count || _lit[i].dist > 140f * 140f) { spot.Visible = false; continue; }
            var view = _lit[i].view;
            var m = view.Model;
            var v = view.V;
            var yaw = new Basis(Vector3.Up, v.Yaw);
            // The beam starts midway between the two head lamps and is turned by yaw only; the
            // vehicle's pitch is ignored.
            var lampAt = (m.HeadLeft + m.HeadRight) * 0.5f;
            spot.Visible = true;
            spot.Position = v.Pos + new Vector3(0, v.Depth, 0) + yaw * lampAt;
            // Spot points down -Z; turn to face out the front, tip the beam down.
            spot.Basis = yaw * new Basis(Vector3.Up, Mathf.Pi) * new Basis(Vector3.Right, -0.12f);
        }
    }

    /// The nearest visible vehicle hit by the ray, found by testing the ray
    /// against each vehicle's box in that vehicle's own frame.
    public Vehicle Pick(Vector3 from, Vector3 dir)
    {
        Vehicle best = null;
        float bestT = float.MaxValue;
        foreach (var view in _views.Values)
        {
            var v = view.V;
            if (!view.Root.Visible) continue;
            // Undoing the yaw puts the ray in the vehicle's frame, where its box is axis-aligned;
            // pitch is not undone.
            var invR = new Basis(Vector3.Up, -v.Yaw);
            var o = invR * (from - v.Pos);
            var d = invR * dir;
            var half = new Vector3(v.Width / 2, view.Model.Height / 2, v.Length / 2);
            o.Y -= half.Y; // the box's centre sits half its height above the vehicle's origin
            // Slab test: t0 and t1 bound the stretch of ray inside every slab so far, starting at
            // the ray origin and capped at 2000 times dir.
            float t0 = 0f, t1 = 2000f;
            bool hit = true;
            for (int i = 0; i < 3 && hit; i++)
            {
                float o0 = o[i], d0 = d[i], h0 = half[i];
                // A ray parallel to an axis hits only if it already lies within that slab.
                if (MathF.Abs(d0) < 1e-6f) { if (MathF.Abs(o0) > h0) hit = false; continue; }
                // Example: origin x -10, dir x 1 and half width 1 give entries at 9 and 11.
                float a = (-h0 - o0) / d0, b1 = (h0 - o0) / d0;
                if (a > b1) (a, b1) = (b1, a);
                t0 = MathF.Max(t0, a); t1 = MathF.Min(t1, b1);
                if (t0 > t1) hit = false;
            }
            // t0 is the entry distance, 0 when the ray starts inside the box; the smallest wins.
            if (hit && t0 < bestT) { bestT = t0; best = v; }
        }
        return best;
    }
}
