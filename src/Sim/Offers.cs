/*
 * Plain data for pop-up offers and group bookings, with no logic beyond two derived properties.
 */
using System.Collections.Generic;
using CampingManager.Content;

namespace CampingManager.Sim;

public sealed class Offer
{
    public int Id;
    public OfferKind Kind;
    public string Title;
    public string Text;
    public string[] Choices = System.Array.Empty<string>();
    public float Expires;            // seconds left
    public int Variant;

    // booking detail
    public int Count;
    public int Nights;
    public int Target;
    public float Amount;

    /// <summary>
    /// Gives the index of the final choice; with an empty Choices array it is -1.
    /// </summary>
    public int Ignored => Choices.Length - 1;   // last option is always Ignore
}

/// <summary>
/// A group booking: a number of parties of one tribe arriving on a set day for a number of nights,
/// each with needs the site is expected to meet.
/// </summary>
public sealed class Booking
{
    public int Id;
    public string Name;
    public TribeId Tribe;
    public int Parties;
    public int Nights;
    public int ArriveDay;
    public float FeePerParty;
    public float PriceMul;
    public System.Collections.Generic.List<Service[]> Needs = new();
    public List<string> NeedNames = new();
    public int Spawned;
    public int CheckedIn;
    public int TurnedAway;
    public bool Started;
    public bool Settled;
    public bool NeedsMet;
    public string Outcome;

    /// <summary>
    /// True once every party is resolved: Parties 5 with 3 checked in and 2 turned away is done. It
    /// stays false until Started is set, even when both counts already add up.
    /// </summary>
    public bool Done => Started && !(CheckedIn + TurnedAway < Parties);
}
