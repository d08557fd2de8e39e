/*
 * Shows open offers as a floating stack of cards at the bottom right, and builds the bookings
 * window. RebuildOffers runs whenever W raises OffersChanged: it drops the old cards and their
 * binds and creates fresh ones. The same card builder serves both places, but only floating cards
 * can fold, and their fold state is kept by offer id in _foldedOffers. The bookings window uses
 * LiveList keys, so each list is rebuilt only when its key string changes.
 */
using System;
using System.Linq;
using CampingManager.Audio;
using CampingManager.Content;
using CampingManager.Core;
using CampingManager.Sim;
using Godot;

namespace CampingManager.UI;

public sealed partial class GameUI
{
    // Offers float above the toolbar. They do not steal the click: only the card itself
    // takes the mouse.
    private void BuildOffers()
    {
        _offers = Ui.VBox(8);
        // Anchored bottom right and growing left and up, the stack is 360 wide, 12 in from the
        // right edge and 100 above the bottom.
        _offers.SetAnchorsAndOffsetsPreset(LayoutPreset.BottomRight);
        _offers.GrowHorizontal = GrowDirection.Begin;
        _offers.GrowVertical = GrowDirection.Begin;
        _offers.OffsetRight = -12;
        _offers.OffsetBottom = -100;
        _offers.OffsetLeft = -12 - 360;
        _offers.CustomMinimumSize = new Vector2(360, 0);
        _offers.MouseFilter = MouseFilterEnum.Ignore;
        AddChild(_offers);
        // Each call adds these handlers again, so this setup must run only once.
        W.OffersChanged += RebuildOffers;
        W.SeasonReported += ShowSeasonReport;
        RebuildOffers();
    }

    private void RebuildOffers()
    {
        // Binds are cleared before the cards they point at are freed.
        _offerBinds.Clear();
        Ui.Clear(_offers);
        foreach (Offer o in W.OpenOffers) _offers.AddChild(OfferCard(o, _offerBinds, true));
        // One immediate run fills each new card's clock without waiting for the next bind pass.
        _offerBinds.Run();
        // The bookings window lists the same offers; follow along.
        if (_windowId == "bookings") _winRebuild?.Invoke(true);
    }

    private string OfferClock(Offer o)
    {
        // Fifteen units of SimTime count as one hour here, so 45 units read "3h" and 7.5 units
        // read "30 min". The value is clamped at 0 once an offer expires.
        float hours = MathF.Max(0, (o.Expires - W.SimTime) / Clock.SecondsPerHour);
        string left = hours >= 1 ? Loc.F("{0:0}h", hours) : Loc.F("{0:0} min", hours * 60);
        // Choices[o.Ignored] is the answer named as the outcome if the player does not reply.
        return Loc.F("Answer within {0} (or it's \"{1}\")", left, Loc.T(o.Choices[o.Ignored]));
    }

    private Control OfferCard(Offer o, Binds binds, bool foldable)
    {
        var panel = new PanelContainer { MouseFilter = MouseFilterEnum.Stop };
        StyleBoxFlat style = Ui.Box(new Color(Ui.Paper, 0.97f), 6, 10, Ui.Orange);
        style.BorderWidthLeft = 5;
        panel.AddThemeStyleboxOverride("panel", style);
        VBoxContainer box = Ui.VBox(5);
        panel.AddChild(box);
        var head = Ui.HBox(6);
        Label title = Ui.Label("📨 " + Loc.T(o.Title), 15, Ui.Ink, true, true);
        title.SizeFlagsHorizontal = SizeFlags.ExpandFill;
        head.AddChild(title);
        bool folded = foldable && _foldedOffers.Contains(o.Id);
        if (foldable)
        {
            Button fold = Ui.Button(folded ? "+" : "–", () =>
            {
                // Remove returns false when the card was not folded, so the card is added instead,
                // which toggles the state.
                if (!_foldedOffers.Remove(o.Id)) _foldedOffers.Add(o.Id);
                // The card has to be rebuilt to show or hide the text and to swap the button.
                RebuildOffers();
            }, 12, folded ? Loc.T("Show the details") : Loc.T("Fold it away (you still have to answer)"));
            fold.CustomMinimumSize = new Vector2(28, 26);
            fold.SizeFlagsVertical = SizeFlags.ShrinkBegin;
            head.AddChild(fold);
        }
        box.AddChild(head);
        if (!folded) box.AddChild(Ui.Label(Loc.T(o.Text), 13, Ui.Ink, wrap: true));
        box.AddChild(binds.Text(Ui.Label("", 12, Ui.InkSoft, wrap: true), () => OfferClock(o)));
        var choices = new HFlowContainer { MouseFilter = MouseFilterEnum.Ignore };
        choices.AddThemeConstantOverride("h_separation", 6);
        choices.AddThemeConstantOverride("v_separation", 6);
        for (int i = 0; i < o.Choices.Length; i++)
        {
            // The copy gives each button its own index; capturing i would leave every button with
            // the loop's final value.
            int choice = i;
            Button b = Ui.Button(Loc.T(o.Choices[i]), () =>
            {
                Sfx.Play(Snd.UiClick);
                // Resolving drops the fold state, so ids of answered offers do not stay in the
                // set.
                _foldedOffers.Remove(o.Id);
                W.Resolve(o, choice);
            }, 13);
            b.SizeFlagsHorizontal = SizeFlags.ExpandFill;
            choices.AddChild(b);
        }
        box.AddChild(choices);
        return panel;
    }

    private void BookingsWindow()
    {
        WLabel(Loc.T("Offers turn up during the day. Answer them here or on the cards above the toolbar. Group bookings pay a bonus if everything they asked for is ready and everyone gets a pitch. On their arrival day, reception holds pitches for them from six the evening before."),
            13, Ui.InkSoft);
        _winBody.AddChild(_winBinds.Text(Ui.Label("", 14, Ui.Ink, true, true),
            () => W.BoostMul > 1.01f ? Loc.F("📣 Advertising: {0:0}% more visitors for another {1:0} hours.", W.BoostMul * 100 - 100, W.BoostHoursLeft) : ""));
        WSection(Loc.T("Waiting for an answer"));
        var offers = Ui.VBox(8);
        _winBody.AddChild(offers);
        // The key holds the open offer ids plus the count of elapsed hours. The cards' own binds
        // run only once here, so the hour term is what refreshes their clocks.
        LiveList(offers, () => string.Join(",", W.OpenOffers.Select(o => o.Id)) + "@" + ((int)(W.SimTime / Clock.SecondsPerHour)), l =>
        {
            var offerBinds = new Binds();
            if (W.OpenOffers.Count == 0) l.AddChild(Ui.Label(Loc.T("Nothing right now. The phone is suspiciously quiet."), 14, Ui.InkSoft));
            foreach (Offer o in W.OpenOffers) l.AddChild(OfferCard(o, offerBinds, false));
            offerBinds.Run();
        });
        WSection(Loc.T("Group bookings"));
        var list = Ui.VBox(8);
        _winBody.AddChild(list);
        // The key tracks each booking's state flags plus the structure count and the free unit
        // count, because the listed needs and unit totals depend on what is built and occupied.
        LiveList(list, () => string.Join(",", W.Bookings.Select(b => $"{b.Id}{b.Started}{b.Settled}{b.CheckedIn}{b.TurnedAway}")) + W.Structures.Count + "@" + W.CountUnits(true), l =>
        {
            if (W.Bookings.Count == 0) l.AddChild(Ui.Label(Loc.T("No group bookings yet. Accept one when it turns up."), 14, Ui.InkSoft, wrap: true));
            foreach (Booking b in W.Bookings.AsEnumerable().Reverse())
            {
                var card = Ui.Panel(new Color("fffaf0"), 10, 10, 2);
                VBoxContainer box = Ui.VBox(3);
                card.AddChild(box);
                // A settled booking shows its outcome and a started one shows check-in progress.
                // Otherwise the arrival day is shown: today 4 with arrival on day 7 gives "in 3
                // days".
                string when = b.Settled ? Loc.T(b.Outcome)
                    : b.Started ? Loc.F("Arriving now: {0} of {1} parties checked in", b.CheckedIn, b.Parties)
                    : b.ArriveDay == W.Clock.Day + 1 ? Loc.T("Arriving tomorrow")
                    : Loc.F("Arriving on day {0} (in {1} days)", b.ArriveDay, b.ArriveDay - W.Clock.Day);
                box.AddChild(Ui.Label(Loc.T(b.Name), 15, Ui.Ink, true, true));
                string group = Loc.T(Tribes.Get(b.Tribe).Name);
                string fee = MathUtil.Money(b.FeePerParty);
                // A separate format is used for a single night.
                string info = b.Nights == 1
                    ? Loc.F("{0} parties of {1} · {2} night · {3} bonus per party · {4}", b.Parties, group, b.Nights, fee, when)
                    : Loc.F("{0} parties of {1} · {2} nights · {3} bonus per party · {4}", b.Parties, group, b.Nights, fee, when);
                // Settled bookings whose needs were not met show their line in the Bad colour.
                box.AddChild(Ui.Label(info, 13, b.Settled && !b.NeedsMet ? Ui.Bad : Ui.InkSoft, wrap: true));
                if (!b.Settled)
                {
                    for (int i = 0; i < b.Needs.Count; i++)
                    {
                        // A need counts as met when W.Has is true for any one of its alternatives.
                        bool got = b.Needs[i].Any(W.Has);
                        box.AddChild(Ui.Label((got ? "✔" : "○") + " " + Loc.T(b.NeedNames[i]), 13, got ? Ui.Good : Ui.Bad, got));
                    }
                    int free = W.CountUnits(true);
                    box.AddChild(Ui.Label(Loc.F("Pitches and rooms: {0} in total, {1} free right now", W.CountUnits(false), free), 13, Ui.InkSoft));
                }
                l.AddChild(card);
            }
        });
    }
}
