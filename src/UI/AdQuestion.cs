/*
 * Shows the ads question as an overlay on a given screen and saves the answer. Open stacks a
 * dimming full-screen shade and a centred panel with the title and a language picker. Below them
 * come the explanation, the current choice if one was made, an age checkbox when real ads are not
 * already on, two answer buttons and a policy link. Either button plays a click, removes the
 * overlay, stores the choice and then calls the optional callback.
 */
using System;
using Godot;

namespace CampingManager.UI;

/// <summary>The question the game asks the first time it runs, and again in the menu whenever
/// the player wants to change their mind: may the signs along the road show real ads fetched
/// from an ad server, or only the made-up ones that ship with it.</summary>
public static class AdQuestion
{
    /// <summary>Which wording of the ads question the game shows, as a date.</summary>
    public const string TextVersion = "2026-12-16";

    /// <summary>Where to read the policy properly, which does not fit on the screen.</summary>
    public static string PolicyPage =>
        Loc.English ? $"https://www.campsite-game.example/privacy.html"
                    : $"https://www.campsite-game.example/{Loc.Code}/privacy.html";

    /// <summary>Builds the question on top of <paramref name="screen"/>. Calls
    /// <paramref name="answered"/> once the player has chosen, after the setting has been saved.</summary>
    public static Control Open(Control screen, Action answered = null)
    {
        // The shade covers the whole screen and carries everything else, so freeing it removes the
        // whole question.
        var shade = new AdQuestionShade { Color = new Color(0.05f, 0.06f, 0.05f, 0.6f), Name = "AdQuestion" };
        shade.SetAnchorsAndOffsetsPreset(Control.LayoutPreset.FullRect);
        screen.AddChild(shade);
        // The centring container ignores the mouse, so clicks outside the panel reach the shade
        // instead of stopping here.
        var center = new CenterContainer { MouseFilter = Control.MouseFilterEnum.Ignore };
        center.SetAnchorsAndOffsetsPreset(Control.LayoutPreset.FullRect);
        shade.AddChild(center);
        var panel = Ui.Panel(null, 16, 24, 14);
        center.AddChild(panel);
        var box = Ui.VBox(10);
        // A 600 px minimum width gives the wrapping labels a width to wrap at.
        box.CustomMinimumSize = new Vector2(600, 0);
        panel.AddChild(box);
        var titleRow = Ui.HBox(16);
        var title = Ui.Heading(Loc.T("May the signs show real ads?"), 26);
        // The title expands to fill the row, pushing the language picker to the right edge.
        title.SizeFlagsHorizontal = Control.SizeFlags.ExpandFill;
        titleRow.AddChild(title);
        var picker = Ui.LanguagePicker();
        picker.SizeFlagsVertical = Control.SizeFlags.ShrinkCenter;
        titleRow.AddChild(picker);
        box.AddChild(titleRow);
        box.AddChild(Ui.Label(Loc.T("The billboards in this game can carry real ads, or they can stick to made-up ones about geese and tent pegs. It's up to you. The game plays the same either way."), 15, Ui.Ink, false, true));
        box.AddChild(Ui.Label(Loc.T("What real ads mean"), 15, Ui.Orange, true));
        // Only the first paragraph has a {0} placeholder.
        foreach (var text in new[]
        {
            "The game goes online to fetch them, from an ad server run by the game's developer, {0}. It sends your IP address, as any connection does, with the game's version, your kind of system, the game's language and which sign it is for.",
            "It sends no name, no account and no ID, and nobody builds a profile of you. The server works out your country from the IP address, picks an ad that fits the place, the language and the country, and does not store the address.",
            "Ads are marked with a label. The server counts how often each one is seen and clicked. It also counts how many different visitors there are in a day, with a scrambled code that it forgets when the day is over. Nothing opens unless you click it.",
        })
        {
            // One row per paragraph, the bullet against the top of the wrapped text, so the
            // bullet stays beside the first line rather than floating at the middle of it.
            var row = Ui.HBox(8);
            var bullet = Ui.Label("•", 14, Ui.InkSoft, false, false);
            bullet.SizeFlagsVertical = Control.SizeFlags.ShrinkBegin;
            row.AddChild(bullet);
            row.AddChild(Ui.Label(Loc.F(text, Licences.Publisher), 14, Ui.InkSoft, false, true));
            box.AddChild(row);
        }
        box.AddChild(Ui.Label(Loc.T("You can change your mind at any time, in the menu or on the title screen."), 14, Ui.Ink, false, true));
        // Read once when the question opens; the panel does not follow later changes to the
        // setting.
        bool real = Settings.Ads == AdChoice.Real;
        // The status line appears only once the question has been answered at least once.
        if (Settings.Ads != AdChoice.NotAsked)
        {
            // Shows only the part of the stored agreement text before its first space.
            box.AddChild(Ui.Label(real
                ? Loc.F("At the moment the signs show real ads. You said yes on {0}.", Settings.AdsAgreed.Split(' ')[0])
                : Loc.T("At the moment the signs only show made-up ads."), 14, Ui.Ink, true, true));
        }
        // The age promise only on the question that lets real ads in, not on the
        // way back to made-up ones, and not when opened from the settings menu
        // for someone who has already said yes (that would be asking again).
        CheckBox agreed = null;
        // Shown when real ads are off or not yet chosen.
        if (!real)
        {
            box.AddChild(agreed = Ui.CheckBox(Loc.T("I'm 16 or older, or my parent or guardian agrees to real ads"), 14));
        }
        box.AddChild(Ui.Spacer(0f, 2f, false));
        var answers = Ui.HBox(10);
        // Queues the overlay for removal, saves the choice, then runs the callback, so the
        // callback already sees the new setting.
        void Choose(AdChoice choice)
        {
            CampingManager.Audio.Sfx.Play(CampingManager.Audio.Snd.UiClick);
            shade.QueueFree();
            Settings.SetAds(choice);
            answered?.Invoke();
        }
        // Button is a local function declared further down, which C# allows; only the yes button
        // is kept, for the age gate.
        var yes = Button(Loc.T("Show real ads"), AdChoice.Real);
        Button(Loc.T("Only made-up ads"), AdChoice.MadeUp);
        void AgeTicked(bool on)
        {
            yes.Disabled = !on;
            yes.TooltipText = on ? "" : Loc.T("Tick the box about your age first");
            yes.MouseDefaultCursorShape = on ? Control.CursorShape.PointingHand : Control.CursorShape.Arrow;
        }
        // Yes starts disabled until the box is ticked; with no checkbox, because real ads are
        // already on, it stays enabled.
        if (agreed != null)
        {
            agreed.Toggled += AgeTicked;
            AgeTicked(false);
        }
        // Both buttons are already in the answers row; adding it here puts the row below the
        // spacer.
        box.AddChild(answers);
        Button Button(string text, AdChoice choice)
        {
            var button = Ui.Button(text, () => Choose(choice), 16);
            button.CustomMinimumSize = new Vector2(0, 44);
            button.SizeFlagsHorizontal = Control.SizeFlags.ExpandFill;
            // Both buttons expand with an equal ratio, so they share the row evenly.
            button.SizeFlagsStretchRatio = 1f;
            answers.AddChild(button);
            return button;
        }
        // Opens the policy page for the current language with the system's default handler.
        var policy = Ui.RowButton(Loc.T("Read the privacy policy (opens your browser)"),
            () => OS.ShellOpen(PolicyPage), 13);
        policy.Alignment = HorizontalAlignment.Center;
        box.AddChild(policy);
        // Returned so the caller can hold or remove the overlay itself.
        return shade;
    }
}
