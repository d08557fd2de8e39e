/*
 * Runs each guest as a sequence of yielded Step values. Choose holds a noisy auction over needs,
 * clock, weather and traits, then wraps the winning plan so the guest's service and carried item
 * are cleared once it completes. Every plan is an iterator: it sets the guest's Activity text,
 * yields walks, acts and hides, and applies need changes, payments, thoughts and speech when it
 * resumes. Building services go through UseBuilding (queue, capacity, dirt, breakdown) and paid
 * counters through Counter. Points-based amenities, seats and rides reserve a UsePoint or Spot and
 * release it in finally blocks, so a plan dropped midway still frees it. Static counters such as
 * Tries, Fails, FailSamples and LeisureCalls accumulate across all guests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CampingManager.Core;
using CampingManager.Content;
using Godot;
using LeisureKind = CampingManager.Content.Leisure;

namespace CampingManager.Sim;

// How humans decide what to do and how they do it.
public static class GuestAI
{
    /// <summary>
    /// Tallies of Leisure picks: every call, picks that fall among the first nMain plans
    /// (features), and picks among the last two plans added.
    /// </summary>
    public static int LeisureCalls;
    public static int FeatureCalls;
    public static int ChillCalls;

    /// <summary>
    /// Ride bid tuning used by RideOptions: every ride score is multiplied by RidePull, untried
    /// kinds also by RideNovelty, then divided by 1 + distance / RideReach. An untried ride 200
    /// away scores base × 1.5 × 1.6 / 2 = 1.2 × base.
    /// </summary>
    private const float RidePull = 1.5f;
    private const float RideNovelty = 1.6f;
    private const float RideReach = 200f;

    /// <summary>
    /// Breakdown posts pass a random BreakJokes line through Loc.T; the other arrays feed speech
    /// bubbles at the bar, mini golf, tennis and chats, and the cycling activity text.
    /// </summary>
    private static readonly string[] BreakJokes = { "Something went 'clunk' and then 'gloop'.", "A guest reports 'a geyser of despair'.", "The hot water is now exclusively cold.", "Nobody admits to anything.", "It's making a noise like a sad whale.", "A pipe has achieved independence." };
    private static readonly string[] KaraokeLines = { "♪ OH TENT, MY TENT (you leak) ♪", "♪ Laaa la LAAAAA ♪", "♪ Baby, baby, tent pole ♪", "♪ My caravan, my heart ♪" };
    private static readonly string[] GolfLines = { "FORE! (sorry)", "That windmill is CHEATING.", "It was a practice swing!", "Hole in... nine." };
    private static readonly string[] TennisLines = { "OUT!", "That was IN!", "Hnnngh!", "Fifteen-love! ...I think?", "My elbow!" };
    private static readonly string[] DadJokes = { "I was going to camp here, but it was too in-tents.", "Why don't tents ever get lonely? They're always pitched together.", "I'm reading a book about anti-gravity. Can't put it down.", "Did you hear about the campsite? It was in-tents.", "What's a tent's favourite colour? Canvas." };
    private static readonly string[] CycleLines = { "Cycling the country lanes", "Pedalling to the village for cake", "Cycling up a hill, regretting it", "Free-wheeling downhill, screaming" };

    // Demand counters: how often each service was headed for, and how often the walk there failed (with a few samples of why).
    public static readonly Dictionary<Service, int> Tries = new();
    /// <summary>
    /// Fails is raised by NoteFail whenever a walk to a facility or use point comes back not Ok;
    /// FailSamples keeps at most 16 formatted descriptions of such failures.
    /// </summary>
    public static readonly Dictionary<Service, int> Fails = new();
    public static readonly List<string> FailSamples = new();

    /// <summary>
    /// A mutable flag handed to UseBuilding and Counter so the caller, after running the inner
    /// iterator, can tell whether the guest got through the queue and used the facility; an
    /// iterator can neither return a value nor take out parameters.
    /// </summary>
    private sealed class Served { public bool Ok; }

    // Every candidate bids a score plus a little noise; the highest bid wins.
    public static IEnumerable<Step> Choose(Guest g)
    {
        var r = g.W.Rng;
        float h = g.W.Clock.Hour;
        // Bedtime overrides every bid: while ShouldSleep holds, no auction runs.
        if (ShouldSleep(g, h)) return Wrap(g, Sleep(g));

        // best starts at MinValue, so the first Bid always wins; the unconditional pitch-fallback
        // Bid at the end means pick is set before it is invoked.
        float best = float.MinValue; Func<IEnumerable<Step>> pick = null;
        // Noise of 0 to 10 lets close scores swap order. Bladder 30 bids (50 − 30) × 4 + 30 = 110
        // plus noise, which beats a thirst-40 bid of (62 − 40) × 3 + 14 = 80 even at that bid's
        // best noise (90).
        void Bid(float score, Func<IEnumerable<Step>> f) { score += r.Range(0f, 10f); if (score > best) { best = score; pick = f; } }
        // Needs are read once; the bids below compare these snapshots, where a lower value brings
        // a bid.
        float bl = g.GetNeed(Need.Bladder), hu = g.GetNeed(Need.Hunger), th = g.GetNeed(Need.Thirst),
              hy = g.GetNeed(Need.Hygiene), en = g.GetNeed(Need.Energy), fu = g.GetNeed(Need.Fun), so = g.GetNeed(Need.Social);
        bool meal = h is (>= 7.5f and < 9.5f) or (>= 12f and < 14f) or (>= 18.5f and < 20.5f);   // gentle meal-timing nudge
        // Morning and evening wash windows add 20 to the shower bid.
        bool washTime = h is (>= 7f and < 10f) or (>= 19f and < 22f);

        // The bladder bid climbs 4 per point below 50: at bladder 10 it is 40 × 4 + 30 = 190.
        if (bl < 50) Bid((50 - bl) * 4 + 30, () => Toilet(g));
        // Meal windows raise the hunger threshold to 75 and the bonus to 30. Hunger 60 at 12:30
        // bids (70 − 60) × 3 + 30 = 60, while hunger 60 outside a meal window bids nothing.
        if (hu < 48 || (meal && hu < 75)) Bid((70 - hu) * 3 + (meal ? 30 : 10), () => Eat(g));
        // The bid starts below 52 but is scored against 62, so even the first thirst bid is 10 × 3
        // + 14 = 44.
        if (th < 52) Bid((62 - th) * 3 + 14, () => Drink(g));
        // Children and NoShowers believers shower only once hygiene falls below 22, everyone else
        // below 50. Hygiene 30 at 8:00 bids (60 − 30) × 1.6 + 20 = 68.
        if ((!g.Believes(BeliefFx.NoShowers) && !g.Child && hy < 50) || hy < 22) Bid((60 - hy) * 1.6f + (washTime ? 20 : 0), () => Shower(g));
        // Energy 10 bids (35 − 10) × 2.5 + 10 = 72.5 for a nap.
        if (en < 25) Bid((35 - en) * 2.5f + 10, () => Nap(g));

        var weather = g.W.Weather;
        // Rain or storm blocks ice cream and opens the poncho bid below.
        bool wetWeather = weather is Weather.Rain or Weather.Storm;
        // Sun means a heatwave, or clear skies with a temperature above 25.
        bool sun = weather == Weather.Heatwave || (weather == Weather.Sunny && g.W.Temperature > 25);
        // Children bid for ice cream in any dry weather, adults only in sun. A sunny child with
        // thirst 40 bids 24 + 16 + (80 − 40) × 0.25 = 50.
        if (!wetWeather && (sun || g.Child) && fu < 85 && g.W.Has(Service.IceCream))
            Bid((g.Child ? 24 : 10) + (sun ? 16 : 0) + (80 - th) * 0.25f, () => IceCream(g));

        // Coffee is for adults between 7:00 and 17:00 with energy under 70; before 10:30 the bonus
        // is 22, so energy 50 at 8:00 bids 20 × 1.2 + 22 = 46.
        if (!g.Child && en < 70 && h is >= 7f and < 17f && g.W.Has(Service.Coffee))
            Bid((70 - en) * 1.2f + (h < 10.5f ? 22 : 6), () => Coffee(g));
        // Sunburn over 0.35 bids for first aid; sunburn 0.5 bids 38 + 25 = 63.
        if (g.Sunburn > 0.35f && g.W.Has(Service.FirstAid)) Bid(38 + g.Sunburn * 50, () => FirstAid(g));

        // Adults without a poncho bid for clothes in wet weather, 25 more if they hate rain; the
        // null lets Clothes find the shop itself.
        if (!g.Child && !g.Poncho && wetWeather && g.W.Has(Service.Clothes))
            Bid(34 + (g.Believes(BeliefFx.HatesRain) ? 25 : 0), () => Clothes(g, null));
        else if (!g.Child && g.Hat != Hat.SunHat && sun)
        {
            // In sun only a heatwave or a sunburn-prone guest without a sun hat bids, at a flat
            // 20.
            if ((g.W.Weather == Weather.Heatwave || g.Has(Trait.SunburnProne)) && g.W.Has(Service.Clothes)) Bid(20, () => Clothes(g, null));
        }

        // Laundry needs a full day since arrival and an expired party LaundryUntil; Laundry then
        // pushes that cooldown 360 sim-time units ahead for the whole party.
        if (!g.Child && hy < 75 && g.Party.LaundryUntil < g.W.SimTime && g.W.Clock.Day - g.Party.ArrivalDay >= 1 && g.W.Has(Service.Laundry))
            Bid(26 + (75 - hy) * 0.8f, () => Laundry(g));

        // Leisure bids every time: fun 50 gives (90 − 50) × 0.95 + 14 = 52.
        Bid((90 - fu) * 0.95f + 14, () => Leisure(g));
        // Social 20 bids (60 − 20) × 0.9 = 36.
        if (so < 50) Bid((60 - so) * 0.9f, () => Socialize(g));
        Bid(12, () => Chill(g, r.Range(18, 40)));                          // the pitch fallback

        // pick is the winning closure; only now is its iterator created, so losing bids cost
        // nothing beyond their lambdas.
        return Wrap(g, pick());
    }

    private static IEnumerable<Step> Wrap(Guest g, IEnumerable<Step> inner)
    {
        // Inner steps pass through unchanged; with no finally here, the reset below runs only when
        // the inner plan finishes.
        foreach (var s in inner) yield return s;
        g.CurrentService = Service.None; g.Carry = Carry.None;
        // A short idle pause between plans.
        yield return Step.Act(g.W.Rng.Range(0.6f, 2.2f), Anim.Idle);   // 'what now?'
    }

    public static bool ShouldSleep(Guest g, float h)
    {
        // Hours before noon are shifted by 24 so a night across midnight becomes one range; wake
        // is always shifted. With bed 22 and wake 7: at 23:00 hh = 23 lies in [22, 31), so sleep;
        // at 3:00 hh = 27, so sleep; at 8:00 hh = 32, so awake.
        float hh = h < 12 ? h + 24 : h, bed = g.BedHour < 12 ? g.BedHour + 24 : g.BedHour, wake = g.WakeHour + 24;
        return hh >= bed && hh < wake;
    }

    /// <summary>
    /// Yaw of the flattened direction, ignoring height.
    /// </summary>
    private static float YawTo(Vector3 from, Vector3 to) => MathUtil.YawOf(MathUtil.Flat(to - from));
    /// <summary>
    /// Bladder under 22, or hunger or thirst under 20, counts as urgent; long activities poll this
    /// every tick to break off.
    /// </summary>
    private static bool Urgent(Guest g) => g.GetNeed(Need.Bladder) < 22 || g.GetNeed(Need.Hunger) < 20 || g.GetNeed(Need.Thirst) < 20;

    // ---------- facility selection ----------

    private static Structure Best(Guest g, Service svc, bool needOpen = true, float maxDist = 400f)
    {
        // Lowest score wins, so null comes back when no structure of that service passes every
        // filter.
        Structure best = null; float bestScore = float.MaxValue;
        foreach (var s in g.W.Structures)
        {
            if (s.Def.Service != svc || s.Removed) continue;
            if (needOpen && !s.IsUsable(g.W)) continue;   // broken facilities are no use to anyone
            float d = MathUtil.FlatDist(g.Pos, s.Door);
            // The distance cap prunes before the hours check; Drink passes 90 for vending
            // machines.
            if (d > maxDist) continue;
            // Opening hours are tested at an hour pushed forward in proportion to distance,
            // wrapped at 24: from 100 away the hour rises by 100 × 1.3 / 1.9 / 15 ≈ 4.56, so at
            // 14:00 the check is made for about 18:34.
            if (needOpen && !s.Def.IsOpen((g.W.Clock.Hour + d * 1.3f / 1.9f / Clock.SecondsPerHour) % 24)) continue;
            // Distance plus 14 per queued guest plus 1.5 per dirt point above the guest's
            // tolerance: 50 away, 2 queued, dirt 40 against tolerance 30 gives 50 + 28 + 15 = 93.
            float score = d + s.Queue.Count * 14 + MathF.Max(0, s.Dirt - g.DirtTol) * 1.5f;
            if (score < bestScore) { bestScore = score; best = s; }
        }
        return best;
    }

    private static Structure NearestWithPoints(Guest g, Service svc)
    {
        // Squared distances keep the same order without a square root; a structure with no free
        // use point is not returned.
        Structure best = null; float bestD = float.MaxValue;
        foreach (var s in g.W.Structures)
        {
            if (s.Def.Service != svc || s.Removed || !s.IsUsable(g.W) || s.FreePointCount() == 0) continue;
            float d = MathUtil.FlatDistSq(g.Pos, s.Center);
            if (d < bestD) { bestD = d; best = s; }
        }
        return best;
    }

    // Queue spot: a loose zig-zag line in front of the door.
    private static Vector3 QueueSlot(Structure s, int idx)
    {
        // Index 0 stands 0.9 in front of the door and each later guest 0.75 further out,
        // alternating 0.15 to either side: idx 0 at (0.9, −0.15), idx 1 at (1.65, +0.15) along
        // forward and right.
        var fwd = MathUtil.Fwd(s.Yaw); var right = MathUtil.Right(fwd);
        return s.Door + fwd * (0.9f + idx * 0.75f) + right * ((idx % 2) * 0.3f - 0.15f);
    }

    /// <summary>
    /// GetValueOrDefault lets a service's first try count from zero without seeding the dictionary.
    /// </summary>
    private static void NoteTry(Service s) => Tries[s] = Tries.GetValueOrDefault(s) + 1;

    private static void NoteFail(Service s, Guest g, Vector3 to)
    {
        Fails[s] = Fails.GetValueOrDefault(s) + 1;
        // Failures keep being counted past 16, but only the first 16 get a text sample.
        if (FailSamples.Count >= 16) return;
        var w = g.W;
        // CellAt may be negative off the map; the sample checks that before indexing Surf, Under
        // or Walkable.
        int from = w.CellAt(g.Pos), dest = w.CellAt(to);
        FailSamples.Add($"{s} from {g.Pos.X:0},{g.Pos.Z:0} (cell {from % w.W},{from / w.W} surf={(from >= 0 ? w.Surf[from] : Surface.None)} under={(from < 0 ? 0 : w.Under[from])} walk={from >= 0 && w.Paths.Walkable(from)}) to {to.X:0},{to.Z:0} (cell {dest % w.W},{dest / w.W} walk={dest >= 0 && w.Paths.Walkable(dest)}) day {w.Clock.Day} {w.Clock.Hour:0.0}h");
    }

    // Common pattern: walk in, queue, use, leave, score dirt + wear. Everything goes through here so maintenance has one hook.
    private static IEnumerable<Step> UseBuilding(Guest g, Structure s, float useTime, bool hidden, string verb, Served served = null, string doing = null)
    {
        // Rides keep their own durations; any other building's use time is scaled by
        // ServiceTimeMul.
        if (s.Def.Ride == null) useTime *= g.W.ServiceTimeMul;
        g.Activity = Loc.F("Walking to {0}", FacilityNames.Display(s.Name));
        // The try is counted before walking so Fails against Tries gives a failure rate per
        // service.
        NoteTry(s.Def.Service);
        var walk = Step.Walk(s.Door);
        yield return walk;
        // Ok is read after resuming from the walk step, so it reflects how that walk went.
        if (!walk.Ok) NoteFail(s.Def.Service, g, s.Door);

        // A facility removed during the walk ends the plan quietly; one that is no longer usable
        // gives a thought first.
        if (!walk.Ok || s.Removed) yield break;
        // Broken gives DoorStuck; any other unusable state gives DoorShut.
        if (!s.IsUsable(g.W)) { g.Think(s.Broken ? ThoughtKind.Broken : ThoughtKind.Closed, null, 150); yield break; }

        int cap = s.Def.Capacity;
        // The guest joins the line before the try, so the finally below pairs it with Remove even
        // if the plan is dropped mid-wait.
        s.Queue.Add(g);
        float waited = 0;
        try
        {
            while (true)
            {
                // Removal or breakdown while waiting ends the plan; the finally still takes the
                // guest out of the line.
                if (s.Removed || s.Broken) yield break;
                int idx = s.Queue.IndexOf(g);
                // Guests enter in line order only while capacity is free ahead of them: capacity 2
                // with 1 inside admits only index 0, and index 1 waits.
                if (s.Inside < cap && idx < cap - s.Inside) break;
                g.Activity = Loc.F("Queueing for {0} ({1} in line)", FacilityNames.Display(s.Name), idx + 1);
                // The slot index skips the places about to be taken, so the first guest who must
                // wait stands at slot 0.
                var spot = QueueSlot(s, Math.Max(0, idx - (cap - s.Inside)));
                // Walk to the slot if more than 0.4 away, else stand a second facing the door;
                // either way one unit is added to waited.
                if (MathUtil.FlatDist(g.Pos, spot) > 0.4f) yield return Step.Walk(spot);
                else yield return Step.Act(1f, Anim.Idle, YawTo(g.Pos, s.Door));
                waited += 1;
                // waited grows by 1 per loop, so the long-queue thought fires once, on the 36th
                // loop.
                if (waited > 35 && waited < 36.5f) g.Think(ThoughtKind.QueueLong, null, 150);
                // Giving up happens on loop 101 and leaves served unset, so callers charge
                // nothing.
                if (waited > 100) yield break;   // give up
            }
        }
        finally { s.Queue.Remove(g); }

        // Inside rises only after the guest leaves the line, and the finally lowers it even if use
        // is cut short.
        s.Inside++;
        try
        {
            // An explicit doing text wins (rides pass one); else a verb holding {0} is formatted
            // with the name, else the translated verb is followed by the name.
            g.Activity = doing ?? (verb.Contains("{0}") ? Loc.F(verb, FacilityNames.Display(s.Name)) : Loc.T(verb) + " " + FacilityNames.Display(s.Name));
            // Hidden use removes the guest from view for the whole use time.
            if (hidden) yield return Step.Hide(useTime);
            else
            {
                var fwd = MathUtil.Fwd(s.Yaw); var rt = MathUtil.Right(fwd);
                // Visible users stand just inside the door, 0.55 to one side or the other by the
                // parity of Inside, facing back inwards.
                var inner = s.Door + rt * ((s.Inside % 2) * 1.1f - 0.55f) + fwd * 0.2f;
                yield return Step.Walk(inner);
                yield return Step.Act(useTime, Anim.Idle, s.Yaw + MathF.PI);
            }
        }
        finally { s.Inside--; }

        // Reached only when use finished: counts, the served flag, dirt and the breakdown roll
        // come after the finally, so a dropped plan leaves none of them.
        s.UsesToday++; s.UsesTotal++;
        if (served != null) served.Ok = true;
        bool wet = s.Def.Service is Service.Toilet or Service.Shower;
        // Ravers ×1.6, children ×1.3, and toilets or showers × PlumbingDirtMul: DirtPerUse 2 for a
        // raver child at a toilet with multiplier 1 adds 2 × 1.6 × 1.3 = 4.16.
        float dirt = s.Def.DirtPerUse * (g.Tribe.Id == TribeId.Ravers ? 1.6f : 1) * (g.Child ? 1.3f : 1) * (wet ? g.W.PlumbingDirtMul : 1);
        // Dirt is capped at 100.
        s.Dirt = MathF.Min(100, s.Dirt + dirt);
        // Each completed use rolls once for a breakdown; plumbing scales the chance by
        // PlumbingBreakMul.
        if (g.W.Rng.Chance(s.Def.BreakChance * (wet ? g.W.PlumbingBreakMul : 1)))
        {
            s.Broken = true;
            s.BrokenSince = g.W.SimTime;
            // The post names the facility, adds a random translated joke and points at the
            // structure.
            g.W.Post(Loc.F("{0} has broken down. {1} Send a handyman!", FacilityNames.Display(s.Name), Loc.T(g.W.Rng.Pick(BreakJokes))), MsgKind.Bad, s.Center, s);
        }
    }

    // ---------- needs ----------

    public static IEnumerable<Step> Toilet(Guest g)
    {
        // Falls back to the bushes when no usable toilet is in reach or a cheapskate refuses the
        // flush fee.
        var loo = Best(g, Service.Toilet);
        if (loo == null || RefusesToPayToPee(g)) { foreach (var s in Bushes(g)) yield return s; yield break; }
        var served = new Served();
        // Toilet use is hidden, rolled at Range(5, 9), and reports through served whether the
        // guest got inside.
        foreach (var s in UseBuilding(g, loo, g.W.Rng.Range(5, 9), true, Loc.N("Using {0}"), served)) yield return s;
        if (g.Party == null) yield break;   // left for good during the wait
        if (!served.Ok || loo.Removed) yield break;
        // Pay-per-flush and luxury-roll effects apply only to guests who were served.
        ToiletRules(g, loo);
        g.SetNeed(Need.Bladder, 100);
        // Dirt above the guest's tolerance always gives a complaint; a very clean toilet (under
        // 12) gives praise a quarter of the time.
        if (loo.Dirt > g.DirtTol) g.Think(ThoughtKind.ToiletDirty, null, 150);
        else if (loo.Dirt < 12 && g.W.Rng.Chance(0.25f)) g.Think(ThoughtKind.ToiletClean, null, 600);
        // Guests under 60 thirst top up 30 thirst at the toilet tap.
        if (g.GetNeed(Need.Thirst) < 60) { g.AddNeed(Need.Thirst, 30); if (g.W.Rng.Chance(0.2f)) g.Think(ThoughtKind.TapWater, null, 900); }
    }

    /// <summary>
    /// Refusal needs the pay-per-flush policy, the Cheapskate trait and bladder above 8, then
    /// happens one time in four; guests at 8 or below pay.
    /// </summary>
    private static bool RefusesToPayToPee(Guest g)
    {
        if (!g.W.Enacted(PolicyId.PayPerFlush)) return false;
        return g.Has(Trait.Cheapskate) && g.GetNeed(Need.Bladder) > 8 && g.W.Rng.Chance(0.25f);
    }

    private static void ToiletRules(Guest g, Structure s)
    {
        var w = g.W;
        // The 0.5 fee is taken only if the wallet covers it; otherwise the guest goes free. The
        // fee goes into the party's spending, the economy and the toilet's revenue.
        if (w.Enacted(PolicyId.PayPerFlush) && g.Party.Wallet >= 0.5f)
        {
            g.Party.Wallet -= 0.5f;
            g.Party.Spent += 0.5f;
            w.Eco.Earn(0.5f, Loc.N("Pay-per-flush"));
            s.RevenueToday += 0.5f;
            s.RevenueTotal += 0.5f;
            if (w.Rng.Chance(g.Has(Trait.Cheapskate) ? 0.6f : 0.22f)) g.Think(ThoughtKind.PayFlush, null, 1200);
        }
        // The luxury roll is noticed only when the toilet is within the guest's dirt tolerance.
        if (w.Enacted(PolicyId.LuxuryLooRoll) && s.Dirt <= g.DirtTol && w.Rng.Chance(0.2f)) g.Think(ThoughtKind.LuxuryRoll, null, 1800);
    }

    private static IEnumerable<Step> Bushes(Guest g)
    {
        var w = g.W;
        // The thought comes before the search, so it is recorded even when the random fallback
        // spot is used.
        g.Think(ThoughtKind.NoToilet, null, 300);
        var target = FindBush(g);
        g.Activity = Loc.T("Looking for a discreet bush");
        yield return Step.Walk(target, null, 1.25f);
        g.Activity = Loc.T("Communing with nature (in the bushes)");
        // Six units crouched facing a random direction, after which bladder is reset to 100.
        yield return Step.Act(6f, Anim.Crouch, w.Rng.Range(0f, MathF.PI * 2));
        g.SetNeed(Need.Bladder, 100);
        g.Think(ThoughtKind.Bushes, null, 200);
    }

    private static Vector3 FindBush(Guest g)
    {
        var w = g.W;
        // Clamped so a guest slightly off the map still gets a start cell.
        int c0 = w.CellAtClamped(g.Pos);
        var (cx, cy) = w.XZ(c0);
        // Searches outward, radius 1 to 21 with ten random cells each, so at most 210 samples.
        for (int radius = 1; radius < 22; radius++)
        for (int tries = 0; tries < 10; tries++)
        {
            int x = cx + w.Rng.IntRange(-radius, radius), y = cy + w.Rng.IntRange(-radius, radius);
            if (!w.InBounds(x, y)) continue;
            int c = w.Idx(x, y);
            // A cell qualifies with a tree or a hedge, bush, shrub or flower bed on it; with no
            // structure the null-conditional fails the pattern and the cell is skipped.
            if (w.Tree[c] <= 0 && w.StructureAtCell(c)?.Def.Kind is not (BuildKind.Hedge or BuildKind.FlowerBed)) continue;
            // stand just beside it, on a walkable cell
            foreach (var (dx, dy) in new[] { (1, 0), (-1, 0), (0, 1), (0, -1) })
            {
                if (!w.InBounds(x + dx, y + dy)) continue;
                int near = w.Idx(x + dx, y + dy);
                // Returns a point 1.1 back from the walkable neighbour's centre towards the plant,
                // so the guest stands beside it.
                if (w.Paths.Walkable(near)) return w.CellCenter(near) - new Vector3(dx, 0, dy) * 1.1f;
            }
        }
        // No plant within 21 cells: a random point up to 8 away on each axis, not tested for
        // walkability.
        return g.Pos + new Vector3(w.Rng.Range(-8f, 8f), 0, w.Rng.Range(-8f, 8f));
    }

    public static IEnumerable<Step> Shower(Guest g)
    {
        var w = g.W;
        var sh = Best(g, Service.Shower);
        // Without a shower the toilet sink restores 30 hygiene instead of 100 and charges nothing.
        if (sh == null)
        {
            g.Think(ThoughtKind.NoShower, null, 400);
            // no showers: wash in the sink at the toilets, if there are any
            var loo = Best(g, Service.Toilet);
            if (loo != null)
            {
                var washed = new Served();
                foreach (var s in UseBuilding(g, loo, 6, true, Loc.N("Washing in the sink at {0}"), washed)) yield return s;
                if (washed.Ok) g.AddNeed(Need.Hygiene, 30);
            }
            else if (g.GetNeed(Need.Hygiene) < 20) g.Think(ThoughtKind.Smelly, null, 400);
            yield break;
        }
        float price;
        // The third argument is set when hygiene is below 20, the same pattern SnackBar uses with
        // hunger below 15.
        if (!g.PriceAcceptable(sh, out price, g.GetNeed(Need.Hygiene) < 20)) yield break;
        // The price is fixed before queueing and charged only after the shower.
        var served = new Served();
        foreach (var s in UseBuilding(g, sh, w.Rng.Range(9, 15), true, Loc.N("Showering at {0}"), served)) yield return s;
        if (!served.Ok || sh.Removed) yield break;   // demolished mid-shower — no takings
        g.Pay(sh, price, Loc.N("Showers"));
        g.SetNeed(Need.Hygiene, 100);
        // A shower soothes 0.05 of sunburn, not below zero.
        g.Sunburn = MathF.Max(0, g.Sunburn - 0.05f);
        if (sh.Dirt > g.DirtTol) g.Think(ThoughtKind.ShowerDirty, null, 150);
        else if (w.Rng.Chance(0.3f)) g.Think(ThoughtKind.ShowerGood, null, 600);
    }

    public static IEnumerable<Step> Eat(Guest g)
    {
        var w = g.W; var r = w.Rng;
        var food = Best(g, Service.Food);
        var shop = Best(g, Service.Groceries);
        // Every class below Loaded counts as cheap, as do cheapskates; a BigSpender below Loaded
        // is both cheap and flash.
        bool cheap = g.Has(Trait.Cheapskate) || g.Class < SocialClass.GolfClub;
        bool flash = g.Class >= SocialClass.GolfClub || g.Has(Trait.BigSpender);
        float h = w.Clock.Hour;
        // Bakery only before 11:30; restaurant only for adults at lunch (12:00–14:30) or dinner
        // (18:00–22:30).
        var bakery = h < 11.5f ? Best(g, Service.Bakery) : null;
        var dine = !g.Child && h is >= 12 and < 14.5f or >= 18 and < 22.5f ? Best(g, Service.Restaurant) : null;
        var van = BestKiosk(g, k => k.Meal);

        // Options are tried in a fixed order, each with its own chance, and the first taken ends
        // the method: bakery, restaurant, meal kiosk, own supplies, snack bar, groceries, crisps.
        if (bakery != null && r.Chance(cheap ? 0.35f : 0.7f)) { foreach (var x in Bakery(g, bakery)) yield return x; yield break; }
        // Flash guests take the restaurant 55% of the time, cheap ones 8%; a guest who is both
        // gets 55% because flash is tested first.
        if (dine != null && r.Chance(flash ? 0.55f : cheap ? 0.08f : 0.22f)) { foreach (var x in Bistro(g, dine)) yield return x; yield break; }
        // A meal kiosk is taken 80% of the time when there is no snack bar.
        if (van != null && r.Chance(food == null ? 0.8f : cheap ? 0.3f : 0.45f)) { foreach (var x in Kiosk(g, van)) yield return x; yield break; }
        // Own supplies are used when there is no snack bar, 70% of the time for cheap guests, or
        // on a 40% roll for anyone.
        if (g.Party.Meals > 0 && (food == null || (cheap && r.Chance(0.7f)) || r.Chance(0.4f))) { foreach (var x in CookAtHome(g)) yield return x; yield break; }
        if (food != null) { foreach (var x in SnackBar(g, food)) yield return x; yield break; }
        // Groceries here buy supplies and cook straight away.
        if (shop != null) { foreach (var x in Groceries(g, shop, true)) yield return x; yield break; }
        foreach (var x in Starve(g)) yield return x;
    }

    /// <summary>
    /// Last resort: five units of crisps for just 18 hunger.
    /// </summary>
    private static IEnumerable<Step> Starve(Guest g)
    {
        g.Think(ThoughtKind.NoFood, null, 300);
        g.Activity = Loc.T("Eating crisps from the bottom of the bag");
        yield return Step.Act(5f, Anim.Eat);
        g.AddNeed(Need.Hunger, 18);
    }

    private static IEnumerable<Step> SnackBar(Guest g, Structure s)
    {
        var w = g.W;
        float price;
        // A refused price sends guests with supplies home to cook; the rest go without this time.
        if (!g.PriceAcceptable(s, out price, g.GetNeed(Need.Hunger) < 15))
        {
            if (g.Party.Meals > 0) foreach (var x in CookAtHome(g)) yield return x;
            yield break;
        }
        // Four visible units at the counter; the food itself is eaten afterwards in EatSomewhere.
        var served = new Served();
        foreach (var x in UseBuilding(g, s, 4f, false, Loc.N("Ordering at {0}"), served)) yield return x;
        if (!served.Ok || s.Removed) yield break;   // the shop went while you waited for your chips
        g.Pay(s, price, Loc.N("Snack bar"));
        // Snack bar food restores 68 hunger × FoodMul and 15 thirst.
        g.AddNeed(Need.Hunger, 68 * w.FoodMul);
        g.AddNeed(Need.Thirst, 15);
        // Litter is remarked on when the snack bar is more than 15 dirt past the guest's
        // tolerance.
        if (s.Dirt > g.DirtTol + 15) g.Think(ThoughtKind.Litter, null, 150); else if (w.Rng.Chance(0.35f)) g.Think(ThoughtKind.SnackGood, null, 500);
        g.Carry = Carry.Food;
        foreach (var x in EatSomewhere(g)) yield return x;
    }

    private static IEnumerable<Step> EatSomewhere(Guest g)
    {
        var w = g.W;
        // Nearest seat or picnic table with a free point, within 40 of the guest.
        Structure seating = null; float bd = 40;
        foreach (var q in w.Structures) if ((q.Def.Service is Service.Seat or Service.Picnic) && q.FreePointCount() > 0) { float d = MathUtil.FlatDist(g.Pos, q.Center); if (d < bd) { bd = d; seating = q; } }
        var seat = seating?.FreePoint(w.Rng);
        if (seat != null)
        {
            // The seat is claimed before the walk so nobody else takes it; the finally frees it
            // however the plan ends.
            seat.Occupant = g;
            try
            {
                g.Activity = Loc.F("Eating at {0}", FacilityNames.Display(seating.Name));
                var walk = Step.Walk(seat.Pos);
                yield return walk;
                // The guest sits to eat only if the seat was reached.
                if (walk.Ok) yield return Step.Act(12f, Anim.Sit, seat.Yaw);
                if (w.Rng.Chance(0.25f)) g.Think(ThoughtKind.Picnic, null, 900);
            }
            finally { seat.Occupant = null; }
        }
        else
        {
            g.Activity = Loc.T("Eating while walking around");
            // With no seat the guest steps up to 4 in each axis, only onto a walkable cell, then
            // eats for 9 units.
            var walkpos = new Vector3(w.Rng.Range(-4f, 4f), 0, w.Rng.Range(-4f, 4f));
            int cell = w.CellAt(g.Pos + walkpos);
            if (cell >= 0 && w.Paths.Walkable(cell)) yield return Step.Walk(g.Pos + walkpos);
            yield return Step.Act(9f, Anim.Eat);
        }
        // Carry is cleared and a litter roll made after either branch.
        g.Carry = Carry.None;
        g.MaybeLitter();
    }

    // ---------- eating in ----------

    private static IEnumerable<Step> Groceries(Guest g, Structure s, bool thenCook)
    {
        float price;
        // A refused price ends the trip before queueing.
        if (!g.PriceAcceptable(s, out price)) yield break;
        var served = new Served();
        foreach (var x in UseBuilding(g, s, 6f, true, Loc.N("Shopping at {0}"), served)) yield return x;
        if (!served.Ok || s.Removed) yield break;   // nothing sold, nothing rung up
        g.Pay(s, price, Loc.N("Mini-market"));
        // One trip stocks two meals per member: a party of 4 gains 8 meals.
        g.Party.Meals += g.Party.Members.Count * 2;
        g.Carry = Carry.Bag;
        if (g.W.Rng.Chance(0.3f)) g.Think(ThoughtKind.Groceries, null, 900);
        // With thenCook the guest cooks straight away; otherwise the bag is walked home.
        if (thenCook) foreach (var x in CookAtHome(g)) yield return x;
        else { yield return Step.Walk(g.Party.Home); g.Carry = Carry.None; }
    }

    private static IEnumerable<Step> CookAtHome(Guest g)
    {
        var w = g.W; var p = g.Party;
        // Out of supplies: shop without cooking, then fall back to crisps if the shop was missing,
        // refused or left.
        if (p.Meals <= 0)
        {
            var shop = Best(g, Service.Groceries);
            if (shop != null) foreach (var x in Groceries(g, shop, false)) yield return x;
            if (p.Meals <= 0) { g.Think(ThoughtKind.OutOfSupplies, null, 400); foreach (var x in Starve(g)) yield return x; yield break; }
        }
        var h = w.Clock.Hour;
        // Adults may use a shared grill with a free point, but only one within 70 of the party's
        // home.
        var share = g.Child ? null : NearestWithPoints(g, Service.Grill);
        bool toShare = share != null && MathUtil.FlatDist(p.Home, share.Center) < 70;
        // a shared grill near the pitch tempts grill masters, evening cooks and those with only a kitchenette
        if (toShare)
            toShare = g.Has(Trait.GrillMaster) || (h >= 17f && w.Rng.Chance(0.55f)) ||
                (p.Acc is Accommodation.Bungalow && w.Rng.Chance(0.6f));
        // SharedGrill takes its own meal from the party supplies.
        if (toShare) { foreach (var x in SharedGrill(g, share)) yield return x; yield break; }
        g.Activity = Loc.T("Heading back to cook");
        yield return Step.Walk(ChairSpot(g));
        // Supplies are checked again after the walk because every member draws on the same Meals
        // count.
        if (p.Meals <= 0) yield break;
        p.Meals--;
        // A pitch barbecue needs an adult grill master, or any adult after 18:00 with a 35% roll,
        // and never happens at a hotel.
        bool bbq = !g.Child && (g.Has(Trait.GrillMaster) || (h >= 18f && w.Rng.Chance(0.35f))) && p.Acc != Accommodation.Hotel;
        if (bbq)
        {
            g.Activity = Loc.T("Barbecuing everything in sight");
            // BbqUntil marks the party as barbecuing for 30 sim-time units.
            p.BbqUntil = w.SimTime + 30;
            yield return Step.Act(22f, Anim.Grill, p.HomeYaw + MathF.PI);
            g.AddNeed(Need.Hunger, 78 * w.FoodMul); g.AddNeed(Need.Fun, 10); g.AddNeed(Need.Social, 8);
            if (w.Rng.Chance(0.5f)) g.Think(ThoughtKind.Bbq, null, 600);
            // Members chilling at the pitch get 40 hunger each from the barbecue without using a
            // meal.
            foreach (var o in p.Members) if (o != g && o.Chilling) o.AddNeed(Need.Hunger, 40);
        }
        else
        {
            g.Activity = p.Acc is Accommodation.Bungalow ? Loc.T("Cooking in the kitchenette") : Loc.T("Cooking on a wobbly camping stove");
            // indoors it's invisible; on the stove it's outside, back turned
            if (p.Acc is Accommodation.Hotel or Accommodation.Bungalow) { yield return Step.Walk(p.Home); yield return Step.Hide(14f); }
            else yield return Step.Act(14f, Anim.Eat, p.HomeYaw + MathF.PI);
            // Ordinary cooking gives 58 hunger × FoodMul and 20 thirst, against 78 hunger plus fun
            // and social for a barbecue.
            g.AddNeed(Need.Hunger, 58 * w.FoodMul); g.AddNeed(Need.Thirst, 20);
            if (w.Rng.Chance(0.3f)) g.Think(ThoughtKind.OwnFood, null, 600);
        }
        g.MaybeLitter();
    }

    // Drinking: the bar, a drinks kiosk, a vending machine or the snack bar; failing that a tap, the cool box, or going without.
    public static IEnumerable<Step> Drink(Guest g)
    {
        var w = g.W;
        // Children never get the bar; vending machines must be within 90 and drink kiosks within
        // 160.
        var bar = g.Child ? null : Best(g, Service.Bar);
        var snack = Best(g, Service.Food);
        var vend = Best(g, Service.Vending, maxDist: 90);
        var serving = BestKiosk(g, k => k.Drink, 160f);
        // The bar wins 55% of the time (80% in happy hour), and whenever social is below 50.
        if (bar != null && (w.Rng.Chance(w.HappyHourNow ? 0.8f : 0.55f) || g.GetNeed(Need.Social) < 50)) { foreach (var s in Bar(g, bar)) yield return s; yield break; }
        // A drink kiosk is taken 85% of the time when there is neither a snack bar nor a vending
        // machine, else 40%.
        if (serving != null && w.Rng.Chance(snack == null && vend == null ? 0.85f : 0.4f)) { foreach (var s in Kiosk(g, serving)) yield return s; yield break; }
        // Vending is certain without a snack bar, else 45%.
        if (vend != null && (snack == null || w.Rng.Chance(0.45f))) { foreach (var s in Vending(g, vend)) yield return s; yield break; }
        float price;
        if (snack != null && g.PriceAcceptable(snack, out price))
        {
            // A drink costs half the snack price rounded to the nearest 0.5: a price of 5 gives
            // 2.5, a price of 3.4 gives round(3.4) / 2 = 1.5.
            price = MathF.Round(price * 0.5f * 2) / 2;
            var served = new Served();
            foreach (var s in UseBuilding(g, snack, 3f, false, Loc.N("Buying a drink at {0}"), served)) yield return s;
            if (!served.Ok || snack.Removed) yield break;
            g.Pay(snack, price, Loc.N("Snack bar"));
            g.AddNeed(Need.Thirst, 60);
            g.Carry = Carry.Drink;
            if (w.Rng.Chance(0.3f)) g.Think(ThoughtKind.DrinkGood, null, 600);
            yield return Step.Act(5f, Anim.Drink);
            g.Carry = Carry.None;
            g.MaybeLitter();
        }
        else
        {
            // Free fallback: a tap beside a toilet or, failing that, a shower block, 1.4 to the
            // right of its door.
            var tap = Best(g, Service.Toilet) ?? Best(g, Service.Shower);
            if (tap != null)
            {
                g.Activity = Loc.F("Drinking from the tap at {0}", FacilityNames.Display(tap.Name));
                yield return Step.Walk(tap.Door + MathUtil.Right(MathUtil.Fwd(tap.Yaw)) * 1.4f);
                yield return Step.Act(4f, Anim.Drink, tap.Yaw + MathF.PI);
                g.AddNeed(Need.Thirst, 45);
                if (w.Rng.Chance(0.3f)) g.Think(ThoughtKind.TapWater, null, 600);
            }
            else if (g.Party.Meals > 0)
            {
                g.Activity = Loc.T("Drinking warm lemonade from the cool box");
                yield return Step.Walk(ChairSpot(g));
                yield return Step.Act(4f, Anim.Drink);
                g.AddNeed(Need.Thirst, 40);
            }
            else { g.Think(ThoughtKind.NoDrink, null, 300); g.AddNeed(Need.Thirst, 10); }
        }
    }

    public static IEnumerable<Step> Bar(Guest g, Structure s)
    {
        var w = g.W;
        float price;
        if (!g.PriceAcceptable(s, out price)) yield break;
        var served = new Served();
        foreach (var step in UseBuilding(g, s, 3f, false, Loc.N("Ordering at {0}"), served)) yield return step;
        if (!served.Ok || s.Removed) yield break;
        g.Pay(s, price, Loc.N("Bar"));
        // Once the drink is bought, a free bar spot is sought; without one the guest drinks
        // standing for 10 units for 45 thirst.
        var spot = s.FreePoint(w.Rng);
        if (spot == null) { g.Carry = Carry.Drink; yield return Step.Act(10, Anim.Drink); g.AddNeed(Need.Thirst, 45); g.Carry = Carry.None; yield break; }
        spot.Occupant = g;
        try
        {
            g.Carry = Carry.Drink;
            yield return Step.Walk(spot.Pos);
            g.CurrentService = Service.Bar;
            // IntRange(2, 4) rounds, ending early if the bar is removed or closes.
            int rounds = w.Rng.IntRange(2, 4);
            for (int i = 0; i < rounds && !s.Removed && s.Def.IsOpen(w.Clock.Hour); i++)
            {
                g.Activity = Loc.F("Having a drink at {0}", FacilityNames.Display(s.Name));
                // Karaoke fans sing on the second round only.
                bool karaoke = g.Has(Trait.KaraokeMenace) && i == 1;
                if (karaoke)
                {
                    g.Activity = Loc.F("Singing karaoke at {0}. Badly.", FacilityNames.Display(s.Name));
                    g.Say(w.Rng.Pick(KaraokeLines), 5f);
                }
                yield return Step.Act(9f, karaoke ? Anim.Cheer : spot.Anim, spot.Yaw);
                // Each round: 16 thirst, 12 social and 8 fun × BarFunMul.
                g.AddNeed(Need.Thirst, 16); g.AddNeed(Need.Fun, 8 * w.BarFunMul); g.AddNeed(Need.Social, 12);
                if (w.Rng.Chance(0.2f)) g.Say(w.Rng.Pick(ThoughtBank.ChatBubbles), 3f);
            }
            if (w.HappyHourNow && w.Rng.Chance(0.4f)) g.Think(ThoughtKind.HappyHour, null, 1500);
            else if (w.Rng.Chance(0.4f)) g.Think(ThoughtKind.Bar, null, 600);
        }
        finally { spot.Occupant = null; g.CurrentService = Service.None; g.Carry = Carry.None; }
        g.MaybeLitter();
    }

    // ---------- sleep ----------

    // Sleep lasts while it's bedtime and the party is still staying.
    public static IEnumerable<Step> Sleep(Guest g)
    {
        var w = g.W; var r = w.Rng;
        g.Activity = Loc.T("Heading to bed");
        // The guest walks home first; Asleep is set only once the walk has been yielded.
        yield return Step.Walk(g.Party.Home);
        g.Asleep = true; g.SleepDisturb = 0;
        bool walked = false;
        try
        {
            // Sleep runs in 4-unit hidden chunks until the window ends or the party stops staying,
            // so departure wakes the guest.
            while (ShouldSleep(g, w.Clock.Hour) && g.Party.State == PartyState.Staying)
            {
                g.Activity = g.Has(Trait.Snorer) ? Loc.T("Asleep (snoring like a chainsaw orchestra)") : Loc.T("Asleep");
                yield return Step.Hide(4);
                // noise at the pitch; snorers don't mind their own noise
                int cn = w.CellAt(g.Party.Home);
                // A chunk is disturbed when pitch noise exceeds 6 + 0.35 × NoiseTol, snorers
                // subtracting 12: noise 20 with tolerance 20 beats 13 and counts, while a snorer
                // hears 8 and sleeps on.
                if (cn >= 0 && w.NoiseMap[cn] - (g.Has(Trait.Snorer) ? 12 : 0) > 6 + g.NoiseTol * 0.35f) g.SleepDisturb++;
                if (g.Has(Trait.Snorer) && r.Chance(0.2f)) g.Say(r.Pick(ThoughtBank.SnoreBubbles), 2.5f);
                // the sleepwalker
                float sh = w.Clock.Hour;
                // At most one sleepwalk per night, between 1:30 and 4:00, at 6% per chunk.
                if (!walked && g.Has(Trait.Sleepwalker) && sh > 1.5f && sh < 4 && r.Chance(0.06f))
                {
                    walked = true;
                    g.Activity = Loc.T("Sleepwalking. Do not wake.");
                    var hut = g.Party.Home;
                    var trip = hut + new Vector3(r.Range(-25f, 25f), 0, r.Range(-25f, 25f));
                    int cell = w.CellAt(trip);
                    // The target must be a walkable cell up to 25 from home on each axis; if not,
                    // no walk happens, but walked is already set.
                    if (cell >= 0 && w.Paths.Walkable(cell))
                    {
                        var walk = Step.Walk(trip, null, 0.45f); walk.WalkAnim = Anim.Sleepwalk; yield return walk;
                        yield return Step.Act(5f, Anim.Sleepwalk);
                        var back = Step.Walk(hut, null, 0.45f); back.WalkAnim = Anim.Sleepwalk; yield return back;
                    }
                }
            }
        }
        finally { g.Asleep = false; }
        g.Activity = Loc.T("Waking up");
        // More than 8 disturbed chunks is a bad night; the second thought blames a snorer from
        // another party sleeping within 20 (squared distance under 400).
        if (g.SleepDisturb > 8) { g.SleptBadlyFlag = true; g.Think(ThoughtKind.SleptBadly, null, 150); bool snorer = w.Guests.Any(o => o != g && o.Has(Trait.Snorer) && o.Party != g.Party && MathUtil.FlatDistSq(o.Party.Home, g.Party.Home) < 400); g.Think(snorer ? ThoughtKind.Snoring : ThoughtKind.SleptBadly, null, 150); }
        else g.Think(ThoughtKind.Slept, null, 900);
        if (walked) g.Think(ThoughtKind.Sleepwalk, null, 150);
        yield return Step.Act(2.5f, Anim.Idle);
    }

    public static IEnumerable<Step> Nap(Guest g)
    {
        float h = g.W.Clock.Hour;
        // A hammock is an option only 9:00–19:00 in dry weather and is taken 65% of the time;
        // otherwise the nap is hidden at home.
        var hammock = h is >= 9f and < 19f && g.W.Weather is not (Weather.Rain or Weather.Storm) ? NearestWithPoints(g, Service.Hammock) : null;
        if (hammock != null && g.W.Rng.Chance(0.65f)) { foreach (var s in UsePoints(g, hammock, Service.Hammock, ThoughtKind.Hammock, 0.5f, 40, 70)) yield return s; yield break; }
        g.Activity = Loc.T("Going for a nap");
        yield return Step.Walk(g.Party.Home);
        g.Asleep = true;
        // Asleep is cleared in finally so a cut-short nap does not leave the flag set.
        try { g.Activity = Loc.T("Napping"); yield return Step.Hide(g.W.Rng.Range(14, 24)); }
        finally { g.Asleep = false; }
    }

    // ---------- leisure ----------

    public static IEnumerable<Step> Leisure(Guest g)
    {
        var w = g.W; var r = w.Rng;
        float h = w.Clock.Hour;
        // tf holds the tribe's fun weights indexed by LeisureKind.
        var tf = g.Tribe.Fun;

        var weights = new List<float>();
        var plans = new List<Func<IEnumerable<Step>>>();
        // Weights at or below 0.01 are dropped, keeping weights and plans the same length and
        // keeping near-zero options out of the draw.
        void Add(float wgt, Func<IEnumerable<Step>> f) { if (wgt <= 0.01f) return; weights.Add(wgt); plans.Add(f); }
        void AddPoints(Service svc, LeisureKind l, float mul, Func<Structure, IEnumerable<Step>> make)
        {
            var st = NearestWithPoints(g, svc);
            if (st == null) return;
            float dist = MathUtil.FlatDist(g.Pos, st.Center);
            // Equipment weight falls with distance as weight × mul / (1 + dist / 120), so it
            // halves at 120 away.
            Add(tf[(int)l] * mul / (1f + dist / 120f), () => make(st));
        }

        bool kids = false;
        // kids is true when any party member is a child, the guest included.
        foreach (var m in g.Party.Members) if (m.Child) kids = true;

        // attractions / features
        foreach (var f in w.Features)
        {
            // Features must be accessible and open now; distance is measured from the party's
            // home, not the guest.
            if (!f.Access || !f.IsOpen(h)) continue;
            float d = MathUtil.FlatDist(g.Party.Home, f.Entry);
            // Feature weight halves at 160 from home and gets ×1.6 for the guest's tribe: taste 2
            // at 160 with a tribe match gives 2 × 1.6 / 2 = 1.6, then ×1.4 when added.
            float s = tf[(int)f.Leisure] * (f.Tribe == g.Tribe.Id ? 1.6f : 1f) / (1f + d / 160f);
            if (g.Child && f.Kind is FeatureKind.Lake or FeatureKind.Racetrack or FeatureKind.Festival or FeatureKind.CropCircles) s *= 0.15f;
            if (g.Believes(BeliefFx.LovesLake) && f.Kind == FeatureKind.Lake) s *= 2.5f;
            if (g.Believes(BeliefFx.LovesAliens) && f.Kind == FeatureKind.CropCircles) s *= 2.5f;
            if (g.Believes(BeliefFx.DuckFear) && f.Kind == FeatureKind.Lake) s *= 0.4f;
            // Rain or storm cuts every feature except a festival to a quarter.
            if (w.Weather is Weather.Rain or Weather.Storm && f.Kind != FeatureKind.Festival) s *= 0.25f;
            if (w.Weather == Weather.Heatwave && f.Kind == FeatureKind.Beach) s *= 1.8f;
            var ff = f;
            // Forests are hiked; every other feature is a spot visit.
            Add(s * 1.4f, () => f.Kind == FeatureKind.Forest ? Hike(g, ff) : VisitFeature(g, ff));
        }

        // equipment (points-based facilities)
        int nMain = plans.Count;
        bool rain = w.Weather is Weather.Rain or Weather.Storm;
        // wet scales outdoor options to 0.3 in rain or storm.
        float wet = rain ? 0.3f : 1f;
        // Playgrounds weigh ×4 for children, ×0.8 for parents and 0.05 for other adults.
        AddPoints(Service.Play, LeisureKind.Playground, (g.Child ? 4f : kids ? 0.8f : 0.05f) * wet, s => Playground(g, s));
        AddPoints(Service.Pool, LeisureKind.Pool, (g.Child ? 2.5f : 1f) * wet * (w.Weather == Weather.Heatwave ? 2f : 1f), s => UsePoints(g, s, Service.Pool, ThoughtKind.Pool, 1.1f, 35, 70));
        if (!g.Child)
        {
            var bar = Best(g, Service.Bar);
            // Bar weight rises after 19:00 and in rain and doubles in happy hour.
            if (bar != null) Add(tf[(int)LeisureKind.Bar] * (h > 19 ? 1.6f : 0.8f) * (rain ? 1.8f : 1f) * (w.HappyHourNow ? 2f : 1f), () => Bar(g, bar));
            AddPoints(Service.Boules, LeisureKind.Boules, wet, s => UsePoints(g, s, Service.Boules, ThoughtKind.Boules, 0.9f, 30, 60));
        }
        AddPoints(Service.Campfire, LeisureKind.Campfire, wet * (h > 20 ? 1.8f : 1f), s => UsePoints(g, s, Service.Campfire, ThoughtKind.Campfire, 0.9f, 30, 70));
        AddPoints(Service.Seat, LeisureKind.Bench, wet * (g.Age > 60 ? 2f : 1f), s => UsePoints(g, s, Service.Seat, ThoughtKind.Bench, 0.45f, 18, 40));
        AddPoints(Service.Picnic, LeisureKind.Picnic, wet * 0.5f, s => UsePoints(g, s, Service.Picnic, ThoughtKind.Picnic, 0.4f, 15, 35));
        float sunny = w.Weather == Weather.Heatwave ? 2.5f : w.Weather == Weather.Sunny ? 1.3f : 1f;
        float sport = w.SportMul;
        var ice = rain ? null : Best(g, Service.IceCream);
        // Ice cream is only offered in dry weather.
        if (ice != null) Add(tf[(int)LeisureKind.Treats] * (g.Child ? 2f : 0.8f) * sunny * 0.7f, () => IceCream(g));
        // Guests already in a camp shirt skip the clothes shop; higher classes weigh it more (0.4
        // + 0.15 per class step).
        var clothes = g.Child || g.CampShirt ? null : Best(g, Service.Clothes);
        if (clothes != null) Add(tf[(int)LeisureKind.Shopping] * (0.4f + (int)g.Class * 0.15f), () => Clothes(g, clothes));
        // Paid activities go through PaidPoints, which prices before any point is reserved.
        AddPoints(Service.MiniGolf, LeisureKind.Sport, wet * (g.Child ? 1.4f : 1.1f), s => PaidPoints(g, s, Service.MiniGolf, ThoughtKind.MiniGolf, 1.2f * sport, 30, 50, Loc.N("Mini golf")));
        // Tennis is cut to 0.25 for over-65s and 0.15 for children under 9.
        AddPoints(Service.Tennis, LeisureKind.Sport, wet * (g.Age > 65 ? 0.25f : g.Child && g.Age < 9 ? 0.15f : 1), s => PaidPoints(g, s, Service.Tennis, ThoughtKind.Tennis, 1.3f * sport, 30, 45, Loc.N("Tennis")));
        var bikes = Best(g, Service.Bikes);
        // Bike weight drops for over-72s and children.
        if (bikes != null) Add(tf[(int)LeisureKind.Sport] * wet * (g.Age > 72 ? 0.3f : g.Child ? 0.5f : 1f), () => Cycling(g, bikes));
        if (g.Child)
        {
            AddPoints(Service.Bouncy, LeisureKind.Playground, 3.5f * wet, s => PaidPoints(g, s, Service.Bouncy, ThoughtKind.Bouncy, 1.6f, 25, 45, Loc.N("Bouncy castle")));
            // Children use the splash pad's Play points; adults with kids in the party get only
            // its Watch points below.
            AddPoints(Service.Splash, LeisureKind.Playground, 2.2f * wet * sunny, s => UsePoints(g, s, Service.Splash, ThoughtKind.Splash, 1.5f, 25, 50, p => p.Anim == Anim.Play));
        }
        else if (kids)
        {
            AddPoints(Service.Splash, LeisureKind.Playground, 0.4f * wet, s => UsePoints(g, s, Service.Splash, ThoughtKind.Splash, 0.5f, 20, 35, p => p.Anim == Anim.Watch));   // watching the kids get soaked
        }
        AddPoints(Service.Animals, LeisureKind.Animals, wet * (g.Child ? 3f : 0.8f), s => UsePoints(g, s, Service.Animals, ThoughtKind.PettingZoo, g.Child ? 1.4f : 0.9f, 25, 45));
        var arcade = Best(g, Service.Arcade);
        // The arcade weighs ×2.5 in wet weather and ×1.5 for children and under-25s.
        if (arcade != null) Add(tf[(int)LeisureKind.Arcade] * (rain ? 2.5f : 0.8f) * ((g.Child || g.Age < 25) ? 1.5f : 1), () => Arcade(g, arcade));
        AddPoints(Service.Cinema, LeisureKind.Cinema, wet * 2.2f, s => PaidPoints(g, s, Service.Cinema, ThoughtKind.Cinema, 1.1f, 40, 65, Loc.N("Cinema")));
        // wellness is for grown-ups
        if (!g.Child)
        {
            // spa lifts wellness weights by 1.6 when energy is below 50.
            var spa = g.GetNeed(Need.Energy) < 50 ? 1.6f : 1f;
            var massage = Best(g, Service.Massage);
            if (massage != null) Add(tf[(int)LeisureKind.Wellness] * (0.5f + (int)g.Class * 0.25f) * spa, () => Massage(g, massage));
            var sauna = Best(g, Service.Sauna);
            if (sauna != null) Add(tf[(int)LeisureKind.Wellness] * (rain ? 1.6f : 0.8f) * spa, () => Sauna(g, sauna));
            // Hot tubs ignore rain.
            AddPoints(Service.HotTub, LeisureKind.Wellness, h > 19 ? 1.8f : 0.9f, s => PaidPoints(g, s, Service.HotTub, ThoughtKind.HotTub, 1f, 30, 55, Loc.N("Hot tub")));
            AddPoints(Service.Yoga, LeisureKind.Wellness, wet * (h < 10 ? 1.8f : 1f) * spa, s => UsePoints(g, s, Service.Yoga, ThoughtKind.Yoga, 0.8f, 30, 50));
        }
        AddPoints(Service.Hammock, LeisureKind.Hammock, wet * (g.GetNeed(Need.Energy) < 60 ? 1.8f : 1), s => UsePoints(g, s, Service.Hammock, ThoughtKind.Hammock, 0.6f, 30, 60));
        AddPoints(Service.Scenery, LeisureKind.Bench, wet * (g.Age > 60 || g.Child ? 1.4f : 0.5f), s => UsePoints(g, s, Service.Scenery, ThoughtKind.DuckPond, 0.6f, 15, 35));
        // Rides and kiosks add through the same Add callback, so their weights compete directly
        // with everything above.
        RideOptions(g, kids, Add);
        KioskOptions(g, Add);
        foreach (var st in w.Structures)
        {
            // Only the first stage with a show on and a free point is added (the loop breaks), at
            // three times its taste.
            if (st.Def.Service == Service.Stage && st.ShowOn && st.FreePointCount() > 0)
            {
                Add(tf[(int)LeisureKind.Stage] * 3f, () => UsePoints(g, st, Service.Stage, ThoughtKind.Stage, 1.2f, 40, 70));
                break;
            }
        }
        // Stroll and chill are added last; their positions are what ChillCalls counts.
        Add(tf[(int)LeisureKind.Stroll] * wet, () => Stroll(g));
        Add(tf[(int)LeisureKind.Chill], () => Chill(g, r.Range(20, 45)));

        // With no option left, a 20-unit chill.
        if (weights.Count == 0) { foreach (var s in Chill(g, 20)) yield return s; yield break; }
        // Few options and no accessible feature can produce a boredom thought.
        if (weights.Count <= 3 && w.Features.TrueForAll(f => !f.Access) && w.Rng.Chance(0.25f)) g.Think(ThoughtKind.Bored, null, 500);

        int pick = r.Weighted(weights);
        // Below nMain is a feature, the last two entries are stroll and chill when both were
        // added, and the rest are equipment, shops, rides and kiosks.
        LeisureCalls++; if (pick < nMain) FeatureCalls++; else if (pick >= plans.Count - 2) ChillCalls++;   // feature | activity | chill
        foreach (var s in plans[pick]()) yield return s;
    }

    private static IEnumerable<Step> Playground(Guest g, Structure s)
    {
        // Children take Play points at fun rate 1.4; adults take the other points at 0.5.
        if (g.Child) return UsePoints(g, s, Service.Play, ThoughtKind.Playground, 1.4f, 30, 60, p => p.Anim == Anim.Play);
        return UsePoints(g, s, Service.Play, ThoughtKind.Playground, 0.5f, 25, 45, p => p.Anim != Anim.Play);
    }

    /// <summary>
    /// Status text while using a points facility; unlisted services fall back to "At {name}".
    /// </summary>
    private static string ActivityText(Service svc, Structure s, Guest g)
    {
        string name = FacilityNames.Display(s.Name);
        return svc switch
        {
            Service.Play => g.Child ? Loc.F("Running wild at {0}", name) : Loc.F("Supervising chaos at {0}", name),
            Service.Pool => Loc.F("Splashing about in {0}", name),
            Service.Campfire => Loc.F("Toasting marshmallows at {0}", name),
            Service.Boules => Loc.T("Playing boules with deadly seriousness"),
            Service.Seat => Loc.T("Sitting on a bench, watching the world go by"),
            Service.Picnic => Loc.F("Having a picnic at {0}", name),
            Service.Stage => Loc.F("Watching the show at {0}", name),
            Service.HotTub => Loc.F("Soaking in {0} with near-strangers", name),
            Service.Yoga => Loc.T("Doing yoga (mostly wobbling)"),
            Service.Hammock => Loc.F("Swinging gently at {0}", name),
            Service.MiniGolf => Loc.F("Losing to a windmill at {0}", name),
            Service.Tennis => Loc.T("Playing tennis and disputing every call"),
            Service.Bouncy => Loc.F("Bouncing like a maniac at {0}", name),
            Service.Splash => g.Child ? Loc.F("Getting soaked at {0}", name) : Loc.F("Watching the kids get soaked at {0}", name),
            Service.Animals => Loc.F("Petting the animals at {0}", name),
            Service.Cinema => Loc.F("Watching a film at {0}", name),
            Service.Scenery => Loc.F("Feeding the ducks at {0}", name),
            Service.Grill => Loc.F("Grilling sausages at {0}", name),
            Service.Restaurant => Loc.F("Dining at {0}", name),
            _ => Loc.F("At {0}", name),
        };
    }

    // Same as UsePoints, but the guest pays on arrival.
    private static IEnumerable<Step> PaidPoints(Guest g, Structure s, Service svc, ThoughtKind thought, float funRate, float minDur, float maxDur, string category, Func<UsePoint, bool> filter = null)
    {
        // A refused price returns an empty sequence before any point is reserved; payment is
        // deferred to onArrive, so a failed walk or removed facility charges nothing.
        float price;
        if (!g.PriceAcceptable(s, out price)) return Array.Empty<Step>();
        return UsePoints(g, s, svc, thought, funRate, minDur, maxDur, filter, () => g.Pay(s, price, category));
    }

    private static IEnumerable<Step> UsePoints(Guest g, Structure s, Service svc, ThoughtKind thought, float funRate, float minDur, float maxDur, Func<UsePoint, bool> filter = null, Action onArrive = null)
    {
        var w = g.W;
        // filter limits which points qualify, such as only Play or only Watch points; no free
        // match ends the plan.
        var p = s.FreePoint(w.Rng, filter);
        if (p == null) yield break;
        p.Occupant = g;
        try
        {
            g.Activity = Loc.F("Going to {0}", FacilityNames.Display(s.Name));
            // Tennis, mini golf and yoga hand out a racket, putter or towel; other services keep
            // whatever is carried.
            g.Carry = svc switch
            {
                Service.Tennis => Carry.Racket,
                Service.MiniGolf => Carry.Putter,
                Service.Yoga => Carry.Towel,
                _ => g.Carry,
            };
            NoteTry(svc);
            // In-water points also pass their own position to the walk; dry points pass null.
            var walk = Step.Walk(p.Approach, p.InWater ? p.Pos : (Vector3?)null);
            yield return walk;
            if (!walk.Ok) NoteFail(svc, g, p.Approach);
            if (!walk.Ok || s.Removed) yield break;
            // Paid use charges here, after a successful arrival.
            onArrive?.Invoke();
            if (svc == Service.Yoga) g.Carry = Carry.None;   // the towel becomes the mat
            g.CurrentService = svc;
            g.Activity = ActivityText(svc, s, g);
            float dur = w.Rng.Range(minDur, maxDur);
            float t = 0;
            // Use runs in 5-unit ticks until the rolled duration, removal, closing or an urgent
            // need, each tick adding 5 × funRate fun: a 50-unit pool session at 1.1 is 10 ticks
            // and 55 fun.
            while (t < dur && !s.Removed && s.Def.IsOpen(w.Clock.Hour) && !Urgent(g))
            {
                yield return Step.Act(5f, p.Anim, p.Yaw);
                t += 5;
                g.AddNeed(Need.Fun, 5 * funRate);
                // Per-tick side effects by service; negative values drain a need.
                switch (svc)
                {
                    case Service.Pool:
                        g.AddNeed(Need.Hygiene, 2);
                        break;
                    case Service.Campfire:
                    case Service.Boules:
                        g.AddNeed(Need.Social, 4);
                        break;
                    case Service.Seat:
                        g.AddNeed(Need.Energy, 2);
                        break;
                    case Service.Stage:
                        // A stage session ends as soon as the show stops.
                        if (!s.ShowOn) t = dur;
                        break;
                    case Service.HotTub:
                        g.AddNeed(Need.Social, 4); g.AddNeed(Need.Energy, 1.5f); g.AddNeed(Need.Hygiene, 0.5f);
                        break;
                    case Service.Yoga:
                        g.AddNeed(Need.Energy, 2.5f);
                        break;
                    case Service.Hammock:
                        g.AddNeed(Need.Energy, 4);
                        if (w.Rng.Chance(0.15f)) g.Say(w.Rng.Pick(ThoughtBank.SnoreBubbles), 2.5f);
                        break;
                    case Service.MiniGolf:
                    case Service.Cinema:
                    case Service.Animals:
                        g.AddNeed(Need.Social, 1.5f);
                        if (svc == Service.MiniGolf && w.Rng.Chance(0.06f)) g.Say(w.Rng.Pick(GolfLines), 3f);
                        break;
                    case Service.Tennis:
                        g.AddNeed(Need.Energy, -1.5f); g.AddNeed(Need.Hygiene, -1); g.AddNeed(Need.Social, 2);
                        if (w.Rng.Chance(0.06f)) g.Say(w.Rng.Pick(TennisLines), 2.5f);
                        break;
                    case Service.Bouncy:
                        g.AddNeed(Need.Energy, -1);
                        break;
                    case Service.Splash:
                        g.AddNeed(Need.Hygiene, 1.5f);
                        break;
                    case Service.Scenery:
                        g.AddNeed(Need.Energy, 1);
                        break;
                }
            }
            // Uses are counted even when the session was cut short by urgency or closing.
            s.UsesToday++; s.UsesTotal++;
            if (w.Rng.Chance(0.4f)) g.Think(thought, null, 500);
        }
        finally
        {
            p.Occupant = null;
            g.CurrentService = Service.None;
            // Only the kit handed out above is cleared, so other carried items are kept.
            if (g.Carry is Carry.Towel or Carry.Racket or Carry.Putter) g.Carry = Carry.None;
        }
    }

    private static (Spot spot, Anim anim) PickSpot(Guest g, Feature f)
    {
        var r = g.W.Rng;
        // Beach animation varies by tribe and age, a lake means fishing, a racetrack watching, a
        // festival dancing, anything else stargazing.
        Anim want = f.Kind switch
        {
            FeatureKind.Beach => g.Tribe.Id == TribeId.Surfers ? (r.Chance(0.8f) ? Anim.Surf : Anim.Swim)
                : g.Tribe.Id == TribeId.SunWorshippers ? (r.Chance(0.75f) ? Anim.Lie : Anim.Swim)
                : g.Child ? (r.Chance(0.5f) ? Anim.Play : Anim.Swim)
                : (r.Chance(0.55f) ? Anim.Lie : Anim.Swim),
            FeatureKind.Lake => Anim.Fish,
            FeatureKind.Racetrack => Anim.Watch,
            FeatureKind.Festival => Anim.Dance,
            _ => Anim.Stargaze,
        };
        var spotAnim = want == Anim.Play ? Anim.Lie : want;   // sandcastles go on the sunbathing spots
        int n = f.Spots.Count;
        if (n == 0) return (null, want);
        // The search starts at a random spot and wraps, spreading guests over spots instead of
        // filling the first.
        int start = r.Int(n);
        for (int i = 0; i < n; i++)
        {
            var sp = f.Spots[(start + i) % n];
            if (sp.Occupant == null && sp.Anim == spotAnim) return (sp, want);
        }
        // no matching spot: take any dry one and just watch the water
        for (int i = 0; i < n; i++)
        {
            var sp = f.Spots[(start + i) % n];
            // Second pass: any free dry spot, where a Surf or Swim spot becomes Watch and other
            // animations are kept.
            if (sp.Occupant == null && !sp.InWater) return (sp, sp.Anim is Anim.Surf or Anim.Swim ? Anim.Watch : sp.Anim);
        }
        // No free spot at all: VisitFeature ends at once.
        return (null, want);
    }

    public static IEnumerable<Step> VisitFeature(Guest g, Feature f)
    {
        var w = g.W; var r = w.Rng;
        var (sp, anim) = PickSpot(g, f);
        if (sp == null) yield break;
        // Non-anglers who don't love the lake watch instead of fishing 55% of the time.
        if (f.Kind == FeatureKind.Lake && anim == Anim.Fish && g.Tribe.Id != TribeId.Anglers && !g.Believes(BeliefFx.LovesLake) && r.Chance(0.55f)) anim = Anim.Watch;
        if (f.Kind == FeatureKind.CropCircles)
        {
            float hr = w.Clock.Hour;
            // Crop circles between 6:00 and 20:00 are only watched.
            if (hr > 6 && hr < 20) anim = Anim.Watch;
        }
        if (f.Kind == FeatureKind.Racetrack && r.Chance(0.3f)) anim = Anim.Cheer;
        sp.Occupant = g;
        try
        {
            g.Activity = Loc.F("Heading to {0}", Loc.T(f.Name));
            // Kit follows the animation: surfboard, towel, rod or binoculars.
            g.Carry = anim switch
            {
                Anim.Surf => Carry.Surfboard,
                Anim.Lie => Carry.Towel,
                Anim.Fish => Carry.Rod,
                Anim.Stargaze => Carry.Binoculars,
                _ => Carry.None,
            };
            var walk = Step.Walk(sp.Approach, sp.InWater ? sp.Pos : (Vector3?)null);
            yield return walk;
            if (!walk.Ok) yield break;
            // A walk over 210 brings the long-walk thought, but the visit still counts.
            if (walk.Walked > 210) g.Think(ThoughtKind.LongWalk, null, 900);
            f.VisitorsToday++; f.VisitorsTotal++;
            // After arriving, surfers, fishers, sunbathers and swimmers keep their kit, stargazers
            // keep binoculars, and everyone else empties their hands.
            if (anim != Anim.Surf && anim != Anim.Fish && anim != Anim.Lie && anim != Anim.Swim) g.Carry = anim == Anim.Stargaze ? Carry.Binoculars : Carry.None;
            bool fan = f.Tribe == g.Tribe.Id;
            // Tribe fans stay 1.6× longer and gain 1.5 per unit instead of 0.9: a fan's roll of 60
            // becomes 96, which is 20 ticks of 7.5 fun.
            float dur = r.Range(40f, 80f) * (fan ? 1.6f : 1f);
            float t = 0;
            float rate = fan ? 1.5f : 0.9f;
            g.Activity = anim switch
            {
                Anim.Lie => Loc.F("Sunbathing at {0}", Loc.T(f.Name)),
                Anim.Swim => Loc.F("Swimming at {0}", Loc.T(f.Name)),
                Anim.Surf => Loc.T("Surfing (mostly falling off)"),
                Anim.Play => Loc.T("Building a sandcastle of questionable stability"),
                Anim.Fish => Loc.F("Fishing at {0}", Loc.T(f.Name)),
                Anim.Dance => Loc.F("Dancing at {0}", Loc.T(f.Name)),
                Anim.Stargaze => Loc.T("Staring at the sky, waiting for aliens"),
                Anim.Cheer => Loc.T("Cheering at the races"),
                _ => Loc.F("Enjoying {0}", Loc.T(f.Name)),
            };
            bool thought = false;
            while (t < dur && f.IsOpen(w.Clock.Hour) && !Urgent(g))
            {
                yield return Step.Act(5f, anim, sp.Yaw);
                t += 5;
                g.AddNeed(Need.Fun, 5 * rate);
                float hr = w.Clock.Hour;
                switch (f.Kind)
                {
                    case FeatureKind.Beach:
                        if (anim is Anim.Swim or Anim.Surf) g.AddNeed(Need.Hygiene, 2);
                        if (anim == Anim.Lie) g.AddNeed(Need.Energy, 1.5f);
                        // Sun exposure counts in clear weather or a heatwave between 10:30 and
                        // 17:00 while lying, playing or surfing.
                        bool burning = w.Weather is Weather.Sunny or Weather.Heatwave && hr > 10.5f && hr < 17f && anim is Anim.Lie or Anim.Play or Anim.Surf;
                        // Sunburn-prone guests and sunscreen sceptics burn every exposed tick,
                        // others on 12% of them.
                        if (burning && (g.Has(Trait.SunburnProne) || g.Believes(BeliefFx.NoSunscreen) || r.Chance(0.12f)))
                        {
                            // Each burn adds 0.04 (0.08 if prone) × SunburnMul, halved by a sun
                            // hat and capped at 1: a prone guest with multiplier 1 and no hat
                            // passes 0.45 after 6 ticks.
                            float burn = (g.Has(Trait.SunburnProne) ? 0.08f : 0.04f) * w.SunburnMul * (g.Hat == Hat.SunHat ? 0.5f : 1f);
                            g.Sunburn = MathF.Min(1, g.Sunburn + burn);
                            if (g.Sunburn > 0.45f) g.Think(ThoughtKind.Sunburn, null, 900);
                        }
                        break;
                    case FeatureKind.Lake:
                        if (anim == Anim.Fish && r.Chance(0.035f)) { g.Think(ThoughtKind.CaughtFish, null, 150); g.Say("!!!", 2f); }
                        // While the feature's GaryTimer is positive, lake visitors get the Gary
                        // thought every tick.
                        if (f.GaryTimer > 0) g.Think(ThoughtKind.Gary, null, 2000);
                        if (g.Believes(BeliefFx.DuckFear) && r.Chance(0.1f)) g.Think(ThoughtKind.Ducks, null, 900);
                        break;
                    case FeatureKind.Festival:
                        g.AddNeed(Need.Energy, -1.2f); g.AddNeed(Need.Hygiene, -1.5f); g.AddNeed(Need.Social, 3);
                        break;
                    case FeatureKind.Racetrack:
                        g.AddNeed(Need.Social, 1);
                        break;
                    case FeatureKind.CropCircles:
                        if (f.UfoActive) g.Think(ThoughtKind.UfoSighting, null, 3000);
                        break;
                }
                // At most one feature thought per visit, from the third tick on, at 25% per tick.
                if (!thought && t > 10 && r.Chance(0.25f))
                {
                    thought = true;
                    g.Think(f.Kind switch
                    {
                        FeatureKind.Beach => anim == Anim.Swim ? ThoughtKind.Swim : anim == Anim.Surf ? ThoughtKind.Surf : ThoughtKind.Beach,
                        FeatureKind.Lake => ThoughtKind.Fishing,
                        FeatureKind.Racetrack => ThoughtKind.Racetrack,
                        FeatureKind.Festival => ThoughtKind.Festival,
                        _ => ThoughtKind.Ufo,
                    }, null, 600);
                }
            }
        }
        finally { sp.Occupant = null; g.Carry = Carry.None; }
    }

    public static IEnumerable<Step> Hike(Guest g, Feature f)
    {
        var w = g.W;
        // A loop needs at least three points to hike.
        if (f.Loop.Count < 3) yield break;
        g.Carry = Carry.Poles;
        g.Activity = Loc.F("Hiking the {0}", Loc.T(f.Name));
        int start = 0; float nearest = float.MaxValue;
        // The hike starts at the loop point nearest the guest.
        for (int i = 0; i < f.Loop.Count; i++)
        {
            float d = MathUtil.FlatDistSq(g.Pos, f.Loop[i]);
            if (d < nearest) { nearest = d; start = i; }
        }
        f.VisitorsToday++; f.VisitorsTotal++;
        // legs is IntRange(4, 8) capped at the loop length and the loop walks legs + 1 waypoints,
        // so a capped hike ends back at its start point.
        int legs = Math.Min(f.Loop.Count, w.Rng.IntRange(4, 8));
        for (int k = 0; k <= legs; k++)
        {
            var walk = Step.Walk(f.Loop[(start + k) % f.Loop.Count], null, 0.9f);
            yield return walk;
            if (!walk.Ok) break;
            // Each leg gives 7 fun and costs 3 energy.
            g.AddNeed(Need.Fun, 7); g.AddNeed(Need.Energy, -3);
            if (w.Rng.Chance(0.3f))
            {
                // Pauses on 30% of legs; bird watchers swap the poles for binoculars during the
                // pause.
                g.Carry = g.Has(Trait.BirdWatcher) ? Carry.Binoculars : Carry.Poles;
                yield return Step.Act(4f, Anim.Watch);
                g.Carry = Carry.Poles;
            }
            // An urgent need or the feature closing ends the hike after the current leg.
            if (Urgent(g) || !f.IsOpen(w.Clock.Hour)) break;
        }
        g.Carry = Carry.None;
        if (w.Rng.Chance(0.5f)) g.Think(ThoughtKind.Hike, null, 600);
    }

    public static IEnumerable<Step> Stroll(Guest g)
    {
        var w = g.W; var r = w.Rng;
        g.Activity = g.Has(Trait.NoSenseOfDirection) ? Loc.T("Going for a walk (destination: unknown)") : Loc.T("Strolling around the campsite");
        // Guests with no sense of direction walk 3 legs and end lost; others walk IntRange(1, 2)
        // legs.
        int legs = g.Has(Trait.NoSenseOfDirection) ? 3 : r.IntRange(1, 2);
        for (int k = 0; k < legs; k++)
        {
            // Each leg heads for a random owned, walkable, unbuilt spot within 14 cells,
            // preferring path surface.
            var walk = Step.Walk(RandomSpotNear(w, g.Pos, 14, true), null, 0.75f);
            yield return walk;
            if (!walk.Ok) yield break;
            yield return Step.Act(r.Range(2f, 5f), Anim.Watch, r.Range(0f, MathF.PI * 2));
        }
        if (g.Has(Trait.NoSenseOfDirection)) g.Think(ThoughtKind.Lost, null, 600);
        g.AddNeed(Need.Fun, 10);
    }

    public static Vector3 RandomSpotNear(World w, Vector3 around, int radiusCells, bool preferPath)
    {
        var (cx, cy) = w.XZ(w.CellAtClamped(around));
        var fallback = around;
        // Up to 30 random samples: with preferPath the first path cell wins, else the last
        // acceptable cell, else the starting position.
        for (int i = 0; i < 30; i++)
        {
            int x = cx + w.Rng.IntRange(-radiusCells, radiusCells), y = cy + w.Rng.IntRange(-radiusCells, radiusCells);
            // Cells must be in bounds, owned, walkable and free of structures (StructAt >= 0 means
            // built on).
            if (!w.InBounds(x, y) || !w.IsOwned(x, y)) continue;
            int c = w.Idx(x, y);
            if (!w.Paths.Walkable(c) || w.StructAt[c] >= 0) continue;
            // Up to 1 unit of jitter keeps guests from stacking on the cell centre.
            var pos = w.CellCenter(x, y) + new Vector3(w.Rng.Range(-1f, 1f), 0, w.Rng.Range(-1f, 1f));
            if (!preferPath || w.Surf[c] == Surface.Path) return pos;
            fallback = pos;
        }
        return fallback;
    }

    public static Vector3 ChairSpot(Guest g)
    {
        var p = g.Party;
        // Each member's angle comes from its index offset by party Id, at a radius cycling 0.5,
        // 0.85, 1.2: member 1 sits 0.85 from the chair at angle 1.3 + Id.
        int idx = p.Members.IndexOf(g);
        float ang = idx * 1.3f + p.Id;
        return p.Chair + new Vector3(MathF.Cos(ang), 0, MathF.Sin(ang)) * (0.5f + 0.35f * (idx % 3));
    }

    public static IEnumerable<Step> Chill(Guest g, float dur)
    {
        var w = g.W; var p = g.Party;
        // Hotel guests always chill indoors, bungalow guests 40% of the time; both hide at home
        // for a flat 8 energy and 6 fun.
        if (p.Acc == Accommodation.Hotel || (p.Acc == Accommodation.Bungalow && w.Rng.Chance(0.4f)))
        {
            g.Activity = p.Acc == Accommodation.Hotel ? Loc.T("Watching TV in the hotel room") : Loc.T("Relaxing indoors");
            yield return Step.Walk(p.Home);
            yield return Step.Hide(dur);
            g.AddNeed(Need.Energy, 8); g.AddNeed(Need.Fun, 6);
            yield break;
        }
        g.Activity = Loc.T("Walking back to the pitch");
        yield return Step.Walk(ChairSpot(g));
        // Chilling is visible to others: Socialize targets chillers, barbecues feed them, and
        // chilling members give each other social.
        g.Chilling = true;
        try
        {
            float t = 0;
            int cell = w.CellAt(p.Home);
            // Beauty at home adds 0.2 fun per point per tick; negative beauty adds nothing extra.
            float beauty = cell >= 0 ? w.BeautyAt(cell) : 0;
            // Faces from home toward the chair, turned by up to ±0.6 radians.
            float face = MathUtil.YawOf(MathUtil.Flat(p.Chair - p.Home)) + w.Rng.Range(-0.6f, 0.6f);
            while (t < dur && !Urgent(g))
            {
                var anim = g.Child ? Anim.Play : Anim.Sit;
                g.Activity = g.Child ? Loc.T("Playing around the pitch") : Loc.T("Chilling in a camping chair");
                if (g.Has(Trait.Influencer) && w.Rng.Chance(0.2f))
                {
                    anim = Anim.Selfie;
                    g.Activity = Loc.T("Taking selfie #347");
                    g.Carry = Carry.Phone;
                }
                else if (!g.Child && w.Rng.Chance(0.15f) && g.Tribe.Id == TribeId.Petrolheads) g.Activity = Loc.T("Admiring own car. Lovingly.");
                yield return Step.Act(5f, anim, face);
                g.Carry = Carry.None;
                t += 5;
                g.AddNeed(Need.Energy, 2);
                g.AddNeed(Need.Fun, 2.2f + MathF.Max(0, beauty) * 0.2f);
                // Social +2.5 per tick if at least one other party member is chilling; the break
                // stops it stacking per member.
                foreach (var o in p.Members) if (o != g && o.Chilling) { g.AddNeed(Need.Social, 2.5f); break; }
            }
        }
        finally { g.Chilling = false; g.Carry = Carry.None; }
    }

    public static IEnumerable<Step> Socialize(Guest g)
    {
        var w = g.W; var r = w.Rng;
        // 900 is a squared distance, so strangers must be within 30 and, after the ×2.5 below,
        // family within about 19.
        Guest target = null; float bestD = 900;
        foreach (var o in w.Guests)
        {
            // Only awake, visible, staying chillers of the same age group (both children or both
            // adults) are targets.
            if (o == g || !o.Chilling || o.Asleep || !o.Visible || o.Party.State != PartyState.Staying || o.Child != g.Child) continue;
            float d = MathUtil.FlatDistSq(o.Pos, g.Pos);
            if (o.Party == g.Party) d *= 2.5f;   // prefer strangers to your own family
            if (d < bestD) { bestD = d; target = o; }
        }
        if (target == null)
        {
            var bar = g.Child ? null : Best(g, Service.Bar);
            var fire = NearestWithPoints(g, Service.Campfire);
            // Nobody to talk to: adults go to the bar, else the nearest campfire, else a short
            // chill.
            var plan = bar != null ? Bar(g, bar) : fire != null ? UsePoints(g, fire, Service.Campfire, ThoughtKind.Campfire, 0.8f, 30, 50) : Chill(g, 20);
            foreach (var s in plan) yield return s;
            yield break;
        }
        // The target is handed a 16-unit ChatWith plan through Interrupt before this guest even
        // walks over.
        target.Interrupt(ChatWith(target, g, 16f));
        g.Activity = Loc.F("Going to chat with {0}", target.First);
        var away = MathUtil.Flat(g.Pos - target.Pos);
        // The guest approaches from its own side and stops 0.95 short; if both stand on one spot
        // the offset falls back to Vector3.Forward.
        away = away.LengthSquared() > 0.01f ? away.Normalized() : Vector3.Forward;
        var walk = Step.Walk(target.Pos + away * 0.95f);
        yield return walk;
        if (!walk.Ok) yield break;
        g.Activity = Loc.F("Chatting with {0}", target.Name);
        // Three 4.5-unit chat steps, 13.5 units in all, against the target's 16.
        for (int i = 0; i < 3; i++)
        {
            yield return Step.Act(4.5f, Anim.Chat, YawTo(g.Pos, target.Pos));
            if (r.Chance(0.4f)) g.Say(r.Pick(ThoughtBank.ChatBubbles), 3f);
        }
        g.AddNeed(Need.Social, 40); g.AddNeed(Need.Fun, 8);
        // Snobs mind targets more than one class below them; otherwise strangers may bring a
        // nice-neighbour thought.
        if (g.Has(Trait.Snob) && (int)target.Class < (int)g.Class - 1) g.Think(ThoughtKind.SnobNeighbour, null, 600);
        else if (target.Party != g.Party && r.Chance(0.3f)) g.Think(ThoughtKind.NiceNeighbour, null, 600);
        else if (r.Chance(0.35f)) g.Think(ThoughtKind.Chat, null, 400);
        if (g.Has(Trait.DadJoker) && r.Chance(0.5f)) g.Say(r.Pick(DadJokes), 4f);
    }

    /// <summary>
    /// Runs on the chat target, handed over by Socialize through Interrupt.
    /// </summary>
    private static IEnumerable<Step> ChatWith(Guest g, Guest other, float dur)
    {
        var r = g.W.Rng;
        g.Activity = Loc.F("Chatting with {0}", other.Name);
        // Steps of 3 units until dur: 16 gives six steps, the first two (t = 0 and 3) idle and the
        // rest chatting.
        for (float t = 0; t < dur; t += 3)
        {
            yield return Step.Act(3f, t < 4 ? Anim.Idle : Anim.Chat, YawTo(g.Pos, other.Pos));
            if (r.Chance(0.25f)) g.Say(r.Pick(ThoughtBank.ChatBubbles), 3f);
        }
        g.AddNeed(Need.Social, 35);
    }

    // ---------- arrival and departure ----------

    public static IEnumerable<Step> CheckIn(Guest g, Structure reception)
    {
        // Walks to the reception door, disappears inside briefly, then records the check-in
        // thought.
        g.Activity = Loc.F("Checking in at {0}", FacilityNames.Display(reception.Name));
        yield return Step.Walk(reception.Door);
        yield return Step.Hide(g.W.Rng.Range(2f, 3.5f));
        g.Think(ThoughtKind.CheckIn, null, 1);
    }

    public static IEnumerable<Step> BoardVehicle(Guest g, Vehicle v, int seat)
    {
        g.Activity = Loc.T("Getting into the car");
        yield return Step.Walk(v.DoorPoint(seat));
        yield return Step.Act(0.6f, Anim.Idle, v.Yaw);
        // After a short pause at the seat's door the guest is linked to the vehicle and hidden.
        g.InVehicle = v;
        g.Visible = false;
    }

    public static IEnumerable<Step> SetupCamp(Guest g)
    {
        var w = g.W; var p = g.Party; var r = w.Rng;
        g.Activity = p.Acc switch
        {
            Accommodation.Tent => g.Child ? Loc.T("'Helping' with the tent") : Loc.T("Wrestling with the tent"),
            Accommodation.Caravan => Loc.T("Winding down the caravan legs"),
            Accommodation.Motorhome => Loc.T("Levelling the motorhome"),
            _ => Loc.T("Unloading the luggage"),
        };
        // Hotels, bungalows and lodges: adults carry a bag in, hide for 3 units, then idle in
        // 1-unit steps while the party is still in Setup.
        if (p.Acc is Accommodation.Hotel or Accommodation.Bungalow)
        {
            g.Carry = g.Child ? Carry.None : Carry.Bag;
            yield return Step.Walk(p.Home);
            g.Carry = Carry.None;
            yield return Step.Hide(3f);
            while (p.State == PartyState.Setup) yield return Step.Act(1f, Anim.Idle);
            yield break;
        }
        // Campers gather within 1.8 of SetupSpot on each axis and hammer or wave toward it while
        // the party state stays Setup.
        var spot = p.SetupSpot + new Vector3(r.Range(-1.8f, 1.8f), 0, r.Range(-1.8f, 1.8f));
        yield return Step.Walk(spot);
        while (p.State == PartyState.Setup)
        {
            var anim = g.Child ? (r.Chance(0.5f) ? Anim.Play : Anim.Idle) : (r.Chance(0.7f) ? Anim.Hammer : Anim.Wave);
            yield return Step.Act(2.5f, anim, MathUtil.YawOf(MathUtil.Flat(p.SetupSpot - g.Pos)));
            if (!g.Child && r.Chance(0.08f)) g.Say(r.Pick(SetupLines), 3f);
        }
    }

    public static IEnumerable<Step> PackUp(Guest g)
    {
        var p = g.Party; var r = g.W.Rng;
        g.Activity = Loc.T("Packing up (it never fits back in the bag)");
        // Indoor guests pack at home, others near the setup spot; each then waits in 2-unit steps
        // while the state stays PackUp.
        yield return Step.Walk(p.Acc is Accommodation.Hotel or Accommodation.Bungalow
            ? p.Home
            : p.SetupSpot + new Vector3(r.Range(-1.5f, 1.5f), 0, r.Range(-1.5f, 1.5f)));
        while (p.State == PartyState.PackUp)
            yield return Step.Act(2f, g.Child ? Anim.Idle : Anim.Hammer, MathUtil.YawOf(MathUtil.Flat(p.SetupSpot - g.Pos)));
    }

    public static IEnumerable<Step> WalkTo(Guest g, Vector3 target, string activity, Carry carry = Carry.None)
    {
        g.Activity = Loc.T(activity);
        // Carry is set for the walk only and cleared on arrival.
        g.Carry = carry;
        yield return Step.Walk(target);
        g.Carry = Carry.None;
    }

    // ---------- rides ----------

    // nearest usable ride of each kind, scored by distance (plus queue for hidden rides)
    private static readonly Dictionary<BuildKind, (Structure s, float dist)> _nearRide = new();

    /// <summary>
    /// The static _nearRide map is cleared and refilled on every call, keeping one best ride per
    /// BuildKind.
    /// </summary>
    private static void RideOptions(Guest g, bool kids, Action<float, Func<IEnumerable<Step>>> add)
    {
        // No rides in the catalog means no ride options.
        if (BuildCatalog.Rides.Count == 0) return;
        var w = g.W;
        float h = w.Clock.Hour;
        _nearRide.Clear();
        foreach (var s in w.Structures)
        {
            var rd = s.Def.Ride;
            // Removed or unusable rides, and rides outside the guest's age group, are skipped.
            if (rd == null || s.Removed || !s.IsUsable(w)) continue;
            if (rd.AdultsOnly && g.Child) continue;
            if (rd.KidsOnly && !g.Child) continue;
            // Visible rides need a free point; hidden rides queue instead and add 10 per queued
            // guest to their score.
            if (!rd.Hidden && s.FreePointCount() == 0) continue;
            float d = MathUtil.FlatDist(g.Pos, s.Door);
            // The same distance-shifted opening check as Best.
            if (!s.Def.IsOpen((h + d * 1.3f / 1.9f / Clock.SecondsPerHour) % 24)) continue;
            float score = d + (rd.Hidden ? s.Queue.Count * 10 : 0);
            // Per kind only the lowest score stays: two rides of one kind at 40 and 60 yield one
            // bid, for the one at 40.
            if (!_nearRide.TryGetValue(s.Def.Kind, out var near) || score < near.dist) _nearRide[s.Def.Kind] = (s, score);
        }
        if (_nearRide.Count == 0) return;
        var tf = g.Tribe.Fun;
        bool rain = w.Weather is Weather.Rain or Weather.Storm;
        foreach (var pair in _nearRide)
        {
            var (ride, dist) = pair.Value;
            var rd = ride.Def.Ride;
            // Age picks the ride's multiplier: child, over-62 or adult.
            float ageMul = g.Child ? rd.KidMul : g.Age > 62 ? rd.OldMul : rd.AdultMul;
            if (!g.Child && kids && rd.KidMul > 1.5f) ageMul = MathF.Max(ageMul, 0.7f);   // parents tag along to kids' rides
            float score = tf[(int)rd.Taste] * rd.Mul * ageMul;
            if (rain) score *= rd.RainMul;
            if (w.Weather == Weather.Heatwave) score *= rd.HeatMul;
            if (rd.Fans == g.Tribe.Id) score *= 2.5f;
            if (ride.Def.Kind == BuildKind.UfoPad && g.Believes(BeliefFx.LovesAliens)) score *= 2.5f;
            // Ghost train, haunted maze and haunted outhouse weigh ×1.5 after 20:00 or before
            // 4:00.
            if (ride.Def.Kind is BuildKind.HauntedOuthouse && (h > 20 || h < 4)) score *= 1.5f;
            score *= RidePull * (g.RidesTried.Contains(ride.Def.Kind) ? 1f : RideNovelty);
            // Weight is divided by 1 + dist / RideReach, using the queue-inflated score for hidden
            // rides.
            add(score / (1f + dist / RideReach), () => Ride(g, ride));
        }
    }

    public static IEnumerable<Step> Ride(Guest g, Structure s)
    {
        var w = g.W;
        var rd = s.Def.Ride;
        float price = 0;
        // Rides priced at 0 skip the price check and payment.
        bool pays = s.Def.Price > 0;
        string doing = Loc.F(rd.Activity, FacilityNames.Display(s.Name));
        // Hidden rides work like buildings: queued, used out of view, and charged only if served
        // and still standing.
        if (rd.Hidden)
        {
            if (pays && !g.PriceAcceptable(s, out price)) yield break;
            float hiddenDur = w.Rng.Range(rd.MinDur, rd.MaxDur);
            var served = new Served();
            // The doing text takes over from the verb in UseBuilding.
            foreach (var x in UseBuilding(g, s, hiddenDur, true, "On", served, doing)) yield return x;
            if (!served.Ok || s.Removed) yield break;
            if (g.Party == null) yield break;
            if (pays) g.Pay(s, price, rd.Income);
            // Fun scales with the rolled duration: 30 units at FunRate 1 gives 30 fun; Extra adds
            // ExtraRate per 5 units.
            g.AddNeed(Need.Fun, hiddenDur * rd.FunRate);
            if (rd.Extra.HasValue) g.AddNeed(rd.Extra.Value, hiddenDur / 5f * rd.ExtraRate);
            RideAfter(g, s, rd);
            yield break;
        }

        bool riders = false, watchers = false;
        // A ride with both rider and Watch points lets some guests watch: everyone over 68, and
        // other adults 25% of the time.
        foreach (var pt in s.Points) if (pt.Anim == Anim.Watch) watchers = true; else riders = true;
        bool both = riders && watchers;
        bool watcher = both && (g.Age > 68 || (!g.Child && w.Rng.Chance(0.25f)));
        Func<UsePoint, bool> filter = both ? (watcher ? (UsePoint q) => q.Anim == Anim.Watch : (UsePoint q) => q.Anim != Anim.Watch) : null;
        var p = s.FreePoint(w.Rng, filter);
        // If no watch point is free, the would-be watcher rides instead.
        if (p == null && watcher)
        {
            watcher = false;
            p = s.FreePoint(w.Rng, q => q.Anim != Anim.Watch);
        }
        if (p == null) yield break;
        // Watchers pay nothing, so only riders face the price check.
        pays &= !watcher;   // watching is free
        if (pays && !g.PriceAcceptable(s, out price)) yield break;
        // The point is reserved before the walk and released in finally.
        p.Occupant = g;
        try
        {
            g.Activity = Loc.F("Going to {0}", FacilityNames.Display(s.Name));
            NoteTry(Service.Ride);
            var walk = Step.Walk(p.Approach, p.InWater ? p.Pos : (Vector3?)null);
            yield return walk;
            if (!walk.Ok) NoteFail(Service.Ride, g, p.Approach);
            if (!walk.Ok || s.Removed) yield break;
            // A ride that broke or closed during the walk charges nothing and gives a thought.
            if (!s.IsUsable(w)) { g.Think(s.Broken ? ThoughtKind.Broken : ThoughtKind.Closed, null, 150); yield break; }
            // Riders pay on arrival, before riding.
            if (pays) g.Pay(s, price, rd.Income);
            g.CurrentService = Service.Ride;
            g.Activity = watcher ? Loc.F("Watching the fun at {0}", FacilityNames.Display(s.Name)) : doing;
            // Watchers earn 45% of the fun rate and no Extra need.
            float rate = rd.FunRate * (watcher ? 0.45f : 1f);
            float dur = w.Rng.Range(rd.MinDur, rd.MaxDur);
            float t = 0;
            while (t < dur && !s.Removed && s.Def.IsOpen(w.Clock.Hour) && !Urgent(g))
            {
                yield return Step.Act(5f, p.Anim, p.Yaw);
                t += 5;
                g.AddNeed(Need.Fun, 5 * rate);
                if (rd.Extra.HasValue && !watcher) g.AddNeed(rd.Extra.Value, rd.ExtraRate);
                // Water points keep the guest cool until 30 sim-time units past now, renewed every
                // tick.
                if (p.InWater) g.CoolUntil = MathF.Max(g.CoolUntil, w.SimTime + 30);
                if (!watcher && rd.Shouts.Length != 0 && w.Rng.Chance(0.07f)) g.Say(w.Rng.Pick(rd.Shouts), 2.5f);
            }
            s.UsesToday++; s.UsesTotal++;
            // Only riders record the kind as tried and get ride thoughts.
            if (!watcher) RideAfter(g, s, rd);
        }
        finally { p.Occupant = null; g.CurrentService = Service.None; }
    }

    private static void RideAfter(Guest g, Structure s, RideDef rd)
    {
        var w = g.W;
        // Add's result gates the check, so the four-ride line fires when a newly added kind brings
        // the count to exactly 4.
        if (g.RidesTried.Add(s.Def.Kind) && g.RidesTried.Count == 4)
            g.ThinkLine(ThoughtKind.Ride, Loc.T("Four different rides in one holiday. I may never go home."), 10f, 99999f);
        // Hidden rides get their shout here, 35% of the time, instead of during the ride.
        if (rd.Shouts.Length != 0 && rd.Hidden && w.Rng.Chance(0.35f)) g.Say(w.Rng.Pick(rd.Shouts), 3f);
        if (w.Rng.Chance(0.4f))
        {
            // Ride-specific thoughts carry the ride's own mood; rides without any use the generic
            // ride thought.
            if (rd.Thoughts.Length != 0) g.ThinkLine(ThoughtKind.Ride, Loc.T(w.Rng.Pick(rd.Thoughts)), rd.Mood, 400f);
            else g.Think(ThoughtKind.Ride, null, 400);
        }
        if (s.Def.Kind == BuildKind.GoatTower && w.Rng.Chance(0.04f)) g.Say(Loc.T("It ate my hat!"), 3f);
    }

    // ---------- kiosks ----------

    private static Structure BestKiosk(Guest g, Func<KioskDef, bool> wants, float maxDist = 400f)
    {
        if (BuildCatalog.Kiosks.Count == 0) return null;
        var w = g.W;
        Structure best = null; float bestScore = float.MaxValue;
        foreach (var s in w.Structures)
        {
            var k = s.Def.Kiosk;
            if (k == null || s.Removed || !s.IsUsable(w)) continue;
            if (k.AdultsOnly && g.Child) continue;
            if (!wants(k)) continue;
            float d = MathUtil.FlatDist(g.Pos, s.Door);
            if (d > maxDist || !s.Def.IsOpen((w.Clock.Hour + d * 1.3f / 1.9f / Clock.SecondsPerHour) % 24)) continue;
            // Same distance-shifted hours check as Best but no dirt term: distance plus 14 per
            // queued guest.
            float score = d + s.Queue.Count * 14;
            if (score < bestScore) { bestScore = score; best = s; }
        }
        return best;
    }

    private static void KioskOptions(Guest g, Action<float, Func<IEnumerable<Step>>> add)
    {
        var w = g.W;
        // Family treats: treat kiosks not limited to adults.
        var treat = BestKiosk(g, k => k.Treat && !k.AdultsOnly);
        var tf = g.Tribe.Fun;
        if (treat != null)
        {
            float d = MathUtil.FlatDist(g.Pos, treat.Door);
            // Hunger or thirst below 70 lifts treat weight from 0.8 to 1.5: a child at 60 hunger,
            // taste 1, 120 away bids 1 × 1.8 × 1.5 × 0.6 / 2 = 0.81.
            float peckish = g.GetNeed(Need.Hunger) < 70 || g.GetNeed(Need.Thirst) < 70 ? 1.5f : 0.8f;
            add(tf[(int)LeisureKind.Treats] * (g.Child ? 1.8f : 0.7f) * peckish * 0.6f / (1f + d / 120f), () => Kiosk(g, treat));
        }
        // Adult treats are not offered to children.
        if (g.Child) return;
        var grown = BestKiosk(g, k => k.Treat && k.AdultsOnly);
        if (grown != null)
        {
            float d = MathUtil.FlatDist(g.Pos, grown.Door);
            float h = w.Clock.Hour;
            // Adult treats weigh more after 19:00 or before 4:00 and double in happy hour.
            add(tf[(int)LeisureKind.Bar] * (h > 19 || h < 4 ? 1.3f : 0.8f) * (w.HappyHourNow ? 2f : 1f) / (1f + d / 120f), () => Kiosk(g, grown));
        }
    }

    public static IEnumerable<Step> Kiosk(Guest g, Structure s)
    {
        var w = g.W;
        var k = s.Def.Kiosk;
        var served = new Served();
        // Counter prices, queues, uses and charges; everything after runs only for served guests.
        foreach (var step in Counter(g, s, s.Def.UseTime, k.Verb, k.Income, served)) yield return step;
        if (!served.Ok) yield break;
        if (g.Party == null) yield break;
        // Positive hunger is scaled by FoodMul; a negative value is applied as is.
        if (k.Hunger != 0) g.AddNeed(Need.Hunger, k.Hunger * (k.Hunger > 0 ? w.FoodMul : 1f));
        if (k.Thirst != 0) g.AddNeed(Need.Thirst, k.Thirst);
        if (k.Energy != 0) g.AddNeed(Need.Energy, k.Energy);
        if (k.Social != 0) g.AddNeed(Need.Social, k.Social);
        // Children add the kid bonus; adults-only kiosks scale fun by BarFunMul.
        float fun = (k.Fun + (g.Child ? k.KidFun : 0)) * (k.AdultsOnly ? w.BarFunMul : 1f);
        if (fun != 0) g.AddNeed(Need.Fun, fun);
        if (w.HappyHourNow && k.AdultsOnly && w.Rng.Chance(0.3f)) g.Think(ThoughtKind.HappyHour, null, 1500);
        else if (w.Rng.Chance(0.4f))
        {
            if (k.Thoughts.Length != 0) g.ThinkLine(ThoughtKind.Stall, Loc.T(w.Rng.Pick(k.Thoughts)), k.Mood, 400f);
            else g.Think(ThoughtKind.Stall, null, 400);
        }
        g.Carry = k.Carry;
        g.Activity = Loc.T(k.After);
        // Meal kiosks send the guest to eat seated; snacks and drinks are had nearby, within 3 on
        // each axis.
        if (k.Meal)
        {
            foreach (var step in EatSomewhere(g)) yield return step;
            g.Activity = Loc.T(k.After);
        }
        else
        {
            var walkpos = new Vector3(w.Rng.Range(-3f, 3f), 0, w.Rng.Range(-3f, 3f));
            int cell = w.CellAt(g.Pos + walkpos);
            if (cell >= 0 && w.Paths.Walkable(cell)) yield return Step.Walk(g.Pos + walkpos, null, 0.6f);
            yield return Step.Act(8f, k.Carry == Carry.Drink ? Anim.Drink : Anim.Eat);
            g.Carry = Carry.None;
            g.MaybeLitter();
        }
    }

    // ---------- paid counter services ----------

    private static readonly Color[] CampShirts = { new Color("#2e9e6a"), new Color("#e0533a"), new Color("#3a6fd8"), new Color("#f2b233") };

    /// <summary>The site's camp-shirt colour, keyed to the map seed so it stays the same all game.</summary>
    public static Color CampShirtColor(World w) => CampShirts[Math.Abs(w.Map.Seed) % CampShirts.Length];

    /// <summary>
    /// Speech lines picked at random in SetupCamp and Bistro.
    /// </summary>
    private static readonly string[] SetupLines = { "Where does pole C go?!", "It's upside down. IT'S UPSIDE DOWN.", "Hold this. No, THIS.", "Who packed the pegs?", "Left a bit... LEFT!", "The instructions are just a drawing of a sad man." };
    private static readonly string[] BistroLines = { "Is this a fish knife?", "Compliments to the chef!", "I'll have whatever smells the most French.", "Could I see the wine list? (points at the cheapest)", "This is the best chips I've ever had in a candlelit setting." };

    // The shared body of every pay-per-use counter service: walk, queue, use, then pay.
    // 'served' tells the caller whether this guest was actually served.
    private static IEnumerable<Step> Counter(Guest g, Structure s, float time, string verb, string category, Served served, bool hidden = false)
    {
        float price;
        // The price is fixed first; refusing it leaves served false.
        if (!g.PriceAcceptable(s, out price)) yield break;
        foreach (var step in UseBuilding(g, s, time, hidden, verb, served)) yield return step;
        if (!served.Ok) yield break;
        if (s.Removed) yield break;   // served, but the stall is gone — nothing charged
        g.Pay(s, price, category);
    }

    public static IEnumerable<Step> IceCream(Guest g)
    {
        var w = g.W;
        // Best runs again here, so the shop may differ from the one that made ice cream attractive
        // in the bid.
        var s = Best(g, Service.IceCream);
        if (s == null) yield break;
        var served = new Served();
        foreach (var step in Counter(g, s, 3f, Loc.N("Choosing a flavour at {0}"), Loc.N("Ice cream"), served)) yield return step;
        if (!served.Ok) yield break;
        bool sun = w.Weather == Weather.Heatwave;
        // Ice cream costs 6 thirst; a heatwave raises its fun by 30%.
        g.AddNeed(Need.Fun, (g.Child ? 24 : 14) * (sun ? 1.3f : 1)); g.AddNeed(Need.Hunger, 8 * w.FoodMul); g.AddNeed(Need.Thirst, -6);
        // CoolUntil only moves later, taking the larger of the two times.
        g.CoolUntil = MathF.Max(g.CoolUntil, w.SimTime + 45);
        if (w.Rng.Chance(0.5f)) g.Think(ThoughtKind.IceCream, null, 500);
        g.Carry = Carry.IceCream;
        g.Activity = Loc.T("Licking an ice cream before it melts");
        var walkpos = new Vector3(w.Rng.Range(-3f, 3f), 0, w.Rng.Range(-3f, 3f));
        int cell = w.CellAt(g.Pos + walkpos);
        if (cell >= 0 && w.Paths.Walkable(cell)) yield return Step.Walk(g.Pos + walkpos, null, 0.6f);
        yield return Step.Act(7f, Anim.Eat);
        g.Carry = Carry.None;
        g.MaybeLitter();
    }

    public static IEnumerable<Step> Coffee(Guest g)
    {
        var w = g.W;
        var s = Best(g, Service.Coffee);
        if (s == null) yield break;
        var served = new Served();
        foreach (var step in Counter(g, s, 3f, Loc.N("Ordering a flat white at {0}"), Loc.N("Coffee"), served)) yield return step;
        if (!served.Ok) yield break;
        // Coffee restores 24 energy and 28 thirst.
        g.AddNeed(Need.Energy, 24); g.AddNeed(Need.Thirst, 28); g.AddNeed(Need.Fun, 3);
        if (w.Rng.Chance(0.4f)) g.Think(ThoughtKind.Coffee, null, 700);
        g.Carry = Carry.Drink;
        g.Activity = Loc.T("Sipping coffee and slowly becoming a person");
        yield return Step.Act(6f, Anim.Drink);
        g.Carry = Carry.None;
        g.MaybeLitter();
    }

    private static IEnumerable<Step> Vending(Guest g, Structure s)
    {
        var w = g.W;
        var served = new Served();
        foreach (var step in Counter(g, s, 2f, Loc.N("Feeding coins into {0}"), Loc.N("Vending"), served)) yield return step;
        if (!served.Ok) yield break;
        // 6% of vending purchases jam: paid for, but no drink.
        if (w.Rng.Chance(0.06f))
        {
            g.Activity = Loc.T("Shaking the vending machine");
            yield return Step.Act(3f, Anim.Hammer, s.Yaw + MathF.PI);
            g.Think(ThoughtKind.VendingStuck, null, 600);
            yield break;
        }
        g.AddNeed(Need.Thirst, 40);
        if (w.Rng.Chance(0.25f)) g.Think(ThoughtKind.Vending, null, 900);

        g.Carry = Carry.Drink;
        yield return Step.Act(4f, Anim.Drink);
        g.Carry = Carry.None;
        g.MaybeLitter();
    }

    private static IEnumerable<Step> Bakery(Guest g, Structure s)
    {
        var w = g.W; var p = g.Party;
        var served = new Served();
        foreach (var step in Counter(g, s, 4f, Loc.N("Buying croissants at {0}"), Loc.N("Bakery"), served)) yield return step;
        // If the bakery visit fails, guests with supplies cook instead.
        if (!served.Ok) { if (p.Meals > 0) foreach (var x in CookAtHome(g)) yield return x; yield break; }
        g.AddNeed(Need.Hunger, 52 * w.FoodMul);
        g.Carry = Carry.Bag;
        g.Activity = Loc.T("Bringing warm croissants back to the pitch");
        yield return Step.Walk(ChairSpot(g));
        g.Carry = Carry.Food;
        // Croissants also feed members who are chilling, asleep or within 10 of home (squared
        // distance under 100), 45 hunger × FoodMul each.
        foreach (var o in p.Members) if (o != g && (o.Chilling || o.Asleep || MathUtil.FlatDistSq(o.Pos, p.Home) < 100))
        { o.AddNeed(Need.Hunger, 45 * w.FoodMul); if (w.Rng.Chance(0.4f)) o.Think(ThoughtKind.Croissant, null, 900, false); }
        if (w.Rng.Chance(0.5f)) g.Think(ThoughtKind.Croissant, null, 900);
        yield return Step.Act(8f, Anim.Eat, p.HomeYaw + MathF.PI);
        g.Carry = Carry.None;
        g.MaybeLitter();
    }

    private static IEnumerable<Step> Bistro(Guest g, Structure s)
    {
        var w = g.W; var p = g.Party;
        var seat = s.FreePoint(w.Rng);
        float price;
        // No free table or a refused price: snack bar, else cooking, else crisps.
        if (seat == null || !g.PriceAcceptable(s, out price)) { var snackBar = Best(g, Service.Food); foreach (var step in snackBar != null ? SnackBar(g, snackBar) : p.Meals > 0 ? CookAtHome(g) : Starve(g)) yield return step; yield break; }
        seat.Occupant = g;
        try
        {
            g.Activity = Loc.F("Heading to dinner at {0}", FacilityNames.Display(s.Name));
            var walk = Step.Walk(seat.Pos);
            yield return walk;
            // Payment comes only after reaching the table.
            if (!walk.Ok || s.Removed) yield break;
            g.Pay(s, price, Loc.N("Bistro"));
            g.CurrentService = Service.Restaurant;
            g.Activity = Loc.F("Dining at {0}. Pinky out.", FacilityNames.Display(s.Name));
            // Five 5-unit courses at 17 hunger × FoodMul each, 85 in all with multiplier 1, ending
            // early if the bistro is removed.
            for (int i = 0; i < 5 && !s.Removed; i++)
            {
                yield return Step.Act(5f, Anim.Sit, seat.Yaw);
                g.AddNeed(Need.Hunger, 17 * w.FoodMul); g.AddNeed(Need.Social, 4); g.AddNeed(Need.Fun, 2.5f); g.AddNeed(Need.Thirst, 5);
                if (w.Rng.Chance(0.12f)) g.Say(w.Rng.Pick(BistroLines), 3f);
            }
            s.UsesToday++; s.UsesTotal++;
            // Dirt is added directly without UseBuilding's multipliers, and there is no breakdown
            // roll.
            s.Dirt = MathF.Min(100, s.Dirt + s.Def.DirtPerUse);
            if (w.Rng.Chance(0.55f)) g.Think(ThoughtKind.Bistro, null, 900);
        }
        finally { seat.Occupant = null; g.CurrentService = Service.None; }
    }

    private static IEnumerable<Step> SharedGrill(Guest g, Structure s)
    {
        var w = g.W; var p = g.Party;
        // Cooking needs a Grill point; eating afterwards uses a Sit point on the same structure.
        var spot = s.FreePoint(w.Rng, pt => pt.Anim == Anim.Grill);
        if (spot == null) yield break;
        spot.Occupant = g;
        try
        {
            g.Activity = Loc.F("Carrying sausages to {0}", FacilityNames.Display(s.Name));
            g.Carry = Carry.Bag;
            var walk = Step.Walk(spot.Pos);
            yield return walk;
            g.Carry = Carry.None;
            if (!walk.Ok || s.Removed || p.Meals <= 0) yield break;   // the grill went while you walked
            // The meal is taken only after arriving, since the party's supplies may have run out
            // during the walk.
            p.Meals--;
            g.CurrentService = Service.Grill;
            g.Activity = Loc.F("Grilling sausages at {0} with total strangers", FacilityNames.Display(s.Name));
            for (int i = 0; i < 4 && !s.Removed; i++)
            {
                yield return Step.Act(5f, Anim.Grill, spot.Yaw);
                g.AddNeed(Need.Social, 5); g.AddNeed(Need.Fun, 3);
            }
            g.AddNeed(Need.Hunger, 80 * w.FoodMul); g.AddNeed(Need.Thirst, 10);
            s.UsesToday++; s.UsesTotal++;
            // Marks the party as barbecuing for 20 units although the grill is elsewhere.
            p.BbqUntil = w.SimTime + 20;
            if (w.Rng.Chance(0.55f)) g.Think(ThoughtKind.SharedGrill, null, 900);
        }
        finally { spot.Occupant = null; g.CurrentService = Service.None; }
        // ...then sit at a table to eat it
        var seat = s.FreePoint(w.Rng, pt => pt.Anim == Anim.Sit);
        // No free table ends the plan here, skipping the final litter roll.
        if (seat == null) yield break;
        seat.Occupant = g;
        try
        {
            g.Carry = Carry.Food;
            g.Activity = Loc.F("Eating a slightly burnt sausage at {0}", FacilityNames.Display(s.Name));
            yield return Step.Walk(seat.Pos);
            yield return Step.Act(8f, Anim.Sit, seat.Yaw);
            g.AddNeed(Need.Social, 6);
        }
        finally { seat.Occupant = null; g.Carry = Carry.None; }
        g.MaybeLitter();
    }

    public static IEnumerable<Step> Laundry(Guest g)
    {
        var w = g.W;
        var la = Best(g, Service.Laundry);
        if (la == null) yield break;
        // The bag is carried through the hidden counter use and cleared whether or not the guest
        // was served.
        g.Carry = Carry.Bag;
        var served = new Served();
        foreach (var s in Counter(g, la, w.Rng.Range(9, 13), Loc.N("Doing the washing at {0}"), Loc.N("Laundrette"), served, true)) yield return s;
        g.Carry = Carry.None;
        if (!served.Ok) yield break;
        g.AddNeed(Need.Hygiene, 25);   // freshens the kit rather than restoring it
        // LaundryUntil blocks laundry bids for the whole party for 360 sim-time units.
        g.Party.LaundryUntil = w.SimTime + 360;
        if (w.Rng.Chance(0.4f)) g.Think(ThoughtKind.Laundry, null, 900);
    }

    public static IEnumerable<Step> FirstAid(Guest g)
    {
        var w = g.W;
        var fa = Best(g, Service.FirstAid);
        if (fa == null) yield break;
        var served = new Served();
        foreach (var s in Counter(g, fa, w.Rng.Range(5, 8), Loc.N("Getting patched up at {0}"), Loc.N("First aid"), served, true)) yield return s;
        if (!served.Ok) yield break;
        // First aid clears sunburn completely; hypochondriacs also gain 15 fun.
        g.Sunburn = 0;
        if (g.Has(Trait.Hypochondriac)) g.AddNeed(Need.Fun, 15);
        g.Think(ThoughtKind.FirstAid, null, 600);
    }

    private static IEnumerable<Step> Arcade(Guest g, Structure s)
    {
        var w = g.W;
        var served = new Served();
        // Arcade sessions are hidden and last Range(20, 30).
        foreach (var x in Counter(g, s, w.Rng.Range(20, 30), Loc.N("Feeding coins into the machines at {0}"), Loc.N("Arcade"), served, true)) yield return x;
        if (!served.Ok) yield break;
        g.AddNeed(Need.Fun, g.Child ? 40 : 32); g.AddNeed(Need.Social, 5); g.AddNeed(Need.Energy, -3);
        if (w.Rng.Chance(0.45f)) g.Think(ThoughtKind.Arcade, null, 700);
    }

    private static IEnumerable<Step> Massage(Guest g, Structure s)
    {
        var w = g.W;
        var served = new Served();
        foreach (var x in Counter(g, s, w.Rng.Range(13, 16), Loc.N("Being kneaded like dough at {0}"), Loc.N("Massage"), served, true)) yield return x;
        if (!served.Ok) yield break;
        g.AddNeed(Need.Energy, 35); g.AddNeed(Need.Fun, 25);
        g.Think(ThoughtKind.Massage, null, 900);
    }

    private static IEnumerable<Step> Sauna(Guest g, Structure s)
    {
        var w = g.W;
        var served = new Served();
        foreach (var x in Counter(g, s, w.Rng.Range(16, 20), Loc.N("Sweating in silence at {0}"), Loc.N("Sauna"), served, true)) yield return x;
        if (!served.Ok) yield break;
        g.AddNeed(Need.Hygiene, 30); g.AddNeed(Need.Energy, 15); g.AddNeed(Need.Fun, 18); g.AddNeed(Need.Social, 10); g.AddNeed(Need.Thirst, -10);
        if (w.Rng.Chance(0.6f)) g.Think(ThoughtKind.Sauna, null, 900);
    }

    private static IEnumerable<Step> Cycling(Guest g, Structure s)
    {
        var w = g.W;
        var served = new Served();
        foreach (var x in Counter(g, s, 3f, Loc.N("Picking a bike at {0}"), Loc.N("Bike rental"), served)) yield return x;
        if (!served.Ok) yield break;
        g.Activity = Loc.T(w.Rng.Pick(CycleLines));
        yield return Step.Hide(w.Rng.Range(40, 55));            // away for the whole trip, like a hike
        // Fun is scaled by SportMul; the ride drains energy, hygiene and thirst.
        g.AddNeed(Need.Fun, 40 * w.SportMul); g.AddNeed(Need.Energy, -12); g.AddNeed(Need.Hygiene, -8); g.AddNeed(Need.Thirst, -10);
        if (w.Rng.Chance(0.6f)) g.Think(ThoughtKind.Cycling, null, 900);
    }

    // Rain buys a poncho, sun buys a hat, otherwise a camp shirt.
    public static IEnumerable<Step> Clothes(Guest g, Structure s)
    {
        var w = g.W;
        // Choose passes null here; Leisure passes the shop it already found.
        s ??= Best(g, Service.Clothes);
        if (s == null) yield break;
        var served = new Served();
        foreach (var x in Counter(g, s, 6f, Loc.N("Browsing the racks at {0}"), Loc.N("Clothing"), served)) yield return x;
        if (!served.Ok) yield break;
        bool rain = w.Weather is Weather.Rain or Weather.Storm;
        bool sun = w.Weather is Weather.Sunny or Weather.Heatwave;
        // The item is chosen after paying: rain without a poncho, then sun without a sun hat, else
        // a camp shirt, so a guest who already has a poncho in rain gets a shirt.
        if (rain && !g.Poncho)
        {
            g.Wear(null, null, true);
            g.Think(ThoughtKind.Poncho, null, 900);
        }
        else if (sun && g.Hat != Hat.SunHat)
        {
            g.Wear(null, Hat.SunHat, null);
            g.Think(ThoughtKind.SunHat, null, 900);
        }
        else
        {
            g.CampShirt = true;
            // Setting CampShirt stops Leisure offering the clothes shop to this guest.
            g.Wear(CampShirtColor(w), null, null);
            g.AddNeed(Need.Fun, 12);
            g.Think(ThoughtKind.NewShirt, null, 900);
        }
        g.Carry = Carry.Bag;
        yield return Step.Act(2f, Anim.Idle);
        g.Carry = Carry.None;
    }
}
