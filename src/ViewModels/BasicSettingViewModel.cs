/*
 * Edits the signed-in user's basic profile (name, kana, sex, birth date, workplace, phone and
 * three email addresses with receive flags) and sends it to the API. Load copies the user's
 * PersonalInfo from the app shell into the bindable properties. Update validates them, builds a
 * settings request on top of the user's existing settings, posts it, then refetches the user and
 * calls Load again. The needValidate flag links the two: property setters only re-run validation
 * after Update has been called once, so fields filled by the first Load show no errors until a
 * save is attempted.
 */
using System.Globalization;
using Microsoft.Extensions.Logging;
using CommunityToolkit.Mvvm.ComponentModel;
using Torrivan.Services;
using Torrivan.Models.Api;
using Torrivan.Models.Ui;
using Torrivan.Utils;

namespace Torrivan.ViewModels
{
    public partial class BasicSettingViewModel : ObservableObject
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Holds the API service passed to the constructor; Update uses it for both the settings
        /// update and the user refetch.
        /// </summary>
        private IApiService _apiService;

        // 氏名
        private string name;
        [ObservableProperty]
        private string nameError;

        // 氏名(ﾌﾘｶﾞﾅ)
        private string kana;
        [ObservableProperty]
        private string kanaError;

        // 性別
        [ObservableProperty]
        private bool maleChecked;
        [ObservableProperty]
        private bool femaleChecked;

        // 生年月日
        [ObservableProperty]
        private DateTime birthDate = new(1970, 1, 1);
        /// <summary>
        /// Computed once when the view model is built, so it is December 31 of the year in which
        /// the object was created.
        /// </summary>
        public DateTime MaximumDate { get; private set; } = new(DateTime.Now.Year, 12, 31);

        // 職場名
        private string organization;
        [ObservableProperty]
        private string organizationError;

        // 電話番号
        private string tel;
        [ObservableProperty]
        private string telError;

        // メールアドレス1
        private string email1;
        [ObservableProperty]
        private string email1Error;

        // メールアドレス2
        private string email2;
        [ObservableProperty]
        private string email2Error;

        // メールアドレス3
        private string email3;
        [ObservableProperty]
        private string email3Error;

        // メール受信可能1
        [ObservableProperty]
        private bool receiveEmail1;

        // メール受信可能2
        [ObservableProperty]
        private bool receiveEmail2;

        // メール受信可能3
        [ObservableProperty]
        private bool receiveEmail3;

        [ObservableProperty]
        private bool receiveEmail1Enabled;

        // メール受信可能2
        [ObservableProperty]
        private bool receiveEmail2Enabled;

        // メール受信可能3
        [ObservableProperty]
        private bool receiveEmail3Enabled;

        [ObservableProperty]
        private bool isLoading;

        /// <summary>
        /// Hand-written instead of generated so the setter can re-run ValidateInput after each
        /// change; the same pattern repeats for Kana, Organization and Tel.
        /// </summary>
        public string Name
        {
            get => name;
            set
            {
                if (name == value)
                {
                    return;
                }

                name = value;
                OnPropertyChanged();

                // Before the first Update this is false, so values set by Load or by typing raise
                // change notification but leave the error texts untouched.
                if (!needValidate)
                {
                    return;
                }

                // Runs the whole validation, not just this field, so every error property is
                // refreshed on each edit once validation is on.
                ValidateInput();
            }
        }

        public string Kana
        {
            get => kana;
            set
            {
                if (kana == value)
                {
                    return;
                }

                kana = value;
                OnPropertyChanged();

                if (!needValidate)
                {
                    return;
                }

                ValidateInput();
            }
        }

        public string Organization
        {
            get => organization;
            set
            {
                if (organization == value)
                {
                    return;
                }

                organization = value;
                OnPropertyChanged();

                if (!needValidate)
                {
                    return;
                }

                ValidateInput();
            }
        }

        public string Tel
        {
            get => tel;
            set
            {
                if (tel == value)
                {
                    return;
                }

                tel = value;
                OnPropertyChanged();

                if (!needValidate)
                {
                    return;
                }

                ValidateInput();
            }
        }

        public string Email1
        {
            get => email1;
            set
            {
                // radioボタンを使えない状態を制御
                ReceiveEmail1Enabled = !string.IsNullOrEmpty(value);

                if (email1 == value)
                {
                    return;
                }

                // emailが空になったら受信可もクリアする
                if (string.IsNullOrEmpty(value))
                {
                    ReceiveEmail1 = false;
                }

                email1 = value;
                OnPropertyChanged();

                if (!needValidate)
                {
                    return;
                }

                ValidateInput();
            }
        }

        public string Email2
        {
            get => email2;
            set
            {
                // radioボタンを使えない状態を制御
                ReceiveEmail2Enabled = !string.IsNullOrEmpty(value);

                if (email2 == value)
                {
                    return;
                }

                // emailが空になったら受信可もクリアする
                if (string.IsNullOrEmpty(value))
                {
                    ReceiveEmail2 = false;
                }

                email2 = value;
                OnPropertyChanged();

                if (!needValidate)
                {
                    return;
                }

                ValidateInput();
            }
        }

        public string Email3
        {
            get => email3;
            set
            {
                // radioボタンを使えない状態を制御
                ReceiveEmail3Enabled = !string.IsNullOrEmpty(value);

                if (email3 == value)
                {
                    return;
                }

                // emailが空になったら受信可もクリアする
                if (string.IsNullOrEmpty(value))
                {
                    ReceiveEmail3 = false;
                }

                email3 = value;
                OnPropertyChanged();

                if (!needValidate)
                {
                    return;
                }

                ValidateInput();
            }
        }

        /// <summary>
        /// Uses _myAppShell when a subclass or caller has assigned it, otherwise the current Shell
        /// cast to AppShell.
        /// </summary>
        public AppShell MyAppShell => _myAppShell ?? Shell.Current as AppShell;
        protected AppShell _myAppShell;

        /// <summary>
        /// Starts false and is set to true only in Update; nothing shown sets it back.
        /// </summary>
        private bool needValidate;

        public BasicSettingViewModel(IApiService service, ILoggerFactory loggerFactory)
        {
            _apiService = service;
            // The logger category is the runtime type's full name, so a subclass logs under its
            // own name.
            _logger = loggerFactory.CreateLogger(GetType().FullName);
        }

        public void Load()
        {
            _logger.LogInformation("Page URI: " + MyAppShell.CurrentState.Location.OriginalString);
            var personal = MyAppShell.User.PersonalInfo;
            Name = personal.Name;
            Kana = personal.Kana;
            // Sex is stored as a code: "1" checks male, "2" checks female, any other value leaves
            // both options as they were.
            if (string.Equals(personal.Sex, "1"))
            {
                MaleChecked = true;
            }
            else if (string.Equals(personal.Sex, "2"))
            {
                FemaleChecked = true;
            }
            // An unparsable or missing birthday keeps the current BirthDate, which is 1970-01-01
            // on a new instance.
            var birthday = ParseUtil.TryParseDate(personal.Birthday);
            if (birthday.HasValue)
            {
                BirthDate = birthday.Value;
            }
            Organization = personal.Organization;
            Tel = personal.Tel;
            Email1 = personal.Email1;
            Email2 = personal.Email2;
            Email3 = personal.Email3;
            // Assigned after Email1..3 so the setters' clearing of receive flags for empty
            // addresses does not overwrite the stored values.
            ReceiveEmail1 = personal.ReceiveEmail1;
            ReceiveEmail2 = personal.ReceiveEmail2;
            ReceiveEmail3 = personal.ReceiveEmail3;
        }

        public async Task Update()
        {
            // From here on every property setter re-validates, including the assignments made by
            // Load after a successful save.
            needValidate = true;
            // ValidateInput fills the error texts shown next to the fields, so no alert is needed
            // here.
            if (!ValidateInput())
            {
                return;
            }

            // Requires that at least one address flagged as receivable is well formed; this is
            // checked only on save, not while typing.
            if (!ValidateEmailCombination())
            {
                Application.Current?.MainPage?.DisplayAlert(
                    "エラー",
                    "1 つ以上の受信可能なメールアドレスを指定してください",
                    "OK");
                return;
            }

            IsLoading = true;

            // The request starts as a copy of the whole stored settings so sections other than
            // KihonJouhou are sent back unchanged.
            UserSettingsResponse setting = MyAppShell.User.SettingsResponse;
            UserSettingsRequest request = new();
            request.CopySettings(setting);
            request.KihonJouhou.UserKanjiSimei = Name;
            request.KihonJouhou.UserKanaSimei = Kana;
            // "0" is sent when neither option is checked, matching the codes read in Load ("1"
            // male, "2" female).
            var sex = "0";
            if (MaleChecked)
            {
                sex = "1";
            }
            else if (FemaleChecked)
            {
                sex = "2";
            }
            request.KihonJouhou.UserSeibetu = sex;
            // Formatted with the invariant culture so the separators do not depend on device
            // settings, e.g. 1970-01-01 becomes "1970/01/01".
            request.KihonJouhou.UserSeinengappi = BirthDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
            // Null optional fields are sent as empty strings.
            request.KihonJouhou.SankasyaKinmusaki = Organization ?? "";
            request.KihonJouhou.Denwabangou = Tel ?? "";
            request.KihonJouhou.Mailaddr1 = Email1 ?? "";
            request.KihonJouhou.Mailaddr2 = Email2 ?? "";
            request.KihonJouhou.Mailaddr3 = Email3 ?? "";
            // Receive flags are sent as "1" or "0".
            request.KihonJouhou.MailaddrJusinflg1 = ReceiveEmail1 ? "1" : "0";
            request.KihonJouhou.MailaddrJusinflg2 = ReceiveEmail2 ? "1" : "0";
            request.KihonJouhou.MailaddrJusinflg3 = ReceiveEmail3 ? "1" : "0";

            ApiResult<object> result = await _apiService.UpdateUserSettings(request);

            // IsLoading is cleared on this error path before returning, so the busy state does not
            // stay on after a failed update.
            if (result.Error != null)
            {
                IsLoading = false;
                Application.Current?.MainPage?.DisplayAlert(
                    "エラー",
                    result.Error.ErrMsg,
                    "OK");
                return;
            }

            // The user is refetched rather than patched locally, so the shell and the page show
            // what the server stored.
            ApiResult<User> result2 = await _apiService.GetUser();

            IsLoading = false;

            if (result2.Error != null)
            {
                Application.Current?.MainPage?.DisplayAlert(
                    "エラー",
                    result2.Error.ErrMsg,
                    "OK");
                return;
            }

            MyAppShell.User = result2.Data;
            // Reloads the page from the fresh user; since needValidate is now true, each
            // assignment re-runs validation.
            Load();
            Application.Current?.MainPage?.DisplayAlert(
                "完了",
                "更新しました。",
                "OK");
        }

        /// <summary>
        /// Checks the addresses in order 1, 2, 3 and stops at the first one whose receive flag is
        /// on and whose address is valid. Example: ReceiveEmail1 false, ReceiveEmail2 true with a
        /// valid Email2 returns true at the second check.
        /// </summary>
        private bool ValidateEmailCombination()
        {
            if (ReceiveEmail1 && ParseUtil.ValidEmail(Email1))
            {
                return true;
            }

            if (ReceiveEmail2 && ParseUtil.ValidEmail(Email2))
            {
                return true;
            }

            if (ReceiveEmail3 && ParseUtil.ValidEmail(Email3))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Every check runs even after one fails, so all error texts are updated in one pass; the
        /// result is true only when none failed.
        /// </summary>
        private bool ValidateInput()
        {
            var valid = true;

            // nameError の制御
            if (string.IsNullOrEmpty(Name) || Name.Length > 20)
            {
                NameError = "20文字以内で入力して下さい";
                valid = false;
            }
            else
            {
                NameError = null;
            }

            // kanaError の制御
            if (string.IsNullOrEmpty(Kana) || Kana.Length > 20)
            {
                KanaError = "20文字以内で入力して下さい";
                valid = false;
            }
            else
            {
                KanaError = null;
            }

            // organizationError の制御
            if (Organization != null && Organization.Length > 50)
            {
                OrganizationError = "50文字以内で入力して下さい";
                valid = false;
            }
            else
            {
                OrganizationError = null;
            }

            // telError の制御
            if (string.IsNullOrEmpty(Tel) || ParseUtil.ValidTel(Tel))
            {
                TelError = null;
            }
            else
            {
                TelError = "入力形式が不正です";
                valid = false;
            }

            // メールアドレスのテスト
            if (!ValidateEmail())
            {
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Each address is optional and checked separately; a non-empty address that fails
        /// ParseUtil.ValidEmail sets its own error text and makes the result false.
        /// </summary>
        private bool ValidateEmail()
        {
            var valid = true;

            // email1Error の制御
            if (string.IsNullOrEmpty(Email1) || ParseUtil.ValidEmail(Email1))
            {
                Email1Error = null;
            }
            else
            {
                Email1Error = "入力形式が不正です";
                valid = false;
            }

            // email2Error の制御
            if (string.IsNullOrEmpty(Email2) || ParseUtil.ValidEmail(Email2))
            {
                Email2Error = null;
            }
            else
            {
                Email2Error = "入力形式が不正です";
                valid = false;
            }

            // email3Error の制御
            if (string.IsNullOrEmpty(Email3) || ParseUtil.ValidEmail(Email3))
            {
                Email3Error = null;
            }
            else
            {
                Email3Error = "入力形式が不正です";
                valid = false;
            }

            return valid;
        }
    }
}
