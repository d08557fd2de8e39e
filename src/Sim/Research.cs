/*
 * Holds the research catalogue and a player's research queue. The static constructor registers
 * every definition through Add, first the core set and then SecondSyllabus, into an ordered list
 * and an id lookup, and it runs before any member is used. Research keeps the known ids, an
 * ordered queue whose head receives Progress, and a funding level that indexes the parallel
 * funding tables. Enqueue pulls missing prerequisites in ahead of a technology, and Dequeue
 * removes everything queued that depends on what it removes. While only these two change the
 * queue, each entry stays behind its prerequisites.
 */
using System;
using System.Collections.Generic;
using CampingManager.Content;

namespace CampingManager.Sim;

/// <summary>
/// One technology: Cost is the progress needed while it heads the queue, and every id in Requires
/// must be known before Available allows it.
/// </summary>
public sealed class ScienceDef
{
    public ScienceId Id;
    public string Name, Branch, Desc, Effect;
    public float Cost;
    public int Tier;
    /// <summary>
    /// Empty by default; Add replaces it with the params array, which is empty when no
    /// prerequisites are passed.
    /// </summary>
    public ScienceId[] Requires = Array.Empty<ScienceId>();
}

public static class Sciences
{
    /// <summary>
    /// Definitions in registration order: the core set, then SecondSyllabus.
    /// </summary>
    public static readonly List<ScienceDef> All = new();
    static readonly Dictionary<ScienceId, ScienceDef> ById = new();
    /// <summary>
    /// Every Add call below uses one of these five names as its branch.
    /// </summary>
    public static readonly string[] Branches = { "Hospitality", "Engineering", "Leisure", "Ecology", "Mad Science" };

    /// <summary>
    /// Throws KeyNotFoundException for an id never passed to Add.
    /// </summary>
    public static ScienceDef Get(ScienceId id) => ById[id];

    /// <summary>
    /// Every prerequisite of id, direct or indirect, that is not in known, each once and each
    /// after its own prerequisites; id itself is not included.
    /// </summary>
    public static List<ScienceId> Closure(ScienceId id, ISet<ScienceId> known)
    {
        var list = new List<ScienceId>();
        void Visit(ScienceId s)
        {
            foreach (var r in Get(s).Requires)
                if (!known.Contains(r) && !list.Contains(r)) { Visit(r); list.Add(r); }
        }
        Visit(id);
        return list;
    }

    /// <summary>
    /// Each tier-1 entry has no prerequisites, so all of them are Available from the start; no
    /// prerequisite has a higher tier than the technology that needs it.
    /// </summary>
    static Sciences()
    {
        Add(ScienceId.BaristaTraining, "Barista Training", "Hospitality", 1, 45,
            "Teaching staff to froth milk without frothing at the mouth.",
            "Unlocks the Coffee Cart and the Bakery.");
        // Enqueue queues BaristaTraining first, so reaching this takes 45 + 120 = 165 points.
        Add(ScienceId.HauteCuisine, "Haute Cuisine (Mostly Chips)", "Hospitality", 2, 120,
            "Discovering that food can be served on a plate rather than a napkin.",
            "Unlocks the Bistro. All food fills guests up 20% more.",
            ScienceId.BaristaTraining);
        Add(ScienceId.GentleHands, "Gentle Hands Certificate", "Hospitality", 1, 70,
            "A weekend course in kneading people instead of dough.",
            "Unlocks the Massage Hut and the Yoga Deck.");
        Add(ScienceId.SteamStudies, "Steam & Sweat Studies", "Hospitality", 2, 140,
            "Rigorous research into sitting in very hot rooms on purpose.",
            "Unlocks the Sauna and the Hot Tub.",
            ScienceId.GentleHands);
        Add(ScienceId.LoyaltyCards, "Loyalty Cards", "Hospitality", 2, 100,
            "Stamp ten nights, get a free biscuit. Psychology!",
            "+15% more guests want to stay.", ScienceId.BaristaTraining);
        // Enqueued into an empty queue, it brings in BaristaTraining, LoyaltyCards and
        // HauteCuisine first, for 45 + 100 + 120 + 260 = 525 points in all.
        Add(ScienceId.FiveStarService, "Five-Star Service", "Hospitality", 3, 260,
            "Folding towels into swans. Saying 'certainly' a lot.",
            "Unlocks the Hotel (still needs a 3.4★ rating). Guests in bungalows, lodges and hotels are happier.",
            ScienceId.LoyaltyCards, ScienceId.HauteCuisine);

        Add(ScienceId.AdvancedPlumbing, "Advanced Plumbing", "Engineering", 1, 60,
            "Finally understanding what the U-bend is for.",
            "Toilets and showers get dirty 30% slower and break half as often.");
        Add(ScienceId.HookUps, "Electrical Hook-ups 2.0", "Engineering", 1, 80,
            "Hook-ups that no longer spark when it rains. Mostly.",
            "Unlocks Deluxe Pitches and Safari Lodge Tents.");
        Add(ScienceId.SolarPower, "Solar Power", "Engineering", 2, 90,
            "Pointing shiny rectangles at the sky and hoping.",
            "Unlocks Solar Panels. Power cuts last half as long.", ScienceId.HookUps);
        Add(ScienceId.ModularHousing, "Modular Housing", "Engineering", 2, 130,
            "Houses that arrive on a lorry, in one piece, usually.",
            "Unlocks the Bungalow.", ScienceId.HookUps);
        Add(ScienceId.Hydraulics, "Hydraulic Engineering", "Engineering", 2, 150,
            "Water goes where you tell it. In theory.",
            "Unlocks the Swimming Pool and the Splash Pad.", ScienceId.AdvancedPlumbing);
        // Enqueued alone, it queues AdvancedPlumbing, Hydraulics, HookUps, ModularHousing and then
        // itself: 60 + 150 + 80 + 130 + 520 = 940 points.
        Add(ScienceId.TunnelEngineering, "Tunnel Engineering", "Engineering", 4, 520,
            "Digging under a public road without anyone noticing. The council noticed.",
            "Unlocks the Road Underpass and the land on the other side of the road.",
            ScienceId.Hydraulics, ScienceId.ModularHousing);

        Add(ScienceId.FunTheory, "Applied Fun Theory", "Leisure", 1, 50,
            "A peer-reviewed study of why people enjoy hitting small balls.",
            "Unlocks Mini Golf and the Arcade.");
        Add(ScienceId.ShowBusiness, "Show Business", "Leisure", 2, 95,
            "Jazz hands, smoke machines and a budget for sequins.",
            "Unlocks the Show Stage and the Open-Air Cinema.", ScienceId.FunTheory);
        Add(ScienceId.SportsScience, "Sports Science", "Leisure", 2, 110,
            "Hydration, stretching and shouting 'out!' at every ball.",
            "Unlocks the Tennis Court and Bike Rental. Sport and games are 25% more fun.", ScienceId.FunTheory);
        Add(ScienceId.AnimalHusbandry, "Animal Husbandry", "Leisure", 1, 75,
            "Learning that goats can't be reasoned with. Only bribed.",
            "Unlocks the Petting Zoo. Wandering goats cheer guests up even more.");

        Add(ScienceId.WasteManagement, "Waste Management", "Ecology", 1, 55,
            "The bold idea of putting rubbish in the bin.",
            "Unlocks the Recycling Station. Litter bins cover 50% more ground.");
        Add(ScienceId.SunSafety, "Sun Safety", "Ecology", 1, 50,
            "Sun cream: apply, re-apply, ignore, regret.",
            "Unlocks the First Aid Post. Guests burn 40% slower.");
        Add(ScienceId.Landscaping, "Landscaping", "Ecology", 2, 85,
            "Moving bushes about until they look accidental.",
            "Unlocks the Duck Pond. Trees, flowers and scenery are 25% prettier.", ScienceId.WasteManagement);
        Add(ScienceId.NoiseAbatement, "Noise Abatement", "Ecology", 3, 140,
            "Acoustic foam, strongly worded signs and a man called Derek.",
            "Unlocks the Night Watch Booth. All camp buildings are 30% quieter.", ScienceId.Landscaping);

        // Runs after the core set, so its definitions follow those in All.
        SecondSyllabus();
    }

    static void SecondSyllabus()
    {
        // ----------------------------------------------------------------- more nonsense
        Add(ScienceId.QueueTheory, "Queue Theory", "Hospitality", 1, 65,
            "A breakthrough: two tills. The second one was there all along, under a tea towel.",
            "Counters, toilets and showers serve guests 25% faster.");
        Add(ScienceId.StreetFood, "Street Food Studies", "Hospitality", 2, 110,
            "Field research conducted entirely at lunchtime. The results were delicious and stained.",
            "Unlocks the Pizza Oven and the Pancake Hut.", ScienceId.BaristaTraining);
        Add(ScienceId.Mixology, "Mixology (Umbrella Placement)", "Hospitality", 2, 100,
            "Three weeks of study into which fruit goes on the rim. Nobody remembers week two.",
            "Unlocks the Cocktail Shack and the Smoothie Shed. Bars are 25% more fun.",
            ScienceId.BaristaTraining);
        Add(ScienceId.Upselling, "The Art of the Upsell", "Hospitality", 3, 180,
            "'Would you like to go large?' Four words. Four hundred percent margin.",
            "Guests put up with 12% higher prices everywhere, pitches included.", ScienceId.LoyaltyCards);
        Add(ScienceId.RoadCraft, "Tarmac Appreciation", "Engineering", 1, 55,
            "A man with a wheelbarrow explains gravel for six hours. It is, somehow, riveting.",
            "Roads and footpaths cost 40% less to lay. Guests walk 20% faster on footpaths.");
        Add(ScienceId.WindPower, "Wind Power", "Engineering", 3, 150,
            "A very big fan, installed backwards, on purpose.",
            "Unlocks the Wind Turbine, which earns most when the weather is at its worst.", ScienceId.SolarPower);
        Add(ScienceId.SmartMeters, "Smart Meters", "Engineering", 3, 160,
            "A little box that tuts every time someone leaves a light on.",
            "The upkeep of every building is 15% lower.", ScienceId.SolarPower);
        Add(ScienceId.TreehouseArchitecture, "Treehouse Architecture", "Engineering", 3, 170,
            "Structural engineering, but the foundations have squirrels in them.",
            "Unlocks the Treehouse.", ScienceId.ModularHousing);
        Add(ScienceId.SensibleShoes, "Sensible Footwear Studies", "Leisure", 1, 45,
            "Flip-flops were tested against walking boots. The flip-flops lost, and one is still missing.",
            "Everyone walks 15% faster. Handy on a big site.");
        Add(ScienceId.Astronomy, "Amateur Astronomy", "Leisure", 2, 90,
            "Looking up, with equipment. Most of the dots turned out to be the same aeroplane.",
            "Unlocks the Observatory. More skywatchers come to stay.", ScienceId.FunTheory);
        Add(ScienceId.SilentTech, "Headphone Technology", "Leisure", 2, 85,
            "A hundred people dancing in total silence to three different songs. Science calls this 'progress'.",
            "Unlocks the Silent Disco: a night out that makes no noise at all.", ScienceId.FunTheory);
        Add(ScienceId.ThrillEngineering, "Thrill Engineering", "Leisure", 3, 190,
            "Working out exactly how fast a person can go down a wet tube before the insurers find out.",
            "Unlocks the Water Slide and the Trampoline Park.", ScienceId.SportsScience);
        Add(ScienceId.CarnivalArts, "Carnival Arts", "Leisure", 3, 170,
            "Candyfloss chemistry, coconut physics and the ancient craft of bolting things together at dawn.",
            "Unlocks the Wonky Wheel and the Carousel.", ScienceId.ShowBusiness);
        Add(ScienceId.Composting, "Composting", "Ecology", 2, 70,
            "A heap. A warm, proud, slightly steaming heap.",
            "Unlocks the Compost Loo. Litter rots away twice as fast.", ScienceId.WasteManagement);
        Add(ScienceId.RainHarvesting, "Rainwater Harvesting", "Ecology", 2, 80,
            "Buckets, but joined together. The patent is pending.",
            "Showers, laundrettes, pools and splash pads cost 40% less upkeep.", ScienceId.WasteManagement);
        Add(ScienceId.Beekeeping, "Beekeeping", "Ecology", 2, 95,
            "The boffins have learned the waggle dance. The bees have asked them to stop.",
            "Unlocks Beehives, which sell honey every day and do better near flower beds. Wasps take over stalls half as often.",
            ScienceId.Landscaping);
        Add(ScienceId.Rewilding, "Rewilding", "Ecology", 3, 130,
            "The radical idea of not mowing. Hailed as visionary by everyone who owns a mower.",
            "Unlocks the Wildflower Meadow and the Hedge Maze. Trampled grass grows back three times as fast.",
            ScienceId.Landscaping);
        // The only entry above tier 1 without prerequisites, so it is available from the start.
        Add(ScienceId.GnomeSurveillance, "Gnome Surveillance Network", "Mad Science", 2, 110,
            "The gnomes were always watching. Now they file reports.",
            "Every garden gnome keeps watch over 12 m like a tiny night guard: less night noise, fewer raccoons.");
        Add(ScienceId.GoatLinguistics, "Goat Linguistics", "Mad Science", 2, 90,
            "After months of study the goat's entire vocabulary has been translated. It is 'no'.",
            "Unlocks the Goat Tower. Goats wander in twice as often, and guests love them for it.",
            ScienceId.AnimalHusbandry);
        Add(ScienceId.PerpetualMotion, "Perpetual Motion (Nearly)", "Mad Science", 3, 160,
            "It ran for eleven whole minutes. The hamster has asked for a contract.",
            "Boffin Sheds produce 50% more research and stop exploding. Mostly.", ScienceId.GnomeSurveillance);
        // Draws on two branches: SolarPower from Engineering and GnomeSurveillance from Mad
        // Science.
        Add(ScienceId.WeatherControl, "Weather Control (Small)", "Mad Science", 3, 240,
            "It only works on one cloud at a time, and the cloud has to be willing.",
            "Unlocks the Weather Machine.", ScienceId.SolarPower, ScienceId.GnomeSurveillance);
        Add(ScienceId.AlienOutreach, "First Contact Etiquette", "Mad Science", 3, 200,
            "Do you shake hands? Which ones? The committee is split and one member has been 'borrowed'.",
            "Unlocks the UFO Landing Pad. Something may even use it.", ScienceId.Astronomy);
        // From an empty queue, Enqueue lines up HookUps, SolarPower, GnomeSurveillance,
        // WeatherControl, PerpetualMotion and then this, 1000 points in total; GnomeSurveillance
        // is queued once although both prerequisites need it.
        Add(ScienceId.Teleportation, "Experimental Teleportation", "Mad Science", 4, 320,
            "The test sausage arrived intact. The second test sausage arrived before it was sent. Nobody talks about the third.",
            "Unlocks Teleporter Booths: guests and staff step into one and out of another, anywhere on the site.",
            ScienceId.WeatherControl, ScienceId.PerpetualMotion);
    }

    /// <summary>
    /// Registers a definition in both All and ById; ids in requires are not looked up here, so a
    /// prerequisite may be registered later, and ById keeps the last definition added for an id.
    /// </summary>
    static void Add(ScienceId id, string name, string branch, int tier, float cost,
                    string desc, string effect, params ScienceId[] requires)
    {
        var d = new ScienceDef { Id = id, Name = name, Branch = branch, Tier = tier,
                                 Cost = cost, Desc = desc, Effect = effect, Requires = requires };
        All.Add(d);
        ById[id] = d;
    }
}

/// <summary>Research queue. Points go towards the head of the queue.</summary>
public sealed class Research
{
    /// <summary>
    /// Researched ids, read by Has, Available and Enqueue.
    /// </summary>
    public readonly HashSet<ScienceId> Known = new();
    /// <summary>
    /// The entry at index 0 receives points.
    /// </summary>
    public readonly List<ScienceId> Queue = new();
    /// <summary>
    /// Points put into the head of the queue; cleared whenever the head is dequeued.
    /// </summary>
    public float Progress;
    public int Funding = 2; // 0 none, 1 shoestring, 2 normal, 3 lavish
    /// <summary>
    /// Indexed by Funding, like FundingCost and FundingNames: the default level 2 gives 10 points
    /// at a cost of 380.
    /// </summary>
    public static readonly float[] FundingPoints = { 0f, 5f, 10f, 16f };
    public static readonly int[] FundingCost = { 0, 160, 380, 800 };
    public static readonly string[] FundingNames = { "None", "Shoestring", "Normal", "Lavish" };

    public const float ShedPoints = 5f;
    public const int MaxSheds = 6;

    public float PointsTotal; // lifetime output
    public ScienceId? Current => Queue.Count > 0 ? Queue[0] : null;
    public bool Has(ScienceId id) => Known.Contains(id);
    /// <summary>
    /// True for an unknown technology whose prerequisites are all known; it ignores the queue, so
    /// an entry can be queued and available at once.
    /// </summary>
    public bool Available(ScienceDef d)
    {
        if (Known.Contains(d.Id)) return false;
        foreach (var r in d.Requires) if (!Known.Contains(r)) return false;
        return true;
    }

    /// <summary>
    /// Depth-first: each missing prerequisite is queued, with its own, before the id, and known or
    /// queued ids are skipped, so a shared prerequisite appears once. Requires must stay acyclic,
    /// since a cycle would recurse without end.
    /// </summary>
    public void Enqueue(ScienceId id)
    {
        if (Known.Contains(id) || Queue.Contains(id)) return;
        foreach (var r in Sciences.Get(id).Requires) Enqueue(r);
        Queue.Add(id);
    }

    public void Dequeue(ScienceId id)
    {
        int i = Queue.IndexOf(id);
        if (i < 0) return;
        // Points belong to whichever entry heads the queue, so removing the head drops them.
        if (i == 0) Progress = 0;
        Queue.RemoveAt(i);
        // Every queued entry that needs the removed id goes too, recursively. Scanning backwards
        // keeps the indices still to visit valid, because Enqueue places dependants behind their
        // prerequisites. Example: dequeuing BaristaTraining from Barista, Loyalty, Haute, FiveStar
        // empties the queue.
        for (int j = Queue.Count - 1; j >= 0; j--)
            if (Array.IndexOf(Sciences.Get(Queue[j]).Requires, id) >= 0) Dequeue(Queue[j]);
    }

    /// <summary>
    /// Share of the head's cost already done, clamped to 0 to 1, and 0 with an empty queue; e.g. 30
    /// points into HauteCuisine (cost 120) gives 0.25.
    /// </summary>
    public float Fraction => Current is ScienceId c ? Math.Clamp(Progress / Sciences.Get(c).Cost, 0, 1) : 0;
}
