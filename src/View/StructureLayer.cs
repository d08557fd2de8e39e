/*
 * Keeps one StructureView for each non-surface structure in the world and updates all of them
 * every frame. On ready it creates views for existing structures, then follows the world's add and
 * remove events. Hedges get a four-bit mask of hedge neighbours, and each hedge add or removal
 * recomputes the masks of the adjacent hedges. Each frame every view gets the night level and
 * whether it lies within 150 units of the camera.
 */
using Godot;
using System.Collections.Generic;
using CampingManager.Sim;

namespace CampingManager.View;

/// <summary>
/// Owns the visual nodes for placed structures. Syncs with World events.
/// Hedges get auto-connecting neighbour masks.
/// </summary>
public sealed partial class StructureLayer : Node3D
{
    readonly World _w;
    public readonly KindMarks Marks;
    readonly Dictionary<Structure, StructureView> _views = new();
    float _slow;

    public StructureLayer(World w)
    {
        _w = w;
        Name = "Structures";
        Marks = new KindMarks(w);
    }

    public override void _Ready()
    {
        AddChild(Marks);
        foreach (var s in _w.Structures) Add(s);
        _w.StructureAdded += Add;
        _w.StructureRemoved += s =>
        {
            // The neighbours are refreshed after removal so their masks drop the gone hedge;
            // IsHedge ignores structures marked Removed.
            if (_views.Remove(s, out var v)) v.Free();
            if (s.Def.Kind == BuildKind.Hedge) RefreshHedgesAround(s.X, s.Z);
        };
    }

    void Add(Structure s)
    {
        // Duplicates and surface kinds get no view.
        if (_views.ContainsKey(s) || s.Def.IsSurface) return;
        var v = new StructureView(_w, s, this);
        _views[s] = v;
        if (s.Def.Kind == BuildKind.Hedge)
        {
            // The hedge's own mask is set first, then the neighbours are refreshed so they link to
            // this new cell.
            v.HedgeMask = HedgeMaskAt(s.X, s.Z);
            RefreshHedgesAround(s.X, s.Z);
        }
    }

    public StructureView ViewOf(Structure s) => s != null && _views.TryGetValue(s, out var v) ? v : null;

    bool IsHedge(int x, int z)
    {
        if (!_w.InBounds(x, z)) return false;
        var s = _w.StructureAtCell(_w.Idx(x, z));
        // Cells that are out of bounds, empty, removed or of another kind count as no hedge.
        return s is { Removed: false, Def.Kind: BuildKind.Hedge };
    }

    int HedgeMaskAt(int x, int z)
    {
        // Bits are 1 = +X, 2 = -X, 4 = +Z and 8 = -Z, so hedges at +X and +Z give 1 | 4 = 5.
        int m = 0;
        if (IsHedge(x + 1, z)) m |= 1;
        if (IsHedge(x - 1, z)) m |= 2;
        if (IsHedge(x, z + 1)) m |= 4;
        if (IsHedge(x, z - 1)) m |= 8;
        return m;
    }

    void RefreshHedgesAround(int x, int z)
    {
        foreach (var (dx, dz) in new[] { (1, 0), (-1, 0), (0, 1), (0, -1) })
        {
            if (!IsHedge(x + dx, z + dz)) continue;
            var s = _w.StructureAtCell(_w.Idx(x + dx, z + dz));
            // The mask setter rebuilds only when the value changes.
            if (_views.TryGetValue(s, out var v)) v.HedgeMask = HedgeMaskAt(s.X, s.Z);
        }
    }

    public override void _Process(double delta)
    {
        float dt = (float)delta;
        var cam = GetViewport().GetCamera3D();
        // With no camera, distances are measured from the origin.
        Vector3 cp = cam?.GlobalPosition ?? Vector3.Zero;
        float night = EnvironmentView.NightLight;
        _slow += dt;
        foreach (var v in _views.Values)
        {
            // Comparing squared distance avoids a square root; within 150 units counts as near.
            bool near = cp.DistanceSquaredTo(v.S.Center) < 150 * 150;
            v.Update(dt, night, near);
        }
    }
}
