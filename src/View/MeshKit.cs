/*
 * Accumulates triangles into per-material vertex buffers and turns them into a Godot ArrayMesh
 * with one surface per material. Every shape ends in Tri, Quad or QuadS. These fetch the buffer
 * for the current M, add vertices through Vtx (which applies the current transform X and stamps
 * Col, UV and UV2), and add indices in the engine's front-facing order. Higher-level shapes build
 * local frames with Push/Pop or Ortho and emit quads and fans in loops. Callers set state (X, M,
 * Col, UV2, UVFixed), emit shapes, call Commit, and call Clear before reusing the instance.
 */
using System;
using System.Collections.Generic;
using Godot;

namespace CampingManager.View;

/// <summary>
/// Immediate-mode mesh accumulation. One Commit() → one ArrayMesh with N surfaces.
/// Everything is measured in LOCAL space around origin; callers Push a transform first.
/// All helpers produce CCW-outward geometry; TriO/QuadO re-wind if a normal ends up pointing inward.
/// </summary>
public sealed class MeshKit
{
    private sealed class Buf
    {
        public readonly List<Vector3> V = new(), N = new();
        public readonly List<Color> C = new();
        public readonly List<Vector2> UV = new(), UV2 = new();
        public readonly List<int> I = new();
    }

    /// <summary>
    /// Keyed by the integer value of M; B() creates a bucket on first use.
    /// </summary>
    private readonly Dictionary<int, Buf> _bufs = new();
    /// <summary>
    /// Saved values of X, one per Push. Pop restores the latest, so each Push needs a matching Pop,
    /// and popping an empty stack throws.
    /// </summary>
    private readonly Stack<Transform3D> _stack = new();

    /// <summary>
    /// Current local-to-mesh transform: Vtx applies it to positions and its Basis to normals.
    /// </summary>
    public Transform3D X = Transform3D.Identity;
    public Color Col = Colors.White;
    public Mat M = Mat.Matte;

    /// <summary>Constant UV2 written to every vertex, for per-instance variation in shaders.</summary>
    public Vector2 UV2;

    /// <summary>Fixed UV that replaces the generated UVs while set.</summary>
    public Vector2? UVFixed;

    /// <summary>
    /// True only until some shape reaches B(); shapes that return early before that (degenerate
    /// triangles, zero-length beams or cylinders) leave it true.
    /// </summary>
    public bool Empty => _bufs.Count == 0;

    // ---------- transform stack ----------
    public void Push(Transform3D local) { _stack.Push(X); X = X * local; }
    /// <summary>
    /// Rotates by yaw radians about +Y, then offsets. Because Push composes X * local, both offset
    /// and yaw are taken in the current frame, so nested pushes accumulate.
    /// </summary>
    public void Push(Vector3 offset, float yaw = 0) => Push(new Transform3D(new Basis(Vector3.Up, yaw), offset));
    public void Pop() => X = _stack.Pop();

    /// <summary>
    /// Returns this for chaining. M picks the bucket for later shapes, and Col is stamped into each
    /// new vertex.
    /// </summary>
    public MeshKit Set(Mat m, Color c) { M = m; Col = c; return this; }

    /// <summary>
    /// Returns the bucket for the current M, so changing M between shapes routes them into separate
    /// surfaces.
    /// </summary>
    private Buf B()
    {
        int k = (int)M;
        if (!_bufs.TryGetValue(k, out var b)) _bufs[k] = b = new Buf();
        return b;
    }

    /// <summary>
    /// Appends one vertex and returns its index within that bucket. Vertices are never shared
    /// between shapes, so each quad adds four and each triangle three.
    /// </summary>
    private int Vtx(Buf b, Vector3 p, Vector3 n, Vector2 uv)
    {
        b.V.Add(X * p);
        // Normals take only the basis, so translation doesn't move them.
        Vector3 nn = X.Basis * n;
        // Degenerate normal (zero-length inside shader normalize) — fall back to up.
        b.N.Add(nn.LengthSquared() > 1e-12f ? nn.Normalized() : Vector3.Up);
        b.C.Add(Col);
        // While UVFixed is set, it replaces the generated uv on every vertex.
        b.UV.Add(UVFixed ?? uv);
        b.UV2.Add(UV2);
        return b.V.Count - 1;
    }

    // ---------- PRIMITIVES ----------
    /// <summary>Single triangle; winding defines face normal.</summary>
    public void Tri(Vector3 a, Vector3 b, Vector3 c)
    {
        // Face normal from the winding a→b→c; triangles whose cross product is shorter than about
        // 1e-7 add nothing.
        Vector3 n = (b - a).Cross(c - a);
        if (n.LengthSquared() < 1e-14f) return; // skip degenerate
        n = n.Normalized();
        var d = B();
        // Planar UV in local coordinates before X is applied: u = x + z, v = y, so a point at x =
        // 2, y = 3, z = 1 gets (3, 3).
        int i0 = Vtx(d, a, n, new Vector2(a.X + a.Z, a.Y));
        int i1 = Vtx(d, b, n, new Vector2(b.X + b.Z, b.Y));
        int i2 = Vtx(d, c, n, new Vector2(c.X + c.Z, c.Y));
        d.I.Add(i0); d.I.Add(i2); d.I.Add(i1); // CW in Godot = front-facing
    }

    /// <summary>Single triangle, winding corrected to face <paramref name="outward"/>.</summary>
    public void TriO(Vector3 a, Vector3 b, Vector3 c, Vector3 outward)
    {
        Vector3 n = (b - a).Cross(c - a);
        // Swapping b and c reverses the winding and so the face normal; a dot product of exactly
        // zero keeps the given order.
        if (n.Dot(outward) < 0) Tri(a, c, b);
        else Tri(a, b, c);
    }

    /// <summary>Planar quad; assumes a,b,c,d are CCW-from-outside.</summary>
    public void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
    {
        // average the two triangle normals — robust against non-planar quads
        Vector3 n = (b - a).Cross(c - a) + (c - a).Cross(d - a);
        // Zero-area or fully folded quads are dropped.
        if (n.LengthSquared() < 1e-14f) return;
        n = n.Normalized();
        var k = B();
        Vector3 ab = b - a, ad = d - a;
        // UVs are in local units: u runs 0..|ab| along a→b and v runs 0..|ad| along a→d, so a 2×1
        // wall gets UVs up to (2, 1). This assumes a roughly rectangular quad.
        float w = ab.Length(), h = ad.Length();
        int i0 = Vtx(k, a, n, new Vector2(0, 0));
        int i1 = Vtx(k, b, n, new Vector2(w, 0));
        int i2 = Vtx(k, c, n, new Vector2(w, h)); // engine CW = front-facing
        int i3 = Vtx(k, d, n, new Vector2(0, h));
        // Two triangles, a-c-b and a-d-c, share the diagonal a–c.
        k.I.Add(i0); k.I.Add(i2); k.I.Add(i1);
        k.I.Add(i0); k.I.Add(i3); k.I.Add(i2);
    }

    public void QuadO(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 outward)
    {
        // Orientation is judged from the first triangle a,b,c alone; reordering to a,d,c,b flips
        // the whole quad.
        Vector3 n = (b - a).Cross(c - a);
        if (n.Dot(outward) < 0) Quad(a, d, c, b);
        else Quad(a, b, c, d);
    }

    /// <summary>Quad with per-corner normals — the workhorse for smooth revolved surfaces.</summary>
    public void QuadS(Vector3 a, Vector3 b, Vector3 c, Vector3 d,
                      Vector3 na, Vector3 nb, Vector3 nc, Vector3 nd,
                      Vector2? uv0 = null, Vector2? uv1 = null)
    {
        Vector3 n = (b - a).Cross(c - a) + (c - a).Cross(d - a);
        // uv0 and uv1 are opposite corners of the UV rectangle, defaulting to 0..1. Corner a gets
        // uv0, c gets uv1, and b and d take the mixed corners.
        Vector2 t0 = uv0 ?? Vector2.Zero, t1 = uv1 ?? Vector2.One;
        Vector2 ua = t0, ub = new(t1.X, t0.Y), uc = t1, ud = new(t0.X, t1.Y);
        // If the geometric normal disagrees with the summed corner normals, b and d swap along
        // with their normals and UVs. This reverses the winding while each vertex keeps its own
        // data. There is no degenerate check, so collapsed quads such as pole rows of a sphere
        // still emit vertices.
        if (n.Dot(na + nb + nc + nd) < 0)
        { (b, d) = (d, b); (nb, nd) = (nd, nb); (ub, ud) = (ud, ub); }
        var k = B();
        int i0 = Vtx(k, a, na, ua), i1 = Vtx(k, b, nb, ub), i2 = Vtx(k, c, nc, uc), i3 = Vtx(k, d, nd, ud);
        k.I.Add(i0); k.I.Add(i2); k.I.Add(i1);
        k.I.Add(i0); k.I.Add(i3); k.I.Add(i2);
    }

    /// <summary>Double-sided quad — for sail cloth, decals, grass cards.</summary>
    public void Quad2(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
    {
        // The reversed call adds a second set of four vertices whose normal faces the other way.
        Quad(a, b, c, d);
        Quad(a, d, c, b);
    }

    // ---------- SOLIDS ----------
    public void Box(Vector3 c, Vector3 s, bool bottom = false)
    {
        // c is the centre and s the full size; h is the half extent.
        Vector3 h = s * 0.5f;
        BoxMinMax(c - h, c + h, bottom);
    }

    public void BoxMinMax(Vector3 lo, Vector3 hi, bool bottom = false)
    {
        float x0 = lo.X, y0 = lo.Y, z0 = lo.Z, x1 = hi.X, y1 = hi.Y, z1 = hi.Z;
        // Only the −Y face is optional, so a box gets five quads when bottom is false and six when
        // it is true.
        Quad(new(x0, y1, z0), new(x0, y1, z1), new(x1, y1, z1), new(x1, y1, z0));                // +Y
        if (bottom) Quad(new(x0, y0, z0), new(x1, y0, z0), new(x1, y0, z1), new(x0, y0, z1));    // -Y
        Quad(new(x1, y0, z0), new(x1, y1, z0), new(x1, y1, z1), new(x1, y0, z1));                // +X
        Quad(new(x0, y0, z0), new(x0, y0, z1), new(x0, y1, z1), new(x0, y1, z0));                // -X
        Quad(new(x0, y0, z1), new(x1, y0, z1), new(x1, y1, z1), new(x0, y1, z1));                // +Z
        Quad(new(x0, y0, z0), new(x0, y1, z0), new(x1, y1, z0), new(x1, y0, z0));                // -Z
    }

    /// <summary>Box rotated by <paramref name="yaw"/> about +Y around its centre. For walls etc.</summary>
    public void BoxYaw(Vector3 c, Vector3 s, float yaw, bool bottom = false)
    {
        // The box is built at the pushed origin, so yaw turns it about its own centre.
        Push(c, yaw);
        Box(Vector3.Zero, s, bottom);
        Pop();
    }

    /// <summary>Rotated box connecting two arbitrary points. Length along A→B, rectangular cross-section.</summary>
    public void Beam(Vector3 a, Vector3 b, float thick, float? depth = null)
    {
        Vector3 e = b - a;
        float len = e.Length();
        if (len < 1e-5f) return;
        Vector3 ax = e / len;
        // For near-vertical beams, ax × Up would be almost zero, so Forward is used as the
        // reference instead.
        Vector3 up = MathF.Abs(ax.Y) > 0.95f ? Vector3.Forward : Vector3.Up;
        Vector3 t1 = ax.Cross(up).Normalized(), t2 = t1.Cross(ax).Normalized();
        // The columns t1, t2 and ax map local X, Y and Z, so the box's Z size lies along A→B.
        // Example: a = (0,0,0) and b = (0,0,2) give ax = (0,0,1), t1 = (−1,0,0), t2 = (0,1,0),
        // centre (0,0,1) and length 2.
        var basis = new Basis(t1, t2, ax);
        Push(new Transform3D(basis, (a + b) * 0.5f));
        // thick spans t1 and depth (defaulting to thick) spans t2; bottom: true closes both ends.
        Box(Vector3.Zero, new(thick, depth ?? thick, len), bottom: true);
        Pop();
    }

    /// <summary>
    /// Produces two unit vectors perpendicular to axis and to each other, assuming axis is unit
    /// length. The reference switches to Right when axis is near-vertical so the cross product
    /// stays well defined.
    /// </summary>
    private static void Ortho(Vector3 axis, out Vector3 u, out Vector3 v)
    {
        Vector3 r = MathF.Abs(axis.Y) < 0.9f ? Vector3.Up : Vector3.Right;
        u = axis.Cross(r).Normalized();
        v = axis.Cross(u).Normalized();
    }

    /// <summary>Tapered cylinder with optional caps.</summary>
    public void Cyl(Vector3 a, Vector3 b, float ra, float rb, int seg = 10, bool capA = true, bool capB = true)
    {
        Vector3 ax = b - a;
        float len = ax.Length();
        if (len < 1e-5f) return;
        ax /= len;
        Ortho(ax, out var u, out var v);
        var k = B();
        // For ra = 1, rb = 0.5 and len = 1, slope is 0.5, so each side normal is d + 0.5·ax
        // normalized. It tilts toward b, as the surface of a cone narrowing toward b does.
        float slope = (ra - rb) / len; // outward normal tilt from taper

        for (int i = 0; i < seg; i++)
        {
            float t0 = i / (float)seg * MathF.Tau, t1 = (i + 1) / (float)seg * MathF.Tau;
            Vector3 d0 = u * MathF.Cos(t0) + v * MathF.Sin(t0);
            Vector3 d1 = u * MathF.Cos(t1) + v * MathF.Sin(t1);
            Vector3 n0 = (d0 + ax * slope).Normalized(), n1 = (d1 + ax * slope).Normalized();
            // One quad per segment from ring a to ring b. u runs i/seg around the circumference,
            // and v runs from 0 at a to 1 at b.
            QuadS(a + d0 * ra, a + d1 * ra, b + d1 * rb, b + d0 * rb, n0, n1, n1, n0,
                  new Vector2((float)i / seg, 0f), new Vector2((float)(i + 1) / seg, 1f));
        }

        // A cap is skipped where the radius is near zero, such as a cone tip; cap A faces −ax and
        // cap B faces +ax.
        if (capA && ra > 1e-4f) Fan(a, -ax, u, v, ra, seg);
        if (capB && rb > 1e-4f) Fan(b, ax, u, v, rb, seg);
    }

    /// <summary>
    /// Emits seg triangles from centre c to a rim of radius r in the u,v plane. TriO turns each one
    /// to face n, whichever way u and v run.
    /// </summary>
    private void Fan(Vector3 c, Vector3 n, Vector3 u, Vector3 v, float r, int seg)
    {
        for (int i = 0; i < seg; i++)
        {
            float t0 = i / (float)seg * MathF.Tau, t1 = (i + 1) / (float)seg * MathF.Tau;
            Vector3 p0 = c + (u * MathF.Cos(t0) + v * MathF.Sin(t0)) * r;
            Vector3 p1 = c + (u * MathF.Cos(t1) + v * MathF.Sin(t1)) * r;
            TriO(c, p0, p1, n);
        }
    }

    public void Disc(Vector3 c, float r, Vector3 normal, int seg = 16)
    {
        // The disc lies in the plane through c perpendicular to normal; normal is normalized for
        // both Ortho and the facing hint.
        Ortho(normal.Normalized(), out var u, out var v);
        Fan(c, normal.Normalized(), u, v, r, seg);
    }

    /// <summary>Full or partial sphere; <paramref name="r"/> = radii per axis (ellipsoid supported).</summary>
    public void Sphere(Vector3 c, Vector3 r, int seg = 12, int rings = 8, float lat0 = -1f, float lat1 = 1f)
    {
        // Pos gives a unit-sphere point at longitude t and latitude p; P scales it per axis by r
        // and offsets it by c.
        Vector3 Pos(float t, float p) => new(MathF.Cos(p) * MathF.Sin(t), MathF.Sin(p), MathF.Cos(p) * MathF.Cos(t));
        Vector3 P(Vector3 s) => c + s * r;
        // For a point c + s·r on an ellipsoid, the normal direction is s / r per axis; radii are
        // floored at 1e-4 to avoid dividing by zero.
        Vector3 Nm(Vector3 s) => new Vector3(s.X / MathF.Max(r.X, 1e-4f),
                                             s.Y / MathF.Max(r.Y, 1e-4f),
                                             s.Z / MathF.Max(r.Z, 1e-4f)).Normalized();

        // lat0 and lat1 are sines of latitude, meaning heights on the unit sphere, so lat0 = 0 and
        // lat1 = 1 give the upper hemisphere. Rings are spaced evenly in angle between them, and
        // partial spheres are left open.
        float p0 = MathF.Asin(Math.Clamp(lat0, -1f, 1f)), p1 = MathF.Asin(Math.Clamp(lat1, -1f, 1f));
        for (int j = 0; j < rings; j++)
        {
            float a = p0 + (p1 - p0) * j / rings, b = p0 + (p1 - p0) * (j + 1) / rings;
            for (int i = 0; i < seg; i++)
            {
                float t0 = i / (float)seg * MathF.Tau, t1 = (i + 1) / (float)seg * MathF.Tau;
                Vector3 v00 = Pos(t0, a), v10 = Pos(t1, a), v11 = Pos(t1, b), v01 = Pos(t0, b);
                QuadS(P(v00), P(v10), P(v11), P(v01), Nm(v00), Nm(v10), Nm(v11), Nm(v01));
            }
        }
    }

    /// <summary>Surface of revolution about +Y at origin-local <paramref name="c"/>.
    /// <paramref name="prof"/>: (radius, height) pairs, radii ≥ 0. Caps optional & auto-skipped at r=0.</summary>
    public void Lathe(Vector3 c, IList<Vector2> prof, int seg = 14, bool capBottom = false, bool capTop = true)
    {
        // Each adjacent pair of profile points becomes a band of seg quads; a profile with fewer
        // than two points emits no bands.
        for (int j = 0; j < prof.Count - 1; j++)
        {
            Vector2 p0 = prof[j], p1 = prof[j + 1];
            Vector2 d = p1 - p0;
            // Outward profile normal (rotate segment 90° toward +r)
            Vector2 nrm = new(d.Y, -d.X);
            if (nrm.LengthSquared() < 1e-10f) continue; // degenerate segment, skip
            nrm = nrm.Normalized();

            for (int i = 0; i < seg; i++)
            {
                float t0 = i / (float)seg * MathF.Tau, t1 = (i + 1) / (float)seg * MathF.Tau;
                // Horizontal unit directions at angles t0 and t1, measured from +Z toward +X.
                Vector3 s0 = new(MathF.Sin(t0), 0, MathF.Cos(t0)), s1 = new(MathF.Sin(t1), 0, MathF.Cos(t1));
                Vector3 n0 = s0 * nrm.X + Vector3.Up * nrm.Y, n1 = s1 * nrm.X + Vector3.Up * nrm.Y;
                QuadS(c + s0 * p0.X + Vector3.Up * p0.Y, c + s1 * p0.X + Vector3.Up * p0.Y,
                      c + s1 * p1.X + Vector3.Up * p1.Y, c + s0 * p1.X + Vector3.Up * p1.Y,
                      n0, n1, n1, n0);
            }
        }

        // Caps use the first and last profile points and are skipped where the radius there is
        // near zero.
        if (capBottom && prof[0].X > 1e-4f) Disc(c + Vector3.Up * prof[0].Y, prof[0].X, Vector3.Down, seg);
        if (capTop && prof[^1].X > 1e-4f) Disc(c + Vector3.Up * prof[^1].Y, prof[^1].X, Vector3.Up, seg);
    }

    /// <summary>Arbitrary polygon prism in XZ. <paramref name="poly"/> is CCW when viewed from +Y.</summary>
    public void Extrude(IList<Vector2> poly, float y0, float y1, bool top = true, bool bottom = false, bool sides = true)
    {
        // The points are copied into an array for Geometry2D; the Y of each Vector2 becomes world
        // Z.
        var pts = new Vector2[poly.Count];
        for (int i = 0; i < poly.Count; i++) pts[i] = poly[i];

        if (top || bottom)
        {
            int[] tris = Geometry2D.TriangulatePolygon(pts);
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                var a = pts[tris[i]]; var b = pts[tris[i + 1]]; var c = pts[tris[i + 2]];
                // TriO turns the top toward +Y and the bottom toward −Y, whatever order the
                // triangulation returns.
                if (top) TriO(new(a.X, y1, a.Y), new(b.X, y1, b.Y), new(c.X, y1, c.Y), Vector3.Up);
                if (bottom) TriO(new(a.X, y0, a.Y), new(b.X, y0, b.Y), new(c.X, y0, c.Y), Vector3.Down);
            }
        }

        if (!sides) return;

        for (int i = 0; i < pts.Length; i++)
        {
            // The modulo joins the last point back to the first to close the prism.
            Vector2 p0 = pts[i], p1 = pts[(i + 1) % pts.Length];
            Vector2 d = p1 - p0;
            // The edge is rotated 90° to get its normal. A probe 0.01 past the edge midpoint then
            // checks whether the normal faces out, so sides come out right for either polygon
            // winding.
            Vector2 n = new Vector2(d.Y, -d.X).Normalized();
            // flip the side normal if it points into the polygon
            if (Geometry2D.IsPointInPolygon((p0 + p1) * 0.5f + n * 0.01f, pts))
                n = -n;
            QuadO(new(p0.X, y0, p0.Y), new(p1.X, y0, p1.Y), new(p1.X, y1, p1.Y), new(p0.X, y1, p0.Y),
                  new(n.X, 0, n.Y));
        }
    }

    /// <summary>Pitched roof with overhang; <paramref name="overhang"/> extends the slopes past the walls.</summary>
    public void GableRoof(Vector3 c, float w, float d, float eave, float ridge, float overhang,
        Mat roofMat, Color roofCol, Mat gableMat, Color gableCol, float thick = 0.12f)
    {
        // The ridge runs along X at c.Z; w and d are the wall sizes along X and Z, and hw and hd
        // add the overhang to both.
        float hw = w * 0.5f + overhang;
        float hd = d * 0.5f + overhang;
        float hdw = d * 0.5f;          // gable half-span before overhang
        // Extending the slopes by the overhang lowers the eave by slope × overhang.
        float eaveY = c.Y + eave - (ridge - eave) / hdw * overhang;
        float Y = c.Y + ridge;
        float x0 = c.X - hw, x1 = c.X + hw;
        var R0 = new Vector3(x0, Y, c.Z); var R1 = new Vector3(x1, Y, c.Z);
        var E0f = new Vector3(x0, eaveY, c.Z + hd); var E1f = new Vector3(x1, eaveY, c.Z + hd);
        var E0b = new Vector3(x0, eaveY, c.Z - hd); var E1b = new Vector3(x1, eaveY, c.Z - hd);

        // Saved here and restored at the end, so the roof leaves the caller's M and Col unchanged.
        var oldM = M; var oldC = Col;

        // ---- slopes ----
        Set(roofMat, roofCol);
        // Front and back slopes run from ridge R0–R1 down to the eaves at +hd and −hd; the hints
        // point up and outward.
        QuadO(R0, R1, E1f, E0f, new Vector3(0, 1, 1));
        QuadO(R0, R1, E1b, E0b, new Vector3(0, 1, -1));

        // fascia / soffit: the slope is a THICK plane, not a sheet
        var th = Vector3.Down * thick;
        // Fascia strips close the eave edges between each slope and its copy offset down by thick.
        QuadO(E0f + th, E1f + th, E1f, E0f, Vector3.Back);
        QuadO(E0b + th, E1b + th, E1b, E0b, Vector3.Forward);
        // Undersides of the two slabs, with hints pointing down and slightly toward the ridge so
        // each faces below its slope.
        QuadO(R0 + th, R1 + th, E1f + th, E0f + th, new Vector3(0, -1, -.2f));
        QuadO(R0 + th, R1 + th, E1b + th, E0b + th, new Vector3(0, -1, .2f));
        // Each slab end is closed by two triangles spanning the thickness between its top edge and
        // the offset copy.
        TriO(R0, E0f, E0f + th, Vector3.Left); TriO(R0, R0 + th, E0f + th, Vector3.Left);
        TriO(R0, E0b, E0b + th, Vector3.Left); TriO(R0, R0 + th, E0b + th, Vector3.Left);
        TriO(R1, E1f, E1f + th, Vector3.Right); TriO(R1, R1 + th, E1f + th, Vector3.Right);
        TriO(R1, E1b, E1b + th, Vector3.Right); TriO(R1, R1 + th, E1b + th, Vector3.Right);

        // ---- gable triangles ----
        Set(gableMat, gableCol);
        // Gables sit at the wall ends x = ±w/2, spanning the wall depth without overhang from eave
        // height up to a tip 0.02 below the ridge.
        float hw0 = w * 0.5f;
        TriO(new(c.X - hw0, c.Y + eave, c.Z - hdw), new(c.X - hw0, c.Y + eave, c.Z + hdw), new(c.X - hw0, Y - 0.02f, c.Z), Vector3.Left);
        TriO(new(c.X + hw0, c.Y + eave, c.Z - hdw), new(c.X + hw0, c.Y + eave, c.Z + hdw), new(c.X + hw0, Y - 0.02f, c.Z), Vector3.Right);

        M = oldM; Col = oldC;
    }

    /// <summary>Torus around an arbitrary axis through <paramref name="c"/>.
    /// <paramref name="R"/> = centre-line radius, <paramref name="r"/> = tube radius.</summary>
    public void Torus(Vector3 c, Vector3 axis, float R, float r, int seg = 16, int sides = 8)
    {
        // Normalized first because Ortho expects a unit axis.
        axis = axis.Normalized();
        Ortho(axis, out var u, out var v);
        // tube gives the unit surface normal at tube angle s, combining the radial direction q and
        // the axis. The surface point is c + q·R + normal·r.
        Vector3 tube(Vector3 q, float s) => q * MathF.Cos(s) + axis * MathF.Sin(s);
        // seg steps around the axis and sides around the tube, giving seg × sides quads.
        for (int i = 0; i < seg; i++)
        {
            float a0 = i / (float)seg * MathF.Tau, a1 = (i + 1) / (float)seg * MathF.Tau;
            Vector3 q0 = u * MathF.Cos(a0) + v * MathF.Sin(a0);
            Vector3 q1 = u * MathF.Cos(a1) + v * MathF.Sin(a1);
            for (int j = 0; j < sides; j++)
            {
                float s0 = j / (float)sides * MathF.Tau, s1 = (j + 1) / (float)sides * MathF.Tau;
                Vector3 n00 = tube(q0, s0), n10 = tube(q1, s0);
                Vector3 n11 = tube(q1, s1), n01 = tube(q0, s1);
                QuadS(c + q0 * R + n00 * r, c + q1 * R + n10 * r,
                      c + q1 * R + n11 * r, c + q0 * R + n01 * r,
                      n00, n10, n11, n01);
            }
        }
    }

    /// <summary>Horizontal strip along a polyline. Miter joins via averaged segment sides.
    /// <paramref name="colorAt"/> lets the palette shade run per-segment.</summary>
    public void Ribbon(IList<Vector3> pts, float width, bool closed, Func<int, Color>? colorAt = null)
    {
        // Returns the horizontal unit vector 90° from the XZ direction p0→p1; coincident points
        // fall back to Forward, so the result is never zero.
        Vector3 Side(Vector3 p0, Vector3 p1)
        {
            Vector3 d = new(p1.X - p0.X, 0, p1.Z - p0.Z);
            if (d.LengthSquared() < 1e-8f) d = Vector3.Forward;
            d = d.Normalized();
            return new Vector3(-d.Z, 0, d.X);
        }

        int n = pts.Count;
        // A closed ribbon adds a segment from the last point back to the first. An open ribbon
        // with fewer than two points emits nothing.
        int segs = closed ? n : n - 1;
        for (int i = 0; i < segs; i++)
        {
            Vector3 a = pts[i], b = pts[(i + 1) % n];
            // Neighbours wrap by modulo. At the ends of an open ribbon the wrapped neighbour goes
            // unused, because sa and sb fall back to the segment's own side there.
            Vector3 p0 = pts[(i - 1 + n) % n], p2 = pts[(i + 2) % n];
            // At interior joints the two adjacent side vectors are averaged, so neighbouring quads
            // share edge endpoints. Each point keeps its Y, and the strip extends width/2 to each
            // side in XZ.
            Vector3 sa = (closed || i > 0) ? (Side(p0, a) + Side(a, b)).Normalized() : Side(a, b);
            Vector3 sb = (closed || i < segs - 1) ? (Side(a, b) + Side(b, p2)).Normalized() : Side(a, b);
            // colorAt overwrites Col, and the last colour stays set after Ribbon returns.
            if (colorAt != null) Col = colorAt(i);
            // Up as the hint makes the strip face upward whichever way the polyline runs.
            QuadO(a - sa * width * 0.5f, b - sb * width * 0.5f, b + sb * width * 0.5f, a + sa * width * 0.5f, Vector3.Up);
        }
    }

    // ---------- COMMIT ----------
    /// <summary>Build one ArrayMesh surface per material bucket.
    /// <paramref name="into"/> lets chunked callers append into one mesh.</summary>
    public ArrayMesh Commit(Material? overrideMat = null, ArrayMesh? into = null)
    {
        // The buffers are not cleared, so a later Commit includes this geometry again unless Clear
        // runs in between.
        var mesh = into ?? new ArrayMesh();
        // Buckets are emitted in ascending material value, so surface order doesn't depend on
        // dictionary order.
        var keys = new List<int>(_bufs.Keys);
        keys.Sort();
        foreach (int k in keys)
        {
            var b = _bufs[k];
            if (b.I.Count == 0) continue;
            var arr = new Godot.Collections.Array();
            // The array needs ArrayType.Max slots; unused slots stay null.
            arr.Resize((int)Mesh.ArrayType.Max);
            arr[(int)Mesh.ArrayType.Vertex] = b.V.ToArray();
            arr[(int)Mesh.ArrayType.Normal] = b.N.ToArray();
            arr[(int)Mesh.ArrayType.Color] = b.C.ToArray();
            arr[(int)Mesh.ArrayType.TexUV] = b.UV.ToArray();
            arr[(int)Mesh.ArrayType.TexUV2] = b.UV2.ToArray();
            arr[(int)Mesh.ArrayType.Index] = b.I.ToArray();
            mesh.AddSurfaceFromArrays(Mesh.PrimitiveType.Triangles, arr);
            // The new surface is always the last one, including when appending to an existing
            // mesh. overrideMat, if given, replaces the per-material lookup for every surface.
            mesh.SurfaceSetMaterial(mesh.GetSurfaceCount() - 1, overrideMat ?? Mats.Get((Mat)k));
        }
        return mesh;
    }

    /// <summary>
    /// Drops only the buffers; X, the stack, M, Col, UV2 and UVFixed keep their values.
    /// </summary>
    public void Clear() => _bufs.Clear();

    /// <summary>Total accumulated vertices across all buckets — chunk-budget heuristic input.</summary>
    public int VertexCount
    {
        get
        {
            int n = 0;
            // Counts per-shape vertices, duplicates included; for example, a Box with bottom: true
            // adds 24.
            foreach (var b in _bufs.Values) n += b.V.Count;
            return n;
        }
    }
}
