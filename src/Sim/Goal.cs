/*
 * Goal pairs a localised label with a metric read from a World and a numeric target, and the
 * static factories build each kind, mostly passing the target both as the label's format argument
 * and as Target. Text resolves the label when read, and Format turns a metric value into display
 * text, defaulting to a whole number.
 */
using System;
using CampingManager.Core;

namespace CampingManager.Sim;

/// <summary>
/// A measurable objective the owner can pursue. The owner UI shows these as a checklist.
/// </summary>
public sealed class Goal
{
    public string TextFormat;           // untranslated format key
    public object TextArg;              // optional argument for the format
    public Func<World, float> Value;    // the metric
    public float Target;                // reach this

    /// <summary>
    /// Falls back to Loc.T without arguments when TextArg is null, as NoLoan does.
    /// </summary>
    public string Text => TextArg != null ? Loc.F(TextFormat, TextArg) : Loc.T(TextFormat);

    public Func<float, string> Format = v => $"{v:0}";

    public Goal(string textFormat, object textArg, float target, Func<World, float> value, Func<float, string> format = null)
    {
        TextFormat = textFormat; TextArg = textArg; Target = target; Value = value;
        // A null format keeps the whole-number default.
        if (format != null) Format = format;
    }

    // ---- factories (keep Text building next to the metric) ----
    public static Goal Rating(float stars) =>
        new(Loc.N("Reach a {0:0.0}★ rating (10+ reviews)"), stars, stars,
            w => w.Reviews.Count >= 10 ? w.Reviews.Rating : 0f, v => $"{v:0.00}★");

    public static Goal Guests(int n) =>
        new(Loc.N("Host {0} guests at the same time"), n, n, w => w.GuestsOnSite);

    /// <summary>
    /// The label argument is the pre-formatted money string rather than the raw number.
    /// </summary>
    public static Goal CampValue(float v) =>
        new(Loc.N("Camp value of {0}"), MathUtil.Money(v), v, w => w.CampValue, x => MathUtil.Money(x));

    public static Goal Happy(float h) =>
        new(Loc.N("Average happiness of {0:0}%"), h, h, w => w.AverageHappiness, v => $"{v:0}%");

    /// <summary>
    /// Counts only features whose Access is true, so 5 features with 3 accessible gives 3.
    /// </summary>
    public static Goal Features(int n) =>
        new(Loc.N("Access to {0} attractions"), n, n, w => { int a = 0; foreach (var f in w.Features) if (f.Access) a++; return a; });

    /// <summary>
    /// A loan of 0.5 or less counts as paid and yields 1, meeting Target 1, while 0.6 yields 0.
    /// </summary>
    public static Goal NoLoan() =>
        new(Loc.N("Pay off the loan"), null, 1f, w => w.Eco.Loan <= 0.5f ? 1 : 0, v => v >= 1 ? Loc.T("Paid") : Loc.T("Owing"));

    public static Goal Science(int n) =>
        new(Loc.N("Research {0} sciences"), n, n, w => w.Research.Known.Count);
}
