/*
 * Builds and keeps the world's ad boards. _Ready builds the roadside, poster and racetrack boards
 * once from the World's map data. _Process runs on a half-second timer: it hides roadside boards
 * over underground cells, adds boards to bus and cinema views that have appeared, and drops
 * entries whose nodes are gone. Every board passes through Sign, which parents it and records it
 * in _signs, the list that Pick scans for the board nearest along a ray. Each roadside board also
 * keeps its covered 3m column span, so the tunnel check reads grid cells without recomputing
 * positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Godot;
using CampingManager.Ads;
using CampingManager.Sim;

namespace CampingManager.View;

/// <summary>The world's advertising boards.
///
/// The fixed boards are built once: along the roadside verge, at the bus
/// stop, and beside each racetrack. Twice a second the layer does three
/// things. It puts boards on new buses and cinemas. It hides roadside boards
/// that stand over something underground. It forgets boards that were freed.
/// Each board is an <see cref="AdSurface"/> on an <see cref="AdSlot"/>, and
/// the fixed boards carry one of the made-up ads below as their own.
/// <list type="number">
/// <item>Buses get two boards, one on each side of the body.</item>
/// <item>Roadside boards are moved in 3m steps from their wanted spot to the
/// place with the fewest trees behind them. They are skipped when no such
/// place is on the map.</item>
/// <item>Roadside boards hide while something is underneath them.</item>
/// <item>The bus stop gets one lit poster.</item>
/// </list></summary>
public sealed partial class AdLayer : Node3D
{
    // Roadside boards: width, height, and height of the board's lower edge.
    private const float BoardW = 13.6f, BoardH = 3.5051546f, BoardFoot = 2.3f;

    private readonly Game _g;
    private readonly World _w;
    private readonly List<AdSurface> _signs = [];
    /// <summary>
    /// Each roadside board's root with the first and last 3m map column its board spans. Roadside
    /// fills it and ClearTunnels reads it.
    /// </summary>
    private readonly List<(Node3D Root, int Col0, int Col1)> _roadside = [];
    /// <summary>
    /// Keyed by vehicle so each bus gets its pair of boards only once; pruning tests only the first
    /// board of the pair.
    /// </summary>
    private readonly Dictionary<Vehicle, AdSurface[]> _buses = [];
    private readonly Dictionary<Structure, AdSurface> _screens = [];
    /// <summary>
    /// All bus boards share this one slot. Roadside, poster and cinema boards each get their own,
    /// and each racetrack's boards share one.
    /// </summary>
    private readonly AdSlot _bus = new(AdPlace.Bus);
    /// <summary>
    /// Countdown in seconds; it starts at zero, so the first _Process runs the checks at once.
    /// </summary>
    private float _tick;

    private static readonly Color Cream = new(1f, 0.96f, 0.86f);
    private static readonly Color Ink = new(0.14f, 0.12f, 0.1f);

    private static readonly MadeUpAd[] RoadsideAds =
    [
        new("LAST PEG STANDING", "Tent pegs by the bucket. You will bend them all.", new Color(0.16f, 0.32f, 0.24f), Cream),
        new("GOOSE INSURANCE", "It isn't if. It's when.", new Color(0.93f, 0.78f, 0.3f), Ink),
        new("DRY SOCKS, NEXT EXIT", "Some of them even match.", new Color(0.2f, 0.36f, 0.55f), Cream),
        new("THE SAUSAGE BLIMP", "Sixty metres of sausage. Look up.", new Color(0.72f, 0.24f, 0.16f), Cream),
        new("FOLDING CHAIRS", "Nine out of ten unfold.", new Color(0.88f, 0.48f, 0.22f), Cream),
        new("THIS SIGN IS FREE", "It has been since spring.", new Color(0.9f, 0.87f, 0.78f), Ink),
    ];

    /// <summary>
    /// The length of this list also caps how many boards one racetrack gets.
    /// </summary>
    private static readonly MadeUpAd[] TrackAds =
    [
        new("TURN LEFT. REPEAT.", null, new Color(0.93f, 0.78f, 0.3f), Ink),
        new("ROUND TYRES: STILL THE BEST SHAPE", null, new Color(0.16f, 0.17f, 0.2f), Cream),
        new("EARPLUGS! I SAID EARPLUGS!", null, new Color(0.72f, 0.24f, 0.16f), Cream),
    ];

    private static readonly MadeUpAd[] ShelterAds =
    [
        new("MISSING:\nONE GNOME", "Answers to nobody.\nLast seen\nwatching you.", new Color(0.9f, 0.87f, 0.78f), Ink),
        new("THE BUS\nIS ON\nITS WAY", "So is winter.", new Color(0.2f, 0.36f, 0.55f), Cream),
    ];

    public AdLayer(Game g)
    {
        _g = g; _w = g.W;
        Name = "AdSigns";
    }

    public IReadOnlyList<AdSurface> Signs => _signs;

    /// <summary>
    /// The fixed boards are built once, when the node enters the tree; bus and cinema boards wait
    /// for _Process.
    /// </summary>
    public override void _Ready()
    {
        Roadside();
        Shelter();
        foreach (var f in _w.Features)
            if (f.Kind == FeatureKind.Racetrack) Track(f);
    }

    // ------------------------------------------------------------------

    private AdSurface Sign(AdSlot slot, float w, float h, MadeUpAd? own, Node3D parent)
    {
        // Recording the board in _signs is what makes it pickable and subject to pruning.
        var s = new AdSurface(_g, slot, w, h, own);
        parent.AddChild(s);
        _signs.Add(s);
        return s;
    }

    /// <summary>
    /// Offsets the index by the map id's length, so a given map always shows the same ads. With an
    /// id of length 7 and six roadside ads, board 0 gets index 1 and board 1 gets index 2.
    /// </summary>
    private MadeUpAd Own(MadeUpAd[] list, int n) => list[(_w.Map.Id.Length + n) % list.Length];

    private void Roadside()
    {
        var z = _w.VergeZ - 0.6f;                 // beside the road
        float x = _w.EntranceLaneX;
        int i = 0;
        // Offsets alternate left and right of the entrance lane. Skipped spots don't advance i, so
        // names and ads stay consecutive over the boards actually built.
        foreach (float o in (float[])[-42, 52, -150, 160, -258, 268])
        {
            if (ClearOfTrees(x + o) is not float cx) continue;

            var p = new Node3D { Position = new Vector3(cx, 0, z), Name = $"Billboard{i}" };
            var wood = new MeshKit();
            wood.Set(Mat.Wood, new Color(0.36f, 0.27f, 0.19f));
            // Three posts sit at -36%, 0 and +36% of the board width, each with a raked back strut
            // starting 0.8m behind it.
            foreach (float px in (float[])[-0.36f, 0, 0.36f])
            {
                wood.Beam(new Vector3(px * BoardW, 0, 0), new Vector3(px * BoardW, 2.6f, 0), 0.24f);
                wood.Beam(new Vector3(px * BoardW, 0, -0.8f), new Vector3(px * BoardW, BoardFoot + BoardH * 0.6f, -0.45f), 0.14f);
            }
            // Tilts back 14 degrees about x and centres at BoardFoot + BoardH/2, about 4.05m. The
            // frame box is drawn under this transform, and the sign gets the same one so its face
            // lines up with the frame.
            var aim = new Transform3D(new Basis(Vector3.Right, -Mathf.DegToRad(14)),
                                      new Vector3(0, BoardFoot + BoardH / 2f, 0));
            wood.Push(aim);
            wood.Set(Mat.Wood, new Color(0.5f, 0.38f, 0.26f));
            wood.Box(new Vector3(0, 0, -0.08f), new Vector3(BoardW + 0.36f, BoardH + 0.36f, 0.14f), true);
            wood.Pop();
            p.AddChild(new MeshInstance3D { Mesh = wood.Commit() });

            var s = Sign(new AdSlot(AdPlace.Roadside), BoardW, BoardH, Own(RoadsideAds, i++), p);
            s.Transform = aim;
            AddChild(p);
            // Column span of the board's width: cx = 100 gives (93.2/3) → 31 and (106.8/3) → 35,
            // so columns 31 to 35.
            _roadside.Add((p, (int)((cx - BoardW / 2) / 3), (int)((cx + BoardW / 2) / 3)));
        }
    }

    /// <returns>An x near the wanted one, tried outward in 3m steps (the wanted
    /// spot first), with the fewest trees in the verge rows behind the board;
    /// null when no tried spot lies on the map.</returns>
    private float? ClearOfTrees(float wanted)
    {
        float? spot = null;
        // Tries up to 21 spots and stops early at the first spot with no trees. Because the
        // comparison is strict, a tie keeps the earlier, nearer spot.
        for (int fewest = int.MaxValue, k = 0; k <= 20 && fewest > 0; k++)
        {
            // Step order: k = 0, 1, 2, 3, 4 gives offsets 0, +3, -3, +6, -6. For wanted = 100 that
            // is 100, 103, 97, 106, 94, ending at 70 when k = 20.
            float x = wanted + (k % 2 == 0 ? -k / 2 : (k + 1) / 2) * 3f;
            if (x < 9.8f || x > _w.WorldWidth - 6.8f - 3f) continue;      // too near the map's edges
            int trees = 0;
            // The ±6.8 is half the board width, so the columns counted are those under the board,
            // in the verge row and the row before it.
            for (int col = (int)(x - 6.8f) / 3; col <= (int)(x + 6.8f) / 3; col++)
                for (int row = _w.VergeRow - 1; row <= _w.VergeRow; row++)
                    if (_w.InBounds(col, row) && _w.Tree[_w.Idx(col, row)] != 0) trees++;
            if (trees < fewest) { fewest = trees; spot = x; }
        }
        return spot;
    }

    private void ClearTunnels()
    {
        foreach (var (p, c0, c1) in _roadside)
        {
            bool clear = true;
            // A board counts as clear only if no column in its span has anything underground in
            // either verge row. Columns off the map count as clear.
            for (int col = c0; col <= c1 && clear; col++)
                clear = !_w.InBounds(col, _w.VergeRow) || (_w.Under[_w.Idx(col, _w.VergeRow)] == 0 && _w.Under[_w.Idx(col, _w.VergeRow - 1)] == 0);
            p.Visible = clear;
        }
    }

    private void Shelter()
    {
        // The poster beside the bus stop.
        var p = new Node3D { Position = new Vector3(_w.BusStopWait.X - 3.4f, 0, _w.VergeZ - 1.1f), Name = "Poster" };
        var kit = new MeshKit();
        kit.Set(Mat.Metal, new Color(0.25f, 0.3f, 0.35f));
        kit.Box(new Vector3(0, 0.15f, 0), new Vector3(0.9f, 0.3f, 0.34f), false);
        // The frame panel is 0.18 deep, so its front face is at z 0.09; the poster at 0.10 sits
        // just in front of it, and 1.35×2.7 leaves a border inside the 1.51×2.86 frame.
        kit.Box(new Vector3(0, 1.73f, 0), new Vector3(1.51f, 2.86f, 0.18f), true);
        p.AddChild(new MeshInstance3D { Mesh = kit.Commit() });
        var s = Sign(new AdSlot(AdPlace.Shelter), 1.35f, 2.7f, Own(ShelterAds, 0), p);
        s.Position = new Vector3(0, 1.73f, 0.10f);
        s.Glow = 0.15f;
        AddChild(p);
    }

    private void Track(Feature f)
    {
        var loop = f.Loop;
        int n = loop.Count;
        // The straightness window below reads eight neighbouring points (k from -3 to 4), so
        // shorter loops get no boards.
        if (n < 8) return;
        var centre = Vector3.Zero;
        foreach (var q in loop) centre += q;
        centre /= n;
        var cand = new List<(float Run, Vector3 Pos, float Yaw)>();
        for (int i = 0; i < n; i++)
        {
            var a = loop[i]; var b = loop[(i + 1) % n];
            var along = (b - a).Normalized();
            // This is the segment direction turned 90° about y. The check below flips it when it
            // points toward the mean of the loop's points.
            var outw = new Vector3(along.Z, 0, -along.X);    // points away from the loop's centre
            var mid = (a + b) * 0.5f;
            if (outw.Dot(mid - centre) < 0) outw = -outw;
            if (outw.Z > -0.55f) continue;                   // only stretches whose outside faces -Z
            // How far the nearby points stray sideways from this segment:
            // the straighter the stretch, the smaller.
            float run = 0;
            for (int k = -3; k <= 4; k++)
            {
                // The double modulo wraps negative indices: i = 0, k = -3 reads point n-3.
                var d = loop[((i + k) % n + n) % n] - mid;
                // Only points within 5.85m along the segment count; that is the board's 4.85m
                // half-width plus 1m.
                if (MathF.Abs(d.Dot(along)) <= 5.85f) run = MathF.Max(run, MathF.Abs(d.Dot(outw)));
            }
            var pos = mid + outw * 5.15f;
            // The yaw turns the board's local +Z to -outw, so the face looks back across the track
            // from 5.15m outside the segment midpoint.
            cand.Add((run, pos, MathF.Atan2(-outw.X, -outw.Z)));
        }
        cand.Sort((a, b) => a.Run.CompareTo(b.Run));
        // Straightest stretches first, boards at least 30m apart, one per track ad.
        var slot = new AdSlot(AdPlace.Track);
        var used = new List<Vector3>();
        foreach (var (_, pos, yaw) in cand)
        {
            if (used.Count == TrackAds.Length) break;
            // Candidates closer than 30m to a placed board are skipped, so the order of
            // straightness alone does not decide placement.
            if (used.Exists(t => t.DistanceTo(pos) < 30)) continue;
            var p = new Node3D { Position = pos, Rotation = new Vector3(0, yaw, 0), Name = $"TrackBoard{used.Count}" };
            var kit = new MeshKit();
            kit.Set(Mat.Metal, new Color(0.3f, 0.31f, 0.33f));
            // The frame is 0.06m larger than the board on each side, and the board's lower edge
            // sits 0.4m above the ground.
            kit.Box(new Vector3(0, 0.4f + 1.1991758f / 2, -0.06f), new Vector3(9.7f + 0.12f, 1.1991758f + 0.12f, 0.08f), false);
            foreach (float t in (float[])[-0.42f, -0.14f, 0.14f, 0.42f])
                kit.Beam(new Vector3(t * 9.7f, 0, -0.12f), new Vector3(t * 9.7f, 1.1991758f + 0.4f, -0.12f), 0.08f);
            p.AddChild(new MeshInstance3D { Mesh = kit.Commit() });
            var s = Sign(slot, 9.7f, 1.1991758f, Own(TrackAds, used.Count), p);
            s.Position = new Vector3(0, 0.4f + 1.1991758f / 2, -0.01f);
            AddChild(p);
            used.Add(pos);
        }
    }

    // ------------------------------------------------------------------

    public override void _Process(double delta)
    {
        // A long frame still runs the checks only once, and the timer restarts at 0.5s rather than
        // carrying over the overshoot.
        if ((_tick -= (float)delta) > 0) return;
        _tick = 0.5f;

        ClearTunnels();

        // Buses: one board on each side.
        foreach (var v in _w.Vehicles)
        {
            if (v.Kind != VehicleKind.Bus || _buses.ContainsKey(v)) continue;
            var view = _g.Vehicles.ViewOf(v);
            // A bus without a view yet is not recorded, so it is retried on the next tick.
            if (view is null) continue;
            var pair = new AdSurface[2];
            for (int side = 0; side < 2; side++)
            {
                // Side 0 gives o = -1: the board sits at x = -1.275 with local +Z turned to -X.
                // Side 1 mirrors this at +1.275.
                float o = side * 2 - 1;
                pair[side] = Sign(_bus, 5.7f, 0.7046703f, null, view.Body);
                pair[side].Position = new Vector3(o * 1.275f, 0.74f, 0.25f);
                pair[side].Rotation = new Vector3(0, o * MathF.PI / 2, 0);
            }
            _buses[v] = pair;
        }

        // Cinemas: one board each, lit for the four hours before opening
        // unless the cinema is broken.
        foreach (var s in _w.Structures)
        {
            if (s.Def.Kind != BuildKind.Cinema || _screens.ContainsKey(s)) continue;
            var view = _g.Structures.ViewOf(s);
            if (view is null) continue;
            var board = Sign(new AdSlot(AdPlace.Cinema), 5.16f, 4.30f, null, view.Root);
            board.Position = new Vector3(0, 3.40f, -4.66f);
            board.Glow = 0.35f;
            // The condition is re-read on each call with the live clock. For Open = 10, the board
            // is lit from hour 6 up to, but not including, hour 10.
            board.When = () => !s.Broken && _w.Clock.Hour >= s.Def.Open - 4 && _w.Clock.Hour < s.Def.Open;
            _screens[s] = board;
        }

        // Outlasted surfaces (a bus scrapped, a structure demolished).
        _signs.RemoveAll(s => !GodotObject.IsInstanceValid(s) || s.IsQueuedForDeletion());
        foreach (var v in new List<Vehicle>(_buses.Keys)) if (!GodotObject.IsInstanceValid(_buses[v][0])) _buses.Remove(v);
        foreach (var s in new List<Structure>(_screens.Keys)) if (!GodotObject.IsInstanceValid(_screens[s])) _screens.Remove(s);
    }

    // ------------------------------------------------------------------

    /// <summary>The nearest sign the ray hits, with its distance along the
    /// ray; null (and float.MaxValue) when it hits none.</summary>
    public AdSurface? Pick(Vector3 from, Vector3 dir, out float distance)
    {
        AdSurface? best = null; distance = float.MaxValue;
        foreach (var s in _signs)
        {
            if (!GodotObject.IsInstanceValid(s)) continue;
            // The test uses >=, so when two boards tie on distance, the one earlier in _signs is
            // kept.
            if (s.Hit(from, dir) is not float d || d >= distance) continue;
            best = s; distance = d;
        }
        return best;
    }
}

/// <summary>A made-up ad for a board nobody has bought.</summary>
/// <param name="Head">The headline.</param>
/// <param name="Line">An optional line below the headline.</param>
/// <param name="Back">The board's colour.</param>
/// <param name="Ink">The lettering's colour.</param>
public sealed record MadeUpAd(string Head, string? Line, Color Back, Color Ink);
