/*
 * Builds, for one party, the list of wishes it judges the site by: its tribe's own entries,
 * filtered by each entry's Applies test, plus a kids' wish for parties with children and a food
 * wish for well-off parties outside two tribes. Each wish is a pair of delegates over World and
 * Party, so the same static instances serve every party and are evaluated only when called. A
 * separate table says which tribes complain about which neighbours; Annoys and AnnoyanceList read
 * it.
 */
using System;
using System.Collections.Generic;
using CampingManager.Content;

namespace CampingManager.Sim;

/// <summary>
/// What different guests look for when they arrive.
///
/// Two kinds of wish. A SERVICE (a ride, a shop, a pool, a bakery) has to be on the site. A
/// FEATURE (the lake, the beach, the racetrack) also has to be reachable — unless it does not
/// exist yet, in which case it does not count against the site at all.
/// </summary>
public sealed class Expectation
{
    public string Name;
    public Func<World, Party, bool> Met;
    public Func<World, Party, bool> Applies;   // null = always

    public bool AppliesTo(World w, Party p) => Applies == null || Applies(w, p);
}

public static class Expectations
{
    /// <summary>How close a site must be to somewhere to count as "within walking distance".</summary>
    public const float NeighbourRadius = 16f;

    // ---- generic pieces ------------------------------------------------------------------

    private static Expectation Svc(string name, params Service[] any) => new()
    {
        Name = name,
        Met = (w, _) =>
        {
            // One listed service is enough. A wish built with no services can never be met.
            foreach (var s in any) if (w.Has(s)) return true;
            return false;
        },
    };

    private static Expectation Feat(string name, FeatureKind k) => new()
    {
        Name = name,
        Met = (w, _) =>
        {
            // There must be a feature of this kind with Access set. When there are several of that
            // kind, one accessible feature is enough.
            foreach (var f in w.Features) if (f.Kind == k && f.Access) return true;
            return false;
        },
        // Not applicable until the feature exists.
        Applies = (w, _) =>
        {
            // Any feature of the kind counts here, accessible or not. An existing but inaccessible
            // feature therefore applies and goes unmet, while a missing one is dropped from the
            // list by For.
            foreach (var f in w.Features) if (f.Kind == k) return true;
            return false;
        },
    };

    private static readonly Expectation Quiet = new()
    {
        Name = "peace and quiet",
        Met = (w, p) =>
        {
            int c = w.CellAt(p.Home);
            // A home outside the cells (c < 0) passes. Otherwise the wish needs noise below 9 or
            // WatchMap set, so noise of 12 without WatchMap fails.
            return c < 0 || w.NoiseMap[c] < 9f || w.WatchMap[c];
        },
    };

    private static readonly Expectation WifiAtPitch = new()
    {
        Name = "wifi at the pitch",
        Met = (w, p) => { int c = w.CellAt(p.Home); return c >= 0 && w.WifiMap[c]; },
    };

    private static readonly Expectation PrettyPitch = new()
    {
        Name = "a pretty pitch",
        Met = (w, p) => { int c = w.CellAt(p.Home); return c >= 0 && w.BeautyAt(c) > 4f; },
    };

    /// <summary>
    /// Empty fallback for any tribe id that is absent from ByTribe.
    /// </summary>
    private static readonly Expectation[] None = [];

    // ---- who wants what ------------------------------------------------------------------

    private static readonly Dictionary<TribeId, Expectation[]> ByTribe = new()
    {
        [TribeId.Families] =
        [
            Svc("a pool or splash pad", Service.Pool, Service.Splash),
            Svc("ice cream", Service.IceCream),
            Svc("a shop", Service.Groceries, Service.Vending),
        ],
        [TribeId.Retirees] =
        [
            Svc("a boules court", Service.Boules),
            Svc("fresh bread or coffee", Service.Bakery, Service.Coffee),
            Quiet,
        ],
        [TribeId.Backpackers] =
        [
            Svc("a bar", Service.Bar),
            WifiAtPitch,
            Svc("somewhere cheap to buy food", Service.Groceries, Service.Vending, Service.Grill),
        ],
        [TribeId.Couples] =
        [
            Svc("a proper restaurant", Service.Restaurant),
            Svc("a bar", Service.Bar),
            Svc("somewhere to unwind", Service.Hammock, Service.Yoga, Service.Massage),
        ],
        [TribeId.Glampers] =
        [
            Svc("a proper restaurant", Service.Restaurant),
            Svc("a spa", Service.Sauna, Service.HotTub, Service.Massage),
            Svc("decent coffee", Service.Coffee),
            PrettyPitch,
        ],
        [TribeId.Surfers] =
        [
            Feat("the beach", FeatureKind.Beach),
            Svc("a bar", Service.Bar),
            Svc("a grill", Service.Grill, Service.Food),
        ],
        [TribeId.SunWorshippers] =
        [
            Svc("a pool", Service.Pool),
            Svc("ice cream", Service.IceCream),
            Svc("a bar", Service.Bar),
        ],
        [TribeId.Anglers] =
        [
            Feat("the lake", FeatureKind.Lake),
            Svc("a shop for bait and sandwiches", Service.Groceries, Service.Bakery),
            Quiet,
        ],
        [TribeId.Petrolheads] =
        [
            Feat("the racetrack", FeatureKind.Racetrack),
            Svc("a grill", Service.Grill, Service.Food),
            Svc("a bar", Service.Bar),
        ],
        [TribeId.Ravers] =
        [
            Feat("the festival", FeatureKind.Festival),
            Svc("a bar", Service.Bar),
            Svc("a stage", Service.Stage),
            Svc("late-night food", Service.Food, Service.Vending),
        ],
        [TribeId.Hikers] =
        [
            Feat("the forest", FeatureKind.Forest),
            Svc("a shop", Service.Groceries),
            Svc("a laundrette", Service.Laundry),
            Svc("bikes to hire", Service.Bikes),
        ],
        [TribeId.Ufologists] =
        [
            Feat("the crop circles", FeatureKind.CropCircles),
            WifiAtPitch,
            Svc("coffee for the night shift", Service.Coffee, Service.Vending),
        ],
    };

    /// <summary>Every tribe wants their children to be entertained.</summary>
    private static readonly Expectation ForKids = Svc(
        "something for the kids", Service.Play, Service.Bouncy, Service.Splash, Service.Animals);

    /// <summary>The posh lot are never entirely happy about the food.</summary>
    private static readonly Expectation ForPosh = Svc("somewhere nice to eat", Service.Restaurant, Service.Bakery);

    public static List<Expectation> For(World w, Party p)
    {
        var list = new List<Expectation>();
        // Keeps the table's order and drops entries whose Applies is false, such as a feature wish
        // when no feature of that kind exists yet.
        foreach (var e in ByTribe.TryGetValue(p.Tribe.Id, out var mine) ? mine : None)
        {
            if (e.AppliesTo(w, p)) list.Add(e);
        }

        if (p.HasKids) list.Add(ForKids);

        // Uses the Wealth enum order, from Comfortable upward. Glampers and Couples are left out;
        // both already list a proper restaurant.
        if (p.Class >= SocialClass.MiddleManager && p.Tribe.Id is not (TribeId.Glampers or TribeId.Couples))
            list.Add(ForPosh);

        // A new list is built on each call, so callers may change it freely.
        return list;
    }

    // ---- who annoys whom -----------------------------------------------------------------

    /// <summary>
    /// Which tribe does each tribe *dislike being next to*? This is what makes a site something
    /// other than a bag of services: parking a rave next to a family caravan is the mistake the
    /// player makes exactly once.
    ///
    /// Keyed by the tribe that COMPLAINS; the value lists the tribes that annoy it.
    /// </summary>
    private static readonly Dictionary<TribeId, TribeId[]> AnnoyedBy = new()
    {
        [TribeId.Retirees]   = [TribeId.Ravers, TribeId.Petrolheads],
        [TribeId.Families]   = [TribeId.Ravers],
        [TribeId.Couples]    = [TribeId.Families, TribeId.Ravers],
        [TribeId.Anglers]    = [TribeId.Ravers, TribeId.Petrolheads],
        [TribeId.Hikers]     = [TribeId.Petrolheads, TribeId.Ravers],
        [TribeId.Glampers]   = [TribeId.Backpackers, TribeId.Ravers, TribeId.Petrolheads],
        [TribeId.Ufologists] = [TribeId.Petrolheads],
        [TribeId.Ravers]     = [TribeId.Retirees],
        [TribeId.Petrolheads]= [TribeId.Ufologists],
        [TribeId.Backpackers]= [TribeId.Glampers],
    };

    /// <summary>
    /// The table is keyed by the complainer, so the relation is one-way. Annoys(Ravers, Families)
    /// is true, but Annoys(Families, Ravers) is false because Ravers list only Retirees.
    /// </summary>
    public static bool Annoys(TribeId neighbour, TribeId me) =>
        AnnoyedBy.TryGetValue(me, out var list) && Array.IndexOf(list, neighbour) >= 0;

    /// <summary>The tribes that annoy this one, as a comma-separated list for the info panel.</summary>
    public static string AnnoyanceList(TribeId me)
    {
        // Tribes with no entry in the table, such as Surfers or SunWorshippers, get the localised
        // "nobody in particular".
        if (!AnnoyedBy.TryGetValue(me, out var list) || list.Length == 0) return Loc.T("nobody in particular");
        var names = new List<string>();
        // Names keep the table's order and are localised one by one before being joined with ", ".
        foreach (var id in list) names.Add(Loc.T(Tribes.Get(id).Name));
        return string.Join(", ", names);
    }

    /// <summary>The tribe's name in lower case, for use inside a sentence.</summary>
    public static string InSentence(string tribe) => Loc.English ? tribe.ToLowerInvariant() : Loc.LowerFirst(Loc.T(tribe));
}
