/*
 * One day's record, joining the body measurements, a comment, the checked event ids, the card
 * achievement rate and the cards.
 */
#nullable enable
namespace Torrivan.Models.Ui
{
    public class Record
    {
        public DateTime? Date { get; set; }
        public Fit? Fit { get; set; }
        public string? Comment { get; set; }
        public List<String>? EventIds { get; set; }
        public string? CardAchievementRate { get; set; }
        public List<Card>? Cards { get; set; }
    }
}
