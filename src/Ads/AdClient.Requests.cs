/*
 * The client for the ad server. Start reads the server and each place's ad spot from the command
 * line; the player's answer comes from Settings, and nothing is asked for or reported unless it is
 * a yes to real ads. A slot asks once per era for its place, and again only after a while; every
 * change of the answer starts a new era, so the adverts in hand are dropped at once. Adverts,
 * pictures and seen reports go over plain HTTP with no more than the game's user agent. A picture
 * is decoded only when it is drawn, so every rule here runs without the engine.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using Godot;
using HttpClient = System.Net.Http.HttpClient;

namespace CampingManager.Ads;

/// <summary>
/// Fetches adverts for the slots from the ad server, reports the ones seen and opens the pages
/// of the ones clicked. There is one at a time, in <see cref="Instance"/>.
/// </summary>
public sealed class AdClient
{
    /// <summary>Where the ad server is looked for without --ad-server: this machine, where the
    /// stand-in in stubs/AdServer listens.</summary>
    public const string DefaultServer = "http://localhost:5611";

    /// <summary>Seconds before a slot asks again after an answer, and after a failure.</summary>
    private const double Refresh = 600, Retry = 120;

    public static AdClient Instance { get; private set; }

    /// <summary>True once the client runs, so the ads question and its menu entries exist.</summary>
    public static bool Available => Instance != null;

    /// <summary>The player has not answered yet: the question comes before anything else.</summary>
    public static bool MustAsk => Available && Settings.Ads == AdChoice.NotAsked;

    /// <summary>Real ads are wanted: only then is anything sent.</summary>
    public static bool On => Available && Settings.Ads == AdChoice.Real;

    /// <summary>Whether an advert counts as seen only while the window has focus; a test turns
    /// this off.</summary>
    public static bool NeedsFocus = true;

    /// <summary>Opens a page in the player's browser; a test puts a recorder here.</summary>
    public static Func<string, Error> Browser = url => OS.ShellOpen(url);

    /// <summary>The game, its version and the kind of system, and nothing about the player.</summary>
    public static readonly string UserAgent =
        $"TentTycoon/{typeof(AdClient).Assembly.GetName().Version?.ToString(3)} ({RuntimeInformation.OSDescription}; {RuntimeInformation.OSArchitecture})";

    private static readonly Stopwatch Clock = Stopwatch.StartNew();

    /// <summary>Raised each time the player's answer changes; an advert is shown only in the era
    /// it was asked in.</summary>
    public int Era { get; private set; }

    private readonly string _server;
    private readonly Dictionary<AdPlace, string> _spots = new();
    private readonly HttpClient _http = new() { Timeout = TimeSpan.FromSeconds(15) };
    /// <summary>Pictures by address, so that adverts sharing a picture fetch it once.</summary>
    private readonly Dictionary<string, Task<byte[]>> _pictures = new();

    private AdClient(string server)
    {
        _server = server.TrimEnd('/');
        _http.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", UserAgent);
        // Each place asks under its own name unless the arguments give it a spot.
        foreach (AdPlace place in Enum.GetValues<AdPlace>()) _spots[place] = Section(place);
    }

    /// <summary>
    /// Starts the client with --ad-server URL and any number of --ad-spot Place:id. In its
    /// <paramref name="adsOnly"/> form, for tool runs, it starts only when a server is named.
    /// A <paramref name="fresh"/> start replaces a client already running; otherwise that one is
    /// kept. The client stops when <paramref name="host"/> leaves the tree.
    /// </summary>
    public static void Start(Node host, string[] args, bool adsOnly = false, bool fresh = true)
    {
        int at = Array.IndexOf(args, "--ad-server");
        string server = at >= 0 && at + 1 < args.Length ? args[at + 1] : null;
        if (adsOnly && server == null) return;
        if (Instance != null && !fresh) return;
        Instance?.Stop();
        var client = new AdClient(server ?? DefaultServer);
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] != "--ad-spot") continue;
            string[] pair = args[i + 1].Split(':', 2);
            if (pair.Length == 2 && Enum.TryParse(pair[0], true, out AdPlace place)) client._spots[place] = pair[1];
        }
        Settings.AdsChanged += client.Changed;
        if (host != null) host.TreeExiting += client.Stop;
        Instance = client;
    }

    private void Changed() => Era++;

    private void Stop()
    {
        Settings.AdsChanged -= Changed;
        _http.CancelPendingRequests();
        if (Instance == this) Instance = null;
    }

    /// <summary>The picture size, in pixels, of the adverts for a place.</summary>
    public static Vector2 SizeOf(AdPlace place) => place switch
    {
        AdPlace.Roadside => new Vector2(970, 250),
        AdPlace.Shelter => new Vector2(300, 600),
        AdPlace.Cinema => new Vector2(336, 280),
        AdPlace.Report => new Vector2(300, 250),
        _ => new Vector2(728, 90),      // the long boards on buses and by the racetrack
    };

    /// <summary>
    /// Asks the server for an advert for the slot's place: only with real ads on, never twice at
    /// once, and once per era until the answer is old.
    /// </summary>
    public void Ask(AdSlot slot)
    {
        double now = Clock.Elapsed.TotalSeconds;
        if (!On || slot.Asking || (slot.AskedIn == Era && now < slot.NextAsk)) return;
        slot.Asking = true;
        _ = Fetch(slot, _spots[slot.Place], Era);
    }

    private async Task Fetch(AdSlot slot, string spot, int era)
    {
        Ad ad = null;
        bool answered = false;
        try
        {
            string json = await _http.GetStringAsync(
                $"{_server}/serve/app/{Uri.EscapeDataString(spot)}?lang={Uri.EscapeDataString(Loc.Code)}&section={Section(slot.Place)}");
            ad = await Read(json, slot.Place);
            answered = true;
        }
        // A server that fails or answers nonsense leaves the sign with its own.
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException or JsonException
                                      or InvalidOperationException or KeyNotFoundException or FormatException) { }
        slot.Asking = false;
        // Switched off or on again meanwhile: the answer belongs to nobody.
        if (era != Era) return;
        slot.AskedIn = era;
        slot.NextAsk = Clock.Elapsed.TotalSeconds + (answered ? Refresh : Retry);
        if (!answered) return;
        if (ad != null) { ad.Era = era; ad.Since = Clock.Elapsed.TotalSeconds; }
        slot.Set(ad);
    }

    /// <summary>The server's answer as an advert with its picture, or null when it has none.</summary>
    private async Task<Ad> Read(string json, AdPlace place)
    {
        using JsonDocument doc = JsonDocument.Parse(json);
        JsonElement root = doc.RootElement;
        if (!root.TryGetProperty("ad", out JsonElement a) || a.ValueKind != JsonValueKind.Object) return null;
        string Text(JsonElement e, string name) =>
            e.TryGetProperty(name, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
        Vector2 size = SizeOf(place);
        if (root.TryGetProperty("format", out JsonElement f) && f.ValueKind == JsonValueKind.Object)
            size = new Vector2(f.GetProperty("width").GetSingle(), f.GetProperty("height").GetSingle());
        string label = Text(root, "label");
        var ad = new Ad
        {
            Size = size,
            // An advert always says that it is one, in the game's words if not in its own.
            Label = string.IsNullOrWhiteSpace(label) ? Loc.T("Ad") : label,
            Alt = Text(a, "altText"),
            Click = Text(a, "clickUrl"),
            Info = Text(a, "infoUrl"),
            Impression = Text(a, "impressionUrl"),
            ViewableSeconds = a.TryGetProperty("viewableMilliseconds", out JsonElement ms) ? ms.GetSingle() / 1000f : 1f,
            Lang = Text(a, "language"),
        };
        ad.Bytes = await Picture(Full(Text(a, "imageUrl") ?? throw new FormatException("an advert without a picture")));
        return ad;
    }

    private async Task<byte[]> Picture(string url)
    {
        Task<byte[]> fetch;
        lock (_pictures)
            if (!_pictures.TryGetValue(url, out fetch)) _pictures[url] = fetch = _http.GetByteArrayAsync(url);
        try { return await fetch; }
        // A picture that failed is fetched anew the next time.
        catch (Exception) { lock (_pictures) _pictures.Remove(url); throw; }
    }

    /// <summary>Tells the server that an advert was seen; each advert only once.</summary>
    public void Report(Ad ad)
    {
        if (ad == null || ad.Reported || !On || ad.Era != Era || ad.Impression == null) return;
        ad.Reported = true;
        _ = Post(Full(ad.Impression));
    }

    private async Task Post(string url)
    {
        try { using HttpResponseMessage _ = await _http.PostAsync(url, null); }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException) { }
    }

    /// <summary>Opens an advert's page, through the ad server where the address is its own.</summary>
    public static void OpenPage(string url)
    {
        if (url == null || Instance == null) return;
        Browser(Instance.Full(url));
    }

    private string Full(string url) => url.Contains("://") ? url : _server + url;

    private static string Section(AdPlace place) => place.ToString().ToLowerInvariant();

    /// <summary>Makes a texture of a fetched PNG, JPEG or WebP picture; null when it is none.</summary>
    internal static ImageTexture Decode(byte[] data)
    {
        if (data == null) return null;
        var image = new Image();
        Error e = data.Length > 1 && data[0] == 0x89 ? image.LoadPngFromBuffer(data)
            : data.Length > 1 && data[0] == 0xFF ? image.LoadJpgFromBuffer(data)
            : image.LoadWebpFromBuffer(data);
        return e == Error.Ok ? ImageTexture.CreateFromImage(image) : null;
    }
}
