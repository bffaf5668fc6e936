/*
 * Draws a goal-progress gauge as three filled concentric circles in a fixed 200-by-200 area, then
 * a white round-capped arc starting at 90 degrees whose end angle follows AchievedRate.
 */
using Microsoft.Maui.Graphics;

namespace Torrivan.Drawables;

public class GoalDrawable : IDrawable
{
    public double AchievedRate { get; set; }

    public void Draw(ICanvas canvas, RectF dirtyRect) {
        canvas.FillColor = Color.FromArgb("#4CFFFFFF");
        canvas.FillEllipse(0f, 0f, 200f, 200f);
        
        canvas.FillColor = Color.FromArgb("#1A000000");
        canvas.FillEllipse(16f, 16f, 168f, 168f);
        
        canvas.FillColor = Color.FromArgb("#FF99DDFF");
        canvas.FillEllipse(28f, 28f, 144f, 144f);

        canvas.StrokeColor = Colors.White;
        canvas.StrokeSize = 8;
        canvas.StrokeLineCap = LineCap.Round;

        // The general formula puts the end at 90 when the rate is 0 and at -270 when it is 1,
        // which lands on the start angle itself, so those two cases use 89 and -269 instead. For
        // example, a rate of 0.25 gives an end of 0.
        if (AchievedRate == 0) {
            canvas.DrawArc(22f, 22f, 156f, 156f, 90f, 89f, true, false);
        } else if (AchievedRate == 1) {
            canvas.DrawArc(22f, 22f, 156f, 156f, 90f, -269f, true, false);
        } else {
            canvas.DrawArc(22f, 22f, 156f, 156f, 90f, (float)(90f - 360f * AchievedRate), true, false);
        }
    }
}
