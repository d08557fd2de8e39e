/*
 * Plain record of one season's results. Profit is derived from Takings and Costs rather than
 * stored, and Grade reads "C" until something sets it.
 */
namespace CampingManager.Sim;

public sealed class SeasonReport
{
    public Season Season;
    public int Year;
    public int Days;

    public int Guests;
    public float Takings;
    public float Costs;
    public float Profit => Takings - Costs;

    public float Rating;
    public int Reviews;
    public float Happiness;
    public int Award;             // stars
    public string Grade = "C";

    public string TopComplaint;
    public string TopPraise;
    public string TopMissing;
    public string BestEarner;

    public string Verdict;
}
