/*
 * Declares a Picker subclass that adds no members of its own.
 */
namespace Torrivan.Handlers;

public class BorderlessPicker : Picker
{
    
}
