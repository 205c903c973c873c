/*
 * Posts Android notifications for transfer progress, transfer completion and push messages.
 * Channels are created on first use, which also fetches the system NotificationManager that the
 * posting methods rely on. The progress notification reuses one id, one RemoteViews and one
 * builder across calls and throttles updates, so rapid progress reports collapse into the latest
 * one; NotifyTransfersFinished clears that reused state. One-off notifications each take a fresh
 * id from a shared counter.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Widget;
using AndroidX.Core.App;
using Lorvevo.Core.Resources;
using Lorvevo.Events;
using Lorvevo.Models.Database;
using Lorvevo.Services;
using Application = Android.App.Application;

namespace Lorvevo.Maui.Droid.Services
{

    public class NotificationManager_droid : INotificationManager
    {
        /// <summary>
        /// The channel ids used by the builders here must match those registered in
        /// CreateNotificationChannels.
        /// </summary>
        const string defaultChannelId = "default";
        const string defaultChannelName = "Default";
        const string defaultChannelDescription = "The default channel for notifications";
        const string progressChannelName = "Progress";
        const string progressChannelDescription = "The channel for notifications with progress";
        const string pushChannelName = "PushChannel";
        const string pushChannelDescription = "The channel for push notifications";
        /// <summary>
        /// Also serves as the fixed notification id of the progress notification and as the
        /// starting value of _messageId.
        /// </summary>
        const int pendingIntentId = 0;
        public const string TypeKey = "NOTIFICATION_TYPE";

        bool _channelInitialized;
        Android.App.NotificationManager _manager;
        /// <summary>
        /// Incremented before each one-off notification, so those ids start at 1, above the
        /// progress id.
        /// </summary>
        private int _messageId = pendingIntentId;

        NotificationCompat.Builder _progressNotificationBuilder;
        RemoteViews _progressRemoteViews;
        /// <summary>
        /// Lets a newer progress call cancel an older one that is still waiting out the throttle.
        /// </summary>
        CancellationTokenSource _ctsNotification;
        /// <summary>
        /// Time of the last posted progress update, in UTC; MinValue means none yet, so the first
        /// call is not throttled.
        /// </summary>
        DateTime _dtLastProgressUpdate = DateTime.MinValue;

        public event EventHandler<NotificationEventArgs> NotificationReceived;

        public void Initialize()
        {
            CreateNotificationChannels();
        }

        /// <summary>
        /// Reports permission as granted without checking.
        /// </summary>
        public bool HasPermission()
        {
            return true;
        }

        /// <summary>
        /// Fetches the system manager again before cancelling, so this works even if channels were
        /// never created.
        /// </summary>
        public void CloseAllNotifications()
        {
            _manager = (Android.App.NotificationManager)Application.Context
                .GetSystemService(Application.NotificationService);
            _manager?.CancelAll();
        }

        /// <summary>
        /// When countTotal is 0, cancels any progress notification and shows nothing. Otherwise,
        /// calls that are not forced and arrive within 1.2 s of the last update are dropped, and
        /// every call waits in 100 ms steps until 350 ms have passed; a newer call arriving during
        /// that wait cancels this one, so only the latest state is posted. Example: a forced call
        /// 100 ms after an update waits about 300 ms, then posts unless another call supersedes it.
        /// </summary>
        public async Task ShowSyncProgressNotification(string title, double progress, string message,
            int countErrors, int countTotal, int countDone, bool mustUpdate)
        {
            if (!_channelInitialized)
            {
                CreateNotificationChannels();
            }
            try
            {
                if (countTotal == 0)
                {
                    _manager?.Cancel(pendingIntentId);
                    return;
                }

                // Throttle updates: if the update is forced or enough time has passed since the last update, we proceed.
                if (!mustUpdate && DateTime.UtcNow - _dtLastProgressUpdate < TimeSpan.FromMilliseconds(1200))
                {
                    return;
                }

                // Cancelling the previous source signals any earlier call still in the wait loop
                // below to give up.
                _ctsNotification?.Cancel();
                _ctsNotification = new CancellationTokenSource();
                CancellationToken ctNotification;
                try
                {
                    ctNotification = _ctsNotification.Token;
                }
                catch (ObjectDisposedException)
                {
                    // Token source has been disposed in another thread
                    return;
                }
                while (DateTime.UtcNow - _dtLastProgressUpdate < TimeSpan.FromMilliseconds(350))
                {
                    await Task.Delay(100);
                }

                if (ctNotification.IsCancellationRequested)
                {
                    return;
                }

                // Stamped before building, so calls arriving now measure their wait from this
                // update.
                _dtLastProgressUpdate = DateTime.UtcNow;

                // The custom view and its button intents are built once and afterwards only
                // updated; the Android 12 and later layout is chosen by API level.
                if (_progressRemoteViews == null)
                {
                    if (OperatingSystem.IsAndroidVersionAtLeast(31))
                    {
                        _progressRemoteViews = new RemoteViews(Application.Context.PackageName, Resource.Layout.fragment_notification_progress_31);
                    }
                    else
                    {
                        _progressRemoteViews = new RemoteViews(Application.Context.PackageName, Resource.Layout.fragment_notification_progress);
                    }
                    // Both broadcasts use request code 0 but differ in action, so Android keeps
                    // them as separate PendingIntents.
                    Intent intentPause = new Intent(Application.Context, typeof(NotificationActionReceiver)).SetAction("PAUSE_TRANSFERS");
                    Intent intentResume = new Intent(Application.Context, typeof(NotificationActionReceiver)).SetAction("RESUME_TRANSFERS");
                    intentPause.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
                    intentResume.SetFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
                    // Android 12 and later require an explicit mutability flag on PendingIntents.
                    PendingIntent pendingIntentPause = PendingIntent.GetBroadcast(Application.Context, 0, intentPause,
                    OperatingSystem.IsAndroidVersionAtLeast(31) ? PendingIntentFlags.Mutable : PendingIntentFlags.UpdateCurrent);
                    PendingIntent pendingIntentResume = PendingIntent.GetBroadcast(Application.Context, 0, intentResume,
                    OperatingSystem.IsAndroidVersionAtLeast(31) ? PendingIntentFlags.Mutable : PendingIntentFlags.UpdateCurrent);
                    _progressRemoteViews.SetOnClickPendingIntent(Resource.Id.IdBtnPause, pendingIntentPause);
                    _progressRemoteViews.SetOnClickPendingIntent(Resource.Id.IdBtnResume, pendingIntentResume);
                    _progressRemoteViews.SetTextViewText(Resource.Id.IdTvTitle, CommonStrings.notification_backup);
                }
                // Progress is a fraction from 0 to 1; for example 0.4567 shows 45% and sets the
                // bar to 456 of 1000.
                var strProgress = ((int)(progress * 100)).ToString() + "%";
                _progressRemoteViews.SetTextViewText(Resource.Id.IdTvPercentage, strProgress);
                _progressRemoteViews.SetProgressBar(Resource.Id.IdProgress, 1000, (int)(progress * 1000), false);
                var trState = App.TransferManager.State;
                // The run counts as in progress until progress reaches 1 and every item is either
                // done or failed.
                bool inProgress = progress < 1 || countDone + countErrors < countTotal;
                // Pause shows while the transfer manager is active and Resume while it is paused
                // or disabled, neither once the run is complete; Cancel appears only then.
                bool showPause = inProgress && (trState == TransferManagerState.Working || trState == TransferManagerState.InProgress || trState == TransferManagerState.Looking || trState == TransferManagerState.Waiting);
                bool showResume = inProgress && (trState == TransferManagerState.Paused || trState == TransferManagerState.Disabled);
                _progressRemoteViews.SetViewVisibility(Resource.Id.IdBtnPause, showPause ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone);
                _progressRemoteViews.SetViewVisibility(Resource.Id.IdBtnResume, showResume ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone);
                _progressRemoteViews.SetViewVisibility(Resource.Id.IdBtnCancel, inProgress ? Android.Views.ViewStates.Gone : Android.Views.ViewStates.Visible);
                _progressRemoteViews.SetTextViewText(Resource.Id.IdTvDetails, title);
                _progressRemoteViews.SetTextViewText(Resource.Id.IdTvCountDone, $"{countDone + countErrors} / {countTotal}");
                // Uses the singular label for one error and the plural above one; with no errors
                // the text is empty.
                string suffix = countErrors > 1 ? CommonStrings.notification_errors : CommonStrings.notification_error;
                _progressRemoteViews.SetTextViewText(Resource.Id.IdTvCountErrors,
                    countErrors > 0 ? $"{countErrors} {suffix}" : "");

                // The builder posts to the progress_fg channel, and tapping opens MainActivity
                // tagged as a transfer notification.
                if (_progressNotificationBuilder == null)
                {
                    // Create intent
                    Intent notificationIntent = new Intent(Application.Context, typeof(MainActivity));
                    notificationIntent.PutExtra(TypeKey, (int)NotificationType.Transfer);

                    // Uses the current activity as context when there is one, else the application
                    // context.
                    PendingIntent pendingIntent = PendingIntent.GetActivity(MainActivity.Current ?? Application.Context, 0, notificationIntent,
                    OperatingSystem.IsAndroidVersionAtLeast(31) ? PendingIntentFlags.Mutable | PendingIntentFlags.UpdateCurrent : PendingIntentFlags.UpdateCurrent);

                    _progressNotificationBuilder = new NotificationCompat.Builder(Application.Context, "progress_fg")
                    .SetContentIntent(pendingIntent)
                    .SetSmallIcon(Resource.Drawable.ic_stat_lorvevo)
                    .SetOnlyAlertOnce(true)
                    .SetOngoing(false)
                    .SetCustomContentView(_progressRemoteViews)
                    .SetCustomBigContentView(_progressRemoteViews);
                }
                if (progress >= 1)
                {
                    _progressNotificationBuilder.SetOngoing(false);
                }
                Console.WriteLine($"** NOTIFICATION: - Progress {progress} | ShowPause {showPause} | Percentage {strProgress}");
                // Posting with the same id replaces the previous progress notification in place.
                _manager.Notify(pendingIntentId, _progressNotificationBuilder.Build());
            }
            catch (Exception)
            {
                // Any failure discards the cached view and builder, so the next call rebuilds them
                // from scratch.
                _progressRemoteViews = null;
                _progressNotificationBuilder = null;
            }
        }

        /// <summary>
        /// Shows a one-off notification on the default channel with sound and vibration and returns
        /// its id; the id is returned even when posting failed and was only logged.
        /// </summary>
        public int ShowNotification(string title, string message, bool reuseNotification)
        {
            if (!_channelInitialized)
            {
                CreateNotificationChannels();
            }

            _messageId++;

            try
            {
                // Create intent
                Intent notificationIntent = new Intent(Application.Context, typeof(MainActivity));
                notificationIntent.PutExtra(TypeKey, (int)NotificationType.Transfer);
                // The new id also serves as the PendingIntent request code, so each notification
                // keeps its own one-shot intent.
                PendingIntent pendingIntent = PendingIntent.GetActivity(Application.Context, _messageId, notificationIntent,
                    OperatingSystem.IsAndroidVersionAtLeast(23) ? PendingIntentFlags.OneShot | PendingIntentFlags.Immutable : PendingIntentFlags.OneShot);

                // Create builder
                NotificationCompat.Builder b = new NotificationCompat.Builder(Application.Context, defaultChannelId)
                   .SetContentIntent(pendingIntent)
                   .SetSmallIcon(Resource.Drawable.ic_stat_lorvevo)
                   .SetDefaults((int)NotificationDefaults.Sound | (int)NotificationDefaults.Vibrate);
                // Content
                b.SetContentTitle(title)
                   .SetContentText(message);

                // Build notification
                var notification = b.Build();

                // Show notification
                _manager.Notify(_messageId, notification);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("NotificationManager.ShowNotification", ex);
            }

            return _messageId;
        }

        // Fin de la file : la notification de progression s'en va, celle de fin suit les préférences
        public void NotifyTransfersFinished()
        {
            // Cancelling the token stops a throttled update that is still waiting from posting
            // after the notification is removed; clearing the view and builder makes the next run
            // rebuild them.
            _ctsNotification?.Cancel();
            _manager?.Cancel(pendingIntentId);
            _progressRemoteViews = null;
            _progressNotificationBuilder = null;
            // The end notification is shown only when the preference is explicitly true; a missing
            // preferences object counts as off.
            if (App.CurrentUserPrefs?.NotifyTransfersEnd == true)
            {
                ShowNotification(CommonStrings.notification_backup, CommonStrings.notification_finished, true);
            }
        }

        /// <summary>
        /// Converts the raw value to NotificationType and raises NotificationReceived with a null
        /// sender.
        /// </summary>
        public void ReceiveNotification(int notificationType)
        {
            var args = new NotificationEventArgs((NotificationType)notificationType);
            NotificationReceived?.Invoke(null, args);
        }

        /// <summary>
        /// Fetches the system manager on every Android version, because the posting methods use it,
        /// and marks the channels as initialized even where none are created.
        /// </summary>
        void CreateNotificationChannels()
        {
            // Notification channels are new in API 26 (and not a part of the support library). There is no need
            // to create a notification channel on older versions of Android.
            _manager = (Android.App.NotificationManager)Application.Context
                .GetSystemService(Application.NotificationService);

            // Registers the default, progress_fg and push_channel channels used by this class's
            // builders, plus a service_channel with high importance.
            if (OperatingSystem.IsAndroidVersionAtLeast(26))
            {
                var channelNameJava = new Java.Lang.String(defaultChannelName);
                var channel = new NotificationChannel(defaultChannelId, channelNameJava, NotificationImportance.Default)
                {
                    Description = defaultChannelDescription
                };
                _manager.CreateNotificationChannel(channel);

                var channelProgressNameJava = new Java.Lang.String(progressChannelName);
                var channelProgress = new NotificationChannel("progress_fg", channelProgressNameJava, NotificationImportance.Default)
                {
                    Description = progressChannelDescription
                };
                _manager.CreateNotificationChannel(channelProgress);

                var channelPushNameJava = new Java.Lang.String(pushChannelName);
                var channelPush = new NotificationChannel("push_channel", channelPushNameJava, NotificationImportance.Default)
                {
                    Description = pushChannelDescription
                };
                _manager.CreateNotificationChannel(channelPush);

                var channelService = new NotificationChannel("service_channel", "Foreground Service Channel", NotificationImportance.High);
                _manager.CreateNotificationChannel(channelService);
            }

            _channelInitialized = true;
        }

        /// <summary>
        /// Follows the same flow as ShowNotification but posts on push_channel, with the intent
        /// tagged as a received push.
        /// </summary>
        public int ShowPushNotification(string title, string message, IDictionary<string, string> data = null)
        {
            if (!_channelInitialized)
            {
                CreateNotificationChannels();
            }

            try
            {
                _messageId++;

                // Create intent
                Intent notificationIntent = new Intent(Application.Context, typeof(MainActivity));
                notificationIntent.PutExtra(TypeKey, (int)NotificationType.PushReceived);
                PendingIntent pendingIntent = PendingIntent.GetActivity(Application.Context, _messageId, notificationIntent,
                    OperatingSystem.IsAndroidVersionAtLeast(23) ? PendingIntentFlags.OneShot | PendingIntentFlags.Immutable : PendingIntentFlags.OneShot);

                // Create builder
                NotificationCompat.Builder b = new NotificationCompat.Builder(Application.Context, "push_channel")
                   .SetContentIntent(pendingIntent)
                   .SetSmallIcon(Resource.Drawable.ic_stat_lorvevo)
                   .SetDefaults((int)NotificationDefaults.Sound | (int)NotificationDefaults.Vibrate);
                // Content
                b.SetContentTitle(title)
                   .SetContentText(message);

                // Build notification
                var notification = b.Build();

                // Show notification
                _manager.Notify(_messageId, notification);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("NotificationManager.ShowPushNotification", ex);
            }
            return _messageId;
        }
    }
}
