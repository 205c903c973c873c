/*
 * Renders an Android ListView of album photos in rows of three and ties it to a
 * MySpaceAlbumViewModel. The renderer subscribes to the view model's data, multi-select and
 * appearing events and to the list's scroll state. It passes each of them, and every touch first,
 * to the AlbumPhotosAdapter it finds inside the list's HeaderViewListAdapter. Each AlbumRowView
 * inflates three AlbumPhotoView cells. A cell tracks its AlbumFile, shows comment, check and
 * download overlays, and raises PhotoTapped on a tap or long tap, which the adapter passes on as
 * its own event. The file also holds an image view that drops recycled bitmaps before drawing and
 * a borderless entry renderer.
 */
using Android.Content;
using Android.Widget;
using Lorvevo.Maui;
using Lorvevo.Maui.Droid.Renderer;
using Lorvevo.Maui.Messages;
using Lorvevo.Services;
using Lorvevo.ViewModels;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Microsoft.Maui.Controls.Handlers.Compatibility;
using Android.Graphics;
using Android.Util;
using CommunityToolkit.Mvvm.Messaging;
using Lorvevo.Models;
using Lorvevo.Models.Rest;
using Android.Graphics.Drawables;
using System.Threading.Tasks;
using FFImageLoading;
using Android.OS;
using Android.Views;
using Android.Views.Animations;
using Lorvevo.Core.Resources;
using Lorvevo.GestureRecognizers;

namespace Lorvevo.Maui.Droid.Renderer
{
    public partial class AlbumListViewRenderer : Microsoft.Maui.Controls.Handlers.Compatibility.ListViewRenderer
    {
        /// <summary>
        /// Taken from the ListView's BindingContext; it stays null until an element is attached,
        /// which the dark-mode handler checks before refreshing.
        /// </summary>
        private MySpaceAlbumViewModel _viewModel;
        private AlbumPhotosAdapter _adapter;

        public AlbumListViewRenderer(Context context) : base(context)
        {
            // Application en mode jour/nuit
            WeakReferenceMessenger.Default.Register<DarkModeChangedMessage>(this, (r, m) =>
            {
                if (_viewModel != null)
                {
                    RefreshData(_viewModel);
                }
            });
        }

        protected override void OnElementChanged(Microsoft.Maui.Controls.Platform.ElementChangedEventArgs<Microsoft.Maui.Controls.ListView> e)
        {
            base.OnElementChanged(e);

            try
            {
                // Element is null when the renderer is being detached, and there is nothing to
                // bind then.
                if (Element == null)
                {
                    return;
                }

                // A BindingContext of another type throws here and lands in the catch below, so no
                // handlers get attached.
                _viewModel = (MySpaceAlbumViewModel)Element.BindingContext;

                // Each handler is removed before it is added, so it stays attached only once when
                // OnElementChanged runs again for the same view model.
                _viewModel.DataChanged -= Element_DataChanged;
                _viewModel.DataChanged += Element_DataChanged;

                _viewModel.MultiSelectModeChanged -= ViewModel_MultiSelectModeChanged;
                _viewModel.MultiSelectModeChanged += ViewModel_MultiSelectModeChanged;

                _viewModel.Appearing -= ViewModel_Appearing;
                _viewModel.Appearing += ViewModel_Appearing;

                Control.ScrollStateChanged -= Control_ScrollStateChanged;
                Control.ScrollStateChanged += Control_ScrollStateChanged;

                RefreshData(_viewModel);
            }
            catch (Exception exc)
            {
                App.Analytics.LogException("AlbumListViewRenderer.OnElementChanged", exc);
            }
        }

        private void ViewModel_Appearing(object sender, EventArgs e)
        {
            // ListView wraps its adapter in a HeaderViewListAdapter when headers or footers exist,
            // so the AlbumPhotosAdapter is reached through WrappedAdapter; an unwrapped adapter is
            // ignored here and in the handlers below.
            if (Control?.Adapter != null)
            {
                if (Control.Adapter is HeaderViewListAdapter header)
                {
                    if (header.WrappedAdapter is AlbumPhotosAdapter adapter)
                    {
                        adapter?.SoftRefresh();
                    }
                }
            }
        }

        private void Control_ScrollStateChanged(object sender, AbsListView.ScrollStateChangedEventArgs e)
        {
            if (Control?.Adapter != null)
            {
                if (Control.Adapter is HeaderViewListAdapter header)
                {
                    if (header.WrappedAdapter is AlbumPhotosAdapter adapter)
                    {
                        // Touch scrolling and flinging both count as scrolling; only the Idle
                        // state clears the flag.
                        adapter?.SetScrolling((ScrollState)e.ScrollState != ScrollState.Idle);
                    }
                }
            }
        }

        private void ViewModel_MultiSelectModeChanged(object sender, bool e)
        {
            if (Control?.Adapter != null)
            {
                if (Control.Adapter is HeaderViewListAdapter header)
                {
                    if (header.WrappedAdapter is AlbumPhotosAdapter adapter)
                    {
                        adapter?.SetMultiSelectMode(e);
                    }
                }
            }
        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            // The adapter sees each touch before the list does; when ProcessTouch returns true the
            // event is consumed and the ListView never receives it.
            if (Control?.Adapter != null)
            {
                if (Control.Adapter is HeaderViewListAdapter header)
                {
                    if (header.WrappedAdapter is AlbumPhotosAdapter adapter)
                    {
                        if (adapter?.ProcessTouch(e) ?? false)
                        {
                            return true;
                        }
                    }
                }
            }

            return base.DispatchTouchEvent(e);
        }

        private void Adapter_LastRowAppearing(object sender, EventArgs e)
        {
            // Does nothing while no view model is bound.
            _viewModel?.LastItemAppearingCommand.Execute(null);
        }

        private void Element_DataChanged(object sender, EventArgs e)
        {
            // The sender is cast, so this handler relies on the view model itself raising
            // DataChanged.
            MySpaceAlbumViewModel viewModel = (MySpaceAlbumViewModel)sender;
            RefreshData(viewModel);
        }

        private void Adapter_PhotoTapped(object sender, TapLongTapCommandArgs e)
        {
            // Args without a Sender go to AddMediaCommand and all others go to ItemTappedCommand;
            // a null command means nothing runs.
            if (e.Sender == null)
            {
                _viewModel.AddMediaCommand?.Execute(e);
            }
            else
            {
                _viewModel.ItemTappedCommand?.Execute(e);
            }
        }
        
        private void RemoveAdapter()
        {
            Control.Adapter = null;
        }

        private void AssignAdapter()
        {
            Control.Adapter = _adapter;
        }
    }

    /// <summary>
    /// Binds AlbumPhotosRow items to album_grid_row views through the inherited swipe adapter,
    /// sizes each cell from the row width and passes cell taps on as its own PhotoTapped event.
    /// </summary>
    public class AlbumPhotosAdapter : SwipablePhotosAdapter<AlbumPhotosRow>
    {
        private Context _context;
        /// <summary>
        /// Row width in pixels, which the three cells share.
        /// </summary>
        private int _rowWidth;

        public AlbumPhotosAdapter(Context context, List<AlbumPhotosRow> items, int rowWidth)
            : base(context, Resource.Layout.album_grid_row, items)
        {
            _context = context;
            _rowWidth = rowWidth;
        }

        public event EventHandler<TapLongTapCommandArgs> PhotoTapped;
        public event EventHandler<EventArgs> LastRowAppearing;

        public void SetMultiSelectMode(bool onOff)
        {
            try
            {
                // Stores the flag in the inherited _multiSelectOn and pushes it to all three cells
                // of every view in the inherited _allViews, so rows already on screen update at
                // once; an exception is logged and stops the loop.
                _multiSelectOn = onOff;
                foreach (AlbumRowView view in _allViews)
                {
                    view.PhotoView1.SetMultiSelectOn(_multiSelectOn);
                    view.PhotoView2.SetMultiSelectOn(_multiSelectOn);
                    view.PhotoView3.SetMultiSelectOn(_multiSelectOn);
                }
            }
            catch (Exception e)
            {
                App.Analytics.LogException("AlbumPhotosAdapter.SetMultiSelectMode", e);
            }
        }

        /// <summary>
        /// A single row layout lets the ListView recycle any row view for any position.
        /// </summary>
        public override int ViewTypeCount => 1;

        private void SetImageSize(AlbumPhotoView pv, int rowWidth, int positionInRow)
        {
            int marginBetween = (int)AndroidUtils.ConvertDpToPx(_context, 2);
            
            // With rowWidth 1080 and a 2 dp gap of 6 px, each cell is (1080 - 12) / 3 = 356 px
            // square, and 3 * 356 + 2 * 6 = 1080; integer division drops any remainder pixels.
            int imageWidth = (rowWidth - (2 * marginBetween)) / 3;
            int imageHeight = imageWidth;

            AlbumPhotoView photoView = pv;
            LinearLayout.LayoutParams rllp = new LinearLayout.LayoutParams(imageWidth, imageHeight);
            rllp.MarginStart = 0;
            // The third cell (positionInRow 2) has no end margin, so gaps appear only between
            // cells.
            rllp.MarginEnd = positionInRow == 2 ? 0 : marginBetween;
            // Half a gap above and half below give stacked rows the same full gap between them as
            // between cells.
            rllp.BottomMargin = marginBetween / 2;
            rllp.TopMargin = marginBetween / 2;
            photoView.LayoutParameters = rllp;

            // Cells are reused, so the handler is removed before it is added, which keeps one
            // subscription per cell.
            pv.PhotoTapped -= Pv_PhotoTapped;
            pv.PhotoTapped += Pv_PhotoTapped;
        }

        private void Pv_PhotoTapped(object sender, TapLongTapCommandArgs e)
        {
            // Raised again with the adapter as sender; the args pass through unchanged.
            PhotoTapped?.Invoke(this, e);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Every tracked cell is unhooked and cleared before the base disposes, so no cell
                // keeps a handler pointing back to this adapter and each one hands its bitmap to
                // the cache.
                foreach (AlbumRowView view in _allViews)
                {
                    view.PhotoView1.PhotoTapped -= Pv_PhotoTapped;
                    view.PhotoView1.Clean();
                    view.PhotoView2.PhotoTapped -= Pv_PhotoTapped;
                    view.PhotoView2.Clean();
                    view.PhotoView3.PhotoTapped -= Pv_PhotoTapped;
                    view.PhotoView3.Clean();
                }
            }
            catch (Exception e)
            {
                App.Analytics.LogException("AlbumPhotosAdapter.Dispose", e);
            }

            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// A row of three AlbumPhotoView cells inflated from album_grid_row; GetPhotoViews exposes them
    /// through the swipe interfaces in the order 1, 2, 3.
    /// </summary>
    public class AlbumRowView : RelativeLayout, ISwipableRowView
    {
        public AlbumPhotoView PhotoView1 { get; private set; }
        public AlbumPhotoView PhotoView2 { get; private set; }
        public AlbumPhotoView PhotoView3 { get; private set; }

        public AlbumRowView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // With a null root the inflater returns the layout's own root view, which becomes this
            // view's only child.
            Android.Views.View v = (context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater).Inflate(Resource.Layout.album_grid_row, null, true);

            // A view can have only one parent, so it is detached from any existing parent before
            // AddView.
            if (v.Parent != null)
            {
                (v.Parent as ViewGroup).RemoveView(v);
            }

            AddView(v);

            // These lookups run after AddView because FindViewById searches this view's child
            // tree.
            PhotoView1 = (AlbumPhotoView)FindViewById(Resource.Id.album_photo_view1);
            PhotoView2 = (AlbumPhotoView)FindViewById(Resource.Id.album_photo_view2);
            PhotoView3 = (AlbumPhotoView)FindViewById(Resource.Id.album_photo_view3);
        }

        public ISwipablePhotoView[] GetPhotoViews()
        {
            return new ISwipablePhotoView[] { PhotoView1, PhotoView2, PhotoView3 };
        }
    }

    /// <summary>
    /// One grid cell for an AlbumFile: it shows the thumbnail with its overlays and turns taps and
    /// long taps into PhotoTapped events carrying TapLongTapCommandArgs.
    /// </summary>
    public class AlbumPhotoView : RelativeLayout, ISwipablePhotoView
    {
        /// <summary>
        /// A copy of the adapter's multi-select flag; while it is set, comments hide and check
        /// marks show.
        /// </summary>
        private bool _multiSelectOn;
        private bool _isAddButton;

        private ImageView _ivPhoto;
        private ImageView _ivOn;
        private ImageView _ivOff;
        private ImageView _ivComments;
        private ImageView _ivVideoIcon;
        private ImageView _ivDownloaded;
        private RelativeLayout _rlAddMore;
        private TextView _txtAddMore;
        private TextView _txtCommentsCount;

        /// <summary>
        /// Fades from transparent to opaque over 300 ms and slows toward the end.
        /// </summary>
        private AlphaAnimation _fadeIn;

        private static long sharedCellId = 0;

        /// <summary>
        /// False when no AlbumFile is bound.
        /// </summary>
        public bool IsSelected => Photo?.Selected ?? false;

        public AlbumPhotoView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Android.Views.View v = (context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater).Inflate(Resource.Layout.album_grid_image, null, true);

            if (v.Parent != null)
            {
                (v.Parent as ViewGroup).RemoveView(v);
            }

            AddView(v);

            _ivPhoto = (ImageView)FindViewById(Resource.Id.ivPhoto);
            _ivOn = (ImageView)FindViewById(Resource.Id.ivOn);
            _ivOff = (ImageView)FindViewById(Resource.Id.ivOff);
            _ivComments = (ImageView)FindViewById(Resource.Id.iv_comments);
            _ivVideoIcon = (ImageView)FindViewById(Resource.Id.iv_video_icon);
            _ivDownloaded = (ImageView)FindViewById(Resource.Id.iv_downloaded);
            _rlAddMore = (RelativeLayout)FindViewById(Resource.Id.rl_add_photos);
            _txtAddMore = (TextView)FindViewById(Resource.Id.txt_add_photos);
            _txtAddMore.Text = CommonStrings.create_album_add_photos_small;
            _txtCommentsCount = (TextView)FindViewById(Resource.Id.txt_comments_count);

            _fadeIn = new AlphaAnimation(0, 1)
            {
                Interpolator = new DecelerateInterpolator(),
                Duration = 300
            };
        }

        public void SetMultiSelectOn(bool multiSelectOn)
        {
            // Both overlays depend on the flag, so both are recomputed.
            _multiSelectOn = multiSelectOn;
            SetCommentsVisibility();
            SetChecksVisibility();
        }

        private void SetCommentsVisibility()
        {
            // Comments show only outside multi-select and only when the photo has at least one
            // comment.
            bool showComments = !_multiSelectOn && (Photo?.Comments?.Count ?? 0) > 0;
            _ivComments.Visibility = showComments ? ViewStates.Visible : ViewStates.Gone;
            _txtCommentsCount.Visibility = showComments ? ViewStates.Visible : ViewStates.Gone;
            int count = Photo?.Comments?.Count ?? 0;
            // Counts above nine collapse, so 12 shows "9+" and 7 shows "7".
            _txtCommentsCount.Text = count > 9 ? "9+" : count.ToString();
        }

        public async Task SetDownloadedStatus()
        {
            if (Photo == null) return;

            // Tag must hold a long. It is read before the database call and compared after it, so
            // a result that arrives after the cell was rebound to another Tag is dropped instead
            // of marking the wrong photo.
            long cellId = (long)Tag;
            bool downloaded = await App.Database.IsFinishedDownload(Photo.FileId, App.CurrentUserPrefs.UserEmail);
            if (cellId == (long)Tag)
            {
                _ivDownloaded.Visibility = downloaded ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        private void SetChecksVisibility()
        {
            if (Photo == null) return;

            // In multi-select exactly one of the on and off marks shows, chosen by Selected;
            // outside it both are gone.
            _ivOn.Visibility = _multiSelectOn && Photo.Selected ? ViewStates.Visible : ViewStates.Gone;
            _ivOff.Visibility = _multiSelectOn && !Photo.Selected ? ViewStates.Visible : ViewStates.Gone;
        }

        public void Clean()
        {
            // An ObjectDisposedException from a cell whose native peer is gone is ignored.
            try
            {
                Bitmap previousBmp = (_ivPhoto.Drawable as BitmapDrawable)?.Bitmap;
                // A live bitmap is handed to ThumbsCache under the photo's small link before the
                // view is cleared; a recycled bitmap or a missing photo skips this step.
                if (previousBmp != null && !previousBmp.IsRecycled && Photo != null)
                {
                    ThumbsCache.AddToCache(Photo.Links.Small, previousBmp, ThumbsCache.CacheCollection.SpaceAlbum);
                }
                // Cancelling the pending FFImageLoading work keeps a load started for the old
                // photo from landing in the reused cell.
                FFImageLoading.Helpers.ServiceHelper.GetService<IImageService>().CancelWorkForView(_ivPhoto);
                _ivPhoto.SetImageDrawable(null); 
                _ivPhoto.SetBackgroundColor(Android.Graphics.Color.Transparent);
                _ivPhoto.ClearAnimation();
                _ivVideoIcon.Visibility = ViewStates.Gone;
                _ivDownloaded.Visibility = ViewStates.Gone;
                _ivComments.Visibility = ViewStates.Gone;
                _txtCommentsCount.Visibility = ViewStates.Gone;
            }
            catch (ObjectDisposedException) { }
        }

        public AlbumFile Photo { get; set; }

        public event EventHandler<TapLongTapCommandArgs> PhotoTapped;

        public void SetSelected(bool value, bool fromSwipe)
        {
            // Selection changes only in multi-select and only when a photo is bound.
            if (_multiSelectOn && Photo != null)
            {
                Photo.Selected = value;
                SetChecksVisibility();
            }
            // The event fires for any bound photo, but for the add tile only when the call does
            // not come from a swipe, so swiping across the tile never triggers adding media.
            if (Photo != null || (_isAddButton && !fromSwipe))
            {
                PhotoTapped?.Invoke(this, new TapLongTapCommandArgs(Photo, false));
            }
        }


        public void LongTap()
        {
            try
            {
                // A long press acts only outside multi-select and only on a photo.
                if (!_multiSelectOn && Photo != null)
                {
                    Vibrator vibrator = null;
                    // From API 31 the default vibrator comes from VibratorManager; older versions
                    // use the legacy VibratorService.
                    if (OperatingSystem.IsAndroidVersionAtLeast(31))
                    {
                        vibrator = (Context.GetSystemService(Context.VibratorManagerService) as VibratorManager).DefaultVibrator;
                    }
                    else
                    {
                        vibrator = Context.GetSystemService(Context.VibratorService) as Vibrator;
                    }

                    // From API 26 the vibrator takes a VibrationEffect and older versions take a
                    // raw duration; both buzz for 50 ms.
                    if (OperatingSystem.IsAndroidVersionAtLeast(26))
                    {
                        vibrator.Vibrate(VibrationEffect.CreateOneShot(50, VibrationEffect.DefaultAmplitude));
                    }
                    else
                    {
                        vibrator.Vibrate(50);
                    }

                    // Handlers get the long-tap args before Selected flips and plain tap args
                    // after it, and then the check marks are redrawn.
                    PhotoTapped?.Invoke(this, new TapLongTapCommandArgs(Photo, true));
                    Photo.Selected = !Photo.Selected;
                    PhotoTapped?.Invoke(this, new TapLongTapCommandArgs(Photo, false));
                    SetChecksVisibility();
                }
            }
            catch (Exception e)
            {
                App.Analytics.LogException("AlbumPhotoView.LongTap", e);
            }
        }
    }

    /// <summary>
    /// An ImageView that checks its bitmap before each draw, since drawing a recycled bitmap
    /// throws; a recycled one is logged as a RecycledImage event and cleared.
    /// </summary>
    public class CustomImageViewAlbum : ImageView
    {
        public CustomImageViewAlbum(Context context) : base(context)
        {
        }

        public CustomImageViewAlbum(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public CustomImageViewAlbum(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public CustomImageViewAlbum(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        /// <summary>
        /// Lets the runtime wrap an existing Java instance.
        /// </summary>
        protected CustomImageViewAlbum(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        protected override void OnDraw(Android.Graphics.Canvas canvas)
        {
            Bitmap bmp = (Drawable as BitmapDrawable)?.Bitmap;
            if (bmp != null && bmp.IsRecycled)
            {
                App.Analytics.LogEvent("RecycledImage", new Dictionary<string, string> { { "location", "AlbumListViewRenderer" } });
                SetImageBitmap(null);
            }

            base.OnDraw(canvas);
        }
    }

    /// <summary>
    /// Strips the native background, including the EditText underline, and all padding, so the text
    /// field has no frame.
    /// </summary>
    public class BorderlessEntryRenderer : Microsoft.Maui.Controls.Compatibility.Platform.Android.EntryRenderer
    {
        public BorderlessEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(Microsoft.Maui.Controls.Platform.ElementChangedEventArgs<Microsoft.Maui.Controls.Entry> e)
        {
            base.OnElementChanged(e);

            if (Element == null)
            {
                return;
            }

            Control.Background = null;
            Control.SetPadding(0, 0, 0, 0);
        }
    }
}
