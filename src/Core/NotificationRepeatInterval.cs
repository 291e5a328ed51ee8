/*
 * Repeat period taken by ILocalNotificationsService.ScheduleNotification; None is 0 and so the
 * default.
 */
namespace Valdaro.Core
{
    public enum NotificationRepeatInterval
    {
        None,
        Minute,
        Hour,
        Day,
        Week,
        Month,
        Year
    }
}
