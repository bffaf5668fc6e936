/*
 * Collects a user's starting body measurements and diet durations on a setup page, checks them,
 * and writes them back to the shared user model before moving on. Load copies values from
 * MyAppShell.User.MeasurementInfo into bindable properties. Next turns on validation, checks every
 * field, copies the values back and navigates to InitCardPage. Validation stays off until the
 * first Next; after that, each edit of a checked field reruns the full check so the error labels
 * follow the input. Entering a start weight also fills in a suggested goal weight.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Torrivan.Models.Ui;
using Torrivan.Utils;
using Microsoft.Extensions.Logging;

namespace Torrivan.ViewModels;

public partial class InitMeasurementSettingViewModel : ObservableObject
{
    private readonly ILogger _logger;

    [ObservableProperty] private DateTime durationStart = DateTime.Today;

    [ObservableProperty] private string durationDiet;

    /// <summary>
    /// After Load this list holds only the single stored diet duration, so the picker's items
    /// contain exactly the saved value.
    /// </summary>
    [ObservableProperty] private List<string> durationDietItems;

    [ObservableProperty] private string durationKeep;

    [ObservableProperty] private List<string> durationKeepItems;

    public string Height
    {
        get => height;
        set
        {
            // The setter does nothing when the value is unchanged, raises the change, and reruns
            // all validation once Next has been pressed; the WeightGoal, Waist and both blood
            // pressure setters follow the same pattern.
            if (height == value) return;
            height = value;
            OnPropertyChanged();

            if (needValidate) ValidateInput();
        }
    }

    private string height;

    [ObservableProperty] private string heightError;

    [ObservableProperty] private string weightStart;

    [ObservableProperty] private string weightStartError;

    public string WeightGoal
    {
        get => weightGoal;
        set
        {
            if (weightGoal == value) return;
            weightGoal = value;
            OnPropertyChanged();

            if (needValidate) ValidateInput();
        }
    }

    private string weightGoal;

    [ObservableProperty] private string weightGoalError;

    public string Waist
    {
        get => waist;
        set
        {
            if (waist == value) return;
            waist = value;
            OnPropertyChanged();

            if (needValidate) ValidateInput();
        }
    }

    private string waist;

    [ObservableProperty] private string waistError;

    public string MaxBloodPressure
    {
        get => maxBloodPressure;
        set
        {
            if (maxBloodPressure == value) return;
            maxBloodPressure = value;
            OnPropertyChanged();

            if (needValidate) ValidateInput();
        }
    }

    private string maxBloodPressure;

    [ObservableProperty] private string maxBloodPressureError;

    public string MinBloodPressure
    {
        get => minBloodPressure;
        set
        {
            if (minBloodPressure == value) return;
            minBloodPressure = value;
            OnPropertyChanged();

            if (needValidate) ValidateInput();
        }
    }

    private string minBloodPressure;

    [ObservableProperty] private string minBloodPressureError;

    /// <summary>
    /// Stays false until Next runs, so no error text appears while the user is still filling in the
    /// page; nothing in this class sets it back to false.
    /// </summary>
    private bool needValidate;
    protected AppShell _myAppShell;

    /// <summary>
    /// Uses the shell assigned to the protected field if there is one, otherwise the current Shell
    /// cast to AppShell, which yields null when the current shell is another type.
    /// </summary>
    public AppShell MyAppShell
        => _myAppShell ?? Shell.Current as AppShell;

    public InitMeasurementSettingViewModel(ILoggerFactory loggerFactory)
    {
        _logger = loggerFactory.CreateLogger(GetType().FullName);
    }

    public void Load()
    {
        _logger.LogInformation("Page URI: " + MyAppShell.CurrentState.Location.OriginalString);

        MeasurementInfo measurementInfo = MyAppShell.User.MeasurementInfo;
        // A stored start date without a value keeps the default of today.
        if (measurementInfo.DurationStart.HasValue) DurationStart = measurementInfo.DurationStart.Value;

        DurationDietItems = new List<string> { measurementInfo.DurationDiet };
        DurationDiet = measurementInfo.DurationDiet;
        DurationKeepItems = new List<string> { measurementInfo.DurationKeep };
        DurationKeep = measurementInfo.DurationKeep;

        Height = measurementInfo.Height;
        // WeightStart must be assigned before WeightGoal: its change hook replaces WeightGoal with
        // a computed suggestion, and the next line then restores the stored goal.
        WeightStart = measurementInfo.WeightStart;
        WeightGoal = measurementInfo.WeightGoal;
        Waist = measurementInfo.Waist;
        MaxBloodPressure = measurementInfo.MaxBloodPressure;
        MinBloodPressure = measurementInfo.MinBloodPressure;
    }

    [RelayCommand]
    async Task Next()
    {
        // Set before validating so that, after a failed attempt, later edits revalidate live.
        needValidate = true;

        if (!ValidateInput()) return;

        // Values reach the shared model only after every check passes, so invalid input is never
        // copied into it.
        MeasurementInfo measurementInfo = MyAppShell.User.MeasurementInfo;
        measurementInfo.DurationStart = DurationStart;
        measurementInfo.DurationDiet = DurationDiet;
        measurementInfo.DurationKeep = DurationKeep;
        measurementInfo.Height = Height;
        measurementInfo.WeightStart = WeightStart;
        measurementInfo.WeightGoal = WeightGoal;
        measurementInfo.Waist = Waist;
        measurementInfo.MaxBloodPressure = MaxBloodPressure;
        measurementInfo.MinBloodPressure = MinBloodPressure;

        // The relative route pushes InitCardPage onto the current navigation stack, and Back's
        // ".." pops one level.
        await MyAppShell.GoToAsync(nameof(Views.InitCardPage));
    }

    [RelayCommand]
    async Task Back()
    {
        await MyAppShell.GoToAsync("..");
    }

    private bool ValidateInput()
    {
        // Every validator runs even after one fails, so all error labels update in one pass. A
        // field is valid only when its text parses to a float within range; for example, Height
        // 99.5 fails and 100 passes.
        bool result = true;

        if (string.IsNullOrEmpty(Height))
        {
            HeightError = "100〜250 の範囲で入力して下さい";
            result = false;
        }
        else
        {
            float? value = ParseUtil.TryParseFloat(Height);
            if (value == null || value is < 100f or > 250f)
            {
                HeightError = "100〜250 の範囲で入力して下さい";
                result = false;
            }
            else
            {
                HeightError = null;
            }
        }

        if (!ValidateWeight()) result = false;
        if (!ValidateWaist()) result = false;
        if (!ValidateBloodPressure()) result = false;

        return result;
    }

    private bool ValidateWeight()
    {
        bool result = true;

        if (string.IsNullOrEmpty(WeightStart))
        {
            WeightStartError = "20〜250 の範囲で入力して下さい";
            result = false;
        }
        else
        {
            float? value = ParseUtil.TryParseFloat(WeightStart);
            if (value is null or < 20f or > 250f)
            {
                WeightStartError = "20〜250 の範囲で入力して下さい";
                result = false;
            }
            else
            {
                WeightStartError = null;
            }
        }

        if (string.IsNullOrEmpty(WeightGoal))
        {
            WeightGoalError = "20〜250 の範囲で開始体重より小さい値を入力して下さい";
            result = false;
        }
        else
        {
            // The goal must parse, lie in 20–250 and be strictly less than the start weight, and
            // an unparsable start also fails the goal. For example, with a start of 70 a goal of
            // 70 is an error and 69.9 passes.
            float? valueStart = ParseUtil.TryParseFloat(WeightStart);
            float? valueGoal = ParseUtil.TryParseFloat(WeightGoal);
            if (valueStart == null || valueGoal is null or < 20f or > 250f || valueGoal >= valueStart)
            {
                WeightGoalError = "20〜250 の範囲で開始体重より小さい値を入力して下さい";
                result = false;
            }
            else
            {
                WeightGoalError = null;
            }
        }

        return result;
    }

    private bool ValidateWaist()
    {
        bool result = true;

        // Waist is optional: empty text clears the error and counts as valid.
        if (!string.IsNullOrEmpty(Waist))
        {
            float? value = ParseUtil.TryParseFloat(Waist);
            if (value is null or < 40f or > 250f)
            {
                WaistError = "40〜250 の範囲で入力して下さい";
                result = false;
            }
            else
            {
                WaistError = null;
            }
        }
        else
        {
            WaistError = null;
        }

        return result;
    }

    private bool ValidateBloodPressure()
    {
        bool result = true;

        // Both blood pressure values are optional and are only checked against their own ranges
        // (60–300 and 30–150); nothing compares the two with each other.
        if (!string.IsNullOrEmpty(MaxBloodPressure))
        {
            float? value = ParseUtil.TryParseFloat(MaxBloodPressure);
            if (value is null or < 60f or > 300f)
            {
                MaxBloodPressureError = "60〜300 の範囲で入力して下さい";
                result = false;
            }
            else
            {
                MaxBloodPressureError = null;
            }
        }
        else
        {
            MaxBloodPressureError = null;
        }

        if (!string.IsNullOrEmpty(MinBloodPressure))
        {
            float? value = ParseUtil.TryParseFloat(MinBloodPressure);
            if (value is null or < 30f or > 150f)
            {
                MinBloodPressureError = "30〜150 の範囲で入力して下さい";
                result = false;
            }
            else
            {
                MinBloodPressureError = null;
            }
        }
        else
        {
            MinBloodPressureError = null;
        }

        return result;
    }

    partial void OnWeightStartChanged(string value)
    {
        // Suggests a goal 7% below a start of 90 or more and 5% below a smaller start: 100 gives
        // about 93 and 80 gives about 76. The product goes as text to
        // ParseUtil.FormatNumericString with argument 1.
        float? startWeight = ParseUtil.TryParseFloat(value);
        if (startWeight != null)
        {
            var factor = startWeight >= 90 ? 0.93 : 0.95;
            var targetWeight = startWeight * factor;

            WeightGoal = ParseUtil.FormatNumericString(targetWeight.ToString() ?? "", 1);
        }

        // Clearing the start weight clears the goal too; non-empty text that doesn't parse leaves
        // the goal unchanged.
        if (string.IsNullOrEmpty(value)) WeightGoal = "";

        // Needed because WeightStart's generated setter has no validation call of its own.
        if (needValidate) ValidateInput();
    }
}
