/*
 * Builds procedural road-vehicle meshes and caches them. Get masks the style to 0–3 and checks the
 * (kind, style) cache; on a miss it dispatches to Car, Caravan, Motorhome or Bus. Each builder
 * fills a Spec of curves over a hull fraction t (0 at the tail, 1 at the nose) and hands it to
 * Loft. Loft samples cross-sections through Section, picks each segment's material with SegMat and
 * closes both ends with Cap, all writing into one MeshKit. Lamps, trim and accessories are then
 * added as primitives into the same kit before Commit yields the body. Wheels come separately from
 * AxleMesh, placed by the Model's Axles offsets.
 */
using System;
using System.Collections.Generic;
using CampingManager.Core;
using CampingManager.Sim;
using Godot;

namespace CampingManager.View;

/// <summary>Procedural road vehicles.
/// Cars are smooth loft bodies: a 2-D cross-section that varies along the hull
/// (sill → belt → roof), swept by quads between consecutive sections and mirrored
/// to both sides, with the ends capped.
/// The lower edge of every section lifts over each axle, so every wheel sits inside
/// the wing with a clear gap. Zones along the hull pick paint or glass for the
/// upper segments. Caravan, Motorhome and Bus build their own specs.
/// Models are memoized per kind and style.
/// Returns (body mesh, axle mesh).</summary>
public static class VehicleModels
{
    /// <summary>
    /// Result of one build, shared by every caller that asks for the same key. Axles holds z
    /// offsets in metres from the hull centre, matching the stations where Section raised the wheel
    /// arches. Caravan sets no headlight anchors, so its HeadLeft and HeadRight stay at
    /// Vector3.Zero.
    /// </summary>
    public sealed class Model
    {
        /// <summary>Body mesh with lamps and trim.</summary>
        public Godot.ArrayMesh? Body;
        /// <summary>Wheel pair for one axle, the wheels at ±track/2 along x.</summary>
        public Godot.ArrayMesh? Axle;
        /// <summary>Radial distance from spin axis to tread outer edge.</summary>
        public float WheelR;
        /// <summary>Headlight anchors in vehicle-local space.</summary>
        public Godot.Vector3 HeadLeft, HeadRight;
        /// <summary>Roof height.</summary>
        public float Height;
        /// <summary>Fore-aft axle offsets (m).</summary>
        public readonly List<float> Axles = new();
    }

    /// <summary>
    /// Keyed by kind and the already-masked style, so styles 1 and 5 share one entry.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<(VehicleKind Kind, int Style), Model> Cache = new();

    // Trim and lamp colors; PaintMark and AccentMark mark body and accent paint.
    private static readonly Color Trim = new(0.06f, 0.06f, 0.065f, 1f);
    /// <summary>
    /// Both markers are plain white and differ only in alpha, 1 for base paint and 0.5 for accent;
    /// Lamp likewise overwrites alpha with its own codes.
    /// </summary>
    private static readonly Color PaintMark = new(1f, 1f, 1f, 1f);
    private static readonly Color AccentMark = new(1f, 1f, 1f, 0.5f); // accent-zone factor
    /// <summary>
    /// Head and Tail go through Lamp, which replaces their alpha with the lamp code, so their own
    /// alpha of 1 never reaches the mesh.
    /// </summary>
    private static readonly Color Head = new(1f, 0.97f, 0.88f, 1f);
    private static readonly Color Tail = new(0.85f, 0.04f, 0.03f, 1f);

    /// <summary>
    /// Returns the cached instance when present, so a caller that changes its fields or Axles list
    /// changes it for every later caller of the same key.
    /// </summary>
    public static Model Get(VehicleKind kind, int style)
    {
        // Keeps the two low bits, so style is always 0–3: 6 becomes 2, and −1 becomes 3 because &
        // works on the two's-complement bits.
        style &= 3;
        var key = (kind, style);
        if (Cache.TryGetValue(key, out var m)) return m;
        // Any kind not listed, Sedan included, goes to Car, whose CarSpec falls back to the
        // hatchback shape for kinds it does not handle.
        m = kind switch
        {
            VehicleKind.Caravan => Caravan(style),
            VehicleKind.Motorhome => Motorhome(style),
            VehicleKind.Bus => Bus(style),
            _ => Car(kind, style),
        };
        Cache[key] = m;
        return m;
    }

    /// <summary>
    /// Clamps t first, so callers may pass an unbounded fraction: Lerp(0.92f, 0.78f, 1.4f) gives
    /// 0.78.
    /// </summary>
    private static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
    /// <summary>
    /// Position of t between t0 and t1, clamped to 0–1: Ramp(0.85f, 0.7f, 1f) gives 0.5. With t1
    /// below t0 the value rises as t falls.
    /// </summary>
    private static float Ramp(float t, float t0, float t1) =>
        System.Math.Clamp((t - t0) / (t1 - t0), 0f, 1f);
    /// <summary>
    /// Reorders arguments so the sample comes first, as in Ramp; several specs pass descending
    /// edges such as (t, 1f, 0.9f) for terms that act near the nose.
    /// </summary>
    private static float Sm(float t, float t0, float t1) => MathUtil.Smooth(t0, t1, t);

    // ---------------------------------------------------------------- sections
    // Zones pick the material of the upper section segments.
    private enum Zone { Body, Side, Screen, Rear, Pillar, Accent }

    /// <summary>
    /// Every curve takes t, the hull fraction from tail (0) to nose (1), and returns metres;
    /// heights are above ground and widths are half-widths that Loft mirrors. Loft places t at z =
    /// (t − 0.5) · L, so the hull is centred on z = 0.
    /// </summary>
    private sealed class Spec
    {
        public float L, W;
        public Func<float, float> Bottom;  // bottom of body
        public Func<float, float> Belt;    // beltline / sill top
        public Func<float, float> Top;     // roof top; at or below the belt means no roof
        public Func<float, float> Wb;      // body half-width at the sill
        public Func<float, float> Wr;      // body half-width at the roof edge
        public Func<float, Zone> ZoneAt;
        public float[] WheelT;             // wheel axle stations, normalized rear→front
        public float WheelR;               // tread outer radius
        public float Clear;                // ground clearance of the body
        /// <summary>
        /// Read only by SegMat: AccentRoof puts the accent marker on the non-glass roof segments,
        /// AccentDoor only on the paint band between t 0.33 and 0.6.
        /// </summary>
        public bool AccentRoof, AccentDoor;
    }

    /// <summary>
    /// Builds the curve set for one car kind, with length and width from the table and shape and
    /// wheels from the switch. Wr is attached after the switch because it scales whichever Wb the
    /// case left in place.
    /// </summary>
    private static Spec CarSpec(VehicleKind kind, int style)
    {
        var (length, width) = kind switch
        {
            VehicleKind.Hatchback => (4f, 1.75f),
            VehicleKind.Estate => (4.7f, 1.8f),
            VehicleKind.Suv => (4.7f, 1.9f),
            VehicleKind.Pickup => (5.3f, 1.95f),
            VehicleKind.Van => (4.9f, 1.9f),
            VehicleKind.Sports => (4.4f, 1.85f),
            VehicleKind.Banger => (4.1f, 1.7f),
            VehicleKind.RaceCar => (4.4f, 1.9f),
            _ => (4.4f, 1.8f),
        };
        var s = new Spec { L = length, W = width };
        float hw = width * 0.5f;
        // Default half-width: one factor acts over the rear 7% of the hull, the other near the
        // nose, both scaling hw = width/2. Sports and RaceCar replace it.
        s.Wb = t => hw * (0.88f + 0.12f * Sm(t, 0f, 0.07f)) * (0.86f + 0.14f * Sm(t, 1f, 0.9f));
        switch (kind)
        {
            // This guarded case must stay ahead of the plain Banger label: odd styles (1, 3) get
            // the notchback here, and even styles fall through to the hatchback shape.
            case VehicleKind.Banger when style % 2 != 0:
                // notchback banger with an odd-colored door
                s.WheelR = 0.3f;
                s.WheelT = new[] { 0.19f, 0.79f };
                s.Clear = 0.22f;
                s.Bottom = _ => 0.22f;
                // Belt is 0.92 over the boot (t < 0.2) and 0.9 through the cabin, then falls
                // linearly to 0.8 over the last 28%.
                s.Belt = t => t > 0.72f ? Lerp(0.9f, 0.8f, Ramp(t, 0.72f, 1f)) : (t < 0.2f ? 0.92f : 0.9f);
                // Top is 0 behind t 0.2 and ahead of 0.74, which Section reads as no roof. Between
                // those points the rear screen rises to a 1.4 m roof and the windscreen drops to
                // 0.86.
                s.Top = t => t < 0.2f ? 0f
                           : t < 0.3f ? Lerp(0.95f, 1.4f, Sm(t, 0.2f, 0.3f))
                           : t < 0.62f ? 1.4f
                           : t < 0.74f ? Lerp(1.4f, 0.86f, Sm(t, 0.62f, 0.74f)) : 0f;
                // Zone boundaries at 0.2, 0.3, 0.62 and 0.74 line up with the Top breakpoints, so
                // glass starts where the roof profile changes.
                s.ZoneAt = t => t < 0.2f ? Zone.Body : t < 0.3f ? Zone.Rear : t < 0.33f ? Zone.Pillar
                              : t < 0.47f ? Zone.Side : t < 0.5f ? Zone.Pillar : t < 0.62f ? Zone.Side
                              : t < 0.74f ? Zone.Screen : Zone.Body;
                s.AccentDoor = true;
                break;
            case VehicleKind.Hatchback:
            case VehicleKind.Banger:
                s.WheelR = 0.31f;
                s.WheelT = new[] { 0.17f, 0.8f };
                s.Clear = 0.2f;
                s.Bottom = _ => 0.2f;
                // Belt dips toward the tail. At t = 0 it is 0.92 − 0.05 · 1.6 = 0.84, it reaches
                // 0.92 at t 0.05, then falls to 0.78 at the nose after t 0.7.
                s.Belt = t => t > 0.7f ? Lerp(0.92f, 0.78f, Ramp(t, 0.7f, 1f))
                                       : 0.92f - (t < 0.05f ? (0.05f - t) * 1.6f : 0f);
                // The roof rises from 0.96 at the tail and holds about 1.45 with a 2 cm sine
                // crown: at t = 0.5, 1.45 + sin(0.78π) · 0.02 ≈ 1.46. Beyond t 0.76 Top is 0,
                // leaving the bonnet open.
                s.Top = t => t < 0.03f ? Lerp(0.96f, 1.12f, t / 0.03f)
                           : t < 0.14f ? Lerp(1.12f, 1.45f, Sm(t, 0.03f, 0.14f))
                           : t < 0.6f ? 1.45f + MathF.Sin((t - 0.14f) / 0.46f * MathF.PI) * 0.02f
                           : t < 0.76f ? Lerp(1.45f, 0.86f, Sm(t, 0.6f, 0.76f)) : 0f;
                s.ZoneAt = t => t < 0.03f ? Zone.Body : t < 0.135f ? Zone.Rear : t < 0.17f ? Zone.Pillar
                              : t < 0.37f ? Zone.Side : t < 0.4f ? Zone.Pillar : t < 0.6f ? Zone.Side
                              : t < 0.755f ? Zone.Screen : Zone.Body;
                break;
            case VehicleKind.Estate:
                s.WheelR = 0.32f;
                s.WheelT = new[] { 0.19f, 0.81f };
                s.Clear = 0.2f;
                s.Bottom = _ => 0.2f;
                s.Belt = t => t > 0.72f ? Lerp(0.94f, 0.8f, Ramp(t, 0.72f, 1f)) : 0.94f;
                // Roof starts at 1 m on the tail face and reaches 1.48 by t 0.06, then stays flat
                // to t 0.62, giving the long estate roof.
                s.Top = t => t < 0.025f ? Lerp(1f, 1.42f, t / 0.025f)
                           : t < 0.06f ? Lerp(1.42f, 1.48f, Ramp(t, 0.025f, 0.06f))
                           : t < 0.62f ? 1.48f
                           : t < 0.76f ? Lerp(1.48f, 0.88f, Sm(t, 0.62f, 0.76f)) : 0f;
                // Pillars at 0.23 and 0.42 split the side glass into three bays behind the
                // windscreen.
                s.ZoneAt = t => t < 0.02f ? Zone.Body : t < 0.055f ? Zone.Rear : t < 0.09f ? Zone.Pillar
                              : t < 0.23f ? Zone.Side : t < 0.26f ? Zone.Pillar : t < 0.42f ? Zone.Side
                              : t < 0.45f ? Zone.Pillar : t < 0.62f ? Zone.Side
                              : t < 0.76f ? Zone.Screen : Zone.Body;
                // Only style 1 takes the accent roof; since Get masks style to 0–3, no other
                // estate style does.
                s.AccentRoof = style == 1;
                break;
            case VehicleKind.Suv:
                s.WheelR = 0.38f;
                s.WheelT = new[] { 0.18f, 0.8f };
                s.Clear = 0.36f;
                s.Bottom = _ => 0.36f;
                // Clearance 0.36 and belt 1.12 sit well above the hatchback's. The 0.38 m wheels
                // make Section's arch lift correspondingly higher.
                s.Belt = t => t > 0.72f ? Lerp(1.12f, 1f, Ramp(t, 0.72f, 1f)) : 1.12f;
                s.Top = t => t < 0.02f ? Lerp(1.3f, 1.7f, t / 0.02f)
                           : t < 0.06f ? Lerp(1.7f, 1.78f, Ramp(t, 0.02f, 0.06f))
                           : t < 0.63f ? 1.78f
                           : t < 0.75f ? Lerp(1.78f, 1.06f, Sm(t, 0.63f, 0.75f)) : 0f;
                s.ZoneAt = t => t < 0.02f ? Zone.Body : t < 0.06f ? Zone.Rear : t < 0.1f ? Zone.Pillar
                              : t < 0.24f ? Zone.Side : t < 0.27f ? Zone.Pillar : t < 0.44f ? Zone.Side
                              : t < 0.47f ? Zone.Pillar : t < 0.63f ? Zone.Side
                              : t < 0.75f ? Zone.Screen : Zone.Body;
                break;
            case VehicleKind.Pickup:
                s.WheelR = 0.4f;
                s.WheelT = new[] { 0.19f, 0.8f };
                s.Clear = 0.4f;
                s.Bottom = _ => 0.4f;
                s.Belt = t => t > 0.74f ? Lerp(1.12f, 1.02f, Ramp(t, 0.74f, 1f)) : 1.12f;
                // The roof covers only t 0.42–0.75. Behind it Top is 0, so the bed area becomes a
                // sliver at belt height, and Car adds the bed walls as boxes.
                s.Top = t => t < 0.42f ? 0f
                           : t < 0.45f ? Lerp(1.2f, 1.86f, Ramp(t, 0.42f, 0.45f))
                           : t < 0.63f ? 1.86f
                           : t < 0.75f ? Lerp(1.86f, 1.12f, Sm(t, 0.63f, 0.75f)) : 0f;
                s.ZoneAt = t => t < 0.42f ? Zone.Body : t < 0.455f ? Zone.Rear : t < 0.5f ? Zone.Pillar
                              : t < 0.63f ? Zone.Side : t < 0.75f ? Zone.Screen : Zone.Body;
                break;
            case VehicleKind.Van:
                s.WheelR = 0.34f;
                s.WheelT = new[] { 0.15f, 0.82f };
                s.Clear = 0.3f;
                s.Bottom = _ => 0.3f;
                s.Belt = t => t > 0.82f ? Lerp(1.05f, 0.95f, Ramp(t, 0.82f, 1f)) : 1.05f;
                // Near-flat 2 m roof to t 0.7, then the bonnet slope. Panel styles keep paint
                // behind t 0.56; windowed styles split the sides into three glazed bays.
                s.Top = t => t < 0.015f ? Lerp(1.8f, 1.98f, t / 0.015f)
                           : t < 0.7f ? 2f
                           : t < 0.84f ? Lerp(2f, 1.1f, Sm(t, 0.7f, 0.84f)) : 0f;
                // odd styles are windowed minibuses, even styles panel vans
                s.ZoneAt = style % 2 == 1
                    ? t => t < 0.015f ? Zone.Body : t < 0.06f ? Zone.Pillar : t < 0.28f ? Zone.Side
                         : t < 0.31f ? Zone.Pillar : t < 0.52f ? Zone.Side : t < 0.56f ? Zone.Pillar
                         : t < 0.7f ? Zone.Side : t < 0.84f ? Zone.Screen : Zone.Body
                    : t => t < 0.56f ? Zone.Body : t < 0.58f ? Zone.Pillar : t < 0.7f ? Zone.Side
                         : t < 0.84f ? Zone.Screen : Zone.Body;
                break;
            case VehicleKind.Sports:
                s.WheelR = 0.33f;
                s.WheelT = new[] { 0.17f, 0.8f };
                s.Clear = 0.13f;
                s.Bottom = _ => 0.13f;
                // Belt eases from 0.78 to 0.74 over the rear 62%, then falls to 0.58 at the nose.
                s.Belt = t => t > 0.62f ? Lerp(0.74f, 0.58f, Ramp(t, 0.62f, 1f))
                                        : Lerp(0.78f, 0.74f, Ramp(t, 0f, 0.62f));
                // Short fastback cabin: the roof exists only between t 0.08 and 0.68, flat at 1.18
                // m from 0.33 to 0.52.
                s.Top = t => t < 0.08f ? 0f
                           : t < 0.33f ? Lerp(0.84f, 1.18f, Sm(t, 0.08f, 0.33f))
                           : t < 0.52f ? 1.18f
                           : t < 0.68f ? Lerp(1.18f, 0.76f, Sm(t, 0.52f, 0.68f)) : 0f;
                s.ZoneAt = t => t < 0.08f ? Zone.Body : t < 0.3f ? Zone.Rear : t < 0.34f ? Zone.Pillar
                              : t < 0.52f ? Zone.Side : t < 0.68f ? Zone.Screen : Zone.Body;
                // Adds a sine term of up to ±4% along the hull on top of the two end tapers, so
                // the half-width swells and pinches along the flanks.
                s.Wb = t => hw * (0.86f + 0.14f * Sm(t, 0f, 0.06f)) * (0.8f + 0.2f * Sm(t, 1f, 0.86f))
                              * (1f + 0.04f * MathF.Sin(t * MathF.PI * 2.2f));
                break;
            case VehicleKind.RaceCar:
                s.WheelR = 0.34f;
                s.WheelT = new[] { 0.16f, 0.8f };
                s.Clear = 0.08f;
                s.Bottom = _ => 0.08f;
                // Belt holds 0.6 to t 0.55, then falls to 0.35 at the nose; the canopy roof spans
                // only t 0.36–0.58.
                s.Belt = t => t > 0.55f ? Lerp(0.6f, 0.35f, Ramp(t, 0.55f, 1f)) : 0.6f;
                s.Top = t => t < 0.36f ? 0f
                           : t < 0.42f ? Lerp(0.65f, 0.98f, Sm(t, 0.36f, 0.42f))
                           : t < 0.5f ? 0.98f
                           : t < 0.58f ? Lerp(0.98f, 0.62f, Sm(t, 0.5f, 0.58f)) : 0f;
                s.ZoneAt = t => t < 0.36f ? Zone.Body : t < 0.42f ? Zone.Pillar : t < 0.5f ? Zone.Side
                              : t < 0.58f ? Zone.Screen : Zone.Body;
                // The nose factor shrinks width to 55%, and Wr later takes only 45% of Wb, giving
                // a narrow canopy.
                s.Wb = t => hw * (0.82f + 0.18f * Sm(t, 0f, 0.05f)) * (0.55f + 0.45f * Sm(t, 1f, 0.75f));
                break;
            default:
                // Unlisted kinds such as Sedan get the complete hatchback spec, Wr included,
                // because the recursive call attaches Wr with kind Hatchback.
                return CarSpec(VehicleKind.Hatchback, style);
        }
        // Roof-edge half-width as a share of Wb: 0.9 for SUV and Van, 0.45 for RaceCar, 0.8
        // otherwise. It calls s.Wb at sample time, so it follows whatever Wb the spec ends up
        // with.
        s.Wr = t => s.Wb(t) * (kind is VehicleKind.Suv or VehicleKind.Van ? 0.9f
                               : kind == VehicleKind.RaceCar ? 0.45f : 0.8f);
        return s;
    }

    /// <summary>Loft a spec into quads: sections at fixed steps plus every zone boundary,
    /// mirrored to both sides, with both ends capped.</summary>
    private static void Loft(MeshKit kit, Spec s)
    {
        // Fixed stations every 1/64 of the length, 65 in all including both ends.
        var ring = new List<float>();         // normalized fractions
        for (int i = 0; i <= 64; i++) ring.Add(i / 64f);
        // Scans ZoneAt in 1/400 steps and adds the first sample of each new zone as its own
        // station, so a material change falls on a section edge rather than mid-quad.
        for (int i = 1; i < 400; i++)
        {   // every zone boundary gets its own section
            float t0 = (i - 1) / 400f, t1 = i / 400f;
            if (s.ZoneAt(t0) != s.ZoneAt(t1)) ring.Add(t1);
        }
        // Sorting merges the boundaries in among the fixed stations; near-duplicates are left for
        // the filter below.
        ring.Sort();

        var stations = new List<Vector2[]>();  // radius × height
        var zs = new List<float>();
        float last = -1f;
        foreach (float t in ring)
        {
            // Keeps the earlier of two stations closer than 0.003. The hatchback Body→Rear
            // boundary at 0.03 survives and the fixed station 0.03125 right after it is skipped. A
            // boundary that lands just after a fixed station is the one dropped.
            if (t - last < 0.003f) continue;   // dedupe near-coincident stations
            last = t;
            stations.Add(Section(s, t));
            // z runs from −L/2 at the tail to +L/2 at the nose; Car relies on this mapping for nx
            // and the axle offsets.
            zs.Add((t - 0.5f) * s.L);
        }
        // Section always returns eight points, so each station pair yields segments k 0–6 on each
        // side.
        int n = stations[0].Length;

        for (int s2 = 0; s2 < stations.Count - 1; s2++)
        {
            // Recovers the mid t of the two stations and samples the zone there. A segment thus
            // takes its middle's zone even if a boundary station was filtered out.
            float t = ((zs[s2] + zs[s2 + 1]) * 0.5f) / s.L + 0.5f;
            var zone = s.ZoneAt(t);
            for (int k = 0; k < n - 1; k++)
            {
                // Sets the kit's current material once for segment k, so the mirrored quads on
                // both sides share it.
                SegMat(kit, s, k, zone, t);
                // quad corners (p,q) at z0 and (a,b) at z1; the normal is the
                // outward perpendicular of the section edge
                void Quad(int side, Vector2 p, Vector2 q, Vector2 a, Vector2 b)
                {
                    Vector3 V(Vector2 pt, float z) => new(pt.X * side, pt.Y, z);
                    Vector2 ed = q - p;
                    // Outward normal in the section plane, mirrored by side. For side 1, an edge
                    // rising up the flank (ed = (0, +)) gives +x, and the keel edge running
                    // outward gives −y.
                    Vector3 nrm = new Vector3(ed.Y * side, -ed.X, 0f);
                    // If this station's edge has zero length, the matching edge at the next
                    // station supplies the normal; the quad is left out only when both are
                    // degenerate.
                    if (nrm.LengthSquared() < 1e-10f) { Vector2 dg = b - a; nrm = new Vector3(dg.Y * side, -dg.X, 0f); }
                    if (nrm.LengthSquared() >= 1e-10f)   // skip double-degenerate corner quads
                        kit.QuadO(V(p, zs[s2]), V(q, zs[s2]), V(b, zs[s2 + 1]), V(a, zs[s2 + 1]), nrm);
                }
                // side −1 negates x inside V, building the left half from the same points; the
                // normal's x is negated too.
                Quad(-1, stations[s2][k], stations[s2][k + 1], stations[s2 + 1][k], stations[s2 + 1][k + 1]);
                Quad(1, stations[s2][k], stations[s2][k + 1], stations[s2 + 1][k], stations[s2 + 1][k + 1]);
            }
        }
        // Caps close the tail with normal −z and the nose with +z, using the first and last kept
        // sections.
        Cap(kit, stations[0], zs[0], -1);
        Cap(kit, stations[^1], zs[^1], 1);
    }

    /// <summary>Cross-section radius→height points; the lower edge lifts over each
    /// axle to clear the wheel.</summary>
    private static Vector2[] Section(Spec s, float t)
    {
        // Starts from the spec's flat bottom, then raises it near each axle into an arch.
        float bottom = s.Bottom(t);
        foreach (float c in s.WheelT)
        {   // step OVER the tire crown — never dip into it
            // rr adds 6 cm around the tyre. For the hatchback rear axle at t 0.17: dz = 0, rr =
            // 0.37, bottom = max(0.2, 0.31 + 0.37 · 0.92) ≈ 0.65. Outside |dz| < 0.37 the flat 0.2
            // applies.
            float dz = (t - c) * s.L, rr = s.WheelR + 0.06f;
            if (Math.Abs(dz) < rr)
                bottom = Math.Max(bottom, s.WheelR + MathF.Sqrt(rr * rr - dz * dz) * 0.92f);
        }
        float beltY = s.Belt(t), top = s.Top(t), wb = s.Wb(t), wr = s.Wr(t);
        // Sections with Top ≤ belt + 0.05, Top = 0 included, are still built as a 3.5 cm lid over
        // the belt, so every section keeps the same eight points.
        bool closed = top > beltY + 0.05f;   // a roof above the belt
        if (!closed) top = beltY + 0.035f;   // a sliver, never a modeled gap
        // Applied after the arch lift, so at least 12 cm always separates the bottom from the
        // belt; an arch that would reach higher is cut off here.
        bottom = Math.Min(bottom, beltY - 0.12f);  // bottom always stays below the belt
        // Points run keel → underside corner → lower flank → sill top → belt → window top → roof
        // edge → centerline; segment k joins point k to k + 1.
        return new[]
        {
            new Vector2(0f, bottom),                       // keel
            new Vector2(wb * 0.9f, bottom),
            new Vector2(wb, Math.Min(bottom + 0.1f, beltY - 0.1f)),
            new Vector2(wb, beltY - 0.07f),                // sill top = bottom of the paint band
            new Vector2(wb * 0.985f, beltY),               // beltline
            new Vector2(closed ? wr : wb * 0.9f, closed ? top - 0.07f : beltY + 0.02f),
            new Vector2(closed ? wr * 0.86f : wb * 0.6f, top),  // roof edge
            new Vector2(0f, top + (closed ? 0.01f : 0.01f)),    // centerline
        };
    }

    // Segment material: 0-1 sill trim, 2-3 paint (accent door band), 4 side glass
    // or paint, 5 and up screen/rear glass or roof paint.
    private static void SegMat(MeshKit kit, Spec s, int k, Zone zone, float t)
    {
        // k counts segments up from the keel; the zone only matters from k 4 up, where glass or
        // paint is chosen.
        switch (k)
        {
            case 0: case 1: kit.Set(Mat.Matte, Trim); break;          // sill
            case 2: case 3:
                // The door band spans t 0.33–0.6 regardless of the zone layout, so only that
                // stretch of the sill-to-belt paint carries the accent marker.
                bool accDoor = s.AccentDoor && t > 0.33f && t < 0.6f;
                kit.Set(Mat.CarPaint, accDoor ? AccentMark : PaintMark); break;
            case 4:
                // k 4 is the window band between the belt and the roof edge: glass in Side, Screen
                // and Rear zones, paint in Pillar and Body.
                if (zone is Zone.Side or Zone.Screen or Zone.Rear)
                    kit.Set(Mat.Glass, new Color(0.08f, 0.1f, 0.12f, 1f));
                else kit.Set(Mat.CarPaint, PaintMark); break;
            default:
                // k 5 and 6 form the roof. They are glass only where the screens wrap over, so
                // pillar and side-window stretches get roof paint.
                if (zone is Zone.Screen or Zone.Rear)
                    kit.Set(Mat.Glass, new Color(0.08f, 0.1f, 0.12f, 1f));
                else kit.Set(Mat.CarPaint, s.AccentRoof ? AccentMark : PaintMark); break;
        }
    }

    /// <summary>
    /// Fans the end section into triangles around its centroid, always in the base paint marker.
    /// </summary>
    private static void Cap(MeshKit kit, Vector2[] ring, float z, int side)
    {
        kit.Set(Mat.CarPaint, PaintMark);
        var pts = new List<Vector3>();
        for (int i = 0; i < ring.Length; i++) pts.Add(new Vector3(ring[i].X, ring[i].Y, z));
        // Adds the right half outward, then the left half back in reverse, so the 16 points trace
        // one loop around the outline.
        for (int i = ring.Length - 1; i >= 0; i--) pts.Add(new Vector3(-ring[i].X, ring[i].Y, z));
        // Centroid of all 16 points; because the halves mirror each other, it always lies on x =
        // 0.
        Vector3 c = Vector3.Zero;
        foreach (var v in pts) c += v;
        c /= pts.Count;
        // One triangle per loop step; the modulo wraps the last point back to the first.
        for (int i = 0; i < pts.Count; i++)
            kit.TriO(c, pts[i], pts[(i + 1) % pts.Count], new Vector3(0f, 0f, side));
    }

    /// <summary>Lamp box; the color's alpha carries the lamp code.</summary>
    private static void Lamp(MeshKit kit, Vector3 c, Vector3 size, Color col, float code)
    {
        // Overwrites alpha with the code: 1 for headlights, 0.75 for tail lamps, 0.5 for the white
        // rear lamps, 0.25 for the caravan marker.
        col.A = code;
        kit.Set(Mat.CarLamp, col);
        kit.Box(c, size, false);
    }

    // ---------------------------------------------------------------- cars
    private static Model Car(VehicleKind kind, int style)
    {
        // Loft comes first, then every extra part goes into the same kit; the kit's current
        // material is set before each group.
        var s = CarSpec(kind, style);
        var kit = new MeshKit();
        Loft(kit, s);
        // Half the length, because Loft centres the hull: the nose face is at +nx and the tail at
        // −nx.
        float nx = s.L * 0.5f;          // nose/tail face stations (z)
        // Lamp heights follow the belt at the ends: hatchback hy = Belt(0.99) − 0.1 ≈ 0.785 − 0.1
        // = 0.685.
        float hy = s.Belt(0.99f) - 0.1f; // headlight center height
        float ty = s.Belt(0.01f) - 0.12f; // tail lamp center height
        // Half-widths at nose and tail, from which the head and tail lamps are set 0.2 m and 0.13
        // m in from the flank.
        float wbN = s.Wb(0.99f), wbR = s.Wb(0.01f);
        // Height samples the roof at mid-hull, for example 1.48 for the estate and 1.86 for the
        // pickup.
        var m = new Model { WheelR = s.WheelR, Height = s.Top(0.5f) };
        Lamp(kit, new Vector3(wbN - 0.2f, hy, nx - 0.005f),
            new Vector3(0.28f, 0.1f, 0.05f), Head, 1f);        // headlights
        Lamp(kit, new Vector3(-(wbN - 0.2f), hy, nx - 0.005f), new Vector3(0.28f, 0.1f, 0.05f), Head, 1f);
        // Anchors sit 5 cm in front of the lamp boxes at the same x and height; HeadLeft takes +x.
        m.HeadLeft = new Vector3(wbN - 0.2f, hy, nx + 0.05f);  // 5 cm ahead of the nose
        m.HeadRight = new Vector3(-(wbN - 0.2f), hy, nx + 0.05f);
        float tailY = ty;
        // The pickup's tail lamps use a fixed 0.95 m instead of Belt(0.01) − 0.12 = 1.0.
        if (kind == VehicleKind.Pickup) tailY = 0.95f;
        Lamp(kit, new Vector3(wbR - 0.13f, tailY, -nx + 0.0f),
            new Vector3(0.2f, 0.14f, 0.05f), Tail, 0.75f);     // tail lamps
        Lamp(kit, new Vector3(-(wbR - 0.13f), tailY, -nx + 0.0f),
            new Vector3(0.2f, 0.14f, 0.05f), Tail, 0.75f);
        // Smaller white lamps sit 0.17 m further inboard than the tail lamps, at the same height.
        Lamp(kit, new Vector3(wbR - 0.30f, tailY, -nx + 0.0f),
            new Vector3(0.1f, 0.08f, 0.04f), new Color(0.9f, 0.9f, 0.9f, 1f), 0.5f);
        Lamp(kit, new Vector3(-(wbR - 0.30f), tailY, -nx + 0.0f),
            new Vector3(0.1f, 0.08f, 0.04f), new Color(0.9f, 0.9f, 0.9f, 1f), 0.5f);
        // bumpers
        kit.Set(Mat.Matte, Trim);
        // Bumpers are centred 0.12 m above the clearance and span 95% of the full body width at
        // each end.
        float clr = s.Clear;  // bumper height follows the ground clearance
        kit.Box(new Vector3(0, clr + 0.12f, nx - 0.02f),
            new Vector3(wbN * 1.9f, 0.18f, 0.12f), false);
        kit.Box(new Vector3(0, clr + 0.12f, -nx + 0.02f),
            new Vector3(wbR * 1.9f, 0.18f, 0.12f), false);
        // RaceCar gets no grille, plates, mirrors or handles.
        if (kind != VehicleKind.RaceCar)
        {
            // grille
            kit.Box(new Vector3(0, hy - 0.12f, nx + 0.005f), new Vector3(wbN * 0.95f, 0.13f, 0.03f), false);
            // number plates
            kit.Set(Mat.Matte, new Color(0.92f, 0.92f, 0.88f, 1f));
            // The front plate stands 4.5 cm proud of the nose; the rear plate sits 0.5 cm behind
            // the tail and 0.2 m higher.
            kit.Box(new Vector3(0, clr + 0.16f, nx + 0.045f), new Vector3(0.46f, 0.11f, 0.01f), false);
            kit.Box(new Vector3(0, clr + 0.36f, -nx - 0.005f), new Vector3(0.46f, 0.11f, 0.01f), false);
            // side mirrors
            float kf = kind == VehicleKind.Van ? 0.8f : kind == VehicleKind.Sports ? 0.63f : 0.68f;
            // kf is a hull fraction. For the hatchback, kz = (0.68 − 0.5) · 4 = 0.72 m ahead of
            // centre and ky = Belt(0.68) + 0.08 = 1.0.
            float kz = (kf - 0.5f) * s.L, ky = s.Belt(kf) + 0.08f;  // above the belt
            float kh = s.Wb(kf) + 0.08f;                             // outside the body
            kit.Set(Mat.CarPaint, PaintMark);
            kit.Box(new Vector3(kh, ky, kz), new Vector3(0.12f, 0.1f, 0.08f), false);
            kit.Box(new Vector3(-kh, ky, kz), new Vector3(0.12f, 0.1f, 0.08f), false);
            kit.Set(Mat.Matte, Trim);
            foreach (float kw in new[] { 0.42f, 0.6f })  // door handles
            {
                // Handles sit at t 0.42 and 0.6, each shifted 0.15 m rearward and 4 mm outside the
                // flank.
                float kz0 = (kw - 0.5f) * s.L, ky0 = s.Belt(kw) - 0.12f, kh0 = s.Wb(kw) + 0.004f;
                kit.Box(new Vector3(kh0, ky0, kz0 - 0.15f), new Vector3(0.01f, 0.03f, 0.1f), false);
                kit.Box(new Vector3(-kh0, ky0, kz0 - 0.15f), new Vector3(0.01f, 0.03f, 0.1f), false);
            }
        }
        switch (kind)
        {
            case VehicleKind.Pickup:
                kit.Set(Mat.CarPaint, PaintMark);
                // The bed runs from the tail to 0.09 · L behind centre. For L 5.3, bedFront ≈
                // −0.48 and nx = 2.65, so the walls are centred at z ≈ −1.56 with depth ≈ 2.17.
                float bedFront = -0.09f * s.L;  // front of the load bed
                // Bed half-width is taken at t 0.2; the walls are centred 4 cm inside it.
                float bw = s.Wb(0.2f);
                // bed sides and tailgate
                kit.Box(new Vector3(bw - 0.04f, 1.2f, (bedFront - nx) * 0.5f),
                    new Vector3(0.08f, 0.18f, bedFront + nx), false);
                kit.Box(new Vector3(-(bw - 0.04f), 1.2f, (bedFront - nx) * 0.5f),
                    new Vector3(0.08f, 0.18f, bedFront + nx), false);
                kit.Box(new Vector3(0, 1.2f, -nx + 0.04f),
                    new Vector3(bw * 2f, 0.18f, 0.08f), false);
                kit.Set(Mat.Matte, new Color(0.1f, 0.1f, 0.1f, 1f));
                // The dark floor sits 6 cm below the wall centres and is narrower and shorter than
                // the walls, so it stays between them.
                kit.Box(new Vector3(0, 1.14f, (bedFront - nx) * 0.5f),
                    new Vector3(bw * 2f - 0.15f, 0.02f, bedFront + nx - 0.1f), false);
                break;
            case VehicleKind.Sports:
            {   // rear spoiler lip
                kit.Set(Mat.CarPaint, PaintMark);
                // Spoiler lip sits 5 cm above the belt near the tail and spans 85% of the full
                // width there.
                kit.Box(new Vector3(0, s.Belt(0.03f) + 0.05f, -nx + 0.15f),
                    new Vector3(s.Wb(0.05f) * 1.7f, 0.04f, 0.22f), false);
                break;
            }
            case VehicleKind.RaceCar:
                // RaceCar parts use fixed coordinates rather than spec curves: a rear wing at 1.0
                // m on two struts, a bonnet stripe and a number roundel.
                kit.Set(Mat.CarPaint, AccentMark);
                kit.Box(new Vector3(0, 1.0f, -nx + 0.2f), new Vector3(1.7f, 0.05f, 0.42f), false);
                kit.Set(Mat.Matte, Trim);
                kit.Box(new Vector3(0.6f, 0.8f, -nx + 0.25f), new Vector3(0.05f, 0.4f, 0.3f), false);
                kit.Box(new Vector3(-0.6f, 0.8f, -nx + 0.25f), new Vector3(0.05f, 0.4f, 0.3f), false);
                kit.Set(Mat.CarPaint, AccentMark);
                kit.Box(new Vector3(0, 0.62f, 0.9f), new Vector3(0.5f, 0.01f, 1.6f), false); // bonnet stripe
                kit.Set(Mat.Matte, new Color(0.95f, 0.95f, 0.95f, 1f));
                kit.Cyl(new Vector3(0, 0.6f, 1.25f), new Vector3(0, 0.615f, 1.25f), 0.24f, 0.24f,
                    14, true, true);  // number roundel
                break;
        }
        // roof rails
        float rl = s.Top(0.4f);
        // rl, the roof height at t 0.4, is shared by the rails and the roof box. && binds tighter
        // than ||, so rails go on hatchback and estate styles 2–3 and on van style 3 only.
        if ((kind is VehicleKind.Hatchback or VehicleKind.Estate) && style >= 2
            || kind == VehicleKind.Van && style == 3)
        {
            kit.Set(Mat.Metal, new Color(0.25f, 0.25f, 0.27f, 1f));
            float rx = s.Wr(0.4f) * 0.8f;
            kit.Box(new Vector3(rx, rl + 0.06f, -0.2f), new Vector3(0.05f, 0.05f, s.L * 0.45f), false);
            kit.Box(new Vector3(-rx, rl + 0.06f, -0.2f), new Vector3(0.05f, 0.05f, s.L * 0.45f), false);
        }
        // roof box
        if (style == 3 && (kind is VehicleKind.Hatchback or VehicleKind.Estate or VehicleKind.Banger))
        {
            // The roof box goes only on style 3 of Hatchback, Estate and Banger. Hatchbacks
            // and estates of that style also have rails, and the box centre sits 0.22 m above the
            // roof.
            kit.Set(Mat.Plastic, new Color(0.12f, 0.12f, 0.14f, 1f));
            var center = new Vector3(0, rl + 0.22f, -0.1f);
            kit.Sphere(center, new Vector3(0.45f, 0.18f, 0.95f),
                12, 5, -0.2f, 1f);
        }
        // rear bike rack with a bike
        if (style == 2 && kind is VehicleKind.Hatchback or VehicleKind.Estate or VehicleKind.Van)
        {
            // Here or is a pattern combinator, so the test reads style 2 and one of the three
            // kinds. The rack hangs 0.2 m behind the tail, with two wheel rings and three tubes
            // meeting at one point 1.3 m up.
            kit.Set(Mat.Metal, new Color(0.2f, 0.2f, 0.2f, 1f));
            kit.Box(new Vector3(0, 0.75f, -nx - 0.2f),
                new Vector3(1f, 0.04f, 0.3f), false);
            kit.Set(Mat.Rubber, new Color(0.08f, 0.08f, 0.08f, 1f));
            kit.Torus(new Vector3(0.45f, 1.05f, -nx - 0.25f), Vector3.Back, 0.3f, 0.025f, 14, 4);
            kit.Torus(new Vector3(-0.45f, 1.05f, -nx - 0.25f), Vector3.Back, 0.3f, 0.025f, 14, 4);
            kit.Set(Mat.CarPaint, AccentMark);
            kit.Beam(new Vector3(0.45f, 1.05f, -nx - 0.25f), new Vector3(0f, 1.3f, -nx - 0.25f), 0.03f, null);
            kit.Beam(new Vector3(-0.45f, 1.05f, -nx - 0.25f), new Vector3(0f, 1.3f, -nx - 0.25f), 0.03f, null);
            kit.Beam(new Vector3(-0.2f, 1.05f, -nx - 0.25f), new Vector3(0f, 1.3f, -nx - 0.25f), 0.03f, null);
        }
        // SUV spare wheel on the tailgate
        if (style == 1 && kind == VehicleKind.Suv)
        {
            // The spare is a capped cylinder along z at the tyre radius, 22 cm deep behind the
            // tailgate.
            kit.Set(Mat.Rubber, new Color(0.07f, 0.07f, 0.07f, 1f));
            kit.Cyl(new Vector3(0, 1.0f, -nx - 0.02f), new Vector3(0, 1.0f, -nx - 0.24f),
                s.WheelR, s.WheelR, 14, true, true);
        }
        // interior behind the glass: dashboard and two seats
        if (kind != VehicleKind.RaceCar)
        {
            // Interior sits just under the mid-hull belt: a dashboard 0.12 · L ahead of centre
            // across 85% of the width, and two seats at z = 0.
            kit.Set(Mat.Matte, new Color(0.12f, 0.11f, 0.1f, 1f));
            float iy = s.Belt(0.5f) - 0.05f;
            kit.Box(new Vector3(0f * s.L, iy, 0.12f * s.L), new Vector3(s.Wb(0.6f) * 1.7f, 0.12f, 0.25f), false);
            kit.Box(new Vector3(0.35f, iy + 0.2f, 0f * s.L), new Vector3(0.45f, 0.5f, 0.15f), false);
            kit.Box(new Vector3(-0.35f, iy + 0.2f, 0f * s.L), new Vector3(0.45f, 0.5f, 0.15f), false);
        }
        // Commit finishes the body; the wheels are a separate mesh that the caller places at each
        // Axles offset.
        m.Body = kit.Commit();
        // Axle offsets use Loft's mapping: hatchback 0.17 → (0.17 − 0.5) · 4 = −1.32 and 0.8 →
        // 1.2.
        foreach (float w in s.WheelT) m.Axles.Add((w - 0.5f) * s.L);
        // Track is the width less 0.24 m, 1.51 for the hatchback. Bangers always pass style 0, so
        // their rims take the even-style look.
        m.Axle = AxleMesh(s.WheelR, s.W - 0.24f, kind == VehicleKind.RaceCar ? 0.30f : 0.2f,
            kind == VehicleKind.Banger ? 0 : style);
        return m;
    }

    /// <summary>
    /// Builds a wheel pair centred on the axle, spinning about x. r is the outer tread radius,
    /// track the distance between wheel centres, and width each tyre's width.
    /// </summary>
    public static ArrayMesh AxleMesh(float r, float track, float width, int style)
    {
        var kit = new MeshKit();
        for (int side = -1; side <= 1; side += 2)
        {   // one wheel per side: tire, tread shoulders, rim, spokes, hub cap
            // gx = ±track/2; every per-side part below is offset outward through side.
            float gx = side * track * 0.5f;
            kit.Set(Mat.Rubber, new Color(0.06f, 0.06f, 0.06f, 1f));
            // An open tyre barrel 2 cm under r; the tori below round off its edges.
            kit.Cyl(new Vector3(gx - width * 0.5f, 0, 0), new Vector3(gx + width * 0.5f, 0, 0),
                r - 0.02f, r - 0.02f, 18, false, false);
            // Ring radius r − 0.035 plus tube 0.035 puts the tread's outer edge exactly at r, the
            // radius Section clears.
            kit.Torus(new Vector3(gx - width * 0.5f + 0.02f, 0, 0), Vector3.Right, r - 0.035f, 0.035f,
                18, 5);  // tread shoulder
            kit.Torus(new Vector3(gx + width * 0.5f - 0.02f, 0, 0), Vector3.Right, r - 0.035f, 0.035f,
                18, 5);
            // Outer face lies 2 mm beyond the tyre side, so the rim disc does not coincide with
            // the tyre edge.
            float face = gx + side * (width * 0.5f + 0.002f);
            // A disc facing inward (normal −side) closes the inner side of the tyre.
            kit.Disc(new Vector3(gx - side * width * 0.5f, 0, 0), r * 0.7f, new Vector3(-side, 0, 0), 12); // tire inner back
            // Even styles get plastic grey covers and odd styles metal; Caravan, Motorhome and Bus
            // pass 0.
            kit.Set(style % 2 == 0 ? Mat.Plastic : Mat.Metal,
                style % 2 == 0 ? new Color(0.62f, 0.63f, 0.65f, 1f) : new Color(0.8f, 0.8f, 0.82f, 1f));
            kit.Disc(new Vector3(face, 0, 0), r * 0.64f, new Vector3(side, 0, 0), 14);
            kit.Set(Mat.Matte, new Color(0.15f, 0.15f, 0.16f, 1f));
            // Five trim boxes set 72° apart in the wheel plane, 0.4 · r from the hub and 4 mm past
            // the face.
            for (int s = 0; s < 5; s++)
            {
                float a = s / 5f * Mathf.Tau;
                var o = new Vector3(0, Mathf.Cos(a), Mathf.Sin(a));  // spoke direction
                kit.Box(new Vector3(face + side * 0.004f, 0, 0) + o * r * 0.4f,
                    new Vector3(0.008f, r * 0.1f + Math.Abs(o.Y) * r * 0.16f,
                        r * 0.1f + Math.Abs(o.Z) * r * 0.16f), false);
            }
            kit.Set(Mat.Chrome, new Color(0.85f, 0.85f, 0.88f, 1f));
            // Chrome hub cap of radius 0.16 · r, 6 mm outside the face, so it covers the rim and
            // spoke boxes.
            kit.Disc(new Vector3(face + side * 0.006f, 0, 0), r * 0.16f, new Vector3(side, 0, 0), 8);
        }
        return kit.Commit();
    }

    /// <summary>Single-axle caravan: nose at z=1.95, tail at z=−3.2, tread radius 0.33,
    /// one axle at z=−0.75.</summary>
    private static Model Caravan(int style)
    {
        // The caravan is built in absolute z, with the nose face at 1.95 and the tail at −3.2; the
        // drawbar and hitch reach further forward, to about 3.08.
        const float Nose = 1.95f, TailZ = -3.2f;
        // L is 5.15. The single WheelT is (−0.75 + 3.2)/5.15 ≈ 0.476, which Loft maps back to z =
        // −0.75 once the Push below is applied.
        float L = Nose - TailZ;
        var kit = new MeshKit();
        // body: one loft
        var s = new Spec
        {
            L = L, W = 2.25f, WheelR = 0.33f, Clear = 0.36f, WheelT = new[] { (-0.75f - TailZ) / L },
            Bottom = _ => 0.36f, Belt = _ => 1.12f,
            Top = t => t > 0.86f ? Lerp(2.5f, 1.85f, Sm(t, 0.86f, 1f))
                     : (t < 0.03f ? Lerp(2.36f, 2.5f, t / 0.03f) : 2.5f),
            Wb = t => 1.125f * (0.95f + 0.05f * Sm(t, 0f, .04f)) * (0.93f + 0.07f * Sm(t, 1f, .94f)),
            ZoneAt = t => t > 0.87f ? Zone.Screen : Zone.Body,
        };
        // Wr at 99% of Wb keeps the walls near vertical. With Belt 1.12 and Top never below 1.85,
        // every section is closed.
        s.Wr = t => s.Wb(t) * 0.99f;
        // Loft builds around z = 0, so pushing the midpoint −0.625 places the hull between TailZ
        // and Nose. Pop restores the kit before the absolute-coordinate parts that follow.
        kit.Push(new Vector3(0f, 0f, (Nose + TailZ) * 0.5f));  // centered body coords
        Loft(kit, s);
        kit.Pop();
        float cz = (Nose + TailZ) * 0.5f;
        kit.Set(Mat.CarPaint, AccentMark);
        // bodyside stripes
        kit.Box(new Vector3(1.130f, 1.25f, cz - 0.1f), new Vector3(0.012f, 0.1f, L - 0.6f), false);
        kit.Box(new Vector3(-1.130f, 1.25f, cz - 0.1f), new Vector3(0.012f, 0.1f, L - 0.6f), false);
        // Even styles add a thin second stripe above the main one.
        if (style % 2 == 0)
        {
            kit.Box(new Vector3(1.130f, 1.42f, cz - 0.1f), new Vector3(0.012f, 0.04f, L - 0.6f), false);
            kit.Box(new Vector3(-1.130f, 1.42f, cz - 0.1f), new Vector3(0.012f, 0.04f, L - 0.6f), false);
        }
        kit.Set(Mat.Glass, new Color(0.12f, 0.1f, 0.08f, 1f));
        // Each tuple gives centre z, length, and whether the −x side also gets a window. The
        // middle window is on +x only, and the entry door is on −x.
        foreach (var (zc, depth, two) in new[] { (TailZ + 0.85f, 1.0f, true), (cz + 0.25f, 0.8f, false),
                                                 (Nose - 0.75f, 0.9f, true) })
        {
            kit.Box(new Vector3(1.137f, 1.75f, zc), new Vector3(0.02f, 0.55f, depth), false);
            if (two) kit.Box(new Vector3(-1.137f, 1.75f, zc), new Vector3(0.02f, 0.55f, depth), false);
        }
        // The rear window sits 1.2 cm behind the tail face.
        kit.Box(new Vector3(0, 1.75f, TailZ - 0.012f), new Vector3(1.2f, 0.5f, 0.02f), false);
        // entry door with window and handle
        kit.Set(Mat.CarPaint, PaintMark);
        // Door panel, window and handle step outward on −x (1.139, 1.151, 1.155), so each stands a
        // little proud of the one before.
        kit.Box(new Vector3(-1.139f, 1.3f, 0.15f), new Vector3(0.020f, 1.75f, 0.62f), false);
        kit.Set(Mat.Glass, new Color(0.12f, 0.1f, 0.08f, 1f));
        kit.Box(new Vector3(-1.151f, 1.800f, 0.15f), new Vector3(0.01f, 0.35f, 0.4f), false);
        kit.Set(Mat.Chrome, new Color(0.8f, 0.8f, 0.8f, 1f));
        kit.Box(new Vector3(-1.155f,1.30f, -0.06999999f), new Vector3(0.020f, 0.030f, 0.1f), false);
        kit.Set(Mat.Plastic, new Color(0.2f, 0.2f, 0.2f, 1f));
        kit.Box(new Vector3(-1.325f, 0.22f, 0.15f), new Vector3(0.36f, 0.05f, 0.5f), false);  // door step
        kit.Set(Mat.Plastic, new Color(0.85f, 0.85f, 0.82f, 1f));
        kit.Box(new Vector3(0, 2.53f, cz - 0.3f), new Vector3(0.6f, 0.08f, 0.6f), false);  // AC + vent
        kit.Box(new Vector3(0, 2.52f, cz + 1.2f), new Vector3(0.35f, 0.05f, 0.35f), false);
        Lamp(kit, new Vector3(0.95f, 0.65f, TailZ - 0.01f), new Vector3(0.18f, 0.25f, 0.04f), Tail, 0.75f);
        Lamp(kit, new Vector3(-0.95f, 0.65f, TailZ - 0.01f), new Vector3(0.18f, 0.25f, 0.04f), Tail, 0.75f);
        // Small amber marker lamp high on the +x side, with code 0.25.
        Lamp(kit, new Vector3(1.08f, 2.40f, cz), new Vector3(0.05f, 0.05f, 0.05f), new Color(1f, 0.6f, 0.2f, 1f), 0.25f);
        // chassis, drawbar, hitch, front locker and jockey wheel
        kit.Set(Mat.Matte, Trim);
        // Chassis slab at floor height along the body. The drawbar beams converge from ±0.65 at z
        // 1.75 to ±0.05 at 3.05, just behind the hitch.
        kit.Box(new Vector3(0, 0.36f, cz), new Vector3(2.15f, 0.06f, L - 0.2f), false);
        kit.Set(Mat.Metal, new Color(0.25f, 0.25f, 0.27f, 1f));
        kit.Beam(new Vector3(0.65f, 0.42f, Nose - 0.20f), new Vector3(0.05f, 0.42f, 3.05f), 0.08f, null);
        kit.Beam(new Vector3(-0.65f, 0.42f, Nose - 0.20f), new Vector3(-0.05f, 0.42f, 3.05f), 0.08f, null);
        kit.Set(Mat.Matte, new Color(0.15f, 0.15f, 0.15f, 1f));  // hitch
        kit.Box(new Vector3(0, 0.45f, 3.0800002f), new Vector3(0.14f, 0.12f, 0.25f), false);
        kit.Set(Mat.Plastic, new Color(0.88f, 0.88f, 0.86f, 1f));
        // The front locker stands ahead of the nose face, centred at z 2.3. The jockey-wheel post
        // drops from 0.42 m to the ground at z 2.65.
        kit.Box(new Vector3(0, 0.62f, Nose + 0.35f), new Vector3(0.9f, 0.40f, 0.45f), false);
        kit.Set(Mat.Metal, new Color(0.3f, 0.3f, 0.3f, 1f));
        kit.Cyl(new Vector3(0.12f, 0.42f, 2.65f), new Vector3(0.12f, 0, 2.65f), 0.03f, 0.03f, 6,
            true, true);
        // Axles {−0.75} matches the loft's WheelT station; track 1.87 and width 0.19 keep both
        // tyres inside the 2.25 m body.
        return new Model { WheelR = 0.33f, Height = 2.55f, Body = kit.Commit(), Axles = { -0.75f },
            Axle = AxleMesh(0.33f, 1.87f, 0.19f, 0) };
    }

    /// <summary>Motorhome: a living-box loft, a narrower cab loft in front of it and an
    /// over-cab luton.</summary>
    private static Model Motorhome(int style)
    {
        const float Nose = 1.55f, TailZ = -3.5f;
        // Living box: L is 5.05, and WheelT (−1.6 + 3.5)/5.05 ≈ 0.376 raises the rear arch at z =
        // −1.6. ZoneAt returns Body everywhere, so this loft has no glass and its windows come
        // from boxes later.
        var kit = new MeshKit();
        // living box
        var s = new Spec
        {
            L = Nose - TailZ, W = 2.3f, WheelR = 0.38f, Clear = 0.42f, WheelT = new[] { (-1.6f - TailZ) / (Nose - TailZ) },
            Bottom = _ => 0.45f, Belt = _ => 1.25f,
            Top = t => t < 0.02f ? Lerp(2.8f, 3.0f, t / 0.02f) : 3.0f,
            Wb = t => 1.15f * (0.94f + 0.06f * Sm(t, 0f, .04f)),
            ZoneAt = _ => Zone.Body,
        };
        s.Wr = t => s.Wb(t) * 0.985f;
        // Centred at −0.975, so the box spans TailZ to Nose as with the caravan.
        kit.Push(new Vector3(0f, 0f, (Nose + TailZ) * 0.5f));
        Loft(kit, s);
        kit.Pop();
        // cab: a narrower loft from z 1.2 to 3.5
        float f = 1.2f, t2 = 3.5f, L = t2 - f;
        // Cab WheelT (2.45 − 1.2)/2.3 ≈ 0.543 puts the front arch at z 2.45. Top holds 2.1 to t
        // 0.2, slopes down through the windscreen to t 0.55, then is 0 for the open bonnet.
        var s2 = new Spec
        {
            L = L, W = 2.05f, WheelR = 0.38f, Clear = 0.38f, WheelT = new[] { (2.45f - f) / L },
            Bottom = _ => 0.38f,
            Belt = t => t > 0.55f ? Lerp(1.22f, 1.05f, Ramp(t, 0.55f, 1f)) : 1.22f,
            Top = t => t < 0.2f ? 2.1f : (t < 0.55f ? Lerp(2.1f, 1.28f, Sm(t, 0.2f, 0.55f)) : 0f),
            Wb = t => 1.025f * (0.88f + 0.12f * Sm(t, 1f, .85f)),
            ZoneAt = t => t < 0.05f ? Zone.Body : t < 0.2f ? Zone.Side
                        : t < 0.55f ? Zone.Screen : Zone.Body,
        };
        s2.Wr = t => s2.Wb(t) * 0.88f;
        // Centred at 2.35, the cab's own midpoint.
        kit.Push(new Vector3(0f, 0f, (t2 + f) * 0.5f));
        Loft(kit, s2);
        kit.Pop();
        // over-cab luton and its window
        kit.Set(Mat.CarPaint, PaintMark);
        // The luton outline narrows from ±1.104 at Nose − 0.05 to ±1.035 at 2.55, and Extrude
        // spans it from 2.15 to 2.98.
        var luton = new List<Vector2>
        {
            new Vector2(-1.104f, Nose - 0.05f), new Vector2(1.104f, Nose - 0.05f),
            new Vector2(1.035f, 2.55f), new Vector2(-1.035f, 2.55f),
        };
        kit.Extrude(luton, 2.15f, 2.98f, true, true, true);
        kit.Set(Mat.Glass, new Color(0.1f, 0.1f, 0.1f, 1f));
        kit.Box(new Vector3(0f, 2.6f, 2.56f), new Vector3(1.2f, 0.25f, 0.02f), false);
        // side windows; the door side only forward of the door
        kit.Set(Mat.Glass, new Color(0.12f, 0.1f, 0.08f, 1f));
        // Each entry gives centre z and length. The test below keeps the rearmost window (z −2.6)
        // on +x only; the −x side has the entry door at −2.75.
        foreach (var (wz, len) in new[] { (TailZ + 0.9f, 1.1f), (TailZ + 2.6f, 0.8f), (Nose - 0.5f, 0.6f) })
        {
            kit.Box(new Vector3(1.162f, 1.850f, wz), new Vector3(0.02f, 0.55f, len), false);
            if (wz > TailZ + 2f)
                kit.Box(new Vector3(-1.162f, 1.850f, wz), new Vector3(0.02f, 0.55f, len), false);
        }
        kit.Set(Mat.CarPaint, PaintMark);
        kit.Box(new Vector3(-1.164f,1.4f, TailZ + 0.75f), new Vector3(0.02f, 1.8f, 0.6f), false); // entry door
        kit.Set(Mat.CarPaint, AccentMark);
        // Accent stripes run the box length less 0.4 m on both flanks, at 1.35 m and 2.75 m.
        kit.Box(new Vector3(1.156f, 1.35f, (Nose + TailZ) * 0.5f), new Vector3(0.012f, 0.12f, (Nose - TailZ) - 0.4f), false);
        kit.Box(new Vector3(-1.156f,1.35f, (Nose + TailZ) * 0.5f), new Vector3(0.012f, 0.12f, (Nose - TailZ) - 0.4f), false);
        kit.Box(new Vector3(1.156f, 2.75f, (Nose + TailZ) * 0.5f), new Vector3(0.012f, 0.06f, (Nose - TailZ) - 0.4f), false);
        kit.Box(new Vector3(-1.156f,2.75f, (Nose + TailZ) * 0.5f), new Vector3(0.012f, 0.06f, (Nose - TailZ) - 0.4f), false);
        Lamp(kit, new Vector3(0.75f, 1.00f, t2 - 0.01f),
            new Vector3(0.28f, 0.12f, 0.05f), Head, 1f);        // headlights
        Lamp(kit, new Vector3(-0.75f, 1.00f, t2 - 0.01f), new Vector3(0.28f, 0.12f, 0.05f), Head, 1f);
        Lamp(kit, new Vector3(1.00f, 0.75f, TailZ - 0.01f),
            new Vector3(0.18f, 0.35f, 0.04f), Tail, 0.75f);     // twin tall tails
        Lamp(kit, new Vector3(-1.00f, 0.75f, TailZ - 0.01f), new Vector3(0.18f, 0.35f, 0.04f), Tail, 0.75f);
        // A single white lamp, on the +x side only.
        Lamp(kit, new Vector3(0.80f, 0.75f, TailZ - 0.01f),
            new Vector3(0.08f, 0.10f, 0.04f), new Color(0.9f, 0.9f, 0.9f, 1f), 0.5f);
        // bumpers and grille
        kit.Set(Mat.Matte, Trim);
        kit.Box(new Vector3(0, 0.55f, t2 - 0.03f), new Vector3(2.0f, 0.22f, 0.1f), false);   // front bumper
        kit.Box(new Vector3(0, 0.6f, TailZ + 0.03f), new Vector3(2.2f, 0.2f, 0.1f), false);    // rear bumper
        kit.Box(new Vector3(0, 0.82f, t2 + 0.005f), new Vector3(0.9f, 0.16f, 0.03f), false); // grille
        // Solar panel and vent sit just above the 3.0 m roof.
        kit.Set(Mat.Glass, new Color(0.1f, 0.12f, 0.2f, 1f));  // solar panel
        kit.Box(new Vector3(0.3f, 3.030f, -0.8f), new Vector3(0.9f, 0.04f, 1.4f), false);
        kit.Set(Mat.Plastic, new Color(0.88f, 0.88f, 0.86f, 1f));
        kit.Box(new Vector3(-0.5f, 3.040f, 0.6f), new Vector3(0.45f, 0.08f, 0.45f), false);   // vent
        kit.Set(Mat.Metal, new Color(0.6f, 0.6f, 0.62f, 1f));
        kit.Beam(new Vector3(0.6f, 0.6f, TailZ - 0.06f), new Vector3(0.6f, 2.95f, TailZ - 0.06f), 0.03f, null);
        kit.Beam(new Vector3(0.95f, 0.6f, TailZ - 0.06f), new Vector3(0.95f, 2.95f, TailZ - 0.06f), 0.03f, null);
        // Rungs start at 0.8 m and step 0.35 m while below 2.9, spanning the two rails at x 0.6
        // and 0.95.
        for (float z = 0.8f; z < 2.9f; z += 0.35f)   // rear ladder rungs
            kit.Beam(new Vector3(0.6f, z, TailZ - 0.06f), new Vector3(0.95f, z, TailZ - 0.06f), 0.025f, null);
        // Axles {−1.6, 2.45} match the two lofts' WheelT stations; the headlight anchors sit 5 cm
        // ahead of the cab lamps.
        return new Model
        { WheelR = 0.38f, Height = 3.0f, Body = kit.Commit(), Axles = { -1.6f, 2.45f },
            HeadLeft = new Vector3(0.75f, 1.00f, t2 + 0.05f), HeadRight = new Vector3(-0.75f, 1.00f, t2 + 0.05f),
            Axle = AxleMesh(0.38f, 1.9f, 0.22f, 0) };
    }

    /// <summary>Bus: 11.5 m long, 2.5 m wide, 3.05 m tall; the side window band is split
    /// by pillars every 1.15 m.</summary>
    private static Model Bus(int style)
    {
        // The bus is a single loft centred on z = 0, so its nose and tail faces are at ±5.75.
        var kit = new MeshKit();
        // WheelT 0.22 and 0.83 map to z = −3.22 and 3.795, the Axles values below. Top ramps from
        // 2.85 to 3.05 over the rear 1% and dips to 2.90 at the nose.
        var s = new Spec
        {
            L = 11.5f, W = 2.5f, WheelR = 0.48f, Clear = 0.32f,
            WheelT = new[] { 0.22f, 0.83f },
            Bottom = _ => 0.32f,
            Belt = t => t > 0.965f ? Lerp(1.10f, 0.90f, Ramp(t, 0.965f, 1f)) : 1.10f,
            Top = t => t < 0.010f ? Lerp(2.85f, 3.05f, t / 0.010f)
                     : t > 0.975f ? Lerp(3.05f, 2.90f, Ramp(t, 0.975f, 1f))
                     : 3.05f,
            Wb = t => 1.250f * (0.95f + 0.05f * Sm(t, 0f, 0.015f)) * (0.95f + 0.05f * Sm(t, 1f, 0.985f)),
            ZoneAt = t =>
            {
                // Screen from t 0.965 covers the last ≈0.4 m, where Belt also starts to fall.
                if (t > 0.965f) return Zone.Screen;        // driver window down to fascia
                if (t < 0.030f) return Zone.Body;          // rear end
                // z counts 1.15 m bays from t 0.03: t = 0.135 gives 1.05, a pillar, and t = 0.15
                // gives 1.2, side glass.
                float z = (t - 0.03f) * 11.5f / 1.15f;     // window bays
                // The first 10% of each bay, 0.115 m, is pillar, which is about four of Loft's
                // 1/400 scan steps.
                return z - MathF.Floor(z) < 0.10f ? Zone.Pillar : Zone.Side;
            },
        };
        s.Wr = t => s.Wb(t) * 0.99f;
        Loft(kit, s);
        // Half of the 11.5 m length.
        float bnx = 5.75f;  // nose/tail faces (z)
        kit.Set(Mat.Glass, new Color(0.06f, 0.07f, 0.08f, 1f));
        // Windscreen box covers roughly 1.2–2.8 m in height, just ahead of the nose face.
        kit.Box(new Vector3(0, 2.0f, bnx + 0.01f), new Vector3(2.3f, 1.6f, 0.02f), false);   // front windscreen
        // Door glass sits on the −x side, centred 1.2 m behind the nose.
        kit.Box(new Vector3(-1.262f, 1.550f, bnx - 1.2f), new Vector3(0.02f, 2.3f, 1.05f), false); // entry door glass
        // destination display
        kit.Set(Mat.Neon, new Color(1f, 0.6f, 0.1f, 1f));
        kit.Box(new Vector3(0, 2.85f, bnx + 0.02f), new Vector3(1.6f, 0.22f, 0.02f), false);
        Lamp(kit, new Vector3(0.95f, 0.65f, bnx), new Vector3(0.30f, 0.15f, 0.05f), Head, 1f); // big headlights
        Lamp(kit, new Vector3(-0.95f, 0.65f, bnx), new Vector3(0.30f, 0.15f, 0.05f), Head, 1f);
        Lamp(kit, new Vector3(1.05f, 0.8f, -bnx), new Vector3(0.20f, 0.40f, 0.05f), Tail, 0.75f); // rear tails
        Lamp(kit, new Vector3(-1.05f, 0.8f, -bnx), new Vector3(0.20f, 0.40f, 0.05f), Tail, 0.75f);
        kit.Set(Mat.CarPaint, AccentMark);  // livery stripes
        // The +x stripe runs almost the full length; the −x stripe is 9.9 m long and centred 0.6 m
        // rearward.
        kit.Box(new Vector3(1.256f, 0.85f, 0f), new Vector3(0.012f, 0.3f, 11.2f), false);
        kit.Box(new Vector3(-1.256f, 0.85f, -0.6f), new Vector3(0.012f, 0.3f, 9.9f), false);
        kit.Set(Mat.Matte, Trim);  // bumpers
        kit.Box(new Vector3(0, 0.45f, bnx - 0.04f), new Vector3(2.45f, 0.3f, 0.1f), false);
        kit.Box(new Vector3(0, 0.45f, -bnx + 0.04f), new Vector3(2.45f, 0.3f, 0.1f), false);
        kit.Set(Mat.Matte, new Color(0.2f, 0.2f, 0.22f, 1f));
        kit.Box(new Vector3(1.33f, 2.4f, bnx - 0.1f), new Vector3(0.06f, 0.3f, 0.1f), false); // rear-view mirrors
        kit.Box(new Vector3(-1.33f, 2.4f, bnx - 0.1f), new Vector3(0.06f, 0.3f, 0.1f), false);
        // Track 2.15 and tyre width 0.28 fit inside the 2.5 m body.
        return new Model { WheelR = 0.48f, Height = 3.05f, Body = kit.Commit(), Axles = { -3.22f, 3.7949998f },
            HeadLeft = new Vector3(0.95f, 0.65f, bnx + 0.05f), HeadRight = new Vector3(-0.95f, 0.65f, bnx + 0.05f),
            Axle = AxleMesh(0.48f, 2.15f, 0.28f, 0) };
    }
}
