/*
 * Builds an in-memory catalogue of every placeable item, keyed by BuildKind, the first time any
 * member of BuildCatalog is touched. The static constructor adds the first batch itself, then
 * calls SecondWave and ThirdWave. Every entry passes through Add, which appends it to the ordered
 * All list and records it in the lookup that Get reads. Two helpers cover repeated parts:
 * TouringUnit gives each touring-style pitch its own unit layout, and Scenery fills the shared
 * fields of decorative pieces, which callers adjust before adding. Many entries get generated use
 * points on grids or rings, with headings worked out by trigonometry. Once every entry is added,
 * the last step of ThirdWave sorts All into the Rides and Kiosks lists.
 */
using System;
using System.Collections.Generic;
using CampingManager.Content;
using Godot;

namespace CampingManager.Sim;


/// <summary>Everything you can put down.</summary>
public static class BuildCatalog {
    /// <summary>
    /// Entries in the order Add received them: the constructor's own batch, then SecondWave's, then
    /// ThirdWave's. Add does not check for repeats, so a kind added twice would appear here twice.
    /// </summary>
    public static readonly List<BuildDef> All = new();
    /// <summary>
    /// Lookup behind Get, written by Add through the indexer. If a kind were added twice, the later
    /// entry would replace the earlier one here while All kept both.
    /// </summary>
    private static readonly Dictionary<BuildKind, BuildDef> ByKind = new();
    /// <summary>
    /// Every Category string set in this file is one of these nine values, including the "Scenery"
    /// default that the Scenery helper fills in.
    /// </summary>
    public static readonly string[] Categories = { "Roads", "Pitches", "Lodging", "Facilities", "Food & Shops", "Leisure", "Wellness", "Scenery", "Oddities" };
    public const int RampCells = 3;

    /// <summary>
    /// Indexes the lookup directly, so a kind that never went through Add, BuildKind.None for one,
    /// throws KeyNotFoundException instead of returning null. Touching this, like any member, runs
    /// the static constructor first, so the lookup is full before it is read.
    /// </summary>
    public static BuildDef Get(BuildKind k) => ByKind[k];

    /// <summary>Petting zoo spots (x, z) and the point (x, z) each visitor faces.</summary>
    public static readonly (float x, float z, float cx, float cz)[] PettingSpots = {
        (-3.6f, -0.6f, -3.8f, -2.2f), (-2.2f, -1.4f, -3.8f, -2.2f), (0.4f, -1.0f, 0.2f, -2.6f), (-0.9f, -1.6f, 0.2f, -2.6f),
        (3.0f, -0.4f, 3.8f, -1.8f), (-3.0f, 1.0f, -3.8f, 2.6f), (1.6f, 1.2f, 3.4f, 2.4f), (3.0f, 1.0f, 3.4f, 2.4f),
    };

    /// <summary>Rides/attractions and food/drink stalls, kept for the systems that handle them as kinds of things.</summary>
    public static readonly List<BuildDef> Rides = new();
    /// <summary>
    /// Both lists stay empty until the final loop of ThirdWave. Membership depends on a non-null
    /// Ride or Kiosk object, not on Service or Category. That loop puts ten entries in Rides, water
    /// slide through UFO pad, and four in Kiosks: pizza, pancakes, cocktails and smoothies.
    /// </summary>
    public static readonly List<BuildDef> Kiosks = new();

    /// <summary>
    /// C# runs the static field initialisers above, in textual order, before this body. All,
    /// ByKind, Rides, Kiosks and PettingSpots therefore already exist when Add and SecondWave use
    /// them. The order of the calls at the end matters, because ThirdWave's final loop has to
    /// follow every Add.
    /// </summary>
    static BuildCatalog() {
        // Roads and paths set only kind, text, category and cost, so footprint, service and
        // everything else keep BuildDef's defaults.
        Add(new BuildDef { Kind = BuildKind.Road, Name = "Camp Road", Category = "Roads", Cost = 25, Desc = "Gravel road for cars, caravans and motorhomes. Pitches and lodging must face one." });
        Add(new BuildDef { Kind = BuildKind.Path, Name = "Footpath", Category = "Roads", Cost = 10, Desc = "Fine gravel path. Guests walk faster on it and stop trampling your lawn into chocolate pudding." });
        // Unit positions are local offsets with y always 0. The car parks at x 1.5, and AccessX
        // repeats that 1.5. Accepts lists only Tent.
        Add(new BuildDef {
            Kind = BuildKind.TentPitch, Name = "Tent Pitch", Category = "Pitches", Cost = 240, Upkeep = 2,
            W = 2, D = 2, Service = Service.Lodging, NeedsRoad = true, Walkable = true,
            Price = 18f, PriceLabel = "per night", Accepts = new[] { Accommodation.Tent },
            Desc = "A 6 x 6 m rectangle of hope. Fits one tent, one car and one family argument.",
            Units = { new UnitDef { Park = new Vector3(1.5f, 0, 0.6f), Tent = new Vector3(-1.3f, 0, -0.9f), Door = new Vector3(-1.3f, 0, 0.5f), Chair = new Vector3(-1.1f, 0, 1.9f), AccessX = 1.5f } },
        });
        // The description's 9 x 12 m on a 3 x 4 footprint works out to 3 m per cell, the same
        // ratio as the tent pitch's 6 x 6 m on 2 x 2. Tent is accepted here alongside caravans and
        // motorhomes, while the deluxe pitch drops it.
        Add(new BuildDef {
            Kind = BuildKind.TouringPitch, Name = "Touring Pitch", Category = "Pitches", Cost = 620, Upkeep = 4,
            W = 3, D = 4, Service = Service.Lodging, NeedsRoad = true, Walkable = true,
            Price = 32f, PriceLabel = "per night", Accepts = new[] { Accommodation.Caravan, Accommodation.Motorhome, Accommodation.Tent },
            Desc = "9 x 12 m with an electric hook-up. Room for a caravan, a motorhome or a very ambitious tent.",
            Units = { TouringUnit() },
        });
        // Same footprint and unit layout as the touring pitch. It differs in price, upkeep, the
        // HookUps research gate, Beauty and the narrower Accepts list.
        Add(new BuildDef {
            Kind = BuildKind.DeluxePitch, Name = "Deluxe Pitch", Category = "Pitches", Cost = 1650, Upkeep = 8,
            W = 3, D = 4, Service = Service.Lodging, NeedsRoad = true, Walkable = true,
            Price = 55f, PriceLabel = "per night", Science = ScienceId.HookUps, Accepts = new[] { Accommodation.Caravan, Accommodation.Motorhome },
            Beauty = 3f,
            Desc = "Hedged, levelled, with water tap, drain and a hook-up that doesn't spark. The Beige Brigade's dream.",
            Units = { TouringUnit() },
        });
        // Counting cells from 0 across the 3 x 3 footprint, the predicate x <= 1 && z == 0 holds
        // for (0,0) and (1,0) only. That marks two of nine cells solid, while Walkable = true
        // leaves the rest open.
        Add(new BuildDef {
            Kind = BuildKind.Glamping, Name = "Safari Lodge Tent", Category = "Lodging", Cost = 4500, Upkeep = 25,
            W = 3, D = 3, Service = Service.Lodging, NeedsRoad = true, Walkable = true,
            SolidCell = (x, z) => x <= 1 && z == 0,
            Price = 85f, PriceLabel = "per night", Science = ScienceId.HookUps, Beauty = 2f,
            Accepts = new[] { Accommodation.Glamping },
            Desc = "A canvas palace with a real bed, fairy lights and a wooden deck. Camping for people who hate camping.",
            Units = { new UnitDef { Park = new Vector3(3f, 0, 1.9f), Door = new Vector3(-1.5f, 0, -0.9f), Chair = new Vector3(-2.8f, 0, 0.6f), AccessX = 3f } },
        });
        // x <= 1 && z <= 1 marks a 2 x 2 block, four of the nine cells. The treehouse in ThirdWave
        // reuses this predicate and this unit layout.
        Add(new BuildDef {
            Kind = BuildKind.Bungalow, Name = "Bungalow", Category = "Lodging", Cost = 7000, Upkeep = 35,
            W = 3, D = 3, Service = Service.Lodging, NeedsRoad = true, Walkable = true,
            SolidCell = (x, z) => x <= 1 && z <= 1,
            Price = 110f, PriceLabel = "per night", Science = ScienceId.ModularHousing, Beauty = 2f,
            Accepts = new[] { Accommodation.Bungalow },
            Desc = "Wooden mobile home with a deck, a kettle and walls. Walls! Middle managers queue for these.",
            Units = { new UnitDef { Park = new Vector3(3f, 0, 1.9f), Door = new Vector3(-1f, 0, 1.9f), Chair = new Vector3(-2.4f, 0, 2.7f), AccessX = 3f } },
        });
        // Held in a variable because its eight units come from the loop below before Add stores
        // it. z <= 2 covers the first three of five rows, 24 of the 40 cells in an 8 x 5
        // footprint. Its UnlockRating of 3.4 is a second gate beside the research requirement. The
        // founder statue, at 3.5, is the only other entry with a rating.
        var hotel = new BuildDef {
            Kind = BuildKind.Hotel, Name = "Hotel", Category = "Lodging", Cost = 48000, Upkeep = 380,
            W = 8, D = 5, Service = Service.Lodging, NeedsRoad = true, Walkable = true,
            SolidCell = (x, z) => z <= 2,
            Price = 150f, PriceLabel = "per room/night", Science = ScienceId.FiveStarService, UnlockRating = 3.4f,
            Beauty = 4f, Unique = false, Accepts = new[] { Accommodation.Hotel }, Door = new Vector3(0, 0, 1.9f),
            Desc = "Eight rooms, three floors, one lift that smells of crisps. Attracts Old Money and influencers. Officially still registered as a tent site, for tax reasons.",
        };
        // Eight rooms in a row. Park.x = -10.5 + 3i runs -10.5, -7.5, ... 10.5, 3 apart and
        // symmetric about 0, and AccessX copies the same value. All eight share one Door and Chair
        // at (0, 0, 1.9), the same point as the building's own Door.
        for (int i = 0; i < 8; i++) hotel.Units.Add(new UnitDef { Park = new Vector3(-10.5f + 3 * i, 0, 4.6f), Door = new Vector3(0, 0, 1.9f), Chair = new Vector3(0, 0, 1.9f), AccessX = -10.5f + 3 * i });
        Add(hotel);

        // --- Facilities ---
        Add(new BuildDef { Kind = BuildKind.Reception, Name = "Reception", Category = "Facilities", Cost = 5000, W = 3, D = 2, Service = Service.Reception, NeedsRoad = true, Unique = true, Removable = false, Door = new Vector3(0, 0, 3.4f), Ground = GroundStyle.Paving, Upkeep = 20, Desc = "Where guests check in, pay and receive a map drawn in crayon." });
        // Four users at a time, each adding 2.2 dirt, so one full round of four visits adds 8.8.
        // The compost loo in ThirdWave uses the same service with one cubicle and 3.5 dirt per
        // use.
        Add(new BuildDef { Kind = BuildKind.Toilets, Name = "Toilet Block", Category = "Facilities", Cost = 2200, Upkeep = 25, W = 2, D = 2, Service = Service.Toilet, Capacity = 4, UseTime = 7f, DirtPerUse = 2.2f, BreakChance = 0.0015f, Beauty = -2f, Door = new Vector3(0, 0, 3.4f), Ground = GroundStyle.Paving, Desc = "Four cubicles of destiny. Gets dirty fast; hire cleaners or face the reviews." });
        // The only facility in this batch with a Price; PriceLabel carries the unit shown beside
        // it.
        Add(new BuildDef { Kind = BuildKind.Showers, Name = "Shower Block", Category = "Facilities", Cost = 3200, Upkeep = 35, W = 3, D = 2, Service = Service.Shower, Capacity = 4, UseTime = 12f, DirtPerUse = 1.8f, BreakChance = 0.002f, Beauty = -1f, Price = 1.5f, PriceLabel = "per hot-water token", Door = new Vector3(0, 0, 3.4f), Ground = GroundStyle.Paving, Desc = "Hot water for up to 11 seconds. Breaks down regularly; handymen recommended." });
        // Open 8 and Close 22 bound the hours. Only NoiseDay is set, so any night noise comes from
        // the default.
        Add(new BuildDef { Kind = BuildKind.SnackBar, Name = "Snack Bar", Category = "Food & Shops", Cost = 2800, Upkeep = 40, W = 2, D = 2, Service = Service.Food, Capacity = 2, UseTime = 4f, DirtPerUse = 0.8f, Price = 7f, PriceLabel = "per meal", Open = 8, Close = 22, Door = new Vector3(0, 0, 3.4f), Ground = GroundStyle.Paving, NoiseDay = 4f, Desc = "Chips, hot dogs and mystery burgers. Hungry guests and broken diets guaranteed." });
        // Row z == 0 is the only solid row. The door at z = -1.1 lies inside the footprint, not
        // past its front edge. Close 25 goes past 24 and reads as 01:00 the next day. The cocktail
        // shack's Close 26 matches its "open until two" in the same way.
        var bar = new BuildDef {
            Kind = BuildKind.Bar, Name = "Bar", Category = "Food & Shops", Cost = 4800, Upkeep = 60,
            W = 3, D = 3, Service = Service.Bar, Capacity = 12, UseTime = 40f, DirtPerUse = 0.6f,
            Price = 4.5f, PriceLabel = "per drink", Walkable = true,
            SolidCell = (x, z) => z == 0,
            Open = 15, Close = 25, NoiseDay = 12f, NoiseNight = 30f, Door = new Vector3(0, 0, -1.1f), Ground = GroundStyle.Wood,
            Desc = "Beer, karaoke and new best friends. Noisy at night - keep it away from the Beige Brigade.",
        };
        // Five tables, each with two seats 0.55 either side in x. Under the convention shown by
        // the petting zoo's Atan2, heading h looks along (sin h, cos h). So the left seat (π/2)
        // faces +x and the right (-π/2) faces -x, and the pair face each other across the table.
        // That gives ten points against Capacity 12.
        foreach (var (x, z) in new[] { (-2.6f, 0.9f), (0f, 1.3f), (2.6f, 0.9f), (-1.4f, 3.3f), (1.6f, 3.4f) }) {
            bar.Points.Add(new UsePointDef(x - 0.55f, z, Mathf.Pi / 2, Anim.Drink));
            bar.Points.Add(new UsePointDef(x + 0.55f, z, -Mathf.Pi / 2, Anim.Chat));
        }
        Add(bar);
        Add(new BuildDef { Kind = BuildKind.MiniMarket, Name = "Mini-Market", Category = "Food & Shops", Cost = 3800, Upkeep = 45, W = 2, D = 2, Service = Service.Groceries, Capacity = 3, UseTime = 6f, DirtPerUse = 0.4f, Price = 14f, PriceLabel = "per shopping bag", Open = 7, Close = 21, Door = new Vector3(0, 0, 3.4f), Ground = GroundStyle.Paving, Desc = "Groceries for barbecues at the pitch. Cheaper than the snack bar, more marshmallows than strictly necessary." });
        // Coverage 36 matches the 36 m in the description. No W, D or Door is set, so those come
        // from BuildDef's defaults.
        Add(new BuildDef { Kind = BuildKind.WifiMast, Name = "Wi-Fi Mast", Category = "Facilities", Cost = 2200, Upkeep = 15, Coverage = 36f, Service = Service.Wifi, Beauty = -2f, Desc = "Covers 36 m with glorious bars. Wi-Fi addicts and glampers wilt without it." });
        var play = new BuildDef {
            Kind = BuildKind.Playground, Name = "Playground", Category = "Leisure", Cost = 2600, Upkeep = 10,
            W = 3, D = 3, Service = Service.Play, Capacity = 14, UseTime = 30f, Walkable = true, Ground = GroundStyle.Sand,
            NoiseDay = 10f, Door = new Vector3(0, 0, 4f), Beauty = 1f, Desc = "Slide, swings and a sandpit. Converts sugar-crazed children into tired children.",
        };
        // Ten toy spots with heading i × 1.3, so neighbouring children face different ways: 0,
        // 1.3, 2.6 and so on. Together with the four seats below that makes 14 points, equal to
        // Capacity 14.
        var toys = new[] { (-2.8f, -2.5f), (-1.0f, -2.9f), (2.6f, -2.6f), (2.9f, -0.6f), (1.0f, 0.2f), (-1.2f, 0.5f), (-3.0f, 0.8f), (0.3f, -1.4f), (2.4f, 2.0f), (-0.6f, 2.4f) };
        for (int i = 0; i < toys.Length; i++) play.Points.Add(new UsePointDef(toys[i].Item1, toys[i].Item2, i * 1.3f, Anim.Play));
        // Two sitters and two watchers on the far edge (z 3.6 to 3.9). They all head π, looking
        // toward -z back over the toys.
        play.Points.Add(new UsePointDef(-3.6f, 3.6f, Mathf.Pi, Anim.Sit));
        play.Points.Add(new UsePointDef(-2.8f, 3.6f, Mathf.Pi, Anim.Sit));
        play.Points.Add(new UsePointDef(3.0f, 3.7f, Mathf.Pi, Anim.Watch));
        play.Points.Add(new UsePointDef(1.5f, 3.9f, Mathf.Pi, Anim.Watch));
        Add(play);
        // Its door at 5.4 for D = 4 sits closer in than the 6.4 most D = 4 entries use.
        var pool = new BuildDef {
            Kind = BuildKind.Pool, Name = "Swimming Pool", Category = "Leisure", Cost = 14000, Upkeep = 130,
            W = 5, D = 4, Service = Service.Pool, Capacity = 18, UseTime = 45f, Walkable = true, Ground = GroundStyle.Paving,
            NoiseDay = 10f, Science = ScienceId.Hydraulics,
            Open = 9, Close = 20, Door = new Vector3(0, 0, 5.4f), Beauty = 6f,
            Desc = "Turquoise water, loungers and a strict 'no bombing' sign that everyone ignores.",
        };
        // Two rows of five swimmers. i % 5 picks x from -4.4 to 4.4 in steps of 2.2, and integer i
        // / 5 picks z = -2.4 or 0.0; for i = 7 that is (0.0, 0.0). Only these points pass Swim:
        // true.
        for (int i = 0; i < 10; i++) pool.Points.Add(new UsePointDef(-4.4f + (i % 5) * 2.2f, -2.4f + (i / 5) * 2.4f, i * 0.9f, Anim.Swim, water: true));
        // Six loungers along z = 4.4, x from -6.0 to 6.0 in steps of 2.4, facing -z toward the
        // swimmers. With the ten swim points that makes 16 against Capacity 18.
        for (int i = 0; i < 6; i++) pool.Points.Add(new UsePointDef(-6.0f + i * 2.4f, 4.4f, Mathf.Pi, Anim.Lie));
        Add(pool);
        // Open 18 and Close 25 make it an evening-to-01:00 spot, and only NoiseNight is set.
        var firepit = new BuildDef {
            Kind = BuildKind.Campfire, Name = "Campfire Circle", Category = "Leisure", Cost = 450, Upkeep = 8,
            W = 2, D = 2, Service = Service.Campfire, Capacity = 8, UseTime = 50f, Walkable = true, Ground = GroundStyle.Gravel,
            Open = 18, Close = 25, NoiseNight = 8f, Door = new Vector3(0, 0, 2.6f), Beauty = 2f,
            Desc = "Stone ring, logs, marshmallows. Social glue for the evenings. Eyebrows not included.",
        };
        // Eight seats evenly spaced on a ring of radius 2.1. a runs 0, τ/8 … 7τ/8.
        for (int i = 0; i < 8; i++) {
            float a = i / 8f * Mathf.Tau;
            // The seat sits at (sin a, cos a) × 2.1 and heads a + π, the opposite direction, so it
            // faces the centre. For i = 2, a = π/2: the seat is at (2.1, 0) with heading 3π/2,
            // looking along (-1, 0) back at the fire.
            firepit.Points.Add(new UsePointDef(Mathf.Sin(a) * 2.1f, Mathf.Cos(a) * 2.1f, a + Mathf.Pi, Anim.Sit));
        }
        Add(firepit);
        var picnic = new BuildDef {
            Kind = BuildKind.PicnicArea, Name = "Picnic Tables", Category = "Leisure", Cost = 600, Upkeep = 2,
            W = 2, D = 2, Service = Service.Picnic, Capacity = 8, UseTime = 25f, Walkable = true,
            Door = new Vector3(0, 0, 2.6f), Beauty = 1f, Desc = "Two picnic tables. Guests eat here instead of dropping crumbs everywhere.",
        };
        // Two tables on a diagonal, each with four seats at ±0.5 in x and ±0.75 in z. Seats on the
        // -z side head 0 (+z) and those on the +z side head π (-z), so everyone faces their table.
        // 2 × 4 = 8 matches Capacity 8.
        foreach (var (tx, tz) in new[] { (-1.4f, -1.2f), (1.4f, 1.2f) }) {
            picnic.Points.Add(new UsePointDef(tx - .5f, tz - .75f, 0, Anim.Sit)); picnic.Points.Add(new UsePointDef(tx + .5f, tz - .75f, 0, Anim.Sit));
            picnic.Points.Add(new UsePointDef(tx - .5f, tz + .75f, Mathf.Pi, Anim.Sit)); picnic.Points.Add(new UsePointDef(tx + .5f, tz + .75f, Mathf.Pi, Anim.Sit));
        }
        Add(picnic);
        // Players stand in pairs at both ends. Those at z = 4.8 face -z and those at z = -4.8 face
        // +z, so the pairs throw toward each other. Four points for Capacity 4.
        var boules = new BuildDef {
            Kind = BuildKind.Boules, Name = "Boules Court", Category = "Leisure", Cost = 900, Upkeep = 3,
            W = 2, D = 4, Service = Service.Boules, Capacity = 4, UseTime = 45f, Walkable = true, Ground = GroundStyle.Gravel,
            Door = new Vector3(0, 0, 6.6f), Open = 8, Close = 21,
            Desc = "Gravel, steel balls, decades-old grudges. Retirees will cross the map for one.",
            Points = { new UsePointDef(-0.8f, 4.8f, Mathf.Pi, Anim.Boules), new UsePointDef(0.8f, 4.8f, Mathf.Pi, Anim.Boules), new UsePointDef(-0.8f, -4.8f, 0, Anim.Boules), new UsePointDef(0.8f, -4.8f, 0, Anim.Boules) },
        };
        Add(boules);
        // z == 0 makes one row of the 3 x 3 footprint solid, three cells. Open 19 matches the
        // 19:00 in the description.
        var stage = new BuildDef {
            Kind = BuildKind.Stage, Name = "Show Stage", Category = "Leisure", Cost = 5500, Upkeep = 20,
            W = 3, D = 3, Service = Service.Stage, Capacity = 12, UseTime = 60f, Walkable = true,
            SolidCell = (x, z) => z == 0, Science = ScienceId.ShowBusiness, Open = 19, Close = 23, NoiseNight = 18f,
            Door = new Vector3(0, 0, 4.4f), Desc = "Evening shows starring your entertainer. Guests gather from 19:00 to watch talent of a kind.",
        };
        // A 4 × 3 audience grid. i % 4 gives x = -3.3, -1.1, 1.1, 3.3 and integer i / 4 gives rows
        // z = 0.2, 1.6, 3.0, all facing -z. Twelve seats for Capacity 12.
        for (int i = 0; i < 12; i++) stage.Points.Add(new UsePointDef(-3.3f + (i % 4) * 2.2f, 0.2f + (i / 4) * 1.4f, Mathf.Pi, Anim.Watch));
        Add(stage);

        // --- Scenery & fun ---
        Add(Scenery(BuildKind.Oak, "Oak Tree", 140, 7f, "A proper tree. Shade, birds, acorns on cars.", solid: true));
        Add(Scenery(BuildKind.Pine, "Pine Tree", 120, 5f, "Smells like a car air freshener, but real.", solid: true));
        Add(Scenery(BuildKind.Birch, "Birch Tree", 130, 6f, "Elegant white bark. Bird watchers swoon.", solid: true));
        // Scenery returns the def without adding it, so Draggable can be set before Add stores the
        // entry. That is why this builds, edits and adds in three steps.
        var hedge = Scenery(BuildKind.Hedge, "Hedge", 40, 2f, "Privacy, at last. Drag to plant a row.", solid: true); hedge.Draggable = true; Add(hedge);
        var bed = Scenery(BuildKind.FlowerBed, "Flower Bed", 70, 5f, "Colourful flowers that guests will step on anyway. Drag to plant a row.", solid: true); bed.Draggable = true; Add(bed);
        // Starts as scenery, and the next line switches its Service to Seat with two users; the
        // Beauty of 1 stays.
        var bench = Scenery(BuildKind.Bench, "Bench", 150, 1f, "A seat with a view. Retirees will occupy it from dawn.");
        bench.Service = Service.Seat; bench.Capacity = 2; bench.UseTime = 30f;
        // Two seats 0.9 apart, both heading 0 (+z).
        bench.Points.Add(new UsePointDef(-0.45f, 0.35f, 0, Anim.Sit)); bench.Points.Add(new UsePointDef(0.45f, 0.35f, 0, Anim.Sit));
        Add(bench);
        var bin = Scenery(BuildKind.Bin, "Litter Bin", 80, -1f, "Guests within 15 m use it instead of the lawn. Usually.");
        // Coverage 15 matches the 15 m in the description. The bin stays walkable because solid
        // was left at false.
        bin.Service = Service.Bin; bin.Coverage = 15f; Add(bin);
        var lamp = Scenery(BuildKind.Lamp, "Lamp Post", 260, 0.5f, "Light at night so guests find the toilets and not the lake.");
        // Coverage 12 on Service.Light, and an upkeep of 1 added after the helper, which sets no
        // upkeep.
        lamp.Service = Service.Light; lamp.Coverage = 12f; lamp.Upkeep = 1; Add(lamp);
        Add(Scenery(BuildKind.Gnome, "Garden Gnome", 35, 2f, "Watches. Judges. Some guests believe it moves at night."));
        // The helper takes no size, upkeep or ground, so the next line sets all four after the
        // call.
        var fountain = Scenery(BuildKind.Fountain, "Fountain", 2500, 14f, "A splashing centrepiece. Huge boost to the surroundings.", solid: true);
        fountain.W = 2; fountain.D = 2; fountain.Upkeep = 10; fountain.Ground = GroundStyle.Paving;
        Add(fountain);

        // ThirdWave must stay last. It ends by filling Rides and Kiosks from All, so anything
        // added after it would be missing from both lists.
        SecondWave();
        ThirdWave();
    }

    /// <summary>
    /// Builds a new UnitDef on each call, so the touring and deluxe pitches each get their own
    /// object. It is the only layout with separate Caravan and Rv spots, and its AccessX (3)
    /// differs from Park.x (2.2).
    /// </summary>
    private static UnitDef TouringUnit() => new() {
        Park = new Vector3(2.2f, 0, 3.7f), Caravan = new Vector3(2.2f, 0, -2.4f), Rv = new Vector3(2.2f, 0, 1f),
        Tent = new Vector3(-2.2f, 0, -2.6f), Door = new Vector3(0.75f, 0, -2.2f), Chair = new Vector3(-1.4f, 0, 0.6f), AccessX = 3f,
    };

    /// <summary>
    /// Fills the fields every scenery piece shares, with Walkable as the inverse of solid. A tree
    /// (solid) gets Walkable false and a bench (default) gets true. Callers then override service,
    /// size, upkeep, category and the rest as needed.
    /// </summary>
    private static BuildDef Scenery(BuildKind k, string name, int cost, float beauty, string desc, bool solid = false) =>
        new() { Kind = k, Name = name, Category = "Scenery", Cost = cost, Beauty = beauty, Desc = desc, Walkable = !solid, Service = Service.Scenery };

    /// <summary>
    /// Every entry goes through here. All keeps insertion order and any repeats, while the indexer
    /// on ByKind overwrites, so Get returns the last def added for a kind.
    /// </summary>
    private static void Add(BuildDef d) { All.Add(d); ByKind[d.Kind] = d; }

    /// <summary>More places to eat and drink, wellness and entertainment - the useful middle ground between "I'm starving" and a water slide.</summary>
    private static void SecondWave() {
        // Sets no W or D, and its door at z 1.9 is the value D = 1 entries use. Open 10 to Close
        // 21.
        Add(new BuildDef { Kind = BuildKind.IceCreamStand, Name = "Ice Cream Stand", Category = "Food & Shops", Cost = 1200, Upkeep = 12, Service = Service.IceCream, Capacity = 1, UseTime = 3f, DirtPerUse = 0.3f, Price = 3.5f, PriceLabel = "per scoop", Open = 10, Close = 21, Door = new Vector3(0, 0, 1.9f), Ground = GroundStyle.Paving, Beauty = 1f, Desc = "Forty flavours, thirty-nine of them vanilla. Kids beg for it, everyone wants it in a heatwave. Makes people a bit thirsty." });
        // Open 6 to Close 12, mornings only. It shares the BaristaTraining gate with the coffee
        // cart.
        Add(new BuildDef { Kind = BuildKind.Bakery, Name = "Bakery", Category = "Food & Shops", Cost = 2600, Upkeep = 28, W = 2, D = 2, Service = Service.Bakery, Capacity = 3, UseTime = 4f, DirtPerUse = 0.3f, Price = 4.5f, PriceLabel = "per bag of pastries", Open = 6, Close = 12, Door = new Vector3(0, 0, 3.4f), Ground = GroundStyle.Paving, Beauty = 1f, Science = ScienceId.BaristaTraining, Desc = "Fresh croissants at dawn. One parent fetches breakfast for the whole family, who stay in bed. Mornings only." });
        Add(new BuildDef { Kind = BuildKind.CoffeeCart, Name = "Coffee Cart", Category = "Food & Shops", Cost = 1100, Upkeep = 10, Service = Service.Coffee, Capacity = 1, UseTime = 3f, DirtPerUse = 0.2f, Price = 3f, PriceLabel = "per flat white", Open = 7, Close = 18, Door = new Vector3(0, 0, 1.9f), Ground = GroundStyle.Paving, Science = ScienceId.BaristaTraining, Desc = "Turns sleepy campers into functioning adults. Restores energy, quenches thirst, judges your milk choice." });
        // Laid out like the bar: row z == 0 is solid, the door at z = -1.1 is inside the
        // footprint, and the seats fill the open rows.
        var bistro = new BuildDef { Kind = BuildKind.Bistro, Name = "Bistro", Category = "Food & Shops", Cost = 9500, Upkeep = 85, W = 3, D = 3, Service = Service.Restaurant, Capacity = 10, UseTime = 30f, DirtPerUse = 0.5f, Price = 18f, PriceLabel = "per meal", Walkable = true, SolidCell = (x, z) => z == 0, Open = 12, Close = 23, NoiseDay = 5f, NoiseNight = 8f, Beauty = 2f, Door = new Vector3(0, 0, -1.1f), Ground = GroundStyle.Wood, Science = ScienceId.HauteCuisine, Desc = "Tablecloths! Candles! A waiter called Jean-Marc (real name Kevin). Big meals, great for socialising. The wealthy love it." };
        // Five tables, with seats 0.6 either side in x heading π/2 and -π/2 so they face each
        // other. Ten seats for Capacity 10.
        foreach (var (x, z) in new[] { (-2.7f, 0.4f), (2.7f, 0.4f), (-2.7f, 3.2f), (2.7f, 3.2f), (0f, 1.9f) }) {
            bistro.Points.Add(new UsePointDef(x - 0.6f, z, Mathf.Pi / 2, Anim.Sit));
            bistro.Points.Add(new UsePointDef(x + 0.6f, z, -Mathf.Pi / 2, Anim.Sit));
        }
        Add(bistro);
        // BreakChance 0.004 is the highest in the catalogue. The teleporter sets 0 explicitly.
        Add(new BuildDef { Kind = BuildKind.VendingMachine, Name = "Vending Machine", Category = "Food & Shops", Cost = 450, Upkeep = 3, Service = Service.Vending, Capacity = 1, UseTime = 2f, Price = 2f, PriceLabel = "per can", BreakChance = 0.004f, Beauty = -1f, Door = new Vector3(0, 0, 1.9f), Ground = GroundStyle.Paving, Desc = "Cold drinks, day and night. Occasionally keeps the coin, the can and the customer's faith in humanity." });
        // Two grill spots facing -z, plus a bench pair at z 0.9 heading 0 and another at 2.4
        // heading π, so both pairs face the table between them. Six points for Capacity 6. No
        // Price is set.
        Add(new BuildDef {
            Kind = BuildKind.BbqGrill, Name = "Communal Grill", Category = "Food & Shops", Cost = 800, Upkeep = 5,
            W = 2, D = 2, Service = Service.Grill, Capacity = 6, UseTime = 20f, Walkable = true, Ground = GroundStyle.Paving, NoiseDay = 3f,
            Door = new Vector3(0, 0, 3.4f), Beauty = 1f,
            Desc = "Two big charcoal grills and a table. Guests bring their own sausages and grill together. Even hotel guests can barbecue. Free.",
            Points = {
                new UsePointDef(-1.4f, -0.4f, Mathf.Pi, Anim.Grill), new UsePointDef(1.4f, -0.4f, Mathf.Pi, Anim.Grill),
                new UsePointDef(-0.5f, 0.9f, 0f, Anim.Sit), new UsePointDef(0.5f, 0.9f, 0f, Anim.Sit),
                new UsePointDef(-0.5f, 2.4f, Mathf.Pi, Anim.Sit), new UsePointDef(0.5f, 2.4f, Mathf.Pi, Anim.Sit),
            },
        });
        // A 2 x 1 footprint whose door at 1.9 follows the D = 1 value.
        Add(new BuildDef { Kind = BuildKind.ClothingStand, Name = "Clothing Stand", Category = "Food & Shops", Cost = 2000, Upkeep = 15, W = 2, D = 1, Service = Service.Clothes, Capacity = 2, UseTime = 6f, Price = 12f, PriceLabel = "per item", Open = 9, Close = 20, Door = new Vector3(0, 0, 1.9f), Ground = GroundStyle.Paving, Desc = "Ponchos when it rains (no more rain moaning), sun hats in a heatwave (less sunburn), camp T-shirts the rest of the time. Guests wear what they buy." });
        Add(new BuildDef { Kind = BuildKind.MassageHut, Name = "Massage Hut", Category = "Wellness", Cost = 4200, Upkeep = 40, W = 2, D = 2, Service = Service.Massage, Capacity = 2, UseTime = 14f, Price = 24f, PriceLabel = "per massage", Open = 9, Close = 20, Door = new Vector3(0, 0, 3.4f), Ground = GroundStyle.Wood, Beauty = 2f, Science = ScienceId.GentleHands, Desc = "Whale music, scented candles and strong thumbs. Restores energy and soothes even the grumpiest Beige Brigadier." });
        // Open 14 to Close 23, with a BreakChance equal to the toilet block's 0.0015.
        Add(new BuildDef { Kind = BuildKind.Sauna, Name = "Sauna", Category = "Wellness", Cost = 5600, Upkeep = 48, W = 2, D = 2, Service = Service.Sauna, Capacity = 6, UseTime = 18f, Price = 9f, PriceLabel = "per session", Open = 14, Close = 23, Door = new Vector3(0, 0, 3.4f), Ground = GroundStyle.Wood, BreakChance = 0.0015f, Science = ScienceId.SteamStudies, Desc = "A wooden box heated to 90°C where strangers bond in silence. Cleans, relaxes and is weirdly social." });
        // Open 15 and Close 25 run past midnight, and only NoiseNight is set.
        var hotTub = new BuildDef { Kind = BuildKind.HotTub, Name = "Hot Tub", Category = "Wellness", Cost = 6500, Upkeep = 55, W = 2, D = 2, Service = Service.HotTub, Capacity = 6, UseTime = 40f, Walkable = true, Price = 5f, PriceLabel = "per soak", Open = 15, Close = 25, NoiseNight = 6f, Beauty = 3f, Door = new Vector3(0, 0, 3.4f), Ground = GroundStyle.Wood, Science = ScienceId.SteamStudies, Desc = "Six people, one bubbling tub, zero personal space. Very social. Open late. Do not ask what the bubbles are." };
        // Six soakers on a ring of radius 1.25, spaced τ/6 apart. Each heads a + π toward the
        // centre, as on the campfire ring.
        for (int i = 0; i < 6; i++) {
            float a = i / 6f * Mathf.Tau;
            hotTub.Points.Add(new UsePointDef(Mathf.Sin(a) * 1.25f, Mathf.Cos(a) * 1.25f, a + Mathf.Pi, Anim.Soak, true));
        }
        Add(hotTub);
        var yoga = new BuildDef { Kind = BuildKind.YogaDeck, Name = "Yoga Deck", Category = "Wellness", Cost = 1600, Upkeep = 6, W = 3, D = 2, Service = Service.Yoga, Capacity = 6, UseTime = 40f, Walkable = true, Open = 7, Close = 12, Beauty = 2f, Door = new Vector3(0, 0, 3.4f), Ground = GroundStyle.Wood, Science = ScienceId.GentleHands, Desc = "Morning stretches on a wooden deck. Downward dog, upward goat (if one is around). Free; restores energy." };
        // Nested loops give 3 × 2 mats: x in {-3, 0, 3} and z in {-1.2, 1.3}, all facing -z. Six
        // for Capacity 6.
        foreach (float x in new[] { -3f, 0f, 3f }) foreach (float z in new[] { -1.2f, 1.3f })
            yoga.Points.Add(new UsePointDef(x, z, Mathf.Pi, Anim.Yoga));
        Add(yoga);
        // The SolidCell predicate returns false for every cell, so no cell of the 2 x 2 footprint
        // is solid. Like the yoga deck, it sets no Price.
        var hammocks = new BuildDef { Kind = BuildKind.HammockGrove, Name = "Hammock Grove", Category = "Wellness", Cost = 950, Upkeep = 3, W = 2, D = 2, Service = Service.Hammock, Capacity = 4, UseTime = 40f, Walkable = true, SolidCell = (x, z) => false, Beauty = 4f, Door = new Vector3(0, 0, 3.4f), Desc = "Four hammocks strung between poles. The cheapest nap in the world, and rather pretty too. Free." };
        // Four hammocks at (±1.5, -1.6) and (±1.5, 1.4), all heading π/2 (+x).
        foreach (var (x, z) in new[] { (-1.5f, -1.6f), (1.5f, -1.6f), (-1.5f, 1.4f), (1.5f, 1.4f) })
            hammocks.Points.Add(new UsePointDef(x, z, Mathf.Pi / 2, Anim.Hammock));
        Add(hammocks);

        // --- Games, sports & other fun ---
        var golf = new BuildDef { Kind = BuildKind.MiniGolf, Name = "Mini Golf", Category = "Leisure", Cost = 3600, Upkeep = 12, W = 4, D = 3, Service = Service.MiniGolf, Capacity = 8, UseTime = 40f, Walkable = true, Price = 4f, PriceLabel = "per round", Open = 9, Close = 21, Beauty = 2f, Door = new Vector3(0, 0, 4.9f), Science = ScienceId.FunTheory, Desc = "Nine holes, one windmill, endless arguments about whether that counted. Fun for all ages." };
        // Eight putting spots, each tuple carrying its own heading as the third item. Eight points
        // for Capacity 8.
        foreach (var (x, z, h) in new[] { (-4.6f, -3f, 0.4f), (-1.6f, -3.3f, 2.2f), (1.5f, -2.9f, -0.7f), (4.5f, -3.1f, 3f), (-4.4f, 1.6f, 1.6f), (-1.5f, 2.0f, -2.4f), (1.6f, 1.4f, 0.9f), (4.6f, 2.0f, -1.5f) })
            golf.Points.Add(new UsePointDef(x, z, h, Anim.Putt));
        Add(golf);
        // Two players per baseline: z about -5.5 facing +z and z about +5.5 facing -z. The door at
        // 7.9 is 1.5 × 5 + 0.4 for D = 5.
        Add(new BuildDef { Kind = BuildKind.TennisCourt, Name = "Tennis Court", Category = "Leisure", Cost = 4800, Upkeep = 15, W = 3, D = 5, Service = Service.Tennis, Capacity = 4, UseTime = 40f, Walkable = true, Price = 6f, PriceLabel = "per hour", Open = 8, Close = 21, NoiseDay = 4f, Door = new Vector3(0, 0, 7.9f), Ground = GroundStyle.Paving, Science = ScienceId.SportsScience, Desc = "Grunting, lobbing and disputed line calls. Sporty guests love it; the over-70s watch suspiciously.",
            Points = { new UsePointDef(-1.7f, -5.4f, 0, Anim.Racket), new UsePointDef(1.7f, -5.6f, 0, Anim.Racket), new UsePointDef(-1.7f, 5.6f, Mathf.Pi, Anim.Racket), new UsePointDef(1.7f, 5.4f, Mathf.Pi, Anim.Racket) } });
        var bouncy = new BuildDef { Kind = BuildKind.BouncyCastle, Name = "Bouncy Castle", Category = "Leisure", Cost = 1800, Upkeep = 10, W = 2, D = 2, Service = Service.Bouncy, Capacity = 6, UseTime = 25f, Walkable = true, Price = 2f, PriceLabel = "per bounce", Open = 9, Close = 19, NoiseDay = 12f, Beauty = 1f, Door = new Vector3(0, 0, 3.4f), Desc = "An inflatable castle and a fan that sounds like a jet. Children only. Adults who try are escorted off." };
        // Heading x × 0.8 ties each jumper's facing to its x offset. x = -1.4 gives -1.12 rad, and
        // x = 0 faces +z.
        foreach (var (x, z) in new[] { (-1.4f, -1.2f), (0f, -1.5f), (1.4f, -1.2f), (-1.3f, 0.9f), (0.1f, 0.4f), (1.4f, 1.0f) })
            bouncy.Points.Add(new UsePointDef(x, z, x * 0.8f, Anim.Bounce));
        Add(bouncy);
        var splash = new BuildDef { Kind = BuildKind.SplashPad, Name = "Splash Pad", Category = "Leisure", Cost = 4800, Upkeep = 30, W = 3, D = 3, Service = Service.Splash, Capacity = 10, UseTime = 30f, Walkable = true, Open = 9, Close = 19, NoiseDay = 9f, Beauty = 2f, Door = new Vector3(0, 0, 4.9f), Ground = GroundStyle.Paving, Science = ScienceId.Hydraulics, Desc = "Fountains that shoot out of the ground. Children run through screaming. A lifesaver in a heatwave. Free." };
        // Heading x + z gives each child a facing taken from its own position; (-2.8, -2.6) gets
        // -5.4 rad.
        foreach (var (x, z) in new[] { (-2.8f, -2.6f), (0f, -3.0f), (2.7f, -2.4f), (-3.0f, 0.2f), (0.3f, -0.4f), (2.9f, 0.4f), (-1.4f, 2.2f), (1.6f, 2.0f) })
            splash.Points.Add(new UsePointDef(x, z, x + z, Anim.Play));
        // Two watchers at the +z corners facing -z, bringing the total to ten for Capacity 10.
        splash.Points.Add(new UsePointDef(-3.4f, 4.0f, Mathf.Pi, Anim.Watch)); splash.Points.Add(new UsePointDef(3.4f, 4.0f, Mathf.Pi, Anim.Watch));
        Add(splash);
        // Close 24 is midnight, with equal day and night noise.
        Add(new BuildDef { Kind = BuildKind.Arcade, Name = "Games Arcade", Category = "Leisure", Cost = 3800, Upkeep = 30, W = 2, D = 2, Service = Service.Arcade, Capacity = 6, UseTime = 25f, Price = 3f, PriceLabel = "per game", Open = 10, Close = 24, NoiseDay = 6f, NoiseNight = 6f, Door = new Vector3(0, 0, 3.4f), Ground = GroundStyle.Paving, Science = ScienceId.FunTheory, Desc = "Flashing lights, claw machines that never claw, and a pinball table from 1983. Packed when it rains." });
        // Open 20 matches the 20:00 in the description. z == 0 is the only solid row, four of the
        // 16 cells.
        var cinema = new BuildDef { Kind = BuildKind.Cinema, Name = "Open-Air Cinema", Category = "Leisure", Cost = 9000, Upkeep = 60, W = 4, D = 4, Service = Service.Cinema, Capacity = 16, UseTime = 60f, Walkable = true, SolidCell = (x, z) => z == 0, Price = 7f, PriceLabel = "per film", Open = 20, Close = 24, NoiseNight = 10f, Door = new Vector3(0, 0, 6.4f), Science = ScienceId.ShowBusiness, Desc = "A big screen, sixteen deckchairs and films nobody has heard of, starting at 20:00. Rain ruins it." };
        // A 4 × 4 grid, rows z = -1.6 to 5.4 and columns x = ±1.4 and ±4.2, all facing -z. Sixteen
        // seats for Capacity 16.
        foreach (float z in new[] { -1.6f, 0.8f, 3.2f, 5.4f }) foreach (float x in new[] { -4.2f, -1.4f, 1.4f, 4.2f })
            cinema.Points.Add(new UsePointDef(x, z, Mathf.Pi, Anim.Sit));
        Add(cinema);
        var zoo = new BuildDef { Kind = BuildKind.PettingZoo, Name = "Petting Zoo", Category = "Leisure", Cost = 4500, Upkeep = 45, W = 4, D = 3, Service = Service.Animals, Capacity = 8, UseTime = 30f, Walkable = true, Open = 9, Close = 19, NoiseDay = 4f, Beauty = 3f, Door = new Vector3(0, 0, 4.9f), Science = ScienceId.AnimalHusbandry, Desc = "Goats, sheep, rabbits and one deeply unimpressed pig. Children adore it. Free, but the animals eat your profits." };
        // Each spot heads Atan2(cx - x, cz - z), with the x difference first, so heading h looks
        // along (sin h, cos h) toward its target. For the first spot, (-3.6, -0.6) toward (-3.8,
        // -2.2), that is Atan2(-0.2, -1.6) ≈ -3.02 rad, almost straight toward -z. Several spots
        // share a target point.
        foreach (var (x, z, cx, cz) in PettingSpots)
            zoo.Points.Add(new UsePointDef(x, z, Mathf.Atan2(cx - x, cz - z), Anim.Pet));
        Add(zoo);
        // UseTime 3 is among the shortest here, and the desk is the only part with a use time at
        // all.
        Add(new BuildDef { Kind = BuildKind.BikeRental, Name = "Bike Rental", Category = "Leisure", Cost = 2600, Upkeep = 20, W = 2, D = 2, Service = Service.Bikes, Capacity = 4, UseTime = 3f, Price = 10f, PriceLabel = "per bike", Open = 8, Close = 19, Door = new Vector3(0, 0, 3.4f), Ground = GroundStyle.Gravel, Science = ScienceId.SportsScience, Desc = "Rusty bikes with baskets. Guests disappear for an hour to explore the lanes and come back sweaty and happy." });

        // --- Facilities & science ---
        Add(new BuildDef { Kind = BuildKind.Laundrette, Name = "Laundrette", Category = "Facilities", Cost = 2400, Upkeep = 25, W = 2, D = 2, Service = Service.Laundry, Capacity = 3, UseTime = 10f, DirtPerUse = 0.5f, BreakChance = 0.002f, Price = 4f, PriceLabel = "per wash", Open = 7, Close = 22, Door = new Vector3(0, 0, 3.4f), Ground = GroundStyle.Paving, Desc = "Washers, dryers and one lost sock per visit. Long-stay guests stay fresher for a day after a wash." });
        // Coverage 30 matches the 30 m in the description. No Price is set.
        Add(new BuildDef { Kind = BuildKind.FirstAid, Name = "First Aid Post", Category = "Facilities", Cost = 3000, Upkeep = 40, W = 2, D = 2, Service = Service.FirstAid, Capacity = 2, UseTime = 6f, Coverage = 30f, Door = new Vector3(0, 0, 3.4f), Ground = GroundStyle.Paving, Science = ScienceId.SunSafety, Desc = "Plasters, after-sun and a nurse who has seen everything. Treats sunburn and calms the heat complaints of guests within 30 m. Free." });
        // Coverage 20 matches the description. No door or capacity is set.
        Add(new BuildDef { Kind = BuildKind.Recycling, Name = "Recycling Station", Category = "Facilities", Cost = 1500, Upkeep = 10, W = 2, D = 1, Service = Service.Recycling, Coverage = 20f, Beauty = -1f, Science = ScienceId.WasteManagement, Desc = "Works like a big bin for 20 m, and litter nearby disappears five times faster. Bottle deposits bring in a little cash." });
        // Coverage 32, no door and no capacity. With 70 it has the highest upkeep of the
        // Facilities, a level it shares with the Boffin Shed.
        Add(new BuildDef { Kind = BuildKind.NightWatch, Name = "Night Watch Booth", Category = "Facilities", Cost = 2200, Upkeep = 70, Service = Service.Watch, Coverage = 32f, Science = ScienceId.NoiseAbatement, Desc = "A night guard with a torch and a stern whisper. Halves late-night party noise within 32 m and scares raccoons off nearby food." });
        // No door, capacity or opening hours are set.
        Add(new BuildDef { Kind = BuildKind.SolarPanels, Name = "Solar Panels", Category = "Facilities", Cost = 2400, Upkeep = 2, W = 2, D = 2, Service = Service.Solar, Beauty = -1f, Science = ScienceId.SolarPower, Desc = "Sells electricity to the grid: about €7 an hour in sunshine, much less when cloudy, almost nothing in the rain." });
        Add(new BuildDef { Kind = BuildKind.BoffinShed, Name = "Boffin Shed", Category = "Facilities", Cost = 3500, Upkeep = 70, W = 2, D = 2, Service = Service.Research, NoiseDay = 3f, Door = new Vector3(0, 0, 3.4f), Desc = "A shed full of wires, whiteboards and one very excited scientist. Adds 5 research points an hour (up to 6 sheds). Occasionally explodes a bit." });
        // W = 1 by D = 10 is the deepest footprint in the catalogue. Apart from Reception, this is
        // the only entry that sets Removable, here to true.
        Add(new BuildDef { Kind = BuildKind.Underpass, Name = "Road Underpass", Category = "Roads", Cost = 18000, Upkeep = 60, W = 1, D = 10, Service = Service.Underpass, Walkable = true, Removable = true, Science = ScienceId.TunnelEngineering, Desc = "A tunnel under the public road to your land on the other side. Cars and guests use it. Needs land you own on both sides; connect camp roads to both ends." });
        // Built through Scenery as solid, but the next line sets Walkable back to true and the one
        // after adds a SolidCell predicate.
        var pond = Scenery(BuildKind.DuckPond, "Duck Pond", 2200, 9f, "A pond with resident ducks. Huge boost to the view, and retirees love feeding the ducks.", solid: true);
        pond.W = 3; pond.D = 3; pond.Upkeep = 4; pond.Walkable = true;
        // x == 1 || z == 1 marks the middle row and middle column of the 3 x 3 footprint, five of
        // nine cells, and leaves the four corners open.
        pond.SolidCell = (x, z) => x == 1 || z == 1;
        pond.Science = ScienceId.Landscaping;
        pond.Capacity = 4; pond.UseTime = 30f;
        // Four watchers beyond the corners at (±3.3, ±3.3). Each heads Atan2(-x, -z), which looks
        // back at the origin; (3.3, 3.3) gets -3π/4.
        foreach (var (x, z) in new[] { (-3.3f, -3.3f), (3.3f, -3.3f), (-3.3f, 3.3f), (3.3f, 3.3f) })
            pond.Points.Add(new UsePointDef(x, z, Mathf.Atan2(-x, -z), Anim.Watch));
        Add(pond);
    }

    /// <summary>The Oddities wing and the new stock ranges.</summary>
    private static void ThirdWave() {
        // --- Accommodation ---
        Add(new BuildDef {
            Kind = BuildKind.CampingPod, Name = "Camping Pod", Category = "Lodging", Cost = 2600, Upkeep = 12,
            W = 2, D = 3, Service = Service.Lodging, NeedsRoad = true, Walkable = true,
            SolidCell = (x, z) => x == 0 && z == 0,
            Price = 60f, PriceLabel = "per night", Science = ScienceId.HookUps, Beauty = 1f,
            Accepts = new[] { Accommodation.Glamping },
            Desc = "A wooden barrel with a door, a bed and a socket. Half the price of a safari tent and it fits in a corner. Guests call it 'cosy' through gritted teeth.",
            Units = { new UnitDef { Park = new Vector3(1.5f, 0, 1.4f), Door = new Vector3(-1.5f, 0, -0.9f), Chair = new Vector3(-1.6f, 0, 1.4f), AccessX = 1.5f } },
        });
        // Same solid block and unit layout as the bungalow, and Accepts takes bungalow and
        // glamping guests. The camping pod just above makes only cell (0,0) of its 2 x 3 footprint
        // solid.
        Add(new BuildDef {
            Kind = BuildKind.Treehouse, Name = "Treehouse", Category = "Lodging", Cost = 9500, Upkeep = 32,
            W = 3, D = 3, Service = Service.Lodging, NeedsRoad = true, Walkable = true,
            SolidCell = (x, z) => x <= 1 && z <= 1,
            Price = 135f, PriceLabel = "per night", Science = ScienceId.TreehouseArchitecture, Beauty = 5f,
            Accepts = new[] { Accommodation.Bungalow, Accommodation.Glamping },
            Desc = "A cabin four metres up an oak, with a staircase, a balcony and a squirrel who was there first. Pricier than a bungalow and much prettier.",
            Units = { new UnitDef { Park = new Vector3(3f, 0, 1.9f), Door = new Vector3(-1f, 0, 1.9f), Chair = new Vector3(-2.4f, 0, 2.7f), AccessX = 3f } },
        });

        // --- Food & drink kiosks ---
        Add(new BuildDef {
            Kind = BuildKind.PizzaOven, Name = "Pizza Oven", Category = "Food & Shops", Cost = 4200, Upkeep = 38,
            W = 2, D = 2, Service = Service.Kiosk, Capacity = 2, UseTime = 5f, DirtPerUse = 0.5f, Price = 9f, PriceLabel = "per pizza",
            Open = 11, Close = 23, Door = new Vector3(0, 0, 3.4f), Ground = GroundStyle.Paving, NoiseDay = 3f, Beauty = 1f, Science = ScienceId.StreetFood,
            Kiosk = new KioskDef { Hunger = 78f, Thirst = -6f, Fun = 6f, Meal = true,
                Verb = "Ordering a pizza at {0}", After = "Eating pizza straight from the box",
                Income = "Pizza",
                Thoughts = new[] { "Wood-fired pizza on a campsite! The base was 40% charcoal. Perfect.", "Had a pizza the size of a groundsheet. No regrets, some heartburn.", "They asked if I wanted pineapple. I have left a review about that question." } },
            Desc = "A brick dome, a long shovel and a chef who shouts 'bellissimo' at everything. Fills guests right up; open until late.",
        });
        // Hunger 46 against the pizza's 78. KidFun is set only here, and Meal and Treat are both
        // true. The pizza oven above is the only kiosk with a negative Thirst, at -6.
        Add(new BuildDef {
            Kind = BuildKind.PancakeHut, Name = "Pancake Hut", Category = "Food & Shops", Cost = 1900, Upkeep = 16,
            W = 2, D = 1, Service = Service.Kiosk, Capacity = 2, UseTime = 4f, DirtPerUse = 0.3f, Price = 5f, PriceLabel = "per stack",
            Open = 7, Close = 20, Door = new Vector3(0, 0, 1.9f), Ground = GroundStyle.Paving, Beauty = 1f, Science = ScienceId.StreetFood,
            Kiosk = new KioskDef { Hunger = 46f, Fun = 9f, KidFun = 20f, Meal = true, Treat = true,
                Verb = "Queueing for pancakes at {0}", After = "Eating a pancake folded like a map",
                Income = "Pancakes",
                Thoughts = new[] { "Pancakes for breakfast, pancakes for lunch. I am 60% syrup now.", "The pancake was flipped so high a seagull took it. They made me another.", "Lemon and sugar. The only correct topping. I will not be taking questions." } },
            Desc = "Pancakes all day, flipped with more confidence than skill. A cheap meal and a treat in one; children treat it as a place of worship.",
        });
        // Close 26 reads as 02:00, matching "open until two". AdultsOnly is the only age rule
        // among the kiosks, and Carry.Drink is shared with the smoothie shed.
        Add(new BuildDef {
            Kind = BuildKind.CocktailShack, Name = "Cocktail Shack", Category = "Food & Shops", Cost = 5200, Upkeep = 42,
            W = 2, D = 2, Service = Service.Kiosk, Capacity = 3, UseTime = 4f, DirtPerUse = 0.4f, Price = 7.5f, PriceLabel = "per cocktail",
            Open = 16, Close = 26, Door = new Vector3(0, 0, 3.4f), Ground = GroundStyle.Sand, NoiseDay = 4f, NoiseNight = 9f, Beauty = 2f, Science = ScienceId.Mixology,
            Kiosk = new KioskDef { Thirst = 32f, Fun = 17f, Social = 10f, Energy = -2f, Drink = true, Treat = true, AdultsOnly = true, Carry = Carry.Drink,
                Verb = "Ordering something with an umbrella in it at {0}", After = "Sipping a cocktail the colour of a traffic cone",
                Income = "Cocktails",
                Thoughts = new[] { "My cocktail came in a coconut. The coconut came with a tiny flag. Ten out of ten.", "Ordered 'the Soggy Tent Peg'. It was blue. I feel fantastic.", "Three cocktails in, I have agreed to join a stranger's boules team." } },
            Desc = "A bamboo hut, a blender and a barman called Sandy. Pricey drinks that are a lot of fun. Quieter than a bar, open until two.",
        });
        // Sets no W or D. Thirst 52 is the largest thirst value among the four kiosks, and no
        // AdultsOnly is set.
        Add(new BuildDef {
            Kind = BuildKind.SmoothieShed, Name = "Smoothie Shed", Category = "Food & Shops", Cost = 1300, Upkeep = 11,
            Service = Service.Kiosk, Capacity = 1, UseTime = 3f, DirtPerUse = 0.2f, Price = 4f, PriceLabel = "per smoothie",
            Open = 8, Close = 19, Door = new Vector3(0, 0, 1.9f), Ground = GroundStyle.Paving, Science = ScienceId.Mixology,
            Kiosk = new KioskDef { Thirst = 52f, Energy = 10f, Hunger = 8f, Fun = 4f, Drink = true, Treat = true, Carry = Carry.Drink,
                Verb = "Choosing between green and very green at {0}", After = "Drinking something that used to be a salad",
                Income = "Smoothies",
                Thoughts = new[] { "A smoothie with kale in it. I feel healthy and slightly betrayed.", "Mango and something. I didn't catch the something. Delicious.", "The blender is louder than the racetrack, but the smoothie was worth it." } },
            Desc = "Fruit goes in, noise comes out, a drink appears. Quenches thirst, perks people up, and children are allowed it.",
        });

        // --- Rides and attractions ---
        var slide = new BuildDef {
            Kind = BuildKind.WaterSlide, Name = "Water Slide", Category = "Leisure", Cost = 16000, Upkeep = 110,
            W = 4, D = 4, Service = Service.Ride, Capacity = 12, Walkable = true, SolidCell = (x, z) => z <= 1,
            Price = 3.5f, PriceLabel = "per go", Open = 9, Close = 20, NoiseDay = 12f, Beauty = 3f,
            Door = new Vector3(0, 0, 6.4f), Ground = GroundStyle.Paving, Science = ScienceId.ThrillEngineering,
            Ride = new RideDef { Taste = Leisure.Pool, Mul = 1.3f, KidMul = 3.0f, OldMul = 0.25f, FunRate = 1.8f, MinDur = 25f, MaxDur = 45f, HeatMul = 2.2f,
                Activity = "Screaming down {0}", Income = "Water slide", Extra = Need.Hygiene, ExtraRate = 1.5f, Mood = 9f,
                Thoughts = new[] { "Went down the water slide eleven times. I'm forty-six. Nobody can stop me.", "The slide! The splash! I've lost my swimming trunks and I'd do it again.", "Finally, a campsite with a water slide. The one down the road can stop bragging." },
                Shouts = new[] { "WHEEEEE!", "AGAIN!", "My trunks!", "Faster!" } },
            Desc = "A twisting blue tube and a splash pool. Finally: the campsite down the road can stop bragging. Children queue all day; packed in a heatwave.",
        };
        // Eight swimmers in two rows of four. x = -4.2 + 2.8 × (i % 4) gives -4.2, -1.4, 1.4, 4.2,
        // integer i / 4 gives rows z = 1.6 and 3.4, and heading is i × 1.1.
        for (int i = 0; i < 8; i++)
            slide.Points.Add(new UsePointDef(-4.2f + (i % 4) * 2.8f, 1.6f + (i / 4) * 1.8f, i * 1.1f, Anim.Swim, true));
        // Three watchers along z = 5.5 facing -z, for 11 points in all against Capacity 12.
        foreach (float x in new[] { -3.6f, 0f, 3.6f })
            slide.Points.Add(new UsePointDef(x, 5.5f, Mathf.Pi, Anim.Watch));
        Add(slide);
        // OldMul 0.05 is the smallest age multiplier among the rides. This is also the only
        // RideDef with a negative ExtraRate, -1 on Energy.
        var trampolines = new BuildDef {
            Kind = BuildKind.Trampolines, Name = "Trampoline Park", Category = "Leisure", Cost = 3400, Upkeep = 14,
            W = 3, D = 3, Service = Service.Ride, Capacity = 8, Walkable = true,
            Price = 3f, PriceLabel = "per session", Open = 9, Close = 20, NoiseDay = 8f, Beauty = 1f,
            Door = new Vector3(0, 0, 4.9f), Science = ScienceId.ThrillEngineering,
            Ride = new RideDef { Taste = Leisure.Sport, KidMul = 3.0f, OldMul = 0.05f, FunRate = 1.6f, MinDur = 20f, MaxDur = 40f,
                Activity = "Bouncing higher than is wise at {0}", Income = "Trampolines", Extra = Need.Energy, ExtraRate = -1f,
                Thoughts = new[] { "Did a backflip on the trampoline! By accident! Never again!", "Bounced for half an hour. My knees have filed a complaint.", "From the top of the bounce you can see the sea. And then the ground. Quickly." },
                Shouts = new[] { "Boing!", "Watch this!", "I can see my tent from here!" } },
            Desc = "Four sunken trampolines and a sign about socks. Children and anyone who still has knees. Much quieter than the bouncy castle.",
        };
        // Heading x × 0.7, the same trick the bouncy castle uses with 0.8.
        foreach (var (x, z) in new[] { (-2.9f, -2.6f), (-2.3f, -1.4f), (0.2f, -2.2f), (2.9f, -2.5f), (2.4f, -1.2f), (0f, 1.2f) })
            trampolines.Points.Add(new UsePointDef(x, z, x * 0.7f, Anim.Bounce));
        // Two watchers facing -z make eight points for Capacity 8.
        trampolines.Points.Add(new UsePointDef(-3.2f, 3.8f, Mathf.Pi, Anim.Watch)); trampolines.Points.Add(new UsePointDef(3.2f, 3.8f, Mathf.Pi, Anim.Watch));
        Add(trampolines);
        // Adds no use points. Each ride that sets Hidden = true (this wheel, the carousel, hedge
        // maze, observatory and haunted outhouse) has none. Each ride without Hidden has a list of
        // points.
        var wheel = new BuildDef {
            Kind = BuildKind.WonkyWheel, Name = "Wonky Wheel", Category = "Leisure", Cost = 21000, Upkeep = 140,
            W = 4, D = 2, Service = Service.Ride, Capacity = 12, UseTime = 22f, Price = 4.5f, PriceLabel = "per ride",
            Open = 10, Close = 23, NoiseDay = 6f, NoiseNight = 6f, Beauty = 6f, BreakChance = 0.0012f,
            Door = new Vector3(0, 0, 3.4f), Ground = GroundStyle.Paving, Science = ScienceId.CarnivalArts,
            Ride = new RideDef { Hidden = true, Mul = 1.5f, KidMul = 1.6f, FunRate = 1.5f, MinDur = 20f, MaxDur = 26f, RainMul = 0.4f,
                Activity = "Going round on {0}, slightly sideways", Income = "Wonky Wheel", Extra = Need.Social, ExtraRate = 2f, Mood = 9f,
                Thoughts = new[] { "From the top of the wheel you can see the whole camp. And my tent, which has blown over.", "The wheel creaks in a way I choose to find charming.", "We got stuck at the top for five minutes. Best view of the holiday." } },
            Desc = "Fifteen metres of big wheel that leans a bit to the left. Twelve gondolas, one squeak. Everyone wants a go, and you can see it from every pitch.",
        };
        Add(wheel);
        // AdultMul is set only on this RideDef. RainMul 0.6 is the highest value below 1 among the
        // rides.
        var carousel = new BuildDef {
            Kind = BuildKind.Carousel, Name = "Carousel", Category = "Leisure", Cost = 7500, Upkeep = 45,
            W = 3, D = 3, Service = Service.Ride, Capacity = 10, UseTime = 14f, Price = 2.5f, PriceLabel = "per ride",
            Open = 10, Close = 21, NoiseDay = 8f, Beauty = 5f, BreakChance = 0.001f,
            Door = new Vector3(0, 0, 4.9f), Ground = GroundStyle.Paving, Science = ScienceId.CarnivalArts,
            Ride = new RideDef { Hidden = true, KidMul = 3.5f, AdultMul = 0.5f, OldMul = 0.8f, FunRate = 1.5f, MinDur = 12f, MaxDur = 16f, RainMul = 0.6f,
                Activity = "Riding a wooden animal in circles at {0}", Income = "Carousel",
                Thoughts = new[] { "I rode the carousel goat. It had the same look as the real one.", "Round and round on a wooden duck. Peak holiday.", "The carousel has one snail among the horses. I always pick the snail." } },
            Desc = "Painted horses, a duck, a snail and a goat with a knowing look, going round to no music at all. Small children would live on it.",
        };
        Add(carousel);
        // Taste Stroll. It shares the Rewilding gate with the wildflower meadow.
        Add(new BuildDef {
            Kind = BuildKind.HedgeMaze, Name = "Hedge Maze", Category = "Leisure", Cost = 4200, Upkeep = 14,
            W = 4, D = 4, Service = Service.Ride, Capacity = 12, UseTime = 26f, Price = 2f, PriceLabel = "per attempt",
            Open = 9, Close = 21, Beauty = 7f, Door = new Vector3(0, 0, 6.4f), Science = ScienceId.Rewilding,
            Ride = new RideDef { Hidden = true, Taste = Leisure.Stroll, Mul = 0.8f, KidMul = 1.8f, FunRate = 1.2f, MinDur = 18f, MaxDur = 40f, RainMul = 0.3f,
                Activity = "Lost in {0}. On purpose. Probably.", Income = "Hedge maze",
                Thoughts = new[] { "Got out of the maze in forty minutes. A child did it in three. We don't speak of it.", "I found the middle of the maze! There was a bench and a man who has given up.", "The maze has a dead end with a gnome in it. He looked pleased." } },
            Desc = "Twelve metres square of tall hedge and bad decisions. Guests go in. Most come out. Very pretty from above.",
        });
        // Close 27 reads as 03:00. RainMul 0.15 is the smallest among the rides. Fans points at
        // the same TribeId as the UFO pad.
        var scope = new BuildDef {
            Kind = BuildKind.Observatory, Name = "Observatory", Category = "Leisure", Cost = 8500, Upkeep = 40,
            W = 2, D = 2, Service = Service.Ride, Capacity = 6, UseTime = 24f, Price = 5f, PriceLabel = "per look",
            Open = 20, Close = 27, Beauty = 2f, Door = new Vector3(0, 0, 3.4f), Ground = GroundStyle.Paving, Science = ScienceId.Astronomy,
            Ride = new RideDef { Hidden = true, Mul = 1.3f, KidMul = 0.8f, FunRate = 1.4f, MinDur = 20f, MaxDur = 30f, RainMul = 0.15f,
                Fans = TribeId.Ufologists, Activity = "Squinting through the telescope at {0}", Income = "Observatory",
                Thoughts = new[] { "Saw the rings of a planet! Or a smudge on the lens. Magnificent either way.", "The astronomer let me name a star. There is now a star called Keith.", "Looked through the telescope straight into a neighbour's caravan. Accidentally." } },
            Desc = "A white dome with a telescope and an astronomer who says 'technically' a lot. Open after dark; skywatchers will cross the site for it.",
        };
        Add(scope);
        // Sets neither NoiseDay nor NoiseNight, matching "makes no noise at all". AdultsOnly sits
        // on the RideDef here, not on a KioskDef.
        var disco = new BuildDef {
            Kind = BuildKind.SilentDisco, Name = "Silent Disco", Category = "Leisure", Cost = 6000, Upkeep = 35,
            W = 3, D = 3, Service = Service.Ride, Capacity = 12, Walkable = true, SolidCell = (x, z) => z == 0,
            Price = 4f, PriceLabel = "per headset", Open = 20, Close = 27,
            Door = new Vector3(0, 0, 4.9f), Ground = GroundStyle.Wood, Science = ScienceId.SilentTech,
            Ride = new RideDef { Taste = Leisure.Bar, Mul = 1.2f, AdultsOnly = true, OldMul = 0.3f, FunRate = 1.6f, MinDur = 30f, MaxDur = 60f, RainMul = 0.5f,
                Fans = TribeId.Ravers, Activity = "Dancing in total silence at {0}", Income = "Silent disco", Extra = Need.Social, ExtraRate = 3f,
                Thoughts = new[] { "Danced till two with headphones on. From outside it looks like a very happy riot.", "Everyone else had the rock channel. I was on whale song. Still danced.", "A disco the retirees can't hear. Whoever thought of this deserves a medal." },
                Shouts = new[] { "(silently) WOOO!", "♪ ... ♪", "TUNE! (probably)" } },
            Desc = "A dance floor where the music is in the headphones. Ravers dance until three and the neighbours hear nothing but shuffling. Makes no noise at all.",
        };
        // A 4 × 3 grid: x = -3.3 + 2.2 × (i % 4), rows z = -0.6, 1.0, 2.6. The integer term i % 3
        // - 1 cycles -1, 0, 1, so dancers face -z tilted by -0.5, 0 or +0.5 rad. For i = 5: x =
        // -1.1, z = 1.0, heading π + 0.5.
        for (int i = 0; i < 12; i++)
            disco.Points.Add(new UsePointDef(-3.3f + (i % 4) * 2.2f, -0.6f + (i / 4) * 1.6f, Mathf.Pi + (i % 3 - 1) * 0.5f, Anim.Dance));
        Add(disco);

        // --- Oddities ---
        Add(new BuildDef { Kind = BuildKind.CompostLoo, Name = "Compost Loo", Category = "Facilities", Cost = 650, Upkeep = 4,
            Service = Service.Toilet, Capacity = 1, UseTime = 7f, DirtPerUse = 3.5f, Beauty = -3f,
            Door = new Vector3(0, 0, 1.9f), Science = ScienceId.Composting,
            Desc = "A wooden hut, a seat and a bucket of sawdust. One cubicle, no plumbing to break, almost no upkeep. Gets dirty fast and nobody wants to camp next to it." });
        // Equal NoiseDay and NoiseNight of 7, and no footprint or door. The compost loo just above
        // uses the toilet service with one cubicle.
        Add(new BuildDef { Kind = BuildKind.WindTurbine, Name = "Wind Turbine", Category = "Facilities", Cost = 5500, Upkeep = 8,
            Service = Service.Wind, NoiseDay = 7f, NoiseNight = 7f, Beauty = -2f, Science = ScienceId.WindPower,
            Desc = "Sells power day and night: about €3 an hour in fair weather, €9 in rain and €14 in a storm. The opposite of a solar panel. Hums." });
        // A 2 x 1 footprint with no door, capacity or hours.
        Add(new BuildDef {
            Kind = BuildKind.Beehives, Name = "Beehives", Category = "Facilities", Cost = 1300, Upkeep = 3,
            W = 2, D = 1, Service = Service.Bees, Beauty = 1f, Science = ScienceId.Beekeeping,
            Desc = "Three hives and forty thousand staff who work for free. Sells about €45 of honey a day from spring to autumn, plus €5 for every flower bed or meadow within 25 m (up to 12).",
        });
        // RainMul 1.2 is the only rain multiplier above 1 among the rides, and Close 26 runs to
        // 02:00. Its Category is Oddities, but it lands in Rides because that list is built from
        // the Ride object.
        var ghost = new BuildDef { Kind = BuildKind.HauntedOuthouse, Name = "Haunted Outhouse", Category = "Oddities", Cost = 3200, Upkeep = 18,
            W = 2, D = 2, Service = Service.Ride, Capacity = 4, UseTime = 12f, Price = 3f, PriceLabel = "per fright",
            Open = 17, Close = 26, NoiseNight = 5f, Beauty = -1f, Door = new Vector3(0, 0, 3.4f),
            Ride = new RideDef { Hidden = true, KidMul = 1.5f, OldMul = 0.5f, FunRate = 1.7f, MinDur = 10f, MaxDur = 16f, RainMul = 1.2f,
                Activity = "Being mildly haunted in {0}", Income = "Haunted outhouse",
                Thoughts = new[] { "The haunted outhouse flushed by itself. I have never run so fast in flip-flops.", "A ghost handed me toilet paper. Terrifying, but also quite considerate.", "It's just a man in a sheet. I screamed anyway. Worth every cent." },
                Shouts = new[] { "AAAH!", "It touched my ankle!", "Is that... a ghost plunger?" } },
            Desc = "A crooked old privy that nobody dares use. So you sell tickets. Opens at dusk; the ghost is on minimum wage.",
        };
        Add(ghost);
        // x == 1 && z == 1 leaves only the centre cell of the 3 x 3 footprint solid. No Price or
        // hours are set. Like the UFO pad, its RideDef sets no Income.
        var tower = new BuildDef {
            Kind = BuildKind.GoatTower, Name = "Goat Tower", Category = "Oddities", Cost = 2800, Upkeep = 20,
            W = 3, D = 3, Service = Service.Ride, Capacity = 4, Walkable = true, SolidCell = (x, z) => x == 1 && z == 1,
            Beauty = 4f, Door = new Vector3(0, 0, 4.9f), Science = ScienceId.GoatLinguistics,
            Ride = new RideDef { Taste = Leisure.Animals, KidMul = 2f, FunRate = 0.9f, MinDur = 15f, MaxDur = 30f, RainMul = 0.4f,
                Activity = "Being judged from above at {0}",
                Thoughts = new[] { "There is a goat on top of a tower. It looked at me as if I owed it money.", "Watched the goat climb its spiral stairs. More graceful than me on the campsite steps.", "The tower goat ate my map. I know where I'm going now: wherever the goat allows." } },
            Desc = "A stone tower with a spiral ramp and a goat at the top who has finally found the high ground. Free to watch. The goat is not for sale; you asked.",
        };
        // Four watchers beyond the corners, each heading Atan2(-x, -z) toward the origin, as at
        // the duck pond.
        foreach (var (x, z) in new[] { (-3.3f, -3.3f), (3.3f, -3.3f), (-3.3f, 3.3f), (3.3f, 3.3f) })
            tower.Points.Add(new UsePointDef(x, z, Mathf.Atan2(-x, -z), Anim.Watch));
        Add(tower);
        // Close 28, read as 04:00, is the latest close value in the catalogue.
        var pad = new BuildDef {
            Kind = BuildKind.UfoPad, Name = "UFO Landing Pad", Category = "Oddities", Cost = 12000, Upkeep = 60,
            W = 3, D = 3, Service = Service.Ride, Capacity = 8, Walkable = true, SolidCell = (x, z) => x == 1 && z == 1,
            Open = 20, Close = 28, Beauty = 1f, Door = new Vector3(0, 0, 4.9f), Ground = GroundStyle.Paving, Science = ScienceId.AlienOutreach,
            Ride = new RideDef { Taste = Leisure.Crop, Mul = 1.5f, KidMul = 0.6f, FunRate = 1.3f, MinDur = 30f, MaxDur = 60f, RainMul = 0.3f,
                Fans = TribeId.Ufologists, Activity = "Waiting politely for visitors at {0}",
                Thoughts = new[] { "A landing pad! With lights! If I were an alien I would absolutely park here.", "Sat by the landing pad all night. Nothing landed. A moth did. I logged it.", "The pad has a sign saying 'no parking except saucers'. This camp gets it." } },
            Desc = "A ring of landing lights, a big painted circle and a small welcome mat. Skywatchers gather round it all night and more of them come to stay. Now and then, something lands and leaves a tip.",
        };
        for (int i = 0; i < 8; i++) {
            // (i + 0.5) / 8 shifts each seat half a step, so the first sits at a = τ/16 (22.5°)
            // and none lands on the ±x or ±z axes.
            float a = (i + 0.5f) / 8f * Mathf.Tau;
            // A ring of radius 3.7 with heading a + π, so each stargazer faces the centre as on
            // the campfire ring.
            pad.Points.Add(new UsePointDef(Mathf.Sin(a) * 3.7f, Mathf.Cos(a) * 3.7f, a + Mathf.Pi, Anim.Stargaze));
        }
        Add(pad);
        // Unique, with noise set for both day and night. No footprint is set.
        Add(new BuildDef { Kind = BuildKind.WeatherMachine, Name = "Weather Machine", Category = "Oddities", Cost = 22000, Upkeep = 140,
            W = 2, D = 2, Service = Service.Weather, Unique = true, NoiseDay = 5f, NoiseNight = 3f, Beauty = -1f, Science = ScienceId.WeatherControl,
            Desc = "A brass funnel pointed at the sky. Turns most rain into cloud and most storms into rain, and cuts heatwaves short. Occasionally produces weather nobody ordered." });
        // BreakChance 0 is set explicitly. No footprint is set, and its door uses the 1.9 of D = 1
        // entries.
        Add(new BuildDef { Kind = BuildKind.Teleporter, Name = "Teleporter Booth", Category = "Oddities", Cost = 8000, Upkeep = 35,
            Service = Service.Teleport, BreakChance = 0, Door = new Vector3(0, 0, 1.9f), Ground = GroundStyle.Paving, Science = ScienceId.Teleportation,
            Desc = "Build two or more. Anyone facing a long walk steps into the nearest booth and out of the one closest to where they're going. Mostly in one piece. Free to use." });
        var statue = Scenery(BuildKind.FounderStatue, "Statue of the Founder", 2400, 9f,
            "It's you, in bronze. The sculptor only had a photo of a potato to work from and it shows. A huge boost to the surroundings and to your ego.", solid: true);
        // Built as scenery, then moved to Oddities, made Unique, gated by UnlockRating 3.5 and
        // given paving.
        statue.Category = "Oddities"; statue.Unique = true; statue.UnlockRating = 3.5f; statue.Ground = GroundStyle.Paving;
        Add(statue);
        var duck = Scenery(BuildKind.InflatableDuck, "Giant Inflatable Duck", 1600, 6f,
            "Four metres of yellow duck. Nobody asked for it. Everybody photographs it. Children can see it from anywhere and will not stop pointing.", solid: true);
        // Moved to Oddities and given a 2 x 2 footprint and upkeep, none of which the helper
        // takes.
        duck.Category = "Oddities"; duck.W = 2; duck.D = 2; duck.Upkeep = 3;
        Add(duck);
        var meadow = Scenery(BuildKind.WildflowerMeadow, "Wildflower Meadow", 95, 6f,
            "Poppies, cornflowers and whatever blew in. Prettier than a flower bed and guests can walk through it. Bees love it. Drag to sow a patch.", solid: false);
        // solid: false keeps it walkable. Draggable like the hedge and flower bed, and it shares
        // the Rewilding gate with the hedge maze.
        meadow.Draggable = true; meadow.Science = ScienceId.Rewilding;
        Add(meadow);
        var flamingos = Scenery(BuildKind.Flamingos, "Plastic Flamingo Flock", 45, 2.5f,
            "Three pink flamingos on wire legs. Tasteless, cheap and oddly cheering. Drag to deploy a whole flamboyance.", solid: false);
        // Walkable and Draggable, with no upkeep.
        flamingos.Draggable = true;
        Add(flamingos);

        // Runs after the last Add, so both lists see the whole catalogue in All's order. The two
        // checks are independent, so an entry with both objects would go into both lists. Here
        // they yield ten rides and four kiosks.
        foreach (var d in All) { if (d.Ride != null) Rides.Add(d); if (d.Kiosk != null) Kiosks.Add(d); }
    }
}
