/*
 * Builds Godot shader resources from shader source held in string constants and hands each out
 * through a static property. Each property makes its Shader on first read and keeps it in a
 * private field, so later reads return that same object and every material built from it shares
 * it. Several sources read global uniforms (night_light, wetness, wind_time, wind_strength), whose
 * values come from the project-wide global shader parameters rather than from any one material.
 * Ground and grass read the same splat and dynamic textures through the same rect mapping, and
 * ground and water cut the same hole rectangles, so those pairs must be fed matching values.
 */
using Godot;

namespace CampingManager.View;

/// <summary>Procedural shaders: terrain with painted splat maps, animated water with alpha foam,
/// sky with stars/clouds/sunset, wind-swept grass and wheat, flame, beams, low-quality rain.</summary>
public static class Shaders
{
	/// <summary>
	/// One cache slot per exposed shader; each stays null until its property is first read, then
	/// holds that Shader for the rest of the run.
	/// </summary>
	static Shader _ground, _water, _sky, _grass, _wheat, _person, _paint, _lamp, _flame, _pool, _beam, _rain, _kindMark, _adPicture;

	/// <summary>
	/// Wraps source text in a new Shader by setting its Code; it keeps nothing itself, so calling
	/// it twice with the same text gives two separate Shaders.
	/// </summary>
	static Shader Make(string code)
	{
		return new Shader { Code = code };
	}

	/// <summary>
	/// In the ground source, fragments inside any of the first hole_count rectangles are discarded,
	/// and world x,z maps to splat coordinates as (p - rect.xy) / rect.zw: with rect (-100, -50,
	/// 400, 300) the point (100, 100) lands at (0.5, 0.5). Noise jitters those lookups by up to
	/// 0.65 m for sand, mud, forest and wheat but only 0.175 m for gravel, tar, paving and paths.
	/// Layers mix in a fixed order, grass, forest, sand, wheat, wear, mud, path, gravel, pave, tar,
	/// so each later weight covers earlier ones and tarmac wins; wear is kept off sand.
	/// </summary>
	public static Shader Ground => _ground ??= Make(GroundCode);
	public static Shader Water => _water ??= Make(WaterCode);
	public static Shader Sky => _sky ??= Make(SkyCode);
	/// <summary>
	/// Grass must get the same splat_a, splat_b, dyn_tex and rect as Ground, because blade height
	/// is read from those maps. Its blade colours reuse the ground's dark, mid and dry greens and
	/// its 0.015-scale dry-patch noise, so blades match the lawn beneath them.
	/// </summary>
	public static Shader Grass => _grass ??= Make(GrassCode);
	public static Shader Wheat => _wheat ??= Make(WheatCode);
	/// <summary>
	/// Person takes pose and colours as instance uniforms, so one material serves many people. Its
	/// fragment colours by slot: 0 skin, reddened by c_skin.a, 1 shirt, 2 trousers, 3 shoes, 4
	/// hair, 5 hat, 6 white socks or skin, 9 and 10 trousers or sleeves else skin, 8 and 11
	/// emissive; any other slot keeps the vertex colour decoded with a 2.2 power. An open mouth
	/// darkens by up to 75%, occlusion scales albedo from 55% to full, and flags2.y adds a warm
	/// glow.
	/// </summary>
	public static Shader Person => _person ??= Make(PersonCode);
	public static Shader Paint => _paint ??= Make(PaintCode);
	public static Shader Lamp => _lamp ??= Make(LampCode);
	public static Shader Flame => _flame ??= Make(FlameCode);
	public static Shader PoolWater => _pool ??= Make(PoolCode);
	public static Shader Beam => _beam ??= Make(BeamCode);
	public static Shader Rain => _rain ??= Make(RainCode);
	/// <summary>
	/// The mark mesh must span -0.5 to 0.5 in local x and z, since edges are measured against half
	/// the scaled size. pixel is metres per screen pixel at the mark's distance: at 100 m with
	/// PROJECTION_MATRIX[1][1] of 1.3 and a 1080-pixel viewport it is 200 / 1404, about 0.14 m, so
	/// 12 pixels need about 1.7 m and a smaller mark grows to that. Inward from each edge it draws
	/// a dark rim, a tint line at least 0.2 m or 2 pixels wide, another rim, then a faint fill at
	/// alpha 0.22.
	/// </summary>
	public static Shader KindMark => _kindMark ??= Make(KindMarkCode);
	/// <summary>
	/// Transparent parts of the advert show as white, since colour mixes from white towards the
	/// texel by its alpha. The screen keeps 90% of that as albedo and emits it at glow plus 0.75 ×
	/// night_light, so with glow 0 it lights up only as night_light rises.
	/// </summary>
	public static Shader AdPicture => _adPicture ??= Make(AdPictureCode);

	// An advert's own texture on a screen that shines at night like the digital board it sits on
	const string AdPictureCode = @"
shader_type spatial;

global uniform float night_light;
uniform sampler2D picture : source_color, filter_linear_mipmap_anisotropic, repeat_disable;
uniform float glow = 0.0;

void fragment() {
	vec4 t = texture(picture, UV);
	vec3 c = mix(vec3(1.0), t.rgb, t.a);
	ALBEDO = c * 0.9;
	ROUGHNESS = 0.75;
	SPECULAR = 0.15;
	EMISSION = c * (glow + night_light * 0.75);
}";

	const string GroundCode = @"
shader_type spatial;
render_mode diffuse_burley, specular_schlick_ggx;

uniform sampler2D splat_a : filter_linear, repeat_disable;
uniform sampler2D splat_b : filter_linear, repeat_disable;
uniform sampler2D dyn_tex : filter_linear, repeat_disable;
uniform sampler2D noise_tex : filter_linear_mipmap, repeat_enable;
uniform vec4 rect;          // extended grid origin (x, z) and size (x, z) in metres
uniform vec4 road;          // public road tarmac z0, z1, centre line z, unused
uniform vec2 gap;           // x range where the north edge line is interrupted (camp entrance)
uniform vec2 map_size;      // camp map size in metres
uniform float camp_z;       // z where buyable land ends
uniform vec2 south_land = vec2(-1.0, -1.0); // z range of the land across the road (if any)
uniform int overlay = 0;
uniform float grid_alpha = 0.0;
uniform vec3 cursor;
global uniform float wetness;
uniform vec4 holes[48];     // pool basins and underpass ramps cut out of the ground (x0, z0, x1, z1)
uniform int hole_count = 0;

varying vec3 wpos;

void vertex() {
	wpos = (MODEL_MATRIX * vec4(VERTEX, 1.0)).xyz;
}

float nz(vec2 p) { return texture(noise_tex, p).r; }

void fragment() {
	vec2 p = wpos.xz;
	for (int k = 0; k < hole_count; k++) {
		vec4 hr = holes[k];
		if (p.x > hr.x && p.x < hr.z && p.y > hr.y && p.y < hr.w) discard;
	}
	vec2 uv = (p - rect.xy) / rect.zw;
	float n_macro = nz(p * 0.0037);
	float n_big = nz(p * 0.015);
	float n_mid = nz(p * 0.071);
	float n_fine = nz(p * 0.37);
	float n_grain = nz(p * 1.73);
	float n_micro = nz(p * 6.1);
	vec2 jit = vec2(nz(p * 0.11 + 0.37), nz(p * 0.11 + 0.71)) - 0.5;
	vec4 a = texture(splat_a, uv + jit * (1.3 / rect.zw));
	vec4 b = texture(splat_b, uv + jit * (1.3 / rect.zw));
	vec4 ac = texture(splat_a, uv + jit * (0.35 / rect.zw));
	vec4 bc = texture(splat_b, uv + jit * (0.35 / rect.zw));
	vec4 d = texture(dyn_tex, uv);
	float e = (n_mid - 0.5) * 0.4;

	float w_sand = smoothstep(0.3, 0.7, a.r + e);
	float w_mud = smoothstep(0.3, 0.7, a.g + e);
	float w_road = smoothstep(0.42, 0.58, ac.b + e * 0.25);
	float w_tar = smoothstep(0.46, 0.54, ac.a);
	float w_forest = smoothstep(0.2, 0.8, b.r + e * 1.5);
	float w_wheat = smoothstep(0.3, 0.7, b.g + e);
	float w_pave = smoothstep(0.47, 0.53, bc.b);
	float w_path = smoothstep(0.4, 0.6, bc.a + e * 0.3);

	float owned = d.b;
	// grass: patchy greens, dry tufts, mowing stripes on the camp lawn, wild flowers outside
	vec3 g_dark = vec3(0.075, 0.15, 0.035);
	vec3 g_mid = vec3(0.15, 0.25, 0.06);
	vec3 g_dry = vec3(0.32, 0.32, 0.13);
	vec3 grass = mix(g_dark, g_mid, smoothstep(0.2, 0.8, n_fine * 0.55 + n_mid * 0.45));
	grass = mix(grass, g_dry, smoothstep(0.5, 0.85, n_big * 0.65 + n_macro * 0.35) * (0.65 - owned * 0.35));
	grass *= 0.84 + n_grain * 0.2 + n_micro * 0.1;
	float stripe = step(0.5, fract(p.x / 6.0 + 0.25));
	grass *= 1.0 + owned * (stripe - 0.5) * 0.09;
	float fl = step(0.86, nz(p * 2.9)) * smoothstep(0.45, 0.65, n_mid) * (1.0 - owned);
	vec3 flower = mix(vec3(0.85, 0.75, 0.15), vec3(0.85, 0.85, 0.85), step(0.5, nz(p * 5.3)));
	flower = mix(flower, vec3(0.6, 0.2, 0.5), step(0.75, nz(p * 4.1 + 0.3)));
	grass = mix(grass, flower, fl * 0.7);

	vec3 dirt = mix(vec3(0.16, 0.11, 0.065), vec3(0.24, 0.17, 0.10), n_fine) * (0.86 + n_grain * 0.28);
	vec3 sand = mix(vec3(0.52, 0.43, 0.27), vec3(0.62, 0.53, 0.35), n_fine) * (0.92 + n_grain * 0.1 + n_micro * 0.06);
	float ripple = sin(p.x * 2.1 + n_mid * 9.0) * 0.5 + 0.5;
	sand *= 0.97 + ripple * 0.05;
	float wet_sand = smoothstep(-0.02, -0.3, wpos.y);
	sand = mix(sand, sand * vec3(0.5, 0.48, 0.45), wet_sand);
	vec3 forest = mix(vec3(0.09, 0.06, 0.035), vec3(0.2, 0.11, 0.045), smoothstep(0.35, 0.7, n_fine));
	forest = mix(forest, vec3(0.06, 0.12, 0.03), smoothstep(0.6, 0.8, n_mid) * 0.7);
	forest *= 0.8 + n_grain * 0.35;
	vec3 wheat = mix(vec3(0.33, 0.26, 0.12), vec3(0.45, 0.36, 0.17), n_fine) * (0.9 + n_grain * 0.2);
	vec3 path = mix(vec3(0.38, 0.32, 0.22), vec3(0.52, 0.45, 0.33), n_grain) * (0.94 + n_micro * 0.12);
	vec3 gravel = mix(vec3(0.24, 0.225, 0.2), vec3(0.37, 0.345, 0.3), n_grain) * (0.86 + n_micro * 0.3) * (0.92 + n_fine * 0.12);
	vec2 sl = p / 0.75;
	vec2 sf = fract(sl);
	float joint = 1.0 - smoothstep(0.0, 0.05, sf.x) * smoothstep(1.0, 0.95, sf.x) * smoothstep(0.0, 0.05, sf.y) * smoothstep(1.0, 0.95, sf.y);
	float slab = nz(floor(sl) * 0.1371 + 0.5);
	vec3 pave = vec3(0.4, 0.38, 0.35) * (0.86 + slab * 0.26) * (0.95 + n_micro * 0.08);
	pave = mix(pave, vec3(0.16, 0.15, 0.13), joint * 0.85);
	vec3 tar = vec3(0.05, 0.05, 0.055) * (0.8 + n_grain * 0.35 + n_micro * 0.25 + n_mid * 0.15);
	float mark = 0.0;
	if (p.y > road.x - 0.5 && p.y < road.y + 0.5) {
		float dash = step(0.45, fract(p.x / 7.5));
		mark += (1.0 - smoothstep(0.07, 0.1, abs(p.y - road.z))) * dash;
		float north = 1.0 - smoothstep(0.06, 0.09, abs(p.y - (road.x + 0.3)));
		north *= 1.0 - step(gap.x, p.x) * step(p.x, gap.y);
		mark += north + (1.0 - smoothstep(0.06, 0.09, abs(p.y - (road.y - 0.3))));
		mark *= 0.75 + n_grain * 0.25;
	}
	tar = mix(tar, vec3(0.62, 0.62, 0.58), clamp(mark, 0.0, 1.0));

	vec3 col = grass;
	float rough = 0.9;
	float spec = 0.3;
	col = mix(col, forest, w_forest);
	col = mix(col, sand, w_sand);
	rough = mix(rough, 0.97, w_sand);
	col = mix(col, wheat, w_wheat);
	float wear = smoothstep(0.2, 0.85, d.r + (n_mid - 0.5) * 0.55 + (n_fine - 0.5) * 0.2) * (1.0 - w_sand);
	col = mix(col, mix(col, dirt, 0.85), wear);
	col = mix(col, dirt, w_mud);
	col = mix(col, path, w_path);
	col = mix(col, gravel, w_road);
	col = mix(col, pave, w_pave);
	col = mix(col, tar, w_tar);
	rough = mix(rough, 0.75, w_tar + w_pave);

	float wet = wetness * (1.0 - w_sand * 0.6);
	col *= 1.0 - wet * 0.38;
	float puddle = smoothstep(0.62, 0.72, n_mid + n_fine * 0.2) * wetness * (w_mud + w_road + wear * 0.6 + w_tar * 0.5);
	col = mix(col, col * 0.55, puddle);
	rough = mix(rough, 0.4, wet * (w_tar + w_pave + w_road * 0.4));
	rough = mix(rough, 0.05, clamp(puddle, 0.0, 1.0));

	bool in_map = p.x >= 0.0 && p.y >= 0.0 && p.x <= map_size.x && (p.y <= camp_z || p.y >= south_land.x && p.y <= south_land.y);
	if (overlay == 1 && in_map) {
		vec3 tint = vec3(0.0);
		float amt = 0.0;
		if (d.b > 0.5) { tint = vec3(0.25, 0.85, 0.3); amt = 0.28; }
		// for sale next to the camp: a gentle pulse to say 'this one'; further out: just a hint
		else if (d.a > 0.7) { tint = vec3(1.0, 0.78, 0.12); amt = 0.34 + 0.08 * sin(TIME * 3.0); }
		else if (d.a > 0.25) { tint = vec3(0.85, 0.7, 0.45); amt = 0.14; }
		col = mix(col, tint, amt);
		vec2 pf = fract(p / 24.0);
		float dd = min(min(pf.x, 1.0 - pf.x), min(pf.y, 1.0 - pf.y)) * 24.0;
		col = mix(col, vec3(1.0), (1.0 - smoothstep(0.1, 0.25, dd)) * 0.6);
	}
	if (grid_alpha > 0.0 && in_map) {
		vec2 cf = fract(p / 3.0);
		float dd = min(min(cf.x, 1.0 - cf.x), min(cf.y, 1.0 - cf.y)) * 3.0;
		float gl = (1.0 - smoothstep(0.025, 0.07, dd)) * grid_alpha * (1.0 - smoothstep(9.0, 21.0, distance(p, cursor.xz)));
		col = mix(col, vec3(0.95), gl * 0.45);
	}
	// owned land edge: a faint dotted boundary so you always know where the camp ends
	float edge = abs(owned - 0.5);
	float fw = fwidth(owned) * 1.6 + 1e-4;
	float bnd = (1.0 - smoothstep(0.0, fw, edge)) * step(0.5, fract((p.x + p.y) / 1.5));
	if (in_map) col = mix(col, vec3(0.9, 0.85, 0.6), bnd * 0.35);

	ALBEDO = col;
	ROUGHNESS = rough;
	SPECULAR = spec;
}
";

	/// <summary>
	/// Wave normals come from differences 0.25 m apart on three scrolling noise layers, with slope
	/// scaled by 0.55 + 0.9 × wind_strength. Scene depth behind the surface is turned back into
	/// view space; ray thickness times the upward part of the view direction, at least 0.15, stands
	/// for water depth. With murk 0.55 and 1 m of depth, k = 1 - e^-0.55 ≈ 0.42 and alpha = 0.25 +
	/// 0.85 × 0.42 ≈ 0.61, capped at 0.96. Foam covers the first 0.22 to 0.37 m, wave bands fade
	/// out by 0.9 m, both fade to nothing in the last 0.03 m, and foam also lifts alpha.
	/// </summary>
	const string WaterCode = @"
shader_type spatial;
render_mode blend_mix, depth_draw_always, cull_back, diffuse_burley, specular_schlick_ggx;

uniform sampler2D depth_tex : hint_depth_texture, filter_linear;
uniform sampler2D noise_tex : filter_linear_mipmap, repeat_enable;
uniform vec3 shallow : source_color = vec3(0.32, 0.6, 0.55);
uniform vec3 deep : source_color = vec3(0.04, 0.17, 0.24);
uniform float murk = 0.55;
uniform vec4 holes[48];     // the same cut-outs as the ground, so the sea plane does not flood the underpass ramps
uniform int hole_count = 0;
global uniform float wind_time;
global uniform float wind_strength;

varying vec3 wpos;

void vertex() {
	wpos = (MODEL_MATRIX * vec4(VERTEX, 1.0)).xyz;
}

float h(vec2 p) {
	float t = TIME;
	return texture(noise_tex, p * 0.045 + vec2(t * 0.011, t * 0.007)).r * 0.6
		+ texture(noise_tex, p * 0.11 + vec2(-t * 0.017, t * 0.013)).r * 0.3
		+ texture(noise_tex, p * 0.31 + vec2(t * 0.031, -t * 0.024)).r * 0.1;
}

void fragment() {
	vec2 p = wpos.xz;
	float e = 0.25;
	float h0 = h(p);
	float hx = h(p + vec2(e, 0.0));
	float hz = h(p + vec2(0.0, e));
	float amp = 0.55 + wind_strength * 0.9;
	vec3 nw = normalize(vec3((h0 - hx) * amp * 4.0, 1.0, (h0 - hz) * amp * 4.0));
	NORMAL = normalize((VIEW_MATRIX * vec4(nw, 0.0)).xyz);

	for (int k = 0; k < hole_count; k++) {
		vec4 hr = holes[k];
		if (p.x > hr.x && p.x < hr.z && p.y > hr.y && p.y < hr.w) discard;
	}
	float depth = texture(depth_tex, SCREEN_UV).r;
	vec4 v = INV_PROJECTION_MATRIX * vec4(SCREEN_UV * 2.0 - 1.0, depth, 1.0);
	v.xyz /= v.w;
	float thick = max(0.0, -v.z - (-VERTEX.z));
	// approximate vertical depth from the view-ray thickness
	vec3 vdir = normalize(-VERTEX);
	float vert = thick * clamp(abs((INV_VIEW_MATRIX * vec4(vdir, 0.0)).y), 0.15, 1.0);

	float k = 1.0 - exp(-vert * murk);
	vec3 col = mix(shallow, deep, k);
	float alpha = clamp(0.25 + k * 0.85, 0.0, 0.96);
	// shoreline foam and lapping waves
	float fn = texture(noise_tex, p * 0.6 + vec2(TIME * 0.03, 0.0)).r;
	float foam = (1.0 - smoothstep(0.0, 0.22 + fn * 0.15, vert)) * 0.85;
	float waves = smoothstep(0.82, 1.0, sin(vert * 9.0 - TIME * 1.6 + fn * 3.0)) * (1.0 - smoothstep(0.2, 0.9, vert)) * 0.6;
	float f = clamp(foam + waves, 0.0, 1.0) * smoothstep(0.0, 0.03, vert);
	col = mix(col, vec3(0.85, 0.88, 0.86), f);
	alpha = max(alpha, f);

	ALBEDO = col;
	ALPHA = alpha;
	ROUGHNESS = mix(0.03, 0.6, f);
	METALLIC = 0.0;
	SPECULAR = 0.6;
}
";

	/// <summary>
	/// The sun is the first directional light. hgrad = (1 - up)³ weights horizon over zenith
	/// colour: 1 at the horizon, 0.125 at up 0.5. Day blends to dusk by sunset, then to night by
	/// night; cloud_cover below 0.55 adds no grey, while 0.75 gives half. Stars split the view
	/// direction into cells 1/280 wide and light only cells whose hash reaches 0.9975. Clouds
	/// project onto a plane as d.xz / (up + 0.12), the 0.12 capping the stretch at the horizon near
	/// 8.3 times, and cloud_cover moves their threshold from 0.72 down to 0.28.
	/// </summary>
	const string SkyCode = @"
shader_type sky;


uniform sampler2D noise_tex : filter_linear_mipmap, repeat_enable;
uniform float cloud_cover = 0.35;
uniform float cloud_dark = 0.0;
uniform vec2 cloud_offset = vec2(0.0);
uniform float night = 0.0;
uniform float sunset = 0.0;
uniform vec3 moon_dir = vec3(0.0, 0.5, 0.5);

float hash3(vec3 p) {
	p = fract(p * 0.3183099 + vec3(0.1, 0.2, 0.3));
	p *= 17.0;
	return fract(p.x * p.y * p.z * (p.x + p.y + p.z));
}

void sky() {
	vec3 d = EYEDIR;
	float up = clamp(d.y, -1.0, 1.0);
	vec3 sun = LIGHT0_DIRECTION;
	float sun_up = sun.y;

	vec3 zen_day = vec3(0.13, 0.32, 0.75);
	vec3 hor_day = vec3(0.58, 0.72, 0.88);
	vec3 zen_set = vec3(0.12, 0.17, 0.42);
	vec3 hor_set = vec3(0.95, 0.48, 0.22);
	vec3 zen_night = vec3(0.004, 0.007, 0.022);
	vec3 hor_night = vec3(0.02, 0.03, 0.06);

	float hgrad = pow(1.0 - max(up, 0.0), 3.0);
	vec3 day = mix(zen_day, hor_day, hgrad);
	vec3 dusk = mix(zen_set, hor_set, hgrad);
	// sunset glow is strongest towards the sun
	float toward = pow(max(dot(normalize(vec3(d.x, 0.0, d.z)), normalize(vec3(sun.x, 0.0, sun.z) + 1e-4)), 0.0), 3.0);
	dusk = mix(mix(zen_set, vec3(0.45, 0.32, 0.45), hgrad), dusk, toward * 0.8 + 0.2);
	vec3 nightc = mix(zen_night, hor_night, hgrad);
	vec3 col = mix(day, dusk, sunset);
	col = mix(col, nightc, night);

	// overcast flattens and greys the sky
	vec3 grey = mix(vec3(0.42, 0.45, 0.5), vec3(0.62, 0.64, 0.67), hgrad) * (1.0 - night * 0.95) * (1.0 - cloud_dark * 0.5);
	col = mix(col, grey, smoothstep(0.55, 0.95, cloud_cover));

	// below the horizon: hazy ground colour so reflections are not black
	if (up < 0.0) col = mix(col, vec3(0.2, 0.22, 0.2) * (1.0 - night * 0.9), smoothstep(0.0, -0.2, up));

	// sun disc and halo
	float sd = dot(d, sun);
	float disc = smoothstep(0.9994, 0.9997, sd) * (1.0 - night);
	float halo = pow(max(sd, 0.0), 180.0) * 0.6 + pow(max(sd, 0.0), 12.0) * 0.12;
	vec3 sunc = mix(vec3(1.0, 0.95, 0.85), vec3(1.0, 0.55, 0.25), sunset);
	col += sunc * (disc * 30.0 + halo * (1.0 - cloud_cover * 0.7)) * (1.0 - night);

	// moon
	float md = dot(d, normalize(moon_dir));
	col += vec3(0.75, 0.8, 0.9) * smoothstep(0.99955, 0.9998, md) * night * 3.0;
	col += vec3(0.2, 0.25, 0.35) * pow(max(md, 0.0), 60.0) * night * 0.3;

	// stars
	if (night > 0.01 && up > 0.0) {
		vec3 g = floor(d * 280.0);
		float s = hash3(g);
		float star = step(0.9975, s) * (0.5 + 0.5 * hash3(g + 7.0));
		col += vec3(star) * night * (1.0 - cloud_cover) * smoothstep(0.0, 0.25, up) * 1.6;
	}

	// clouds on a virtual plane
	if (up > 0.0) {
		vec2 cuv = d.xz / (up + 0.12) * 0.22 + cloud_offset;
		float c = texture(noise_tex, cuv * 0.35).r * 0.55 + texture(noise_tex, cuv * 0.9 + 0.3).r * 0.3 + texture(noise_tex, cuv * 2.3 + 0.7).r * 0.15;
		float cov = mix(0.72, 0.28, cloud_cover);
		float m = smoothstep(cov, cov + 0.18, c) * smoothstep(0.0, 0.12, up);
		float light = clamp(0.55 + (c - cov) * 2.0, 0.0, 1.0);
		vec3 cl_day = mix(vec3(0.55, 0.57, 0.62), vec3(1.0, 0.99, 0.97), light);
		vec3 cl_set = mix(vec3(0.35, 0.25, 0.3), vec3(1.0, 0.62, 0.38), light);
		vec3 cl = mix(cl_day, cl_set, sunset);
		cl = mix(cl, vec3(0.03, 0.035, 0.05), night);
		cl *= 1.0 - cloud_dark * 0.55;
		col = mix(col, cl, m * 0.92);
	}
	COLOR = col;
}
";

	/// <summary>
	/// Each instance's origin is a clump root. Noise at that world point gives a fixed offset of up
	/// to 0.45 m per axis, applied both to the map lookup and to the final vertices, so a clump
	/// samples the maps where it is drawn. Other surface weights summing to 0.625 or more, or
	/// dyn_tex green at 1, give height 0; wear cuts up to 85%. Height also falls to zero between
	/// fade_near and fade_far metres from the camera, and is ×1.25 off owned land and ×0.7 on it.
	/// Bending grows with the square of local height, full at 0.4 m, and scales with height, so
	/// roots stay planted.
	/// </summary>
	const string GrassCode = @"
shader_type spatial;
render_mode cull_disabled, diffuse_burley, specular_disabled;

uniform sampler2D splat_a : filter_linear, repeat_disable;
uniform sampler2D splat_b : filter_linear, repeat_disable;
uniform sampler2D dyn_tex : filter_linear, repeat_disable;
uniform sampler2D noise_tex : filter_linear_mipmap, repeat_enable;
uniform sampler2D blade_tex : source_color, filter_linear_mipmap;
uniform vec4 rect;
uniform float fade_near = 38.0;
uniform float fade_far = 62.0;
global uniform float wind_time;
global uniform float wind_strength;

varying vec3 v_col;
varying float v_h;

float nz(vec2 p) { return texture(noise_tex, p).r; }

void vertex() {
	vec3 root = (MODEL_MATRIX * vec4(0.0, 0.0, 0.0, 1.0)).xyz;
	// stable jitter from the world position of the clump
	vec2 j = vec2(nz(root.xz * 0.731), nz(root.xz * 0.519 + 0.3)) - 0.5;
	root.xz += j * 0.9;
	vec2 uv = (root.xz - rect.xy) / rect.zw;
	vec4 a = texture(splat_a, uv);
	vec4 b = texture(splat_b, uv);
	vec4 d = texture(dyn_tex, uv);
	float other = a.r + a.g + a.b + a.a + b.r * 0.85 + b.g + b.b + b.a;
	float g = clamp(1.0 - other * 1.6, 0.0, 1.0) * (1.0 - d.g);
	float wear = clamp(d.r * 1.3, 0.0, 1.0);
	float dist = distance(root, (INV_VIEW_MATRIX * vec4(0.0, 0.0, 0.0, 1.0)).xyz);
	float fade = 1.0 - smoothstep(fade_near, fade_far, dist);
	float hn = nz(root.xz * 0.05);
	float height = g * (1.0 - wear * 0.85) * fade * (0.55 + hn * 0.9) * (0.75 + d.b * 0.0);
	// mowed camp lawn is shorter than the wild meadow outside
	height *= mix(1.25, 0.7, d.b);
	float yaw = nz(root.xz * 1.37) * 6.2831;
	float c = cos(yaw), s = sin(yaw);
	vec3 v = VERTEX;
	v = vec3(v.x * c + v.z * s, v.y * height, -v.x * s + v.z * c);
	float t = clamp(VERTEX.y / 0.4, 0.0, 1.0);
	float sway = sin(wind_time * 2.3 + root.x * 0.4 + root.z * 0.3) * 0.5 + sin(wind_time * 4.1 + root.x * 1.3) * 0.2;
	v.x += sway * wind_strength * 0.12 * t * t * height;
	v.z += cos(wind_time * 1.9 + root.z * 0.5) * wind_strength * 0.07 * t * t * height;
	VERTEX = v + vec3(j.x * 0.9, 0.0, j.y * 0.9);
	v_h = t;
	float n1 = nz(root.xz * 0.071);
	vec3 base = mix(vec3(0.07, 0.15, 0.03), vec3(0.16, 0.27, 0.06), n1);
	base = mix(base, vec3(0.3, 0.3, 0.12), smoothstep(0.55, 0.85, nz(root.xz * 0.015)) * (0.65 - d.b * 0.35));
	v_col = base;
	NORMAL = vec3(0.0, 1.0, 0.0);
}

void fragment() {
	vec4 t = texture(blade_tex, UV);
	if (t.a < 0.5) discard;
	// light every blade like the ground it grows from, whichever side we see
	NORMAL = normalize((VIEW_MATRIX * vec4(0.0, 1.0, 0.0, 0.0)).xyz);
	ALBEDO = v_col * (0.8 + v_h * 0.4) * mix(vec3(1.0), t.rgb, 0.5);
	ROUGHNESS = 0.85;
	BACKLIGHT = v_col * 0.4;
}
";

	/// <summary>
	/// Stalks bend with the square of local height, full at 1 m, so bases stay fixed. The main
	/// wave's phase drops 0.12 per metre along x, so crests roll across the field, and the sway
	/// factor is 0.12 even at zero wind_strength, rising to 0.37 at 1. Colour runs from 55% at the
	/// base to full ripeness at the top, with ripeness varying by noise at the root, and is
	/// multiplied by the vertex colour and blade texture.
	/// </summary>
	const string WheatCode = @"
shader_type spatial;
render_mode cull_disabled, diffuse_burley;

uniform sampler2D noise_tex : filter_linear_mipmap, repeat_enable;
uniform sampler2D blade_tex : source_color, filter_linear_mipmap;
global uniform float wind_time;
global uniform float wind_strength;
varying float v_h;
varying float v_n;

void vertex() {
	vec3 root = (MODEL_MATRIX * vec4(0.0, 0.0, 0.0, 1.0)).xyz;
	float t = clamp(VERTEX.y / 1.0, 0.0, 1.0);
	float wave = sin(wind_time * 1.4 - root.x * 0.12 + root.z * 0.05) * 0.6 + sin(wind_time * 2.7 + root.z * 0.3) * 0.25;
	VERTEX.x += wave * (0.12 + wind_strength * 0.25) * t * t;
	VERTEX.z += cos(wind_time * 1.1 + root.x * 0.2) * 0.05 * t * t;
	v_h = t;
	v_n = texture(noise_tex, root.xz * 0.03).r;
	NORMAL = vec3(0.0, 1.0, 0.0);
}

void fragment() {
	vec4 t = texture(blade_tex, UV);
	if (t.a < 0.5) discard;
	vec3 ripe = mix(vec3(0.5, 0.38, 0.13), vec3(0.62, 0.5, 0.2), v_n);
	NORMAL = normalize((VIEW_MATRIX * vec4(0.0, 1.0, 0.0, 0.0)).xyz);
	ALBEDO = mix(ripe * 0.55, ripe, v_h) * t.rgb * COLOR.rgb;
	ROUGHNESS = 0.8;
	BACKLIGHT = ripe * 0.35;
}
";

	/// <summary>
	/// UV.x carries a bone index and UV.y a colour slot, both rounded to integers; COLOR.a is baked
	/// occlusion. Membership flags nest, with foot inside shin inside leg and hand inside forearm
	/// inside arm; bone 11 counts as a right hand, and bone 2 or 18 and above count as head.
	/// Rotations run child first about rest-pose pivots, in the order foot, shin, leg, hand,
	/// forearm, arm, head, upper body, then the whole figure except bone 13, so each parent turn
	/// carries the already bent child along. Reordering these blocks would break that chain.
	/// </summary>
	const string PersonCode = @"
shader_type spatial;
render_mode diffuse_burley, specular_schlick_ggx;

instance uniform vec4 c_skin = vec4(0.6, 0.4, 0.3, 0.0);
instance uniform vec4 c_shirt = vec4(0.5, 0.5, 0.5, 0.0);
instance uniform vec4 c_pants = vec4(0.2, 0.2, 0.3, 0.0);
instance uniform vec4 c_shoes = vec4(0.1, 0.1, 0.1, 0.0);
instance uniform vec4 c_hair = vec4(0.1, 0.07, 0.05, 0.0);
instance uniform vec4 c_hat = vec4(0.8, 0.8, 0.8, 0.0);
instance uniform vec4 flags = vec4(0.0);   // x child, y belly, z white socks, w long trousers
instance uniform vec4 flags2 = vec4(0.0);  // x long sleeves, y highlight
instance uniform vec4 j0 = vec4(0.0);      // hip L, hip R, knee L, knee R
instance uniform vec4 j1 = vec4(0.0);      // shoulder pitch L, R, elbow L, R
instance uniform vec4 j2 = vec4(0.0);      // shoulder roll L, R, spine lean, head nod
instance uniform vec4 j3 = vec4(0.0);      // body y, body tilt back, head yaw, body roll
instance uniform vec4 j4 = vec4(0.0);      // ankle L, R (toes down), wrist L, R (hand bends forward)
instance uniform vec4 j5 = vec4(0.0);      // leg out L, R, upper body twist (to the left), side bend (to the right)
instance uniform vec4 j6 = vec4(0.0);      // blink, mouth open, breath, shrug
instance uniform vec4 j7 = vec4(0.0);      // upper arm turned in L, R (hand towards the belly), head tilt (to the right), brows up
global uniform float night_light;

const vec3 HIP_L = vec3(0.095, 0.93, 0.0);
const vec3 HIP_R = vec3(-0.095, 0.93, 0.0);
const vec3 KNEE_L = vec3(0.095, 0.51, 0.0);
const vec3 KNEE_R = vec3(-0.095, 0.51, 0.0);
const vec3 ANKLE_L = vec3(0.095, 0.088, -0.008);
const vec3 ANKLE_R = vec3(-0.095, 0.088, -0.008);
const vec3 WAIST = vec3(0.0, 1.02, 0.0);
const vec3 SH_L = vec3(0.235, 1.42, 0.0);
const vec3 SH_R = vec3(-0.235, 1.42, 0.0);
const vec3 EL_L = vec3(0.25, 1.13, 0.0);
const vec3 EL_R = vec3(-0.25, 1.13, 0.0);
const vec3 WR_L = vec3(0.255, 0.9, 0.005);
const vec3 WR_R = vec3(-0.255, 0.9, 0.005);
const vec3 NECK = vec3(0.0, 1.5, 0.0);
const vec3 BODY = vec3(0.0, 0.93, 0.0);
const float EYE_Y = 1.655;
const float MOUTH_Y = 1.585;

varying float v_slot;
varying float v_ao;
varying float v_open;

vec3 pitch(vec3 v, float a) { float c = cos(a), s = sin(a); return vec3(v.x, v.y * c + v.z * s, -v.y * s + v.z * c); }
vec3 roll(vec3 v, float a) { float c = cos(a), s = sin(a); return vec3(v.x * c - v.y * s, v.x * s + v.y * c, v.z); }
vec3 yawr(vec3 v, float a) { float c = cos(a), s = sin(a); return vec3(v.x * c + v.z * s, v.y, -v.x * s + v.z * c); }

void vertex() {
	int bone = int(UV.x + 0.5);
	v_slot = UV.y;
	v_ao = COLOR.a;
	v_open = 0.0;
	vec3 p = VERTEX;
	vec3 n = NORMAL;
	bool head = bone == 2 || bone >= 18;
	bool footL = bone == 14, footR = bone == 15;
	bool shinL = bone == 8 || footL, shinR = bone == 10 || footR;
	bool legL = bone == 7 || shinL, legR = bone == 9 || shinR;
	bool handL = bone == 16, handR = bone == 17 || bone == 11;
	bool foreL = bone == 4 || handL, foreR = bone == 6 || handR;
	bool armL = bone == 3 || foreL, armR = bone == 5 || foreR;
	bool upper = bone == 1 || bone == 12 || armL || armR || head;

	// face: eyelids close by squashing the eyes, the mouth opens downwards and darkens
	if (bone == 18) p.y = EYE_Y + (p.y - EYE_Y) * (1.0 - j6.x * 0.85);
	if (bone == 19) {
		p.y = MOUTH_Y + (p.y - MOUTH_Y) * (1.0 + j6.y * 3.2) - j6.y * 0.007;
		p.x *= 1.0 - j6.y * 0.2;
		v_open = j6.y;
	}
	if (bone == 20) p.y += j7.w * 0.012;
	if (flags.x > 0.5 && head) p = NECK + (p - NECK) * 1.28;
	if (flags.y > 0.5 && (bone == 1 || bone == 0) && p.z > -0.02) {
		float bw = exp(-pow((p.y - 1.1) / 0.15, 2.0));
		p.z += bw * 0.09 * smoothstep(-0.02, 0.1, p.z);
		p.x *= 1.0 + bw * 0.12;
	}
	// breathing swells the chest; a shrug (and a deep breath) lifts the shoulders
	if (bone == 1) {
		float cw = smoothstep(1.05, 1.32, p.y);
		p.z += j6.z * 0.011 * cw * smoothstep(-0.04, 0.1, p.z);
		p.x *= 1.0 + j6.z * 0.01 * cw;
	}
	float lift = j6.z * 0.005 + j6.w * 0.075;
	if (armL || armR) p.y += lift;
	if (bone == 1) p.y += lift * smoothstep(1.3, 1.46, p.y);

	if (footL || footR) {
		vec3 a = footL ? ANKLE_L : ANKLE_R;
		float ang = footL ? j4.x : j4.y;
		p = a + pitch(p - a, -ang);
		n = pitch(n, -ang);
	}
	if (shinL || shinR) {
		vec3 k = shinL ? KNEE_L : KNEE_R;
		float a = shinL ? j0.z : j0.w;
		p = k + pitch(p - k, -a);
		n = pitch(n, -a);
	}
	if (legL || legR) {
		// spread first, then swing: a sitting person's knees part instead of the feet
		vec3 hp = legL ? HIP_L : HIP_R;
		float a = legL ? j0.x : j0.y;
		float o = legL ? j5.x : -j5.y;
		p = hp + pitch(roll(p - hp, o), a);
		n = pitch(roll(n, o), a);
	}
	if (handL || handR) {
		vec3 w = handL ? WR_L : WR_R;
		float a = handL ? j4.z : j4.w;
		p = w + pitch(p - w, a);
		n = pitch(n, a);
	}
	if (foreL || foreR) {
		vec3 e = foreL ? EL_L : EL_R;
		float a = foreL ? j1.z : j1.w;
		p = e + pitch(p - e, a);
		n = pitch(n, a);
	}
	if (armL || armR) {
		// the upper arm turns about its own (nearly upright) axis first: that's how forearms cross the body
		vec3 s = armL ? SH_L : SH_R;
		float ai = armL ? -j7.x : j7.y;
		float ap = armL ? j1.x : j1.y;
		float ar = armL ? j2.x : -j2.y;
		p = s + roll(pitch(yawr(p - s, ai), ap), ar);
		n = roll(pitch(yawr(n, ai), ap), ar);
	}
	if (head) {
		p = NECK + pitch(roll(yawr(p - NECK, j3.z), j7.z), -j2.w);
		n = pitch(roll(yawr(n, j3.z), j7.z), -j2.w);
	}
	if (upper) {
		p = WAIST + pitch(roll(yawr(p - WAIST, j5.z), j5.w), -j2.z);
		n = pitch(roll(yawr(n, j5.z), j5.w), -j2.z);
	}
	if (bone != 13) {
		p = BODY + roll(pitch(p - BODY, j3.y), j3.w);
		n = roll(pitch(n, j3.y), j3.w);
		p.y += j3.x;
	}
	VERTEX = p;
	NORMAL = n;
}

void fragment() {
	int slot = int(v_slot + 0.5);
	vec3 c = pow(COLOR.rgb, vec3(2.2));
	float rough = 0.88;
	float spec = 0.3;
	vec3 emi = vec3(0.0);
	if (slot == 0) { c = mix(c_skin.rgb, c_skin.rgb * vec3(1.25, 0.6, 0.55), c_skin.a); rough = 0.55; spec = 0.38; }
	else if (slot == 1) c = c_shirt.rgb;
	else if (slot == 2) c = c_pants.rgb;
	else if (slot == 3) { c = c_shoes.rgb; rough = 0.55; }
	else if (slot == 4) { c = c_hair.rgb; rough = 0.62; spec = 0.45; }
	else if (slot == 5) c = c_hat.rgb;
	else if (slot == 6) c = flags.z > 0.5 ? vec3(0.85) : c_skin.rgb;
	else if (slot == 8) emi = vec3(1.0, 0.9, 0.6) * (0.3 + night_light * 6.0);
	else if (slot == 9) c = flags.w > 0.5 ? c_pants.rgb : c_skin.rgb;
	else if (slot == 10) c = flags2.x > 0.5 ? c_shirt.rgb : c_skin.rgb;
	else if (slot == 11) { emi = vec3(0.4, 0.6, 0.9) * 0.6; c = vec3(0.02); }
	c *= 1.0 - v_open * 0.75;
	ALBEDO = c * mix(0.55, 1.0, v_ao);
	ROUGHNESS = rough;
	SPECULAR = spec;
	EMISSION = emi + vec3(1.0, 0.85, 0.3) * flags2.y * 0.35;

}
";

	/// <summary>
	/// COLOR.a picks the material: above 0.75 the instance paint with clearcoat and some metalness,
	/// 0.35 to 0.75 the accent, below that the vertex colour decoded with a 2.2 power. The
	/// instance_index slots 0 to 2 differ from Lamp's 3, so both materials on one vehicle read
	/// distinct values. Dust covers local height below 0.15 fully and is gone by 0.7; grime 0 still
	/// leaves 0.25 and grime 1 gives 0.85, and dust strips metalness and clearcoat in proportion.
	/// </summary>
	const string PaintCode = @"
shader_type spatial;
render_mode diffuse_burley, specular_schlick_ggx;

instance uniform vec4 paint : instance_index(0) = vec4(0.6, 0.1, 0.1, 1.0);
instance uniform vec4 accent : instance_index(1) = vec4(0.9, 0.9, 0.9, 1.0);
instance uniform float grime : instance_index(2) = 0.0;
varying vec3 lpos;

void vertex() { lpos = VERTEX; }

void fragment() {
	vec3 c = pow(COLOR.rgb, vec3(2.2));
	float m = COLOR.a;
	float metal = 0.0;
	float rough = 0.7;
	float cc = 0.0;
	if (m > 0.75) { c = paint.rgb; metal = 0.35; rough = 0.32; cc = 1.0; }
	else if (m > 0.35) { c = accent.rgb; rough = 0.45; cc = 0.5; }
	// a little road dust on the lower body
	float dust = (1.0 - smoothstep(0.15, 0.7, lpos.y)) * (0.25 + grime * 0.6);
	c = mix(c, vec3(0.28, 0.24, 0.19), dust * 0.6);
	rough = mix(rough, 0.9, dust);
	ALBEDO = c;
	METALLIC = metal * (1.0 - dust);
	ROUGHNESS = rough;
	CLEARCOAT = cc * (1.0 - dust);
	CLEARCOAT_ROUGHNESS = 0.08;
}
";

	/// <summary>
	/// COLOR.a bands pick the light a vertex belongs to: above 0.9 headlights, which keep 0.05 glow
	/// when off; 0.6 to 0.9 tail lights, where running adds 1.2 and brake 5, so both together give
	/// 6.2; 0.4 to 0.6 reverse; 0.15 to 0.4 follow the global night_light; anything lower never
	/// glows. Emission is the gamma-decoded vertex colour times that strength, so the lens colour
	/// comes from the mesh.
	/// </summary>
	const string LampCode = @"
shader_type spatial;
render_mode diffuse_burley, specular_schlick_ggx;

instance uniform vec4 lights : instance_index(3) = vec4(0.0);   // x headlights, y brake, z reverse, w tail/running
global uniform float night_light;

void fragment() {
	float t = COLOR.a;
	float e = 0.0;
	if (t > 0.9) e = lights.x * 5.0 + 0.05;
	else if (t > 0.6) e = lights.w * 1.2 + lights.y * 5.0;
	else if (t > 0.4) e = lights.z * 5.0;
	else if (t > 0.15) e = night_light * 2.5;   // cabin / marker lights
	vec3 lc = pow(COLOR.rgb, vec3(2.2));
	ALBEDO = lc * 0.45;
	ROUGHNESS = 0.12;
	METALLIC = 0.1;
	EMISSION = lc * e;
}
";

	/// <summary>
	/// The vertex stage rebuilds the model-view matrix so the quad turns about world up to face the
	/// camera: its x and z axes come from crossing up with the camera's axes, y stays up, the
	/// translation is kept and the node's scale lengths are reapplied, while the node's rotation is
	/// dropped. Flame strength is largest and widest at UV.y 0, narrows as UV.y grows and loses a
	/// further 0.35 × UV.y; two noise layers scroll along v with TIME for flicker. Additive
	/// blending means it only brightens, from orange at low strength to yellow at full, scaled by
	/// intensity.
	/// </summary>
	const string FlameCode = @"
shader_type spatial;
render_mode blend_add, unshaded, cull_disabled, depth_draw_never;

uniform sampler2D noise_tex : filter_linear_mipmap, repeat_enable;
uniform float intensity = 1.0;

void vertex() {
	MODELVIEW_MATRIX = VIEW_MATRIX * mat4(vec4(normalize(cross(vec3(0.0, 1.0, 0.0), INV_VIEW_MATRIX[2].xyz)), 0.0), vec4(0.0, 1.0, 0.0, 0.0), vec4(normalize(cross(INV_VIEW_MATRIX[0].xyz, vec3(0.0, 1.0, 0.0))), 0.0), MODEL_MATRIX[3]);
	MODELVIEW_MATRIX = MODELVIEW_MATRIX * mat4(vec4(length(MODEL_MATRIX[0].xyz), 0.0, 0.0, 0.0), vec4(0.0, length(MODEL_MATRIX[1].xyz), 0.0, 0.0), vec4(0.0, 0.0, length(MODEL_MATRIX[2].xyz), 0.0), vec4(0.0, 0.0, 0.0, 1.0));
}

void fragment() {
	vec2 uv = UV;
	float n = texture(noise_tex, vec2(uv.x * 0.8 + 0.3, uv.y * 0.7 + TIME * 0.9)).r;
	float n2 = texture(noise_tex, vec2(uv.x * 1.6, uv.y * 1.3 + TIME * 1.7)).r;
	float x = (uv.x - 0.5) * 2.0;
	float shape = (1.0 - uv.y) * (1.0 - smoothstep(0.0, 1.0 - uv.y * 0.85, abs(x) + (n - 0.5) * 0.5));
	float f = clamp(shape * (0.6 + n2 * 0.8) - uv.y * 0.35, 0.0, 1.0);
	vec3 c = mix(vec3(1.0, 0.25, 0.02), vec3(1.0, 0.85, 0.35), f);
	ALBEDO = c * f * 2.4 * intensity;
	ALPHA = f;
}
";

	/// <summary>
	/// Two noise layers scrolling in different directions form the height; normals come from
	/// differences 0.01 apart in noise coordinates, not metres, scaled by 6. The fourth power of a
	/// third scrolling noise gives sparse bright caustic patches. Colour, 0.72 alpha and very low
	/// roughness are fixed and no depth is read, so the pool looks the same over any floor.
	/// </summary>
	const string PoolCode = @"
shader_type spatial;
render_mode blend_mix, depth_draw_always, diffuse_burley, specular_schlick_ggx;

uniform sampler2D noise_tex : filter_linear_mipmap, repeat_enable;
varying vec3 wpos;

void vertex() { wpos = (MODEL_MATRIX * vec4(VERTEX, 1.0)).xyz; }

void fragment() {
	vec2 p = wpos.xz;
	float h0 = texture(noise_tex, p * 0.25 + vec2(TIME * 0.03, TIME * 0.02)).r + texture(noise_tex, p * 0.5 - vec2(TIME * 0.04, -TIME * 0.025)).r;
	float hx = texture(noise_tex, p * 0.25 + vec2(0.01, 0.0) + vec2(TIME * 0.03, TIME * 0.02)).r + texture(noise_tex, p * 0.5 + vec2(0.01, 0.0) - vec2(TIME * 0.04, -TIME * 0.025)).r;
	float hz = texture(noise_tex, p * 0.25 + vec2(0.0, 0.01) + vec2(TIME * 0.03, TIME * 0.02)).r + texture(noise_tex, p * 0.5 + vec2(0.0, 0.01) - vec2(TIME * 0.04, -TIME * 0.025)).r;
	vec3 nw = normalize(vec3((h0 - hx) * 6.0, 1.0, (h0 - hz) * 6.0));
	NORMAL = normalize((VIEW_MATRIX * vec4(nw, 0.0)).xyz);
	float caust = pow(texture(noise_tex, p * 0.7 + vec2(TIME * 0.05, 0.0)).r, 4.0) * 2.0;
	ALBEDO = vec3(0.12, 0.55, 0.65) + caust * 0.15;
	ALPHA = 0.72;
	ROUGHNESS = 0.03;
	SPECULAR = 0.6;
}
";

	/// <summary>
	/// edge is (1 - |N·V|)², 0 where the surface faces the camera and 1 at grazing angles, so the
	/// beam's middle glows while its silhouette fades out. Brightness flickers by ±20% in bands
	/// along UV.y and climbs from 30% at UV.y 0 to full at 1. With additive blending, tint and
	/// strength can only add light.
	/// </summary>
	const string BeamCode = @"
shader_type spatial;
render_mode blend_add, unshaded, cull_disabled, depth_draw_never;
uniform vec4 tint : source_color = vec4(0.4, 1.0, 0.6, 1.0);
uniform float strength = 1.0;
void fragment() {
	float edge = pow(1.0 - abs(dot(NORMAL, normalize(-VERTEX))), 2.0);
	float flick = 0.8 + 0.2 * sin(TIME * 13.0 + UV.y * 20.0);
	ALBEDO = tint.rgb * (1.0 - edge) * strength * flick * (0.3 + UV.y * 0.7);
}
";

	/// <summary>
	/// Each streak's alpha peaks at UV.x 0.5, falls linearly to 0 at both sides and grows with
	/// UV.y, so the most opaque point, 0.35 × amount, sits at UV.y 1 in the centre; amount 0 hides
	/// the rain while the mesh stays in place.
	/// </summary>
	const string RainCode = @"
shader_type spatial;
render_mode blend_mix, unshaded, cull_disabled, depth_draw_never;
uniform float amount = 1.0;
void fragment() {
	float a = (1.0 - abs(UV.x - 0.5) * 2.0) * UV.y;
	ALBEDO = vec3(0.75, 0.8, 0.88);
	ALPHA = a * 0.35 * amount;
}
";

	// A ring round a footprint, seen from above through everything else; never drawn smaller than
	// min_pixels on screen, so it stays visible from far away
	const string KindMarkCode = @"
shader_type spatial;
render_mode blend_mix, unshaded, cull_disabled, depth_draw_never, depth_test_disabled, shadows_disabled, fog_disabled;
uniform vec4 tint : source_color = vec4(0.25, 0.72, 1.0, 1.0);
uniform vec4 rim : source_color = vec4(0.03, 0.09, 0.16, 1.0);
uniform float min_pixels = 12.0;
varying vec2 half_size;
varying vec2 at;

void vertex() {
	vec2 size = vec2(length(MODEL_MATRIX[0].xyz), length(MODEL_MATRIX[2].xyz));
	float dist = length((VIEW_MATRIX * MODEL_MATRIX[3]).xyz);
	float pixel = 2.0 * dist / (abs(PROJECTION_MATRIX[1][1]) * VIEWPORT_SIZE.y);
	vec2 shown = max(size, vec2(min_pixels * pixel));
	VERTEX.xz *= shown / size;
	half_size = shown * 0.5;
	at = VERTEX.xz * size;
}

void fragment() {
	// metres to the nearest edge, and metres per pixel
	vec2 inside = half_size - abs(at);
	float edge = min(inside.x, inside.y);
	float pixel = max(length(dFdx(at)), length(dFdy(at)));
	float line = max(0.2, pixel * 2.0), dark = max(0.07, pixel);
	float outer = smoothstep(dark - pixel * 0.5, dark + pixel * 0.5, edge);
	float inner = smoothstep(dark + line - pixel * 0.5, dark + line + pixel * 0.5, edge);
	float back = smoothstep(dark * 2.0 + line - pixel * 0.5, dark * 2.0 + line + pixel * 0.5, edge);
	ALBEDO = mix(rim.rgb, tint.rgb, max(outer * (1.0 - inner), back));
	ALPHA = mix(0.95, 0.22, back);
}
";
}
