/*
 * Drives a day-by-day record screen: it keeps a selected date, exposes labels and navigation flags
 * derived from it, and shows check icons for the kinds of entry that exist on that day. Load must
 * run first, because it reads the diet start date from the shell's user and sets the icons for the
 * initial selection. Every real change to SelectedDate re-raises the derived properties,
 * recomputes the icons from the user's records and broadcasts a SelectedDateChangeMessage on the
 * default weak messenger. The commands step the date, open a calendar popup that marks days with
 * entries, or navigate to an input page with the date as a query parameter.
 */
using System.Globalization;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Torrivan.CustomControls;
using Torrivan.Models.Ui;
using Microsoft.Extensions.Logging;

namespace Torrivan.ViewModels;

public partial class RecordViewModel : ObservableObject
{
    private readonly ILogger _logger;
    public RecordViewModel(ILoggerFactory loggerFactory)
    {
        // The logger category is the runtime type's full name, so a derived class logs under its
        // own name.
        _logger = loggerFactory.CreateLogger(GetType().FullName!);
    }

    #region 日付

    /// <summary>
    /// These four flags drive the check icons. RefreshCheckIcon always sets all four together for
    /// SelectedDate.
    /// </summary>
    [ObservableProperty]
    private bool showWeightStepCheck;
    [ObservableProperty]
    private bool showCalorieCardCheck;
    [ObservableProperty]
    private bool showEventCheck;
    [ObservableProperty]
    private bool showCommentCheck;

    private DateTime selectedDate = DateTime.Today;
    public DateTime SelectedDate
    {
        get { return selectedDate; }
        set
        {
            // Only the date is compared, so assigning the same day with another time does nothing:
            // the stored time is kept and no message is sent.
            if (selectedDate.Date == value.Date) return;
            selectedDate = value;
            // PreviousEnable, NextEnable, Datelb and Durationlb are computed from the dates and
            // have no notifications of their own, so each setter raises them by name.
            OnPropertyChanged(nameof(PreviousEnable));
            OnPropertyChanged(nameof(NextEnable));
            OnPropertyChanged(nameof(Datelb));
            OnPropertyChanged(nameof(Durationlb));
            RefreshCheckIcon();
            // Any recipient registered on WeakReferenceMessenger.Default for this message type
            // receives the new date.
            WeakReferenceMessenger.Default.Send(new SelectedDateChangeMessage(value));
        }
    }

    private DateTime dietStart = DateTime.Today;
    public DateTime DietStart
    {
        get { return dietStart; }
        set
        {
            // Unlike SelectedDate, a new start date neither refreshes the icons nor sends a
            // message, because the records for the selected day are the same.
            if (dietStart.Date == value.Date) return;
            dietStart = value;
            OnPropertyChanged(nameof(PreviousEnable));
            OnPropertyChanged(nameof(NextEnable));
            OnPropertyChanged(nameof(Datelb));
            OnPropertyChanged(nameof(Durationlb));
        }
    }

    /// <summary>
    /// These flags give the same lower and upper bounds that the Previous and Next commands check.
    /// </summary>
    public bool PreviousEnable => SelectedDate.Date > DietStart.Date;
    public bool NextEnable => SelectedDate.Date < DateTime.Today.Date;
    public string Datelb
    {
        get
        {
            // The guarded cases are tried in order: today, then yesterday, then a month/day string
            // formatted in the current culture.
            return SelectedDate.Date switch
            {
                _ when SelectedDate.Date == DateTime.Today.Date => "今日",
                _ when SelectedDate.Date == DateTime.Today.AddDays(-1).Date => "昨日",
                _ => SelectedDate.ToString("MM/dd"),
            };
        }
    }
    /// <summary>
    /// The count includes both ends. A start of the 1st and a selection of the 5th give 4 days plus
    /// 1, so the label is "5". Selecting the start day gives "1".
    /// </summary>
    public string Durationlb => (SelectedDate.Subtract(DietStart.Date).Days + 1).ToString();

    [ObservableProperty]
    private bool showNormalLb;
    [ObservableProperty]
    private bool showAheadLb;
    [ObservableProperty]
    private string startDateLb;

    protected AppShell? _myAppShell;
    public AppShell? MyAppShell
    {
        // When the field is unset, this falls back to Shell.Current. It yields null if the current
        // shell is not an AppShell, and the later uses of ! assume it is one.
        get { return _myAppShell ?? Shell.Current as AppShell; }
    }

    public void Load()
    {
        _logger.LogInformation($"Page URI: {MyAppShell!.CurrentState.Location.OriginalString}");

        // The DietStart setter does not refresh the icons, so the explicit call that follows sets
        // them for the current selection, which starts as today.
        DietStart = MyAppShell!.User.Duration.Start;
        RefreshCheckIcon();

        // Only the date part is compared, so a start later today is not ahead.
        if (DietStart.Date > DateTime.Today)
        {
            // The start date is shown as month/day without leading zeros.
            ShowAheadLb = true;
            ShowNormalLb = false;
            StartDateLb = DietStart.ToString("M/d");
        }
        else
        {
            ShowAheadLb = false;
            ShowNormalLb = true;
        }
    }

    private void RefreshCheckIcon()
    {
        // The lambda uses a null-conditional, so null entries in the list simply fail to match.
        // The first record whose date equals the selected day wins.
        var record = MyAppShell!.User.Records.Find(i => i?.Date == SelectedDate.Date);
        if (record is not null)
        {
            ShowWeightStepCheck = record.Fit.Valid;
            ShowCalorieCardCheck = !string.IsNullOrEmpty(record.CardAchievementRate);
            ShowEventCheck = record.EventIds.Any();
            ShowCommentCheck = !string.IsNullOrEmpty(record.Comment);
        }
        else
        {
            ShowWeightStepCheck = false;
            ShowCalorieCardCheck = false;
            ShowEventCheck = false;
            ShowCommentCheck = false;
        }
    }

    [RelayCommand]
    void Previous()
    {
        // Stepping keeps the time of day. The setter then updates the labels and icons and sends
        // the message.
        if (SelectedDate > DietStart) SelectedDate = SelectedDate.AddDays(-1);
    }

    [RelayCommand]
    void Next()
    {
        if (SelectedDate < DateTime.Today) SelectedDate = SelectedDate.AddDays(1);
    }

    [RelayCommand]
    async Task OpenCalendar()
    {
        // A day is marked when its record has a date and at least one of the four entry kinds.
        // These are the same tests that set the check icons.
        List<DateTime> markedDates = new();
        foreach (var record in MyAppShell!.User.Records)
        {
            if (record.Date.HasValue
                && (record.Fit.Valid
                || !string.IsNullOrEmpty(record.CardAchievementRate)
                || record.EventIds.Any()
                || !string.IsNullOrEmpty(record.Comment)))
            {
                markedDates.Add(record.Date.Value);
            }
        }

        // The popup receives the start date as its lower bound, the current selection and the
        // marked days. Its awaited result is cast to DateTime and assigned, and the setter ignores
        // it if it is the same day.
        DatePickerDialogPopup popup = new(DietStart, SelectedDate, markedDates);
        var resultObj = await MyAppShell.ShowPopupAsync(popup);

        SelectedDate = (DateTime)resultObj;
    }

    [RelayCommand]
    async Task OpenWeightStep()
    {
        // InvariantCulture keeps the slashes literal. Under a current culture, "/" in a format
        // string is replaced by that culture's date separator.
        string date = SelectedDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);

        await MyAppShell!.GoToAsync($"InputWeightStepPage?date={date}");
    }

    [RelayCommand]
    async Task OpenCalorieCard()
    {
        string date = SelectedDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);

        await MyAppShell!.GoToAsync($"InputCalorieCardPage?date={date}");
    }

    [RelayCommand]
    async Task OpenEvent()
    {
        string date = SelectedDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);

        await MyAppShell!.GoToAsync($"InputEventPage?date={date}");
    }

    [RelayCommand]
    async Task OpenComment()
    {
        string date = SelectedDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);

        await MyAppShell!.GoToAsync($"InputCommentPage?date={date}");
    }

    #endregion

    /// <summary>
    /// The new selected date is carried as the message's Value.
    /// </summary>
    public class SelectedDateChangeMessage : ValueChangedMessage<DateTime>
    {
        public SelectedDateChangeMessage(DateTime value) : base(value)
        {
        }
    }
}
