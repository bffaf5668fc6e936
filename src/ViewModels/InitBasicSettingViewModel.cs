/*
 * Backs a setup form for the user's personal details. Load copies values from the shell's
 * User.PersonalInfo into bindable properties, and the Next command validates them, writes them
 * back and moves to the next page. Validation is lazy: setters rerun ValidateInput only after Next
 * has set needValidate, so errors appear once the user tries to continue and then refresh on every
 * edit. Each email address also enables its receive checkbox, and emptying the address clears that
 * checkbox. Error properties hold a message string, or null when the field is valid.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Torrivan.Models.Ui;
using Torrivan.Utils;
using Microsoft.Extensions.Logging;

namespace Torrivan.ViewModels;

public partial class InitBasicSettingViewModel : ObservableObject
{
    /// <summary>
    /// Logger category is the runtime type's full name, so a derived class logs under its own name.
    /// </summary>
    private readonly ILogger _logger;

    [ObservableProperty]
    private DateTime birthDate = new DateTime(1970, 1, 1);

    /// <summary>
    /// Fields without [ObservableProperty] have hand-written properties below so that their setters
    /// can rerun validation.
    /// </summary>
    private string name;

    [ObservableProperty]
    private string nameError;

    private string kana;

    [ObservableProperty]
    private string kanaError;

    [ObservableProperty] 
    private bool maleChecked;

    [ObservableProperty]
    private bool femaleChecked;

    private string organization;

    [ObservableProperty]
    private string organizationError;

    private string tel;

    [ObservableProperty]
    private string telError;

    private string email1;

    [ObservableProperty]
    private string email1Error;

    private string email2;

    [ObservableProperty]
    private string email2Error;

    private string email3;

    [ObservableProperty]
    private string email3Error;

    [ObservableProperty]
    private bool receiveEmail1;

    [ObservableProperty]
    private bool receiveEmail2;

    [ObservableProperty]
    private bool receiveEmail3;

    [ObservableProperty]
    private bool receiveEmail1Enabled;

    [ObservableProperty]
    private bool receiveEmail2Enabled;

    [ObservableProperty]
    private bool receiveEmail3Enabled;

    /// <summary>
    /// Set only by Next, and nothing here sets it back to false.
    /// </summary>
    private bool needValidate;

    /// <summary>
    /// When left null, MyAppShell falls back to Shell.Current.
    /// </summary>
    protected AppShell _myAppShell;

    public InitBasicSettingViewModel(ILoggerFactory loggerFactory)
    {
        _logger = loggerFactory.CreateLogger(GetType().FullName);
    }

    public string Name
    {
        get => name; set
        {
            // Returning on an unchanged value skips both the change notification and a needless
            // validation pass.
            if (name == value)
                return;
            name = value;
            OnPropertyChanged();
            if (needValidate)
                ValidateInput();
        }
    }

    public string Kana
    {
        get => kana; set
        {
            if (kana == value)
                return;
            kana = value;
            OnPropertyChanged();
            if (needValidate)
                ValidateInput();
        }
    }

    /// <summary>
    /// December 31 of the current local year, taken when the view model is created.
    /// </summary>
    public DateTime MaximumDate { get; private set; } = new DateTime(DateTime.Now.Year, 12, 31);

    public string Organization
    {
        get => organization; set
        {
            if (organization == value)
                return;
            organization = value;
            OnPropertyChanged();
            if (needValidate)
                ValidateInput();
        }
    }

    public string Tel
    {
        get => tel; set
        {
            if (tel == value)
                return;
            tel = value;
            OnPropertyChanged();
            if (needValidate)
                ValidateInput();
        }
    }

    public string Email1
    {
        get => email1;
        set
        {
            // Runs before the equality check, so the flag is refreshed even for an unchanged
            // value: setting a still-null Email1 to null still sets ReceiveEmail1Enabled to false.
            ReceiveEmail1Enabled = !string.IsNullOrEmpty(value);
            if (email1 == value)
                return;
            // Unchecks receiving for an emptied address, so Next cannot count it.
            if (string.IsNullOrEmpty(value))
                ReceiveEmail1 = false;
            email1 = value;
            OnPropertyChanged();
            if (needValidate)
                ValidateInput();
        }
    }

    public string Email2
    {
        get => email2; 
        set
        {
            ReceiveEmail2Enabled = !string.IsNullOrEmpty(value);
            if (email2 == value)
                return;
            if (string.IsNullOrEmpty(value))
                ReceiveEmail2 = false;
            email2 = value;
            OnPropertyChanged();
            if (needValidate)
                ValidateInput();
        }
    }

    public string Email3
    {
        get => email3; 
        set
        {
            ReceiveEmail3Enabled = !string.IsNullOrEmpty(value);
            if (email3 == value)
                return;
            if (string.IsNullOrEmpty(value))
                ReceiveEmail3 = false;
            email3 = value;
            OnPropertyChanged();
            if (needValidate)
                ValidateInput();
        }
    }
    public AppShell MyAppShell => _myAppShell ?? (Shell.Current as AppShell);

    public void Load()
    {
        // Logs the shell's current route location.
        _logger.LogInformation("Page URI: " + MyAppShell.CurrentState.Location.OriginalString);
        var personal = MyAppShell.User.PersonalInfo;
        Name = personal.Name;
        Kana = personal.Kana;
        // Only "1" and "2" check a box; any other code leaves both boxes as they were.
        if (string.Equals(personal.Sex, "1"))
        {
            MaleChecked = true;
        }
        else if (string.Equals(personal.Sex, "2"))
        {
            FemaleChecked = true;
        }

        // A null result keeps the current BirthDate.
        var birthday = ParseUtil.TryParseDate(personal.Birthday);
        if (birthday != null)
            BirthDate = birthday.Value;
        Organization = personal.Organization;
        Tel = personal.Tel;
        Email1 = personal.Email1;
        Email2 = personal.Email2;
        Email3 = personal.Email3;
        // Receive flags are assigned after the addresses, so the stored flags replace the reset
        // that an empty address triggers in its setter.
        ReceiveEmail1 = personal.ReceiveEmail1;
        ReceiveEmail2 = personal.ReceiveEmail2;
        ReceiveEmail3 = personal.ReceiveEmail3;
    }

    [RelayCommand]
    private async Task Next()
    {
        // Set before validating so that every later edit rechecks the form live.
        needValidate = true;

        // Error properties are already updated at this point, and returning keeps the user on the
        // page.
        if (!ValidateInput())
            return;

        // At least one address must be both checked and valid: with a valid but unchecked Email1
        // and empty Email2 and Email3, the alert is shown.
        if ((ReceiveEmail1 && ParseUtil.ValidEmail(Email1))
              || (ReceiveEmail2 && ParseUtil.ValidEmail(Email2))
              || (ReceiveEmail3 && ParseUtil.ValidEmail(Email3)))
        {
        }
        else
        {
            // The alert is not awaited; the method returns at once.
            Application.Current.MainPage?.DisplayAlert("エラー", "1 つ以上の受信可能なメールアドレスを指定してください", "OK");
            return;
        }

        var personalInfo = MyAppShell.User.PersonalInfo;
        personalInfo.Name = Name;
        personalInfo.Kana = Kana;
        // "0" when neither box is checked; MaleChecked wins if both are set.
        string? sex = "0";
        if (MaleChecked)
            sex = "1";
        else if (FemaleChecked)
            sex = "2";

        personalInfo.Sex = sex;
        // Invariant culture keeps "/" as the separator whatever the device's culture.
        personalInfo.Birthday = BirthDate.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
        // Null fields are stored as empty strings.
        personalInfo.Organization = Organization ?? "";
        personalInfo.Tel = Tel ?? "";
        personalInfo.Email1 = Email1 ?? "";
        personalInfo.Email2 = Email2 ?? "";
        personalInfo.Email3 = Email3 ?? "";
        personalInfo.ReceiveEmail1 = ReceiveEmail1;
        personalInfo.ReceiveEmail2 = ReceiveEmail2;
        personalInfo.ReceiveEmail3 = ReceiveEmail3;
        await MyAppShell.GoToAsync("InitMeasurementSettingPage", false);
    }

    [RelayCommand]
    private async Task Back()
    {
        // ".." pops back to the previous page and passes popFromInitBasicSettingFlag=true as a
        // query parameter; false turns off the animation.
        await MyAppShell.GoToAsync("..?popFromInitBasicSettingFlag=true", false);
    }

    /// <summary>
    /// Runs every check without stopping at the first failure, so all error properties refresh
    /// together. Name and Kana need 1 to 20 characters (a 21-character name fails). Organization
    /// and Tel may be empty.
    /// </summary>
    private bool ValidateInput()
    {
        bool success = true;
        // Length counts UTF-16 code units, not visible characters.
        if (string.IsNullOrEmpty(Name) || Name.Length > 20)
        {
            NameError = "20文字以内で入力して下さい";
            success = false;
        }
        else
        {
            NameError = null;
        }

        if (string.IsNullOrEmpty(Kana) || Kana.Length > 20)
        {
            KanaError = "20文字以内で入力して下さい";
            success = false;
        }
        else
        {
            KanaError = null;
        }

        // Null or empty passes; only more than 50 characters fails.
        if (Organization != null && Organization.Length > 50)
        {
            OrganizationError = "50文字以内で入力して下さい";
            success = false;
        }
        else
        {
            OrganizationError = null;
        }

        // An empty number passes; only a non-empty value goes to ParseUtil.ValidTel.
        if (!string.IsNullOrEmpty(Tel) && !ParseUtil.ValidTel(Tel))
        {
            TelError = "入力形式が不正です";
            success = false;
        }
        else
        {
            TelError = null;
        }

        if (!ValidateEmail())
        {
            success = false;
        }
        return success;
    }

    /// <summary>
    /// Each address is optional, but a non-empty one must pass ParseUtil.ValidEmail. All three are
    /// checked every time so each error is set or cleared.
    /// </summary>
    private bool ValidateEmail()
    {
        bool success = true;
        if (!string.IsNullOrEmpty(Email1) && !ParseUtil.ValidEmail(Email1))
        {
            Email1Error = "入力形式が不正です";
            success = false;
        }
        else
        {
            Email1Error = null;
        }

        if (!string.IsNullOrEmpty(Email2) && !ParseUtil.ValidEmail(Email2))
        {
            Email2Error = "入力形式が不正です";
            success = false;
        }
        else
        {
            Email2Error = null;
        }

        if (!string.IsNullOrEmpty(Email3) && !ParseUtil.ValidEmail(Email3))
        {
            Email3Error = "入力形式が不正です";
            success = false;
        }
        else
        {
            Email3Error = null;
        }

        return success;
    }
}
