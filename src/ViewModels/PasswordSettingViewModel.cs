/*
 * Changes the signed-in user's password. It validates the current and new passwords, calls the API
 * with the shell user's id, and on success saves the new password through PreferencesUtil. As in
 * the measurement screen, validation only runs on every edit after the first attempt to submit.
 */
using Torrivan.Services;
using Torrivan.Utils;
using Torrivan.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using System;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Torrivan.ViewModels;

public partial class PasswordSettingViewModel : ObservableObject
{
    private readonly ILogger _logger;
    private IApiService _apiService;

    [ObservableProperty]
    private bool isLoading;

    private string currentPassword;

    [ObservableProperty]
    private string currentPasswordError;

    private string newPassword;

    [ObservableProperty]
    private string newPasswordError;

    private bool needValidate = false;

    /// <summary>
    /// Each setter revalidates both fields once needValidate is set, so fixing one input refreshes
    /// both messages.
    /// </summary>
    public string CurrentPassword
    {
        get => currentPassword;
        set
        {
            if (currentPassword == value)
                return;

            currentPassword = value;
            OnPropertyChanged();

            if (this.needValidate)
            {
                this.ValidatePassword();
            }
        }
    }

    public string NewPassword
    {
        get => newPassword;
        set
        {
            if (newPassword == value)
                return;

            newPassword = value;
            OnPropertyChanged();

            if (this.needValidate)
            {
                this.ValidatePassword();
            }
        }
    }

    public AppShell MyAppShell => _myAppShell ?? Shell.Current as AppShell;
    protected AppShell _myAppShell;

    public PasswordSettingViewModel(IApiService service, ILoggerFactory loggerFactory)
    {
        _apiService = service;
        _logger = loggerFactory.CreateLogger(GetType().FullName);
    }

    public void Load()
    {
        _logger.LogInformation("Page URI: " + this.MyAppShell.CurrentState.Location.OriginalString);
    }


    /// <summary>
    /// [RelayCommand] generates a ChangePasswordCommand that the view binds to.
    /// </summary>
    [RelayCommand]
    private async Task ChangePassword()
    {
        this.needValidate = true;
        if (!this.ValidatePassword())
            return;

        this.IsLoading = true;

        string userId = this.MyAppShell.User.Id;
        var result = await _apiService.ChangePassword(userId, CurrentPassword, NewPassword);

        this.IsLoading = false;

        if (result.Error != null)
        {
            if (Application.Current?.MainPage != null)
            {
                Application.Current?.MainPage?.DisplayAlert("エラー", result.Error.ErrMsg, "OK");
            }
        }
        else
        {
            // The new password is saved locally only when the API reports no error and a MainPage
            // exists to show the confirmation.
            if (Application.Current?.MainPage != null)
            {
                await PreferencesUtil.UpdatePassword(this.NewPassword);

                Application.Current?.MainPage?.DisplayAlert("完了", "パスワード更新しました。", "OK");
            }
        }
    }

    /// <summary>
    /// The current password is only checked for being non-empty. The new password must match the
    /// pattern below.
    /// </summary>
    private bool ValidatePassword()
    {
        bool ok = true;

        if (string.IsNullOrEmpty(this.CurrentPassword))
        {
            ok = false;
            this.CurrentPasswordError = "必須項目です";
        }
        else
        {
            this.CurrentPasswordError = null;
        }

        // The pattern allows 6 to 20 characters made of ASCII digits, letters and printable
        // symbols in the ranges ! to /, : to @, [ to ` and { to ~. The lookaheads require at least
        // two of those three kinds: "abc123" passes, "abcdef" fails, and "a1" is too short.
        var regex = new Regex(@"^((?=.*[0-9])(?=.*[A-Za-z])|(?=.*[0-9])(?=.*[!-/:-@\[-`{-~])|(?=.*[A-Za-z])(?=.*[!-/:-@\[-`{-~]))[0-9A-Za-z!-/:-@\[-`{-~]{6,20}$");
        if (!string.IsNullOrEmpty(this.NewPassword) && regex.IsMatch(this.NewPassword))
        {
            this.NewPasswordError = null;
        }
        else
        {
            ok = false;
            this.NewPasswordError = "新しいパスワードは、6〜20 文字で 半角英字・数字・記号（#.+_?等）の中から2種類以上使用してください。";
        }

        return ok;
    }

}
