/*
 * Tests of the engine-free rules under the interface: Loc's English lookups and formatting, the
 * to-translate list that --missing writes on quit, and the star and mood readings the top bar and
 * inspector show. Screens, widgets and the language tables (embedded resources) need the engine or
 * files this build does not carry, so they are not driven here.
 */
using System.Globalization;
using System.Text.Json;
using CampingManager.UI;
using Xunit;

namespace CampingManager.Tests;

/// <summary>Loc's lookups and its missing list, as --lang and --missing use them.</summary>
public class LocTests
{
    [Fact]
    public void MissingListIsWrittenSortedOneJsonStringALine()
    {
        Loc.TrackMissing = true;
        lock (Loc.Missing)
        {
            Loc.Missing.Clear();
            Loc.Missing.Add("b");
            Loc.Missing.Add("Say \"hi\"\nthen go");
            Loc.Missing.Add("a");
        }
        string path = Path.Combine(Path.GetTempPath(), $"missing-{Guid.NewGuid():N}.txt");
        try
        {
            Loc.WriteMissing(path);
            string[] lines = File.ReadAllLines(path);
            Assert.Equal(3, lines.Length);
            Assert.Equal(new[] { "Say \"hi\"\nthen go", "a", "b" },
                lines.Select(l => JsonSerializer.Deserialize<string>(l)));

            // Setting the language in use again (as --lang en does) clears the list but raises no
            // change, so no screen is rebuilt.
            int changed = 0;
            Action count = () => changed++;
            Loc.Changed += count;
            Loc.Set("EN");
            Loc.Changed -= count;
            Assert.Equal(0, changed);
            Assert.Equal("en", Loc.Code);
            Assert.Empty(Loc.Missing);
        }
        finally
        {
            Loc.TrackMissing = false;
            File.Delete(path);
        }
    }

    [Fact]
    public void EnglishLookupsKeepTheSourceAndFormatInvariantly()
    {
        var before = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.Equal("Day 3 · 2.5 km", Loc.F("Day {0} · {1:0.0} km", 3, 2.5f));
        }
        finally
        {
            CultureInfo.CurrentCulture = before;
        }
        Assert.Equal("Look", Loc.TC("costume", "Look"));
        Assert.Equal("1 review", Loc.P(1, "{0} review", "{0} reviews"));
        Assert.Equal("0 reviews", Loc.P(0, "{0} review", "{0} reviews"));
        Assert.Equal("your people", Loc.LowerFirst("Your people"));
        Assert.Equal("Deutsch", Loc.NameOf("de"));
        Assert.Equal("pt", Loc.NameOf("pt"));
    }
}

/// <summary>The readings the top bar and inspector draw from a value.</summary>
public class UiReadingTests
{
    [Theory]
    [InlineData(3.5f, "★★★⯪☆")]
    [InlineData(3.2f, "★★★☆☆")]
    [InlineData(3.8f, "★★★★☆")]
    public void StarsRoundToTheNearestHalf(float rating, string stars)
        => Assert.Equal(stars, Ui.Stars(rating));

    [Fact]
    public void MoodColourStepsWithTheFaces()
    {
        Assert.Equal(Ui.Good, Ui.MoodColor(65f));
        Assert.Equal(Ui.Gold, Ui.MoodColor(64.9f));
        Assert.Equal(Ui.Orange, Ui.MoodColor(30f));
        Assert.Equal(Ui.Bad, Ui.MoodColor(29.9f));
    }
}
