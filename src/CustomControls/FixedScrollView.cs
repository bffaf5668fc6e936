/*
 * Subclasses ScrollView without adding behavior, since the empty constructor only runs
 * ScrollView's own.
 */
namespace Torrivan.CustomControls;

public class FixedScrollView : ScrollView
{
	public FixedScrollView()
	{
	}
}
