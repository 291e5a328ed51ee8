/*
 * Decides which local notifications to schedule, records their sends and clicks, and keeps remote
 * push tags in step with player progress. Awake loads a NotificationStore from disk and subscribes
 * to game, coin, local-notification and remote-push events. It then schedules the notifications
 * due for the current session, and does so again each time the app regains focus. Every change to
 * the store is written back to the file straight away through SaveStore. The class also hands out
 * pre-permission dialog requests and records the player's answers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Fox;
using Fox.Helpers;
using JetBrains.Annotations;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.User;
using UnityEngine;
using UnityEngine.Analytics;
using ApplicationCore = UnityEngine.Application;
using Debug = UnityEngine.Debug;
using I2.Loc;

namespace Valdaro.Services
{
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	public class NotificationManager : Singleton<NotificationManager>, INotificationManager, ILogable
	{
		public static class AnalyticsEvents
		{
			public const string PrePermissionDialogDisplayed = "PrePermissionDialogDisplayed";
			public const string PrePermissionDialogAccepted = "PrePermissionDialogAccepted";
		}

		/// <summary>
		/// Names of the tags sent to the remote push service.
		/// </summary>
		public static class PushTags
		{
			public const string TutorialDone = "TutorialDone";
			public const string HighestFloor = "HighestFloor";
			public const string DailyBonusClaimPercentage = "DailyBonusClaimPercentage";
		}

		private IGameManager _gameManager;

		[SuppressMessage("ReSharper", "InconsistentNaming")]
		[UsedImplicitly]
		[SerializeField]
		private LogHelper _logger = LogHelper.CreateDefaults("Notifications manager");

		[UsedImplicitly]
		[SerializeField]
		private List<QueuedNotification> _prePermissionRequests;

		private NotificationStore _notificationStore;
		private ILocalNotificationsService _localPushService;
		private IPushService _remotePushService;
		private ICoinManager _coinManager;

		[UsedImplicitly]
		private void Awake()
		{
			// The game manager has to be resolved first, because the store's file path and its
			// security flag both come from it.
			_gameManager = this.GetGameManager();
			_gameManager.GiftClaimed += GiftClaimed;
			_gameManager.ProgressChanged += ProgressChanged;

			this.ReadDataOrDefault(NotificationStoreFile, out _notificationStore, _gameManager.UseReleaseSecurity);

			_localPushService = this.GetLocalNotificationsHandler();
			_localPushService.NotificationReceived += LocalPushReceived;
			_localPushService.NotificationClicked += LocalPushClicked;

			_remotePushService = this.GetPushService();
			_remotePushService.PushOpened += RemotePushClicked;
			_remotePushService.PushReceived += RemotePushReceived;
			_remotePushService.PushIsReady += PushIsReady;

			_coinManager = this.GetCoinManager();
			_coinManager.BalanceChanged += CoinBalanceChanged;

			// On first run the store has no pre-permission requests, so it is seeded from the
			// serialized list and saved at once.
			if (!_notificationStore.PrePermissionRequests.Any())
			{
				_notificationStore.AddPrePermssionDefaults(_prePermissionRequests);
				SaveStore();
			}

			// Runs last, once the store and both push services are ready.
			ProcessNotifications();
		}

		private void CoinBalanceChanged(CoinBalanceChangedData obj)
		{
			if(obj.Reason != BalanceChangeReason.DailyBonus) return;

			_notificationStore.BonusesCollected++;
			SaveStore();

			// This is the share of sessions in which a daily bonus was claimed, as a whole
			// percentage. For example, 3 bonuses over 4 sessions gives 3 / 4 × 100 = 75.
			var claimedRatio = Mathf.RoundToInt(_notificationStore.BonusesCollected / (float) _gameManager.Profile.AppSessionCount * 100);
			SetTagIfChanged(PushTags.DailyBonusClaimPercentage, claimedRatio);
		}

		private void ProgressChanged(IUserStats stats)
		{
			UpdateProgressTags();
		}
		private void UpdateProgressTags()
		{
			if (_gameManager.UserStats.HasCompletedTutorial)
			{
				// This tag only marks that the tutorial is done, so it carries no value.
				SetTagIfChanged(PushTags.TutorialDone, null);
			}

			if (_gameManager.UserStats.HighestFloor > 0)
			{
				SetTagIfChanged(PushTags.HighestFloor, _gameManager.UserStats.HighestFloor);
			}
		}

		private void GiftClaimed(IGift gift, GiftPickupEventData giftPickupEventData)
		{
			_notificationStore.GiftsCollected++;
			SaveStore();
			
			// The value is the current UTC tick count, so it differs on each claim and every claim
			// updates the tag. For a gift with Id "Chest" the tag is "ChestClaimed".
			SetTagIfChanged(gift.Id + "Claimed", DateTime.UtcNow.Ticks.ToString());
		}

		private void PushIsReady(string playerId, string pushToken)
		{
			// Once the push service is ready, the current progress tags are sent.
			UpdateProgressTags();
		}

		private void RemotePushClicked(string title, string body, string actionid, IDictionary<string, object> data)
		{
			_logger.LogDebug("Remote notification clicked: " + title);
		}

		private void SetTagIfChanged(string tagName, object value)
		{
			// If the user has not accepted notifications, nothing is recorded. Otherwise the tag
			// is sent and saved only when its stored string form differs from the new value.
			if (!_remotePushService.HasAcceptedNotifications) return;

			bool tagChanged = _notificationStore.UpdateTagIfNeeded(tagName, value);
			if (!tagChanged)
			{
				return;
			}

			_remotePushService.SetTag(tagName, value);
			SaveStore();
		}

		private void RemotePushReceived(string title, string body, IDictionary<string, object> data)
		{
			_logger.LogDebug("Remote notification received: " + title);
		}

		private void LocalPushClicked(string notificationId, IDictionary data)
		{
			// Stats are keyed by the "Id" entry of the notification's payload, not by the
			// platform's notification ID.
			var id = data["Id"].ToString();
			_notificationStore.RegisterClick(id);
			SaveStore();
			_logger.LogDebug("Local notification clicked: " + notificationId);
		}

		private void LocalPushReceived(string notificationId, IDictionary data)
		{
			_logger.LogDebug("Local notification received: " + notificationId);
		}

		[UsedImplicitly]
		private void OnApplicationFocus(bool focus)
		{
			if (!focus)
			{
				return;
			}

			// Regaining focus rebuilds the whole schedule.
			ProcessNotifications();
		}

		private void ProcessNotifications()
		{
			// All pending notifications and their records are dropped before rescheduling, so
			// calling this repeatedly does not stack duplicates.
			_localPushService.CancelAllNotifications();
			_notificationStore.Notifications.Clear();
			SaveStore();
			if (!_remotePushService.HasAcceptedNotifications)
			{
				return;
			}

			// A notification is due at the sessions its map names, unless the player already received its gift.
			var profile = _gameManager.Profile;
			// Example: a notification whose SessionIntervalMap holds 1, 3 and 7 is scheduled on
			// the third session, unless the profile already holds a gift whose GiftId equals the
			// notification's ConnectedGiftId.
			foreach (var notification in ContentManager.Notifications.Where(n => n.SessionIntervalMap.Contains(profile.AppSessionCount)
				&& !profile.Gifts.Any(g => g.GiftId == n.ConnectedGiftId)))
			{
				ScheduleNotification(notification, TimeSpan.FromHours(notification.DelayInHours), notification.Interval);
			}
		}

		private void ScheduleNotification(Notification notification, TimeSpan delay,
			NotificationRepeatInterval interval)
		{
			var androidTitle = LocalizationManager.GetTermTranslation(notification.AndroidTitleKey);
			var message = LocalizationManager.GetTermTranslation(notification.ContentKey);
			// Title and body are localized at the moment of scheduling. The returned push ID is
			// stored with the record, and a send is counted against the content's Id.
			var pushId = _localPushService.ScheduleNotification(androidTitle, message, delay, interval, notification.Payload,
				notification.AndroidLargeIconName);
			_notificationStore.AddNotification(pushId, notification, delay, interval);
			_notificationStore.RegisterSend(notification.Id);
			SaveStore();
		}

		private void SaveStore()
		{
			this.WriteData(NotificationStoreFile, _notificationStore, _gameManager.UseReleaseSecurity);
		}

		public QueuedNotification GetPrePermissionRequest()
		{
			return _notificationStore.PrePermissionRequests.FirstOrDefault(ppr => !ppr.HasBeenConsumed);
		}

		public void ConsumeQueuedNotification(QueuedNotification request, bool response)
		{
			// The "displayed" event is only logged for the first request in the stored list, which
			// is compared by reference.
			if (request == _notificationStore.PrePermissionRequests.First())
			{
				Analytics.CustomEvent(AnalyticsEvents.PrePermissionDialogDisplayed);
			}

			if (response)
			{
				Analytics.CustomEvent(AnalyticsEvents.PrePermissionDialogAccepted);
			}

			request.Response = response;
			SaveStore();
		}

		public bool CanShowPrePermissionPopup
		{
			get
			{
				// The popup is offered only if notifications are not yet accepted and some stored
				// request has not been consumed.
				return !_remotePushService.HasAcceptedNotifications && GetPrePermissionRequest() != null;
			}
		}

		private FileInfo NotificationStoreFile
		{
			get { return _gameManager.GetFilePath("uns"); }
		}

		public void Reset()
		{
			// The file is deleted before it is read again, so the in-memory store is rebuilt
			// without the old file's contents.
			NotificationStoreFile.Delete();
			this.ReadDataOrDefault(NotificationStoreFile, out _notificationStore, _gameManager.UseReleaseSecurity);
		}

		#region ILogable Members

		public IEnumerable<ILogContainer> FetchLogContainers(bool autoConfiguredOnly)
		{
			// Same rule as in the other services: the logger's container is yielded and cleared
			// only for auto-sending loggers, or when all containers are requested.
			if (_logger.AutoSendOnException || !autoConfiguredOnly)
			{
				yield return _logger.GetContainerAndClear();
			}
		}

		#endregion ILogable Members
	}
}
