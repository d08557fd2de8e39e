/*
 * A hired hand: cleaner, handyman, entertainer or security guard, run by the shared agent
 * coroutine runner. Whenever idle, Update starts either one round of work (during the role's
 * shift) or an hour off in the staff room at reception. A round of work claims one task (a dirty
 * structure, a littered cell, a broken structure, a noisy party or an audience), walks there, does
 * it and counts a job; the claim is released when the round ends or is interrupted. Jobs done
 * give the level, the level gives the pace, and a refused raise slows them down for a while. A
 * post (PostId) keeps all of it within 34 m of one structure.
 */
using System;
using System.Collections.Generic;
using CampingManager.Content;
using CampingManager.Core;
using Godot;

namespace CampingManager.Sim;

/// <summary>A member of staff walking the campsite and doing the job of their role.</summary>
public sealed class StaffMember : Agent
{
    /// <summary>How far from their post (in m) a stationed member of staff works.</summary>
    public const float PostRange = 34f;

    private static readonly string[] CleanerMottos = { "No stain survives me.", "I have seen things in those toilets. I'm ready.", "Bleach is a lifestyle." };
    private static readonly string[] HandyMottos = { "If duct tape can't fix it, use more duct tape.", "I don't break things. I discover that they were broken.", "Measure twice, hit it once." };
    private static readonly string[] EntertainerMottos = { "Inside this costume, nobody can hear you sweat.", "Every day is a dance-off.", "High fives are free. Hugs by appointment." };
    private static readonly string[] SecurityMottos = { "Quiet hours are not a suggestion.", "I have a torch and I am not afraid to point it.", "Shhh." };

    public readonly StaffRole Role;
    public string Name = "";
    public string Motto = "";
    /// <summary>The mascot an entertainer wears (one of Names.Mascots); null for the other roles.</summary>
    public string? Costume;
    /// <summary>Pay per day.</summary>
    public float Wage;
    public int JobsDone;
    /// <summary>The highest level already announced to the player.</summary>
    public int AnnouncedLevel = 1;
    /// <summary>The level at which they last asked for a raise.</summary>
    public int RaiseAskedLevel = 1;
    /// <summary>Raises refused so far; the second one makes them resign.</summary>
    public int Refusals;
    /// <summary>Sim time until which they sulk about a refused raise.</summary>
    public float MoraleLowUntil;
    /// <summary>Id of the structure they are stationed at, or -1 to work anywhere.</summary>
    public int PostId = -1;
    /// <summary>What the current round of work has claimed (a structure, a party or a litter cell), so no two staff take the same task.</summary>
    private object? _task;

    /// <summary>A new hire with a name, a motto, the role's standard wage and, for an entertainer, a costume.</summary>
    public StaffMember(World w, StaffRole role) : this(w, w.NextId(), role)
    {
        var r = w.Rng;
        string first = r.Pick(Names.StaffFirst);
        string[]? nick = role switch { StaffRole.Cleaner => Names.CleanerNick, StaffRole.Handyman => Names.HandyNick, StaffRole.Security => Names.SecurityNick, _ => null };
        Name = nick == null ? first : first + " '" + r.Pick(nick) + "'";
        if (role == StaffRole.Entertainer) Costume = r.Pick(Names.Mascots);
        Motto = r.Pick(role switch { StaffRole.Cleaner => CleanerMottos, StaffRole.Handyman => HandyMottos, StaffRole.Entertainer => EntertainerMottos, _ => SecurityMottos });
        Wage = World.Wage(role);
    }

    /// <summary>From the save file: everything but the id and the role is set by the load.</summary>
    internal StaffMember(World w, int id, StaffRole role)
    {
        W = w;
        Id = id;
        Role = role;
    }

    /// <summary>Jobs needed to reach a level: 40 for seasoned (2), 120 for veteran (3).</summary>
    public static int JobsForLevel(int level) => level switch { <= 1 => 0, 2 => 40, _ => 120 };

    /// <summary>1 junior, 2 seasoned, 3 veteran, from the jobs done.</summary>
    public int Level => JobsDone >= JobsForLevel(3) ? 3 : JobsDone >= JobsForLevel(2) ? 2 : 1;

    /// <summary>The level's name, untranslated.</summary>
    public string LevelName => Level switch { 3 => Loc.N("Veteran"), 2 => Loc.N("Seasoned"), _ => Loc.N("Junior") };

    /// <summary>True while sulking about a refused raise.</summary>
    public bool Sulking => W.SimTime < MoraleLowUntil;

    /// <summary>Working pace as a multiple of a beginner's: +20% per level, and 30% slower while sulking.</summary>
    public float Skill => (1f + 0.2f * (Level - 1)) * (Sulking ? 0.7f : 1f);

    /// <summary>The structure they are stationed at, or null when they work anywhere (or it is gone).</summary>
    public Structure? Post => PostId >= 0 && W.FindStructure(PostId) is { Removed: false } s ? s : null;

    /// <summary>The role's name, untranslated.</summary>
    public static string RoleName(StaffRole r) => r switch
    {
        StaffRole.Cleaner => Loc.N("Cleaner"),
        StaffRole.Handyman => Loc.N("Handyman"),
        StaffRole.Entertainer => Loc.N("Entertainer"),
        _ => Loc.N("Security guard"),
    };

    /// <summary>What the role does, untranslated.</summary>
    public static string RoleDesc(StaffRole r) => r switch
    {
        StaffRole.Cleaner => Loc.N("Cleans toilets, showers and other dirty facilities, and picks up litter."),
        StaffRole.Handyman => Loc.N("Repairs broken facilities, so the village plumber doesn't charge you €250 a time."),
        StaffRole.Entertainer => Loc.N("Dances around the camp in a mascot costume. Most guests love it. Some don't."),
        _ => Loc.N("Patrols in the evening and at night, and quietens down noisy parties."),
    };

    /// <summary>Working hours of a role; a shift that ends before it starts runs past midnight.</summary>
    private static (int From, int To) Hours(StaffRole r) => r switch
    {
        StaffRole.Cleaner => (7, 19),
        StaffRole.Handyman => (8, 20),
        StaffRole.Entertainer => (10, 20),
        _ => (18, 6),
    };

    /// <summary>The working hours as text, e.g. "07:00 to 19:00".</summary>
    public string Shift => Loc.F("{0:00}:00 to {1:00}:00", Hours(Role).From, Hours(Role).To);

    /// <summary>Whether the hour falls within their shift.</summary>
    public bool OnDuty(float hour)
    {
        var (from, to) = Hours(Role);
        return from < to ? hour >= from && hour < to : hour >= from || hour < to;
    }

    /// <summary>Staff may use teleporters like the guests.</summary>
    protected override bool UsesTeleporters => true;

    public void Update(float dt)
    {
        if (Idle) Interrupt(OnDuty(W.Clock.Hour) ? Work() : OffDuty());
        RunBehavior(dt);
    }

    private bool InReach(Vector3 p) => Post is not { } post || MathUtil.FlatDist(post.Center, p) <= PostRange;

    /// <summary>True when someone else on the staff has already claimed this task.</summary>
    private bool Taken(object task)
    {
        foreach (var o in W.Staff) if (o != this && Equals(o._task, task)) return true;
        return false;
    }

    private IEnumerable<Step> OffDuty()
    {
        Carry = Carry.None;
        Activity = Loc.T("Off duty");
        var home = W.Reception!.Door;
        if (MathUtil.FlatDist(Pos, home) > 1f) yield return Step.Walk(home);
        // An hour in the staff room; Update then checks the shift again.
        yield return Step.Hide(Clock.SecondsPerHour);
    }

    private IEnumerable<Step> Work()
    {
        try
        {
            var job = Role switch
            {
                StaffRole.Cleaner => Clean(),
                StaffRole.Handyman => Repair(),
                StaffRole.Entertainer => Perform(),
                _ => Patrol(),
            };
            foreach (var step in job) yield return step;
        }
        finally { _task = null; }
    }

    /// <summary>The dirtiest structure within reach, else the most littered cell, else a stroll.</summary>
    private IEnumerable<Step> Clean()
    {
        Carry = Carry.Mop;
        Structure? best = null;
        float most = 15f;
        foreach (var s in W.Structures)
            if (!s.Removed && s.Dirt > most && InReach(s.Center) && !Taken(s)) { best = s; most = s.Dirt; }
        if (best != null)
        {
            _task = best;
            Activity = Loc.F("Heading to clean {0}", FacilityNames.Display(best.Name));
            var walk = Step.Walk(best.Door);
            yield return walk;
            if (!walk.Ok || best.Removed) yield break;
            Activity = Loc.F("Cleaning {0}", FacilityNames.Display(best.Name));
            // 3 s plus 1 s per 10 dirt for a beginner: 100 dirt takes 13 s, 9.3 s for a veteran.
            yield return Step.Act((3f + best.Dirt * 0.1f) / Skill, Anim.Sweep, best.Yaw + MathF.PI);
            if (best.Removed) yield break;
            best.Dirt = 0f;
            JobsDone++;
            yield break;
        }

        // Litter: the fullest walkable cell within 11 cells of the post, or of where they stand.
        var (cx, cz) = W.XZ(W.CellAtClamped(Post?.Center ?? Pos));
        int cell = -1;
        float pile = 1f;
        for (int z = cz - 11; z <= cz + 11; z++) for (int x = cx - 11; x <= cx + 11; x++)
        {
            if (!W.InBounds(x, z)) continue;
            int c = W.Idx(x, z);
            if (W.Litter[c] >= pile && W.Paths.Walkable(c) && InReach(W.CellCenter(c)) && !Taken(c)) { cell = c; pile = W.Litter[c]; }
        }
        if (cell >= 0)
        {
            _task = cell;
            Activity = Loc.T("Picking up litter");
            var walk = Step.Walk(W.CellCenter(cell));
            yield return walk;
            if (!walk.Ok) yield break;
            yield return Step.Act(3f / Skill, Anim.Sweep);
            W.Litter[cell] = 0f;
            JobsDone++;
            yield break;
        }
        foreach (var step in Stroll(Loc.T("Looking for something to clean"))) yield return step;
    }

    /// <summary>The nearest broken structure within reach, else a stroll.</summary>
    private IEnumerable<Step> Repair()
    {
        Carry = Carry.Toolbox;
        Structure? best = null;
        float near = float.MaxValue;
        foreach (var s in W.Structures)
        {
            if (s.Removed || !s.Broken || !InReach(s.Center) || Taken(s)) continue;
            float d = MathUtil.FlatDistSq(s.Center, Pos);
            if (d < near) { near = d; best = s; }
        }
        if (best == null)
        {
            foreach (var step in Stroll(Loc.T("Checking the pipes"))) yield return step;
            yield break;
        }
        _task = best;
        Activity = Loc.F("Heading to repair {0}", FacilityNames.Display(best.Name));
        var walk = Step.Walk(best.Door);
        yield return walk;
        if (!walk.Ok || best.Removed) yield break;
        Activity = Loc.F("Repairing {0}", FacilityNames.Display(best.Name));
        yield return Step.Act(8f / Skill, Anim.Repair, best.Yaw + MathF.PI);
        // Someone (the village plumber) may have beaten them to it.
        if (best.Removed || !best.Broken) yield break;
        best.Broken = false;
        JobsDone++;
        Say(Loc.N("Fixed it!"), 2f);
    }

    /// <summary>A show for a random guest within reach and whoever stands near; a show with an audience is a job.</summary>
    private IEnumerable<Step> Perform()
    {
        Carry = Carry.None;
        var fans = new List<Guest>();
        foreach (var g in W.Guests)
            if (g.Party.State == PartyState.Staying && !g.Asleep && g.InVehicle == null && g.Visible && InReach(g.Pos)) fans.Add(g);
        if (fans.Count == 0)
        {
            foreach (var step in Stroll(Loc.T("Practising dance moves"))) yield return step;
            yield break;
        }
        var fan = W.Rng.Pick(fans);
        Activity = Loc.T("Looking for an audience");
        var walk = Step.Walk(fan.Pos + new Vector3(W.Rng.Range(-2f, 2f), 0f, W.Rng.Range(-2f, 2f)));
        yield return walk;
        if (!walk.Ok) yield break;
        Activity = Loc.F("Dancing as {0}", Loc.T(Costume ?? ""));
        yield return Step.Act(8f / Skill, Anim.Dance);
        bool seen = false;
        // Guests within 8 m watched: most love it, those who fear the mascot do not.
        foreach (var g in W.Guests)
            if (g.Party.State == PartyState.Staying && !g.Asleep && g.InVehicle == null && MathUtil.FlatDistSq(g.Pos, Pos) < 64f)
            {
                g.Think(g.Believes(BeliefFx.MascotFear) ? ThoughtKind.MascotHate : ThoughtKind.Mascot, null, 600f);
                seen = true;
            }
        if (seen) JobsDone++;
    }

    /// <summary>Quietens the nearest noisy party within reach (a party animal at home in the evening), else a patrol.</summary>
    private IEnumerable<Step> Patrol()
    {
        Carry = W.Clock.IsNight ? Carry.Torch : Carry.None;
        float h = W.Clock.Hour;
        Party? loud = null;
        float near = float.MaxValue;
        if (h >= 19f || h < 3f)
            foreach (var g in W.Guests)
            {
                var p = g.Party;
                if (p.State != PartyState.Staying || g.Asleep || !g.Has(Trait.PartyAnimal) || p.QuietUntil >= W.SimTime
                    || MathUtil.FlatDistSq(g.Pos, p.Home) >= 64f || !InReach(p.Home) || Taken(p)) continue;
                float d = MathUtil.FlatDistSq(p.Home, Pos);
                if (d < near) { near = d; loud = p; }
            }
        if (loud == null)
        {
            foreach (var step in Stroll(Loc.T("Patrolling"))) yield return step;
            yield break;
        }
        _task = loud;
        Activity = Loc.T("On the way to a noisy party");
        var walk = Step.Walk(loud.Home + new Vector3(1.5f, 0f, 1.5f));
        yield return walk;
        if (!walk.Ok) yield break;
        Activity = Loc.T("Asking a party to keep it down");
        Say(Loc.N("Shhh! People are sleeping."), 3f);
        yield return Step.Act(4f / Skill, Anim.Wave, MathUtil.YawOf(MathUtil.Flat(loud.Home - Pos)));
        // Quiet for the next six hours.
        loud.QuietUntil = W.SimTime + 6f * Clock.SecondsPerHour;
        JobsDone++;
    }

    /// <summary>Nothing to do: walk somewhere near the post (or near here) and look around.</summary>
    private IEnumerable<Step> Stroll(string doing)
    {
        Activity = doing;
        yield return Step.Walk(GuestAI.RandomSpotNear(W, Post?.Center ?? Pos, 8, true));
        yield return Step.Act(W.Rng.Range(2f, 5f), Anim.Idle, W.Rng.Range(0f, Mathf.Tau));
    }
}
