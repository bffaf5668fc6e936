/*
 * Lets the user edit a goal text and a reward text, validates both, and saves them through the API
 * service. Load copies the current values from the shell's user. Validation stays silent until the
 * first Update; after that, every edit revalidates. Update builds a settings request from the
 * user's existing settings and overwrites the two fields. It then sends the request and refetches
 * the user to replace MyAppShell.User, showing an alert for each outcome.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Torrivan.Services;
using Microsoft.Extensions.Logging;

namespace Torrivan.ViewModels;

public partial class RewardSettingViewModel : ObservableObject
{
    private readonly ILogger _logger;
    private IApiService _apiService;

    private string goal;
    public string Goal
    {
        get { return goal; }
        set
        {
            // string.Equals is ordinal and treats two nulls as equal, so an unchanged value raises
            // no notification and triggers no validation.
            if (string.Equals(goal, value)) return;
            goal = value;
            OnPropertyChanged(nameof(Goal));
            // needValidate stays false until Update runs, so the values assigned in Load and the
            // first edits show no errors.
            if (needValidate) ValidateInput();
        }
    }

    private string reward;
    public string Reward
    {
        get { return reward; }
        set
        {
            if (string.Equals(reward, value)) return;
            reward = value;
            OnPropertyChanged(nameof(Reward));
            if (needValidate) ValidateInput();
        }
    }

    [ObservableProperty]
    private bool isLoading;

    [ObservableProperty]
    private string goalError;

    [ObservableProperty]
    private string rewardError;
    /// <summary>
    /// Set to true in Update and never reset by this class.
    /// </summary>
    private bool needValidate;

    protected AppShell? _myAppShell;
    public AppShell? MyAppShell
    {
        get { return _myAppShell ?? Shell.Current as AppShell; }
    }

    public RewardSettingViewModel(
        IApiService service,
        ILoggerFactory loggerFactory)
    {
        _apiService = service;
        _logger = loggerFactory.CreateLogger(GetType().FullName!);
    }

    public void Load()
    {
        _logger.LogInformation($"Page URI: {MyAppShell!.CurrentState.Location.OriginalString}");
        Goal = MyAppShell!.User.RewardInfo.Goal;
        Reward = MyAppShell.User.RewardInfo.Reward;
    }

    public async Task Update()
    {
        // This is set before validating so that later edits revalidate as the user types.
        needValidate = true;

        if (ValidateInput())
        {
            IsLoading = true;
            var settings = MyAppShell!.User.SettingsResponse;

            var req = new Models.Api.UserSettingsRequest();
            // Copying the current settings first leaves every other setting as it is. Only Vision,
            // which receives Reward, and Mokuhyo, which receives Goal, are replaced.
            req.CopySettings(settings);
            req.KojinbetuProgramJouhou.MokuhyouJouhou.Vision = Reward;
            req.KojinbetuProgramJouhou.MokuhyouJouhou.Mokuhyo = Goal;

            var result = await _apiService.UpdateUserSettings(req);
            if (result.Error is not null)
            {
                IsLoading = false;
                // The alert is not awaited, so the method returns while the dialog is still open.
                // IsLoading is cleared beforehand.
                _ = Application.Current?.MainPage?.DisplayAlert("エラー", result.Error.ErrMsg, "OK");
            }
            else
            {
                // After a successful update, the user is fetched again so that the shell's User
                // holds the server's state.
                var result2 = await _apiService.GetUser();

                // IsLoading is cleared once, after the second call, which covers both of its
                // outcomes.
                IsLoading = false;
                if (result2.Error is not null)
                {
                    _ = Application.Current?.MainPage?.DisplayAlert("エラー", result2.Error.ErrMsg, "OK");
                }
                else
                {
                    MyAppShell.User = result2.Data;
                    _ = Application.Current?.MainPage?.DisplayAlert("完了", "更新しました。", "OK");
                }
            }
        }
    }

    /// <summary>
    /// Both fields are checked on every call, so both error messages stay current. A value that is
    /// empty or longer than 100 characters fails: 100 characters pass and 101 fail. A null error
    /// clears the message.
    /// </summary>
    private bool ValidateInput()
    {
        bool goalOk = true;
        bool rewardOk = true;

        if (string.IsNullOrEmpty(Goal) || Goal.Length > 100)
        {
            goalOk = false;
            GoalError = "100文字以内で入力して下さい";
        }
        else
        {
            GoalError = null;
        }

        if (string.IsNullOrEmpty(Reward) || Reward.Length > 100)
        {
            rewardOk = false;
            RewardError = "100文字以内で入力して下さい";
        }
        else
        {
            RewardError = null;
        }

        return goalOk && rewardOk;
    }
}
