/*
 * Keeps the park's cash. Earn and Spend move Money, add to lifetime totals, and add each amount
 * into today's DayLedger under a category name. CloseDay stamps guests and rating onto that
 * ledger, updates the best-day records, files it into a rolling History and opens a fresh ledger
 * for the new day. Loans move Money without touching any ledger, and per-kind price overrides fall
 * back to the catalogue price.
 */
using System;
using System.Collections.Generic;
using CampingManager.Content;

namespace CampingManager.Sim;

/// <summary>One line of the ledger.</summary>
public sealed class DayLedger
{
    public int Day;
    public readonly Dictionary<string, float> In = new();
    public readonly Dictionary<string, float> Out = new();
    public int Guests;
    public float Rating;

    public float Income => Sum(In);

    public float Expenses => Sum(Out);

    public float Profit => Income - Expenses;

    /// <summary>What the day's business actually earned. Milestones, demolition refunds and season
    /// awards are cash inflows too, but they are not a day's *takings*.</summary>
    public float Takings
    {
        get
        {
            float sum = 0f;
            // Rewards are skipped here. With In = {Rides: 300, Milestones: 1000}, Takings is 300
            // while Income is 1300.
            foreach (var (cat, v) in In) if (Economy.IsTakings(cat)) sum += v;
            return sum;
        }
    }

    private static float Sum(Dictionary<string, float> d)
    {
        float sum = 0f;
        foreach (var v in d.Values) sum += v;
        return sum;
    }
}

/// <summary>Money, loan, and a running history.</summary>
public sealed class Economy
{
    public float Money;
    public float Loan;

    public DayLedger Today = new() { Day = 1 };
    public readonly List<DayLedger> History = new();

    public const float MaxLoan = 250_000f;
    public const float DailyInterest = 0.003f;

    public float TotalIncome, TotalExpenses, TotalTakings, BestDayTakings, BestDayProfit;

    // Takings are what guests paid to use the place. Rewards (milestones, demolition refunds,
    // season awards) count towards the ledger and Money while staying out of the takings.
    public const string MilestoneIncome = "Milestones";
    public const string DemolitionIncome = "Demolition refund";
    public const string SeasonAwardIncome = "Season awards";

    /// <summary>
    /// Any category other than the three reward names counts, including names spelled differently
    /// from the constants.
    /// </summary>
    public static bool IsTakings(string category) =>
        category is not (MilestoneIncome or DemolitionIncome or SeasonAwardIncome);

    /// <summary>What the manager put in: building work, land and access bought.</summary>
    public static bool IsInvestment(string category) =>
        category is "Construction" or "Land purchase" or "Attraction access" or "Tree removal";

    // manager-set prices, overriding the catalogue's
    private readonly Dictionary<BuildKind, float> _prices = new();

    /// <summary>Internal for the save file.</summary>
    internal Dictionary<BuildKind, float> Prices => _prices;

    public float PriceOf(BuildKind k) => _prices.TryGetValue(k, out float p) ? p : BuildCatalog.Get(k).Price;

    /// <summary>
    /// Prices are kept in steps of 0.5 and never below zero. For 3.74, 7.48 rounds to 7, giving
    /// 3.5. MathF.Round sends ties to even, so 3.75 becomes 4.0 and 3.25 becomes 3.0.
    /// </summary>
    public void SetPrice(BuildKind k, float p) => _prices[k] = MathF.Max(0, MathF.Round(p * 2f) / 2f);

    public void Earn(float amount, string category)
    {
        // Zero or negative amounts are dropped with no effect on Money, totals or the ledger.
        if (amount <= 0f) return;
        Money += amount;
        TotalIncome += amount;
        if (IsTakings(category)) TotalTakings += amount;
        Today.In[category] = Today.In.TryGetValue(category, out float v) ? v + amount : amount;
    }

    public void Spend(float amount, string category)
    {
        if (amount <= 0f) return;
        Money -= amount;
        TotalExpenses += amount;
        Today.Out[category] = Today.Out.TryGetValue(category, out float v) ? v + amount : amount;
    }

    public bool CanAfford(float amount) => Money >= amount;

    public void TakeLoan(float amount)
    {
        // The request is capped at the remaining headroom. With Loan at 200,000, asking for 80,000
        // grants 50,000.
        amount = MathF.Min(amount, MaxLoan - Loan);
        if (amount <= 0f) return;
        Loan += amount;
        Money += amount;
    }

    public void Repay(float amount)
    {
        // Repayment is limited by both the debt and the cash in hand. With Loan 10,000 and Money
        // 4,000, asking to repay 6,000 repays 4,000.
        amount = MathF.Min(MathF.Min(amount, Loan), Money);
        if (amount <= 0f) return;
        Loan -= amount;
        Money -= amount;
    }

    public void CloseDay(int newDay, int guests, float rating)
    {
        Today.Guests = guests;
        Today.Rating = rating;
        BestDayTakings = MathF.Max(BestDayTakings, Today.Takings);
        // Like BestDayTakings, this uses takings rather than Income, so rewards never set a profit
        // record.
        BestDayProfit = MathF.Max(BestDayProfit, Today.Takings - Today.Expenses);
        History.Add(Today);
        // Only the most recent 60 closed days are kept.
        if (History.Count > 60) History.RemoveAt(0);
        Today = new DayLedger { Day = newDay };
    }
}
