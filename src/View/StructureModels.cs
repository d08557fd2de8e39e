// Structure builders: each fills a StructModel in local space.
using System;
using CampingManager.Core;
using Godot;

namespace CampingManager.View;

public static partial class StructureModels
{
	// Water level of the main pool.
	public const float PoolWaterY = -0.12f;
	// Wall-side bit flags.
	public const int EastBit = 1, WestBit = 2, SouthBit = 4, NorthBit = 8;

	// --- Shared elements ------------------------------------------------------------

	static void Planter(MeshKit k, Rng r, Vector3 c, float w)
	{
		// Each Set call picks the material and colour for the shapes added after it, so every Set
		// here comes directly before the shapes it is meant to colour; the trough is a 0.4m-high
		// box resting on c.
		k.Set(Mat.Wood, DarkWood); k.Box(c + new Vector3(0, 0.2f, 0), new Vector3(w, 0.4f, 0.4f));
		// Flower colours are picked at random per plant from these four.
		Color[] flw = { new(0.9f, 0.2f, 0.25f, 1), new(0.95f, 0.85f, 0.2f, 1), new(0.95f, 0.95f, 0.95f, 1), new(0.6f, 0.3f, 0.75f, 1) };
		// The plant count grows with the trough width: for w = 1.6, (int)(4.8) gives 4 plants, and
		// any w below about 0.34 gives none.
		for (int i = 0; i < (int)(w * 3); i++)
		{
			// Plants are scattered across ±42% of the width and ±0.1m in depth, so they stay
			// inside the 0.4m-deep trough. Each plant takes several draws from r in a fixed order,
			// so the same Rng state gives the same planter.
			Vector3 p = c + new Vector3(r.Range(-w * 0.42f, w * 0.42f), 0.5f, r.Range(-0.1f, 0.1f));
			k.Set(Mat.Leaves, Hedge1); TreeFactory.Card(k, r, p, 0.32f, c + Vector3.Up * 0.45f, new Vector3(w * 0.5f, 0.2f, 0.25f), Shade(Hedge1, r, 0.1f), 0.2f);
			// The flower is a small flattened sphere placed just above and in front of the leaf
			// card's base point.
			k.Set(Mat.Matte, flw[r.Int(flw.Length)]); k.Sphere(p + new Vector3(0, 0.08f, 0.05f), new Vector3(0.06f, 0.05f, 0.06f), 6, 3);
		}
	}

	// A truss of four chords with diagonal bracing between them, from a to b.
	public static void Truss(MeshKit k, Vector3 a, Vector3 b, float size)
	{
		// u is the unit direction of the truss. The chords and bays below are laid out along d, so
		// the truss spans exactly from a to b.
		Vector3 d = b - a; float len = d.Length(); Vector3 u = d / len;
		// The cross product with a nearly parallel axis would be close to zero, so a near-vertical
		// truss uses Forward as the reference axis instead of Up.
		Vector3 side = Mathf.Abs(u.Y) > 0.9f ? Vector3.Forward : Vector3.Up;
		// s1 and s2 are perpendicular to u and to each other, each of length size/2. Their four
		// signed sums are the corners of a square of side size around the axis.
		Vector3 s1 = u.Cross(side).Normalized() * size * 0.5f, s2 = u.Cross(s1).Normalized() * size * 0.5f;
		// The corners go round the square in order, so index j+1 is always the next corner along.
		Vector3[] offs = { s1 + s2, s1 - s2, -s1 - s2, -s1 + s2 };
		foreach (Vector3 o in offs) k.Cyl(a + o, b + o, 0.025f, 0.025f, 6, false, false);
		// The bay count is about one per size of length, with at least one. For example, len 5 and
		// size 0.6 give 8 bays.
		int n = Math.Max(1, (int)(len / size));
		for (int i = 0; i < n; i++)
		{
			Vector3 p0 = a + d * ((float)i / n), p1 = a + d * ((float)(i + 1) / n);
			// In each bay, every corner's diagonal runs to the next corner at the bay's far end.
			// The four braces therefore wind round the truss instead of crossing each other.
			for (int j = 0; j < 4; j++) k.Cyl(p0 + offs[j], p1 + offs[(j + 1) % 4], 0.012f, 0.012f, 4, false, false);
		}
	}

	// A sagging string of bulbs between two points, with a glowing globe at each step.
	static void Catenary(MeshKit k, Vector3 a, Vector3 b, float sag, float bulbStep, Color wire)
	{
		// There are at least two segments, so a short span still gets one bulb in the middle.
		int seg = Math.Max(2, (int)(a.DistanceTo(b) / bulbStep));
		Vector3 prev = a;
		for (int i = 1; i <= seg; i++)
		{
			// The drop 4·sag·t(1−t) is a parabola: it is 0 at both ends and exactly sag at t =
			// 0.5. With sag 0.6 and t = 0.25, the point sits 0.45 below the straight line.
			float t = (float)i / seg; Vector3 p = a.Lerp(b, t) + Vector3.Down * (sag * 4 * t * (1 - t));
			k.Set(Mat.Matte, wire); k.Cyl(prev, p, 0.008f, 0.008f, 3, false, false);
			// Bulbs hang 0.05 below the interior points only, so the end points at a and b carry
			// no globe.
			if (i < seg) { k.Set(Mat.Light, new Color(1, 0.78f, 0.45f, 0.8f)); k.Sphere(p + Vector3.Down * 0.05f, new Vector3(0.04f, 0.05f, 0.04f), 5, 3); }
			prev = p;
		}
	}

	// --- Reception ------------------------------------------------------------------
	// A gable campsite office, about 8m wide, with a covered porch in front.
	// Variants re-palette the cladding, the roof and the trim.

	static void Reception(MeshKit k, StructModel m, int variant, Rng r)
	{
		// variant indexes the Cladding and RoofCols tables directly, so it must be within their
		// bounds. Only variant 2 swaps the white trim for dark green.
		Color cl = Cladding[variant], trim = variant == 2 ? new(0.25f, 0.35f, 0.3f) : White;
		Plinth(k, -4, -2.7f, 4, 1.3f, 0.25f);
		// The body runs 8m in x (−4 to 4) and 4m in z (−2.7 to 1.3), from the plinth top at 0.25
		// to 2.9.
		k.Set(Mat.Wood, cl); k.BoxMinMax(new Vector3(-4, 0.25f, -2.7f), new Vector3(4, 2.9f, 1.3f));
		// The gable is centred at z −0.70, the midpoint of the body's depth from −2.7 to 1.3.
		k.GableRoof(new Vector3(0, 0.25f, -0.70f), 8, 4f, 2.65f, 4.05f, 0.45f, Mat.Roof, RoofCols[variant], Mat.Wood, cl, 0.12f);
		k.Set(Mat.Paint, trim);
		// The corner posts are centred at y 1.575 with height 2.65, so they span 0.25 to 2.9, from
		// the plinth top to the wall top.
		foreach ((float x, float z) in new[] { (-4f, -2.7f), (4f, -2.7f), (-4f, 1.3f), (4f, 1.3f) }) k.Box(new Vector3(x, 1.575f, z), new Vector3(0.14f, 2.65f, 0.14f));
		// The porch deck extends in front of the body, from the front wall at z 1.3 out to 2.95.
		k.Set(Mat.Wood, new Color(0.55f, 0.42f, 0.3f)); k.BoxMinMax(new Vector3(-4, 0, 1.3f), new Vector3(4, 0.12f, 2.95f));
		k.Set(Mat.Paint, trim);
		// The porch posts stand near the deck's front edge at z 2.8, spanning y 0.1 to 2.7.
		foreach (float px in new[] { -3.85f, -1.3f, 1.30f, 3.85f }) k.Box(new Vector3(px, 1.4f, 2.8f), new Vector3(0.12f, 2.6f, 0.12f));
		// The porch roof is tilted 0.16 rad about x. It must be popped straight after its slab so
		// the tilt does not carry over to the door and windows.
		k.Push(new Transform3D(new Basis(Vector3.Right, 0.16f), new Vector3(0, 2.78f, 2.15f)));
		k.Set(Mat.Roof, RoofCols[variant]); k.Box(Vector3.Zero, new Vector3(8.6f, 0.1f, 2f)); k.Pop();
		Door(k, new Vector3(0, 0.25f, 1.3f), 1.3f, 2.15f, Vector3.Back, new Color(0.25f, 0.35f, 0.32f), trim, true);
		// Joke sign beside the door.
		Board(k, m, new Vector3(0.95f, 1.55f, 1.34f), 0, 0.5f, 0.32f, White, Loc.N("Back in 5 min\n(since 1998)"), 0.0016f, new(0.1f, 0.1f, 0.1f), false);
		// The two front windows each have a planter 0.35m in front of the wall. With width 1.6,
		// each planter gets four plants.
		foreach (float pwx in new[] { -2.5f, 2.5f })
		{ Window(k, new Vector3(pwx, 1.65f, 1.3f), 1.7f, 1.2f, Vector3.Back, trim, true, true); Planter(k, r, new Vector3(pwx, 0.12f, 1.65f), 1.6f); }
		Window(k, new Vector3(-4, 1.65f, -0.7f), 1.4f, 1.1f, Vector3.Left, trim, true, true);
		Window(k, new Vector3(4, 1.65f, -0.7f), 1.4f, 1.1f, Vector3.Right, trim, true, true);
		Window(k, new Vector3(-2f, 1.65f, -2.7f), 1.2f, 1.0f, Vector3.Forward, trim, true, true);
		Window(k, new Vector3(2f, 1.65f, -2.7f), 1.2f, 1.0f, Vector3.Forward, trim, true, true);
		// Name up on the roofline above the porch, facing the road.
		Board(k, m, new Vector3(0, 3.35f, 3.05f), 0, 4.2f, 0.62f, new(0.12f, 0.28f, 0.2f), "{camp}", 0.0052f, new(0.98f, 0.92f, 0.7f), false);
		PostSign(k, m, new Vector3(-4.2f, 0, 2.7f), 0.35f, 1.0f, 0.75f, 1.6f,
			new(0.88f, 0.84f, 0.7f), Loc.N("CAMP MAP\n(not to scale,\nnot accurate)"), 0.0022f, new(0.15f, 0.1f, 0.05f));
		k.Set(Mat.Metal, new(0.75f, 0.6f, 0.25f)); k.Sphere(new Vector3(-0.95f, 2.2f, 1.42f), new Vector3(0.08f, 0.09f, 0.08f), 8, 5, -0.2f);
		// The only light is under the porch roof, in front of the door.
		m.Lights.Add(new LightSpot { Pos = new Vector3(0, 2.5f, 2.2f), Color = new(1f, 0.82f, 0.6f), Range = 9, Energy = 1.4f });
		m.Height = 4.5f;
	}

	// --- Blocks ---------------------------------------------------------------------
	// Toilets and Showers: a flat-roofed rendered block with a tiled dado up to 0.95m.

	static void Block(MeshKit k, float x0, float z0, float x1, float z1, float top, int variant, Color dado)
	{
		Plinth(k, x0, z0, x1, z1, 0.15f);
		k.Set(Mat.Plaster, Render[variant]);
		k.BoxMinMax(new Vector3(x0, 0.15f, z0), new Vector3(x1, top, z1));
		k.Set(Mat.Tile, dado);
		// The tiles are inflated by 0.02 on every side, so they sit just proud of the render from
		// the plinth top up to 0.95.
		k.BoxMinMax(new Vector3(x0 - 0.02f, 0.15f, z0 - 0.02f), new Vector3(x1 + 0.02f, 0.95f, z1 + 0.02f));
		// flat roof slab
		FlatRoof(k, x0, z0, x1, z1, top, 0.35f, new(0.3f, 0.32f, 0.34f));
	}

	static void Toilets(MeshKit k, StructModel m, int variant)
	{
		Color blue = new(0.25f, 0.55f, 0.6f);
		// The footprint is 5.4m by 5m, with the front wall at z 2.3, which is where the doors and
		// signs below are placed.
		Block(k, -2.7f, -2.7f, 2.7f, 2.3f, 2.9f, variant, blue);
		// The two doors sit symmetrically at x ±1.25 and differ only in colour.
		Door(k, new Vector3(-1.25f, 0.15f, 2.3f), 0.9f, 2.05f, Vector3.Back, new(0.2f, 0.42f, 0.55f), White, false);
		Door(k, new Vector3(1.25f, 0.15f, 2.3f), 0.9f, 2.05f, Vector3.Back, new(0.62f, 0.25f, 0.3f), White, false);
		// A narrow window on each end wall and two on the back.
		foreach ((Vector3 n, float px) in new[] { (Vector3.Left, -2.7f), (Vector3.Right, 2.7f) }) Window(k, new Vector3(px, 2.35f, -0.6f), 1.4f, 0.35f, n, White, false, false);
		Window(k, new Vector3(-1.2f, 2.35f, -2.7f), 1.2f, 0.35f, Vector3.Forward, White, false, false);
		Window(k, new Vector3(1.2f, 2.35f, -2.7f), 1.2f, 0.35f, Vector3.Forward, White, false, false);
		// The signs are set at z 2.35, 0.05 in front of the front wall, so they do not sink into
		// it.
		Board(k, m, new Vector3(0, 2.62f, 2.35f), 0, 1.8f, 0.42f, new(0.15f, 0.2f, 0.25f), "{name}", 0.0034f, White, false);
		Board(k, m, new Vector3(0, 1.45f, 2.35f), 0, 0.62f, 0.42f, White, Loc.N("Cleaned hourly*\n\n*some hours"), 0.0015f, new(0.1f, 0.1f, 0.1f), false);
		// Two pipes standing up from the roof.
		k.Set(Mat.Metal, new(0.55f, 0.55f, 0.57f)); k.Cyl(new Vector3(-1.5f, 2.9f, -1.5f), new Vector3(-1.5f, 3.7f, -1.5f), 0.07f, 0.07f, 8);
		k.Cyl(new Vector3(1.6f, 2.9f, -1.2f), new Vector3(1.6f, 3.5f, -1.2f), 0.07f, 0.07f, 8);
		// Outdoor wash basin with two taps and a small yellow sign on the east wall.
		k.Set(Mat.Plaster, new(0.9f, 0.9f, 0.9f)); k.Box(new Vector3(2.95f, 0.85f, 0.8f), new Vector3(0.5f, 0.12f, 1.2f));
		// The basin slab sticks out beyond the east wall at x 2.7. This box is its support
		// underneath, and the taps run from the wall out over the basin.
		k.Box(new Vector3(2.78f, 0.45f, 0.8f), new Vector3(0.12f, 0.8f, 0.3f));
		k.Set(Mat.Chrome, new(0.85f, 0.85f, 0.88f)); k.Cyl(new Vector3(2.72f, 1.1f, 0.5f), new Vector3(2.95f, 1.1f, 0.5f), 0.02f, 0.02f, 6);
		k.Cyl(new Vector3(2.72f, 1.1f, 1.1f), new Vector3(2.95f, 1.1f, 1.1f), 0.02f, 0.02f, 6);
		k.Set(Mat.Paint, new(0.9f, 0.8f, 0.1f)); k.Box(new Vector3(2.73f, 1.6f, 0.8f), new Vector3(0.02f, 0.25f, 0.35f));
		m.Lights.Add(new LightSpot { Pos = new Vector3(0, 2.75f, 2.8f), Color = new(0.9f, 0.95f, 1f), Range = 8, Energy = 1.2f });
		m.Height = 3.5f;
	}

	static void Showers(MeshKit k, StructModel m, int variant)
	{
		// The shower block is 8.2m wide and 3m tall, using the same Block shell as the toilets.
		Block(k, -4.1f, -2.7f, 4.1f, 2.3f, 3, variant, new(0.55f, 0.6f, 0.65f));
		// Wood band on the front between the dado (0.95) and 2.0m.
		k.Set(Mat.Wood, MidWood); k.BoxMinMax(new Vector3(-4.14f, 0.95f, 2.3f), new Vector3(4.14f, 2, 2.34f));
		// The door and windows sit at z 2.34, the front face of the wood band, rather than on the
		// wall at 2.3.
		Door(k, new Vector3(0, 0.15f, 2.34f), 1.4f, 2.1f, Vector3.Back, new Color(0.3f, 0.3f, 0.32f), White, false);
		foreach (float px in new[] { -2.7f, -1.5f, 1.5f, 2.7f }) Window(k, new Vector3(px, 2.45f, 2.34f), 0.8f, 0.35f, Vector3.Back, White, false, false);
		Window(k, new Vector3(-4.1f, 2.45f, 0), 1.6f, 0.35f, Vector3.Left, White, false, false);
		Window(k, new Vector3(4.1f, 2.45f, 0), 1.6f, 0.35f, Vector3.Right, White, false, false);
		// Two tilted solar panels on frames over the roof, each with a white tank behind it.
		for (int s = 0; s < 2; s++)
		{
			// The two panels are centred at x −2 and x 1.
			float sx = -2f + s * 3;
			// Each panel is tilted −0.55 rad about x inside its own Push, and popped before the
			// frame beams, which use untilted coordinates.
			k.Push(new Transform3D(new Basis(Vector3.Right, -0.55f), new Vector3(sx, 3.75f, -0.6f)));
			k.Set(Mat.Metal, new(0.7f, 0.7f, 0.72f)); k.Box(Vector3.Zero, new Vector3(2.0f, 0.08f, 1.6f));
			k.Set(Mat.Glass, new(0.08f, 0.12f, 0.25f)); k.Box(new Vector3(0, 0.05f, 0), new Vector3(1.9f, 0.02f, 1.5f));
			k.Pop();
			k.Set(Mat.Metal, new(0.6f, 0.6f, 0.62f));
			k.Beam(new Vector3(sx - 0.9f, 3.25f, 0), new Vector3(sx - 0.9f, 3.25f, -1.2f), 0.05f);
			k.Beam(new Vector3(sx + 0.9f, 3.25f, 0), new Vector3(sx + 0.9f, 3.25f, -1.2f), 0.05f);
			k.Beam(new Vector3(sx - 0.9f, 3.25f, -1.2f), new Vector3(sx - 0.9f, 4.2f, -1.2f), 0.05f);
			k.Beam(new Vector3(sx + 0.9f, 3.25f, -1.2f), new Vector3(sx + 0.9f, 4.2f, -1.2f), 0.05f);
			// The tank is a 2m cylinder along x, set behind the panel at z −1.35 and above the
			// frame tops at 4.2.
			k.Set(Mat.Paint, White); k.Cyl(new Vector3(sx - 1, 4.45f, -1.35f), new Vector3(sx + 1, 4.45f, -1.35f), 0.26f, 0.26f, 12);
		}
		Board(k, m, new Vector3(0, 2.62f, 2.4f), 0, 2.4f, 0.42f, new(0.15f, 0.2f, 0.25f), "{name}", 0.0034f, White, false);
		Board(k, m, new Vector3(-2.1f, 1.45f, 2.38f), 0, 0.9f, 0.45f, White, Loc.N("Hot water: 11 seconds.\nChoose wisely."), 0.0016f, new(0.1f, 0.1f, 0.1f), false);
		// The smoke point sits at the back corner of the roof.
		m.Smoke = new Vector3(2.6f, 3.4f, -2.2f);
		m.Lights.Add(new LightSpot { Pos = new Vector3(0, 2.8f, 2.9f), Color = new(0.9f, 0.95f, 1f), Range = 9, Energy = 1.2f });
		m.Height = 4.5f;
	}

	// --- Snack Bar ------------------------------------------------------------------
	// A flat-roofed snack bar with a serving hatch at the front, a striped canopy
	// over the hatch and a giant hot dog on the roof.

	static void SnackBar(MeshKit k, StructModel m, int variant)
	{
		// The accent colour comes from the Bright table indexed by variant, and is reused darkened
		// for the roof.
		Color stripe = Bright[variant];
		// shell: walls + flat roof
		Plinth(k, -2.5f, -2.5f, 2.5f, 1.6f, 0.12f);
		// Walls: one dark interior tone, with a lit panel on the back wall.
		k.Set(Mat.Matte, new(0.18f, 0.15f, 0.12f)); k.BoxMinMax(new Vector3(-2.4f, 0.12f, -2.4f), new Vector3(2.4f, 2.65f, 1.52f));
		// The lit panel sits just inside the back wall, which is inset to z −2.4.
		k.Set(Mat.Light, new Color(1f, 0.85f, 0.6f, 0.35f)); k.Box(new Vector3(0, 1.6f, -2.38f), new Vector3(3.6f, 1.0f, 0.02f));
		// Steel counters inside.
		k.Set(Mat.Metal, new(0.7f, 0.7f, 0.72f));
		k.Box(new Vector3(-0.8f, 1.0f, -0.9f), new Vector3(1.2f, 0.9f, 0.7f));
		k.Box(new Vector3(0.9f, 1.0f, -0.9f), new Vector3(1.0f, 0.9f, 0.7f));
		k.Set(Mat.Paint, stripe);
		// Per-variant accent: a 0.1m paint frame around the back, the sides and the
		// serving hatch.
		k.BoxMinMax(new Vector3(-2.5f, 0.12f, -2.5f), new Vector3(2.5f, 2.7f, -2.4f));
		// The frame pieces lie 0.1 outside the inset walls, from ±2.4 to ±2.5 and from 1.5 to 1.6.
		k.BoxMinMax(new Vector3(-2.5f, 0.12f, -2.5f), new Vector3(-2.4f, 2.7f, 1.6f));
		k.BoxMinMax(new Vector3(2.4f, 0.12f, -2.5f), new Vector3(2.5f, 2.7f, 1.6f));
		// The front frame stops below 1.0 and starts above 2.05, and side pieces fill x beyond
		// ±1.6. This leaves an open hatch 3.2m wide between y 1.0 and 2.05.
		k.BoxMinMax(new Vector3(-2.5f, 0.12f, 1.5f), new Vector3(2.5f, 1.0f, 1.6f));
		k.BoxMinMax(new Vector3(-2.5f, 2.05f, 1.5f), new Vector3(2.5f, 2.7f, 1.6f));
		k.BoxMinMax(new Vector3(-2.5f, 1.0f, 1.5f), new Vector3(-1.6f, 2.05f, 1.6f));
		k.BoxMinMax(new Vector3(1.6f, 1.0f, 1.5f), new Vector3(2.5f, 2.05f, 1.6f));
		// The counter ledge spans the hatch and sticks out from z 1.3 to 1.95, past the front
		// face.
		k.Set(Mat.Metal, new(0.75f, 0.75f, 0.78f)); k.BoxMinMax(new Vector3(-1.7f, 0.95f, 1.3f), new Vector3(1.7f, 1.0f, 1.95f));
		// flat roof slab
		FlatRoof(k, -2.5f, -2.5f, 2.5f, 1.6f, 2.7f, 0.25f, stripe.Darkened(0.3f));
		// striped canopy over the open counter
		float sw = 0.4f;
		// Ten stripes 0.4m wide cover x −2 to 2, alternating red on even indices and white on odd
		// ones.
		for (int i = 0; i < 10; i++)
		{
			float x = -2f + i * sw;
			k.Set(Mat.Canvas, i % 2 == 0 ? new(0.85f, 0.15f, 0.12f) : White);
			// The sloped part of each stripe drops from 2.5 at the wall to 2.08 at z 2.7.
			k.Quad2(new Vector3(x, 2.5f, 1.6f), new Vector3(x + sw, 2.5f, 1.6f), new Vector3(x + sw, 2.08f, 2.7f), new Vector3(x, 2.08f, 2.7f));
			// A short valance hangs from the canopy's front edge down to 1.86.
			k.Quad2(new Vector3(x, 2.08f, 2.7f), new Vector3(x + sw, 2.08f, 2.7f), new Vector3(x + sw, 1.86f, 2.72f), new Vector3(x, 1.86f, 2.72f));
		}
		// The hot dog parts below use coordinates relative to this Push until the matching Pop.
		k.Push(new Vector3(0f, 2.95f, -0.4f), 0.2f);
		// a giant hot dog: two bun halves, the sausage, a mustard zigzag and two legs
		k.Set(Mat.Paint, new(0.85f, 0.58f, 0.28f)); k.Sphere(new Vector3(0f, 0.3f, 0.2f), new Vector3(1.35f, 0.3f, 0.26f), 16, 8);
		k.Sphere(new Vector3(0f, 0.3f, -0.2f), new Vector3(1.35f, 0.3f, 0.26f), 16, 8);
		k.Set(Mat.Paint, new(0.62f, 0.22f, 0.14f)); k.Sphere(new Vector3(0f, 0.52f, 0f), new Vector3(1.6f, 0.2f, 0.2f), 16, 8);
		k.Set(Mat.Paint, new(0.98f, 0.82f, 0.1f));
		for (int i = 0; i < 9; i++)
		{
			// Nine mustard segments run from x −1.2 to 1.5, switching between z −0.08 and +0.08 to
			// form the zigzag.
			float t = -1.2f + i * 0.3f, t1 = t + 0.3f;
			k.Beam(new Vector3(t, 0.71f, i % 2 == 0 ? -0.08f : 0.08f), new Vector3(t1, 0.71f, i % 2 == 0 ? 0.08f : -0.08f), 0.04f, 0.03f);
		}
		k.Set(Mat.Metal, new(0.3f, 0.3f, 0.3f));
		k.Box(new Vector3(-0.7f, -0.12f, 0f), new Vector3(0.08f, 0.3f, 0.08f));
		k.Box(new Vector3(0.7f, -0.12f, 0f), new Vector3(0.08f, 0.3f, 0.08f));
		k.Pop();
		// Name panel above the hatch.
		Board(k, m, new Vector3(0, 2.75f, 1.87f), 0, 3.6f, 0.4f, new(0.12f, 0.1f, 0.08f), "{name}", 0.0034f, new(1, 0.85f, 0.4f), true);
		// Menu board on the east side wall.
		Board(k, m, new Vector3(2.54f, 1.55f, -0.3f), Mathf.Pi / 2, 1.5f, 1.0f, new(0.12f, 0.12f, 0.12f), Loc.N("CHIPS ........ 3.50\nHOT DOG ...... 4.00\nMYSTERY BURGER . ?\nSALAD ........ lol"), 0.0021f, White, false);
		// Chimney stack.
		k.Set(Mat.Metal, Anthracite); k.Cyl(new Vector3(-1.6f, 2.7f, -1.6f), new Vector3(-1.6f, 3.4f, -1.6f), 0.12f, 0.12f, 8);
		// The smoke point is set 0.1 above the top of the chimney cylinder, which ends at 3.4.
		m.Smoke = new Vector3(-1.6f, 3.5f, -1.6f);
		// Bin beside the front.
		k.Push(new Vector3(-2.95f, 0, 1.4f), 0f); Bin(k); k.Pop();
		// The light hangs under the canopy in front of the hatch.
		m.Lights.Add(new LightSpot { Pos = new Vector3(0, 2f, 2.2f), Color = new(1f, 0.8f, 0.5f), Range = 9, Energy = 1.5f });
		m.Height = 4.2f;
	}
}
