/*
 * Binds the InputCalorieViewModel passed to the constructor, awaits its Load every time the page
 * appears, and awaits its Update when the toolbar item is tapped.
 */
using Torrivan.ViewModels;

namespace Torrivan.Views;

public partial class InputCalorieCardPage : ContentPage
{
    public InputCalorieCardPage(InputCalorieViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await (BindingContext as InputCalorieViewModel).Load();
    }

    private async void ToolbarItem_Clicked(object sender, EventArgs e)
    {
        await (BindingContext as InputCalorieViewModel).Update();
    }
}
