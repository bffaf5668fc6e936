/*
 * Shows one day's measurements from the user's records held on the app shell: two weights, step
 * count, waist and the two blood pressures. It also shows how much weight remains to the goal and
 * how many days have passed since the diet started. Changing SelectedDate, either directly or from
 * the calendar popup, refills these display strings and sends a SelectedDateChangeMessage through
 * WeakReferenceMessenger.Default. The calendar marks every dated record that has any content. The
 * share command turns the displayed strings into a text message for the platform share sheet. Load
 * must run first, so that DietStart comes from the user and the initial refresh raises no alert.
 */
using System.Diagnostics;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Torrivan.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;

namespace Torrivan.ViewModels;

public partial class EffortShareViewModel : ObservableObject
{
    private readonly ILogger _logger;

    /// <summary>
    /// These six measurement properties hold display text, either a value from the fit record or
    /// "-". Each setter raises a change notification only when the value actually differs.
    /// </summary>
    private string morningWeight;
    public string MorningWeight
    {
        get => morningWeight;
        set
        {
            if (morningWeight == value) { return; }
            morningWeight = value;
            OnPropertyChanged();
        }
    }

    private string nightWeight;
    public string NightWeight
    {
        get => nightWeight;
        set
        {
            if (nightWeight == value) { return; }
            nightWeight = value;
            OnPropertyChanged();
        }
    }

    private string stepCount;
    public string StepCount
    {
        get => stepCount;
        set
        {
            if (stepCount == value) { return; }
            stepCount = value;
            OnPropertyChanged();
        }
    }


    private string waist;
    public string Waist
    {
        get => waist;
        set
        {
            if (waist == value) { return; }
            waist = value;
            OnPropertyChanged();
        }
    }


    private string minBloodPressure;
    public string MinBloodPressure
    {
        get => minBloodPressure;
        set
        {
            if (minBloodPressure == value) { return; }
            minBloodPressure = value;
            OnPropertyChanged();
        }
    }

    private string maxBloodPressure;
    public string MaxBloodPressure
    {
        get => maxBloodPressure;
        set
        {
            if (maxBloodPressure == value) { return; }
            maxBloodPressure = value;
            OnPropertyChanged();
        }
    }


    string remainingWeight = "0";
    public string RemainingWeight
    {
        get => this.remainingWeight;
        set
        {
            if (string.Equals(this.remainingWeight, value)) return;
            this.remainingWeight = value;
            this.OnPropertyChanged();
        }
    }

    /// <summary>
    /// Starts at today. Only the date part is compared, so a value on the same day is ignored and
    /// the stored time is kept.
    /// </summary>
    DateTime selectedDate = DateTime.Today;
    public DateTime SelectedDate
    {
        get => this.selectedDate;
        set
        {
            if (this.selectedDate.Date == value.Date) return;
            this.selectedDate = value;
            // Durationlb depends on SelectedDate, so it is announced together with SelectedDate.
            OnPropertyChanged(nameof(Durationlb));
            OnPropertyChanged();

            // The values are refilled before the message is sent to any recipients registered for
            // SelectedDateChangeMessage.
            this.RefreshValue();
            WeakReferenceMessenger.Default.Send(new SelectedDateChangeMessage(value));
        }
    }
    public class SelectedDateChangeMessage : ValueChangedMessage<DateTime>
    {
        public SelectedDateChangeMessage(DateTime value) : base(value)
        {
        }
    }

    private bool hasFitData = false;
    public bool HasFitData
    {
        get => this.hasFitData;
        set
        {
            if (this.hasFitData == value) return;
            this.hasFitData = value;
            // Only ShowGrayoutButton is announced; no notification is raised for HasFitData
            // itself.
            OnPropertyChanged(nameof(ShowGrayoutButton));
        }
    }

    public bool ShowGrayoutButton => !this.HasFitData;

    /// <summary>
    /// Stays true until the first Load has refreshed, so that first refresh shows no missing-record
    /// alert.
    /// </summary>
    private bool pageInit = true;

    void RefreshValue()
    {
        var user = MyAppShell.User;
        var record = user.Records.Find(r => r.Date == this.selectedDate);
        // The lookup compares the full DateTime, time included, not just the date. A date with no
        // matching record goes the way of a record without fit data.
        Debug.WriteLine($"fit: {record?.Fit}");
        // A missing record or one with invalid fit data sets every displayed value,
        // RemainingWeight included, to "-".
        if (record is null || !record.Fit.Valid)
        {
            this.HasFitData = false;
            this.ResetValue();
            if (!this.pageInit)
                Application.Current?.MainPage?.DisplayAlert("エラー", "指定日には記録がありません", "OK");
            return;
        }
        else
        {
            // A null or empty field shows as "-".
            this.MorningWeight = string.IsNullOrEmpty(record.Fit?.MorningWeight) ? "-" : record.Fit.MorningWeight;
            this.NightWeight = string.IsNullOrEmpty(record.Fit?.NightWeight) ? "-" : record.Fit.NightWeight;
            this.StepCount = record.Fit?.StepCount is null ? "-" : record.Fit.StepCount.ToString();
            this.Waist = string.IsNullOrEmpty(record.Fit?.Waist) ? "-" : record.Fit.Waist;
            this.MaxBloodPressure = record.Fit?.MaxBloodPressure is null ? "-" : record.Fit.MaxBloodPressure.ToString();
            this.MinBloodPressure = record.Fit?.MinBloodPressure is null ? "-" : record.Fit.MinBloodPressure.ToString();

            // The night weight is preferred over the morning weight, because it is taken later in
            // the day.
            var currentWeight = string.IsNullOrEmpty(record.Fit?.NightWeight) ? (string.IsNullOrEmpty(record.Fit?.MorningWeight) ? "-" : record.Fit.MorningWeight) : record.Fit.NightWeight;
            var currentWeightDouble = ParseUtil.TryParseDouble(currentWeight);
            var targetWeightDouble = ParseUtil.TryParseDouble(user.MeasurementInfo.WeightGoal);

            if (currentWeightDouble is not null && targetWeightDouble is not null)
            {
                // The remaining weight is floored at 0 once the goal is passed, and rounded to 1
                // decimal place, so 69.3 - 67 (2.2999... in double) is not cut to 2.2.
                var diff = Math.Max(Math.Round((double)currentWeightDouble - (double)targetWeightDouble, 1), 0);
                // Example: a current weight of 69.3 against a goal of 67 gives 2.3; 66.5 against
                // 67 gives -0.5, which becomes 0.
                this.RemainingWeight = ParseUtil.FormatNumericString(diff.ToString(), 1);
            }
            else
            {
                // Used when either weight is missing or cannot be parsed, such as a current weight
                // of "-".
                this.RemainingWeight = "-";
            }
            this.HasFitData = true;
        }
    }

    private void ResetValue()
    {
        this.MorningWeight = "-";
        this.NightWeight = "-";
        this.StepCount = "-";
        this.Waist = "-";
        this.MaxBloodPressure = "-";
        this.MinBloodPressure = "-";
        this.RemainingWeight = "-";
    }

    /// <summary>
    /// Only the date part is compared, and only Durationlb is announced on a change.
    /// </summary>
    DateTime dietStart = DateTime.Today;
    public DateTime DietStart
    {
        get => this.dietStart;
        set
        {
            if (this.dietStart.Date == value.Date) return;
            this.dietStart = value;
            OnPropertyChanged(nameof(Durationlb));
        }
    }

    /// <summary>
    /// Counts the start day as day 1. Example: a SelectedDate on the start day gives 0 + 1 = 1,
    /// three days later gives 4, and a date before the start gives 0 or less.
    /// </summary>
    public string Durationlb => ((this.SelectedDate - this.DietStart.Date).Days + 1).ToString();

    protected AppShell _myAppShell = null;
    public AppShell MyAppShell
    {
        get
        {
            if (this._myAppShell is not null)
            {
                return this._myAppShell;
            }
            else
            {
                return Shell.Current as AppShell;
            }
        }
    }

    public EffortShareViewModel(ILoggerFactory loggerFactory)
    {
        // The logger category is the full name of the runtime type.
        this._logger = loggerFactory.CreateLogger(this.GetType().FullName);
    }

    public void Load()
    {
        this._logger.LogInformation("Page URI: " + MyAppShell.CurrentState.Location.OriginalString);
        // Takes the diet start from the user, then refreshes for the current SelectedDate while
        // pageInit still suppresses the alert.
        this.DietStart = MyAppShell.User.Duration.Start;
        RefreshValue();
        this.pageInit = false;
    }

    [RelayCommand]
    private async Task OpenCalendar()
    {
        var markedDates = new List<DateTime>();
        foreach (var record in MyAppShell.User.Records)
        {
            // Records without a date cannot be marked, so they are skipped.
            if (record.Date is null)
                continue;
            var fitValid = record.Fit.Valid;
            var hasAchievement = !string.IsNullOrEmpty(record.CardAchievementRate);
            var hasEvents = record.EventIds.Any();
            var hasComment = !string.IsNullOrEmpty(record.Comment);
            // A date is marked when any one of the four checks holds.
            if (fitValid || hasAchievement || hasEvents || hasComment)
            {
                markedDates.Add((DateTime)record.Date);
            }
        }
        var popup = new Torrivan.CustomControls.DatePickerDialogPopup(this.DietStart, this.SelectedDate, markedDates);
        // The popup result is cast to DateTime and assigned, and that refreshes the values only if
        // the day differs.
        var result = await this.MyAppShell.ShowPopupAsync(popup);
        this.SelectedDate = (DateTime)result;
    }

    [RelayCommand]
    async Task ShareEffort()
    {
        // Uses the displayed strings as they are, so "-" placeholders appear in the text. The date
        // is formatted yyyy/MM/dd and the lines are separated by CRLF.
        var shareMsg = $"はらすまでダイエット取組中！\r\n【{this.SelectedDate.ToString("yyyy/MM/dd")}】\r\n・起床時 体重: {this.MorningWeight} kg\r\n・就寝時 体重: {this.NightWeight} kg\r\n・歩数: {this.StepCount} 歩\r\n・腹囲: {this.Waist} cm\r\n・最高血圧: {this.MaxBloodPressure} mmHg\r\n・最低血圧: {this.MinBloodPressure} mmHg\r\n最終目標体重まであと {this.RemainingWeight} kg";
        // Share.Default opens the platform share UI with this text and title.
        await Share.Default.RequestAsync(new ShareTextRequest { Text = shareMsg, Title = "はらすまダイエット" });
    }
}
