/*
 * Fills the bodies of the guests, staff, attractions, goals and messages windows, adding controls
 * to _winBody and reading game state from W. Values that change while a window is open are
 * registered with _winBinds as lambdas that recompute text, bars or button state, so the controls
 * are built once and refreshed from those lambdas. Lists whose rows come and go are built through
 * LiveList, which gets a key function next to the row builder, and each key here is assembled from
 * the data that decides the rows. Clicking a row passes its object to _g.Select and then
 * _g.FollowSelected. After hiring or firing, the window is rebuilt through _winRebuild.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;
using CampingManager.Core;
using CampingManager.Content;
using CampingManager.Sim;
using CampingManager.View;

namespace CampingManager.UI
{
    public sealed partial class GameUI : Control
    {

        private void GuestsWindow()
        {
            WSection(Loc.T("Right now"));
            KeyValue(_winBody, Loc.T("Guests on site"), () => Loc.F("{0}  (peak {1})", W.GuestsOnSite, W.Stats.PeakGuests), 220);
            // With nobody on site the average has no guests behind it, so a dash is shown instead
            // of a face and a number.
            KeyValue(_winBody, Loc.T("Average happiness"), () => W.GuestsOnSite > 0 ? $"{Face(W.AverageHappiness)} {W.AverageHappiness:0}%" : "-", 220);
            // The label reads free of total, so CountUnits(true) supplies the free count and
            // CountUnits(false) the total it is compared with.
            KeyValue(_winBody, Loc.T("Free pitches and rooms"), () => Loc.F("{0} of {1}", W.CountUnits(true), W.CountUnits(false)), 220);
            KeyValue(_winBody, Loc.T("Arrivals today"), () => Loc.F("{0}  ·  turned away: {1}", W.Stats.ArrivalsToday, W.Stats.TurnedAwayToday), 220);
            {
                var lbl = Ui.Label("", 13, Ui.InkSoft, false, true);
                _winBinds.Text(lbl, () =>
                {
                    // Keeps only accommodation kinds with a positive count, largest first; for
                    // example counts of 3, 0 and 5 give "... x5, ... x3" and the zero entry is
                    // dropped.
                    var top = W.Stats.TurnedAway.Where(kv => kv.Value > 0)
                        .OrderByDescending(kv => kv.Value).Select(kv => $"{Loc.T(Party.AccName(kv.Key))} x{kv.Value}");
                    var s = string.Join(", ", top);
                    // With nothing turned away the text is empty, so the label shows nothing at
                    // all.
                    return s.Length > 0 ? Loc.F("Recently turned away for lack of space: {0}. Build more of those!", s) : "";
                });
                _winBody.AddChild(lbl);
            }

            WSection(Loc.T("What they talk about"));
            var cols = Ui.HBox(20);
            var left = Ui.VBox(2); var right = Ui.VBox(2);
            left.SizeFlagsHorizontal = Control.SizeFlags.ExpandFill; right.SizeFlagsHorizontal = Control.SizeFlags.ExpandFill;
            cols.AddChild(left); cols.AddChild(right);
            _winBody.AddChild(cols);
            var complaints = Ui.Label("", 13, Ui.Bad, false, true);
            var praise = Ui.Label("", 13, Ui.Good, false, true);
            left.AddChild(Ui.Label(Loc.T("Complaints"), 14, Ui.Ink, true)); left.AddChild(complaints);
            right.AddChild(Ui.Label(Loc.T("Praise"), 14, Ui.Ink, true)); right.AddChild(praise);
            // Both columns use Top, which falls back to the given sentence when no thought has
            // been counted.
            _winBinds.Text(complaints, () => Top(W.Stats.Complaints, Loc.T("Nothing! Suspicious.")));
            _winBinds.Text(praise, () => Top(W.Stats.Praise, Loc.T("Nobody has said anything nice. Yet.")));

            WSection(Loc.T("What they expected and didn't find"));
            var miss = Ui.Label("", 13, Ui.Bad, false, true); _winBody.AddChild(miss);
            _winBinds.Text(miss, () =>
            {
                // At most six items, largest first, with the party count choosing the wording: a
                // value of 1 gives "(1 party)", while 3 gives "(3 parties)".
                var m = W.Stats.Missing.Where(kv => kv.Value > 0).OrderByDescending(kv => kv.Value).Take(6)
                    .Select(kv => kv.Value == 1 ? Loc.F("{0} ({1} party)", Loc.T(kv.Key), kv.Value) : Loc.F("{0} ({1} parties)", Loc.T(kv.Key), kv.Value));
                var s = string.Join("\n", m);
                return s.Length > 0 ? s : Loc.T("Nothing missing lately. Every tribe found what it came for.");
            });
            WLabel(Loc.T("Each tribe expects a few things (families want a pool and ice cream, retirees want boules and quiet). Missing them costs you stars; having them all earns them. Guests also judge value for money and their neighbours."), 12, Ui.InkSoft);

            WSection(Loc.T("Parties"));
            var plist = Ui.VBox(1);
            _winBody.AddChild(plist);
            // Each party adds Id * 16 + its state number to the key, so the key changes when a
            // party appears, leaves or changes state; for example Id 3 in state 2 adds 50. The
            // SimTime / 20 bucket also changes the key every 20 units of sim time, which lets the
            // happiness order be rebuilt even when no state changes.
            LiveList(plist, () => string.Join(",", W.Parties.Select(p => p.Id * 16 + (int)p.State)) + ((int)(W.SimTime / 20)).ToString(), l =>
            {
                // Worst first, so the problem cases are on top without anyone sorting.
                var parties = W.Parties.Where(p => p.State >= PartyState.Arriving && p.State < PartyState.Gone && p.Members.Count > 0)
                    .OrderBy(p => p.AverageHappiness).ToList();
                // The placeholder is added only when the filter leaves no parties.
                if (parties.Count == 0)
                    l.AddChild(Ui.Label(Loc.T("Nobody here. Tumbleweed rolls past the reception."), 14, Ui.InkSoft));
                foreach (var party in parties)
                {
                    var btn = Ui.RowButton($"{Face(party.AverageHappiness)}  {party.Title}  -  {party.Members.Count} · {Loc.T(Party.AccName(party.Acc))} · {Loc.T(party.Tribe.Name)} · {Loc.T(party.StateLabel)}", () =>
                    {
                        // The row may still be on screen after the party has emptied or its leader
                        // is no longer among W.Guests, so selection is skipped then.
                        if (party.Members.Count > 0 && W.Guests.Contains(party.Leader))
                        {
                            _g.Select(party.Leader); _g.FollowSelected();
                        }
                    }, 13);
                    l.AddChild(btn);
                }
            });
        }

        /// <summary>
        /// Returns up to six thought kinds with positive counts, highest first, one per line as the
        /// humanized name followed by the count in brackets; if none is above zero, it returns the
        /// given none text.
        /// </summary>
        private static string Top(Dictionary<ThoughtKind, int> d, string none)
        {
            var list = d.Where(kv => kv.Value > 0).OrderByDescending(kv => kv.Value).Take(6)
                .Select(kv => $"{Humanize(kv.Key)} ({kv.Value})");
            var s = string.Join("\n", list);
            return s.Length > 0 ? s : none;
        }

        // =====================================================================================
        // STAFF
        // =====================================================================================

        private void StaffWindow()
        {
            WSection(Loc.T("Hire"));
            // One hire row per StaffRole value, so the rows follow whatever roles the enum
            // defines.
            foreach (var r in Enum.GetValues<StaffRole>())
            {
                var row = Ui.HBox(10);
                var txt = Ui.VBox(0); txt.SizeFlagsHorizontal = Control.SizeFlags.ExpandFill;
                txt.AddChild(Ui.Label(Loc.F("{0}  -  {1}/day", Loc.T(StaffMember.RoleName(r)), MathUtil.Money(World.Wage(r))), 15, Ui.Ink, true));
                txt.AddChild(Ui.Label(Loc.T(StaffMember.RoleDesc(r)), 13, Ui.InkSoft, false, true));
                row.AddChild(txt);
                // Hiring changes the team, so the whole window is rebuilt with true after W.Hire.
                var hire = Ui.Button(Loc.T("Hire"), () => { W.Hire(r); _winRebuild?.Invoke(true); });
                hire.CustomMinimumSize = new Vector2(80, 36);
                hire.SizeFlagsVertical = Control.SizeFlags.ShrinkCenter;
                row.AddChild(hire);
                _winBody.AddChild(row);
            }

            WSection(Loc.T("The team"));
            var list = Ui.VBox(2);
            _winBody.AddChild(list);
            // The key is the list of staff ids, so hires and fires rebuild the rows.
            LiveList(list, () => string.Join(",", W.Staff.Select(s => s.Id)), l =>
            {
                if (W.Staff.Count == 0)
                    l.AddChild(Ui.Label(Loc.T("Nobody. You clean the toilets yourself, in theory."), 14, Ui.InkSoft, false, true));
                foreach (var s in W.Staff)
                {
                    var staff = s;
                    var row = Ui.HBox(6);
                    // The title is a plain string computed when the row is built, not a binding,
                    // so jobs done, post and sulking show the values from that moment.
                    var title = Loc.F("{0} - {1} {2} · {3} jobs · {4}/day", s.Name, Loc.T(s.LevelName), Loc.LowerFirst(Loc.T(StaffMember.RoleName(s.Role))), s.JobsDone, MathUtil.Money(s.Wage));
                    if (s.Post != null) title += " · " + Loc.F("at {0}", FacilityNames.Display(s.Post.Name));
                    if (s.Sulking) title += " · " + Loc.T("sulking");
                    var goTo = Ui.RowButton(title, () => { _g.Select(staff); _g.FollowSelected(); }, 13); goTo.SizeFlagsHorizontal = Control.SizeFlags.ExpandFill;
                    row.AddChild(goTo);
                    // If the fired member was selected, the selection is cleared before the
                    // rebuild, so the view does not stay on someone removed from the team.
                    row.AddChild(Ui.Button(Loc.T("Fire"), () => { W.Fire(staff); if (_g.Selected == staff) _g.Select(null); _winRebuild?.Invoke(true); }, 13));
                    l.AddChild(row);
                }
            });
        }

        // =====================================================================================
        // ATTRACTIONS
        // =====================================================================================

        private void AttractionsWindow()
        {
            WLabel(Loc.T("Your camp sits next to some local attractions. Buy access and their fans will come flocking - with all their gear, opinions and noise."), 14, Ui.InkSoft);
            // A map without features gets this line, and the loop below then adds nothing.
            if (W.Features.Count == 0) WLabel(Loc.T("None on this map. Just you, the grass and your ambition."), 14);
            foreach (var f in W.Features)
            {
                var feat = f;
                var td = Tribes.Get(f.Tribe);
                var panel = Ui.Panel(new Color("fffaf0"), 10, 12, 2);
                var row = Ui.HBox(12);
                panel.AddChild(row);
                var txt = Ui.VBox(2); txt.SizeFlagsHorizontal = Control.SizeFlags.ExpandFill;
                txt.AddChild(Ui.Label(Loc.T(f.Name) + "  ·  " + Loc.T(Feature.Title(f.Kind)), 16, Ui.Forest, true));
                txt.AddChild(Ui.Label(Loc.T(f.Desc), 13, Ui.Ink, false, true));
                txt.AddChild(Ui.Label(Loc.F("Attracts {0} (\"{1}\"). {2}.", Loc.T(td.Name), Loc.T(td.Nickname), Loc.T(f.Hours)), 13, Ui.InkSoft, false, true));
                row.AddChild(txt);

                var side = Ui.VBox(4);
                var stats = Ui.Label("", 13, Ui.Ink, true);
                // Shows today's visitors once access is owned and the price while it is locked.
                _winBinds.Text(stats, () => f.Access ? Loc.T("✔ Open to guests") + "\n" + Loc.F("{0} visitors today", f.VisitorsToday) : Loc.T("Locked") + "\n" + MathUtil.Money(f.Cost));
                side.AddChild(stats);
                Button buy = null!;
                // BuyAccess reports why it failed through the out string, which is shown as
                // floating text at the feature's entry in the bad colour.
                buy = Ui.Button(Loc.T("Buy access"), () => { if (!W.BuyAccess(feat, out var why)) W.Float(feat.Entry, why, Ui.Bad); });
                // Re-evaluated with the other bindings: the button disappears once access is
                // bought and is disabled while W.Eco cannot afford the cost.
                _winBinds.Add(() => { buy.Visible = !feat.Access; buy.Disabled = !W.Eco.CanAfford(feat.Cost); });
                side.AddChild(buy);
                // Passes the feature itself to the selection so the view moves to it.
                side.AddChild(Ui.Button(Loc.T("Show me"), () => { _g.Select(feat); _g.FollowSelected(); }, 13));
                row.AddChild(side);
                _winBody.AddChild(panel);
            }

            WSection(Loc.T("More land"));
            // Land is bought with the map tool; this section only explains it and has no button.
            WLabel(Loc.T("Use the 🗺 Land tool (L): every plot for sale shows its price. Gold, pulsing plots border your camp and can be bought right away - green prices you can afford, orange ones need more money (the bank is happy to help). Plots near attractions cost more - location, location, mosquitoes."), 14, Ui.InkSoft);
        }

        // =====================================================================================
        // GOALS
        // =====================================================================================

        private void GoalsWindow()
        {
            WLabel(Loc.T(W.Map.Desc), 14, Ui.InkSoft);
            foreach (var g in W.Map.Goals)
            {
                var goal = g;
                var block = Ui.VBox(2);
                var head = Ui.HBox(8);
                var mark = Ui.Label("", 16, Ui.Good, true);
                // The mark flips to a tick once the goal's current value reaches its target.
                _winBinds.Text(mark, () => goal.Value(W) >= goal.Target ? "✔" : "○");
                head.AddChild(mark);
                var text = Ui.Label(Loc.T(g.Text), 15, Ui.Ink, true, true); head.AddChild(text);
                block.AddChild(head);
                var bar = Ui.HBox(8);
                var prog = Ui.Bar(0f, Ui.Good, 420, 14);
                // The bar shows progress as a percentage clamped to 0-100; for example 30 of 40
                // gives 75 in orange, while 50 of 40 gives 125, clamped to 100 and shown in green.
                _winBinds.Bar(prog, () => Math.Clamp(goal.Value(W) / goal.Target * 100f, 0f, 100f), v => v >= 100 ? Ui.Good : Ui.Orange);
                bar.AddChild(prog);
                // Current value and target go through the goal's own Format, so both read in the
                // same units.
                bar.AddChild(_winBinds.Text(Ui.Label("", 13, Ui.InkSoft), () => Loc.T(goal.Format(goal.Value(W))) + " / " + Loc.T(goal.Format(goal.Target))));
                block.AddChild(bar);
                _winBody.AddChild(block);
            }
            // The trophy line stays empty until W.GoalsComplete is true.
            _winBody.AddChild(_winBinds.Text(Ui.Label("", 15, Ui.Orange, true, true), () => W.GoalsComplete ? Loc.T("🏆 All done! You are a camping legend. The gnomes salute you.") : ""));

            // The seasons section is appended below the goals in the same window body.
            SeasonsSection();
        }

        // =====================================================================================
        // MESSAGES
        // =====================================================================================

        private void MessagesWindow()
        {
            var list = Ui.VBox(4);
            _winBody.AddChild(list);
            // The key is only the number of messages, so a rebuild follows a change in that count.
            LiveList(list, () => W.Messages.Count.ToString(), l =>
            {
                // Newest first: the list is reversed and cut to 80 rows.
                foreach (var m in W.Messages.AsEnumerable().Reverse().Take(80))
                {
                    var msg = m;
                    var row = Ui.HBox(8);
                    // The fraction of the hour becomes minutes; for example Hour 14.75 gives 14
                    // and (0.75 * 60) = 45, shown as 14:45.
                    var stamp = Ui.Label(Loc.F("Day {0} {1:00}:{2:00}", m.Day, (int)m.Hour, (int)((m.Hour % 1f) * 60)), 12, Ui.InkSoft);
                    stamp.CustomMinimumSize = new Vector2(92, 0);
                    row.AddChild(stamp);
                    // A thin strip in the message kind's colour that ignores the mouse, so clicks
                    // pass through to the row.
                    var col = new ColorRect { Color = KindColor(m.Kind), CustomMinimumSize = new Vector2(4, 0), MouseFilter = Control.MouseFilterEnum.Ignore };
                    row.AddChild(col);
                    // Only messages with a focus position or a subject get a clickable row that
                    // calls FocusMessage; the rest are plain wrapped labels.
                    if (m.Focus.HasValue || m.Subject != null)
                    {
                        var b = Ui.RowButton(Loc.T(m.Text), () => FocusMessage(msg), 13);
                        b.AutowrapMode = TextServer.AutowrapMode.WordSmart;
                        b.SizeFlagsHorizontal = Control.SizeFlags.ExpandFill;
                        row.AddChild(b);
                    }
                    else
                    {
                        row.AddChild(Ui.Label(Loc.T(m.Text), 13, Ui.Ink, false, true));
                    }
                    l.AddChild(row);
                }
            });
        }

    }
}
