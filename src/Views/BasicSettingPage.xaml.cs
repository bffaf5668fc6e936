using Torrivan.ViewModels;

namespace Torrivan.Views;

public partial class BasicSettingPage : ContentPage
{
    public BasicSettingPage(BasicSettingViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
