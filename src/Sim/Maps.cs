/*
 * Defines the scenario list and the painters that draw each scenario's landscape into a World's
 * per-cell arrays. The static constructor adds four MapDefs; each one's Painter lambda calls the
 * feature painters in a set order with seeds offset from the map's Seed. Each feature painter
 * registers a Feature through NewFeature and claims cells through Mark, which writes its index
 * into FeatureAt. It then sets terrain, tree, trail, deck or flattened flags and records guest
 * spots, loops, an entry and a landmark. Later painters overwrite cells painted earlier, and
 * TreeBelt and ScatterTrees skip claimed cells, so the tree passes run last.
 */
using System.Collections.Generic;
using CampingManager.Content;
using CampingManager.Core;
using Godot;
using Noise = CampingManager.Core.Noise;

namespace CampingManager.Sim;

/// <summary>Starting maps and the painters for their landscape features.</summary>
public static class Maps
{
    /// <summary>
    /// Filled once by the static constructor in the order bay, vroom, mud, grand. Get falls back to
    /// index 0, so the first entry is the default map.
    /// </summary>
    public static readonly List<MapDef> All = new();

    /// <summary>
    /// Runs once before the first use of Maps, so All is complete before any caller reads it.
    /// </summary>
    static Maps()
    {
        All.Add(new MapDef
        {
            Id = "bay",
            CampName = "Sandy Bottoms Bay",
            Tagline = "Where the sand gets everywhere. Everywhere.",
            Desc = "A huge sleepy field around a golden bay, with a fishing lake on one side and pine woods on the " +
                   "other. Buy beach access to lure the surfers and sunbathers, the lake for the anglers (and Gary), and " +
                   "the woods for people who own walking poles.",
            Difficulty = "Gentle",
            Highlights = new[] { "Beach", "Fishing lake", "Pine woods trail" },
            Seed = 11, ParcelsX = 26, ParcelsZ = 14, SouthParcelsZ = 3, EntranceX = 100,
            StartMoney = 50000f,
            StartParcels = { (11, 12), (11, 13), (12, 12), (12, 13), (13, 12), (13, 13) },
            Goals = { Goal.Rating(4f), Goal.Guests(140), Goal.CampValue(500000f), Goal.Science(10) },
            Painter = (w, m) =>
            {
                // Painters run top to bottom, and a later painter's Mark replaces FeatureAt for
                // any cell it shares with an earlier one. Each call gets a different seed offset
                // so their noise patterns don't line up.
                SeaAndBeach(w, m.Seed, 8, 9, "Sandy Bottoms Beach", 11f);
                Lake(w, m.Seed + 1, 60f, 77f, 14f, 9.5f, "Lake Soggybottom");
                ForestTrail(w, m.Seed + 4, 160, 36, 207, 86, "The Pining Pines");
                // Runs after ForestTrail. Cells already claimed by the woods or lake are skipped,
                // so the belt only fills unclaimed cells of this rectangle.
                TreeBelt(w, m.Seed + 2, 0, 30, 26, 66, 0.5f);
                ScatterTrees(w, m.Seed + 3, 0.2f);
            }
        });

        All.Add(new MapDef
        {
            Id = "vroom",
            CampName = "Vroomhaven Camping",
            Tagline = "Earplugs available at reception. €4.",
            Desc = "A wide valley next door to a very loud racetrack, a very quiet forest and a pond the mechanics " +
                   "rinse things in. Petrolheads will pay anything for a view of the track. Everyone else will pay for earplugs.",
            Difficulty = "Medium",
            Highlights = new[] { "Racetrack", "Forest trail", "Pond" },
            Seed = 23, ParcelsX = 24, ParcelsZ = 14, SouthParcelsZ = 3, EntranceX = 92,
            StartMoney = 46000f,
            StartParcels = { (10, 12), (10, 13), (11, 12), (11, 13), (12, 12), (12, 13) },
            Goals = { Goal.Rating(3.8f), Goal.Guests(130), Goal.Features(3), Goal.CampValue(450000f), Goal.Science(14) },
            Painter = (w, m) =>
            {
                // Superellipse centred on cell (138, 42) with half-widths of 26 by 14 cells,
                // placed east of the woods painted next.
                Racetrack(w, m.Seed, 138f, 42f, 26f, 14f, "Vroomhaven Speedway");
                ForestTrail(w, m.Seed + 1, 0, 8, 50, 74, "The Mildly Haunted Woods");
                Lake(w, m.Seed + 3, 82f, 22f, 12f, 8f, "Dipstick Pond");
                ScatterTrees(w, m.Seed + 2, 0.18f);
            }
        });

        All.Add(new MapDef
        {
            Id = "mud",
            CampName = "Squelchfield Meadows",
            Tagline = "Wellies mandatory. Sleep optional.",
            Desc = "Festival country, and lots of it. A massive music festival, a lake, a wood full of lost wellies " +
                   "and a wheat field where the crop circles appear every night. Totally natural. Nothing to see here.",
            Difficulty = "Tricky",
            Highlights = new[] { "Festival grounds", "Lake", "Crop circles", "Forest trail" },
            Seed = 37, ParcelsX = 26, ParcelsZ = 14, SouthParcelsZ = 3, EntranceX = 100,
            StartMoney = 44000f,
            StartParcels = { (11, 12), (11, 13), (12, 12), (12, 13), (13, 12), (13, 13) },
            Goals = { Goal.Rating(3.8f), Goal.Guests(160), Goal.Features(4), Goal.Science(18) },
            Painter = (w, m) =>
            {
                // The festival grounds are painted first. The lake, field and wood that follow sit
                // in other rectangles, so they don't overwrite its cells.
                Festival(w, m.Seed, 62, 12, 124, 46, "The Squelchfield Festival");
                Lake(w, m.Seed + 1, 50f, 79f, 13f, 9f, "Duckmere Pond");
                CropCircles(w, m.Seed + 2, 142, 24, 186, 76, "The Suspicious Wheat Field");
                ForestTrail(w, m.Seed + 4, 0, 6, 44, 52, "Wellyboot Wood");
                ScatterTrees(w, m.Seed + 3, 0.16f);
            }
        });

        All.Add(new MapDef
        {
            Id = "grand",
            CampName = "Grand Everything Valley",
            Tagline = "It has everything. Including a goat, probably.",
            Desc = "The sandbox: over forty hectares with a beach, a lake, a racetrack, a festival, a forest and crop " +
                   "circles, and plenty of money to start with. Build the camping empire of your dreams.",
            Difficulty = "Sandbox",
            Highlights = new[] { "Beach", "Lake", "Racetrack", "Festival", "Forest", "Crop circles" },
            Seed = 51, ParcelsX = 34, ParcelsZ = 17, SouthParcelsZ = 4, EntranceX = 140,
            StartMoney = 300000f,
            StartParcels = { (16, 15), (16, 16), (17, 15), (17, 16), (18, 15), (18, 16) },
            Goals = { Goal.Rating(4.2f), Goal.Guests(300), Goal.Features(5), Goal.CampValue(1500000f), Goal.Science(Sciences.All.Count) },
            Painter = (w, m) =>
            {
                // Same sea and beach as the bay map, but with a shallower bulge of 6 cells in the
                // middle.
                SeaAndBeach(w, m.Seed, 8, 9, "Grand Beach", 6f);
                Festival(w, m.Seed + 1, 8, 32, 62, 64, "The Big Stomp Grounds");
                Racetrack(w, m.Seed + 2, 222f, 52f, 26f, 14f, "Valley Raceway");
                CropCircles(w, m.Seed + 3, 106, 34, 160, 66, "Farmer Pete's Visited Field");
                Lake(w, m.Seed + 4, 72f, 100f, 15f, 10.5f, "Lake Splashmore");
                ForestTrail(w, m.Seed + 5, 212, 80, 271, 132, "Whispering Pinewood");
                // Trees are scattered last, after every feature has claimed its cells, so none
                // land inside a feature.
                ScatterTrees(w, m.Seed + 6, 0.17f);
            }
        });
    }

    /// <summary>
    /// Linear search by Id. An unknown id falls back to the first map ("bay") instead of returning
    /// nothing.
    /// </summary>
    public static MapDef Get(string id) => All.Find(m => m.Id == id) ?? All[0];

    // ------------------------------------------------------------------
    // Feature helpers
    // ------------------------------------------------------------------

    private static Feature NewFeature(World w, FeatureKind k, string name, string desc, int cost,
        TribeId tribe, Leisure l)
    {
        // Index is the feature's position in w.Features, taken before the Add, so FeatureAt values
        // index straight into that list. The bounds start inverted so the first Mark sets them. A
        // feature that never marks a cell keeps inverted bounds.
        var f = new Feature
        {
            Kind = k, Name = name, Desc = desc, Cost = cost, Tribe = tribe, Leisure = l,
            Index = w.Features.Count,
            X0 = int.MaxValue, Z0 = int.MaxValue, X1 = int.MinValue, Z1 = int.MinValue
        };
        w.Features.Add(f);
        return f;
    }

    private static void Mark(World w, Feature f, int x, int z)
    {
        // Only cells inside the grid and in the parcel rows (z < ParcelRows) are claimed. Rows
        // past ParcelRows can be painted but never belong to a feature.
        if (!w.InBounds(x, z) || z >= w.ParcelRows) return;
        // Last writer wins: a later feature takes over the cell. The bounding box then grows to
        // include (x, z).
        w.FeatureAt[w.Idx(x, z)] = (sbyte)f.Index;
        f.X0 = Mathf.Min(f.X0, x);
        f.Z0 = Mathf.Min(f.Z0, z);
        f.X1 = Mathf.Max(f.X1, x);
        f.Z1 = Mathf.Max(f.Z1, z);
    }

    /// <summary>
    /// The same bounds test as Mark, used by painters to skip cells before touching the arrays.
    /// </summary>
    private static bool Ok(World w, int x, int z) => w.InBounds(x, z) && z < w.ParcelRows;

    /// <summary>
    /// Converts cell coordinates to the world position of the cell centre at 3 units per cell. For
    /// example, cell (2, 4) gives (7.5, 0, 13.5). Fractional inputs let callers place points
    /// between centres.
    /// </summary>
    private static Vector3 C(World w, float x, float z) => new((x + 0.5f) * World.Cell, 0f, (z + 0.5f) * World.Cell);

    /// <summary>Deterministic small jitter per cell so features don't look gridded.</summary>
    private static float Jitter(int x, int z, int seed, float amp) => (Noise.Hash(x, z, seed) - 0.5f) * 2f * amp;

    // ------------------------------------------------------------------
    // The big map's features
    // ------------------------------------------------------------------

    /// <summary>Strip along the low-z edge: sea with a bay bulging in the middle, a sandy beach with sunbathers,
    /// and swimmers and surfers in the water.</summary>
    public static Feature SeaAndBeach(World w, int seed, int seaDepth, int beachDepth, string name, float bay = 0f)
    {
        // Registered before any painting so Mark can tag cells with this feature's index.
        var f = NewFeature(w, FeatureKind.Beach, name,
            "Golden sand, mild waves and the faint smell of sun cream. Attracts surfers and sun worshippers. " +
            "Also seagulls with no respect for sandwiches.",
            12000, TribeId.SunWorshippers, Leisure.Beach);

        // Per column, shore is the first sand row (rows below it are water) and beach is the last
        // sand row. Both arrays are reused for spots, the entry and the landmark.
        var shore = new int[w.W];
        var beach = new int[w.W];
        for (int x = 0; x < w.W; x++)
        {
            // u is the column's distance from the map centre in units of 0.27 × W. The bay term
            // bay × exp(-u²) adds the full bay depth in the middle and about 37% of it at u = 1.
            // On the bay map, the centre column gets 8 + 11 plus noise, so its water line sits
            // near row 19.
            float u = (x - w.W * 0.5f) / (w.W * 0.27f);
            shore[x] = seaDepth + Mathf.RoundToInt((Noise.ValueFbm(x * 0.07f, 0.5f, seed, 3) - 0.5f) * 5f
                                                   + bay * Mathf.Exp(-u * u));
            beach[x] = shore[x] + beachDepth + Mathf.RoundToInt((Noise.ValueFbm(x * 0.11f, 3.3f, seed + 5, 3) - 0.5f) * 4f);
            // Goes one row past the beach so a strip of grass behind the sand is cleared of trees
            // and still belongs to the beach feature.
            for (int z = 0; z <= beach[x] + 1; z++)
            {
                if (!Ok(w, x, z)) continue;
                int i = w.Idx(x, z);
                w.Ter[i] = z < shore[x] ? Terrain.Water : (z <= beach[x] ? Terrain.Sand : Terrain.Grass);
                w.Tree[i] = 0;
                Mark(w, f, x, z);
            }
        }

        // The first and last columns are skipped.
        for (int x = 1; x < w.W - 1; x++)
        {
            // Sunbathers scattered over the beach, most lounging facing the waves.
            for (int z = shore[x] + 1; z < beach[x]; z++)
                if (Noise.Hash(x, z, seed + 9) < 0.42f)
                    f.Spots.Add(new Spot
                    {
                        Pos = C(w, x + Jitter(x, z, seed, 0.25f), z + Jitter(z, x, seed, 0.25f)),
                        Yaw = Mathf.Pi + Jitter(x, z, seed + 1, 0.5f), Anim = Anim.Lie
                    });

            // Swimmers just off the water line, and surfers bobbing further out at their favourite breaks.
            var shoreV = C(w, x, shore[x] + 0.1f);
            // Even columns get two swimmers, one and two rows seaward of the water line. Shore
            // holds that column's water-line point. Columns with x % 4 == 1 also get one surfer
            // about four rows out, with its yaw picked between 0 and π by hash.
            if (x % 2 == 0)
                for (int row = 1; row <= 2; row++)
                    f.Spots.Add(new Spot
                    {
                        Pos = C(w, x + Jitter(x, row, seed, 0.3f), shore[x] - row + 0.2f),
                        Yaw = Jitter(x, row, seed + 2, 3f), Anim = Anim.Swim, InWater = true, Shore = shoreV
                    });
            if (x % 4 == 1)
                f.Spots.Add(new Spot
                {
                    Pos = C(w, x, shore[x] - 4 + Jitter(x, 4, seed, 0.5f)),
                    Yaw = Mathf.Pi * (Noise.Hash(x, 7, seed) < 0.5f ? 0 : 1), Anim = Anim.Surf, InWater = true, Shore = shoreV
                });
        }

        // Clamping to 2..W-3 keeps beach[ex] and shore[lx] inside the arrays even if EntranceX
        // lies off the map. The entry sits just behind the sand at the entrance column. The
        // landmark sits two rows inland of the water line at 38% of the width.
        int ex = System.Math.Clamp(w.Map.EntranceX, 2, w.W - 3);
        f.Entry = C(w, ex, beach[ex] + 1);
        int lx = System.Math.Clamp((int)(w.W * 0.38f), 2, w.W - 3);
        f.Landmark = C(w, lx, shore[lx] + 2);
        f.LandmarkYaw = Mathf.Pi;
        return f;
    }

    /// <summary>Lake in the valley: a blob of water with a fishing dock and anglers along the banks.</summary>
    public static Feature Lake(World w, int seed, float cx, float cz, float rx, float rz, string name)
    {
        // Elliptical distance scaled so the ellipse edge is 1, plus a noise wobble. A cell halfway
        // out along the x axis gives nx ≈ 0.5, so d ≈ 0.5 and the cell is water.
        float Dist(int x, int z)
        {
            float nx = (x + 0.5f - cx) / rx, nz = (z + 0.5f - cz) / rz;
            return Mathf.Sqrt(nx * nx + nz * nz) + (Noise.Value(x * 0.35f, z * 0.35f, seed) - 0.5f) * 0.4f;
        }

        var f = NewFeature(w, FeatureKind.Lake, name,
            "A murky, peaceful lake full of carp, ducks and one legendary fish called Gary. Anglers will camp " +
            "here for days, saying very little.",
            6000, TribeId.Anglers, Leisure.Lake);

        // The scan box reaches 4 cells past each radius so the noisy bank ring still fits inside
        // it.
        int x0 = (int)(cx - rx - 4f), x1 = (int)(cx + rx + 4f), z0 = (int)(cz - rz - 4f), z1 = (int)(cz + rz + 4f);
        for (int z = z0; z <= z1; z++)
            for (int x = x0; x <= x1; x++)
            {
                if (!Ok(w, x, z)) continue;
                float d = Dist(x, z);
                int i = w.Idx(x, z);
                // d < 1 is open water. Cells with d < 1.4 are still claimed, so the lake owns a
                // bank ring around the water.
                if (d < 1f) { w.Ter[i] = Terrain.Water; w.Tree[i] = 0; }
                if (d < 1.4f)
                {
                    Mark(w, f, x, z);
                    // In the bank ring, trees are removed, except that the outer part (d > 1.25)
                    // keeps a sparse chance of tree type 3.
                    if (d >= 1f) w.Tree[i] = (d > 1.25f && Noise.Hash(x, z, seed + 3) < 0.18f) ? (byte)3 : (byte)0;
                }
            }

        // Dock jutting out from the south bank, with anglers on both sides of every plank and one at the end.
        int dx = (int)cx, tip = (int)(cz + rz);
        while (tip > cz && Ok(w, dx, tip) && w.Ter[w.Idx(dx, tip)] != Terrain.Water) tip--;
        // The walk above moves north from the ellipse's southern edge in column dx and stops on
        // the first water cell, or at row cz. That stop row is tip.
        int start = tip;
        // Decks up to four consecutive water cells going north from tip, stopping at the first
        // non-water cell. start ends as the northernmost deck cell. If tip is not water, no deck
        // is laid and start stays equal to tip.
        for (int r = 0; r < 4 && Ok(w, dx, tip - r); r++)
        {
            int i = w.Idx(dx, tip - r);
            if (w.Ter[i] != Terrain.Water) break;
            w.Deck[i] = true;
            start = tip - r;
        }

        // Every deck row except the tip gets two anglers, one on each side facing away from the
        // plank at ±π/2. A four-cell dock therefore holds six side anglers plus the one at the
        // end.
        for (int rz2 = start; rz2 <= tip; rz2++)
            if (rz2 != tip)
            {
                f.Spots.Add(new Spot { Pos = C(w, dx - 0.32f, rz2), Yaw = -Mathf.Pi * 0.5f, Anim = Anim.Fish });
                f.Spots.Add(new Spot { Pos = C(w, dx + 0.32f, rz2), Yaw = Mathf.Pi * 0.5f, Anim = Anim.Fish });
            }
        // The end angler stands just north of the last plank, facing π.
        f.Spots.Add(new Spot { Pos = C(w, dx, start - 0.35f), Yaw = Mathf.Pi, Anim = Anim.Fish });

        // The landmark marks the dock's northern end.
        f.Landmark = C(w, dx, start);
        f.LandmarkYaw = Mathf.Pi;

        // Anglers along the bank: land cells of the lake with open water on a side.
        for (int z = z0; z <= z1; z++)
            for (int x = x0; x <= x1; x++)
            {
                if (!Ok(w, x, z)) continue;
                int i = w.Idx(x, z);
                // Only land cells owned by this lake are considered. That is the bank ring, and
                // only those cells no later feature has taken over.
                if (w.Ter[i] == Terrain.Water || w.FeatureAt[i] != f.Index) continue;
                Vector3 waterSide = Vector3.Zero;
                // Sums the directions to neighbouring open water, with decked cells excluded.
                // Water to the east and south, for example, gives (1, 0, 1), which points
                // diagonally between them.
                foreach (var (ox, oz) in new[] { (1, 0), (-1, 0), (0, 1), (0, -1) })
                    if (Ok(w, x + ox, z + oz) && w.Ter[w.Idx(x + ox, z + oz)] == Terrain.Water && !w.Deck[w.Idx(x + ox, z + oz)])
                        waterSide += new Vector3(ox, 0, oz);
                // A zero sum means there is no water beside the cell, or the water sits on
                // opposite sides and cancels out. About a fixed share of the remaining bank cells
                // is also dropped by hash.
                if (waterSide.LengthSquared() < .5f || Noise.Hash(x, z, seed + 11) > .55f) continue;
                waterSide = waterSide.Normalized();
                w.Tree[i] = 0;
                // The angler stands 0.9 world units from the cell centre toward the water and
                // faces it.
                f.Spots.Add(new Spot { Pos = C(w, x, z) + waterSide * .9f, Yaw = MathUtil.YawOf(waterSide), Anim = Anim.Fish });
            }

        // One cell south of the dock's landward end, where guests arrive.
        f.Entry = C(w, dx, tip + 1);
        return f;
    }

    /// <summary>Plants trees on unclaimed grass in a rectangular area, thinning out towards its edges.</summary>
    public static void TreeBelt(World w, int seed, int x0, int z0, int x1, int z1, float density)
    {
        for (int z = z0; z <= z1; z++)
            for (int x = x0; x <= x1; x++)
            {
                if (!Ok(w, x, z)) continue;
                int i = w.Idx(x, z);
                // Skips cells with a non-zero terrain value and cells any feature owns.
                if ((byte)w.Ter[i] > 0 || w.FeatureAt[i] >= 0) continue;
                // Distance to the nearest rectangle side, in units of 4 cells. The clamp of edge +
                // 0.3 gives 0.3 on the border and 0.8 two cells in. It reaches 1 from three cells
                // in, so the belt thins toward its edges.
                float edge = Mathf.Min(Mathf.Min(x - x0, x1 - x), Mathf.Min(z - z0, z1 - z)) / 4f;
                float n = Noise.ValueFbm(x * 0.15f, z * 0.15f, seed, 3);
                // Most planted cells get tree type 2. The rest are split between types 1 and 3.
                if (Noise.Hash(x, z, seed) < density * MathUtil.Clamp01(edge + 0.3f) * (0.5f + n))
                    w.Tree[i] = Noise.Hash(z, x, seed) < 0.6f ? (byte)2 : (Noise.Hash(x, x + z, seed) < 0.5f ? (byte)1 : (byte)3);
            }
    }

    /// <summary>
    /// Paints a noisy rectangle of forest, cuts a looping trail through it, and adds a spur trail
    /// toward the camp entrance.
    /// </summary>
    public static Feature ForestTrail(World w, int seed, int x0, int z0, int x1, int z1, string name)
    {
        var f = NewFeature(w, FeatureKind.Forest, name,
            "Ancient woodland with a winding hiking trail, mushrooms already claimed by the gnomes and at least " +
            "one owl that judges you. Hikers love it.",
            4000, TribeId.Hikers, Leisure.Forest);

        float midX = (x0 + x1) * 0.5f, midZ = (z0 + z1) * 0.5f;
        float rx = (x1 - x0) * 0.5f, rz = (z1 - z0) * 0.5f;
        for (int z = z0; z <= z1; z++)
            for (int x = x0; x <= x1; x++)
            {
                if (!Ok(w, x, z)) continue;
                float nx = (x - midX) / rx, nz = (z - midZ) / rz;
                // The max of |nx| and |nz| makes a rectangle rather than an ellipse. Noise
                // roughens its outline, and cells past 1.02 are left out.
                float blob = Mathf.Max(Mathf.Abs(nx), Mathf.Abs(nz)) + (Noise.ValueFbm(x * 0.2f, z * 0.2f, seed, 3) - 0.5f) * 0.25f;
                if (blob > 1.02f) continue;
                int i = w.Idx(x, z);
                // Water painted earlier, such as a lake, is left as water and not claimed by the
                // forest.
                if (w.Ter[i] == Terrain.Water) continue;
                w.Ter[i] = Terrain.Forest;
                Mark(w, f, x, z);
                float h = Noise.Hash(x, z, seed + 1);
                // About 60% of forest cells get tree type 1 or 2, a thin band of hash values gets
                // type 3, and the rest stay open.
                w.Tree[i] = h < 0.6f ? (Noise.Hash(z, x, seed) < 0.65f ? (byte)2 : (byte)1) : (h < 0.68f ? (byte)3 : (byte)0);
            }

        // Loop trail: ellipse with waypoints on the path; clear trees along it.
        const int pts = 40;
        var path = new List<(int x, int z)>();
        // Forty waypoints on an ellipse inset 3 cells from the forest edge and scaled by 0.85,
        // with the radius jittered by noise. On the bay map rx = 23.5, so the trail runs about 17
        // cells from the centre along x.
        for (int i = 0; i < pts; i++)
        {
            float ang = (i / (float)pts) * Mathf.Tau;
            float r = 1f + (Noise.Value(i * 0.6f, 1.7f, seed + 2) - 0.5f) * 0.35f;
            path.Add((Mathf.RoundToInt(midX + Mathf.Cos(ang) * (rx - 3f) * .85f * r),
                      Mathf.RoundToInt(midZ + Mathf.Sin(ang) * (rz - 3f) * .85f * r)));
        }
        // Joins each waypoint to the next, with the modulo closing the loop back to the first.
        // Only every second waypoint enters Loop, which gives 20 points.
        for (int i = 0; i < path.Count; i++)
        {
            var a = path[i]; var b = path[(i + 1) % path.Count];
            Line(a.x, a.z, b.x, b.z, (x, z) =>
            {
                if (!Ok(w, x, z)) return;
                int ii = w.Idx(x, z);
                w.Trail[ii] = true;
                w.Tree[ii] = 0;
            });
            if (i % 2 == 0)
                f.Loop.Add(C(w, a.x, a.z));
        }

        // Spur trail from the nearest waypoint down to the camp's own edge, where the hikers pick it up.
        var startV = new Vector3(w.Map.EntranceX, 0, w.ParcelRows - 4);
        // Finds the waypoint nearest to (EntranceX, ParcelRows − 4), measured in cell units and
        // not in world units.
        int best = 0; float bestD = float.MaxValue;
        for (int i = 0; i < path.Count; i++)
        {
            float d = new Vector3(path[i].x, 0, path[i].z).DistanceSquaredTo(startV);
            if (d < bestD) { bestD = d; best = i; }
        }
        var (px, pz) = path[best];
        int ex = px, ez = pz;
        Vector3 dir = (startV - new Vector3(px, 0, pz)).Normalized();
        // Steps one cell at a time toward the entrance for at most 40 steps. The spur stops at the
        // first cell off the grid or outside this forest. If the very first cell fails, the entry
        // stays at the waypoint itself.
        for (int step = 0; step < 40; step++)
        {
            int cx = (int)Mathf.Round(px + dir.X * step), cz = (int)Mathf.Round(pz + dir.Z * step);
            if (!Ok(w, cx, cz)) break;
            int i = w.Idx(cx, cz);
            if (w.FeatureAt[i] != f.Index) break; // ended up outside the woodland: stop the trail there
            w.Trail[i] = true;
            w.Tree[i] = 0;
            ex = cx; ez = cz;
        }
        f.Entry = C(w, ex, ez);
        // The landmark sits 1.6 world units east of the spur's end and is turned along the spur
        // direction.
        f.Landmark = C(w, ex, ez) + new Vector3(1.6f, 0f, 0);
        f.LandmarkYaw = MathUtil.YawOf(dir);

        // A few spots for birdwatchers along the way.
        for (int i = 3; i < path.Count; i += 7)
            f.Spots.Add(new Spot { Pos = C(w, path[i].x, path[i].z) + new Vector3(1.2f, 0, 0), Yaw = Jitter(i, 3, seed, 3f), Anim = Anim.Watch });

        return f;
    }

    /// <summary>Bresenham-style line drawing into the grid.</summary>
    private static void Line(int x0, int z0, int x1, int z1, System.Action<int, int> plot)
    {
        // Integer line drawing with a combined error term. dz is stored negative so one err value
        // steers both axes, and both endpoints are plotted. For example, (0,0) to (3,1) plots
        // (0,0), (1,0), (2,1), (3,1).
        int dx = System.Math.Abs(x1 - x0), dz = -System.Math.Abs(z1 - z0);
        int sx = x0 < x1 ? 1 : -1, sz = z0 < z1 ? 1 : -1, err = dx + dz;
        while (true)
        {
            plot(x0, z0);
            if (x0 == x1 && z0 == z1) break;
            int e2 = 2 * err;
            if (e2 >= dz) { err += dz; x0 += sx; }
            if (e2 <= dx) { err += dx; z0 += sz; }
        }
    }

    /// <summary>
    /// Paints a superellipse oval of track terrain with a claimed infield and verge, then records
    /// its centre line, spectator spots and a grandstand.
    /// </summary>
    public static Feature Racetrack(World w, int seed, float cx, float cz, float rx, float rz, string name)
    {
        float Shape(float x, float z)
        {
            // Rounded rectangle (superellipse) — straights and banked corners.
            float nx = Mathf.Abs((x - cx) / rx), nz = Mathf.Abs((z - cz) / rz);
            // An exponent of 2.8 squares off the ellipse into straights and rounded corners. The
            // value is 1 on the track's outer edge.
            return Mathf.Pow(Mathf.Pow(nx, 2.8f) + Mathf.Pow(nz, 2.8f), 1f / 2.8f);
        }

        var f = NewFeature(w, FeatureKind.Racetrack, name,
            "A banked oval where amateur racers go round and round, very loudly, from 13:00 to 19:00. Petrolheads " +
            "will pay extra just to smell it.",
            15000, TribeId.Petrolheads, Leisure.Track);

        // The track's width as a fraction of the shape. With min(rx, rz) = 14 the band is about
        // 0.157, roughly 2.2 cells across the short axis.
        float band = 2.2f / Mathf.Min(rx, rz);
        for (int z = (int)(cz - rz - 4f); z <= (int)(cz + rz + 4f); z++)
            for (int x = (int)(cx - rx - 4f); x <= (int)(cx + rx + 4f); x++)
            {
                if (!Ok(w, x, z)) continue;
                float s = Shape(x + 0.5f, z + 0.5f);
                int i = w.Idx(x, z);
                // Cells up to 3.2 cells past the outer edge are still claimed and cleared as
                // verge. Infield cells are claimed and cleared too, but keep their terrain.
                if (s > 1f + 3.2f / Mathf.Min(rx, rz)) continue;
                Mark(w, f, x, z);
                w.Tree[i] = 0;
                if (s <= 1f && s >= 1f - band) w.Ter[i] = Terrain.Track;
            }

        // Centre line of the track loop.
        const int n = 64;
        for (int i = 0; i < n; i++)
        {
            float t = i / (float)n * Mathf.Tau, ct = Mathf.Cos(t), st = Mathf.Sin(t);
            // This maps a point on the unit circle onto the superellipse: |px|^2.8 + |pz|^2.8 =
            // cos² + sin² = 1.
            float px = Mathf.Sign(ct) * Mathf.Pow(Mathf.Abs(ct), 2f / 2.8f);
            float pz = Mathf.Sign(st) * Mathf.Pow(Mathf.Abs(st), 2f / 2.8f);
            // Scaling by 1 − band/2 puts the point in the middle of the track band. The −0.5
            // undoes the half-cell offset in C, because Shape was sampled at cell centres.
            float mid = 1f - band * 0.5f;
            var p = C(w, cx + px * rx * mid - .5f, cz + pz * rz * mid - .5f);
            f.Loop.Add(p);
            if (i % 2 == 0)
            {
                // Punters stand on the verge: just outside the outer wall, facing the track.
                float o = 1f + 1.25f / Mathf.Min(rx, rz);
                var v = C(w, cx + px * rx * o - .5f, cz + pz * rz * o - .5f);
                f.Spots.Add(new Spot { Pos = v, Yaw = MathUtil.YawOf(MathUtil.Flat(p - v)), Anim = Anim.Watch });
            }
        }

        // Grandstand on the south side of the oval, with cheering fans facing the track.
        f.Landmark = C(w, cx, cz + rz + 2.2f);
        // Seven cheering spots are spaced 1.3 world units apart along x and sit 0.6 units north of
        // the landmark, toward the track.
        f.LandmarkYaw = Mathf.Pi;
        for (int x = -3; x <= 3; x++)
            f.Spots.Add(new Spot { Pos = f.Landmark + new Vector3(x * 1.3f, 0, -0.6f), Yaw = Mathf.Pi, Anim = Anim.Cheer });

        // 3.5 cells south of the oval, past the grandstand.
        f.Entry = C(w, cx, cz + rz + 3.5f);
        return f;
    }

    /// <summary>
    /// Paints a rectangle of festival ground, puts the stage at its north edge, and fills the area
    /// with dancers facing the stage.
    /// </summary>
    public static Feature Festival(World w, int seed, int x0, int z0, int x1, int z1, string name)
    {
        var f = NewFeature(w, FeatureKind.Festival, name,
            "A permanent music festival with a main stage, questionable food trucks and bass you can feel in your " +
            "fillings. Ravers arrive in droves. Quiet guests do not.",
            18000, TribeId.Ravers, Leisure.Festival);

        for (int z = z0; z <= z1; z++)
            for (int x = x0; x <= x1; x++)
                if (Ok(w, x, z))
                {
                    int i = w.Idx(x, z);
                    // Water is left untouched and unclaimed, so a lake can cut into the rectangle.
                    if (w.Ter[i] == Terrain.Water) continue;
                    w.Ter[i] = Terrain.FestivalGround;
                    w.Tree[i] = 0;
                    Mark(w, f, x, z);
                }

        float midX = (x0 + x1) * 0.5f;
        // Centred on the northern (low-z) edge and facing yaw 0.
        f.StagePos = C(w, midX, z0 + 1.5f);
        f.StageYaw = 0f;

        // Stageward-facing crowd scatter.
        for (int z = z0 + 5; z <= z1 - 2; z++)
            for (int x = x0 + 3; x <= x1 - 3; x++)
            {
                // Distance from the stage: columns count fully and rows count 0.6. The hash
                // threshold drops as dist grows, so the crowd thins toward the back. A cell 10
                // columns off centre and 10 rows back has dist 16, which gives a threshold of
                // 0.61.
                float dist = Mathf.Abs(x - midX) + (z - z0) * 0.6f;
                if (Noise.Hash(x, z, seed) > 0.85f - dist * 0.015f) continue;
                var p = C(w, x + Jitter(x, z, seed, 0.3f), z + Jitter(z, x, seed, 0.3f));
                f.Spots.Add(new Spot { Pos = p, Yaw = MathUtil.YawOf(MathUtil.Flat(f.StagePos - p)), Anim = Anim.Dance });
            }

        // The landmark sits near the south-east corner. The entry sits half a cell past the
        // southern edge, in line with the stage.
        f.Landmark = C(w, x1 - 3, z1 - 3);
        f.LandmarkYaw = 0;
        f.Entry = C(w, midX, z1 + 0.5f);
        return f;
    }

    /// <summary>A wheat field with actual patterns in it — the crop circles every night.</summary>
    public static Feature CropCircles(World w, int seed, int x0, int z0, int x1, int z1, string name)
    {
        // Wheat is painted over the rectangle; water is skipped.
        var f = NewFeature(w, FeatureKind.CropCircles, name,
            "A wheat field where intricate crop circles appear every night. The farmer says 'aliens'. The farmer " +
            "also sells tickets. Ufologists flock here.",
            5000, TribeId.Ufologists, Leisure.Crop);

        for (int z = z0; z <= z1; z++)
            for (int x = x0; x <= x1; x++)
                if (Ok(w, x, z))
                {
                    int i = w.Idx(x, z);
                    if (w.Ter[i] == Terrain.Water) continue;
                    w.Ter[i] = Terrain.Wheat;
                    w.Tree[i] = 0;
                    Mark(w, f, x, z);
                }

        // Design pattern: several circles of differing sizes, placed so they don't overlap.
        var rng = new Rng(seed);
        var circles = new List<(float x, float z, float r)>();
        for (int c = 0; c < 4; c++)
        {
            // Tries four circles with radii of 2.2 to 3.8 cells, each kept at least one cell
            // inside the field. A candidate is rejected if its centre is closer to an existing
            // circle than the two radii plus 1.5. After 30 failed tries that circle is skipped, so
            // between zero and four circles are placed.
            float r = rng.Range(2.2f, 3.8f);
            for (int tries = 0; tries < 30; tries++)
            {
                float cx = rng.Range(x0 + r + 1, x1 - r - 1), cz = rng.Range(z0 + r + 1, z1 - r - 1);
                bool clash = false;
                foreach (var o in circles) if (Mathf.Sqrt((o.x - cx) * (o.x - cx) + (o.z - cz) * (o.z - cz)) < o.r + r + 1.5f) clash = true;
                if (clash) continue;
                circles.Add((cx, cz, r));
                break;
            }
        }

        foreach (var (cx, cz, r) in circles)
        {
            // Flattens cells whose centre lies within r of the circle centre.
            for (int z = (int)(cz - r - 1); z <= (int)(cz + r + 1); z++)
            for (int x = (int)(cx - r - 1); x <= (int)(cx + r + 1); x++)
                if (Ok(w, x, z) && Mathf.Sqrt((x + .5f - cx) * (x + .5f - cx) + (z + .5f - cz) * (z + .5f - cz)) <= r)
                    w.Flattened[w.Idx(x, z)] = true;
            // Packed into a Vector3 in world units: X and Z are the centre, and Y carries the
            // radius.
            f.Circles.Add(new Vector3(cx * World.Cell, r * World.Cell, cz * World.Cell));
            // Visitors standing about inside the circle.
            int n = (int)(r * 2.5f);
            for (int i = 0; i < n; i++)
            {
                float a = i / (float)n * Mathf.Tau + rng.Range(0f, .4f);
                float rr = r * rng.Range(.25f, .8f);
                var p = new Vector3((cx + Mathf.Cos(a) * rr) * World.Cell, 0, (cz + Mathf.Sin(a) * rr) * World.Cell);
                f.Spots.Add(new Spot { Pos = p, Yaw = rng.Range(0f, Mathf.Tau), Anim = Anim.Stargaze });
            }
        }

        // Flattened narrow path linking the circles and running out to the field's edge so people can walk it.
        int midX = (x0 + x1) / 2;
        // Links each circle to the next. The last one links to the middle of the field's southern
        // edge. Only cells of this field are flattened, so the path never marks ground outside it.
        for (int i = 0; i < circles.Count; i++)
        {
            var (cx, cz, r) = circles[i];
            var next = i + 1 < circles.Count ? circles[i + 1] : (x: midX + .5f, z: z1 + .5f, r: 0f);
            Line((int)cx, (int)cz, (int)next.x, (int)next.z, (x, z) =>
            {
                if (Ok(w, x, z) && w.FeatureAt[w.Idx(x, z)] == f.Index) w.Flattened[w.Idx(x, z)] = true;
            });
        }
        if (circles.Count > 0)
        {
            var last = circles[circles.Count - 1];
            Line((int)last.x, (int)last.z, midX, z1, (x, z) =>
            {
                if (Ok(w, x, z) && w.FeatureAt[w.Idx(x, z)] == f.Index) w.Flattened[w.Idx(x, z)] = true;
            });
        }

        // The landmark sits near the south-west corner. The entry is half a cell south of the
        // field, matching where the path leaves it.
        f.Landmark = C(w, x0 + 1.5f, z1 - 1.5f);
        f.LandmarkYaw = 0.6f;
        f.Entry = C(w, midX, z1 + 0.5f);
        return f;
    }

    /// <summary>Scatter generic trees in noisy clumps over grass that nobody claimed.</summary>
    public static void ScatterTrees(World w, int seed, float density)
    {
        // Covers every land row, including rows past ParcelRows that Mark never claims. Those
        // outer rows get 80% of the density.
        for (int z = 0; z < w.H; z++)
            if (w.IsLandRow(z))
            {
                float rowDensity = z >= w.ParcelRows ? density * 0.8f : density;
                for (int x = 0; x < w.W; x++)
                {
                    int i = w.Idx(x, z);
                    // Skips cells with a non-zero terrain value, cells owned by a feature, and
                    // cells that already hold a tree.
                    if ((byte)w.Ter[i] > 0 || w.FeatureAt[i] >= 0 || w.Tree[i] > 0) continue;
                    float n = Noise.ValueFbm(x * 0.09f, z * 0.09f, seed, 3);
                    // Noise scales the density through Smooth to form clumps. The 0.012 base lets
                    // a few trees appear even where the noise is low.
                    float d = rowDensity * MathUtil.Smooth(0.5f, 0.78f, n) + 0.012f;
                    // Leaves a strip seven columns wide clear of trees at the entrance. It runs
                    // from nine rows inside the parcel area outward.
                    if (Mathf.Abs(x - w.Map.EntranceX) < 4 && z > w.ParcelRows - 10) continue; // keep the entrance view
                    if (Noise.Hash(x, z, seed) < d)
                    {
                        float h = Noise.Hash(z, x, seed + 1);
                        // Dense clumps (n > 0.7) mostly get tree type 2. Elsewhere type 1 leads,
                        // with types 3 and 2 mixed in.
                        w.Tree[i] = n > 0.7f
                            ? (h < 0.7f ? (byte)2 : (byte)1)
                            : (h < 0.55f ? (byte)1 : (h < 0.8f ? (byte)3 : (byte)2));
                    }
                }
            }
    }
}
