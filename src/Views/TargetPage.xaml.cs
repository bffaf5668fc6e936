using Torrivan.ViewModels;

namespace Torrivan.Views;

public partial class TargetPage : ContentPage
{
    public TargetPage(TargetViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
