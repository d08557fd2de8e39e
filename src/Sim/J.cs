/*
 * Small helpers for the JSON save format. Writers turn enums into their names, vectors into
 * [x, y, z] arrays, colours into HTML hex strings, arrays of plain values into base64 and
 * dictionaries into objects keyed by name. Readers take a node and a key and return the stored
 * value, or the given default when the node, the key or the value's kind is missing, so a save
 * from an older version reads without special cases.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using Godot;

namespace CampingManager.Sim;

/// <summary>Reading and writing save values with defaults.</summary>
public static class J
{
    static JsonNode? Get(JsonNode? n, string key) => (n as JsonObject)?[key];

    /// <summary>The number a node holds, or null when it holds none.</summary>
    static double? D(JsonNode? n)
    {
        if (n is not JsonValue v || v.GetValueKind() != JsonValueKind.Number) return null;
        return v.TryGetValue(out double d) ? d : double.Parse(v.ToJsonString(), CultureInfo.InvariantCulture);
    }

    /// <summary>A number node as a float, or def.</summary>
    public static float Num(JsonNode? n, float def) => D(n) is double d ? (float)d : def;

    /// <summary>A number node as an int, or 0.</summary>
    public static int Int(JsonNode? n) => D(n) is double d ? (int)d : 0;

    /// <summary>A string node's text, or null.</summary>
    public static string? Str(JsonNode? n) =>
        n is JsonValue v && v.GetValueKind() == JsonValueKind.String ? v.GetValue<string>() : null;

    /// <summary>Reads an int field.</summary>
    public static int I(JsonNode? n, string key, int def = 0) => D(Get(n, key)) is double d ? (int)d : def;

    /// <summary>Reads a float field.</summary>
    public static float F(JsonNode? n, string key, float def = 0f) => Num(Get(n, key), def);

    /// <summary>Reads a bool field.</summary>
    public static bool B(JsonNode? n, string key, bool def = false) => Get(n, key) is JsonValue v
        ? v.GetValueKind() switch { JsonValueKind.True => true, JsonValueKind.False => false, _ => def } : def;

    /// <summary>Reads a string field.</summary>
    public static string? S(JsonNode? n, string key, string? def = null) => Str(Get(n, key)) ?? def;

    /// <summary>Reads an object field, or null.</summary>
    public static JsonObject? O(JsonNode? n, string key) => Get(n, key) as JsonObject;

    /// <summary>Reads an array field; a missing one reads as empty.</summary>
    public static JsonArray A(JsonNode? n, string key) => Get(n, key) as JsonArray ?? new JsonArray();

    /// <summary>An enum value by name.</summary>
    public static string E<T>(T v) where T : struct, Enum => v.ToString();

    /// <summary>Reads an enum field by name.</summary>
    public static T E<T>(JsonNode? n, string key, T def = default) where T : struct, Enum =>
        TryE(S(n, key), out T v) ? v : def;

    /// <summary>Parses an enum name; false for null or an unknown name.</summary>
    public static bool TryE<T>(string? s, out T v) where T : struct, Enum => Enum.TryParse(s, out v);

    /// <summary>A vector as [x, y, z].</summary>
    public static JsonArray V(Vector3 v) => new(v.X, v.Y, v.Z);

    /// <summary>Reads a vector field.</summary>
    public static Vector3 V(JsonNode? n, string key, Vector3 def = default) => VOpt(n, key) ?? def;

    /// <summary>Reads a vector field; null when missing or zero, which is how "none" is written.</summary>
    public static Vector3? VOpt(JsonNode? n, string key)
    {
        if (Get(n, key) is not JsonArray a || a.Count < 3) return null;
        var v = new Vector3(Num(a[0], 0f), Num(a[1], 0f), Num(a[2], 0f));
        return v == Vector3.Zero ? null : v;
    }

    /// <summary>A colour as an HTML hex string with alpha.</summary>
    public static string C(Color c) => c.ToHtml(true);

    /// <summary>Reads a colour field.</summary>
    public static Color C(JsonNode? n, string key, Color def = default) =>
        S(n, key) is string s && Color.HtmlIsValid(s) ? Color.FromHtml(s) : def;

    /// <summary>The raw bytes of an array of plain values, as base64.</summary>
    public static string Bytes<T>(T[] a) where T : unmanaged => Convert.ToBase64String(MemoryMarshal.AsBytes(a.AsSpan()));

    /// <summary>Fills an existing array from a base64 field, as far as both reach.</summary>
    public static void Bytes<T>(JsonNode? n, string key, T[] into) where T : unmanaged
    {
        if (S(n, key) is not string s) return;
        var src = Convert.FromBase64String(s);
        var dst = MemoryMarshal.AsBytes(into.AsSpan());
        src.AsSpan(0, Math.Min(src.Length, dst.Length)).CopyTo(dst);
    }

    /// <summary>A list of nodes made from each item.</summary>
    public static JsonArray List<T>(IEnumerable<T> items, Func<T, JsonNode?> f)
    {
        var a = new JsonArray();
        foreach (var x in items) a.Add(f(x));
        return a;
    }

    /// <summary>A dictionary of numbers as an object keyed by the key's name.</summary>
    public static JsonObject Dict<K, V>(Dictionary<K, V> d) where K : notnull
    {
        var o = new JsonObject();
        foreach (var (k, v) in d) o[k.ToString()!] = v is int i ? JsonValue.Create(i) : JsonValue.Create(Convert.ToSingle(v));
        return o;
    }

    /// <summary>Adds an object field's numbers to a dictionary; keys that no longer parse are skipped.</summary>
    public static void Dict<K, V>(JsonNode? n, string key, Dictionary<K, V> into) where K : notnull
    {
        if (O(n, key) is not JsonObject o) return;
        foreach (var (k, v) in o)
        {
            object? kk = typeof(K) == typeof(string) ? k : Enum.TryParse(typeof(K), k, out var e) ? e : null;
            if (kk != null && D(v) is double d) into[(K)kk] = (V)Convert.ChangeType(d, typeof(V), CultureInfo.InvariantCulture);
        }
    }
}
