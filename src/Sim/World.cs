/*
 * Holds the whole simulation's grid as parallel per-cell arrays and drives the flow of guest
 * parties through the camp. Each hour, ScheduleArrivals spreads ExpectedDailyParties over
 * HourProfile into pending arrival times. UpdateSpawns releases those times while the reception
 * queue is short, and GenerateParty rolls each party. SpawnParty then sends the party to the bus
 * riders, routes its car to reception, or turns it away. ProcessCheckIn scores free units from the
 * Structures list, using the road reachability from RoadReach, and charges the stay. FinishParty
 * posts the review, and RemoveParty frees the unit and removes the guests and vehicles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CampingManager.Content;
using CampingManager.Core;
using Godot;

namespace CampingManager.Sim;

/// <summary>The whole simulation: map, economy, guests, objects.</summary>
public sealed partial class World
{
    // ------------ map ------------

    public const float Cell = 3.0f;
    public const int ParcelSize = 8;
    public readonly MapDef Map;
    public readonly int W, H;
    public readonly int PX, PZ, ParcelRows;
    public readonly int VergeRow;     // z-cell of eastern grass verge
    public readonly int NorthLaneRow; // z-cell of the north approach lane
    public readonly int SouthLaneRow; // z-cell of the south approach lane
    public readonly int SPZ;          // SOUTH strip depth in cells
    public readonly int SouthStart;   // first camping row of the south strip
    public readonly int SouthEnd;     // end of camping rows (end strip outside)
    public readonly Rng Rng;
    public readonly int Seed;

    /// <summary>
    /// Per-cell arrays share one index space. RoadReach sizes its buffer W*H and indexes it with
    /// the same Idx and CellAt results that are used into Under, NoiseMap and the other arrays
    /// here.
    /// </summary>
    public readonly Terrain[] Ter;
    public readonly Surface[] Surf;
    public readonly bool[] FixedRoad;      // immune to terraform
    public readonly int[] StructAt;        // -1
    public readonly byte[] Tree;           // 0 none, 1 small, 2 big
    public readonly bool[] Deck;
    public readonly bool[] Blocked;
    public readonly bool[] Trail;          // forest footpath tiles
    public readonly bool[] Flattened;      // worn: fast ground, unplantable
    /// <summary>
    /// Allocated on first use, then cleared and refilled by every RoadReach call. The returned
    /// array is only valid until the next call, so callers read it straight away, as ProcessCheckIn
    /// does.
    /// </summary>
    private bool[] _reach;                 // RoadReach, reused per call
    public const int TreeClearCost = 40;
    public readonly float[] Litter, Wear;  // 0..1 amounts
    public readonly float[] NoiseMap, BeautyMap;
    public readonly sbyte[] FeatureAt;     // -1 or a feature index
    public readonly bool[] WifiMap, BinMap, LightMap, AidMap, WatchMap, RecycleMap; // coverage overlays
    public readonly byte[] Under;          // 0 none, 1 north ramp, 2 tunnel, 3 south ramp (MarkUnderpass)
    private int _pitchCounter;

    public readonly Pathfinder Paths;

    // ------------ parcels ------------

    public readonly ParcelState[] Parcel;
    public readonly int[] ParcelPrice;     // cost to buy
    public EntryBarrier? Barrier;          // the camp entrance's toll barrier
    public int BayParkings;
    private float[] _staticBeautyBuf;
    private int _weatherHours;

    // ------------ world state ------------

    public Weather Weather = Weather.Sunny;
    public float Wetness;            // soggy ground
    public float PowerCutUntil;      // a sim time: the whole camp is off until then
    public Structure? Reception;
    public int EntranceX;
    public float SimTime;
    public bool GoalsComplete;

    // celebrity influencer
    private static readonly string[] CelebFame = new[] { "A viral comedian", "A drag legend", "A Y2K boy-band singer",
        "A positivity guru", "A retro game dev", "An actress from a cult movie", "A famous butter sculptor", "A reality-TV talkshow host" };
    public int BookingsDelivered;
    public int OffersAccepted;
    /// <summary>Whether deals and offers are put to the player.</summary>
    public bool AnswerOffers = true;

    // live music
    private float _boostUntil;
    private int _gigQuality;

    private float _envTimer;
    private float _noiseTimer;
    private const float BayMaxLength = 5.5f;
    private static readonly Service[] Amenities = { Service.Reception, Service.Toilet, Service.Shower, Service.Laundry,
        Service.Play, Service.MiniGolf, Service.Grill, Service.Yoga, Service.Stage, Service.Tennis, Service.Pool,
        Service.Splash, Service.Coffee, Service.Bar, Service.Restaurant, Service.Groceries };
    /// <summary>
    /// PickCar removes these kinds from a tribe's car list, because they are never the party's
    /// drawing vehicle; caravans are attached separately as trailers.
    /// </summary>
    private static readonly VehicleKind[] NotCars = { VehicleKind.Caravan, VehicleKind.Motorhome, VehicleKind.Bus };
    private static readonly Color[] TentColors = { new("3F7F4F"), new("D9822B"), new("2F6DA8"), new("C23B3B"), new("E3C449"), new("7A5BA6"), new("4BA3A0") };
    private static readonly Color[] CaravanColors = { new("F2EFE6"), new("E8E1CF"), new("DCE3E8"), new("F0E6D0"), new("E9EDF0") };
    private static readonly Color[] CaravanStripes = { new("2F6DA8"), new("B33A3A"), new("6B8E3A"), new("8A6A3C"), new("3A3A3A") };
    /// <summary>
    /// One weight per hour of the day, 24 in all, summing to 83.35. ScheduleArrivals uses
    /// weight/ProfileSum as that hour's share of the day's expected parties, so 20 expected parties
    /// give hour 15 a mean of 20*14/83.35, about 3.4. Hours 0-6 and 18-23 get no regular arrivals.
    /// </summary>
    private static readonly float[] HourProfile = { 0, 0, 0, 0, 0, 0, 0, .35f, 2, 5, 11, 13, 7, 4, 9, 14, 13, 5, 0, 0, 0, 0, 0, 0 };
    /// <summary>
    /// Static field initializers run in textual order, so this line must stay after HourProfile or
    /// Sum would read a null array.
    /// </summary>
    private static readonly float ProfileSum = Sum(HourProfile);

    // ------------ advertising ------------

    private static readonly GroupDef[] Groups = new[]
    {
        new GroupDef("Brother and Brother", new[]{34f,44f,18f,4f,1.2f,0.25f},-4f,-2f),
        new("EMO-LO-FAMILY",new[]{42f,34f,16f,5f,1.8f,0.25f},-5f,-6f),
        new("The Knitting Circle",new[]{8f,20f,32f,34f,5f,0.2f},-7f,8f),
        new("Wedding Tent Survivors",new[]{18f,28f,26f,20f,6f,0.3f},-6f,4f),
        new("Beach People",new[]{28f,26f,24f,16f,5f,0.2f},-3f,2f),
        new("Anti-Social Anarchists",new[]{40f,30f,14f,8f,3.5f,0.2f},-4f,-5f),
        new("Everyone Lies to Me",new[]{28f,28f,22f,16f,5f,0.3f},-12f,-6f),
        new("The OTHER Brother",new[]{10f,18f,30f,34f,6f,0.2f},-6f,-4f),
        new("Mum and Dad",new[]{2f,16f,36f,34f,12f,0.2f},-14f,-6f),
        new("Yellow from Pants",new[]{40f,34f,14f,8f,3.5f,0.25f},-5f,-6f),
        new("Drunken Floaters",new[]{34f,34f,20f,10f,5f,0.5f},-5f,-4f),
        new("Beer Archery",new[]{20f,34f,30f,12f,3.5f,0.25f},-1f,2f),
        new("Wanky Wankalot",new[]{46f,30f,14f,8f,1.6f,0.25f},-6f,-4f),
        new("Sonny Jim and the Youth",new[]{34f,26f,22f,14f,4f,0.25f},-8f,-4f),
        new("Another Brick in the Wall",new[]{34f,36f,20f,8f,2f,0.2f},-2f,-2f),
        new("Glamping Posh Wanks",new[]{4f,18f,34f,38f,6f,0.2f},-18f,20f),
        new("Facebook",new[]{50f,8f,6f,4f,32f,0.5f},-24f,8f),
        new("The Testicles (Plural)",new[]{42f,34f,16f,8f,2f,0.2f},-4f,-4f),
        new("It Ain't Half Hot Mum",new[]{16f,30f,28f,16f,10f,1f},-6f,2f),
        new("Queer as Folk",new[]{28f,24f,22f,18f,8f,0.3f},-2f,2f),
        new("The Old Trout Club",new[]{4f,16f,30f,38f,12f,0.2f},-10f,8f)
    };
    /// <summary>
    /// Every name in BadBands and GoodBands also appears as a GroupDef name in Groups.
    /// </summary>
    private static readonly string[] BadBands = { "Brother and Brother", "EMO-LO-FAMILY", "The Knitting Circle", "Anti-Social Anarchists", "Wanky Wankalot" };
    private static readonly string[] GoodBands = { "Yellow from Pants", "Drunken Floaters", "Sonny Jim and the Youth", "Everyone Lies to Me", "Queer as Folk" };
    private static readonly string[] Resignations = { "Too many geese.", "I have seen things in the toilet block that I cannot unsee.", "Going back to accountancy.", "The pay is bad and the tent pegs are worse.", "Gone fishing. For good." };
    public int Advertising;

    private static readonly string[] AerobicsShouts = { "And stretch!", "Knees up!", "Feel the burn!", "Two more!", "Lovely, everyone!" };
    private static readonly string[] MachineHiccups = { "It rained frogs for a minute.", "A small cloud followed the manager around.", "It snowed on one tent only.", "The sky went a funny colour." };
    private static readonly string[] LandingNotes = { "Nice landing.", "Mind the ducks.", "Only slightly singed the grass.", "Smooth as butter." };
    public const float TeleportMinTrip = 75f;
    public int TeleportsTotal;
    private static readonly string[] Eurekas = { "The boffins have done it!", "Science wins again!", "Nobody was hurt this time!", "After many cups of tea," };
    private static readonly string[] BoffinBangs = { "The boffins have lost their eyebrows.", "Nobody is sure what it was meant to do.", "The smoke smells of toast." };
    public const float HoneyBase = 45f;
    public const float HoneyPerFlower = 5f;
    public const float HoneyRange = 25f;
    public const int HoneyFlowers = 12;
    private static readonly string[] BeeNews = { "The bees are busy.", "A bee was seen wearing a tiny hat.", "The queen bee approves of the flowers." };
    public const float LaneOffset = 0.75f;
    public const float CampSpeed = 5.2f;
    public const float RoadSpeed = 12f;

    // ------------ math ------------

    private static float Sum(float[] a) { float s = 0; foreach (var v in a) s += v; return s; }

    /// <summary>Expected arrivals today: camp size, rating, weekday, features,
    /// weather, the demand multipliers and facility variety in one number.</summary>
    public float ExpectedDailyParties()
    {
        // Base demand is 4 + 0.66 per unit, scaled by reputation: rating 5 gives 1.7, rating 0
        // gives 0.45. Days 4, 5 and 6 get 1.45, 1.35 and 0.7, and other days 0.9. The first four
        // accessible features add 0.2 each and later ones 0.08 each. Example: 10 units, rating 5,
        // day 4, 2 features, variety 0, other multipliers 1 gives 10.6*1.7*1.45*1.4, about 36.6.
        int pitches = CountUnits(false);
        float rating = Reviews.Rating;
        float rep = 0.45f + MathF.Pow(rating / 5, 1.6f) * 1.25f;
        float dow = Clock.DayOfWeek switch { 4 => 1.45f, 5 => 1.35f, 6 => 0.7f, _ => 0.9f };
        int accessibleFeatures = 0;
        foreach (var f in Features) if (f.Access) accessibleFeatures++;
        float wx = Weather switch { Weather.Rain => 0.7f, Weather.Storm => 0.5f, Weather.Heatwave => 1.15f, _ => 1 };
        return (4 + pitches * 0.66f) * rep * dow * (1 + 0.2f * Math.Min(accessibleFeatures, 4) + 0.08f * Math.Max(0, accessibleFeatures - 4)) * wx * DemandMul * AdDemandMul * SeasonDemand * BoostMul * (1 + 0.02f * Math.Min(FacilityVariety(), 30));
    }

    /// <summary>Environment quality at a spot: natural beauty of the cell,
    /// facility variety, and how dirty the toilets and showers are on average.
    /// Clamped to 0..1.2.</summary>
    public float QualityAt(Vector3 pos)
    {
        // FacilityVariety scans every structure, and QualityAt runs per position, so the variety
        // count is reused for 15 units of SimTime. A negative cache means it has not been computed
        // yet.
        if (_varietyCache < 0 || SimTime - _varietyAt > 15f)
        {
            _varietyCache = FacilityVariety();
            _varietyAt = SimTime;
        }
        int cell = CellAt(pos);
        float beauty = cell >= 0 ? BeautyAt(cell) : 0f;
        float dirt = 0;
        int n = 0;
        // Dirt is averaged over all structures whose service is Toilet or Showers; with none, dirt
        // stays 0.
        foreach (var st in Structures)
            if (st.Def.Service is Service.Toilet or Service.Shower) { dirt += st.Dirt; n++; }
        if (n > 0) dirt /= n;
        // Example: beauty 6, variety 8 and average dirt 50 give 0.3+0.2+0.2-0.2 = 0.5. Very dirty
        // facilities can push the sum below 0, where the clamp stops it.
        return Math.Clamp(0.3f + beauty / 30f + _varietyCache / 40f - dirt / 250f, 0f, 1.2f);
    }

    public int FacilityVariety()
    {
        // Counts how many of the Amenities services the camp has, then adds the entries
        // collected from structures with a ride or kiosk. _varietyKinds is cleared first, so the
        // result reflects only the current structures.
        int types = 0;
        foreach (var s in Amenities) if (Has(s)) types++;
        _varietyKinds.Clear();
        foreach (var st in Structures) if (st.Def.Ride != null || st.Def.Kiosk != null) _varietyKinds.Add(st.Def.Kind);
        return types + _varietyKinds.Count;
    }

    // ------------ arrivals ------------

    private void ScheduleArrivals(int hour)
    {
        // Any hour from 7 to 21 also spawns a bus, even hours whose profile share is zero.
        if (hour >= 7 && hour <= 21) SpawnBus();
        float share = HourProfile[hour];
        if (share <= 0) return;
        // The number of parties is Poisson-drawn around this hour's share. Each party gets a due
        // time 0.2 to 15 after now, which UpdateSpawns later releases.
        int count = Rng.Poisson(ExpectedDailyParties() * share / ProfileSum);
        for (int i = 0; i < count; i++) _pending.Add(SimTime + Rng.Range(0.2f, 15f));
    }

    private void UpdateSpawns(float dt)
    {
        UpdateTraffic(dt);
        UpdateBookedArrivals();
        int heading = CarsHeadingForReception();
        // Walks backwards so RemoveAt does not skip the entry that slides into the freed index.
        for (int i = _pending.Count - 1; i >= 0; i--)
        {
            if (SimTime < _pending[i]) continue;
            // With five or more cars already bound for or leaving reception, a due arrival is
            // pushed back 3 to 8. The count is refreshed after each spawn because a new party with
            // a car raises it.
            if (heading >= 5)
            {
                // too many cars queuing at the desk: try again a little later
                _pending[i] = SimTime + Rng.Range(3f, 8f);
            }
            else
            {
                _pending.RemoveAt(i);
                SpawnParty(GenerateParty());
                heading = CarsHeadingForReception();
            }
        }
    }

    // cars on their way to the reception desk, checking in, or turned away and leaving
    private int CarsHeadingForReception()
    {
        int n = 0;
        // Counts only parties that have a car and are arriving, checking in, or leaving after
        // being turned away. On-foot parties never add to the desk queue.
        foreach (var q in Parties)
            if (q.Car != null && (q.State == PartyState.Arriving || q.State == PartyState.CheckIn
                || (q.State == PartyState.Departing && q.TurnedAway))) n++;
        return n;
    }

    public bool HasRoomFor(Accommodation acc)
    {
        // Returns true on the first free unit in any non-removed lodging that accepts the
        // requested style or one of its Alternatives. Reachability and price are not checked here,
        // so ProcessCheckIn can still turn the party away.
        foreach (var a in Alternatives(acc))
            foreach (var st in Structures)
                if (st.Def.IsLodging && !st.Removed && Array.IndexOf(st.Def.Accepts, a) >= 0)
                    foreach (var u in st.Units)
                        if (u.Free) return true;
        return false;
    }

    /// <summary>True when no lodging unit is free.</summary>
    public bool CampFull
    {
        get
        {
            // A camp with no lodging units at all counts as full.
            foreach (var st in Structures)
                if (st.Def.IsLodging) foreach (var u in st.Units) if (u.Free) return false;
            return true;
        }
    }

    /// <summary>The buildable lodging kind for a given accommodation style.</summary>
    private static BuildKind? LodgingKind(Accommodation a) => a switch
    {
        Accommodation.Glamping => BuildKind.Glamping,
        Accommodation.Bungalow => BuildKind.Bungalow,
        Accommodation.Hotel => BuildKind.Hotel,
        _ => null,
    };

    /// <summary>Does the park offer this style at all (even with everything full)?</summary>
    public bool Offers(Accommodation a)
    {
        // Counts a style as offered even when every unit of it is occupied. TurnAway uses this to
        // tell "full" (reason 1) from "no such lodging" (reason 0).
        foreach (var st in Structures)
            if (st.Def.IsLodging && Array.IndexOf(st.Def.Accepts, a) >= 0) return true;
        return false;
    }

    /// <summary>Rolls a new party: tribe, size, class, accommodation, stay and budget.</summary>
    public Party GenerateParty(TribeId? force = null)
    {
        var r = Rng;
        TribeDef tribe;
        if (force.HasValue)
        {
            // A forced tribe skips the weighted roll, which SpawnNow uses to spawn a chosen tribe.
            tribe = Tribes.Get(force.Value);
        }
        else
        {
            var weights = new float[Tribes.All.Length];
            for (int i = 0; i < weights.Length; i++)
            {
                var t = Tribes.All[i];
                // FeatureWeight is added once per accessible feature of the tribe's kind, so two
                // matching features add it twice. The sum is then scaled by the season and policy
                // multipliers.
                float w = t.BaseWeight;
                if (t.Feature.HasValue)
                    foreach (var f in Features)
                        if (f.Kind == t.Feature.Value && f.Access) w += t.FeatureWeight;
                weights[i] = w * TribeSeasonMul(t.Id) * PolicyTribeMul(t.Id);
            }
            tribe = Tribes.All[r.Weighted(weights)];
        }

        var p = new Party { Id = NextId(), W = this, Tribe = tribe };
        // With a non-empty tribe surname list, 40% of parties take a tribe name; the rest draw
        // from the general list.
        p.Surname = tribe.Surnames != null && tribe.Surnames.Length != 0 && r.Chance(0.4f) ? r.Pick(tribe.Surnames) : r.Pick(Names.Last);
        p.Group = (GroupKind)r.Weighted(tribe.GroupSize);
        p.Class = (SocialClass)r.Weighted(tribe.Class);
        // The class index divided by 5 becomes wealth, so class 0 gives 0 and class 5 gives 1.
        float wealth = (int)p.Class / 5f;

        // Six weights, one per Accommodation value 0 to 5. Glamping, bungalow and hotel weights
        // scale by 0.4+1.6*wealth, from 0.4 up to 2.0 at wealth 1. Tent weights scale by
        // 1.3-0.8*wealth, from 1.3 down to 0.5.
        var lodging = new float[6];
        for (int i = 0; i < 6; i++)
        {
            var acc = (Accommodation)i;
            float w = tribe.Lodging[i];
            if (acc is Accommodation.Glamping or Accommodation.Bungalow or Accommodation.Hotel) w *= 0.4f + wealth * 1.6f;
            if (acc == Accommodation.Tent) w *= 1.3f - wealth * 0.8f;
            // A style the camp lacks keeps 25% of its weight if its building is unlocked, or if it
            // has no building kind (tent, caravan, motorhome). A locked style keeps 3%. Such
            // parties still arrive and are turned away for lack of lodging.
            if (!Offers(acc))
            {
                var kind = LodgingKind(acc);
                bool buildable = !kind.HasValue || IsUnlocked(BuildCatalog.Get(kind.Value), out _);
                w *= buildable ? 0.25f : 0.03f;
            }
            lodging[i] = w;
        }
        p.Acc = (Accommodation)r.Weighted(lodging);

        int adults, kids = 0;
        // Solo and couple parties are 1 and 2 adults. Families have one adult 15% of the time and
        // always some children. Any other group gets 3 or more adults from IntRange(3, 5).
        switch (p.Group)
        {
            case GroupKind.Solo: adults = 1; break;
            case GroupKind.Couple: adults = 2; break;
            case GroupKind.Family:
                adults = r.Chance(0.15f) ? 1 : 2;
                kids = r.IntRange(1, 3);
                break;
            default: adults = r.IntRange(3, 5); break;
        }
        for (int i = 0; i < adults; i++) p.Members.Add(Guest.Create(this, p, false));
        for (int i = 0; i < kids; i++) p.Members.Add(Guest.Create(this, p, true));

        // Only parties without a caravan or motorhome and with at most three members can come on
        // foot, using the tribe's OnFoot chance.
        p.OnFoot = p.Acc is not (Accommodation.Caravan or Accommodation.Motorhome) && p.Members.Count <= 3 && r.Chance(tribe.OnFoot);
        bool retirees = tribe.Id == TribeId.Retirees;
        bool weekend = Clock.DayOfWeek is 4 or 5;
        // Retirees stay 3 to 7 nights; arrivals on days 4 and 5 stay 1 to 2; others 1 to 4. Hotel
        // stays are capped at 3 nights. DepartDay is computed after the cap so it matches Nights.
        p.Nights = retirees ? r.IntRange(3, 7) : weekend ? r.IntRange(1, 2) : r.IntRange(1, 4);
        if (p.Acc == Accommodation.Hotel) p.Nights = Math.Min(p.Nights, 3);
        p.ArrivalDay = Clock.Day;
        p.DepartDay = Clock.Day + p.Nights;
        p.DepartHour = r.Range(9.5f, 12f);
        float budget = Tribes.ClassBudget[(int)p.Class];
        // Example: class budget 50, 2 nights, 3 members gives 50*3*2.1 = 315, then times 0.8 to
        // 1.3, so 252 to about 410. ProcessCheckIn refuses any stay costing more than 85% of this.
        p.Wallet = budget * (p.Nights + 1) * (0.45f + 0.55f * p.Members.Count) * r.Range(0.8f, 1.3f);
        p.Meals = r.IntRange(0, 2) * p.Members.Count;
        p.FromWest = r.Chance(0.5f);
        p.TentColor = r.Pick(TentColors);
        p.TentStyle = r.Int(4);
        return p;
    }

    private VehicleKind PickCar(Party p)
    {
        var r = Rng;
        // Motorhomes are their own vehicle. Other parties draw from the tribe's car list without
        // caravans, motorhomes and tour buses, falling back to a hatchback when nothing remains.
        if (p.Acc == Accommodation.Motorhome) return VehicleKind.Motorhome;
        var options = new List<VehicleKind>();
        foreach (var k in p.Tribe.Cars)
            if (Array.IndexOf(NotCars, k) < 0) options.Add(k);
        if (options.Count == 0) options.Add(VehicleKind.Hatchback);
        var car = r.Pick(options);
        // big groups don't fit in small cars
        if (p.Members.Count >= 5 && car is VehicleKind.Hatchback or VehicleKind.Sports)
            car = r.Chance(0.5f) ? VehicleKind.Van : VehicleKind.Estate;
        // and some cars can't tow a caravan
        if (p.Acc == Accommodation.Caravan && car is VehicleKind.Sports)
            car = VehicleKind.Estate;
        return car;
    }

    private void SpawnParty(Party p)
    {
        Stats.TotalParties++;
        Stats.TotalGuests += p.Members.Count;
        Stats.ArrivalsToday++;
        // Arrival stats are counted before the room check, so turned-away parties are included. A
        // party held by HeldForGroup is treated as having no room.
        bool room = HasRoomFor(p.Acc) && !HeldForGroup(p);
        if (p.OnFoot)
        {
            // On-foot parties with room go to _busRiders instead of Parties. They enter the camp
            // later through SpawnOnFoot.
            if (room)
            {
                _busRiders.Add(p);
                return;
            }
            TurnAway(p, Offers(p.Acc) ? 1 : 0);
            return;
        }
        if (!room)
        {
            TurnAway(p, Offers(p.Acc) ? 1 : 0);
            // A driver who is turned away never joins Parties. At most a passing ambient car is
            // shown while fewer than nine exist.
            if (_ambientCount < 9) SpawnPassingCar(PickCar(p), p.Acc == Accommodation.Caravan, p.FromWest);
            return;
        }

        // The caravan must be attached as the car's trailer before routing. Guests ride hidden
        // inside the car at its position until it reaches reception, where OnReachedReception
        // takes over.
        var car = Vehicle.Create(this, PickCar(p), RandomPaint());
        car.Owner = p;
        p.Car = car;
        if (p.Acc == Accommodation.Caravan)
        {
            p.Caravan = Vehicle.Create(this, VehicleKind.Caravan, Rng.Pick(CaravanColors));
            p.Caravan.Owner = p;
            p.Caravan.Accent = Rng.Pick(CaravanStripes);
            car.Trailer = p.Caravan;
        }
        RouteArrival(car, p.FromWest, p.OnReachedReception);
        Parties.Add(p);
        AddVehicle(car);
        if (p.Caravan != null) AddVehicle(p.Caravan);
        foreach (var g in p.Members)
        {
            g.InVehicle = car;
            g.Visible = false;
            g.Pos = car.Pos;
            AddGuest(g);
        }
        p.State = PartyState.Arriving;
        p.SpawnTime = SimTime;
    }

    private void SpawnOnFoot(Party p, Vector3 at)
    {
        Parties.Add(p);
        p.State = PartyState.Arriving;
        p.SpawnTime = SimTime;
        // Members line up 0.8 apart along -x from the drop point. Each walks to a random spot 1.5
        // to 3.5 west of the reception door, which requires Reception to be set. Children carry
        // nothing; adults carry a backpack.
        for (int i = 0; i < p.Members.Count; i++)
        {
            var g = p.Members[i];
            g.Pos = at + new Vector3(-0.8f * i, 0, Rng.Range(-0.3f, 0.3f));
            g.Visible = true;
            AddGuest(g);
            var spot = Reception!.Door + new Vector3(Rng.Range(-3.5f, -1.5f), 0, Rng.Range(-2.5f, 2.5f));
            g.Interrupt(GuestAI.WalkTo(g, spot, Loc.N("Walking to the reception"), g.Child ? Carry.None : Carry.Backpack));
        }
    }

    /// <summary>
    /// Skips the hourly schedule and the desk-queue check. The returned party may already be turned
    /// away.
    /// </summary>
    public Party SpawnNow(TribeId? tribe = null)
    {
        var p = GenerateParty(tribe);
        SpawnParty(p);
        return p;
    }

    /// <summary>Cells a car can reach by road from the reception stop (or the entrance).</summary>
    private bool[] RoadReach()
    {
        // Breadth-first search over the four neighbours of each cell, starting from the reception
        // stop, or from the entrance cell when there is no reception. The start cell is marked
        // even if it is not drivable itself.
        _reach ??= new bool[W * H];
        Array.Clear(_reach);
        int start = Reception?.StopCell ?? EntranceCell;
        var queue = new Queue<int>();
        queue.Enqueue(start);
        _reach[start] = true;
        while (queue.Count > 0)
        {
            int c = queue.Dequeue();
            var (x, z) = XZ(c);
            foreach (var (dx, dz) in new[] { (1, 0), (-1, 0), (0, 1), (0, -1) })
            {
                int nx = x + dx, nz = z + dz;
                if (!InBounds(nx, nz)) continue;
                int n = Idx(nx, nz);
                // Cells already reached or not drivable are never queued, so each cell is visited
                // at most once.
                if (_reach[n] || !Paths.Drivable(n)) continue;
                // under a crossing, traffic only runs along z
                if ((Under[c] == 0 && Under[n] == 0) || dx == 0)
                {
                    _reach[n] = true;
                    queue.Enqueue(n);
                }
            }
        }
        return _reach;
    }

    /// <summary>
    /// The requested style always comes first, so ProcessCheckIn tries it before any fallback.
    /// Tent, caravan and motorhome have no fallback.
    /// </summary>
    private static Accommodation[] Alternatives(Accommodation a) => a switch
    {
        Accommodation.Glamping => new[] { Accommodation.Glamping, Accommodation.Bungalow },
        Accommodation.Bungalow => new[] { Accommodation.Bungalow, Accommodation.Glamping, Accommodation.Hotel },
        Accommodation.Hotel => new[] { Accommodation.Hotel, Accommodation.Bungalow },
        _ => new[] { a },
    };

    /// <summary>
    /// The income category passed to Eco.Earn when the stay is charged.
    /// </summary>
    private static string LodgingCategory(BuildKind k) => k switch
    {
        BuildKind.TentPitch or BuildKind.TouringPitch or BuildKind.DeluxePitch => Loc.N("Pitch fees"),
        BuildKind.Hotel => Loc.N("Hotel rooms"),
        _ => Loc.N("Lodging"),
    };

    /// <summary>Picks the best free, reachable and affordable unit for the party
    /// and charges for the stay; turns the party away when there is none.</summary>
    public bool ProcessCheckIn(Party p)
    {
        if (HeldForGroup(p))
        {
            TurnAway(p, 1);
            return false;
        }
        var reach = RoadReach();
        // Class tolerance is scaled by trait: cheapskate 0.8, big spender 1.4, both 1.12. Comped
        // parties pay nothing, and booked parties are exempt from surge pricing.
        float tol = Tribes.ClassPriceTolerance[(int)p.Class] * (p.Leader.Has(Trait.Cheapskate) ? 0.8f : 1f)
            * (p.Leader.Has(Trait.BigSpender) ? 1.4f : 1f) * SeasonPriceTol * PriceTolMul;
        float priceMul = p.Comped ? 0f : p.PriceMul * (p.BookingId != 0 ? 1f : SurgeMul);
        bool anyKind = false, anyFree = false, unreachable = false, tooPricey = false;
        LodgingUnit? best = null;
        Accommodation bestAcc = p.Acc;
        float bestScore = float.MinValue;
        float bestPrice = 0f;
        bool posh = p.Class >= SocialClass.GolfClub;

        foreach (var acc in Alternatives(p.Acc))
        {
            foreach (var st in Structures)
            {
                if (!st.Def.IsLodging || st.Removed || Array.IndexOf(st.Def.Accepts, acc) < 0) continue;
                anyKind = true;
                // The nightly price is the current set price times the party multiplier. The
                // ceiling is the building's base price * tol * 1.3, so base 20 with tol 1 rejects
                // any price above 26.
                float price = Eco.PriceOf(st.Def.Kind) * priceMul;
                float limit = st.Def.Price * tol * 1.3f;
                foreach (var u in st.Units)
                {
                    if (!u.Free) continue;
                    anyFree = true;
                    // On-foot parties skip the road check; drivers need the unit's access cell
                    // reached by the last RoadReach.
                    if (!p.OnFoot && (u.AccessCell < 0 || !reach[u.AccessCell]))
                    {
                        unreachable = true;
                        continue;
                    }
                    if (price > limit || price * p.Nights > p.Wallet * 0.85f)
                    {
                        tooPricey = true;
                        continue;
                    }
                    int cell = CellAtClamped(u.Door);
                    // Example: beauty 5 gives +7; noise 40 with NoiseTol 50 gives -5; 45 units
                    // from the door gives -1; price equal to base for a non-posh party gives -2.5.
                    // That totals -1.5 plus 0 to 1.5 of randomness. Deluxe pitches then get +4 for
                    // posh parties and -1 for others, and tent parties lose 1.5 on touring
                    // pitches.
                    float score = BeautyAt(cell) * 1.4f
                        - NoiseMap[cell] * (1f - p.Leader.NoiseTol / 100f) * 0.25f
                        - MathUtil.FlatDist(u.Door, Reception!.Door) / 45f
                        - price / MathF.Max(1f, st.Def.Price) * (posh ? 0.5f : 2.5f)
                        + Rng.Range(0f, 1.5f);
                    if (st.Def.Kind == BuildKind.DeluxePitch) score += posh ? 4 : -1;
                    if (p.Acc == Accommodation.Tent && st.Def.Kind == BuildKind.TouringPitch) score -= 1.5f;
                    if (score > bestScore)
                    {
                        bestScore = score;
                        best = u;
                        bestAcc = acc;
                        bestPrice = price;
                    }
                }
            }
            // Stops at the first style that produced any candidate. A better-scoring unit of a
            // fallback style never beats the requested one.
            if (best != null) break;
        }

        if (best == null)
        {
            // The flags accumulate over every style tried. No accepting building gives 0, no free
            // unit gives 1, and only unreachable units with none too pricey gives 2. Anything
            // else, including a mix of unreachable and too pricey units, gives 3.
            TurnAway(p, !anyKind ? 0 : !anyFree ? 1 : unreachable && !tooPricey ? 2 : 3);
            return false;
        }
        // The party takes on the style it was actually given, so SetupSpot below follows the new
        // style.
        if (bestAcc != p.Acc) p.Acc = bestAcc;
        p.Unit = best;
        best.Occupant = p;
        p.Home = best.Door;
        p.Chair = best.Chair;
        p.HomeYaw = best.Yaw;
        p.SetupSpot = p.Acc switch
        {
            Accommodation.Tent => best.Tent,
            Accommodation.Caravan => best.Caravan,
            Accommodation.Motorhome => best.Rv,
            _ => best.Door,
        };

        // The whole stay is charged at check-in, and the 85% wallet check keeps the wallet
        // positive. Comped stays cost 0 and show no money text.
        float fee = bestPrice * p.Nights;
        p.Wallet -= fee;
        p.PitchFees = fee;
        Eco.Earn(fee, LodgingCategory(best.Owner.Def.Kind));
        best.Owner.RevenueToday += fee;
        best.Owner.RevenueTotal += fee;
        best.Owner.UsesTotal++;
        Stats.GuestsWelcomed += p.Members.Count;
        if (fee > 0f)
            Float(Reception!.Door + Vector3.Up * 3f, "+" + MathUtil.MoneyExact(fee), new Color(0.55f, 1f, 0.45f, 1f));

        // Compares the price with what this party tolerates. Base 20 and tol 1 make a price of 14
        // a bargain (0.7) and 23 pricey (1.15). Only walk-up, paying parties react.
        float ratio = bestPrice / MathF.Max(1f, best.Owner.Def.Price * tol);
        if (!p.Comped && p.BookingId == 0)
        {
            if (ratio < 0.75f) p.Leader.Think(ThoughtKind.PitchBargain, MathUtil.MoneyExact(bestPrice), 150f, true);
            else if (ratio > 1.1f) p.Leader.Think(ThoughtKind.PitchPricey, MathUtil.MoneyExact(bestPrice), 150f, true);
        }
        if (!p.Comped && p.BookingId == 0 && SurgeMul > 1f && Rng.Chance(0.3f))
            p.Leader.Think(ThoughtKind.SurgePrice, null, 3000f, true);
        p.Leader.Think(ThoughtKind.CheckIn, null, 150f, true);
        NoteBooked(p, true);
        return true;
    }

    /// <summary>Sends a party away; reason 0 no such lodging, 1 full,
    /// 2 nothing reachable by road, 3 too expensive.</summary>
    private void TurnAway(Party p, int reason)
    {
        // Stats and NoteBooked are updated on every refusal. The message is limited to one per
        // accommodation style per 45 units of SimTime.
        p.TurnedAway = true;
        NoteBooked(p, false);
        Stats.TurnedAway[p.Acc] = (Stats.TurnedAway.TryGetValue(p.Acc, out int count) ? count : 0) + 1;
        Stats.TurnedAwayToday++;
        if (_turnAwayMsg.TryGetValue(p.Acc, out float last) && SimTime - last < 45f) return;
        _turnAwayMsg[p.Acc] = SimTime;
        string acc = Loc.T(Party.AccName(p.Acc));
        string msg = reason switch
        {
            0 => Loc.F("{0} turned up with a {1} and nowhere to put it. They left, sulking. {2}", new object[] { p.Title, acc, Hint(p.Acc) }),
            1 => Loc.F("Fully booked! {0} drove off to the campsite down the road. (It has a waterslide. We don't talk about it.)", new object[] { p.Title }),
            2 => Loc.F("{0} wanted a {1} spot, but none of your free ones can be reached by road. Connect them up!", new object[] { p.Title, acc }),
            _ => Loc.F("{0} saw your prices, laughed, then cried, then left. Maybe lower the {1} price?", new object[] { p.Title, acc }),
        };
        Post(msg, MsgKind.Bad, Reception!.Door, p);
    }

    private static string Hint(Accommodation a) => a switch
    {
        Accommodation.Tent => Loc.T("Build tent pitches!"),
        Accommodation.Caravan or Accommodation.Motorhome => Loc.T("Build touring pitches!"),
        Accommodation.Glamping => Loc.T("Safari lodges would fix that."),
        Accommodation.Bungalow => Loc.T("Build a bungalow!"),
        Accommodation.Hotel => Loc.T("A hotel, perhaps? (Fancy.)"),
        _ => "",
    };

    public void FinishParty(Party p)
    {
        // Turned-away and empty parties leave no review. Four stars or more posts as good, two or
        // fewer as bad, and the rest as a plain review.
        if (p.TurnedAway || p.Members.Count == 0) return;
        var review = ReviewBook.Compose(this, p);
        Reviews.Add(review);
        string stars = MathUtil.Stars(review.Stars);
        string author = review.Influencer
            ? Loc.F("{0} (influencer, {1}k followers)", new object[] { review.Author, review.Followers / 1000 })
            : review.Author;
        var kind = review.Stars >= 4 ? MsgKind.Good : review.Stars <= 2 ? MsgKind.Bad : MsgKind.Review;
        Post(Loc.F("{0} \"{1}\" - {2} on Pitch & Moan", new object[] { stars, Loc.T(review.Title), author }), kind, null, review);
    }

    private int _ambientCount;

    private static readonly VehicleKind[] TrafficKinds = new[] { VehicleKind.Hatchback, VehicleKind.Estate, VehicleKind.Van, VehicleKind.Pickup, VehicleKind.Banger, VehicleKind.Sports, VehicleKind.Bus };
    private static readonly Color[] Paints = { new("C23B3B"), new("2F6DA8"), new("E8E8E8"), new("2B2B2B"), new("8C9198"), new("3F7F4F"), new("E3C449"), new("6E4B2A") };

    // stats of the week just ended, for the rundown board
    public const int SeasonLength = 7;
    private int _ssGuests;
    private int _ssReviews;
    private float _ssHappySum;
    private int _ssHappyN;
    public const float TunnelDepth = 3.4f;

    // ------------ lifecycle ------------

    /// <summary>Removes a party from the camp: frees its unit and removes its
    /// guests and vehicles.</summary>
    public void RemoveParty(Party p)
    {
        // The Gone state makes repeated calls harmless. The unit is cleared only if this party
        // still occupies it, and guests' current actions are interrupted before they are removed.
        if (p.State == PartyState.Gone) return;
        p.State = PartyState.Gone;
        ReleaseBay(p);
        if (p.Unit != null && p.Unit.Occupant == p) p.Unit.Occupant = null;
        foreach (var g in p.Members)
        {
            g.Interrupt(null);
            RemoveGuest(g);
        }
        if (p.Car != null && p.Car.State != VState.Gone) RemoveVehicle(p.Car);
        if (p.Caravan != null && p.Caravan.State != VState.Gone) RemoveVehicle(p.Caravan);
        Parties.Remove(p);
    }

    /// <summary>Footprint cells: W across x, D along z; rotation swaps them.</summary>
    public static (int w, int d) Footprint(BuildDef d, int rot) => rot % 2 == 1 ? (d.D, d.W) : (d.W, d.D);

    /// <summary>Open ground that can be built on: buildable terrain, not blocked,
    /// no feature on it.</summary>
    public bool IsBuildableTerrain(int idx) =>
        Ter[idx] is Terrain.Grass or Terrain.Sand && !Blocked[idx] && FeatureAt[idx] < 0;

    /// <summary>The cells just outside a footprint's front edge (its back edge
    /// when <paramref name="back"/> is set), one per unit of width.</summary>
    public List<int> FrontCellsFor(BuildDef d, int x, int z, int rot, bool back = false)
    {
        // The footprint centre is placed in world units from the rotated size. One point per
        // unrotated column sits half a cell past the front edge, mirrored for the back edge, then
        // rotated and mapped to a cell. With W 2 and D 3, the local points are x ±1.5 and z 6.
        // Off-map points are dropped, so the list can be shorter than W.
        var (w, dd) = Footprint(d, rot);
        var pos = new Vector3((x + w * 0.5f) * Cell, 0, (z + dd * 0.5f) * Cell);
        float yaw = Structure.YawOfRot(rot);
        var cells = new List<int>();
        for (int ix = 0; ix < d.W; ix++)
        {
            var local = new Vector3((ix + 0.5f - d.W * 0.5f) * Cell, 0,
                (d.D * 0.5f + 0.5f) * Cell * (back ? -1 : 1));
            var p = pos + Structure.RotY(local, yaw);
            int c = CellAt(p);
            if (c >= 0) cells.Add(c);
        }
        return cells;
    }

    /// <summary>A cell gives road contact when its surface is road.</summary>
    public bool GivesRoadContact(int cell) => Surf[cell] == Surface.Road;

    /// <summary>
    /// Produces one entry per checked edge: the front edge for buildings that need a road and for
    /// underpasses, plus the back edge for underpasses. Other buildings get an empty list. Each
    /// entry holds its cells and whether any of them is road.
    /// </summary>
    public List<RoadContact> RoadContactsFor(BuildDef d, int x, int z, int rot)
    {
        var list = new List<RoadContact>();
        void Edge(bool back)
        {
            var cells = FrontCellsFor(d, x, z, rot, back)!;
            list.Add(new RoadContact(cells, back, cells.Exists(GivesRoadContact)));
        }

        if (d.NeedsRoad || d.Kind == BuildKind.Underpass) Edge(false);
        if (d.Kind == BuildKind.Underpass) Edge(true);
        return list;
    }
}
