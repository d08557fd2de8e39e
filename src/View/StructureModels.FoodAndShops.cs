/*
 * Builds procedural meshes for seven food and shop structures. Each builder adds geometry to the
 * MeshKit and fills the StructModel with sign boards, lights, an optional smoke point and a
 * height. Every k.Set call picks the material and colour for the shapes that follow it, so each
 * Set has to come before the parts it colours. Each Push is paired with a Pop before unrelated
 * parts are added, so local offsets and rotations don't leak into later geometry. Some builders
 * take a variant index that chooses colours from fixed tables, and some take an Rng that they pass
 * on only to Planter.
 */
using System;
using Godot;
using CampingManager.Core;
using CampingManager.Content;

namespace CampingManager.View;

public static partial class StructureModels
{
    /// <summary>Friendly ice-cream van: cabinet, pastel awning, flavour boards, queue poles.
    /// The scoop prices go through Loc: the player sees their own language.</summary>
    static void IceCreamStand(MeshKit k, StructModel m, int variant)
    {
        // The same pastel drives the van body, the canopy stripes and nothing else, so body and
        // awning always match within one variant.
        var body = Pastel[variant];
        // the van body
        k.Set(Mat.Paint, body);
        // Body spans y 0.38 to 1.12, and the wheel hubs sit at y 0.38, so the body rests on the
        // wheel axles; the white cap box on the next line overlaps its top edge.
        k.BoxMinMax(new Vector3(-1.05f, 0.38f, -0.9f), new Vector3(1.05f, 1.12f, 0.45f));
        k.Set(Mat.Paint, White);
        k.BoxMinMax(new Vector3(-1.08f, 1.10f, -0.93f), new Vector3(1.08f, 1.16f, 0.48f));
        k.BoxMinMax(new Vector3(-1.07f, 0.55f, 0.45f), new Vector3(1.07f, 0.62f, 0.47f));
        // These six tub colours are reused further down for the sundae scoops (indices 1, 3 and
        // 2), so reordering them changes the landmark too.
        var stripe = new[] { new Color(0.98f, 0.95f, 0.85f), new Color(0.95f, 0.55f, 0.65f),
                             new Color(0.5f, 0.3f, 0.18f), new Color(0.6f, 0.9f, 0.7f), new Color(0.98f, 0.85f, 0.3f), new Color(0.65f, 0.45f, 0.8f) };
        // Lays the six tubs out as a 3 by 2 grid: i % 3 picks the column and i / 3 the row. For
        // example, i = 4 gives x = -0.75 + 0.5 = -0.25 and z = -0.45 + 0.45 = 0.
        for (int i = 0; i < 6; i++) { k.Set(Mat.Matte, stripe[i]);
            k.Box(new Vector3(-0.75f + (i % 3) * 0.5f, 1.2f, -0.45f + (i / 3) * 0.45f), new Vector3(0.4f, 0.08f, 0.36f), false); }
        // serving window tilted up
        k.Set(Mat.Glass, new Color(0.7f, 0.8f, 0.85f));
        // Tilts the glass by -0.35 rad about the x axis around a pivot above the roof; the box is
        // drawn at the local origin, so the tilt is centred on that point.
        k.Push(new Transform3D(new Basis(Vector3.Right, -0.35f), new Vector3(0f, 1.32f, -0.2f)));
        k.Box(Vector3.Zero, new Vector3(1.9f, 0.02f, 1.0f), false);
        k.Pop();
        Wheel(k, new Vector3(-1.1f, 0.38f, -0.25f), Vector3.Right, 0.32f, 0.06f);
        Wheel(k, new Vector3(1.1f, 0.38f, -0.25f), Vector3.Right, 0.32f, 0.06f);
        // awning frame and canopy
        k.Set(Mat.Metal, new Color(0.7f, 0.7f, 0.72f));
        k.Box(new Vector3(0f, 0.20f, 0.35f), new Vector3(0.06f, 0.4f, 0.06f), false);
        k.Set(Mat.Metal, White);
        // Four corner poles run from the roof cap at 1.15 up to 2.35, just above the canopy height
        // of 2.3, so the canopy reads as resting on them.
        foreach (var (px, pz) in new[] { (-1.1f, -1.0f), (1.1f, -1.0f), (-1.1f, 0.55f), (1.1f, 0.55f) })
            k.Cyl(new Vector3(px, 1.15f, pz), new Vector3(px, 2.35f, pz), 0.025f, 0.025f, 6);
        Canopy(k, -1.3f, 1.3f, -1.2f, 0.9f, 2.3f, body, White, 8, 0.12f);
        // sundae on top (the proud landmark)
        k.Set(Mat.Paint, new Color(0.82f, 0.6f, 0.3f));
        // The cone's radius grows from 0.03 at y 2.45 to 0.3 at y 3.25, so it points down like a
        // wafer. The three scoops are then stacked from 3.35 to 3.85 with shrinking radii.
        k.Cyl(new Vector3(0f, 2.45f, -0.15f), new Vector3(0f, 3.25f, -0.15f), 0.03f, 0.3f, 12);
        k.Set(Mat.Paint, stripe[1]);
        k.Sphere(new Vector3(0f, 3.35f, -0.15f), new Vector3(0.32f, 0.28f, 0.32f), 12, 7);
        k.Set(Mat.Paint, stripe[3]);
        k.Sphere(new Vector3(0f, 3.62f, -0.15f), new Vector3(0.27f, 0.24f, 0.27f), 12, 7);
        k.Set(Mat.Paint, stripe[2]);
        k.Sphere(new Vector3(0f, 3.85f, -0.15f), new Vector3(0.2f, 0.18f, 0.2f), 10, 6);
        k.Set(Mat.Paint, new Color(0.85f, 0.1f, 0.15f));
        k.Sphere(new Vector3(0.02f, 4.05f, -0.15f), new Vector3(0.07f, 0.07f, 0.07f), 8, 5);
        // flavour list + queue pole
        Board(k, m, new Vector3(0f, 0.85f, 0.50f), 0f, 1.7f, 0.36f, White, "{name}", 0.0026f, new Color(0.55f, 0.2f, 0.35f), false);
        PostSign(k, m, new Vector3(1.35f, 0f, 1.0f), -0.4f, 0.8f, 0.7f, 1.4f, new Color(0.15f, 0.15f, 0.15f),
            Loc.N("1 scoop .. 3.50\n2 scoops .. 6.50\n3 scoops ...\nask a grown-up"), 0.0017f, White);
        // The warm light sits in front of the van at z 0.4 under the awning. Height 4.2 clears the
        // cherry's top at about 4.12.
        m.Lights.Add(new LightSpot { Pos = new Vector3(0f, 2.0f, 0.4f), Color = new Color(1f, 0.85f, 0.75f), Range = 6f, Energy = 1.1f });
        m.Height = 4.2f;
    }

    /// <summary>Quaint coffee cart: steel frame, striped awning, espresso gleam.</summary>
    static void CoffeeCart(MeshKit k, StructModel m, int variant)
    {
        // Indexing a four-entry array means variant must be 0 to 3, or it throws
        // IndexOutOfRangeException. The chosen colour is also reused for the name text on the
        // board below.
        var canopy = new[] { new Color(0.2f, 0.32f, 0.26f), new Color(0.45f, 0.25f, 0.15f),
                             new Color(0.15f, 0.2f, 0.32f), new Color(0.6f, 0.15f, 0.12f) }[variant];
        // cart body
        k.Set(Mat.Paint, canopy);
        k.BoxMinMax(new Vector3(-0.85f, 0.42f, -1.0f), new Vector3(0.85f, 1.05f, 0.35f));
        // The back panel and the two side panels on the next lines rise from the counter top at
        // 1.05 to 1.9, forming an open-fronted booth under the roof slab.
        k.BoxMinMax(new Vector3(-0.85f, 1.05f, -1.0f), new Vector3(0.85f, 1.9f, -0.85f));   // counter flap
        k.BoxMinMax(new Vector3(-0.85f, 1.05f, -1.0f), new Vector3(-0.75f, 1.9f, 0.35f));
        k.BoxMinMax(new Vector3(0.75f, 1.05f, -1.0f), new Vector3(0.85f, 1.9f, 0.35f));
        k.BoxMinMax(new Vector3(-0.9f, 1.9f, -1.05f), new Vector3(0.9f, 1.98f, 0.4f));
        // The box is offset 0.42 along local z, which is half its 0.84 depth, so after the -1.2
        // rad tilt one edge stays on the pivot and the hatch swings open from that edge.
        k.Push(new Transform3D(new Basis(Vector3.Right, -1.2f), new Vector3(0f, 1.94f, 0.38f)));  // customer hatch roof
        k.Box(new Vector3(0f, 0f, 0.42f), new Vector3(1.7f, 0.04f, 0.84f), false);
        k.Pop();
        k.Set(Mat.Wood, MidWood);
        k.BoxMinMax(new Vector3(-0.9f, 1.05f, 0.1f), new Vector3(0.9f, 1.1f, 0.5f));  // serving ledge
        // espresso machine with its group heads
        k.Set(Mat.Chrome, new Color(0.82f, 0.82f, 0.85f));
        k.BoxMinMax(new Vector3(-0.55f, 1.1f, -0.75f), new Vector3(0.25f, 1.6f, -0.3f));
        k.Cyl(new Vector3(-0.3f, 1.35f, -0.3f), new Vector3(-0.3f, 1.35f, -0.15f), 0.04f, 0.04f, 6);
        k.Cyl(new Vector3(0f, 1.35f, -0.3f), new Vector3(0f, 1.35f, -0.15f), 0.04f, 0.04f, 6);
        // stack of cups
        k.Set(Mat.Plastic, White);
        // Each cup is 0.08 tall and the step is 0.09, so the four cups stack with a 0.01 gap, from
        // y 1.10 up to 1.45.
        for (int i = 0; i < 4; i++)
            k.Cyl(new Vector3(0.45f, 1.10f + i * 0.09f, -0.5f), new Vector3(0.45f, 1.18f + i * 0.09f, -0.5f), 0.045f, 0.05f, 8);
        Wheel(k, new Vector3(-0.9f, 0.32f, -0.6f), Vector3.Right, 0.28f, 0.06f);
        Wheel(k, new Vector3(0.9f, 0.32f, -0.6f), Vector3.Right, 0.28f, 0.06f);
        // The third, smaller wheel sits forward at z 0.75. The beam after it runs from the body
        // front down to that wheel's hub, acting as the front fork.
        Wheel(k, new Vector3(0f, 0.32f, 0.75f), Vector3.Right, 0.26f, 0.06f);
        k.Set(Mat.Metal, Anthracite);
        k.Beam(new Vector3(0f, 0.6f, 0.35f), new Vector3(0f, 0.32f, 0.75f), 0.05f, null);
        // giant cup on the roof
        k.Set(Mat.Plastic, White);
        k.Cyl(new Vector3(0f, 1.98f, -0.3f), new Vector3(0f, 2.5f, -0.3f), 0.20f, 0.28f, 14, true, false);
        k.Set(Mat.Matte, new Color(0.35f, 0.2f, 0.1f));
        // The coffee disc sits at 2.45, just under the cup rim at 2.5, and its radius of 0.26 is a
        // little inside the top radius of 0.28.
        k.Disc(new Vector3(0f, 2.45f, -0.3f), 0.26f, Vector3.Up, 14);  // espresso surface
        // The handle centre at x 0.3 lies just outside the cup's 0.28 top radius, so the torus
        // meets the wall instead of floating or sinking in.
        k.Set(Mat.Plastic, White); k.Torus(new Vector3(0.3f, 2.22f, -0.3f), Vector3.Back, 0.10f, 0.03f, 10, 5);  // cup handle
        Board(k, m, new Vector3(0f, 0.75f, 0.37f), 0f, 1.5f, 0.38f, new Color(0.95f, 0.9f, 0.8f), "{name}", 0.0024f, canopy, false);
        PostSign(k, m, new Vector3(-1.2f, 0f, 1.0f), 0.45f, 0.7f, 0.8f, 1.3f, new Color(0.12f, 0.12f, 0.12f),
            Loc.N("FLAT WHITE 3.00\nOAT? FINE.\nDECAF?\n...why?"), 0.0017f, White);
        m.Lights.Add(new LightSpot { Pos = new Vector3(0f, 1.7f, 0.6f), Color = new Color(1f, 0.85f, 0.65f), Range = 5f, Energy = 1.0f });
        m.Height = 2.6f;
    }

    /// <summary>A crime-prone vending machine on a concrete plinth, with a bin beside it.</summary>
    static void VendingMachine(MeshKit k, StructModel m, int variant)
    {
        // Like the coffee cart, this four-colour table limits variant to 0 to 3. The colour is
        // also darkened by 0.3 for the brand board.
        var body = new[] { new Color(0.75f, 0.12f, 0.12f), new Color(0.12f, 0.35f, 0.7f),
                           new Color(0.15f, 0.15f, 0.17f), new Color(0.15f, 0.55f, 0.35f) }[variant];
        // plinth + cabinet
        Plinth(k, -0.75f, -0.6f, 0.75f, 0.85f, 0.08f);
        k.Set(Mat.Paint, body);
        // The cabinet starts at y 0.08, matching the last Plinth argument, so it sits on the
        // plinth instead of intersecting it.
        k.BoxMinMax(new Vector3(-0.55f, 0.08f, -0.45f), new Vector3(0.55f, 2.0f, 0.4f));
        // product spirals behind the glass
        k.Set(Mat.Light, new Color(0.9f, 0.95f, 1f, 0.35f));
        // The pane uses alpha 0.35, so the product spirals drawn next stay visible through it.
        k.BoxMinMax(new Vector3(-0.45f, 0.75f, 0.39f), new Vector3(0.2f, 1.88f, 0.41f));
        var prize = new[] { new Color(0.85f, 0.1f, 0.1f), new Color(0.95f, 0.75f, 0.1f),
                            new Color(0.2f, 0.6f, 0.25f), new Color(0.25f, 0.4f, 0.85f), new Color(0.95f, 0.5f, 0.1f) };
        for (int shelf = 0; shelf < 5; shelf++)
            for (int row = 0; row < 4; row++)
            {
                // The colour index (shelf + row * 2) % 5 shifts each row by two colours. For
                // example, shelf 1, row 2 gives 5 % 5 = 0 (red), so neighbouring cells rarely
                // repeat.
                k.Set(Mat.Plastic, prize[(shelf + row * 2) % prize.Length]);
                // Four columns 0.16 apart (x -0.38 to 0.10) and five shelves 0.21 apart (y 0.80 to
                // 1.78) fit inside the pane, which spans x -0.45 to 0.2 and y 0.75 to 1.88.
                k.Cyl(new Vector3(-0.38f + row * 0.16f, 0.80f + shelf * 0.21f, 0.42f),
                      new Vector3(-0.38f + row * 0.16f, 0.94f + shelf * 0.21f, 0.42f), 0.04f, 0.04f, 7);
            }
        // coin slot panel and the dispense flap
        k.Set(Mat.Metal, new Color(0.25f, 0.25f, 0.27f));
        k.BoxMinMax(new Vector3(0.25f, 0.9f, 0.4f), new Vector3(0.48f, 1.6f, 0.43f));
        k.Set(Mat.Light, new Color(0.3f, 1f, 0.4f, 0.8f));
        // A small green glowing strip near the top of the coin panel.
        k.Box(new Vector3(0.36f, 1.5f, 0.435f), new Vector3(0.14f, 0.06f, 0.01f), false);
        k.Set(Mat.Matte, new Color(0.05f, 0.05f, 0.05f));
        k.BoxMinMax(new Vector3(-0.4f, 0.25f, 0.4f), new Vector3(0.2f, 0.5f, 0.42f));
        // brand sign over the window and refund label
        Board(k, m, new Vector3(0f, 1.94f, 0.41f), 0f, 1.0f, 0.10f, body.Darkened(0.3f), "{name}", 0.0012f, White, true);
        Board(k, m, new Vector3(0.36f, 1.2f, 0.45f), 0f, 0.2f, 0.22f, new Color(0.98f, 0.95f, 0.6f),
            Loc.N("may keep\nyour coin\nsorry"), 0.0007f, new Color(0.1f, 0.1f, 0.1f), false);
        // the bin for guests
        k.Push(new Vector3(0.95f, 0f, 0.10f));
        Bin(k); k.Pop();
        m.Lights.Add(new LightSpot { Pos = new Vector3(0f, 1.3f, 0.9f), Color = new Color(0.85f, 0.95f, 1f), Range = 4f, Energy = 0.9f });
        m.Height = 2.2f;
    }

    /// <summary>French bakery shop: plastered walls, terracotta roof, display windows, chimney and the
    /// fresh-bread smoke.</summary>
    static void Bakery(MeshKit k, StructModel m, int variant, Rng r)
    {
        // The wall colour is rotated by one entry: variant 0 uses Render[1] and variant 3 wraps to
        // Render[0].
        var wall = Render[(variant + 1) % 4];
        var awning = new Color(0.55f, 0.3f, 0.2f);
        House(k, -2.7f, -2.6f, 2.7f, 1.3f, 2.7f, 4.0f, Mat.Plaster, wall, new Color(0.62f, 0.28f, 0.18f), new Color(0.4f, 0.24f, 0.14f));
        Door(k, new Vector3(0f, 0.15f, 1.30f), 1.0f, 2.1f, Vector3.Back, new Color(0.45f, 0.28f, 0.16f), new Color(0.4f, 0.24f, 0.14f), true);
        // display window either side with a shelf of pastries
        foreach (var x in new[] { -1.65f, 1.65f })
        {
            Window(k, new Vector3(x, 1.4f, 1.30f), 1.5f, 1.1f, Vector3.Back, new Color(0.4f, 0.24f, 0.14f), true, false);
            k.Set(Mat.Wood, MidWood);
            k.Box(new Vector3(x, 1.0f, 1.18f), new Vector3(1.4f, 0.04f, 0.25f), false);
            k.Set(Mat.Matte, new Color(0.78f, 0.5f, 0.22f));
            // Pastry x runs from x - 0.5 to x + 0.49 in steps of 0.33, which stays within the
            // 1.4-wide shelf.
            for (int i = 0; i < 4; i++)
                k.Sphere(new Vector3(x - 0.5f + i * 0.33f, 1.08f, 1.18f), new Vector3(0.14f, 0.07f, 0.09f), 8, 4);
        }
        // striped awning over the front
        Canopy(k, -2.6f, 2.6f, 1.3f, 2.3f, 2.45f, awning, new Color(0.95f, 0.88f, 0.75f), 12, 0.30f);
        // chimney with the baking smoke
        k.Set(Mat.Plaster, new Color(0.65f, 0.4f, 0.32f));
        k.Box(new Vector3(1.6f, 3.9f, -1.2f), new Vector3(0.5f, 1.4f, 0.5f), false);
        // The chimney box is centred at 3.9 with height 1.4, so its top is at 4.6; the smoke point
        // sits 0.1 above that, on the same x and z.
        m.Smoke = new Vector3(1.6f, 4.7f, -1.2f);
        // wall bracket with a hanging croissant sign
        k.Set(Mat.Metal, Anthracite);
        k.Beam(new Vector3(-2.7f, 2.4f, 1.35f), new Vector3(-2.7f, 2.4f, 2.15f), 0.04f, null);
        k.Set(Mat.Paint, new Color(0.88f, 0.65f, 0.25f));
        for (int i = 0; i < 7; i++)
        {
            // Spreads seven buns over the angle -1.2 to 1.2 rad. With y = 2.1 - cos(a) * 0.12, the
            // middle bun (a = 0) hangs lowest at 1.98 and the ends rise to about 2.06, forming a
            // drooping crescent.
            float a = (i / 6f - 0.5f) * 2.4f;
            // Size tapers from 0.16 at the middle bun (i = 3) by 0.03 per step, down to 0.07 at
            // both tips.
            float s = 0.16f - Mathf.Abs(i - 3) * 0.03f;
            k.Sphere(new Vector3(-2.7f + Mathf.Sin(a) * 0.32f, 2.1f - Mathf.Cos(a) * 0.12f, 1.9f), new Vector3(s, s, s * 0.8f), 8, 5);
        }
        Board(k, m, new Vector3(0f, 2.95f, 1.35f), 0f, 2.6f, 0.38f, new Color(0.95f, 0.9f, 0.8f), "{name}", 0.0032f, new Color(0.4f, 0.24f, 0.14f), false);
        PostSign(k, m, new Vector3(2.5f, 0f, 2.6f), -0.35f, 0.8f, 0.8f, 1.3f, new Color(0.12f, 0.12f, 0.12f),
            Loc.N("CROISSANTS: YES\nBAGUETTES: LONG\nCRUMBS: FREE"), 0.0017f, White);
        // box of herbs by the door
        Planter(k, r, new Vector3(-1.65f, 0.12f, 1.6f), 1.3f);
        m.Lights.Add(new LightSpot { Pos = new Vector3(0f, 2.3f, 2.0f), Color = new Color(1f, 0.8f, 0.55f), Range = 7f, Energy = 1.2f });
        m.Height = 4.5f;
    }

    /// <summary>Proper French restaurant terrace: wood deck, striped awning, laid tables, string lights,
    /// chalkboard menu.</summary>
    static void Bistro(MeshKit k, StructModel m, int variant, Rng r)
    {
        // This four-entry table limits variant to 0 to 3. The colour goes to the House walls
        // below, not to the awning, which is a fixed dark red canvas.
        var awning = new[] { new Color(0.86f, 0.75f, 0.6f), new Color(0.9f, 0.88f, 0.82f),
                             new Color(0.7f, 0.42f, 0.32f), new Color(0.78f, 0.8f, 0.7f) }[variant];
        var trim = new Color(0.32f, 0.12f, 0.12f);
        // building back wall, set back so the terrace reads open
        House(k, -4.4f, -4.4f, 4.4f, -1.6f, 3.2f, 4.6f, Mat.Plaster, awning, new Color(0.55f, 0.25f, 0.18f), trim);
        Door(k, new Vector3(0f, 0.15f, -1.6f), 1.2f, 2.3f, Vector3.Back, trim, White, true);
        foreach (float x in new[] { -3f, -1.6f, 1.6f, 3f })
            Window(k, new Vector3(x, 1.6f, -1.6f), 0.9f, 1.6f, Vector3.Back, trim, false, true);
        // awning across the whole facade
        k.Set(Mat.Canvas, new Color(0.5f, 0.1f, 0.12f));
        // The first quad slopes down from 2.75 at the wall to 2.35 at z -0.5. The second hangs
        // almost vertically from there to 2.12 as a valance.
        k.Quad2(new Vector3(-4.4f, 2.75f, -1.6f), new Vector3(4.4f, 2.75f, -1.6f),
                new Vector3(4.4f, 2.35f, -0.5f), new Vector3(-4.4f, 2.35f, -0.5f));
        k.Quad2(new Vector3(-4.4f, 2.35f, -0.5f), new Vector3(4.4f, 2.35f, -0.5f),
                new Vector3(4.4f, 2.12f, -0.48f), new Vector3(-4.4f, 2.12f, -0.48f));
        // the deck: a low wood platform
        k.Set(Mat.Wood, new Color(0.55f, 0.4f, 0.28f));
        // The deck runs from the wall plane at z -1.6 out to 4.4, covering the whole terrace that
        // the tables, planters and light posts stand on.
        k.BoxMinMax(new Vector3(-4.4f, 0f, -1.6f), new Vector3(4.4f, 0.05f, 4.4f));
        var iron = new Color(0.15f, 0.18f, 0.16f);
        // Four tables at the corners of a 5.4 by 2.8 rectangle, plus one in the centre. The
        // per-table Set calls repeat because each part below switches material.
        foreach (var (px, pz) in new[] { (-2.7f, 0.4f), (2.7f, 0.4f), (-2.7f, 3.2f), (2.7f, 3.2f), (0f, 1.9f) })
        {
            k.Set(Mat.Metal, Anthracite);
            k.Cyl(new Vector3(px, 0.05f, pz), new Vector3(px, 0.72f, pz), 0.04f, 0.04f, 6);
            k.Cyl(new Vector3(px, 0.05f, pz), new Vector3(px, 0.08f, pz), 0.25f, 0.25f, 10);  // table foot
            k.Set(Mat.Cloth, White); k.Cyl(new Vector3(px, 0.6f, pz), new Vector3(px, 0.76f, pz), 0.5f, 0.48f, 16, false);   // tablecloth
            k.Set(Mat.Light, new Color(1f, 0.8f, 0.45f, 0.9f));
            k.Cyl(new Vector3(px, 0.76f, pz), new Vector3(px, 0.88f, pz), 0.025f, 0.025f, 6);                                 // candle
            k.Set(Mat.Glass, new Color(0.6f, 0.15f, 0.2f));
            k.Cyl(new Vector3(px + 0.2f, 0.76f, pz + 0.1f), new Vector3(px + 0.2f, 0.9f, pz + 0.1f), 0.035f, 0.03f, 6);
            // two chairs per table, facing each other
            Chair(k, new Vector3(px - 0.65f, 0.05f, pz), Mathf.Pi / 2, iron);
            Chair(k, new Vector3(px + 0.65f, 0.05f, pz), -Mathf.Pi / 2, iron);
        }
        // potted herbs along both sides
        for (int i = 0; i < 3; i++)
        {
            // Three planters on each side at z -0.6, 1.1 and 2.8, just inside the deck's x edges
            // of plus or minus 4.4.
            Planter(k, r, new Vector3(-4.2f, 0.05f, -0.6f + i * 1.7f), 0.4f);
            Planter(k, r, new Vector3(4.2f, 0.05f, -0.6f + i * 1.7f), 0.4f);
        }
        // posts carrying the string lights
        k.Set(Mat.Wood, DarkWood);
        // The uprights are 2.9 tall and centred at 1.45, so their tops reach 2.9; every
        // string-light catenary starts at 2.85, just below that.
        foreach (var px in new[] { -4.3f, 4.3f })
            k.Box(new Vector3(px, 1.45f, 4.3f), new Vector3(0.10f, 2.9f, 0.10f), false);  // uprights at the outer edge
        // One strand spans the front edge, two run back along the sides to z -0.5 under the awning
        // edge, and one crosses the terrace diagonally with the deepest sag of 0.5.
        Catenary(k, new Vector3(-4.3f, 2.85f, 4.3f), new Vector3(4.3f, 2.85f, 4.3f), 0.35f, 0.45f, Anthracite);
        Catenary(k, new Vector3(-4.3f, 2.85f, 4.3f), new Vector3(-4.3f, 2.7f, -0.5f), 0.30f, 0.45f, Anthracite);
        Catenary(k, new Vector3(4.3f, 2.85f, 4.3f), new Vector3(4.3f, 2.7f, -0.5f), 0.30f, 0.45f, Anthracite);
        Catenary(k, new Vector3(-4.3f, 2.85f, 4.3f), new Vector3(4.3f, 2.7f, -0.5f), 0.5f, 0.45f, Anthracite);
        Board(k, m, new Vector3(0f, 3.0f, -1.55f), 0f, 3.2f, 0.42f, trim, "{name}", 0.0036f, new Color(0.98f, 0.9f, 0.7f), true);
        // chalkboard menu by the door
        Board(k, m, new Vector3(-0.95f, 1.4f, -1.52f), 0f, 0.55f, 0.75f, new Color(0.1f, 0.1f, 0.1f),
            Loc.N("SOUP OF\nTHE DAY:\nyesterday's"), 0.0014f, White, false);
        // Two lights are staggered in x and z, so the terrace is lit front and back.
        m.Lights.Add(new LightSpot { Pos = new Vector3(-1.5f, 2.4f, 1.5f), Color = new Color(1f, 0.78f, 0.5f), Range = 9f, Energy = 1.3f });
        m.Lights.Add(new LightSpot { Pos = new Vector3(1.5f, 2.4f, 2.5f), Color = new Color(1f, 0.78f, 0.5f), Range = 9f, Energy = 1.3f });
        m.Height = 5.0f;
    }

    /// <summary>Cookout spot: two barrel grills, picnic table, cooler, bin. Bring charcoal.</summary>
    static void Grill(MeshKit k, StructModel m)
    {
        // Both grills use identical geometry, mirrored at x plus or minus 1.4; c is each barrel's
        // centre at height 0.85.
        foreach (float px in new[] { -1.4f, 1.4f })
        {
            var c = new Vector3(px, 0.85f, -1.25f);
            // barrel grill body
            k.Set(Mat.Metal, new Color(0.12f, 0.12f, 0.13f));
            // The barrel is built along local z from -0.5 to 0.5 inside a frame pushed to c with a
            // pi/2 turn, then popped before the legs, which use world coordinates.
            k.Push(c, Mathf.Pi / 2);
            k.Cyl(new Vector3(0f, 0f, -0.5f), new Vector3(0f, 0f, 0.5f), 0.32f, 0.32f, 14);
            k.Pop();
            // legs, vents, side shelf
            k.Set(Mat.Metal, new Color(0.3f, 0.3f, 0.3f));
            // Each leg's foot is spread 1.1 times in x and 1.4 times in z from its top. For
            // example, lx = 0.45 starts at px + 0.45 and lands at px + 0.495 on the ground.
            foreach (var (lx, lz) in new[] { (-0.45f, -0.2f), (0.45f, -0.2f), (-0.45f, 0.2f), (0.45f, 0.2f) })
                k.Beam(c + new Vector3(lx, -0.25f, lz), new Vector3(px + lx * 1.1f, 0f, -1.25f + lz * 1.4f), 0.04f, null);
            k.Set(Mat.Matte, new Color(0.65f, 0.25f, 0.15f));
            // The vents step 0.2 apart from -0.30 to 0.30 across the barrel top, at 0.33 above the
            // centre, just past the 0.32 radius.
            for (int i = 0; i < 4; i++)
                k.Cyl(c + new Vector3(-0.30f + i * 0.2f, 0.33f, -0.12f), c + new Vector3(-0.30f + i * 0.2f, 0.33f, 0.12f),
                      0.03f, 0.03f, 5);   // vents
            k.Set(Mat.Wood, MidWood);
            k.Box(c + new Vector3(0.7f, 0f, 0f), new Vector3(0.35f, 0.04f, 0.5f), false);
        }
        PicnicTable(k, new Vector3(0f, 0f, 1.65f));
        k.Push(new Vector3(-2.5f, 0f, 2.4f)); Bin(k); k.Pop();
        // ice box for drinks
        k.Set(Mat.Canvas, new Color(0.55f, 0.48f, 0.35f));
        k.Box(new Vector3(2.45f, 0.3f, -2.3f), new Vector3(0.45f, 0.6f, 0.3f), false);
        k.Set(Mat.Plastic, new Color(0.75f, 0.05f, 0.05f));
        k.Cyl(new Vector3(0.3f, 0.765f, 1.6f), new Vector3(0.3f, 0.950f, 1.6f), 0.03f, 0.025f, 6);  // sauce bottle on the table
        PostSign(k, m, new Vector3(2.6f, 0f, 0.3f), -Mathf.Pi / 2, 0.8f, 0.55f, 1.4f, new Color(0.15f, 0.2f, 0.15f),
            Loc.N("{name}\nBring sausages.\nWash tongs."), 0.0018f, White);
        // There is one smoke point, above the left grill only. The barrel top is at 0.85 + 0.32 =
        // 1.17, so the smoke starts a little above it.
        m.Smoke = new Vector3(-1.4f, 1.3f, -1.25f);
        m.Height = 1.6f;
    }

    /// <summary>Market stall selling clothes: four posts, coloured awning, folded fabric
    /// on the counter and garment shapes on a rail.</summary>
    static void ClothingStand(MeshKit k, StructModel m, int variant, Rng r)
    {
        // stall structure
        k.Set(Mat.Wood, MidWood);
        // The counter block is 0.95 tall, and the folded piles below start at 1.0 on top of it.
        k.BoxMinMax(new Vector3(-2.6f, 0f, 0.2f), new Vector3(2.6f, 0.95f, 0.7f));
        k.Set(Mat.Wood, DarkWood);
        foreach (var (x, z) in new[] { (-2.7f, -1.3f), (2.7f, -1.3f), (-2.7f, 0.75f), (2.7f, 0.75f) })
            k.Box(new Vector3(x, 1.25f, z), new Vector3(0.1f, 2.5f, 0.1f), false);
        // Bright[variant] picks the awning colour. The canopy edges at x plus or minus 2.95
        // overhang the posts at plus or minus 2.7.
        Canopy(k, -2.95f, 2.95f, -1.45f, 1.1f, 2.45f, Bright[variant], White, 12, 0.25f);
        // hanging rail with garments
        k.Set(Mat.Chrome, new Color(0.8f, 0.8f, 0.82f));
        k.Cyl(new Vector3(-2.5f, 1.95f, -1.0f), new Vector3(2.5f, 1.95f, -1f), 0.02f, 0.02f, 6);
        var outfit = new[] { new Color(0.9f, 0.2f, 0.2f), new Color(0.2f, 0.5f, 0.85f), new Color(0.95f, 0.85f, 0.2f),
                             new Color(0.2f, 0.65f, 0.35f), new Color(0.95f, 0.95f, 0.95f), new Color(0.55f, 0.3f, 0.7f) };
        for (int i = 0; i < 12; i++)
        {
            // Twelve garments 0.42 apart span x -2.3 to 2.32, inside the rail's plus or minus 2.5.
            // Adding variant to the colour index shifts the whole colour sequence per variant.
            float x = -2.3f + i * 0.42f;
            k.Set(Mat.Cloth, outfit[(i + variant) % outfit.Length]);
            k.Box(new Vector3(x, 1.55f, -1.0f), new Vector3(0.05f, 0.7f, 0.5f), false);
            k.Box(new Vector3(x, 1.80f, -1.0f), new Vector3(0.05f, 0.18f, 0.72f), false);  // sleeves/shoulders
        }
        // folded fabric piles on the counter
        for (int i = 0; i < 6; i++)
        {
            // The index (i * 2 + 1) % 6 only yields 1, 3 and 5, so the piles cycle blue, green and
            // purple and never use the other three outfit colours.
            k.Set(Mat.Cloth, outfit[(i * 2 + 1) % outfit.Length]);
            for (int j = 0; j < 3; j++)
                k.Box(new Vector3(-2.1f + i * 0.5f, 1.0f + j * 0.06f, 0.45f), new Vector3(0.38f, 0.05f, 0.30f), false);
        }
        // hat stand at the front
        k.Set(Mat.Wood, DarkWood);
        k.Cyl(new Vector3(-2.4f, 0f, -0.35f), new Vector3(-2.4f, 1.7f, -0.35f), 0.03f, 0.03f, 6);
        k.Set(Mat.Canvas, new Color(0.92f, 0.85f, 0.62f));
        for (int i = 0; i < 3; i++)
        {
            // Hats step up 0.2 per level and shift 0.12 in x, and i % 2 moves the middle one back
            // by 0.1, so they don't overlap on the pole.
            var a = new Vector3(-2.4f + (i - 1) * 0.12f, 1.2f + i * 0.2f, -0.35f + (i % 2) * 0.1f);
            // Each hat is a flat 0.26-radius brim disc plus a narrower crown cylinder that starts
            // at the same point.
            k.Cyl(a, a + Vector3.Up * 0.03f, 0.26f, 0.26f, 12);
            k.Cyl(a, a + Vector3.Up * 0.14f, 0.13f, 0.11f, 10);  // hat crown
        }
        k.Set(Mat.Wood, MidWood);
        // A wooden box with a yellow slab set on its top face at 0.52.
        k.Box(new Vector3(2.2f, 0.25f, -0.35f), new Vector3(0.7f, 0.5f, 0.5f), false);
        k.Set(Mat.Plastic, new Color(0.98f, 0.82f, 0.1f));
        k.Box(new Vector3(2.2f, 0.52f, -0.35f), new Vector3(0.62f, 0.08f, 0.42f), false);
        Board(k, m, new Vector3(0f, 2.3f, 1.12f), 0f, 2.6f, 0.36f, White, "{name}", 0.0030f, new Color(0.15f, 0.15f, 0.15f), false);
        // This price board hangs on the counter's front face at z 0.72.
        Board(k, m, new Vector3(1.6f, 1.25f, 0.72f), 0f, 0.9f, 0.5f, new Color(0.12f, 0.12f, 0.12f),
            Loc.N("PONCHO .... 12\nSUN HAT ... 12\nCAMP TEE .. 12\n(it's all 12)"), 0.0014f, White, false);
        m.Height = 3.0f;
    }
}
