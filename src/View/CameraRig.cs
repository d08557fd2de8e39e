/*
 * Drives a Godot camera that orbits a focus point on the terrain. Keyboard, screen-edge, mouse and
 * Follow input only change target values (_focusT, _yawT, _pitchT, _distT). Each _Process then
 * clamps the focus target, eases the current values toward the targets, and Apply places the
 * camera on a sphere around the focus, kept above the ground. Right-drag panning and cursor zoom
 * both rely on GroundHit, which marches a ray against terrain height. SetView with snap copies the
 * targets straight into the current values, so the camera jumps instead of easing.
 */
using System;
using Godot;
using CampingManager.Sim;

namespace CampingManager.View;

/// <summary>RTS-style orbit camera. Middle-mouse orbits, right-mouse pans, wheel zooms toward cursor.</summary>
public sealed partial class CameraRig : Node3D
{
    /// <summary>
    /// Pitch limits are in degrees. The distance limits bound wheel and PageUp/PageDown zoom.
    /// </summary>
    public const float MinDist = 8, MaxDist = 380, MinPitch = 25, MaxPitch = 80;

    /// <summary>
    /// While set, each frame's result supplies the X and Z of the focus target, and a null result
    /// clears it. Keyboard or edge panning, right-drag and LookAt also clear it.
    /// </summary>
    public Func<Vector3?>? Follow;
    /// <summary>
    /// Blocks only keyboard input; edge pan and mouse handling still run.
    /// </summary>
    public bool KeyboardBlocked;
    public bool EdgePan = true;
    /// <summary>
    /// When false, keyboard, edge pan and all mouse handling stop, but Follow and smoothing keep
    /// running.
    /// </summary>
    public bool UserControl = true;
    public Camera3D Camera { get; private set; } = null!;
    public Vector3 Focus => _focus;
    public float Distance => _dist;
    public float Yaw => _yaw;
    public float Pitch => _pitch;
    public bool IsPanning => _panning;

    private readonly World _w;
    private readonly TerrainView _terrain;
    private bool _mouseInside = true; // system cursor hot → edge-pan on

    /// <summary>
    /// Window enter and exit notifications set _mouseInside, which gates edge panning.
    /// </summary>
    public override void _Notification(int what)
    {
        if (what == NotificationWMMouseExit) _mouseInside = false;
        else if (what == NotificationWMMouseEnter) _mouseInside = true;
    }
    /// <summary>
    /// Current/target pairs; pitch is in degrees and is converted in Apply.
    /// </summary>
    private float _pitch = 52, _pitchT = 52, _dist = 70, _distT = 70;
    private bool _orbiting, _panning;
    private Vector2 _lastMouse;
    /// <summary>
    /// Ground point grabbed when a right-drag starts; each motion shifts the focus so this point
    /// stays under the cursor.
    /// </summary>
    private Vector3 _panAnchor;

    public CameraRig(World w, TerrainView terrain)
    {
        _w = w; _terrain = terrain;
        Name = "CameraRig";
    }

    public override void _Ready()
    {
        Camera = new Camera3D { Fov = 48, Near = 0.25f, Far = 1800, Current = true };
        AddChild(Camera);
        var center = _w.Reception != null ? _w.Reception.Center : _w.EntrancePoint;
        // Snapping makes the first rendered frame show this view without easing in from zero
        // values.
        SetView(center + new Vector3(2, 0, -12), Mathf.DegToRad(18), 48, MaxPitch, snap: true);
    }

    /// <summary>
    /// Yaw is in radians and pitch in degrees.
    /// </summary>
    public void SetView(Vector3 focus, float yaw, float pitchDeg, float dist, bool snap = false)
    {
        _focusT = focus; _yawT = yaw;
        _pitchT = Math.Clamp(pitchDeg, MinPitch, MaxPitch);
        // The distance cap here is 475, not MaxDist; a later wheel or PageUp/PageDown step clamps
        // it back to MaxDist.
        _distT = Math.Clamp(dist, MinDist, 475f);
        if (snap) { _focus = _focusT; _yaw = _yawT; _pitch = _pitchT; _dist = _distT; Apply(); }
    }

    /// <summary>
    /// Only the targets change, so the camera eases over. Y is zeroed because Apply derives the
    /// height from the terrain.
    /// </summary>
    public void LookAt(Vector3 p, float? dist = null)
    {
        Follow = null;
        _focusT = new Vector3(p.X, 0, p.Z);
        if (dist.HasValue) _distT = dist.Value;
    }

    private Vector3 _focus;
    private float _yaw;
    private float _yawT;
    private Vector3 _focusT;

    private bool Key(Key k) => Input.IsKeyPressed(k);

    public override void _Process(double delta)
    {
        // Caps the step at 0.1 s, so a 0.5 s hitch moves the camera as if 0.1 s had passed.
        float dt = (float)Math.Min(delta, 0.1);
        var viewport = GetViewport();

        // ---- keyboard ----
        Vector2 panIn = Vector2.Zero;
        if (!KeyboardBlocked && UserControl)
        {
            if (Key(Godot.Key.W) || Key(Godot.Key.Up)) panIn.Y -= 1;
            if (Key(Godot.Key.S) || Key(Godot.Key.Down)) panIn.Y += 1;
            if (Key(Godot.Key.A) || Key(Godot.Key.Left)) panIn.X -= 1;
            if (Key(Godot.Key.D) || Key(Godot.Key.Right)) panIn.X += 1;
            // Yaw turns at 1.6 rad/s and pitch at 30 degrees/s.
            if (Key(Godot.Key.Q)) _yawT -= dt * 1.6f;
            if (Key(Godot.Key.E)) _yawT += dt * 1.6f;
            if (Key(Godot.Key.Home)) _pitchT = Math.Clamp(_pitchT + dt * 30f, MinPitch, MaxPitch);
            if (Key(Godot.Key.End)) _pitchT = Math.Clamp(_pitchT - dt * 30f, MinPitch, MaxPitch);
            // Zoom is multiplicative: at 60 fps each PageUp frame cuts the distance by about 2.5%.
            if (Key(Godot.Key.Pageup)) _distT = Math.Clamp(_distT * (1 - dt * 1.5f), MinDist, MaxDist);
            if (Key(Godot.Key.Pagedown)) _distT = Math.Clamp(_distT * (1 + dt * 1.5f), MinDist, MaxDist);
        }
        // ---- edge pan (only when the cursor is genuinely inside the window) ----
        if (EdgePan && UserControl && _mouseInside && !_orbiting && !_panning && DisplayServer.WindowIsFocused())
        {
            var m = viewport.GetMousePosition();
            var sz = viewport.GetVisibleRect().Size;
            // The viewport can report mouse positions outside itself, so only in-bounds positions
            // count.
            if (m.X >= 0 && m.Y >= 0 && m.X <= sz.X && m.Y <= sz.Y)
            {
                // A 6-pixel band at each edge pans the camera.
                if (m.X < 6) panIn.X -= 1;
                if (m.X > sz.X - 6) panIn.X += 1;
                if (m.Y < 6) panIn.Y -= 1;
                if (m.Y > sz.Y - 6) panIn.Y += 1;
            }
        }
        if (panIn != Vector2.Zero)
        {
            Follow = null;
            // Normalizing keeps diagonal panning from being faster.
            panIn = panIn.Normalized();
            // Speed grows with zoom: at distance 70 it is 12 + 63 = 75 units/s, or 165 with Shift.
            float speed = (12f + _dist * 0.9f) * (Input.IsKeyPressed(Godot.Key.Shift) ? 2.2f : 1f);
            // fwd points horizontally from the camera toward the focus, because Apply offsets the
            // camera along (sin yaw, cos yaw). W gives panIn.Y = -1, which moves the focus along
            // +fwd.
            var fwd = new Vector3(-MathF.Sin(_yaw), 0, -MathF.Cos(_yaw));
            var right = new Vector3(MathF.Cos(_yaw), 0, -MathF.Sin(_yaw));
            _focusT += (right * panIn.X - fwd * panIn.Y) * speed * dt;
        }

        if (Follow != null)
        {
            var f = Follow();
            if (f.HasValue) _focusT = new Vector3(f.Value.X, 0, f.Value.Z); else Follow = null;
        }

        // Let the camera roam generously past the map edges (classic RTS feel), but not to the void.
        ClampFocus();

        // ---- smooth ----
        float k = 1 - MathF.Exp(-dt * 9f);
        // k = 1 - exp(-9dt) keeps easing frame-rate independent; at dt = 1/60, k ≈ 0.14. Follow
        // eases more gently, at rate 5.
        _focus = _focus.Lerp(_focusT, Follow != null ? 1 - MathF.Exp(-dt * 5f) : k);
        _yaw = Mathf.Lerp(_yaw, _yawT, k);
        _pitch = Mathf.Lerp(_pitch, _pitchT, k);
        _dist = Mathf.Lerp(_dist, _distT, 1 - MathF.Exp(-dt * 7f));
        Apply();
    }

    private void ClampFocus()
    {
        // The focus may roam 30 units past each map edge.
        _focusT.X = Math.Clamp(_focusT.X, -30, _w.WorldWidth + 30);
        _focusT.Z = Math.Clamp(_focusT.Z, -30, _w.WorldDepth + 30);
    }

    private void Apply()
    {
        // The look point sits on the terrain under the focus, floored at 0.
        float groundY = _terrain != null ? MathF.Max(0, _terrain.HeightAt(_focus.X, _focus.Z)) : 0;
        var look = new Vector3(_focus.X, groundY, _focus.Z);
        float pr = Mathf.DegToRad(_pitch);
        // Spherical offset from the look point. MaxPitch of 80 keeps the view direction away from
        // the Up vector passed to LookAt.
        var offset = new Vector3(MathF.Sin(_yaw) * MathF.Cos(pr), MathF.Sin(pr), MathF.Cos(_yaw) * MathF.Cos(pr)) * _dist;
        var pos = look + offset;
        // keep the camera above the terrain so we don't end up under a mountain
        float underT = _terrain != null ? _terrain.HeightAt(pos.X, pos.Z) : 0;
        // Only raises the camera, to 2 units above the terrain directly beneath it.
        if (pos.Y < underT + 2) pos.Y = underT + 2;
        Camera.GlobalPosition = pos;
        Camera.LookAt(look, Vector3.Up);
    }

    public override void _UnhandledInput(InputEvent e)
    {
        if (!UserControl) return;
        if (e is InputEventMouseButton mb)
        {
            // Wheel up divides the distance by 1.15 (zooms in); wheel down multiplies it by 1.15.
            if (mb.ButtonIndex == MouseButton.WheelUp && mb.Pressed) { Zoom(1f / 1.15f, mb.Position); return; }
            if (mb.ButtonIndex == MouseButton.WheelDown && mb.Pressed) { Zoom(1.15f, mb.Position); return; }
            // Press and release set the orbit flag. Resetting _lastMouse makes the first motion
            // delta start from here.
            if (mb.ButtonIndex == MouseButton.Middle) { _orbiting = mb.Pressed; _lastMouse = mb.Position; return; }
            if (mb.ButtonIndex == MouseButton.Right)
            {
                // Panning starts only if the cursor ray hits terrain; a press on the sky leaves
                // _panning false.
                if (mb.Pressed && GroundUnder(mb.Position) is { } hit)
                {
                    _panning = true; _panAnchor = hit; Follow = null;
                }
                else _panning = false;
                _lastMouse = mb.Position;
            }
        }
        else if (e is InputEventMouseMotion mm)
        {
            if (_orbiting)
            {
                var d = mm.Position - _lastMouse;
                // 0.006 rad of yaw and 0.18 degrees of pitch per pixel dragged.
                _yawT -= d.X * 0.006f;
                _pitchT = Math.Clamp(_pitchT + d.Y * 0.18f, MinPitch, MaxPitch);
                _lastMouse = mm.Position;
            }
            else if (_panning)
            {
                var hit = GroundUnder(mm.Position);
                if (hit.HasValue)
                {
                    var delta = _panAnchor - hit.Value;
                    delta.Y = 0;
                    // Moving both current and target focus, then calling Apply, pins the anchor to
                    // the cursor at once with no smoothing lag. The next hit is then cast from the
                    // moved camera.
                    _focusT += delta; _focus += delta;
                    Apply();
                }
            }
        }
    }

    private void Zoom(float factor, Vector2 mouse)
    {
        float oldDist = _distT;
        _distT = Math.Clamp(_distT * factor, MinDist, MaxDist);
        // Only zooming in pulls the focus toward the cursor.
        if (factor < 1)
        {
            // zoom toward cursor
            var hit = GroundUnder(mouse);
            if (hit.HasValue)
            {
                // Example: _distT going from 100 to about 86.96 gives shrink ≈ 0.13, so the focus
                // moves about 7.8% of the way toward the hit.
                float shrink = 1f - _distT / oldDist;
                var dir = hit.Value - _focusT; dir.Y = 0;
                _focusT += dir * shrink * 0.6f;
            }
        }
    }

    public (Vector3 origin, Vector3 dir) Ray(Vector2 screen)
    {
        return (Camera.ProjectRayOrigin(screen), Camera.ProjectRayNormal(screen));
    }

    /// <summary>Intersects the mouse ray with the *terrain surface* (heightfield march), not a flat y=0 plane.</summary>
    public Vector3? GroundUnder(Vector2 screen)
    {
        var (from, dir) = Ray(screen);
        return GroundHit(from, dir);
    }

    /// <summary>March a 3D ray against <see cref="TerrainView.HeightAt"/> and refine the crossing by bisection.</summary>
    public Vector3? GroundHit(Vector3 from, Vector3 dir)
    {
        // A ray that does not descend never reaches the ground, so there is no hit.
        if (dir.Y > -0.01f) return null;            // pointing at/above the horizon
        float t = 0f, prevT = 0f, step = 1.5f;
        const float maxT = 2500f;
        while (t < maxT)
        {
            var p = from + dir * t;
            float h = _terrain != null ? _terrain.HeightAt(p.X, p.Z) : 0f;
            // Heights are floored at -0.3.
            h = MathF.Max(h, -0.3f);
            if (p.Y <= h)
            {
                // The crossing lies between prevT (above ground) and t (on or below). Twelve
                // halvings shrink that gap to 1/4096, and hi stays on the ground side. If the
                // origin is already below ground, the result is the origin itself.
                float lo = prevT, hi = t;
                for (int i = 0; i < 12; i++)
                {
                    float mid = (lo + hi) * 0.5f;
                    var pm = from + dir * mid;
                    float hm = MathF.Max(_terrain != null ? _terrain.HeightAt(pm.X, pm.Z) : 0f, -0.3f);
                    if (pm.Y <= hm) hi = mid; else lo = mid;
                }
                var hit = from + dir * hi;
                return hit;
            }
            prevT = t;
            // Each step is half the current height above ground, but at least 1 unit, so steps
            // shorten near the surface. Past 2500 units the march gives up and returns null.
            step = MathF.Max(1f, (p.Y - h) * 0.5f);
            t += step;
        }
        return null;
    }
}
