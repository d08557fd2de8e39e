/*
 * A static catalogue of switchable site policies and of advertising tiers. A PolicyDef carries
 * display text only; none of the effects its Pro and Con describe are computed in this file.
 */
using System.Collections.Generic;
using Godot;

namespace CampingManager.Sim;

/// <summary>
/// One policy's text: Desc sets the scene, Pro and Con state the trade-off, and On and Off are the
/// messages for switching it.
/// </summary>
public sealed class PolicyDef
{
    public PolicyId Id;
    public string Icon;
    public string Name;
    public string Desc;
    public string Pro;
    public string Con;
    public string On;
    public string Off;
}

/// <summary>
/// On/off switches the player can set. Each policy has a description, an upside,
/// a downside and a message for switching it on and off.
/// </summary>
public static class Policies
{
    /// <summary>
    /// Entries are looked up by Id rather than by position, but the list order is the order they
    /// appear in.
    /// </summary>
    public static readonly List<PolicyDef> All = new()
    {
        new PolicyDef
        {
            // Icon holds an emoji string. The times, prices and percentages in these texts are
            // prose only, so a rule that changes elsewhere must be matched by editing its text
            // here.
            Id = PolicyId.QuietHours, Icon = "🤫",
            Name = "Quiet Hours after 22:00",
            Desc = "Signs go up. A man called Derek patrols with a decibel meter and a disappointed face.",
            Pro = "Night noise from guests and late venues drops by about a third. More retirees, couples and hikers come.",
            Con = "A third fewer ravers and noticeably fewer petrolheads: word gets round.",
            On = "Quiet hours are now in force. Derek has ironed his hi-vis.",
            Off = "Quiet hours are over. Derek has been given a kazoo as a peace offering.",
        },
        new PolicyDef
        {
            Id = PolicyId.HappyHour, Icon = "🍹",
            Name = "Happy Hour (17:00 to 19:00)",
            Desc = "Half-price drinks at the Bar and the Cocktail Shack for two hours a day.",
            Pro = "Bars are twice as popular while it lasts, guests love the bargain, and they stay on for a second round at full price.",
            Con = "Half the takings on every drink sold in those two hours, and it gets louder.",
            On = "Happy hour starts today at five. The bar staff are stretching.",
            Off = "Happy hour is cancelled. The bar staff observed a minute's silence.",
        },
        new PolicyDef
        {
            Id = PolicyId.SurgePricing, Icon = "📈",
            Name = "Weekend Surge Pricing",
            Desc = "Friday and Saturday arrivals pay 20% more for a pitch or a room.",
            Pro = "More money from the busiest days, without touching your prices for the rest of the week.",
            Con = "Guests judge the higher price as it is: if your prices are already steep, weekenders turn round at the gate.",
            On = "Weekend surge pricing is on. The price board now has a hinge.",
            Off = "Weekend prices are back to normal. The price board can rest.",
        },
        new PolicyDef
        {
            Id = PolicyId.PayPerFlush, Icon = "🚽",
            Name = "Pay-per-Flush",
            Desc = "A coin slot on every cubicle. 50 cents a visit.",
            Pro = "Every toilet visit earns €0.50. It adds up alarmingly.",
            Con = "Guests grumble about it, cheapskates fume, and one in four cheapskates heads for the bushes instead.",
            On = "Coin slots fitted to every cubicle. The locksmith kept a straight face throughout.",
            Off = "The coin slots are gone. Guests may once again go for free, like kings.",
        },
        new PolicyDef
        {
            Id = PolicyId.LuxuryLooRoll, Icon = "🧻",
            Name = "Quilted Loo Roll",
            Desc = "Three-ply, embossed with tiny tents. Costs €0.40 per guest per day.",
            Pro = "Toilets get dirty 25% slower and guests notice clean ones far more often.",
            Con = "The daily bill grows with every guest. People have started taking rolls home.",
            On = "The quilted loo roll has arrived. It has little tents on it.",
            Off = "Back to the single-ply. It doubles as tracing paper.",
        },
        new PolicyDef
        {
            Id = PolicyId.TipJars, Icon = "🫙",
            Name = "Tip Jars Everywhere",
            Desc = "A jar on every counter, each with a sad drawing of a kitten.",
            Pro = "One sale in five earns an extra euro in tips.",
            Con = "Cheapskates and snobs take it personally.",
            On = "Tip jars are out on every counter. The kitten drawings are doing the heavy lifting.",
            Off = "The tip jars have been retired. The kittens can stop looking sad.",
        },
        new PolicyDef
        {
            Id = PolicyId.MorningAerobics, Icon = "📣",
            Name = "Mandatory Morning Aerobics",
            Desc = "08:00 sharp, over the tannoy: 'AND STRETCH!'",
            Pro = "Everyone who's up gets a boost of fun, and retirees and families love the routine.",
            Con = "Everyone who was still asleep is now awake, tired and cross. Ravers most of all.",
            On = "Morning aerobics start tomorrow at eight. The tannoy has been turned up to 'biblical'.",
            Off = "Morning aerobics are cancelled. The lie-in has been restored to the people.",
        },
    };

    /// <summary>
    /// List.Find scans in order and returns null when no entry has the id; if an id appeared twice,
    /// the first entry would win.
    /// </summary>
    public static PolicyDef Get(PolicyId id) => All.Find(p => p.Id == id);

    /// <summary>
    /// The four Ad arrays run in parallel and are indexed by tier, so they must stay the same
    /// length. For example, tier 2 is Local Radio, costs 350 and multiplies demand by 1.22, while
    /// tier 0 is the baseline with no cost and a multiplier of 1.0.
    /// </summary>
    public static readonly string[] AdNames = { "None", "Leaflets", "Local Radio", "Sausage Blimp" };
    public static readonly int[] AdCost = { 0, 120, 350, 900 };
    /// <summary>
    /// These are multipliers, so each tier's percentage is the multiplier minus one: 1.40 means
    /// +40%.
    /// </summary>
    public static readonly float[] AdDemand = { 1.0f, 1.10f, 1.22f, 1.40f };
    /// <summary>
    /// Each tip repeats the percentage from AdDemand as literal text, so changing a multiplier
    /// means editing the matching tip too.
    /// </summary>
    public static readonly string[] AdTips =
    {
        "Word of mouth only.",
        "A man hands out leaflets at the motorway services. +10% visitors.",
        "A jingle so catchy it has been banned in two counties. +22% visitors.",
        "A sixty-metre inflatable sausage with your name on it, visible from three towns. +40% visitors.",
    };
}
