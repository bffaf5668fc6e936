/*
 * Wraps a GraphicsView with a bindable AchievedRate that is pushed into the view's GoalDrawable,
 * followed by a redraw request.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Torrivan.Drawables;

public class GoalGraphicsView : GraphicsView {
    public double AchievedRate {
        get => (double)GetValue(AchievedRateProperty);
        set => SetValue(AchievedRateProperty, value);
    }

    public static readonly BindableProperty AchievedRateProperty = BindableProperty.Create(
        propertyName: nameof(AchievedRate),
        returnType: typeof(double),
        declaringType: typeof(GoalGraphicsView),
        defaultValue: 0.0d,
        propertyChanged: AchievedRatePropertyChanged
    );

    /// <summary>
    /// Does nothing unless the view is a GoalGraphicsView whose Drawable is a GoalDrawable, so the
    /// Drawable must be assigned before a rate change can reach it.
    /// </summary>
    private static void AchievedRatePropertyChanged(BindableObject bindable, object oldValue, object newValue) {
        if (bindable is not GoalGraphicsView goalGraphicsView) return;
        if (goalGraphicsView.Drawable is not GoalDrawable goalDrawable) return;
        goalDrawable.AchievedRate = (double)newValue;
        goalGraphicsView.Invalidate();
    }
}
