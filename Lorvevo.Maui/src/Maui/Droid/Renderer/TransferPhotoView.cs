/*
 * Shows one transfer's thumbnail with its overlays (video badge, upload or download arrow, close
 * button) as a recyclable Android view. SetPhotoView stamps the view's Tag with a fresh id from a
 * counter shared by every instance. The image then comes from ThumbsCache or from a background
 * load, and each async step checks the Tag before touching the view, so a view reassigned in the
 * meantime never shows a stale image. Clean puts the displayed bitmap back into the cache under
 * the same key SetPhotoView looks up, then resets the view for reuse. The close button raises
 * ViewCanceled with the transfer currently held.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using FFImageLoading;
using FFImageLoading.Drawables;
using FFImageLoading.Maui;
using FFImageLoading.Transformations;
using Lorvevo.Models.Database;
using Lorvevo.Services;
using Microsoft.Maui.ApplicationModel;
using ImageButton = Android.Widget.ImageButton;

namespace Lorvevo.Maui.Droid.Renderer
{
    public partial class TransferPhotoView : RelativeLayout
    {
        /// <summary>
        /// Each of these child views is looked up from the inflated layout in the constructor and
        /// is non-null afterwards as long as the layout defines the ids.
        /// </summary>
        ImageView _ivPhoto;
        ImageView _ivVideoIcon;
        ImageView _ivTransferType;
        ImageButton _btnClose;
        /// <summary>
        /// The same animation object is shared by every image set on this view and replayed on each
        /// non-cached load.
        /// </summary>
        AlphaAnimation _fadeIn;
        public event EventHandler<TransferItemExt> ViewCanceled;
        /// <summary>
        /// A generation counter shared by all instances; each SetPhotoView call takes the next
        /// value as the view's Tag.
        /// </summary>
        static long sharedCellId = 0;

        TransferItemExt _transfer;
        public TransferItemExt GetTransfer()
        {
            return _transfer;
        }

        /// <summary>
        /// The layout is inflated without a root, then added as this layout's only direct child.
        /// </summary>
        public TransferPhotoView(Context context, IAttributeSet attrs) : base(context, attrs) 
        {
            var view = ((LayoutInflater)context
                            .GetSystemService(Context.LayoutInflaterService))
                            .Inflate(Resource.Layout.layout_transfer_photo, null, attachToRoot: true);
            // AddView throws if the child already has a parent, so any parent is detached first.
            if (view.Parent != null)
            {
                ((ViewGroup)view.Parent).RemoveView(view);
            }               
            AddView(view);

            _ivPhoto = FindViewById<ImageView>(Resource.Id.ivPhoto);
            _ivVideoIcon = FindViewById<ImageView>(Resource.Id.ivVideoIcon);
            _btnClose = FindViewById<ImageButton>(Resource.Id.btnClose);
            _ivTransferType = FindViewById<ImageView>(Resource.Id.ivTransferType);
            _btnClose.Click += _btnClose_Click;
            // Fades from fully transparent to opaque over 300 ms, slowing toward the end.
            _fadeIn = new AlphaAnimation(0, 1);
            _fadeIn.Interpolator = new DecelerateInterpolator();
            _fadeIn.Duration = 300;
        }

        protected override void Dispose(bool disposing)
        {
            // ObjectDisposedException is ignored because the Java peer may already be gone; other
            // failures are logged.
            try
            {
                if (_btnClose != null)
                {
                    _btnClose.Click -= _btnClose_Click;
                }
                _btnClose = null;
                base.Dispose(disposing);
            }
            catch (ObjectDisposedException) { }
            catch (Exception ex) 
            {
                App.Analytics.LogException("TransferPhotoView.Dispose", ex);
            }
        }

        void _btnClose_Click(object sender, EventArgs e)
        {
            // After Clean the held transfer is null, so handlers may receive null here.
            ViewCanceled?.Invoke(this, _transfer);
        }

        /// <summary>
        /// Call before reassigning the view, because SetPhotoView only makes the transfer-type icon
        /// visible and never hides it.
        /// </summary>
        public void Clean()
        {
            Bitmap bmp = null;
            try
            {
                var imageView = _ivPhoto;
                BitmapDrawable bd = (BitmapDrawable)imageView.Drawable;
                bmp = bd?.Bitmap;

                // Only a live bitmap is cached, under LocalId for uploads and DownloadThumbUrl
                // otherwise, so the next SetPhotoView for the same transfer gets a cache hit with
                // no reload or fade.
                if (bmp != null && !bmp.IsRecycled)
                {
                    if (_transfer != null)
                    {
                        ThumbsCache.AddToCache(_transfer.TransferType == TransferType.Upload ? _transfer.LocalId : _transfer.DownloadThumbUrl, bmp, ThumbsCache.CacheCollection.Transfers);
                    }
                }

                imageView.SetImageDrawable(null);
                imageView.SetBackgroundColor(Android.Graphics.Color.Transparent);
                imageView.ClearAnimation();
                _ivVideoIcon.Visibility = ViewStates.Gone;
                _ivTransferType.Visibility = ViewStates.Gone;
                _transfer = null;
            }
            catch (ObjectDisposedException) { }
        }

		public async Task SetPhotoView(TransferItemExt transfer, bool showClose)
		{
            // Ids run from 1 to long.MaxValue; when MaxValue is handed out the counter drops to 0,
            // so the next call gets 1 again.
            long thisCellId = ++sharedCellId;
            if (sharedCellId == long.MaxValue)
            {
                sharedCellId = 0;
            }
            // Pending loads compare this Tag with their captured id; a newer call overwrites it
            // and makes older loads drop their results.
            Tag = thisCellId;

            try
            {
                if (_ivPhoto != null)
                {
                    _transfer = transfer;
                    string key = transfer.TransferType == TransferType.Upload ? transfer.LocalId : transfer.DownloadThumbUrl;

                    // When showClose is false the transfer-type icon is left as it is, and only
                    // stays hidden if Clean ran before.
                    _btnClose.Visibility = showClose ? ViewStates.Visible : ViewStates.Gone;
                    if (showClose)
                    {
                        _ivTransferType.SetImageResource(transfer.TransferType == TransferType.Upload ? Resource.Drawable.upload_arrow : Resource.Drawable.download_arrow);
                        _ivTransferType.Visibility = ViewStates.Visible;
                    }

                    _ivVideoIcon.Visibility = transfer.MediaType == MediaType.Video ? ViewStates.Visible : ViewStates.Gone;
                    Visibility = ViewStates.Visible;
                    _ivPhoto.Rotation = (float)transfer.Rotation;

                    // A cache hit shows the bitmap at once and returns without the fade animation.
                    var retrievedItem = ThumbsCache.GetFromCache(key, ThumbsCache.CacheCollection.Transfers);
                    if (retrievedItem != null && retrievedItem is Bitmap retrieveBmp)
                    {
                        if (retrieveBmp != null && !retrieveBmp.IsRecycled)
                        {
                            _ivPhoto.SetImageBitmap(retrieveBmp);
                            return;
                        }
                    }

                    await Task.Run(async () => 
                    {
                        // Skips the load entirely if another SetPhotoView call has already claimed
                        // this view before the task started.
                        if ((long)Tag != thisCellId)
                        {
                            return;
                        }

                        if (transfer.TransferType == TransferType.Upload)
                        {
                            if (transfer.MediaLoader != null)
                            {
                                var result = await transfer.MediaLoader.GetNativeSource(transfer.MediaType);
                                Bitmap bmp = (Bitmap)result;
                                // A bitmap loaded for an id that is no longer current is shown
                                // nowhere, so it is recycled and disposed here or in the matching
                                // branch below.
                                if ((long)Tag == thisCellId)
                                {
                                    await MainThread.InvokeOnMainThreadAsync(() =>
                                    {
                                        if ((long)Tag == thisCellId)
                                        {
                                            if (bmp != null && !bmp.IsRecycled)
                                            {
                                                _ivPhoto.SetImageBitmap(bmp);
                                            }
                                            else
                                            {
                                                if (bmp != null && bmp.IsRecycled)
                                                {
                                                    App.Analytics.LogException("GetFromCache", new Exception("Was going to set null bitmap (1)"));
                                                }
                                                SetGenericThumb();
                                            }
                                            _ivPhoto.StartAnimation(_fadeIn);
                                        }
                                        else
                                        {
                                            if (bmp != null && !bmp.IsRecycled)
                                            {
                                                bmp?.Recycle();
                                                bmp?.Dispose();
                                            }
                                        }
                                    });
                                }
                                else
                                {
                                    if (bmp != null && !bmp.IsRecycled)
                                    {
                                        bmp?.Recycle();
                                        bmp?.Dispose();
                                    }
                                }
                            }
                            else
                            {
                                // An upload with no media loader hides the whole view instead of
                                // showing a placeholder.
                                Visibility = ViewStates.Invisible;
                            }
                        }
                        else
                        {
                            var imageService = FFImageLoading.Helpers.ServiceHelper.GetService<IImageService>();

                            // Fetches the thumbnail through FFImageLoading with two retries and no
                            // delay between them.
                            SelfDisposingBitmapDrawable bmpDrawable = await imageService.LoadUrl(transfer.DownloadThumbUrl)
                                                                              .Retry(2, 0)
                                                                              .AsBitmapDrawableAsync(imageService);

                            await MainThread.InvokeOnMainThreadAsync(() =>
                            {
                                // slow decode and not so important as on main thead, this may finish after user navigated away.
                                if ((long)Tag == thisCellId)
                                {
                                    if (bmpDrawable?.Bitmap != null)
                                    {
                                        _ivPhoto.SetImageBitmap(bmpDrawable.Bitmap);
                                    }
                                    else                                    
                                    {
                                        SetGenericThumb();
                                    }
                                    _ivPhoto.StartAnimation(_fadeIn);
                                }
                            });
                        }
                    });
                }
            }
            catch (Exception)
            {
                // Any failure while loading falls back to the generic thumbnail; errors from the
                // fallback itself are swallowed.
                try
                {
                    SetGenericThumb();
                    _ivPhoto.StartAnimation(_fadeIn);
                }
                catch (Exception) { }
            }
		}
    }
}
