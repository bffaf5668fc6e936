/*
 * Shows a page bound to the CardViewModel passed in, reloads that view model each time the page
 * appears, and scrolls the category list so a newly selected category is visible.
 */
namespace Torrivan.Views;

using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Torrivan.Models.Ui;
using Torrivan.ViewModels;
using System.Linq;

public partial class CardPage : ContentPage
{
	public CardPage(CardViewModel vm)
	{
		InitializeComponent();
		BindingContext = vm;
	}

	protected override async void OnAppearing()
	{
		base.OnAppearing();

		await (BindingContext as CardViewModel).Load();
	}

	void OnCollectionViewSelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		// Only the first selected item is used; when the selection is empty, newCategory is null.
		var newCategory = e.CurrentSelection.FirstOrDefault() as CardCategory;
		((CollectionView)sender).ScrollTo(newCategory, ScrollToPosition.MakeVisible);
	}
}
