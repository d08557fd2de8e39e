/*
 * Part of the World simulation that turns accepted offers into lasting state and then acts on that
 * state over time. Resolve removes an offer and, depending on its kind, books a group into
 * Bookings, schedules a gig through _gigDay, _gigQuality and _gigStage, spends or earns money, or
 * changes staff. Handlers that take the hour h then act on that state: RunGig plays the gig, and
 * BookingsHourly queues a group's arrivals in _bookedArrivals. UpdateBookedArrivals spawns those
 * arrivals, and NoteBooked and SettleBooking close the booking once it reports Done. Policies,
 * advertising, weather softening, pad landings and teleport routing read PolicySet, Advertising,
 * Structures and Research to produce multipliers and events.
 */
using System;
using System.Text.Json.Nodes;
using CampingManager.Content;
using CampingManager.Core;
using Godot;

namespace CampingManager.Sim;

public sealed partial class World
{
    // ===================== offers =====================

    public void Resolve(Offer o, int choice, bool ignored = false)
    {
        // An offer that is no longer open is ignored, so resolving the same offer twice has no
        // effect.
        if (!OpenOffers.Remove(o)) return;
        // An out-of-range choice is clamped to a valid index. For a three-choice offer, -1 becomes
        // 0 and 9 becomes 2. A choice counts as accepted whenever it is not the offer's Ignored
        // index.
        choice = Math.Clamp(choice, 0, o.Choices.Length - 1);
        if (choice != o.Ignored) OffersAccepted++;

        switch (o.Kind)
        {
            case OfferKind.GroupBooking:
                if (choice == 0)
                {
                    // o.Variant selects the group definition and is clamped into range. Every
                    // other variant lookup in this switch is clamped the same way.
                    var def = Groups[Math.Clamp(o.Variant, 0, Groups.Length - 1)];
                    // PriceMul 0.8 is copied onto each spawned party in UpdateBookedArrivals, so a
                    // booked group pays 80% of normal prices.
                    var booking = new Booking
                    {
                        Id = NextId(), Name = def.Name, Tribe = def.Tribe, Parties = o.Count, Nights = o.Nights,
                        ArriveDay = o.Target, FeePerParty = o.Amount, PriceMul = 0.8f,
                    };
                    // Each useful need is stored as a set of services together with its display
                    // name, at the same index. BookingsHourly and SettleBooking depend on this
                    // pairing.
                    foreach (var (name, services) in UsefulNeeds(def))
                    {
                        booking.Needs.Add(services);
                        booking.NeedNames.Add(name);
                    }
                    Bookings.Add(booking);
                    // Only 20 bookings are kept. A 21st drops the oldest entry at index 0, even if
                    // that booking has not been settled.
                    if (Bookings.Count > 20) Bookings.RemoveAt(0);
                    Post(Loc.F("Booked: {0}, {1} parties on day {2}. They need {3}. The 📋 window keeps track.",
                        Loc.T(booking.Name), booking.Parties, booking.ArriveDay, Join(booking.NeedNames)), MsgKind.Good, null, booking);
                }
                else if (!ignored)
                {
                    // The refusal message appears only when the player actively declined. An offer
                    // closed with ignored set stays silent.
                    Post(Loc.F("You turned down {0}. They'll try the place with the waterslide.",
                        Loc.T(Groups[Math.Clamp(o.Variant, 0, Groups.Length - 1)].Name)), MsgKind.Info, null, null);
                }
                break;

            case OfferKind.Celebrity:
                // Choice 0 brings a free (comped) celebrity and choice 1 a paying one. Any other
                // choice spawns nobody.
                if (choice < 2)
                {
                    var celeb = GenerateParty(TribeId.Glampers);
                    celeb.Class = SocialClass.OldMoney;
                    celeb.Wallet *= 3f;
                    celeb.Leader.AddTrait(Trait.Influencer);
                    celeb.Comped = choice == 0;
                    // A paying celebrity has an even chance of also becoming a serial complainer.
                    if (choice == 1 && Rng.Chance(0.5f)) celeb.Leader.AddTrait(Trait.SerialComplainer);
                    SpawnParty(celeb);
                    Fired("celeb");
                    Post(choice == 0
                        ? Loc.F("{0}, {1}, is on the way. Free of charge, under a 'secret' name.",
                            celeb.Leader.Name, Loc.T(CelebFame[Math.Clamp(o.Variant, 0, CelebFame.Length - 1)]))
                        : Loc.F("{0} is on the way and will pay full price. Their agent made a note. A long note.", celeb.Leader.Name),
                        MsgKind.Funny, null, celeb);
                }
                break;

            case OfferKind.FilmCrew:
                if (choice == 0)
                {
                    var set = FindStructure(o.Target);
                    // Filming happens only if the target structure still exists and has not been
                    // removed. Otherwise accepting pays nothing.
                    if (set is { Removed: false })
                    {
                        Eco.Earn(o.Amount, Loc.N("Filming fees"));
                        // The filmed facility is unusable for 60 units of SimTime.
                        set.DisabledUntil = SimTime + 60f;
                        foreach (var g in Guests)
                        {
                            // Distances are compared as squares to skip the square root, so the
                            // 40-unit radius is tested as under 1600.
                            if (g.Party.State == PartyState.Staying && MathUtil.FlatDistSq(g.Pos, set.Center) < 40f * 40f)
                                g.Think(ThoughtKind.FilmCrew, null, 600f, true);
                        }
                        Boost(1.12f, 4f);
                        Post(Loc.F("Lights, camera, {0}! The crew paid {1}. The advert airs soon, and a few more people will want to visit.",
                            FacilityNames.Display(set.Name), MathUtil.Money(o.Amount)), MsgKind.Money, set.Center, set);
                    }
                }
                break;

            case OfferKind.BandGig:
                if (choice < 2)
                {
                    if (choice == 1)
                    {
                        // If the good band is unaffordable, choice falls back to 0, so the cheap
                        // band is booked at no cost.
                        if (!Eco.CanAfford(o.Amount))
                        {
                            Post(Loc.F("Not enough money to book {0}. {1} will play instead.",
                                Loc.T(GoodBands[Math.Clamp(o.Variant, 0, GoodBands.Length - 1)]),
                                Loc.T(BadBands[Math.Clamp(o.Variant, 0, BadBands.Length - 1)])), MsgKind.Bad, null, null);
                            choice = 0;
                        }
                        else Eco.Spend(o.Amount, Loc.N("Entertainment"));
                    }
                    // Accepting before 20:00 schedules the gig for today. From 20:00 on it goes to
                    // the next day, so a gig accepted at 21:30 on day 5 plays on day 6.
                    _gigDay = Clock.Hour < 20f ? Clock.Day : Clock.Day + 1;
                    _gigQuality = choice == 1 ? 2 : 1;
                    // The first stage that has not been removed hosts the gig. With no stage,
                    // _gigStage stays -1, and RunGig still gives the crowd effects without turning
                    // any show on.
                    _gigStage = -1;
                    foreach (var st in Structures)
                    {
                        if (st.Def.Service == Service.Stage && !st.Removed) { _gigStage = st.Id; break; }
                    }
                    string band = choice == 1
                        ? GoodBands[Math.Clamp(o.Variant, 0, GoodBands.Length - 1)]
                        : BadBands[Math.Clamp(o.Variant, 0, BadBands.Length - 1)];
                    Post(Loc.F("🎸 {0} play the stage at 20:00. Earplugs are available at reception (they're tissues).", Loc.T(band)),
                        MsgKind.Funny, null, null);
                }
                break;

            case OfferKind.FarmerPlot:
                if (choice == 0)
                {
                    int plot = o.Target;
                    // The plot index is range-checked before Parcel is read, and the plot must
                    // also be reachable to be sold.
                    if (plot < 0 || plot >= Parcel.Length || !ParcelReachable(plot))
                        Post(Loc.T("Farmer Bramblecombe has already sold that plot to someone with a quicker pen."), MsgKind.Info, null, null);
                    else if (!Eco.CanAfford(o.Amount))
                        Post(Loc.F("You can't afford the plot ({0}). The farmer drives off, whistling.", MathUtil.Money(o.Amount)), MsgKind.Bad, null, null);
                    else
                    {
                        Eco.Spend(o.Amount, Loc.N("Land purchase"));
                        Parcel[plot] = ParcelState.Owned;
                        // Ownership changes what the site covers, so static data is recomputed
                        // before listeners of ParcelsChanged react.
                        RecomputeStatic();
                        ParcelsChanged?.Invoke();
                        Post(Loc.F("Bought the farmer's plot for {0}. It came with a scarecrow. No questions.", MathUtil.Money(o.Amount)),
                            MsgKind.Money, null, null);
                    }
                }
                break;

            case OfferKind.Advert:
                if (choice < 2)
                {
                    // The week-long feature costs double the three-day one. With an Amount of 500,
                    // choice 1 costs 1000.
                    float cost = choice == 0 ? o.Amount : o.Amount * 2f;
                    if (!Eco.CanAfford(cost))
                        Post(Loc.T("Not enough money for the Pitch & Moan feature."), MsgKind.Bad, null, null);
                    else
                    {
                        Eco.Spend(cost, Loc.N("Advertising"));
                        // The boost duration argument (3 or 7) matches the days named in the
                        // message for each choice.
                        Boost(1.3f, choice == 0 ? 3 : 7);
                        Post(choice == 0
                            ? Loc.F("{0} is on the front page of Pitch & Moan for three days. Brace for arrivals.", Loc.T(Map.CampName))
                            : Loc.F("{0} is on the front page of Pitch & Moan for a week. Brace for arrivals.", Loc.T(Map.CampName)),
                            MsgKind.Good, null, null);
                    }
                }
                break;

            case OfferKind.StaffRaise:
            {
                var member = Staff.Find(x => x.Id == o.Target);
                if (member != null)
                {
                    if (choice == 0)
                    {
                        // A raise is permanent and clears any sulk at once. It does not reset
                        // Refusals, so an earlier refusal still counts toward resigning.
                        member.Wage += o.Amount;
                        member.MoraleLowUntil = 0f;
                        Post(Loc.F("{0} got the raise and is working with renewed vigour. Or at least renewed humming.", member.Name),
                            MsgKind.Good, member.Pos, member);
                    }
                    else
                    {
                        member.Refusals++;
                        // The second refusal of the same member makes them resign and leave
                        // through Fire. The first refusal only starts a sulk.
                        if (member.Refusals >= 2)
                        {
                            Post(Loc.F("{0} has resigned. They left a note: \"{1}\"", member.Name, Loc.Pick(Rng, Resignations)),
                                MsgKind.Bad, member.Pos, null);
                            Fire(member);
                        }
                        else
                        {
                            // The sulk lasts until SimTime plus 1080.
                            member.MoraleLowUntil = SimTime + 1080f;
                            Post(Loc.F("{0} didn't get the raise and is now sulking. They'll work slower for three days.", member.Name),
                                MsgKind.Bad, member.Pos, member);
                        }
                    }
                }
                break;
            }
        }
        // Listeners are notified after every resolved offer, whatever its kind or choice.
        OffersChanged?.Invoke();
    }

    // ===================== the calendar =====================

    /// <summary>A booked gig at the stage: starts at 20:00, ends at 23:00.</summary>
    void RunGig(int h)
    {
        // Nothing happens unless today is the scheduled gig day. _gigDay is -1 when no gig is
        // booked.
        if (_gigDay != Clock.Day) return;

        var stage = _gigStage >= 0 ? FindStructure(_gigStage) : null;
        if (h == 20)
        {
            if (stage is { Removed: false }) stage.ShowOn = true;
            // Big fun bonus for everyone who came for the music — except the retirees, anglers and
            // hikers, who'd prefer birdsong, and whoever's at the quiet end of the dial.
            float bonus = _gigQuality == 2 ? 35 : 14;
            foreach (var g in Guests)
            {
                if (g.Party.State != PartyState.Staying || g.Asleep) continue;
                bool heckler = g.Tribe.Id is TribeId.Retirees or TribeId.Anglers or TribeId.Hikers
                    || g.NoiseTol < 25f;
                // At a cheap gig every heckler only gets the noise thought. At a good gig each
                // heckler still has a 30% chance to enjoy it like everyone else.
                if (heckler && (_gigQuality != 2 || !Rng.Chance(0.3f)))
                {
                    g.Think(ThoughtKind.GigNoise, null, 600f, Rng.Chance(0.3f));
                    continue;
                }
                g.AddNeed(Need.Fun, bonus);
                g.AddNeed(Need.Social, bonus * 0.5f);
                // Enjoying guests form a gig thought with a 70% chance at a good gig and 35% at a
                // cheap one.
                if (Rng.Chance(_gigQuality == 2 ? 0.7f : 0.35f))
                    g.Think(ThoughtKind.Gig, null, 600f, Rng.Chance(0.3f));
            }
        }
        else if (h == 23)
        {
            if (stage is not null) stage.ShowOn = false;
            // Clearing the gig day stops any further effect until Resolve books another gig.
            _gigDay = -1;
        }
    }

    // -------------------- Bookings --------------------

    void BookingsHourly(int h)
    {
        // At breakfast time on the arrival day, announce what the group need and pick who's in.
        if (h != 9) return;
        foreach (var b in Bookings)
        {
            // Only bookings arriving today that have not started are handled, and Started makes
            // sure each booking is handled only once.
            if (b.Started || b.ArriveDay != Clock.Day) continue;
            b.Started = true;
            b.NeedsMet = true;
            var missing = new System.Collections.Generic.List<string>();
            for (int i = 0; i < b.Needs.Count; i++)
            {
                bool met = false;
                // A need is met if any one of its alternative services exists. Every need must be
                // met for NeedsMet to stay true.
                foreach (var s in b.Needs[i]) if (Has(s)) { met = true; break; }
                if (!met) { b.NeedsMet = false; missing.Add(b.NeedNames[i]); }
            }
            // Their arrivals are jittered through the rest of the day, so you feel the day arriving
            // rather than all at once; metered by UpdateBookedArrivals.
            for (int i = 0; i < b.Parties; i++)
                _bookedArrivals.Add((SimTime + Rng.Range(3f, 7f) * Clock.SecondsPerHour, b.Id));
            Post(b.NeedsMet
                ? Loc.F("{0} arrive today: {1} parties. Everything they asked for is ready. Keep pitches free!", Loc.T(b.Name), b.Parties)
                : Loc.F("{0} arrive today and there's no {1}. This could get ugly.", Loc.T(b.Name), Join(missing)),
                b.NeedsMet ? MsgKind.Good : MsgKind.Bad, null, b);
        }
    }

    /// <summary>Staggers the day's group bookings through the morning/afternoon instead of
    /// spawning several parties all at once.</summary>
    void UpdateBookedArrivals()
    {
        // The loop runs backwards so RemoveAt does not shift entries that are still to be visited.
        for (int i = _bookedArrivals.Count - 1; i >= 0; i--)
        {
            // The index is checked again on each pass, so a list that has become shorter is never
            // read out of range.
            if (i >= _bookedArrivals.Count) continue;
            var (at, id) = _bookedArrivals[i];
            if (SimTime < at) continue;
            _bookedArrivals.RemoveAt(i);
            var b = Bookings.Find(x => x.Id == id);
            // Queued arrivals for a booking that has been evicted or already settled are dropped
            // without spawning anyone.
            if (b is null || b.Settled) continue;
            var p = GenerateParty(b.Tribe);
            p.BookingId = b.Id;
            p.PriceMul = b.PriceMul;
            p.OnFoot = false;
            // A party that needs a hired unit, caravan or cabin falls back to a tent when there is
            // no room for its kind, so it still arrives.
            if (p.Acc is Accommodation.Glamping or Accommodation.Caravan or Accommodation.Bungalow && !HasRoomFor(p.Acc))
                p.Acc = Accommodation.Tent;
            p.Nights = b.Nights;
            p.DepartDay = Clock.Day + p.Nights;
            // Group bookings arrive with a proper budget: a class-pricey tribe doesn't show up
            // having budgeted for a laminated pamphlet.
            p.Wallet = MathF.Max(p.Wallet, Tribes.ClassBudget[(int)p.Class] * (p.Nights + 1) * p.Members.Count);
            b.Spawned++;
            SpawnParty(p);
        }
    }

    /// <summary>Pitches set aside for bookings that haven't arrived or checked in yet, including
    /// tomorrow's from 18:00 on.</summary>
    public int ReservedUnits
    {
        get
        {
            int r = 0;
            foreach (var b in Bookings)
            {
                if (b.Settled) continue;
                // A started booking reserves only the parties still unresolved. With 5 parties, 2
                // checked in and 1 turned away, it reserves 2 pitches.
                if (b.Started) { r += Math.Max(0, b.Parties - b.CheckedIn - b.TurnedAway); continue; }
                // A booking that has not started counts in full on its arrival day, and also from
                // 18:00 the evening before.
                if (b.ArriveDay == Clock.Day || (b.ArriveDay == Clock.Day + 1 && Clock.Hour >= 18)) r += b.Parties;
            }
            return r;
        }
    }

    /// <summary>Walk-ins at the gate get held while reserved pitches still need filling.</summary>
    bool HeldForGroup(Party p) => p.BookingId == 0
        && ReservedUnits > 0 && CountUnits(true) <= ReservedUnits;

    /// <summary>
    /// BookingId 0 means the party was not booked.
    /// </summary>
    internal Booking? BookingOf(Party p) => p.BookingId != 0 ? Bookings.Find(b => b.Id == p.BookingId) : null;

    internal void NoteBooked(Party p, bool checkedIn)
    {
        var b = BookingOf(p);
        // Settled bookings ignore further notes, so a booking is settled only once.
        if (b is null || b.Settled) return;
        if (checkedIn) b.CheckedIn++; else b.TurnedAway++;
        // Settlement is triggered by the check-in or turn-away that makes the booking Done.
        if (b.Done) SettleBooking(b);
    }

    void SettleBooking(Booking b)
    {
        b.Settled = true;
        var missing = new System.Collections.Generic.List<string>();
        // Needs are checked again at settlement, so facilities built or lost since 09:00 change
        // the outcome.
        for (int i = 0; i < b.Needs.Count; i++)
        {
            bool met = false;
            foreach (var s in b.Needs[i]) if (Has(s)) { met = true; break; }
            if (!met) missing.Add(b.NeedNames[i]);
        }
        b.NeedsMet = missing.Count == 0;

        // Those who stayed have thoughts to think.
        foreach (var p in Parties)
        {
            // Turned-away parties are skipped. Only those who stayed get the delivered or let-down
            // thought, and a let-down thought names the first missing need.
            if (p.BookingId != b.Id || p.TurnedAway) continue;
            foreach (var g in p.Members) if (!g.Child)
                g.Think(b.NeedsMet ? ThoughtKind.BookingDelivered : ThoughtKind.BookingLetDown,
                        b.NeedsMet ? null : Loc.T(missing[0]), 1f, Rng.Chance(0.3f));
        }
        // Compensation for every party that was turned away.
        float refunds = b.TurnedAway * 120f;
        if (refunds > 0) Eco.Spend(refunds, Loc.N("Booking compensation"));

        // The fee is paid only when every need was met and at least one party checked in. With a
        // fee of 80 per party and 3 parties checked in, the camp earns 240.
        if (b.NeedsMet && b.CheckedIn > 0)
        {
            float fee = b.FeePerParty * b.CheckedIn;
            Eco.Earn(fee, Loc.N("Group bookings"));
            // A booking counts as delivered only if nobody was turned away. Otherwise the fee is
            // still earned, next to the compensation.
            if (b.TurnedAway == 0)
            {
                BookingsDelivered++;
                b.Outcome = Loc.F("Delivered: +{0}", MathUtil.Money(fee));
                Post(Loc.F("✔ {0}: everything was ready and everyone got a pitch. They paid {1} on top.",
                    Loc.T(b.Name), MathUtil.Money(fee)), MsgKind.Money, null, b);
            }
            else
            {
                b.Outcome = Loc.F("{0} turned away: +{1}, −{2} compensation", b.TurnedAway, MathUtil.Money(fee), MathUtil.Money(refunds));
                Post(Loc.F("{0}: {1} of the {2} parties had no pitch. You paid {3} compensation; the rest paid {4}.",
                    Loc.T(b.Name), b.TurnedAway, b.Parties, MathUtil.Money(refunds), MathUtil.Money(fee)), MsgKind.Bad, null, b);
            }
        }
        else
        {
            // With no parties checked in, the outcome reports only the refund. With some checked
            // in, it names the missing needs and adds the refund only when one was paid.
            b.Outcome = b.CheckedIn == 0
                ? Loc.F("Nobody got a pitch: −{0}", MathUtil.Money(refunds))
                : refunds > 0 ? Loc.F("Missing {0}: no fee, −{1}", Join(missing), MathUtil.Money(refunds))
                : Loc.F("Missing {0}: no fee", Join(missing));
            Post(b.CheckedIn == 0
                ? Loc.F("✘ {0}: nobody got a pitch. No fee, and the reviews will be brutal.", Loc.T(b.Name))
                : Loc.F("✘ {0}: there was no {1}. No fee, and the reviews will be brutal.", Loc.T(b.Name), Join(missing)),
                MsgKind.Bad, null, b);
        }
    }

    // -------------------- Policies --------------------

    public event System.Action? PoliciesChanged;

    public bool Enacted(PolicyId id) => PolicySet.Contains(id);

    public void SetPolicy(PolicyId id, bool on)
    {
        // Setting a policy to its current state does nothing, so no duplicate message or
        // PoliciesChanged event is raised.
        if (on == PolicySet.Contains(id)) return;
        if (on) PolicySet.Add(id); else PolicySet.Remove(id);
        var def = Policies.Get(id);
        // One line of camp radio per policy side — short enough to read while walking past.
        Post(def.Icon + " " + Loc.T(on ? def.On : def.Off), MsgKind.Info, null, null);
        PoliciesChanged?.Invoke();
    }

    /// <summary>How loudly you're shouting about the place. Daily cost, more demand.</summary>
    public void SetAdvertising(int level)
    {
        // The level is clamped to the range of AdNames, and every level from 3 upward uses the
        // blimp message.
        level = Math.Clamp(level, 0, Policies.AdNames.Length - 1);
        if (level == Advertising) return;
        Advertising = level;
        string note = level switch
        {
            0 => Loc.T("Advertising stopped. You are once again a rumour."),
            1 => Loc.T("Leaflets ordered. Ten thousand of them say 'Campnig'. Too late now."),
            2 => Loc.T("The radio jingle is on air. You will never get it out of your head. Nobody will."),
            _ => Loc.T("The sausage blimp is airborne. Air traffic control has questions."),
        };
        Post(note, MsgKind.Info, null, null);
        PoliciesChanged?.Invoke();
    }

    /// <summary>
    /// Advertising stays within the AdNames range because of the clamps in SetAdvertising and
    /// RestorePolicies, and it indexes AdDemand directly.
    /// </summary>
    public float AdDemandMul => Policies.AdDemand[Advertising];

    /// <summary>Happy hour is 17:00–19:00 when the policy is on.</summary>
    public bool HappyHourNow => Enacted(PolicyId.HappyHour) && Clock.Hour is >= 17 and < 19;

    /// <summary>Extra multiplier this instant for one kind of thing: happy hour halves the price
    /// of a round at the bar.</summary>
    public float PolicyPriceMul(BuildKind k)
    {
        // The 0.5 multiplier applies only to bars and cocktail shacks, and only during happy hour.
        // Every other kind of building gets 1.
        bool bar = HappyHourNow && k is BuildKind.Bar or BuildKind.CocktailShack;
        return bar ? 0.5f : 1f;
    }

    /// <summary>Friday and Saturday nights, if the policy's on.</summary>
    public float SurgeMul => Enacted(PolicyId.SurgePricing)
        && Clock.DayOfWeek is 4 or 5
        ? 1.2f : 1f;

    /// <summary>Extra appeal (or fear) per tribe from policies and what you've built.</summary>
    public float PolicyTribeMul(TribeId t)
    {
        // The effects of policies and buildings multiply together. For ravers under quiet hours
        // and aerobics together, 0.65 × 0.85 = 0.5525.
        float m = 1f;
        if (Enacted(PolicyId.QuietHours))
            m *= t switch
            {
                TribeId.Retirees or TribeId.Couples or TribeId.Hikers => 1.2f,
                TribeId.Ravers => 0.65f,
                TribeId.Petrolheads => 0.85f,
                _ => 1f,
            };
        if (Enacted(PolicyId.MorningAerobics))
            m *= t is TribeId.Retirees or TribeId.Anglers ? 1.1f : t == TribeId.Ravers ? 0.85f : 1f;
        if (t == TribeId.Ufologists)
        {
            if (Knows(ScienceId.Astronomy)) m *= 1.3f;
            // The pad bonus stops after two pads. Ufologists with Astronomy and three pads get 1.3
            // × (1 + 0.5 × 2) = 2.6.
            m *= 1f + 0.5f * MathF.Min(2, CountOf(BuildKind.UfoPad));
        }
        return m;
    }

    void PolicyHourly(int h)
    {
        // Aerobics runs only at 08:00, and only while the policy is enacted.
        if (h != 8 || !Enacted(PolicyId.MorningAerobics)) return;
        int doing = 0, resting = 0;
        foreach (var g in Guests)
        {
            if (g.Party.State != PartyState.Staying) continue;
            bool retiree = g.Tribe.Id is TribeId.Retirees or TribeId.Anglers;
            // Sleepers are woken: they lose 8 energy and may grumble. Awake guests gain fun
            // instead, 10 for retirees and anglers and 6 for others.
            if (g.Asleep) { resting++; g.AddNeed(Need.Energy, -8); g.Think(ThoughtKind.AerobicsWoken, null, 600f, Rng.Chance(0.3f)); }
            else
            {
                doing++;
                g.AddNeed(Need.Fun, retiree ? 10 : 6);
                g.AddNeed(Need.Energy, -3f);
                if (g.Visible && Rng.Chance(0.25f)) g.Say(Loc.Pick(Rng, AerobicsShouts), 3f);
                if (Rng.Chance(retiree ? 0.5f : 0.2f)) g.Think(ThoughtKind.Aerobics, null, 900f, false);
            }
        }
        // The announcement is made only when at least one staying guest took part or was woken,
        // and only when the "aerobics" key is Ready.
        if (doing + resting > 0 && Ready("aerobics", 60))
        {
            Fired("aerobics");
            Post(Loc.F("📣 AND STRETCH! {0} guests joined the morning aerobics. {1} were woken by it and have opinions.",
                doing, resting), MsgKind.Funny, null, null);
        }
    }

    void PolicyDaily()
    {
        if (Advertising > 0) Eco.Spend(Policies.AdCost[Advertising], Loc.N("Advertising"));
        // Luxury loo roll costs 0.4 per guest on site each day, so 50 guests cost 20.
        if (Enacted(PolicyId.LuxuryLooRoll)) Eco.Spend(GuestsOnSite * 0.4f, Loc.N("Loo roll"));
    }

    // -------------------- The weather machine --------------------

    /// <summary>Whether any weather machine is working right now.</summary>
    public bool HasWeatherMachine
    {
        get
        {
            foreach (var s in Structures)
                if (s.Def.Kind == BuildKind.WeatherMachine && !s.Broken && SimTime >= s.DisabledUntil) return true;
            return false;
        }
    }

    /// <summary>A working machine softens the forecast: storms become rain, rain usually clears
    /// to cloud, heatwaves often cool to sunshine. Now and then it hiccups.</summary>
    Weather MachineWeather(Weather w)
    {
        if (!HasWeatherMachine) return w;
        float r = Rng.F();
        // A single roll r decides both cases. A storm always becomes rain, rain becomes cloudy 65%
        // of the time, and a heatwave becomes sunny half the time.
        Weather Out = w switch
        {
            Weather.Storm => Weather.Rain,
            Weather.Rain when r < 0.65f => Weather.Cloudy,
            Weather.Heatwave when r < 0.5f => Weather.Sunny,
            _ => w,
        };
        // The hiccup is rolled separately from the forecast change, so it can happen even when the
        // weather was left as it was.
        if (Ready("weathermachine", 40) && Rng.Chance(0.12f))
        {
            // Something small and pleasant goes wrong. People like the entertainment.
            Fired("weathermachine");
            // The first weather machine in Structures is used only to place the message. If none
            // is found, m is null and the message has no location.
            var m = Structures.Find(s => s.Def.Kind == BuildKind.WeatherMachine);
            Post(Loc.F("The Weather Machine hiccupped. {0}", Loc.Pick(Rng, MachineHiccups)), MsgKind.Funny, m?.Center, m);
            foreach (var g in Guests) if (g.Party.State == PartyState.Staying && Rng.Chance(0.3f)) g.AddNeed(Need.Fun, 6);
        }
        return Out;
    }

    // -------------------- Oddities --------------------

    void OdditiesHourly(int h)
    {
        // Between 23:00 and 03:00 something may land on a UFO pad and leave a tip.
        if ((h is >= 23 or <= 3) && Ready("landing", 60) && Rng.Chance(0.07f))
        {
            // If no UFO pad exists, the method returns here, before Fired is called and before any
            // tip is paid.
            var pad = Structures.Find(s => s.Def.Kind == BuildKind.UfoPad);
            if (pad is null) return;
            Fired("landing");
            // The tip comes in whole hundreds: a roll of 7 gives 700.
            int tip = Rng.IntRange(4, 12) * 100;
            Eco.Earn(tip, Loc.N("Visitors' tips"));
            Float(pad.Center + Vector3.Up * 4, "+" + MathUtil.Money(tip), new Color(0.5f, 1, 0.6f));
            Post(Loc.F("🛸 Something landed on {0}, stayed eleven minutes and left. It paid a parking fee of {1} in very clean coins. {2}",
                FacilityNames.Display(pad.Name), MathUtil.Money(tip), Loc.Pick(Rng, LandingNotes)),
                MsgKind.Funny, pad.Center, pad);
            foreach (var g in Guests)
            {
                // Only staying guests who are awake and within 60 units of the pad see the
                // landing.
                if (g.Party.State == PartyState.Staying && !g.Asleep
                    && MathUtil.FlatDistSq(g.Pos, pad.Center) < 60f * 60f)
                {
                    g.AddNeed(Need.Fun, 30);
                    g.Think(ThoughtKind.UfoSighting, null, 3000f, true);
                }
            }
        }
    }

    // -------------------- Teleporters --------------------

    /// <summary>The working teleporters nearest to both ends of a trip, if hopping between them
    /// saves a good stretch of walking.</summary>
    public bool TeleportRoute(Vector3 from, Vector3 to, out Structure? a, out Structure? b)
    {
        a = b = null;
        float dTrip = MathUtil.FlatDist(from, to);
        // Trips shorter than TeleportMinTrip are never routed through a teleporter.
        if (dTrip < TeleportMinTrip) return false;
        float best = float.MaxValue, bestTo = float.MaxValue;
        foreach (var s in Structures)
        {
            if (s.Def.Kind != BuildKind.Teleporter || s.Removed || s.Broken || SimTime < s.DisabledUntil) continue;
            // The entry teleporter is the working one whose door is nearest the start. The exit is
            // chosen separately as the one nearest the destination.
            float dA = MathUtil.FlatDistSq(s.Door, from), dB = MathUtil.FlatDistSq(s.Door, to);
            if (dA < best) { best = dA; a = s; }
            if (dB < bestTo) { bestTo = dB; b = s; }
        }
        // If the same teleporter is nearest to both ends, no route is returned.
        if (a is null || b is null || ReferenceEquals(a, b)) return false;
        // A hop is worth it only if walking to the entry plus walking from the exit is under 66%
        // of the direct trip. For a 100-unit trip with walks of 20 and 30, 50 is under 66, so the
        // route is used.
        return MathF.Sqrt(best) + MathF.Sqrt(bestTo) < dTrip * 0.66f;
    }

    public event System.Action<Vector3, Vector3>? Teleported;

    internal void NoteTeleport(Agent who, Structure a, Structure b)
    {
        TeleportsTotal++;
        // Usage counters are counted on the departure teleporter only.
        a.UsesToday++;
        a.UsesTotal++;
        Teleported?.Invoke(a.Door, b.Door);
        // Agents that are not guests update the counters and the event, but they get no thought
        // and no mix-up.
        if (who is not Guest g) return;
        if (Rng.Chance(0.3f)) g.Think(ThoughtKind.Teleport, null, 900f, true);
        // The rare hat mix-up has a 0.4% chance per guest hop and is also gated by the "telemix"
        // key being Ready.
        if (Rng.Chance(0.004f) && Ready("telemix", 48))
        {
            Fired("telemix");
            Post(Loc.F("A teleporter mix-up: {0} arrived at {1} wearing somebody else's hat. Nobody has claimed the hat. The hat seems fine with it.",
                g.Name, FacilityNames.Display(b.Name)), MsgKind.Funny, b.Door, g);
        }
    }

    // -------------------- Save (policies bit) --------------------

    void SavePolicies(JsonObject root)
    {
        // Policies are stored as enum values by J.E, so they can be restored by name.
        root["policies"] = J.List(PolicySet, p => (JsonNode)J.E(p));
        root["advertising"] = Advertising;
        root["teleports"] = TeleportsTotal;
    }

    void RestorePolicies(JsonObject o)
    {
        // The set is cleared first, so a restore replaces the current policies rather than adding
        // to them. Names that no longer parse as a PolicyId are skipped.
        PolicySet.Clear();
        foreach (var n in J.A(o, "policies"))
            if (J.TryE(J.Str(n), out PolicyId p)) PolicySet.Add(p);
        // A missing advertising or teleports key falls back to 0, and the level is clamped the
        // same way SetAdvertising clamps it.
        Advertising = Math.Clamp(J.I(o, "advertising", 0), 0, Policies.AdNames.Length - 1);
        TeleportsTotal = J.I(o, "teleports", 0);
    }

    // ===================== research =====================

    public event System.Action? ScienceChanged;

    public bool Knows(ScienceId id) => Research.Has(id);

    // Every rule that science changes, in one place, so the balance pass doesn't have to hunt
    // for them.
    public float FoodMul => Knows(ScienceId.HauteCuisine) ? 1.2f : 1f;
    /// <summary>
    /// Each of these multipliers is 1 until its science is known, so the rule applies unchanged
    /// before research.
    /// </summary>
    public float SportMul => Knows(ScienceId.SportsScience) ? 1.25f : 1f;
    public float SunburnMul => Knows(ScienceId.SunSafety) ? 0.6f : 1f;
    public float NoiseMul => Knows(ScienceId.NoiseAbatement) ? 0.7f : 1f;
    public float SceneryMul => Knows(ScienceId.Landscaping) ? 1.25f : 1f;
    public float BinRangeMul => Knows(ScienceId.WasteManagement) ? 1.5f : 1f;
    public float DemandMul => Knows(ScienceId.LoyaltyCards) ? 1.15f : 1f;
    /// <summary>
    /// Plumbing dirt combines research and policy. With both, the multiplier is 0.7 × 0.75 = 0.525.
    /// </summary>
    public float PlumbingDirtMul => (Knows(ScienceId.AdvancedPlumbing) ? 0.7f : 1f)
        * (Enacted(PolicyId.LuxuryLooRoll) ? 0.75f : 1f);
    public float PlumbingBreakMul => Knows(ScienceId.AdvancedPlumbing) ? 0.5f : 1f;
    public float ServiceTimeMul => Knows(ScienceId.QueueTheory) ? 0.75f : 1f;
    public float PriceTolMul => Knows(ScienceId.Upselling) ? 1.12f : 1f;
    public float BarFunMul => Knows(ScienceId.Mixology) ? 1.25f : 1f;
    public float SurfaceCostMul => Knows(ScienceId.RoadCraft) ? 0.6f : 1f;
}
