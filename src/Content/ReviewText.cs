using System;
using System.Collections.Generic;

namespace CampingManager.Content;

/// <summary>
/// All the text for guest reviews: opening titles per score band, review
/// lines per thought kind, and closers per score band. Copy lives where it
/// can be changed in one place.
/// </summary>
public static class ReviewText
{
    /// <summary>
    /// Guest-review title openings. Five bands, worst to best.
    /// </summary>
    public static readonly string[][] Titles =
    {
        new[]
        {
            "I have seen things.", "Never again (until next summer).", "The ducks deserve better.",
            "Avoid. Avoid. Avoid.", "My therapist will hear about this.", "Zero stars if I could."
        },
        new[]
        {
            "Character-building.", "It was... a place.", "Survived. Barely.",
            "Bring your own everything.", "Not my worst holiday. Top 3 though."
        },
        new[]
        {
            "Perfectly fine. Fine. Perfectly.", "Some highs, some lows, some ducks.", "It's a campsite, alright.",
            "Average, with flashes of chaos."
        },
        new[] { "Lovely stay!", "Would camp again!", "A real gem (slightly muddy gem).", "Great fun, minor mysteries.", "Happy campers!" },
        new[]
        {
            "Paradise with a toilet!", "BEST. HOLIDAY. EVER.", "Would reverse a caravan here again.",
            "Life-changing. Possibly spiritual.", "I cried when we left. Good tears."
        }
    };

    /// <summary>Flavour lines, one set per thought kind.</summary>
    public static readonly Dictionary<ThoughtKind, string[]> Lines = new()
    {
        [ThoughtKind.NoToilet] =
        [
            "There were no toilets. I now know every bush by name.",
            "Toilets: none. Bushes: plenty. Dignity: gone."
        ],
        [ThoughtKind.ToiletDirty] =
        [
            "The toilets looked like they'd lost a fight with a festival.",
            "The toilet block should be studied by scientists."
        ],
        [ThoughtKind.ToiletClean] =
        [
            "Toilets so clean you could perform surgery in them.",
            "Sparkling loos. I took photos. Don't judge."
        ],
        [ThoughtKind.Bushes] = ["I spent more time in the bushes than in my tent."],
        [ThoughtKind.QueueLong] = ["The toilet queues were longer than the holiday."],
        [ThoughtKind.NoShower] = ["No showers. By day three, the flies were avoiding me."],
        [ThoughtKind.ShowerDirty] = ["The showers were a biology experiment."],
        [ThoughtKind.ShowerGood] = ["The showers were hot! For eleven glorious seconds!"],
        [ThoughtKind.NoFood] =
        [
            "Nowhere to buy food. I considered eating my sleeping bag.",
            "We ran out of food and started eyeing the ducks."
        ],
        [ThoughtKind.SnackGood] =
        [
            "The snack bar's chips changed my life.",
            "Superb hot dogs, mysterious ingredients."
        ],
        [ThoughtKind.Bbq] = ["Barbecued every night. The smoke and I are one now."],
        [ThoughtKind.MissingAmenity] =
        [
            "It's missing the basics people like us expect.",
            "They really need to add what's missing. We made a list. It's long."
        ],
        [ThoughtKind.AllExpected] =
        [
            "Everything we wanted, all in one field.",
            "They've thought of everything. Even the things we forgot to want."
        ],
        [ThoughtKind.PoorValue] =
        [
            "Far too pricey for what you get.",
            "You pay for a holiday and get a lawn."
        ],
        [ThoughtKind.GreatValue] = ["Brilliant value. I'd pay double. Please don't make me."],
        [ThoughtKind.NeighbourClash] =
        [
            "They put us right next to the wrong crowd. Never again.",
            "Lovely site, shame about the neighbours."
        ],
        [ThoughtKind.KindredSpirits] = ["Great neighbours. We're going on holiday together next year."],
        [ThoughtKind.BookingDelivered] =
        [
            "Our group booking went like clockwork. A slightly muddy clock.",
        ],
        [ThoughtKind.BookingLetDown] =
        [
            "We booked as a group and they didn't deliver. The group has sacked the organiser.",
        ],
        [ThoughtKind.FilmCrew] =
        [
            "A film crew took over half the site. I'm in the background of an advert now.",
        ],
        [ThoughtKind.Gig] =
        [
            "The live gig was the highlight of our year.",
        ],
        [ThoughtKind.GigNoise] =
        [
            "Some band played half the night. I've had quieter stays at an airport.",
        ],
        [ThoughtKind.Comped] =
        [
            "Our stay was complimentary, but my review is honest. Mostly.",
        ],
        [ThoughtKind.TooExpensive] =
        [
            "Prices are a crime. I've informed the police. And my mum.",
            "Bring a second mortgage for the snack bar."
        ],
        [ThoughtKind.PitchPricey] =
        [
            "Paid hotel prices for a patch of grass.",
            "Way too expensive for what is essentially a lawn."
        ],
        [ThoughtKind.PitchBargain] = ["Unbelievable value. I think they forgot to charge me properly."],
        [ThoughtKind.Litter] =
        [
            "Litter everywhere. I found a crisp packet from 2004.",
            "The litter has its own postcode now."
        ],
        [ThoughtKind.Muddy] = ["Mud. So much mud. Please build paths, I beg you."],
        [ThoughtKind.LovelyView] =
        [
            "Beautiful setting! Trees, flowers, and a very handsome hedge.",
            "The view from our pitch was postcard-perfect."
        ],
        [ThoughtKind.UglyView] =
        [
            "The scenery is mostly bins.",
            "Not one tree. I hugged a lamp post instead."
        ],
        [ThoughtKind.NoiseNight] =
        [
            "Impossible to sleep. It sounded like a jet engine fell in love with a drum kit.",
            "The nights were LOUD. My earplugs gave up."
        ],
        [ThoughtKind.Snoring] = ["Our neighbour snored like a walrus with a megaphone."],
        [ThoughtKind.SnobNeighbour] =
        [
            "Our neighbours were, frankly, peasants. Lovely peasants, but still."
        ],
        [ThoughtKind.NiceNeighbour] = ["Amazing neighbours. We're godparents to their caravan now."],
        [ThoughtKind.Bored] = ["Nothing to do. I learned to knit out of boredom. I don't even have wool."],
        [ThoughtKind.Playground] = ["The playground tired the kids out. Five stars for that alone."],
        [ThoughtKind.Pool] = ["The pool was the highlight. Mostly chlorine, but fabulous."],
        [ThoughtKind.Bar] = ["The bar is wonderful. I think I proposed to the bartender."],
        [ThoughtKind.Campfire] = ["Magical campfire evenings. I only lost one eyebrow."],
        [ThoughtKind.Boules] = ["The boules court is where friendships go to die. Loved it."],
        [ThoughtKind.Beach] =
        [
            "The beach is gorgeous. I'm still finding sand in my ears.",
            "Fabulous beach access, aggressive seagulls."
        ],
        [ThoughtKind.Surf] = ["Waves were gnarly, duuude. Like, totally tubular, man."],
        [ThoughtKind.Sunburn] = ["Came home looking like a boiled lobster. Worth it?"],
        [ThoughtKind.Fishing] = ["Fishing was peaceful. Caught nothing but inner peace."],
        [ThoughtKind.CaughtFish] = ["Caught the biggest fish of my life (4 cm). Unforgettable."],
        [ThoughtKind.Gary] = ["GARY IS REAL. I SAW HIM. Five stars for Gary."],
        [ThoughtKind.Racetrack] = ["Being next to the racetrack is heaven. Ears still ringing. Love it."],
        [ThoughtKind.Festival] = ["Danced at the festival until sunrise. Lost both shoes. 10/10."],
        [ThoughtKind.Hike] = ["Fantastic hiking. My legs are suing me."],
        [ThoughtKind.UfoSighting] = ["WE SAW A UFO. Management denies everything. Suspicious."],
        [ThoughtKind.Ufo] = ["The crop circles are fascinating. The aliens were a no-show."],
        [ThoughtKind.Rain] = ["It rained. Our tent became a paddling pool."],
        [ThoughtKind.Mascot] = ["The giant hedgehog mascot is a national treasure."],
        [ThoughtKind.MascotHate] =
        [
            "A costumed lunatic kept dancing at me. I'm considering legal action."
        ],
        [ThoughtKind.NoWifi] = ["No Wi-Fi. I had to look at nature. With my own eyes."],
        [ThoughtKind.Wifi] = ["Wi-Fi so good I didn't have to look at a single tree."],
        [ThoughtKind.HotelNice] = ["The hotel is a palace among tents. Tiny soaps!"],
        [ThoughtKind.BungalowNice] = ["Our bungalow was cosy and had a kettle. Bliss."],
        [ThoughtKind.CaravanReverse] = ["Reversing the caravan took longer than the stay."],
        [ThoughtKind.Broken] = ["Half the facilities were broken. The other half were dreaming of being broken."],
        [ThoughtKind.Closed] = ["Everything shuts early here. Plan your snacks like a military operation."],
        [ThoughtKind.Chat] = ["Met wonderful people. One of them is now my business partner. In what? Unclear."],
        [ThoughtKind.IceCream] =
        [
            "The ice cream stand is a national treasure. I had eleven.",
            "Ice cream every afternoon. My dentist will hear about this."
        ],
        [ThoughtKind.Croissant] = ["Fresh croissants every morning. I'd camp anywhere for that bakery."],
        [ThoughtKind.Coffee] = ["Actual good coffee at a campsite. I didn't believe it either."],
        [ThoughtKind.Bistro] =
        [
            "The bistro is better than restaurants in town. Jean-Marc is a legend.",
            "Fine dining in a field. Surreal and delicious."
        ],
        [ThoughtKind.VendingStuck] =
            ["The vending machine stole €4 from me. I've reported it to the authorities."],
        [ThoughtKind.SharedGrill] =
        [
            "The big communal grill is where the magic happens. Made twelve friends and ate their sausages."
        ],
        [ThoughtKind.NewShirt] =
            ["Bought the camp T-shirt. Wearing it right now. Will wear it to my wedding."],
        [ThoughtKind.Poncho] =
        [
            "It rained, but the camp shop sold me a poncho and saved my holiday."
        ],
        [ThoughtKind.Massage] =
        [
            "The massage hut should be a world heritage site.",
            "One massage and I forgot my own surname."
        ],
        [ThoughtKind.Sauna] =
        [
            "The sauna is glorious. Bring a towel and an open mind."
        ],
        [ThoughtKind.HotTub] =
        [
            "Evenings in the hot tub under the stars. Pure bliss (and gossip)."
        ],
        [ThoughtKind.Yoga] =
        [
            "Morning yoga on the deck set me up for a day of doing nothing at all."
        ],
        [ThoughtKind.Hammock] =
            ["I spent most of my holiday in a hammock. No regrets."],
        [ThoughtKind.MiniGolf] =
        [
            "The mini golf ended three family arguments and started four. Brilliant."
        ],
        [ThoughtKind.Tennis] =
        [
            "Decent tennis court. Disputed line calls are included free of charge."
        ],
        [ThoughtKind.Bouncy] =
        [
            "My kids lived on the bouncy castle. We barely saw them. Five stars."
        ],
        [ThoughtKind.Splash] =
        [
            "The splash pad saved us in the heatwave. The kids came back soggy and happy."
        ],
        [ThoughtKind.Arcade] =
        [
            "Rainy day? The arcade sorted us out. The claw machine is rigged though."
        ],
        [ThoughtKind.Cinema] =
        [
            "Films under the stars! Magical, apart from the moth."
        ],
        [ThoughtKind.PettingZoo] =
        [
            "The petting zoo is the best thing here. The pig is a genius."
        ],
        [ThoughtKind.Cycling] =
        [
            "Rented bikes and explored the countryside. Lovely, if hilly."
        ],
        [ThoughtKind.FirstAid] =
        [
            "The first aid nurse rescued my sunburnt shoulders. Angel in a cardigan."
        ],
        [ThoughtKind.Tunnel] =
            ["There's a tunnel under the road. A TUNNEL. This place is going places."],
        [ThoughtKind.FarSide] =
        [
            "Our pitch across the road was peaceful and green. Ask for the far side!"
        ]
    };

    /// <summary>Closing lines per band, worst to best.</summary>
    public static readonly string[][] Closers =
    {
        new[] { "Never again.", "I'm telling everyone.", "Even the mosquitoes left early.", "Burn it down and start again." },
        new[] { "Might return if bribed.", "Bring wellies and low expectations.", "Room for improvement. Lots of room. A field of room." },
        new[] { "Would maybe return.", "It was fine. I'm fine. Everything is fine.", "Not bad, not great, very camping." },
        new[] { "Will be back next year!", "Highly recommended.", "Great value, lovely staff, suspicious ducks." },
        new[] { "Booking again IMMEDIATELY.", "Tell nobody, I want it all to myself.", "Changed my life. Possibly my religion." }
    };
}
