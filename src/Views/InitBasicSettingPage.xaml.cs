/*
 * Page that uses the view model passed to its constructor as its binding context.
 */
using Torrivan.ViewModels;

namespace Torrivan.Views;

public partial class InitBasicSettingPage : ContentPage
{
	public InitBasicSettingPage(InitBasicSettingViewModel vm)
	{
		InitializeComponent();

        BindingContext = vm;
	}

    /// <summary>
    /// Load runs on every appearance, not only the first, so returning to this page loads again.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();

        (BindingContext as InitBasicSettingViewModel).Load();
    }
}
