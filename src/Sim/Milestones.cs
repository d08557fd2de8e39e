/*
 * Defines the camp's cash-paying goals and fills a global list of them the first time the
 * Milestones class is touched. Each Add or AddOn call builds one MilestoneTrack: a function that
 * reads a live figure from the World, an optional formatter, and an optional map test, plus a
 * ladder of Milestone rungs, each with a target, a reward and three strings. Every rung keeps a
 * link back to its track, so Milestone.Applies and MilestoneTrack.Progress both work from the
 * track's delegates. Tracks and All grow in the order the static constructor declares them, and
 * nothing changes them after that.
 */
namespace CampingManager.Sim;

/// <summary>
/// The camp's own achievements, in the game's voice.
///
/// A value watches something and steps up through targets - one track, several
/// rungs. A toggle notices something happening once. Each rung is worth money,
/// paid into the account as an incident; that is what a target is FOR. There are
/// no trophies here. A target with nothing under it is just a number on a screen.
/// </summary>
public sealed class Milestone
{
    /// <summary>
    /// The owning track, set by AddOn when the rung is created; Applies and any reading of the live
    /// figure go through it.
    /// </summary>
    public MilestoneTrack Track = null!;
    public string Id = null!;
    /// <summary>
    /// The rung's threshold on the same scale as the track's Value: a count for guests, 3.5 for a
    /// star rating, 72 for a happiness percentage, or 1 for a one-off toggle that reads 0 or 1.
    /// </summary>
    public float Target;
    /// <summary>
    /// Whole money units; guests-1 carries 200 and total-5m carries 60,000.
    /// </summary>
    public int Reward;
    /// <summary>
    /// Name is the goal's title, Text the instruction shown under it, and Payer the line about who
    /// sends the money.
    /// </summary>
    public string Name = null!;
    public string Text = null!;
    public string Payer = null!;

    // Whether it can be reached on this map.
    public bool Applies(World w) => Track.Applies == null || Track.Applies(w, Target);
}

/// <summary>A climb up a number, up through its rungs.</summary>
public sealed class MilestoneTrack
{
    /// <summary>The heading it is grouped under on the Goals sheet.</summary>
    public string Group = null!;
    /// <summary>
    /// Rungs in the order they were listed in the Add call that built the track; AddOn appends each
    /// one here and to Milestones.All.
    /// </summary>
    public readonly List<Milestone> Steps = new();
    /// <summary>
    /// Called with the current world whenever the figure is needed. Toggle tracks return 1 once the
    /// thing has happened and 0 before that.
    /// </summary>
    public Func<World, float> Value = null!;
    /// <summary>How a position is written, the way the numbers are written in HUD.cs.</summary>
    public Func<float, string>? Format;
    /// <summary>Whether this map has the thing being measured at all.</summary>
    public Func<World, float, bool>? Applies;

    /// <summary>The live figure against the next rung, for the Goals sheet. Reading this touches
    /// nothing: it is the same number every frame the panel is open.</summary>
    public string Progress(World w, float target) =>
        Format != null ? Format(Value(w)) + " / " + Format(target) : Loc.T("Not yet");
}

/// <summary>
/// Every track and rung is built in the static constructor, so the lists are full before any member
/// is first read, and they are never rebuilt.
/// </summary>
public static class Milestones
{
    // The Goals sheet's headings, in the order it lists them. A track's Group is one of these, so a new
    // track reaches the sheet from where it is declared, the way a science reaches the Sciences sheet.
    public static readonly string[] Groups =
    {
        "Guests", "Reputation", "Money", "The camp",
        "Science and staff", "Staying open", "Happenings"
    };

    /// <summary>
    /// One entry per Add or AddOn call, in declaration order.
    /// </summary>
    public static readonly List<MilestoneTrack> Tracks = new();
    /// <summary>
    /// Every rung of every track flattened into one list, track by track, each track's rungs in
    /// their listed order.
    /// </summary>
    public static readonly List<Milestone> All = new();

    // A crowd small enough to call nobody happy, so a happiness track does not reward 0% == 0%.
    private const int HappyCrowd = 30;

    /// <summary>
    /// Group separators and no decimals: 20000 reads "20,000" under a culture that groups with
    /// commas.
    /// </summary>
    private static string Count(float v) => $"{v:#,0}";
    private static string Euros(float v) => Core.MathUtil.Money(v);
    /// <summary>
    /// Two decimals and a star: a rating of 3.5 reads "3.50★".
    /// </summary>
    private static string Stars(float v) => $"{v:0.00}★";
    /// <summary>
    /// The figure is shown as it stands, without multiplying by 100, so the happiness value must
    /// already be on a 0–100 scale; 0.72 would round to "1%".
    /// </summary>
    private static string Percent(float v) => $"{v:0}%";

    /// <summary>
    /// The order of these calls fixes the order of Tracks and All. Tracks built with a null format
    /// show the Progress fallback text rather than a figure.
    /// </summary>
    static Milestones()
    {
        // -- Visitors.

        Add("Guests",
            w => w.Stats.GuestsWelcomed, Count,
            ("guests-1", 1, 200, "Open for Business", "Welcome your first guests",
                "The tourist board sends a small grant and a leaflet about geese."),
            ("guests-50", 50, 400, "Word Gets Around", "Welcome 50 guests",
                "The parish newsletter called you 'a field' and paid for the privilege."),
            ("guests-250", 250, 1200, "Regulars Forming", "Welcome 250 guests",
                "The flip-flop wholesaler would like to thank you personally."),
            ("guests-1000", 1000, 4000, "Four Figures of Flip-Flops", "Welcome 1,000 guests",
                "The regional board of tourism has run out of plums and sent cash instead."),
            ("guests-5000", 5000, 15000, "A Small Town in Anoraks", "Welcome 5,000 guests",
                "The council now counts you as a settlement. There's a grant for that."),
            ("guests-20000", 20000, 40000, "More Anoraks than the Capital", "Welcome 20,000 guests",
                "The national statistics office paid you to stop skewing the figures."));

        // PeakGuests is the highest headcount recorded, so these rungs measure the best moment,
        // not the crowd present now.
        Add("Guests",
            w => w.Stats.PeakGuests, Count,
            ("peak-25", 25, 300, "Getting Cosy", "Have 25 guests on site at once",
                "The sausage supplier sends a thank-you and a slightly warm envelope."),
            ("peak-50", 50, 1000, "Elbow Room Only", "Have 50 guests on site at once",
                "A queue consultant paid to come and look at your toilets."),
            ("peak-100", 100, 3000, "No Vacancies", "Have 100 guests on site at once",
                "The sign company pays you to keep using the word 'full'."),
            ("peak-200", 200, 10000, "Queue for the Queue", "Have 200 guests on site at once",
                "A university paid to study your shower block. They wore masks."),
            ("peak-400", 400, 25000, "Its Own Postcode", "Have 400 guests on site at once",
                "The post office has given you a postcode and a cheque for the inconvenience."));

        // -- Contentment: only in a crowd, so an empty camp cannot stand at 100%.

        Add("Guests",
            w => w.GuestsOnSite >= HappyCrowd ? w.AverageHappiness : 0, Percent,
            ("happy-72", 72, 750, "Not Complaining", "Average happiness of 72% with 30+ guests on site",
                "The complaints department has been reassigned to the bins. Savings: considerable."),
            ("happy-78", 78, 2500, "Actually Smiling", "Average happiness of 78% with 30+ guests on site",
                "A wellness magazine paid to photograph someone enjoying a shower."),
            ("happy-85", 85, 6000, "Suspiciously Content", "Average happiness of 85% with 30+ guests on site",
                "Inspectors tested the water, found nothing and paid you for the sample."));

        // -- Standing.

        Add("Reputation",
            w => w.Reviews.Count, Count,
            ("reviews-1", 1, 200, "Somebody Wrote In", "Get your first review on Pitch & Moan",
                "Pitch & Moan pays a small fee for every new source of grievance."),
            ("reviews-25", 25, 750, "Worth Moaning About", "Get 25 reviews",
                "A local radio show has bought the rights to the bits about your drains."),
            ("reviews-100", 100, 2500, "Frequently Moaned", "Get 100 reviews",
                "Pitch & Moan made you a Featured Grievance. It comes with a cheque."),
            ("reviews-500", 500, 8000, "Required Reading", "Get 500 reviews",
                "The collected reviews are out in paperback. Your royalties have arrived."));

        // Below 10 reviews the value is 0, so no rung can be met yet: nine five-star reviews still
        // read 0, and the tenth review switches the real rating on.
        Add("Reputation",
            w => w.Reviews.Count >= 10 ? w.Reviews.Rating : 0, Stars,
            ("rating-35", 3.5f, 750, "Pleasantly Adequate", "Reach a 3.5★ rating (10+ reviews)",
                "The tourist board has upgraded you from 'fine' to 'fine, thanks'."),
            ("rating-40", 4f, 3000, "Highly Moaned", "Reach a 4.0★ rating (10+ reviews)",
                "A guidebook paid to print your name. They spelled it almost correctly."),
            ("rating-45", 4.5f, 10000, "Alarmingly Well Reviewed", "Reach a 4.5★ rating (10+ reviews)",
                "The tourism minister sent a prize, and an auditor to check the reviews are real."));

        // A toggle: a single five-star review anywhere in the list is enough, and the value stays
        // 1 for as long as that review is kept.
        Add("Reputation",
            w => w.Reviews.All.Exists(r => r.Stars == 5) ? 1 : 0, null,
            ("five-star", 1, 300, "Five Whole Stars", "Get a five-star review",
                "Someone was completely happy. Pitch & Moan is investigating, and paid a bounty."));

        // -- Money.

        Add("Money",
            w => w.Eco.BestDayProfit, null,
            ("black", 1, 400, "In the Black", "Finish a day in profit, building costs and all",
                "The bank is delighted, and refunds a fee it admits it invented."));

        // The best single day seen so far, so a later weak day cannot undo these rungs.
        Add("Money",
            w => w.Eco.BestDayTakings, Euros,
            ("day-1000", 1000, 400, "Till Goes Ding", "Take €1,000 in a single day",
                "The card machine company sends a bonus. The machine is still broken."),
            ("day-2500", 2500, 1000, "Till Goes Ding Twice", "Take €2,500 in a single day",
                "The ice supplier wants you as a reference, and is paying for it."),
            ("day-5000", 5000, 3000, "Sore Till Finger", "Take €5,000 in a single day",
                "The Chamber of Commerce gave you a rosette with money in it."),
            ("day-10000", 10000, 8000, "The Till Needs a Lie Down", "Take €10,000 in a single day",
                "The bank's night safe is full. They paid you to stop for a bit."),
            ("day-25000", 25000, 15000, "The Till Has Left the Building", "Take €25,000 in a single day",
                "A cash-in-transit firm now parks here permanently. They pay for the pitch."));

        // A running total of takings; unlike the daily track above, this value only grows while
        // takings come in.
        Add("Money",
            w => w.Eco.TotalTakings, Euros,
            ("total-25k", 25_000, 1_000, "Proper Business", "Take €25,000 in total",
                "The tax office accidentally sent a rebate. Do not mention it."),
            ("total-100k", 100_000, 3_000, "Six Figures of Damp", "Take €100,000 in total",
                "Your accountant retired early, and left you part of the fee."),
            ("total-500k", 500_000, 12_000, "Half a Million in Small Change", "Take €500,000 in total",
                "The coin-counting people want you on their calendar. The fee is generous."),
            ("total-1m", 1_000_000, 25_000, "Seven Figures, One Field", "Take €1,000,000 in total",
                "The Guild of Field Owners has named you Field Owner of the Year."),
            ("total-5m", 5_000_000, 60_000, "Tycoon in Wellies", "Take €5,000,000 in total",
                "A business magazine put you on the cover, holding a mallet. They paid for the mallet."));

        // Reads the camp's current valuation, so unlike the best-day and total tracks this figure
        // can also fall.
        Add("Money",
            w => w.CampValue, Euros,
            ("value-1m", 1_000_000, 25_000, "Landed Gentry", "Reach a camp value of €1,000,000",
                "An investor offered to buy you out. You kept the deposit."),
            ("value-3m", 3_000_000, 50_000, "Visible on the Stock Exchange", "Reach a camp value of €3,000,000",
                "A pension fund bought one deckchair's worth of shares. For rather a lot."));

        // -- What stands on it.

        Add("The camp",
            w => w.CountUnits(false), Count,
            ("units-10", 10, 400, "Room for a Few", "Build 10 pitches or rooms",
                "The guy-rope salesman sends his regards, and a commission."),
            ("units-25", 25, 1_200, "Room for Some More", "Build 25 pitches or rooms",
                "The mallet manufacturer has named a mallet after you."),
            ("units-50", 50, 3_000, "Rows and Rows", "Build 50 pitches or rooms",
                "The groundsmen's union paid for a strongly worded study of your grass."),
            ("units-100", 100, 8_000, "Visible from Space", "Build 100 pitches or rooms",
                "A mapping company paid you to redraw the area."),
            ("units-200", 200, 20_000, "A City of Canvas", "Build 200 pitches or rooms",
                "The census people gave up counting and paid you to do it instead."));

        // Counts only plots bought since the start of the game; see LandBought for how the
        // starting plots are taken off.
        Add("The camp",
            LandBought, Count,
            ("land-3", 3, 600, "Expanding Horizons", "Buy 3 plots of land",
                "The land registry sends a small rebate and a very long form."),
            ("land-10", 10, 2500, "Local Landowner", "Buy 10 plots of land",
                "The farmers' co-op paid you to stop outbidding them."),
            ("land-25", 25, 8000, "Duke of Mud", "Buy 25 plots of land",
                "The county wants to name a roundabout after you. The naming fee goes your way."),
            ("land-60", 60, 20000, "Baron of the Bog", "Buy 60 plots of land",
                "The neighbouring farmers clubbed together and paid you to leave them one field."),
            ("land-150", 150, 45000, "It's All Yours Now", "Buy 150 plots of land",
                "The map-makers simply wrote your name across the whole page. Royalties enclosed."));

        // The map test receives each rung's own target, so rungs are judged one by one: on a map
        // with 3 features, access-1 to access-3 apply and access-5 does not.
        AddOn(
            (w, target) => w.Features.Count >= target, "The camp",
            AttractionsOpen, Count,
            ("access-1", 1, 800, "A View of Something", "Buy access to an attraction",
                "The attraction's owners send a welcome bonus. And a map, in case you're lost."),
            ("access-2", 2, 2000, "Two Things to Do", "Buy access to 2 attractions",
                "A tour operator paid to put you in a brochure, next to a photo of a duck."),
            ("access-3", 3, 3500, "Spoilt for Choice", "Buy access to 3 attractions",
                "The local bus company thanks you for all the confused passengers."),
            ("access-5", 5, 6000, "All Roads Lead Here", "Buy access to 5 attractions",
                "The regional planners paid you to explain how you did that."));

        // Any bungalow count of 1 or more meets this rung, since its target is 1; with a null
        // format the sheet shows the fallback text, not the count.
        Add("The camp",
            w => w.CountOf(BuildKind.Bungalow), null,
            ("bungalow", 1, 800, "Bricks and Mortar", "Build a bungalow",
                "The building society offers its congratulations, and a cashback."));

        Add("The camp",
            w => w.CountOf(BuildKind.Pool), null,
            ("pool", 1, 1500, "Making a Splash", "Build a swimming pool",
                "The chlorine people are thrilled, and have sent a discount in cash."));

        Add("The camp",
            w => w.CountOf(BuildKind.Underpass), null,
            ("underpass", 1, 4000, "The Council Noticed", "Dig a road underpass",
                "The council fined you, then lost the paperwork and paid it back with interest."));

        Add("The camp",
            w => w.CountOf(BuildKind.Hotel), null,
            ("hotel", 1, 5000, "Technically Not Camping", "Build the hotel",
                "The Hoteliers' Association paid you a joining bonus. They don't know about the goat."));

        // -- Staff and science.

        Add("Science and staff",
            w => w.Research.Known.Count, Count,
            ("science-3", 3, 400, "Asking Questions", "Research 3 sciences",
                "A small grant has arrived for 'pointing at things'."),
            ("science-10", 10, 2500, "Peer Reviewed", "Research 10 sciences",
                "The Journal of Outdoor Toilets paid for the rights to your findings."),
            ("science-20", 20, 6000, "Mildly Alarming Progress", "Research 20 sciences",
                "A ministry paid for a briefing, then asked you to speak more quietly."),
            ("science-30", 30, 9000, "Should Anyone Be Doing This?", "Research 30 sciences",
                "An ethics committee paid a consultation fee and left by the window."),
            ("science-all", Sciences.All.Count, 12_000, "Nothing Left to Learn", "Research every science",
                "Your boffins have won an obscure prize. They're already arguing about it."));

        // Counts different kinds of ride, not copies of the same ride: three of one ride plus one
        // of another reads 2.
        Add("The camp",
            w => KindsBuilt(w, d => d.Ride != null), Count,
            ("rides-1", 1, 600, "Roll Up, Roll Up", "Build a ride",
                "The ticket-roll supplier sends a starter bonus and four miles of tickets."),
            ("rides-4", 4, 3000, "All the Fun of the Fair", "Build 4 different rides",
                "The showmen's guild paid a joining fee on your behalf. Nobody knows why."),
            ("rides-8", 8, 9000, "Thrill Capital", "Build 8 different rides",
                "A theme park magazine paid for a centre spread of your trampoline."));

        // The same distinct-kind count, using the catalog entries that have a Kind and a Kiosk.
        Add("The camp",
            w => KindsBuilt(w, d => d.Kiosk != null), Count,
            ("stalls-2", 2, 500, "Something on a Stick", "Build 2 different food stalls",
                "The napkin people send their compliments, and a cheque."),
            ("stalls-4", 4, 2500, "Street Food Quarter", "Build all 4 food stalls",
                "A food critic paid for a second helping. Then a third."));

        // The three counts are added, so any mix reaches the target: 2 turbines, 1 solar array and
        // 2 hive sets makes 5.
        Add("The camp",
            w => w.CountOf(BuildKind.WindTurbine) + w.CountOf(BuildKind.SolarPanels) + w.CountOf(BuildKind.Beehives), Count,
            ("green-5", 5, 2000, "Off the Grid (Mostly)", "Own 5 wind turbines, solar arrays or beehives",
                "The energy company paid you to stop sending them power on Sundays."));

        // A running teleport count, so a single track covers both the first zap and the 500th.
        Add("Happenings",
            w => w.TeleportsTotal, Count,
            ("zap-1", 1, 500, "Mostly in One Piece", "Teleport somebody",
                "The insurers paid a premium NOT to hear the details."),
            ("zap-500", 500, 4000, "Frequent Fizzer", "Teleport 500 times",
                "A shoe company paid for research into where all the left socks went."));

        // -- The odd things that happen here.

        Add("Happenings",
            w => w.HasHappened("landing") ? 1 : 0, null,
            ("landing", 1, 1500, "They Parked Politely", "Have something land on the UFO Landing Pad",
                "The visitors left a tip in a currency the bank had to look up. It was worth a lot."));

        Add("Happenings",
            w => w.CountOf(BuildKind.InflatableDuck) > 0 && w.CountOf(BuildKind.FounderStatue) > 0 ? 1 : 0, null,
            ("taste", 1, 750, "No Accounting for Taste", "Own a giant duck and a statue of yourself",
                "An art collective paid to study the place. They called it 'brave'."));

        // -- House rules and staff.

        Add("Science and staff",
            w => w.PolicySet.Count, Count,
            ("rules-3", 3, 600, "Rules Are Rules", "Have 3 house rules in force at once",
                "The sign-writer paid you a loyalty bonus."));

        // Sums the jobs of whoever is employed now, so dismissing staff can lower this figure.
        Add("Science and staff",
            StaffJobs, Count,
            ("jobs-100", 100, 300, "Many Hands", "Your current staff finish 100 jobs",
                "The mop supplier pays a small bonus for every mop destroyed."),
            ("jobs-1000", 1000, 1500, "Union Rep Impressed", "Your current staff finish 1,000 jobs",
                "The training board has paid you to stop sending them feedback."),
            ("jobs-5000", 5000, 5000, "Employer of the Decade", "Your current staff finish 5,000 jobs",
                "The job centre has made you its poster, and pays for the use of your face."));

        // -- Time served.

        Add("Staying open",
            w => w.Clock.Day - 1, Count,
            ("days-7", 7, 750, "One Week, No Arrests", "Stay open for 7 days",
                "The insurance company is as surprised as anyone, and sent a no-claims bonus."),
            ("days-30", 30, 3000, "Still Here After a Month", "Stay open for 30 days",
                "The local paper paid for your story. It's mostly about the drains."),
            ("days-100", 100, 10000, "Day 100 and Still Damp", "Stay open for 100 days",
                "The weather service paid for your rainfall records."),
            ("days-365", 365, 25000, "A Whole Year of Damp", "Stay open for 365 days",
                "The Campsite Heritage Society has listed your oldest tent peg."));

        // -- Things that only happen somewhere in particular. These only apply on a map that has
        //    the feature they hang on.

        AddOn(Has(FeatureKind.Lake),
              "Happenings",
              w => w.HasHappened("gary") ? 1 : 0, null,
              ("gary", 1, 500, "Gary Sighted", "See Gary, the legendary carp",
                  "The angling club pays for exclusive rights to the rumour."));

        // Has ignores the target, so on a map without crop circles this single rung is left out
        // altogether.
        AddOn(Has(FeatureKind.CropCircles),
              "Happenings",
              w => w.HasHappened("ufo") ? 1 : 0, null,
              ("ufo", 1, 500, "Something Hovered", "See strange lights over the crop circles",
                  "A very serious man in a very long coat paid you to forget it."));

        // Available on every map, because Add passes no map test.
        Add("Happenings",
            w => w.HasHappened("goat") ? 1 : 0, null,
            ("goat", 1, 200, "The Goat Incident", "Have a goat wander in",
                "The goat's owner has sent an apology, in cash. Nobody knows who the owner is."));

        Add("Happenings",
            w => w.HasHappened("spotless") ? 1 : 0, null,
            ("spotless", 1, 750, "Spotless", "Win the hygiene inspector's Spotless Loo award",
                "The toilet paper supplier sends a sponsorship deal. Two-ply."));

        // -- Running the camp as a business, a report card at a time.

        Add("Staying open",
            w => w.SeasonReports.Count, Count,
            ("seasons-1", 1, 400, "First Report Card", "Finish your first season",
                "The tourist board pays for your report card to be laminated."),
            ("seasons-4", 4, 2500, "A Year in Wellies", "Finish four seasons",
                "The almanac people bought your weather notes. All of them say 'damp'."));

        // Compares the grade text exactly, so only a report whose grade is the string "A" counts;
        // any other text does not.
        Add("Reputation",
            w => w.SeasonReports.Exists(r => r.Grade == "A") ? 1 : 0, null,
            ("grade-a", 1, 1500, "Top of the Class", "Get an A on a season's report card",
                "The tourist board has framed your report card and sent the frame bill to itself."));

        // -- Delivering a group: a coach whose passengers are all through the gate and all on a pitch or in a room.

        Add("Happenings",
            w => w.BookingsDelivered, Count,
            ("bookings-1", 1, 500, "Group Hug", "Deliver a group booking: everything ready, everyone pitched",
                "The coach company sends a tip and a slightly sticky thank-you card."),
            ("bookings-5", 5, 2000, "Group Bookings Welcome", "Deliver 5 group bookings",
                "A travel agent pays to put you in their brochure, between a castle and a goat farm."));

        // -- Somebody famous came.

        Add("Happenings",
            w => w.HasHappened("celeb") ? 1 : 0, null,
            ("celeb", 1, 1000, "Brush with Fame", "Host a minor celebrity",
                "A gossip page paid for a blurry photo of them holding a sausage."));
    }

    // How many different kinds of build of a given trade are on the field.
    // A ride or a food stall counts once however many times you've built it.
    private static float KindsBuilt(World w, Func<BuildDef, bool> test)
    {
        // Walks the whole build catalog and counts each entry that passes the trade test and has
        // at least one copy standing.
        int n = 0;
        foreach (var d in BuildCatalog.All)
            if (test(d) && w.CountOf(d.Kind) > 0) n++;
        return n;
    }

    // Bought land, not what the map gave you to start with.
    private static float LandBought(World w)
    {
        // Counts every parcel now marked Owned, whether it came with the map or was bought.
        int owned = 0;
        foreach (var p in w.Parcel)
            if (p == ParcelState.Owned) owned++;
        // Starting parcels are taken off the owned total: 12 owned on a map that began with 4
        // reads 8 bought.
        return owned - w.Map.StartParcels.Count;
    }

    // Attractions around the site whose access has been bought.
    private static float AttractionsOpen(World w)
    {
        // Counts only features whose access flag is set; features that are present but not yet
        // opened up do not count.
        int n = 0;
        foreach (var f in w.Features)
            if (f.Access) n++;
        return n;
    }

    // Jobs your current staff have done between them. Someone who has been sacked takes
    // their work with them: this is a measure of the crew you have, not the ones you had.
    private static float StaffJobs(World w)
    {
        // Adds up the JobsDone of each member of the current staff list; an empty list gives 0.
        int n = 0;
        foreach (var c in w.Staff) n += c.JobsDone;
        return n;
    }

    // Whether this map has a feature of that kind, for tracks that hang on one.
    private static Func<World, float, bool> Has(FeatureKind kind) => (w, _) => w.Features.Exists(f => f.Kind == kind);

    /// <summary>
    /// A track with no map test, so Milestone.Applies is true for every rung of it on any map.
    /// </summary>
    private static void Add(string group, Func<World, float> value, Func<float, string>? format,
                            params (string id, float target, int reward, string name, string text, string payer)[] steps)
        => AddOn(null, group, value, format, steps);

    /// <summary>
    /// Builds one track from its parts and registers it along with every rung; Add is this same
    /// call with no map test.
    /// </summary>
    private static void AddOn(Func<World, float, bool>? applies, string group, Func<World, float> value, Func<float, string>? format,
                              params (string id, float target, int reward, string name, string text, string payer)[] steps)
    {
        // The track object exists before its rungs so that each rung can be given its Track
        // reference as it is made.
        var t = new MilestoneTrack
        {
            Group = group,
            Value = value,
            Format = format,
            Applies = applies
        };
        // Each tuple becomes one Milestone in the order given; an empty steps array still
        // registers a track with no rungs.
        foreach (var s in steps)
        {
            var m = new Milestone
            {
                Track = t,
                Id = s.id,
                Target = s.target,
                Reward = s.reward,
                Name = s.name,
                Text = s.text,
                Payer = s.payer
            };
            // The same object goes into the track's ladder and the global list, so both lists
            // share one instance per rung.
            t.Steps.Add(m);
            All.Add(m);
        }
        // The track is added after all its rungs, so All has already grown by its rungs when the
        // track shows up in Tracks.
        Tracks.Add(t);
    }
}
