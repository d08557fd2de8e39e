/*
 * Static builders that each add one amenity's primitives to a shared MeshKit. Those given a
 * StructModel also write its height and any light, fire, smoke or fountain point into it. Drawing
 * follows one pattern: Set picks the material and colour, and later Box, Cyl, Sphere, Disc, Lathe
 * or Torus calls use it until the next Set. Coordinates are local, with y up from the ground. Push
 * and Pop shift that space so that parts such as the picnic table and the bin can be reused at an
 * offset.
 */
using System;
using CampingManager.Core;
using Godot;

namespace CampingManager.View;

public static partial class StructureModels
{
    /// <summary>
    /// Boxes are placed by centre and size, so y 0.45 with height 0.9 stands the grey post on the
    /// ground. The green cap sits on top and overhangs it. The orange box at z 0.10 with depth 0.03
    /// spans 0.085 to 0.115, just proud of the post's front face at 0.09.
    /// </summary>
    static void HookUp(MeshKit k, Vector3 foot)
    {
        k.Set(Mat.Plastic, new Color(0.35f, 0.36f, 0.37f)); k.Box(foot + new Vector3(0, 0.45f, 0), new Vector3(0.24f, 0.9f, 0.18f));
        k.Set(Mat.Plastic, new Color(0.15f, 0.45f, 0.25f)); k.Box(foot + new Vector3(0, 0.93f, 0), new Vector3(0.28f, 0.06f, 0.22f));
        k.Set(Mat.Plastic, new Color(0.9f, 0.45f, 0.1f)); k.Box(foot + new Vector3(0, 0.62f, 0.10f), new Vector3(0.1f, 0.1f, 0.03f));
    }
    static void TentPitch(MeshKit k, StructModel m)
    {
        PitchPost(k, m, new Vector3(-2.55f, 0, 2.6f));
        CornerStones(k, 3, 3);
        m.Height = 1f;
    }
    /// <summary>
    /// The post and the hook-up sit at opposite corners, at -x,+z and +x,-z. A plain pitch stops at
    /// the early return with its height already set, and the deluxe extras are drawn after it.
    /// </summary>
    static void TouringPitch(MeshKit k, StructModel m, bool deluxe, Rng r)
    {
        PitchPost(k, m, new Vector3(-4.1f, 0, 5.6f));
        HookUp(k, new Vector3(4.25f, 0, -5.55f));
        CornerStones(k, 4.5f, 6);
        m.Height = 1.2f;
        if (!deluxe) return;
        // Hedge strips run along the -z and -x edges. The second starts at z -5.3, where the first
        // ends, so they meet at the corner without overlapping.
        LeafBox(k, r, new Vector3(-4.45f, 0, -5.95f), new Vector3(4.45f, 1.15f, -5.3f), Hedge1, 10);
        LeafBox(k, r, new Vector3(-4.45f, 0, -5.3f), new Vector3(-3.85f, 1.15f, 3.2f), Hedge1, 10);
        k.Set(Mat.Plastic, new Color(0.2f, 0.35f, 0.65f));
        // The blue post's front face is at z -4.93 (centre -5 plus half-depth 0.07), which is
        // exactly where the brass tap cylinder starts.
        k.Box(new Vector3(3.6f, 0.4f, -5), new Vector3(0.14f, 0.8f, 0.14f));
        k.Set(Mat.Metal, new Color(0.78f, 0.62f, 0.3f)); k.Cyl(new Vector3(3.6f, 0.72f, -4.93f), new Vector3(3.6f, 0.72f, -4.8f), 0.025f, 0.025f, 6);
        // The low bollard has a glowing cap from 0.55 to 0.66, but it adds no LightSpot to m.
        k.Set(Mat.Metal, Anthracite); k.Cyl(new Vector3(-3.4f, 0, 5.55f), new Vector3(-3.4f, 0.55f, 5.55f), 0.06f, 0.06f, 8);
        k.Set(Mat.Light, new Color(1f, 0.85f, 0.6f, 0.7f)); k.Cyl(new Vector3(-3.4f, 0.55f, 5.55f), new Vector3(-3.4f, 0.66f, 5.55f), 0.065f, 0.065f, 8);
    }
    /// <summary>
    /// Mask bits add arms: 1 is +x, 2 is -x, 4 is +z and 8 is -z. Each arm runs from the central
    /// block's edge at 0.45 out to 1.5. Mask 5 gives an L-shaped corner (+x and +z), and 15 gives a
    /// cross. Mask 0 draws a rounded bush instead of a block.
    /// </summary>
    static void Hedge(MeshKit k, Rng r, int mask)
    {
        if (mask == 0) { Bush(k, r, new Vector3(0, 0.62f, 0), new Vector3(0.85f, 0.65f, 0.85f), Hedge1, 60, 0.55f); return; }
        LeafBox(k, r, new Vector3(-0.45f, 0, -0.45f), new Vector3(0.45f, 1.3f, 0.45f), Hedge1, 10);
        if ((mask & 1) != 0) LeafBox(k, r, new Vector3(0.45f, 0, -0.45f), new Vector3(1.5f, 1.3f, 0.45f), Hedge1, 10);
        if ((mask & 2) != 0) LeafBox(k, r, new Vector3(-1.5f, 0, -0.45f), new Vector3(-0.45f, 1.3f, 0.45f), Hedge1, 10);
        if ((mask & 4) != 0) LeafBox(k, r, new Vector3(-0.45f, 0, 0.45f), new Vector3(0.45f, 1.3f, 1.5f), Hedge1, 10);
        if ((mask & 8) != 0) LeafBox(k, r, new Vector3(-0.45f, 0, -1.5f), new Vector3(0.45f, 1.3f, -0.45f), Hedge1, 10);
    }
    static void FlowerBed(MeshKit k, Rng r, int variant)
    {
        // The soil slab spans y 0 to 0.12. The boards along x are 2.7 long, so they cover the ends
        // of the 2.5-long boards along z.
        k.Set(Mat.Matte, new Color(0.22f, 0.15f, 0.1f)); k.Box(new Vector3(0, 0.06f, 0), new Vector3(2.5f, 0.12f, 2.5f));
        k.Set(Mat.Wood, MidWood);
        k.Box(new Vector3(0, 0.08f, 1.3f), new Vector3(2.7f, 0.16f, 0.1f)); k.Box(new Vector3(0, 0.08f, -1.3f), new Vector3(2.7f, 0.16f, 0.1f));
        k.Box(new Vector3(1.3f, 0.08f, 0), new Vector3(0.1f, 0.16f, 2.5f)); k.Box(new Vector3(-1.3f, 0.08f, 0), new Vector3(0.1f, 0.16f, 2.5f));
        // Variant 3, and any other value including negatives, falls to the last palette.
        Color[] palette = variant switch
        {
            0 => new[] { new Color(0.85f, 0.12f, 0.12f), new Color(0.95f, 0.8f, 0.15f) },
            1 => new[] { new Color(0.55f, 0.25f, 0.7f), new Color(0.95f, 0.95f, 0.92f) },
            2 => new[] { new Color(0.98f, 0.5f, 0.1f), new Color(0.95f, 0.85f, 0.25f), new Color(0.85f, 0.3f, 0.5f) },
            _ => new[] { new Color(0.9f, 0.35f, 0.55f), new Color(0.3f, 0.45f, 0.85f), new Color(0.98f, 0.95f, 0.9f) }
        };
        // Sixteen clumps lie within ±1, inside the soil's 1.25 half-width. Each clump has four
        // leaf cards and six blossom balls.
        for (int i = 0; i < 16; i++)
        {
            Vector3 c = new(r.Range(-1f, 1f), 0.24f, r.Range(-1f, 1f));
            k.Set(Mat.Leaves, new Color(0.3f, 0.48f, 0.2f));
            for (int j = 0; j < 4; j++)
                TreeFactory.Card(k, r, c + new Vector3(r.Range(-0.15f, 0.15f), r.Range(-0.05f, 0.1f), r.Range(-0.15f, 0.15f)), 0.32f, c, new Vector3(0.3f, 0.25f, 0.3f), new Color(0.32f, 0.5f, 0.22f), 0.2f);
            // Colours cycle by clump index. Two colours split the 16 clumps 8 and 8, and three
            // split them 6, 5 and 5.
            Color blossom = palette[i % palette.Length];
            k.Set(Mat.Matte, blossom);
            for (int j = 0; j < 6; j++)
                k.Sphere(c + new Vector3(r.Range(-0.2f, 0.2f), r.Range(0.12f, 0.3f), r.Range(-0.2f, 0.2f)), new Vector3(0.065f, 0.045f, 0.065f), 6, 3);
        }
    }
    /// <summary>
    /// The body runs from y 0.08 to 0.9 and widens from 0.26 to 0.29. The dark disc at 0.88, just
    /// under the rim, reads as the opening, and the torus at 0.9 with radius 0.29 matches the top
    /// edge.
    /// </summary>
    static void Bin(MeshKit k)
    {
        k.Set(Mat.Metal, new Color(0.18f, 0.32f, 0.22f));
        k.Cyl(new Vector3(0, 0.08f, 0), new Vector3(0, 0.9f, 0), 0.26f, 0.29f, 14, true, false);
        k.Set(Mat.Matte, new Color(0.05f, 0.05f, 0.05f)); k.Disc(new Vector3(0, 0.88f, 0), 0.26f, Vector3.Up, 14);
        k.Set(Mat.Metal, new Color(0.15f, 0.15f, 0.15f)); k.Torus(new Vector3(0, 0.9f, 0), Vector3.Up, 0.29f, 0.025f, 16, 5);
        // The 0.08-tall base box reaches exactly the body's bottom at 0.08.
        k.Box(new Vector3(0, 0.04f, 0), new Vector3(0.5f, 0.08f, 0.5f));
        // The label's back face is at z 0.28, just outside the wall, whose radius is about 0.277
        // at y 0.55.
        k.Set(Mat.Paint, White); k.Box(new Vector3(0, 0.55f, 0.285f), new Vector3(0.22f, 0.14f, 0.01f));
    }
    /// <summary>
    /// Stacked cylinders form the foot, the pole up to 3.3, a collar, the lantern from 3.4 to 3.72,
    /// a roof and a finial. The light at 3.5 sits inside the lantern, and a height of 4 clears the
    /// finial top at 3.95.
    /// </summary>
    static void LampPost(MeshKit k, StructModel m)
    {
        Color black = new(0.14f, 0.15f, 0.16f);
        k.Set(Mat.Metal, black); k.Cyl(Vector3.Zero, new Vector3(0, 0.35f, 0), 0.12f, 0.09f);
        k.Cyl(new Vector3(0, 0.35f, 0), new Vector3(0, 3.3f, 0), 0.06f, 0.045f);
        k.Cyl(new Vector3(0, 3.28f, 0), new Vector3(0, 3.4f, 0), 0.12f, 0.12f);
        k.Set(Mat.Light, new Color(1f, 0.82f, 0.55f)); k.Cyl(new Vector3(0, 3.4f, 0), new Vector3(0, 3.72f, 0), 0.15f, 0.2f, 8);
        // Black is set again because the lantern's Set would otherwise colour the roof and finial.
        k.Set(Mat.Metal, black); k.Cyl(new Vector3(0, 3.72f, 0), new Vector3(0, 3.86f, 0), 0.26f, 0.05f, 8);
        k.Sphere(new Vector3(0, 3.9f, 0), new Vector3(0.05f, 0.05f, 0.05f), 6, 4);
        m.Lights.Add(new LightSpot { Pos = new Vector3(0, 3.5f, 0), Color = new Color(1f, 0.8f, 0.55f), Range = 13, Energy = 1.6f });
        m.Height = 4f;
    }
    static void Gnome(MeshKit k, int variant)
    {
        // The variant picks the colour held in hat, which paints the body lathe. Values outside 0
        // to 2 take the last colour, and the pointed cap is always red.
        Color hat = variant switch { 0 => new Color(0.2f, 0.35f, 0.7f), 1 => new Color(0.25f, 0.5f, 0.25f), 2 => new Color(0.6f, 0.35f, 0.15f), _ => new Color(0.45f, 0.2f, 0.5f) };
        // Every part up to the matching Pop is placed relative to this Push.
        k.Push(Vector3.Zero, 0.4f);
        k.Set(Mat.Plaster, new Color(0.55f, 0.55f, 0.52f));
        k.Cyl(Vector3.Zero, new Vector3(0, 0.06f, 0), 0.24f, 0.22f, 10);               // base
        k.Set(Mat.Paint, new Color(0.25f, 0.15f, 0.08f));
        k.Sphere(new Vector3(0.08f, 0.1f, 0.03f), new Vector3(0.07f, 0.05f, 0.1f), 7, 4);   // shoes
        k.Sphere(new Vector3(-0.08f, 0.1f, 0.03f), new Vector3(0.07f, 0.05f, 0.1f), 7, 4);
        k.Set(Mat.Paint, hat); // body: a tapered cone
        // Profile points read as radius and height above the given origin. The body narrows to
        // radius 0.06 at height 0.46, so it ends at y 0.54, under the face sphere, which starts at
        // 0.48.
        k.Lathe(new Vector3(0, 0.08f, 0), new[] { new Vector2(0.15f, 0), new Vector2(0.17f, 0.12f), new Vector2(0.16f, 0.3f), new Vector2(0.12f, 0.42f), new Vector2(0.06f, 0.46f) }, 12);
        k.Set(Mat.Paint, new Color(0.1f, 0.08f, 0.06f)); k.Torus(new Vector3(0, 0.27f, 0), Vector3.Up, 0.165f, 0.018f, 12, 4); // belt
        k.Set(Mat.Paint, new Color(0.95f, 0.75f, 0.62f)); k.Sphere(new Vector3(0, 0.6f, 0), new Vector3(0.12f, 0.12f, 0.12f), 10, 7);   // face
        k.Sphere(new Vector3(0, 0.6f, 0.12f), new Vector3(0.035f, 0.03f, 0.035f), 6, 4);                                               // nose
        k.Set(Mat.Paint, new Color(0.96f, 0.96f, 0.94f)); k.Lathe(new Vector3(0, 0.33f, 0.06f), new[] { new Vector2(0, 0), new Vector2(0.09f, 0.08f), new Vector2(0.12f, 0.2f), new Vector2(0.1f, 0.27f) }, 10, false);
        k.Set(Mat.Paint, new Color(0.05f, 0.05f, 0.05f));
        k.Sphere(new Vector3(0.045f, 0.64f, 0.105f), new Vector3(0.015f, 0.012f, 0.01f), 5, 3);
        k.Sphere(new Vector3(-0.045f, 0.64f, 0.105f), new Vector3(0.015f, 0.012f, 0.01f), 5, 3);
        k.Box(new Vector3(0.048f, 0.672f, 0.105f), new Vector3(0.04f, 0.008f, 0.01f));
        k.Box(new Vector3(-0.048f, 0.666f, 0.105f), new Vector3(0.04f, 0.008f, 0.01f));
        k.Set(Mat.Paint, new Color(0.8f, 0.1f, 0.08f));
        // The profile closes to radius 0 at height 0.42, putting the cap's tip at y 1.08.
        k.Lathe(new Vector3(0, 0.66f, -0.01f), new[] { new Vector2(0.135f, 0), new Vector2(0.11f, 0.12f), new Vector2(0.06f, 0.28f), new Vector2(0, 0.42f) }, 12, true);
        k.Set(Mat.Metal, new Color(0.15f, 0.15f, 0.15f)); k.Box(new Vector3(0.2f, 0.3f, 0.06f), new Vector3(0.07f, 0.1f, 0.07f));
        // The glow box is smaller than the frame in x and y (0.05 by 0.07 against 0.07 by 0.1) but
        // deeper in z (0.075 against 0.07). It therefore shows only through the lantern's front
        // and back.
        k.Set(Mat.Light, new Color(1f, 0.75f, 0.35f, 0.6f)); k.Box(new Vector3(0.2f, 0.3f, 0.06f), new Vector3(0.05f, 0.07f, 0.075f));
        k.Pop();
    }
    /// <summary>
    /// The fountain is built bottom up: basin ring, floor, water, stem, lower bowl, pillar, upper
    /// bowl, then the figure. The basin water at 0.46 with radius 2.28 lies below the rim near 0.6
    /// and within the wall, whose inner radius runs from 2.25 to 2.3.
    /// </summary>
    static void Fountain(MeshKit k, StructModel m)
    {
        Color stone = new(0.78f, 0.75f, 0.68f);
        k.Set(Mat.Plaster, stone);
        k.Lathe(Vector3.Zero, new[] { new Vector2(2.45f, 0), new Vector2(2.5f, 0.45f), new Vector2(2.62f, 0.5f), new Vector2(2.62f, 0.58f), new Vector2(2.3f, 0.6f), new Vector2(2.25f, 0.2f) }, 32, false);
        k.Set(Mat.Tile, new Color(0.35f, 0.5f, 0.52f)); k.Disc(new Vector3(0, 0.2f, 0), 2.26f, Vector3.Up, 32);
        k.Set(Mat.Water, new Color(0.25f, 0.45f, 0.5f, 0.75f)); k.Disc(new Vector3(0, 0.46f, 0), 2.28f, Vector3.Up, 32);
        k.Set(Mat.Plaster, stone);
        k.Lathe(new Vector3(0, 0.2f, 0), new[] { new Vector2(0.38f, 0), new Vector2(0.3f, 0.3f), new Vector2(0.18f, 0.6f), new Vector2(0.22f, 1.0f), new Vector2(0.16f, 1.2f) }, 14, false);
        k.Lathe(new Vector3(0, 1.38f, 0), new[] { new Vector2(0.16f, 0), new Vector2(0.9f, 0.18f), new Vector2(1.05f, 0.32f), new Vector2(0.95f, 0.34f), new Vector2(0.1f, 0.2f) }, 24, true);
        k.Lathe(new Vector3(0, 1.6f, 0), new[] { new Vector2(0.12f, 0), new Vector2(0.09f, 0.5f), new Vector2(0.12f, 0.7f) }, 10, false);
        k.Lathe(new Vector3(0, 2.3f, 0), new[] { new Vector2(0.1f, 0), new Vector2(0.48f, 0.1f), new Vector2(0.55f, 0.2f), new Vector2(0.48f, 0.21f), new Vector2(0.08f, 0.15f) }, 18, true);
        k.Set(Mat.Water, new Color(0.3f, 0.5f, 0.55f, 0.7f));
        // The lower water at 1.69 with radius 0.93 sits inside that bowl's lip point at radius
        // 0.95, height 1.72. The upper water at 2.5 with radius 0.47 sits inside the lip point at
        // 0.48, 2.51.
        k.Disc(new Vector3(0, 1.69f, 0), 0.93f, Vector3.Up, 24); k.Disc(new Vector3(0, 2.5f, 0), 0.47f, Vector3.Up, 16);
        k.Set(Mat.Metal, new Color(0.45f, 0.36f, 0.22f));
        k.Sphere(new Vector3(0, 2.62f, 0), new Vector3(0.12f, 0.12f, 0.2f), 10, 6);
        k.Cyl(new Vector3(0, 2.62f, -0.18f), new Vector3(0, 2.75f, -0.32f), 0.06f, 0.01f, 6);
        m.Fountain = new Vector3(0, 2.75f, 0.12f); // the spout
        m.Height = 3f;
    }
    static void Campfire(MeshKit k, StructModel m, Rng r)
    {
        k.Set(Mat.Matte, new Color(0.08f, 0.07f, 0.06f)); k.Disc(new Vector3(0, 0.02f, 0), 0.75f, Vector3.Up, 16); // ashes
        // Thirteen stones lie on a 0.85 ring, with stone i at i/13 of a turn; stone 0 is at (0,
        // 0.05, 0.85). Each stone takes its own grey from Shade with r.
        for (int i = 0; i < 13; i++)
        {
            float a = i / 13f * MathF.PI * 2f;
            k.Set(Mat.Plaster, Shade(new Color(0.55f, 0.53f, 0.5f), r, 0.15f));
            k.Sphere(new Vector3(MathF.Sin(a) * 0.85f, 0.05f, MathF.Cos(a) * 0.85f), new Vector3(0.2f, 0.15f, 0.17f), 7, 4, -0.2f);
        }
        k.Set(Mat.Bark, new Color(0.35f, 0.27f, 0.2f));
        for (int i = 0; i < 4; i++) // logs half-burnt
        {
            // Each log starts 0.5 out at y 0.06 and ends 0.05 past the centre at y 0.38, so the
            // four lean together in a cone. The 0.4 rad offset turns them off the axes.
            float a = i / 4f * MathF.PI * 2f + 0.4f; var d = new Vector3(MathF.Sin(a), 0, MathF.Cos(a));
            k.Cyl(d * 0.5f + Vector3.Up * 0.06f, -d * 0.05f + Vector3.Up * 0.38f, 0.07f, 0.06f, 7);
        }
        for (int i = 0; i < 8; i++) // log seats
        {
            // The seats sit every 45 degrees at radius 2.12, well outside the stone ring. Each is
            // a 0.42-tall bark cylinder topped with a cut-wood disc.
            float a = i / 8f * MathF.PI * 2f; var c = new Vector3(MathF.Sin(a) * 2.12f, 0, MathF.Cos(a) * 2.12f);
            k.Set(Mat.Bark, Shade(new Color(0.42f, 0.33f, 0.24f), r, 0.12f));
            k.Cyl(c, c + Vector3.Up * 0.42f, 0.24f, 0.22f, 10, false, false);
            k.Set(Mat.Wood, new Color(0.72f, 0.58f, 0.4f)); k.Disc(c + Vector3.Up * 0.42f, 0.22f, Vector3.Up, 10);
        }
        // The beam rises from the ground at (1.4, 1) to y 0.6 at (0.8, 0.55), and the small white
        // box caps its upper end.
        k.Set(Mat.Wood, new Color(0.5f, 0.38f, 0.24f)); k.Beam(new Vector3(1.4f, 0, 1f), new Vector3(0.8f, 0.6f, 0.55f), 0.02f);
        k.Set(Mat.Matte, White); k.Box(new Vector3(0.8f, 0.6f, 0.55f), new Vector3(0.05f, 0.05f, 0.05f));
        k.Set(Mat.Plastic, new Color(0.1f, 0.6f, 0.75f)); k.BoxYaw(new Vector3(-1.3f, 0.015f, 1.5f), new Vector3(0.11f, 0.03f, 0.27f), 0.7f);
        // Fire sits just above the ashes and smoke higher at 0.9, with a warm light at 0.7 between
        // them.
        m.Fire = Vector3.Up * 0.08f;
        m.Smoke = new Vector3(0, 0.9f, 0);
        m.Lights.Add(new LightSpot { Pos = new Vector3(0, 0.7f, 0), Color = new Color(1f, 0.55f, 0.2f), Range = 9, Energy = 2.2f });
        m.Height = 1f;
    }
    static void PicnicTable(MeshKit k, Vector3 c)
    {
        // The table is drawn around c, and the Pop at the end restores the caller's space.
        k.Push(c, 0);
        k.Set(Mat.Wood, MidWood);
        // Four 0.16-wide boards sit 0.18 apart, at z -0.27 to 0.27, leaving 0.02 gaps. The top
        // spans z -0.35 to 0.35 at y 0.74.
        for (int i = 0; i < 4; i++) k.Box(new Vector3(0, 0.74f, -0.27f + i * 0.18f), new Vector3(1.9f, 0.045f, 0.16f));
        k.Box(new Vector3(0, 0.44f, 0.75f), new Vector3(1.9f, 0.045f, 0.28f));
        k.Box(new Vector3(0, 0.44f, -0.75f), new Vector3(1.9f, 0.045f, 0.28f));
        k.Set(Mat.Wood, DarkWood);
        // The loop value is the x position of each end frame, at ±0.75. Two beams cross from z
        // ±0.55 on the ground to just past the middle under the top. A crossbar at 0.4, 1.75 long
        // in z, reaches under both seats at ±0.75.
        foreach (float z in new[] { -0.75f, 0.75f })
        {
            k.Beam(new Vector3(z, 0, 0.55f), new Vector3(z, 0.72f, -0.05f), 0.07f);
            k.Beam(new Vector3(z, 0, -0.55f), new Vector3(z, 0.72f, 0.05f), 0.07f);
            k.Box(new Vector3(z, 0.4f, 0), new Vector3(0.07f, 0.06f, 1.75f));
        }
        k.Pop();
    }
    static void Picnic(MeshKit k, StructModel m)
    {
        // The tables sit diagonally opposite. The bin gets its own Push and Pop because it draws
        // around the origin.
        PicnicTable(k, new Vector3(-1.4f, 0, -1.2f)); PicnicTable(k, new Vector3(1.4f, 0, 1.2f));
        k.Push(new Vector3(2.4f, 0, -2.3f), 0); Bin(k); k.Pop();
        // The red cylinder stands on the first table's top, whose boards end at 0.74 + 0.0225 =
        // 0.7625. Its base at 0.765 is offset (0.3, -0.05) from that table's centre.
        k.Set(Mat.Plastic, new Color(0.75f, 0.05f, 0.05f)); k.Cyl(new Vector3(-1.1f, 0.765f, -1.25f), new Vector3(-1.1f, 0.95f, -1.25f), 0.03f, 0.025f, 6); m.Height = 1;
    }
    static void Boules(MeshKit k, StructModel m, Rng r)
    {
        k.Set(Mat.Wood, new Color(0.45f, 0.33f, 0.22f));
        // End boards at z ±5.9 and side boards at x ±2.9 enclose a 5.8 by 11.8 court.
        k.Box(new Vector3(0, 0.07f, 5.9f), new Vector3(5.8f, 0.14f, 0.12f)); k.Box(new Vector3(0, 0.07f, -5.9f), new Vector3(5.8f, 0.14f, 0.12f));
        k.Box(new Vector3(2.9f, 0.07f, 0), new Vector3(0.12f, 0.14f, 11.8f)); k.Box(new Vector3(-2.9f, 0.07f, 0), new Vector3(0.12f, 0.14f, 11.8f));
        k.Set(Mat.Chrome, new Color(0.7f, 0.7f, 0.72f));
        // Each ball draws its x and z from r. The first three shift 1.5 toward +z (z 0.3 to 2.7),
        // and the rest shift 1 toward -z (z -2.2 to 0.2).
        for (int i = 0; i < 6; i++)
            k.Sphere(new Vector3(r.Range(-0.8f, 0.8f), 0.04f, r.Range(-1.2f, 1.2f) + (i < 3 ? 1.5f : -1f)), new Vector3(0.04f, 0.04f, 0.04f), 8, 5);
        k.Set(Mat.Plastic, new Color(0.95f, 0.5f, 0.05f)); k.Sphere(new Vector3(0.2f, 0.02f, 0.4f), new Vector3(0.017f, 0.017f, 0.017f), 6, 4); // cochonnet
        // The bench stands on the -x side, turned a quarter turn. The sign faces it from x 2.65,
        // just inside the board at 2.9, turned the opposite way.
        Bench(k, new Vector3(-2.6f, 0, -1), MathF.PI / 2, 1.5f);
        k.Set(Mat.Matte, new Color(0.12f, 0.2f, 0.15f));
        PostSign(k, m, new Vector3(2.65f, 0, 0), -MathF.PI / 2, 1.2f, 0.6f, 1.7f, new Color(0.1f, 0.1f, 0.1f), Loc.N("MAURICE 12\nBERNARD 13\n(disputed)"), 0.0035f, White);
        m.Height = 1.5f;
    }
}
