/*
 * Implements an outlined text editor with a floating placeholder label, built as a Grid whose
 * editor and lblPlaceholder children come from XAML through InitializeComponent. Focusing the
 * editor, or setting non-empty Text through the property setter, shrinks the label to size 11 and
 * animates it up 24 units over 150 ms. Losing focus with blank text animates it back to size 15 at
 * its starting spot. BorderColor and ErrorMsgVisible have no storage of their own and are computed
 * from ErrorMsg and focus, so the code raises their change notifications whenever those inputs
 * change.
 */
using System;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls.Xaml;

namespace Torrivan.CustomControls;
public partial class OutlinedEditorControl : Microsoft.Maui.Controls.Grid
{

    #region Property
    /// <summary>
    /// The change callback re-announces ErrorMsgVisible and BorderColor, because both are
    /// recomputed from this value on every read.
    /// </summary>
    public static readonly BindableProperty ErrorMsgProperty =
        BindableProperty.Create(
            propertyName: "ErrorMsg",
            returnType: typeof(string),
            declaringType: typeof(OutlinedEditorControl),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnErrorMsgPropertyChanged);

    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(
            propertyName: "Text",
            returnType: typeof(string),
            declaringType: typeof(OutlinedEditorControl),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.TwoWay);

    public static readonly BindableProperty PlaceholderProperty =
        BindableProperty.Create(
            propertyName: "Placeholder",
            returnType: typeof(string),
            declaringType: typeof(OutlinedEditorControl),
            defaultValue: default(string),
            defaultBindingMode: BindingMode.OneWay);

    public bool ShowPasswordIcon { get => showPasswordIcon; set { if (showPasswordIcon == value) return; showPasswordIcon = value; OnPropertyChanged(); } }
    bool showPasswordIcon = false;

    /// <summary>
    /// An equal value returns early, so BorderColor is re-announced only on a real focus change.
    /// </summary>
    public bool IsFocuse { get => isFocuse; set { if (isFocuse == value) return; isFocuse = value; OnPropertyChanged(); OnPropertyChanged(nameof(BorderColor)); } }

    public bool ErrorMsgVisible
    {
        get
        {
            // Any non-empty message counts, including whitespace such as " ".
            if (string.IsNullOrEmpty(ErrorMsg))
            {
                return false;
            }
            return true;
        }
    }

    public string ErrorMsg
    {
        get => (string)GetValue(ErrorMsgProperty);
        set { SetValue(ErrorMsgProperty, value); }
    }

    static void OnErrorMsgPropertyChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var control = (OutlinedEditorControl)bindable;
        control.OnPropertyChanged(nameof(control.ErrorMsgVisible));
        control.OnPropertyChanged(nameof(control.BorderColor));
    }

    public Color BorderColor
    {
        get
        {
            // An error takes priority over focus, so a focused editor with ErrorMsg "Required"
            // still shows red.
            if (!string.IsNullOrEmpty(ErrorMsg))
            {
                return Colors.Red;
            }
            if (isFocuse)
            {
                // Reads "Primary" from the first merged dictionary of the application resources;
                // First throws if there are no merged dictionaries.
                return (Color)Application.Current.Resources.MergedDictionaries.First()["Primary"];
            }

            return Colors.Gray;
        }
    }

    public string Text { get => (string)GetValue(TextProperty); set
        {
            SetValue(TextProperty, value);
            // A binding writes through SetValue directly and does not pass through this setter, so
            // the label moves only when this CLR setter is called.
            if (!string.IsNullOrEmpty(value))
            {
                lblPlaceholder.FontSize = 11;
                lblPlaceholder.TranslateTo(0, -24, 150, Easing.Linear);
                // A label with no text stays transparent, and one with text gets a white
                // background.
                if (string.IsNullOrEmpty(lblPlaceholder.Text))
                {
                    lblPlaceholder.BackgroundColor = Colors.Transparent;
                }
                else
                {
                    lblPlaceholder.BackgroundColor = Colors.White;
                }
            }
        }
    }

    public string Placeholder
    {
        get => (string)GetValue(PlaceholderProperty);
        set { SetValue(PlaceholderProperty, value); }
    }

    #endregion

    bool isFocuse = false;

    public OutlinedEditorControl()
	{
		InitializeComponent();
    }

    private void editor_Focused(object sender, FocusEventArgs e)
    {
        IsFocuse = true;
        lblPlaceholder.FontSize = 11;
        lblPlaceholder.TranslateTo(0, -24, 150, Easing.Linear);
        if (string.IsNullOrEmpty(lblPlaceholder.Text))
        {
            lblPlaceholder.BackgroundColor = Colors.Transparent;
        }
        else
        {
            lblPlaceholder.BackgroundColor = Colors.White;
        }
    }
    private void editor_Unfocused(object sender, FocusEventArgs e)
    {
        IsFocuse = false;
        // Uses IsNullOrWhiteSpace, so text of only spaces still drops the label back, while the
        // Text setter uses IsNullOrEmpty and raises the label for it.
        if (string.IsNullOrWhiteSpace(Text))
        {
            lblPlaceholder.FontSize = 15;
            lblPlaceholder.TranslateTo(0, 0, 150, Easing.Linear);
            if (string.IsNullOrEmpty(lblPlaceholder.Text))
            {
                lblPlaceholder.BackgroundColor = Colors.Transparent;
            }
            else
            {
                lblPlaceholder.BackgroundColor = Colors.White;
            }
        }
    }

    private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
    {
        // Focusing the editor raises its Focused event, which runs editor_Focused and raises the
        // label.
        editor.Focus();
    }
}
