/*
 * Runs three parts of the campsite sim: the effects research has switched on and the hourly
 * research tick, the hourly and daily earnings from power, deposits and honey, and the routing of
 * every car. Cars get a queue of steps in v.Plan, each a lambda that builds a VPath and reads
 * v.Pos when it runs, so each leg starts from where the car stands at that moment. Some steps
 * enqueue further legs while they run, and these go behind whatever is already queued. Route
 * searches fill the shared _route list, so any route that must be kept is copied first.
 */
using System;
using System.Collections.Generic;
using CampingManager.Content;
using CampingManager.Core;
using Godot;

namespace CampingManager.Sim;

public sealed partial class World
{
    // science effects switched on by the research tree
    public float PathSpeed => Knows(ScienceId.RoadCraft) ? 1.5f : 1.25f;
    public float WalkMul => Knows(ScienceId.SensibleShoes) ? 1.38f : 1.2f;
    /// <summary>
    /// Each multiplier stays at 1 until its science is known; values below 1 shrink what they
    /// scale, values above 1 grow it.
    /// </summary>
    public float UpkeepMul => Knows(ScienceId.SmartMeters) ? 0.85f : 1f;
    public float LitterDecayMul => Knows(ScienceId.Composting) ? 2f : 1f;
    public float RegrowMul => Knows(ScienceId.Rewilding) ? 3f : 1f;
    public float WaspMul => Knows(ScienceId.Beekeeping) ? 0.5f : 1f;
    public float GoatMul => Knows(ScienceId.GoatLinguistics) ? 2f : 1f;
    public float ShedMul => Knows(ScienceId.PerpetualMotion) ? 1.5f : 1f;      // shed research rate

    /// <summary>Rain Harvesting puts washing water back in the tanks.</summary>
    public float UpkeepOf(Structure s)
    {
        // With Smart Meters and Rain Harvesting both known, a shower with upkeep 10 costs 10 ×
        // 0.85 × 0.6 = 5.1.
        float u = s.Def.Upkeep * UpkeepMul;
        if (Knows(ScienceId.RainHarvesting) && s.Def.Service is Service.Shower or Service.Pool or Service.Splash or Service.Laundry) u *= 0.6f;
        return u;
    }

    /// <summary>
    /// Scans every structure on each call.
    /// </summary>
    public int CountOf(BuildKind k)
    {
        int n = 0;
        foreach (var s in Structures) if (s.Def.Kind == k) n++;
        return n;
    }

    /// <summary>
    /// The funding level's points, plus 5 for each shed that is not out of action after a bang,
    /// counting at most 6 sheds. All of that is then scaled by the season.
    /// </summary>
    public float ResearchRate
    {
        get
        {
            int boffins = 0;
            foreach (var s in Structures)
                if (s.Def.Kind == BuildKind.BoffinShed && SimTime >= s.DisabledUntil) boffins++;
            // Example: with 8 working sheds, only 6 count, adding 30 (45 with Perpetual Motion)
            // before the season multiplier is applied.
            float r = Research.FundingPoints[Research.Funding] + Math.Min(boffins, Research.MaxSheds) * Research.ShedPoints * ShedMul;
            return r * SeasonResearchMul;
        }
    }

    /// <summary>
    /// Counted in calls to TickResearch, since each call adds ResearchRate once. For a cost of 100,
    /// progress 40 and rate 20, that is 3 calls.
    /// </summary>
    public float ResearchEta
    {
        get
        {
            // Nothing queued, or no research rate, means it will never finish.
            if (Research.Current is not { } cur) return float.PositiveInfinity;
            float r = ResearchRate;
            return r <= 0 ? float.PositiveInfinity : MathF.Max(0, Sciences.Get(cur).Cost - Research.Progress) / r;
        }
    }

    public void SetFunding(int level)
    {
        // Out-of-range levels are clamped to the last entry of FundingPoints, so FundingPoints and
        // FundingCost are indexed safely.
        Research.Funding = Math.Clamp(level, 0, Research.FundingPoints.Length - 1);
        ScienceChanged?.Invoke();
    }

    /// <summary>Queues id behind its missing prerequisites; with front, that chain moves to the head of the queue, and a head it displaces loses its points.</summary>
    public void QueueScience(ScienceId id, bool front = false)
    {
        Research.Enqueue(id);
        if (front && Research.Queue.Contains(id))
        {
            var head = Research.Current;
            var chain = Sciences.Closure(id, Research.Known);
            chain.Add(id);
            Research.Queue.RemoveAll(chain.Contains);
            Research.Queue.InsertRange(0, chain);
            if (Research.Current != head) Research.Progress = 0;
        }
        ScienceChanged?.Invoke();
    }

    public void UnqueueScience(ScienceId id)
    {
        Research.Dequeue(id);
        ScienceChanged?.Invoke();
    }

    void TickResearch()
    {
        var r = Research;
        if (r.Current is not { } cur) return;
        // Funding is charged a 24th of its FundingCost entry per call, and only while there is a
        // current project. It is charged before the rate check, so it is paid even when the rate
        // is zero.
        if (r.Funding > 0) Eco.Spend(Research.FundingCost[r.Funding] / 24f, Loc.N("Research"));
        float rate = ResearchRate;
        if (rate <= 0) return;
        r.Progress += rate;
        r.PointsTotal += rate;
        var def = Sciences.Get(cur);
        // Leftover progress carries to the next project. For a cost of 100, progress 95 and rate
        // 20, progress reaches 115, the project completes and 15 carries over. Only one project
        // can complete per call.
        if (r.Progress < def.Cost) return;
        r.Progress -= def.Cost;
        CompleteScience(cur);
        if (r.Queue.Count == 0) r.Progress = 0;    // don't stockpile once the queue is empty
    }

    /// <summary>
    /// Marks a science as known and takes it off the queue. Unless silent, it posts a message
    /// naming the next queued project. The science joins Known before RecomputeStatic runs, so the
    /// recomputation sees it, and listeners hear of it only after that.
    /// </summary>
    public void CompleteScience(ScienceId id, bool silent = false)
    {
        var def = Sciences.Get(id);
        Research.Known.Add(id);
        Research.Queue.Remove(id);
        if (!silent)
        {
            string next = Research.Queue.Count > 0
                ? Loc.F("Next up: {0}.", Loc.T(Sciences.Get(Research.Queue[0]).Name))
                : Loc.T("The boffins await their next project (Science window).");
            Post(Loc.F("EUREKA! {0} {1} researched. {2} {3}", Loc.Pick(Rng, Eurekas), Loc.T(def.Name), Loc.T(def.Effect), next), MsgKind.Good);
        }
        RecomputeStatic();
        ScienceChanged?.Invoke();
    }

    // ---------------------------------------------------------------------

    void HourlyServices(int h)
    {
        // Solar pays in hours 8 to 18 inclusive, which is 11 hours. Four panels in sunshine earn 4
        // × 7 = 28 each of those hours. Weather not listed earns 0.3 a panel.
        int panels = CountOf(BuildKind.SolarPanels);
        if (panels > 0 && h >= 8 && h <= 18)
        {
            float sun = Weather switch { Weather.Sunny => 7, Weather.Heatwave => 8, Weather.Cloudy => 3, Weather.Rain => 1, _ => 0.3f };
            Eco.Earn(panels * sun, Loc.N("Solar power"));
        }
        int turbines = CountOf(BuildKind.WindTurbine);
        if (turbines > 0)
        {
            // Wind earns every hour, and most in storms. Weather not listed earns 1 a turbine.
            float wind = Weather switch { Weather.Storm => 14, Weather.Rain => 9, Weather.Cloudy => 5, Weather.Sunny => 3, _ => 1 };
            Eco.Earn(turbines * wind, Loc.N("Wind power"));
        }

        PolicyHourly(h);
        OdditiesHourly(h);

        // the boffin shed: daytime only; throttled so it doesn't drown the log
        if (h >= 9 && h <= 20 && Ready("boffin", 30))
            foreach (var s in Structures)
                if (s.Def.Kind == BuildKind.BoffinShed && Rng.Chance(Knows(ScienceId.PerpetualMotion) ? 0.0012f : 0.012f))
                {
                    // The first shed that rolls its chance goes bang, and the loop breaks, so at
                    // most one shed bangs per call. Perpetual Motion makes a bang ten times less
                    // likely. The shed stops adding to ResearchRate until SimTime reaches
                    // DisabledUntil.
                    Fired("boffin");
                    s.DisabledUntil = SimTime + 30f;
                    Float(s.Center + Vector3.Up * 4f, Loc.T("BANG!"), new Color(1f, 0.6f, 0.2f));
                    Post(Loc.F("{0} went BANG. {1} It'll be back in two hours.", FacilityNames.Display(s.Name), Loc.Pick(Rng, BoffinBangs)), MsgKind.Funny, s.Center, s);
                    // Staying guests within 30 units, comparing squared flat distances, get 8
                    // added to their Fun need.
                    foreach (var g in Guests)
                        if (g.Party.State == PartyState.Staying && MathUtil.FlatDistSq(g.Pos, s.Center) < 30f * 30f)
                            g.AddNeed(Need.Fun, 8);
                    break;
                }
    }

    void DailyServices()
    {
        int banks = CountOf(BuildKind.Recycling);
        if (banks > 0)
        {
            // Deposits are capped by the crowd: with 20 guests on site the cap is 12, however many
            // banks there are.
            float deposits = Math.Min(banks * 45f, GuestsOnSite * 0.6f);
            Eco.Earn(deposits, Loc.N("Bottle deposits"));
        }
        // Hives produce nothing in winter.
        if (Season != Season.Winter)
        {
            float honey = 0;
            foreach (var s in Structures)
                if (s.Def.Kind == BuildKind.Beehives) honey += HoneyOf(s);
            if (honey > 0)
            {
                Eco.Earn(honey, Loc.N("Honey"));
                // At most a quarter of the days that pass the throttle bring a bee message.
                if (Ready("bees", 96) && Rng.Chance(0.25f))
                {
                    Fired("bees");
                    Post(Loc.Pick(Rng, BeeNews), MsgKind.Funny, null);
                }
            }
        }
        PolicyDaily();
    }

    /// <summary>
    /// Each flower bed or wildflower meadow within 25 flat units of the hive adds 5, up to
    /// HoneyFlowers of them. A bed near two hives counts for both hives.
    /// </summary>
    public float HoneyOf(Structure hive)
    {
        int flowers = 0;
        foreach (var s in Structures)
            if (s.Def.Kind is BuildKind.FlowerBed or BuildKind.WildflowerMeadow && MathUtil.FlatDistSq(s.Center, hive.Center) < HoneyRange * HoneyRange) flowers++;
        return HoneyBase + Math.Min(flowers, HoneyFlowers) * HoneyPerFlower;
    }

    // ---------------------------------------------------------------------
    // Vehicles

    public float NorthLaneZ => (NorthLaneRow + 0.5f) * Cell;

    /// <summary>
    /// Grid cells are 3 units wide, so a row's centre line sits at (row + 0.5) × 3. Row 4 gives z =
    /// 13.5.
    /// </summary>
    public float SouthLaneZ => (SouthLaneRow + 0.5f) * Cell;

    public float VergeZ => (VergeRow + 0.5f) * Cell;

    public float EntranceLaneX => (EntranceX + 0.5f) * Cell;

    public float OffWest => -32f;

    /// <summary>
    /// Both ends of the road lie 32 units beyond the map edges, so cars appear and vanish out of
    /// view.
    /// </summary>
    public float OffEast => W * Cell + 32f;

    public int EntranceCell => Idx(EntranceX, VergeRow);

    /// <summary>
    /// 18 units east of the entrance lane on the north lane, clamped to stay at least 14 units
    /// inside each map edge.
    /// </summary>
    public Vector3 BusStop => new(Math.Clamp(EntranceLaneX + 18f, 14f, W * Cell - 14f), 0, NorthLaneZ);

    public Vector3 BusStopWait => new(BusStop.X - 2, 0, VergeZ - 0.4f);

    public Vector3 WalkOffPoint(bool west) => new(west ? -12f : W * Cell + 12f, 0, VergeZ);

    public Color RandomPaint() => Rng.Pick(Paints);

    static float YawOfDir(Vector3 d) => MathUtil.YawOf(d);

    /// <summary>
    /// When both cells are the same cell, the zero difference cannot be normalised, so Vector3.Back
    /// is used instead.
    /// </summary>
    Vector3 CellDir(int from, int to)
    {
        var d = CellCenter(to) - CellCenter(from);
        return d.LengthSquared() <= 0.0001f ? Vector3.Back : d.Normalized();
    }

    /// <summary>
    /// Follow a route of on-grid cells, pushing each out by lane offset. The bend at each cell is
    /// taken at its bisector, which stays exactly one offset from both edges whether the road
    /// turns left, right or doubles back.
    /// </summary>
    public void AddLanePoints(List<int> cells, List<Vector3> into, int start = 0, Vector3? entryDir = null)
    {
        for (int i = start; i < cells.Count; i++)
        {
            var c = CellCenter(cells[i]);
            // The first cell takes entryDir as its inbound direction. The last cell uses its
            // inbound direction for the outbound one too, so it gets a plain side offset.
            var din = i > 0 ? CellDir(cells[i - 1], cells[i]) : entryDir ?? Vector3.Zero;
            var dout = i < cells.Count - 1 ? CellDir(cells[i], cells[i + 1]) : din;
            // With no entry direction, the first cell borrows its outbound direction. A lone cell
            // with neither direction gets its centre.
            if (din.LengthSquared() < 0.01f) din = dout;
            if (din.LengthSquared() < 0.01f) { into.Add(c); continue; }
            var bis = MathUtil.Right(din) + MathUtil.Right(dout);
            float len = bis.LengthSquared();
            // Straight on, bis is twice Right, len is 4, and the point lies LaneOffset to the
            // right. At a right-angle bend, len is 2, and the point lies LaneOffset × √2 from the
            // centre, which is LaneOffset from each edge. Doubling back makes bis nearly zero, so
            // the point falls back to a plain side offset.
            into.Add(len < 0.05f ? c + MathUtil.Right(din) * LaneOffset : c + bis * (2f * LaneOffset / len));
        }
    }

    /// <summary>The lane point for a cell and the way you are travelling through it.</summary>
    public Vector3 LanePoint(int cell, Vector3 dir) => CellCenter(cell) + MathUtil.Right(dir) * LaneOffset;

    /// <summary>Straight road between cells only has ends: add points along long segments so the spline follows them.</summary>
    static List<Vector3> Densify(List<Vector3> pts, float maxSeg = 4f)
    {
        // A segment of length d gets n − 1 evenly spaced inner points, where n = floor(d /
        // maxSeg). For 10 units, n is 2 and one point is added at the midpoint. Points within 0.1
        // flat units of the previous point are dropped.
        var dense = new List<Vector3>(pts.Count * 2);
        for (int i = 0; i < pts.Count; i++)
        {
            if (i > 0)
            {
                var a = pts[i - 1];
                var b = pts[i];
                int n = (int)(MathUtil.FlatDist(a, b) / maxSeg);
                for (int j = 1; j < n; j++) dense.Add(a.Lerp(b, (float)j / n));
            }
            if (dense.Count == 0 || MathUtil.FlatDistSq(dense[dense.Count - 1], pts[i]) > 0.01f) dense.Add(pts[i]);
        }
        return dense;
    }

    static VPath Smooth(List<Vector3> raw, float speed) => VPath.Smooth(Densify(raw), 3, speed);

    static float YawEast => Mathf.Pi / 2;

    static float YawWest => -Mathf.Pi / 2;

    /// <summary>Put a car just off the map at the end of its grid lane, then drive it in off the lane and to its place.</summary>
    public void RouteArrival(Vehicle v, bool fromWest, Action onArrived)
    {
        // Cars from the west use the south lane heading east, and cars from the east use the north
        // lane. Their start points are staggered up to 8 units further out. A trailer is hitched
        // before the car drives.
        float laneZ = fromWest ? SouthLaneZ : NorthLaneZ;
        v.Pos = new Vector3(fromWest ? OffWest - Rng.Range(0f, 8f) : OffEast + Rng.Range(0f, 8f), 0, laneZ);
        v.Yaw = fromWest ? YawEast : YawWest;
        if (v.Trailer != null) v.Hitch(v.Trailer);
        v.State = VState.Driving;
        v.Plan.Enqueue(() =>
        {
            // the lane runs the whole frontage: leave it at the entrance
            float lx = EntranceLaneX + LaneOffset;
            var eLane = new Vector3(lx, 0, laneZ);
            // The point 9 units short of the lane exit keeps the approach straight before the turn
            // in.
            var raw = new List<Vector3> { v.Pos, new(lx + (fromWest ? -9 : 9), 0, laneZ), eLane };
            // The bay is claimed only when this step runs, not when the arrival is planned.
            var bay = ClaimBay(v);
            if (bay != null)
            {
                raw.Add(BayApproach(bay));
                v.Plan.Enqueue(() => VPath.Move(v.Pos, v.Yaw, bay.ParkPos(v), bay.Yaw, false, 1.9f));
                // This replaces the onArrived handler set below, because this step runs later. A
                // car that gets a bay is marked Parked before the callback runs.
                v.OnPlanDone = () => { v.State = VState.Parked; onArrived(); };
            }
            else
            {
                int stop = Reception?.StopCell ?? EntranceCell;
                // Without a drivable route, the car heads straight for the stop cell's centre.
                if (Paths.Drive(EntranceCell, stop, _route)) AddLanePoints(_route, raw, 0, Vector3.Forward);
                else raw.Add(CellCenter(stop));
            }
            var p = Smooth(raw, RoadSpeed);
            // The path keeps road speed until 4 units of arc before the lane exit, then drops to
            // camp speed.
            p.SwitchAt = MathF.Max(0, p.ArcNear(eLane) - 4);
            p.SpeedAfter = CampSpeed;
            return p;
        });
        v.OnPlanDone = onArrived;
    }

    /// <summary>Append lane points from <paramref name="from"/> on, but not the first one unless we're behind it.</summary>
    static void AppendAhead(List<Vector3> raw, List<Vector3> lane, int from, Vector3 pos, Vector3 fwd)
    {
        // Lane points less than 1.2 units ahead of the car, along fwd, are skipped, so the car
        // never turns back for a point it has passed. The last point is always kept. Once one
        // point is taken, every later point follows.
        bool started = false;
        for (int i = from; i < lane.Count; i++)
        {
            if (!started && (lane[i] - pos).Dot(fwd) < 1.2f && i < lane.Count - 1) continue;
            started = true;
            raw.Add(lane[i]);
        }
    }

    /// <summary>
    /// The road cells to carry on along past a pitch's access cell, so the car can reverse in
    /// from beyond it. Empty when there is no road to carry on along.
    /// </summary>
    List<int> CellsBeyond(int access, Vector3 travelDir, int prev)
    {
        var into = new List<int>();
        var (ax, cz) = XZ(access);
        // the road the driveway opens onto carries on in the way you are already going, as far
        // as the trunk's end: that keeps the path straight through the junction instead of
        // bending at its centre
        int dx = (int)MathF.Round(travelDir.X), dz = (int)MathF.Round(travelDir.Z);
        // A diagonal direction snaps to its larger axis, so (0.6, 0.8) becomes (0, 1).
        if (Math.Abs(dx) + Math.Abs(dz) != 1)
        {
            if (MathF.Abs(travelDir.X) > MathF.Abs(travelDir.Z)) { dx = Math.Sign(travelDir.X); dz = 0; }
            else { dx = 0; dz = Math.Sign(travelDir.Z); }
        }
        // It carries on straight past the access cell for Rng.IntRange(1, 2) cells, stopping at
        // the first cell that is off the map or not road.
        int carry = Rng.IntRange(1, 2);
        for (int k = 1; k <= carry; k++)
        {
            int cx = ax + dx * k, z = cz + dz * k;
            if (!InBounds(cx, z) || Surf[Idx(cx, z)] != Surface.Road) break;
            into.Add(Idx(cx, z));
        }
        if (into.Count > 0) return into;
        // the trunk already ends here: pick a neighbouring road cell other than the one we came from
        foreach (var (ox, dz2) in new[] { (1, 0), (-1, 0), (0, 1), (0, -1) })
        {
            // Neighbours are tried in the order +x, −x, +z, −z, and the first road cell other than
            // prev wins.
            int x = ax + ox, z = cz + dz2;
            if (!InBounds(x, z)) continue;
            int c = Idx(x, z);
            if (c == prev || Surf[c] != Surface.Road) continue;
            into.Add(c);
            return into;
        }
        return into;
    }

    /// <summary>Arrive or move on: drive to the driveway, through it to your pitch.</summary>
    public void PlanToUnit(Party p)
    {
        // Backing out comes first. The route step is only built when it runs, from wherever the
        // car has got to by then.
        var v = p.Car;
        var u = p.Unit;
        v.State = VState.Driving;
        EnqueueBackOut(p, northward: true);
        v.Plan.Enqueue(() =>
        {
            int near = CellAtClamped(v.Pos);
            // A car off the road starts its route search from the reception stop cell, which must
            // exist here.
            if (Surf[near] != Surface.Road) near = Reception!.StopCell;
            // no road route to the pitch: drive straight to its access point and go in forwards
            if (u.AccessCell < 0 || !Paths.Drive(near, u.AccessCell, _route))
            {
                p.ForwardParked = true;
                EnqueueForwardIn(v, p);
                // Forward parking is enqueued before the straight path is returned, so it runs
                // right after that path.
                return Smooth(new List<Vector3> { v.Pos, u.AccessPoint }, 3.12f);
            }
            // carry through the junction, in the lane: its bisector keeps it out of the kerb,
            // and the veer off starts short of it (its arc tangent points at the pitch)
            var route = new List<int>(_route);
            // runDir holds a direction vector, not an angle. It is the last step of the route, or
            // the car's own heading when the route is a single cell.
            var runDir = route.Count >= 2 ? CellDir(route[route.Count - 2], route[route.Count - 1]) : MathUtil.Fwd(v.Yaw);
            int cameFrom = route.Count >= 2 ? route[route.Count - 2] : -1;
            var extra = CellsBeyond(u.AccessCell, runDir, cameFrom);
            // With no road beyond the access cell there is nowhere to reverse in from, so the car
            // goes in forwards.
            p.ForwardParked = extra.Count == 0;
            route.AddRange(extra);
            var raw = new List<Vector3> { v.Pos };
            if (route.Count > 1)
            {
                var lane = new List<Vector3>();
                AddLanePoints(route, lane, 0, MathUtil.Fwd(v.Yaw));
                // Lane points start from index 1, so the car does not steer back to its own
                // starting cell.
                AppendAhead(raw, lane, 1, v.Pos, v.Fwd);
            }
            if (p.ForwardParked)
            {
                // The final point is pulled 1.2 units back along the run, so the forward-in move
                // starts short of the access point.
                if (raw.Count > 1) raw[raw.Count - 1] -= runDir * 1.2f;
                EnqueueForwardIn(v, p);
            }
            else EnqueueReverseIn(v, p);
            return Smooth(raw, CampSpeed);
        });
    }

    void EnqueueReverseIn(Vehicle v, Party p)
    {
        var u = p.Unit;
        // Motorhomes stop at the Rv mark and everything else at Park. With a caravan, target is
        // not used.
        Vector3 target = p.Acc == Accommodation.Motorhome ? u.Rv : u.Park;
        if (p.Caravan != null)
        {
            v.Plan.Enqueue(() =>
            {
                // back the caravan onto its mark; then, unhitched, pull the bare car up to its own mark
                var caravan = p.Caravan!;
                // The caravan is backed onto its own mark with the trailer leading. The car is
                // unhitched and pulled up to Park only in the next step.
                var path = VPath.Move(caravan.Pos, caravan.Yaw, u.Caravan, u.Yaw, true, 1.3f);
                path.TrailerLeads = true;
                return path;
            });
            v.Plan.Enqueue(() => { v.Unhitch(); return VPath.Move(v.Pos, v.Yaw, u.Park, u.Yaw, false, 1f); });
        }
        else v.Plan.Enqueue(() => VPath.Move(v.Pos, v.Yaw, target, u.Yaw, true, 1.6f));
        v.OnPlanDone = p.OnParked;
    }

    void EnqueueForwardIn(Vehicle v, Party p)
    {
        var u = p.Unit;
        // Entering forwards means facing opposite the unit's yaw.
        float inYaw = u.Yaw + Mathf.Pi;
        var fwd = MathUtil.Fwd(inYaw);
        // A towing car stops 1 unit past the caravan mark in the direction it drives in, then
        // unhitches after a 0.5 pause.
        Vector3 target = p.Caravan != null ? u.Caravan + fwd * 1f :
                         p.Acc == Accommodation.Motorhome ? u.Rv : u.Park;
        v.Plan.Enqueue(() => VPath.Move(v.Pos, v.Yaw, target, inYaw, false, 1.8f));
        if (p.Caravan != null) v.Plan.Enqueue(() => { v.Unhitch(); return VPath.Pause(0.5f); });
        v.OnPlanDone = p.OnParked;
    }

    /// <summary>Out along a one-lane grid road and off the map at an edge, still in lane.</summary>
    void AddExit(List<Vector3> raw, bool toWest)
    {
        // The exit runs on the opposite side of the lane to arrivals. Westbound cars use the north
        // lane, eastbound cars the south lane, and both go 8 units along, then off the map.
        float lx = EntranceLaneX - LaneOffset;
        if (toWest)
        {
            raw.Add(new(lx, 0, NorthLaneZ));
            raw.Add(new(lx - 8, 0, NorthLaneZ));
            raw.Add(new(OffWest, 0, NorthLaneZ));
            return;
        }
        raw.Add(new(lx, 0, SouthLaneZ));
        raw.Add(new(lx + 8, 0, SouthLaneZ));
        raw.Add(new(OffEast, 0, SouthLaneZ));
    }

    /// <summary>Pack up: out to the entry, turn around if there's nowhere else to go, and away.</summary>
    public void PlanDeparture(Party p, bool fromPitch)
    {
        // Heading west or east is a coin toss. Removal of the party is set as the plan's end
        // before any steps are queued.
        var v = p.Car;
        bool toWest = Rng.Chance(0.5f);
        v.State = VState.Driving;
        v.OnPlanDone = () => RemoveParty(p);
        if (!fromPitch)
        {
            // parked in a bay: back out and follow the lane out; otherwise turn around
            if (p.Bay != null)
            {
                EnqueueBackOut(p, northward: false);
                EnqueueDriveOut(v, toWest);
            }
            else PlanTurnAround(v, toWest);
            return;
        }
        var u = p.Unit;
        // A unit with no access cell uses the cell under its access point.
        int access = u.AccessCell >= 0 ? u.AccessCell : CellAtClamped(u.AccessPoint);
        if (p.Caravan != null && !p.ForwardParked)
        {
            v.Plan.Enqueue(() =>
            {
                // reverse up to the caravan's hitch
                var c = p.Caravan!;
                // The car reverses to the caravan's hitch end: its centre plus half of each length
                // plus 0.05, along the caravan's facing.
                var pos = c.Pos + MathUtil.Fwd(c.Yaw) * (c.Length / 2 + v.Length / 2 + 0.05f);
                return VPath.Move(v.Pos, v.Yaw, pos, c.Yaw, true, 0.9f);
            });
            v.Plan.Enqueue(() => { v.Hitch(p.Caravan!); return VPath.Pause(1.5f); });
        }
        else if (p.Caravan != null)
            v.Plan.Enqueue(() => { v.Hitch(p.Caravan); return VPath.Pause(1.5f); });
        // now on the grid: the whole way out goes in order, so it cannot arc across the frontage
        v.Plan.Enqueue(() =>
        {
            // a cell that is not road (a firepit, a table) is no way back out: start at the driveway
            var route = Surf[access] == Surface.Road && Paths.Drive(access, EntranceCell, _route)
                ? new List<int>(_route) : new List<int> { access };
            var lane = new List<Vector3>();
            var din = route.Count >= 2 ? CellDir(route[0], route[1]) : Vector3.Back;
            AddLanePoints(route, lane, 0, din);
            // The car aims for the second lane point, or the only one when the route is a single
            // cell.
            int next = Math.Min(1, lane.Count - 1);
            var first = lane[next];
            var firstDir = route.Count >= 2 ? CellDir(route[0], route[1]) : din;
            // from first, so the car joins the lane at its own bisector instead of steering back to it
            v.Plan.Enqueue(() => { var raw = new List<Vector3> { v.Pos }; AppendAhead(raw, lane, next + 1, v.Pos, v.Fwd); AddExit(raw, toWest); return SmoothMixed(raw); });
            if (!p.ForwardParked) return VPath.Move(v.Pos, v.Yaw, first, YawOfDir(firstDir), false, 1.8f);
            // forward-parked with a caravan: reverse it out, caravan leading, so it ends
            // behind the car's lane point with the car pointing along the way out
            if (p.Caravan != null)
            {
                var c = p.Caravan;
                // The caravan ends behind first by half of each length plus 0.3, leaving the car
                // just short of its lane point.
                var caravanEnd = first - firstDir * (c.Length / 2 + v.Length / 2 + 0.3f);
                var drag = VPath.Move(c.Pos, c.Yaw, caravanEnd, YawOfDir(firstDir), true, 1.2f);
                drag.TrailerLeads = true;
                return drag;
            }
            // forward-parked, no trailer: nothing in the way, so pull it back out clear and go
            return VPath.Move(v.Pos, v.Yaw, first - firstDir * 1.5f, YawOfDir(firstDir), true, 1.4f);
        });
    }

    /// <summary>A lane path at camp speed that switches to road speed from its last lane point on.</summary>
    VPath SmoothMixed(List<Vector3> raw)
    {
        var p = Smooth(raw, CampSpeed);
        // Callers end with AddExit, so raw[Count − 2] is the point 8 units past the lane exit.
        // Only the last stretch off the map runs at road speed. Paths of fewer than 3 points stay
        // at camp speed.
        if (raw.Count >= 3) { p.SwitchAt = p.ArcNear(raw[raw.Count - 2]); p.SpeedAfter = RoadSpeed; }
        return p;
    }

    void PlanTurnAround(Vehicle v, bool toWest)
    {
        // with a barrier, first pull up short of it
        if (Barrier != null)
        {
            v.Plan.Enqueue(() =>
            {
                // The car stops 2 units short of the barrier, in the inbound lane. Half the car
                // plus the whole trailer length is kept clear.
                float half = v.Length / 2 + (v.Trailer?.Length ?? 0);
                return Smooth(new List<Vector3> { v.Pos, new(EntranceLaneX + LaneOffset, 0, Barrier.Pos.Z - half - 2) }, CampSpeed);
            });
        }
        // then a three-point turn
        v.Plan.Enqueue(() =>
        {
            var f = MathUtil.Fwd(v.Yaw);
            var r = MathUtil.Right(f);
            // First leg: forward 3.2 and 2.4 to the side opposite Right, ending turned most of the
            // way across.
            var step1 = v.Pos + f * 3.2f - r * 2.4f;
            return VPath.Move(v.Pos, v.Yaw, step1, MathUtil.YawOf(-r + f * 0.3f), false, 1.4f);
        });
        v.Plan.Enqueue(() =>
        {
            var f = MathUtil.Fwd(v.Yaw);
            var r = MathUtil.Right(f);
            // Second leg: reverse 2.2 and 0.6 further to that side, before driving out along the
            // exit lane.
            var step2 = v.Pos - f * 2.2f - r * 0.6f;
            return VPath.Move(v.Pos, v.Yaw, step2, MathUtil.YawOf(-r + f * 0.25f), true, 1.2f);
        });
        EnqueueDriveOut(v, toWest);
    }

    /// <summary>Back to the entrance along the lane and off the map at the edge.</summary>
    void EnqueueDriveOut(Vehicle v, bool toWest)
    {
        v.Plan.Enqueue(() =>
        {
            var raw = new List<Vector3> { v.Pos };
            int near = CellAtClamped(v.Pos);
            // A car off the road starts its route search from the reception stop cell, which must
            // exist.
            if (Surf[near] != Surface.Road) near = Reception!.StopCell;
            // With no route, the car heads straight for the exit points.
            if (Paths.Drive(near, EntranceCell, _route))
            {
                var lane = new List<Vector3>();
                AddLanePoints(_route, lane, 0, Vector3.Back);
                AppendAhead(raw, lane, 0, v.Pos, v.Fwd);
            }
            AddExit(raw, toWest);
            return SmoothMixed(raw);
        });
    }

    /// <summary>Passing traffic on the road: busier by day and on festival nights.</summary>
    void UpdateTraffic(float dt)
    {
        _trafficTimer -= dt;
        if (_trafficTimer > 0) return;
        float hour = Clock.Hour;
        // Busy factor by hour: 0.15 before 5:30, 0.6 until 8, 1 until 19, 0.5 until 23, then 0.25.
        float busy = hour < 5.5f ? 0.15f : hour < 8 ? 0.6f : hour < 19 ? 1f : hour < 23 ? 0.5f : 0.25f;
        if (IsFestivalNight()) busy *= 1.6f;
        // At midday the gap between cars is 5–16. At 3am, with busy at 0.15, it is about 33–107.
        // On a festival night at midday it is about 3–10.
        _trafficTimer = Rng.Range(5f, 16f) / busy;
        // The timer is reset even when 7 ambient cars already exist, so a skipped car waits a full
        // interval.
        if (_ambientCount >= 7) return;
        var kind = Rng.Pick(TrafficKinds);
        // Only sedans and SUVs can tow, and they do so with a 12% chance.
        bool canTow = kind is VehicleKind.Estate or VehicleKind.Suv;
        SpawnPassingCar(kind, canTow && Rng.Chance(0.12f), !Rng.Chance(0.5f));
    }

    /// <summary>A car (maybe towing a caravan) that drives the length of the road and disappears.</summary>
    public void SpawnPassingCar(VehicleKind kind, bool withCaravan, bool fromWest)
    {
        // west means heading west: start off the east end in the north lane. This matches the
        // lanes arrivals and exits use.
        bool west = !fromWest;
        var v = Vehicle.Create(this, kind, RandomPaint());
        v.Ambient = true;
        Vehicle? caravan = null;
        if (withCaravan)
        {
            caravan = Vehicle.Create(this, VehicleKind.Caravan, new Color(0.95f, 0.94f, 0.9f));
            caravan.Ambient = true;
            v.Trailer = caravan;
        }
        float laneZ = west ? NorthLaneZ : SouthLaneZ;
        v.Pos = new Vector3(west ? OffEast : OffWest, 0, laneZ);
        v.Yaw = west ? YawWest : YawEast;
        if (caravan != null) v.Hitch(caravan);
        v.State = VState.Driving;
        // A sports car can reach 1.15 × 1.25 ≈ 1.44 × RoadSpeed, and a banger can drop to 0.85 ×
        // 0.8 = 0.68 ×.
        float speed = RoadSpeed * Rng.Range(0.85f, 1.15f) * kind switch
        {
            VehicleKind.Banger => 0.8f,
            VehicleKind.Sports => 1.25f,
            _ => 1f,
        };
        v.Plan.Enqueue(() => Smooth(new List<Vector3> { v.Pos, new(west ? OffWest : OffEast, 0, laneZ) }, speed));
        v.OnPlanDone = () =>
        {
            // The count goes up when the car spawns and down here, so the cap in UpdateTraffic
            // tracks the cars on the road. Any caravan is removed along with its car.
            _ambientCount--;
            RemoveVehicle(v);
            if (caravan != null) RemoveVehicle(caravan);
        };
        _ambientCount++;
        AddVehicle(v);
        if (caravan != null) AddVehicle(caravan);
    }

    bool IsFestivalNight()
    {
        // A night counts as a festival night when any festival feature has its music on at the
        // current hour.
        foreach (var f in Features)
            if (f.Kind == FeatureKind.Festival && f.MusicOn(Clock.Hour)) return true;
        return false;
    }
}
