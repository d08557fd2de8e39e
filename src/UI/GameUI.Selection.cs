/*
 * Builds and runs the in-game panels entirely in code. Esc is routed through a fixed order of
 * claims: pause menu, then ad panel, then the open window. Each selection change empties the
 * inspector and rebuilds it with a type-specific panel (guest, staff, vehicle, structure or
 * feature). Rows register bindings in _inspBinds that read the selected object's values. A
 * staffer-stationing mode carries state across one selection change, and the goals message is
 * guarded by a flag so it appears only once.
 */
using System;
using System.Linq;
using Godot;
using CampingManager.Core;
using CampingManager.Content;
using CampingManager.Sim;
using CampingManager.View;

namespace CampingManager.UI;

/// <summary>
/// The whole in-game interface, from the selection panel down to the end screen. It's built in code,
/// like the rest of the UI, so there's nothing to keep in sync with a scene file.
/// </summary>
public sealed partial class GameUI : Control
{
    /// <summary>
    /// Checks run from the highest layer down, and each consumes Esc only when it acts on it.
    /// Inside the pause menu, Esc on a sub-page goes back to the main page and Esc on the main page
    /// closes the menu.
    /// </summary>
    public override void _UnhandledInput(InputEvent e)
    {
        if (_pause.Visible)
            if (e is InputEventKey ek && ek.Pressed && ek.Keycode == Key.Escape) { if (_pausePage.Visible) ShowPauseMain(); else ShowPause(false); GetViewport().SetInputAsHandled(); return; }
        // The ad panel ranks below the pause menu, so with both open the first Esc goes to the
        // pause menu.
        if (_adPanel != null)
            if (e is InputEventKey ak && ak.Pressed && ak.Keycode == Key.Escape) { CloseAd(); GetViewport().SetInputAsHandled(); return; }

        // Esc puts the open window away, unless a tool or a selection has first claim on it.
        if (_window != null)
            if (e is InputEventKey k && k.Pressed && k.Keycode == Key.Escape && _g.Tool == Tool.Select && _g.Selected == null) { CloseWindow(); GetViewport().SetInputAsHandled(); }
    }

    /// <summary>Call after anything that might change the score. It only ever says the words once.</summary>
    private void CheckGoals()
    {
        // The flag is set before any UI is built, so a second call while the message is up returns
        // at once.
        if (_goalsAnnounced || !W.GoalsComplete) return;
        _goalsAnnounced = true;

        // MouseFilter Ignore lets clicks around the centred panel reach the game. Only the panel
        // itself takes input.
        var c = new CenterContainer { MouseFilter = MouseFilterEnum.Ignore };
        c.SetAnchorsAndOffsetsPreset(LayoutPreset.FullRect);
        AddChild(c);
        var panel = Ui.Panel(null, 16, 24, 14);
        c.AddChild(panel);
        var inner = Ui.VBox(10);
        inner.CustomMinimumSize = new Vector2(440, 0);
        panel.AddChild(inner);
        inner.AddChild(Ui.Heading(Loc.T("🏆 All goals complete!"), 28, Ui.Orange));
        inner.AddChild(Ui.Label(Loc.F("{0} is officially a Proper Campsite™. The regional board of tourism has sent a fruit basket. It contains one (1) plum.", Loc.T(W.Map.CampName)), 15, Ui.Ink, false, true));
        inner.AddChild(Ui.Label(Loc.T("Keep playing - there's always a bigger hedge to plant."), 14, Ui.InkSoft, false, true));
        // Freeing the container removes the panel with it. The flag stays set, so the message
        // never comes back.
        inner.AddChild(Ui.Button(Loc.T("Marvellous"), () => c.QueueFree(), 17));
    }

    // --- the Tycoon-style inspector -----------------------------------------------------------

    private void BuildInspector()
    {
        // OffsetTop 92 must match the 92 that FitInspector subtracts from the viewport height, or
        // the panel will overrun its space.
        _inspector = Ui.Panel(new Color(Ui.Paper, 0.97f), 12, 14, 8);
        _inspector.SetAnchorsAndOffsetsPreset(LayoutPreset.TopLeft);
        _inspector.OffsetLeft = 10; _inspector.OffsetTop = 92;
        _inspector.Visible = false;
        AddChild(_inspector);
        var scroll = new ScrollContainer { HorizontalScrollMode = ScrollContainer.ScrollMode.Disabled, CustomMinimumSize = new Vector2(370, 0) };
        _inspector.AddChild(scroll);
        _inspBody = Ui.VBox(5);
        _inspBody.SizeFlagsHorizontal = SizeFlags.ExpandFill;
        scroll.AddChild(_inspBody);
        // The panel is refitted whenever its content's minimum height changes and whenever the
        // window is resized.
        _inspBody.MinimumSizeChanged += FitInspector;
        GetViewport().SizeChanged += FitInspector;
    }

    /// <summary>Sizes the scroll area to what it's holding now, so a short panel is short and a tall one scrolls.</summary>
    private void FitInspector()
    {
        // A viewport resize can fire after the inspector has been freed, so this guard skips the
        // refit then.
        if (!GodotObject.IsInstanceValid(_inspector)) return;
        // Caps the height at the space below the top offset and above the bottom bar, and never
        // lets it drop below 120. With an 800 px viewport and BottomClear returning 60, the cap is
        // 800 - 92 - 60 - 10 = 638.
        float max = MathF.Max(120f, GetViewportRect().Size.Y - 92f - BottomClear(0f, 420f) - 10f);
        // With a 300 px body, need is 304 and the panel is 304 tall. With a 900 px body it is
        // capped at 638 and the content scrolls.
        float need = _inspBody.GetCombinedMinimumSize().Y + 4f;
        ((ScrollContainer)_inspector.GetChild(0)).CustomMinimumSize = new Vector2(370, System.Math.Min(need, max));
        // Godot grows a control back to its minimum size, so setting zero shrinks the panel to
        // exactly the new minimum.
        _inspector.Size = Vector2.Zero; // accept the new min size; left/top anchors keep it where it was placed
    }

    /// <summary>
    /// Starts a pending post: the next thing selected decides whether the staffer is stationed.
    /// </summary>
    private void StartStationing(StaffMember s)
    {
        _stationing = s;
        // 34 m is written out here and again in the Stationed row, so the two texts must be
        // changed together.
        Toast(Loc.F("Click a building to station {0} there. They'll work within {1:0} m of it.", s.Name, 34f), false);
        // Clearing the selection keeps _stationing, because OnSelectionChanged only acts on a
        // pending post when something is selected.
        _g.Select(null);
    }

    private void OnSelectionChanged()
    {
        // Clicking a building while choosing a post sends the staffer there instead of inspecting it.
        // Clicking anything else gives up on the post.
        if (_stationing != null && _g.Selected != null)
        {
            // The pending post is used up by this click whatever was clicked. Clicking a guest
            // instead of a building cancels it.
            var who = _stationing; _stationing = null;
            // The staffer may have been fired since the post was started, so they are only
            // stationed while still on the staff list.
            if (_g.Selected is Structure post && W.Staff.Contains(who))
            {
                W.Station(who, post);
                Toast(Loc.F("{0} is now stationed at {1}.", who.Name, FacilityNames.Display(post.Name)), false);
                // Returning here skips building the building's panel; the staffer is selected
                // instead, so their own panel is shown.
                _g.Select(who);
                return;
            }
        }
        RebuildInspector();
    }

    private void RebuildInspector()
    {
        // Bindings are cleared before the body's children go, so none is left pointing at a freed
        // label.
        _inspBinds.Clear();
        Ui.Clear(_inspBody);
        object s = _g.Selected;
        _inspector.Visible = s != null;
        switch (s)
        {
            // The first matching case wins, and a selection of any other type leaves the panel
            // empty but visible.
            case Guest g: GuestPanel(g); break;
            case StaffMember st: StaffPanel(st); break;
            case Vehicle v: VehiclePanel(v); break;
            case Structure st2: StructurePanel(st2); break;
            case Feature f: FeaturePanel(f); break;
        }
        // Live rows are created with empty text, so running the bindings once fills them before
        // the first frame is drawn.
        _inspBinds.Run();
        // Deferred so that the new rows have worked out their minimum sizes before the panel is
        // measured.
        CallDeferred(nameof(FitInspector));
    }

    private void TitleRow(string title, string subtitle)
    {
        var row = Ui.HBox(6);
        var col = Ui.VBox(0);
        col.SizeFlagsHorizontal = SizeFlags.ExpandFill;
        col.AddChild(Ui.Heading(title, 21));
        if (!string.IsNullOrEmpty(subtitle)) col.AddChild(Ui.Label(subtitle, 13, Ui.InkSoft, false, true));
        row.AddChild(col);
        // Closing only clears the selection; the panel hides itself in the rebuild that follows.
        var close = Ui.Button("✕", () => _g.Select(null), 14, Loc.T("Close (Esc)"));
        close.CustomMinimumSize = new Vector2(32, 32);
        close.SizeFlagsVertical = 0;
        row.AddChild(close);
        _inspBody.AddChild(row);
    }

    private void Section(string name)
    {
        _inspBody.AddChild(Ui.Spacer(0, 4, false));
        _inspBody.AddChild(Ui.Label(name.ToUpperInvariant(), 12, Ui.Orange, true));
    }

    private Label Field(string key, string value, string tooltip = null)
    {
        var row = Ui.HBox(8);
        var k = Ui.Label(key, 13, Ui.InkSoft);
        k.CustomMinimumSize = new Vector2(104, 0);
        row.AddChild(k);
        var v = Ui.Label(value, 14, Ui.Ink, false, true);
        // Labels ignore the mouse by default in Godot, so Stop is needed for the tooltip to
        // appear.
        if (tooltip != null) { v.TooltipText = tooltip; v.MouseFilter = MouseFilterEnum.Stop; }
        row.AddChild(v);
        _inspBody.AddChild(row);
        return v;
    }

    private void LiveField(string key, Func<string> f)
    {
        var v = Field(key, "");
        _inspBinds.Text(v, f);
    }

    /// <summary>
    /// The bar starts at f()'s current value and is then recoloured through Ui.MoodColor. The
    /// number beside it is rounded, so 72.6 shows as 73.
    /// </summary>
    private void MeterRow(string key, Func<float> f, string tooltip = null)
    {
        var row = Ui.HBox(8);
        var k = Ui.Label(key, 13, Ui.InkSoft);
        k.CustomMinimumSize = new Vector2(104, 0);
        row.AddChild(k);
        var bar = Ui.Bar(f(), Ui.Good, 170, 12);
        bar.SizeFlagsHorizontal = SizeFlags.ExpandFill;
        if (tooltip != null) { bar.TooltipText = tooltip; bar.MouseFilter = MouseFilterEnum.Stop; }
        _inspBinds.Bar(bar, f, Ui.MoodColor);
        row.AddChild(bar);
        var v = Ui.Label("", 12, Ui.InkSoft);
        v.CustomMinimumSize = new Vector2(34, 0);
        v.HorizontalAlignment = HorizontalAlignment.Right;
        _inspBinds.Text(v, () => $"{f():0}");
        row.AddChild(v);
        _inspBody.AddChild(row);
    }

    /// <summary>Chunky buttons side by side, sharing the row's width.</summary>
    private HBoxContainer ButtonRow(params (string text, Action a)[] buttons)
    {
        var row = Ui.HBox(6);
        foreach (var (text, a) in buttons)
        {
            var b = Ui.Button(text, a);
            b.SizeFlagsHorizontal = SizeFlags.ExpandFill;
            row.AddChild(b);
        }
        _inspBody.AddChild(Ui.Spacer(0, 4, false));
        _inspBody.AddChild(row);
        return row;
    }

    private Button LinkButton(string text, System.Action a)
    {
        var b = Ui.RowButton(text, a);
        _inspBody.AddChild(b);
        return b;
    }

    private void GuestPanel(Guest g)
    {
        var subtitle = g.Child ? Loc.F("Age {0} · professional child", g.Age) : Loc.F("Age {0} · {1}", g.Age, Loc.T(g.Job?.Title));
        TitleRow(g.Name ?? "", subtitle);
        var mood = Ui.Label("", 15, Ui.Ink, true, true);
        // The colour binding darkens the mood colour by 20% so that the text stays readable
        // against the paper background.
        _inspBinds.Text(mood, () => Loc.F("{0} {1:0}% happy - {2}", Face(g.Happiness), g.Happiness, string.IsNullOrEmpty(g.Activity) ? Loc.T("pondering life") : Loc.T(g.Activity)));
        _inspBinds.Add(() => mood.AddThemeColorOverride("font_color", Ui.MoodColor(g.Happiness).Darkened(0.2f)));
        _inspBody.AddChild(mood);
        var thought = Ui.Label("", 13, Ui.InkSoft, false, true);
        // The thought line is blank unless a speech bubble is currently showing.
        _inspBinds.Text(thought, () => g.BubbleTime > 0f && !string.IsNullOrEmpty(g.BubbleText) ? "\"" + Loc.T(g.BubbleText) + "\"" : "");
        _inspBody.AddChild(thought);

        // --- how this trip is turning out (the camp's score against what they came to do) ---
        if (g.Party != null) VerdictSection(g.Party);

        Section(Loc.T("Who they are"));
        var tribe = g.Tribe;
        Field(Loc.T("Tribe"), Loc.T(tribe.Name) + " (\"" + Loc.T(tribe.Nickname) + "\")", Loc.T(tribe.Desc));
        Field(Loc.T("Standing"), Loc.T(g.ClassName));
        if (g.Belief != null) Field(Loc.T("Believes"), Loc.T(g.Belief.Text), Loc.T(g.Belief.Quip));
        if (g.TraitList.Count > 0)
        {
            string names = string.Join(", ", g.TraitList.Select(t => Loc.T(Traits.Get(t).Name)));
            string desc = string.Join("\n", g.TraitList.Select(t => Loc.T(Traits.Get(t).Name) + ": " + Loc.T(Traits.Get(t).Desc)));
            Field(Loc.T("Quirks"), names, desc);
        }
        Field(Loc.T("Can't stand"), Expectations.AnnoyanceList(tribe.Id), Loc.T("Put them near these tribes and they'll grumble all holiday. Their own tribe makes good neighbours."));
        Field(Loc.T("Dirt"), Loc.T(Traits.DirtLabel(g.DirtTol)), Loc.F("Dirt tolerance {0:0}/100. Above this, toilets and showers become a moral issue.", g.DirtTol));
        Field(Loc.T("Noise"), Loc.T(Traits.NoiseLabel(g.NoiseTol)), Loc.F("Noise tolerance {0:0}/100.", g.NoiseTol));
        // Tiers are checked from low to high. A PriceTol of 0.9 reads as Reasonable and 1.4 or
        // above reads as Money is a social construct.
        Field(Loc.T("Prices"), g.PriceTol < 0.8f ? Loc.T("Counts every cent") : g.PriceTol < 1.05f ? Loc.T("Reasonable") : g.PriceTol < 1.4f ? Loc.T("Generous") : Loc.T("Money is a social construct"));
        if (g.Party != null) LiveField(Loc.T("Budget"), () => Loc.F("{0} left, spent {1}", MathUtil.Money(g.Party.Wallet), MathUtil.Money(g.Party.Spent)));

        Section(Loc.T("Needs"));
        // One meter per Need value, each bound to read its own need.
        foreach (Need n in Enum.GetValues<Need>()) { var need = n; MeterRow(Loc.T(g.NeedLabel(n)), () => g.GetNeed(need)); }

        Section(Loc.T("Recent thoughts"));
        var tb = Ui.VBox(3);
        _inspBody.AddChild(tb);
        // lastCount starts at -1 so that the first run always draws the list, even when it is
        // empty.
        int lastCount = -1;
        _inspBinds.Add(() =>
        {
            // The list is only rebuilt when the number of thoughts changes, which avoids
            // recreating labels on every refresh.
            if (g.Thoughts.Count == lastCount) return;
            lastCount = g.Thoughts.Count;
            Ui.Clear(tb);
            if (g.Thoughts.Count == 0) tb.AddChild(Ui.Label(Loc.T("Mind blissfully empty."), 13, Ui.InkSoft));
            // Walks from the newest thought back and stops at six. With ten thoughts, indices 9
            // down to 4 are shown.
            for (int i = g.Thoughts.Count - 1, shown = 0; i >= 0 && shown < 6; i--, shown++)
            {
                var t = g.Thoughts[i];
                // Mood above 0.5 is drawn good with a plus sign and below -0.5 bad with a minus;
                // anything in between is neutral.
                var col = t.Mood > 0.5f ? Ui.Good : t.Mood < -0.5f ? Ui.Bad : Ui.Ink;
                tb.AddChild(Ui.Label((t.Mood > 0.5f ? "+" : t.Mood < -0.5f ? "−" : "·") + " " + Loc.T(t.Text), 13, col, false, true));
            }
        });

        if (g.Party != null)
        {
            var p = g.Party;
            Section(Loc.T("Travelling with"));
            LiveField(Loc.T("Party"), () => Loc.T(p.Title) + " · " + Loc.T(p.GroupLabel));
            LiveField(Loc.T("Staying in"), () => p.Unit != null ? Loc.F("{0} at {1}", Loc.T(Party.AccName(p.Acc)), Loc.T(p.Unit.Label)) : Loc.T(Party.AccName(p.Acc)));
            // The night count never goes below zero. A party that arrived on day 4 shows night 2
            // on day 6.
            LiveField(Loc.T("Status"), () => Loc.F("{0} · night {1}/{2}", Loc.T(p.StateLabel), Math.Max(0, W.Clock.Day - p.ArrivalDay), p.Nights));
            if (p.BookingId != 0) LiveField(Loc.T("Booked with"), () => Loc.T(W.Bookings.Find(b => b.Id == p.BookingId)?.Name) ?? Loc.T("a group"));
            // Every other member of the party gets a button that selects them. Each button
            // captures its own guest.
            foreach (var m in p.Members) if (m != g)
                {
                    Guest member = m;
                    LinkButton($"   {m.Name}, {m.Age}{(m.Child ? "" : " - " + Loc.T(m.Job?.Title))}", () => _g.Select(member));
                }
        }
        // Look only moves the view to where the guest stood when the panel was built, since g.Pos
        // is read at click time but the guest keeps moving.
        ButtonRow((Loc.T("Follow (F)"), () => _g.FollowSelected()), (Loc.T("Look"), () => _g.Focus(g.Pos)));
    }

    /// <summary>What this party is there for, and what they think of the camp so far (plus the camp's own score for them).</summary>
    private void VerdictSection(Party p)
    {
        Section(Loc.T("Their verdict on the camp"));
        LiveField(Loc.T("Expected"), () =>
        {
            // Checks are ordered so that an unevaluated party never shows counts, and a party
            // expecting nothing never shows 0 of 0.
            if (!p.Evaluated) return Loc.T("Still making up their minds");
            if (p.ExpectTotal == 0) return Loc.T("Nothing in particular");
            if (p.Missing.Count == 0) return Loc.F("Found all {0} things they wanted", p.ExpectTotal);
            return Loc.F("Found {0} of {1} · {2}", p.ExpectMet, p.ExpectTotal, string.Join(", ", p.Missing.Select(m => Loc.F("no {0}", Loc.T(m)))));
        });
        // ValueBias tiers: above 3 is a bargain, above 0 fair, above -3.5 a bit steep, and
        // anything lower a rip-off. A comped stay overrides all of these.
        LiveField(Loc.T("Value"), () => !p.Evaluated ? "-" : p.Comped ? Loc.T("Free! (Very good value.)") : (p.ValueBias > 3 ? Loc.T("A bargain") : p.ValueBias > 0 ? Loc.T("Fair for what they get") : p.ValueBias > -3.5f ? Loc.T("A bit steep") : Loc.T("A rip-off")));
        LiveField(Loc.T("Neighbours"), () => !p.Evaluated ? "-" : p.Clashes.Count > 0 ? Loc.F("Can't stand the {0} next door", ClashList(p)) : p.NeighbourBias > 0.5f ? Loc.T("Like-minded folk next door") : Loc.T("No complaints"));
        // Maps StayBias onto 0 to 100 around a neutral 50. A bias of 8 gives 70, and -30 gives
        // -25, which is clamped to 0.
        MeterRow(Loc.T("Camp verdict"), () => Math.Clamp(50f + p.StayBias * 2.5f, 0f, 100f),
            Loc.T("How the camp itself (what it has, what it costs and who's next door) lifts or sinks their mood. 50 is neutral."));
    }

    /// <summary>
    /// Needs at least one clash; the only caller checks Count &gt; 0 first. Each later name is
    /// chained onto the list, so three names come out as first or the second or the third.
    /// </summary>
    private static string ClashList(Party p)
    {
        string list = Loc.T(p.Clashes[0]);
        for (int i = 1; i < p.Clashes.Count; i++) list = Loc.F("{0} or the {1}", list, Loc.T(p.Clashes[i]));
        return list;
    }

    private void StaffPanel(StaffMember s)
    {
        TitleRow(s.Name, Loc.F("{0} · {1}/day", Loc.T(StaffMember.RoleName(s.Role)), MathUtil.Money(s.Wage)));
        _inspBody.AddChild(Ui.Label("\"" + Loc.T(s.Motto) + "\"", 14, Ui.InkSoft, false, true));
        LiveField(Loc.T("Doing"), () => string.IsNullOrEmpty(s.Activity) ? Loc.T("Leaning on something") : Loc.T(s.Activity));
        Field(Loc.T("Job"), Loc.T(StaffMember.RoleDesc(s.Role)));
        Field(Loc.T("Shift"), s.Shift);
        if (!string.IsNullOrEmpty(s.Costume)) Field(Loc.TC("costume", "Look"), Loc.T(s.Costume));
        // Below level 3 the row shows the jobs still needed to reach the next level, computed as
        // JobsForLevel(Level + 1) - JobsDone. Level 3 and above read as Veteran.
        LiveField(Loc.T("Experience"), () => s.Level < 3
            ? Loc.F("{0} · {1} jobs, {2} more to the next level", s.Level == 2 ? Loc.T("Seasoned") : Loc.T("Junior"), s.JobsDone, StaffMember.JobsForLevel(s.Level + 1) - s.JobsDone)
            : Loc.F("Veteran · {0} jobs done", s.JobsDone));
        // Skill is a multiple of beginner speed, so 1.25 shows as 125%.
        LiveField(Loc.T("Works at"), () => s.Sulking ? Loc.F("{0:0}% of a beginner's pace (sulking about pay)", s.Skill * 100) : Loc.F("{0:0}% of a beginner's pace", s.Skill * 100));
        LiveField(Loc.T("Stationed"), () => s.Post != null ? Loc.F("Around {0} ({1:0} m)", FacilityNames.Display(s.Post.Name), 34f) : Loc.T("Anywhere on site"));
        ButtonRow((Loc.T("Station at a building…"), () => StartStationing(s)),
                  (Loc.T("Anywhere"), () => W.Station(s, null)));
        ButtonRow((Loc.T("Follow (F)"), () => _g.FollowSelected()),
                  (Loc.T("Fire"), () => { W.Fire(s); _g.Select(null); }));
    }

    /// <summary>
    /// Any kind without its own label falls back to the enum's name.
    /// </summary>
    private static string VehicleName(VehicleKind k) => k switch
    {
        VehicleKind.Hatchback => Loc.T("Hatchback"),
        VehicleKind.Estate => Loc.T("Estate car"),
        VehicleKind.Suv => Loc.T("Big SUV (compensating)"),
        VehicleKind.Pickup => Loc.T("Pickup truck"),
        VehicleKind.Van => Loc.T("Camper van"),
        VehicleKind.Sports => Loc.T("Sports car (noisy)"),
        VehicleKind.Banger => Loc.T("Old banger (held together by stickers)"),
        VehicleKind.Motorhome => Loc.T("Motorhome"),
        VehicleKind.Caravan => Loc.T("Caravan"),
        VehicleKind.Bus => Loc.T("Local bus"),
        _ => k.ToString()
    };

    private void VehiclePanel(Vehicle v)
    {
        TitleRow(VehicleName(v.Kind), Loc.F("Plate {0}", v.Plate));
        LiveField(Loc.T("State"), () => v.State switch
        {
            VState.Driving => v.Speed > 0.1f ? Loc.F("Driving at {0:0} km/h", v.Speed * 3.6f) : Loc.T("Stuck. Honking internally."),
            VState.Waiting => Loc.T("Waiting"),
            VState.Parked => Loc.T("Parked"),
            _ => Loc.T("Gone")
        });
        if (v.Trailer != null) Field(Loc.T("Towing"), VehicleName(v.Trailer.Kind));
        if (v.Tower != null) Field(Loc.T("Towed by"), VehicleName(v.Tower.Kind));
        if (v.Owner != null)
        {
            var p = v.Owner;
            Section(Loc.T("Owners"));
            LiveField(Loc.T("Party"), () => Loc.T(p.Title) + " · " + Loc.T(p.StateLabel));
            // The party's guests may have left by the time the button is clicked, so a guest is
            // selected only if they are still in W.Guests.
            foreach (var gg in p.Members) { Guest member = gg; LinkButton("   " + gg.Name, () => { if (W.Guests.Contains(member)) _g.Select(member); }); }
        }
        else if (v.Ambient)
            Field(Loc.T("Who"), Loc.T("Just passing by. Not even slowing down. Rude."));
        ButtonRow((Loc.T("Follow (F)"), () => _g.FollowSelected()));
    }

    private static string Visits(int n) => Loc.P(n, "{0} visit", "{0} visits");
}
