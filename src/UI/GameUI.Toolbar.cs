/*
 * Builds the playing screen's overlay controls and keeps them in step with the game's current tool
 * and build selection. Category buttons, tool buttons and build cards route clicks through
 * ToggleCategory, ToggleTool or _g.SetTool. OnToolChanged and SyncToolbar then copy the resulting
 * _category and _g.Tool back onto the pressed states without raising signals. Build cards are
 * recreated only when the category changes; RefreshBuildCards updates their text, lock state and
 * tint in place. The hint, ticker and pause menu are separate pieces: UpdateHint positions the
 * hint near the mouse, OnMessage and UpdateTicker add and age ticker cards, and ShowPause swaps
 * pause pages while saving and restoring game speed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Godot;
using CampingManager.Ads;
using CampingManager.Audio;
using CampingManager.Core;
using CampingManager.Sim;
using CampingManager.View;

namespace CampingManager.UI;

/// <summary>The playing screen's interface: bottom build toolbar, a build card grid per
/// category, a hover hint, a message ticker and the pause menu.</summary>
public sealed partial class GameUI : Control
{
    // ---- toolbar ---------------------------------------------------------------------

    private void BuildToolbar()
    {
        // Bottom centre, above the vitals strip, growing both ways as categories are added.
        var bar = Ui.Panel(new Color(Ui.Paper, 0.96f), 14, 8, 8); // the game's shared cream chrome
        // CenterBottom anchoring with GrowVertical Begin makes the bar's height extend upwards
        // from its bottom edge, and OffsetBottom -8 lifts it 8 px clear of the screen edge.
        bar.SetAnchorsAndOffsetsPreset(LayoutPreset.CenterBottom);
        bar.GrowHorizontal = GrowDirection.Both;
        bar.GrowVertical = GrowDirection.Begin;
        bar.OffsetBottom = -8;
        AddChild(bar);
        var row = Ui.HBox(4);
        bar.AddChild(row);

        foreach (string cat in BuildCatalog.Categories)
        {
            // c is the value captured by this button's click lambda and used as its key in
            // _catButtons.
            string c = cat;
            string label = Loc.T(c);
            // A category with no entry in CatIcons shows a bullet. Captions longer than ten
            // characters start at 96 px instead of 76, and ToolButton can widen either one further
            // to fit the measured text.
            var btn = ToolButton(CatIcons.GetValueOrDefault(c, "•"), label,
                 () => ToggleCategory(c), Loc.F("Build: {0}", label),
                 label.Length > 10 ? 96 : 76);
            _catButtons[c] = btn;
            row.AddChild(btn);
        }
        row.AddChild(new VSeparator { MouseFilter = MouseFilterEnum.Ignore });
        _bulldozeBtn = ToolButton("🚜", Loc.T("Bulldoze"), () => ToggleTool(Tool.Bulldoze),
            Loc.T("Demolish buildings, roads and trees (B)"));
        row.AddChild(_bulldozeBtn);
        _landBtn = ToolButton("🗺", Loc.T("Land"), () => ToggleTool(Tool.Land),
            Loc.T("Buy land and attraction access (L)"));
        row.AddChild(_landBtn);
        row.AddChild(new VSeparator { MouseFilter = MouseFilterEnum.Ignore });
        // The management windows, one icon button each.
        //                 icon  window   tooltip
        (string Icon, string Id, string Tip)[] winSegs =
        {
            ("💰", "finances", Loc.T("Finances, prices and loans")),
            ("⭐", "reviews", Loc.T("Pitch & Moan reviews")),
            ("👥", "guests", Loc.T("Guests")),
            ("🧹", "staff", Loc.T("Staff")),
            ("🔬", "science", Loc.T("Science and research")),
            ("⚖", "policies", Loc.T("House rules and advertising")),
            ("🏖", "attractions", Loc.T("Attractions nearby")),
            ("📋", "bookings", Loc.T("Offers and group bookings")),
            ("🎯", "goals", Loc.T("Goals and seasons")),
            ("🏅", "milestones", Loc.T("Milestones: targets that pay out")),
            ("📜", "messages", Loc.T("Message log")),
            ("❓", "help", Loc.T("How to play")),
        };
        // Window buttons pass a null label, so ToolButton gives them the larger 24-size glyph and
        // keeps the 46 px width unless that is too narrow.
        foreach (var (icon, id, tip) in winSegs)
        {
            string w = id;
            var b = ToolButton(icon, null, () => ToggleWindow(w), tip, 46);
            row.AddChild(b);
        }
    }

    /// <summary>
    /// Returns a toggle button with empty text whose content is a full-size VBox holding the icon
    /// and an optional caption. Width is the larger of the given width and the caption's bold
    /// size-12 width plus 14; for example, a caption measuring 90 px gives max(78, 104) = 104.
    /// </summary>
    private static Button ToolButton(string icon, string label, Action onClick, string tip,
        float width = 78)
    {
        var b = Ui.Button("", onClick, 13, tip);
        // Toggle mode lets SyncToolbar show the button as held down while its category or tool is
        // active.
        b.ToggleMode = true;
        // Wide enough for the caption plus the chrome around it, which StringSize
        // doesn't count.
        if (label != null) width = MathF.Max(width, MathF.Ceiling(Ui.Bold.GetStringSize(
            label, fontSize: 12).X) + 14);
        b.CustomMinimumSize = new Vector2(width, 56);
        var col = Ui.VBox(0);
        col.Alignment = BoxContainer.AlignmentMode.Center;
        // The column fills the whole button, so centre alignment places the icon and caption in
        // the middle of it.
        col.SetAnchorsAndOffsetsPreset(LayoutPreset.FullRect);
        // Icon-only buttons keep the bigger glyph.
        var iconLabel = Ui.Label(icon, label == null ? 24 : 21, Ui.Paper);
        iconLabel.HorizontalAlignment = HorizontalAlignment.Center;
        col.AddChild(iconLabel);
        if (label != null)
        {
            var caption = Ui.Label(label, 12, Ui.Paper, true);
            caption.HorizontalAlignment = HorizontalAlignment.Center;
            col.AddChild(caption);
        }
        b.AddChild(col);
        return b;
    }

    /// <summary>
    /// Clicking the open category closes it by setting null. Closing while the build tool is active
    /// drops back to Select. Opening while a tool other than Build is active (bulldoze, say) also
    /// switches to Select, while an active Build tool is left alone. The cards are rebuilt before
    /// the toolbar's pressed states are synced.
    /// </summary>
    private void ToggleCategory(string c)
    {
        _category = _category == c ? null : c;
        if (_category == null && _g.Tool == Tool.Build)
            _g.SetTool(Tool.Select);
        else if (_category != null && _g.Tool != Tool.Build)
            _g.SetTool(Tool.Select); // opening a panel doesn't start construction
        RebuildBuildCards();
        SyncToolbar();
    }

    /// <summary>
    /// The category is cleared first so the build panel hides. Clicking the tool that is already
    /// active returns to Select instead of reselecting it.
    /// </summary>
    private void ToggleTool(Tool t)
    {
        _category = null;
        RebuildBuildCards();
        _g.SetTool(_g.Tool == t ? Tool.Select : t);
    }

    /// <summary>Esc and new tools change the toolbar state under us; follow along.</summary>
    private void OnToolChanged()
    {
        // Bulldoze and Land close any open category. Build opens the category of the chosen
        // definition, so the panel shows the card being placed.
        if (_g.Tool == Tool.Bulldoze || _g.Tool == Tool.Land) _category = null;
        if (_g.Tool == Tool.Build && _g.BuildDef is { } d) _category = d.Category;
        RebuildBuildCards();
        SyncToolbar();
    }

    private void SyncToolbar()
    {
        // SetPressedNoSignal changes only the visual state, so syncing doesn't fire the buttons'
        // own handlers.
        foreach (var kv in _catButtons)
            kv.Value.SetPressedNoSignal(_category == kv.Key);
        _bulldozeBtn.SetPressedNoSignal(_g.Tool == Tool.Bulldoze);
        _landBtn.SetPressedNoSignal(_g.Tool == Tool.Land);
    }

    private void BuildBuildPanel()
    {
        _buildPanel = Ui.Panel(new Color(Ui.Paper, 0.97f), 14, 10, 8); // cream dock
        // Centred on the bottom edge, growing upwards and out to both sides.
        _buildPanel.SetAnchorsAndOffsetsPreset(LayoutPreset.CenterBottom);
        _buildPanel.GrowHorizontal = GrowDirection.Both;
        _buildPanel.GrowVertical = GrowDirection.Begin;
        // -86 raises the card dock above the toolbar's bottom strip.
        _buildPanel.OffsetBottom = -86;
        _buildPanel.Visible = false;
        AddChild(_buildPanel);

        // The flow container ignores the mouse so only the cards themselves take clicks.
        _cards = new HFlowContainer { MouseFilter = MouseFilterEnum.Ignore };
        _cards.AddThemeConstantOverride("h_separation", 6);
        _cards.AddThemeConstantOverride("v_separation", 6);
        _buildPanel.AddChild(_cards);
    }

    /// <summary>
    /// Visibility is updated on every call. The cards are recreated only when _category differs
    /// from _cardsFor, so repeat calls for the same category are cheap. A null category just
    /// empties the dock.
    /// </summary>
    private void RebuildBuildCards()
    {
        _buildPanel.Visible = _category != null;
        if (_cardsFor == _category) return;
        _cardsFor = _category;
        Ui.Clear(_cards);
        _cardList.Clear();
        if (_category == null) return;

        foreach (var d in BuildCatalog.All)
        {
            if (d.Category != _category) continue;
            var def = d;
            var btn = Ui.Button("", () =>
            {
                // Clicking the card that is already being built returns to Select. Any other click
                // starts building this definition. ReferenceEquals compares definition instances,
                // not names.
                if (_g.Tool == Tool.Build && ReferenceEquals(_g.BuildDef, def))
                    _g.SetTool(Tool.Select);
                else _g.SetTool(Tool.Build, def);
            }, 13);
            btn.ToggleMode = true;
            btn.CustomMinimumSize = new Vector2(124, 64);
            btn.AutowrapMode = TextServer.AutowrapMode.Off;
            btn.TooltipText = CardTooltip(def);
            _cards.AddChild(btn);
            _cardList.Add((btn, def));
        }
        // Width fits a comfortable cards-per-row count; heights take what the wrap gives.
        int perRow = Math.Max(1, Math.Min(_cardList.Count,
            (int)((GetViewportRect().Size.X - 80) / 130f)));
        _cards.CustomMinimumSize = new Vector2(perRow * 130f - 6, 0);
        RefreshBuildCards();
    }

    /// <summary>What a card costs: the per-tile surface price for roads and paths, the
    /// flat price for everything else.</summary>
    private int CardCost(BuildDef d) => d.Kind switch
    {
        BuildKind.Road => W.SurfaceCost(Surface.Road),
        BuildKind.Path => W.SurfaceCost(Surface.Path),
        _ => d.Cost,
    };

    /// <summary>
    /// Builds a multi-line tooltip from the name, cost and description, and then adds a line for
    /// each field that applies: upkeep, the live charge from the economy, accepted party types,
    /// opening hours, the road requirement and drag placement.
    /// </summary>
    private string CardTooltip(BuildDef d)
    {
        var sb = new System.Text.StringBuilder();
        sb.Append(Loc.T(d.Name)).Append("  -  ").Append(MathUtil.Money(CardCost(d))).Append('\n')
          .Append(Loc.T(d.Desc));
        if (d.Upkeep > 0) sb.Append('\n').Append(Loc.F("Upkeep {0}/day", MathUtil.Money(d.Upkeep)));
        if (d.Price > 0f)
            sb.Append('\n').Append(Loc.F("Charges {0} {1}", MathUtil.Money(W.Eco.PriceOf(d.Kind)),
                Loc.T(d.PriceLabel)));
        if (d.Units.Count > 0)
            sb.Append('\n').Append(Loc.F("Sleeps: {0}", string.Join(", ",
                Array.ConvertAll(d.Accepts, a => Loc.T(Party.AccName(a))))));
        // Hours appear only when they differ from the round-the-clock 0 to 24. Close % 24 prints
        // 24 as 00, so Open 8, Close 24 shows as 08:00-00:00.
        if (d.Open != 0 || d.Close != 24)
            sb.Append('\n').Append(Loc.F("Open {0:00}:00-{1:00}:00", d.Open, d.Close % 24));
        if (d.NeedsRoad) sb.Append('\n').Append(Loc.T("Must face a camp road (arrow side)."));
        if (d.Draggable || d.IsSurface) sb.Append('\n').Append(Loc.T("Click and drag to draw."));
        return sb.ToString();
    }

    /// <summary>
    /// Updates the existing cards in place from the world's unlock state, prices and the current
    /// tool, and needs the _cardList built by RebuildBuildCards.
    /// </summary>
    private void RefreshBuildCards()
    {
        foreach (var (btn, d) in _cardList)
        {
            bool unlocked = W.IsUnlocked(d, out string lockReason);
            // Surfacing builds per tile and says so on the card; everything else keeps its
            // flat price tag.
            string priceTag = d.IsSurface
                ? Loc.F("{0}/tile", MathUtil.Money(CardCost(d)))
                : MathUtil.Money(d.Cost);
            string label = unlocked ? Loc.T(d.Name) + "\n" + priceTag : Loc.T(d.Name) + "\n🔒 " + Loc.T(lockReason);
            // The text is assigned only when it changes, to avoid relayout on every refresh.
            if (btn.Text != label) btn.Text = label;
            btn.Disabled = !unlocked;
            btn.SetPressedNoSignal(_g.Tool == Tool.Build && ReferenceEquals(_g.BuildDef, d));
            // Unlocked cards the economy can't pay d.Cost for get a red tint. Locked cards stay
            // white and are already disabled.
            btn.Modulate = unlocked && !W.Eco.CanAfford(d.Cost)
                ? new Color(1f, 0.75f, 0.75f) : Colors.White;
        }
    }

    // ---- hover hint ------------------------------------------------------------------

    private void BuildHint()
    {
        _hintPanel = Ui.Panel(new Color(0.12f, 0.1f, 0.08f, 0.88f), 6, 7, 0); // dark chip: a warm tooltip, not a dialog
        _hintPanel.MouseFilter = MouseFilterEnum.Ignore;
        _hintLabel = Ui.Label("", 14, Ui.Paper);
        _hintPanel.AddChild(_hintLabel);
        _hintPanel.Visible = false;
        AddChild(_hintPanel);
    }

    /// <summary>
    /// Shows the hint only when there is text and either a fake mouse is active or the real mouse
    /// is not over a GUI control. The panel's minimum size must be measured after the text is set,
    /// because it decides the offsets and clamping.
    /// </summary>
    private void UpdateHint()
    {
        string text = _g.Hint;
        bool show = !string.IsNullOrEmpty(text)
                    && (_g.FakeMouse != null || GetViewport().GuiGetHoveredControl() == null);
        _hintPanel.Visible = show;
        if (!show) return;
        if (_hintLabel.Text != text) _hintLabel.Text = text;
        // The colour is reapplied on each call, so it follows HintBad when the text is unchanged.
        _hintLabel.AddThemeColorOverride("font_color",
            _g.HintBad ? new Color("ff8a7a") : new Color("c9f5c4"));
        Vector2 size = _hintPanel.GetCombinedMinimumSize();
        // The default offset is 20 px right and 22 px below the cursor. It flips to the left when
        // HintAvoid.X is past 0.75 and above the cursor when HintAvoid.Y is past 0.6, using the
        // panel size so the far edge sits near the cursor.
        Vector2 pos = _g.MouseScreen + new Vector2(
            _g.HintAvoid.X > 0.75f ? -20 - size.X : 20,
            _g.HintAvoid.Y > 0.6f ? -12 - size.Y : 22);
        Vector2 vp = GetViewportRect().Size;
        // With a 1280 px viewport and a 300 px hint, x is held to 8..972. The Max keeps the upper
        // bound at least 8 when the hint is wider than the screen.
        pos.X = Math.Clamp(pos.X, 8, Math.Max(8, vp.X - 8 - size.X));
        // A hint that would run off the bottom moves up by its own height plus 40 px.
        if (pos.Y + size.Y > vp.Y - 8) pos.Y -= size.Y + 40;
        _hintPanel.Position = pos;
        _hintPanel.Size = size;
    }

    // ---- message ticker --------------------------------------------------------------

    private static Color KindColor(MsgKind k) => k switch
    {
        MsgKind.Good => Ui.Good,
        MsgKind.Bad => Ui.Bad,
        MsgKind.Money => Ui.Gold,
        MsgKind.Funny => Ui.Orange,
        MsgKind.Review => new Color("8a5bb5"),
        _ => Ui.Sky,
    };

    /// <summary>
    /// The ticker is a 360 px column anchored top right that grows leftwards, its left offset
    /// matching the width plus the 12 px margin.
    /// </summary>
    private void BuildTicker()
    {
        _ticker = Ui.VBox(6);
        _ticker.SetAnchorsAndOffsetsPreset(LayoutPreset.TopRight);
        _ticker.GrowHorizontal = GrowDirection.Begin;
        _ticker.OffsetTop = 92;
        _ticker.OffsetRight = -12;
        _ticker.OffsetLeft = -372;
        _ticker.CustomMinimumSize = new Vector2(360, 0);
        AddChild(_ticker);
        // Keep the last few across a reload.
        for (int i = Math.Max(0, W.Messages.Count - 3); i < W.Messages.Count; i++) OnMessage(W.Messages[i]);
    }

    /// <summary>
    /// Adds one card with age 0 to the ticker and to _tickerItems. Only messages with a Focus or a
    /// Subject get a click handler, which passes the message to FocusMessage.
    /// </summary>
    private void OnMessage(Message m)
    {
        // A click on the card jumps to what the message is about.
        var card = new PanelContainer { MouseDefaultCursorShape =
            m.Focus.HasValue ? CursorShape.PointingHand : CursorShape.Arrow };
        var style = Ui.Box(new Color(Ui.Paper, 0.95f), 8, 9);
        style.BorderColor = KindColor(m.Kind); // the message kind's colour on the left edge
        style.BorderWidthLeft = 5;
        card.AddThemeStyleboxOverride("panel", style);
        var text = Ui.Label(Loc.T(m.Text), 13, Ui.Ink, false, true);
        card.AddChild(text);
        // Offers and bookings are clickable without a Focus point because they open the bookings
        // window.
        if (m.Subject is Offer or Booking) card.MouseDefaultCursorShape = CursorShape.PointingHand;
        if (m.Focus != null || m.Subject != null)
            card.GuiInput += e =>
            {
                if (e is InputEventMouseButton { Pressed: true, ButtonIndex: MouseButton.Left })
                    FocusMessage(m);
            };
        _ticker.AddChild(card);
        _tickerItems.Add((card, 0));
        // Only five cards are kept; the oldest, at the front of the list, is freed first.
        while (_tickerItems.Count > 5) { _tickerItems[0].Row.QueueFree(); _tickerItems.RemoveAt(0); }
    }

    /// <summary>
    /// Subject cases are tried in order. People are selected only while they are still in the
    /// world's lists, structures only while not removed, and a party only through a leader who is
    /// still present. A subject that matches no case falls through to the message's Focus point, if
    /// it has one.
    /// </summary>
    private void FocusMessage(Message m)
    {
        switch (m.Subject)
        {
            case Guest g when W.Guests.Contains(g):
                _g.Select(g);
                _g.FollowSelected();
                return;
            case StaffMember st when W.Staff.Contains(st):
                _g.Select(st);
                _g.FollowSelected();
                return;
            case Structure s when !s.Removed:
                _g.Select(s);
                _g.Focus(s.Center);
                return;
            case Feature f:
                _g.Select(f);
                _g.FollowSelected();
                return;
            case Party p when p.Members.Count > 0 && W.Guests.Contains(p.Leader):
                _g.Select(p.Leader);
                _g.FollowSelected();
                return;
            case Offer or Booking:
                OpenWindow("bookings");
                return;
        }
        if (m.Focus is Vector3 spot) _g.Focus(spot);
    }

    /// <summary>
    /// Walks the list backwards so RemoveAt doesn't skip the following entry. Each tuple is
    /// rewritten with the new age.
    /// </summary>
    private void UpdateTicker(float dt)
    {
        for (int i = _tickerItems.Count - 1; i >= 0; i--)
        {
            var (panel, age0) = _tickerItems[i];
            float age = age0 + dt;
            _tickerItems[i] = (panel, age);
            if (age > 14)
            {
                panel.QueueFree();
                _tickerItems.RemoveAt(i);
            }
            else
                panel.Modulate = new Color(1, 1, 1, age < 0.25f ? age / 0.25f
                    : age > 12.5f ? (14 - age) / 1.5f : 1);
        }
    }

    // ---- pause -----------------------------------------------------------------------

    private void BuildPauseMenu()
    {
        // A dim over the whole screen with the menu card centred on it.
        _pause = new ColorRect { Color = new Color(0.05f, 0.06f, 0.05f, 0.55f), Visible = false };
        _pause.SetAnchorsAndOffsetsPreset(LayoutPreset.FullRect);
        AddChild(_pause);
        var center = new CenterContainer { MouseFilter = MouseFilterEnum.Ignore };
        center.SetAnchorsAndOffsetsPreset(LayoutPreset.FullRect);
        _pause.AddChild(center);
        var panel = Ui.Panel(default, 14, 22, 12);
        center.AddChild(panel);
        var stack = Ui.VBox(0);
        panel.AddChild(stack);

        // The main card and this alternate page share one stack, and only one is visible at a
        // time. This page stays empty and hidden until ShowSlots fills it.
        _pausePage = Ui.VBox(10);
        _pausePage.CustomMinimumSize = new Vector2(600, 0);
        _pausePage.Visible = false;
        stack.AddChild(_pausePage);
        var page = _pauseMain = Ui.VBox(10);
        // A fixed minimum width for the main card.
        page.CustomMinimumSize = new Vector2(340, 0);
        stack.AddChild(page);
        page.AddChild(Ui.Heading(Loc.T("Paused"), 28));
        page.AddChild(Ui.Label(Loc.T("The guests have frozen mid-sandwich."), 14, Ui.InkSoft, false, true));
        page.AddChild(Ui.Spacer(0, 6));
        page.AddChild(Ui.Button(Loc.T("Back to the camp"), () => ShowPause(false), 17));
        // Save and load buttons are added only if saving is enabled when the menu is built.
        if (_g.SaveEnabled)
        {
            page.AddChild(Ui.Button(Loc.T("Save game"), () => ShowSlots(true), 17, Loc.T("Save the camp (F5 quicksaves)")));
            page.AddChild(Ui.Button(Loc.T("Load game"), () => ShowSlots(false), 17, Loc.T("Load a saved camp (F9 loads the quicksave)")));
        }
        // The pause closes first, restoring the game speed, and then the help window opens.
        page.AddChild(Ui.Button(Loc.T("How to play"), () => { ShowPause(false); OpenWindow("help"); }, 17));
        // The display picker, shared through Ui.DisplayPicker.
        page.AddChild(Ui.Label(Loc.T("DISPLAY  ·  F11"), 12, Ui.Orange, true));
        page.AddChild(Ui.DisplayPicker(14));
        // The language picker, shared through Ui.LanguagePicker.
        page.AddChild(Ui.Label(Loc.T("LANGUAGE"), 12, Ui.Orange, true));
        page.AddChild(Ui.LanguagePicker(14));
        // The sound levels.
        page.AddChild(Ui.Label(Loc.T("SOUND"), 12, Ui.Orange, true));
        page.AddChild(Ui.VolumeSlider(VolumeKind.Master, Loc.T("Volume"), fontSize: 14,
            width: 84));
        page.AddChild(Ui.VolumeSlider(VolumeKind.Ambience, Loc.T("Ambience"), fontSize: 14,
            width: 84));
        page.AddChild(Ui.VolumeSlider(VolumeKind.Interface, Loc.T("Interface"), fontSize: 14,
            width: 84));
        // Only where the sign service is available.
        if (AdClient.Available)
        {
            page.AddChild(Ui.Label(Loc.T("SIGNS IN THE GAME"), 12, Ui.Orange, true));
            page.AddChild(Ui.AdPicker(() => AdQuestion.Open(this), fontSize: 14));
        }
        page.AddChild(Ui.Button(Loc.T("Main menu"), () => Main.Instance.ShowTitle(), 17));
        page.AddChild(Ui.Button(Loc.T("Quit to desktop"), () => GetTree().Quit(), 17));
    }

    /// <summary>The save/load slot list on the pause card, with a Back button to the
    /// main card.</summary>
    private void ShowSlots(bool saving)
    {
        // The page is cleared first so switching between save and load never stacks two slot
        // lists.
        Ui.Clear(_pausePage);
        _pausePage.AddChild(Ui.Heading(saving ? Loc.T("Save game") : Loc.T("Load game"), 28));
        _pausePage.AddChild(Ui.Label(saving
            ? Loc.T("Everything is kept: the land, every building, the money and every guest with their opinions. Cars still on the road arrive again after loading.")
            : Loc.T("Loading replaces the camp you're playing. Anything since your last save is lost."),
            14, Ui.InkSoft, false, true));
        // Exactly one callback is non-null, which sets SaveSlots to save or load mode. The
        // suggested name combines the camp name and the current day.
        var slots = new SaveSlots(
            saving ? (Func<string, string>)(slot => _g.SaveTo(slot)) : null,
            // Load within this process.
            saving ? null : slot => Main.Instance.LoadGame(slot),
            Loc.F("{0} - day {1}", Loc.T(W.Map.CampName), W.Clock.Day),
            listHeight: 330);
        _pausePage.AddChild(slots);
        _pausePage.AddChild(Ui.Button(Loc.T("Back"), ShowPauseMain, 16));
        _pauseMain.Visible = false;
        _pausePage.Visible = true;
        // The name field is focused deferred, once the newly added list is in the scene tree.
        if (saving) slots.CallDeferred(SaveSlots.MethodName.FocusName);
    }

    private void ShowPauseMain()
    {
        _pausePage.Visible = false;
        Ui.Clear(_pausePage);
        _pauseMain.Visible = true;
    }

    /// <summary>
    /// Returns early when the menu is already in the requested state, so the sound plays and the
    /// speed is saved only on a real change. Pausing at speed 3 stores 3 and sets 0, and resuming
    /// restores 3. A stored speed of 0 resumes at 1.
    /// </summary>
    public void ShowPause(bool on)
    {
        if (on == _pause.Visible) return;
        _pause.Visible = on;
        Sfx.Play(on ? Snd.Pause : Snd.Unpause);
        // Reopening always shows the main card and discards any slot page left from before.
        ShowPauseMain(); // always reopen on the main card
        if (on) { _speedBeforePause = _g.Speed; _g.Speed = 0; }
        else _g.Speed = Math.Max(1, _speedBeforePause);
    }
}
