/*
 * Mirrors an AdSlot's current ad in a control and counts how long it has been viewable. Each
 * frame, _Process calls Refresh, which rebuilds the picture and label only when the slot hands
 * over a different ad object. The picture's clicks go to the slot's Open and the label's to
 * OpenInfo. Time adds up only while the ad is unreported, visible, watched and at least half
 * inside the viewport. Any break resets it to zero, so the viewable time must be unbroken.
 */
using System;
using CampingManager.Ads;
using CampingManager.View;
using Godot;

namespace CampingManager.UI;

/// <summary>
/// Shows a slot's ad and reports it seen once it has stayed at least half on
/// screen, while watched, for the ad's viewable time.
/// </summary>
public sealed partial class AdView : Control
{
    /// <summary>
    /// Dark enough to read, with the white panel behind it, on every frame.
    /// </summary>
    public static readonly Color LabelInk = new(0.23f, 0.26f, 0.31f);

    /// <summary>
    /// Largest size the ad may take; Refresh shrinks the ad to fit inside it.
    /// </summary>
    private readonly Vector2 _room;

    private readonly AdSlot _slot;
    private readonly TextureButton _picture;
    private readonly Button _label;

    private Ad _shown;
    /// <summary>
    /// Seconds of unbroken viewable time for _shown; reset whenever a condition fails or the ad
    /// changes.
    /// </summary>
    private float _seenFor;

    /// <summary>Owns its <paramref name="slot"/>'s clicks.</summary>
    public AdView(AdSlot slot, Vector2 room)
    {
        _slot = slot;
        _room = room;

        Visible = false;
        SizeFlagsHorizontal = SizeFlags.ShrinkCenter;
        SizeFlagsVertical = SizeFlags.ShrinkCenter;

        _picture = new TextureButton
        {
            IgnoreTextureSize = true,
            StretchMode = TextureButton.StretchModeEnum.Scale,
            TextureFilter = TextureFilterEnum.LinearWithMipmaps,
            FocusMode = FocusModeEnum.None,
            MouseDefaultCursorShape = CursorShape.PointingHand,
        };
        _picture.SetAnchorsAndOffsetsPreset(LayoutPreset.FullRect);
        _picture.Pressed += _slot.Open;
        AddChild(_picture);

        _label = Ui.Button("", _slot.OpenInfo, tooltip: Loc.T("About this ad"));
        // Dark ink on a white box, in every button state.
        foreach (string k in new[] { "normal", "hover", "pressed", "disabled" })
        {
            _label.AddThemeStyleboxOverride(k, Ui.Box(Colors.White, 0, 5));
        }
        foreach (string c in new[] { "font_color", "font_hover_color", "font_pressed_color", "font_disabled_color" })
        {
            _label.AddThemeColorOverride(c, LabelInk);
        }
        _label.SetAnchorsAndOffsetsPreset(LayoutPreset.TopRight);
        _label.GrowHorizontal = GrowDirection.Begin;
        AddChild(_label);
    }

    public Ad Shown => _shown;

    public override void _Ready() => Refresh();

    public override void _Process(double delta)
    {
        Refresh();
        if (_shown is null || _shown.Reported || !IsVisibleInTree() || !AdSurface.Watched() || !InView())
        {
            _seenFor = 0;
            return;
        }
        _seenFor += (float)delta;
        if (_seenFor >= _shown.ViewableSeconds)
        {
            // This runs again on every later frame until _shown.Reported turns true.
            _slot.Seen();
        }
    }

    /// <summary>Shows the slot's ad, or nothing when it has none.</summary>
    private void Refresh()
    {
        Ad ad = _slot.Ad;
        // This compares by reference: the same object keeps its count, while a new Ad instance
        // resets it even if its content is equal.
        if (ReferenceEquals(ad, _shown))
        {
            return;
        }
        _shown = ad;
        _seenFor = 0;

        // Half-seen is not seen: a slot that loses its ad loses what it was
        // counted toward, so the next one starts from nothing.
        Visible = ad is not null;
        if (ad is null)
        {
            return;
        }

        // Scaled down to fit the room, keeping its aspect; never scaled up.
        float fit = Mathf.Min(1f, Mathf.Min(_room.X / ad.Size.X, _room.Y / ad.Size.Y));
        CustomMinimumSize = (ad.Size * fit).Floor();

        _picture.TextureNormal = ad.Picture;
        _picture.TooltipText = ad.Alt;
        // An ad with no click target makes the picture a dead button, though it is still shown.
        _picture.Disabled = ad.Click is null;

        _label.Text = ad.Label;
        _label.Disabled = ad.Info is null;
    }

    /// <summary>Seen means on the glass, not in the tree.</summary>
    private bool InView()
    {
        Rect2 r = GetGlobalRect();
        // A 200x100 rect with 60 px past the viewport edge keeps 140x100 = 14000 ≥ 10000, so it
        // counts. A zero-area rect never does.
        return r.Area > 0 && r.Intersection(GetViewportRect()).Area >= r.Area * 0.5f;
    }
}
