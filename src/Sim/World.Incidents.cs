/*
 * Rolls the hourly random incidents, pays milestone rewards and creates and expires business
 * offers, all as part of the partial World class. Each incident and offer kind is gated by an hour
 * window, a Ready cooldown and a random chance, and a successful roll calls Fired under its key so
 * the cooldown restarts. Incidents act on shared world state such as Structures, Litter, guest
 * thoughts, animals and timers, and every outcome reaches the player through Post. Offers are
 * built by MakeOffer, stored in OpenOffers by PostOffer and cleared each hour by ExpireOffers
 * before a new one may appear. OffersChanged fires whenever an offer is posted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CampingManager.Content;
using CampingManager.Core;
using Godot;

namespace CampingManager.Sim;

public sealed partial class World
{
	/// <summary>
	/// Random disasters and surprises, rolled once per in-game hour. Each one needs a condition
	/// and carries a cooldown.
	/// </summary>
	private void RandomEvents(int h)
	{
		// Peak guests are recorded before the first-morning early return, so the peak still
		// updates during those hours.
		Stats.PeakGuests = Math.Max(Stats.PeakGuests, GuestsOnSite);

		// No surprises on the first morning.
		if (Clock.Day == 1 && h < 12) return;

		var rng = Rng;
		// The staying guests are gathered once and reused by the raccoon thoughts, the goat's
		// guest minimum and the lost-child search.
		var staying = StayingGuests();

		// -------- overnight raccoon raid on the food --------
		if (h >= 1 && h <= 4 && Ready("raccoons", 30) && rng.Chance(0.12f))
		{
			// The target is the first food, shop or bar structure in list order, not a random one,
			// so the same facility keeps being raided.
			Structure target = null;
			foreach (var s in Structures)
			{
				var sv = s.Def.Service;
				if (sv == Service.Food || sv == Service.Groceries || sv == Service.Bar)
				{ target = s; break; }
			}
			int bins = 0;
			foreach (var s in Structures) if (s.Def.Kind == BuildKind.Bin) bins++;

			// Without a target, neither branch calls Fired, so the cooldown is not used up and a
			// raid can be rolled again next hour.
			if (target != null && Watched(target.Center))
			{
				// The night warden deters them.
				Fired("raccoons");
				// And says so.
				if (rng.Chance(0.5f))
					Post(Loc.F("The night watch spotted raccoons sneaking towards {0} and shone a torch at them. They left, muttering.",
						FacilityNames.Display(target.Name)), MsgKind.Funny, target.Center, target);
			}
			else if (target != null && bins < 4 + Structures.Count / 15)
			{
				// Bins only prevent a raid when there are enough for the site's size. With 30
				// structures the limit is 4 + 30/15 = 6, so a raid needs fewer than 6 bins.
				Fired("raccoons");
				// The raiders scatter litter around the spot.
				int cx = target.X + target.SX / 2, cz = target.Z + target.SZ / 2;
				// Fourteen litter drops land at random offsets of up to 4 cells around the
				// target's centre. Drops that fall off the map are skipped rather than moved.
				for (int i = 0; i < 14; i++)
				{
					int x = cx + rng.IntRange(-4, 4), z = cz + rng.IntRange(-4, 4);
					if (!InBounds(x, z)) continue;
					int k = Idx(x, z);
					// Each drop adds between 1 and 4 to the cell, and the cell is capped at 20.
					// CellChanged is raised for every cell that was touched.
					Litter[k] = MathF.Min(20f, Litter[k] + rng.Range(1f, 4f));
					CellChanged?.Invoke(k);
				}
				Post(Loc.F("A gang of raccoons raided {0} overnight. They took the crisps and left the wrappers. More bins might discourage them.",
					FacilityNames.Display(target.Name)), MsgKind.Bad, target.Center, target);
				// Each staying guest has its own 30% chance to remember the raid.
				foreach (var g in staying)
					if (rng.Chance(0.3f)) g.Think(ThoughtKind.Raccoons, null, 2000);
			}
		}

		// -------- health & safety inspection --------
		if (h >= 10 && h <= 15 && Clock.Day >= 3 && Ready("inspector", 72) && rng.Chance(0.06f))
		{
			// Average dirt over the washing facilities only.
			float dirt = 0f; int units = 0;
			foreach (var s in Structures)
				if (s.Def.Service is Service.Toilet or Service.Shower or Service.Laundry) { dirt += s.Dirt; units++; }
			// With no toilets, showers or laundries the inspector never calls Fired, so a visit
			// stays possible in the next eligible hour.
			if (units > 0)
			{
				Fired("inspector");
				var avg = dirt / units;
				// Only an average strictly above 45 is fined. Dirt of 30 and 60 averages exactly
				// 45 and gets the neutral message.
				if (avg > 45f)
				{
					Eco.Spend(800, Loc.N("Fines"));
					Post(Loc.F("The hygiene inspector visited. She fainted twice and fined you €800. Average dirt level: {0:0}%. Hire cleaners!", avg),
						MsgKind.Bad);
				}
				else if (avg < 15f)
				{
					Eco.Earn(500, Loc.N("Awards"));
					Fired("spotless");
					Post(Loc.T("The hygiene inspector visited and found nothing to complain about, which upset her deeply. 'Spotless Loo' award: +€500!"),
						MsgKind.Good);
				}
				else Post(Loc.F("The hygiene inspector visited, sniffed loudly and left without comment. Average dirt level: {0:0}%.", avg),
					MsgKind.Info);
			}
		}

		// -------- Gary --------
		var lake = FeatureOf(FeatureKind.Lake);
		if (lake != null && h >= 6 && h <= 19 && Ready("gary", 20) && rng.Chance(0.07f))
		{
			Fired("gary");
			lake.GaryTimer = 45f;
			Post(Loc.F("GARY HAS BEEN SIGHTED! The legendary 40kg carp of {0} surfaced, winked, and vanished. Every angler on site is losing their mind.",
				Loc.T(lake.Name)), MsgKind.Funny, lake.Center, lake);
		}

		// -------- UFO --------
		var circles = FeatureOf(FeatureKind.CropCircles);
		// The night window wraps past midnight, so both late hours (22 onwards) and early hours (3
		// and before) qualify.
		if (circles != null && (h >= 22 || h <= 3) && Ready("ufo", 18) && rng.Chance(0.12f))
		{
			Fired("ufo");
			circles.UfoActive = true;
			circles.UfoTimer = 24f;
			Post(Loc.T("Strange lights hovering over the crop circles! The Ufologists are hyperventilating. (It's almost certainly a drone. Almost.)"),
				MsgKind.Funny, circles.Center, circles);
		}

		// -------- wasps --------
		if (h >= 11 && h <= 17 && Weather is Weather.Sunny or Weather.Heatwave && Ready("wasps", 36)
			&& rng.Chance(0.05f * WaspMul))
		{
			var spots = new List<Structure>();
			foreach (var s in Structures)
				if (s.Def.Service is Service.Food or Service.Bar) spots.Add(s);
			if (spots.Count > 0)
			{
				Fired("wasps");
				var s = rng.Pick(spots);
				// At 15 sim-time units per in-game hour, 30 units is the two hours the message
				// promises.
				s.DisabledUntil = SimTime + 30f;
				Post(Loc.F("Wasps have seized control of {0}. It's closed for two hours while they finish their lunch.",
					FacilityNames.Display(s.Name)), MsgKind.Bad, s.Center, s);
			}
		}

		// -------- escaped animal --------
		if (h >= 8 && h <= 17 && Animals.Count == 0 && Ready("goat", 48f / GoatMul) && rng.Chance(0.035f * GoatMul)
			&& staying.Count > 4)
		{
			Fired("goat");
			var a = new Animal(this);
			// The goat starts at one of two walk-off points, picked at random, shifted 2 units
			// along z.
			a.Pos = WalkOffPoint(rng.Chance(0.5f)) + new Vector3(0f, 0f, -2f);
			AddAnimal(a);
			a.Interrupt(null);
			Post(Loc.F("A goat has wandered in. Nobody knows whose it is. It calls itself {0} (we assume). It has chosen violence, and your flower beds.", Loc.T(a.Name)),
				MsgKind.Funny, a.Pos, a);
		}

		// -------- power cut --------
		if (h >= 17 && h <= 23 && Ready("power", 72) && rng.Chance(0.018f))
		{
			Fired("power");
			bool backup = Knows(ScienceId.SolarPower);
			// At 15 units an hour, the backup gives 15 × 0.75 = 11.25 units (45 minutes), and
			// without it 15 × 1.5 = 22.5 units (90 minutes).
			PowerCutUntil = SimTime + Clock.SecondsPerHour * (backup ? 45f / 60f : 90f / 60f);
			Post(backup ? Loc.T("POWER CUT! Lights out, Wi-Fi gone. The backup batteries kick in after a while. (Back in about 45 minutes.)")
						: Loc.T("POWER CUT! Lights out, Wi-Fi gone. Somewhere, an influencer screams. (Back in about 90 minutes.)"),
				MsgKind.Bad);
		}

		// -------- lost child --------
		if (h >= 10 && h <= 18 && Ready("lostkid", 30) && rng.Chance(0.05f))
		{
			var kids = new List<Guest>();
			// Only children who are visible and awake can wander off.
			foreach (var g in staying) if (g.Child && g.Visible && !g.Asleep) kids.Add(g);
			if (kids.Count > 0)
			{
				Fired("lostkid");
				var kid = rng.Pick(kids);
				// Where did they go? To a facility, or somewhere random.
				Structure dest = null;
				// The destination is the first food structure in list order, offset 1.5 units on x
				// and z from its door. Without one, the child heads for a random spot within 25 of
				// where it stands.
				foreach (var s in Structures) if (s.Def.Service == Service.Food) { dest = s; break; }
				var there = dest != null ? dest.Door + new Vector3(1.5f, 0f, 1.5f) : GuestAI.RandomSpotNear(this, kid.Pos, 25, false);
				kid.Interrupt(Walkabout(kid, there));
				string where = dest != null ? Loc.F("Last seen near {0}, asking for free chips.", FacilityNames.Display(dest.Name)) : Loc.T("Last seen chasing a butterfly.");
				Post(Loc.F("Little {0} {1} has gone walkabout! {2} The parents are 'only slightly' panicking.", kid.First, kid.Last, where),
					MsgKind.Funny, kid.Pos, kid);
				// Only the adults in the child's party get the priority Lost thought, with a
				// duration of 600.
				foreach (var m in kid.Party.Members)
					if (!m.Child) m.Think(ThoughtKind.Lost, null, 600, bubble: true);
			}
		}
	}

	/// <summary>
	/// This is an iterator, so nothing here runs, Activity included, until the guest's routine
	/// starts pulling steps from it.
	/// </summary>
	private static System.Collections.Generic.IEnumerable<Step> Walkabout(Guest kid, Vector3 target)
	{
		kid.Activity = Loc.T("Wandering off on an adventure");
		yield return Step.Walk(target, speedMul: 1.1f);
		kid.Activity = Loc.T("Lost, but having a great time");
		yield return Step.Act(20, Anim.Dance);
		// The closing Lost thought runs for only 1, so it briefly takes priority over the parents'
		// longer worry.
		kid.Think(ThoughtKind.Lost, null, 1f, bubble: true);   // found again
	}

	// ===================== milestones ===================

	public bool HasEarned(Milestone m) => MilestonesEarned.ContainsKey(m.Id);

	/// <summary>
	/// A milestone counts only if it is not yet earned, applies to this world and its tracked value
	/// has reached the target. Equal to the target is enough.
	/// </summary>
	private bool Reached(Milestone m) =>
		!HasEarned(m) && m.Applies(this) && m.Track.Value.Invoke(this) >= m.Target;

	private void CheckMilestones()
	{
		foreach (var m in Milestones.All)
			if (Reached(m))
			{
				// The reward is recorded before it is paid, so a later pass skips this milestone
				// and it pays only once.
				MilestonesEarned[m.Id] = m.Reward;
				Eco.Earn(m.Reward, Economy.MilestoneIncome);
				string paid = MathUtil.Money(m.Reward);
				Post(Loc.F("🏅 {0}! {1} +{2}", Loc.T(m.Name), Loc.T(m.Payer), paid), MsgKind.Money);
				// The floating money text rises 4 units above the reception door.
				Float(Reception.Door + Vector3.Up * 4f, "+" + paid, new Color(1f, .85f, .3f));
			}
	}

	/// <summary>
	/// Marks every milestone already reached as earned, without paying out.
	/// </summary>
	internal void BankReachedMilestones()
	{
		// Storing a zero reward marks these milestones as earned, so CheckMilestones will not pay
		// for them later.
		foreach (var m in Milestones.All)
			if (Reached(m)) MilestonesEarned[m.Id] = 0f;
	}

	/// <summary>
	/// This checks only whether the key has ever been stored, not how long ago.
	/// </summary>
	internal bool HasHappened(string eventKey) => _eventLast.ContainsKey(eventKey);

	public event Action? OffersChanged;

	/// <summary>
	/// Demand multiplier while a bought advert is running.
	/// </summary>
	public float BoostMul => SimTime < _boostUntil ? _boostMul : 1f;
	/// <summary>
	/// Sim time is converted to hours at 15 units each, and the result never goes below zero.
	/// </summary>
	public float BoostHoursLeft => MathF.Max(0f, (_boostUntil - SimTime) / Clock.SecondsPerHour);

	/// <summary>
	/// Boosts do not stack: the stronger of the running and new multiplier wins. Time is added onto
	/// whichever is later, the current end or now. Three days add 3 × 24 × 15 = 1080 units.
	/// </summary>
	private void Boost(float mul, float days)
	{
		_boostMul = MathF.Max(BoostMul, mul);
		_boostUntil = MathF.Max(_boostUntil, SimTime) + days * 24 * Clock.SecondsPerHour;
	}

	// ===================== offers ============

	private void OffersHourly(int h)
	{
		// Expiry and the gig run every hour, before the window checks, so they are not skipped
		// outside 9–18 or on day 1.
		ExpireOffers();
		RunGig(h);
		// At most two offers can be open at once. New ones appear only from day 2 onwards, between
		// hours 9 and 18.
		if (h < 9 || h > 18 || Clock.Day < 2 || OpenOffers.Count >= 2) return;
		// The shared "offer" key puts at least 5 hours between any two offers, on top of each
		// kind's own cooldown.
		if (!Ready("offer", 5f) || !Rng.Chance(0.16f)) return;
		var o = MakeOffer();
		if (o != null) PostOffer(o);
	}

	/// <summary>Resolves expired offers with their "ignored" choice.</summary>
	public void ExpireOffers()
	{
		// The loop runs backwards and re-checks the bound because Resolve can shrink the list. The
		// guard stops the index from overrunning if more than one entry goes.
		for (int i = OpenOffers.Count - 1; i >= 0; i--)
			if (i < OpenOffers.Count && SimTime >= OpenOffers[i].Expires)
				Resolve(OpenOffers[i], OpenOffers[i].Ignored, ignored: true);
	}

	public void PostOffer(Offer o)
	{
		// Both the shared key and the kind key are marked, feeding the 5-hour gap in OffersHourly
		// and the per-kind cooldowns in MakeOffer.
		Fired("offer");
		Fired("offer-" + o.Kind);
		OpenOffers.Add(o);
		Post("📨 " + o.Title + ": " + o.Text, MsgKind.Info, null, o);
		OffersChanged?.Invoke();
	}

	/// <summary>Builds an offer of the forced kind, or otherwise a weighted pick among the kinds that fit.</summary>
	public Offer? MakeOffer(OfferKind? force = null)
	{
		var kinds = new List<OfferKind>();
		var weights = new List<float>();

		// A forced kind skips every other kind and also skips its own cooldown. Only GroupBooking,
		// Celebrity and Advert also skip their site conditions, so forcing any other kind can
		// still return null.
		void Maybe(OfferKind k, float weight, float cooldownHours, bool ok)
		{
			if (force.HasValue && force.Value != k) return;
			if (force.HasValue && k is OfferKind.GroupBooking or OfferKind.Celebrity or OfferKind.Advert)
				ok = true;                                    // these pass their checks when forced
			if (!ok || (!force.HasValue && !Ready("offer-" + k, cooldownHours))) return;
			kinds.Add(k); weights.Add(weight);
		}

		int units = CountUnits(false);
		bool groupPending = Bookings.Any(b => !b.Settled);
		Maybe(OfferKind.GroupBooking, 3f, 30, units >= 6 && !groupPending);
		Maybe(OfferKind.Celebrity, 1f, 72, Reviews.Count >= 8 && Reviews.Rating >= 3.6f);
		Maybe(OfferKind.FilmCrew, 1f, 60, LeisureSpot() != null);
		Maybe(OfferKind.BandGig, 1.4f, 40, Has(Service.Stage) && Clock.Hour < 18 && _gigDay < Clock.Day);
		Maybe(OfferKind.FarmerPlot, 1f, 60, CheapPlot() >= 0);
		Maybe(OfferKind.Advert, 1f, 72, units >= 8 && BoostMul <= 1.01f);
		Maybe(OfferKind.StaffRaise, 1.5f, 30, RaiseCandidate() != null);
		if (kinds.Count == 0) return null;
		// The pick is weighted. If only GroupBooking (3), Celebrity (1) and StaffRaise (1.5)
		// qualify, a group booking comes up 3 in 5.5 times, about 55%.
		var kind = kinds[Rng.Weighted(weights.ToArray())];

		// The default expiry is 120 units, eight in-game hours. Some kinds below shorten it.
		var o = new Offer { Id = NextId(), Kind = kind, Expires = SimTime + 120f };
		switch (kind)
		{
			case OfferKind.GroupBooking:
				// Pick a group whose needs the site can meet.
				var fits = new List<int>();
				for (int i = 0; i < Groups.Length; i++)
					if (UsefulNeeds(Groups[i]).Count > 0) fits.Add(i);
				// Even a forced group booking returns null when no group has a need the site can
				// meet.
				if (fits.Count == 0) return null;
				int gi = Rng.Pick(fits);
				var g = Groups[gi];
				var usefulNow = UsefulNeeds(g);
				o.Variant = gi;
				// With 20 units this is 2 + 20/8 = 4 plus a roll of 0–2, then clamped to between 3
				// and 7 parties.
				o.Count = Math.Clamp(2 + units / 8 + Rng.IntRange(0, 2), 3, 7);   // grows with the site
				o.Nights = g.Nights;
				// Arrival is two days ahead, or three if it is already past 15:00.
				o.Target = Clock.Day + (Clock.Hour > 15 ? 3 : 2);                 // not tonight, not by noon
				// Each usable need adds 45 to a base of 70. Two needs give 160, scaled by 0.9–1.25
				// and rounded to the nearest 5, so roughly 145 to 200.
				o.Amount = MathF.Round((70 + 45 * usefulNow.Count) * Rng.Range(.9f, 1.25f) / 5f) * 5f;
				var needNames = new System.Collections.Generic.List<string>();
				foreach (var (label, _) in usefulNow) needNames.Add(label);
				o.Title = Loc.F("Group booking: {0}", Loc.T(g.Name));
				// Days are mapped onto the name table with an offset of 4. Day 1 uses entry 4, and
				// day 4 wraps round to entry 0.
				string dayName = Loc.T(Clock.DayNames[((o.Target - 1) % 7 + 4) % 7]);
				string nightsTxt = o.Nights == 1 ? Loc.F("{0} parties for {1} night, arriving on day {2} ({3}).", o.Count, o.Nights, o.Target, dayName)
				                         : Loc.F("{0} parties for {1} nights, arriving on day {2} ({3}).", o.Count, o.Nights, o.Target, dayName);
				o.Text = Cap(Loc.T(g.Pitch)) + ". " + nightsTxt + " "
					+ Loc.F("They pay 80% of your pitch prices, plus {0} per party on arrival if you have {1} and room for all of them. Let them down and they'll tell everyone.",
						MathUtil.Money(o.Amount), Join(needNames));
				o.Choices = new[] { Loc.T("Accept the booking"), Loc.T("No thanks") };
				break;

			case OfferKind.Celebrity:
				o.Variant = Rng.Int(CelebFame.Length);
				o.Title = Loc.T("A minor celebrity wants to stay");
				o.Text = Loc.F("Their agent says they are {0}. A free stay would get you a glowing review, and their reviews count five times. Charge them and they might sulk in print.",
					Loc.T(CelebFame[o.Variant]));
				o.Choices = new[] { Loc.T("Comp their stay"), Loc.T("Charge the usual price"), Loc.T("Politely decline") };
				o.Expires = SimTime + 60f;
				break;

			case OfferKind.FilmCrew:
				// FilmCrew is never forced past its condition, so a spot exists here, though this
				// second random call may pick a different one.
				var spot = LeisureSpot()!;
				o.Target = spot.Id;
				// The fee grows by 70 for each kind of facility and is rounded to 50. A variety of
				// 5 gives 1200 + 350 = 1550.
				o.Amount = MathF.Round((1200 + 70 * FacilityVariety()) / 50f) * 50f;
				o.Title = Loc.T("A film crew wants to shoot here");
				o.Text = Loc.F("Glossy Stock Footage Ltd. want {0} for a 'happy campers' advert: {1}, and it closes for four hours while they shout 'action'. Guests nearby will be grumpy, but once the advert airs a few more people may come.",
					FacilityNames.Display(spot.Name), MathUtil.Money(o.Amount));
				o.Choices = new[] { Loc.F("Take the {0}", MathUtil.Money(o.Amount)), Loc.T("No filming here") };
				break;

			case OfferKind.BandGig:
				var who = Rng.Int(BadBands.Length);
				o.Variant = who;
				// MathF.Round rounds halves to even. With 40 guests, 770/50 = 15.4 rounds to 15,
				// giving 750.
				o.Amount = MathF.Round((450 + 8 * GuestsOnSite) / 50f) * 50f;
				string cheap = Loc.T(BadBands[who]), nice = Loc.T(GoodBands[who]);
				o.Title = Loc.T("Live music tonight?");
				o.Text = Loc.F("{0} will play your stage tonight for free (they need the practice). Or book {1}, who are actually good, for {2}. Either way the quiet types will hate it.",
					cheap, nice, MathUtil.Money(o.Amount));
				o.Choices = new[] { Loc.F("Free gig ({0})", cheap), Loc.F("Book {0}", nice), Loc.T("A quiet night") };
				// The offer lasts until 19:00 and at least one hour. At 14:00 that is 5 × 15 = 75
				// units.
				o.Expires = SimTime + MathF.Max(1f, 19f - Clock.Hour) * Clock.SecondsPerHour;
				break;

			case OfferKind.FarmerPlot:
				int pi = CheapPlot();
				o.Target = pi;
				// The plot is offered at 60% of its list price, rounded to 10. A list price of
				// 1250 becomes 750.
				o.Amount = MathF.Round(ParcelPrice[pi] * 0.6f / 10f) * 10f;
				o.Title = Loc.T("The farmer next door");
				o.Text = Loc.F("Farmer Bramblecombe is selling the plot next to your camp for {0} instead of {1}. Today only. \"Cash, and no questions about the scarecrow.\"",
					MathUtil.Money(o.Amount), MathUtil.Money(ParcelPrice[pi]));
				o.Choices = new[] { Loc.F("Buy it for {0}", MathUtil.Money(o.Amount)), Loc.T("Not today") };
				o.Expires = SimTime + 90f;
				break;

			case OfferKind.Advert:
				// With 10 units, 350 + 220 = 570, and 570/50 = 11.4 rounds to 11, giving 550. The
				// week option costs twice that.
				o.Amount = MathF.Round((350 + 22 * units) / 50f) * 50f;
				o.Title = Loc.T("Pitch & Moan: Featured Field");
				o.Text = Loc.F("Pitch & Moan will put {0} on its front page. About 30% more people will want to come while it runs. Handy if you have free pitches, money down the drain if you're full.",
					Loc.T(Map.CampName));
				o.Choices = new[] { Loc.F("Three days ({0})", MathUtil.Money(o.Amount)),
					Loc.F("A week ({0})", MathUtil.Money(o.Amount * 2)), Loc.T("No thanks") };
				break;

			case OfferKind.StaffRaise:
				var m = RaiseCandidate()!;
				o.Target = m.Id;
				// The raise is 20% of the wage, rounded to 5, and at least 10. A wage of 80 gives
				// 16, 3.2 rounds to 3, so 15.
				o.Amount = MathF.Max(10f, MathF.Round(m.Wage * 0.20f / 5f) * 5f);
				// The level is marked as asked when the offer is built. RaiseCandidate then passes
				// over this person until they level up again, even if the offer expires
				// unanswered.
				m.RaiseAskedLevel = m.Level;
				o.Title = Loc.F("{0} wants a raise", m.Name);
				string roleWord = RoleInSentence(m.Role);
				string pay = MathUtil.Money(o.Amount);
				o.Text = (m.Level switch
				{
					2 => Loc.F("{0}, now a seasoned {1} with {2} jobs done, asks for {3} more a day.", m.Name, roleWord, m.JobsDone, pay),
					3 => Loc.F("{0}, now a veteran {1} with {2} jobs done, asks for {3} more a day.", m.Name, roleWord, m.JobsDone, pay),
					_ => Loc.F("{0}, now a junior {1} with {2} jobs done, asks for {3} more a day.", m.Name, roleWord, m.JobsDone, pay)
				}) + " " + (m.Refusals > 0 ? Loc.T("They asked before. They are not asking a third time.")
					: Loc.T("Refuse and they'll sulk, and work slower for a while."));
				o.Choices = new[] { Loc.F("Pay {0}/day more", pay), Loc.T("Refuse") };
				break;
		}
		return o;
	}

	/// <summary>
	/// Only the first character is upper-cased. Empty or null strings are returned unchanged.
	/// </summary>
	private static string Cap(string s) => string.IsNullOrEmpty(s) ? s : char.ToUpperInvariant(s[0]) + s[1..];
	/// <summary>
	/// Three labels come out as "a, b and c", with each label localised.
	/// </summary>
	private static string Join(System.Collections.Generic.List<string> items) => items.Count switch
	{
		0 => Loc.T("nothing in particular"),
		1 => Loc.T(items[0]),
		_ => Loc.F("{0} and {1}", string.Join(", ", items.GetRange(0, items.Count - 1).ConvertAll(Loc.T)), Loc.T(items[^1])),
	};

	/// <summary>The needs of a group that the site has covered, or could cover with something
	/// already unlocked.</summary>
	private System.Collections.Generic.List<(string, Service[])> UsefulNeeds(GroupDef g)
	{
		var list = new System.Collections.Generic.List<(string, Service[])>();
		// A need counts when any one of its services is already built, or when any unlocked
		// catalog entry provides it.
		foreach (var (label, services) in g.Needs)
		{
			bool covered = false;
			foreach (var s in services)
			{
				if (Has(s)) { covered = true; break; }
				foreach (var d in BuildCatalog.All)       // unlocked but not yet built still counts
					if (d.Service == s && IsUnlocked(d, out _)) { covered = true; break; }
				if (covered) break;
			}
			if (covered) list.Add((label, services));
		}
		return list;
	}

	/// <summary>Something guests actually use, for a film crew to use instead.</summary>
	private Structure? LeisureSpot()
	{
		var pool = new List<Structure>();
		foreach (var s in Structures)
			if (!s.Removed && s.Def.Category is "Leisure" or "Wellness" && SimTime >= s.DisabledUntil) pool.Add(s);
		return pool.Count == 0 ? null : pool[Rng.Int(pool.Count)];
	}

	/// <summary>Cheapest reachable plot, or -1 if there is none.</summary>
	private int CheapPlot()
	{
		int best = -1, bestPrice = int.MaxValue;
		for (int i = 0; i < Parcel.Length; i++)
			if (ParcelReachable(i) && ParcelPrice[i] < bestPrice) { bestPrice = ParcelPrice[i]; best = i; }
		return best;
	}

	/// <summary>An experienced hand who has not been asked about this level.</summary>
	private StaffMember? RaiseCandidate()
	{
		// The first eligible person in Staff order is returned: level 2 or higher and not yet
		// asked at their current level.
		foreach (var s in Staff)
			if (s.Level >= 2 && s.RaiseAskedLevel < s.Level) return s;
		return null;
	}

	/// <summary>
	/// Returns null when no open offer has this id, for example after it has expired or been
	/// resolved.
	/// </summary>
	public Offer? FindOffer(int id) => OpenOffers.Find(o => o.Id == id);
}
