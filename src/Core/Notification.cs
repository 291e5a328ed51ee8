/*
 * Defines one notification as serialized data: localization keys, Android title and icon, session
 * interval map, delay in hours, repeat interval and an optional linked gift id. ReadValues copies
 * every field except the id from another instance. Payload lazily builds a dictionary that carries
 * the id under the NotificationFields.Id key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using Valdaro.User;
using UnityEngine;
using Fox.Helpers;

namespace Valdaro.Core {
    [Serializable]
    public class Notification  : IUpdateable<Notification>  {
        [UsedImplicitly] [SerializeField] private string _id;
        [UsedImplicitly] [SerializeField] private string _contentKey;
        
        [UsedImplicitly] [SerializeField] private string _androidTitleKey;
        [UsedImplicitly] [SerializeField] private string _androidLargeIconName;
        [UsedImplicitly] [SerializeField] private int[] _sessionIntervalMap;
        [UsedImplicitly] [SerializeField] private int _delayInHours;
        [UsedImplicitly] [SerializeField] private NotificationRepeatInterval _interval;
        
        [UsedImplicitly, GiftId] [SerializeField] private string _connectedGiftId;

        public string ConnectedGiftId => _connectedGiftId;

        public int DelayInHours => _delayInHours;

        public NotificationRepeatInterval Interval => _interval;

        public int[] SessionIntervalMap => _sessionIntervalMap;

        public string AndroidTitleKey
        {
            get => _androidTitleKey;
            set => _androidTitleKey = value;
        }

        public string ContentKey => _contentKey;


        public string AndroidLargeIconName => _androidLargeIconName;

        /// <summary>
        /// Has no SerializeField, so Unity does not store it; it is built on the first Payload read
        /// and reused afterwards.
        /// </summary>
        private IDictionary _payLoad;

        /// <summary>
        /// Created once and holding only "Id" mapped to Id. A Clone taken after the first access
        /// shares this same dictionary with the original.
        /// </summary>
        public IDictionary Payload {
            get {
                if (_payLoad != null) {
                    return _payLoad;
                }

                _payLoad = new Dictionary<string, string>();
                _payLoad[NotificationFields.Id] = Id;
                return _payLoad;
            }
        }
        
        public static class NotificationFields {
            public const string Id = "Id";

        }
        
        public string Id => _id;

        public void ReadValues(Notification source) {
            _contentKey = source.ContentKey;
            _androidTitleKey = source.AndroidTitleKey;
            _androidLargeIconName = source.AndroidLargeIconName;
            // Copies the array reference, so both notifications share one array.
            _sessionIntervalMap = source.SessionIntervalMap;
            _delayInHours = source.DelayInHours;
            _interval = source.Interval;
            _connectedGiftId = source.ConnectedGiftId;
        }

        public Notification Clone() {
            return (Notification) MemberwiseClone();
        }
    }
}
