/*
 * Holds this part of the overlay control's fixed, shared table that pairs each build category name
 * with its emoji icon.
 */
using Godot;
using System.Collections.Generic;
using CampingManager.Core;
using CampingManager.Sim;

namespace CampingManager.UI;

/// <summary>In-game overlay: money & date (top-left), speed controls (top-right), tool buttons (bottom-left).</summary>
public sealed partial class GameUI : Control
{
    /// <summary>
    /// Keys match only by exact, case-sensitive text, so "Food &amp; Shops" needs its spaces and
    /// ampersand, and indexing with any unlisted name throws KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<string, string> CatIcons = new() {
        ["Roads"]="🛣",["Pitches"]="⛺",["Lodging"]="🏡",["Facilities"]="🚻",["Food & Shops"]="🍦",
        ["Leisure"]="🎡",["Wellness"]="🧖",["Scenery"]="🌳",["Oddities"]="🛸",
    };
}
