/*
 * Lets the user edit a goal and a reward text and saves them along with the rest of the user's
 * stored settings. Load fills Goal and Reward from the shell's current User. The Save command
 * validates both fields, then builds a full settings request from that User's settings, personal
 * info, measurement info and cards, and sends it. After a successful update it fetches the user
 * again, stores it on the shell and goes to the MyPage route; Back pops one level. Edits are only
 * re-validated once Save has been tried, through the shared needValidate flag.
 */
using System.Globalization;
using System;
using System.Collections.Generic;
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
    public partial class InitRewardSettingViewModel : ObservableObject
    {
        private readonly ILogger _logger;
        private IApiService _apiService;
        private string goal;
        private string reward;
        [ObservableProperty]
        private bool isLoading = false;
        [ObservableProperty]
        private string goalError;
        [ObservableProperty]
        private string rewardError;
        /// <summary>
        /// Stays false until the first Save, so no errors appear while the user is still typing;
        /// Save sets it and nothing clears it, so every later edit re-validates.
        /// </summary>
        private bool needValidate = false;
        protected AppShell _myAppShell;

        public string Goal
        {
            get => goal;
            set
            {
                // Skipping an identical value avoids a redundant PropertyChanged and
                // re-validation; String.Equals treats two nulls as equal.
                if (String.Equals(goal, value))
                    return;

                goal = value;
                OnPropertyChanged(nameof(Goal));
                if (needValidate)
                {
                    ValidateInput();
                }
            }
        }
        public string Reward
        {
            get => reward;
            set
            {
                if (String.Equals(reward, value))
                    return;

                reward = value;
                OnPropertyChanged(nameof(Reward));
                if (needValidate)
                {
                    ValidateInput();
                }
            }
        }

        /// <summary>
        /// Uses the injected shell if one is set and otherwise the running Shell; the cast gives
        /// null if the current shell is not an AppShell.
        /// </summary>
        public AppShell MyAppShell
        {
            get
            {
                if (_myAppShell != null)
                    return _myAppShell;
                return Shell.Current as AppShell;
            }
        }

        public InitRewardSettingViewModel(IApiService service, ILoggerFactory loggerFactory)
        {
            _apiService = service;
            _logger = loggerFactory.CreateLogger(GetType().FullName);
        }

        public void Load()
        {
            _logger.LogInformation($"Page URI: {MyAppShell.CurrentState.Location.OriginalString}");

            var user = MyAppShell.User;
            Goal = user.RewardInfo.Goal;
            Reward = user.RewardInfo.Reward;
        }

        [RelayCommand]
        private async Task Save()
        {
            needValidate = true;
            // On failure, the error properties already hold their messages and no request is sent.
            if (!ValidateInput())
                return;

            IsLoading = true;
            var user = MyAppShell.User;

            var settings = user.SettingsResponse;
            var request = new UserSettingsRequest();

            // Copies the stored settings into the request first; the blocks below then overwrite
            // the personal, measurement, card and reward values from the User.
            request.CopySettings(settings);

            // 個人情報登録
            var personal = user.PersonalInfo;
            request.KihonJouhou.UserKanjiSimei = personal.Name;
            request.KihonJouhou.UserKanaSimei = personal.Kana;
            request.KihonJouhou.UserSeibetu = personal.Sex;
            request.KihonJouhou.UserSeinengappi = personal.Birthday;
            request.KihonJouhou.SankasyaKinmusaki = personal.Organization;
            request.KihonJouhou.Denwabangou = personal.Tel;
            request.KihonJouhou.Mailaddr1 = personal.Email1;
            request.KihonJouhou.Mailaddr2 = personal.Email2;
            request.KihonJouhou.Mailaddr3 = personal.Email3;
            request.KihonJouhou.MailaddrJusinflg1 = ParseUtil.ToReceiveEmailFlag(personal.ReceiveEmail1);
            request.KihonJouhou.MailaddrJusinflg2 = ParseUtil.ToReceiveEmailFlag(personal.ReceiveEmail2);
            request.KihonJouhou.MailaddrJusinflg3 = ParseUtil.ToReceiveEmailFlag(personal.ReceiveEmail3);

            // 測定情報登録
            var info = user.MeasurementInfo;
            // DurationStart must have a value, because .Value throws on null; it is formatted with
            // the invariant culture as year/month/day with slashes, whatever the device locale.
            request.SokuteiJouhou.GenryoKaisiHiduke = info.DurationStart.Value.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
            request.SokuteiJouhou.GenryoJissiKikan = info.DurationDiet;
            request.SokuteiJouhou.GenryoIjiKikan = info.DurationKeep;
            request.SokuteiJouhou.Sintyo = info.Height;
            // Null weight, waist and blood pressure values are sent as empty strings, not null.
            request.SokuteiJouhou.KaisiTaiju = info.WeightStart?.ToString() ?? "";
            request.SokuteiJouhou.MokuhyoTaiju = info.WeightGoal?.ToString() ?? "";
            request.SokuteiJouhou.Fukui = info.Waist ?? "";
            request.SokuteiJouhou.SaikouKetuatu = info.MaxBloodPressure ?? "";
            request.SokuteiJouhou.SaiteiKetuatu = info.MinBloodPressure ?? "";

            // 1日の摂取カロリー
            var cards = user.Cards;
            var dataList = new List<CardTourokuJouhouData>();
            // Each of the user's cards becomes one entry with its id, its quantity as text and its
            // Division; assigning the list replaces whatever CopySettings put there.
            foreach (var card in cards)
            {
                dataList.Add(new CardTourokuJouhouData
                {
                    CdId = card.Id,
                    Kaizenryo = card.Quantity.ToString(),
                    ZogenKbn = card.Division
                });
            }
            request.KojinbetuProgramJouhou.CardTourokuJouhou.CardTourokuJouhouDataList = dataList;

            // リワード情報
            request.KojinbetuProgramJouhou.MokuhyouJouhou.Vision = Reward;
            request.KojinbetuProgramJouhou.MokuhyouJouhou.Mokuhyo = Goal;

            // On failure the loading flag is cleared before the alert and the user is not fetched
            // again.
            var result = await _apiService.UpdateUserSettings(request);
            if (result.Error != null)
            {
                IsLoading = false;
                await Application.Current.MainPage.DisplayAlert("エラー", result.Error.ErrMsg, "OK");
                return;
            }

            // The user is fetched again so the shell holds the server's copy of the saved settings
            // before the menu is set up for that id and the app goes to the MyPage route without
            // animation.
            var result2 = await _apiService.GetUser();
            IsLoading = false;
            if (result2.Error != null)
            {
                await Application.Current.MainPage.DisplayAlert("エラー", result2.Error.ErrMsg, "OK");
                return;
            }
            MyAppShell.User = result2.Data;
            MyAppShell.SettingMenuItem(result2.Data.Id);
            await MyAppShell.GoToAsync("//MyPage", false);
        }

        [RelayCommand]
        private async Task Back()
        {
            await MyAppShell.GoToAsync("..", false);
        }

        // true:OK false:NG
        private bool ValidateInput()
        {
            // Both fields are always checked, so each gets its own message in one pass; 100
            // characters pass, 101 fail, and null or empty also fail with the same message.
            bool goalOk = true, rewardOk = true;

            if (string.IsNullOrEmpty(Goal) || Goal.Length > 100)
            {
                goalOk = false;
                GoalError = "100文字以内で入力して下さい";
            }
            else
            {
                GoalError = null;
            }

            if (string.IsNullOrEmpty(Reward) || Reward.Length > 100)
            {
                rewardOk = false;
                RewardError = "100文字以内で入力して下さい";
            }
            else
            {
                RewardError = null;
            }

            return goalOk && rewardOk;
        }
    }
}
