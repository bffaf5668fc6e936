/*
 * Measurement and period settings for a user. Only DurationStart is typed as a date, while the
 * weights, height, waist, blood pressures and period lengths stay as nullable strings.
 */
#nullable enable
namespace Torrivan.Models.Ui
{
    public class MeasurementInfo
    {
        public DateTime? DurationStart { get; set; }
        public string? DurationDiet { get; set; }
        public string? DurationKeep { get; set; }
        public string? WeightStart { get; set; }
        public string? WeightGoal { get; set; }
        public string? Height { get; set; }
        public string? Waist { get; set; }
        public string? MinBloodPressure { get; set; }
        public string? MaxBloodPressure { get; set; }
    }
}
