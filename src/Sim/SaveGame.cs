/*
 * Save slots on disk. A save is one JSON document - a short "meta" summary for the slot list, the
 * world's own state and the view state the game keeps beside it - written gzip-compressed to
 * <slot>.camp in Dir, through a temporary file so a failed write never leaves half a save. A slot
 * name is sanitised into a file name, and the file name is the slot. List reads only the summary
 * at the start of each file and lists a file that can't be read as not Ok, newest first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Godot;

namespace CampingManager.Sim;

/// <summary>Saving, loading and listing camps.</summary>
public static class SaveGame
{
    const string Ext = ".camp";
    const int Version = 1;
    static string? _dir;

    /// <summary>The folder holding the saves; user://saves unless set (e.g. by --savedir).</summary>
    public static string Dir { get => _dir ??= ProjectSettings.GlobalizePath("user://saves"); set => _dir = value; }

    /// <summary>A name usable as a file name: characters a file system refuses become '_', ends trimmed, 40 at most.</summary>
    public static string Sanitize(string name)
    {
        var sb = new StringBuilder();
        foreach (var ch in name.Trim()) sb.Append(char.IsControl(ch) || "<>:\"/\\|?*".Contains(ch) ? '_' : ch);
        var s = sb.ToString().Trim(' ', '.');
        if (s.Length > 40) s = s[..40].Trim(' ', '.');
        return s.Length == 0 ? "save" : s;
    }

    /// <summary>The file a slot is stored in.</summary>
    public static string PathOf(string slot) => Path.Combine(Dir, Sanitize(slot) + Ext);

    /// <summary>Whether the slot has a file.</summary>
    public static bool Exists(string slot) => File.Exists(PathOf(slot));

    /// <summary>Removes the slot's file, if any.</summary>
    public static void Delete(string slot) => File.Delete(PathOf(slot));

    /// <summary>The whole save: summary, world and the view state beside it.</summary>
    public static JsonObject Document(World w, JsonObject? view) => new()
    {
        ["version"] = Version,
        ["meta"] = new JsonObject
        {
            ["map"] = w.Map.Id, ["camp"] = w.Map.CampName, ["day"] = w.Clock.Day, ["hour"] = w.Clock.Hour,
            ["guests"] = w.GuestsOnSite, ["money"] = w.Eco.Money, ["rating"] = w.Reviews.Rating,
        },
        ["world"] = w.SaveState(),
        ["view"] = view?.DeepClone(),
    };

    /// <summary>The document as compact JSON text.</summary>
    public static string ToText(JsonObject doc) => doc.ToJsonString();

    /// <summary>Builds the world a document holds; throws SaveException when it holds none.</summary>
    public static World FromDocument(JsonObject doc, out JsonObject? view)
    {
        view = J.O(doc, "view");
        var world = J.O(doc, "world") ?? throw new SaveException(Loc.T("The file has no camp in it."));
        return World.LoadState(world);
    }

    /// <summary>Writes the world to a slot; throws on a failed write.</summary>
    public static void Save(World w, string slot, JsonObject? view = null)
    {
        Directory.CreateDirectory(Dir);
        string path = PathOf(slot), tmp = path + ".tmp";
        using (var gz = new GZipStream(File.Create(tmp), CompressionLevel.Fastest))
            gz.Write(Encoding.UTF8.GetBytes(ToText(Document(w, view))));
        File.Move(tmp, path, true);
    }

    /// <summary>Save, returning null on success or the error text.</summary>
    public static string? TrySave(World w, string slot, JsonObject? view)
    {
        try { Save(w, slot, view); return null; }
        catch (Exception e) { return Loc.F("Couldn't save: {0}", e.Message); }
    }

    /// <summary>Reads a slot's document; a missing or unreadable file throws SaveException.</summary>
    static JsonObject Read(string slot)
    {
        string path = PathOf(slot);
        if (!File.Exists(path)) throw new SaveException(Loc.F("There is no save called \"{0}\".", slot));
        try
        {
            using var gz = new GZipStream(File.OpenRead(path), CompressionMode.Decompress);
            return JsonNode.Parse(gz)?.AsObject() ?? throw new InvalidDataException("empty");
        }
        catch (Exception e) when (e is IOException or InvalidDataException or JsonException or InvalidOperationException)
        {
            throw new SaveException(Loc.T("The file is damaged or not a save."), e);
        }
    }

    /// <summary>
    /// A slot's summary, parsed from the start of the file alone, since Document writes it before
    /// the camp; a file where it isn't found there is read whole, which also gives Read's errors.
    /// </summary>
    static JsonObject ReadMeta(string slot)
    {
        try
        {
            using var gz = new GZipStream(File.OpenRead(PathOf(slot)), CompressionMode.Decompress);
            var buf = new byte[16384];
            int n = 0, got;
            while (n < buf.Length && (got = gz.Read(buf, n, buf.Length - n)) > 0) n += got;
            var r = new Utf8JsonReader(buf.AsSpan(0, n), n < buf.Length, default);
            if (r.Read() && r.TokenType == JsonTokenType.StartObject)
                while (r.Read() && r.TokenType == JsonTokenType.PropertyName)
                {
                    bool meta = r.ValueTextEquals("meta");
                    if (!r.Read()) break;
                    long start = r.TokenStartIndex;
                    if (!r.TrySkip()) break;
                    if (meta && r.TokenType == JsonTokenType.EndObject)
                        return JsonNode.Parse(buf.AsSpan((int)start, (int)(r.BytesConsumed - start)))!.AsObject();
                }
        }
        catch (Exception e) when (e is IOException or InvalidDataException or JsonException) { }
        return J.O(Read(slot), "meta") ?? throw new SaveException(Loc.T("The file has no camp in it."));
    }

    /// <summary>Loads a slot; throws SaveException when it can't.</summary>
    public static World Load(string slot, out JsonObject? view) => FromDocument(Read(slot), out view);

    /// <summary>Loads a slot; null with the reason in error when it can't.</summary>
    public static World? TryLoad(string slot, out JsonObject? view, out string? error)
    {
        view = null; error = null;
        try { return Load(slot, out view); }
        catch (Exception e) { error = e is SaveException ? e.Message : Loc.F("The save couldn't be loaded: {0}", e.Message); return null; }
    }

    /// <summary>Every save in Dir, newest first, each with its summary or the reason it can't be read.</summary>
    public static List<SaveInfo> List()
    {
        var all = new List<SaveInfo>();
        if (!Directory.Exists(Dir)) return all;
        foreach (var path in Directory.GetFiles(Dir, "*" + Ext))
        {
            var s = new SaveInfo { Slot = Path.GetFileNameWithoutExtension(path), Saved = File.GetLastWriteTime(path) };
            try
            {
                var m = ReadMeta(s.Slot);
                s.MapId = J.S(m, "map", "") ?? ""; s.Camp = J.S(m, "camp", "") ?? "";
                s.Day = J.I(m, "day", 1); s.Hour = J.F(m, "hour"); s.Guests = J.I(m, "guests");
                s.Money = J.F(m, "money"); s.Rating = J.F(m, "rating"); s.Ok = true;
            }
            catch (SaveException e) { s.Error = e.Message; }
            all.Add(s);
        }
        all.Sort((a, b) => b.Saved.CompareTo(a.Saved));
        return all;
    }

    /// <summary>The newest save that can be loaded, or null.</summary>
    public static SaveInfo? Latest() => List().Find(s => s.Ok);
}

/// <summary>What the slot list shows of one save without loading it.</summary>
public sealed class SaveInfo
{
    /// <summary>The slot, which is also the file name.</summary>
    public string Slot = "";
    /// <summary>False when the file can't be read; Error says why.</summary>
    public bool Ok;
    public string Error = "", MapId = "", Camp = "";
    public int Day, Guests;
    public float Hour, Money, Rating;
    /// <summary>When the file was written, local time.</summary>
    public DateTime Saved;

    /// <summary>The name shown: the slot, or the autosave and quicksave under their own names.</summary>
    public string Label => Slot switch { "autosave" => Loc.T("Autosave"), "quicksave" => Loc.T("Quicksave"), _ => Slot };
}
