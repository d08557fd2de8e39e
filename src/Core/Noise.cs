/*
 * Stateless, seed-driven noise. HashU mixes integer coordinates and a seed into bits, and Hash
 * scales them to [0,1). Perlin (summed by Fbm01) and Value (summed by ValueFbm) read those hashes
 * at the four corners of a lattice cell and blend them with easing curves.
 */
using System;
using Godot;

namespace CampingManager.Core;

/// <summary>Deterministic integer hashing and noise. Same seed, same world, always.</summary>
public static class Noise
{
    public static uint HashU(int x, int y, int seed)
    {
        // Lets the multiplications wrap on overflow instead of throwing in a checked build.
        unchecked
        {
            int h = x * 374761393 + y * 668265263 + seed * unchecked((int)0x85EBCA77);
            h = (h ^ (h >>> 13)) * 1274126177;
            h = h ^ (int)((uint)h >> 16);
            return (uint)h;
        }
    }

    /// <summary>Pseudo-random float in [0,1) from integer coordinates.</summary>
    public static float Hash(int x, int y, int seed) => (HashU(x, y, seed) & 0xFFFFFF) / 16777216f;

    /// <summary>
    /// Quintic ease 6t⁵ − 15t⁴ + 10t³, whose first and second derivatives are zero at 0 and 1, so
    /// cell borders show no creases.
    /// </summary>
    static float Fade(float t) => t * t * t * (t * (t * 6 - 15) + 10);

    static float Grad(int ix, int iy, int period, int seed, float dx, float dy)
    {
        // The double modulo wraps negative indices too: ix -1 with period 8 becomes 7. Corners
        // that are a period apart therefore share a gradient, which makes the noise tile.
        int gx = ((ix % period) + period) % period, gy = ((iy % period) + period) % period;
        // The hash picks a gradient direction, and the result is its dot product with the offset
        // from that corner, which is zero at the corner itself.
        float a = Hash(gx, gy, seed) * MathF.Tau;
        return MathF.Cos(a) * dx + MathF.Sin(a) * dy;
    }

    /// <summary>Seamlessly tileable 2D gradient noise, range roughly [-1,1]. Pass period = extent so textures wrap.</summary>
    public static float Perlin(float x, float y, int period, int seed)
    {
        int x0 = (int)MathF.Floor(x), y0 = (int)MathF.Floor(y);
        float fx = x - x0, fy = y - y0;
        float n00 = Grad(x0, y0, period, seed, fx, fy);
        float n10 = Grad(x0 + 1, y0, period, seed, fx - 1, fy);
        float n01 = Grad(x0, y0 + 1, period, seed, fx, fy - 1);
        float n11 = Grad(x0 + 1, y0 + 1, period, seed, fx - 1, fy - 1);
        float u = Fade(fx), v = Fade(fy);
        return Lerp(Lerp(n00, n10, u), Lerp(n01, n11, u), v);
    }

    public static float Fbm01(float u, float v, int basePeriod, int octaves, int seed, float gain = 0.5f)
    {
        float s = 0, amp = 1, wsum = 0;
        int period = basePeriod;
        for (int o = 0; o < octaves; o++)
        {
            // Scaling u and v by the period means inputs in [0,1) cover exactly one tile at every
            // octave as the period doubles. The seed is offset by 131 per octave.
            s += Perlin(u * period, v * period, period, seed + o * 131) * amp;
            wsum += amp;
            amp *= gain;
            period *= 2;
        }
        // The sum is normalised by the total weight, stretched by 1.25 and centred on 0.5: a
        // normalised 0.2 gives 0.75, and anything beyond ±0.4 clamps.
        return Math.Clamp(s / wsum * 1.25f + 0.5f, 0f, 1f);
    }

    /// <summary>Non-tiling smooth value noise.</summary>
    public static float Value(float x, float y, int seed)
    {
        int x0 = (int)MathF.Floor(x), y0 = (int)MathF.Floor(y);
        float fx = x - x0, fy = y - y0;
        // A cubic smoothstep weight, cheaper than Fade.
        float u = fx * fx * (3 - 2 * fx), v = fy * fy * (3 - 2 * fy);
        float a = Hash(x0, y0, seed), b = Hash(x0 + 1, y0, seed), c = Hash(x0, y0 + 1, seed), d = Hash(x0 + 1, y0 + 1, seed);
        return Lerp(Lerp(a, b, u), Lerp(c, d, u), v);
    }

    public static float ValueFbm(float x, float y, int seed, int octaves = 3)
    {
        float s = 0, amp = 1, wsum = 0, freq = 1;
        for (int o = 0; o < octaves; o++)
        {
            s += Value(x * freq, y * freq, seed + o * 17) * amp;
            wsum += amp;
            amp *= 0.5f;
            freq *= 2f;
        }
        // A weighted average of values in [0,1), so the result stays within that range.
        return s / wsum;
    }

    public static float Lerp(float a, float b, float t) => a + (b - a) * t;
}
