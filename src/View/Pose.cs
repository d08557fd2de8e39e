/*
 * Turns an activity, a scene clock, a per-figure phase and a few traits into one Pose: a flat
 * struct of joint, body and face values that can be blended and is packed four at a time into
 * Vector4s. For starts every activity from a standing base. It then either edits that base in
 * place or swaps in a builder's own pose, and at the end corrects the ankles of grounded
 * activities and overlays talking. Activities with several habits go through Vary, which uses a
 * hash of the phase to give each figure its own timed sequence of variants and crossfades each one
 * into the next. Shared helpers handle two-segment leg reach, foot-to-floor height and sideways
 * weight shift. Apart from the ForceHabit switch no state is kept between calls, so the same
 * inputs give the same pose.
 */
using System;
using System.Runtime.InteropServices;
using CampingManager.Sim;
using Godot;

namespace CampingManager.View;

/// <summary>
/// Every field is a plain float written directly by the builders below. Angles share units with
/// MathF.PI (Lying sets Tilt to PI/2), while Blink, Mouth, Shrug and Brow are amounts layered with
/// Max or L, and Breath is a sine.
/// </summary>
public struct Pose
{
    /// <summary>
    /// Hips and knees per leg: Reach yields a knee of 0 for a straight leg and a positive bend
    /// otherwise, and a positive hip carries the foot forward.
    /// </summary>
    public float HipL, HipR, KneeL, KneeR;
    public float ShL, ShR, ElL, ElR;
    public float RollL, RollR, Spine, Nod;
    /// <summary>
    /// BodyY is the pelvis height offset that Reach, Drop and Ground measure from. At 0 both legs
    /// hang straight with flat feet, and negative values lower the pelvis, as in sitting at
    /// SeatDrop.
    /// </summary>
    public float BodyY, Tilt, HeadYaw, Roll;
    public float AnkleL, AnkleR, WristL, WristR;
    public float OutL, OutR, Twist, Side;
    /// <summary>
    /// A Blink of 1 closes the eyes, as Lying and the sleepwalk set it; Breath swings about zero,
    /// and several builders push it past 1 for deep breathing.
    /// </summary>
    public float Blink, Mouth, Breath, Shrug;
    public float ArmInL, ArmInR;
    public float HeadTilt, Brow, Yaw, Sway;

    /// <summary>
    /// Pelvis drop shared by Seated and RepairHabit, which both put the figure down on a seat or
    /// the ground.
    /// </summary>
    public const float SeatDrop = -0.43f;
    /// <summary>
    /// Their sum, 0.845, is the straight-leg hip height that Reach and Drop write out as a literal,
    /// so those constants have to follow these lengths.
    /// </summary>
    const float ThighLen = 0.42f, ShinLen = 0.425f;

    /// <summary>
    /// Moves every field a fraction k of the way toward t, with no clamping or angle wrapping. At k
    /// 0 this pose is kept, at k 1 t is copied, and HipL 0.2 toward 1.0 at k 0.25 gives 0.4. Vary
    /// uses it for crossfades and the yoga case for moving between asanas.
    /// </summary>
    public void Blend(in Pose t, float k)
    {
        HipL += (t.HipL - HipL) * k; HipR += (t.HipR - HipR) * k;
        KneeL += (t.KneeL - KneeL) * k; KneeR += (t.KneeR - KneeR) * k;
        ShL += (t.ShL - ShL) * k; ShR += (t.ShR - ShR) * k;
        ElL += (t.ElL - ElL) * k; ElR += (t.ElR - ElR) * k;
        RollL += (t.RollL - RollL) * k; RollR += (t.RollR - RollR) * k;
        Spine += (t.Spine - Spine) * k; Nod += (t.Nod - Nod) * k;
        BodyY += (t.BodyY - BodyY) * k; Tilt += (t.Tilt - Tilt) * k;
        HeadYaw += (t.HeadYaw - HeadYaw) * k; Roll += (t.Roll - Roll) * k;
        AnkleL += (t.AnkleL - AnkleL) * k; AnkleR += (t.AnkleR - AnkleR) * k;
        WristL += (t.WristL - WristL) * k; WristR += (t.WristR - WristR) * k;
        OutL += (t.OutL - OutL) * k; OutR += (t.OutR - OutR) * k;
        Twist += (t.Twist - Twist) * k; Side += (t.Side - Side) * k;
        Blink += (t.Blink - Blink) * k; Mouth += (t.Mouth - Mouth) * k;
        Breath += (t.Breath - Breath) * k; Shrug += (t.Shrug - Shrug) * k;
        ArmInL += (t.ArmInL - ArmInL) * k; ArmInR += (t.ArmInR - ArmInR) * k;
        HeadTilt += (t.HeadTilt - HeadTilt) * k; Brow += (t.Brow - Brow) * k;
        Yaw += (t.Yaw - Yaw) * k; Sway += (t.Sway - Sway) * k;
    }

    /// <summary>
    /// The eight vectors pack the fields four at a time in declaration order, so the order here
    /// must match the order the fields are read back in.
    /// </summary>
    public Vector4 J0 => new(HipL, HipR, KneeL, KneeR);
    public Vector4 J1 => new(ShL, ShR, ElL, ElR);
    public Vector4 J2 => new(RollL, RollR, Spine, Nod);
    public Vector4 J3 => new(BodyY, Tilt, HeadYaw, Roll);
    public Vector4 J4 => new(AnkleL, AnkleR, WristL, WristR);
    public Vector4 J5 => new(OutL, OutR, Twist, Side);
    public Vector4 J6 => new(Blink, Mouth, Breath, Shrug);
    public Vector4 J7 => new(ArmInL, ArmInR, HeadTilt, Brow);

    /// <summary>
    /// Clears the legs, ankles, leg spread and sideways weight values but leaves arms, head, face,
    /// Tilt and BodyY as they were. A builder working on Stand's output therefore keeps its gaze,
    /// blinking and breath but starts the legs from straight.
    /// </summary>
    private void Still() { HipL = HipR = KneeL = KneeR = AnkleL = AnkleR = OutL = OutR = 0; Sway = Roll = Side = 0; }

    /// <param name="t">Scene clock in seconds; all glances and blinks are clocked off it so they
    /// speed up with the world. Self-clocked things (beats, phases) stay in units of gait.</param>
    public static Pose For(Anim anim, float t, float ph, float walk, float speed, in Who who)
    {
        // Every activity starts from the standing base, so those that only set arms or head still
        // breathe, blink, look around and shift weight; Walking and builders that call Still
        // replace part or all of it.
        Pose p = Stand(t, ph, who);
        // Decides whether the ankle correction after the switch runs; walking, lying, swimming,
        // repair, yoga and the hammock set their ankles themselves and turn it off.
        bool grounded = true;
        switch (anim)
        {
            case Anim.Walk or Anim.Sleepwalk:
                // Walking builds a fresh pose, so nothing from Stand survives here.
                p = Walking(t, ph, walk, speed, who, anim == Anim.Sleepwalk);
                grounded = false;
                break;
            case Anim.Idle:
                // Hold runs on the base before Vary, so every idle variant sees the carried item's
                // arm and IdleHabit can still overrule it.
                Hold(ref p, who.Carry, t, ph);
                // The arguments after who are spell length in seconds, variant count and a salt.
                // Children change idles every 6 s instead of 9, and the salt keeps this sequence
                // apart from the figure's other activities.
                p = Vary(IdleHabit, p, t, ph, who, who.Child ? 6 : 9, 9, 1.7f);
                break;
            case Anim.Watch:
                Hold(ref p, who.Carry, t, ph);
                p = Vary(WatchHabit, p, t, ph, who, 8, 8, 4.1f);
                break;
            case Anim.Chat:
                Hold(ref p, who.Carry, t, ph);
                p = Vary(ChatHabit, p, t, ph, who, 4.5f, 5, 6.7f);
                break;
            case Anim.Sit:
                // Seated replaces the legs before the habit runs. Children get six variants so
                // SitHabit's leg-swing case 5 can come up, while adults only draw 0 to 4.
                p = Vary(SitHabit, Seated(p), t, ph, who, 12, who.Child ? 6 : 5, 2.9f);
                break;
            case Anim.Lie or Anim.Stargaze:
                // Lying gets 18-second spells over three variants and stays ungrounded, since
                // Lying and KneeUp set the feet for a horizontal body.
                p = Vary(LieHabit, Lying(p, t, ph), t, ph, who, 18, 3, 5.3f);
                if (anim == Anim.Stargaze)
                {
                    // peak is the positive half of a sine with a period of about 10.5 s (2π/0.6).
                    // The right arm rises toward 2.95 and falls back, and mouth and brow lift only
                    // near the top. Blink is recomputed because Lying holds the eyes shut.
                    float peak = MathF.Max(0f, MathF.Sin(t * 0.6f + ph));
                    p.Blink = Blinking(t, ph); p.ShR = 0.05f + peak * 2.9f; p.ElR = 0.1f; p.RollR = 0.15f;
                    p.Mouth = MathF.Max(p.Mouth, Smooth(0.6f, 0.9f, peak) * 0.35f); p.Brow = Smooth(0.5f, 0.9f, peak);
                }
                grounded = false;
                break;
            case Anim.Swim:
                Swim(ref p, t, ph);
                grounded = false;
                break;
            case Anim.Surf:
                Surf(ref p, t, ph);
                break;
            case Anim.Dance:
                p = Vary(DanceHabit, p, t, ph, who, 8, 5, 8.3f);
                break;
            case Anim.Cheer:
                Cheer(ref p, t, ph);
                break;
            case Anim.Fish:
                p = Vary(FishHabit, p, t, ph, who, 7, 5, 9.9f);
                break;
            case Anim.Eat or Anim.Drink:
                Eat(ref p, t, ph, anim == Anim.Drink);
                break;
            case Anim.Play:
                p = Vary(PlayHabit, p, t, ph, who, 6, 4, 3.7f);
                break;
            case Anim.Hammer:
                // Hammering starts from the shared crouch, whose Ground pass has already set the
                // pelvis height.
                p = Vary(HammerHabit, Crouched(p), t, ph, who, 6, 6, 7.1f);
                break;
            case Anim.Crouch:
                p = Crouched(p);
                // Both hands go forward from the crouch; the right elbow bends further on the
                // positive half of a slow sine while the wrist works at 5 rad/s.
                p.ShL = p.ShR = 0.9f; p.ElL = 0.6f; p.ElR = 0.6f + MathF.Max(0f, MathF.Sin(t * 1.3f + ph)) * 0.35f;
                p.WristR = 0.3f + MathF.Sin(t * 5.0f + ph) * 0.15f;
                p.HeadYaw = Gaze(t, ph, 0.3f);
                break;
            case Anim.Repair:
                p = Vary(RepairHabit, p, t, ph, who, 7, 4, 2.3f);
                grounded = false;
                break;
            case Anim.Sweep:
                Sweep(ref p, t, ph);
                break;
            case Anim.Wave:
                Wave(ref p, t, ph, who);
                break;
            case Anim.Selfie:
                p = Vary(SelfieHabit, p, t, ph, who, 2.8f, 4, 5.9f);
                break;
            case Anim.Boules:
                Boules(ref p, t, ph);
                break;
            case Anim.Grill:
                p = Vary(GrillHabit, p, t, ph, who, 8, 4, 6.1f);
                break;
            case Anim.Yoga:
                // y advances by one every six seconds, offset per figure by up to three, so
                // figures hold different asanas, and asana cycles 0, 1, 2. With t 27 and a hash of
                // 0, y is 4.5: asana 1, halfway through its hold.
                float y = t / 6f + Hash(ph) * 3f;
                int asana = (int)MathF.Floor(y) % 3;
                Pose at = Asana(asana, p, t, ph);
                // into stays 0 for the first three quarters of each six-second hold (4.5 s) and
                // rises to 1 over the last 1.5 s. That crossfades into the following asana, which
                // then takes over as at with into back at 0.
                float into = Smooth(0.75f, 1f, Frac(y));
                if (into > 0) { Pose nx = Asana((asana + 1) % 3, p, t, ph); at.Blend(nx, into); }
                p = at;
                grounded = false;
                break;
            case Anim.Racket:
                Racket(ref p, t, ph);
                break;
            case Anim.Bounce:
                Bounce(ref p, t, ph);
                break;
            case Anim.Putt:
                Putt(ref p, t, ph);
                break;
            case Anim.Pet:
                Pet(ref p, t, ph, who);
                break;
            case Anim.Soak:
                Soak(ref p, t, ph);
                break;
            case Anim.Hammock:
                Hammock(ref p, t, ph);
                grounded = false;
                break;
        }

        if (grounded)
        {
            // Converts the builders' ankle values, which are relative to a flat sole, into joint
            // angles by adding the thigh-minus-shin pitch and the body tilt. Drop sees a flat foot
            // when the ankle equals hip minus knee; a seated left leg at 1.52 and 1.50 gets 0.02.
            p.AnkleL += p.HipL - p.KneeL + p.Tilt;
            p.AnkleR += p.HipR - p.KneeR + p.Tilt;
        }

        if (who.Talking)
        {
            // Max means talking only opens a mouth further and never closes one a builder opened.
            // The brow lift comes in only near the top of a sine at 2.3 rad/s.
            p.Mouth = MathF.Max(p.Mouth, Talk(t, ph) * 0.8f);
            p.Brow = MathF.Max(p.Brow, 0.6f * Smooth(0.55f, 0.95f, MathF.Sin(t * 2.3f + ph * 3)));
        }
        return p;
    }

    /// <summary>Developer override. Makes every behaviour use the same habit so a harness can grid
    /// one animation's variants in a single orthographic frame. Never set in play.</summary>
    public static int ForceHabit = -1;

    /// <summary>
    /// Different actions for one behaviour, picked per character so people don't move in lock-step.
    /// </summary>
    private delegate Pose Habit(int v, Pose b, float local, float t, float ph, in Who who);

    /// <summary>
    /// One step of a figure's variant sequence: A is the current variant and B the next, and Mix is
    /// the crossfade weight toward B. Local is the seconds since A began, and Next is the same time
    /// measured from B's start, which is negative until B begins.
    /// </summary>
    struct Spell { public int A, B; public float Mix, Local, Next; }
    /// <summary>
    /// Fractional part of a large scaled sine, giving a value in [0,1) that jumps between nearby
    /// inputs but is the same for the same input. Every per-figure choice here comes from it,
    /// usually fed by ph.
    /// </summary>
    private static float Hash(float n) => Frac(MathF.Sin(n * 127.1f + 311.7f) * 43758.5453f);
    /// <summary>
    /// The result is in [0,1) also for negative input: Frac(-0.25) is 0.75.
    /// </summary>
    private static float Frac(float x) => x - MathF.Floor(x);
    /// <summary>
    /// Linear mix of a toward b, unclamped, so k outside 0..1 extrapolates.
    /// </summary>
    private static float L(float a, float b, float k) => a + (b - a) * k;
    private static float Smooth(float e0, float e1, float x)
    {
        // Smoothstep: clamps to 0 below e0 and 1 above e1 with an eased curve between;
        // Smooth(0,1,0.25) is 0.15625. Equal edges would divide by zero, so callers keep them
        // apart.
        x = Math.Clamp((x - e0) / (e1 - e0), 0f, 1f);
        return x * x * (3f - 2f * x);
    }
    private static float Bump(float x, float c, float w)
    {
        // A Gaussian bump that repeats every 1 in x and peaks at 1 wherever x is c plus a whole
        // number, because d is first wrapped into -0.5..0.5. Bump(0.95, 0.05, 0.1) wraps d from
        // 0.9 to -0.1 and gives exp(-1), about 0.37.
        float d = x - c; d -= MathF.Round(d);
        return MathF.Exp(-(d * d) / (w * w));
    }
    /// <summary>
    /// An envelope over local seconds: 0 before from, easing up to 1 over ease seconds, holding,
    /// then easing back to reach 0 at to. Env(l, 1, 3.4, 0.4) is full from 1.4 s to 3.0 s. Habits
    /// use it to play a gesture once per spell.
    /// </summary>
    private static float Env(float local, float from, float to, float ease = 0.4f)
        => Smooth(from, from + ease, local) * (1f - Smooth(to - ease, to, local));

    /// <summary>
    /// A blink, now and then followed by a second one a beat later.
    /// </summary>
    private static float Blinking(float t, float ph)
    {
        // Seconds, so the cadence is the same at any speed.
        float c = t / 3.7f + ph * 0.37f;
        // Each 3.7 s cycle k gets one blink starting at a hashed point between 5% and 85% of the
        // cycle. u is seconds since that start, and the blink is a 0.17 s half-sine. With a hash
        // of 0.5 the blink starts at 45%; at 47% u is 0.074 s and the eyes are about 98% shut.
        float k = MathF.Floor(c); float u = (c - k - 0.05f - Hash(k + ph) * 0.8f) * 3.7f;
        float b = (u > 0 && u < 0.17f) ? MathF.Sin(u / 0.17f * MathF.PI) : 0;
        // Cycles whose second hash tops 0.8 get another 0.17 s blink starting 0.3 s after the
        // first.
        if (Hash(k * 1.7f + ph) > 0.8f) { float u2 = u - 0.3f; if (u2 > 0 && u2 < 0.17f) b = MathF.Sin((u - 0.3f) / 0.17f * MathF.PI); }
        return b;
    }

    /// <summary>Where the head is pointing instead of never looking anywhere.</summary>
    private static float Gaze(float t, float ph, float range)
    {
        // Holds a hashed heading in -range..range for each 3.1 s cell and eases to the next cell's
        // heading over the cell's last 15%, so the head turns, then rests. Callers shift t and ph
        // to get independent channels for nod, tilt and yaw.
        float c = t / 3.1f + ph * 0.61f; float k = MathF.Floor(c);
        float a = (Hash(k + ph * 3.1f) * 2 - 1) * range, b = (Hash(k + 1 + ph * 3.1f) * 2 - 1) * range;
        return a + (b - a) * Smooth(0.85f, 1f, c - k);
    }
    /// <summary>Two syllables-per-second flutter plus a slower phrase shape, so bursts and pauses alternate.</summary>
    private static float Talk(float t, float ph)
    {
        // open is the positive half of a 13 rad/s sine, one lobe every 0.48 s.
        float open = MathF.Max(0f, MathF.Sin(t * 13f + ph));                     // ~2 syllables/s
        // phrase gates the flutter with two summed sines, giving silent gaps wherever the sum
        // falls below -0.1.
        float phrase = Smooth(-0.1f, 0.5f, MathF.Sin(t * 2.7f + ph * 2)          // pauses between phrases
                                         + 0.4f * MathF.Sin(t * 6.1f + ph));
        // Each cell of about 0.23 s (4.3 per second) gets its own loudness between 0.5 and 1.
        return open * phrase * (0.5f + 0.5f * Hash(MathF.Floor(t * 4.3f) + ph));
    }

    // ============================================================ IK

    private static void Reach(float up, float fwd, out float hip, out float knee)
    {
        // Two-segment leg reach: up raises the foot toward the hip, so sh is the vertical
        // hip-to-foot distance, 0.845 when up is 0. d is clamped to between 0.2 and just under
        // full leg length, which keeps both Acos arguments in range and stops the knee from quite
        // locking.
        float sh = 0.845f - up;
        float d = Math.Clamp(MathF.Sqrt(sh * sh + fwd * fwd), 0.2f, ThighLen + ShinLen - 0.0001f);
        float at = MathF.Acos(Math.Clamp((ThighLen * ThighLen + ShinLen * ShinLen - d * d) / (2 * ThighLen * ShinLen), -1, 1));
        // Law of cosines for the knee's inner angle, and knee is its supplement, so a straight leg
        // gives 0. With up 0.3 and fwd 0, sh is 0.545, the inner angle about 1.40 and the knee
        // about 1.74.
        knee = MathF.PI - at;
        // The hip is the direction to the foot plus the thigh's angle off that line, and positive
        // fwd turns it forward. The up-0.3 example gives 0 plus about 0.88.
        hip = MathF.Atan2(fwd, sh) + MathF.Acos(Math.Clamp((ThighLen * ThighLen + d * d - ShinLen * ShinLen) / (2 * ThighLen * d), -1, 1));
    }

    /// <summary>
    /// Place one foot relative to the hip. Sitting, kneeling and crouching differ only by what the
    /// body is already doing, so this gives them one shared foot instead of thirty fixed angles.
    /// </summary>
    private static void Plant(ref Pose p, bool left, float fwd, float lift = 0)
    {
        // Reach is given the foot's height relative to the lowered pelvis, lift minus BodyY, so
        // BodyY must be set before this is called. Lowering the pelvis 0.2 with lift 0 bends the
        // leg as if the foot were raised 0.2.
        Reach(lift - p.BodyY, fwd, out float hip, out float knee);
        if (left) { p.HipL = hip; p.KneeL = knee; }
        else { p.HipR = hip; p.KneeR = knee; }
    }

    /// <summary>
    /// How far below the pelvis this foot lies. Two segments, so the knee is the only bend and the
    /// foot is always where the ankle hangs.
    /// </summary>
    private static float Drop(float hip, float knee, float ankle)
    {
        // Vertical hip-to-ankle span of the two segments, 0.845 when both angles are 0.
        float sh = ThighLen * MathF.Cos(hip) + ShinLen * MathF.Cos(hip - knee);
        // The lowest point of the sole, heel or toe, at the foot's current pitch.
        float f = hip - knee - ankle, ce = MathF.Cos(f), se = MathF.Sin(f);
        // Takes the lower of two sole points at the foot's pitch f; when f is 0 both give -0.088.
        float s = MathF.Min(-0.088f * ce + 0.183f * se, -0.088f * ce - 0.075f * se);
        // How far the pelvis must come down for this foot to touch. With hip, knee and ankle 0 it
        // is 0.845 - 0.845 - 0.088 + 0.088 = 0, and a bent leg gives a positive value.
        return 0.845f - sh + s + 0.088f;
    }

    /// <summary>
    /// Set the pelvis by the foot that reaches lowest, so that foot rests on the floor.
    /// </summary>
    private static void Ground(ref Pose p)
    {
        // Takes the foot needing less lowering, so it touches and the other is on or above the
        // floor. Ankles go in with hip minus knee added, the same relative form For's ankle
        // correction assumes.
        p.BodyY = -MathF.Min(Drop(p.HipL, p.KneeL, p.HipL - p.KneeL + p.AnkleL),
                             Drop(p.HipR, p.KneeR, p.HipR - p.KneeR + p.AnkleR));
    }

    /// <summary>
    /// Slides the pelvis sideways by x and angles both legs the other way by x over roughly leg
    /// length, so the feet stay about where they were; x of 0.03 moves OutL by -0.035 and OutR by
    /// +0.035.
    /// </summary>
    private static void Shift(ref Pose p, float x)
    {
        p.Sway += x;
        p.OutL -= x / 0.85f; p.OutR += x / 0.85f;   // pelvis follows
    }

    /// <summary>
    /// Turns the clock into the variant a figure is on and how far the blend to the next has gone;
    /// both Vary and Weight use it.
    /// </summary>
    private static Spell Spells(float t, float ph, float length, int count)
    {
        // The spell length varies per figure between 80% and 120%, so 9 s spells run 7.2 to 10.8
        // s.
        length *= 0.8f + 0.4f * Hash(ph * 1.3f);    // ±20%, so they never beat in lock-step
        // c counts spells since time zero, started at a per-figure offset of up to ten spells; k
        // is the current spell's index and c - k the fraction through it.
        float c = t / length + Hash(ph) * 10;
        float k = MathF.Floor(c);
        // Mix rises over the last 1.1 s of each spell: for a 9 s spell it starts 0.878 of the way
        // through, about 7.9 s in. Because Pick depends only on k and ph, this B is the next
        // spell's A, so the hand-over when Mix reaches 1 is seamless.
        return new Spell
        {
            A = Pick(k, ph, count), B = Pick(k + 1, ph, count),
            // The blend finishes as the next spell begins.
            Mix = Smooth(1f - 1.1f / length, 1f, c - k), Local = (c - k) * length, Next = (c - k - 1f) * length,
        };
    }
    /// <summary>
    /// Maps a spell index to a variant in 0..count-1; the Min keeps the top end in range.
    /// </summary>
    private static int Pick(float k, float ph, int count)
        => Math.Min(count - 1, (int)(Hash(k * 0.917f + ph * 0.31f) * count));

    /// <summary>
    /// A behaviour carries a set of actions, and each figure performs a different sequence of
    /// them, blending from one into the next.
    /// </summary>
    private static Pose Vary(Habit habit, Pose b, float t, float ph, in Who who, float length, int count, float salt)
    {
        // The salt is added to the phase so one figure's idle, watch and chat sequences differ
        // from one another.
        Spell s = Spells(t, ph + salt, length, count);
        // With the override, the variant is fixed, Local runs from t so timed gestures play once
        // from the start, and Mix stays 0.
        if (ForceHabit >= 0) s = new Spell { A = ForceHabit % count, Local = t };
        // Both variants start from the same base b. The incoming one gets the negative Next time,
        // so its Env gestures are still at zero while it fades in.
        Pose p = habit(s.A, b, s.Local, t, ph, who);
        if (s.Mix > 0) { Pose n = habit(s.B, b, s.Next, t, ph, who); p.Blend(n, s.Mix); }
        return p;
    }

    // ============================================================ STANDING

    private static Pose Stand(float t, float ph, in Who who)
    {
        // Nod and HeadTilt use Gaze with shifted clocks and phases so they wander independently of
        // the yaw.
        Pose p = new()
        {
            ShL = 0.04f, ShR = 0.04f, ElL = 0.16f, ElR = 0.16f,
            RollL = 0.07f, RollR = 0.07f, WristL = 0.15f, WristR = 0.15f,
            Nod = 0.03f + Gaze(t + 7.3f, ph + 2.1f, 0.06f),
            HeadYaw = Gaze(t, ph, 0.5f),
            HeadTilt = Gaze(t + 3.1f, ph + 7, 0.07f),
            Breath = MathF.Sin(t * 1.6f + ph),
            Blink = Blinking(t, ph),
        };
        // The shoulders lift slightly with each breath, by at most 0.012.
        p.ShL += p.Breath * 0.012f; p.ShR += p.Breath * 0.012f;
        // Weight shift between the two feet.
        float wgt = Weight(t, ph);
        // wgt runs from -1 to 1; it moves the pelvis up to 0.03 sideways, rolls the body up to
        // 0.025, and leans the hips the other way.
        Shift(ref p, wgt * 0.03f);
        p.Roll = wgt * 0.025f;
        // Hip-dominant lean, so the shoulders keep closing the head's parallax.
        p.Side = -wgt * 0.055f;
        // Relaxed, not stiff: the unweighted foot rests its knee slightly bent rather than
        // holding it locked.
        Relax(ref p, true, MathF.Max(0, -wgt));
        // Positive weight relaxes the right knee and negative weight the left; a centred weight
        // leaves both straight.
        Relax(ref p, false, MathF.Max(0, wgt));
        // Old figures stoop and drop the head.
        if (who.Old) { p.Spine = 0.1f; p.Nod -= 0.08f; }
        return p;
    }

    /// <summary>Signed sideways bias, -1..1, blended between spells.</summary>
    private static float Weight(float t, float ph)
    {
        // Two spells on each foot, and one resting nearly centred.
        static float W(int i) => i switch { 0 or 1 => 1f, 2 or 3 => -1f, _ => 0.15f };
        // Five variants in 7 s spells on their own salt: indexes 0 and 1 stand on one foot, 2 and
        // 3 on the other, and 4 is nearly centred at 0.15. L crossfades between them with the
        // spell's Mix.
        Spell s = Spells(t, ph + 3.3f, 7f, 5);
        return L(W(s.A), W(s.B), s.Mix);
    }

    /// <summary>One foot relaxed, the knee resting bent; <paramref name="r"/> is how relaxed,
    /// 0..1, from none to fully.</summary>
    private static void Relax(ref Pose p, bool left, float r)
    {
        // Zero or negative leaves the leg as Stand built it.
        if (r <= 0) return;
        // At full relaxation the foot is lifted 0.035 and moved 0.08 forward, which bends the
        // knee; the ankle tips 0.3 and the leg turns out 0.06.
        Reach(0.035f * r, 0.08f * r, out float hip, out float knee);
        if (left) { p.HipL = hip; p.KneeL = knee; p.AnkleL = 0.3f * r; p.OutL += 0.06f * r; }
        else { p.HipR = hip; p.KneeR = knee; p.AnkleR = 0.3f * r; p.OutR += 0.06f * r; }
    }

    /// <summary>What the arm holding the carried object does while those hands are otherwise free.</summary>
    private static void Hold(ref Pose p, Carry carry, float t, float ph, bool walking = false)
    {
        // Rewrites mostly the right arm for each carried item; items not matched, and the towel,
        // leave the pose alone.
        switch (carry)
        {
            // The arm hangs almost straight with the weight, and the body leans the other way.
            case Carry.Bag or Carry.Toolbox: p.ShR = p.ShR * 0.25f + 0.02f; p.ElR = 0.08f; p.RollR = 0.16f; p.WristR = 0; p.Side -= 0.05f; break;
            case Carry.Surfboard:
                // Held flat out across the hands, so every pose keeps it level and it reads as a board.
                p.ShR = 0.10f; p.ElR = 0.45f; p.RollR = 0.32f; p.WristR = 0.30f; break;
            // Some wearers hold both straps at the shoulders; the rest let the arms hang.
            case Carry.Backpack:
                // Figures whose hash tops 0.4 hold both straps; the rest keep the standing arms.
                if (Hash(ph * 3.3f) > 0.4f) { p.ShL = p.ShR = 0.25f; p.ElL = p.ElR = 1.75f; p.RollL = p.RollR = -0.08f; p.WristL = p.WristR = 0.4f; }
                break;
            case Carry.Drink or Carry.Food or Carry.IceCream:
                // The forearm is raised and the wrist turned so the item sits in front of the
                // chest.
                p.ShR = 0.25f + p.ShR * 0.2f; p.ElR = 0.95f; p.RollR = -0.05f; p.WristR = -1.05f; p.ArmInR = 0.4f; break;
            // While walking, figures whose hash is 0.5 or less keep the phone down; in every other
            // call the phone comes up.
            case Carry.Phone: if (walking && Hash(ph * 5.1f) <= 0.5f) break; Phone(ref p, t); break;
            case Carry.Torch: p.ShR = 0.35f; p.ElR = 0.35f; p.WristR = -0.6f; break;   // beam out in front, declining
            // Rod and tool arm lowered.
            case Carry.Rod or Carry.Mop or Carry.Poles or Carry.Binoculars or Carry.Racket or Carry.Putter: p.ShR *= 0.4f; p.ElR = 0.3f; break;
            case Carry.Towel: break;
        }
    }

    /// <summary>
    /// Items that occupy the right hand; habits steer their variants away from gestures that would
    /// need it. Phone, backpack, towel and the lowered rods and tools are not in this list.
    /// </summary>
    private static bool Busy(Carry c) => c is Carry.Surfboard or Carry.Bag or Carry.Drink or Carry.Food
        or Carry.Toolbox or Carry.Torch or Carry.IceCream;

    /// <summary>
    /// Arms folded across the chest. The elbow is driven across the body so the forearm lies hard
    /// against it, rather than meeting it at a hand-width gap; the wrists are let go, which is what
    /// makes a guard read as crossed rather than brandished.
    /// </summary>
    private static void Folded(ref Pose p)
    {
        // Elbows at 1.6 and 1.75 with ArmIn 1.3 bring the forearms across the chest, and the
        // wrists are zeroed.
        p.ShL = 0.30f; p.ShR = ThighLen; p.ElL = 1.75f; p.ElR = 1.60f;
        p.RollL = p.RollR = -0.05f; p.ArmInL = p.ArmInR = 1.3f; p.WristL = p.WristR = 0;
    }
    /// <summary>Arms behind the back, held at the wrist rather than the loose hang the arms relax to.</summary>
    private static void BehindBack(ref Pose p)
    {
        // Shoulders go behind the body with ArmIn 2.0, bringing both hands together at the back.
        p.ShL = p.ShR = -0.25f; p.RollL = p.RollR = 0.05f; p.ElL = p.ElR = 1.2f;
        p.ArmInL = p.ArmInR = 2.0f; p.WristL = p.WristR = 0.2f;
    }
    /// <summary>An elbow taking the hand to the hip.</summary>
    private static void HandOnHip(ref Pose p, bool left)
    {
        // The elbow rolls out 0.45 and bends 1.7, and ArmIn 1.5 brings the hand to the hip.
        if (left) { p.ShL = -0.15f; p.RollL = 0.45f; p.ElL = 1.7f; p.ArmInL = 1.5f; p.WristL = -0.3f; }
        else { p.ShR = -0.15f; p.RollR = 0.45f; p.ElR = 1.7f; p.ArmInR = 1.5f; p.WristR = -0.3f; }
    }
    /// <summary>
    /// The phone is held up in front, head bowed to it and slightly turned. The wrist taps on the
    /// positive half of a 7 rad/s sine, up to 0.06.
    /// </summary>
    private static void Phone(ref Pose p, float t)
    {
        p.ShR = 0.4f; p.ElR = 1.6f; p.RollR = -0.15f; p.ArmInR = 0.5f;
        p.WristR = -0.35f + MathF.Max(0, MathF.Sin(t * 7)) * 0.06f;
        p.Nod = 0.45f; p.HeadYaw = -0.12f; p.Spine += 0.05f;
    }

    /// <summary>A carried object overrules the generic idles, which are arm-swings that would drop it.</summary>
    private static Pose IdleHabit(int v, Pose p, float l, float t, float ph, in Who who)
    {
        // busy is read from the carried item before any variant remapping.
        bool busy = Busy(who.Carry);
        // The overrides apply in order: a phone always uses 9, an ice cream turns 0..3 into the
        // lick 10, children turn 0..2 into 11 or 12 (0 and 2 wriggle, 1 bounces), and old figures
        // turn 0..2 into arms behind the back.
        if (who.Carry == Carry.Phone) v = 9;
        else if (who.Carry == Carry.IceCream && v < 4) v = 10;
        else if (who.Child && v < 3) v = 11 + v % 2;   // jiggles and looks around rather than adopting a pose
        else if (who.Old && v < 3) v = 3;
        // Busy hands swap variants 2..5 and 7, which need both arms or the right one, for 6, which
        // uses the left arm only.
        if (busy && (v is (>= 2 and <= 5) or 7)) v = 6;  // keep the hands free
        // Variants 0 and 1 have no case and keep the standing pose with the held item.
        switch (v)
        {
            case 2: HandOnHip(ref p, true); HandOnHip(ref p, false); break;
            case 3: BehindBack(ref p); break;
            case 4: Folded(ref p);
                // Taps the foot Stand relaxed: positive Sway comes from positive weight, which
                // relaxed the right leg, so the right ankle bobs.
                float bob = MathF.Max(0, MathF.Sin(t * 9 + ph));
                if (p.Sway > 0) p.AnkleR -= bob * 0.3f; else p.AnkleL -= bob * 0.3f;
                break;
            // Blends from the current arm toward a raised wave over 1 to 4.2 s of the spell. The
            // wrist flaps at 17 rad/s, and the head turns forward as the wave peaks.
            case 5: { float a = Env(l, 1f, 4.2f, 0.5f);              // big wave
                      p.ShR = L(p.ShR, 2.35f, a); p.RollR = L(p.RollR, 0.7f, a); p.ElR = L(p.ElR, 2.3f, a);
                      p.WristR = L(p.WristR, 0.5f + MathF.Sin(t * 17) * 0.3f, a);
                      p.Side += 0.06f * a; p.HeadTilt = L(p.HeadTilt, 0.15f, a); p.Brow = L(p.Brow, -0.4f, a);
                      p.Nod += 0.08f * a; p.HeadYaw *= 1f - a; break; }
            // The left arm bends across with the head bowed and turned, over 1 to 3.4 s of the
            // spell.
            case 6: { float a = Env(l, 1f, 3.4f, 0.4f);               // point and laugh
                      p.ShL = L(p.ShL, 0.4f, a); p.ElL = L(p.ElL, 1.55f, a); p.RollL = L(p.RollL, -0.05f, a);
                      p.ArmInL = L(p.ArmInL, 0.9f, a); p.WristL = L(p.WristL, 0f, a);
                      p.Nod = L(p.Nod, 0.45f, a); p.HeadYaw = L(p.HeadYaw, 0.25f, a);
                      p.Brow = L(p.Brow, 0.5f, a); break; }
            // The arms swing out wide while e, a slightly later window, opens the mouth, nearly
            // closes the eyes and lifts the body onto the toes.
            case 7: { float a = Env(l, 0.8f, 3.6f, 0.6f);             // arms out sideways
                      p.RollL = L(p.RollL, 2.75f, a); p.RollR = L(p.RollR, 2.75f, a);
                      p.ElL = L(p.ElL, 0.45f, a); p.ElR = L(p.ElR, 0.45f, a);
                      p.WristL = L(p.WristL, -0.4f, a); p.WristR = L(p.WristR, -0.4f, a);
                      p.Spine -= 0.12f * a; p.Nod = L(p.Nod, -0.3f, a); p.HeadYaw *= 1f - a;
                      float e = Env(l, 1.2f, 3.2f, 0.5f); p.Mouth = MathF.Max(p.Mouth, e);
                      p.Blink = MathF.Max(p.Blink, e * 0.9f); p.Brow = L(p.Brow, 0.7f, e);
                      p.BodyY += 0.05f * e; p.AnkleL += 0.35f * e; p.AnkleR += 0.35f * e;
                      break; }
            // Shoulders go up and forearms out with the palms turned, the brow fully raised and
            // the head tipped; the gaze widens to 0.9 on its own phase.
            case 8: { float e = Env(l, 1.5f, 3.3f, 0.35f);            // shrug
                      p.Shrug = MathF.Max(p.Shrug, e * 0.9f); p.Brow = L(p.Brow, 1f, e);
                      p.HeadTilt = L(p.HeadTilt, -0.12f, e); p.RollL = L(p.RollL, 0.3f, e); p.RollR = L(p.RollR, 0.3f, e);
                      p.ElL = L(p.ElL, 1.2f, e); p.ElR = L(p.ElR, 1.2f, e);
                      p.WristL = L(p.WristL, -0.5f, e); p.WristR = L(p.WristR, -0.5f, e);
                      p.Side += 0.07f * e; p.HeadYaw = Gaze(t, ph + 9, 0.9f);
                      break; }
            case 9: Phone(ref p, t); break;
            // A lick comes as a short bump at the middle of each 3.3 s cycle (rate 0.3), raising
            // the right hand toward the mouth and straightening the head.
            case 10: { float k = Bump(Frac(t * 0.3f + ph), 0.5f, 0.12f);                    // lick, once every ~3s
                       p.ShR = L(p.ShR, 0.9f, k); p.ElR = L(p.ElR, 2.2f, k);
                       p.RollR = L(p.RollR, -0.2f, k); p.WristR = L(p.WristR, -0.4f, k);
                       p.Nod = L(p.Nod, 0.15f, k); p.HeadYaw *= 1f - k;
                       p.Mouth = MathF.Max(p.Mouth, k * 0.5f); break; }
            // The torso twists ±0.45 at 2.6 rad/s; each arm lifts when the twist goes to its
            // opposite side, and the head turns against the twist.
            case 11: { float w = MathF.Sin(t * 2.6f + ph);                                  // wriggle
                       p.Twist = w * 0.45f; p.Yaw = w * 0.1f;
                       p.RollL = 0.25f + MathF.Max(0, -w) * 0.5f; p.RollR = 0.25f + MathF.Max(0, w) * 0.5f;
                       p.ElL = p.ElR = 0.3f; p.ShL = -w * 0.3f; p.ShR = w * 0.3f;
                       p.HeadYaw = -w * 0.3f; break; }
            // Jump resets the legs and bounces at 7 rad/s, rising 0.09 and squatting 0.05.
            case 12: { float h = MathF.Sin(t * 7 + ph);                                     // bounce
                       Jump(ref p, h, 0.09f, 0.05f);
                       p.RollL = p.RollR = 0.35f; p.ElL = p.ElR = 0.6f;
                       p.Mouth = MathF.Max(p.Mouth, 0.25f); break; }
        }
        return p;
    }

    // ============================================================ WATCHING

    private static Pose WatchHabit(int v, Pose p, float l, float t, float ph, in Who who)
    {
        // Spectators keep 40% of Stand's head wander.
        p.HeadYaw *= 0.4f;                            // spectating is looking at something
        // Old figures on variants 0..2 whose hash tops 0.5 clasp their hands behind instead of
        // folding.
        if (who.Old && v < 3 && Hash(ph * 1.9f) > 0.5f) v = 3;
        bool busy = Busy(who.Carry);
        // Busy hands turn variants 3..6 into 7, which has no case and keeps the standing pose with
        // the held item.
        if (busy && v is >= 3 and <= 6) v = 7;         // keep the arms free for what they carry
        switch (v)
        {
            // Three of the eight variants fold the arms.
            case 0 or 1 or 2: Folded(ref p); break;
            case 3: BehindBack(ref p); break;
            // a shapes the gesture over 0.5 to 4.5 s, and k, |sin 9t|, pulses ArmIn so both hands
            // move in and out together.
            case 4: { float a = Env(l, 0.5f, 4.5f, 0.4f), k = MathF.Abs(MathF.Sin(t * 9));   // cheer
                      p.ShL = L(p.ShL, 0.6f, a); p.ShR = L(p.ShR, 0.6f, a);
                      p.ElL = L(p.ElL, 1.3f, a); p.ElR = L(p.ElR, 1.3f, a);
                      p.RollL = L(p.RollL, 0, a); p.RollR = L(p.RollR, 0, a);
                      p.ArmInL = L(p.ArmInL, 0.85f + k * 0.3f, a); p.ArmInR = L(p.ArmInR, 0.85f + k * 0.3f, a);
                      p.Brow = L(p.Brow, 0.5f, a); p.WristL = L(p.WristL, 0, a); p.WristR = L(p.WristR, 0, a);
                      p.Mouth = MathF.Max(p.Mouth, a * 0.35f); break; }
            // The right arm goes straight forward over 1 to 3.5 s, the head turns straight, and
            // the mouth moves as if talking.
            case 5: { float a = Env(l, 1, 3.5f, 0.35f);                               // pointing
                      p.ShR = L(p.ShR, 1.75f, a); p.ElR = L(p.ElR, 0.1f, a); p.RollR = L(p.RollR, 0.15f, a);
                      p.WristR = L(p.WristR, -0.2f, a); p.HeadYaw *= 1f - a;
                      p.Mouth = MathF.Max(p.Mouth, a * Talk(t, ph)); p.Brow = L(p.Brow, 0.9f, a); break; }
            // The right arm is raised high and bent, with the head tipped a little up; this pose
            // is fixed, with no envelope.
            case 6: p.ShR = 2.05f; p.RollR = -0.1f; p.ElR = 2.35f; p.WristR = 0.4f; p.Nod -= 0.05f; break;
        }
        return p;
    }

    // ============================================================ GATHERED CHAT

    private static Pose ChatHabit(int v, Pose p, float l, float t, float ph, in Who who)
    {
        // Chat narrows the gaze to ±0.15, replacing Stand's ±0.5.
        p.HeadYaw = Gaze(t, ph, 0.15f);
        bool busy = Busy(who.Carry);
        switch (v)
        {
            case 0 or 1 or 2:
                // Four sines at unrelated rates drive shoulder, elbow, wrist and roll so the
                // gesture doesn't visibly repeat; listen is the positive half of a slow sine for
                // the companion hand.
                float a = 0.35f + MathF.Sin(t * 2.3f + ph) * 0.25f, e = 1.15f + MathF.Sin(t * 3.1f + ph) * 0.35f,
                      w = -0.2f + MathF.Sin(t * 4.3f + ph) * 0.3f, r = 0.1f + MathF.Sin(t * 1.7f + ph) * 0.1f;
                float listen = MathF.Max(0, MathF.Sin(t * 1.3f + ph));
                // With a hand full, the free left hand gestures; otherwise the right one does and
                // the left moves with it, smaller.
                if (busy) { p.ShL = a; p.ElL = e; p.WristL = w; p.RollL = r; }
                else { p.ShR = a; p.ElR = e; p.WristR = w; p.RollR = r;
                       p.ShL = 0.15f + listen * 0.3f; p.ElL = 0.4f + listen * 0.7f; p.WristL = 0.15f - listen * 0.4f; }
                p.Nod = MathF.Sin(t * 1.7f + ph) * 0.1f;
                p.Twist = MathF.Sin(t * 0.9f + ph) * 0.08f;
                p.Mouth = Talk(t, ph);
                // A shrug partway through.
                if (v == 1) p.Shrug = Env(l, 2.4f, 3.4f, 0.3f) * 0.8f;
                break;
            // Half the figures with free hands, chosen by hash, fold their arms to listen.
            case 3: if (!busy && Hash(ph * 2.7f) > 0.5f) Folded(ref p);   // listening
                // Nods come at 5 rad/s, gated by a slow 0.8 rad/s sine so they arrive in runs.
                p.Nod = 0.05f + MathF.Max(0, MathF.Sin(t * 5 + ph)) * 0.13f * Smooth(0, 0.5f, MathF.Sin(t * 0.8f + ph));
                // The side of the head tilt is fixed per figure.
                p.HeadTilt = Hash(ph * 4.1f) > 0.5f ? 0.13f : -0.13f; p.Brow = 0.3f * Smooth(0.5f, 1f, MathF.Sin(t * 0.6f + ph));
                break;
            // Mouth and shoulders twitch with |sin 13t| inside a 0.5 to 3.5 s window, with the
            // head lowered, the eyes half shut and the left arm drawn in.
            case 4: { float g = Env(l, 0.5f, 3.5f, 0.3f), k = MathF.Abs(MathF.Sin(t * 13));   // being reprimanded
                      p.Mouth = g * (0.5f + 0.3f * k); p.Shrug = g * k * 0.35f; p.Nod -= g * 0.25f;
                      p.Spine -= g * 0.05f; p.Blink = MathF.Max(p.Blink, g * 0.6f); p.Brow = L(p.Brow, 0.6f, g);
                      p.ShL = L(p.ShL, 0.3f, g); p.ElL = L(p.ElL, 1.5f, g); p.RollL = L(p.RollL, 0, g);
                      p.ArmInL = L(p.ArmInL, 1f, g);
                      break; }
        }
        return p;
    }

    // ============================================================ WALKING

    private static Pose Walking(float t, float ph, float s, float speed, in Who who, bool sleep)
    {
        // Only children run, and only above a speed of 2.1.
        bool run = who.Child && speed > 2.1f;
        // Stride size: a speed of 1.7 gives 1, clamped to 0.25..1.25, then scaled by 0.8 for old
        // and 0.6 for sleepwalking, so an old sleepwalker at 1.7 gets 0.48.
        float amp = Math.Clamp(speed / 1.7f, 0.25f, 1.25f) * (who.Old ? 0.8f : 1f) * (sleep ? 0.6f : 1f);
        // walk is the gait angle in radians, so c is the fraction through the current stride.
        float c = Frac(s / (2 * MathF.PI));
        // Starts fresh rather than from Stand, and a sleepwalker's eyes stay shut.
        Pose p = new() { Breath = MathF.Sin(t * (run ? 3.6f : 2.3f) + ph), Blink = sleep ? 1f : Blinking(t, ph) };

        // The right leg runs half a stride behind the left. Stride's ankle is already a joint
        // angle, which is why Drop below takes it unchanged and For skips its ankle correction.
        Stride(c, amp, run, sleep, out p.HipL, out p.KneeL, out p.AnkleL);
        Stride(c + 0.5f, amp, run, sleep, out p.HipR, out p.KneeR, out p.AnkleR);

        // Contact, not the middle of the swing
        p.BodyY = -MathF.Min(Drop(p.HipL, p.KneeL, p.AnkleL),
                             Drop(p.HipR, p.KneeR, p.AnkleR));
        // Running adds a lift of up to 0.05 × amp twice per stride, peaking at c 0.3 and 0.8.
        if (run) p.BodyY += amp * 0.05f * (0.5f + 0.5f * MathF.Cos(4 * MathF.PI * (c - 0.3f)));

        // Peaks at c 0.95, where Stride swings the left hip furthest forward; the pelvis yaws one
        // way and the chest twists the other.
        float counter = MathF.Cos(2 * MathF.PI * (c - 0.95f));   // matches left foot's plant
        p.Yaw = -0.07f * amp * counter;                           // away from that foot: counter-rotation
        p.Twist = 0.15f * amp * counter;

        // The weight moves across onto the foot that is planted.
        float weigh = MathF.Cos(2 * MathF.PI * (c - 0.3f));
        // weigh peaks at c 0.3 and bottoms at 0.8, half a stride apart, so the pelvis shifts over
        // each foot in turn.
        Shift(ref p, 0.02f * amp * weigh);
        p.Roll = 0.018f * amp * weigh;
        // The hip lean is 1.3 times the roll, with the opposite sign.
        p.Side = -p.Roll * 1.3f;                     // hips lean into the stance foot

        // The conditional binds first: running gets a flat 0.2, while walking gets 0.05 + 0.04 ×
        // amp plus 0.12 for old, so amp 1 and not old gives 0.09.
        p.Spine = run ? 0.2f : 0.05f + 0.04f * amp + (who.Old ? 0.12f : 0f);
        // The head cancels the pelvis yaw and chest twist so it stays on the path, then wanders
        // within ±0.22.
        p.HeadYaw = -(p.Yaw + p.Twist) + Gaze(t, ph, 0.22f);   // head stays forward, with a wander
        // Nod falls by 0.6 of the spine lean, so the head comes up as the torso leans, with a
        // small bob twice per stride.
        p.Nod = 0.04f - p.Spine * 0.6f + 0.015f * MathF.Cos(4 * MathF.PI * c);  // spine counters the torso lean

        // The arms swing against the legs: swing peaks at c 0.05, a tenth of a stride after the
        // left hip's peak, and ShL takes its negative.
        float swing = MathF.Cos(2 * MathF.PI * (c - 0.05f));
        float sw = (run ? 0.6f : 0.3f) * amp;
        p.ShL = -sw * swing + 0.03f; p.ShR = sw * swing + 0.03f;
        // Each elbow bends more the further its arm is forward.
        p.ElL = (run ? 1.3f : 0.2f) + MathF.Max(0f, p.ShL) * 0.8f;   // counter-swinging arm bends more
        p.ElR = (run ? 1.3f : 0.2f) + MathF.Max(0f, p.ShR) * 0.8f;
        float wr = 0.14f * amp * MathF.Sin(2 * MathF.PI * (c - 0.05f));
        p.WristL = 0.12f - wr; p.WristR = 0.12f + wr;
        p.RollL = p.RollR = 0.08f;

        // Half the old walkers, chosen by hash, clasp their hands behind.
        if (who.Old && Hash(ph * 0.43f) > 0.5f) BehindBack(ref p);   // half of walking old folk clasp behind

        if (sleep)
        {
            // Sleepwalkers hold both arms straight forward, with the head tipped up and the mouth
            // open.
            p.ShL = p.ShR = 1.45f; p.ElL = p.ElR = 0.05f; p.WristL = p.WristR = 0.55f;
            p.Nod = -0.15f; p.HeadYaw = 0; p.Twist *= 0.3f; p.Mouth = 0.35f;
        }
        // Hold runs last with walking set, so a carried item overrules both the arm swing and the
        // sleepwalk arms.
        Hold(ref p, who.Carry, t, ph, true);   // a carried item outranks the bob of the stride
        return p;
    }

    /// <summary>Hip and knee for one foot. c in 0..1 over one stride.</summary>
    private static void Stride(float c, float amp, bool run, bool stiff, out float hip, out float knee, out float ankle)
    {
        // c is wrapped to 0..1 so callers can pass c + 0.5 for the other leg.
        c = Frac(c);
        // Fore forward, aft back.
        hip = amp * (0.38f * MathF.Cos(2 * MathF.PI * (c - 0.95f)) + 0.1f);
        // A small bend at contact and a large one through the swing.
        knee = amp * (0.26f * Bump(c, 0.12f, 0.07f) + 1.00f * Bump(c, 0.72f, 0.12f)) * (stiff ? 0.4f : 1) + 0.05f;
        // Running adds more knee bend in the swing and a late hip drive near c 0.85.
        if (run) { knee += amp * 0.6f * Bump(c, 0.72f, 0.14f); hip += amp * 0.15f * Bump(c, 0.85f, 0.15f); }

        // Sole flat while planted, with a drag in early stance and a lift ready for the swing.
        float planted = hip - knee - 0.28f * Bump(c, 0.00f, 0.06f) + 0.6f * Bump(c, 0.60f, 0.07f);
        // roll is 1 from c 0.7 to 0.9 and blends the ankle to a fixed -0.1 through the swing.
        // Before that, planted tracks hip minus knee, which Drop reads as a flat sole, with a drag
        // around contact and a lift near 0.6.
        float roll = Smooth(0.6f, 0.7f, c) * (1f - Smooth(0.9f, 0.99f, c));
        ankle = L(planted, -0.1f, roll);
    }

    // ============================================================ SITTING

    /// <summary>Sitting with both thighs forward and the shins hanging down to the floor.</summary>
    private static Pose Seated(Pose p)
    {
        // Still clears Stand's leg and weight-shift values, while arms and face carry over.
        p.Still();
        // The thighs come about 1.52 forward with the knees bent back so the shins hang. With Sit
        // grounded, For adds hip minus knee to the zero ankles, 0.02 left and 0.07 right, which
        // sets the feet flat.
        p.HipL = p.HipR = 1.52f; p.KneeL = 1.50f; p.KneeR = 1.45f; p.BodyY = SeatDrop;
        p.ShL = p.ShR = 0.42f; p.ElL = p.ElR = 0.85f; p.RollL = p.RollR = 0.02f; p.WristL = p.WristR = 0.25f;
        p.ArmInL = p.ArmInR = 0.25f;                 // hands down, instead of the relax pose's gorilla spread
        p.Spine = -0.04f;                              // the small backward lean of sitting
        return p;
    }

    /// <summary>What sitting people do with theirs, once the pose itself is chosen.</summary>
    private static Pose SitHabit(int v, Pose p, float l, float t, float ph, in Who who)
    {
        // Children's variants 3..5 all become the leg swing, so children never lean forward or
        // jiggle.
        if (who.Child && v >= 3) v = 5;   // children swing their legs instead
        // Each figure gets its own knee spread between 0.05 and 0.21.
        p.OutL = p.OutR = 0.05f + Hash(ph * 2.3f) * 0.16f;
        // Variant 0 has no case and stays plainly seated.
        switch (v)
        {
            // Both arms go back and down to prop the body, leaning back with the knees less bent.
            case 1: p.ShL = p.ShR = 2.9f; p.ElL = p.ElR = 2.0f; p.RollL = p.RollR = 0.42f; p.WristL = p.WristR = 0.3f;
                    p.Spine = -0.20f; p.ArmInL = p.ArmInR = 0; p.Nod = -0.05f; p.KneeL = p.KneeR = 1.2f; break;   // propped behind
            // The right leg is drawn up higher and across.
            case 2: p.HipR = 1.85f; p.KneeR = 1.6f; p.OutR = -0.3f; p.OutL = 0.02f; p.AnkleR = 0.35f;   // cross-legged
                    p.ShL = p.ShR = 0.55f; p.ElL = p.ElR = 1.05f; p.RollL = p.RollR = -0.05f; p.ArmInL = p.ArmInR = 0.6f; break;
            // Leaning forward with the forearms lowered toward the knees and the head raised.
            case 3: p.Spine = 0.45f; p.Nod = -0.30f; p.ShL = p.ShR = 0.55f; p.ElL = p.ElR = 1.25f;
                    p.RollL = p.RollR = -0.12f; p.WristL = p.WristR = 0.4f; p.ArmInL = p.ArmInR = 0.5f; p.OutL = p.OutR = 0.2f; break;
            // The left knee jiggles at 16 rad/s, with the heel lifting on each positive half.
            case 4: p.KneeL += MathF.Sin(t * 16 + ph) * 0.03f; p.AnkleL += MathF.Max(0, MathF.Sin(t * 16 + ph)) * 0.25f; break;  // jiggling
            case 5: { float s = MathF.Sin(t * 4 + ph);                               // swinging the legs
                      // The knees swing in counter-phase by ±0.4 around 1.25 at 4 rad/s.
                      p.KneeL = 1.25f + s * 0.4f; p.KneeR = 1.25f - s * 0.4f;
                      p.ShL = p.ShR = 0.15f; p.ElL = p.ElR = 0.3f; p.RollL = p.RollR = 0.15f;
                      p.HeadYaw = Gaze(t, ph, 0.7f); p.ArmInL = p.ArmInR = 0; break; }
        }
        // A phone overrides any variant. Otherwise talking gestures with the right arm at
        // ChatHabit's rates, except in variant 1, where both arms prop the body.
        if (who.Carry == Carry.Phone) { Phone(ref p, t); p.Spine += 0.1f; }
        else if (who.Talking && v != 1) { p.ShR = 0.5f + MathF.Sin(t * 2.3f + ph) * 0.2f; p.ElR = 1.2f + MathF.Sin(t * 3.1f + ph) * 0.3f; p.WristR = -0.2f + MathF.Sin(t * 4.3f + ph) * 0.3f; }
        return p;
    }

    // ============================================================ LYING

    private static Pose Lying(Pose p, float t, float ph)
    {
        // Tilt of PI/2 lays the whole body flat and BodyY -0.80 lowers it, with the eyes shut.
        p.Still();
        p.Tilt = MathF.PI / 2; p.BodyY = -0.80f;
        p.HipL = 0.05f; p.HipR = 0.02f;
        // Ankles are set directly because lying skips For's ankle correction.
        p.AnkleL = p.AnkleR = 0.55f;                   // feet flat against the ground
        p.Breath = MathF.Sin(t * 1.1f + ph) * 1.2f;    // deep and slow
        p.Blink = 1f;
        // Gaze runs on a half-speed clock so the head drifts slowly.
        p.HeadYaw = Gaze(t * 0.5f, ph, 0.3f);
        p.Nod = -0.15f;
        return p;
    }

    /// <summary>
    /// Variant 0 raises and bends both arms overhead with one knee up, the side fixed by hash.
    /// Variant 1 lays the arms along the body with the legs a little apart. Variant 2 folds the
    /// hands over the chest with both knees up.
    /// </summary>
    private static Pose LieHabit(int v, Pose p, float l, float t, float ph, in Who who)
    {
        switch (v)
        {
            case 0: p.ShL = p.ShR = 2.9f; p.ElL = p.ElR = 1.9f; p.RollL = p.RollR = 0.35f; KneeUp(ref p, Hash(ph) > 0.5f); break;
            case 1: p.ShL = p.ShR = 0.05f; p.ElL = p.ElR = 0.1f; p.RollL = p.RollR = 0.15f; p.WristL = p.WristR = 0.1f;
                    p.HipL = 0.09f; p.OutL = -0.075f; p.OutR = -0.02f; break;
            default: p.ShL = 0.35f; p.ShR = 0.42f; p.ElL = 1.55f; p.ElR = 1.45f; p.RollL = p.RollR = 0f;
                     p.ArmInL = p.ArmInR = 1.2f; KneeUp(ref p, true); KneeUp(ref p, false); break;
        }
        return p;
    }

    private static void KneeUp(ref Pose p, bool left)
    {
        // The ankle is hip minus knee plus Tilt, less 0.15: 0.6 - 1.2 + PI/2 - 0.15 is about 0.82,
        // the value that sets the sole against the ground under the lying body.
        if (left) { p.HipL = 0.6f; p.KneeL = 1.2f; p.AnkleL = p.HipL - p.KneeL + p.Tilt - 0.15f; }
        else { p.HipR = 0.6f; p.KneeR = 1.2f; p.AnkleR = p.HipR - p.KneeR + p.Tilt - 0.15f; }
    }

    private static void Hammock(ref Pose p, float t, float ph)
    {
        // Reclined 0.25 short of flat and hung 0.20 below standing height; pelvis, Roll and breath
        // all share the 0.9 rad/s rock.
        p.Still();
        p.Tilt = MathF.PI / 2 - 0.25f;
        p.BodyY = -0.20f + MathF.Sin(t * 0.9f + ph) * 0.02f;   // rocks
        p.HipL = p.HipR = 0.35f; p.KneeL = p.KneeR = 0.30f; p.OutL = -0.06f;
        p.AnkleL = p.AnkleR = 0.5f;
        p.ShL = p.ShR = 2.9f; p.ElL = p.ElR = 1.9f; p.RollL = p.RollR = 0.35f;
        p.Nod = 0.1f; p.HeadYaw = 0; p.Roll = MathF.Sin(t * 0.9f + ph) * 0.05f;
        p.Blink = 1f; p.Breath = MathF.Sin(t * 0.9f + ph) * 1.3f;
        // Half the figures, chosen by hash, open the mouth near the top of each in-breath, where
        // Breath passes 0.3.
        if (Hash(ph * 1.1f) > 0.5f) p.Mouth = Smooth(0.3f, 1f, p.Breath) * 0.3f;   // snoring
    }

    /// <summary>Sunk back in warm water, arms spread along the edge, eyes nearly shut.</summary>
    private static void Soak(ref Pose p, float t, float ph)
    {
        // A reclined seat: thighs 1.35 forward, knees 0.9 and the spine back, with the shoulders
        // drawn back and the arms rolled out 1.3.
        p.Still();
        p.HipL = p.HipR = 1.35f; p.KneeL = p.KneeR = 0.9f; p.OutL = p.OutR = 0.15f;
        p.BodyY = -0.62f; p.Spine = -0.18f;
        p.RollL = p.RollR = 1.3f; p.ShL = p.ShR = -0.2f; p.ElL = p.ElR = 0.2f; p.WristL = p.WristR = 0.4f;
        p.Nod = -0.3f; p.HeadYaw = Gaze(t * 0.4f, ph, 0.3f);
        p.Blink = 0.95f; p.Breath = MathF.Sin(t * 0.9f + ph) * 1.3f;
        // The mouth opens only on the negative side of Breath.
        p.Mouth = Smooth(0.6f, 1f, -p.Breath) * 0.2f;   // a sigh on the out-breath
    }

    // ============================================================ WATER & BEACH

    /// <summary>Face-down swim: a crawl with a six-beat kick and a breath every third stroke, or
    /// the calm breaststroke.</summary>
    private static void Swim(ref Pose p, float t, float ph)
    {
        // Negative Tilt lays the body face down, 0.25 short of flat; swimming is ungrounded, and
        // the stroke sets the ankles.
        p.Still();
        p.Tilt = -(MathF.PI / 2 - 0.25f);
        p.BodyY = -1.28f;                              // held in the water, still above the bed
        p.HeadYaw = 0; p.Blink = 0;
        // Each figure whose hash is under 0.6 crawls, and the rest do breaststroke.
        if (Hash(ph * 0.7f) < 0.6f) Crawl(ref p, t, ph); else Breaststroke(ref p, t, ph);
    }

    // Alternating arm pulls with the body rolling into each, and a head turn to breathe.
    private static void Crawl(ref Pose p, float t, float ph)
    {
        // A pull each arm, counterphase.
        float c = t * 3.2f + ph;
        // The arms work in counter-phase at 3.2 rad/s, each shoulder swinging between -0.1 and
        // 2.9. Each elbow bends only on its own half of the cosine, and the body rolls with the
        // sine.
        p.ShL = 1.40f + MathF.Sin(c) * 1.50f; p.ShR = 1.40f - MathF.Sin(c) * 1.50f;
        p.ElL = 0.4f + MathF.Max(0f, MathF.Cos(c)) * 0.8f; p.ElR = 0.4f + MathF.Max(0f, -MathF.Cos(c)) * 0.8f;
        p.RollL = p.RollR = 0.30f; p.WristL = p.WristR = 0.2f;
        p.Roll = MathF.Sin(c) * 0.3f; p.Twist = -MathF.Sin(c) * 0.12f;
        // A six-beat kick, counterphase between the legs.
        float k = t * 8f + ph;
        // The legs kick in counter-phase at 8 rad/s, each knee bending on its own half of a sine
        // one radian ahead of the hip.
        p.HipL = MathF.Sin(k) * 0.22f; p.HipR = -p.HipL;
        p.KneeL = 0.15f + MathF.Max(0f, MathF.Sin(k + 1f)) * 0.35f;
        p.KneeR = 0.15f + MathF.Max(0f, -MathF.Sin(k + 1f)) * 0.35f;
        p.AnkleL = p.AnkleR = 0.85f;
        p.Nod = -0.6f;                                 // face down
        // Takes a breath every third round: a turn of the head and a gulp.
        float arm = c / MathF.Tau;
        // arm counts whole arm cycles; in every third one the head turns and the mouth opens
        // around three quarters of the way through.
        if ((int)MathF.Floor(arm) % 3 == 0)
        {
            float b = Bump(arm, 0.75f, 0.1f);
            p.HeadYaw = b * 1.1f; p.Mouth = b * 0.7f;
        }
    }

    /// <summary>The breaststroke: two arms sweep out, come together, and recover forward, then the
    /// legs kick.</summary>
    private static void Breaststroke(ref Pose p, float t, float ph)
    {
        // ph2 runs 0..1 every 1.54 s (1/0.65). Pull rises over 0..0.3 and falls over 0.35..0.5,
        // recovery spans 0.3..0.62, the kick 0.3..0.68 and the thrust 0.5..0.8.
        float ph2 = Frac(t * 0.65f + ph);
        float pull = Smooth(0f, 0.30f, ph2) * (1f - Smooth(0.35f, 0.5f, ph2));
        float recover = Smooth(0.3f, 0.45f, ph2) * (1f - Smooth(0.5f, 0.62f, ph2));
        // Between strokes the shoulders sit at 3.0, overhead, and they come down by up to 1.3 with
        // the pull and 0.6 with the recovery.
        p.ShL = p.ShR = 3.0f - pull * 1.3f - recover * 0.6f;
        p.RollL = p.RollR = 0.2f + pull * 1.0f;
        p.ElL = p.ElR = 0.05f + pull * 0.5f + recover * 1.9f;
        p.WristL = p.WristR = -0.2f + pull * 0.5f;
        float kick = Smooth(0.3f, 0.5f, ph2) * (1f - Smooth(0.55f, 0.68f, ph2));
        float thrust = Smooth(0.5f, 0.6f, ph2) * (1f - Smooth(0.65f, 0.8f, ph2));
        p.HipL = p.HipR = kick * 0.9f;
        p.KneeL = p.KneeR = kick * 2.0f + 0.05f;
        p.OutL = p.OutR = kick * 0.45f + thrust * 0.35f;
        p.AnkleL = p.AnkleR = 0.8f - kick * 1.2f;
        p.Nod = -0.45f - pull * 0.5f;
        p.Mouth = pull * 0.5f;                         // lifts the head to breathe at the top of the pull
        // Adds to the Tilt that Swim set before calling this, lifting the chest during the pull.
        p.Tilt += pull * 0.12f;
    }

    /// <summary>
    /// Standing on the board, braced square and low, with the body shifting as the board rides
    /// the swell.
    /// </summary>
    private static void Surf(ref Pose p, float t, float ph)
    {
        // Still runs first, then the pelvis bobs 0.08 around -0.47; the Plant calls must follow,
        // because Plant reads BodyY.
        p.Still();
        float roll = MathF.Sin(t * 1.3f + ph);
        p.BodyY = -0.47f + roll * 0.08f;              // rides the swell
        // The feet go 0.24 fore and aft with a lift of -0.225, so Reach sees 0.245 at mid-swell
        // and bends the knees more as the body sinks.
        Plant(ref p, true, 0.24f, -0.225f); Plant(ref p, false, -0.24f, -0.225f);
        p.OutL = p.OutR = 0.10f;
        // The arms are rolled out and see-saw against the swell.
        p.RollL = 1.2f + roll * 0.25f; p.RollR = 1.2f - roll * 0.25f;
        p.ElL = p.ElR = 0.30f;
        p.WristL = p.WristR = -0.2f;
        p.Spine = 0.30f;
        p.Roll = roll * 0.12f; p.Side = -roll * 0.15f;
        p.Twist = 0.25f;                               // looking over the swell
        // The head turns 0.9 on top of a 0.25 chest twist.
        p.HeadYaw = 0.9f;
        p.Mouth = MathF.Max(0, roll) * 0.3f;
    }

    /// <summary>
    /// Positive b is airborne: the pelvis rises b × height and the legs tuck in proportion. Zero or
    /// negative is the landing squat: the pelvis drops by |b| × squat and both feet are planted
    /// under it, so b -1 with squat 0.05 gives BodyY -0.05. Still runs first, so callers set the
    /// arms afterwards.
    /// </summary>
    private static void Jump(ref Pose p, float b, float height, float squat)
    {
        p.Still();
        if (b > 0)
        {
            p.BodyY = b * height; p.HipL = p.HipR = 0.15f * b; p.KneeL = p.KneeR = 0.4f * b; p.AnkleL = p.AnkleR = 0.5f * b;
        }
        else
        {
            p.BodyY = b * squat; Plant(ref p, true, 0.02f); Plant(ref p, false, 0.02f);
        }
    }

    // ============================================================ PARTY

    private static Pose DanceHabit(int v, Pose p, float l, float t, float ph, in Who who)
    {
        // One beat cycle lasts 1.43 s (4.4 rad/s), and a and b are its sine and cosine.
        float beat = t * 4.4f + ph, a = MathF.Sin(beat), b = MathF.Cos(beat);
        // Still and a Nod at double beat reset every variant, and BodyY dips as |a| grows.
        p.Still(); p.HeadYaw = 0; p.Nod = MathF.Sin(beat * 2) * 0.18f;
        p.BodyY = -0.03f - MathF.Abs(a) * 0.045f;
        // When true, both feet are planted after the switch; only variant 3 sets its own legs.
        bool afloat = true;
        switch (v)
        {
            case 0:   // swaying, arms bent up in front
                // The weight moves across with the beat while the chest twists on the cosine.
                Shift(ref p, a * 0.06f); p.Roll = a * 0.04f; p.Side = -a * 0.08f; p.Twist = b * 0.2f;
                p.HeadTilt = a * 0.12f;
                p.ShL = 0.5f + a * 0.3f; p.ShR = 0.5f - a * 0.3f; p.ElL = p.ElR = 1.5f;
                p.RollL = p.RollR = 0.25f; p.WristL = p.WristR = -0.2f; break;
            case 1:   // arms out, sweeping
                p.RollL = 2.55f + a * 0.2f; p.RollR = 2.55f - a * 0.2f;
                p.ElL = p.ElR = 0.4f + MathF.Abs(b) * 0.4f; p.WristL = p.WristR = MathF.Sin(beat * 2) * 0.5f;
                p.Twist = a * 0.15f; p.Nod -= 0.15f; p.Brow = 0.6f; break;
            case 2:   // hip sway with a hand on hip
                // A smoothed half-rate sine makes the figure snap between two end poses rather
                // than drift.
                float sway = Smooth(-0.4f, 0.4f, MathF.Sin(beat * 0.5f));
                p.ShR = L(0.4f, 0.3f, sway); p.RollR = L(-0.35f, 2.4f, sway);
                p.ElR = 0.05f; p.WristR = -0.2f; HandOnHip(ref p, true);
                Shift(ref p, (sway - 0.5f) * 0.08f); p.Side = -(sway - 0.5f) * 0.15f;
                p.Nod = L(0.35f, -0.3f, sway); p.HeadYaw = L(0.25f, -0.15f, sway); break;
            case 3:   // knees in and out
                // The knees lift alternately on each half of the beat, and the pelvis rises with
                // them.
                p.BodyY = MathF.Abs(a) * 0.07f - 0.03f;
                p.RollL = 1.7f + a * 0.8f; p.RollR = 1.7f - a * 0.8f;
                p.ElL = 0.9f + b * 0.4f; p.ElR = 0.9f - b * 0.4f; p.ShL = p.ShR = 0.4f;
                p.HipL = MathF.Max(0, a) * 0.35f; p.KneeL = p.HipL * 1.4f + 0.1f;
                p.HipR = MathF.Max(0, -a) * 0.35f; p.KneeR = p.HipR * 1.4f + 0.1f;
                p.Nod = MathF.Sin(beat * 2) * 0.22f; p.Roll = MathF.Sin(beat * 0.5f) * 0.08f;
                afloat = false; break;
            default:  // free movement, changing a few times a second
                // A new held pose comes about 2.2 times a second, chosen by four hashes of the
                // cell. Elbows snap to 0, 0.785 or 1.57, the head turn to -0.6, 0 or 0.6, and the
                // twist to -0.3, 0 or 0.3.
                float cell = MathF.Floor(t * 2.2f + ph);
                float salt = Hash(cell + ph), salt2 = Hash(cell * 1.3f + ph), salt3 = Hash(cell * 1.7f + ph), salt4 = Hash(cell * 2.3f + ph);
                p.ShL = L(-0.2f, 1.6f, salt); p.ElL = MathF.Round(salt2 * 2) * 0.785f;
                p.RollL = L(0.1f, 1.5f, salt3);
                p.ShR = L(-0.2f, 1.6f, salt4); p.ElR = MathF.Round(salt3 * 2) * 0.785f;
                p.RollR = L(0.1f, 1.5f, salt2);
                p.WristR = p.WristL = 0;
                p.HeadYaw = (MathF.Round(salt3 * 2) - 1) * 0.6f; p.Nod = 0;
                p.BodyY = -0.04f; p.Twist = (MathF.Round(salt * 2) - 1) * 0.3f; break;
        }
        // Feet planted, except where the steps set the legs themselves.
        if (afloat) { Plant(ref p, true, 0.03f); Plant(ref p, false, -0.01f); }
        // The figure sings along only while a slow 0.37 rad/s sine is above about 0.6, replacing
        // any mouth set above.
        p.Mouth = Smooth(0.6f, 0.8f, MathF.Sin(t * 0.37f + ph * 2)) * Talk(t, ph);
        return p;
    }

    /// <summary>
    /// Jumps at 6 rad/s while the arms wave overhead half a radian out of step with the bob, with
    /// the head up and the mouth wide and moving.
    /// </summary>
    private static void Cheer(ref Pose p, float t, float ph)
    {
        Jump(ref p, MathF.Sin(t * 6 + ph), 0.11f, 0.06f);
        float wave = MathF.Sin(t * 6 + ph + 0.5f);   // phase-shifted from the bob so there are two rhythms
        p.RollL = 2.5f + wave * 0.25f; p.RollR = 2.5f - wave * 0.25f;
        p.ElL = 0.35f + MathF.Max(0, wave) * 0.5f; p.ElR = 0.35f + MathF.Max(0, -wave) * 0.5f;
        p.WristL = p.WristR = -0.3f; p.HeadYaw = 0;
        p.Nod = -0.25f;                                // up at the sky
        p.Mouth = 0.55f + 0.35f * MathF.Abs(MathF.Sin(t * 3.1f + ph));   // yelling
        p.Brow = 0.8f; p.Blink = MathF.Max(p.Blink, 0.35f);
    }

    /// <summary>
    /// Playing about: hopping from foot to foot, swaying from side to side, jumping with arms up,
    /// or skipping, with chatter drifting in and out.
    /// </summary>
    private static Pose PlayHabit(int v, Pose p, float l, float t, float ph, in Who who)
    {
        float s;
        switch (v)
        {
            case 0:                                    // hopping from foot to foot
                // Hopping: the body rises with |sin|, the hips alternate at twice the rate, and
                // each knee bends on its own half.
                s = t * 5.5f + ph; p.Still();
                p.BodyY = MathF.Abs(MathF.Sin(s)) * 0.14f;
                p.RollL = 0.8f + MathF.Sin(s) * 0.6f; p.RollR = 0.8f - MathF.Sin(s) * 0.6f;
                p.HipL = MathF.Sin(s * 2) * 0.5f; p.HipR = -p.HipL;
                p.KneeL = MathF.Max(0, MathF.Cos(s * 2)) * 0.9f; p.KneeR = MathF.Max(0, -MathF.Cos(s * 2)) * 0.9f;
                p.ElL = p.ElR = 0.8f; p.HeadYaw = MathF.Sin(s * 0.3f) * 0.6f; break;
            // The whole body swings side to side by up to 0.9 of yaw with the arms out, and the
            // head counter-turns.
            case 1: s = MathF.Sin(t * 1.6f + ph);       // swaying from side to side, arms out
                p.RollR = p.RollL = 1.5f; p.ElR = p.ElL = 0.05f; p.WristR = p.WristL = 0;
                p.Yaw = s * 0.9f; p.Side = s * 0.25f; p.Spine = 0.2f; p.HeadYaw = -s * 0.3f;
                p.Mouth = 0.45f + 0.15f * MathF.Sin(t * 20f); break;
            case 2: s = MathF.Sin(t * 6 + ph);           // jumping, arms flung up
                // The arms fling up and out only while airborne, since h is the positive half of
                // the jump sine.
                Jump(ref p, s, 0.08f, 0.04f); float h = MathF.Max(0, s);
                p.OutR = p.OutL = h * 0.32f; p.RollR = p.RollL = 0.15f + h * 2.6f;
                p.ElR = p.ElL = 0.1f; p.HeadYaw = 0; break;
            default: s = Frac(t * 1.5f + ph);            // skipping
                // Skipping reuses the running stride at half amplitude, 1.5 cycles per unit of t.
                p.Still(); Stride(s, 0.5f, true, false, out p.HipL, out p.KneeL, out p.AnkleL);
                Stride(s + 0.5f, 0.5f, true, false, out p.HipR, out p.KneeR, out p.AnkleR);
                // Each leg gets an extra hip lift in its swing, then each ankle has hip minus knee
                // taken off. Play stays grounded, so For adds that back and the stride's flat sole
                // survives.
                p.HipL += 0.35f * Bump(s, 0.8f, 0.12f); p.HipR += 0.35f * Bump(s, 0.3f, 0.12f);
                p.AnkleL -= p.HipL - p.KneeL; p.AnkleR -= p.HipR - p.KneeR;
                // A small hop comes twice per skip cycle, with the arms swinging against the legs.
                p.BodyY = 0.04f * MathF.Abs(MathF.Sin(MathF.Tau * s));
                float w = MathF.Cos(MathF.Tau * s); p.ShL = -w * 0.6f; p.ShR = w * 0.6f;
                p.ElR = p.ElL = 1.4f; break;
        }
        // Chatter that drifts in and out.
        p.Mouth = MathF.Max(p.Mouth, Smooth(0.2f, 0.7f, MathF.Sin(t * 1.1f + ph)) * (0.3f + 0.3f * MathF.Abs(MathF.Sin(t * 11f))));
        return p;
    }

    /// <summary>
    /// A high bounce every 0.75 s, from the |sin| of a 4.2 rad/s beat.
    /// </summary>
    private static void Bounce(ref Pose p, float t, float ph)
    {
        float beat = t * 4.2f + ph;
        float b = MathF.Abs(MathF.Sin(beat));   // 0 at the bottom, 1 at the top
        p.Still();
        // The pelvis goes from 0.3 to 0.85 above standing height.
        p.BodyY = 0.3f + b * 0.55f;                      // the whole body rises off the ground
        p.RollL = 1.2f + b * 1.2f + MathF.Sin(beat * 3f) * 0.2f;
        p.RollR = 1.2f + b * 1.2f - MathF.Sin(beat * 3f) * 0.2f;
        p.ElL = p.ElR = 0.4f;
        p.WristL = p.WristR = -0.3f * b;                 // hands curl in as it lands
        // The knees fold to 0.9 at the bottom and straighten toward 0.25 and 0.45 at the top. The
        // hips follow at 0.45 of the knee, with a small alternating kick in the air.
        p.KneeL = (1f - b) * 0.9f + b * 0.25f; p.KneeR = (1f - b) * 0.9f + b * 0.45f;   // squat at the bottom
        p.HipL = p.KneeL * 0.45f + MathF.Sin(beat * 2f) * 0.2f * b;
        p.HipR = p.KneeR * 0.45f - MathF.Sin(beat * 2f) * 0.2f * b;
        p.OutL = p.OutR = b * 0.15f;
        p.AnkleL = p.AnkleR = 0.45f * b;
        p.Roll = MathF.Sin(beat * 0.5f) * 0.12f;
        p.Nod = -0.15f;
        p.HeadYaw = 0;
        p.Blink = 0;
        p.Mouth = 0.45f + 0.35f * b;                     // panting as it gets higher up
    }

    // ============================================================ DOING THINGS

    /// <summary>Knees up, rocking on the heels: the shared posture for kneeling around something.</summary>
    private static Pose Crouched(Pose p)
    {
        // A deep fold with hips 1.6 and knees 2.2. With the ankles at 0, Ground finds a drop of
        // about 0.51, so BodyY becomes about -0.51.
        p.Still();
        p.HipL = p.HipR = 1.6f; p.KneeL = p.KneeR = 2.2f; p.OutL = p.OutR = 0.12f;
        Ground(ref p);   // pelvis on the heels; the grounding pass drops it to the floor
        // Leaning forward and looking down at the work.
        p.Spine = 0.45f; p.Nod = 0.35f; p.HeadYaw = 0;
        return p;
    }

    /// <summary>
    /// Hammering at the ground from the shared crouch, the other hand steadying the work; one
    /// variant stops to admire it.
    /// </summary>
    private static Pose HammerHabit(int v, Pose p, float l, float t, float ph, in Who who)
    {
        // One strike every 0.9 s (7 rad/s): the shoulder swings between 0.5 and 1.6, the elbow
        // bends on the up half, and the wrist cocks one way up and the other way down.
        float beat = MathF.Sin(t * 7 + ph);            // one strike at the downstroke
        p.ShR = 1.05f + beat * 0.55f;
        p.ElR = 0.7f + MathF.Max(0, beat) * 0.6f;
        p.WristR = -0.35f * MathF.Max(0, beat) + 0.45f * MathF.Max(0, -beat);
        p.ShL = 0.95f; p.ElL = 0.50f; p.WristL = 0.40f;// other hand steadying
        // Every variant except 5 only hammers.
        if (v != 5) return p;
        // From 1 s to 3 s of the spell, variant 5 drops the hammer arm, raises the left hand
        // shaking at 26 rad/s, tips the head back and squints with the brow down.
        float a = Env(l, 1f, 3f, 0.25f);                // sets off admiring the work
        p.ShR = L(p.ShR, 0.7f, a); p.ElR = L(p.ElR, 0.6f, a);
        p.ShL = L(p.ShL, 1.2f, a); p.ElL = L(p.ElL, 1.2f, a);
        p.RollL = L(p.RollL, 0.4f, a); p.WristL = L(p.WristL, MathF.Sin(t * 26) * 0.7f, a);
        p.Mouth = MathF.Max(p.Mouth, a * 0.8f); p.Blink = MathF.Max(p.Blink, a * 0.8f);
        p.Nod -= 0.25f * a; p.Brow = L(p.Brow, -1, a);
        return p;
    }

    /// <summary>Seated on the ground with the work laid out in front, hammering at it.</summary>
    private static Pose RepairHabit(int v, Pose p, float l, float t, float ph, in Who who)
    {
        // Seated at SeatDrop with the left knee up and the right leg folded back. The left ankle
        // is hip minus knee, a flat foot, because repair is ungrounded, and the hammer taps at 8
        // rad/s.
        p.Still();
        p.HipL = 1.45f; p.KneeL = 1.6f;
        p.HipR = -0.05f; p.KneeR = 1.95f;
        p.AnkleL = p.HipL - p.KneeL; p.AnkleR = 0.15f;
        p.OutL = 0.10f; p.BodyY = SeatDrop; p.Spine = 0.3f;
        p.ShR = 1.05f + MathF.Sin(t * 8 + ph) * 0.12f;  // hammering at a nail
        p.ElR = 0.65f; p.WristR = MathF.Sin(t * 8 + ph + 1) * 0.4f;
        p.ShL = 1f; p.ElL = 0.7f; p.WristL = 0.3f;     // hand over the work
        p.Nod = 0.30f; p.HeadYaw = 0;
        // Variant 3 of 4 sits up over 1 to 3.5 s, wagging the raised left hand and breathing
        // faster.
        if (v == 3) { float a = Env(l, 1f, 3.5f, 0.5f);  // sits up, wagging a hand at it
            p.Spine = L(p.Spine, 0.05f, a); p.Nod = L(p.Nod, -0.1f, a);
            p.ShL = L(p.ShL, 2.3f, a); p.RollL = L(p.RollL, 0.35f, a); p.ElL = L(p.ElL, 2.25f, a);
            p.WristL = L(p.WristL, 0.2f + MathF.Sin(t * 6) * 0.3f, a);   // wagging a hand
            p.ShR = L(p.ShR, 0.6f, a);                                   // hammer down
            p.Breath = L(p.Breath, MathF.Sin(t * 2.5f), a);              // puffing up
            p.Mouth = MathF.Max(p.Mouth, a * Smooth(0.5f, 1f, -p.Breath) * 0.3f); }
        return p;
    }

    /// <summary>Brushing the floor with a wide horizontal stroke, the mop pivoting around it.</summary>
    private static void Sweep(ref Pose p, float t, float ph)
    {
        // Both arms swing together at 2.4 rad/s, about 2.6 s a stroke, with the chest and pelvis
        // turning and shifting along. Still isn't called, so the legs keep Stand's weight shift.
        float s = MathF.Sin(t * 2.4f + ph);
        p.ShR = 0.55f + s * 0.3f; p.ElR = 0.70f;
        p.ShL = 0.95f + s * 0.3f; p.ElL = 0.95f;       // other hand high up the handle
        p.RollL = -0.35f; p.WristL = p.WristR = s * 0.2f;
        p.Spine = 0.18f; p.Roll = s * 0.04f;
        p.Twist = s * 0.22f; p.Yaw = s * 0.05f; Shift(ref p, s * 0.03f);
        p.HeadYaw = 0; p.Nod = 0.25f;
    }

    /// <summary>Waving with the right hand; children bounce while they do it.</summary>
    private static void Wave(ref Pose p, float t, float ph, in Who who)
    {
        // Children bounce through Jump first; it resets only the legs and body values, so the arm
        // set afterwards survives.
        if (who.Child) Jump(ref p, MathF.Sin(t * 7 + ph), 0.06f, 0.03f);
        float oscillation = MathF.Sin(t * 9 + ph);
        // The right arm is raised out to the side, with the elbow opening and closing at 9 rad/s
        // and the wrist trailing 0.8 rad behind.
        p.RollR = 2.6f; p.ShR = 0.25f; p.ElR = 0.5f + oscillation * 0.45f;
        p.WristR = MathF.Sin(t * 9 + ph - 0.8f) * 0.45f;
        p.HeadYaw = 0; p.Side -= 0.05f; p.Nod = -0.05f;
        // The mouth stays open at least 0.3, and more when Talk is high.
        p.Mouth = MathF.Max(p.Mouth, 0.3f + 0.3f * Talk(t, ph));
    }

    /// <summary>Arm out, phone toward them, face to the lens: which of those three, and whose arms.</summary>
    private static Pose SelfieHabit(int v, Pose p, float l, float t, float ph, in Who who)
    {
        // The right hand holds the phone out in front in every variant; the switch sets only the
        // left arm and the face.
        p.ShR = 1.95f; p.ElR = 0.15f; p.RollR = 0.45f; p.WristR = -0.5f;   // phone hand out front
        p.Nod = -0.15f; p.HeadYaw = -0.3f;             // looking up and a fraction across at the screen
        p.Roll = 0.05f;
        switch (v)
        {
            case 0: p.ShL = 2.2f; p.RollL = 0.55f; p.ElL = 2.1f; p.WristL = -0.3f; p.Mouth = 0.30f; break;   // flashing the victory sign
            case 1: p.RollL = 0.35f; p.ElL = 0.3f; p.Mouth = 0.10f; p.Side = 0.06f; p.HeadTilt = 0.15f;
                    p.Brow = -0.3f; break;                                       // serious, arm down
            case 2: p.ShL = 0.6f; p.ElL = 1.5f; p.RollL = -0.1f; p.Mouth = 0.55f; p.Side = -0.05f;
                    p.HeadTilt = -0.22f; p.Brow = 0.7f; p.Blink = MathF.Max(p.Blink, 0.3f); break;   // pulling a face
            default: p.ShL = 1.0f; p.ElL = 1.3f; p.RollL = 0.25f; p.WristL = -0.6f; p.Mouth = 0.35f;
                     p.Brow = 0.5f; break;                                       // pouting
        }
        return p;
    }

    /// <summary>Moving a sardine to show how small it is</summary>
    private static Pose FishHabit(int v, Pose p, float l, float t, float ph, in Who who)
    {
        // A shared base for all five variants; 0 and 1 fall through to the default.
        p.ShR = 0.7f; p.ElR = 0.55f; p.RollR = 0.05f; p.WristR = 0.1f;       // holding it up between thumb and forefinger
        p.ShL = 0.75f; p.ElL = 1.0f; p.RollL = -0.2f; p.WristL = 0.2f;       // other hand parted, for scale
        p.Nod = 0.12f; p.HeadYaw = Gaze(t, ph, 0.15f);
        switch (v)
        {
            // The left hand circles at 7 rad/s while the right rises 0.15.
            case 2: float a = t * 7f; p.ElL += MathF.Sin(a) * 0.25f; p.ShL += MathF.Cos(a) * 0.12f;
                    p.WristL += MathF.Sin(a + 1) * 0.2f; p.ShR += 0.15f; break;  // pulling the gap wider
            // The fish is held up over 0.8 to 2.1 s. Then a quicker window from 2.0 to 3.4 s takes
            // the shoulder toward 1.25 from wherever the hold left it, and the head turn fades in
            // both.
            case 3: float hold = Env(l, 0.8f, 2.1f, 0.5f), raise = Env(l, 2.0f, 3.4f, 0.15f);
                    p.ShR = L(p.ShR, 2.7f, hold); p.ElR = L(p.ElR, 1.2f, hold); p.WristR = L(p.WristR, -0.5f, hold);
                    p.ShR = L(p.ShR, 1.25f, raise); p.WristR = L(p.WristR, 0.5f, raise);
                    p.Twist = hold * 0.3f - raise * 0.2f; p.HeadYaw *= 1f - hold - raise; break;   // holding it up to show someone
            case 4: float s = Env(l, 1f, 3f, 0.5f); p.Mouth = MathF.Max(p.Mouth, s);   // calling out about it
                    p.Blink = MathF.Max(p.Blink, s * 0.8f); p.Nod -= 0.2f * s;
                    p.ShL = L(p.ShL, 1f, s); p.ElL = L(p.ElL, 2.3f, s); p.RollL = L(p.RollL, -0.3f, s); break;   // proudly
            // A short lift near the crest of a slow sine with a period of about 14 s (2π/0.45);
            // the 18th power keeps it brief.
            default: float pos = MathF.Pow(MathF.Max(0, MathF.Sin(t * 0.45f + ph)), 18);   // careful, deliberate
                    p.ShR += pos * 0.5f; break;
        }
        return p;
    }

    /// <summary>Lifting and tipping toward the mouth, slowly enough that the gap between the
    /// shoulder and the head reads as a person eating rather than as a marionette.</summary>
    /// <param name="drink">Lifts the cup at half the pace of eating and sips rather than bites.</param>
    private static void Eat(ref Pose p, float t, float ph, bool drink)
    {
        // where the food or the cup is from
        float pace = drink ? 0.55f : 1.1f;
        // c advances at 2.2 rad/s when eating and 1.1 when drinking.
        float c = t * pace * 2f + ph;
        // The fourth power of the positive half keeps the hand down most of the cycle and up
        // briefly near the crest.
        float up = MathF.Pow(MathF.Max(0f, MathF.Sin(c)), 4f);
        p.ShR = 0.55f + up * (drink ? 0.55f : 0.45f); p.ElR = 1.5f + up * (drink ? 0.75f : 0.6f);             // forearm raises to the face
        p.RollR = -0.15f * up;
        p.WristR = drink ? -0.25f + up * 0.6f : -0.35f + up * 0.25f;    // eating tips the palm up to the mouth; drinking tips the cup up and over
        p.ShL = 0.45f; p.ElL = 1.25f; p.WristL = 0.2f;
        p.Nod = drink ? -0.3f * up : 0.1f - 0.1f * up;                  // drink: head back to sip; eat: head down to bite
        p.HeadYaw = Gaze(t, ph, 0.25f) * (1f - up);                     // and not wandering off while doing it

        // Drinking only parts the lips and returns before the bite and chew.
        if (drink) { p.Mouth = up * 0.3f; return; }       // small sips read as lips, not jaw
        // local is the position in the lift cycle: up crests at 0.25, the bite comes at 0.2, and
        // chewing at 15 rad/s runs from 0.3 to 0.9.
        float local = Frac(c / MathF.Tau);
        // a bite, then chewing
        float tuck = Smooth(0.30f, 0.35f, local) * (1f - Smooth(0.9f, 1f, local)) * MathF.Max(0, MathF.Sin(t * 15f));
        p.Mouth = Bump(local, 0.2f, 0.06f) * 0.7f + tuck * 0.3f;
    }

    /// <summary>The wind-up that carries through the throw.</summary>
    private static void Boules(ref Pose p, float t, float ph)
    {
        // One throw every 4 s: a back-swing to -0.9 by 0.35, a forward swing to 1.2 by 0.5, then a
        // slow follow-through falling 1.5 per cycle; at 0.425 the swing is 0.15.
        float throw_ = Frac(t / 4f + ph);                 // one throw and a pause to watch it land
        float swing = throw_ < 0.35f ? -(throw_ / 0.35f) * 0.9f
                    : throw_ < 0.50f ? -0.9f + (throw_ - 0.35f) / 0.15f * 2.1f
                    : 1.2f - (throw_ - 0.50f) * 1.5f;     // through the release and follow-through
        // coiled is 1 until 0.45 and 0 after 0.6, straightening the spine and lifting the body
        // through the release.
        float coiled = 1f - Smooth(0.45f, 0.60f, throw_);
        p.Still(); p.BodyY = -0.03f - coiled * 0.07f;
        Plant(ref p, true, 0.22f);                            // left leg forward
        Plant(ref p, false, -0.10f);                          // right leg back
        // The right heel rises as the throw is released.
        p.AnkleR += Smooth(0.5f, 0.6f, throw_) * 0.35f;    // back heel up
        p.ShR = swing; p.ElR = 0.15f; p.WristR = -0.2f + Smooth(0.45f, 0.55f, throw_) * 0.4f;
        p.ShL = 0.30f; p.ElL = 0.40f; p.RollL = 0.35f;
        p.Spine = L(0.15f, 0.38f, coiled); p.Twist = swing * 0.12f;
        p.HeadYaw = 0;
        p.Nod = L(-0.05f, 0.15f, coiled);
        // The talk window of 2.4 to 3.6 on throw_ × 4 is 0.6 to 0.9 of the cycle, after the throw.
        p.Mouth = MathF.Max(p.Mouth, Env(throw_ * 4f, 2.4f, 3.6f, 0.2f) * Talk(t, ph));
    }

    /// <summary>Turning things over with one hand and keeping an eye on the fire.</summary>
    private static Pose GrillHabit(int v, Pose p, float l, float t, float ph, in Who who)
    {
        // The right arm works over the pan with a slow shoulder drift and an elbow lift on the
        // positive half of a 3 rad/s sine.
        p.ShR = 0.9f + MathF.Sin(t * 1.4f + ph) * 0.15f;       // arm out over the pan
        p.ElR = 0.95f + MathF.Max(0, MathF.Sin(t * 3 + ph)) * 0.45f;
        // A short flip comes in the middle of each 2.5 s cycle.
        float turn = Bump(Frac(t * 0.4f + ph), 0.5f, 0.05f);    // a flip every ~2.5s
        p.WristR = 0.1f - turn * 1f;                            // flick up and back over
        p.ShL = 0.35f; p.ElL = 1.45f; p.WristL = 0.2f;
        p.Spine = 0.12f; p.Nod = 0.25f; p.HeadYaw = 0;
        // Variant 1 rests the left hand on the hip, and variant 3 of 4 beckons with it over 1 to 4
        // s and giggles.
        if (v == 1) HandOnHip(ref p, true);                     // or resting a hand, watching
        if (v == 3)   // beckons with the free hand: food's ready
        {
            float a = Env(l, 1f, 4f, 0.4f);
            p.ShL = L(p.ShL, 1.3f, a); p.RollL = L(p.RollL, 0.6f, a);
            p.ElL = L(p.ElL, 1.6f + MathF.Sin(t * 14) * 0.35f, a);    // beckoning
            p.Blink = MathF.Max(p.Blink, a * 0.7f); p.Nod -= 0.2f * a; p.Brow = L(p.Brow, -0.7f, a);
            p.HeadYaw = L(0, 0.5f, a);
            float laugh = a * MathF.Max(0f, MathF.Sin(t * 9f)) * Smooth(0.3f, 0.7f, MathF.Sin(t * 1.7f));
            p.Shrug = laugh * 0.4f; p.Mouth = MathF.Max(p.Mouth, laugh * 0.6f); p.Spine += laugh * 0.1f;   // giggling
        }
        return p;
    }

    /// <summary>Three held yoga poses: a standing leg stretch, a triangle, and downward dog.</summary>
    private static Pose Asana(int i, Pose p, float t, float ph)
    {
        // Still runs for every asana, so the crossfade in For blends two whole poses built from
        // the same base.
        p.Still(); float sway = MathF.Sin(t * 1.9f + ph) * 0.04f;   // held, with a small hold sway
        p.HeadYaw = 0; p.Nod = 0; p.Breath = MathF.Sin(t * 0.9f + ph) * 1.3f; p.Blink = 0.9f;   // unhurried
        p.WristL = p.WristR = 0;                       // arms alongside, hands open at the sides
        switch (i)
        {
            case 0:   // standing leg stretch: one leg drawn up and out, arms raised,
                      // the eyes closing as it's held.
                Shift(ref p, -0.04f);
                // The left leg is drawn up with the knee folded 2.35 and turned out 0.95 after a
                // 0.04 pelvis shift, and both arms roll 2.95, overhead.
                p.HipL = 0.45f; p.OutL += 0.95f; p.KneeL = 2.35f; p.AnkleL = 0.50f;
                p.RollL = p.RollR = 2.95f;
                p.ElL = p.ElR = 0.25f;
                p.Roll = sway; p.Side = -sway; break;
            case 1:   // triangle: legs wide into the lunge, arms out.
                p.HipR = -0.5f;                         // feet further apart than the lunge
                // The pelvis is set where a straight leg 0.5 rad behind would reach the floor,
                // 0.845 × (1 - cos 0.5), about 0.104, then 0.06 lower, giving about -0.164.
                p.BodyY = -0.845f + 0.845f * MathF.Cos(0.5f) - 0.06f;
                // The back foot goes 0.845 × sin 0.5, about 0.405, behind, and Plant sets the
                // right hip and knee from it.
                Plant(ref p, false, -0.845f * MathF.Sin(0.5f));       // back foot, straight left
                Plant(ref p, true, 0.55f);                            // front foot, bent
                // the lunge drives the knees, which pulls both feet off the floor; refit the ankles
                p.AnkleL = p.HipL - p.KneeL; p.AnkleR = p.HipR - p.KneeR;
                p.RollL = p.RollR = 1.55f; p.ElL = p.ElR = 0.05f;
                p.Roll = sway * 0.6f; break;
            default:  // downward dog: hips high, arms reaching down to the floor.
                // Pitched forward 0.6 with the spine folded 1.75 and the arms overhead reaching
                // down. The ankles equal Tilt to level the feet against the pitch, because yoga is
                // ungrounded.
                p.Tilt = -0.6f; p.BodyY = -0.15f; p.Spine = 1.75f; p.ShL = p.ShR = 3.0f; p.ElL = p.ElR = 0.05f;
                p.RollL = p.RollR = 0.1f; p.WristL = p.WristR = -0.9f;
                p.Nod = 0.3f; p.AnkleL = p.AnkleR = p.Tilt;
                p.BodyY += sway * 0.5f; break;
        }
        return p;
    }

    /// <summary>A racket swing every couple of seconds, up on the toes in a split stance.</summary>
    private static void Racket(ref Pose p, float t, float ph)
    {
        // A 2.2 s cycle: a back-swing to -1.4 by 0.25, a fast forward swing to 1.6 by 0.40, then
        // easing back over the rest, down to 0.04 at the end; the swing crosses zero near 0.32.
        float beat = Frac(t / 2.2f + ph);                 // one shuttle every couple of seconds
        float swing = beat < 0.25f ? -beat / 0.25f * 1.4f
                    : beat < 0.40f ? -1.4f + (beat - 0.25f) / 0.15f * 3f
                    : 1.6f - (beat - 0.40f) * 2.6f;       // back-swing, forward swing, through the follow-through
        p.Still();
        // A small toe bob at 5 rad/s.
        p.BodyY = -0.06f + MathF.Abs(MathF.Sin(t * 5 + ph)) * 0.035f;   // toes up to meet each shuttle
        Plant(ref p, true, 0.12f); Plant(ref p, false, -0.08f);       // split stance, weight coming forward
        // Set after Plant. For's ankle correction runs later, so 0.12 lifts the heels relative to
        // flat.
        p.OutL = p.OutR = 0.12f; p.AnkleL = p.AnkleR = 0.12f;     // both heels off, up on the toes
        p.Spine = 0.18f;
        p.RollR = 1.1f;                                // racket up across the body
        p.ShR = swing * 0.6f; p.ElR = 0.3f; p.WristR = -swing * 0.2f;
        // free hand up in front for balance
        p.ShL = 0.6f; p.ElL = 1.0f;
        // turn with the swing rather than holding the chest square; left shoulder comes through
        p.Twist = swing * 0.35f; p.Yaw = swing * 0.08f;
        p.Roll = swing * 0.05f;
        p.HeadYaw = 0; p.Nod = 0;
        // A grunt centred at 0.33, just after the forward swing passes zero.
        p.Mouth = Bump(beat, 0.33f, 0.04f) * 0.6f;
    }

    /// <summary>Bent over a putter, one stroke every five seconds.</summary>
    private static void Putt(ref Pose p, float t, float ph)
    {
        // A 5 s cycle: the stroke is a 0.35 half-sine over the last fifth, and otherwise the arms
        // waggle by 0.03 on a clock without the figure's phase.
        float phase = Frac(t / 5f + ph);                  // one putt every five seconds
        float swing = phase > 0.8f ? MathF.Sin((phase - 0.8f) / 0.2f * MathF.PI) * 0.35f : MathF.Sin(t * 2f) * 0.03f;
        p.Still(); p.BodyY = -0.04f;
        Plant(ref p, true, 0.02f); Plant(ref p, false, 0.02f);
        p.OutL = p.OutR = 0.1f;
        p.Spine = 0.42f; p.Nod = 0.35f;                // bent over, eye down at the ball
        p.ShL = p.ShR = 0.35f + swing; p.ElL = p.ElR = 0.15f;
        p.RollL = -0.2f; p.RollR = 0.2f; p.WristL = p.WristR = 0.1f;
        // The head turns to follow the ball only during the stroke.
        p.HeadYaw = phase > 0.8f ? 0.6f : 0;
        // The mouth moves only from 0.85 of the cycle on.
        p.Mouth = MathF.Max(p.Mouth, Smooth(0.85f, 0.9f, phase) * Talk(t, ph));   // swearing at it
    }

    /// <summary>Stroking a pet, low and unhurried, with the quiet murmuring a child does it to.</summary>
    private static void Pet(ref Pose p, float t, float ph, in Who who)
    {
        // The same fold as Crouched but with hips 1.5 and knees 2.1, grounded the same way.
        p.Still();
        p.HipL = p.HipR = 1.5f; p.KneeL = p.KneeR = 2.1f; p.OutL = p.OutR = 0.15f;
        Ground(ref p);
        p.Spine = 0.3f; p.Nod = 0.3f;
        // The stroke runs at 2.6 rad/s, and the elbow reaches out only on the positive half.
        float stroke = MathF.Sin(t * 2.6f + ph);       // along the back, nearly to the flanks
        p.ShR = 1.15f + stroke * 0.12f; p.ElR = 0.3f + MathF.Max(0, stroke) * 0.35f;
        p.WristR = 0.3f + stroke * 0.25f;
        p.ShL = 0.6f;                                  // other hand steadying it
        p.ElL = 0.9f;
        p.HeadYaw = MathF.Sin(t * 0.7f + ph) * 0.15f;
        p.Side = MathF.Sin(t * 0.5f + ph) * 0.06f;
        p.HeadTilt = MathF.Sin(t * 0.5f + ph + 1f) * 0.2f;
        p.Brow = 0.4f;
        // Children murmur while a slow 0.9 rad/s sine is high, with a fast flutter on top.
        if (who.Child) p.Mouth = 0.4f * Smooth(0.3f, 0.8f, MathF.Sin(t * 0.9f + ph)) * (0.6f + 0.4f * MathF.Abs(MathF.Sin(t * 11f)));
    }
}
