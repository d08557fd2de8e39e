/*
 * Builds an offscreen 3D scene in its own SubViewport during _Ready: one row per selected pose (or
 * per pose-and-habit pair), each with a label, a ground or water strip and Frames copies of the
 * person mesh posed at successive times, then a light, an environment and an orthographic camera
 * sized to the grid. _Process waits 30 frames, then reads the viewport texture, writes it as a PNG
 * and quits the tree. Pose.ForceHabit is static state shared with the pose code; it is set for
 * each row and reset to -1 after the loop.
 */
using System.Collections.Generic;
using Godot;
using CampingManager.Sim;

namespace CampingManager.View;

// Dev tool for the style reference sheets: renders a body in a row of frames
// per pose, through the very same Pose + PersonView code the game runs, and
// saves the result as PNG. Child / Old / Talking switch the body to child /
// old-man / talker proportions.
public partial class PoseSheet : Node
{
    public string Anims;          // comma-separated Anim names; null = full sheet
    public string View = "front"; // camera heading: front / side / back / three
    public string OutPath = "user://poses.png";
    public string CarryName;
    /// <summary>
    /// Habits of 0 gives one row per pose with no habit forced.
    /// </summary>
    public int Frames = 6, Habits;
    public float Step = 0.3f, Start = 2f, Speed = 1.7f, Zoom = 1f;
    public bool Child, Old, Talking;
    /// <summary>
    /// Passed unchanged to Pose.For for every frame.
    /// </summary>
    public float Seed = 13.7f;
    /// <summary>
    /// Counts _Process calls; the save happens on the 30th.
    /// </summary>
    private int _frames;
    private bool _saved;
    private SubViewport _vp;
    private Node3D _root;

    private static readonly StringName SkinP = "c_skin", ShirtP = "c_shirt", PantsP = "c_pants",
        ShoesP = "c_shoes", HairP = "c_hair", HatP = "c_hat", FlagsP = "flags", Flags2P = "flags2";

    public override void _Ready()
    {
        Mats.Init();
        // Update mode Always makes the viewport render every frame although it is never shown on
        // screen.
        _vp = new SubViewport { RenderTargetUpdateMode = SubViewport.UpdateMode.Always, Msaa3D = Viewport.Msaa.Msaa4X, OwnWorld3D = true };
        AddChild(_vp);
        _root = new Node3D();
        _vp.AddChild(_root);

        var list = new List<Anim>();
        // Null or empty Anims takes every Anim except Hidden; otherwise unparsable names are
        // dropped and duplicates are kept.
        if (string.IsNullOrEmpty(Anims))
            foreach (Anim a in System.Enum.GetValues<Anim>()) { if (a != Anim.Hidden) list.Add(a); }
        else
            foreach (string n in Anims.Split(','))
                if (System.Enum.TryParse(n.Trim(), true, out Anim pa)) list.Add(pa);
        // A null or unknown carry name falls back to Carry.None.
        Carry carry = System.Enum.TryParse(CarryName ?? "", true, out Carry c) ? c : Carry.None;
        float bodyScale = Child ? 0.72f : 1f;

        // Any unrecognised View string falls through to front (yaw 0).
        float rootYaw = View switch { "side" => -Mathf.Pi / 2f, "back" => Mathf.Pi, "three" => -0.6f, _ => 0f };
        var stripeMat = new StandardMaterial3D { AlbedoColor = new Color(0.42f, 0.55f, 0.33f, 1f), Roughness = 1f };
        var ripeMat = new StandardMaterial3D { AlbedoColor = new Color(0.3f, 0.55f, 0.75f, 1f), Roughness = 0.3f };
        var rowHabit = new List<int>();   // habit of each expanded row (when Habits > 0)

        // Habits mode: each pose gets one row per habit, with the habit forced.
        if (Habits > 0)
        {
            // Example: Anims "Walk,Run" with Habits 3 becomes six rows, Walk 0..2 then Run 0..2,
            // with rowHabit running parallel to list.
            var base1 = new List<Anim>(list);
            list.Clear();
            foreach (Anim a in base1)
                for (int hi = 0; hi < Habits; hi++) { list.Add(a); rowHabit.Add(hi); }
        }

        for (int ri = 0; ri < list.Count; ri++)
        {
            Anim anim = list[ri];
            // Rows stack upward 2.5 units apart with the first row on top; for 3 rows, ri 0 sits
            // at 5 and ri 2 at 0.
            float rowZ = (list.Count - 1 - ri) * 2.5f;
            // Must be set before Pose.For is called for this row's frames; -1 means no habit is
            // forced.
            Pose.ForceHabit = Habits > 0 ? rowHabit[ri] : -1;
            bool water = anim == Anim.Swim || anim == Anim.Surf;
            _root.AddChild(new Label3D { Text = Habits > 0 ? $"{anim} {rowHabit[ri]}" : anim.ToString(), FontSize = 64, PixelSize = 0.004f,
                OutlineSize = 10, Modulate = new Color(1f, 1f, 0.95f, 1f), OutlineModulate = new Color(0.1f, 0.1f, 0.12f, 1f),
                HorizontalAlignment = HorizontalAlignment.Right, Position = new Vector3(-0.9f, rowZ + 0.9f, 0f) });
            // Ground strip under each row; swimming and surfing rows get a
            // lower water strip instead.
            _root.AddChild(new MeshInstance3D { Mesh = new BoxMesh { Size = new Vector3(Frames * 1.5f, 0.1f, 1.6f) },
                Position = new Vector3((Frames - 1) * 1.5f * 0.5f, rowZ - 0.05f + (water ? -0.3f : 0f), 0f),
                MaterialOverride = water ? ripeMat : stripeMat });
            // Columns sit 1.5 apart, so the strip, Frames*1.5 wide and centred at (Frames-1)*0.75,
            // leaves 0.75 of margin on each side.
            for (int col = 0; col < Frames; col++)
            {
                float rt = Start + col * Step;
                var who = new Who { Child = Child, Old = Old, Talking = Talking, Carry = carry };
                // Speed is "normal walk", so in sheet units walking (1.7) is 1.0.
                float unitSpeed = Speed / Mathf.Max(0.6f, bodyScale);
                // Example: an adult at Speed 1.7 gets unitSpeed 1.7 and sizeFactor 1. A child gets
                // unitSpeed 1.7/0.72 ≈ 2.36, and the factor 1.39 is clamped to 1.25.
                float sizeFactor = System.Math.Clamp(unitSpeed / 1.7f, 0.25f, 1.25f)
                    * (Old ? 0.8f : 1f) * (anim == Anim.Sleepwalk ? 0.6f : 1f);
                // The stride length shrinks with body size and sizeFactor, which raises the cycle
                // rate. An adult at rt 2 is about 2.34 cycles in.
                float phase = Speed * rt / (1.45f * bodyScale * sizeFactor) * Mathf.Tau;
                Pose pose = Pose.For(anim, rt, Seed, phase, unitSpeed, who);
                // For swim rows the body height is overridden, scaled inversely with bodyScale.
                if (anim == Anim.Swim) pose.BodyY = -0.36f / bodyScale - 0.93f;
                // Surf rows never show the carried item. The fourth argument is 1 for Lie and
                // Stargaze, 2 for Surf and 0 otherwise.
                var node = new MeshInstance3D { Mesh = PersonModel.Get(1, 0, anim == Anim.Surf ? Carry.None : carry,
                    anim == Anim.Lie || anim == Anim.Stargaze ? 1 : anim == Anim.Surf ? 2 : 0, 1) };
                _root.AddChild(node);
                // Sway is applied along the view-rotated x axis and scaled with the body.
                Vector3 at = new Vector3(col * 1.5f, rowZ, 0f) + new Basis(Vector3.Up, rootYaw) * new Vector3(pose.Sway * bodyScale, 0f, 0f);
                node.Transform = new Transform3D(new Basis(Vector3.Up, rootYaw + pose.Yaw).Scaled(Vector3.One * bodyScale), at);
                Paint(node);
                PersonView.ApplyPose(node, pose, true);
            }
        }
        // Reset so that pose code running after the sheet is not forced to a habit.
        Pose.ForceHabit = -1;

        _root.AddChild(new DirectionalLight3D { RotationDegrees = new Vector3(-40f, -30f, 0f), ShadowEnabled = true, LightEnergy = 1.1f });
        _root.AddChild(new WorldEnvironment { Environment = new Godot.Environment { BackgroundMode = Godot.Environment.BGMode.Color,
            BackgroundColor = new Color(0.55f, 0.68f, 0.8f, 1f), AmbientLightSource = Godot.Environment.AmbientSource.Color,
            AmbientLightColor = new Color(0.75f, 0.78f, 0.85f, 1f), AmbientLightEnergy = 0.7f, TonemapMode = Godot.Environment.ToneMapper.Aces } });

        // Example: 6 frames and 4 rows give w 10.7 and h 10.3, so a 1070x1030 pixel viewport at
        // Zoom 1.
        float w = (Frames - 1) * 1.5f + 3.2f, h = list.Count * 2.5f + 0.3f;   // pad keeps hats/arms/label in frame
        _vp.Size = new Vector2I((int)(w * 100f * Zoom), (int)(h * 100f * Zoom));
        // The -0.8 shift pulls the frame left to take in the labels, which sit at x -0.9.
        var center = new Vector3((Frames - 1) * 1.5f * 0.5f - 0.8f, h * 0.5f - 0.55f, 0f);
        var cam = new Camera3D { Projection = Camera3D.ProjectionType.Orthogonal, Size = h, KeepAspect = Camera3D.KeepAspectEnum.Height };
        _root.AddChild(cam);
        // The camera is orthographic, so its distance of 40 only affects clipping, not scale; the
        // slight raise tilts the view down.
        cam.LookAtFromPosition(center + new Vector3(0f, 0.12f, 1f).Normalized() * 40f, center, Vector3.Up);
        cam.Current = true;
    }

    private void Paint(MeshInstance3D mi)
    {
        // Colours are converted from sRGB to linear before being passed as instance parameters,
        // with w set to 0.
        static Vector4 Lin(Color c)
        {
            Color l = c.SrgbToLinear();
            return new Vector4(l.R, l.G, l.B, 0f);
        }
        mi.SetInstanceShaderParameter(SkinP, Lin(new Color("#e0b08a")));
        mi.SetInstanceShaderParameter(ShirtP, Lin(new Color("#d9483b")));
        mi.SetInstanceShaderParameter(PantsP, Lin(new Color("#2f4a7a")));
        mi.SetInstanceShaderParameter(ShoesP, Lin(new Color("#f2f2f2")));
        mi.SetInstanceShaderParameter(HairP, Lin(new Color("#4a2f1e")));
        mi.SetInstanceShaderParameter(HatP, Lin(new Color("#f1c40f")));
        // The x component is 1 only for child bodies.
        mi.SetInstanceShaderParameter(FlagsP, new Vector4(Child ? 1f : 0f, 0, 0, 0));
        mi.SetInstanceShaderParameter(Flags2P, Vector4.Zero);
    }

    public override void _Process(double delta)
    {
        // The _saved flag makes the save and quit run once.
        if (_saved || ++_frames < 30) return;
        _saved = true;
        Image img = _vp.GetTexture().GetImage();
        // Godot virtual paths are turned into OS paths; any other path is used as given.
        string path = OutPath.StartsWith("user://") || OutPath.StartsWith("res://") ? ProjectSettings.GlobalizePath(OutPath) : OutPath;
        Error err = img.SavePng(path);
        GD.Print(err == Error.Ok ? "Pose sheet saved: " + path : $"Pose sheet failed: {err}");
        GetTree().Quit();
    }
}
