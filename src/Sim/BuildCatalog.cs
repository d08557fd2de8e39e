/*
 * Describes buildable things as plain data. BuildDef holds one kind's cost, size, opening hours,
 * unlock gates, effects and optional ride or kiosk data. It also owns lists of UsePointDef spots,
 * where patrons play an animation, and UnitDef position sets for lodging units. A kind counts as
 * lodging when it has at least one UnitDef. Its solidity comes from a per-cell delegate when one
 * is set, and otherwise from Walkable.
 */
using System;
using System.Collections.Generic;
using Godot;

namespace CampingManager.Sim;

/// <summary>One position patrons can be put into when they use a unit or a
/// feature, and the animation they play there.</summary>
public sealed class UsePointDef
{
    public Vector3 Pos;      // centre-relative; Y = 0
    public float Yaw;
    public Anim Anim;
    public bool InWater;     // bathing prop - the patron is put in the water rather than on the path

    /// <summary>
    /// The position is stored at Y = 0, and water defaults to false.
    /// </summary>
    public UsePointDef(float x, float z, float yaw, Anim anim, bool water = false)
    {
        Pos = new Vector3(x, 0f, z);
        Yaw = yaw;
        Anim = anim;
        InWater = water;
    }
}

/// <summary>Named positions on a lodging unit.</summary>
public sealed class UnitDef
{
    public Vector3 Park;     // centre-relative of the unit proper
    public Vector3 Rv;       // centre-relative of the vehicle; unused for tents
    public Vector3 Caravan;  // centre-relative of a towed caravan, for hitched touring
    public Vector3 Tent;     // centre-relative of a separate tent on a touring pitch
    public Vector3 Door;     // centre-relative, forward of the unit
    public Vector3 Chair;    // centre-relative, for sitting out
    public float AccessX;    // centre-relative x of vehicle access
}

/// <summary>
/// Static definition of a buildable thing.
/// </summary>
public sealed class BuildDef
{
    public BuildKind Kind;
    public string Name;
    public string Category;
    public string Desc;
    public int Cost;
    public int Upkeep;
    public Service Service;
    public bool NeedsRoad;
    public bool Walkable;

    /// <summary>
    /// The default footprint is one cell by one.
    /// </summary>
    public int W = 1, D = 1;
    public int Capacity = 1;
    public float UseTime = 10f;
    public string PriceLabel = "";   // "£10/night" etc.

    public int Open = 0;             // hour 0-24; < Close
    public int Close = 24;

    public Accommodation[] Accepts = Array.Empty<Accommodation>();
    public bool Removable = true;

    public readonly List<UsePointDef> Points = new();
    public readonly List<UnitDef> Units = new();

    public bool IsLodging => Units.Count > 0;
    /// <summary>
    /// True for the default kind value as well as for Path.
    /// </summary>
    public bool IsSurface => Kind == default || Kind == BuildKind.Path;
    /// <summary>
    /// Open 0 with Close 24 or more means always open. A Close past 24 runs over midnight: with
    /// Open 22 and Close 26, hour 1 is lifted to 25 and counts as open, while hour 3 stays 3 and is
    /// closed.
    /// </summary>
    public bool IsOpen(float hour)
    {
        if (Open == 0 && Close >= 24) return true;
        float h = hour;
        if (Close > 24 && h < Close - 24) h += 24;
        return h >= Open && h < Close;
    }

    /// <summary>Solid for navigation regardless of Walkable. Used by fences/gates.</summary>
    public Func<int, int, bool> SolidCell;
    /// <summary>
    /// lx and lz go to the delegate as given; without a delegate, every cell is solid exactly when
    /// the thing isn't walkable.
    /// </summary>
    public bool IsSolid(int lx, int lz) => SolidCell == null ? !Walkable : SolidCell(lx, lz);

    // Economy defaults.
    public float Price;

    public int UnlockDay;                // 0 = available from open
    public ScienceId? Science;           // null = no research gate
    public float UnlockRating;           // minimum park rating

    public float Beauty;
    public float NoiseDay;
    public float NoiseNight;
    public float DirtPerUse;
    public float BreakChance;
    public bool Unique;
    public bool Draggable;
    public GroundStyle Ground;
    public Vector3 Door;

    /// <summary>
    /// Coverage radius.
    /// </summary>
    public float Coverage;

    public RideDef Ride;
    public KioskDef Kiosk;
}
