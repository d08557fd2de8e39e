/*
 * Fixed name pools for people and mascots: guest given and family names, separate given names for
 * children, hometowns, staff given names, three nickname sets for cleaning, handyman and security
 * staff, and mascot names. All of them are static readonly arrays with no logic. How the entries
 * are combined is not decided here.
 */
namespace CampingManager.Content;

/// <summary>
/// readonly only keeps each array reference fixed. An element could still be overwritten at run
/// time, and every reader would then see the change.
/// </summary>
public static class Names
{
    /// <summary>
    /// Adult given names. One name here also appears in Kids, so a child and an adult can share a
    /// first name.
    /// </summary>
    public static readonly string[] First = {
        "Gerald","Brenda","Kevin","Sigrid","Dolores","Bartholomew","Yvonne","Rupert","Chantal","Dieter",
        "Bjorn","Agnes","Nigel","Fifi","Horst","Ingrid","Klaus","Marge","Doris","Trevor","Moira","Pascal",
        "Jean-Claude","Mildred","Wilbur","Sven","Ursula","Clive","Beryl","Rex","Tiffany","Duane",
        "Gunther","Priscilla","Barry","Gladys","Vernon","Petunia","Ziggy","Moonbeam","Skye","River",
        "Chad","Brad","Kayleigh","Jaxon","Svetlana","Mateo","Aiko","Ravi","Amara","Kofi","Lars","Elodie",
        "Giuseppe","Pilar","Hamish","Brunhilde","Derek","Sabine","Wolfgang","Ethel","Norbert","Cosima",
        "Dwayne","Mabel","Fergus","Imelda","Thaddeus","Wanda","Lionel","Precious","Cuthbert","Esmeralda",
        "Rodney","Ottoline","Desmond","Bunty","Archibald","Kimberly","Hugo","Lucinda","Ignatius","Zelda",
        "Mortimer","Delphine","Boris","Yolanda","Spencer","Henrietta","Florian","Beatrix","Godfrey",
        "Jacqueline","Ulrich","Rosalind","Tobias","Gwendolyn","Alfonso","Pippa"
    };
    public static readonly string[] Kids = {
        "Tyler","Mabel","Rocket","Junior","Peaches","Apple","Bluebell","Kai","Nugget","Tilly","Max",
        "Luna","Ollie","Wren","Jasper","Poppy","Finn","Daisy","Arlo","Bean","Sprout","Rufus","Clementine",
        "Bodhi","Mo","Lulu","Zeke","Ivy","Titus","Pebble"
    };
    /// <summary>
    /// Family names. Some contain spaces or particles, e.g. "Van der Snorre", so splitting a full
    /// name on its last space would not recover the family name.
    /// </summary>
    public static readonly string[] Last = {
        "Puddlesworth","Fizzlewick","Van der Snorre","Grumbleton","Bottomley","McSausage","Wobblebottom",
        "Featherstonehaugh","Picklebottom","Snodgrass","Crumpet","Huffington-Puff","Von Tentenstein",
        "Le Grill","Dumpling","Higginbottom","Thistlewaite","Butterworth","Ramsbottom","Kettle",
        "Noodleman","Schnitzel","Pfannkuchen","Bogswaddle","Mudd","Sprocket","Cobbleshanks","Wigglesworth",
        "Fumblethorpe","Sockington","Bratwurst","De la Baguette","Snoozeberg","Marmalade","Gnomeford",
        "Quibble","Crabtree","Honeybun","Pumpernickel","Waffleton","Grubb","Muffintop","Tumbleweed",
        "Overcooke","Lumpkin","Scrimshaw","Fiddlesticks","Banterbury","Doublechin","Pottinger","Spatula",
        "Frinkle","Gherkin","Moussaka"
    };

    public static readonly string[] Hometowns = {
        "Lower Snoring","Bad Kartoffelheim","Little Puddleby","Wobbleton-on-Sea","Saint-Glinglin-les-Bains",
        "Grumbleford","Muddlecombe","Kleinschnitzel","Villeneuve-sur-Fromage","Sockholm","Snorington",
        "Puddingham","Gnomesville","Beigeford","Lake Doubtful","Mount Pleasant-Enough","Little Wiffling",
        "Great Kerfuffle","Upper Soggington","Nether Dribble","Bratwurstburg","Drizzleton","Castle Meh",
        "Port Mediocre","Tiddlywink Parva","East Nowhere","West Nowhere (the nice part)","Crumbleigh",
        "Bunfight","Saint-Croissant","Fondueville","Bleakmoor-on-Sulk","Hopsworth","Gherkinwick"
    };

    /// <summary>
    /// Twenty given names used for staff, kept apart from First.
    /// </summary>
    public static readonly string[] StaffFirst = {
        "Brian","Doreen","Dave","Sharon","Steve","Pam","Gary","Linda","Terry","Maureen","Keith","Janice",
        "Colin","Bev","Ron","Sue","Dennis","Tracey","Mick","Carol"
    };
    /// <summary>
    /// Each of the three nickname arrays holds seven entries.
    /// </summary>
    public static readonly string[] CleanerNick = { "The Mop", "Sparkle", "Bleach Boss", "Squeegee", "The Scrubinator", "Shiny", "Grime Reaper" };
    /// <summary>
    /// This array holds "Spirit Level" without quotes. Renamed.Fix writes the quoted form "'Spirit
    /// Level'", and it only rewrites the quoted text "'Hammer Time'".
    /// </summary>
    public static readonly string[] HandyNick = { "Duct Tape", "Two Screws", "The Wrench", "Fixit", "Spirit Level", "Spanner", "Plunger" };
    public static readonly string[] SecurityNick = { "Big", "The Wall", "Whistle", "Eagle Eye", "Shush", "Torchlight", "No Nonsense" };
    /// <summary>
    /// Six mascot names. "Tarquin the Tent" is what Renamed.Fix produces from "Tony the Tent", so
    /// stored text with the old name shows as this one.
    /// </summary>
    public static readonly string[] Mascots = { "Kevin the Hedgehog", "Sergeant Sausage", "Doris the Duck", "Captain Campfire", "Tarquin the Tent", "Mr. Marshmallow" };
}
