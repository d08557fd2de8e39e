/*
 * Builds the season report card and the Seasons, rules and research screens as parts of GameUI,
 * reading everything from the world W. ShowSeasonReport places a standalone full-screen overlay
 * that removes itself when its button is clicked. The other screens add rows to the shared window
 * body _winBody. They register callbacks on _winBinds that re-read W each time they run, so
 * controls built once can show current values. The research list is the exception: LiveList
 * rebuilds it whenever a summary key changes, and ScienceRow builds each project row from the
 * research state.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CampingManager.Core;
using CampingManager.Sim;
using CampingManager.UI;
using CampingManager.View;
using Godot;
using Button = Godot.Button;
using Color = Godot.Color;
using HBoxContainer = Godot.HBoxContainer;
using HSeparator = Godot.HSeparator;
using StringName = Godot.StringName;
using Timer = Godot.Timer;
using Vector2 = Godot.Vector2;
using VBoxContainer = Godot.VBoxContainer;

namespace CampingManager.UI
{
    public sealed partial class GameUI
    {
        // --------------------------------------------------------------------
        // SEASON REPORT CARD (the season just ended)
        // --------------------------------------------------------------------
        private void ShowSeasonReport(SeasonReport r)
        {
            // When the game is not interactive the method returns before building anything, so
            // this report is never shown.
            if (!_g.Interactive) return;
            // Stop on a full-rect container swallows mouse input, so the map underneath cannot be
            // clicked while the card is up.
            var center = new CenterContainer { MouseFilter = MouseFilterEnum.Stop };
            center.SetAnchorsAndOffsetsPreset(LayoutPreset.FullRect);
            // The overlay hangs directly off GameUI rather than the window host, and only the
            // button below frees it.
            AddChild(center);
            var pane = Ui.Panel(null, 16, 22, 14);
            center.AddChild(pane);
            var columns = Ui.HBox(22);
            pane.AddChild(columns);
            var v = Ui.VBox(8);
            // The minimum width of 480 keeps the figures column from collapsing next to whatever
            // AddReportAd places in the same row.
            v.CustomMinimumSize = new Vector2(480, 0);
            columns.AddChild(v);
            AddReportAd(columns);

            // The heading uses the report's own season and year, not the world's current ones.
            v.AddChild(Ui.Heading(Loc.F("{0} {1} report card, year {2}", World.IconOf(r.Season), Loc.T(World.NameOf(r.Season)), r.Year), 26, Ui.Orange));
            var gradeRow = Ui.HBox(16);
            var gradeLabel = Ui.Label(r.Grade, 64, GradeColor(r.Grade), true);
            gradeLabel.AddThemeFontOverride("font", Ui.Title);
            gradeRow.AddChild(gradeLabel);
            // The prize sentence is added only when Award is above zero; with an award of 0 the
            // label holds just the verdict.
            var verdictCol = Ui.Label(Loc.T(r.Verdict) + (r.Award > 0 ? "\n\n" + Loc.F("The tourist board sends {0} to say well done.", MathUtil.Money(r.Award)) : ""), 15, Ui.Ink, wrap: true);
            verdictCol.SizeFlagsHorizontal = SizeFlags.ExpandFill;
            verdictCol.CustomMinimumSize = new Vector2(360, 0);
            gradeRow.AddChild(verdictCol);
            v.AddChild(gradeRow);

            // Row is the local function defined after the return; it appends to v, so the rows
            // appear in the order of these calls.
            Row(Loc.T("Guests welcomed"),      $"{r.Guests}");
            Row(Loc.T("Takings"),              MathUtil.Money(r.Takings));
            Row(Loc.T("Running costs"),        MathUtil.Money(r.Costs));
            Row(Loc.T("Profit (before building)"), MathUtil.Money(r.Profit));
            // For example, a rating of 3.87 shows as "3.9".
            Row(Loc.T("Rating"),               Loc.F("{0} {1:0.0} ({2} new reviews)", Ui.Stars(r.Rating), r.Rating, r.Reviews));
            // Happiness is printed as is, without multiplying by 100, so 72.6 becomes "73%".
            Row(Loc.T("Average happiness"),    $"{r.Happiness:0}%");
            Row(Loc.T("Best earner"),          Loc.T(r.BestEarner));
            Row(Loc.T("Most praised"),         Loc.T(r.TopPraise));
            Row(Loc.T("Most complained about"), Loc.T(r.TopComplaint));
            Row(Loc.T("Most missed"),          Loc.T(r.TopMissing));
            // The tip uses W.Season, the season now starting, while the heading uses r.Season, the
            // one that ended.
            v.AddChild(Ui.Label(NextSeasonTip(W.Season), 13, Ui.InkSoft, wrap: true));
            // Freeing the overlay also frees every control inside it.
            v.AddChild(Ui.Button(Loc.F("On to {0}", Loc.LowerFirst(Loc.T(W.SeasonName))), () => center.QueueFree(), 17));
            return;

            void Row(string key, string val)
            {
                // The key label expands to fill the row, which pushes the value label to the right
                // edge.
                var hb = Ui.HBox(8);
                var l  = Ui.Label(key, 14, Ui.InkSoft);
                l.SizeFlagsHorizontal = SizeFlags.ExpandFill;
                hb.AddChild(l);
                hb.AddChild(Ui.Label(val, 14, Ui.Ink));
                v.AddChild(hb);
            }
        }

        /// <summary>
        /// Any grade outside A to D, including an unexpected string, gets the Bad colour.
        /// </summary>
        private static Color GradeColor(string g) => g switch
        {
            "A" => Ui.Good,
            "B" => Ui.ForestLight,
            "C" => Ui.Gold,
            "D" => Ui.Orange,
            _   => Ui.Bad,
        };

        // Teaches the loop without a tutorial: what each season brings, and a reason
        // to come back.
        private static string NextSeasonTip(Season s) => s switch
        {
            Season.Spring => Loc.T("Coming up: spring. Retirees, hikers and anglers return. Boules, bakeries and a quiet corner go down well."),
            Season.Summer => Loc.T("Coming up: summer. The busiest season. Families want pools and ice cream, ravers want a bar and a stage, and everyone pays a little more."),
            Season.Autumn => Loc.T("Coming up: autumn. Fewer families, more couples and walkers. Restaurants, laundrettes and bike hire earn their keep."),
            _             => Loc.T("Coming up: winter. Half the guests, cheaper upkeep and faster research. Build, plan and get ready for summer."),
        };
        // --------------------------------------------------------------------
        private void SeasonsSection()
        {
            WSection(Loc.T("Seasons"));
            // The 7 here must match the 7 in the Now line below; both are written as literals.
            WLabel(Loc.F("A year is four seasons of {0} days. Each ends with a report card from the tourist board: A and B grades come with prize money.", 7), 13, Ui.InkSoft);
            // The value is passed as a function, so KeyValue can read it from W again rather than
            // keep a fixed string.
            KeyValue(_winBody, Loc.T("Now"), () => Loc.F("{0} {1}, day {2} of {3}, year {4}", W.SeasonIcon, Loc.T(W.SeasonName), W.SeasonDay, 7, W.Year), 220);
            // SeasonDemand is a fraction: 0.85 shows as "85% of normal".
            KeyValue(_winBody, Loc.T("Demand this season"), () => Loc.F("{0:0}% of normal", 100f * W.SeasonDemand), 220);
            // With no reports yet, a placeholder is shown and the history list is skipped.
            if (W.SeasonReports.Count == 0)
            {
                WLabel(Loc.T("No report cards yet."), 13, Ui.InkSoft);
                return;
            }
            // The list is newest first and holds at most 8 rows: with 11 reports, rows show
            // reports 11 down to 4.
            foreach (var rep in W.SeasonReports.AsEnumerable().Reverse().Take(8))
            {
                var row = Ui.HBox(10);
                var g = Ui.Label(rep.Grade, 20, GradeColor(rep.Grade), true);
                // The fixed width of 26 keeps the text after each grade letter aligned from row to
                // row.
                g.CustomMinimumSize = new Vector2(26, 0);
                row.AddChild(g);
                // These rows are plain labels with no binding, so a new report appears only when
                // this section is built again.
                row.AddChild(Ui.Label(Loc.F("{0} {1}, year {2}: {3} guests, profit {4}, {5:0.0}★", World.IconOf(rep.Season), Loc.T(World.NameOf(rep.Season)), rep.Year, rep.Guests, MathUtil.Money(rep.Profit), rep.Rating), 14, Ui.Ink, wrap: true));
                _winBody.AddChild(row);
            }
        }

        // --------------------------------------------------------------------
        private void PoliciesWindow()
        {
            WLabel(Loc.T("Your camp, your rules. Every rule helps somebody and annoys somebody else, and you can change your mind whenever you like. The guests will let you know how it went."), 13, Ui.InkSoft);
            WSection(Loc.T("Advertising"));
            var ads = Ui.HBox(4);
            // There is one button per ad level, and index i is the level passed to SetAdvertising;
            // level 0 is shown as "None" with no price.
            var adButtons = new Button[Policies.AdNames.Length];
            for (int i = 0; i < adButtons.Length; i++)
            {
                // A for loop shares one i across iterations, so each closure needs its own copy;
                // otherwise every button would pass the final value.
                int lvl = i;
                var b = Ui.Button(i == 0 ? Loc.T("None") : Loc.T(Policies.AdNames[i]) + "\n" + Loc.F("{0}/day", MathUtil.Money(Policies.AdCost[i])),
                    () => W.SetAdvertising(lvl), 13, Loc.T(Policies.AdTips[i]));
                // In toggle mode a click flips the button's own pressed state, and the binding
                // below then corrects it.
                b.ToggleMode = true;
                b.SizeFlagsHorizontal = SizeFlags.ExpandFill;
                b.CustomMinimumSize = new Vector2(0, 46);
                ads.AddChild(b);
                adButtons[i] = b;
            }
            // SetPressedNoSignal changes the state without firing the button's action, and only
            // the button whose index equals W.Advertising is left pressed.
            _winBinds.Add(() => { for (int i = 0; i < adButtons.Length; i++) adButtons[i].SetPressedNoSignal(W.Advertising == i); });
            _winBody.AddChild(ads);
            // AdTips is indexed by W.Advertising, so Advertising has to stay within that array's
            // range.
            KeyValue(_winBody, Loc.T("Right now"), () => Loc.T(Policies.AdTips[W.Advertising]), 220);
            KeyValue(_winBody, Loc.T("Visitors who want to come"), () =>
            {
                // Every unit of every structure is counted, and the free ones are counted
                // separately.
                int pitches = 0, free = 0;
                foreach (var s in W.Structures)
                foreach (var u in s.Units) { pitches++; if (u.Free) free++; }
                // The zero-pitch case is checked first; for example, 12 units with 3 free reads "3
                // of 12 pitches and rooms free".
                string cap = pitches == 0 ? Loc.T("no pitches yet") : free == 0 ? Loc.T("you are full, so advertising is wasted today") : Loc.F("{0} of {1} pitches and rooms free", free, pitches);
                return Loc.F("about {0:0} parties a day  ·  {1}", W.ExpectedDailyParties(), cap);
            }, 220);

            WSection(Loc.T("House rules"));
            foreach (var p in Policies.All)
            {
                var id = p.Id;
                var row = Ui.HBox(10);
                var col = Ui.VBox(0);
                col.SizeFlagsHorizontal = SizeFlags.ExpandFill;
                var name = Ui.Label(p.Icon + "  " + Loc.T(p.Name), 15, Ui.Ink, true);
                col.AddChild(name);
                col.AddChild(Ui.Label(Loc.T(p.Desc), 12, Ui.InkSoft, wrap: true));
                col.AddChild(Ui.Label("＋ " + Loc.T(p.Pro), 13, Ui.Good, wrap: true));
                col.AddChild(Ui.Label("－ " + Loc.T(p.Con), 13, Ui.Bad, wrap: true));
                row.AddChild(col);
                // The click flips the rule's current state, repealing it if enacted and enacting
                // it otherwise; the starting text "Enact" is corrected by the binding below.
                var toggle = Ui.Button(Loc.T("Enact"), () => W.SetPolicy(id, !W.Enacted(id)), 14);
                toggle.CustomMinimumSize = new Vector2(104, 40);
                toggle.SizeFlagsVertical = SizeFlags.ShrinkCenter;
                row.AddChild(toggle);
                _winBinds.Add(() =>
                {
                    bool on = W.Enacted(id);
                    string want = on ? Loc.T("✔ In force") : Loc.T("Enact");
                    // The text is written only when it differs, so each refresh does not set the
                    // same string again.
                    if (toggle.Text != want) toggle.Text = want;
                    toggle.TooltipText = on ? Loc.T("Click to repeal") : Loc.T("Click to bring it in");
                    name.AddThemeColorOverride("font_color", on ? Ui.Good : Ui.Ink);
                });
                _winBody.AddChild(row);
                // Ignore lets mouse events pass through the separator instead of being taken by
                // it.
                _winBody.AddChild(new HSeparator { MouseFilter = MouseFilterEnum.Ignore });
            }
            WSection(Loc.T("What the rules brought in today"));
            var income = Ui.Label("", 13, Ui.InkSoft, wrap: true);
            _winBinds.Text(income, () =>
            {
                var sb = new System.Text.StringBuilder();
                // The lookup keys are the values Loc.N returns, which must match the keys used in
                // W.Eco.Today; Loc.T is applied only for display.
                foreach (string n in new[] { Loc.N("Tips"), Loc.N("Pay-per-flush"), Loc.N("Wind power"), Loc.N("Honey"), Loc.N("Visitors' tips") })
                    if (W.Eco.Today.In.TryGetValue(n, out float v) && v > 0) sb.Append($"{Loc.T(n)} {MathUtil.MoneyExact(v)}   ");
                foreach (string n in new[] { Loc.N("Advertising"), Loc.N("Loo roll") })
                    if (W.Eco.Today.Out.TryGetValue(n, out float v) && v > 0) sb.Append($"{Loc.T(n)} -{MathUtil.MoneyExact(v)}   ");
                return sb.Length > 0 ? sb.ToString() : Loc.T("Nothing yet.");
            });
            _winBody.AddChild(income);
        }

        // --------------------------------------------------------------------
        private static string BranchIcon(string branch) => branch switch
        {
            "Hospitality"  => "☕",
            "Engineering"  => "🔧",
            "Leisure"      => "🎡",
            "Mad Science"  => "🧪",
            _              => "🌿",
        };

        /// <summary>
        /// Produces a one-line research status: all known or idle when nothing is current, a
        /// no-funding warning when the rate is zero or below, and otherwise the project name with
        /// its percentage.
        /// </summary>
        private string ResearchLine()
        {
            var rs = W.Research;
            // The pattern both checks for null and binds the current project id.
            if (rs.Current is not { } id) return rs.Known.Count == Sciences.All.Count ? Loc.T("everything known") : Loc.T("idle - pick a project");
            if (W.ResearchRate <= 0f) return Loc.F("{0}: no funding!", Loc.T(Sciences.Get(id).Name));
            // Fraction is scaled by 100, so 0.42 shows as "42%".
            return $"{Loc.T(Sciences.Get(id).Name)} {rs.Fraction * 100:0}%";
        }

        private void ScienceWindow()
        {
            // Every closure below holds this rs, read once when the window is built.
            var rs = W.Research;
            WLabel(Loc.T("Fund your boffins and they find things out: new buildings, and permanent bonuses for the whole camp. Queue a project and its missing prerequisites go in front of it. Funding is only charged while something is queued."), 13, Ui.InkSoft);

            WSection(Loc.T("Funding"));
            var rowF = Ui.HBox(4);
            var fundButtons = new Button[Research.FundingNames.Length];
            for (int i = 0; i < fundButtons.Length; i++)
            {
                int lvl = i;
                var b = Ui.Button(i == 0 ? Loc.T("None") : Loc.T(Research.FundingNames[i]) + "\n" + Loc.F("{0}/day", MathUtil.Money(Research.FundingCost[i])),
                    () => W.SetFunding(lvl), 13, Loc.F("{0:0.#} research points per hour", Research.FundingPoints[i]));
                b.ToggleMode = true;
                b.SizeFlagsHorizontal = SizeFlags.ExpandFill;
                b.CustomMinimumSize = new Vector2(0, 46);
                rowF.AddChild(b);
                fundButtons[i] = b;
            }
            _winBinds.Add(() => { for (int i = 0; i < fundButtons.Length; i++) fundButtons[i].SetPressedNoSignal(rs.Funding == i); });
            _winBody.AddChild(rowF);

            KeyValue(_winBody, Loc.T("Research rate"), () =>
            {
                // The shed count in the label is capped at 6, so 8 sheds reads "(incl. 6 Boffin
                // Sheds)"; Loc.P picks the singular or plural form.
                int sheds = Math.Min(6, W.CountOf(BuildKind.BoffinShed));
                return Loc.F("{0:0.#} points/hour", W.ResearchRate) + "  " + (sheds > 0 ? Loc.P(sheds, "(incl. {0} Boffin Shed)", "(incl. {0} Boffin Sheds)") : Loc.T("(build Boffin Sheds for more)"));
            }, 220);

            KeyValue(_winBody, Loc.T("Current project"), () =>
            {
                if (rs.Current is not { } id) return Loc.T("nothing - pick one below");
                var sci = Sciences.Get(id);
                float eta = W.ResearchEta;
                // ETA is in hours: infinity or zero and below reads as never, under 24 reads as
                // hours, and otherwise as days, so 36 becomes "about 1.5 days".
                string when = float.IsInfinity(eta) || eta <= 0 ? Loc.T("never, at this funding") : eta < 24 ? Loc.F("about {0:0} h", eta) : Loc.F("about {0:0.#} days", eta / 24f);
                return Loc.F("{0}  ·  {1:0}/{2:0} pts  ·  {3}", Loc.T(sci.Name), rs.Progress, sci.Cost, when);
            }, 220);
            var barRow = Ui.HBox(8);
            // The 220 spacer matches the 220 passed to KeyValue, which lines the bar up under the
            // values.
            barRow.AddChild(Ui.Spacer(220, 0));
            var bar = Ui.Bar(0f, Ui.Sky, 340, 14);
            // The bar is given Fraction times 100.
            _winBinds.Bar(bar, () => rs.Fraction * 100f);
            barRow.AddChild(bar);
            _winBody.AddChild(barRow);
            KeyValue(_winBody, Loc.T("Known"), () => Loc.F("{0} of {1}  ·  {2:0} points spent so far", rs.Known.Count, Sciences.All.Count, rs.PointsTotal), 220);

            // Rebuilt only when what it shows changes.
            var box = Ui.VBox(4);
            _winBody.AddChild(box);
            // The key joins the known count, the queue order and whether money is above zero, for
            // example "5|a,b|True"; a change in progress alone does not rebuild the list.
            LiveList(box, () => $"{rs.Known.Count}|{string.Join(",", rs.Queue)}|{W.Eco.Money > 0}", list =>
            {
                // Branches are listed in Sciences.Branches order, and within each branch projects
                // are sorted by tier, then cost; a project whose branch is not in that list does
                // not appear.
                foreach (string branch in Sciences.Branches)
                {
                    list.AddChild(Ui.Spacer(0, 6));
                    list.AddChild(Ui.Label(BranchIcon(branch) + "  " + Loc.T(branch).ToUpperInvariant(), 13, Ui.Orange, true));
                    list.AddChild(new HSeparator { MouseFilter = MouseFilterEnum.Ignore });
                    foreach (var sci in Sciences.All.Where(s => s.Branch == branch).OrderBy(s => s.Tier).ThenBy(s => s.Cost))
                        list.AddChild(ScienceRow(sci));
                }
            });
        }

        /// <summary>
        /// The right-hand control depends on the project's state: a Known label, a queue position
        /// with Cancel, or a Research button.
        /// </summary>
        private Control ScienceRow(ScienceDef sci)
        {
            var rs    = W.Research;
            var id    = sci.Id;
            bool have = rs.Has(id);
            // IndexOf gives -1 when the project is not queued, and position 0 is the one being
            // researched.
            int queuedAt = rs.Queue.IndexOf(id);
            var row = Ui.HBox(10);
            var txt = Ui.VBox(0);
            txt.SizeFlagsHorizontal = SizeFlags.ExpandFill;
            // There are tier filled dots followed by hollow ones up to 4, so tier 2 gives ●●○○; a
            // tier above 4 gives only filled dots.
            string dots = new string('●', sci.Tier) + new string('○', Math.Max(0, 4 - sci.Tier));
            var heading   = Ui.Label(Loc.F("{0}   {1}   {2:0} pts", Loc.T(sci.Name), dots, sci.Cost), 15, have ? Ui.Good : Ui.Ink, true);
            txt.AddChild(heading);
            txt.AddChild(Ui.Label(Loc.T(sci.Desc), 12, Ui.InkSoft, wrap: true));
            txt.AddChild(Ui.Label(Loc.T(sci.Effect), 13, Ui.Ink, wrap: true));
            var missing = sci.Requires.Where(r => !rs.Has(r)).Select(r => Loc.T(Sciences.Get(r).Name)).ToArray();
            // The list of unmet prerequisites is shown only for projects not yet known.
            if (!have && missing.Length > 0)
                txt.AddChild(Ui.Label(Loc.F("Needs: {0}", string.Join(", ", missing)), 12, Ui.Orange, wrap: true));
            row.AddChild(txt);
            Control action;
            if (have)
            {
                action = Ui.Label(Loc.T("✔ Known"), 14, Ui.Good, true);
            }
            else if (queuedAt >= 0)
            {
                var v = Ui.VBox(2);
                // Later positions are shown 1-based, so queue index 2 reads "Queued #3".
                v.AddChild(Ui.Label(queuedAt == 0 ? Loc.T("🔬 Researching") : Loc.F("Queued #{0}", queuedAt + 1), 13, Ui.Sky, true));
                v.AddChild(Ui.Button(Loc.T("Cancel"), () => W.UnqueueScience(id), 12));
                action = v;
            }
            else
            {
                int extra = 0;
                // Counts the entries of Sciences.Closure(id, Known) that are not yet known, and
                // shows that number on the button.
                foreach (var q in Sciences.Closure(id, W.Research.Known)) if (!W.Research.Has(q)) extra++;
                // front: true puts the project at the head of the queue.
                var b = Ui.Button(extra > 0 ? Loc.F("Research\n(+{0} first)", extra) : Loc.T("Research"), () => W.QueueScience(id, front: true), 13);
                b.CustomMinimumSize = new Vector2(110, 40);
                action = b;
            }
            // ShrinkCenter centres the control vertically against the taller text column.
            action.SizeFlagsVertical = SizeFlags.ShrinkCenter;
            row.AddChild(action);
            return row;
        }


    }
}
