/*
 * Assembles the meshes for several placeable campsite facilities by calling a MeshKit with boxes,
 * beams, cylinders, tori, spheres and lathes at fixed model-space coordinates, calling Set before
 * each group of shapes to pick its material and colour. Push and Pop bracket shapes drawn in a
 * local frame, as for the sand patches, bikes and solar arrays, so each Push here is matched by a
 * Pop. Besides the mesh, each builder fills the StructModel with text signs, point lights, an
 * optional smoke origin and its Height. Shared helpers such as House, Door, Window and Board draw
 * common parts, and the Rng supplies layout where a builder takes one.
 */
using Godot;
using System.Collections.Generic;
using System.Linq;
using CampingManager.Core;
using CampingManager.Sim;

namespace CampingManager.View;

public static partial class StructureModels
{
    /// <summary>
    /// Fences a pen with wooden rails, scatters sand patches inside, adds a shed, feed and water
    /// troughs and the animals, and stands the name sign by the opening in the front fence.
    /// </summary>
    private static void PettingZoo(MeshKit k, StructModel m, Rng r)
    {
        // Spaces posts about 1.6 apart from a to v and runs rails at heights 0.45 and 0.85. A back
        // rail 11.7 long gives 11.7 / 1.6 = 7.3, truncated to 7 gaps and so 8 posts, since the
        // loop includes both ends; Max keeps posts at 1 or more for rails shorter than 1.6, where
        // the count would be 0 and i / posts would divide by zero.
        void Rail(Vector3 a, Vector3 v)
        {
            var d = v - a; int posts = System.Math.Max(1, (int)(d.Length() / 1.6f));
            for (int i = 0; i <= posts; i++) k.Box(a + d * ((float)i / posts) + Vector3.Up * 0.5f, new(0.1f, 1, 0.1f));
            k.Beam(a + Vector3.Up * 0.45f, v + Vector3.Up * 0.45f, 0.06f, 0.1f);
            k.Beam(a + Vector3.Up * 0.85f, v + Vector3.Up * 0.85f, 0.06f, 0.1f);
        }
        k.Set(Mat.Wood, new(0.62f, 0.48f, 0.32f, 1));
        // The back and both sides are single runs, while the front at z 4.35 is split into two
        // rails ending at x -1 and 1, leaving a 2-unit opening.
        Rail(new(-5.85f, 0, -4.35f), new(5.85f, 0, -4.35f)); Rail(new(-5.85f, 0, -4.35f), new(-5.85f, 0, 4.35f));
        Rail(new(5.85f, 0, -4.35f), new(5.85f, 0, 4.35f));
        Rail(new(-5.85f, 0, 4.35f), new(-1.0f, 0, 4.35f)); Rail(new(1.0f, 0, 4.35f), new(5.85f, 0, 4.35f));
        k.Set(Mat.Matte, new(0.82f, 0.72f, 0.45f, 1)); // sand
        // Each of nine patches draws five values from the Rng in this order: yaw, centre x and z
        // inside the fence, then width and depth; the box is drawn at the local origin of its
        // pushed frame.
        for (int i = 0; i < 9; i++)
        {
            float a = r.Range(0, Mathf.Tau);
            k.Push(new Vector3(r.Range(-5f, 5f), 0.01f, r.Range(-3.8f, 3.8f)), a);
            k.Box(Vector3.Zero, new(r.Range(0.8f, 1.6f), 0.02f, r.Range(0.6f, 1.2f))); k.Pop();
        }
        House(k, 1f, -4.3f, 2.9f, -3f, 1.7f, 2.5f, Mat.Wood, new(0.62f, 0.18f, 0.14f, 1), new(0.3f, 0.3f, 0.3f, 1), White);
        k.Set(Mat.Matte, new(0.08f, 0.06f, 0.05f, 1)); k.Box(new(1.95f, 0.85f, -2.99f), new(0.7f, 1.2f, 0.02f)); // gate
        // The two painted beams run corner to corner over the gate panel, which spans x 1.6 to 2.3
        // and y 0.25 to 1.45, sitting 0.02 in front of it to form an X.
        k.Set(Mat.Paint, White); k.Beam(new(1.6f, 0.25f, -2.97f), new(2.3f, 1.45f, -2.97f), 0.05f, 0.02f); k.Beam(new(2.3f, 0.25f, -2.97f), new(1.6f, 1.45f, -2.97f), 0.05f, 0.02f);
        // straw trough and hay bale by the pig's paddock
        k.Set(Mat.Matte, new(0.85f, 0.75f, 0.4f, 1)); k.Box(new(-5f, 0.25f, -3.6f), new(1f, 0.5f, 0.6f));
        k.Box(new(-4.8f, 0.75f, -3.6f), new(0.9f, 0.5f, 0.55f));
        // water trough
        k.Set(Mat.Metal, new(0.55f, 0.58f, 0.6f, 1)); k.BoxMinMax(new(4.2f, 0f, 0.2f), new(5.4f, 0.45f, 0.75f));
        k.Set(Mat.Water, new(0.35f, 0.5f, 0.52f, 0.7f)); k.BoxMinMax(new(4.25f, 0.38f, 0.25f), new(5.35f, 0.4f, 0.7f));
        // Groups PettingSpots by their (gx, gy) tile and sums the offsets (x - gx, y - gy) of
        // every spot on that tile; TryGetValue leaves sum at zero for a new key, so the first spot
        // simply stores its own offset. Spots at (gx + 1, gy) and (gx, gy + 1) sum to (1, 0, 1),
        // so the animal on that tile faces diagonally between them.
        var spots = new Dictionary<(float, float), Vector3>(); // animal tile -> meal tile direction
        foreach (var (x, y, gx, gy) in BuildCatalog.PettingSpots)
        {
            spots.TryGetValue((gx, gy), out var sum); spots[(gx, gy)] = sum + new Vector3(x - gx, 0, y - gy);
        }
        // walkCols cycles Critter's last argument through 0, 1, 2, 3, 0; taking i2 modulo 5 lets
        // more than five tiles reuse the pattern, so the sixth tile gets walkCols[0] again.
        int i2 = 0; var walkCols = new[] { 0, 1, 2, 3, 0 };
        foreach (var kv in spots)
        {
            var at = new Vector3(kv.Key.Item1, 0, kv.Key.Item2);
            float face = MathUtil.YawOf(kv.Value);
            Critter(k, at, face, walkCols[i2++ % walkCols.Length]);
        }
        // a couple who wandered in
        Critter(k, new(-2, 0, 3.2f), 2.5f, 3);
        Critter(k, new(4.6f, 0, -3.6f), -0.8f, 1);
        // The post stands at x -1.4, just left of the fence opening and 0.25 outside the front
        // rail.
        PostSign(k, m, new(-1.4f, 0, 4.6f), 0f, 1.3f, 0.6f, 1.5f, new(0.62f, 0.18f, 0.14f, 1), Loc.N("{name}\nThe pig is not\ninterested in you."), 0.0018f, White);
        m.Height = 2.5f;
    }

    /// <summary>
    /// Draws one bicycle in a frame pushed to c and turned by yaw, so the coordinates below are
    /// local, with the front wheel, bars and basket toward +z.
    /// </summary>
    private static void Bike(MeshKit k, Vector3 c, float yaw, Color frame)
    {
        k.Push(c, yaw);
        // Wheel centres at height 0.33 with radius 0.32 leave the tyres 0.01 above the ground,
        // 1.04 apart along z.
        Wheel(k, new(0, 0.33f, 0.52f), Vector3.Right, 0.32f, 0.025f); Wheel(k, new(0, 0.33f, -0.52f), Vector3.Right, 0.32f, 0.025f);
        k.Set(Mat.Metal, frame);
        var seatT = new Vector3(0, 0.82f, -0.18f); var bar = new Vector3(0, 0.85f, 0.36f); var crank = new Vector3(0, 0.3f, 0);
        k.Beam(new(0, 0.33f, -0.52f), crank, 0.03f); k.Beam(crank, seatT, 0.035f); k.Beam(crank, bar, 0.035f);
        // The top tube and seat stay start 0.1 below seatT, so they join the seat tube under the
        // saddle rather than at the saddle itself.
        k.Beam(seatT + Vector3.Down * 0.1f, bar, 0.03f); k.Beam(bar, new(0, 0.33f, 0.52f), 0.03f);
        k.Beam(seatT + Vector3.Down * 0.1f, new(0, 0.33f, -0.52f), 0.025f);
        k.Set(Mat.Metal, Anthracite); k.Beam(bar + new Vector3(-0.25f, 0.12f, -0.05f), bar + new Vector3(0.25f, 0.12f, -0.05f), 0.025f); // stem+bars
        k.Set(Mat.Matte, new(0.1f, 0.1f, 0.1f, 1)); k.Box(seatT + Vector3.Up * 0.03f, new(0.14f, 0.05f, 0.25f));
        k.Set(Mat.Wood, new(0.7f, 0.58f, 0.38f, 1)); k.Box(new(0, 0.88f, 0.55f), new(0.32f, 0.2f, 0.25f)); // basket
        k.Pop();
    }

    private static void BikeRental(MeshKit k, StructModel m, int variant, Rng r)
    {
        // variant must be a valid index into both Cladding and RoofCols; it also rotates the bike
        // colours below.
        var cladding = Cladding[variant];
        House(k, -2.7f, -2.7f, 2.7f, -0.6f, 2.5f, 3.4f, Mat.Wood, cladding, RoofCols[variant], White);
        // chalkboard note under the board
        k.Set(Mat.Matte, new(0.15f, 0.12f, 0.1f, 1)); k.BoxMinMax(new(-1.3f, 1.0f, -0.61f), new(0.5f, 2.0f, -0.58f));
        k.Set(Mat.Wood, MidWood); k.BoxMinMax(new(-1.4f, 0.95f, -0.62f), new(0.6f, 1.0f, -0.3f));
        Door(k, new Vector3(1.6f, 0.15f, -0.6f), 0.85f, 2, Vector3.Back, new(0.25f, 0.3f, 0.25f, 1), White, glass: false);
        // bikes clipped to a rack out the front + cable across
        k.Set(Mat.Metal, new(0.55f, 0.55f, 0.58f, 1));
        // Six rack loops from x -2.3 to 2.3, 0.92 apart, with a cable along the ground through
        // them.
        for (int p = 0; p < 6; p++) k.Torus(new(-2.3f + p * 0.92f, 0.35f, 1.3f), Vector3.Right, 0.35f, 0.025f, 12, 4);
        k.Cyl(new(-2.5f, 0.05f, 1.3f), new(2.5f, 0.05f, 1.3f), 0.03f, 0.03f, 6, true, true);
        var bikeCols = new[] { new Color(0.15f, 0.45f, 0.7f, 1), new Color(0.75f, 0.15f, 0.15f, 1), new Color(0.2f, 0.55f, 0.3f, 1), new Color(0.85f, 0.75f, 0.2f, 1), new Color(0.4f, 0.4f, 0.45f, 1) };
        // Five bikes take the first five loops, each shifted 0.1 in x, so the loop at x 2.3 stays
        // empty; yaw 0.02 * (i - 2) fans them from -0.04 to 0.04 radians. Colour index (i +
        // variant) mod 5 rotates the palette: with variant 2 the first bike takes index 2, the
        // green.
        for (int i = 0; i < 5; i++)
            Bike(k, new(-2.3f + i * 0.92f + 0.1f, 0, 1.3f), 0.02f * (i - 2), bikeCols[(i + variant) % bikeCols.Length]);
        // signage
        Board(k, m, new(0f, 2.65f, -0.5f), 0f, 2.6f, 0.36f, White, "{name}", 0.003f, new(0.15f, 0.2f, 0.3f, 1), glow: false);
        Board(k, m, new(-0.4f, 2.25f, -0.55f), 0f, 1f, 0.3f, new(0.95f, 0.9f, 0.6f, 1), Loc.N("Brakes: optional\n(and free)"), 0.0013f, new(0.1f, 0.1f, 0.1f, 1), glow: false);
        m.Height = 3.6f;
    }

    /// <summary>
    /// Builds a tiled block with a counter of three porthole washers behind a glass front, a
    /// washing line on the side, a chimney that sets the smoke point, and a cool light in front.
    /// </summary>
    private static void Laundrette(MeshKit k, StructModel m, int variant, Rng r)
    {
        var tiles = new Color(0.3f, 0.45f, 0.7f, 1);
        // (variant + 2) % 4 passes Block a value shifted two places from variant, so variant 3
        // gives 1.
        Block(k, -2.7f, -2.6f, 2.2f, 1.3f, 2.8f, (variant + 2) % 4, tiles);
        Door(k, new Vector3(-1.6f, 0.15f, 1.3f), 0.95f, 2.1f, Vector3.Back, new(0.25f, 0.4f, 0.65f, 1), White, glass: true);
        k.Set(Mat.Plaster, White); k.BoxMinMax(new(-0.6f, 0.95f, 0.7f), new(1.9f, 1.75f, 1.25f));
        // porthole doors upfront
        for (int i = 0; i < 3; i++)
        {
            // Portholes sit at x -0.2, 0.6 and 1.4, just in front of the counter face at z 1.25;
            // each is a chrome ring of radius 0.22 around a glass disc of radius 0.2.
            var dc = new Vector3(-0.2f + i * 0.8f, 1.35f, 1.26f);
            k.Set(Mat.Chrome, new(0.75f, 0.75f, 0.78f, 1)); k.Torus(dc, Vector3.Back, 0.22f, 0.04f, 14, 5);
            k.Set(Mat.Glass, new(0.35f, 0.45f, 0.6f, 1)); k.Disc(dc, 0.2f, Vector3.Back, 14);
        }
        // glass front and the washing line posts outside
        k.Set(Mat.Glass, new(0.65f, 0.72f, 0.8f, 1)); k.BoxMinMax(new(-0.75f, 0.9f, 1.31f), new(2f, 2.1f, 1.33f));
        k.Set(Mat.Metal, new(0.6f, 0.6f, 0.62f, 1)); k.Cyl(new(2.65f, 0, -2.4f), new(2.65f, 1.9f, -2.4f), 0.035f, 0.035f, 6, true, true);
        k.Cyl(new(2.65f, 0, 1.2f), new(2.65f, 1.9f, 1.2f), 0.035f, 0.035f, 6, true, true);
        // giant pegged washing line with the occasional sock
        k.Set(Mat.Matte, White); k.Cyl(new(2.65f, 1.85f, -2.4f), new(2.65f, 1.85f, 1.2f), 0.008f, 0.008f, 3, true, true);
        var socks = new[] { new Color(0.9f, 0.3f, 0.3f, 1), new Color(0.3f, 0.5f, 0.9f, 1), new Color(0.95f, 0.95f, 0.95f, 1), new Color(0.95f, 0.8f, 0.2f, 1), new Color(0.4f, 0.7f, 0.4f, 1) };
        // Nine items hang from z -2.1 to 0.94 in steps of 0.38, inside the posts at -2.4 and 1.2,
        // and each draws one Rng value for its colour. Indices 1, 4 and 7 are short pieces; both
        // sizes reach about 1.83 at the top, just under the line at 1.85.
        for (int i = 0; i < 9; i++)
        {
            float z = -2.1f + i * 0.38f;
            var top = i % 3 == 1;
            k.Set(Mat.Cloth, socks[r.Int(socks.Length)]);
            k.Box(new(2.65f, top ? 1.68f : 1.55f, z), new(0.02f, top ? 0.3f : 0.55f, top ? 0.1f : 0.32f));
        }
        k.Set(Mat.Metal, new(0.6f, 0.6f, 0.62f, 1)); k.Cyl(new(-2, 2.8f, -1.8f), new(-2, 3.4f, -1.8f), 0.09f, 0.09f, 8, true, true);
        // The smoke origin sits 0.1 above the chimney mouth at 3.4.
        m.Smoke = new Vector3(-2, 3.5f, -1.8f);
        Board(k, m, new(0.6f, 2.45f, 1.35f), 0f, 2.6f, 0.38f, new(0.2f, 0.3f, 0.5f, 1), "{name}", 0.003f, White, glow: false);
        Board(k, m, new(-1.6f, 2.45f, 1.35f), 0f, 0.8f, 0.36f, White, Loc.N("Lost socks are\nnon-refundable"), 0.0011f, new(0.1f, 0.1f, 0.1f, 1), glow: false);
        m.Lights.Add(new() { Pos = new(0, 2.4f, 1.9f), Color = new(0.9f, 0.95f, 1f, 1f), Range = 7f, Energy = 1.1f }); // clinical strip-light glow through the glass
        m.Height = 3.5f;
    }

    private static void FirstAid(MeshKit k, StructModel m)
    {
        var green = new Color(0.1f, 0.55f, 0.32f, 1);
        // Draws a green plate 0.06 thick, then two white bars crossing at its centre; moving them
        // 0.035 along n puts them between 0.025 and 0.045 off centre, over the plate face at 0.03,
        // so they show on the side n points to.
        void Cross(Vector3 c, float s, Vector3 n)
        {
            k.Set(Mat.Paint, green); k.Box(c, Sz(n, s, s, 0.06f));
            k.Set(Mat.Paint, White); k.Box(c + n * 0.035f, Sz(n, s * 0.62f, s * 0.2f, 0.02f)); k.Box(c + n * 0.035f, Sz(n, s * 0.2f, s * 0.62f, 0.02f));
        }
        Plinth(k, -2.6f, -2.6f, 2.6f, 1.3f, 0.15f);
        k.Set(Mat.Plaster, new(0.95f, 0.95f, 0.93f, 1)); k.BoxMinMax(new(-2.6f, 0.15f, -2.6f), new(2.6f, 2.8f, 1.3f));
        // The belt is 0.02 larger than the walls on each side so it wraps them between heights 2.2
        // and 2.45.
        k.Set(Mat.Paint, green); k.BoxMinMax(new(-2.62f, 2.2f, -2.62f), new(2.62f, 2.45f, 1.32f)); // belt
        FlatRoof(k, -2.6f, -2.6f, 2.6f, 1.3f, 2.8f, 0.3f, new(0.85f, 0.85f, 0.83f, 1));
        Door(k, new Vector3(-1, 0.15f, 1.3f), 1.1f, 2, Vector3.Back, White, green, glass: true);
        Window(k, new Vector3(1.3f, 1.4f, 1.3f), 1.2f, 0.9f, Vector3.Back, green, sill: true, mullion: true);
        Window(k, new Vector3(2.6f, 1.4f, -0.6f), 1.2f, 0.9f, Vector3.Right, green, sill: true, mullion: true);
        // huge rooftop cross, facing every way
        k.Set(Mat.Plaster, White); k.Box(new(0, 3.55f, -0.6f), new(1.1f, 1.0f, 1.1f));
        Cross(new(0, 3.55f, -0.03f), 0.85f, Vector3.Back);
        Cross(new(0.58f, 3.55f, -0.6f), 0.85f, Vector3.Right);
        Cross(new(-0.58f, 3.55f, -0.6f), 0.85f, Vector3.Left);
        // outside bench + notice
        Bench(k, new Vector3(1.4f, 0, 2.4f), Mathf.Pi, 1.6f);
        Board(k, m, new Vector3(-0.3f, 2.33f, 1.35f), 0f, 3.6f, 0.24f, green, "{name}", 0.0024f, White, glow: false);
        Board(k, m, new Vector3(-1, 1.55f, 1.39f), 0f, 0.6f, 0.32f, White, Loc.N("After-sun: free\nSympathy: limited"), 0.0011f, new(0.1f, 0.1f, 0.1f, 1), glow: false);
        m.Lights.Add(new() { Pos = new(0, 2.6f, 1.9f), Color = new(0.9f, 1f, 0.95f, 1f), Range = 8f, Energy = 1.2f }); // lobby striplight
        // Height 4.2 clears the cube's top at 4.05.
        m.Height = 4.2f;
    }

    private static void Recycling(MeshKit k, StructModel m)
    {
        k.Set(Mat.Plaster, Concrete); k.BoxMinMax(new(-2.9f, 0f, -1.4f), new(2.9f, 0.1f, 1.0f));
        // Labels and colours pair by position, and bins are placed 1.85 apart at x -1.85, 0 and
        // 1.85, each 1.5 wide.
        var bins = new[] { (Loc.N("GLASS"), new Color(0.15f, 0.5f, 0.25f, 1)), (Loc.N("PAPER"), new Color(0.15f, 0.35f, 0.7f, 1)), (Loc.N("PLASTIC"), new Color(0.9f, 0.75f, 0.15f, 1)) };
        for (int i = 0; i < 3; i++)
        {
            var (label, col) = bins[i]; float x = -1.85f + i * 1.85f;
            k.Set(Mat.Plastic, col); k.BoxMinMax(new(x - 0.75f, 0.1f, -1.2f), new(x + 0.75f, 1.45f, 0.4f));
            k.Push(new Vector3(x, 1.45f, -0.4f), Mathf.Pi / 4); k.Lathe(Vector3.Zero, new Vector2[] { new(0.78f, 0), new(0.55f, 0.25f), new(0f, 0.3f) }, 4); k.Pop(); // lid, turned square to the bin
            // The slot strip at z 0.41 sits 0.01 in front of the bin face at 0.4, and its label a
            // further 0.01 out; these signs go straight into Signs instead of through Board.
            k.Set(Mat.Matte, new(0.05f, 0.05f, 0.05f, 1)); k.Box(new(x, 1.15f, 0.41f), new(0.6f, 0.12f, 0.02f));
            m.Signs.Add(new() { Pos = new(x, 0.8f, 0.42f), Text = label, Size = 0.0024f, Color = White });
        }
        // a gull eyeing the bins
        k.Set(Mat.Matte, White); k.Sphere(new(1.85f, 1.83f, -0.4f), new(0.1f, 0.1f, 0.18f), 8, 5);
        k.Sphere(new(1.85f, 1.95f, -0.28f), new(0.06f, 0.06f, 0.07f), 6, 4);
        k.Set(Mat.Matte, new(0.55f, 0.58f, 0.62f, 1)); k.Sphere(new(1.85f, 1.87f, -0.44f), new(0.11f, 0.06f, 0.15f), 6, 3);
        k.Set(Mat.Matte, new(0.95f, 0.7f, 0.1f, 1)); k.Cyl(new(1.85f, 1.94f, -0.22f), new(1.85f, 1.93f, -0.14f), 0.02f, 0.008f, 4, true, true);
        PostSign(k, m, new(2.7f, 0, 0.8f), -0.4f, 0.9f, 0.55f, 1.3f, new(0.15f, 0.4f, 0.25f, 1), Loc.N("{name}\nPlease sort.\nThe gull is watching."), 0.0014f, White);
        m.Height = 2f;
    }

    /// <summary>
    /// Builds a small kiosk with a gable roof, windows on three sides, a lamp over the roof, a
    /// chair and stool out front and two boards on its front.
    /// </summary>
    private static void NightWatch(MeshKit k, StructModel m)
    {
        Plinth(k, -0.8f, -1f, 0.8f, 0.6f, 0.1f);
        // squat kiosk with a neon-lit roof overhang
        k.Set(Mat.Wood, new(0.25f, 0.32f, 0.42f, 1)); k.BoxMinMax(new(-0.7f, 0.1f, -0.9f), new(0.7f, 2.3f, 0.5f));
        k.GableRoof(new Vector3(0f, 0.1f, -0.2f), 1.4f, 1.4f, 2.2f, 2.75f, 0.2f, Mat.Roof, new(0.18f, 0.2f, 0.22f, 1), Mat.Wood, new(0.25f, 0.32f, 0.42f, 1), 0.12f);
        Window(k, new Vector3(0f, 1.55f, 0.5f), 0.9f, 0.6f, Vector3.Back, White, sill: true, mullion: false);
        Window(k, new Vector3(0.7f, 1.55f, -0.2f), 0.7f, 0.6f, Vector3.Right, White, sill: true, mullion: false);
        Window(k, new Vector3(-0.7f, 1.55f, -0.2f), 0.7f, 0.6f, Vector3.Left, White, sill: true, mullion: false);
        // The lamp post runs from 2.75 to 2.95 and the sphere, centred at 3.05 with radius 0.13,
        // tops out at 3.18, under the Height of 3.2.
        k.Set(Mat.Metal, Anthracite); k.Cyl(new(0f, 2.75f, -0.2f), new(0f, 2.95f, -0.2f), 0.04f, 0.04f, 6, true, true);
        k.Set(Mat.Light, new Color(1f, 0.75f, 0.3f, 0.9f)); k.Sphere(new(0f, 3.05f, -0.2f), new(0.13f, 0.13f, 0.13f), 8, 5); // lobby lamp
        // well-worn chair + a stool out front
        k.Set(Mat.Plastic, new Color(0.9f, 0.85f, 0.1f, 1)); k.Cyl(new(-0.5f, 1.0f, 0.55f), new(-0.5f, 1.3f, 0.55f), 0.04f, 0.05f, 6, true, true); // mucky lifebuoy
        // Turns the chair 0.4 of a full turn, about 144 degrees.
        Chair(k, new Vector3(0.55f, 0, 1.05f), Mathf.Tau * 0.4f, new(0.3f, 0.3f, 0.32f, 1));
        k.Set(Mat.Metal, new(0.6f, 0.2f, 0.15f, 1)); k.Cyl(new(-0.3f, 0, 1.1f), new(-0.3f, 0.32f, 1.1f), 0.05f, 0.05f, 8, true, true);
        Board(k, m, new Vector3(0f, 2.15f, 0.52f), 0f, 1.2f, 0.22f, new(0.1f, 0.12f, 0.18f, 1), Loc.N("SHHH."), 0.003f, new(1f, 0.85f, 0.4f, 1), glow: true);
        Board(k, m, new Vector3(0f, 0.75f, 0.52f), 0f, 1f, 0.42f, White, Loc.N("Quiet hours 22-07.\nI WILL whisper at you."), 0.0011f, new(0.1f, 0.1f, 0.1f, 1), glow: false);
        m.Lights.Add(new() { Pos = new(0, 3f, 0.3f), Color = new(1f, 0.75f, 0.4f, 1), Range = 10f, Energy = 1.4f }); // the neon that half the camp sleeps under
        m.Height = 3.2f;
    }

    private static void SolarPanels(MeshKit k, StructModel m)
    {
        // Lays a gravel pad, two tilted panel arrays on posts and a small box with a green light
        // and a board.
        k.Set(Mat.Gravel, new(0.62f, 0.6f, 0.56f, 1)); k.BoxMinMax(new(-2.9f, 0f, -2.9f), new(2.9f, 0.04f, 2.9f));
        // two tilted arrays up on posts
        foreach (float z in new[] { -1.5f, 1.3f })
        {
            k.Set(Mat.Metal, new(0.6f, 0.62f, 0.65f, 1));
            // Each array has three post pairs at x -2.4, 0 and 2.4: posts 0.7 tall at z + 0.55 and
            // 1.6 tall at z - 0.55, so it leans down toward +z.
            foreach (float px in new[] { -2.4f, 0, 2.4f }) { k.Box(new(px, 0.35f, z + 0.55f), new(0.06f, 0.7f, 0.06f)); k.Box(new(px, 0.8f, z - 0.55f), new(0.06f, 1.6f, 0.06f)); }
            // Rotating 0.5 radians about X around (0, 1.1, z) drops the local +z edge: the edge
            // 0.95 from the centre falls by 0.95 * sin 0.5 ≈ 0.46 to about 0.64, and the back edge
            // rises to about 1.56, close to post tops of 0.7 and 1.6.
            k.Push(new Transform3D(new Basis(Vector3.Right, 0.5f), new Vector3(0, 1.1f, z)));
            k.Set(Mat.Metal, new(0.75f, 0.76f, 0.78f, 1)); k.Box(Vector3.Zero, new(5.4f, 0.06f, 1.9f));
            k.Set(Mat.Glass, new(0.08f, 0.12f, 0.3f, 1)); k.Box(new(0, 0.035f, 0), new(5.3f, 0.02f, 1.8f));
            k.Set(Mat.Metal, new(0.55f, 0.58f, 0.62f, 1));
            // Five strips at x = -2.65 + g * 0.883 split the 5.3-wide glass into six cells of
            // 0.883, and one strip along x splits it into two rows, all at y 0.047, just above the
            // glass top at 0.045.
            for (int g = 1; g < 6; g++) k.Box(new Vector3(-2.65f + g * 0.883f, 0.047f, 0f), new Vector3(0.02f, 0.006f, 1.8f));
            k.Box(new(0, 0.047f, 0), new(5.3f, 0.006f, 0.02f));
            k.Pop();
        }
        k.Set(Mat.Plastic, new(0.85f, 0.85f, 0.82f, 1)); k.Box(new(2.6f, 0.45f, 2.6f), new(0.4f, 0.6f, 0.25f));
        k.Set(Mat.Light, new(0.3f, 1f, 0.4f, 0.9f)); k.Box(new(2.6f, 0.62f, 2.73f), new(0.06f, 0.06f, 0.01f));
        Board(k, m, new(2.6f, 0.38f, 2.74f), 0f, 0.3f, 0.16f, new(0.85f, 0.85f, 0.82f, 1), Loc.N("sun in\nmoney out"), 0.0006f, new(0.1f, 0.1f, 0.1f, 1), glow: false);
        m.Height = 2f;
    }
}
