/*
 * Edits the signed-in user's body measurements and sends them back through the API service. Load
 * copies the shell user's MeasurementInfo into the bound properties. Update validates the input,
 * builds a request from the existing settings with only the measurement fields replaced, sends it,
 * refetches the user and calls Load again. Validation stays silent until the first Update: after
 * that, every change to a hand-written setter re-runs the full check, so each error label reflects
 * the current input. A null error string clears that field's message.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Torrivan.Models.Api;
using Torrivan.Models.Ui;
using Torrivan.Services;
using Torrivan.Utils;
using Torrivan.Views;
using Microsoft.Extensions.Logging;

namespace Torrivan.ViewModels;

public partial class MeasurementSettingViewModel : ObservableObject
{
    private readonly ILogger _logger;
    private IApiService _apiService;

    /// <summary>
    /// Defaults to today only until Load replaces it with the stored start date.
    /// </summary>
    [ObservableProperty]
    private DateTime durationStart = DateTime.Today;

    [ObservableProperty]
    private string durationDiet;

    /// <summary>
    /// Load fills this with just the stored value, so the picker offers only the current diet
    /// duration.
    /// </summary>
    [ObservableProperty]
    private List<string> durationDietItems;

    [ObservableProperty]
    private string durationKeep;

    [ObservableProperty]
    private List<string> durationKeepItems;

    /// <summary>
    /// These six fields use hand-written properties rather than [ObservableProperty] so that their
    /// setters can trigger validation. Each one is paired with a generated error property.
    /// </summary>
    private string height;
    [ObservableProperty]
    private string heightError;

    private string weightStart;
    [ObservableProperty]
    private string weightStartError;

    private string weightGoal;
    [ObservableProperty]
    private string weightGoalError;

    private string waist;
    [ObservableProperty]
    private string waistError;

    private string maxBloodPressure;
    [ObservableProperty]
    private string maxBloodPressureError;

    private string minBloodPressure;
    [ObservableProperty]
    private string minBloodPressureError;

    [ObservableProperty]
    private bool isLoading;

    /// <summary>
    /// Set to true by the first Update and never reset, so live validation stays on for the rest of
    /// this view model's life.
    /// </summary>
    private bool needValidate = false;

    /// <summary>
    /// The equality check skips PropertyChanged and revalidation when a binding writes back the
    /// same value. ValidateInput checks every field, so editing one can clear or raise errors on
    /// others.
    /// </summary>
    public string Height
    {
        get => height;
        set
        {
            if (height == value)
                return;

            height = value;
            OnPropertyChanged();

            if (!needValidate)
                return;

            ValidateInput();
        }
    }

    /// <summary>
    /// A change here also re-checks WeightGoal, because the goal must stay below the start weight.
    /// </summary>
    public string WeightStart
    {
        get => weightStart;
        set
        {
            if (weightStart == value)
                return;

            weightStart = value;
            OnPropertyChanged();

            if (!needValidate)
                return;

            ValidateInput();
        }
    }

    public string WeightGoal
    {
        get => weightGoal;
        set
        {
            if (weightGoal == value)
                return;

            weightGoal = value;
            OnPropertyChanged();

            if (!needValidate)
                return;

            ValidateInput();
        }
    }

    public string Waist
    {
        get => waist;
        set
        {
            if (waist == value)
                return;

            waist = value;
            OnPropertyChanged();

            if (!needValidate)
                return;

            ValidateInput();
        }
    }

    public string MaxBloodPressure
    {
        get => maxBloodPressure;
        set
        {
            if (maxBloodPressure == value)
                return;

            maxBloodPressure = value;
            OnPropertyChanged();

            if (!needValidate)
                return;

            ValidateInput();
        }
    }

    public string MinBloodPressure
    {
        get => minBloodPressure;
        set
        {
            if (minBloodPressure == value)
                return;

            minBloodPressure = value;
            OnPropertyChanged();

            if (!needValidate)
                return;

            ValidateInput();
        }
    }

    /// <summary>
    /// If _myAppShell is null, this falls back to the current Shell, and it yields null when that
    /// shell is not an AppShell.
    /// </summary>
    public AppShell MyAppShell => _myAppShell ?? Shell.Current as AppShell;
    protected AppShell _myAppShell;

    public MeasurementSettingViewModel(IApiService service, ILoggerFactory loggerFactory)
    {
        _apiService = service;
        _logger = loggerFactory.CreateLogger(GetType().FullName);
    }

    /// <summary>
    /// This requires info.DurationStart to have a value, because .Value throws otherwise. Each item
    /// list is assigned before its selected value so that the value is already in the list when it
    /// is selected. The measurement assignments go through the setters, so after an Update they
    /// also revalidate.
    /// </summary>
    public void Load()
    {
        _logger.LogInformation("Page URI: " + this.MyAppShell.CurrentState.Location.OriginalString);

        MeasurementInfo info = this.MyAppShell.User.MeasurementInfo;
        this.DurationStart = info.DurationStart.Value;
        this.DurationDietItems = new List<string>() { info.DurationDiet };
        this.DurationDiet = info.DurationDiet;

        this.DurationKeepItems = new List<string>() { info.DurationKeep };
        this.DurationKeep = info.DurationKeep;

        this.Height = info.Height;
        this.WeightStart = info.WeightStart;
        this.WeightGoal = info.WeightGoal;
        this.Waist = info.Waist;
        this.MaxBloodPressure = info.MaxBloodPressure;
        this.MinBloodPressure = info.MinBloodPressure;
    }

    public async Task Update()
    {
        // Turning validation on before the first check makes later edits update the error labels
        // as the user types.
        this.needValidate = true;
        if (!this.ValidateInput())
            return;

        this.IsLoading = true;

        UserSettingsResponse userSettings = this.MyAppShell.User.SettingsResponse;

        UserSettingsRequest sendUserSettings = new UserSettingsRequest();
        // Copying the current settings first means that only the measurement fields below differ
        // from what the server already holds.
        sendUserSettings.CopySettings(userSettings);
        sendUserSettings.SokuteiJouhou.Sintyo = this.Height;
        sendUserSettings.SokuteiJouhou.KaisiTaiju = this.WeightStart;
        sendUserSettings.SokuteiJouhou.MokuhyoTaiju = this.WeightGoal;
        // Waist and both blood pressures are optional and are sent as an empty string when null.
        // Height and the two weights cannot be empty here, because validation requires them.
        sendUserSettings.SokuteiJouhou.Fukui = this.Waist == null ? "" : this.Waist;
        sendUserSettings.SokuteiJouhou.SaikouKetuatu = this.MaxBloodPressure == null ? "" : this.MaxBloodPressure ;
        sendUserSettings.SokuteiJouhou.SaiteiKetuatu = this.MinBloodPressure == null ? "" : this.MinBloodPressure;

        var result = await _apiService.UpdateUserSettings(sendUserSettings);
        this.IsLoading = false;
        // On failure, the method returns before refetching, so the shell's user and the fields
        // keep their pre-update values.
        if (result.Error != null)
        {
            Application.Current?.MainPage?.DisplayAlert("エラー", result.Error.ErrMsg, "OK");
            return;
        }

        // The user is refetched so that the shell holds the server's saved values. Load then
        // refreshes the fields from them.
        ApiResult<User> resultUser = await _apiService.GetUser();
        if (resultUser.Error != null)
        {
            Application.Current?.MainPage?.DisplayAlert("エラー", resultUser.Error.ErrMsg, "OK");
            return;
        }
        this.MyAppShell.User = resultUser.Data;

        this.Load();

        Application.Current?.MainPage?.DisplayAlert("完了", "更新しました。", "OK");
    }

    /// <summary>
    /// Every check runs even after one fails, so all error labels update in one pass. Height is
    /// required and must parse to a value between 100 and 250 inclusive: "250" passes, "99.5"
    /// fails. A null parse result counts as invalid.
    /// </summary>
    private bool ValidateInput()
    {
        bool ok = true;

        if (string.IsNullOrEmpty(this.Height))
        {
            this.HeightError = "100〜250 の範囲で入力して下さい";
            ok = false;
        }
        else
        {
            float? height = ParseUtil.TryParseFloat(this.Height);
            if (!height.HasValue || height.Value < 100 || height.Value > 250)
            {
                this.HeightError = "100〜250 の範囲で入力して下さい";
                ok = false;
            }
            else
            {
                this.HeightError = null;
            }
        }

        if (!ValidateWeight())
        {
            ok = false;
        }

        // Waist is optional: an empty value clears its error. Otherwise it must fall between 40
        // and 250.
        if (!string.IsNullOrEmpty(this.Waist))
        {
            float? waist = ParseUtil.TryParseFloat(this.Waist);
            if (!waist.HasValue || waist.Value < 40 || waist.Value > 250)
            {
                this.WaistError = "40〜250 の範囲で入力して下さい";
                ok = false;
            }
            else
            {
                this.WaistError = null;
            }
        }
        else
        {
            this.WaistError = null;
        }

        if (!ValidateBloodPressure())
        {
            ok = false;
        }

        return ok;
    }

    /// <summary>
    /// Both weights are required and must be between 20 and 250. The goal must also be strictly
    /// less than the start: start 70 with goal 70 fails, and goal 65 passes.
    /// </summary>
    private bool ValidateWeight()
    {
        bool ok = true;

        if (string.IsNullOrEmpty(this.WeightStart))
        {
            this.WeightStartError = "20〜250 の範囲で入力して下さい";
            ok = false;
        }
        else
        {
            float? weightStart = ParseUtil.TryParseFloat(this.WeightStart);
            if (!weightStart.HasValue || weightStart.Value < 20 || weightStart.Value > 250)
            {
                this.WeightStartError = "20〜250 の範囲で入力して下さい";
                ok = false;
            }
            else
            {
                this.WeightStartError = null;
            }
        }

        if (string.IsNullOrEmpty(this.WeightGoal))
        {
            this.WeightGoalError = "20〜250 の範囲で開始体重より小さい値を入力して下さい";
            ok = false;
        }
        else
        {
            // The start weight is parsed again here, so an empty or unparsable start weight also
            // marks the goal as invalid.
            float? weightStart = ParseUtil.TryParseFloat(this.WeightStart);
            float? weightGoal = ParseUtil.TryParseFloat(this.WeightGoal);

            if (!weightStart.HasValue
                || !weightGoal.HasValue
                || weightGoal.Value < 20
                || weightGoal.Value > 250
                || weightGoal.Value >= weightStart.Value)
            {
                this.WeightGoalError = "20〜250 の範囲で開始体重より小さい値を入力して下さい";
                ok = false;
            }
            else
            {
                this.WeightGoalError = null;
            }
        }

        return ok;
    }

    /// <summary>
    /// Both pressures are optional and checked on their own: max must be between 60 and 300, min
    /// between 30 and 150. The two are not compared with each other.
    /// </summary>
    private bool ValidateBloodPressure()
    {
        bool ok = true;

        if (!string.IsNullOrEmpty(this.MaxBloodPressure))
        {
            float? maxBloodPressure = ParseUtil.TryParseFloat(this.MaxBloodPressure);
            if (!maxBloodPressure.HasValue || maxBloodPressure.Value < 60 || maxBloodPressure.Value > 300)
            {
                this.MaxBloodPressureError = "60〜300 の範囲で入力して下さい";
                ok = false;
            }
            else
            {
                this.MaxBloodPressureError = null;
            }
        }
        else
        {
            this.MaxBloodPressureError = null;
        }

        if (!string.IsNullOrEmpty(this.MinBloodPressure))
        {
            float? minBloodPressure = ParseUtil.TryParseFloat(this.MinBloodPressure);
            if (!minBloodPressure.HasValue || minBloodPressure.Value < 30 || minBloodPressure.Value > 150)
            {
                this.MinBloodPressureError = "30〜150 の範囲で入力して下さい";
                ok=false;
            }
            else
            {
                this.MinBloodPressureError = null;
            }
        }
        else
        {
            this.MinBloodPressureError = null;
        }

        return ok;
    }
}
