/*
 * Holds tuning data for rides and food stalls as plain public fields with defaults, plus an
 * in-game clock. The clock keeps no timer of its own: Day and Hour are public fields set from
 * outside, and weekday, night, daylight, display text and hours-until are all worked out afresh
 * from them on each read.
 */
using CampingManager.Content;
using Godot;

namespace CampingManager.Sim;

/// <summary>A persistent point of interest that gives guests somewhere to go.</summary>
public sealed class RideDef
{
    public bool Hidden;          // hidden object
    public bool AdultsOnly;      // children refused
    public bool KidsOnly;        // adults refused
    public TribeId? Fans;        // tribe drawn to it
    public Need? Extra;          // a second need it quietly answers a little
    public float ExtraRate;
    public Leisure Taste = Leisure.Rides;
    public float Mul = 1f;       // popularity relative to like options
    public float KidMul = 1f;    // ...scaled for children
    public float AdultMul = 1f;  // ...scaled for adults
    public float OldMul = 1f;    // ...scaled for older guests
    public float FunRate = 1.2f; // hours of fun per hour having a go
    public float MinDur = 25f;   // minutes of having a go
    public float MaxDur = 45f;
    public float RainMul = 0.3f; // outdoor multiplier in the rain
    public float HeatMul = 1f;   // multiplier in the heat
    public string Activity = "Having a go on {0}";
    public string Income = "Rides";

    // mood it leaves them in on the way out
    public float Mood = 7f;

    public string[] Thoughts = [];
    public string[] Shouts = [];
}

/// <summary>A food or drink stocker.</summary>
public sealed class KioskDef
{
    public float Hunger;
    public float Thirst;
    public float Fun;
    public float Energy;
    public float Social;
    public float KidFun;
    public Carry Carry = Carry.Food;
    public bool Meal, Drink, Treat;
    public bool AdultsOnly;
    public string Verb = "Ordering at {0}";     // {0} = the kiosk's title
    public string After = "Tucking in";
    public string Income = "Food stalls";

    public float Mood = 5f;
    public string[] Thoughts = [];
}

/// <summary>
/// In-game time. One in-game hour every 15 seconds of real time.
/// </summary>
public sealed class Clock
{
    public const float SecondsPerHour = 15f;

    public int Day = 1;
    public float Hour = 8f;

    /// <summary>0 = Monday, so Saturday and Sunday are 5 and 6.</summary>
    public int DayOfWeek => (Day - 1 + 4) % 7;

    /// <summary>
    /// Indexes DayNames by DayOfWeek and passes the English name through Loc.T. Day 1 comes out as
    /// 4, which is Friday, and day 4 comes out as 0, which is Monday.
    /// </summary>
    public string DayName => Loc.T(DayNames[DayOfWeek]);

    public static readonly string[] DayNames =
        ["Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday"];

    public bool IsWeekend => DayOfWeek >= 4;

    /// <summary>
    /// Between 21:00 and 21:30 Daylight is already 0 while IsNight is still false.
    /// </summary>
    public bool IsNight => Hour is >= 21.5f or < 6f;

    /// <summary>0..1, for the sun and the sky colour.</summary>
    public float Daylight
    {
        get
        {
            float h = Hour;
            // Daylight is zero outside 05:30 to 21:00 and full from 08:00 to 18:30, with 2.5-hour
            // linear ramps in between. At 6.75 it gives 1.25 / 2.5 = 0.5, and at 19.75 it gives
            // (21 − 19.75) / 2.5 = 0.5.
            if (h is < 5.5f or > 21f) return 0f;
            if (h < 8f) return (h - 5.5f) / 2.5f;
            if (h > 18.5f) return (21f - h) / 2.5f;
            return 1f;
        }
    }

    /// <summary>
    /// Hours and minutes are both truncated, so 13.75 gives "13:45" and 9.999 gives "09:59".
    /// </summary>
    public string TimeText => $"{(int)Hour:00}:{(int)((Hour - (int)Hour) * 60):00}";

    /// <summary>Hours until a given hour today, looking forward.</summary>
    public float HoursUntil(float targetHour)
    {
        // Adds whole days until the gap is non-negative. At Hour 22, a target of 8 gives −14 + 24
        // = 10, and a target equal to Hour gives 0 rather than 24.
        float d = targetHour - Hour;
        while (d < 0) d += 24f;
        return d;
    }
}
