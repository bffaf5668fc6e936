/*
 * Describes one selectable event by its identifier, icon, title and checked state.
 */
#nullable enable
namespace Torrivan.Models.Ui
{
    public class Event
    {
        public bool Checked { get; set; }
        public string? EventId { get; set; }
        public string? IconUrl { get; set; }
        public string? Title { get; set; }
    }
}
