/*
 * GetPrePermissionRequest returns a QueuedNotification, which ConsumeQueuedNotification takes back
 * together with a bool response.
 */
using Fox.Helpers;

namespace Valdaro.Services
{
    public interface INotificationManager
    {
        bool CanShowPrePermissionPopup { get; }
        QueuedNotification GetPrePermissionRequest();
        void ConsumeQueuedNotification(QueuedNotification request, bool response);
        void Reset();
    }
}
