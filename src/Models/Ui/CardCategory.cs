/*
 * Pairs a card category's identifier with its display name, both nullable.
 */
#nullable enable
namespace Torrivan.Models.Ui
{
    public class CardCategory
    {
        public string? Id { get; set; }
        public string? Name { get; set; }
    }
}
