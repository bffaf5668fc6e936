/*
 * Shows the user's owned cards for one date, records how many of each were used, and sends that
 * count with a progress rate. The date comes from the "date" query parameter and is matched
 * against the User's records formatted as yyyy/MM/dd. Load fetches the owned cards, merges
 * duplicate card ids into one entry, and restores quantities from the matching record. Update
 * turns the quantities into a card record request, sends it, fetches the user again and calls
 * Load. If the card fetch fails, the Retry command is offered, and Update does nothing while retry
 * is shown or a request is running.
 */
using System.Globalization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Torrivan.Models.Api;
using Torrivan.Models.Ui;
using Torrivan.Services;
using Torrivan.Utils;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;

namespace Torrivan.ViewModels
{
    [QueryProperty(nameof(InputDate), "date")]
    public partial class InputCalorieViewModel : ObservableObject
    {
        private readonly ILogger _logger;
        private IApiService _apiService;
        private string inputDate;
        [ObservableProperty]
        private bool isLoading = false;
        [ObservableProperty]
        private bool retryVisible = false;
        protected AppShell _myAppShell;

        /// <summary>
        /// Set by Shell navigation from the query parameter; it raises no PropertyChanged, and
        /// setting it does not load the cards.
        /// </summary>
        public string InputDate
        {
            get => inputDate;
            set
            {
                if (string.Equals(inputDate, value))
                    return;

                inputDate = value;
            }
        }
        public AppShell MyAppShell
        {
            get
            {
                if (_myAppShell != null)
                    return _myAppShell;
                return Shell.Current as AppShell;
            }
        }
        public ObservableCollection<Card> Cards { get; set; } = new ObservableCollection<Card>();

        public InputCalorieViewModel(IApiService service, ILoggerFactory loggerFactory)
        {
            _apiService = service;
            _logger = loggerFactory.CreateLogger(GetType().FullName);
        }

        public async Task Load()
        {
            _logger.LogInformation($"Page URI: {MyAppShell.CurrentState.Location.OriginalString}");

            // The record is looked up from the User held before the fetch; a record with a null
            // Date formats to null and matches only a null InputDate.
            Record record = MyAppShell.User.Records.Find(i => string.Equals(i.Date?.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture), InputDate));

            IsLoading = true;
            var result = await _apiService.GetMyCards();
            IsLoading = false;
            if (result.Error != null)
            {
                // Shows the retry control instead of the cards; Update refuses to run while this
                // is true.
                RetryVisible = true;
                Application.Current?.MainPage?.DisplayAlert("エラー", result.Error.ErrMsg, "OK");
                return;
            }

            RefreshCards(result.Data.MyCardDatas);

            if (record != null)
            {
                // Only cards that appear in the record get a quantity copied back.
                foreach (var card in Cards)
                {
                    var recordedCard = record.Cards.Find(i => i.Id == card.Id);
                    if (recordedCard != null)
                    {
                        card.Quantity = recordedCard.Quantity;
                    }
                }
            }
        }

        private void RefreshCards(List<MyCardData> myCardDatas)
        {
            // Rebuilds the list from scratch; a repeated CardId raises the existing card's
            // MaxQuantity instead of adding a row, so three entries with one id give one card with
            // MaxQuantity 3.
            Cards.Clear();
            foreach (var myCardData in myCardDatas)
            {
                int index = -1;
                for (int i = 0; i < Cards.Count; i++)
                {
                    if (myCardData.CardId == Cards[i].Id)
                        index = i;
                }

                if (index == -1)
                {
                    var card = new Card
                    {
                        Id = myCardData.CardId,
                        MaxQuantity = 1,
                        IconUrl = myCardData.CardIcon,
                        CategoryId = myCardData.CardCategory,
                        Name = myCardData.CardMei,
                        Size = myCardData.CardBunryo,
                    };
                    Cards.Add(card);
                }
                else
                {
                    Cards[index].MaxQuantity++;
                }
            }
        }

        [RelayCommand]
        private async Task Retry()
        {
            RetryVisible = false;
            await Load();
        }

        public async Task Update()
        {
            if (RetryVisible || IsLoading)
                return;

            IsLoading = true;
            string userId = MyAppShell.User.Id;

            var request = new CardRecordRequest();
            request.DataNyuryokuBi = InputDate;
            request.XNitime = "";

            var hyakukCalCardList = new Hyakukcalcardlist { Hyakukcalcard = new List<Hyakukcalcard>() };
            var cardJssJoho = new CardJssJoho { CardId = new List<string>() };

            foreach (var card in Cards)
            {
                if (card.Quantity == 0)
                    continue;

                // A card with Quantity 2 adds its id twice to the id list and two entries,
                // numbered 1 and 2, to the card list; the entry count therefore equals the total
                // quantity.
                for (int i = 1; i <= card.Quantity; i++)
                {
                    cardJssJoho.CardId.Add(card.Id);

                    var hyakukCalCard = new Hyakukcalcard();
                    hyakukCalCard.Hyakukcalcardid = card.Id;
                    hyakukCalCard.Hyakukcalcardedaban = i.ToString();
                    hyakukCalCardList.Hyakukcalcard.Add(hyakukCalCard);
                }
            }

            // 進捗率理論計算式
            // 1日の理論カード枚数 = 1日の理論摂取カロリー ÷ カード1枚分のカロリー
            //   1日の理論摂取カロリー = (開始体重(kg) - 目標体重(kg) ) × 7000(kcal) ÷ (測定実施期間)
            // 進捗率(%) = カード枚数 ÷ 1日の理論カード枚数 × 100
            string progressRate = "0";
            var measurementInfo = MyAppShell.User.MeasurementInfo;
            var duration = ParseUtil.TryParseInt(measurementInfo.DurationDiet);
            var weightGoal = ParseUtil.TryParseDouble(measurementInfo.WeightGoal);
            var weightStart = ParseUtil.TryParseDouble(measurementInfo.WeightStart);
            if (duration != null && weightGoal != null && weightStart != null)
            {
                // With start 70, goal 65 and duration 50: 5 × 7000 ÷ 50 = 700 kcal, 700 ÷ 100
                // floors to 7 cards, and 14 recorded cards give 14 ÷ 7 × 100 = 200. Math.Max keeps
                // the divisor at least 1 when the gap is zero or negative or the daily figure is
                // under 100, and Math.Round rounds halves to even. If any of the three inputs is
                // null, the rate stays "0".
                double? theoryCaloriePerDay = (weightStart - weightGoal) * 7000 / duration;
                double theoryCards = Math.Max(Math.Floor(theoryCaloriePerDay.Value / 100), 1);
                progressRate = Math.Round(hyakukCalCardList.Hyakukcalcard.Count / theoryCards * 100).ToString();
            }

            request.CardJssJoho = cardJssJoho;
            request.C000000003 = new C000000003
            {
                Jissido = progressRate,
                Hyakukcalcardlist = hyakukCalCardList
            };

            // On failure only the loading flag is cleared; the user and the cards stay as they
            // were.
            var result = await _apiService.UpdateCardRecord(userId, request);
            if (result.Error != null)
            {
                IsLoading = false;
                Application.Current?.MainPage?.DisplayAlert("エラー", result.Error.ErrMsg, "OK");
                return;
            }

            var result2 = await _apiService.GetUser();
            IsLoading = false;
            if (result2.Error != null)
            {
                Application.Current?.MainPage?.DisplayAlert("エラー", result2.Error.ErrMsg, "OK");
                return;
            }
            MyAppShell.User = result2.Data;
            // Load fetches the cards again and re-applies quantities from the refreshed record, so
            // the screen shows what the server stored.
            await Load();
            Application.Current?.MainPage?.DisplayAlert("完了", "更新しました。", "OK");
        }
    }
}
