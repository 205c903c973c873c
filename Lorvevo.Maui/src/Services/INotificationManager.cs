/*
 * Contract for local and push notifications, with two default methods built on
 * ShowSyncProgressNotification and ShowNotification.
 */
using Lorvevo.Core.Resources;
using Lorvevo.Events;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Lorvevo.Services
{
    public interface INotificationManager
    {
        event EventHandler<NotificationEventArgs> NotificationReceived;

        void Initialize();

        bool HasPermission();

        void CloseAllNotifications();

        Task ShowSyncProgressNotification(string title, double progress, string message, int countErrors, int countTotal, int countDone, bool mustUpdate);

        int ShowNotification(string title, string message, bool reuseNotification);

        void ReceiveNotification(int notificationType);

        int ShowPushNotification(string title, string message, IDictionary<string, string> data = null);

        // Progression des transferts : value / max (nombre ou pourcentage selon les préférences)
        void UpdateNotification(bool mustUpdate, double progress, int value, int max)
        {
            // The returned task is discarded, so callers don't wait and its exceptions go
            // unobserved. value is passed as the done count and max as the total, with no message
            // and zero errors.
            _ = ShowSyncProgressNotification(CommonStrings.notification_in_progress, progress, null, 0, max, value, mustUpdate);
        }

        void NotifyTransfersFinished()
        {
            // Asks to reuse the existing notification rather than add one; the returned id is
            // dropped.
            ShowNotification(CommonStrings.notification_backup, CommonStrings.notification_finished, true);
        }
    }
}
