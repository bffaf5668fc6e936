/*
 * Animates a DatePicker's text color from its present value to a given color over a set duration.
 * TextColorTo validates the picker, replaces a null color with transparent, and combines four
 * single-channel animations into one parent that moves every channel in step. The returned task
 * completes with true when the committed animation reports it has finished, or with false at once
 * if an ArgumentException occurs during setup.
 */
using CommunityToolkit.Maui.Core.Extensions;

using System.Diagnostics;

namespace Microsoft.Maui.Controls;

/// <summary>
/// Text color animation extensions for <see cref="Controls.DatePicker"/>.
/// </summary>
static class ColorAnimationExtensions_DatePicker
{
	/// <summary>
	/// Animate the text color of a <see cref="Controls.DatePicker"/> from its current text color to <paramref name="color"/>.
	/// </summary>
	/// <param name="element"><see cref="Controls.DatePicker"/> the animation will be applied to.</param>
	/// <param name="color">Color to animate to.</param>
	public static Task<bool> TextColorTo(this Controls.DatePicker element, Color color, uint rate = 16, uint length = 250, Easing? easing = null)
	{
		ArgumentNullException.ThrowIfNull(element);
		ArgumentNullException.ThrowIfNull(color);

		if (element is not ITextStyle)
		{
			throw new ArgumentException("Element must implement ITextStyle", nameof(element));
		}

		// Without this default the channel builders below would read channels from a null color; a
		// picker with no color starts from transparent black, every channel zero.
		element.TextColor ??= Colors.Transparent;

		// The completion source links the callback-based animation to an awaitable result, and it
		// is completed exactly once, by the callback or by the catch block.
		var animationCompletionSource = new TaskCompletionSource<bool>();

		try
		{
			var animation = new Animation();
			// Each builder captures the channel's current value as its start, so a target of (0.2,
			// 0.4, 0.6, 1) from transparent moves red 0 to 0.2 and alpha 0 to 1 over the same 250
			// ms by default.
			animation.Add(0, 1, RedAnimation(element, color.Red));
			animation.Add(0, 1, GreenAnimation(element, color.Green));
			animation.Add(0, 1, BlueAnimation(element, color.Blue));
			animation.Add(0, 1, AlphaAnimation(element, color.Alpha));

			// Committing on the element ties the animation to that picker; both arguments the
			// finished callback receives are ignored when the task is completed.
			animation.Commit(element, nameof(TextColorTo), rate, length, easing, (_, _) => animationCompletionSource.SetResult(true));
		}
		catch (ArgumentException ex)
		{
			// The trace line names the exception type and this class so a failed setup still
			// leaves a record while the caller only sees false.
			Trace.WriteLine($"{ex.GetType().Name} thrown in {typeof(ColorAnimationExtensions_DatePicker).FullName}: {ex.Message}");
			animationCompletionSource.SetResult(false);
		}

		return animationCompletionSource.Task;
	}

	internal static Animation RedAnimation(Controls.DatePicker element, float targetRed)
	{
		return new Animation(value => element.TextColor = element.TextColor.WithRed(value), element.TextColor.Red, targetRed);
	}
	internal static Animation GreenAnimation(Controls.DatePicker element, float targetGreen)
	{
		return new Animation(value => element.TextColor = element.TextColor.WithGreen(value), element.TextColor.Green, targetGreen);
	}
	internal static Animation BlueAnimation(Controls.DatePicker element, float targetBlue)
	{
		return new Animation(value => element.TextColor = element.TextColor.WithBlue(value), element.TextColor.Blue, targetBlue);
	}

	/// <summary>
	/// The lambda gets a double, which is cast to float before the new alpha is applied; the other
	/// channels pass the double straight through.
	/// </summary>
	internal static Animation AlphaAnimation(Controls.DatePicker element, float targetAlpha)
	{
		return new Animation(value => element.TextColor = element.TextColor.WithAlpha((float)value), element.TextColor.Alpha, targetAlpha);
	}
}
