/*
 * Shows the events for the date given in the "date" query parameter and marks each one checked
 * when the user's record for that date already lists its id; it also saves the checked set back.
 * Load finds the user's record through the shell, fetches the full event list from the API service
 * and rebuilds Events. Update posts the checked ids, refetches the user, stores it on the shell
 * and calls Load again so the checks match what was saved. Retry is exposed as a command; it hides
 * the retry flag and repeats Load after a failed fetch.
 */
using System.Globalization;
using System.Collections.ObjectModel;
using System.Linq;
using Torrivan.Services;
using Torrivan.Models.Ui;
using Torrivan.Models.Api;
using Microsoft.Extensions.Logging;
using Torrivan.Utils;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Torrivan.ViewModels
{
    [QueryProperty(nameof(InputDate), "date")]
    public partial class InputEventViewModel : ObservableObject
    {
        private readonly ILogger _logger;
        private IApiService? _apiService;

        [ObservableProperty]
        private bool isLoading;

        [ObservableProperty]
        private bool retryVisible;

        protected AppShell? _myAppShell;
        public string? InputDate { get; set; }
        /// <summary>
        /// Falls back to the current Shell cast to AppShell when _myAppShell is unset, which gives
        /// null if the current shell is another type.
        /// </summary>
        public AppShell? MyAppShell
        {
            get
            {
                if (_myAppShell != null) return _myAppShell;
                return Shell.Current as AppShell;
            }
        }
        public ObservableCollection<Event> Events { get; private set; } = new ObservableCollection<Event>();

        public InputEventViewModel(IApiService service, ILoggerFactory loggerFactory)
        {
            _apiService = service;
            _logger = loggerFactory.CreateLogger(GetType().FullName!);
        }

        public async Task Load()
        {
            _logger.LogInformation("Page URI: " + MyAppShell!.CurrentState.Location.OriginalString);

             // InputDate is compared as text with the record date formatted yyyy/MM/dd in the
             // invariant culture, so the query value must use the same zero-padded year/month/day
             // form to match.
             Record record = MyAppShell.User!.Records.Find(i => string.Equals(i.Date?.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture), InputDate));
             // Stays empty when the user has no record for the date, which leaves every event
             // unchecked.
             List<string> eventIds = new();
            if (record != null)
            {
                eventIds = record.EventIds;
            }

            IsLoading = true;
            var result = await _apiService!.GetEvents();
            IsLoading = false;
            // On failure Events keeps its previous contents, and RetryVisible shows the retry
            // control.
            if (result.Error != null)
            {
                RetryVisible = true;
                Application.Current?.MainPage?.DisplayAlert("エラー", result.Error!.ErrMsg, "OK");
            }
            else
            {
                var list = result.Data!.Events;
                // The list is cleared only after a successful fetch, so a failed reload doesn't
                // blank it.
                Events.Clear();
                foreach (var item in list)
                {
                    var info = new Event()
                    {
                        EventId = item.SeikatuKirokuId,
                        Title = item.SeikatuKirokuMei,
                        Checked = eventIds.Contains(item.SeikatuKirokuId),
                        IconUrl = ExtractIconUrl(item.SeikatuKirokuIconfile),
                    };
                    Events.Add(info);
                }
            }
        }

        /// <summary>
        /// Null or empty input is returned unchanged. Otherwise the text after the last slash is
        /// taken as the file name and placed under a fixed image base, so "a/b/icon.png" becomes
        /// that base plus "icon.png".
        /// </summary>
        private string? ExtractIconUrl(string? iconFile)
        {
            if (string.IsNullOrEmpty(iconFile)) {
                return iconFile;
            }
            string[] segments = iconFile.Split("/");
            return $"https://www.health-app.example/healthimg/seikatu/{segments.Last()}";
        }

        [RelayCommand]
        private async Task Retry()
        {
            RetryVisible = false;
            await Load();
        }

        public async Task Update()
        {
            // Saving is skipped while a load is running or after a failed fetch, when Events may
            // not hold the server's list.
            if (RetryVisible || IsLoading) return;

            IsLoading = true;

            var userId = MyAppShell!.User!.Id;
            var request = new UserRecordRequest();
            request.DataNyuryokuBi = InputDate;
            var list = new EventList()
            {
                Event = new List<EventRecord>()
            };
            // Only checked events are added, so the request carries just the checked ids and
            // unchecked events are left out.
            foreach (var item in Events)
            {
                if (item.Checked)
                {
                    var record = new EventRecord()
                    {
                        Eventid = item.EventId,
                    };
                    list.Event.Add(record);
                }
            }
            request.C000000004 = new C000000004()
            {
                Eventlist = list,
            };
            var result = await _apiService!.UpdateRecord(userId!, request);
            if (result.Error != null)
            {
                IsLoading = false;
                Application.Current?.MainPage?.DisplayAlert("エラー", result.Error.ErrMsg, "OK");
            }
            else
            {
                // Refetches the user so that MyAppShell.User.Records holds the saved ids before
                // Load reads them.
                var result1 = await _apiService.GetUser();
                IsLoading = false;
                if (result1.Error != null)
                {
                    Application.Current?.MainPage?.DisplayAlert("エラー", result1.Error.ErrMsg, "OK");
                    return;
                }
                // グローバルにユーザーを再セット
                MyAppShell.User = result1.Data;

                // 再描画
                await Load();

                Application.Current?.MainPage?.DisplayAlert("完了", "更新しました。", "OK");
            }
        }
    }
}
