/*
 * Holds fixed data for twelve camper tribes in one static array, plus three six-entry tables for
 * wealth classes. Each tribe entry is built with an object initializer. Its colours go through C,
 * which turns a hex string into a Godot Color. Its leisure scores go through Fun, which starts
 * from a shared default row and overwrites only the activities listed for that tribe. Callers look
 * a tribe up with Get, which indexes the array by the id's integer value, so the order of entries
 * matters. Everything is built once during static initialization, and nothing in this class writes
 * to these arrays afterwards.
 */
using Godot;
using CampingManager.Sim;

namespace CampingManager.Content;

/// <summary>
/// Which tribe of campers shows up, and what kind of spot each one is after.
/// </summary>
public static class Tribes
{
    /// <summary>
    /// Passes the string straight to Godot's Color constructor, which reads it as a hex colour code
    /// with a leading '#'. The wrapper only keeps each palette entry short enough to fit on a line.
    /// </summary>
    private static Color C(string hex) { return new Color(hex); }
    /// <summary>
    /// Builds one tribe's 26-slot leisure score row in three steps: every slot starts at 0.4, eight
    /// everyday activities get their own defaults, then each (activity, weight) pair overwrites its
    /// slot. Because the pairs are applied last, they always win. For Families, Cinema goes from
    /// 0.8 to 1.5 and Treats from 1.2 to 2, while an unlisted slot such as Boules stays at 0.4. If
    /// the same activity appears twice, the later weight is kept. A Leisure value whose integer is
    /// 26 or more throws IndexOutOfRangeException here.
    /// </summary>
    private static float[] Fun(params (Leisure l, float w)[] items)
    {
        // Floor score for any activity a tribe does not mention, so a slot only ends up at zero if
        // a pair passes 0 explicitly.
        const float baseW = 0.4f;
        // A new array is created on every call, so each TribeDef owns its row and changing one
        // tribe's scores cannot affect another's. The length is a fixed 26, so every Leisure value
        // used in the defaults and in the pairs must cast to 0–25.
        var o = new float[26];
        // The floor is filled first so that the default lines and the caller's pairs only touch
        // the slots they change.
        for (int i = 0; i < 26; i++) o[i] = baseW;
        // Every pitch has a bench, a stroll path, a cinema, a can of pop, an ice cream van and a loo -
        // nobody scores them zero.
        o[(int)Leisure.Bench] = 1.0f;
        // Stroll has the highest built-in default, at 1.4. Retirees, Couples and Hikers still
        // raise it further, to 1.6, 2 and 2.
        o[(int)Leisure.Stroll] = 1.4f;
        o[(int)Leisure.Cinema] = 0.8f;
        // No tribe below passes Toilet, Litter, Sweep or Shade, so these defaults are the final
        // scores for all twelve tribes.
        o[(int)Leisure.Toilet] = 0.5f;
        o[(int)Leisure.Litter] = 1.0f;
        o[(int)Leisure.Sweep] = 0.5f;
        o[(int)Leisure.Shade] = 0.7f;
        // Treats is raised above this default by two tribes: Families to 2 and Sun Worshippers to
        // 1.8.
        o[(int)Leisure.Treats] = 1.2f;
        // Pair weights overwrite instead of adding, so a weight below the default lowers the
        // score. For example, Glampers' Stage 0.3 and Backpackers' Shopping 0.2 both end up under
        // the 0.4 floor.
        foreach (var (l, w) in items) o[(int)l] = w;
        return o;
    }

    /// <summary>
    /// Uses the id's integer value directly as the array position, so each TribeId must match the
    /// index of its entry in All. An id outside 0–11 throws IndexOutOfRangeException rather than
    /// returning null.
    /// </summary>
    public static TribeDef Get(TribeId id) { return All[(int)id]; }

    /// <summary>
    /// The first five entries set a positive BaseWeight and FeatureWeight 0 with no Feature. The
    /// last seven set BaseWeight 0, a positive FeatureWeight and a Feature. Every Lodging array has
    /// six weights, every GroupSize array has four, and every Class array has six, the same count
    /// as the wealth-class tables at the bottom. In every Dirt and Noise pair, X is below Y and
    /// both lie within 0–100. Only the seven feature tribes set Surnames, and only Backpackers,
    /// Festival-goers and Hikers set OnFoot; the other entries keep whatever TribeDef gives by
    /// default. Some lists repeat a value, such as Hat.Tinfoil twice among the Ufologists' three
    /// hats, so a uniform pick from that list lands on Tinfoil two times in three.
    /// </summary>
    public static readonly TribeDef[] All = new[]
    {
        new TribeDef {
            // The weight arrays are not scaled to sum to 1: Families' Lodging totals 9.8 and its
            // Class weights total 3.1. Only their relative sizes within one array are shown here.
            Id = TribeId.Families, Name = "Families", Nickname = "The Minivan Militia",
            Desc = "Two tired parents, 1-3 feral children and a car packed to the roof. Love playgrounds and pools.",
            BaseWeight = 3.0f, FeatureWeight = 0f,
            Lodging = new float[]{3f, 2f, 1.2f, 0.5f, 2.5f, 0.6f},
            GroupSize = new float[]{0, 0.1f, 1, 0f},
            Dirt = new Vector2(25, 65), Noise = new Vector2(35, 80),
            Class = new float[]{0.1f, 1f, 1.2f, 0.6f, 0.15f, 0.05f},
            Cars = new[]{VehicleKind.Estate, VehicleKind.Suv, VehicleKind.Van, VehicleKind.Hatchback},
            Shirts = new[]{C("#d9534f"), C("#3c78c3"), C("#f0ad4e"), C("#5cb85c"), C("#ffffff"), C("#9b59b6")},
            Pants = new[]{C("#2f3b52"), C("#c7b38a"), C("#3b3b3b"), C("#6b8e9b")},
            Hats = new[]{Hat.None, Hat.None, Hat.Cap, Hat.SunHat},
            TraitBias = new[]{Trait.DadBod, Trait.DadJoker, Trait.GrillMaster, Trait.Hangry},
            Fun = Fun((Leisure.Playground, 3), (Leisure.Pool, 3), (Leisure.Beach, 2), (Leisure.Picnic, 1.2f), (Leisure.Campfire, 1.2f),
                      (Leisure.Stage, 1.5f), (Leisure.Lake, 0.8f), (Leisure.Animals, 2.5f), (Leisure.Cinema, 1.5f), (Leisure.Sport, 1.2f),
                      (Leisure.Arcade, 1f), (Leisure.Treats, 2f)),
            NightOwl = 0.05f, EarlyBird = 0.25f },

        new TribeDef {
            Id = TribeId.Retirees, Name = "Retirees", Nickname = "The Beige Brigade",
            Desc = "Immaculate caravans, folding chairs aligned with a spirit level. Up at dawn, in bed by nine. Notice everything.",
            BaseWeight = 2.2f, FeatureWeight = 0f,
            Lodging = new float[]{0.2f, 3.5f, 3f, 0.3f, 1.5f, 1.2f},
            GroupSize = new float[]{0.25f, 1f, 0f, 0.1f},
            Dirt = new Vector2(5, 40), Noise = new Vector2(5, 40),
            Class = new float[]{0f, 0.5f, 1f, 1.3f, 0.6f, 0.05f},
            Cars = new[]{VehicleKind.Estate, VehicleKind.Suv, VehicleKind.Hatchback},
            Shirts = new[]{C("#d8cfb8"), C("#b8c4a8"), C("#9fb3c8"), C("#e8e2d0"), C("#c8a2a2")},
            Pants = new[]{C("#c7b38a"), C("#8a8070"), C("#e0d8c0")},
            Hats = new[]{Hat.SunHat, Hat.Visor, Hat.None, Hat.Cap},
            TraitBias = new[]{Trait.EarlyBird, Trait.GnomeCollector, Trait.SockSandalPurist, Trait.SerialComplainer, Trait.LawnPurist, Trait.Snorer},
            Fun = Fun((Leisure.Boules, 3.5f), (Leisure.Bench, 2), (Leisure.Lake, 1.2f), (Leisure.Stroll, 1.6f), (Leisure.Chill, 2.2f),
                      (Leisure.Bar, 0.5f), (Leisure.Wellness, 2.5f), (Leisure.Animals, 1.2f), (Leisure.Hammock, 1f),
                      (Leisure.Cinema, 0.8f), (Leisure.Sport, 0.8f)),
            NightOwl = 0, EarlyBird = 0.7f },

        new TribeDef {
            Id = TribeId.Backpackers, Name = "Backpackers", Nickname = "The Hostel Escapees",
            Desc = "Arrive by bus with one tiny tent and a guitar. Live on instant noodles. Will befriend anyone at the bar.",
            BaseWeight = 1.8f, FeatureWeight = 0f,
            Lodging = new float[]{5f, 0f, 0f, 0.1f, 0.1f, 0f},
            GroupSize = new float[]{1, 0.8f, 0f, 0.6f},
            Dirt = new Vector2(55, 95), Noise = new Vector2(55, 95),
            Class = new float[]{2f, 0.6f, 0.05f, 0f, 0f, 0f},
            Cars = new[]{VehicleKind.Banger, VehicleKind.Hatchback},
            Shirts = new[]{C("#6d8b74"), C("#b5651d"), C("#2e4a62"), C("#8e3b46"), C("#d6c26e")},
            Pants = new[]{C("#4b5320"), C("#2f2f2f"), C("#6b5b45")},
            Hats = new[]{Hat.Beanie, Hat.Bucket, Hat.None, Hat.Headband},
            TraitBias = new[]{Trait.SocialButterfly, Trait.Hippie, Trait.NightOwl, Trait.Cheapskate},
            OnFoot = 0.7f,
            Fun = Fun((Leisure.Bar, 3), (Leisure.Campfire, 2.5f), (Leisure.Socialize, 2.5f), (Leisure.Forest, 1.5f), (Leisure.Beach, 1.5f),
                      (Leisure.Festival, 2f), (Leisure.Hammock, 2.5f), (Leisure.Sport, 1.2f), (Leisure.Arcade, 0.8f), (Leisure.Shopping, 0.2f)),
            NightOwl = 0.4f, EarlyBird = 0.05f },

        new TribeDef {
            Id = TribeId.Couples, Name = "Couples", Nickname = "The Romantic Escapists",
            Desc = "Came for sunsets and quiet campfires. Will leave if the neighbours play drum and bass.",
            BaseWeight = 2f, FeatureWeight = 0f,
            Lodging = new float[]{1.5f, 0.8f, 1f, 2f, 3f, 1.5f},
            GroupSize = new float[]{0f, 1f, 0f, 0f},
            Dirt = new Vector2(20, 60), Noise = new Vector2(20, 60),
            Class = new float[]{0.3f, 0.9f, 1.2f, 0.9f, 0.4f, 0.1f},
            Cars = new[]{VehicleKind.Hatchback, VehicleKind.Sports, VehicleKind.Suv, VehicleKind.Van},
            Shirts = new[]{C("#f4f1e8"), C("#c94c4c"), C("#4f6d7a"), C("#e8b4b8"), C("#2d2d2d")},
            Pants = new[]{C("#2f3b52"), C("#e6dcc8"), C("#3b3b3b")},
            Hats = new[]{Hat.None, Hat.None, Hat.SunHat},
            TraitBias = new[]{Trait.BirdWatcher, Trait.Introvert, Trait.Snob, Trait.Influencer},
            Fun = Fun((Leisure.Campfire, 3), (Leisure.Beach, 2.5f), (Leisure.Lake, 2), (Leisure.Bar, 1.5f), (Leisure.Stroll, 2f),
                      (Leisure.Forest, 1.5f), (Leisure.Picnic, 1.5f), (Leisure.Wellness, 2.5f), (Leisure.Cinema, 2f), (Leisure.Hammock, 1.5f), (Leisure.Sport, 1f)),
            NightOwl = 0.15f, EarlyBird = 0.15f },

        new TribeDef {
            Id = TribeId.Glampers, Name = "Glampers", Nickname = "The Glamping Gentry",
            Desc = "Want nature, but with a duvet, espresso and fast Wi-Fi. Allergic to dirt and tents without chandeliers.",
            BaseWeight = 1.2f, FeatureWeight = 0f,
            Lodging = new float[]{0f, 0f, 0.3f, 3f, 3f, 3.5f},
            GroupSize = new float[]{0.2f, 1f, 0.4f, 0.3f},
            Dirt = new Vector2(0, 25), Noise = new Vector2(10, 45),
            Class = new float[]{0f, 0f, 0.6f, 1.2f, 1.4f, 1f},
            Cars = new[]{VehicleKind.Suv, VehicleKind.Sports},
            Shirts = new[]{C("#ffffff"), C("#f5e6c8"), C("#1c1c1c"), C("#a8d5ba"), C("#f7cac9")},
            Pants = new[]{C("#f0ebe0"), C("#1c1c1c"), C("#a39e93")},
            Hats = new[]{Hat.SunHat, Hat.None, Hat.Visor},
            TraitBias = new[]{Trait.WifiAddict, Trait.Influencer, Trait.Snob, Trait.Germophobe, Trait.BigSpender},
            Fun = Fun((Leisure.Pool, 3), (Leisure.Bar, 2), (Leisure.Beach, 2), (Leisure.Chill, 2), (Leisure.Stage, 0.3f),
                      (Leisure.Wellness, 3.5f), (Leisure.Sport, 1.2f), (Leisure.Cinema, 1f), (Leisure.Shopping, 1.2f)),
            NightOwl = 0.1f, EarlyBird = 0.1f },

        new TribeDef {
            Id = TribeId.Surfers, Name = "Surfers", Nickname = "The Wave Botherers",
            Desc = "Live in vans, speak in 'duuude', shower in the sea. Only come if you have a beach.",
            BaseWeight = 0f, FeatureWeight = 3f, Feature = FeatureKind.Beach,
            Lodging = new float[]{3f, 0.2f, 2f, 0.3f, 0.3f, 0f},
            GroupSize = new float[]{0.6f, 0.6f, 0f, 1f},
            Dirt = new Vector2(55, 90), Noise = new Vector2(50, 90),
            Class = new float[]{1.2f, 1f, 0.3f, 0.1f, 0.05f, 0.1f},
            Cars = new[]{VehicleKind.Van, VehicleKind.Banger, VehicleKind.Pickup},
            Shirts = new[]{C("#2ab7ca"), C("#fed766"), C("#fe4a49"), C("#e6e6ea"), C("#f4a261")},
            Pants = new[]{C("#2ab7ca"), C("#f4a261"), C("#264653"), C("#e76f51")},
            Hats = new[]{Hat.None, Hat.Cap, Hat.Bucket},
            TraitBias = new[]{Trait.Hippie, Trait.MudEnthusiast, Trait.NightOwl},
            Fun = Fun((Leisure.Beach, 8), (Leisure.Bar, 1.5f), (Leisure.Campfire, 1.5f), (Leisure.Hammock, 2), (Leisure.Sport, 1f)),
            NightOwl = 0.3f, EarlyBird = 0.3f,
            Surnames = new[]{"Wavecrest", "Barrel", "Kahuna", "Sandsworth", "Saltydog", "Shaka"} },

        new TribeDef {
            Id = TribeId.SunWorshippers, Name = "Sun Worshippers", Nickname = "The Lobster Club",
            Desc = "Will lie on a towel for nine hours and turn the colour of a tomato. Beach essential.",
            BaseWeight = 0f, FeatureWeight = 2.5f, Feature = FeatureKind.Beach,
            Lodging = new float[]{1f, 1.5f, 1.5f, 1f, 2f, 1.5f},
            GroupSize = new float[]{0.2f, 1f, 0.4f, 0.6f},
            Dirt = new Vector2(30, 70), Noise = new Vector2(40, 80),
            Class = new float[]{0.3f, 1f, 1f, 0.6f, 0.3f, 0.2f},
            Cars = new[]{VehicleKind.Hatchback, VehicleKind.Estate, VehicleKind.Sports},
            Shirts = new[]{C("#ffd166"), C("#ef476f"), C("#06d6a0"), C("#ffffff"), C("#f78c6b")},
            Pants = new[]{C("#ef476f"), C("#118ab2"), C("#ffd166")},
            Hats = new[]{Hat.SunHat, Hat.Visor, Hat.Cap},
            TraitBias = new[]{Trait.SunburnProne, Trait.Influencer, Trait.DadBod},
            Fun = Fun((Leisure.Beach, 7), (Leisure.Pool, 3), (Leisure.Bar, 1.5f), (Leisure.Wellness, 2), (Leisure.Hammock, 1.5f), (Leisure.Treats, 1.8f)),
            NightOwl = 0.1f, EarlyBird = 0.2f,
            Surnames = new[]{"Lotion", "Crispington", "Tanbury", "Sizzle", "Bronzewell"} },

        new TribeDef {
            Id = TribeId.Anglers, Name = "Anglers", Nickname = "The Patient Ones",
            Desc = "Up at 4am, silent for 12 hours, come back with one tiny fish and a huge story. Need a lake and peace.",
            BaseWeight = 0f, FeatureWeight = 3f, Feature = FeatureKind.Lake,
            Lodging = new float[]{2f, 2f, 2.5f, 0.2f, 1f, 0.2f},
            GroupSize = new float[]{0.8f, 0.6f, 0.1f, 0.5f},
            Dirt = new Vector2(40, 85), Noise = new Vector2(5, 35),
            Class = new float[]{0.2f, 1.4f, 1f, 0.4f, 0.1f, 0f},
            Cars = new[]{VehicleKind.Pickup, VehicleKind.Estate, VehicleKind.Suv},
            Shirts = new[]{C("#556b2f"), C("#6b8e23"), C("#8b7d5b"), C("#3b5249")},
            Pants = new[]{C("#4b5320"), C("#6b5b45"), C("#3b3b3b")},
            Hats = new[]{Hat.Bucket, Hat.Cap, Hat.Bucket},
            TraitBias = new[]{Trait.EarlyBird, Trait.Introvert, Trait.MudEnthusiast, Trait.Snorer},
            Fun = Fun((Leisure.Lake, 9), (Leisure.Campfire, 1.2f), (Leisure.Bar, 0.8f), (Leisure.Socialize, 0.3f), (Leisure.Hammock, 1f)),
            NightOwl = 0f, EarlyBird = 0.8f,
            Surnames = new[]{"Fishwick", "Reelington", "Troutman", "Hookworth", "Bassey", "Carpenter"} },

        new TribeDef {
            Id = TribeId.Petrolheads, Name = "Petrolheads", Nickname = "The Octane Disciples",
            Desc = "Drive loud cars, talk about torque, sleep to the sound of revving. Racetrack required.",
            BaseWeight = 0f, FeatureWeight = 3f, Feature = FeatureKind.Racetrack,
            Lodging = new float[]{2f, 0.6f, 2.5f, 0.3f, 1.2f, 0.8f},
            GroupSize = new float[]{0.4f, 0.6f, 0.2f, 1.2f},
            Dirt = new Vector2(50, 90), Noise = new Vector2(70, 100),
            Class = new float[]{0.4f, 1.3f, 0.9f, 0.5f, 0.3f, 0.4f},
            Cars = new[]{VehicleKind.Sports, VehicleKind.Pickup, VehicleKind.Sports, VehicleKind.Banger},
            Shirts = new[]{C("#1c1c1c"), C("#c0392b"), C("#f1c40f"), C("#2c3e50"), C("#e67e22")},
            Pants = new[]{C("#1c1c1c"), C("#2f3b52"), C("#3b3b3b")},
            Hats = new[]{Hat.Cap, Hat.Cap, Hat.None},
            TraitBias = new[]{Trait.GrillMaster, Trait.PartyAnimal, Trait.FlagWaver, Trait.DadBod},
            Fun = Fun((Leisure.Track, 9), (Leisure.Bar, 2), (Leisure.Campfire, 1), (Leisure.Arcade, 2), (Leisure.Sport, 1), (Leisure.Cinema, 1)),
            NightOwl = 0.3f, EarlyBird = 0.1f,
            Surnames = new[]{"Throttleby", "Brakespeare", "Gearhead", "Revington", "Piston", "Burnout"} },

        new TribeDef {
            Id = TribeId.Ravers, Name = "Festival-goers", Nickname = "The Glitter Goblins",
            Desc = "Cheap tents, glitter everywhere, sleep at dawn. Mud is their natural habitat. Festival required.",
            BaseWeight = 0f, FeatureWeight = 3.5f, Feature = FeatureKind.Festival,
            Lodging = new float[]{6f, 0.1f, 0.6f, 0.4f, 0.2f, 0f},
            GroupSize = new float[]{0.2f, 0.6f, 0f, 1.6f},
            Dirt = new Vector2(70, 100), Noise = new Vector2(80, 100),
            Class = new float[]{1.6f, 1f, 0.3f, 0.1f, 0.05f, 0.1f},
            Cars = new[]{VehicleKind.Banger, VehicleKind.Van, VehicleKind.Hatchback},
            Shirts = new[]{C("#ff00a8"), C("#00e5ff"), C("#b3ff00"), C("#ffea00"), C("#9d00ff")},
            Pants = new[]{C("#1c1c1c"), C("#ff00a8"), C("#4b0082")},
            Hats = new[]{Hat.FlowerCrown, Hat.Bucket, Hat.Headband, Hat.Cowboy},
            TraitBias = new[]{Trait.PartyAnimal, Trait.NightOwl, Trait.MudEnthusiast, Trait.Litterbug, Trait.Hippie},
            OnFoot = 0.35f,
            Fun = Fun((Leisure.Festival, 10), (Leisure.Bar, 2), (Leisure.Campfire, 1.5f), (Leisure.Socialize, 2), (Leisure.Arcade, 1.5f), (Leisure.Hammock, 1.5f)),
            NightOwl = 0.85f, EarlyBird = 0f,
            Surnames = new[]{"Glitterpants", "Moonbeam", "Wobble", "Basslines", "Sparkle", "Mudlark"} },

        new TribeDef {
            Id = TribeId.Hikers, Name = "Hikers", Nickname = "The Sock-Sandal Society",
            Desc = "Walking poles, 40 kg backpacks, early starts. Will walk 25 km to see a slightly different tree.",
            BaseWeight = 0f, FeatureWeight = 2.5f, Feature = FeatureKind.Forest,
            Lodging = new float[]{4f, 0.5f, 1.5f, 0.5f, 1f, 0.3f},
            GroupSize = new float[]{0.6f, 1f, 0.2f, 0.6f},
            Dirt = new Vector2(40, 80), Noise = new Vector2(10, 45),
            Class = new float[]{0.5f, 1f, 1f, 0.5f, 0.2f, 0f},
            Cars = new[]{VehicleKind.Estate, VehicleKind.Hatchback, VehicleKind.Suv},
            Shirts = new[]{C("#e74c3c"), C("#2980b9"), C("#27ae60"), C("#f39c12"), C("#7f8c8d")},
            Pants = new[]{C("#5d6d7e"), C("#4b5320"), C("#6b5b45")},
            Hats = new[]{Hat.Bucket, Hat.SunHat, Hat.Cap},
            TraitBias = new[]{Trait.EarlyBird, Trait.SockSandalPurist, Trait.BirdWatcher, Trait.NeatFreak},
            OnFoot = 0.4f,
            Fun = Fun((Leisure.Forest, 8), (Leisure.Lake, 1.2f), (Leisure.Campfire, 1.5f), (Leisure.Stroll, 2f), (Leisure.Sport, 2f), (Leisure.Wellness, 1f), (Leisure.Hammock, 1f)),
            NightOwl = 0f, EarlyBird = 0.7f,
            Surnames = new[]{"Trailblaze", "Boots", "Rambler", "Hillcrest", "Wanderwell", "Blister"} },

        new TribeDef {
            Id = TribeId.Ufologists, Name = "Ufologists", Nickname = "The Believers",
            Desc = "Tinfoil hats, night-vision binoculars and vans with dishes on top. They know what's in the crop circles.",
            BaseWeight = 0f, FeatureWeight = 2.5f, Feature = FeatureKind.CropCircles,
            Lodging = new float[]{2.5f, 1f, 2.5f, 0.2f, 0.4f, 0.2f},
            GroupSize = new float[]{0.8f, 0.6f, 0.1f, 0.8f},
            Dirt = new Vector2(40, 85), Noise = new Vector2(30, 70),
            Class = new float[]{0.8f, 1.2f, 0.8f, 0.2f, 0.1f, 0.3f},
            Cars = new[]{VehicleKind.Van, VehicleKind.Banger, VehicleKind.Pickup},
            Shirts = new[]{C("#2c3e50"), C("#16a085"), C("#7f8c8d"), C("#1c1c1c")},
            Pants = new[]{C("#1c1c1c"), C("#4b5320"), C("#3b3b3b")},
            Hats = new[]{Hat.Tinfoil, Hat.Tinfoil, Hat.Beanie},
            TraitBias = new[]{Trait.NightOwl, Trait.Introvert, Trait.BirdWatcher},
            Fun = Fun((Leisure.Crop, 9), (Leisure.Campfire, 1.5f), (Leisure.Socialize, 0.6f), (Leisure.Cinema, 2f), (Leisure.Arcade, 1.5f)),
            NightOwl = 0.75f, EarlyBird = 0f,
            Surnames = new[]{"Stargazer", "Tinfoil", "Skywatch", "Probe", "Moonwhistle", "Abductee"} },
    };

    /// <summary>
    /// These three arrays run in parallel, with one entry per wealth class in the same order, so
    /// index i in one matches index i in the other two. Each has six entries.
    /// </summary>
    public static readonly string[] ClassNames = { "Broke Student", "Hard Grafter", "Middle Manager", "Golf Club Member", "Old Money", "Crypto Millionaire (on paper)" };
    /// <summary>
    /// Budgets rise strictly with the class index, from 28 for index 0 to 420 for index 5, so a
    /// higher index never gets a smaller budget.
    /// </summary>
    public static readonly float[] ClassBudget = { 28f, 55f, 95f, 160f, 260f, 420f };
    /// <summary>
    /// Tolerance also rises strictly with the index, from 0.75 to 2.6, so the class with budget 420
    /// is paired with 2.6 and the class with budget 28 with 0.75.
    /// </summary>
    public static readonly float[] ClassPriceTolerance = { 0.75f, 1f, 1.2f, 1.5f, 2f, 2.6f };
}
