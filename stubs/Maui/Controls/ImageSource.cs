// Stand-in for Microsoft.Maui.Controls image sources (MAUI is not served here): plain data, nothing is loaded or drawn.
using System.Reflection;

namespace Microsoft.Maui.Controls
{
    public abstract class ImageSource : Element
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };

        public static ImageSource FromUri(Uri uri) => new UriImageSource { Uri = uri };

        /// <summary>
        /// The delegate runs at once on the calling thread when Stream is invoked, wrapped in a
        /// finished task, unlike MAUI, which runs it with Task.Run.
        /// </summary>
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = _ => Task.FromResult(stream()) };

        public static ImageSource FromStream(Func<CancellationToken, Task<Stream>> stream) => new StreamImageSource { Stream = stream };

        public static ImageSource FromResource(string resource, Assembly sourceAssembly = null) =>
            new StreamImageSource { Resource = resource, Stream = _ => Task.FromResult((sourceAssembly ?? Assembly.GetCallingAssembly()).GetManifestResourceStream(resource)) };

        public virtual bool IsEmpty => false;

        public static implicit operator ImageSource(string source) =>
            Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme != "file" ? FromUri(uri) : FromFile(source);

        public static implicit operator ImageSource(Uri uri) => FromUri(uri);
    }

    public class FileImageSource : ImageSource
    {
        public string File { get; set; }

        public override bool IsEmpty => string.IsNullOrEmpty(File);

        public override string ToString() => File;

        public static implicit operator FileImageSource(string file) => new() { File = file };

        public static implicit operator string(FileImageSource file) => file?.File;
    }

    public class UriImageSource : ImageSource
    {
        public Uri Uri { get; set; }

        public bool CachingEnabled { get; set; } = true;

        public TimeSpan CacheValidity { get; set; } = TimeSpan.FromDays(1);

        public override bool IsEmpty => Uri == null;

        public override string ToString() => Uri?.ToString();
    }

    public class StreamImageSource : ImageSource
    {
        public Func<CancellationToken, Task<Stream>> Stream { get; set; }

        internal string Resource { get; set; }

        public override bool IsEmpty => Stream == null;

        public override string ToString() => Resource ?? "stream";
    }
}
