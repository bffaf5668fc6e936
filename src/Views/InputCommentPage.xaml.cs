/*
 * Page code-behind that takes its view model through the constructor and saves through it when the
 * toolbar item is clicked.
 */
using Torrivan.ViewModels;
using Microsoft.Extensions.Configuration;
using Microsoft.Maui.Controls.PlatformConfiguration;

namespace Torrivan.Views;

public partial class InputCommentPage : ContentPage
{
	public InputCommentPage(InputCommentViewModel vm)
	{
        InitializeComponent();

        BindingContext = vm;
    }
    /// <summary>
    /// Runs on each appearance, not only the first, so Load refreshes the data every time.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();

        (BindingContext as InputCommentViewModel).Load();
    }


    private async void ToolbarItem_Clicked(object sender, EventArgs e)
    {
        await (BindingContext as InputCommentViewModel).Update();

    }
}
