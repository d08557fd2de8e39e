/*
 * Removes the shade when an Escape press reaches unhandled input. The shade is freed at the end of
 * the frame, and the key is marked handled.
 */
using Godot;

namespace CampingManager.UI;

/// <summary>
/// A shade that closes itself when Escape is pressed and keeps that key
/// from reaching anything else.
/// </summary>
public sealed partial class AdQuestionShade : ColorRect
{
    public override void _UnhandledInput(InputEvent e)
    {
        if (e is InputEventKey k && k.Pressed && k.Keycode == Key.Escape)
        {
            QueueFree();
            GetViewport().SetInputAsHandled();
        }
    }
}
