/*
 * Five builders model leisure attractions by adding static geometry to the MeshKit they are given
 * and filling a StructModel with sign boards, light spots, a height and, for the two rides, a
 * rotating part. Each call to Set fixes the material and colour for every shape after it, so a Set
 * must come before the shapes it paints. Push and Pop bracket a local frame, and each Push here is
 * closed by a matching Pop. The rotating geometry is built in a separate MeshKit around its own
 * origin, committed, and stored in m.Spin with a pivot, axis and speed.
 */
using Godot;
using System;
using CampingManager.Core;

namespace CampingManager.View;

public static partial class StructureModels
{
    // trampoline park: four padded mats, a net fence on steel posts, a bench with shoes
    static void Trampolines(MeshKit k, StructModel m)
    {
        // One colour per mat, indexed by the same i as pads, so pads cannot have more entries than
        // the four colours here.
        Color[] pc = { new(0.1f,0.45f,0.85f), new(0.9f,0.3f,0.15f), new(0.2f,0.65f,0.3f), new(0.95f,0.75f,0.1f) };
        // Each tuple is (centre x, centre z, width, depth) of one mat.
        var pads = new[] { (-2.6f,-2.0f,2.3f,2.7f),(0.15f,-2.2f,2.3f,2.3f),(2.7f,-1.85f,2.1f,2.7f),(0f,1.2f,2.8f,1.9f) };
        for (int i = 0; i < pads.Length; i++)
        {
            var (x, z, w, d) = pads[i];
            // The frame is 0.28 tall and centred at 0.14, so it stands on the ground with its top
            // at 0.28.
            k.Set(Mat.Plastic, pc[i]); k.Box(new Vector3(x, 0.14f, z), new Vector3(w, 0.28f, d));
            // The rubber bed is 0.55 narrower and shorter than its frame, about 0.275 on each
            // side, and spans y 0.28 to 0.29. For example, the first 2.3 by 2.7 mat gets a 1.75 by
            // 2.15 bed.
            k.Set(Mat.Rubber, new Color(0.08f, 0.08f, 0.09f)); k.Box(new Vector3(x, 0.285f, z), new Vector3(w - 0.55f, 0.01f, d - 0.55f));
            // Two thin crossing strips between y 0.290 and 0.294 sit just above the bed and form a
            // cross mark at each mat's centre.
            k.Set(Mat.Paint, White); k.Box(new Vector3(x, 0.292f, z), new Vector3(0.5f, 0.004f, 0.06f)); k.Box(new Vector3(x, 0.292f, z), new Vector3(0.06f, 0.004f, 0.5f));
        }
        k.Set(Mat.Metal, Steel);
        // The posts run in order up the left side, across the back and down the right. The nets
        // join neighbouring entries, so this order sets where the panels go.
        var posts = new[] { (-4.2f,1f),(-4.2f,-1.7f),(-4.2f,-4.2f),(-1.4f,-4.2f),(1.4f,-4.2f),(4.2f,-4.2f),(4.2f,-1.7f),(4.2f,1f) };
        foreach (var (x, z) in posts) k.Cyl(new Vector3(x, 0, z), new Vector3(x, 2.6f, z), 0.04f, 0.04f, 6);
        k.Set(Mat.Glass, new Color(0.75f, 0.85f, 0.8f));
        // Stopping at Length - 1 joins each post to the next one. Eight posts give seven panels,
        // and no panel closes the last post to the first, so the +z front stays open.
        for (int i = 0; i < posts.Length - 1; i++)
        {
            // Each panel starts 0.3 above the ground and rises 2.2, so its top at 2.5 is below the
            // 2.6 post tops.
            var p = new Vector3(posts[i].Item1, 0.3f, posts[i].Item2);
            var q = new Vector3(posts[i + 1].Item1, 0.3f, posts[i + 1].Item2);
            k.Quad2(p, q, q + Vector3.Up * 2.2f, p + Vector3.Up * 2.2f);
        }
        k.Set(Mat.Wood, MidWood); k.BoxMinMax(new Vector3(-3.4f, 0f, 3.2f), new Vector3(-1.9f, 0.4f, 3.6f));
        Color[] jc = { new(0.85f, 0.2f, 0.2f), new(0.2f, 0.4f, 0.8f), new(0.95f, 0.85f, 0.3f) };
        // The five shoes cycle through the three colours by i % 3 (red, blue, yellow, red, blue).
        // They are spaced 0.3 apart from x -3.2 to -2.0, on the bench that spans x -3.4 to -1.9,
        // and rest on its 0.4 top.
        for (int i = 0; i < 5; i++) { k.Set(Mat.Plastic, jc[i % 3]); k.Box(new Vector3(-3.2f + i * 0.3f, 0.45f, 3.4f), new Vector3(0.1f, 0.08f, 0.26f)); }
        PostSign(k, m, new Vector3(3.3f, 0, 3f), -0.3f, 1.3f, 0.75f, 1.7f, new Color(0.1f, 0.4f, 0.75f), Loc.N("SOCKS ONLY\n(clean ones)\nNo backflips after lunch"), 0.0021f, White);
        // The name board sits just inside the back fence line at z -4.2, near the post tops.
        Board(k, m, new Vector3(0, 2.3f, -4.15f), 0, 3.2f, 0.45f, new Color(0.9f, 0.3f, 0.15f), "{name}", 0.0034f, White, false);
        // 2.8 is above the 2.6 fence posts.
        m.Height = 2.8f;
    }

    // the wonky Ferris wheel (big: A-frame, 12 gondolas, ticket booth)
    static void WonkyWheel(MeshKit k, StructModel m, Rng r)
    {
        // The concrete slab's top is at 0.3, and the railing, legs and booth all start from that
        // height.
        k.Set(Mat.Plaster, Concrete); k.BoxMinMax(new Vector3(-5.2f, 0, -2.4f), new Vector3(5.2f, 0.3f, 2.4f));
        k.Set(Mat.Metal, new Color(0.95f, 0.8f, 0.1f));
        // With a 1.2 step from -3.6, the 3.61 bound leaves slack so accumulated float error still
        // lets the 3.6 post in. The posts are at ±1.2, ±2.4 and ±3.6, and the post near x 0 is
        // skipped to leave a gap in the front railing.
        for (float x = -3.6f; x <= 3.61f; x += 1.2f)
        {
            if (Mathf.Abs(x) < 1f) continue;
            k.Box(new Vector3(x, 0.8f, 2.3f), new Vector3(0.05f, 1f, 0.05f));
        }
        // Each rail is 2.5 long and centred at ±2.4, so it spans 1.15 to 3.65 over its three posts
        // and stops at the gap. At height 1.3 it caps the posts, which span y 0.3 to 1.3.
        k.Box(new Vector3(-2.4f, 1.3f, 2.3f), new Vector3(2.5f, 0.05f, 0.05f));
        k.Box(new Vector3(2.4f, 1.3f, 2.3f), new Vector3(2.5f, 0.05f, 0.05f));
        k.Set(Mat.Paint, new Color(0.85f, 0.2f, 0.2f));
        // For each side, z = ±1.35, two legs rise from feet at x ±3.6 to the axle point (0, 8.3).
        // They lean inwards to z ±1.01, making an A-frame. A brace at y 4.0 joins the two legs.
        foreach (float z in new[] { -1.35f, 1.35f })
        {
            k.Beam(new Vector3(-3.6f, 0.3f, z), new Vector3(0, 8.3f, z * 0.75f), 0.28f);
            k.Beam(new Vector3(3.6f, 0.3f, z), new Vector3(0, 8.3f, z * 0.75f), 0.28f);
            k.Beam(new Vector3(-1.9f, 4.0f, z * 0.88f), new Vector3(1.9f, 4.0f, z * 0.88f), 0.16f);
        }
        k.Set(Mat.Wood, MidWood); k.Box(new Vector3(3.6f, 0.36f, -1.35f), new Vector3(0.7f, 0.12f, 0.7f)); k.Box(new Vector3(3.6f, 0.46f, -1.35f), new Vector3(0.5f, 0.1f, 0.5f));
        // The axle is at y 8.3, which is the height of the leg tops and of SpinPivot.
        k.Set(Mat.Metal, Anthracite); k.Cyl(new Vector3(0, 8.3f, -1.2f), new Vector3(0, 8.3f, 1.2f), 0.24f, 0.24f, 10);
        { var gp = new Vector3(4.2f, 0.3f, 1.3f);
          // The booth is 1.4 square and 2.1 tall. Its dark window sits at z 0.71, just in front of
          // the 0.7 wall face.
          k.Set(Mat.Paint, new Color(0.95f, 0.9f, 0.75f)); k.BoxMinMax(gp + new Vector3(-0.7f, 0, -0.7f), gp + new Vector3(0.7f, 2.1f, 0.7f));
          k.Set(Mat.Matte, new Color(0.15f, 0.12f, 0.1f)); k.Box(gp + new Vector3(0, 1.4f, 0.71f), new Vector3(0.8f, 0.6f, 0.02f));
          k.Set(Mat.Canvas, new Color(0.85f, 0.2f, 0.2f)); k.Cyl(gp + new Vector3(0, 2.1f, 0), gp + new Vector3(0, 2.8f, 0), 1.1f, 0.05f, 8, false, true);
          Board(k, m, gp + new Vector3(0, 0.75f, 0.72f), 0, 1.2f, 0.4f, new Color(0.85f, 0.2f, 0.2f), Loc.N("TICKETS\nno refunds at the top"), 0.0014f, White, false);
          // The name board hangs at brace height on the front side of the frame.
          Board(k, m, new Vector3(0, 4.0f, 1.3f), 0, 3.4f, 0.55f, new Color(0.12f, 0.14f, 0.3f), "{name}", 0.0042f, new Color(1f, 0.9f, 0.5f), true);
        }
        m.Lights.Add(new LightSpot { Pos = new Vector3(0, 8.3f, 2.5f), Color = new Color(1f, 0.85f, 0.6f), Range = 16, Energy = 2f });
        m.Lights.Add(new LightSpot { Pos = new Vector3(0, 2.4f, 2.8f), Color = new Color(1f, 0.8f, 0.6f), Range = 8, Energy = 1.2f });
        // The wheel is modelled around the origin as its hub. SpinPivot later places that origin
        // at the axle top.
        var wheel = new MeshKit();
        wheel.Set(Mat.Paint, White);
        // Each of the two rims, at z ±0.75, gets an outer ring of radius 6.5 and an inner ring of
        // radius 3.575, which is 0.55 of 6.5.
        foreach (float z in new[] { -0.75f, 0.75f })
        {
            wheel.Torus(new Vector3(0, 0, z), Vector3.Back, 6.5f, 0.09f, 48, 6);
            wheel.Torus(new Vector3(0, 0, z), Vector3.Back, 3.575f, 0.05f, 32, 5);
            // Twelve spokes per rim run from z ±0.45 near the hub out to the rim at 30° steps, so
            // the spokes slant outwards to the rims.
            for (int i = 0; i < 12; i++)
            {
                // 6.2831855 is 2π as a float.
                float a = i / 12f * 6.2831855f;
                wheel.Cyl(new Vector3(0, 0, z * 0.6f), new Vector3(Mathf.Cos(a) * 6.5f, Mathf.Sin(a) * 6.5f, z), 0.05f, 0.04f, 5, false, false);
            }
        }
        wheel.Set(Mat.Paint, new Color(0.95f, 0.8f, 0.1f));
        // The hub spans z ±0.95, past both rims at ±0.75.
        wheel.Cyl(new Vector3(0, 0, -0.95f), new Vector3(0, 0, 0.95f), 0.55f, 0.55f, 14);
        for (int i = 0; i < 12; i++)
        {
            // Gondolas sit at half-steps, (i + 0.5) × 30° (15°, 45°, and so on), between the spoke
            // ends.
            float a = (i + 0.5f) / 12f * 6.2831855f;
            var p = new Vector3(Mathf.Cos(a) * 6.5f, Mathf.Sin(a) * 6.5f, 0);
            wheel.Set(Mat.Metal, Steel);
            // This bar links the two rims at the gondola's position.
            wheel.Cyl(p + new Vector3(0, 0, -0.75f), p + new Vector3(0, 0, 0.75f), 0.05f, 0.05f, 5);
            // i & 3 equals i % 4 for non-negative i, so four colours repeat around the wheel.
            wheel.Set(Mat.Paint, Bright[i & 3]); wheel.Sphere(p, new Vector3(0.62f, 0.62f, 0.55f), 12, 8);
            // The window band reaches z ±0.56, just past the shell's 0.55 depth, so it shows on
            // both faces.
            wheel.Set(Mat.Window, new Color(0.6f, 0.66f, 0.7f)); wheel.Cyl(p + new Vector3(0, 0, -0.56f), p + new Vector3(0, 0, 0.56f), 0.4f, 0.4f, 12);
            // Moving back 0.26 rad from the gondola angle lands almost on a spoke end: 15° is
            // 0.2618 rad. The bulb then sits in front of the rim at z 0.8.
            wheel.Set(Mat.Light, new Color(1f, 0.9f, 0.6f, 0.9f)); wheel.Sphere(new Vector3(Mathf.Cos(a - 0.26f) * 6.5f, Mathf.Sin(a - 0.26f) * 6.5f, 0.8f), new Vector3(0.08f, 0.08f, 0.08f), 6, 4);
        }
        m.Spin = wheel.Commit(null, null);
        m.SpinPivot = new Vector3(0, 8.3f, 0);
        // A yaw of 0.07 rad about Up, combined with a -0.035 rad tilt about Right, leans the
        // wheel's plane off the frame.
        m.SpinBasis = new Basis(Vector3.Up, 0.07f) * new Basis(Vector3.Right, -0.035f);
        // The Back axis is the z axis that the rims were built around.
        m.SpinAxis = Vector3.Back; m.SpinSpeed = 0.22f;
        // The axle at 8.3, plus the 6.5 rim radius, plus the 0.62 gondola radius gives about 15.4,
        // rounded up to 16.
        m.Height = 16;
    }

    // carousel: centre pole under a pointed canvas roof, 10 animal seats (dog, chick, rabbit,
    // horse) on poles, bulbs along the fringe of the roof
    static void CarouselAnimal(MeshKit s, int kind, Color col)
    {
        // C#'s % keeps the sign of kind, so a negative kind falls to the default (horse). The
        // carousel's seats 0–9 give dog, chick, rabbit, horse, repeated in that order. Shapes are
        // local, with the head towards +z and the origin at the body.
        switch (kind % 4)
        {
            case 0: // dog: body, neck, head, four legs
                // Only the dog and the rabbit use col. The chick and the horse keep fixed colours.
                s.Set(Mat.Paint, col); s.Sphere(new Vector3(0, 0, 0), new Vector3(0.2f, 0.2f, 0.45f));
                s.Cyl(new Vector3(0, 0.08f, 0.32f), new Vector3(0, 0.45f, 0.5f), 0.1f, 0.07f, 6);
                s.Sphere(new Vector3(0, 0.48f, 0.6f), new Vector3(0.08f, 0.09f, 0.17f), 8, 5);
                foreach (var (x, z) in new[] { (-0.1f, 0.28f), (0.1f, 0.28f), (-0.1f, -0.28f), (0.1f, -0.28f) })
                    s.Cyl(new Vector3(x, -0.1f, z), new Vector3(x, -0.5f, z + (z > 0 ? 0.12f : -0.1f)), 0.045f, 0.03f, 5);
                s.Set(Mat.Paint, col.Darkened(0.5f)); s.Cyl(new Vector3(0, 0.05f, -0.42f), new Vector3(0.0f, -0.25f, -0.6f), 0.05f, 0.02f, 5); // tail
                s.Set(Mat.Paint, new Color(0.85f, 0.15f, 0.15f)); s.Box(new Vector3(0, 0.2f, -0.02f), new Vector3(0.3f, 0.05f, 0.3f)); // saddle
                break;
            case 1: // chick: yellow body and head, tail, beak
                s.Set(Mat.Paint, new Color(0.98f, 0.85f, 0.15f)); s.Sphere(new Vector3(0, -0.05f, 0), new Vector3(0.24f, 0.2f, 0.38f));
                s.Sphere(new Vector3(0, 0.28f, 0.26f), new Vector3(0.14f, 0.14f, 0.14f), 8, 5);
                s.Cyl(new Vector3(0, 0f, -0.3f), new Vector3(0, 0.15f, -0.48f), 0.1f, 0.02f, 5);
                s.Set(Mat.Paint, new Color(0.95f, 0.5f, 0.1f)); s.Sphere(new Vector3(0, 0.25f, 0.42f), new Vector3(0.07f, 0.03f, 0.09f), 6, 4);
                break;
            case 2: // rabbit: low body, ears, a ring and ball in the seat colour
                s.Set(Mat.Paint, new Color(0.75f, 0.7f, 0.5f)); s.Sphere(new Vector3(0, -0.2f, 0.1f), new Vector3(0.14f, 0.1f, 0.5f), 8, 5);
                s.Cyl(new Vector3(-0.05f, -0.1f, 0.5f), new Vector3(-0.08f, 0.15f, 0.6f), 0.02f, 0.02f, 4);
                s.Cyl(new Vector3(0.05f, -0.1f, 0.5f), new Vector3(0.08f, 0.15f, 0.6f), 0.02f, 0.02f, 4); // ears
                s.Set(Mat.Paint, col); s.Torus(new Vector3(0, 0.08f, -0.08f), Vector3.Right, 0.2f, 0.12f, 12, 6); s.Sphere(new Vector3(0, 0.08f, -0.08f), new Vector3(0.13f, 0.13f, 0.13f), 8, 5);
                break;
            default: // horse: cream body and head, four legs, ears
                s.Set(Mat.Paint, new Color(0.9f, 0.88f, 0.82f)); s.Sphere(new Vector3(0, 0, 0), new Vector3(0.18f, 0.18f, 0.38f));
                s.Sphere(new Vector3(0, 0.26f, 0.4f), new Vector3(0.09f, 0.11f, 0.15f), 8, 5);
                foreach (var (x, z) in new[] { (-0.1f, 0.24f), (0.1f, 0.24f), (-0.1f, -0.24f), (0.1f, -0.24f) })
                    s.Cyl(new Vector3(x, -0.1f, z), new Vector3(x, -0.48f, z), 0.04f, 0.03f, 5);
                s.Set(Mat.Paint, new Color(0.35f, 0.3f, 0.25f)); s.Cyl(new Vector3(-0.05f, 0.35f, 0.36f), new Vector3(-0.1f, 0.52f, 0.24f), 0.025f, 0.008f, 4); s.Cyl(new Vector3(0.05f, 0.35f, 0.36f), new Vector3(0.1f, 0.52f, 0.24f), 0.025f, 0.008f, 4);
                s.Cyl(new Vector3(0, 0.16f, 0.5f), new Vector3(0, 0.02f, 0.5f), 0.03f, 0.008f, 4);
                break;
        }
    }

    static void Carousel(MeshKit k, StructModel m)
    {
        Color red = new(0.82f, 0.16f, 0.18f), cream = new(0.97f, 0.93f, 0.8f), gold = new(0.92f, 0.75f, 0.25f);
        // The deck tapers from radius 3.9 to 3.8, with its top at 0.3.
        k.Set(Mat.Paint, red); k.Cyl(new Vector3(0, 0, 0), new Vector3(0, 0.3f, 0), 3.9f, 3.8f, 28);            // platform deck
        k.Set(Mat.Paint, gold); k.Torus(new Vector3(0, 0.3f, 0), Vector3.Up, 3.8f, 0.05f, 28, 4);             // deck trim
        k.Set(Mat.Paint, cream); k.Cyl(new Vector3(0, 0.3f, 0), new Vector3(0, 4.0f, 0), 0.6f, 0.5f, 12);        // center pole
        for (int i = 0; i < 6; i++)                                                                    // mirror panels around the pole
        {
            float a = i / 6f * 6.2831855f;
            k.Set(Mat.Chrome, new Color(0.85f, 0.85f, 0.9f));
            // Sin for x and Cos for z make angle 0 point to +z. This matches the yaw passed to
            // BoxYaw, so each panel faces outwards from the pole.
            k.BoxYaw(new Vector3(Mathf.Sin(a) * 0.58f, 2.0f, Mathf.Cos(a) * 0.58f), new Vector3(0.4f, 1.6f, 0.02f), a);
        }
        // The name board stands outside the 3.9 deck radius, on the two 0.9-tall posts at x ±0.8.
        Board(k, m, new Vector3(0, 0.95f, 4.3f), 0, 1.8f, 0.36f, red, "{name}", 0.002f, cream);
        k.Set(Mat.Wood, DarkWood);
        foreach (float x in new[] { -0.8f, 0.8f }) k.Box(new Vector3(x, 0.45f, 4.3f), new Vector3(0.07f, 0.9f, 0.07f));
        m.Lights.Add(new LightSpot { Pos = new Vector3(0, 2.6f, 2.6f), Color = new Color(1f, 0.85f, 0.6f), Range = 9, Energy = 1.6f });
        m.Lights.Add(new LightSpot { Pos = new Vector3(0, 2.6f, -2.6f), Color = new Color(1f, 0.85f, 0.6f), Range = 9, Energy = 1.2f });
        // Everything in canopy turns with the ride: the rim ring, roof, fringe, bulbs, poles and
        // animals. The deck, pole and mirrors stay in k and do not turn.
        var canopy = new MeshKit();
        canopy.Set(Mat.Wood, MidWood); canopy.Cyl(new Vector3(0, 0.3f, 0), new Vector3(0, 0.38f, 0), 3.6f, 3.6f, 28); // rim ring
        // Sixteen roof segments each join two eave points at radius 4, height 3.7, to the tip at
        // 5.3.
        for (int i = 0; i < 16; i++)
        {
            float a0 = i / 16f * 6.2831855f, a1 = (i + 1) / 16f * 6.2831855f;
            var p0 = new Vector3(Mathf.Sin(a0) * 4f, 3.7f, Mathf.Cos(a0) * 4f);
            var p1 = new Vector3(Mathf.Sin(a1) * 4f, 3.7f, Mathf.Cos(a1) * 4f);
            var tip = new Vector3(0, 5.3f, 0);
            var mid = (p0 + p1) * 0.5f;
            canopy.Set(Mat.Canvas, (i % 2 == 0) ? red : cream);
            // The same triangle is added twice with opposite fourth vectors, outward-up and
            // inward-down, so the roof has both an outside and an underside.
            canopy.TriO(p0, p1, tip, new Vector3(mid.X, 2.0f, mid.Z));                                     // outer face
            canopy.TriO(p0, p1, tip, new Vector3(-mid.X, -2f, -mid.Z));                                        // inner face
            // The fringe takes the opposite stripe colour from the roof panel above it.
            canopy.Set(Mat.Canvas, (i % 2 == 0) ? cream : red);
            canopy.Quad2(p0, p1, p1 - Vector3.Up * 0.4f, p0 - Vector3.Up * 0.4f);                                  // fringe
            // One bulb per segment hangs 0.45 below its eave, just under the 0.4 fringe, giving 16
            // bulbs.
            canopy.Set(Mat.Light, new Color(1f, 0.9f, 0.6f, 0.9f)); canopy.Sphere(p0 - Vector3.Up * 0.45f, new Vector3(0.07f, 0.07f, 0.07f), 6, 4);
        }
        canopy.Set(Mat.Paint, gold); canopy.Sphere(new Vector3(0, 5.5f, 0), new Vector3(0.25f, 0.25f, 0.25f), 10, 6);
        canopy.Cyl(new Vector3(0, 5.7000003f, 0), new Vector3(0, 6.3f, 0), 0.03f, 0.01f, 5);
        Color[] furs = { new Color(0.95f, 0.95f, 0.92f), new Color(0.35f, 0.25f, 0.2f), new Color(0.3f, 0.5f, 0.8f), new Color(0.9f, 0.55f, 0.65f), new Color(0.25f, 0.6f, 0.45f) };
        for (int i = 0; i < 10; i++)                                                                   // seats on poles under the brim
        {
            // Even seats ride on the outer circle at radius 2.9 and odd seats on the inner one at
            // 1.9.
            float a = i / 10f * 6.2831855f; float rr = (i % 2 == 0) ? 2.9f : 1.9f;
            var pos = new Vector3(Mathf.Sin(a) * rr, 0, Mathf.Cos(a) * rr);
            canopy.Set(Mat.Paint, gold);
            // The pole top follows the roof slope, 3.7 + 1.6 × (1 − r/4). That is 4.14 at r = 2.9
            // and 4.54 at r = 1.9, so each pole ends at the canvas.
            canopy.Cyl(pos + Vector3.Up * 0.38f, pos + Vector3.Up * (3.7f + 1.6000001f * (1f - rr / 4f)), 0.03f, 0.03f, 6); // hanging pole
            // Yawing by a + π/2 turns local +z to (cos a, 0, −sin a), tangent to the circle, so
            // each animal faces along its path. Seat heights cycle 1.15, 1.43 and 1.71 by i % 3.
            canopy.Push(new Transform3D(new Basis(Vector3.Up, a + Mathf.Pi * 0.5f), pos + Vector3.Up * (1.15f + (i % 3) * 0.28f)));
            // Fur cycles over five colours while kinds cycle over four, so the same animal appears
            // in different colours.
            CarouselAnimal(canopy, i, furs[i % furs.Length]);
            canopy.Pop();
        }
        m.Spin = canopy.Commit(); m.SpinPivot = Vector3.Zero; m.SpinAxis = Vector3.Up; m.SpinSpeed = 0.55f;
        // 6.4 is just above the finial top at 6.3.
        m.Height = 6.4f;
    }

    // The Hedge Maze: hedge walls, a bench in the centre, a gnome in a corner, a flag and an entrance gate
    static void HedgeMaze(MeshKit k, StructModel m, Rng r)
    {
        Color leaf = new(0.25f, 0.42f, 0.2f);
        // Wall turns a segment into an axis-aligned hedge box, padded 0.38 on all sides and 2.0
        // tall, and accepts its ends in either order. For example, (-5.75, -5.75) to (5.75, -5.75)
        // becomes x -6.13 to 6.13 and z -6.13 to -5.37.
        void Wall(float ax, float az, float bx, float bz)
        { var mn = new Vector3(Mathf.Min(ax, bx) - 0.38f, 0, Mathf.Min(az, bz) - 0.38f); var mx = new Vector3(Mathf.Max(ax, bx) + 0.38f, 2.0f, Mathf.Max(az, bz) + 0.38f); LeafBox(k, r, mn, mx, Shade(leaf, r, 0.1f), 4.5f); }
        Wall(-5.75f, -5.75f, 5.75f, -5.75f); Wall(-5.75f, -5.75f, -5.75f, 5.75f); Wall(5.75f, -5.75f, 5.75f, 5.75f);
        // The front wall is split at x ±1.2, leaving the entrance between the gate posts at ±1.15.
        Wall(-5.75f, 5.75f, -1.2f, 5.75f); Wall(1.2f, 5.75f, 5.75f, 5.75f);
        // The middle ring at ±3.4 and the inner ring at ±1.1 leave gaps between them, so a path
        // can wind towards the centre bay.
        Wall(-3.4f, 3.4f, 3.4f, 3.4f); Wall(-3.4f, 1.0f, -3.4f, 3.4f); Wall(3.4f, -3.4f, 3.4f, 1.2f); Wall(-3.4f, -3.4f, 1.0f, -3.4f);
        Wall(-1.1f, -1.1f, 1.1f, -1.1f); Wall(-1.1f, -1.1f, -1.1f, 1.1f); Wall(1.1f, 0.2f, 1.1f, 1.1f);
        Wall(-5.0f, -1.2f, -3.4f, -1.2f); Wall(1.1f, 1.1f, 2.2f, 1.1f);
        // The gravel runs to z 6, past the outer wall at 5.75, and out under the gate.
        k.Set(Mat.Gravel, new Color(0.72f, 0.66f, 0.55f)); k.BoxMinMax(new Vector3(-5.75f, 0, -5.75f), new Vector3(5.75f, 0.03f, 6f));
        Bench(k, new Vector3(0.1f, 0.03f, 0.35f), Mathf.Pi, 1.3f);                                // bench in the centre bay: sit and reconsider
        // The gnome is scaled 1.4 and placed in the far corner, between the outer wall and the
        // middle ring.
        k.Push(new Transform3D(Basis.Identity.Scaled(Vector3.One * 1.4f), new Vector3(-4.6f, 0.03f, -4.6f)));
        Gnome(k, 1);
        k.Pop();
        // At 5.0, the flagpole rises well above the 2.0 hedges.
        k.Set(Mat.Metal, White); k.Cyl(new Vector3(0, 0, -0.4f), new Vector3(0, 5.0f, -0.4f), 0.04f, 0.03f, 6);
        // The flag narrows from 0.65 tall at the pole to 0.35 at its free end, 1.0 away.
        k.Set(Mat.Canvas, new Color(0.9f, 0.25f, 0.2f)); k.Quad2(new Vector3(0, 5.0f, -0.4f), new Vector3(0, 4.35f, -0.4f), new Vector3(1.0f, 4.5f, -0.4f), new Vector3(1.0f, 4.85f, -0.4f));
        k.Set(Mat.Wood, DarkWood);
        // The gate posts are 2.8 tall. The lintel at 2.85 sits on them, and the name board at 3.25
        // sits above the lintel.
        foreach (float x in new[] { -1.15f, 1.15f }) k.Box(new Vector3(x, 1.4f, 6.0f), new Vector3(0.16f, 2.8f, 0.16f));
        k.Box(new Vector3(0, 2.85f, 6.0f), new Vector3(2.7f, 0.16f, 0.2f));
        Board(k, m, new Vector3(0, 3.25f, 6.0f), 0, 2.5f, 0.5f, new Color(0.2f, 0.35f, 0.2f), "{name}", 0.0028f, White);
        PostSign(k, m, new Vector3(2.4f, 0, 6.55f), -0.3f, 1.1f, 0.6f, 1.5f, new Color(0.95f, 0.9f, 0.75f), Loc.N("WAY IN\nWay out: also here.\nGood luck."), 0.0019f, new Color(0.15f, 0.15f, 0.15f));
        m.Height = 3.6f;
    }
    // The Observatory: a round tower with a dome, a dark slit and a white telescope poking out
    static void Observatory(MeshKit k, StructModel m)
    {
        // The whole tower is centred at z -0.3.
        k.Set(Mat.Plaster, Concrete); k.Cyl(new Vector3(0, 0, -0.3f), new Vector3(0, 0.15f, -0.3f), 2.65f, 2.65f, 24);      // plinth
        k.Set(Mat.Plaster, White); k.Cyl(new Vector3(0, 0.15f, -0.3f), new Vector3(0, 2.5f, -0.3f), 2.45f, 2.45f, 24);       // drum
        k.Set(Mat.Metal, Steel); k.Torus(new Vector3(0, 2.50f, -0.3f), Vector3.Up, 2.48f, 0.08f, 24, 5);              // girdle rim where the dome meets the drum
        k.Set(Mat.Paint, new Color(0.9f, 0.91f, 0.93f));                                                               // dome cap
        k.Sphere(new Vector3(0, 2.5f, -0.3f), new Vector3(2.45f, 2.3f, 2.45f), 24, 8, 0f, 1f);
        // The origin moves to the dome centre and turns 0.5 rad. The slit and telescope below are
        // placed in this frame, and the two Pops after the telescope leave it.
        k.Push(new Transform3D(new Basis(Vector3.Up, 0.5f), new Vector3(0, 2.5f, -0.3f)));                             // slit and telescope, turned a little
        k.Set(Mat.Matte, new Color(0.06f, 0.06f, 0.09f));
        // Tile i is tipped upwards by 0.25 + 0.2i rad (0.25 to 1.25) and pushed out along local z
        // to the dome shell. The six tiles stack from near the rim towards the top to form the
        // slit.
        for (int i = 0; i < 6; i++) { float slide = 0.25f + i * 0.2f; k.Push(new Transform3D(new Basis(Vector3.Right, -slide), Vector3.Zero)); k.Box(new Vector3(0, 0, 2.3324f), new Vector3(0.7f, 0.56f, 0.12f)); k.Pop(); }
        // A tilt of 0.85 rad falls inside the slit's 0.25–1.25 range. The tube runs out to 3.3,
        // past the dome shell, so it pokes out through the slit.
        k.Push(new Transform3D(new Basis(Vector3.Right, -0.85f), Vector3.Zero));                                      // telescope tilted up
        k.Set(Mat.Paint, White); k.Cyl(new Vector3(0, 0, 0.6f), new Vector3(0, 0, 3.3f), 0.26f, 0.3f, 12);
        k.Set(Mat.Metal, Anthracite); k.Cyl(new Vector3(0, 0, 3.3f), new Vector3(0, 0, 3.45f), 0.33f, 0.33f, 12, false, false);
        k.Set(Mat.Glass, new Color(0.3f, 0.4f, 0.6f)); k.Disc(new Vector3(0, 0, 3.3f), 0.29f, Vector3.Back, 12);
        k.Pop(); k.Pop();
        // The drum face is at z -0.3 + 2.45 = 2.15, so the door at 2.16 sits just in front of it.
        // The step slab below the door has its top at 0.15, the door's base height.
        Door(k, new Vector3(0, 0.15f, 2.16f), 0.85f, 1.95f, Vector3.Back, new Color(0.15f, 0.2f, 0.4f), Steel);
        k.Set(Mat.Plaster, Concrete); k.BoxMinMax(new Vector3(-0.7f, 0, 2.1f), new Vector3(0.7f, 0.15f, 2.7f));
        // The board sits above the door, which is 1.95 tall from 0.15 and so tops out at 2.1.
        Board(k, m, new Vector3(0f, 2.35f, 2.20f), 0, 2f, 0.3f, new Color(0.15f, 0.2f, 0.4f), "{name}", 0.0021f, White);
        PostSign(k, m, new Vector3(2.2f, 0, 2.6f), -0.4f, 1.0f, 0.6f, 1.5f, new Color(0.08f, 0.08f, 0.15f), Loc.N("TONIGHT:\nthe Moon (weather permitting)\na plane (probably)"), 0.0015f, new Color(0.9f, 0.9f, 1f));
        m.Lights.Add(new LightSpot { Pos = new Vector3(0f, 2.3f, 3.0f), Color = new Color(1.0f, 0.3f, 0.25f), Range = 6, Energy = 0.9f });               // dim red light by the door
        // The dome top is at 2.5 + 2.3 = 4.8. The telescope mouth reaches about 2.5 + 3.45 × sin
        // 0.85 ≈ 5.1, so 5.6 clears both.
        m.Height = 5.6f;
    }
}
