/*
 * Fetches the card catalog from the API, restores quantities the shell's user already chose, and
 * exposes the cards grouped by category for binding. Load fills allCards and CardCategories, then
 * selects the first category, whose setter copies that category's cards into Cards. Each quantity
 * change re-sums all cards against MinCardCount, which is derived from the user's weight goal and
 * diet duration, and toggles ShowGrayoutButton. Next honours that flag, writes cards with a
 * nonzero quantity back into the user's own list, and navigates on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Torrivan.Models.Api;
using Torrivan.Models.Ui;
using Torrivan.Services;
using Torrivan.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;

namespace Torrivan.ViewModels;

public partial class InitCardViewModel : ObservableObject
{
    private readonly ILogger _logger;

    public ObservableCollection<CardCategory> CardCategories { get; set; } = new();
    public ObservableCollection<Card> Cards { get; set; } = new();

    private IApiService _apiService;

    [ObservableProperty]
    private bool isLoading;

    [ObservableProperty]
    private bool retryVisible;

    private CardCategory _selected;
    /// <summary>
    /// Rebuilds Cards from allCards on every assignment, so it shows cards only after Load has
    /// filled allCards. The value must not be null because its Id is read, and the setter raises no
    /// change notification itself.
    /// </summary>
    public CardCategory SelectedCategory
    {
        get => _selected;

        set
        {
            _selected = value;
            Cards.Clear();
            foreach (Card card in allCards)
            {
                if (card.CategoryId == value.Id)
                {
                    Cards.Add(card);
                }
            }
        }
    }

    private List<Card> allCards = new(); // 全ケアカード
    private List<Card> userCards = new(); // ユーザが設定したケアカード

    [ObservableProperty]
    private int minCardCount = 1; // 必要なケア数

    [ObservableProperty]
    private bool showGrayoutButton = true; // 必要な枚数を満たした時にtrue

    public InitCardViewModel(IApiService service, ILoggerFactory loggerFactory)
    {
        _apiService = service;
        _logger = loggerFactory.CreateLogger(GetType().FullName!);
    }

    protected AppShell _myAppShell;

    /// <summary>
    /// Prefers _myAppShell when set, otherwise the current Shell if it is an AppShell, and returns
    /// null in any other case.
    /// </summary>
    public AppShell MyAppShell
    {
        get
        {
            if (_myAppShell is not null)
            {
                return _myAppShell;
            }
            else if (Shell.Current is AppShell mainPageAppshell)
            {
                return mainPageAppshell;
            }
            return null!;
        }
    }

    // 毎回呼ばれるかも
    public async Task Load()
    {
        _logger.LogInformation("Page URI: " + MyAppShell.CurrentState.Location.OriginalString);

        User user = MyAppShell.User;
        // userCards is the same list object as the user's Cards, so the clear in Next also empties
        // it.
        userCards = user.Cards!;

        MeasurementInfo measurementInfo = user.MeasurementInfo!;
        // Runs before the API call, so the minimum is set even when the fetch fails.
        CalculateMinCardCount(measurementInfo);

        IsLoading = true;
        ApiResult<CardsResponse> result = await _apiService.GetCards();
        IsLoading = false;

        if (result.Error != null)
        {
            RetryVisible = true;
            Microsoft.Maui.Controls.Application.Current?.MainPage?.DisplayAlert("エラー", result.Error.ErrMsg, "OK");
        }
        else
        {
            CardCategories.Clear();
            allCards = result.Data!.Cards.Select(i => new Card()
            {
                Id = i.CardId,
                Name = i.CardMei,
                IconUrl = i.CardIconfile,
                CategoryId = i.CardCategoryKbn,
                Time = i.Card100KcalJikanOtoko,
                Calorie = i.CardSoryo,
                Size = i.CardBunryo,
                Division = i.CardZogenSyoki,
            }).ToList();

            // Subscribing before restoring saved quantities lets those assignments reach
            // QuantityChanged, if Card raises the event for them, so the button state matches the
            // restored selection.
            foreach (Card card in allCards)
            {
                card.PropertyChanged += QuantityChanged;

                Card? userCard = userCards.Find(i => i.Id == card.Id);
                if (userCard != null)
                {
                    card.Quantity = userCard.Quantity;
                }
            }

            foreach (CardCategoryData category in result.Data!.CardCategories)
            {
                // Only categories that contain at least one card are listed.
                if (allCards.FindIndex(i => i.CategoryId == category.CardCategoryKbn) != -1)
                {
                    CardCategory cardCategory = new();
                    cardCategory.Id = category.CardCategoryKbn;
                    cardCategory.Name = category.CardCategoryMei;
                    CardCategories.Add(cardCategory);
                }
            }

            // Needs at least one listed category, because indexing zero on an empty collection
            // throws.
            SelectedCategory = CardCategories[0];
            OnPropertyChanged(nameof(SelectedCategory)); // force refresh
        }
    }

    private void CalculateMinCardCount(MeasurementInfo measurementInfo)
    {
        int? durationDiet = ParseUtil.TryParseInt(measurementInfo.DurationDiet);
        double? weightGoal = ParseUtil.TryParseDouble(measurementInfo.WeightGoal);
        double? weightStart = ParseUtil.TryParseDouble(measurementInfo.WeightStart);

        if (durationDiet != null && weightGoal != null && weightStart != null)
        {
            const double ONE_KG_KCAL = 7000;

            double? decKg = weightStart - weightGoal; // 減らしたいkg->weightStart - weightGoal
            double? decKcal = decKg * ONE_KG_KCAL; // 減らしたいkcal
            double? decKcalPerDay = decKcal / durationDiet; // 一日当たりに減らしたいkcal

            // Example: a start of 70, a goal of 67 and a duration of 30 give 3 kg times 7000,
            // which is 21000 kcal, or 700 kcal per day, so 7 cards. A goal at or above the start
            // weight falls back to 1. If any of the three values fails to parse, MinCardCount
            // keeps its previous value.
            double min = Math.Max(Math.Floor(decKcalPerDay.Value / 100), 1);

            MinCardCount = Convert.ToInt32(min);
        }
    }

    private void QuantityChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(Card.Quantity))
        {
            return;
        }

        int totalQuantity = 0;
        // Sums across all cards, not only those shown in the selected category.
        foreach (var card in allCards)
        {
            totalQuantity += card.Quantity;
        }

        if (totalQuantity >= MinCardCount)
        {
            ShowGrayoutButton = false;
        }
        else
        {
            ShowGrayoutButton = true;
        }
    }

    [RelayCommand]
    private async Task Retry()
    {
        RetryVisible = false;
        await Load();
    }

    [RelayCommand]
    private async Task Next()
    {
        // Does nothing until the total quantity reaches MinCardCount.
        if (ShowGrayoutButton)
        {
            return;
        }

        List<Card> savedCards = MyAppShell.User.Cards!;
        // Edits the user's list in place, replacing the previous selections.
        savedCards.Clear();
        foreach (Card card in allCards)
        {
            if (card.Quantity != 0)
            {
                savedCards.Add(new Card()
                {
                    Id = card.Id,
                    Quantity = card.Quantity,
                    // 未入力データ送信時に使用する
                    CategoryId = card.CategoryId,
                    Name = card.Name,
                    Division = card.Division,
                });
            }
        }

        await MyAppShell.GoToAsync("InitRewardSettingPage", false);
    }

    [RelayCommand]
    private async Task Back()
    {
        await MyAppShell.GoToAsync("..", false);
    }
}
