/*
 * Shows an injected InputCommentViewModel as its binding context; appearing adds nothing beyond
 * the base page behavior.
 */
using Torrivan.ViewModels;

namespace Torrivan.Views;

public partial class LicencePage : ContentPage
{
    public LicencePage(InputCommentViewModel vm)
	{
		InitializeComponent();
        this.BindingContext = vm;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
    }
}
