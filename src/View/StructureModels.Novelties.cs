/*
 * Builds the meshes for five novelty structures, with one static method per model, all writing
 * into the same MeshKit and StructModel. Each method calls k.Set to choose a material and colour,
 * then emits primitives in world coordinates; later shapes keep that choice until the next Set, so
 * moving lines between Set calls changes their colour. Text goes on boards through Board and
 * PostSign, lights are appended to m.Lights, and m.Height is assigned at the end. Only
 * HauntedOuthouse takes a Core.Rng, for jitter, and only it nests transform frames with Push and
 * Pop.
 */
using System;
using Godot;

namespace CampingManager.View;

// Novelty pieces, each with its own gimmick.
public static partial class StructureModels
{
    // 1. silent disco: dark wooden platform, 5x8 lit LED tiles, speaker stack, truss with a mirror ball, 2 lights, headphone rack.
    static void SilentDisco(MeshKit k, StructModel m)
    {
        // The platform spans z from -1.45 to 4.35, so the dance floor sits in front of the speaker
        // stack placed at negative z.
        k.Set(Mat.Wood, DarkWood); k.BoxMinMax(new(-4.35f, 0, -1.45f), new(4.35f, 0.1f, 4.35f));
        Color[] tiles = { new(0.9f, 0.2f, 0.6f, 0.55f), new(0.2f, 0.6f, .95f, 0.55f), new(.95f, 0.85f, 0.2f, 0.55f), new(.3f, .9f, .5f, .55f) };
        for (int row = 0; row < 5; row++) for (int col = 0; col < 8; col++)
        {
            // The & 3 keeps the index within the four-entry palette for these non-negative values
            // and scatters the colours without any randomness. For example, row 0, col 1 gives 3,
            // which is green, and row 1, col 1 gives 3+5+1=9, and 9 & 3 is 1, which is blue.
            k.Set(Mat.Light, tiles[(col * 3 + row * 5 + col * row) & 3]);
            // Columns step by 1.06, from x -3.71 at col 0 to +3.71 at col 7, so the grid is
            // symmetric about x=0. Rows run from z -0.85 to 3.39, inside the platform. A y of
            // 0.105 lifts the tiles just off the 0.1 deck.
            k.Box(new(-3.71f + col * 1.06f, 0.105f, -0.85f + row * 1.06f), new(1f, 0.01f, 1f));
        }
        // speakers behind the dance floor
        k.Set(Mat.Paint, Anthracite);
        // The stack occupies z -3.7 to -2.9. The neon strips below sit at z -2.89, just proud of
        // its front face.
        k.BoxMinMax(new(-1.8f, 0f, -3.7f), new(1.8f, 1.1f, -2.9f));
        k.Set(Mat.Neon, new(0.3f, 0.9f, 1f)); k.Box(new(0, 0.55f, -2.89f), new(3.4f, 0.06f, 0.02f)); k.Box(new(0, .2f, -2.89f), new(3.4f, .06f, .02f));
        foreach (float ex in new float[] { -0.9f, 0.9f })
        {
            // Black discs of radius 0.32 sit on the stack's top face at y 1.1. The red discs only
            // 0.005 higher stay visible on top of them.
            k.Set(Mat.Plastic, new(0.06f, 0.06f, 0.06f)); k.Cyl(new(ex, 1.1f, -3.3f), new(ex, 1.13f, -3.3f), 0.32f, 0.32f, 16);
            k.Set(Mat.Paint, new(0.9f, 0.2f, .2f)); k.Cyl(new(ex, 1.13f, -3.3f), new(ex, 1.135f, -3.3f), 0.1f, 0.1f, 10);
        }
        // desk on the speaker stack
        k.Set(Mat.Metal, Steel); k.Box(new(0, 1.14f, -3.3f), new(0.5f, 0.08f, 0.4f));
        // trade fair A-mast truss over the stage: two legs + a gantry
        k.Set(Mat.Metal, Steel);
        // Each leg pair stands at z -3.3 and -2.9, the same two depths the gantry chords and
        // lattice use at y 4.
        foreach (float ex in new float[] { -3.9f, 3.9f })
        {
            k.Cyl(new(ex, 0, -3.3f), new(ex, 4f, -3.3f), 0.07f, .07f, 8); k.Cyl(new(ex, 0, -2.9f), new(ex, 4f, -2.9f), .07f, .07f, 8);
        }
        foreach (float z in new float[] { -3.3f, -2.9f }) k.Cyl(new(-3.9f, 4f, z), new(3.9f, 4f, z), .07f, .07f, 8);
        // Successive segments swap their start and end z between -3.3 and -2.9, which produces the
        // zigzag between the two chords.
        for (int i = 0; i < 12; i++) k.Cyl(new(-3.9f + i * .65f, 4, i % 2 == 0 ? -3.3f : -2.9f), new(-3.9f + (i + 1) * .65f, 4, i % 2 == 0 ? -2.9f : -3.3f), .03f, .03f, 4); // X lattice
        // arm + wire + mirror ball, and a giant headphone hanging from the gantry
        k.Cyl(new(0, 4, -1.6f), new(0, 4, -3.1f), 0.04f, 0.04f, 5);
        k.Cyl(new(0, 4, -1.6f), new(0, 3.55f, -1.6f), .015f, .015f, 4);
        k.Set(Mat.Chrome, new(.9f, .9f, .95f)); k.Sphere(new(0, 3.2f, -1.6f), new(.36f, .36f, .36f), 12, 8);
        // A pink ellipsoid, followed by a slightly smaller anthracite one 0.02 lower and 0.02
        // deeper, makes a dark inner band inside a pink rim.
        k.Set(Mat.Plastic, new(.9f, .2f, .6f)); k.Sphere(new(0, 4.1f, -3.1f), new(1.3f, 1.5f, .14f), 20, 8, 0);
        k.Set(Mat.Plastic, Anthracite); k.Sphere(new(0, 4.08f, -3.1f), new(1.1f, 1.3f, .16f), 20, 8, 0);
        foreach (float ex in new float[] { -1.25f, 1.25f })
        {
            k.Set(Mat.Plastic, new(.9f, .2f, .6f));
            // MathF.Sign pushes each cup outward on both sides. For ex = 1.25 the cup runs from x
            // 1.13 to 1.47, and for -1.25 it mirrors to -1.13 and -1.47.
            k.Cyl(new(ex - MathF.Sign(ex) * 0.12f, 4.35f, -3.1f), new(ex + MathF.Sign(ex) * 0.22f, 4.35f, -3.1f), .5f, .42f, 14); // ear cup
        }
        // headphone rack board
        k.Set(Mat.Wood, MidWood); k.Box(new(3.6f, .9f, -1.9f), new(1.2f, 1.8f, .1f));
        Color[] hp = { new(.9f, .2f, .2f), new(.2f, .8f, .3f), new(.2f, .4f, .95f) };
        // The pegs form a 3x3 grid: i % 3 picks the column and colour, and the integer i / 3 picks
        // the row. For example, i = 5 lands at x 4.0, y 1.05 in blue.
        for (int i = 0; i < 9; i++) { k.Set(Mat.Plastic, hp[i % 3]); k.Torus(new(3.2f + i % 3 * .4f, .55f + i / 3 * .5f, -1.83f), Vector3.Back, .12f, .03f, 10, 4); }
        // silent signage
        Board(k, m, new(0, 3.0f, -2.82f), 0, 2.6f, .4f, new(.08f, .08f, .12f), "{name}", .0028f, new(1, .4f, .8f), true);
        PostSign(k, m, new(-3.8f, 0, 4), .4f, 1.1f, .7f, 1.6f, new(.08f, .08f, .12f), Loc.N("SHHH!\nCh.1 bangers\nCh.2 whale song\nCh.3 cricket scores"), .0017f, new(.5f, 1, .9f));
        m.Lights.Add(new LightSpot { Pos = new(-2.2f, 3.6f, 0.5f), Color = new(1f, .3f, .8f), Range = 9f, Energy = 1.6f });
        m.Lights.Add(new LightSpot { Pos = new(2.2f, 3.6f, 0.5f), Color = new(.3f, .7f, 1f), Range = 9f, Energy = 1.6f });
        // Set slightly above the highest geometry, which is the hanging headphone centred at y
        // 4.1.
        m.Height = 5.8f;
    }

    // 2. haunted outhouse: crooked outhouse, a sheet ghost, a dead tree, a broken fence and a gravestone.
    static void HauntedOuthouse(MeshKit k, StructModel m, Core.Rng r)
    {
        // classic outhouse shell at -0.3,-0.9, lopsided
        Color wood = new(.36f, .33f, .3f);
        // Everything up to the matching Pop after the vent is drawn in this frame. It tilts 0.09
        // rad about Z and -0.04 rad about X, with its origin at (-0.3, 0, -0.9), so the
        // coordinates inside are local to the shell.
        k.Push(new(new Basis(Vector3.Back, 0.09f) * new Basis(Vector3.Right, -0.04f), new Vector3(-0.3f, 0, -0.9f)));
        k.Set(Mat.Wood, wood); k.BoxMinMax(new(-1, 0, -1), new(1, 3.1f, 0.9f)); // shell
        // Eight planks run from x -0.87 to 0.88 across the 2-wide front, at z 0.912 just outside
        // the face at 0.9. Each plank draws its colour and a height jitter of -0.15 to +0.05 from
        // r. The fence below shares r, so changing the draw count here shifts its values.
        for (int i = 0; i < 8; i++) { k.Set(Mat.Wood, Shade(wood, r, 0.2f)); k.Box(new(-0.87f + i * 0.25f, 1.55f, 0.912f), new(0.22f, 3.1f + r.Range(-0.15f, 0.05f), 0.02f)); }
        k.GableRoof(new(0, 3.1f, -0.05f), 2f, 1.9f, 0, 1.5f, 0.35f, Mat.Roof, new(.22f, .2f, .24f), Mat.Wood, wood, 0.12f);
        // glowing doorway, door swung open
        k.Set(Mat.Light, new(.4f, 1, .45f, 0.75f)); k.Box(new(0, 1.05f, 0.92f), new(0.8f, 1.9f, 0.02f));
        // A nested frame rotates -0.9 rad about Up around the hinge point (-0.42, 0, 0.94). The
        // door box starts at local x 0, so it swings out from that hinge. The Pop further down
        // returns to the leaning shell frame.
        k.Push(new(new Basis(Vector3.Up, -0.9f), new(-0.42f, 0, 0.94f)));
        k.Set(Mat.Wood, wood.Darkened(0.25f)); k.BoxMinMax(new(0, 0.1f, -0.03f), new(0.82f, 2f, 0.03f)); // open door
        k.Set(Mat.Light, new(.4f, 1, .45f, 0.75f)); k.Disc(new(0.41f, 1.55f, 0.035f), 0.12f, Vector3.Back, 10); // glowing window in the door
        // The dark disc, with radius 0.1 and offset 0.05 right and 0.03 up, sits 0.005 in front of
        // the 0.12 glowing disc. Only a crescent of glow remains visible.
        k.Set(Mat.Wood, wood.Darkened(0.25f)); k.Disc(new(0.46f, 1.58f, 0.04f), 0.1f, Vector3.Back, 10); // partly covered
        k.Pop();
        // vent pipe with a vane
        k.Set(Mat.Metal, Anthracite);
        // These are still in the leaning frame, so the pipe and vane tilt with the shell.
        k.Cyl(new(0, 4.6f, 0), new(0, 5.4f, 0), 0.02f, 0.01f, 4); k.Box(new(0.18f, 5.2f, 0), new(0.4f, .12f, .02f));
        k.Pop();

        // the ghost: sheet body with a ruffled hem, two eyes and a mouth
        Vector3 hc = new(1.6f, 0, -0.4f);
        k.Set(Mat.Cloth, new(.95f, .96f, .98f));
        // The hem point (.55, .15) matches the six hem spheres below, which sit at radius 0.5 and
        // y 0.15. The profile then narrows to 0.12 at 1.85 to form the head.
        k.Lathe(hc, new Vector2[] { new(.55f, .15f), new(.42f, .6f), new(.36f, 1.3f), new(.30f, 1.65f), new(.12f, 1.85f) }, 12, false, true); // sheet
        // Angles step by a sixth of a turn, placing the spheres evenly around the bottom of the
        // sheet.
        for (int i = 0; i < 6; i++) { float a = i / 6f * Mathf.Tau; k.Sphere(hc + new Vector3(MathF.Sin(a) * .5f, .15f, MathF.Cos(a) * .5f), new(.14f, .12f, .14f), 6, 4); }
        k.Set(Mat.Matte, new(.05f, .05f, .05f)); k.Sphere(hc + new Vector3(-.1f, 1.5f, .3f), new(.05f, .08f, .03f), 6, 4); k.Sphere(hc + new Vector3(.12f, 1.5f, .29f), new(.05f, .08f, .03f), 6, 4); k.Sphere(hc + new Vector3(.01f, 1.28f, .34f), new(.06f, .09f, .03f), 6, 4); // two eyes + mouth
        // dead tree with a hanging bucket
        k.Set(Mat.Bark, new(.22f, .2f, .19f));
        Vector3 tr = new(-2.2f, 0, -2.0f);
        k.Cyl(tr, tr + new Vector3(0.15f, 2.6f, 0.1f), 0.2f, 0.1f, 7);
        k.Cyl(tr + new Vector3(0.1f, 1.7f, 0.05f), tr + new Vector3(1f, 3.2f, 0.3f), 0.08f, 0.02f, 5);
        k.Cyl(tr + new Vector3(0.12f, 2.2f, 0.1f), tr + new Vector3(-0.8f, 3.4f, -0.2f), 0.07f, 0.02f, 5);
        k.Cyl(tr + new Vector3(0.15f, 2.6f, 0.1f), tr + new Vector3(0.3f, 3.7f, 0.5f), 0.06f, 0.015f, 5);
        k.Set(Mat.Wood, MidWood);
        // The rope hangs at offset x 0.9, z 0.3, under the first branch, which ends at (1, 3.2,
        // 0.3). The bucket below starts where the rope ends, at 2.45.
        k.Cyl(tr + new Vector3(0.9f, 3.05f, 0.3f), tr + new Vector3(0.9f, 2.45f, 0.3f), 0.02f, 0.02f, 4);
        k.Set(Mat.Rubber, new(0.6f, .15f, .1f));
        k.Cyl(tr + new Vector3(0.9f, 2.45f, 0.3f), tr + new Vector3(0.9f, 2.3f, 0.3f), 0.04f, 0.12f, 8, true, true);
        // broken fence with a gap
        for (int i = 0; i < 9; i++)
        {
            // Shade consumes r before the gap check, so the skipped posts still use the same
            // number of draws.
            k.Set(Mat.Wood, Shade(wood, r, .2f));
            float x = -2.7f + i * 0.33f;
            // Posts 4 and 5, at x -1.38 and -1.05, are left out to form the gap.
            if (i < 4 || i > 5)
            {
                // Each post gets its own frame, tilted by up to ±0.18 rad about Z, with a random
                // height of 0.7 to 1. The Pop right after the post restores the outer frame.
                k.Push(new(new Basis(Vector3.Back, r.Range(-.18f, .18f)), new(x, 0, 2.5f)));
                k.BoxMinMax(new(-.07f, 0, -.02f), new(.07f, r.Range(.7f, 1f), .02f));
                k.Pop();
            }
        }
        k.Set(Mat.Plaster, new(.55f, .56f, .55f)); k.Box(new(2.2f, .35f, 1.7f), new(.6f, .7f, .12f));
        k.Sphere(new(2.2f, .7f, 1.7f), new(.3f, .25f, .06f), 10, 5, 0); // tiny head stone
        Board(k, m, new(2.2f, .45f, 1.77f), 0, .5f, .4f, new Color(.55f, .56f, .55f), Loc.N("R.I.P.\nleft\nflip-flop"), .0011f, new Color(.15f, .15f, .15f), false);

        PostSign(k, m, new(0.9f, 0, 2.6f), .15f, 1.5f, .7f, 1.9f, new(.15f, .12f, .12f), Loc.N("{name}\nABANDON SOAP\nALL YE WHO ENTER"), .002f, new(.6f, 1, .6f));
        m.Lights.Add(new LightSpot { Pos = new(-0.3f, 1.4f, 0.9f), Color = new(.4f, 1, .5f), Range = 7f, Energy = 1.6f });
        // Set a little above the vent top at local y 5.4.
        m.Height = 5.6f;
    }

    // 3. UFO pad: landing pad + ring of beacons + mast with red tail lamp + flag.
    static void UfoPad(MeshKit k, StructModel m)
    {
        k.Set(Mat.Plaster, new(.35f, .36f, .38f)); k.Cyl(new(0, 0, 0), new(0, .04f, 0), 4.3f, 4.3f, 36); // pad
        k.Set(Mat.Paint, new(.95f, .8f, .1f));
        // Yellow discs of radius 4.1 and 2.9 are each covered by a grey disc of 3.9 and 2.7 whose
        // top is 0.004 higher, with the inner pair stacked above the outer pair. Only two yellow
        // bands, each 0.2 wide, remain visible.
        foreach (float r in new float[] { 4.1f, 2.9f }) k.Cyl(new(0, .04f, 0), new(0, r < 3 ? .058f : .05f, 0), r, r, 36, false, true);
        k.Set(Mat.Plaster, new(.35f, .36f, .38f));
        foreach (float r in new float[] { 3.9f, 2.7f }) k.Cyl(new(0, .045f, 0), new(0, r < 3 ? .062f : .054f, 0), r, r, 36, false, true);
        k.Set(Mat.Paint, White);
        // Adding a quarter turn plus PI/4 gives angles of 45, 135, 225 and 315 degrees. Passing
        // the same a as yaw aligns each stripe's long side radially.
        for (int i = 0; i < 4; i++) { float a = i * MathF.PI * .5f + MathF.PI / 4; k.BoxYaw(new(MathF.Sin(a) * 2.1f, .06f, MathF.Cos(a) * 2.1f), new(.25f, .01f, 1.1f), a); }
        // central beam core
        k.Set(Mat.Metal, Steel); k.Cyl(new(0, 0.04f, 0), new(0, .5f, 0), 0.9f, .7f, 16, true, true);
        k.Set(Mat.Light, new(.4f, 1, .6f, 0.9f)); k.Sphere(new(0, .5f, 0), new(.6f, .55f, .6f), 16, 6, 0);
        // mast with a red tail beacon
        k.Set(Mat.Metal, Anthracite); k.Cyl(new(0, 1, 0), new(0, 2.4f, 0), .03f, .015f, 5);
        k.Set(Mat.Light, new(1, .2f, .2f, 0.95f)); k.Sphere(new(0, 2.45f, 0), new(.07f, .07f, .07f), 6, 4);
        m.Lights.Add(new LightSpot { Pos = new(0, 1.6f, 0), Color = new(.4f, 1, .6f), Range = 11f, Energy = 2f });
        // outer ring alternating beacons (16)
        for (int i = 0; i < 16; i++)
        {
            // Sixteen beacons stand 22.5 degrees apart at radius 4.1, on the outer yellow band.
            // Even indices are blue and odd indices are green.
            float a = i / 16f * Mathf.Tau; Vector3 p = new(MathF.Sin(a) * 4.1f, .05f, MathF.Cos(a) * 4.1f);
            k.Set(Mat.Metal, Anthracite); k.Cyl(p, p + Vector3.Up * .12f, .09f, .07f, 6);
            k.Set(Mat.Light, i % 2 == 0 ? new Color(.3f, .6f, 1, 0.95f) : new Color(.4f, 1, .6f, .95f)); k.Sphere(p + Vector3.Up * .15f, new(.07f, .07f, .07f), 6, 4);
        }
        // flag on pole
        k.Set(Mat.Metal, White); k.Cyl(new(-4, 0, -4), new(-4, 4.2f, -4), 0.05f, .04f, 6);
        k.Set(Mat.Canvas, new(.95f, .45f, .1f)); k.Cyl(new(-4, 4.1f, -4), new(-2.9f, 3.85f, -3.8f), 0.26f, 0.1f, 8, false, false);
        // The stripe lies on the flag's own axis. At x -3.6 the flag line is at y 4.009, z -3.927,
        // with a radius of about 0.202. The stripe's 0.215 radius is slightly wider, so it shows
        // over the flag, and the same holds at its x -3.3 end.
        k.Set(Mat.Canvas, White); k.Cyl(new(-3.6f, 4.01f, -3.93f), new(-3.3f, 3.94f, -3.87f), 0.215f, 0.175f, 8, false, false);
        // doormat + NO PARKING EXCEPT SAUCERS sign + welcome mat
        k.Set(Mat.Cloth, new(.45f, .3f, .2f)); k.Box(new(0, .06f, 3.4f), new(1.4f, .03f, 0.8f));
        Board(k, m, new(0, .35f, 3.85f), 0, 1.2f, .3f, new(.45f, .3f, .2f), Loc.N("WELCOME\n(please wipe your tentacles)"), .0011f, White, false);
        PostSign(k, m, new(4f, 0, 4), -.6f, 1.3f, .7f, 1.7f, new(.1f, .15f, .35f), Loc.N("{name}\nNO PARKING\nEXCEPT SAUCERS"), .0021f, new(.6f, 1, .8f));
        // Set just above the flag pole top at y 4.2.
        m.Height = 4.4f;
    }

    // 4. teleporter: booth with 5 pillars, 4 glass panes, neon rings, antenna, control post and a warning label.
    static void Teleporter(MeshKit k, StructModel m)
    {
        Color neon = new(.3f, .95f, 1f);
        k.Set(Mat.Metal, Anthracite); k.Cyl(new(0, 0, 0), new(0, .18f, 0), 1.05f, .95f, 20, true, true); // plinth
        k.Cyl(new(0, 2.45f, 0), new(0, 2.7f, 0), 0.95f, 0.8f, 20, true, true); // canopy
        k.Set(Mat.Chrome, new(.85f, .87f, .9f)); k.Sphere(new(0, 2.7f, 0), new(.8f, .4f, .8f), 16, 6, 0); // dome
        k.Set(Mat.Metal, Steel);
        // The five pillars sit at radius 0.88. No pillar stands at angle 0, the +z side, and that
        // gap is the entrance.
        foreach (float a in new float[] { .9f, 2.2f, MathF.PI, -2.2f, -.9f }) k.Cyl(new(MathF.Sin(a) * .88f, .18f, MathF.Cos(a) * .88f), new(MathF.Sin(a) * .88f, 2.45f, MathF.Cos(a) * .88f), .05f, .05f, 6); // pillars
        k.Set(Mat.Glass, new(.6f, .85f, .9f));
        // 4.083185 and 5.3831854 are 2π-2.2 and 2π-0.9, the positive forms of the pillar angles
        // -2.2 and -0.9. The four panes therefore fill each pillar gap except the front one.
        float[] from = { .9f, 2.2f, MathF.PI, 4.083185f }, to = { 2.2f, MathF.PI, 4.083185f, 5.3831854f };
        // A height of 2.27 is the distance from the plinth top (0.18) to the canopy underside
        // (2.45).
        for (int i = 0; i < 4; i++) { float a = from[i], b = to[i]; Vector3 p1 = new(MathF.Sin(a) * .88f, .18f, MathF.Cos(a) * .88f), p2 = new(MathF.Sin(b) * .88f, .18f, MathF.Cos(b) * .88f); k.Quad2(p1, p2, p2 + Vector3.Up * 2.27f, p1 + Vector3.Up * 2.27f); }
        k.Set(Mat.Neon, neon); k.Torus(new(0, .2f, 0), Vector3.Up, .8f, .04f, 20, 5); k.Torus(new(0, 2.42f, 0), Vector3.Up, .8f, .04f, 20, 5);
        k.Set(Mat.Light, new Color(neon.R, neon.G, neon.B, 0.6f)); k.Disc(new(0, .19f, 0), .75f, Vector3.Up, 20);
        k.Set(Mat.Metal, Steel); k.Cyl(new(0, 3.05f, 0), new(0, 3.7f, 0), 0.025f, 0.015f, 5);
        k.Set(Mat.Neon, neon); k.Sphere(new(0, 3.75f, 0), new(.09f, .09f, .09f), 8, 5);
        k.Torus(new(0, 3.35f, 0), Vector3.Up, .16f, .02f, 10, 4);
        // The control post and the warning label both sit at x 1.15, beside the open front.
        k.Set(Mat.Metal, Anthracite); k.Box(new(1.15f, .55f, .75f), new(.14f, 1.1f, .14f));
        k.Box(new(1.15f, 1.15f, .78f), new(.3f, .22f, .2f));
        k.Set(Mat.Plastic, new(.9f, .12f, .1f)); k.Cyl(new(1.15f, 1.26f, .8f), new(1.15f, 1.32f, .8f), .08f, .07f, 10);
        Board(k, m, new(0, 2.58f, .9f), 0, 1.2f, .2f, Anthracite, "{name}", .0013f, neon, true);
        Board(k, m, new(1.15f, .7f, .83f), 0, .3f, .34f, new(.95f, .85f, .2f), Loc.N("MIND\nTHE GAP\n(between\natoms)"), .0007f, new(.1f, .1f, .1f), false);
        m.Lights.Add(new LightSpot { Pos = new(0, 1.4f, .3f), Color = neon, Range = 6f, Energy = 1.6f });
        // Set just above the antenna ball, centred at 3.75.
        m.Height = 3.9f;
    }

    // 5. founder statue: plaster plinth, bronze figure waving, a hat, a white splat, plaque "OUR FOUNDER".
    static void FounderStatue(MeshKit k, StructModel m)
    {
        Color plaster = new(.8f, .78f, .72f), bronze = new(.45f, .33f, .17f);
        k.Set(Mat.Plaster, plaster);
        // Three stacked boxes form the plinth: a base up to 0.2, a shaft up to 1.45 and a cap up
        // to 1.6. The legs start on the cap at y 1.6.
        k.BoxMinMax(new(-1, 0, -1), new(1, 0.2f, 1)); k.BoxMinMax(new(-.75f, .2f, -.75f), new(.75f, 1.45f, .75f)); k.BoxMinMax(new(-.85f, 1.45f, -.85f), new(.85f, 1.6f, .85f));
        // legs
        k.Set(Mat.Metal, bronze); k.Cyl(new(-.17f, 1.6f, 0), new(-.15f, 2.1f, 0), .11f, .13f, 8, true, true); k.Cyl(new(.17f, 1.6f, 0), new(.15f, 2.1f, 0), .11f, .13f, 8, true, true);
        k.Sphere(new(-.17f, 1.65f, .1f), new(.12f, .07f, .2f), 8, 4); k.Sphere(new(.17f, 1.65f, .1f), new(.12f, .07f, .2f), 8, 4);
        // torso + robe-ish + head
        k.Sphere(new(0, 2.55f, 0), new(.44f, .56f, .38f), 14, 9); // body
        k.Sphere(new(.12f, 2.35f, .1f), new(.32f, .3f, .34f), 10, 6); // lean waist + robe fold
        k.Sphere(new(.03f, 3.28f, .02f), new(.3f, .33f, .29f), 12, 8); // head
        k.Sphere(new(.14f, 3.32f, .2f), new(.12f, .1f, .12f), 8, 5);
        k.Sphere(new(.03f, 3.22f, .3f), new(.07f, .07f, .08f), 6, 4); // nose
        // arms: lifted waving arm + lowered arm
        k.Cyl(new(.38f, 2.8f, 0), new(.85f, 3.35f, .35f), 0.09f, 0.07f, 7, true, true);
        k.Sphere(new(.88f, 3.39f, .37f), new(.09f, .09f, .09f), 6, 4);
        k.Cyl(new(.9f, 3.4f, .4f), new(1.02f, 3.52f, .52f), 0.03f, 0.02f, 5, true, true);
        // The lowered arm goes to (-.6, 2.3, .2). The next two cylinders continue straight down
        // and then run crosswise at y 1.72.
        k.Cyl(new(-.38f, 2.8f, 0), new(-.6f, 2.3f, .2f), 0.09f, 0.07f, 7, true, true);
        k.Cyl(new(-.6f, 2.32f, .2f), new(-.6f, 1.75f, .45f), 0.03f, 0.03f, 5, true, true);
        k.Cyl(new(-.72f, 1.72f, .45f), new(-.48f, 1.72f, .45f), 0.08f, 0.08f, 8, true, true);
        // hat
        k.Set(Mat.Matte, new(.55f, .57f, .62f)); k.Sphere(new(0, 3.67f, 0), new(.08f, .07f, .13f), 8, 5);
        k.Sphere(new(0, 3.75f, .1f), new(.045f, .05f, .05f), 6, 4);
        k.Set(Mat.Matte, White); k.Sphere(new(.12f, 3.55f, -.12f), new(.05f, .1f, .03f), 6, 4);
        // plaque on the plinth
        Board(k, m, new(0, .85f, .76f), 0, 1.2f, .6f, bronze.Darkened(.3f), Loc.N("OUR FOUNDER\n{camp}\n\"It seemed like a good idea\""), .0013f, new(1, .9f, .6f), false);
        // Placed in front of the plinth at z 1.8, where it lights the plaque side.
        m.Lights.Add(new LightSpot { Pos = new(0, 1, 1.8f), Color = new(1, .9f, .7f), Range = 7f, Energy = 1.4f });
        m.Height = 4.0f;
    }
}
