/*
 * Declares the guest vocabulary as three plain int enums: thought kinds, personality traits and
 * tribes. Each one numbers its members from zero in listed order, so their defaults are Arrived,
 * EarlyBird and Families.
 */
namespace CampingManager.Content;

public enum ThoughtKind
{
    Arrived, CheckIn, TentSetup, CaravanReverse, RvSetup, BungalowNice, HotelNice, GlampingNice,
    NoToilet, ToiletDirty, ToiletClean, Bushes, QueueLong, NoShower, ShowerDirty, ShowerGood, Smelly,
    NoFood, SnackGood, OwnFood, Bbq, Groceries, OutOfSupplies,
    DrinkGood, TapWater, NoDrink,
    TooExpensive, Bargain, PitchPricey, PitchBargain, Broke,
    Litter, Muddy, LovelyView, UglyView,
    NoiseNight, NoiseDay, Snoring, NeighbourParty, SnobNeighbour, NiceNeighbour,
    Chat, Bored, Playground, Pool, Bar, Campfire, Boules, Picnic, Bench, Stage, Beach, Swim, Surf,
    Sunburn, Fishing, CaughtFish, Gary, Racetrack, Festival, Hike, Ufo, UfoSighting,
    Rain, Storm, Heat, NiceWeather,
    Mascot, MascotHate, NoWifi, Wifi, Slept, SleptBadly, Sleepwalk, LongWalk,
    Broken, Closed, Leaving, LeavingAngry, Lost, Gnomes, Ducks, Goat, Raccoons, IceCream, Croissant,
    Coffee, Bistro, Vending, VendingStuck, SharedGrill, NewShirt, Poncho, SunHat, Massage, Sauna,
    HotTub, Yoga, Hammock, MiniGolf, Tennis, Bouncy, Splash, Arcade, Cinema, PettingZoo, Cycling, Laundry, FirstAid,
    DuckPond, Tunnel, FarSide, FancyRoom, MissingAmenity, AllExpected, PoorValue, GreatValue, NeighbourClash, KindredSpirits,
    BookingDelivered, BookingLetDown, FilmCrew, Gig, GigNoise, Comped, Ride, Stall, Teleport,
    Aerobics, AerobicsWoken, PayFlush, TipJar, SurgePrice, HappyHour, LuxuryRoll,
    /// <summary>
    /// The member Trait here is a ThoughtKind value, distinct from the Trait enum below; outside
    /// this enum, an unqualified Trait names that type.
    /// </summary>
    Occupation, Belief, Trait
}

public enum Trait
{
    EarlyBird, NightOwl, PartyAnimal, Germophobe, MudEnthusiast, GrillMaster,
    Cheapskate, BigSpender, SerialComplainer, Influencer, SocialButterfly, Introvert,
    Snorer, TinyBladder, BladderOfSteel, GnomeCollector, FlagWaver, FlamingoOwner, WifiAddict, BirdWatcher,
    Hypochondriac, KaraokeMenace, DadJoker, SunburnProne, Hangry, Sleepwalker, LawnPurist,
    NoSenseOfDirection, Optimist, DramaLlama, SockSandalPurist, Litterbug, NeatFreak, Snob, Hippie, DadBod,
    /// <summary>
    /// Count sits last, so its value is 36, the number of traits above it. That makes it usable as
    /// an array length or a loop bound, but it is not a trait itself, and new traits must go above
    /// it to keep the count right.
    /// </summary>
    Count
}

public enum TribeId
{
    /// <summary>
    /// Twelve tribes, valued 0 to 11 in listed order.
    /// </summary>
    Families, Retirees, Backpackers, Couples, Glampers, Surfers, SunWorshippers, Anglers,
    Petrolheads, Ravers, Hikers, Ufologists
}
