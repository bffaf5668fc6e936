/*
 * Holds five plain strings describing one item, with no XML mapping attributes.
 */
namespace Torrivan.Models.Api
{
    public class Item
    {
        public string Name { get; set; }
        public string IconUrl { get; set; }
        public string Calorie { get; set; }
        public string Quantity { get; set; }
        public string Time { get; set; }
    }
}
