/*
 * Drives a goat through the shared agent coroutine runner. Whenever it is idle, Update starts
 * either Leave, once Leaving is set or sim time passes LeaveAt, or one round of Wander. A single
 * random roll in Wander picks eating the nearest flower bed or bush, headbutting a nearby occupied
 * tent, or pottering; each errand ends after a few steps, so Update re-rolls. Leave walks off the
 * map, posts a summary using the crime counters and removes the goat from the world.
 */
using System.Collections.Generic;
using CampingManager.Content;
using CampingManager.Core;
using Godot;

namespace CampingManager.Sim;

/// <summary>
/// A goat roaming the campsite. It doesn't hurt anyone; it eats the flowers,
/// headbutts the tents, annoys the guests nearby and, after a while, leaves on its own.
/// </summary>
public sealed class Animal : Agent
{
    public static readonly string[] GoatNames = { "Gerald", "Princess Chaos", "Mr. Horns", "Barbara", "The Colonel", "Nibbles", "Duchess" };
    private static readonly string[] GoatLines = { "Meeeh.", "MEH.", "Mehhhhhh?", "*stares into your soul*" };
    public string Name;
    public bool Leaving;
    public float LeaveAt;
    public int FlowersEaten;
    public int TentsHeadbutted;

    public Animal(World w)
    {
        W = w;
        Id = w.NextId();
        Name = w.Rng.Pick(GoatNames);
        BaseSpeed = 1.5f;
        // Range 8 to 16 times 15 puts departure 120 to 240 seconds of sim time after spawning.
        LeaveAt = w.SimTime + Clock.SecondsPerHour * w.Rng.Range(8f, 16f); // when it decides to leave
    }

    /// <summary>From the save file: the name, the leaving time and the crimes are given by the load.</summary>
    internal Animal(World w, int id)
    {
        W = w;
        Id = id;
        BaseSpeed = 1.5f;
    }

    public void Update(float dt)
    {
        if (Idle)
            Interrupt(Leaving || W.SimTime > LeaveAt ? Leave() : Wander());
        RunBehavior(dt);
        if (Idle && Visible) Anim = Anim.Idle;
    }

    /// <summary>Scared away: no ceremony, it leaves right now.</summary>
    public void Scare()
    {
        // Interrupt drops the running errand, so an unfinished eat or headbutt is never counted.
        Leaving = true;
        Interrupt(Leave());
    }

    private IEnumerable<Step> Leave()
    {
        Leaving = true;
        Activity = Loc.T("Leaving, with dignity");
        Say(Loc.N("MEEEH."), 2f);
        // The edge argument is true when the goat is in the lower-X half of the world.
        yield return Step.Walk(W.WalkOffPoint(Pos.X < W.WorldWidth * 0.5f), null, 1.8f);
        W.Post(Loc.F("{0} the goat has left the campsite. Flowers eaten: {1}. Tents headbutted: {2}. Legend.",
            Loc.T(Name), FlowersEaten, TentsHeadbutted), MsgKind.Funny);
        // This runs whether or not the walk found a route, so the goat is always removed.
        W.RemoveAnimal(this);
    }

    private IEnumerable<Step> Wander()
    {
        var w = W;
        var r = w.Rng;
        float roll = r.F();

        // --- a patch of flowers nearby → eat it!
        if (roll < 0.35f)
        {
            Structure patch = null;
            // Squared distance, so only patches within 60 units qualify; bushes count as flowers.
            float best = 3600f;
            for (int i = 0; i < w.Structures.Count; i++)
            {
                var s = w.Structures[i];
                bool flower = s.Def.Kind is BuildKind.FlowerBed or BuildKind.Hedge;
                if (!flower) continue;
                float d = MathUtil.FlatDistSq(s.Center, Pos);
                if (d < best) { best = d; patch = s; }
            }
            if (patch != null)
            {
                Activity = Loc.F("Eating {0}. Delicious.", Content.FacilityNames.Display(patch.Name));
                // A random offset of up to 1.4 in X and Z keeps the goat off the exact centre.
                yield return Step.Walk(patch.Center + new Vector3(r.Range(-1.4f, 1.4f), 0f, r.Range(-1.4f, 1.4f)), null, 1.0f);
                yield return Step.Act(7f, Anim.Eat);
                FlowersEaten++;
                if (r.Chance(0.3f)) Say(Loc.N("*munch munch*"), 2f);
                yield break;
            }
        }
        // --- a tent nearby?! Headbutt it.
        else if (roll < 0.6f)
        {
            Party victim = null;
            foreach (var p in w.Parties)
            {
                if (p.State != PartyState.Staying || p.Acc != Accommodation.Tent) continue;
                // Each staying tent is skipped with a 70% chance, so the victim is not always the
                // first in the list; the next check's 6400 means within 80 units.
                if (!r.Chance(0.3f)) continue;
                if (MathUtil.FlatDistSq(p.SetupSpot, Pos) < 6400f) { victim = p; break; }
            }
            if (victim != null)
            {
                Activity = Loc.T("Approaching a tent with intent");
                yield return Step.Walk(victim.SetupSpot + new Vector3(1.8f, 0f, 0.5f), null, 1.0f);
                Activity = Loc.T("Headbutting a tent");
                yield return Step.Act(2.5f, Anim.Hammer, MathUtil.YawOf(MathUtil.Flat(victim.SetupSpot - Pos)));
                TentsHeadbutted++;
                Say(Loc.N("MEH!"), 1.5f);
                // Members within 20 units (400 squared) of the goat get the goat thought.
                foreach (var g in victim.Members)
                    if (MathUtil.FlatDistSq(g.Pos, Pos) < 400f)
                        g.Think(ThoughtKind.Goat);
                yield break;
            }
        }

        // --- goat business: potter around, eat something small
        Activity = Loc.T("Doing goat things");
        yield return Step.Walk(GuestAI.RandomSpotNear(w, Pos, 10, false), null, 0.8f);
        // Pauses 3 to 7 seconds facing a random direction.
        yield return Step.Act(r.Range(3f, 7f), r.Chance(0.5f) ? Anim.Eat : Anim.Idle, r.Range(0f, Mathf.Tau));
        if (r.Chance(0.15f)) Say(r.Pick(GoatLines), 2f);
    }
}
