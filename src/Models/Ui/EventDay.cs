/*
 * Calendar day model for the XCalendar control. The toolkit generator turns each annotated field
 * into a public notifying property named with a capital first letter, so isSelected becomes
 * IsSelected.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Torrivan.Models.Ui
{
    public partial class EventDay : ObservableObject, XCalendar.Core.Interfaces.ICalendarDay
    {
        [ObservableProperty]
        private DateTime dateTime;
        [ObservableProperty]
        private bool isSelected;
        [ObservableProperty]
        private bool isCurrentMonth;
        [ObservableProperty]
        private bool isToday;
        [ObservableProperty]
        private bool isInvalid;
        [ObservableProperty]
        private bool isChecked;
    }
}
