/*
 * Builds the meshes for four park structures by sending primitive calls (boxes, cylinders, tori,
 * quads, lathes, extrusions) to a shared MeshKit, where each Set call chooses the material and
 * colour for every shape after it, and Push/Pop brackets apply a transform to the shapes between
 * them. Besides geometry, each builder writes data onto the StructModel for other code to use: a
 * smoke point, light spots, sign text, a pool rectangle, a fountain point and a Height. BoffinShed
 * and DuckPond draw from the Rng in a fixed sequence, so reordering their calls changes which
 * random value lands on which part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CampingManager.Core;
using Godot;
using static CampingManager.View.Mat;

namespace CampingManager.View;

public static partial class StructureModels
{
    /// <summary>
    /// The shed body spans x -2.5 to 2.2 and z -2.5 to 1, so its front face sits at z = 1, and most
    /// front details are placed just beyond that plane.
    /// </summary>
    static void BoffinShed(MeshKit k, StructModel m, Rng r)
    {
        var plywood = new Color(0.48f, 0.4f, 0.32f);
        k.Set(Wood, plywood);
        k.BoxMinMax(new Vector3(-2.5f, 0, -2.5f), new Vector3(2.2f, 2.4f, 1f));
        // mismatched patch planks on the front wall
        for (int i = 0; i < 6; i++)
        {
            // Shade and the Range calls below draw from r in turn, giving each of the six patches
            // its own tint, position and width.
            k.Set(Wood, Shade(plywood, r, 0.2f));
            // At z = 1.02 the patch stands clear of the wall face at z = 1 instead of sharing its
            // plane.
            k.BoxYaw(new Vector3(r.Range(-2.2f, 1.9f), r.Range(0.4f, 2.1f), 1.02f), new Vector3(r.Range(0.5f, 1f), 0.14f, 0.02f), 0, false);
        }
        // slanted corrugated roof
        k.Push(new Transform3D(new Basis(Vector3.Right, -0.18f), new Vector3(-0.15f, 2.7f, -0.75f)));
        k.Set(Metal, new Color(0.62f, 0.64f, 0.66f));
        // Twelve tubes at 0.43 spacing cover local x -2.7 to 2.03, and their 0.12 radius leaves
        // gaps between them, which gives the corrugated look.
        for (int i = 0; i < 12; i++) k.Cyl(new Vector3(-2.7f + i * 0.43f, 0, -2.8f), new Vector3(-2.7f + i * 0.43f, 0, 1.4f), 0.12f, 0.12f, 6);
        // Without this Pop the roof tilt would carry over to the door, coil and everything after
        // it.
        k.Pop();
        // door
        Door(k, new Vector3(-1.4f, 0, 1f), 0.8f, 1.95f, Vector3.Back, new Color(0.65f, 0.6f, 0.2f), DarkWood, false);
        // The translucent green window sits at z 1.01, and the two dark crossbars at 1.03 stay in
        // front of it.
        k.Set(Light, new Color(0.45f, 1f, 0.5f, 0.7f));
        k.Box(new Vector3(0.6f, 1.5f, 1.01f), new Vector3(0.9f, 0.6f, 0.02f), false);
        k.Set(Wood, DarkWood);
        k.Box(new Vector3(0.6f, 1.5f, 1.03f), new Vector3(0.05f, 0.62f, 0.02f), false);
        k.Box(new Vector3(0.6f, 1.5f, 1.03f), new Vector3(0.92f, 0.05f, 0.02f), false);
        // coil on its plinth
        k.Set(Plaster, new Color(0.3f, 0.3f, 0.3f));
        // Box takes a centre and a size, so this plinth spans y 0 to 0.4, where the copper rod
        // starts.
        k.Box(new Vector3(2.65f, 0.2f, -1.6f), new Vector3(0.6f, 0.4f, 0.6f), false);
        k.Set(Metal, new Color(0.78f, 0.45f, 0.22f));
        k.Cyl(new Vector3(2.65f, 0.4f, -1.6f), new Vector3(2.65f, 2.3f, -1.6f), 0.12f, 0.12f, 10);
        // Eight rings from y 0.55 up to 1.95 in 0.2 steps wind around the rod.
        for (int i = 0; i < 8; i++) k.Torus(new Vector3(2.65f, 0.55f + i * 0.2f, -1.6f), Vector3.Up, 0.14f, 0.02f, 10, 4);
        k.Set(Chrome, new Color(0.85f, 0.85f, 0.88f));
        k.Torus(new Vector3(2.65f, 2.45f, -1.6f), Vector3.Up, 0.32f, 0.12f, 16, 8);
        k.Sphere(new Vector3(2.65f, 2.75f, -1.6f), new Vector3(0.14f, 0.14f, 0.14f), 10, 6);
        // aerial mast
        k.Set(Metal, new Color(0.4f, 0.4f, 0.42f));
        k.Cyl(new Vector3(-2f, 2.7f, -2f), new Vector3(-2f, 4.6f, -2f), 0.03f, 0.02f, 5);
        for (int i = 0; i < 4; i++)
            k.Cyl(new Vector3(-2.35f, 3.6f + i * 0.3f, -2f), new Vector3(-1.65f, 3.6f + i * 0.3f, -2f), 0.012f, 0.012f, 4);
        // dish
        k.Set(Plastic, new Color(0.88f, 0.88f, 0.85f));
        k.Push(new Transform3D(new Basis(Vector3.Right, -0.8f), new Vector3(0.8f, 3.0f, -1.5f)));
        // This profile widens from radius 0.05 to 0.5 as it rises 0.2, forming a shallow bowl; the
        // Push before it tips the bowl -0.8 rad.
        k.Lathe(Vector3.Zero, new[] { new Vector2(0.05f, 0), new Vector2(0.4f, 0.12f), new Vector2(0.5f, 0.2f) }, 14);
        k.Pop();
        // barrel
        k.Set(Paint, new Color(0.9f, 0.75f, 0.1f));
        k.Cyl(new Vector3(-2.2f, 0, 1.6f), new Vector3(-2.2f, 0.85f, 1.6f), 0.3f, 0.3f, 12);
        k.Set(Paint, new Color(0.1f, 0.1f, 0.1f));
        // With y = 0.3 and 0.6 drawn, the next value 0.9 fails y < 0.85, so the barrel gets two
        // hoops.
        for (float y = 0.3f; y < 0.85f; y += 0.3f) k.Torus(new Vector3(-2.2f, y, 1.6f), Vector3.Up, 0.305f, 0.03f, 12, 4);
        // stovepipe
        k.Set(Metal, new Color(0.35f, 0.35f, 0.37f));
        k.Cyl(new Vector3(1.5f, 2.7f, -0.4f), new Vector3(1.5f, 3.6f, -0.4f), 0.1f, 0.1f, 8);
        // The smoke point is 0.1 above the top of the stovepipe at y 3.6.
        m.Smoke = new Vector3(1.5f, 3.7f, -0.4f);
        Board(k, m, new Vector3(0.6f, 2.1f, 1.05f), 0, 1.6f, 0.26f, new Color(0.95f, 0.92f, 0.85f), "{name}", 0.0022f, new Color(0.15f, 0.15f, 0.15f), false);
        Board(k, m, new Vector3(-1.4f, 2.15f, 1.05f), 0, 0.9f, 0.35f, new Color(0.95f, 0.8f, 0.1f), Loc.N("EXPERIMENT IN\nPROGRESS\n(since Tuesday)"), 0.0011f, new Color(0.1f, 0.1f, 0.1f), false);
        // Sits in front of the green window at z 1.8 and uses a matching green, so the window
        // seems to light the ground outside.
        m.Lights.Add(new LightSpot { Pos = new Vector3(0.6f, 1.5f, 1.8f), Color = new Color(0.5f, 1f, 0.55f), Range = 6, Energy = 1.3f });
        // Matches the top of the aerial mast at y 4.6.
        m.Height = 4.6f;
    }

    // The floor of the underpass at z along its length: level under the covered middle,
    // rising smoothly to ground level at each end.
    static float UnderpassFloor(float lz)
    {
        // Example: lz = 10 gives t = (15 - 10) / 9 ≈ 0.556, smoothstep ≈ 0.583 and a floor of ≈
        // -1.98; at |lz| = 6 the curve reaches -3.4, matching the flat part.
        float span = MathF.Abs(lz);
        if (span <= 6f) return -3.4f;
        // The clamp keeps t in 0..1, so any |lz| of 15 or more returns 0, ground level.
        float t = Math.Clamp((15f - span) / 9f, 0f, 1f);
        return -3.4f * t * t * (3.0f - 2.0f * t);
    }

    /// <summary>
    /// Footway 2.5 m wide (x ±1.25), built as 40 slices of 0.75 m along Z, covered in the middle
    /// and an open cutting toward each end.
    /// </summary>
    static void Underpass(MeshKit k, StructModel m)
    {
        const float Step = 0.75f;
        var plaster = new Color(0.66f, 0.65f, 0.62f);
        var dark = new Color(0.22f, 0.22f, 0.23f);
        var concrete = new Color(0.32f, 0.33f, 0.34f);
        // The path runs 30 m in Z, from -15 to 15; the floor follows UnderpassFloor.
        for (int i = 0; i < 40; i++)
        {
            float a = -15f + i * Step, b = a + Step;
            float fa = UnderpassFloor(a), fb = UnderpassFloor(b);
            // Chosen by the slice midpoint: slices 12 to 27 (midpoints ±5.625) count as covered,
            // 16 in all, and slice 28's midpoint at 6.375 is open.
            bool conc = MathF.Abs((a + b) * 0.5f) < 6f;
            // tunnel floor with a painted centre line
            k.Set(Gravel, dark);
            k.QuadO(new(-1.25f, fa, a), new(1.25f, fa, a), new(1.25f, fb, b), new(-1.25f, fb, b), Vector3.Up);
            // Even slices only, so the line is drawn as 0.75 m dashes, lifted 0.01 above the
            // floor.
            if (i % 2 == 0) { k.Set(Paint, new Color(0.95f, 0.85f, 0.3f)); k.QuadO(new(-0.05f, fa + .01f, a), new(.05f, fa + .01f, a), new(.05f, fb + .01f, b), new(-.05f, fb + .01f, b), Vector3.Up); }
            // side walls
            float hi = conc ? -0.32f : 0.35f;
            // Covered walls stop at the ceiling height of -0.32; open walls rise to 0.35, above
            // ground, to form a parapet.
            k.Set(conc ? Matte : Plaster, conc ? concrete : plaster);
            // Each wall's normal points into the path, Right for the left wall and Left for the
            // right.
            k.QuadO(new(-1.25f, fa, a), new(-1.25f, fb, b), new(-1.25f, hi, b), new(-1.25f, hi, a), Vector3.Right);
            k.QuadO(new(1.25f, fa, a), new(1.25f, fb, b), new(1.25f, hi, b), new(1.25f, hi, a), Vector3.Left);
            if (conc)
            {
                k.Set(Plaster, concrete.Darkened(.25f)); // concrete ceiling
                k.QuadO(new(-1.25f, -0.32f, a), new(1.25f, -0.32f, a), new(1.25f, -0.32f, b), new(-1.25f, -0.32f, b), Vector3.Down);
                // A ceiling lamp on every third covered slice, hung just below the ceiling.
                if (i % 3 == 0) { k.Set(Light, new Color(1, 0.9f, 0.7f, .9f)); k.Box(new Vector3(0, -0.35f, (a + b) / 2), new Vector3(0.12f, 0.04f, .5f), false); }
            }
            else
            {
                k.Set(Plaster, plaster);
                foreach (float s in new[] { -1f, 1f })
                {
                    // For each side, a 0.25 m coping strip on top of the parapet, then its outer
                    // face down to -0.05.
                    k.QuadO(new(s * 1.25f, 0.35f, a), new(s * 1.5f, 0.35f, a), new(s * 1.5f, 0.35f, b), new(s * 1.25f, 0.35f, b), Vector3.Up);
                    k.QuadO(new(s * 1.5f, -0.05f, a), new(s * 1.5f, -0.05f, b), new(s * 1.5f, 0.35f, b), new(s * 1.5f, 0.35f, a), new(s, 0, 0));
                }
                if (i % 2 == 0)
                {   // railing posts along the open cutting
                    k.Set(Metal, new Color(0.3f, 0.45f, 0.35f));
                    // x = ±1.375 is the middle of the coping; a post centred at 0.8 and 0.9 tall
                    // spans 0.35 to 1.25, from the coping top to about the handrail at 1.23.
                    foreach (float s in new[] { -1f, 1f }) k.Box(new(s * 2.75f / 2, 0.8f, a), new(0.05f, 0.9f, 0.05f), false);
                }
            }
        }
        // handrails along the open cutting
        k.Set(Metal, new Color(0.3f, 0.45f, 0.35f));
        foreach (float s in new[] { -1f, 1f })
            foreach (float z0 in new[] { -6f, 6f })
            {
                // Each rail runs from its portal at ±6 out to the path end at ±15, so the two
                // sides get four rails.
                float z1 = z0 > 0 ? 15f : -15f;
                k.Beam(new(s * 2.75f / 2, 1.23f, z0), new(s * 2.75f / 2, 1.23f, z1), .05f);
            }
        // portals at each end of the covered section
        foreach (float s in new[] { -1f, 1f })
        {
            float z = s * 6f;
            var normal = new Vector3(0, 0, s);   // outward through the mouth, for siting
            k.Set(Plaster, plaster.Lightened(0.08f)); // lintel and pilasters
            k.QuadO(new(-1.8f, -0.32f, z), new(1.8f, -0.32f, z), new(1.8f, .55f, z), new(-1.8f, .55f, z), normal);
            // Min/Max keep the corners ordered for either sign of s, so the lintel cap always
            // projects 0.35 outward.
            k.BoxMinMax(new(-1.8f, .55f, Mathf.Min(z, z + s * 0.35f)), new(1.8f, .67f, Mathf.Max(z, z + s * 0.35f)));
            k.Set(Paint, new Color(0.95f, 0.75f, 0.1f)); // hazard stripes
            // Five 0.25 m stripes every 0.5 m from x -1.0, set 0.01 outward from the portal face.
            for (int i = 0; i < 5; i++) { float sx = -1.0f + i * 0.5f; k.QuadO(new(sx, -0.32f, z + s * .01f), new(sx + .25f, -0.32f, z + s * .01f), new(sx + .25f, -0.07f, z + s * .01f), new(sx, -0.07f, z + s * .01f), normal); }
            // Yaw 0 for the +z portal and π for the -z one turns each sign to face out of its own
            // mouth.
            float yaw = s > 0 ? 0 : Mathf.Pi;
            m.Signs.Add(new SignSpot { Pos = new(0, 0.15f, z + s * 0.02f), Yaw = yaw, Text = Loc.N("{name}  ·  max 3.0 m"), Size = 0.0022f, Color = new(.12f, .12f, .12f) });
            // light just inside the portal
            m.Lights.Add(new LightSpot { Pos = new(0, -0.72f, z - s * 1.0f), Color = new(1, 0.85f, .6f), Range = 7, Energy = 1.2f });
        }
        // About the height of the handrails at 1.23, the highest part above ground.
        m.Height = 1.3f;
    }

    static void DuckPond(MeshKit k, StructModel m, Rng r)
    {
        // Captures k; the Push/Pop pair places each duck at v with its own yaw so its parts can
        // use local offsets.
        void Duck(Vector3 v, float yaw, bool drake)
        {
            k.Push(v, yaw);
            k.Set(Matte, drake ? new Color(0.55f, 0.5f, 0.42f) : new Color(0.58f, 0.45f, 0.3f));
            k.Sphere(new Vector3(0, 0.1f, 0), new Vector3(0.13f, 0.09f, 0.2f), 8, 5);
            k.Set(Matte, drake ? new Color(0.1f, 0.4f, 0.2f) : new Color(0.5f, 0.38f, 0.25f));
            k.Sphere(new Vector3(0, 0.22f, 0.15f), new Vector3(0.07f, 0.07f, 0.07f), 7, 4);
            k.Set(Matte, new Color(0.95f, 0.65f, 0.1f));
            k.Box(new Vector3(0, 0.21f, 0.23f), new Vector3(0.05f, 0.025f, 0.08f), false);
            k.Pop();
        }
        var verts = new Vector2[28]; var rim = new Vector2[28];
        for (int i = 0; i < 28; i++)
        {
            float t = i / 28f * Mathf.Tau;
            // Two sine ripples around a 3.3 base keep the radius between about 2.93 and 3.67, and
            // it closes up because 3 and 5 are whole cycles.
            float rad = 3.3f + MathF.Sin(t * 3 + 0.7f) * 0.25f + MathF.Sin(t * 5 + 2.1f) * 0.12f;
            // Sin for x and Cos for z start the outline at +z; rim uses the same angle 0.35
            // farther out.
            verts[i] = new Vector2(MathF.Sin(t) * rad, MathF.Cos(t) * rad);
            rim[i] = new Vector2(MathF.Sin(t) * (rad + .35f), MathF.Cos(t) * (rad + .35f));
        }
        // Rim, silt and water go up to 0.02, 0.025 and 0.055, so each layer shows above the one
        // before and the rim band stays visible outside the water.
        k.Set(Matte, new Color(0.35f, 0.28f, 0.18f)); k.Extrude(rim, 0, 0.02f, true, false, false);
        k.Set(Matte, new Color(0.12f, 0.2f, 0.18f)); k.Extrude(verts, 0, 0.025f, true, false, false); // silt
        k.Set(Water, new Color(0.3f, 0.48f, 0.45f, 0.7f)); k.Extrude(verts, 0, 0.055f, true, false, false);
        // rocks round the rim
        for (int i = 0; i < 28; i += 2)
        {
            // Every other rim point gets a rock, 14 in all.
            var v = rim[i];
            k.Set(Plaster, Shade(new Color(0.58f, 0.56f, 0.52f), r, .15f));
            k.Sphere(new Vector3(v.X, 0.04f, v.Y), new Vector3(r.Range(.15f, .3f), r.Range(.08f, .16f), r.Range(.15f, .25f)), 7, 4, -0.2f, 1f);
        }
        // reed beds
        foreach (var (cx, cz) in new[] { (-2.6f, -1.4f), (2.2f, 2f), (1.4f, -2.7f) })
        {
            for (int i = 0; i < 14; i++)
            {
                // Three beds of 14 reeds, each leaning slightly from its base to its tip.
                var b = new Vector3(cx + r.Range(-.5f, .5f), 0, cz + r.Range(-.5f, .5f));
                float h = r.Range(.8f, 1.5f);
                var tip = b + new Vector3(r.Range(-.1f, .1f), h, r.Range(-.1f, .1f));
                k.Set(Matte, new Color(0.35f, 0.5f, 0.25f));
                k.Cyl(b, tip, 0.015f, 0.005f, 3, false, false);
                // Reeds 0, 3, 6, 9 and 12 in each bed get a seed head from 0.3 to 0.1 below the
                // tip.
                if (i % 3 == 0) { k.Set(Matte, new Color(0.38f, 0.25f, 0.14f)); k.Cyl(tip + Vector3.Down * .3f, tip + Vector3.Down * .1f, 0.035f, 0.035f, 5); }
            }
        }
        // waterlilies
        k.Set(Leaves, new Color(0.3f, 0.55f, 0.28f));
        for (int i = 0; i < 9; i++)
            k.Disc(new Vector3(r.Range(-2.2f, 2.2f), 0.06f, r.Range(-2.2f, 2.2f)), r.Range(0.15f, 0.25f), Vector3.Up, 8);
        // Ducks at y 0.03, under the water surface, so their bodies show partly submerged.
        Duck(new Vector3(-0.8f, 0.03f, 1.2f), 0.6f, true);
        Duck(new Vector3(-0.4f, 0.03f, 1.6f), 1.0f, false);
        Duck(new Vector3(1.2f, 0.03f, 0.4f), -2.2f, false);
        Duck(new Vector3(0.3f, 0.03f, -1.6f), 2.8f, true);
        // nest box on a post
        k.Set(Wood, DarkWood);
        k.Cyl(new Vector3(1.0f, 0, -0.6f), new Vector3(1.0f, 1.1f, -0.6f), 0.06f, 0.06f, 6);
        k.Set(Wood, new Color(0.7f, 0.45f, 0.3f));
        k.Box(new Vector3(1.0f, 1.3f, -0.6f), new Vector3(0.6f, 0.4f, 0.5f));
        k.GableRoof(new Vector3(1.0f, 1.1f, -0.6f), 0.6f, 0.5f, 0.4f, 0.65f, 0.08f, Roof, new Color(0.4f, 0.22f, 0.15f), Wood, new Color(0.7f, 0.45f, 0.3f), 0.04f);
        k.Set(Matte, new Color(0.05f, 0.05f, 0.05f));
        // The box centred at z -0.6 with depth 0.5 has its front at -0.35, so this dark hole sits
        // just in front of it.
        k.Disc(new Vector3(1.0f, 1.28f, -0.34f), 0.1f, Vector3.Back, 8);
        PostSign(k, m, new Vector3(-3.6f, 0, 3.6f), 0.8f, 1.0f, 0.5f, 1.2f, new Color(0.25f, 0.35f, 0.25f), Loc.N("{name}\nFeed the ducks peas.\nThey have standards."), 0.0014f, White);
        m.Height = 1.6f;
    }

    static void WaterSlide(MeshKit k, StructModel m)
    {
        var b = SlideBasin;
        // The basin rectangle's Position and End give x and z; the walls below are cut 1 m deep.
        float x0 = b.Position.X, z0 = b.Position.Y, x1 = b.End.X, z1 = b.End.Y;
        k.Set(Tile, new Color(0.55f, 0.82f, 0.9f));
        // Four walls with normals pointing into the pit, then its floor at y -1.
        k.QuadO(new(x0, 0, z0), new(x1, 0, z0), new(x1, -1, z0), new(x0, -1, z0), Vector3.Back);
        k.QuadO(new(x0, 0, z1), new(x1, 0, z1), new(x1, -1, z1), new(x0, -1, z1), Vector3.Forward);
        k.QuadO(new(x0, 0, z0), new(x0, 0, z1), new(x0, -1, z1), new(x0, -1, z0), Vector3.Right);
        k.QuadO(new(x1, 0, z0), new(x1, 0, z1), new(x1, -1, z1), new(x1, -1, z0), Vector3.Left);
        k.QuadO(new(x0, -1, z0), new(x1, -1, z0), new(x1, -1, z1), new(x0, -1, z1), Vector3.Up);
        k.Set(Plaster, new Color(0.9f, 0.88f, 0.84f));
        // A 0.3 m coping frame around the basin edge, drawn as four boxes.
        k.BoxMinMax(new(x0 - .3f, -0.02f, z0 - .3f), new(x1 + .3f, 0.06f, z0));
        k.BoxMinMax(new(x0 - .3f, -0.02f, z1), new(x1 + .3f, 0.06f, z1 + .3f));
        k.BoxMinMax(new(x0 - .3f, -0.02f, z0), new(x0, 0.06f, z1));
        k.BoxMinMax(new(x1, -0.02f, z0), new(x1 + .3f, 0.06f, z1));
        m.Pool = b;
        // slide tower
        k.Set(Metal, Steel);
        foreach (var (ox, oz) in new[] { (-1.2f, -1.2f), (1.2f, -1.2f), (-1.2f, 1.2f), (1.2f, 1.2f) })
        {
            // Four 8.3 m legs at ±1.2 around (-3.9, -4.3), with cross-braces below the deck and
            // above it.
            k.Cyl(new Vector3(-3.9f + ox, 0, -4.3f + oz), new Vector3(-3.9f + ox, 8.3f, -4.3f + oz), 0.08f, 0.08f, 8);
            k.Beam(new Vector3(-3.9f + ox, 0.3f, -4.3f + oz), new Vector3(-3.9f - ox, 2.9f, -4.3f + oz), 0.05f);
            k.Beam(new Vector3(-3.9f + ox, 3.1f, -4.3f + oz), new Vector3(-3.9f + ox, 5.8f, -4.3f - oz), 0.05f);
        }
        k.Set(Wood, MidWood);
        // The deck at y 6 spans -3.9 ± 1.35 in x and -4.3 ± 1.35 in z, just beyond the legs.
        k.BoxMinMax(new(-5.25f, 5.88f, -5.65f), new(-2.55f, 6.0f, -2.95f));
        Canopy(k, -5.5f, -2.3f, -5.9f, -2.7f, 8.3f, new Color(0.1f, 0.5f, 0.85f), White, 8, 0.4f);
        k.Set(Metal, new Color(0.95f, 0.8f, 0.1f));
        foreach (float zz in new[] { -1.3f, 1.3f }) { k.Box(new(-3.9f, 7, -4.3f + zz), new(2.6f, .06f, .06f), false); }
        k.Box(new(-5.2f, 7f, -4.3f), new(.06f, .06f, 2.6f), false);
        // stairs (two flights) from the ground to the deck
        k.Set(Metal, Steel);
        for (int f = 0; f < 2; f++)
        {
            // Flight 0 climbs from z -0.6 to -2.9 and y 0 to 3; flight 1 returns from -2.9 to -0.6
            // and y 3 to 6, 0.75 farther out in x.
            float zz = f == 0 ? -0.6f : -2.9f, zend = f == 0 ? -2.9f : -0.6f;
            float y0 = f * 3.0f, y1 = y0 + 3.0f, x = -5.6f - f * 0.75f;
            for (int i = 0; i < 10; i++)
            {
                // Treads sit at interval midpoints, u = 0.05 to 0.95, so none lands exactly on the
                // ground or a landing.
                float u = (i + 0.5f) / 10f;
                k.Box(new(x, Mathf.Lerp(y0, y1, u), Mathf.Lerp(zz, zend, u)), new(0.7f, .04f, .26f), false);
            }
            k.Beam(new(x - 0.35f, y0 + 0.9f, zz), new(x - 0.35f, y1 + 0.9f, zend), 0.04f);
            k.Beam(new(x - 0.35f, y0, zz), new(x - 0.35f, y1, zend), 0.06f);
        }
        // The landing at y 3 spans x -6.75 to -5.25, covering the top of flight 0 and the foot of
        // flight 1.
        k.Box(new(-6.0f, 3.0f, -2.7f), new(1.5f, .05f, .7f), false);
        // the tube: a straight run from the deck, then a spiral down to the basin
        var tube = new List<Vector3> { new(-2.6f, 6.45f, -5.35f), new(1.6f, 6.2f, -5.35f) };
        for (int i = 1; i <= 20; i++)
        {
            // a runs from 1.5π to 4π, 1.25 turns around (1.6, -2.95) at radius 2.4; at u = 0 this
            // gives (1.6, -5.35), the end of the straight run, and at u = 1 it gives (4.0, 1.5,
            // -2.95).
            float u = i / 20f; float a = Mathf.Pi * 1.5f + u * Mathf.Pi * 2.5f;
            tube.Add(new Vector3(1.6f + MathF.Cos(a) * 2.4f, Mathf.Lerp(6.2f, 1.5f, u), -2.95f + MathF.Sin(a) * 2.4f));
        }
        tube.Add(new Vector3(4f, 0.75f, -0.6f));
        tube.Add(new Vector3(4f, 0.4f, 1.0f));
        // 24 points give 23 segments; segments 3, 7, 11 and so on are yellow.
        for (int i = 0; i < tube.Count - 1; i++)
        {
            k.Set(Plastic, i % 4 == 3 ? new Color(0.95f, 0.8f, 0.1f) : new Color(0.1f, 0.5f, 0.9f));
            k.Cyl(tube[i], tube[i + 1], 0.58f, 0.58f, 10, false, false);
            k.Set(Plastic, new Color(0.06f, 0.3f, 0.6f));
            // A second, slightly narrower cylinder in darker blue, drawn from the far end back,
            // lines the inside of the tube.
            k.Cyl(tube[i + 1], tube[i], 0.56f, 0.56f, 10, false, false);
        }
        // supports under the tube
        k.Set(Metal, Steel);
        // Every third point from 3 to 21 gets a leg; points below 1.3 are skipped, and each leg
        // stops 0.58 below the centreline, the outer tube radius.
        for (int i = 3; i < tube.Count - 2; i += 3)
        {
            var t = tube[i];
            if (t.Y < 1.3f) continue;
            k.Cyl(new Vector3(t.X, 0, t.Z), new Vector3(t.X, t.Y - .58f, t.Z), .06f, .06f, 6);
        }
        // Just past the tube's last point at (4, 0.4, 1.0), over the basin.
        m.Fountain = new Vector3(4, 0.5f, 1.2f);
        // sun loungers
        for (int i = 0; i < 3; i++) Lounger(k, new Vector3(-3.6f + i * 3.6f, 0, 5.45f), 0, i == 1 ? White : new Color(0.1f, 0.5f, 0.85f));
        Board(k, m, new Vector3(-3.9f, 7.9f, -2.95f), 0, 2.4f, .4f, new Color(0.1f, 0.4f, 0.75f), "{name}", .0028f, White, false);
        PostSign(k, m, new Vector3(5.5f, 0, 5.4f), -0.5f, 1.3f, 0.7f, 1.7f, new Color(0.1f, 0.35f, 0.65f), Loc.N("ONE AT A TIME\nFEET FIRST\nTRUNKS: HOLD ON TO THEM"), 0.0022f, White);
        m.Lights.Add(new LightSpot { Pos = new Vector3(0, 2.5f, 2.6f), Color = new Color(0.7f, 0.9f, 1f), Range = 9, Energy = 1.3f });
        // Covers the canopy that starts at y 8.3 on top of the tower legs.
        m.Height = 8.8f;
    }
}
