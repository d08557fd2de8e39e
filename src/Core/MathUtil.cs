/*
 * Shared angle, interpolation, distance and money or star formatting helpers built on the yaw
 * convention below. Fwd turns a yaw into a flat unit direction and YawOf turns one back, while the
 * angle helpers wrap differences into [-π, π] so that turns take the shorter way round.
 */
using System;
using Godot;

namespace CampingManager.Core;

/// <summary>One convention used everywhere: yaw 0 faces +Z, positive yaw turns towards +X.</summary>
public static class MathUtil
{
    public static Vector3 Fwd(float yaw) => new(MathF.Sin(yaw), 0f, MathF.Cos(yaw));
    /// <summary>
    /// A quarter turn within the XZ plane: Fwd(0) = (0,0,1) gives (-1,0,0).
    /// </summary>
    public static Vector3 Right(Vector3 f) => new(-f.Z, 0f, f.X);
    public static float YawOf(Vector3 dir) => MathF.Atan2(dir.X, dir.Z);

    /// <summary>
    /// Loops by whole turns, so 3π/2 becomes -π/2.
    /// </summary>
    public static float WrapAngle(float a)
    {
        while (a > MathF.PI) a -= MathF.Tau;
        while (a < -MathF.PI) a += MathF.Tau;
        return a;
    }

    /// <summary>
    /// Moves the shorter way: from 3 to -3 rad the wrapped difference is about +0.28, so the step
    /// goes up past π, not back through 0. A partial step is returned unwrapped.
    /// </summary>
    public static float MoveAngle(float from, float to, float maxDelta)
    {
        float d = WrapAngle(to - from);
        if (MathF.Abs(d) <= maxDelta) return to;
        return from + MathF.Sign(d) * maxDelta;
    }

    public static float LerpAngle(float a, float b, float t) => a + WrapAngle(b - a) * t;

    public static float Approach(float v, float target, float maxDelta) =>
        v < target ? MathF.Min(v + maxDelta, target) : MathF.Max(v - maxDelta, target);

    public static float Clamp01(float v) => v < 0 ? 0 : v > 1 ? 1 : v;

    /// <summary>
    /// Smoothstep: x halfway between e0 and e1 gives 0.5, and values outside the edges clamp to 0
    /// or 1.
    /// </summary>
    public static float Smooth(float e0, float e1, float x)
    {
        float t = Clamp01((x - e0) / (e1 - e0));
        return t * t * (3 - 2 * t);
    }

    public static Vector3 Flat(Vector3 v) => new(v.X, 0, v.Z);
    public static float FlatDist(Vector3 a, Vector3 b)
    {
        float dx = a.X - b.X, dz = a.Z - b.Z;
        return MathF.Sqrt(dx * dx + dz * dz);
    }
    public static float FlatDistSq(Vector3 a, Vector3 b)
    {
        float dx = a.X - b.X, dz = a.Z - b.Z;
        return dx * dx + dz * dz;
    }

    public static Vector3 Bezier(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        float u = 1 - t;
        return u * u * u * p0 + 3 * u * u * t * p1 + 3 * u * t * t * p2 + t * t * t * p3;
    }

    public static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        float t2 = t * t, t3 = t2 * t;
        return 0.5f * (2 * p1 + (-p0 + p2) * t + (2 * p0 - 5 * p1 + 4 * p2 - p3) * t2 + (-p0 + 3 * p1 - 3 * p2 + p3) * t3);
    }

    /// <summary>
    /// From 100,000 in size upward it shows rounded thousands, so 123456 gives €123k; below that it
    /// shows grouped whole euros. Group separators follow the current culture.
    /// </summary>
    public static string Money(float v)
    {
        string n = MathF.Abs(v) >= 100000 ? $"{MathF.Abs(v) / 1000f:0}k" : $"{MathF.Abs(v):#,0}";
        return (v < 0 ? "-€" : "€") + n;
    }

    public static string MoneyExact(float v) => (v < 0 ? "-€" : "€") + $"{MathF.Abs(v):#,0}";

    public static string Stars(float rating)
    {
        // MathF.Round rounds halves to even, so 2.5 gives two stars. The clamps make the result
        // five symbols for any rating.
        int r = (int)MathF.Round(rating);
        return new string('★', Math.Clamp(r, 0, 5)) + new string('☆', Math.Clamp(5 - r, 0, 5));
    }
}
