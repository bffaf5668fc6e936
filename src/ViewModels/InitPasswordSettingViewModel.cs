/*
 * Drives the first password change screen. The user ticks two consent boxes and enters the current
 * and a new password, and the view model records terms agreement and changes the password through
 * IApiService. The user id arrives as the "userId" navigation query parameter. Validation stays
 * off until the first change attempt, after which each password edit rechecks both fields. On
 * success the new credential is saved and the app navigates to the login route.
 */
using System.Text.RegularExpressions;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Torrivan.Services;
using Torrivan.Utils;
using Microsoft.Extensions.Logging;

namespace Torrivan.ViewModels;

[QueryProperty(nameof(UserId), "userId")]
public partial class InitPasswordSettingViewModel : ObservableObject
{
    private readonly ILogger _logger;

    [ObservableProperty] bool isLoading;

    private bool policyChecked;

    /// <summary>
    /// Raises a change only for ShowGrayoutButton, which the button state depends on;
    /// AgreementChecked works the same way.
    /// </summary>
    public bool PolicyChecked
    {
        get => policyChecked;
        set
        {
            if (policyChecked == value) return;
            policyChecked = value;
            OnPropertyChanged(nameof(ShowGrayoutButton));
        }
    }

    private bool agreementChecked;

    public bool AgreementChecked
    {
        get => agreementChecked;
        set
        {
            if (agreementChecked == value) return;
            agreementChecked = value;
            OnPropertyChanged(nameof(ShowGrayoutButton));
        }
    }

    private string currentPassword;

    public string CurrentPassword
    {
        get => currentPassword;
        set
        {
            if (currentPassword == value) return;
            currentPassword = value;
            OnPropertyChanged();

            if (needValidate) ValidatePassword();
        }
    }

    private string newPassword;

    public string NewPassword
    {
        get => newPassword;
        set
        {
            if (newPassword == value) return;
            newPassword = value;
            OnPropertyChanged();

            if (needValidate) ValidatePassword();
        }
    }

    private string userId;

    public string UserId
    {
        get => userId;
        set
        {
            if (userId == value) return;
            userId = value;
        }
    }

    private bool needValidate;

    [ObservableProperty] string currentPasswordError;
    [ObservableProperty] string newPasswordError;
    public bool ShowGrayoutButton => !PolicyChecked || !AgreementChecked;

    /// <summary>
    /// Each read of these properties builds a new Command instance.
    /// </summary>
    public ICommand BackCommand =>
        new Command(async () => await MyAppShell.GoToAsync(".."));

    public ICommand OpenLinkCommand =>
        new Command<string>(async (url) => await Launcher.Default.TryOpenAsync(url));

    public bool UsePreference => _usePreference;
    protected bool _usePreference = true;

    private IApiService _apiService;
    protected AppShell _myAppShell;

    public AppShell MyAppShell
        => _myAppShell ?? Shell.Current as AppShell;

    public InitPasswordSettingViewModel(IApiService service, ILoggerFactory loggerFactory)
    {
        _apiService = service;
        _logger = loggerFactory.CreateLogger(GetType().FullName);
    }

    public void Load()
    {
        _logger.LogInformation("Page URI: " + MyAppShell.CurrentState.Location.OriginalString);
    }

    [RelayCommand]
    async Task ChangePassword()
    {
        // Returns at once until both consent boxes are ticked, so no validation text appears
        // before that.
        if (ShowGrayoutButton) return;

        needValidate = true;
        if (ValidatePassword() && PolicyChecked && AgreementChecked)
        {
            IsLoading = true;

            // Terms agreement is recorded first, and the password change request is sent only if
            // that call reports no error. Each failure shows its ErrMsg in an alert that is not
            // awaited.
            var termsResult = await _apiService.UpdateTermsAgree();

            if (termsResult.Error != null)
            {
                IsLoading = false;
                _ = Application.Current.MainPage?.DisplayAlert("エラー", termsResult.Error.ErrMsg, "OK");
            }
            else
            {
                var result = await _apiService.ChangePassword(UserId, CurrentPassword, NewPassword);

                IsLoading = false;
                if (result.Error != null)
                {
                    _ = Application.Current.MainPage?.DisplayAlert("エラー", result.Error.ErrMsg, "OK");
                }
                else
                {
                    // When UsePreference is false, nothing further happens after a successful
                    // change.
                    if (UsePreference)
                    {
                        // Saves the new password under the navigation userId; the absolute
                        // //LoginPage route then replaces the current navigation stack.
                        await PreferencesUtil.SaveCredential(userId, NewPassword);

                        await MyAppShell.GoToAsync("//LoginPage");
                    }
                }
            }
        }
    }

    private bool ValidatePassword()
    {
        bool currentPasswordOk = true;
        bool newPasswordOk = true;

        // The current password only has to be non-empty; no format is checked for it here.
        if (string.IsNullOrEmpty(CurrentPassword))
        {
            currentPasswordOk = false;
            CurrentPasswordError = "必須項目です";
        }
        else
        {
            CurrentPasswordError = null;
        }

        // Accepts 6 to 20 characters drawn from ASCII digits, letters and the punctuation ranges
        // !-/, :-@, [-` and {-~, and the lookaheads require at least two of those three classes.
        // "abc123" passes, "abcdef" fails with one class, "ab1!" fails for length, and any space
        // or non-ASCII character fails.
        Regex regex = new Regex(
            @"^((?=.*[0-9])(?=.*[A-Za-z])|(?=.*[0-9])(?=.*[!-/:-@\[-`{-~])|(?=.*[A-Za-z])(?=.*[!-/:-@\[-`{-~]))[0-9A-Za-z!-/:-@\[-`{-~]{6,20}$");

        if (!string.IsNullOrEmpty(NewPassword) && regex.IsMatch(NewPassword))
        {
            NewPasswordError = null;
        }
        else
        {
            newPasswordOk = false;
            NewPasswordError = "新しいパスワードは、6〜20 文字で 半角英字・数字・記号（#.+_?等）の中から2種類以上使用してください。";
        }

        return currentPasswordOk && newPasswordOk;
    }
}
