/*
 * Stats keeps guest counts and tallies of guest thoughts and missing services in dictionaries
 * keyed by kind or name. Count and NoteMissing add one per report, and DecayDaily halves every
 * tally so that old remarks fade. Message is a plain record of a notice with its day, its hour,
 * and an optional position and subject.
 */
using System.Collections.Generic;
using CampingManager.Content;
using Godot;

namespace CampingManager.Sim;

/// <summary>
/// Running counts of guests, and of what they say about the site.
/// </summary>
public sealed class Stats
{
    public int TotalGuests;
    public int TotalParties;
    public int PeakGuests;
    /// <summary>Guests the site actually welcomed.</summary>
    public int GuestsWelcomed;
    public readonly Dictionary<Accommodation, int> TurnedAway = new();
    public int TurnedAwayToday;
    public int ArrivalsToday;

    /// <summary>What guests complain about, and what they are pleased about, recently.</summary>
    public readonly Dictionary<ThoughtKind, int> Complaints = new();
    public readonly Dictionary<ThoughtKind, int> Praise = new();

    /// <summary>Services people looked for that the site does not have, and how often. This is
    /// the best single clue to what the park is missing.</summary>
    public readonly Dictionary<string, int> Missing = new();

    public void NoteMissing(List<string> missing)
    {
        foreach (string m in missing)
        {
            // Each entry in the list counts, so a name that appears twice adds 2.
            Missing[m] = Missing.TryGetValue(m, out int v) ? v + 1 : 1;
        }
    }

    public void Count(ThoughtKind k, bool complaint)
    {
        var into = complaint ? Complaints : Praise;
        into[k] = into.TryGetValue(k, out int v) ? v + 1 : 1;
    }

    /// <summary>Each day, halve it — a park that has cleaned up stops being complained about.</summary>
    public void DecayDaily()
    {
        foreach (var table in new[] { Complaints, Praise })
        {
            // The keys are copied first because the loop removes and rewrites entries as it goes.
            foreach (var key in new List<ThoughtKind>(table.Keys))
            {
                // Integer halving takes 5 to 2 and 1 to 0. An entry that reaches 0 is removed, so
                // a single report survives only until the next decay.
                int left = table[key] / 2;
                if (left <= 0) table.Remove(key);
                else table[key] = left;
            }
        }
        foreach (var key in new List<string>(Missing.Keys))
        {
            int left = Missing[key] / 2;
            if (left <= 0) Missing.Remove(key);
            else Missing[key] = left;
        }
    }
}

public sealed class Message
{
    public string Text;
    public MsgKind Kind;
    public int Day;
    public float Hour;
    public Vector3? Focus;
    public object Subject;
}
