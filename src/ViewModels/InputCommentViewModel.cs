/*
 * Edits the free-text comment of one dated record and saves it. Setting InputDate from the "date"
 * query parameter calls Load, which copies the matching record's comment from the shell's User
 * into Comment. Update validates the comment, sends it with the date, fetches the user again,
 * stores it on the shell and reloads the comment before confirming.
 */
using System.Globalization;
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using Torrivan.Models.Api;
using Torrivan.Models.Ui;
using Torrivan.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;

namespace Torrivan.ViewModels
{
    [QueryProperty(nameof(InputDate), "date")]
    public partial class InputCommentViewModel : ObservableObject
    {
        private readonly ILogger _logger;
        private IApiService _apiService;
        private string inputDate;
        private string comment;
        [ObservableProperty]
        private bool isLoading = false;
        [ObservableProperty]
        private string inputError;
        private bool needValidate = false;
        protected AppShell _myAppShell;

        public string InputDate
        {
            get => inputDate;
            set
            {
                if (String.Equals(inputDate, value))
                    return;

                inputDate = value;
                // Each new date reloads at once, so the query parameter alone drives the screen;
                // setting the same date again does not reload.
                Load();
            }
        }
        public string Comment
        {
            get => comment;
            set
            {
                if (comment == value)
                    return;

                comment = value;
                OnPropertyChanged(nameof(Comment));
                if (needValidate)
                {
                    ValidateInput();
                }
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

        public InputCommentViewModel(IApiService service, ILoggerFactory loggerFactory)
        {
            _apiService = service;
            _logger = loggerFactory.CreateLogger(GetType().FullName);
        }

        public void Load()
        {
            _logger.LogInformation($"Page URI: {MyAppShell.CurrentState.Location.OriginalString}");
            needValidate = false;

            // Dates are matched as invariant yyyy/MM/dd strings; if no record matches, Comment
            // keeps the value it already had.
            Record record = MyAppShell.User.Records.Find(i => String.Equals(i.Date?.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture), InputDate));
            if (record != null)
            {
                Comment = record.Comment;
            }
        }

        public async Task Update()
        {
            // The check runs on every Update call; on failure InputError holds the message and
            // nothing is sent.
            if (!ValidateInput())
                return;

            IsLoading = true;
            string userId = MyAppShell.User.Id;

            var request = new UserRecordRequest();
            request.DataNyuryokuBi = InputDate;
            request.C000000005 = new C000000005
            {
                Comment = Comment
            };

            // On failure only the loading flag is cleared; on success the user is fetched again,
            // so the Load call below reads the saved comment from the server's copy.
            var result = await _apiService.UpdateRecord(userId, request);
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
            Load();
            Application.Current?.MainPage?.DisplayAlert("完了", "更新しました。", "OK");
        }

        // true:OK false:NG
        private bool ValidateInput()
        {
            // 500 characters pass and 501 fail; null or empty also fail, with the same message.
            if (string.IsNullOrEmpty(Comment) || Comment.Length > 500)
            {
                InputError = "500文字以内で入力して下さい";
                return false;
            }

            InputError = null;
            return true;
        }
    }
}
