using Android.Content;

using Google.Common.Util.Concurrent;
using Android.Gms.Tasks;
using Java.Lang;
using System;
using System.Threading.Tasks;

namespace Lorvevo.Maui.Droid
{
    public static class AndroidUtils
    {
        public const string NOTIFICATION_PROGRESS_FG_CHANNEL_ID = "progress_fg";
        public const string NOTIFICATION_PROGRESS_BG_CHANNEL_ID = "progress_bg";
        public const string NOTIFICATION_PUSH_CHANNEL_ID = "push_channel";
        public const string NOTIFICATION_SERVICE_CHANNEL_ID = "service_channel";

        /// <summary>
        /// Multiplies by the screen density; for example, 16 dp at density 2.0 gives 32 px.
        /// </summary>
        public static float ConvertDpToPx(Context context, float dp)
        {
            return dp * context.Resources.DisplayMetrics.Density;
        }

        public static float ConvertPxToDp(Context context, float px)
        {
            return px / context.Resources.DisplayMetrics.Density;
        }

        public static bool IsDarkMode(Context context)
        {
            // Only the NightYes bit is tested, so other UiMode bits such as the UI type do not
            // affect the result.
            var nightModeFlags =
                context.Resources.Configuration.UiMode &
                            Android.Content.Res.UiMode.NightYes;
            return nightModeFlags != 0;
        }

        /// <summary>
        /// Polls every 100 ms and returns once the future is done, cancelled or out of time. It
        /// never throws on timeout, so callers must check IsDone. A zero or negative limit returns
        /// at once.
        /// </summary>
        public static async System.Threading.Tasks.Task Wait(this IListenableFuture lf, double maxWaitSeconds)
        {
            DateTime startTime = DateTime.UtcNow;
            while (!lf.IsCancelled && !lf.IsDone && (DateTime.UtcNow - startTime).TotalSeconds < maxWaitSeconds)
            {
                await System.Threading.Tasks.Task.Delay(100);
            }
        }

        /// <summary>
        /// Bridges a Play services task to a .NET task. Success, cancellation and failure each map
        /// to the matching outcome through TaskCompleteListener.
        /// </summary>
        public static System.Threading.Tasks.Task<Java.Lang.Object> ToAwaitableTask(this Android.Gms.Tasks.Task task)
        {
            // Create a TaskCompletionSource with the expected result type
            var taskCompletionSource = new TaskCompletionSource<Java.Lang.Object>();

            // Add the completion listener to the task
            var listener = new TaskCompleteListener(taskCompletionSource);
            task.AddOnCompleteListener(listener);

            // Return the task from the TaskCompletionSource
            return taskCompletionSource.Task;
        }

        /// <summary>
        /// Both size methods read MainActivity.Current, so they need a current activity.
        /// </summary>
        public static int GetWithPixels()
        {


            int result = 0;
            // Check if the Android version is Android 11 or higher
            if (OperatingSystem.IsAndroidVersionAtLeast((int)Android.OS.BuildVersionCodes.R))
            {
                Android.Views.WindowMetrics metrics = MainActivity.Current.WindowManager.CurrentWindowMetrics;

                // Ignoring visibility means hidden system bars are still subtracted, so the value
                // stays the same when bars show or hide.
                var barsInsets = metrics.WindowInsets.GetInsetsIgnoringVisibility(Android.Views.WindowInsets.Type.SystemBars());
                // Example: 1080 bounds with a 126 px right navigation bar gives 954.
                result = (metrics.Bounds.Width() - barsInsets.Left - barsInsets.Right);
            }
            else
            {
                // Create a DisplayMetrics object to hold the metric values
                var metrics = new Android.Util.DisplayMetrics();

                // Get the metrics of the screen
                MainActivity.Current.WindowManager.DefaultDisplay.GetMetrics(metrics);

                // Return the width in pixels
                result = metrics.WidthPixels;
            }

            return result;
        }

        public static int GetHeightPixels()
        {
            // Initialize the result variable
            int result = 0;

            // Check if the Android version is Android 11 or higher
            if (OperatingSystem.IsAndroidVersionAtLeast((int)Android.OS.BuildVersionCodes.R))
            {
                Android.Views.WindowMetrics metrics = MainActivity.Current.WindowManager.CurrentWindowMetrics;

                var barsInsets = metrics.WindowInsets.GetInsetsIgnoringVisibility(Android.Views.WindowInsets.Type.SystemBars());
                // Example: 2400 bounds with a 63 px status bar and a 126 px navigation bar gives
                // 2211.
                result = metrics.Bounds.Height() - barsInsets.Top - barsInsets.Bottom;
            }
            else
            {
                // Create a DisplayMetrics object to hold the metric values
                var metrics = new Android.Util.DisplayMetrics();

                // Get the metrics of the screen
                MainActivity.Current.WindowManager.DefaultDisplay.GetMetrics(metrics);

                // Return the height in pixels
                result = metrics.HeightPixels;
            }

            return result;
        }

    }
}
