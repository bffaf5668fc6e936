// Stand-in for the Plugin.LocalNotification package, which the registry does not serve.
// It stands in for the phone's notification system: it keeps the scheduled requests (cancelling
// removes them) so that a run can list them. Only the members the app calls.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;
using Plugin.LocalNotification.AndroidOption;
using Plugin.LocalNotification.iOSOption;

namespace Plugin.LocalNotification
{
    public enum NotificationCategoryType { None, Alarm, Reminder, Status }

    public class NotificationRequestSchedule
    {
        public DateTime? NotifyTime { get; set; }
    }

    public class NotificationRequest
    {
        public int NotificationId { get; set; }
        public string Title { get; set; } = "";
        public string Description { get; set; } = "";
        public NotificationCategoryType CategoryType { get; set; }
        public AndroidOptions Android { get; set; } = new();
        public iOSOptions iOS { get; set; } = new();
        public NotificationRequestSchedule Schedule { get; set; } = new();
    }

    public interface INotificationService
    {
        Task<bool> Show(NotificationRequest request);
        bool CancelAll();
        Task<bool> AreNotificationsEnabled();
        Task<bool> RequestNotificationPermission();
    }

    /// <summary>The device's notification list: what is scheduled stays here until cancelled.</summary>
    public class NotificationService : INotificationService
    {
        readonly List<NotificationRequest> pending = new();

        public IReadOnlyList<NotificationRequest> PendingNotifications => pending.OrderBy(r => r.Schedule.NotifyTime).ToList();

        /// <summary>
        /// Nothing is shown or scheduled on a device: the request only joins the list, and its
        /// Android and iOS options are not kept, unlike the plugin, which hands the notification to
        /// the system.
        /// </summary>
        public Task<bool> Show(NotificationRequest request)
        {
            // The caller may reuse its request object, so the device keeps its own copy.
            pending.RemoveAll(r => r.NotificationId == request.NotificationId);
            pending.Add(new NotificationRequest
            {
                NotificationId = request.NotificationId,
                Title = request.Title,
                Description = request.Description,
                CategoryType = request.CategoryType,
                Schedule = new NotificationRequestSchedule { NotifyTime = request.Schedule.NotifyTime },
            });
            return Task.FromResult(true);
        }

        public bool CancelAll()
        {
            pending.Clear();
            return true;
        }

        /// <summary>
        /// These two always answer true without asking the system or the user, where the plugin
        /// reports and requests the real notification permission.
        /// </summary>
        public Task<bool> AreNotificationsEnabled() => Task.FromResult(true);

        public Task<bool> RequestNotificationPermission() => Task.FromResult(true);
    }

    public class LocalNotificationBuilder
    {
        public LocalNotificationBuilder AddiOS(Action<iOSLocalNotificationBuilder> iOS)
        {
            iOS(new iOSLocalNotificationBuilder());
            return this;
        }
    }

    public static class LocalNotificationExtensions
    {
        public static MauiAppBuilder UseLocalNotification(this MauiAppBuilder builder, Action<LocalNotificationBuilder> configure)
        {
            configure(new LocalNotificationBuilder());
            builder.Services.AddSingleton<INotificationService, NotificationService>();
            return builder;
        }
    }
}

namespace Plugin.LocalNotification.iOSOption
{
    public class iOSLocalNotificationBuilder { }

    public class iOSOptions
    {
        public bool HideForegroundAlert { get; set; }
        public bool PlayForegroundSound { get; set; }
    }
}

namespace Plugin.LocalNotification.AndroidOption
{
    public enum AndroidPriority { Min, Low, Default, High, Max }

    public class AndroidIcon
    {
        public string ResourceName { get; set; } = "";
    }

    public class AndroidColor
    {
        public string ResourceName { get; set; } = "";
    }

    public class AndroidOptions
    {
        public AndroidIcon IconSmallName { get; set; } = new();
        public AndroidColor Color { get; set; } = new();
        public AndroidPriority Priority { get; set; } = AndroidPriority.Default;
    }
}
