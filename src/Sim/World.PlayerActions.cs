/*
 * Holds the whole campsite state and applies the player's building, land, attraction and staff
 * actions to it. The map is a flat grid of 3-unit cells indexed z*W+x, with per-cell arrays for
 * terrain, surface, trees and structure ids, and land is sold in 8x8-cell parcels. Each Can*
 * method checks the rules and gives a reason, and the matching action spends money, changes the
 * grid, refreshes road access of nearby lodgings, calls RecomputeStatic and raises an event. The
 * constructor must run in order: allocate the arrays, lay the base terrain, let the map paint over
 * it, price the parcels, lay the entrance, then build the pathfinder.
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
    public readonly List<Structure> Structures = new();
    public readonly List<Party> Parties = new();
    public readonly List<Guest> Guests = new();
    public readonly List<Vehicle> Vehicles = new();
    public readonly List<StaffMember> Staff = new();
    public readonly List<Animal> Animals = new();
    public readonly List<Feature> Features = new();
    public readonly List<Message> Messages = new();
    public readonly Economy Eco = new();
    public readonly Research Research = new();
    public readonly Clock Clock = new();
    public readonly Stats Stats = new();
    public readonly ReviewBook Reviews = new();
    public float Temperature = 24f;

    /// <summary>
    /// Ids from NextId start at 1, so they never clash with the -1 that marks an empty cell in
    /// StructAt.
    /// </summary>
    private int _nextId = 1;
    /// <summary>
    /// Mirrors Structures by id. AddStructure and RemoveStructure keep the two in step, and
    /// FindStructure resolves the ids stored in StructAt through it.
    /// </summary>
    private readonly Dictionary<int, Structure> _structById = new();
    private int _lastHour = 8;

    // effects ------------------------------------------------------------------------------------
    public readonly List<ParkingBay> Bays = new();
    private readonly List<(Vector3 Pos, float Power)> _noiseSources = new();
    private readonly Dictionary<string, float> _eventLast = new();
    private readonly List<float> _pending = new();
    public readonly Dictionary<string, float> MilestonesEarned = new();

    // gigs ---------------------------------------------------------------------------------------
    public readonly List<Offer> OpenOffers = new();
    public readonly List<Booking> Bookings = new();
    private readonly List<Party> _busRiders = new();
    private readonly List<(float Hour, int Arrived)> _bookedArrivals = new();
    private readonly Dictionary<Accommodation, float> _turnAwayMsg = new();
    private readonly HashSet<BuildKind> _varietyKinds = new();
    private int _varietyCache = -1;
    private float _varietyAt = -1;
    private float _boostMul = 1f;
    private int _gigDay = -1, _gigStage = -1;

    // policies -----------------------------------------------------------------------------------
    public readonly HashSet<PolicyId> PolicySet = new();

    // traffic ------------------------------------------------------------------------------------
    private readonly List<int> _route = new();
    private float _trafficTimer = 3f;

    // season reviews -----------------------------------------------------------------------------
    public readonly List<SeasonReport> SeasonReports = new();

    // events -------------------------------------------------------------------------------------
    int _ssDay = 1;

    // ---- construction ---------------------------------------------------------------------------

    public bool CanPlace(BuildDef d, int x, int z, int rot, out string reason, out int cost)
    {
        reason = null;
        // Cost starts at the definition's price. Only footprint placements add tree clearing, and
        // only after the whole footprint passes, so an early failure reports the base price.
        cost = d.Cost;
        if (!IsUnlocked(d, out var why)) { reason = why; return false; }
        // Underpasses skip the footprint loop entirely: CanPlaceUnderpass decides, and no tree
        // clearing is added to their cost.
        if (d.Kind == BuildKind.Underpass)
        {
            if (!CanPlaceUnderpass(d, x, z, rot, out reason)) return false;
            if (!Eco.CanAfford(cost)) { reason = Loc.F("Not enough money ({0})", MathUtil.Money(cost)); return false; }
            return true;
        }
        var (sx, sz) = Footprint(d, rot);
        int trees = 0;
        for (int z2 = z; z2 < z + sz; z2++)
            for (int x2 = x; x2 < x + sx; x2++)
            {
                // The checks run in a fixed order, so the first failing rule decides the reason
                // shown. The bounds test comes before Idx, so an off-map cell never indexes the
                // arrays.
                if (!InBounds(x2, z2) || !IsLandRow(z2)) { reason = Loc.T("Outside the map"); return false; }
                int i = Idx(x2, z2);
                if (!IsOwned(x2, z2)) { reason = Loc.T("You don't own this land (buy it in the Land tab)"); return false; }
                if (!IsBuildableTerrain(i)) { reason = Ter[i] == Terrain.Water ? Loc.T("Can't build on water. Not even a houseboat.") : Loc.T("Unsuitable ground"); return false; }
                if (StructAt[i] >= 0) { reason = Loc.T("Something is already here"); return false; }
                if (Surf[i] != Surface.None) { reason = Loc.T("Remove the road or path first"); return false; }
                // Trees don't block placement; they are charged. A footprint covering 2 tree cells
                // costs d.Cost + 2 * TreeClearCost.
                if (Tree[i] > 0) trees++;
            }
        cost += trees * TreeClearCost;
        // Every road contact must be met, not just one. Affordability is checked last so that it
        // includes the tree cost.
        if (d.NeedsRoad && RoadContactsFor(d, x, z, rot).Exists(c => !c.Met))
        { reason = Loc.T("The front (arrow side) must face a camp road"); return false; }
        if (!Eco.CanAfford(cost)) { reason = Loc.F("Not enough money ({0})", MathUtil.Money(cost)); return false; }
        return true;
    }

    /// <summary>
    /// Doesn't re-check placement, so callers run CanPlace first. Only the free reception placement
    /// in SetupEntrance skips it here. With free set, neither the building nor the cleared trees
    /// are charged.
    /// </summary>
    public Structure PlaceStructure(BuildDef d, int x, int z, int rot, bool free = false)
    {
        var (sx, sz) = Footprint(d, rot);
        int id = NextId();
        // Random look per building: variant number and a size scale between 0.85 and 1.15.
        int variant = Rng.Int(1000);
        float scale = Rng.Range(0.85f, 1.15f);
        string name = PickName(d);
        // clear trees underneath, reset surfaces under the footprint
        int cleared = 0;
        for (int z2 = z; z2 < z + sz; z2++)
            for (int x2 = x; x2 < x + sx; x2++)
            {
                int i = Idx(x2, z2);
                // CellChanged fires only where a tree was removed; wear and litter are reset
                // without an event.
                if (Tree[i] > 0) { cleared++; Tree[i] = 0; CellChanged?.Invoke(i); }
                Wear[i] = 0; Litter[i] = 0;
            }
        if (!free) Eco.Spend(d.Cost + cleared * TreeClearCost, Loc.N("Construction"));
        // Lodgings get the next pitch number by pre-increment, and PickName read _pitchCounter + 1
        // just before. With the counter at 4, the name ends in 5 and Number is 5.
        var s = AddStructure(d, x, z, rot, id, variant, scale, name, d.IsLodging ? ++_pitchCounter : 0);
        // Hints are shown only for paid underpasses, not for free placements.
        if (d.Kind == BuildKind.Underpass && !free) UnderpassHints(s);
        return s;
    }

    /// <summary>
    /// The recompute flag lets a caller add many structures and recompute the static maps once at
    /// the end.
    /// </summary>
    private Structure AddStructure(BuildDef d, int x, int z, int rot, int id, int variant, float scale, string name, int number, bool recompute = true)
    {
        var (sx, sz) = Footprint(d, rot);
        // Center is in world units, 3 per cell. With x = 10 and sx = 2 it lies at (10 + 1) * 3 =
        // 33.
        var s = new Structure
        {
            Id = id, Def = d, X = x, Z = z, Rot = rot, SX = sx, SZ = sz, Yaw = Structure.YawOfRot(rot),
            Center = new Vector3((x + sx * 0.5f) * Cell, 0, (z + sz * 0.5f) * Cell),
            Variant = variant, Scale = scale, Name = name, Number = number,
        };
        // Stamps the id into every footprint cell. RemoveStructure clears the same rectangle back
        // to -1.
        for (int z2 = z; z2 < z + sz; z2++)
            for (int x2 = x; x2 < x + sx; x2++)
                StructAt[Idx(x2, z2)] = s.Id;
        // Door and use points are stored in the definition's local frame and are converted only
        // after X, Z and Rot are set.
        s.Door = s.ToWorld(d.Door);
        s.FrontCells.AddRange(FrontCellsFor(d, x, z, rot, false));
        // A reception stops vehicles at its middle front cell. With 5 front cells that is index 2,
        // so at least one front cell is expected.
        if (d.Kind == BuildKind.Reception) s.StopCell = s.FrontCells[s.FrontCells.Count / 2];
        foreach (var pd in d.Points)
        {
            var up = new UsePoint { Pos = s.ToWorld(pd.Pos), Yaw = s.WorldYaw(pd.Yaw), Anim = pd.Anim, InWater = pd.InWater };
            // Water use points also get a shore point 0.5 inside the local edge at half the depth.
            // With D = 4 that is local Z 5.5.
            if (pd.InWater) up.Shore = s.ToWorld(new Vector3(pd.Pos.X, 0, d.D * 0.5f * Cell - 0.5f));
            s.Points.Add(up);
        }
        // One LodgingUnit per unit in the definition, all with world positions fixed at placement.
        for (int i = 0; i < d.Units.Count; i++)
        {
            var u = d.Units[i];
            s.Units.Add(new LodgingUnit
            {
                Owner = s, Index = i, Def = u, Yaw = s.Yaw,
                Park = s.ToWorld(u.Park), Rv = s.ToWorld(u.Rv), Caravan = s.ToWorld(u.Caravan), Tent = s.ToWorld(u.Tent), Door = s.ToWorld(u.Door), Chair = s.ToWorld(u.Chair),
            });
        }
        // Registration comes before RefreshAccess and RecomputeStatic, and the event fires last,
        // so listeners see a fully set-up structure.
        Structures.Add(s);
        _structById[s.Id] = s;
        RefreshAccess(s);
        if (d.Kind == BuildKind.Underpass) MarkUnderpass(s, true);
        if (recompute) RecomputeStatic();
        StructureAdded?.Invoke(s);
        return s;
    }

    /// <summary>
    /// Pooled kinds try up to 8 random names not already used by another structure. After that a
    /// random pool name gets " II", which can itself repeat. Lodgings use the next pitch number;
    /// anything else uses the definition name.
    /// </summary>
    private string PickName(BuildDef d)
    {
        if (FacilityNames.Pool.TryGetValue(d.Kind, out var pool))
        {
            var used = new HashSet<string>();
            foreach (var x in Structures) used.Add(x.Name);
            for (int tries = 0; tries < 8; tries++)
            {
                var n = Rng.Pick(pool);
                if (!used.Contains(n)) return n;
            }
            return Rng.Pick(pool) + " II";
        }
        if (d.IsLodging) return $"{d.Name} {_pitchCounter + 1}";
        return d.Name;
    }

    /// <summary>
    /// Per lodging unit: of the structure's front cells that give road contact, the one nearest to
    /// the unit's own access point becomes its access cell (-1 when none does).
    /// </summary>
    public void RefreshAccess(Structure s)
    {
        if (!s.Def.IsLodging) return;
        foreach (var u in s.Units)
        {
            // The probe sits at the unit's AccessX, 1.5 units beyond the front edge, in the middle
            // of the first cell in front. With D = 2 that is local Z 3 + 1.5 = 4.5.
            var local = new Vector3(u.Def.AccessX, 0, s.Def.D * 0.5f * Cell + 1.5f);
            var wp = s.ToWorld(local);
            int acell = CellAt(wp);
            int best = -1;
            float bd = float.MaxValue;
            foreach (var fc in s.FrontCells)
            {
                if (!GivesRoadContact(fc)) continue;
                // If the probe falls off the map, distances are measured to the structure centre.
                // Squared distance is enough for comparing, and a tie keeps the earlier front
                // cell.
                float d = CellCenter(fc).DistanceSquaredTo(acell >= 0 ? CellCenter(acell) : s.Center);
                if (d < bd) { bd = d; best = fc; }
            }
            u.AccessCell = best;
            // Without any road contact the access point falls back to the structure centre while
            // AccessCell stays -1.
            u.AccessPoint = best >= 0 ? CellCenter(best) : s.Center;
        }
    }

    public bool CanRemove(Structure s, out string reason)
    {
        reason = null;
        // Every non-removable definition gets the reception text, whatever its kind.
        if (!s.Def.Removable) { reason = Loc.T("The reception is load-bearing. Emotionally."); return false; }
        foreach (var u in s.Units)
            if (u.Occupant != null) { reason = Loc.F("Occupied by the {0} party. Wait until they leave.", u.Occupant.Surname); return false; }
        if (s.Def.Kind == BuildKind.Underpass && VehicleInUnderpass(s)) { reason = Loc.T("There's a car in the tunnel. Filling it in now would be... a lot."); return false; }
        return true;
    }

    public void RemoveStructure(Structure s)
    {
        // Fails silently when CanRemove refuses, so callers wanting a reason call CanRemove
        // themselves.
        if (!CanRemove(s, out _)) return;
        // Set first, so Station treats this structure as gone from here on.
        s.Removed = true;
        for (int z = s.Z; z < s.Z + s.SZ; z++)
            for (int x = s.X; x < s.X + s.SX; x++)
                StructAt[Idx(x, z)] = -1;
        // Iterates a snapshot, so the loop stays valid if interrupting a guest changes the queue.
        foreach (var g in s.Queue.ToArray()) g.Interrupt(null);
        foreach (var p in s.Points) if (p.Occupant != null) p.Occupant.Interrupt(null);
        if (s.Def.Kind == BuildKind.Underpass)
        {
            MarkUnderpass(s, false);
            // A guest is taken to be underground when Y < -0.2. Only those in this tunnel's
            // column, s.X, are put back at ground level.
            foreach (var g in Guests)            // nobody keeps walking in a tunnel that no longer exists
                if (g.Pos.Y < -0.2f)
                {
                    int gi = CellAt(g.Pos);
                    if (gi >= 0 && gi % W == s.X) g.Pos = new Vector3(g.Pos.X, 0, g.Pos.Z);
                }
        }
        Structures.Remove(s);
        _structById.Remove(s.Id);
        // Refunds 40% of the base price, so 500 returns 200. Tree clearing paid at placement is
        // not refunded.
        Eco.Earn(s.Def.Cost * 0.4f, Economy.DemolitionIncome);
        RecomputeStatic();
        StructureRemoved?.Invoke(s);
    }

    // ---- surfaces -------------------------------------------------------------------------------

    public bool CanPaint(int idx, Surface surf, out string reason)
    {
        reason = null;
        var (x, z) = XZ(idx);
        if (!IsOwned(x, z)) { reason = Loc.T("You don't own this land"); return false; }
        if (StructAt[idx] >= 0) { reason = Loc.T("Something is in the way"); return false; }
        if (!IsBuildableTerrain(idx)) { reason = Loc.T("Unsuitable ground"); return false; }
        // A fixed road cell gives the same "Already there" reason as painting the surface it
        // already has. A different surface can be painted over an existing one.
        if (Surf[idx] == surf || FixedRoad[idx]) { reason = Loc.T("Already there"); return false; }
        return true;
    }

    /// <summary>
    /// A cell with a tree costs the surface plus tree clearing.
    /// </summary>
    public int PaintCost(int idx, Surface surf) => SurfaceCost(surf) + (Tree[idx] > 0 ? TreeClearCost : 0);

    public int SurfaceCost(Surface surf)
    {
        // Every surface other than Road is priced as a path.
        var to = surf == Surface.Road ? BuildCatalog.Get(BuildKind.Road) : BuildCatalog.Get(BuildKind.Path);
        // Rounded up. A catalog cost of 10 with a multiplier of 1.25 gives 12.5, charged as 13.
        return (int)MathF.Ceiling(to.Cost * SurfaceCostMul);
    }

    /// <summary>
    /// Returns how many cells were painted. Money is spent once, as the running total, after the
    /// loop.
    /// </summary>
    public int PaintSurface(IEnumerable<int> cells, Surface surf)
    {
        int painted = 0;
        float spent = 0; var touched = new HashSet<Structure>();
        foreach (int idx in cells)
        {
            // Cells that fail CanPaint are skipped, but the first cell that can't be afforded ends
            // the whole run. With 100 money and cells at 30, three are painted (90), and the
            // fourth would need 120.
            if (!CanPaint(idx, surf, out _)) continue;
            int c = PaintCost(idx, surf);
            if (!Eco.CanAfford(spent + c)) break;
            spent += c;
            Surf[idx] = surf;
            // Painting clears a tree and wear on the cell without any separate tree-removal charge
            // or event.
            Tree[idx] = 0;
            Wear[idx] = 0f;
            painted++;
            CellChanged?.Invoke(idx);
            // Structures next to a changed cell may gain or lose road contact, so their access is
            // refreshed after the loop.
            CollectNeighbours(idx, touched);
        }
        Eco.Spend(spent, Loc.N("Construction"));
        foreach (var s in touched) RefreshAccess(s);
        // Spend still runs with 0 when nothing was painted, but the static maps are recomputed
        // only if a cell changed.
        if (painted > 0) RecomputeStatic();
        return painted;
    }

    private void CollectNeighbours(int idx, HashSet<Structure> set)
    {
        var (x, z) = XZ(idx);
        // Four-way neighbours only. The set collects each structure once even when it borders
        // several painted cells.
        foreach (var (dx, dz) in new[] { (1, 0), (-1, 0), (0, 1), (0, -1) })
            if (InBounds(x + dx, z + dz))
            {
                var s = StructureAtCell(Idx(x + dx, z + dz));
                if (s != null) set.Add(s);
            }
    }

    /// <summary>
    /// Removes one thing per call. A fixed road is refused before ownership is checked, and a
    /// surface is handled before a tree.
    /// </summary>
    public bool ClearCell(int idx, out string reason)
    {
        reason = null;
        if (FixedRoad[idx]) { reason = FixedCellReason(idx); return false; }
        if (Surf[idx] != Surface.None)
        {
            if (!IsOwned(idx)) { reason = Loc.T("Not your land"); return false; }
            var kind = Surf[idx] == Surface.Road ? BuildKind.Road : BuildKind.Path;
            Surf[idx] = Surface.None;
            // Refunds 30% of the catalog price, not of the SurfaceCostMul-scaled price paid. A
            // catalog cost of 20 returns 6.
            Eco.Earn(BuildCatalog.Get(kind).Cost * 0.3f, Economy.DemolitionIncome);
            var touched = new HashSet<Structure>();
            CollectNeighbours(idx, touched);
            foreach (var s in touched) RefreshAccess(s);
            CellChanged?.Invoke(idx);
            RecomputeStatic();
            return true;
        }
        if (Tree[idx] > 0)
        {
            // Clearing a tree is a cost with no refund, and it needs owned land like surfaces do.
            if (!IsOwned(idx)) { reason = Loc.T("Not your tree. The squirrels have lawyers."); return false; }
            if (!Eco.CanAfford(TreeClearCost)) { reason = Loc.T("Not enough money"); return false; }
            Eco.Spend(TreeClearCost, Loc.N("Tree removal"));
            Tree[idx] = 0;
            CellChanged?.Invoke(idx);
            RecomputeStatic();
            return true;
        }
        reason = Loc.T("Nothing to remove");
        return false;
    }

    // ---- land -----------------------------------------------------------------------------------

    public bool ParcelAdjacentToOwned(int p)
    {
        // Parcels are numbered row by row over PZ + SPZ rows, north rows first. With PX = 6, p =
        // 20 is column 2, row 3.
        int px = p % PX, pz = p / PX;
        int rows = PZ + SPZ;
        foreach (var (dx, dz) in new[] { (1, 0), (-1, 0), (0, 1), (0, -1) })
        {
            int nx = px + dx, nz = pz + dz;
            // Parcel coordinates leave out the public road, so the last north row and the first
            // south row count as neighbours across it.
            if (nx < 0 || nz < 0 || nx >= PX || nz >= rows) continue;
            if (Parcel[nz * PX + nx] == ParcelState.Owned) return true;
        }
        return false;
    }

    public bool CanBuyParcel(int p, out string reason)
    {
        reason = null;
        if (Parcel[p] == ParcelState.Owned) { reason = Loc.T("Already yours"); return false; }
        if (Parcel[p] == ParcelState.Public) { reason = Loc.T("Public land - buy access to the attraction instead"); return false; }
        // South-side parcels need the research before either adjacency or price is checked.
        if (IsSouthParcel(p) && !Knows(ScienceId.TunnelEngineering))
        { reason = Loc.T("Across the public road - research Tunnel Engineering to reach it"); return false; }
        if (!ParcelAdjacentToOwned(p))
        { reason = IsSouthParcel(p) ? Loc.T("Must border land you own (start with the plot right across the road)") : Loc.T("Must border land you already own"); return false; }
        if (!Eco.CanAfford(ParcelPrice[p])) { reason = Loc.F("Not enough money ({0}) - the bank lends, see Finances", MathUtil.Money(ParcelPrice[p])); return false; }
        return true;
    }

    /// <summary>Whether a parcel could be bought now, money aside.</summary>
    public bool ParcelReachable(int p) => Parcel[p] == ParcelState.ForSale && (!IsSouthParcel(p) || Knows(ScienceId.TunnelEngineering)) && ParcelAdjacentToOwned(p);

    public bool BuyParcel(int p)
    {
        if (!CanBuyParcel(p, out _)) return false;
        Eco.Spend(ParcelPrice[p], Loc.N("Land purchase"));
        // The parcel turns Owned before RecomputeStatic and ParcelsChanged, so both see the new
        // ownership.
        Parcel[p] = ParcelState.Owned;
        Post(Loc.T(Rng.Pick(new[] { "New land acquired! The previous owner, a sheep, has been relocated.",
            "Land purchased. It came with three molehills and a suspicious shoe.",
            "You bought more field. Fields are the future.",
            "Land acquired. A farmer drove off cackling with your money." })), MsgKind.Money);
        RecomputeStatic();
        ParcelsChanged?.Invoke();
        return true;
    }

    // ---- attractions ----------------------------------------------------------------------------

    public bool BuyAccess(Feature f, out string reason)
    {
        reason = null;
        // Access is bought once. Money is checked before anything is spent or changed.
        if (f.Access) { reason = Loc.T("Already have access"); return false; }
        if (!Eco.CanAfford(f.Cost)) { reason = Loc.F("Not enough money ({0})", MathUtil.Money(f.Cost)); return false; }
        Eco.Spend(f.Cost, Loc.N("Attraction access"));
        f.Access = true;
        var t = Tribes.Get(f.Tribe);
        // The message carries the attraction's entry point and the feature itself alongside the
        // text.
        Post(Loc.F("Access to {0} secured! Expect {1} (\"{2}\") to start arriving.", Loc.T(f.Name), Loc.T(t.Name), Loc.T(t.Nickname)), MsgKind.Good, f.Entry, f);
        FeatureChanged?.Invoke(f);
        return true;
    }

    // ---- staff ----------------------------------------------------------------------------------

    public static int Wage(StaffRole r) => r switch
    {
        StaffRole.Cleaner => 90,
        StaffRole.Handyman => 120,
        StaffRole.Entertainer => 140,
        StaffRole.Security => 130,
        _ => 100,
    };

    private void StaffHourly(int h)
    {
        // Each level gain is announced once by syncing AnnouncedLevel. A jump of several levels in
        // one hour announces only the current level.
        foreach (var s in Staff)
            if (s.Level > s.AnnouncedLevel)
            {
                s.AnnouncedLevel = s.Level;
                string role = RoleInSentence(s.Role);
                // Level 2 reads "seasoned" and level 3 "veteran"; any other level gets the
                // "junior" text.
                string rank = s.Level switch { 2 => Loc.F("⭐ {0} is now a seasoned {1}: 20% quicker than a beginner. Expect them to bring it up at wage time.", s.Name, role), 3 => Loc.F("⭐ {0} is now a veteran {1}: 40% quicker than a beginner. Expect them to bring it up at wage time.", s.Name, role), _ => Loc.F("⭐ {0} is now a junior {1}: 20% quicker than a beginner. Expect them to bring it up at wage time.", s.Name, role) };
                Post(rank, MsgKind.Good, s.Pos, s);
            }
    }

    private static string RoleInSentence(StaffRole r)
    {
        string s = Loc.T(StaffMember.RoleName(r));
        // English lowercases the whole role name; other languages lower only the first letter.
        return Loc.English ? s.ToLowerInvariant() : Loc.LowerFirst(s);
    }

    public void Station(StaffMember s, Structure at)
    {
        // A null or removed structure leaves the staff member with no post (-1). Interrupting
        // drops whatever they were doing, so they pick up work for the new post.
        s.PostId = at == null || at.Removed ? -1 : at.Id;
        s.Interrupt(null);
    }

    public StaffMember Hire(StaffRole role)
    {
        var s = new StaffMember(this, role);
        // Expects Reception to exist. New staff appear within 1 unit of its door on X and Z.
        s.Pos = Reception.Door + new Vector3(Rng.Range(-1f, 1f), 0, Rng.Range(-1f, 1f));
        Staff.Add(s);
        StaffAdded?.Invoke(s);
        Post(Loc.F("{0} joined the team as {1}. {2}", s.Name, Loc.T(StaffMember.RoleName(role)), Loc.T(s.Motto)), MsgKind.Info, s.Pos, s);
        return s;
    }

    public void Fire(StaffMember s)
    {
        // Interrupted before removal, so any task is released while the member is still in Staff.
        s.Interrupt(null);
        Staff.Remove(s);
        StaffRemoved?.Invoke(s);
        Post(Loc.F("{0} was let go. They took a mop as a souvenir.", s.Name), MsgKind.Info);
    }

    public int NextId() => _nextId++;

    // ---- events ---------------------------------------------------------------------------------
    public event Action<Structure> StructureAdded, StructureRemoved;
    public event Action<int> CellChanged;
    public event Action ParcelsChanged;
    public event Action<Message> MessagePosted;
    public event Action<Vector3, string, Godot.Color> FloatText;
    public event Action<Guest> GuestAdded, GuestRemoved;
    public event Action<Vehicle> VehicleAdded, VehicleRemoved;
    public event Action<StaffMember> StaffAdded, StaffRemoved;
    public event Action<Animal> AnimalAdded, AnimalRemoved;
    public event Action<Feature> FeatureChanged;

    /// <summary>
    /// New games use the seed for both Seed and the random generator, and build the reception,
    /// money and welcome messages.
    /// </summary>
    public World(MapDef map, int seed) : this(map, seed, seed, true) { }

    private World(MapDef map, int seed, int rngSeed, bool fresh)
    {
        Map = map; Seed = seed; Rng = new Rng(rngSeed);
        PX = map.ParcelsX; PZ = map.ParcelsZ;
        // The map is exactly PX parcels wide, so every column belongs to some parcel.
        W = PX * ParcelSize;
        ParcelRows = PZ * ParcelSize;
        // Row layout with PZ = 3 and SPZ = 2: land 0-23, verge 24, lanes 25 and 26, verge 27,
        // south land 28-43, then 2 more rows for H = 46. Without south parcels, H is ParcelRows +
        // 6.
        VergeRow = ParcelRows;
        NorthLaneRow = ParcelRows + 1;
        SouthLaneRow = ParcelRows + 2;
        SPZ = map.SouthParcelsZ;
        SouthStart = ParcelRows + 4;
        SouthEnd = SouthStart + SPZ * ParcelSize;
        H = SPZ > 0 ? SouthEnd + 2 : ParcelRows + 6;
        int n = W * H;
        Ter = new Terrain[n]; Surf = new Surface[n]; FixedRoad = new bool[n]; StructAt = new int[n]; Tree = new byte[n];
        Deck = new bool[n]; Blocked = new bool[n]; Trail = new bool[n]; Flattened = new bool[n];
        Litter = new float[n]; Wear = new float[n]; NoiseMap = new float[n]; BeautyMap = new float[n];
        FeatureAt = new sbyte[n]; WifiMap = new bool[n]; BinMap = new bool[n]; LightMap = new bool[n]; AidMap = new bool[n]; WatchMap = new bool[n]; RecycleMap = new bool[n];
        Under = new byte[n];
        Parcel = new ParcelState[PX * (PZ + SPZ)]; ParcelPrice = new int[PX * (PZ + SPZ)];
        // -1 marks an empty cell in both the structure and feature grids; every other value is an
        // id or index.
        Array.Fill(StructAt, -1);
        Array.Fill(FeatureAt, (sbyte)-1);

        // grass everywhere, verges beside the two public roads.
        for (int z = 0; z < H; z++)
            for (int x = 0; x < W; x++)
            {
                Terrain t = Terrain.Grass;
                if (z == VergeRow || z == ParcelRows + 3) t = Terrain.Verge;
                else if (z == NorthLaneRow || z == SouthLaneRow) t = Terrain.PublicRoad;
                Ter[Idx(x, z)] = t;
            }

        // ---- map / land / paint -----------------------------------
        EntranceX = map.EntranceX;
        // Paint runs after the base grass so the map overrides it. SetupParcels needs the painted
        // features, water and trees.
        map.Paint(this);
        SetupParcels();
        SetupEntrance(fresh);
        Paths = new Pathfinder(this);
        // A non-fresh world gets no reception, money, recompute or welcome messages here.
        if (fresh)
        {
            Eco.Money = map.StartMoney;
            RecomputeStatic();
            UpdateNoise();
            Post(Loc.F("Welcome to {0}! {1}", Loc.T(map.CampName), Loc.T(map.Tagline)), MsgKind.Funny);
            Post(Loc.T("Build pitches along the road, add toilets before anyone needs them, and watch the reviews roll in."), MsgKind.Info);
        }
    }

    // ---- grid helpers ---------------------------------------------------------------------------

    public int Idx(int x, int z) => z * W + x;
    public bool InBounds(int x, int z) => x >= 0 && z >= 0 && x < W && z < H;
    public (int X, int Z) XZ(int idx) => (idx % W, idx / W);
    public Vector3 CellCenter(int x, int z) => new((x + 0.5f) * Cell, 0, (z + 0.5f) * Cell);
    public Vector3 CellCenter(int idx) => CellCenter(idx % W, idx / W);
    public int CellAt(Vector3 p)
    {
        // Floor keeps slightly negative positions off the map: X = -1 gives column -1, so -1 is
        // returned.
        int x = (int)MathF.Floor(p.X / Cell), z = (int)MathF.Floor(p.Z / Cell);
        return InBounds(x, z) ? Idx(x, z) : -1;
    }
    public int CellAtClamped(Vector3 p)
    {
        // Never off the map: positions beyond the edges snap to the nearest edge cell.
        int x = Math.Clamp((int)MathF.Floor(p.X / Cell), 0, W - 1);
        int z = Math.Clamp((int)MathF.Floor(p.Z / Cell), 0, H - 1);
        return Idx(x, z);
    }

    /// <summary>Parcel index of a cell, or -1 (path divider, the roads, outside the map).</summary>
    public int ParcelOf(int x, int z)
    {
        if (x < 0 || x >= W) return -1;
        // A north cell maps directly. With PX = 6, cell (17, 10) is in parcel 1 * 6 + 2 = 8.
        if (z >= 0 && z < ParcelRows) return (z / ParcelSize) * PX + x / ParcelSize;
        // South rows are offset by SouthStart and numbered after the PZ north rows.
        if (z >= SouthStart && z < SouthEnd) return (PZ + (z - SouthStart) / ParcelSize) * PX + x / ParcelSize;
        return -1;
    }
    public (int X0, int Z0) ParcelOrigin(int p)
    {
        int px = p % PX, pz = p / PX;
        // Maps a parcel back to its top-left cell, undoing the south row offset.
        return (px * ParcelSize, pz < PZ ? pz * ParcelSize : SouthStart + (pz - PZ) * ParcelSize);
    }
    public bool IsSouthParcel(int p) => p / PX >= PZ;
    public bool IsLandRow(int z) => z >= 0 && z < ParcelRows || z >= SouthStart && z < SouthEnd;
    public bool IsOwned(int x, int z) { int p = ParcelOf(x, z); return p >= 0 && Parcel[p] == ParcelState.Owned; }
    public bool IsOwned(int idx) => IsOwned(idx % W, idx / W);
    public Structure StructureAtCell(int idx) { int id = StructAt[idx]; return id < 0 ? null : FindStructure(id); }
    public Structure FindStructure(int id) => _structById.TryGetValue(id, out var s) ? s : null;

    /// <summary>
    /// The gate sits on the verge row in the entrance column, where the fixed road starts.
    /// </summary>
    public Vector3 EntrancePoint => CellCenter(EntranceX, VergeRow);
    public float WorldWidth => W * Cell;
    public float WorldDepth => H * Cell;

    // ---- parcels (land rows, public road to the south, and the prices) --------------------------

    private void SetupParcels()
    {
        for (int p = 0; p < Parcel.Length; p++)
        {
            int px = p % PX, pz = p / PX;
            var (x0, z0) = ParcelOrigin(p);
            // A parcel becomes public land if any of its 64 cells holds a feature or any water.
            var invalid = false; int water = 0, trees = 0, nearFeatureCells = 0;
            for (int z = z0; z < z0 + ParcelSize; z++)
                for (int x = x0; x < x0 + ParcelSize; x++)
                {
                    int i = Idx(x, z);
                    if (FeatureAt[i] >= 0) invalid = true;
                    if (Ter[i] == Terrain.Water) water++;
                    if (Tree[i] > 0) trees++;
                }
            // near an attraction costs more
            for (int z = z0 - 6; z < z0 + 14; z++)
                for (int x = x0 - 6; x < x0 + 14; x++)
                    if (InBounds(x, z) && FeatureAt[Idx(x, z)] >= 0) nearFeatureCells++;
            Parcel[p] = (invalid || water > 0) ? ParcelState.Public : ParcelState.ForSale;
            // Distance counts parcel columns from the entrance plus rows from the last north row.
            // EntranceX = 20 and px = 0 give 16 / 8 = 2, so a treeless parcel next to the road
            // costs 1900 + 260 = 2160.
            int dist = Math.Abs(px * ParcelSize + 4 - EntranceX) / ParcelSize + Math.Abs(pz - (PZ - 1));
            ParcelPrice[p] = 1900 + dist * 130 + (nearFeatureCells > 0 ? 1300 : 0) - trees * 5;
            // A south parcel at px = 0 and pz = PZ has distance 3. That gives 2290, then 0.85
            // times it, 1946.5, is truncated to 1946.
            if (pz >= PZ) ParcelPrice[p] = (int)(ParcelPrice[p] * 0.85f);      // across the road is cheaper
        }
        // Start parcels are owned even if the rules above marked them public.
        foreach (var (px, pz) in Map.StartParcels) Parcel[pz * PX + px] = ParcelState.Owned;
    }

    private void SetupEntrance(bool withReception)
    {
        // fixed road from the gate up the entrance spine, trees cleared in a wider band around it
        int roadEndRow = ParcelRows - 6;
        for (int z = VergeRow; z >= roadEndRow; z--)
        {
            int id = Idx(EntranceX, z);
            Surf[id] = Surface.Road; FixedRoad[id] = true; Tree[id] = 0;
        }
        // Trees are cleared in a band from one row past the road's end down to the verge, from
        // EntranceX - 2 to EntranceX + 4, wider on the east where the reception stands.
        for (int z = roadEndRow - 1; z <= VergeRow; z++)
            for (int x = EntranceX - 2; x <= EntranceX + 4; x++)
                if (InBounds(x, z)) Tree[Idx(x, z)] = 0;
        // reception beside the spine, door pointed at the road
        if (withReception) Reception = PlaceStructure(BuildCatalog.Get(BuildKind.Reception), EntranceX + 1, roadEndRow + 1, 3, free: true);
        LayCarPark();
    }
}
