/*
 * Holds the player's language, advertising answer, display mode and volumes in one config file
 * with general, display and sound sections. Load fills the static state once at startup; each
 * setter updates it, applies it where needed, writes the whole file through Save and raises its
 * event. Save does nothing until Persist is set, which keeps tool runs from writing. An
 * advertising agreement is stored together with the version of the text it was given to, and
 * loading discards an agreement whose text version differs from CurrentAdsText.
 */
using System;
using System.Globalization;
using Godot;

namespace CampingManager;

/// <summary>
/// Player choices that outlive the session — what the settings screen has and restart no
/// longer forgets. One file under user://, apart from the save, so resetting a game does
/// not reset the player.
/// </summary>
public static class Settings
{
    private const string FilePath = "user://settings.cfg";

    /// <summary>The version of the advertising text an agreement is given to.</summary>
    private const string CurrentAdsText = "2026-12-16";

    /// <summary>
    /// Whether changes are written at all. Off in every screenshot script: a headless run must
    /// not rewrite the real settings file.
    /// </summary>
    public static bool Persist;

    /// <summary>"" is not an answer — it says "whatever the OS speaks".</summary>
    public static string Language { get; private set; } = "";

    /// <summary>NotAsked → ask; any answer is remembered and not asked again.</summary>
    public static AdChoice Ads { get; private set; } = AdChoice.NotAsked;

    /// <summary>When the player agreed — written next to <see cref="Ads"/> and shown on the settings screen, because "Real" is agreement that outlives the session and has to be findable when it is time to ask again.</summary>
    public static string AdsAgreed { get; private set; } = "";

    public static event Action? DisplayChanged, AdsChanged;

    /// <summary>
    /// A missing or unreadable file returns at once and leaves every default in place: system
    /// language, ads not asked, windowed, borderless as the fullscreen mode and the built-in
    /// volumes.
    /// </summary>
    public static void Load()
    {
        var cfg = new ConfigFile();
        if (cfg.Load(FilePath) != Error.Ok) return;
        Language = (string)cfg.GetValue("general", "language", "");
        ReadAds(cfg);
        // An unrecognised mode name keeps the current Display.
        if (Enum.TryParse((string)cfg.GetValue("display", "mode", "Windowed"), out DisplayMode m))
            Display = m;
        // Only the two native modes are remembered — every non-Windowed value is a variant of
        // fullscreen, but toggling must return to the one you left, not re-derive it.
        if (Enum.TryParse((string)cfg.GetValue("display", "last_fullscreen", "Borderless"), out DisplayMode f)
            && f != DisplayMode.Windowed)
            LastFullscreen = f;
        // Each stored volume is clamped to 0..1, so a hand-edited 1.5 reads as 1; a missing key
        // keeps its default.
        for (int k = 0; k < Volumes.Length; k++)
            Volumes[k] = Math.Clamp((float)cfg.GetValue("sound", VolumeKeys[k], Volumes[k]), 0f, 1f);
    }

    /// <summary>
    /// VolumeKind values index Volumes and VolumeKeys directly, so their order has to match:
    /// master, ambience, interface.
    /// </summary>
    public static float Volume(VolumeKind k) => Volumes[(int)k];

    public static void SetVolume(VolumeKind k, float v, bool save = true)
    {
        Volumes[(int)k] = Math.Clamp(v, 0f, 1f);
        Audio.Sfx.ApplyVolumes();
        // With save false the new level is applied without writing the file.
        if (save) Save();
    }

    /// <summary>Persists immediately — a choice you can lose by closing the window is stored wrongly.</summary>
    public static void SetLanguage(string code)
    {
        // Saved before Loc.Set, so the choice is on disk even when that language has no table and
        // the game stays in English.
        Language = code;
        Save();
        Loc.Set(code);
    }

    /// <summary>
    /// An empty Language follows the OS language on every launch.
    /// </summary>
    public static void ApplyLanguage() => Loc.Set(string.IsNullOrEmpty(Language) ? Loc.SystemDefault() : Language);

    public static void SetAds(AdChoice choice)
    {
        // Repeating the current answer changes nothing, so an agreement keeps its original stamp.
        if (choice == Ads) return;
        Ads = choice;
        // Real is agreement to the exact ask on screen, so record that ask — the moment and
        // the text that explained it. Anything else agrees to nothing, so neither stamp.
        AdsAgreed = choice == AdChoice.Real
            ? System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm'Z'", System.Globalization.CultureInfo.InvariantCulture)
            : "";
        // ReadAds compares this stored text version with CurrentAdsText on the next load.
        AdsText = choice == AdChoice.Real ? CurrentAdsText : "";
        Save();
        AdsChanged?.Invoke();
    }

    /// <summary>Persists immediately, like <see cref="SetLanguage"/> — a choice you can lose by closing the window is stored wrongly.</summary>
    public static void SetDisplay(DisplayMode m)
    {
        Display = m;
        // LastFullscreen only ever holds a fullscreen mode, which is what ToggleFullscreen returns
        // to: choosing Fullscreen and then toggling twice goes to Windowed and back to Fullscreen.
        if (m != DisplayMode.Windowed) LastFullscreen = m;
        ApplyDisplay();
        Save();
        DisplayChanged?.Invoke();
    }

    /// <summary>F11 / Alt+Enter: go to the fullscreen mode you last had, and back to windowed from it.</summary>
    public static void ToggleFullscreen() =>
        SetDisplay(Display == DisplayMode.Windowed ? LastFullscreen : DisplayMode.Windowed);

    /// <summary>
    /// No-op when the window is already in the target mode: each engine mode switch hides, waits a
    /// second for the platform and shows the window again, so reasserting an unchanged mode on
    /// startup freezes the game on its last frame for the whole second.
    /// </summary>
    public static void ApplyDisplay()
    {
        // Borderless maps to Godot's Fullscreen window mode and Fullscreen to ExclusiveFullscreen;
        // any other value is windowed.
        var target = Display switch
        {
            DisplayMode.Borderless => DisplayServer.WindowMode.Fullscreen,
            DisplayMode.Fullscreen => DisplayServer.WindowMode.ExclusiveFullscreen,
            _ => DisplayServer.WindowMode.Windowed,
        };
        if (DisplayServer.WindowGetMode() != target)
            DisplayServer.WindowSetMode(target);
    }

    // Sound values are kept once read whether or not any system exists for them yet — a machine
    // with ambience muted must not lose that choice to the value setting up writing the file.
    private static readonly float[] Volumes = { 0.8f, 0.8f, 0.6f };
    /// <summary>
    /// Index k names the sound key stored for Volumes[k].
    /// </summary>
    private static readonly string[] VolumeKeys = { "master", "ambience", "interface" };

    internal static void ReadAds(ConfigFile cfg)
    {
        // A missing or unrecognised value reads as NotAsked.
        Ads = Enum.TryParse((string)cfg.GetValue("general", "ads", "NotAsked"), out AdChoice a) ? a : AdChoice.NotAsked;
        AdsAgreed = (string)cfg.GetValue("general", "ads_agreed", "");
        AdsText = (string)cfg.GetValue("general", "ads_text", "");
        // Only an agreement to the current text survives loading with its stamps intact.
        if (Ads == AdChoice.Real && AdsText == CurrentAdsText) return;
        // Agreement to words that have been replaced is agreement to nothing — ask again.
        if (Ads == AdChoice.Real) Ads = AdChoice.NotAsked;
        // Other answers keep their value but lose any stamps, which only Real carries.
        AdsText = AdsAgreed = "";
    }

    internal static void WriteAds(ConfigFile cfg)
    {
        // Because Save starts from the existing file, entries already stored are left as they are
        // in that case.
        if (Ads == AdChoice.NotAsked) return;      // an unanswered ask is not stored
        cfg.SetValue("general", "ads", Ads.ToString());
        cfg.SetValue("general", "ads_agreed", AdsAgreed);
        cfg.SetValue("general", "ads_text", AdsText);
    }

    /// <summary>The display mode the player chose.</summary>
    public static DisplayMode Display { get; private set; } = DisplayMode.Windowed;

    public static DisplayMode LastFullscreen { get; private set; } = DisplayMode.Borderless;

    /// <summary>
    /// The version of the advertising text an ask used, kept next to the answer: agreement to
    /// changed words is agreement to nothing.
    /// </summary>
    public static string AdsText { get; private set; } = "";

    private static void Save()
    {
        if (!Persist) return;
        var cfg = new ConfigFile();
        // The file is loaded first so keys this method does not set are kept; a failed load just
        // starts from an empty config.
        cfg.Load(FilePath);
        // An empty Language is not written, so a file without the key means the OS language.
        if (!string.IsNullOrEmpty(Language)) cfg.SetValue("general", "language", Language);
        WriteAds(cfg);
        cfg.SetValue("display", "mode", Display.ToString());
        cfg.SetValue("display", "last_fullscreen", LastFullscreen.ToString());
        for (int k = 0; k < Volumes.Length; k++) cfg.SetValue("sound", VolumeKeys[k], Volumes[k]);
        cfg.Save(FilePath);
    }
}

/// <summary>Which sound level a slider sets; the values index Settings' volume table.</summary>
public enum VolumeKind { Master, Ambience, Interface }

/// <summary>How the game window is shown.</summary>
public enum DisplayMode { Windowed, Borderless, Fullscreen }

/// <summary>The player's answer to the advertising question.</summary>
public enum AdChoice { NotAsked, Real, MadeUp }
