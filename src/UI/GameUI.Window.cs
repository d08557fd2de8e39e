/*
 * Builds the pop-in management windows over the campsite view and fills them per topic. OpenWindow
 * replaces any open window with a centered panel that has a title row and a vertically scrolling
 * body, then calls one builder chosen by id. Builders append rows to _winBody and register live
 * text or refresh actions with _winBinds; lists that are costly to rebuild go through LiveList,
 * which chains itself onto _winRebuild. The finance builder reads the economy object for cash,
 * loan, today's totals, a ten-day profit chart and price steppers, and the reviews builder shows
 * the rating and the newest reviews.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CampingManager.Audio;
using CampingManager.Content;
using CampingManager.Core;
using CampingManager.Sim;
using Godot;

namespace CampingManager.UI;

/// <summary>Pop-in windows for the management topics of the campsite.</summary>
public sealed partial class GameUI : Control
{
    private void OpenWindow(string id)
    {
        // The current window is closed before _windowId, _window, _winScroll and _winBody are
        // overwritten with the new one.
        CloseWindow();
        Sfx.Play(Snd.UiOpen);
        _windowId = id;
        var rect = GetViewportRect().Size;
        _window = Ui.Panel(bg: null, radius: 14, pad: 16);
        _window.SetAnchorsAndOffsetsPreset(LayoutPreset.Center);
        _window.GrowHorizontal = GrowDirection.Both;
        _window.GrowVertical = GrowDirection.Both;
        AddChild(_window);
        // Taking the hint panel's index inserts the window just before it in the child order, so
        // the hint panel draws after the window.
        MoveChild(_window, _hintPanel.GetIndex());   // behind the hint bar
        var root = Ui.VBox(8);
        _window.AddChild(root);
        var head = Ui.HBox(6);
        var title = Ui.Heading("", 24);
        title.SizeFlagsHorizontal = SizeFlags.ExpandFill;
        head.AddChild(title);
        var close = Ui.Button("✕", CloseWindow, 14, Loc.T("Close"));
        close.CustomMinimumSize = new Vector2(34, 34);
        head.AddChild(close);
        root.AddChild(head);
        _winScroll = new ScrollContainer { HorizontalScrollMode = ScrollContainer.ScrollMode.Disabled };
        // The height is the viewport height minus 260, capped at 560: a 720-high viewport gives
        // 460, and a 900-high one gives 560 instead of 640.
        _winScroll.CustomMinimumSize = new Vector2(620, Math.Min(560f, rect.Y - 260f));
        root.AddChild(_winScroll);
        _winBody = Ui.VBox(6);
        _winBody.SizeFlagsHorizontal = SizeFlags.ExpandFill;
        _winScroll.AddChild(_winBody);
        // Any id not listed here gets the help title, matching the default branch of the builder
        // switch below.
        title.Text = id switch
        {
            "finances" => Loc.T("💰 Finances"),
            "reviews" => Loc.T("⭐ Pitch & Moan"),
            "guests" => Loc.T("👥 Guests"),
            "staff" => Loc.T("🧹 Staff"),
            "attractions" => Loc.T("🏖 Attractions"),
            "goals" => Loc.T("🎯 Goals and seasons"),
            "bookings" => Loc.T("📋 Offers and group bookings"),
            "milestones" => Loc.T("🏅 Milestones"),
            "messages" => Loc.T("📜 Camp log"),
            "science" => Loc.T("🔬 Science"),
            "policies" => Loc.T("⚖ House rules"),
            _ => Loc.T("❓ How to run a campsite"),
        };
        // Every builder writes into _winBody, so this must run after the body is created above.
        switch (id)
        {
            case "finances": FinanceWindow(); break;
            case "reviews": ReviewsWindow(); break;
            case "guests": GuestsWindow(); break;
            case "staff": StaffWindow(); break;
            case "attractions": AttractionsWindow(); break;
            case "goals": GoalsWindow(); break;
            case "bookings": BookingsWindow(); break;
            case "milestones": MilestonesWindow(); break;
            case "messages": MessagesWindow(); break;
            case "science": ScienceWindow(); break;
            case "policies": PoliciesWindow(); break;
            default: HelpWindow(); break;
        }
        // Binds are run once right after building, and the forced rebuild makes every LiveList
        // fill at once, skipping its throttle and signature checks.
        _winBinds.Run();
        _winRebuild?.Invoke(true);
    }

    // Window content helpers ------------------------------------------------------------

    private Label WLabel(string text, int size = 14, Color? c = null, bool bold = false)
    {
        // The label goes straight into the current window body, so it only works while a window is
        // being built.
        var l = Ui.Label(text, size, c ?? Ui.Ink, bold, true);
        _winBody.AddChild(l);
        return l;
    }

    /// <summary>
    /// A section header is a small spacer, the name in capitals and a separator that ignores the
    /// mouse.
    /// </summary>
    private void WSection(string name)
    {
        _winBody.AddChild(Ui.Spacer(0, 6f));
        _winBody.AddChild(Ui.Label(name.ToUpperInvariant(), 13, Ui.Orange, bold: true));
        _winBody.AddChild(new HSeparator { MouseFilter = MouseFilterEnum.Ignore });
    }

    /// <summary>
    /// The value is a function handed to _winBinds, so the right column can change while the key
    /// column stays fixed. The shared key width lines values up across rows.
    /// </summary>
    private HBoxContainer KeyValue(Control parent, string key, Func<string> value, int keyWidth = 220)
    {
        var row = Ui.HBox(8);
        var k = Ui.Label(key, 14, Ui.InkSoft);
        k.CustomMinimumSize = new Vector2(keyWidth, 0);
        row.AddChild(k);
        var v = Ui.Label("", 14, Ui.Ink, bold: true);
        _winBinds.Text(v, value);
        row.AddChild(v);
        parent.AddChild(row);
        return row;
    }

    /// <summary>
    /// Each call wraps the previous _winRebuild, so several lists in one window chain, and earlier
    /// lists are handled first. An unforced call rebuilds only when at least 1.5 s have passed
    /// since this list's last rebuild, no left mouse button is held, and the signature has changed.
    /// This keeps the list from being cleared while a press on it is in progress.
    /// </summary>
    private void LiveList(VBoxContainer list, Func<string> signature, Action<VBoxContainer> fill)
    {
        string sig = null;
        // Starting at -99 lets the first unforced call pass the 1.5 s check.
        float last = -99f;
        var inner = _winRebuild;
        _winRebuild = force =>
        {
            inner?.Invoke(force);
            float now = Time.GetTicksMsec() / 1000f;
            if (!force && (now - last < 1.5f || Input.IsMouseButtonPressed(MouseButton.Left)))
            {
                return;
            }

            string next = signature();
            if (!force && next == sig)
            {
                return;
            }

            sig = next;
            // last is updated only on a real rebuild, so an unchanged signature is checked again
            // on each later call until it changes.
            last = now;
            Ui.Clear(list);
            fill(list);
        };
    }

    // Money ------------------------------------------------------------------------------

    private void FinanceWindow()
    {
        var eco = W.Eco;
        WSection(Loc.T("Wallet"));
        KeyValue(_winBody, Loc.T("Cash"), () => MathUtil.Money(eco.Money));
        // The interest figure in the text is the constant 0.3, formatted with one decimal.
        KeyValue(_winBody, Loc.T("Loan"), () => Loc.F("{0}  (interest {1:0.0}%/day)", MathUtil.Money(eco.Loan), 0.3f));
        KeyValue(_winBody, Loc.T("Camp value"), () => MathUtil.Money(W.CampValue));
        var loans = Ui.HBox(6);
        loans.AddChild(Ui.Button(Loc.T("Borrow €5,000"), () => eco.TakeLoan(5000f), tooltip: Loc.F("The bank is very friendly. Suspiciously friendly. Max {0}.", MathUtil.Money(250000f))));
        loans.AddChild(Ui.Button(Loc.T("Borrow €20,000"), () => eco.TakeLoan(20000f)));
        loans.AddChild(Ui.Button(Loc.T("Repay €5,000"), () => eco.Repay(5000f)));
        // eco.Loan is read at click time, so the whole current loan is repaid.
        loans.AddChild(Ui.Button(Loc.T("Repay all"), () => eco.Repay(eco.Loan)));
        _winBody.AddChild(loans);
        WSection(Loc.T("Today so far"));
        var day = Ui.VBox(2);
        _winBody.AddChild(day);
        KeyValue(day, Loc.T("Income"), () => MathUtil.Money(eco.Today.Income));
        KeyValue(day, Loc.T("Expenses"), () => MathUtil.Money(eco.Today.Expenses));
        // The sign is added separately and the money is formatted from the absolute value: a
        // profit of -120 shows as "-" plus the money text for 120.
        KeyValue(day, Loc.T("Profit"), () => (eco.Today.Profit >= 0 ? "+" : "-") + MathUtil.Money(MathF.Abs(eco.Today.Profit)));
        var breakdown = Ui.Label("", 13, Ui.InkSoft, wrap: true);
        _winBinds.Text(breakdown, () =>
        {
            // Entries are sorted largest first. An empty dictionary gives an empty string, which
            // is replaced by "nothing yet" below.
            string inStr = string.Join("   ", eco.Today.In.OrderByDescending(kv => kv.Value).Select(kv => Loc.T(kv.Key) + " " + MathUtil.Money(kv.Value)));
            string outStr = string.Join("   ", eco.Today.Out.OrderByDescending(kv => kv.Value).Select(kv => Loc.T(kv.Key) + " " + MathUtil.Money(kv.Value)));
            return Loc.F("In: {0}", inStr.Length > 0 ? inStr : Loc.T("nothing yet")) + "\n"
                + Loc.F("Out: {0}", outStr.Length > 0 ? outStr : Loc.T("nothing yet"));
        });
        _winBody.AddChild(breakdown);
        WSection(Loc.T("Last days (profit)"));
        var chart = new Chart();
        _winBody.AddChild(chart);
        _winBinds.Add(() =>
        {
            chart.Data.Clear();
            // Only the last ten history entries are charted: with 14 entries the first 4 are
            // skipped, and with 3 entries none are.
            foreach (var d in eco.History.Skip(Math.Max(0, eco.History.Count - 10)))
            {
                chart.Data.Add((Loc.F("Day {0}", d.Day), d.Profit));
            }

            chart.QueueRedraw();
        });
        WSection(Loc.T("Prices"));
        WLabel(Loc.T("Charge more and guests grumble about prices. Charge less and you can't afford toilet paper. Classic."), 13, Ui.InkSoft);
        // A kind can appear more than once in the catalog. Only the first def of each kind with a
        // positive price gets a row, and defs with a zero or negative price get none.
        var seen = new HashSet<BuildKind>();
        foreach (var def in BuildCatalog.All)
        {
            if (def.Price <= 0f || !seen.Add(def.Kind))
            {
                continue;
            }

            var d = def;
            var row = Ui.HBox(6);
            var name = Ui.Label(Loc.T(def.Name), 14, Ui.Ink);
            name.CustomMinimumSize = new Vector2(220, 0);
            row.AddChild(name);
            // The step depends on the catalog price, not the current one: a base price of 25 steps
            // by 5, 8 by 1, and 3 by 0.5.
            float step = def.Price >= 20f ? 5f : def.Price >= 5f ? 1f : 0.5f;
            // The new price is the current price at click time minus the step.
            var down = Ui.Button("−", () => eco.SetPrice(d.Kind, eco.PriceOf(d.Kind) - step));
            down.CustomMinimumSize = new Vector2(34, 0);
            row.AddChild(down);
            var val = Ui.Label("", 14, Ui.Ink, bold: true);
            val.CustomMinimumSize = new Vector2(150, 0);
            val.HorizontalAlignment = HorizontalAlignment.Center;
            _winBinds.Text(val, () => MathUtil.MoneyExact(eco.PriceOf(d.Kind)) + " " + Loc.T(d.PriceLabel));
            row.AddChild(val);
            var up = Ui.Button("+", () => eco.SetPrice(d.Kind, eco.PriceOf(d.Kind) + step));
            up.CustomMinimumSize = new Vector2(34, 0);
            row.AddChild(up);
            var count = Ui.Label("", 12, Ui.InkSoft);
            // The count comes from scanning every structure each time the bind is evaluated.
            _winBinds.Text(count, () => { int n = W.Structures.Count(s => s.Def.Kind == d.Kind); return n == 0 ? Loc.T("none built") : Loc.F("{0} built", n); });
            row.AddChild(count);
            _winBody.AddChild(row);
        }
    }

    // Reputation & guests ----------------------------------------------------------------

    private void ReviewsWindow()
    {
        var top = Ui.HBox(14);
        var big = Ui.Label("", 34, Ui.Gold, true);
        _winBinds.Text(big, () => Ui.Stars(W.Reviews.Rating));
        top.AddChild(big);
        var score = Ui.VBox(0);
        score.AddChild(_winBinds.Text(Ui.Label("", 22, Ui.Ink, true), () => Loc.F("{0:0.0} out of 5", W.Reviews.Rating)));
        score.AddChild(_winBinds.Text(Ui.Label("", 13, Ui.InkSoft), () => Loc.F("{0} reviews on Pitch & Moan, the internet's grumpiest campsite site", W.Reviews.Count)));
        top.AddChild(score);
        _winBody.AddChild(top);
        var list = Ui.VBox(8);
        _winBody.AddChild(list);
        // The signature is only the review count, so the list is rebuilt unforced only when
        // reviews are added or removed.
        LiveList(list, () => W.Reviews.Count.ToString(), l =>
        {
            if (W.Reviews.Count == 0)
            {
                l.AddChild(Ui.Label(Loc.T("No reviews yet. Guests write them when they leave - so somebody has to leave first."), 14, Ui.InkSoft, wrap: true));
                return;
            }

            // Reversing and then taking 30 shows the last 30 entries of All, with the last entry
            // first.
            foreach (var r in W.Reviews.All.AsEnumerable().Reverse().Take(30))
            {
                var card = Ui.Panel(new Color("fffaf0"), 10, 12, 2);
                var v = Ui.VBox(2);
                card.AddChild(v);
                var head = Ui.HBox(8);
                head.AddChild(Ui.Label(Ui.Stars(r.Stars), 16, Ui.Gold, true));
                var rt = Ui.Label(Loc.T(r.Title), 15, Ui.Ink, true, true);
                head.AddChild(rt);
                v.AddChild(head);
                v.AddChild(Ui.Label(Loc.T(r.Body), 14, Ui.Ink, false, true));
                string acc = Loc.T(Party.AccName(r.Acc));
                // Nights equal to 1 picks the singular wording, and any other value picks the
                // plural.
                string foot = r.Nights == 1
                    ? Loc.F("- {0}, {1} · day {2} · {3} night in a {4}", r.Author, Loc.T(r.AuthorLine), r.Day, r.Nights, acc)
                    : Loc.F("- {0}, {1} · day {2} · {3} nights in a {4}", r.Author, Loc.T(r.AuthorLine), r.Day, r.Nights, acc);
                if (r.Influencer)
                {
                    // The follower count uses the "#,0" format, which groups digits: 12500 shows
                    // as 12,500 with comma grouping.
                    foot += " · " + Loc.F("📣 influencer, {0:#,0} followers", r.Followers);
                }

                v.AddChild(Ui.Label(foot, 12, Ui.InkSoft, wrap: true));
                l.AddChild(card);
            }
        });
    }

    /// <summary>
    /// Turns a thought kind into display text by localizing the label from ThoughtBank.
    /// </summary>
    private static string Humanize(ThoughtKind k) => Loc.T(ThoughtBank.Label(k));
}
