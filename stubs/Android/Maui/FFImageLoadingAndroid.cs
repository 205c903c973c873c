// Stands in for the Android part of FFImageLoading.Maui: loading an image task into an Android BitmapDrawable.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using FFImageLoading.Drawables;
using FFImageLoading.Work;

namespace FFImageLoading.Drawables
{
    public class SelfDisposingBitmapDrawable : Android.Graphics.Drawables.BitmapDrawable
    {
        public SelfDisposingBitmapDrawable(Android.Graphics.Bitmap bitmap) : base(bitmap) { }
        public bool IsValidAndHasValidBitmap() => Bitmap != null && !Bitmap.IsRecycled;
    }
}

namespace FFImageLoading
{
    public static class TaskParameterPlatformExtensions
    {
        static readonly HttpClient Http = new();

        /// <summary>Fetches the image (URL or file, with the task's retries), decodes it and down-samples it as asked.</summary>
        public static async Task<SelfDisposingBitmapDrawable> AsBitmapDrawableAsync(this TaskParameter parameters, IImageService imageService)
        {
            var client = imageService?.Config?.HttpClient ?? Http;
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    // Each call downloads or reads the file and decodes it again, with no memory
                    // or disk cache, whereas FFImageLoading looks in its caches before loading.
                    var bytes = Uri.TryCreate(parameters.Path, UriKind.Absolute, out var uri) && uri.Scheme.StartsWith("http")
                        ? await client.GetByteArrayAsync(uri)
                        : await File.ReadAllBytesAsync(parameters.Path);
                    var bitmap = Android.Graphics.BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length)
                                 ?? throw new InvalidDataException("not an image: " + parameters.Path);
                    if (parameters.DownSampleWidth > 0 || parameters.DownSampleHeight > 0)
                        bitmap = bitmap.ScaledToFit(parameters.DownSampleWidth > 0 ? parameters.DownSampleWidth : int.MaxValue,
                                                    parameters.DownSampleHeight > 0 ? parameters.DownSampleHeight : int.MaxValue);
                    return new SelfDisposingBitmapDrawable(bitmap);
                }
                catch (Exception) when (attempt < parameters.RetryCount)
                {
                    await Task.Delay(parameters.RetryDelayInMs);
                }
            }
        }
    }
}
