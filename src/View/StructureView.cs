/*
 * Builds the 3D nodes for one placed structure from its StructModel and updates them every frame
 * from world state. Build creates several parts: the main mesh or tree, an optional spinning part,
 * signs, lights, fire, smoke, a water jet, a pool surface and up to three show spotlights. Rebuild
 * frees all child nodes and runs Build again when the hedge mask changes. Update runs once per
 * frame from the owning layer and drives the pop-in scale, light and particle visibility, spin
 * speed, flies for dirt and an out-of-order marker created on first need. The near flag turns off
 * most emitters and lights, so far structures cost little.
 */
using Godot;
using System;
using System.Collections.Generic;
using CampingManager.Core;
using CampingManager.Sim;
using CampingManager.Content;

namespace CampingManager.View;

/// <summary>
/// One placed building or gift: meshes + lights + visual state.
/// Plays a quick pop-in when placed and reacts to opening / dirt / brokenness.
/// </summary>
public sealed class StructureView
{
    public readonly Structure S;
    public readonly Node3D Root;
    readonly World _w;
    readonly List<OmniLight3D> _lights = new();
    readonly List<SpotLight3D> _show = new();
    StructModel _m;
    MeshInstance3D _mesh, _flame, _cone;
    GpuParticles3D _smoke, _sparks, _fountain, _flies;
    Label3D _broken;
    MeshInstance3D _spin;
    float _spinAngle, _spinRate;
    /// <summary>
    /// Hedge neighbour mask. It starts at -1, so the first real assignment always differs and
    /// triggers a rebuild, while Build treats -1 as 0.
    /// </summary>
    int _mask = -1;
    /// <summary>
    /// Pop-in progress from 0 to 1; at 1 no animation runs.
    /// </summary>
    float _pop = 1;
    /// <summary>
    /// Seconds since creation; drives the fire flicker, the marker bobbing and the show-light
    /// motion.
    /// </summary>
    float _t;

    public StructureView(World w, Structure s, Node3D parent)
    {
        _w = w; S = s;
        Root = new Node3D { Name = $"S{s.Id}" };
        parent.AddChild(Root);
        Root.Position = s.Center;
        // Hedges keep zero yaw because their connection mask is measured along world axes; every
        // other kind uses the structure's yaw.
        Root.Rotation = new Vector3(0, s.Def.Kind == BuildKind.Hedge ? 0 : s.Yaw, 0);
        Build();
    }

    /// <summary>
    /// Setting the same value does nothing; a new value rebuilds every child node so the model for
    /// that mask is used.
    /// </summary>
    public int HedgeMask { get => _mask; set { if (value == _mask) return; _mask = value; Rebuild(); } }

    void Rebuild()
    {
        // QueueFree is deferred, so the references below are cleared to stop Update from touching
        // nodes that are about to be freed; _flies must be null for Update to create a fresh
        // swarm.
        foreach (var c in Root.GetChildren()) c.QueueFree();
        _lights.Clear(); _show.Clear();
        _flame = null; _smoke = _sparks = _fountain = _flies = null; _broken = null; _cone = null; _spin = null;
        Build();
    }

    void Build()
    {
        var s = S;
        // Negative masks, such as the initial -1, are clamped to 0 for the model lookup.
        _m = StructureModels.Get(s.Def.Kind, s.Variant, Math.Max(0, _mask));
        if (_m.Tree.HasValue)
        {
            // The variant picks one of three tree shapes and a yaw, so neighbouring trees look
            // different.
            _mesh = new MeshInstance3D { Mesh = TreeFactory.Get(_m.Tree.Value, s.Variant % 3) };
            _mesh.Scale = Vector3.One * s.Scale;
            _mesh.Rotation = new Vector3(0, s.Variant * 0.37f, 0);
            Root.AddChild(_mesh);
        }
        else if (_m.Mesh != null)
        {
            _mesh = new MeshInstance3D { Mesh = _m.Mesh };
            if (s.Def.Kind == BuildKind.Gnome) _mesh.Scale = Vector3.One * 1.5f;
            // Pitch items and small props stop drawing beyond 220 units.
            if (s.Def.Category == "Pitches" || s.Def.Kind is BuildKind.FlowerBed or BuildKind.Bin or BuildKind.Gnome)
                _mesh.VisibilityRangeEnd = 220;
            Root.AddChild(_mesh);
        }

        if (_m.Spin != null)
        {
            _spin = new MeshInstance3D { Mesh = _m.Spin, Position = _m.SpinPivot, Basis = _m.SpinBasis };
            _spinAngle = s.Id * 0.7f;
            Root.AddChild(_spin);
        }

        foreach (var sp in _m.Signs)
        {
            // The translated template has its {name}, {number} and {camp} placeholders filled from
            // the structure and the map.
            string txt = Loc.T(sp.Text).Replace("{name}", FacilityNames.Display(s.Name))
                .Replace("{number}", s.Number.ToString()).Replace("{camp}", Loc.T(_w.Map.CampName));
            var sign = new Label3D
            {
                Text = txt, PixelSize = sp.Size, FontSize = 48,
                Position = sp.Pos,
                Rotation = new Vector3(0, sp.Yaw, 0),
                Modulate = sp.Color,
                OutlineSize = 0,
                Shaded = !sp.Glow, DoubleSided = false,
                AlphaCut = Label3D.AlphaCutMode.OpaquePrepass,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
            // The draw range grows with label size: Size 0.01 gives 0.01*48*260 = 124.8. Sizes
            // below about 0.002 clamp to 25, and large labels cap at 260.
            sign.VisibilityRangeEnd = Math.Clamp(sp.Size * 48 * 260, 25, 260);
            Root.AddChild(sign);
        }

        foreach (var l in _m.Lights)
        {
            // Lights start hidden until Update shows them, and they fade out between 120 and 160
            // units from the camera.
            var ln = new OmniLight3D
            {
                Position = l.Pos, LightColor = l.Color, OmniRange = l.Range, LightEnergy = l.Energy,
                ShadowEnabled = false, Visible = false, OmniAttenuation = 1.3f,
                DistanceFadeEnabled = true, DistanceFadeBegin = 120, DistanceFadeLength = 40
            };
            Root.AddChild(ln);
            _lights.Add(ln);
        }

        if (_m.Fire is { } fp)
        {
            // Sparks sit half a unit above the flame; Update toggles both together.
            _flame = Fx.Flame(1f);
            _flame.Position = fp;
            Root.AddChild(_flame);
            _sparks = Fx.Sparks();
            _sparks.Position = fp + Vector3.Up * 0.5f;
            Root.AddChild(_sparks);
        }
        if (_m.Smoke is { } sp2)
        {
            // Campfire smoke is larger, and showers and the weather machine get dark smoke.
            float sz = s.Def.Kind == BuildKind.Campfire ? 1.4f : 0.9f;
            bool dark = s.Def.Kind is BuildKind.Showers or BuildKind.WeatherMachine;
            _smoke = Fx.Smoke(sz, dark);
            _smoke.Position = sp2;
            Root.AddChild(_smoke);
        }
        if (_m.Fountain is { } fp2)
        {
            _fountain = Fx.WaterJet(2.6f, 9, 90);
            _fountain.Position = fp2;
            Root.AddChild(_fountain);
        }
        if (_m.Pool is { } pool)
        {
            // One pool material is shared by all structures and created on first use.
            _poolMat ??= MakePoolMat();
            var surf = new MeshInstance3D();
            surf.Mesh = new PlaneMesh { Size = pool.Size, Material = _poolMat };
            surf.Position = new Vector3(pool.GetCenter().X, StructureModels.PoolWaterY, pool.GetCenter().Y);
            surf.CastShadow = GeometryInstance3D.ShadowCastingSetting.Off;
            Root.AddChild(surf);
        }
        foreach (var sh in _m.Show)
        {
            // At most three show spotlights are made, even if the model lists more.
            if (_show.Count >= 3) break;
            var sl = new SpotLight3D
            {
                Position = sh, SpotRange = 14, SpotAngle = 22,
                LightEnergy = 6, ShadowEnabled = false, Visible = false,
                LightVolumetricFogEnergy = 2
            };
            Root.AddChild(sl);
            // Gives the initial aim; Update re-aims every light each frame while the show is on.
            sl.Transform = new Transform3D(Basis.Identity, sh).LookingAt(new Vector3(sh.X * 0.3f, 0.9f, -2.8f), Vector3.Up);
            _show.Add(sl);
        }
    }

    static ShaderMaterial _poolMat;
    static ShaderMaterial MakePoolMat()
    {
        var m = new ShaderMaterial { Shader = Shaders.PoolWater };
        m.SetShaderParameter("noise_tex", Mats.NoiseTex);
        return m;
    }

    /// <summary>Starts the scale-in pop.</summary>
    public void PopIn()
    {
        _pop = 0;
        // Flattens the root to 5% height; Update grows it back.
        Root.Scale = new Vector3(1, 0.05f, 1);
    }

    public void Update(float dt, float night, bool near)
    {
        _t += dt;
        var s = S;
        if (_pop < 1)
        {
            // Progress advances 2.6 per second, so the pop lasts about 0.38 s.
            _pop = MathF.Min(1, _pop + dt * 2.6f);
            // Overshoot wobble whose size shrinks with (1 - _pop), so it is exactly 1 once _pop
            // reaches 1.
            float over = 1 + MathF.Sin(_pop * MathF.PI * 2.2f) * (1 - _pop) * 0.35f;
            float a = MathUtil.Smooth(0, 0.35f, _pop);
            // Width goes from 0.6 to 1 and height from 0.05 to 1 as a rises, with a taken by
            // MathUtil.Smooth over the first 0.35 of progress.
            Root.Scale = new Vector3(Mathf.Lerp(0.6f, 1, a), Mathf.Lerp(0.05f, 1, a) * over, Mathf.Lerp(0.6f, 1, a));
        }

        // Model lights follow night and the world light switch; the fire branch below overrides
        // this for fire structures.
        bool on = night > 0.35f && _w.LightsOn;
        foreach (var l in _lights) l.Visible = on && near;
        float h = _w.Clock.Hour;
        if (_flame != null)
        {
            // Fire burns while the structure is open and not broken, or whenever anyone is inside.
            bool live = (s.Def.IsOpen(h) && !s.Broken) || s.Inside > 0;
            _flame.Visible = live;
            _sparks.Emitting = live && near;
            if (_smoke != null) _smoke.Emitting = live && near;
            foreach (var l in _lights)
            {
                l.Visible = live && near;
                // Two sine waves give a flicker with energy between 1.4 and 2.6.
                l.LightEnergy = 2.0f + MathF.Sin(_t * 13) * 0.25f + MathF.Sin(_t * 7.3f + 1) * 0.35f;
            }
        }
        else if (_smoke != null)
        {
            // Each kind has its own smoke rule, and unlisted kinds never smoke.
            bool em = s.Def.Kind switch
            {
                BuildKind.SnackBar => s.Def.IsOpen(h),
                BuildKind.Showers => s.Inside > 0,
                BuildKind.Glamping => s.Units.Count > 0 && s.Units[0].Occupant != null && (h > 18 || h < 9),
                BuildKind.Bakery or BuildKind.Sauna or BuildKind.HotTub => s.IsUsable(_w),
                BuildKind.Laundrette => s.Inside > 0,
                BuildKind.BbqGrill => s.Points.Exists(p => p.Occupant != null && p.Anim == Anim.Grill),
                BuildKind.BoffinShed => true,
                BuildKind.PizzaOven => s.Def.IsOpen(h) && !s.Broken,
                BuildKind.WeatherMachine => true,
                _ => false
            };
            _smoke.Emitting = em && near;
        }
        if (_fountain != null)
            _fountain.Emitting = near && _w.LightsOn && (s.Def.Kind is not (BuildKind.SplashPad or BuildKind.WaterSlide) || s.IsUsable(_w));

        // spinning bits
        if (_spin != null)
        {
            float want = s.Def.Kind switch
            {
                BuildKind.Carousel => s.Inside > 0 && !s.Broken ? 1f : 0,
                BuildKind.WindTurbine => _w.Weather switch
                {
                    Weather.Storm => 5f, Weather.Rain => 3.2f, Weather.Cloudy => 2f, Weather.Sunny => 1.2f, _ => 0.6f
                },
                _ => s.IsUsable(_w) ? 1f : 0f
            };
            // The rate eases toward its target by 0.6 per second, so a carousel takes about 1.7 s
            // to reach full speed or to stop.
            _spinRate = Mathf.MoveToward(_spinRate, want, dt * 0.6f);
            // The angle only advances near the camera, but the rate keeps easing while far away.
            if (_spinRate > 0.001f && near)
            {
                // Wrapping to Tau keeps the angle small, so float precision holds over long runs.
                _spinAngle = (_spinAngle + _spinRate * _m.SpinSpeed * dt) % Mathf.Tau;
                _spin.Basis = _m.SpinBasis * new Basis(_m.SpinAxis, _spinAngle);
            }
        }

        // Flies appear above 55 dirt. The node is created the first time it is needed and kept,
        // and afterwards only its emitting is toggled.
        bool dirty = s.Dirt > 55 && near;
        if (dirty && _flies == null)
        {
            _flies = Fx.Flies();
            _flies.Position = new Vector3(0, 1.4f, 0);
            Root.AddChild(_flies);
        }
        if (_flies != null)
        {
            _flies.Emitting = dirty;
            // Dirt 56 gives 22 flies; the count stays between 8 and 40.
            _flies.Amount = Math.Clamp((int)(s.Dirt / 2.5f), 8, 40);
        }

        // The out-of-order label and cone are created the first time the structure breaks, then
        // only shown or hidden.
        if (s.Broken && _broken == null)
        {
            _broken = new Label3D
            {
                Text = Loc.T("OUT OF ORDER"), Billboard = BaseMaterial3D.BillboardModeEnum.Enabled,
                FontSize = 56, PixelSize = 0.008f, OutlineSize = 10,
                Modulate = new Color(1, 0.25f, 0.15f), OutlineModulate = new Color(0.1f, 0, 0),
                Position = new Vector3(0, _m.Height + 0.8f, 0), NoDepthTest = false
            };
            Root.AddChild(_broken);
            // The cone sits one unit to the side, at z = half of D*3 plus 0.4, so D = 2 gives z =
            // 3.4.
            _cone = new MeshInstance3D { Mesh = ConeMesh(), Position = new Vector3(1, 0, s.Def.D * 3 * 0.5f + 0.4f) };
            Root.AddChild(_cone);
        }
        if (_broken != null)
        {
            _broken.Visible = s.Broken;
            _cone.Visible = s.Broken;
            // The label bobs 0.12 units up and down while broken.
            if (s.Broken) _broken.Position = new Vector3(0, _m.Height + 0.8f + MathF.Sin(_t * 2.5f) * 0.12f, 0);
        }

        if (_show.Count > 0)
        {
            // Show lights need the show flag and a lower night threshold (0.1) than the model
            // lights (0.35).
            bool on2 = s.ShowOn && night > 0.1f;
            for (int i = 0; i < _show.Count; i++)
            {
                var l = _show[i];
                l.Visible = on2 && near;
                if (on2)
                {
                    // Lights sit a third of the hue circle apart, and the colours repeat about
                    // every 6.7 s.
                    float hue = (_t * 0.15f + i * 0.33f) % 1f;
                    l.LightColor = Color.FromHsv(hue, 0.75f, 1f);
                    var to = l.Position;
                    var aim = new Vector3(MathF.Sin(_t * 0.9f + i * 2.1f) * 3, 0.9f, -2.8f + MathF.Cos(_t * 0.7f + i) * 0.8f);
                    l.Transform = new Transform3D(Basis.Identity, to).LookingAt(aim, Vector3.Up);
                }
            }
        }
    }

    static ArrayMesh _cone0;
    /// <summary>
    /// The cone mesh is built once and shared by every view.
    /// </summary>
    static ArrayMesh ConeMesh()
    {
        if (_cone0 != null) return _cone0;
        var k = new MeshKit();
        k.Set(Mat.Plastic, new Color(0.95f, 0.35f, 0.05f));
        k.Box(new Vector3(0, 0.02f, 0), new Vector3(0.42f, 0.04f, 0.42f));
        k.Cyl(new Vector3(0, 0.04f, 0), new Vector3(0, 0.72f, 0), 0.16f, 0.025f, 12);
        k.Set(Mat.Plastic, new Color(0.95f, 0.95f, 0.95f));
        k.Cyl(new Vector3(0, 0.3f, 0), new Vector3(0, 0.42f, 0), 0.115f, 0.095f, 12, false, false);
        return _cone0 = k.Commit();
    }

    /// <summary>
    /// Queues the root and so all of its children for deletion.
    /// </summary>
    public void Free() => Root.QueueFree();
}
