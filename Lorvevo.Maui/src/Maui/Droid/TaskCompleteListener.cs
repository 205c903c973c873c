/*
 * Connects a Google Play services task to a .NET TaskCompletionSource, which
 * AndroidUtils.ToAwaitableTask creates for each task. When the task completes, the source is set
 * to cancelled, to the task's result, or to its exception. The checks run in that order, so
 * cancellation takes precedence over success or failure.
 */
using Android.Gms.Tasks;
using Java.Lang;
using System.Threading.Tasks;
using System;

namespace Lorvevo.Maui.Droid
{
    public class TaskCompleteListener : Java.Lang.Object, IOnCompleteListener
    {
        private readonly TaskCompletionSource<Java.Lang.Object> taskCompletionSource;

        public TaskCompleteListener(TaskCompletionSource<Java.Lang.Object> tcs)
        {
            taskCompletionSource = tcs;
        }

        public void OnComplete(Android.Gms.Tasks.Task task)
        {
            if (task.IsCanceled)
            {
                taskCompletionSource.SetCanceled();
            }
            else if (task.IsSuccessful)
            {
                taskCompletionSource.SetResult(task.Result);
            }
            else
            {
                taskCompletionSource.SetException(task.Exception);
            }
        }
    }
}
