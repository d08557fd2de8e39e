/*
 * Draws the map's trees as instances of TreeFactory's shared meshes, plus a fixed ring of backdrop
 * trees outside the grid. _Ready creates one multimesh node per kind and variant slot, builds the
 * backdrop once, fills the in-map instances, and subscribes to the world's cell changes. A cell
 * whose tree byte becomes empty only raises a dirty flag; _Process waits 0.2 s after that and then
 * refills every slot from the world's tree bytes. Position, rotation, scale, tint and variant all
 * come from Noise.Hash of the cell coordinates with fixed salts, so each rebuild places a
 * remaining tree exactly where it was.
 */
using Godot;
using System;
using System.Collections.Generic;
using CampingManager.Core;
using CampingManager.Sim;
using Noise = CampingManager.Core.Noise;

namespace CampingManager.View;

/// <summary>
/// Event-driven tree renderer: decoration trees are static so a tree cell is just a (shared mesh +
/// offset jitter + rotation + scale), drawn through one MultiMeshInstance3D per (kind, variant),
/// rebuilt only after a cell's tree is removed. `_Process` throttles the rebuild, and an idle sim
/// skips it entirely. Deterministic-per-cell randomness (Noise.Hash) so a cell's tree never
/// jitters between rebuilds.
/// </summary>
public sealed partial class TreeView : Node3D
{
    readonly World _w;
    readonly TerrainView _terrain;
    /// <summary>
    /// Seconds accumulated since the view became dirty; it only advances while dirty and is reset
    /// after each throttled rebuild.
    /// </summary>
    float _timer; // rebuild cadence

    // One MultiMeshInstance3D per (kind, variant); variants rotate/scale per cell for variety.
    readonly MultiMeshInstance3D[] _inMap = new MultiMeshInstance3D[3 * TreeFactory.Variants];
    /// <summary>
    /// Starts true, but _Ready's direct Rebuild clears it, so the first frame does not rebuild
    /// again.
    /// </summary>
    bool _dirty = true; // dirty-flag instead of diffing every tick -> only rebuild when something changes.

    public TreeView(World w, TerrainView terrain)
    {
        _w = w;
        _terrain = terrain;
        Name = "Trees";
    }

    public override void _Ready()
    {
        // Build the multimesh shells once; instance transforms fill in at Rebuild time.
        for (int variant = 0; variant < _inMap.Length; variant++)
        {
            // Inverts the slot scheme: slot 5 gives kind 5 / 3 + 1 = 2 and variant 5 % 3 = 2.
            var kind = (TreeKind)(variant / TreeFactory.Variants + 1);
            // UseColors must be on for the per-instance tints that Rebuild writes into these
            // shells.
            var mm = new MultiMesh { TransformFormat = MultiMesh.TransformFormatEnum.Transform3D, UseColors = true, Mesh = TreeFactory.Get(kind, variant % TreeFactory.Variants) };
            _inMap[variant] = new MultiMeshInstance3D { Multimesh = mm, Name = $"Trees{kind}{variant % TreeFactory.Variants}" };
            AddChild(_inMap[variant]);
        }
        BuildBackdrop();
        Rebuild();
        // Rebuild whenever a cell's tree is removed. Cheap flag, the actual multimesh work happens
        // in Rebuild, not per change.
        _w.CellChanged += i => { if (_w.Tree[i] == (byte)TreeKind.None) _dirty = true; };
    }

    // Per-instance transform for a decoration cell: the tree, positioned inside its cell with a
    // hashed offset, with a random yaw + a slight tilt + a slight non-uniform scale so
    // the trees aren't rows of identical copies.
    static Transform3D Place(Vector3 pos, int x, int z, float scaleMul = 1f)
    {
        // Each property hashes the cell with its own salt (51 to 55), so yaw, size, tilt and
        // squash vary independently but never change for a given cell.
        float yaw = Noise.Hash(x, z, 51) * Mathf.Tau;
        // Size ranges over 0.78 to 1.28 times scaleMul as the hash goes from 0 to 1.
        float s = (0.78f + Noise.Hash(x, z, 52) * 0.5f) * scaleMul;
        // Tilt is at most ±0.03 rad about X and about Z.
        var tilt = new Vector3(Noise.Hash(x, z, 53) - 0.5f, 0f, Noise.Hash(x, z, 54) - 0.5f) * 0.06f;
        var rot = new Basis(Vector3.Up, yaw) * Basis.FromEuler(tilt, EulerOrder.Yxz);
        // Height is scaled a further 0.92 to 1.08 relative to width, so trees of the same size
        // still differ in proportion.
        return new Transform3D(rot.Scaled(new Vector3(s, s * (0.92f + Noise.Hash(x, z, 55) * 0.16f), s)), pos);
    }

    // Stored as a vertex multiplier in the multimesh "color"; the bark/leaf atlas is tinted per tree.
    // Each tree gets its own (warmer / cooler / muted / greener) tint straight from Noise.Hash ->
    // varied colour without inflating the variant mesh bank.
    static Color Tint(int x, int z)
    {
        // Red and blue share one hash, so they rise together (0.92 to 1.08 and 0.85 to 0.95);
        // green uses swapped coordinates with its own salt for 0.95 to 1.05.
        float h = Noise.Hash(x, z, 57);
        return new Color(0.92f + h * 0.16f, 0.95f + Noise.Hash(z, x, 58) * 0.1f, 0.85f + h * 0.1f, 1);
    }

    void Rebuild()
    {
        // Cleared before the refill, so a change signalled afterward sets it again and is handled
        // on a later frame.
        _dirty = false;
        // One bucket per mesh variant; transform+tint pairs filled per tree.
        var byVariant = new List<(Transform3D, Color)>[_inMap.Length];
        for (int i = 0; i < byVariant.Length; i++) byVariant[i] = new List<(Transform3D, Color)>();

        // Trees inside the map: one rotated/tinted instance per cell whose Tree byte holds a kind.
        // The scatter outside the map lives in `BuildBackdrop`.
        for (int z = 0; z < _w.H; z++)
            for (int x = 0; x < _w.W; x++)
            {
                int i = _w.Idx(x, z);
                byte kind = _w.Tree[i];
                if (kind == (byte)TreeKind.None) continue;
                // pick one of the 3 variant meshes of this kind for the cell
                int variant = (int)(Noise.Hash(x, z, 50) * TreeFactory.Variants) % TreeFactory.Variants;
                // For example, kind 2 with variant 1 lands in slot 4.
                int slot = (kind - 1) * TreeFactory.Variants + variant;
                // Cells are 3 m wide and the tree sits in the middle half of its cell: x = 4 with
                // a hash of 0.5 gives (4 + 0.5) × 3 = 13.5, the cell centre.
                var pos = new Vector3((x + 0.25f + Noise.Hash(x, z, 60) * 0.5f) * 3f, 0f,
                                       (z + 0.25f + Noise.Hash(x, z, 61) * 0.5f) * 3f);
                byVariant[slot].Add((Place(pos, x, z), Tint(x, z)));
            }
        for (int v = 0; v < _inMap.Length; v++)
        {
            var mm = _inMap[v].Multimesh;
            // The count is set before writing because instance indices must be below it; a slot
            // whose trees are all gone gets 0 and draws nothing.
            mm.InstanceCount = byVariant[v].Count;
            for (int i = 0; i < byVariant[v].Count; i++)
            {
                mm.SetInstanceTransform(i, byVariant[v][i].Item1);
                mm.SetInstanceColor(i, byVariant[v][i].Item2);
            }
        }
    }

    // Background forest encircling the outside of the map so looking past any edge reads as a wooded
    // valley, NOT the empty void our playable cells stop at. It lies OUTSIDE the playable grid and is pure
    // scenery: the same tree kinds as the map's trees, a sparse multimesh-instanced belt over anything not
    // a map cell. Pure function of a tile index + `Noise.Hash`/`ValueFbm`, so it's deterministic.
    const int BackdropMargin = 30;                    // map cells of backdrop beyond the world rect
    /// <summary>
    /// Measured in metres along Z from the south lane row, across the full width of the ring.
    /// </summary>
    const float BackdropAvoidNear = 10f;              // no backdrop within ~10 m of the south lane row
    void BuildBackdrop()
    {
        // Only trees are backdropped.
        var byKind = new List<Transform3D>[3 * TreeFactory.Variants];
        var tintB = new List<Color>[byKind.Length];
        for (int i = 0; i < byKind.Length; i++) { byKind[i] = new List<Transform3D>(); tintB[i] = new List<Color>(); }

        int margin = BackdropMargin;
        float southRow = _w.SouthLaneRow * 3f;
        for (int z = -margin; z < _w.H + margin; z++)
            for (int x = -margin; x < _w.W + margin; x++)
            {
                // Playable cells are left to Rebuild, so the backdrop and the in-map trees never
                // overlap.
                if (x >= 0 && z >= 0 && x < _w.W && z < _w.H) continue; // never on the playable grid
                // Clamping picks the nearest edge cell, whose terrain then decides the backdrop
                // there: x = -5, z = 10 reads cell (0, 10), and corner cells clamp on both axes.
                int ix = Math.Clamp(x, 0, _w.W - 1), iz = Math.Clamp(z, 0, _w.H - 1);
                int idx = _w.Idx(ix, iz);
                // keep the backdrop clear beside built-up edge cells.
                var rt = _w.Ter[idx];
                if (rt is Terrain.PublicRoad or Terrain.Verge or Terrain.Track or Terrain.FestivalGround) continue;
                var pos = new Vector3((x + 0.2f + Noise.Hash(x, z, 62) * 0.6f) * 3f, 0f,
                                       (z + 0.2f + Noise.Hash(x, z, 63) * 0.6f) * 3f);
                if (Mathf.Abs(pos.Z - southRow) < BackdropAvoidNear) continue;
                // Distance past the world edge (outside the grid) drives the backdrop density.
                float outside = Mathf.Max(Mathf.Max(-pos.X, pos.X - _w.WorldWidth), Mathf.Max(-pos.Z, pos.Z - _w.WorldDepth));
                // big low-freq noise -> patchy clearings/groves, not an even carpet.
                float patch = Noise.ValueFbm(x * 0.08f, z * 0.08f, 77, 3);
                // deny stays at 0.05 where Smooth returns 0 and reaches 0.45 where it returns 1,
                // so high-noise patches grow groves and the rest stays sparse.
                float deny = 0.05f + MathUtil.Smooth(0.45f, 0.7f, patch) * 0.4f;
                // Facing a forest edge cell, the chance is a fixed 0.55 regardless of the patch
                // noise.
                float keep = rt == Terrain.Forest ? 0.55f : deny;
                // Multiplying by a ramp over 1 to 8 m of overshoot lets density depend on how far
                // the spot lies beyond the edge.
                keep *= MathUtil.Smooth(1f, 8f, outside);
                // Comparing a per-cell hash against keep makes keep act as the chance this cell
                // gets a tree, the same every run.
                if (Noise.Hash(x, z, 64) > keep) continue;
                pos.Y = _terrain.HeightAt(pos.X, pos.Z) - 0.05f;
                // Cells whose ground is lower than -0.2 get no tree.
                if (pos.Y < -0.20000002f) continue; // keep scatter off the lake/sea floor
                // Kind varied per cell; then pick one of the 3 mesh variants.
                int kind = rt == Terrain.Forest ? (Noise.Hash(x, z, 65) < 0.6f ? 2 : 1)
                    : Noise.Hash(x, z, 65) < 0.55f ? 1
                    : Noise.Hash(x, z, 66) < 0.5f ? 3 : 2;
                int variant = (int)(Noise.Hash(x, z, 67) * TreeFactory.Variants) % TreeFactory.Variants;
                int slot = (kind - 1) * TreeFactory.Variants + variant;
                // Backdrop trees are drawn 5% larger than in-map ones through Place's scale
                // multiplier.
                byKind[slot].Add(Place(pos, x, z, 1.05f));
                tintB[slot].Add(Tint(x, z));
            }
        for (int v = 0; v < byKind.Length; v++)
        {
            // Empty slots create no node at all.
            if (byKind[v].Count == 0) continue;
            var kind = (TreeKind)(v / TreeFactory.Variants + 1);
            // Initializer members are assigned in order, so TransformFormat and UseColors are set
            // while the instance count is still zero, before InstanceCount is applied.
            var shell = new MultiMesh { TransformFormat = MultiMesh.TransformFormatEnum.Transform3D, UseColors = true, Mesh = TreeFactory.Get(kind, v % TreeFactory.Variants), InstanceCount = byKind[v].Count };
            for (int i = 0; i < byKind[v].Count; i++)
            {
                shell.SetInstanceTransform(i, byKind[v][i]);
                shell.SetInstanceColor(i, tintB[v][i]);
            }
            // These instances are filled once here and never refilled by Rebuild, and they cast no
            // shadows.
            var inst = new MultiMeshInstance3D { Multimesh = shell, Name = $"Backdrop{v}", CastShadow = GeometryInstance3D.ShadowCastingSetting.Off };
            AddChild(inst);
        }
    }

    public override void _Process(double delta)
    {
        // While nothing is dirty the timer stays where it is and no work is done.
        if (!_dirty) return;
        _timer += (float)delta;
        // Throttled so bursts of changes coalesce into one rebuild; an idle sim skips Rebuild entirely.
        if (_timer < 0.2f) return;
        _timer = 0f;
        Rebuild();
    }
}
