/*
 * Runs each map through a long automated soak and a short one at unpayable pitch prices, counting
 * problems and printing a report for each run. Run walks the maps. RunMap and RunRefusals each
 * build a fresh World with seed 1234 and an auto-built layout, then hand it to Soak. Soak ticks
 * the world, watches vehicles and parties for wedges, tallies how staying guests spend their time,
 * and prints end-of-run figures. GuestAI's static counters are shared by every world and are
 * cleared at the end of each Soak, so each report covers one run. StartDay must be set before Run
 * for RunMap to use it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CampingManager.Core;
using CampingManager.Content;
using Godot;

namespace CampingManager.Sim;

/// <summary>A headless longer run: does every guest finish cleanly over enough game-days,
/// does the site stay occupied, do the happiness tallies show up in departures?</summary>
public static class SimTest
{
    /// <summary>
    /// Returns the counted problems plus Agent.Errors, so a nonzero result means a wedge, an
    /// exception or a behaviour error. A null onlyMap runs every map; otherwise only the map whose
    /// Id matches runs.
    /// </summary>
    public static int Run(int days, int level, string onlyMap = null)
    {
        int problems = 0;
        // Every map, not just one: each is a different rhythm and a different tunnel layout.
        foreach (var map in Maps.All)
        {
            if (onlyMap != null && map.Id != onlyMap) continue;
            problems += RunMap(map, days, level);
            // The refusals run follows the main run for every map that passes the filter, and each
            // gets its own fresh World.
            problems += RunRefusals(map);
        }
        GD.Print($"SIMTEST DONE: {problems} problem(s), {Agent.Errors} behaviour exception(s)");
        return problems + Agent.Errors;
    }

    static int RunMap(MapDef map, int days, int level)
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        var w = new World(map, 1234);
        // StartDay values below 1 are clamped to 1. Only this run uses StartDay; RunRefusals keeps
        // whatever day World starts on.
        w.Clock.Day = Math.Max(1, StartDay);
        AutoBuilder.Build(w, level);
        w.AnswerOffers = true;
        GD.Print($"=== {map.CampName} ({w.SeasonName}, day {w.Clock.Day}): {w.W}x{w.H} cells, {w.Structures.Count} structures, {w.CountUnits(false)} units, money {MathUtil.Money(w.Eco.Money)}");
        // days is in game days, so 7 days becomes 168 hours, which Soak turns into 2520 ticked
        // seconds or 10080 ticks.
        int problems = Soak(w, days * 24f);
        GD.Print($"  ({sw.ElapsedMilliseconds} ms, {w.Paths.Searches} path searches)");
        return problems;
    }

    /// <summary>The faulty-prices case: nobody buys, for hours.</summary>
    static int RunRefusals(MapDef map)
    {
        var w = new World(map, 1234);
        // Builds at level 0, whatever level Run was given.
        AutoBuilder.Build(w, 0);
        // Only the two pitch kinds get the 9000 price; other kinds keep their prices.
        foreach (var k in new[] { BuildKind.TentPitch, BuildKind.TouringPitch })
            w.Eco.Prices[k] = 9000f;
        GD.Print($"=== {map.CampName}, at prices nobody will pay");
        int problems = Soak(w, 20f);
        // Counted after the 20-hour soak, before the bay check below.
        int taken = w.Bays.FindAll(b => !b.Free).Count;
        int refused = 0;
        foreach (int v in w.Stats.TurnedAway.Values) refused += v;
        GD.Print($"  refused: {refused}, bays taken at 04:00: {taken}");
        // A bay may only still be held by a party that is arriving, checking in or leaving.
        foreach (var b in w.Bays)
        {
            var to = b.Occupant;
            // A party that still holds a bay but is no longer in w.Parties also counts as a
            // problem, as does any state other than these three.
            bool fine = to == null || (w.Parties.Contains(to) &&
                (to.State == PartyState.Arriving || to.State == PartyState.CheckIn ||
                to.State == PartyState.Departing));
            if (fine) continue;
            problems++;
            GD.Print($"  BAY LEFT TAKEN by {to.Title}: {to.State} for {to.StateTime:0}s, in parties={w.Parties.Contains(to)}, car={to.Car?.State} at {to.Car?.Pos}");
        }
        return problems;
    }

    /// <summary>
    /// Read only by RunMap, so it has to be set before Run is called.
    /// </summary>
    public static int StartDay = 1;

    /// <summary>Ticks for a number of game hours at the quarter-second step the game uses,
    /// answering offers, and watching for anything that wedges: a guest stuck inside a tunnel,
    /// a car that stops and won't start, a party that stays in one state too long.</summary>
    public static int Soak(World w, float hours)
    {
        int problems = 0;
        // Seconds each vehicle has spent stopped while driving with no wait pending. An entry is
        // dropped as soon as the vehicle moves or waits, so only an unbroken stop counts.
        var stuckSince = new Dictionary<Vehicle, float>();
        // Shared by the barrier, vehicle and party checks. Any vehicle or party is reported once
        // per Soak, and a vehicle already reported under the barrier is never reported again as
        // stuck.
        var reported = new HashSet<object>();
        int day = w.Clock.Day;
        int peak = 0;
        int tunnelGuestSeconds = 0;
        int underCars = 0;
        var acts = new Dictionary<string, int>();
        var answered = new Dictionary<OfferKind, int>();
        float t = 0;
        // One game hour is 15 seconds of Tick time. hours = 20 gives total = 300, which takes 1200
        // ticks of 0.25.
        float total = hours * Clock.SecondsPerHour;
        try
        {
            while (t < total)
            {
                w.Tick(0.25f);
                t += 0.25f;
                if (w.AnswerOffers)
                    while (w.OpenOffers.Count > 0)
                    {
                        // Always takes choice 0. The loop ends only once OpenOffers is empty, so
                        // it depends on Resolve taking the offer out of the list.
                        var offer = w.OpenOffers[0];
                        answered[offer.Kind] = answered.GetValueOrDefault(offer.Kind) + 1;
                        w.Resolve(offer, 0, false);
                    }
                peak = Math.Max(peak, w.Guests.Count);
                // Sampled once every four ticks, not after every tick.
                if ((int)(t * 4) % 4 == 0)
                {
                    // Adds one per tunnel guest per sampled second, which is why the report calls
                    // this figure guest-seconds.
                    foreach (var g in w.Guests) if (g.InTunnel) tunnelGuestSeconds++;
                    foreach (var g in w.Guests)
                        if (g.Party.State == PartyState.Staying)
                        {
                            // Example: "Walking to the shower block" gives the key "Walking to",
                            // which is then widened to "Walking to the shower". "Eating" stays
                            // "Eating", and a null activity becomes the empty key. Asleep
                            // overrides any activity.
                            var act = g.Asleep ? "Asleep" : g.Activity ?? "";
                            var parts = act.Split(' ');
                            var key = parts.Length > 1 ? parts[0] + " " + parts[1] : parts[0];
                            if (key is "Walking to" or "Heading to" or "Heading back")
                                key = string.Join(" ", parts, 0, Math.Min(parts.Length, 4));
                            acts[key] = acts.GetValueOrDefault(key) + 1;
                        }
                    // Vehicles with Depth below -1 are counted as below the road, one per sampled
                    // second.
                    foreach (var v in w.Vehicles)
                        if (v.Depth < -1f) underCars++;
                }
                foreach (var v in w.Vehicles)
                {
                    // A vehicle beneath a closed barrier is a fault.
                    if (w.Barrier != null && w.Barrier.Open < 0.5f && w.Barrier.IsUnder(v)
                        && reported.Add(v))
                    {
                        problems++;
                        GD.Print($"  UNDER A CLOSED BARRIER: {v.Kind} {v.Plate} at {v.Pos} yaw={v.Yaw:0.00} owner={v.Owner?.Title ?? "ambient"} state={v.Owner?.State} man={v.Cur?.Maneuver}");
                    }
                    // Caravans skip only the stuck check. They are still checked against the
                    // barrier above.
                    if (v.Kind == VehicleKind.Caravan) continue;
                    if (v.State == VState.Driving && v.Speed < 0.05f && (v.Cur == null || v.Cur.Wait <= 0))
                    {
                        // A missing entry gives 0. Each qualifying tick adds 0.25, so a report
                        // needs 181 unbroken ticks, just over 45 seconds.
                        stuckSince.TryGetValue(v, out float since);
                        since += 0.25f;
                        stuckSince[v] = since;
                        if (since > 45f && reported.Add(v))
                        {
                            problems++;
                            GD.Print($"  STUCK VEHICLE {v.Kind} {v.Plate} at {v.Pos} owner={v.Owner?.Title ?? "ambient"} state={v.Owner?.State}");
                        }
                    }
                    else
                        stuckSince.Remove(v);
                }
                foreach (var party in w.Parties)
                {
                    // Seconds allowed in each state before the party counts as stuck. Staying and
                    // any other unlisted state have no limit.
                    float limit = party.State switch
                    {
                        PartyState.Arriving => 150f,
                        PartyState.CheckIn => 80f,
                        PartyState.ToPitch => 120f,
                        PartyState.Setup => 90f,
                        PartyState.PackUp => 80f,
                        PartyState.Boarding => 140f,
                        PartyState.Departing => 160f,
                        _ => float.MaxValue,
                    };
                    if (party.StateTime > limit && reported.Add(party))
                    {
                        problems++;
                        var who = new System.Text.StringBuilder();
                        foreach (var m in party.Members)
                            who.Append($" [{m.First}: {m.Activity} vis={m.Visible} car={m.InVehicle != null} idle={m.Idle} pos={m.Pos}]");
                        // Names whatever the party's car reports as blocking it. Any vehicle
                        // within 40 units is then listed too, with its own blocker.
                        var blocker = party.Car?.BlockedBy(w);
                        var blockInfo = blocker == null ? "none"
                            : $"{blocker.Kind} {blocker.Plate} state={blocker.State} owner={blocker.Owner?.Title ?? "ambient"}/{blocker.Owner?.State} pos={blocker.Pos} yaw={blocker.Yaw:0.00} cur={(blocker.Cur == null ? "null" : blocker.Cur.Total.ToString("0.0"))} plan={blocker.Plan.Count}";
                        GD.Print($"  STUCK PARTY {party.Title} in {party.State} for {party.StateTime:0}s acc={party.Acc} onFoot={party.OnFoot} car={party.Car?.State} carPos={party.Car?.Pos} yaw={party.Car?.Yaw:0.00} S={party.Car?.S:0.0}/{party.Car?.Cur?.Total:0.0} blocker: {blockInfo}{who}");
                        if (party.Car != null)
                            foreach (var o in w.Vehicles)
                                if (o != party.Car && MathUtil.FlatDist(o.Pos, party.Car.Pos) < 40f)
                                {
                                    var b2 = o.BlockedBy(w);
                                    GD.Print($"    near: {o.Kind} {o.Plate} {o.State} owner={o.Owner?.Title ?? "ambient"}/{o.Owner?.State} pos={o.Pos} yaw={o.Yaw:0.00} spd={o.Speed:0.0} S={o.S:0.0}/{o.Cur?.Total:0.0} wait={o.Cur?.Wait:0.0} man={o.Cur?.Maneuver} ghost={o.Ghosting} depth={o.Depth:0.00} plan={o.Plan.Count} -> {(b2 == null ? "free" : b2.Kind + " " + b2.Plate)}");
                                }
                    }
                }
                // Fires on the first tick of a new day and prints that day's figures from the
                // newest ledger entry.
                if (w.Clock.Day != day)
                {
                    day = w.Clock.Day;
                    var led = w.Eco.History[^1];
                    int gone = 0;
                    foreach (var kv in w.Stats.TurnedAway) gone += kv.Value;
                    GD.Print($"  day {led.Day}: guests on site {w.GuestsOnSite} (peak {peak}), parties {w.Parties.Count}, vehicles {w.Vehicles.Count}, " +
                        $"arrived total {w.Stats.TotalParties}, turned away total {gone}, reviews {w.Reviews.Count} rating {w.Reviews.Rating:0.00}, " +
                        $"happiness {w.AverageHappiness:0}, income {MathUtil.Money(led.Income)} profit {MathUtil.Money(led.Profit)} money {MathUtil.Money(w.Eco.Money)}");
                    // Averages the seven needs over guests whose party is Staying. The index is
                    // cast to Need for the label.
                    var needs = new float[7];
                    int gn = 0;
                    foreach (var gg in w.Guests)
                        if (gg.Party.State == PartyState.Staying)
                        {
                            for (int n = 0; n < 7; n++) needs[n] += gg.Needs[n];
                            gn++;
                        }
                    float eb = 0, vb = 0, nb2 = 0;
                    int pn = 0;
                    // Only evaluated, staying parties count toward the three stay-verdict
                    // averages.
                    foreach (var p in w.Parties)
                        if (p.Evaluated && p.State == PartyState.Staying) { eb += p.ExpectBias; vb += p.ValueBias; nb2 += p.NeighbourBias; pn++; }
                    if (pn > 0)
                        GD.Print($"    stay verdict ({pn} parties): expectations {eb / pn:+0.0;-0.0}, value {vb / pn:+0.0;-0.0}, neighbours {nb2 / pn:+0.0;-0.0}  ·  season {w.SeasonName} {w.SeasonDay}/7, demand x{w.SeasonDemand * w.BoostMul:0.00}");
                    if (gn > 0)
                    {
                        var sb = new System.Text.StringBuilder("    needs:");
                        for (int n = 0; n < 7; n++) sb.Append($" {(Need)n}={needs[n] / gn:0}");
                        GD.Print(sb.ToString());
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            // Any exception ends the whole tick loop and counts as a single problem. The report
            // below still prints, and the counters are still reset.
            problems++;
            GD.Print($"  EXCEPTION at t={t:0.0}: {ex}");
        }
        int farSideGuests = 0;
        // Counts the members of parties whose unit sits at or beyond SouthStart, printed later as
        // far-side guests.
        foreach (var p in w.Parties)
            if (p.Unit != null && p.Unit.Owner.Z >= w.SouthStart) farSideGuests += p.Members.Count;
        var byState = new Dictionary<PartyState, int>();
        foreach (var p in w.Parties) byState[p.State] = byState.GetValueOrDefault(p.State) + 1;
        var ss = new System.Text.StringBuilder();
        foreach (var kv in byState) ss.Append($"{kv.Key}={kv.Value} ");
        GD.Print($"  end: {ss}| complaints: {Top(w.Stats.Complaints)} | praise: {Top(w.Stats.Praise)}");
        // Shows the six most-missed things, highest count first.
        var missing = new List<KeyValuePair<string, int>>(w.Stats.Missing);
        missing.Sort((a, b) => b.Value.CompareTo(a.Value));
        var m2 = new System.Text.StringBuilder("  missed most:");
        for (int i = 0; i < Math.Min(6, missing.Count); i++) m2.Append($" {missing[i].Key}:{missing[i].Value}");
        GD.Print(m2.ToString());
        var ans2 = new System.Text.StringBuilder("  offers answered:");
        foreach (var kv in answered) ans2.Append($" {kv.Key}={kv.Value}");
        GD.Print(ans2.ToString());

        // Each booking shows checked-in plus turned-away parties out of the total, then its
        // outcome once settled, "arriving" once started, or "upcoming" otherwise.
        foreach (var bk in w.Bookings)
            GD.Print($"  booking {bk.Name}: day {bk.ArriveDay}, {bk.CheckedIn}+{bk.TurnedAway}/{bk.Parties} parties, needs met {bk.NeedsMet}, {(bk.Settled ? bk.Outcome : bk.Started ? "arriving" : "upcoming")}");
        foreach (var sr in w.SeasonReports)
            GD.Print($"  season report {sr.Season} y{sr.Year}: grade {sr.Grade} ({sr.Verdict}) guests {sr.Guests}, takings {MathUtil.Money(sr.Takings)}, costs {MathUtil.Money(sr.Costs)}, {sr.Rating:0.00}* happy {sr.Happiness:0}, missing {sr.TopMissing}");
        var stars = new int[6];
        // Indexed directly by Stars, so star values must lie in 0..5. Slot 0 is counted but never
        // printed.
        foreach (var rv in w.Reviews.All) stars[rv.Stars]++;
        GD.Print($"  stars: 1*={stars[1]} 2*={stars[2]} 3*={stars[3]} 4*={stars[4]} 5*={stars[5]}");
        foreach (var s in w.Staff) GD.Print($"  staff {s.Name}: {s.LevelName}, {s.JobsDone} jobs, wage {MathUtil.Money(s.Wage)}{(s.Sulking ? ", sulking" : "")}");
        // Prints up to the last three reviews, oldest of the three first.
        for (int i = Math.Max(0, w.Reviews.All.Count - 3); i < w.Reviews.All.Count; i++)
        {
            var rr = w.Reviews.All[i];
            GD.Print($"  review {rr.Stars}*: \"{rr.Title}\" {rr.Body} - {rr.Author}, {rr.AuthorLine}");
        }
        var byKind = new SortedDictionary<string, (int count, int uses, float rev)>();
        foreach (var s in w.Structures)
        {
            // Roads and scenery are skipped, except underpasses, which stay in the tally whatever
            // their category.
            if (s.Def.Category is "Roads" or "Scenery" && s.Def.Kind != BuildKind.Underpass) continue;
            string k = s.Def.Kind.ToString();
            byKind.TryGetValue(k, out var x);
            // A missing kind reads as a zero tuple, so the first structure of a kind starts at
            // count 1.
            byKind[k] = (x.count + 1, x.uses + s.UsesTotal, x.rev + s.RevenueTotal);
        }
        var bk2 = new System.Text.StringBuilder("  per kind (count/uses/revenue):");
        int bi = 0;
        // Entries come in name order from the SortedDictionary, with a new indented line every
        // four.
        foreach (var kv in byKind) bk2.Append($"{(bi++ % 4 == 0 ? "\n    " : "  ")}{kv.Key} {kv.Value.count}/{kv.Value.uses}/{MathUtil.Money(kv.Value.rev)}");
        GD.Print(bk2.ToString());
        var unused = new System.Text.StringBuilder();
        foreach (var kv in byKind)
        {
            // Parses the kind name back into the enum to look up its definition in the catalogue.
            var def = BuildCatalog.Get(System.Enum.Parse<BuildKind>(kv.Key));
            if (kv.Value.uses > 0) continue;
            if (def.Service is Service.Toilet or Service.Shower or Service.Reception) continue;
            // Kinds not listed here and never used are shown as never used.
            if (def.Category is "Pitches" or "Lodging" || def.Coverage > 0) continue;   // pitches serve by sitting
            unused.Append($"{kv.Key} ");
        }
        if (unused.Length > 0) GD.Print($"  NEVER USED: {unused}");
        var res = w.Research;
        // The current science and its progress appear only when Current holds a ScienceId.
        GD.Print($"  research: {res.Known.Count}/{Sciences.All.Count} known, {res.PointsTotal:0} points, queue {res.Queue.Count}" +
            $"{(res.Current is ScienceId cur ? $", on {Sciences.Get(cur).Name} {res.Fraction:P0}" : "")}");
        var ms = new System.Text.StringBuilder();
        float ms2 = 0;
        foreach (var kv in w.MilestonesEarned)
        {
            // Only milestones with a nonzero payout are named and summed. The reached count covers
            // every entry.
            if (kv.Value > 0) { ms.Append(kv.Key).Append(' '); ms2 += kv.Value; }
        }
        GD.Print($"  milestones: {w.MilestonesEarned.Count}/{Milestones.All.Count} reached, {MathUtil.Money(ms2)} paid for: {ms}");
        // Printed if anything was seen below the road or the layout has an underpass.
        if (tunnelGuestSeconds + underCars > 0 || w.Structures.Exists(s => s.Def.Kind == BuildKind.Underpass))
            GD.Print($"  underpass: {tunnelGuestSeconds} guest-seconds and {underCars} vehicle-seconds below the road, far-side guests {farSideGuests}");
        GD.Print($"  entrance: {w.Bays.Count} bays, {w.BayParkings} cars parked to check in, barrier lifted {w.Barrier?.Lifts ?? 0} times");
        // Per service, how many walks found no path out of how many were tried.
        var failS = new System.Text.StringBuilder();
        foreach (var kv in GuestAI.Fails) if (kv.Value > 0)
            failS.Append($"{kv.Key} {kv.Value}/{GuestAI.Tries.GetValueOrDefault(kv.Key)}  ");
        if (failS.Length > 0) GD.Print($"  walks that found no path (failed/tried): {failS}");
        foreach (var s in GuestAI.FailSamples) GD.Print("    fail: " + s);
        var tries = new List<KeyValuePair<Service, int>>(GuestAI.Tries);
        tries.Sort((a, b) => b.Value.CompareTo(a.Value));
        var visits = new System.Text.StringBuilder("  visits started:");
        foreach (var kv in tries) visits.Append($" {kv.Key}={kv.Value}");
        GD.Print(visits.ToString());
        GD.Print($"  leisure picks: {GuestAI.LeisureCalls}, of which features {GuestAI.FeatureCalls}, stroll/chill {GuestAI.ChillCalls}");
        var actsL = new List<KeyValuePair<string, int>>(acts);
        actsL.Sort((a, b) => b.Value.CompareTo(a.Value));
        int total2 = 0;
        foreach (var kv in actsL) total2 += kv.Value;
        var ta = new System.Text.StringBuilder("  time use:");
        // Shows at most 30 keys as percentages of all samples. Math.Max(1, …) keeps an empty tally
        // from dividing by zero.
        for (int i = 0; i < Math.Min(30, actsL.Count); i++)
            ta.Append($" [{actsL[i].Key}] {actsL[i].Value * 100f / Math.Max(1, total2):0.0}%");
        GD.Print(ta.ToString());
        // These GuestAI tallies are static, so they are cleared here; otherwise the next map's
        // report would include this run's counts.
        GuestAI.ChillCalls = GuestAI.FeatureCalls = GuestAI.LeisureCalls = 0;
        GuestAI.Tries.Clear(); GuestAI.Fails.Clear(); GuestAI.FailSamples.Clear();
        return problems;
    }

    /// <summary>
    /// Formats the six highest counts as "kind:count", highest first; the order among ties is not
    /// fixed.
    /// </summary>
    static string Top(Dictionary<ThoughtKind, int> d)
    {
        var l = new List<KeyValuePair<ThoughtKind, int>>(d);
        l.Sort((a, b) => b.Value.CompareTo(a.Value));
        var s = new System.Text.StringBuilder();
        for (int i = 0; i < Math.Min(6, l.Count); i++) s.Append($"{l[i].Key}:{l[i].Value} ");
        return s.ToString();
    }
}
