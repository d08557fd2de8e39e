/*
 * Builds Godot nodes for smoke, steam, water jets, flies, sparks and a flame quad, and returns
 * them without a parent. The draw and process materials live in static fields. Each one is created
 * on first use and then shared by every later node, so editing a cached material changes every
 * effect that uses it. The Soft property generates a 64×64 radial alpha texture once and supplies
 * it to smoke, water and sparks. Billboard, Fade and Ramp are helpers that build the materials,
 * colour ramps and scale curves the effect builders plug into particle settings.
 */
namespace CampingManager.View;
using Godot;

/// <summary>程序化火焰/烟/喷水/蝇群/火星特效。
/// 粒子贴图全是运行时生成的，不依赖外部贴图文件。</summary>
public static class Fx
{
    static ShaderMaterial? _flameMat;
    static StandardMaterial3D? _smokeMat, _dropMat, _flyMat, _sparkMat;
    static ParticleProcessMaterial? _smokeProc, _jetProc, _flyProc, _sparkProc, _steamProc;
    static Texture2D? _soft;

    /// <summary>
    /// The material uses vertex colour as albedo, so the ColorRamp of the process material tints
    /// and fades each particle. Culling is off and shading is unshaded. The additive flag is set
    /// only for sparks.
    /// </summary>
    static StandardMaterial3D Billboard(Color c, bool additive, Texture2D? tex = null)
    {
        var m = new StandardMaterial3D
        {
            ShadingMode = BaseMaterial3D.ShadingModeEnum.Unshaded,
            BillboardMode = BaseMaterial3D.BillboardModeEnum.Particles,
            Transparency = BaseMaterial3D.TransparencyEnum.Alpha,
            VertexColorUseAsAlbedo = true,
            AlbedoColor = c, AlbedoTexture = tex,
            CullMode = BaseMaterial3D.CullModeEnum.Disabled,
        };
        if (additive) m.BlendMode = BaseMaterial3D.BlendModeEnum.Add;
        return m;
    }

    /// <summary>64×64 径向软贴图（Godot4 用 CreateFromImage；旧版 ImageTexture.New() 已废弃）。</summary>
    public static Texture2D Soft
    {
        get
        {
            if (_soft != null) return _soft;
            var img = Image.CreateEmpty(64, 64, false, Image.Format.Rgba8);
            for (int y = 0; y < 64; y++)
                for (int x = 0; x < 64; x++)
                {
                    // Each pixel centre is mapped to the range -1..1; pixel 0 maps to about
                    // -0.984. Corners with r > 1 become fully transparent.
                    float dx = (x + 0.5f) / 64 * 2 - 1, dy = (y + 0.5f) / 64 * 2 - 1;
                    float r = Mathf.Sqrt(dx * dx + dy * dy);
                    float a = Mathf.Clamp(1 - r, 0, 1);
                    // smoothstep 让中心与边缘更柔和，粒子叠加更像连续体
                    a = a * a * (3 - 2 * a);
                    img.SetPixel(x, y, new Color(1, 1, 1, a));
                }
            // Mipmaps are built on the image before it is turned into a texture, so the texture
            // carries them.
            img.GenerateMipmaps(false);
            var tex = ImageTexture.CreateFromImage(img);
            _soft = tex;
            return tex;
        }
    }

    /// <summary>
    /// Stops are a transparent version of a at 0, a at peak, and a transparent version of b at 1.
    /// Only the RGB of b is used, because its alpha is replaced with 0.
    /// </summary>
    static Gradient Fade(Color a, Color b, float peak = 0.15f)
    {
        var g = new Gradient();
        g.Offsets = new float[] { 0f, peak, 1f };
        g.Colors = new Color[] { new Color(a, 0f), a, new Color(b, 0f) };
        return g;
    }

    /// <summary>渐变上升烟尘（变大、变浅消散）。steam 改白色。</summary>
    public static GpuParticles3D Smoke(float scale = 1f, bool steam = false)
    {
        // Smoke and steam share one draw material; they differ only in their process material.
        _smokeMat ??= Billboard(Colors.White, false, Soft);
        _smokeProc ??= new ParticleProcessMaterial
        {
            Direction = Vector3.Up, Spread = 12f, InitialVelocityMin = 0.4f, InitialVelocityMax = 0.8f,
            Gravity = new Vector3(0.25f, 0.18f, 0.1f),
            ScaleMin = 0.6f, ScaleMax = 1f,
            // 尺寸逐渐变大、变浅：ScaleCurve 0.4 → 2.6
            ScaleCurve = new CurveTexture { Curve = Ramp(0.4f, 2.6f) },
            // 色柱：由深灰→略浅灰，但整体变淡（A 0.45）使上层"更浅/更灰"
            ColorRamp = new GradientTexture1D
            {
                Gradient = Fade(new Color(0.55f, 0.55f, 0.55f, 0.45f),
                                 new Color(0.7f, 0.7f, 0.72f, 1f), 0.15f),
            },
            EmissionShape = ParticleProcessMaterial.EmissionShapeEnum.Sphere, EmissionSphereRadius = 0.12f,
            DampingMin = 0.1f, DampingMax = 0.3f,
        };
        // Steam uses a narrower spread, smaller particles and a whiter, fainter ramp than smoke.
        _steamProc ??= new ParticleProcessMaterial
        {
            Direction = Vector3.Up, Spread = 8f, InitialVelocityMin = 0.5f, InitialVelocityMax = 0.9f,
            Gravity = new Vector3(0.1f, 0.2f, 0f),
            ScaleMin = 0.4f, ScaleMax = 0.7f,
            ScaleCurve = new CurveTexture { Curve = Ramp(0.5f, 2.2f) },
            ColorRamp = new GradientTexture1D
            {
                Gradient = Fade(new Color(0.95f, 0.95f, 0.95f, 0.35f),
                                 new Color(1f, 1f, 1f, 1f), 0.15f),
            },
        };
        // 14 particles over a 4.5 s lifetime emit roughly one every 0.32 s.
        var p = new GpuParticles3D { Amount = 14, Lifetime = 4.5 };
        p.ProcessMaterial = steam ? _steamProc : _smokeProc;
        p.CastShadow = GeometryInstance3D.ShadowCastingSetting.Off;
        // The scale argument resizes only the quad, not the particle motion or the culling box.
        p.DrawPass1 = new QuadMesh { Size = new Vector2(0.6f, 0.6f) * scale, Material = _smokeMat };
        // The culling box spans y from -1 to 9 and 8 m across, so rising smoke is not culled while
        // it is above the emitter.
        p.VisibilityAabb = new Aabb(new Vector3(-4, -1, -4), new Vector3(8, 10, 8));
        p.FixedFps = 30; // 低帧率节能（次要特效低 FPS 肉眼难辨）
        return p;
    }

    static Curve Ramp(float a, float b)
    {
        // MaxValue is raised to the larger endpoint; otherwise a value such as 2.6 would be
        // clamped to the Curve's default maximum of 1.
        var c = new Curve { MaxValue = Mathf.Max(a, b) };
        // Both points have zero tangents, so the curve eases in and out between a and b instead of
        // rising linearly.
        c.AddPoint(new Vector2(0, a), 0, 0, Curve.TangentMode.Free, Curve.TangentMode.Free);
        c.AddPoint(new Vector2(1, b), 0, 0, Curve.TangentMode.Free, Curve.TangentMode.Free);
        return c;
    }

    /// <summary>喷起的水花。speed 为初速度上限，spread 为散射角，amount 为粒子数。</summary>
    public static GpuParticles3D WaterJet(float speed = 2.6f, float spread = 9f, int amount = 90)
    {
        _dropMat ??= Billboard(new Color(0.85f, 0.92f, 1f, 0.8f), false, Soft);
        // The cache is rebuilt whenever spread or speed differs exactly from the cached values.
        // Jets created earlier keep the material they were given.
        if (_jetProc == null || _jetProc.Spread != spread || _jetProc.InitialVelocityMax != speed)
            _jetProc = new ParticleProcessMaterial
            {
                Direction = Vector3.Up, Spread = spread,
                InitialVelocityMin = speed * 0.85f, InitialVelocityMax = speed,
                Gravity = new Vector3(0, -9.8f, 0),
                // 自身消散：ScaleMin/Max 开，颜色随生命消散
                ScaleMin = 0.6f, ScaleMax = 1.2f,
                ColorRamp = new GradientTexture1D
                {
                    Gradient = Fade(new Color(0.9f, 0.95f, 1f, 0.75f), new Color(0.9f, 0.95f, 1f, 1f), 0.05f),
                },
            };
        // At speed 2.6 against -9.8 gravity, a drop peaks after about 0.27 s at about 0.34 m, well
        // within the 1.1 s life.
        var p = new GpuParticles3D { Amount = amount, Lifetime = 1.1, ProcessMaterial = _jetProc };
        p.CastShadow = GeometryInstance3D.ShadowCastingSetting.Off;
        p.DrawPass1 = new QuadMesh { Size = new Vector2(0.07f, 0.07f), Material = _dropMat };
        p.VisibilityAabb = new Aabb(new Vector3(-3, -3, -3), new Vector3(6, 6, 6));
        return p;
    }

    /// <summary>蝇群：湍流驱动的极小黑点在球形范围内乱飞。</summary>
    public static GpuParticles3D Flies()
    {
        // This material has no texture and no transparency, so each fly is drawn as a solid dark
        // square.
        _flyMat ??= new StandardMaterial3D { ShadingMode = BaseMaterial3D.ShadingModeEnum.Unshaded,
            AlbedoColor = new Color(0.03f, 0.03f, 0.03f, 1f), BillboardMode = BaseMaterial3D.BillboardModeEnum.Particles };
        _flyProc ??= new ParticleProcessMaterial
        {
            EmissionShape = ParticleProcessMaterial.EmissionShapeEnum.Sphere, EmissionSphereRadius = 1.4f,
            Gravity = Vector3.Zero, InitialVelocityMin = 0.5f, InitialVelocityMax = 1.5f, Spread = 180f,
            TurbulenceEnabled = true, TurbulenceNoiseStrength = 6f, TurbulenceNoiseScale = 1.2f,
            TurbulenceNoiseSpeed = new Vector3(0.6f, 0.4f, 0.6f), TurbulenceInfluenceMin = 0.3f, TurbulenceInfluenceMax = 0.6f,
        };
        // Preprocess equals Lifetime, so the swarm appears already full as soon as it is added.
        var p = new GpuParticles3D { Amount = 26, Lifetime = 3, Preprocess = 3, ProcessMaterial = _flyProc };
        p.CastShadow = GeometryInstance3D.ShadowCastingSetting.Off;
        p.DrawPass1 = new QuadMesh { Size = new Vector2(0.035f, 0.035f), Material = _flyMat };
        p.VisibilityAabb = new Aabb(new Vector3(-4, -4, -4), new Vector3(8, 8, 8));
        return p;
    }

    /// <summary>向上射出的火星（加色混合）。</summary>
    public static GpuParticles3D Sparks()
    {
        // Additive blending makes overlapping sparks brighter.
        _sparkMat ??= Billboard(new Color(1f, 0.6f, 0.2f, 1f), additive: true, tex: Soft);
        _sparkProc ??= new ParticleProcessMaterial
        {
            Direction = Vector3.Up, Spread = 25f, InitialVelocityMin = 1f, InitialVelocityMax = 2.4f,
            Gravity = new Vector3(0, 0.4f, 0),
            ScaleMin = 0.4f, ScaleMax = 1f,
            ColorRamp = new GradientTexture1D
            {
                Gradient = Fade(new Color(1f, 0.75f, 0.3f, 1f), new Color(1f, 0.2f, 0.05f, 1f), 0.05f),
            },
            EmissionShape = ParticleProcessMaterial.EmissionShapeEnum.Sphere, EmissionSphereRadius = 0.25f,
            TurbulenceEnabled = true, TurbulenceNoiseStrength = 2f,
        };
        // No VisibilityAabb is set here, so the node's default culling box applies.
        var p = new GpuParticles3D { Amount = 16, Lifetime = 1.4, ProcessMaterial = _sparkProc };
        p.CastShadow = GeometryInstance3D.ShadowCastingSetting.Off;
        p.DrawPass1 = new QuadMesh { Size = new Vector2(0.05f, 0.05f), Material = _sparkMat };
        return p;
    }

    /// <summary>程序化火焰面片，size 为整体缩放，底部对齐原点。</summary>
    public static MeshInstance3D Flame(float size = 1f)
    {
        _flameMat ??= new ShaderMaterial { Shader = Shaders.Flame };
        // The parameter is set again on every call, even though the material is shared.
        _flameMat.SetShaderParameter("noise_tex", Mats.NoiseTex);
        var mi = new MeshInstance3D();
        // The quad is 1.3 × size tall and its centre is lifted 0.6 × size. Its bottom therefore
        // sits at -0.05 × size and its top at 1.25 × size.
        mi.Mesh = new QuadMesh { Size = new Vector2(0.9f, 1.3f) * size, Material = _flameMat,
                                 CenterOffset = new Vector3(0, 0.6f * size, 0) };
        mi.CastShadow = GeometryInstance3D.ShadowCastingSetting.Off;
        return mi;
    }
}
