/*
 * Runs one park game in Godot. On ready it takes a preloaded World as it is, or builds one from a
 * map and seed, optionally runs AutoBuilder and prewarms the sim, then adds the view layers,
 * camera, tool nodes, sound and UI as children. Each frame _Process advances the sim by the chosen
 * speed times an eased night warp, autosaves when the day changes, then redraws the active tool's
 * preview, the land price tags and the selection marker. UpdateTool records the hovered cell and,
 * while dragging, the drag cells in fields that _UnhandledInput and OnLeftRelease later use to
 * commit the same action on mouse release.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using CampingManager.Audio;
using CampingManager.Content;
using CampingManager.Core;
using CampingManager.Sim;
using CampingManager.UI;
using Godot;

namespace CampingManager.View;


/// <summary>One running park game, and the owner of everything visible: layers, camera, tools, ghosts, hints.</summary>
public partial class Game : Godot.Node3D
{
	// Ceiling on the sim rate once the night warp is applied (a base speed above it still runs at its own rate).
	public const float MaxSimRate = 32f;

	/// <summary>
	/// Null falls back to the first map in _Ready; with Preloaded set it is replaced by the world's
	/// own map.
	/// </summary>
	public MapDef Map;
	/// <summary>
	/// Zero means a seed taken from the millisecond tick count, always in 1..100000.
	/// </summary>
	public int Seed;
	/// <summary>
	/// Only applied when a new world is built; a Preloaded world is never auto-built.
	/// </summary>
	public int Level = -1;               // -1 for manual play, otherwise a starter ladder to build on open
	public bool Demo;                    // a demo game: always gets the starter build
	/// <summary>Hours to run at load before you see the place, so a bare world is already busy.</summary>
	public float PrewarmHours;
	/// <summary>A game already built (or already running) to show instead of rebuilding from a map.</summary>
	public World Preloaded;
	/// <summary>Saved camera and speed to put back once the camera exists.</summary>
	public JsonObject PreloadedView;
	public string LoadedFrom;
	/// <summary>Autosave and the save quick keys (F5/F9) only work where this is on.</summary>
	public bool SaveEnabled;
	/// <summary>Off for a game shown without its own UI layer.</summary>
	public bool ShowUi = true;
	/// <summary>Off while a demo runs behind the main menu: no tool updates, no camera control, no input.</summary>
	public bool Interactive = true;
	/// <summary>Hour of day the prewarm runs the clock on to; negative leaves it alone.</summary>
	public float TargetHour = -1f;

	// ui
	private CanvasLayer _uiLayer;
	/// <summary>
	/// Cleared at the start of every UpdateTool and refilled by the active tool; a drag paint that
	/// paints nothing floats this text as its reason.
	/// </summary>
	public string Hint { get; private set; } = "";

	// visuals
	/// <summary>Screen position to use instead of the real mouse; while set, the UI never counts as hovered.</summary>
	public Vector2? FakeMouse;
	/// <summary>
	/// Parent of the ghost model and the road marks, moved and rotated as one.
	/// </summary>
	private Node3D _ghost;
	private MeshInstance3D _ghostMesh, _ghostPlate;
	/// <summary>
	/// Only two marks exist, so a footprint touching more roads shows the first two of them.
	/// </summary>
	public readonly RoadMark[] RoadMarks = [new() { Visible = false }, new() { Visible = false }];
	/// <summary>
	/// The frame outlines a structure, the ring circles vehicles and features, and the parcel plate
	/// covers a whole parcel in the Land tool.
	/// </summary>
	private MeshInstance3D _selFrame, _hoverFrame, _selRing, _parcelPlate;
	/// <summary>
	/// One instance per cell of a drag or single-cell preview; VisibleInstanceCount is reset to 0
	/// each frame before redrawing.
	/// </summary>
	private MultiMeshInstance3D _dragCells;
	private StandardMaterial3D _okMat, _badMat, _okPlate, _badPlate, _frameMat, _redFrameMat;
	/// <summary>
	/// The kind whose model is currently in _ghostMesh; null forces a model load on the first
	/// ghost.
	/// </summary>
	private BuildKind? _ghostKind;
	/// <summary>
	/// Frame meshes keyed by footprint width, depth and red, so each combination is built once.
	/// </summary>
	private readonly Dictionary<(int, int, bool), ArrayMesh> _frames = new();
	// selection and tools
	public BuildDef BuildDef { get; private set; }
	/// <summary>
	/// Quarter turns 0..3, kept across tool changes.
	/// </summary>
	public int BuildRot { get; private set; }
	private bool _dragging;
	/// <summary>
	/// -1 means no drag start and no hovered cell (off the grid or over the UI).
	/// </summary>
	private int _dragStart = -1, _hoverCell = -1;
	/// <summary>
	/// Shared by the preview and the commit: UpdateDragBuild and UpdateBulldoze fill it, the commit
	/// methods read and clear it.
	/// </summary>
	private readonly List<int> _dragList = [];
	/// <summary>
	/// Where the left button went down; a release under 6 px away counts as a click.
	/// </summary>
	private Vector2 _pressPos;
	private bool _leftDown;
	/// <summary>
	/// Same test for the right button, used to cancel.
	/// </summary>
	private Vector2 _rightPress;
	private Node3D _landTags;
	private Label3D[] _tags;
	/// <summary>
	/// Seconds until the next full tag refresh; set to 0 to force one.
	/// </summary>
	private float _tagTimer;

	/// <summary>
	/// Clamps to a valid index of Speeds, remembers the last non-zero index for TogglePause, and
	/// raises SpeedChanged even when the value did not change.
	/// </summary>
	public int Speed { get => _speed; set { _speed = Math.Clamp(value, 0, Speeds.Length - 1); if (_speed > 0) _lastSpeed = _speed; SpeedChanged?.Invoke(); } }
	public float Warp => _warp;
	public void TogglePause() => Speed = _speed == 0 ? _lastSpeed : 0;
	private int _speed = 1, _lastSpeed = 1;
	/// <summary>Night warp multiplier, eased toward W.NightWarp() each frame.</summary>
	private float _warp = 1f;
	/// <summary>
	/// Multipliers indexed by Speed; index 0 is paused.
	/// </summary>
	public static readonly float[] Speeds = [0f, 1f, 3f, 8f, 16f];
	/// <summary>
	/// Tag colours: reachable and affordable, reachable but too dear, and out of reach (dimmed).
	/// </summary>
	private static readonly Color TagCan = new(0.65f, 1f, 0.6f, 1f);
	private static readonly Color TagShort = new(1f, 0.62f, 0.4f, 1f);
	private static readonly Color TagLater = new(0.92f, 0.9f, 0.84f, 0.6f);
	/// <summary>
	/// Meta key on each tag holding its reachability from the last full refresh, so sizing can run
	/// every frame without recomputing it.
	/// </summary>
	private static readonly StringName NowMeta = "now";
	/// <summary>
	/// Day of the last autosave, or of start or load; an autosave happens when the clock's day
	/// differs.
	/// </summary>
	private int _autosaveDay;

	/// <summary>
	/// Set only through Select; kept from pointing at removed objects by the world's removal
	/// handlers in _Ready.
	/// </summary>
	public object Selected { get; private set; }
	/// <summary>
	/// Float-text colours for refusals, money spent and refunds.
	/// </summary>
	private static readonly Color Bad = new(1f, 0.4f, 0.32f, 1f), Spent = new(1f, 0.82f, 0.4f, 1f), Gain = new(0.5f, 1f, 0.55f, 1f);

	public event System.Action SpeedChanged, SelectionChanged, ToolChanged, MenuRequested;
	/// <summary>
	/// The message text and whether it reports an error.
	/// </summary>
	public event Action<string, bool> Notice;

	// layers / public state
	public World W { get; private set; }
	public TerrainView Terrain { get; private set; }
	public TreeView Trees { get; private set; }
	public StructureLayer Structures { get; private set; }
	public CampLayer Camps { get; private set; }
	public VehicleLayer Vehicles { get; private set; }
	public AgentLayer Agents { get; private set; }
	public FeatureLayer Features { get; private set; }
	public AdLayer Signs { get; private set; }
	public EnvironmentView Env { get; private set; }
	public FloatTexts Floats { get; private set; }
	public CameraRig Cam { get; private set; }
	public SoundScape Sounds { get; private set; }
	public GameUI Ui { get; private set; }

	/// <summary>Throws the UI away and puts up a new one so transient state doesn't carry over.</summary>
	public void RebuildUi()
	{
		// Nothing to rebuild when the game was made without a UI layer.
		if (Ui == null || _uiLayer == null) return;
		_uiLayer.RemoveChild(Ui);
		Ui.QueueFree();
		_uiLayer.AddChild(Ui = new(this) { Rebuilt = true });
	}
	public Tool Tool { get; private set; }

	public override void _Ready()
	{
		Name = "Game";
		Mats.Init();
		// A preloaded world is shown as it stands: no starter build and no prewarm.
		if (Preloaded != null)
		{
			W = Preloaded;
			Map = W.Map;
		}
		else
		{
			Map ??= Maps.All[0];
			// Example: 123456 ms gives 123456 % 100000 + 1 = 23457.
			W = new World(Map, Seed == 0 ? (int)(Time.GetTicksMsec() % 100000) + 1 : Seed);
			// a demo always gets the starter build
			if (Demo && Level < 0) Level = 0;
			if (Level >= 0) AutoBuilder.Build(W, Level);
			Prewarm();
		}
		// Baseline for autosave, so a new or loaded game does not autosave in its first frame.
		_autosaveDay = W.Clock.Day;

		// Layers are made only after the world is final (built and prewarmed); Terrain comes first
		// because Trees and Features take it.
		Terrain = new(W);            AddChild(Terrain);
		Trees = new(W, Terrain);     AddChild(Trees);
		Structures = new(W);         AddChild(Structures);
		Camps = new(W);              AddChild(Camps);
		Vehicles = new(W);           AddChild(Vehicles);
		Agents = new(W);             AddChild(Agents);
		Features = new(W, Terrain);  AddChild(Features);
		Signs = new(this);           AddChild(Signs);
		Env = new(W);                AddChild(Env);
		Floats = new(W);             AddChild(Floats);

		// The camera must exist before RestoreView and before the tool nodes are used in _Process.
		Cam = new(W, Terrain);       AddChild(Cam);
		BuildToolNodes();
		Cam.UserControl = Interactive;
		// Sounds stays null when the sound bank hasn't started, hence the null-conditional calls
		// on it.
		if (SoundBank.Started) { Sounds = new(this); AddChild(Sounds); }
		// Runs before the UI exists, so restoring speed here raises no SpeedChanged for it.
		if (PreloadedView != null) RestoreView(PreloadedView);

		if (ShowUi)
		{
			_uiLayer = new() { Name = "UI" };
			AddChild(_uiLayer);
			Ui = new(this);
			_uiLayer.AddChild(Ui);
		}

		// Clearing the selection when its object leaves the world keeps the marker, the UI and the
		// follow closures off removed objects.
		W.StructureRemoved += s => { if (Selected == s) Select(null); };
		W.GuestRemoved += g => { if (Selected == g) Select(null); };
		W.VehicleRemoved += v => { if (Selected == v) Select(null); };
		W.StaffRemoved += s => { if (Selected == s) Select(null); };
	}

	/// <summary>Runs the sim before anything is shown: PrewarmHours of it, then on to TargetHour if one is set.</summary>
	private void Prewarm()
	{
		// Ticks 0.25 at a time until PrewarmHours × 15 of sim time has run; for example 2 hours
		// gives r = 30 and 120 ticks.
		for (float r = PrewarmHours * Clock.SecondsPerHour; r > 0; r -= 0.25f) W.Tick(0.25f);
		if (TargetHour >= 0)
		{
			// At most 1440 more ticks; stops within 0.02 of the target hour, and the 23.98 test
			// catches the same closeness across midnight, e.g. hour 23.99 against target 0.
			for (int i = 0; i < 1440; i++)
			{
				float d = Math.Abs(W.Clock.Hour - TargetHour);
				if (d < 0.02f || d > 23.98f) break;
				W.Tick(0.25f);
			}
		}
	}

	// ---------------- per-frame ----------------

	public override void _Process(double delta)
	{
		// Clamped to 0.1 s so a long stall doesn't jump the sim or the warp easing.
		float dt = (float)Math.Min(delta, 0.1);

		// Night runs faster, eased in and out, capped at MaxSimRate.
		float raw = _speed > 0 ? W.NightWarp() : 1f;
		// Moves a fraction of the way each frame: at 60 fps, dt × 2.5 ≈ 0.04 of the remaining gap.
		_warp += (raw - _warp) * Math.Min(1f, dt * 2.5f);
		// Example: speed 8 with warp 6 gives 48, capped to max(8, 32) = 32; at speed 16 with warp
		// 1 the rate stays 16.
		float rate = Math.Min(Speeds[_speed] * _warp, Math.Max(Speeds[_speed], MaxSimRate));
		float sim = dt * rate;
		if (sim > 0) W.Tick(sim);

		// Autosave once a day, only where saving is enabled.
		if (SaveEnabled && W.Clock.Day != _autosaveDay)
		{
			// The day is updated before saving, so a failed save is reported once rather than
			// retried every frame.
			_autosaveDay = W.Clock.Day;
			string err = SaveGame.TrySave(W, "autosave", ViewState());
			// A null error means success; the bool tells listeners whether this is an error.
			Notice?.Invoke(err ?? Loc.F("Autosaved at the start of day {0}.", _autosaveDay), err != null);
		}

		Control focus = GetViewport().GuiGetFocusOwner();
		// Keeps typing in a text field from moving the camera or reaching the key bindings below.
		Cam.KeyboardBlocked = focus is LineEdit or TextEdit;

		Terrain.UpdateGrass(Cam.Focus, Cam.Distance);

		// Tags and the selection marker still update in a demo; only the tool preview is skipped.
		if (Interactive) UpdateTool();
		UpdateLandTags(dt);
		UpdateSelectionMarker(dt);
	}

	// ---------------- selection & input ----------------

	public void Select(object o)
	{
		// Re-selecting the same object raises no event.
		if (Selected == o) return;
		Selected = o;
		// Only agents use the layer highlight; any other selection clears it.
		Agents.Highlighted = o as Agent;
		SelectionChanged?.Invoke();
	}

	public void FollowSelected()
	{
		// Agents and vehicles are tracked through a closure that yields null once the selection
		// moves on or the vehicle is gone; structures and features get a single LookAt.
		if (Selected is Agent a) Cam.Follow = () => Selected == a ? a.Pos : null;
		else if (Selected is Vehicle v) Cam.Follow = () => Selected == v && v.State != VState.Gone ? v.Pos : null;
		else if (Selected is Structure s) Cam.LookAt(s.Center);
		else if (Selected is Feature f) Cam.LookAt(f.Landmark != default ? f.Landmark : f.Center);
	}

	public void Focus(Vector3 p) => Cam.LookAt(p);

	public object PickAt(Vector2 screen)
	{
		// Pick order: agents, then a sign or vehicle (whichever is nearer along the ray), then the
		// structure or feature in the ground cell.
		var (o, d) = Cam.Ray(screen);
		Agent a = Agents.Pick(o, d);
		if (a != null) return a; // guests and staff
		Vehicle v = Vehicles.Pick(o, d);
		// The sign wins only when it is closer than the picked vehicle's position.
		if (Signs.Pick(o, d, out float ad) is { } sign && (v == null || ad < o.DistanceTo(v.Pos))) return sign;
		if (v != null) return v;
		Vector3? h = Cam.GroundHit(o, d);
		if (h == null) return null;
		int cell = W.CellAt(h.Value);
		if (cell < 0) return null;
		Structure s = W.StructureAtCell(cell);
		if (s != null) return s;
		int fi = W.FeatureAt[cell];
		// The feature index is checked against the list before use.
		return fi < 0 || fi >= W.Features.Count ? null : W.Features[fi];
	}

	/// <summary>
	/// Any drag in progress is dropped, and a BuildDef is kept only for the Build tool.
	/// </summary>
	public void SetTool(Tool t, BuildDef def = null)
	{
		Tool = t;
		BuildDef = t == Tool.Build ? def : null;
		_dragging = false;
		_leftDown = false;
		_dragList.Clear();
		Terrain.SetOverlay(t == Tool.Land ? 1 : 0);
		Structures.Marks.Kind = BuildDef?.Kind;
		ShowLandTags(t == Tool.Land);
		ToolChanged?.Invoke();
	}

	/// <summary>
	/// Tags are created once when the Land tool opens and freed when it closes; _tags has a slot
	/// per parcel, null where the parcel wasn't for sale then.
	/// </summary>
	private void ShowLandTags(bool on)
	{
		if (!on)
		{
			_landTags?.QueueFree();
			_landTags = null;
			_tags = null;
			return;
		}
		if (_landTags != null) return;
		_landTags = new() { Name = "LandTags" };
		AddChild(_landTags);
		_tags = new Label3D[W.Parcel.Length];
		for (int p = 0; p < W.Parcel.Length; p++)
		{
			if (W.Parcel[p] != ParcelState.ForSale) continue;
			var (px, pz) = W.ParcelOrigin(p);
			// Origin plus 4 cells to the parcel's middle, times 3 to world units as elsewhere
			// here; origin (8, 16) gives (36, 60).
			float cx = (px + 4f) * 3f, cz = (pz + 4f) * 3f;
			_tags[p] = new()
			{
				Text = MathUtil.Money(W.ParcelPrice[p]), Billboard = Godot.BaseMaterial3D.BillboardModeEnum.Enabled, NoDepthTest = true, FontSize = 64,
				OutlineSize = 16, OutlineModulate = new(0.08f, 0.08f, 0.1f, 0.85f), RenderPriority = 1,
				Position = new(cx, Terrain.HeightAt(cx, cz) + 4f, cz),
			};
			_landTags.AddChild(_tags[p]);
		}
		// A zero timer makes the first UpdateLandTags call a full refresh.
		_tagTimer = 0;
		UpdateLandTags(0);
	}

	/// <summary>Price tags over the parcels for sale: coloured by reach and affordability, sized to stay readable at any camera distance.
	/// Reachable parcels get the larger tags.</summary>
	private void UpdateLandTags(float dt)
	{
		if (_tags == null) return;
		// A full refresh runs when the countdown reaches zero, then restarts it at 0.4 s.
		bool full = (_tagTimer -= dt) <= 0;
		if (full) _tagTimer = 0.4f;
		Vector3 cam = Cam.Camera.GlobalPosition;
		for (int p = 0; p < _tags.Length; p++)
		{
			Label3D t = _tags[p];
			if (t == null) continue;
			// Every 0.4 s is enough for these: affordability changes with the balance, reachability with the road network.
			if (full)
			{
				t.Visible = W.Parcel[p] == ParcelState.ForSale;
				bool here = W.ParcelReachable(p);
				t.Modulate = !here ? TagLater : W.Eco.CanAfford(W.ParcelPrice[p]) ? TagCan : TagShort;
				t.OutlineModulate = new Color(0.08f, 0.08f, 0.1f, here ? 0.85f : 0.45f);
				t.SetMeta(NowMeta, here);
			}
			// Pixel size grows with distance up to a cap: a reachable tag 100 units away gets
			// 0.045 and hits its 0.075 cap near 167 units; others get 0.032 and cap at 0.05.
			if (t.Visible) t.PixelSize = Math.Min((bool)t.GetMeta(NowMeta) ? 0.075f : 0.05f, cam.DistanceTo(t.Position) * ((bool)t.GetMeta(NowMeta) ? 0.00045f : 0.00032f));
		}
	}

	/// <summary>
	/// Wraps 3 back to 0.
	/// </summary>
	public void RotateBuild() => BuildRot = (BuildRot + 1) % 4;

	/// <summary>
	/// While FakeMouse is set, the UI is never treated as hovered.
	/// </summary>
	private bool MouseOverUi() => FakeMouse == null && GetViewport().GuiGetHoveredControl() != null;

	// ---------------- ghost / drag meshes ----------------

	private void BuildToolNodes()
	{
		// Translucent green/red for the ghost model; the plates under it ignore the light.
		StandardMaterial3D Ghost(Color c, bool plate) => new()
		{
			Transparency = Godot.BaseMaterial3D.TransparencyEnum.Alpha, AlbedoColor = c, EmissionEnabled = true,
			Emission = new Color(c.R, c.G, c.B, 1f) * (plate ? 0.6f : 0.35f),
			ShadingMode = plate ? Godot.BaseMaterial3D.ShadingModeEnum.Unshaded : Godot.BaseMaterial3D.ShadingModeEnum.PerPixel,
			CullMode = Godot.BaseMaterial3D.CullModeEnum.Back, Roughness = 0.6f,
		};
		_okMat = Ghost(new Color(0.55f, 1f, 0.6f, 0.55f), false);
		_badMat = Ghost(new Color(1f, 0.35f, 0.3f, 0.55f), false);
		_okPlate = Ghost(new Color(0.3f, 1f, 0.45f, 0.32f), true);
		_badPlate = Ghost(new Color(1f, 0.25f, 0.2f, 0.36f), true);
		// yellow for the selection, red for what the bulldozer would take
		_frameMat = new() { ShadingMode = BaseMaterial3D.ShadingModeEnum.Unshaded, AlbedoColor = new Color(1f, 0.92f, 0.35f, 0.9f), Transparency = BaseMaterial3D.TransparencyEnum.Alpha };
		_redFrameMat = new() { ShadingMode = BaseMaterial3D.ShadingModeEnum.Unshaded, AlbedoColor = new Color(1f, 0.25f, 0.2f, 0.9f), Transparency = BaseMaterial3D.TransparencyEnum.Alpha };

		_ghost = new() { Name = "Ghost", Visible = false };
		AddChild(_ghost);
		_ghost.AddChild(_ghostMesh = new() { CastShadow = Godot.GeometryInstance3D.ShadowCastingSetting.Off });
		// A unit plate, scaled each frame to the footprint.
		AddChild(_ghostPlate = new() { Mesh = new BoxMesh { Size = new(1f, 0.06f, 1f) }, CastShadow = Godot.GeometryInstance3D.ShadowCastingSetting.Off });
		foreach (var m in RoadMarks) _ghost.AddChild(m);

		// One translucent square per cell of a drag, a little smaller than the cell.
		MultiMesh mm = new() { TransformFormat = Godot.MultiMesh.TransformFormatEnum.Transform3D, UseColors = true, Mesh = new PlaneMesh { Size = new(2.85f, 2.85f), Material = new Godot.StandardMaterial3D { ShadingMode = Godot.BaseMaterial3D.ShadingModeEnum.Unshaded, VertexColorUseAsAlbedo = true, Transparency = BaseMaterial3D.TransparencyEnum.Alpha } }, InstanceCount = 512, VisibleInstanceCount = 0 };
		AddChild(_dragCells = new() { Multimesh = mm, CastShadow = Godot.GeometryInstance3D.ShadowCastingSetting.Off });

		AddChild(_selFrame = new() { CastShadow = Godot.GeometryInstance3D.ShadowCastingSetting.Off, Visible = false });
		AddChild(_hoverFrame = new() { CastShadow = Godot.GeometryInstance3D.ShadowCastingSetting.Off, Visible = false });

		// A unit ring, scaled to whatever is selected.
		MeshKit ring = new();
		ring.Torus(Vector3.Zero, Vector3.Up, 1f, 0.05f, 40, 6);
		AddChild(_selRing = new() { Mesh = ring.Commit(_frameMat), CastShadow = Godot.GeometryInstance3D.ShadowCastingSetting.Off, Visible = false });
		// Parcel-sized plate positioned by UpdateLand.
		AddChild(_parcelPlate = new() { Mesh = new BoxMesh { Size = new(23.6f, 0.08f, 23.6f) }, CastShadow = Godot.GeometryInstance3D.ShadowCastingSetting.Off, Visible = false });
	}

	/// <summary>A rectangle of low bars, sx by sz, with a post at each corner.</summary>
	private static ArrayMesh FrameMesh(float sx, float sz, Material m)
	{
		// Bars run along each side (the x bars lengthened by the bar thickness to close the
		// corners), with taller posts at the four corners, all coloured by the given material.
		MeshKit k = new();
		k.Set(Mat.Matte, Colors.White);
		float hx = sx * 0.5f, hz = sz * 0.5f, th = 0.18f, y = 0.1f;
		k.Box(new(0, y, -hz), new(sx + th, 0.08f, th));
		k.Box(new(0, y, hz), new(sx + th, 0.08f, th));
		k.Box(new(-hx, y, 0), new(th, 0.08f, sz));
		k.Box(new(hx, y, 0), new(th, 0.08f, sz));
		foreach (var (cx, cz) in new (float, float)[] { (-hx, -hz), (hx, -hz), (-hx, hz), (hx, hz) })
			k.Box(new(cx, 0.35f, cz), new(th * 1.6f, 0.6f, th * 1.6f));
		return k.Commit(m);
	}

	/// <summary>One per footprint size and colour.</summary>
	private Mesh Frame(Structure s, bool red)
	{
		var key = (s.SX, s.SZ, red);
		// Hovering or selecting structures of the same size reuses one mesh.
		if (!_frames.TryGetValue(key, out var m)) _frames[key] = m = FrameMesh(s.SX * 3f, s.SZ * 3f, red ? _redFrameMat : _frameMat);
		return m;
	}

	private void UpdateSelectionMarker(float dt)
	{
		// Pulses between 0.7 and 1.0, one cycle about every 1.05 s.
		float pulse = 0.85f + 0.15f * MathF.Sin(Time.GetTicksMsec() * 0.006f);
		// Hidden first, so agents or no selection show neither marker.
		_selFrame.Visible = _selRing.Visible = false;
		if (Selected is Structure s)
		{
			_selFrame.Mesh = Frame(s, false);
			_selFrame.Position = s.Center;
			_selFrame.Scale = new(1f, pulse, 1f);
			_selFrame.Visible = true;
		}
		else if (Selected is Vehicle v)
		{
			_selRing.Position = v.Pos + new Vector3(0, 0.06f, 0);
			_selRing.Rotation = new(0, v.Yaw, 0);
			// Ring stretched to the vehicle's width and length, turned with its yaw.
			_selRing.Scale = new Vector3(v.Width * 0.85f, 1f, v.Length * 0.62f) * pulse;
			// A gone vehicle stays selected but shows no ring.
			_selRing.Visible = v.State != VState.Gone;
		}
		else if (Selected is Feature f)
		{
			Vector3 c = f.Landmark != default ? f.Landmark : f.Center;
			_selRing.Position = c + new Vector3(0, 0.1f, 0);
			_selRing.Rotation = Vector3.Zero;
			_selRing.Scale = Vector3.One * 6f * pulse;
			_selRing.Visible = true;
		}
	}

	/// <summary>
	/// Centres the footprint on the cursor cell: a 3×2 footprint at (10, 10) gives origin (9, 10),
	/// so even sizes extend past the cursor on the high side.
	/// </summary>
	private (int, int) GhostOrigin(int cell, BuildDef d, int rot)
	{
		var (cx, cz) = W.XZ(cell);
		// An underpass follows the cursor only in x; its row is fixed.
		if (d.Kind == BuildKind.Underpass) return (cx, W.UnderpassTopRow); // anchored to its gap
		var (fx, fz) = World.Footprint(d, rot);
		return (cx - (fx - 1) / 2, cz - (fz - 1) / 2);
	}

	private void SetHint(string text, bool bad)
	{
		// HintAvoid is cleared with every hint, so a facing from a previous ghost doesn't linger.
		Hint = text ?? "";
		HintBad = bad;
		HintAvoid = default;
	}

	/// <summary>Whether the current hint reports a problem.</summary>
	public bool HintBad { get; private set; }
	/// <summary>For a build touching a single road: the way its road mark faces (see RoadMark.Facing).</summary>
	public Vector2 HintAvoid { get; private set; }

	/// <summary>The mouse position the tools use: FakeMouse when set, else the viewport's.</summary>
	public Vector2 MouseScreen => FakeMouse ?? GetViewport().GetMousePosition();

	// ---------------- build ghost / hover commit ----------------

	private void UpdateTool()
	{
		// Over the UI there is no hit, so no hover cell and no commit on release.
		Vector3? hit = MouseOverUi() ? null : Cam.GroundUnder(MouseScreen);
		int cell = hit == null ? -1 : W.CellAt(hit.Value);
		_hoverCell = cell;
		_ghost.Visible = false;
		_ghostPlate.Visible = false;
		_hoverFrame.Visible = false;
		_parcelPlate.Visible = false;
		_dragCells.Multimesh.VisibleInstanceCount = 0;
		// Grid shown for Build and Bulldoze, centred on the hit or, without one, the camera focus.
		Terrain.SetGrid(Tool is Tool.Build or Tool.Bulldoze ? 1 : 0, hit ?? Cam.Focus);
		SetHint("", false);
		// Everything was hidden above, so leaving the map or switching tools leaves no stale
		// preview.
		if (cell < 0) return;

		switch (Tool)
		{
			case Tool.Build when BuildDef != null:
				if (BuildDef.IsSurface || BuildDef.Draggable) UpdateDragBuild(cell);
				else UpdateGhost(cell);
				break;
			case Tool.Bulldoze:
				UpdateBulldoze(cell);
				break;
			case Tool.Land:
				UpdateLand(cell);
				break;
		}
	}

	private void UpdateGhost(int cell)
	{
		var d = BuildDef;
		// An underpass allows only rotations 0 and 2: BuildRot 1 becomes 0 and 3 becomes 2;
		// PlaceAt applies the same rule so preview and placement agree.
		int rot = d.Kind == BuildKind.Underpass ? BuildRot & 2 : BuildRot;
		var (ox, oz) = GhostOrigin(cell, d, rot);
		bool ok = W.CanPlace(d, ox, oz, rot, out string why, out int cost);
		var (fw, fh) = World.Footprint(d, rot);
		var center = new Vector3((ox + fw * 0.5f) * 3f, 0, (oz + fh * 0.5f) * 3f);
		// Every road the footprint touches gets its own mark.
		List<RoadContact> all = W.RoadContactsFor(d, ox, oz, rot);
		// Rebuilt only when switching buildings, not every frame while hovering.
		if (_ghostKind != d.Kind)
		{
			_ghostKind = d.Kind;
			StructModel model = StructureModels.Get(d.Kind, 0);
			// Tree-kind models use the tree factory's mesh instead of the model mesh.
			_ghostMesh.Mesh = model.Tree is TreeKind k ? TreeFactory.Get(k, 0) : model.Mesh;
		}
		_ghost.Visible = true;
		_ghost.Position = center + new Vector3(0, 0.02f, 0);
		_ghost.Rotation = new(0, Structure.YawOfRot(rot), 0);
		_ghostMesh.MaterialOverride = ok ? _okMat : _badMat;
		for (int i = 0; i < RoadMarks.Length; i++)
		{
			if (i < all.Count) RoadMarks[i].Show(W, d, all[i], Cam.Camera);
			else RoadMarks[i].Visible = false; // left over from a previous hover
		}

		// The ground under the footprint, green or red.
		_ghostPlate.Visible = true;
		_ghostPlate.Position = center + new Vector3(0, 0.04f, 0);
		_ghostPlate.Scale = new Vector3(fw * 3f - 0.1f, 1f, fh * 3f - 0.1f);
		_ghostPlate.MaterialOverride = ok ? _okPlate : _badPlate;
		// When placement is refused, the hint shows the reason instead of name and price.
		SetHint(ok ? Loc.F("{0} - {1}   [R] rotate  [right-click] cancel", Loc.T(d.Name), MathUtil.Money(cost)) : Loc.T(why), !ok);
		// Only one road touched: remember which way its mark faces.
		if (all.Count == 1) HintAvoid = RoadMarks[0].Facing;
	}

	/// <summary>The L-shaped run of cells from a to b: along the longer axis first, then the other; at most 500 cells.</summary>
	private void LCells(int a, int b, List<int> into)
	{
		into.Clear();
		var (ax, az) = W.XZ(a);
		var (bx, bz) = W.XZ(b);
		bool alongX = Math.Abs(bx - ax) >= Math.Abs(bz - az);
		int x = ax, z = az;
		into.Add(W.Idx(x, z));
		if (alongX)
			while (x != bx) { x += Math.Sign(bx - x); into.Add(W.Idx(x, z)); }
		else while (z != bz) { z += Math.Sign(bz - z); into.Add(W.Idx(x, z)); }
		while (z != bz) { z += Math.Sign(bz - z); into.Add(W.Idx(x, z)); }
		while (x != bx) { x += Math.Sign(bx - x); into.Add(W.Idx(x, z)); }
		if (into.Count > 500) into.RemoveRange(500, into.Count - 500);
	}

	private void ShowCells(List<int> cells, Func<int, bool> ok)
	{
		var mm = _dragCells.Multimesh;
		// Cells beyond the instance count are not shown.
		int n = Math.Min(cells.Count, mm.InstanceCount);
		for (int i = 0; i < n; i++)
		{
			var c = W.CellCenter(cells[i]);
			mm.SetInstanceTransform(i, new(Basis.Identity, c + new Vector3(0, 0.07f, 0)));
			mm.SetInstanceColor(i, ok(cells[i]) ? new Color(0.35f, 1f, 0.5f, 0.42f) : new Color(1f, 0.3f, 0.25f, 0.42f));
		}
		mm.VisibleInstanceCount = n;
	}

	private void UpdateDragBuild(int cell)
	{
		var d = BuildDef;
		// while dragging, the L from the drag start; otherwise just the hovered cell
		if (_dragging && _dragStart >= 0) LCells(_dragStart, cell, _dragList);
		else { _dragList.Clear(); _dragList.Add(cell); }

		if (d.IsSurface)
		{
			Surface surf = d.Kind == BuildKind.Road ? Surface.Road : Surface.Path;
			int cost = 0, n = 0;
			string first = null;
			foreach (var c in _dragList)
			{
				// Cost and count cover only paintable cells; the first refusal is kept for the
				// hint when none can be painted.
				if (W.CanPaint(c, surf, out string why)) { cost += W.PaintCost(c, surf); n++; }
				else first ??= why;
			}
			ShowCells(_dragList, c => W.CanPaint(c, surf, out _));
			bool afford = W.Eco.CanAfford(cost);
			// No paintable cell shows that first reason; otherwise the total, flagged bad when it
			// can't all be afforded.
			SetHint(n == 0 ? Loc.T(first) : afford ? Loc.F("{0} x{1} - {2}   drag to draw", Loc.T(d.Name), n, MathUtil.Money(cost)) : Loc.F("{0} x{1} - {2} (can't afford all of it)   drag to draw", Loc.T(d.Name), n, MathUtil.Money(cost)), n == 0 || !afford);
		}
		else
		{
			int cost = 0, n = 0;
			string first = null;
			foreach (var c in _dragList)
			{
				var (ox, oz) = W.XZ(c);
				// Draggable buildings go one per cell at rotation 0, with the cell itself as
				// origin rather than the centred GhostOrigin.
				if (W.CanPlace(d, ox, oz, 0, out string why, out int p)) { cost += p; n++; }
				else first ??= why;
			}
			ShowCells(_dragList, c => { var (ox, oz) = W.XZ(c); return W.CanPlace(d, ox, oz, 0, out _, out _); });
			SetHint(n == 0 ? Loc.T(first) : Loc.F("{0} x{1} - {2}   drag to draw", Loc.T(d.Name), n, MathUtil.Money(cost)), n == 0 || !W.Eco.CanAfford(cost));
		}
	}

	private void UpdateBulldoze(int cell)
	{
		Structure s = W.StructureAtCell(cell);
		if (_dragging)
		{
			LCells(_dragStart, cell, _dragList);
			// Green where there is a surface that isn't a fixed road, or a tree.
			ShowCells(_dragList, c => W.Surf[c] != Surface.None && !W.FixedRoad[c] || W.Tree[c] > 0);
			SetHint(Loc.T("Release to clear paths, roads and trees"), false);
		}
		else if (s != null)
		{
			bool ok = W.CanRemove(s, out string why);
			_hoverFrame.Mesh = Frame(s, true);
			_hoverFrame.Position = s.Center;
			_hoverFrame.Visible = true;
			// The refund shown is 40% of the cost, the same amount CommitBulldoze floats.
			SetHint(ok ? Loc.F("Demolish {0} (refund {1})", FacilityNames.Display(s.Name), MathUtil.Money(s.Def.Cost * 0.4f)) : Loc.T(why), !ok);
		}
		else
		{
			_dragList.Clear();
			_dragList.Add(cell);
			bool any = W.Surf[cell] != Surface.None || W.Tree[cell] > 0;
			// The single hovered cell, red on fixed roads or when there is nothing to clear.
			ShowCells(_dragList, _ => any && !W.FixedRoad[cell]);
			if (W.FixedRoad[cell]) SetHint(Loc.T(W.FixedCellReason(cell)), true);
			else if (W.Surf[cell] != Surface.None) SetHint(W.Surf[cell] == Surface.Road ? Loc.T("Remove road") : Loc.T("Remove path"), false);
			else if (W.Tree[cell] > 0) SetHint(Loc.F("Fell tree - {0}", MathUtil.Money(World.TreeClearCost)), false);
			else SetHint(Loc.T("Nothing to remove here"), true);
		}
	}

	/// <summary>
	/// Features take precedence over parcels; the hint is flagged bad when access is missing and
	/// unaffordable.
	/// </summary>
	private void UpdateLand(int cell)
	{
		var (cx, cz) = W.XZ(cell);

		int fi = W.FeatureAt[cell];
		if (fi >= 0 && fi < W.Features.Count)
		{
			var f = W.Features[fi];
			SetHint(f.Access ? Loc.F("{0}: your guests already have access", Loc.T(f.Name)) : Loc.F("Buy access to {0} - {1} (click)", Loc.T(f.Name), MathUtil.Money(f.Cost)), !f.Access && !W.Eco.CanAfford(f.Cost));
			return;
		}
		int p = W.ParcelOf(cx, cz);
		// A cell in no parcel can't be bought.
		if (p < 0) { SetHint(Loc.T("Public road. Not for sale, sadly."), true); return; }
		bool ok = W.CanBuyParcel(p, out string why);
		// No plate over land already owned.
		_parcelPlate.Visible = W.Parcel[p] != ParcelState.Owned;
		var (px, pz) = W.ParcelOrigin(p);
		_parcelPlate.Position = new((px + 4f) * 3f, 0.1f, (pz + 4f) * 3f);
		_parcelPlate.MaterialOverride = ok ? _okPlate : _badPlate;
		if (W.Parcel[p] == ParcelState.Owned) SetHint(Loc.T("You own this land"), false);
		else SetHint(ok ? Loc.F("Buy this land - {0} (click)", MathUtil.Money(W.ParcelPrice[p])) : Loc.F("{0} ({1})", Loc.T(why), MathUtil.Money(W.ParcelPrice[p])), !ok);
	}

	/// <summary>
	/// Select and Land act only on clicks; drag builds commit on any release, and a single ghost is
	/// placed at the hover cell whether or not the mouse moved.
	/// </summary>
	private void OnLeftRelease(Vector2 pos, bool click)
	{
		switch (Tool)
		{
			case Tool.Select:
				if (!click) break;
				object o = PickAt(pos);
				if (o is AdSurface ad) { Ui?.ShowAd(ad.Slot); break; } // an ad surface opens its slot instead of being selected
				// Clicking the already-selected agent or vehicle again starts following it.
				if (o != null && o == Selected && (o is Agent || o is Vehicle)) FollowSelected();
				if (o != null) Sfx.Play(Snd.UiClick);
				Select(o);
				break;
			case Tool.Build when BuildDef != null:
				if (BuildDef.IsSurface || BuildDef.Draggable) CommitDragBuild();
				else if (_hoverCell >= 0) PlaceAt(_hoverCell);
				break;
			case Tool.Bulldoze:
				CommitBulldoze(click);
				break;
			case Tool.Land:
				if (click && _hoverCell >= 0) BuyAt(_hoverCell);
				break;
		}
		// Every release ends the drag, whatever the tool.
		_dragging = false;
	}

	private void PlaceAt(int cell)
	{
		var d = BuildDef;
		int rot = d.Kind == BuildKind.Underpass ? BuildRot & 2 : BuildRot;
		var (ox, oz) = GhostOrigin(cell, d, rot);
		// Rechecked because the world may have changed since the ghost was drawn; a refusal floats
		// its reason and plays the deny sound.
		if (!W.CanPlace(d, ox, oz, rot, out string why, out int cost)) { W.Float(W.CellCenter(cell), why, Bad); Sfx.Play(Snd.UiDeny); return; }
		var s = W.PlaceStructure(d, ox, oz, rot);
		W.Float(s.Center, "-" + MathUtil.Money(cost), Spent);
		Structures.ViewOf(s)?.PopIn();
		Sounds?.Built(d, s.Center);
		// Unique buildings are finished the instant you place one, they shouldn't keep accepting the same click
		if (d.Unique) SetTool(Tool.Select);
	}

	private void CommitDragBuild()
	{
		if (_dragList.Count == 0) return;
		var d = BuildDef;
		// The amount spent is measured as the change in money, so a drag that only partly succeeds
		// reports what it really cost.
		float before = W.Eco.Money;
		if (d.IsSurface)
		{
			Surface surf = d.Kind == BuildKind.Road ? Surface.Road : Surface.Path;
			// Nothing painted floats the current hint, which UpdateDragBuild filled with the
			// reason this frame.
			if (W.PaintSurface(_dragList, surf) == 0) { W.Float(W.CellCenter(_dragList[^1]), Hint, Bad); Sfx.Play(Snd.UiDeny); }
		}
		else
		{
			// Placed one at a time along the drag; whatever no longer fits is skipped.
			foreach (var c in _dragList)
			{
				var (ox, oz) = W.XZ(c);
				// Checked per cell, since each placement can block the next along the drag.
				if (W.CanPlace(d, ox, oz, 0, out _, out _))
				{
					var s = W.PlaceStructure(d, ox, oz, 0);
					Structures.ViewOf(s)?.PopIn();
				}
			}
		}
		// Sound and money float both appear at the drag's last cell.
		float spent = before - W.Eco.Money;
		if (spent > 0) W.Float(W.CellCenter(_dragList[^1]), "-" + MathUtil.Money(spent), Spent);
		if (spent > 0) Sounds?.Built(d, W.CellCenter(_dragList[^1]));
		_dragList.Clear();
	}

	private void CommitBulldoze(bool click)
	{
		// A click removes the structure under the cursor or clears the cell; a drag clears only
		// cells without a structure that hold a surface or tree.
		if (click && _hoverCell >= 0)
		{
			Structure s = W.StructureAtCell(_hoverCell);
			if (s != null)
			{
				if (W.CanRemove(s, out string why))
				{
					var at = s.Center;
					W.RemoveStructure(s);
					// The refund float uses the removed structure's own definition cost.
					W.Float(at, "+" + MathUtil.Money(s.Def.Cost * 0.4f), Gain);
					Sounds?.Demolished(at);
				}
				else { W.Float(s.Center, why, Bad); Sfx.Play(Snd.UiDeny); }
			}
			else if (W.ClearCell(_hoverCell, out string why)) Sounds?.Cleared(W.CellCenter(_hoverCell));
			else { W.Float(W.CellCenter(_hoverCell), why, Bad); Sfx.Play(Snd.UiDeny); }
		}
		else
		{
			int last = -1;
			foreach (var c in _dragList)
				if (W.StructAt[c] < 0 && (W.Surf[c] != Surface.None || W.Tree[c] > 0) && W.ClearCell(c, out _)) last = c;
			// One clear sound for the whole drag, at the last cell cleared.
			if (last >= 0) Sounds?.Cleared(W.CellCenter(last));
			_dragList.Clear();
		}
	}

	private void BuyAt(int cell)
	{
		int fi = W.FeatureAt[cell];
		if (fi >= 0 && fi < W.Features.Count)
		{
			var f = W.Features[fi];
			if (W.BuyAccess(f, out string why)) { W.Float(f.Entry, "-" + MathUtil.Money(f.Cost), Spent); Sfx.Play(Snd.Stamp); }
			else { W.Float(W.CellCenter(cell), why, Bad); Sfx.Play(Snd.UiDeny); }
			return;
		}
		var (cx, cz) = W.XZ(cell);
		int p = W.ParcelOf(cx, cz);
		if (p < 0) return;
		int price = W.ParcelPrice[p];
		// A purchase zeroes the tag timer so the price tags recolour on the next frame; a failed
		// buy that CanBuyParcel still allows shows nothing.
		if (W.BuyParcel(p)) { W.Float(W.CellCenter(cell), "-" + MathUtil.Money(price), Spent); Sfx.Play(Snd.Stamp); _tagTimer = 0; }
		else if (!W.CanBuyParcel(p, out string why)) { W.Float(W.CellCenter(cell), why, Bad); Sfx.Play(Snd.UiDeny); }
	}

	// ---------------- saving ----------------

	/// <summary>The camera and speed, saved beside the world because they're view state rather than game state.</summary>
	public JsonObject ViewState() => new()
	{
		["cam"] = new JsonArray(Cam.Focus.X, Cam.Focus.Y, Cam.Focus.Z, Cam.Yaw, Cam.Pitch, Cam.Distance),
		["speed"] = _speed == 0 ? _lastSpeed : _speed,
	};

	private void RestoreView(JsonObject v)
	{
		// The camera is restored only from an array of six or more: focus x, y, z, yaw, pitch and
		// distance, in the order ViewState writes them.
		if (v["cam"] is JsonArray a && a.Count >= 6)
			Cam.SetView(new(J.Num(a[0], 0f), J.Num(a[1], 0f), J.Num(a[2], 0f)), J.Num(a[3], 0f), J.Num(a[4], 50f), J.Num(a[5], 70f), true);
		// Clamped to 1 or more, so a restored game runs; set directly, so it skips SpeedChanged.
		_speed = _lastSpeed = Math.Clamp(J.I(v, "speed", 1), 1, Speeds.Length - 1);
	}

	/// <summary>Saves to the slot and reports how it went; returns the error, or null.</summary>
	public string SaveTo(string slot)
	{
		string err = SaveGame.TrySave(W, slot, ViewState());
		// The quicksave slot gets its own message pointing to F9.
		Notice?.Invoke(err ?? (slot == "quicksave" ? Loc.T("Quicksaved. F9 brings you back here.") : Loc.F("Saved as \"{0}\".", slot)), err != null);
		return err;
	}

	public void QuickLoad()
	{
		// Missing quicksave is reported instead of attempting the load.
		if (!SaveGame.Exists("quicksave")) { Notice?.Invoke(Loc.T("No quicksave yet. Press F5 to make one."), true); return; }
		string err = Main.Instance.LoadGame("quicksave");
		if (err != null) Notice?.Invoke(err, true);
	}

	public override void _UnhandledInput(InputEvent e)
	{
		if (!Interactive) return; // a demo behind the menu has no keyboard owner

		// Key repeats are ignored, so holding a key fires it once.
		if (e is InputEventKey k && k.Pressed && !k.Echo)
		{
			if (Cam.KeyboardBlocked) return;
			switch (k.Keycode)
			{
				case Key.Space: TogglePause(); break;
				case Key.Key1: Speed = 1; break;
				case Key.Key2: Speed = 2; break;
				case Key.Key3: Speed = 3; break;
				case Key.Key4: Speed = 4; break;
				// Shift+R is left unhandled for other nodes.
				case Key.R: if (!k.ShiftPressed) { if (Tool == Tool.Build) RotateBuild(); } else return; break;
				case Key.F: FollowSelected(); break;
				case Key.B: SetTool(Tool == Tool.Bulldoze ? Tool.Select : Tool.Bulldoze); break;
				case Key.L: SetTool(Tool == Tool.Land ? Tool.Select : Tool.Land); break;
				case Key.Delete:
					if (Selected is Structure s)
					{
						// Unlike the bulldozer click, this shows no refund float and plays no
						// sound.
						if (W.CanRemove(s, out string why)) W.RemoveStructure(s);
						else W.Float(s.Center, why, new Color(1f, 0.4f, 0.3f, 1f));
					}
					break;
				// With saving off, F5 and F9 are left unhandled.
				case Key.F5: if (SaveEnabled) SaveTo("quicksave"); else return; break;
				case Key.F9: if (SaveEnabled) QuickLoad(); else return; break;
				case Key.Escape:
					// Escape steps back one level at a time: the drag, then the tool, then the
					// selection, and only then the menu.
					if (_dragging) { _dragging = false; _leftDown = false; }
					else if (Tool != Tool.Select) SetTool(Tool.Select);
					else if (Selected != null) Select(null);
					else MenuRequested?.Invoke();
					break;
				// Other keys return without being marked handled.
				default: return;
			}
			GetViewport().SetInputAsHandled();
			return;
		}

		if (e is InputEventMouseButton mb)
		{
			if (mb.ButtonIndex == MouseButton.Left)
			{
				if (mb.Pressed)
				{
					_leftDown = true;
					_pressPos = mb.Position;
					// A drag starts only on a valid hover cell with the bulldozer or a surface or
					// draggable build.
					if (_hoverCell >= 0 && (Tool == Tool.Bulldoze || (Tool == Tool.Build && BuildDef != null && (BuildDef.IsSurface || BuildDef.Draggable)))) { _dragging = true; _dragStart = _hoverCell; }
				}
				else if (_leftDown)
				{
					_leftDown = false;
					bool click = mb.Position.DistanceTo(_pressPos) < 6f;
					OnLeftRelease(mb.Position, click);
				}
			}
			else if (mb.ButtonIndex == MouseButton.Right)
			{
				// Only a right click that moves under 6 px cancels: first the drag, else the tool.
				if (mb.Pressed) { _rightPress = mb.Position; }
				else if (mb.Position.DistanceTo(_rightPress) < 6f)
				{
					if (_dragging) { _dragging = false; _leftDown = false; }
					else if (Tool != Tool.Select) SetTool(Tool.Select);
				}
			}
		}
	}
}
