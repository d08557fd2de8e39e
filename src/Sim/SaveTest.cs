/*
 * Runs a self-test of saving and loading and returns the number of problems found. Run points
 * SaveGame.Dir at a test directory and puts it back in a finally block. Under that directory it
 * round-trips each selected map at three times of day, then checks the save files, milestone
 * payouts and how an old save gains its entrance. RoundTrip saves and loads twice, so two loaded
 * camps can be compared as text, and it compares counts, money, clock and grid cells with the
 * original. Every check adds to a problem count, and Run adds Agent.Errors to the total it
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CampingManager.Sim
{
    /// <summary>
    /// Round-trips every camp through the save format at several points of a run, then keeps the loaded
    /// camp running for a day. Anything forgotten shows up as a mismatch, vanished guests or a behaviour
    /// exception. Writes nothing into the player's save directory.
    /// </summary>
    public static class SaveTest
    {
        /// <summary>User data directory the test saves into.</summary>
        const string TestSaveDir = "user://savetest";

        public static int Run(int level, string? onlyMap = null)
        {
            var problems = 0;
            // Keep the player's directory so the finally block can restore it, even when a check
            // throws.
            var realDir = SaveGame.Dir;
            SaveGame.Dir = Godot.ProjectSettings.GlobalizePath(TestSaveDir);
            try
            {
                foreach (var map in Maps.All)
                {
                    // A null onlyMap runs every map. The file, milestone and entrance checks below
                    // run either way.
                    if (onlyMap != null && map.Id != onlyMap) continue;
                    problems += RunMap(map, level);
                }
                problems += CheckFiles();
                problems += CheckMilestones();
                problems += CheckOldEntrance();
            }
            finally
            {
                SaveGame.Dir = realDir;
            }
            Godot.GD.Print($"SAVETEST DONE: {problems} problem(s), {Agent.Errors} behaviour exception(s)");
            // Behaviour exceptions are counted by Agent, apart from the mismatches, so both go
            // into the total.
            return problems + Agent.Errors;
        }

        static int RunMap(MapDef map, int level)
        {
            var timer = Stopwatch.StartNew();
            var problems = 0;
            // The seed is the same on every run, so each map starts from the same camp.
            var w = new World(map, 1234);
            AutoBuilder.Build(w, level);
            Godot.GD.Print("=== " + map.CampName);

            World? loaded = null;
            // The hours add up: the saves happen after 5, 14 and 27 hours of play. Loaded is
            // passed by reference, so if a round trip throws before it assigns loaded, loaded
            // keeps the camp from an earlier round trip.
            foreach (var hours in new[] { 5f, 9f, 13f })
            {
                Advance(w, hours);
                try
                {
                    problems += RoundTrip(w, out loaded);
                }
                catch (Exception e)
                {
                    problems++;
                    Godot.GD.Print($"  EXCEPTION while saving/loading on day {w.Clock.Day} {w.Clock.TimeText}: {e}");
                }
            }

            // Run the loaded camp a full day with traffic — it has to behave like the original.
            if (loaded != null)
            {
                Godot.GD.Print("  running the loaded camp for a day:");
                problems += SimTest.Soak(loaded, 24f);
                // The loaded camp must still have a reception after its day of traffic, and no
                // fewer buildings than the original.
                if (loaded.Reception == null || loaded.Structures.Count < w.Structures.Count) problems++;
            }

            Godot.GD.Print($"  ({timer.ElapsedMilliseconds} ms)");
            return problems;
        }

        static void Advance(World w, float hours)
        {
            // Runs steps of 0.25 until hours × 15 is reached. For example, hours 5 gives 300 ticks
            // and 75 of tick time in total.
            for (var s = 0f; s < hours * Clock.SecondsPerHour; s += 0.25f) w.Tick(0.25f);
        }

        /// <summary>
        /// Builds two generations: copy is loaded from w, and c is loaded from a save of copy.
        /// Mismatches are counted and printed rather than thrown, and loaded receives the second
        /// generation.
        /// </summary>
        static int RoundTrip(World w, out World loaded)
        {
            var problems = 0;
            void Expect(bool ok, string what)
            {
                if (!ok) { problems++; Godot.GD.Print("  MISMATCH: " + what); }
            }

            var sw = Stopwatch.StartNew();
            var text = SaveGame.ToText(SaveGame.Document(w, null));
            // The write time covers building the document and turning it into text. The read time
            // (next lines) covers parsing and FromDocument.
            var write = sw.ElapsedMilliseconds;
            var copy = SaveGame.FromDocument(JsonNode.Parse(text)!.AsObject(), out _);
            var read = sw.ElapsedMilliseconds - write;

            // The text comparison is made between two loaded camps, copy and c, and never against
            // w itself.
            var a = copy.SaveState().ToJsonString();
            var c = SaveGame.FromDocument(JsonNode.Parse(SaveGame.ToText(SaveGame.Document(copy, null)))!.AsObject(), out _);
            var b = c.SaveState().ToJsonString();
            loaded = c;

            // Settled parties are those whose state lies between ToPitch and Departing, with
            // Departing excluded. This relies on the order of the PartyState values.
            var p0 = 0; foreach (var pt in w.Parties) { if (pt.State >= PartyState.ToPitch && pt.State < PartyState.Departing) p0++; }
            var p1 = 0; foreach (var pt in copy.Parties) { if (pt.State >= PartyState.ToPitch && pt.State < PartyState.Departing) p1++; }
            Godot.GD.Print($"  day {w.Clock.Day} {w.Clock.TimeText}: {text.Length / 1024} KB json, save {write} ms, load {read} ms | " +
                           $"parties {w.Parties.Count} -> {copy.Parties.Count} (settled {p0} -> {p1}), guests {w.Guests.Count} -> {copy.Guests.Count}, " +
                           $"vehicles {w.Vehicles.Count} -> {copy.Vehicles.Count}, structures {w.Structures.Count} -> {copy.Structures.Count}");

            Expect(a == b, "saving a loaded camp is not stable (" + FirstDiff(a, b) + ")");
            Expect(copy.Structures.Count == w.Structures.Count, "structure count");
            // Money and rating are floats, so they are compared within a tolerance rather than
            // exactly.
            Expect(MathF.Abs(copy.Eco.Money - w.Eco.Money) < 0.01f, "money");
            Expect(copy.Reviews.Count == w.Reviews.Count && MathF.Abs(copy.Reviews.Rating - w.Reviews.Rating) < 0.0001f, "reviews");
            Expect(copy.Research.Known.SetEquals(w.Research.Known), "research");
            Expect(copy.Clock.Day == w.Clock.Day && copy.Clock.Hour == w.Clock.Hour, "clock");
            // Only settled parties have to survive the trip. The copy may have more of them, but
            // not fewer.
            Expect(p1 >= p0, "parties on their pitch were dropped");
            Expect(copy.Reception != null && copy.Reception.Id == w.Reception.Id, "reception");

            var occupied = 0; var occupied2 = 0;
            // The original counts only units whose occupant is settled, while the copy counts any
            // occupant. So occupied2 may be larger, but must not be smaller.
            foreach (var s in w.Structures) foreach (var u in s.Units)
                if (u.Occupant != null && u.Occupant.State >= PartyState.ToPitch && u.Occupant.State < PartyState.Departing) occupied++;
            foreach (var s in copy.Structures) foreach (var u in s.Units) if (u.Occupant != null) occupied2++;
            Expect(occupied2 >= occupied, $"occupied units {occupied} -> {occupied2}");

            // Stops at the first cell that differs, so the grid adds at most one problem per round
            // trip.
            for (var i = 0; i < w.Surf.Length; i++)
            {
                if (w.Surf[i] != copy.Surf[i] || w.StructAt[i] != copy.StructAt[i] || w.Tree[i] != copy.Tree[i] || w.Under[i] != copy.Under[i])
                { Expect(false, $"grid cell {i}"); break; }
            }
            return problems;
        }

        static string FirstDiff(string a, string b)
        {
            // Example: for "abcX" and "abcY" the scan stops at i = 3, and the result shows up to
            // 200 characters of each string, starting from 120 before that point (clamped to 0).
            var n = Math.Min(a.Length, b.Length);
            var i = 0;
            while (i < n && a[i] == b[i]) i++;
            // The scan reaches n either when the strings are equal or when one is a prefix of the
            // other. Only equal lengths mean the strings are the same.
            if (i == n && a.Length == b.Length) return "same";
            var from = Math.Max(0, i - 120);
            return $"at {i}: ...{a.Substring(from, Math.Min(200, a.Length - from))} VS ...{b.Substring(from, Math.Min(200, b.Length - from))}";
        }

        /// <summary>
        /// What happens to the money and the progress: every milestone is paid exactly once, prize money
        /// never counts as takings, and an old save is not paid for progress it made before milestones existed.
        /// </summary>
        static int CheckMilestones()
        {
            var problems = 0;
            void Expect(bool ok, string what) { if (!ok) { problems++; Godot.GD.Print("  MILESTONE PROBLEM: " + what); } }
            // Paid reads only today's income under "Milestones", which is where prize money is
            // booked.
            static float Paid(World w) => w.Eco.Today.In.GetValueOrDefault("Milestones", 0f);
            static World Reload(JsonObject doc) => SaveGame.FromDocument(JsonNode.Parse(SaveGame.ToText(doc))!.AsObject(), out _);
            Godot.GD.Print("=== milestones");

            var ids = new HashSet<string>();
            // HashSet.Add returns false for an id that is already present, and that counts as a
            // duplicate.
            foreach (var m in Milestones.All) Expect(ids.Add(m.Id), "duplicate id " + m.Id);
            foreach (var track in Milestones.Tracks)
                for (var i = 1; i < track.Steps.Count; i++)
                    Expect(track.Steps[i].Target > track.Steps[i - 1].Target, track.Steps[i].Id + " is out of order");

            // Nothing on the books at the start: the first guest arriving is what earns the first one.
            var c = new World(Maps.All[0], 7);
            c.Tick(2f);
            Expect(c.MilestonesEarned.Count == 0 && Paid(c) == 0f, "a brand-new camp already earned something");

            // The stat is set directly instead of simulating guests, so the tick that follows is
            // what awards the milestone.
            c.Stats.GuestsWelcomed = 1;
            c.Tick(2f);
            Expect(c.MilestonesEarned.ContainsKey("guests-1") && Paid(c) == 200f, $"first guests should pay 200, paid {Paid(c)}");
            c.Tick(5f);
            Expect(Paid(c) == 200f, $"paid twice: {Paid(c)}");
            Expect(c.Eco.TotalTakings == 0f && c.Eco.Today.Takings == 0f, "prize money counted as takings");

            c.Stats.GuestsWelcomed = 50;
            c.Tick(2f);
            // A cumulative 600 means the second step paid 400 on top of the first 200.
            Expect(c.MilestonesEarned.ContainsKey("guests-50") && Paid(c) == 600f, $"the second step should bring it to 600, paid {Paid(c)}");

            var d = Reload(SaveGame.Document(c, null));
            d.Tick(5f);
            // After a reload the earned set has to be the same, and no prize may be paid again.
            Expect(d.MilestonesEarned.Count == c.MilestonesEarned.Count && Paid(d) == 600f, $"paid again after loading: {Paid(d)}");

            // A save that predates milestones: it already welcomed 300 guests and took 100 bookings, so the
            // progress that built it is history now - paying it all at once would be a windfall.
            var doc = SaveGame.Document(new World(Maps.All[0], 8) { Stats = { GuestsWelcomed = 300, PeakGuests = 60 } }, null);
            var w = doc["world"]!.AsObject();
            // Removing the milestones list and guestsWelcomed makes the document look like it was
            // written before milestones existed. Only the older totalGuests and totalParties
            // fields remain.
            w.Remove("milestones");
            w["stats"]!.AsObject().Remove("guestsWelcomed");
            w["stats"]!["totalGuests"] = 300;
            w["stats"]!["totalParties"] = 100;
            var e = Reload(doc);
            e.Tick(5f);
            // peak-50 must be marked as earned from PeakGuests = 60, yet pay nothing.
            Expect(e.MilestonesEarned.ContainsKey("peak-50") && Paid(e) == 0f, $"an old save got a windfall of {Paid(e)}");
            // guestsWelcomed was removed, so the 300 can only come from the totalGuests field on
            // load.
            Expect(e.Stats.GuestsWelcomed == 300, $"guests welcomed in an old save: {e.Stats.GuestsWelcomed}");

            // The starter camp already has its first units: that milestone is earned, but not paid.
            var f = new World(Maps.All[0], 9);
            // Level 0 builds the starter camp, which already reaches units-10.
            AutoBuilder.Build(f, 0);
            f.Tick(2f);
            Expect(f.MilestonesEarned.ContainsKey("units-10") && Paid(f) == 0f, $"the starter camp paid {Paid(f)}");

            // The record books count takings without refunds or prize money.
            var g = new World(Maps.All[0], 10);
            // Only the "Pitch fees" income should reach the records. The refund and the prize are
            // both 50000 and must be left out.
            g.Eco.Earn(50000f, "Demolition refund");
            g.Eco.Earn(50000f, "Milestones");
            g.Eco.Earn(700f, "Pitch fees");
            g.Eco.CloseDay(2, 0, 3f);
            Expect(g.Eco.BestDayTakings == 700f && g.Eco.BestDayProfit == 700f && g.Eco.TotalTakings == 700f,
                   $"takings {g.Eco.BestDayTakings}, profit {g.Eco.BestDayProfit}, total {g.Eco.TotalTakings}");

            Godot.GD.Print($"  {Milestones.All.Count} milestones checked");
            return problems;
        }

        /// <summary>
        /// A camp saved before it had an entrance gets its bays and barrier post on loading, but never on
        /// top of what the player already built there, and its money stays as it was.
        /// </summary>
        static int CheckOldEntrance()
        {
            var problems = 0;
            void Expect(bool ok, string what) { if (!ok) { problems++; Godot.GD.Print("  ENTRANCE PROBLEM: " + what); } }
            static World Reload(World camp) => SaveGame.FromDocument(JsonNode.Parse(SaveGame.ToText(SaveGame.Document(camp, null)))!.AsObject(), out _);
            Godot.GD.Print("=== entrance in an old save");

            // An old-style camp: no barrier post and no bays on the ground.
            static World OldCamp(int seed)
            {
                var camp = new World(Maps.All[0], seed);
                // Gathers the barrier post cell and both cells of every bay, then strips their
                // surface and fixed-road flag.
                var onBay = new List<int> { camp.Barrier!.PostCell };
                foreach (var b in camp.Bays) onBay.AddRange(new[] { b.NearCell, b.FarCell });
                foreach (var c in onBay)
                {
                    camp.Surf[c] = Surface.None;
                    camp.FixedRoad[c] = false;
                }
                camp.Blocked[camp.Barrier.PostCell] = false;
                return camp;
            }

            var before = OldCamp(12);
            var was = before.Bays.Count;
            // Cast to int so the money check after reloading compares exactly.
            var cash = (int)before.Eco.Money;
            var guarded = before.Bays[0];

            // A building on one bay and a road on another: both have to stay.
            var (gx, gz) = before.XZ(guarded.FarCell);
            // Puts a bin on bay 0's far cell and a road on bay 1's near cell. Each one should cost
            // exactly one bay when the camp is loaded.
            var guard = AutoBuilder.Place(before, BuildKind.Bin, gx, gz, 0, true, false);
            Expect(guard != null, "couldn't set up the old camp");
            var road = before.Bays[1].NearCell;
            before.Surf[road] = Surface.Road;

            var w = Reload(before);
            // Two bays are blocked, so the count must drop by exactly two.
            Expect(w.Bays.Count == was - 2, $"expected {was - 2} bays around the old camp's things, got {w.Bays.Count}");
            Expect(w.StructAt[guarded.FarCell] == guard!.Id, "a building on a bay was lost");
            // The player's road must stay a road, but must not be turned into a fixed road.
            Expect(w.Surf[road] == Surface.Road && !w.FixedRoad[road], "a road on a bay was paved over");
            // After loading, Bays[0] is the first bay that fit, so its near cell must be parking.
            Expect(w.Surf[w.Bays[0].NearCell] == Surface.Parking && w.Barrier != null, "the bays that fit weren't added");
            Expect((int)w.Eco.Money == cash, "money changed");

            // A building where the barrier post would go leaves the camp without a barrier.
            var other = OldCamp(13);
            var (px, pz) = other.XZ(other.Barrier!.PostCell);
            AutoBuilder.Place(other, BuildKind.Bin, px, pz, 0, true, false);
            // The bin sits on the post cell, so the reloaded camp must have no barrier at all.
            Expect(Reload(other).Barrier == null, "a barrier post was put on top of an old building");

            Godot.GD.Print($"  old camp got {w.Bays.Count} of {was} bays");
            return problems;
        }

        /// <summary>
        /// What only reads from disk: every camp has to say what it is without being loaded, because the
        /// menu asks every camp on file every time it is opened.
        /// </summary>
        static int CheckFiles()
        {
            var problems = 0;
            void Expect(bool ok, string what) { if (!ok) { problems++; Godot.GD.Print("  FILE PROBLEM: " + what); } }
            Godot.GD.Print("=== save files");
            // This wipes SaveGame.Dir, so CheckFiles may only run while Run has pointed that
            // directory at the test folder.
            if (Directory.Exists(SaveGame.Dir)) Directory.Delete(SaveGame.Dir, true);

            var w = new World(Maps.All[0], 99);
            AutoBuilder.Build(w, 1);
            Advance(w, 10f);
            var extra = new JsonObject { ["speed"] = 2 };
            // The colon and the quotes in the slot name test names that need care on disk. The
            // extra object is read back later.
            SaveGame.Save(w, "My Camp: \"the good one\"", extra);
            SaveGame.Save(w, "autosave", null);

            var listed = SaveGame.List();
            Expect(listed.Count == 2, $"expected 2 saves, found {listed.Count}");
            // The save is looked up by the start of its slot name rather than by the full name.
            var info = listed.Find(s => s.Slot.StartsWith("My Camp"));
            var meta = info != null && info.Ok
                       && info.Day == w.Clock.Day && info.MapId == w.Map.Id && info.Guests == w.GuestsOnSite;

            Expect(meta, $"meta read back wrong: {info?.Slot} ok={info?.Ok} err={info?.Error} day={info?.Day} map={info?.MapId} guests={info?.Guests}");
            // The "x" fallback keeps PathOf from being given a null when the save was not found.
            var bytes = new FileInfo(SaveGame.PathOf(info?.Slot ?? "x")).Length;
            Godot.GD.Print($"  {listed.Count} saves listed, {bytes / 1024} KB on disk for {w.Guests.Count} guests and {w.Structures.Count} buildings");

            var loaded = SaveGame.Load(info!.Slot, out var extraBack);
            Expect(loaded.Structures.Count == w.Structures.Count && J.I(extraBack!, "speed", 0) == 2, "loaded file differs");

            // Writes text that is not JSON under a slot name, so List and Load each meet an
            // unreadable file.
            File.WriteAllText(SaveGame.PathOf("broken"), "this is not a campsite");
            listed = SaveGame.List();
            var bad = listed.Find(s => s.Slot == "broken");
            // An unreadable file must still appear in the list, marked as not Ok, rather than
            // making List throw.
            Expect(bad != null && !bad.Ok, "a broken file should be listed with an error");
            Expect(SaveGame.Latest() != null && SaveGame.Latest()!.Ok, "latest save");

            // Load must refuse the file with a SaveException. Any other exception leaves
            // CheckFiles, and Run's finally still restores the directory.
            try { SaveGame.Load("broken", out _); Expect(false, "loading a broken file should fail"); }
            catch (SaveException e) { Godot.GD.Print($"  broken file refused: {e.GetType().Name}: {e.Message}"); }

            SaveGame.Delete("broken");
            Expect(!SaveGame.Exists("broken"), "delete");
            return problems;
        }
    }
}
