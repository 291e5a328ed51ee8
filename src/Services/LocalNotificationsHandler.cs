/*
 * Schedules, cancels and reports device-local notifications through the NativePlugins notification
 * service. Awake looks up the push service and forwards the plugin's static launch and receive
 * events as NotificationClicked and NotificationReceived, each carrying the notification ID and
 * its UserInfo payload. ScheduleNotification asks the push service whether the user has accepted
 * notifications, builds a cross-platform notification with CreateNotification and hands it to the
 * plugin. The plugin service is fetched lazily and cached on first use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Fox;
using Fox.Extensions;
using Fox.Helpers;
using I2.Loc;
using JetBrains.Annotations;
using Valdaro.Core;
using UnityEngine;
using VoxelBusters.NativePlugins;
using ApplicationCore = UnityEngine.Application;

namespace Valdaro.Services
{
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	public class LocalNotificationsHandler : Singleton<LocalNotificationsHandler>, ILocalNotificationsService, ILogable
	{
		#region Private Fields

		[BitMask(typeof(UserEngagementType))]
		[UsedImplicitlyAttribute]
		[SerializeField]
		private UserEngagementType _type;

		private NotificationService _service;

		#endregion Fields

		[SuppressMessage("ReSharper", "InconsistentNaming")]
		[UsedImplicitly]
		[SerializeField]
		private LogHelper _logger = LogHelper.CreateDefaults("Local notifications");

		/// <summary>
		/// Resolved from NPBinding on first access and cached in _service, so later calls reuse the
		/// same instance.
		/// </summary>
		private NotificationService Service
		{
			get { return _service ?? (_service = NPBinding.NotificationService); }
		}

		private IPushService _externalService;

		#region ILocalNotificationsService Members

		public event Action<string, IDictionary> NotificationReceived;

		public event Action<string, IDictionary> NotificationClicked;

		#endregion Methods

		#region Unity Messages

		/// <summary>
		/// Awake this instance.
		/// </summary>
		[UsedImplicitly]
		private void Awake()
		{
			// The push service is what ScheduleNotification checks to decide whether the user has
			// accepted notifications.
			_externalService = this.GetPushService();
			// Register for local notification response events from NPSettings.NotificationService.
			NotificationService.DidLaunchWithLocalNotificationEvent += notification =>
			{
				NotificationClicked.SafeInvoke(notification.GetNotificationID(), notification.UserInfo);
			};

			// Register for local notification response events from NPSettings.NotificationService.
			NotificationService.DidReceiveLocalNotificationEvent += notification =>
			{
				NotificationReceived.SafeInvoke(notification.GetNotificationID(), notification.UserInfo);
			};
		}

		#endregion

		#region Public Methods

		private const string DefaultAndroidIcon = "LargeNotification.png";

		private CrossPlatformNotification CreateNotification(string androidTitle, string message,
			long fireAfterSec, eNotificationRepeatInterval repeatInterval, IDictionary payload = null,
			string largeIcon = null)
		{
			var iosProps = new CrossPlatformNotification.iOSSpecificProperties
			{
				HasAction = true,
				AlertAction = message
			};

			var androidProps = new CrossPlatformNotification.AndroidSpecificProperties
			{
				ContentTitle = androidTitle,
				LargeIcon = largeIcon.HasValue() ? largeIcon : DefaultAndroidIcon
			};

			var notification = new CrossPlatformNotification
			{
				AlertBody = message,
				FireDate = DateTime.Now.AddSeconds(fireAfterSec),
				RepeatInterval = repeatInterval,
				UserInfo = payload,
				iOSProperties = iosProps,
				AndroidProperties = androidProps
			};

			return notification;
		}

		/// <summary>
		/// Schedules a new notification.
		/// </summary>
		/// <param name="androidTitle"></param>
		/// <param name="message">The text body of the notification.</param>
		/// <param name="waitTime">The time from now at which the notification will be sent.</param>
		/// <param name="repeat">How often the notification will be repeated.</param>
		/// <param name="payload"></param>
		/// <param name="androidIcon"></param>
		/// <returns>The ID of the new notification.</returns>
		public string ScheduleNotification(string androidTitle, string message, TimeSpan waitTime,
			NotificationRepeatInterval repeat, IDictionary payload = null, string androidIcon = null)
		{
			// If the user has not accepted notifications, nothing is scheduled and null is
			// returned in place of an ID.
			if (!_externalService.HasAcceptedNotifications)
			{
				_logger.LogWarning("Trying to send push even though the user has not accepted: " + message);
				return null;
			}

			eNotificationRepeatInterval interval;
			// Converts the app's repeat interval to the plugin's repeat enum.
			repeat.TryConvertEnum(out interval);
			// The cast drops fractions of a second, so a wait of 90.7 seconds fires after 90
			// seconds.
			var notification = CreateNotification(androidTitle, message, (long)waitTime.TotalSeconds, interval,
				payload, androidIcon);

			_logger.LogDebug("Sending local notification: " + message);
			// Returns the ID that the plugin assigns to the scheduled notification.
			return Service.ScheduleLocalNotification(notification);
		}

		/// <summary>
		/// Cancels all pending notifications.
		/// </summary>
		public void CancelAllNotifications()
		{
			Service.CancelAllLocalNotification();
		}

		#endregion Methods

		#region ILogable Members

		/// <summary>
		/// Yields the logger's container and clears the logger, but only when it auto-sends on
		/// exceptions or the caller wants every container. With autoConfiguredOnly true and
		/// AutoSendOnException false, nothing is yielded. Because this is an iterator, the clearing
		/// happens only once the result is enumerated.
		/// </summary>
		public IEnumerable<ILogContainer> FetchLogContainers(bool autoConfiguredOnly)
		{
			if (_logger.AutoSendOnException || !autoConfiguredOnly)
			{
				yield return _logger.GetContainerAndClear();
			}
		}

		#endregion ILogable Members
	}
}
