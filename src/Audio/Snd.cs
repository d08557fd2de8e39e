/*
 * Names every sound in the game. SoundBank finds each sound's recipe by reflection: the enum name
 * must match a public static method of Recipes exactly, and that method's SoundAttribute gives
 * the loop flag and the variant count. The members follow the order of the recipes in
 * Recipes.cs. The numeric values are used only inside SoundBank (its tables and the dither seed
 * value * 31 + variant), so reordering changes nothing but those seeds.
 */
namespace CampingManager.Audio;

/// <summary>A sound the game can play; each member is rendered by the recipe of the same name.</summary>
public enum Snd
{
    // vehicles
    /// <summary>Petrol car idling (loop).</summary>
    EnginePetrol,
    /// <summary>Diesel engine (loop).</summary>
    EngineDiesel,
    /// <summary>Six-cylinder sports car (loop).</summary>
    EngineSports,
    /// <summary>Rough old four-cylinder (loop).</summary>
    EngineBanger,
    /// <summary>Eight-cylinder race engine (loop).</summary>
    EngineRace,
    /// <summary>Tyres rolling over gravel (loop).</summary>
    TyresGravel,
    /// <summary>An engine starting.</summary>
    EngineStart,
    /// <summary>A car door shutting.</summary>
    CarDoor,
    /// <summary>A car boot shutting.</summary>
    CarBoot,
    /// <summary>A car horn.</summary>
    CarHorn,
    /// <summary>A bus or lorry air brake.</summary>
    AirBrake,
    /// <summary>A bus door.</summary>
    BusDoor,
    /// <summary>A handbrake pulled on.</summary>
    Handbrake,
    /// <summary>A caravan being hitched.</summary>
    CaravanHitch,

    // barrier
    /// <summary>The entrance barrier rising.</summary>
    BarrierUp,
    /// <summary>The entrance barrier lowering.</summary>
    BarrierDown,

    // machines
    /// <summary>Washing machine (loop).</summary>
    WashingMachine,
    /// <summary>A blower running (loop).</summary>
    Blower,
    /// <summary>UFO hum (loop).</summary>
    UfoHum,
    /// <summary>UFO passing over.</summary>
    UfoWhoosh,
    /// <summary>A can dropping in a vending machine.</summary>
    VendingDrop,
    /// <summary>A camera shutter.</summary>
    CameraShutter,
    /// <summary>A ratchet spanner.</summary>
    Ratchet,
    /// <summary>The shop till.</summary>
    Till,
    /// <summary>Coins.</summary>
    Coins,
    /// <summary>A reception desk bell.</summary>
    DeskBell,
    /// <summary>A rubber stamp.</summary>
    Stamp,

    // building
    /// <summary>Something built being set down.</summary>
    BuildThud,
    /// <summary>Something being demolished.</summary>
    Demolish,
    /// <summary>Digging.</summary>
    Dig,
    /// <summary>A bang.</summary>
    Bang,

    // birds and animals
    /// <summary>A songbird, one species per variant.</summary>
    Songbird,
    /// <summary>Gull calls.</summary>
    Gull,
    /// <summary>An owl.</summary>
    Owl,
    /// <summary>A crow cawing.</summary>
    Crow,
    /// <summary>Duck quacks.</summary>
    Duck,
    /// <summary>A woodpecker drumming.</summary>
    Woodpecker,
    /// <summary>Night crickets (loop).</summary>
    Crickets,
    /// <summary>Summer meadow insects (loop).</summary>
    Grasshoppers,

    // weather
    /// <summary>Gusting wind (loop).</summary>
    Wind,
    /// <summary>A gale (loop).</summary>
    Gale,
    /// <summary>Light rain (loop).</summary>
    RainLight,
    /// <summary>Heavy rain (loop).</summary>
    RainHeavy,
    /// <summary>Nearby thunder.</summary>
    ThunderNear,
    /// <summary>Distant thunder.</summary>
    ThunderFar,

    // water
    /// <summary>Sea waves (loop).</summary>
    Waves,
    /// <summary>Lake water lapping (loop).</summary>
    LakeLapping,
    /// <summary>A fountain (loop).</summary>
    Fountain,
    /// <summary>A splash pad (loop).</summary>
    SplashPad,
    /// <summary>A running shower (loop).</summary>
    ShowerRunning,
    /// <summary>A hot tub (loop).</summary>
    HotTub,

    // fire and cooking
    /// <summary>A campfire (loop).</summary>
    Campfire,
    /// <summary>Food sizzling on a grill (loop).</summary>
    GrillSizzle,

    // swimming
    /// <summary>Swimming splashes.</summary>
    SwimSplash,
    /// <summary>Something big hitting the water.</summary>
    BigSplash,
    /// <summary>A small object plopping into water.</summary>
    Plop,

    // facilities
    /// <summary>A toilet flush.</summary>
    ToiletFlush,
    /// <summary>Mop and bucket.</summary>
    MopBucket,
    /// <summary>Goat bleats.</summary>
    Goat,
    /// <summary>Raccoons raiding the bins.</summary>
    Raccoons,
    /// <summary>A wasp swarm (loop).</summary>
    WaspSwarm,

    // footsteps
    /// <summary>A footstep on grass.</summary>
    StepGrass,
    /// <summary>A footstep on gravel.</summary>
    StepGravel,
    /// <summary>A footstep on a hard surface.</summary>
    StepHard,
    /// <summary>A footstep on wood.</summary>
    StepWood,

    // people
    /// <summary>A crowd (loop).</summary>
    Crowd,
    /// <summary>Bar chatter (loop).</summary>
    BarChatter,
    /// <summary>A festival crowd (loop).</summary>
    FestivalCrowd,
    /// <summary>Open-air cinema dialogue (loop).</summary>
    CinemaDialogue,
    /// <summary>Applause.</summary>
    Applause,
    /// <summary>Snoring.</summary>
    Snore,
    /// <summary>A tent zip.</summary>
    TentZip,
    /// <summary>Hammer blows on tent pegs or nails.</summary>
    Hammer,
    /// <summary>Sweeping.</summary>
    Sweep,
    /// <summary>A wooden door.</summary>
    WoodDoor,

    // games
    /// <summary>Boules clacking together.</summary>
    BoulesClack,
    /// <summary>A boule landing.</summary>
    BoulesLand,
    /// <summary>A tennis ball being hit.</summary>
    TennisHit,
    /// <summary>A tennis ball bouncing.</summary>
    TennisBounce,
    /// <summary>A golf putt.</summary>
    Putt,
    /// <summary>A golf ball dropping in the cup.</summary>
    GolfCup,
    /// <summary>A jump on a bouncy castle or trampoline.</summary>
    BounceThump,
    /// <summary>A swing creaking.</summary>
    SwingCreak,
    /// <summary>Glasses clinking.</summary>
    GlassClink,
    /// <summary>Cutlery on plates.</summary>
    Cutlery,
    /// <summary>A fishing cast.</summary>
    FishingCast,

    // interface
    /// <summary>Button click.</summary>
    UiClick,
    /// <summary>Toggle switch.</summary>
    UiToggle,
    /// <summary>Panel opening.</summary>
    UiOpen,
    /// <summary>Panel closing.</summary>
    UiClose,
    /// <summary>Action refused.</summary>
    UiDeny,
    /// <summary>Notification.</summary>
    UiNotify,
    /// <summary>Bad news.</summary>
    UiBadNews,
    /// <summary>Page turn.</summary>
    UiPage,
    /// <summary>Game paused.</summary>
    Pause,
    /// <summary>Game resumed.</summary>
    Unpause,
}
