/*
 * Assembles a posed-neutral person mesh from spheres, cylinders, boxes and other primitives on a
 * MeshKit, then caches it by look. Get packs its five look arguments into one long key and, on a
 * miss, runs Body, Hair, HatMesh, Prop and GroundProp in that order on a new kit before committing
 * it with the shared Material. Each part first calls P, which sets the bone, colour slot, tint and
 * occlusion the kit applies to the primitives that follow, so every primitive takes whatever P set
 * last. The cache and the material are static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using Godot;
using CampingManager.Content;
using CampingManager.Sim;

namespace CampingManager.View;

/// <summary>
/// The shared character meshes, built from primitives and cached per look. Each vertex's UV holds its
/// bone index and colour slot, and the alpha of its colour holds baked ambient occlusion, so every
/// variant shares one material.
/// </summary>
public static class PersonModel
{
    // Bones (UV.x) and colour slots (UV.y).
    public const int Pelvis = 0, Chest = 1, Head = 2, UpperArmL = 3, ForeArmL = 4, UpperArmR = 5, ForeArmR = 6,
        ThighL = 7, ShinL = 8, ThighR = 9, ShinR = 10, PropR = 11, Back = 12, Ground = 13, FootL = 14, FootR = 15,
        HandL = 16, HandR = 17, Eyes = 18, Mouth = 19, Brows = 20, MascotBase = 20;

    /// <summary>
    /// Colour slots go in UV.y; every Fixed call in this class passes its own baked colour, while
    /// the other slots are set without a tint, so their vertices stay white.
    /// </summary>
    public const int Skin = 0, Shirt = 1, Pants = 2, Shoes = 3, HairS = 4, HatS = 5, Socks = 6, Fixed = 7,
        Glow = 8, LowerLeg = 9, Forearm = 10, Screen = 11;

    /// <summary>
    /// Values of Get's ground argument; GroundProp tests the literals 1 and 2, which these match.
    /// </summary>
    public const int GroundTowel = 1, GroundBoard = 2;

    /// <summary>
    /// Created on first access and then reused, so every cached mesh is committed with the same
    /// material instance.
    /// </summary>
    private static ShaderMaterial? _mat;
    public static ShaderMaterial Material => _mat ??= new ShaderMaterial { Shader = Shaders.Person };

    /// <summary>
    /// Keyed by the packed look from Get; entries are never removed, so it grows with the number of
    /// distinct looks asked for, and each returned ArrayMesh is shared by every caller of that
    /// look.
    /// </summary>
    private static readonly Dictionary<long, ArrayMesh> Cache = new();
    /// <summary>
    /// Near-black for shoe soles, mascot pupils and noses, and dark prop parts.
    /// </summary>
    private static readonly Color Dark = new(0.06f, 0.05f, 0.05f);
    /// <summary>
    /// Pale grey used only by the Tinfoil hat.
    /// </summary>
    private static readonly Color Foil = new(0.82f, 0.82f, 0.85f);

    /// <summary>
    /// Picked by propColor modulo six for carried props, towel stripes and board stripes; propColor
    /// must be non-negative, since a negative remainder gives no valid index.
    /// </summary>
    public static readonly Color[] PropColors = {
        new(0.85f, 0.20f, 0.15f), new(0.15f, 0.45f, 0.85f), new(0.95f, 0.75f, 0.15f),
        new(0.20f, 0.65f, 0.35f), new(0.60f, 0.25f, 0.70f), new(0.95f, 0.50f, 0.15f)
    };

    /// <param name="ground">0 none, 1 towel, 2 board.</param>
    public static ArrayMesh Get(int hair, int hat, Carry carry, int ground, int propColor)
    {
        // Packs the look into bit fields: hair in the low bits, hat from bit 8, carry from 16,
        // ground from 24 and propColor from 32, so looks stay distinct while hair, hat and ground
        // stay below 256. Example: hair 2, hat 3, carry value 1, ground 1, propColor 4 gives 0x2 |
        // 0x300 | 0x10000 | 0x1000000 | 0x400000000 = 0x401010302.
        long key = (uint)hair | ((long)hat << 8) | ((long)(byte)carry << 16) | ((long)ground << 24) | ((long)propColor << 32);
        // A hit returns the mesh built earlier and skips all geometry work.
        if (Cache.TryGetValue(key, out var m)) return m;
        var k = new MeshKit();
        // Body always comes first; each later builder starts with its own P call, so none relies
        // on the state the one before left behind.
        Body(k);
        Hair(k, hair);
        HatMesh(k, hat);
        Prop(k, carry, propColor);
        GroundProp(k, ground, propColor);
        // The kit is committed with the shared material, so all variants render through one
        // shader.
        m = k.Commit(Material);
        // Stored only after the whole build finishes.
        Cache[key] = m;
        return m;
    }

    // ── materials ────────────────────────────────────────────
    private static void P(MeshKit k, int bone, int slot, Color? col = null, float ao = 1f)
    {
        k.UVFixed = new Vector2(bone, slot);   // UV.x = bone index, UV.y = colour slot
        // Without a tint the colour is white; only Fixed-slot parts here pass one.
        Color c = col ?? Colors.White;
        c.A = ao;                              // ambient occlusion travels in the COLOR alpha
        k.Col = c;
        // P is the only place this class sets M, so every part is matte.
        k.M = Mat.Matte;
    }

    // ── body ─────────────────────────────────────────────────
    private static void Body(MeshKit k)
    {
        // Runs twice, s = -1 then s = +1, mirroring each leg and arm across x.
        for (int s = -1; s <= 1; s += 2)
        {
            // Positive x counts as left: s = +1 gives x 0.095 with the L bones, s = -1 gives
            // -0.095 with the R bones.
            bool L = s > 0;
            float x = s * 0.095f;

            // Legs: trousers and knee on the thigh bone, calf on the shin bone, tapering to the ankle.
            int hip = L ? PersonModel.ThighL : PersonModel.ThighR;
            // Thigh and shin meet at the knee near y 0.51, where the two bones split.
            int shin = L ? PersonModel.ShinL : PersonModel.ShinR;
            // Thigh tapers from radius 0.090 at y 0.96 to 0.072 at y 0.68, in the Pants slot.
            P(k, hip, PersonModel.Pants); k.Cyl(new Vector3(x, 0.96f, 0f), new Vector3(x, 0.68f, 0.005f), 0.090f, 0.072f, 9, false, false);
            // The lower thigh down to y 0.52 stays on the thigh bone but switches to the LowerLeg
            // slot, so its colour can differ from the trousers.
            P(k, hip, PersonModel.LowerLeg); k.Cyl(new Vector3(x, 0.68f, 0.005f), new Vector3(x, 0.52f, 0.010f), 0.072f, 0.062f, 9, false, false);
            // The knee sphere is the first part on the shin bone.
            P(k, shin, PersonModel.LowerLeg); k.Sphere(new Vector3(x, 0.51f, 0.010f), new Vector3(0.062f, 0.065f, 0.064f), 8, 4, -1);
            // No P call here: this cylinder and the calf sphere keep the shin bone and LowerLeg
            // slot set just above.
            k.Cyl(new Vector3(x, 0.51f, 0.0f), new Vector3(x, 0.14f, -0.010f), 0.060f, 0.041f, 9, false, false);
            k.Sphere(new Vector3(x, 0.36f, -0.022f), new Vector3(0.050f, 0.09f, 0.045f), 7, 4, -1);   // calf
            // Sock band from y 0.16 to 0.075 overlaps the lower end of the calf.
            P(k, shin, PersonModel.Socks); k.Cyl(new Vector3(x, 0.16f, -0.010f), new Vector3(x, 0.075f, -0.005f), 0.044f, 0.044f, 8, false, false);

            // Shoe with a dark sole.
            int foot = L ? PersonModel.FootL : PersonModel.FootR;
            // Shoe is a sphere stretched to 0.128 along z and moved forward to z 0.045, on the
            // foot bone.
            P(k, foot, PersonModel.Shoes); k.Sphere(new Vector3(x, 0.055f, 0.045f), new Vector3(0.054f, 0.048f, 0.128f), 8, 4, -0.2f);
            // Sole colour is baked in with occlusion 0.8, so it stays dark whatever the shoe slot
            // holds.
            P(k, foot, PersonModel.Fixed, Dark, 0.8f); k.Box(new Vector3(x, 0.014f, 0.045f), new Vector3(0.105f, 0.028f, 0.26f));

            // Arms: shirt sleeve, forearm and skin hand, split at the elbow for the animation to rotate.
            int shSeg = L ? PersonModel.UpperArmL : PersonModel.UpperArmR;
            // The upper-arm bone holds the shoulder, sleeve and the Forearm-slot segment down to
            // the elbow at y 1.14; the forearm bone holds the elbow ball and the lower arm.
            int skSeg = L ? PersonModel.ForeArmL : PersonModel.ForeArmR;
            // Shoulder, elbow and wrist x widen slightly (0.235, 0.250, 0.255) so the arm hangs a
            // little outward; for s = -1 the wrist sits at x -0.255, the value Prop uses for the
            // holding hand.
            float tx = s * 0.235f, elbow = s * 0.250f, wx = s * 0.255f;
            // Shoulder ball at y 1.405 rounds off the sleeve's top.
            P(k, shSeg, PersonModel.Shirt); k.Sphere(new Vector3(s * 0.222f, 1.405f, 0f), new Vector3(0.070f, 0.068f, 0.072f), 8, 5, -1.0f);
            k.Cyl(new Vector3(tx, 1.42f, 0f), new Vector3(s * 0.243f, 1.27f, 0f), 0.060f, 0.053f, 8, false, false);
            // The sleeve stops at y 1.27; below it the Forearm slot takes over down to the elbow.
            P(k, shSeg, PersonModel.Forearm); k.Cyl(new Vector3(s * 0.243f, 1.27f, 0f), new Vector3(elbow, 1.14f, 0f), 0.053f, 0.047f, 8, false, false);
            P(k, skSeg, PersonModel.Forearm); k.Sphere(new Vector3(elbow, 1.13f, 0f), new Vector3(0.047f, 0.050f, 0.047f), 7, 4, -1);
            // Lower arm narrows from 0.046 to 0.035 down to the wrist at y 0.9.
            k.Cyl(new Vector3(elbow, 1.13f, 0f), new Vector3(wx, 0.9f, 0.005f), 0.046f, 0.035f, 8, false, false);
            // Skin hand, with finger hints.
            int hand = L ? PersonModel.HandL : PersonModel.HandR;
            // Palm hangs below the wrist on its own hand bone.
            P(k, hand, PersonModel.Skin); k.Sphere(new Vector3(wx, 0.845f,  0.008f), new Vector3(0.032f, 0.058f, 0.042f), 7, 4, -1);
            // Thumb is moved 0.012 toward the body (s flips it per side) and forward in z.
            k.Sphere(new Vector3(wx - s * 0.012f, 0.86f, 0.035f), new Vector3(0.012f, 0.030f, 0.014f), 5, 3, -1);
        }

        // Hips, with a dark belt above them.
        P(k, PersonModel.Pelvis, PersonModel.Pants); k.Sphere(new Vector3(0, 0.965f, 0), new Vector3(0.172f, 0.120f, 0.118f), 11, 6, -1.0f);
        // Belt colour is baked in with occlusion 0.9.
        P(k, PersonModel.Pelvis, PersonModel.Fixed, new Color(0.15f, 0.12f, 0.1f), 0.9f);
        k.Cyl(new Vector3(0, 1.020f, 0.000f), new Vector3(0, 1.045f, 0.000f), 0.168f, 0.168f, PersonModel.Back, false, false);

        // Torso is three stretched spheres on the chest bone: waist at y 1.10, chest at 1.295 and
        // a thin band at 1.41.
        P(k, PersonModel.Chest, PersonModel.Shirt); k.Sphere(new Vector3(0, 1.10f, 0), new Vector3(0.165f, 0.140f, 0.112f), 11, 6, -1.0f);
        k.Sphere(new Vector3(0, 1.295f, -0.005f), new Vector3(0.188f, 0.200f, 0.127f), PersonModel.Back, 7, -1f);
        k.Sphere(new Vector3(0, 1.41f, -0.010f), new Vector3(0.150f, 0.060f, 0.100f), 10, 4, -1);   // slim band between the torso volumes

        // Neck and head both follow the head bone.
        int head = PersonModel.Head;
        // Neck joins the torso top at y 1.44 to the head base at 1.56.
        P(k, head, PersonModel.Skin); k.Cyl(new Vector3(0, 1.44f, -0.005f), new Vector3(0, 1.56f, -0.000f), 0.050f, 0.046f, 8, false, false);
        // Head centre at y 1.638; hair and hat heights are placed around it.
        k.Sphere(new Vector3(0, 1.638f, 0.004f), new Vector3(0.091f, 0.112f, 0.103f), PersonModel.Back, 8, -1);
        k.Sphere(new Vector3(0, 1.578f, 0.035f), new Vector3(0.068f, 0.052f, 0.068f), 9, 5, -1);   // chin/jawline
        k.Sphere(new Vector3(0, 1.625f, 0.100f), new Vector3(0.016f, 0.025f, 0.022f), 6, 3, -1);                     // nose
        // Ears sit at x ±0.092, on the sides of the head sphere.
        k.Sphere(new Vector3(0.092f, 1.635f, 0), new Vector3(0.014f, 0.030f, 0.021f), 5, 3, -1);                    // ears
        k.Sphere(new Vector3(-0.092f, 1.635f, 0), new Vector3(0.014f, 0.030f, 0.021f), 5, 3, -1);

        // Eyes and mouth have their own bones and a fixed colour.
        P(k, PersonModel.Eyes, PersonModel.Fixed, new Color(0.04f, 0.035f, 0.03f));
        // Eyes at x ±0.034 and z 0.089 on the face front, weighted to the Eyes bone, not Head.
        k.Sphere(new Vector3(0.034f, 1.655f, 0.089f), new Vector3(0.013f, 0.012f, 0.008f), 6, 3, -1);
        k.Sphere(new Vector3(-0.034f, 1.655f, 0.089f), new Vector3(0.013f, 0.012f, 0.008f), 6, 3, -1);
        P(k, PersonModel.Mouth, PersonModel.Fixed, new Color(0.45f, 0.22f, 0.20f));
        // Mouth is a thin flat box just in front of the face.
        k.Box(new Vector3(0f, 1.585f, 0.099f), new Vector3(0.036f, 0.007f, 0.006f));

        // Eyebrows, in the hair colour.
        P(k, PersonModel.Brows, PersonModel.HairS, null, 0.8f);
        // Brows use the HairS slot, so they take the hair colour even when the hair style is 0.
        k.Box(new Vector3(0.034f, 1.682f, 0.094f), new Vector3(0.032f, 0.009f, 0.010f));
        k.Box(new Vector3(-0.034f, 1.682f, 0.094f), new Vector3(0.032f, 0.009f, 0.010f));
    }

    // ── hair ──────────────────────────────────────────────────
    private static void Hair(MeshKit k, int style)
    {
        // Style 0 is bald and adds no geometry.
        if (style == 0) return;
        // Built from round primitives on the head bone.
        P(k, PersonModel.Head, PersonModel.HairS, null, 0.85f);
        // Each case inherits the head bone, hair slot and occlusion 0.85 from the P above; styles
        // above 7 add nothing.
        switch (style)
        {
            case 1: HairCap(k); break;      // Short crop
            case 2:                         // Long hair
                HairCap(k);
                // A back volume hanging to y 1.52 behind the head, plus two side locks at x
                // ±0.075.
                k.Sphere(new Vector3(0, 1.52f, -0.06f), new Vector3(0.104f, 0.16f, 0.058f), 10, 6, -1);
                k.Sphere(new Vector3(0.075f, 1.56f, -0.010f), new Vector3(0.030f, 0.12f, 0.06f), 6, 4, -1);
                k.Sphere(new Vector3(-0.075f, 1.56f, -0.010f), new Vector3(0.030f, 0.12f, 0.06f), 6, 4, -1);
                break;
            case 3:                         // Quiff
                HairCap(k);
                // Extra ball on top of the cap toward the back.
                k.Sphere(new Vector3(0, 1.745f, -0.060f), new Vector3(0.048f, 0.044f, 0.048f), 8, 5, -1);
                break;
            case 4:                         // Ponytail
                HairCap(k);
                // Tapered tail from the back of the head down to y 1.45 and back to z -0.150.
                k.Cyl(new Vector3(0, 1.670f, -0.110f), new Vector3(0f, 1.45f, -0.150f), 0.032f, 0.018f, 6, true, true);
                break;
            case 5:                         // Wild
                // Wild has no cap; one large sphere replaces it.
                k.Sphere(new Vector3(0, 1.69f, -0.015f), new Vector3(0.150f, 0.135f, 0.148f), PersonModel.Back, 7, -0.25f);
                break;
            case 6:                         // Curly
                // Curly calls P again only to drop occlusion to 0.7.
                P(k, PersonModel.Head, PersonModel.HairS, null, 0.7f);
                k.Sphere(new Vector3(0, 1.655f, -0.012f), new Vector3(0.093f, 0.100f, 0.105f), 10, 5, 0.3f);
                for (int i = 0; i < 6; i++)
                {
                    // Six tufts on an arc in the y–z plane: a runs from -0.4 to 1.25 radians. i =
                    // 0 gives y 1.660 + 0.921·0.105 ≈ 1.757 and z ≈ -0.053 (top, slightly back); i
                    // = 5 gives y ≈ 1.693 and z ≈ 0.094 (forehead). Each box is lifted another
                    // 0.03.
                    float a = -0.4f + i * 0.33f;
                    var p = new Vector3(0, 1.660f + MathF.Cos(a) * 0.105f, MathF.Sin(a) * 0.110f - 0.010f);
                    k.Box(p + new Vector3(0, 0.03f, 0), new Vector3(0.022f, 0.070f, 0.030f));
                }
                break;
            // Style 7 is the cap plus a wide flat ring at y 1.6 around the head.
            case 7: HairCap(k); k.Sphere(new Vector3(0, 1.6f, -0.012f), new Vector3(0.112f, 0.075f, 0.112f), PersonModel.Back, 5, -0.3f); break;
        }
    }

    // A cropped cap hugging the scalp (the head sphere is centred at Y 1.638, radius ~0.093).
    private static void HairCap(MeshKit k)
    {
        // Upper shell sits just over the head sphere's top.
        k.Sphere(new Vector3(0, 1.662f, -0.012f), new Vector3(0.099f, 0.100f, 0.108f), PersonModel.Back, 6, 0.12f);
        // Lower shell, pushed back to z -0.040, covers the back of the head.
        k.Sphere(new Vector3(0, 1.625f, -0.040f), new Vector3(0.095f, 0.098f, 0.080f), PersonModel.Back, 6, -0.45f);
    }

    // ── hats ──────────────────────────────────────────────────
    private static void HatMesh(MeshKit k, int hat)
    {
        // Hat 0 adds nothing.
        if (hat == 0) return;
        // Hats and mascot heads follow the head bone.
        P(k, PersonModel.Head, PersonModel.HatS);
        // Values from 20 up pick a mascot from hat - 20, which Mascot takes modulo 6: 20 to 25
        // give six heads and 26 repeats the first. The cache key holds hat in 8 bits.
        if (hat >= 20) { Mascot(k, hat - 20); return; }
        // Values matching no case below add nothing.
        switch ((Hat)hat)
        {
            case Hat.Cap:
                // Crown dome, then a flat peak pushed forward to z 0.13.
                k.Sphere(new Vector3(0, 1.69f, -0.006f), new Vector3(0.104f, 0.078f, 0.111f), PersonModel.Back, 5, 0f);
                k.Box(new Vector3(0f, 1.695f, 0.13f), new Vector3(0.17f, 0.014f, 0.11f));
                break;
            case Hat.SunHat:
                k.Sphere(new Vector3(0, 1.70f, 0), new Vector3(0.100f, 0.085f, 0.106f), PersonModel.Back, 5, 0f);
                // Brim is a short, wide cylinder of radius 0.24 to 0.22.
                k.Cyl(new Vector3(0, 1.69f, 0), new Vector3(0, 1.705f, 0), 0.24f, 0.22f, 16, true, true);
                // The band switches from the hat slot to a baked brown.
                P(k, PersonModel.Head, PersonModel.Fixed, new Color(0.25f, 0.20f, 0.15f));
                k.Cyl(new Vector3(0, 1.705f, 0), new Vector3(0, 1.725f, 0), 0.104f, 0.102f, PersonModel.Back, false, false);
                break;
            case Hat.Bucket:
                // Upper body narrows from 0.112 to 0.095; the flared lower rim runs from 0.165 up
                // to 0.112.
                k.Cyl(new Vector3(0, 1.680f, -0.005f), new Vector3(0, 1.790f, -0.005f), 0.112f, 0.095f, PersonModel.Back, false, true);
                k.Cyl(new Vector3(0, 1.655f, -0.005f), new Vector3(0, 1.690f, -0.005f), 0.165f, 0.112f, PersonModel.Back, true, false);
                break;
            case Hat.Beanie:
                k.Sphere(new Vector3(0, 1.685f, -0.008f), new Vector3(0.105f, 0.110f, 0.113f), PersonModel.Back, 5, 0.05f);
                k.Cyl(new Vector3(0, 1.655f, -0.008f), new Vector3(0, 1.710f, -0.008f), 0.109f, 0.108f, PersonModel.Back, false, false);
                k.Sphere(new Vector3(0, 1.800f, -0.010f), new Vector3(0.032f, 0.032f, 0.032f), 6, 4, -1);
                break;
            case Hat.Tinfoil:
                // Tinfoil drops the hat slot for the baked Foil colour.
                P(k, PersonModel.Head, PersonModel.Fixed, Foil);
                // Cone leans slightly, its tip at x 0.010 and y 1.98.
                k.Cyl(new Vector3(0, 1.69f, -0.01f), new Vector3(0.010f, 1.980f, 0f), 0.108f, 0.002f, 7, true, false);
                break;
            case Hat.FlowerCrown:
                // Ten flowers in three colours around a green wreath.
                for (int i = 0; i < 10; i++)
                {
                    // Ten flowers evenly around the head: sin for x and cos for z put i = 0 at the
                    // front (z 0.095) and i = 5 at the back. i % 3 cycles the colours, so i = 0,
                    // 3, 6, 9 take the first colour and the other two get three flowers each.
                    float a = i / 10f * (MathF.PI * 2);
                    Color fc = (i % 3) switch { 0 => new Color(0.95f, 0.4f, 0.55f), 1 => new Color(0.98f, 0.9f, 0.3f), _ => new Color(0.7f, 0.5f, 0.95f) };
                    P(k, PersonModel.Head, PersonModel.Fixed, fc);
                    k.Sphere(new Vector3(MathF.Sin(a) * 0.100f, 1.710f, MathF.Cos(a) * 0.105f - 0.010f), new Vector3(0.024f, 0.020f, 0.024f), 6, 3, -1);
                }
                P(k, PersonModel.Head, PersonModel.Fixed, new Color(0.25f, 0.5f, 0.2f));
                // Green ring laid flat on the same circle as the flowers.
                k.Torus(new Vector3(0, 1.705f, -0.010f), Vector3.Up, 0.104f, 0.008f, 14, 4);
                break;
            case Hat.Visor:
                k.Cyl(new Vector3(0, 1.675f, -0.006f), new Vector3(0f, 1.715f, -0.006f), 0.107f, 0.106f, PersonModel.Back, false, false);
                k.Box(new Vector3(0f, 1.68f, 0.13f), new Vector3(0.18f, 0.012f, 0.12f));
                break;
            case Hat.Cowboy:
                k.Cyl(new Vector3(0, 1.69f, -0.005f), new Vector3(0, 1.83f, -0.005f), 0.100f, 0.088f, PersonModel.Back, false, true);
                // Brim is lathed around the hat centre from three profile points whose second
                // values rise from 1.69 to 1.74, curling the outer edge up.
                k.Lathe(new Vector3(0f, 0f, -0.005f),
                    new[] { new Vector2(0.100f, 1.69f), new Vector2(0.200f, 1.70f), new Vector2(0.245f, 1.74f) },
                    16, false, false);
                // Band colour is baked brown.
                P(k, PersonModel.Head, PersonModel.Fixed, new Color(0.3f, 0.2f, 0.12f));
                k.Cyl(new Vector3(0, 1.700f, -0.005f), new Vector3(0f, 1.725f, -0.005f), 0.102f, 0.100f, PersonModel.Back, false, false);
                break;
            case Hat.Headband:
                k.Cyl(new Vector3(0, 1.665f, -0.006f), new Vector3(0f, 1.700f, -0.006f), 0.104f, 0.103f, PersonModel.Back, false, false);
                break;
            case Hat.Helmet:
                k.Sphere(new Vector3(0, 1.690f, -0.005f), new Vector3(0.120f, 0.115f, 0.126f), PersonModel.Back, 6, 0f);
                k.Cyl(new Vector3(0, 1.680f, -0.005f), new Vector3(0, 1.695f, -0.005f), 0.150f, 0.145f, 14, true, true);
                // Narrow ridge along z on top of the helmet.
                k.Box(new Vector3(0f, 1.800f, -0.005f), new Vector3(0.030f, 0.020f, 0.22f));
                break;
        }
    }

    // ── mascot heads ─────────────────────────────────────────
    private static void Mascot(MeshKit k, int which)
    {
        // Eye-white colour for every mascot.
        Color white = new(0.95f, 0.95f, 0.92f);

        // Draws two whites mirrored at ±spread, then dark pupils at 0.9·spread, half a size
        // further forward. For the lion call (1.84, 0.200, 0.090, 0.045) the whites sit at x ±0.09
        // with radii 0.045, 0.054, 0.027 and the pupils at x ±0.081, z 0.2225. It leaves P on
        // Dark.
        void EyePair(float y, float z, float spread, float size)
        {
            P(k, PersonModel.Head, PersonModel.Fixed, white);
            k.Sphere(new Vector3(spread, y, z), new Vector3(size, size * 1.2f, size * 0.6f), 8, 5, -1);
            k.Sphere(new Vector3(-spread, y, z), new Vector3(size, size * 1.2f, size * 0.6f), 8, 5, -1);
            P(k, PersonModel.Head, PersonModel.Fixed, Dark);
            k.Sphere(new Vector3(spread * 0.9f, y, z + size * 0.5f), new Vector3(size * 0.45f, size * 0.55f, size * 0.25f), 6, 3, -1);
            k.Sphere(new Vector3(-spread * 0.9f, y, z + size * 0.5f), new Vector3(size * 0.45f, size * 0.55f, size * 0.25f), 6, 3, -1);
        }

        // which is reduced modulo 6, so any non-negative index maps to one of six heads.
        switch (which % 6)
        {
            case 0: // lion
                P(k, PersonModel.Head, PersonModel.Fixed, new Color(0.45f, 0.3f, 0.18f));
                // Mane ball, larger than the face and pushed back to z -0.03.
                k.Sphere(new Vector3(0, 1.78f, -0.03f), new Vector3(0.270f, 0.260f, 0.270f), PersonModel.Back, 8, -1);
                for (int i = 0; i < 26; i++)
                {
                    // Twenty-six spikes: a steps 2.4 radians around, b cycles 0.2 to 1.4 in seven
                    // steps for height. The z part, -|cos a|·cos(b - 0.6) - 0.2, stays negative
                    // because cos(b - 0.6) is positive over that range, so every spike points
                    // behind the face.
                    float a = i * 2.4f, b = 0.2f + (i % 7) * 0.2f;
                    var dir = new Vector3(MathF.Sin(a) * MathF.Cos(b - 0.6f), MathF.Sin(b), -MathF.Abs(MathF.Cos(a)) * MathF.Cos(b - 0.6f) - 0.2f).Normalized();
                    // Each spike runs from 0.22 to 0.38 out from the mane centre, with its far
                    // radius 0.
                    k.Cyl(new Vector3(0, 1.78f, -0.03f) + dir * 0.220f, new Vector3(0, 1.78f, -0.03f) + dir * 0.380f, 0.035f, 0f, 5, false, false);
                }
                P(k, PersonModel.Head, PersonModel.Fixed, new Color(0.9f, 0.78f, 0.6f));
                // Muzzle at z 0.200 with a dark nose at its tip, z 0.340.
                k.Sphere(new Vector3(0, 1.720f, 0.200f), new Vector3(0.120f, 0.100f, 0.140f), 9, 5, -1);
                P(k, PersonModel.Head, PersonModel.Fixed, Dark);
                k.Sphere(new Vector3(0, 1.730f, 0.340f), new Vector3(0.035f, 0.030f, 0.030f), 6, 3, -1);
                EyePair(1.84f, 0.200f, 0.090f, 0.045f);
                break;
            case 1:
                P(k, PersonModel.Head, PersonModel.Fixed, new Color(0.72f, 0.38f, 0.28f));
                // Tall column from y 1.55 to 2.20 with a domed top covers the whole head.
                k.Cyl(new Vector3(0, 1.55f, 0), new Vector3(0, 2.20f, 0), 0.200f, 0.200f, PersonModel.Back, false, false);
                k.Sphere(new Vector3(0, 2.2f, 0), new Vector3(0.200f, 0.120f, 0.200f), PersonModel.Back, 5, 0f);
                P(k, PersonModel.Head, PersonModel.Fixed, new Color(0.95f, 0.8f, 0.2f));
                // Tall thin stripe down the front at z 0.200.
                k.Box(new Vector3(0, 2.00f, 0.200f), new Vector3(0.050f, 0.250f, 0.020f));
                EyePair(1.900f, 0.180f, 0.080f, 0.040f);
                break;
            case 2: // sun
                P(k, PersonModel.Head, PersonModel.Fixed, new Color(0.98f, 0.85f, 0.2f));
                // Sun head is a sphere of radius 0.25 centred at y 1.80.
                k.Sphere(new Vector3(0, 1.80f, 0), new Vector3(0.250f, 0.250f, 0.250f), PersonModel.Back, 8, -1);
                P(k, PersonModel.Head, PersonModel.Fixed, new Color(0.98f, 0.55f, 0.1f));
                // Flat orange oval in front, at y 1.740.
                k.Sphere(new Vector3(0, 1.740f, 0.250f), new Vector3(0.160f, 0.050f, 0.140f), 10, 5, -1);
                EyePair(1.86f, 0.200f, 0.090f, 0.045f);
                break;
            case 3:
                P(k, PersonModel.Head, PersonModel.Fixed, new Color(0.45f, 0.28f, 0.15f));
                // Two crossed rods at y 1.6 form the base.
                k.Cyl(new Vector3(-0.2f, 1.6f, 0), new Vector3(0.2f, 1.62f, 0.05f), 0.060f, 0.060f, 7, true, true);
                k.Cyl(new Vector3(0.2f, 1.6f, 0), new Vector3(-0.2f, 1.62f, 0.05f), 0.060f, 0.060f, 7, true, true);
                P(k, PersonModel.Head, PersonModel.Fixed, new Color(1f, 0.45f, 0.08f));
                // Orange cone rising to y 2.25, with a smaller yellow cone in front of it.
                k.Cyl(new Vector3(0, 1.62f, 0), new Vector3(0, 2.250f, 0.020f), 0.24f, 0f, 10, true, false);
                P(k, PersonModel.Head, PersonModel.Fixed, new Color(1f, 0.85f, 0.25f));
                k.Cyl(new Vector3(0, 1.62f, 0.06f), new Vector3(0, 2.05f, 0.100f), 0.150f, 0f, 9, true, false);
                EyePair(1.80f, 0.170f, 0.070f, 0.04f);
                break;
            case 4:
                P(k, PersonModel.Head, PersonModel.Fixed, new Color(0.25f, 0.6f, 0.3f));
                // Green cone from y 1.55 to 2.2 with a darker panel on its front.
                k.Cyl(new Vector3(0, 1.550f, 0), new Vector3(0, 2.2f, 0), 0.300f, 0f, 4, true, false);
                P(k, PersonModel.Head, PersonModel.Fixed, new Color(0.15f, 0.35f, 0.18f));
                k.Box(new Vector3(0, 1.660f, 0.200f), new Vector3(0.140f, 0.200f, 0.020f));
                EyePair(1.860f, 0.130f, 0.060f, 0.04f);
                break;
            default:
                P(k, PersonModel.Head, PersonModel.Fixed, new Color(0.98f, 0.94f, 0.95f));
                // Pale column from y 1.55 to 2.05, with two pink ovals at x ±0.14 on the front.
                k.Cyl(new Vector3(0, 1.550f, 0), new Vector3(0, 2.050f, 0), 0.240f, 0.240f, 14, true, true);
                P(k, PersonModel.Head, PersonModel.Fixed, new Color(0.95f, 0.6f, 0.65f));
                k.Sphere(new Vector3(0.140f, 1.750f, 0.220f), new Vector3(0.040f, 0.025f, 0.01f), 6, 3, -1);
                k.Sphere(new Vector3(-0.140f, 1.750f, 0.220f), new Vector3(0.040f, 0.025f, 0.01f), 6, 3, -1);
                EyePair(1.850f, 0.220f, 0.080f, 0.04f);
                break;
        }
    }

    // ── carried/held items ────────────────────────────────────
    private static void Prop(MeshKit k, Carry carry, int pc)
    {
        // One PropColors tint per look, shared by whichever prop uses it.
        Color c = PropColors[pc % PropColors.Length];
        // Equals the wrist x for s = -1, so hand-held props line up with the R hand.
        float px = -0.255f;   // x of the holding hand, in character-local space
        // Carry values with no case add nothing.
        switch (carry)
        {
            case Carry.None: break;
            case Carry.Surfboard:
                // Surfboard rides on the chest bone beside the body at x -0.34, not on the hand
                // bone.
                P(k, PersonModel.Chest, PersonModel.Fixed, new Color(0.96f, 0.96f, 0.94f));
                k.Sphere(new Vector3(-0.34f, 1.02f, 0.080f), new Vector3(0.035f, 0.270f, 1.0f), PersonModel.Back, 6, -1);
                P(k, PersonModel.Chest, PersonModel.Fixed, c);
                // Thin tinted stripe running along the board's outer face.
                k.Sphere(new Vector3(-0.375f, 1.02f, 0.080f), new Vector3(0.004f, 0.060f, 0.85f), 8, 3, -1);
                break;
            case Carry.Rod:
                P(k, PersonModel.PropR, PersonModel.Fixed, new Color(0.12f, 0.12f, 0.12f));
                // Rod runs from the hand up and forward to y 1.95, z 1.5.
                k.Cyl(new Vector3(px, 0.78f, -0.1f), new Vector3(px, 1.95f, 1.5f), 0.014f, 0.004f, 5, false, false);
                P(k, PersonModel.PropR, PersonModel.Fixed, new Color(0.6f, 0.6f, 0.62f));
                // Reel just below and beside the grip.
                k.Sphere(new Vector3(px - 0.03f, 0.86f, 0.03f), new Vector3(0.030f, 0.030f, 0.02f), 6, 3, -1);
                break;
            case Carry.Bag:
                P(k, PersonModel.PropR, PersonModel.Fixed, new Color(0.88f, 0.84f, 0.75f));
                // Bag body below the hand, with a tinted band across its upper part.
                k.Box(new Vector3(px - 0.010f, 0.66f, 0f), new Vector3(0.100f, 0.26f, 0.24f));
                P(k, PersonModel.PropR, PersonModel.Fixed, c);
                k.Box(new Vector3(px - 0.010f, 0.68f, 0f), new Vector3(0.102f, 0.080f, 0.150f));
                // Two beams meeting at y 0.86 above the bag form its handle.
                k.Beam(new Vector3(px, 0.79f, -0.06f), new Vector3(px, 0.86f, 0f), 0.012f);
                k.Beam(new Vector3(px, 0.86f, 0f), new Vector3(px, 0.79f, 0.06f), 0.012f);
                break;
            case Carry.Backpack:
                // Backpack sits on the Back bone with occlusion 0.9.
                P(k, PersonModel.Back, PersonModel.Fixed, c, 0.9f);
                k.Box(new Vector3(0, 1.24f, -0.205f), new Vector3(0.30f, 0.44f, 0.17f));
                k.Box(new Vector3(0, 1.11f, -0.30f), new Vector3(0.24f, 0.16f, 0.05f));
                P(k, PersonModel.Back, PersonModel.Fixed, new Color(0.25f, 0.25f, 0.22f));
                // Rolled mat across the top at y 1.52, then two straps at x ±0.12 toward the
                // chest.
                k.Cyl(new Vector3(-0.17f, 1.52f, -0.2f), new Vector3(0.17f, 1.520f, -0.2f), 0.065f, 0.065f, 8, true, true);
                k.Box(new Vector3(0.12f, 1.3f, -0.1f), new Vector3(0.040f, 0.30f, 0.06f));
                k.Box(new Vector3(-0.12f, 1.3f, -0.1f), new Vector3(0.040f, 0.30f, 0.06f));
                break;
            case Carry.Drink:
                P(k, PersonModel.PropR, PersonModel.Fixed, new Color(0.95f, 0.95f, 0.93f));
                // Cup widens from 0.032 to 0.040 toward the top, with a disc just below the rim.
                k.Cyl(new Vector3(px + 0.005f, 0.79f, 0.04f), new Vector3(px + 0.005f, 0.91f, 0.04f), 0.032f, 0.040f, 8, true, false);
                P(k, PersonModel.PropR, PersonModel.Fixed, new Color(0.9f, 0.75f, 0.2f));
                k.Disc(new Vector3(px + 0.005f, 0.905f, 0.04f), 0.037f, Vector3.Up, 8);
                break;
            case Carry.Food:
                P(k, PersonModel.PropR, PersonModel.Fixed, new Color(0.95f, 0.95f, 0.93f));
                k.Box(new Vector3(px + 0.010f, 0.80f, 0.070f), new Vector3(0.160f, 0.030f, 0.11f));
                P(k, PersonModel.PropR, PersonModel.Fixed, new Color(0.95f, 0.78f, 0.25f));
                // Five sticks stepped 0.020 in x, with odd ones pushed 0.020 further forward.
                for (int i = 0; i < 5; i++) k.Box(new Vector3(px - 0.04f + i * 0.020f, 0.83f, 0.070f + (i % 2) * 0.020f), new Vector3(0.012f, 0.050f, 0.012f));
                P(k, PersonModel.PropR, PersonModel.Fixed, new Color(0.7f, 0.35f, 0.2f));
                k.Cyl(new Vector3(px + 0.04f, 0.83f, 0.030f), new Vector3(px + 0.04f, 0.830f, 0.120f), 0.018f, 0.018f, 6, true, true);
                break;
            case Carry.Towel:
                // Towel hangs over the positive-x (left) shoulder, on the Back bone.
                P(k, PersonModel.Back, PersonModel.Fixed, c);
                k.Box(new Vector3(0.14f, 1.42f, 0), new Vector3(0.16f, 0.05f, 0.27f));
                k.Box(new Vector3(0.15f, 1.25f, 0.120f), new Vector3(0.140f, 0.32f, 0.030f));
                k.Box(new Vector3(0.15f, 1.22f, -0.130f), new Vector3(0.140f, 0.38f, 0.030f));
                break;
            case Carry.Phone:
                P(k, PersonModel.PropR, PersonModel.Fixed, new Color(0.08f, 0.08f, 0.09f));
                k.Box(new Vector3(px + 0.020f, 0.86f, 0.04f), new Vector3(0.012f, 0.140f, 0.072f));
                // Screen uses its own slot with no tint.
                P(k, PersonModel.PropR, PersonModel.Screen);  // the screen
                // Screen is 0.007 further out in x than the phone body, so it sits on its face.
                k.Box(new Vector3(px + 0.027f, 0.86f, 0.040f), new Vector3(0.002f, 0.120f, 0.060f));
                break;
            case Carry.Mop:
                P(k, PersonModel.PropR, PersonModel.Fixed, new Color(0.20f, 0.45f, 0.75f));
                // Handle runs from above the hand down to the floor ahead, ending at z 0.55.
                k.Cyl(new Vector3(px, 1.25f, -0.12f), new Vector3(px + 0.050f, 0.060f, 0.55f), 0.015f, 0.015f, 6, false, false);
                P(k, PersonModel.PropR, PersonModel.Fixed, new Color(0.85f, 0.85f, 0.8f));
                // Mop head lies on the floor at y 0.04.
                k.Box(new Vector3(px + 0.050f, 0.040f, 0.580f), new Vector3(0.320f, 0.07f, 0.100f));
                break;
            case Carry.Toolbox:
                P(k, PersonModel.PropR, PersonModel.Fixed, new Color(0.8f, 0.12f, 0.1f));
                k.Box(new Vector3(px - 0.015f, 0.60f, 0f), new Vector3(0.130f, 0.16f, 0.38f));
                P(k, PersonModel.PropR, PersonModel.Fixed, new Color(0.15f, 0.15f, 0.15f));
                k.Box(new Vector3(px - 0.015f, 0.710f, 0f), new Vector3(0.030f, 0.050f, 0.20f));
                break;
            case Carry.Torch:
                P(k, PersonModel.PropR, PersonModel.Fixed, new Color(0.1f, 0.1f, 0.1f));
                k.Cyl(new Vector3(px + 0.010f, 0.84f, -0.040f), new Vector3(px + 0.010f, 0.85f, 0.150f), 0.020f, 0.026f, 8, true, false);
                // Lens uses the Glow slot with no tint.
                P(k, PersonModel.PropR, PersonModel.Glow);
                // Disc faces Vector3.Back, which in Godot is +z, the way the face points.
                k.Disc(new Vector3(px + 0.010f, 0.85f, 0.152f), 0.024f, Vector3.Back, 8);
                break;
            case Carry.Poles:
                P(k, PersonModel.PropR, PersonModel.Fixed, new Color(0.7f, 0.7f, 0.72f));
                // Pole runs from the hand down to y 0 and forward to z 0.24, with a dark grip at
                // the top.
                k.Cyl(new Vector3(px, 0.92f, 0.02f), new Vector3(px, 0.00f, 0.24f), 0.010f, 0.008f, 5, false, false);
                P(k, PersonModel.PropR, PersonModel.Fixed, Dark);
                k.Cyl(new Vector3(px, 0.86f, 0.030f), new Vector3(px, 0.94f, 0.010f), 0.018f, 0.018f, 6, true, true);
                break;
            case Carry.Binoculars:
                P(k, PersonModel.PropR, PersonModel.Fixed, new Color(0.12f, 0.13f, 0.12f));
                // Two barrels along z, 0.06 apart in x.
                k.Cyl(new Vector3(px + 0.03f, 0.84f, 0f), new Vector3(px + 0.030f, 0.84f, 0.120f), 0.026f, 0.026f, 8, true, true);
                k.Cyl(new Vector3(px + 0.090f, 0.84f, 0f), new Vector3(px + 0.09f, 0.84f, 0.120f), 0.026f, 0.026f, 8, true, true);
                break;
            case Carry.IceCream:
                P(k, PersonModel.PropR, PersonModel.Fixed, new Color(0.82f, 0.6f, 0.3f));
                // Cone grows from 0.005 at the bottom to 0.038 under the scoop.
                k.Cyl(new Vector3(px + 0.010f, 0.76f, 0.05f), new Vector3(px + 0.010f, 0.90f, 0.05f), 0.005f, 0.038f, 8, false, true);
                // Scoop colour comes from its own four-colour list at pc % 4, not PropColors; pc 5
                // picks the second entry.
                P(k, PersonModel.PropR, PersonModel.Fixed, new[] { new Color(0.98f, 0.7f, 0.75f), new Color(0.6f, 0.9f, 0.7f), new Color(0.98f, 0.95f, 0.85f), new Color(0.5f, 0.3f, 0.18f) }[pc % 4]);
                k.Sphere(new Vector3(px + 0.010f, 0.925f, 0.050f), new Vector3(0.042f, 0.038f, 0.042f), 8, 5, -1);
                break;
            case Carry.Racket:
                P(k, PersonModel.PropR, PersonModel.Fixed, new Color(0.15f, 0.15f, 0.15f));
                k.Cyl(new Vector3(px, 0.82f, 0.02f), new Vector3(px, 0.62f, 0.12f), 0.016f, 0.016f, 6, true, true);
                P(k, PersonModel.PropR, PersonModel.Fixed, c);
                // Racket head is a ring around the x axis at y 0.47, z 0.20, below and ahead of
                // the hand.
                k.Torus(new Vector3(px, 0.47f, 0.20f), new Vector3(1, 0, 0), 0.150f, 0.014f, PersonModel.FootL, 4);
                P(k, PersonModel.PropR, PersonModel.Fixed, new Color(0.92f, 0.92f, 0.88f));
                // Two string discs on the same centre with opposite x normals.
                k.Disc(new Vector3(px, 0.47f, 0.20f), 0.140f, new Vector3(1, 0, 0), PersonModel.Back);
                k.Disc(new Vector3(px, 0.47f, 0.20f), 0.140f, new Vector3(-1, 0, 0), PersonModel.Back);
                break;
            case Carry.Putter:
                P(k, PersonModel.PropR, PersonModel.Fixed, new Color(0.75f, 0.75f, 0.78f));
                // Shaft slants from the hand down to y 0.05, z 0.30, ending in a dark flat head.
                k.Cyl(new Vector3(px + 0.010f, 0.84f, 0.03f), new Vector3(px + 0.080f, 0.05f, 0.30f), 0.010f, 0.010f, 5, false, false);
                P(k, PersonModel.PropR, PersonModel.Fixed, Dark);
                k.Box(new Vector3(px + 0.080f, 0.035f, 0.32f), new Vector3(0.120f, 0.05f, 0.040f));
                break;
        }
    }

    // ── equipment around where you stand / sit ────────────────
    private static void GroundProp(MeshKit k, int ground, int pc)
    {
        // Ground 1 lays six stripes along z; values other than 1 and 2 add nothing.
        if (ground == 1)   // striped towel laid at your feet
        {
            // The second tint is two places on in PropColors, so for pc 5 c is entry 5 and d is
            // entry 1.
            Color c = PropColors[pc % PropColors.Length], d = PropColors[(pc + 2) % PropColors.Length];
            for (int i = 0; i < 6; i++)
            {
                // Stripes run c, d, c, white, c, d: even i takes c, i = 3 is the only odd index
                // divisible by 3 and gets white, and i = 1 and 5 take d.
                P(k, PersonModel.Ground, PersonModel.Fixed, i % 2 == 0 ? c : (i % 3 == 0 ? new Color(0.95f, 0.95f, 0.92f) : d));
                // Each stripe is 0.31 deep; centres run from z -0.695 to 0.855, so the towel spans
                // z -0.85 to 1.01.
                k.Box(new Vector3(0f, 0.012f, -0.85f + i * 0.31f + 0.155f), new Vector3(0.8f, 0.020f, 0.31f));
            }
        }
        else if (ground == 2)  // surfboard laid down
        {
            P(k, PersonModel.Ground, PersonModel.Fixed, new Color(0.96f, 0.96f, 0.93f));
            // Board lies flat, centred at y -0.26.
            k.Sphere(new Vector3(0f, -0.26f, 0.05f), new Vector3(0.28f, 0.035f, 1f), PersonModel.Back, 5, -1);
            P(k, PersonModel.Ground, PersonModel.Fixed, PropColors[pc % PropColors.Length]);
            // Tinted stripe along the board, 0.025 higher than its centre.
            k.Sphere(new Vector3(0f, -0.235f, 0.05f), new Vector3(0.06f, 0.012f, 0.85f), 8, 3, -1);
        }
    }
}
