/*
 * Builds the Android views for a transfers list: a grid row of six photo tiles, a section header
 * for one transfer status, a single transfer row, and an ImageView that will not draw a recycled
 * bitmap. Each row view inflates a layout resource, detaches the result from any parent, adds it
 * to itself and finds its children by resource id. Taps and cancels on child views are raised
 * again as the row's own events, carrying a TransferItemExt or TransferStatus, so an owner
 * subscribes once per row. Each Dispose detaches its handlers and clears its fields before base
 * disposal, ignores ObjectDisposedException and logs any other exception. Until Setup is called,
 * the header's status field holds its default value, and its buttons act on that value.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using Lorvevo.Models.Database;
using System;
using System.Collections.Generic;
using Android.Runtime;
using Java.Lang;
using Exception = System.Exception;
using Object = Java.Lang.Object;
using View = Android.Views.View;
using ImageButton = Android.Widget.ImageButton;
using Color = Android.Graphics.Color;

namespace Lorvevo.Maui.Droid.Renderer;

public partial class TransfersGridView : LinearLayout
{
    /// <summary>
    /// The six tiles of one grid row; _pv1 is the one laid out with no start margin in the
    /// constructor.
    /// </summary>
    private TransferPhotoView _pv1;
    private TransferPhotoView _pv2;
    private TransferPhotoView _pv3;
    private TransferPhotoView _pv4;
    private TransferPhotoView _pv5;
    private TransferPhotoView _pv6;

    /// <summary>
    /// Raised when a tile is clicked, with the tile as sender and the transfer that the tile
    /// returns from GetTransfer.
    /// </summary>
    public event EventHandler<TransferItemExt> ViewTapped;
    /// <summary>
    /// Relays a tile's own ViewCanceled unchanged, including its sender.
    /// </summary>
    public event EventHandler<TransferItemExt> ViewCanceled;

    public TransfersGridView(Context context, int size) : base(context)
    {
        // Inflating with a null root returns the layout's top view; the Parent check below
        // detaches it if it is attached anyway, because AddView throws for a child that already
        // has a parent.
        var root = ((LayoutInflater)context.GetSystemService(Context.LayoutInflaterService)).Inflate(2131493023, null, true);
        if (root.Parent != null)
        {
            ((ViewGroup)root.Parent).RemoveView(root);
        }
        AddView(root);

        _pv1 = root.FindViewById<TransferPhotoView>(2131296767);
        _pv2 = root.FindViewById<TransferPhotoView>(2131296768);
        _pv3 = root.FindViewById<TransferPhotoView>(2131296769);
        _pv4 = root.FindViewById<TransferPhotoView>(2131296770);
        _pv5 = root.FindViewById<TransferPhotoView>(2131296771);
        _pv6 = root.FindViewById<TransferPhotoView>(2131296772);

        // Each tile is a square of size pixels, and every tile except _pv1 gets a 3dp start
        // margin; with size 100 and a density of 2 the tiles need 6 × 100 + 5 × 6 = 630 px in
        // total.
        SetImageSize(size, _pv1, true);
        SetImageSize(size, _pv2);
        SetImageSize(size, _pv3);
        SetImageSize(size, _pv4);
        SetImageSize(size, _pv5);
        SetImageSize(size, _pv6);

        // All six tiles share the same two handlers, which tell the tiles apart by sender.
        _pv1.Clickable = true;
        _pv1.Click += Pv_Click;
        _pv1.ViewCanceled += Pv_ViewCanceled;

        _pv2.Clickable = true;
        _pv2.Click += Pv_Click;
        _pv2.ViewCanceled += Pv_ViewCanceled;

        _pv3.Clickable = true;
        _pv3.Click += Pv_Click;
        _pv3.ViewCanceled += Pv_ViewCanceled;

        _pv4.Clickable = true;
        _pv4.Click += Pv_Click;
        _pv4.ViewCanceled += Pv_ViewCanceled;

        _pv5.Clickable = true;
        _pv5.Click += Pv_Click;
        _pv5.ViewCanceled += Pv_ViewCanceled;

        _pv6.Clickable = true;
        _pv6.Click += Pv_Click;
        _pv6.ViewCanceled += Pv_ViewCanceled;
    }

    private void Pv_ViewCanceled(object sender, TransferItemExt ti)
    {
        ViewCanceled?.Invoke(sender, ti);
    }

    private void Pv_Click(object sender, EventArgs e)
    {
        // The sender is cast back to TransferPhotoView, so this handler must only be attached to
        // tiles; the transfer is read from the tile at click time, not stored in the row.
        ViewTapped?.Invoke(sender, ((TransferPhotoView)sender).GetTransfer());
    }

    /// <summary>
    /// Builds new LinearLayout params for each tile; the margin is converted from dp to pixels so
    /// the spacing scales with screen density.
    /// </summary>
    private void SetImageSize(int size, TransferPhotoView pv, bool first = false)
    {
        var layoutParams = new LayoutParams(size, size)
        {
            MarginStart = first ? 0 : (int)AndroidUtils.ConvertDpToPx(Context, 3)
        };
        pv.LayoutParameters = layoutParams;
    }

    /// <summary>
    /// The null-conditional calls let Clean run after Dispose has cleared the tile fields.
    /// </summary>
    public void Clean()
    {
        _pv1?.Clean();
        _pv2?.Clean();
        _pv3?.Clean();
        _pv4?.Clean();
        _pv5?.Clean();
        _pv6?.Clean();
    }

    /// <summary>
    /// Handlers are removed before the fields are cleared and base disposal runs, so a later Click
    /// on a tile no longer reaches this row's events.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        try
        {
            if (_pv1 != null)
            {
                _pv1.Click -= Pv_Click;
                _pv1.ViewCanceled -= Pv_ViewCanceled;
            }
            if (_pv2 != null)
            {
                _pv2.Click -= Pv_Click;
                _pv2.ViewCanceled -= Pv_ViewCanceled;
            }
            if (_pv3 != null)
            {
                _pv3.Click -= Pv_Click;
                _pv3.ViewCanceled -= Pv_ViewCanceled;
            }
            if (_pv4 != null)
            {
                _pv4.Click -= Pv_Click;
                _pv4.ViewCanceled -= Pv_ViewCanceled;
            }
            if (_pv5 != null)
            {
                _pv5.Click -= Pv_Click;
                _pv5.ViewCanceled -= Pv_ViewCanceled;
            }
            if (_pv6 != null)
            {
                _pv6.Click -= Pv_Click;
                _pv6.ViewCanceled -= Pv_ViewCanceled;
            }

            _pv1 = null;
            _pv2 = null;
            _pv3 = null;
            _pv4 = null;
            _pv5 = null;
            _pv6 = null;

            base.Dispose(disposing);
        }
        catch (ObjectDisposedException)
        {
        }
        catch (Exception ex)
        {
            App.Analytics.LogException("TransferGridView.Dispose", ex);
        }
    }
}

public class TransfersHeaderView : LinearLayout
{
    private TextView _tvTitle;
    private LinearLayout _llHeader;
    private ImageButton _btnTriangle;
    private ImageButton _btnReload;
    private ImageButton _btnClose;
    private TextView _tvNoFiles;
    /// <summary>
    /// Status of the section this header shows; Setup sets it, and all three button handlers read
    /// it.
    /// </summary>
    private TransferStatus _status;

    /// <summary>
    /// Raised by the close button with the header's current section status.
    /// </summary>
    public event EventHandler<TransferStatus> ViewGroupCanceled;

    public TransfersHeaderView(Context context, int rowWidth) : base(context)
    {
        var llh = ((LayoutInflater)context.GetSystemService(Context.LayoutInflaterService)).Inflate(2131493024, null, true);
        if (llh.Parent != null)
        {
            ((ViewGroup)llh.Parent).RemoveView(llh);
        }
        AddView(llh);
        
        _tvTitle = llh.FindViewById<TextView>(2131296941);
        _tvNoFiles = llh.FindViewById<TextView>(2131296939);
        // The empty-section text is set once here; Setup decides whether it is visible.
        _tvNoFiles.Text = Core.Resources.CommonStrings.no_transfers_in_section;
        _llHeader = llh.FindViewById<LinearLayout>(2131296586);

        // The header bar spans the full row width at a fixed 32dp height, with 10dp margins above
        // and below.
        var layoutParams = new LayoutParams(rowWidth, (int)AndroidUtils.ConvertDpToPx(Context, 32));
        layoutParams.SetMargins(0, (int)AndroidUtils.ConvertDpToPx(Context, 10), 0, (int)AndroidUtils.ConvertDpToPx(Context, 10));
        _llHeader.LayoutParameters = layoutParams;

        _btnTriangle = llh.FindViewById<ImageButton>(2131296382);
        _btnTriangle.Click += _btnTriangle_Click;

        _btnReload = llh.FindViewById<ImageButton>(2131296380);
        _btnReload.Click += _btnReload_Click;

        _btnClose = llh.FindViewById<ImageButton>(2131296378);
        _btnClose.Click += _btnClose_Click;
    }

    private void _btnClose_Click(object sender, EventArgs e)
    {
        ViewGroupCanceled?.Invoke(sender, _status);
    }

    private void _btnReload_Click(object sender, EventArgs e)
    {
        // Passes the section status to the transfer manager; the header holds no transfer items
        // itself.
        App.TransferManager.ReloadAll(_status);
    }

    private void _btnTriangle_Click(object sender, EventArgs e)
    {
        // Flips the manager's visibility flag for this header's section, and Unknow does nothing;
        // the triangle icon is not changed here and changes only on the next Setup call.
        switch (_status)
        {
            case TransferStatus.Unknow:
                break;
            case TransferStatus.Waiting:
                App.TransferManager.ShowWaitingFiles = !App.TransferManager.ShowWaitingFiles;
                break;
            case TransferStatus.Done:
                App.TransferManager.ShowFinishedFiles = !App.TransferManager.ShowFinishedFiles;
                break;
            case TransferStatus.Error:
                App.TransferManager.ShowErrorFiles = !App.TransferManager.ShowErrorFiles;
                break;
            case TransferStatus.Cancelled:
                App.TransferManager.ShowCancelledFiles = !App.TransferManager.ShowCancelledFiles;
                break;
        }
    }

    protected override void Dispose(bool disposing)
    {
        try
        {
            if (_btnTriangle != null)
            {
                _btnTriangle.Click -= _btnTriangle_Click;
            }
            if (_btnReload != null)
            {
                _btnReload.Click -= _btnReload_Click;
            }
            if (_btnClose != null)
            {
                _btnClose.Click -= _btnClose_Click;
            }

            _btnTriangle = null;
            _btnReload = null;
            _btnClose = null;

            base.Dispose(disposing);
        }
        catch (ObjectDisposedException)
        {
        }
        catch (Exception ex)
        {
            App.Analytics.LogException("TransferHeaderView.Dispose", ex);
        }
    }

    /// <summary>
    /// Binds the header to one section; list supplies only the count in the title and the empty
    /// check. For Unknow the title and reload button keep their previous values, while the
    /// background becomes white because color starts as white.
    /// </summary>
    public void Setup(List<TransferItemExt> list, TransferStatus status, bool sectionVisible, bool isDarkMode)
    {
        _status = status;
        Color color = Color.White;
        switch (_status)
        {
            case TransferStatus.Unknow:
                break;
            case TransferStatus.Waiting:
                _tvTitle.Text = $"{Core.Resources.CommonStrings.transfer_status_waiting} ({list.Count})";
                color = new Color(ContextCompat.GetColor(Context, 2131100465));
                // Reload is visible only for Error and Cancelled; each case sets it so that a
                // later Setup call with another status does not inherit the previous value.
                _btnReload.Visibility = ViewStates.Gone;
                break;
            case TransferStatus.Done:
                _tvTitle.Text = $"{Core.Resources.CommonStrings.transfer_status_finished} ({list.Count})";
                color = new Color(ContextCompat.GetColor(Context, 2131100464));
                _btnReload.Visibility = ViewStates.Gone;
                break;
            case TransferStatus.Error:
                _tvTitle.Text = $"{Core.Resources.CommonStrings.transfer_status_error} ({list.Count})";
                color = new Color(ContextCompat.GetColor(Context, 2131100463));
                _btnReload.Visibility = ViewStates.Visible;
                break;
            case TransferStatus.Cancelled:
                _tvTitle.Text = $"{Core.Resources.CommonStrings.transfer_status_cancelled} ({list.Count})";
                color = new Color(ContextCompat.GetColor(Context, 2131100462));
                _btnReload.Visibility = ViewStates.Visible;
                break;
        }

        // BackgroundTintList exists from Lollipop on and tints the existing background drawable;
        // older versions replace the background with a flat color.
        if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
        {
            _llHeader.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(color);
        }
        else
        {
            _llHeader.SetBackgroundColor(color);
        }

        // The empty note shows only when the section is expanded and has no items: sectionVisible
        // true with 0 items shows it, while a collapsed empty section hides it.
        var visible = sectionVisible && list.Count == 0;
        _tvNoFiles.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        // The note is white in dark mode and otherwise takes a color resource.
        _tvNoFiles.SetTextColor(isDarkMode ? Color.White : new((int)ContextCompat.GetColor(Context, 2131100456)));

        // The triangle icon shows whether the section is expanded or collapsed.
        _btnTriangle.SetImageResource(sectionVisible ? 2131231517 : 2131231416);
    }
}

public partial class TransferView : LinearLayout
{
    private RelativeLayout _rl;
    private TransferPhotoView _pv;
    private TextView _tvFileName;
    private TextView _tvError;
    private TextView _tvProgress;
    private ImageButton _btnCloseTransfer;
    private ImageButton _btnReload;
    private ImageView _ivTransferType;
    /// <summary>
    /// The transfer reported by the tap and cancel events; both send whatever this field holds at
    /// click time.
    /// </summary>
    private TransferItemExt _transfer;
    public event EventHandler<TransferItemExt> ViewTapped;
    public event EventHandler<TransferItemExt> ViewCanceled;

    public TransferView(Context context, int size) : base(context)
    {
        var layout = ((LayoutInflater)context.GetSystemService(Context.LayoutInflaterService)).Inflate(2131493025, null, true);
        if (layout.Parent != null)
        {
            ((ViewGroup)layout.Parent).RemoveView(layout);
        }
        AddView(layout);

        _rl = layout.FindViewById<RelativeLayout>(2131296791);
        _pv = layout.FindViewById<TransferPhotoView>(2131296766);
        _pv.Clickable = true;
        _pv.Click += Pv_Click;

        _tvFileName = layout.FindViewById<TextView>(2131296938);
        _tvError = layout.FindViewById<TextView>(2131296937);
        _tvProgress = layout.FindViewById<TextView>(2131296940);
        _btnCloseTransfer = layout.FindViewById<ImageButton>(2131296379);
        _btnReload = layout.FindViewById<ImageButton>(2131296380);
        // This lookup starts at the row rather than at layout, which still finds it because layout
        // is the row's child.
        _ivTransferType = FindViewById<ImageView>(2131296567);

        _btnCloseTransfer.Click += BtnClose_Click;
        _btnReload.Click += BtnReload_Click;

        // Only the inner RelativeLayout gets the square size-by-size params; the row itself keeps
        // its default params.
        _rl.LayoutParameters = new LayoutParams(size, size);
    }

    private void Pv_Click(object sender, EventArgs e)
    {
        // The sender here is the photo view, whereas BtnClose_Click passes the row itself.
        ViewTapped?.Invoke(sender, _transfer);
    }

    private void BtnClose_Click(object sender, EventArgs e)
    {
        ViewCanceled?.Invoke(this, _transfer);
    }

    /// <summary>
    /// With fromDispose true the photo view is left alone and only the type icon is cleared.
    /// </summary>
    public void Clean(bool fromDispose)
    {
        if (!fromDispose)
        {
            _pv.Clean();
        }
        _ivTransferType.SetImageDrawable(null);
    }

    /// <summary>
    /// Handlers are removed before the fields are cleared, so clicks after disposal no longer raise
    /// this row's events.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        try
        {
            if (_btnCloseTransfer != null)
            {
                _btnCloseTransfer.Click -= BtnClose_Click;
            }
            if (_btnReload != null)
            {
                _btnReload.Click -= BtnReload_Click;
            }
            if (_pv != null)
            {
                _pv.Click -= Pv_Click;
            }

            _btnCloseTransfer = null;
            _btnReload = null;
            _pv = null;

            base.Dispose(disposing);
        }
        catch (ObjectDisposedException)
        {
        }
        catch (Exception ex)
        {
            App.Analytics.LogException("TransferView.Dispose", ex);
        }
    }
}

/// <summary>
/// Drawing a recycled bitmap throws, so OnDraw checks for one first, logs an analytics event and
/// clears the image before the base draw runs.
/// </summary>
public class CustomImageViewTransfer : ImageView
{
    public CustomImageViewTransfer(Context context) : base(context)
    {
    }

    public CustomImageViewTransfer(Context context, IAttributeSet attrs) : base(context, attrs)
    {
    }

    public CustomImageViewTransfer(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
    {
    }

    public CustomImageViewTransfer(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
    {
    }

    protected CustomImageViewTransfer(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
    {
    }

    protected override void OnDraw(Canvas canvas)
    {
        var bitmap = (Drawable as BitmapDrawable)?.Bitmap;
        // Only a BitmapDrawable is checked; any other drawable, or none, gives a null bitmap and
        // is drawn as usual.
        if (bitmap is { IsRecycled: true })
        {
            App.Analytics.LogEvent("RecycledImage", new() { { "location", "TransfersListViewRenderer" } });
            SetImageBitmap(null);
        }
        base.OnDraw(canvas);
    }
}
