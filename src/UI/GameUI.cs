/*
 * Builds the in-game interface once in _Ready, hooks it to the game's and world's events, and then
 * keeps it current from _Process. Every quarter second the sets of bound texts and actions (top
 * bar, inspector, window, offers) are rerun, and the goal and ad checks run; every frame the hint,
 * ticker and panel fitting run. FitPanels and BottomClear keep the inspector, offers and open
 * window above the build panel, remembering the last band heights so side panels are only moved
 * when those change. The ad popup is a separate full-screen layer that ShowAd builds and CloseAd
 * frees, and CheckAd closes it once its slot shows a different ad. Covers lets other code ask
 * whether a screen point falls on this interface.
 */
using System;
using System.Collections.Generic;
using CampingManager.Ads;
using CampingManager.Audio;
using CampingManager.Core;
using CampingManager.Sim;
using CampingManager.View;
using Godot;

namespace CampingManager.UI;

/// <summary>The in-game user interface: a top bar (cash, clock, weather, reviews,
/// speed), a bottom build bar, a message ticker, an inspector for selected things,
/// offers, floating windows (guests, reviews, science), and the pause menu.</summary>
public sealed partial class GameUI : Control
{
    // Ad popup, built in code: compact and dismissable.
    private Control? _adPanel;
    /// <summary>
    /// The slot the open popup was built from; CheckAd compares its current ad with _adOpen.
    /// </summary>
    private AdSlot? _adSlot;
    /// <summary>
    /// The ad that was in the slot when the popup opened.
    /// </summary>
    private Ad? _adOpen;

    private readonly Game _g;
    /// <summary>
    /// Seconds left until the next quarter-second refresh; it starts at zero, so the first frame
    /// refreshes at once.
    /// </summary>
    private float _tick;
    /// <summary>
    /// When set before _Ready, the interface opens straight into the pause menu and finished goals
    /// are treated as already announced.
    /// </summary>
    public bool Rebuilt;

    /// <summary>
    /// Any popup already open is closed first, so at most one exists; if the slot holds no ad, the
    /// method stops there with nothing shown.
    /// </summary>
    public void ShowAd(AdSlot slot)
    {
        CloseAd();
        Ad? ad = slot.Ad;
        if (ad == null) return;
        Sfx.Play(Snd.UiOpen);
        // The full-screen layer ignores the mouse, so only the card inside it blocks clicks, and
        // Covers counts the card but not the empty space around it.
        var layer = new CenterContainer { MouseFilter = MouseFilterEnum.Ignore };
        layer.SetAnchorsAndOffsetsPreset(LayoutPreset.FullRect);
        AddChild(layer);
        _adPanel = layer;
        _adSlot = slot;
        _adOpen = ad;
        PanelContainer card = Ui.Panel(radius: 14, pad: 18);
        layer.AddChild(card);
        var body = Ui.VBox(8);
        body.CustomMinimumSize = new Vector2(460, 0);
        card.AddChild(body);
        var head = Ui.HBox(6);
        Label title = Ui.Heading(Loc.T("This sign is a real ad"), 22);
        title.SizeFlagsHorizontal = SizeFlags.ExpandFill;
        head.AddChild(title);
        Button x = Ui.Button("✕", CloseAd, 14, Loc.T("Close"));
        x.CustomMinimumSize = new Vector2(34, 34);
        head.AddChild(x);
        body.AddChild(head);
        // The ad view is sized from this control's current size, for example 1080 by 390 on a 1280
        // by 720 screen.
        body.AddChild(new AdView(slot, new Vector2(Size.X - 200, Size.Y - 330)));
        if (ad.Alt != "") body.AddChild(Centered(Ui.Label(ad.Alt, 14, Ui.Ink, false)));
        body.AddChild(
            Centered(
                Ui.Label(Loc.T("It isn't part of the game. The buttons open your browser."),
                    13, Ui.InkSoft, false)));
        var row = Ui.HBox(8);
        // A button is added only when its address is present, so the row may end up empty and is
        // then left out.
        void Link(string text, string? url, Action open)
        {
            if (url == null) return;
            Button b = Ui.Button(text, open, 15);
            b.SizeFlagsHorizontal = SizeFlags.ExpandFill;
            row.AddChild(b);
        }
        Link(Loc.T("Visit the advertiser"), ad.Click, slot.Open);
        Link(Loc.T("About this ad"), ad.Info, slot.OpenInfo);
        if (row.GetChildCount() > 0) body.AddChild(row);
    }

    /// <summary>
    /// Wraps by word at 440 wide, inside the body's 460 minimum, so long ad text grows downward
    /// rather than widening the card.
    /// </summary>
    private static Label Centered(Label l)
    {
        l.HorizontalAlignment = HorizontalAlignment.Center;
        l.AutowrapMode = TextServer.AutowrapMode.WordSmart;
        l.CustomMinimumSize = new Vector2(440, 0);
        return l;
    }

    /// <summary>
    /// Does nothing when no popup is open. QueueFree removes the layer at the end of the frame, and
    /// clearing _adPanel at once makes CheckAd and later calls stop treating it as open. _adSlot
    /// and _adOpen are kept but only read while a panel exists.
    /// </summary>
    private void CloseAd()
    {
        if (_adPanel == null) return;
        Sfx.Play(Snd.UiClose);
        _adPanel.QueueFree();
        _adPanel = null;
    }

    /// <summary>
    /// Called on each quarter-second tick from _Process.
    /// </summary>
    private void CheckAd()
    {
        if (_adPanel == null) return;
        // The slot's ad changed: the popup goes with it.
        if (_adSlot!.Ad != _adOpen) CloseAd();
    }

    /// <summary>True when a visible control that takes the mouse lies under p.</summary>
    public bool Covers(Vector2 p) => Covers(this, p);

    /// <summary>
    /// Depth-first over the tree: a hidden control skips its whole subtree, and a control that
    /// ignores the mouse is no hit itself while its children are still checked. Rectangles are
    /// global, so p must be in screen coordinates.
    /// </summary>
    private static bool Covers(Node n, Vector2 p)
    {
        foreach (Node child in n.GetChildren())
        {
            if (child is not Control c || !c.Visible) continue;
            if (c.MouseFilter != MouseFilterEnum.Ignore && c.GetGlobalRect().HasPoint(p)) return true;
            if (Covers(c, p)) return true;
        }
        return false;
    }

    /// <summary>
    /// Below 920 pixels wide the card gets no ad. Otherwise a new report slot is asked for an ad
    /// and shown at the fixed report size.
    /// </summary>
    private void AddReportAd(HBoxContainer card)
    {
        // Only when the screen is wide enough.
        if (Size.X < 920) return;
        var slot = new AdSlot(AdPlace.Report);
        slot.Want();
        card.AddChild(new AdView(slot, AdClient.SizeOf(AdPlace.Report)));
    }
    private World W => _g.W;

    /// <summary>
    /// Bindings for the top bar; the inspector, window and offers keep their own sets so each can
    /// be cleared separately.
    /// </summary>
    private readonly Binds _binds = new();
    /// <summary>
    /// Starting at -1 forces the first FitPanels to fit both sides, since BottomClear never returns
    /// less than 100.
    /// </summary>
    private float _fitLeft = -1, _fitRight = -1; // last cleared widths of the bottom bands

    // --- top bar ---------------------------------------------------------------
    private Label? _money;
    /// <summary>
    /// Money seen on the previous tick, used to colour a drop orange.
    /// </summary>
    private float _lastMoney;
    private Button? _bulldozeBtn, _landBtn;
    private readonly List<Button> _speedButtons = new();

    // --- build bar -------------------------------------------------------------
    private string? _category;
    private PanelContainer? _buildPanel;
    private HFlowContainer? _cards;
    private string? _cardsFor;
    private readonly Dictionary<string, Button> _catButtons = new();
    private readonly List<(Button Card, BuildDef Def)> _cardList = new();

    // --- hint banner -----------------------------------------------------------
    private PanelContainer? _hintPanel;
    private Label? _hintLabel;

    // --- ticker ----------------------------------------------------------------
    private VBoxContainer? _ticker;
    private readonly List<(Control Row, float Left)> _tickerItems = new();

    // --- pause -----------------------------------------------------------------
    private Control? _pause;
    private VBoxContainer? _pauseMain, _pausePage;
    private bool _goalsAnnounced;
    private int _speedBeforePause = 1;

    // --- inspector -------------------------------------------------------------
    private PanelContainer? _inspector;
    private VBoxContainer? _inspBody;
    private readonly Binds _inspBinds = new();
    private StaffMember? _stationing;

    // --- offers ----------------------------------------------------------------
    private VBoxContainer? _offers;
    private readonly Binds _offerBinds = new();
    private readonly HashSet<int> _foldedOffers = new();

    // --- windows ---------------------------------------------------------------
    private PanelContainer? _window;
    private string? _windowId;
    private VBoxContainer? _winBody;
    private ScrollContainer? _winScroll;
    /// <summary>
    /// Called with false on every tick while a window is open.
    /// </summary>
    private Action<bool>? _winRebuild;
    private readonly Binds _winBinds = new();

    public GameUI(Game g)
    {
        _g = g;
        Name = "GameUI";
    }

    /// <summary>
    /// The panels are built first and events hooked afterwards. The closing _binds.Run fills the
    /// top-bar texts before the first frame is drawn.
    /// </summary>
    public override void _Ready()
    {
        Theme = Ui.Theme;
        SetAnchorsAndOffsetsPreset(LayoutPreset.FullRect);
        MouseFilter = MouseFilterEnum.Ignore;
        BuildTopBar();
        BuildToolbar();
        BuildBuildPanel();
        BuildTicker();
        BuildOffers();
        BuildInspector();
        BuildWindowHost();
        BuildHint();
        BuildPauseMenu();
        _g.SelectionChanged += OnSelectionChanged;
        _g.ToolChanged += OnToolChanged;
        _g.SpeedChanged += RefreshSpeed;
        _g.MenuRequested += OpenPause;
        _g.Notice += Toast;
        W.MessagePosted += OnMessage;
        // Goals already complete when this interface is created are not announced again.
        _goalsAnnounced = W.GoalsComplete;
        if (Rebuilt)
        {
            _goalsAnnounced = true;
            ShowPause(true);
        }
        else if (_g.Preloaded != null)
        {
            // The welcome toast appears only for a preloaded game that is not being rebuilt.
            Toast(Loc.F("Welcome back to {0}! Day {1}, {2}.", Loc.T(W.Map.CampName),
                W.Clock.Day, W.Clock.TimeText), false);
        }
        RefreshSpeed();
        _binds.Run();
    }

    private void OpenPause() => ShowPause(true);

    /// <summary>
    /// Detaches the handlers so events raised after this interface leaves the tree no longer reach
    /// it.
    /// </summary>
    public override void _ExitTree()
    {
        _g.SelectionChanged -= OnSelectionChanged;
        _g.ToolChanged -= OnToolChanged;
        _g.SpeedChanged -= RefreshSpeed;
        _g.MenuRequested -= OpenPause;
        W.MessagePosted -= OnMessage;
        W.OffersChanged -= RebuildOffers;
        W.SeasonReported -= ShowSeasonReport;
        _g.Notice -= Toast;
    }

    /// <summary>
    /// Wraps a notice as a message stamped with the current day and hour, so it goes through the
    /// same path as world messages.
    /// </summary>
    private void Toast(string text, bool bad)
        => OnMessage(new Message { Text = text, Kind = bad ? MsgKind.Bad : MsgKind.Info,
            Day = W.Clock.Day, Hour = W.Clock.Hour });

    /// <summary>
    /// Bindings and checks run about four times a second, for example once every 15 frames at 60
    /// fps. The hint, ticker and panel fit run every frame because they animate or follow layout.
    /// </summary>
    public override void _Process(double delta)
    {
        var dt = (float)delta;
        _tick -= dt;
        if (_tick <= 0)
        {
            _tick = 0.25f;
            _binds.Run();
            _inspBinds.Run();
            _winBinds.Run();
            _offerBinds.Run();
            RefreshBuildCards();
            _winRebuild?.Invoke(false);
            CheckGoals();
            CheckAd();
        }
        UpdateHint();
        UpdateTicker(dt);
        FitPanels();
    }

    /// How tall the bottom bands are on screen over the given horizontal span.
    private float BottomClear(float x0, float x1)
    {
        // At least 100 pixels are kept clear. When the visible build panel overlaps the span
        // horizontally, the clearance becomes its distance from the bottom plus 8, for example 720
        // - 560 + 8 = 168.
        var clear = 100f;
        if (_buildPanel != null && _buildPanel.Visible
            && _buildPanel.Position.X < x1 && _buildPanel.Position.X + _buildPanel.Size.X > x0)
        {
            clear = MathF.Max(clear, Size.Y - _buildPanel.Position.Y + 8);
        }
        return clear;
    }

    /// <summary>Keeps the floating panels clear of the bottom band: the inspector on
    /// the left, the offers on the right, and the open window's scroll height and
    /// position. The side panels are refitted only when the band height changes
    /// (_fitLeft/_fitRight).</summary>
    private void FitPanels()
    {
        // The inspector occupies the left 420 pixels and the offers the right 390, so each side
        // measures only the band under it.
        var left = BottomClear(0, 420);
        if (left != _fitLeft) { _fitLeft = left; FitInspector(); }
        var right = BottomClear(Size.X - 390, Size.X);
        if (right != _fitRight)
        {
            _fitRight = right;
            // Both offsets get the same value, placing the offers column's anchor point just above
            // the band.
            _offers!.OffsetBottom = _offers.OffsetTop = -right;
        }
        // The open window's scroll area is fitted above the bottom band.
        if (_window == null || _winScroll == null || !GodotObject.IsInstanceValid(_winScroll)) return;
        var bottom = BottomClear(_window.Position.X, _window.Position.X + _window.Size.X);
        // overflow is the window's height beyond its scroll area. With a 720 screen, bottom 100
        // and overflow 120, target = 720 - 100 - 84 - 120 = 416, kept between 160 and 560.
        var overflow = _window.Size.Y - _winScroll.Size.Y;
        var target = MathF.Round(Math.Clamp(Size.Y - bottom - 84 - overflow, 160, 560));
        if (target != _winScroll.CustomMinimumSize.Y)
            _winScroll.CustomMinimumSize = new Vector2(620, target);
        // Centres the window between the 84-pixel top bar and the band, relative to screen centre:
        // (84 + 620) / 2 - 360 = -8.
        var top = MathF.Round((84 + Size.Y - bottom) / 2 - Size.Y / 2);
        if (top != _window.OffsetTop) _window.OffsetTop = _window.OffsetBottom = top;
    }

    // ----------------------------------------------------------------- top bar

    private static string WeatherIcon(Weather w) => w switch
    {
        Weather.Sunny => "☀",
        Weather.Rain => "🌧",
        Weather.Storm => "⛈",
        Weather.Heatwave => "🔥",
        Weather.Cloudy => "☁",
        _ => "",
    };

    private void BuildTopBar()
    {
        var bar = Ui.Panel(new Color(Ui.Paper, 0.96f), radius: 12, pad: 10);
        bar.SetAnchorsAndOffsetsPreset(LayoutPreset.TopWide);
        bar.OffsetLeft = 10;
        bar.OffsetRight = -10;
        bar.OffsetTop = 8;
        AddChild(bar);
        var row = Ui.HBox(16);
        bar.AddChild(row);

        var titleCol = Ui.VBox(0);
        titleCol.AddChild(Ui.Heading(Loc.T(W.Map.CampName), 19));
        var tagline = Ui.Label(Loc.T(W.Map.Tagline), 12, Ui.InkSoft, false);
        titleCol.AddChild(tagline);
        row.AddChild(titleCol);

        var moneyCol = Ui.VBox(0);
        _money = Ui.Label("", 22, Ui.Good, true);
        // Runs on every tick after the text binding, so the comparison is against the value one
        // quarter second earlier. For example, 1000 then 999.2 shows orange, while 999.7 stays
        // green.
        _binds.Text(_money, () => MathUtil.Money(W.Eco.Money));
        _binds.Add(() =>
        {
            // Red in debt, orange while the money drops.
            float m = W.Eco.Money;
            var c = m < 0 ? Ui.Bad : m < _lastMoney - 0.5f ? Ui.Orange : Ui.Good;
            _money.AddThemeColorOverride("font_color", c);
            _lastMoney = m;
        });
        moneyCol.AddChild(_money);
        moneyCol.AddChild(_binds.Text(Ui.Label("", 12, Ui.InkSoft, false),
            () => W.Eco.Loan > 0
                ? Loc.F("Loan {0}  ·  today {1}", MathUtil.Money(W.Eco.Loan), Signed(W.Eco.Today.Profit))
                : Loc.F("Debt-free!  ·  today {0}", Signed(W.Eco.Today.Profit))));
        row.AddChild(moneyCol);

        var timeCol = Ui.VBox(0);
        timeCol.AddChild(_binds.Text(Ui.Label("", 18, Ui.Ink, true), () => W.Clock.TimeText + "  " + Loc.T(W.Clock.DayName)));
        Label season, weather;
        // The time-lapse note takes precedence over the weekend note when warp is above 1.5.
        timeCol.AddChild(season = _binds.Text(Ui.Label("", 12, Ui.InkSoft, false),
            () => Loc.F("Day {0} · {1} {2} {3}/{4}", W.Clock.Day, W.SeasonIcon, Loc.T(W.SeasonName), W.SeasonDay, World.SeasonLength)
                + (_g.Warp > 1.5f ? "  ·  " + Loc.T("🌙 night time-lapse") : W.Clock.IsWeekend ? "  ·  " + Loc.T("weekend rush!") : "")));
        row.AddChild(timeCol);

        var weatherCol = Ui.VBox(0);
        weatherCol.AddChild(_binds.Text(Ui.Label("", 18, Ui.Ink, true), () => $"{WeatherIcon(W.Weather)} {W.Temperature:0}°C"));
        weatherCol.AddChild(weather = _binds.Text(Ui.Label("", 12, Ui.InkSoft, false), () => WeatherLine(W.Weather)));
        row.AddChild(weatherCol);

        row.AddChild(Ui.Spacer(expand: true));

        var ratingCol = Ui.VBox(0);
        var rating = Ui.Label("", 18, Ui.Gold, true);
        _binds.Text(rating, () => $"{Ui.Stars(W.Reviews.Rating)}  {W.Reviews.Rating:0.0}");
        ratingCol.AddChild(rating);
        ratingCol.AddChild(_binds.Text(Ui.Label("", 12, Ui.InkSoft, false),
            () => Loc.P(W.Reviews.Count, "Pitch & Moan · {0} review", "Pitch & Moan · {0} reviews")));
        row.AddChild(Wrap(ratingCol, () => ToggleWindow("reviews"), Loc.T("Open the reviews")));

        var guestCol = Ui.VBox(0);
        guestCol.AddChild(_binds.Text(Ui.Label("", 18, Ui.Ink, true), () => $"👥 {W.GuestsOnSite}"));
        var guestMood = Ui.Label("", 12, Ui.InkSoft, false);
        _binds.Text(guestMood, () => W.GuestsOnSite > 0
            ? Loc.F("{0} {1:0}% happy", Face(W.AverageHappiness), W.AverageHappiness) : Loc.T("nobody yet"));
        guestCol.AddChild(guestMood);
        row.AddChild(Wrap(guestCol, () => ToggleWindow("guests"), Loc.T("Open the guest list")));

        var sciCol = Ui.VBox(0);
        sciCol.AddChild(Ui.Label(Loc.T("🔬 Science"), 18, Ui.Ink, true));
        Label research;
        sciCol.AddChild(research = _binds.Text(Ui.Label("", 12, Ui.InkSoft, false), ResearchLine));
        row.AddChild(Wrap(sciCol, () => ToggleWindow("science"), Loc.T("Open the science window")));

        var speed = Ui.HBox(3);
        string[] icons = { "⏸", "▶", "▶▶", "▶▶▶", "▶▶▶▶" };
        string[] tips = { Loc.T("Pause (Space)"), Loc.T("Normal speed (1)"), Loc.T("Fast (2)"), Loc.T("Very fast (3)"), Loc.T("Fastest (4)") };
        // Each button's index is the speed it sets, and RefreshSpeed presses the button whose
        // index equals _g.Speed. idx is copied so each lambda keeps its own value.
        for (int i = 0; i < icons.Length; i++)
        {
            int idx = i;
            Button b = Ui.Button(icons[i], () => _g.Speed = idx, i == 4 ? 12 : 15, tips[i]);
            b.ToggleMode = true;
            // The fastest button gets a smaller font and a wider box to fit its four arrows.
            b.CustomMinimumSize = new Vector2(i == 4 ? 54 : 46, 36);
            speed.AddChild(b);
            _speedButtons.Add(b);
        }
        speed.SizeFlagsVertical = SizeFlags.ShrinkCenter;
        row.AddChild(speed);
        Button menu = Ui.Button("☰", () => ShowPause(true), 18, Loc.T("Menu (Esc)"));
        menu.CustomMinimumSize = new Vector2(44, 36);
        menu.SizeFlagsVertical = SizeFlags.ShrinkCenter;
        row.AddChild(menu);

        // The texts bring their real widths; and when those don't all fit, the
        // tagline gives way first, then the weather line, the science line and
        // the season line. The minimums are the measured widths, so no text is
        // ever shortened by hand and translations stay whole.
        List<Label> giveWay = new() { tagline, weather, research, season };
        foreach (var l in giveWay)
        {
            // Clipping with an ellipsis lets these labels be shrunk below their text width by
            // FitTopBar.
            l.ClipText = true;
            l.TextOverrunBehavior = TextServer.OverrunBehavior.TrimEllipsis;
        }
        // Refitted on each tick, since the texts change as the game runs.
        _binds.Add(() => FitTopBar(row, giveWay));
    }

    /// <summary>Sets what each label with room to give way may still claim: its
    /// real width, or — over the screen — down to what it takes beside its
    /// neighbours, label by label in the order given.</summary>
    private void FitTopBar(HBoxContainer row, List<Label> labels)
    {
        // total starts as the row's current minimum width; for each label its current floor is
        // swapped for the width its text needs, never below the widest sibling in its column. If
        // that is over the screen width minus margins, labels are cut in list order down to their
        // siblings' width. Example: total 1300 against allowed 1240, tagline wants 200 beside 150,
        // so it is cut by 50; the weather line is then cut by 10.
        int n = labels.Count;
        var want = new float[n];       // what the text needs
        var others = new float[n];     // what everything else in the cell takes
        var total = row.GetCombinedMinimumSize().X;
        for (int i = 0; i < n; i++)
        {
            Label l = labels[i];
            want[i] = MathF.Ceiling(l.GetThemeFont("font").GetStringSize(l.Text,
                HorizontalAlignment.Left, -1, l.GetThemeFontSize("font_size")).X) + 2;
            foreach (Node c in l.GetParent().GetChildren())
                if (!ReferenceEquals(c, l) && c is Control cc && cc.Visible)
                    others[i] = MathF.Max(others[i], cc.GetCombinedMinimumSize().X);
            total += MathF.Max(others[i], want[i]) - MathF.Max(others[i], l.CustomMinimumSize.X);
        }
        var allowed = Size.X - 40; // the bar's margins
        for (int i = 0; i < n && total > allowed; i++)
        {
            var cut = MathF.Min(total - allowed, MathF.Max(0, want[i] - others[i]));
            want[i] -= cut;
            total -= cut;
        }
        // Only widths changing by more than half a pixel are set, so an unchanged bar does not
        // relayout on every tick.
        for (int i = 0; i < n; i++)
            if (Math.Abs(labels[i].CustomMinimumSize.X - want[i]) > 0.5f)
                labels[i].CustomMinimumSize = new Vector2(want[i], 0);
    }

    /// <summary>A clickable wrapper for a top-bar column: the whole info part is
    /// the button.</summary>
    private static Control Wrap(Control inner, Action onClick, string tip)
    {
        // The flat button has no visible normal box and only a faint tint on hover or press, so
        // the column looks like plain text that can be clicked.
        var b = new Button { Flat = true, TooltipText = tip, FocusMode = FocusModeEnum.None,
            MouseDefaultCursorShape = CursorShape.PointingHand };
        b.AddThemeStyleboxOverride("normal", new StyleBoxEmpty());
        b.AddThemeStyleboxOverride("hover", Ui.Box(new Color(0, 0, 0, 0.05f), 8, 4, null, 0, 0));
        b.AddThemeStyleboxOverride("pressed", Ui.Box(new Color(0, 0, 0, 0.08f), 8, 4, null, 0, 0));
        b.Pressed += onClick;
        b.CustomMinimumSize = new Vector2(0, 0);
        // The wrapper takes its floor from the padded inner column, once when
        // ready and again whenever that column's own floor changes.
        var pad = new MarginContainer { MouseFilter = MouseFilterEnum.Ignore };
        pad.AddChild(inner);
        b.AddChild(pad);
        b.Ready += () => b.CustomMinimumSize = pad.GetCombinedMinimumSize();
        pad.MinimumSizeChanged += () => b.CustomMinimumSize = pad.GetCombinedMinimumSize();
        return b;
    }

    /// <summary>
    /// Zero counts as "+"; for example -3.5 gives "-" followed by the money text for 3.5.
    /// </summary>
    private static string Signed(float v) => (v >= 0 ? "+" : "-") + MathUtil.Money(MathF.Abs(v));

    /// <summary>
    /// Thresholds for happiness: 80 and above 😄, 65 🙂, 45 😐, 30 🙁, and below 30 😠. For example,
    /// 44.9 shows 🙁.
    /// </summary>
    public static string Face(float h) => h >= 80 ? "😄" : h >= 65 ? "🙂" : h >= 45 ? "😐" : h >= 30 ? "🙁" : "😠";

    private static string WeatherLine(Weather w) => w switch
    {
        Weather.Sunny => Loc.T("Sunny. Sunscreen sales up."),
        Weather.Rain => Loc.T("Rain. Tents are now aquariums."),
        Weather.Storm => Loc.T("Storm! Hold on to your gazebos."),
        Weather.Heatwave => Loc.T("Heatwave. The tarmac is soup."),
        Weather.Cloudy => Loc.T("Cloudy. Everyone's a meteorologist."),
        _ => "",
    };

    /// <summary>
    /// SetPressedNoSignal updates the toggle look without firing Pressed, which would set the speed
    /// again.
    /// </summary>
    private void RefreshSpeed()
    {
        for (int i = 0; i < _speedButtons.Count; i++)
            _speedButtons[i].SetPressedNoSignal(i == _g.Speed);
    }
}
