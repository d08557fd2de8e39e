/*
 * Maps each ThoughtKind to a display label and to a ThoughtInfo record, and holds two fixed pools
 * of speech-bubble strings. Label resolves a kind through a switch of hand-written arms and falls
 * back to SplitCase, which turns the enum name into a spaced, lower-case phrase. Info is a
 * dictionary built once by the static initialiser. Callers index it by kind to get a weight, a
 * flag and an array of candidate lines; some of those lines carry a {0} placeholder that has to be
 * filled by formatting. Nothing in this class keeps per-call state, so its members can be used in
 * any order once the type has initialised.
 */
using System.Collections.Generic;
using System.Text;

namespace CampingManager.Content;

/// <summary>
/// The class has no instances. Its only state is the three readonly fields, initialised when the
/// type is first touched. The field references cannot be reassigned, but the dictionary and arrays
/// they point at stay mutable, so any code that alters them changes what every later caller sees.
/// </summary>
public static class ThoughtBank
{
    /// <summary>
    /// Kinds with an explicit arm pass an English phrase through Loc.T. Any other kind, including
    /// an undefined numeric value, falls through to SplitCase on its enum name and is returned
    /// without going through Loc.T. Many arms hold exactly the text SplitCase would produce, for
    /// example CaravanReverse giving "Caravan reverse", so their only effect is routing that text
    /// through Loc.T. The first group of arms gives reworded phrases instead, such as TooExpensive
    /// giving "Prices". Deleting one of the matching arms keeps the same English text but skips
    /// Loc.T.
    /// </summary>
    public static string Label(ThoughtKind k) => k switch
    {
        ThoughtKind.NoToilet => Loc.T("No toilets"),
        ThoughtKind.ToiletDirty => Loc.T("Dirty toilets"),
        ThoughtKind.Bushes => Loc.T("Had to use a bush"),
        ThoughtKind.QueueLong => Loc.T("Long queues"),
        ThoughtKind.NoShower => Loc.T("No showers"),
        ThoughtKind.ShowerDirty => Loc.T("Dirty showers"),
        ThoughtKind.NoFood => Loc.T("Nothing to eat"),
        ThoughtKind.NoDrink => Loc.T("Nothing to drink"),
        ThoughtKind.TooExpensive => Loc.T("Prices"),
        ThoughtKind.PitchPricey => Loc.T("Pitch fees"),
        ThoughtKind.NoiseNight => Loc.T("Noise at night"),
        ThoughtKind.NoiseDay => Loc.T("Noise"),
        ThoughtKind.UglyView => Loc.T("Ugly view"),
        ThoughtKind.NoWifi => Loc.T("No wifi"),
        ThoughtKind.SleptBadly => Loc.T("Slept badly"),
        ThoughtKind.LongWalk => Loc.T("Long walks"),
        ThoughtKind.Broken => Loc.T("Broken facilities"),
        ThoughtKind.Closed => Loc.T("Closed on arrival"),
        ThoughtKind.MascotHate => Loc.T("The mascot"),
        ThoughtKind.SnobNeighbour => Loc.T("Snobby neighbours"),
        ThoughtKind.MissingAmenity => Loc.T("Missing what they expected"),
        ThoughtKind.AllExpected => Loc.T("Had everything they wanted"),
        ThoughtKind.PoorValue => Loc.T("Poor value for money"),
        ThoughtKind.GreatValue => Loc.T("Great value for money"),
        ThoughtKind.NeighbourClash => Loc.T("Clashing neighbours"),
        ThoughtKind.KindredSpirits => Loc.T("Like-minded neighbours"),
        ThoughtKind.BookingDelivered => Loc.T("Group booking went well"),
        ThoughtKind.BookingLetDown => Loc.T("Group booking let down"),
        ThoughtKind.FilmCrew => Loc.T("The film crew"),
        ThoughtKind.Gig => Loc.T("The gig"),
        ThoughtKind.GigNoise => Loc.T("The gig (too loud)"),
        ThoughtKind.Comped => Loc.T("A free stay"),
        ThoughtKind.AerobicsWoken => Loc.T("Morning aerobics"),
        ThoughtKind.PayFlush => Loc.T("Pay-per-flush"),
        ThoughtKind.TipJar => Loc.T("Tip jars"),
        ThoughtKind.SurgePrice => Loc.T("Surge pricing"),
        ThoughtKind.Arrived => Loc.T("Arrived"),
        ThoughtKind.CheckIn => Loc.T("Check in"),
        ThoughtKind.TentSetup => Loc.T("Tent setup"),
        ThoughtKind.CaravanReverse => Loc.T("Caravan reverse"),
        ThoughtKind.RvSetup => Loc.T("Rv setup"),
        ThoughtKind.BungalowNice => Loc.T("Bungalow nice"),
        ThoughtKind.HotelNice => Loc.T("Hotel nice"),
        ThoughtKind.GlampingNice => Loc.T("Glamping nice"),
        ThoughtKind.ToiletClean => Loc.T("Toilet clean"),
        ThoughtKind.ShowerGood => Loc.T("Shower good"),
        ThoughtKind.Smelly => Loc.T("Smelly"),
        ThoughtKind.SnackGood => Loc.T("Snack good"),
        ThoughtKind.OwnFood => Loc.T("Own food"),
        ThoughtKind.Bbq => Loc.T("Bbq"),
        ThoughtKind.Groceries => Loc.T("Groceries"),
        ThoughtKind.OutOfSupplies => Loc.T("Out of supplies"),
        ThoughtKind.DrinkGood => Loc.T("Drink good"),
        ThoughtKind.TapWater => Loc.T("Tap water"),
        ThoughtKind.Bargain => Loc.T("Bargain"),
        ThoughtKind.PitchBargain => Loc.T("Pitch bargain"),
        ThoughtKind.Broke => Loc.T("Broke"),
        ThoughtKind.Litter => Loc.T("Litter"),
        ThoughtKind.Muddy => Loc.T("Muddy"),
        ThoughtKind.LovelyView => Loc.T("Lovely view"),
        ThoughtKind.Snoring => Loc.T("Snoring"),
        ThoughtKind.NeighbourParty => Loc.T("Neighbour party"),
        ThoughtKind.NiceNeighbour => Loc.T("Nice neighbour"),
        ThoughtKind.Chat => Loc.T("Chat"),
        ThoughtKind.Bored => Loc.T("Bored"),
        ThoughtKind.Playground => Loc.T("Playground"),
        ThoughtKind.Pool => Loc.T("Pool"),
        ThoughtKind.Bar => Loc.T("Bar"),
        ThoughtKind.Campfire => Loc.T("Campfire"),
        ThoughtKind.Boules => Loc.T("Boules"),
        ThoughtKind.Picnic => Loc.T("Picnic"),
        ThoughtKind.Bench => Loc.T("Bench"),
        ThoughtKind.Stage => Loc.T("Stage"),
        ThoughtKind.Beach => Loc.T("Beach"),
        ThoughtKind.Swim => Loc.T("Swim"),
        ThoughtKind.Surf => Loc.T("Surf"),
        ThoughtKind.Sunburn => Loc.T("Sunburn"),
        ThoughtKind.Fishing => Loc.T("Fishing"),
        ThoughtKind.CaughtFish => Loc.T("Caught fish"),
        ThoughtKind.Gary => Loc.T("Gary"),
        ThoughtKind.Racetrack => Loc.T("Racetrack"),
        ThoughtKind.Festival => Loc.T("Festival"),
        ThoughtKind.Hike => Loc.T("Hike"),
        ThoughtKind.Ufo => Loc.T("Ufo"),
        ThoughtKind.UfoSighting => Loc.T("Ufo sighting"),
        ThoughtKind.Rain => Loc.T("Rain"),
        ThoughtKind.Storm => Loc.T("Storm"),
        ThoughtKind.Heat => Loc.T("Heat"),
        ThoughtKind.NiceWeather => Loc.T("Nice weather"),
        ThoughtKind.Mascot => Loc.T("Mascot"),
        ThoughtKind.Wifi => Loc.T("Wifi"),
        ThoughtKind.Slept => Loc.T("Slept"),
        ThoughtKind.Sleepwalk => Loc.T("Sleepwalk"),
        ThoughtKind.Leaving => Loc.T("Leaving"),
        ThoughtKind.LeavingAngry => Loc.T("Leaving angry"),
        ThoughtKind.Lost => Loc.T("Lost"),
        ThoughtKind.Gnomes => Loc.T("Gnomes"),
        ThoughtKind.Ducks => Loc.T("Ducks"),
        ThoughtKind.Goat => Loc.T("Goat"),
        ThoughtKind.Raccoons => Loc.T("Raccoons"),
        ThoughtKind.IceCream => Loc.T("Ice cream"),
        ThoughtKind.Croissant => Loc.T("Croissant"),
        ThoughtKind.Coffee => Loc.T("Coffee"),
        ThoughtKind.Bistro => Loc.T("Bistro"),
        ThoughtKind.Vending => Loc.T("Vending"),
        ThoughtKind.VendingStuck => Loc.T("Vending stuck"),
        ThoughtKind.SharedGrill => Loc.T("Shared grill"),
        ThoughtKind.NewShirt => Loc.T("New shirt"),
        ThoughtKind.Poncho => Loc.T("Poncho"),
        ThoughtKind.SunHat => Loc.T("Sun hat"),
        ThoughtKind.Massage => Loc.T("Massage"),
        ThoughtKind.Sauna => Loc.T("Sauna"),
        ThoughtKind.HotTub => Loc.T("Hot tub"),
        ThoughtKind.Yoga => Loc.T("Yoga"),
        ThoughtKind.Hammock => Loc.T("Hammock"),
        ThoughtKind.MiniGolf => Loc.T("Mini golf"),
        ThoughtKind.Tennis => Loc.T("Tennis"),
        ThoughtKind.Bouncy => Loc.T("Bouncy"),
        ThoughtKind.Splash => Loc.T("Splash"),
        ThoughtKind.Arcade => Loc.T("Arcade"),
        ThoughtKind.Cinema => Loc.T("Cinema"),
        ThoughtKind.PettingZoo => Loc.T("Petting zoo"),
        ThoughtKind.Cycling => Loc.T("Cycling"),
        ThoughtKind.Laundry => Loc.T("Laundry"),
        ThoughtKind.FirstAid => Loc.T("First aid"),
        ThoughtKind.DuckPond => Loc.T("Duck pond"),
        ThoughtKind.Tunnel => Loc.T("Tunnel"),
        ThoughtKind.FarSide => Loc.T("Far side"),
        ThoughtKind.FancyRoom => Loc.T("Fancy room"),
        ThoughtKind.Ride => Loc.T("Ride"),
        ThoughtKind.Stall => Loc.T("Stall"),
        ThoughtKind.Teleport => Loc.T("Teleport"),
        ThoughtKind.Aerobics => Loc.T("Aerobics"),
        ThoughtKind.HappyHour => Loc.T("Happy hour"),
        ThoughtKind.LuxuryRoll => Loc.T("Luxury roll"),
        _ => SplitCase(k.ToString())
    };

    /// <summary>
    /// Builds a sentence-case phrase from a PascalCase identifier. It inserts a space before each
    /// upper-case letter after the first character and lower-cases that letter, leaving every other
    /// character as it is. For example "CaughtFish" becomes "Caught fish" and "UfoSighting" becomes
    /// "Ufo sighting". A run of capitals splits letter by letter, so "ABC" would give "A b c". An
    /// empty string returns empty, and a digits-only name from an undefined enum value comes back
    /// unchanged because digits are not upper-case.
    /// </summary>
    static string SplitCase(string s)
    {
        // A StringBuilder avoids building a new string for every appended character. For an input
        // of length n the result is at most 2n−1 characters long, which happens when every
        // character after the first is upper-case.
        var sb = new StringBuilder();
        // Walks by index rather than with foreach, so that position 0 can be told apart from later
        // positions.
        for (int i = 0; i < s.Length; i++)
        {
            // The i > 0 test keeps the leading capital unchanged, so "Pool" stays "Pool" instead
            // of becoming " pool" with a leading space. ToLowerInvariant gives the same letter
            // whatever the current culture is. char.IsUpper follows Unicode categories, so
            // non-ASCII capitals split too.
            if (i > 0 && char.IsUpper(s[i])) sb.Append(' ').Append(char.ToLowerInvariant(s[i]));
            else sb.Append(s[i]);
        }
        // For "Bbq" no character after the first is upper-case, so the name comes back exactly as
        // given, matching the explicit Bbq arm in Label.
        return sb.ToString();
    }

    /// <summary>
    /// Each value is built as ThoughtInfo(weight, flag, lines). Every entry with the flag set has a
    /// negative weight. However, TentSetup, CaravanReverse and Sleepwalk are negative with the flag
    /// clear, and TapWater weighs zero, so the flag is chosen per entry and not derived from the
    /// sign. Price and amenity kinds contain {0}, sometimes in only some of their lines. No line
    /// holds any other brace, so string.Format on a placeholder-free line returns it unchanged.
    /// Line counts run from one (Picnic) to five. The indexer initialiser lets a repeated key
    /// overwrite the earlier entry silently, and reading an absent kind throws
    /// KeyNotFoundException.
    /// </summary>
    public static readonly Dictionary<ThoughtKind, ThoughtInfo> Info = new()
    {
        [ThoughtKind.Arrived] = new(4f, false, new[] {
            "Finally! Holidays! (Already lost the car keys.)",
            "We made it! Only 3 arguments in the car. A record.",
            "Smell that fresh air! Is that... a toilet block?",
            "Holiday mode: ON. Common sense: OFF."}),
        [ThoughtKind.CheckIn] = new(2f, false, new[] {
            "The receptionist smiled at me. I'm reading too much into it.",
            "Checked in. They gave me a map drawn in crayon.",
            "Signed 4 forms. One was about ducks.",
            "Checked in. The receptionist said 'enjoy your stay' like a threat."}),
        [ThoughtKind.TentSetup] = new(-1f, false, new[] {
            "The tent instructions are in Swedish. And wrong.",
            "Pole C does not exist. Pole C has never existed.",
            "Tent up! It's leaning, but so am I.",
            "Spent an hour on the tent. It now looks like modern art.",
            "Hammered a tent peg into my own shoe."}),
        [ThoughtKind.CaravanReverse] = new(-2f, false, new[] {
            "Reversed the caravan in. Took 40 minutes. Marriage intact. Barely.",
            "Reversing a caravan is like dancing with a fridge.",
            "The caravan is level. My blood pressure is not.",
            "Twelve attempts to reverse in. Neighbours applauded. Sarcastically."}),
        [ThoughtKind.RvSetup] = new(3f, false, new[] {
            "The motorhome is parked. Awning out. I am now a king.",
            "Levelled the RV with 4 plastic ramps and a lot of shouting.",
            "Our motorhome is bigger than our flat. Living the dream."}),
        [ThoughtKind.BungalowNice] = new(6f, false, new[] {
            "A real bed! With a real roof! Camping is easy, actually.",
            "The bungalow has a kettle. I may never leave.",
            "Bungalow life. Nature's out there; I'm in here."}),
        [ThoughtKind.HotelNice] = new(8f, false, new[] {
            "Hotel room with a view of other people camping. Delicious.",
            "Room service at a campsite. Civilisation wins.",
            "Tiny soaps! TINY SOAPS!"}),
        [ThoughtKind.GlampingNice] = new(7f, false, new[] {
            "It's a tent, but with a chandelier. Exactly my level of nature.",
            "Glamping: all the trees, none of the suffering."}),

        [ThoughtKind.NoToilet] = new(-12f, true, new[] {
            "No toilets? I've made friends with a bush.",
            "I asked where the toilets were. They pointed at the forest.",
            "My bladder is writing its memoirs. Chapter 1: Betrayal.",
            "This campsite has no toilets. Bold. Very bold."}),
        [ThoughtKind.ToiletDirty] = new(-9f, true, new[] {
            "That toilet looked like a crime scene.",
            "I've seen cleaner things at the bottom of a pond.",
            "The toilet stared back at me. I blinked first.",
            "Something in that toilet block was alive. And angry.",
            "Held my breath for the entire visit. New lung record."}),
        [ThoughtKind.ToiletClean] = new(4f, false, new[] {
            "Sparkling toilets! I'd eat a croissant in there. I didn't. But I could.",
            "Clean toilets. Proper toilet paper. Tears were shed.",
            "The toilet block smelled of lemons. LEMONS."}),
        [ThoughtKind.Bushes] = new(-6f, true, new[] {
            "Nature called. I answered. In the bushes.",
            "Squatting behind a tree like my ancestors. Not by choice.",
            "A squirrel watched me. We will never speak of it."}),
        [ThoughtKind.QueueLong] = new(-5f, true, new[] {
            "The toilet queue is longer than my last relationship.",
            "Queued so long I made friends. And enemies.",
            "Twenty minutes in a queue. I've aged."}),
        [ThoughtKind.NoShower] = new(-8f, true, new[] {
            "No showers. I now smell like an authentic camping experience.",
            "Washed in the sink with a sponge and despair.",
            "I'm starting to smell like a wet Labrador."}),
        [ThoughtKind.ShowerDirty] = new(-8f, true, new[] {
            "Found someone's hair in the shower. A LOT of someone's hair.",
            "The shower had more fungus than a forest.",
            "Showered in flip-flops. And a hazmat suit. Mentally."}),
        [ThoughtKind.ShowerGood] = new(5f, false, new[] {
            "Hot water for exactly 11 seconds. Then: Arctic. Still lovely.",
            "Showered. I feel reborn. Or at least rinsed.",
            "Great water pressure. Took off a layer of skin. Worth it."}),
        [ThoughtKind.Smelly] = new(-5f, true, new[] {
            "I can smell myself. That's never good.",
            "Even the flies are keeping their distance from me."}),

        [ThoughtKind.NoFood] = new(-10f, true, new[] {
            "I'm so hungry I'm considering the ducks.",
            "Dinner tonight: crisps and regret.",
            "No snack bar, no shop. We're foraging. I ate a leaf.",
            "Hungry. So hungry. Is that grass edible?"}),
        [ThoughtKind.NoDrink] = new(-8f, true, new[] {
            "So thirsty I licked the dew off the tent.",
            "Not a drop to drink. I'm slowly becoming a raisin.",
            "No bar, no tap, no hope. Just a puddle with ambitions."}),
        [ThoughtKind.SnackGood] = new(5f, false, new[] {
            "These chips are 30% oil and 70% joy.",
            "Best hot dog of my life. Possibly made of mysteries.",
            "Ate a burger the size of my head. No regrets. Some indigestion.",
            "The snack bar knows my name. And my order. And my secrets."}),
        [ThoughtKind.OwnFood] = new(1f, false, new[] {
            "Cold beans from the can. The true camping experience.",
            "Made a sandwich with sand in it. Crunchy.",
            "Instant noodles again. Fourth time today. Living large."}),
        [ThoughtKind.Bbq] = new(6f, false, new[] {
            "Barbecued 14 sausages. Ate 13. Dropped one. RIP.",
            "The barbecue smoke follows me. I am the chosen one.",
            "Grilled corn, grilled sausages, grilled eyebrows."}),
        [ThoughtKind.Groceries] = new(2f, false, new[] {
            "Bought groceries! Mostly marshmallows.",
            "The mini-market had everything. Except what I came for."}),
        [ThoughtKind.OutOfSupplies] = new(-3f, true, new[] {
            "We've run out of food. Rationing the last crisp.",
            "Our cool box contains one sad yoghurt."}),
        [ThoughtKind.DrinkGood] = new(4f, false, new[] {
            "Cold drink on a hot day. This is what peace tastes like.",
            "Two beers in and I've adopted a new best friend.",
            "This lemonade could end wars."}),
        [ThoughtKind.TapWater] = new(0f, false, new[] {
            "Drank tap water. Tastes like pipes. Refreshing pipes.",
            "Free water from the tap. Notes of chlorine and adventure."}),

        [ThoughtKind.TooExpensive] = new(-6f, true, new[] {
            "{0} for that? Does it come with a pension plan?",
            "{0}?! I could buy a potato farm for that.",
            "{0}. I've decided to just look at it instead.",
            "At {0}, I expected it to be served by a butler."}),
        [ThoughtKind.Bargain] = new(3f, false, new[] {
            "Only {0}! I bought three. I'm not even hungry.",
            "{0}? That's practically free. I'm rich!"}),
        [ThoughtKind.PitchPricey] = new(-8f, true, new[] {
            "{0} a night for a rectangle of grass?!",
            "Paying {0} a night. The grass better be gold-plated.",
            "{0} per night. I'm going to sleep VERY hard to get my money's worth."}),
        [ThoughtKind.PitchBargain] = new(4f, false, new[] {
            "Only {0} a night! Is there a catch? Is it the ducks?",
            "{0} a night. I feel like a criminal."}),
        [ThoughtKind.Broke] = new(-6f, true, new[] {
            "Budget's gone. We're eating the emergency crackers.",
            "Checked our wallet. Found a moth and a button."}),

        [ThoughtKind.Litter] = new(-6f, true, new[] {
            "There's more litter than grass here.",
            "Found a sock in the bushes. It wasn't mine. Probably.",
            "The litter here has formed its own ecosystem.",
            "Stepped on a crisp packet. It crunched like my soul."}),
        [ThoughtKind.Muddy] = new(-4f, true, new[] {
            "The grass has been trampled into chocolate pudding.",
            "My sandals are now 70% mud by weight.",
            "Somebody build a path! I'm sinking!"}),
        [ThoughtKind.LovelyView] = new(5f, false, new[] {
            "Trees! Flowers! I'm basically in a perfume advert.",
            "The view from my pitch is gorgeous. My tent is not.",
            "So pretty here. A bird pooed on me but I forgive it."}),
        [ThoughtKind.UglyView] = new(-4f, true, new[] {
            "The view from my pitch: a bin and existential dread.",
            "Not a single tree. Just me, my tent, and the void.",
            "It's a field. It's a very flat, very sad field."}),
        [ThoughtKind.NoiseNight] = new(-10f, true, new[] {
            "It's 2am and the bass is rearranging my organs.",
            "Someone is shouting 'ONE MORE SONG' for the ninth time.",
            "Couldn't sleep. The noise had noise."}),
        [ThoughtKind.NoiseDay] = new(-3f, true, new[] {
            "It's so loud I can hear it with my eyes.",
            "Noise level: aeroplane taking off in a drum shop."}),
        [ThoughtKind.Snoring] = new(-6f, true, new[] {
            "Someone's snoring in B-flat. Badly.",
            "The neighbour's snoring made my tent pegs vibrate loose.",
            "I thought it was a bear. It was Gerald from pitch 4."}),
        [ThoughtKind.NeighbourParty] = new(-5f, true, new[] {
            "The neighbours brought a disco ball. And a smoke machine.",
            "Next door are singing the same song. For the third hour. It has one verse."}),
        [ThoughtKind.SnobNeighbour] = new(-4f, true, new[] {
            "The people next door are eating beans straight from the can. I can HEAR it.",
            "My neighbour's tent cost less than my sunglasses.",
            "There's a man in a tent nearby wearing socks with sandals. In public."}),
        [ThoughtKind.NiceNeighbour] = new(4f, false, new[] {
            "The neighbours gave us a sausage. We are bonded for life.",
            "Lovely neighbours. They only talked about their caravan for 2 hours."}),
        [ThoughtKind.Chat] = new(3f, false, new[] {
            "Had a chat with a stranger. We're now pen pals.",
            "Spent an hour discussing tent pegs. Riveting.",
            "Talked to someone about the weather. Very British of me.",
            "Met a nice person. They told me about their bunions."}),
        [ThoughtKind.Bored] = new(-4f, true, new[] {
            "Nothing to do. I've counted the blades of grass. Twice.",
            "So bored I alphabetised the tent pegs.",
            "Is there literally anything to do here? Anything?"}),

        [ThoughtKind.Playground] = new(5f, false, new[] {
            "Went down the slide. Twice. I'm 54.",
            "The kids are exhausted. FINALLY.",
            "Swung so high I saw my future. It had snacks."}),
        [ThoughtKind.Pool] = new(6f, false, new[] {
            "The pool was so blue! Mostly chlorine, but so blue!",
            "Did a cannonball. Lifeguard did not appreciate it.",
            "Floated in the pool for an hour. I am now a raisin."}),
        [ThoughtKind.Bar] = new(5f, false, new[] {
            "Three beers in and I've adopted a new best friend.",
            "The bartender laughed at my joke. Marry me.",
            "The bar is lovely. My dancing is not."}),
        [ThoughtKind.Campfire] = new(6f, false, new[] {
            "Burned four marshmallows and one eyebrow.",
            "Campfire stories! Mine was about a haunted tent peg.",
            "Sang around the campfire. Nobody knew the words. Glorious."}),
        [ThoughtKind.Boules] = new(5f, false, new[] {
            "Played boules. Measured the distance with a sock. I won.",
            "Boules is serious business. I've made two enemies.",
            "Won at boules against a retired colonel. Now I fear for my life."}),
        [ThoughtKind.Picnic] = new(3f, false, new[] {
            "Picnic! Ants came too. They brought friends."}),
        [ThoughtKind.Bench] = new(2f, false, new[] {
            "Sat on a bench and watched the world go by. It went by slowly.",
            "A good bench. Firm. Supportive. Like a dad."}),
        [ThoughtKind.Stage] = new(4f, false, new[] {
            "The evening show had a man juggling sausages. Art.",
            "Watched the camp show. I laughed. I cried. Mostly cried."}),
        [ThoughtKind.Beach] = new(6f, false, new[] {
            "Sand in places sand should never be.",
            "Built a sandcastle. A seagull moved in.",
            "The beach is perfect. Except for the seagull that stole my sandwich."}),
        [ThoughtKind.Swim] = new(6f, false, new[] {
            "Swam in the sea! A fish touched my foot. We're engaged now.",
            "The water was cold. Very cold. Parts of me have filed complaints."}),
        [ThoughtKind.Surf] = new(8f, false, new[] {
            "Caught a gnarly wave, duuude. Then the wave caught me.",
            "Surfed for 3 hours. Stood up for 4 seconds. Epic."}),
        [ThoughtKind.Sunburn] = new(-5f, true, new[] {
            "I'm the colour of a lobster that's been embarrassed.",
            "Forgot sunscreen. Now I glow in the dark.",
            "Sunburnt so badly I can hear sizzling."}),
        [ThoughtKind.Fishing] = new(5f, false, new[] {
            "Caught nothing. Spiritually, though? Huge catch.",
            "Sat by the lake for six hours. Best day of my life.",
            "A fish looked at my bait and laughed."}),
        [ThoughtKind.CaughtFish] = new(9f, false, new[] {
            "CAUGHT A FISH! It was THIS big! (holds hands 4 cm apart)",
            "Caught a carp. Named it Kevin. Released Kevin. Miss Kevin."}),
        [ThoughtKind.Gary] = new(9f, false, new[] {
            "I'm SURE I saw Gary. He waved.",
            "Something big moved in the lake. GARY IS REAL."}),
        [ThoughtKind.Racetrack] = new(7f, false, new[] {
            "VROOOM. I can't hear anything anymore and I love it.",
            "Smelled burning rubber all afternoon. Like perfume.",
            "Watched cars go round in circles for 4 hours. Peak entertainment."}),
        [ThoughtKind.Festival] = new(8f, false, new[] {
            "Lost my shoes, my phone and my dignity. 10/10.",
            "Danced for 6 hours. My legs have resigned.",
            "The DJ dropped the bass. I picked it up. We're friends now."}),
        [ThoughtKind.Hike] = new(6f, false, new[] {
            "Hiked 12 km. My calves have filed a complaint.",
            "Saw a tree. Then another tree. Then MANY trees. Magical.",
            "Took a walk in the woods. Only got lost twice."}),
        [ThoughtKind.Ufo] = new(6f, false, new[] {
            "Stared at the crop circles until 3am. They stared back.",
            "The aliens didn't show. They must have heard about the toilets.",
            "Left a sandwich in the crop circle. For diplomacy."}),
        [ThoughtKind.UfoSighting] = new(10f, false, new[] {
            "SAW A UFO! It hovered! It glowed! IT WAS NOT A DRONE!",
            "The lights in the sky blinked at me. I blinked back. We're bonded."}),
        [ThoughtKind.Rain] = new(-4f, true, new[] {
            "My tent is now a waterbed.",
            "It's raining sideways. Even the ducks look fed up.",
            "Rain again. I'm basically a sponge now."}),
        [ThoughtKind.Storm] = new(-7f, true, new[] {
            "The storm took our awning. And our dignity.",
            "Thunder so loud the snorer next door woke up."}),
        [ThoughtKind.Heat] = new(-3f, true, new[] {
            "It's so hot the ducks are asking for sunscreen.",
            "So hot that my sandals melted into the path."}),
        [ThoughtKind.NiceWeather] = new(3f, false, new[] {
            "Gorgeous sunshine. I'll be crispy by noon.",
            "Blue skies, warm breeze. I forgive everything."}),
        [ThoughtKind.Mascot] = new(5f, false, new[] {
            "A giant hedgehog danced at me. I'm not okay. I'm fantastic.",
            "The mascot high-fived me. Best moment of the holiday."}),
        [ThoughtKind.MascotHate] = new(-5f, true, new[] {
            "A giant hedgehog tried to hug me. I will never recover.",
            "There's a person in a costume dancing near my lunch. Why."}),
        [ThoughtKind.NoWifi] = new(-6f, true, new[] {
            "No Wi-Fi. I had to talk to my family. They seem nice.",
            "Zero bars. I'm holding my phone up to the sky like a prophet.",
            "No Wi-Fi at my pitch. I've started writing letters."}),
        [ThoughtKind.Wifi] = new(3f, false, new[] {
            "Wi-Fi! Five bars! I can finally ignore nature in peace."}),
        [ThoughtKind.Slept] = new(4f, false, new[] {
            "Slept like a log. A log with a rock under its back.",
            "Woke up refreshed. And slightly damp."}),
        [ThoughtKind.SleptBadly] = new(-6f, true, new[] {
            "Woke up at 3am with a root in my spine.",
            "Slept 2 hours. The ground had opinions."}),
        [ThoughtKind.Sleepwalk] = new(-1f, false, new[] {
            "Woke up next to the reception in my pyjamas. Again.",
            "Apparently I sleepwalked to the snack bar and ordered chips. Respect."}),
        [ThoughtKind.LongWalk] = new(-3f, true, new[] {
            "That was a long walk. My map has blisters.",
            "20-minute hike through a farmer's field. The cows judged me."}),
        [ThoughtKind.Broken] = new(-5f, true, new[] {
            "The facilities are broken. Someone hit them with a hammer. Probably the handyman.",
            "Out of order. Like my life, but with a sign."}),
        [ThoughtKind.Closed] = new(-2f, true, new[] {
            "Walked all the way over and it had just shut. The sign said \"back tomorrow\". So did I.",
            "Closed. I pressed my face to the window like a sad puppy. Nobody came."}),
        [ThoughtKind.Leaving] = new(2f, false, new[] {
            "Packing the tent back into its bag is impossible. Physics is a lie.",
            "Leaving already? I'll miss the ducks.",
            "Time to go. I'll be finding sand in my car until 2031."}),
        [ThoughtKind.LeavingAngry] = new(-5f, true, new[] {
            "We're leaving. The ducks had better sanitation.",
            "Packing up early. Writing a strongly worded review on the drive home."}),

        [ThoughtKind.Lost] = new(-2f, true, new[] {
            "Got lost on the way to the toilet. Found three other toilets. Wrong ones.",
            "Walked in a circle for 20 minutes. Saw the same gnome four times."}),
        [ThoughtKind.Gnomes] = new(-3f, true, new[] {
            "There are gnomes everywhere. They're watching. Always watching."}),
        [ThoughtKind.Ducks] = new(-3f, true, new[] {
            "The ducks held a meeting by the shore. They looked at me."}),
        [ThoughtKind.Goat] = new(5f, false, new[] {
            "There's a goat. It ate my sandwich. We're friends now.",
            "A goat is wandering the campsite. Nobody knows whose goat it is. I love it.",
            "The goat headbutted my caravan. Respect."}),
        [ThoughtKind.Raccoons] = new(-4f, true, new[] {
            "Raccoons stole our sausages and left the bread. Rude AND picky.",
            "A raccoon looked me in the eye and took my crisps. I let it."}),
        [ThoughtKind.IceCream] = new(6f, false, new[] {
            "Ice cream! Two scoops! It's already on my shirt!",
            "Mint choc chip. The flavour of happiness and dribbles.",
            "Ate an ice cream so fast my brain froze. Worth it.",
            "The ice cream man gave me an extra sprinkle. I'm in love."}),

        [ThoughtKind.Croissant] = new(5f, false, new[] {
            "Fresh croissants at 7am. The family thinks I'm a hero.",
            "Warm pastries. I may have eaten the family's share on the way back.",
            "The bakery smells like a hug."}),
        [ThoughtKind.Coffee] = new(4f, false, new[] {
            "Coffee. COFFEE. I can see colours again.",
            "A proper flat white at a campsite. Civilisation lives!",
            "Third coffee. My eyelids are vibrating."}),
        [ThoughtKind.Bistro] = new(8f, false, new[] {
            "A real restaurant! With a tablecloth! I wept into my soup.",
            "The waiter called me 'madame'. I'm a builder from the suburbs. Loved it.",
            "Three courses at a campsite. My tent will never be enough again.",
            "Dinner at the bistro. Jean-Marc recommended the chips. They were magnificent."}),
        [ThoughtKind.Vending] = new(2f, false, new[] {
            "Cold can from the machine. Pure, metallic joy.",
            "The vending machine and I have an understanding."}),
        [ThoughtKind.VendingStuck] = new(-4f, true, new[] {
            "The vending machine ate my coin. I shook it. It ate my dignity.",
            "My drink is stuck in the machine, dangling. Taunting me."}),
        [ThoughtKind.SharedGrill] = new(6f, false, new[] {
            "Grilled sausages with strangers at the big grill. Now they're my best friends.",
            "The communal grill! Everyone gave me tips. All the tips were wrong. Delicious.",
            "Somebody else's dad took over my barbecue. Peak camping."}),
        [ThoughtKind.NewShirt] = new(4f, false, new[] {
            "Bought the camp T-shirt. I'm a walking advert now and I don't care.",
            "New shirt! Old one was 40% ketchup.",
            "Matching camp T-shirts for the whole family. The kids are mortified. Perfect."}),
        [ThoughtKind.Poncho] = new(4f, false, new[] {
            "Bought a poncho. I'm a dry, crinkly, see-through hero.",
            "Rain? Ha! I have a plastic bag with arm holes. Unstoppable."}),
        [ThoughtKind.SunHat] = new(3f, false, new[] {
            "Got a sun hat. It's enormous. I'm basically a mushroom now. A cool mushroom.",
            "New sun hat. My scalp sends its thanks."}),
        [ThoughtKind.Massage] = new(9f, false, new[] {
            "That massage found knots I didn't know I had. I am now jelly.",
            "Best massage of my life. I may have dribbled. Nobody mentioned it.",
            "Whale music, warm oil, strong thumbs. I'm moving here."}),
        [ThoughtKind.Sauna] = new(6f, false, new[] {
            "Sat in the sauna until I achieved enlightenment. Or heatstroke.",
            "Sauna with three strangers. We didn't speak. We are bonded forever.",
            "Sweated out last night's crisps. Felt amazing."}),
        [ThoughtKind.HotTub] = new(7f, false, new[] {
            "Hot tub with the neighbours. We've seen each other's toes now. Friends for life.",
            "Bubbles, stars and someone's elbow in my ribs. Paradise.",
            "The hot tub is 40% water and 60% gossip. Loved it."}),
        [ThoughtKind.Yoga] = new(5f, false, new[] {
            "Morning yoga! I did a downward dog. A real dog watched, unimpressed.",
            "Namaste. Also my hamstrings are on fire.",
            "Yoga on the deck. I'm balanced. Mentally. Physically I fell over twice."}),
        [ThoughtKind.Hammock] = new(5f, false, new[] {
            "Fell asleep in a hammock. Woke up with a net pattern on my face. Bliss.",
            "Swinging in a hammock under the trees. I've stopped caring about emails.",
            "The hammock and I are getting married."}),
        [ThoughtKind.MiniGolf] = new(5f, false, new[] {
            "Mini golf! I hit the windmill 14 times. The windmill won.",
            "Got a hole in one! Nobody saw. It still counts.",
            "Mini golf with the family. Nobody is speaking to Dad now. Great fun."}),
        [ThoughtKind.Tennis] = new(5f, false, new[] {
            "Played tennis. Grunted loudly. Lost loudly. Loved it.",
            "That ball was IN. I will die on this hill.",
            "Tennis in the sunshine. My backhand is a crime, but a fun one."}),
        [ThoughtKind.Bouncy] = new(7f, false, new[] {
            "BOUNCY CASTLE! I BOUNCED SO HIGH! I SAW A BIRD!",
            "I bounced until my legs went wobbly. Best day ever!",
            "The bouncy castle is my castle now. I am the king of bouncing."}),
        [ThoughtKind.Splash] = new(7f, false, new[] {
            "The ground shoots water! I got SO WET! Again! AGAIN!",
            "Splash pad! I screamed for an hour. Happiest I've ever been."}),
        [ThoughtKind.Arcade] = new(4f, false, new[] {
            "Spent €9 on the claw machine. Won nothing. Will be back tomorrow.",
            "Beat the high score on the pinball! 'AAA' forever!",
            "The arcade saved our rainy day. Mostly from each other."}),
        [ThoughtKind.Cinema] = new(7f, false, new[] {
            "Watched a film under the stars. Didn't understand the plot. Loved it.",
            "Open-air cinema! Blankets, popcorn, and a moth the size of a pigeon on the screen.",
            "Saw a film about a sad astronaut. Cried into my deckchair."}),
        [ThoughtKind.PettingZoo] = new(6f, false, new[] {
            "I fed a goat! It ate my sleeve! Best friends!",
            "The rabbit let me stroke it. I'm never going home.",
            "The pig looked at me like it knows my secrets. Great zoo."}),
        [ThoughtKind.Cycling] = new(6f, false, new[] {
            "Rented a bike and explored the lanes. Saw cows, a castle and my own sweat.",
            "Cycled to the village and back. My bum will never forgive me. Lovely.",
            "Bike ride through the countryside. Got lost twice, found a cake shop once."}),
        [ThoughtKind.Laundry] = new(3f, false, new[] {
            "Clean clothes! I smell like a meadow and not like a wet tent.",
            "Did the laundry. Lost one sock. The machine demands tribute."}),
        [ThoughtKind.FirstAid] = new(5f, false, new[] {
            "The nurse covered my sunburn in cool goo. I can feel my shoulders again.",
            "First aid fixed my blister with a plaster and a stern look.",
            "Told the nurse my symptoms. She said 'it's a holiday'. Cured."}),
        [ThoughtKind.DuckPond] = new(4f, false, new[] {
            "Fed the ducks. One of them is called Kevin now.",
            "Sat by the duck pond. The ducks are calm. I am calm. We are ducks."}),
        [ThoughtKind.Tunnel] = new(3f, false, new[] {
            "Walked under the road through the tunnel! Like a very sophisticated mole.",
            "The underpass echoes. I shouted my own name. Twice.",
            "A tunnel under the road! This campsite has infrastructure!"}),
        [ThoughtKind.FarSide] = new(3f, false, new[] {
            "Our pitch is across the road. Quiet, green and nobody can find us. Perfect.",
            "The far side of the road is lovely. We wave at the traffic from our chairs."}),
        [ThoughtKind.FancyRoom] = new(4f, false, new[] {
            "They folded the towels into a swan. A SWAN.",
            "Chocolate on the pillow! I ate it immediately. Then the pillow. No, just the chocolate."}),
        [ThoughtKind.MissingAmenity] = new(-3f, true, new[] {
            "No {0}? The brochure didn't say so. (There is no brochure.)",
            "I came all this way and there's no {0}.",
            "Asked at reception for the {0}. They laughed. Then I laughed. Then I cried.",
            "Every proper campsite has {0}. Just saying."}),
        [ThoughtKind.AllExpected] = new(5f, false, new[] {
            "Everything we hoped for is here. Suspicious, but lovely.",
            "Ticked off every item on my campsite checklist. Laminated checklist.",
            "This place has it all. Well, everything I wanted."}),
        [ThoughtKind.PoorValue] = new(-4f, true, new[] {
            "Paid {0} a night for this? The grass isn't even that green.",
            "At {0} a night I expected at least one flower.",
            "Value for money: low. Value for mud: high."}),
        [ThoughtKind.GreatValue] = new(4f, false, new[] {
            "Only {0} a night for all this! Don't tell the owner.",
            "Bargain. I keep checking my bank statement in disbelief.",
            "Worth every cent. And I count my cents."}),
        [ThoughtKind.NeighbourClash] = new(-5f, true, new[] {
            "Our neighbours are {0}. We have nothing in common, especially sleep patterns.",
            "Of all the pitches, they put us next to the {0}.",
            "The {0} next door. Every. Single. Minute.",
            "I've written a strongly worded note to the {0}. In my head."}),
        [ThoughtKind.KindredSpirits] = new(3f, false, new[] {
            "The neighbours are our sort of people. We've swapped sausages.",
            "Next door are just like us. It's like camping with a mirror.",
            "Found my tribe. They're in the next pitch."}),
        [ThoughtKind.BookingDelivered] = new(6f, false, new[] {
            "The whole group's here and everything we booked is ready. Impressive.",
            "Our group booking went perfectly. The organiser is insufferably smug.",
            "They had everything the group asked for. Even the thing we made up."}),
        [ThoughtKind.BookingLetDown] = new(-10f, true, new[] {
            "We booked as a group and half of what they promised isn't here.",
            "The group booking promised {0}. There is no {0}.",
            "Our organiser is furious. So is everyone else. Mostly at the organiser."}),
        [ThoughtKind.FilmCrew] = new(-3f, true, new[] {
            "A film crew keeps shouting 'action'. Nothing has happened.",
            "I've been asked to 'look natural' eleven times. I was looking natural.",
            "There's a man with a big furry microphone following me."}),
        [ThoughtKind.Gig] = new(7f, false, new[] {
            "Live music tonight! The bassist winked at me. Or had something in his eye.",
            "What a gig! I danced. Badly. Joyfully.",
            "The band was brilliant. I bought a T-shirt and a tambourine."}),
        [ThoughtKind.GigNoise] = new(-6f, true, new[] {
            "There's a band playing. I did not ask for a band.",
            "Live music. At this hour. With drums.",
            "The gig is so loud my teeth are vibrating."}),
        [ThoughtKind.Comped] = new(6f, false, new[] {
            "They gave us the stay for free! I'm only slightly suspicious.",
            "Free pitch, darling. One must be gracious about it.",
            "Complimentary everything. I could get used to this."}),
        [ThoughtKind.Ride] = new(7f, false, new[] {
            "That was brilliant. I screamed, but in a dignified way.",
            "Had a go. Having another go. Don't wait up."}),
        [ThoughtKind.Stall] = new(5f, false, new[] {
            "Bought something on a stick. No idea what. Delicious.",
            "Holiday calories don't count. I checked."}),
        [ThoughtKind.Teleport] = new(2f, false, new[] {
            "Stepped into a booth by the toilets, stepped out by the beach. My stomach arrives on Thursday.",
            "Teleported to the shop. I think my left sock stayed behind.",
            "The booth went 'zap' and I was somewhere else. So was my ice cream, sadly. Somewhere else again.",
            "I used to walk twenty minutes for a croissant. Now I just disintegrate briefly.",
            "Teleporting tickles. Nobody warns you about that."}),
        [ThoughtKind.Aerobics] = new(4f, false, new[] {
            "Morning aerobics with the mascot! I pulled something, but in a good way.",
            "Star jumps at eight. I feel alive. And slightly sick.",
            "Stretched, lunged, wobbled. Ready for a full day of sitting down."}),
        [ThoughtKind.AerobicsWoken] = new(-5f, true, new[] {
            "Woken at eight by a tannoy shouting 'AND STRETCH'. I stretched. Towards my earplugs.",
            "Compulsory aerobics announcements. On my HOLIDAY.",
            "The camp shouted 'GOOD MORNING' at me. It was not, and now it isn't."}),
        [ThoughtKind.PayFlush] = new(-3f, true, new[] {
            "Fifty cents to flush?! That's daylight robbery. In a toilet.",
            "The toilet has a coin slot. I've been on cheaper rollercoasters.",
            "Paid to pee. Kept the receipt. For the tribunal."}),
        [ThoughtKind.TipJar] = new(-2f, true, new[] {
            "A tip jar at the toilet-roll kiosk? What am I tipping for, exactly?",
            "The tip jar has a photo of a sad kitten on it. Emotional blackmail.",
            "Every counter has a tip jar. Even the vending machine. Especially the vending machine."}),
        [ThoughtKind.SurgePrice] = new(-4f, true, new[] {
            "The pitch costs more because it's 'busy'. It's a field! It's always the same field!",
            "Surge pricing. At a campsite. The duck pond will have a paywall next."}),
        [ThoughtKind.HappyHour] = new(5f, false, new[] {
            "Happy hour! Two for one! I have made four new friends and a mistake.",
            "Cheap drinks from five till seven. I love this camp. I love everyone.",
            "Happy hour is the best hour. It's two hours. Even better."}),
        [ThoughtKind.LuxuryRoll] = new(4f, false, new[] {
            "Quilted. Four-ply. With little embossed ducks. I may cry.",
            "The toilet paper here is softer than my pillow. I took a roll. For the pillow.",
            "Luxury loo roll! Someone, somewhere, cares about me."})
    };

    /// <summary>
    /// Holds five snore strings, kept apart from the Snoring entry in Info: they carry no weight,
    /// no flag and no placeholders, and they are not passed through Loc.T. Any index chosen to pick
    /// one must stay below Length.
    /// </summary>
    public static readonly string[] SnoreBubbles = {
        "ZZZRRRK", "Hnnnngkk-shhhh", "zzz...ZZZ!", "SNRRRK", "mmmrrrhhh" };

    /// <summary>
    /// Holds thirteen short chat lines with no weight and no {0} placeholders, so they can be shown
    /// without formatting. An index used to pick one must stay below Length. Because only the field
    /// reference is readonly, replacing an element changes it for every caller.
    /// </summary>
    public static readonly string[] ChatBubbles = {
        "...and THEN the tent pole snapped!", "Lovely weather!", "Have you tried the toilets? Don't.",
        "Our caravan is from 1987.", "Is that your goat?", "We come here every year!", "Nice socks.",
        "Have you seen Gary?", "Torque, mate. It's all about torque.",
        "I think the receptionist is famous.", "My bunions are acting up.", "Duuude.",
        "My kids? No idea where they are."
    };
}
