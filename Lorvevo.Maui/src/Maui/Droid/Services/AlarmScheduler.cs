/*
 * Schedules and cancels a single exact wake-up alarm that broadcasts to AlarmReceiver, and
 * computes the next run time. Every call builds the same PendingIntent, so cancel and set address
 * the same alarm. The alarm is cleared when there are no user preferences, when sync mode is off,
 * when the background setting is off, or when periodicity is manual.
 */
using Android.App;
using Android.Content;
using Lorvevo.Models.Database;
using System;
using Application = Android.App.Application;

namespace Lorvevo.Maui.Droid.Services
{
    // Alarme de la sauvegarde en arrière-plan (AlarmReceiver -> ForegroundSyncService), selon la périodicité choisie
    public class AlarmScheduler
    {
        /// <summary>
        /// Settings key for background sync; treated as on when never stored.
        /// </summary>
        public const string BACKGROUND_SYNC_KEY = "background_sync";

        // reset : l'heure ou les réglages ont changé, l'alarme en place est remplacée
        public void ScheduleForegroundSync(bool reset)
        {
            var alarmManager = (AlarmManager)Application.Context.GetSystemService(Context.AlarmService);
            var pendingIntent = GetPendingIntent();
            if (reset)
                alarmManager.Cancel(pendingIntent);

            var prefs = App.CurrentUserPrefs;
            if (prefs == null || !prefs.SyncModeOn || !App.AppSettings.Get(BACKGROUND_SYNC_KEY, true) || prefs.SyncPeriodicity == PeriodicityEnum.MANUAL)
            {
                alarmManager.Cancel(pendingIntent);
                return;
            }

            var next = GetNextSyncTime(prefs.SyncPeriodicity, prefs.BackupTime ?? UserPreferences.GetDefaultBackupTime(), DateTime.Now);
            // A one-shot, wall-clock alarm that may fire in idle mode. The local time is converted
            // to Unix milliseconds using the device's current offset.
            alarmManager.SetExactAndAllowWhileIdle(AlarmType.RtcWakeup, new DateTimeOffset(next).ToUnixTimeMilliseconds(), pendingIntent);
        }

        public void CancelForegroundSync()
        {
            ((AlarmManager)Application.Context.GetSystemService(Context.AlarmService)).Cancel(GetPendingIntent());
        }

        // BackupTime : l'heure, et le jour de la semaine (hebdomadaire) ou du mois (mensuel) dans ses jours
        public static DateTime GetNextSyncTime(PeriodicityEnum periodicity, TimeSpan backupTime, DateTime now)
        {
            // Seconds and the day part are dropped from the time of day.
            var time = new TimeSpan(backupTime.Hours, backupTime.Minutes, 0);
            DateTime next;
            switch (periodicity)
            {
                case PeriodicityEnum.WEEKLY:
                    // DayOfWeek counts from Sunday as 0. Target 1 (Monday) on a Wednesday (3)
                    // gives (1 - 3 + 7) % 7 = 5 days ahead. On the same day with the time already
                    // passed, it moves a week on.
                    next = now.Date.AddDays(((backupTime.Days % 7) - (int)now.DayOfWeek + 7) % 7) + time;
                    return next > now ? next : next.AddDays(7);
                case PeriodicityEnum.MONTHLY:
                    // Clamped to 28 so the day exists in every month: 31 becomes 28, and 0 becomes
                    // 1.
                    int day = Math.Clamp(backupTime.Days, 1, 28);
                    next = new DateTime(now.Year, now.Month, day) + time;
                    return next > now ? next : next.AddMonths(1);
                case PeriodicityEnum.DAILY:
                    next = now.Date + time;
                    return next > now ? next : next.AddDays(1);
                default:
                    // Any other periodicity runs one hour from now.
                    return now.AddHours(1);
            }
        }

        private static PendingIntent GetPendingIntent()
        {
            var intent = new Intent(Application.Context, typeof(AlarmReceiver));
            // The fixed request code 0 and the same intent yield the matching PendingIntent every
            // time.
            return PendingIntent.GetBroadcast(Application.Context, 0, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
        }
    }
}
