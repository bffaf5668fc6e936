/*
 * Shows a page whose binding context is the view model passed to its constructor.
 */
using Torrivan.ViewModels;


namespace Torrivan.Views;
public partial class PasswordSettingPage : ContentPage
{
    public PasswordSettingPage(PasswordSettingViewModel vm)
	{
		InitializeComponent();

		BindingContext = vm;
	}

    /// <summary>
    /// Calls Load each time the page appears, not only the first time.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
		(BindingContext as PasswordSettingViewModel).Load();
    }
}
