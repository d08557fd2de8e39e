/*
 * Finds A* routes on the world grid. Walk searches eight-neighbour moves over a doubled state
 * space, whose upper half means being inside a tunnel under the same cell. StepNode picks the
 * layer each move lands in, and WalkCost or the fixed tunnel cost prices it. Drive searches
 * four-neighbour moves over road and tunnel cells, with a penalty for turning. Both share the
 * scratch arrays and the open queue, which a stamp resets lazily for each search, so searches on
 * one instance must not overlap.
 */
using System.Collections.Generic;
using CampingManager.Core;

namespace CampingManager.Sim;

/// <summary>A*. Two layers:
/// Walk - people on foot: through doors, never through solid walls.
/// Drive - vehicles: roads and tunnels only.</summary>
public sealed class Pathfinder
{
    /// <summary>The World.Under codes that MarkUnderpass writes: the north ramp, the tunnel and the south ramp.</summary>
    private static class Under
    {
        public const byte TunnelEntry = 1, Tunnel = 2, TunnelSlope = 3;
    }

    /// <summary>
    /// Directions 0 to 3 are orthogonal and 4 to 7 diagonal; Drive uses only the first four, and
    /// tunnel moves only 2 and 3, the steps along z.
    /// </summary>
    static readonly int[] DX = { 1, -1, 0, 0, 1, 1, -1, -1 };
    static readonly int[] DZ = { 0, 0, 1, -1, 1, -1, 1, -1 };

    readonly World _w;
    readonly int _n;
    readonly float[] _g;
    readonly int[] _parent, _seen;
    readonly bool[] _closed;
    readonly PriorityQueue<int, float> _open = new();
    int _stamp;
    public int Searches;
    public readonly List<bool> InTunnel = new();

    /// <summary>
    /// The cheapest step WalkCost can return; tunnel steps cost 7.5, so the Walk heuristic built on
    /// it never overestimates.
    /// </summary>
    const float MinCost = 7f;
    public Pathfinder(World w)
    {
        _w = w;
        _n = w.W * w.H;
        // Doubled state space: a tunnel state at cell c lives at c + _n.
        _g = new float[_n * 2]; _parent = new int[_n * 2]; _seen = new int[_n * 2]; _closed = new bool[_n * 2];
    }

    const float TunnelCost = 7.5f;

    // ==================================================== WALK (people)

    /// <summary>Cost of stepping into a cell on foot, or -1 if someone can't be there.</summary>
    public float WalkCost(int i)
    {
        var w = _w;
        // The first check that applies decides: blocked, water (passable only on a deck, at 9),
        // track, structure footprint, paths, then terrain.
        if (w.Blocked[i]) return -1;
        var t = w.Ter[i];
        if (t == Terrain.Water) return w.Deck[i] ? MinCost + 2 : -1;
        if (t == Terrain.Track) return -1;
        int sid = w.StructAt[i];
        // Tunnel cells skip their structure; a solid footprint cell is impassable, any other costs
        // 15 in lodging and 9 elsewhere, and a structure that can't be found falls through to the
        // surface checks.
        if (sid >= 0 && !w.IsTunnel(i))
        {
            var s = w.FindStructure(sid);
            if (s is not null)
            {
                var (x, z) = w.XZ(i);
                var (lx, lz) = LocalCell(s, x, z);
                if (s.Def.IsSolid(lx, lz)) return -1;
                return s.Def.IsLodging ? 15 : 9;
            }
        }
        if (w.Surf[i] == Surface.Path) return 7;
        float c = t switch
        {
            Terrain.Grass => w.IsOwned(i) ? 10 : 13,
            Terrain.Sand => 12,
            Terrain.Forest => w.Trail[i] ? 9 : 13,
            Terrain.PublicRoad => 24,
            Terrain.Verge => 10,
            Terrain.FestivalGround => 10,
            Terrain.Wheat => w.Flattened[i] ? 10 : 15,
            _ => 12
        };
        if (w.Tree[i] > 0) c += 5;
        return c;
    }

    /// <summary>
    /// Maps a world cell into the structure's unrotated footprint, e.g. Rot 1, SZ 3, offset (2, 0)
    /// gives (3 - 1 - 0, 2) = (2, 2).
    /// </summary>
    public static (int x, int z) LocalCell(Structure s, int x, int z)
    {
        int lx = x - s.X, lz = z - s.Z;
        return s.Rot switch
        {
            0 => (lx, lz),
            1 => (s.SZ - 1 - lz, lx),
            2 => (s.SX - 1 - lx, s.SZ - 1 - lz),
            _ => (lz, s.SX - 1 - lx)
        };
    }

    public bool Walkable(int i) => WalkCost(i) >= 0;
    /// <summary>
    /// Scans square rings of radius 1 up to radius and, in the first ring holding a walkable cell,
    /// returns the one nearest by squared distance; the cell itself is never tested, and -1 means
    /// none was found.
    /// </summary>
    public int NearestWalkable(int cell, int radius = 8)
    {
        int W = _w.W, H = _w.H;
        int cx = cell % W, cz = cell / W;
        for (int r = 1; r <= radius; r++)
        {
            int best = -1, bd = int.MaxValue;
            for (int dz = -r; dz <= r; dz++)
                for (int dx = -r; dx <= r; dx++)
                {
                    if (System.Math.Max(System.Math.Abs(dx), System.Math.Abs(dz)) != r) continue;
                    int nx = cx + dx, nz = cz + dz;
                    if (nx < 0 || nz < 0 || nx >= W || nz >= H) continue;
                    int idx = nz * W + nx;
                    int d = dx * dx + dz * dz;
                    if (d < bd && Walkable(idx)) { bd = d; best = idx; }
                }
            if (best >= 0) return best;
        }
        return -1;
    }

    /// <summary>
    /// Returns ncell, its tunnel node ncell + _n, or -1 if the step is barred. Tunnel moves run
    /// only along z: from inside, a Tunnel cell stays inside and a slope or entry surfaces; from a
    /// slope or entry, a Tunnel cell goes inside; a surface step onto a slope or entry must be
    /// along z and not start on a Tunnel cell.
    /// </summary>
    int StepNode(int cur, int ncell, int d)
    {
        var w = _w;
        bool curT = cur >= _n; int cc = curT ? cur - _n : cur;
        byte uc = w.Under[cc], un = w.Under[ncell];
        bool horiz = DX[d] == 0 && d < 4;
        if (curT)
        {
            if (!horiz) return -1; // no going up or down a pipe
            if (un == Under.Tunnel) return ncell + _n;
            if (un == Under.TunnelSlope || un == Under.TunnelEntry) { /* leave at end */ }
            else return -1;
            return ncell;
        }
        if (uc == Under.TunnelSlope || uc == Under.TunnelEntry)
        {
            if (!horiz) return -1;
            return un == Under.Tunnel ? ncell + _n : ncell;
        }
        if (un == Under.TunnelSlope || un == Under.TunnelEntry)
        {
            if (!horiz || uc == Under.Tunnel) return -1; // mouths are ramps
        }
        return ncell;
    }

    // ============================================================ WALK

    public bool Walk(int from, int to, List<int> result, int maxExpand = 200000, bool fromTunnel = false)
    {
        // On false both lists are left empty: to can't be stood on, no route exists, or more than
        // maxExpand nodes were expanded. fromTunnel starts inside when from is a tunnel cell, and
        // the goal counts only when it is reached on the surface.
        result.Clear(); InTunnel.Clear();
        if (from < 0 || to < 0) return false;
        if (from == to) { result.Add(to); InTunnel.Add(fromTunnel && _w.IsTunnel(to)); return true; }
        if (WalkCost(to) < 0) return false;
        Searches++;
        _stamp++;
        _open.Clear();
        var w = _w; int W = w.W, H = w.H;
        int tx = to % W, tz = to / W;
        int start = fromTunnel && w.IsTunnel(from) ? from + _n : from;
        Touch(start); _g[start] = 0; _parent[start] = -1;
        _open.Enqueue(start, 0);
        int expanded = 0;
        while (_open.Count > 0)
        {
            int cur = _open.Dequeue();
            // PriorityQueue has no decrease-key, so stale, costlier copies of an already closed
            // node are skipped here.
            if (_closed[cur]) continue;
            _closed[cur] = true;
            if (cur == to) break;
            if (++expanded > maxExpand) return false;
            int cc = cur >= _n ? cur - _n : cur;
            int cx = cc % W, cz = cc / W;
            for (int d = 0; d < 8; d++)
            {
                int nx = cx + DX[d], nz = cz + DZ[d];
                if (nx < 0 || nz < 0 || nx >= W || nz >= H) continue;
                int ncell = nz * W + nx;
                // A tunnel is only joined at its mouths.
                int n = StepNode(cur, ncell, d);
                if (n < 0) continue;
                float c = n >= _n ? TunnelCost : WalkCost(ncell);
                if (c < 0) continue;
                // Diagonals can't cut corners: both orthogonal neighbours must be walkable and not
                // ramps. The step then costs √2 times the target's cost, e.g. 7 × 1.4142 ≈ 9.9
                // onto a path.
                if (d >= 4)
                {
                    int a = cz * W + nx, b = nz * W + cx;
                    if (WalkCost(a) < 0 || WalkCost(b) < 0
                        || w.IsRamp(a) || w.IsRamp(b)) continue;
                    c *= 1.4142f;
                }
                float ng = _g[cur] + c;
                Touch(n);
                if (_closed[n] || ng >= _g[n]) continue;
                _g[n] = ng; _parent[n] = cur;
                int dx = System.Math.Abs(nx - tx), dz = System.Math.Abs(nz - tz);
                // Octile distance times MinCost: dx 5, dz 2 gives 7 × (5 + 0.4142 × 2) ≈ 40.8.
                float h = MinCost * (System.Math.Max(dx, dz) + 0.4142f * System.Math.Min(dx, dz));
                _open.Enqueue(n, ng + h);
            }
        }
        if (_seen[to] != _stamp || !_closed[to]) return false;
        int p = to;
        // Follows parents back from the goal, folding tunnel nodes onto their cells and recording
        // the layer, then reverses both lists into start-to-goal order.
        while (p != -1) { result.Add(p >= _n ? p - _n : p); InTunnel.Add(p >= _n); p = _parent[p]; }
        result.Reverse(); InTunnel.Reverse();
        return true;
    }

    public bool Drivable(int i) => _w.Surf[i] == Surface.Road || _w.Under[i] != 0;

    // ========================================================== DRIVE

    public bool Drive(int from, int to, List<int> result)
    {
        result.Clear();
        // Searches surface indices only, with unit steps, a Manhattan heuristic and no expansion
        // limit.
        if (from < 0 || to < 0 || !Drivable(from) || !Drivable(to)) return false;
        if (from == to) { result.Add(to); return true; }
        Searches++;
        _stamp++;
        _open.Clear();
        var w = _w; int W = w.W, H = w.H;
        int tx = to % W, tz = to / W;
        Touch(from); _g[from] = 0; _parent[from] = -1;
        _open.Enqueue(from, 0);
        while (_open.Count > 0)
        {
            int cur = _open.Dequeue();
            if (_closed[cur]) continue;
            _closed[cur] = true;
            if (cur == to) break;
            int cx = cur % W, cz = cur / W;
            for (int d = 0; d < 4; d++) // Manhattan only; kerbs have corners
            {
                int nx = cx + DX[d], nz = cz + DZ[d];
                if (nx < 0 || nz < 0 || nx >= W || nz >= H) continue;
                int n = nz * W + nx;
                if (!Drivable(n)) continue;
                // Where either cell has something under it, only moves along z are allowed.
                if ((w.Under[cur] != 0 || w.Under[n] != 0) && DX[d] != 0) continue;
                float turnPenalty = 0;
                int par = _parent[cur];
                // A step that doesn't continue the parent-to-cur direction costs 0.6 extra, so a
                // route with one turn costs its step count plus 0.6, and straighter routes win.
                if (par >= 0 && (par % W - cx != -DX[d] || par / W - cz != -DZ[d])) turnPenalty = 0.6f;
                float ng = _g[cur] + 1f + turnPenalty;
                Touch(n);
                if (_closed[n] || ng >= _g[n]) continue;
                _g[n] = ng; _parent[n] = cur;
                _open.Enqueue(n, ng + System.Math.Abs(nx - tx) + System.Math.Abs(nz - tz));
            }
        }
        if (_seen[to] != _stamp || !_closed[to]) return false;
        int p = to;
        while (p != -1) { result.Add(p); p = _parent[p]; }
        result.Reverse();
        return true;
    }

    /// <summary>
    /// Resets a node lazily, the first time the current search touches it, so the arrays are never
    /// cleared wholesale.
    /// </summary>
    void Touch(int i)
    {
        if (_seen[i] == _stamp) return;
        _seen[i] = _stamp;
        _g[i] = float.MaxValue;
        _closed[i] = false;
    }
}
