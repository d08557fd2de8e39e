/*
 * Tests of the simulation as Main's game and SimTest run it: a built camp runs a day with its
 * offers answered, guests arrive and nothing in their behaviour throws; and the money rules the
 * camp rests on (loans capped, repaying limited by debt and cash, nothing booked for no amount),
 * walking paths, the research queue with its prerequisites, a guest who never gets into the
 * shower paying nothing, and a behaviour that hands over to another one.
 */
using CampingManager.Sim;
using Xunit;

namespace CampingManager.Tests;

public sealed class SimTests
{
    [Fact]
    public void ABuiltCampRunsADayWithGuestsAndNoBehaviourErrors()
    {
        // Agent.Errors is a counter shared by every test in the run, so the test notes its value
        // here and checks only that it did not grow.
        int errors = Agent.Errors;
        var w = new World(Maps.All[0], 1234);
        AutoBuilder.Build(w, 1);
        w.AnswerOffers = true;
        // This runs 1440 ticks of 0.25. The inner loop answers the first open offer until none are
        // left, so it only ends if Resolve takes each offer off OpenOffers.
        for (float t = 0; t < 24 * 15f; t += 0.25f)
        {
            w.Tick(0.25f);
            while (w.OpenOffers.Count > 0) w.Resolve(w.OpenOffers[0], 0, false);
        }
        Assert.Equal(errors, Agent.Errors);
        Assert.True(w.Stats.TotalParties > 0);
        Assert.True(w.Eco.TotalIncome > 0);
    }

    [Fact]
    public void LoansAreCappedAndRepaymentsLimitedByDebtAndCash()
    {
        var eco = new World(Maps.All[0], 1).Eco;
        eco.Money = 0;
        // With no cash, asking for MaxLoan plus 1000 leaves both loan and cash at MaxLoan. A
        // further 10 asked for at the cap adds nothing.
        eco.TakeLoan(Economy.MaxLoan + 1000);
        Assert.Equal((Economy.MaxLoan, Economy.MaxLoan), (eco.Loan, eco.Money));
        eco.TakeLoan(10);
        Assert.Equal(Economy.MaxLoan, eco.Loan);

        eco.Spend(Economy.MaxLoan - 4000, "Building");
        // Spending MaxLoan minus 4000 leaves 4000 in cash. Of the 6000 asked for, only those 4000
        // can be repaid, so the loan drops to MaxLoan minus 4000 and cash to 0.
        eco.Repay(6000);
        Assert.Equal((Economy.MaxLoan - 4000, 0f), (eco.Loan, eco.Money));

        float income = eco.TotalIncome;
        // A negative amount earned and a zero amount spent must leave total income and cash as
        // they were.
        eco.Earn(-5, "Pitches");
        eco.Spend(0, "Wages");
        Assert.Equal((income, 0f), (eco.TotalIncome, eco.Money));
    }

    [Fact]
    public void AWalkGoesCellByCellOverWalkableGround()
    {
        var w = new World(Maps.All[0], 7);
        AutoBuilder.Build(w, 1);
        // A cell index is row times W plus column. Start and end lie a quarter and three quarters
        // across the middle row, each moved to its nearest walkable cell.
        int from = w.Paths.NearestWalkable(w.W * (w.H / 2) + w.W / 4), to = w.Paths.NearestWalkable(w.W * (w.H / 2) + 3 * w.W / 4);
        var path = new List<int>();
        Assert.True(w.Paths.Walk(from, to, path));
        Assert.Equal(to, path[^1]);
        for (int i = 1; i < path.Count; i++)
        {
            Assert.True(w.Paths.Walkable(path[i]));
            // Column is index % W and row is index / W. Neighbouring steps may differ by at most
            // one in each, so diagonal steps count as moves.
            Assert.True(Math.Abs(path[i] % w.W - path[i - 1] % w.W) <= 1 && Math.Abs(path[i] / w.W - path[i - 1] / w.W) <= 1);
        }
    }

    [Fact]
    public void ResearchQueuesPrerequisitesFirstAndDropsDependantsWithThem()
    {
        var w = new World(Maps.All[0], 1);
        // The chosen science has a prerequisite that has prerequisites of its own, so queuing it
        // must pull in two levels.
        ScienceDef deep = Sciences.All.First(d => d.Requires.Any(r => Sciences.Get(r).Requires.Length > 0));
        w.Research.Enqueue(deep.Id);
        Assert.Equal(deep.Id, w.Research.Queue[^1]);
        foreach (ScienceId r in deep.Requires) Assert.True(w.Research.Queue.IndexOf(r) < w.Research.Queue.Count - 1);

        ScienceDef other = Sciences.All.First(d => d.Requires.Length == 0 && !w.Research.Queue.Contains(d.Id));
        // Progress is set to 5 so the check below can see that putting a science at the front
        // starts it from 0.
        w.Research.Progress = 5;
        w.QueueScience(other.Id, front: true);
        Assert.Equal((other.Id, 0f), (w.Research.Current!.Value, w.Research.Progress));

        w.Research.Dequeue(deep.Requires[0]);
        Assert.DoesNotContain(deep.Id, w.Research.Queue);
    }

    [Fact]
    public void AGuestWhoNeverReachesTheShowerIsNeitherChargedNorWashed()
    {
        var w = new World(Maps.All[0], 1234);
        AutoBuilder.Build(w, 1);
        w.AnswerOffers = true;
        // Ticks until the first guest is on site, answering offers as the day test does.
        while (w.Guests.Count == 0)
        {
            w.Tick(0.25f);
            while (w.OpenOffers.Count > 0) w.Resolve(w.OpenOffers[0], 0, false);
        }
        Guest g = w.Guests[0];
        g.Party.Wallet = 1000;
        g.SetNeed(Need.Hygiene, 10);
        float income = w.Eco.TotalIncome;
        using var steps = GuestAI.Shower(g).GetEnumerator();
        Assert.True(steps.MoveNext());
        Assert.Equal(StepKind.Walk, steps.Current.Kind);
        // Failing the walk must end the behaviour, leaving the wallet, hygiene and camp income as
        // they were set above.
        steps.Current.Ok = false;
        Assert.False(steps.MoveNext());
        Assert.Equal((1000f, 10f, income), (g.Party.Wallet, g.GetNeed(Need.Hygiene), w.Eco.TotalIncome));
    }

    /// <summary>An agent that the test steps by hand.</summary>
    private sealed class Stepped : Agent
    {
        public void Step(float dt) => RunBehavior(dt);
    }

    [Fact]
    public void ABehaviourThatHandsOverToAnotherLetsTheNewOneRun()
    {
        var a = new Stepped();
        IEnumerable<Step> Next() { yield return Step.Act(1f, Anim.Sit); }
        IEnumerable<Step> HandOver(bool andStop)
        {
            // The behaviour hands its own agent to Next. With andStop it then ends at once;
            // without it, it yields one more step.
            a.Interrupt(Next());
            if (andStop) yield break;
            yield return Step.Act(1f, Anim.Idle);
        }
        foreach (bool andStop in new[] { false, true })
        {
            a.Interrupt(HandOver(andStop));
            a.Step(0.1f);
            a.Step(0.1f);
            // Either way, after two steps of 0.1 the agent must be on Next's Sit step.
            Assert.Equal(Anim.Sit, a.CurrentStep?.Anim);
        }
    }
}
