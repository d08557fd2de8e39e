/*
 * Defines the job record given to guests and two fixed catalogues of it, one for adults and one
 * for children. Each JobDef bundles a title, a wealth figure and some quip lines. Both Jobs arrays
 * are built once, when the static class is first used. Adult jobs carry a wealth between 0.15 and
 * 0.85, while every child job is built with wealth 0. The two arrays therefore differ in that
 * figure as well as in the voice of their lines.
 */
using System;

namespace CampingManager.Content;

/// <summary>
/// A plain holder with public, writable fields and no validation. It accepts any title, any float
/// and any number of quips, and a field can be changed after construction. The instances sit in
/// shared static arrays, so a change to one entry is seen by every reader of it.
/// </summary>
public sealed class JobDef
{
    /// <summary>
    /// Stored exactly as passed. Parenthesised asides such as "(412 Followers)" are part of the
    /// string itself.
    /// </summary>
    public string Title;
    /// <summary>
    /// A float with no enforced range. In Adult it runs from 0.15 ("Unemployed Wizard") up to 0.85
    /// ("Crypto Philosopher"). Child passes the int literal 0, which converts implicitly to 0f, so
    /// child jobs cannot be told apart by this value.
    /// </summary>
    public float Wealth;
    /// <summary>
    /// Filled from the params argument. With no extra arguments it is an empty array, but an
    /// explicit null argument would make it null. Every entry in both catalogues passes exactly two
    /// lines, so indexes 0 and 1 exist for them, though the type itself does not require that.
    /// </summary>
    public string[] Quips;
    /// <summary>
    /// Assigns the arguments to the fields in order, with no checks. Because the last parameter is
    /// params, each catalogue entry can list its quips inline without building an array.
    /// </summary>
    public JobDef(string title, float wealth, params string[] quips) { Title = title; Wealth = wealth; Quips = quips; }
}

/// <summary>
/// Static holder for the two catalogues. readonly fixes the array references but leaves the
/// elements, and each JobDef's fields, open to change.
/// </summary>
public static class Jobs
{
    /// <summary>
    /// Adult catalogue. Two titles here already use the wording that Renamed.Fix produces from
    /// older titles, such as "Deputy Assistant Vice-Manager". Fix therefore finds no old text in
    /// these strings and leaves them unchanged.
    /// </summary>
    public static readonly JobDef[] Adult = new[]
    {
        new JobDef("Professional Queue Stander", 0.3f, "I queued for the toilet for 40 minutes. Personal best.", "Queues here are amateur. I give them a 6."),
        new JobDef("Retired Mime", 0.4f, "...", "(pretends to be trapped in an invisible tent)"),
        new JobDef("Duck Whisperer", 0.35f, "The ducks here are unionised. Respect.", "A duck told me the wifi password. It was wrong."),
        new JobDef("Freelance Ghost Hunter", 0.3f, "This campsite has at least three ghosts. One is in the showers.", "My EMF meter beeps at the snack bar. Coincidence?"),
        new JobDef("Spreadsheet Sommelier", 0.7f, "This campsite pairs nicely with a pivot table.", "I've colour-coded my holiday. It's mostly beige."),
        new JobDef("Competitive Napper", 0.4f, "Napped for 4 hours. Training is going well.", "The hammock was soft. My rivals will tremble."),
        new JobDef("Deputy Assistant Vice-Manager", 0.5f, "I'm not technically on holiday. I'm on 'remote presence'.", "I've been promoted! To deputy assistant vice-camper."),
        new JobDef("Llama Therapist", 0.55f, "That goat over there has unresolved issues.", "Everyone here needs therapy. Mostly the ducks."),
        new JobDef("Ex-Reality TV Contestant (Week 2)", 0.45f, "Nobody recognised me. Again. I'm thriving.", "I'd vote myself off this campsite. Just kidding. Unless?"),
        new JobDef("Crypto Philosopher", 0.85f, "Is a tent truly a tent if it isn't on the blockchain?", "I paid for my pitch in vibes. They wanted euros."),
        new JobDef("Professional Packing-Bubble Popper", 0.25f, "Brought 40 metres of packing bubbles. For emergencies.", "Pop. Pop. Pop. This is what peace sounds like."),
        new JobDef("Fortune Cookie Writer", 0.35f, "You will soon need a toilet. Lucky numbers: 4, 12.", "Old camping proverb: camper who forgets tent pegs sleeps in car."),
        new JobDef("Escape Room Designer", 0.55f, "The shower block is a better escape room than mine.", "It took me 20 minutes to escape my sleeping bag."),
        new JobDef("Unemployed Wizard", 0.15f, "Tried to magic my tent up. It's now a pigeon.", "My staff is technically a tent pole."),
        new JobDef("Mattress Tester", 0.45f, "My air mattress deflated at 3am. 2 out of 10.", "Lying on grass. Firm, but honest."),
        new JobDef("Tax Auditor (Off Duty, Allegedly)", 0.75f, "I've audited the snack bar. The chips are under-declared.", "Those receipts don't add up. I'm on holiday. I'm fine."),
        new JobDef("Wedding DJ (Owns One Song)", 0.4f, "Tried to start a conga line at the campfire. Partial success.", "Everyone here could use a good conga line."),
        new JobDef("Retired Stunt Double", 0.5f, "Fell off my camping chair. Professionally.", "I did my own stunts setting up this tent."),
        new JobDef("Garden Gnome Restorer", 0.4f, "These gnomes deserve better lighting.", "I see a gnome. I polish a gnome. That's the law."),
        new JobDef("Influencer (412 Followers)", 0.5f, "Took 200 selfies. 199 had a toilet block in them.", "#CampLife #NoFilter #SendHelp"),
        new JobDef("Part-time Pirate", 0.3f, "Arr. The lake be lacking treasure.", "Me eyepatch be fogging up in this heat."),
        new JobDef("Chief Vibes Officer", 0.65f, "The vibes here are... under review.", "I've scheduled a vibe check for 3pm."),
        new JobDef("Weather Presenter (Always Wrong)", 0.55f, "It'll be sunny all week. Brought an umbrella. Just in case.", "100% chance of me being wrong today."),
        new JobDef("Air Guitar World Champion", 0.35f, "Shredded an epic solo at the campfire. No one clapped. Jealousy.", "My air guitar needs re-stringing."),
        new JobDef("IT Support Wizard", 0.6f, "Has anyone tried unplugging the campsite and plugging it back in?", "The wifi here is held together with prayers."),
        new JobDef("Dentist Who Hates Sugar", 0.8f, "Saw a child with a lollipop. I wept.", "Marshmallows at the campfire. My nightmare, toasted."),
        new JobDef("Pet Food Taster", 0.35f, "The snack bar burger reminds me of work.", "Honestly? The chips lacked chicken flavour."),
        new JobDef("Elevator Music Composer", 0.45f, "The bar's music lacks gentle saxophone.", "I hummed in the shower. Award-worthy."),
        new JobDef("Bus Driver on Holiday", 0.4f, "Everyone stands too close to the door here.", "I keep wanting to shout 'MOVE DOWN THE TENT, PLEASE'."),
        new JobDef("Retired Lighthouse Keeper", 0.45f, "Too many lights. Not enough ships.", "I stood on the shore and blinked for hours. Old habits."),
        new JobDef("Cheese Cave Inspector", 0.6f, "The shower block has notes of aged camembert.", "This tent smells like a fine reblochon. That's my socks."),
        new JobDef("Paint Drying Supervisor", 0.4f, "Watched a bench dry today. Thrilling stuff.", "Finally, a holiday as exciting as work."),
        new JobDef("Motivational Speaker (Unmotivated)", 0.5f, "You can do it! I can't. But you can.", "Believe in yourself. And bring two tent pegs too many."),
        new JobDef("Sommelier of Tap Water", 0.3f, "This tap water has a cheeky metallic finish.", "Notes of pipe, with a hint of chlorine. Exquisite."),
        new JobDef("Number Puzzle Inventor", 0.45f, "The pitch numbers here make no sense. I love it.", "Nine pitches, nine rows. Someone get me a pencil."),
        new JobDef("Accountant for a Circus", 0.55f, "My work-life balance is a tightrope.", "The entertainer's costume is not tax-deductible."),
        new JobDef("Amateur Volcanologist", 0.4f, "The campfire is technically a tiny volcano.", "No volcanoes here. Disappointing. 2 stars."),
        new JobDef("Professional Online Arguer", 0.3f, "I disagree with this campsite. Strongly.", "Actually, tents are technically buildings. Fight me."),
        new JobDef("Theme Park Mascot (Off Duty)", 0.3f, "Seeing the mascot gives me sweaty flashbacks.", "Nobody hug me. I'm off duty."),
        new JobDef("Pigeon Racing Coach", 0.35f, "These ducks would make terrible racing pigeons.", "Clocked a seagull at 60 km/h. Signed it."),
        new JobDef("Bagpipe Teacher", 0.4f, "Practised the bagpipes at dawn. Neighbours were moved. Away.", "Nothing says holiday like a 6am bagpipe lament."),
        new JobDef("Lawn Bowls Champion", 0.5f, "This grass is a disgrace to rolling.", "I measured the boules court with a ruler. 3mm off."),
        new JobDef("Scented Candle Critic", 0.55f, "The campfire smells like 'Burnt Regret'. Five stars.", "The shower block smells like 'Wet Dog Forest'."),
        new JobDef("Mystery Shopper (Not Very Mysterious)", 0.5f, "Hello, I'm definitely not a mystery shopper. Rate your toilets?", "Took notes loudly at the snack bar."),
        new JobDef("Golf Ball Diver", 0.4f, "Dove in the lake. Found 3 golf balls and a shoe.", "The pool lacks golf balls. Missed opportunity."),
        new JobDef("Retired Spy (Or So They Say)", 0.7f, "The receptionist is clearly a double agent.", "I've bugged the snack bar. For the menu."),
        new JobDef("Yoga Instructor (Inflexible)", 0.5f, "Did downward dog on the grass. Got stuck. Still here.", "Namaste. Mostly in the tent."),
        new JobDef("Car Alarm Tester", 0.35f, "Every car alarm here is a solid B-minus.", "Tested 4 car alarms in the car park. Nobody thanked me."),
        new JobDef("Pizza Topping Consultant", 0.55f, "The snack bar needs pineapple. On everything.", "I put crisps on my sandwich. Visionary."),
        new JobDef("Former Child Prodigy", 0.6f, "I could read at 2. Now I can't read a tent manual.", "Peaked at 7. Camping at 40."),
        new JobDef("Professional Sleeper (Study #48)", 0.3f, "This holiday is basically overtime.", "I've been asked to sleep less. Impossible."),
        new JobDef("Tour Guide Who Gets Lost", 0.4f, "Took the scenic route to the toilets. Three times.", "I'm not lost. The campsite moved."),
        new JobDef("Self-Employed Hermit", 0.3f, "Too many people here. I counted two.", "Spoke to someone today. Need a week off."),
        new JobDef("Substitute Teacher", 0.35f, "I gave the children at the playground a pop quiz.", "Can everyone please stop running near the pool?"),
        new JobDef("Influencer's Designated Photographer", 0.4f, "Took 600 photos of someone eating a croissant.", "My arm is permanently in selfie position."),
        new JobDef("Bounce Castle Inspector", 0.45f, "The playground has excellent bounce integrity.", "I bounced on the hotel bed. Professionally."),
        new JobDef("Professional Hand Model", 0.75f, "Not touching that tent pole. These hands are insured.", "Wearing oven gloves to roast marshmallows. Contractual."),
        new JobDef("Night Shift Lighthouse Assistant", 0.35f, "Sleeping in the day, staring at lights all night. Same as work.", "I flash my torch at the lake. Gary flashes back."),
        new JobDef("Middle Manager of Paperclips", 0.55f, "My tent is held together with 400 paperclips. Synergy.", "Circling back on this sausage."),
        new JobDef("Professional Sandcastle Judge", 0.45f, "That sandcastle is structurally ambitious. 7.2.", "Sand is my canvas. My critics are seagulls."),
        new JobDef("Recovering Karaoke Champion", 0.4f, "I promised I wouldn't sing. I sang.", "The bar's microphone and I have history."),
        new JobDef("Supreme Leader of a Very Small Book Club", 0.5f, "My book club is just me and my cat. She's not here.", "Reading a book about camping. While camping. Meta.")
    };

    /// <summary>
    /// Child catalogue. Every entry passes 0 for wealth. Apart from that, only the array an entry
    /// sits in separates a child job from an adult one.
    /// </summary>
    public static readonly JobDef[] Child = new[]
    {
        new JobDef("Professional Puddle Jumper", 0, "JUMPED IN THE BIGGEST PUDDLE.", "Mud is just chocolate for your shoes."),
        new JobDef("Full-Time Snack Negotiator", 0, "Negotiated an ice cream down to one tantrum.", "I'm hungry. I'm always hungry. It's my job."),
        new JobDef("Aspiring Dinosaur", 0, "RAWRRR. (I'm a T-Rex. On holiday.)", "Dinosaurs don't shower. Science."),
        new JobDef("Junior Video Star (3 Followers)", 0, "Like and follow my tent tour!", "Grandma is my biggest fan. And my only fan."),
        new JobDef("Sandcastle Architect", 0, "Built a castle. A seagull moved in.", "My moat is 40% water, 60% ambition."),
        new JobDef("Chief Whining Officer", 0, "Are we there yet? We are? Can we go home?", "I'm bored. Being bored is my hobby."),
        new JobDef("Stick Collector", 0, "Found the best stick. It's mine now. Forever.", "My stick collection is at 47. Dad says no more."),
        new JobDef("Professional 'Are We There Yet?' Asker", 0, "Asked 312 times on the drive. New record.", "Are we going home yet? Are we? Are we?"),
        new JobDef("Junior Ghost Detective", 0, "The shower block is DEFINITELY haunted.", "I saw a ghost. It was a towel. Probably."),
        new JobDef("Professional Sibling Annoyer", 0, "Poked my sister 400 times. Great holiday.", "I'm not touching you. I'm not touching you.")
    };
}
