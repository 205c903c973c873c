/*
 * Renders a MAUI ListView on Android as a photo gallery; the element's BindingContext must be an
 * IGalleryViewModel. On element change, the renderer subscribes to the view model's events and the
 * list's scroll state, then builds a GalleryAdapter through RefreshData. RefreshData flattens the
 * grouped photos, disposes any previous adapter and installs a new one. Scroll state, touches,
 * multi-select changes and appearing are all forwarded to the current GalleryAdapter, and its taps
 * go to the view model's ItemTappedCommand. A dark mode message rebuilds the adapter the same way.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using CommunityToolkit.Mvvm.Messaging;
using Lorvevo.Models;
using Lorvevo.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using AView = Android.Widget.AbsListView;
using Lorvevo.GestureRecognizers;

namespace Lorvevo.Maui.Droid.Renderer
{
    public class GalleryListViewRenderer : Microsoft.Maui.Controls.Handlers.Compatibility.ListViewRenderer
    {
        private IGalleryViewModel _viewModel;

        public GalleryListViewRenderer(Context context) : base(context)
        {
            // Messages arriving before OnElementChanged has set _viewModel are ignored. After
            // that, each message rebuilds the adapter from the view model's current data.
            WeakReferenceMessenger.Default.Register<Maui.Messages.DarkModeChangedMessage>(this, (r, m) =>
            {
                if (_viewModel != null)
                {
                    RefreshData(_viewModel);
                }
            });
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // All three view model handlers are removed, so a disposed renderer no longer
                // reacts to data, mode or appearing events.
                _viewModel.SetNeedsReload();
                _viewModel.DataChanged -= Element_DataChanged;
                _viewModel.MultiSelectModeChanged -= ViewModel_MultiSelectModeChanged;
                _viewModel.Appearing -= ViewModel_Appearing;

                if (Control.Adapter != null)
                {
                    // Android's ListView wraps its adapter in a HeaderViewListAdapter when headers
                    // or footers are present, so the GalleryAdapter may sit one level down. The
                    // same unwrapping is repeated in every handler below.
                    var groupIndexingAdapter = Control.Adapter as GalleryAdapter ?? (Control.Adapter as HeaderViewListAdapter)?.WrappedAdapter as GalleryAdapter;
                    if (groupIndexingAdapter != null)
                    {
                        groupIndexingAdapter.PhotoTapped -= Adapter_PhotoTapped;
                        groupIndexingAdapter.Dispose();
                    }
                    else
                    {
                        // An adapter that is not a GalleryAdapter has no tap handler to remove, so
                        // it is disposed and detached directly.
                        Control.Adapter.Dispose();
                        Control.Adapter = null;
                    }
                }
                Control.Adapter = null;
                WeakReferenceMessenger.Default.Unregister<Maui.Messages.DarkModeChangedMessage>(this);
            }
            catch (ObjectDisposedException)
            {
                // On disposing of an item with no elements on finishing iteration,
                // OD-exception is thrown, despite us checking it.
            }
            catch (Exception e)
            {
                // Exceptions are only logged, so base.Dispose always runs afterwards.
                App.Analytics.LogException("GalleryListViewRenderer.Dispose", e);
            }

            base.Dispose(disposing);
        }

        protected override void OnElementChanged(Microsoft.Maui.Controls.Platform.ElementChangedEventArgs<Microsoft.Maui.Controls.ListView> e)
        {
            base.OnElementChanged(e);

            try
            {
                if (Element == null)
                    return;

                // The cast throws if the BindingContext is not an IGalleryViewModel. The exception
                // is caught and logged below, leaving the list with no gallery adapter.
                _viewModel = (IGalleryViewModel)Element.BindingContext;
                // Each handler is removed before it is added, so repeated element changes on the
                // same view model never subscribe twice.
                _viewModel.DataChanged -= Element_DataChanged;
                _viewModel.DataChanged += Element_DataChanged;
                _viewModel.MultiSelectModeChanged -= ViewModel_MultiSelectModeChanged;
                _viewModel.MultiSelectModeChanged += ViewModel_MultiSelectModeChanged;
                _viewModel.Appearing -= ViewModel_Appearing;
                _viewModel.Appearing += ViewModel_Appearing;

                Control.ScrollStateChanged -= Control_ScrollStateChanged;
                Control.ScrollStateChanged += Control_ScrollStateChanged;
                
                // The first adapter is built here, after the subscriptions are in place.
                RefreshData(_viewModel);
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("GalleryListViewRenderer.OnElementChanged", ex);
            }
        }

        private void Control_ScrollStateChanged(object sender, AView.ScrollStateChangedEventArgs e)
        {
            if (Control.Adapter != null)
            {
                var groupIndexingAdapter = Control.Adapter as GalleryAdapter ?? (Control.Adapter as HeaderViewListAdapter)?.WrappedAdapter as GalleryAdapter;
                if (groupIndexingAdapter != null)
                {
                    // Every state other than Idle, whether a touch scroll or a fling, counts as
                    // scrolling.
                    groupIndexingAdapter?.SetScrolling(e.ScrollState != Android.Widget.ScrollState.Idle);
                }
            }
        }

        private void ViewModel_Appearing(object sender, System.EventArgs e)
        {
            if (Control?.Adapter != null)
            {
                var groupIndexingAdapter = Control.Adapter as GalleryAdapter ?? (Control.Adapter as HeaderViewListAdapter)?.WrappedAdapter as GalleryAdapter;
                if (groupIndexingAdapter != null)
                {
                    // Each time the view model appears, the existing adapter is refreshed softly
                    // instead of being rebuilt.
                    groupIndexingAdapter?.SoftRefresh();
                }
            }
        }

        private void ViewModel_MultiSelectModeChanged(object sender, bool e)
        {
            if (Control.Adapter != null)
            {
                var groupIndexingAdapter = Control.Adapter as GalleryAdapter ?? (Control.Adapter as HeaderViewListAdapter)?.WrappedAdapter as GalleryAdapter;
                if (groupIndexingAdapter != null)
                {
                    // The new mode is passed to the existing adapter so that rows already shown
                    // switch in place.
                    groupIndexingAdapter?.SetMultiSelectMode(e);
                }
            }
        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            try
            {
                if (Control.Adapter != null)
                {
                    var groupIndexingAdapter = Control.Adapter as GalleryAdapter ?? (Control.Adapter as HeaderViewListAdapter)?.WrappedAdapter as GalleryAdapter;
                    if (groupIndexingAdapter != null)
                    {
                        // When the adapter consumes the touch, the list's own dispatch is skipped.
                        // Otherwise, or after a logged exception, the event falls through to
                        // base.DispatchTouchEvent.
                        if (groupIndexingAdapter?.ProcessTouch(e) == true)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("GalleryListViewRenderer.DispatchTouchEvent", ex);
            }

            return base.DispatchTouchEvent(e);
        }

        private void RefreshData(IGalleryViewModel vm)
        {
            try
            {
                if (vm.Photos != null)
                {
                    // The grouped photos become one flat list, with a title-only header item
                    // before each group's rows. For example, group A with two rows and group B
                    // with one row give [A, a1, a2, B, b1], five items in total.
                    var items = new List<MediaRow>();
                    foreach (var mediaRowList in vm.Photos)
                    {
                        items.Add(new MediaRow { Title = mediaRowList.Key });
                        items.AddRange(mediaRowList);
                    }
                    if (Control.Adapter != null)
                    {
                        var groupIndexingAdapter = Control.Adapter as GalleryAdapter ?? (Control.Adapter as HeaderViewListAdapter)?.WrappedAdapter as GalleryAdapter;
                        if (groupIndexingAdapter != null)
                        {
                            // The old adapter is unhooked before it is disposed so that it cannot
                            // send taps to the view model afterwards.
                            groupIndexingAdapter.PhotoTapped -= Adapter_PhotoTapped;
                            groupIndexingAdapter.Dispose();
                        }
                        else
                        {
                            Control.Adapter.Dispose();
                            Control.Adapter = null;
                        }
                    }

                    // A new adapter is created on every refresh. Its row width is the smaller of
                    // the two pixel values; for 1080 and 2340, rows are laid out for 1080.
                    var adapter = new GalleryAdapter(Context, items, Math.Min(AndroidUtils.GetWithPixels(), AndroidUtils.GetHeightPixels()), vm.MultiSelectOn);
                    adapter.PhotoTapped += Adapter_PhotoTapped;
                    Control.Adapter = adapter;
                }
            }
            catch (Exception e)
            {
                App.Analytics.LogException("GalleryListViewRenderer.RefreshData", e);
            }
        }

        private void Element_DataChanged(object sender, EventArgs e)
        {
            // The sender is assumed to be the view model raising DataChanged; an invalid cast
            // would throw here.
            var vm = (IGalleryViewModel)sender;
            RefreshData(vm);
        }

        private void Adapter_PhotoTapped(object sender, TapLongTapCommandArgs e)
        {
            // A null ItemTappedCommand makes the tap a no-op.
            _viewModel.ItemTappedCommand?.Execute(e);
        }
    }
}
