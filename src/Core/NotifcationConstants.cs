/*
 * Empty serializable type that fills the constants slot of NotificationsLibrary.
 */
using System;

namespace Valdaro.Core {
    [Serializable]
    public class NotifcationConstants {
        
    }
}
