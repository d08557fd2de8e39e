/*
 * Tests of saving: a camp surviving the save document twice over as SaveTest checks it, the slot
 * list on disk (sanitised names, newest first, summaries without loading, delete), and missing,
 * damaged or foreign saves giving their error. Each test saves into its own temporary folder.
 */
using System.Text.Json.Nodes;
using CampingManager.Sim;
using Xunit;

namespace CampingManager.Tests;

public sealed class SaveTests : IDisposable
{
    readonly string _dir = Path.Combine(Path.GetTempPath(), "camp-saves-" + Guid.NewGuid().ToString("N"));

    /// <summary>Points the saves at a fresh folder for this test.</summary>
    public SaveTests() => SaveGame.Dir = _dir;

    /// <summary>Removes the test's folder.</summary>
    public void Dispose()
    {
        if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
    }

    static World Camp(int seed)
    {
        var w = new World(Maps.All[0], seed);
        AutoBuilder.Build(w, 1);
        for (int i = 0; i < 200; i++) w.Tick(0.25f);
        return w;
    }

    static World Reload(World w) =>
        SaveGame.FromDocument(JsonNode.Parse(SaveGame.ToText(SaveGame.Document(w, null)))!.AsObject(), out _);

    [Fact]
    public void CampSurvivesTheSaveDocumentTwice()
    {
        var w = Camp(1234);
        var copy = Reload(w);
        Assert.Equal(w.Structures.Count, copy.Structures.Count);
        Assert.Equal(w.Eco.Money, copy.Eco.Money, 2);
        Assert.Equal((w.Clock.Day, w.Clock.Hour), (copy.Clock.Day, copy.Clock.Hour));
        Assert.Equal(w.Surf, copy.Surf);
        // A loaded camp saves to the same text as the camp loaded from it.
        Assert.Equal(copy.SaveState().ToJsonString(), Reload(copy).SaveState().ToJsonString());
    }

    [Fact]
    public void SlotsListNewestFirstUnderSafeNamesAndDelete()
    {
        var w = Camp(99);
        SaveGame.Save(w, "My Camp: \"the good one\"", new JsonObject { ["speed"] = 2 });
        SaveGame.Save(w, "autosave");
        File.SetLastWriteTime(SaveGame.PathOf("autosave"), DateTime.Now.AddHours(-2));

        var all = SaveGame.List();
        Assert.Equal(new[] { "My Camp_ _the good one_", "autosave" }, all.Select(s => s.Slot));
        var named = all[0];
        Assert.True(named.Ok, named.Error);
        Assert.Equal((w.Map.Id, w.Clock.Day, w.GuestsOnSite), (named.MapId, named.Day, named.Guests));
        Assert.Equal(named.Slot, SaveGame.Latest()!.Slot);

        var loaded = SaveGame.Load(named.Slot, out var view);
        Assert.Equal(w.Structures.Count, loaded.Structures.Count);
        Assert.Equal(2, J.I(view, "speed"));

        SaveGame.Delete(named.Slot);
        Assert.False(SaveGame.Exists(named.Slot));
        Assert.Equal("autosave", Assert.Single(SaveGame.List()).Slot);
    }

    [Fact]
    public void SanitizedNamesAreFileSafeShortAndStable()
    {
        Assert.Equal("a_b__c_", SaveGame.Sanitize("  ..a<b>|c?..  "));
        Assert.Equal("save", SaveGame.Sanitize(" . "));
        Assert.Equal(40, SaveGame.Sanitize(new string('z', 60)).Length);
        // The list hands back sanitised names, which have to find the same file again.
        foreach (var name in new[] { "My Camp: \"x\"", new string('y', 39) + ". z", "tab\tname" })
            Assert.Equal(SaveGame.Sanitize(name), SaveGame.Sanitize(SaveGame.Sanitize(name)));
    }

    [Fact]
    public void MissingDamagedOrForeignSavesGiveTheirError()
    {
        Assert.Null(SaveGame.TryLoad("nowhere", out _, out var missing));
        Assert.Contains("nowhere", missing);

        SaveGame.Save(Camp(7), "good");
        File.WriteAllText(SaveGame.PathOf("broken"), "this is not a campsite");
        File.SetLastWriteTime(SaveGame.PathOf("broken"), DateTime.Now.AddHours(1));
        var bad = SaveGame.List()[0];
        Assert.Equal("broken", bad.Slot);
        Assert.False(bad.Ok);
        Assert.NotEmpty(bad.Error);
        Assert.Equal("good", SaveGame.Latest()!.Slot);
        Assert.Throws<SaveException>(() => SaveGame.Load("broken", out _));
        Assert.Null(SaveGame.TryLoad("broken", out _, out var damaged));
        Assert.Equal(bad.Error, damaged);

        Assert.Throws<SaveException>(() => SaveGame.FromDocument(new JsonObject { ["version"] = 1 }, out _));
        var foreign = SaveGame.Document(new World(Maps.All[0], 8), null);
        foreign["world"]!["map"] = "no-such-map";
        Assert.Throws<SaveException>(() => SaveGame.FromDocument(foreign, out _));
    }
}
