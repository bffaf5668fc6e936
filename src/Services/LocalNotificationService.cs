/*
 * Schedules reminder notifications that tell the user how many days the app has gone unused. The
 * constructor reads the Notification section of the embedded appsettings.json, and any values it
 * finds replace the built-in defaults. ConfigAppStartup schedules only on the first run.
 * RescheduleNotification cancels every pending notification and schedules a fresh series counted
 * from today, and both go through SetLocalNotification.
 */
#nullable enable
using Plugin.LocalNotification;
using Plugin.LocalNotification.AndroidOption;
using Torrivan.Utils;
using Microsoft.Extensions.Configuration;
using System.Reflection;
using Microsoft.Extensions.Logging;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Torrivan.Services
{
    public sealed class Settings
    {
        public required RequestSettings Request { get; set; }
    }
    public sealed class RequestSettings
    {
        /// <summary>
        /// These defaults match the service fields below. IntervalDay has no default, so it is 0
        /// unless configured.
        /// </summary>
        public required int DefermentDate { get; set; } = 5;
        public required int RepeatCount { get; set; } = 6;
        public required int IntervalDay { get; set; }
        public required int Hour { get; set; } = 7;
        public required string Message { get; set; }
    }
    public class LocalNotificationService : ILocalNotificationService
    {
        private readonly ILogger _logger;
        private readonly INotificationService _notificationService;
        private readonly int _defermentDate = 5;
        private readonly int _repeatCount = 6;
        private readonly int _intervalDay;
        private readonly int _hour = 7;
        private readonly string notificationTitle = "はらすま";
        private readonly string _message = "はらすまアプリを{0}日間ご利用されていないようです。日々の入力をお願いいたします。";

        public LocalNotificationService(INotificationService notificationService, ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger("LocalNotificationService");
            _notificationService = notificationService;

            using (var appSettingsStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Torrivan.Resources.appsettings.json"))
            {
                if (appSettingsStream != null)
                {
                    var configuration = new ConfigurationBuilder()
                         .AddJsonStream(appSettingsStream)
                         .Build();

                    // GetRequiredSection throws when the Notification section is absent, so a
                    // resource without it fails the constructor instead of falling back to the
                    // defaults.
                    var appSettings = configuration.GetRequiredSection("Notification").Get<Settings>();
                    if (appSettings != null && appSettings.Request != null)
                    {
                        _defermentDate = appSettings.Request.DefermentDate;
                        _repeatCount = appSettings.Request.RepeatCount;
                        _intervalDay = appSettings.Request.IntervalDay;
                        _hour = appSettings.Request.Hour;
                        _message = appSettings.Request.Message;
                    }
                }
            }
        }

        public async Task ConfigAppStartup()
        {
            // 初回起動でなければ直ちに終了
            if (!PreferencesUtil.AppFirstRun())
            {
                return;
            }

            // The flag is cleared before scheduling, so this path schedules at most once even if
            // scheduling fails.
            PreferencesUtil.SetAppFirstRun(false);

            await SetLocalNotification();
        }

        public async Task RescheduleNotification()
        {
            // Cancelling first removes the previous series, whose ids came from an earlier
            // timestamp and would otherwise stay pending beside the new one.
            var success = _notificationService.CancelAll();
            _logger.LogInformation($"cancelAll = {success}");

            await SetLocalNotification();
        }

        public async Task SetLocalNotification()
        {
            // Taking Unix seconds modulo 10,000,000 keeps the base id below 10,000,000, so base
            // plus the loop index fits in an int.
            long newNotificationId = DateTimeOffset.UtcNow.ToUnixTimeSeconds() % 10000000;

            var request = new NotificationRequest
            {
                NotificationId = (int)newNotificationId,
                Title = notificationTitle,
                Description = "",
                CategoryType = NotificationCategoryType.Alarm,
                Android =
                {
                    IconSmallName =
                    {
                        ResourceName = "notification_icon"
                    },
                    Color =
                    {
                        ResourceName = "colorNotification"
                    },
                    Priority = AndroidPriority.High
                },
                iOS = {
                    HideForegroundAlert = false,
                    PlayForegroundSound = false
                }
            };

            try
            {
                // Permission is requested when missing, but scheduling goes ahead whatever the
                // user answers.
                if (!await _notificationService.AreNotificationsEnabled())
                {
                    await _notificationService.RequestNotificationPermission();
                }
                // The loop runs _repeatCount + 1 times and reuses one request, changing its id,
                // text and time on each pass. The day offset is _defermentDate + i * (_intervalDay
                // + 1). With the defaults 5, 6 and 0, the reminders fall 5, 6, … 11 days ahead at
                // 07:00, and an IntervalDay of 2 gives 5, 8, 11 and so on.
                for (int i = 0; i <= _repeatCount; i++)
                {
                    request.NotificationId = (int)newNotificationId + i;
                    var deferment = _defermentDate + i * (_intervalDay + 1);
                    // The placeholder is replaced with the day offset, so each text states the
                    // number of unused days at that reminder.
                    request.Description = _message.Replace("{0}", deferment.ToString());
                    request.Schedule.NotifyTime = DateTime.Today.AddDays(deferment).AddHours(_hour);
                    var successCall = await _notificationService.Show(request);

                    _logger.LogInformation($"showNotification{request.NotificationId} = {successCall}");
                }
            }
            catch (Exception e)
            {
                // Failures inside the try, including one from the permission request, are logged
                // and swallowed, so the awaited task completes without an error.
                _logger.LogError($"exception={e}");
            }
        }
    }
}
