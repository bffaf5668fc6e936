/*
 * Page code-behind binding its UI to an injected InputCommentViewModel; on appearing it runs only
 * the base behavior.
 */
using Torrivan.ViewModels;

namespace Torrivan.Views;

public partial class GoogleFitPage : ContentPage
{
    public GoogleFitPage(InputCommentViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
    }

}
