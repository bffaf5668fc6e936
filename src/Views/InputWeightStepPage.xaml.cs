/*
 * Binds an injected view model, calls its Load each time the page appears, and awaits its Update
 * when the toolbar item is clicked.
 */
using Torrivan.ViewModels;

namespace Torrivan.Views;

public partial class InputWeightStepPage : ContentPage
{
    public InputWeightStepPage(InputWeightStepViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        (BindingContext as InputWeightStepViewModel).Load();
    }

    private async void ToolbarItem_Clicked(object sender, EventArgs e)
    {
        await (BindingContext as InputWeightStepViewModel).Update();
    }
}
