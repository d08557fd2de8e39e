/*
 * Translates interface text by looking up its exact English wording in a table loaded for each
 * language from a JSON resource embedded in the assembly, and falls back to the English itself.
 * Set swaps the table and the current code together and raises Changed; T, TC, F, P and Pick all
 * read that same table, so every lookup follows the last Set. While TrackMissing is on, lookups
 * that find no entry collect in Missing, and WriteMissing writes that set to a file.
 */
using System.Globalization;
using System.Text.Json;
using CampingManager.Core;

namespace CampingManager;

/// <summary>
/// UI translation. Names are plain English and double as the source text: missing an entry just
/// shows the English, so the game never has a blank where it forgot to translate.
/// </summary>
public static class Loc
{
    /// <summary>
    /// The lowercased code passed to the last Set, or "en" when that language had no table to load.
    /// </summary>
    public static string Code { get; private set; } = "en";

    /// <summary>Autonyms for the settings screen, in display order.</summary>
    public static readonly (string Code, string Name)[] Languages =
    [
        ("en", "English"), ("nl", "Nederlands"), ("de", "Deutsch"),
        ("fr", "Français"), ("es", "Español"), ("it", "Italiano"),
    ];

    public static bool English => Code == "en";

    /// <summary>
    /// Fires when the language changes. Labels read <see cref="Loc"/> when built, so screens
    /// built once need to rebuild themselves.
    /// </summary>
    public static event Action? Changed;

    /// <summary>
    /// Null while English is active, so T returns its input untouched and records nothing in that
    /// case.
    /// </summary>
    private static Dictionary<string, string>? _table;

    /// <summary>Every English string the code asked for without a translation — the to-translate list.</summary>
    public static readonly HashSet<string> Missing = [];

    /// <summary>Print the to-translate list on quit (--missing PATH).</summary>
    public static bool TrackMissing;

    /// <summary>
    /// The lookup uses the dictionary's default comparer, so it is case- and punctuation-sensitive:
    /// a reworded string misses and shows in English.
    /// </summary>
    public static string T(string english)
    {
        if (_table is null || string.IsNullOrEmpty(english)) return english;
        if (_table.TryGetValue(english, out string? translated)) return translated;
        // Missing is shared with Set and WriteMissing, so every access to it takes its lock.
        if (TrackMissing)
            lock (Missing)
                Missing.Add(english);
        return english;
    }

    /// <summary>
    /// Translate, substituting {0}, {1}, … — looked up before formatting, so reworded sentences
    /// still find their translation.
    /// </summary>
    public static string F(string english, params object[] args) =>
        string.Format(CultureInfo.InvariantCulture, T(english), args);

    /// <summary>
    /// Translate where the same English words mean different things elsewhere — "on" is a
    /// switch in the acts list and a season label on the calendar. Falls back to <see cref="T"/>.
    /// </summary>
    public static string TC(string context, string english) =>
        _table is not null && _table.TryGetValue(context + "|" + english, out string? t) ? t : T(english);

    /// <summary>Pluralise by hand — only "one X" variants are special-cased.</summary>
    public static string P(long n, string one, string many) => F(n == 1 ? one : many, n);

    /// <summary>
    /// An English sentence-start ("Your people…") made safe to mid-sentence inside another
    /// language's fixed scaffolding — "Clare says: {what}". The sentence-start capitalisation
    /// rule does not apply in German.
    /// </summary>
    public static string LowerFirst(string s) =>
        string.IsNullOrEmpty(s) || Code == "de" ? s : char.ToLowerInvariant(s[0]) + s[1..];

    /// <summary>Mark a runtime string as a translation source.</summary>
    public static string N(string english) => english;

    /// <summary>Pick a line from a pool and translate it.</summary>
    public static string Pick(Rng r, string[] lines) => T(r.Pick(lines));

    /// <summary>The autonym for a language code, or the code itself if we do not offer it.</summary>
    public static string NameOf(string code)
    {
        // Linear scan over Languages; an unknown code such as "pt" comes back as "pt".
        foreach ((string c, string name) in Languages)
            if (c == code) return name;
        return code;
    }

    public static void Set(string code)
    {
        // A null code means English, and lowercasing lets "NL" find the "Lang.nl.json" resource.
        code = (code ?? "en").ToLowerInvariant();
        Dictionary<string, string>? table = null;
        if (code != "en")
        {
            table = Load(code);
            // A language without an embedded resource leaves the game in English rather than with
            // an empty table.
            if (table is null)
                code = "en";
        }
        // Compared before assigning, so calling Set with the current language reloads its table
        // and clears Missing but raises no Changed event.
        bool changed = code != Code;
        Code = code;
        _table = table;
        // Cleared on every Set, so the list only holds misses for the language now in use.
        lock (Missing)
            Missing.Clear();
        if (changed)
            Changed?.Invoke();
    }

    /// <summary>The OS language, if we translate it; English otherwise.</summary>
    public static string SystemDefault()
    {
        // The OS language code is compared with each offered code; anything not among Languages
        // resolves to English.
        string system = (Godot.OS.GetLocaleLanguage() ?? "en").ToLowerInvariant();
        foreach ((string code, _) in Languages)
            if (code == system) return code;
        return "en";
    }

    private static Dictionary<string, string>? Load(string code)
    {
        // Resource names follow "Lang.<code>.json", so a new language needs an embedded file with
        // that name as well as an entry in Languages.
        using var stream = typeof(Loc).Assembly.GetManifestResourceStream($"Lang.{code}.json");
        if (stream is null)
        {
            Godot.GD.PrintErr($"No translation for '{code}'.");
            return null;
        }
        using var reader = new StreamReader(stream);
        var raw = JsonSerializer.Deserialize<Dictionary<string, string>>(reader.ReadToEnd())!;
        var table = new Dictionary<string, string>(raw.Count);
        // Entries with empty values are dropped, so an untranslated key in the file behaves like
        // an absent one: T shows the English and records it.
        foreach ((string key, string? value) in raw)
            if (!string.IsNullOrEmpty(value))
                table[key] = value;
        return table;
    }

    /// <summary>Every English string the code asked for but we lack — one JSON string per line, sorted.</summary>
    public static void WriteMissing(string path)
    {
        List<string> list;
        // Copy under the lock, then sort and write outside it, so a lookup on another thread waits
        // only for the copy.
        lock (Missing)
            list = [.. Missing];
        list.Sort(StringComparer.Ordinal);
        // Each string is written JSON-encoded, so quotes and line breaks stay within one line; the
        // file is overwritten on every call.
        using var f = new StreamWriter(path);
        foreach (string s in list)
            f.WriteLine(JsonSerializer.Serialize(s));
    }
}
