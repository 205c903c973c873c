/*
 * Hosts the transfers list as a native Android ListView inside a compatibility view renderer. The
 * ListView and its TransfersListAdapter are built the first time an element property changes while
 * no native control exists. The adapter's cancel events go to the bound TransfersViewModel and
 * App.TransferManager; for waiting or transferring uploads, AskRemoveSyncWarning first asks
 * whether to also delete from the cloud. A dark-mode message refreshes the adapter, and Dispose
 * unhooks everything and releases the adapter on the main thread.
 */
using Android.Content;
using Android.Widget;
using AndroidX.Core.Content;
using CommunityToolkit.Mvvm.Messaging;
using Lorvevo.Maui.Droid.Renderer;
using Lorvevo.Maui.Messages;
using Lorvevo.Models.Database;
using Lorvevo.Services;
using Lorvevo.ViewModels;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Handlers.Compatibility;
using Microsoft.Maui.Controls.Platform.Compatibility;
using System;
using System.ComponentModel;
using System.Linq;
using ListView = Android.Widget.ListView;

namespace Lorvevo.Maui.Droid.Renderer;

public partial class TransfersListViewRenderer : ViewRenderer
{
    private ListView _listView;
    private TransfersListAdapter _adapter;

    public TransfersListViewRenderer(Context context) : base(context)
    {
        // The messenger holds this renderer by weak reference. The refresh is marshalled to the
        // main thread and does nothing before the adapter exists.
        WeakReferenceMessenger.Default.Register<DarkModeChangedMessage>(this, (r, m) =>
        {
            MainThread.InvokeOnMainThreadAsync(new System.Action(() =>
            {
                _adapter?.Refresh();
            }));
        });
    }

    protected override void Dispose(bool disposing)
    {
        try
        {
            if (_adapter != null)
            {
                _adapter.ViewTapped -= adapter_ViewTapped;
                _adapter.ViewCanceled -= adapter_ViewCanceled;
                _adapter.ViewGroupCanceled -= adapter_ViewGroupCanceled;

                // The handlers are removed at once, while detaching and disposing are queued on
                // the main thread. The ListView drops the adapter before the adapter is disposed.
                MainThread.InvokeOnMainThreadAsync(new System.Action(() =>
                {
                    if (_listView != null)
                    {
                        _listView.Adapter = null;
                    }
                    _adapter.Dispose();
                    _adapter = null;
                }));
            }
            WeakReferenceMessenger.Default.Unregister<DarkModeChangedMessage>(this);
        }
        catch (Exception exc)
        {
            App.Analytics.LogException("TransfersListViewRenderer.Dispose", exc);
        }

        base.Dispose(disposing);
    }

    protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        base.OnElementPropertyChanged(sender, e);
        try
        {
            // Control stays null until SetNativeControl runs, so the list and the adapter are
            // created once, on the first property change.
            if (Control == null)
            {
                // Example: if GetWithPixels returns 1080 and the 16 + 16 dp margins convert to 64
                // px, the adapter gets a width of 1016.
                int horizontalMargin = (int)AndroidUtils.ConvertDpToPx(Context, (float)(Element.Margin.Left + Element.Margin.Right));
                _adapter = new TransfersListAdapter(Context, AndroidUtils.GetWithPixels() - horizontalMargin);
                _adapter.ViewTapped += adapter_ViewTapped;
                _adapter.ViewCanceled += adapter_ViewCanceled;
                _adapter.ViewGroupCanceled += adapter_ViewGroupCanceled;

                _listView = new ListView(Context);
                _listView.Adapter = _adapter;
                _listView.Divider = ContextCompat.GetDrawable(Context, Resource.Drawable.list_divider);
                _listView.DividerHeight = (int)AndroidUtils.ConvertDpToPx(Context, 3);
                _listView.VerticalScrollBarEnabled = false;

                SetNativeControl(_listView);
            }
        }
        catch (Exception exc)
        {
            App.Analytics.LogException("TransfersListViewRenderer.OnElementPropertyChanged", exc);
        }
    }

    private async void adapter_ViewGroupCanceled(object sender, TransferStatus e)
    {
        if (Element?.BindingContext != null)
        {
            var viewModel = Element?.BindingContext as TransfersViewModel;
            if (viewModel != null)
            {
                bool deleteFromCloudChecked = false;
                // The cloud-delete question is asked only for Waiting or Transferring groups that
                // hold at least one upload that is not soft-deleted. Every other group is
                // cancelled with deleteFromCloud false.
                if (e == TransferStatus.Waiting || e == TransferStatus.Transferring)
                {
                    var items = App.TransferManager.Transfers.Where(x => x.Status == e && x.SoftDeleted == false && x.TransferType == TransferType.Upload).ToList();
                    if (items != null && items.Count > 0)
                    {
                        deleteFromCloudChecked = await viewModel.AskRemoveSyncWarning();
                    }
                }
                App.TransferManager.CancelGroup(e, deleteFromCloudChecked);
            }
        }
    }

    private async void adapter_ViewCanceled(object sender, TransferItemExt e)
    {
        // Nothing happens unless the binding context is a TransfersViewModel.
        if (Element?.BindingContext != null)
        {
            var viewModel = Element?.BindingContext as TransfersViewModel;
            if (viewModel != null)
            {
                bool deleteFromCloudChecked = false;
                // Only uploads that are waiting or transferring trigger the question; downloads
                // and other items cancel with deleteFromCloud false.
                if (e.TransferType == TransferType.Upload)
                {
                    if (e.Status == TransferStatus.Waiting || e.Status == TransferStatus.Transferring)
                    {
                        deleteFromCloudChecked = await viewModel.AskRemoveSyncWarning();
                    }
                }

                App.TransferManager.CancelTransfer(e, false, deleteFromCloudChecked);
            }
        }
    }
}
