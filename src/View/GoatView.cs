/*
 * Builds a goat from three meshes: a fixed body, a head on a neck pivot, and one leg mesh shared
 * by four hip pivots. Each frame, Update copies the animal's visibility, position and yaw, swings
 * the legs in diagonal pairs in step with its speed, and moves the head. The head nods while the
 * goat eats or idles, butts when it is in the Hammer animation, and always sways slightly from
 * side to side.
 */
using System;
using CampingManager.Content;
using CampingManager.Sim;
using Godot;

namespace CampingManager.View;

public sealed class GoatView
{
    public readonly Animal A;
    readonly Node3D _root;
    readonly Node3D _head;
    readonly Node3D[] _legs = new Node3D[4];
    /// <summary>
    /// _walk is the gait phase and _t is the accumulated time.
    /// </summary>
    float _walk, _t;

    public GoatView(Animal a, Node3D parent)
    {
        A = a;
        _root = new Node3D { Name = $"Goat{a.Id}" };
        parent.AddChild(_root);
        var white = new Color(0.9f, 0.88f, 0.82f);
        var bm = new MeshKit();
        bm.Set(Mat.Cloth, white);
        bm.Sphere(new Vector3(0, 0.62f, 0), new Vector3(0.2f, 0.2f, 0.42f), 10, 6, -1, 1);
        bm.Sphere(new Vector3(0, 0.66f, -0.36f), new Vector3(0.05f, 0.08f, 0.05f), 6, 3, -1, 1);
        bm.Col = new Color(0.55f, 0.45f, 0.35f);
        bm.Sphere(new Vector3(0, 0.75f, -0.1f), new Vector3(0.16f, 0.08f, 0.25f), 8, 4, -1, 1);
        _root.AddChild(new MeshInstance3D { Mesh = bm.Commit() });
        // The head's origin is its neck joint, so rotating _head swings the whole skull around it.
        _head = new Node3D { Position = new Vector3(0, 0.75f, 0.38f) };
        _root.AddChild(_head);
        var hm = new MeshKit();
        hm.Set(Mat.Cloth, white);
        hm.Cyl(new Vector3(0, -0.05f, -0.05f), new Vector3(0, 0.1f, 0.06f), 0.08f, 0.07f, 8, true);
        hm.Sphere(new Vector3(0, 0.12f, 0.12f), new Vector3(0.075f, 0.08f, 0.13f), 8, 5, -1, 1);
        hm.Col = new Color(0.25f, 0.22f, 0.2f);
        hm.Cyl(new Vector3(0.04f, 0.2f, 0.08f), new Vector3(0.07f, 0.32f, -0.04f), 0.02f, 0.006f, 5, true);
        hm.Cyl(new Vector3(-0.04f, 0.2f, 0.08f), new Vector3(-0.07f, 0.32f, -0.04f), 0.02f, 0.006f, 5, true);
        hm.Col = new Color(0.8f, 0.78f, 0.72f);
        hm.Cyl(new Vector3(0, 0.05f, 0.18f), new Vector3(0, -0.06f, 0.2f), 0.025f, 0.005f, 5, true);
        hm.Col = Colors.Black;
        hm.Sphere(new Vector3(0.06f, 0.16f, 0.17f), new Vector3(0.012f, 0.012f, 0.012f), 4, 3, -1, 1);
        hm.Sphere(new Vector3(-0.06f, 0.16f, 0.17f), new Vector3(0.012f, 0.012f, 0.012f), 4, 3, -1, 1);
        hm.Col = white;
        hm.Box(new Vector3(0.09f, 0.14f, 0.06f), new Vector3(0.08f, 0.02f, 0.04f));
        hm.Box(new Vector3(-0.09f, 0.14f, 0.06f), new Vector3(0.08f, 0.02f, 0.04f));
        _head.AddChild(new MeshInstance3D { Mesh = hm.Commit() });
        var lm = new MeshKit();
        lm.Set(Mat.Cloth, white);
        lm.Cyl(Vector3.Zero, new Vector3(0, -0.42f, 0), 0.04f, 0.028f, 6, true);
        lm.Col = new Color(0.2f, 0.18f, 0.16f);
        lm.Cyl(new Vector3(0, -0.4f, 0), new Vector3(0, -0.46f, 0), 0.03f, 0.03f, 6, true);
        // One leg mesh is committed once and shared by all four instances.
        var leg = lm.Commit();
        for (int i = 0; i < 4; i++)
        {
            // Even indices go on +x, and 0 and 1 go at the front, on the head's +z side. The pivot
            // sits at hip height 0.48 and the mesh reaches down 0.46, so the hooves end just above
            // the ground.
            _legs[i] = new Node3D { Position = new Vector3(i % 2 == 0 ? 0.11f : -0.11f, 0.48f, i < 2 ? 0.25f : -0.25f) };
            _legs[i].AddChild(new MeshInstance3D { Mesh = leg });
            _root.AddChild(_legs[i]);
        }
    }

    public void Update(float dt)
    {
        _t += dt;
        _root.Visible = A.Visible;
        _root.Position = A.Pos;
        _root.Rotation = new Vector3(0, A.Yaw, 0);
        // The stride phase advances 7 radians per unit of distance moved.
        _walk += A.MoveSpeed * dt * 7f;
        // The swing amplitude rises with speed to at most 0.5 radians, reached at speed 1.5 or
        // faster.
        float a = Mathf.Clamp(A.MoveSpeed / 1.5f, 0f, 1f) * 0.5f;
        // Legs 0 and 3 share a phase and 1 and 2 take the opposite one, so diagonal legs move
        // together.
        for (int i = 0; i < 4; i++) _legs[i].Rotation = new Vector3(MathF.Sin(_walk + (i == 0 || i == 3 ? 0 : Mathf.Pi)) * a, 0, 0);
        // Clamping the sine at zero keeps the head down for half of each cycle of about 9 seconds,
        // and level for the other half.
        float eat = A.Anim == Anim.Eat || A.Anim == Anim.Idle ? MathF.Max(0, MathF.Sin(_t * 0.7f)) : 0f;
        bool duel = A.Anim == Anim.Hammer;
        // When duelling, the head pitches 0.6 ± 0.3 radians quickly. Otherwise the eating value
        // lowers it by up to 0.9.
        _head.Rotation = new Vector3(duel ? 0.6f + MathF.Sin(_t * 9f) * 0.3f : eat * 0.9f,
            MathF.Sin(_t * 0.5f) * 0.3f, 0f);
    }

    public void Free() { _root.QueueFree(); }
}
