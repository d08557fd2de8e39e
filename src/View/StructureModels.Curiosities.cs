/*
 * Builds the five ThirdWave models that had no builder: the camping pod, the treehouse, the pizza
 * oven, the goat tower and the weather machine. Each follows the pattern of the other pieces:
 * Set picks the material and colour for the shapes after it, coordinates are local to the
 * footprint's centre with +Z the front, and the builder ends by setting m.Height. Placement of the
 * solid parts follows each BuildDef's solid cells and unit or door points.
 */
using System;
using CampingManager.Core;
using Godot;

namespace CampingManager.View;

public static partial class StructureModels
{
    /// <summary>
    /// A wooden barrel lying along Z on the solid cell (x -3..0, z -4.5..-1.5), its door facing the
    /// unit's door point at (-1.5, -0.9), with a number post by the drive.
    /// </summary>
    private static void CampingPod(MeshKit k, StructModel m, int variant)
    {
        Color wood = MidWood.Lerp(DarkWood, (variant & 3) * 0.25f);
        k.Set(Mat.Wood, DarkWood);
        k.Box(new Vector3(-2.3f, 0.08f, -2.95f), new Vector3(0.15f, 0.16f, 2.9f));
        k.Box(new Vector3(-0.7f, 0.08f, -2.95f), new Vector3(0.15f, 0.16f, 2.9f));
        k.Set(Mat.Wood, wood);
        k.Cyl(new Vector3(-1.5f, 1.45f, -4.3f), new Vector3(-1.5f, 1.45f, -1.6f), 1.3f, 1.3f, 16);
        // Two steel hoops proud of the staves.
        k.Set(Mat.Metal, new Color(0.3f, 0.3f, 0.32f));
        k.Torus(new Vector3(-1.5f, 1.45f, -4.0f), Vector3.Back, 1.31f, 0.04f, 20, 4);
        k.Torus(new Vector3(-1.5f, 1.45f, -1.9f), Vector3.Back, 1.31f, 0.04f, 20, 4);
        Door(k, new Vector3(-1.5f, 0.35f, -1.6f), 0.8f, 1.65f, Vector3.Back, wood.Darkened(0.25f), DarkWood, true);
        k.Set(Mat.Wood, DarkWood); k.Box(new Vector3(-1.5f, 0.15f, -1.25f), new Vector3(1f, 0.1f, 0.5f));
        PitchPost(k, m, new Vector3(0.3f, 0, 3.9f));
        m.Lights.Add(new LightSpot { Pos = new Vector3(-1.5f, 2.1f, -1.3f), Color = new Color(1f, 0.8f, 0.55f), Range = 5, Energy = 0.8f });
        m.Height = 2.8f;
    }

    /// <summary>
    /// An oak through a deck 4 m up on the solid 2 × 2 cells (centre -1.5, -1.5), a cabin on the
    /// deck, a railed balcony on its front and a steep stair coming down to the door point at
    /// (-1, 1.9).
    /// </summary>
    private static void Treehouse(MeshKit k, StructModel m, int variant, Rng r)
    {
        var c = new Vector3(-1.5f, 0, -1.5f);
        Color clad = MidWood.Lerp(DarkWood, (variant & 3) * 0.2f);
        k.Set(Mat.Bark, new Color(0.42f, 0.33f, 0.24f));
        k.Cyl(c, c + new Vector3(0, 8.5f, 0), 0.6f, 0.3f, 12);
        // Four posts under the deck corners, then the deck.
        k.Set(Mat.Wood, DarkWood);
        foreach (var (dx, dz) in new[] { (-2.5f, -2.5f), (2.5f, -2.5f), (-2.5f, 2.5f), (2.5f, 2.5f) })
            k.Box(c + new Vector3(dx, 2f, dz), new Vector3(0.2f, 4f, 0.2f));
        k.Box(c + new Vector3(0, 4f, 0), new Vector3(5.6f, 0.2f, 5.6f), true);
        // Cabin at the back of the deck; its front wall is at z -0.8.
        k.Set(Mat.Wood, clad);
        k.Box(c + new Vector3(0, 5.3f, -0.5f), new Vector3(3.6f, 2.4f, 3.4f));
        k.GableRoof(c + new Vector3(0, 6.5f, -0.5f), 3.6f, 3.4f, 0f, 1.1f, 0.3f, Mat.Roof, new Color(0.35f, 0.4f, 0.3f), Mat.Wood, clad);
        Door(k, c + new Vector3(-0.6f, 4.1f, 1.2f), 0.8f, 1.9f, Vector3.Back, clad.Darkened(0.3f), DarkWood);
        Window(k, c + new Vector3(0.9f, 5.5f, 1.2f), 0.8f, 0.7f, Vector3.Back, DarkWood);
        // Balcony rail along the deck's front edge, open where the stair arrives.
        k.Set(Mat.Wood, DarkWood);
        k.Box(c + new Vector3(0.55f, 4.95f, 2.75f), new Vector3(4.4f, 0.06f, 0.06f));
        for (int i = 0; i < 6; i++) k.Box(c + new Vector3(-1.6f + i * 0.85f, 4.5f, 2.75f), new Vector3(0.06f, 0.9f, 0.06f));
        // Thirteen treads from the ground at z 4.3 up to the deck edge at z 1.3, 0.31 m per rise.
        k.Set(Mat.Wood, MidWood);
        for (int i = 0; i < 13; i++)
            k.Box(new Vector3(-1f, 0.31f * (i + 1), 4.2f - i * 0.23f), new Vector3(0.9f, 0.05f, 0.26f));
        k.Set(Mat.Wood, DarkWood);
        k.Beam(new Vector3(-1.5f, 0, 4.4f), new Vector3(-1.5f, 4.1f, 1.3f), 0.06f, 0.2f);
        k.Beam(new Vector3(-0.5f, 0, 4.4f), new Vector3(-0.5f, 4.1f, 1.3f), 0.06f, 0.2f);
        Bush(k, r, c + new Vector3(0, 8.6f, 0), new Vector3(3.4f, 2.3f, 3.4f), new Color(0.3f, 0.45f, 0.2f), 70, 0.8f);
        m.Lights.Add(new LightSpot { Pos = c + new Vector3(0.9f, 5.6f, 1.5f), Color = new Color(1f, 0.8f, 0.55f), Range = 6, Energy = 1f });
        m.Height = 11f;
    }

    /// <summary>
    /// A brick dome on a stone plinth with its mouth to the front, a stovepipe for the smoke, and a
    /// serving counter under the name board towards the door side.
    /// </summary>
    private static void PizzaOven(MeshKit k, StructModel m)
    {
        k.Set(Mat.Plaster, new Color(0.7f, 0.68f, 0.62f));
        k.Box(new Vector3(0, 0.45f, -0.6f), new Vector3(2.6f, 0.9f, 2.4f));
        k.Set(Mat.Plaster, new Color(0.72f, 0.4f, 0.28f));
        k.Sphere(new Vector3(0, 0.9f, -0.6f), new Vector3(1.15f, 1f, 1.15f), 16, 6, lat0: 0);
        // The dark mouth sits on the dome's front; the flame burns just inside it.
        k.Set(Mat.Matte, new Color(0.08f, 0.06f, 0.05f));
        k.Sphere(new Vector3(0, 0.9f, 0.5f), new Vector3(0.45f, 0.42f, 0.1f), 10, 4, lat0: 0);
        k.Set(Mat.Metal, new Color(0.25f, 0.25f, 0.27f));
        k.Cyl(new Vector3(0, 1.7f, -1.1f), new Vector3(0, 2.7f, -1.1f), 0.1f, 0.1f, 8);
        m.Fire = new Vector3(0, 0.95f, 0.2f);
        m.Smoke = new Vector3(0, 2.8f, -1.1f);
        m.Lights.Add(new LightSpot { Pos = new Vector3(0, 1.1f, 0.9f), Color = new Color(1f, 0.6f, 0.3f), Range = 5, Energy = 1.5f });
        // Counter and board.
        k.Set(Mat.Wood, MidWood);
        k.Box(new Vector3(0, 0.5f, 1.7f), new Vector3(2.6f, 1f, 0.5f));
        k.Set(Mat.Wood, DarkWood);
        k.Box(new Vector3(-1.3f, 1.2f, 1.7f), new Vector3(0.08f, 2.4f, 0.08f));
        k.Box(new Vector3(1.3f, 1.2f, 1.7f), new Vector3(0.08f, 2.4f, 0.08f));
        Board(k, m, new Vector3(0, 2.2f, 1.72f), 0, 2.5f, 0.4f, new Color(0.6f, 0.12f, 0.1f), "{name}", 0.003f, White, true);
        m.Height = 2.8f;
    }

    /// <summary>
    /// A stone tower on the centre cell with a ramp winding twice round it, a crenellated top and
    /// the goat standing on it.
    /// </summary>
    private static void GoatTower(MeshKit k, StructModel m, Rng r)
    {
        Color stone = new(0.58f, 0.56f, 0.52f);
        k.Set(Mat.Plaster, stone);
        k.Cyl(Vector3.Zero, new Vector3(0, 5f, 0), 1.3f, 1.1f, 14);
        // Two turns of 24 treads, each turned to run along the tower's wall.
        k.Set(Mat.Wood, MidWood);
        for (int i = 0; i < 24; i++)
        {
            float a = i / 12f * Mathf.Tau;
            k.BoxYaw(new Vector3(Mathf.Sin(a) * 1.55f, 0.2f + i * 0.2f, Mathf.Cos(a) * 1.55f), new Vector3(0.55f, 0.08f, 0.5f), a);
        }
        k.Set(Mat.Plaster, Shade(stone, r, 0.1f));
        for (int i = 0; i < 8; i++)
        {
            float a = i / 8f * Mathf.Tau;
            k.BoxYaw(new Vector3(Mathf.Sin(a) * 1.0f, 5.15f, Mathf.Cos(a) * 1.0f), new Vector3(0.35f, 0.3f, 0.2f), a);
        }
        // The goat: body, four legs, head and two horns, facing the front.
        k.Set(Mat.Matte, new Color(0.92f, 0.9f, 0.85f));
        k.Box(new Vector3(0, 5.55f, 0), new Vector3(0.35f, 0.32f, 0.7f));
        foreach (var (dx, dz) in new[] { (-0.12f, -0.26f), (0.12f, -0.26f), (-0.12f, 0.26f), (0.12f, 0.26f) })
            k.Box(new Vector3(dx, 5.2f, dz), new Vector3(0.07f, 0.4f, 0.07f));
        k.Box(new Vector3(0, 5.85f, 0.42f), new Vector3(0.2f, 0.24f, 0.3f));
        k.Set(Mat.Matte, new Color(0.3f, 0.27f, 0.22f));
        k.Beam(new Vector3(-0.06f, 5.95f, 0.36f), new Vector3(-0.1f, 6.15f, 0.25f), 0.04f);
        k.Beam(new Vector3(0.06f, 5.95f, 0.36f), new Vector3(0.1f, 6.15f, 0.25f), 0.04f);
        PostSign(k, m, new Vector3(2f, 0, 3.6f), 0, 1.3f, 0.4f, 1.5f, new Color(0.3f, 0.25f, 0.15f), "{name}", 0.0022f, White);
        m.Height = 6.3f;
    }

    /// <summary>
    /// A control cabinet with glowing dials and a brass funnel rising from it to the sky; the dark
    /// smoke comes out of the funnel's mouth.
    /// </summary>
    private static void WeatherMachine(MeshKit k, StructModel m)
    {
        k.Set(Mat.Paint, new Color(0.2f, 0.3f, 0.25f));
        k.Box(new Vector3(0, 0.8f, 0), new Vector3(1.8f, 1.6f, 1.4f));
        k.Set(Mat.Light, new Color(0.9f, 0.8f, 0.3f, 0.6f));
        for (int i = 0; i < 3; i++) k.Disc(new Vector3(-0.5f + i * 0.5f, 1.1f, 0.71f), 0.14f, Vector3.Back, 12);
        k.Set(Mat.Light, new Color(1f, 0.2f, 0.1f, 0.8f));
        k.Box(new Vector3(0.6f, 0.55f, 0.71f), new Vector3(0.12f, 0.12f, 0.02f));
        Color brass = new(0.78f, 0.6f, 0.25f);
        k.Set(Mat.Metal, brass);
        k.Lathe(new Vector3(0, 1.6f, 0), new[] { new Vector2(0.22f, 0), new Vector2(0.26f, 1.2f), new Vector2(0.6f, 2.2f), new Vector2(1.4f, 2.9f) }, 18, false, false);
        k.Torus(new Vector3(0, 2.2f, 0), Vector3.Up, 0.28f, 0.05f, 14, 5);
        k.Torus(new Vector3(0, 4.5f, 0), Vector3.Up, 1.4f, 0.05f, 24, 5);
        m.Smoke = new Vector3(0, 4.3f, 0);
        Board(k, m, new Vector3(0, 1.45f, 0.72f), 0, 1.5f, 0.22f, new Color(0.1f, 0.12f, 0.1f), "{name}", 0.0018f, brass, true);
        m.Height = 4.6f;
    }
}
