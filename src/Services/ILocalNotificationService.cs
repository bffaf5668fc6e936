namespace Torrivan.Services;

/// <summary>
/// The reminders the app schedules; LocalNotificationService carries them out.
/// </summary>
public interface ILocalNotificationService
{
    Task ConfigAppStartup();
    Task RescheduleNotification();
}
