/*
 * Tests of the simulation as Main's game and SimTest run it: a built camp runs a day with its
 * offers answered, guests arrive and nothing in their behaviour throws; and the money rules the
 * camp rests on (loans capped, repaying limited by debt and cash, nothing booked for no amount).
 */
using CampingManager.Sim;
using Xunit;

namespace CampingManager.Tests;

public sealed class SimTests
{
    [Fact]
    public void ABuiltCampRunsADayWithGuestsAndNoBehaviourErrors()
    {
        int errors = Agent.Errors;
        var w = new World(Maps.All[0], 1234);
        AutoBuilder.Build(w, 1);
        w.AnswerOffers = true;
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
        eco.TakeLoan(Economy.MaxLoan + 1000);
        Assert.Equal((Economy.MaxLoan, Economy.MaxLoan), (eco.Loan, eco.Money));
        eco.TakeLoan(10);
        Assert.Equal(Economy.MaxLoan, eco.Loan);

        eco.Spend(Economy.MaxLoan - 4000, "Building");
        eco.Repay(6000);
        Assert.Equal((Economy.MaxLoan - 4000, 0f), (eco.Loan, eco.Money));

        float income = eco.TotalIncome;
        eco.Earn(-5, "Pitches");
        eco.Spend(0, "Wages");
        Assert.Equal((income, 0f), (eco.TotalIncome, eco.Money));
    }
}
