/*
 * The content enums that tribes, beliefs and guests share: what a guest likes doing (Leisure),
 * what a guest wears on the head (Hat) and what a belief does to a guest (BeliefFx).
 */
namespace CampingManager.Content;

/// <summary>
/// Kinds of fun, indexing each tribe's 26-slot fun row (Tribes.Fun), so every value is 0 to 25.
/// GuestAI reads Bar, Stroll, Chill, Stage, Sport (bikes), Wellness, Arcade, Treats and
/// Shopping directly. The chores Toilet, Litter, Sweep and Shade share the last slot, which
/// nothing reads, and Rides, a ride's default taste, reads Playground.
/// </summary>
public enum Leisure
{
    Playground, Pool, Beach, Picnic, Campfire, Lake, Animals, Cinema, Bar, Boules, Bench, Hammock,
    Socialize, Stroll, Chill, Forest, Stage, Sport, Wellness, Arcade, Festival, Track, Crop, Treats,
    Shopping, Toilet,
    Litter = Toilet, Sweep = Toilet, Shade = Toilet, Rides = Playground
}

/// <summary>
/// A guest's hat; None is 0. Staff reuse the values as model codes: cleaners wear a Cap (1) and
/// handymen a Helmet (10), and codes from 20 up are mascot heads.
/// </summary>
public enum Hat { None, Cap, SunHat, Bucket, Beanie, Tinfoil, FlowerCrown, Visor, Cowboy, Headband, Helmet }

/// <summary>What a belief does to the guest who holds it; None is harmless.</summary>
public enum BeliefFx
{
    None, LovesLake, BirdDrones, NoShowers, LovesWifi, SixthStar, GnomeFear, NoSunscreen, LovesAliens,
    LoudMusicHeals, TuesdayCursed, LovesCampfire, DuckFear, TowelAtDawn, MascotFear, EarlyBreakfast,
    LovesTrees, Grumpy, Cheerful, HatesRain
}
