/*
 * Rewrites older stored wording into its current display form when text is shown, leaving the
 * stored value itself as it was.
 */
using System;

namespace CampingManager.Content;

/// <summary>Display-time renames: some content keeps its save-safe internal
/// name but shows as something else.</summary>
public static class Renamed
{
    /// <summary>Internal name -> display name replacements.</summary>
    private static readonly (string from, string to)[] Pairs = {
        ("Assistant to the Assistant Manager", "Deputy Assistant Vice-Manager"),
        ("Professional Bubble Wrap Popper", "Professional Packing-Bubble Popper"),
        ("Tony the Tent", "Tarquin the Tent"),
        ("'Hammer Time'", "'Spirit Level'"),
    };

    public static string Fix(string s)
    {
        if (string.IsNullOrEmpty(s)) return s;
        // Pairs apply in array order, each to the previous result. Replace is ordinal and swaps
        // every occurrence.
        foreach (var (from, to) in Pairs) s = s.Replace(from, to);
        return s;
    }
}
