/*
 * Holds one day's body measurements, each optional, with Valid telling whether any of them was
 * entered.
 */
namespace Torrivan.Models.Ui
{
    public class Fit
    {
        public string? MorningWeight { get; set; }
        public string? MorningTime { get; set; }
        public string? NightWeight { get; set; }
        public string? NightTime { get; set; }
        public int? StepCount { get; set; }
        public string? Waist { get; set; }
        public int? MinBloodPressure { get; set; }
        public int? MaxBloodPressure { get; set; }
        /// <summary>
        /// Valid is true as soon as one text field is non-empty or one number is non-null. A
        /// StepCount of 0 still counts, while an empty Waist string does not.
        /// </summary>
        public bool Valid
        {
            get
            {
                if (!string.IsNullOrEmpty(MorningTime) || !string.IsNullOrEmpty(NightTime))
                {
                    return true;
                }
                if (!string.IsNullOrEmpty(MorningWeight) || !string.IsNullOrEmpty(NightWeight) || !string.IsNullOrEmpty(Waist))
                {
                    return true;
                }
                if (StepCount != null || MinBloodPressure != null || MaxBloodPressure != null)
                {
                    return true;
                }
                return false;
            }
        }
    }
}
