/*
 * Binds the page to the view model it is given and asks that view model to load each time the page
 * appears.
 */
namespace Torrivan.Views;

using Microsoft.Maui.Layouts;
using Torrivan.ViewModels;

public partial class EffortSharePage : ContentPage
{
    public EffortSharePage(EffortShareViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    /// <summary>
    /// This runs on every appearance, so returning to the page loads it again.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        (BindingContext as EffortShareViewModel).Load();
    }
}
