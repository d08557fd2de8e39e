/*
 * Builds the view's shared textures and materials once, generating every texture in code from
 * noise and seeded random numbers. Get calls Init on first use. Init registers the global shader
 * uniforms, fills the public texture fields, then fills a 22-slot array indexed by Mat. The
 * texture fields stay null until Init has run. Most materials take albedo from vertex colours, and
 * tri-planar ones multiply that by a near-grey texture.
 */
using System;
using Godot;
using CampingManager.Core;
using CampingManager.Sim;
using Noise = CampingManager.Core.Noise;

namespace CampingManager.View;

/// <summary>
/// Procedural textures + materials. Everything is generated from noise at startup; there are
/// no texture files. A small fixed set of shared materials and shared tri-planar textures.
///
/// Some materials reference the shared global "night_light" shader uniform.
/// </summary>
public static class Mats
{
    /// <summary>
    /// Stays null until Init runs and serves as the initialised flag.
    /// </summary>
    static Material[]? _mats;

    public static ImageTexture? WoodTex, PlasterTex, RoofTex, CanvasTex, LeafTex, NoiseTex,
                                GrassBladeTex, BarkTex, TileTex, GravelTex, WheatTex;

    /// <summary>
    /// Converts the vertex colour from sRGB to linear and emits it. The glow grows with night_light
    /// and is scaled by vertex alpha, so alpha 0 gives no emission.
    /// </summary>
    const string LightCode =
        "shader_type spatial;\n" +
        "global uniform float night_light;\n" +
        "void fragment() {\n" +
        "\tvec3 c = pow(COLOR.rgb, vec3(2.2));\n" +
        "\tALBEDO = c * 0.6;\n" +
        "\tROUGHNESS = 0.3;\n" +
        "\tEMISSION = c * (0.1 + night_light * 5.0) * COLOR.a;\n" +
        "}";

    /// <summary>
    /// Flooring the scaled world position splits surfaces into cells, and each cell samples one
    /// noise value. Cells whose noise reaches 0.42 glow warm in proportion to night_light, so some
    /// panes light up at night while others stay dark.
    /// </summary>
    const string WindowCode =
        "shader_type spatial;\n" +
        "global uniform float night_light;\n" +
        "uniform sampler2D noise_tex : hint_default_white;\n" +
        "varying vec3 wp;\n" +
        "void vertex() { wp = (MODEL_MATRIX * vec4(VERTEX, 1.0)).xyz; }\n" +
        "void fragment() {\n" +
        "\tfloat lit = step(0.42, texture(noise_tex, floor(wp.xz * 0.7 + wp.y * 0.8) * 0.0371).r);\n" +
        "\tvec3 tint = pow(COLOR.rgb, vec3(2.2));\n" +
        "\tALBEDO = mix(vec3(0.02, 0.025, 0.03), tint * 0.3, 0.3);\n" +
        "\tROUGHNESS = 0.04;\n" +
        "\tMETALLIC = 0.4;\n" +
        "\tSPECULAR = 0.9;\n" +
        "\tEMISSION = vec3(1.0, 0.7, 0.38) * night_light * lit * 2.6;\n" +
        "}";

    /// <summary>
    /// The sway grows with local height above the mesh origin. It combines a slow phase keyed to
    /// the object's root, a faster phase keyed to world position and a small flutter. The motion is
    /// scaled by 0.3 + wind_strength, so leaves still move at zero strength. In the fragment stage,
    /// mip level 2 raises alpha by 1.64×.
    /// </summary>
    const string LeavesCode =
        "shader_type spatial;\n" +
        "render_mode cull_disabled, diffuse_burley;\n" +
        "global uniform float wind_time;\n" +
        "global uniform float wind_strength;\n" +
        "uniform sampler2D leaf_tex : source_color, filter_linear_mipmap;\n" +
        "varying float v_ao;\n" +
        "varying vec3 v_tint;\n" +
        "void vertex() {\n" +
        "\tvec3 wp = (MODEL_MATRIX * vec4(VERTEX, 1.0)).xyz;\n" +
        "\tvec3 root = (MODEL_MATRIX * vec4(0.0, 0.0, 0.0, 1.0)).xyz;\n" +
        "\tfloat h = max(VERTEX.y, 0.0);\n" +
        "\tfloat sway = sin(wind_time * 1.3 + root.x * 0.35 + root.z * 0.21) * 0.6 + sin(wind_time * 2.9 + wp.x * 0.8 + wp.z * 0.6) * 0.25;\n" +
        "\tfloat flutter = sin(wind_time * 7.0 + wp.x * 3.1 + wp.y * 2.3) * 0.02;\n" +
        "\tVERTEX.x += (sway * 0.035 * h + flutter) * (0.3 + wind_strength);\n" +
        "\tVERTEX.z += (cos(wind_time * 1.1 + root.z * 0.4) * 0.025 * h + flutter) * (0.3 + wind_strength);\n" +
        "\tv_ao = COLOR.a;\n" +
        "\tv_tint = pow(COLOR.rgb, vec3(2.2));\n" +
        "}\n" +
        "void fragment() {\n" +
        "\tvec4 t = texture(leaf_tex, UV);\n" +
        "\t// keep cards from thinning out with distance: mip-mapped alpha averages below the cut-off\n" +
        "\tvec2 ts = vec2(textureSize(leaf_tex, 0));\n" +
        "\tvec2 dx = dFdx(UV * ts), dy = dFdy(UV * ts);\n" +
        "\tfloat mip = max(0.0, 0.5 * log2(max(dot(dx, dx), dot(dy, dy))));\n" +
        "\t// back faces keep the crown's rounded normal instead of the flipped one\n" +
        "\tif (!FRONT_FACING) NORMAL = -NORMAL;\n" +
        "\tALBEDO = v_tint * t.rgb * mix(0.35, 1.0, v_ao);\n" +
        "\tALPHA = t.a * (1.0 + mip * 0.32);\n" +
        "\tALPHA_SCISSOR_THRESHOLD = 0.5;\n" +
        "\tROUGHNESS = 0.75;\n" +
        "\tSPECULAR = 0.3;\n" +
        "\tBACKLIGHT = v_tint * 0.5;\n" +
        "}";

    /// <summary>
    /// The enum value is used directly as the index, so a Mat outside 0–21 throws.
    /// </summary>
    public static Material Get(Mat m)
    {
        if (_mats == null) Init();
        return _mats![(int)m];
    }

    public static void Init()
    {
        // Repeated calls return early, so the global uniforms and textures are created only once.
        if (_mats != null) return;
        // Registered with default values; any shader that declares these names as global uniforms
        // reads them.
        RenderingServer.GlobalShaderParameterAdd("night_light", RenderingServer.GlobalShaderParameterType.Float, 0f);
        RenderingServer.GlobalShaderParameterAdd("wind_time", RenderingServer.GlobalShaderParameterType.Float, 0f);
        RenderingServer.GlobalShaderParameterAdd("wind_strength", RenderingServer.GlobalShaderParameterType.Float, 0.4f);
        RenderingServer.GlobalShaderParameterAdd("wetness", RenderingServer.GlobalShaderParameterType.Float, 0f);
        // The textures must exist before the materials below, which bind them.
        WoodTex = MakeWood();
        // Period 9 noise remapped into 0.86–1 gives a light, gently mottled plaster.
        PlasterTex = MakeNoise(128, 9, 0.86f, 1f, 3);
        RoofTex = MakeRoof();
        CanvasTex = MakeCanvas();
        LeafTex = MakeLeaves();
        // Full 0–1 range, sampled by the window shader to decide which cells glow.
        NoiseTex = MakeNoise(256, 5, 0f, 1f, 7);
        // The arguments are blade count and seed; wheat draws fewer, taller blades with ears.
        GrassBladeTex = MakeBlades(9, 5, false);
        WheatTex = MakeBlades(7, 11, true);
        BarkTex = MakeBark();
        TileTex = MakeTiles();
        GravelTex = MakeGravel();

        // There are 22 slots, and each is assigned exactly once below.
        _mats = new Material[22];
        _mats[(int)Mat.Paint] = Std(0.42f, 0.05f);
        _mats[(int)Mat.Matte] = Std(0.88f, 0f);
        _mats[(int)Mat.Wood] = Tri(WoodTex, 0.82f, 0f, 0.55f);
        _mats[(int)Mat.Plaster] = Tri(PlasterTex, 0.95f, 0f, 1.4f);
        _mats[(int)Mat.Metal] = Std(0.4f, 0.75f);
        _mats[(int)Mat.Chrome] = Std(0.1f, 1f);
        // Overrides the 0.45 specular that Std sets.
        var glassMat = Std(0.03f, 0.2f);
        glassMat.MetallicSpecular = 0.9f;
        _mats[(int)Mat.Glass] = glassMat;
        _mats[(int)Mat.Rubber] = Std(0.9f, 0f);
        _mats[(int)Mat.Light] = ShaderMat(LightCode);
        var windowMat = ShaderMat(WindowCode);
        windowMat.SetShaderParameter("noise_tex", NoiseTex);
        _mats[(int)Mat.Window] = windowMat;
        // Double-sided with a warm backlight, so lit canvas shows through to the inside face.
        var canvasMat = Tri(CanvasTex, 0.86f, 0f, 1.1f);
        canvasMat.CullMode = BaseMaterial3D.CullModeEnum.Disabled;
        canvasMat.BacklightEnabled = true;
        canvasMat.Backlight = new Color(0.30f, 0.28f, 0.22f);
        _mats[(int)Mat.Canvas] = canvasMat;
        var leavesMat = ShaderMat(LeavesCode);
        leavesMat.SetShaderParameter("leaf_tex", LeafTex);
        _mats[(int)Mat.Leaves] = leavesMat;
        _mats[(int)Mat.Roof] = Tri(RoofTex, 0.82f, 0f, 0.6f);
        _mats[(int)Mat.Plastic] = Std(0.5f, 0f);
        _mats[(int)Mat.Gravel] = Tri(GravelTex, 0.95f, 0f, 0.7f);
        var waterMat = Std(0.04f, 0f);
        // Alpha blending lets the vertex-colour alpha fade the decal.
        waterMat.Transparency = BaseMaterial3D.TransparencyEnum.Alpha;
        _mats[(int)Mat.Water] = waterMat;
        var clothMat = Std(0.95f, 0f);
        clothMat.CullMode = BaseMaterial3D.CullModeEnum.Disabled;
        _mats[(int)Mat.Cloth] = clothMat;
        _mats[(int)Mat.Bark] = Tri(BarkTex, 0.95f, 0f, 1.6f);
        _mats[(int)Mat.CarPaint] = new ShaderMaterial { Shader = Shaders.Paint };
        _mats[(int)Mat.CarLamp] = new ShaderMaterial { Shader = Shaders.Lamp };
        _mats[(int)Mat.Tile] = Tri(TileTex, 0.25f, 0f, 2f);
        // Emission is switched on in white at 1.6 energy, and the Multiply operator is selected.
        var neonMat = Std(0.5f, 0f);
        neonMat.EmissionEnabled = true;
        neonMat.Emission = Colors.White;
        neonMat.EmissionEnergyMultiplier = 1.6f;
        neonMat.EmissionOperator = BaseMaterial3D.EmissionOperatorEnum.Multiply;
        _mats[(int)Mat.Neon] = neonMat;
    }

    /// <summary>
    /// Base for every StandardMaterial3D here. Albedo comes from vertex colours, read as sRGB.
    /// </summary>
    static StandardMaterial3D Std(float rough, float metal) => new()
    {
        VertexColorUseAsAlbedo = true,
        VertexColorIsSrgb = true,
        Roughness = rough,
        Metallic = metal,
        MetallicSpecular = 0.45f,
    };

    /// <summary>
    /// World-space tri-planar mapping pins the texture to world position, so meshes need no UVs.
    /// Sharpness 4 narrows the blend between projection axes. The scale sets repeats per world
    /// unit, e.g. bark at 1.6 repeats about three times as often as wood at 0.55.
    /// </summary>
    static StandardMaterial3D Tri(Texture2D tex, float rough, float metal, float scale)
    {
        var m = Std(rough, metal);
        m.AlbedoTexture = tex;
        m.Uv1Triplanar = true;
        m.Uv1WorldTriplanar = true;
        m.Uv1TriplanarSharpness = 4f;
        m.Uv1Scale = new Vector3(scale, scale, scale);
        m.TextureFilter = BaseMaterial3D.TextureFilterEnum.LinearWithMipmapsAnisotropic;
        return m;
    }

    static ShaderMaterial ShaderMat(string code) => new() { Shader = new Shader { Code = code } };

    static ImageTexture Tex(Image img)
    {
        // Mipmaps are built before upload so that distant surfaces filter through smaller levels.
        img.GenerateMipmaps();
        return ImageTexture.CreateFromImage(img);
    }

    public static ImageTexture Flat(Color c)
    {
        // A 4×4 solid colour is enough, since every texel is identical.
        var img = Image.CreateEmpty(4, 4, false, Image.Format.Rgba8);
        img.Fill(c);
        return Tex(img);
    }

    static Image Blank(int w, int h) => Image.CreateEmpty(w, h, false, Image.Format.Rgba8);

    /// <summary>
    /// Greyscale fractal noise is remapped into lo–hi and clamped, then written as raw RGBA bytes.
    /// For plaster, n = 0.5 gives 0.86 + 0.14·0.5 = 0.93, which becomes byte 237.
    /// </summary>
    public static ImageTexture MakeNoise(int size, int period, float lo, float hi, int seed)
    {
        var bytes = new byte[size * size * 4];
        for (int y = 0; y < size; y++)
            for (int x = 0; x < size; x++)
            {
                float n = Noise.Fbm01(x / (float)size, y / (float)size, period, 4, seed);
                var c = Math.Clamp(lo + (hi - lo) * n, 0f, 1f);
                byte v = (byte)(c * 255f);
                int o = (y * size + x) * 4;
                bytes[o] = bytes[o + 1] = bytes[o + 2] = v;
                bytes[o + 3] = 255;
            }
        return Tex(Image.CreateFromData(size, size, false, Image.Format.Rgba8, bytes));
    }

    static ImageTexture MakeWood()
    {
        const int W = 256, H = 256;
        var img = Blank(W, H);
        for (int y = 0; y < H; y++)
            for (int x = 0; x < W; x++)
            {
                float px = x / (float)W, py = y / (float)H;
                // Grain: noise-warped rings along x. Tri-planar on a vertical face shows it across.
                float warp = Noise.Fbm01(px, py * 0.25f, 4, 3, 21) * 6f;
                // The sine is mapped to 0–1. px·24 gives 12 full ring cycles across the width
                // before warping.
                float rings = MathF.Sin((px * 24f + warp) * MathF.PI) * 0.5f + 0.5f;
                float knots = Noise.Fbm01(px, py, 16, 2, 22);
                // Plank seam every 64px: darker groove.
                float seam = y % 64 < 2 ? 0.5f : 1f;
                // Per-plank tint variation.
                float plank = 0.9f + Noise.Hash(0, y / 64, 23) * 0.2f;
                // Before the seam and plank factors, the brightness is 0.7 plus up to 0.2 from the
                // rings and 0.12 from the knots.
                float v = (0.7f + rings * 0.2f + knots * 0.12f) * seam * plank;
                img.SetPixel(x, y, new Color(v, v * 0.97f, v * 0.93f));
            }
        return Tex(img);
    }

    static ImageTexture MakeBark()
    {
        const int S = 128;
        var img = Blank(S, S);
        for (int y = 0; y < S; y++)
            for (int x = 0; x < S; x++)
            {
                float px = x / (float)S, py = y / (float)S;
                float grain = Noise.Fbm01(px, py, 8, 3, 31);
                // The absolute sine repeats ten times across the width. Its zeros become dark
                // furrows, since 1 − ridges subtracts up to 0.35.
                float ridges = MathF.Abs(MathF.Sin((px * 10f + grain * 3f) * MathF.PI));
                float v = 0.55f + grain * 0.35f - (1f - ridges) * 0.35f;
                img.SetPixel(x, y, new Color(v, v, v));
            }
        return Tex(img);
    }

    static ImageTexture MakeRoof()
    {
        const int W = 128, H = 128;
        var img = Blank(W, H);
        // Fish-scale: offset rows of scales, lighter toward the lower edge.
        for (int y = 0; y < H; y++)
            for (int x = 0; x < W; x++)
            {
                // Scales are 16 px square, and odd rows shift by 8 px. At y = 16 and x = 8, the
                // shifted column reaches 0, so that column is drawn as a darker scale border.
                int row = y / 16;
                int xo = (x + (row % 2) * 8) % 16;
                float fy = y % 16 / 16f;
                float v = 0.75f + fy * 0.25f - (xo == 0 ? 0.25f : 0f) - (y % 16 == 0 ? 0.35f : 0f);
                // A hash per scale varies its brightness, so neighbouring scales differ.
                v *= 0.88f + Noise.Hash((x + (row % 2) * 8) % W / 16 + row * 7, row, 3) * 0.24f;
                img.SetPixel(x, y, new Color(v, v, v));
            }
        return Tex(img);
    }

    static ImageTexture MakeTiles()
    {
        const int S = 64;
        var img = Blank(S, S);
        for (int y = 0; y < S; y++)
            for (int x = 0; x < S; x++)
            {
                // The conditional covers the whole sum. Grout lines are flat 0.75, and only the
                // tile faces get the per-tile hash, which gives 16 px tiles in a 4×4 grid.
                float grout = x % 16 == 0 || y % 16 == 0 ? 0.75f : 0.95f
                            + Noise.Hash(x / 16, y / 16, 4) * 0.05f;
                img.SetPixel(x, y, new Color(grout, grout, grout));
            }
        return Tex(img);
    }

    static ImageTexture MakeGravel()
    {
        const int S = 128;
        var img = Blank(S, S);
        var rng = new Rng(41);
        img.Fill(new Color(0.75f, 0.72f, 0.66f));
        // The fixed seed makes the 1400 pebble discs identical on every run.
        for (int i = 0; i < 1400; i++)
        {
            int cx = rng.Int(S), cy = rng.Int(S);
            int r = rng.IntRange(1, 3);
            float v = rng.Range(0.5f, 1.05f);
            for (int dy = -r; dy <= r; dy++)
                for (int dx = -r; dx <= r; dx++)
                {
                    if (dx * dx + dy * dy > r * r) continue;
                    // Wrapping with modulo carries pebbles across the edges, so the texture tiles
                    // without seams.
                    img.SetPixel((cx + dx + S) % S, (cy + dy + S) % S, new Color(v, v * 0.97f, v * 0.92f));
                }
        }
        return Tex(img);
    }

    static ImageTexture MakeCanvas()
    {
        const int S = 128;
        var img = Blank(S, S);
        for (int y = 0; y < S; y++)
            for (int x = 0; x < S; x++)
            {
                // Weave + slight per-thread noise.
                float weave = ((x + y) % 2 == 0 ? 0.035f : -0.035f) + (Noise.Hash(x, y, 5) - 0.5f) * 0.05f;
                // Rows 0–1 and 64–65 darken by 0.10 as sewn seams.
                float seam = y % 64 < 2 ? -0.10f : 0f;
                float v = 0.93f + weave + seam + (Noise.Fbm01(x / (float)S, y / (float)S, 4, 3, 6) - 0.5f) * 0.10f;
                img.SetPixel(x, y, new Color(v, v, v));
            }
        return Tex(img);
    }

    static ImageTexture MakeLeaves()
    {
        const int S = 256;
        var img = Blank(S, S);
        // The background is leaf-coloured with alpha 0, so filtering at leaf edges blends toward
        // green rather than black.
        img.Fill(new Color(0.45f, 0.6f, 0.35f, 0f));
        var rng = new Rng(77);
        for (int i = 0; i < 560; i++)
        {
            float cx = rng.Range(10f, S - 10), cy = rng.Range(10f, S - 10);
            // The centre is normalised to −1…1 on both axes. A leaf is skipped when its centre
            // lies beyond radius √0.92 ≈ 0.96 of half the image.
            float ca = (cx - S * 0.5f) / (S * 0.5f), ba = (cy - S * 0.5f) / (S * 0.5f);
            if (ca * ca + ba * ba > 0.92f) continue; // round crown silhouette: no square leak at the rim
            float a = rng.Range(0f, MathF.Tau);
            // A leaf: two triangles meeting at a midrib, slightly lens-shaped.
            float len = rng.Range(8f, 15f), wid = len * rng.Range(0.38f, 0.52f);
            float shade = rng.Range(0.72f, 1.12f);
            Color col = new(0.62f * shade, 0.78f * shade, 0.50f * shade * rng.Range(0.85f, 1.1f));
            float cs = MathF.Cos(a), sn = MathF.Sin(a);
            int ext = (int)len + 1;
            for (int dy = -ext; dy <= ext; dy++)
                for (int dx = -ext; dx <= ext; dx++)
                {
                    // Rotates the offset into the leaf's own frame. The 0.25 factors make len and
                    // wid full axis lengths, e.g. len 12 reaches 6 px from the centre.
                    float lx = dx * cs + dy * sn, ly = -dx * sn + dy * cs;
                    float q = lx * lx / (len * len * 0.25f) + ly * ly / (wid * wid * 0.25f);
                    if (q > 1f) continue;
                    int x = (int)cx + dx, y = (int)cy + dy;
                    // Leaves are clipped at the image border rather than wrapped.
                    if (x < 0 || y < 0 || x >= S || y >= S) continue;
                    // Midrib and edge shading so the card reads as relief-lit in one colour.
                    float edge = MathF.Abs(ly) < 0.6f ? 0.85f : 1f;
                    float centre = 1f - q * 0.3f;
                    // One half of the leaf is drawn 10% darker.
                    float side = ly > 0f ? 1f : 0.9f;
                    // Colour without an alpha argument is opaque, so leaf pixels stand solid on
                    // the clear background.
                    img.SetPixel(x, y, new Color(col.R * edge * centre * side, col.G * edge * centre * side, col.B * edge * centre * side));
                }
        }
        // Stems: thin dark threads behind the crown.
        for (int i = 0; i < 40; i++)
        {
            float cx = rng.Range(40f, S - 40), cy = rng.Range(40f, S - 40), a = rng.Range(0f, MathF.Tau);
            for (int k = 0; k < 18; k++)
            {
                int x = (int)(cx + MathF.Cos(a) * k), y = (int)(cy + MathF.Sin(a) * k);
                // Stems are drawn only onto still-transparent pixels, so they never paint over
                // leaves.
                if (x < 0 || y < 0 || x >= S || y >= S || img.GetPixel(x, y).A >= 0.5f) continue;
                img.SetPixel(x, y, new Color(0.35f, 0.28f, 0.2f));
            }
        }
        return Tex(img);
    }

    /// <summary>Vertically-oriented blade card (blades grow from the bottom edge). Wheat uses loose plumey ears.</summary>
    static ImageTexture MakeBlades(int count, int seed, bool ears)
    {
        // The card is 64×128 with a clear, grass-coloured background, and blades grow up from the
        // bottom row.
        const int W = 64, H = 128;
        var img = Blank(W, H);
        img.Fill(new Color(0.5f, 0.6f, 0.4f, 0f));
        var rng = new Rng(seed);
        for (int i = 0; i < count; i++)
        {
            float x0 = rng.Range(8f, W - 8), lean = rng.Range(-12f, 12f);
            float h = ears ? rng.Range(1.2f, 1.8f) : rng.Range(2.5f, 4.5f);
            // Height is a fraction of the card: 55–100% for grass and 80–100% for wheat.
            float height = rng.Range(ears ? 0.8f : 0.55f, 1f) * H;
            float shade = rng.Range(0.8f, 1.15f);
            for (int y = 0; y < (int)height; y++)
            {
                float t = y / height;
                // The lean grows with t², so the base stays upright and the tip is offset by the
                // full lean.
                float cx = x0 + lean * t * t;
                // Grass tapers linearly to a point, and wheat stalks keep a constant half-width h.
                float half = ears ? h : h * (1f - t);
                // Over the top 22%, the sine rises 0→1→0. At t = 0.89 the half-width is 3.2·1 +
                // 0.8 = 4.0, tapering back to 0.8 at the tip.
                if (ears && t > 0.78f) half = 3.2f * MathF.Sin((t - 0.78f) / 0.22f * MathF.PI) + 0.8f; // plumy ear
                for (int x = (int)(cx - half - 1); x <= (int)(cx + half + 1); x++)
                {
                    if (x < 0 || x >= W || MathF.Abs(x - cx) > half) continue;
                    // Flips y so that y = 0 is the bottom row of the image.
                    int row = H - 1 - y;
                    // Brightness rises from 0.6 at the base to 1.0 at the tip, scaled by the
                    // blade's shade.
                    float b = (0.6f + 0.4f * t) * shade;
                    if (ears && t > 0.78f && y % 4 == 0) b *= 0.8f; // grain heads between the plumes
                    img.SetPixel(x, row, new Color(b, b, b));
                }
            }
        }
        return Tex(img);
    }
}
