/*
 * Binds an injected view model to this XAML page and reloads its data on each appearance.
 */
using Torrivan.ViewModels;

namespace Torrivan.Views;

public partial class InitMeasurementSettingPage : ContentPage
{
	public InitMeasurementSettingPage(InitMeasurementSettingViewModel vm)
	{
		InitializeComponent();

		BindingContext = vm;
	}

    /// <summary>
    /// Load runs on every appearance, including returns from other pages, not only once.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();

		(BindingContext as InitMeasurementSettingViewModel)!.Load();
    }
}
