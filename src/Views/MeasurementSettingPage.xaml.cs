/*
 * Binds the page to the view model passed to its constructor, reloads it each time the page
 * appears, and awaits its Update when the toolbar item is clicked.
 */
using Torrivan.ViewModels;

namespace Torrivan.Views;

public partial class MeasurementSettingPage : ContentPage
{
	public MeasurementSettingPage(MeasurementSettingViewModel vm)
	{
		InitializeComponent();

		BindingContext = vm;
	}

    protected override void OnAppearing()
    {
        base.OnAppearing();

		(BindingContext as MeasurementSettingViewModel).Load();
    }

    /// <summary>
    /// The handler is async void because the event delegate returns void.
    /// </summary>
    private async void ToolbarItem_Clicked(object sender, EventArgs e)
    {
		await (BindingContext as MeasurementSettingViewModel).Update();
    }
}
