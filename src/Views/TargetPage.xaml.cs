/*
 * Binds the TargetViewModel passed to the constructor and awaits its Load each time the page
 * appears.
 */
using Torrivan.ViewModels;

namespace Torrivan.Views;

public partial class TargetPage : ContentPage
{
    public TargetPage(TargetViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await (BindingContext as TargetViewModel).Load();
    }
}
