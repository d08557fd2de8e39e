/*
 * MapDef holds a scenario's settings: parcel grid sizes, entrance column, starting money, seed,
 * starting parcels and goals. Paint hands the World and this definition to the Painter delegate,
 * which lays out terrain using these fields.
 */
using System;
using System.Collections.Generic;

namespace CampingManager.Sim;

/// <summary>
/// A starting scenario: terrain layout, starting book, and the goals that make it a *game* to
/// win rather than a box of bits.
/// </summary>
public sealed class MapDef
{
    public string Id, CampName, Tagline, Desc;
    public string Difficulty;            // Easy / Medium / Hard, shown under the map name
    public int ParcelsX = 9, ParcelsZ = 8, SouthParcelsZ = 2, EntranceX = 36;
    public float StartMoney = 30000;
    public int Seed = 1;

    public string[] Highlights = Array.Empty<string>();    // notable things ON site at the start
    public Action<World, MapDef> Painter;
    public readonly List<(int x, int z)> StartParcels = new();
    public readonly List<Goal> Goals = new();

    /// <summary>
    /// Does nothing when Painter is null.
    /// </summary>
    public void Paint(World w) => Painter?.Invoke(w, this);
}
