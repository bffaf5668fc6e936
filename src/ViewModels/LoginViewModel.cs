/*
 * Drives the login screen: Init reads stored credentials and then either shows the login form or
 * logs in automatically, after which it configures local notifications. A manual login goes
 * through the Login command, which checks both fields before calling the same HandleLogin path.
 * HandleLogin logs in through the API service, then fetches the user, and sends the user to a
 * password setup page, a basic setting page or MyPage depending on the results. Credentials are
 * saved only on the MyPage route and are removed on any API error. The needValidate flag, set by
 * the first Login attempt, makes later edits to either field update its error message straight
 * away.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Torrivan.Models.Api;
using Torrivan.Services;
using Torrivan.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using System;
using System.Threading.Tasks;
using Ui = Torrivan.Models.Ui;

namespace Torrivan.ViewModels
{
    [QueryProperty(nameof(PopFromInitBasicSettingFlag), "popFromInitBasicSettingFlag")]
    public partial class LoginViewModel : ObservableObject
    {
        private readonly ILogger _logger;

        private IApiService _apiService;
        
        private ILocalNotificationService _localNotificationService;

        private String userName;

        public String UserName
        {
            get => userName;
            // Raises the change notification itself rather than using [ObservableProperty], so
            // that it can also refresh UserIdError. Until needValidate is set, the error is always
            // cleared; after that, an empty value sets the required-field message.
            set
            {
                if (userName == value)
                    return;
                userName = value;
                OnPropertyChanged(nameof(UserName));
                if (needValidate && String.IsNullOrEmpty(value))
                    UserIdError = "ユーザーID を入力してください";
                else
                    UserIdError = null;
            }
        }

        private String password;
        /// <summary>
        /// Stays false until Login runs, so values loaded from preferences in Init or typed before
        /// the first attempt never show errors. Nothing resets it afterwards.
        /// </summary>
        private bool needValidate = false;
        /// <summary>
        /// Filled through Shell navigation by the popFromInitBasicSettingFlag query parameter; Init
        /// reads it and then clears it.
        /// </summary>
        private bool popFromInitBasicSettingFlag = false;

        public string Password
        {
            get => password;
            // Follows the same pattern as UserName, but updates PasswordError.
            set
            {
                if (password == value)
                    return;
                password = value;
                OnPropertyChanged(nameof(Password));
                if (needValidate && String.IsNullOrEmpty(value))
                    PasswordError = "パスワードを入力してください";
                else
                    PasswordError = null;
            }
        }

        [ObservableProperty]
        private bool showLoginControl = false;

        [ObservableProperty]
        private bool isLoading = false;

        [ObservableProperty]
        private String userIdError = null;

        [ObservableProperty]
        private String passwordError = null;

        public bool PopFromInitBasicSettingFlag
        {
            get => popFromInitBasicSettingFlag;
            set
            {
                if (popFromInitBasicSettingFlag == value)
                    return;
                popFromInitBasicSettingFlag = value;
            }
        }

        // Get Current AppShell
        protected AppShell _myAppShell = null;
        public AppShell MyAppShell
        {
            // Falls back to the current Shell whenever _myAppShell is unset; the cast yields null
            // if the current Shell is not an AppShell.
            get { return _myAppShell ?? (AppShell.Current as AppShell); }
        }

        public LoginViewModel(IApiService service, ILocalNotificationService localNotificationService, ILoggerFactory loggerFactory)
        {
            this._apiService = service;
            this._localNotificationService = localNotificationService;
            _logger = loggerFactory.CreateLogger(GetType().FullName);
        }

        public async Task Init()
        {
            _logger.LogInformation("Page URI: " + MyAppShell.CurrentState.Location.OriginalString);

            String localUserId = await PreferencesUtil.GetUserId();
            String localPassword = await PreferencesUtil.GetPassword();
            // Stored values are copied into the fields only when both are present, so a
            // half-stored credential leaves the form fields as they were.
            if (!String.IsNullOrEmpty(localUserId) && !String.IsNullOrEmpty(localPassword))
            {
                UserName = localUserId;
                Password = localPassword;
            }

            // This check comes first, so returning from the basic setting page shows the form and
            // skips automatic login even when credentials are stored.
            if (PopFromInitBasicSettingFlag) // back from init basic setting page
            {
                // reset the flag
                PopFromInitBasicSettingFlag = false;
                ShowLoginControl = true;
            }
            else if (String.IsNullOrEmpty(localUserId) || String.IsNullOrEmpty(localPassword)) // not login before
            {
                ShowLoginControl = true;
            }
            else // has login before
            {
                // Credentials exist, so the form stays hidden while HandleLogin logs in with them.
                ShowLoginControl = false;
                await HandleLogin(localUserId, localPassword);
            }

            // configure local notification
            await _localNotificationService.ConfigAppStartup();
        }

        [RelayCommand]
        private async Task Login()
        {
            // Each field is checked separately so that each gets its own message; HandleLogin runs
            // only when both are non-empty.
            needValidate = true;
            if (String.IsNullOrEmpty(UserName))
                UserIdError = "ユーザーID を入力してください";
            if (String.IsNullOrEmpty(Password))
                PasswordError = "パスワードを入力してください";
            if (!String.IsNullOrEmpty(UserName) && !String.IsNullOrEmpty(Password))
                await HandleLogin(UserName, Password);
        }

        private async Task HandleLogin(String userId, String password)
        {
            // IsLoading is cleared on every exit path before any alert or navigation happens.
            IsLoading = true;
            ApiResult<LoginResponse> loginResult = await _apiService.LoginAsync(userId, password);
            // A login error shows the API's message, reveals the form and removes the stored
            // credentials, so the next Init will not retry them automatically.
            if(loginResult.Error != null)
            {
                IsLoading = false;
                Application.Current?.MainPage?.DisplayAlert("エラー", loginResult.Error.ErrMsg, "OK");
                ShowLoginControl = true;
                PreferencesUtil.RemoveCredential();
                return;
            }
            // A value of "1" in the login response sends the user to the password setup page, with
            // the user ID as a query parameter, before any user data is fetched.
            if(loginResult.Data.PswdHnkoYoh == "1")
            {
                IsLoading = false;
                await MyAppShell.GoToAsync($"InitPasswordSettingPage?userId={userId}");
                return;
            }

            // get user detail and its reward info
            ApiResult<Ui.User> userResult = await _apiService.GetUser();
            IsLoading = false;
            if(userResult.Error != null)
            {
                Application.Current?.MainPage?.DisplayAlert("エラー", userResult.Error.ErrMsg, "OK");
                ShowLoginControl = true;
                PreferencesUtil.RemoveCredential();
                return;
            }

            // The user is stored on the shell before the reward check, so it is set even when the
            // basic setting page is shown next.
            MyAppShell.User = userResult.Data;

            // check if goal or reward is null, if it's null navigate to the initial basic setting page.
            Ui.RewardInfo rewardInfo = MyAppShell.User.RewardInfo;
            // Setup counts as incomplete when the reward info is missing or either its goal or its
            // reward is empty.
            if (rewardInfo == null || String.IsNullOrEmpty(rewardInfo.Goal) || String.IsNullOrEmpty(rewardInfo.Reward))
            {
                await MyAppShell.GoToAsync($"InitBasicSettingPage");
                return;
            }

            // save user and password
            await PreferencesUtil.SaveCredential(userId, password);
            MyAppShell.SettingMenuItem(userId);
            // The leading // makes this an absolute Shell route, which replaces the navigation
            // stack with MyPage.
            await MyAppShell.GoToAsync($"//MyPage");
        }

        [RelayCommand]
        private async Task EmailInquiry()
        {
            string emailAddress = "app-support@contact.example";
            // Only the subject text differs by platform; any platform other than Android gets the
            // iPhone subject.
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                string subject = "お問合せ(Androidアプリ)";
                await Launcher.Default.TryOpenAsync($"mailto:{emailAddress}?subject={subject}");
            }
            else
            {
                string subject = "お問合せ(iPhoneアプリ)";
                await Launcher.Default.TryOpenAsync($"mailto:{emailAddress}?subject={subject}");
            }
            
        }

        [RelayCommand]
        private async Task ResetUserIdPassword()
        {
            await MyAppShell.GoToAsync($"ForgetUserIdPasswordPage");
        }

        [RelayCommand]
        private async Task OpenLink(String url)
        {
            // The URL is the command parameter supplied by the view's binding.
            await Launcher.Default.TryOpenAsync(url);
        }
    }
}
