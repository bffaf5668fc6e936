/*
 * Binds the BasicSettingViewModel passed to the constructor, calls its Load each time the page
 * appears, and awaits its Update when the toolbar item is tapped.
 */
using Torrivan.ViewModels;

namespace Torrivan.Views;

public partial class BasicSettingPage : ContentPage
{
    public BasicSettingPage(BasicSettingViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        (BindingContext as BasicSettingViewModel).Load();
    }

    private async void ToolbarItem_Clicked(object sender, EventArgs e)
    {
        await (BindingContext as BasicSettingViewModel).Update();
    }
}
