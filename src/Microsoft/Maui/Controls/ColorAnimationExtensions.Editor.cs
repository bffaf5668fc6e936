/*
 * Animates an Editor's text color toward a target by interpolating its red, green, blue and alpha
 * channels at once. The public method prepares the editor, collects one child animation per
 * channel from the internal builders, and commits them together under the name TextColorTo. The
 * builders share no state; they coordinate only through the editor's TextColor, which each reads
 * when created and again on every frame.
 */
using CommunityToolkit.Maui.Core.Extensions;

using System.Diagnostics;

namespace Microsoft.Maui.Controls;

/// <summary>
/// Text color animation extensions for <see cref="Controls.Editor"/>.
/// </summary>
static class ColorAnimationExtensions_Editor
{
	/// <summary>
	/// Animate the text color of a <see cref="Controls.Editor"/> from its current text color to <paramref name="color"/>.
	/// </summary>
	/// <param name="element"><see cref="Controls.Editor"/> the animation will be applied to.</param>
	/// <param name="color">Color to animate to.</param>
	public static Task<bool> TextColorTo(this Controls.Editor element, Color color, uint rate = 16, uint length = 250, Easing? easing = null)
	{
		ArgumentNullException.ThrowIfNull(element);
		ArgumentNullException.ThrowIfNull(color);

		// This check runs before any color is touched, so an editor that fails it is thrown back
		// to the caller with its text color unchanged.
		if (element is not ITextStyle)
		{
			throw new ArgumentException("Element must implement ITextStyle", nameof(element));
		}

		// The ??= only assigns when no color is set, so an existing color is kept as the
		// animation's starting point.
		element.TextColor ??= Colors.Transparent;

		var animationCompletionSource = new TaskCompletionSource<bool>();

		try
		{
			var animation = new Animation();
			animation.Add(0, 1, RedAnimation(element, color.Red));
			animation.Add(0, 1, GreenAnimation(element, color.Green));
			animation.Add(0, 1, BlueAnimation(element, color.Blue));
			animation.Add(0, 1, AlphaAnimation(element, color.Alpha));

			// Until Commit invokes the finished callback the returned task stays incomplete;
			// easing shapes every channel alike because the children share one timeline.
			animation.Commit(element, nameof(TextColorTo), rate, length, easing, (_, _) => animationCompletionSource.SetResult(true));
		}
		catch (ArgumentException ex)
		{
			Trace.WriteLine($"{ex.GetType().Name} thrown in {typeof(ColorAnimationExtensions_Editor).FullName}: {ex.Message}");
			// Only ArgumentException is caught here; the null checks and the ITextStyle check sit
			// outside the try and still throw.
			animationCompletionSource.SetResult(false);
		}

		return animationCompletionSource.Task;
	}

	internal static Animation RedAnimation(Controls.Editor element, float targetRed)
	{
		return new Animation(value => element.TextColor = element.TextColor.WithRed(value), element.TextColor.Red, targetRed);
	}
	internal static Animation GreenAnimation(Controls.Editor element, float targetGreen)
	{
		return new Animation(value => element.TextColor = element.TextColor.WithGreen(value), element.TextColor.Green, targetGreen);
	}
	internal static Animation BlueAnimation(Controls.Editor element, float targetBlue)
	{
		// For example, from a blue of 0.8 toward 0.2, a quarter of the way through with linear
		// easing the lambda sets blue to 0.65 while leaving the other channels as the other
		// children last wrote them.
		return new Animation(value => element.TextColor = element.TextColor.WithBlue(value), element.TextColor.Blue, targetBlue);
	}

	internal static Animation AlphaAnimation(Controls.Editor element, float targetAlpha)
	{
		return new Animation(value => element.TextColor = element.TextColor.WithAlpha((float)value), element.TextColor.Alpha, targetAlpha);
	}
}
