/*
 * Wraps a picker in an outlined grid whose placeholder label floats above the field while the
 * picker has focus or a value is chosen. Focus events from the picker set IsFocuse, which also
 * raises a change for BorderColor, so a bound outline switches between the app's Primary color and
 * gray. Setting SelectedItem moves the placeholder, shows or hides the value label and drops
 * picker focus. A tap on the control hands focus to the picker.
 */
using Torrivan.Handlers;
using Microsoft.Maui.Graphics;

namespace Torrivan.CustomControls;
public partial class OutlinedPickerControl : Grid
{
    private bool isFocuse;

    public bool IsFocuse
    {
        set
        {
            // Returning early on an equal value keeps repeated focus events from raising change
            // notifications again.
            if (isFocuse == value) { return; }

            isFocuse = value;
            OnPropertyChanged();
            // BorderColor has no setter, so its change is announced here for bindings to read it
            // again.
            OnPropertyChanged(nameof(BorderColor));
        }
        get => isFocuse;
    }

    public Color BorderColor
    {
        get
        {
            if (isFocuse)
            {
                // Needs at least one merged dictionary holding a Color under the key Primary.
                return (Color)Application.Current.Resources.MergedDictionaries.First()["Primary"];
            }
            return Colors.Gray;
        }
    }
    public OutlinedPickerControl()
    {
        InitializeComponent();
    }

    public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(string), typeof(OutlinedPickerControl), defaultBindingMode: BindingMode.TwoWay);
    public string SelectedItem
    {
        get => (string)GetValue(SelectedItemProperty);
        set
        {
            SetValue(SelectedItemProperty, value);

            // With a value, the placeholder shrinks to 11 points and slides 24 units up over 150
            // ms; when empty, it returns to 15 points at rest.
            if (!string.IsNullOrEmpty(Placeholder))
            {
                if (string.IsNullOrEmpty(value))
                {
                    lblPlaceholder.FontSize = 15;
                    lblPlaceholder.TranslateTo(0, 0, 150, Easing.Linear);
                }
                else
                {
                    lblPlaceholder.FontSize = 11;
                    lblPlaceholder.TranslateTo(0, -24, 150, Easing.Linear);
                }
            }

            lblValue.Text = value;
            if (!string.IsNullOrEmpty(value)) { lblValue.IsVisible = true; }
            else { lblValue.IsVisible = false; }

            // SelectedItem is already stored above, so the unfocus handler leaves the placeholder
            // raised.
            if (picker.IsFocused) { picker.Unfocus(); }
        }

    }


    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList<string>), typeof(OutlinedPickerControl), defaultBindingMode: BindingMode.TwoWay);
    public IList<string> ItemsSource
    {
        get => (IList<string>)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(OutlinedEntryControl), defaultBindingMode: BindingMode.TwoWay);
    public string Placeholder
    {
        get => (string)GetValue(PlaceholderProperty);
        set => SetValue(PlaceholderProperty, value);
    }

    private void picker_Focused(object sender, FocusEventArgs e)
    {
        IsFocuse = true;

        if (!string.IsNullOrEmpty(Placeholder))
        {
            lblPlaceholder.FontSize = 11;
            lblPlaceholder.TranslateTo(0, -24, 150, Easing.Linear);
        }
    }

    private void picker_Unfocused(object sender, FocusEventArgs e)
    {
        IsFocuse = false;

        // A remaining value keeps the label raised, so only an empty control lowers it.
        if (!string.IsNullOrEmpty(Placeholder) && string.IsNullOrEmpty(SelectedItem))
        {
            lblPlaceholder.FontSize = 15;
            lblPlaceholder.TranslateTo(0, 0, 150, Easing.Linear);
        }
    }

    private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
    {
        picker.Focus();
    }
}
