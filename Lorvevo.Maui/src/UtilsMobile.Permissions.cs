/*
 * Gallery access is checked through an injected IPermissionsManager, contacts and notifications
 * through MAUI Permissions, and exact alarms through the Android AlarmManager. The exact-alarm
 * request shares _tcsAlarm with AlarmPermissionsClosed: the first awaits it and the second
 * completes it. Whatever handles the return from the settings screen must therefore call
 * AlarmPermissionsClosed, or the request keeps waiting. Contact loading and error toasts also go
 * through App.
 */
using System;
using Lorvevo.Models;
using Lorvevo.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DeviceContact = Microsoft.Maui.ApplicationModel.Communication.Contact;

namespace Lorvevo
{
    public static partial class UtilsMobile
    {
        /// <summary>
        /// Holds the pending exact-alarm request. It is swapped atomically, so each waiter is
        /// completed by exactly one caller.
        /// </summary>
        private static TaskCompletionSource<bool> _tcsAlarm;

        /// <summary>
        /// Resolved again on each access. It is null when App.Services is unset or has no manager,
        /// and then the three gallery helpers report no access.
        /// </summary>
        private static IPermissionsManager PermissionsManager => App.Services?.GetService<IPermissionsManager>();

        // Galerie : vrai si l'accès est accordé, demandé d'abord si request
        public static async Task<bool> CheckPermissions(bool request)
        {
            var manager = PermissionsManager;
            if (manager == null)
                return false;

            if (manager.HasMediaPermission())
                return true;

            // Without request, a missing permission simply returns false; with it, the outcome of
            // the request decides.
            return request && await manager.RequestMediaPermission();
        }

        public static Task<bool> HasGalleryPermissions()
        {
            return Task.FromResult(PermissionsManager?.HasMediaPermission() == true);
        }

        // Bouton "Autoriser" tant que l'accès à toute la galerie manque
        public static bool ShouldShowGalleryPermissions()
        {
            var manager = PermissionsManager;
            // Partial access still shows the button, the same as no access.
            return manager != null && (!manager.HasMediaPermission() || manager.HasPartialMediaPermission());
        }

        public static Task<bool> CheckContactsPermissions(bool request)
        {
            return CheckPermission<Permissions.ContactsRead>(request);
        }

        public static Task<bool> CheckNotificationsPermissions(bool request)
        {
            return CheckPermission<Permissions.PostNotifications>(request);
        }

        private static async Task<bool> CheckPermission<T>(bool request) where T : Permissions.BasePermission, new()
        {
            var status = await Permissions.CheckStatusAsync<T>();
            // Asks only when the permission is not already granted and the caller allows it. Any
            // status other than Granted yields false.
            if (status != PermissionStatus.Granted && request)
            {
                status = await Permissions.RequestAsync<T>();
            }

            return status == PermissionStatus.Granted;
        }

        // Alarmes exactes (Android 12+) : l'écran système s'ouvre, la demande se termine quand il se ferme (AlarmPermissionsClosed)
        public static async Task<bool> CheckAlarmPermissions(bool request)
        {
            var alarmManager = (Android.App.AlarmManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.AlarmService);
            // Before Android 12 (API 31) no grant is needed. The short-circuit also keeps
            // CanScheduleExactAlarms from being called on older versions.
            if (!OperatingSystem.IsAndroidVersionAtLeast(31) || alarmManager.CanScheduleExactAlarms())
                return true;

            var activity = Platform.CurrentActivity;
            if (!request || activity == null)
                return false;

            var tcs = new TaskCompletionSource<bool>();
            // An earlier request that is still waiting is released with false, so its await does
            // not hang.
            Interlocked.Exchange(ref _tcsAlarm, tcs)?.TrySetResult(false);
            activity.StartActivityForResult(new Android.Content.Intent(Android.Provider.Settings.ActionRequestScheduleExactAlarm,
                Android.Net.Uri.Parse("package:" + activity.PackageName)), 6669991);
            // The task's value is ignored. The real answer is read again from AlarmManager once
            // the screen has closed.
            await tcs.Task;
            return alarmManager.CanScheduleExactAlarms();
        }

        public static void AlarmPermissionsClosed()
        {
            Interlocked.Exchange(ref _tcsAlarm, null)?.TrySetResult(true);
        }

        public static async Task<List<DeviceContact>> GetDeviceContacts(bool forceRefresh, CancellationToken ct)
        {
            var contacts = await App.GetDeviceContacts(forceRefresh);
            // Cancellation is checked only after loading has finished, and then the result is
            // null. A null list from App becomes an empty one.
            return ct.IsCancellationRequested ? null : contacts ?? new List<DeviceContact>();
        }

        public static void ShowResponseError<T>(ResponseResultGeneric<T> response, string fallback = null)
        {
            App.Services?.GetService<IToaster>()?.ShowError(GetResponseErrorMessage(response, fallback));
        }
    }
}
