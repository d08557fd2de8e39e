/*
 * Fills the inspector with a panel for a selected structure or feature, and fills a window with
 * reward milestone tracks. Rows that never change are added once. Rows built through LiveField,
 * MeterRow or lambdas registered with _inspBinds or _winBinds recompute their text, bars and lists
 * from the world W each time those binds run. Every milestone row reads StepIndex for its track. A
 * negative index means nothing is reached yet, and an index of the last step or higher means the
 * whole track is finished.
 */
using System;
using System.Linq;
using CampingManager.Content;
using CampingManager.Core;
using CampingManager.Sim;
using Godot;

namespace CampingManager.UI;

public sealed partial class GameUI
{
    private void StructurePanel(Structure s)
    {
        BuildDef d = s.Def;
        // A structure whose name matches its definition gets only the category as subtitle. A
        // structure with a different name also shows the definition name before the category.
        TitleRow(FacilityNames.Display(s.Name), s.Name == d.Name ? Loc.T(d.Category) : Loc.T(d.Name) + " · " + Loc.T(d.Category));
        _inspBody.AddChild(Ui.Label(Loc.T(d.Desc), 13, Ui.InkSoft, wrap: true));
        LiveField(Loc.T("Status"), () =>
        {
            if (s.Broken) return Loc.T("🔧 Broken! A handyman is needed.");
            if (W.SimTime < s.DisabledUntil) return Loc.T("Temporarily out of action");
            // Broken takes precedence over a temporary stop, which takes precedence over opening
            // hours. Open 0 with Close 24 reads as plain "Open". Close % 24 turns a 24 into 00, so
            // hours 8 to 24 at 20:00 read "Open until 00:00".
            return d.Open == 0 && d.Close == 24 ? Loc.T("Open") : d.IsOpen(W.Clock.Hour) ? Loc.F("Open until {0:00}:00", d.Close % 24) : Loc.F("Closed (opens {0:00}:00)", d.Open);
        });
        // Toilets and showers get the meter even when their DirtPerUse is zero.
        bool hygiene = d.DirtPerUse > 0f || d.Service is Service.Toilet or Service.Shower;
        // The meter shows the inverse of Dirt, so a Dirt of 30 reads as 70.
        if (hygiene) MeterRow(Loc.T("Cleanliness"), () => 100f - s.Dirt, Loc.T("Above a guest's dirt tolerance, they complain. Loudly. Online."));
        if (d.Capacity > 1 || d.Points.Count > 0) LiveField(Loc.T("Use"), () => Loc.F("{0} inside, {1} queueing", s.Inside, s.Queue.Count));
        if (d.Price > 0f)
        {
            Section(Loc.T("Price"));
            HBoxContainer price = Ui.HBox(6);
            Label val = Ui.Label("", 16, Ui.Ink, true);
            val.CustomMinimumSize = new Vector2(150, 0);
            _inspBinds.Text(val, () => MathUtil.MoneyExact(W.Eco.PriceOf(d.Kind)) + " " + Loc.T(d.PriceLabel));
            // The step follows the default price, not the current one. A default of 25 moves in
            // steps of 5, 8 moves in steps of 1, and 3 moves in steps of 0.5.
            float step = d.Price >= 20 ? 5 : d.Price >= 5 ? 1 : 0.5f;
            // Prices are stored per Kind, so both buttons change every structure of this kind at
            // once.
            price.AddChild(Ui.Button("−", () => W.Eco.SetPrice(d.Kind, W.Eco.PriceOf(d.Kind) - step), 16, Loc.T("Cheaper")));
            price.AddChild(val);
            price.AddChild(Ui.Button("+", () => W.Eco.SetPrice(d.Kind, W.Eco.PriceOf(d.Kind) + step), 16, Loc.T("Pricier")));
            _inspBody.AddChild(price);
            _inspBody.AddChild(Ui.Label(Loc.F("Applies to every {0}. Default {1}.", Loc.T(d.Name), MathUtil.MoneyExact(d.Price)), 12, Ui.InkSoft, wrap: true));
        }
        Section(Loc.T("Business"));
        LiveField(Loc.T("Today"), () => Visits(s.UsesToday) + " · " + MathUtil.Money(s.RevenueToday));
        LiveField(Loc.T("All time"), () => Visits(s.UsesTotal) + " · " + MathUtil.Money(s.RevenueTotal));
        if (d.Upkeep > 0) Field(Loc.T("Upkeep"), Loc.F("{0}/day", MathUtil.Money(d.Upkeep)));
        if (s.Units.Count > 0)
        {
            Section(s.Units.Count > 1 ? Loc.T("Rooms") : Loc.T("Guests"));
            VBoxContainer list = Ui.VBox(2);
            _inspBody.AddChild(list);
            // Holds the last occupant signature between bind runs, captured by the closure below.
            string? sig = null;
            _inspBinds.Add(() =>
            {
                // Builds one id per unit, with -1 for an empty unit. Two rooms with only the first
                // taken give something like "12|-1". The rows are rebuilt only when this string
                // changes, so the buttons are not recreated on every run.
                string cur = string.Join("|", s.Units.Select(u => u.Occupant?.Id ?? -1));
                if (cur == sig) return;
                sig = cur;
                Ui.Clear(list);
                foreach (var u in s.Units)
                {
                    Party? p = u.Occupant;
                    // With several units, rows carry room numbers counted from 1 (Index + 1).
                    bool several = s.Units.Count > 1;
                    if (p is null)
                        list.AddChild(Ui.Label("   " + (several ? Loc.F("Room {0}: free - waiting for someone", u.Index + 1) : Loc.T("free - waiting for someone")), 13, Ui.InkSoft));
                    else
                    {
                        string row = Loc.F("{0} ({1}, {2} nights)", Loc.T(p.Title), Loc.T(Party.AccName(p.Acc)), p.Nights);
                        // The click selects the party leader only if the party still has members
                        // and the leader is still among the world's guests.
                        list.AddChild(Ui.RowButton("   " + (several ? Loc.F("Room {0}: {1}", u.Index + 1, row) : row),
                            () => { if (p.Members.Count > 0 && W.Guests.Contains(p.Leader)) _g.Select(p.Leader); }, 13));
                    }
                }
            });
        }
        if (d.Removable) ButtonRow((Loc.T("Demolish"), () =>
        {
            // When removal is refused, the reason floats in red over the structure instead.
            if (W.CanRemove(s, out string why)) W.RemoveStructure(s);
            else W.Float(s.Center, Loc.T(why), Ui.Bad);
        }));
    }

    private void FeaturePanel(Feature f)
    {
        TitleRow(Loc.T(f.Name), Loc.T(Feature.Title(f.Kind)));
        _inspBody.AddChild(Ui.Label(Loc.T(f.Desc), 13, Ui.InkSoft, wrap: true));
        Field(Loc.T("Hours"), Loc.T(f.Hours));
        TribeDef t = Tribes.Get(f.Tribe);
        Field(Loc.T("Attracts"), Loc.T(t.Name) + " (\"" + Loc.T(t.Nickname) + "\")", Loc.T(t.Desc));
        LiveField(Loc.T("Visitors"), () => Loc.F("{0} today, {1} in total", f.VisitorsToday, f.VisitorsTotal));
        LiveField(Loc.T("Access"), () => f.Access ? Loc.T("✔ Your guests can use it") : Loc.F("Locked - {0}", MathUtil.Money(f.Cost)));
        // The buy row exists only if access was missing when the panel was built. A successful
        // purchase rebuilds the inspector so the row disappears.
        if (!f.Access) ButtonRow((Loc.F("Buy access ({0})", MathUtil.Money(f.Cost)), () =>
        {
            if (W.BuyAccess(f, out string why)) RebuildInspector();
            else W.Float(f.Entry, Loc.T(why), Ui.Bad);
        }));
        ButtonRow((Loc.T("Look"), _g.FollowSelected));
    }

    // ---- milestones ---------------------------------------------------------

    private void MilestonesWindow()
    {
        WLabel(Loc.T("Reach one of these and someone, somewhere, sends money. Each one pays out by itself, once."),
            14, Ui.InkSoft);
        // Only milestones that apply to this world are counted. The list is taken once, when the
        // window opens.
        var here = Milestones.All.Where(m => m.Applies(W)).ToList();
        _winBody.AddChild(_winBinds.Text(Ui.Label("", 15, Ui.Forest, true, true),
            () => Loc.F("{0} of {1} reached  ·  {2} paid out  ·  {3} still up for grabs",
                here.Count(m => W.HasEarned(m)), here.Count,
                MathUtil.Money(W.MilestonesEarned.Values.Sum()),
                MathUtil.Money(here.Where(m => !W.HasEarned(m)).Sum(m => m.Reward)))));
        foreach (string group in Milestones.Groups)
        {
            // For each group, every track keeps only its applicable steps, and tracks left empty
            // are dropped along with groups that have no tracks.
            var track = Milestones.Tracks.Where(t => t.Group == group)
                .Select(t => t.Steps.Where(m => m.Applies(W)).ToList()).Where(g => g.Count > 0).ToList();
            if (track.Count == 0) continue;
            WSection(Loc.T(group));
            foreach (var steps in track) MilestoneRow(steps);
        }
    }

    /// <summary>
    /// The index in steps of the highest rung this world has earned, or -1 when none is earned
    /// yet. Steps are the track's rungs that apply here, in ladder order; the track names the
    /// ladder they come from.
    /// </summary>
    private static int StepIndex(World w, MilestoneTrack track, System.Collections.Generic.List<Milestone> steps)
    {
        for (int i = steps.Count - 1; i >= 0; i--)
            if (steps[i].Track == track && w.HasEarned(steps[i])) return i;
        return -1;
    }

    /// <summary>
    /// Lays out one track as three stacked rows: a header, a description with a count, and a
    /// progress bar. Each live part recomputes StepIndex for the track.
    /// </summary>
    private void MilestoneRow(System.Collections.Generic.List<Milestone> steps)
    {
        MilestoneTrack track = steps[0].Track;
        var top = Ui.HBox(8);
        Label tick = Ui.Label("", 16, Ui.Good, true);
        tick.CustomMinimumSize = new Vector2(16, 0);
        top.AddChild(_winBinds.Text(tick, () => StepIndex(W, track, steps) < 0 ? "​" : "✔"));
        top.AddChild(_winBinds.Text(Ui.Label("", 15, Ui.Ink, true),
            () => steps[Math.Clamp(StepIndex(W, track, steps), 0, steps.Count - 1)].Name));
        if (steps.Count > 1)
            top.AddChild(_winBinds.Text(Ui.Label("", 13, Ui.Orange),
                () => Loc.F("level {0} of {1}", Math.Min(StepIndex(W, track, steps) + 1, steps.Count), steps.Count)));
        top.AddChild(Ui.Spacer(0, 0, true));
        string finished = steps.Count > 1 ? Loc.T("All earned") : Loc.T("Earned");
        top.AddChild(_winBinds.Text(Ui.Label("", 15, Ui.Good, true),
            () => { int i = StepIndex(W, track, steps); return i < 0 ? MathUtil.Money(steps[0].Reward) : i >= steps.Count - 1 ? finished : "→ " + MathUtil.Money(steps[i + 1].Reward); }));
        top.AddChild(Ui.Spacer(6, 0));
        var info = Ui.HBox(8);
        info.AddChild(Ui.Spacer(16, 0));
        info.AddChild(_winBinds.Text(Ui.Label("", 13, Ui.InkSoft, wrap: true),
            () => { int i = StepIndex(W, track, steps); return i < 0 ? Loc.T(steps[0].Text) : i >= steps.Count - 1 ? Loc.T(steps[i].Text) : Loc.T(steps[i].Text) + "  🏁 " + Loc.T(steps[i + 1].Text); }));
        info.AddChild(_winBinds.Text(Ui.Label("", 13, Ui.InkSoft),
            () => { int i = StepIndex(W, track, steps); return i >= steps.Count - 1 ? MathUtil.Money(steps.Sum(m => m.Reward)) : Loc.F("{0} of {1}", i + 1, steps.Count); }));
        info.AddChild(Ui.Spacer(6, 0));
        var bar = Ui.HBox(8);
        bar.AddChild(Ui.Spacer(16, 0));
        var watch = Ui.Bar(0, Ui.Good, 120, 8);
        watch.SizeFlagsHorizontal = Godot.Control.SizeFlags.ExpandFill;
        // Fills toward the next unreached step as cur over Target in percent, with Target floored
        // at 1 so a zero target does not divide by zero. A finished track stays at 100, and the
        // bar turns green at 100 or above and orange below.
        _winBinds.Bar(watch, () => { int i = StepIndex(W, track, steps); return i < 0 ? (track.Value(W) / Math.Max(steps[0].Target, 1)) * 100f : i >= steps.Count - 1 ? 100f : (track.Value(W) / Math.Max(steps[i + 1].Target, 1)) * 100f; }, v => v >= 100 ? Ui.Good : Ui.Orange);
        bar.AddChild(watch);
        bar.AddChild(Ui.Spacer(6, 0));
        var box = Ui.VBox(1);
        box.AddChild(top);
        box.AddChild(info);
        box.AddChild(bar);
        box.AddChild(Ui.Spacer(0, 3));
        _winBody.AddChild(box);
    }
}
