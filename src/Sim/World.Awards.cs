/*
 * Restores saved reviews and structures, turns saved references back into live objects, and parks
 * a party's vehicles on its unit. It writes and reads the extra save state: season counters and
 * reports, open offers, bookings, booked arrivals, boost, gig, counters, missing-feature tallies
 * and policies. It derives the season, season day and year from the clock day, with seven days per
 * season and four seasons per year. From the season it sets price tolerance, temperature,
 * research, upkeep, tribe appeal and weather. The running happiness sum and count fed by
 * SeasonHourly live in the _ss fields, which SaveExtras and RestoreExtras write and read under
 * matching keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using CampingManager.Content;
using CampingManager.Core;

namespace CampingManager.Sim;

public partial class World
{
    /// <summary>Deserialising a saved review. `o` is a JsonObject.</summary>
    private static Review LoadReview(JsonNode o) => new()
    {
        Author = J.S(o, "author", Loc.T("Anonymous")), AuthorLine = J.S(o, "line", ""),
        Stars = Math.Clamp(J.I(o, "stars", 3), 1, 5), Title = J.S(o, "title", ""), Body = J.S(o, "body", ""),
        Day = J.I(o, "day", 1), Influencer = J.B(o, "influencer"), Followers = J.I(o, "followers"),
        Tribe = J.E(o, "tribe", TribeId.Families), Acc = J.E(o, "acc", Accommodation.Tent),
        Nights = J.I(o, "nights", 1), Spent = J.F(o, "spent"),
    };

    /// <summary>
    /// Returns null instead of a structure when the kind can't be parsed, the id is zero, negative
    /// or already in use, or any footprint cell is off the map or already occupied. A StructAt
    /// value of 0 or more marks a taken cell.
    /// </summary>
    private Structure LoadStructure(JsonNode o)
    {
        if (!J.TryE<BuildKind>(J.S(o, "kind"), out var kind)) return null;   // a kind we no longer ship
        BuildDef d = BuildCatalog.Get(kind);
        // The mask keeps the rotation in 0..3, so a saved 5 becomes 1 and -1 becomes 3.
        int x = J.I(o, "x"), z = J.I(o, "z"), rot = J.I(o, "rot") & 3, id = J.I(o, "id");
        if (id <= 0 || FindStructure(id) != null) return null;
        // The footprint depends on rotation. For example, x=4, z=2, w=2, h=3 checks cells x 4–5 by
        // z 2–4 before anything is placed.
        var (w, h) = Footprint(d, rot);
        for (int rz = z; rz < z + h; rz++)
            for (int rx = x; rx < x + w; rx++)
                if (!InBounds(rx, rz) || StructAt[Idx(rx, rz)] >= 0) return null;   // colliding save data

        // The structure is created only after every check passes, so a rejected entry leaves the
        // grid untouched.
        Structure s = AddStructure(d, x, z, rot, id, J.I(o, "variant"), J.F(o, "scale", 1f),
                                   J.S(o, "name", d.Name), J.I(o, "number"), recompute: false);
        // Wear, breakage, age and revenue counters are copied on after creation. Missing fields
        // default to zero or false.
        s.Dirt = J.F(o, "dirt"); s.Broken = J.B(o, "broken"); s.BrokenSince = J.F(o, "brokenSince");
        s.Age = J.F(o, "age"); s.RevenueToday = J.F(o, "revToday"); s.RevenueTotal = J.F(o, "revTotal");
        s.UsesToday = J.I(o, "usesToday"); s.UsesTotal = J.I(o, "usesTotal"); s.DisabledUntil = J.F(o, "disabledUntil");
        return s;
    }

    /// <summary>Find a subject by its saved type tag and id.</summary>
    private object ResolveSubject(JsonObject r)
    {
        if (r == null) return null;
        // A missing id becomes -1, so it matches nothing. Features and reviews are looked up by
        // list position, while staff, guests and parties are matched on their Id field. An unknown
        // tag also yields null.
        int id = J.I(r, "id", -1);
        return J.S(r, "t") switch
        {
            "structure" => FindStructure(id),
            "feature" => id >= 0 && id < Features.Count ? Features[id] : null,
            "staff" => Staff.Find(s => s.Id == id),
            "guest" => Guests.Find(g => g.Id == id),
            "party" => Parties.Find(p => p.Id == id),
            "review" => id >= 0 && id < Reviews.All.Count ? Reviews.All[id] : null,
            _ => null,
        };
    }

    /// <summary>Put a party's vehicles straight onto its unit, stopped and level: a caravan on its spot with the car
    /// at the parking place, a motorhome on its pitch, otherwise the car at the parking place.</summary>
    internal void SnapToUnit(Party p)
    {
        Vehicle c = p.Car;
        LodgingUnit u = p.Unit;
        // Clears the plan, current target, completion callback, speed and tilt, so the car does
        // not carry on along an old route after being placed.
        c.Plan.Clear(); c.Cur = null; c.OnPlanDone = null; c.Speed = 0; c.Depth = c.Pitch = 0;
        p.ForwardParked = false;
        if (p.Caravan != null)
        {
            // A caravan goes to the unit's caravan spot facing the unit's yaw, and its towing car
            // goes to the parking place.
            p.Caravan.Pos = u.Caravan; p.Caravan.Yaw = u.Yaw; p.Caravan.Depth = p.Caravan.Pitch = 0;
            c.Pos = u.Park;
        }
        else c.Pos = p.Acc == Accommodation.Motorhome ? u.Rv : u.Park;
        c.Yaw = u.Yaw;
        // Called only after every position and yaw is set.
        p.OnParked();
    }

    // --------------------------------------------------------- persistence --

    private void SaveExtras(JsonObject root, List<(float At, int Left)> booked)
    {
        // Stores the counters taken at the start of the current season and the running happiness
        // sum and count, next to every finished season's report.
        root["season"] = new JsonObject
        {
            ["startDay"] = _ssDay, ["startGuests"] = _ssGuests, ["startReviews"] = _ssReviews,
            ["happySum"] = _ssHappySum, ["happyN"] = _ssHappyN,
            ["reports"] = J.List(SeasonReports, r => new JsonObject { ["season"] = J.E(r.Season), ["year"] = r.Year,
                ["days"] = r.Days, ["guests"] = r.Guests, ["takings"] = r.Takings, ["costs"] = r.Costs,
                ["rating"] = r.Rating, ["reviews"] = r.Reviews, ["happiness"] = r.Happiness, ["grade"] = r.Grade,
                ["award"] = r.Award, ["complaint"] = r.TopComplaint, ["praise"] = r.TopPraise, ["missing"] = r.TopMissing,
                ["earner"] = r.BestEarner, ["verdict"] = r.Verdict }),
        };
        // Enum kinds are written through J.E. RestoreExtras parses them back from the string with
        // TryE and skips offers it can't parse.
        root["offers"] = J.List(OpenOffers, o => new JsonObject
        {
            ["id"] = o.Id, ["kind"] = J.E(o.Kind), ["title"] = o.Title, ["text"] = o.Text,
            ["choices"] = J.List(o.Choices, c => (JsonNode)c), ["expires"] = o.Expires, ["variant"] = o.Variant,
            ["count"] = o.Count, ["nights"] = o.Nights, ["target"] = o.Target, ["amount"] = o.Amount,
        });
        // Each need is saved as its own array of service names, so one need can be met by any of
        // several services.
        root["bookings"] = J.List(Bookings, b => new JsonObject
        {
            ["id"] = b.Id, ["name"] = b.Name, ["tribe"] = J.E(b.Tribe), ["parties"] = b.Parties, ["nights"] = b.Nights,
            ["arriveDay"] = b.ArriveDay, ["fee"] = b.FeePerParty, ["priceMul"] = b.PriceMul,
            ["needs"] = J.List(b.Needs, n => J.List(n, s => (JsonNode)J.E(s))),
            ["needNames"] = J.List(b.NeedNames, s => (JsonNode)s),
            ["spawned"] = b.Spawned, ["checkedIn"] = b.CheckedIn, ["turnedAway"] = b.TurnedAway,
            ["started"] = b.Started, ["settled"] = b.Settled, ["needsMet"] = b.NeedsMet, ["outcome"] = b.Outcome,
        });
        // Each booked arrival becomes a two-element array [At, Left], which RestoreExtras reads
        // back by index.
        root["bookedArrivals"] = J.List(booked, a => (JsonNode)new JsonArray(a.At, a.Left));
        root["boost"] = new JsonObject { ["mul"] = _boostMul, ["until"] = _boostUntil };
        root["gig"] = new JsonObject { ["day"] = _gigDay, ["quality"] = _gigQuality, ["stage"] = _gigStage };
        root["bookingsDelivered"] = BookingsDelivered;
        root["offersAccepted"] = OffersAccepted;
        var missing = new JsonObject();
        // The missing-feature tallies become an object keyed by feature, one count per key.
        foreach (var (f, n) in Stats.Missing) missing[f] = n;
        root["missing"] = missing;
        SavePolicies(root);
    }

    private void RestoreExtras(JsonObject o)
    {
        JsonObject season = J.O(o, "season");
        // Integer division rounds down to the first day of the current seven-day block. Day 10
        // gives 9 / 7 * 7 + 1 = 8.
        int week = (Clock.Day - 1) / SeasonLength * SeasonLength + 1;                     // a save without the field starts the season here
        _ssDay = J.I(season, "startDay", week);
        // Defaulting to the current totals means a save without these fields counts the running
        // season from zero guests and reviews onward.
        _ssGuests = J.I(season, "startGuests", Stats.GuestsWelcomed);
        _ssReviews = J.I(season, "startReviews", Reviews.Count);
        _ssHappySum = J.F(season, "happySum"); _ssHappyN = J.I(season, "happyN");
        // Reports without a field fall back to 7 days, rating 3, grade "C" and zero counts.
        foreach (JsonNode r in J.A(season, "reports"))
            SeasonReports.Add(new SeasonReport
            {
                Season = J.E(r, "season", CampingManager.Sim.Season.Spring), Year = J.I(r, "year", 1), Days = J.I(r, "days", SeasonLength),
                Guests = J.I(r, "guests"), Takings = J.F(r, "takings"), Costs = J.F(r, "costs"),
                Rating = J.F(r, "rating", 3f), Reviews = J.I(r, "reviews"), Happiness = J.F(r, "happiness"),
                Grade = J.S(r, "grade", "C"), Award = J.I(r, "award"), TopComplaint = J.S(r, "complaint"),
                TopPraise = J.S(r, "praise"), TopMissing = J.S(r, "missing"), BestEarner = J.S(r, "earner"),
                Verdict = J.S(r, "verdict", ""),
            });

        foreach (JsonNode n in J.A(o, "offers"))
        {
            // An offer whose kind no longer parses is skipped. So is one with no choices, two
            // lines below.
            if (!J.TryE<OfferKind>(J.S(n, "kind"), out OfferKind kind)) continue;
            var choices = new List<string>();
            foreach (JsonNode c in J.A(n, "choices")) choices.Add(J.Str(c) ?? "");
            if (choices.Count == 0) continue;
            OpenOffers.Add(new Offer
            {
                Id = J.I(n, "id"), Kind = kind, Title = J.S(n, "title", ""), Text = J.S(n, "text", ""), Choices = choices.ToArray(),
                Expires = J.F(n, "expires", SimTime), Variant = J.I(n, "variant"), Count = J.I(n, "count"),
                Nights = J.I(n, "nights"), Target = J.I(n, "target"), Amount = J.F(n, "amount"),
            });
        }
        foreach (JsonNode n in J.A(o, "bookings"))
        {
            var b = new Booking
            {
                Id = J.I(n, "id"), Name = J.S(n, "name", Loc.N("A group")), Tribe = J.E(n, "tribe", TribeId.Families),
                Parties = Math.Max(1, J.I(n, "parties", 1)), Nights = Math.Max(1, J.I(n, "nights", 1)),
                ArriveDay = J.I(n, "arriveDay", Clock.Day), FeePerParty = J.F(n, "fee"), PriceMul = J.F(n, "priceMul", 0.8f),
                Spawned = J.I(n, "spawned"), CheckedIn = J.I(n, "checkedIn"), TurnedAway = J.I(n, "turnedAway"),
                Started = J.B(n, "started"), Settled = J.B(n, "settled"), NeedsMet = J.B(n, "needsMet"), Outcome = J.S(n, "outcome"),
            };
            foreach (JsonNode nn in J.A(n, "needs"))
            {
                var set = new List<Service>();
                // A need that isn't an array, or whose service names don't parse, still adds a
                // set, possibly empty, so each need keeps its position relative to NeedNames.
                if (nn is JsonArray arr)
                    foreach (JsonNode sn in arr)
                        if (J.TryE<Service>(J.Str(sn), out Service sv)) set.Add(sv);
                b.Needs.Add(set.ToArray());
            }
            // Names are padded with a placeholder or trimmed from the end until there is exactly
            // one per need. Three needs and one name get two placeholders.
            foreach (JsonNode nn in J.A(n, "needNames")) b.NeedNames.Add(J.Str(nn) ?? "");
            while (b.NeedNames.Count < b.Needs.Count) b.NeedNames.Add(Loc.N("something"));
            while (b.NeedNames.Count > b.Needs.Count) b.NeedNames.RemoveAt(b.NeedNames.Count - 1);
            Bookings.Add(b);
        }
        foreach (JsonNode n in J.A(o, "bookedArrivals"))
            if (n is JsonArray arr && arr.Count >= 2)
                _bookedArrivals.Add((J.Num(arr[0], SimTime), J.Int(arr[1])));
        JsonObject boost = J.O(o, "boost");
        // Without a saved boost the multiplier is 1 and the end time 0.
        _boostMul = J.F(boost, "mul", 1f); _boostUntil = J.F(boost, "until");
        JsonObject gig = J.O(o, "gig");
        // A missing gig day and stage both restore as -1, unlike the quality, which restores as 0.
        _gigDay = J.I(gig, "day", -1); _gigQuality = J.I(gig, "quality"); _gigStage = J.I(gig, "stage", -1);
        BookingsDelivered = J.I(o, "bookingsDelivered");
        OffersAccepted = J.I(o, "offersAccepted");
        if (J.O(o, "missing") is JsonObject miss)
            foreach (var (f, n) in miss) Stats.Missing[f] = J.Int(n);
        RestorePolicies(o);
    }

    // ----------------------------------------------------------- seasons --

    public Season Season => SeasonOf(Clock.Day);
    /// <summary>
    /// Seven-day blocks cycle through four enum values. Days 1–7 map to value 0 and 8–14 to value
    /// 1, and day 29 wraps back to 0.
    /// </summary>
    public static Season SeasonOf(int day) => (Season)((day - 1) / SeasonLength % 4);
    /// <summary>
    /// Runs 1..7. Day 15 gives 14 % 7 + 1 = 1, the first day of a season.
    /// </summary>
    public int SeasonDay => (Clock.Day - 1) % SeasonLength + 1;
    /// <summary>
    /// Each year is 28 days. Day 28 is still year 1, and day 29 starts year 2.
    /// </summary>
    public int Year => (Clock.Day - 1) / 28 + 1;
    public string SeasonName => NameOf(Season);
    public string SeasonIcon => IconOf(Season);

    /// <summary>
    /// Every value other than the three named seasons falls through to Winter.
    /// </summary>
    public static string NameOf(Season s) => s switch
    {
        CampingManager.Sim.Season.Spring => Loc.N("Spring"), CampingManager.Sim.Season.Summer => Loc.N("Summer"),
        CampingManager.Sim.Season.Autumn => Loc.N("Autumn"), _ => Loc.N("Winter"),
    };
    public static string IconOf(Season s) => s switch
    {
        CampingManager.Sim.Season.Spring => "🌱", CampingManager.Sim.Season.Summer => "🌻",
        CampingManager.Sim.Season.Autumn => "🍂", _ => "❄",
    };

    public float SeasonDemand => SeasonDemandOf(Season);
    /// <summary>
    /// Summer lets guests accept 15% higher prices and winter only 88% of the usual, the figures
    /// AnnounceSeason quotes to the player.
    /// </summary>
    public float SeasonPriceTol => Season == CampingManager.Sim.Season.Summer ? 1.15f : Season == CampingManager.Sim.Season.Winter ? 0.88f : 1f;
    /// <summary>
    /// Degrees added to the temperature. Only summer is warmer than the base.
    /// </summary>
    public float SeasonTempOffset => Season switch { CampingManager.Sim.Season.Spring => -3, CampingManager.Sim.Season.Summer => 2,
        CampingManager.Sim.Season.Autumn => -4, _ => -10 };
    /// <summary>
    /// Winter research runs at 1.5× and upkeep at 0.7×, matching the winter announcement.
    /// </summary>
    public float SeasonResearchMul => Season == CampingManager.Sim.Season.Winter ? 1.5f : 1f;
    public float SeasonUpkeepMul => Season == CampingManager.Sim.Season.Winter ? 0.7f : 1f;

    /// <summary>How inclined each tribe is to come at this time of year.</summary>
    public float TribeSeasonMul(TribeId t) => Season switch
    {
        CampingManager.Sim.Season.Summer => t switch
        {
            TribeId.Families => 1.8f, TribeId.Ravers => 1.5f, TribeId.SunWorshippers => 1.6f,
            TribeId.Surfers => 1.25f, TribeId.Retirees => 0.6f, TribeId.Hikers => 0.8f, _ => 1f,
        },
        CampingManager.Sim.Season.Spring or CampingManager.Sim.Season.Autumn => t switch
        {
            TribeId.Retirees => 1.6f, TribeId.Couples => 1.3f, TribeId.Hikers => 1.5f, TribeId.Anglers => 1.3f,
            TribeId.Families => 0.6f, TribeId.SunWorshippers => 0.5f, TribeId.Ravers => 0.8f, _ => 1f,
        },
        _ => t switch                                                             // winter
        {
            TribeId.Hikers => 1.5f, TribeId.Ufologists => 1.8f, TribeId.Anglers => 1.2f, TribeId.Petrolheads => 1.1f,
            TribeId.Families => 0.4f, TribeId.SunWorshippers => 0.15f, TribeId.Ravers => 0.45f,
            TribeId.Surfers => 0.6f, TribeId.Glampers => 0.7f, _ => 1f,
        },
    };

    private Weather SeasonalWeather(Weather w)
    {
        // The roll is drawn before the switch, so each call uses exactly one random number
        // whatever the season or weather. Only the arms with a threshold read it.
        float roll = Rng.F();
        // Summer rain turns sunny when the roll is under 0.35. A heatwave in autumn or winter
        // always becomes cloudy. Any case not matched keeps the weather it was given.
        return Season switch
        {
            CampingManager.Sim.Season.Summer when w == Weather.Rain && roll < 0.35f => Weather.Sunny,
            CampingManager.Sim.Season.Summer when w == Weather.Cloudy && roll < 0.25f => Weather.Sunny,
            CampingManager.Sim.Season.Spring when w == Weather.Heatwave && roll < 0.6f => Weather.Sunny,
            CampingManager.Sim.Season.Autumn when w == Weather.Heatwave => Weather.Cloudy,
            CampingManager.Sim.Season.Autumn when w == Weather.Sunny && roll < 0.2f => Weather.Rain,
            CampingManager.Sim.Season.Winter when w == Weather.Heatwave => Weather.Cloudy,
            CampingManager.Sim.Season.Winter when w == Weather.Sunny && roll < 0.3f => Weather.Cloudy,
            _ => w,
        };
    }

    /// <summary>The small hours: between 23:00 and 05:30 a quiet night runs the clock at 3×, unless more than a tenth
    /// of the guests staying on site are still awake.</summary>
    public float NightWarp()
    {
        float h = Clock.Hour;
        // Hours from 05:30 up to but not including 23:00 never speed up.
        if (h < 23f && h >= 5.5f) return 1f;
        int total = 0, awake = 0;
        foreach (Guest g in Guests)
            if (g.Party.State >= PartyState.ToPitch && g.Party.State <= PartyState.Staying) { total++; if (g.Visible && !g.Asleep) awake++; }
        // The threshold uses integer division with a floor of 1. With 25 staying it is 2, so 3
        // awake keep 1× and 2 awake allow 3×. With 5 staying, one awake guest still allows 3×.
        return awake > Math.Max(1, total / 10) ? 1f : 3f;
    }

    public event Action<SeasonReport> SeasonReported;

    private void SeasonHourly()
    {
        // Hours with nobody on site add nothing, so the season's happiness is averaged only over
        // hours with guests.
        if (GuestsOnSite <= 0) return;                             // nobody on site, nothing to average
        _ssHappySum += AverageHappiness; _ssHappyN++;
    }

    /// <summary>On the first day of a new season (but not the first day of the game) the season that just ended gets
    /// its report, then the new one is announced.</summary>
    private void OnNewSeasonDay()
    {
        // Day 8 has SeasonDay 1 and passes. Day 1 is excluded, so the opening season is never
        // closed.
        if (SeasonDay != 1 || Clock.Day <= 1) return;
        Season closed = SeasonOf(Clock.Day - 1);                   // the day before, which is the quarter that just ended
        // The old season's report is written before the new season is announced.
        WriteSeasonReport(closed);
        AnnounceSeason();
    }

    private void AnnounceSeason()
    {
        // Only the spring text includes the year, through Loc.F.
        string text = Season switch
        {
            CampingManager.Sim.Season.Spring => Loc.F("🌱 Spring, year {0}. Daffodils, drizzle and the first retirees testing the ground with a walking pole. Hikers and anglers are on their way.", Year),
            CampingManager.Sim.Season.Summer => Loc.T("🌻 Summer! The schools are out. Expect families, ravers and sun worshippers, longer queues and fatter wallets: guests pay about 15% more for a pitch."),
            CampingManager.Sim.Season.Autumn => Loc.T("🍂 Autumn. The crowds thin out, the leaves come down and the walking-boot brigade returns. Couples and anglers love the quiet."),
            _ => Loc.T("❄ Winter. About half the usual guests and they all want hot showers. Upkeep is 30% lower and the boffins research 50% faster: a good time to build and plan."),
        };
        // The announcement is posted as an Info message.
        Post(text, MsgKind.Info);
    }
}
