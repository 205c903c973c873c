// Stand-in for FFImageLoading.Maui (image loading with caches): an image service that records its configuration and
// keeps a disk-cache folder under the app's cache directory; CachedImage/SvgCachedImage are plain image views.
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;
using FFImageLoading.Cache;
using FFImageLoading.Config;
using FFImageLoading.Work;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace FFImageLoading
{
    public interface IImageService
    {
        Configuration Config { get; }
        IDiskCache DiskCache { get; }
        bool ExitTasksEarly { get; }
        void Initialize(Configuration configuration);
        TaskParameter LoadUrl(string url, TimeSpan? cacheDuration = null);
        TaskParameter LoadFile(string filepath);
        void InvalidateMemoryCache();
        Task InvalidateDiskCacheAsync();
        void CancelWorkForView(object view);
        void SetExitTasksEarly(bool exitTasksEarly);
        void SetPauseWork(bool pauseWork, bool cancelExisting = false);
    }

    public class ImageService : IImageService
    {
        public Configuration Config { get; private set; } = new();
        public IDiskCache DiskCache => Config.DiskCache ??= new SimpleDiskCache(Path.Combine(Microsoft.Maui.Storage.FileSystem.CacheDirectory, "ffimageloading"));
        public bool ExitTasksEarly { get; private set; }
        public bool Initialized { get; private set; }
        public int MemoryCacheInvalidations { get; private set; }
        public void Initialize(Configuration configuration) { Config = configuration ?? new(); Initialized = true; }
        public TaskParameter LoadUrl(string url, TimeSpan? cacheDuration = null) => new(this, url) { CacheDuration = cacheDuration };
        public TaskParameter LoadFile(string filepath) => new(this, filepath);
        /// <summary>
        /// Only counts calls: no memory cache exists in this stub, unlike FFImageLoading, where
        /// this clears the in-memory image cache.
        /// </summary>
        public void InvalidateMemoryCache() => MemoryCacheInvalidations++;
        public Task InvalidateDiskCacheAsync() => DiskCache.ClearAsync();
        /// <summary>
        /// Does nothing in this stub; FFImageLoading cancels the pending load for that view.
        /// </summary>
        public void CancelWorkForView(object view) { }
        public void SetExitTasksEarly(bool exitTasksEarly) => ExitTasksEarly = exitTasksEarly;
        /// <summary>
        /// Both arguments are ignored here; in FFImageLoading this pauses or resumes queued work
        /// and can cancel what is running.
        /// </summary>
        public void SetPauseWork(bool pauseWork, bool cancelExisting = false) { }
    }

    public interface ITransformation { string Key { get; } }
}

namespace FFImageLoading.Work
{
    public class TaskParameter(IImageService service, string path)
    {
        public IImageService Service { get; } = service;
        public string Path { get; } = path;
        public TimeSpan? CacheDuration { get; set; }
        public int RetryCount { get; private set; }
        public int RetryDelayInMs { get; private set; }
        public int DownSampleWidth { get; private set; }
        public int DownSampleHeight { get; private set; }
        public List<ITransformation> Transformations { get; } = new();
        public TaskParameter Retry(int repeat = 0, int millisecondDelay = 0) { RetryCount = repeat; RetryDelayInMs = millisecondDelay; return this; }
        public TaskParameter DownSample(int width = 0, int height = 0) { DownSampleWidth = width; DownSampleHeight = height; return this; }
        public TaskParameter Transform(ITransformation transformation) { Transformations.Add(transformation); return this; }
    }
}

namespace FFImageLoading.Cache
{
    public interface IDiskCache
    {
        Task AddToSavingQueueIfNotExistsAsync(string key, byte[] bytes, TimeSpan duration);
        Task RemoveAsync(string key);
        Task ClearAsync();
        Task<bool> ExistsAsync(string key);
        Task<Stream> TryGetStreamAsync(string key);
    }

    /// <summary>A folder of cached files, one per key.</summary>
    public class SimpleDiskCache(string folder) : IDiskCache
    {
        string FileOf(string key) => Path.Combine(Directory.CreateDirectory(folder).FullName, Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(key))));
        /// <summary>
        /// Writes at once and ignores duration, so entries here never expire; FFImageLoading queues
        /// the write and keeps the entry only for that duration.
        /// </summary>
        public async Task AddToSavingQueueIfNotExistsAsync(string key, byte[] bytes, TimeSpan duration) { if (!File.Exists(FileOf(key))) await File.WriteAllBytesAsync(FileOf(key), bytes); }
        public Task RemoveAsync(string key) { File.Delete(FileOf(key)); return Task.CompletedTask; }
        public Task ClearAsync() { if (Directory.Exists(folder)) foreach (var f in Directory.GetFiles(folder)) File.Delete(f); return Task.CompletedTask; }
        public Task<bool> ExistsAsync(string key) => Task.FromResult(File.Exists(FileOf(key)));
        public Task<Stream> TryGetStreamAsync(string key) => Task.FromResult<Stream>(File.Exists(FileOf(key)) ? File.OpenRead(FileOf(key)) : null);
    }
}

namespace FFImageLoading.Config
{
    public class Configuration
    {
        public HttpClient HttpClient { get; set; }
        public int HttpHeadersTimeout { get; set; } = 15;
        public int HttpReadTimeout { get; set; } = 30;
        public bool ClearMemoryCacheOnOutOfMemory { get; set; } = true;
        public TimeSpan DiskCacheDuration { get; set; } = TimeSpan.FromDays(30);
        public bool TryToReadDiskCacheDurationFromHttpHeaders { get; set; } = true;
        public bool ExecuteCallbacksOnUIThread { get; set; }
        public bool FadeAnimationEnabled { get; set; } = true;
        public bool VerboseLogging { get; set; }
        public int MaxMemoryCacheSize { get; set; }
        public IDiskCache DiskCache { get; set; }
    }
}

namespace FFImageLoading.Helpers
{
    /// <summary>Resolves services from the app's container (set when the MauiApp is built).</summary>
    public static class ServiceHelper
    {
        public static IServiceProvider Services { get; set; }
        public static T GetService<T>() => Services is { } s ? (T)s.GetService(typeof(T)) : default;
    }
}

namespace FFImageLoading.Transformations
{
    public abstract class TransformationBase : ITransformation { public virtual string Key => GetType().Name; }
    public class CircleTransformation : TransformationBase { }
    public class RoundedTransformation(double radius) : TransformationBase { public double Radius { get; } = radius; }
}

namespace FFImageLoading.Maui
{
    public class CachedImageEvents { public class SuccessEventArgs : EventArgs { } public class ErrorEventArgs(Exception e) : EventArgs { public Exception Exception { get; } = e; } }

    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage), null);
        public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Microsoft.Maui.Aspect), typeof(CachedImage), Microsoft.Maui.Aspect.AspectFit);
        public static readonly BindableProperty LoadingPlaceholderProperty = BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage), null);
        public static readonly BindableProperty ErrorPlaceholderProperty = BindableProperty.Create(nameof(ErrorPlaceholder), typeof(ImageSource), typeof(CachedImage), null);
        public static readonly BindableProperty DownsampleToViewSizeProperty = BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);
        public static readonly BindableProperty DownsampleWidthProperty = BindableProperty.Create(nameof(DownsampleWidth), typeof(double), typeof(CachedImage), 0d);
        public static readonly BindableProperty DownsampleHeightProperty = BindableProperty.Create(nameof(DownsampleHeight), typeof(double), typeof(CachedImage), 0d);
        public static readonly BindableProperty CacheDurationProperty = BindableProperty.Create(nameof(CacheDuration), typeof(TimeSpan?), typeof(CachedImage), null);
        public static readonly BindableProperty FadeAnimationEnabledProperty = BindableProperty.Create(nameof(FadeAnimationEnabled), typeof(bool), typeof(CachedImage), true);
        public static readonly BindableProperty RetryCountProperty = BindableProperty.Create(nameof(RetryCount), typeof(int), typeof(CachedImage), 3);
        public static readonly BindableProperty RetryDelayProperty = BindableProperty.Create(nameof(RetryDelay), typeof(int), typeof(CachedImage), 250);
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Microsoft.Maui.Aspect Aspect { get => (Microsoft.Maui.Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
        public ImageSource LoadingPlaceholder { get => (ImageSource)GetValue(LoadingPlaceholderProperty); set => SetValue(LoadingPlaceholderProperty, value); }
        public ImageSource ErrorPlaceholder { get => (ImageSource)GetValue(ErrorPlaceholderProperty); set => SetValue(ErrorPlaceholderProperty, value); }
        public bool DownsampleToViewSize { get => (bool)GetValue(DownsampleToViewSizeProperty); set => SetValue(DownsampleToViewSizeProperty, value); }
        public double DownsampleWidth { get => (double)GetValue(DownsampleWidthProperty); set => SetValue(DownsampleWidthProperty, value); }
        public double DownsampleHeight { get => (double)GetValue(DownsampleHeightProperty); set => SetValue(DownsampleHeightProperty, value); }
        public TimeSpan? CacheDuration { get => (TimeSpan?)GetValue(CacheDurationProperty); set => SetValue(CacheDurationProperty, value); }
        public bool FadeAnimationEnabled { get => (bool)GetValue(FadeAnimationEnabledProperty); set => SetValue(FadeAnimationEnabledProperty, value); }
        public int RetryCount { get => (int)GetValue(RetryCountProperty); set => SetValue(RetryCountProperty, value); }
        public int RetryDelay { get => (int)GetValue(RetryDelayProperty); set => SetValue(RetryDelayProperty, value); }
        public List<ITransformation> Transformations { get; set; } = new();
        public event EventHandler<CachedImageEvents.SuccessEventArgs> Success;
        public event EventHandler<CachedImageEvents.ErrorEventArgs> Error;
        /// <summary>
        /// Raises Success at once without loading anything; in FFImageLoading this reloads the
        /// image from Source and raises Success or Error after the load.
        /// </summary>
        public void ReloadImage() => Success?.Invoke(this, new());
        /// <summary>
        /// Does nothing in this stub; FFImageLoading cancels the image's current load.
        /// </summary>
        public void Cancel() { }
        internal void RaiseError(Exception e) => Error?.Invoke(this, new(e));
    }

    public class SvgCachedImage : CachedImage
    {
        public Dictionary<string, string> ReplaceStringMap { get; set; }
    }

    public class SvgImageSource : ImageSource
    {
        public ImageSource ImageSource { get; }
        public int VectorWidth { get; }
        public int VectorHeight { get; }
        /// <summary>
        /// useDipUnits and replaceStringMap are dropped here, so no SVG is rendered or rewritten,
        /// unlike FFImageLoading, which uses them when drawing the vector image.
        /// </summary>
        public SvgImageSource(ImageSource imageSource, int vectorWidth, int vectorHeight, bool useDipUnits, Dictionary<string, string> replaceStringMap = null)
        { ImageSource = imageSource; VectorWidth = vectorWidth; VectorHeight = vectorHeight; }
        public static SvgImageSource FromResource(string resource, Assembly resolvingAssembly = null, int vectorWidth = 0, int vectorHeight = 0, bool useDipUnits = true, Dictionary<string, string> replaceStringMap = null)
            => new(ImageSource.FromResource(resource, resolvingAssembly ?? Assembly.GetCallingAssembly()), vectorWidth, vectorHeight, useDipUnits, replaceStringMap);
        public static SvgImageSource FromFile(string file, int vectorWidth = 0, int vectorHeight = 0, bool useDipUnits = true, Dictionary<string, string> replaceStringMap = null)
            => new(ImageSource.FromFile(file), vectorWidth, vectorHeight, useDipUnits, replaceStringMap);
        public override string ToString() => ImageSource?.ToString();
    }

    public static class MauiAppBuilderExtensions
    {
        /// <summary>Registers the image service and lets ServiceHelper resolve from the app's container.</summary>
        public static MauiAppBuilder UseFFImageLoading(this MauiAppBuilder builder)
        {
            builder.Services.AddSingleton<IImageService, ImageService>();
            builder.OnBuilt(sp => FFImageLoading.Helpers.ServiceHelper.Services = sp);
            return builder;
        }
    }
}
