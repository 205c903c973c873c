/*
 * Checks and requests photo and video read permissions, including partial user-selected access on
 * Android 14 and later. RequestMediaPermission waits on a static completion source that
 * SetPermissionResult completes from the grant results, so those results must arrive in the order
 * the permissions were requested.
 */
using System;
using Android;
using Android.Content.PM;
using Android.OS;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Lorvevo.Services;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;


namespace Lorvevo.Maui.Droid.Services
{
    public class PermissionsManager : IPermissionsManager
    {
        /// <summary>
        /// Passed to RequestPermissions to identify this request's result.
        /// </summary>
        public const int REQUEST_CODE = 999137;
        static TaskCompletionSource<bool> tcsRequestPermission;

        /// <summary>
        /// Full access needs the first two results, images and video, granted; otherwise a granted
        /// third entry, the user-selected permission on Android 14 and later, also counts. For
        /// example [Denied, Denied, Granted] gives true and [Granted, Denied] gives false. Does
        /// nothing when no request is pending.
        /// </summary>
        public static void SetPermissionResult(Permission[] grantsResult)
        {
            tcsRequestPermission?.TrySetResult((grantsResult.Length > 1 && grantsResult[0] == Permission.Granted && grantsResult[1] == Permission.Granted)
                || (grantsResult.Length > 2 && grantsResult[2] == Permission.Granted));
        }

        /// <summary>
        /// True with image access, or on Android 14 and later with user-selected access alone.
        /// </summary>
        public bool HasMediaPermission()
        {
            bool perm = ContextCompat.CheckSelfPermission(Android.App.Application.Context, Manifest.Permission.ReadMediaImages) ==
                    Permission.Granted;
            if (OperatingSystem.IsAndroidVersionAtLeast(34))
            {
                perm = perm || ContextCompat.CheckSelfPermission(Android.App.Application.Context, Manifest.Permission.ReadMediaVisualUserSelected) ==
                    Permission.Granted;
            }
            return perm;
        }

        public bool HasPartialMediaPermission()
        {
            return OperatingSystem.IsAndroidVersionAtLeast(34) && ContextCompat.CheckSelfPermission(Android.App.Application.Context,
                Manifest.Permission.ReadMediaVisualUserSelected) == Permission.Granted;
        }

        public async Task<bool> RequestMediaPermission()
        {
            string[] permissions;
            // On Android 14 and later the user-selected permission is requested too, so the user
            // can grant partial access.
            if (OperatingSystem.IsAndroidVersionAtLeast(34))
            {
                permissions = new string[] { Manifest.Permission.ReadMediaImages, Manifest.Permission.ReadMediaVideo, Manifest.Permission.ReadMediaVisualUserSelected };
            }
            else
            {
                permissions = new string[] { Manifest.Permission.ReadMediaImages, Manifest.Permission.ReadMediaVideo };
            }

            ActivityCompat.RequestPermissions(MainActivity.Current, permissions, REQUEST_CODE);

            // Cancel old request if exists
            tcsRequestPermission?.TrySetResult(false);

            // Request new one
            tcsRequestPermission = new TaskCompletionSource<bool>();
            // Completes when SetPermissionResult runs; a newer request completes this one with
            // false.
            return await tcsRequestPermission.Task;
        }
    }
}
