/*
 * Tests the game's advertising from start to end. It points saves at a folder of its own, builds a
 * picture for each ad place, and starts a local HTTP server on a background thread. It then starts
 * the ad client against that server, with one spot per place. Run walks through the consent
 * question, the signs' requests, seen reports, clicks and switching off, and checks each step. The
 * server thread adds every request to a shared list under a lock, and a volatile mood field picks
 * how it answers. Each check prints PASS or FAIL, and the process exits with 1 if any check
 * failed.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Godot;
using CampingManager.Ads;
using CampingManager.Sim;
using CampingManager.UI;

namespace CampingManager.View;

/// <summary>
/// Test for the real ads: its own game, its own saves, and a stand-in for
/// the ad server with every request kept to be read back.
/// </summary>
public partial class AdTest : Node
{
    /// <summary>
    /// How the local server answers ad requests: with an ad, with a null ad, with status 500 for
    /// every path, or with an ad whose label is empty.
    /// </summary>
    private enum Mood { Ad, NoAd, Broken, NoLabel }

    /// <summary>
    /// Base name for the screenshots; the other shots are named by replacing ".png" with a suffix,
    /// so the path has to contain ".png".
    /// </summary>
    public string OutPath = "user://adtest.png";

    /// <summary>
    /// Written on the main thread and read by the server thread for each request, so it is
    /// volatile.
    /// </summary>
    private volatile Mood _mood;
    private HttpListener _server;
    /// <summary>
    /// Raised by the server thread with Interlocked, once per ad served: the first ad carries token
    /// 1, which the report and click checks expect.
    /// </summary>
    private int _token;
    /// <summary>
    /// Counts failed checks plus an uncaught exception; it decides the exit code.
    /// </summary>
    private int _fails;
    /// <summary>
    /// Shared with the server thread; Calls reads copies of it under the same lock.
    /// </summary>
    private readonly List<Request> _calls = new();
    /// <summary>
    /// Filled before the server thread starts and only read after that, keyed by the same path that
    /// the served imageUrl names.
    /// </summary>
    private readonly Dictionary<string, byte[]> _pictures = new();
    private Game _g;
    /// <summary>
    /// Set by StartServer to the base of the port that started; it has no trailing slash.
    /// </summary>
    private string _url;
    /// <summary>
    /// Whatever the ad client last asked the browser to open; it stays null until something is
    /// opened.
    /// </summary>
    private string _opened;

    /// <summary>
    /// Async void, so anything thrown after the first await would escape; Run is awaited inside a
    /// try so that the summary and Quit still happen.
    /// </summary>
    public override async void _Ready()
    {
        // There are already saves and a setting in the folder this game shares with
        // the real one when it runs from the editor; the test has its own so the
        // one-question rule can be tried from the start.
        SaveGame.Dir = ProjectSettings.GlobalizePath("user://uitest-saves");

        // A picture for every way an ad can show, so that a sign only needs to be
        // handed its place to have something to show.
        foreach (AdPlace place in System.Enum.GetValues<AdPlace>())
        {
            // Each picture has the exact pixel size the client gives for its place, with a
            // 20-pixel blue border around a light inner rectangle.
            Vector2 size = AdClient.SizeOf(place);
            Image picture = Image.CreateEmpty((int)size.X, (int)size.Y, false, Image.Format.Rgba8);
            picture.Fill(new Color(0.15f, 0.35f, 0.75f, 1f));
            picture.FillRect(new Rect2I(20, 20, (int)(size.X - 40), (int)(size.Y - 40)), new Color(0.95f, 0.95f, 0.98f, 1f));
            _pictures["/media/" + place] = picture.SavePngToBuffer();
        }
        // Started before the arguments are built, because StartServer is what sets _url.
        StartServer();
        // Swapped for a recorder so a click opens nothing and the test can compare the URL;
        // returning Ok makes the open look successful.
        AdClient.Browser = url => { _opened = url; return Error.Ok; };
        AdClient.NeedsFocus = false;

        var args = new List<string>
        {
            "--ad-server", _url,
        };
        foreach (AdPlace place in System.Enum.GetValues<AdPlace>())
            args.AddRange(new[] { "--ad-spot", place + ":" + Id(place) });
        AdClient.Start(this, args.ToArray(), fresh: false);

        // Brought down by exceptions so that a failure in the middle still prints
        // what went wrong and quits, instead of leaving things idle.
        try { await Run(); }
        catch (Exception e) { _fails++; GD.Print($"ADTEST EXCEPTION {e}"); }

        // Exits with 1 when any check failed and with 0 otherwise, after stopping the listener;
        // stopping it also ends the server thread's loop.
        GD.Print($"ADTEST DONE: {_fails} failure(s)");
        _server.Stop();
        GetTree().Quit(_fails > 0 ? 1 : 0);
    }

    private async Task Run()
    {
        // Looked up again each time it is needed, because the question's label comes and goes as
        // the dialog opens and closes.
        Label Question() => Find<Label>(_g.Ui, l => l.Text == "May the signs show real ads?");

        // Checked before any UI exists: ads have to be available, still unanswered, and off.
        Check("ads are possible but off at first", AdClient.Available && AdClient.MustAsk && !AdClient.On,
            $"choice {Settings.Ads}");

        // The title screen asks on its own while no answer has been given.
        var title = new TitleScreen();
        AddChild(title);
        await Seconds(1);
        Check("the title screen asks", Find<Label>(title, l => l.Text == "May the signs show real ads?") != null, "question up");
        // Freed before the saved-answer checks, which change the stored choice.
        title.QueueFree();

        // The answer is kept with the date and the text it was given for, so that
        // a change of the text is asked again while the rest is not: checked on
        // the answers themselves, before this run answers.
        CheckSavedAnswer();

        // A world of its own, held still while the signs are looked at.
        _g = new Game { Map = Maps.Get("bay"), Seed = 99, ShowUi = true };
        AddChild(_g);
        _g.Cam.EdgePan = false;  // a fake cursor at the edge of a screen would turn it
        _g.Speed = 0;
        await Seconds(0.7f);

        // The test needs at least two of these, because boards[1] is used as a second, separate
        // sign.
        var boards = _g.Signs.Signs.Where(s => s.Slot.Place == AdPlace.Roadside).ToList();
        Check("there are billboards by the road", boards.Count >= 2, $"{boards.Count}");
        LookAt(boards[0], 26);

        // Without a yes, nothing happens at all, however long a sign is in view.
        await Seconds(1.5f);
        // 0.015 is the same share of the screen that later counts as big enough to report, so the
        // sign is plainly in view and still sends nothing.
        Check("a sign in plain view asks for nothing without a yes",
            Calls().Count == 0 && boards[0].OnScreen > 0.015f && boards[0].Shown == null,
            $"{Calls().Count} requests, sign fills {boards[0].OnScreen:P1}");

        // The menu's entry for real ads brings up the same question.
        Find<Button>(_g.Ui, b => b.Text == "☰").EmitSignal(BaseButton.SignalName.Pressed);
        Find<Button>(_g.Ui, b => b.Text == "Real ads").EmitSignal(BaseButton.SignalName.Pressed);
        await Seconds(0.3f);
        Check("the menu's real ads bring up the question",
            Question() != null && Settings.Ads == AdChoice.NotAsked
            && !Find<Button>(_g.Ui, b => b.Text == "Real ads").ButtonPressed,
            $"choice {Settings.Ads}");
        Check("the question says who is asking",
            Find<Label>(_g.Ui, l => l.Text.Contains($"run by the game's developer, {Licences.Publisher}.")) != null,
            "name shown");

        // The tick is asked for: yes with it is what agrees, yes without it is turned away.
        var yes = Find<Button>(_g.Ui, b => b.Text == "Show real ads");
        // Takes the first CheckBox anywhere under the UI; the question's age tick has to be the
        // first one the search finds.
        var age = Find<CheckBox>(_g.Ui, _ => true);
        Godot.Rect2 r = yes.GetGlobalRect();
        // The yes button is clicked before the tick; with it disabled, neither the choice nor the
        // dialog should change.
        await Click(r.GetCenter());
        Check("a yes without the tick does nothing",
            !age.ButtonPressed && yes.Disabled && Question() != null && Settings.Ads == AdChoice.NotAsked,
            $"choice {Settings.Ads}");

        // Escape leaves the question without an answer, and the menu comes back.
        Input.ParseInputEvent(new InputEventKey { Keycode = Key.Escape, Pressed = true });
        await Seconds(0.3f);
        Check("Escape leaves the question without an answer",
            Question() == null && Settings.Ads == AdChoice.NotAsked
            && Find<Button>(_g.Ui, b => b.Text == "Back to the camp").IsVisibleInTree(),
            $"choice {Settings.Ads}");

        // The question is opened a second time, so the buttons are looked up again rather than
        // reused.
        Find<Button>(_g.Ui, b => b.Text == "Real ads").EmitSignal(BaseButton.SignalName.Pressed);
        await Seconds(0.3f);
        yes = Find<Button>(_g.Ui, b => b.Text == "Show real ads");
        r = Find<CheckBox>(_g.Ui, _ => true).GetGlobalRect();
        // Clicks the tick first; the screenshot after it shows the question with the tick set.
        await Click(r.GetCenter());
        Save(OutPath.Replace(".png", "-question.png"));

        r = yes.GetGlobalRect();
        await Click(r.GetCenter());
        await Seconds(0.3f);
        Check("ticked, the answer counts and closes the question",
            Question() == null && Settings.Ads == AdChoice.Real,
            $"choice {Settings.Ads}");
        // The agreed time has to start with today's UTC date in yyyy-MM-dd form, so a check
        // running across midnight UTC could fail.
        Check("the yes is kept with its date and text",
            Settings.AdsText == "2026-12-16" && Settings.AdsAgreed.StartsWith(System.DateTime.UtcNow.ToString("yyyy-MM-dd")),
            Settings.AdsAgreed + ", text " + Settings.AdsText);
        Check("still nothing was sent", Calls().Count == 0, $"{Calls().Count} requests");

        Find<Button>(_g.Ui, b => b.Text == "Back to the camp").EmitSignal(BaseButton.SignalName.Pressed);
        // Set to zero again after leaving the menu, so the world stays still while the signs are
        // checked.
        _g.Speed = 0;

        // The sign asks on its own, once per place, and does not keep asking.
        await Until(() => boards[0].Shown != null, 5);
        // POST reports also start with /serve/app/, so only GETs count as ad requests here.
        var requests = Calls("/serve/app/").Where(c => c.Method == "GET").ToList();
        Check("the sign shows the ad",
            boards[0].Shown is { Label: "Ad", Alt: "A test banner" },
            boards[0].Shown?.Label ?? "none");
        Check("one request, for this place and language",
            requests.Count == 1
            && requests[0].Path == "/serve/app/" + Id(AdPlace.Roadside)
            && requests[0].Query == "?lang=en&section=roadside",
            string.Join(" ", requests.Select(c => c.Path + c.Query)));
        // GetValueOrDefault gives an empty string when there is no header, and that fails the
        // checks below.
        string ua = requests[0].Headers.GetValueOrDefault("User-Agent", "");
        Check("it says which game and system it is",
            ua == AdClient.UserAgent && ua.StartsWith("TentTycoon/") && ua.EndsWith(")"), ua);
        // Nothing but the usual headers is sent: no cookie, nothing that identifies the player.
        var known = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Host", "User-Agent", "Accept", "Accept-Encoding", "Connection", "Content-Length",
        };
        // Any header name outside this list fails the check; names are compared ignoring case,
        // both here and in the recorded dictionary.
        Check("and nothing else about the player",
            Calls().All(c => c.Headers.Keys.All(known.Contains)),
            string.Join(", ", Calls().SelectMany(c => c.Headers.Keys).Distinct()));

        // A few seconds up, it says it was seen.
        await Until(() => Calls("/serve/app/imp").Count > 0, 4);
        // Waits two more seconds after the first report, so that a second report would be caught.
        await Seconds(2);
        var reports = Calls("/serve/app/imp");
        Check("it is reported as seen, once",
            reports.Count == 1 && reports[0].Method == "POST" && reports[0].Query == "?t=1",
            $"{reports.Count} reports");
        // Time from the first picture fetch to the report; the server's viewableMilliseconds of
        // 1000 is what sets the one-second floor. With no report it is 0, which also fails.
        double after = reports.Count > 0 ? reports[0].At - Calls("/media/")[0].At : 0;
        Check("and not before it was up for a second", after >= 1, $"{after:0.00} s after its picture was fetched");

        // Behind the menu, a sign in view asks for nothing.
        Find<Button>(_g.Ui, b => b.Text == "☰").EmitSignal(BaseButton.SignalName.Pressed);
        LookAt(boards[1], 26);
        await Seconds(1.5f);
        // The GET count has to stay at the single request from boards[0].
        Check("behind the menu a sign asks for nothing", Calls("/serve/app/").Count(c => c.Method == "GET") == 1,
            $"{Calls("/serve/app/").Count} calls");
        Find<Button>(_g.Ui, b => b.Text == "Back to the camp").EmitSignal(BaseButton.SignalName.Pressed);
        _g.Speed = 0;
        // At 55 the sign is too small on screen to count, so it should get an ad without reporting
        // it.
        LookAt(boards[1], 55);
        await Until(() => boards[1].Shown != null, 5);
        await Seconds(2);
        Check("too small to read, it has an ad but doesn't count",
            boards[1].Shown != null && !boards[1].Shown.Reported && Calls("/serve/app/imp").Count == 1,
            $"fills {boards[1].OnScreen:P2}, {Calls("/serve/app/imp").Count} reports");
        Check("its label can be read all the same", boards[1].LabelOnScreen >= 11,
            $"type {boards[1].LabelOnScreen:0.0}");

        Save(OutPath.Replace(".png", "-far.png"));
        // Both roadside ads name the same imageUrl, so a single fetch means the second sign reused
        // the first picture.
        Check("a picture is fetched only once", Calls("/media/").Count == 1, $"{Calls("/media/").Count} fetches");
        LookAt(boards[1], 24);
        // Close up, boards[1] should send the second report.
        await Until(() => Calls("/serve/app/imp").Count == 2, 4);
        Check("close up it counts", Calls("/serve/app/imp").Count == 2, $"fills {boards[1].OnScreen:P2}");
        // Wherever the sign fills enough of the screen to count, its label is large enough to read.
        float smallest = 99;
        // Sweeps distances 20, 22, … 58 (20 views). The minimum only takes views where the sign
        // fills at least 1.5% of the screen. 99 is a starting value; the check rejects it, so at
        // least one view has to count.
        for (float d = 20; d < 60; d += 2)
        {
            LookAt(boards[1], d);
            await Seconds(0.15f);
            if (boards[1].OnScreen >= 0.015f)
                smallest = Mathf.Min(smallest, boards[1].LabelOnScreen);
        }
        Check("wherever an ad can count, its label can be read", smallest >= 11 && smallest < 99,
            $"type at least {smallest:0.0}");

        // Clicking it opens its panel with the two buttons, and the route through the
        // ad server is what is opened.
        LookAt(boards[0], 24);
        await Seconds(0.5f);
        // Clicks at the sign's centre projected onto the screen, so the click goes through the
        // world, not a button.
        await Click(_g.Cam.Camera.UnprojectPosition(boards[0].GlobalPosition));
        await Seconds(0.3f);
        var info = Find<Label>(_g.Ui, l => l.Text == "This sign is a real ad");
        // The click has to open the panel without sending the browser anywhere yet.
        Check("a click on the sign opens its panel", info != null && _opened == null, "opened " + (_opened ?? "nothing"));
        Save(OutPath);
        Find<Button>(_g.Ui, b => b.Text == "Visit the advertiser").EmitSignal(BaseButton.SignalName.Pressed);
        // The ad clicked is the first one served, so its click URL carries t=1 and is joined to
        // the server's base.
        Check("the visit goes through the ad server", _opened == _url + "/serve/click?t=1", _opened);
        Find<Button>(_g.Ui, b => b.Text == "About this ad").EmitSignal(BaseButton.SignalName.Pressed);
        Check("the other button leads to the page about the ad", _opened == _url + "/ad-info/booking?ad=creative", _opened);

        // Switched off again, the ads go at once and nothing more is sent.
        int before = Calls().Count;
        // Turns real ads off; the count taken just before this is what "nothing more" is measured
        // against.
        Settings.SetAds(AdChoice.MadeUp);
        await Seconds(0.6f);
        Check("switched off, the ads are gone at once",
            boards.All(b => b.Shown == null) && Find<Label>(_g.Ui, l => l.Text == "This sign is a real ad") == null,
            "made-up signs back");
        // Every board is looked at for half a second, so any of them that still asked would show
        // up in the count.
        foreach (var s in boards)
        {
            LookAt(s, 26);
            await Seconds(0.5f);
        }
        Check("and the game sends nothing more", Calls().Count == before, $"{Calls().Count - before} requests");

        // A place without an ad, and a server that fails: one request, and the sign
        // keeps its own.
        _mood = Mood.NoAd;
        Settings.SetAds(AdChoice.Real);
        LookAt(boards[0], 26);
        before = Calls().Count;
        await Seconds(2);
        Check("no ad for the place: it asks once and keeps its own sign",
            Calls().Count == before + 1 && boards[0].Shown == null, $"{Calls().Count - before} requests");
        // From here every path returns 500, pictures and reports included, until the mood changes.
        _mood = Mood.Broken;
        LookAt(boards[1], 26);
        before = Calls().Count;
        await Seconds(2);
        Check("the same when the server fails",
            Calls().Count == before + 1 && boards[1].Shown == null, $"{Calls().Count - before} requests");

        // An ad that comes without a label gets the game's own, large enough to read.
        _mood = Mood.Ad;
        Settings.SetAds(AdChoice.MadeUp);
        Settings.SetAds(AdChoice.Real);
        _mood = Mood.NoLabel;
        Settings.SetAds(AdChoice.MadeUp);
        Settings.SetAds(AdChoice.Real);
        LookAt(boards[0], 26);
        await Until(() => boards[0].Shown != null, 5);
        // The server sends an empty label, so "Ad" here has to come from the game.
        Check("an ad that comes without a label gets the game's own",
            boards[0].Shown is { Label: "Ad" } && boards[0].LabelOnScreen >= 11,
            boards[0].Shown?.Label ?? "no ad");

        // Sets the ads back to normal and switches off and on again for the checks that follow.
        _mood = Mood.Ad;
        Settings.SetAds(AdChoice.MadeUp);
        Settings.SetAds(AdChoice.Real);

        // The poster at the bus stop, seen from close by.
        var poster = _g.Signs.Signs.First(s => s.Slot.Place == AdPlace.Shelter);
        LookAt(poster, 11);
        await Until(() => poster.Shown != null, 5);
        await Seconds(0.3f);
        Check("the poster by the bus stop has an ad with a label to read",
            poster.Shown != null && poster.LabelOnScreen >= 11,
            $"fills {poster.OnScreen:P2}, type {poster.LabelOnScreen:0.0}");
        Save(OutPath.Replace(".png", "-poster.png"));

        // A coach on the bus route, with an ad on each side; then the season is run
        // to its end so that the report card is shown with an ad beside it.
        _g.Speed = 1;
        _g.W.SpawnBus();
        await Until(() => _g.Signs.Signs.Any(s => s.Slot.Place == AdPlace.Bus), 3);
        var bus = _g.Signs.Signs.Where(s => s.Slot.Place == AdPlace.Bus).ToList();
        // Both sides have to share one Slot object, so the two sides show the same ad.
        Check("the coach has an ad on each side, the same one",
            bus != null && bus.Count == 2 && bus[0].Slot == bus[1].Slot,
            $"{_g.Signs.Signs.Count(s => s.Slot.Place == AdPlace.Bus)} sides");
        // Moves the clock to just before midnight on day 7 and runs at speed 4 for up to 20
        // seconds until a season report exists.
        _g.W.Clock.Day = 7;
        _g.W.Clock.Hour = 23.9f;
        _g.Speed = 4;
        await Until(() => _g.W.SeasonReports.Count > 0, 20);
        _g.Speed = 0;
        // Any AdView in the UI with an ad counts, so the card is found by its ad, not by where it
        // sits.
        await Until(() => Find<AdView>(_g.Ui, v => v.Shown != null) != null, 5);
        var card = Find<AdView>(_g.Ui, v => v.Shown != null);
        await Seconds(0.2f);
        Save(OutPath.Replace(".png", "-report.png"));
        Check("the season report card has an ad beside it",
            card != null && card.IsVisibleInTree(), card == null ? "none" : $"{card.Size}");

        // A second world has the same signs, with its own lists of places to choose from.
        _g.QueueFree();
        await Seconds(0.3f);
        // A second map at level 1 gives different sign places: a racetrack and a cinema.
        _g = new Game { Map = Maps.Get("vroom"), Seed = 5, Level = 1, ShowUi = true };
        AddChild(_g);
        await Seconds(1);
        Check("the racetrack has boards", _g.Signs.Signs.Count(s => s.Slot.Place == AdPlace.Track) >= 2,
            $"{_g.Signs.Signs.Count(s => s.Slot.Place == AdPlace.Track)}");
        // All is true when there are no cinema signs, so the detail prints how many there were.
        Check("the cinema's screen has ads before the film",
            _g.Signs.Signs.Where(s => s.Slot.Place == AdPlace.Cinema).All(s => s.When != null),
            $"{_g.Signs.Signs.Count(s => s.Slot.Place == AdPlace.Cinema)} cinema(s)");

        // Authority is host and port, for example "localhost:5611". A request without a Host
        // header makes the indexer throw, and Run's catch counts that as a failure.
        Check("everything went to the test server only",
            Calls().All(c => c.Headers["Host"] == new Uri(_url).Authority), _url);
    }

    /// <summary>
    /// The rules for keeping an answer, run on the saved form: a yes counts only
    /// for the text it was given for, and only with the date it was given.
    /// </summary>
    private void CheckSavedAnswer()
    {
        // Builds a saved settings file in memory and loads it the way a start would. With no text
        // given, the date is left out as well, which is the "no date" case.
        AdChoice Saved(string ads, string text)
        {
            var file = new ConfigFile();
            file.SetValue("general", "ads", ads);
            if (text != null) file.SetValue("general", "ads_text", text);
            if (text != null) file.SetValue("general", "ads_agreed", "2026-12-16 09:00Z");
            // ReadAds sets the global Settings, so each call replaces the choice the previous one
            // left behind.
            Settings.ReadAds(file);
            return Settings.Ads;
        }

        Check("a saved yes to this text still counts",
            Saved("Real", "2026-12-16") == AdChoice.Real && Settings.AdsAgreed != "",
            Settings.AdsAgreed);
        // And it is written back whole, or the next start would ask one more time.
        var written = new ConfigFile();
        // Written to a fresh file right after the good answer was read, before the next Saved call
        // replaces it.
        Settings.WriteAds(written);
        Check("and is written back whole",
            (string)written.GetValue("general", "ads_text", "") == "2026-12-16"
            && (string)written.GetValue("general", "ads_agreed", "") == "2026-12-16 09:00Z",
            "same date and text");
        Check("a yes to an older text is asked again",
            Saved("Real", "2026-01-01") == AdChoice.NotAsked && Settings.AdsAgreed == "",
            $"choice {Settings.Ads}");
        Check("and so is one without a date", Saved("Real", null) == AdChoice.NotAsked, $"choice {Settings.Ads}");
        Check("a no stays a no", Saved("MadeUp", null) == AdChoice.MadeUp, $"choice {Settings.Ads}");
        // Leaves the choice unanswered: "a no stays a no" left it at MadeUp, and the question
        // checks in Run need it unasked.
        Saved("NotAsked", null);
    }

    /// <summary>
    /// Sets the camera to face the sign along its front at the camera's usual tilt, dist past the
    /// sign itself.
    /// </summary>
    private void LookAt(AdSurface s, float dist)
    {
        Godot.Vector3 face = s.GlobalTransform.Basis.Z;
        const float tilt = 25;  // the camera's own angle, so that a test sees what a player sees
        float angle = Mathf.DegToRad(tilt);
        Godot.Vector3 flat = new Godot.Vector3(face.X, 0, face.Z).Normalized();
        // Steps back from the sign along its flattened facing by height / tan(25°): for a sign 4
        // units up, about 8.6 units.
        Godot.Vector3 on = s.GlobalPosition - flat * (s.GlobalPosition.Y / MathF.Tan(angle));
        // The yaw points the way the sign faces. The distance adds height / sin(25°), the slant
        // length over that same step (about 9.5 for a height of 4).
        _g.Cam.SetView(on, MathF.Atan2(flat.X, flat.Z), tilt,
            dist + s.GlobalPosition.Y / MathF.Sin(angle), true);
    }

    /// <summary>
    /// The place's number plus one, padded with zeros to 32 characters; place 0 becomes 31 zeros
    /// and then "1". The server matches a path by its ending against these.
    /// </summary>
    private static string Id(AdPlace place) => ((int)place + 1).ToString().PadLeft(32, '0');

    // ----------------------------------------------------------------------
    // A stand-in for the ad server.
    // ----------------------------------------------------------------------
    private sealed record Request(string Method, string Path, string Query, Dictionary<string, string> Headers, double At);

    /// <summary>
    /// Tries ports upward from 5611. A failed start moves on to the next port, but the filter lets
    /// the exception through on the last one, so Start fails outright if none is free.
    /// </summary>
    private void StartServer()
    {
        int port = 5611;
        for (; port <= 5650; port++)
        {
            _server = new HttpListener();
            _server.Prefixes.Add($"http://localhost:{port}/");
            try { _server.Start(); _url = $"http://localhost:{port}"; break; }
            catch (HttpListenerException) when (port < 5650) { }
        }
        // A background thread, so it never keeps the process alive after Quit.
        new Thread(Serve) { IsBackground = true, Name = "Test ad server" }.Start();
    }

    /// <summary>
    /// Serves one request at a time until the listener stops. GetContext throws once Stop is
    /// called, and that ends the thread.
    /// </summary>
    private void Serve()
    {
        while (_server.IsListening)
        {
            HttpListenerContext c;
            try { c = _server.GetContext(); } catch (Exception) { return; }
            // Header names are compared ignoring case, so checks can ask for "Host" or
            // "User-Agent" however the client wrote them.
            Dictionary<string, string> fields = c.Request.Headers.AllKeys.ToDictionary(k => k, k => c.Request.Headers[k], StringComparer.OrdinalIgnoreCase);
            string path = c.Request.Url.AbsolutePath;
            // Recorded before answering, in seconds of engine time, so every request counts, even
            // ones that get 404 or 500.
            lock (_calls) _calls.Add(new Request(c.Request.HttpMethod, path, c.Request.Url.Query, fields, Godot.Time.GetTicksMsec() / 1000.0));

            byte[] body = System.Array.Empty<byte>();
            // Order matters: the report path also starts with /serve/app/, so it has to be matched
            // before ad requests; Broken comes first so every path fails.
            if (_mood == Mood.Broken) c.Response.StatusCode = 500;
            else if (path == "/serve/app/imp") c.Response.StatusCode = 204;  // reported as seen
            else if (_pictures.TryGetValue(path, out byte[] picture)) body = picture;
            else if (path.StartsWith("/serve/app/"))
            {
                int token = Interlocked.Increment(ref _token);
                // Takes the place whose id ends the path; First throws if none matches, and the
                // exception ends this thread.
                AdPlace place = System.Enum.GetValues<AdPlace>().First(p => path.EndsWith(Id(p)));
                Vector2 size = AdClient.SizeOf(place);
                // With NoAd, the "ad" field is the JSON literal null instead of an object. TOKEN
                // and PLACE are replaced so the click and report URLs carry this response's token
                // and the picture path is the right one.
                string ad = _mood == Mood.NoAd ? "null" : @"{
""kind"": ""booked"",
""imageUrl"": ""/media/PLACE"",
""altText"": ""A test banner"",
""clickUrl"": ""/serve/click?t=TOKEN"",
""infoUrl"": ""/ad-info/booking?ad=creative"",
""impressionUrl"": ""/serve/app/imp?t=TOKEN"",
""viewableMilliseconds"": 1000,
""language"": ""en""}"
                    .Replace("TOKEN", token.ToString()).Replace("PLACE", place.ToString());
                // The format reports the place's size as whole numbers, and the label is empty
                // under NoLabel; the ad text is appended and the object closed.
                body = Encoding.UTF8.GetBytes(@"{""format"":{""key"":""Billboard"",""name"":""Billboard"",""width"":WIDTH,""height"":HEIGHT},""label"":""LABEL"",""ad"":"
                    .Replace("WIDTH", $"{size.X:0}").Replace("HEIGHT", $"{size.Y:0}")
                    .Replace("LABEL", _mood == Mood.NoLabel ? "" : "Ad") + ad + "}");
            }
            else c.Response.StatusCode = 404;

            // Statuses without a body (204, 404, 500) write an empty array.
            c.Response.OutputStream.Write(body);
            c.Response.Close();
        }
    }

    /// <summary>
    /// Prefix match on the path; the default "/" returns every request. A copy is taken under the
    /// lock so callers can count and index it while the server keeps adding.
    /// </summary>
    private List<Request> Calls(string path = "/")
    {
        lock (_calls) return _calls.Where(c => c.Path.StartsWith(path)).ToList();
    }

    private void Check(string what, bool ok, string detail)
    {
        // A failure is counted but does not stop the run, so the later checks still print.
        if (!ok) _fails++;
        GD.Print($"ADTEST {(ok ? "PASS" : "FAIL")}: {what} ({detail})");
    }

    /// <summary>
    /// processAlways keeps the timer running while the tree is paused.
    /// </summary>
    private async Task Seconds(float s) => await ToSignal(GetTree().CreateTimer(s, processAlways: true), SceneTreeTimer.SignalName.Timeout);

    /// <summary>
    /// Polls every 0.05 s until done or the time runs out; a timeout is not a failure on its own,
    /// the Check that follows decides.
    /// </summary>
    private async Task Until(Func<bool> done, float seconds)
    {
        double end = Godot.Time.GetTicksMsec() + seconds * 1000;
        while (!done() && Godot.Time.GetTicksMsec() < end) await Seconds(0.05f);
    }

    /// <summary>
    /// A mouse click at a screen position, reaching the UI and the world both: the
    /// fake cursor is how the test keeps edge-panning out of it.
    /// </summary>
    private async Task Click(Vector2 p)
    {
        // Set for the whole click and cleared at the end, so the camera does not pan while the
        // cursor stays near a screen edge.
        _g.FakeMouse = p;
        // Press and then release, each sent after a move to the same point, with a short wait
        // after each event so both UI and world handle it.
        foreach (bool down in new[] { true, false })
        {
            var move = new InputEventMouseMotion { Position = p, GlobalPosition = p };
            Input.ParseInputEvent(move);
            await Seconds(0.05f);
            // The mask holds the left button only while it is down, as a real release would show.
            var press = new InputEventMouseButton { Position = p, GlobalPosition = p, ButtonIndex = MouseButton.Left, Pressed = down, ButtonMask = down ? MouseButtonMask.Left : 0 };
            Input.ParseInputEvent(press);
            await Seconds(0.05f);
        }
        _g.FakeMouse = null;
    }

    private void Save(string path)
    {
        if (path.StartsWith("user://"))
            path = ProjectSettings.GlobalizePath(path);
        // Captures the whole viewport as currently drawn, UI included.
        GetViewport().GetTexture().GetImage().SavePng(path);
        GD.Print("Screenshot saved: " + path);
    }

    /// <summary>
    /// The first child, anywhere in the tree, that matches: question screens are
    /// nested several levels down, so they are searched for rather than walked to.
    /// </summary>
    private static T Find<T>(Godot.Node root, Func<T, bool> pred) where T : Godot.Node
    {
        // Depth first in child order, so the first match is the one closest to the start of the
        // tree.
        foreach (Godot.Node child in root.GetChildren())
        {
            // A node queued for deletion is skipped together with everything under it, so a dialog
            // that was just closed is not found again.
            if (child.IsQueuedForDeletion()) continue;
            if (child is T t && pred(t)) return t;
            if (Find<T>(child, pred) is { } found) return found;
        }
        return null;
    }
}
