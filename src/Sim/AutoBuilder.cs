/*
 * Builds the park by script in cumulative stages. Build calls Lay, which always lays the front
 * half: roads, pitches, basic services, a path with bins and a research queue. Level 0 stops
 * there. Level 1 adds money, research, parcel purchases, an upper terrace, two flanks, the
 * fairground, decor, feature access and staff. Higher levels also run BuildFarSide for the south
 * belt. Every stage uses three primitives: Road and Path paint axis-aligned strips through
 * PaintLine, and Place puts down one structure, returning null when a spot is refused.
 */
using System;
using Godot;

namespace CampingManager.Sim;

/// <summary>
/// Scripted development path that lays out the park for a given level.
/// </summary>
public static class AutoBuilder
{
    public static void Build(World w, int level)
    {
        Lay(w, level);
        // Runs after Lay returns, whichever stage it stopped at, so milestones from every stage
        // that ran are banked together.
        w.BankReachedMilestones();
    }

    static void Lay(World w, int level)
    {
        // All positions below are offsets from the entrance column ex and the row count pr, so the
        // whole layout follows those two values; with pr = 100 the two front roads fall on rows 93
        // and 85.
        int ex = w.EntranceX;
        int pr = w.ParcelRows;
        int roadZ = pr - 7;
        int roadZ2 = pr - 15;

        // The five roads form a rectangle from x = ex - 10 to ex + 10 between the two rows, split
        // down the middle by a spine on the entrance column.
        Road(w, ex - 10, roadZ, ex + 10, roadZ);
        Road(w, ex - 10, roadZ2, ex + 10, roadZ2);
        Road(w, ex - 10, roadZ2, ex - 10, roadZ);
        Road(w, ex + 10, roadZ2, ex + 10, roadZ);
        Road(w, ex, roadZ2, ex, roadZ);

        // -- The front half -----------------------------------------------------

        // Touring by the road mouth, so they see the place and like it.
        foreach (int tx in new[] { ex - 9, ex - 6, ex + 4, ex + 7 })
            Place(w, BuildKind.TouringPitch, tx, pr - 6, 2);

        // A starter-sized run of tents.
        foreach (int tx in new[] { ex - 9, ex - 7, ex - 5, ex - 3 })
            Place(w, BuildKind.TentPitch, tx, pr - 9, 0);

        // Basic service building. Only what players can't do without.
        Place(w, BuildKind.Toilets,   ex + 1, pr - 9, 0);
        Place(w, BuildKind.Showers,   ex + 3, pr - 9, 0);
        Place(w, BuildKind.SnackBar,  ex + 6, pr - 9, 0);
        Place(w, BuildKind.TentPitch, ex + 8, pr - 9, 0);

        // A second touring row at pr - 14, next to the back road at roadZ2 = pr - 15.
        foreach (int tx in new[] { ex - 9, ex - 6, ex - 3, ex + 1, ex + 4, ex + 7 })
            Place(w, BuildKind.TouringPitch, tx, pr - 14, 2);

        // A path across the pitches.
        Path(w, ex - 9, pr - 10, ex + 9, pr - 10);
        // With onPath and no force, Place clears the path cells under the bin's footprint before
        // it runs the normal placement check.
        Place(w, BuildKind.Bin, ex + 2, pr - 10, 0, onPath: true);
        Place(w, BuildKind.Bin, ex - 6, pr - 10, 0, onPath: true);

        // A cleaner, if you can afford one at all.
        if (w.Eco.Money > 2000f) w.Hire(StaffRole.Cleaner);

        // Research queue.
        w.QueueScience(ScienceId.FunTheory);
        w.QueueScience(ScienceId.BaristaTraining);

        // Level 0 ends here with only the front half; each later stage adds to what the earlier
        // ones laid.
        if (level <= 0) return;

        // -- first real progress -----------------------------------------------
        // has bought parcels up the valley side and added a fair range of
        // facilities and a few staff.

        w.Eco.Money += 400000f;
        // Runs after the 400000 money grant, so the parcel buys and builds in this stage start
        // from that balance; every science of tier 3 or lower is completed, whatever the research
        // queue holds.
        foreach (var s in Sciences.All)
            if (s.Tier <= 3) w.CompleteScience(s.Id, true);

        // Parcel coordinates are cell values divided by 8, and a parcel's index is rz * w.PX + cx;
        // pr = 100 and ex = 84 give pz = 9 and pxE = 10.
        int pz = pr / World.ParcelSize - 3;                 // parcel row
        int pxE = ex / World.ParcelSize;

        // Buy the parcel column at the entrance and the two either side of it, two rows deep.
        for (int rz = pz; rz >= pz - 1; rz--)
            for (int cx = pxE - 1; cx <= pxE + 1; cx++)
                if (w.CanBuyParcel(rz * w.PX + cx, out _))
                    w.BuyParcel(rz * w.PX + cx);
        // Plus the columns two either side, further up.
        for (int cx = pxE - 2; cx <= pxE + 2; cx += 4)
            for (int rz = pz; rz <= pz + 2; rz++)
                if (w.CanBuyParcel(rz * w.PX + cx, out _))
                    w.BuyParcel(rz * w.PX + cx);
        // And corner out into the side of the valley a little.
        for (int rz = pz - 1; rz >= pz - 3; rz--)
            for (int cx = pxE - 2; cx <= pxE + 2; cx++)
                if (cx >= 0 && rz >= 0 && w.CanBuyParcel(rz * w.PX + cx, out _))
                    w.BuyParcel(rz * w.PX + cx);


        // Nine rows beyond the back road; with pr = 100, roadZ2 = 85 and roadZN = 76.
        int roadZN = roadZ2 - 9;             // upper terrace

        // The upper road spans the same x range as the front roads, and the two verticals tie its
        // ends to the back road, closing a second rectangle.
        Road(w, ex - 10, roadZN, ex + 10, roadZN);
        Road(w, ex - 10, roadZN, ex - 10, roadZ2);
        Road(w, ex + 10, roadZN, ex + 10, roadZ2);

        // Bungalows, glamping and a bar and playground along the upper road
        Place(w, BuildKind.Bungalow, ex - 9, roadZN + 1, 2, true);
        // These placements and all later ones in this stage pass force = true, so Place runs its
        // own cell checks instead of CanPlace; any that fail just return null and the script
        // carries on.
        Place(w, BuildKind.Bungalow, ex - 6, roadZN + 1, 2, true);
        Place(w, BuildKind.Glamping, ex - 3, roadZN + 1, 2, true);
        Place(w, BuildKind.Glamping, ex + 1, roadZN + 1, 2, true);

        Place(w, BuildKind.Bar,        ex + 4, roadZN + 1, 2, true);
        Place(w, BuildKind.Playground, ex + 7, roadZN + 1, 2, true);

        // And some calm things up there
        Place(w, BuildKind.Pool,      ex - 9, roadZ2 - 4, 0, true);
        Place(w, BuildKind.Campfire,  ex - 3, roadZ2 - 3, 0, true);
        Place(w, BuildKind.PicnicArea, ex - 1, roadZ2 - 3, 0, true);
        Place(w, BuildKind.MiniMarket, ex + 1, roadZ2 - 2, 0, true);
        Place(w, BuildKind.Boules,     ex + 4, roadZ2 - 4, 1, true);
        Place(w, BuildKind.WifiMast,   ex + 9, roadZ2 - 1, 0, true);

        // The stage.
        Place(w, BuildKind.Stage, ex + 6, roadZ2 - 7, 0, true);

        Place(w, BuildKind.Toilets, ex - 1, roadZ2 - 6, 0, true);
        // The deluxe pitches sit four rows past the upper road, at roadZN - 4, on the same six
        // columns as the touring rows.
        foreach (int tx in new[] { ex - 9, ex - 6, ex - 3, ex + 1, ex + 4, ex + 7 })
            Place(w, BuildKind.DeluxePitch, tx, roadZN - 4, 0, true);

        // The sporty west flank, level with the far pitches.
        int spX = ex - 19, spZ = pr - 23;
        // The flank starts nine columns west of the road rectangle's west edge (ex - 19 against ex
        // - 10) and 23 rows back; pr = 100 and ex = 84 give spX = 65 and spZ = 77.
        Place(w, BuildKind.MiniGolf,      spX,     spZ,     0, true);
        Place(w, BuildKind.TennisCourt,   spX + 5, spZ,     0, true);
        Place(w, BuildKind.HammockGrove,  spX,     spZ + 4, 0, true);
        Place(w, BuildKind.YogaDeck,      spX + 2, spZ + 4, 0, true);
        Place(w, BuildKind.IceCreamStand, spX + 8, spZ + 6, 1, true);
        Place(w, BuildKind.BbqGrill,      spX,     spZ + 7, 0, true);
        Place(w, BuildKind.HotTub,        spX + 3, spZ + 7, 0, true);
        Place(w, BuildKind.Sauna,         spX + 6, spZ + 7, 0, true);
        Place(w, BuildKind.MassageHut,    spX,     spZ + 10, 0, true);
        Place(w, BuildKind.BouncyCastle,  spX + 3, spZ + 10, 0, true);
        Place(w, BuildKind.SplashPad,     spX + 5, spZ + 10, 0, true);
        Place(w, BuildKind.PettingZoo,    spX,     spZ + 13, 0, true);
        Place(w, BuildKind.Cinema,        spX + 4, spZ + 14, 0, true);
        Place(w, BuildKind.Arcade,        spX,     spZ + 17, 0, true);
        Place(w, BuildKind.Laundrette,    spX + 2, spZ + 17, 0, true);
        Place(w, BuildKind.FirstAid,      spX,     spZ + 20, 0, true);
        Place(w, BuildKind.BikeRental,    spX + 4, spZ + 19, 0, true);
        Place(w, BuildKind.DuckPond,      spX + 6, spZ + 19, 0, true);

        // East flank: food and shops.
        int shX = ex + 11, shZ = spZ;
        // The east flank starts one column past the road rectangle's east edge (ex + 11 against ex
        // + 10) and shares the west flank's starting row.
        Place(w, BuildKind.Bistro,         shX + 1, shZ,     0, true);
        Place(w, BuildKind.Bakery,         shX + 5, shZ,     0, true);
        Place(w, BuildKind.CoffeeCart,     shX,     shZ + 4, 3, true);
        Place(w, BuildKind.ClothingStand,  shX + 1, shZ + 4, 0, true);
        Place(w, BuildKind.Recycling,      shX + 4, shZ + 4, 0, true);
        Place(w, BuildKind.VendingMachine, shX,     shZ + 6, 3, true);
        // Three panels in one column, at shZ + 4, shZ + 7 and shZ + 10.
        for (int i = 0; i < 3; i++)
            Place(w, BuildKind.SolarPanels, shX + 6, shZ + 4 + i * 3, 0, true);
        Place(w, BuildKind.BoffinShed, shX + 2, shZ + 7,  0, true);
        Place(w, BuildKind.BoffinShed, shX + 2, shZ + 10, 0, true);
        Place(w, BuildKind.NightWatch, shX + 1, shZ + 13, 0, true);

        // Its roadZ2 parameter receives roadZN, so the fairground's feeder road joins the upper
        // terrace road, not the back road.
        Fairground(w, ex, pr, roadZN);

        // Scattered trees and flowers
        var rng = w.Rng;
        // Forty random decor placements, with x offset from the entrance by rng.IntRange(-12, 12)
        // and z drawn between eight rows beyond the upper road and pr - 1. Draws come from the
        // world's own generator, and spots that are taken or otherwise refused return null.
        for (int i = 0; i < 40; i++)
        {
            int x = ex + rng.IntRange(-12, 12);
            int z = rng.IntRange(roadZN - 8, pr - 1);
            Place(w, rng.Pick(BuildKind.Oak, BuildKind.Birch, BuildKind.Pine, BuildKind.FlowerBed, BuildKind.Hedge),
                x, z, rng.Int(4), true);
        }
        // Each spot gets a lamp and a bench one column east. With onPath set they may sit on
        // footpath cells, which Place clears, so the pairs on row pr - 10 land on the path laid
        // earlier.
        foreach (var (x, z) in new[] { (ex - 5, pr - 10), (ex + 5, pr - 10), (ex - 8, roadZ2 - 1),
                                       (ex + 2, roadZ2 - 1), (ex - 4, roadZN - 5), (ex + 3, roadZN - 5) })
        { Place(w, BuildKind.Lamp, x, z, 0, true, true); Place(w, BuildKind.Bench, x + 1, z, 0, true, true); }
        Place(w, BuildKind.Gnome, ex - 2, pr - 10, 0, true, true);
        Place(w, BuildKind.Fountain, ex - 1, roadZ2 - 9, 0, true);
        Place(w, BuildKind.Bin, ex + 6, roadZ2 - 1, 0, true);
        Place(w, BuildKind.Bin, ex - 6, roadZN + 5, 0, true);

        // Buys access for every feature that lacks it; the outcome of each purchase is discarded.
        foreach (var f in w.Features)
            if (!f.Access) w.BuyAccess(f, out _);

        // Some staff
        w.Hire(StaffRole.Cleaner);
        w.Hire(StaffRole.Cleaner);
        w.Hire(StaffRole.Handyman);
        w.Hire(StaffRole.Entertainer);
        w.Hire(StaffRole.Security);

        // Level 1 ends here; higher levels add the south belt, and its returned Structure is
        // discarded.
        if (level <= 1) return;

        BuildFarSide(w);
    }

    /// <summary>
    /// The fairground, which is its own attraction rather than a random scatter.
    /// Laid along its own road north of the upper terrace.
    /// </summary>
    static void Fairground(World w, int ex, int pr, int roadZ2)
    {
        // With pr = 100, z0 = 60, so the fairground road lies 16 rows beyond an upper terrace road
        // at 76.
        int z0 = pr - 40;
        // One road to it, off the west end of the road the chalets sit on,
        // and a road linking the rides end to end.
        Road(w, ex - 10, z0, ex - 10, roadZ2);
        // The cross road spans ex - 19 to ex + 19, so its west end lines up with the sporty
        // flank's starting column.
        Road(w, ex - 19, z0, ex + 19, z0);

        // North strip: the bigger rides.
        Place(w, BuildKind.WonkyWheel,  ex - 18, z0 - 2, 0, true);
        Place(w, BuildKind.Carousel,    ex - 13, z0 - 3, 0, true);
        Place(w, BuildKind.WaterSlide,  ex - 9,  z0 - 4, 0, true);
        Place(w, BuildKind.Trampolines, ex - 4,  z0 - 3, 0, true);
        Place(w, BuildKind.HedgeMaze,   ex,      z0 - 4, 0, true);
        Place(w, BuildKind.Observatory, ex + 5,  z0 - 2, 0, true);
        Place(w, BuildKind.SilentDisco, ex + 8,  z0 - 3, 0, true);
        Place(w, BuildKind.HauntedOuthouse, ex + 12, z0 - 2, 0, true);
        Place(w, BuildKind.UfoPad,      ex + 15, z0 - 3, 0, true);

        // Front strip: eats and one or two in walking distance.
        Place(w, BuildKind.PizzaOven,     ex - 18, z0 + 1, 2, true);
        Place(w, BuildKind.PancakeHut,    ex - 15, z0 + 1, 2, true);
        Place(w, BuildKind.CocktailShack, ex - 13, z0 + 1, 2, true);
        Place(w, BuildKind.SmoothieShed,  ex - 8,  z0 + 1, 2, true);
        Place(w, BuildKind.CompostLoo,    ex - 6,  z0 + 1, 2, true);
        Place(w, BuildKind.Teleporter,    ex - 4,  z0 + 1, 2, true);
        Place(w, BuildKind.GoatTower,     ex - 2,  z0 + 1, 2, true);
        Place(w, BuildKind.WeatherMachine, ex + 2,  z0 + 1, 2, true);
        Place(w, BuildKind.FounderStatue, ex + 5, z0 + 1, 2, true);
        Place(w, BuildKind.InflatableDuck, ex + 7, z0 + 1, 2, true);
        Place(w, BuildKind.Treehouse,     ex + 10, z0 + 1, 2, true);
        Place(w, BuildKind.CampingPod,    ex + 14, z0 + 1, 2, true);
        Place(w, BuildKind.CampingPod,    ex + 16, z0 + 1, 2, true);
        Place(w, BuildKind.CampingPod,    ex + 18, z0 + 1, 2, true);

        Place(w, BuildKind.Beehives,    ex + 2, z0 + 5, 2, true);
        Place(w, BuildKind.WindTurbine, ex + 5, z0 + 5, 0, true);
        Place(w, BuildKind.WindTurbine, ex + 7, z0 + 5, 0, true);

        // A 4 by 2 block of meadow cells, eight placements. The rotation (x + z) & 3 cycles
        // through 0 to 3, so side-by-side cells differ; x = 90, z = 64 gives rotation 2.
        for (int x = ex - 6; x <= ex - 3; x++)
            for (int z = z0 + 4; z <= z0 + 5; z++)
                Place(w, BuildKind.WildflowerMeadow, x, z, (x + z) & 3, true);
        // Two flamingos, each rotated by the low two bits of its x.
        for (int x = ex; x <= ex + 1; x++)
            Place(w, BuildKind.Flamingos, x, z0 + 6, x & 3, true);

        // This teleporter goes back by the front half, at ex - 11, one column west of the front
        // rectangle's west road.
        Place(w, BuildKind.Teleporter, ex - 11, pr - 9, 0, true);

        // Both policies are switched on inside the fairground step, so they are set only from
        // level 1 upward.
        w.SetPolicy(PolicyId.HappyHour, true);
        w.SetPolicy(PolicyId.TipJars, true);
    }

    /// <summary>
    /// The south belt: parcels bought, underpass built, and pitches and a few
    /// facilities going in along the new south road.
    /// </summary>
    public static Structure BuildFarSide(World w)
    {
        // Returns null with nothing done when there are no south parcel rows; callers also get
        // null when the underpass can't be placed.
        if (w.SPZ <= 0) return null;
        int ex = w.EntranceX;
        int pr = w.ParcelRows;
        int south = w.SouthStart;
        w.Eco.Money += 100000f;   // cover it

        // Completes every science, not only the low tiers completed in Lay.
        foreach (var s in Sciences.All) w.CompleteScience(s.Id, true);
        // The south belt hangs off the west road at ex - 10; pxE is that road's parcel column.
        int roadX = ex - 10;
        int pxE = roadX / World.ParcelSize;
        // Buys the three parcel columns around that road from row PZ - 1 to PZ + SPZ - 1. It skips
        // columns outside 0 to PX - 1 and parcels whose entry is the default value. The second
        // loop repeats the rows from PZ with the same gates.
        for (int rz = w.PZ - 1; rz < w.PZ + w.SPZ; rz++)
            for (int cx = pxE - 1; cx <= pxE + 1; cx++)
            {
                int r = rz * w.PX + cx;
                if (cx >= 0 && cx < w.PX && w.Parcel[r] != default && w.CanBuyParcel(r, out _)) w.BuyParcel(r);
            }
        for (int rz = w.PZ; rz < w.PZ + w.SPZ; rz++)
            for (int cx = pxE - 1; cx <= pxE + 1; cx++)
            {
                int r = rz * w.PX + cx;
                if (cx >= 0 && cx < w.PX && w.Parcel[r] != default && w.CanBuyParcel(r, out _)) w.BuyParcel(r);
            }

        // Down from the back road to just short of the underpass
        Road(w, roadX, pr - 15, roadX, w.UnderpassTopRow - 1);
        var ud = BuildCatalog.Get(BuildKind.Underpass);
        Structure underpass = null;
        // The underpass goes through the normal placement check at rotation 0. If it is refused,
        // the reason is printed and the rest of the belt is still laid, with null returned.
        if (w.CanPlace(ud, roadX, w.UnderpassTopRow, 0, out var why, out _))
            underpass = w.PlaceStructure(ud, roadX, w.UnderpassTopRow, 0, false);
        else Godot.GD.Print("  (underpass not placed: " + why + ")");

        int underPathZ = w.UnderpassTopRow + w.UnderpassRows;   // open ground beyond the underpass
        int southRoadZ = south + 8;
        Road(w, roadX, underPathZ, roadX, southRoadZ);
        // A through road, so these aren't all dead-ends off the one path.
        Road(w, roadX - 8, southRoadZ, roadX + 9, southRoadZ);

        // Five columns; each gets a touring pitch four rows before the south road and two tent
        // pitches just after it.
        int[] xs = { roadX - 7, roadX - 4, roadX + 1, roadX + 4, roadX + 7 };
        foreach (int x in xs)
        {
            Place(w, BuildKind.TouringPitch, x, southRoadZ - 4, 0, true);
            Place(w, BuildKind.TentPitch, x, southRoadZ + 1, 2, true);
            // The second tent goes two columns east unless that passes the through road's east end
            // at roadX + 9. The last column, roadX + 7, reaches exactly roadX + 9, so every column
            // takes x + 2.
            Place(w, BuildKind.TentPitch, x + 2 <= roadX + 9 ? x + 2 : x, southRoadZ + 1, 2, true);
        }
        Place(w, BuildKind.Toilets, roadX + 1, southRoadZ + 4, 0, true);
        Place(w, BuildKind.VendingMachine, roadX + 3, southRoadZ + 4, 0, true);
        Place(w, BuildKind.HammockGrove, roadX - 5, southRoadZ + 4, 0, true);
        return underpass;
    }

    // -- primitives ------------------------------------------------------------
    static void Road(World w, int x0, int z0, int x1, int z1) => PaintLine(w, x0, z0, x1, z1, Surface.Road);
    static void Path(World w, int x0, int z0, int x1, int z1) => PaintLine(w, x0, z0, x1, z1, Surface.Path);

    /// <summary>
    /// Fills the inclusive rectangle spanned by the two ends, which for the axis-aligned lines used
    /// here is a one-cell strip; (3,5) to (6,5) gives four cells. Out-of-bounds cells are dropped,
    /// and the whole set goes to PaintSurface in one call.
    /// </summary>
    static void PaintLine(World w, int x0, int z0, int x1, int z1, Surface s)
    {
        var cells = new System.Collections.Generic.List<int>();
        for (int z = Math.Min(z0, z1); z <= Math.Max(z0, z1); z++)
            for (int x = Math.Min(x0, x1); x <= Math.Max(x0, x1); x++)
                if (w.InBounds(x, z)) cells.Add(w.Idx(x, z));
        w.PaintSurface(cells, s);
    }

    /// <summary>
    /// Placement used by the script. Without force it goes through the normal
    /// placement check; with force it only checks bounds, ownership, terrain,
    /// occupancy, surface and road contact. Returns null where it can't place.
    /// </summary>
    public static Structure Place(World w, BuildKind k, int x, int z, int rot,
                                  bool force = false, bool onPath = false)
    {
        var d = BuildCatalog.Get(k);
        if (!force)
        {
            // ClearPath runs before CanPlace on this branch, so path under the footprint is
            // removed before the check is made.
            if (onPath) ClearPath(w, d, x, z, rot);
            if (!w.CanPlace(d, x, z, rot, out _, out _)) return null;
            return w.PlaceStructure(d, x, z, rot, false);
        }

        // Footprint gives the size for this rotation. Every cell must pass each test, and the
        // first failure returns null before anything is changed.
        var (W, D) = World.Footprint(d, rot);
        for (int fz = z; fz < z + D; fz++)
            for (int fx = x; fx < x + W; fx++)
            {
                if (!w.InBounds(fx, fz) || !w.IsLandRow(fz) || !w.IsOwned(fx, fz)) return null;
                int ci = w.Idx(fx, fz);
                if (!w.IsBuildableTerrain(ci) || w.StructAt[ci] >= 0) return null;
                // Only bare cells pass, except Path cells when onPath is set.
                if (w.Surf[ci] != Surface.None && !(onPath && w.Surf[ci] == Surface.Path)) return null;
            }
        // Path is cleared only once all cell checks have passed; then, for kinds that need a road,
        // any unmet road contact returns null.
        if (onPath) ClearPath(w, d, x, z, rot);
        if (d.NeedsRoad && w.RoadContactsFor(d, x, z, rot).Exists(c => !c.Met)) return null;
        // Passes true here, where the checked branch above passes false.
        return w.PlaceStructure(d, x, z, rot, true);
    }

    /// <summary>
    /// Turns footpath cells under the footprint back to bare ground and raises a change for each
    /// one. Other surfaces, road included, are left as they are, and out-of-bounds cells are
    /// skipped.
    /// </summary>
    static void ClearPath(World w, BuildDef d, int x, int z, int rot)
    {
        var (W, D) = World.Footprint(d, rot);
        for (int fz = z; fz < z + D; fz++)
            for (int fx = x; fx < x + W; fx++)
                if (w.InBounds(fx, fz) && w.Surf[w.Idx(fx, fz)] == Surface.Path)
                { w.Surf[w.Idx(fx, fz)] = Surface.None; w.RaiseCellChanged(w.Idx(fx, fz)); }
    }
}
