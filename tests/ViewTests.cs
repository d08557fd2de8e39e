/*
 * Tests of the engine-free maths the 3D view rests on: the pose a figure is drawn in (the gait's
 * two legs and the rule that a pose depends only on its inputs), the ground holes cut under pools
 * and underpasses, and the race cars' position along the racetrack loop. Nodes, materials and the
 * --shot, --posesheet and --uitest tools need the engine, so they are not driven here.
 */
using CampingManager.Sim;
using CampingManager.View;
using Godot;
using Xunit;

namespace CampingManager.Tests;

public class ViewTests
{
    [Fact]
    public void WalkingRightLegRunsHalfAStrideBehindTheLeft()
    {
        var who = new Who();
        var a = Pose.For(Anim.Walk, 3f, 0.4f, 1.1f, 1.7f, who);
        var b = Pose.For(Anim.Walk, 3f, 0.4f, 1.1f + MathF.PI, 1.7f, who);
        Assert.Equal(a.HipR, b.HipL, 4);
        Assert.Equal(a.KneeR, b.KneeL, 4);
        Assert.NotEqual(a.HipL, a.HipR, 2);
    }

    [Fact]
    public void PoseDependsOnlyOnItsInputs()
    {
        var who = new Who { Talking = true };
        var first = Pose.For(Anim.Sit, 42.5f, 1.3f, 0f, 0f, who);
        Pose.For(Anim.Dance, 7f, 0.2f, 0f, 0f, who);
        var again = Pose.For(Anim.Sit, 42.5f, 1.3f, 0f, 0f, who);
        Assert.Equal(first.J0, again.J0);
        Assert.Equal(first.J3, again.J3);
        Assert.Equal(first.J6, again.J6);
    }

    [Fact]
    public void QuarterTurnedPoolCutsItsTurnedBasin()
    {
        // Yaw π/2 maps local (x, z) to world (z, -x), so the basin's 11.2 m runs along world z.
        var r = TerrainView.HoleToWorld(TerrainView.PoolBasin, new Vector3(30, 0, 60), MathF.PI / 2);
        Assert.Equal(26.1f, r.Position.X, 3);
        Assert.Equal(54.4f, r.Position.Y, 3);
        Assert.Equal(5.2f, r.Size.X, 3);
        Assert.Equal(11.2f, r.Size.Y, 3);
    }

    [Fact]
    public void RacerPositionWrapsRoundTheLoop()
    {
        var loop = new[] { new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(10, 0, 10), new Vector3(0, 0, 10) };
        // 5 m short of the start is halfway along the closing side, heading back towards the start.
        var (pos, yaw) = FeatureLayer.AlongLoop(loop, 40f, -5f);
        Assert.Equal(0f, pos.X, 4);
        Assert.Equal(5f, pos.Z, 4);
        Assert.Equal(MathF.PI, MathF.Abs(yaw), 4);
        // A lap and a quarter lands a quarter of the way round, at the second corner.
        var (p2, _) = FeatureLayer.AlongLoop(loop, 40f, 50f);
        Assert.Equal(10f, p2.X, 4);
        Assert.Equal(0f, p2.Z, 4);
    }
}
