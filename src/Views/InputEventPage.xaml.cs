/*
 * Page code-behind that binds to an injected event view model, awaits its Load each time the page
 * appears, and awaits its Update when the toolbar item is clicked.
 */
using Torrivan.Models;
using Torrivan.ViewModels;
using Microsoft.Extensions.Configuration;
using Microsoft.Maui.Controls.PlatformConfiguration;
using XCalendar.Core;

namespace Torrivan.Views;

public partial class InputEventPage : ContentPage
{
	public InputEventPage(InputEventViewModel vm)
	{
        InitializeComponent();

        BindingContext = vm;
    }
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // OnAppearing returns at this await, so the page can show before loading finishes.
        await (BindingContext as InputEventViewModel).Load();

    }

    private async void ToolbarItem_Clicked(object sender, EventArgs e)
    {
        await (BindingContext as InputEventViewModel).Update();
    }
}
