/*
 * Builds the help window's content from top to bottom: each part is a heading from WSection
 * followed by text from WLabel, so the order of calls is the order on screen. The controls table
 * is built by hand instead: each row is a horizontal box with a bold key label and a description
 * label, appended straight to _winBody. All prose goes through Loc for translation. The
 * advertising note is the only content that depends on runtime state.
 */
using Godot;
using CampingManager;
using CampingManager.Sim;
using CampingManager.Ads;

namespace CampingManager.UI;

public sealed partial class GameUI : Control
{
    /// <summary>
    /// Appends to _winBody and clears nothing, so each call adds a full copy of the help text.
    /// _winBody must be set before the call: the null-forgiving operator only silences the
    /// compiler, and a null would throw at the first AddChild.
    /// </summary>
    private void HelpWindow()
    {
        WSection(Loc.T("The idea"));
        WLabel(Loc.T("You own a field. People want to sleep in it. Give them roads, pitches, toilets, food and fun, keep it clean, and charge just enough. Every guest has a job, a tribe, beliefs, quirks, a budget and a personal relationship with dirt. They will tell you - and the internet - exactly how they feel."));

        WSection(Loc.T("Controls"));
        // Each tuple pairs a key with what it does. "F", "R" and "B / L" are passed as plain
        // strings and are never translated. The other key names go through Loc.T, or through
        // Loc.TC with a "key" argument for Delete.
        foreach (var (key, what) in new (string, string)[] {
            (Loc.T("W A S D / arrows"),        Loc.T("Move the camera (Shift = faster). Mouse at the screen edge also pans.")),
            (Loc.T("Mouse wheel"),          Loc.T("Zoom")),
            (Loc.T("Q / E, middle-drag"),   Loc.T("Rotate the view (middle-drag also tilts)")),
            (Loc.T("Right-drag"),           Loc.T("Grab and drag the ground")),
            (Loc.T("Home / End"),           Loc.T("Tilt the camera")),
            (Loc.T("Left click"),           Loc.T("Select a guest, car, building or attraction")),
            ("F",                           Loc.T("Follow the selection with the camera")),
            ("R",                           Loc.T("Rotate the building you are placing")),
            (Loc.T("Right click / Esc"),       Loc.T("Cancel the current tool")),
            ("B / L",                       Loc.T("Bulldozer / land tool")),
            (Loc.T("Space, 1 2 3 4"),          Loc.T("Pause, game speed (the small hours fast-forward by themselves)")),
            (Loc.TC("key","Delete"),                    Loc.T("Demolish the selected building")),
        })
        {
            var row = Ui.HBox(10);
            var k = Ui.Label(key, 14, Ui.Forest, bold: true);
            // The 180-pixel minimum width makes every key label take the same width, so the
            // descriptions line up as a second column. A height of 0 leaves the height to the row
            // layout.
            k.CustomMinimumSize = new Vector2(180, 0);
            row.AddChild(k);
            row.AddChild(Ui.Label(what, 14, Ui.Ink, false, true));
            // Rows are added directly here rather than through WLabel, so they appear between the
            // "Controls" heading and the next WSection call.
            _winBody!.AddChild(row);
        }

        WSection(Loc.T("Getting started"));
        // The step numbers are part of each translated string. Reordering, adding or removing
        // steps means editing the numbers in the text and its translations.
        foreach (var line in new[] {
            Loc.T("1. Lay a camp road from the top of the entrance road, just past the barrier (Roads → Camp road, click and drag)."),
            Loc.T("2. Put pitches along it - the arrow side of a pitch must face the road. While you place one, a dashed yellow strip shows where a camp road is still needed; once it's there, the strip turns solid green with ticks. One tile is enough, but a footpath won't do. Cars need to get in, and caravans need to be reversed in by someone's dad."),
            Loc.T("3. Build toilets before anyone needs them. Trust us."),
            Loc.T("4. Add showers, a snack bar, bins and a few lamps. Then fun: playground, pool, campfire, bar."),
            Loc.T("5. Hire cleaners (dirty toilets are review poison) and a handyman (things break. A lot)."),
            Loc.T("6. Buy access to nearby attractions to attract new tribes - surfers, anglers, petrolheads, ravers, hikers and people who believe in aliens."),
            Loc.T("7. Buy more land with the Land tool and grow. Bungalows, glamping and finally a hotel unlock as your rating improves."),
            Loc.T("8. Fund the boffins (🔬). Science unlocks rides, food stalls, treehouses, wind turbines and, eventually, things nobody should have funded."),
            Loc.T("9. Set the house rules (⚖): advertising, happy hour, quiet hours, pay-per-flush. Every rule has a fan club and a complaints department."),
        })
        {
            // These steps pass no size or colour, so they use WLabel's own styling. The tips below
            // pass 13 and Ui.InkSoft explicitly.
            WLabel(line);
        }

        WSection(Loc.T("Things worth knowing"));
        // Each tip repeats the same size and colour arguments. Changing the look of the tips means
        // editing every one of these calls.
        WLabel(Loc.T("· Every guest has a dirt tolerance. Retirees notice a single hair. Festival ravers don't notice anything. Ever."), 13, Ui.InkSoft);
        WLabel(Loc.T("· Noise travels. Don't put the bar next to the pensioners."), 13, Ui.InkSoft);
        WLabel(Loc.T("· Weekends are busy. Rain makes everyone sad, except the snail enthusiasts."), 13, Ui.InkSoft);
        WLabel(Loc.T("· Prices are set per building type in the Finances window. Cheapskates notice."), 13, Ui.InkSoft);
        WLabel(Loc.T("· Reviews appear on Pitch & Moan when guests leave. Influencers count extra. Unfortunately."), 13, Ui.InkSoft);
        WLabel(Loc.T("· Milestones (🏅) pay out by themselves, once each: for guests, reviews, takings, new buildings and the occasional goat."), 13, Ui.InkSoft);
        WLabel(Loc.T("· The land is big and legs are short. Guests mostly use what's near their pitch, so build in neighbourhoods: loos, food and something fun within a couple of minutes' walk. Footpaths are quicker than grass, and the Mad Science branch ends in teleporter booths."), 13, Ui.InkSoft);
        WLabel(Loc.T("· Rides and food stalls (Leisure, Food & Shops) each add to what the brochure can boast about: more variety, more visitors."), 13, Ui.InkSoft);
        WLabel(Loc.T("· Rides are worth a walk, and guests are keenest on the ones they haven't tried yet. Several different rides beat three of the same."), 13, Ui.InkSoft);
        WLabel(Loc.T("· Wind turbines earn most in bad weather, solar panels in good. Beehives pay more next to flowers. The Oddities tab is exactly what it sounds like."), 13, Ui.InkSoft);
        // AdClient.Available is read once, when the window is built. The ad note appears only if
        // it is true at that moment. Because the check sits between two other tips, the note keeps
        // its place in the list when it is shown.
        if (AdClient.Available) WLabel(Loc.T("· Signs marked as ads are real ones. Click one to see where it leads, or switch them off in the menu (Esc)."), 13, Ui.InkSoft);

        WSection(Loc.T("What makes a good stay"));
        WLabel(Loc.T("· Every tribe expects a few things. Families want a pool and ice cream, retirees want boules, bread and quiet, ravers want a bar and a stage. Select a guest to see what they found and what they missed; the 👥 window lists what's missed most."), 13, Ui.InkSoft);
        WLabel(Loc.T("· Value for money: a pretty pitch, lots to do and clean loos justify higher prices. A bare field at full price feels like a rip-off."), 13, Ui.InkSoft);
        WLabel(Loc.T("· Neighbours matter. Ravers next to retirees, or petrolheads next to hikers, ruin both holidays. Keep the loud tribes in their own corner; people like being next to their own kind."), 13, Ui.InkSoft);

        WSection(Loc.T("Seasons, offers and staff"));
        // Loc.F puts the literal 7 into the {0} placeholder after translation, so translators can
        // move the number within the sentence. The value comes from nothing else, so the text
        // changes only if this argument changes.
        WLabel(Loc.F("· A year has four seasons of {0} days. Summer is busy and pays well; winter is quiet, cheap to run and good for research. Each season ends with a report card, and A or B grades earn a prize.", 7), 13, Ui.InkSoft);
        WLabel(Loc.T("· Offers (📋) turn up during the day: group bookings, film crews, bands, adverts, land deals and staff asking for raises. Ignoring one picks its last choice."), 13, Ui.InkSoft);
        WLabel(Loc.T("· A group booking pays a bonus if everything it asked for is ready and everyone gets a pitch. Reception holds pitches for it from six the evening before."), 13, Ui.InkSoft);
        // The experience thresholds of 40 and 120 jobs are written into the translated string
        // itself. If they change, the text and every translation must be edited by hand.
        WLabel(Loc.T("· Staff get quicker with experience (seasoned at 40 jobs, veteran at 120), and then they ask for a raise. Station them at a building to keep them working in one part of the camp."), 13, Ui.InkSoft);
    }
}
