/*
 * Page that takes an InputCommentViewModel through its constructor and binds its XAML to it.
 */
using Torrivan.ViewModels;

namespace Torrivan.Views;

public partial class CalomealPage : ContentPage
{

    public CalomealPage(InputCommentViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
    }
}
