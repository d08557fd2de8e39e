/*
 * Builds the stylised meshes for a group of structure kinds. ThirdWave maps a BuildKind to its
 * builder and returns false for any kind it has no case for. Each builder shown here draws
 * spheres, cylinders and boxes into the shared MeshKit k, then sets the StructModel m's Height
 * and, for some, adds lights and signs. Each group of shapes follows the Set call for its material
 * and colour, so the order of calls inside a builder decides which colour each part gets. The
 * variant and Rng arguments choose colour variants and per-part shading.
 */
using System;
using CampingManager.Core;
using CampingManager.Sim;
using Godot;

namespace CampingManager.View;

/// <summary>
/// Hand-crafted, stylised builds for every structure.
/// Coordinates are local: x/z horizontal, y vertical, origin at the structure centre.
/// </summary>
public static partial class StructureModels
{
    /// <summary>
    /// Returns true once the matching builder has run, and false for any kind with no case, so the
    /// caller can try another mapping.
    /// </summary>
    private static bool ThirdWave(BuildKind kind, MeshKit k, StructModel m, int variant, Rng r)
    {
        switch (kind)
        {
            case BuildKind.CampingPod: CampingPod(k, m, variant); break;
            case BuildKind.Treehouse: Treehouse(k, m, variant, r); break;
            case BuildKind.PizzaOven: PizzaOven(k, m); break;
            case BuildKind.PancakeHut: PancakeHut(k, m, variant); break;
            case BuildKind.CocktailShack: CocktailShack(k, m, r); break;
            case BuildKind.SmoothieShed: SmoothieShed(k, m, variant); break;
            case BuildKind.CompostLoo: CompostLoo(k, m); break;
            case BuildKind.WindTurbine: WindTurbine(k, m); break;
            case BuildKind.Beehives: Beehives(k, m, r); break;
            // Meadow and Flamingos are not given m, so this switch sets their Height itself.
            case BuildKind.WildflowerMeadow: Meadow(k, r, variant); m.Height = 0.7f; break;
            case BuildKind.Flamingos: Flamingos(k, r); m.Height = 1.2f; break;
            case BuildKind.WaterSlide: WaterSlide(k, m); break;
            case BuildKind.Trampolines: Trampolines(k, m); break;
            case BuildKind.WonkyWheel: WonkyWheel(k, m, r); break;
            case BuildKind.Carousel: Carousel(k, m); break;
            case BuildKind.HedgeMaze: HedgeMaze(k, m, r); break;
            case BuildKind.Observatory: Observatory(k, m); break;
            case BuildKind.SilentDisco: SilentDisco(k, m); break;
            case BuildKind.HauntedOuthouse: HauntedOuthouse(k, m, r); break;
            case BuildKind.GoatTower: GoatTower(k, m, r); break;
            case BuildKind.UfoPad: UfoPad(k, m); break;
            case BuildKind.WeatherMachine: WeatherMachine(k, m); break;
            case BuildKind.Teleporter: Teleporter(k, m); break;
            case BuildKind.FounderStatue: FounderStatue(k, m); break;
            case BuildKind.InflatableDuck: InflatableDuck(k, m); break;
            default: return false;
        }
        return true;
    }

    /// <summary>The giant inflatable duck.</summary>
    private static void InflatableDuck(MeshKit k, StructModel m)
    {
        Color yellow = new(0.98f, 0.84f, 0.1f);
        // The body sphere below has its centre at y 1.75 and a y radius of 1.75, so its lowest
        // point is at ground level. The head reaches 3.9 + 1.2 = 5.1, which the Height of 5.2 at
        // the end covers.
        k.Set(Mat.Plastic, yellow);
        // body
        k.Sphere(new Vector3(0, 1.75f, -0.3f), new Vector3(2.2f, 1.75f, 2.5f), 20, 12);
        // tail
        k.Sphere(new Vector3(0, 2.6f, -2.3f), new Vector3(0.9f, 0.8f, 1f), 12, 8);
        // wings
        k.Sphere(new Vector3(-2f, 1.9f, -0.5f), new Vector3(0.5f, 0.95f, 1.5f), 12, 8);
        // The wings mirror each other across x = 0, with the same radii.
        k.Sphere(new Vector3(2f, 1.9f, -0.5f), new Vector3(0.5f, 0.95f, 1.5f), 12, 8);
        // head
        k.Sphere(new Vector3(0, 3.9f, 1.3f), new Vector3(1.25f, 1.2f, 1.25f), 16, 10);
        // beak
        k.Set(Mat.Plastic, new Color(0.96f, 0.5f, 0.08f));
        // Two flattened spheres stacked 0.2 apart give the beak an upper and a lower half.
        k.Sphere(new Vector3(0, 3.7f, 2.45f), new Vector3(0.7f, 0.22f, 0.65f), 12, 6);
        k.Sphere(new Vector3(0, 3.5f, 2.35f), new Vector3(0.55f, 0.14f, 0.5f), 12, 6);
        // eyes
        k.Set(Mat.Plastic, new Color(0.05f, 0.05f, 0.05f));
        // The eyes sit at x -0.55 and 0.55, level with each other on the front of the head.
        k.Sphere(new Vector3(-0.55f, 4.25f, 2.25f), new Vector3(0.15f, 0.19f, 0.12f), 8, 6);
        k.Sphere(new Vector3(0.55f, 4.25f, 2.25f), new Vector3(0.15f, 0.19f, 0.12f), 8, 6);
        // glint
        k.Set(Mat.Plastic, White);
        // Each glint is shifted +0.05 in x from its eye's centre (-0.5 against -0.55, 0.6 against
        // 0.55), so both highlights fall on the same side. They also sit slightly in front of the
        // eyes, at z 2.35 against 2.25.
        k.Sphere(new Vector3(-0.5f, 4.32f, 2.35f), new Vector3(0.05f, 0.06f, 0.04f), 6, 4);
        k.Sphere(new Vector3(0.6f, 4.32f, 2.35f), new Vector3(0.05f, 0.06f, 0.04f), 6, 4);
        // guy ropes at four corners
        foreach ((float sx, float sz) in new[] { (-2.8f, 2.6f), (2.8f, 2.6f), (-2.8f, -2.7f), (2.8f, -2.7f) })
        {
            // Set is called again on every pass because each corner alternates between a cloth
            // rope and a metal stake.
            k.Set(Mat.Cloth, new Color(0.9f, 0.9f, 0.85f));
            // The rope runs from a point on the duck to the stake top. For the corner (-2.8, 2.6)
            // it goes from (-1.68, 1.9, 1.43) down to (-2.8, 0.05, 2.6).
            k.Cyl(new Vector3(sx * 0.6f, 1.9f, sz * 0.55f), new Vector3(sx, 0.05f, sz), 0.012f, 0.012f, 4, true, true);
            k.Set(Mat.Metal, Steel);
            // The stake leans outward by 2% and ends 0.05 below ground. For (-2.8, 2.6) it runs
            // from y 0.2 to (-2.856, -0.05, 2.652).
            k.Cyl(new Vector3(sx, 0.2f, sz), new Vector3(sx * 1.02f, -0.05f, sz * 1.02f), 0.02f, 0.02f, 4, true, true);
        }
        // air pump
        k.Set(Mat.Plastic, new Color(0.85f, 0.2f, 0.15f));
        k.Box(new Vector3(2.4f, 0.22f, 1.6f), new Vector3(0.5f, 0.44f, 0.4f), false);
        k.Set(Mat.Rubber, new Color(0.1f, 0.1f, 0.1f));
        // The hose slants from beside the pump box up toward the duck, ending at (1.6, 0.5, 1.2).
        k.Cyl(new Vector3(2.2f, 0.25f, 1.6f), new Vector3(1.6f, 0.5f, 1.2f), 0.06f, 0.06f, 6, true, true);
        // sign warning
        PostSign(k, m, new Vector3(-2.5f, 0, 2.7f), 0.4f, 1.1f, 0.5f, 1.3f,
            new Color(0.95f, 0.9f, 0.75f), Loc.N("DO NOT POP\n(he remembers)"), 0.0019f, new Color(0.15f, 0.15f, 0.15f));
        // Height is set last, after all the shapes are drawn.
        m.Height = 5.2f;
    }

    /// <summary>Pastel hut with a striped awning, a griddle on the counter and a pancake stack on the roof.</summary>
    private static void PancakeHut(MeshKit k, StructModel m, int variant)
    {
        // The "& 3" keeps the index in 0 to 3 for any variant, negatives included. Variant 1 gives
        // 3 and variant 2 gives 0, so this hut's colour is offset by two from the plain variant
        // order.
        Color lime = Pastel[(variant + 2) & 3];
        Plinth(k, -2.3f, -1.35f, 2.3f, 0.5f, 0.12f);

        // pastel walls
        k.Set(Mat.Paint, lime);
        // The walls start at y 0.12, the plinth height passed above, so they stand on top of it.
        k.BoxMinMax(new Vector3(-2.3f, 0.12f, -1.35f), new Vector3(2.3f, 2.30f, 0.50f), false);
        FlatRoof(k, -2.3f, -1.35f, 2.3f, 0.50f, 2.3f, 0.20f, White);
        // the open service window: dark inside
        k.Set(Mat.Matte, new Color(0.16f, 0.13f, 0.12f));
        // This dark slab spans z 0.48 to 0.52, straddling the front wall face at z 0.5, so it
        // shows as a recessed window.
        k.BoxMinMax(new Vector3(-1.6f, 1.0f, 0.48f), new Vector3(1.6f, 1.95f, 0.52f), false);
        // counter ledge
        k.Set(Mat.Wood, MidWood);
        k.BoxMinMax(new Vector3(-1.75f, 0.95f, 0.50f), new Vector3(1.75f, 1.02f, 0.90f), false);

        // striped canopy
        Canopy(k, -1.9f, 1.9f, 0.5f, 1.6f, 2.15f, new Color(0.95f, 0.75f, 0.2f), White, 8, 0.25f);

        // griddle, and a short stack of pancakes beside it
        k.Set(Mat.Metal, Anthracite);
        k.Cyl(new Vector3(-0.9f, 1.02f, 0.7f), new Vector3(-0.9f, 1.06f, 0.7f), 0.20f, 0.20f, 12, true, true);
        Color butter = new(0.86f, 0.66f, 0.34f);
        // Four small pancakes, each 0.025 thick, stacked every 0.03 from y 1.03. That leaves a
        // 0.005 gap between layers, and the top one (i = 3) ends at 1.145. Even and odd layers
        // alternate between two shades.
        for (int i = 0; i < 4; i++)
        {
            k.Set(Mat.Matte, i % 2 == 0 ? butter : butter.Darkened(0.1f));
            k.Cyl(new Vector3(0.8f, 1.03f + i * 0.03f, 0.7f), new Vector3(0.8f, 1.055f + i * 0.03f, 0.7f), 0.14f, 0.14f, 10, true, true);
        }

        // giant pancake stack on the roof, every other one nudged sideways
        for (int i = 0; i < 5; i++)
        {
            k.Set(Mat.Matte, i % 2 == 0 ? butter : butter.Darkened(0.12f));
            // The radius shrinks by 0.03 per layer, from 1.05 at the bottom to 0.93 at the top.
            float rr = 1.05f - i * 0.03f;
            // Odd layers are offset 0.05 in x. Each layer is 0.17 tall and spaced 0.2 apart, so
            // the top layer (i = 4) spans y 3.4 to 3.57.
            k.Cyl(new Vector3(0.05f * (i % 2), 2.6f + i * 0.2f, -0.45f), new Vector3(0.05f * (i % 2), 2.77f + i * 0.2f, -0.45f), rr, rr, 18, true, true);
        }
        k.Set(Mat.Plastic, new Color(0.55f, 0.3f, 0.08f));
        // A sphere centred at 3.6 with a y radius of 0.08 spans 3.52 to 3.68, overlapping the top
        // pancake's upper face at 3.57.
        k.Sphere(new Vector3(0, 3.6f, -0.45f), new Vector3(0.75f, 0.08f, 0.75f), 14, 4);      // chocolate spread
        k.Cyl(new Vector3(0.85f, 3.55f, -0.2f), new Vector3(0.9f, 2.9f, -0.15f), 0.09f, 0.06f, 6, true, true); // drips
        k.Cyl(new Vector3(-0.6f, 3.55f, 0.25f), new Vector3(-0.62f, 3.1f, 0.3f), 0.08f, 0.05f, 6, true, true);
        k.Set(Mat.Paint, new Color(0.98f, 0.92f, 0.55f));
        // The butter sits at y 3.72 on the spread, which ends at 3.68, turned by 0.5 about the
        // vertical.
        k.BoxYaw(new Vector3(0.05f, 3.72f, -0.45f), new Vector3(0.32f, 0.14f, 0.32f), 0.5f); // pat of butter

        // name board under the window, menu sign on a post
        Board(k, m, new Vector3(0, 0.6f, 0.54f), 0, 2.6f, 0.4f, White, "{name}", 0.003f, new Color(0.55f, 0.3f, 0.1f), false);
        PostSign(k, m, new Vector3(2.5f, 0, 1.1f), -0.4f, 0.8f, 0.6f, 1.4f,
            new Color(0.12f, 0.12f, 0.12f), Loc.N("Lemon & sugar\nSyrup\nMore syrup"), 0.0018f, White);
        // light over the counter
        m.Lights.Add(new LightSpot { Pos = new Vector3(0, 1.8f, 1f), Color = new Color(1f, 0.85f, 0.65f), Range = 6f, Energy = 1.1f });
        // The butter top near 3.79 is the highest shape, under the Height of 4.0.
        m.Height = 4.0f;
    }

    /// <summary>Thatched bar with a bottle shelf, stools and a giant cocktail on the roof.</summary>
    private static void CocktailShack(MeshKit k, StructModel m, Rng r)
    {
        Color wood = new(0.78f, 0.66f, 0.38f);
        Color thatch = new(0.72f, 0.6f, 0.34f);
        // corner posts with rings
        k.Set(Mat.Wood, wood);
        // Four corner posts, 2.7 tall, one at each corner of a 4.2 by 2.7 footprint.
        foreach ((float x, float z) in new[] { (-2.1f, -1.4f), (2.1f, -1.4f), (-2.1f, 1.3f), (2.1f, 1.3f) })
        {
            k.Cyl(new Vector3(x, 0, z), new Vector3(x, 2.7f, z), 0.09f, 0.08f, 8, true, true);
            // Rings at i = 1 to 4 fall at y 0.55, 1.1, 1.65 and 2.2, all below the post top at
            // 2.7.
            for (int i = 1; i < 5; i++)
            {
                k.Torus(new Vector3(x, i * 0.55f, z), Vector3.Up, 0.09f, 0.015f, 8, 4);
            }
        }

        // thatched cone roof with fringes
        k.Set(Mat.Roof, thatch);
        // The cone roof narrows from radius 3.5 at y 2.55 to 0.15 at y 4.30. That apex height is
        // the same point used as topVane for the rooftop glass.
        k.Cyl(new Vector3(0, 2.55f, 0), new Vector3(0, 4.30f, 0), 3.5f, 0.15f, 16, false, true);
        k.Set(Mat.Roof, thatch.Darkened(0.18f));
        // Two thin bands in a darker thatch: a wide skirt at the eave and a smaller ring partway
        // up the cone.
        k.Cyl(new Vector3(0, 2.35f, 0), new Vector3(0, 2.6f, 0), 3.55f, 3.45f, 16, false, false);
        k.Cyl(new Vector3(0, 3.6f, 0), new Vector3(0, 3.75f, 0), 1.6f, 1.2f, 12, false, false);

        // bar front and sides
        k.Set(Mat.Wood, wood.Darkened(0.15f));
        k.BoxMinMax(new Vector3(-2.2f, 0, 1.0f), new Vector3(2.2f, 1.05f, 1.45f), false);
        k.BoxMinMax(new Vector3(-2.2f, 0, -1.4f), new Vector3(-1.75f, 1.05f, 1.0f), false);
        k.BoxMinMax(new Vector3(1.75f, 0, -1.4f), new Vector3(2.2f, 1.05f, 1.0f), false);
        // counter top and the slatted front
        k.Set(Mat.Wood, DarkWood);
        k.BoxMinMax(new Vector3(-2.3f, 1.05f, 0.9f), new Vector3(2.3f, 1.11f, 1.6f), false);
        // Twelve slats with x = -2.05 + i × 0.373. The last (i = 11) lands at about 2.053, so the
        // row spans the bar front between -2.2 and 2.2. Each slat calls Shade with r, so each gets
        // its own tone.
        for (int i = 0; i < 12; i++)
        {
            k.Set(Mat.Wood, Shade(wood, r, 0.12f));
            float sx = -2.05f + i * 0.373f;
            k.Cyl(new Vector3(sx, 0.02f, 1.47f), new Vector3(sx, 1.03f, 1.47f), 0.05f, 0.05f, 6, true, true);
        }
        // back shelf
        k.Set(Mat.Wood, DarkWood);
        k.BoxMinMax(new Vector3(-1.6f, 0, -1.5f), new Vector3(1.6f, 1.0f, -1.1f), false);
        k.BoxMinMax(new Vector3(-1.6f, 1.45f, -1.5f), new Vector3(1.6f, 1.50f, -1.15f), false);
        // bottles on two levels
        Color[] glassCols =
        {
            new(0.1f, 0.6f, 0.9f), new(0.95f, 0.4f, 0.1f), new(0.3f, 0.85f, 0.4f),
            new(0.9f, 0.15f, 0.4f), new(0.95f, 0.85f, 0.2f), new(0.6f, 0.3f, 0.8f),
        };
        // Eleven bottles with x = -1.4 + i × 0.28, from -1.4 to 1.4. Colours cycle through the six
        // glass colours, so i = 6 repeats the first.
        for (int i = 0; i < 11; i++)
        {
            k.Set(Mat.Glass, glassCols[i % glassCols.Length]);
            float px = -1.4f + i * 0.28f;
            // Even bottles stand at y 1.0, the top of the lower shelf box. Odd bottles stand at
            // 1.5, the top of the upper shelf slab.
            float py = i % 2 == 0 ? 1.0f : 1.5f;
            k.Cyl(new Vector3(px, py, -1.3f), new Vector3(px, py + 0.24f, -1.3f), 0.05f, 0.05f, 6, true, true);
            // The neck tapers from the body radius 0.05 to 0.018 over the top 0.12.
            k.Cyl(new Vector3(px, py + 0.24f, -1.3f), new Vector3(px, py + 0.36f, -1.3f), 0.05f, 0.018f, 6, true, true);
        }

        // bar stools
        foreach (float bx in new[] { -1.4f, 0, 1.4f })
        {
            k.Set(Mat.Wood, wood);
            k.Cyl(new Vector3(bx, 0, 2.2f), new Vector3(bx, 0.70f, 2.2f), 0.05f, 0.05f, 6, true, true);
            k.Set(Mat.Wood, DarkWood);
            k.Cyl(new Vector3(bx, 0.70f, 2.2f), new Vector3(bx, 0.76f, 2.2f), 0.20f, 0.20f, 10, true, true);
        }
        // lanterns with a warm halo of light
        foreach (float lx in new[] { -2.7f, 2.7f })
        {
            k.Set(Mat.Wood, wood);
            k.Cyl(new Vector3(lx, 0, 2.4f), new Vector3(lx, 1.7f, 2.4f), 0.035f, 0.035f, 6, true, true);
            k.Cyl(new Vector3(lx, 1.7f, 2.4f), new Vector3(lx, 1.9f, 2.4f), 0.05f, 0.09f, 6, true, true);
            k.Set(Mat.Light, new Color(1f, 0.6f, 0.15f, 0.9f));
            k.Sphere(new Vector3(lx, 2.0f, 2.4f), new Vector3(0.07f, 0.13f, 0.07f), 6, 4);
            // Each light is placed at the centre of the glowing lantern sphere, giving two warm
            // lights in all.
            m.Lights.Add(new LightSpot { Pos = new Vector3(lx, 2f, 2.4f), Color = new Color(1f, 0.65f, 0.3f), Range = 6f, Energy = 1.2f });
        }

        // giant cocktail glass on the roof
        Vector3 topVane = new(0, 4.30f, 0);
        k.Set(Mat.Glass, new Color(0.8f, 0.9f, 0.95f));
        k.Cyl(topVane, topVane + new Vector3(0, 0.6f, 0), 0.04f, 0.04f, 6, true, true);
        // The glass is built up from topVane: a thin stem 0.6 tall, a foot disc of radius 0.3,
        // then the bowl.
        k.Cyl(topVane, topVane + new Vector3(0, 0.05f, 0), 0.3f, 0.30f, 12, true, true);
        // The bowl widens from 0.05 to 0.62 between 0.6 and 1.25 above topVane.
        k.Cyl(topVane + new Vector3(0, 0.60f, 0), topVane + new Vector3(0, 1.25f, 0), 0.05f, 0.62f, 14, false, false);
        k.Set(Mat.Plastic, new Color(0.15f, 0.65f, 0.95f));
        // The drink cone has to stay inside the bowl. At 1.12 above topVane, the bowl's radius is
        // 0.05 + 0.8 × 0.57 ≈ 0.506, just wider than the drink's 0.5.
        k.Cyl(topVane + new Vector3(0, 0.62f, 0), topVane + new Vector3(0, 1.12f, 0), 0.04f, 0.5f, 14, true, true);
        k.Set(Mat.Plastic, new Color(0.85f, 0.08f, 0.12f));
        k.Sphere(topVane + new Vector3(0.25f, 1.2f, 0.1f), new Vector3(0.11f, 0.11f, 0.11f), 8, 5);  // cherry
        k.Set(Mat.Plastic, White);
        k.Cyl(topVane + new Vector3(-0.1f, 0.8f, 0), topVane + new Vector3(-0.5f, 1.75f, 0.1f), 0.025f, 0.025f, 5, true, true); // tiny plastic sword
        // paper umbrella
        k.Set(Mat.Canvas, new Color(0.95f, 0.35f, 0.55f));
        // The umbrella cone's tip and the stick's upper end below share the point topVane + (0.22,
        // 1.78, -0.28), so the stick meets the canopy apex.
        k.Cyl(topVane + new Vector3(0.15f, 1.6f, -0.2f), topVane + new Vector3(0.22f, 1.78f, -0.28f), 0.42f, 0.02f, 10, false, true);
        k.Set(Mat.Wood, MidWood);
        k.Cyl(topVane + new Vector3(0, 1.05f, -0.05f), topVane + new Vector3(0.22f, 1.78f, -0.28f), 0.012f, 0.012f, 4, true, true);

        Board(k, m, new Vector3(0, 2.15f, 1.50f), 0, 2.4f, 0.36f, DarkWood, "{name}", 0.0028f, new Color(1f, 0.85f, 0.4f), true);
        PostSign(k, m, new Vector3(2.7f, 0, 1.3f), -0.5f, 0.9f, 0.75f, 1.5f, new Color(0.12f, 0.12f, 0.12f),
            Loc.N("The Soggy Tent Peg\nGuy Rope Sunrise\nWet Sock (virgin)"), 0.0016f, White);

        // The umbrella tip reaches about 4.30 + 1.78 = 6.08, within the Height of 6.2.
        m.Height = 6.2f;
    }

    /// <summary>Painted shed with a giant blender on the roof and a crate of fruit by the counter.</summary>
    private static void SmoothieShed(MeshKit k, StructModel m, int variant)
    {
        // The variant indexes a four-entry array directly, so only 0 to 3 are valid. Any other
        // value throws IndexOutOfRangeException.
        Color paint = new[]
        {
            new Color(0.45f, 0.7f, 0.35f), new Color(0.95f, 0.6f, 0.25f), new Color(0.85f, 0.4f, 0.55f), new Color(0.4f, 0.7f, 0.75f),
        }[variant];
        Plinth(k, -1.2f, -1.3f, 1.2f, 0.6f, 0.1f);

        // painted walls
        k.Set(Mat.Wood, paint);
        k.BoxMinMax(new Vector3(-1.2f, 0.1f, -1.3f), new Vector3(1.2f, 2.2f, 0.6f), false);
        FlatRoof(k, -1.2f, -1.3f, 1.2f, 0.6f, 2.2f, 0.15f, White);
        // the open service window
        k.Set(Mat.Matte, new Color(0.16f, 0.13f, 0.12f));
        k.BoxMinMax(new Vector3(-0.85f, 1f, 0.58f), new Vector3(0.85f, 1.85f, 0.62f), false);
        // counter ledge
        k.Set(Mat.Wood, MidWood);
        k.BoxMinMax(new Vector3(-1f, 0.95f, 0.6f), new Vector3(1f, 1.01f, 0.95f), false);
        Canopy(k, -1.1f, 1.1f, 0.6f, 1.4f, 2.05f, paint.Lightened(0.3f), White, 6, 0.2f);

        // giant blender on the roof: base with a power light
        Vector3 blender = new(0, 2.46f, -0.35f);
        k.Set(Mat.Plastic, Anthracite);
        // The blender base tapers from 0.5 to 0.38 and is 0.45 tall. The jug parts below start
        // from its top.
        k.Cyl(blender, blender + new Vector3(0, 0.45f, 0), 0.5f, 0.38f, 12, true, true);
        k.Set(Mat.Light, new Color(0.3f, 1f, 0.4f, 0.8f));
        k.Box(blender + new Vector3(0, 0.2f, 0.45f), new Vector3(0.12f, 0.12f, 0.03f), false);
        // smoothie inside the glass jug
        k.Set(Mat.Plastic, new Color(0.9f, 0.3f, 0.5f));
        // The smoothie has to fit inside the glass. At 1.1 above the base, the jug's radius is
        // 0.33 + (0.65 / 1.05) × 0.19 ≈ 0.448, wider than the smoothie's 0.44.
        k.Cyl(blender + new Vector3(0, 0.47f, 0), blender + new Vector3(0, 1.1f, 0), 0.3f, 0.44f, 12, true, true);
        k.Set(Mat.Glass, new Color(0.85f, 0.92f, 0.95f));
        k.Cyl(blender + new Vector3(0, 0.45f, 0), blender + new Vector3(0, 1.5f, 0), 0.33f, 0.52f, 12, false, false);
        // lid, knob and handle
        k.Set(Mat.Plastic, Anthracite);
        // The lid's lower radius of 0.54 is a little wider than the jug rim's 0.52, so it
        // overhangs the glass.
        k.Cyl(blender + new Vector3(0, 1.5f, 0), blender + new Vector3(0, 1.6f, 0), 0.54f, 0.5f, 12, true, true);
        k.Cyl(blender + new Vector3(0, 1.6f, 0), blender + new Vector3(0, 1.72f, 0), 0.14f, 0.12f, 8, true, true);
        // The two beams meet at (0.75, 1.3) relative to the base, forming a bent handle out from
        // the jug side.
        k.Beam(blender + new Vector3(0.5f, 0.6f, 0), blender + new Vector3(0.75f, 1.3f, 0), 0.07f, null);
        k.Beam(blender + new Vector3(0.48f, 1.4f, 0), blender + new Vector3(0.75f, 1.3f, 0), 0.07f, null);

        // fruit crate
        k.Set(Mat.Wood, MidWood);
        k.Box(new Vector3(1f, 0.2f, 1f), new Vector3(0.6f, 0.4f, 0.45f), false);
        Color[] fruitCols =
        {
            new(0.95f, 0.55f, 0.1f), new(0.85f, 0.15f, 0.15f), new(0.95f, 0.85f, 0.2f), new(0.5f, 0.75f, 0.2f),
        };
        for (int i = 0; i < 6; i++)
        {
            k.Set(Mat.Matte, fruitCols[i % 4]);
            // i % 3 gives the column and i / 3 (integer division) the row. That puts three fruits
            // at x 0.82, 1.0 and 1.18 in two rows at z 0.9 and 1.1. Colours repeat every four, so
            // fruits 4 and 5 reuse the first two colours.
            k.Sphere(new Vector3(0.82f + i % 3 * 0.18f, 0.44f, 0.9f + i / 3 * 0.2f), new Vector3(0.09f, 0.09f, 0.09f), 6, 4);
        }

        Board(k, m, new Vector3(0, 0.55f, 0.64f), 0, 1.9f, 0.4f, White, "{name}", 0.0021f, paint.Darkened(0.5f), false);
        m.Lights.Add(new LightSpot { Pos = new Vector3(0, 1.7f, 1f), Color = new Color(0.9f, 1f, 0.8f), Range = 5f, Energy = 1f });
        // The blender knob top at 2.46 + 1.72 = 4.18 is the highest point, under the Height of
        // 4.3.
        m.Height = 4.3f;
    }

    /// <summary>Plank cabin on a raised compost chamber, with steps, a vent pipe and a bucket of sawdust.</summary>
    private static void CompostLoo(MeshKit k, StructModel m)
    {
        Color plank = new(0.52f, 0.42f, 0.3f);
        // raised compost chamber
        k.Set(Mat.Wood, DarkWood);
        // The chamber is 0.45 tall, and the cabin starts at that height.
        k.BoxMinMax(new Vector3(-0.9f, 0, -1.2f), new Vector3(0.9f, 0.45f, 0.5f), false);
        // steps
        k.Set(Mat.Wood, MidWood);
        k.BoxMinMax(new Vector3(-0.5f, 0, 0.5f), new Vector3(0.5f, 0.15f, 1.1f), false);
        k.BoxMinMax(new Vector3(-0.5f, 0.15f, 0.5f), new Vector3(0.5f, 0.3f, 0.8f), false);
        // cabin with alternating planks on the front
        k.Set(Mat.Wood, plank);
        k.BoxMinMax(new Vector3(-0.85f, 0.45f, -1.15f), new Vector3(0.85f, 2.75f, 0.45f), false);
        // Seven planks at x = -0.73 + i × 0.243, from -0.73 to about 0.728, so the row is centred.
        // They sit at z 0.462, just proud of the cabin front at 0.45, and alternate darker and
        // lighter shades.
        for (int i = 0; i < 7; i++)
        {
            k.Set(Mat.Wood, i % 2 == 0 ? plank.Darkened(0.08f) : plank.Lightened(0.05f));
            k.Box(new Vector3(-0.73f + i * 0.243f, 1.6f, 0.462f), new Vector3(0.22f, 2.3f, 0.02f), false);
        }
        // sloping roof
        k.Push(new Transform3D(new Basis(Vector3.Right, 0.16f), new Vector3(0, 2.87f, -0.35f)));
        // The roof box is drawn at the origin of the pushed transform. Its position comes from the
        // offset (0, 2.87, -0.35) and its slope from a 0.16 rad (about 9°) turn about the x axis.
        // The Pop after it closes this Push.
        k.Set(Mat.Roof, new Color(0.3f, 0.36f, 0.28f));
        k.Box(Vector3.Zero, new Vector3(2.2f, 0.08f, 2.2f), false);
        k.Pop();

        Door(k, new Vector3(0, 0.45f, 0.47f), 0.75f, 1.85f, Vector3.Back, new Color(0.35f, 0.5f, 0.3f), DarkWood, false);
        // crescent moon cut into the door
        k.Set(Mat.Matte, new Color(0.1f, 0.08f, 0.07f));
        // The crescent is a dark disc of radius 0.13. It is mostly covered by a door-coloured disc
        // of radius 0.11, shifted 0.06 right and 0.02 up and placed slightly further out. Only a
        // thin dark sliver stays visible on the left.
        k.Disc(new Vector3(0, 1.9f, 0.51f), 0.13f, Vector3.Back, 12);
        k.Set(Mat.Paint, new Color(0.35f, 0.5f, 0.3f));
        k.Disc(new Vector3(0.06f, 1.92f, 0.515f), 0.11f, Vector3.Back, 12);

        // vent pipe
        k.Set(Mat.Plastic, Anthracite);
        // The vent pipe runs from y 0.3 to 3.55, and its wider cap ends at 3.65. That is the
        // highest point, under the Height of 3.7.
        k.Cyl(new Vector3(0.95f, 0.3f, -0.85f), new Vector3(0.95f, 3.55f, -0.85f), 0.06f, 0.06f, 8, true, true);
        k.Cyl(new Vector3(0.95f, 3.55f, -0.85f), new Vector3(0.95f, 3.65f, -0.85f), 0.1f, 0.1f, 8, true, true);

        // bucket of sawdust
        k.Set(Mat.Metal, Steel);
        k.Cyl(new Vector3(-1.1f, 0, 0.8f), new Vector3(-1.1f, 0.35f, 0.8f), 0.16f, 0.2f, 10, true, true);
        k.Set(Mat.Matte, new Color(0.8f, 0.68f, 0.45f));
        k.Sphere(new Vector3(-1.1f, 0.34f, 0.8f), new Vector3(0.18f, 0.08f, 0.18f), 8, 4);

        Board(k, m, new Vector3(0, 2.53f, 0.51f), 0, 1.5f, 0.26f, White, "{name}", 0.0017f, new Color(0.2f, 0.3f, 0.15f), false);
        Board(k, m, new Vector3(-1.1f, 0.75f, 0.8f), 0.4f, 0.5f, 0.24f, new Color(0.95f, 0.9f, 0.75f),
            Loc.N("ONE SCOOP.\nBE GENEROUS."), 0.0008f, new Color(0.15f, 0.15f, 0.15f), false);
        m.Height = 3.7f;
    }
}
