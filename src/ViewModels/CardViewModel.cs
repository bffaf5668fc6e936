/*
 * Loads the card catalogue from the API service, copies the user's saved quantities onto it and
 * groups the cards into categories for display. The categories start with a "favorite" entry that
 * lists the cards already saved in the user's profile. Load also works out a minimum total
 * quantity from the user's diet measurements, and the update command stays disabled until the
 * summed quantities reach it. Update sends every nonzero quantity back inside a copy of the user's
 * settings, then fetches the user again and reruns Load. allCards, userCards and MyAppShell.User
 * are shared by these steps, so Load must run before a category is selected or Update is called.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Torrivan.Models.Api;
using Torrivan.Models.Ui;
using Torrivan.Services;
using Torrivan.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;

namespace Torrivan.ViewModels;

public partial class CardViewModel : ObservableObject
{
    [ObservableProperty]
    bool isLoading;

    [ObservableProperty]
    bool retryVisible;

    /// <summary>
    /// Rebuilt on each successful Load, with the "favorite" entry first and then only those API
    /// categories that contain at least one card.
    /// </summary>
    public ObservableCollection<CardCategory> CardCategories { get; set; } = new();
    /// <summary>
    /// Filled by the SelectedCategory setter from allCards. It holds the same Card objects, so a
    /// quantity edited here changes the sum in QuantityChanged and the data that Update sends.
    /// </summary>
    public ObservableCollection<Card> Cards { get; set; } = new();

    private readonly ILogger _logger;

    private CardCategory _selected;
    /// <summary>
    /// The setter raises no PropertyChanged, so Load raises it by hand after assigning.
    /// </summary>
    public CardCategory SelectedCategory
    {
        get { return _selected; }

        set
        {
            _selected = value;
            // Membership in "favorite" comes from userCards, which is the profile as it stood at
            // the last Load. A card whose quantity was just raised appears here only after Update
            // reloads.
            if (_selected.Id == "favorite")
            {
                this.Cards.Clear();
                foreach (var i in allCards)
                {
                    if (userCards.FindIndex(c => c.Id == i.Id) != -1)
                    {
                        this.Cards.Add(i);
                    }
                }
            }
            else
            {
                this.Cards.Clear();
                foreach (var i in allCards)
                {
                    // Any other id keeps only the cards whose CategoryId equals it exactly.
                    if (i.CategoryId == value.Id)
                        this.Cards.Add(i);
                }
            }
        }
    }
	private IApiService _apiService;
	/// <summary>
	/// Replaced by a new list on each successful Load. userCards is taken from
	/// MyAppShell.User.Cards.
	/// </summary>
	List<Card> allCards = new List<Card>();
	List<Card> userCards = new List<Card>();

	protected AppShell _myAppShell = null;
	public AppShell MyAppShell
	{
		get
		{
			// Uses _myAppShell when it is set, and otherwise Shell.Current; the "as" cast gives
			// null when the current shell is not an AppShell.
			if (this._myAppShell is not null)
			{
				return this._myAppShell;
            }
            else 
            {
                return Shell.Current as AppShell;
            }
		}
	}

    public CardViewModel(IApiService service, ILoggerFactory loggerFactory)
	{
		this._apiService = service;
        this._logger = loggerFactory.CreateLogger(this.GetType().FullName);
    }

    /// <summary>
    /// Stays 1 unless Load can parse all three measurement values.
    /// </summary>
    [ObservableProperty]
    int minCardCount = 1;

    private bool isUpdateEnabled = true;
    public bool IsUpdateEnabled
    {
        get => isUpdateEnabled;
        set
        {
            isUpdateEnabled = value;
            // Lets a bound control re-query the can-execute lambda of UpdateCommand.
            this.UpdateCommand.NotifyCanExecuteChanged();
        }
    }
    private IAsyncRelayCommand? _updateCommand;
    /// <summary>
    /// Created on first access, which can happen from the IsUpdateEnabled setter.
    /// </summary>
    public IAsyncRelayCommand UpdateCommand => _updateCommand ??= new AsyncRelayCommand(this.Update, () => IsUpdateEnabled);

    public async Task Load()
    {
        this._logger.LogInformation("Page URI: " + MyAppShell.CurrentState.Location.OriginalString);
        // Must be set before the loop below copies quantities from it.
        this.userCards = MyAppShell.User.Cards;

        var dietDays = ParseUtil.TryParseInt(this.MyAppShell.User.MeasurementInfo.DurationDiet);
        var weightGoal = ParseUtil.TryParseDouble(this.MyAppShell.User.MeasurementInfo.WeightGoal);
        var weightStart = ParseUtil.TryParseDouble(this.MyAppShell.User.MeasurementInfo.WeightStart);
        if (dietDays is not null && weightGoal is not null && weightStart is not null)
        {
            // Example: start 70, goal 64, 60 days gives 6 × 7000 = 42000, then 700 per day, /100 =
            // 7, so MinCardCount is 7. A per-day value under 100 floors to 0, and a goal above the
            // start weight gives a negative; Math.Max raises both to 1.
            var decKcal = (weightStart - weightGoal) * 7000;
            var decKcalPerDay = decKcal / dietDays;
            var count = Math.Max(Math.Floor((double)decKcalPerDay / 100), 1);
            this.MinCardCount = Convert.ToInt32(count);
        }

        this.IsLoading = true;
        var result = await this._apiService.GetCards();
        this.IsLoading = false;
        // On failure the previous lists stay as they are, and only the retry control is shown.
        if (result.Error is not null)
        {
            this.RetryVisible = true;
            Application.Current?.MainPage?.DisplayAlert("エラー", result.Error.ErrMsg, "OK");
        }
        else
        {
            CardCategories.Clear();
            this.CardCategories.Add(new CardCategory
            {
                Id = "favorite",
                Name = "選択済",
            });

            this.allCards = result.Data.Cards.Select(i => new Card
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

            foreach (var i in allCards)
            {
                var userCard = userCards.Find(c => c.Id == i.Id);
                if (userCard != null)
                {
                    i.Quantity = userCard.Quantity;
                }
                // The handler is attached to each new Card built above. It ignores every property
                // except Quantity.
                i.PropertyChanged += QuantityChanged;
            }
            // The copied quantities and MinCardCount may differ from before, so the button state
            // is rechecked by the same rule.
            QuantityChanged(null, new System.ComponentModel.PropertyChangedEventArgs(nameof(Card.Quantity)));


            foreach (var c in result.Data.CardCategories)
            {
                var id = c.CardCategoryKbn;
                if (allCards.FindIndex(i => i.CategoryId == id) != -1)
                {
                    this.CardCategories.Add(new CardCategory
                    {
                        Id = id,
                        Name = c.CardCategoryMei,
                    });
                }
            }

            // Index 0 is always the "favorite" entry added above, so each load opens on it, and
            // the assignment refills Cards.
            this.SelectedCategory = this.CardCategories[0];
            OnPropertyChanged(nameof(this.SelectedCategory));
        }
    }

    /// <summary>
    /// The update button is enabled only while the total quantity across all cards is at least
    /// MinCardCount. This runs when a quantity changes and at the end of Load.
    /// </summary>
    private void QuantityChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(Card.Quantity))
        {
            return;
        }
        // Sums over allCards, not only the visible cards. Example: MinCardCount 7 with quantities
        // 3 and 4 gives 7, so the command is enabled; with 3 and 3 it is disabled.
        var sum = 0;
        foreach (var c in this.allCards)
        {
            sum += c.Quantity;
        }
        if (sum < MinCardCount)
        {
            IsUpdateEnabled = false;
        }
        else
        {
            IsUpdateEnabled = true;
        }
    }

    [RelayCommand]
    private async Task Retry()
    {
        // Load sets this to true again if the fetch fails.
        RetryVisible = false;
        await Load();
    }

    public async Task Update()
    {
        this.IsLoading = true;
        var settings = MyAppShell.User.SettingsResponse;
        var req = new UserSettingsRequest();
        // Starts from the current settings, so that the request changes only the card list.
        req.CopySettings(settings);
        var dataList = new List<CardTourokuJouhouData>();
        foreach (var c in allCards)
        {
            // Cards with quantity 0 are left out of the list that the next line puts in the
            // request.
            if (c.Quantity != 0)
            {
                dataList.Add(new CardTourokuJouhouData
                {
                    CdId = c.Id,
                    Kaizenryo = c.Quantity.ToString(),
                    ZogenKbn = c.Division,
                });
            }
        }
        req.KojinbetuProgramJouhou.CardTourokuJouhou.CardTourokuJouhouDataList = dataList;

        var res = await _apiService.UpdateUserSettings(req);
        // Stops without fetching the user again. IsLoading is cleared here because the later reset
        // is not reached.
        if (res.Error is not null)
        {
            this.IsLoading = false;
            Application.Current?.MainPage?.DisplayAlert("エラー", res.Error.ErrMsg, "OK");
            return;
        }
        var result = await _apiService.GetUser();
        this.IsLoading = false;
        if (result.Error is not null)
        {
            Application.Current?.MainPage?.DisplayAlert("エラー", result.Error.ErrMsg, "OK");
        }
        else
        {
            // Storing the new user and reloading refreshes userCards, the favorite list and
            // MinCardCount from the saved state.
            this.MyAppShell.User = result.Data;
            await this.Load();
            Application.Current?.MainPage?.DisplayAlert("完了", "更新しました。", "OK");
        }
    }
}
