// Stand-in for Microsoft.Maui.Controls image sources (MAUI is not served here): plain data, nothing is loaded or drawn.
namespace Microsoft.Maui.Controls
{
    public abstract class ImageSource
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };

        public static ImageSource FromUri(Uri uri) => new UriImageSource { Uri = uri };

        public static implicit operator ImageSource(string source) =>
            Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.Scheme != "file" ? FromUri(uri) : FromFile(source);
    }

    public class FileImageSource : ImageSource
    {
        public string File { get; set; }

        public override string ToString() => File;
    }

    public class UriImageSource : ImageSource
    {
        public Uri Uri { get; set; }

        public bool CachingEnabled { get; set; } = true;

        public override string ToString() => Uri?.ToString();
    }
}
