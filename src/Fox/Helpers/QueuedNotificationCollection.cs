using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Fox.Helpers
{
    /// <summary>
    /// An asset of queued notifications; LoadOrCreate gives a runtime copy with the answers saved
    /// earlier (in PlayerPrefs, under the asset's name), and each consume saves them again.
    /// </summary>
    public class QueuedNotificationCollection : ScriptableObject
    {
        [SerializeField] private List<QueuedNotification> _notifications = new List<QueuedNotification>();

        private string PrefsKey => "QueuedNotifications." + name;

        public static QueuedNotificationCollection LoadOrCreate(QueuedNotificationCollection template)
        {
            var collection = CreateInstance<QueuedNotificationCollection>();
            collection.name = template != null ? template.name : string.Empty;
            var saved = PlayerPrefs.GetString(collection.PrefsKey, string.Empty);
            if (saved.Length > 0)
            {
                collection._notifications = JsonConvert.DeserializeObject<List<QueuedNotification>>(saved);
            }
            else if (template != null && template._notifications != null)
            {
                var json = JsonConvert.SerializeObject(template._notifications);
                collection._notifications = JsonConvert.DeserializeObject<List<QueuedNotification>>(json);
            }
            return collection;
        }

        /// <summary>
        /// The open (unanswered) notification for this trigger value; null when there is none.
        /// </summary>
        public QueuedNotification GetNotification(int triggerValue)
        {
            return _notifications.FirstOrDefault(n => n.TriggerValue == triggerValue && !n.HasBeenConsumed);
        }

        /// <summary>
        /// Records the answer; consumeAll also closes every other notification.
        /// </summary>
        public void ConsumeQueuedNotification(QueuedNotification notification, bool response = true, bool consumeAll = false)
        {
            notification.Response = response;
            if (consumeAll)
            {
                foreach (var other in _notifications.Where(n => !n.HasBeenConsumed))
                {
                    other.Response = false;
                }
            }
            PlayerPrefs.SetString(PrefsKey, JsonConvert.SerializeObject(_notifications));
            PlayerPrefs.Save();
        }

        public override string ToString()
        {
            return $"{name} [{string.Join(", ", _notifications)}]";
        }
    }
}
