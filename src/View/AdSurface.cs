/*
 * Drives an in-world ad board: each frame it swaps the displayed picture when the slot's ad
 * changes and rescales the label toward a readable screen size, and about every tenth of a second
 * it measures how much of the screen the board covers. Show builds the fitted picture and label
 * and sets the label's growth limit, which FitLabel then uses. ScreenShare clips the projected
 * quad with AreaInside, and Covered checks the interface. A board that fills enough of the screen
 * asks its slot for an ad, and one that stays readable without a break for the ad's viewable time
 * reports it as seen.
 */
using System;
using System.Collections.Generic;
using CampingManager.Ads;
using CampingManager.UI;
using Godot;

namespace CampingManager.View;

/// <summary>
/// An advertising board in the world. It shows the slot's ad fitted to its frame, with the
/// ad's label on a quad of its own, or a made-up ad of the game's own when there is none.
///
/// A board is only counted as seen while enough of it is on screen, facing the camera, not
/// hidden under the interface and with its label large enough to read.
/// </summary>
public sealed partial class AdSurface : Node3D
{
    /// <summary>
    /// Screen shares: at NearSize of the visible area the slot is asked for an ad, and from
    /// ReadableSize the view time starts counting.
    /// </summary>
    public const float NearSize = 0.004f;
    public const float ReadableSize = 0.015f;
    private const float LeastFacing = 0.5f;
    /// <summary>
    /// Label sizes in screen pixels: FitLabel aims for LabelType, and below LeastLabelType the view
    /// time is not counted.
    /// </summary>
    public const float LabelType = 12.0f;
    public const float LeastLabelType = 11.0f;
    /// <summary>
    /// Limits on label growth as shares of the picture's height and width; MadeUp reuses them for
    /// its own text.
    /// </summary>
    private const float LabelMostHeight = 0.40f;
    private const float LabelMostWidth = 0.9f;
    /// <summary>
    /// The share of the label quad's height taken by its text.
    /// </summary>
    private const float TypeInLabel = 0.68f;
    /// <summary>
    /// Seconds between visibility checks; frames in between only add to the elapsed time.
    /// </summary>
    private const float LookEvery = 0.1f;

    public readonly AdSlot Slot;
    public readonly float Width;
    public readonly float Height;

    public float OnScreen { get; private set; }
    public float LabelOnScreen { get; private set; }
    /// <summary>
    /// Optional extra condition for showing the slot's ad; null allows it.
    /// </summary>
    public Func<bool>? When;
    /// <summary>
    /// Read only when Show builds a picture, so a change takes effect with the next ad.
    /// </summary>
    public float Glow;

    private readonly Game _game;
    private readonly Node3D? _own;
    private Node3D? _real;
    private Node3D? _label;
    /// <summary>
    /// Unscaled label height in metres and the largest scale FitLabel may give it, both set by
    /// Show.
    /// </summary>
    private float _labelHeight;
    private float _labelMost;
    private Ad? _shown;
    /// <summary>
    /// Time the board has stayed readable without a break, and time since the last check.
    /// </summary>
    private float _seenFor;
    private float _sinceLook;

    public Ad? Shown => _shown;

    public AdSurface(Game game, AdSlot slot, float width, float height, MadeUpAd? own = null)
    {
        _game = game;
        Slot = slot;
        Width = width;
        Height = height;
        // Without a made-up ad _own stays null, so a board with no paid ad shows nothing.
        if (own == null) return;
        _own = MadeUp(own, width, height);
        AddChild(_own);
    }

    public override void _Process(double delta)
    {
        // When not allowed, the ad is treated as null, so the made-up ad shows instead and nothing
        // is counted.
        bool can = _game is not null && _game.Interactive && (When?.Invoke() ?? true);
        Ad? ad = can ? Slot.Ad : null;
        // Compared by reference, so the picture is rebuilt only when the slot hands over a
        // different ad object.
        if (!ReferenceEquals(ad, _shown)) Show(ad);
        // Runs every frame so the label follows the camera; the check below uses the LabelOnScreen
        // it leaves.
        FitLabel();

        _sinceLook += (float)delta;
        if (_sinceLook < LookEvery) return;

        // The whole gap since the last check is credited, so a slow frame counts in full.
        float looked = _sinceLook;
        _sinceLook = 0f;
        OnScreen = can && IsVisibleInTree() && Watched() ? ScreenShare() : 0f;
        // Covered runs only after ScreenShare returned a share, which needs a camera, so its
        // camera is not null here.
        if (OnScreen >= NearSize && Covered()) OnScreen = 0f;      // hidden under the interface
        if (OnScreen >= NearSize) Slot.Want();
        // Any failed condition resets the time, so the ad must stay readable without a break; with
        // a viewable time of 1 second, about ten passing checks in a row reach Slot.Seen.
        if (_shown == null || _shown.Reported || OnScreen < ReadableSize || LabelOnScreen < LeastLabelType)
        { _seenFor = 0f; return; }
        _seenFor += looked;
        if (_seenFor >= _shown.ViewableSeconds) Slot.Seen();
    }

    /// True when the picture can be seen at all: where the ad client needs focus, the window
    /// must be focused and not minimized.
    public static bool Watched() =>
        !AdClient.NeedsFocus ||
        (DisplayServer.WindowIsFocused() && DisplayServer.WindowGetMode() != DisplayServer.WindowMode.Minimized);

    private void Show(Ad? ad)
    {
        _shown = ad;
        _seenFor = 0f;
        // QueueFree removes the old picture and its label at the end of the frame; the references
        // are cleared at once.
        _real?.QueueFree();
        _real = _label = null;
        if (_own != null) _own.Visible = ad == null;
        if (ad == null) return;

        // Fit the frame, not stretch the picture: some boards are wider than they are tall
        // and a paid-for ad is not worth seeing badly for it.
        float fit = Mathf.Min(Width / ad.Size.X, Height / ad.Size.Y);
        // E.g. an 800x800 picture on a 4x2 board: fit is min(0.005, 0.0025) = 0.0025, giving a 2x2
        // quad centred in the frame.
        Vector2 size = ad.Size * fit;
        ShaderMaterial mat = new() { Shader = Shaders.AdPicture };
        mat.SetShaderParameter("picture", ad.Picture);
        mat.SetShaderParameter("glow", Glow);
        _real = new Node3D();
        AddChild(_real);
        // Picture, label back and text sit 0.01, 0.02 and 0.03 in front of the board so they do
        // not z-fight with it or with each other.
        _real.AddChild(new MeshInstance3D
        {
            Mesh = new QuadMesh { Size = size, Material = mat },
            CastShadow = GeometryInstance3D.ShadowCastingSetting.Off,
            Position = new Vector3(0f, 0f, 0.01f),
        });
        // The label sits on a quad of its own at the picture's top right corner, sized from
        // the picture's area; FitLabel scales it up later, no further than _labelMost allows.
        float em = MathF.Sqrt(size.X * size.Y) * 0.07f;       // the word's height
        // Text is drawn at font size 48, so this pixel size makes it 0.68 of em tall; for the 2x2
        // picture em is 0.14 and px is about 0.00198.
        float px = em * TypeInLabel / 48f;                    // ...as metres of mesh
        // Measured text width plus 0.3 em of margin on either side.
        float width = Ui.Bold.GetStringSize(ad.Label, fontSize: 48).X * px + em * 0.6f;
        // The label node sits on the corner and the quad is offset down and left from it, so
        // scaling the node grows the label into the picture while the corner stays put.
        _label = new Node3D { Position = new Vector3(size.X * 0.5f, size.Y * 0.5f, 0.02f) };
        _real.AddChild(_label);
        Vector3 at = new(-width * 0.5f, -em * 0.5f, 0f);
        _label.AddChild(new MeshInstance3D
        {
            Mesh = new QuadMesh { Size = new Vector2(width, em), Material = LabelBack },
            CastShadow = GeometryInstance3D.ShadowCastingSetting.Off,
            Position = at,
        });
        _label.AddChild(Text(ad.Label, at + new Vector3(0f, 0f, 0.01f), px, AdView.LabelInk, Ui.Bold));
        _labelHeight = em;
        // Largest scale keeping the label within 40% of the picture's height and 90% of its width,
        // but never below 1; for the 2x2 picture the height bound is 0.8 / 0.14, about 5.7.
        _labelMost = MathF.Max(1f, MathF.Min(size.Y * LabelMostHeight / em, size.X * LabelMostWidth / width));
    }

    /// Scales the label so that it reads at LabelType on screen, within its limits, and
    /// records how large it then appears.
    private void FitLabel()
    {
        LabelOnScreen = 0f;
        if (_label == null || !IsVisibleInTree() || GetViewport().GetCamera3D() is not Camera3D cam) return;
        Vector3 top = _label.GlobalPosition;
        // Uses the unscaled height, so the reading below is the size before grow is applied.
        Vector3 bottom = top - GlobalTransform.Basis.Y * _labelHeight;
        if (cam.IsPositionBehind(top) || cam.IsPositionBehind(bottom)) return;
        // Projected label height in pixels times the text share gives the text's height on screen.
        float reading = cam.UnprojectPosition(top).DistanceTo(cam.UnprojectPosition(bottom))
            * TypeInLabel;
        if (reading <= 0f) return;
        // E.g. text reading 4 pixels gets grow 3 and shows at 12; if _labelMost is 2 it stops at
        // 8, below LeastLabelType, and the view is not counted. Text already at 20 pixels stays at
        // scale 1.
        float grow = Mathf.Clamp(LabelType / reading, 1f, _labelMost);
        _label.Scale = new Vector3(grow, grow, 1f);
        LabelOnScreen = reading * grow;
    }

    /// <summary>
    /// Created once on first use and shared by every label.
    /// </summary>
    private static StandardMaterial3D LabelBack => field ??= new StandardMaterial3D
    {
        AlbedoColor = Colors.White,
        ShadingMode = BaseMaterial3D.ShadingModeEnum.Unshaded,
    };

    /// <summary>
    /// Pixel size times the fixed font size of 48 sets the text's height in metres.
    /// </summary>
    private static Label3D Text(string text, Vector3 pos, float px, Color ink, Font font) => new()
    {
        Text = text,
        Position = pos,
        PixelSize = px,
        FontSize = 48,
        Font = font,
        Modulate = ink,
        OutlineSize = 0,
        Shaded = false,
        DoubleSided = false,
        AlphaCut = Label3D.AlphaCutMode.OpaquePrepass,
        HorizontalAlignment = HorizontalAlignment.Center,
        VerticalAlignment = VerticalAlignment.Center,
        CastShadow = GeometryInstance3D.ShadowCastingSetting.Off,
    };

    // The backing material of a made-up ad, shared by every board with the same colour.
    private static readonly Dictionary<Color, ShaderMaterial> Boards = new();

    private static Node3D MadeUp(MadeUpAd ad, float w, float h)
    {
        Node3D root = new();
        ShaderMaterial mat;
        // Keyed by colour, so boards of one colour share a material; the cache is static and
        // outlives any board.
        if (!Boards.TryGetValue(ad.Back, out mat!))
        {
            mat = new ShaderMaterial { Shader = Shaders.AdPicture };
            mat.SetShaderParameter("picture", Mats.Flat(ad.Back));
            Boards[ad.Back] = mat;
        }
        root.AddChild(new MeshInstance3D
        {
            Mesh = new QuadMesh { Size = new Vector2(w, h), Material = mat },
            CastShadow = GeometryInstance3D.ShadowCastingSetting.Off,
            Position = new Vector3(0f, 0f, 0.01f),
        });
        // Sizes the text to fit 90% of the board's width and the given room in height, and caps
        // its 48-pixel font height at max metres.
        void Fit(string english, float y, float room, float max, Color ink, Font font)
        {
            string text = Loc.T(english);            // the game is in the player's language
            Vector2 drawn = font.GetMultilineStringSize(text, HorizontalAlignment.Center, fontSize: 48);
            // On a 4x2 board a lone head measuring 300x60 gets min(0.012, 0.03, 0.0258) = 0.012,
            // so its width sets its size.
            float grow = MathF.Min(MathF.Min(w * LabelMostWidth / drawn.X, room / drawn.Y), max / 48f);
            root.AddChild(Text(text, new Vector3(0f, y, 0.02f), grow, ink, font));
        }
        // Alone, the head is centred; with a second line the head sits above centre and the line
        // below it, each with its own band of height.
        if (ad.Line == null)
        {
            Fit(ad.Head, 0f, h * LabelMostWidth, h * 0.62f, ad.Ink, Ui.Title);
        }
        else
        {
            Fit(ad.Head, h * 0.13f, h * 0.55f, h * LabelMostHeight, ad.Ink, Ui.Title);
            Fit(ad.Line, -h * 0.29f, h * 0.28f, h * 0.17f, ad.Ink, Ui.Bold);
        }
        return root;
    }

    /// How much of the screen the board fills: the share of the visible rect its quad covers
    /// while it faces the camera, and only while at least half of the quad is on screen.
    private unsafe float ScreenShare()
    {
        if (GetViewport().GetCamera3D() is not Camera3D cam) return 0f;
        Transform3D xf = GlobalTransform;
        Vector3 fromCam = cam.GlobalPosition - xf.Origin;
        // The board faces +Z; a dot product below 0.5 means the camera is more than 60 degrees off
        // its front, or behind it.
        if (xf.Basis.Z.Normalized().Dot(fromCam.Normalized()) < LeastFacing) return 0f;
        Span<Vector2> quad = stackalloc Vector2[4];
        for (int i = 0; i < 4; i++)
        {
            Vector3 p = xf * new Vector3(Corners[i].X * Width, Corners[i].Y * Height, 0f);
            // A corner behind the camera would project wrongly, so the board counts as unseen.
            if (cam.IsPositionBehind(p)) return 0f;
            quad[i] = cam.UnprojectPosition(p);
        }
        Vector2 screen = GetViewport().GetVisibleRect().Size;
        float area = Area(quad);
        float inside = AreaInside(quad, screen);
        // E.g. a board covering 20000 pixels, 15000 of them inside a 1920x1080 screen, gives 15000
        // / 2073600 ≈ 0.0072: above NearSize, below ReadableSize. With only 9000 inside it gives
        // 0.
        return area > 0f && inside >= area * 0.5f ? inside / (screen.X * screen.Y) : 0f;
    }

    /// What of a quad is on the screen, as the area of what remains when it is clipped
    /// against one screen edge at a time.
    private static float AreaInside(ReadOnlySpan<Vector2> quad, Vector2 screen)
    {
        // Clipping a convex polygon against one edge adds at most one vertex, so after four edges
        // at most eight remain; the buffers have room for twelve.
        Span<Vector2> kept = stackalloc Vector2[12], next = stackalloc Vector2[12];
        quad.CopyTo(kept);
        int n = quad.Length;
        for (int side = 0; side < 4; side++)
        {
            // Distance inside the current edge: zero on it, negative beyond it.
            float Beyond(Vector2 p) => side switch
            {
                0 => p.X,
                1 => screen.X - p.X,
                2 => p.Y,
                _ => screen.Y - p.Y,
            };
            int m = 0;
            for (int i = 0; i < n; i++)
            {
                Vector2 a = kept[i], b = kept[(i + 1) % n];
                float ba = Beyond(a), bb = Beyond(b);
                if (ba >= 0f) next[m++] = a;
                // Where an edge crosses, the cut point is where Beyond is zero; e.g. values 30 and
                // -10 give 0.75 of the way from a to b.
                if (ba >= 0f != bb >= 0f) next[m++] = a.Lerp(b, ba / (ba - bb));
            }
            n = m;
            next[..n].CopyTo(kept);
        }
        // Fewer than three points means nothing is left on screen.
        return n < 3 ? 0f : Area(kept[..n]);
    }

    /// The area of a polygon whose points go round its rim in either direction.
    private static float Area(ReadOnlySpan<Vector2> points)
    {
        float twice = 0f;
        for (int i = 0; i < points.Length; i++) twice += points[i].Cross(points[(i + 1) % points.Length]);
        return MathF.Abs(twice) * 0.5f;
    }

    /// <summary>
    /// In order around the rim, so consecutive corners form the quad's edges for Area and clipping.
    /// </summary>
    private static readonly Vector2[] Corners =
    {
        new(-0.5f, -0.5f), new(0.5f, -0.5f), new(0.5f, 0.5f), new(-0.5f, 0.5f),
    };

    /// Whether the interface hides the board: five points on it - the centre and four
    /// inner points - are tested, and more than two covered counts as hidden.
    private bool Covered()
    {
        if (_game.Ui == null) return false;
        Camera3D cam = GetViewport().GetCamera3D();
        int covered = 0;
        // The centre plus the four points halfway from the centre toward each corner.
        foreach ((float u, float v) in new[] { (0f, 0f), (-0.25f, -0.25f), (0.25f, -0.25f),
                                               (-0.25f, 0.25f), (0.25f, 0.25f) })
            if (_game.Ui.Covers(cam.UnprojectPosition(GlobalTransform * new Vector3(u * Width, v * Height, 0f)))) covered++;
        return covered > 2;
    }

    /// Where a ray meets the board's plane, as a distance along it - or null when no ad is
    /// shown, the board is hidden, the ray comes from behind or misses the board.
    public float? Hit(Vector3 from, Vector3 dir)
    {
        if (_shown == null || !IsVisibleInTree()) return null;
        Transform3D inv = GlobalTransform.AffineInverse();
        // In local space the board is the plane Z = 0 with its front toward +Z.
        Vector3 o = inv * from, d = inv.Basis * dir;
        // An origin on or behind the plane, or a ray not heading toward the front, misses.
        if (o.Z <= 0f || d.Z >= -1e-5f) return null;
        // Lines keep their proportions under an affine map, so t is also the parameter of the
        // world ray; e.g. o.Z 3 and d.Z -0.5 give t = 6.
        float t = -o.Z / d.Z;
        Vector3 p = o + d * t;
        if (MathF.Abs(p.X) > Width * 0.5f || MathF.Abs(p.Y) > Height * 0.5f) return null;
        return t;
    }
}
