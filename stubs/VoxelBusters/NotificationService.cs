// Stand-in for the VoxelBusters native plug-ins: the device's local-notification service. It keeps
// the scheduled notifications; a test fires one with FireNotification, which raises the event the
// device would raise when the player taps it or when it comes while the app runs.
using System;
using System.Collections;
using System.Collections.Generic;

namespace VoxelBusters.NativePlugins
{
    public enum eNotificationRepeatInterval
    {
        None,
        Minute,
        Hour,
        Day,
        Week,
        Month,
        Year
    }

    public class CrossPlatformNotification
    {
        public class iOSSpecificProperties
        {
            public bool HasAction { get; set; }
            public string AlertAction { get; set; }
        }

        public class AndroidSpecificProperties
        {
            public string ContentTitle { get; set; }
            public string LargeIcon { get; set; }
        }

        internal string Id;

        public string AlertBody { get; set; }
        public DateTime FireDate { get; set; }
        public eNotificationRepeatInterval RepeatInterval { get; set; }
        public IDictionary UserInfo { get; set; }
        public iOSSpecificProperties iOSProperties { get; set; }
        public AndroidSpecificProperties AndroidProperties { get; set; }

        public string GetNotificationID()
        {
            return Id;
        }
    }

    public class NotificationService
    {
        private readonly List<CrossPlatformNotification> _scheduled = new List<CrossPlatformNotification>();
        private int _nextId;

        /// <summary>Raised when the player taps a notification and the app starts from it.</summary>
        public static event Action<CrossPlatformNotification> DidLaunchWithLocalNotificationEvent;

        /// <summary>Raised when a notification fires while the app runs.</summary>
        public static event Action<CrossPlatformNotification> DidReceiveLocalNotificationEvent;

        /// <summary>A fresh device: nothing listens any more.</summary>
        internal static void ClearEvents()
        {
            DidLaunchWithLocalNotificationEvent = null;
            DidReceiveLocalNotificationEvent = null;
        }

        /// <summary>The notifications waiting on the device.</summary>
        public IReadOnlyList<CrossPlatformNotification> ScheduledNotifications => _scheduled;

        public string ScheduleLocalNotification(CrossPlatformNotification notification)
        {
            notification.Id = (++_nextId).ToString();
            _scheduled.Add(notification);
            return notification.Id;
        }

        public void CancelAllLocalNotification()
        {
            _scheduled.Clear();
        }

        /// <summary>
        /// A scheduled notification fires (test entry): the player taps it and the app starts from it, or it comes while
        /// the app runs; a one-off notification leaves the list.
        /// </summary>
        public void FireNotification(string id, bool whileRunning = false)
        {
            CrossPlatformNotification notification = _scheduled.Find(n => n.Id == id);
            if (notification == null)
            {
                throw new ArgumentException("No scheduled notification with id " + id);
            }

            if (notification.RepeatInterval == eNotificationRepeatInterval.None)
            {
                _scheduled.Remove(notification);
            }

            (whileRunning ? DidReceiveLocalNotificationEvent : DidLaunchWithLocalNotificationEvent)?.Invoke(notification);
        }
    }
}
