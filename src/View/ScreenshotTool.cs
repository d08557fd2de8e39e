/*
 * Renders one screenshot and exits. _Ready either puts up the title screen or builds a Game from a
 * save or a generated map, then applies weather, camera framing, a selection, an overlay and a
 * tool, in that order. _Process counts frames and reapplies any forced weather on each one. Once
 * the wait for the chosen mode has passed, it captures the viewport, writes the image in the
 * format given by the output extension and quits the tree.
 */
using System;
using System.IO;
using System.Globalization;
using System.Text.Json.Nodes;
using Godot;

using CampingManager.Audio;
using CampingManager.Sim;

namespace CampingManager.View;

/// <summary>
/// Offscreen renderer for README screenshots: builds the 3D game for a named camp preset, centres
/// the camera on the busiest pitches, dresses the UI the way the player would leave it, saves one
/// PNG and quits. Run:
///   godot --path godot res://Tools/Screenshot.tscn -- --map copper-ford-lodge \
///     --preset camp --time 13 --sim-hours 36 --out user://readme/camp.png
/// (user:// resolves to the project's app_userdata/CampingManager directory.)
/// </summary>
public partial class ScreenshotTool : Node
{
    public string MapId;
    public string OutPath;
    public string CameraPreset; // overview | high | close | entrance | camp | party | feature | kind:... | x,z,pitch,dist,height
    /// <summary>
    /// Hour, SimHours and Level only reach the Game when a map is generated; a LoadSlot run ignores
    /// them.
    /// </summary>
    public float Hour;
    public float SimHours;
    public int Level;
    public bool Hud;
    public bool Sound;          // wait for the bank, let ambience begin, and print the cue mix
    public string Select;       // none | guest | structure | pitch | feature → click-select that thing (shows the panel)
    public string Window;       // menu | markets | records | assets → opens that overlay before shooting
    public string ToolName;     // bulldoze | land | any BuildCatalog kind → picks that cursor mode
    public string Mouse;        // x,y → where to draw the tool's cursor (defaults to screen centre)
    public string LoadSlot;     // load that save instead of generating a map
    public string SaveAs;       // write the current state as a save before shooting
    public string WeatherName;
    /// <summary>
    /// Applied by calling RotateBuild this many times after the tool is picked.
    /// </summary>
    public int Rot;             // extra 16ths of a turn on the build ghost

    Game _game;
    /// <summary>
    /// Set only when WeatherName parses; a non-null value also lengthens the frame wait in
    /// _Process.
    /// </summary>
    Weather? _weather;
    /// <summary>
    /// Counts frames only after the sound bank is ready when Sound is on.
    /// </summary>
    int _frames;
    bool _saved;

    public override void _Ready()
    {
        // Sound starts before either branch, so the title shot can also wait for the bank.
        if (Sound) { SoundBank.Start(); Sfx.Init(this); }
        // The title isn't a world; render the real TitleScreen and shoot it. Other windows opened from
        // the title are reachable too: licences:godot / licences:dotnet / ads.
        if ((CameraPreset ?? "").ToLowerInvariant() == "title")
        {
            var title = new UI.TitleScreen();
            AddChild(title);
            // The credits can land on any tab: licences / licences:godot / licences:dotnet.
            string arg = (Window ?? "").ToLowerInvariant();
            // Compared after lowercasing, so "Licences:Godot" selects tab 1 like "licences:godot";
            // plain "licences" gets tab 0.
            if (arg.StartsWith("licences"))
                title.ShowLicences(arg.EndsWith(":godot") ? 1 : arg.EndsWith(":dotnet") ? 2 : 0);
            if (arg == "ads")
                UI.AdQuestion.Open(title, null);
            // No Game is built here, so _Process sees a null _game and waits the default number of
            // frames.
            return;
        }
        // An unknown or null MapId falls back to the first map in Maps.All.
        var map = Maps.Get(MapId) ?? Maps.All[0];
        if (LoadSlot != null)
        {
            var w = SaveGame.Load(LoadSlot, out var view);
            _game = new Game { Preloaded = w, PreloadedView = view, ShowUi = Hud };
        }
        else
            _game = new Game { Map = map, Seed = 1234, Level = Level, PrewarmHours = SimHours, TargetHour = Hour, ShowUi = Hud };
        AddChild(_game);
        // Saves before the weather, camera and UI overrides below, so none of them goes into the
        // save.
        if (SaveAs != null) SaveGame.Save(_game.W, SaveAs);
        // Case-insensitive, so "rain" and "Rain" both parse; a null or unknown name leaves the
        // weather untouched and _weather null.
        if (Enum.TryParse(WeatherName, true, out Weather want)) { _game.W.Weather = want; _weather = want; }
        _game.Speed = 1;              // visible for the whole run; PrewarmHours already did the sim
        ApplyPreset();
        ApplySelection();
        // "menu" is matched case-sensitively; any other non-empty name goes to Ui.Open as given.
        if (Window == "menu") _game.Ui?.ShowPause(true);
        else if (!string.IsNullOrEmpty(Window)) _game.Ui?.Open(Window);
        ApplyTool();
    }

    /// <summary>Drive the build/demolish/land machinery the way mouse motion would, then leave the
    /// cursor where a saved screenshot can show it (catalogue entries are BuildKind names).</summary>
    void ApplyTool()
    {
        if (!string.IsNullOrEmpty(Mouse))
        {
            var p = Mouse.Split(',');
            // Parsed with the invariant culture, so "640.5,360" gives (640.5, 360) whatever the
            // machine locale.
            _game.FakeMouse = new Vector2(float.Parse(p[0], CultureInfo.InvariantCulture), float.Parse(p[1], CultureInfo.InvariantCulture));
        }
        if (string.IsNullOrEmpty(ToolName)) return;
        switch (ToolName.ToLowerInvariant())
        {
            // Returns early, so Rot is not applied to the bulldoze or land tools.
            case "bulldoze": _game.SetTool(Tool.Bulldoze); return;
            case "land": _game.SetTool(Tool.Land); return;
        }
        // A name that is not a BuildKind sets no tool.
        if (Enum.TryParse(ToolName, true, out BuildKind kind))
            _game.SetTool(Tool.Build, BuildCatalog.Get(kind));
        for (int i = 0; i < Rot; i++) _game.RotateBuild();
    }

    /// <summary>Click-select a piece of the camp, so a Reveal pass shows the side panel and its
    /// highlight ring (the README's "inspect everything" coverage).</summary>
    void ApplySelection()
    {
        var w = _game.W;
        switch ((Select ?? "").ToLowerInvariant())
        {
            case "guest":
                // The most interesting guest in the run: the staying adult with the most thoughts.
                Guest pick = null;
                foreach (var g in w.Guests)
                    if (!g.Child && g.Party.State == PartyState.Staying && (pick == null || g.Thoughts.Count > pick.Thoughts.Count))
                        pick = g;
                if (pick != null) { _game.Select(pick); return; }
                break;
            case "structure":
                foreach (var s in w.Structures)
                    if (s.Def.Service == Service.Toilet) { _game.Select(s); return; }
                break;
            case "pitch":
                // A pitch should be HELD, or the panel reads as VACANT — so take the first staying party.
                foreach (var s in w.Structures)
                    if (s.Def.IsLodging && s.Units.Count > 0 && s.Units[0].Occupant != null) { _game.Select(s); return; }
                break;
            case "feature":
                // When nothing matches, the switch falls out with nothing selected and no panel.
                if (w.Features.Count > 0) { _game.Select(w.Features[0]); return; }
                break;
        }
    }

    /// <summary>
    /// Averages one point per owned parcel: an origin of (10, 20) contributes (42, 72). With no
    /// owned parcels it returns the entrance point.
    /// </summary>
    static Vector3 OwnedCenter(World w)
    {
        float sx = 0, sz = 0; int n = 0;
        // ReSharper disable once ForCanBeConvertedToForeach — 'for' is what we want
        for (int i = 0; i < w.Parcel.Length; i++) if (w.Parcel[i] == ParcelState.Owned)
        {
            var (px, pz) = w.ParcelOrigin(i);
            sx += (px + 4f) * 3f; sz += (pz + 4f) * 3f; n++;
        }
        // Dividing by n is guarded, so a world with no owned land still yields a point.
        return n > 0 ? new Vector3(sx / n, 0, sz / n) : w.EntrancePoint;
    }

    void ApplyPreset()
    {
        var w = _game.W; var cam = _game.Cam;
        var center = OwnedCenter(w);
        // The preset is lowercased here, which is why the kind: lookup below compares against a
        // lowercased kind name.
        string preset = (CameraPreset ?? "overview").ToLowerInvariant();
        switch (preset)
        {
            case "overview": cam.SetView(center, Mathf.DegToRad(15), 52, 150); break;
            case "high":     cam.SetView(center, Mathf.DegToRad(0), 78, 200); break;
            case "close":    cam.SetView(w.Reception.Center + new Vector3(0, 0, -6), Mathf.DegToRad(25), 32, 34); break;
            case "entrance": cam.SetView(w.EntrancePoint + new Vector3(0, 0, -4), Mathf.DegToRad(-30), 26, 26); break;
            case "camp": case "party":
                // The emptiest shots are usually the bug: frame the biggest occupied pitch, where the
                // sim actually parked people that night.
                Structure busiest = null; int most = -1;
                foreach (var s in w.Structures)
                    if (s.Def.IsLodging)
                    {
                        int n = 0;
                        // Each occupied unit counts its occupant plus that occupant's Members, so
                        // a unit holding 3 members counts 4.
                        foreach (var u in s.Units) if (u.Occupant != null) n += 1 + u.Occupant.Members.Count;
                        // Starting most at -1 means the first lodging wins even with nobody in it,
                        // so busiest is null only when there is no lodging at all.
                        if (n > most) { most = n; busiest = s; }
                    }
                Vector3 at = busiest != null ? busiest.Center : center;
                // Both presets use the same target and angles; party only pulls in from 30 to 16.
                cam.SetView(at, Mathf.DegToRad(30), 30, preset == "party" ? 16 : 30);
                break;
            case "feature":
                // Frame an authored landmark so the camera buildings sit in the shot.
                var lm = w.Features.Count > 0 ? (w.Features[0].Landmark != Vector3.Zero ? w.Features[0].Landmark : w.Features[0].Center) : center;
                cam.SetView(lm, Mathf.DegToRad(20), 38, 70);
                break;
            default:
                // "kind:cabin" frames that structure kind, so each can be inspected at close range.
                if (preset.StartsWith("kind:"))
                {
                    var bits = preset.Substring(5).Split(',');
                    var s = w.Structures.Find(s => s.Def.Kind.ToString().ToLowerInvariant() == bits[0]);
                    // "kind:cabin,45,40,20" frames the first cabin at 45 degrees with 40 and 20 as
                    // the last two view values; missing values default to 30, 32 and 30.
                    float F(int i, float d) => bits.Length > i ? float.Parse(bits[i], CultureInfo.InvariantCulture) : d;
                    cam.SetView(s != null ? s.Center : center, Mathf.DegToRad(F(1, 30)), F(2, 32), F(3, 30));
                    break;
                }
                var parts = preset.Split(',');
                if (parts.Length == 5)
                {
                    float F(int i) => float.Parse(parts[i], CultureInfo.InvariantCulture);
                    // "10,20,35,40,60" targets (10, 0, 20) at 35 degrees with 40 and 60 as the
                    // last two view values.
                    cam.SetView(new Vector3(F(0), 0, F(1)), Mathf.DegToRad(F(2)), F(3), F(4));
                }
                else cam.SetView(center, 0.3f, 50, 140);
                break;
        }
    }

    public override void _Process(double delta)
    {
        // Once the capture has run, later frames do nothing while Quit takes effect.
        if (_saved) return;
        if (_game == null && _frames == 0) GD.Print("Title screen shot");
        // With sound on, wait for the background bank first. WAV streaming needs app frames to refill
        // its buffer, so the wait also keeps the music moving.
        if (Sound && !SoundBank.AllReady) return;
        _frames++;
        if (Sound)
        {
            // Print the cue mix every 120 frames as the run goes.
            if (_game?.Sounds != null && _frames % 120 == 0) GD.Print($"[sound] {_game.W.Clock.TimeText}\n{_game.Sounds.Describe()}");
        }
        // Reapplied every frame so the forced weather holds for the whole wait.
        if (_weather is Weather wx && _game != null) _game.W.Weather = wx;
        // The wait is 600 frames with sound, 540 with forced weather and 90 otherwise.
        if (_frames < (Sound ? 600 : _weather is null ? 90 : 540)) return;
        // Set before saving, so a failed save still does not retry.
        _saved = true;
        var img = GetViewport().GetTexture().GetImage();
        // Godot virtual paths are turned into OS paths before saving; any other path is used as
        // given.
        string path = OutPath.StartsWith("user://") || OutPath.StartsWith("res://") ? ProjectSettings.GlobalizePath(OutPath) : OutPath;
        string ext = Path.GetExtension(path).ToLowerInvariant();
        // JPEG is saved at quality 0.90 and WebP lossily at 0.88; any other extension, including
        // none, writes PNG.
        var err = ext is ".jpg" or ".jpeg" ? img.SaveJpg(path, 0.90f)
                : ext == ".webp" ? img.SaveWebp(path, true, 0.88f)
                : img.SavePng(path);
        GD.Print(err == Error.Ok ? $"Screenshot saved: {path}" : $"Screenshot failed: {err}");
        GetTree().Quit();
    }
}
