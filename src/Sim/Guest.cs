/*
 * Builds a guest from its party's tribe and social class with weighted random rolls, then on each
 * tick drains needs, moves Happiness toward a target made from needs, recent thoughts and
 * temperament, and every few seconds scans the surroundings for litter, mud, noise, weather,
 * views, wifi, gnomes and animals. Every reaction goes through Think or ThinkLine, which respect a
 * per-kind cooldown, and then AddThought, which scales mood by traits, keeps the newest twelve
 * thoughts and feeds Memory and park stats. PriceAcceptable is meant to be asked before Pay, which
 * moves money from the party wallet into the park economy and the structure's takings. Save writes
 * the generated state to JSON and Load rebuilds a guest from it, using defaults for absent keys.
 */
using System.Text.Json.Nodes;
using CampingManager.Content;
using CampingManager.Core;
using Godot;

namespace CampingManager.Sim;

/// <summary>One adult or child who arrives, rents a spot, judges everything, eats,
/// poops and leaves.</summary>
public sealed class Guest : Agent
{
    // identity
    public string First, Last;
    public int Age;
    public bool Child;
    public Party Party;
    public TribeDef Tribe;
    public JobDef Job;
    public BeliefDef Belief;
    public SocialClass Class;

    // personality
    public readonly bool[] TraitFlags = new bool[(int)Trait.Count];
    public readonly List<Trait> TraitList = new();
    /// <summary>
    /// Each tolerance is clamped to 1..100 when created; larger DirtTol and NoiseTol raise the
    /// litter and noise thresholds in CheckEnvironment, and larger PriceTol raises the price a
    /// guest accepts.
    /// </summary>
    public float DirtTol, NoiseTol, PriceTol;
    /// <summary>
    /// Hours of the day, where values above 24 mean past midnight, such as 25.5 for half past one.
    /// </summary>
    public float BedHour, WakeHour;

    // needs
    public readonly float[] Needs = new float[Enum.GetValues<Need>().Length];
    public float Happiness = 70f;
    /// <summary>
    /// Running total and count of Happiness samples, taken once per happiness update while the
    /// party is Staying; StayHappiness averages them.
    /// </summary>
    public float HappySum;
    public int HappyN;
    public readonly List<Thought> Thoughts = new();
    /// <summary>
    /// Summed mood per thought kind across the whole stay; Occupation, Belief and Trait thoughts
    /// are left out.
    /// </summary>
    public readonly Dictionary<ThoughtKind, float> Memory = new();
    /// <summary>
    /// Sim time at which each thought kind was last added, used by Think and ThinkLine to suppress
    /// repeats.
    /// </summary>
    private readonly Dictionary<ThoughtKind, float> _cooldown = new();

    // appearance
    public Color Skin, Hair, Shirt, Pants, Shoes;
    public Hat Hat;
    public float Height = 1.75f, Girth = 1f;
    public bool LongHair, Bald, Belly, WhiteSocks;
    public float Sunburn;
    /// <summary>
    /// Sim time until which a guest still counts as cooled after leaving a pool-type service,
    /// shielding them from heatwave complaints.
    /// </summary>
    public float CoolUntil;
    public bool Poncho, CampShirt;
    /// <summary>
    /// Incremented by Wear whenever clothing may have changed, so the visuals can tell the look
    /// changed.
    /// </summary>
    public int LookVersion;

    // sim
    public Vehicle InVehicle;
    public bool Asleep;
    public bool Chilling;
    public Service CurrentService;
    public int SleepDisturb;
    public readonly HashSet<BuildKind> RidesTried = new();
    public float LastFeatureWalk;
    /// <summary>
    /// Starts far in the past so the first tunnel entry always passes the 600-second gate in
    /// OnTunnel.
    /// </summary>
    public float LastTunnelThought = -9999f;
    public bool SleptBadlyFlag;

    public string Name => First + " " + Last;
    public bool Has(Trait t) => TraitFlags[(int)t];
    public bool Believes(BeliefFx fx) => Belief != null && Belief.Fx == fx;

    public float GetNeed(Need n) => Needs[(int)n];
    public void AddNeed(Need n, float v) => Needs[(int)n] = Math.Clamp(Needs[(int)n] + v, 0, 100);

    public void SetNeed(Need n, float v) => Needs[(int)n] = Math.Clamp(v, 0, 100);

    public string ClassName => Loc.T(Tribes.ClassNames[(int)Class]);

    /// <summary>
    /// Falls back to current Happiness until the first Staying sample exists, so it never divides
    /// by zero.
    /// </summary>
    public float StayHappiness => HappyN > 0 ? HappySum / HappyN : Happiness;

    /// <summary>
    /// Thresholds are checked from the top down; for example 64 fails the 65 check and lands on
    /// "Content".
    /// </summary>
    public string Face => Happiness >= 80 ? "Ecstatic" : Happiness >= 65 ? "Happy" : Happiness >= 50 ? "Content" :
        Happiness >= 35 ? "Grumpy" : Happiness >= 20 ? "Miserable" : "Furious";

    // ---- creation -------------------------------------------------------------

    public static Guest Create(World w, Party p, bool child)
    {
        Rng r = w.Rng;
        TribeDef t = p.Tribe;
        Guest g = new()
        {
            W = w,
            Id = w.NextId(),
            Party = p,
            Tribe = t,
            Child = child,
            Class = p.Class,
            Last = p.Surname,
        };
        g.First = r.Pick(child ? Names.Kids : Names.First);
        // Children get 4 to 14 regardless of tribe; adults get an age band chosen by tribe, with a
        // general band for any other tribe.
        g.Age = child ? r.IntRange(4, 14) : t.Id switch
        {
            TribeId.Retirees => r.IntRange(62, 86),
            TribeId.Backpackers => r.IntRange(19, 31),
            TribeId.Ravers => r.IntRange(18, 33),
            TribeId.Families => r.IntRange(27, 49),
            TribeId.Surfers => r.IntRange(18, 42),
            _ => r.IntRange(21, 70),
        };

        // vocation (richer classes skew towards richer jobs)
        if (child)
            g.Job = r.Pick(Jobs.Child);
        else
        {
            // Maps the class enum onto a 0..1 scale by dividing by five, so it can be compared
            // with each job's Wealth.
            float classWealth = (int)p.Class / 5f;
            float[] wts = new float[Jobs.Adult.Length];
            for (int i = 0; i < wts.Length; i++)
                wts[i] = 1f / (0.12f + MathF.Abs(Jobs.Adult[i].Wealth - classWealth));
            g.Job = Jobs.Adult[r.Weighted(wts)];
        }

        // belief reflects the crowd a bit
        if (t.Id == TribeId.Ufologists && r.Chance(0.6f))
            g.Belief = Array.Find(Beliefs.All, b => b.Fx == BeliefFx.LovesAliens);
        else if (t.Id == TribeId.Anglers && r.Chance(0.4f))
            g.Belief = Array.Find(Beliefs.All, b => b.Fx == BeliefFx.LovesLake);
        else if (t.Id == TribeId.Ravers && r.Chance(0.35f))
            g.Belief = Array.Find(Beliefs.All, b => b.Fx == BeliefFx.LoudMusicHeals);
        else
            g.Belief = r.Pick(Beliefs.All);

        // traits: tribe flavours are common, the rest are a dice roll
        int want = child ? r.IntRange(1, 2) : r.IntRange(2, 3);
        // Tribe-typical traits get first chance, each at 45 percent, until the wanted count is
        // reached.
        foreach (Trait tr in t.TraitBias)
            if (g.TraitList.Count < want && r.Chance(0.45f))
                g.AddTrait(tr);
        // Caps the random fill at 40 attempts, so a guest can end with fewer traits than wanted
        // when rolls keep being rejected.
        int guard = 0;
        while (g.TraitList.Count < want && guard++ < 40)
        {
            TraitDef d = Traits.All[r.Int(Traits.All.Length)];
            // A trait's Weight acts as its acceptance threshold: rolls above it are skipped, so
            // rarer traits take more attempts.
            if (r.F() > d.Weight) continue;
            // Adult-only traits are never given to children.
            if (child && d.Id is Trait.Cheapskate or Trait.BigSpender or Trait.Influencer or Trait.GnomeCollector
                or Trait.Snob or Trait.DadBod or Trait.FlagWaver or Trait.KaraokeMenace or Trait.DadJoker
                or Trait.SockSandalPurist) continue;
            if (d.Id == Trait.Influencer && !r.Chance(0.25f)) continue;
            g.AddTrait(d.Id);
        }
        // These schedule traits are added after the count limit, so they can push a guest beyond
        // the wanted number; AddTrait still refuses one if its opposite is already present.
        if ((t.Id == TribeId.Ravers || t.Id == TribeId.Ufologists) && r.Chance(t.NightOwl))
            g.AddTrait(Trait.NightOwl);
        if (r.Chance(t.EarlyBird * 0.5f))
            g.AddTrait(Trait.EarlyBird);

        // thresholds
        g.DirtTol = r.Range(t.Dirt.X, t.Dirt.Y);
        // Tolerance adjustments stack; a germophobe hypochondriac child loses 35 and 20, gains 18,
        // then is clamped to at least 1.
        if (g.Has(Trait.Germophobe)) g.DirtTol -= 35;
        if (g.Has(Trait.MudEnthusiast)) g.DirtTol += 30;
        if (g.Has(Trait.Hypochondriac)) g.DirtTol -= 20;
        if (g.Believes(BeliefFx.NoShowers)) g.DirtTol += 20;
        if (child) g.DirtTol += 18;
        g.DirtTol = Math.Clamp(g.DirtTol, 1, 100);

        g.NoiseTol = r.Range(t.Noise.X, t.Noise.Y);
        if (g.Has(Trait.PartyAnimal)) g.NoiseTol += 25;
        if (g.Has(Trait.EarlyBird)) g.NoiseTol -= 15;
        if (g.Has(Trait.Introvert)) g.NoiseTol -= 10;
        if (g.Believes(BeliefFx.LoudMusicHeals)) g.NoiseTol += 25;
        if (child) g.NoiseTol += 15;
        g.NoiseTol = Math.Clamp(g.NoiseTol, 1, 100);

        // what they expect to pay, relative to their pocket
        g.PriceTol = Tribes.ClassPriceTolerance[(int)p.Class]
            * (g.Has(Trait.Cheapskate) ? 0.65f : 1f)
            * (g.Has(Trait.BigSpender) ? 1.6f : 1f)
            * r.Range(0.9f, 1.15f);

        // schedule (24:xx = small hours)
        g.BedHour = child ? r.Range(20.5f, 21.5f) : r.Range(22, 23.5f);
        g.WakeHour = child ? r.Range(7f, 8f) : r.Range(7f, 8.7f);
        if (g.Has(Trait.EarlyBird)) { g.BedHour = r.Range(20.5f, 21.5f); g.WakeHour = r.Range(5f, 6f); }
        // Night owls keep going into the small hours, up to 27, which is three in the morning;
        // because of opposite-trait blocking, only one of these two schedule overrides can apply.
        if (g.Has(Trait.NightOwl)) { g.BedHour = r.Range(25.0f, 27f); g.WakeHour = r.Range(9.5f, 11f); }

        // Every need starts fairly full, then the bladder is overwritten with a lower range so
        // early toilet trips happen.
        for (int i = 0; i < g.Needs.Length; i++) g.Needs[i] = r.Range(60, 95);
        g.Needs[(int)Need.Bladder] = r.Range(35, 75);

        // look
        string[] skins = { "#f6d7c3", "#eac0a0", "#d9a77e", "#c08a5f", "#9c6b45", "#7a4e2f", "#5a3825", "#f1c9a5" };
        g.Skin = new Color(r.Pick(skins));
        string[] hairs = { "#1c1410", "#3b2a1e", "#6b4a2b", "#a87b4f", "#d9b36c", "#e8d39a", "#8c2f1b", "#2a2a2a" };
        g.Hair = new Color(r.Pick(hairs));
        if (g.Age > 58) g.Hair = new Color(r.Pick(new[] { "#d8d8d8", "#bdbdbd", "#f0f0f0", "#9e9e9e" }));
        if (t.Id == TribeId.Ravers && r.Chance(0.4f))
            g.Hair = new Color(r.Pick(new[] { "#ff4fd8", "#3fd0ff", "#a6ff3f", "#ffcf3f" }));
        g.Bald = !child && g.Age > 40 && r.Chance(0.2f);
        g.LongHair = r.Chance(0.45f);
        g.Shirt = r.Pick(t.Shirts);
        g.Pants = r.Pick(t.Pants);
        g.Shoes = new Color(r.Pick(new[] { "#2b2b2b", "#5a4632", "#f2f2f2", "#7a2a2a", "#2f3e5c" }));
        g.Hat = child ? (r.Chance(0.3f) ? Hat.Cap : Hat.None) : r.Pick(t.Hats);
        if (g.Hat == Hat.None && g.Believes(BeliefFx.LovesAliens)) g.Hat = Hat.Tinfoil;

        // Children grow linearly with age: a 4-year-old is about 0.85 and a 14-year-old about
        // 1.40, each with up to 0.04 of jitter; adults over 75 lose 0.04.
        g.Height = child ? 0.85f + (g.Age - 4) * 0.055f + r.Range(-0.04f, 0.04f) : r.Range(1.58f, 1.92f) - (g.Age > 75 ? 0.04f : 0f);
        g.Girth = child ? 0.9f : r.Range(0.88f, 1.25f);
        g.Belly = g.Has(Trait.DadBod) || (!child && r.Chance(0.15f));
        // A belly forces girth to at least 1.12 so the body shape matches the flag.
        if (g.Belly) g.Girth = MathF.Max(g.Girth, 1.12f);
        g.WhiteSocks = g.Has(Trait.SockSandalPurist);
        g.BaseSpeed = child ? r.Range(2f, 2.4f) : (g.Age > 70 ? r.Range(1.25f, 1.5f) : r.Range(1.7f, 2f));
        // Random offset of up to 0.75 on each ground axis, which stops party members from standing
        // in exactly the same spot.
        g.Offset = new Vector3(r.Range(-0.75f, 0.75f), 0, r.Range(-0.75f, 0.75f));
        return g;
    }

    /// <summary>
    /// Adds a trait unless it is already held or its listed opposite is held, so contradictory
    /// pairs never appear together; the first one added wins.
    /// </summary>
    public void AddTrait(Trait t)
    {
        if (Has(t)) return;
        Trait? opp = t switch
        {
            Trait.EarlyBird => Trait.NightOwl,
            Trait.NightOwl => Trait.EarlyBird,
            Trait.Germophobe => Trait.MudEnthusiast,
            Trait.MudEnthusiast => Trait.Germophobe,
            Trait.Cheapskate => Trait.BigSpender,
            Trait.BigSpender => Trait.Cheapskate,
            Trait.TinyBladder => Trait.BladderOfSteel,
            Trait.BladderOfSteel => Trait.TinyBladder,
            Trait.Introvert => Trait.SocialButterfly,
            Trait.SocialButterfly => Trait.Introvert,
            Trait.Litterbug => Trait.NeatFreak,
            Trait.NeatFreak => Trait.Litterbug,
            Trait.Snob => Trait.Hippie,
            Trait.Hippie => Trait.Snob,
            _ => null,
        };
        if (opp != null && Has(opp.Value)) return;
        TraitFlags[(int)t] = true;
        TraitList.Add(t);
    }

    // ---- tick -----------------------------------------------------------------

    public void Update(float dt)
    {
        // Departed parties freeze their guests completely, with no need decay or behaviour.
        if (Party.State == PartyState.Gone) return;
        DecayNeeds(dt);
        _happyTimer += dt;
        // Happiness is recomputed about once per second of accumulated time, passing the real
        // elapsed time so the easing stays frame-rate independent.
        if (_happyTimer >= 1f) { UpdateHappiness(_happyTimer); _happyTimer = 0; }

        if (InVehicle != null)
        {
            // A guest riding in a vehicle copies its position, stays hidden and runs no behaviour,
            // although needs and happiness still change.
            Pos = InVehicle.Pos;
            Yaw = InVehicle.Yaw;
            Visible = false;
            Anim = Anim.Hidden;
            return;
        }

        // occasional people-watching
        if (Party.State == PartyState.Staying)
        {
            _envTimer += dt;
            if (_envTimer > 5f)
            {
                // Resetting to a random 0 to 1.5 instead of zero spaces scans about 3.5 to 5
                // seconds apart and staggers guests so they do not all scan on the same tick.
                _envTimer = W.Rng.Range(0f, 1.5f);
                CheckEnvironment();
            }
            // Only staying guests pick new behaviours; other party states run whatever behaviour
            // is already set.
            if (Behavior == null)
                Interrupt(GuestAI.Choose(this));
        }

        RunBehavior(dt);
        if (Behavior == null && Visible) Anim = Anim.Idle;
    }

    private float _happyTimer;
    private float _envTimer;

    private void DecayNeeds(float dt)
    {
        bool asleep = Asleep;
        // Sleep slows hunger, thirst and hygiene loss to 30 percent; the bladder has its own 22
        // percent sleep factor.
        float rate = asleep ? 0.3f : 1f;
        // Awake adults lose 0.38 hunger per second, so a full 80 empties in about 210 seconds;
        // children lose it 15 percent faster.
        Needs[(int)Need.Hunger] -= 0.38f * dt * rate * (Child ? 1.15f : 1f);
        Needs[(int)Need.Thirst] -= 0.42f * dt * rate * (W.Weather == Weather.Heatwave ? 1.7f : 1f);
        // The bladder traits are opposites, so at most one of the two factors applies: 0.72 per
        // second for a tiny bladder and 0.16 for a bladder of steel.
        float bl = 0.4f * (Has(Trait.TinyBladder) ? 1.8f : 1f) * (Has(Trait.BladderOfSteel) ? 0.4f : 1f);
        Needs[(int)Need.Bladder] -= bl * dt * (asleep ? 0.22f : 1f);
        Needs[(int)Need.Hygiene] -= 0.15f * dt * (Child ? 1.4f : 1f)
            * (W.Weather == Weather.Heatwave ? 1.4f : 1f) * rate
            * (W.SimTime < Party.LaundryUntil ? 0.7f : 1f);
        if (asleep)
            Needs[(int)Need.Energy] += 0.9f * dt;
        else
        {
            Needs[(int)Need.Energy] -= 0.19f * dt;
            Needs[(int)Need.Fun] -= 0.22f * dt * (Child ? 1.3f : 1f);
            float soc = Has(Trait.SocialButterfly) ? 2f : (Has(Trait.Introvert) ? 0.4f : 1f);
            Needs[(int)Need.Social] -= 0.13f * dt * soc;
        }
        // A single clamp at the end keeps every need within 0..100 after all the adjustments.
        for (int i = 0; i < Needs.Length; i++) Needs[i] = Math.Clamp(Needs[i], 0, 100);
    }

    /// <summary>
    /// One weight per need in Need's numeric order; it must have at least as many entries as Needs.
    /// </summary>
    private static readonly float[] NeedWeights = { 1.2f, 1, 1.3f, 0.7f, 0.8f, 1, 0.5f };

    private void UpdateHappiness(float dt)
    {
        // base from needs
        float sum = 0f, wsum = 0f, worst = 100f;
        for (int i = 0; i < Needs.Length; i++)
        {
            float v = Needs[i];
            // Guests who believe in not showering ignore hygiene, counting it as full both in the
            // average and for the worst-need penalty.
            if (i == (int)Need.Hygiene && Believes(BeliefFx.NoShowers)) v = 100f;
            sum += v * NeedWeights[i];
            wsum += NeedWeights[i];
            worst = MathF.Min(worst, v);
        }
        // Weighted average minus half of how far the worst need sits below 45; for example, an
        // average of 75 with a worst need of 25 gives 75 minus 10, which is 65.
        float target = sum / wsum - MathF.Max(0f, 45f - worst) * 0.5f;

        // fading thoughts
        float mood = 0f;
        foreach (Thought th in Thoughts)
        {
            float age = W.SimTime - th.Time;
            // Each thought fades linearly to nothing over 300 seconds, so a -10 thought that is
            // 150 seconds old counts as -5.
            if (age < 300f) mood += th.Mood * (1f - age / 300f);
        }
        // The sum of recent moods is capped more tightly on the positive side than on the negative
        // side.
        mood = Math.Clamp(mood, -40, 30);

        // temperament
        float temper = 0f;
        if (Has(Trait.Optimist)) temper += 8;
        if (Has(Trait.SerialComplainer)) temper -= 5;
        if (Believes(BeliefFx.Grumpy)) temper -= 6;
        if (Believes(BeliefFx.Cheerful)) temper += 6;
        if (Believes(BeliefFx.TuesdayCursed) && W.Clock.DayOfWeek == 1) temper -= 8;
        if (Has(Trait.Hangry) && Needs[(int)Need.Hunger] < 30) temper -= 12;
        if (W.Knows(ScienceId.FiveStarService) && Party.Acc is Accommodation.Glamping or Accommodation.Hotel)
            temper += 5;
        if (Party.State is PartyState.Arriving or PartyState.Staying)
            temper += Party.StayBias;

        // Needs contribute at most 62 points on top of a base of 25, so mood and temper decide the
        // extremes.
        float target2 = target * 0.62f + 25f + mood + temper;
        // Happiness moves 6 percent of the gap per second, capped at the full gap; from 70 toward
        // 50 after one second it becomes 68.8.
        Happiness += (Math.Clamp(target2, 0f, 100f) - Happiness) * MathF.Min(1f, 0.06f * dt);
        Happiness = Math.Clamp(Happiness, 0f, 100f);
        // Only time spent staying counts toward the stay average.
        if (Party.State == PartyState.Staying)
        {
            HappySum += Happiness;
            HappyN++;
        }
    }

    // ---- thoughts -------------------------------------------------------------

    public bool Think(ThoughtKind k, string arg = null, float cooldown = 150f, bool bubble = true)
    {
        // Returns false without adding anything if this kind was recorded within the cooldown
        // window; the window is measured from the last AddThought of the same kind, whatever its
        // source.
        if (_cooldown.TryGetValue(k, out float last) && W.SimTime - last < cooldown) return false;
        ThoughtInfo info = ThoughtBank.Info[k];
        string line = W.Rng.Pick(info.Lines);
        // Only facility and tribe-name arguments go through NameArg for translation; any other
        // argument, such as a money string, is inserted unchanged.
        string text = arg == null ? Loc.T(line)
            : Loc.F(line, (k is ThoughtKind.MissingAmenity or ThoughtKind.NeighbourClash or ThoughtKind.BookingLetDown)
                ? NameArg(arg) : arg);
        AddThought(k, text, info.Mood, info.Complaint, bubble);
        return true;
    }

    // ThoughtBank argument values arrive in English: facility names and Tribe.Name.
    // Render them for the reader's language.
    private static string NameArg(string arg)
    {
        // A direct translation is tried first, then tribe names matched against their lower-case
        // form; the arg has to be lower case for that match to succeed.
        if (Loc.English) return arg;
        string t = Loc.T(arg);
        if (t != arg) return t;
        foreach (TribeDef td in Tribes.All)
            if (td.Name.ToLowerInvariant() == arg)
                return Loc.LowerFirst(Loc.T(td.Name));
        return arg;
    }

    /// <summary>
    /// Like Think, but with caller-supplied text and mood; any negative mood also marks it as a
    /// complaint.
    /// </summary>
    public bool ThinkLine(ThoughtKind k, string text, float mood, float cooldown = 400f, bool bubble = true)
    {
        if (_cooldown.TryGetValue(k, out float last) && W.SimTime - last < cooldown) return false;
        AddThought(k, Loc.T(text), mood, mood < 0, bubble);
        return true;
    }

    public void AddThought(ThoughtKind k, string text, float mood, bool complaint, bool bubble = true)
    {
        // The cooldown is stamped before anything else, so even quips and direct AddThought calls
        // block later Think calls of the same kind.
        _cooldown[k] = W.SimTime;
        // Trait scalings multiply in sequence; a drama llama who is also a serial complainer turns
        // -5 into -13.
        if (Has(Trait.DramaLlama)) mood *= 2f;
        if (Has(Trait.Optimist) && mood < 0) mood *= 0.6f;
        if (Has(Trait.SerialComplainer) && mood < 0) mood *= 1.3f;
        // Guests whose job title begins with this text have their thought replaced by a randomly
        // picked mime line, but the mood stays the same.
        if (Job.Title.StartsWith("Retired Mime"))
            text = Loc.T(W.Rng.Pick(new[] { "...", mood >= 0 ? Loc.N("(mimes a huge smile)") : Loc.N("(mimes a deep sigh)"),
                Loc.N("(pretends to be trapped in a toilet cubicle)") }));

        Thoughts.Add(new Thought { Kind = k, Text = text, Mood = mood, Time = W.SimTime, Day = W.Clock.Day, Hour = W.Clock.Hour });
        // Keeps only the newest 12 thoughts, dropping the oldest first.
        if (Thoughts.Count > 12) Thoughts.RemoveAt(0);

        if (k != ThoughtKind.Occupation && k != ThoughtKind.Belief && k != ThoughtKind.Trait)
        {
            Memory[k] = (Memory.TryGetValue(k, out float old) ? old : 0f) + mood;
            // Complaints and negative moods are counted as negative stats, positive moods as
            // positive ones, and zero-mood non-complaints are not counted.
            if (complaint || mood < 0) W.Stats.Count(k, complaint);
            else if (mood > 0) W.Stats.Count(k, false);
        }
        // Only 40 percent of bubbled thoughts are shown as speech.
        if (bubble && W.Rng.Chance(0.4f)) Say(text, 4.5f);
    }

    public void Quip()
    {
        // A quip is an even split between a job line and the belief line, each worth a mood of +1.
        if (W.Rng.Chance(0.5f))
            AddThought(ThoughtKind.Occupation, Loc.T(W.Rng.Pick(Job.Quips)), 1, false);
        else
            AddThought(ThoughtKind.Belief, Loc.T(Belief.Quip), 1, false);
    }

    private void CheckEnvironment()
    {
        // Hidden or sleeping guests, and positions off the grid, are not scanned.
        if (!Visible || Asleep) return;
        int cell = W.CellAt(Pos);
        if (cell < 0) return;
        Rng r = W.Rng;

        // The litter threshold scales with tolerance: DirtTol 50 needs more than 8 litter within
        // two cells.
        if (W.LitterAround(cell, 2) > 3f + DirtTol / 100f * 10f)
            Think(ThoughtKind.Litter, null, 240f);
        // Only lawn purists or guests with low dirt tolerance notice worn ground.
        if (Has(Trait.LawnPurist) || DirtTol < 30f)
            if (W.WearAround(cell, 1) > 0.55f) Think(ThoughtKind.Muddy, null, 240f);
        // The noise threshold is 16 plus half of NoiseTol, so a tolerance of 40 gives 36.
        if (W.NoiseMap[cell] > 16f + NoiseTol * 0.5f)
            Think(ThoughtKind.NoiseDay, null, 240f);
        bool outdoors = CurrentService == Service.None ||
                        CurrentService is Service.Play or Service.Campfire or Service.Boules or Service.Yoga
                            or Service.MiniGolf or Service.Tennis or Service.Cinema or Service.Animals;
        bool cool = CurrentService is Service.Pool or Service.HotTub or Service.Splash;
        // Using a pool-type service extends coolness to 30 seconds past now; otherwise the guest
        // is cool only while that earlier window lasts.
        if (cool) CoolUntil = MathF.Max(CoolUntil, W.SimTime + 30f);
        else cool = W.SimTime < CoolUntil;
        // Rain only bothers adults who are outdoors; a poncho swaps the rain complaint for a rare
        // poncho thought.
        if ((W.Weather == Weather.Rain || W.Weather == Weather.Storm) && outdoors && !Child)
        {
            if (Poncho)
            {
                if (r.Chance(0.05f)) Think(ThoughtKind.Poncho, null, 900f);
            }
            else if (r.Chance(Believes(BeliefFx.HatesRain) ? 0.8f : 0.3f))
                Think(ThoughtKind.Rain, null, 400f);
        }
        else if (W.Weather == Weather.Heatwave && !cool)
        {
            // A nearby first-aid post cuts the heat complaint chance most, to 10 percent; a sun
            // hat cuts it to 16 from 25.
            if (r.Chance(W.NearFirstAid(Pos) ? 0.1f : (Hat == Hat.SunHat ? 0.16f : 0.25f)))
                Think(ThoughtKind.Heat, null, 400f);
        }
        else if (W.Weather == Weather.Sunny && r.Chance(0.04f))
            Think(ThoughtKind.NiceWeather, null, 600f);

        // View and wifi checks run only within 10 units of the party's home spot, since the
        // squared distance must be below 100.
        if (Party.Unit != null && MathUtil.FlatDistSq(Pos, Party.Home) < 100f)
        {
            int homeCell = W.CellAt(Party.Home);
            if (homeCell >= 0)
            {
                float beauty = W.BeautyAt(homeCell);
                float want = (Has(Trait.BirdWatcher) || Believes(BeliefFx.LovesTrees)) ? 5f : 3f;
                // Views need beauty above 6, or above 8 for bird watchers and tree lovers; only
                // adults complain about ugly ones.
                if (beauty > want + 3) Think(ThoughtKind.LovelyView, null, 900f);
                else if (beauty < -0.5f && !Child) Think(ThoughtKind.UglyView, null, 900f);
                if ((Has(Trait.WifiAddict) || Tribe.Id == TribeId.Glampers || Believes(BeliefFx.LovesWifi)) && !Child)
                {
                    // Wifi counts as missing both where the home cell has no coverage and while
                    // the lights are off.
                    if (!W.WifiMap[homeCell] || !W.LightsOn) Think(ThoughtKind.NoWifi, null, 300f);
                    else if (r.Chance(0.1f)) Think(ThoughtKind.Wifi, null, 900f);
                }
            }
        }
        if (Believes(BeliefFx.GnomeFear))
            foreach (Structure s in W.Structures)
                if (s.Def.Kind == BuildKind.Gnome && MathUtil.FlatDistSq(s.Center, Pos) < 10f * 10f)
                { Think(ThoughtKind.Gnomes, null, 600f); break; }

        // animals
        foreach (Animal a in W.Animals)
            if (MathUtil.FlatDistSq(a.Pos, Pos) < 36f)
            {
                // Only the first animal within 6 units counts, giving fun once per scan, with a
                // larger boost once animal husbandry is known.
                Think(ThoughtKind.Goat, null, 900f);
                AddNeed(Need.Fun, W.Knows(ScienceId.AnimalHusbandry) ? 18 : 10);
                break;
            }

        // far side, lonely it is
        if (Party.Unit != null && W.SPZ > 0 && Party.Home.Z > W.SouthStart * World.Cell
            && MathUtil.FlatDistSq(Pos, Party.Home) < 100f && r.Chance(0.04f))
            Think(ThoughtKind.FarSide, null, 2000f);

        // Each scan has a 5 percent chance of a quip, independent of everything else.
        if (r.Chance(0.05f)) Quip();
    }

    /// <summary>Judge a service: would they pay this, and what would they think.</summary>
    public bool PriceAcceptable(Structure s, out float price, bool desperate = false)
    {
        // The structure's current price is compared with its definition's base price to judge
        // value.
        price = s.Price(W);
        float baseP = s.Def.Price;
        // Free or near-free services are accepted without touching the wallet.
        if (price <= 0.01f) return true;
        if (Party.Wallet < price)
        {
            Think(ThoughtKind.Broke, null, 400f);
            return false;
        }
        // Once affordable, anything with no positive base price is accepted, since no ratio can be
        // formed.
        if (baseP <= 0) return true;

        // Ratio of the asked price to what this guest expects; with base 4, PriceTol 1 and
        // multiplier 1, a price of 6 gives 1.5.
        float mult = price / (baseP * PriceTol * W.PriceTolMul);
        // Above 1.35 the guest refuses, unless desperate and below 2.2; the price 6 example is
        // refused normally but accepted when desperate.
        if (mult > 1.35f && !(desperate && mult < 2.2f))
        {
            Think(ThoughtKind.TooExpensive, MathUtil.MoneyExact(price), 200f);
            return false;
        }
        // Below 0.7 the guest accepts and may think it a bargain; a price of 2.5 on base 4 gives
        // 0.625.
        if (mult < 0.7f)
            Think(ThoughtKind.Bargain, MathUtil.MoneyExact(price), 400f);
        return true;
    }

    /// <summary>Hand over money (the structure's register and the park accounts update).</summary>
    public void Pay(Structure s, float price, string category)
    {
        // Zero or negative prices change nothing.
        if (price <= 0) return;
        Party.Wallet -= price;
        Party.Spent += price;
        W.Eco.Earn(price, category);
        s.RevenueToday += price;
        s.RevenueTotal += price;
        // The floating money label is shown for only about a third of payments.
        if (W.Rng.Chance(0.35f))
            W.Float(s.Door + Vector3.Up * 2.6f, "+" + MathUtil.MoneyExact(price), new Color(0.55f, 1f, 0.45f));
        // tip jars: a little extra occasionally
        if (price >= 2 && !s.Def.IsLodging && W.Enacted(PolicyId.TipJars))
        {
            // Cheapskates and snobs never tip and may grumble instead; others tip 1 one time in
            // five, taken from the wallet and booked as tips, but not added to Party.Spent or the
            // structure's revenue.
            if (Has(Trait.Cheapskate) || Has(Trait.Snob)) { if (W.Rng.Chance(0.25f)) Think(ThoughtKind.TipJar, null, 900f); }
            else if (W.Rng.Chance(0.2f)) { Party.Wallet -= 1; W.Eco.Earn(1f, "Tips"); }
        }
    }

    protected override void OnWalkedOn(int cell, float dt)
    {
        // Wear builds only on owned, bare grass cells with no structure; it grows twice as fast
        // when wetness is above 0.5 and caps at 1, so a dry cell goes from 0 to 1 in about 222
        // seconds of walking.
        if (W.Surf[cell] == Surface.None && W.StructAt[cell] < 0 && W.Ter[cell] == Terrain.Grass && W.IsOwned(cell))
            W.Wear[cell] = MathF.Min(1f, W.Wear[cell] + dt * (W.Wetness > 0.5f ? 0.009f : 0.0045f));
    }

    protected override bool UsesTeleporters => true;

    protected override void OnTunnel(bool inside)
    {
        // Only entering a tunnel counts, at most once every 600 seconds; the thought itself then
        // has a 35 percent chance and its own cooldown.
        if (!inside || W.SimTime - LastTunnelThought < 600) return;
        LastTunnelThought = W.SimTime;
        if (W.Rng.Chance(0.35f)) Think(ThoughtKind.Tunnel, null, 1200f);
    }

    /// <summary>
    /// Null arguments leave that item unchanged; LookVersion bumps even when all three are null.
    /// </summary>
    public void Wear(Color? shirt = null, Hat? hat = null, bool? poncho = null)
    {
        if (shirt != null) Shirt = shirt.Value;
        if (hat != null) Hat = hat.Value;
        if (poncho != null) Poncho = poncho.Value;
        LookVersion++;
    }

    public void MaybeLitter()
    {
        int cell = W.CellAt(Pos);
        if (cell < 0) return;
        // Neat freaks never litter, and no one litters on a cell flagged in the bin map.
        if (Has(Trait.NeatFreak) || W.BinMap[cell]) return;
        // The first matching case sets the chance, so a raver child uses the raver 30 percent, not
        // the child 25.
        float chance = Has(Trait.Litterbug) ? 0.7f : Tribe.Id == TribeId.Ravers ? 0.3f : Child ? 0.25f : 0.1f;
        // Litter per cell is capped at 20.
        if (W.Rng.Chance(chance))
            W.Litter[cell] = MathF.Min(20, W.Litter[cell] + 1);
    }

    /// <summary>
    /// Needs without a listed label fall back to the enum name.
    /// </summary>
    public string NeedLabel(Need n) => n switch
    {
        Need.Hunger => Loc.T("Hunger"), Need.Thirst => Loc.T("Thirst"), Need.Bladder => Loc.T("Bladder"),
        Need.Hygiene => Loc.T("Hygiene"), Need.Energy => Loc.T("Energy"), Need.Fun => Loc.T("Fun"), Need.Social => Loc.T("Social"),
        _ => n.ToString(),
    };

    // ---- save -----------------------------------------------------------------

    internal JsonObject Save() => new()
    {
        ["id"] = Id,
        ["first"] = First,
        ["last"] = Last,
        ["age"] = Age,
        ["child"] = Child,
        ["job"] = Job?.Title,
        ["belief"] = Belief?.Text,
        ["traits"] = J.List(TraitList, t => (JsonNode)J.E(t)),
        ["class"] = J.E(Class),
        ["dirtTol"] = DirtTol,
        ["noiseTol"] = NoiseTol,
        ["priceTol"] = PriceTol,
        ["bedHour"] = BedHour,
        ["wakeHour"] = WakeHour,
        ["needs"] = J.List(Needs, n => (JsonNode)n),
        ["happiness"] = Happiness,
        ["happySum"] = HappySum,
        ["happyN"] = HappyN,
        ["thoughts"] = J.List(Thoughts, t => new JsonObject
        {
            ["kind"] = J.E(t.Kind), ["text"] = t.Text, ["mood"] = t.Mood, ["time"] = t.Time, ["day"] = t.Day, ["hour"] = t.Hour,
        }),
        ["memory"] = J.Dict(Memory),
        ["cooldown"] = J.Dict(_cooldown),
        ["skin"] = J.C(Skin), ["hair"] = J.C(Hair), ["shirt"] = J.C(Shirt), ["pants"] = J.C(Pants), ["shoes"] = J.C(Shoes),
        ["hat"] = J.E(Hat), ["height"] = Height, ["girth"] = Girth, ["longHair"] = LongHair, ["bald"] = Bald,
        ["belly"] = Belly, ["whiteSocks"] = WhiteSocks, ["sunburn"] = Sunburn, ["coolUntil"] = CoolUntil,
        ["poncho"] = Poncho, ["campShirt"] = CampShirt, ["look"] = LookVersion, ["sleepDisturb"] = SleepDisturb,
        ["lastFeatureWalk"] = LastFeatureWalk,
        ["sleptBadly"] = SleptBadlyFlag,
        ["lastTunnel"] = LastTunnelThought,
        ["pos"] = J.V(Pos), ["yaw"] = Yaw, ["speed"] = BaseSpeed, ["offset"] = J.V(Offset),
    };

    /// <summary>
    /// Rebuilds a guest from Save output; every missing key falls back to a default, so partial or
    /// older saves still load.
    /// </summary>
    internal static Guest Load(World w, Party p, JsonObject o)
    {
        var child = J.B(o, "child");
        Guest g = new()
        {
            W = w,
            Id = J.I(o, "id"),
            Party = p,
            Tribe = p.Tribe,
            Child = child,
            First = J.S(o, "first", "Pat"),
            Last = J.S(o, "last", p.Surname),
            Age = J.I(o, "age", child ? 9 : 40),
            Class = J.E<SocialClass>(o, "class", p.Class),
            DirtTol = J.F(o, "dirtTol", 50), NoiseTol = J.F(o, "noiseTol", 50), PriceTol = J.F(o, "priceTol", 1),
            BedHour = J.F(o, "bedHour", 22.5f), WakeHour = J.F(o, "wakeHour", 8),
            Happiness = J.F(o, "happiness", 70), HappySum = J.F(o, "happySum"), HappyN = J.I(o, "happyN"),
            Skin = J.C(o, "skin", new Color("eac0a0")), Hair = J.C(o, "hair", new Color("3b2a1e")),
            Shirt = J.C(o, "shirt", Colors.White), Pants = J.C(o, "pants", new Color("2f3e5c")),
            Shoes = J.C(o, "shoes", new Color("2b2b2b")),
            Hat = J.E<Hat>(o, "hat"), Height = J.F(o, "height", child ? 1.2f : 1.75f), Girth = J.F(o, "girth", 1),
            LongHair = J.B(o, "longHair"), Bald = J.B(o, "bald"), Belly = J.B(o, "belly"), WhiteSocks = J.B(o, "whiteSocks"),
            Sunburn = J.F(o, "sunburn"), CoolUntil = J.F(o, "coolUntil"), Poncho = J.B(o, "poncho"), CampShirt = J.B(o, "campShirt"),
            LookVersion = J.I(o, "look"), SleepDisturb = J.I(o, "sleepDisturb"), LastFeatureWalk = J.F(o, "lastFeatureWalk"),
            SleptBadlyFlag = J.B(o, "sleptBadly"), LastTunnelThought = J.F(o, "lastTunnel", -9999),
            Pos = J.V(o, "pos", p.SetupSpot), Yaw = J.F(o, "yaw"), BaseSpeed = J.F(o, "speed", 1.8f),
            Offset = J.V(o, "offset"),
        };
        // Jobs are matched by title after Renamed.Fix, first in the list for the guest's age
        // group, then the other list, then the first entry of their own group.
        string job = Renamed.Fix(J.S(o, "job"));
        string belief = J.S(o, "belief");
        g.Job = Array.Find(child ? Jobs.Child : Jobs.Adult, j => j.Title == job)
                ?? Array.Find(child ? Jobs.Adult : Jobs.Child, j => j.Title == job)
                ?? (child ? Jobs.Child[0] : Jobs.Adult[0]);
        // An unmatched belief text falls back to the first belief.
        g.Belief = Array.Find(Beliefs.All, b => b.Text == belief) ?? Beliefs.All[0];
        // Traits go through AddTrait, so unknown names, the Count sentinel, duplicates and
        // opposite pairs are dropped.
        foreach (JsonNode n in J.A(o, "traits"))
            if (J.TryE(J.Str(n), out Trait t) && t != Trait.Count) g.AddTrait(t);
        var needs = J.A(o, "needs");
        // Saved needs are clamped to 0..100, and any need past the saved list's end starts at 70.
        for (int i = 0; i < g.Needs.Length; i++)
            g.Needs[i] = i < needs.Count ? Math.Clamp(J.Num(needs[i], 0), 0, 100) : 70;
        foreach (JsonNode n in J.A(o, "thoughts"))
        {
            // Thoughts whose kind no longer parses are skipped instead of failing the load.
            if (!J.TryE(J.S(n, "kind"), out ThoughtKind k)) continue;
            g.Thoughts.Add(new Thought { Kind = k, Text = J.S(n, "text", "..."), Mood = J.F(n, "mood"), Time = J.F(n, "time"),
                Day = J.I(n, "day", 1), Hour = J.F(n, "hour") });
        }
        J.Dict(o, "memory", g.Memory);
        // Restoring cooldowns keeps a reloaded guest from immediately repeating recent thoughts.
        J.Dict(o, "cooldown", g._cooldown);
        return g;
    }
}
