/*
 * Builds the 3D model for each kind of placeable structure and caches it. Get is the entry point.
 * It seeds an Rng from the kind, variant and mask, then sends the call to the builder for that
 * kind. Each builder emits primitives into a MeshKit and records signs, lights, show points and
 * height on the StructModel. Each k.Set chooses the material for the primitives emitted after it,
 * so the order of calls decides what gets which finish. Board and Bench build inside a Push/Pop
 * frame placed at a point and turned by a yaw. Random details use the shared Rng in call order, so
 * the same key always rebuilds the same shapes.
 */
using CampingManager.Core;
using Godot;
using CampingManager.Sim;

namespace CampingManager.View;

public static partial class StructureModels
{
    /// <summary>
    /// The footprint is x -11.7..11.7 by z -7.3..1.3, with the front face at z 1.3 (Vector3.Back).
    /// A plaster ground floor rises to 3.4, an accent-coloured upper block reaches 9.8, and a
    /// parapet with a gravel deck sits on top.
    /// </summary>
    static void Hotel(MeshKit k, StructModel m, int variant, Rng r)
    {
        // Get has already folded variant into 0..3, so it picks one of the first four Render
        // colours.
        Color wall = new(0.76f, 0.72f, 0.66f, 1), accent = Render[variant], paint = White;
        Plinth(k, -11.7f, -7.3f, 11.7f, 1.3f, .2f);
        k.Set(Mat.Plaster, wall);     k.BoxMinMax(new(-11.7f, .2f, -7.3f), new(11.7f, 3.4f, 1.3f));
        k.Set(Mat.Plaster, accent);   k.BoxMinMax(new(-11.7f, 3.4f, -7.3f), new(11.7f, 9.8f, 1.3f));
        // balcony lines — thin slabs at the floor levels
        k.Set(Mat.Paint, paint);
        foreach (float y in new[] { 3.4f, 6.6f }) k.BoxMinMax(new(-11.78f, y - .1f, -7.38f), new(11.78f, y + .1f, 1.38f));
        k.Set(Mat.Paint, paint);
        k.BoxMinMax(new(-11.85f, 9.8f, -7.45f), new(11.85f, 10.4f, -7.2f));
        k.BoxMinMax(new(-11.85f, 9.8f, 1.2f), new(11.85f, 10.4f, 1.45f));
        k.BoxMinMax(new(-11.85f, 9.8f, -7.3f), new(-11.6f, 10.4f, 1.3f));
        k.BoxMinMax(new(11.6f, 9.8f, -7.3f), new(11.85f, 10.4f, 1.3f));
        k.Set(Mat.Gravel, new Color(.45f, .44f, .42f, 1));
        k.BoxMinMax(new(-11.7f, 9.8f, -7.3f), new(11.7f, 9.85f, 1.3f));
        // rooftop block and plant boxes, then windows on all fronts
        k.Set(Mat.Plaster, accent.Darkened(.08f));
        k.Box(new(-6, 11f, -4f), new(3, 2.4f, 2.6f));
        k.Set(Mat.Metal, new Color(.7f, .7f, .72f, 1));
        // Four metal boxes stand on the roof at x 2, 3.6, 5.2 and 6.8, behind the rooftop block.
        for (int i = 0; i < 4; i++) k.Box(new(2 + i * 1.6f, 10.25f, -5.5f), new(1.1f, .8f, .8f));
        float[] heights = [1.7f, 4.95f, 8.15f];
        for (int level = 0; level < 3; level++)
        {
            float y = heights[level];
            // x runs -10.5, -7.5 … 10.5 in steps of 3. On the ground floor the test below drops
            // -1.5 and 1.5, which leaves the gap from -2.6 to 2.6 that the entrance doors fill.
            for (int i = 0; i < 8; i++)
            {
                float x = -10.5f + i * 3;
                if (level == 0 && MathF.Abs(x) < 3) continue;   // that's the entrance
                Window(k, new(x, y, 1.3f), 1.5f, 1.4f, Vector3.Back, paint, mullion: true);
                // Back windows sit on the rear wall at z -7.3 and face -Z, one for each front
                // window.
                Window(k, new(x, y, -7.3f), 1.3f, 1.3f, Vector3.Forward, paint, mullion: true);
                if (level > 0)
                {   // French balconies with a red blanket
                    // Only the upper floors get balconies: a slab, a glass panel standing out to z
                    // 2.2 and a thin top rail.
                    k.Set(Mat.Plaster, Concrete); k.BoxMinMax(new(x - 1.2f, y - 1.0f, 1.3f), new(x + 1.2f, y - .85f, 2.2f));
                    k.Set(Mat.Glass, new Color(.45f, .55f, .6f, 1)); k.BoxMinMax(new(x - 1.15f, y - .85f, 2.16f), new(x + 1.15f, y + .05f, 2.2f));
                    k.Set(Mat.Metal, new Color(.25f, .25f, .27f, 1)); k.BoxMinMax(new(x - 1.2f, y + .05f, 2.14f), new(x + 1.2f, y + .1f, 2.22f));
                    // A blanket hangs where (i + level) is a multiple of 3: i 2 and 5 on level 1,
                    // and i 1, 4 and 7 on level 2.
                    if ((i + level) % 3 == 0) { k.Set(Mat.Cloth, new[] { new Color(.9f, .2f, .25f, 1), new Color(.2f, .5f, .8f, 1), new Color(.95f, .8f, .2f, 1) }[(i + level) % 3]);
                        k.BoxMinMax(new(x - .3f, y - .5f, 2.23f), new(x + .35f, y + .08f, 2.25f)); }
                }
            }
            foreach (float z in new[] { -5f, -2f })
            {
                // Each end wall gets two windows per floor, at z -5 and -2.
                Window(k, new(-11.7f, y, z), 1.2f, 1.3f, Vector3.Left, paint, mullion: true);
                Window(k, new(11.7f, y, z), 1.2f, 1.3f, Vector3.Right, paint, mullion: true);
            }
        }
        // entrance doors behind the canopy
        k.Set(Mat.Window, new Color(.6f, .62f, .6f, 1)); k.BoxMinMax(new(-2.6f, .3f, 1.3f), new(2.6f, 3.0f, 1.33f));
        k.Set(Mat.Metal, new Color(.25f, .25f, .27f, 1));
        // The bound 2.61 keeps the last step at 2.6 despite float drift, giving five glazing bars
        // at -2.6, -1.3, 0, 1.3 and 2.6.
        for (float x = -2.6f; x <= 2.61f; x += 1.3f) k.Box(new(x, 1.65f, 1.35f), new(.07f, 2.7f, .07f));
        // canopy on posts out over the pavement
        k.Set(Mat.Paint, paint); k.BoxMinMax(new(-3, 3.0f, 1.3f), new(3, 3.25f, 3.6f));
        k.Set(Mat.Metal, new Color(.75f, .68f, .45f, 1));
        k.Box(new(-2.8f, 1.5f, 3.4f), new(.12f, 3.0f, .12f)); k.Box(new(2.8f, 1.5f, 3.4f), new(.12f, 3.0f, .12f));
        // A carpet strip runs from the facade at z 1.3 out to 3.9, past the canopy edge at 3.6.
        k.Set(Mat.Cloth, new Color(.55f, .1f, .12f, 1)); k.BoxMinMax(new(-1f, .01f, 1.3f), new(1f, .03f, 3.9f));
        // potted shrubs either side of the entrance
        Bush(k, r, new(-3.5f, .7f, 1.9f), new(.45f, .7f, .45f), new(.22f, .38f, .18f, 1), 30, .35f);
        Bush(k, r, new(3.5f, .7f, 1.9f), new(.45f, .7f, .45f), new(.22f, .38f, .18f, 1), 30, .35f);
        k.Set(Mat.Plaster, Concrete);
        k.Cyl(new(-3.5f, 0, 1.9f), new(-3.5f, .5f, 1.9f), .4f, .45f, 10);
        k.Cyl(new(3.5f, 0, 1.9f), new(3.5f, .5f, 1.9f), .4f, .45f, 10);
        // parking bay lines in front
        k.Set(Mat.Paint, new Color(.92f, .92f, .9f, 1));
        // Nine lines at x -12, -9 … 12, each 3.8 long around z 4.9, so they span z 3.0..6.8 in
        // front of the carpet.
        for (int i = 0; i <= 8; i++) k.Box(new(-12 + i * 3, .015f, 4.9f), new(.12f, .01f, 3.8f));
        // name board on the roof, lights over the pavement
        Board(k, m, new(0, 11.05f, 1.05f), 0, 9f, 1.2f, new(.1f, .12f, .2f, 1), "{name}", .011f, new(1f, .88f, .6f, 1), true);
        k.Set(Mat.Metal, new Color(.25f, .25f, .27f, 1));
        k.Box(new(-3.5f, 10.4f, 1f), new(.1f, 1.2f, .1f)); k.Box(new(3.5f, 10.4f, 1f), new(.1f, 1.2f, .1f));
        // Lights are only added to the model's list. No geometry is emitted for them here.
        m.Lights.Add(new() { Pos = new(0, 2.8f, 2.8f), Color = new(1, .85f, .65f, 1), Range = 11, Energy = 1.6f });
        m.Lights.Add(new() { Pos = new(-8, 2.6f, 3.5f), Color = new(1, .85f, .65f, 1), Range = 9, Energy = .9f });
        m.Lights.Add(new() { Pos = new(8, 2.6f, 3.5f), Color = new(1, .85f, .65f, 1), Range = 9, Energy = .9f });
        m.Height = 12;
    }

    /// <summary>
    /// The deck spans x ±4.3 and z -4.4..-1.6 with its top at .9. The backdrop stands at the rear
    /// edge, and a truss frame is built over it.
    /// </summary>
    static void Stage(MeshKit k, StructModel m, int variant)
    {
        // raised deck with a black skirt, side steps, and a canvas backdrop coloured per variant
        k.Set(Mat.Matte, new Color(.06f, .06f, .06f, 1));
        k.BoxMinMax(new(-4.3f, 0, -4.4f), new(4.3f, .84f, -1.6f));
        k.Set(Mat.Wood, new Color(.3f, .22f, .15f, 1)); k.BoxMinMax(new(-4.3f, .84f, -4.4f), new(4.3f, .9f, -1.6f));
        for (int i = 0; i < 3; i++) k.Box(new(4.65f, .15f + i * .3f, -2.2f - i * .25f), new(.7f, .3f + i * .3f, .3f));   // side steps
        // The array has four colours and Get masks variant to 0..3, so the index stays in range.
        k.Set(Mat.Canvas, new[] { new Color(.45f, .08f, .12f, 1), new Color(.15f, .1f, .35f, 1), new Color(.1f, .25f, .2f, 1), new Color(.08f, .08f, .08f, 1) }[variant]);
        k.BoxMinMax(new(-4.1f, .9f, -4.3f), new(4.1f, 4.9f, -4.22f));
        // bare truss over the deck — four legs, four runners
        k.Set(Mat.Metal, new Color(.7f, .71f, .72f, 1));
        // legs[0] and legs[1] stand on the front line (z -1.7), legs[2] and legs[3] on the back
        // line (z -4.1). The runners below join front, back, left and right at a height of 5.2.
        var legs = new[] { new Vector3(-4.2f, 0, -1.7f), new Vector3(4.2f, 0, -1.7f), new Vector3(-4.2f, 0, -4.1f), new Vector3(4.2f, 0, -4.1f) };
        foreach (var l in legs) Truss(k, l, l + Vector3.Up * 5.2f, .3f);
        Truss(k, legs[0] + Vector3.Up * 5.2f, legs[1] + Vector3.Up * 5.2f, .3f);
        Truss(k, legs[2] + Vector3.Up * 5.2f, legs[3] + Vector3.Up * 5.2f, .3f);
        Truss(k, legs[0] + Vector3.Up * 5.2f, legs[2] + Vector3.Up * 5.2f, .3f);
        Truss(k, legs[1] + Vector3.Up * 5.2f, legs[3] + Vector3.Up * 5.2f, .3f);
        for (int i = 0; i < 6; i++)
        {   // par cans on the front runner, aimed down, with a coloured gel
            // Six cans at x -3.2, -1.92 … 3.2 hang just under the front runner, with lenses tilted
            // down and toward -Z.
            Vector3 p = new(-3.2f + i * 1.28f, 4.85f, -1.7f);
            k.Set(Mat.Matte, new(.05f, .05f, .05f, 1)); k.Cyl(p, p + new Vector3(0, -.25f, -.25f), .1f, .12f, 8);
            // The gel colours cycle every three cans and have alpha .4.
            k.Set(Mat.Light, new[] { new Color(1, .3f, .6f, .4f), new Color(.3f, .6f, 1, .4f), new Color(1, .85f, .4f, .4f) }[i % 3]);
            k.Disc(p + new Vector3(0, -.25f, -.25f), .11f, new Vector3(0, -1, -1), 8);
            // Each can adds one show point just past its lens, so the stage records six points.
            m.Show.Add(p + new Vector3(0, -.3f, -.3f));
        }
        // two PA speakers flanking the deck
        foreach (float x in new[] { -4.4f, 4.3f })
        {
            k.Set(Mat.Matte, new(.05f, .05f, .05f, 1)); k.Box(new(x, .7f, -1.1f), new(.75f, 1.4f, .6f));
            // The cabinet's front face is at z -.8, so the speaker discs at -.79 sit one
            // centimetre proud of it.
            k.Set(Mat.Metal, new(.25f, .25f, .25f, 1)); k.Disc(new(x, .45f, -.79f), .25f, Vector3.Back, 12);
            k.Disc(new(x, 1.1f, -.79f), .13f, Vector3.Back, 10);
        }
        // mic stand at the edge of the deck
        k.Set(Mat.Metal, new(.1f, .1f, .1f, 1));
        k.Cyl(new(0, .9f, -2.3f), new(0, 2.4f, -2.3f), .015f, .015f, 5);                           // stand
        k.Sphere(new(0, 2.45f, -2.27f), new(.04f, .06f, .04f), 6, 4);                              // mic up top
        Board(k, m, new(0, 5.55f, -1.65f), 0, 7.6f, .62f, new(.08f, .08f, .1f, 1), "{name}", .0045f, new(1f, .85f, .3f, 1), true);  // stage sign on a dark board
        m.Height = 6.2f;
    }

    /// <summary>
    /// variant is masked before the lookup, so for example 5 and 1 share a cache entry and -1
    /// becomes 3. The mask is part of both the cache key and the seed for every kind, though only
    /// Hedge reads it.
    /// </summary>
    public static StructModel Get(BuildKind kind, int variant, int mask = 0)
    {
        variant &= 3;
        if (Cache.TryGetValue((kind, variant, mask), out var hit)) return hit;
        var m = new StructModel();
        var k = new MeshKit();
        // Worked example: kind 2, variant 1, mask 0 gives seed 1000 + 62 + 7 = 1069.
        var r = new Rng(1000 + (int)kind * 31 + variant * 7 + mask * 131);
        switch (kind)
        {
            case BuildKind.TentPitch: TentPitch(k, m); break;
            case BuildKind.TouringPitch: TouringPitch(k, m, false, r); break;
            case BuildKind.DeluxePitch: TouringPitch(k, m, true, r); break;
            case BuildKind.Glamping: Glamping(k, m, variant, r); break;
            case BuildKind.Bungalow: Bungalow(k, m, variant, r); break;
            case BuildKind.Hotel: Hotel(k, m, variant, r); break;
            case BuildKind.Reception: Reception(k, m, variant, r); break;
            case BuildKind.Toilets: Toilets(k, m, variant); break;
            case BuildKind.Showers: Showers(k, m, variant); break;
            case BuildKind.SnackBar: SnackBar(k, m, variant); break;
            case BuildKind.Bar: Bar(k, m, variant, r); break;
            case BuildKind.MiniMarket: MiniMarket(k, m, variant, r); break;
            case BuildKind.WifiMast: WifiMast(k, m); break;
            case BuildKind.Playground: Playground(k, m, variant); break;
            case BuildKind.Pool: Pool(k, m, r); break;
            case BuildKind.Campfire: Campfire(k, m, r); break;
            case BuildKind.PicnicArea: Picnic(k, m); break;
            case BuildKind.Boules: Boules(k, m, r); break;
            case BuildKind.Stage: Stage(k, m, variant); break;
            // Tree kinds set only a flag and a height. They emit no geometry, so Mesh stays unset
            // for them.
            case BuildKind.Oak: m.Tree = TreeKind.Oak; m.Height = 9; break;
            case BuildKind.Pine: m.Tree = TreeKind.Pine; m.Height = 11; break;
            case BuildKind.Birch: m.Tree = TreeKind.Birch; m.Height = 10; break;
            case BuildKind.Hedge: Hedge(k, r, mask); m.Height = 1.4f; break;
            case BuildKind.FlowerBed: FlowerBed(k, r, variant); m.Height = .6f; break;
            case BuildKind.Bench: Bench(k, new(0, 0, .4f), 0, 1.6f); m.Height = 1.0f; break;
            case BuildKind.Bin: Bin(k); m.Height = 1.1f; break;
            case BuildKind.Lamp: LampPost(k, m); break;
            case BuildKind.Gnome: Gnome(k, variant); m.Height = 1.0f; break;
            case BuildKind.Fountain: Fountain(k, m); break;
            case BuildKind.Road: break;   // geometry lives in the park renderer
            case BuildKind.Path: break;     // same
            default:
                // Any kind not listed above goes to SecondWave. ThirdWave runs only when
                // SecondWave returns false.
                if (!SecondWave(kind, k, m, variant, r)) ThirdWave(kind, k, m, variant, r);
                break;
        }
        // Commit runs only if something was emitted. Trees, Road and Path are cached with no mesh.
        if (!k.Empty) m.Mesh = k.Commit();
        // The result is stored even when it has no mesh, so a repeat call returns it without
        // rebuilding.
        Cache[(kind, variant, mask)] = m;
        return m;
    }

    // box with .x along the face's horizontal span
    static Vector3 Sz(Vector3 n, float w, float h, float d) => MathF.Abs(n.Z) > .5f ? new(w, h, d) : new(d, h, w);
    /// <summary>
    /// A normal that is mostly along Z has its horizontal span along X; any other normal has it
    /// along Z. Sz swaps width and depth to match.
    /// </summary>
    static Vector3 Tan(Vector3 n) => MathF.Abs(n.Z) > .5f ? Vector3.Right : Vector3.Back;

    // glazing with proper casings — outer frame, mullion, sill — all proud of the facade
    static void Window(MeshKit k, Vector3 c, float w, float h, Vector3 n, Color frame, bool sill = true, bool mullion = true)
    {
        Vector3 t = Tan(n);
        k.Set(Mat.Window, new Color(.6f, .66f, .7f, 1)); k.Box(c + n * .015f, Sz(n, w, h, .03f));
        k.Set(Mat.Paint, frame);
        Vector3 o = c + n * .035f;
        k.Box(o + Vector3.Up * (h + .07f) * .5f, Sz(n, w + .14f, .07f, .07f));
        k.Box(o - Vector3.Up * (h + .07f) * .5f, Sz(n, w + .14f, .07f, .07f));
        k.Box(o + t * (w + .07f) * .5f, Sz(n, .07f, h, .07f));
        k.Box(o - t * (w + .07f) * .5f, Sz(n, .07f, h, .07f));
        if (mullion) k.Box(o, Sz(n, .04f, h, .05f));
        // The sill sits just below the bottom rail, at h/2 + .07 + .015 under the centre, and
        // sticks out further at .08.
        if (sill) k.Box(c + n * .08f - Vector3.Up * (h * .5f + .07f + .015f), Sz(n, w + .22f, .04f, .17f));
    }

    // door leaf, glazed or with two panels, framed on three sides, with a handle
    static void Door(MeshKit k, Vector3 bottom, float w, float h, Vector3 n, Color col, Color frame, bool glass = false)
    {
        Vector3 t = Tan(n);
        Vector3 c = bottom + Vector3.Up * h * .5f;
        k.Set(Mat.Paint, col); k.Box(c + n * .02f, Sz(n, w, h, .05f));
        if (glass)
        {
            k.Set(Mat.Window, new Color(.5f, .55f, .58f, 1));
            // The glass panel is raised by .1·h, so there is more solid leaf below it than above.
            k.Box(c + n * .05f + Vector3.Up * h * .1f, Sz(n, w * .72f, h * .62f, .012f));
        }
        else       // two panels
        {
            k.Set(Mat.Paint, col.Darkened(.12f));
            k.Box(c + n * .05f + Vector3.Up * h * .2f, Sz(n, w * .7f, h * .33f, .012f));
            k.Box(c + n * .05f - Vector3.Up * h * .2f, Sz(n, w * .7f, h * .33f, .012f));
        }
        k.Set(Mat.Paint, frame);
        Vector3 o = c + n * .035f;
        k.Box(o + Vector3.Up * (h + .08f) * .5f, Sz(n, w + .16f, .08f, .08f));
        k.Box(o + t * (w + .08f) * .5f, Sz(n, .08f, h, .08f));
        k.Box(o - t * (w + .08f) * .5f, Sz(n, .08f, h, .08f));
        k.Set(Mat.Chrome, new Color(.8f, .78f, .7f, 1));
        k.Box(c + n * .08f + t * w * .36f - Vector3.Up * .05f, Sz(n, .12f, .03f, .04f));
    }

    /// <summary>
    /// The fascia slab runs from y to y + .24 and reaches over past the footprint on every side.
    /// The gravel is inset .12 from the fascia edges and sits .02 thick on top.
    /// </summary>
    static void FlatRoof(MeshKit k, float x0, float z0, float x1, float z1, float y, float over, Color fascia)
    {
        k.Set(Mat.Paint, fascia);
        k.BoxMinMax(new(x0 - over, y, z0 - over), new(x1 + over, y + .24f, z1 + over), true);
        k.Set(Mat.Gravel, new Color(.5f, .49f, .47f, 1));
        k.BoxMinMax(new(x0 - over + .12f, y + .24f, z0 - over + .12f), new(x1 + over - .12f, y + .26f, z1 + over - .12f));
    }

    /// <summary>
    /// The plinth runs from the ground to h and extends 6 cm past the footprint on each side. Hotel
    /// uses h .2, which is where its walls begin.
    /// </summary>
    static void Plinth(MeshKit k, float x0, float z0, float x1, float z1, float h)
    {
        k.Set(Mat.Plaster, Concrete);
        k.BoxMinMax(new(x0 - .06f, 0, z0 - .06f), new(x1 + .06f, h, z1 + .06f));
    }

    /// <summary>
    /// The board and rails are built in a local frame at c turned by yaw. The rails extend .03 past
    /// each end.
    /// </summary>
    static void Board(MeshKit k, StructModel m, Vector3 c, float yaw, float w, float h, Color board, string text, float size, Color textCol, bool glow = false)
    {
        k.Push(c, yaw);
        k.Set(Mat.Paint, board); k.Box(Vector3.Zero, new(w, h, .06f));
        k.Set(Mat.Paint, board.Lightened(.35f));
        k.Box(new(0, h * .5f, 0), new(w + .06f, .04f, .08f));   // top and bottom rails
        k.Box(new(0, -h * .5f, 0), new(w + .06f, .04f, .08f));
        k.Pop();
        // The sign record is stored in model space, outside the pushed frame, so its .04 forward
        // offset is rotated by yaw here. That places the text just ahead of the board's front face
        // at .03.
        var front = Structure.RotY(new Vector3(0, 0, .04f), yaw);
        m.Signs.Add(new() { Pos = c + front, Yaw = yaw, Text = text, Size = size, Color = textCol, Glow = glow });
    }

    static void PostSign(MeshKit k, StructModel m, Vector3 foot, float yaw, float w, float h, float height, Color board, string text, float size, Color textCol)
    {
        k.Set(Mat.Wood, DarkWood);
        // The post is centred at height/2, so it stands from foot to foot + height.
        k.Box(foot + new Vector3(0, height * .5f, 0), new(.09f, height, .09f));
        var f = Structure.RotY(new Vector3(0, 0, .07f), yaw);
        // The board's top lines up with the top of the post, and it hangs .07 forward along the
        // yaw direction on the post's front.
        Board(k, m, foot + new Vector3(0, height - h * .5f, 0) + f, yaw, w, h, board, text, size, textCol);
    }

    /// <summary>
    /// c and yaw place the bench. When no wood colour is given it uses MidWood. The seat is at .44,
    /// the slats sit at z .08, -.05 and -.18, and the backrest is at -.28.
    /// </summary>
    public static void Bench(MeshKit k, Vector3 c, float yaw, float len = 1.6f, Color? wood = null)
    {
        k.Push(c, yaw);
        Color wd = wood ?? MidWood;
        k.Set(Mat.Wood, wd);
        for (int i = 0; i < 3; i++) k.Box(new(0, .44f, .08f - i * .13f), new(len, .04f, .11f));   // three slats
        for (int i = 0; i < 2; i++) k.Box(new(0, .63f + i * .15f, -.28f), new(len, .11f, .03f));  // backrest
        k.Set(Mat.Metal, new Color(.16f, .17f, .16f, 1));
        // The trestles stand at ±.42·len, so they stay inside the seat length for any len.
        foreach (float x in new[] { -len * .42f, len * .42f })    // two trestles
        {
            k.Box(new(x, .21f, .1f), new(.05f, .42f, .05f));       // seat leg
            k.Box(new(x, .42f, -.3f), new(.05f, .84f, .05f));      // back leg
            k.Box(new(x, .41f, -.08f), new(.05f, .04f, .44f));     // apron
        }
        k.Pop();
    }

    // plant mass is a sphere of card quads — offsets stay inside the ball so no card pokes out past the sphere
    static Color Shade(Color c, Rng r, float amt) { float s = r.Range(1 - amt, 1 + amt); return new Color(c.R * s, c.G * s * r.Range(.95f, 1.05f), c.B * s, 1); }
    static void Bush(MeshKit k, Rng r, Vector3 c, Vector3 radii, Color tint, int cards, float cardSize = .5f)
    {
        k.Set(Mat.Matte, tint.Darkened(.6f)); k.Sphere(c, radii * .78f);   // dark shell so no sky shows between cards
        k.Set(Mat.Leaves, tint);
        for (int i = 0; i < cards; i++)
        {
            // y is drawn from -.6..1 rather than -1..1, so fewer cards land on the underside.
            var o = new Vector3(r.Range(-1, 1), r.Range(-.6f, 1), r.Range(-1, 1));
            // Offsets outside the unit ball are pulled onto its surface. Ones inside keep their
            // length until the next step.
            if (o.LengthSquared() > 1) o = o.Normalized();
            o = o.Normalized() * MathF.Pow(o.Length(), .4f);       // push toward the surface, keeps the interior filled
            TreeFactory.Card(k, r, c + o * radii * .92f, cardSize * r.Range(.75f, 1.2f), c, radii, Shade(tint, r, .12f), .05f);
        }
    }

    // an edge-trimmed block of foliage in plan — hedges, border beds, garden beds
    static void LeafBox(MeshKit k, Rng r, Vector3 lo, Vector3 hi, Color tint, float density = 10)
    {
        k.Set(Mat.Matte, tint.Darkened(.62f));
        k.BoxMinMax(lo + new Vector3(.1f, 0, .1f), hi - new Vector3(.1f, .1f, .1f));
        k.Set(Mat.Leaves, tint);
        Vector3 s = hi - lo, c = (lo + hi) * .5f, rad = s * .5f + new Vector3(.15f, .15f, .15f);
        // For a box 2 × 1.4 × .8 (x, y, z): top 1.6, each side 1.12, each front 2.8, total 9.44.
        // At density 10 that makes 94 cards.
        float top = s.X * s.Z, side = s.Z * s.Y, front = s.X * s.Y, tot = top + 2 * side + 2 * front;
        int n = (int)(tot * density);
        for (int i = 0; i < n; i++)
        {
            float pick = r.F() * tot;
            Vector3 p = pick < top
                ? new(r.Range(lo.X, hi.X), hi.Y + r.Range(-.1f, .08f), r.Range(lo.Z, hi.Z))
                : pick < top + 2 * side
                    ? new(r.Chance(.5f) ? lo.X - r.Range(-.1f, .08f) : hi.X + r.Range(-.1f, .08f), r.Range(lo.Y + .1f, hi.Y), r.Range(lo.Z, hi.Z))
                    : new(r.Range(lo.X, hi.X), r.Range(lo.Y + .1f, hi.Y), r.Chance(.5f) ? lo.Z - r.Range(-.1f, .08f) : hi.Z + r.Range(-.1f, .08f));
            TreeFactory.Card(k, r, p, r.Range(.4f, .6f), c, rad, Shade(tint, r, .14f), .1f);
        }
    }

    static void PitchPost(MeshKit k, StructModel m, Vector3 foot)
    {
        // The post is .9 tall. Its number plate is centred at .82 and set .07 forward in +Z.
        k.Set(Mat.Wood, DarkWood); k.Box(foot + new Vector3(0, .45f, 0), new(.1f, .9f, .1f));
        k.Set(Mat.Paint, new Color(.15f, .32f, .2f, 1)); k.Box(foot + new Vector3(0, .82f, .07f), new(.34f, .24f, .03f));
        // The sign sits at z .09, just ahead of the plate's front face at .085.
        m.Signs.Add(new() { Pos = foot + new Vector3(0, .82f, .09f), Text = "{number}", Size = .0032f, Color = White });
    }

    /// <summary>
    /// hx and hz are half-extents. Each stone is pulled .2 inward on both axes from its corner, so
    /// hx 3 and hz 2 give stones at (±2.8, ±1.8).
    /// </summary>
    static void CornerStones(MeshKit k, float hx, float hz)
    {
        k.Set(Mat.Paint, new Color(.9f, .9f, .86f, 1));
        foreach ((float dx, float dz) in new[] { (-hx, -hz), (hx, -hz), (-hx, hz), (hx, hz) })
            k.Sphere(new Vector3(dx - MathF.Sign(dx) * .2f, .02f, dz - MathF.Sign(dz) * .2f), new(.16f, .1f, .13f), 7, 4, 0, 1);
    }
}
