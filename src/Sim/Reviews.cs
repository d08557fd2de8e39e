/*
 * Turns a departing party's memories into a star review and keeps the park's running rating.
 * Compose picks the voice and derives stars from the party's average stay happiness. It writes the
 * body from the strongest remembered thoughts that have review lines. ReviewBook.Add stores each
 * review and recomputes Rating from the recent ones.
 */
using System.Collections.Generic;
using System.Text;
using CampingManager.Content;

namespace CampingManager.Sim;

/// <summary>A review left online when a party checks out, composed from what they remember.</summary>
public sealed class Review
{
    public string Author, AuthorLine, Title, Body;
    public int Stars, Day, Followers, Nights;
    public bool Influencer;
    public TribeId Tribe;
    public Accommodation Acc;
    public float Spent;
}

public sealed class ReviewBook
{
    public readonly List<Review> All = new();
    public float Rating { get; private set; } = 3f; // a new park starts on goodwill
    public int Count => All.Count;

    public void Add(Review r)
    {
        All.Add(r);
        // Influencers weigh five times a regular, and more recent visits count more.
        float sum = 0, wsum = 0;
        // Recomputed from scratch over the last 40 reviews; weights rise by 0.01 per place towards
        // the newest, which gets 0.99, while the oldest of a full 40 gets 0.6.
        for (int i = System.Math.Max(0, All.Count - 40); i < All.Count; i++)
        {
            var rv = All[i];
            float w = rv.Influencer ? 5f : 1f;
            w *= 0.6f + 0.4f * (i - (All.Count - 40)) / 40f;
            sum += rv.Stars * w; wsum += w;
        }
        // Three imaginary 3-star reviews keep the rating from swinging too hard.
        sum += 3 * 3; wsum += 3;
        // E.g. a first 5-star review from a regular: (5 × 0.99 + 9) / (0.99 + 3) ≈ 3.50.
        Rating = sum / wsum;
    }

    /// <summary>Star for a stay, from how happy everyone ended up.</summary>
    public static int StarsFor(float happiness) =>
        happiness < 25 ? 1 : happiness < 40 ? 2 : happiness < 54 ? 3 : happiness < 68 ? 4 : 5;

    /// <summary>Write a review from what the party remembers.</summary>
    public static Review Compose(World w, Party p)
    {
        var rng = w.Rng;
        // The leader speaks unless a non-child member is an influencer or serial complainer; if
        // several are, the last in member order wins.
        var who = p.Leader;
        // The most influential adult decides what everyone else ends up saying.
        foreach (var g in p.Members)
            if (!g.Child && (g.Has(Trait.Influencer) || g.Has(Trait.SerialComplainer))) who = g;

        float happiness = 0;
        foreach (var g in p.Members) happiness += g.StayHappiness;
        happiness /= p.Members.Count;
        // Happiness 54 gives 4 stars, 53.9 gives 3.
        int stars = StarsFor(happiness);
        // E.g. happiness 20 gives 1 star; a complainer's minus one makes 0, which is clamped back
        // to 1. Early leavers get at most 2.
        if (who.Has(Trait.SerialComplainer)) stars--;
        if (p.LeavingEarly) stars = System.Math.Min(stars, 2);
        stars = System.Math.Clamp(stars, 1, 5);

        // Add up what everyone remembers about the camp.
        var mem = new Dictionary<ThoughtKind, float>();
        foreach (var g in p.Members)
            foreach (var (k, v) in g.Memory)
                mem[k] = (mem.TryGetValue(k, out float prev) ? prev : 0) + v;

        var ranked = new List<ThoughtKind>();
        foreach (var k in mem.Keys)
            if (ReviewText.Lines.ContainsKey(k)) ranked.Add(k);
        // Strongest memories first, by absolute summed value, so positives and negatives compete
        // in one ranking.
        ranked.Sort((a, b) => System.MathF.Abs(mem[b]).CompareTo(System.MathF.Abs(mem[a])));

        var sb = new StringBuilder();
        int used = 0;
        bool positive = stars >= 3;
        foreach (var k in ranked)
        {
            if (used >= 2) break;
            // Up to two lines agreeing with the verdict; a sum of exactly 0 counts as negative.
            if ((mem[k] > 0) != positive) continue;
            if (sb.Length > 0) sb.Append(' ');
            sb.Append(Loc.T(rng.Pick(ReviewText.Lines[k])));
            used++;
        }
        // At most one thing from the other side gets a mention.
        foreach (var k in ranked)
            if ((mem[k] > 0) != positive)
            {
                string other = Loc.LowerFirst(Loc.T(rng.Pick(ReviewText.Lines[k])));
                // With no agreeing line, the first opposing one opens the body on its own.
                if (sb.Length == 0) { sb.Append(other); break; }
                sb.Append(' ').Append(positive ? Loc.F("Only gripe: {0}", other) : Loc.F("To be fair: {0}", other));
                break;
            }
        if (sb.Length == 0)
            sb.Append(positive ? Loc.T("Nothing much happened, which at a campsite counts as a triumph.")
                               : Loc.T("Words fail me. Many words. All of them rude."));
        if (who.Believes(Content.BeliefFx.SixthStar) && stars == 5)
            sb.Append(' ').Append(Loc.T("I would give six stars but the website won't let me. I've written to them."));
        // Closers and Titles are indexed by stars - 1, so each needs five entries.
        sb.Append(' ').Append(Loc.T(rng.Pick(ReviewText.Closers[stars - 1])));

        // Nights counts at least one, even for a same-day departure; Spent adds pitch fees to
        // other spending.
        var r = new Review
        {
            Author = who.First + " " + who.Last[0] + ".",
            AuthorLine = Loc.T(who.Job.Title) + ", " + Loc.T(rng.Pick(Names.Hometowns)),
            Stars = stars,
            Title = Loc.T(rng.Pick(ReviewText.Titles[stars - 1])),
            Body = sb.ToString(),
            Day = w.Clock.Day,
            Influencer = who.Has(Trait.Influencer),
            Tribe = p.Tribe.Id,
            Acc = p.Acc,
            Nights = System.Math.Max(1, w.Clock.Day - p.ArrivalDay),
            Spent = p.Spent + p.PitchFees,
        };
        if (r.Influencer) r.Followers = rng.IntRange(2, 900) * 1000 + rng.IntRange(0, 999);
        return r;
    }
}
