/*
 * Serves the inspector-assigned notification list as library contents; unlike LiftLibrary,
 * Contents never switches to externally read items.
 */
using System.Collections.Generic;
using Fox.Helpers;
using JetBrains.Annotations;

namespace Valdaro.Core {
    public class NotificationsLibrary : GenericContentLibrary<Notification, NotifcationConstants> {
        [UsedImplicitly] [UnityEngine.SerializeField] private List<Notification> _notifications;

        protected override List<Notification> Contents => _notifications;
    }
}
