/*
 * Gates traffic at a barrier. Mark finds where a path crosses the arm, and Limit caps each
 * approaching vehicle's speed while noting what that vehicle needs. Update then acts on those
 * notes through the shared _hold and _driverWaiting fields and moves the arm, so a tick's Limit
 * calls must come before its Update.
 */
using System;
using Godot;

namespace CampingManager.Sim;

/// <summary>
/// The barrier across the drive at the gate. Inbound drivers stop short of the arm and wait; once one
/// has been waiting long enough the barrier lifts. Outbound traffic raises it as soon as it is sensed,
/// and it stays up while anything is still beneath it.
/// </summary>
public sealed class EntryBarrier
{
    /// <summary>
    /// RiseTime and FallTime are seconds for a full sweep, CodeTime is the seconds a driver must
    /// wait before the lift, and Hold is how long one request keeps the arm rising.
    /// </summary>
    const float RiseTime = 1.6f, FallTime = 2.3f, CodeTime = 0.9f, SensorRange = 11f;
    const float StopShort = 1.3f, ClearToPass = 0.9f, Hold = 0.4f;

    public readonly Vector3 Pos;
    public readonly int PostCell;

    public float Open;               // 0..1, arms have this fraction raised
    public bool Rising;
    public int Lifts;
    float _hold;
    float _code;
    bool _driverWaiting;

    public EntryBarrier(Vector3 pos, int postCell) { Pos = pos; PostCell = postCell; }

    public Vector3 Pivot => Pos + new Vector3(-2.2f, 1f, 0f);

    /// <summary>Walk the path and work out where it crosses the beam and in which direction.</summary>
    public void Mark(VPath p)
    {
        float acc = 0;
        for (int i = 1; i < p.P.Count; i++)
        {
            var a = p.P[i - 1]; var b = p.P[i];
            float len = Core.MathUtil.FlatDist(a, b);
            if (a.Z != b.Z && (a.Z - Pos.Z) * (b.Z - Pos.Z) <= 0 && MathF.Abs(a.X - Pos.X) < 3)
            {
                // Distance along the path to the crossing, interpolated by Z: acc 5, len 10, a.Z
                // 10, b.Z 0 and Pos.Z 4 give 5 + 10*6/10 = 11, inbound because Z falls. A path
                // that never crosses keeps its old BoomAt.
                p.BoomAt = acc + len * (a.Z - Pos.Z) / (a.Z - b.Z);
                p.BoomInbound = b.Z < a.Z;
                return;
            }
            acc += len;
        }
    }

    /// <summary>Highest speed that still lets the vehicle stop short of the barrier while it isn't open.</summary>
    public float Limit(Vehicle v, float target)
    {
        v.AtBarrier = false;
        var path = v.Cur;
        if (v.S > path.BoomAt) return target;
        float gap = path.BoomAt - v.S - v.Length * 0.5f;
        if (gap > SensorRange) return target;
        // Outbound traffic, or an arm already moving, keeps _hold topped up. An inbound driver at
        // a closed arm only counts as waiting once within 1.8 of it and nearly stopped.
        if (!path.BoomInbound || Rising || Open > 0) _hold = Hold;
        else if (gap < 1.8f && v.Speed < 0.4f) _driverWaiting = true;
        if (Open >= ClearToPass) return target;
        v.AtBarrier = gap < 6;
        // Stopping-distance cap at a deceleration of 2.2: a gap of 5.3 leaves 4 before the stop
        // point, so the speed is at most sqrt(17.6), about 4.2.
        return MathF.Min(target, MathF.Sqrt(2 * 2.2f * MathF.Max(0, gap - StopShort)));
    }

    public void Update(World w, float dt)
    {
        _hold -= dt;
        // One Update without a waiting report resets _code, so the 0.9 s wait must be unbroken.
        _code = _driverWaiting ? _code + dt : 0;
        _driverWaiting = false;
        if (_code >= CodeTime) _hold = Hold;

        bool want = _hold > 0 || (Open > 0 && SomethingUnder(w));
        if (want && !Rising && Open <= 0) Lifts++;
        Rising = want;
        Open = Math.Clamp(Open + (Rising ? dt / RiseTime : -dt / FallTime), 0, 1);
    }

    bool SomethingUnder(World w)
    {
        foreach (var v in w.Vehicles) if (IsUnder(v)) return true;
        return false;
    }

    /// <summary>
    /// The Z margin is half the length projected on Z plus 0.3: length 4 at yaw 0 gives 2.3.
    /// </summary>
    public bool IsUnder(Vehicle v) =>
        MathF.Abs(v.Pos.X - Pos.X) <= 3 && MathF.Abs(v.Pos.Z - Pos.Z) < v.Length * 0.5f * MathF.Abs(MathF.Cos(v.Yaw)) + 0.3f;
}
