// Stand-ins for Microsoft.AppCenter (Analytics/Crashes log what they are given), Plugin.Maui.Audio (plays nothing),
// CommunityToolkit.Maui and PanCardView (the builder hooks and the namespaces the app imports).
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

namespace Microsoft.AppCenter
{
    public enum LogLevel { Verbose = 2, Debug, Info, Warn, Error, Assert, None = 99 }

    public static class AppCenter
    {
        /// <summary>Everything the app gave AppCenter, one line each (also written to standard error).</summary>
        public static List<string> Log { get; } = new();
        public static bool Configured { get; private set; }
        public static LogLevel LogLevel { get; set; } = LogLevel.Assert;
        public static string UserId { get; private set; }
        internal static void Write(string line) { lock (Log) Log.Add(line); Console.Error.WriteLine("APPCENTER " + line); }
        /// <summary>
        /// Nothing is sent anywhere: the app secret is dropped and the call only sets Configured
        /// and logs the service names, unlike AppCenter, which starts the services against its
        /// backend.
        /// </summary>
        public static void Start(string appSecret, params Type[] services) { Configured = true; Write($"start services={string.Join(",", services.Select(s => s.Name))}"); }
        public static void Start(params Type[] services) => Start(null, services);
        public static void Configure(string appSecret) => Configured = true;
        public static void SetUserId(string userId) { UserId = userId; Write($"user {userId}"); }
        public static Task<bool> IsEnabledAsync() => Task.FromResult(Configured);
        /// <summary>
        /// Ignored here, and IsEnabledAsync reports only whether Start or Configure ran; AppCenter
        /// turns the SDK on or off with this.
        /// </summary>
        public static Task SetEnabledAsync(bool enabled) => Task.CompletedTask;
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        static string Props(IDictionary<string, string> p) => p == null ? "" : " " + string.Join(" ", p.Select(kv => $"{kv.Key}={kv.Value}"));
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) => AppCenter.Write($"event {name}{Props(properties)}");
        public static Task<bool> IsEnabledAsync() => Task.FromResult(true);
        public static Task SetEnabledAsync(bool enabled) => Task.CompletedTask;
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class ErrorAttachmentLog
    {
        public string Text { get; private set; }
        public string FileName { get; private set; }
        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName) => new() { Text = text, FileName = fileName };
        public static ErrorAttachmentLog AttachmentWithBinary(byte[] data, string fileName, string contentType) => new() { FileName = fileName };
    }

    public static class Crashes
    {
        /// <summary>
        /// Attachments are dropped and nothing leaves the process; only the type, message and
        /// properties are logged.
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
            => AppCenter.Write($"error {exception?.GetType().Name}: {exception?.Message}" + (properties == null ? "" : " " + string.Join(" ", properties.Select(kv => $"{kv.Key}={kv.Value}"))));
        public static Task<bool> HasCrashedInLastSessionAsync() => Task.FromResult(false);
        public static Task<bool> IsEnabledAsync() => Task.FromResult(true);
        public static Task SetEnabledAsync(bool enabled) => Task.CompletedTask;
        public static void GenerateTestCrash() => throw new InvalidOperationException("Test crash");
    }
}

namespace Plugin.Maui.Audio
{
    public class AudioPlayerOptions { }

    public interface IAudioPlayer : IDisposable
    {
        double Duration { get; }
        double CurrentPosition { get; }
        double Volume { get; set; }
        double Balance { get; set; }
        double Speed { get; set; }
        bool IsPlaying { get; }
        bool Loop { get; set; }
        bool CanSeek { get; }
        event EventHandler PlaybackEnded;
        void Play();
        void Pause();
        void Stop();
        void Seek(double position);
    }

    public interface IAudioManager
    {
        IAudioPlayer CreatePlayer(Stream audioStream, AudioPlayerOptions options = null);
        IAudioPlayer CreatePlayer(string fileName, AudioPlayerOptions options = null);
    }

    /// <summary>A player that plays nothing: it only keeps its state.</summary>
    public sealed class SilentAudioPlayer : IAudioPlayer
    {
        public double Duration => 0;
        public double CurrentPosition { get; private set; }
        public double Volume { get; set; } = 1;
        public double Balance { get; set; }
        public double Speed { get; set; } = 1;
        public bool IsPlaying { get; private set; }
        public bool Loop { get; set; }
        public bool CanSeek => true;
        public event EventHandler PlaybackEnded;
        public void Play() => IsPlaying = true;
        public void Pause() => IsPlaying = false;
        public void Stop() { var was = IsPlaying; IsPlaying = false; CurrentPosition = 0; if (was) PlaybackEnded?.Invoke(this, EventArgs.Empty); }
        public void Seek(double position) => CurrentPosition = position;
        public void Dispose() => IsPlaying = false;
    }

    public class AudioManager : IAudioManager
    {
        public static IAudioManager Current { get; set; } = new AudioManager();
        /// <summary>
        /// Both overloads ignore the stream or file name and return a player whose Duration is
        /// always 0, unlike Plugin.Maui.Audio, which decodes and plays the audio.
        /// </summary>
        public IAudioPlayer CreatePlayer(Stream audioStream, AudioPlayerOptions options = null) => new SilentAudioPlayer();
        public IAudioPlayer CreatePlayer(string fileName, AudioPlayerOptions options = null) => new SilentAudioPlayer();
    }

    public static class AudioBuilderExtensions
    {
        public static MauiAppBuilder AddAudio(this MauiAppBuilder builder) { builder.Services.AddSingleton(AudioManager.Current); return builder; }
    }
}

namespace CommunityToolkit.Maui
{
    public class Options { public void SetShouldSuppressExceptionsInConverters(bool value) { } public void SetShouldSuppressExceptionsInBehaviors(bool value) { } }

    public static class AppBuilderExtensions
    {
        /// <summary>
        /// The delegate gets a fresh Options whose setters do nothing, so no toolkit setting takes
        /// effect here.
        /// </summary>
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder, Action<Options> options = null) { options?.Invoke(new Options()); return builder; }
    }
}

// Namespaces the app imports without using a type from them (an internal marker keeps each one).
namespace CommunityToolkit.Maui.Core { static class NamespaceMarker { } }
namespace CommunityToolkit.Maui.Core.Primitives { static class NamespaceMarker { } }
namespace CommunityToolkit.Maui.Core.Extensions { static class NamespaceMarker { } }
namespace CommunityToolkit.Maui.Views { static class NamespaceMarker { } }
namespace CommunityToolkit.Maui.Behaviors { static class NamespaceMarker { } }
namespace CommunityToolkit.Maui.Animations { static class NamespaceMarker { } }
namespace CommunityToolkit.Maui.Extensions { static class NamespaceMarker { } }
namespace CommunityToolkit.Maui.Interfaces { static class NamespaceMarker { } }

namespace PanCardView
{
    public static class MauiAppBuilderExtensions
    {
        public static MauiAppBuilder UseCardsView(this MauiAppBuilder builder) => builder;
    }
}
