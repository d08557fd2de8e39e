/*
 * Turns each facility into geometry through a MeshKit: Set chooses the current material and
 * colour, primitive calls emit parts in it, and Push/Pop pairs bracket parts laid out in a frame
 * placed at a point and yaw. The playground and pool builders combine the shared pieces further
 * down, such as loungers, parasols, benches and signs. They finish by writing results onto the
 * StructModel: its Height, its Pool rectangle or added lights. SecondWave maps a build kind to its
 * builder and reports whether it knew the kind. Ground level is Y zero in the structure's own
 * space.
 */
using System.Collections.Generic;
using System.Linq;
using CampingManager.Core;
using Godot;
using S = CampingManager.Sim.BuildKind;

namespace CampingManager.View;

public static partial class StructureModels
{
    /* --- The playground ------------------------------------------------------ *
     * Swings, a slide, a sandpit, two spring riders and a seesaw inside a low
     * fence with a gap at the front for a gate.                                  */
    private static void Playground(MeshKit k, StructModel m, int variant)
    {
        // Lays a straight fence from a to b: evenly spaced posts 0.8 tall, plus rails at 0.25 and
        // 0.62.
        void FenceRun(Vector3 a, Vector3 b)
        {
            Vector3 d = b - a;
            // The gap count is the run length over 0.32, truncated, and the loop includes both
            // ends. A full 8.7 side gives 27 gaps and 28 posts about 0.322 apart; a 3.45 gate-side
            // run gives 11 posts.
            int posts = (int)(d.Length() / 0.32f);
            for (int i = 0; i <= posts; i++)
                k.Box(a + d * (i / (float)posts) + Vector3.Up * 0.4f,
                    new Vector3(0.06f, 0.8f, 0.06f), false);
            k.Beam(a + Vector3.Up * 0.25f, b + Vector3.Up * 0.25f, 0.04f, 0.08f);
            k.Beam(a + Vector3.Up * 0.62f, b + Vector3.Up * 0.62f, 0.04f, 0.08f);
        }
        // The spring post is drawn at 'at'; body, head and handlebar use offsets in a frame pushed
        // 0.5 up and turned by yaw, with the head toward local +Z.
        void Rider(Vector3 at, Color body, float yaw)
        {
            k.Set(Mat.Metal, new Color(0.25f, 0.25f, 0.25f));
            k.Cyl(at, at + Vector3.Up * 0.45f, 0.1f, 0.1f, 8);
            k.Push(at + Vector3.Up * 0.5f, yaw);
            k.Set(Mat.Plastic, body);
            k.Sphere(new Vector3(0, 0.15f, 0), new Vector3(0.22f, 0.2f, 0.42f), 10, 6);
            k.Sphere(new Vector3(0, 0.45f, 0.32f), new Vector3(0.14f, 0.16f, 0.16f), 8, 5);
            k.Set(Mat.Plastic, new Color(0.95f, 0.95f, 0.9f));   // handlebar
            k.Box(new Vector3(0, 0.38f, 0.1f), new Vector3(0.35f, 0.04f, 0.04f), false);
            k.Pop();
        }
        var wood = new[] { new Color(0.9f, 0.2f, 0.15f), new Color(0.15f, 0.45f, 0.85f),
                           new Color(0.98f, 0.78f, 0.1f), new Color(0.2f, 0.65f, 0.3f) };
        // Rotating the start index by variant picks three neighbouring colours. For example,
        // variant 5 gives indices 1, 2 and 3, so swings, slide roof and slide always differ.
        var a = wood[variant % 4]; var b = wood[(variant + 1) % 4]; var c = wood[(variant + 2) % 4];

        // A low timber fence round the area.
        k.Set(Mat.Wood, new Color(0.85f, 0.82f, 0.75f));
        // The square spans -4.35 to 4.35 on both axes; the front side is split into two runs,
        // leaving x -0.9 to 0.9 open.
        FenceRun(new Vector3(-4.35f, 0, -4.35f), new Vector3(4.35f, 0, -4.35f));
        FenceRun(new Vector3(-4.35f, 0, -4.35f), new Vector3(-4.35f, 0, 4.35f));
        FenceRun(new Vector3(4.35f, 0, -4.35f), new Vector3(4.35f, 0, 4.35f));
        FenceRun(new Vector3(-4.35f, 0, 4.35f), new Vector3(-0.9f, 0, 4.35f));   // gap = gate
        FenceRun(new Vector3(0.9f, 0, 4.35f), new Vector3(4.35f, 0, 4.35f));

        // --- Swings: A-frame legs at each end, a top bar, two seats on chains.
        k.Set(Mat.Metal, a);
        // Each A-frame has legs from z -3.4 and z -2.0 meeting at height 2.35 over z -2.7, the
        // line the top bar follows, overshooting each frame by 0.05.
        foreach (float x0 in new[] { -3.5f, -0.3f })
        {
            k.Beam(new Vector3(x0, 0, -3.4f), new Vector3(x0, 2.35f, -2.7f), 0.08f);
            k.Beam(new Vector3(x0, 0, -2.0f), new Vector3(x0, 2.35f, -2.7f), 0.08f);
        }
        k.Cyl(new Vector3(-3.55f, 2.35f, -2.7f), new Vector3(-0.25f, 2.35f, -2.7f), 0.06f, 0.06f, 8);
        foreach (float x0 in new[] { -2.8f, -1.0f })
        {
            // Set again on each pass because the previous seat left rubber current; chains hang
            // 0.22 either side of the seat centre, down to 0.5.
            k.Set(Mat.Metal, new Color(0.6f, 0.6f, 0.6f));
            k.Beam(new Vector3(x0 - 0.22f, 2.33f, -2.7f), new Vector3(x0 - 0.22f, 0.5f, -2.7f), 0.015f);
            k.Beam(new Vector3(x0 + 0.22f, 2.33f, -2.7f), new Vector3(x0 + 0.22f, 0.5f, -2.7f), 0.015f);
            k.Set(Mat.Rubber, new Color(0.1f, 0.1f, 0.1f));
            k.Box(new Vector3(x0, 0.48f, -2.7f), new Vector3(0.5f, 0.04f, 0.2f), false);
        }
        // --- Slide: a platform on four posts under a little gable roof, a
        //     ladder at the back, and a trough running down to the ground.
        k.Set(Mat.Wood, MidWood);
        foreach (var (x0, z0) in new[] { (2.3f, -3.8f), (3.3f, -3.8f), (2.3f, -2.8f), (3.3f, -2.8f) })
            k.Box(new Vector3(x0, 1.2f, z0), new Vector3(0.1f, 2.4f, 0.1f), false);
        // The posts, 2.4 tall, surround a one-unit square; the platform sits at 1.5 and the roof
        // base at the post tops.
        k.Box(new Vector3(2.8f, 1.5f, -3.3f), new Vector3(1.1f, 0.07f, 1.1f), false);
        k.Set(Mat.Paint, b);     // the roof over the platform
        // A zero wall height builds only the pitch, 0.55 above the base; House below passes
        // heights relative to the base the same way.
        k.GableRoof(new Vector3(2.8f, 2.4f, -3.3f), 1.1f, 1.1f, 0.0f, 0.55f, 0.1f, Mat.Paint, b, Mat.Paint, b, 0.05f);
        k.Set(Mat.Wood, MidWood);
        // Rungs at 0.3 to 1.5, so the top one is level with the platform.
        for (int s = 0; s < 5; s++)      // the ladder
            k.Box(new Vector3(2.8f, 0.3f + s * 0.3f, -3.95f), new Vector3(0.6f, 0.05f, 0.08f), false);
        k.Box(new Vector3(2.5f, 0.75f, -4.0f), new Vector3(0.05f, 1.5f, 0.05f), false);
        k.Box(new Vector3(3.1f, 0.75f, -4.0f), new Vector3(0.05f, 1.5f, 0.05f), false);
        k.Set(Mat.Plastic, c);   // the slide: a trough open on top
        var slide = new List<Vector3>();
        // Eleven points make ten segments. At t 0 the point (2.8, 1.5, -2.75) is the platform's
        // front edge; at t 1 it reaches (2.8, 0.25, -0.15).
        for (int i = 0; i <= 10; i++)
        {
            float t = i / 10f;
            // Straight from the platform down to the grass, with a little belly.
            float drop = 1.25f * (t - 0.12f * Mathf.Sin(t * Mathf.Pi));
            slide.Add(new Vector3(2.8f, 1.5f - drop, -2.75f + t * 2.6f));
        }
        // Each segment becomes a trough 0.6 wide. It has an upward bed, an underside 0.03 lower
        // with reversed corner order facing down, and a side wall 0.18 high on each edge.
        for (int i = 0; i < slide.Count - 1; i++)
        {
            var p = slide[i]; var q = slide[i + 1];
            k.QuadO(p + new Vector3(-0.3f, 0, 0), p + new Vector3(0.3f, 0, 0),
                q + new Vector3(0.3f, 0, 0), q + new Vector3(-0.3f, 0, 0), Vector3.Up);     // inside
            k.QuadO(p + new Vector3(-0.3f, -0.03f, 0), q + new Vector3(-0.3f, -0.03f, 0),
                q + new Vector3(0.3f, -0.03f, 0), p + new Vector3(0.3f, -0.03f, 0), Vector3.Down);
            k.Quad2(p + new Vector3(-0.3f, 0, 0), q + new Vector3(-0.3f, 0, 0),
                q + new Vector3(-0.3f, 0.18f, 0), p + new Vector3(-0.3f, 0.18f, 0));
            k.Quad2(p + new Vector3(0.3f, 0, 0), q + new Vector3(0.3f, 0, 0),
                q + new Vector3(0.3f, 0.18f, 0), p + new Vector3(0.3f, 0.18f, 0));
        }
        // A support post under the middle of the slide.
        k.Set(Mat.Metal, new Color(0.5f, 0.5f, 0.5f));
        // slide[5] is the t 0.5 point, so the post drops from about 0.995 to the ground.
        k.Beam(slide[5] + Vector3.Down * 0.03f, new Vector3(slide[5].X, 0, slide[5].Z), 0.06f);
        // --- Sandpit: timber edging, sand inside.
        k.Set(Mat.Wood, new Color(0.5f, 0.36f, 0.22f));
        // The edging forms a 2.6 by 2.0 frame around z -0.4; the sand fills 2.5 by 1.9, its top at
        // 0.18 below the edging's 0.24.
        k.Box(new Vector3(0, 0.12f, 0.6f), new Vector3(2.6f, 0.24f, 0.12f), false);
        k.Box(new Vector3(0, 0.12f, -1.4f), new Vector3(2.6f, 0.24f, 0.12f), false);
        k.Box(new Vector3(1.3f, 0.12f, -0.4f), new Vector3(0.12f, 0.24f, 2.0f), false);
        k.Box(new Vector3(-1.3f, 0.12f, -0.4f), new Vector3(0.12f, 0.24f, 2.0f), false);
        k.Set(Mat.Matte, new Color(0.86f, 0.76f, 0.55f));
        k.Box(new Vector3(0, 0.09f, -0.4f), new Vector3(2.5f, 0.18f, 1.9f), false);
        // --- A bucket left in the sand, two spring riders.
        k.Set(Mat.Plastic, a);
        k.Cyl(new Vector3(0.6f, 0.18f, -0.8f), new Vector3(0.6f, 0.36f, -0.8f), 0.08f, 0.11f, 10, true, false);
        Rider(new Vector3(-3.0f, 0, 0.8f), b, 0.6f);
        Rider(new Vector3(2.4f, 0, 2.0f), a, -0.9f);

        // --- Seesaw: a pivot block and a tilted plank with a handle at each end.
        k.Set(Mat.Metal, c);
        k.Box(new Vector3(-0.6f, 0.25f, 2.4f), new Vector3(0.2f, 0.5f, 0.3f), false);
        k.Set(Mat.Wood, MidWood);
        // The frame is pushed to the top of the 0.5-high block, then k.X is multiplied on the
        // right by a 0.18-radian turn about Z. The plank and handles tilt around the pivot until
        // Pop. Each plank end, 1.5 out, lies about 0.27 above or below 0.5.
        k.Push(new Vector3(-0.6f, 0.5f, 2.4f), 0);
        k.X *= new Transform3D(new Basis(Vector3.Back, 0.18f), Vector3.Zero);
        k.Box(Vector3.Zero, new Vector3(3.0f, 0.06f, 0.3f), false);
        k.Set(Mat.Metal, new Color(0.3f, 0.3f, 0.3f));
        k.Box(new Vector3(-1.25f, 0.18f, 0), new Vector3(0.04f, 0.3f, 0.35f), false);
        k.Box(new Vector3(1.25f, 0.18f, 0), new Vector3(0.04f, 0.3f, 0.35f), false);
        k.Pop();

        // --- A bench by the fence.
        Bench(k, new Vector3(-3.2f, 0, 3.55f), Mathf.Pi, 1.6f);

        PostSign(k, m, new Vector3(1.3f, 0, 4.2f), 0, 1.5f, 0.45f, 1.4f, new Color(0.95f, 0.85f, 0.2f),
            Loc.N("No adults on the swings.\nYes, Gary, you."), 0.0028f, new Color(0.1f, 0.1f, 0.1f));
        m.Height = 2.6f;
    }

    /// A sun lounger with a pad on it; the back rest is tilted up.
    private static void Lounger(MeshKit k, Vector3 c, float yaw, Color pad)
    {
        // Two Push/Pop pairs are needed: the first pair's k.X is altered for the backrest, so the
        // pad and legs need a fresh, untilted frame.
        k.Push(c, yaw);
        k.Set(Mat.Plastic, new Color(0.92f, 0.92f, 0.9f));
        k.Box(new Vector3(0, 0.30f, -0.2f), new Vector3(0.65f, 0.06f, 1.4f), false);
        // Moves the origin to the hinge at (0, 0.32, 0.5) and turns it -0.28 rad about X. The
        // backrest centre, 0.35 along the new Z, lands near y 0.42, z 0.84, tilted up.
        k.X *= new Transform3D(Basis.Identity, new Vector3(0, 0.32f, 0.5f)) * new Transform3D(new Basis(Vector3.Right, -0.28f), Vector3.Zero);
        k.Box(new Vector3(0, 0, 0.35f), new Vector3(0.65f, 0.06f, 0.75f), false);
        k.Pop();
        k.Push(c, yaw);
        k.Set(Mat.Cloth, pad);
        // Slightly smaller than the 0.65 by 1.4 frame, the pad rests on the frame top at 0.33;
        // only the flat part gets legs.
        k.Box(new Vector3(0, 0.345f, -0.2f), new Vector3(0.58f, 0.04f, 1.36f), false);
        k.Set(Mat.Plastic, new Color(0.85f, 0.85f, 0.83f));
        foreach (var (lx, lz) in new[] { (-0.28f, -0.85f), (0.28f, -0.85f), (-0.28f, 0.45f), (0.28f, 0.45f) })
            k.Box(new Vector3(lx, 0.14f, lz), new Vector3(0.05f, 0.28f, 0.05f), false);
        k.Pop();
    }

    /// A parasol: pole, concrete foot, eight canopy segments in alternate
    /// colours with a short valance.
    public static void Parasol(MeshKit k, Vector3 foot, float radius, Color a, Color b,
        float height = 2.3f)
    {
        k.Set(Mat.Metal, new Color(0.85f, 0.85f, 0.85f));
        k.Cyl(foot, foot + Vector3.Up * height, 0.025f, 0.025f, 6);
        k.Set(Mat.Plaster, Concrete);
        k.Cyl(foot, foot + Vector3.Up * 0.08f, 0.25f, 0.22f, 10);
        int n = 8;
        // Eight 45° slices, each a triangle from an apex 0.05 above the pole to two rim points
        // 0.35 below its top, with a 0.12 valance. An even n keeps a and b alternating across the
        // last-to-first seam.
        for (int i = 0; i < n; i++)
        {
            float a0 = i / (float)n * Mathf.Tau;
            float a1 = (i + 1) / (float)n * Mathf.Tau;
            var top = foot + Vector3.Up * (height + 0.05f);
            // Sin gives X and Cos gives Z, so slice 0 starts at +Z and turns toward +X.
            var p0 = foot + new Vector3(Mathf.Sin(a0) * radius, height - 0.35f, Mathf.Cos(a0) * radius);
            var p1 = foot + new Vector3(Mathf.Sin(a1) * radius, height - 0.35f, Mathf.Cos(a1) * radius);
            k.Set(Mat.Canvas, i % 2 == 0 ? a : b);
            k.TriO(top, p0, p1, Vector3.Up);
            k.Quad2(p0, p1, p1 + Vector3.Down * 0.12f, p0 + Vector3.Down * 0.12f);
        }
    }

    /* --- The pool ------------------------------------------------------------ *
     * A sunken tiled basin with decking round it, chrome ladders, loungers and
     * parasols alongside, a shower and a life ring.                            */
    private static void Pool(MeshKit k, StructModel m, Rng r)
    {
        Rect2 basin = TerrainView.PoolBasin;
        // Rect2's Y components hold the Z extent: Position.Y is the z0 edge and End.Y the z1 edge.
        float x0 = basin.Position.X, z0 = basin.Position.Y;
        float x1 = basin.End.X, z1 = basin.End.Y;
        Color tile = new(0.55f, 0.82f, 0.9f);
        // The tub's walls and floor, as a contour in this structure's own space.
        k.Set(Mat.Tile, tile);
        // Each wall drops 1.4 with its normal pointing into the basin, so the z0 wall faces +Z and
        // the x0 wall faces +X; the floor faces up.
        k.QuadO(new Vector3(x0, 0, z0), new Vector3(x1, 0, z0), new Vector3(x1, -1.4f, z0), new Vector3(x0, -1.4f, z0), Vector3.Back);
        k.QuadO(new Vector3(x0, 0, z1), new Vector3(x1, 0, z1), new Vector3(x1, -1.4f, z1), new Vector3(x0, -1.4f, z1), Vector3.Forward);
        k.QuadO(new Vector3(x0, 0, z0), new Vector3(x0, 0, z1), new Vector3(x0, -1.4f, z1), new Vector3(x0, -1.4f, z0), Vector3.Right);
        k.QuadO(new Vector3(x1, 0, z0), new Vector3(x1, 0, z1), new Vector3(x1, -1.4f, z1), new Vector3(x1, -1.4f, z0), Vector3.Left);
        k.QuadO(new Vector3(x0, -1.4f, z0), new Vector3(x1, -1.4f, z0), new Vector3(x1, -1.4f, z1), new Vector3(x0, -1.4f, z1), Vector3.Up);
        // A few dark tile lines along the bottom.
        k.Set(Mat.Tile, new Color(0.12f, 0.25f, 0.55f));
        for (int i = 1; i < 4; i++)
        {
            // Lines at a quarter, half and three quarters along Z, each 1.4 shorter than the basin
            // width, sitting 0.005 above the floor.
            float zz = z0 + (z1 - z0) * i / 4f;
            k.Box(new Vector3((x0 + x1) * 0.5f, -1.395f, zz), new Vector3(x1 - x0 - 1.4f, 0.01f, 0.18f), false);
        }
        // Decking: a paler ring round the edge.
        k.Set(Mat.Plaster, new Color(0.9f, 0.88f, 0.84f));
        // The deck is 0.35 wide, from -0.02 to 0.06. Z-side strips cover the full outer width with
        // corners; X-side strips fit between z0 and z1, so no corner is built twice.
        k.BoxMinMax(new Vector3(x0 - 0.35f, -0.02f, z0 - 0.35f), new Vector3(x1 + 0.35f, 0.06f, z0), false);
        k.BoxMinMax(new Vector3(x0 - 0.35f, -0.02f, z1), new Vector3(x1 + 0.35f, 0.06f, z1 + 0.35f), false);
        k.BoxMinMax(new Vector3(x0 - 0.35f, -0.02f, z0), new Vector3(x0, 0.06f, z1), false);
        k.BoxMinMax(new Vector3(x1, -0.02f, z0), new Vector3(x1 + 0.35f, 0.06f, z1), false);
        // Two chrome ladders, one each end of the long side.
        k.Set(Mat.Chrome, new Color(0.85f, 0.85f, 0.88f));
        foreach (float lx in new[] { x1 - 1.2f, x0 + 1.2f })
        {
            foreach (float s in new[] { -0.25f, 0.25f })
            {
                // The rail rises from 1.0 underwater to 0.7 against the z1 wall, arcs over the
                // edge to 0.95, and lands at z1 + 0.45, 0.1 beyond the deck.
                Vector3[] run =
                {
                    new(lx + s, -1.0f, z1 - 0.12f), new(lx + s, 0.7f, z1 - 0.12f),
                    new(lx + s, 0.95f, z1 + 0.15f), new(lx + s, 0.0f, z1 + 0.45f)
                };
                for (int i = 0; i < run.Length - 1; i++)
                    k.Cyl(run[i], run[i + 1], 0.025f, 0.025f, 6);
            }
            for (int i = 0; i < 3; i++)
                k.Box(new Vector3(lx, -0.85f + i * 0.3f, z1 - 0.12f), new Vector3(0.5f, 0.03f, 0.08f), false);
        }

        // A row of loungers with parasols behind them.
        Color[] pads = { new(0.15f, 0.45f, 0.75f), new(0.95f, 0.95f, 0.92f), new(0.9f, 0.45f, 0.2f) };
        // Six loungers 2.4 apart from x -6 to 6, pads cycling through three colours; parasols at
        // -4.8, 0 and 4.8 stand behind them.
        for (int i = 0; i < 6; i++)
            Lounger(k, new Vector3(-6f + i * 2.4f, 0, 4.4f), 0, pads[i % 3]);
        for (int i = 0; i < 3; i++)
            Parasol(k, new Vector3(-4.8f + i * 4.8f, 0, 5.35f), 1.5f, new Color(0.95f, 0.95f, 0.92f), new Color(0.1f, 0.5f, 0.75f), height: 2.3f);

        // An outdoor shower, and a life ring on a post.
        k.Set(Mat.Chrome, new Color(0.85f, 0.85f, 0.88f));
        k.Cyl(new Vector3(6.6f, 0, 2.6f), new Vector3(6.6f, 2.4f, 2.6f), 0.04f, 0.04f, 8);
        k.Cyl(new Vector3(6.6f, 2.4f, 2.6f), new Vector3(6.3f, 2.4f, 2.6f), 0.03f, 0.03f, 6);
        k.Disc(new Vector3(6.3f, 2.38f, 2.6f), 0.12f, Vector3.Down);
        k.Set(Mat.Wood, DarkWood);
        k.Box(new Vector3(-7f, 0.8f, 2f), new Vector3(0.1f, 1.6f, 0.1f), false);
        k.Set(Mat.Plastic, new Color(0.95f, 0.35f, 0.1f));
        // Centred at x -6.93, just off the post face at -6.95, the ring turns sideways because of
        // its X axis.
        k.Torus(new Vector3(-6.93f, 1.15f, 2f), Vector3.Right, 0.3f, 0.07f);

        PostSign(k, m, new Vector3(-6.8f, 0, 5.6f), 0, 1.5f, 0.55f, 1.7f, new Color(0.1f, 0.35f, 0.65f),
            Loc.N("NO BOMBING\nNO PETTING\nNO KEVIN"), 0.0034f, White);
        m.Pool = basin;
        m.Height = 2.5f;
    }

    /// <summary>
    /// Builds the food stands, facilities and attractions; false for any other kind.
    /// </summary>
    private static bool SecondWave(S kind, MeshKit k, StructModel m, int variant, Rng r)
    {
        // Each listed kind calls one builder, then returns true; builders get variant or r only if
        // they take it. Unlisted kinds hit default and return false with nothing built.
        switch (kind)
        {
            case S.IceCreamStand: IceCreamStand(k, m, variant); break;
            case S.Bakery: Bakery(k, m, variant, r); break;
            case S.CoffeeCart: CoffeeCart(k, m, variant); break;
            case S.Bistro: Bistro(k, m, variant, r); break;
            case S.VendingMachine: VendingMachine(k, m, variant); break;
            case S.BbqGrill: Grill(k, m); break;
            case S.ClothingStand: ClothingStand(k, m, variant, r); break;
            case S.MassageHut: MassageHut(k, m, variant, r); break;
            case S.Sauna: Sauna(k, m, r); break;
            case S.HotTub: HotTub(k, m, r); break;
            case S.YogaDeck: YogaDeck(k, m, r); break;
            case S.HammockGrove: HammockGrove(k, m, r); break;
            case S.MiniGolf: MiniGolf(k, m, r); break;
            case S.TennisCourt: TennisCourt(k, m, variant); break;
            case S.BouncyCastle: BouncyCastle(k, m, variant); break;
            case S.SplashPad: SplashPad(k, m); break;
            case S.Arcade: Arcade(k, m, variant); break;
            case S.Cinema: Cinema(k, m, r); break;
            case S.PettingZoo: PettingZoo(k, m, r); break;
            case S.BikeRental: BikeRental(k, m, variant, r); break;
            case S.Laundrette: Laundrette(k, m, variant, r); break;
            case S.FirstAid: FirstAid(k, m); break;
            case S.Recycling: Recycling(k, m); break;
            case S.NightWatch: NightWatch(k, m); break;
            case S.SolarPanels: SolarPanels(k, m); break;
            case S.BoffinShed: BoffinShed(k, m, r); break;
            case S.Underpass: Underpass(k, m); break;
            case S.DuckPond: DuckPond(k, m, r); break;
            default: return false;
        }
        return true;
    }

    /* --- The bits that recur ------------------------------------------------ */

    /// A striped awning: sloping strips in alternate colours, each with a short
    /// drop at the front edge.
    private static void Canopy(MeshKit k, float x0, float x1, float z0, float z1, float y,
        Color a, Color b, int strips, float slope = 0.25f)
    {
        // Strip width is the span over strips: x0 -1, x1 1 and 5 strips give 0.4. Each strip
        // slopes from y + slope at z0 to y at z1, then hangs a 0.22 drop leaning 0.02 out,
        // starting with colour a.
        float w = (x1 - x0) / strips;
        for (int i = 0; i < strips; i++)
        {
            float sx = x0 + i * w;
            k.Set(Mat.Canvas, i % 2 == 0 ? a : b);
            k.Quad2(new Vector3(sx, y + slope, z0), new Vector3(sx + w, y + slope, z0),
                new Vector3(sx + w, y, z1), new Vector3(sx, y, z1));
            k.Quad2(new Vector3(sx, y, z1), new Vector3(sx + w, y, z1),
                new Vector3(sx + w, y - 0.22f, z1 + 0.02f), new Vector3(sx, y - 0.22f, z1 + 0.02f));
        }
    }

    /// A wheel, tyre and hub boss, in the given plane.
    private static void Wheel(MeshKit k, Vector3 c, Vector3 axis, float radius, float tyre = 0.06f)
    {
        k.Set(Mat.Rubber, new Color(0.08f, 0.08f, 0.08f));
        k.Torus(c, axis, radius, tyre);
        k.Set(Mat.Metal, new Color(0.6f, 0.6f, 0.62f));
        // The hub runs 0.06 along the tyre's axis, at 30% of the wheel radius.
        k.Cyl(c - axis * 0.03f, c + axis * 0.03f, radius * 0.3f, radius * 0.3f, 8);
    }

    /// A garden chair: the tubular-steel stacker.
    private static void Chair(MeshKit k, Vector3 c, float yaw, Color col)
    {
        k.Push(c, yaw);
        k.Set(Mat.Metal, col);
        // Legs 0.44 tall carry a seat at 0.45; back posts on local -Z reach 0.91 with a panel at
        // 0.82, so the chair faces +Z.
        foreach (var (lx, lz) in new[] { (-0.19f, -0.19f), (0.19f, -0.19f), (-0.19f, 0.19f), (0.19f, 0.19f) })
            k.Box(new Vector3(lx, 0.22f, lz), new Vector3(0.035f, 0.44f, 0.035f), false);
        k.Box(new Vector3(0, 0.45f, 0), new Vector3(0.44f, 0.035f, 0.44f), false);
        k.Box(new Vector3(-0.19f, 0.68f, -0.2f), new Vector3(0.035f, 0.46f, 0.035f), false);
        k.Box(new Vector3(0.19f, 0.68f, -0.2f), new Vector3(0.035f, 0.46f, 0.035f), false);
        k.Box(new Vector3(0, 0.82f, -0.2f), new Vector3(0.42f, 0.16f, 0.03f), false);
        k.Pop();
    }

    /// The folding deckchair.
    private static void Deckchair(MeshKit k, Vector3 c, float yaw, Color sling)
    {
        k.Push(c, yaw);
        k.Set(Mat.Wood, MidWood);
        // Per side, a long leg climbs from z 0.45 to 0.95 at the back and a short one from z -0.3
        // to 0.42 at the front, crossing it; crossbars join both tops.
        foreach (float lx in new[] { -0.3f, 0.3f })
        {
            k.Beam(new Vector3(lx, 0, 0.45f), new Vector3(lx, 0.95f, -0.48f), 0.04f);
            k.Beam(new Vector3(lx, 0, -0.3f), new Vector3(lx, 0.42f, 0.38f), 0.04f);
        }
        k.Beam(new Vector3(-0.32f, 0.42f, 0.38f), new Vector3(0.32f, 0.42f, 0.38f), 0.035f);
        k.Beam(new Vector3(-0.32f, 0.93f, -0.46f), new Vector3(0.32f, 0.93f, -0.46f), 0.035f);
        k.Set(Mat.Canvas, sling);
        // Seat sag as two tilted quads, back rest steeper.
        Vector3 front = new(0, 0.40f, 0.36f), mid = new(0, 0.22f, -0.02f), back = new(0, 0.90f, -0.44f);
        Vector3 e = new(0.28f, 0.0f, 0.0f);
        k.Quad2(front - e, front + e, mid + e, mid - e);
        k.Quad2(mid - e, mid + e, back + e, back - e);
        k.Set(Mat.Canvas, White);
        // A stripe over the middle 35% of the seat part, lifted 0.004 above the sling.
        k.Quad2(front - e * 0.35f + Vector3.Up * 0.004f, front + e * 0.35f + Vector3.Up * 0.004f,
            mid + e * 0.35f + Vector3.Up * 0.004f, mid - e * 0.35f + Vector3.Up * 0.004f);
        k.Pop();
    }

    /// A lantern: a cap over a glowing box, optionally with a real light.
    private static void Lantern(MeshKit k, StructModel m, Vector3 p, Color glow, bool light = false)
    {
        k.Set(Mat.Metal, Anthracite);
        k.Box(p + new Vector3(0, 0.17f, 0), new Vector3(0.2f, 0.03f, 0.2f), false);
        // The cap at 0.17 clears the box top at 0.14; the glow keeps its RGB with alpha 0.75.
        k.Set(Mat.Light, new Color(glow.R, glow.G, glow.B, 0.75f));
        k.Box(p, new Vector3(0.15f, 0.28f, 0.15f), false);
        // Only with light true does the model get a light, at the lantern centre, range 6, energy
        // 1.1.
        if (light)
            m.Lights.Add(new LightSpot { Pos = p, Color = glow, Range = 6f, Energy = 1.1f });
    }

    /// A simple house of any size: plinth, walls, gable roof and corner trim.
    private static void House(MeshKit k, float x0, float z0, float x1, float z1,
        float top, float ridge, Mat wallMat, Color wall, Color roof, Color trim)
    {
        // Walls start on the 0.15 plinth. GableRoof gets its base at that height with
        // base-relative heights: top 2.6 and ridge 3.8 become 2.45 and 3.65.
        Plinth(k, x0, z0, x1, z1, 0.15f);
        k.Set(wallMat, wall);
        k.BoxMinMax(new Vector3(x0, 0.15f, z0), new Vector3(x1, top, z1), false);
        k.GableRoof(new Vector3((x0 + x1) * 0.5f, 0.15f, (z0 + z1) * 0.5f), x1 - x0, z1 - z0,
            top - 0.15f, ridge - 0.15f, 0.35f, Mat.Roof, roof, wallMat, wall, 0.12f);
        k.Set(Mat.Paint, trim);
        // Corner posts 0.12 square span the wall from 0.15 to top, centred midway.
        foreach (var (cx, cz) in new[] { (x0, z0), (x1, z0), (x0, z1), (x1, z1) })
            k.Box(new Vector3(cx, (0.15f + top) * 0.5f, cz), new Vector3(0.12f, top - 0.15f, 0.12f), false);
    }
}
