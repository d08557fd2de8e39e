/*
 * Bakes tree meshes on demand and keeps one per (kind, variant) pair in a static cache, so every
 * caller shares the same few meshes. Get wraps the variant number, seeds an Rng from the pair, and
 * hands a fresh MeshKit to Oak, Pine or Birch, then commits the kit into the cached mesh. Each
 * builder first sets the bark material and colour, adds trunk and limb cylinders, then switches to
 * leaves and adds quads. Card builds the oak and birch leaf quads with sphere-like normals and a
 * per-card occlusion value in vertex alpha.
 */
using Godot;
using System.Collections.Generic;
using CampingManager.Core;
using CampingManager.Sim;

namespace CampingManager.View;

/// <summary>
/// Builds a small bank of hand-composed tree meshes, `Variants` per kind, and shares them across all
/// instances (a finite bank gives the variety without thousands of unique meshes). Each mesh is
/// instanced with a per-cell size + rotation + tint.
/// </summary>
public static class TreeFactory
{
    /// <summary>
    /// TreeView sizes its per-slot multimesh arrays as three kinds times this, so changing it
    /// changes how many nodes it creates.
    /// </summary>
    public const int Variants = 3;

    // (kind, variant) ; baked lazily the first time asked.
    static readonly Dictionary<(TreeKind, int), ArrayMesh> Cache = new();

    public static ArrayMesh Get(TreeKind kind, int variant)
    {
        // Wraps any int, negatives included, into 0..Variants-1: with 3 variants, -1 gives (-1 % 3
        // + 3) % 3 = 2 and 4 gives 1.
        variant = ((variant % Variants) + Variants) % Variants;
        if (Cache.TryGetValue((kind, variant), out var cached)) return cached;
        var kit = new MeshKit();
        // The seed depends only on kind and variant, so each pair is built from the same random
        // sequence every time; variant 2 adds 262 to the kind's term.
        var rng = new Rng(1000 + (int)kind * 17 + variant * 131);
        switch (kind)
        {
            case TreeKind.Oak: Oak(kit, rng); break;
            case TreeKind.Pine: Pine(kit, rng); break;
            // Every kind other than Oak and Pine is built as a birch.
            default: Birch(kit, rng); break;
        }
        var mesh = kit.Commit();
        Cache[(kind, variant)] = mesh;
        return mesh;
    }

    /// <summary>
    /// Picking the height z uniformly and the angle around the vertical uniformly, with ring radius
    /// sqrt(1 - z²), spreads points evenly over the sphere's surface rather than bunching them at
    /// the poles.
    /// </summary>
    static Vector3 RandDir(Rng r)
    {
        // uniform random unit vector.
        float z = r.Range(-1f, 1f), a = r.Range(0f, Mathf.Tau), s = Mathf.Sqrt(1f - z * z);
        return new Vector3(s * Mathf.Cos(a), z, s * Mathf.Sin(a));
    }

    /// <summary>
    /// Cloud card: a randomly oriented quad of size `size` with per-vertex faked shading
    /// (the "billboard" shading trick): a normal taken from the crown's outward direction at each
    /// corner -> the card's own quad lights like a sphere. AO (vertex alpha) grows with distance
    /// from the crown center and with height in it.
    /// </summary>
    public static void Card(MeshKit kit, Rng r, Vector3 c, float size, Vector3 crown, Vector3 crownR, Color tint, float aoBias)
    {
        // Divides the offset from the crown centre by the crown radii, so corners on an
        // ellipsoidal crown get normals as if on a unit sphere, then tips the normal 0.25 toward
        // up before renormalising.
        Vector3 N(Vector3 q) { var p = (q - crown) / crownR; return (p.Normalized() * 0.85f + Vector3.Up * 0.25f).Normalized(); }
        float Ao(Vector3 q)
        {
            var p = (q - crown) / crownR;
            // Worked values: a card at the crown centre gets 0.25 + 0 + 0.5 × 0.3 = 0.4; at the
            // crown top, p = (0,1,0) gives 0.25 + 0.55 + 0.3 = 1.1, clamped to 1; at the bottom it
            // gets 0.8.
            float d = Mathf.Clamp(p.Length(), 0f, 1.2f);
            float under = Mathf.Clamp(p.Y * 0.5f + 0.5f, 0f, 1f);
            return Mathf.Clamp(0.25f + d * 0.55f + under * 0.3f + aoBias, 0.15f, 1f);
        }
        var dir = RandDir(r);
        // Crossing with a reference axis nearly parallel to dir would give a near-zero vector, so
        // a steep dir uses Right instead of Up.
        var axis = Mathf.Abs(dir.Y) < 0.9f ? Vector3.Up : Vector3.Right;
        var u = dir.Cross(axis).Normalized();
        var v = dir.Cross(u).Normalized();
        // roll the card about its normal for variety (so the two triangles don't tile identically).
        float roll = r.Range(0f, Mathf.Tau);
        // Rotating u toward v keeps ru perpendicular to dir, and dir × ru supplies the second
        // edge, so the quad stays flat facing dir.
        var ru = u * Mathf.Cos(roll) + v * Mathf.Sin(roll);
        var rv = dir.Cross(ru).Normalized();
        // Halved so it serves as the half-extent, making each quad side the passed size.
        size *= 0.5f;
        var a = c - ru * size - rv * size; var b = c + ru * size - rv * size;
        var d2 = c + ru * size + rv * size; var d = c - ru * size + rv * size;
        // Occlusion is evaluated once at the card centre, so all four corners carry the same alpha
        // while their normals differ.
        var tt = tint; tt.A = Ao(c); // store per-card AO in alpha -> interpolated across
        kit.Col = tt;
        kit.QuadS(a, b, d2, d, N(a), N(b), N(d2), N(d), uv0: new Vector2(0, 1), uv1: new Vector2(1, 0));
    }

    /// <summary>
    /// Scales all three channels by one factor within ±amt and green by a further ±4%; alpha is
    /// reset to 1, which is why Pine sets its alpha after calling this.
    /// </summary>
    static Color Shade(Color c, Rng r, float amt)
    {
        float f = r.Range(1f - amt, 1f + amt);
        return new Color(c.R * f, c.G * f * r.Range(0.96f, 1.04f), c.B * f, 1f);
    }

    // ---- Oak: twisting trunk + forked branches + lobed dense crown ----
    static void Oak(MeshKit kit, Rng r)
    {
        var barkC = new Color(0.42f, 0.36f, 0.3f, 1);
        kit.Set(Mat.Bark, barkC);
        float trunkH = r.Range(2.2f, 2.9f);
        // A short flared base, then the trunk to the fork; the base's top radius (0.30) equals the
        // trunk's bottom radius, so there is no step at 0.45.
        kit.Cyl(Vector3.Zero, new Vector3(0f, 0.45f, 0f), 0.46f, 0.30f, 9, false, false);
        var fork = new Vector3(r.Range(-0.2f, 0.2f), trunkH, r.Range(-0.2f, 0.2f));
        kit.Cyl(new Vector3(0, 0.45f, 0), fork, 0.30f, 0.21f, 9, false, false);
        // main limbs that bend up into the crown
        var topC = new Vector3(fork.X, trunkH + r.Range(1.9f, 2.4f), fork.Z);
        var crownR = new Vector3(r.Range(2.6f, 3.2f), r.Range(1.9f, 2.3f), r.Range(2.6f, 3.2f));
        int limbs = r.IntRange(4, 6);
        var limbEnds = new List<Vector3>();
        for (int i = 0; i < limbs; i++)
        {
            // Limbs are spaced evenly around the circle with ±0.4 rad of jitter, so they fan out
            // without lining up.
            float a = i / (float)limbs * Mathf.Tau + r.Range(-0.4f, 0.4f);
            var lowDir = new Vector3(0f, r.Range(-0.6f, 0f), 0f);
            var start = fork + lowDir;
            // Limb tips land at 65% of the crown radius around topC, so the first lobes sit inside
            // the crown volume.
            var end = topC + new Vector3(Mathf.Cos(a) * crownR.X * 0.65f, r.Range(-0.4f, 0.9f), Mathf.Sin(a) * crownR.Z * 0.65f);
            // Raising the midpoint by 0.3 bends each limb; both halves share the 0.11 radius at
            // mid so the bend is continuous.
            var mid = start.Lerp(end, 0.5f) + new Vector3(0, 0.3f, 0);
            kit.Cyl(start, mid, 0.17f, 0.11f, 6, false, false);
            kit.Cyl(mid, end, 0.11f, 0.04f, 5, false, false);
            limbEnds.Add(end);
        }
        // hidden tree trunk continues up into the crown (no tip seen poking out)
        kit.Cyl(fork, topC + new Vector3(0f, 0.6f, 0f), 0.18f, 0.05f, 6, false, false);

        // ---- crown: lobed cloud of overlapping cards, shading baked in per card ----
        kit.M = Mat.Leaves;
        var leafC = new Color(r.Range(0.38f, 0.46f), r.Range(0.55f, 0.62f), r.Range(0.2f, 0.27f), 1);
        // 14 lobes of 8 cards each give 112 leaf cards per oak.
        int cards = 14;
        for (int i = 0; i < cards; i++)
        {
            // the first lobes sit on the limb tips, the rest are pushed up into the dome
            Vector3 lobe;
            // Lobes 0 to limbs-1 reuse the limb tips; the remaining lobes are random.
            if (i < limbEnds.Count) lobe = limbEnds[i];
            else { var d = RandDir(r); d.Y = Mathf.Abs(d.Y) * 0.8f - 0.1f; lobe = topC + d * crownR * r.Range(0.45f, 0.85f); }
            float spread = r.Range(1.1f, 1.5f);
            var col = Shade(leafC, r, 0.08f);
            int perCard = 8; // dense overlapping bits -> a "froth"/smoke silhouette, not distinct blobs
            for (int k = 0; k < perCard; k++)
            {
                var q = lobe + RandDir(r) * spread * r.Range(0.2f, 1f);
                Card(kit, r, q, r.Range(1.5f, 2f), topC, crownR, Shade(col, r, 0.06f), 0f);
            }
        }
    }

    // ---- Birch: nearly straight white trunk + sparse twiggy crown high up ----
    static void Birch(MeshKit kit, Rng r)
    {
        float trunkH = r.Range(6.2f, 7.6f);
        var lean = new Vector3(r.Range(-0.4f, 0.4f), 0f, r.Range(-0.4f, 0.4f));
        // trunk as a few slightly-tapering segments along a gentle bend, white with dark scars
        int segs = 6;
        for (int i = 0; i < segs; i++)
        {
            float a = i / (float)segs, b = (i + 1) / (float)segs;
            // Lean grows with the square of the height fraction, so the trunk bends more toward
            // the top: halfway up the offset is a quarter of lean.
            var pa = lean * a * a + new Vector3(0, trunkH * a, 0);
            var pb = lean * b * b + new Vector3(0, trunkH * b, 0);
            // Each segment independently has a 30% chance of dark bark, giving the scarred birch
            // look.
            bool dark = r.Chance(0.3f);
            kit.Set(Mat.Bark, dark ? new Color(0.35f, 0.33f, 0.3f, 1) : new Color(0.88f, 0.86f, 0.82f, 1));
            // Radius falls from 0.17 at the base to 0.0425 at the top, and neighbouring segments
            // share the radius at their joint.
            kit.Cyl(pa, pb, 0.17f * (1f - a * 0.75f), 0.17f * (1f - b * 0.75f), 7, false, false);
        }
        // sparse twiggy crown: small cards scattered loosely in the upper dome
        var crownC = lean + new Vector3(0f, trunkH * 0.68f, 0f);
        var crownR = new Vector3(r.Range(1.6f, 2.0f), r.Range(2.4f, 3.0f), r.Range(1.6f, 2.0f));
        // some visible twigs so the silhouette reads delicate
        kit.Set(Mat.Bark, new Color(0.6f, 0.58f, 0.55f, 1));
        for (int i = 0; i < 5; i++)
        {
            float a = r.Range(0f, Mathf.Tau);
            // Twigs start 40% to 75% up the trunk and reach 1.4 outward and 0.6 to 1.6 upward,
            // with the bark colour set just before.
            var b0 = lean * 0.5f + new Vector3(0, trunkH * r.Range(0.4f, 0.75f), 0);
            var b1 = b0 + new Vector3(Mathf.Cos(a) * 1.4f, r.Range(0.6f, 1.6f), Mathf.Sin(a) * 1.4f);
            kit.Cyl(b0, b1, 0.06f, 0.02f, 4, false, false);
        }
        kit.M = Mat.Leaves;
        var leafC = new Color(r.Range(0.5f, 0.58f), r.Range(0.66f, 0.72f), r.Range(0.26f, 0.32f), 1);
        // 13 lobes of 7 cards give 91 smaller cards (1.0 to 1.4); aoBias 0.05 raises their alpha a
        // little over the oak's.
        int cards = 13;
        for (int i = 0; i < cards; i++)
        {
            var dir = RandDir(r); // birch crowns spread wide, less directional
            var lobe = crownC + dir * crownR * r.Range(0.3f, 0.85f);
            var col = Shade(leafC, r, 0.07f);
            for (int k = 0; k < 7; k++)
            {
                var q = lobe + RandDir(r) * r.Range(0.2f, 0.9f) + new Vector3(0, -0.2f, 0);
                Card(kit, r, q, r.Range(1.0f, 1.4f), crownC, crownR, Shade(col, r, 0.06f), 0.05f);
            }
        }
    }

    // ---- Pine: tall unbranched trunk + several stacked flat layered tiers ----
    static void Pine(MeshKit kit, Rng r)
    {
        float h = r.Range(8.5f, 11f);
        kit.Set(Mat.Bark, new Color(0.45f, 0.32f, 0.24f, 1));
        // A single tapering cylinder from 0.28 at the ground to 0.04 at height h forms the whole
        // trunk.
        kit.Cyl(Vector3.Zero, new Vector3(0f, h, 0f), 0.28f, 0.04f, 8, false, false);
        kit.M = Mat.Leaves;
        var leafC = new Color(r.Range(0.24f, 0.3f), r.Range(0.4f, 0.46f), r.Range(0.26f, 0.32f), 1);
        // Tiered needle layers: each tier is a ring of leaf quads sloping down from the trunk, narrowing
        // towards the top so the silhouette stays an ascending cone, plus a steeper second card per quad
        // so the edge is ragged and lively.
        float crownBottom = r.Range(1.6f, 2.4f);
        int tiers = 9;
        for (int t = 0; t < tiers; t++)
        {
            // u runs from 0 at the lowest tier to exactly 1 at the ninth, because the divisor is
            // tiers - 1.
            float u = t / (float)(tiers - 1);
            // Tier heights span from crownBottom up to 0.4 below the trunk tip.
            float y = crownBottom + (h - crownBottom - 0.4f) * u;
            // The radius shrinks linearly with u to 0.35 at the top; for example u = 0.5 gives 1.1
            // to 1.35 plus 0.35.
            float tierR = MathUtil.Clamp01(1f - u) * r.Range(2.2f, 2.7f) + 0.35f;
            // Wider tiers get more quads: a bottom radius of 3.05 gives 4 + 6.1, truncated to 10,
            // and the top tier's 0.35 gives 4.
            int crosses = Mathf.Max(4, (int)(4 + tierR * 2f));
            // A random starting angle per tier keeps quads of successive tiers from stacking in
            // vertical columns.
            float golden = r.Range(0f, Mathf.Tau);
            for (int c = 0; c < crosses; c++)
            {
                float a = golden + c / (float)crosses * Mathf.Tau;
                var radial = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                var tangent = new Vector3(-radial.Z, 0f, radial.X);
                float width = Mathf.Max(0.6f, tierR * 0.75f);
                var col = Shade(leafC, r, 0.07f);
                // tiers near the top are a touch brighter (AO-ish)
                col.A = Mathf.Clamp(0.35f + u * 0.45f + 0.15f, 0.2f, 1f);
                kit.Col = col;
                var inner = new Vector3(0f, y + 0.15f, 0f) + radial * 0.15f; // starts up slightly
                // The outer edge droops by 32% of the tier radius below the tier height, giving
                // the downward slope.
                var outer = new Vector3(0f, y - tierR * 0.32f, 0f) + radial * tierR;
                // scoop-ish quad: narrow inner edge, wide outer edge -> a ragged, edgy card
                var p0 = inner - tangent * width * 0.25f;
                var p1 = inner + tangent * width * 0.25f;
                var p2 = outer + tangent * width * 0.5f;
                var p3 = outer - tangent * width * 0.5f;
                // All four corners share one normal, tilted outward and up, so each quad lights
                // flat.
                var n = (radial * 0.6f + Vector3.Up * 0.8f).Normalized();
                kit.QuadS(p0, p1, p2, p3, n, n, n, n, uv0: new Vector2(0.15f, 0.1f), uv1: new Vector2(0.85f, 0.95f));
                // extra steeper card over each quad (a little lushness / pyramid read)
                var inI = new Vector3(0f, y + 0.55f, 0f) + radial * 0.1f;
                var outI = new Vector3(0f, y - tierR * 0.15f, 0f) + radial * tierR * 0.7f;
                var pn = (radial * 0.8f + Vector3.Up * 0.5f).Normalized();
                kit.QuadS(inI - tangent * width * 0.3f, inI + tangent * width * 0.3f,
                          outI + tangent * width * 0.35f, outI - tangent * width * 0.35f,
                          pn, pn, pn, pn, uv0: new Vector2(0.1f, 0.1f), uv1: new Vector2(0.9f, 0.9f));
            }
        }
        // small top cross-card so the crown doesn't close on a flat disk
        kit.Col = new Color(leafC.R, leafC.G, leafC.B, 1f);
        var topN = Vector3.Up;
        var pip = new Vector3(0f, h + 0.3f, 0f);
        // Three quads at 0°, 60° and 120°, each spanning both directions, cover six directions
        // around the tip; each narrows from 0.9 wide at 1.2 below pip to 0.18 at pip, which sits
        // 0.3 above the trunk tip.
        for (int i = 0; i < 3; i++)
        {
            float a = i * Mathf.Pi / 3f;
            var d = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * 0.45f;
            kit.QuadS(pip - d - new Vector3(0, 1.2f, 0), pip + d - new Vector3(0, 1.2f, 0), pip + d * 0.2f, pip - d * 0.2f,
                      topN, topN, topN, topN, uv0: new Vector2(0.2f, 1f), uv1: new Vector2(0.8f, 0f));
        }
    }
}
