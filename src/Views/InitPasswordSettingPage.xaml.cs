/*
 * MAUI page for first-time password setup that binds to its injected view model and has it load
 * whenever the page appears.
 */
using Microsoft.Maui.Controls;
using Torrivan.ViewModels;

namespace Torrivan.Views;

// ------<初回パスワード設定画面>------
public partial class InitPasswordSettingPage : ContentPage
{
	public InitPasswordSettingPage(InitPasswordSettingViewModel vm)
	{
		InitializeComponent();
		BindingContext = vm;
	}

    /// <summary>
    /// Load runs on every appearance, not just once, and needs BindingContext to still hold the
    /// injected view model.
    /// </summary>
    protected override void OnAppearing()
    {
		base.OnAppearing();

		(BindingContext as InitPasswordSettingViewModel).Load();
    }
}
