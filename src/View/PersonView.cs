/*
 * Gives each agent one mesh instance whose look and pose live in per-instance shader parameters.
 * The constructor seeds a generator from the agent id, draws the appearance through the guest or
 * staff setup, then picks a mesh variant. Update runs each frame: it swaps the mesh only when the
 * carried prop or ground pose changes, refreshes a guest's shirt and hat, blends toward the target
 * pose, and places the transform and speech bubble. RefreshLook and SetHighlight both write
 * flags2, and each rebuilds the sleeve slot and the highlight slot from cached fields, so neither
 * wipes the other's bit.
 */
using System;
using CampingManager.Content;
using CampingManager.Core;
using CampingManager.Sim;
using Godot;

namespace CampingManager.View;

/// <summary>3-D person on a shared mesh. Appearance is set through per-instance uniforms; the joint
/// pose is driven by the agent's animation state. The mesh variant depends on hair, hat, carried prop and ground pose.</summary>
public sealed class PersonView
{
    // Per-instance shader parameter names.
    static readonly StringName SkinP = "c_skin", ShirtP = "c_shirt", PantsP = "c_pants", ShoesP = "c_shoes";
    static readonly StringName HairP = "c_hair", HatP = "c_hat", FlagsP = "flags", Flags2P = "flags2";
    static readonly StringName J0P = "j0", J1P = "j1", J2P = "j2", J3P = "j3", J4P = "j4", J5P = "j5", J6P = "j6", J7P = "j7";

    public readonly Agent A;
    public readonly MeshInstance3D Mi;
    /// <summary>
    /// Blended pose kept across frames; each animated frame moves it part of the way toward
    /// Pose.For's target.
    /// </summary>
    Pose _pose;
    /// <summary>
    /// _walk is the accumulated gait phase in radians, and _t is the time this view has been shown
    /// and updated.
    /// </summary>
    float _walk, _t;
    /// <summary>
    /// Per-agent time offset in 0..100, so figures with the same animation do not move in lockstep.
    /// </summary>
    readonly float _ph;
    readonly int _hair;
    readonly int _propColor;
    /// <summary>
    /// Hat variant passed to PersonModel.Get: a guest's Hat enum value, or the staff codes 1, 10
    /// and 20 plus the costume index.
    /// </summary>
    int _hat;
    bool _child;
    Label3D? _bubble;
    bool _highlight;
    Anim _lastAnim;
    int _look;            // last applied Guest.LookVersion
    bool _ponchoOn;       // poncho overrides the shirt colour in the rain
    bool _sleeves;        // long-sleeved top: bare arms hidden from the shader

    // Detail joints are only pushed to the shader within this distance of the camera.
    const float DetailDist = 60f;
    /// <summary>
    /// Whether the previous animated frame pushed detail joints, so ClearDetail runs once on
    /// leaving range.
    /// </summary>
    bool _detail;

    // Mesh-variant cache: re-commit the mesh only when it changes, not every frame.
    Carry _carry = (Carry)255;
    /// <summary>
    /// The impossible starting values (Carry 255, ground -1) make the first UpdateMesh commit a
    /// mesh.
    /// </summary>
    int _ground = -1;
    float _scale = 1f;
    float _girth = 1f;

    public PersonView(Agent a, Node3D parent)
    {
        A = a;
        Mi = new MeshInstance3D { Name = $"P{a.Id}" };
        parent.AddChild(Mi);
        // Offsets derive from the agent's own id so they stay stable between runs.
        var rng = new Rng(a.Id * 7919);
        _ph = rng.Range(0f, 100f);
        _propColor = rng.Int(PersonModel.PropColors.Length);

        // An agent that is neither guest nor staff keeps hair variant 0 and its default uniforms.
        if (a is Guest g) { _hair = SetupGuest(g, rng); }
        else if (a is StaffMember s) { _hair = SetupStaff(s, rng); }
        UpdateMesh();
    }

    // Colour constants are sRGB; per-instance uniforms take them raw, so convert to linear once at create.
    static Vector4 Lin(Color c) { var l = c.SrgbToLinear(); return new Vector4(l.R, l.G, l.B, 0f); }

    int SetupGuest(Guest g, Rng r)
    {
        _child = g.Child;
        // A 1.89 m guest gives a scale of 1.08, which later scales the whole mesh, the gait and
        // the bubble height.
        _scale = g.Height / 1.75f;   // height genetics already built around ~1.75, so this is almost always ≈1
        _girth = g.Girth;
        _hat = (int)g.Hat;
        // Bald gives variant 0. Long hair picks from a list where 2 appears twice. Otherwise
        // Ravers get 6 a quarter of the time, then 8% get 5, and the rest get 1.
        int hair = g.Bald ? 0 : g.LongHair ? r.Pick(2, 2, 3, 4, 7)
            : g.Tribe.Id == TribeId.Ravers && r.Chance(0.25f) ? 6
            : r.Chance(0.08f) ? 5 : 1;
        // Shoes: children rarely; some tribes far more often than others.
        bool shoes = g.Child ? r.Chance(0.12f) : r.Chance(g.Tribe.Id switch
        {
            TribeId.Retirees or TribeId.Glampers or TribeId.Petrolheads or TribeId.Hikers or TribeId.Ufologists => 0.6f,
            _ => 0.25f,
        });
        // Tribe flavour: some tribes favour long sleeves.
        bool sleeves = r.Chance(g.Tribe.Id is TribeId.Retirees or TribeId.Anglers or TribeId.Petrolheads or TribeId.Hikers ? 0.45f : 0.12f);
        // The sunburn goes into the skin's alpha slot, clamped to 0..1 and scaled by 0.6, so a
        // sunburn of 0.5 sends 0.3.
        Mi.SetInstanceShaderParameter(SkinP, Lin(g.Skin) + new Vector4(0, 0, 0, Mathf.Clamp(g.Sunburn, 0f, 1f) * 0.6f));
        Mi.SetInstanceShaderParameter(ShirtP, Lin(g.Shirt));
        Mi.SetInstanceShaderParameter(PantsP, Lin(g.Pants));
        Mi.SetInstanceShaderParameter(ShoesP, Lin(g.Shoes));
        Mi.SetInstanceShaderParameter(HairP, Lin(g.Hair));
        Mi.SetInstanceShaderParameter(HatP, Lin(HatColor(g.Hat, r, g.Shirt)));
        // Slots are child, belly, white socks and shoes, each 0 or 1.
        Mi.SetInstanceShaderParameter(FlagsP, new Vector4(g.Child ? 1 : 0, g.Belly ? 1 : 0, g.WhiteSocks ? 1 : 0, shoes ? 1 : 0));
        _sleeves = sleeves;
        // The x slot hides bare arms and the y slot is the highlight, which is off at creation.
        Mi.SetInstanceShaderParameter(Flags2P, new Vector4(sleeves ? 1 : 0, 0, 0, 0));
        return hair;
    }

    /// <summary>
    /// Most hat types draw from a small palette. Any other hat matches the shirt 40% of the time.
    /// </summary>
    static Color HatColor(Hat h, Rng r, Color shirt) => h switch
    {
        Hat.SunHat => r.Pick(new Color("#e8dcb5"), new Color("#f2efe6"), new Color("#c9a86a")),
        Hat.Cowboy => new Color("#7a5230"),
        Hat.Helmet => r.Pick(new Color("#f2c230"), new Color("#e23d28"), new Color("#ffffff")),
        Hat.Beanie => r.Pick(new Color("#2b4c7e"), new Color("#7e2b2b"), new Color("#3d6b35"), new Color("#ff7a1a")),
        Hat.Headband => r.Pick(new Color("#ff3d7f"), new Color("#ffffff"), new Color("#3dd6ff")),
        _ => r.Chance(0.4f) ? shirt : r.Pick(new Color("#1f2a44"), new Color("#c0392b"), new Color("#f5f5f5"), new Color("#2e7d32"), new Color("#f1c40f")),
    };

    int SetupStaff(StaffMember s, Rng r)
    {
        // Staff scale falls between 0.96 and about 1.074, since 1.68/1.75 and 1.88/1.75.
        _scale = r.Range(1.68f, 1.88f) / 1.75f;
        _girth = r.Range(0.95f, 1.15f);
        Color shirt, pants; Color accent = Colors.White;
        switch (s.Role)
        {
            case StaffRole.Cleaner: shirt = new Color("#1a9e8f"); pants = new Color("#4a5560"); _hat = (int)Hat.Cap; accent = new Color("#1a9e8f"); break;
            case StaffRole.Handyman: shirt = new Color("#ff8a1c"); pants = new Color("#24365c"); _hat = (int)Hat.Helmet; accent = new Color("#f5c518"); break;
            case StaffRole.Entertainer:
            {
                // IndexOf returns -1 for an unknown costume, which Max turns into index 0.
                int ci = Math.Max(0, Array.IndexOf(Names.Mascots, s.Costume));
                _hat = 20 + ci;
                // A costume index of 5 or higher uses the last colour.
                shirt = ci switch { 0 => new Color("#6b4a2e"), 1 => new Color("#b8603f"), 2 => new Color("#f7d33a"), 3 => new Color("#e8641c"), 4 => new Color("#3f9a4c"), _ => new Color("#f4eef0") };
                pants = shirt.Darkened(0.15f);
                break;
            }
            default: shirt = new Color("#1d1f24"); pants = new Color("#24262b"); _hat = (int)Hat.Cap; accent = new Color("#101216"); break; // Admin polo
        }
        var skins = new[] { "#f6d7c3", "#eac0a0", "#d9a77e", "#c08a5f", "#9c6b45", "#7a4e2f" };
        Mi.SetInstanceShaderParameter(SkinP, Lin(new Color(r.Pick(skins))));
        Mi.SetInstanceShaderParameter(ShirtP, Lin(shirt));
        Mi.SetInstanceShaderParameter(PantsP, Lin(pants));
        Mi.SetInstanceShaderParameter(ShoesP, Lin(new Color("#222222")));
        Mi.SetInstanceShaderParameter(HairP, Lin(new Color(r.Pick("#1c1410", "#3b2a1e", "#6b4a2b", "#a87b4f"))));
        Mi.SetInstanceShaderParameter(HatP, Lin(accent));
        Mi.SetInstanceShaderParameter(FlagsP, new Vector4(0, 0, 0, 1));  // shoes on
        // An entertainer sets the same arms-hidden slot that sleeves use. SetHighlight keeps it
        // set through its mascot check.
        Mi.SetInstanceShaderParameter(Flags2P, new Vector4(s.Role == StaffRole.Entertainer ? 1 : 0, 0, 0, 0));
        return 1;
    }

    void UpdateMesh()
    {
        // Surfing drops whatever prop the agent is holding.
        Carry prop = A.Carry;
        int ground = 0;
        // The ground pose is 1 for lying or stargazing anywhere except a pool structure, which
        // counts as a lounger, and 2 for surfing.
        if (A.Anim is Anim.Lie or Anim.Stargaze && !OnLounger()) ground = 1;
        else if (A.Anim == Anim.Surf) ground = 2;
        if (A.Anim == Anim.Surf) prop = Carry.None;
        // PersonModel.Get is called only when the prop or ground pose differs from the cached
        // pair.
        if (prop == _carry && ground == _ground) return;   // commit on change only, not every frame
        _carry = prop; _ground = ground;
        Mi.Mesh = PersonModel.Get(_hair, _hat, prop, ground, _propColor);
    }

    bool OnLounger()
    {
        int ci = A.W.CellAt(A.Pos);
        if (ci < 0) return false;
        var st = A.W.StructureAtCell(ci);
        return st != null && st.Def.Kind is BuildKind.Pool;
    }

    // Water at the agent's feet: pool or slide.
    bool InPool()
    {
        int ci = A.W.CellAt(A.Pos);
        if (ci < 0) return false;
        var st = A.W.StructureAtCell(ci);
        return st != null && st.Def.Kind is BuildKind.Pool or BuildKind.WaterSlide;
    }

    // Dirty-flag driven: only touch uniforms when the guest's look or poncho state changed.
    void RefreshLook(Guest g)
    {
        // The poncho shows only in rain or storm, so the shirt colour comes back when the weather
        // clears, with no change to LookVersion.
        bool wantPoncho = g.Poncho && (g.W.Weather is Weather.Rain or Weather.Storm);
        if (g.LookVersion == _look && wantPoncho == _ponchoOn) return;
        _look = g.LookVersion; _ponchoOn = wantPoncho;
        // Seeding with the look version makes the hat colour repeat for the same look version
        // instead of changing every refresh.
        var r = new Rng(g.Id * 31 + _look);
        Mi.SetInstanceShaderParameter(ShirtP, Lin(wantPoncho ? new Color(0.98f, 0.82f, 0.1f) : g.Shirt));
        Mi.SetInstanceShaderParameter(Flags2P, new Vector4((wantPoncho || _sleeves) ? 1 : 0, _highlight ? 1 : 0, 0, 0));
        // A new hat needs a different mesh variant. Resetting _carry to 255 defeats UpdateMesh's
        // unchanged check.
        if ((int)g.Hat != _hat) { _hat = (int)g.Hat; Mi.SetInstanceShaderParameter(HatP, Lin(HatColor(g.Hat, r, g.Shirt))); _carry = (Carry)255; UpdateMesh(); }
    }

    // Joints j0..j3 always go to the shader; j4..j7 only when detail is wanted.
    public static void ApplyPose(MeshInstance3D mi, in Pose p, bool detail = true)
    {
        mi.SetInstanceShaderParameter(J0P, p.J0);
        mi.SetInstanceShaderParameter(J1P, p.J1);
        mi.SetInstanceShaderParameter(J2P, p.J2);
        mi.SetInstanceShaderParameter(J3P, p.J3);
        if (!detail) return;
        mi.SetInstanceShaderParameter(J4P, p.J4);
        mi.SetInstanceShaderParameter(J5P, p.J5);
        mi.SetInstanceShaderParameter(J6P, p.J6);
        mi.SetInstanceShaderParameter(J7P, p.J7);
    }

    static void ClearDetail(MeshInstance3D mi)
    {
        // Zeroing the detail joints keeps them from holding a stale pose once they stop being
        // updated.
        mi.SetInstanceShaderParameter(J4P, Vector4.Zero);
        mi.SetInstanceShaderParameter(J5P, Vector4.Zero);
        mi.SetInstanceShaderParameter(J6P, Vector4.Zero);
        mi.SetInstanceShaderParameter(J7P, Vector4.Zero);
    }

    public void SetHighlight(bool on)
    {
        if (on == _highlight) return;
        _highlight = on;
        bool mascot = A is StaffMember s2 && s2.Role == StaffRole.Entertainer;
        // The x slot is rebuilt from mascot, sleeves and poncho, so toggling the highlight never
        // uncovers arms.
        Mi.SetInstanceShaderParameter(Flags2P, new Vector4(mascot || _sleeves || _ponchoOn ? 1 : 0, on ? 1 : 0, 0, 0));
    }

    public void Update(float dt, Vector3 cam, bool animate)
    {
        bool shown = A.Visible && A.Anim != Anim.Hidden;
        Mi.Visible = shown;
        // The bubble is a separate node under the parent, so it has to be hidden here as well.
        if (!shown) { if (_bubble != null) _bubble.Visible = false; return; }

        _t += dt;
        var pos = A.Pos;
        var anim = A.Anim;
        // Surfing is skipped in the carry check because UpdateMesh stores Carry.None while
        // surfing. A held prop would otherwise differ from _carry on every frame.
        if (anim != _lastAnim) { _lastAnim = anim; UpdateMesh(); }
        else if (A.Carry != _carry && anim != Anim.Surf) UpdateMesh();
        if (A is Guest g) RefreshLook(g);

        // Reclined figures rest on the lounger surface when there is one.
        if (anim == Anim.Lie && OnLounger()) pos.Y += 0.38f;
        if (anim == Anim.Sit && A is Guest cg && cg.Child) pos.Y += 0f;  // legs dangle; pose handles it

        float s = _scale;
        if (animate)
        {
            var who = new Who { Child = _child, Old = A is Guest old && old.Age >= 65, Carry = A.Carry,
                Talking = A.BubbleTime > 0 && !string.IsNullOrEmpty(A.BubbleText) };
            // Dividing by a scale of at least 0.6 makes small figures read as moving faster for
            // their size.
            float move = A.MoveSpeed / MathF.Max(0.6f, _scale);
            float kind = Mathf.Clamp(move / 1.7f, 0.25f, 1.25f)
                         * (who.Old ? 0.8f : 1f) * (anim == Anim.Sleepwalk ? 0.6f : 1f);
            // The phase grows by speed × dt / (1.45 × scale × kind) × 2π. At speed 1.7, scale 1
            // and kind 1, that is about 7.37 rad per second, or about 1.17 stride cycles.
            _walk += A.MoveSpeed * dt / (1.45f * s * kind) * (float)(2 * Math.PI);
            var target = Pose.For(anim, _t, _ph, _walk, move, who);
            if (anim == Anim.Swim)
            {
                // Sink the body so the water line sits at the pool or shoreline depth.
                float depth = InPool() ? -0.12f : -0.3f;
                // The offset is divided by s because the transform scales the whole figure. At s 1
                // a pool gives -1.11 and the shoreline gives -1.29.
                target.BodyY = (depth - 0.06f) / s - 0.93f;
            }
            // Locomotion blends quickly; other states blend more slowly.
            bool moving = anim is Anim.Walk or Anim.Sleepwalk;
            // The exponential form keeps blending independent of frame rate. At 60 fps, k is about
            // 0.26 while walking and about 0.14 otherwise.
            float k = 1f - MathF.Exp(-dt * (moving ? 18f : 9f));
            _pose.Blend(target, k);
            // Blink and mouth snap straight to the target, because blending would smear them.
            _pose.Blink = target.Blink; _pose.Mouth = target.Mouth;
            // Detail joints only matter close up. Decide once per frame, not per bone.
            bool near = cam.DistanceSquaredTo(pos) < DetailDist * DetailDist;
            ApplyPose(Mi, _pose, near);
            if (!near && _detail) ClearDetail(Mi);   // reset once as it leaves rather than every frame after
            _detail = near;
        }

        // Girth widens X fully but depth only by 80%. A girth of 1.1 at scale 1 gives 1.1 wide and
        // 1.08 deep.
        var bas = new Basis(Vector3.Up, A.Yaw + _pose.Yaw).Scaled(new Vector3(s * _girth, s, s * (1f + (_girth - 1f) * 0.8f)));
        // Sway shifts the figure sideways along the agent's own heading, ignoring the pose's extra
        // yaw.
        pos += new Basis(Vector3.Up, A.Yaw) * new Vector3(_pose.Sway * s, 0, 0);
        Mi.Transform = new Transform3D(bas, pos);

        // Floating speech bubble, shown only near the camera and faded out as it expires.
        bool showLabel = A.BubbleTime > 0 && !string.IsNullOrEmpty(A.BubbleText) && cam.DistanceSquaredTo(pos) < 75 * 75;
        if (showLabel)
        {
            if (_bubble == null)
            {
                _bubble = new Label3D { Billboard = BaseMaterial3D.BillboardModeEnum.Enabled, FontSize = 44,
                    PixelSize = 0.0032f, OutlineSize = 12,
                    Modulate = new Color(1, 1, 0.96f, 1), OutlineModulate = new Color(0.08f, 0.08f, 0.1f, 0.92f),
                    AutowrapMode = TextServer.AutowrapMode.WordSmart, Width = 520,
                    VerticalAlignment = VerticalAlignment.Bottom, DoubleSided = true, RenderPriority = 2 };
                // The parent is used rather than the mesh, so the bubble does not inherit the
                // figure's scale and rotation. Its Position is therefore in the parent's space.
                Mi.GetParent().AddChild(_bubble);
            }
            _bubble.Visible = true;
            if (_bubble.Text != A.BubbleText) _bubble.Text = A.BubbleText;
            // At scale 1 the bubble sits 2.2 above the feet.
            _bubble.Position = pos + new Vector3(0, 1.95f * s + 0.25f, 0);
            // The bubble stays opaque until BubbleTime drops below 0.5, then fades to zero. At
            // 0.25 the alpha is 0.5.
            float fade = Mathf.Clamp(A.BubbleTime * 2f, 0f, 1f);
            _bubble.Modulate = new Color(1, 1, 0.96f, fade);
            _bubble.OutlineModulate = new Color(0.08f, 0.08f, 0.1f, 0.92f * fade);
        }
        else if (_bubble != null) _bubble.Visible = false;
    }

    /// <summary>
    /// The bubble is a sibling node, not a child of Mi, so it must be freed on its own.
    /// </summary>
    public void Free() { Mi.QueueFree(); _bubble?.QueueFree(); }
}
