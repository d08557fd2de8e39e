/*
 * Draws the current contents of Data as equal-width columns. Each bar's height is proportional to
 * the largest absolute value, measured from a faint middle line. When Data is empty, a message is
 * drawn instead of bars.
 */
using System.Collections.Generic;
using Godot;

namespace CampingManager.UI;

/// <summary>
/// Bar chart of labelled values around a middle line, scaled to the largest
/// value: bars rise for gains and drop for losses.
/// </summary>
public sealed partial class Chart : Control
{
    public readonly List<(string Label, float Value)> Data = [];

    public Chart()
    {
        CustomMinimumSize = new Vector2(400, 130f);
        MouseFilter = MouseFilterEnum.Ignore;
    }

    public override void _Draw()
    {
        Vector2 s = Size;

        // Starting at 1 keeps values all below 1 from being stretched to full height.
        float scale = 1f;
        foreach (var (_, v) in Data)
        {
            scale = Mathf.Max(scale, Mathf.Abs(v));
        }

        float mid = s.Y / 2f;
        DrawLine(new Vector2(0, mid), new Vector2(s.X, mid), new Color(Ui.InkSoft, 0.5f), 1f);

        if (Data.Count == 0)
        {
            DrawString(Ui.Font, new Vector2(8, mid - 8), Loc.T("No full days yet. Give it time."),
                HorizontalAlignment.Left, -1, 13, Ui.InkSoft);
            return;
        }

        // Each bar takes the middle 64% of its column, with an 18% margin on each side.
        float col = s.X / Data.Count;
        for (int i = 0; i < Data.Count; i++)
        {
            (string label, float v) = Data[i];

            // With a height of 130, mid is 65, so a full bar is 47 px. For v = -50 and scale 100,
            // that gives a 23.5 px bar below the line.
            float h = Mathf.Abs(v) / scale * (mid - 18f);
            Color c = v >= 0 ? Ui.Good : Ui.Bad;

            // Up for profit, down for a loss — sign is readable even at a glance.
            Rect2 r = v >= 0
                ? new Rect2(i * col + col * 0.18f, mid - h, col * 0.64f, h)
                : new Rect2(i * col + col * 0.18f, mid, col * 0.64f, h);

            DrawRect(r, c);
            DrawString(Ui.Font, new Vector2(i * col, s.Y - 2), label,
                HorizontalAlignment.Center, col, 11, Ui.InkSoft);
        }
    }
}
