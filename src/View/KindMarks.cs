/*
 * Draws one flat tinted quad per placed structure of the selected kind, all as instances of one
 * MultiMesh. Setting Kind, or the world adding or removing a structure of that kind, only marks
 * the marks dirty, and the next _Process rebuilds the instances from the world's structure list.
 */
using System;
using System.Collections.Generic;
using Godot;
using CampingManager.Sim;

namespace CampingManager.View;

/// <summary>
/// One flat mark per structure carrying its kind's tint, for the stats overlay —
/// a single MultiMesh, no per-structure node.
/// </summary>
public sealed partial class KindMarks : MultiMeshInstance3D
{
    public BuildKind? Kind
    {
        get => _kind;
        set
        {
            if (value == _kind) return;
            _kind = value;
            _dirty = true;
        }
    }

    /// <summary>
    /// Number of marks shown, not the allocated instance capacity.
    /// </summary>
    public int Count => Multimesh.VisibleInstanceCount;

    readonly World _w;
    BuildKind? _kind;
    bool _dirty;

    public KindMarks(World w)
    {
        _w = w;
        Name = "KindMarks";
        CastShadow = GeometryInstance3D.ShadowCastingSetting.Off;
        ExtraCullMargin = 10f;
        Multimesh = new MultiMesh
        {
            TransformFormat = MultiMesh.TransformFormatEnum.Transform3D,
            VisibleInstanceCount = 0,
            Mesh = new PlaneMesh { Size = Vector2.One },
        };
        # pragma warning disable CS0618
        ((PlaneMesh)Multimesh.Mesh).Material = new ShaderMaterial { Shader = Shaders.KindMark, RenderPriority = -1 };
        # pragma warning restore CS0618
    }

    public override void _Ready()
    {
        _w.StructureAdded += Changed;
        _w.StructureRemoved += Changed;
    }

    void Changed(Structure s)
    {
        // Only a change to the selected kind needs a rebuild.
        if (s.Def.Kind == _kind) _dirty = true;
    }

    public override void _Process(double delta)
    {
        if (!_dirty) return;
        _dirty = false;
        // With no kind selected the list is empty, so the pass hides every mark.
        List<Structure> list = _kind is { } k ? _w.Structures.FindAll(s => s.Def.Kind == k) : [];

        var mm = Multimesh;
        // Capacity at least doubles and never shrinks, e.g. 5 needed with 4 allocated gives 8, so
        // a run of additions does not reallocate on every frame.
        if (mm.InstanceCount < list.Count) mm.InstanceCount = Math.Max(list.Count, mm.InstanceCount * 2);
        for (int i = 0; i < list.Count; i++)
        {
            var s = list[i];
            // The unit plane is scaled to the structure's footprint at three units per SX/SZ step
            // and lifted 0.05 above its centre.
            var scale = new Vector3(s.SX * 3f, 1f, s.SZ * 3f);
            mm.SetInstanceTransform(i, new Transform3D(Basis.FromScale(scale),
                                                       s.Center + new Vector3(0f, 0.05f, 0f)));
        }
        mm.VisibleInstanceCount = list.Count;
    }
}
