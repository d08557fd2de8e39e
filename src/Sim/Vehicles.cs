/*
 * Moves vehicles along routes. VPath holds a polyline, its cumulative flat arc lengths and speed
 * rules. Vehicle takes deferred path factories from its Plan queue, one at a time. Each Update
 * works out a target speed from the path limit, the stop at the path end, bends, any blocking
 * vehicle and the barrier. It then advances the arc length S, places the body (or drags or leads
 * its caravan) and samples the ground. Finish must run after P is filled so that _len lines up
 * with P for At and ArcNear, and a caravan never drives itself: its tug moves it.
 */
using Godot;
using CampingManager.Core;

namespace CampingManager.Sim;

/// <summary>
/// A route the driver can follow: a polyline with arc-length bookkeeping and an optional reverse
/// flag (the body faces backwards).
/// </summary>
public sealed class VPath
{
    public readonly List<Vector3> P = [];
    /// <summary>
    /// Cumulative arc length at each point of P, rebuilt only by Finish, so any edit to P needs a
    /// new Finish before At or ArcNear read the two lists together.
    /// </summary>
    private readonly List<float> _len = [];
    public float Total;
    public float MaxSpeed = 6f;
    public bool Reverse;
    public bool Maneuver;          // a pull-up or a turn — not subject to queue spacing
    public float SwitchAt = float.MaxValue; // arc length from which SpeedAfter applies
    public float Wait;             // pure holding time before this path starts
    public float SpeedAfter;       // speed this path holds past SwitchAt
    public bool TrailerLeads = false; // caravan-only reposition: the caravan follows the path, the tug trails it
    public bool BoomInbound;       // driving INTO the property across the toll boom
    public float BoomAt = -1f;     // arc length where this path crosses the barrier (barrier routing only)

    /// <summary>
    /// Returns the arc length of the nearest vertex by flat squared distance, not a point projected
    /// onto a segment, and returns 0 for an empty path.
    /// </summary>
    public float ArcNear(Vector3 p)
    {
        float best = float.MaxValue, at = 0f;
        for (int i = 0; i < P.Count; i++)
        {
            float d = MathUtil.FlatDistSq(P[i], p);
            if (d < best) { best = d; at = _len[i]; }
        }
        return at;
    }

    /// <summary>
    /// Highest speed the path allows at arc length s, given a stop demand further along that it
    /// must brake down to and then hold.  Keeps the plan a single source of truth, so a car never
    /// accelerates into a queue standing in its way.
    /// </summary>
    public float LimitAt(float s, float decel)
    {
        if (s >= SwitchAt) return SpeedAfter;
        // With no stop ahead, or a stop speed at or above MaxSpeed, there is nothing to brake for,
        // so the path cap holds.
        if (SpeedAfter >= MaxSpeed || SwitchAt == float.MaxValue) return MaxSpeed;
        // v² = SpeedAfter² + 2·decel·remaining  — exactly achievable, so nobody dives for it.
        return MathF.Min(MaxSpeed, MathF.Sqrt(SpeedAfter * SpeedAfter + 2f * decel * (SwitchAt - s)));
    }

    /// <summary>
    /// Sums segment lengths via MathUtil.FlatDist into _len and Total, and returns the path so
    /// construction can chain into it.
    /// </summary>
    public VPath Finish()
    {
        _len.Clear(); Total = 0f;
        if (P.Count == 0) return this;
        _len.Add(0f);
        for (int i = 1; i < P.Count; i++) { Total += MathUtil.FlatDist(P[i - 1], P[i]); _len.Add(Total); }
        return this;
    }

    public Vector3 At(float s, out Vector3 dir)
    {
        // A single point is returned in place with a Forward direction, and an empty path gives
        // Vector3.Zero.
        if (P.Count < 2) { dir = Vector3.Forward; return P.Count == 1 ? P[0] : Vector3.Zero; }
        s = Math.Clamp(s, 0f, Total);
        int lo = 0, hi = _len.Count - 1;
        // Binary search that keeps _len[lo] <= s <= _len[hi]; at s == Total it ends on the last
        // segment with t = 1.
        while (hi - lo > 1) { int m = (lo + hi) / 2; if (_len[m] <= s) lo = m; else hi = m; }
        float seg = _len[hi] - _len[lo];
        // A zero-length segment from duplicate points yields t = 0, which avoids a division by
        // zero.
        float t = seg > 1e-4f ? (s - _len[lo]) / seg : 0f;
        var d = P[hi] - P[lo];
        dir = d.LengthSquared() > 1e-8f ? MathUtil.Flat(d).Normalized() : Vector3.Forward;
        return P[lo].Lerp(P[hi], t);
    }

    /// <summary>
    /// Corner-cutting smooth: each pass replaces every segment with points a quarter and three
    /// quarters along it, so a road drive becomes a broad sweeping line rather than a dog-leg at
    /// each bend.
    /// </summary>
    public static VPath Smooth(List<Vector3> raw, int iterations = 3, float maxSpeed = 6f)
    {
        var p = new List<Vector3>(raw);
        // Paths of two points or fewer skip every pass. The endpoints are always kept, the first
        // segment contributes only its three-quarter point and the last only its quarter point, so
        // n points become 2n − 2 (3 → 4 → 6 → 10 over three passes).
        for (int pass = 0; pass < iterations && p.Count > 2; pass++)
        {
            var q = new List<Vector3>(p.Count * 2) { p[0] };
            for (int i = 0; i < p.Count - 1; i++)
            {
                var a = p[i]; var b = p[i + 1];
                if (i > 0) q.Add(a * 0.75f + b * 0.25f);
                if (i < p.Count - 2) q.Add(a * 0.25f + b * 0.75f);
            }
            q.Add(p[^1]);
            p = q;
        }
        var path = new VPath { MaxSpeed = maxSpeed };
        path.P.AddRange(p);
        return path.Finish();
    }

    /// <summary>Driveway manoeuvre at walking pace along a curve, forwards or in reverse.</summary>
    public static VPath Move(Vector3 from, float fromYaw, Vector3 to, float toYaw, bool reverse, float speed = 1.5f)
    {
        // Control arm is 45% of the span, clamped to 0.15–14 m; a 10 m move gives 4.5 m arms.
        float reach = Mathf.Clamp(MathUtil.FlatDist(from, to) * 0.45f, 0.15f, 14f);
        var f0 = MathUtil.Fwd(fromYaw);
        var f1 = MathUtil.Fwd(toYaw);
        // When reversing, the arms point behind the start and ahead of the end, so the curve
        // leaves and arrives tail first; Update then adds π to yaw so the body keeps facing its
        // nose.
        float dir = reverse ? -1f : 1f;
        var c0 = from + f0 * reach * dir;
        var c1 = to - f1 * reach * dir;
        var path = new VPath { Reverse = reverse, Maneuver = true, MaxSpeed = speed };
        // 29 samples, from t = 0 to t = 1 inclusive.
        for (int i = 0; i <= 28; i++) path.P.Add(MathUtil.Bezier(from, c0, c1, to, i / 28f));
        return path.Finish();
    }

    /// <summary>
    /// Has no points and so a Total of 0; Update handles Wait before any geometry, then drops it.
    /// </summary>
    public static VPath Pause(float seconds) => new VPath { Wait = seconds };
}

public sealed class Vehicle
{
    public int Id;
    public VehicleKind Kind;
    public Color Paint;
    public Color Accent;
    public int Style;          // body variant

    public Party? Owner;         // who brought it (null for pass-through traffic)
    public Vector3 Pos;
    public float Yaw;
    public float Speed;
    public float Length = 4.4f;
    public float Width = 1.8f;
    public Vehicle? Trailer;     // attached caravan
    public Vehicle? Tower;       // the tug, if this is a caravan
    public bool Hitched;
    public bool Ambient;
    public VState State = VState.Parked;
    public bool Braking;
    public bool AtBarrier;
    public string Plate = null!;
    public float Depth;          // ground height
    public float Pitch;          // nose-up/down angle over terrain

    // ── Motion plan ──────────────────────────────────────────────────────────
    public readonly Queue<Func<VPath?>> Plan = new();
    public Action? OnPlanDone;
    public VPath? Cur;
    public float S;              // arc length along Cur
    float _blocked;
    float _wait;
    /// <summary>
    /// While positive, this vehicle skips its own blocking check, and BlockedBy in other vehicles
    /// ignores it and any caravan it tows.
    /// </summary>
    float _ghost;                // seconds of rule-breaking left after a gridlock

    public bool Moving => State == VState.Driving && Speed > 0.05f;
    public bool Reversing => Cur != null && Cur.Reverse && Speed > 0.05f;
    public bool Ghosting => _ghost > 0f;

    public Vector3 Fwd => MathUtil.Fwd(Yaw);
    /// <summary>
    /// Hitch point, 5 cm behind the rear bumper; Hitch, DragTrailer and FollowTrailer all use the
    /// same offset.
    /// </summary>
    public Vector3 RearPoint => Pos - Fwd * (Length * 0.5f + 0.05f);
    public Vector3 FrontTip => Pos + Fwd * (Length * 0.5f);

    public Vector3 DoorPoint(int seat = 0)
    {
        var r = MathUtil.Right(Fwd);
        // Even seats are on the left (−Right), odd seats on the right. Through integer division,
        // seats 0–1 sit 0.2 m forward and seats 2–3 sit 0.7 m back, while a motorhome puts every
        // seat 0.5 m back.
        float side = seat % 2 == 0 ? -1 : 1;
        float back = Kind == VehicleKind.Motorhome ? -0.5f : 0.2f - seat / 2 * 0.9f;
        return Pos + r * side * (Width * 0.5f + 0.55f) + Fwd * back;
    }

    public static Vehicle Create(World w, VehicleKind kind, Color paint)
    {
        var v = new Vehicle { Id = w.NextId(), Kind = kind, Paint = paint, Style = w.Rng.Int(4) };
        (v.Length, v.Width) = kind switch
        {
            VehicleKind.Hatchback => (4.0f, 1.75f),
            VehicleKind.Estate    => (4.7f, 1.80f),
            VehicleKind.Suv       => (4.7f, 1.90f),
            VehicleKind.Pickup    => (5.3f, 1.95f),
            VehicleKind.Van       => (4.9f, 1.90f),
            VehicleKind.Sports    => (4.4f, 1.85f),
            VehicleKind.Banger    => (4.1f, 1.70f),
            VehicleKind.Motorhome => (7.0f, 2.30f),
            VehicleKind.Caravan   => (6.4f, 2.30f),
            VehicleKind.Bus       => (11.5f, 2.50f),
            _ => (4.4f, 1.80f),
        };
        v.Accent = new Color(0.92f, 0.92f, 0.9f, 1f);
        // Plate format is two letters, a number and one letter, all drawn from the fixed letter
        // set.
        v.Plate = $"{"ABCDEFGHJKLMNPRSTUVWXYZ"[w.Rng.Int(23)]}{"ABCDEFGHJKLMNPRSTUVWXYZ"[w.Rng.Int(23)]}-{w.Rng.IntRange(100, 999)}-{"ABCDEFGHJKLMNPRSTUVWXYZ"[w.Rng.Int(23)]}";
        return v;
    }

    /// <summary>
    /// Clears OnPlanDone too, so a stopped vehicle never fires its completion callback.
    /// </summary>
    public void Stop() { Plan.Clear(); Cur = null; Speed = 0; State = VState.Waiting; OnPlanDone = null; }

    public void Hitch(Vehicle caravan)
    {
        // Snaps the caravan to this vehicle's yaw, with its centre half a caravan length behind
        // the hitch point.
        Trailer = caravan; caravan.Tower = this; Hitched = true; caravan.Hitched = true;
        caravan.Yaw = Yaw;
        caravan.Pos = RearPoint - Fwd * (caravan.Length * 0.5f);
    }

    public void Unhitch()
    {
        // Trailer and Tower links stay set; only the Hitched flags drop, which stops DragTrailer
        // and the caravan's ground sampling.
        Hitched = false;
        if (Trailer != null) Trailer.Hitched = false;
    }

    public void Update(World w, float dt)
    {
        // A caravan attached to its tug is carried along, not driven separately.
        if (Kind == VehicleKind.Caravan) return;

        if (Cur == null)
        {
            if (Plan.Count > 0)
            {
                Cur = Plan.Dequeue()();         // deferred so speed/rules read at this moment
                S = 0f; _wait = 0f;
                if (Cur == null) return;        // legitimately nothing to drive this beat
                // Only non-manoeuvre paths are registered with the barrier.
                if (!Cur.Maneuver) w.Barrier?.Mark(Cur);
                State = VState.Driving;
            }
            else
            {
                // Only the first idle tick after driving fires the callback; it is cleared before
                // the call so the callback can set a new one or queue more paths.
                if (State == VState.Driving) { State = VState.Waiting; Speed = 0; var d = OnPlanDone; OnPlanDone = null; d?.Invoke(); }
                return;
            }
        }

        if (Cur.Wait > 0f) { Speed = 0; _wait += dt; if (_wait >= Cur.Wait) Cur = null; return; }

        // Desired speed: the path's limit (which encodes any queue stop further ahead) and a
        // 2.2 m/s² stopping distance to the path's end.
        float remaining = Cur.Total - S;
        float max = Cur.LimitAt(S, 2.2f);
        // sqrt(4.4·remaining) is the speed that can stop at 2.2 m/s² by the end; the +0.25 lets
        // the car creep the last bit instead of stalling (5 m left gives ≈ 4.94).
        max = MathF.Min(max, MathF.Sqrt(4.4f * MathF.Max(0f, remaining)) + 0.25f);

        if (!Cur.Maneuver)
        {
            // Slow for bends ahead.
            Cur.At(S, out var heading);
            // Looks 4 m plus 0.8 s of travel ahead.
            Cur.At(S + 4f + Speed * 0.8f, out var headingAhead);
            float curve = MathF.Acos(Math.Clamp(heading.Dot(headingAhead), -1f, 1f));
            // Above 0.3 rad of turn the cap is 7 − 4.5·curve, floored at 2.4: 0.6 rad gives 4.3
            // m/s, and 1.02 rad or more gives 2.4 m/s.
            if (curve > 0.3f)
                max = MathF.Min(max, MathF.Max(2.4f, 7f - curve * 4.5f));
            // Yield to whatever stands in the route window.
            if (_ghost > 0f) { _ghost -= dt; }
            else
            {
                var block = BlockedBy(w);
                if (block != null)
                {
                    max = 0f;
                    // A blocking caravan is judged by its tug's state.
                    var root = block.Tower ?? block;
                    // A convoy car waiting its turn is normal, not gridlock — patience, then a nudge.
                    bool legitimate = root.State == VState.Waiting || root.AtBarrier
                                      || (root.Cur != null && root.Cur.Maneuver);
                    // Normal blocking reaches gridlock after 7 s; waiting, barrier-held or
                    // manoeuvring blockers take 14 s.
                    _blocked += legitimate ? dt * 0.5f : dt;
                    if (_blocked > 7f) { _ghost = 4.5f; _blocked = 0f; }   // gridlock: ghost through for a while
                }
                else _blocked = 0f;
            }
        }

        // Across the barrier boom: crawl for the lift.
        if (Cur.BoomAt >= 0f) max = w.Barrier.Limit(this, max);
        else AtBarrier = false;

        // Counts as braking only when the target is more than 0.3 m/s below the current speed.
        Braking = max < Speed - 0.3f;
        // Brake at 7 m/s², accelerate at 2.6 m/s².
        Speed = MathUtil.Approach(Speed, max, (max < Speed ? 7.0f : 2.6f) * dt);
        S = MathF.Min(S + Speed * dt, Cur.Total);

        var pos = Cur.At(S, out var dir);
        // In a trailer-led reposition the path places the caravan, turned half a circle, and the
        // tug is then placed off the caravan's hitch.
        if (Cur.TrailerLeads && Trailer != null)
        {
            Trailer.Pos = pos;
            Trailer.Yaw = MathUtil.YawOf(dir) + Mathf.Pi;   // caravan faces back along travel
            FollowTrailer();
        }
        else
        {
            Pos = pos;
            // A reverse path's head is its rear, so yaw points back along travel.
            float yaw = MathUtil.YawOf(dir) + (Cur.Reverse ? Mathf.Pi : 0f);
            // Yaw holds until the car has moved 5 cm (or the path is tiny), so the start of a path
            // does not swing the body, and then eases toward the target at a rate of 12 per
            // second.
            if (S > 0.05f || Cur.Total < 0.1f)
                Yaw = MathUtil.LerpAngle(Yaw, yaw, MathF.Min(1f, dt * 12f));
            if (Hitched && Trailer != null) DragTrailer();

        }
        FollowGround(w);
        // "Reached the end" must tolerate the frame's own travel: a car close to the barrier can
        // cover the path's last metres in a single step, which would otherwise leave Cur stuck
        // at SwitchAt and freeze the whole convoy behind it.
        if (S >= Cur.Total - 0.005f)
        {
            Cur = null;
            // Speed is kept when more paths are queued, so the next path starts rolling.
            if (Plan.Count == 0) Speed = 0;
        }
    }

    /// <summary>
    /// Pulls the caravan centre toward the hitch and keeps it half its length behind, facing the
    /// hitch, so it swings in behind the tug over later frames; it is skipped when the two points
    /// coincide.
    /// </summary>
    void DragTrailer()
    {
        var hitch = RearPoint;
        var t = Trailer!;
        var d = MathUtil.Flat(hitch - t.Pos);
        if (d.LengthSquared() < 1e-6f) return;
        d = d.Normalized();
        t.Pos = hitch - d * (t.Length * 0.5f);
        t.Yaw = MathUtil.YawOf(d);
    }

    void FollowTrailer()
    {
        // The caravan leads; the tug follows its hitch.
        var t = Trailer!;
        // The caravan's front end is its hitch; the tug is set 5 cm plus half its length away,
        // facing away from the hitch.
        var hitch = t.Pos + MathUtil.Fwd(t.Yaw) * (t.Length * 0.5f);
        var toTug = MathUtil.Flat(Pos - hitch);
        if (toTug.LengthSquared() < 1e-6f) toTug = MathUtil.Fwd(t.Yaw);
        toTug = toTug.Normalized();
        Pos = hitch + toTug * (Length * 0.5f + 0.05f);
        Yaw = MathUtil.YawOf(toTug);
    }

    void FollowGround(World w)
    {
        (Depth, Pitch) = GroundAt(w, Pos, Yaw, Length);
        if (Trailer != null && Hitched)
            (Trailer.Depth, Trailer.Pitch) = GroundAt(w, Trailer.Pos, Trailer.Yaw, Trailer.Length);
    }

    static (float depth, float pitch) GroundAt(World w, Vector3 p, float yaw, float length)
    {
        // When |cos(yaw)| is below 0.6 the body is left flat.
        if (MathF.Abs(MathF.Cos(yaw)) < 0.6f) return (0, 0);
        var d = MathUtil.Fwd(yaw) * (length * 0.42f);
        float yMid = Y(w, p), yFront = Y(w, p + d), yRear = Y(w, p - d);
        if (yMid == 0 && yFront == 0 && yRear == 0) return (0, 0);
        // Samples at ±42% of the length, 0.84·length apart, with the middle weighted twice; a 4.4
        // m car with its front 0.5 m above its rear pitches atan(0.5/3.696) ≈ 0.134 rad.
        float depth = (yRear + yFront + yMid * 2f) * 0.25f;
        float pitch = MathF.Atan2(yFront - yRear, length * 0.84f);
        return (depth, pitch);
    }

    static float Y(World w, Vector3 p)
    {
        int c = w.CellAt(p);
        // Off-grid cells (negative index) and cells whose Under entry is 0 count as height 0.
        return c >= 0 && w.Under[c] != 0 ? w.GroundY(p, true) : 0f;
    }

    /// <summary>Which vehicle, if any, stands in this vehicle's route window?</summary>
    public Vehicle? BlockedBy(World w)
    {
        var dir = Fwd;
        var side = MathUtil.Right(dir);
        // A 4.4 m car at 5 m/s looks 2.2 + 3.2 + 3.5 = 8.9 m ahead, plus half the other vehicle's
        // length; the first match in list order is returned, not the nearest.
        float window = Length * 0.5f + 3.2f + Speed * 0.7f;
        foreach (var o in w.Vehicles)
        {
            if (o == this || o == Trailer) continue;
            if (o.State == VState.Gone || o.Ghosting || (o.Tower?.Ghosting ?? false)) continue;
            // A caravan counts as its tug's state while hitched, and otherwise as parked, so it
            // never blocks.
            var cmp = o.Kind == VehicleKind.Caravan ? (o.Hitched && o.Tower != null ? o.Tower.State : VState.Parked) : o.State;
            if (cmp == VState.Parked) continue;
            // Vehicles more than 1.5 m apart in ground height are treated as being on different
            // levels.
            if (MathF.Abs(o.Depth - Depth) > 1.5f) continue;  // elevation-aware crossing detection
            var rel = MathUtil.Flat(o.Pos - Pos);
            float ahead = rel.Dot(dir);
            // Anything less than 0.5 m ahead, including anything behind, is ignored.
            if (ahead < 0.5f || ahead > window + o.Length * 0.5f) continue;
            float lat = MathF.Abs(rel.Dot(side));
            if (lat > 1.35f) continue;
            // Oncoming vehicles are ignored unless they are nearly in line, within 0.9 m sideways.
            if (MathUtil.Fwd(o.Yaw).Dot(dir) < -0.5f && lat > 0.9f) continue; // head-on is handled at road level
            return o;
        }
        return null;
    }
}
