/*
 * Builds the leisure-facility models and the farm-animal critters by issuing geometry calls to a
 * shared MeshKit. Each `Set` picks the material and colour for the primitives that follow it, so
 * every part is preceded by its own `Set`. `Push` and `Pop` bracket parts that need a local
 * rotated or offset frame. The facility builders also fill the passed StructModel with signs (via
 * `Board` and `PostSign`), lights and a `Height` value. Where a builder takes a variant, it only
 * picks colours and leaves the geometry the same.
 */
using System;
using Godot;
using CampingManager.Core;

namespace CampingManager.View;

public static partial class StructureModels
{
    // ---- Rec pitch: the ground you actually play on / in ---------------------------------------
    // Court surface on a darker edged slab, white lines laid flat on top.
    private static void TennisCourt(MeshKit k, StructModel m, int variant)
    {
        // Only 1 and 2 have their own colours; 0 and every other value, including negative or
        // out-of-range ones, fall through to terracotta.
        var surface = variant switch
        {
            1 => new Color(0.22f, 0.42f, 0.62f),   // blue
            2 => new Color(0.30f, 0.52f, 0.32f),   // green
            _ => new Color(0.72f, 0.38f, 0.25f),   // terracotta (the default)
        };
        // The long axis of the court runs along Z.
        const float HW = 3.7f, HL = 6.7f, BX = 4.45f, BZ = 7.45f;

        // Base slab, edged in a darker line so you can read the playing area from across the park.
        k.Set(Mat.Paint, surface.Darkened(0.15f));
        // The slab reaches 0.75 beyond the court on every side (4.45 against 3.7, 7.45 against
        // 6.7), and that margin shows as the darker edge.
        k.BoxMinMax(new Vector3(-BX, 0, -BZ), new Vector3(BX, 0.025f, BZ));
        k.Set(Mat.Paint, surface);
        // The court starts exactly at the slab's top (y 0.025) and is only 5 mm thick, so the line
        // boxes at y 0.034 clear both surfaces.
        k.BoxMinMax(new Vector3(-HW, 0.025f, -HL), new Vector3(HW, 0.03f, HL));

        // White lines, 60mm wide, laid flat: baselines, sidelines, service lines and the centre line.
        const float LW = 0.06f;
        // Line lengths are chosen to meet each other. The baselines are 7.26 long, spanning ±3.63
        // to cover the outer sidelines at ±3.6 plus half their 0.06 width. The sidelines are 13.2
        // long, reaching ±6.6, which is where the baselines sit.
        k.Set(Mat.Paint, White);
        foreach (float line in new[] { -(HL - 0.1f), (HL - 0.1f) })   // baselines
            k.Box(new Vector3(0, 0.034f, line), new Vector3(7.26f, 0.005f, LW));
        foreach (float sx in new[] { -3.6f, 3.6f, -2.8f, 2.8f })   // sidelines
            k.Box(new Vector3(sx, 0.034f, 0), new Vector3(LW, 0.005f, 13.2f));
        // Service lines at z = ±3.6 are 5.6 long, so they end on the inner (singles) sidelines at
        // x = ±2.8.
        foreach (float sa in new[] { -3.6f, 3.6f })   // service lines
            k.Box(new Vector3(0, 0.034f, sa), new Vector3(5.6f, 0.005f, LW));
        // The centre line is 7.2 long, which runs from one service line at -3.6 to the other at
        // +3.6.
        k.Box(new Vector3(0, 0.034f, 0), new Vector3(LW, 0.005f, 7.2f));

        // Net: dark cord with a whiter headband.
        k.Set(Mat.Metal, new Color(0.18f, 0.32f, 0.22f));
        // The net posts stand 0.25 outside the court edge, at x = ±3.95, and reach 1.07 so they
        // rise above the headband top at 1.03.
        k.Cyl(new Vector3(-HW - 0.25f, 0, 0), new Vector3(-HW - 0.25f, 1.07f, 0), 0.04f, 0.04f);
        k.Cyl(new Vector3(HW + 0.25f, 0, 0), new Vector3(HW + 0.25f, 1.07f, 0), 0.04f, 0.04f);
        k.Set(Mat.Cloth, new Color(0.1f, 0.1f, 0.1f));
        // The mesh fills 0.1 to 0.95 and the headband continues from 0.95 to 1.03, so the two
        // parts stack without a gap.
        k.BoxMinMax(new Vector3(-HW - 0.2f, 0.1f, -0.01f), new Vector3(HW + 0.2f, 0.95f, 0.01f));
        k.Set(Mat.Cloth, White);
        k.BoxMinMax(new Vector3(-HW - 0.2f, 0.95f, -0.02f), new Vector3(HW + 0.2f, 1.03f, 0.02f));

        // Chain-link fence round the whole court, each panel stood on a steel post.
        var fenceCol = new Color(0.2f, 0.3f, 0.24f);
        // Draws one straight fence run from a to b: upright 3 m posts, then eight thin horizontal
        // wires strung end to end between a and b.
        void FenceRun(Vector3 a, Vector3 b)
        {
            // There is one post interval per whole 2.5 m, floored, with at least 1. A 14.8 m side
            // gives 5 intervals, an 8.8 m end gives 3, and a 3.6 m front piece gives 1.
            var d = b - a; int seg = Math.Max(1, (int)(d.Length() / 2.5f));
            k.Set(Mat.Metal, fenceCol);
            // The loop is inclusive, so a run gets seg + 1 posts, with one at each end.
            for (int i = 0; i <= seg; i++)
                k.Cyl(a + d * (i / (float)seg), a + d * (i / (float)seg) + Vector3.Up * 3.0f, 0.04f, 0.04f, 6);
            k.Set(Mat.Chrome, new Color(0.55f, 0.6f, 0.58f));
            // Wire heights run from 0.3 to 0.3 + 7 × 0.38 = 2.96, which keeps every wire under the
            // 3.0 post tops.
            for (int i = 0; i < 8; i++)
                k.Cyl(a + Vector3.Up * (0.3f + i * 0.38f), b + Vector3.Up * (0.3f + i * 0.38f), 0.008f, 0.008f, 3, false, false);
        }
        FenceRun(new Vector3(-4.4f, 0, -7.4f), new Vector3(4.4f, 0, -7.4f));
        FenceRun(new Vector3(-4.4f, 0, -7.4f), new Vector3(-4.4f, 0, 7.4f));
        FenceRun(new Vector3(4.4f, 0, -7.4f), new Vector3(4.4f, 0, 7.4f));
        // The front side is split into two runs that stop at x = ±0.8, leaving a 1.6 m opening.
        FenceRun(new Vector3(-4.4f, 0, 7.4f), new Vector3(-0.8f, 0, 7.4f));
        FenceRun(new Vector3(0.8f, 0, 7.4f), new Vector3(4.4f, 0, 7.4f));

        // Timber umpire's chair beside the net.
        k.Set(Mat.Wood, new Color(0.20f, 0.35f, 0.25f));
        // Each leg starts at 1.4 × its top offset on the ground (±0.35) and rises to ±0.25 at seat
        // height, so the four legs lean inward.
        foreach (var (px, pz) in new[] { (-0.25f, -0.25f), (+0.25f, -0.25f), (-0.25f, +0.25f), (+0.25f, +0.25f) })
            k.Beam(new Vector3(4.15f + px * 1.4f, 0, pz * 1.4f), new Vector3(4.15f + px, 1.6f, pz), 0.06f);
        k.Box(new Vector3(4.15f, 1.62f, 0), new Vector3(0.6f, 0.05f, 0.6f));
        k.Box(new Vector3(4.42f, 2.00f, 0), new Vector3(0.05f, 0.7f, 0.6f));

        // Name board and a notice on the fence.
        Board(k, m, new Vector3(0, 2.6f, HL + 0.75f), 0, 3, 0.4f, new Color(0.15f, 0.3f, 0.2f), "{name}", 0.0034f, White, false);
        Board(k, m, new Vector3(-2.6f, 1.5f, HL + 0.75f), 0, 1.4f, 0.55f, White,
            Loc.N("Line calls are final.\nUnless you shout louder."), 0.0015f, new Color(0.1f, 0.1f, 0.1f), false);
        // The floodlight sits just inside the fence on the side away from the umpire chair,
        // slightly above the 3 m posts.
        m.Lights.Add(new LightSpot { Pos = new Vector3(-4.2f, 3.2f, 0), Color = new Color(0.95f, 0.97f, 1f), Range = 12, Energy = 1.4f });
        m.Height = 3.2f;
    }

    // ---- Bouncy castle: large, inflatable, senseless ------------------------------------------
    private static void BouncyCastle(MeshKit k, StructModel m, int variant)
    {
        // The three colours are consecutive entries taken mod 4. For example, variant 3 gives main
        // 3, detail 0 and trim 1. `variant` itself indexes `Bright` directly, so it must be a
        // valid index into it.
        var main = Bright[variant];
        var detail = Bright[(variant + 1) % 4];
        var trim = Bright[(variant + 2) % 4];

        // Base ring (flat)
        k.Set(Mat.Plastic, main);
        // The base spans z from -2.55 only up to 2.2, not symmetrically, which leaves the +Z side
        // for the slide ramp centred at z 2.5.
        k.BoxMinMax(new Vector3(-2.55f, 0, -2.55f), new Vector3(2.55f, 0.30f, 2.2f));
        k.Set(Mat.Plastic, detail);
        for (int i = 0; i < 3; i++) k.Box(new Vector3(0, 0.305f, -1.8f + i * 1.5f), new Vector3(5.0f, 0.01f, 0.2f));

        // Side wall (vertical cylinders)
        k.Set(Mat.Plastic, detail);
        // The bound of 2.31 instead of 2.3 allows for float drift in the accumulated step, so the
        // last tube at -2.3 + 10 × 0.46 = 2.3 is still drawn, giving 11 tubes.
        for (float x = -2.3f; x <= 2.31f; x += 0.46f)
            k.Cyl(new Vector3(x, 0.30f, -2.45f), new Vector3(x, 1.90f, -2.45f), 0.22f, 0.22f, 10);
        // The side tubes run z = -2.0, -1.54, … 1.68, which is 9 per side. They are shorter (top
        // 1.5) than the wall at z = -2.45 (top 1.9).
        for (float z = -2.0f; z <= 1.8f; z += 0.46f)
        {
            k.Cyl(new Vector3(-2.45f, 0.30f, z), new Vector3(-2.45f, 1.50f, z), 0.22f, 0.22f, 10);
            k.Cyl(new Vector3(2.45f, 0.30f, z), new Vector3(2.45f, 1.50f, z), 0.22f, 0.22f, 10);
        }

        // Top ring tubes along the back and the sides
        k.Set(Mat.Plastic, trim);
        // Each top tube sits at the height of the wall it caps: 1.90 over the tall wall and 1.50
        // over the two lower side walls.
        k.Cyl(new Vector3(-2.45f, 1.90f, -2.45f), new Vector3(2.45f, 1.90f, -2.45f), 0.24f, 0.24f, 10);
        k.Cyl(new Vector3(-2.45f, 1.50f, -2.45f), new Vector3(-2.45f, 1.50f, 2.0f), 0.24f, 0.24f, 10);
        k.Cyl(new Vector3(2.45f, 1.50f, -2.45f), new Vector3(2.45f, 1.50f, 2.0f), 0.24f, 0.24f, 10);

        // Four corner turrets: thick column + clearly a ball
        foreach (var (cx, cz) in new[] { (-2.5f, -2.5f), (2.5f, -2.5f), (-2.5f, 2.05f), (2.5f, 2.05f) })
        {
            k.Set(Mat.Plastic, main);
            // The turrets sit on the base-ring corners (z -2.5 and 2.05) and rise to 2.5, which is
            // taller than any wall. The flattened sphere and the cone cap start from that height.
            k.Cyl(new Vector3(cx, 0, cz), new Vector3(cx, 2.50f, cz), 0.42f, 0.42f, 12);
            k.Sphere(new Vector3(cx, 2.50f, cz), new Vector3(0.45f, 0.18f, 0.45f), 12, 4, -1, 1); // ball droop
            k.Set(Mat.Plastic, trim);
            k.Cyl(new Vector3(cx, 2.60f, cz), new Vector3(cx, 3.40f, cz), 0.40f, 0.02f, 12); // pointed cap
        }

        // Slide: a ramp off the back wall with a higher entry
        k.Set(Mat.Plastic, trim);
        // The ramp box is built at the origin of a frame tilted 0.25 rad about X and moved to (0,
        // 0.1, 2.5). `Pop` must follow so later parts are not tilted too.
        k.Push(new Transform3D(new Basis(Vector3.Right, 0.25f), new Vector3(0, 0.10f, 2.5f)));
        k.Box(Vector3.Zero, new Vector3(3.6f, 0.15f, 0.7f));
        k.Pop();

        // Blower unit by the front wall
        k.Set(Mat.Plastic, new Color(0.20f, 0.20f, 0.22f));
        // The blower stands at z -2.85, outside the tall tube wall at z -2.45, and its nozzle
        // cylinder reaches back toward that wall.
        k.Box(new Vector3(1.9f, 0.25f, -2.85f), new Vector3(0.45f, 0.5f, 0.3f));
        k.Set(Mat.Plastic, detail);
        k.Cyl(new Vector3(1.9f, 0.3f, -2.7f), new Vector3(1.9f, 0.35f, -2.5f), 0.15f, 0.15f);

        // Sign: on a post off to one side (not floating above the castle)
        PostSign(k, m, new Vector3(-2.2f, 0, 2.85f), 0.2f, 1.0f, 0.55f, 1.3f, White,
            Loc.N("{name}\nKids only. No shoes.\nNo exceptions, Derek."), 0.0015f, new Color(0.7f, 0.10f, 0.10f));
        m.Height = 3.5f;
    }

    // ---- Splash pad: pad + ring of nozzles + spray arch ---------------------------------------
    private static void SplashPad(MeshKit k, StructModel m)
    {
        // Pad surface (rubbery).
        k.Set(Mat.Rubber, new Color(0.3f, 0.55f, 0.8f));
        // A lathe profile of two points at the same radius, from y 0 to 0.04, gives the 4.2 m pad
        // disc whose top the rings and nozzles start from.
        k.Lathe(Vector3.Zero, new[] { new Vector2(4.2f, 0), new Vector2(4.2f, 0.04f) }, 32, false, true); // a wide flat disc

        // Three colourful concentric rings (torus)
        var ringCols = new[] { new Color(0.95f, 0.85f, 0.25f), new Color(0.95f, 0.45f, 0.35f), new Color(0.4f, 0.8f, 0.5f) };
        for (int i = 0; i < 3; i++)
        {
            k.Set(Mat.Rubber, ringCols[i]);
            // Ring centre radii are 1.0, 2.1 and 3.2 with a 0.12 tube, so all three lie inside the
            // 4.2 pad.
            k.Torus(new Vector3(0, 0.04f, 0), Vector3.Up, 1.0f + i * 1.1f, 0.12f, 32, 4);
        }

        // Ring of 12 nozzle posts going around the pad.
        k.Set(Mat.Chrome, new Color(0.8f, 0.82f, 0.85f));
        // The 12 posts are spaced 30° apart on radius 2.2, which puts them on the middle ring (2.1
        // ± 0.12). Post 0 is at +Z, because sin 0 = 0 and cos 0 = 1.
        for (int i = 0; i < 12; i++)
        {
            float ang = i / 12f * MathF.PI * 2;
            // a little post lifting ~0.06 above the pad
            k.Cyl(new Vector3(MathF.Sin(ang) * 2.2f, 0.04f, MathF.Cos(ang) * 2.2f),
                  new Vector3(MathF.Sin(ang) * 2.2f, 0.10f, MathF.Cos(ang) * 2.2f), 0.06f, 0.05f);
        }

        // Spray arch on a steel frame at the back edge.
        var orange = new Color(0.95f, 0.5f, 0.15f);
        k.Set(Mat.Metal, orange);
        foreach (float dx in new[] { -0.7f, +0.7f })
        {
            k.Cyl(new Vector3(dx, 0, -3.9f), new Vector3(dx, 3.3f, -3.9f), 0.08f, 0.08f);
            // Each brace runs from a foot 0.7 in front of its upright at ground level to the
            // upright's top, so the arch is propped from the pad side.
            k.Cyl(new Vector3(dx, 0, -3.2f), new Vector3(dx, 3.3f, -3.9f), 0.06f, 0.06f, 6); // legs spread
        }
        k.Cyl(new Vector3(-0.75f, 3.3f, -3.9f), new Vector3(0.75f, 3.3f, -3.9f), 0.06f, 0.06f, 6); // crossbar

        // Spray head (a small angled disc suggesting water).
        k.Set(Mat.Plastic, new Color(0.95f, 0.85f, 0.2f));
        var radial = new[] { new Vector2(0.25f, -0.25f), new Vector2(0.38f, 0.25f), new Vector2(0.35f, 0.25f), new Vector2(0.22f, -0.22f) };
        // The spray head's lathe profile is built in a frame tilted 0.5 rad about X, just below
        // and in front of the crossbar. `Pop` restores the frame for the mushroom.
        k.Push(new Transform3D(new Basis(Vector3.Right, 0.5f), new Vector3(0, 2.9f, -3.75f)));
        k.Lathe(Vector3.Zero, radial, 14, true, false);
        k.Pop();

        // A mushroom shower: green stem, red cap with white spots.
        k.Set(Mat.Plastic, new Color(0.35f, 0.75f, 0.45f));
        k.Cyl(new Vector3(-3.0f, 0, -2.6f), new Vector3(-3.0f, 1.6f, -2.6f), 0.12f, 0.1f); // stem
        k.Set(Mat.Plastic, new Color(0.9f, 0.25f, 0.25f));
        // The cap profile goes from radius 0.9 at its base up to a point 0.45 higher. Its base at
        // y 1.5 overlaps the stem top at 1.6, so the stem meets the cap.
        k.Lathe(new Vector3(-3.0f, 1.5f, -2.6f), new[] { new Vector2(0.9f, 0), new Vector2(0.7f, 0.3f), new Vector2(0, 0.45f) }, 14, true, true);
        k.Set(Mat.Paint, White);
        for (int i = 0; i < 5; i++) // spots
        {
            // The spots are placed at 1.3 rad steps (0 to 5.2 rad) on radius 0.5, which is less
            // than a full turn, so they are not evenly spread.
            float a = i * 1.3f; k.Sphere(new Vector3(-3.0f + MathF.Sin(a) * 0.5f, 1.82f, -2.6f + MathF.Cos(a) * 0.5f), new Vector3(0.09f, 0.05f, 0.09f), 6, 3);
        }

        // Sign on a post by the edge.
        PostSign(k, m, new Vector3(4.0f, 0, 3.9f), -0.5f, 1.0f, 0.5f, 1.3f, new Color(0.15f, 0.4f, 0.7f), Loc.N("{name}\nRun. Scream.\nDry off. Repeat."), 0.0016f, White);
        // `Fountain` is only set here. It is placed at the pad centre, 0.1 up.
        m.Fountain = new Vector3(0, 0.1f, 0);
        m.Height = 3.4f;
    }

    // ---- Arcade: bright neon box with cheap logos and a real door -------------------------
    private static void Arcade(MeshKit k, StructModel m, int variant)
    {
        // `variant` indexes this four-entry array directly, so only 0 to 3 are valid. Any other
        // value throws an index exception.
        var shell = new[] { new Color(0.22f, 0.12f, 0.30f), new Color(0.10f, 0.12f, 0.22f), new Color(0.30f, 0.10f, 0.15f), new Color(0.12f, 0.22f, 0.22f) }[variant];
        // Plinth + plastered box, same building language as the rest of the site.
        Plinth(k, -2.7f, -2.6f, 2.7f, 1.5f, 0.15f);
        k.Set(Mat.Plaster, shell);
        k.BoxMinMax(new Vector3(-2.7f, 0.15f, -2.6f), new Vector3(2.7f, 3.10f, 1.5f));
        FlatRoof(k, -2.7f, -2.6f, 2.7f, 1.5f, 3.10f, 0.2f, shell.Darkened(0.4f));

        // Front frontage: dark panel behind the glassed "machines" (alternating screen colours).
        k.Set(Mat.Matte, new Color(0.05f, 0.05f, 0.07f));
        k.BoxMinMax(new Vector3(-2.3f, 0.4f, 1.45f), new Vector3(2.3f, 2.4f, 1.51f));
        var scr = new[] { new Color(0.3f, 0.9f, 1f), new Color(1f, 0.35f, 0.8f), new Color(0.4f, 1f, 0.4f), new Color(1f, 0.85f, 0.3f) };
        // The facade runs along +Z at z ≈ 1.5. The cabinets stand inside the shell, behind the
        // dark panel and the glass.
        for (int i = 0; i < 4; i++)
        {
            float cx = -1.9f + i * 1.25f;
            // Cabinet centres are -1.9 + 1.25 i, and any centre within 0.6 of x = 0 is skipped to
            // keep the 1 m door clear. The one at -0.65 is just outside that range and is kept.
            if (MathF.Abs(cx) <= 0.6f) continue; // door gap
            // Colours are keyed on `i`, not on a count of drawn cabinets, so a skipped slot does
            // not shift the colours of the others.
            k.Set(Mat.Paint, Bright[(i + variant) % 4]);
            k.Box(new Vector3(cx, 1.0f, 1.05f), new Vector3(0.7f, 1.7f, 0.7f)); // cab body
            k.Set(Mat.Light, new Color(scr[i].R, scr[i].G, scr[i].B, 0.9f));
            k.Box(new Vector3(cx, 1.35f, 1.41f), new Vector3(0.55f, 0.45f, 0.02f)); // screen glow
        }
        k.Set(Mat.Glass, new Color(0.5f, 0.55f, 0.65f));
        // The glass pane is exactly as wide and tall as the dark panel and sits directly on its
        // front face (1.51 to 1.53).
        k.BoxMinMax(new Vector3(-2.3f, 0.4f, 1.51f), new Vector3(2.3f, 2.4f, 1.53f));
        // The door starts on the plinth top (y 0.15), in front of the glass, and faces
        // `Vector3.Back`, which is +Z in Godot, the same way as the facade.
        Door(k, new Vector3(0, 0.15f, 1.53f), 1.0f, 2.2f, Vector3.Back, new Color(0.1f, 0.1f, 0.1f), Anthracite);

        // Neon trim strips & vertical accent bars across the facade.
        k.Set(Mat.Neon, new Color(1f, 0.30f, 0.85f));
        // The 5.4 width of both strips matches the shell, which runs from -2.7 to 2.7.
        k.Box(new Vector3(0, 2.95f, 1.55f), new Vector3(5.4f, 0.05f, 0.04f));
        k.Set(Mat.Neon, new Color(0.3f, 0.95f, 1f));
        k.Box(new Vector3(0, 0.30f, 1.55f), new Vector3(5.4f, 0.05f, 0.04f));
        // The vertical bars at x = ±2.72 sit just outside the side walls, on the facade line.
        k.Box(new Vector3(-2.72f, 1.6f, 1.5f), new Vector3(0.04f, 2.9f, 0.04f)); k.Box(new Vector3(2.72f, 1.6f, 1.5f), new Vector3(0.04f, 2.9f, 0.04f));

        // Cheap gumball-ish machine at the bottom corner (simple but suggested).
        k.Set(Mat.Paint, new Color(0.95f, 0.80f, 0.15f));
        k.Box(new Vector3(-2.2f, 0.5f, 2.3f), new Vector3(0.8f, 1.0f, 0.8f));            // machine body
        k.Set(Mat.Glass, new Color(0.7f, 0.8f, 0.85f));
        k.Box(new Vector3(-2.2f, 1.45f, 2.3f), new Vector3(0.75f, 0.9f, 0.75f));         // dome glass
        k.Set(Mat.Matte, new Color(0.9f, 0.5f, 0.6f));
        // Five gumballs step 0.1 in x and alternate between z 2.2 and 2.35 so they do not sit in a
        // line.
        for (int i = 0; i < 5; i++) k.Sphere(new Vector3(-2.4f + i * 0.1f, 1.08f, 2.2f + (i % 2) * 0.15f), new Vector3(0.08f, 0.08f, 0.08f), 6, 4); // gumballs
        k.Set(Mat.Chrome, new Color(0.8f, 0.8f, 0.82f));
        k.Cyl(new Vector3(-2.2f, 1.9f, 2.3f), new Vector3(-2.2f, 1.5f, 2.3f), 0.01f, 0.01f, 4);

        // The name board sits at z 1.58, just in front of the glass (1.53) and the neon (1.55).
        Board(k, m, new Vector3(0, 2.75f, 1.58f), 0, 3.6f, 0.45f, new Color(0.05f, 0.05f, 0.08f), "{name}", 0.0038f, new Color(1f, 0.50f, 0.95f), true);
        Board(k, m, new Vector3(1.75f, 1.60f, 1.56f), 0, 0.80f, 0.40f, new Color(0.05f, 0.05f, 0.05f),
            Loc.N("HIGH SCORE:\nGRANDMA\n(again)"), 0.0013f, new Color(0.4f, 1f, 0.5f), true);
        m.Lights.Add(new LightSpot { Pos = new Vector3(0, 2.0f, 2.5f), Color = new Color(0.9f, 0.4f, 1f), Range = 8, Energy = 1.6f });
        m.Height = 3.6f;
    }

    // ---- Cinema / picture structure: steel scaffold rig + projection screen + chairs ----------
    private static void Cinema(MeshKit k, StructModel m, Rng r)
    {
        // This metal colour is used by both the trusses and the braces drawn in the loop.
        k.Set(Mat.Metal, new Color(0.25f, 0.25f, 0.27f));
        // Rig frame: truss towers along the far wall, braced, with a top beam.
        foreach (float x in new[] { -5.3f, -1.8f, 1.8f, 5.3f })
        {
            // The four towers rise 6 m along z = -5. The top truss at y 6 runs 0.3 past the outer
            // towers on each side.
            Truss(k, new Vector3(x, 0, -5f), new Vector3(x, 6f, -5f), 0.30f);   // 4 verticals along the far wall
            // Each brace runs from the ground at z -3.6, on the seating side, up to y 4 near its
            // tower.
            k.Beam(new Vector3(x, 0, -3.6f), new Vector3(x, 4f, -4.9f), 0.06f);  // brace
        }
        Truss(k, new Vector3(-5.6f, 6f, -5f), new Vector3(5.6f, 6f, -5f), 0.30f); // top running beam

        // Screen hung on the rig (flat dark panel + lit/light halo behind).
        k.Set(Mat.Matte, new Color(0.05f, 0.05f, 0.05f));
        // The lit panel is inset 0.3 on every side of the dark panel (x 5.1 against 5.4, y 1.25 to
        // 5.55 against 1.0 to 5.8) and sits on its front face.
        k.BoxMinMax(new Vector3(-5.4f, 1.0f, -4.85f), new Vector3(5.4f, 5.8f, -4.7f));
        k.Set(Mat.Light, new Color(0.82f, 0.88f, 0.95f, 0.55f));
        k.BoxMinMax(new Vector3(-5.1f, 1.25f, -4.7f), new Vector3(5.1f, 5.55f, -4.68f));

        // Rows of bright deckchairs.
        var chairCols = new[] { new Color(0.85f, 0.25f, 0.2f), new Color(0.2f, 0.45f, 0.75f), new Color(0.95f, 0.75f, 0.2f), new Color(0.25f, 0.6f, 0.4f) };
        int c = 0;
        // This builds 16 chairs, in 4 rows of 4. Because there are four colours and four chairs
        // per row, `c % 4` restarts with each row, so every column keeps one colour.
        foreach (float rz in new[] { -1.6f, 0.8f, 3.2f, 5.4f })
            foreach (float rx in new[] { -4.2f, -1.4f, 1.4f, 4.2f })
                Deckchair(k, new Vector3(rx, 0, rz), MathF.PI, chairCols[(c++) % chairCols.Length]);

        // Snack kiosk with a popcorn machine on top.
        k.Set(Mat.Wood, DarkWood);
        k.Box(new Vector3(0, 0.6f, 5.9f), new Vector3(0.5f, 1.2f, 0.4f));
        k.Set(Mat.Metal, Anthracite);
        k.Box(new Vector3(0, 1.4f, 5.9f), new Vector3(0.45f, 0.35f, 0.6f));          // popcorn machine on top
        k.Cyl(new Vector3(0, 1.4f, 5.6f), new Vector3(0, 1.4f, 5.45f), 0.1f, 0.12f, 10);
        k.Set(Mat.Light, new Color(1f, 0.95f, 0.85f, 0.8f));
        // The glowing disc sits just past the cylinder end (5.44 against 5.45) and faces -Z,
        // toward the screen.
        k.Disc(new Vector3(0, 1.4f, 5.44f), 0.1f, Vector3.Forward, 10);

        // Ice-cream freezer off to one side.
        k.Set(Mat.Paint, new Color(0.8f, 0.12f, 0.1f));
        k.Box(new Vector3(-5.5f, 0.6f, 5.7f), new Vector3(0.7f, 1.0f, 0.5f));
        k.Set(Mat.Glass, new Color(0.8f, 0.85f, 0.85f));
        k.Box(new Vector3(-5.5f, 1.4f, 5.7f), new Vector3(0.65f, 0.6f, 0.45f));      // display lid
        k.Set(Mat.Matte, new Color(0.98f, 0.92f, 0.65f));
        k.Box(new Vector3(-5.5f, 1.2f, 5.7f), new Vector3(0.6f, 0.2f, 0.4f));        // cones shelf inside

        // String-light festoon down each side (droop).
        k.Set(Mat.Wood, DarkWood);
        foreach (float x in new[] { -5.9f, 5.9f })
        {
            // Each post box is centred at half its 2.6 height, so it stands from the ground up.
            // There are posts at both ends of each side.
            k.Box(new Vector3(x, 1.3f, -2.8f), new Vector3(0.08f, 2.6f, 0.08f));   // posts
            k.Box(new Vector3(x, 1.3f, 6.0f), new Vector3(0.08f, 2.6f, 0.08f));
        }
        // The lights hang from 2.55, just under the 2.6 post tops, between the two posts on the
        // same side.
        Catenary(k, new Vector3(-5.9f, 2.55f, -2.8f), new Vector3(-5.9f, 2.55f, 6.0f), 0.5f, 0.6f, Anthracite);
        Catenary(k, new Vector3(5.9f, 2.55f, -2.8f), new Vector3(5.9f, 2.55f, 6.0f), 0.5f, 0.6f, Anthracite);

        // The name board sits at y 6.45, above the top truss at y 6.
        Board(k, m, new Vector3(0, 6.45f, -4.95f), 0, 4.0f, 0.5f, new Color(0.12f, 0.1f, 0.18f), "{name}", 0.004f, new Color(1f, 0.85f, 0.45f), true);
        PostSign(k, m, new Vector3(5.4f, 0, 6.2f), -0.3f, 1.2f, 0.6f, 1.5f, new Color(0.12f, 0.1f, 0.18f),
            Loc.N("TONIGHT: A FILM\nTOMORROW:\nANOTHER FILM"), 0.0018f, new Color(1f, 0.9f, 0.6f));
        m.Lights.Add(new LightSpot { Pos = new Vector3(0, 3.2f, -3.2f), Color = new Color(0.75f, 0.85f, 1f), Range = 12, Energy = 1.5f });
        m.Height = 6.8f;
    }

    // ---- Simple critters: generic blobby shapes --------------------------------------------
    private static void Critter(MeshKit k, Vector3 c, float yaw, int kind)
    {
        // Draws four legs from the ground up to height `m` at (±hx, ±hz) in the critter's local
        // frame. The parameter `m` here is a float length.
        void Legs(Color col, float hx, float hz, float m)
        {
            k.Set(Mat.Matte, col);
            foreach (var (px, pz) in new[] { (-hx, -hz), (hx, -hz), (-hx, hz), (hx, hz) })
                k.Cyl(new Vector3(px, 0, pz), new Vector3(px, m, pz), 0.04f, 0.045f, 5);
        }
        // Everything up to the matching `Pop` is placed relative to `c` and turned by `yaw`, so
        // the shapes below use local coordinates with +Z as the head end.
        k.Push(c, yaw);
        // Kind 0 is the duck, 1 the sheep and 2 the pig. Any other value, including negatives,
        // gives the rabbit, which has no legs.
        switch (kind)
        {
            case 0: // duck-ish blob (tan body + small sphere head at an angle)
                var dBody = new Color(0.85f, 0.82f, 0.75f);
                Legs(new Color(0.30f, 0.26f, 0.22f), 0.14f, 0.25f, 0.45f);
                // The body is centred at 0.60 with a vertical radius of 0.20, so its underside at
                // 0.40 sits below the 0.45 leg tops and the legs join it.
                k.Set(Mat.Matte, dBody); k.Sphere(new Vector3(0, 0.60f, 0), new Vector3(0.22f, 0.20f, 0.40f), 10, 6);
                k.Sphere(new Vector3(0, 0.82f, 0.42f), new Vector3(0.10f, 0.12f, 0.16f), 8, 5);
                k.Set(Mat.Matte, new Color(0.35f, 0.30f, 0.25f));
                k.Cyl(new Vector3(-0.05f, 0.92f, 0.38f), new Vector3(-0.10f, 1.08f, 0.28f), 0.025f, 0.01f, 4); // little drake's feathers
                k.Cyl(new Vector3( 0.05f, 0.92f, 0.38f), new Vector3( 0.10f, 1.08f, 0.28f), 0.025f, 0.01f, 4);
                k.Set(Mat.Matte, dBody.Darkened(0.2f)); // bill
                k.Cyl(new Vector3(0, 0.72f, 0.52f), new Vector3(0, 0.6f, 0.52f), 0.03f, 0.01f, 4);
                break;
            case 1: // sheep-ish (woolly white body made of clustered spheres, dark head)
                Legs(new Color(0.12f, 0.12f, 0.12f), 0.13f, 0.22f, 0.35f);
                k.Set(Mat.Matte, new Color(0.95f, 0.94f, 0.9f));
                foreach (var (px, py, pz) in new[] { (0f, 0.55f, 0f), (0.12f, 0.60f, 0.15f), (-0.12f, 0.60f, -0.15f), (0.10f, 0.50f, -0.20f), (-0.10f, 0.50f, 0.20f) })
                    k.Sphere(new Vector3(px, py, pz), new Vector3(0.22f, 0.20f, 0.22f), 8, 5);
                k.Set(Mat.Matte, new Color(0.12f, 0.12f, 0.12f));
                k.Sphere(new Vector3(0, 0.62f, 0.4f), new Vector3(0.09f, 0.10f, 0.13f), 8, 5); // dark head
                break;
            case 2: // pig-ish (pink barrel with head bump)
                var pink = new Color(0.95f, 0.68f, 0.68f);
                Legs(pink.Darkened(0.1f), 0.15f, 0.24f, 0.25f);
                k.Set(Mat.Matte, pink);
                // The body underside at 0.42 - 0.24 = 0.18 is below the 0.25 leg tops, so the legs
                // disappear into it.
                k.Sphere(new Vector3(0, 0.42f, 0), new Vector3(0.28f, 0.24f, 0.42f), 10, 6);
                k.Sphere(new Vector3(0, 0.48f, 0.38f), new Vector3(0.16f, 0.15f, 0.15f), 8, 5); // head lobe
                k.Cyl(new Vector3(0, 0.45f, 0.50f), new Vector3(0, 0.45f, 0.58f), 0.07f, 0.07f); // snout tube
                k.Set(Mat.Matte, pink.Darkened(0.3f));
                // The disc is 1 mm past the snout tube's end (0.581 against 0.58), so it shows in
                // front of the cap instead of sharing its plane.
                k.Disc(new Vector3(0, 0.45f, 0.581f), 0.06f, Vector3.Back, 8); // nostrils plate
                // The tail ring sits behind the body, whose back edge is at z -0.42, and faces
                // along +Z.
                k.Set(Mat.Matte, pink); k.Torus(new Vector3(0, 0.5f, -0.44f), Vector3.Back, 0.05f, 0.015f, 8, 4); // curly tail
                break;
            default: // small rabbit-ish critter
                var tan = new Color(0.62f, 0.5f, 0.4f); k.Set(Mat.Matte, tan);
                // With no legs, the body centre at 0.12 and vertical radius of 0.11 leave it just
                // above the ground.
                k.Sphere(new Vector3(0, 0.12f, 0), new Vector3(0.12f, 0.11f, 0.16f), 8, 5);
                k.Sphere(new Vector3(0, 0.22f, 0.13f), new Vector3(0.07f, 0.07f, 0.08f), 8, 5); // head
                k.Cyl(new Vector3(-0.03f, 0.27f, 0.12f), new Vector3(-0.05f, 0.42f, 0.08f), 0.02f, 0.015f, 4);
                k.Cyl(new Vector3( 0.03f, 0.27f, 0.12f), new Vector3( 0.05f, 0.42f, 0.08f), 0.02f, 0.015f, 4); // ears poking up
                k.Set(Mat.Matte, White); k.Sphere(new Vector3(0, 0.14f, -0.16f), new Vector3(0.04f, 0.04f, 0.04f), 6, 3); // white tail
                break;
        }

        // Every case breaks out of the switch, so this `Pop` always balances the `Push` above.
        k.Pop();
    }
}
