/*
 * Runs the ambient local bus and writes the whole world to a JSON object and rebuilds it from one.
 * The bus is an ambient vehicle with a three-step plan: drive in to the stop, pause only while
 * walkers board or ride, then drive off and remove itself. SaveState gathers each subsystem into
 * one object, and any party that cannot be written is put back into the arrival queue with the
 * stats adjusted to match. LoadState picks the map and builds a world, then Restore reads the
 * sections in a fixed order. That order matters because later steps read the clock, the reception
 * and the highest id restored so far.
 */
using System;
using System.Collections.Generic;
using CampingManager.Content;
using CampingManager.Core;
using Godot;

namespace CampingManager.Sim;

public sealed partial class World
{
    /// <summary>
    /// The bus starts 10 units past the east edge on the north lane, facing west, and its plan
    /// steps run in the order they are queued. Each step is a lambda, so it builds its path from
    /// bus.Pos at the moment the step runs rather than when the bus is spawned.
    /// </summary>
    public void SpawnBus()
    {
        var bus = Vehicle.Create(this, VehicleKind.Bus, new Color("E3B23C"));
        bus.Ambient = true;
        bus.Accent = new Color("2a5d8f");
        bus.Plate = Loc.T("LOCAL");
        bus.Pos = new Vector3(OffEast + 10, 0, NorthLaneZ);
        bus.Yaw = YawWest;
        bus.State = VState.Driving;
        var stop = BusStop;
        bus.Plan.Enqueue(() => Smooth(new List<Vector3> { bus.Pos, stop }, 9.6f));
        // Returns null instead of a pause when nobody is aboard and no boarding party waits at the
        // stop, so the bus only halts for riders.
        bus.Plan.Enqueue(() =>
        {
            // only stop when someone is getting on or off
            if (_busRiders.Count == 0 && !Parties.Exists(p => p.OnFoot && p.State == PartyState.Boarding && p.AtBusStop)) return null;
            OnBusStop(bus);
            return VPath.Pause(7f);
        });
        bus.Plan.Enqueue(() => Smooth(new List<Vector3> { bus.Pos, new Vector3(OffWest - 10, 0, NorthLaneZ) }, 9.6f));
        // Once the last step ends the bus takes itself out of the world, so each spawned bus makes
        // a single pass.
        bus.OnPlanDone = () => RemoveVehicle(bus);
        AddVehicle(bus);
    }

    /// <summary>
    /// Boards the waiting parties, then sets down every rider in _busRiders beside the bus and
    /// shows a floating count of how many got off.
    /// </summary>
    void OnBusStop(Vehicle bus)
    {
        // Walks Parties backwards, which keeps the indices valid if boarding removes a party from
        // the list.
        for (int i = Parties.Count - 1; i >= 0; i--)
            if (Parties[i].OnFoot && Parties[i].State == PartyState.Boarding && Parties[i].AtBusStop)
                Parties[i].BoardBus();
        // The drop-off point is 3.6 units ahead of the bus and 2.1 units to its right.
        var at = bus.Pos + bus.Fwd * 3.6f + MathUtil.Right(bus.Fwd) * 2.1f;
        foreach (var rider in _busRiders) SpawnOnFoot(rider, at);
        if (_busRiders.Count > 0)
        {
            // Counts members, not parties. Riders of sizes 2 and 3 give n = 5, so the text reads
            // "5 passengers off the bus".
            int n = 0;
            foreach (var p in _busRiders) n += p.Members.Count;
            Float(at + Vector3.Up * 4, Loc.P(n, "{0} hiker off the bus", "{0} passengers off the bus"), new Color(1, 0.9f, 0.5f));
        }
        // Cleared after spawning so the same riders are never set down twice.
        _busRiders.Clear();
    }

    // ---------- save ----------

    public System.Text.Json.Nodes.JsonObject SaveState()
    {
        // a party that can't be written is put back into the arrival queue
        var pending = new List<float>(_pending);
        // Works on copies of the queues so requeued parties go into the save only and leave the
        // live lists untouched.
        var booked = new List<(float t, int n)>(_bookedArrivals);
        int requeued = 0, requeuedGuests = 0;
        // A requeued party arrives again at its SpawnTime, or at the current time if that
        // is negative. The counters later reduce the guest, party and arrival totals, so the party
        // is not counted twice when it re-arrives after loading.
        void Requeue(Party party)
        {
            pending.Add(party.SpawnTime < 0 ? SimTime : party.SpawnTime);
            booked.Add((SimTime, party.Members.Count));
            requeued++;
            requeuedGuests += party.Members.Count;
        }
        var parties = new System.Text.Json.Nodes.JsonArray();
        foreach (var p in Parties)
        {
            var j = p.Save();
            // When Save returns null, the party is requeued only if it was not turned away and has
            // not yet reached Departing; otherwise it is dropped.
            if (j != null) parties.Add(j);
            else if (!p.TurnedAway && p.State < PartyState.Departing) Requeue(p);
        }
        // Bus riders are never written as parties; each one is always requeued.
        foreach (var p in _busRiders) Requeue(p);

        // Keys here must match the names Restore and its helpers read back; a renamed key falls
        // back to that reader's default.
        var root = new System.Text.Json.Nodes.JsonObject
        {
            ["map"] = Map.Id, ["seed"] = Seed, ["simTime"] = SimTime,
            ["day"] = Clock.Day, ["hour"] = Clock.Hour, ["nextId"] = _nextId,
            ["weather"] = J.E(Weather), ["temperature"] = Temperature, ["wetness"] = Wetness,
            ["powerCutUntil"] = PowerCutUntil, ["goalsComplete"] = GoalsComplete,
            ["milestones"] = J.Dict(MilestonesEarned),
            ["timers"] = new System.Text.Json.Nodes.JsonObject
            {
                ["env"] = _envTimer, ["noise"] = _noiseTimer, ["lastHour"] = _lastHour,
                ["pitchCounter"] = _pitchCounter, ["weatherHours"] = _weatherHours,
                ["traffic"] = _trafficTimer
            },
            ["pending"] = J.List(pending, t => (System.Text.Json.Nodes.JsonNode)t),
            ["turnAwayMsg"] = J.Dict(_turnAwayMsg),
            ["eventLast"] = J.Dict(_eventLast),
            ["grids"] = new System.Text.Json.Nodes.JsonObject
            {
                ["surf"] = J.Bytes(Surf), ["tree"] = J.Bytes(Tree), ["litter"] = J.Bytes(Litter),
                ["wear"] = J.Bytes(Wear), ["parcel"] = J.Bytes(Parcel)
            },
            ["eco"] = SaveEconomy(),
            ["research"] = new System.Text.Json.Nodes.JsonObject
            {
                ["funding"] = Research.Funding,
                ["known"] = J.List(Research.Known, k => (System.Text.Json.Nodes.JsonNode)J.E(k)),
                ["queue"] = J.List(Research.Queue, k => (System.Text.Json.Nodes.JsonNode)J.E(k)),
                ["progress"] = Research.Progress, ["points"] = Research.PointsTotal
            },
            ["stats"] = new System.Text.Json.Nodes.JsonObject
            {
                ["totalGuests"] = Math.Max(0, Stats.TotalGuests - requeuedGuests),
                ["totalParties"] = Math.Max(0, Stats.TotalParties - requeued),
                ["peakGuests"] = Stats.PeakGuests, ["guestsWelcomed"] = Stats.GuestsWelcomed,
                ["turnedAway"] = J.Dict(Stats.TurnedAway), ["complaints"] = J.Dict(Stats.Complaints),
                ["praise"] = J.Dict(Stats.Praise),
                ["turnedAwayToday"] = Stats.TurnedAwayToday, ["arrivalsToday"] = Math.Max(0, Stats.ArrivalsToday - requeued)
            },
            ["reviews"] = J.List(Reviews.All, SaveReview),
            ["structures"] = J.List(Structures, SaveStructure),
            ["reception"] = Reception?.Id ?? -1,
            ["features"] = J.List(Features, f => (System.Text.Json.Nodes.JsonNode)new System.Text.Json.Nodes.JsonObject
            {
                // Features are written in list order with no id, and Restore matches them back by
                // index.
                ["access"] = f.Access, ["visitorsToday"] = f.VisitorsToday, ["visitorsTotal"] = f.VisitorsTotal,
                ["ufo"] = f.UfoActive, ["ufoTimer"] = f.UfoTimer, ["garyTimer"] = f.GaryTimer
            }),
            ["staff"] = J.List(Staff, s => (System.Text.Json.Nodes.JsonNode)new System.Text.Json.Nodes.JsonObject
            {
                // Staff positions and levels go in as raw values; the role is written through J.E
                // and read back with J.TryE.
                ["id"] = s.Id, ["role"] = J.E(s.Role), ["name"] = s.Name, ["motto"] = s.Motto,
                ["costume"] = s.Costume, ["wage"] = s.Wage,
                ["jobs"] = s.JobsDone, ["pos"] = J.V(s.Pos), ["yaw"] = s.Yaw,
                ["announced"] = s.AnnouncedLevel, ["raiseAsked"] = s.RaiseAskedLevel,
                ["refusals"] = s.Refusals, ["moraleLowUntil"] = s.MoraleLowUntil, ["post"] = s.PostId
            }),
            ["animals"] = J.List(Animals, a => (System.Text.Json.Nodes.JsonNode)new System.Text.Json.Nodes.JsonObject
            {
                ["id"] = a.Id, ["name"] = a.Name, ["leaving"] = a.Leaving, ["leaveAt"] = a.LeaveAt,
                ["flowers"] = a.FlowersEaten, ["tents"] = a.TentsHeadbutted,
                ["pos"] = J.V(a.Pos), ["yaw"] = a.Yaw
            }),
            ["parties"] = parties,
            ["messages"] = J.List(Messages, m => (System.Text.Json.Nodes.JsonNode)new System.Text.Json.Nodes.JsonObject
            {
                // A message with no focus is written as the zero vector.
                ["text"] = m.Text, ["kind"] = J.E(m.Kind), ["day"] = m.Day, ["hour"] = m.Hour,
                ["focus"] = J.V(m.Focus ?? Vector3.Zero), ["subject"] = SubjectRef(m.Subject)
            })
        };
        // The adjusted booked list, including requeued parties, goes to SaveExtras rather than
        // into the object above.
        SaveExtras(root, booked);
        return root;
    }

    /// <summary>
    /// The local Ledger writes today's ledger and each history entry in the same shape that
    /// RestoreEconomy reads back.
    /// </summary>
    System.Text.Json.Nodes.JsonObject SaveEconomy()
    {
        System.Text.Json.Nodes.JsonObject Ledger(DayLedger d) => new()
        {
            ["day"] = d.Day, ["in"] = J.Dict(d.In), ["out"] = J.Dict(d.Out), ["guests"] = d.Guests, ["rating"] = d.Rating
        };
        return new System.Text.Json.Nodes.JsonObject
        {
            ["money"] = Eco.Money, ["loan"] = Eco.Loan, ["totalIn"] = Eco.TotalIncome, ["totalOut"] = Eco.TotalExpenses,
            ["totalTakings"] = Eco.TotalTakings, ["bestTakings"] = Eco.BestDayTakings, ["bestProfit"] = Eco.BestDayProfit,
            ["prices"] = J.Dict(Eco.Prices), ["today"] = Ledger(Eco.Today),
            ["history"] = J.List(Eco.History, Ledger)
        };
    }

    static System.Text.Json.Nodes.JsonNode SaveReview(Review r) => new System.Text.Json.Nodes.JsonObject
    {
        ["author"] = r.Author, ["line"] = r.AuthorLine, ["stars"] = r.Stars, ["title"] = r.Title, ["body"] = r.Body,
        ["day"] = r.Day, ["influencer"] = r.Influencer, ["followers"] = r.Followers,
        ["tribe"] = J.E(r.Tribe), ["acc"] = J.E(r.Acc), ["nights"] = r.Nights, ["spent"] = r.Spent
    };

    static System.Text.Json.Nodes.JsonNode SaveStructure(Structure s) => new System.Text.Json.Nodes.JsonObject
    {
        ["id"] = s.Id, ["kind"] = J.E(s.Def.Kind), ["x"] = s.X, ["z"] = s.Z, ["rot"] = s.Rot,
        ["name"] = s.Name, ["variant"] = s.Variant, ["scale"] = s.Scale, ["number"] = s.Number,
        ["dirt"] = s.Dirt, ["broken"] = s.Broken, ["brokenSince"] = s.BrokenSince, ["age"] = s.Age,
        ["revToday"] = s.RevenueToday, ["revTotal"] = s.RevenueTotal,
        ["usesToday"] = s.UsesToday, ["usesTotal"] = s.UsesTotal, ["disabledUntil"] = s.DisabledUntil
    };

    /// <summary>
    /// Structures, staff, guests and parties are referenced by Id, while features and reviews use
    /// their list index. An object missing from its list gives index -1, and any other subject type
    /// gives null.
    /// </summary>
    System.Text.Json.Nodes.JsonNode? SubjectRef(object? subject) => subject switch
    {
        Structure s => Ref("structure", s.Id),
        Feature f => Ref("feature", Features.IndexOf(f)),
        StaffMember s => Ref("staff", s.Id),
        Guest g => Ref("guest", g.Id),
        Party p => Ref("party", p.Id),
        Review r => Ref("review", Reviews.All.IndexOf(r)),
        _ => null
    };

    static System.Text.Json.Nodes.JsonObject Ref(string type, int id) => new() { ["t"] = type, ["id"] = id };

    /// <summary>
    /// Throws SaveException when the map id matches no known map. A missing seed falls back to the
    /// map's own seed.
    /// </summary>
    internal static World LoadState(System.Text.Json.Nodes.JsonObject o)
    {
        var map = J.S(o, "map", null);
        var def = Maps.All.Find(m => m.Id == map)
            ?? throw new SaveException(Loc.F("This save is for a map this version doesn't have ({0}).", map), null);
        int seed = J.I(o, "seed", def.Seed);
        float simTime = J.F(o, "simTime", 0f);
        // The third argument mixes seed and time. For example, seed 5 and simTime 100 give 5 *
        // 7919 + 1300 = 40895.
        var world = new World(def, seed, seed * 7919 + (int)(simTime * 13), fresh: false);
        world.Restore(o);
        return world;
    }

    void Restore(System.Text.Json.Nodes.JsonObject o)
    {
        SimTime = J.F(o, "simTime", 0f);
        // Day is kept at 1 or more, and the hour is clamped below 24.
        Clock.Day = Math.Max(1, J.I(o, "day", 1));
        Clock.Hour = Mathf.Clamp(J.F(o, "hour", 8f), 0f, 23.999f);
        Weather = J.E(o, "weather", Weather.Sunny);
        Temperature = J.F(o, "temperature", 22f);
        Wetness = J.F(o, "wetness", 0f);
        PowerCutUntil = J.F(o, "powerCutUntil", 0f);
        GoalsComplete = J.B(o, "goalsComplete", false);
        var t = J.O(o, "timers");
        _envTimer = J.F(t, "env", 0f);
        _noiseTimer = J.F(t, "noise", 0f);
        // Defaults to the restored clock hour, which is why the clock is read before the timers.
        _lastHour = J.I(t, "lastHour", (int)Clock.Hour);
        _pitchCounter = J.I(t, "pitchCounter", 0);
        _weatherHours = J.I(t, "weatherHours", 0);
        _trafficTimer = J.F(t, "traffic", 3f);
        // The ambient vehicle count is not saved, so it starts again at zero.
        _ambientCount = 0;

        var g = J.O(o, "grids");
        // Grid bytes are read into the existing arrays.
        J.Bytes(g, "surf", Surf); J.Bytes(g, "tree", Tree); J.Bytes(g, "litter", Litter);
        J.Bytes(g, "wear", Wear); J.Bytes(g, "parcel", Parcel);
        // fixed roads outside the car park are always road
        for (int i = 0; i < Surf.Length; i++)
            if (FixedRoad[i] && !IsCarPark(i)) Surf[i] = Surface.Road;

        // RestoreEconomy uses Clock.Day as the default day for today's ledger, so it must run
        // after the clock is set.
        RestoreEconomy(J.O(o, "eco"));
        RestoreResearch(J.O(o, "research"));
        RestoreStats(J.O(o, "stats"));
        foreach (var node in J.A(o, "reviews")) Reviews.Add(LoadReview(node));

        // maxId collects the highest id over structures, staff, animals, parties, guests and
        // vehicles, and it is used to set _nextId.
        int maxId = 0;
        foreach (var node in J.A(o, "structures"))
        {
            var s = LoadStructure(node);
            if (s != null) maxId = Math.Max(maxId, s.Id);
        }
        SettleCarPark();
        // Uses the saved reception id, or else the first reception structure, or else throws. This
        // must come before the staff loop because staff default to Reception.Door.
        Reception = FindStructure(J.I(o, "reception", -1))
            ?? Structures.Find(s => s.Def.Kind == BuildKind.Reception)
            ?? throw new SaveException(Loc.T("The save has no reception in it."), null);

        var features = J.A(o, "features");
        // Matches features by index and stops at the shorter list, so extra entries on either side
        // are ignored.
        for (int i = 0; i < features.Count && i < Features.Count; i++)
        {
            var f = Features[i]; var n = features[i];
            f.Access = J.B(n, "access", false);
            f.VisitorsToday = J.I(n, "visitorsToday", 0);
            f.VisitorsTotal = J.I(n, "visitorsTotal", 0);
            f.UfoActive = J.B(n, "ufo", false);
            f.UfoTimer = J.F(n, "ufoTimer", 0f);
            f.GaryTimer = J.F(n, "garyTimer", 0f);
        }
        foreach (var node in J.A(o, "staff"))
        {
            // Staff with a role that does not parse are skipped.
            if (!J.TryE<StaffRole>(J.S(node, "role", null), out var role)) continue;
            var s = new StaffMember(this, J.I(node, "id", 0), role)
            {
                Name = Renamed.Fix(J.S(node, "name", Loc.T("Someone"))), Motto = J.S(node, "motto", ""), Costume = Renamed.Fix(J.S(node, "costume", null)),
                Wage = J.F(node, "wage", Wage(role)),
                JobsDone = J.I(node, "jobs", 0), Pos = J.V(node, "pos", Reception.Door),
                Yaw = J.F(node, "yaw", 0f), RaiseAskedLevel = J.I(node, "raiseAsked", 1),
                Refusals = J.I(node, "refusals", 0), MoraleLowUntil = J.F(node, "moraleLowUntil", 0f),
                PostId = J.I(node, "post", -1)
            };
            // Set after the initializer so the default can read Level from the member already
            // built.
            s.AnnouncedLevel = J.I(node, "announced", s.Level);
            Staff.Add(s); maxId = Math.Max(maxId, s.Id);
        }
        foreach (var node in J.A(o, "animals"))
        {
            // Animals with no saved position start at EntrancePoint, and a missing LeaveAt
            // defaults to the current time.
            var a = new Animal(this, J.I(node, "id", 0))
            {
                Name = J.S(node, "name", "Gerald"), Leaving = J.B(node, "leaving", false),
                LeaveAt = J.F(node, "leaveAt", SimTime),
                FlowersEaten = J.I(node, "flowers", 0), TentsHeadbutted = J.I(node, "tents", 0),
                Pos = J.V(node, "pos", EntrancePoint), Yaw = J.F(node, "yaw", 0f)
            };
            Animals.Add(a); maxId = Math.Max(maxId, a.Id);
        }
        foreach (var node in J.A(o, "parties"))
        {
            // A node that is not an object becomes null through the cast, and a null from
            // Party.Load is skipped.
            var p = Party.Load(this, node as System.Text.Json.Nodes.JsonObject);
            if (p == null) continue;
            Parties.Add(p);
            maxId = Math.Max(maxId, p.Id);
            // Members and any car or caravan are registered in the world's own lists alongside the
            // party.
            foreach (var m in p.Members) { Guests.Add(m); maxId = Math.Max(maxId, m.Id); }
            foreach (var v in new[] { p.Car, p.Caravan })
                if (v != null) { Vehicles.Add(v); maxId = Math.Max(maxId, v.Id); }
        }
        foreach (var node in J.A(o, "messages"))
            Messages.Add(new Message
            {
                Text = J.S(node, "text", ""), Kind = J.E(node, "kind", MsgKind.Info),
                Day = J.I(node, "day", 1), Hour = J.F(node, "hour", 0f),
                Focus = J.VOpt(node, "focus"), Subject = ResolveSubject(J.O(node, "subject"))
            });
        // Keeps the newest 300 messages by dropping from the front. With 350 messages, the first
        // 50 are removed.
        if (Messages.Count > 300) Messages.RemoveRange(0, Messages.Count - 300);

        // Pending arrival times that are not numbers fall back to the current time.
        foreach (var node in J.A(o, "pending")) _pending.Add(J.Num(node, SimTime));
        RestoreExtras(o);
        J.Dict(o, "turnAwayMsg", _turnAwayMsg);
        J.Dict(o, "eventLast", _eventLast);
        // Takes the larger of the saved counter and maxId + 1. A saved 40 with maxId 57 gives 58,
        // so new ids never collide.
        _nextId = Math.Max(J.I(o, "nextId", 1), maxId + 1);
        RecomputeStatic();
        UpdateNoise();
        // Iterates a copy so Parties may change while each party resumes.
        foreach (var p in Parties.ToArray()) p.ResumeAfterLoad();
        // saves from before milestones didn't have any; score them against the state they start from
        if (J.O(o, "milestones") == null) BankReachedMilestones();
        else J.Dict(o, "milestones", MilestonesEarned);
    }

    void RestoreEconomy(System.Text.Json.Nodes.JsonObject o)
    {
        // Today's ledger defaults to the current day and history entries default to day 0.
        DayLedger Ledger(System.Text.Json.Nodes.JsonNode n, int day)
        {
            var d = new DayLedger { Day = J.I(n, "day", day), Guests = J.I(n, "guests", 0), Rating = J.F(n, "rating", 3f) };
            J.Dict(n, "in", d.In); J.Dict(n, "out", d.Out);
            return d;
        }
        Eco.Money = J.F(o, "money", 0f); Eco.Loan = J.F(o, "loan", 0f);
        Eco.TotalIncome = J.F(o, "totalIn", 0f); Eco.TotalExpenses = J.F(o, "totalOut", 0f);
        J.Dict(o, "prices", Eco.Prices);
        Eco.Today = Ledger(J.O(o, "today"), Clock.Day);
        Eco.History.Clear();
        foreach (var n in J.A(o, "history")) Eco.History.Add(Ledger(n, 0));
        float dayMax = 0, profitMax = 0;
        // Best takings and best profit are rebuilt from history only when the save lacks them.
        // History of 120/80 and 200/190 gives dayMax 200 and profitMax 40.
        foreach (var d in Eco.History) { dayMax = MathF.Max(dayMax, d.Takings); profitMax = MathF.Max(profitMax, d.Takings - d.Expenses); }
        Eco.TotalTakings = J.F(o, "totalTakings", Eco.TotalIncome);
        Eco.BestDayTakings = J.F(o, "bestTakings", dayMax);
        Eco.BestDayProfit = J.F(o, "bestProfit", profitMax);
    }

    void RestoreResearch(System.Text.Json.Nodes.JsonObject o)
    {
        // Funding defaults to 2 and is clamped to a valid index into FundingPoints.
        Research.Funding = Math.Clamp(J.I(o, "funding", 2), 0, Research.FundingPoints.Length - 1);
        Research.Known.Clear();
        foreach (var n in J.A(o, "known")) if (J.TryE(J.Str(n), out ScienceId k)) Research.Known.Add(k);
        Research.Queue.Clear();
        // Known is filled first so the queue can drop duplicates and topics already researched.
        foreach (var n in J.A(o, "queue")) if (J.TryE(J.Str(n), out ScienceId k) && !Research.Known.Contains(k) && !Research.Queue.Contains(k)) Research.Queue.Add(k);
        Research.Progress = J.F(o, "progress", 0f);
        Research.PointsTotal = J.F(o, "points", 0f);
    }

    void RestoreStats(System.Text.Json.Nodes.JsonObject o)
    {
        Stats.TotalGuests = J.I(o, "totalGuests", 0); Stats.TotalParties = J.I(o, "totalParties", 0);
        Stats.PeakGuests = J.I(o, "peakGuests", 0);
        J.Dict(o, "turnedAway", Stats.TurnedAway); J.Dict(o, "complaints", Stats.Complaints); J.Dict(o, "praise", Stats.Praise);
        Stats.TurnedAwayToday = J.I(o, "turnedAwayToday", 0); Stats.ArrivalsToday = J.I(o, "arrivalsToday", 0);
        // without a stored welcomed count, estimate it from the parties that weren't turned away
        int turnedAway = 0; foreach (int n in Stats.TurnedAway.Values) turnedAway += n;
        // Subtracts all turned-away parties from the total. With 10 parties, 4 turned away and 30
        // guests, served is 6, and welcomed is 30 * 6 / 10 = 18 in integer division.
        int served = Math.Max(0, Stats.TotalParties - turnedAway);
        Stats.GuestsWelcomed = J.I(o, "guestsWelcomed", Stats.TotalParties > 0 ? Stats.TotalGuests * served / Stats.TotalParties : 0);
    }
}
