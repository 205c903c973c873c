/*
 * Loads images and metadata for one media item identified by a MediaStore id and a file URI.
 * GetNativeSource builds a thumbnail bitmap: first the MediaStore thumbnail, then a downsampled
 * decode of the file through GetResizedImage, then a bundled placeholder. GetThumbnailSource wraps
 * that bitmap in a PNG stream as an ImageSource, and the ThumbnailSource property caches the
 * result. GetResizedImage uses CalculateInSampleSize to downsample and the stored or EXIF
 * orientation to rotate, and GetNativeFullScreenImage reuses it at 1024. Each new native or Forms
 * thumbnail request cancels and replaces the previous token source of that kind.
 */
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Util;
using Lorvevo.Core.Resources;
using Lorvevo.Models;
using Lorvevo.Models.Database;
using Lorvevo.Services;
using Microsoft.Maui.Controls;

namespace Lorvevo.Maui.Droid.Services
{
    public class MediaLoader_droid : BindableBase, IMediaLoader
    {
        private long _imageID = 0;
        private Android.Net.Uri _uri = null;
        CancellationTokenSource ctsNative = null;
        CancellationTokenSource ctsForms = null;
        /// <summary>
        /// Rotation in degrees; zero or below makes GetResizedImage read it from EXIF, and the
        /// value found is stored here so later calls skip that read.
        /// </summary>
        int _orientation = 0;
        MediaType _mediaType;
        ImageSource _thumbnailSource = null;

        public MediaLoader_droid(long imageID, Android.Net.Uri uri, int orientation, MediaType mediaType) 
        {
            _imageID = imageID;
            _uri = uri;
            _orientation = orientation;
            _mediaType = mediaType;
        }

        #region Native
        [Obsolete]
        public async Task<object> GetNativeSource(MediaType mediaType)
        {
            // Cancelling the old source stops a previous request only if its task has not yet
            // reached the cancellation check below.
            ctsNative?.Cancel();
            ctsNative?.Dispose();
            ctsNative = new CancellationTokenSource();
            var ct = ctsNative.Token;

            Bitmap bmp = null;
            try
            {
                await Task.Run(() =>
                {
                    // Cancellation is checked once, before any decoding; once work starts it runs
                    // to completion.
                    if (ct.IsCancellationRequested)
                        return;

                    if (mediaType == MediaType.Photo)
                    {
                        //Thumbnail
                        try
                        {
                            // API 29 and above use ContentResolver.LoadThumbnail with a 512x512
                            // target; older versions use the legacy MediaStore mini thumbnail.
                            if (OperatingSystem.IsAndroidVersionAtLeast(29))
                            {
                                var uri = ContentUris.WithAppendedId(MediaStore.Images.Media.ExternalContentUri, _imageID);
                                bmp = MainActivity.Current.ContentResolver.LoadThumbnail(uri, new Android.Util.Size(512, 512), null);
                            }
                            else
                            {
                                bmp = MediaStore.Images.Thumbnails.GetThumbnail(MainActivity.Current.ContentResolver, _imageID, Android.Provider.ThumbnailKind.MiniKind, null);
                            }

                            // A thumbnail under 512 in both sides is replaced by a decode of the
                            // file itself: a 320x240 mini thumbnail is rejected, while 512x384 is
                            // kept because its width is not below 512.
                            if (bmp == null || bmp.IsRecycled || (bmp.Width < 512 && bmp.Height < 512)) //if result is smaller than requested size (512)
                            {
                                bmp?.Recycle();
                                bmp = (Bitmap)GetResizedImage(512, 512); //fallback to small resized
                            }
                        }
                        catch (Exception ex)
                        {
                            bmp = null;
                        }

                        //Fallback
                        if (bmp == null)
                        {
                            bmp = BitmapFactory.DecodeResource(MainActivity.Current.Resources, Resource.Drawable.image_thumbnail_overwrite);
                            
                        }
                    }
                    else //Video
                    {
                        //Thumbnail
                        try
                        {
                            if (OperatingSystem.IsAndroidVersionAtLeast(29))
                            {
                                var uri = ContentUris.WithAppendedId(MediaStore.Video.Media.ExternalContentUri, _imageID);
                                bmp = MainActivity.Current.ContentResolver.LoadThumbnail(uri, new Android.Util.Size(512, 512), null);
                            }
                            else
                            {
                                bmp = MediaStore.Video.Thumbnails.GetThumbnail(MainActivity.Current.ContentResolver, _imageID, Android.Provider.VideoThumbnailKind.MiniKind, null);
                            }
                        }
                        catch (Exception ex)
                        {
                            bmp = null;
                        }

                        //Fallback
                        if (bmp == null)
                        {
                            bmp = BitmapFactory.DecodeResource(MainActivity.Current.Resources, Resource.Drawable.video_thumbnail_overwrite);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                // Only failures outside the inner catches reach this point; bmp then keeps
                // whatever value it held.
                App.Analytics.LogException("MediaLoader.GetNativeSource", ex);
            }

            return bmp;
        }

        public async Task<ExifData> GetExifData()
        {
            // An empty ExifData is returned when the file is missing, and partly filled data when
            // reading fails midway.
            ExifData exifData = new ExifData();
            await Task.Run(() =>
            {
                MediaMetadataRetriever retriever = null;
                try
                {
                    if (!new FileInfo(_uri.Path).Exists)
                        return;

                    ExifInterface exif = new ExifInterface(_uri.Path);
                    exifData.Make = exif.GetAttribute("Make");
                    exifData.Model = exif.GetAttribute("Model");
                    exifData.ExposureTime = exif.GetAttribute("ExposureTime");
                    exifData.FocalLength = exif.GetAttribute("FocalLength");

                    // These extra tags are read only on API 24 and above; on older versions those
                    // fields stay unset.
                    if (OperatingSystem.IsAndroidVersionAtLeast(24))
                    {
                        exifData.FNumber = exif.GetAttribute("FNumber");
                        exifData.ApertureValue = exif.GetAttribute("ApertureValue");
                        exifData.FileName = exif.GetAttribute("FileSource");
                        exifData.Iso = exif.GetAttribute("ISOSpeedRatings");
                        exifData.ExposureBias = exif.GetAttribute("ExposureBiasValue");
                        exifData.XResolution = exif.GetAttribute("XResolution");
                        exifData.YResolution = exif.GetAttribute("YResolution");
                        exifData.ShootingDate = exif.GetAttribute("DateTimeOriginal");
                        exifData.Description = exif.GetAttribute("ImageDescription");
                    }

                    if (_mediaType == MediaType.Photo)
                    {
                        // Decoding with InJustDecodeBounds reads only the header, filling OutWidth
                        // and OutHeight without allocating pixels.
                        BitmapFactory.Options options = new BitmapFactory.Options();
                        options.InJustDecodeBounds = true;
                        BitmapFactory.DecodeFile(_uri.Path, options);
                        exifData.Height = options.OutHeight.ToString();
                        exifData.Width = options.OutWidth.ToString();
                    }
                    else
                    {
                        // Videos get their size from MediaMetadataRetriever; the finally block
                        // releases it whether or not extraction succeeded.
                        retriever = new MediaMetadataRetriever();
                        retriever.SetDataSource(_uri.Path);
                        exifData.Width = retriever.ExtractMetadata(MetadataKey.VideoWidth);
                        exifData.Height = retriever.ExtractMetadata(MetadataKey.VideoHeight);
                    }
                }
                catch (Exception ex)
                {
                    App.Analytics.LogException("GetExifData", ex);
                }
                finally
                {
                    retriever?.Release();
                }
            });

            return exifData;
        }

        public async Task SetExifDescription(string description)
        {
            await Task.Run(() =>
            {
                // On versions below API 24 the description is not written at all.
                if (OperatingSystem.IsAndroidVersionAtLeast(24))
                {
                    MediaMetadataRetriever retriever = null;
                    try
                    {
                        ExifInterface exif = new ExifInterface(_uri.Path);
                        exif.SetAttribute("ImageDescription", description);
                        // SaveAttributes rewrites the file on disk with the new tag.
                        exif.SaveAttributes();
                    }
                    catch (Exception ex)
                    {
                        App.Analytics.LogException("SetExifDescription", ex);
                    }
                    finally
                    {
                        retriever?.Release();
                    }
                }
            });
        }
        #endregion

        #region Forms
        [Obsolete]
        public ImageSource ThumbnailSource
        {
            // Built lazily on first read; later reads return the cached source without loading
            // again.
            get
            {
                if (_thumbnailSource != null)
                    return _thumbnailSource;

                // GetThumbnailSource already assigns through the setter, so this SetProperty
                // receives the same instance.
                var formsImgSource = GetThumbnailSource();
                SetProperty(ref _thumbnailSource, formsImgSource);
                return formsImgSource;
            }
            set
            {
                SetProperty(ref _thumbnailSource, value);
            }
        }

        [Obsolete]
        public ImageSource GetThumbnailSource()
        {
            ctsForms?.Cancel();
            ctsForms?.Dispose();
            ctsForms = new CancellationTokenSource();
            var ct = ctsForms.Token;

            try
            {
                // The stream factory runs when the image is consumed, not here, and blocks on
                // GetNativeSource's Result at that point.
                ThumbnailSource = ImageSource.FromStream(() =>
                {
                    var nativeImg = (Bitmap)GetNativeSource(_mediaType).Result;
                    if (nativeImg == null)
                    {
                        // Reached only if GetNativeSource returned null, which happens when an
                        // outer failure occurred.
                        int imgDefault = _mediaType == MediaType.Video ? Resource.Drawable.video_thumbnail_overwrite : Resource.Drawable.image_thumbnail_overwrite;
                        nativeImg = BitmapFactory.DecodeResource(MainActivity.Current.Resources, imgDefault);
                    }

                    MemoryStream ms = new MemoryStream();
                    // PNG is lossless, so the quality argument has no effect; rewinding to 0 lets
                    // the reader start at the first byte.
                    nativeImg.Compress(Bitmap.CompressFormat.Png, 0, ms);
                    ms.Seek(0, SeekOrigin.Begin);
                    return ms;
                });

                return ThumbnailSource;
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("MediaLoader.GetThumbnailSource", ex);
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Returns the text after the last slash: "/DCIM/a.jpg" gives "a.jpg", and a path ending in
        /// a slash gives an empty string.
        /// </summary>
        public string GetFileName()
        {
            return _uri.Path.Split("/").Last();
        }
        public void CancelFormsThumbnailRequest() { }
        public void CancelNativeThumbnailRequest() { }

        /// <summary>
        /// This implementation always reports a local asset and a size of 0.
        /// </summary>
        public async Task<bool> IsCloudAsset()
        {
            await Task.CompletedTask;
            return false;
        }

        public async Task<long> GetFileSize()
        {
            await Task.CompletedTask;
            return 0;
        }

        /// <summary>
        /// Decodes on a thread pool thread at roughly 1024 per side, with the same rotation as
        /// thumbnails.
        /// </summary>
        public async Task<object> GetNativeFullScreenImage()
        {
            return await Task.Run(() =>
            {
                return (Bitmap)GetResizedImage(1024, 1024);
            });
        }

        /// <summary>
        /// Two-pass decode: the first pass reads only the dimensions, the second decodes with a
        /// power-of-two sample size; returns null for an empty path or an undecodable file.
        /// </summary>
        public object GetResizedImage(int width, int height)
        {
            Bitmap bitmap = null;

            if (string.IsNullOrEmpty(_uri?.Path))
                return null;

            try
            {
                BitmapFactory.Options options = new BitmapFactory.Options();
                options.InJustDecodeBounds = true;
                bitmap = BitmapFactory.DecodeFile(_uri.Path, options);

                options.InSampleSize = CalculateInSampleSize(options, width, height);
                options.InJustDecodeBounds = false;
                bitmap = BitmapFactory.DecodeFile(_uri.Path, options);

                if (bitmap == null)
                    return null;

                // An EXIF value of 1 (normal) or any other tag value leaves the orientation at 0,
                // so no rotation is applied.
                if (_orientation <= 0)
                {
                    ExifInterface exif = new ExifInterface(_uri.Path);
                    int orient = exif.GetAttributeInt(ExifInterface.TagOrientation, 1);

                    if (orient == (int)global::Android.Media.Orientation.Rotate90)
                    {
                        _orientation = 90;
                    }
                    else if (orient == (int)global::Android.Media.Orientation.Rotate180)
                    {
                        _orientation = 180;
                    }
                    else if (orient == (int)global::Android.Media.Orientation.Rotate270)
                    {
                        _orientation = 270;
                    }
                }
                if (_orientation > 0)
                {
                    Matrix matrix = new Matrix();
                    matrix.PostRotate(_orientation);
                    // CreateBitmap with the rotation matrix and filtering makes a new bitmap, so
                    // the unrotated one is recycled to free its memory.
                    Bitmap rotatedImage = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, matrix, true);
                    bitmap?.Recycle();
                    bitmap = rotatedImage;
                }
            }
            catch (Java.IO.IOException ex)
            {
                bitmap?.Recycle();
                return null;
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("MediaLoader.GetResizedImage", ex);
                bitmap?.Recycle();
                return null;
            }

            return bitmap;
        }

        /// <summary>
        /// Returns the largest power of two that keeps both halved sides above the request. For
        /// 4000x3000 at 512x512, halves are 2000 and 1500: 1 becomes 2 (1000, 750 both above 512),
        /// then 4, and at 4 the height gives 375, so 4 is returned and the decode is 1000x750. An
        /// image no larger than the request returns 1.
        /// </summary>
        public static int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            float height = options.OutHeight;
            float width = options.OutWidth;
            double inSampleSize = 1D;

            if (height > reqHeight || width > reqWidth)
            {
                int halfHeight = (int)(height / 2);
                int halfWidth = (int)(width / 2);

                // Calculate the largest inSampleSize value that is a power of 2 and keeps both
                // height and width larger than the requested height and width.
                while ((halfHeight / inSampleSize) > reqHeight && (halfWidth / inSampleSize) > reqWidth)
                {
                    inSampleSize *= 2;
                }
            }

            return (int)inSampleSize;
        }

        /// <summary>
        /// Opens the file with FileStreamOptions defaults (open an existing file for reading) and a
        /// 20 KB buffer; allowNetworkAccess is not used, and the caller owns and must dispose the
        /// stream.
        /// </summary>
        public async Task<System.IO.Stream> GetImageStream(bool allowNetworkAccess)
        {
            return await Task.Run(() =>
            {
                FileStreamOptions options = new FileStreamOptions();
                options.BufferSize = 20 * 1024;

                return new FileStream(_uri.Path, options);
            });
        }
    }
}
