/*
 * Builds the licences screen's text into a RichTextLabel, one tab at a time. Fill clears the
 * label, picks the tab's builder by index and scrolls back to the top. The builders write
 * headings, paragraphs and notices through three shared helpers. Licence texts from the engine and
 * from the bundled .NET files go through Reflow first, which rejoins hard-wrapped lines into
 * paragraphs but keeps list items, headings and blank-line breaks on lines of their own.
 */
using System;
using System.Collections.Generic;
using Godot;

namespace CampingManager.UI;

/// <summary>
/// The text behind the licences screen: our own notice, the engine's, and the runtime's.
///
/// The engine's copyright list and licence texts are read from the engine itself. The
/// runtime's two notice files ship in res://Licences; when they are missing, the error
/// is reported and a short fallback is written instead.
/// </summary>
public static class Licences
{
    /// <summary>
    /// Order matters: the index of each title here is the tab number that Fill's switch expects.
    /// </summary>
    public static readonly string[] Tabs = { Loc.N("This game"), Loc.N("Godot Engine"), Loc.N(".NET runtime") };

    public const string Publisher = "Jonas Feldmann";
    const string Street = "Beispielweg 1";
    const string Town = "10115 Musterstadt";
    const string Email = "contact@tenttycoon.example";
    const string Site = "www.tenttycoon.example";

    const string DotnetLicence = "res://Licences/dotnet-LICENSE.txt";
    const string DotnetNotices = "res://Licences/dotnet-THIRD-PARTY-NOTICES.txt";

    public static void Fill(RichTextLabel rt, int tab)
    {
        rt.Clear();
        switch (tab)
        {
            case 0: GameTab(rt); break;
            case 1: EngineTab(rt); break;
            default: DotnetTab(rt); break;
        }
        rt.ScrollToLine(0);
    }

    static void GameTab(RichTextLabel rt)
    {
        // The version shown comes from the project settings, so it follows whatever version the
        // build was exported with.
        string version = ProjectSettings.GetSetting("application/config/version", default(Variant)).AsString();

        Head(rt, "Tent Tycoon: InTents and Purposes " + version);
        Para(rt, Loc.F("© 2026 {0}. All rights reserved.", Publisher));
        Para(rt, string.Join("\n",
            Loc.T("Developer and publisher:"),
            Publisher,
            Street,
            Town,
            Loc.T("Germany"),
            Email,
            Site));
        Para(rt, Loc.T("Every model, texture, sound and person in the game is generated in code. Apart from the engine and runtime on the other tabs, it contains no third-party models, textures, sounds or fonts: text is drawn with the fonts already installed on your computer."));
        Para(rt, Loc.T("All guests, vehicles, brands, places and review sites in the game are fictional. Any resemblance to real people, products or businesses is coincidental. Signs marked as ads are the exception: those are real, and their advertisers are responsible for them."));
        Para(rt, Loc.T("Privacy: the game goes online only to fetch real ads for its signs, and only if you said yes to them. The developer's ad server then receives your IP address, the game's version and language, your kind of system and which sign the ad is for, and does not store the address. Your saves and settings stay on this computer. The privacy policy is at www.tenttycoon.com/privacy.html."));
        Para(rt, Loc.T("Made with the Godot Engine (godotengine.org) and .NET. Both are free software under the MIT licence. Their notices, and those of the libraries they include, are on the other tabs."));
    }

    static void EngineTab(RichTextLabel rt)
    {
        Head(rt, "Godot Engine");
        Notice(rt, Engine.GetLicenseText());

        Head(rt, Loc.T("Third-party components"));
        foreach (var part in Engine.GetCopyrightInfo())
        {
            var d = (Godot.Collections.Dictionary)part;
            rt.PushBold();
            rt.AddText(((Variant)d["name"]).AsString());
            rt.Pop();
            rt.Newline();
            foreach (var entry in ((Variant)d["parts"]).AsGodotArray())
            {
                var e = entry.AsGodotDictionary();
                foreach (var who in ((Variant)e["copyright"]).AsStringArray())
                    rt.AddText("© " + who + "\n");
                rt.AddText(Loc.F("Licence: {0}", ((Variant)e["license"]).AsString()) + "\n");
            }
            rt.Newline();
        }

        Head(rt, Loc.T("Licence texts"));
        // Each pair maps a licence name to its full text, which is reflowed like the main engine
        // licence.
        foreach (var pair in Engine.GetLicenseInfo())
        {
            var (name, body) = pair;
            rt.PushBold();
            rt.AddText(((Variant)name).AsString());
            rt.Pop();
            rt.Newline();
            Notice(rt, ((Variant)body).AsString());
        }
    }

    static void DotnetTab(RichTextLabel rt)
    {
        Head(rt, Loc.T(".NET runtime"));
        string text = Godot.FileAccess.GetFileAsString(DotnetLicence);
        string notices = Godot.FileAccess.GetFileAsString(DotnetNotices);
        // A file that can't be read comes back as an empty string here; if either notice is
        // missing, the error is logged and only a short summary is shown.
        if (text == "" || notices == "")
        {
            GD.PushError("The .NET licence files are missing from this build.");
            Para(rt, Loc.T("The .NET runtime is © .NET Foundation and Contributors, under the MIT licence. Its full notices are at github.com/dotnet/runtime."));
            return;
        }
        Notice(rt, text);
        Head(rt, Loc.T("Third-party notices"));
        Notice(rt, notices);
    }

    static void Head(RichTextLabel rt, string text)
    {
        // Three styles are pushed, so exactly three Pops must follow before the newline, or the
        // size, colour and bold would leak into the text after the heading.
        rt.PushFontSize(17);
        rt.PushColor(Ui.Forest);
        rt.PushBold();
        rt.AddText(text);
        rt.Pop();
        rt.Pop();
        rt.Pop();
        rt.Newline();
    }

    /// <summary>
    /// The two newlines leave a blank line after each paragraph.
    /// </summary>
    static void Para(RichTextLabel rt, string text) { rt.AddText(text.Trim()); rt.Newline(); rt.Newline(); }

    // Licence texts are wrapped at their own width, so re-flow them: rejoin lines that
    // really are one paragraph, while keeping the lists, headings and quotations that
    // are deliberately written one to a line.
    static void Notice(RichTextLabel rt, string text)
    {
        Para(rt, Reflow(text));
    }

    static string Reflow(string text)
    {
        // Windows line endings are normalised first so that the split leaves no stray carriage
        // returns.
        var lines = text.Replace("\r\n", "\n").Split('\n');
        var sb = new System.Text.StringBuilder();
        for (int i = 0; i < lines.Length; i++)
        {
            // Only trailing spaces are dropped; leading indentation stays, because KeepsBreak uses
            // it.
            string line = lines[i].TrimEnd();
            sb.Append(line);
            // The last line gets no separator after it.
            if (i == lines.Length - 1) break;
            // A short line (under 50 characters) is taken to end a paragraph or be a heading. For
            // example, a 70-character line followed by "continues the sentence" is joined with a
            // space, while a 30-character title keeps its line break.
            bool keepBreak = line.Length < 50 || KeepsBreak(lines[i + 1]);
            sb.Append(keepBreak ? '\n' : ' ');
        }
        return sb.ToString();
    }

    // Lines that open a new paragraph, list, heading or quotation.
    static bool KeepsBreak(string next)
    {
        string t = next.TrimEnd();
        // A blank next line marks a paragraph break, and an indented one marks a quotation or
        // nested block.
        if (t.Length == 0 || char.IsWhiteSpace(t[0])) return true;
        if ("-*•(".IndexOf(t[0]) >= 0) return true;
        if (t.StartsWith("Copyright", StringComparison.OrdinalIgnoreCase)) return true;
        int d = 0;
        while (d < t.Length && char.IsDigit(t[d])) d++;
        // This matches numbered items such as "1." or "12)". The d < t.Length check stops a line
        // made only of digits from indexing past its end, and a line like "2019 and later" fails
        // because a space follows the digits.
        return d > 0 && d < t.Length && (t[d] == '.' || t[d] == ')');
    }
}
