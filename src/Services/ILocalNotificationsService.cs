/*
 * Schedules a local notification after a TimeSpan wait with a repeat interval, returning a string;
 * payload and androidIcon default to null, and both events pass a string and an IDictionary.
 */
using Valdaro.Core;
using System;
using System.Collections;

namespace Valdaro.Services
{
    public interface ILocalNotificationsService
    {
        event Action<string, IDictionary> NotificationReceived;
        event Action<string, IDictionary> NotificationClicked;

        string ScheduleNotification(string androidTitle, string message, TimeSpan waitTime, NotificationRepeatInterval repeat, IDictionary payload = null, string androidIcon = null);
        void CancelAllNotifications();
    }
}
