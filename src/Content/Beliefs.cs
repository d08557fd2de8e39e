/*
 * A static table of guest beliefs, each with a description, a line the guest says and an optional
 * effect tag.
 */
namespace CampingManager.Content;

/// <summary>
/// What a guest BELIEVES, as opposed to what they're shouting. Some are
/// harmless colour; others carry an effect that reaches into the simulation.
/// </summary>
public sealed class BeliefDef
{
    /// <summary>
    /// Written as a predicate with no subject, such as "Thinks ketchup counts as a vegetable".
    /// </summary>
    public string Text;
    public string Quip;       // what they blurt out when it applies
    /// <summary>
    /// 25 of the 44 entries leave this at BeliefFx.None. Each of the other 19 uses a different
    /// value, so every effect tag in the table maps to exactly one belief.
    /// </summary>
    public BeliefFx Fx;
    /// <summary>
    /// fx defaults to BeliefFx.None, so harmless beliefs pass only their text and quip.
    /// </summary>
    public BeliefDef(string text, string quip, BeliefFx fx = BeliefFx.None) { Text = text; Quip = quip; Fx = fx; }
}

public static class Beliefs
{
    /// <summary>
    /// BeliefDef has no id field, so anything that refers to a belief by its index in All depends
    /// on this order staying the same.
    /// </summary>
    public static readonly BeliefDef[] All =
    {
        new("Believes the lake is home to a monster named Gary", "Gary, if you're reading this: I believe in you.", BeliefFx.LovesLake),
        new("Is certain birds are government surveillance drones", "That pigeon just blinked in Morse code.", BeliefFx.BirdDrones),
        new("Thinks showers drain your aura", "Day 3 without a shower. My aura is MAGNIFICENT.", BeliefFx.NoShowers),
        new("Believes the Earth is shaped like a doughnut", "If you walk far enough, you end up in the hole. Obviously."),
        new("Thinks ketchup counts as a vegetable", "Had three portions of vegetables today. All ketchup."),
        new("Is sure Mercury in retrograde ruins barbecues", "Burnt the sausages. Thanks, Mercury."),
        new("Believes tents are a social construct", "My tent is a state of mind. Also it's leaking."),
        new("Is convinced the moon follows them personally", "The moon followed me to the toilets again. Clingy."),
        new("Believes socks with sandals are peak fashion", "My socks and sandals have never looked better. Paris called."),
        new("Thinks Wi-Fi signals make the grass grow", "Stood under the Wi-Fi mast to grow taller.", BeliefFx.LovesWifi),
        new("Believes every campsite has a secret sixth star", "I found the secret sixth star. It was a sticker.", BeliefFx.SixthStar),
        new("Is sure that mosquitoes only bite bad people", "A mosquito bit me. Clearly a mistake. Or a framing."),
        new("Believes garden gnomes come alive at night", "A gnome moved. I SAW it move.", BeliefFx.GnomeFear),
        new("Thinks the 1987 holiday was the last good one", "In 1987 the toilets had dignity."),
        new("Believes sunscreen is a Big Lotion conspiracy", "Refused sunscreen. Now crispy. No regrets.", BeliefFx.NoSunscreen),
        new("Thinks talking to plants is a two-way conversation", "The hedge says the receptionist is lovely."),
        new("Believes their caravan has feelings", "I told my caravan it's beautiful. It needed to hear it."),
        new("Is convinced crop circles are alien parking spaces", "The aliens need better parking. Like this campsite.", BeliefFx.LovesAliens),
        new("Believes in the healing power of loud music", "The bass from the bar cured my sinuses.", BeliefFx.LoudMusicHeals),
        new("Thinks Tuesdays are cursed", "It's Tuesday. Everything is cursed. Even the toast.", BeliefFx.TuesdayCursed),
        new("Judges a campsite by toilet paper thickness", "Two-ply. I could weep with joy."),
        new("Is convinced they were a raccoon in a past life", "I feel a deep urge to rummage through bins."),
        new("Thinks the receptionist is secretly a famous actor", "The receptionist winked. It's definitely them."),
        new("Believes BBQ smoke cures colds", "Breathed in BBQ smoke for an hour. Cured of everything. Mostly lungs.", BeliefFx.LovesCampfire),
        new("Is sure the ducks are plotting something", "The ducks are organising. I've seen the meetings.", BeliefFx.DuckFear),
        new("Believes loungers must be reserved at 6 AM with a towel", "Up at 6 to reserve a lounger. Holiday is war.", BeliefFx.TowelAtDawn),
        new("Thinks portable speakers are a human right", "My speaker and I are one. The neighbours disagree."),
        new("Believes nature is overrated but social media is not", "Nature is beautiful, once you add a filter."),
        new("Believes every hill is 'just a little hill'", "It's just a little hill, I said. Six hours ago."),
        new("Thinks maps are merely suggestions", "The map says the toilets are there. The map is a liar."),
        new("Believes the mascot knows their secrets", "The giant hedgehog looked into my soul.", BeliefFx.MascotFear),
        new("Is convinced the hotel is haunted by a polite ghost", "The ghost folded my towels. Five stars."),
        new("Believes in reincarnation, mostly as a hammock", "In my next life I'll be a hammock. Living the dream."),
        new("Thinks the inventor of tent zips deserves a statue", "Zip up, zip down. Humanity's finest hour."),
        new("Believes rain is just the sky being dramatic", "The sky is sulking again. Ignore it."),
        new("Is certain that left-handed tents exist", "This is clearly a left-handed tent. I'm right-handed. Disaster."),
        new("Thinks eating breakfast after 9 AM is a crime", "Saw someone eat cereal at 9:05. Reported them.", BeliefFx.EarlyBreakfast),
        new("Thinks stars are just very far-away campfires", "Someone up there is making s'mores."),
        new("Believes trees are the original Wi-Fi", "Hugged a tree. Got two bars of signal.", BeliefFx.LovesTrees),
        new("Is convinced holidays are a scam by Big Suitcase", "I brought no suitcase. Take that, Big Suitcase."),
        new("Believes everything was better before", "Before, toilets were cleaner and ducks were politer.", BeliefFx.Grumpy),
        new("Believes every day is the best day ever", "BEST. DAY. EVER. (Again.)", BeliefFx.Cheerful),
        new("Thinks clouds are just shy sheep", "Counted 40 sky sheep today."),
        new("Believes rain makes everything worse, especially tents", "It's raining. My tent is now a waterbed.", BeliefFx.HatesRain),
    };
}
