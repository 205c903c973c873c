/*
 * Implements ILogger by writing each entry to logcat and, when built with a Context, storing the
 * latest value for each key in private shared preferences.
 */
using Android.Content;
using Android.Util;
using Lorvevo.Logger;
using Lorvevo.Services;

namespace Lorvevo.Maui.Droid.Services
{
    public class Logger_droid : ILogger
    {
        private Context _context = null;
        private ISharedPreferencesEditor _editor;

        public Logger_droid() { }

        /// <summary>
        /// Mode 0 opens the preferences privately; the parameterless constructor leaves the editor
        /// null, so that logger writes to logcat only.
        /// </summary>
        public Logger_droid(Context context)
        {
            _context = context;
            var shared = _context.GetSharedPreferences("MyPreferences", 0);
            _editor = shared.Edit();
        }

        public void Log(string key, string value)
        {
            Android.Util.Log.Debug("SyncFoldersWorker", "** " + key + ": " + value);
            // Each key keeps only its most recent value; Commit writes synchronously on every
            // call.
            _editor?.PutString(key, value);
            _editor?.Commit();
        }
    }
}
