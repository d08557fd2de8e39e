/*
 * Plain drawing data: structs that place lights and signs or describe a figure, plus enums for
 * materials, tools and trees.
 */
using Godot;

namespace CampingManager.View;

public struct LightSpot { public Vector3 Pos; public Color Color; public float Range; public float Energy; }

public enum Mat
{
    Paint, Matte, Wood, Plaster, Metal, Chrome, Glass, Rubber, Light, Window, Canvas, Leaves, Roof,
    /// <summary>
    /// Count equals 22, the number of materials.
    /// </summary>
    Plastic, Gravel, Water, Cloth, Bark, CarPaint, CarLamp, Tile, Neon, Count
}

public struct SignSpot { public Vector3 Pos; public float Yaw; public string Text; public float Size; public Color Color; public bool Glow; }

/// <summary>
/// Select picks and follows things, Build places BuildDef, Bulldoze removes, Land buys parcels and
/// access to features.
/// </summary>
public enum Tool { Select, Build, Bulldoze, Land }

/// <summary>
/// None is 0, the default, matching no tree; the kinds start at 1.
/// </summary>
public enum TreeKind { None, Oak, Pine, Birch }

public struct Who { public bool Child; public bool Old; public bool Talking; public CampingManager.Sim.Carry Carry; }
