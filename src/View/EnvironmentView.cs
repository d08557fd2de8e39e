/*
 * Drives the scene's sky, light, fog, clouds, wind and rain from the world's clock hour and
 * weather, recomputing them every frame in Apply. _Ready builds the environment, a sky shader
 * material, one directional light and a rain particle system, then calls Apply with zero delta.
 * Each frame the weather picks target cover, gloom and wind that the current values ease towards.
 * The hour sets a sun arc that also decides whether the light acts as sun or moon, and the results
 * feed the environment, the sky shader and global shader parameters. NightLight, Gloomy and
 * Lightning are static, so other code reads them without a reference to this node.
 */
using System;
using CampingManager.Core;
using CampingManager.Sim;
using Godot;

namespace CampingManager.View;

/// <summary>Day/night + weather: sky, sun/moon, fog, cloud coverage, rain, storm flashes.</summary>
public sealed partial class EnvironmentView : Node3D
{
    private readonly World _w;
    /// <summary>
    /// One light serves as both sun and moon; Apply swaps its direction, colour and energy when the
    /// sun is below the horizon.
    /// </summary>
    private DirectionalLight3D _sun = null!;
    private WorldEnvironment _env = null!;
    private Godot.Environment _e = null!;
    private ShaderMaterial _sky = null!;
    private GpuParticles3D _rain = null!;

    /// <summary>
    /// Starting values here are overwritten, because the first Apply call uses zero delta and snaps
    /// each eased value to its weather target.
    /// </summary>
    private float _cover = 0.3f;            // animated towards target
    private float _dark;                    // 0..1 extra gloom (cloud/rain/storm)
    /// <summary>
    /// _nextFlash counts down only while the weather is Storm, so the first storm flashes after 8
    /// seconds of storm time.
    /// </summary>
    private float _wind = 0.4f, _nextFlash = 8f;
    private readonly Rng _rng = new(4242);
    private float _windTime, _rainAmt, _flash;
    private Vector2 _cloudOffset;

    public static float NightLight { get; private set; }
    public static bool Gloomy { get; private set; }
    /// <summary>Raised on each storm lightning flash.</summary>
    public static event System.Action? Lightning;

    /// <summary>
    /// The world is injected here rather than looked up, and Apply reads its clock, weather and
    /// wetness every frame.
    /// </summary>
    public EnvironmentView(World w)
    {
        _w = w;
        Name = "Environment";
    }

    public override void _Ready()
    {
        // The material's cloud, night, sunset and moon parameters are left unset here and are
        // written by every Apply call.
        _sky = new ShaderMaterial { Shader = Shaders.Sky };
        _sky.SetShaderParameter("noise_tex", Mats.NoiseTex);
        _e = new Godot.Environment
        {
            BackgroundMode = Godot.Environment.BGMode.Sky,
            Sky = new Sky { SkyMaterial = _sky, ProcessMode = Sky.ProcessModeEnum.Incremental, RadianceSize = Sky.RadianceSizeEnum.Size256 },
            AmbientLightSource = Godot.Environment.AmbientSource.Sky,
            AmbientLightSkyContribution = 1.0f,
            AmbientLightEnergy = 1.0f,
            ReflectedLightSource = Godot.Environment.ReflectionSource.Sky,
            TonemapMode = Godot.Environment.ToneMapper.Aces,
            TonemapExposure = 1.0f,
            TonemapWhite = 6.0f,
            SsaoEnabled = true,
            SsaoRadius = 1.6f,
            SsaoIntensity = 1.6f,
            SsaoPower = 1.4f,
            SsaoDetail = 0.6f,
            SsaoLightAffect = 0.15f,
            GlowEnabled = true,
            GlowIntensity = 0.55f,
            GlowStrength = 0.9f,
            GlowBloom = 0.04f,
            GlowHdrThreshold = 1.1f,
            GlowBlendMode = Godot.Environment.GlowBlendModeEnum.Softlight,
            FogEnabled = true,
            FogLightColor = new Godot.Color(0.68f, 0.76f, 0.86f, 1.0f),
            FogDensity = 0.0011f,
            FogAerialPerspective = 0.55f,
            FogSkyAffect = 0.25f,
            AdjustmentEnabled = true,
            AdjustmentSaturation = 1.08f,
            AdjustmentContrast = 1.04f,
        };
        _env = new WorldEnvironment { Environment = _e };
        AddChild(_env);

        _sun = new DirectionalLight3D
        {
            ShadowEnabled = true,
            DirectionalShadowMode = DirectionalLight3D.ShadowMode.Parallel4Splits,
            DirectionalShadowMaxDistance = 240f,
            DirectionalShadowBlendSplits = true,
            ShadowBlur = 1.2f,
            ShadowBias = 0.04f,
            ShadowNormalBias = 1.2f,
            LightAngularDistance = 0.6f,
            SkyMode = DirectionalLight3D.SkyModeEnum.LightAndSky,
        };
        AddChild(_sun);

        var lineMat = new StandardMaterial3D
        {
            ShadingMode = BaseMaterial3D.ShadingModeEnum.Unshaded, Transparency = BaseMaterial3D.TransparencyEnum.Alpha,
            AlbedoColor = new Godot.Color(0.78f, 0.82f, 0.9f, 0.32f), BillboardMode = BaseMaterial3D.BillboardModeEnum.FixedY, CullMode = BaseMaterial3D.CullModeEnum.Disabled,
        };
        // Emitting starts off; Apply switches it on once the eased rain amount passes 0.2. The box
        // is 90 by 90 units around the node, which Apply keeps near the camera.
        _rain = new GpuParticles3D
        {
            Amount = 6000, Lifetime = 1.1, Emitting = false,
            ProcessMaterial = new ParticleProcessMaterial
            {
                EmissionShape = ParticleProcessMaterial.EmissionShapeEnum.Box,
                EmissionBoxExtents = new Vector3(45, 1, 45),
                Direction = Vector3.Down, Spread = 3,
                InitialVelocityMin = 16, InitialVelocityMax = 20,
                Gravity = new Vector3(1.5f, -6f, 0.5f),
            },
            DrawPass1 = new QuadMesh { Size = new Vector2(0.025f, 0.7f), Material = lineMat },
            VisibilityAabb = new Aabb(new Vector3(-50, -40, -50), new Vector3(100, 50, 100)),
            CastShadow = GeometryInstance3D.ShadowCastingSetting.Off,
        };
        AddChild(_rain);
        // Runs last because it writes to the environment, sky material, light and rain built
        // above; zero delta gives k = 1, so nothing fades in from the field defaults.
        Apply(0);
    }

    /// <summary>Debug: pin the clock hour (6..21 => sunrise to sunset) so the sun + lighting
    /// can be checked without waiting for sim time. -1 = real time.</summary>
    public float ForceHour = -1f;

    public override void _Process(double delta) => Apply((float)delta);

    private static float Smooth(float a, float b, float x) => MathUtil.Smooth(a, b, x);

    /// <summary>Time-of-day + weather blend.</summary>
    private void Apply(float dt)
    {
        float hour = ForceHour >= 0f ? ForceHour : _w.Clock.Hour;
        var weather = _w.Weather;
        var (targetCover, targetDark, targetWind) = weather switch
        {
            Weather.Sunny => (0.28f, 0.00f, 0.35f),
            Weather.Cloudy => (0.72f, 0.15f, 0.6f),
            Weather.Rain => (0.92f, 0.55f, 0.9f),
            Weather.Storm => (1.00f, 0.85f, 1.6f),
            Weather.Heatwave => (0.05f, 0.00f, 0.15f),
            _ => (0.3f, 0f, 0.35f),
        };
        // Smooth transitions (time constant ~2.5 s)
        float k = dt <= 0 ? 1f : 1f - MathF.Exp(-dt * 0.4f);
        // Exponential easing independent of frame rate: at 60 fps, dt ≈ 0.0167 gives k ≈ 0.0066,
        // so roughly 0.66% of the remaining gap closes per frame.
        _cover += (targetCover - _cover) * k;
        _dark += (targetDark - _dark) * k;
        _wind += (targetWind - _wind) * k;
        // Rain eases faster than the cover does (rate 0.6 instead of 0.4) and targets 1 only for
        // Rain and Storm.
        _rainAmt += ((weather is Weather.Rain or Weather.Storm ? 1f : 0f) - _rainAmt) * (dt <= 0 ? 1f : 1f - MathF.Exp(-dt * 0.6f));
        // Wind phase is accumulated instead of computed as time times strength, so a change in
        // wind alters the speed without making the phase jump. Storm wind 1.6 advances it 2.84 per
        // second.
        _windTime += dt * (0.6f + _wind * 1.4f);
        _cloudOffset += new Vector2(0.004f, 0.0015f) * dt * (0.4f + _wind);

        // Sun arc: rises at 6h, sets at 21h
        float t = (hour - 6f) / 15f;
        // The clamp puts a floor on night depth: at 3h t = -0.2 and elev = sin(-0.2π)·58 ≈ -34°,
        // which also holds at 24h. Noon gives t = 0.4 and elev ≈ 55°.
        float elev = MathF.Sin(Math.Clamp(t, -0.2f, 1.2f) * MathF.PI) * 58f;
        // Mathf.Lerp does not clamp, so the ±0.1 margin lets azimuth swing from 120° to -120°
        // beyond the 100° of sunrise and -100° of sunset.
        float azim = Mathf.Lerp(100f, -100f, Math.Clamp(t, -0.1f, 1.1f));
        float day = Smooth(-4f, 10f, elev);
        float sunset = Smooth(18f, 3f, elev) * Smooth(-6f, 2f, elev);
        float night = 1f - Smooth(-8f, 4f, elev);
        // 85% of the value comes from darkness and 15% from heavy gloom, so a storm can raise
        // night lighting during the day.
        NightLight = Smooth(0.25f, 0.85f, night) * 0.85f + Smooth(0.7f, 1f, _dark) * 0.15f;
        Gloomy = _dark > 0.7f;

        var sunDir = DirFrom(elev, azim);
        // The moon stays near 35° elevation with a ±5° wobble over the hours, and its azimuth
        // mirrors the sun's, scaled by 0.7 and turned 180°.
        var moonDir = DirFrom(35f + MathF.Sin(hour * 0.3f) * 5f, -azim * 0.7f + 180f);
        bool moonLit = elev < -2f;
        var lightDir = moonLit ? moonDir : sunDir;
        // LookingAt points the light's forward axis along -lightDir, so light travels from the sun
        // or moon toward the scene.
        _sun.Basis = Basis.LookingAt(-lightDir, Vector3.Up);

        // Full storm gives 1 - 0.55 - 0.2125 ≈ 0.24 of clear-sky strength; clear sunny weather
        // gives about 0.85.
        float cloudDim = 1f - _cover * 0.55f - _dark * 0.25f;
        if (moonLit)
        {
            _sun.LightColor = new Godot.Color(0.55f, 0.65f, 0.95f, 1f);
            _sun.LightEnergy = 0.32f * Smooth(0.5f, 1f, night) * (1f - _cover * 0.6f);
            _sun.ShadowOpacity = 0.6f;
        }
        else
        {
            var warm = new Godot.Color(1f, 0.58f, 0.32f, 1f);
            var noon = new Godot.Color(1f, 0.96f, 0.9f, 1f);
            _sun.LightColor = warm.Lerp(noon, Smooth(2f, 30f, elev));
            // The +0.02 keeps a faint daylight term even when day and cloudDim drive the main term
            // to zero.
            _sun.LightEnergy = (0.15f + 1.75f * Smooth(0f, 25f, elev)) * cloudDim * day + 0.02f;
            _sun.ShadowOpacity = Mathf.Lerp(0.95f, 0.45f, _cover);
        }

        // Storm lightning
        _flash = MathF.Max(0f, _flash - dt * 6f);
        if (weather == Weather.Storm)
        {
            _nextFlash -= dt;
            if (_nextFlash <= 0f)
            {
                _flash = 1f;
                _nextFlash = _rng.Range(5f, 18f);
                Lightning?.Invoke();
            }
        }

        var e = _e;
        e.AmbientLightSkyContribution = Mathf.Lerp(0.3f, 1f, day);
        e.AmbientLightColor = new Godot.Color(0.34f, 0.4f, 0.6f, 1f);
        // The flash adds up to 2.5 to ambient energy and 3 to the background multiplier below,
        // which brightens the whole scene briefly.
        e.AmbientLightEnergy = Mathf.Lerp(0.75f, 0.62f, day) * (1f + _cover * 0.5f) * (1f - _dark * 0.3f) + _flash * 2.5f;
        e.BackgroundEnergyMultiplier = 1f + _flash * 3f;
        var fog = new Godot.Color(0.7f, 0.77f, 0.86f, 1f)
            .Lerp(new Godot.Color(0.95f, 0.62f, 0.42f, 1f), sunset * 0.7f)
            .Lerp(new Godot.Color(0.05f, 0.06f, 0.1f, 1f), night);
        // Gloom greys the fog only in proportion to daylight, so night fog keeps its dark tint.
        e.FogLightColor = fog.Lerp(new Godot.Color(0.55f, 0.57f, 0.6f, 1f), _dark * (1f - night));
        // Clear weather gives 0.0009, while a full storm gives 0.0009 + 0.004 + 0.00085 = 0.00575.
        e.FogDensity = 0.0009f + _rainAmt * 0.004f + _dark * 0.001f;
        e.TonemapExposure = 1f + night * 0.35f;

        _sky.SetShaderParameter("cloud_cover", _cover);
        _sky.SetShaderParameter("cloud_dark", _dark);
        _sky.SetShaderParameter("cloud_offset", _cloudOffset);
        _sky.SetShaderParameter("night", night);
        _sky.SetShaderParameter("sunset", sunset);
        _sky.SetShaderParameter("moon_dir", moonDir);
        // Global parameters reach every shader that declares them, so foliage and ground materials
        // can follow wind, night and wetness without a link to this node.
        RenderingServer.GlobalShaderParameterSet("night_light", NightLight);
        RenderingServer.GlobalShaderParameterSet("wind_time", _windTime);
        RenderingServer.GlobalShaderParameterSet("wind_strength", _wind);
        RenderingServer.GlobalShaderParameterSet("wetness", _w.Wetness);

        // Rain follows the camera
        var cam = GetViewport()?.GetCamera3D();
        _rain.Emitting = _rainAmt > 0.2f;
        // Storms use the full rain amount and plain rain uses 60% of it, with a floor of 0.05.
        _rain.AmountRatio = Math.Clamp(_rainAmt * (weather == Weather.Storm ? 1f : 0.6f), 0.05f, 1f);
        if (cam != null)
        {
            // Centres the rain 25 units along the camera's view direction, since -Z is forward for
            // a Godot camera.
            Vector3 focus = cam.GlobalPosition + -cam.GlobalBasis.Z * 25f;
            // Keeps the emitter at least 18 units high and 10 above the focus, inside the
            // VisibilityAabb whose Y range reaches 40 below the node.
            _rain.GlobalPosition = new Vector3(focus.X, MathF.Max(18f, focus.Y + 10f), focus.Z);
        }
    }

    private static Vector3 DirFrom(float elevDeg, float azimDeg)
    {
        float elev = Mathf.DegToRad(elevDeg);
        float azim = Mathf.DegToRad(azimDeg);
        // Azimuth 0° points along +Z and 90° along +X; elevation 90° gives straight up.
        return new Vector3(MathF.Sin(azim) * MathF.Cos(elev), MathF.Sin(elev), MathF.Cos(azim) * MathF.Cos(elev)).Normalized();
    }
}
