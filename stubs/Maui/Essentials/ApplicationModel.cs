// Stand-in for Microsoft.Maui.ApplicationModel (MAUI Essentials is not served here): AppTheme, MainThread (on the stand-in
// UI dispatcher), AppInfo, Launcher (records and prints the addresses it opens), Permissions (granted).
using System.Reflection;
using Microsoft.Maui.Dispatching;

namespace Microsoft.Maui.ApplicationModel
{
    public enum AppTheme { Unspecified, Light, Dark }

    public static class MainThread
    {
        public static bool IsMainThread => UiDispatcher.Main.IsUiThread;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread) action();
            else UiDispatcher.Main.Post(_ => action(), null);
        }

        public static Task InvokeOnMainThreadAsync(Action action) => InvokeOnMainThreadAsync(() => { action(); return true; });

        public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            if (IsMainThread) { try { return Task.FromResult(func()); } catch (Exception e) { return Task.FromException<T>(e); } }
            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            UiDispatcher.Main.Post(_ => { try { tcs.SetResult(func()); } catch (Exception e) { tcs.SetException(e); } }, null);
            return tcs.Task;
        }

        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => InvokeOnMainThreadAsync<object>(async () => { await funcTask(); return null; });

        public static async Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask) => await await InvokeOnMainThreadAsync<Task<T>>(funcTask);

        public static Task<SynchronizationContext> GetMainThreadSynchronizationContextAsync() => Task.FromResult<SynchronizationContext>(UiDispatcher.Main);
    }

    public enum AppPackagingModel { Packaged, Unpackaged }

    public static class AppInfo
    {
        static readonly AssemblyName Entry = Assembly.GetEntryAssembly()?.GetName();
        public static string Name { get; set; } = "Lorvevo";
        public static string PackageName { get; set; } = "com.lorvevo.app";
        public static Version Version { get; set; } = Entry?.Version ?? new Version(1, 0);
        public static string VersionString { get; set; } = Version.ToString(3);
        public static string BuildString { get; set; } = Version.Revision > 0 ? Version.Revision.ToString() : Version.Build.ToString();
        public static AppTheme RequestedTheme => Microsoft.Maui.Controls.Application.Current?.RequestedTheme ?? AppTheme.Light;
        public static AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
        /// <summary>
        /// Only prints a line; no settings screen opens.
        /// </summary>
        public static void ShowSettingsUI() => Console.WriteLine("OPEN app-settings:");
    }

    public enum BrowserLaunchMode { SystemPreferred, External }

    public static class Launcher
    {
        /// <summary>Every address the app asked to open, in order.</summary>
        public static List<string> Opened { get; } = new();

        public static Task<bool> CanOpenAsync(string uri) => Task.FromResult(Uri.TryCreate(uri, UriKind.Absolute, out _));
        public static Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(uri?.IsAbsoluteUri == true);
        public static Task<bool> OpenAsync(string uri) => OpenAsync(new Uri(uri));
        /// <summary>
        /// Unlike MAUI, this succeeds for every address, with no check for an app that can handle
        /// the scheme.
        /// </summary>
        public static Task<bool> OpenAsync(Uri uri)
        {
            var text = uri.ToString();
            lock (Opened) Opened.Add(text);
            Console.WriteLine($"OPEN {text}");
            return Task.FromResult(true);
        }
        public static async Task<bool> TryOpenAsync(string uri) => Uri.TryCreate(uri, UriKind.Absolute, out var u) && await OpenAsync(u);
        public static async Task<bool> TryOpenAsync(Uri uri) => uri?.IsAbsoluteUri == true && await OpenAsync(uri);
    }

    public static class Browser
    {
        /// <summary>
        /// launchMode is ignored; both overloads go through Launcher, so browser opens are recorded
        /// in Launcher.Opened too.
        /// </summary>
        public static Task<bool> OpenAsync(string uri, BrowserLaunchMode launchMode = BrowserLaunchMode.SystemPreferred) => Launcher.OpenAsync(uri);
        public static Task<bool> OpenAsync(Uri uri, BrowserLaunchMode launchMode = BrowserLaunchMode.SystemPreferred) => Launcher.OpenAsync(uri);
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted, Limited }

    /// <summary>Runtime permissions: the stand-in device grants every request (settable per permission type for tests).</summary>
    public static class Permissions
    {
        public static Dictionary<Type, PermissionStatus> Statuses { get; } = new();
        public abstract class BasePermission
        {
            public virtual Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(Statuses.TryGetValue(GetType(), out var s) ? s : PermissionStatus.Granted);
            public virtual Task<PermissionStatus> RequestAsync() => CheckStatusAsync();
            public virtual bool ShouldShowRationale() => false;
            /// <summary>
            /// Does nothing here; MAUI's EnsureDeclared throws when the permission is missing from
            /// the app manifest.
            /// </summary>
            public virtual void EnsureDeclared() { }
        }
        public class ContactsRead : BasePermission { }
        public class ContactsWrite : BasePermission { }
        public class StorageRead : BasePermission { }
        public class StorageWrite : BasePermission { }
        public class Photos : BasePermission { }
        public class Media : BasePermission { }
        public class Camera : BasePermission { }
        public class PostNotifications : BasePermission { }
        public class NetworkState : BasePermission { }
        public static Task<PermissionStatus> CheckStatusAsync<T>() where T : BasePermission, new() => new T().CheckStatusAsync();
        public static Task<PermissionStatus> RequestAsync<T>() where T : BasePermission, new() => new T().RequestAsync();
        public static bool ShouldShowRationale<T>() where T : BasePermission, new() => new T().ShouldShowRationale();
    }
}

// Namespaces that MAUI's implicit global usings name; the app uses no type from them (an internal marker keeps each one).
namespace Microsoft.Maui.ApplicationModel.DataTransfer { static class NamespaceMarker { } }
namespace Microsoft.Maui.Accessibility { static class NamespaceMarker { } }
namespace Microsoft.Maui.Authentication { static class NamespaceMarker { } }
namespace Microsoft.Maui.Media { static class NamespaceMarker { } }
namespace Microsoft.Maui.Devices.Sensors { static class NamespaceMarker { } }
