/*
 * Every draw comes from one System.Random built from the seed, so the same seed and the same
 * sequence of calls give the same results. Adding or reordering a single call shifts every draw
 * after it.
 */
using System;
using System.Collections.Generic;

namespace CampingManager.Core;

/// <summary>Thin wrapper over a seeded BCL <see cref="Random"/> so generation stays reproducible.</summary>
public sealed class Rng
{
    readonly Random _r;
    public Rng(int seed) => _r = new Random(seed);

    public float F() => (float)_r.NextDouble();
    public float Range(float a, float b) => a + (float)_r.NextDouble() * (b - a);
    /// <summary>
    /// A non-positive bound returns 0 instead of throwing.
    /// </summary>
    public int Int(int maxExclusive) => maxExclusive <= 0 ? 0 : _r.Next(maxExclusive);
    public int IntRange(int a, int bInclusive) => _r.Next(a, bInclusive + 1);
    public bool Chance(float p) => _r.NextDouble() < p;
    public T Pick<T>(params IReadOnlyList<T> list) => list[_r.Next(list.Count)];
    public float Sign() => _r.Next(2) == 0 ? -1f : 1f;

    public float Gauss(float mean, float sd)
    {
        // 1 − NextDouble lies in (0,1], so Log never sees zero. This is the sine branch of
        // Box–Muller.
        double u1 = 1.0 - _r.NextDouble(), u2 = _r.NextDouble();
        double z = Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Sin(2.0 * Math.PI * u2);
        return mean + sd * (float)z;
    }

    public int Weighted(IReadOnlyList<float> weights)
    {
        float total = 0;
        // Negative weights count as zero, and an all-zero list returns index 0.
        for (int i = 0; i < weights.Count; i++) total += Math.Max(0, weights[i]);
        if (total <= 0) return 0;
        float r = F() * total;
        // Weights {1, 3} with F = 0.5 give r = 2, which becomes 1 after the first weight and -2
        // after the second, so index 1 is returned.
        for (int i = 0; i < weights.Count; i++) { r -= Math.Max(0, weights[i]); if (r <= 0) return i; }
        // Covers float rounding that leaves r slightly above zero after the last weight.
        return weights.Count - 1;
    }

    public int Poisson(float lambda)
    {
        if (lambda <= 0) return 0;
        double L = Math.Exp(-lambda), p = 1.0;
        int k = 0;
        // Multiplies uniforms until the product drops below e^-λ. The cap of 50 rounds keeps the
        // result at 49 or below.
        do { k++; p *= _r.NextDouble(); } while (p > L && k < 50);
        return k - 1;
    }

    public void Shuffle<T>(IList<T> list)
    {
        // Fisher–Yates: each position swaps with a random index at or below it, so every order is
        // equally likely.
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = _r.Next(i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
    }
}
