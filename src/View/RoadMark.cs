/*
 * Places a marker at the front or back edge of a planned footprint, turned by the camera, that
 * shows whether road contact is met. Show positions and turns the node, then takes the strip and
 * arrow meshes from per-instance caches. It lays a pooled plate and tick over each road cell that
 * gives contact, and places and sizes the label only while contact is unmet. Geometry comes from
 * static MeshKit builders. The parts stack by the render priority of shared materials that skip
 * depth testing, not by depth.
 */
using CampingManager.Sim;
using Godot;
using System;
using System.Collections.Generic;
using static Godot.Mathf;

namespace CampingManager.View;

/// <summary>
/// Ground marker showing whether a planned project touches a camp road: a striped strip
/// along its front edge and an arrow, amber while unmet and green once met, a plate and
/// tick over every road cell that gives contact, and a label while the road is still missing.
/// Strip and arrow meshes are cached per <c>(width, met)</c> and per <c>met</c>.
/// </summary>
public sealed partial class RoadMark : Node3D
{
    /// <summary>
    /// World size of one grid cell; offsets in the meshes and in Show are fractions of it.
    /// </summary>
    const float Cell = 3f;
    static readonly Color Need = new(1f, 0.76f, .16f);
    static readonly Color Have = new(.42f, .95f, .47f);
    static readonly Color Dark = new(.07f, .09f, .07f);
    /// <summary>
    /// Render priorities stack strip (1), plate (2), arrow (3), tick (4) and label outline and text
    /// (9, 10); with depth testing off, these numbers alone decide which part draws on top.
    /// </summary>
    readonly MeshInstance3D _strip = Part(null, 1), _arrow = Part(null, 3);
    /// <summary>
    /// Pool of plate and tick pairs, grown by AddCell and never shrunk; Show hides the entries it
    /// does not use.
    /// </summary>
    readonly List<(MeshInstance3D Plate, MeshInstance3D Tick)> _cells = [];
    /// <summary>
    /// The key leaves out depth because the strip mesh depends only on footprint width and state.
    /// </summary>
    readonly Dictionary<(int W, bool Met), ArrayMesh> _strips = [];
    readonly Dictionary<bool, ArrayMesh> _arrows = [];
    ArrayMesh? _plateMesh, _tickMesh;
    /// <summary>Shared unshaded materials, one per render layer across every mark.</summary>
    static readonly Dictionary<int, StandardMaterial3D> Paints = [];
    readonly Label3D _label = new()
    { Billboard = BaseMaterial3D.BillboardModeEnum.Enabled, NoDepthTest = true,
      FontSize = 56, OutlineSize = 16, Modulate = Need, OutlineModulate = new Color(Dark, .9f),
      RenderPriority = 10, OutlineRenderPriority = 9 };
    public bool Met { get; private set; }
    /// <summary>Screen-ish (+X east, +Y north) direction of the arrow's tip.</summary>
    public Vector2 Facing { get; private set; }

    public override void _Ready()
    {
        Name = nameof(RoadMark);
        AddChild(_strip); AddChild(_arrow); AddChild(_label);
    }

    public void Show(World w, BuildDef d, RoadContact contact, Camera3D cam)
    {
        Visible = true;
        Met = contact.Met;
        // Sits on the footprint's edge, e.g. D = 4 gives z = 6, or -6 for a back contact; the half
        // turn flips local +Z, the arrow's tip, to match.
        Position = new Vector3(0, 0, d.D * Cell / 2 * (contact.Back ? -1 : 1));
        Rotation = new Vector3(0, contact.Back ? Pi : 0, 0);
        if (!_strips.TryGetValue((d.W, Met), out var strip)) _strips[(d.W, Met)] = strip = StripMesh(d.W, Met);
        if (!_arrows.TryGetValue(Met, out var arrow)) _arrows[Met] = arrow = ArrowMesh(Met);
        _strip.Mesh = strip; _arrow.Mesh = arrow;
        var right = cam.GlobalBasis.X;
        var forward = GlobalBasis.Z;
        // X is the arrow direction's share along the camera's right vector; Y is its share along
        // that vector turned a quarter about the vertical.
        Facing = new Vector2(forward.Dot(right), forward.Dot(new Vector3(-right.Z, 0, right.X)));
        // Yaw of the camera's right vector: rotating a tick by it lines the tick's local X up with
        // screen right, so the check reads the same from any camera heading.
        var yaw = MathF.Atan2(-right.Z, right.X);
        var used = 0;
        foreach (var cell in contact.Cells)
        {
            // Cells listed in the contact that give no contact get no plate or tick.
            if (!w.GivesRoadContact(cell)) continue;
            if (used == _cells.Count) AddCell();
            var (plate, tick) = _cells[used++];
            // Only the along-edge offset is taken; depth is fixed so every plate sits centred in
            // the one cell row beyond the edge.
            var x = ToLocal(w.CellCenter(cell)).X;
            plate.Position = new Vector3(x, 0, Cell / 2);
            tick.Position = new Vector3(x, 0, Cell * .6f);
            tick.GlobalRotation = new Vector3(0, yaw, 0);
            plate.Visible = tick.Visible = true;
        }
        // Hides pooled entries left over from an earlier call with more contact cells.
        for (; used < _cells.Count; used++) _cells[used].Plate.Visible = _cells[used].Tick.Visible = false;
        _label.Visible = !Met;
        if (Met) return;
        var text = Loc.T("Camp road needed here");
        // Assigns only on change, so a repeated Show does not reset an unchanged label.
        if (_label.Text != text) _label.Text = text;
        // When the arrow points mostly sideways on screen, the label goes past the strip's far
        // side; otherwise it goes beside the strip's end chosen by the sign of Facing.Y, e.g. W =
        // 2 puts it 3.3 from centre.
        var pitchRoad = Abs(Facing.X) > .75f;
        var facingSide = d.W * Cell / 2 + .3f;
        _label.Position = pitchRoad
            ? new Vector3(0, 0, Cell * 1.1f)
            : new Vector3(Facing.Y > 0 ? -facingSide : facingSide, 0, Cell / 2);
        _label.HorizontalAlignment = pitchRoad && Facing.X > 0 ? HorizontalAlignment.Left : HorizontalAlignment.Right;
        // Grows with camera distance, clamped to 12–250, to hold a steady screen size: distance
        // 100 gives 0.03, and anything nearer than 12 gives 0.0036.
        _label.PixelSize = Math.Clamp(cam.GlobalPosition.DistanceTo(_label.GlobalPosition), 12, 250) * 3e-4f;
    }

    void AddCell()
    {
        _plateMesh ??= PlateMesh();
        _tickMesh ??= TickMesh();
        var cell = (Part(_plateMesh, 2), Part(_tickMesh, 4));
        _cells.Add(cell);
        AddChild(cell.Item1); AddChild(cell.Item2);
    }

    static StandardMaterial3D Paint(int layer)
    {
        if (Paints.TryGetValue(layer, out var paint)) return paint;
        // Unshaded, vertex-coloured, alpha-blended and double-sided, so colour and translucency
        // come only from the mesh colours.
        return Paints[layer] = new StandardMaterial3D
        {
            ShadingMode = BaseMaterial3D.ShadingModeEnum.Unshaded,
            VertexColorUseAsAlbedo = true,
            VertexColorIsSrgb = true,
            Transparency = BaseMaterial3D.TransparencyEnum.Alpha,
            CullMode = BaseMaterial3D.CullModeEnum.Disabled,
            NoDepthTest = true,
            DisableFog = true,
            RenderPriority = layer,
        };
    }

    static MeshInstance3D Part(ArrayMesh? mesh, int layer) => new()
    { Mesh = mesh, MaterialOverride = Paint(layer), CastShadow = GeometryInstance3D.ShadowCastingSetting.Off };

    /// <summary>A <see cref="Mat.Matte"/> axis-aligned rectangle on the ground plane.</summary>
    static void Rect(MeshKit k, float x0, float z0, float x1, float z1, Color c)
    {
        k.Set(Mat.Matte, c);
        k.QuadO(new(x0, 0, z0), new(x1, 0, z0), new(x1, 0, z1), new(x0, 0, z1), Vector3.Up);
    }

    /// <summary>A <see cref="Mat.Matte"/> flat stroke from <paramref name="a"/> to
    /// <paramref name="b"/>, <paramref name="width"/> wide, extended by half its width at both ends.</summary>
    static void Stroke(MeshKit k, Vector2 a, Vector2 b, float width, Color c)
    {
        static Vector3 P(Vector2 p) => new(p.X, 0, p.Y);
        // d is half the width along the stroke and n the same across it, so the quad is width wide
        // and overhangs each end by d.
        var d = (b - a).Normalized() * width / 2;
        var n = new Vector2(-d.Y, d.X);
        k.Set(Mat.Matte, c);
        k.QuadO(P(a - d - n), P(b + d - n), P(b + d + n), P(a - d + n), Vector3.Up);
    }

    /// <summary>The strip along the footprint's front cell row: a dark outline under a
    /// coloured one, dashed over a faint fill while unmet, solid green once met.</summary>
    static ArrayMesh StripMesh(int cells, bool met)
    {
        var half = cells * Cell / 2 - .22f;
        const float inner = .22f, outer = 2.78f;
        var k = new MeshKit();
        if (!met) Rect(k, -half, inner, half, outer, new(Need, .2f));
        Vector2[] corners = [new(-half, inner), new(half, inner), new(half, outer), new(-half, outer)];
        foreach (var (Width, Color) in (ReadOnlySpan<(float Width, Color Color)>)[(.34f, Dark), (.2f, met ? Have : Need)])
        {
            for (var side = 0; side < 4; side++)
            {
                var (s, e) = (corners[side], corners[(side + 1) % 4]);
                if (met) { Stroke(k, s, e, Width, Color); continue; }
                var length = s.DistanceTo(e);
                // Dashes are 0.75 long, about one per 1.5 of side length, and never fewer than
                // two. A 2-cell front side of 5.56 gets round(6.31 / 1.5) = 4 dashes; a 2.56 depth
                // side gets 2.
                var steps = Math.Max(2, (int)Round((length + .75f) / 1.5f));
                for (var i = 0; i < steps; i++)
                {
                    // Dash starts spread evenly from 0 to length − 0.75, so the first and last
                    // dashes reach both corners.
                    var at = i * (length - .75f) / (steps - 1);
                    Stroke(k, s.MoveToward(e, at), s.MoveToward(e, at + .75f), Width, Color);
                }
            }
        }
        return k.Commit()!;
    }

    /// <summary>The flat arrow pointing along local +Z, a dark underlay beneath the coloured arrow.</summary>
    static ArrayMesh ArrowMesh(bool met)
    {
        var k = new MeshKit();
        void Arrow(float grow, Color c)
        {
            k.Set(Mat.Matte, c);
            // Shaft from z −1.1 to −0.35, wings to ±0.85, tip at z 0.5; grow widens each point
            // outward so the dark copy rims the coloured one.
            List<Vector2> p = [new(-.35f - grow, -1.1f - grow), new(.35f + grow, -1.1f - grow),
                             new(.35f + grow, -.35f - grow), new(.85f + grow * 2.2f, -.35f - grow),
                             new(0, .5f + grow * 1.5f), new(-.85f - grow * 2.2f, -.35f - grow), new(-.35f - grow, -.35f - grow)];
            k.Extrude(p, 0, 0, true, false, false);
        }
        Arrow(.09f, Dark);
        Arrow(0, met ? Have : Need);
        return k.Commit()!;
    }

    /// <summary>The translucent green plate under a road cell that gives contact.</summary>
    static ArrayMesh PlateMesh()
    {
        var k = new MeshKit();
        const float half = 1.14f;
        // 2.28 square in a 3-wide cell, leaving a 0.36 gap between plates on neighbouring cells.
        Rect(k, -half, -half, half, half, new(Have, .4f));
        return k.Commit()!;
    }

    /// <summary>The tick over a road cell that gives contact: a white check on a dark underlay.</summary>
    static ArrayMesh TickMesh()
    {
        var k = new MeshKit();
        Vector2 a = new(-.6f, .05f), b = new(-.15f, .5f), c = new(.65f, -.5f);
        foreach (var (width, color) in (ReadOnlySpan<(float Width, Color Color)>)[(.5f, Dark), (.28f, Colors.White)])
        {
            Stroke(k, a, b, width, color);
            Stroke(k, b, c, width, color);
        }
        return k.Commit()!;
    }
}
