/*
 * Keeps one decoration tree per eligible party in step with the simulation and redraws it every
 * frame. Every 0.4 seconds `_Process` adds a `Camp` for each party that `Shows` accepts and frees
 * the camps of parties that no longer qualify or have left the world. `Create` builds every mesh
 * of a camp once, from the party's pitch layout and a random source seeded from its id.
 * `UpdateCamp` then only toggles visibility and adjusts transforms from the party's state, setup
 * progress, sim time, weather and clock. Static meshes come from a shared cache keyed by their
 * parameters, while the fairy lights and the washing line are built per camp because their
 * geometry depends on world positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Godot;
using CampingManager.Core;
using CampingManager.Sim;

namespace CampingManager.View;

// 滞在中のパーティのキャンプを 3D で再現する。テントは設営の進み具合に合わせて立ち上がる。
// 椅子、風よけ、旗、フラミンゴ、置物の小人、電飾、洗濯ロープは滞在中に出す。
// 食材を焼いている間はバーベキューグリルから煙が立つ。
public sealed partial class CampLayer : Node3D
{
    readonly World _w;
    /// <summary>
    /// Countdown in seconds to the next membership rescan; it starts at 0, so the first frame scans
    /// at once.
    /// </summary>
    float _scan;
    /// <summary>
    /// Live camps by party; a key is present exactly while its node tree is in the scene.
    /// </summary>
    readonly Dictionary<Party, Camp> _camps = new();

    /// <summary>
    /// The world is held for reading parties, sim time, weather and clock; nothing here writes to
    /// it.
    /// </summary>
    public CampLayer(World w) { _w = w; Name = "Camps"; }

    /// <summary>
    /// A party qualifies only with an assigned unit, in Setup, Staying or PackUp, and lodging as
    /// tent, caravan or motorhome; this gate decides both creation and removal.
    /// </summary>
    static bool Shows(Party p) => p.Unit != null && p.State is PartyState.Setup or PartyState.Staying or PartyState.PackUp
                                  && p.Acc is Accommodation.Tent or Accommodation.Caravan or Accommodation.Motorhome;

    public override void _Process(double delta)
    {
        float dt = (float)delta;
        _scan -= dt;
        if (_scan <= 0)
        {
            // Membership changes are checked only 0.4 s apart, so a camp can appear or vanish up
            // to that late; per-frame updates below still run every frame.
            _scan = 0.4f;
            foreach (var p in _w.Parties)
            {
                if (Shows(p) && !_camps.ContainsKey(p))
                    _camps[p] = Create(p);
            }
            // Removals are collected first because a dictionary cannot be changed while it is
            // being enumerated.
            List<Party> gone = new();
            foreach (var (p, c) in _camps)
            {
                if (!Shows(p) || !_w.Parties.Contains(p))
                {
                    // QueueFree defers freeing the camp's whole subtree to the end of the frame,
                    // so nodes stay valid for the rest of this one.
                    c.Root.QueueFree();
                    gone.Add(p);
                }
            }
            foreach (var p in gone) _camps.Remove(p);
        }
        // Without an active camera the origin is used as the viewer position, so only camps within
        // range of the origin get drawn.
        Vector3 cam = GetViewport().GetCamera3D()?.GlobalPosition ?? Vector3.Zero;
        foreach (var c in _camps.Values)
            UpdateCamp(c, dt, cam);
    }

    // ---------- 組み立て ----------

    Camp Create(Party p)
    {
        // FlagPhase gives each party a distinct base heading for its flag, 0.7 rad per id step.
        var c = new Camp { P = p, Root = new Node3D { Name = $"Camp{p.Id}" }, FlagPhase = p.Id * 0.7f };
        AddChild(c.Root);

        // Shows already required a unit, so it is non-null here.
        var unit = p.Unit!;
        // Every random choice for this camp draws from this one generator seeded from the party
        // id, including the washing line further down.
        var rng = new Rng(p.Id * 7919);
        // Parties of three or more count as big, which scales the tent by 1.35 and widens the bag
        // offset.
        bool big = p.Members.Count > 2;

        if (p.Acc == Accommodation.Tent)
        {
            // Masking with 3 keeps the style in 0..3, even for a negative value; 3 falls to the
            // teepee case.
            int style = p.TentStyle & 3;
            // Only small tents get a random twist of up to ±0.25 rad off the unit's yaw.
            c.Tent = new Node3D { Position = unit.Tent, Rotation = new Vector3(0, unit.Yaw + (big ? 0 : rng.Range(-0.25f, 0.25f)), 0) };
            c.Root.AddChild(c.Tent);
            c.Tent.AddChild(new MeshInstance3D { Mesh = TentMesh(style, big, p.TentColor) });
            // The ground sheet shares the tent's position and rotation but is a sibling, so the
            // scaling applied to Tent during setup leaves it flat.
            c.Sheet = new MeshInstance3D { Mesh = SheetMesh(big), Position = unit.Tent, Rotation = c.Tent.Rotation };
            c.Root.AddChild(c.Sheet);
            // The packed bag sits to the tent's right, 1.6 m away for small parties and 2.2 m for
            // big ones.
            c.Bag = new MeshInstance3D { Mesh = BagMesh(), Position = unit.Tent + MathUtil.Right(MathUtil.Fwd(unit.Yaw)) * (big ? 2.2f : 1.6f) };
            c.Root.AddChild(c.Bag);
        }

        // 椅子は子ども以外のメンバーに1脚ずつ。最初は隠しておく。
        int n = 0;
        foreach (var g in p.Members)
        {
            if (!g.Child)
            {
                // n counts every member, children included, so colours skip children; for example
                // id 4 with adult, child, adult gives colours 4 and 0 (6 % 6).
                var ch = new MeshInstance3D { Mesh = ChairMesh((p.Id + n) % ChairColors.Length), Visible = false };
                c.Root.AddChild(ch);
                c.Chairs.Add(ch);
                ch.Position = GuestAI.ChairSpot(g);
                // Each chair faces along the horizontal direction from Home to Chair.
                ch.Rotation = new Vector3(0, MathUtil.YawOf(MathUtil.Flat(p.Chair - p.Home)), 0);
                // The guest id is stored on the node so UpdateCamp can match the chair back to its
                // owner.
                ch.SetMeta("guest", g.Id);
            }
            n++;
        }

        // The placement offsets below are all given in the unit's own frame: fwd along its yaw and
        // side to its right.
        Vector3 fwd = MathUtil.Fwd(unit.Yaw);
        Vector3 side = MathUtil.Right(fwd);

        c.Windbreak = new MeshInstance3D { Mesh = WindbreakMesh(rng.Int(WindbreakColors.Length)), Visible = false };
        c.Windbreak.Position = p.Chair - side * 1.7f;
        c.Windbreak.Rotation = new Vector3(0, unit.Yaw + MathF.PI / 2, 0);
        c.Root.AddChild(c.Windbreak);

        c.Flag = new MeshInstance3D { Mesh = FlagMesh(rng.Int(FlagColors.Length)), Visible = false, Position = p.Chair - side * 1.2f - fwd * 1.8f };
        c.Root.AddChild(c.Flag);

        c.Flamingo = new MeshInstance3D { Mesh = FlamingoMesh(), Visible = false, Position = p.Chair + fwd * 1.6f + side * 0.6f, Rotation = new Vector3(0, rng.Range(0, 6), 0) };
        c.Root.AddChild(c.Flamingo);

        var gm = StructureModels.Get(BuildKind.Gnome, p.Id, 0);
        c.Gnome = new MeshInstance3D { Mesh = gm.Mesh, Visible = false, Position = p.Chair + fwd * 1.3f - side * 0.9f, Rotation = new Vector3(0, unit.Yaw + rng.Range(-0.5f, 0.5f), 0) };
        c.Root.AddChild(c.Gnome);

        // String lights hang from 1.2 m above an own tent, or from 2.3 m above the setup spot for
        // other lodging.
        Vector3 lamp = p.Acc == Accommodation.Tent ? unit.Tent + Vector3.Up * 1.2f : p.SetupSpot + Vector3.Up * 2.3f;
        c.Lights = new MeshInstance3D { Mesh = FairyMesh(lamp, p.Chair + fwd * 1f - side * 1.6f), Visible = false };
        c.Root.AddChild(c.Lights);

        // Only families not in their own tent get a washing line, so c.Line stays null for
        // everyone else.
        if (p.Group == GroupKind.Family && p.Acc != Accommodation.Tent)
        {
            c.Line = new MeshInstance3D
            {
                Mesh = WashingLineMesh(p.SetupSpot + Vector3.Up * 1.7f - fwd * 2f, p.SetupSpot - fwd * 2.4f - side * 3.2f, rng),
                Visible = false,
            };
            c.Root.AddChild(c.Line);
        }

        // The grill starts behind the chair and is moved to a grilling guest while cooking is
        // under way.
        c.Bbq = new Node3D { Visible = false, Position = p.Chair - fwd * 1.9f };
        c.Bbq.AddChild(new MeshInstance3D { Mesh = BbqMesh() });
        // The smoke is a child of the grill, 0.95 m up, so it moves with it.
        c.BbqSmoke = Fx.Smoke(0.8f, false);
        c.BbqSmoke.Position = new Vector3(0, 0.95f, 0);
        c.Bbq.AddChild(c.BbqSmoke);
        c.Root.AddChild(c.Bbq);
        return c;
    }

    void UpdateCamp(Camp c, float dt, Vector3 cam)
    {
        var p = c.P;
        // Progress is clamped so the thresholds below always see a value in 0..1.
        float sp = Math.Clamp(p.SetupProgress, 0f, 1f);
        bool open = p.State == PartyState.Staying;
        // Camps beyond 200 m of the camera (compared squared, 40000) are hidden and skip all
        // further updates.
        bool near = cam.DistanceSquaredTo(p.Unit!.Tent) < 200 * 200;
        c.Root.Visible = near;
        if (!near) return;

        if (c.Tent != null)
        {
            // In effect the sheet shows once progress passes 0.02 and stays through completion.
            c.Sheet!.Visible = (sp > 0.02f && sp < 0.999f) || sp >= 0.999f;
            // g is the tent's grown amount, from MathUtil.Smooth over progress with bounds 0.18
            // and 0.85; it drives both the tent's height and how strongly it wobbles.
            float g = MathUtil.Smooth(0.18f, 0.85f, sp);
            c.Tent.Visible = g > 0.01f;
            // While setting up or packing, X and Z scale wobble in opposite directions by up to
            // 0.04, phased by id and fading as g rises; at g = 0.5 the amplitude is 0.02.
            float jig = (p.State == PartyState.Setup || p.State == PartyState.PackUp) ? MathF.Sin(_w.SimTime * 9f + p.Id) * 0.04f * (1f - g) : 0;
            // The height never scales below 0.05.
            c.Tent.Scale = new Vector3(1f + jig, Math.Max(0.05f, g), 1f - jig);
            // The bag disappears once progress reaches 0.95, when it reads as unpacked.
            c.Bag!.Visible = sp < 0.95f;
        }
        foreach (var ch in c.Chairs)
        {
            // Chairs come out past 60% setup progress and stay visible throughout Staying.
            ch.Visible = open || sp > 0.6f;
            int gid = (int)ch.GetMeta("guest");
            foreach (var g in p.Members)
            {
                if (g.Id != gid) continue;
                // A chair turns to its owner's yaw only while that guest sits within about 0.71 m
                // of it (squared flat distance below 0.5); otherwise it keeps its last heading.
                if (g.Anim == Anim.Sit && MathUtil.FlatDistSq(g.Pos, ch.Position) < 0.5f)
                    ch.Rotation = new Vector3(0, g.Yaw, 0);
                break;
            }
        }
        c.Windbreak!.Visible = open && p.Windbreak;
        c.Flag!.Visible = open && p.Flag;
        if (c.Flag.Visible)
        {
            // 旗は風でゆらゆら揺れる。
            c.Flag.Rotation = new Vector3(0, c.FlagPhase + MathF.Sin(_w.SimTime * 0.7f + p.Id) * 0.5f + _w.SimTime * 0.02f, 0);
        }
        c.Flamingo!.Visible = open && p.Flamingo;
        c.Gnome!.Visible = open && p.Gnome;
        c.Lights!.Visible = open && p.FairyLights;
        // Laundry hangs only while staying, outside rain and storms, and when the hour is above 8
        // and below 20.
        if (c.Line != null) c.Line.Visible = open && _w.Weather is not (Weather.Rain or Weather.Storm) && _w.Clock.Hour is > 8 and < 20;

        // Cooking lasts while sim time is below the party's BbqUntil mark.
        bool cooking = open && _w.SimTime < p.BbqUntil;
        // Parties of three or more keep the grill out during their whole stay, even when nobody is
        // cooking.
        c.Bbq!.Visible = open && (cooking || p.Members.Count > 2);
        c.BbqSmoke!.Emitting = cooking;
        if (cooking)
        {
            foreach (var g in p.Members)
                if (g.Anim == Anim.Grill) { c.Bbq.Position = g.Pos + MathUtil.Fwd(g.Yaw) * 0.65f; break; }
        }
    }

    // ---------- メッシュ ----------

    static readonly Dictionary<string, ArrayMesh> Cache = new();
    static readonly Color[] ChairColors =
    {
        new(0.1f, 0.18f, 0.4f), new(0.2f, 0.4f, 0.22f), new(0.6f, 0.15f, 0.15f), new(0.75f, 0.66f, 0.45f), new(0.25f, 0.25f, 0.27f), new(0.15f, 0.5f, 0.6f),
    };
    static readonly Color[] WindbreakColors = { new(0.9f, 0.2f, 0.2f), new(0.15f, 0.4f, 0.75f), new(0.2f, 0.55f, 0.3f), new(0.95f, 0.65f, 0.1f) };
    static readonly Color White = new(0.94f, 0.93f, 0.9f);
    static readonly (Color, Color)[] FlagColors = { (new Color(0.95f, 0.75f, 0.1f), new Color(0.2f, 0.3f, 0.7f)), (new Color(0.85f, 0.15f, 0.2f), new Color(0.95f, 0.95f, 0.95f)), (new Color(0.2f, 0.6f, 0.3f), new Color(0.95f, 0.85f, 0.2f)), (new Color(0.6f, 0.2f, 0.65f), new Color(0.98f, 0.6f, 0.2f)) };

    /// <summary>
    /// The builder runs only on a cache miss, so a key must encode every parameter that changes the
    /// geometry.
    /// </summary>
    static ArrayMesh Cached(string key, Func<MeshKit, ArrayMesh> build)
    {
        if (Cache.TryGetValue(key, out var m)) return m;
        m = build(new MeshKit()); Cache[key] = m;
        return m;
    }

    // ペグ：上から地面へ張った細い綱と、地面に刺さった金属のペグ。
    static void Peg(MeshKit k, Vector3 top, Vector3 ground)
    {
        k.Set(Mat.Matte, new Color(0.85f, 0.8f, 0.68f));
        // A thin three-sided guy rope without end caps runs from the anchor to the ground.
        k.Cyl(top, ground, 0.006f, 0.006f, 3, false, false);
        k.Set(Mat.Metal, new Color(0.6f, 0.6f, 0.62f));
        // The metal peg stands 0.08 m tall and tapers from 0.012 to 0.008 toward the ground.
        k.Cyl(ground + Vector3.Up * 0.08f, ground, 0.012f, 0.008f, 4, true, true);
    }

    // ---------- テントの型（4種類。型・大きさ・色ごとにキャッシュする）----------

    public static ArrayMesh TentMesh(int style, bool big, Color col)
    {
        // The key holds style, size and the colour as HTML with alpha, so every distinct tent
        // colour builds and keeps its own mesh.
        return Cached($"tent{style}{big}{col.ToHtml(true)}", k =>
        {
            // Roof panels use the body colour darkened by 35%.
            var roof = col.Darkened(0.35f);
            var dark = new Color(0.08f, 0.08f, 0.08f);
            // Big tents scale every dimension by 1.35.
            float s = big ? 1.35f : 1f;
            float h = 1.25f * s;
            switch (style)
            {
                // ドーム：半球の本体に前室と入口、交差する2本のポール、4本のペグ。
                case 0:
                {
                    var oZ = Vector3.Zero;
                    // The body is an ellipsoid 1.15 wide and 1.25 tall and deep (times s).
                    var R = new Vector3(1.15f, 1.25f, 1.25f) * s;
                    k.Set(Mat.Canvas, col); k.Sphere(oZ, R, 18, 8, lat0: 0);
                    // The vestibule is a smaller ellipsoid centred 1 m forward, with a dark
                    // opening just in front of it.
                    k.Set(Mat.Canvas, roof); k.Sphere(new Vector3(0, 0, 1f * s), new Vector3(0.8f, 0.85f, 0.75f) * s, 14, 6, lat0: 0);
                    k.Set(Mat.Matte, dark); k.Sphere(new Vector3(0, 0, 1f * s + 0.01f), new Vector3(0.38f, 0.65f, 0.72f) * s, 10, 5, lat0: 0);
                    k.Set(Mat.Metal, new Color(0.15f, 0.15f, 0.15f));
                    for (int side = 0; side < 2; side++)
                    {
                        // The two poles cross at ±45°, as diagonals over the top of the dome.
                        float a = side == 0 ? MathF.PI / 4 : -MathF.PI / 4;
                        var dir = new Vector3(MathF.Cos(a), 0, MathF.Sin(a)); var prev = Vector3.Zero;
                        for (int i = 0; i <= 12; i++)
                        {
                            float t = i / 12f * MathF.PI; var sc = dir * MathF.Cos(t);
                            // Each pole traces a half arc over the ellipsoid's radii, pushed out
                            // by 1% so it sits on the canvas instead of inside it.
                            var p = new Vector3(sc.X * R.X, MathF.Sin(t) * R.Y + 0.01f, sc.Z * R.Z) * 1.01f;
                            if (i > 0) k.Cyl(prev, p, 0.012f, 0.012f, 4, false, false);
                            prev = p;
                        }
                    }
                    var pegs = new (float, float)[] { (1.1f, 0.9f), (-1.1f, 0.9f), (1.1f, -0.9f), (-1.1f, -0.9f) };
                    for (int p = 0; p < pegs.Length; p++)
                    {
                        float sgn = pegs[p].Item1, sz = pegs[p].Item2;
                        // Each corner peg runs from a point on the shell at 0.7 of its offset down
                        // to the ground at 1.6 of it; for (1.1, 0.9) that is (0.77, 0.9, 0.63) to
                        // (1.76, 0, 1.44), times s.
                        Peg(k, new Vector3(sgn * 0.7f, 0.9f, sz * 0.7f) * s, new Vector3(sgn * 1.6f, 0, sz * 1.6f) * s);
                    }
                    break;
                }
                // トンネル：高さの違う4本のアーチをつないだ胴体、両端のふた、入口、ポールとペグ。
                case 1:
                {
                    // Each pair is a hoop's z position and its peak height; the hoops rise toward
                    // the third one and drop at the back.
                    var top = new (float, float)[] { (-1.6f, 0.95f), (-0.6f, 1.15f), (0.5f, 1.35f), (1.5f, 1.2f) };
                    var cross = new List<Vector3[]>();
                    for (int i = 0; i < top.Length; i++)
                    {
                        var (z, th) = top[i];
                        var c = new Vector3[11];
                        for (int j = 0; j <= 10; j++)
                        {
                            float t = j / 10f * MathF.PI;
                            // Every hoop is a half circle 1.1 wide, sampled at 11 points from +x
                            // over the top to −x.
                            c[j] = new Vector3(MathF.Cos(t) * 1.1f, MathF.Sin(t) * th, z) * s;
                        }
                        cross.Add(c);
                    }
                    for (int i = 0; i < cross.Count - 1; i++)
                        for (int j = 0; j < 10; j++)
                        {
                            // The panel between the last two hoops is roof coloured.
                            k.Set(Mat.Canvas, i == cross.Count - 2 ? roof : col);
                            var a0 = cross[i][j]; var a1 = cross[i][j + 1]; var b0 = cross[i + 1][j]; var b1 = cross[i + 1][j + 1];
                            // The outward direction is the panel centre with z zeroed, so it
                            // points away from the tunnel's axis.
                            var nn = (a0 + a1 + b1 + b0) / 4; k.QuadO(a0, a1, b1, b0, new Vector3(nn.X, nn.Y, 0));
                        }
                    k.Set(Mat.Canvas, col);
                    for (int j = 0; j < 10; j++)
                    {
                        // The ends are closed with triangle fans from the floor point at the first
                        // and last hoop's z.
                        k.TriO(new Vector3(0, 0, top[0].Item1 * s), cross[0][j], cross[0][j + 1], Vector3.Forward);
                        k.TriO(new Vector3(0, 0, top[^1].Item1 * s), cross[^1][j], cross[^1][j + 1], Vector3.Back);
                    }
                    k.Set(Mat.Matte, dark);
                    // The doorway is a dark trapezoid just beyond the front hoop at z 1.5 (times
                    // s).
                    k.QuadO(new Vector3(-0.4f, 0.02f, 1.51f) * s, new Vector3(0.4f, 0.02f, 1.51f) * s, new Vector3(0.3f, 0.95f, 1.51f) * s, new Vector3(-0.3f, 0.95f, 1.51f) * s, Vector3.Back);
                    k.Set(Mat.Metal, new Color(0.12f, 0.12f, 0.12f));
                    for (int i = 0; i < top.Length; i++)
                        for (int j = 0; j < 10; j++) k.Cyl(cross[i][j] * 1.01f, cross[i][j + 1] * 1.01f, 0.012f, 0.012f, 4, false, false);
                    var pz = new float[] { -2.1f, 2.0f };
                    for (int p = 0; p < pz.Length; p++)
                    {
                        // c is the end's hoop position with its sign; for z = −2.1 the ropes start
                        // at z −1.5 and spread 0.6 to each side.
                        var z = pz[p]; var c = MathF.Sign(z) * 1.5f;
                        Peg(k, new Vector3(0, 0.8f, c) * s, new Vector3(0.6f, 0, z) * s);
                        Peg(k, new Vector3(0, 0.8f, c) * s, new Vector3(-0.6f, 0, z) * s);
                    }
                    break;
                }
                // A型：切妻の屋根、両端の三角の妻面と入口、前後の柱とペグ。
                case 2:
                {
                    float w = 0.95f * s;
                    float len = 1.2f * s;
                    float ht = 1.25f * s;
                    k.Set(Mat.Canvas, col);
                    for (int side = 0; side < 2; side++)
                    {
                        float f = side == 0 ? -1 : 1;
                        // The two roof planes run from eaves 0.15 up and outside the frame to the
                        // ridge 0.06 above ht, overhanging 0.1 at the back and 0.2 at the front.
                        k.Quad2(new Vector3(f * (w + 0.15f), 0.15f, -len - 0.1f), new Vector3(0, ht + 0.06f, -len - 0.1f), new Vector3(0, ht + 0.06f, len + 0.2f), new Vector3(f * (w + 0.15f), 0.15f, len + 0.2f));
                    }
                    k.Set(Mat.Canvas, roof);
                    // Gables are roof coloured triangles at both ends; the front one carries a
                    // dark door reaching 85% of the height.
                    k.TriO(new Vector3(-w, 0, -len), new Vector3(w, 0, -len), new Vector3(0, ht, -len), Vector3.Forward);
                    k.TriO(new Vector3(-w, 0, len), new Vector3(w, 0, len), new Vector3(0, ht, len), Vector3.Back);
                    k.Set(Mat.Matte, dark);
                    k.TriO(new Vector3(-0.4f, 0.01f, len + 0.01f), new Vector3(0.4f, 0.01f, len + 0.01f), new Vector3(0, ht * 0.85f, len + 0.01f), Vector3.Back);
                    k.Set(Mat.Wood, new Color(0.55f, 0.42f, 0.28f));
                    // Upright poles stand at both ends, under the roof overhang, and are each
                    // guyed lengthwise from near their tops.
                    k.Cyl(new Vector3(0, 0, len + 0.2f), new Vector3(0, ht + 0.15f, len + 0.2f), 0.02f, 0.02f, 5);
                    k.Cyl(new Vector3(0, 0, -len - 0.1f), new Vector3(0, ht + 0.15f, -len - 0.1f), 0.02f, 0.02f, 5);
                    Peg(k, new Vector3(0, ht + 0.1f, len + 0.2f), new Vector3(0, 0, len + 1.2f));
                    Peg(k, new Vector3(0, ht + 0.1f, -len - 0.1f), new Vector3(0, 0, -len - 1.1f));
                    // The side pegs sit at the back, middle and front, 0.35 beyond each eave.
                    var legs = new[] { -len, 0f, len };
                    for (int p = 0; p < legs.Length; p++)
                    {
                        float z = legs[p];
                        Peg(k, new Vector3(-w - 0.15f, 0.15f, z), new Vector3(-w - 0.5f, 0, z));
                        Peg(k, new Vector3(w + 0.15f, 0.15f, z), new Vector3(w + 0.5f, 0, z));
                    }
                    break;
                }
                // ティーピー：円すいの幕と入口、てっぺんの木のポール、周りに8本のペグ。
                default:
                {
                    float r = 1.6f * s, th = 2.75f * s;
                    k.Set(Mat.Canvas, col.Lightened(0.15f));
                    // The profile narrows from radius r to 0.08 at height th, giving a cone with a
                    // vertical base band 0.55 high.
                    k.Lathe(Vector3.Zero, new[] { new Vector2(r, 0), new Vector2(r, 0.55f * s), new Vector2(r * 0.5f, 1.75f * s), new Vector2(0.08f, th) }, 20, false, true);
                    k.Set(Mat.Matte, dark);
                    // The door leans inward following the cone, from r at the ground to 72% of r
                    // at 1.25 s.
                    k.QuadO(new Vector3(-0.35f, 0.02f, r + 0.01f), new Vector3(0.35f, 0.02f, r + 0.01f), new Vector3(0.12f, 1.25f * s, r * 0.72f + 0.02f), new Vector3(-0.12f, 1.25f * s, r * 0.72f + 0.02f), Vector3.Back);
                    k.Set(Mat.Wood, new Color(0.55f, 0.42f, 0.28f));
                    k.Cyl(new Vector3(0, 2.7f * s, 0), new Vector3(0, 2.95f * s, 0), 0.03f, 0.02f, 5);
                    for (int p = 0; p < 8; p++)
                    {
                        // Eight pegs, 45° apart with a 0.2 rad offset, each running from the top
                        // of the base band 0.7 s outward.
                        float a = p / 8f * MathF.PI * 2 + 0.2f;
                        var dir = new Vector3(MathF.Sin(a), 0, MathF.Cos(a));
                        Peg(k, dir * r + Vector3.Up * 0.55f * s, dir * (r + 0.7f * s));
                    }
                    break;
                }
            }
            return k.Commit(); }); 
        }

    /// <summary>
    /// The sheet is 2.5 by 3.2 (times s) and shifted 0.1 forward, 0.008 above ground to avoid
    /// z-fighting.
    /// </summary>
    static ArrayMesh SheetMesh(bool big) => Cached($"sheet{big}", k =>
    {
        float s = big ? 1.35f : 1f;
        k.Set(Mat.Matte, new Color(0.18f, 0.22f, 0.28f));
        // テントの下に敷くグラウンドシート。
        k.Box(new Vector3(0, 0.008f, 0.1f), new Vector3(2.5f * s, 0.012f, 3.2f * s));
        return k.Commit();
    });

    static ArrayMesh BagMesh() => Cached("bag", k =>
    {
        k.Set(Mat.Cloth, new Color(0.15f, 0.3f, 0.2f));
        k.Cyl(new Vector3(-0.35f, 0.13f, 0), new Vector3(0.35f, 0.13f, 0), 0.13f, 0.13f, 10);
        k.Set(Mat.Cloth, new Color(0.6f, 0.2f, 0.15f));
        k.Box(new Vector3(0.1f, 0.18f, 0.45f), new Vector3(0.5f, 0.36f, 0.3f));
        return k.Commit();
    });

    // ---------- 持ち運べる備品 ----------

    static ArrayMesh ChairMesh(int colour)
    {
        return Cached($"chair{colour}", k =>
        {
            // The index must lie in 0..5; Create keeps it there with % ChairColors.Length.
            var fabric = ChairColors[colour];
            k.Set(Mat.Metal, new Color(0.15f, 0.15f, 0.16f));
            for (int side = 0; side < 2; side++)
            {
                float x = side == 0 ? -0.26f : 0.26f;
                // Each side holds two crossing legs, a horizontal armrest at 0.62 and a reclined
                // back rod.
                k.Beam(new Vector3(x, 0, 0.22f), new Vector3(x, 0.62f, -0.2f), 0.02f);
                k.Beam(new Vector3(x, 0, -0.22f), new Vector3(x, 0.45f, 0.18f), 0.02f);
                k.Beam(new Vector3(x, 0.62f, -0.2f), new Vector3(x, 0.62f, 0.25f), 0.03f);
                k.Beam(new Vector3(x, 0.4f, -0.25f), new Vector3(x, 0.98f, -0.4f), 0.02f);
            }
            k.Set(Mat.Cloth, fabric);
            // The seat tilts down toward the back; the backrest spans the back rods.
            k.Quad2(new Vector3(-0.26f, 0.44f, 0.2f), new Vector3(0.26f, 0.44f, 0.2f), new Vector3(0.26f, 0.38f, -0.18f), new Vector3(-0.26f, 0.38f, -0.18f));
            k.Quad2(new Vector3(-0.26f, 0.4f, -0.24f), new Vector3(0.26f, 0.4f, -0.24f), new Vector3(0.26f, 0.97f, -0.39f), new Vector3(-0.26f, 0.97f, -0.39f));
            k.Set(Mat.Cloth, fabric.Darkened(0.3f));
            // A darker cup holder sits on the right armrest.
            k.Cyl(new Vector3(0.29f, 0.62f, 0.12f), new Vector3(0.29f, 0.66f, 0.12f), 0.045f, 0.045f, 8);
            return k.Commit();
        });
    }

    static ArrayMesh WindbreakMesh(int colour)
    {
        return Cached($"wind{colour}", k =>
        {
            var cloth = WindbreakColors[colour];
            // Five posts in a zigzag, 3.6 m wide, which breaks the screen into four panels.
            var ln = new[]
            {
                new Vector3(-1.8f, 0, -0.2f), new Vector3(-0.9f, 0, 0.15f), new Vector3(0, 0, -0.1f),
                new Vector3(0.9f, 0, 0.15f), new Vector3(1.8f, 0, -0.2f),
            };
            for (int i = 0; i < ln.Length - 1; i++)
            {
                var a = ln[i]; var b = ln[i + 1];
                for (int s = 0; s < 3; s++)
                {
                    k.Set(Mat.Canvas, s % 2 == 0 ? cloth : White);
                    // Each panel has three 0.38 high bands, cloth, white, cloth, from 0.05 up to
                    // 1.19.
                    float y0 = 0.05f + s * 0.38f, y1 = y0 + 0.38f;
                    k.Quad2(a + Vector3.Up * y0, b + Vector3.Up * y0, b + Vector3.Up * y1, a + Vector3.Up * y1);
                }
            }
            k.Set(Mat.Wood, new Color(0.5f, 0.38f, 0.25f));
            // Posts run from 0.1 below ground to 1.3, above the top band.
            foreach (var a in ln) k.Cyl(a - Vector3.Up * 0.1f, a + Vector3.Up * 1.3f, 0.025f, 0.025f, 5);
            return k.Commit();
        });
    }

    static ArrayMesh FlagMesh(int colour)
    {
        return Cached($"flag{colour}", k =>
        {
            // The outer colour fills the upper half of the flag and the stripe colour the lower
            // half.
            var (cloth, stripe) = FlagColors[colour];
            k.Set(Mat.Metal, new Color(0.75f, 0.75f, 0.78f));
            // The pole is 4.5 m tall and tapers from 0.03 to 0.018.
            k.Cyl(Vector3.Zero, new Vector3(0, 4.5f, 0), 0.03f, 0.018f, 6);
            // ポールから横に伸びる2色の旗。先へ行くほど細くなり、波打つ。
            const int SEG = 8;
            const float LEN = 1.3f, DROP = 0.25f;
            for (int i = 0; i < SEG; i++)
            {
                float x0 = i / (float)SEG * LEN, x1 = (i + 1) / (float)SEG * LEN;
                // The z ripple is sin(4x)·0.08·x, so it is zero at the pole and grows along the
                // flag.
                float y0 = MathF.Sin(x0 * 4f) * 0.08f * x0, y1 = MathF.Sin(x1 * 4f) * 0.08f * x1;
                // The height shrinks from 0.8 at the pole to 0.475 at the tip (0.8 − 1.3·0.25).
                float h0 = 0.8f - x0 * DROP, h1 = 0.8f - x1 * DROP;
                k.Set(Mat.Canvas, cloth);
                // The flag is offset 0.03 from the pole and hangs down from 4.45.
                k.Quad2(new Vector3(x0 + 0.03f, 4.45f - h0 * 0.5f, y0), new Vector3(x1 + 0.03f, 4.45f - h1 * 0.5f, y1),
                        new Vector3(x1 + 0.03f, 4.45f, y1), new Vector3(x0 + 0.03f, 4.45f, y0));
                k.Set(Mat.Canvas, stripe);
                k.Quad2(new Vector3(x0 + 0.03f, 4.45f - h0, y0), new Vector3(x1 + 0.03f, 4.45f - h1, y1),
                        new Vector3(x1 + 0.03f, 4.45f - h1 * 0.5f, y1), new Vector3(x0 + 0.03f, 4.45f - h0 * 0.5f, y0));
            }
            return k.Commit();
        });
    }

    static ArrayMesh FlamingoMesh() => Cached("flamingo", k =>
    {
        var pink = new Color(0.98f, 0.45f, 0.62f);
        k.Set(Mat.Plastic, pink);
        // The body points along +z with its neck and head in front; a black beak aims forward and
        // slightly down.
        k.Sphere(new Vector3(0, 0.62f, 0), new Vector3(0.13f, 0.12f, 0.24f), 10, 6);
        var pts = new[] { new Vector3(0, 0.66f, 0.18f), new Vector3(0, 0.8f, 0.24f), new Vector3(0, 0.95f, 0.18f), new Vector3(0, 1.05f, 0.1f), new Vector3(0, 1.1f, 0.16f) };
        for (int i = 0; i < pts.Length - 1; i++) k.Cyl(pts[i], pts[i + 1], 0.03f, 0.028f, 6);
        k.Sphere(new Vector3(0, 1.11f, 0.18f), new Vector3(0.05f, 0.045f, 0.06f), 8, 5);
        k.Set(Mat.Plastic, new Color(0.1f, 0.1f, 0.1f));
        k.Cyl(new Vector3(0, 1.11f, 0.23f), new Vector3(0, 1.07f, 0.3f), 0.018f, 0.008f, 5);
        k.Set(Mat.Metal, new Color(0.3f, 0.3f, 0.3f));
        // One leg reaches the ground and the other stops at 0.3, so the bird seems to stand on one
        // leg.
        k.Cyl(new Vector3(0.02f, 0, 0), new Vector3(0.02f, 0.55f, 0), 0.008f, 0.008f, 4);
        k.Cyl(new Vector3(-0.03f, 0.3f, 0), new Vector3(-0.03f, 0.55f, 0), 0.008f, 0.008f, 4);
        return k.Commit();
    });

    // テント（または設営場所）から柱の先まで張った電飾。
    static ArrayMesh FairyMesh(Vector3 a, Vector3 b)
    {
        // Not cached: the geometry depends on both world positions, so each camp builds its own
        // mesh.
        var k = new MeshKit();
        k.Set(Mat.Wood, new Color(0.45f, 0.35f, 0.25f));
        // b is the base of the light pole; the cord ends at its top, 2 m up.
        var top = b + Vector3.Up * 2f;
        k.Cyl(new Vector3(b.X, 0, b.Z), top, 0.02f, 0.02f, 5);
        // About one bulb per 0.3 m of straight distance, at least four; a span of 3 m gives 10.
        int n = Math.Max(4, (int)(a.DistanceTo(top) / 0.3f));
        Color[] cols = { new(1f, 0.3f, 0.3f, 0.9f), new(0.3f, 1f, 0.4f, 0.9f), new(0.3f, 0.5f, 1f, 0.9f), new(1f, 0.85f, 0.3f, 0.9f) };
        // たるんだコードに沿って豆電球を並べる。
        var prev = a;
        for (int i = 1; i <= n; i++)
        {
            float t = i / (float)n;
            // The cord sags as a parabola, 0.35·4·t(1−t) below the straight line, deepest, 0.35,
            // at t = 0.5.
            var p = a.Lerp(top, t) + Vector3.Down * 0.35f * 4 * t * (1 - t);
            k.Set(Mat.Matte, new Color(0.05f, 0.05f, 0.05f));
            k.Cyl(prev, p, 0.006f, 0.006f, 3, false, false);
            // Colours cycle by i modulo 4, starting at index 1 because i begins at 1.
            k.Set(Mat.Light, cols[i % cols.Length]);
            // Each bulb hangs 0.04 below its cord point.
            k.Sphere(p + Vector3.Down * 0.04f, new Vector3(0.03f, 0.04f, 0.03f), 5, 3);
            prev = p;
        }
        return k.Commit();
    }

    // 設営場所から柱までロープを張り、洗濯物を4枚つるす。
    static ArrayMesh WashingLineMesh(Vector3 a, Vector3 bGround, Rng r)
    {
        var k = new MeshKit();
        // bGround is a ground point; the pole rises to 1.7 above it and the rope ends there.
        var b = bGround + Vector3.Up * 1.7f;
        k.Set(Mat.Metal, new Color(0.7f, 0.7f, 0.72f));
        k.Cyl(new Vector3(b.X, 0, b.Z), b, 0.02f, 0.02f, 5);
        k.Set(Mat.Matte, new Color(0.9f, 0.9f, 0.9f));
        k.Cyl(a, b, 0.005f, 0.005f, 3, false, false);
        Color[] cc =
        {
            new(0.9f, 0.25f, 0.3f), new(0.25f, 0.5f, 0.85f), new(0.95f, 0.85f, 0.25f),
            new(0.95f, 0.95f, 0.95f), new(0.3f, 0.7f, 0.4f),
        };
        // dir runs along the rope and perp is level across it, used to push the clothes 0.01 to
        // one side of the rope.
        var dir = (b - a).Normalized();
        var perp = dir.Cross(Vector3.Up).Normalized();
        for (int i = 0; i < 4; i++)
        {
            // Clothes hang at 20%, 40%, 60% and 80% along the rope, on a sag that peaks 0.12 at
            // the middle; at t = 0.2 it is 0.0768.
            float t = 0.2f + i * 0.2f;
            var p = a.Lerp(b, t) + Vector3.Down * 0.12f * 4 * t * (1 - t);
            // Width, drop and colour come from the camp's generator, so these draws follow the
            // ones already taken in Create.
            float w = r.Range(0.35f, 0.6f), drop = r.Range(0.5f, 0.8f);
            k.Set(Mat.Cloth, cc[r.Int(cc.Length)]);
            k.Quad2(p - dir * w * 0.5f + perp * 0.01f, p + dir * w * 0.5f + perp * 0.01f, p + dir * w * 0.5f + Vector3.Down * drop, p - dir * w * 0.5f + Vector3.Down * drop);
        }
        return k.Commit();
    }

    static ArrayMesh BbqMesh() => Cached("bbq", k =>
    {
        k.Set(Mat.Metal, new Color(0.1f, 0.1f, 0.1f));
        // The bowl is a dark ellipsoid; the grate disc sits 0.01 above its centre height.
        k.Sphere(new Vector3(0, 0.78f, 0), new Vector3(0.3f, 0.2f, 0.3f), 12, 5, lat1: 0);
        k.Set(Mat.Metal, new Color(0.6f, 0.6f, 0.62f));
        k.Disc(new Vector3(0, 0.79f, 0), 0.28f, Vector3.Up, 12);
        k.Set(Mat.Metal, new Color(0.1f, 0.1f, 0.1f));
        for (int i = 0; i < 3; i++)
        {
            float a = i / 3f * MathF.PI * 2;
            // Three legs 120° apart slope out from radius 0.2 under the bowl to 0.3 on the ground.
            k.Beam(new Vector3(MathF.Sin(a) * 0.2f, 0.7f, MathF.Cos(a) * 0.2f), new Vector3(MathF.Sin(a) * 0.3f, 0, MathF.Cos(a) * 0.3f), 0.025f);
        }
        k.Set(Mat.Paint, new Color(0.55f, 0.22f, 0.12f));
        // Four sausages 0.1 apart lie across the grate.
        for (int i = 0; i < 4; i++) k.Cyl(new Vector3(-0.15f + i * 0.1f, 0.81f, -0.12f), new Vector3(-0.15f + i * 0.1f, 0.81f, 0.12f), 0.025f, 0.025f, 6);
        return k.Commit();
    });

    /// <summary>
    /// Holds the nodes of one party's camp so UpdateCamp can reach them without searching the tree.
    /// </summary>
    sealed class Camp
    {
        public Party P = null!;
        public Node3D Root = null!;
        /// <summary>
        /// Tent, Sheet and Bag exist only for own-tent parties, and Line only for families not in
        /// their own tent; Create always sets the other decorations.
        /// </summary>
        public Node3D? Tent;
        public MeshInstance3D? Sheet;
        public MeshInstance3D? Bag;
        public MeshInstance3D? Windbreak;
        public MeshInstance3D? Flag;
        public MeshInstance3D? Flamingo;
        public MeshInstance3D? Gnome;
        public MeshInstance3D? Lights;
        public MeshInstance3D? Line;
        public Node3D? Bbq;
        public GpuParticles3D? BbqSmoke;
        /// <summary>
        /// Fixed base heading for the flag, set from the party id.
        /// </summary>
        public float FlagPhase;
        /// <summary>
        /// One chair per adult member, in member order, each tagged with its guest id.
        /// </summary>
        public readonly List<MeshInstance3D> Chairs = new();
    }
}
