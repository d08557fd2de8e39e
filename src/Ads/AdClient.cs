/*
 * Holds adverts for the ad slots. Each Ad carries its picture, text, addresses and the era it was
 * requested in. Each AdSlot keeps the last advert it was given and forwards requests, reports and
 * page opens to the ad client.
 */
using Godot;

namespace CampingManager.Ads;

/// One advert in hand. `Era` ties it to the ad client's era it was asked in, so a stale advert is
/// never shown.
public sealed class Ad
{
    /// The picture, decoded from the fetched bytes the first time it is drawn.
    public ImageTexture Picture => _picture ??= AdClient.Decode(Bytes);
    internal byte[] Bytes;
    ImageTexture _picture;
    public Vector2 Size;
    public string Label;
    public string Alt;
    public string Click;
    public string Info;
    public string Impression;
    public float ViewableSeconds;
    public string Lang;
    /// True once this advert's impression has been reported.
    public bool Reported { get; internal set; }
    internal double Since;
    internal int Era;
}

/// One place in a scene that can show an advert, holding the one it was last given.
public sealed class AdSlot
{
    public readonly AdPlace Place;

    Ad _ad;
    internal bool Asking;
    internal double NextAsk;
    internal int AskedIn = -1;

    public AdSlot(AdPlace place) => Place = place;

    /// Null unless ads are on and the advert belongs to the current era.
    public Ad Ad => _ad != null && AdClient.On && _ad.Era == AdClient.Instance.Era ? _ad : null;

    internal void Set(Ad ad) => _ad = ad;

    /// Asks the ad client for an advert for this place.
    public void Want() => AdClient.Instance?.Ask(this);

    /// Reports that the player has seen the advert on show.
    public void Seen() => AdClient.Instance?.Report(Ad);

    /// Opens the advert's own page.
    public void Open() => AdClient.OpenPage(Ad?.Click);

    /// <summary>
    /// Works like Open but uses the advert's Info address.
    /// </summary>
    public void OpenInfo() => AdClient.OpenPage(Ad?.Info);
}
