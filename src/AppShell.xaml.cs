/*
 * Shell code-behind that registers navigation routes for the input and initial-setup pages at
 * construction and binds itself as its own binding context, so XAML can reach its commands and
 * User. SettingMenuItem hides every feature flyout item, then re-shows only those listed for the
 * given user ID in the embedded appsettings.json. The generated EmailInquiry and Logout commands
 * open a prefilled support mail, or clear stored credentials and return to the login route.
 */
using CommunityToolkit.Mvvm.Input;
using Torrivan.Models.Ui;
using Torrivan.Utils;
using Torrivan.Views;
using Microsoft.Extensions.Configuration;

namespace Torrivan
{
    public partial class AppShell : Shell
    {
        private User _user;
        public User User
        {
            get { return _user; }
            set { _user = value; }
        }
        /// <summary>
        /// Keys are page type names, so navigating with nameof(SomePage) resolves; Add throws on a
        /// duplicate key, so each page can be listed only once.
        /// </summary>
        public Dictionary<string, Type> Routes { get; private set; } = new();
        private List<string> featureList = new List<string>{
            "feat00",  "feat01", "feat02", "feat03", "feat04"};

        public AppShell()
        {
            InitializeComponent();
            RegisterRoutes();
            // Set after the components and routes exist, so XAML bindings to the commands and User
            // target this shell.
            BindingContext = this;
        }

        private void RegisterRoutes()
        {
            Routes.Add(nameof(InputWeightStepPage), typeof(InputWeightStepPage));
            Routes.Add(nameof(InputCalorieCardPage), typeof(InputCalorieCardPage));
            Routes.Add(nameof(InputEventPage), typeof(InputEventPage));
            Routes.Add(nameof(InputCommentPage), typeof(InputCommentPage));
            Routes.Add(nameof(ForgetUserIdPasswordPage), typeof(ForgetUserIdPasswordPage));
            Routes.Add(nameof(InitPasswordSettingPage), typeof(InitPasswordSettingPage));
            Routes.Add(nameof(InitBasicSettingPage), typeof(InitBasicSettingPage));
            Routes.Add(nameof(InitMeasurementSettingPage), typeof(InitMeasurementSettingPage));
            Routes.Add(nameof(InitCardPage), typeof(InitCardPage));
            Routes.Add(nameof(InitRewardSettingPage), typeof(InitRewardSettingPage));

            foreach (var item in Routes)
            {
                Routing.RegisterRoute(item.Key, item.Value);
            }
        }

        [RelayCommand]
        private async Task EmailInquiry()
        {
            // User is read without a null check, so it must be set before this command runs.
            var userId = User.Id;
            var name = User.PersonalInfo.Name;
            // The user ID and name are appended to the mail body so the account can be identified.
            var append = $"\n\nサポート精度向上のため以下の情報を削除せずに、お問い合わせくださいますようお願いします。\nユーザーID: {userId}\nお名前: {name}";
            var inquiryReceiver = "support@inquiry.example";
            // Only the subject differs; every non-Android platform gets the iPhone subject.
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                var subject = "お問合せ(Androidアプリ)";
                await Launcher.TryOpenAsync($"mailto:{inquiryReceiver}?subject={subject}&body={append}");
            }
            else
            {
                var subject = "お問合せ(iPhoneアプリ)";
                await Launcher.TryOpenAsync($"mailto:{inquiryReceiver}?subject={subject}&body={append}");
            }
        }

        [RelayCommand]
        private async Task Logout()
        {
            PreferencesUtil.RemoveCredential();
            // The absolute "//" route replaces the navigation stack with LoginPage, without
            // animation, once the stored credentials are gone.
            await Shell.Current.GoToAsync("//LoginPage", false);
        }

        public void SettingMenuItem(string userId)
        {
            // Hiding everything first means a user ID missing from the config sees none of these
            // items.
            foreach (var feature in featureList)
            {
                var flyoutItem = this.FindByName<FlyoutItem>(feature);
                if (flyoutItem != null)
                {
                    flyoutItem.FlyoutItemIsVisible = false;
                }
            }

            using (var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("Torrivan.Resources.appsettings.json"))
            {
                if (stream != null)
                {
                    var config = new ConfigurationBuilder().AddJsonStream(stream).Build();
                    // GetRequiredSection throws if FlyoutItemVisible is absent; the section maps
                    // user IDs to arrays of item names, so {"u1": ["feat02"]} shows only feat02
                    // for user u1.
                    var list = config.GetRequiredSection("FlyoutItemVisible").Get<IDictionary<string, string[]>>();
                    if (list != null && list.ContainsKey(userId))
                    {
                        var arr = list[userId];
                        if (arr != null)
                        {
                            foreach (var feature in list[userId])
                            {
                                // Names with no matching item in the shell are skipped.
                                var flyoutItem = this.FindByName<FlyoutItem>(feature);
                                if (flyoutItem != null)
                                {
                                    flyoutItem.FlyoutItemIsVisible = true;
                                }
                            }
                        }
                    }
                }
            }

        }
    }
}
