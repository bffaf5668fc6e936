/*
 * Binds the injected view model and reloads it each time the page appears.
 */
using Torrivan.ViewModels;

namespace Torrivan.Views;

public partial class InitRewardSettingPage : ContentPage
{
	public InitRewardSettingPage(InitRewardSettingViewModel vm)
	{
		InitializeComponent();
		BindingContext = vm;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Skips loading when BindingContext holds another type.
        if (BindingContext is InitRewardSettingViewModel vm)
        {
            vm.Load();
        }
    }
}
