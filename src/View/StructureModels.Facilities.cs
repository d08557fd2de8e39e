/*
 * Builds five campsite facility meshes by making primitive calls on a MeshKit and recording scene
 * data on a StructModel. Each builder picks a material and color with k.Set, then emits boxes,
 * cylinders, spheres and helper pieces. That selection holds until the next Set, so the order of
 * Set calls decides each part's look. The variant argument picks palette entries, and r feeds
 * random placement where it is used. Every builder sets m.Height, and Glamping also sets a smoke
 * origin above its stovepipe.
 */
using System;
using Godot;
using static Godot.Vector3;
using CampingManager.Core;

namespace CampingManager.View;

public static partial class StructureModels
{
    /// <summary>
    /// Lays out the bar from back to front: walls and shelves near z -4.4, the counter near z -2,
    /// the tilted awning, then terrace tables, masts and signs out to z 4.3.
    /// </summary>
    static void Bar(MeshKit k, StructModel m, int variant, Rng r)
    {
        Color wood = new(0.40f, 0.27f, 0.17f);

        // Chalet : pierre, poutres, verrières à petits carreaux.
        k.Set(Mat.Wood, wood);
        // The back wall and the two side walls stop at z -1.85, the counter front, which leaves
        // the bar open toward the terrace.
        k.BoxMinMax(new(-4.3f, 0, -4.4f), new(4.3f, 3f, -4.25f), false);
        k.BoxMinMax(new(-4.3f, 0, -4.4f), new(-4.15f, 3f, -1.85f), false);
        k.BoxMinMax(new(4.15f, 0, -4.4f), new(4.3f, 3f, -1.85f), false);
        k.Set(Mat.Matte, new(0.15f, 0.11f, 0.08f)); // soubassement de pierre
        k.BoxMinMax(new(-4.15f, 0, -4.25f), new(4.15f, .05f, -1.85f), false);

        k.Set(Mat.Wood, DarkWood);
        // The shelves span x -3.5 to -0.9, and their tops are at 1.22, 1.67 and 2.12, which the
        // bottle rows below reuse as base heights.
        for (int i = 0; i < 3; i++) k.Box(new(-2.2f, 1.2f + i * .45f, -4.1f), new(2.6f, .04f, .3f), false);

        // Bouteilles alignées sur les étagères.
        for (int row = 0; row < 3; row++) for (int col = 0; col < 12; col++)
        {
            // The index (row*7+col)%4 shifts by three per row, so the rows don't repeat in step:
            // column 0 gives 0, then 7%4 = 3, then 14%4 = 2.
            k.Set(Mat.Glass, new[] { new Color(.2f, .45f, .15f), new Color(.5f, .3f, .1f), new Color(.75f, .75f, .7f), new Color(.15f, .25f, .5f) }[(row * 7 + col) % 4]);
            // Twelve columns at .2 spacing run from x -3.35 to -1.15, inside the shelf span.
            Vector3 q = new(-3.35f + col * .2f, 1.22f + row * .45f, -4.1f);
            k.Cyl(q, q + Up * .3f, .04f, .035f, 6, true, true);
        }
        k.Set(Mat.Light, new(.35f, .55f, .95f, .6f)); // écran TV derrière le comptoir
        k.Box(new(2f, 1.9f, -4.23f), new(1.8f, 1f, .03f), false);

        // Comptoir, tireuses chromées.
        k.Set(Mat.Wood, MidWood);
        k.BoxMinMax(new(-3.6f, 0, -2.4f), new(3.6f, 1.08f, -1.85f), false);
        k.Set(Mat.Wood, DarkWood);
        k.BoxMinMax(new(-3.7f, 1.08f, -2.45f), new(3.7f, 1.14f, -1.73f), false);
        k.Set(Mat.Chrome, new(.85f, .85f, .88f));
        // Each tap is a stem from the counter top at 1.14 up to 1.5, with a short spout toward +z.
        foreach (float x in new[] { -1f, -.7f, -.4f })
        { k.Cyl(new(x, 1.14f, -2.2f), new(x, 1.5f, -2.2f), .03f, .03f, 6, true, true); k.Cyl(new(x, 1.5f, -2.2f), new(x, 1.5f, -2.05f), .02f, .02f, 6, true, true); }

        // Auvent incliné.
        k.Push(new Transform3D(new Basis(Right, .1f), new(0, 3.12f, -2.6f)));
        // The box at the origin is placed by the pushed transform, tilted .1 rad about x and
        // lifted to 3.12. The Pop on the next line keeps later parts untilted. (variant+1)%4 maps
        // variant 3 to RoofCols[0].
        k.Set(Mat.Roof, RoofCols[(variant + 1) % 4]); k.Box(Vector3.Zero, new(9.2f, .12f, 4.2f), false);
        k.Pop();

        k.Set(Mat.Wood, wood);
        // These posts reach y 3, and the first two garland cables start just below their tops.
        foreach (float x in new[] { -4.2f, 4.2f }) k.Box(new(x, 1.5f, -0.65f), new(0.15f, 3, .15f), false); // potelets en bois

        Board(k, m, new(0, 2.95f, -0.48f), 0, 3, .55f, new(.08f, .06f, .05f), "{name}", .0042f, new(1, .45f, .65f), true);

        // Enceintes sur pied.
        k.Set(Mat.Matte, new(0.06f, .06f, .06f));
        foreach (float x in new[] { -3.95f, 3.95f })
        {
            k.Box(new(x, 2.4f, -1.2f), new(.35f, .55f, .35f), false);
            k.Set(Mat.Metal, new(0.25f, .25f, .25f));
            k.Disc(new(x, 2.35f, -1.02f), 0.12f, Back); // tweeter
            // Restores the cabinet material, so the second pass draws its box matte and not in the
            // tweeter's metal.
            k.Set(Mat.Matte, new(0.06f, .06f, .06f));
        }

        // Terrasse : parasols + mange-debout. Les couleurs CHANGENT entre bars.
        Color a = Bright[variant], b = White;
        // In each pair, y is the z position. The three tables at z 0.9 to 1.3 have no parasol,
        // while the two at z 3.3 and 3.4 pass y > 2. Parasol color a comes from Bright[variant], a
        // direct index.
        foreach (var (x, y) in new[]
        {
            (-2.6f, 0.9f), (0f, 1.3f), (2.6f, 0.9f),
            (-1.4f, 3.3f), (1.6f, 3.4f)   // 2 mange-debout à parasol, en avant
        })
        {
            Vector3 t = new(x, 0, y);
            k.Set(Mat.Metal, new(0.15f, .15f, .15f));
            k.Cyl(t, t + Up * .04f, 0.30f, .28f, 10, true, true);    // pied métal large
            k.Cyl(t, t + Up * 1.05f, .04f, .04f, 6, true, true);      // mât fin
            k.Set(Mat.Wood, MidWood);
            k.Cyl(t + Up * 1.05f, t + Up * 1.09f, .38f, .38f, 14, true, true);      // plateau bois
            k.Set(Mat.Glass, new(.85f, .65f, .15f)); // bouteille de bière
            k.Cyl(t + new Vector3(.12f, 1.09f, .05f), t + new Vector3(.12f, 1.24f, .05f), .035f, .04f, 6, true, true);
            if (y > 2) Parasol(k, t + Up * 1.09f, 1.3f, a, b, 1.3f);
        }

        // Guirlandes entre les potelets et deux mâts : quatre câbles.
        k.Set(Mat.Wood, DarkWood);
        // The front masts are 3.2 tall, so their tops sit just above the cable anchors at 3.1.
        Vector3 e = new(-4.1f, 0, 4.3f), f = new(4.1f, 0, 4.3f);
        k.Box(e + Up * 1.6f, new(0.12f, 3.2f, 0.12f), false);
        k.Box(f + Up * 1.6f, new(0.12f, 3.2f, 0.12f), false);
        Color g = new(0.05f, .05f, .05f);
        // The cables run post to mast on each side, mast to mast across the front, and diagonally
        // from the left post to the right mast.
        Catenary(k, new(-4.2f, 2.9f, -0.65f), e + Up * 3.1f, .5f, .5f, g);
        Catenary(k, new(4.2f, 2.9f, -0.65f), f + Up * 3.1f, .5f, .5f, g);
        Catenary(k, e + Up * 3.1f, f + Up * 3.1f, .7f, .5f, g);
        Catenary(k, new(-4.2f, 2.9f, -0.65f), f + Up * 3.1f, .9f, .55f, g);

        // Ardoise du karaoké.
        PostSign(k, m, new(-3.9f, 0, 3.0f), .30f, .90f, .8f, 1.3f, new(.08f, .08f, .08f),
            Loc.N("KARAOKE\nTONIGHT\n(and every night.\nsorry)"), .0022f, White);

        // Lampes poteau dans la terrasse, jaune chaud.
        m.Lights.Add(new() { Pos = new(-1.5f, 2.6f, -1.2f), Color = new(1, .7f, .45f), Range = 9, Energy = 1.4f });
        m.Lights.Add(new() { Pos = new(1f, 2.6f, 2.5f), Color = new(1, .75f, .5f), Range = 9, Energy = 1.1f });
        m.Height = 3.6f;
    }

    /// <summary>
    /// Variant shifts the wall color by +1 and the sign color by +3, so the two palettes don't move
    /// together.
    /// </summary>
    static void MiniMarket(MeshKit k, StructModel m, int variant, Rng r)
    {
        // Plateau bloc parpaings.
        Plinth(k, -2.6f, -2.6f, 2.6f, 1.2f, .15f);

        k.Set(Mat.Plaster, Render[(variant + 1) % 4]);
        // The walls start on the plinth's top at .15 and share its footprint, and the flat roof
        // sits at the wall top, y 3.
        k.BoxMinMax(new(-2.6f, .15f, -2.6f), new(2.6f, 3f, 1.2f), false);
        FlatRoof(k, -2.6f, -2.6f, 2.6f, 1.2f, 3f, .30f, Anthracite);

        // Vitrine : vitres allongées, montants métal.
        k.Set(Mat.Window, new(.70f, .72f, .7f));
        // The two panes leave x -0.75 to 0.75 clear for the 1.25-wide door at x 0. The mullions at
        // ±2.45 and ±.72 frame the pane edges.
        k.BoxMinMax(new(-2.4f, .55f, 1.2f), new(-.75f, 2.35f, 1.23f), false);
        k.BoxMinMax(new(.75f, .55f, 1.2f), new(2.4f, 2.35f, 1.23f), false);
        k.Set(Mat.Metal, new(.30f, .30f, .32f));
        foreach (float x in new[] { -2.45f, -1.6f, -.72f, .72f, 1.6f, 2.45f }) k.Box(new(x, 1.45f, 1.24f), new(.06f, 1.85f, .06f), false);

        Door(k, new(0, .15f, 1.2f), 1.25f, 2.2f, Back, new(.30f, .30f, .32f), new(.30f, .30f, .32f), true);

        Board(k, m, new(0, 2.72f, 1.52f), 0, 5, .42f, Bright[(variant + 3) % 4], "{name}", .0030f, White, false);

        // Étal de fruits sous la vitrine.
        k.Set(Mat.Wood, MidWood);
        k.Box(new(-1.8f, .4f, 1.85f), new(1.6f, .8f, .7f), false);
        Color[] cups = { new(.95f, .5f, .05f), new(.75f, .1f, .08f), new(.95f, .85f, .2f), new(.4f, .65f, .15f) };
        for (int i = 0; i < 4; i++)
        {
            // The crates fall at x -2.4, -2.0, -1.6 and -1.2 on a stall spanning -2.6 to -1.0, and
            // each crate takes cups[i].
            float x = -2.4f + i * .4f;
            k.Set(Mat.Wood, new(.7f, .55f, .35f));
            k.Box(new(x, .86f, 1.85f), new(.36f, .12f, .6f), false);
            k.Set(Mat.Paint, cups[i]);
            // Seven spheres per crate are jittered through r, so the layout depends on r's state.
            // Crate i == 2 uses a scale stretched along z.
            for (int fish = 0; fish < 7; fish++)
                k.Sphere(new(x + r.Range(-.12f, .12f), .95f, 1.85f + r.Range(-.22f, .22f)),
                    i == 2 ? new(.05f, .04f, .1f) : new(.05f, .05f, .05f), 6, 4, lat0: -1f, lat1: 1f);
        }

        // Congélateur : coffre blanc, couvercle vitré, un motif.
        k.Set(Mat.Plastic, new(.95f, .95f, .95f));
        k.Box(new(1.8f, .42f, 1.85f), new(1.3f, .84f, .7f), false);
        k.Set(Mat.Glass, new(.50f, .6f, .7f)); k.Box(new(1.8f, .86f, 1.85f), new(1.2f, .03f, .6f), false);
        k.Set(Mat.Paint, new(.2f, .5f, .85f));
        // The decal at z 2.21 sits .01 in front of the freezer face at 2.2.
        k.Box(new(1.8f, .5f, 2.21f), new(.8f, .3f, .01f), false);

        // Cage métal + bouteilles de gaz bleues.
        k.Set(Mat.Metal, new(.4f, .42f, .42f));
        k.BoxMinMax(new(2.7f, 0, -2.2f), new(3.4f, 1.2f, -0.6f), false);
        k.Set(Mat.Paint, new(.15f, .35f, .75f));
        // Three bottles at z -1.95, -1.45 and -0.95 stand on the cage top, from 1.2 to 1.85.
        for (int i = 0; i < 3; i++) k.Cyl(new(3.05f, 1.2f, -1.95f + i * .5f), new(3.05f, 1.85f, -1.95f + i * .5f), .17f, .17f, 10, true, true);

        // Panneau d'actualité sur le côté.
        PostSign(k, m, new(-2.9f, 0, .6f), .40f, .75f, .85f, 1f, White, Loc.N("LOCAL MAN\nFINDS SLIGHTLY\nLARGER POTATO"), .0019f, new(.1f, .1f, .1f));

        // Spot sur la vitrine.
        m.Lights.Add(new() { Pos = new(0f, 2.5f, 2f), Color = new(.95f, .95f, 1f), Range = 9, Energy = 1.3f });
        m.Height = 3.5f;
    }

    /// <summary>
    /// Takes no variant or Rng, so every mast comes out identical.
    /// </summary>
    static void WifiMast(MeshKit k, StructModel m)
    {
        // Socle béton + mât en treillis, antennes blanches, feu rouge.
        k.Set(Mat.Plaster, Concrete); k.Box(new(0, .1f, 0), new(2.2f, .2f, 2.2f), false);
        k.Set(Mat.Metal, new(.62f, .63f, .65f));
        Vector3[] legs = new Vector3[3];
        // Leg scales a unit direction by a radius that shrinks linearly from .85 at y 0 to .28 at
        // y 13. At y 6.5, for example, the radius is .565.
        Vector3 Leg(int i, float y) => legs[i] * Mathf.Lerp(0.85f, 0.28f, y / 13f) + Up * y;
        // Fills legs at 0, 120 and 240 degrees. This must run before the first Leg call, because
        // Leg reads the captured array.
        for (int i = 0; i < 3; i++) { float a = i / 3f * Mathf.Tau; legs[i] = new(MathF.Sin(a), 0, MathF.Cos(a)); }
        for (int i = 0; i < 3; i++) k.Cyl(Leg(i, .2f), Leg(i, 13), .04f, .03f, 6, true, true);
        // The levels run from .2 in 1.25 steps, ten of them up to 11.45. Each level gets a ring
        // member to the next leg and a diagonal to that leg one level up.
        for (float y = .2f; y < 12.5f; y += 1.25f)
            for (int i = 0; i < 3; i++)
            { k.Cyl(Leg(i, y), Leg((i + 1) % 3, y), .015f, .015f, 4, false, false); k.Cyl(Leg(i, y), Leg((i + 1) % 3, y + 1.25f), .012f, .012f, 4, false, false); }
        k.Set(Mat.Plastic, new(.92f, .92f, .9f));
        // The panels are turned .5 rad off the legs and placed at radius .45 at y 12, just outside
        // the lattice, whose radius there is about .32.
        for (int i = 0; i < 3; i++)
        { float a = i / 3f * Mathf.Tau + .5f; Vector3 d = new(MathF.Sin(a), 0, MathF.Cos(a)); k.BoxYaw(d * .45f + Up * 12, new(.3f, 1.3f, .12f), a, false); }
        k.Set(Mat.Metal, new(.62f, .63f, .65f));
        k.Cyl(new(0, 13, 0), new(0, 14.6f, 0), .03f, .02f, 6, true, true);
        // The red light caps the pole that ends at 14.6, and m.Height 15 clears it.
        k.Set(Mat.Light, new(1, .08f, .05f)); k.Sphere(new(0, 14.65f, 0), new(.09f, .09f, .09f), 8, 5, lat0: -1f, lat1: 1f);

        k.Set(Mat.Plastic, new(.75f, .76f, .72f));
        k.Box(new(0.75f, 0.75f, 0.75f), new(0.6f, 1.1f, .45f), false);
        // Pancarte humoristique sur le réseau.
        PostSign(k, m, new(-0.9f, 0, 1), .30f, .9f, .55f, 1.4f, new(.95f, .85f, .15f),
            Loc.N("Stand on one leg\nfor an extra bar"), .0021f, new(.1f, .1f, .1f));
        m.Height = 15f;
    }

    /// <summary>
    /// Hébergement confort : tente safari en toile écrue, toiture et auvent à la couleur
    /// de la variante, sur plancher de bois clair.
    /// </summary>
    static void Glamping(MeshKit k, StructModel m, int variant, Rng r)
    {
        Color cream = new(.88f, .84f, .72f);
        // Stripe colors both the roof and the awning, and it comes from Fly[variant], a direct
        // index.
        Color stripe = Fly[variant];

        // Plancher bois pâle + pieds poteaux.
        k.Set(Mat.Wood, new(.6f, .46f, .32f)); k.BoxMinMax(new(-4.45f, 0, -4.5f), new(1.6f, .08f, .9f), false);
        k.Set(Mat.Wood, DarkWood);
        for (float x = -4.4f; x <= 1.6f; x += .75f) k.Box(new(x, .45f, .85f), new(.08f, .9f, .08f), false);

        // Corps de toile : dos, pignons, façade autour de l'entrée.
        k.Set(Mat.Canvas, cream);
        // The canvas body covers x -4.2 to 1.2 and z -4.3 to -1.4, set in from the floor edges.
        k.BoxMinMax(new(-4.2f, 0.08f, -4.3f), new(1.2f, 1.75f, -4.28f), false); // dos
        k.BoxMinMax(new(-4.2f, 0.08f, -4.3f), new(-4.18f, 1.75f, -1.4f), false); // pignon gauche
        k.BoxMinMax(new(1.18f, 0.08f, -4.3f), new(1.2f, 1.75f, -1.4f), false);   // pignon droit
        // Façade avant de part et d'autre de l'entrée.
        k.BoxMinMax(new(-4.2f, 0.08f, -1.42f), new(-2.1f, 1.75f, -1.4f), false);
        k.BoxMinMax(new(-0.9f, 0.08f, -1.42f), new(1.2f, 1.75f, -1.4f), false);
        k.BoxMinMax(new(-2.1f, 1.55f, -1.42f), new(-0.9f, 1.75f, -1.4f), false);  // linteau
        k.Set(Mat.Matte, new(0.12f, .10f, .08f)); // entrée sombre
        // This dark panel sits .5 behind the front at z -1.9 and fills the entrance gap, so the
        // doorway reads as depth.
        k.BoxMinMax(new(-2.1f, 0.08f, -1.9f), new(-0.9f, 1.55f, -1.88f), false);

        // Fenêtres.
        k.Set(Mat.Window, new(.35f, .33f, .28f));
        k.BoxMinMax(new(-3.6f, .8f, -1.4f), new(-2.6f, 1.45f, -1.39f), false); // fenêtre gauche
        k.BoxMinMax(new(-0.4f, .8f, -1.4f), new(0.6f, 1.45f, -1.39f), false);  // fenêtre droite
        k.Set(Mat.Canvas, cream.Darkened(.08f));
        k.Cyl(new(-2.15f, 1.58f, -1.34f), new(-0.85f, 1.58f, -1.34f), .08f, .08f, 8, true, true); // rabat
        // The roof is centered at x -1.5, z -2.85, the middle of the canvas body.
        k.GableRoof(new(-1.50f, 0f, -2.85f), 5.4f, 2.9f, 1.75f, 3f, .30f, Mat.Canvas, stripe, Mat.Canvas, cream, .12f);

        // Auvent avant à la couleur de la toiture.
        k.Set(Mat.Canvas, stripe);
        k.Quad2(new(-4.5f, 2.1f, -1.2f), new(1.5f, 2.1f, -1.2f), new(1.5f, 2.0f, .4f), new(-4.5f, 2.0f, .4f)); // auvent
        // Cadre structure bois :
        k.Set(Mat.Wood, DarkWood);
        foreach (float x in new[] { -4.4f, 1.4f }) { k.Box(new(x, 1, .35f), new(.08f, 2, .08f), false); k.Box(new(x, 1.4f, -2.85f), new(.08f, 2.8f, .08f), false); }
        k.Set(Mat.Matte, new(.82f, .78f, .65f));
        // MathF.Sign(x - -1.5) is -1 for the left post and +1 for the right one, so the guy lines
        // splay outward. The left front line, for example, ends at (-5.3, 0, 1.3).
        foreach (float x in new[] { -4.4f, 1.4f }) { k.Beam(new(x, 2, .35f), new(x + MathF.Sign(x - -1.5f) * .9f, 0, 1.3f), .012f); k.Beam(new(x, 2.6f, -2.85f), new(x + MathF.Sign(x - -1.5f) * 1.4f, 0, -2.85f), .012f); }

        // Tuyau de poêle, lanterne.
        k.Set(Mat.Metal, Anthracite); k.Cyl(new(.4f, 2.4f, -3.4f), new(.4f, 3.7f, -3.4f), .07f, .07f, 8, true, true);
        k.Cyl(new(.4f, 3.7f, -3.4f), new(.4f, 3.8f, -3.4f), .14f, .10f, 8, true, true);
        k.Set(Mat.Light, new(1, .75f, .40f, .9f)); k.Box(new(-.75f, 1.75f, -1.25f), new(.14f, .2f, .14f), false);

        // Guirlande lâche sous l’auvent avant.
        Catenary(k, new(-4.4f, 1.95f, .37f), new(1.4f, 1.95f, .37f), .3f, .35f, new(.05f, .05f, .05f));

        m.Lights.Add(new() { Pos = new(-1.5f, 1.8f, -.6f), Color = new(1, .72f, .45f), Range = 7, Energy = 1.1f });
        // The smoke starts at the pipe's x and z, .1 above the cap top at 3.8.
        m.Smoke = new(.4f, 3.9f, -3.4f);
        m.Height = 3.5f;
    }

    /// <summary>Bungalow bois de plain-pied.</summary>
    static void Bungalow(MeshKit k, StructModel m, int variant, Rng r)
    {
        // Using (variant+2)%4 keeps the cladding offset from the roof's RoofCols[variant]: variant
        // 2 gives Cladding[0].
        Color clad = Cladding[(variant + 2) % 4];
        Color paint = White;

        // Empattement béton + plancher.
        k.Set(Mat.Matte, new(0.30f, .30f, .30f));
        k.BoxMinMax(new(-4.2f, 0, -4.1f), new(1.2f, 0.45f, 0.6f), false);

        k.Set(Mat.Wood, clad);
        // The walls sit on the footing top at .45 and overhang it by .1 on every side.
        k.BoxMinMax(new(-4.30f, 0.45f, -4.2f), new(1.3f, 2.75f, 0.70f), false);
        // Toit à deux pans.
        k.GableRoof(new(-1.5f, 0.45f, -1.75f), 5.6f, 4.9f, 2.3f, 3.3f, 0.38f, Mat.Roof, RoofCols[variant], Mat.Wood, clad, .12f);

        // Poteaux blancs d’angle.
        k.Set(Mat.Paint, paint);
        // The corner posts are 2.3 tall and centered at 1.6, so they match the wall's height from
        // .45 to 2.75.
        foreach (var (x, z) in new[] { (-4.3f, -4.2f), (1.3f, -4.2f), (-4.3f, 0.7f), (1.3f, 0.7f) })
            k.Box(new(x, 1.6f, z), new(0.12f, 2.3f, 0.12f), false);

        // Façade avant : porte et deux fenêtres.
        Door(k, new(-1, 0.45f, 0.7f), 0.85f, 2f, Back, new(.35f, .25f, .20f), paint, true);
        // Each facing vector is the outward side of its wall: Back for the front at z .7, Left and
        // Right for the gables at x -4.3 and 1.3, and Forward for the rear at z -4.2.
        Window(k, new(-3.1f, 1.65f, 0.7f), 1.3f, 1f, Back, paint, true, true);
        Window(k, new(0.45f, 1.65f, 0.7f), 0.9f, 1f, Back, paint, true, true);

        // Une fenêtre par pignon, une à l'arrière.
        Window(k, new(-4.3f, 1.65f, -1.8f), 1.2f, 0.9f, Left, paint, true, true);
        Window(k, new(1.3f, 1.65f, -1.8f), 1f, 0.9f, Right, paint, true, true);
        Window(k, new(-2.6f, 1.7f, -4.2f), 0.8f, 0.6f, Forward, paint, true, true);

        // Porche : terrasse + garde-corps bois peint, sur la façade avant.
        k.Set(Mat.Wood, new(0.6f, .47f, .33f));
        // The deck spans x -4.3 to 0.2 and z .7 to 2.9, and the step at x -1 lines up with the
        // door.
        k.BoxMinMax(new(-4.3f, 0, 0.7f), new(0.2f, 0.1f, 2.9f), false); // terrasse
        k.Box(new(-1.0f, 0.3f, 0.92f), new(1.1f, .06f, .35f), false);   // marche
        k.Set(Mat.Paint, paint);
        for (float z = 1.3f; z <= 2.9f; z += .55f) k.Box(new(-4.24f, 0.5f, z), new(.06f, .9f, .06f), false);
        k.Box(new(-4.24f, 0.95f, 2.05f), new(.08f, .06f, 2.1f), false);
        // Balustres et main courante le long du bord avant.
        for (float x = -4.24f; x <= -2f; x += .55f) k.Box(new(x, 0.5f, 2.85f), new(.06f, .9f, .06f), false);
        // The front balusters land at x -4.24, -3.69, -3.14, -2.59 and -2.04. This rail spans
        // -4.35 to -1.95, which leaves the rest of the front edge open.
        k.Box(new(-3.15f, 0.95f, 2.85f), new(2.4f, .06f, .08f), false);

        // Bouteille de gaz, parabole sur le toit.
        k.Set(Mat.Paint, new(.15f, .35f, .75f)); // bouteille de propane bleue
        k.Cyl(new(1.6f, 0, -3.5f), new(1.6f, 0.6f, -3.5f), 0.16f, 0.16f, 10, true, true);
        k.Set(Mat.Plastic, new(.88f, .88f, .86f));
        // The dish is yawed .6, tilted -.6 about x, and flattened by the .08 z scale. The Pop that
        // follows restores the untilted frame.
        k.Push(new Transform3D(new Basis(Up, .6f) * new Basis(Right, -0.6f), new(.8f, 3.2f, -.6f)));
        k.Sphere(Vector3.Zero, new(.35f, .35f, .08f), 10, 5, lat0: -1f, lat1: .1f);
        k.Pop();

        // Une lampe abat-jour chaud, près de la porte.
        k.Set(Mat.Light, new(1, .82f, .55f, .9f));
        // The lamp box sits just off the front wall beside the door, and its light is pushed out
        // to z 1.2 over the porch.
        k.Box(new(-.40f, 2.25f, .77f), new(.12f, .18f, .10f), false);
        m.Lights.Add(new() { Pos = new(-.4f, 2.2f, 1.2f), Color = new(1, .8f, .55f), Range = 7, Energy = 1f });

        // Bac à fleurs en façade.
        Planter(k, r, new(-3.10f, 0.45f, 0.95f), 1.2f);

        m.Height = 4f;
    }
}
