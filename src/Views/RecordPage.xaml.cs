using Torrivan.ViewModels;

namespace Torrivan.Views;

public partial class RecordPage : ContentPage
{
    public RecordPage(RecordViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
