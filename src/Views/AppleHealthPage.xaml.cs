/*
 * Shows a page bound to the InputCommentViewModel passed to its constructor.
 */
using Torrivan.ViewModels;

namespace Torrivan.Views;

public partial class AppleHealthPage : ContentPage
{
    public AppleHealthPage(InputCommentViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
