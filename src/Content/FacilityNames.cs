/*
 * Turns stored facility names into display text and holds the pool of base names for each building
 * kind. Display first tries the whole name as a translation key. If that gives nothing different,
 * it splits off the last space-separated token. When that token is all digits or exactly "II", it
 * translates only the part before the space and re-attaches the suffix with its leading space. Any
 * other name comes back as it was. Pool maps each BuildKind to its candidate names, and Display
 * never reads it.
 */
using System.Collections.Generic;
using CampingManager.Sim;

namespace CampingManager.Content;

/// <summary>
/// Both members are static, and the dictionary is built once when the type is first used. Its
/// index-style initialiser assigns entries, so a repeated BuildKind key would replace the earlier
/// array instead of throwing. The readonly modifier stops the dictionary from being reassigned, but
/// its arrays and their elements can still be changed.
/// </summary>
public static class FacilityNames
{
    /// <summary>Display name for UI: localised unless in English mode.
    /// A trailing number or "II" suffix is kept while the base name is translated.
    /// English mode passes names through untranslated.</summary>
    public static string Display(string name)
    {
        // Null or empty input comes back unchanged, so a null name stays null and never reaches
        // Loc.T.
        if (string.IsNullOrEmpty(name) || Loc.English) return name;
        string direct = Loc.T(name);
        // A result that differs from the input counts as a translation of the full name. An equal
        // result counts as no translation and falls through to the suffix split.
        if (direct != name) return direct;
        // Only the final token is tested. The check sp > 0 rules out a name with no space (-1) and
        // a name whose only space is its first character (0), which would leave an empty base.
        int sp = name.LastIndexOf(' ');
        if (sp > 0)
        {
            string roman = name.Substring(sp + 1);
            // The flag starts true only for a non-empty token, so a name that ends in a space is
            // never treated as numbered.
            bool numeral = roman.Length > 0;
            // Any non-digit character clears the flag. char.IsDigit accepts any Unicode decimal
            // digit, not only ASCII 0-9.
            foreach (char c in roman) if (!char.IsDigit(c)) numeral = false;
            // Only all-digit tokens or exactly "II" qualify, so a token such as "III" reaches the
            // unchanged return. Trace for "Chip Happens 2": the whole-name lookup gives the same
            // string, sp is 12, and the token "2" is numeric. The result is Loc.T("Chip Happens")
            // + " 2", and the space comes from Substring(sp).
            if (numeral || roman == "II")
                return Loc.T(name.Substring(0, sp)) + name.Substring(sp);
        }
        // Reached when there is no usable space or the last token is neither numeric nor "II". The
        // name is then shown untranslated.
        return name;
    }

    /// <summary>Base display names per building kind, no roman numerals.</summary>
    public static readonly Dictionary<BuildKind, string[]> Pool = new()
    {
        [BuildKind.Toilets] = new[] { "The Throne Room", "Loo-ville", "Sir Flushalot's", "The Thinking Room", "The Porcelain Palace", "The Royal Flush", "Bog Standard" },
        [BuildKind.Showers] = new[] { "The Drizzle Dome", "Cold Fusion Showers", "The Rinse Cycle", "Shower Power", "Lather Land", "Hot Water (Sometimes)" },
        [BuildKind.SnackBar] = new[] { "The Deep Fried Dream", "Chip Happens", "Sausage Sanctuary", "The Soggy Bun", "Bun Intended", "The Greasy Spoon", "The Crispy Corner" },
        [BuildKind.Bar] = new[] { "The Soggy Otter", "The Tipsy Tent Peg", "Bar Humbug", "The Drunken Duck", "Ale Caesar", "The Leaky Awning", "Brew Lagoon" },
        [BuildKind.MiniMarket] = new[] { "Mini-Market of Mild Disappointment", "Everything But The Tent Peg", "Shop Till You Flop", "Snacks & Regrets", "The Last Sausage" },
        [BuildKind.Playground] = new[] { "Chaos Corner", "The Sugar Rush Zone", "Toddler Arena", "Fort Exhaustion" },
        [BuildKind.Pool] = new[] { "The Plaster Lagoon", "The Chlorine Lagoon", "Big Blue Bathtub", "Lake Chlorinia" },
        [BuildKind.Campfire] = new[] { "The Marshmallow Pit", "Eyebrow Remover 3000", "Ye Olde Fire", "Smoke Signals" },
        [BuildKind.PicnicArea] = new[] { "Ant Buffet", "Sandwich Junction", "Crumbs Corner" },
        [BuildKind.Boules] = new[] { "Court of Grudges", "The Petanque Arena", "Boules Paradise", "Ball Park Figure" },
        [BuildKind.Stage] = new[] { "The Grand Stage of Mild Talent", "The Talent-ish Shack", "The Applause Zone" },
        [BuildKind.Reception] = new[] { "Reception" },
        [BuildKind.WifiMast] = new[] { "Wi-Fi Mast (Password: password)", "The Signal Tower of Hope", "Bars Galore Antenna" },
        [BuildKind.Hotel] = new[] { "Hotel Belle Vue", "The Grand Bungalow Hotel", "Hotel Splendide (2 Stars)", "The Grand Pitch Palace" },
        [BuildKind.Fountain] = new[] { "The Fountain of Mild Youth", "Wishing Well (Coins Not Refunded)", "The Splashy Statue" },
        [BuildKind.IceCreamStand] = new[] { "The Brain Freeze", "The Melty Moment", "Cone Zone", "Sprinkle Junction" },
        [BuildKind.Bakery] = new[] { "The Rising Sun Bakery", "Crumbs & Co.", "The Flaky Croissant", "The Daily Bread", "Bun in the Oven" },
        [BuildKind.CoffeeCart] = new[] { "The Daily Grind", "Bean There", "Wide Awake Wagon", "Brew-tiful", "The Sleepy Bean" },
        [BuildKind.Bistro] = new[] { "Chez Gravel", "Le Petit Pitch", "The Fancy Fork", "Bistro Bellyful", "Trattoria Tarpaulin" },
        [BuildKind.VendingMachine] = new[] { "The Coin Muncher", "Can-Do Machine", "The Fizz Box", "Old Rattly" },
        [BuildKind.BbqGrill] = new[] { "The Sausage Summit", "Grill Thrills", "The Char Bar", "The Sizzle Circle" },
        [BuildKind.ClothingStand] = new[] { "Threads & Tents", "The Poncho Palace", "Camp Couture", "Socks & Sandals Boutique" },
        [BuildKind.MassageHut] = new[] { "The Knead Hut", "Rub-a-Dub Hut", "Knot Today", "The Kneady Place" },
        [BuildKind.Sauna] = new[] { "The Steam Shed", "Steamy Hollow", "The Toasty Hut", "The Simmer Shed" },
        [BuildKind.HotTub] = new[] { "The Bubble Trouble", "The Human Soup", "The Bubble Bath", "The Gossip Pot" },
        [BuildKind.YogaDeck] = new[] { "Downward Dog Deck", "The Stretchy Platform", "Zen Den", "Namaste Here" },
        [BuildKind.HammockGrove] = new[] { "The Lazy Hollow", "Swing Low Grove", "Snooze Corner", "The Dozy Glade" },
        [BuildKind.MiniGolf] = new[] { "Putter Paradise", "The Windmill of Doom", "Crazy Golf Gulch", "Hole-in-Fun" },
        [BuildKind.TennisCourt] = new[] { "Main Court(ish)", "The Grunt Arena", "Love-All Court", "The Net Result" },
        [BuildKind.BouncyCastle] = new[] { "Castle Boing", "Fort Bounce-a-Lot", "The Wobbly Keep", "Bounce Palace" },
        [BuildKind.SplashPad] = new[] { "The Soaking Zone", "Drench Corner", "Puddle Paradise", "The Squirt Spot" },
        [BuildKind.Arcade] = new[] { "Pixel Palace", "The Coin Pit", "Rainy Day Arcade", "The Joystick Junction" },
        [BuildKind.Cinema] = new[] { "Starlight Screen", "The Moth Magnet", "The Flickering Field", "Deckchair Picturehouse" },
        [BuildKind.PettingZoo] = new[] { "The Nibbling Paddock", "The Fluffy Farm", "Old MacCamping's", "Baa-gain Barn" },
        [BuildKind.BikeRental] = new[] { "Saddle Sore Bikes", "Pedal Pushers", "The Rusty Chain", "Wobbly Wheels" },
        [BuildKind.Laundrette] = new[] { "The Spin Cycle", "The Lost Sock Laundrette", "Suds & Duds", "Wash & Grumble" },
        [BuildKind.FirstAid] = new[] { "The Plaster Cast", "Nurse Nancy's", "The After-Sun Station", "Patch-Up Post" },
        [BuildKind.Recycling] = new[] { "Bottle Bank", "The Can Can", "Rubbish Romance" },
        [BuildKind.NightWatch] = new[] { "The Shush Booth", "Torch Tower", "Night Owl Post" },
        [BuildKind.BoffinShed] = new[] { "The Eureka Shed", "Lab of Minor Explosions", "The Thinking Hut", "Boffin HQ" },
        [BuildKind.Underpass] = new[] { "The Mole Hole", "Under-the-Road Tunnel", "The Long Burrow", "Burrow Road", "The Echo Tube" },
        [BuildKind.DuckPond] = new[] { "Duckingham Pond", "The Quackery", "Lake Puddle", "Mallard Manor" }
    };
}
