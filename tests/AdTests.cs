/*
 * Tests of the ad client against a small ad server of the test's own on this machine: a slot's
 * advert is fetched, reported once and opened through the server; nothing is sent without a yes,
 * and switching off drops the advert at once; a place without an advert or a failing server is
 * asked once, and an advert without a label gets the game's own.
 */
using System.Net;
using System.Text;
using CampingManager.Ads;
using Xunit;

namespace CampingManager.Tests;

public sealed class AdTests : IDisposable
{
    enum Mood { Ad, NoAd, Broken, NoLabel }

    sealed record Call(string Method, string Path, string Query, string Agent);

    readonly HttpListener _server;
    readonly List<Call> _calls = [];
    readonly string _url;
    volatile Mood _mood;
    int _token;

    /// <summary>Starts the test's server on a free port and the client against it, unanswered.</summary>
    public AdTests()
    {
        for (int port = 5711; ; port++)
        {
            _server = new HttpListener();
            _server.Prefixes.Add($"http://localhost:{port}/");
            try { _server.Start(); _url = $"http://localhost:{port}"; break; }
            catch (HttpListenerException) when (port < 5760) { }
        }
        new Thread(Serve) { IsBackground = true }.Start();
        Settings.SetAds(AdChoice.NotAsked);
        AdClient.Start(null!, ["--ad-server", _url, "--ad-spot", "Roadside:0042"]);
    }

    public void Dispose() => _server.Stop();

    void Serve()
    {
        while (_server.IsListening)
        {
            HttpListenerContext c;
            try { c = _server.GetContext(); } catch (Exception) { return; }
            string path = c.Request.Url!.AbsolutePath;
            lock (_calls) _calls.Add(new Call(c.Request.HttpMethod, path, c.Request.Url.Query, c.Request.UserAgent ?? ""));
            byte[] body = [];
            if (_mood == Mood.Broken) c.Response.StatusCode = 500;
            else if (path == "/serve/app/imp") c.Response.StatusCode = 204;
            else if (path == "/media/board.png") body = [0x89, 0x50, 0x4E, 0x47];
            else if (path.StartsWith("/serve/app/"))
            {
                int t = Interlocked.Increment(ref _token);
                string ad = _mood == Mood.NoAd ? "null" : $$"""
                    {"imageUrl":"/media/board.png","altText":"A test banner","clickUrl":"/serve/click?t={{t}}",
                     "infoUrl":"/ad-info/booking","impressionUrl":"/serve/app/imp?t={{t}}","viewableMilliseconds":1500}
                    """;
                string label = _mood == Mood.NoLabel ? "" : "Anzeige";
                body = Encoding.UTF8.GetBytes($$"""{"format":{"width":970,"height":250},"label":"{{label}}","ad":{{ad}}}""");
            }
            else c.Response.StatusCode = 404;
            c.Response.OutputStream.Write(body);
            c.Response.Close();
        }
    }

    List<Call> Calls(string prefix = "/")
    {
        lock (_calls) return _calls.Where(c => c.Path.StartsWith(prefix)).ToList();
    }

    static bool Until(Func<bool> done)
    {
        for (int i = 0; i < 250 && !done(); i++) Thread.Sleep(20);
        return done();
    }

    /// <summary>Waits a little more, for anything that should not come.</summary>
    static void Settle() => Thread.Sleep(300);

    [Fact]
    public void ARealAdIsFetchedReportedOnceAndOpenedThroughTheServer()
    {
        Assert.True(AdClient.MustAsk);
        Settings.SetAds(AdChoice.Real);
        var slot = new AdSlot(AdPlace.Roadside);
        slot.Want();
        Assert.True(Until(() => slot.Ad != null));

        Call ask = Assert.Single(Calls("/serve/app/"));
        Assert.Equal(("GET", "/serve/app/0042", "?lang=en&section=roadside"), (ask.Method, ask.Path, ask.Query));
        Assert.Equal(AdClient.UserAgent, ask.Agent);
        Assert.StartsWith("TentTycoon/", ask.Agent);
        Assert.EndsWith(")", ask.Agent);
        Assert.Equal(("Anzeige", "A test banner", 970f, 1.5f), (slot.Ad!.Label, slot.Ad.Alt, slot.Ad.Size.X, slot.Ad.ViewableSeconds));

        // Asked once in this era, and a second sign with the same picture does not fetch it again.
        slot.Want();
        var other = new AdSlot(AdPlace.Roadside);
        other.Want();
        Assert.True(Until(() => other.Ad != null));
        Assert.Equal(2, Calls("/serve/app/").Count);
        Assert.Single(Calls("/media/"));

        slot.Seen();
        slot.Seen();
        Assert.True(Until(() => Calls("/serve/app/imp").Count > 0));
        Settle();
        Call seen = Assert.Single(Calls("/serve/app/imp"));
        Assert.Equal(("POST", "?t=1"), (seen.Method, seen.Query));
        Assert.True(slot.Ad.Reported);

        var opened = new List<string>();
        AdClient.Browser = url => { opened.Add(url); return Godot.Error.Ok; };
        slot.Open();
        slot.OpenInfo();
        Assert.Equal([_url + "/serve/click?t=1", _url + "/ad-info/booking"], opened);
    }

    [Fact]
    public void NothingIsSentWithoutAYesAndSwitchingOffDropsTheAdAtOnce()
    {
        var slot = new AdSlot(AdPlace.Shelter);
        slot.Want();
        Settings.SetAds(AdChoice.MadeUp);
        slot.Want();
        Settle();
        Assert.Empty(Calls());
        Assert.False(AdClient.MustAsk || AdClient.On);

        Settings.SetAds(AdChoice.Real);
        slot.Want();
        Assert.True(Until(() => slot.Ad != null));
        Assert.Equal("/serve/app/shelter", Calls("/serve/app/")[0].Path);
        Ad ad = slot.Ad!;

        Settings.SetAds(AdChoice.MadeUp);
        Assert.Null(slot.Ad);
        int before = Calls().Count;
        slot.Want();
        AdClient.Instance.Report(ad);
        Settle();
        Assert.Equal(before, Calls().Count);

        // Back on is a new era: the old advert stays gone until the slot has asked again.
        Settings.SetAds(AdChoice.Real);
        Assert.Null(slot.Ad);
        slot.Want();
        Assert.True(Until(() => slot.Ad != null && slot.Ad != ad));
    }

    [Fact]
    public void ANoAdOrAFailingServerIsAskedOnceAndAnAdWithoutLabelGetsTheGames()
    {
        Settings.SetAds(AdChoice.Real);
        foreach (Mood mood in new[] { Mood.NoAd, Mood.Broken })
        {
            _mood = mood;
            var slot = new AdSlot(AdPlace.Track);
            int before = Calls().Count;
            slot.Want();
            Assert.True(Until(() => Calls().Count > before));
            Settle();
            slot.Want();
            Settle();
            Assert.Equal(before + 1, Calls().Count);
            Assert.Null(slot.Ad);
        }

        _mood = Mood.NoLabel;
        var bare = new AdSlot(AdPlace.Cinema);
        bare.Want();
        Assert.True(Until(() => bare.Ad != null));
        Assert.Equal("Ad", bare.Ad!.Label);
    }
}
