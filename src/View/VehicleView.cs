/*
 * Draws one simulated vehicle and keeps it in step with the simulation. The constructor builds a
 * node tree under the given parent. It has a root that follows the vehicle's position and heading,
 * a body node that leans, the body mesh with per-instance paint, accent and grime, and one node
 * per axle; it also picks which axle steers. Each frame, Update copies position and heading. While
 * time advances, it turns and steers the wheels and leans the body near the camera, pushes the
 * lamp vector to the body shader when it changes, and adds or shows an awning on a parked pitch.
 * Awning meshes are built once per kind and colour and then shared.
 */
using System;
using System.Collections.Generic;
using Godot;
using CampingManager.Sim;

namespace CampingManager.View;

/// One vehicle in the world: one body mesh with its paint, accent, grime and
/// lamps set per instance, turning and steering wheels, a body that leans with
/// braking and cornering, and an awning once it is parked on its pitch.
public sealed class VehicleView
{
    public readonly Vehicle V;
    public readonly Node3D Root;
    private readonly Node3D _bodyNode;
    private readonly MeshInstance3D _body;
    private readonly MeshInstance3D[] _axles;
    private readonly VehicleModels.Model _m;
    // Index of the front axle in `_axles` (if there are two or more axles).
    private readonly int _front = -1;
    private MeshInstance3D _awning;
    /// <summary>
    /// Wheel roll angle in radians, shared by every axle and kept within one turn.
    /// </summary>
    private float _spin;

    /// <summary>
    /// Smoothed steer angle, the yaw and speed seen in the previous frame, and the smoothed body
    /// pitch and roll; all carry over between Update calls.
    /// </summary>
    private float _steer, _lastYaw, _lastSpeed, _pitch, _roll;
    /// <summary>
    /// Last lamp vector sent to the body shader: X headlights, Y brake, Z reverse, W tail, each 0
    /// or 1.
    /// </summary>
    private Vector4 _lights;
    public Vector4 Lights => _lights;
    public VehicleModels.Model Model => _m;
    public Node3D Body => _bodyNode;

    public VehicleView(Vehicle v, Node3D parent)
    {
        V = v;
        // Looked up once here; every later geometry number (axles, wheel radius, height, head
        // lamps) comes from this model.
        _m = VehicleModels.Get(v.Kind, v.Style);
        Root = new Node3D { Name = $"V{v.Id}" };
        _bodyNode = new Node3D(); Root.AddChild(_bodyNode);
        _body = new MeshInstance3D { Mesh = _m.Body };
        _bodyNode.AddChild(_body);
        _body.SetInstanceShaderParameter(PaintP, v.Paint.SrgbToLinear());
        _body.SetInstanceShaderParameter(AccentP, v.Accent.SrgbToLinear());
        // How dirty it already is when it arrives. A banger is caked, a pickup or
        // an SUV less so. 0 is pristine.
        float grime = v.Kind switch
        {
                    VehicleKind.Banger => 0.75f,
            VehicleKind.Pickup => 0.45f, VehicleKind.Suv => 0.3f,
            _ => 0.08f + v.Id * 0.137f % 1f * 0.2f,
        };
        // For other kinds the grime spreads by id: 0.08 plus a fifth of the fractional part of id
        // × 0.137, giving 0.08 to 0.28. Id 3 gives 0.411, so the grime is about 0.16.
        _body.SetInstanceShaderParameter(GrimeP, grime);
        _axles = new MeshInstance3D[_m.Axles.Count];
        float frontZ = float.MinValue;
        for (int i = 0; i < _axles.Length; i++)
        {
            // Each axle sits at wheel-radius height so the wheels touch the ground, at its own Z
            // along the body.
            _axles[i] = new MeshInstance3D { Mesh = _m.Axle, Position = new Vector3(0, _m.WheelR, _m.Axles[i]) };
            Root.AddChild(_axles[i]);
            // The front axle is the one with the largest Z; a caravan never gets one, so its
            // wheels only roll.
            if (_m.Axles[i] > frontZ && v.Kind != VehicleKind.Caravan) { frontZ = _m.Axles[i]; _front = i; }
        }
        if (_axles.Length < 2) _front = -1;
        // Seeding the last yaw keeps the first Update from seeing a large yaw change that would
        // swing the wheels and roll the body.
        _lastYaw = v.Yaw;
        parent.AddChild(Root);
        // With dt 0 this only places the root and returns before wheels, lamps and awning.
        Update(0, Vector3.Zero, 0f);
    }

    public void Update(float dt, Vector3 cam, float night)
    {
        var v = V;
        // A gone vehicle is hidden and skips everything else, its smoothed state frozen until it
        // shows again.
        bool visible = v.State != VState.Gone;
        Root.Visible = visible;
        if (!visible) return;

        Root.Position = v.Pos + new Vector3(0, v.Depth, 0);
        Root.Rotation = new Vector3(-v.Pitch, v.Yaw, 0);

        // Wheels and the lean only matter up close and while something happens;
        // a long queue of parked cars should cost nothing per frame.
        if (dt <= 0f) return;
        // Within 160 m; comparing squared distance avoids a square root.
        bool close = cam.DistanceSquaredTo(v.Pos) < 160 * 160;
        float speed = v.Speed;
        // A towed vehicle takes its tower's speed and reversing, so its wheels turn with the
        // vehicle pulling it.
        bool reversing = v.Reversing || (v.Tower != null && v.Tower.Reversing);
        if (v.Tower != null) speed = v.Tower.Speed;
        // Wrapping into -π..π keeps a change across the seam small: going from 3.1 to -3.1, the
        // raw -6.2 becomes about +0.08.
        float dYaw = Mathf.Wrap(v.Yaw - _lastYaw, -Mathf.Pi, Mathf.Pi);
        // Recorded even when far away, so coming close later does not produce a jump.
        _lastYaw = v.Yaw;
        if (close)
        {
            // Kinematic steer angle from the yaw rate: tan(δ) = L·ω/v.
            float wheelbase = _m.Axles.Count >= 2
                ? Mathf.Abs(_m.Axles[^1] - _m.Axles[0]) : 2.6f;
            // Example: a yaw change of 0.01 over dt 1/60 is 0.6 rad/s; with a 2.6 m wheelbase at 5
            // m/s that is atan(0.312), about 0.30 rad. Below 0.15 m/s the old angle is kept,
            // avoiding a division by a near-zero speed; reversing flips the sign.
            float want = speed > 0.15f ? Mathf.Atan(dYaw / dt * wheelbase / speed) * (reversing ? -1f : 1f) : _steer;
            want = Math.Clamp(want, -0.6f, 0.6f);
            // Eases toward the target at a rate tied to time rather than frames: at 60 fps each
            // frame closes about 12.5% of the gap.
            _steer += (want - _steer) * (1 - Mathf.Exp(-dt * 8));
            // Roll angle is distance travelled over wheel radius; the modulo keeps the float from
            // growing without bound.
            _spin += speed * dt / _m.WheelR * (reversing ? -1 : 1);
            _spin %= Mathf.Tau;
            for (int i = 0; i < _axles.Length; i++)
            {
                var b = new Basis(Vector3.Right, _spin);
                // The steer turn is applied after the spin, about the vertical axis, so the front
                // wheels turn without tilting the axis they roll on.
                if (i == _front) b = new Basis(Vector3.Up, _steer) * b;
                _axles[i].Basis = b;
            }
            // Forward acceleration is scaled to a pitch angle and clamped. Braking from 5 to 4.9
            // m/s in 1/60 s is -6 m/s², which gives -0.036, clamped to -0.025 rad.
            float accel = Math.Clamp((speed - _lastSpeed) / dt * (reversing ? -1f : 1f) * 0.006f, -0.025f, 0.025f);
            // Yaw rate times speed is the sideways acceleration; the body rolls away from the
            // turn, by at most 0.03 rad.
            float roll = Math.Clamp(-dYaw / dt * speed * 0.012f, -0.03f, 0.03f);
            _pitch += (accel - _pitch) * (1 - Mathf.Exp(-dt * 5));
            _roll += (roll - _roll) * (1 - Mathf.Exp(-dt * 5));
            // Only the inner body node leans, so the wheels hung on the root stay upright.
            _bodyNode.Rotation = new Vector3(_pitch, 0, _roll);
        }
        // Updated for far vehicles too, so acceleration is not measured against a stale speed when
        // they come close.
        _lastSpeed = speed;

        // Lamps: a towed vehicle copies its tower's brake and reverse lamps and
        // shows tail lamps after dark; a powered one has headlights after dark or
        // in gloom, brake lamps while braking or held up, and reverse lamps.
        var want2 = Vector4.Zero;
        // Only a driving or waiting vehicle has its lamps on.
        bool powered = v.State is VState.Driving or VState.Waiting;
        if (v.Tower is { } tower)
        {
            // Towed: no headlights; brake lamps when the tower brakes or waits, reverse lamps with
            // the tower, and tail lamps after dark unless the tower is parked.
            want2 = new Vector4(0, tower.Braking || tower.State == VState.Waiting ? 1 : 0,
                tower.Reversing ? 1 : 0, night > 0.25f && tower.State != VState.Parked ? 1 : 0);
        }
        else if (powered)
        {
            bool beams = night > 0.25f || EnvironmentView.Gloomy;
            want2.X = beams ? 1 : 0; want2.W = beams ? 1 : 0;
            // A waiting vehicle that has come to a stop also shows brake lamps.
            want2.Y = v.Braking || (v.State == VState.Waiting && speed < 0.1f) ? 1 : 0;
            want2.Z = v.Reversing ? 1 : 0;
        }
        // The shader parameter is set only when the vector changes.
        if (want2 != _lights)
        {
            _lights = want2;
            _body.SetInstanceShaderParameter(LightsP, want2);
        }
        // A parked, unhitched caravan or motor home shows the awning its owner bought.
        bool awning = v.Owner != null && v.Owner.Awning && v.State == VState.Parked
            && !v.Hitched && v.Kind is VehicleKind.Caravan or VehicleKind.Motorhome;
        // The awning node is made on first need and afterwards only shown or hidden, so hitching
        // up hides it without rebuilding.
        if (awning && _awning == null)
        {
            // Which colour was bought, from the owner so it does not change
            // between saves. Built once, shared by every awning of that kind and colour.
            int colorIndex = (int)((uint)(v.Owner.Id * 2654435761L % AwningColors.Length));
            _awning = new MeshInstance3D { Mesh = AwningMesh(v.Kind, colorIndex) };
            Root.AddChild(_awning);
        }
        if (_awning != null) _awning.Visible = awning;
    }

    public void Free() => Root.QueueFree();

    /// <summary>
    /// Built once as StringName, so each shader parameter call does not convert a string.
    /// </summary>
    private static readonly StringName PaintP = "paint", AccentP = "accent", GrimeP = "grime", LightsP = "lights";

    /// The fabric colours an awning can come in.
    private static readonly Color[] AwningColors =
    {
        new(0.82f, 0.74f, 0.55f), // cream
        new(0.25f, 0.42f, 0.55f), // blue
        new(0.32f, 0.45f, 0.30f), // green
        new(0.62f, 0.25f, 0.20f), // red
        new(0.50f, 0.50f, 0.52f), // grey
    };
    /// <summary>
    /// Filled on demand and kept for the whole run.
    /// </summary>
    private static readonly Dictionary<(VehicleKind kind, int color), ArrayMesh> AwningCache = new();

    /// The awning for one body, in that body's own measurements, on its near
    /// side. A caravan gets a full awning room with a roof, walls and poles; a
    /// motor home gets a canopy wound out from a roller on its roof rail and
    /// held up at the far edge by two poles.
    private static ArrayMesh AwningMesh(VehicleKind kind, int colorIndex)
    {
        // Every awning of one kind and colour shares this mesh, so a change to it would show on
        // all of them.
        if (AwningCache.TryGetValue((kind, colorIndex), out var cached)) return cached;
        var k = new MeshKit();
        var fabric = AwningColors[colorIndex];
        var seam = fabric.Darkened(0.35f);
        // Any kind other than caravan gets the motor-home canopy.
        if (kind == VehicleKind.Caravan)
        {
            // The fabric roof sloping out from the side, closed at both ends.
            float outXN = -1.12f, outXF = -3.6f, outZA = -2.3f, outZB = 1.5f;
            // The roof meets the side at 2.38 m and runs 2.48 m out to an edge at 2.05 m.
            float kneeY = 2.38f, peakY = 2.05f;
            k.Set(Mat.Canvas, fabric);
            k.Quad2(new Vector3(outXN, kneeY, outZA), new Vector3(outXN, kneeY, outZB), new Vector3(outXF, peakY, outZB), new Vector3(outXF, peakY, outZA));
            k.Quad2(new Vector3(outXN, 0.02f, outZA), new Vector3(outXN, kneeY, outZA), new Vector3(outXF, peakY, outZA), new Vector3(outXF, 0.02f, outZA));
            k.Quad2(new Vector3(outXN, 0.02f, outZB), new Vector3(outXF, 0.02f, outZB), new Vector3(outXF, peakY, outZB), new Vector3(outXN, kneeY, outZB));
            // Front wall, with a doorway left open between wallA and wallB below
            // a strip of fabric over it.
            var wallA = -0.55f; var wallB = 0.55f;
            // The wall sections run from outZA to wallA and from wallB to outZB, leaving a 1.1 m
            // doorway with a 0.35 m strip above it.
            k.Quad2(new Vector3(outXF, 0.02f, outZA), new Vector3(outXF, peakY, outZA), new Vector3(outXF, peakY, wallA), new Vector3(outXF, 0.02f, wallA));
            k.Quad2(new Vector3(outXF, 0.02f, wallB), new Vector3(outXF, peakY, wallB), new Vector3(outXF, peakY, outZB), new Vector3(outXF, 0.02f, outZB));
            k.Quad2(new Vector3(outXF, peakY - 0.35f, wallA), new Vector3(outXF, peakY, wallA), new Vector3(outXF, peakY, wallB), new Vector3(outXF, peakY - 0.35f, wallB));
            // Windows in the front wall either side of the doorway.
            k.Set(Mat.Glass, new Color(0.35f, 0.38f, 0.4f));
            // Each window is centred in its wall section and 0.4 m narrower than it: the 1.75 m
            // section gets a 1.35 m window, the 0.95 m section a 0.55 m one.
            k.Box(new Vector3(outXF - 0.01f, 1.25f, (outZA + wallA) * 0.5f), new Vector3(0.01f, 0.7f, wallA - outZA - 0.4f), false);
            k.Box(new Vector3(outXF - 0.01f, 1.25f, (wallB + outZB) * 0.5f), new Vector3(0.01f, 0.7f, outZB - wallB - 0.4f), false);
            // The door flap rolled up over the doorway, a strip along the foot of
            // the front, and poles at the corners and either side of the doorway.
            k.Set(Mat.Canvas, seam);
            k.Cyl(new Vector3(outXF - 0.06f, peakY - 0.42f, wallA), new Vector3(outXF - 0.06f, peakY - 0.42f, wallB), 0.07f, 0.07f, 8, true, true);
            k.Box(new Vector3(outXF, 0.12f, (outZA + outZB) * 0.5f), new Vector3(0.03f, 0.20f, outZB - outZA), false);
            k.Set(Mat.Metal, new Color(0.60f, 0.60f, 0.62f));
            foreach (var z in new[] { outZA, wallA, wallB, outZB })
                k.Beam(new Vector3(outXF - 0.03f, 0f, z), new Vector3(outXF - 0.03f, peakY, z), 0.035f);
            // Ground sheet the width of the roof.
            k.Set(Mat.Matte, new Color(0.25f, 0.27f, 0.30f));
            // 2.48 by 3.8 m, matching the roof footprint.
            k.Box(new Vector3((outXN + outXF) * 0.5f, 0.012f, (outZA + outZB) * 0.5f), new Vector3(outXN - outXF, 0.012f, outZB - outZA), false);
        }
        else
        {
            // Wound out: the canopy slopes from the roof rail down to its far edge,
            // with a valance hanging from that edge.
            float railX = -1.16f, edgeX = -3.4f, zA = -2.9f, zB = 0.6f;
            // The canopy reaches 2.24 m out from the rail, drops 0.45 m to its edge, and is 3.5 m
            // long.
            float railY = 2.75f, edgeY = 2.3f;
            k.Set(Mat.Canvas, fabric);
            k.Quad2(new Vector3(railX, railY, zA), new Vector3(railX, railY, zB), new Vector3(edgeX, edgeY, zB), new Vector3(edgeX, edgeY, zA));
            k.Set(Mat.Canvas, seam);
            k.Quad2(new Vector3(edgeX, edgeY, zA), new Vector3(edgeX, edgeY, zB),
                       new Vector3(edgeX, edgeY - 0.18f, zB), new Vector3(edgeX, edgeY - 0.18f, zA));
            // The roller case along the rail, and two poles under the far edge.
            k.Set(Mat.Metal, new Color(0.75f, 0.75f, 0.78f));
            k.Cyl(new Vector3(railX - 0.05f, railY + 0.05f, zA), new Vector3(railX - 0.05f, railY + 0.05f, zB),
                  0.07f, 0.07f, 8, true, true);
            k.Beam(new Vector3(edgeX, 0f, zA + 0.1f), new Vector3(edgeX, edgeY, zA + 0.1f), 0.035f);
            k.Beam(new Vector3(edgeX, 0f, zB - 0.1f), new Vector3(edgeX, edgeY, zB - 0.1f), 0.035f);
            // A mat on the ground under it.
            k.Set(Mat.Matte, new Color(0.35f, 0.5f, 0.35f));
            // Set 0.2 m inside the canopy on each side: 1.84 by 3.1 m.
            k.Box(new Vector3((railX + edgeX) * 0.5f, 0.01f, (zA + zB) * 0.5f), new Vector3(railX - edgeX - 0.4f, 0.01f, zB - zA - 0.4f), false);
        }
        var mesh = k.Commit();
        AwningCache[(kind, colorIndex)] = mesh;
        return mesh;
    }
}
