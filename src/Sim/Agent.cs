/*
 * Runs one agent's behaviour, which is a coroutine that yields Steps. Each tick, RunBehavior
 * advances the current Walk, Act or Hide step, and NextStep pulls the next Step from the
 * enumerator and resets per-step state. A Walk step is planned lazily on its first tick by
 * PlanWalk into parallel waypoint and tunnel-flag lists, possibly through a teleporter pair.
 * DoWalk then moves toward each waypoint at a surface-scaled speed while FollowGround sets the
 * height. Interrupt and NextStep both clear Behavior before disposing the old enumerator, so a
 * behaviour that replaces itself is never advanced again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CampingManager.Core;
using Godot;

namespace CampingManager.Sim;

/// <summary>
/// The shared body of every agent on the campsite – guests and animals alike.
///
/// An agent walks a PATH of cells (not a straight line), knows the SURFACE it is
/// currently standing on (dirt path is the fastest) and stays ON THE GROUND,
/// following the relief and any tunnels.  Its behaviour is a coroutine of steps.
/// </summary>
public abstract class Agent
{
    public int Id;
    public World W;
    /// <summary>
    /// Scratch list reused by AppendPath to receive each path search result.
    /// </summary>
    private readonly List<int> _cells = new();
    /// <summary>
    /// _wps and _wpTunnel are filled in lockstep, so index i of one always matches index i of the
    /// other; FollowGround reads the flag by _wp.
    /// </summary>
    private readonly List<Vector3> _wps = new();
    private readonly List<bool> _wpTunnel = new();
    public bool Visible = true;
    public Vector3 Pos;
    public float Yaw;
    public Anim Anim;
    public Carry Carry;
    public Vector3 Offset;
    public float BaseSpeed = 1.9f;
    public string Activity = "";
    public string BubbleText = "";
    public float BubbleTime = 0f;

    /// <summary>Number of behaviour coroutines that failed with an exception.</summary>
    public static int Errors;

    /// <summary>How fast the agent moves RIGHT NOW (units per second); 0 when not walking.</summary>
    public float MoveSpeed;

    protected IEnumerator<Step> Behavior;
    protected Step Cur;
    /// <summary>
    /// Index of the waypoint being walked toward; equal to _wps.Count once the route is used up.
    /// </summary>
    private int _wp;
    private int _jumpWp = -1; // index of the waypoint at which we jump through a teleporter, -1 = no jump
    /// <summary>
    /// Cleared by every NextStep so the next Walk step replans on its first tick, and cleared again
    /// when a teleporter disappears mid-route.
    /// </summary>
    private bool _pathReady;
    private Structure _jumpA;
    private Structure _jumpB;

    /// <summary>True while the agent has no behaviour running.</summary>
    public bool Idle => Behavior == null;
    public Step CurrentStep => Cur;

    /// <summary>
    /// Takes over – whatever this agent was doing is over.  `next` is the new
    /// behaviour (or nothing: the agent becomes idle).
    /// </summary>
    public void Interrupt(IEnumerable<Step> next)
    {
        var old = Behavior;
        Behavior = null;
        Cur = null;

        Visible = true; // never stay invisible after an interrupted hide step

        // Fields are cleared first, so code that runs while the old enumerator is disposed sees
        // the agent as idle.
        old?.Dispose();
        if (next != null) Behavior = next.GetEnumerator();
    }

    // ---- speech bubble ----
    public void Say(string text, float seconds = 4f)
    {
        BubbleText = Loc.T(text);
        BubbleTime = seconds;
    }

    // ---- surface speed: paths speed everyone up. ----
    protected virtual float SurfaceSpeed(int cell)
    {
        if (cell < 0) return 1f;
        var s = W.Surf[cell];
        // A path overrides the terrain factor: a path laid on sand gives W.PathSpeed, not 0.8.
        if (s == Surface.Path) return W.PathSpeed;
        return W.Ter[cell] switch
        {
            Terrain.Sand => 0.8f,
            Terrain.Forest => 0.85f,
            Terrain.Wheat => 0.8f,
            _ => 1f,
        };
    }

    /// <summary>Called on every walking tick for the cell the agent is on.
    /// Subclasses override; the base class does nothing.</summary>
    protected virtual void OnWalkedOn(int cell, float dt) { }

    // =====================================================================
    // A step of the behaviour coroutine
    // =====================================================================
    protected void RunBehavior(float dt)
    {
        if (BubbleTime > 0f) BubbleTime -= dt;
        // Reset on every tick, so only ticks that actually walk report a nonzero speed.
        MoveSpeed = 0f;

        if (Behavior == null) return;
        // Cur is null at the start of a behaviour or after an interrupt; if the behaviour yields
        // nothing, the agent stays idle.
        if (Cur == null && !NextStep()) return;

        switch (Cur.Kind)
        {
            case StepKind.Walk:
                DoWalk(dt);
                break;
            case StepKind.Act:
                Visible = true;
                Anim = Cur.Anim;
                if (Cur.Yaw != null) Yaw = MathUtil.MoveAngle(Yaw, Cur.Yaw.Value, 6f * dt);
                Cur.T += dt;
                // Time accumulates per tick: a 7 s act at dt 0.5 ends on the 14th tick.
                if (Cur.T >= Cur.Duration) NextStep();
                break;
            case StepKind.Hide:
                Visible = false;
                Anim = Anim.Hidden;
                Cur.T += dt;
                if (Cur.T >= Cur.Duration)
                {
                    Visible = true;
                    NextStep();
                }
                break;
        }
    }

    private bool NextStep()
    {
        if (Behavior == null) return false; // interrupted while waiting – the result is moot
        bool more;
        var started = Behavior;
        try
        {
            // MoveNext runs the behaviour's own code up to its next yield, and that code may call
            // Interrupt, hence the check after it.
            more = Behavior.MoveNext();
        }
        catch (Exception ex)
        {
            // A throwing behaviour is treated as finished; the counter is shared by all agents.
            Errors++;
            GD.PushError($"Behaviour of agent {Id} failed: {ex}");
            more = false;
        }
        if (Behavior != started) return false; // the behaviour interrupted itself – don't touch the new one
        if (!more)
        {
            var old = Behavior;
            Behavior = null;
            Cur = null;
            old.Dispose();
            // The agent is now idle, so a subclass's update can start a fresh behaviour on a later
            // tick.
            Anim = Anim.Idle;
            return false;
        }
        Cur = Behavior.Current;
        Cur.T = 0f;
        _pathReady = false;
        return true;
    }

    private void DoWalk(float dt)
    {
        Visible = true;
        if (!_pathReady)
        {
            if (!PlanWalk())
            {
                // Ok is left false for the behaviour to inspect after its yield resumes.
                Cur.Ok = false; // no way there
                NextStep();
                return;
            }
        }

        if (_wp >= _wps.Count)
        {
            NextStep();
            return;
        }

        Vector3 target = _wps[_wp];
        // The jump waypoint holds the exit door, so the agent is placed there at ground level and
        // takes the exit's yaw; the jump uses up a whole tick.
        if (_wp == _jumpWp)
        {
            // Reached the entry teleporter: off we go to the other side.
            _jumpWp = -1;
            if (!_jumpA.Removed && !_jumpB.Removed)
            {
                Pos = new Vector3(target.X, 0f, target.Z);
                Yaw = _jumpB.Yaw;
                W.NoteTeleport(this, _jumpA, _jumpB);
                _wp++;
            }
            else _pathReady = false; // one of them has been removed – get a new route
            return;
        }
        Vector3 delta = MathUtil.Flat(target - Pos);
        float dist = delta.Length();
        int cellHere = W.CellAt(Pos);

        // Example: 1.9 base × 1 step multiplier × 0.8 on sand × 1 world multiplier = 1.52 units/s,
        // which at dt 0.1 moves 0.152.
        float speed = BaseSpeed * Cur.SpeedMul * SurfaceSpeed(cellHere) * W.WalkMul;
        float step = speed * dt;
        Anim = Cur.WalkAnim ?? Anim.Walk;
        MoveSpeed = speed;

        // Snapping once within a step, or under 0.05, stops the agent overshooting or jittering
        // around the waypoint; Walked adds only the remaining distance.
        if (dist <= step || dist < 0.05f)
        {
            Pos = new Vector3(target.X, Pos.Y, target.Z);
            Cur.Walked += dist;
            FollowGround();
            _wp++;
            // Passing the last waypoint ends the step on the same tick.
            if (_wp >= _wps.Count) NextStep();
            return;
        }

        var dir = delta / dist;
        Pos += dir * step;
        Cur.Walked += step;
        FollowGround();
        Yaw = MathUtil.MoveAngle(Yaw, MathUtil.YawOf(dir), 9f * dt);

        // This runs only on ticks that end between waypoints, and it uses the cell from before the
        // move.
        if (cellHere >= 0) OnWalkedOn(cellHere, dt);
    }

    /// <summary>True while the agent is below the surface (in a tunnel).</summary>
    public bool InTunnel => Pos.Y < -1f;

    // -----------------------------------------------------------------
    // Ground + tunnel follower. On the surface the agent sits on the relief,
    // in a tunnel it sinks with it. _wpTunnel[] knows for each waypoint
    // whether that part of the route runs underground.
    // -----------------------------------------------------------------
    private void FollowGround()
    {
        int c = W.CellAt(Pos);
        if (c < 0 || W.Under[c] == 0)
        {
            if (Pos.Y != 0f) Pos = new Vector3(Pos.X, 0f, Pos.Z);
            return;
        }
        // A segment counts as underground if either the waypoint ahead or the one just passed is
        // flagged; the bounds checks cover _wp equal to the list length.
        bool inTunnel = (_wp < _wpTunnel.Count && _wpTunnel[_wp]) || (_wp > 0 && _wp - 1 < _wpTunnel.Count && _wpTunnel[_wp - 1]);
        Pos = new Vector3(Pos.X, W.GroundY(Pos, inTunnel), Pos.Z);
        // Reports inside only when the route says tunnel and the cell itself is a tunnel.
        OnTunnel(inTunnel && W.IsTunnel(c));
    }

    /// <summary>Called while walking with whether the agent is currently inside a tunnel.</summary>
    protected virtual void OnTunnel(bool inside) { }

    /// <summary>Whether this agent may route through teleporters.</summary>
    protected virtual bool UsesTeleporters => false;

    private bool PlanWalk()
    {
        _pathReady = true;
        _wps.Clear();
        _wpTunnel.Clear();
        _wp = 0;
        _jumpWp = -1;
        Vector3 target = Cur.Target;
        int goal = W.CellAt(target);
        // Holds an off-grid target; it is appended as the final waypoint after the route to the
        // nearest in-grid cell.
        Vector3? fix = null;
        if (goal < 0)
        {
            // A target outside the camp (e.g. off the edge): route to the
            // nearest cell, then walk on to the real point.
            fix = target;
            goal = W.CellAtClamped(target);
            target = W.CellCenter(goal);
        }
        int from = W.CellAtClamped(Pos);
        bool inTunnel = InTunnel;
        // Standing in a solid cell: first step to the nearest walkable one.
        if (!inTunnel && !W.Paths.Walkable(from))
        {
            int nearest = W.Paths.NearestWalkable(from);
            if (nearest >= 0)
            {
                _wps.Add(W.CellCenter(nearest));
                _wpTunnel.Add(false);
                from = nearest;
            }
        }
        // Same cell, or under 2 units away on the surface: walk straight without a search, for
        // example to a point 1.5 units away across a cell border.
        if (from == goal || (MathUtil.FlatDist(Pos, target) < 2f && !inTunnel))
        {
            _wps.Add(target);
            _wpTunnel.Add(inTunnel && W.IsTunnel(goal));
        }
        // Agents that use teleporters try a route through a teleporter pair first.
        else if (!UsesTeleporters || inTunnel || fix != null || !ViaTeleporter(from, goal, target))
        {
            // Along a PATH (A*)
            if (!AppendPath(from, goal, target, inTunnel)) return false;
        }
        if (fix != null) { _wps.Add(fix.Value); _wpTunnel.Add(false); }
        if (Cur.Tail != null) { _wps.Add(Cur.Tail.Value); _wpTunnel.Add(false); } // an extra point behind the target so the body turns toward it
        return true;
    }

    private bool AppendPath(int from, int to, Vector3 target, bool fromTunnel)
    {
        var cells = _cells;
        if (from != to)
        {
            // fromTunnel: the search starts underground.
            if (!W.Paths.Walk(from, to, cells, fromTunnel: fromTunnel)) return false;
            var tun = W.Paths.InTunnel;
            // Skips the first cell, where the agent already stands, and the last cell, which is
            // replaced by the exact target. Over underground cells X keeps 40% of Offset and Y is
            // dropped, so (1,0,0.5) becomes (0.4,0,0.5).
            for (int i = 1; i < cells.Count - 1; i++)
            {
                _wps.Add(W.CellCenter(cells[i]) + (W.Under[cells[i]] != 0 ? new Vector3(Offset.X * 0.4f, 0f, Offset.Z) : Offset));
                _wpTunnel.Add(tun[i]);
            }
            _wps.Add(target);
            // The final waypoint's flag comes from the search's last tunnel entry, or false if
            // there are none.
            _wpTunnel.Add(tun.Count > 0 && tun[^1]);
            return true;
        }
        _wps.Add(target);
        _wpTunnel.Add(false);
        return true;
    }

    /// <summary>
    /// Builds a route A→B through a teleporter pair, if the world offers one:
    /// a walk to the entry teleporter's door, the jump to the exit door, and a
    /// walk from there to the target.  On failure the waypoint list is restored.
    /// </summary>
    private bool ViaTeleporter(int from, int to, Vector3 target)
    {
        if (!W.TeleportRoute(Pos, target, out var tA, out var tB)) return false;
        // Both doors must lie inside the grid on walkable cells.
        int cA = W.CellAt(tA.Door), cB = W.CellAt(tB.Door);
        if (cA < 0 || cB < 0 || !W.Paths.Walkable(cA) || !W.Paths.Walkable(cB)) return false; // a door is blocked
        // Length before the attempt, so a failed route can be cut back to it.
        int m0 = _wps.Count;
        if (AppendPath(from, cA, tA.Door, false))
        {
            // The index of the exit-door waypoint added next: once the agent has walked to the
            // entry door, reaching this index teleports instead of walking.
            int jump = _wps.Count;      // the waypoint at which the jump happens
            _wps.Add(tB.Door);
            _wpTunnel.Add(false);
            if (AppendPath(cB, to, target, false)) // from the exit door to the target
            {
                _jumpWp = jump;
                _jumpA = tA;        // the jump itself checks that neither of them has been removed
                _jumpB = tB;        // in the meantime
                return true;
            }
        }
        // _jumpWp was already reset by PlanWalk, so no jump remains armed.
        _wps.RemoveRange(m0, _wps.Count - m0); // no full route – discard the partial one
        _wpTunnel.RemoveRange(m0, _wpTunnel.Count - m0);
        return false;
    }
}
