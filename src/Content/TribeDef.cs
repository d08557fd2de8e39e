/*
 * A plain data record for one guest group type, with only public fields and no methods.
 */
using Godot;
using CampingManager.Sim;
namespace CampingManager.Content;

public sealed class TribeDef
{
    public TribeId Id;
    public string Name;
    public string Nickname;
    public string Desc;
    /// <summary>
    /// Nullable, so a group type can have no feature kind at all.
    /// </summary>
    public FeatureKind? Feature;
    public float BaseWeight;
    public float FeatureWeight;
    public float[] Lodging;
    public float[] GroupSize;
    public Vector2 Dirt;
    public Vector2 Noise;
    public float[] Class;
    public VehicleKind[] Cars;

    public Color[] Shirts;
    public Color[] Pants;
    public Hat[] Hats;

    public Trait[] TraitBias;

    public float OnFoot;

    public float[] Fun;

    public string[] Surnames;
    public float NightOwl;
    public float EarlyBird;
}
