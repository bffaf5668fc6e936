/*
 * Shows a month calendar in a popup that closes with a date: the tapped day, or the opening date
 * when closed or tapped outside. ShowMonth rebuilds the EventDay grid from the month field, and
 * the previous and next buttons shift that field before each rebuild. Days before the diet start
 * or after today are invalid and ignore taps.
 */
using CommunityToolkit.Maui.Views;
using Torrivan.Models.Ui;

namespace Torrivan.CustomControls;

public partial class DatePickerDialogPopup : Popup
{
    private readonly DateTime dietStart;
    private readonly DateTime selected;
    private readonly List<DateTime> marked;
    private DateTime month;

    public DatePickerDialogPopup(DateTime dietStart, DateTime selected, List<DateTime> marked)
    {
        InitializeComponent();
        this.dietStart = dietStart.Date;
        this.selected = selected;
        this.marked = marked;
        // Kept on the 1st so AddMonths never clips a day: starting from Jan 31, one month on would
        // give Feb 28 and the next Mar 28.
        month = new DateTime(selected.Year, selected.Month, 1);
        ResultWhenUserTapsOutsideOfPopup = selected;
        ShowMonth();
    }

    /// <summary>
    /// Fills whole weeks from the Sunday before the 1st to the Saturday after the month's last day.
    /// </summary>
    private void ShowMonth()
    {
        TitleLabel.Text = month.ToString("yyyy年M月");
        var last = month.AddMonths(1).AddDays(-1);
        var days = new List<EventDay>();
        // For March 2024 the 1st is a Friday (5), so the grid starts on Feb 25; Mar 31 is a Sunday
        // (0), so it ends on Apr 6, giving 42 cells.
        for (var d = month.AddDays(-(int)month.DayOfWeek); d <= last.AddDays(6 - (int)last.DayOfWeek); d = d.AddDays(1))
        {
            days.Add(new EventDay
            {
                DateTime = d,
                IsCurrentMonth = d.Month == month.Month,
                IsToday = d == DateTime.Today,
                IsSelected = d == selected.Date,
                IsChecked = marked.Exists(m => m.Date == d),
                IsInvalid = d < dietStart || d > DateTime.Today,
            });
        }
        DaysView.ItemsSource = days;
    }

    private void OnPreviousClicked(object sender, EventArgs e)
    {
        month = month.AddMonths(-1);
        ShowMonth();
    }

    private void OnNextClicked(object sender, EventArgs e)
    {
        month = month.AddMonths(1);
        ShowMonth();
    }

    private void OnDayTapped(object sender, TappedEventArgs e)
    {
        if (((BindableObject)sender).BindingContext is EventDay day && !day.IsInvalid)
            Close(day.DateTime);
    }

    // Closing without a choice gives back the date the popup opened with.
    private void OnCloseClicked(object sender, EventArgs e) => Close(selected);
}
