/*
 * Chooses at startup what the process runs, from command-line flags tried in a fixed order:
 * simulation and save tests, screenshot, pose-sheet, ad and UI test tools, a sound export, or a
 * normal launch. Tool and test modes return early, before player settings are read, so they never
 * touch the settings file. A normal launch loads settings, starts audio and ads, then opens a
 * saved game, a new game or the title screen. Every screen change goes through Swap, which keeps
 * exactly one current screen, and leaving the tree writes the missing-translation list and starts
 * a quit watchdog.
 */
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using CampingManager.Ads;
using CampingManager.Audio;
using CampingManager.Sim;
using CampingManager.UI;
using CampingManager.View;
using Godot;

namespace CampingManager;

/// <summary>
/// The composition root: owns the current screen and is the only node that knows which screen
/// leads to which.
/// </summary>
public partial class Main : Node
{
    /// <summary>
    /// The one screen currently shown; Swap replaces it and OnLanguageChanged inspects it.
    /// </summary>
    private Node? _current;

    /// <summary>The running game's root, for things that must outlive a scene reload.</summary>
    public static Main? Instance { get; private set; }

    /// <summary>
    /// --missing path: write the sorted set of English strings the code asked Loc for without a
    /// translation, on quit. Untranslated strings still show in English — this is the to-translate
    /// list, free, from actually playing the game in a language.
    /// </summary>
    private string? _missingOut;

    public override void _Ready()
    {
        Instance = this;
        // Setting both the default for new threads and the current thread makes the number parsing
        // below and any formatting independent of the player's OS locale.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        string[] args = OS.GetCmdlineUserArgs();

        // Returns the word after the first occurrence of name; a flag given as the last argument
        // has no value and yields def, so "--lang" alone gives null.
        string Arg(string name, string def)
        {
            for (int i = 0; i < args.Length - 1; i++)
                if (args[i] == name)
                    return args[i + 1];
            return def;
        }

        bool Has(string name) => Array.IndexOf(args, name) >= 0;
        float F(string name, string def) => float.Parse(Arg(name, def), CultureInfo.InvariantCulture);

        // The local functions capture args itself, so falling back to the full argument list here
        // also changes what Arg and Has see.
        if (args.Length == 0) args = OS.GetCmdlineArgs();

        bool testing = Has("--shot") || Has("--uitest");

        // A screenshot must never reach the player's real save. --savedir points SaveGame at a
        // scratch folder instead, so every path that loads or saves works unchanged against it.
        if (Arg("--savedir", null) is string saveDir)
            SaveGame.Dir = ProjectSettings.GlobalizePath(saveDir);

        // Tracking is switched on before the first Loc.Set so that misses from the very first
        // screen are collected.
        _missingOut = Arg("--missing", null);
        Loc.TrackMissing = _missingOut is not null;
        string? langArg = Arg("--lang", null);
        // Tool and test runs use English unless --lang is given; the saved language is applied
        // only further down.
        Loc.Set(langArg ?? "en");

        // Each mode returns once handled, so the first flag matched wins: --shot together with
        // --uitest takes the screenshot.
        if (Has("--simtest"))
        {
            int days = int.Parse(Arg("--days", "3"));
            int lvl = int.Parse(Arg("--level", "0"));
            SimTest.StartDay = int.Parse(Arg("--startday", "1"));
            string? verboseMap = Arg("--map", null);
            int failures = SimTest.Run(days, lvl, verboseMap);
            // Exit code 1 when any case failed and 0 otherwise, so a script can check the result.
            GetTree().Quit(failures > 0 ? 1 : 0);
            return;
        }

        if (Has("--savetest"))
        {
            int problems = SaveTest.Run(int.Parse(Arg("--level", "2")), Arg("--map", null));
            GetTree().Quit(problems > 0 ? 1 : 0);
            return;
        }

        // Only --shot and --uitest start the ad client here, in its adsOnly form; the other tool
        // modes run without it.
        if (testing) AdClient.Start(this, args, adsOnly: true);

        if (Has("--adtest"))
        {
            AddChild(new AdTest { OutPath = Arg("--out", "user://adtest.png") });
            return;
        }

        if (Has("--shot"))
        {
            var tool = new ScreenshotTool
            {
                MapId = Arg("--map", "bay"),
                Hour = float.Parse(Arg("--hour", "15"), CultureInfo.InvariantCulture),
                SimHours = float.Parse(Arg("--sim", "6"), CultureInfo.InvariantCulture),
                OutPath = Arg("--out", "user://shot.png"),
                Level = int.Parse(Arg("--level", "1")),
                CameraPreset = Arg("--cam", "overview"),
                Hud = Has("--hud"),
                Select = Arg("--select", null),
                Window = Arg("--window", null),
                ToolName = Arg("--tool", null),
                Rot = int.Parse(Arg("--rot", "0")),
                Mouse = Arg("--mouse", null),
                LoadSlot = Arg("--load", null),
                SaveAs = Arg("--saveas", null),
                WeatherName = Arg("--weather", null),
                Sound = Has("--sound"),
            };
            AddChild(tool);
            return;
        }

        if (Has("--posesheet"))
        {
            AddChild(new PoseSheet
            {
                OutPath = Arg("--out", "user://poses.png"),
                Anims = Arg("--anims", null),
                View = Arg("--view", "front"),
                CarryName = Arg("--carry", null),
                Frames = int.Parse(Arg("--frames", "6")),
                Habits = int.Parse(Arg("--habits", "0")),
                Step = F("--step", "0.3"),
                Start = F("--t0", "2"),
                Speed = F("--speed", "1.7"),
                Zoom = F("--zoom", "1"),
                Child = Has("--child"),
                Old = Has("--old"),
                Talking = Has("--talk"),
                Seed = F("--seed", "13.7"),
            });
            return;
        }

        if (Has("--uitest"))
        {
            AddChild(new UiTest { OutPath = Arg("--out", "user://uitest.png") });
            return;
        }

        if (Has("--sounds"))
        {
            int failures = SoundBank.Export(ProjectSettings.GlobalizePath(Arg("--sounds", "user://sounds")));
            // Export's result is treated like a failure count: any nonzero value exits with code
            // 1.
            GetTree().Quit(failures > 0 ? 1 : 0);
            return;
        }

        // Player settings: only a real run reads and writes them.
        Settings.Persist = true;
        // Every tool branch above has returned before this point, so only a normal launch reads or
        // writes settings.
        Settings.Load();
        AdClient.Start(this, args);
        Settings.ApplyDisplay();
        // A --lang argument overrides the saved choice for this session without storing it.
        if (langArg is null) Settings.ApplyLanguage();
        // Subscribed after the startup language is set, so the initial switch rebuilds nothing;
        // later switches refresh the current screen.
        Loc.Changed += OnLanguageChanged;
        SoundBank.Start();
        Sfx.Init(this);

        if (Has("--load"))
        {
            // A failed load prints its error and falls through to --start or the title screen.
            string? err = LoadGame(Arg("--load", "quicksave"));
            if (err is null) return;
            GD.PrintErr(err);
        }

        if (Has("--start"))
        {
            // An unknown map id falls back to the first map in Maps.All.
            StartGame(Maps.Get(Arg("--start", "bay")) ?? Maps.All[0], seed: 0, demo: Has("--demo"));
            return;
        }

        ShowTitle();
    }

    public override void _ExitTree()
    {
        Loc.Changed -= OnLanguageChanged;
        // Written from the exit hook so the list covers the whole session.
        if (_missingOut is not null)
            Loc.WriteMissing(ProjectSettings.GlobalizePath(_missingOut));
        QuitForSure();
    }

    private static void QuitForSure()
    {
        if (Debugger.IsAttached) return;   // under the editor, the editor owns the lifetime
        // A background thread kills the process if it is still alive ten seconds after the tree
        // exits; IsBackground keeps the thread itself from holding the process open.
        new Thread(() =>
        {
            Thread.Sleep(10_000);
            Process.GetCurrentProcess().Kill();
        }) { IsBackground = true, Name = "Quit watchdog" }.Start();
    }

    private void OnLanguageChanged()
    {
        // The title is built anew in the new language, while a running game only rebuilds its
        // interface and keeps its world; any other screen is left as it is.
        if (_current is TitleScreen) ShowTitle();
        else if (_current is Game game) game.RebuildUi();
    }

    /// <summary>F11 / Alt+Enter: toggle fullscreen from anywhere.</summary>
    public override void _Input(InputEvent e)
    {
        // Echo repeats are ignored, so holding F11 does not flip the mode on every key repeat; the
        // Alt check accepts both Enter keys.
        if (e is InputEventKey { Pressed: true, Echo: false } key
            && (key.Keycode == Key.F11
                || (key is { AltPressed: true, Keycode: Key.Enter or Key.KpEnter })))
        {
            Settings.ToggleFullscreen();
            // Marking the event handled keeps other nodes from acting on the same key.
            GetViewport().SetInputAsHandled();
        }
    }

    public void ShowTitle()
    {
        Swap(new TitleScreen());
    }

    public void StartGame(MapDef map, int seed = 0, bool demo = false)
    {
        var game = new Game
        {
            Map = map,
            Seed = seed,
            Demo = demo,
            SaveEnabled = true,
        };
        Swap(game);
    }

    /// <summary>Load a slot and build it; returns the error, or null when the game is up.</summary>
    public string? LoadGame(string slot)
    {
        // On failure the world is null and error carries the reason, which goes back to the caller
        // unchanged.
        World? world = SaveGame.TryLoad(slot, out var view, out string? error);
        if (world is null) return error;
        var game = new Game
        {
            Preloaded = world,
            PreloadedView = view,
            LoadedFrom = slot,
            SaveEnabled = true,   // a loaded game keeps its slot too
        };
        Swap(game);
        return null;
    }

    private void Swap(Node next)
    {
        // QueueFree removes the old screen at the end of the frame, so for the rest of this frame
        // the old and new screens are both in the tree.
        _current?.QueueFree();
        _current = next;
        AddChild(next);
    }
}
