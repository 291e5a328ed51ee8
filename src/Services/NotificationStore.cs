/*
 * Persisted notification state, saved as JSON. It holds per-notification open and send counts,
 * records of scheduled local notifications, the last value sent for each push tag, pre-permission
 * requests, and counters for gifts and daily bonuses collected.
 */
using System;
using System.Collections.Generic;
using Fox.Helpers;
using Valdaro.Core;
using Newtonsoft.Json;

namespace Valdaro.Services
{
	[Serializable]
	public class NotificationStore
	{
		/// <summary>
		/// Every collection starts out empty rather than null.
		/// </summary>
		public NotificationStore()
		{
			Stats = new Dictionary<string, NotificationStat>();
			Notifications = new List<LocalNotification>();
			Tags = new Dictionary<string, string>();
			PrePermissionRequests = new List<QueuedNotification>();
		}

		/// <summary>
		/// The private setter lets Json.NET fill this property through JsonProperty.
		/// </summary>
		[JsonProperty] public Dictionary<string, NotificationStat> Stats { get; private set; }

		[JsonProperty] public List<LocalNotification> Notifications { get; set; }

		public Dictionary<string, string> Tags { get; set; }
		public List<QueuedNotification> PrePermissionRequests { get; set; }
		public int GiftsCollected { get; set; }
		public int BonusesCollected { get; set; }

		public void AddNotification(string notifcationId, Notification notification, TimeSpan delay,
			NotificationRepeatInterval interval)
		{
			Notifications.Add(new LocalNotification(notifcationId, notification.Id, delay, interval));
		}

		public void RegisterClick(string id)
		{
			// The stat entry is created on first use, so any ID can be counted without being
			// registered first.
			if (!Stats.ContainsKey(id))
			{
				Stats.Add(id, new NotificationStat());
			}

			var stat = Stats[id];
			stat.TimesOpened++;
		}

		public void RegisterSend(string id)
		{
			if (!Stats.ContainsKey(id))
			{
				Stats.Add(id, new NotificationStat());
			}

			var stat = Stats[id];
			stat.TimesSent++;
		}

		public void SetTag(string tag, object value)
		{
			// Tags are kept as strings, and a null value is stored as "<null>".
			Tags[tag] = value != null ? value.ToString() : "<null>";
		}

		public bool UpdateTagIfNeeded(string tag, object value)
		{
			var stringValue = value != null ? value.ToString() : null;
			// The comparison is done on strings. If "HighestFloor" holds "5", a value of 5 returns
			// false; a value of 6 stores "6" and returns true.
			var alreadySame = Tags.ContainsKey(tag) && Tags[tag] == stringValue;

			if (alreadySame)
			{
				return false;
			}

			SetTag(tag, value);
			return true;
		}

		public void AddPrePermssionDefaults(List<QueuedNotification> prePermissionRequests)
		{
			// Adds the given request objects themselves to the list.
			PrePermissionRequests.AddRange(prePermissionRequests);
		}
	}
}
