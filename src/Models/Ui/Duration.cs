/*
 * Plain holder for a period's start date, day counts and on-diet flag, with no change
 * notifications.
 */
#nullable enable
using CommunityToolkit.Mvvm.ComponentModel;

namespace Torrivan.Models.Ui
{
    public class Duration
    {
        public DateTime Start { get; set; }
        public int Diet { get; set; }
        public string? Keep { get; set; }
        public int Elapsed { get; set; }
        public bool IsOnDiet { get; set; }
    }
}
