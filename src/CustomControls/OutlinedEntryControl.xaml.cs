/*
 * Builds an outlined text entry on a Grid with a floating placeholder label, an outline color that
 * reflects error and focus state, and a password visibility toggle. Focusing the entry shrinks the
 * label to size 11 and slides it up 24 units over 150 ms. Losing focus with blank text moves it
 * back to size 15 at its resting position. Plain CLR properties raise change notifications for
 * themselves and for the computed properties that read them, so bindings to PasswordIcon,
 * BorderColor and ErrorMsgVisible refresh.
 */
using Torrivan.Handlers;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;
using System.Linq;


namespace Torrivan.CustomControls;

public partial class OutlinedEntryControl : Grid
{
    #region Public Properties
    /// <summary>
    /// ErrorMsg gets a change callback because ErrorMsgVisible and BorderColor are computed from it
    /// and nothing else would tell bindings to re-read them.
    /// </summary>
    public static readonly BindableProperty ErrorMsgProperty =
        BindableProperty.Create(nameof(ErrorMsg), typeof(string), typeof(OutlinedEntryControl),defaultBindingMode:BindingMode.TwoWay,propertyChanged: OnErrorMsgPropertyChanged);
    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text),typeof(string),typeof(OutlinedEntryControl),defaultBindingMode:BindingMode.TwoWay);
    public static readonly BindableProperty PlaceholderProperty =
       BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(OutlinedEntryControl),defaultBindingMode:BindingMode.OneWay);

    public string Placeholder
    {
        get => (string)GetValue(PlaceholderProperty);
        set => SetValue(PlaceholderProperty, value);
    }
    #endregion Public Properties


    #region Private Vars

    bool isPassword;
    bool showPasswordIcon;
    bool isFocuse;

    #endregion Private Vars

    #region Private Vars
    Keyboard keyboardType = Keyboard.Default;
    #endregion Private Vars

    #region Constructors
    public OutlinedEntryControl()
    {
        InitializeComponent();
    }
    #endregion Constructors

    #region Public Properties
    public bool IsPassword
    { 
        get { return isPassword; }
        set
        {
            if (isPassword != value)
            {
                isPassword = value;
                OnPropertyChanged();
                // PasswordIcon is computed from isPassword, so it must be announced along with the
                // flag itself.
                OnPropertyChanged(nameof(PasswordIcon));
            }
        }
    }
    public Keyboard KeyboardType
    {
        get => keyboardType;
        set
        {
            if (keyboardType != value)
            {
                keyboardType = value;
                OnPropertyChanged();
            }
        }
    }
    public bool ShowPasswordIcon
    {
        get
        {
            return showPasswordIcon;
        }
        set
        {
            if (showPasswordIcon != value)
            {
                showPasswordIcon = value;
                OnPropertyChanged();
            }
        }
    }
    #endregion Public Properties

    #region Public Properties
    public bool IsFocuse
    {
        get
        {
            return isFocuse;
        }
        set
        {
            if (isFocuse != value)
            {
                isFocuse = value;
                OnPropertyChanged();
                // Focus decides BorderColor when there is no error, so the color is re-announced
                // on each focus change.
                OnPropertyChanged(nameof(BorderColor));
            }
        }
    }
    public bool ErrorMsgVisible
    {
        get
        {
            if (string.IsNullOrEmpty(this.ErrorMsg))
                return false;
            else
                return true;
        }
    }
    public string ErrorMsg
    {
        get => (string)GetValue(ErrorMsgProperty);
        set => SetValue(ErrorMsgProperty, value);
    }
    private static void OnErrorMsgPropertyChanged(BindableObject bindable,
       object? oldValue, object? newValue)
    {
        var control = (OutlinedEntryControl)bindable;
        // The callback runs for binding updates as well as setter calls, so both paths refresh the
        // derived values.
        control.OnPropertyChanged(nameof(ErrorMsgVisible));
        control.OnPropertyChanged(nameof(BorderColor));
    }
    public Color BorderColor
    {

        get
        {
            // An error takes precedence over focus: a focused entry with ErrorMsg set to any
            // non-empty text is red rather than the primary color.
            if (!string.IsNullOrEmpty(ErrorMsg))
            {
                return Colors.Red;
            }
            else if (isFocuse)
            {
                // The focused color is read by the "Primary" key from the first merged dictionary
                // of the application resources.
                return (Color)Application.Current!.Resources.MergedDictionaries.First()!["Primary"];
            }
            else
                return Colors.Gray;
        }
    }

    public ImageSource PasswordIcon
    {
        get
        {
            // The string converts implicitly to a file image source, so a true IsPassword shows
            // "hide_password.png".
            if (IsPassword)
                return "hide_password.png";
            else
                return "show_password.png";
        }
    }
    public string Text
    {
        get => (string)GetValue(TextProperty);
        set
        {
            // Bindings set TextProperty directly, so the label lift below runs only when Text is
            // assigned through this property. Assigning empty text does not lower the label.
            SetValue(TextProperty, value);
            if (!string.IsNullOrEmpty(value))
            {
                lblPlaceholder.FontSize = 11;
                lblPlaceholder.TranslateTo(0, -24, 150, Easing.Linear);
            }
        }
    }

    #endregion Public Properties

    #region Events to be raised
    private void txtEntry_Focused(object sender, FocusEventArgs e)
    {
        IsFocuse = true;
        lblPlaceholder.FontSize = 11;
        lblPlaceholder.TranslateTo(0, -24, 150, Easing.Linear);
    }

    private void txtEntry_Unfocused(object sender, FocusEventArgs e)
    {
        IsFocuse = false;
        // Whitespace-only text counts as empty here, so the placeholder drops back over it.
        if (string.IsNullOrWhiteSpace(this.Text))
        {
            lblPlaceholder.FontSize = 15;
            lblPlaceholder.TranslateTo(0, 0, 150, Easing.Linear);
        }
    }
    private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
    {
        // Tapping the surrounding area forwards focus to the inner entry, which then raises the
        // label through txtEntry_Focused.
        txtEntry.Focus();
    }
    void OnPasswordIconTapped(object sender, TappedEventArgs args)
    {
        // Going through the property raises the notifications for IsPassword and PasswordIcon.
        IsPassword = !IsPassword;
    }
    #endregion
}
