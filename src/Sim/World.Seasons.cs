/*
 * Grades each finished season from snapshot counters and the economy ledger, pays the award, posts
 * a report card and raises SeasonReported, then resets the snapshot for the next season. It also
 * places, marks and reports on car underpasses across the public road. Under holds a code per
 * cell: 1 for the north ramp, 2 for the tunnel under the road and 3 for the south ramp. GroundY
 * turns these codes into drive heights. VehicleInUnderpass checks lowered vehicles against an
 * underpass column.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using CampingManager.Content;
using CampingManager.Core;
using Godot;

namespace CampingManager.Sim
{
    /// <summary>The simulated campsite.</summary>
    public sealed partial class World
    {
        private sealed class GroupDef
        {
            public string Name;
            public string Pitch;
            public TribeId Tribe;
            public (string, Service[])[] Needs;
            public int Nights;
            /// <summary>Weights of the six social classes among the group's members.</summary>
            public readonly float[] ClassMix;
            public readonly float ExpectBias, ValueBias;

            /// <summary>A group as the Groups table lists it; it has no needs until some are given, so no booking is offered for it.</summary>
            public GroupDef(string name, float[] classMix, float expectBias, float valueBias)
            {
                Name = name; Pitch = ""; Needs = Array.Empty<(string, Service[])>(); Nights = 1;
                ClassMix = classMix; ExpectBias = expectBias; ValueBias = valueBias;
            }
        }

        /// <summary>Writes the end-of-season report grade from what the week actually did, and pays the award. The grade weighs rating plus happiness plus profit against seasonal demand.</summary>
        private void WriteSeasonReport(Season s)
        {
            // The window covers at most the last seven finished days and never reaches before the
            // previous snapshot day. For example, with Clock.Day 29 and _ssDay 10, it runs from
            // day 22 to day 28.
            int lastDay = Clock.Day - 1;
            int first = Math.Max(_ssDay, lastDay - SeasonLength + 1);
            var rep = new SeasonReport
            {
                Season = s,
                Year = (first - 1) / 28 + 1,
                Days = Math.Max(1, lastDay - first + 1),
                Guests = Stats.GuestsWelcomed - _ssGuests,
                Reviews = Reviews.Count - _ssReviews,
                Rating = Reviews.Rating,
                Happiness = _ssHappyN > 0 ? _ssHappySum / _ssHappyN : 0f,
            };
            // Sums the takings of each ledger key inside the window, so the best earner is chosen
            // by its total.
            var earners = new Dictionary<string, float>();
            foreach (var l in Eco.History)
            {
                if (l.Day >= first && l.Day <= lastDay)
                {
                    foreach (var kv in l.In)
                        if (Economy.IsTakings(kv.Key)) { rep.Takings += kv.Value; earners[kv.Key] = (earners.TryGetValue(kv.Key, out float e) ? e : 0f) + kv.Value; }
                    // Outgoings marked as investments are left out of the season's running costs.
                    foreach (var kv in l.Out) if (!Economy.IsInvestment(kv.Key)) rep.Costs += kv.Value;
                }
            }
            rep.BestEarner = Top(earners);
            rep.TopComplaint = TopThought(Stats.Complaints);
            rep.TopPraise = TopThought(Stats.Praise);
            rep.TopMissing = Top(Stats.Missing);
            // At least 5 units and a demand of at least 0.5 keep a tiny site or a quiet season
            // from inflating the profit term. Summer's 1.35 demand makes the same profit count for
            // less.
            int units = Math.Max(5, CountUnits(false));
            float profitPerDayPerUnit = (rep.Profit / rep.Days) / units / Math.Max(0.5f, SeasonDemandOf(s));
            // Rating and happiness are centred on 2.6 stars and 50, and the profit term is clamped
            // to between -2 and 3. For example, 3.6 stars and 66 happiness give 2 + 2 = 4, which
            // is a B when the profit term is zero.
            float score = (rep.Rating - 2.6f) * 2f + (rep.Happiness - 50f) / 8f + Math.Clamp(profitPerDayPerUnit / 12f, -2f, 3f);
            // A season with no new reviews loses one point.
            if (rep.Reviews == 0) score -= 1f;
            // Arms are tested from the top, so each score gets the highest grade whose threshold
            // it reaches.
            var (grade, award, verdict) = score switch
            {
                var _ when score >= 6f => ("A", 3000, Loc.N("Outstanding. The tourist board wants to know your secret. (Please don't say 'the goat'.)")),
                var _ when score >= 4f => ("B", 1500, Loc.N("Very good. A few grumbles, many happy sunburns.")),
                var _ when score >= 2.2f => ("C", 500, Loc.N("Perfectly adequate, which is the nicest thing a campsite inspector has ever said.")),
                var _ when score >= 0.8f => ("D", 0, Loc.N("Could do better. The guests said so. Repeatedly. In writing.")),
                _ => ("E", 0, Loc.N("A season to forget. Several guests already have.")),
            };
            rep.Grade = grade; rep.Award = award; rep.Verdict = verdict;
            SeasonReports.Add(rep);
            if (SeasonReports.Count > 40) SeasonReports.RemoveAt(0);
            if (rep.Award > 0) Eco.Earn(rep.Award, Economy.SeasonAwardIncome);
            string line = rep.Award > 0
                ? Loc.F("{0} {1} report card: grade {2}. {3} guests, profit {4}, {5:0.0}★. The tourist board sends {6}.", IconOf(s), Loc.T(NameOf(s)), rep.Grade, rep.Guests, MathUtil.Money(rep.Profit), rep.Rating, MathUtil.Money(rep.Award))
                : Loc.F("{0} {1} report card: grade {2}. {3} guests, profit {4}, {5:0.0}★.", IconOf(s), Loc.T(NameOf(s)), rep.Grade, rep.Guests, MathUtil.Money(rep.Profit), rep.Rating);
            // A and B post as good news, D and E as bad, and C as plain information.
            Post(line, rep.Grade is "A" or "B" ? MsgKind.Good : rep.Grade is "D" or "E" ? MsgKind.Bad : MsgKind.Info);
            SeasonReported?.Invoke(rep);
            // The snapshot is reset only after the report is built, because the guest, review and
            // happiness figures above are differences from these values.
            _ssGuests = Stats.GuestsWelcomed; _ssReviews = Reviews.Count; _ssDay = Clock.Day; _ssHappySum = 0f; _ssHappyN = 0;
        }

        private static float SeasonDemandOf(Season s) => s switch { Season.Spring => 0.95f, Season.Summer => 1.35f, Season.Autumn => 0.85f, _ => 0.55f };
        /// <summary>
        /// Returns the key with the largest positive value and keeps the first one met on a tie. An
        /// empty dictionary, or one with no value above zero, gives null.
        /// </summary>
        private static string Top(Dictionary<string, float> d)
        {
            string best = null; float b = 0f;
            foreach (var kv in d) if (kv.Value > b) { b = kv.Value; best = kv.Key; }
            return best;
        }
        private static string Top(Dictionary<string, int> d)
        {
            string best = null; int b = 0;
            foreach (var kv in d) if (kv.Value > b) { b = kv.Value; best = kv.Key; }
            return best;
        }
        /// <summary>
        /// Uses the same rule as Top, then turns the winning thought into its display label.
        /// </summary>
        private static string TopThought(Dictionary<ThoughtKind, int> d)
        {
            ThoughtKind? best = null; int b = 0;
            foreach (var kv in d) if (kv.Value > b) { b = kv.Value; best = kv.Key; }
            return best == null ? null : ThoughtBank.Label(best.Value);
        }

        // ------------------------------------------------- the underpass

        public int UnderpassTopRow => ParcelRows - 3;
        public int UnderpassRows => 10;
        /// <summary>
        /// Codes 1 and 3 are the north and south ramps set by MarkUnderpass.
        /// </summary>
        public bool IsRamp(int idx) { byte u = Under[idx]; return u == 1 || u == 3; }
        public bool IsTunnel(int idx) => Under[idx] == 2;

        /// <summary>Height of the drive surface at p: the ramps slope down to the tunnel floor; over the tunnel it is the road deck unless inTunnel.</summary>
        public float GroundY(Vector3 p, bool inTunnel)
        {
            // Cells outside the map are treated as flat ground.
            int id = CellAt(p);
            if (id < 0) return 0f;
            switch (Under[id])
            {
                case 1:
                {
                    // The north ramp falls from 0 to -3.4 over 9 units south of the row edge.
                    // Smoothstep eases both ends, so halfway (t = 0.5) gives -1.7.
                    float edge = UnderpassTopRow * Cell;
                    float t = Math.Clamp((p.Z - edge) / 9f, 0f, 1f);
                    return -TunnelDepth * Ramp(t);
                }
                case 3:
                {
                    // The south ramp mirrors the north one. It is at full depth at SouthStart and
                    // climbs back to 0 nine units further south.
                    float edge = SouthStart * Cell;
                    float t = Math.Clamp((p.Z - edge) / 9f, 0f, 1f);
                    return -TunnelDepth * Ramp(1f - t);
                }
                // A tunnel cell has two surfaces: vehicles inside it drive on the floor, while
                // others drive on the road deck at 0.
                case 2: return inTunnel ? -TunnelDepth : 0f;
                default: return 0f;
            }
        }
        private static float Ramp(float t) => t * t * (3f - 2f * t);

        /// <summary>
        /// Checks run in order and only the first failure is reported. The rows from z to z +
        /// UnderpassRows - 1 are scanned.
        /// </summary>
        public bool CanPlaceUnderpass(BuildDef d, int x, int z, int rot, out string reason)
        {
            reason = null;
            if (SPZ <= 0) { reason = Loc.T("There's nothing on the other side of this road. Just more road."); return false; }
            if (rot % 2 == 1) { reason = Loc.T("Underpasses run across the road (north-south)"); return false; }
            if (z != UnderpassTopRow) { reason = Loc.T("Place it across the public road"); return false; }
            if (x < 1 || x >= W - 1) { reason = Loc.T("Too close to the edge of the map"); return false; }
            if (Math.Abs(x - EntranceX) < 3) { reason = Loc.T("Too close to the entrance"); return false; }
            // The bus stop blocks the columns from three to the west of it up to two to the east.
            float busX = BusStopWait.X / 3f;
            if (x >= busX - 3f && x <= busX + 2f) { reason = Loc.T("The bus stop is in the way"); return false; }
            for (int r = z; r < z + UnderpassRows; r++)
            {
                int id = Idx(x, r);
                // Road rows need nothing under or on them. Land rows need ownership, diggable
                // terrain, no structure and no surface.
                if (!IsLandRow(r))
                {
                    if (Under[id] != 0 || Surf[id] != Surface.None) { reason = Loc.T("Something is already under or on the road here"); return false; }
                    continue;
                }
                if (!IsOwned(x, r)) { reason = r < ParcelRows ? Loc.T("You need to own the land on this side of the road") : Loc.T("You need to own the land across the road (Land tab)"); return false; }
                if (!IsBuildableTerrain(id)) { reason = Loc.T("Unsuitable ground for digging"); return false; }
                if (StructAt[id] >= 0) { reason = Loc.T("Something is already here"); return false; }
                if (Surf[id] != Surface.None) { reason = Loc.T("Remove the road or path first - connect your roads to the ramp ends"); return false; }
            }
            return true;
        }

        private void MarkUnderpass(Structure s, bool on)
        {
            for (int r = s.Z; r < s.Z + s.SZ; r++)
            {
                int id = Idx(s.X, r);
                byte v = 0;
                // Rows north of ParcelRows become the north ramp, rows up to SouthStart become the
                // tunnel and later rows become the south ramp. Removing the underpass clears every
                // cell to 0, and each cell raises CellChanged.
                if (on) v = r < ParcelRows ? (byte)1 : r < SouthStart ? (byte)2 : (byte)3;
                Under[id] = v; CellChanged?.Invoke(id);
            }
        }

        public bool VehicleInUnderpass(Structure s)
        {
            foreach (var v in Vehicles)
            {
                // Only vehicles lowered to a depth of -0.3 or below count.
                if (v.Depth > -0.3f) continue;
                int id = CellAt(v.Pos);
                // Only the column is compared with s.X, so any lowered vehicle in that column
                // counts, whatever its row.
                if (id >= 0 && id % W == s.X) return true;
            }
            return false;
        }

        private void UnderpassHints(Structure s)
        {
            string nm = FacilityNames.Display(s.Name);
            var met = RoadContactsFor(s.Def, s.X, s.Z, s.Rot).FindAll(c => c.Met);
            // Dividing the first contact cell by W gives its row. A row above s.Z is the north end
            // and a row below it is the south end.
            bool north = met.Exists(c => c.Cells[0] / W < s.Z), south = met.Exists(c => c.Cells[0] / W > s.Z);
            if (north && south) Post(Loc.F("{0} is open! Cars and guests can now reach the far side of the road.", nm), MsgKind.Good, s.Center, s);
            else if (north) Post(Loc.F("{0} is dug. Connect a camp road to the southern end so cars can use it.", nm), MsgKind.Info, s.Center, s);
            else if (south) Post(Loc.F("{0} is dug. Connect a camp road to the northern end so cars can use it.", nm), MsgKind.Info, s.Center, s);
            else Post(Loc.F("{0} is dug. Connect a camp road to both ends so cars can use it.", nm), MsgKind.Info, s.Center, s);
        }
    }
}
