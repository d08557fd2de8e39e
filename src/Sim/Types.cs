/*
 * Declares the simulation's shared value types: enums for what can be built, served, carried,
 * walked on and felt, plus one Thought record. Enums without a base type are int, and five are
 * narrowed to byte: Anim, Carry, ParcelState, Surface and Terrain. Every enum here numbers its
 * members from zero in listed order, so each one's default is its first member.
 */
using CampingManager.Content;

namespace CampingManager.Sim;

public enum Accommodation { Tent, Caravan, Motorhome, Glamping, Bungalow, Hotel }

/// <summary>
/// Thirty-two poses, valued 0 to 31, fit well within a byte's range of 0 to 255.
/// </summary>
public enum Anim : byte
{
    Idle, Walk, Sit, Lie, Swim, Dance, Fish, Watch, Eat, Drink, Chat, Play, Hammer, Sweep, Repair, Wave,
    Crouch, Selfie, Boules, Stargaze, Cheer, Surf, Grill, Hidden, Sleepwalk, Yoga, Racket, Bounce, Putt, Pet,
    Soak, Hammock
}

public enum BuildKind
{
    Road, Path, TentPitch, TouringPitch, DeluxePitch, Glamping, Bungalow, Hotel,
    Reception, Toilets, Showers, SnackBar, Bar, MiniMarket, WifiMast, Playground, Pool, Campfire,
    PicnicArea, Boules, Stage, Oak, Pine, Birch, Hedge, FlowerBed, Bench, Bin, Lamp, Gnome, Fountain,
    IceCreamStand, Bakery, CoffeeCart, Bistro, VendingMachine, BbqGrill, ClothingStand, MassageHut, Sauna,
    HotTub, YogaDeck, HammockGrove, MiniGolf, TennisCourt, BouncyCastle, SplashPad, Arcade, Cinema,
    PettingZoo, BikeRental, Laundrette, FirstAid, Recycling, NightWatch, SolarPanels, BoffinShed, Underpass,
    DuckPond, CampingPod, Treehouse, PizzaOven, PancakeHut, CocktailShack, SmoothieShed, WaterSlide,
    Trampolines, WonkyWheel, Carousel, HedgeMaze, Observatory, SilentDisco, CompostLoo, WindTurbine,
    Beehives, HauntedOuthouse, GoatTower, UfoPad, WeatherMachine, Teleporter, FounderStatue,
    InflatableDuck, WildflowerMeadow, Flamingos
}

/// <summary>
/// None is 0, so a zeroed or default Carry means nothing is held.
/// </summary>
public enum Carry : byte
{
    None, Surfboard, Rod, Bag, Backpack, Drink, Food, Towel, Phone, Mop, Toolbox, Torch, Poles,
    Binoculars, IceCream, Racket, Putter
}

public enum FeatureKind { Beach, Lake, Racetrack, Festival, Forest, CropCircles }

public enum GroundStyle { Grass, Gravel, Sand, Paving, Wood }

public enum GroupKind { Solo, Couple, Family, Friends }

public enum MsgKind { Info, Good, Bad, Money, Funny, Review }

public enum Need { Hunger, Thirst, Bladder, Hygiene, Energy, Fun, Social }

public enum OfferKind { GroupBooking, Celebrity, FilmCrew, BandGig, FarmerPlot, Advert, StaffRaise }

/// <summary>
/// Owned is 0, so a freshly allocated array of ParcelState reads as Owned everywhere until it is
/// set otherwise.
/// </summary>
public enum ParcelState : byte { Owned, ForSale, Public }

/// <summary>
/// Values rise in listed order from Arriving to Gone, so comparisons such as less than Staying
/// follow that order. Inserting a state in the middle shifts every later value.
/// </summary>
public enum PartyState { Arriving, CheckIn, ToPitch, Setup, Staying, PackUp, Boarding, Departing, Gone }

public enum PolicyId { QuietHours, HappyHour, SurgePricing, PayPerFlush, LuxuryLooRoll, TipJars, MorningAerobics }

public enum ScienceId
{
    BaristaTraining, HauteCuisine, GentleHands, SteamStudies, LoyaltyCards, FiveStarService,
    AdvancedPlumbing, SolarPower, HookUps, ModularHousing, Hydraulics, TunnelEngineering, FunTheory,
    ShowBusiness, SportsScience, AnimalHusbandry, WasteManagement, Landscaping, NoiseAbatement, SunSafety,
    QueueTheory, StreetFood, Mixology, Upselling, RoadCraft, WindPower, SmartMeters, TreehouseArchitecture,
    SensibleShoes, Astronomy, SilentTech, ThrillEngineering, CarnivalArts, Composting, RainHarvesting,
    Beekeeping, Rewilding, GnomeSurveillance, GoatLinguistics, PerpetualMotion, WeatherControl,
    AlienOutreach, Teleportation
}

/// <summary>
/// None is 0, so a Service left unset is None.
/// </summary>
public enum Service
{
    None, Reception, Toilet, Shower, Food, Drink, Groceries, Bar, Play, Pool, Campfire, Picnic, Seat,
    Boules, Wifi, Bin, Light, Scenery, Stage, Lodging, IceCream, Bakery, Coffee, Restaurant, Vending,
    Grill, Clothes, Massage, Sauna, HotTub, Yoga, Hammock, MiniGolf, Tennis, Bouncy, Splash, Arcade,
    Cinema, Animals, Bikes, Laundry, FirstAid, Recycling, Watch, Solar, Research, Underpass, Kiosk, Ride,
    Wind, Bees, Weather, Teleport
}

public enum SocialClass { BrokeStudent, WorkingHero, MiddleManager, GolfClub, OldMoney, CryptoMillionaire }

public enum StaffRole { Cleaner, Handyman, Entertainer, Security }

public enum StepKind { Walk, Act, Hide }

/// <summary>
/// None is 0, so a default Surface is None rather than any paved kind.
/// </summary>
public enum Surface : byte { None, Path, Road, Parking }

/// <summary>
/// Grass is 0, so a zeroed Terrain array is all grass.
/// </summary>
public enum Terrain : byte { Grass, Forest, Sand, Water, PublicRoad, Verge, Track, FestivalGround, Wheat }

/// <summary>
/// Because Thought is a struct, each copy holds its own field values. A default Thought has Kind
/// Arrived, a null Text, and zero Mood, Time, Day and Hour.
/// </summary>
public struct Thought { public ThoughtKind Kind; public string Text; public float Mood; public float Time; public int Day; public float Hour; }

/// <summary>
/// As in PartyState, values rise in listed order from Driving to Gone.
/// </summary>
public enum VState { Driving, Waiting, Parked, Gone }

public enum VehicleKind { Hatchback, Estate, Suv, Pickup, Van, Sports, Banger, Motorhome, Caravan, Bus, RaceCar }

public enum Weather { Sunny, Cloudy, Rain, Storm, Heatwave }
