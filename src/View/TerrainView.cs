/*
 * Renders the ground around the simulated world and keeps it in step with the sim. A signed
 * shore-distance field is computed once from the terrain grid. It drives a heightfield mesh that
 * reaches far past the map and gains hills outside it. Two blurred splat textures (materials per
 * texel) and one per-cell dynamic texture (wear, decks, parcels) are shared by the ground and
 * grass shaders. A water plane, a camera-following grass patch, wheat instances and litter
 * instances sit on top. World events only set dirty flags, and _Process repaints textures and
 * litter on throttled timers.
 */
using System;
using System.Collections.Generic;
using CampingManager.Core;
using CampingManager.Sim;
using Godot;
using Noise = CampingManager.Core.Noise;

namespace CampingManager.View;

public sealed partial class TerrainView : Node3D
{
    /// <summary>
    /// Margin extra cells surround the map on every side and repeat the nearest edge terrain;
    /// TexPerCell is texels per 3 m cell, so a 100×80 map becomes 148×128 extended cells and a
    /// 592×512 splat.
    /// </summary>
    public const int Margin = 24, TexPerCell = 4;
    public const float WaterY = -0.3f;
    /// <summary>
    /// Metres the ground mesh extends beyond the extended rectangle on each side, in steps that
    /// grow outward.
    /// </summary>
    private const float FarReach = 1600f;
    /// <summary>
    /// Fixed instance budget for litter: RefreshLitter stops placing pieces once this many are
    /// used.
    /// </summary>
    private const int MaxLitter = 4000;
    /// <summary>
    /// GrassSpacing × GrassN gives a 75 m square patch of 22,500 blade instances.
    /// </summary>
    private const float GrassSpacing = 0.5f;
    private const int GrassN = 150;

    // splat channels: 0–3 in splat_a, 4–7 in splat_b
    private const int Sand = 0, Mud = 1, RoadCh = 2, Tar = 3, ForestCh = 4, WheatCh = 5, Pave = 6, PathCh = 7;

    /// <summary>
    /// Litter tint is picked per piece by a hash into this table.
    /// </summary>
    private static readonly Godot.Color[] LitterColors =
    {
        new(0.95f,0.95f,0.92f), new(0.85f,0.15f,0.12f), new(0.2f,0.45f,0.85f),
        new(0.95f,0.8f,0.2f), new(0.3f,0.7f,0.3f), new(0.75f,0.6f,0.45f),
    };
    public static readonly Rect2 PoolBasin = new(-5.6f, -3.9f, 11.2f, 5.2f);

    private readonly World _w;
    /// <summary>
    /// Extended grid size in cells, map size plus Margin on both sides.
    /// </summary>
    private readonly int _ew, _eh;
    /// <summary>
    /// Derived once in _Ready from the terrain and not recomputed when cells change, so heights
    /// follow the initial shoreline.
    /// </summary>
    private float[] _sd;                       // signed shore distance per CELL (+ land / − water), world metres
    private Image _splatAImg, _splatBImg, _dynImg;
    private ImageTexture _splatA, _splatB, _dyn;
    /// <summary>
    /// Raw RGBA bytes behind the textures: _a and _b are TW×TH blurred splat data, _d is one texel
    /// per extended cell; the Images are rebuilt from these with SetData.
    /// </summary>
    private byte[] _a, _b, _d;
    private ShaderMaterial _groundMat, _grassMat, _waterMat;
    private MultiMeshInstance3D _grass, _litter;
    private MultiMesh _litterMM;
    /// <summary>
    /// Dirty flags only request a repaint; _Process decides when it happens.
    /// </summary>
    private bool _splatDirty;
    private bool _dynDirty = true;
    /// <summary>
    /// Per-parcel alpha for the dynamic texture: 255 for a reachable parcel for sale, 110 for an
    /// unreachable one for sale, 0 otherwise.
    /// </summary>
    private byte[] _buyable;
    private float _splatTimer, _dynTimer, _litterTimer;

    /// <summary>
    /// Extended size is fixed here, so a world resize needs a new TerrainView.
    /// </summary>
    public TerrainView(World w)
    { _w = w; _ew = w.W + Margin * 2; _eh = w.H + Margin * 2; Name = "Terrain"; }

    /// <summary>
    /// Order matters: the shore field must exist before BuildGround samples HeightAt, and the
    /// textures must exist before the ground and grass materials bind them.
    /// </summary>
    public override void _Ready()
    {
        ComputeShoreDistance();
        BuildTextures();
        BuildGround();
        BuildWater();
        BuildGrass();
        BuildWheat();
        BuildLitter();
        UpdateHoles();
        // A cell change only affects material painting, while structure changes also alter deck
        // flags in the dynamic texture.
        _w.CellChanged += (_) => _splatDirty = true;
        _w.StructureAdded += (_) => { _splatDirty = true; _dynDirty = true; UpdateHoles(); };
        _w.StructureRemoved += (_) => { _splatDirty = true; _dynDirty = true; UpdateHoles(); };
        _w.ParcelsChanged += () => _dynDirty = true;
    }

    // ---------------- cell access with the extended margin ----------------

    private (int x, int z) MapCell(int ex, int ez)
        => ((int)Math.Clamp(ex - Margin, 0, _w.W - 1), (int)Math.Clamp(ez - Margin, 0, _w.H - 1));

    /// <summary>
    /// Because MapCell clamps, margin cells report the terrain of the nearest edge cell; ex = 0
    /// reads map column 0.
    /// </summary>
    private Terrain TerAt(int ex, int ez) { var (x, z) = MapCell(ex, ez); return _w.Ter[_w.Idx(x, z)]; }
    private bool IsWaterCell(int ex, int ez) { var (x, z) = MapCell(ex, ez); return _w.Ter[_w.Idx(x, z)] == Terrain.Water; }
    /// <summary>
    /// World-space rectangle of the extended grid in metres, passed to shaders so they can map
    /// positions to texture UVs; with Margin 24 it starts at −72 m.
    /// </summary>
    public Vector4 Rect => new(-Margin * 3f, -Margin * 3f,
                               _ew * 3f, _eh * 3f); // x0,z0,w,d  (one cell = 3 m)

    // ============================================================
    //  COAST-AWARE HEIGHTFIELD
    // ============================================================
    //
    // The shore distance is a chamfer distance transform over the 3 m cells (margin
    // included), signed positive on land and negative in the water. The ground mesh is
    // sampled from it bilinearly on a 1.5 m grid that widens with growing steps beyond
    // the map, and gets procedural hills outside the map, away from the shore.

    private void ComputeShoreDistance()
    {
        // d1 holds distance to water (0 on water cells) and d2 distance to land (0 on land); 1e6
        // stands for unreached.
        var n = (_ew) * (_eh);
        var d1 = new float[n]; var d2 = new float[n]; // distance to water / to land
        for (int z = 0; z < _eh; z++)
            for (int x = 0; x < _ew; x++)
            {
                bool wet = IsWaterCell(x, z);
                d1[z * _ew + x] = wet ? 0f : 1e6f;
                d2[z * _ew + x] = wet ? 1e6f : 0f;
            }
        // Chamfer results are in cell units; the loop below turns them into metres with the
        // shoreline at the cell edge, so a land cell next to water gets (1 − .5) × 3 = +1.5 m and
        // the water cell beside it −1.5 m.
        Chamfer(d1); Chamfer(d2);
        _sd = new float[n];
        for (int i = 0; i < n; i++)
            _sd[i] = d1[i] > 0 ? (d1[i] - .5f) * 3f : -(d2[i] - .5f) * 3f;
    }

    /// <summary>
    /// Two-pass 8-neighbour chamfer transform with weights 1 and √2 (1.4142); each cell becomes
    /// roughly the Euclidean distance, in cells, to the nearest zero cell. If the grid has no zero
    /// cell, values stay near 1e6.
    /// </summary>
    private void Chamfer(float[] d)
    {
        // Forward pass, top-left to bottom-right, reads only neighbours already visited: west,
        // north-west, north and north-east.
        for (int z = 0; z < _eh; z++)
            for (int x = 0; x < _ew; x++)
            {
                int i = z * _ew + x; float v = d[i];
                if (x > 0) v = MathF.Min(v, d[i - 1] + 1);
                if (z > 0) { v = MathF.Min(v, d[i - _ew] + 1);
                    if (x > 0) v = MathF.Min(v, d[i - _ew - 1] + 1.4142f);
                    if (x < _ew - 1) v = MathF.Min(v, d[i - _ew + 1] + 1.4142f); }
                d[i] = v;
            }
        // Backward pass mirrors it with east, south-east, south and south-west, completing
        // distances coming from the other directions.
        for (int z = _eh - 1; z >= 0; z--)
            for (int x = _ew - 1; x >= 0; x--)
            {
                int i = z * _ew + x; float v = d[i];
                if (x < _ew - 1) v = MathF.Min(v, d[i + 1] + 1);
                if (z < _eh - 1) { v = MathF.Min(v, d[i + _ew] + 1);
                    if (x < _ew - 1) v = MathF.Min(v, d[i + _ew + 1] + 1.4142f);
                    if (x > 0) v = MathF.Min(v, d[i + _ew - 1] + 1.4142f); }
                d[i] = v;
            }
    }

    // Bilinearly sampled signed shore distance, so the heightfield can use a finer grid
    // than the sim's 3 m cells. The mapping is cell-centred.
    private float ShoreDist(float wx, float wz)
    {
        // World metres → cell units, shifted by Margin into extended indices and by −.5 so a cell
        // centre lands on an integer; wx = 1.5 gives fx = 24, the centre of map cell 0.
        var fx = wx / 3f + Margin - .5f; var fz = wz / 3f + Margin - .5f;
        // Clamping just below the last index keeps ix + 1 and iz + 1 inside the array; positions
        // beyond the extended grid reuse the border values.
        fx = Math.Clamp(fx, 0, _ew - 1.001f); fz = Math.Clamp(fz, 0, _eh - 1.001f);
        int ix = (int)fx, iz = (int)fz; float tx = fx - ix, tz = fz - iz;
        float d0 = _sd[iz * _ew + ix], d1 = _sd[iz * _ew + ix + 1];
        float d2 = _sd[(iz + 1) * _ew + ix], d3 = _sd[(iz + 1) * _ew + ix + 1];
        return Noise.Lerp(Noise.Lerp(d0, d1, tx), Noise.Lerp(d2, d3, tx), tz);
    }

    /// The ground height at a world position.
    public float HeightAt(float wx, float wz)
    {
        // Land rises from WaterY at the shoreline over the first 1.6 m of shore distance. Water
        // slopes down 0.32 m per metre and floors at −4.2 m: sd = −6 gives −2.22, sd = −20 would
        // give −6.7 and is clamped.
        float sd = ShoreDist(wx, wz);
        float h;
        if (sd >= 0) h = WaterY * (1 - MathUtil.Smooth(0, 1.6f, sd));
        else          h = MathF.Max(WaterY + sd * 0.32f, -4.2f); // lake bed floor
        // procedural hills beyond the map edge, away from the shore
        var w = _w.WorldWidth; var dp = _w.WorldDepth;
        // od and od2 are the distances beyond the map rectangle along x and z (0 inside), and
        // outside is their Euclidean length, so hills apply only off the map.
        float od = MathF.Max(0, MathF.Max(-wx, wx - w));
        float od2 = MathF.Max(0, MathF.Max(-wz, wz - dp));
        float outside = MathF.Sqrt(od * od + od2 * od2);
        // Hills need more than 6 m of shore distance, so coasts and the lake stay flat.
        if (outside > 0 && sd > 6)
        {
            var laneZ = _w.SouthLaneRow * 3f;
            // laneCover suppresses hills within about 14 m of the south lane row and fades them in
            // by 60 m, keeping the lane's ground level.
            float laneCover = MathUtil.Smooth(14f, 60f, MathF.Abs(wz - laneZ)); // not under the south lane
            // Hill strength also ramps with distance from the map (25 to 320 m) and from the shore
            // (6 to 40 m), so the map edge has no cliff.
            float shoal = MathUtil.Smooth(25f, 320f, outside) * laneCover * MathUtil.Smooth(6f, 40f, sd);
            float s = Noise.ValueFbm(wx * 0.004f, wz * 0.004f, 91, 4);
            // Noise sample scaled by 46 and offset by −8, so hills can also sink below the base
            // height.
            h += shoal * (s * 46f - 8f);
        }
        return h;
    }

    /// <summary>
    /// Returns ascending coordinates: 1.5 m steps from lo to hi, then steps that grow by a factor
    /// of 1.22 outward (1.83, 2.23, 2.72 m…) until FarReach is passed on each side.
    /// </summary>
    private static List<float> Axis(float lo, float hi)
    {
        // extend outward with growing steps so there's distant terrain revealed as we zoom out
        var r = new List<float>();
        const float step = 1.5f;
        var extra = new List<float>();
        float s = step, p = lo;
        // The outer points are generated going outward and reversed, so the list stays sorted.
        while (p > lo - FarReach) { s *= 1.22f; p -= s; extra.Add(p); }
        extra.Reverse(); r.AddRange(extra);
        // The 0.001 tolerance absorbs float drift so hi itself is kept when it falls on the grid.
        for (float v = lo; v <= hi + 0.001f; v += step) r.Add(v);
        // The outer steps start from the last inner value, which can fall just short of hi.
        s = step; p = r[r.Count - 1];
        while (p < hi + FarReach) { s *= 1.22f; p += s; r.Add(p); }
        return r;
    }

    private void BuildGround()
    {
        // Both axes cover the extended rectangle finely, from −Margin × 3 m to (size + Margin) × 3
        // m, plus the far ring.
        var xs = Axis(-Margin * 3f, (_w.W + Margin) * 3f);
        var zs = Axis(-Margin * 3f, (_w.H + Margin) * 3f);
        int nx = xs.Count, nz = zs.Count;
        var verts = new Vector3[nx * nz]; var norms = new Vector3[nx * nz];
        for (int iz = 0; iz < nz; iz++)
            for (int ix = 0; ix < nx; ix++)
                verts[iz * nx + ix] = new Vector3(xs[ix], HeightAt(xs[ix], zs[iz]), zs[iz]);
        // Normals come from central differences of neighbouring vertices; at the mesh border the
        // clamped index gives a one-sided difference.
        for (int iz = 0; iz < nz; iz++)
            for (int ix = 0; ix < nx; ix++)
            {
                // central differences
                var px = verts[iz * nx + Math.Max(0, ix - 1)]; var pm = verts[iz * nx + Math.Min(nx - 1, ix + 1)];
                var pz = verts[Math.Max(0, iz - 1) * nx + ix]; var pn = verts[Math.Min(nz - 1, iz + 1) * nx + ix];
                // px/pm are the previous and next vertices along x and pz/pn along z; the z-step
                // crossed with the x-step points up for flat ground.
                var n = (pn - pz).Cross(pm - px);
                // Degenerate cross products fall back to straight up, and any downward normal is
                // flipped so lighting never faces under the ground.
                norms[iz * nx + ix] = n.LengthSquared() > 1e-10f ? n.Normalized() : Vector3.Up;
                if (norms[iz * nx + ix].Y < 0) norms[iz * nx + ix] = -norms[iz * nx + ix];
            }
        // Two triangles per grid quad, six indices each, sharing the i10–i01 diagonal.
        var inds = new int[(nx - 1) * (nz - 1) * 6]; int k2 = 0;
        for (int iz = 0; iz < nz - 1; iz++)
            for (int ix = 0; ix < nx - 1; ix++)
            {
                int i00 = iz * nx + ix, i10 = i00 + 1, i01 = i00 + nx, i11 = i01 + 1;
                inds[k2++] = i00; inds[k2++] = i10; inds[k2++] = i01;
                inds[k2++] = i10; inds[k2++] = i11; inds[k2++] = i01;
            }
        // Godot surface arrays have 13 slots (Mesh.ArrayType.Max); only vertex, normal and index
        // are filled, the rest stay null.
        var a = new Godot.Collections.Array(); a.Resize(13);
        a[(int)Mesh.ArrayType.Vertex] = verts; a[(int)Mesh.ArrayType.Normal] = norms;
        a[(int)Mesh.ArrayType.Index] = inds;
        var am = new ArrayMesh();
        am.AddSurfaceFromArrays(Mesh.PrimitiveType.Triangles, a);

        _groundMat = new ShaderMaterial { Shader = Shaders.Ground };
        _groundMat.SetShaderParameter("splat_a", _splatA); _groundMat.SetShaderParameter("splat_b", _splatB);
        _groundMat.SetShaderParameter("dyn_tex", _dyn); _groundMat.SetShaderParameter("noise_tex", Mats.NoiseTex);
        _groundMat.SetShaderParameter("rect", Rect);
        // Lane rows become metre z-values for the shader: north lane start, south lane end and
        // south lane start.
        float rN = _w.NorthLaneRow * 3f, rS = (_w.SouthLaneRow + 1) * 3f;
        _groundMat.SetShaderParameter("road", new Vector4(rN, rS, _w.SouthLaneRow * 3f, 0));
        // The entrance gap spans the entrance cell plus 1.5 m on each side.
        _groundMat.SetShaderParameter("gap", new Vector2(_w.EntranceX * 3f - 1.5f, (_w.EntranceX + 1) * 3f + 1.5f));
        _groundMat.SetShaderParameter("map_size", new Vector2(_w.WorldWidth, _w.WorldDepth));
        _groundMat.SetShaderParameter("camp_z", _w.ParcelRows * 3f);
        // south_land is only set when SPZ is positive; otherwise the shader keeps its default.
        if (_w.SPZ > 0) _groundMat.SetShaderParameter("south_land",
            new Vector2(_w.SouthStart * 3f, _w.SouthEnd * 3f));
        am.SurfaceSetMaterial(0, _groundMat);
        var mi = new MeshInstance3D { Mesh = am, Name = "Ground", CastShadow = GeometryInstance3D.ShadowCastingSetting.On };
        AddChild(mi);
    }

    /// <summary>
    /// Switching overlay marks the dynamic texture dirty, so it is repainted on the next frame.
    /// </summary>
    public void SetOverlay(int mode) { _groundMat.SetShaderParameter("overlay", mode); _dynDirty = true; }
    public void SetGrid(float alpha, Vector3 cursor)
    { _groundMat.SetShaderParameter("grid_alpha", alpha); _groundMat.SetShaderParameter("cursor", cursor); }

    /// <summary>
    /// Without any water cell no plane is created and _waterMat stays null.
    /// </summary>
    private void BuildWater()
    {
        bool anyWater = false;
        foreach (var t in _w.Ter) if (t == Terrain.Water) { anyWater = true; break; }
        if (!anyWater) return;
        _waterMat = new ShaderMaterial { Shader = Shaders.Water };
        _waterMat.SetShaderParameter("noise_tex", Mats.NoiseTex);
        // Size is 3200 m plus the world size, extending 1600 m past each map edge like FarReach,
        // so the plane covers the lowered ground out to the far ring.
        var pm = new PlaneMesh
        {
            Size = new Vector2(3200f + _w.WorldWidth, 3200f + _w.WorldDepth),
            SubdivideWidth = 0, SubdivideDepth = 0,
        };
        pm.Material = _waterMat;
        var mi = new MeshInstance3D { Mesh = pm, Name = "Water", CastShadow = GeometryInstance3D.ShadowCastingSetting.Off };
        mi.Position = new Vector3(_w.WorldWidth * 0.5f, WaterY, _w.WorldDepth * 0.5f);
        AddChild(mi);
    }

    // ============================================================
    //  SPLATMAP  (TexPerCell texels per cell, blurred by one texel)
    // ============================================================
    //
    // Two RGBA masks over the same texel grid:
    //   splat_a.rgb = channels 0–2 (sand, mud, road), .a = channel 3 (tar)
    //   splat_b.rgb = channels 4–6 (forest floor, wheat, paving), .a = channel 7 (path)
    private int TW => _ew * TexPerCell;
    private int TH => _eh * TexPerCell;

    /// <summary>
    /// The byte arrays must exist before PaintSplat, because its Blur writes into _a and _b; the
    /// Images wrap these arrays in the same RGBA8 layout later refreshed with SetData.
    /// </summary>
    private void BuildTextures()
    {
        _a = new byte[TW * TH * 4]; _b = new byte[TW * TH * 4];
        _d = new byte[_ew * _eh * 4];
        PaintSplat();
        _splatAImg = Image.CreateFromData(TW, TH, false, Image.Format.Rgba8, _a);
        _splatBImg = Image.CreateFromData(TW, TH, false, Image.Format.Rgba8, _b);
        _splatA = ImageTexture.CreateFromImage(_splatAImg);
        _splatB = ImageTexture.CreateFromImage(_splatBImg);
        PaintDyn();
        _dynImg = Image.CreateFromData(_ew, _eh, false, Image.Format.Rgba8, _d);
        _dyn = ImageTexture.CreateFromImage(_dynImg);
        // The dynamic texture was just painted, so the initial dirty flag is cleared.
        _dynDirty = false;
    }

    /// <summary>
    /// Repaints from scratch into zeroed buffers A and B, one channel per cell at 255, then blurs
    /// them into _a and _b. Terrain without a case keeps every channel at 0.
    /// </summary>
    private void PaintSplat()
    {
        var A = new byte[TW * TH * 4]; var B = new byte[TW * TH * 4];
        for (int ez = 0; ez < _eh; ez++)
            for (int ex = 0; ex < _ew; ex++)
            {
                var (mx, mz) = MapCell(ex, ez);
                // inM is true only for cells inside the map, where MapCell did not clamp; margin
                // cells get terrain materials only.
                bool inM = (ex - Margin == mx && ez - Margin == mz);
                int idx = _w.Idx(mx, mz);
                int ch = -1;
                switch (_w.Ter[idx])
                {
                    case Terrain.Sand: ch = Sand; break;
                    // Water under a Lake feature paints as mud, other water as sand.
                    case Terrain.Water: ch = _w.FeatureAt[idx] >= 0 && _w.Features[_w.FeatureAt[idx]].Kind == FeatureKind.Lake ? Mud : Sand; break;
                    case Terrain.Forest: ch = ForestCh; break;
                    case Terrain.FestivalGround: ch = Mud; break;
                    case Terrain.Wheat: ch = WheatCh; break;
                    case Terrain.Track: ch = Tar; break;
                    case Terrain.PublicRoad: ch = Tar; break;
                }
                // inside the map, paved surfaces and trails override the terrain
                if (inM || _w.Ter[idx] == Terrain.PublicRoad)
                {
                    if (_w.Surf[idx] == Surface.Road && inM) ch = RoadCh;
                    else if (_w.Surf[idx] == Surface.Path && inM) ch = PathCh;
                    else if (_w.Surf[idx] == Surface.Parking && inM) ch = Tar;
                    // A trail overrides any surface material with mud.
                    if (_w.Trail[idx] && inM) { ch = Mud; }
                }
                if (ch >= 0) FillCell(A, B, ex, ez, ch);
            }
        // structure footprints
        foreach (var s in _w.Structures)
            PaintStructureGround(A, B, s);
        // share the splat with the neighbours: a material shouldn't switch off at a cell edge
        Blur(A, _a);
        Blur(B, _b);
    }

    /// <summary>
    /// Channels 0–3 go to A, 4–7 to B, and ch &amp; 3 picks the RGBA byte, so PathCh 7 writes B's
    /// alpha. Only that byte is set; callers rely on fresh buffers.
    /// </summary>
    private void FillCell(byte[] A, byte[] B, int ex, int ez, int ch)
    {
        var buf = ch < 4 ? A : B; int c = ch & 3;
        for (int ty = ez * TexPerCell; ty < (ez + 1) * TexPerCell; ty++)
            for (int tx = ex * TexPerCell; tx < (ex + 1) * TexPerCell; tx++)
                buf[(ty * TW + tx) * 4 + c] = 255;
    }

    private void FillRect(byte[] A, byte[] B, Vector3 p0, Vector3 p1, int ch, bool clearOthers = false)
    {
        float xMin = MathF.Min(p0.X, p1.X), xMax = MathF.Max(p0.X, p1.X);
        float zMin = MathF.Min(p0.Z, p1.Z), zMax = MathF.Max(p0.Z, p1.Z);
        // World metres → texel: (x / 3 + Margin) × TexPerCell, so x = 3 m maps to texel 100. The
        // range is half-open and clamped to the texture.
        int tx0 = (int)MathF.Round((xMin / 3f + Margin) * TexPerCell);
        int tx1 = (int)MathF.Round((xMax / 3f + Margin) * TexPerCell);
        int tz0 = (int)MathF.Round((zMin / 3f + Margin) * TexPerCell);
        int tz1 = (int)MathF.Round((zMax / 3f + Margin) * TexPerCell);
        var buf = ch < 4 ? A : B;
        int c = ch & 3;
        for (int ty = Math.Max(0, tz0); ty < Math.Min(TH, tz1); ty++)
            for (int tx = Math.Max(0, tx0); tx < Math.Min(TW, tx1); tx++)
            {
                int i = (ty * TW + tx) * 4;
                // clearOthers zeroes all eight channels in both buffers at that texel before
                // setting the chosen one.
                if (clearOthers) for (int k = 0; k < 4; k++) { A[i + k] = 0; B[i + k] = 0; }
                buf[i + c] = 255;
            }
    }

    /// <summary>
    /// Rectangles are given in the structure's local frame, centred on its footprint, and mapped to
    /// world by ToWorld. FillRect takes min and max of the two corners, so a rotated rectangle
    /// stays axis-aligned. The base ground style is painted first, then kind-specific strips on
    /// top.
    /// </summary>
    private void PaintStructureGround(byte[] A, byte[] B, Structure s)
    {
        void Local(float lx0, float lz0, float lx1, float lz1, int ch)
            => FillRect(A, B, s.ToWorld(new Vector3(lx0, 0, lz0)), s.ToWorld(new Vector3(lx1, 0, lz1)), ch, clearOthers: true);

        var d = s.Def; float w = d.W * 3f * .5f, dp = d.D * 3f * .5f;
        switch (d.Ground)
        {
            case GroundStyle.Paving: Local(-w, -dp, w, dp, Pave); break;
            case GroundStyle.Gravel: Local(-w, -dp, w, dp, PathCh); break;
            // Sand footprints are inset by 0.3 m on each side.
            case GroundStyle.Sand:   Local(-w + .3f, -dp + .3f, w - .3f, dp - .3f, Sand); break;
        }
        switch (d.Kind)
        {
            case BuildKind.TouringPitch: Local(.7f, -dp + .4f, 3.75f, dp, RoadCh); break;
            case BuildKind.DeluxePitch: Local(.6f, -dp + .4f, 3.8f, dp, Pave); Local(-3.6f, -.6f, -.4f, 1.8f, Pave); break;
            case BuildKind.TentPitch: Local(.45f, -1.5f, 2.6f, dp, RoadCh); break;
            case BuildKind.Glamping: case BuildKind.Bungalow: Local(1.85f, -.2f, 4.2f, dp, RoadCh); Local(-1.6f, 1.2f, -.4f, dp, PathCh); break;
            case BuildKind.Hotel: Local(-w, 2.6f, w, dp, RoadCh); Local(-2.5f, 1.0f, 2.5f, 3.4f, Pave); break;
            case BuildKind.Stage:
                Local(-w + .5f, -dp + .5f, w - .5f, dp - .5f, PathCh); break;
        }
    }

    /// <summary>
    /// Separable [1, 2, 1] blur, horizontal into int tmp, then vertical with ÷16; total weight is
    /// 16, so 255 stays 255 and no byte overflows. Edges repeat the border texel. A sharp 255|0
    /// edge becomes 255, 191, 63, 0.
    /// </summary>
    private void Blur(byte[] src, byte[] dst)
    {
        int W = TW, H = TH; var tmp = new int[W * H * 4];
        for (int y = 0; y < H; y++)
            for (int x = 0; x < W; x++)
            {
                int xn = Math.Max(0, x - 1), xp = Math.Min(W - 1, x + 1);
                int i = (y * W + x) * 4, l = (y * W + xn) * 4, r = (y * W + xp) * 4;
                for (int k = 0; k < 4; k++) tmp[i + k] = src[l + k] + src[i + k] * 2 + src[r + k];
            }
        for (int y = 0; y < H; y++)
        {
            int yn = Math.Max(0, y - 1), yp = Math.Min(H - 1, y + 1);
            for (int x = 0; x < W; x++)
            {
                int i = (y * W + x) * 4, u = (yn* W + x) * 4, v = (yp* W + x) * 4;
                for (int k = 0; k < 4; k++) dst[i + k] = (byte)((tmp[u + k] + tmp[i + k] * 2 + tmp[v + k]) / 16);
            }
        }
    }

    // ---------------- dynamic field (wear, decks, parcels) ----------------
    private void PaintDyn()
    {
        // The mask array is resized only when the parcel count changes.
        if (_buyable == null || _buyable.Length != _w.Parcel.Length) _buyable = new byte[_w.Parcel.Length];
        // buyable mask per parcel
        for (int i = 0; i < _buyable.Length; i++)
            _buyable[i] = _w.Parcel[i] == ParcelState.ForSale
                ? (byte)(_w.ParcelReachable(i) ? 255 : 110) : (byte)0;

        // Channels per extended cell: R wear (0..1 → 0..255), G deck, B owned parcel, A
        // buyable mask; margin cells stay all zero.
        for (int ez = 0; ez < _eh; ez++)
            for (int ex = 0; ex < _ew; ex++)
            {
                int o = (ez * _ew + ex) * 4;
                int mx = ex - Margin, mz = ez - Margin;
                if (!_w.InBounds(mx, mz)) { _d[o] = 0; _d[o + 1] = 0; _d[o + 2] = 0; _d[o + 3] = 0; continue; }
                int idx = _w.Idx(mx, mz);
                _d[o] = (byte)(Math.Clamp(_w.Wear[idx], 0f, 1f) * 255);
                byte deck = 0;
                bool okDeck = _w.Deck[idx];
                // An Under value of 1 or 3 also counts as deck.
                if (!okDeck) { byte u0 = _w.Under[idx]; okDeck = u0 == 1 || u0 == 3; }
                if (okDeck) deck = 255;
                int si = _w.StructAt[idx];
                if (si >= 0)
                {
                    var s = _w.FindStructure(si);
                    // Structures outside the Scenery and Pitches categories mark deck on solid
                    // footprint cells or on any cell when they have a ground style.
                    if (s != null && s.Def.Category != "Scenery" && s.Def.Category != "Pitches")
                    {
                        var (lx, lz) = LocalCell(s, mx, mz);
                        if (s.Def.IsSolid(lx, lz) || s.Def.Ground != GroundStyle.Grass) deck = 255;
                    }
                }
                _d[o + 1] = deck;
                int pi = _w.ParcelOf(mx, mz);
                _d[o + 2] = (byte)(pi >= 0 && _w.Parcel[pi] == ParcelState.Owned ? 255 : 0);
                _d[o + 3] = pi >= 0 ? _buyable[pi] : (byte)0;
            }
    }

    /// cell → local-grid coords for a possibly-rotated structure
    public static (int lx, int lz) LocalCell(Structure s, int x, int z)
    {
        int dx = x - s.X, dz = z - s.Z;
        return s.Rot switch { 0 => (dx, dz), 1 => (s.Def.W - 1 - dz, dx),
                              2 => (s.Def.W - 1 - dx, s.Def.D - 1 - dz), _ => (dz, s.Def.D - 1 - dx) };
    }

    // ============================================================
    //  GRASS / WHEAT / LITTER
    // ============================================================
    // Grass is one fixed patch of instanced blades that follows the camera focus; the shader
    // decides where it shows. Wheat is built once for every unflattened wheat cell. Litter is
    // rebuilt on a timer from the sim's litter field.
    private void BuildGrass()
    {
        var kit = new MeshKit(); kit.Set(Mat.Matte, Godot.Colors.White);
        // Three cards 60° apart, each 0.64 m wide and 0.4 m tall, crossed at the instance origin.
        for (int k = 0; k < 3; k++)
        {
            float a = k * MathF.PI / 3;
            Vector3 h = new Vector3(MathF.Cos(a), 0, MathF.Sin(a)) * .32f;
            // three crossed cards; the cards carry their own UVs
            kit.UVFixed = null;
            AddCard(kit, -h, h, .4f);
        }
        _grassMat = new ShaderMaterial { Shader = Shaders.Grass };
        // The grass shader gets the same splat, dynamic textures and rect as the ground, so it can
        // read the ground material at each blade.
        _grassMat.SetShaderParameter("splat_a", _splatA); _grassMat.SetShaderParameter("splat_b", _splatB);
        _grassMat.SetShaderParameter("dyn_tex", _dyn); _grassMat.SetShaderParameter("noise_tex", Mats.NoiseTex);
        _grassMat.SetShaderParameter("blade_tex", Mats.GrassBladeTex);
        _grassMat.SetShaderParameter("rect", Rect);
        var bladeMesh = kit.Commit(_grassMat);
        var mm = new MultiMesh
        {
            TransformFormat = MultiMesh.TransformFormatEnum.Transform3D,
            Mesh = bladeMesh, InstanceCount = GrassN * GrassN,
        };
        // Instances form a fixed 150×150 grid, 0.5 m apart and centred on the node; UpdateGrass
        // moves the whole node rather than the instances.
        for (int zi = 0; zi < GrassN; zi++)
            for (int xi = 0; xi < GrassN; xi++)
                mm.SetInstanceTransform(zi * GrassN + xi,
                    new Transform3D(Basis.Identity, new Vector3((xi - 75) * .5f, 0, (zi - 75) * .5f)));
        // CustomAabb sets fixed culling bounds, 150 m square and 3 m tall around the node.
        _grass = new MultiMeshInstance3D
        {
            Multimesh = mm, Name = "Grass", CastShadow = GeometryInstance3D.ShadowCastingSetting.Off,
            CustomAabb = new Aabb(new Vector3(-75, -1, -75), new Vector3(150, 3, 150)),
        };
        AddChild(_grass);
    }

    /// <summary>
    /// One vertical quad from p0 to p1 raised by h, with all four normals up so cards shade like
    /// the ground rather than like walls.
    /// </summary>
    private static void AddCard(MeshKit kit, Vector3 p0, Vector3 p1, float h)
    {
        var up = Godot.Vector3.Up * h;
        kit.QuadS(p0, p1, p1 + up, p0 + up, Godot.Vector3.Up, Godot.Vector3.Up, Godot.Vector3.Up, Godot.Vector3.Up,
            new Vector2(0, 1), new Vector2(1, 0));
    }

    /// <summary>
    /// The patch hides at camera distance 115 or more.
    /// </summary>
    public void UpdateGrass(Vector3 focus, float camDist)
    {
        if (_grass == null) return;
        _grass.Visible = camDist < 115f;
        // snap to instance spacing so the blades don't swim as you orbit
        float sx = MathF.Round(focus.X / GrassSpacing) * GrassSpacing, sz = MathF.Round(focus.Z / GrassSpacing) * GrassSpacing;
        _grass.Position = new Vector3(sx, 0, sz);
        // Fade start grows with distance but stays within 24–34 m (camDist 10 → 24, camDist 40 →
        // 34); the fade ends 12 m later.
        float cap = Math.Clamp(camDist * .35f + 20f, 24f, 34f);
        _grassMat.SetShaderParameter("fade_near", cap);
        _grassMat.SetShaderParameter("fade_far", cap + 12f);
    }

    private void BuildWheat()
    {
        // Only unflattened wheat cells are collected; an empty list adds no node.
        var cells = new List<int>();
        for (int i = 0; i < _w.Ter.Length; i++)
            if (_w.Ter[i] == Terrain.Wheat && !_w.Flattened[i]) cells.Add(i);
        if (cells.Count == 0) return;
        var kit = new MeshKit(); kit.Set(Mat.Matte, Godot.Colors.White);
        // three crossed cards; the normals point straight up so the field is lit like one ground plane
        for (int k = 0; k < 3; k++)
        {
            float a = k * MathF.PI / 3 + .3f;
            var h = new Vector3(MathF.Cos(a), 0, MathF.Sin(a)) * .42f;
            AddCard(kit, -h, h, 1f);
        }
        var wmat = new ShaderMaterial { Shader = Shaders.Wheat };
        wmat.SetShaderParameter("noise_tex", Mats.NoiseTex); wmat.SetShaderParameter("blade_tex", Mats.WheatTex);
        var mesh = kit.Commit(wmat);
        // Each cell gets 5×5 stalks, so the instance count is exactly cells × 25 and k2 fills
        // every slot.
        var mm = new MultiMesh
        {
            TransformFormat = MultiMesh.TransformFormatEnum.Transform3D, UseColors = true,
            Mesh = mesh, InstanceCount = cells.Count * 5 * 5,
        };
        int k2 = 0;
        foreach (var ci in cells)
        {
            var (x, z) = _w.XZ(ci);
            for (int bz = 0; bz < 5; bz++)
                for (int bx = 0; bx < 5; bx++)
                {
                    // Hashed jitter is (Hash − .5) × .8 of a 0.6 m sub-cell, applied around each
                    // sub-cell centre.
                    float ox = ((Noise.Hash(x * 7 + bx, z * 7 + bz, 3) - .5f) * .8f);
                    float oz = ((Noise.Hash(x * 7 + bx, z * 7 + bz, 4) - .5f) * .8f);
                    var p = new Vector3((x + (bx + .5f + ox) / 5f) * 3f, 0, (z + (bz + .5f + oz) / 5f) * 3f);
                    float hh = .8f + Noise.Hash(x * 5 + bx, z * 5 + bz, 5) * .35f;
                    float rot = Noise.Hash(bx + x * 3, bz + z * 3, 6) * MathF.PI * 2;
                    var basis = new Basis(Godot.Vector3.Up, rot).Scaled(new Vector3(1, hh, 1));
                    mm.SetInstanceTransform(k2, new Transform3D(basis, p));
                    // Tint hashes only the cell coordinates, so all 25 stalks in a cell share one
                    // shade.
                    float g = .85f + Noise.Hash(x, z, 9) * .25f;
                    mm.SetInstanceColor(k2, new Godot.Color(g, g, g * .95f));
                    k2++;
                }
        }
        AddChild(new MultiMeshInstance3D { Multimesh = mm, Name = "Wheat", CastShadow = GeometryInstance3D.ShadowCastingSetting.On });
    }

    private void BuildLitter()
    {
        var kit = new MeshKit();
        kit.Set(Mat.Plastic, Godot.Colors.White);
        // a tiny piece of litter made of two flat boxes
        kit.Box(new Vector3(0, .035f, 0), new Vector3(.14f, .07f, .1f), false);
        kit.Box(new Vector3(.05f, .03f, .03f), new Vector3(.07f, .06f, .12f), false);
        var mesh = kit.Commit();
        // All MaxLitter slots are allocated once; VisibleInstanceCount hides unused ones.
        _litterMM = new MultiMesh
        {
            TransformFormat = MultiMesh.TransformFormatEnum.Transform3D, UseColors = true,
            Mesh = mesh, InstanceCount = MaxLitter, VisibleInstanceCount = 0, // set when rebuilding
        };
        _litter = new MultiMeshInstance3D
        {
            Multimesh = _litterMM, Name = "Litter", CastShadow = GeometryInstance3D.ShadowCastingSetting.Off,
        };
        AddChild(_litter);
    }

    // rebuild the litter instances from the sim's litter field
    private void RefreshLitter()
    {
        int n = 0;
        for (int i = 0; i < _w.Litter.Length && n < MaxLitter; i++)
        {
            // Cells below 0.6 litter are skipped.
            if (_w.Litter[i] < .6f) continue;
            var (x, z) = _w.XZ(i);
            // sample inside the cell by hashed offsets so a littered cell doesn't look like a grid
            int pts = Math.Min(8, (int)(_w.Litter[i] * .8f) + 1);
            for (int k = 0; k < pts && n < MaxLitter; k++, n++)
            {
                // Offsets, rotation, scale and colour are hashed from cell and piece index, so
                // pieces stay put between refreshes instead of jumping.
                float fx = Noise.Hash(x * 13 + k, z, 21), fz = Noise.Hash(z * 13 + k, x, 22);
                var p = new Vector3((x + .1f + fx * .8f) * 3f, 0, (z + .1f + fz * .8f) * 3f);
                float rot = Noise.Hash(x + k, z * 3, 23) * MathF.PI * 2;
                float sc = .7f + Noise.Hash(x, z + k, 24) * .7f;
                _litterMM.SetInstanceTransform(n, new Transform3D(new Basis(Godot.Vector3.Up, rot).Scaled(new Vector3(sc, sc, sc)), p));
                // The modulo keeps the colour index inside the table even when the hash product
                // reaches its length.
                _litterMM.SetInstanceColor(n, LitterColors[(int)(Noise.Hash(k, x + z, 25) * LitterColors.Length) % LitterColors.Length]);
            }
        }
        // Slots beyond n may still hold old transforms but are hidden by the visible count.
        _litterMM.VisibleInstanceCount = n;
    }

    public ShaderMaterial GroundMaterial => _groundMat;

    public override void _Process(double delta)
    {
        float dt = (float)delta;
        // throttled splat update
        if (_splatDirty)
        {
            // The splat timer advances only while dirty, so a burst of edits within about 0.12 s
            // shares one repaint.
            _splatTimer += dt;
            if (_splatTimer > .12f)
            {
                _splatTimer = 0; _splatDirty = false; PaintSplat();
                _splatAImg.SetData(TW, TH, false, Image.Format.Rgba8, _a);
                _splatBImg.SetData(TW, TH, false, Image.Format.Rgba8, _b);
                _splatA.Update(_splatAImg); _splatB.Update(_splatBImg);
            }
        }
        _dynTimer += dt;
        // The dynamic texture also repaints every 1.5 s without an event, picking up wear and
        // other changes that raise no event.
        if (_dynDirty || _dynTimer > 1.5f)
        {
            _dynTimer = 0; _dynDirty = false;
            PaintDyn();
            _dynImg.SetData(_ew, _eh, false, Image.Format.Rgba8, _d);
            _dyn.Update(_dynImg);
        }
        _litterTimer += dt;
        if (_litterTimer > 1f) { _litterTimer = 0; RefreshLitter(); }
    }

    /// <summary>
    /// Presets timers so a pending splat repaint, the dynamic texture and the litter all update on
    /// the next _Process; the splat still repaints only if it is dirty.
    /// </summary>
    public void ForceRefresh() { _splatTimer = 1f; _dynDirty = true; _litterTimer = 2f; }

    // holes cut into the ground under structures; at most MaxHoles, the first ones win.
    private const int MaxHoles = 48;

    /// <summary>
    /// Sends the ground and water shaders the same world rectangles (x0, z0, x1, z1) to discard:
    /// each pool and water-slide basin, and each underpass's two open ramps (|z| from 6 to 15 m
    /// along its length; the covered middle keeps its ground). A rotated rectangle is cut by its
    /// bounding box.
    /// </summary>
    private void UpdateHoles()
    {
        var rects = new List<Rect2>();
        foreach (var s in _w.Structures)
        {
            switch (s.Def.Kind)
            {
                case BuildKind.Pool: rects.Add(PoolBasin); break;
                case BuildKind.WaterSlide: rects.Add(StructureModels.SlideBasin); break;
                case BuildKind.Underpass:
                    rects.Add(new Rect2(-1.25f, -15f, 2.5f, 9f));
                    rects.Add(new Rect2(-1.25f, 6f, 2.5f, 9f));
                    break;
                default: continue;
            }
            // The rectangles just added are still local to s; turn them into world boxes.
            for (int i = rects.Count - (s.Def.Kind == BuildKind.Underpass ? 2 : 1); i < rects.Count; i++)
                rects[i] = HoleToWorld(rects[i], s.Center, s.Yaw);
        }
        int n = Math.Min(rects.Count, MaxHoles);
        var packed = new Vector4[MaxHoles];
        for (int i = 0; i < n; i++)
            packed[i] = new Vector4(rects[i].Position.X, rects[i].Position.Y, rects[i].End.X, rects[i].End.Y);
        foreach (var m in new[] { _groundMat, _waterMat })
        {
            if (m == null) continue;
            m.SetShaderParameter("holes", packed);
            m.SetShaderParameter("hole_count", n);
        }
    }

    /// <summary>
    /// Bounding box in world x/z of a local x/z rectangle turned by yaw about centre; at yaw 0 it
    /// is only moved, so (-1, -2, 2, 4) about (10, 0, 20) becomes (9, 18, 2, 4).
    /// </summary>
    public static Rect2 HoleToWorld(Rect2 local, Vector3 centre, float yaw)
    {
        float minX = float.MaxValue, minZ = float.MaxValue, maxX = float.MinValue, maxZ = float.MinValue;
        foreach (var c in new[] { local.Position, new Vector2(local.End.X, local.Position.Y), local.End, new Vector2(local.Position.X, local.End.Y) })
        {
            var w = Structure.RotY(new Vector3(c.X, 0, c.Y), yaw) + centre;
            minX = Math.Min(minX, w.X); maxX = Math.Max(maxX, w.X);
            minZ = Math.Min(minZ, w.Z); maxZ = Math.Max(maxZ, w.Z);
        }
        return new Rect2(minX, minZ, maxX - minX, maxZ - minZ);
    }
}
