/*
 * Binds the RecordViewModel passed to the constructor and calls its Load each time the page
 * appears.
 */
using Torrivan.ViewModels;

namespace Torrivan.Views;

public partial class RecordPage : ContentPage
{
    public RecordPage(RecordViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        (BindingContext as RecordViewModel).Load();
    }
}
