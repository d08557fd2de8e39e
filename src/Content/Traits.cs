/*
 * Holds a fixed table of trait definitions and turns numeric tolerances into descriptive phrases.
 * Callers look up a trait's definition with Get, which indexes the static All array by the enum
 * value, so lookups depend on the order of that array. DirtLabel and NoiseLabel use the same
 * 15-point bands and pass the chosen English phrase to Loc.T.
 */
namespace CampingManager.Content;

public sealed class TraitDef
{
    public Trait Id;
    public string Name, Desc;
    /// <summary>
    /// Defaults to 1 through the constructor; in All, only Influencer (0.5) and DadBod (0.8) set a
    /// different value.
    /// </summary>
    public float Weight;
    public TraitDef(Trait id, string name, string desc, float weight = 1f) { Id = id; Name = name; Desc = desc; Weight = weight; }
}

public static class Traits
{
    /// <summary>
    /// Casts the enum to an int and uses it as the array index, so entry n of All must hold the
    /// Trait whose value is n. Reordering either one without the other returns the wrong
    /// definition, and a value outside 0 to All.Length - 1 throws IndexOutOfRangeException.
    /// </summary>
    public static TraitDef Get(Trait t) => All[(int)t];

    /// <summary>
    /// Bands are checked in ascending order, each 15 wide. For example, 50 fails the first three
    /// tests (it is not below 15, 30 or 45) and gets the below-60 phrase. Negative values get the
    /// first phrase, and any value of 90 or more, or one that fails every comparison, gets the
    /// last.
    /// </summary>
    public static string DirtLabel(float tol) => Loc.T(tol < 15 ? "Disinfects the disinfectant" : tol < 30 ? "Brings own toilet seat cover" : tol < 45 ? "Five-second-rule believer" : tol < 60 ? "Thinks mud is a skincare routine" : tol < 75 ? "Has eaten food off a festival floor" : tol < 90 ? "Considers soap optional" : "Is technically part of the ecosystem");
    /// <summary>
    /// Uses the same 15-point bands as DirtLabel, so 75 skips the below-75 test and maps to the
    /// drum-solo phrase.
    /// </summary>
    public static string NoiseLabel(float tol) => Loc.T(tol < 15 ? "Can hear ants walking" : tol < 30 ? "Wakes up if a leaf falls" : tol < 45 ? "Owns three pairs of earplugs" : tol < 60 ? "Tolerates a polite barbecue" : tol < 75 ? "Sleeps through a snoring neighbour" : tol < 90 ? "Sleeps through drum solos" : "Could nap inside a jet engine");

    /// <summary>
    /// Entry order carries meaning because Get indexes by enum value. Name and Desc are stored as
    /// plain English here; unlike the tolerance labels, nothing in this class passes them through
    /// Loc.T.
    /// </summary>
    public static readonly TraitDef[] All =
    {
        new(Trait.EarlyBird,      "Early Bird",        "Up at 5:30, judging everyone still asleep. Hates late-night noise."),
        new(Trait.NightOwl,       "Night Owl",         "Only truly comes alive after the bar opens. Breakfast is at noon."),
        new(Trait.PartyAnimal,    "Party Animal",      "Brought a disco ball. To a campsite. Generates noise."),
        new(Trait.Germophobe,     "Germophobe",        "Has a hand-sanitiser holster. Tolerates almost no dirt."),
        new(Trait.MudEnthusiast,  "Mud Enthusiast",    "Considers mud a lifestyle. Barely notices dirt."),
        new(Trait.GrillMaster,    "Grill Master",      "Will barbecue anything, anytime, anywhere. Neighbours love the smell."),
        new(Trait.Cheapskate,     "Cheapskate",        "Brought their own toilet paper and a calculator. Hates high prices."),
        new(Trait.BigSpender,     "Big Spender",       "Pays for everything twice to look generous. Barely looks at prices."),
        new(Trait.SerialComplainer,"Serial Complainer","Has a complaints notebook. It's on volume 12."),
        new(Trait.Influencer,     "Influencer",        "Their review counts five times. Will photograph your toilets.", 0.5f),
        new(Trait.SocialButterfly,"Social Butterfly",  "Knows everyone's name by lunchtime. Needs company."),
        new(Trait.Introvert,      "Introvert",         "Recharges by hiding in the tent. Dislikes crowds."),
        new(Trait.Snorer,         "Snorer",            "Snores like a chainsaw orchestra. Neighbours suffer at night."),
        new(Trait.TinyBladder,    "Tiny Bladder",      "Knows the location of every toilet within 2 km."),
        new(Trait.BladderOfSteel, "Bladder of Steel",  "Has not been seen entering a toilet since 2019."),
        new(Trait.GnomeCollector, "Gnome Collector",   "Travels with 7 garden gnomes. Arranges them around the pitch."),
        new(Trait.FlagWaver,      "Flag Waver",        "Plants a giant flag on the pitch. Claims the land. Emotionally."),
        new(Trait.FlamingoOwner,  "Inflatable Flamingo Owner", "Owns a 2-metre inflatable flamingo called Kevin."),
        new(Trait.WifiAddict,     "Wi-Fi Addict",      "Needs Wi-Fi coverage at the pitch or begins to wither."),
        new(Trait.BirdWatcher,    "Bird Watcher",      "Binoculars always ready. Loves trees and quiet."),
        new(Trait.Hypochondriac,  "Hypochondriac",     "Every speck of dirt is a deadly disease. Extra-sensitive to grime."),
        new(Trait.KaraokeMenace,  "Karaoke Menace",    "Sings at the bar. Loudly. Badly. Proudly."),
        new(Trait.DadJoker,       "Dad Joke Dispenser","\"I was going to camp here, but it was too in-tents.\""),
        new(Trait.SunburnProne,   "Sunburn-Prone",     "Turns lobster-red after 10 minutes of sunshine."),
        new(Trait.Hangry,         "Hangry",            "Hunger turns them into a different, angrier person."),
        new(Trait.Sleepwalker,    "Sleepwalker",       "Wanders the campsite at night in pyjamas. Remembers nothing."),
        new(Trait.LawnPurist,     "Lawn Purist",       "Muddy, trampled grass offends them deeply. Build paths!"),
        new(Trait.NoSenseOfDirection,"No Sense of Direction","Takes interesting detours on the way to anywhere."),
        new(Trait.Optimist,       "Incurable Optimist","Sees the bright side. Even of the toilets."),
        new(Trait.DramaLlama,     "Drama Llama",       "Every feeling is a performance. Thoughts hit twice as hard."),
        new(Trait.SockSandalPurist,"Sock-and-Sandal Purist","White socks. Brown sandals. Zero apologies."),
        new(Trait.Litterbug,      "Litterbug",         "Bins are more of a suggestion. Drops litter often."),
        new(Trait.NeatFreak,      "Neat Freak",        "Always uses the bin. Picks up other people's litter. Bless."),
        new(Trait.Snob,           "Snob",              "Judges neighbours by their tent's price tag."),
        new(Trait.Hippie,         "Hippie",            "Peace, love and sharing your pitch. Loves everybody."),
        new(Trait.DadBod,         "Dad Bod",           "Proudly sports a holiday belly. Never fully tucks the shirt in.", 0.8f),
    };
}
