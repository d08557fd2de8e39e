/*
 * Carries one booked group through a state machine. Update runs it each tick and OnHour once an
 * hour, taking it through Arriving, CheckIn, ToPitch, Setup, Staying, PackUp, Boarding and
 * Departing. Evaluate turns met expectations, price against pitch quality, and nearby tribes into
 * three biases that sum to StayBias, and posts first-look thoughts to the members. While staying,
 * a long spell of low average happiness starts an early pack-up; otherwise the departure day and
 * hour do. Save collapses passing states into ones that can resume, and Load rebuilds the party
 * and reclaims its unit. ResumeAfterLoad must then run once the world is assembled, to hand the
 * guests new tasks.
 */
using System;
using System.Collections.Generic;
using Godot;
using System.Text.Json.Nodes;
using CampingManager.Core;
using CampingManager.Content;
using static CampingManager.Loc;

namespace CampingManager.Sim;

/// <summary>
/// A booking. From the moment it's made until the gate is shut behind them, this is the unit
/// that makes money, makes mess and makes or breaks your reputation.
/// </summary>
public sealed class Party
{
    /// <summary>
    /// Members[0] is the leader; Evaluate, Title and the check-in code index into this list
    /// directly, so a party is assumed to have at least one member, and Load returns null when none
    /// load.
    /// </summary>
    public readonly List<Guest> Members = new();
    /// <summary>
    /// Names of unmet expectations, cleared and rebuilt on each Evaluate; its first entry feeds the
    /// leader's missing-amenity thought.
    /// </summary>
    public readonly List<string> Missing = new();
    /// <summary>
    /// Distinct tribe names of annoying parties within 16 units, rebuilt on each Evaluate; the
    /// first entry names the clash in thoughts.
    /// </summary>
    public readonly List<string> Clashes = new();
    public int Id;
    /// <summary>
    /// World used by the methods that take no world argument, such as OnReachedReception,
    /// BeginSetup, UpdateSetup, BeginBoarding, BoardBus and ResumeAfterLoad, so it must be set
    /// before any of them runs.
    /// </summary>
    public World W;

    // --- who and why ---
    public string Surname;
    public TribeDef Tribe;
    public SocialClass Class;
    public GroupKind Group;
    public Accommodation Acc;
    /// <summary>
    /// Divides PitchFees in Evaluate to get the nightly rate; zero nights gives a rate of 0.
    /// </summary>
    public int Nights;
    public int ArrivalDay;
    /// <summary>
    /// OnHour packs up once the clock passes this day, or reaches it at or after DepartHour
    /// truncated to a whole hour.
    /// </summary>
    public int DepartDay;
    public float DepartHour;

    // --- how they experience the place ---
    public float PriceMul = 1f;

    // --- what they've spent and will be happy to spend with us ---
    public float Wallet;
    public float Spent;
    /// <summary>
    /// Total fees for the stay; Evaluate divides it by Nights to compare with the unit's list
    /// price.
    /// </summary>
    public float PitchFees;
    public int Meals;

    // --- where they are ---
    public LodgingUnit Unit;
    /// <summary>
    /// A null Car means the party travels on foot; Load forces OnFoot and drops the caravan when no
    /// car was saved.
    /// </summary>
    public Vehicle Car;
    public Vehicle Caravan;
    /// <summary>
    /// Walking parties finish the Arriving, ToPitch and Departing legs by waiting for every member
    /// to go idle, instead of following the vehicle.
    /// </summary>
    public bool OnFoot;
    public bool FromWest;        // arrived from the west
    public bool ForwardParked;
    public ParkingBay Bay;

    // --- state ---
    public float SetupProgress;
    /// <summary>
    /// Seconds for one adult to pitch; BeginSetup redraws it per accommodation, and packing up
    /// takes 70% of it.
    /// </summary>
    public float SetupTime = 20f;
    public PartyState State;
    /// <summary>
    /// Reset by SetState; the arrival, check-in, walking and departure timeouts all measure from
    /// it.
    /// </summary>
    public float StateTime;
    public Vector3 Home;
    public Vector3 Chair;
    public Vector3 SetupSpot;    // car / caravan / motorhome parking point
    public float HomeYaw;        // which way the tent faces
    public float QuietUntil, BbqUntil, LaundryUntil;
    /// <summary>
    /// TurnedAway is set when check-in finds no unit and changes the Departing label.
    /// </summary>
    public bool LeavingEarly, TurnedAway;
    /// <summary>
    /// Splits Boarding for bus travellers into walking to the stop and waiting there; SaveAs keeps
    /// Boarding only when this is set.
    /// </summary>
    public bool AtBusStop;
    public float SpawnTime;

    // --- peacefulness ---
    public float ExpectBias;
    public float ValueBias;
    public float NeighbourBias;
    public int ExpectMet, ExpectTotal;
    /// <summary>
    /// False until the first Evaluate; that first pass notes missing amenities in the stats and
    /// posts the opening thoughts.
    /// </summary>
    public bool Evaluated;

    // --- decorations ---
    public bool Flag, Flamingo, Gnome, FairyLights, Windbreak, Awning;
    public Color TentColor;
    public int TentStyle;
    public int BookingId;
    public bool Comped;          // no fee

    /// <summary>
    /// Set once ProcessCheckIn has run, splitting UpdateCheckIn into the desk phase and the
    /// back-to-the-car phase.
    /// </summary>
    private bool _checkedIn;
    /// <summary>
    /// Result of ProcessCheckIn; decides between heading to the pitch and being turned away.
    /// </summary>
    private bool _assigned;
    /// <summary>
    /// Seconds of unhappiness while staying; it grows at full speed below happiness 18 and decays
    /// at half speed otherwise, and passing 70 starts an early leave.
    /// </summary>
    private float _unhappyTime;
    /// <summary>
    /// Times boarding and the bus wait; reset when the party reaches the stop.
    /// </summary>
    private float _boardTimer;

    public float StayBias => ExpectBias + ValueBias + NeighbourBias;

    /// <summary>
    /// The heart of it: recompute how kindly this party is looking on the place right now,
    /// and whether they're still speaking to their neighbours.
    /// </summary>
    public void Evaluate(World w)
    {
        // Only Setup and Staying parties are scored; UpdateSetup sets Staying before calling here
        // so the guard passes.
        if (State is not (PartyState.Staying or PartyState.Setup)) return;
        bool first = !Evaluated;
        Evaluated = true;
        // Which of their expectations does the place meet?
        Missing.Clear();
        // Each expectation is tested once; failures go into Missing by name.
        var all = Expectations.For(w, this);
        ExpectTotal = all.Count;
        ExpectMet = 0;
        foreach (var e in all)
            if (e.Met(w, this)) ExpectMet++;
            else Missing.Add(e.Name);

        // Fewer met expectations means a poorer impression, whatever you charged.
        float frac = ExpectTotal == 0 ? 0.6f : (float)ExpectMet / ExpectTotal;
        // No expectations met gives -3 and all met gives 10; a party with no expectations at all
        // uses 0.6, giving 4.8.
        ExpectBias = -3f + 13f * frac;

        // For example, 60 in fees over 3 nights is 20 a night; against a unit price of 25 that
        // makes rel 0.8.
        float perNight = Nights > 0 ? PitchFees / Nights : 0;
        // With no unit or owner the price defaults to 1, and Math.Max keeps the divisor at 1 or
        // more.
        float price = Unit?.Owner?.Def.Price ?? 1f;
        float rel = Comped ? 0f : perNight / Math.Max(1f, price);
        float quality = w.QualityAt(Home);
        // Quality 0.5 with rel 0.8 gives (0.5 - 0.28) * 16 = 3.52, inside the -7 to 6 clamp;
        // comped parties are judged on quality alone.
        ValueBias = Math.Clamp((quality - 0.35f * rel) * 16f, -7f, 6f);

        // Neighbours
        Clashes.Clear();
        int hostile = 0, kindred = 0;
        // Squared 16-unit radius, compared against squared flat distance to avoid a square root.
        float r2 = 16f * 16f;
        foreach (var p in w.Parties)
        {
            // Skips this party, parties without a unit, and any not set up, staying or packing up.
            if (p == this || p.Unit == null || p.State is not (PartyState.Setup or PartyState.Staying or PartyState.PackUp)) continue;
            if (MathUtil.FlatDistSq(p.Home, Home) > r2) continue;
            // A party counts as hostile when Annoys holds, and as kindred only when it shares the
            // tribe and does not annoy, so a tribe that annoys its own kind counts as hostile.
            if (Expectations.Annoys(p.Tribe.Id, Tribe.Id))
            {
                hostile++;
                if (!Clashes.Contains(p.Tribe.Name)) Clashes.Add(p.Tribe.Name);
            }
            else if (p.Tribe.Id == Tribe.Id) kindred++;
        }
        // Each hostile neighbour costs 4.5, capped at 12, which is reached from three; each
        // kindred one adds 2, capped at 4. Two hostile and one kindred give -9 + 2 = -7.
        NeighbourBias = -Math.Min(12f, hostile * 4.5f) + Math.Min(4f, kindred * 2f);

        // Shame tracking: note what was missing on first look.
        if (first) w.Stats.NoteMissing(Missing);

        // Later evaluations post no opening thoughts; half the time they remind a random member of
        // a clash, with a longer 900 value.
        if (!first)
        {
            if (hostile > 0 && w.Rng.Chance(0.5f))
                w.Rng.Pick(Members).Think(ThoughtKind.NeighbourClash, Expectations.InSentence(Clashes[0]), 900f, true);
            return;
        }

        // First look: the leader reacts to amenities and value, and the last member, who is the
        // leader in a party of one, reacts to the neighbours.
        Guest leader = Leader;
        if (Missing.Count > 0)
            leader.Think(ThoughtKind.MissingAmenity, T(Missing[0]), 1f, true);
        else if (ExpectTotal > 0)
            leader.Think(ThoughtKind.AllExpected, null, 1f, true);
        if (Comped) leader.Think(ThoughtKind.Comped, null, 1f, false);
        else if (ValueBias < -3.5f) leader.Think(ThoughtKind.PoorValue, MathUtil.MoneyExact(perNight), 1f, false);
        else if (ValueBias > 3f) leader.Think(ThoughtKind.GreatValue, MathUtil.MoneyExact(perNight), 1f, false);
        if (hostile > 0)
            Members[^1].Think(ThoughtKind.NeighbourClash, Expectations.InSentence(Clashes[0]), 1f, true);
        else if (kindred > 0)
            Members[^1].Think(ThoughtKind.KindredSpirits, null, 1f, true);
    }

    public Guest Leader => Members[0];
    public bool HasKids
    {
        get
        {
            foreach (var g in Members) if (g.Child) return true;
            return false;
        }
    }
    public int Adults
    {
        get
        {
            int n = 0;
            foreach (var g in Members) if (!g.Child) n++;
            return n;
        }
    }

    /// <summary>
    /// Friends and any other kind fall through to the gang label.
    /// </summary>
    public string GroupLabel => Group switch
    {
        GroupKind.Solo => T("solo traveller"),
        GroupKind.Couple => T("couple"),
        GroupKind.Family => F("family of {0}", Members.Count),
        _ => F("gang of {0}", Members.Count),
    };

    /// <summary>
    /// A party of one shows the leader's name; only Friends get "Gang", and every other group,
    /// couples included, is titled a family.
    /// </summary>
    public string Title => Members.Count == 1 ? Leader.Name :
        Group == GroupKind.Friends ? F("The {0} Gang", Surname) : F("The {0} Family", Surname);

    public float AverageHappiness
    {
        get
        {
            // An empty party reports 0 instead of dividing by zero.
            if (Members.Count == 0) return 0;
            float s = 0;
            foreach (var g in Members) s += g.Happiness;
            return s / Members.Count;
        }
    }

    public string StateLabel => State switch
    {
        PartyState.Arriving => OnFoot ? T("Walking in") : T("Driving in"),
        PartyState.CheckIn => T("Checking in"),
        PartyState.ToPitch => T("Heading to the pitch"),
        PartyState.Setup => Acc == Accommodation.Tent ? T("Pitching the tent") : T("Settling in"),
        PartyState.Staying => T("On holiday"),
        PartyState.PackUp => T("Packing up"),
        PartyState.Boarding => T("Loading the car"),
        PartyState.Departing => TurnedAway ? T("Turned away") : T("Leaving"),
        _ => T("Gone"),
    };

    /// <summary>
    /// Glamping is named as a safari lodge, and unknown values fall back to the enum's own name.
    /// </summary>
    public static string AccName(Accommodation a) => a switch
    {
        Accommodation.Tent => N("tent"),
        Accommodation.Caravan => N("caravan"),
        Accommodation.Motorhome => N("motorhome"),
        Accommodation.Glamping => N("safari lodge"),
        Accommodation.Bungalow => N("bungalow"),
        Accommodation.Hotel => N("hotel room"),
        _ => a.ToString(),
    };
    /// <summary>
    /// AccName's key passed through Loc.T.
    /// </summary>
    public static string AccLabel(Accommodation a) => Loc.T(AccName(a));

    // --- arrival legs -------------------------------------------------------------------------

    private void SetState(PartyState s) { State = s; StateTime = 0; }

    /// <summary>
    /// Per-tick driver: dt is added to StateTime, then the current state's handler runs; states
    /// with no case do nothing here.
    /// </summary>
    public void Update(World w, float dt)
    {
        StateTime += dt;
        switch (State)
        {
            case PartyState.Arriving:
                // Walkers reach reception once every member is idle; drivers normally get there
                // through an external call to OnReachedReception.
                if (OnFoot)
                {
                    if (AllIdle()) OnReachedReception();
                }
                else if (Car != null && StateTime > 3f && Car.State == VState.Waiting && Car.Speed < 0.1f && InReceptionQueue(w))
                {
                    // Stuck in the queue behind a blocking car: give up the bay and walk in.
                    if (Car.BlockedBy(w) != null)
                    {
                        // Only after parking in the queue near the door for over 3 s, nearly
                        // stopped, and blocked by another car: the bay is released and the party
                        // checks in from where the car stands.
                        w.ReleaseBay(this);
                        Car.Stop();
                        OnReachedReception();
                        return;
                    }
                }
                break;

            case PartyState.CheckIn:
                UpdateCheckIn(w);
                break;

            case PartyState.ToPitch:
                if (OnFoot)
                {
                    // The 60 s limit keeps one stuck walker from holding up setup; driving parties
                    // leave ToPitch through OnParked instead.
                    if (AllIdle() || StateTime > 60f) BeginSetup();
                }
                break;

            case PartyState.Setup:
                UpdateSetup(dt);
                break;

            case PartyState.Staying:
                UpdateStaying(w, dt);
                break;

            case PartyState.PackUp:
                // With SetupTime 30 and two adults (factor 1.3), packing takes 21 / 1.3, about 16
                // s.
                SetupProgress -= dt / (SetupTime * 0.7f) * HelperFactor();
                if (SetupProgress <= 0f) { SetupProgress = 0; BeginBoarding(); }
                break;

            case PartyState.Boarding:
                UpdateBoarding(w, dt);
                break;

            case PartyState.Departing:
                // Walkers are removed once all are idle or after 90 s; driving parties are not
                // removed by this method.
                if (OnFoot && (AllIdle() || StateTime > 90f)) w.RemoveParty(this);
                break;
        }
    }

    /// <summary>On the road close to the reception door.</summary>
    private bool InReceptionQueue(World w)
    {
        // CellAt returns a negative index off the grid, so that is checked before reading Surf.
        int c = w.CellAt(Car.Pos);
        return c >= 0 && w.Surf[c] == Surface.Road && MathUtil.FlatDist(Car.Pos, w.Reception.Door) < 30f;
    }

    private bool AllIdle()
    {
        foreach (var g in Members) if (!g.Idle) return false;
        return true;
    }
    private float HelperFactor()
    {
        // One adult gives 1.0, two give 1.3, three or more 1.6; a party of only children works at
        // 0.7.
        return 0.7f + 0.3f * MathF.Min(3, Adults);
    }

    /// <summary>Walked (or driven over) the last bit of road and reached the desk.</summary>
    public void OnReachedReception()
    {
        // CheckIn is set first so StateTime counts desk time from here.
        SetState(PartyState.CheckIn);
        var rec = W.Reception;
        var lead = Leader;
        if (Car != null)
        {
            // Out into the reception bay.
            lead.InVehicle = null;
            // The leader leaves the car at door point 0, turned a quarter-turn from the car, and
            // is made visible.
            lead.Pos = Car.DoorPoint(0);
            lead.Yaw = Car.Yaw + MathF.PI / 2f;
            lead.Visible = true;
        }
        lead.Interrupt(GuestAI.CheckIn(lead, rec));
        // Members still inside the car stay there; the rest wait at a random spot beside the
        // reception door.
        foreach (var g in Members)
            if (g != lead && g.InVehicle == null)
                g.Interrupt(GuestAI.WalkTo(g, rec.Door + new Vector3(W.Rng.Range(-3f, -1.5f), 0, W.Rng.Range(-2.5f, 2.5f)), N("Waiting outside the reception"), Carry.None));
    }

    private void UpdateCheckIn(World w)
    {
        // Second phase: only driving parties act here, and they wait for the leader to climb back
        // in.
        if (_checkedIn)
        {
            // Waiting for the leader to climb back into the car.
            if (Car == null) return;
            // Waits for the leader to board, but after 30 s puts them into the car anyway.
            if (Leader.InVehicle == null && StateTime < 30f) return;
            Leader.InVehicle = Car; Leader.Visible = false;
            if (_assigned)
            {
                // Assigned parties drive on to their unit; others leave by road as turned away.
                w.PlanToUnit(this);
                SetState(PartyState.ToPitch);
            }
            else
            {
                TurnedAway = true;
                w.PlanDeparture(this, false);
                SetState(PartyState.Departing);
            }
            return;
        }

        // The desk visit ends once the leader is idle after more than 1 s, or after 45 s
        // regardless.
        if ((Leader.Idle && StateTime > 1f) || StateTime > 45f)
        {
            _checkedIn = true;
            // The _checkedIn flag set just above ensures ProcessCheckIn runs only once.
            _assigned = w.ProcessCheckIn(this);
            if (Car != null)
            {
                // Drivers only re-board here; the next ticks decide between pitch and departure.
                Leader.Interrupt(GuestAI.BoardVehicle(Leader, Car, 0));
            }
            else if (_assigned)
            {
                // Walkers head straight to SetupSpot, spread up to 1.5 units each way; adults
                // carry backpacks and children carry nothing.
                foreach (var g in Members)
                    g.Interrupt(GuestAI.WalkTo(g, SetupSpot + new Vector3(w.Rng.Range(-1.5f, 1.5f), 0, w.Rng.Range(-1.5f, 1.5f)),
                        N("Walking to the pitch"), g.Child ? Carry.None : Carry.Backpack));
                SetState(PartyState.ToPitch);
            }
            else
            {
                TurnedAway = true;
                // Picks one of the two walk-off points at random, shared by the whole party.
                var dest = w.WalkOffPoint(w.Rng.Chance(0.5f));
                foreach (var g in Members) g.Interrupt(GuestAI.WalkTo(g, dest, N("Leaving in a huff"), Carry.Backpack));
                SetState(PartyState.Departing);
            }
        }
    }

    public void OnParked()
    {
        // Called when the car reaches the pitch; a car-less party ignores the call.
        if (Car == null) return;
        Car.State = VState.Parked;
        Car.Speed = 0;
        if (Caravan != null)
        {
            // A caravan is unhitched and its position becomes the setup spot; a motorhome sets up
            // where it parked; other kinds keep the SetupSpot they had.
            Car.Unhitch();
            SetupSpot = Caravan.Pos;
        }
        else if (Acc == Accommodation.Motorhome)
        {
            SetupSpot = Car.Pos;
        }
        // Everyone climbs out.
        for (int i = 0; i < Members.Count; i++)
        {
            var g = Members[i];
            g.InVehicle = null;
            g.Pos = Car.DoorPoint(i);
            // Members step out at their own door point, even indexes facing one side and odd the
            // other.
            g.Yaw = Car.Yaw + (i % 2 == 0 ? MathF.PI / 2 : -MathF.PI / 2);
            g.Visible = true;
        }
        BeginSetup();
    }

    private void BeginSetup()
    {
        SetState(PartyState.Setup);
        SetupProgress = 0;
        var r = W.Rng;
        // A tent takes 24–40 s, or 14.4–24 s for backpackers and hikers; caravans 14–22 s,
        // motorhomes 7–11 s, and lodgings with no setup 5–8 s.
        SetupTime = Acc switch
        {
            Accommodation.Tent => r.Range(24f, 40f) * (Tribe.Id is TribeId.Backpackers or TribeId.Hikers ? 0.6f : 1f),
            Accommodation.Caravan => r.Range(14f, 22f),
            Accommodation.Motorhome => r.Range(7f, 11f),
            _ => r.Range(5f, 8f),
        };
        foreach (var g in Members) g.Interrupt(GuestAI.SetupCamp(g));
        var lead = Leader;
        switch (Acc)
        {
            case Accommodation.Tent: lead.Think(ThoughtKind.TentSetup, null, 150f, true); break;
            case Accommodation.Caravan: lead.Think(ThoughtKind.CaravanReverse, null, 150f, true); break;
            case Accommodation.Motorhome: lead.Think(ThoughtKind.RvSetup, null, 150f, true); break;
        }
    }

    private void UpdateSetup(float dt)
    {
        // Deliberately slow-ish: pitching takes a while and gives the player something to watch.
        // More adults help, up to three.
        SetupProgress += dt / SetupTime * HelperFactor();
        if (SetupProgress < 1f) return;
        // Pinned to exactly 1 so packing up always starts from full.
        SetupProgress = 1f;
        SetState(PartyState.Staying);
        // Evaluate runs after Staying is set, so its state guard lets it through.
        Evaluate(W);
        var rg = W.Rng;
        foreach (var g in Members)
        {
            // A flag, flamingo or gnome appears if any member has the matching trait.
            if (g.Has(Trait.FlagWaver)) Flag = true;
            if (g.Has(Trait.FlamingoOwner)) Flamingo = true;
            if (g.Has(Trait.GnomeCollector)) Gnome = true;
        }
        // Outdoor touches are only rolled for tents, caravans and motorhomes; awnings only for
        // caravans (75%) and motorhomes (50%).
        if (Acc is Accommodation.Tent or Accommodation.Caravan or Accommodation.Motorhome)
        {
            FairyLights = rg.Chance(Tribe.Id is TribeId.Families or TribeId.Ravers ? 0.6f : 0.2f);
            Windbreak = rg.Chance(Tribe.Id is TribeId.Retirees or TribeId.SunWorshippers ? 0.55f : 0.15f);
            Awning = (Acc == Accommodation.Caravan && rg.Chance(0.75f)) || (Acc == Accommodation.Motorhome && rg.Chance(0.5f));
        }
        // Interrupt(null) clears the setup tasks; every member gets the Arrived thought, with the
        // final flag true only for the leader.
        foreach (var g in Members) { g.Interrupt(null); g.Think(ThoughtKind.Arrived, null, 150f, g == Leader); }
        var lead = Leader;
        switch (Acc)
        {
            case Accommodation.Bungalow: lead.Think(ThoughtKind.BungalowNice, null, 150f, true); break;
            case Accommodation.Hotel: lead.Think(ThoughtKind.HotelNice, null, 150f, true); break;
            case Accommodation.Glamping: lead.Think(ThoughtKind.GlampingNice, null, 150f, true); break;
        }
    }

    private void UpdateStaying(World w, float dt)
    {
        // 40 s unhappy followed by 20 s content leaves 40 - 10 = 30 s on the count.
        if (AverageHappiness < 18f) _unhappyTime += dt; else _unhappyTime = MathF.Max(0f, _unhappyTime - dt * 0.5f);
        if (_unhappyTime > 70f)
        {
            // LeavingEarly is set before BeginPackUp so the leader gets the leaving-early thought,
            // not the normal departure one.
            LeavingEarly = true;
            string why = Loc.Pick(w.Rng, EarlyLeaveReasons);
            w.Post(Members.Count == 1 ? F("{0} is leaving early, muttering about '{1}'. Expect a stinker of a review.", Title, why)
                                      : F("{0} are leaving early, muttering about '{1}'. Expect a stinker of a review.", Title, why),
                MsgKind.Bad, Home, this);
            BeginPackUp();
        }
    }

    /// <summary>Once an hour. Reassess whether the place is doing its job.</summary>
    public void OnHour(World w, int h)
    {
        if (State != PartyState.Staying) return;
        // Re-scored every third hour, or straight away if the party has never been evaluated.
        if (h % 3 == 0 || !Evaluated) Evaluate(w);
        // With DepartHour 10.5, packing starts from hour 10 on DepartDay, or at any hour on a
        // later day.
        if (w.Clock.Day > DepartDay || (w.Clock.Day == DepartDay && h >= (int)DepartHour)) BeginPackUp();
    }

    public void BeginPackUp()
    {
        // Repeated calls, or calls from any state but Staying, are ignored.
        if (State != PartyState.Staying) return;
        SetState(PartyState.PackUp);
        foreach (var g in Members)
        {
            g.Interrupt(GuestAI.PackUp(g));
            if (g == Leader) g.Think(LeavingEarly ? ThoughtKind.LeavingAngry : ThoughtKind.Leaving, null, 150f, true);
        }
    }

    private void BeginBoarding()
    {
        SetState(PartyState.Boarding);
        _boardTimer = 0;
        // Decorations are cleared as boarding starts, so they vanish from the pitch.
        Flag = Flamingo = Gnome = FairyLights = Windbreak = Awning = false;
        if (Car != null)
        {
            for (int i = 0; i < Members.Count; i++)
            {
                var g = Members[i];
                // Each member boards through their own door index.
                g.Interrupt(GuestAI.BoardVehicle(g, Car, i));
            }
        }
        else
        {
            var stop = W.BusStopWait;
            for (int i = 0; i < Members.Count; i++)
            {
                var g = Members[i];
                // Walkers line up at the stop 1.2 units apart per member, with a little jitter.
                var dest = stop + new Vector3(-1.2f * i + W.Rng.Range(-0.3f, 0.3f), 0, W.Rng.Range(-0.4f, 0.4f));
                g.Interrupt(GuestAI.WalkTo(g, dest, N("Walking to the bus stop"), g.Child ? Carry.None : Carry.Backpack));
            }
        }
    }

    private void UpdateBoarding(World w, float dt)
    {
        _boardTimer += dt;
        if (Car != null)
        {
            bool all = true;
            foreach (var g in Members) if (g.InVehicle == null) all = false;
            // Waits up to 40 s for everyone to board, then forces all members into the car.
            if (!all && _boardTimer < 40f) return;  // give late folk time to get in
            foreach (var g in Members) { g.Interrupt(null); g.InVehicle = Car; g.Visible = false; }
            // FinishParty runs before the unit is freed and the drive out is planned.
            w.FinishParty(this);
            Unit?.Occupant = null;  // hand the pitch over now - the crew's already aboard
            w.PlanDeparture(this, true);
            SetState(PartyState.Departing);
        }
        else
        {
            if (!AtBusStop)
            {
                // Walkers count as at the stop once all are idle or after 60 s; resetting the
                // timer makes the 33 s bus wait count from here.
                if (AllIdle() || _boardTimer > 60f)
                {
                    AtBusStop = true;
                    _boardTimer = 0;
                    w.FinishParty(this);
                    Unit?.Occupant = null;
                    foreach (var g in Members) g.Interrupt(Waiting(g));
                }
            }
            else if (_boardTimer > 33f)
            {
                // Never turned up - walk the rest of the way.
                AtBusStop = false;
                // If BoardBus has not been called within 33 s at the stop, they walk off toward
                // one of two random exits.
                var dest = w.WalkOffPoint(w.Rng.Chance(0.5f));
                foreach (var g in Members) g.Interrupt(GuestAI.WalkTo(g, dest, N("Giving up on the bus and walking"), Carry.Backpack));
                SetState(PartyState.Departing);
            }
        }
    }

    /// <summary>
    /// Loc.Pick chooses one of these for the early-leave message.
    /// </summary>
    private static readonly string[] EarlyLeaveReasons = {
        "the toilet situation", "unspeakable things", "the noise, THE NOISE", "being robbed blind at the snack bar",
        "mud. So much mud.", "boredom of geological proportions", "an incident", "a crisis of the soul" };

    private static readonly string[] BusLines = {
        "Is that it? No, that's a tractor.", "The timetable says 'soon-ish'.", "I can see it! ...no, it's a hedge.", "We could've walked by now." };
    /// <summary>
    /// Endless iterator that ends only when the guest is interrupted, by BoardBus or by giving up
    /// on the bus. Each step lasts 3–6 s with a 20% chance of a selfie, and there is a 5% chance
    /// per step of saying a line.
    /// </summary>
    private static IEnumerable<Step> Waiting(Guest g)
    {
        var r = g.W.Rng;
        g.Activity = T("Waiting for the bus (it's always late)");
        while (true)
        {
            yield return Step.Act(r.Range(3f, 6f), r.Chance(0.2f) ? Anim.Selfie : Anim.Idle,
                r.Chance(0.5f) ? MathF.PI / 2 : null);
            if (r.Chance(0.05f)) g.Say(r.Pick(BusLines), 3f);
        }
    }

    /// <summary>Called when the minibus actually arrives - tears are allowed.</summary>
    public void BoardBus()
    {
        // Hides everyone and removes the party from the world in one step.
        foreach (var g in Members) { g.Interrupt(null); g.Visible = false; }
        W.RemoveParty(this);
    }

    // ==================================================================================== save

    /// The state worth saving. Movement legs resume on load (<see cref="ResumeAfterLoad"/>),
    /// the pitch work continues from <see cref="SetupProgress"/>, and a party still loading up
    /// is saved as packing up unless it's already waiting at the bus stop.
    private PartyState? SaveAs() => State switch
    {
        // Checked in with a pitch assigned: resume on the way to it.
        PartyState.CheckIn => Unit != null && Unit.Occupant == this ? PartyState.ToPitch : null,
        PartyState.ToPitch or PartyState.Setup or PartyState.Staying or PartyState.PackUp => State,
        PartyState.Boarding => AtBusStop ? PartyState.Boarding : PartyState.PackUp,
        _ => null,
    };

    internal JsonObject Save()
    {
        // A null here also covers Arriving, Departing, and CheckIn without a claimed unit.
        var s = SaveAs();
        if (s is not { } save) return null;            // caller drops the whole party
        // When the saved state differs from the live one, progress and timers are zeroed. A party
        // saved mid-boarding therefore reloads as PackUp at progress 0, and its first Update sends
        // it straight back to boarding.
        bool mid = save == State;                      // resuming exactly where we were
        var o = new JsonObject
        {
            ["id"] = Id, ["surname"] = Surname, ["tribe"] = J.E(Tribe.Id), ["class"] = J.E(Class),
            ["group"] = J.E(Group), ["acc"] = J.E(Acc), ["nights"] = Nights, ["arrivalDay"] = ArrivalDay,
            ["departDay"] = DepartDay, ["departHour"] = DepartHour, ["wallet"] = Wallet, ["spent"] = Spent,
            ["pitchFees"] = PitchFees, ["meals"] = Meals, ["onFoot"] = OnFoot, ["fromWest"] = FromWest,
            ["forwardParked"] = ForwardParked, ["setupProgress"] = mid ? SetupProgress : 0f, ["setupTime"] = SetupTime,
            ["state"] = J.E(save), ["stateTime"] = mid ? StateTime : 0f,
            ["home"] = J.V(Home), ["chair"] = J.V(Chair), ["setupSpot"] = J.V(SetupSpot), ["homeYaw"] = HomeYaw,
            ["quietUntil"] = QuietUntil, ["bbqUntil"] = BbqUntil, ["laundryUntil"] = LaundryUntil,
            ["leavingEarly"] = LeavingEarly, ["atBusStop"] = AtBusStop, ["spawnTime"] = SpawnTime,
            ["flag"] = Flag, ["flamingo"] = Flamingo, ["gnome"] = Gnome, ["fairyLights"] = FairyLights,
            ["windbreak"] = Windbreak, ["awning"] = Awning, ["tentColor"] = J.C(TentColor), ["tentStyle"] = TentStyle,
            ["checkedIn"] = _checkedIn, ["assigned"] = _assigned, ["unhappyTime"] = _unhappyTime,
            ["boardTimer"] = mid ? _boardTimer : 0f,
            ["members"] = J.List(Members, m => m.Save()),
            ["booking"] = BookingId, ["priceMul"] = PriceMul, ["comped"] = Comped,
            ["evaluated"] = Evaluated, ["expectBias"] = ExpectBias, ["valueBias"] = ValueBias,
            ["neighbourBias"] = NeighbourBias, ["expectMet"] = ExpectMet, ["expectTotal"] = ExpectTotal,
            ["missing"] = J.List(Missing, m => (JsonNode)m), ["clashes"] = J.List(Clashes, c => (JsonNode)c),
        };
        // Saved only while this party still occupies the unit; after boarding the occupant is
        // cleared, so no unit is written.
        if (Unit != null && Unit.Occupant == this) o["unit"] = new JsonArray(Unit.Owner.Id, Unit.Index);
        if (Car != null) o["car"] = SaveVehicle(Car);
        if (Caravan != null) o["caravan"] = SaveVehicle(Caravan);
        return o;
    }

    /// <summary>
    /// Hitch state is saved, but the car–caravan link itself is rebuilt in Load.
    /// </summary>
    private static JsonObject SaveVehicle(Vehicle v) => new JsonObject
    {
        ["id"] = v.Id, ["kind"] = J.E(v.Kind), ["paint"] = J.C(v.Paint), ["accent"] = J.C(v.Accent),
        ["style"] = v.Style, ["plate"] = v.Plate, ["pos"] = J.V(v.Pos), ["yaw"] = v.Yaw,
        ["length"] = v.Length, ["width"] = v.Width, ["hitched"] = v.Hitched,
    };

    /// <summary>Rebuild a party from a save; null when it can't be put back on its pitch.</summary>
    internal static Party Load(World w, JsonObject o)
    {
        if (o == null) return null;
        // A missing state defaults to Staying.
        var st = J.E(o, "state", PartyState.Staying);
        var p = new Party
        {
            Id = J.I(o, "id"), W = w,
            Surname = J.S(o, "surname", "Puddlesworth"),
            Tribe = Content.Tribes.Get(J.E(o, "tribe", TribeId.Families)), Class = J.E(o, "class", SocialClass.MiddleManager),
            Group = J.E(o, "group", GroupKind.Couple), Acc = J.E(o, "acc", Accommodation.Tent),
            Nights = J.I(o, "nights", 1), ArrivalDay = J.I(o, "arrivalDay", w.Clock.Day),
            DepartDay = J.I(o, "departDay", w.Clock.Day + 1), DepartHour = J.F(o, "departHour", 10),
            Wallet = J.F(o, "wallet"), Spent = J.F(o, "spent"), PitchFees = J.F(o, "pitchFees"),
            Meals = J.I(o, "meals"), OnFoot = J.B(o, "onFoot"), FromWest = J.B(o, "fromWest"), ForwardParked = J.B(o, "forwardParked"),
            SetupProgress = J.F(o, "setupProgress"), SetupTime = J.F(o, "setupTime", 20),
            State = st, StateTime = J.F(o, "stateTime"),
            Home = J.V(o, "home"), Chair = J.V(o, "chair"), SetupSpot = J.V(o, "setupSpot"), HomeYaw = J.F(o, "homeYaw"),
            QuietUntil = J.F(o, "quietUntil"), BbqUntil = J.F(o, "bbqUntil"), LaundryUntil = J.F(o, "laundryUntil"),
            LeavingEarly = J.B(o, "leavingEarly"), AtBusStop = J.B(o, "atBusStop"), SpawnTime = J.F(o, "spawnTime"),
            Flag = J.B(o, "flag"), Flamingo = J.B(o, "flamingo"), Gnome = J.B(o, "gnome"),
            FairyLights = J.B(o, "fairyLights"), Windbreak = J.B(o, "windbreak"), Awning = J.B(o, "awning"),
            TentColor = J.C(o, "tentColor", new Color("2f7d4f")), TentStyle = J.I(o, "tentStyle"),
            _checkedIn = J.B(o, "checkedIn", true), _assigned = J.B(o, "assigned", true),
            _unhappyTime = J.F(o, "unhappyTime"), _boardTimer = J.F(o, "boardTimer"),
            BookingId = J.I(o, "booking"), PriceMul = J.F(o, "priceMul", 1f), Comped = J.B(o, "comped"),
            Evaluated = J.B(o, "evaluated"), ExpectBias = J.F(o, "expectBias"), ValueBias = J.F(o, "valueBias"),
            NeighbourBias = J.F(o, "neighbourBias"), ExpectMet = J.I(o, "expectMet"), ExpectTotal = J.I(o, "expectTotal"),
        };
        // Null strings become empty so list positions survive.
        foreach (var m in J.A(o, "missing")) p.Missing.Add(J.Str(m) ?? "");
        foreach (var c in J.A(o, "clashes")) p.Clashes.Add(J.Str(c) ?? "");
        // Rejects ids of 0 or less and any state whose numeric value lies outside ToPitch through
        // Boarding, before any members are loaded.
        if (p.Id <= 0 || st is < PartyState.ToPitch or > PartyState.Boarding) return null;
        foreach (var gr in J.A(o, "members"))
            if (gr is JsonObject gm) p.Members.Add(Guest.Load(w, p, gm));
        if (p.Members.Count == 0) return null;

        // Reclaim their unit, if it's still free.
        if (o["unit"] is JsonArray ua && ua.Count == 2)
        {
            var s = w.FindStructure(J.Int(ua[0]));
            int ui = J.Int(ua[1]);
            // The unit is reclaimed only if the structure exists, the index is in range and the
            // unit is still free.
            if (s != null && ui >= 0 && ui < s.Units.Count && s.Units[ui].Free) p.Unit = s.Units[ui];
        }
        // Only a Boarding party, which SaveAs keeps only when it is at the bus stop, may load
        // without a unit.
        if (p.Unit == null && st != PartyState.Boarding) return null;
        p.Unit?.Occupant = p;

        p.Car = LoadVehicle(w, J.O(o, "car"), p);
        p.Caravan = LoadVehicle(w, J.O(o, "caravan"), p);
        // With no car the party walks, and any caravan is dropped.
        if (p.Car == null)
        {
            p.OnFoot = true;            // no car saved: they travel on foot
            p.Caravan = null;
        }
        else if (p.Caravan != null)
        {
            // Restores the two-way link between tower and trailer that SaveVehicle does not store.
            p.Car.Trailer = p.Caravan;
            p.Caravan.Tower = p.Car;
        }
        return p;
    }

    private static Vehicle LoadVehicle(World w, JsonObject o, Party owner)
    {
        // A missing object or unrecognised kind yields no vehicle.
        if (o == null || !J.TryE<VehicleKind>(J.S(o, "kind"), out var kind)) return null;
        // Loaded vehicles are always parked; a missing position falls back to the owner's
        // SetupSpot, which the party initializer has already set.
        return new Vehicle
        {
            Id = J.I(o, "id"), Kind = kind, Owner = owner, Paint = J.C(o, "paint", Colors.White), Accent = J.C(o, "accent", Colors.White),
            Style = J.I(o, "style"), Plate = J.S(o, "plate", "CAMP-001"), Pos = J.V(o, "pos", owner.SetupSpot), Yaw = J.F(o, "yaw"),
            Length = J.F(o, "length", 4.4f), Width = J.F(o, "width", 1.8f), Hitched = J.B(o, "hitched"),
            State = VState.Parked,
        };
    }

    /// Called once the loaded world is fully assembled: movement states need a path again.
    internal void ResumeAfterLoad()
    {
        var r = W.Rng;
        switch (State)
        {
            case PartyState.ToPitch:
                // Driving parties are placed straight at their unit rather than routed again.
                if (Car != null) { W.SnapToUnit(this); break; }   // drove to the pitch - don't re-walk the avenue
                foreach (var g in Members) g.Interrupt(GuestAI.WalkTo(g, SetupSpot + new Vector3(r.Range(-1.5f, 1.5f), 0, r.Range(-1.5f, 1.5f)),
                    N("Walking to the pitch"), g.Child ? Carry.None : Carry.Backpack));
                break;
            case PartyState.Setup:
                // Setup resumes from the loaded SetupProgress; only the guests' tasks are
                // reissued.
                foreach (var g in Members) g.Interrupt(GuestAI.SetupCamp(g));
                break;
            case PartyState.PackUp:
                foreach (var g in Members) g.Interrupt(GuestAI.PackUp(g));
                break;
            case PartyState.Boarding:
                // A Boarding party is only loaded when at the stop, so everyone goes back to
                // waiting for the bus.
                foreach (var g in Members) g.Interrupt(Waiting(g));   // at the bus stop
                break;
        }
    }
}
