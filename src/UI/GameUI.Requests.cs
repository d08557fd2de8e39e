/*
 * Routes open requests by id to the pause menu, the latest report card, the save or load slots, or
 * the single floating window, and opening a new window while one is open replaces it. ToggleWindow
 * and CloseWindow manage that window's state fields and its bindings.
 */
#nullable enable
using CampingManager.Core;
using CampingManager.Sim;
using CampingManager.UI;
using CampingManager.View;
using Godot;
using Button = Godot.Button;
using Color = Godot.Color;
using HBoxContainer = Godot.HBoxContainer;
using HSeparator = Godot.HSeparator;
using StringName = Godot.StringName;
using Timer = Godot.Timer;
using Vector2 = Godot.Vector2;
using VBoxContainer = Godot.VBoxContainer;

namespace CampingManager.UI
{
    public sealed partial class GameUI
    {
        // --------------------------------------------------------------------
        // WINDOW MANAGER
        // --------------------------------------------------------------------
        //
        // One floating window at a time.

        private void BuildWindowHost()
        {
        }

        public void Open(string id)
        {
            if (id == "pause") { ShowPause(true);  return; }
            // For "season" with no reports, no branch opens anything, so the call does nothing.
            if (id == "season")
            {
                if (W.SeasonReports.Count > 0)
                {
                    var list = W.SeasonReports;
                    // list[^1] is the last report, the most recent one.
                    ShowSeasonReport(list[^1]);
                    return;
                }
            }
            else if (id == "save" || id == "load") { ShowPause(true); ShowSlots(id == "save"); return; }
            else OpenWindow(id);
        }

        private void ToggleWindow(string id)
        {
            if (_windowId == id) CloseWindow();
            else OpenWindow(id);
        }

        private void CloseWindow()
        {
            // The close sound plays only when a window exists, but the fields are reset either
            // way, so a second call has no effect. Clearing _winBinds stops callbacks that point
            // at the freed controls.
            if (_window != null) CampingManager.Audio.Sfx.Play(CampingManager.Audio.Snd.UiClose);
            _window?.QueueFree();
            _window = null; _winScroll = null; _windowId = null;
            _winBinds.Clear();
            _winRebuild = null;
        }
    }
}
