/*
 * Holds a reward text and the goal text that goes with it.
 */
#nullable enable
namespace Torrivan.Models.Ui
{
    public class RewardInfo
    {
        public string? Reward { get; set; }
        public string? Goal { get; set; }
    }
}
