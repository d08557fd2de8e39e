/*
 * One placed building, pitch or piece of scenery, and the lodging units inside a pitch. World
 * creates both in AddStructure: the footprint (X, Z, SX, SZ) and turn (Rot, Yaw) are fixed there,
 * and the definition's local door, use points and units are turned into world positions through
 * ToWorld. Local +Z is the front, and a yaw turns it the way MathUtil.YawOf reads a direction.
 * The rest is running state: wear, breakdowns, queues, use points taken and takings.
 */
using Godot;
using CampingManager.Core;

namespace CampingManager.Sim;

/// <summary>One thing built on the map.</summary>
public sealed class Structure
{
    public int Id;
    public BuildDef Def;
    /// <summary>Footprint corner cell and size in cells after rotation.</summary>
    public int X, Z, SX, SZ;
    /// <summary>Quarter turns, 0 to 3.</summary>
    public int Rot;
    public float Yaw;
    /// <summary>Footprint centre in world units.</summary>
    public Vector3 Center;
    public Vector3 Door;
    public string Name;
    /// <summary>Pitch number of a lodging, 0 for anything else.</summary>
    public int Number;
    public int Variant;
    public float Scale = 1f;
    public bool Removed;
    /// <summary>0 clean to 100 filthy.</summary>
    public float Dirt;
    public bool Broken;
    public float BrokenSince;
    /// <summary>Sim time until which an incident keeps the structure shut.</summary>
    public float DisabledUntil;
    public float Age;
    /// <summary>Guests being served inside right now.</summary>
    public int Inside;
    public readonly List<Guest> Queue = new();
    public readonly List<UsePoint> Points = new();
    public readonly List<LodgingUnit> Units = new();
    /// <summary>Cells just outside the front edge.</summary>
    public readonly List<int> FrontCells = new();
    /// <summary>Where vehicles stop at a reception: its middle front cell.</summary>
    public int StopCell = -1;
    public int UsesToday, UsesTotal;
    public float RevenueToday, RevenueTotal;
    /// <summary>A stage with a gig playing.</summary>
    public bool ShowOn;

    /// <summary>The yaw of a quarter-turn rotation.</summary>
    public static float YawOfRot(int rot) => rot * Mathf.Pi * 0.5f;

    /// <summary>Turns a vector about the vertical axis by yaw, so local +Z becomes MathUtil.Fwd(yaw).</summary>
    public static Vector3 RotY(Vector3 v, float yaw)
    {
        float c = MathF.Cos(yaw), s = MathF.Sin(yaw);
        return new Vector3(v.X * c + v.Z * s, v.Y, -v.X * s + v.Z * c);
    }

    /// <summary>A point in the definition's centre-relative frame, in world units.</summary>
    public Vector3 ToWorld(Vector3 local) => Center + RotY(local, Yaw);

    /// <summary>A heading in the definition's frame, turned with the structure.</summary>
    public float WorldYaw(float localYaw) => MathUtil.WrapAngle(localYaw + Yaw);

    /// <summary>Standing, not broken and not shut by an incident.</summary>
    public bool IsUsable(World w) => !Removed && !Broken && w.SimTime >= DisabledUntil;

    /// <summary>
    /// What a guest pays here now: the player's price for the kind, halved at the bars while
    /// happy hour runs.
    /// </summary>
    public float Price(World w)
    {
        float p = w.Eco.PriceOf(Def.Kind);
        if (w.HappyHourNow && Def.Kind is BuildKind.Bar or BuildKind.CocktailShack) p *= 0.5f;
        return p;
    }

    /// <summary>A random untaken use point that passes the filter, or null.</summary>
    public UsePoint? FreePoint(Rng r, Func<UsePoint, bool>? filter = null)
    {
        var free = Points.FindAll(p => p.Occupant == null && (filter == null || filter(p)));
        return free.Count == 0 ? null : r.Pick(free);
    }

    public int FreePointCount() => Points.Count(p => p.Occupant == null);
}

/// <summary>One pitch, room or plot inside a lodging structure, with its fixed world positions.</summary>
public sealed class LodgingUnit
{
    public Structure Owner;
    /// <summary>Position in Owner.Units, which saves refer to.</summary>
    public int Index;
    public UnitDef Def;
    public float Yaw;
    public Vector3 Park, Rv, Caravan, Tent, Door, Chair;
    /// <summary>The front cell with road contact nearest this unit, or -1.</summary>
    public int AccessCell = -1;
    public Vector3 AccessPoint;
    public Party? Occupant;
    public bool Free => Occupant == null;
    /// <summary>The structure's name, with the unit's number where it holds more than one.</summary>
    public string Label => Owner.Units.Count > 1 ? $"{Owner.Name} · {Index + 1}" : Owner.Name;
}
