/*
 * Tests of the staff rules: experience levels and pace from jobs done, and a cleaner hired into a
 * running camp cleaning a dirty toilet block.
 */
using CampingManager.Sim;
using Xunit;

namespace CampingManager.Tests;

public class StaffTests
{
    [Fact]
    public void LevelComesFromJobsDoneAndSulkingSlowsThePace()
    {
        var w = new World(Maps.All[0], 3);
        var s = new StaffMember(w, StaffRole.Handyman) { JobsDone = 39 };
        Assert.Equal(1, s.Level);
        s.JobsDone = StaffMember.JobsForLevel(2);
        Assert.Equal(2, s.Level);
        Assert.Equal(1.2f, s.Skill, 3);
        s.JobsDone = StaffMember.JobsForLevel(3);
        Assert.Equal(3, s.Level);
        s.MoraleLowUntil = w.SimTime + 100f;
        Assert.True(s.Sulking);
        Assert.True(s.Skill < 1.4f);
    }

    [Fact]
    public void CleanerCleansADirtyToiletBlock()
    {
        var w = new World(Maps.All[0], 5);
        AutoBuilder.Build(w, 0);
        foreach (var o in w.Staff.ToArray()) w.Fire(o);
        var loo = w.Structures.Find(s => s.Def.Kind == BuildKind.Toilets)!;
        loo.Dirt = 90f;
        w.Clock.Hour = 9f;
        var c = w.Hire(StaffRole.Cleaner);
        for (int i = 0; i < 2400 && c.JobsDone == 0; i++) w.Tick(0.05f);
        Assert.Equal(1, c.JobsDone);
        Assert.True(loo.Dirt < 10f, $"dirt {loo.Dirt}");
    }
}
