/*
 * Holds one card's display data and notifies bound views through ObservableObject. Only Calorie,
 * Size, Time, Quantity and MaxQuantity raise change events. Each text setter also raises events
 * for the flags and label computed from it, so bindings to those refresh together.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Torrivan.Models.Ui
{
    public class Card : ObservableObject
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string CategoryId { get; set; }
        public string IconUrl { get; set; }
        public string Division { get; set; }
        /// <summary>
        /// The setter returns early when the value is unchanged, so no events fire. Otherwise it
        /// raises both Calorie and CalorieVisible, because the flag is computed and has no setter
        /// of its own.
        /// </summary>
        public string Calorie
        {
            get
            {
                return calorie;
            }
            set
            {
                if (calorie == value)
                    return;

                calorie = value;
                OnPropertyChanged(nameof(Calorie));
                OnPropertyChanged(nameof(CalorieVisible));
            }
        }
        public bool CalorieVisible
        {
            get
            {
                return !string.IsNullOrEmpty(Calorie);
            }
        }
        public string Size
        {
            get
            {
                return size;
            }
            set
            {
                if (size == value)
                    return;

                size = value;
                OnPropertyChanged(nameof(Size));
                OnPropertyChanged(nameof(SizeVisible));
            }
        }
        public bool SizeVisible
        {
            get
            {
                return !string.IsNullOrEmpty(Size);
            }
        }
        public string Time
        {
            get
            {
                return time;
            }
            set
            {
                if (time == value)
                    return;

                time = value;
                OnPropertyChanged(nameof(Time));
                OnPropertyChanged(nameof(TimeLable));
                OnPropertyChanged(nameof(TimeVisible));
            }
        }
        /// <summary>
        /// Appends the minute suffix to Time, so Time "15" gives "15分". When Time is null the
        /// result is the suffix alone, so TimeVisible is what tells whether a value exists.
        /// </summary>
        public string TimeLable
        {
            get
            {
                return Time + "分";
            }
        }
        public bool TimeVisible
        {
            get
            {
                return !string.IsNullOrEmpty(Time);
            }
        }
        /// <summary>
        /// The parameterless OnPropertyChanged takes the caller's name, so the event carries
        /// Quantity. Nothing in this class keeps Quantity within MaxQuantity.
        /// </summary>
        public int Quantity
        {
            get
            {
                return quantity;
            }
            set
            {
                if (quantity == value)
                    return;

                quantity = value;
                OnPropertyChanged();
            }
        }
        public int MaxQuantity
        {
            get
            {
                return maxQuantity;
            }
            set
            {
                if (maxQuantity == value)
                    return;
                maxQuantity = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// MaxQuantity starts at 5 until a caller sets it, while the other fields start as null or
        /// zero.
        /// </summary>
        int maxQuantity = 5;
        string calorie;
        string size;
        string time;
        int quantity;
    }
}
