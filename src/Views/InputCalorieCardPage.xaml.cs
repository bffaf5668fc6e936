using Torrivan.ViewModels;

namespace Torrivan.Views;

public partial class InputCalorieCardPage : ContentPage
{
    public InputCalorieCardPage(InputCalorieViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
