/*
 * Runs a whole camp through the same input path a player uses, by feeding synthesised mouse and
 * keyboard events into a live Game and then reading the game and world state back. _Ready is one
 * long scenario in which each step builds on what the one before left behind: the road comes
 * before the pitch that must face it, and the menu is open before the language is picked. The
 * helpers Click, Hover, ClickWorld, Drag, Key and Type each send their events and then wait some
 * frames so the game can react. Find, Count and HasLabel walk the interface tree depth-first to
 * locate controls by text. Every result goes through Check, which counts failures in _fails, and
 * that count becomes the process exit code after the screenshot.
 */
using Godot;
using System;
using System.Linq;
using System.Threading.Tasks;
using CampingManager.Sim;

namespace CampingManager.View;

/// <summary>
/// End-to-end check of the interface: buttons, tools, inspector, pause, busy badges and HUD,
/// driven through synthesised input events (the same path a real mouse takes).
/// Prints PASS/FAIL lines and saves a screenshot.
/// </summary>
public partial class UiTest : Node
{
    public string OutPath = "user://uitest.png";

    /// <summary>
    /// Points at the game being driven. After a load or quickload it is rebound to the new game, so
    /// the later steps and the screenshot use that one.
    /// </summary>
    private Game _g = null!;
    /// <summary>
    /// Goes up by one for each failed Check and for a caught exception; any non-zero value ends the
    /// run with exit code 1.
    /// </summary>
    private int _fails;

    /// <summary>
    /// Godot does not await this async void method, so the scenario runs spread over many frames.
    /// Only the scenario block has a catch; the screenshot and quit that follow it always run after
    /// it.
    /// </summary>
    public override async void _Ready()
    {
        // Keep test saves out of the real folder even if the test itself bails out early.
        SaveGame.Dir = ProjectSettings.GlobalizePath("user://uitest-saves");
        // Wiping the test save folder means the later SaveGame.Exists checks can only see files
        // written during this run.
        if (System.IO.Directory.Exists(SaveGame.Dir)) System.IO.Directory.Delete(SaveGame.Dir, true);

        // A fixed map and seed, with the interface shown and saving on, since later steps use both
        // the toolbar and the save pages.
        _g = new Game { Map = Maps.Get("bay"), Seed = 99, ShowUi = true, SaveEnabled = true };
        AddChild(_g);
        // Edge panning stays off for every game driven here, including the loaded ones, so only
        // SetView moves the camera while the fake pointer wanders.
        _g.Cam.EdgePan = false;
        // Gives the new game time to build its interface and world before the first button lookup.
        await Frames(30);
        // Held as a local and rebound alongside _g when a saved camp takes over.
        var w = _g.W;
        try
        {
            // Roads first, drawn along the back edge of the play area.
            await Click(FindButton("Roads"));
            await Click(FindButton("Camp Road"));
            Check("road tool selected", _g.Tool == Tool.Build && _g.BuildDef?.Kind == BuildKind.Road,
                $"{_g.Tool} {_g.BuildDef?.Name}");
            // The row for the road, six rows in from ParcelRows. For example, with 40 parcel rows
            // the road goes on row 34 and the pitches sit just below it.
            int top = w.ParcelRows - 6;
            int roadsBefore = CountRoads(w);
            // Aims the camera at a cell four columns left of the entrance and three rows before
            // the road row, so the whole drag is on screen.
            _g.Cam.SetView(w.CellCenter(w.EntranceX - 4, top - 3), 0, 55, 55, true);
            await Frames(3);
            // The drag runs from one to ten columns left of the entrance along the road row, ten
            // cells in all. The check that follows accepts eight or more new road cells.
            await Drag(w.CellCenter(w.EntranceX - 1, top), w.CellCenter(w.EntranceX - 10, top));
            // Taking the difference leaves out any road cells the map started with.
            int roads = CountRoads(w) - roadsBefore;
            Check("road drawn by dragging", roads >= 8, $"{roads} road cells, hint '{_g.Hint}'");
            await Click(FindButton("Facilities"));
            await Click(FindButton("Toilet Block"));
            // The road mark only applies to pitches: touch one so the bit showing it is seen.
            await Hover(w.CellCenter(w.EntranceX - 6, top - 2));
            // The first road mark is grabbed once and read again by each of the pitch checks
            // below.
            var mark = _g.RoadMarks[0];
            Check("no road mark on a toilet block",
                _g.BuildDef?.Kind == BuildKind.Toilets && !_g.HintBad && !mark.IsVisibleInTree(),
                $"{_g.BuildDef?.Name}, hint '{_g.Hint}'");

            await Click(FindButton("Pitches"));
            await Click(FindButton("Touring Pitch"));
            var touring = BuildCatalog.Get(BuildKind.TouringPitch);
            var (_, pch) = World.Footprint(touring, 0);
            // Puts the pitch centre so that its last row lies against the road row. For example,
            // with pch 3, pcz is top-3+1 = top-2, and a footprint centred there covers rows top-3
            // to top-1, so it touches the road at top.
            int pcx = w.EntranceX - 6, pcz = top - pch + (pch - 1) / 2;   // the front row touching the road
            int before = w.Structures.Count;
            // Three rows further back the front no longer touches the road, so the mark should be
            // unmet and the hint should name the road.
            await Hover(w.CellCenter(pcx, pcz - 3));
            Check("road mark asks for a road",
                mark.IsVisibleInTree() && !mark.Met && _g.Hint == "The front (arrow side) must face a camp road",
                $"met {mark.Met}, hint '{_g.Hint}'");
            await Hover(w.CellCenter(pcx, pcz));
            Check("road mark ticks off the road", mark.IsVisibleInTree() && mark.Met && !_g.HintBad,
                $"met {mark.Met}, hint '{_g.Hint}'");
            // Two presses of R make a half turn. The check expects BuildRot 2, so each press adds
            // one quarter turn starting from 0.
            await Key(Godot.Key.R); await Key(Godot.Key.R);
            Check("road mark turns with the pitch",
                _g.BuildRot == 2 && !mark.Met && _g.Hint == "The front (arrow side) must face a camp road",
                $"turned {_g.BuildRot}, met {mark.Met}, hint '{_g.Hint}'");
            // Two more presses complete a full turn, so the front faces the road again.
            await Key(Godot.Key.R); await Key(Godot.Key.R);        // back to a valid spot
            await Hover(w.CellCenter(pcx, pcz));
            // The hint is read before the click so that a failed placement still reports why.
            string hint = _g.Hint;
            await ClickWorld(w.CellCenter(pcx, pcz));
            Check("pitch placed", w.Structures.Count == before + 1,
                $"structures {before} -> {w.Structures.Count}, hint '{hint}'");

            // The pitch just placed stays marked while the next one goes down,
            // so the ground already built on is still easy to tell from the ground left free.
            var strips = _g.Structures.Marks;
            Check("the new pitch is marked while placing the next", strips.Count == 1, $"{strips.Count} marked");

            // Another kind marks nothing until you start; drawing a hedge then replaces the marks.
            await Click(FindButton("Scenery"));
            await Click(FindButton("Hedge"));
            Check("another kind marks nothing yet", strips.Count == 0, $"{strips.Count} marked");
            // The hedge runs from two columns left to two columns right of the pitch, along a row
            // two beyond the pitch depth from the road, so it stays clear of the pitch.
            await Drag(w.CellCenter(pcx - 2, top - pch - 2), w.CellCenter(pcx + 2, top - pch - 2));
            int hedges = w.CountOf(BuildKind.Hedge);
            Check("a drawn hedge is marked", hedges > 1 && strips.Count == hedges,
                $"{strips.Count} of {hedges} marked");
            // Taking one down takes its mark with it.
            w.RemoveStructure(w.Structures.Find(s => s.Def.Kind == BuildKind.Hedge)!);
            await Frames(2);
            Check("a demolished one isn't any more", strips.Count == hedges - 1,
                $"{strips.Count} of {hedges - 1} marked");
            // A right click on the map drops the tool, and the marks are expected to go with it.
            await ClickWorld(w.CellCenter(pcx, pcz), MouseButton.Right);
            Check("right click cancels tool", _g.Tool == Tool.Select && strips.Count == 0,
                $"{_g.Tool}, {strips.Count} marked");

            // Inspector: click reception
            _g.Cam.SetView(w.Reception.Center, 0, 55, 40, true);
            await Frames(3);
            await ClickWorld(w.Reception.Center);
            Check("reception selected by click", _g.Selected == w.Reception, _g.Selected?.ToString() ?? "nothing");

            // Toolbar windows open on a click.
            await Click(FindButton("💰"));
            var cashTitle = FindLabel("💰 Finances");
            Check("finance window opens", cashTitle != null && cashTitle.IsVisibleInTree(),
                cashTitle == null ? "no title label" : "visible");

            await Click(FindButton("🏅"));
            var msTitle = FindLabel("🏅 Milestones");
            Check("milestones window opens", msTitle != null && msTitle.IsVisibleInTree()
                && FindLabel("Open for Business") != null,
                msTitle == null ? "no title label" : "visible");

            // Speeds
            await Click(FindButton("⏸"));
            Check("pause button pauses", _g.Speed == 0, _g.Speed.ToString());
            await Click(FindButton("▶▶"));
            Check("fast button", _g.Speed == 2, _g.Speed.ToString());
            await Click(FindButton("▶▶▶▶"));
            // Speed is an index into Game.Speeds, and index 4 must run at 16 times or faster.
            Check("fastest button", _g.Speed == 4 && Game.Speeds[_g.Speed] >= 16f, _g.Speed.ToString());
            await Key(Godot.Key.Key1);
            Check("key 1 back to normal speed", _g.Speed == 1, _g.Speed.ToString());
            // The camp stays paused through the offer, booking and staff steps until ▶ is pressed
            // for the night run.
            await Click(FindButton("⏸"));

            // Bookings & Offers: both kinds of offer, accepted and ignored
            var farm = w.MakeOffer(OfferKind.FarmerPlot);
            Check("farmer offer can be made", farm != null, farm == null ? "no plot for sale next to the camp" : $"plot {farm.Target} for {farm.Amount}");
            if (farm != null)
            {
                w.PostOffer(farm);
                await Frames(5);
                Check("offer card appears", FindLabel("📨 " + farm.Title) != null, farm.Title);

                // The offer card folds down to its heading and back.
                await Click(FindButton("–"));
                Check("offer card folds", FindLabel(farm.Text) == null && FindLabel("📨 " + farm.Title) != null, "text hidden");
                await Click(FindButton("+"));
                Check("offer card unfolds", FindLabel(farm.Text) != null, "text shown");

                float cash = w.Eco.Money;
                await Click(FindButton("Buy it for"));
                // A bought plot passes when its parcel entry reads 0, the offer has left the open
                // list, money has gone down and the card has gone.
                Check("taking the farmer's deal buys the plot",
                    w.Parcel[farm.Target] == 0 && !w.OpenOffers.Contains(farm) && w.Eco.Money < cash
                    && FindLabel("📨 " + farm.Title) == null,
                    $"parcel {w.Parcel[farm.Target]}, money {cash} -> {w.Eco.Money}");
            }
            var ad = w.MakeOffer(OfferKind.Advert);
            w.PostOffer(ad);
            await Frames(3);
            // An expiry one unit before the current sim time makes ExpireOffers drop it straight
            // away. Ignoring it must leave money unchanged and the boost at no more than 1.01.
            ad.Expires = w.SimTime - 1;                 // let it lapse
            float adCash = w.Eco.Money;
            w.ExpireOffers();
            await Frames(5);
            Check("an ignored offer runs out quietly",
                !w.OpenOffers.Contains(ad) && w.Eco.Money == adCash && w.BoostMul <= 1.01f && FindLabel("📨 " + ad.Title) == null,
                $"open={w.OpenOffers.Contains(ad)} boost={w.BoostMul}");

            var group = w.MakeOffer(OfferKind.GroupBooking);
            Check("group booking offer can be made", group != null, group?.Title ?? "none");
            if (group != null)
            {
                w.PostOffer(group);
                await Frames(5);

                // The toolbar's Bookings and Offers button opens the window listing every deal.
                await Click(FindButton("📋"));
                var listTitle = FindLabel("📋 Offers and group bookings");
                Check("bookings window opens", listTitle != null && listTitle.IsVisibleInTree(),
                    listTitle == null ? "no title label" : "visible");
                // Count searches the whole interface, so the two copies expected are the window
                // row and the floating card.
                int rows = Count<Label>(_g.Ui, l => l.Text == "📨 " + group.Title && l.IsVisibleInTree());
                Check("the offer shows in the window and on its card", rows == 2, $"{rows} copies");

                await Click(FindButton("Accept the booking"));
                await Frames(10);
                // The newest booking is taken to be the one made by accepting. It must match the
                // offer's party count and take its arrival day from the offer's Target.
                var booking = w.Bookings.Count > 0 ? w.Bookings[^1] : null;
                Check("accepting makes a booking",
                    booking != null && !w.OpenOffers.Contains(group) && booking.Parties == group.Count
                    && booking.ArriveDay == group.Target,
                    booking == null ? "no booking" : $"{booking.Name}, {booking.Parties} parties on day {booking.ArriveDay}");
                Check("the window lists the booking", booking != null
                    && FindLabel(booking.Name) != null
                    && Find<Label>(_g.Ui, l => l.IsVisibleInTree() && l.Text.StartsWith("○ ")) != null,
                    "name and an unmet need");

                // Close it again the way it was opened.
                await Click(FindButton("📋"));
                Check("the toolbar button closes it again", FindLabel("📋 Offers and group bookings") == null, "closed");
            }

            // A staff member picked in the inspector waits for a click on the map: the next
            // building clicked then takes a post there.
            var cleaner = w.Hire(StaffRole.Cleaner);
            _g.Cam.SetView(w.Reception.Center, 0, 55, 40, true);
            _g.Select(cleaner);
            await Frames(5);
            await Click(FindButton("Station at a building"));
            // Once Station is pressed, the selection clears while the game waits for a building to
            // be clicked.
            Check("stationing waits for a building", _g.Selected == null, $"{_g.Selected?.ToString() ?? "nothing selected"}");
            await ClickWorld(w.Reception.Center);
            Check("clicking a building stations them there",
                cleaner.PostId == w.Reception.Id && _g.Selected == cleaner,
                $"post {cleaner.PostId} (reception {w.Reception.Id}), selected {_g.Selected}");
            Check("the inspector says where",
                Find<Label>(_g.Ui, l => l.IsVisibleInTree() && l.Text.StartsWith("Around " + w.Reception.Name)) != null,
                "stationed field");
            // Station back to free movement so the rest of the UI checks don't depend on post arrival.
            await Click(FindButton("Anywhere"));
            // A PostId of -1 means no post, as far as this check is concerned.
            Check("anywhere un-stations them", cleaner.PostId == -1, cleaner.PostId.ToString());
            _g.Select(null);

            // Cruise into the late evening: the night time-lapses, and a played season ends
            // with a report card.
            w.Clock.Day = 7;
            w.Clock.Hour = 23.4f;
            await Click(FindButton("▶"));
            await Frames(60);
            bool eveningBadge = Find<Label>(_g.Ui, l => l.IsVisibleInTree() && l.Text.Contains("night time-lapse")) != null;
            // A warp above 1.5 counts as the time-lapse running.
            Check("night time-lapse kicks in", _g.Warp > 1.5f & eveningBadge, $"warp {_g.Warp:0.00}, label {eveningBadge}");
            // Run the night out until the day rolls over.
            for (int i = 0; i < 900 && w.Clock.Day == 7; i++)
            {
                await Frames(1);
            }
            await Frames(10);
            // The first season ended is spring, so its card title starts with the spring heading.
            var card = Find<Label>(_g.Ui, l => l.IsVisibleInTree() && l.Text.StartsWith("🌱 Spring report card, year"));
            Check("a season ends with a report card",
                w.Clock.Day == 8 && w.SeasonReports.Count == 1 && card != null,
                $"day {w.Clock.Day}, reports {w.SeasonReports.Count}, card {card != null}");

            // The card shows over the paused camp; starting summer closes the overlay again.
            await Click(FindButton("⏸"));
            if (card != null)
            {
                // Both the button and the count of copies are taken before the click, so that a
                // failure can report how many cards there were and whether the button was freed.
                var onTo = FindButton("On to summer");
                int copies = Count<Label>(_g.Ui, l => l.IsVisibleInTree() && l.Text.StartsWith("🌱 Spring report card, year"));
                await Click(onTo);
                Check("the report card closes",
                    Find<Label>(_g.Ui, l => l.IsVisibleInTree() && l.Text.StartsWith("🌱 Spring report card, year")) == null,
                    $"copies {copies}, button freed {!GodotObject.IsInstanceValid(onTo)}");
            }

            // Daytime is back at normal speed: warp falls back below 1.2.
            w.Clock.Hour = 12;
            await Click(FindButton("▶"));
            int n = 0;
            while (n < 600 && _g.Warp >= 1.2f) { await Frames(1); n++; }
            Check("daytime runs at normal speed", _g.Warp < 1.2f, $"warp {_g.Warp:0.00}");

            // Fast again so rendering carries on at double rate.
            await Click(FindButton("▶▶"));

            // Window mode from the menu: borderless fills the screen, and F11 puts
            // the window back at the same size it had before.
            var windowed = DisplayServer.WindowGetSize();
            await Click(FindButton("☰"));
            await Click(FindButton("Borderless"));
            await Frames(30);
            var screen = DisplayServer.ScreenGetSize(DisplayServer.WindowGetCurrentScreen());
            var size = DisplayServer.WindowGetSize();
            // Two pixels of slack are allowed on each side of the screen size.
            Check("menu picks borderless",
                DisplayServer.WindowGetMode() == DisplayServer.WindowMode.Fullscreen
                && size.X >= screen.X - 2 && size.Y >= screen.Y - 2,
                $"{DisplayServer.WindowGetMode()} {size} on a {screen} screen");
            await Key(Godot.Key.F11);
            Check("F11 back to the same window",
                DisplayServer.WindowGetMode() == DisplayServer.WindowMode.Windowed
                && DisplayServer.WindowGetSize() == windowed,
                $"{DisplayServer.WindowGetMode()} {DisplayServer.WindowGetSize()}");

            // Alt+Enter goes borderless too; F11 back to windowed.
            await Key(Godot.Key.Enter, alt: true);
            Check("Alt+Enter returns to borderless", DisplayServer.WindowGetMode() == DisplayServer.WindowMode.Fullscreen, $"{DisplayServer.WindowGetMode()}");
            await Key(Godot.Key.F11);

            await Click(FindButton("Fullscreen"));
            await Frames(30);
            Check("menu picks exclusive fullscreen", DisplayServer.WindowGetMode() == DisplayServer.WindowMode.ExclusiveFullscreen,
                $"{DisplayServer.WindowGetMode()}");
            await Key(Godot.Key.F11);
            Check("F11 leaves exclusive fullscreen",
                DisplayServer.WindowGetMode() == DisplayServer.WindowMode.Windowed
                && DisplayServer.WindowGetSize() == windowed,
                $"{DisplayServer.WindowGetMode()} {DisplayServer.WindowGetSize()}");

            // Switching language rebuilds the open menu in the new one, and puts it back after.
            Action rebuild = () => _g.RebuildUi();
            // The handler is attached only for the language steps. The finally block removes it,
            // so later language changes cannot rebuild this game or one that has been freed.
            Loc.Changed += rebuild;
            try
            {
                await PickLanguage("de");
                // FindButton throws rather than returning null, so a missing German button ends
                // the scenario through the catch.
                Check("picking German rebuilds the interface in German",
                    Loc.Code == "de" && FindButton(Loc.T("Save game")) != null
                    && Loc.T("Save game") != "Save game" && FindLabel(Loc.T("LANGUAGE")) != null,
                    $"lang {Loc.Code}, '{Loc.T("Save game")}'");
                await PickLanguage("en");
                Check("and back to English, menu still open", Loc.Code == "en" && FindButton("Save game") != null,
                    "lang " + Loc.Code);
            }
            finally { Loc.Changed -= rebuild; }

            // Save & Load: the name box is focused, typing goes into the box, saving writes the
            // file, and Load on a second camp brings the first one's state back.
            await Click(FindButton("Save game"));
            // The first visible LineEdit in the interface is taken to be the name box.
            var name = Find<LineEdit>(_g.Ui, e => e.IsVisibleInTree());
            Check("save page has a name box with focus", name != null && name.HasFocus(),
                name == null ? "none" : $"focus={name.HasFocus()} text='{name.Text}'");
            int speedBefore = _g.Speed;
            await Type("Bob 2");
            // Key 1 is a speed hotkey, so a digit leaking past the box would show as a change of
            // speed or tool.
            Check("typing stays in the name box", name?.Text == "Bob 2" && _g.Tool == Tool.Select && _g.Speed == speedBefore,
                $"'{name?.Text}' tool={_g.Tool} speed={_g.Speed}");
            await Click(FindButton("Save"));
            Check("save written", SaveGame.Exists("Bob 2") && FindLabel("Saved as \"Bob 2\".") != null,
                $"exists={SaveGame.Exists("Bob 2")}");

            // Snapshot taken before the load. Guests are only reported; the check compares
            // structures and money.
            int structures = w.Structures.Count; int guests = w.Guests.Count; float money = w.Eco.Money;
            await Click(FindButton("Back"));
            await Click(FindButton("Load game"));
            await Click(FindButton("Load"));
            await Frames(5);
            // The loaded camp appears as a second Game under Main.Instance. It is told apart from
            // the current one by reference and by the save name it came from.
            var loaded = Find<Game>(Main.Instance, g => g != _g && g.LoadedFrom == "Bob 2");
            Check("load starts the saved camp", loaded != null && loaded.W.Structures.Count == structures
                && Mathf.Abs(loaded.W.Eco.Money - money) < 0.01f,
                loaded == null ? "no new game"
                : $"structures {structures} -> {loaded.W.Structures.Count}, guests {guests} -> {loaded.W.Guests.Count}, money {money} -> {loaded.W.Eco.Money}");
            if (loaded != null)
            {
                // The old game is freed only if it still exists, and the loaded one becomes the
                // game under test.
                if (GodotObject.IsInstanceValid(_g)) _g.QueueFree();
                (_g, w) = (loaded, loaded.W);          // keep driving the loaded game from here
                _g.Cam.EdgePan = false;
                await Frames(10);
            }

            // One-key saves from inside a camp.
            await Key(Godot.Key.F5);
            Check("F5 quicksaves", SaveGame.Exists("quicksave"), "quicksave file");
            await Key(Godot.Key.F9);
            // F9 starts another new Game in the same way the Load button does, and that game is
            // looked up in the same way.
            var quick = Find<Game>(Main.Instance, g => g != _g && g.LoadedFrom == "quicksave");
            Check("F9 loads the quicksave", quick != null && quick.W.Structures.Count == structures,
                quick == null ? "no new game" : $"{quick.W.Structures.Count} structures");
            if (quick != null)
            {
                if (GodotObject.IsInstanceValid(_g)) _g.QueueFree();
                (_g, w) = (quick, quick.W);
                _g.Cam.EdgePan = false;
                await Frames(10);
            }
        }
        catch (Exception e)
        {
            _fails++;
            GD.Print($"UITEST EXCEPTION {e}");
        }

        // A closer zoom for the screenshot.
        var show = _g;
        // Frames a spot near the entrance, ten rows in from ParcelRows, at a closer zoom.
        show.Cam.SetView(w.CellCenter(w.EntranceX - 4, w.ParcelRows - 10), 0.3f, 45f, 45f, true);
        show.FakeMouse = null;               // don't leave a hover highlight in the screenshot
        await Frames(40);

        // Captures what the viewport last drew, after the 40 frames of settling.
        var img = GetViewport().GetTexture().GetImage();
        string path = OutPath.StartsWith("user://") ? ProjectSettings.GlobalizePath(OutPath) : OutPath;
        img.SavePng(path);
        GD.Print($"UITEST DONE: {_fails} failure(s). Screenshot {path}");
        // Exit code 0 only when no check failed and nothing threw.
        GetTree().Quit(_fails > 0 ? 1 : 0);
    }

    /// <summary>Total road cells laid so far.</summary>
    private static int CountRoads(World w)
    {
        int n = 0;
        // Visits every entry in the world's surface grid and counts the road cells.
        foreach (var s in w.Surf) if (s == Surface.Road) n++;
        return n;
    }

    private void Check(string what, bool ok, string detail)
    {
        // A failed check never stops the run; it only counts toward the exit code.
        if (!ok) _fails++;
        GD.Print($"UITEST {(ok ? "PASS" : "FAIL")}: {what} ({detail})");
    }

    /// <summary>
    /// Waits for n process frames; with n of 0 it returns at once.
    /// </summary>
    private async Task Frames(int n) { for (int i = 0; i < n; i++) await ToSignal(GetTree(), SceneTree.SignalName.ProcessFrame); }

    /// <summary>
    /// Finds the first visible match in depth-first order. Because it matches on a prefix, "▶" also
    /// matches buttons that start with "▶▶", so tree order decides which one wins. It throws when
    /// nothing matches, and the scenario's catch then reports the exception.
    /// </summary>
    private Button FindButton(string text) => Find<Button>(_g.Ui, b => b.IsVisibleInTree() && (b.Text.StartsWith(text) || HasLabel(b, text)))
                                              ?? throw new Exception($"button '{text}' not found");

    /// <summary>
    /// Matches the text exactly and ignores visibility, so a hidden label still counts; checks that
    /// care about this also test IsVisibleInTree.
    /// </summary>
    private Label? FindLabel(string text) => Find<Label>(_g.Ui, l => l.Text == text);

    /// <summary>How many nodes of T satisfy pred.</summary>
    private static int Count<T>(Node root, Func<T, bool> pred) where T : Node
    {
        // Counts matching descendants at every depth; the root node itself is never tested.
        int n = 0;
        foreach (var c in root.GetChildren())
        {
            if (c is T t && pred(t)) n++;
            n += Count(c, pred);
        }
        return n;
    }
    private static bool HasLabel(Node n, string text)
    {
        // && binds tighter than ||, so this is true for a direct Label child with the text or for
        // a match anywhere deeper down.
        foreach (var c in n.GetChildren()) if (c is Label l && l.Text == text || HasLabel(c, text)) return true;
        return false;
    }
    private static T? Find<T>(Node root, Func<T, bool> pred) where T : Node
    {
        // Searches in pre-order: a child is tested before its own subtree, and the root is
        // skipped.
        foreach (var c in root.GetChildren())
        {
            if (c is T t && pred(t)) return t;
            if (Find(c, pred) is T found) return found;
        }
        return null;
    }

    // Drive the UI with real synthesised events. Mouse-driven, exactly as a player clicks.
    private static void Send(InputEvent e) => Input.ParseInputEvent(e);

    /// <summary>Press and release inside the control's rect, with the move first for hover.</summary>
    private async Task Click(Control c)
    {
        // The centre of the control's global rectangle. Clearing FakeMouse hands the pointer back
        // to these events, since Hover and Drag set it.
        var p = c.GetGlobalRect().GetCenter();
        _g.FakeMouse = null;
        Send(new InputEventMouseMotion { Position = p, GlobalPosition = p });
        await Frames(2);
        // The press carries the left-button mask. The release leaves it out because no button is
        // held any more.
        Send(new InputEventMouseButton { Position = p, GlobalPosition = p, ButtonIndex = MouseButton.Left, Pressed = true, ButtonMask = MouseButtonMask.Left });
        await Frames(1);
        Send(new InputEventMouseButton { Position = p, GlobalPosition = p, ButtonIndex = MouseButton.Left, Pressed = false });
        await Frames(3);
    }

    /// <summary>Pick a language from the open main menu's drop-down and let it take.</summary>
    private async Task PickLanguage(string code)
    {
        // Uses the first visible drop-down and the index of the matching code in Loc.Languages. If
        // either is missing it returns quietly, and the next check fails.
        var dd = Find<OptionButton>(_g.Ui, o => o.IsVisibleInTree());
        int idx = Array.FindIndex(Loc.Languages, l => l.Item1 == code);
        if (dd == null || idx < 0) return;
        dd.Select(idx);
        // Select in Godot does not emit ItemSelected, so the signal is raised by hand to run the
        // menu's handler.
        dd.EmitSignal(OptionButton.SignalName.ItemSelected, idx);
        await Frames(10);
    }

    private async Task Type(string text)
    {
        foreach (char c in text)
        {
            // Godot keys are A..Z 65..90 and 0..9 48..57; the Unicode character goes into the
            // focused LineEdit.
            var key = (Key)(char.IsLetter(c) ? 'A' + (char.ToUpperInvariant(c) - 'A') : char.IsDigit(c) ? '0' + (c - '0') : ' ');
            // Shift is held only on the press, and only for upper-case letters.
            Send(new InputEventKey { Keycode = key, PhysicalKeycode = key, Unicode = c, ShiftPressed = char.IsUpper(c), Pressed = true });
            await Frames(1);
            Send(new InputEventKey { Keycode = key, PhysicalKeycode = key, Unicode = c, Pressed = false });
            await Frames(1);
        }
        await Frames(3);
    }

    /// <summary>A key as a player presses it (alt for the window-mode toggles).</summary>
    private async Task Key(Key key, bool alt = false)
    {
        // Alt is held on both press and release, for Alt+Enter.
        Send(new InputEventKey { Keycode = key, PhysicalKeycode = key, AltPressed = alt, Pressed = true });
        await Frames(1);
        Send(new InputEventKey { Keycode = key, PhysicalKeycode = key, AltPressed = alt, Pressed = false });
        // The 30-frame wait gives window-mode changes time to take effect before they are checked.
        await Frames(30);       // let the key's effect settle
    }

    /// <summary>Screen position of a world point under the current camera.</summary>
    private Vector2 Screen(Vector3 world) => _g.Cam.Camera.UnprojectPosition(world);

    /// <summary>Hover at a world point.</summary>
    private async Task Hover(Vector3 world)
    {
        var p = Screen(world);
        // FakeMouse is set as well, so the game's hover handling sees the same point as the motion
        // event.
        _g.FakeMouse = p;
        Send(new InputEventMouseMotion { Position = p, GlobalPosition = p });
        await Frames(3);
    }

    /// <summary>Click at a world point.</summary>
    private async Task ClickWorld(Vector3 world, MouseButton button = MouseButton.Left)
    {
        // Hovering first lets the game pick the point under the pointer before the button goes
        // down.
        await Hover(world);
        var p = Screen(world);
        Send(new InputEventMouseButton { Position = p, GlobalPosition = p, ButtonIndex = button, Pressed = true });
        await Frames(2);
        Send(new InputEventMouseButton { Position = p, GlobalPosition = p, ButtonIndex = button, Pressed = false });
        await Frames(3);
    }

    /// <summary>Sweep the placement tool from one world point to another with the button held.</summary>
    private async Task Drag(Vector3 from, Vector3 to)
    {
        await Hover(from);
        var a = Screen(from);
        Send(new InputEventMouseButton { Position = a, GlobalPosition = a, ButtonIndex = MouseButton.Left, Pressed = true });
        await Frames(2);
        // The pointer moves in ten steps spaced evenly in world space. In the road drag each step
        // covers 0.9 of the nine cell widths.
        const int steps = 10;
        for (int i = 1; i <= steps; i++)
        {
            var world = from.Lerp(to, (float)i / steps);
            var s = Screen(world);
            _g.FakeMouse = s;
            // The left mask on each motion tells the tool the button is still held while it
            // sweeps.
            Send(new InputEventMouseMotion { Position = s, GlobalPosition = s, ButtonMask = MouseButtonMask.Left });
            await Frames(2);
        }
        var b = Screen(to);
        // The release at the end point finishes the drag, and the tool then places along the swept
        // path.
        Send(new InputEventMouseButton { Position = b, GlobalPosition = b, ButtonIndex = MouseButton.Left, Pressed = false });
        await Frames(3);
    }
}
