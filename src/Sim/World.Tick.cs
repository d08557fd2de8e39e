/*
 * Runs the campsite simulation in fixed time slices. Each slice advances the clock, then moves
 * vehicles, the barrier, parties, guests, staff and animals. Environment and noise are refreshed
 * on their own slower timers. Hour and day rollovers trigger the hourly handlers and the daily
 * accounts, which post player messages through Post. Car park bays, the entry barrier and the
 * beauty, coverage and noise maps are kept in the shared grid arrays, indexed by Idx(x, z).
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
    // ================================================================= event hub =================================================================

    public void Post(string text, MsgKind kind, Vector3? focus = null, object subject = null)
    {
        // Stamps the message with the current game day and hour so the log can show when it
        // happened.
        var msg = new Message { Text = text, Kind = kind, Day = Clock.Day, Hour = Clock.Hour, Focus = focus, Subject = subject };
        Messages.Add(msg);
        // Keeps at most 300 messages by dropping the oldest, so the log cannot grow without bound
        // over a long game.
        if (Messages.Count > 300) Messages.RemoveAt(0);
        // Listeners are told only after the message is already in Messages, so a handler that
        // reads the log sees it.
        MessagePosted?.Invoke(msg);
    }

    public void Float(Vector3 pos, string text, Color color) => FloatText?.Invoke(pos, text, color);

    internal void RaiseCellChanged(int idx) => CellChanged?.Invoke(idx);
    internal void RaiseFeatureChanged(Feature f) => FeatureChanged?.Invoke(f);
    /// <summary>
    /// Each Add/Remove helper changes its list before raising the event, so a subscriber reacting
    /// to the event sees the updated collection.
    /// </summary>
    internal void AddGuest(Guest g) { Guests.Add(g); GuestAdded?.Invoke(g); }
    internal void RemoveGuest(Guest g) { Guests.Remove(g); GuestRemoved?.Invoke(g); }
    internal void AddVehicle(Vehicle v) { Vehicles.Add(v); VehicleAdded?.Invoke(v); }

    /// <summary>The only way a vehicle leaves the sim — so it can't keep ticking as a ghost, or hold a bay.</summary>
    internal void RemoveVehicle(Vehicle v)
    {
        // Setting Gone before removal means any code still holding a reference to the vehicle can
        // tell it has left.
        v.State = VState.Gone;
        Vehicles.Remove(v);
        VehicleRemoved?.Invoke(v);
    }
    internal void AddAnimal(Animal a) { Animals.Add(a); AnimalAdded?.Invoke(a); }
    internal void RemoveAnimal(Animal a) { Animals.Remove(a); AnimalRemoved?.Invoke(a); }

    // ================================================================= main tick =================================================================

    public void Tick(float dt)
    {
        // Fixed 50 ms sim steps keep behaviour independent of render frame rates.
        while (dt > 0)
        {
            // Splits the frame into 50 ms slices, for example dt = 0.12 gives steps of 0.05, 0.05
            // and 0.02; a zero or negative dt runs no step.
            float step = MathF.Min(dt, 0.05f);
            dt -= step;
            SimStep(step);
        }
    }

    private void SimStep(float dt)
    {
        SimTime += dt;
        // The clock advances first, so hourly and daily handlers fire before any agent moves in
        // this slice.
        AdvanceClock(dt);

        UpdateSpawns(dt);

        // Iterates backwards and re-checks the bound because an update may remove its own item or
        // others from the list mid-loop.
        for (int i = Vehicles.Count - 1; i >= 0; i--) if (i < Vehicles.Count) Vehicles[i].Update(this, dt);
        Barrier?.Update(this, dt);
        for (int i = Parties.Count - 1; i >= 0; i--) if (i < Parties.Count) Parties[i].Update(this, dt);
        for (int i = Guests.Count - 1; i >= 0; i--) if (i < Guests.Count) Guests[i].Update(dt);
        for (int i = Staff.Count - 1; i >= 0; i--) if (i < Staff.Count) Staff[i].Update(dt);
        for (int i = Animals.Count - 1; i >= 0; i--) if (i < Animals.Count) Animals[i].Update(dt);

        UpdateFeatures(dt);

        _envTimer += dt;
        // The environment runs roughly every 1.5 s of sim time, and any overshoot beyond the
        // threshold is discarded when the timer is zeroed, while still passing a fixed 1.5.
        if (_envTimer > 1.5f) { _envTimer = 0; UpdateEnvironment(1.5f); CheckMilestones(); }

        _noiseTimer += dt;
        // The noise field is rebuilt about every 2.5 s rather than every step, because it sprays
        // every source over many cells.
        if (_noiseTimer > 2.5f) { _noiseTimer = 0; UpdateNoise(); }
    }

    private void AdvanceClock(float dt)
    {
        // One game hour lasts 15 sim seconds, so a full day is 360 s of Tick time.
        Clock.Hour += dt / Clock.SecondsPerHour;
        if (Clock.Hour >= 24f)
        {
            // Subtracting 24 instead of zeroing keeps the fractional overshoot, and the day is
            // incremented before OnNewDay so the handler sees the new day number.
            Clock.Hour -= 24f;
            Clock.Day++;
            OnNewDay();
        }
        int h = (int)Clock.Hour;
        // Fires the hourly handler once per change of whole hour; after midnight h drops from 23
        // to 0, which also counts as a change.
        if (h != _lastHour)
        {
            _lastHour = h;
            OnNewHour(h);
        }
    }

    private void OnNewHour(int h)
    {
        // Hourly handlers run in this fixed order each game hour; goals are checked last, after
        // every other hourly change has been applied.
        ScheduleArrivals(h);
        UpdateWeather(h);
        RandomEvents(h);
        TickResearch();
        HourlyServices(h);
        foreach (var p in Parties) p.OnHour(this, h);
        SeasonHourly();
        OffersHourly(h);
        BookingsHourly(h);
        StaffHourly(h);
        CheckGoals();
    }

    private void OnNewDay()
    {
        // Wages + upkeep + loan interest (interest always, even in the red — that's what bankruptcy feels like).
        float wages = 0;
        // Sums every staff member's wage into one daily charge.
        foreach (var s in Staff) wages += s.Wage;
        Eco.Spend(wages, Loc.N("Staff wages"));

        float upkeep = 0;
        foreach (var s in Structures) upkeep += UpkeepOf(s);
        // Seasonal scaling is applied to the summed upkeep of all structures before it is charged.
        upkeep *= SeasonUpkeepMul;
        Eco.Spend(upkeep, Loc.N("Upkeep"));
        // Interest is 0.3% of the outstanding loan per day, for example a 100000 loan costs 300,
        // and it is charged whatever the balance.
        if (Eco.Loan > 0) Eco.Spend(Eco.Loan * Economy.DailyInterest, Loc.N("Loan interest"));

        DailyServices();

        // Passes the current guest count and the review rating into the day's closing, before
        // the per-day counters below are reset.
        Eco.CloseDay(Clock.Day, Guests.Count, Reviews.Rating);

        // Daily counters are zeroed only after CloseDay has read the day's figures.
        foreach (var s in Structures) { s.RevenueToday = 0; s.UsesToday = 0; }
        foreach (var f in Features) f.VisitorsToday = 0;
        Stats.TurnedAwayToday = 0; Stats.ArrivalsToday = 0;
        Stats.DecayDaily();
        OnNewSeasonDay();

        // Reads the ledger entry CloseDay just produced; the message uses Day - 1 because the
        // clock has already rolled over.
        var ledger = Eco.History[^1];
        Post(Loc.F("Day {0} closed: income {1}, expenses {2}, profit {3}.",
            Clock.Day - 1, MathUtil.Money(ledger.Income), MathUtil.Money(ledger.Expenses), MathUtil.Money(ledger.Profit)),
            ledger.Profit >= 0 ? MsgKind.Good : MsgKind.Bad);
        // The bank warning needs both a balance below -5000 and a loan of at least 247500.
        if (Eco.Money < -5000 && Eco.Loan >= 247500f)
            Post(Loc.T("The bank called. They used words like 'liquidation' and 'goat auction'. Get back into the black!"), MsgKind.Bad);
    }

    // ================================================================= queries / analytics =================================================================

    public int CountUnits(bool freeOnly = false)
    {
        int n = 0;
        // Counts every unit of every structure, or only the free ones when freeOnly is set.
        foreach (var s in Structures) foreach (var u in s.Units) if (!freeOnly || u.Free) n++;
        return n;
    }

    public int GuestsOnSite
    {
        get
        {
            int n = 0;
            // Relies on PartyState's numeric order: every state from Greeted up to, but not
            // including, Gone counts as on site.
            foreach (var p in Parties)
                if (p.State >= PartyState.CheckIn && p.State < PartyState.Gone) n += p.Members.Count;
            return n;
        }
    }

    public float AverageHappiness
    {
        get
        {
            float sum = 0; int n = 0;
            // Averages only guests whose party is Staying, and returns 0 rather than dividing by
            // zero when there are none.
            foreach (var g in Guests) if (g.Party.State == PartyState.Staying) { sum += g.Happiness; n++; }
            return n == 0 ? 0 : sum / n;
        }
    }

    /// <summary>Campsite value: cash + asset resale + owned-parcel value − loans.</summary>
    public float CampValue
    {
        get
        {
            float v = Eco.Money - Eco.Loan;
            // Structures count at 60% of their build cost and owned parcels at 80% of their price,
            // for example money 10000, loan 5000 and one 2000 structure give 6200.
            foreach (var s in Structures) v += s.Def.Cost * 0.6f;
            for (int i = 0; i < Parcel.Length; i++) if (Parcel[i] == ParcelState.Owned) v += ParcelPrice[i] * 0.8f;
            return v;
        }
    }

    public IEnumerable<Structure> StructuresWith(Service s)
    {
        // A lazy sequence, so it reflects Structures at the moment it is enumerated, not when it
        // is called.
        foreach (var st in Structures) if (st.Def.Service == s) yield return st;
    }

    public bool Has(Service s)
    {
        foreach (var st in Structures) if (st.Def.Service == s) return true;
        return false;
    }

    // ================================================================= unlock checks =================================================================

    public bool IsUnlocked(BuildDef d, out string why)
    {
        why = null;
        // Checks run in order and return the first failing reason: research, day, rating, then
        // uniqueness.
        if (d.Science is { } sc && !Research.Has(sc)) { why = Loc.F("Research {0} first", Loc.T(Sciences.Get(sc).Name)); return false; }
        if (d.UnlockDay > Clock.Day) { why = Loc.F("Unlocks on day {0}", d.UnlockDay); return false; }
        // A rating requirement fails with fewer than three reviews, even if the current rating is
        // high enough.
        if (d.UnlockRating > 0 && (Reviews.Count < 3 || Reviews.Rating < d.UnlockRating)) { why = Loc.F("Needs a {0:0.0}★ rating (3+ reviews)", d.UnlockRating); return false; }
        if (d.Unique) foreach (var s in Structures) if (s.Def == d) { why = Loc.T("You already have one"); return false; }
        return true;
    }

    // ================================================================= goals =================================================================

    private void CheckGoals()
    {
        // Completion is latched, and a map with no goals can never complete.
        if (GoalsComplete || Map.Goals.Count == 0) return;
        // Every goal must reach its target in the same check; one shortfall stops the whole test.
        foreach (var g in Map.Goals) if (g.Value(this) < g.Target) return;
        GoalsComplete = true;
        Post(Loc.F("SCENARIO COMPLETE! {0} is officially a Proper Campsite. The mayor sends a fruit basket (bananas: 2, slightly bruised). Keep playing as long as you like!", Loc.T(Map.CampName)), MsgKind.Good);
    }

    // ================================================================= car park / barrier =================================================================

    /// <summary>Lay the fixed parking bays and the entry barrier just inside the gate, on cells whose terrain can be built on.</summary>
    private void LayCarPark()
    {
        int row = ParcelRows;
        // Six candidate bays in the four rows just below ParcelRows: the left side (-1) gets four,
        // the right side (+1) gets two.
        foreach (var (side, z) in new[] {
            (-1, row - 4), (-1, row - 3),
            ( 1, row - 2), (-1, row - 2),
            ( 1, row - 1), (-1, row - 1),
        })
        {
            // A bay spans two cells, the near one directly beside the entrance column and the far
            // one a column further out.
            int gx = EntranceX + side, fx = EntranceX + side * 2;
            if (!InBounds(fx, z)) continue;
            int near = Idx(gx, z), far = Idx(fx, z);
            // A bay is laid only if both of its cells have buildable terrain; otherwise that row
            // and side gets no bay.
            if (!IsBuildableTerrain(near) || !IsBuildableTerrain(far)) continue;
            PaveCarPark(near); PaveCarPark(far);
            // The bay centre sits 1.5 cells to the side of the entrance lane, halfway into its
            // row.
            Bays.Add(new ParkingBay { Side = side, NearCell = near, FarCell = far,
                Center = new Vector3(EntranceLaneX + side * Cell * 1.5f, 0, (z + 0.5f) * Cell) });
        }
        // The barrier: across the entrance road just south of the bays. The cell it sits on is paved too.
        int postZ = row - 5;
        // The barrier post occupies the cell left of the entrance, one row south of the lowest bay
        // row.
        int postCell = Idx(EntranceX - 1, postZ);
        if (!IsBuildableTerrain(postCell)) return;
        PaveCarPark(postCell);
        // Marking the post cell as blocked, alongside the fixed road flag, keeps it out of
        // building.
        Blocked[postCell] = true; // nothing may build across the entrance
        // The barrier sits a fifth of a cell into its row, and it is created only when the post
        // cell could be paved.
        Barrier = new EntryBarrier(new Vector3(EntranceLaneX, 0, postZ * Cell + Cell * 0.2f), postCell);
    }

    /// <summary>Turn a cell into fixed parking tarmac.</summary>
    private void PaveCarPark(int cell)
    {
        Surf[cell] = Surface.Parking;
        FixedRoad[cell] = true;
    }

    /// <summary>A fixed cell off the entrance column is car park; the entrance column itself is the road.</summary>
    private bool IsCarPark(int cell) => FixedRoad[cell] && cell % W != EntranceX;

    /// <summary>The refusal for the handlers — why selecting a fixed ground cell isn't allowed.</summary>
    public string FixedCellReason(int cell) => IsCarPark(cell)
        ? Loc.T("That's the car park. Without it they'd park on your flowers.")
        : Loc.T("That's the entrance road. Guests need it. Probably.");

    /// <summary>A bay stays only while both its cells are free of structures and still grass or parking; otherwise its
    /// ground is released and the bay dropped. The barrier's post cell is treated the same way.</summary>
    private void SettleCarPark()
    {
        // A cell counts as clear when no structure stands on it and its surface is still grass or
        // parking.
        bool Clear(int j) => StructAt[j] < 0 && (Surf[j] == Surface.None || Surf[j] == Surface.Parking);
        // Backwards so RemoveAt does not skip the next bay; a clear bay gets its parking surface
        // restored.
        for (int i = Bays.Count - 1; i >= 0; i--)
        {
            var bay = Bays[i];
            if (Clear(bay.NearCell) && Clear(bay.FarCell)) Surf[bay.NearCell] = Surf[bay.FarCell] = Surface.Parking;
            else { FixedRoad[bay.NearCell] = FixedRoad[bay.FarCell] = false; Bays.RemoveAt(i); }
        }
        if (Barrier != null)
        {
            // Losing the post cell clears its fixed and blocked flags and removes the barrier
            // entirely.
            if (Clear(Barrier.PostCell)) Surf[Barrier.PostCell] = Surface.Parking;
            else { FixedRoad[Barrier.PostCell] = false; Blocked[Barrier.PostCell] = false; Barrier = null; }
        }
    }

    // ================================================================= parking bays =================================================================

    /// <summary>Claim the first free bay for a vehicle whose party is here. Vehicles towing a trailer or too long for a bay
    /// get none.</summary>
    private ParkingBay ClaimBay(Vehicle v)
    {
        // Ownerless vehicles, vehicles towing a trailer and vehicles longer than BayMaxLength
        // never get a bay.
        if (v.Owner == null || v.Trailer != null || v.Length > BayMaxLength) return null;
        // Bays are taken in list order, so earlier-laid bays fill first.
        foreach (var bay in Bays) if (bay.Free)
        {
            // The claim is recorded on both sides, the bay's occupant and the party's Bay, so
            // ReleaseBay can undo it from the party alone.
            bay.Occupant = v.Owner;
            v.Owner.Bay = bay;
            BayParkings++;
            return bay;
        }
        return null;
    }

    /// <summary>The party drove off: their bay is free again.</summary>
    internal void ReleaseBay(Party p)
    {
        // Does nothing for a party with no bay, so calling it twice is harmless.
        if (p.Bay == null) return;
        p.Bay.Occupant = null;
        p.Bay = null;
    }

    // ================================================================= the reversing manoeuvre =================================================================

    /// <summary>Where a car lines up in the lane before reversing into its bay.</summary>
    private Vector3 BayApproach(ParkingBay b) => new(EntranceLaneX + LaneOffset, 0, b.Center.Z + (b.Side < 0 ? 4.5f : 3.5f));

    /// <summary>Reverse out of the bay along its own line into the lane, then free the bay.</summary>
    private void EnqueueBackOut(Party p, bool northward)
    {
        if (p.Bay == null) return;
        var bay = p.Bay;
        var v = p.Car;
        v.Plan.Enqueue(() =>
        {
            // The lambda runs when the plan step is dequeued, so the car's position, yaw and the
            // barrier are read at that moment, not when it is queued.
            var step = northward ? Vector3.Forward : Vector3.Back;
            float backUp = 2.4f;
            if (!northward && Barrier != null) // don't reverse through the barrier
                backUp = Math.Clamp(bay.Center.Z - Barrier.Pos.Z - v.Length * 0.5f - 0.4f, 0.6f, backUp);
            // The target lies backUp metres from the bay centre, away from the car's facing
            // direction, on the lane line.
            float sx = EntranceLaneX + (northward ? LaneOffset : -LaneOffset), sz = bay.Center.Z - step.Z * backUp;
            return VPath.Move(v.Pos, v.Yaw, new Vector3(sx, 0, sz), YawOfDir(step), true, 1.6f);
        });
        // The bay is freed only after the reversing move has been dequeued, so it stays occupied
        // while the car is still in it.
        v.Plan.Enqueue(() => { ReleaseBay(p); return null; });
    }

    // ================================================================= derived fields: beauty & amenity maps =================================================================

    /// <summary>Precompute the spatial maps from the ground + structures.</summary>
    public void RecomputeStatic()
    {
        // The scratch buffer is allocated once and reused; beauty is accumulated here and copied
        // into BeautyMap in one step at the end.
        _staticBeautyBuf ??= new float[W * H];
        var beauty = _staticBeautyBuf;
        Array.Clear(beauty);

        // Coverage maps are rebuilt from scratch each time, so demolished structures stop covering
        // cells.
        Array.Clear(WifiMap); Array.Clear(BinMap); Array.Clear(LightMap);
        Array.Clear(AidMap); Array.Clear(WatchMap); Array.Clear(RecycleMap);

        float sceneryMul = SceneryMul;
        for (int gz = 0; gz < H; gz++) for (int gx = 0; gx < W; gx++)
        {
            int c = Idx(gx, gz);
            // Trees add a radius-2 splash, scaled by the scenery multiplier; water adds a wider,
            // weaker radius-4 one.
            if (Tree[c] > 0) Splat(beauty, gx, gz, 2, 2.2f * sceneryMul); // trees are the main beauty source
            if (Ter[c] == Terrain.Water) Splat(beauty, gx, gz, 4, 0.9f);
            if (Flattened[c]) beauty[c] += 0.5f;                          // levelled ground
        }
        foreach (var s in Structures)
        {
            int gx = (int)(s.Center.X / Cell), gz = (int)(s.Center.Z / Cell);
            // The scenery multiplier applies only to positive beauty on Scenery-category
            // structures; ugly ones keep their full penalty.
            float beautyVal = s.Def.Beauty * (s.Def.Category == "Scenery" && s.Def.Beauty > 0 ? sceneryMul : 1);
            // The splash radius grows with footprint, for example a 4×2 structure spreads over 3 +
            // 2 = 5 cells; near-zero values are skipped.
            if (MathF.Abs(beautyVal) > 0.01f) Splat(beauty, gx, gz, 3 + Math.Max(s.SX, s.SZ) / 2, beautyVal);
            if (s.Def.Coverage > 0)
            {
                // Bins and recycling banks have their range scaled by BinRangeMul; other services
                // use their raw Coverage.
                float r = s.Def.Coverage * (s.Def.Service is Service.Bin or Service.Recycling ? BinRangeMul : 1);
                var map = s.Def.Service switch
                {
                    Service.Wifi => WifiMap, Service.Bin => BinMap, Service.Light => LightMap,
                    Service.Recycling => BinMap, // recycling banks collect waste as well as sorting it
                    Service.FirstAid => AidMap, Service.Watch => WatchMap, _ => null
                };
                if (map != null) Cover(map, s.Center, r);
                // Recycling marks both BinMap and RecycleMap; the second map speeds litter decay
                // in UpdateEnvironment.
                if (s.Def.Service == Service.Recycling) Cover(RecycleMap, s.Center, r);
            }
            // Lodgings and the listed staffed services light a 7-unit radius, in world units
            // because Cover divides by Cell.
            if (s.Def.IsLodging || s.Def.Service is Service.Reception or Service.Toilet or Service.Shower or Service.Food
                 or Service.Bar or Service.Restaurant or Service.Vending or Service.Sauna or Service.HotTub or Service.Arcade
                 or Service.Cinema or Service.Laundry or Service.FirstAid or Service.Watch) Cover(LightMap, s.Center, 7); // lit buildings light their surroundings
        }
        Array.Copy(beauty, BeautyMap, beauty.Length);
    }

    private void Splat(float[] map, int cx, int cz, int r, float v)
    {
        // Contributions add on top of existing values, so overlapping sources stack.
        for (int z = cz - r; z <= cz + r; z++) for (int x = cx - r; x <= cx + r; x++)
        {
            if (!InBounds(x, z)) continue;
            float d = MathF.Sqrt((x - cx) * (x - cx) + (z - cz) * (z - cz));
            if (d > r + 0.5f) continue;
            // Linear falloff v·(1 − d/(r+1)): with r = 2 and v = 2.2, the centre gets 2.2, d = 1
            // gets 1.47, and the corner-ish d ≈ 2.24 still gets 0.56, since cells up to r + 0.5
            // are kept.
            map[Idx(x, z)] += v * (1 - d / (r + 1));
        }
    }

    private void Cover(bool[] map, Vector3 center, float radius)
    {
        // Radius is in world units; the scan square is rounded up to whole cells, then trimmed by
        // true distance to each cell centre.
        int r = (int)MathF.Ceiling(radius / Cell);
        int cx = (int)(center.X / Cell), cz = (int)(center.Z / Cell);
        for (int z = cz - r; z <= cz + r; z++) for (int x = cx - r; x <= cx + r; x++)
        {
            if (!InBounds(x, z)) continue;
            if (CellCenter(x, z).DistanceTo(center) > radius) continue;
            map[Idx(x, z)] = true;
        }
    }

    /// <summary>Beauty at a cell: natural/scenery value minus a litter penalty and worn grass.</summary>
    public float BeautyAt(int idx)
    {
        float v = BeautyMap[idx];
        // For example, base 3 with litter 0.4 on grass with wear 0.2 gives 3 − 1 − 1 = 1; wear
        // counts only on grass.
        v -= Litter[idx] * 2.5f;
        if (Surf[idx] == Surface.None) v -= Wear[idx] * 5f;
        return v;
    }

    /// <summary>Total litter in the square of radius r around a cell.</summary>
    public float LitterAround(int idx, int r)
    {
        var (gx, gz) = XZ(idx);
        float total = 0;
        // Sums over a (2r+1)-square, skipping off-map cells, so cells near the edge sum fewer
        // cells.
        for (int z = -r; z <= r; z++) for (int x = -r; x <= r; x++) if (InBounds(gx + x, gz + z)) total += Litter[Idx(gx + x, gz + z)];
        return total;
    }

    /// <summary>Average wear of the open grass around a cell, for the guests' complaints (a single bald patch doesn't make a row ugly).</summary>
    public float WearAround(int idx, int r)
    {
        var (gx, gz) = XZ(idx);
        float sum = 0; int n = 0;
        for (int z = -r; z <= r; z++) for (int x = -r; x <= r; x++)
        {
            if (!InBounds(gx + x, gz + z)) continue;
            int c = Idx(gx + x, gz + z);
            // Only open grass without a structure counts; with no such cell the result is 0.
            if (Surf[c] == Surface.None && StructAt[c] < 0) { sum += Wear[c]; n++; }
        }
        return n > 0 ? sum / n : 0;
    }

    /// <summary>
    /// Lights are off until SimTime reaches PowerCutUntil.
    /// </summary>
    public bool LightsOn => SimTime >= PowerCutUntil;
    /// <summary>
    /// A negative cell index, as from an off-map position, counts as not covered.
    /// </summary>
    public bool Watched(Vector3 p) { int c = CellAt(p); return c >= 0 && WatchMap[c]; }
    public bool NearFirstAid(Vector3 p) { int c = CellAt(p); return c >= 0 && AidMap[c]; }

    private void UpdateEnvironment(float dt)
    {
        // Wetness (rain) slowly dries after.
        bool rainy = Weather is Weather.Rain or Weather.Storm;
        // Wetness moves towards 1 at 0.03 per update in rain or storm, and back towards 0 at 0.009
        // when dry, given the fixed dt of 1.5.
        Wetness = MathUtil.Approach(Wetness, rainy ? 1 : 0, dt * (rainy ? 0.02f : 0.006f));

        // Grass recovers wear when it stays dry.
        if (!rainy)
        {
            float regen = 0.0012f * dt * RegrowMul;
            // Wear regrows only in dry weather, and never goes below zero.
            for (int i = 0; i < Wear.Length; i++) if (Wear[i] > 0) Wear[i] = MathF.Max(0, Wear[i] - regen);
        }
        float decay = 0.0015f * dt * LitterDecayMul;
        // Litter under recycling coverage decays five times faster.
        for (int i = 0; i < Litter.Length; i++) if (Litter[i] > 0) Litter[i] = MathF.Max(0, Litter[i] - (RecycleMap[i] ? decay * 5 : decay));

        // Handymen maintain.
        bool handyman = false;
        // A single on-duty handyman anywhere on site is enough to stop the paid outside repair
        // below.
        foreach (var s in Staff) if (s.Role == StaffRole.Handyman && s.OnDuty(Clock.Hour)) handyman = true;
        foreach (var s in Structures)
        {
            // Age grows in sim seconds, 1.5 per update.
            s.Age += dt;
            // Campfires and bars get dirtier by 0.015 per update, capped at 100.
            if (s.Def.Service is Service.Campfire or Service.Bar) s.Dirt = MathF.Min(100, s.Dirt + 0.01f * dt);
            // A structure broken for over 60 sim seconds, four game hours, is repaired for 250
            // when no handyman is on duty.
            if (s.Broken && !handyman && SimTime - s.BrokenSince > 60)
                { s.Broken = false; Eco.Spend(250, Loc.N("Repairs")); Post(Loc.F("A plumber from the village fixed {0}, tutted for ten minutes and charged €250. A handyman would be cheaper.",
                    FacilityNames.Display(s.Name)), MsgKind.Money, s.Center, s); }
        }
    }

    // ================================================================= noise field =================================================================

    private void UpdateNoise()
    {
        _noiseSources.Clear();
        float h = Clock.Hour;
        // Night runs from 22:00 until 07:00 and selects each structure's night noise level.
        bool night = h >= 22f || h < 7f;

        foreach (var s in Structures)
        {
            float n = night ? s.Def.NoiseNight : s.Def.NoiseDay;
            // Silent or closed structures are left out entirely.
            if (n <= 0 || !s.Def.IsOpen(h)) continue;
            // Occupancy counts people inside plus occupied points, for example 3 inside gives a
            // venue factor of 0.3 + 0.5 = 0.8; empty gives 0.3, six or more gives 1.3.
            int inside = s.Inside; foreach (var u in s.Points) if (u.Occupant != null) inside++;
            switch (s.Def.Service) { case Service.Bar: case Service.Play: case Service.Stage: case Service.Restaurant: case Service.HotTub: case Service.Bouncy: case Service.Splash: case Service.Cinema:
                n *= 0.3f + MathF.Min(1, inside / 6f); break; } // venues only get loud when there's somebody in them
            n *= NoiseMul;
            if (night && Watched(s.Center)) n *= 0.6f; // nobody shouts in front of a guard
            if (night && Enacted(PolicyId.QuietHours)) n *= 0.65f;
            if (HappyHourNow && s.Def.Kind is BuildKind.Bar or BuildKind.CocktailShack) n *= 1.4f; // happy hour crowds round the bar
            _noiseSources.Add((s.Center, n));
        }
        foreach (var f in Features)
        {
            float n = f.NoiseLevel(h);
            if (n <= 0) continue;
            // A racetrack emits from about six points spaced along its loop at 85% level instead
            // of from one centre.
            if (f.Kind == FeatureKind.Racetrack && f.Loop.Count > 0)
                for (int i = 0; i < f.Loop.Count; i += Math.Max(1, f.Loop.Count / 6)) _noiseSources.Add((f.Loop[i], n * 0.85f));
            else _noiseSources.Add((f.Kind == FeatureKind.Festival ? f.StagePos : f.Center, n));
        }
        foreach (var g in Guests)
        {
            if (g.Party.State != PartyState.Staying) continue;
            // Sleeping guests are skipped, except snorers, who still add a level-13 source.
            if (g.Asleep) { if (g.Has(Trait.Snorer)) _noiseSources.Add((g.Pos, 13)); continue; }
            // Night guards and quiet hours each reduce guest noise, and the two multiply, for
            // example 0.5 × 0.6 = 0.3.
            float mul = (night && Watched(g.Pos) ? 0.5f : 1f) * (night && Enacted(PolicyId.QuietHours) ? 0.6f : 1f);
            // Party animals get loud near their pitch in the evening unless their party has been quietened;
            // karaoke menaces make noise while at the bar.
            if (g.Has(Trait.PartyAnimal) && (h >= 19f || h < 3f) && g.Party.QuietUntil < SimTime && MathUtil.FlatDistSq(g.Pos, g.Party.Home) < 64)
                _noiseSources.Add((g.Pos, 26 * mul));
            if (g.Has(Trait.KaraokeMenace) && g.CurrentService == Service.Bar)
                _noiseSources.Add((g.Pos, 14 * mul));
        }

        // Spray additively from each source, out to a reach that grows with its level.
        Array.Clear(NoiseMap);
        foreach (var (p, level) in _noiseSources)
        {
            // Reach is 1.2× the level, capped at 90, for example a party animal at 26 reaches 31.2
            // units.
            float reach = MathF.Min(level * 1.2f, 90f);
            int r = (int)(reach / Cell); int cx = (int)(p.X / Cell), cz = (int)(p.Z / Cell);
            for (int z = cz - r; z <= cz + r; z++) for (int x = cx - r; x <= cx + r; x++)
            {
                if (!InBounds(x, z)) continue;
                float dx = (x + 0.5f) * Cell - p.X, dz = (z + 0.5f) * Cell - p.Z;
                float d = MathF.Sqrt(dx * dx + dz * dz);
                if (d > reach) continue;
                // Level falls with distance over 12 units and is further halved linearly out to
                // the reach edge, and overlapping sources add up.
                NoiseMap[Idx(x, z)] += level / (1 + d / 12f) * (1 - d / reach * 0.5f);
            }
        }
    }

    /// <summary>The loudest thing near a position right now.</summary>
    public string LoudestSourceNear(Vector3 p)
    {
        // Falls back to the default name when no source gives a positive value.
        float best = 0; string name = Loc.N("mysterious noises");
        foreach (var s in Structures)
        {
            // Uses each def's raw day/night noise with the same distance falloff, but without the
            // occupancy, policy or guest adjustments of UpdateNoise.
            float v = (Clock.IsNight ? s.Def.NoiseNight : s.Def.NoiseDay) / (1 + s.Center.DistanceTo(p) / 12f);
            if (v > best) { best = v; name = FacilityNames.Display(s.Name); }
        }
        foreach (var f in Features)
        {
            float v = f.NoiseLevel(Clock.Hour) / (1 + f.Center.DistanceTo(p) / 12f);
            if (v > best) { best = v; name = f.Name; }
        }
        return Loc.T(name);
    }

    // ================================================================= features =================================================================

    private void UpdateFeatures(float dt)
    {
        foreach (var f in Features)
        {
            if (f.UfoActive)
            {
                // The UFO timer counts down only while active and switches the effect off at zero.
                f.UfoTimer -= dt;
                if (f.UfoTimer <= 0) f.UfoActive = false;
            }
            if (f.GaryTimer > 0) f.GaryTimer -= dt;
        }
    }

    // ================================================================= weather & environment events =================================================================

    private void UpdateWeather(int h)
    {
        _weatherHours++;
        // Weather is redrawn every fourth hourly call; temperature still updates every hour.
        if (_weatherHours < 4) { UpdateTemperature(h); return; }
        _weatherHours = 0;

        var prev = Weather;
        // Persistent, chance-driven markov-ish changes. Heatwaves are short-ish and nasty.
        float r = Rng.F();
        Weather = Weather switch
        {
            Weather.Sunny => r < 0.62f ? Weather.Sunny : r < 0.86f ? Weather.Cloudy : r < 0.96f ? Weather.Heatwave : Weather.Rain,
            Weather.Cloudy => r < 0.38f ? Weather.Sunny : r < 0.72f ? Weather.Cloudy : r < 0.96f ? Weather.Rain : Weather.Storm,
            Weather.Rain => r < 0.45f ? Weather.Cloudy : r < 0.78f ? Weather.Rain : r < 0.95f ? Weather.Sunny : Weather.Storm,
            Weather.Storm => r < 0.6f ? Weather.Rain : Weather.Cloudy,
            Weather.Heatwave => r < 0.5f ? Weather.Heatwave : r < 0.95f ? Weather.Sunny : Weather.Storm,
            _ => Weather.Sunny
        };
        // Seasonal and then machine overrides may replace the drawn state before the change is
        // announced.
        Weather = SeasonalWeather(Weather);
        Weather = MachineWeather(Weather);
        UpdateTemperature(h);

        // A message is posted only when the final state differs from the previous one.
        if (prev != Weather)
        {
            string msg = Weather switch
            {
                Weather.Sunny => Loc.T(Rng.Pick("Weather: sunshine! Sunscreen sales up 400%. Common sense sales flat.", "The sun is out. So are the socks-and-sandals.")),
                Weather.Cloudy => Loc.T(Rng.Pick("Weather: cloudy. The British guests feel right at home.", "Clouds have rolled in. The sky looks like porridge.")),
                Weather.Rain => Loc.T(Rng.Pick("Weather: rain. Tents are becoming waterbeds. The ducks are delighted.", "It's raining. Guests are retreating to tents, caravans and the bar.")),
                Weather.Storm => Loc.T(Rng.Pick("STORM WARNING! Hold on to your awnings. And your children.", "Thunderstorm! Somebody's gazebo is now in the next county.")),
                Weather.Heatwave => Loc.T(Rng.Pick("HEATWAVE! It's 36°C. The Lobster Club is ecstatic. The pool is soup.", "Heatwave: guests are melting into their camping chairs.")),
                _ => Loc.T("")
            };
            Post(msg, Weather is Weather.Rain or Weather.Storm ? MsgKind.Bad : MsgKind.Info);
            if (Weather == Weather.Storm)
                foreach (var g in Guests) if (g.Party.State == PartyState.Staying && g.Party.Acc == Accommodation.Tent) g.Think(ThoughtKind.Storm, null, 150, true);
        }
    }

    private void UpdateTemperature(int h)
    {
        float baseT = Weather switch { Weather.Heatwave => 34, Weather.Sunny => 25, Weather.Cloudy => 20, Weather.Rain => 17, Weather.Storm => 18, _ => 22 };
        // Daily swing of ±5, peaking at 15:00 and lowest at 03:00, so sunny at 15:00 is 30 before
        // the seasonal offset.
        float diurnal = MathF.Sin((h - 9) / 24f * MathF.PI * 2) * 5;
        Temperature = baseT + diurnal + SeasonTempOffset;
    }

    // ================================================================= helpers =================================================================

    private bool Ready(string key, float hoursCooldown)
    {
        // Cooldowns are in game hours, converted at 15 sim seconds per hour; a key never fired is
        // always ready.
        if (_eventLast.TryGetValue(key, out float last) && SimTime - last < hoursCooldown * Clock.SecondsPerHour) return false;
        return true;
    }

    private void Fired(string key) => _eventLast[key] = SimTime;

    /// <summary>
    /// Returns the first accessible feature of that kind, or null if there is none.
    /// </summary>
    private Feature FeatureOf(FeatureKind k) { foreach (var f in Features) if (f.Kind == k && f.Access) return f; return null; }

    private List<Guest> StayingGuests()
    {
        // Builds a fresh list, so callers can change Guests while iterating the result.
        var list = new List<Guest>();
        foreach (var g in Guests) if (g.Party.State == PartyState.Staying) list.Add(g);
        return list;
    }
}
