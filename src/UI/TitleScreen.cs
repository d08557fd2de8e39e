/*
 * Shows the title menu over a live, non-interactive Game that renders the first field while the
 * camera slowly circles it. _Ready builds the whole control tree once and wires buttons to
 * SelectMap, the page switchers, and Main's start and load calls. SelectMap rewrites the field
 * texts and calls FitMenu. FitMenu arms a short countdown that _Process uses to resize the
 * description area for a few frames. Every frame, _Process also moves the background camera and
 * fades the guest quotes in and out. The load and licence pages share one panel with the main
 * page: they are rebuilt when opened and cleared by BackToMain.
 */
using System;
using System.Collections.Generic;
using CampingManager.Ads;
using CampingManager.Core;
using CampingManager.Sim;
using CampingManager.View;
using Godot;

namespace CampingManager.UI;

/// <summary>Animated background scene + splash menu.</summary>
public partial class TitleScreen : Control
{
    /// <summary>
    /// Created in _Ready and driven every frame by _Process, so _Process relies on _Ready having
    /// run first.
    /// </summary>
    Game _bg;
    /// <summary>
    /// Grows by 0.035 per second (about 2.1 after a minute) and feeds both the camera yaw and the
    /// distance wobble.
    /// </summary>
    float _orbit;
    Vector3 _orbitCenter;

    /// <summary>
    /// Read by the start buttons' lambdas at click time, so they always start the field that is
    /// currently selected.
    /// </summary>
    MapDef _selected;
    /// <summary>
    /// Pairs each toggle row with its map, so SelectMap can press exactly the matching row and
    /// release the rest.
    /// </summary>
    readonly List<(Button b, MapDef m)> _cards = new();
    Label _mapTitle, _mapDesc, _mapInfo, _quote;
    /// <summary>
    /// Runs from 0 up to 7 seconds per quote and drives the fade alpha in _Process.
    /// </summary>
    float _quoteTimer;
    int _quoteIdx;
    // margins of the menu column, top and bottom
    const float MenuTop = 22, MenuBottom = 18;
    VBoxContainer _left;             // the left column: title + panel
    VBoxContainer _mapText;          // what gets trimmed when there is not enough screen
    ScrollContainer _mapScroll;
    /// <summary>
    /// Counts the frames left in which _Process calls FitNow. FitMenu sets it to 3.
    /// </summary>
    int _fitFrames;
    VBoxContainer _mainPage, _loadPage, _licencePage;   // the menu swaps these in turn, same panel
    /// <summary>
    /// Stays null when no save existed while the screen was built, so Load has to check it before
    /// writing.
    /// </summary>
    Label? _error;

    //  ---- Build ----
    public override void _Ready()
    {
        Theme = Ui.Theme;
        SetAnchorsAndOffsetsPreset(LayoutPreset.FullRect);
        // The full-screen root lets clicks pass through, so only its child controls take input.
        MouseFilter = MouseFilterEnum.Ignore;

        // Starts on the same field the background shows.
        _selected = Maps.All[0];
        // tilted overview of the campsite, slow camera orbit
        _bg = new Game
        {
            Map = Maps.All[0],
            Seed = 77,
            Level = 1,
            PrewarmHours = 30,
            TargetHour = 17.6f, // evening light
            ShowUi = false,
            Interactive = false,
        };
        // W is read only after the node joins the tree. The null-forgiving operator assumes it is
        // set by then.
        AddChild(_bg);
        _orbitCenter = _bg.W!.Reception.Center + new Vector3(-6, 0, -26);

        // dim overlay
        var dim = new ColorRect
        {
            Color = new Color(0, 0, 0, 0.00f),
            MouseFilter = MouseFilterEnum.Ignore,
        };
        dim.SetAnchorsAndOffsetsPreset(LayoutPreset.FullRect);
        // subtle gradient from the left, behind the menu
        var gr = new Gradient();
        // Horizontal fade: 0.75 alpha at the left edge, 0.25 at 45% across, fully clear at the
        // right.
        gr.Offsets = new float[] { 0f, 0.45f, 1f };
        gr.Colors = new[] { new Color(0.05f, 0.08f, 0.05f, 0.75f), new Color(0.05f, 0.08f, 0.05f, 0.25f), new Color(0, 0, 0, 0) };
        // A 256x4 texture is enough because the colour varies only horizontally. Scale stretches
        // it over the whole screen.
        var vg = new TextureRect
        {
            Texture = new GradientTexture2D { Gradient = gr, FillFrom = new Vector2(0, 0.5f),
                FillTo = new Vector2(1, 0.5f), Width = 256, Height = 4 },
            ExpandMode = TextureRect.ExpandModeEnum.IgnoreSize,
            StretchMode = TextureRect.StretchModeEnum.Scale,
            MouseFilter = MouseFilterEnum.Ignore,
        };
        vg.SetAnchorsAndOffsetsPreset(LayoutPreset.FullRect);
        AddChild(vg);

        // left panel: title + map picker
        var left = Ui.VBox(10);
        left.SetAnchorsAndOffsetsPreset(LayoutPreset.LeftWide);
        left.OffsetLeft = 48;
        // These margins must match the ones FitNow subtracts, or the fitted description will
        // overflow or leave a gap.
        left.OffsetTop = MenuTop;
        left.OffsetBottom = -MenuBottom;
        left.CustomMinimumSize = new Vector2(500, 0);
        AddChild(left);

        // logo: two styled words
        var titleBox = Ui.HBox(16);
        var l1 = Ui.Label("TENT", 62, Ui.Paper, true);
        l1.AddThemeFontOverride("font", Ui.Title);
        l1.AddThemeConstantOverride("outline_size", 10);
        l1.AddThemeColorOverride("font_outline_color", new Color(0, 0, 0, 0.45f));
        titleBox.AddChild(l1);

        var l2 = Ui.Label("TYCOON", 62, Ui.Orange, true);
        l2.AddThemeFontOverride("font", Ui.Title);
        l2.AddThemeConstantOverride("outline_size", 10);
        l2.AddThemeColorOverride("font_outline_color", new Color(0, 0, 0, 0.45f));
        titleBox.AddChild(l2);
        left.AddChild(titleBox);

        var sub = Ui.Label(Loc.T("InTents and Purposes"), 30, new Color("ffd9a8"), true);
        sub.AddThemeFontOverride("font", Ui.Title);
        sub.AddThemeConstantOverride("outline_size", 8);
        sub.AddThemeColorOverride("font_outline_color", new Color(0, 0, 0, 0.5f));
        left.AddChild(sub);

        var tag = Ui.Label(Loc.T("Pitches, toilets and tremendous complaints. Also caravans, bungalows and a hotel. Still counts."),
            17, new Color("f2e8cf"), wrap: true);
        tag.AddThemeConstantOverride("outline_size", 6);
        tag.AddThemeColorOverride("font_outline_color", new Color(0, 0, 0, 0.5f));
        left.AddChild(tag);
        // Kept so FitNow can measure the column's total minimum height.
        _left = left;

        var panel = Ui.Panel(new Color(Ui.Paper, 0.95f), 14, 16, 10);
        panel.CustomMinimumSize = new Vector2(500, 0);
        left.AddChild(panel);
        // THE menu: three pages (main, load, licences) share one panel, so going back to them is one click within it
        var inner = Ui.VBox(0);
        panel.AddChild(inner);
        _loadPage = Ui.VBox(10);
        _loadPage.Visible = false;
        inner.AddChild(_loadPage);
        _licencePage = Ui.VBox(10);
        _licencePage.Visible = false;
        inner.AddChild(_licencePage);
        var menu = _mainPage = Ui.VBox(8);
        inner.AddChild(menu);

        // Continue / Load only when there is a save
        var latest = SaveGame.Latest();
        if (latest != null)
        {
            var row = Ui.HBox(8);
            // Loads the slot of the most recent save. The label goes into the tooltip, and the
            // camp name and day go onto the button.
            var cont = Ui.Button(Loc.F("Continue: {0}, day {1}", Loc.T(latest.Camp), latest.Day),
                () => Load(latest.Slot), 16, Loc.F("Load \"{0}\", your most recent save", latest.Label));
            cont.CustomMinimumSize = new Vector2(0, 44);
            cont.SizeFlagsHorizontal = SizeFlags.ExpandFill;
            row.AddChild(cont);
            var load = Ui.Button(Loc.T("Load..."), ShowLoad, 15, Loc.T("Pick a saved camp"));
            load.CustomMinimumSize = new Vector2(104, 44);
            row.AddChild(load);
            menu.AddChild(row);

            // Stays hidden until Load gets an error back.
            _error = Ui.Label("", 13, Ui.Bad, wrap: true);
            _error.Visible = false;
            menu.AddChild(_error);
            menu.AddChild(new HSeparator());
        }

        menu.AddChild(Ui.Label(Loc.T("CHOOSE YOUR FIELD"), 13, Ui.Orange, true));

        // each field as one clickable rounded row (no radio buttons en bloc)
        foreach (var m in Maps.All)
        {
            // The foreach variable is fresh on each pass, so every lambda selects its own map.
            var b = Ui.RowButton(Loc.T(m.CampName) + "   ·   " + Loc.T(m.Difficulty), () => SelectMap(m), 16);
            // Toggle mode lets the pressed style mark the selection. SelectMap sets the state
            // without firing signals.
            b.ToggleMode = true;
            b.AddThemeStyleboxOverride("pressed", Ui.Box(new Color("f1d9b5"), 6, 6, Ui.Orange, 2));
            b.AddThemeStyleboxOverride("hover_pressed", Ui.Box(new Color("f1d9b5"), 6, 6, Ui.Orange, 2));
            b.AddThemeFontOverride("font", Ui.Bold);
            menu.AddChild(b);
            _cards.Add((b, m));
        }

        menu.AddChild(new HSeparator());

        _mapTitle = Ui.Label("", 22, Ui.Forest, true);
        _mapTitle.AddThemeFontOverride("font", Ui.Title);
        menu.AddChild(_mapTitle);
        // the field description can run long: scrolls within itself, the buttons below stay reachable
        _mapScroll = new ScrollContainer { HorizontalScrollMode = ScrollContainer.ScrollMode.Disabled };
        _mapText = Ui.VBox(4);
        _mapText.SizeFlagsHorizontal = SizeFlags.ExpandFill;
        _mapScroll.AddChild(_mapText);
        menu.AddChild(_mapScroll);
        _mapDesc = Ui.Label("", 14, Ui.Ink, wrap: true);
        _mapText.AddChild(_mapDesc);
        _mapInfo = Ui.Label("", 13, Ui.InkSoft, wrap: true);
        _mapText.AddChild(_mapInfo);

        var row3 = Ui.HBox(8);
        // _selected is read when the button is clicked, not when it is built.
        var empty = Ui.Button(Loc.T("Start with an empty field"), () => Main.Instance!.StartGame(_selected),
            16, Loc.T("The classic way: just you, some grass and a reception hut."));
        empty.CustomMinimumSize = new Vector2(0, 46);
        empty.SizeFlagsHorizontal = SizeFlags.ExpandFill;
        row3.AddChild(empty);
        var demo = Ui.Button(Loc.T("Starter camp"), () => Main.Instance!.StartGame(_selected, 0, true),
            15, Loc.T("Start with a starter camp: a few roads, pitches and toilets are already there. Less money, more chaos."));
        demo.CustomMinimumSize = new Vector2(132, 46);
        row3.AddChild(demo);
        menu.AddChild(row3);

        // footer row: display + volume + quit
        var row2 = Ui.HBox(12);
        var disp = Ui.DisplayPicker(13);
        disp.SizeFlagsHorizontal = SizeFlags.ExpandFill;
        row2.AddChild(disp);
        var mas = Ui.VolumeSlider(VolumeKind.Master, "🔊", 14, 0);
        mas.CustomMinimumSize = new Vector2(104, 0);
        mas.TooltipText = Loc.T("Volume (the menu in the game has more)");
        row2.AddChild(mas);
        var quit = Ui.Button(Loc.T("Quit"), () => GetTree().Quit(), 14);
        quit.CustomMinimumSize = new Vector2(84, 0);
        row2.AddChild(quit);
        menu.AddChild(row2);

        // rotating quotes bottom right
        _quote = Ui.Label("", 16, new Color("f6efdd"), wrap: true);
        _quote.AddThemeConstantOverride("outline_size", 6);
        _quote.AddThemeColorOverride("font_outline_color", new Color(0, 0, 0, 0.6f));
        _quote.SetAnchorsAndOffsetsPreset(LayoutPreset.BottomRight);
        _quote.GrowHorizontal = GrowDirection.Begin;
        _quote.GrowVertical = GrowDirection.Begin;
        _quote.OffsetRight = -40;
        _quote.OffsetBottom = -54;
        _quote.CustomMinimumSize = new Vector2(520, 0);
        _quote.HorizontalAlignment = HorizontalAlignment.Right;
        AddChild(_quote);

        // language: small corner control top right
        var langBox = Ui.HBox(6);
        langBox.SetAnchorsAndOffsetsPreset(LayoutPreset.TopRight);
        langBox.GrowHorizontal = GrowDirection.Begin;
        langBox.OffsetRight = -24;
        langBox.OffsetTop = 20;
        var globe = Ui.Label("🌐", 20, Ui.Paper);
        globe.AddThemeConstantOverride("outline_size", 6);
        globe.AddThemeColorOverride("font_outline_color", new Color(0, 0, 0, 0.5f));
        langBox.AddChild(globe);
        var langs = Ui.LanguagePicker(15);
        langs.CustomMinimumSize = new Vector2(150, 36);
        langBox.AddChild(langs);
        AddChild(langBox);

        // bottom right corner: the disclaimer, always visible, plus small text links
        var foot = Ui.HBox(14);
        foot.SetAnchorsAndOffsetsPreset(LayoutPreset.BottomRight);
        foot.GrowHorizontal = GrowDirection.Begin;
        foot.GrowVertical = GrowDirection.Begin;
        foot.OffsetRight = -40;
        foot.OffsetBottom = -24;
        AddChild(foot);
        var disclaimer = Ui.Label(Loc.T("All guests, vehicles and brands are fictional, except on signs marked as ads. Any resemblance to your uncle is coincidental."),
            12, new Color(1, 1, 1, 0.7f), wrap: false);
        disclaimer.AddThemeConstantOverride("outline_size", 4);
        disclaimer.AddThemeColorOverride("font_outline_color", new Color(0, 0, 0, 0.6f));
        foot.AddChild(disclaimer);

        // Removes the button background for all four states so it reads as a plain text link. It
        // is appended after the disclaimer.
        void FootLink(string text, string tip, Action open)
        {
            var link = Ui.Button(text, open, 12, tip);
            foreach (var style in new[] { "normal", "hover", "pressed", "hover_pressed" })
                link.AddThemeStyleboxOverride(style, new StyleBoxEmpty());
            link.AddThemeColorOverride("font_color", new Color(1, 1, 1, 0.85f));
            link.AddThemeColorOverride("font_hover_color", Ui.Gold);
            link.AddThemeColorOverride("font_pressed_color", Ui.Gold);
            link.AddThemeConstantOverride("outline_size", 4);
            link.AddThemeColorOverride("font_outline_color", new Color(0, 0, 0, 0.6f));
            foot.AddChild(link);
        }

        // The ads choice link appears only when AdClient reports it is available.
        if (AdClient.Available)
            FootLink(Loc.T("Ads"), Loc.T("Choose between real and made-up ads on the signs in the game"), () => AdQuestion.Open(this, null));
        FootLink(Loc.T("Licences"), Loc.T("Copyright, the publisher's address, and the Godot and .NET licence notices"), () => ShowLicences(0));

        // The start quote depends on the clock. For example, 12345 ms % 9 gives 6, the UFO quote.
        _quoteIdx = (int)(Time.GetTicksMsec() % (ulong)Quotes.Length);
        _quote.Text = Loc.T(Quotes[_quoteIdx]);
        // Fills the field texts for the default map and schedules the first fit.
        SelectMap(_selected);
        // Any window resize refits the description area.
        Resized += FitMenu;

        // no recorded answer yet: the question comes BEFORE anything else
        if (AdClient.MustAsk)
            AdQuestion.Open(this, null);
    }

    /// <summary>
    /// Only arms the countdown, because minimum sizes may not be settled in the frame in which text
    /// or size changed.
    /// </summary>
    void FitMenu()
    {
        _fitFrames = 3;
    }

    /// <summary>The field description gets only as much room as the window has left over.
    /// Measured again over a few frames after a change, once the layout has settled.</summary>
    void FitNow()
    {
        // Guards against a call before _Ready has built the column.
        if (_left == null || _mapScroll == null) return;
        var want = _mapText.GetCombinedMinimumSize().Y;
        // The column's minimum includes the scroll area's current minimum, so subtracting it
        // leaves the height of everything else.
        var fixedH = _left.GetCombinedMinimumSize().Y - _mapScroll.CustomMinimumSize.Y;
        var room = Size.Y - MenuTop - MenuBottom - fixedH;
        // Worked example: Size.Y 900 with fixedH 700 gives room 160, and want 220 gives min 160,
        // so the result is 160. A negative room or a want below 40 still gives 40. The upper bound
        // max(40, want) keeps the clamp range valid.
        var target = Mathf.Ceil(Math.Clamp(Mathf.Min(want, room), 40, Mathf.Max(40, want)));
        // Skips reassigning when the height is within half a pixel, which avoids needless
        // relayouts.
        if (Math.Abs(_mapScroll.CustomMinimumSize.Y - target) > 0.5f)
            _mapScroll.CustomMinimumSize = new Vector2(0, target);
    }

    void Load(string slot)
    {
        // LoadGame returns an error text, or null on success.
        var err = Main.Instance!.LoadGame(slot);
        if (err != null && _error != null) { _error.Text = err; _error.Visible = true; }
    }

    void ShowLoad()
    {
        // the saved camps are PAGE 2 of the same panel: the list used to stack up above this one, pushing the map list out of the window
        Ui.Clear(_loadPage);
        _loadPage.AddChild(Ui.Label(Loc.T("LOAD A SAVED CAMP"), 13, Ui.Orange, true));
        // The list's loader passes slots straight to Main and does not show errors in _error.
        _loadPage.AddChild(new SaveSlots(null, slot => Main.Instance!.LoadGame(slot), null, PageListHeight(420)));
        _loadPage.AddChild(Ui.Button(Loc.T("Back"), BackToMain, 15));
        _mainPage.Visible = false;
        _licencePage.Visible = false;
        _loadPage.Visible = true;
    }

    public void ShowLicences(int tab = 0)
    {
        // the notices page: another page of the same panel, one tab per notice
        Ui.Clear(_licencePage);
        _licencePage.AddChild(Ui.Label(Loc.T("LICENCES"), 13, Ui.Orange, true));
        // The notices box follows the window height, capped at 470.
        var text = new RichTextLabel { CustomMinimumSize = new Vector2(0, PageListHeight(470)), SelectionEnabled = true };
        text.AddThemeFontSizeOverride("normal_font_size", 13);
        text.AddThemeFontSizeOverride("bold_font_size", 13);
        var tabs = Ui.HBox(4);
        var buttons = new List<Button>();
        for (int t = 0; t < Licences.Tabs.Length; t++)
        {
            // Copies the loop counter because a for loop shares one variable. Without the copy,
            // every tab would call Show with Tabs.Length.
            int tt = t;
            var tb = Ui.Button(Loc.T(Licences.Tabs[t]), () => Show(tt), 14);
            tb.ToggleMode = true;
            tb.SizeFlagsHorizontal = SizeFlags.ExpandFill;
            tabs.AddChild(tb);
            buttons.Add(tb);
        }
        _licencePage.AddChild(tabs);
        _licencePage.AddChild(text);
        _licencePage.AddChild(Ui.Button(Loc.T("Back"), BackToMain, 15));
        // Fills the text for tab t and presses only that button without signals, so the tabs
        // behave like a radio group.
        void Show(int t)
        {
            Licences.Fill(text, t);
            for (int b = 0; b < buttons.Count; b++) buttons[b].SetPressedNoSignal(b == t);
        }
        Show(tab);
        _mainPage.Visible = false;
        _loadPage.Visible = false;
        _licencePage.Visible = true;
    }

    /// <summary>
    /// Window height minus 410, held between 160 and ideal. For example, 720 gives 310, 1080 gives
    /// 420 or 470, and 500 gives 160. Callers must pass an ideal of at least 160 for the clamp
    /// range to stay valid.
    /// </summary>
    float PageListHeight(float ideal) =>
        Math.Clamp(Size.Y - 410, 160, ideal);

    void BackToMain()
    {
        // same panel again, no rebuild: the screen you came back to is the one you left
        foreach (var p in new[] { _loadPage, _licencePage })
        {
            // Side pages are emptied and rebuilt on their next open. The main page is only hidden,
            // so its selection and scroll survive.
            p.Visible = false;
            Ui.Clear(p);
        }
        _mainPage.Visible = true;
    }

    // ----- map selection -----
    void SelectMap(MapDef m)
    {
        _selected = m;
        // Presses only the row whose map matches m.
        foreach (var (b, map) in _cards) b.SetPressedNoSignal(map == m);
        _mapTitle.Text = Loc.T(m.CampName);
        // The tagline is shown in quotes on its own line, above the description.
        _mapDesc.Text = $"\"{Loc.T(m.Tagline)}\"\n{Loc.T(m.Desc)}";
        var goals = new List<string>();
        foreach (var g in m.Goals) goals.Add(Loc.T(g.Text));
        // Each highlight is translated before joining. The goals are joined with a middle dot.
        _mapInfo.Text = Loc.F("Nearby: {0}", string.Join(", ", Array.ConvertAll(m.Highlights, Loc.T))) + "\n"
            + Loc.F("Starting cash: {0}", MathUtil.Money(m.StartMoney)) + "\n"
            + Loc.F("Goals: {0}", string.Join(" · ", goals));
        // The text length has changed, so the description area is refitted over the next frames.
        FitMenu();
    }

    // ----- per-frame camera + quotes -----
    static readonly string[] Quotes = {
        "\"Five stars. The toilets were cleaner than my house.\" - Doris, 71",
        "\"One star. A goose looked at me.\" - Kevin, 34, crypto",
        "\"Showers lasted eleven seconds. I have never felt so alive.\" - Marjorie, hiker",
        "\"My neighbour's caravan was nicer than mine. Two stars.\" - Clive, retired",
        "\"Lost my tent. Found a better one. Kept it.\" - Jazz, festival",
        "\"The gnome is watching. Four stars.\" - anonymous",
        "\"Saw a UFO. Or a lamp. Five stars either way.\" - Trevor, believer",
        "\"The karaoke never stops. NEVER.\" - Brenda, light sleeper",
        "\"Caught Gary. Released Gary. Gary will remember.\" - Bob, angler",
    };

    public override void _Process(double delta)
    {
        // Refits once per frame while the countdown lasts.
        if (_fitFrames > 0) { _fitFrames--; FitNow(); }
        float dt = (float)delta;
        _orbit += dt * 0.035f;
        // The pitch swings between 28 and 40 degrees as the sine moves between -1 and 1, completing
        // one cycle in about 256 seconds, 92 m out. snap is false, so the camera eases toward the new view.
        _bg.Cam.SetView(_orbitCenter,
            yaw: 0.35f + _orbit,
            pitchDeg: 34 + Mathf.Sin(_orbit * 0.7f) * 6,
            dist: 92, snap: false);

        _quoteTimer += dt;
        float a = 1f;
        // After 7 seconds the timer restarts and the next quote wraps around the list. The new
        // text then starts at alpha 0.
        if (_quoteTimer > 7f)
        {
            _quoteTimer = 0;
            _quoteIdx = (_quoteIdx + 1) % Quotes.Length;
            _quote.Text = Loc.T( Quotes[_quoteIdx] );
        }
        // Fades in over the first 0.5 seconds and out over the last 0.6 seconds. For example, at
        // 6.7 seconds alpha is 0.3 / 0.6 = 0.5.
        if (_quoteTimer < 0.5f) a = _quoteTimer / 0.5f;
        else if (_quoteTimer > 6.4f) a = (7f - _quoteTimer) / 0.6f;
        _quote.Modulate = new Color(1, 1, 1, a);
    }
}
