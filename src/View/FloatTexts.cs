/*
 * Shows a short floating label for each World.FloatText event raised within 160 m of the active
 * camera. The handler is attached in _Ready and detached in _ExitTree. Each label comes from a
 * stack pool, or is built as a child node, and is wrapped in an Item appended to _live in arrival
 * order. _Process ages every item, then scales, lifts and fades its label until its life ends,
 * when the label is hidden and pushed back to the pool. Labels are never freed, and at most 48 are
 * ever built, because a new one is made only while fewer than 48 are live.
 */
namespace CampingManager.View;
using System;
using System.Collections.Generic;
using Godot;
using CampingManager.Sim;
using Loc = CampingManager.Loc;

/// <summary>飘字告警（蜂群/蜱虫 强提示——首次进入视野飘字）。
/// 只读订阅 World.FloatText 事件，相机 160 米内世界坐标上飘 2.4 秒后消失，
/// Label3D 池化复用，始终朝向相机。</summary>
public sealed partial class FloatTexts : Node3D
{
    readonly World _w;
    public FloatTexts(World w) { _w = w; Name = "FloatTexts"; }

    public override void _Ready() => _w.FloatText += OnFloat;
    public override void _ExitTree() => _w.FloatText -= OnFloat;

    const int Max = 48;
    sealed class Item { public Label3D L; public float T, Life; public Vector3 Start; public Color C; }
    readonly List<Item> _live = new();
    readonly Stack<Label3D> _pool = new();

    void OnFloat(Vector3 pos, string text, Color color)
    {
        var cam = GetViewport()?.GetCamera3D();
        // With no camera the distance check is skipped, so the label is still shown.
        if (cam != null && cam.GlobalPosition.DistanceTo(pos) > 160f) return;
        if (_live.Count >= Max)
        {
            // 满了：回收最老的一个（通常只会是极端尖峰）
            Recycle(_live[0]);
            // Index 0 is the oldest, because items are only appended and removals keep their
            // order.
            _live.RemoveAt(0);
        }
        var l = _pool.Count > 0 ? _pool.Pop() : Make();
        l.Text = Loc.T(text);
        l.Visible = true;
        var it = new Item { L = l, Start = pos + Vector3.Up * 2.3f, Life = 2.4f, C = color };
        l.Position = it.Start;
        l.Modulate = color;
        _live.Add(it);
    }

    Label3D Make()
    {
        var l = new Label3D
        {
            Billboard = BaseMaterial3D.BillboardModeEnum.Enabled,
            NoDepthTest = true, FontSize = 56, OutlineSize = 14,
            OutlineModulate = new Color(0, 0, 0, 0.75f),
            PixelSize = 0.0045f,
            FixedSize = false,
            RenderPriority = 10, OutlineRenderPriority = 9,
        };
        AddChild(l);
        return l;
    }

    void Recycle(Item it)
    {
        it.L.Visible = false;
        _pool.Push(it.L);
    }

    public override void _Process(double delta)
    {
        float df = (float)delta;
        var cam = GetViewport()?.GetCamera3D();
        // Iterating backwards lets RemoveAt(i) drop expired items without skipping the next one.
        for (int i = _live.Count - 1; i >= 0; i--)
        {
            var it = _live[i];
            it.T += df;
            if (it.T >= it.Life) { Recycle(it); _live.RemoveAt(i); continue; }
            float u = it.T / it.Life;
            // 距离越远放大越多：距离/40，限制在 0.6..2.6 倍
            float distScale = 1f;
            // Distance is taken to the starting point, not the risen one: 100 m gives 2.5, 200 m
            // clamps to 2.6, and 10 m clamps to 0.6.
            if (cam != null) distScale = Math.Clamp(cam.GlobalPosition.DistanceTo(it.Start) / 40f, 0.6f, 2.6f);
            // 0~0.08 弹出 0.4→1.15→1.0
            float pop = u < 0.08f ? Mathf.Lerp(0.4f, 1.15f, u / 0.08f) : Mathf.Lerp(1.15f, 1f, Math.Min(1f, (u - 0.08f) / 0.1f));
            it.L.Scale = Vector3.One * distScale * pop;
            // The label rises 2.2 m times distScale over its life, so distant labels climb farther.
            it.L.Position = it.Start + Vector3.Up * (u * 2.2f * distScale);
            // Alpha stays at 1 until u = 0.65 (about 1.56 s) and then falls linearly to 0; u =
            // 0.825 gives 0.5.
            float a = u > 0.65f ? 1f - (u - 0.65f) / 0.35f : 1f;
            it.L.Modulate = new Color(it.C, a);
            it.L.OutlineModulate = new Color(0, 0, 0, 0.75f * a);
        }
    }
}
