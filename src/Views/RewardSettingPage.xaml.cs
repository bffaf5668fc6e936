using Torrivan.ViewModels;

namespace Torrivan.Views;

public partial class RewardSettingPage : ContentPage
{
    public RewardSettingPage(RewardSettingViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
