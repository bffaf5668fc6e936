/*
 * Binds the injected view model, has it load on every appearance of the page, and scrolls the
 * collection view so a newly selected category comes into view.
 */
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Core;
using Torrivan.Models.Ui;
using Torrivan.ViewModels;
using System.Linq;

namespace Torrivan.Views;

public partial class InitCardPage : ContentPage
{
    public InitCardPage(InitCardViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        await (BindingContext as InitCardViewModel).Load();
    }

    void OnCollectionViewSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // An empty selection or a non-category item gives null here.
        var newCategory = e.CurrentSelection.FirstOrDefault() as CardCategory;

        (sender as CollectionView).ScrollTo(newCategory, ScrollToPosition.MakeVisible);
    }
}
