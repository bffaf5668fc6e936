/*
 * Binds the LoginViewModel passed to the constructor and awaits its Init each time the page
 * appears.
 */
using Torrivan.ViewModels;

namespace Torrivan.Views;

public partial class LoginPage : ContentPage
{
    public LoginPage(LoginViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await (BindingContext as LoginViewModel).Init();
    }
}
