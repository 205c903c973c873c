/*
 * Builds a gallery grid cell from the MosaicCell layout: a photo plus overlay icons for the
 * selection checks, cloud, unsupported format, do-not-sync and video. Photo holds the bound Media
 * and Tag holds a long cell id. SetUploadedStatus and SoftRefresh look up the item's status in the
 * database and show the matching icon, while Clean resets the overlays and stores the bitmap in
 * the thumbnail cache. Selection lives on Photo.Selected and shows through the check icons while
 * multi-select is on; taps are reported through PhotoTapped.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Lorvevo.GestureRecognizers;
using Lorvevo.Maui.Droid.Renderer;
using Lorvevo.Models;
using Lorvevo.Models.Database;
using Lorvevo.Services;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using View = Android.Views.View;

namespace Lorvevo.Maui.Droid.Renderer;

public partial class PhotoView : RelativeLayout, ISwipablePhotoView
{
    /// <summary>
    /// This semaphore is shared by every cell, so at most three status lookups run at once and the
    /// rest wait in WaitAsync.
    /// </summary>
    private static SemaphoreSlim _statusLocker = new SemaphoreSlim(3);
    private static SemaphoreSlim _thumbLocker = new SemaphoreSlim(3);
    private bool _multiSelectOn;
    private bool _isOnCloud;

    private ImageView _ivPhoto;
    private ImageView _ivOn;
    private ImageView _ivOff;
    private ImageView _ivCloud;
    private ImageView _ivUnsupported;
    private ImageView _ivDontSync;
    private ImageView _ivVideoIcon;

    /// <summary>
    /// A 300 ms fade from transparent to opaque that slows toward its end.
    /// </summary>
    private AlphaAnimation _fadeIn;
    private static long sharedCellId = 0;

    public bool IsSelected => Photo?.Selected ?? false;

    public Media Photo { get; set; }

    public event EventHandler<TapLongTapCommandArgs> PhotoTapped;

    public PhotoView(Context context, IAttributeSet attrs) : base(context, attrs)
    {
        View view = ((LayoutInflater)context.GetSystemService("layout_inflater")).Inflate(Resource.Layout.MosaicCell, null);
        if (view.Parent != null)
        {
            ((ViewGroup)view.Parent).RemoveView(view);
        }
        AddView(view);
        _ivPhoto = (ImageView)FindViewById(Resource.Id.mosaicImageView);
        _ivOn = (ImageView)FindViewById(Resource.Id.checkOnImageView);
        _ivOff = (ImageView)FindViewById(Resource.Id.checkOffImageView);
        _ivCloud = (ImageView)FindViewById(Resource.Id.cloudImageView);
        _ivUnsupported = (ImageView)FindViewById(Resource.Id.unsupportedFormatImageView);
        _ivDontSync = (ImageView)FindViewById(Resource.Id.noSyncImageView);
        _ivVideoIcon = (ImageView)FindViewById(Resource.Id.playIconImageView);
        _fadeIn = new AlphaAnimation(0f, 1f)
        {
            Interpolator = new DecelerateInterpolator(),
            Duration = 300
        };
    }

    public async Task SoftRefresh()
    {
        if (Photo == null)
        {
            return;
        }
        // A rebind happens only when a bitmap exists and has been recycled; an empty cell or a
        // live bitmap goes straight to the status check.
        var bmp = (_ivPhoto?.Drawable as BitmapDrawable)?.Bitmap;
        if (bmp != null)
        {
            if (bmp.IsRecycled)
            {
                SetPhotoView(Photo);
                App.Analytics.LogEvent("RecoverFromRecycled", new Dictionary<string, string>() { { "location", "gallery" } });
            }
        }
        await SetUploadedStatus();
    }

    public async Task SetUploadedStatus()
    {
        if (Photo == null)
        {
            return;
        }
        _isOnCloud = false;
        // Files over 2 GiB (2^31 bytes) are marked unsupported without any database lookup. For
        // example, a 3 GB video shows the unsupported icon and leaves _isOnCloud false.
        if (Photo.Size > 2147483648L)
        {
            _ivUnsupported.Visibility = ViewStates.Visible;
            return;
        }
        // Tag must hold a boxed long, or the unboxing cast throws. The id is captured here so
        // that, after each await, a changed Tag shows the cell was rebound to another item, and
        // the stale result is dropped instead of drawn.
        var cellId = (long)Tag;

        await _statusLocker.WaitAsync();
        try
        {
            if (Photo == null || cellId != (long)Tag)
            {
                return;
            }
            // The checks run in order: cloud, then unsupported format, then do-not-sync. Each
            // later lookup runs only when the earlier one was negative, so an item on the cloud
            // leaves the other two icons as they were.
            _isOnCloud = await App.Database.IsOnCloud(Photo.UniqueId, App.CurrentUserPrefs.UserEmail);

            if (Photo == null || cellId != (long)Tag)
            {
                return;
            }
            _ivCloud.Visibility = _isOnCloud ? ViewStates.Visible : ViewStates.Gone;

            if (!_isOnCloud)
            {
                var isUnsupported = await App.Database.IsUnsupportedFormat(Photo.UniqueId, App.CurrentUserPrefs.UserEmail);

                if (Photo == null || cellId != (long)Tag)
                {
                    return;
                }

                _ivUnsupported.Visibility = isUnsupported ? ViewStates.Visible : ViewStates.Gone;
                if (!isUnsupported)
                {
                    bool isFileNotToSync = await App.Database.IsFileNotToSync(Photo.UniqueId, App.CurrentUserPrefs.UserEmail);

                    if (Photo == null || cellId != (long)Tag)
                    {
                        return;
                    }

                    _ivDontSync.Visibility = isFileNotToSync ? ViewStates.Visible : ViewStates.Gone;
                }
            }
        }
        finally
        {
            // Released in finally so that an early return or a failed lookup still frees its slot.
            _statusLocker.Release();
        }
    }

    public void SetMultiSelectOn(bool multiSelectOn)
    {
        _multiSelectOn = multiSelectOn;

        SetChecksVisibility();
    }

    private void SetChecksVisibility()
    {
        if (Photo == null)
        {
            return;
        }

        // Both checks are hidden while multi-select is off; while it is on, exactly one shows,
        // depending on Photo.Selected.
        _ivOn.Visibility = _multiSelectOn && Photo.Selected ? ViewStates.Visible : ViewStates.Gone;
        _ivOff.Visibility = _multiSelectOn && !Photo.Selected ? ViewStates.Visible : ViewStates.Gone;
    }

    public void Clean()
    {
        // An ObjectDisposedException from a native view that is already gone is swallowed, and the
        // rest of the reset is skipped.
        try
        {
            // A bitmap that is still valid goes to the gallery thumbnail cache under the item's
            // UniqueId before the image is cleared.
            var bmp = (_ivPhoto.Drawable as BitmapDrawable)?.Bitmap;
            if (bmp != null && !bmp.IsRecycled && Photo != null)
            {
                ThumbsCache.AddToCache(Photo.UniqueId, bmp, ThumbsCache.CacheCollection.Gallery);
            }

            _ivPhoto.SetImageDrawable(null);
            _ivPhoto.SetBackgroundColor(Android.Graphics.Color.Transparent);
            _ivPhoto.ClearAnimation();
            _ivCloud.Visibility = ViewStates.Gone;
            _ivUnsupported.Visibility = ViewStates.Gone;
            _ivDontSync.Visibility = ViewStates.Gone;
            _ivVideoIcon.Visibility = ViewStates.Gone;
        }
        catch (ObjectDisposedException) { }
    }

    public void SetSelected(bool value, bool fromSwipe)
    {
        // Selection changes only while multi-select is on, but PhotoTapped is raised in either
        // case, with the long-tap flag false.
        if (_multiSelectOn && Photo != null)
        {
            Photo.Selected = value;
            SetChecksVisibility();
        }

        PhotoTapped?.Invoke(this, new TapLongTapCommandArgs(Photo, false));
    }

    public void LongTap()
    {
        try
        {
            // Acts only outside multi-select. It vibrates, raises PhotoTapped as a long tap,
            // toggles Photo.Selected, and then raises PhotoTapped again as a plain tap that
            // carries the new selection.
            if (!_multiSelectOn)
            {
                Android.OS.Vibrator vibrator = null;
                // From API 31 the vibrator comes from VibratorManager; older versions read
                // VibratorService directly.
                if (OperatingSystem.IsAndroidVersionAtLeast(31))
                {
                    VibratorManager vibratorManager = (VibratorManager)Context.GetSystemService(Context.VibratorManagerService);
                    vibrator = vibratorManager.DefaultVibrator;
                }
                else
                {
                    vibrator = (Android.OS.Vibrator)Context.GetSystemService(Context.VibratorService);
                }

                if (OperatingSystem.IsAndroidVersionAtLeast(26))
                {
                    // A 50 ms one-shot at the default amplitude (-1). Before API 26 the
                    // millisecond overload is used, and any failure is logged rather than thrown.
                    vibrator.Vibrate(VibrationEffect.CreateOneShot(50, -1));
                }
                else
                {
                    vibrator.Vibrate(50);
                }
                PhotoTapped?.Invoke(this, new TapLongTapCommandArgs(Photo, true));
                Photo.Selected = !Photo.Selected;
                PhotoTapped?.Invoke(this, new TapLongTapCommandArgs(Photo, false));
                SetChecksVisibility();
            }
        }
        catch (Exception exc)
        {
            App.Analytics.LogException("PhotoView.LongTap", exc);
        }
    }
}
