/*
 * Shows the save games as a scrolling list of rows, each with Load, Overwrite and Delete buttons
 * according to which callbacks were given. Both callbacks take a slot and return null on success
 * or an error text, which Report shows in the status line before rebuilding the list. Refresh
 * rebuilds every row from SaveGame.List, and each button's label depends on _confirm. Because
 * _confirm holds one key, only one action can be waiting for its second press at a time. Arming
 * one action disarms any other.
 */
using System;
using System.Collections.Generic;
using Godot;
using CampingManager.Core;
using CampingManager.Sim;

namespace CampingManager.UI;

/// <summary>
/// The list of save games, used both to load a camp from the title screen and to save
/// or overwrite one from the game menu.
/// </summary>
public sealed partial class SaveSlots : VBoxContainer
{
    /// <summary>
    /// Returns null on success, otherwise an error text for the status line.
    /// </summary>
    readonly Func<string, string> _save;    // slot, or null to list only.
    readonly Func<string, string> _load;    // slot, or null when there is nothing to load yet.
    readonly LineEdit _name;
    readonly Label _status;
    readonly VBoxContainer _list;
    /// <summary>
    /// Changing this takes a Refresh before the buttons show it, because the rows read it only when
    /// they are built.
    /// </summary>
    string _confirm;                        // "del:<slot>" / "over:<slot>", awaiting a second press.

    /// <summary>
    /// Decides whether the name row and the Overwrite buttons exist.
    /// </summary>
    public bool Saving => _save != null;

    /// <summary>
    /// Counts every save the list found, including ones that can't be loaded.
    /// </summary>
    public int Count { get; private set; }

    public SaveSlots(Func<string, string> save, Func<string, string> load,
        string suggestedName = null, float listHeight = 330)
    {
        _save = save;
        _load = load;
        AddThemeConstantOverride("separation", 8);

        // The name row is added first so it sits above the status line and the list.
        if (Saving)
        {
            // Naming the camp first: the suggested name when there is one, else a placeholder.
            var row = Ui.HBox(8);
            _name = new LineEdit
            {
                Text = suggestedName ?? Loc.T("My camp"),
                PlaceholderText = Loc.T("Name this save"),
                MaxLength = 40,
                SelectAllOnFocus = true,
                SizeFlagsHorizontal = SizeFlags.ExpandFill,
                CustomMinimumSize = new Vector2(0, 38),
            };
            _name.AddThemeStyleboxOverride("normal", Ui.Box(new Color("fffaf0"), 6, 8, new Color("cbb98f"), 1));
            _name.AddThemeStyleboxOverride("focus", Ui.Box(new Color("fffaf0"), 6, 8, Ui.Orange, 2));
            _name.AddThemeColorOverride("font_color", Ui.Ink);
            _name.AddThemeColorOverride("font_placeholder_color", Ui.InkSoft);
            _name.AddThemeColorOverride("caret_color", Ui.Ink);
            _name.AddThemeFontSizeOverride("font_size", 16);
            _name.TextSubmitted += _ => SaveAs(_name.Text);
            row.AddChild(_name);
            var button = Ui.Button(Loc.T("Save"), () => SaveAs(_name.Text), 16, Loc.T("Save the camp under this name"));
            button.CustomMinimumSize = new Vector2(96, 38);
            row.AddChild(button);
            AddChild(row);
        }

        _status = Ui.Label("", 13, Ui.InkSoft, false, true);
        _status.Visible = false;
        AddChild(_status);

        var scroll = new ScrollContainer
        {
            CustomMinimumSize = new Vector2(0, listHeight),
            HorizontalScrollMode = ScrollContainer.ScrollMode.Disabled,
            SizeFlagsVertical = SizeFlags.ExpandFill,
        };
        AddChild(scroll);
        _list = Ui.VBox(6);
        _list.SizeFlagsHorizontal = SizeFlags.ExpandFill;
        scroll.AddChild(_list);

        Refresh();
    }

    public void FocusName()
    {
        // In list-only mode no name field is built.
        if (_name == null) return;
        _name.GrabFocus();
        _name.SelectAll();
    }

    public void Refresh()
    {
        // The whole list is rebuilt rather than updated, so a row's button labels always match the
        // current _confirm.
        Ui.Clear(_list);
        var all = SaveGame.List();
        Count = all.Count;
        if (all.Count == 0)
        {
            _list.AddChild(Ui.Label(Saving
                ? Loc.T("No saves yet. Pick a name and press Save.")
                : Loc.T("No saved camps yet. Saving happens in the game menu (Esc), with F5, and automatically every morning at midnight."),
                14, Ui.InkSoft, false, true));
            return;
        }
        foreach (var info in all) _list.AddChild(Row(info));
    }

    Control Row(SaveInfo s)
    {
        var panel = Ui.Panel(new Color("efe4ca"), 8, 8, 0);
        var row = Ui.HBox(8);
        panel.AddChild(row);

        var text = Ui.VBox(1);
        text.SizeFlagsHorizontal = SizeFlags.ExpandFill;
        // Autosave and quicksave slots are drawn in a different colour from named saves.
        text.AddChild(Ui.Label(s.Label, 16, s.Slot is "autosave" or "quicksave" ? Ui.Forest : Ui.Ink, true));
        if (s.Ok)
        {
            // The fractional hour becomes minutes: Hour 14.75 shows as 14:45.
            text.AddChild(Ui.Label(Loc.F("{0}  ·  day {1}, {2:00}:{3:00}", Loc.T(s.Camp), s.Day, (int)s.Hour, (int)((s.Hour % 1) * 60)),
                13, Ui.Ink));
            string guests = Loc.P(s.Guests, "{0} guest", "{0} guests");
            string saved = Loc.F("saved {0}", When(s.Saved));
            text.AddChild(Ui.Label($"{MathUtil.Money(s.Money)}  ·  {s.Rating:0.0}★  ·  {guests}  ·  {saved}", 12, Ui.InkSoft));
        }
        else text.AddChild(Ui.Label(Loc.F("Can't be loaded: {0}", Loc.T(s.Error)), 13, Ui.Bad, false, true));
        row.AddChild(text);

        // The slot is copied into a local so that each button's callback keeps this row's slot.
        string slot = s.Slot;
        if (Saving)
            row.AddChild(Act(_confirm == "over:" + slot ? Loc.T("Sure?") : Loc.T("Overwrite"), "over:" + slot,
                () => Report(_save(slot), Loc.F("Saved over \"{0}\".", s.Label)), Loc.T("Save over this one")));
        if (_load != null)
        {
            // A successful load reports nothing. Only an error is shown.
            var load = Act(Loc.T("Load"), null, () => { var e = _load(slot); if (e != null) Report(e, null); },
                Loc.T("Load this camp"));
            // A save that failed to read can still be deleted, but not loaded.
            load.Disabled = !s.Ok;
            row.AddChild(load);
        }
        row.AddChild(Act(_confirm == "del:" + slot ? Loc.T("Sure?") : Loc.T("Delete"), "del:" + slot, () =>
        {
            SaveGame.Delete(slot);
            Report(null, Loc.F("Deleted \"{0}\".", s.Label));
        }, Loc.T("Delete this save")));
        return panel;
    }

    /// <summary>A small action button; a destructive one is armed on its first press.</summary>
    Button Act(string label, string confirmKey, Action run, string tip)
    {
        var b = Ui.Button(label, null, 14, tip);
        // Delete buttons are narrower (76) than the others (96).
        b.CustomMinimumSize = new Vector2(confirmKey?.StartsWith("del:") == true ? 76 : 96, 34);
        b.SizeFlagsVertical = SizeFlags.ShrinkCenter;
        b.Pressed += () =>
        {
            // Without a key, the action runs at once. The first press on a keyed button only arms
            // it, and the deferred Refresh then redraws its label as "Sure?". Pressing a different
            // keyed button arms that one instead.
            if (confirmKey != null && _confirm != confirmKey) { _confirm = confirmKey; CallDeferred(MethodName.Refresh); return; }
            _confirm = null;
            run();
        };
        return b;
    }

    void SaveAs(string name)
    {
        // A null or all-whitespace name is rejected before any slot name is made from it.
        name = (name ?? "").Trim();
        if (name.Length == 0) { Report(Loc.T("Give the save a name first."), null); return; }
        string slot = SaveGame.Sanitize(name);
        // The key matches the Overwrite button's key for the same slot, so a second press on
        // either Save or that row's "Sure?" confirms the overwrite.
        if (SaveGame.Exists(slot) && _confirm != "over:" + slot)
        {
            _confirm = "over:" + slot;
            // The message names the sanitised slot, which may differ from what was typed.
            Report(null, Loc.F("\"{0}\" already exists. Press Save again (or Sure?) to overwrite it.", slot));
            return;
        }
        _confirm = null;
        Report(_save(slot), Loc.F("Saved as \"{0}\".", slot));
    }

    void Report(string error, string ok)
    {
        // An error takes precedence over a success message. With both null, the status line is
        // hidden.
        _status.Visible = error != null || ok != null;
        _status.Text = error ?? ok ?? "";
        _status.AddThemeColorOverride("font_color", error != null ? Ui.Bad : Ui.Good);
        // The refresh is queued only while the control is in the scene tree.
        if (IsInsideTree()) CallDeferred(MethodName.Refresh);
    }

    static string When(DateTime t)
    {
        var now = DateTime.Now;
        // Today and yesterday are judged by the local calendar date, not by whether 24 hours have
        // passed.
        if (t.Date == now.Date) return Loc.F("today {0:HH:mm}", t);
        if (t.Date == now.Date.AddDays(-1)) return Loc.F("yesterday {0:HH:mm}", t);
        // Older saves show day, short month name, year and time, formatted with the current
        // culture.
        return t.ToString("d MMM yyyy, HH:mm");
    }

}
