/*
 * Subclasses Grid without adding behavior, since the empty constructor only runs Grid's own.
 */
namespace Torrivan.CustomControls;

public class FixedGrid : Grid
{
    public FixedGrid()
    {

    }
}
