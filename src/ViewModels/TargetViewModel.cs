/*
 * Backs a goal-progress screen. It derives figures (achieved rate, elapsed day, next ten-day
 * checkpoint and remaining weight) from the user held by the app shell, and builds LiveCharts
 * weight and step charts over a chosen number of days. Load checks for a user, then LoadUserInfo
 * fills the figures and, when preferences are in use, restores the saved range and chart kind;
 * assigning SelectedDurationIndex is what rebuilds the charts. UpdateDataByRange picks a date
 * window ending at _dateRangeEnd, GetRecordsInRange fills it day by day, and SetChartData turns
 * the resulting lists into series, axes and a goal line. A selected-date message from
 * RecordViewModel moves the window end and redraws with the current range.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Graphics;
using SkiaSharp;
using Torrivan.Models.Ui;
using System.Collections.ObjectModel;
using Torrivan.Utils;
using Microsoft.Maui.Graphics.Text;
using Microsoft.Maui.Controls.Shapes;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;

#pragma warning disable CA1822

namespace Torrivan.ViewModels;

public partial class TargetViewModel : ObservableObject
{

    private readonly ILogger _logger;

    /// <summary>
    /// Day counts offered for the chart window. SelectedDurationIndex indexes into this list, while
    /// the saved preference holds the count itself as text, so index 2 means a 60-day window stored
    /// as "60".
    /// </summary>
    private readonly List<int> chartRangeList = [10, 30, 60, 90, 120, 150, 180];

    private bool showWeight = true;
    /// <summary>
    /// Chooses which chart is shown. The setter also notifies ShowStep and both button colors,
    /// because those have no fields of their own and are computed from showWeight.
    /// </summary>
    public bool ShowWeight
    {
        get => showWeight;
        set
        {
            if (showWeight == value)
                return;
            showWeight = value;
            OnPropertyChanged(nameof(ShowWeight));
            OnPropertyChanged(nameof(ShowStep));
            OnPropertyChanged(nameof(WeightButtonColor));
            OnPropertyChanged(nameof(StepButtonColor));
        }
    }
    public bool ShowStep => !showWeight;

    private double achievedRate;
    /// <summary>
    /// Share of the planned loss reached so far, kept between 0 and 1 by CalculateAchievedRate.
    /// </summary>
    public double AchievedRate
    {
        get => achievedRate;
        set
        {
            if (achievedRate == value)
                return;
            achievedRate = value;
            OnPropertyChanged(nameof(AchievedRate));
        }
    }

    private string currentWeightTxt = "0";

    public string CurrentWeightTxt
    {
        get => currentWeightTxt;
        set
        {
            if (String.Equals(currentWeightTxt, value))
                return;
            currentWeightTxt = value;
            OnPropertyChanged(nameof(CurrentWeightTxt));
        }
    }

    private string elapsedDays = "0";

    public string ElapsedDays
    {
        // The getter appends the day suffix while the setter stores and compares the bare number,
        // so assigning "5" reads back as "5日目".
        get => elapsedDays + "日目";
        set
        {
            if (String.Equals(elapsedDays, value))
                return;
            elapsedDays = value;
            OnPropertyChanged(nameof(ElapsedDays));
        }
    }

    private bool showNext = true;

    public bool ShowNext
    {
        get => showNext;
        set
        {
            if (showNext == value)
                return;
            showNext = value;
            OnPropertyChanged(nameof(ShowNext));
        }
    }

    public string NextDate
    {
        // The getter wraps the stored checkpoint day, so a stored "20" reads back as "(20日)"; the
        // setter compares against the raw stored text.
        get => "(" + nextDate + "日)";
        set
        {
            if (string.Equals(nextDate, value))
                return;
            nextDate = value;
            OnPropertyChanged(nameof(NextDate));
        }
    }

    private string nextDate = "";

    public string NextRemain
    {
        get => nextRemain;
        set
        {
            if (string.Equals(nextRemain, value))
                return;
            nextRemain = value;
            OnPropertyChanged(nameof(NextRemain));
        }
    }

    private string nextRemain = "0";

    public string RemainingWeight
    {
        get => remainingWeight;
        set
        {
            if (string.Equals(remainingWeight, value))
                return;
            remainingWeight = value;
            OnPropertyChanged(nameof(RemainingWeight));
        }
    }

    private string remainingWeight = "0";

    private ISeries[] seriesWeight;
    /// <summary>
    /// Each chart property below is replaced wholesale by SetChartData. Since every call builds new
    /// arrays, the reference check lets the change notification through each time.
    /// </summary>
    public ISeries[] SeriesWeight
    {
        get => seriesWeight;
        set
        {
            if (seriesWeight == value)
                return;
            seriesWeight = value;
            OnPropertyChanged(nameof(SeriesWeight));
        }
    }

    private RectangularSection[] sectionsWeight;
    public RectangularSection[] SectionsWeight
    {
        get => sectionsWeight;
        set
        {
            if (sectionsWeight == value)
                return;
            sectionsWeight = value;
            OnPropertyChanged(nameof(SectionsWeight));
        }
    }

    private Axis[] xAxesWeight;
    public Axis[] XAxesWeight
    {
        get => xAxesWeight;
        set
        {
            if (xAxesWeight == value)
                return;
            xAxesWeight = value;
            OnPropertyChanged(nameof(XAxesWeight));
        }
    }

    private ISeries[] seriesStep;
    public ISeries[] SeriesStep
    {
        get => seriesStep;
        set
        {
            if (seriesStep == value)
                return;
            seriesStep = value;
            OnPropertyChanged(nameof(SeriesStep));
        }
    }

    private Axis[] xAxesStep;
    public Axis[] XAxesStep
    {
        get => xAxesStep;
        set
        {
            if (xAxesStep == value)
                return;
            xAxesStep = value;
            OnPropertyChanged(nameof(XAxesStep));
        }
    }

    private Axis[] yAxesStep;
    public Axis[] YAxesStep
    {
        get => yAxesStep;
        set
        {
            if (yAxesStep == value)
                return;
            yAxesStep = value;
            OnPropertyChanged(nameof(YAxesStep));
        }
    }

    private Axis[] yAxesWeight;

    public Axis[] YAxesWeight
    {
        get => yAxesWeight;
        set
        {
            if (yAxesWeight == value)
                return;
            yAxesWeight = value;
            OnPropertyChanged(nameof(YAxesWeight));
        }
    }

    /// <summary>
    /// Colors the active tab with the "Primary" resource from the first merged dictionary and the
    /// inactive one white; StepButtonColor applies the same rule the other way round.
    /// </summary>
    public Color WeightButtonColor
    {
        get
        {
            if (this.showWeight == true)
                return (Color)Application.Current.Resources.MergedDictionaries.First()["Primary"];
            return Colors.White;
        }
    }

    public Color StepButtonColor
    {
        get
        {
            if (this.showWeight == true)
                return Colors.White;
            return (Color)Application.Current.Resources.MergedDictionaries.First()["Primary"];
        }
    }

    /// <summary>
    /// When false, LoadUserInfo skips restoring the saved range and chart kind, and
    /// SelectedDurationIndex does not save the range. Being protected, it can be changed by a
    /// derived class.
    /// </summary>
    protected bool _usePreference = true;

    public bool UsePreference => _usePreference;

    /// <summary>
    /// Last day of the chart window. It starts as today, is moved by the selected-date message, and
    /// is reset by UpdateDataByRange when the diet starts today or later.
    /// </summary>
    private DateTime _dateRangeEnd = DateTime.Today;
    /// <summary>
    /// Stays -1 until LoadUserInfo assigns an index.
    /// </summary>
    private int selectedDurationIndex = -1;

    /// <summary>
    /// Label text size shared by all four chart axes.
    /// </summary>
    private double _textSize = 40;

    public TargetViewModel(ILoggerFactory loggerFactory)
    {
        this._logger = loggerFactory.CreateLogger(GetType().FullName);

        // The messenger holds the registration weakly; the handler forwards each message to
        // HandleSelectedDateChange.
        WeakReferenceMessenger.Default.Register<RecordViewModel.SelectedDateChangeMessage>(
        this,
        (recipient, message) => this.HandleSelectedDateChange(recipient, message));


        _ = DeviceDisplay.MainDisplayInfo.Density;
    }

    public int SelectedDurationIndex
    {
        get => this.selectedDurationIndex;
        set
        {
            // Charts are rebuilt before the equality check, so assigning the same index still
            // redraws. LoadUserInfo relies on this to refresh the charts on each load even when
            // the saved range is unchanged.
            UpdateDataByRange(this.chartRangeList[value]);
            if (this.selectedDurationIndex == value)
                return;
            this.selectedDurationIndex = value;
            if (this.UsePreference == true)
                PreferencesUtil.SetChartRange(chartRangeList[this.selectedDurationIndex].ToString());
            OnPropertyChanged(nameof(SelectedDurationIndex));
        }
    }

    protected AppShell _myAppShell;

    /// <summary>
    /// Prefers an assigned _myAppShell and otherwise falls back to the current shell; the "as" cast
    /// yields null when that shell is not an AppShell.
    /// </summary>
    public AppShell MyAppShell
    {
        get
        {
            if (this._myAppShell != null)
                return this._myAppShell;

            return Shell.Current as AppShell;
        }
    }

    public async Task Load()
    {
        _logger.LogInformation("Page URI: " + MyAppShell.CurrentState.Location.OriginalString);
        var user = MyAppShell.User;
        if (user == null)
        {
            // The "//" prefix makes this an absolute route. Returning right after means no figures
            // are computed without a user.
            await MyAppShell.GoToAsync("//LoginPage");
            return;
        }
        this.LoadUserInfo(user);
    }

    private void LoadUserInfo(User user)
    {
        // Start and goal weights are stored as text and parsed into nullable numbers; a missing
        // value flows on as null.
        var weightStart = ParseUtil.TryParseDouble(user.MeasurementInfo.WeightStart);
        var currentWeight = user.CurrentWeight;
        var weightGoal = ParseUtil.TryParseDouble(user.MeasurementInfo.WeightGoal);
        this.CalculateAchievedRate(weightStart, currentWeight, weightGoal);
        var elapsedDaysNum = user.Duration.Elapsed;
        // A negative elapsed count, such as for a diet that has not started, is shown as day 0.
        if (elapsedDaysNum < 0)
            elapsedDaysNum = 0;
        ElapsedDays = elapsedDaysNum.ToString();


        ShowNext = user.Duration.IsOnDiet;
        if (ShowNext)
        {
            // Rounds up to the next multiple of ten. For example, elapsed 23 gives 2.3, ceiled to
            // 3, so day 30, while elapsed 20 stays 20. Elapsed 0 gives 0, which the next check
            // raises to 10.
            double nextCheckpointDay = (int)Math.Ceiling(elapsedDaysNum / 10f) * 10;
            if (nextCheckpointDay < 10)
                nextCheckpointDay = 10;
            NextDate = nextCheckpointDay.ToString();

            if (weightStart.HasValue && weightGoal.HasValue && currentWeight.HasValue)
            {
                // Planned weight on the checkpoint day assumes a straight-line loss over Diet
                // days. For example, start 70, goal 60, Diet 100 and checkpoint 30 give 70 -
                // 10/100*30 = 67, so a current weight of 68.2 leaves 1.2 to lose.
                double predictWeight = weightStart.Value - (weightStart.Value - weightGoal.Value) / user.Duration.Diet * nextCheckpointDay;
                // Being at or below the planned weight is clamped to 0, which the next branch
                // shows as "0" without formatting.
                double remainingPredictWeight = Math.Max(currentWeight.Value - predictWeight, 0);
                if (remainingPredictWeight == 0)
                    NextRemain = "0";
                else
                    NextRemain = ParseUtil.FormatNumericString(remainingPredictWeight.ToString(), 1);
            }
            else
                NextRemain = "0";
        }


        if (currentWeight.HasValue && weightGoal.HasValue)
        {
            // Rounded to one decimal before clamping. For example, current 65.04 and goal 60 give
            // 5.0, and any weight below the goal gives 0.
            double remainingWeightNum = Math.Max(Math.Round(currentWeight.Value - weightGoal.Value, 1), 0);
            RemainingWeight = ParseUtil.FormatNumericString(remainingWeightNum.ToString(), 1);
        }
        else
            RemainingWeight = "0";

        if (this.UsePreference)
        {
            var chartRange = PreferencesUtil.GetChartRange();
            // The saved range text is matched against the list entries as strings. The assignment
            // goes through the setter, which redraws the charts.
            this.SelectedDurationIndex = this.chartRangeList.FindIndex(a => a.ToString() == chartRange);
            // Runs after the range is restored, so the chart kind switch applies to charts that
            // have already been built.
            this.ShowWeight = PreferencesUtil.IsWeightChart();
        }
    }

    private void CalculateAchievedRate(double? weightStart, double? currentWeight, double? weightGoal)
    {
        // Any missing weight, or a start equal to the goal, gives a rate of 0; this also keeps the
        // division below from dividing by zero.
        if (weightStart == weightGoal || weightStart == null || currentWeight == null || weightGoal == null)
        {
            AchievedRate = 0;
        }
        else
        {
            // Loss so far over planned loss. For example, start 70, goal 60 and current 64 give
            // 6/10 = 0.6. Weight gained above the start clamps the numerator to 0, and passing the
            // goal is capped at 1 by Math.Min.
            double achievedRate = Math.Max(weightStart.Value - currentWeight.Value, 0) / (weightStart.Value - weightGoal.Value);
            AchievedRate = Math.Min(achievedRate, 1);
        }
        // The view model is shared by every user signed in during a run, so a missing weight shows
        // the starting "0" and not the previous user's.
        CurrentWeightTxt = currentWeight?.ToString() ?? "0";
    }

    private void HandleSelectedDateChange(object recipient, RecordViewModel.SelectedDateChangeMessage message)
    {
        // The selected date becomes the window's last day, and the charts are redrawn with the
        // current range.
        this._dateRangeEnd = message.Value;
        this.UpdateDataByRange(this.chartRangeList[SelectedDurationIndex]);
    }

    private void UpdateDataByRange(int newRange)
    {
        User user = MyAppShell.User;
        List<Record> records = user.Records;

        // Subtracting range-1 days makes the window span exactly newRange days including its end;
        // a 10-day range moves the start back 9 days.
        DateTime dateRangeStart = this._dateRangeEnd.AddDays(1 - newRange);
        // The start is not allowed before the first stored record's date.
        if (dateRangeStart < records[0].Date)
        {
            dateRangeStart = records[0].Date.Value;
        }
        // A diet starting after today overrides both ends: the window runs forward from the diet
        // start for newRange days.
        if (user.Duration.Start > DateTime.Today)
        {
            dateRangeStart = user.Duration.Start;
            this._dateRangeEnd = dateRangeStart.AddDays(newRange - 1);
        }
        // A diet starting today shrinks the window to that single day.
        if (user.Duration.Start == DateTime.Today)
        {
            dateRangeStart = user.Duration.Start;
            this._dateRangeEnd = dateRangeStart;
        }

        List<Record> newRecordList = this.GetRecordsInRange(dateRangeStart, newRange);


        Collection<string> labelList = [];
        Collection<double?> morningWeightList = [];
        Collection<double?> nightWeightList = [];
        Collection<int> stepList = [];

        for (int i = 0; i < newRecordList.Count; i++)
        {
            // Only the first and last points get an MM/dd label, and the rest get empty strings,
            // so the x-axis shows just the window's end dates while keeping one label per point.
            if (i == 0 || i == newRecordList.Count - 1)
            {
                if (newRecordList[i].Date != null)
                {
                    labelList.Add(newRecordList[i].Date.Value.ToString("MM/dd"));
                }
            }
            else
            {
                labelList.Add("");
            }

            var steps = newRecordList[i].Fit.StepCount;
            // A missing step count is drawn as a zero-height column, whereas missing weights stay
            // null in their lists.
            stepList.Add(steps ?? 0);

            // Parsed as float? and widened to double? when added to the weight collection.
            float? morningWeight = ParseUtil.TryParseFloat(newRecordList[i].Fit.MorningWeight);
            morningWeightList.Add(morningWeight);

            float? nightWeight = ParseUtil.TryParseFloat(newRecordList[i].Fit.NightWeight);
            nightWeightList.Add(nightWeight);
        }

        double? weightGoal = ParseUtil.TryParseDouble(user.MeasurementInfo.WeightGoal);
        this.SetChartData(labelList, morningWeightList, nightWeightList, stepList, weightGoal);
    }

    private List<Record> GetRecordsInRange(DateTime dateRangeStart, int range)
    {
        User user = MyAppShell.User;
        List<Record> list = new();
        // The loop allows range+1 steps but stops at the first day past _dateRangeEnd. For
        // example, a start on the 11th and an end on the 20th yield 10 entries.
        for (int i = 0; i <= range; i++)
        {
            if (dateRangeStart.AddDays(i) > this._dateRangeEnd)
                break;

            // Records are matched by equality of the full DateTime value.
            var index = user.Records.FindIndex(item => item.Date == dateRangeStart.AddDays(i));

            if (index != -1)
            {
                list.Add(user.Records[index]);
            }
            else
            {
                // Days without a stored record get a blank Record carrying only the date, so each
                // day in the window still has a point on the x-axis.
                Fit fit = new();
                Record newRecord = new()
                {
                    Fit = fit,
                    Date = dateRangeStart.AddDays(i)
                };
                list.Add(newRecord);
            }
        }
        return list;
    }

    private void SetChartData(Collection<string> labelList, Collection<double?> morningWeightList, Collection<double?> nightWeightList, Collection<int> stepList, double? weightGoal)
    {

        // Gestion du poids
        SectionsWeight = new RectangularSection[]
        {
        new RectangularSection
            {
                // Equal lower and upper bounds make the section a single horizontal line, drawn
                // red and dashed, at the goal weight.
                Yi = weightGoal,
                Yj = weightGoal,
                Stroke = new SolidColorPaint
                {
                    Color = SKColors.Red,
                    StrokeThickness = 2,
                    PathEffect = new LiveChartsCore.SkiaSharpView.Painting.Effects.DashEffect(new float[] { 5, 20 })
                }
            }
        };

        // Morning and night weights are drawn as two separate line series over the same x
        // positions, each with its own line and point colors.
        SeriesWeight =
        [
            new LineSeries<double?>
            {
                Values = morningWeightList,
                Stroke = new SolidColorPaint
                {
                    StrokeThickness = 3,
                    Color = SKColor.Parse("#ffb801")
                },
                LineSmoothness = 0,
                EnableNullSplitting = false,
                Fill = null,
                GeometrySize = 10,
                GeometryStroke = new SolidColorPaint(SKColor.Parse("#ff8845")),
                GeometryFill = new SolidColorPaint(SKColor.Parse("#ff8845"))
            },
            new LineSeries<double?>
            {
               Values = nightWeightList,
               Stroke = new SolidColorPaint
               {
                StrokeThickness = 3,
                Color = SKColor.Parse("#899bfe")
               },
               LineSmoothness = 0,
               EnableNullSplitting = false,
               Fill = null,
               GeometrySize = 10,
               GeometryStroke = new SolidColorPaint(SKColor.Parse("#3d5afe")),
               GeometryFill = new SolidColorPaint(SKColor.Parse("#3d5afe"))
            }
        ];

        XAxesWeight =
        [
            new Axis
            {
                // Pinning the limits to 0 and Count-1, with a forced step of 1, gives one x
                // position per day with gray separators between them.
                Labels = labelList,
                MinLimit = 0,
                MaxLimit = labelList.Count - 1,
                TextSize = this._textSize,
                ShowSeparatorLines = true,
                SeparatorsPaint = new SolidColorPaint
                {
                    StrokeThickness = 1,
                    Color = SKColors.Gray
                },
                MinStep = 1,
                ForceStepToMin = true
            }
        ];

        // get min and max weight value combining morningWeightList and nightWeightList
        var weightValues = new Collection<double?>();
        // Both weight lists and the goal are merged, so the y range covers every recorded weight
        // and keeps the goal line in view.
        foreach (double? item in morningWeightList)
        {
            weightValues.Add(item);
        }
        foreach (double? item in nightWeightList)
        {
            weightValues.Add(item);
        }
        weightValues.Add(weightGoal);
        double minValue = ParseUtil.GetMinFromCollection(weightValues);
        double maxValue = ParseUtil.GetMaxFromCollection(weightValues);

        YAxesWeight =
        [
            new Axis
            {
            // Limits are padded past whole numbers. For example, a minimum of 63.4 and a maximum
            // of 67.1 give an axis from 62.8 to 68.2.
            TextSize = this._textSize,
            LabelsRotation = 0,
            ShowSeparatorLines = false,
            MinLimit = Math.Floor(minValue) - 0.2,
            MaxLimit = Math.Ceiling(maxValue) + 0.2,
            MinStep = 1
            }
        ];
        // Gestion du pas

        SeriesStep =
        [
            new ColumnSeries<int>
            {
                // One orange column per day, in the same order as the weight points.
                Values = stepList,
                Stroke = null,
                Fill = new SolidColorPaint
                {
                    Color = SKColors.Orange
                }
            }
        ];

        XAxesStep =
        [
            new Axis
            {
                // Reuses the weight chart's labels, so both charts show the same end dates.
                Labels = labelList,
                TextSize = this._textSize,
                ShowSeparatorLines = false,
                MinStep = 1,
                ForceStepToMin = true
            }
        ];


        YAxesStep =
        [
            new Axis
            {
                // Step counts are plotted from zero upward.
                MinLimit = 0,
                MinStep = 1,
                TextSize = this._textSize,
                LabelsRotation = 0,
                ShowSeparatorLines = true
            }
        ];

    }

    /// <summary>
    /// The generated command saves the chart kind as a preference and then switches to the weight
    /// chart through ShowWeight, which also updates the button colors.
    /// </summary>
    [RelayCommand]
    private void ShowWeightChart()
    {
        PreferencesUtil.SetWeightChart();
        this.ShowWeight = true;
    }

    /// <summary>
    /// Mirrors ShowWeightChart: it saves the step chart as the preference and then switches the
    /// view.
    /// </summary>
    [RelayCommand]
    private void ShowStepChart()
    {
        PreferencesUtil.SetStepChart();
        this.ShowWeight = false;
    }

}

#pragma warning restore CA1822
