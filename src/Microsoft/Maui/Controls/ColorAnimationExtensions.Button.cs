/*
 * Animates a Button's text color toward a target color by running four child animations, one each
 * for the red, green, blue and alpha channels, side by side over the same span. TextColorTo checks
 * its arguments, gives the button a starting color, builds and commits the combined animation, and
 * reports through a task whether the animation was started.
 */
using CommunityToolkit.Maui.Core.Extensions;

using System.Diagnostics;

namespace Microsoft.Maui.Controls;

/// <summary>
/// Text color animation extensions for <see cref="Controls.Button"/>.
/// </summary>
static class ColorAnimationExtensions_Button
{
	/// <summary>
	/// Animate the text color of a <see cref="Controls.Button"/> from its current text color to <paramref name="color"/>.
	/// </summary>
	/// <param name="element"><see cref="Controls.Button"/> the animation will be applied to.</param>
	/// <param name="color">Color to animate to.</param>
	public static Task<bool> TextColorTo(this Controls.Button element, Color color, uint rate = 16, uint length = 250, Easing? easing = null)
	{
		ArgumentNullException.ThrowIfNull(element);
		ArgumentNullException.ThrowIfNull(color);

		if (element is not ITextStyle)
		{
			throw new ArgumentException("Element must implement ITextStyle", nameof(element));
		}

		// A missing text color becomes transparent so the channel builders have start values to
		// read; a button with no color therefore fades in from fully clear.
		element.TextColor ??= Colors.Transparent;

		var animationCompletionSource = new TaskCompletionSource<bool>();

		try
		{
			// All four children span 0 to 1 of the parent, so they advance together; with linear
			// easing, going from transparent to opaque red, the halfway frame gives red 0.5 and
			// alpha 0.5.
			var animation = new Animation();
			animation.Add(0, 1, RedAnimation(element, color.Red));
			animation.Add(0, 1, GreenAnimation(element, color.Green));
			animation.Add(0, 1, BlueAnimation(element, color.Blue));
			animation.Add(0, 1, AlphaAnimation(element, color.Alpha));

			// The finished callback discards both of its arguments, so once Commit calls it the
			// task ends with true; rate and length are the frame interval and duration in
			// milliseconds.
			animation.Commit(element, nameof(TextColorTo), rate, length, easing, (_, _) => animationCompletionSource.SetResult(true));
		}
		catch (ArgumentException ex)
		{
			// An ArgumentException from building or committing is written to trace output and
			// becomes a false result instead of reaching the caller.
			Trace.WriteLine($"{ex.GetType().Name} thrown in {typeof(ColorAnimationExtensions_Button).FullName}: {ex.Message}");
			animationCompletionSource.SetResult(false);
		}

		return animationCompletionSource.Task;
	}

	/// <summary>
	/// The start value is read from the current text color when the builder runs, so all four
	/// builders run before any frame changes the color.
	/// </summary>
	internal static Animation RedAnimation(Controls.Button element, float targetRed)
	{
		// Each frame takes the latest TextColor and replaces only the red channel, which lets the
		// four children write the same property without undoing each other's work.
		return new Animation(value => element.TextColor = element.TextColor.WithRed(value), element.TextColor.Red, targetRed);
	}
	internal static Animation GreenAnimation(Controls.Button element, float targetGreen)
	{
		return new Animation(value => element.TextColor = element.TextColor.WithGreen(value), element.TextColor.Green, targetGreen);
	}
	internal static Animation BlueAnimation(Controls.Button element, float targetBlue)
	{
		return new Animation(value => element.TextColor = element.TextColor.WithBlue(value), element.TextColor.Blue, targetBlue);
	}

	internal static Animation AlphaAnimation(Controls.Button element, float targetAlpha)
	{
		return new Animation(value => element.TextColor = element.TextColor.WithAlpha((float)value), element.TextColor.Alpha, targetAlpha);
	}
}
