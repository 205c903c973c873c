// Part of the launcher that stands in for the phone (Android host): starts the app's process as Android does
// (the [Application] class, then the launcher activity through its lifecycle) on this thread, which becomes the UI thread.
using Android.StandIn;
using Microsoft.Maui;
using Microsoft.Maui.Dispatching;
using MauiApplicationModel = Microsoft.Maui.Controls.Application;

namespace Lorvevo.Launcher
{
    public sealed class Phone
    {
        readonly Type _applicationType, _activityType;

        /// <summary>A phone for the app's MauiApplication and launcher activity (MainApplication, MainActivity).</summary>
        public Phone(Type applicationType, Type activityType)
        {
            _applicationType = applicationType;
            _activityType = activityType;
            Commands.Back = PressBack;
        }

        public Commands Commands { get; } = new();
        public Android.App.Application AndroidApplication { get; private set; }
        public Android.App.Activity Activity { get; private set; }
        public MauiApplicationModel App => MauiApplicationModel.Current;
        public bool InBackground { get; private set; }
        public bool Closed => Activity == null || Activity.IsDestroyed;

        /// <summary>Process start: Application.OnCreate (MauiProgram.CreateMauiApp, App), then, as on a phone, right away the
        /// activity's OnCreate, OnStart, OnResume; returns app errors and the first screen once the app is idle.</summary>
        public string Start()
        {
            UiDispatcher.Main.Attach();
            var app = (Android.App.Application)Activator.CreateInstance(_applicationType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
            AndroidApplication = AndroidHost.StartApplication(app);
            // MauiApplication's part on a phone: resolve the application (App's constructor runs)
            if (MauiApplicationModel.Current == null && app is MauiApplication maui) maui.Services.GetService(typeof(IApplication));
            Activity = AndroidHost.Start((Android.App.Activity)Activator.CreateInstance(_activityType));
            // MauiAppCompatActivity's part: the window for App.MainPage, then Application.OnStart
            if (App != null && App.Windows.Count == 0) App.SendStart();
            return Commands.Pump() + Commands.Show();
        }

        public string Screen() => Commands.Show();

        /// <summary>One command line (Commands.Help); returns the screen afterwards.</summary>
        public string Run(string line)
        {
            var resumed = "";
            if (InBackground && !Closed && line?.Trim() is not ("quit" or "exit"))
            {
                InBackground = false;
                AndroidHost.Foreground(Activity);
                if (!HostDoes("OnStop")) App?.SendResume();
                resumed = Commands.Pump();
            }
            var result = Commands.Run(line);
            if (Commands.Quit) Stop();
            else if (Closed) result += "(the app closed)\n";
            else if (InBackground) result = "(back: the app went to the background; the next command brings it back)\n";
            return resumed + result;
        }

        /// <summary>The back button: the activity's OnBackPressed if the MAUI host layer has one, else MAUI's back (popups,
        /// modals, navigation); unhandled, the app goes to the background (OnPause, OnStop) as on Android 12+.</summary>
        bool PressBack()
        {
            if (HostDoes(nameof(Android.App.Activity.OnBackPressed)))
            {
                Activity.OnBackPressed();
                return true;
            }
            if (App?.SendBackButtonPressed() == true) return true;
            AndroidHost.Background(Activity);
            if (!HostDoes("OnStop")) App?.SendSleep();
            InBackground = true;
            return true;
        }

        // does the Android stand-in's MauiAppCompatActivity handle this callback itself (else the launcher does its part)
        static bool HostDoes(string method) => typeof(MauiAppCompatActivity).GetMethod(method,
            System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.DeclaringType == typeof(MauiAppCompatActivity);

        /// <summary>The user closes the app: OnPause, OnStop, OnDestroy.</summary>
        public void Stop()
        {
            if (Closed) return;
            AndroidHost.Destroy(Activity);
            Commands.Pump(50, TimeSpan.FromSeconds(5));
        }
    }
}
