// Stand-in for the remote push-notification service (player id, push token, tags, OS permission): a device
// that asks nothing of a server; it keeps the tags set, and the permission answer given across launches (in
// PlayerPrefs), as a device does.
using System;
using System.Collections.Generic;
using Fox;
using UnityEngine;

namespace Valdaro.GameServices
{
	public class PushService : MonoBehaviour, IPushService
	{
		private const string PermissionKey = "PushService.HasAcceptedNotifications";

		private readonly Dictionary<string, object> _tags = new Dictionary<string, object>();

		public event Action<string, string, string, IDictionary<string, object>> PushOpened;
		public event Action<string, string, IDictionary<string, object>> PushReceived;
		public event Action<string, string> PushIsReady;

		public bool HasAcceptedNotifications => PlayerPrefs.GetInt(PermissionKey) == 1;

		public IReadOnlyDictionary<string, object> Tags => _tags;

		/// <summary>
		/// The player's answer to the system's permission dialog, asked after a yes to the game's own question.
		/// </summary>
		public bool SystemPermissionAnswer { get; set; } = true;

		public void SetTag(string key, object value)
		{
			_tags[key] = value;
		}

		/// <summary>
		/// The OS permission dialog: the answer is the player's; once accepted the device is registered.
		/// </summary>
		public void ConfirmPrePermission(bool isAccepted)
		{
			PlayerPrefs.SetInt(PermissionKey, isAccepted && SystemPermissionAnswer ? 1 : 0);
			Register();
		}

		/// <summary>
		/// A permission granted at an earlier launch: the device registers again at start.
		/// </summary>
		private void Start()
		{
			Register();
		}

		private void Register()
		{
			if (HasAcceptedNotifications)
			{
				PushIsReady?.Invoke(SystemInfo.deviceUniqueIdentifier, Guid.NewGuid().ToString("N"));
			}
		}

		/// <summary>
		/// A push arriving while the game runs, as the service would deliver it.
		/// </summary>
		public void Receive(string title, string body, IDictionary<string, object> data)
		{
			PushReceived?.Invoke(title, body, data);
		}

		/// <summary>
		/// The player opening a push from the notification tray.
		/// </summary>
		public void Open(string title, string body, string actionId, IDictionary<string, object> data)
		{
			PushOpened?.Invoke(title, body, actionId, data);
		}
	}
}
