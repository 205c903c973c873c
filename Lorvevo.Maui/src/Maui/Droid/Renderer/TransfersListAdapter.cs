/*
 * Feeds an Android list showing transfers in four fixed sections: waiting, error, cancelled and
 * done. Each section always has a header. Visible waiting and done transfers are packed six to a
 * grid row, while error and cancelled transfers get one row each. Count, GetItemViewType and
 * GetDataObject all map a flat list position onto this layout by walking the sections in order
 * over the same snapshot of non-deleted transfers. That snapshot is rebuilt whenever
 * TransferManager reports a change. GetView builds or reuses header, grid and row views,
 * subscribes to their events and re-raises them as the adapter's own events, and Dispose removes
 * those subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using Lorvevo.Models.Database;
using Lorvevo.Services;
using View = Android.Views.View;

namespace Lorvevo.Maui.Droid.Renderer
{
    public class TransfersListAdapter : ArrayAdapter<TransfersList>
    {
        /// <summary>
        /// The manager is subscribed to in the constructor and released in Dispose.
        /// </summary>
        private TransferManager _transferManager;
        /// <summary>
        /// The snapshot every position lookup works from; it is replaced only by Refresh, so Count
        /// and GetView agree between change notifications.
        /// </summary>
        private List<TransferItemExt> _transfers;
        private int _rowWidth;
        private int _rowHeight;
        /// <summary>
        /// Every view this adapter has created and subscribed to, kept so Dispose can detach the
        /// handlers; recycled views of the wrong type are removed from these lists.
        /// </summary>
        private List<TransfersHeaderView> _allHeaderViews;
        private List<TransfersGridView> _allGridViews;
        private List<TransferView> _allRowViews;

        public event EventHandler<TransferItemExt> ViewTapped;
        public event EventHandler<TransferItemExt> ViewCanceled;
        public event EventHandler<TransferStatus> ViewGroupCanceled;

        public TransfersListAdapter(Context context, int rowWidth)
            : base(context, 0)
        {
            // The gutter is converted from 3 dp and truncated to whole pixels.
            int gutter = (int)AndroidUtils.ConvertDpToPx(Context, 3f);
            int numColumns = 6;
            _transferManager = App.TransferManager;
            _transfers = new List<TransferItemExt>(_transferManager.Transfers.Where(t => !t.SoftDeleted).ToList());
            _transferManager.Changed += OnTransferManagerChanged;
            _rowWidth = rowWidth;
            // Six square cells plus five gutters fill the row. For example, a width of 1080 px and
            // a 9 px gutter give (1080 - 45) / 6 = 172 px, rounded down.
            _rowHeight = (_rowWidth - (numColumns - 1) * gutter) / numColumns;
            _allGridViews = new List<TransfersGridView>();
            _allRowViews = new List<TransferView>();
            _allHeaderViews = new List<TransfersHeaderView>();
        }

        private void OnTransferManagerChanged(object sender, EventArgs e)
        {
            Refresh();
        }

        /// <summary>
        /// The snapshot excludes soft-deleted transfers; NotifyDataSetChanged makes the list query
        /// Count and GetView again against it.
        /// </summary>
        public void Refresh()
        {
            try
            {
                _transfers = new List<TransferItemExt>(_transferManager.Transfers.Where(t => !t.SoftDeleted).ToList());
                NotifyDataSetChanged();
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("TansfersListViewRenderer.Refresh", ex);
            }
        }

        public override int ViewTypeCount
        {
            get
            {
                // Android requires every value returned by GetItemViewType to lie in the range 0
                // to ViewTypeCount - 1.
                return 3; // header, grid and row
            }
        }

        public override int Count
        {
            get
            {
                // Until the manager is ready the list is empty, not even headers.
                if (!_transferManager.IsReady)
                {
                    return 0;
                }

                // The section flags here must match IsSectionVisible used by GetItemViewType and
                // GetDataObject, otherwise positions and types drift apart. For example, 14
                // waiting, 3 error, cancelled hidden and 5 done give 4 + 3 + 3 + 0 + 1 = 11
                // positions.
                int count = 4; // Each section has a header
                try
                {
                    // Waiting
                    if (_transferManager.ShowWaitingFiles)
                    {
                        var waiting = _transfers.Where(x => x.Status == TransferStatus.Waiting).ToList();
                        // Waiting and done are counted in grid rows: ceil(14 / 6) = 3 for 14
                        // items.
                        count += (int)Math.Ceiling((double)waiting.Count / 6);
                    }

                    // Error
                    if (_transferManager.ShowErrorFiles)
                    {
                        var errors = _transfers.Where(x => x.Status == TransferStatus.Error).ToList();
                        count += errors.Count;
                    }

                    // Cancelled
                    if (_transferManager.ShowCancelledFiles)
                    {
                        var cancelled = _transfers.Where(x => x.Status == TransferStatus.Cancelled).ToList();
                        count += cancelled.Count;
                    }

                    // Finished
                    if (_transferManager.ShowFinishedFiles)
                    {
                        var finished = _transfers.Where(x => x.Status == TransferStatus.Done).ToList();
                        count += (int)Math.Ceiling((double)finished.Count / 6);
                    }
                }
                catch (Exception ex)
                {
                    App.Analytics.LogException("TransfersListAdapter.GetCount", ex);
                }

                return count;
            }
        }

        /// <summary>
        /// Fixes the section order used by every position walk; an out-of-range section falls back
        /// to Waiting.
        /// </summary>
        public TransferStatus GetStatusForSection(int section)
        {
            switch (section)
            {
                case 0: return TransferStatus.Waiting;
                case 1: return TransferStatus.Error;
                case 2: return TransferStatus.Cancelled;
                case 3: return TransferStatus.Done;
            }
            return TransferStatus.Waiting;
        }

        /// <summary>
        /// Walks sections in order, counting the header and then each row of the section until the
        /// running index reaches the position. In the 11-position example, position 4 is the error
        /// header and position 10 is the done grid.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            try
            {
                int absolute = -1;
                for (int section = 0; section < 4; section++)
                {
                    absolute++;
                    if (absolute == position)
                    {
                        return 0;  // header type
                    }

                    TransferStatus status = GetStatusForSection(section);
                    var transfers = _transfers.Where(x => x.Status == status).ToList();
                    // A hidden section contributes only its header, and its transfers take no
                    // positions.
                    if (transfers != null && _transferManager.IsSectionVisible(status))
                    {
                        // Grid sections advance six transfers per position and row sections
                        // advance one.
                        int dataSetSize = (status == TransferStatus.Waiting || status == TransferStatus.Done) ? 6 : 1;
                        for (int index = 0; index < transfers.Count; index += dataSetSize)
                        {
                            absolute++;
                            if (absolute == position)
                            {
                                // GetView casts these values to TransferViewType and compares them
                                // with Header, Grid and Row, so that enum must line up with 0, 1
                                // and 2.
                                return (status == TransferStatus.Waiting || status == TransferStatus.Done) ? 1 : 2; // grid and row type
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("TransfersListAdapter.GetItemViewType", ex);
            }
            // Unmatched positions and failures are reported as headers.
            return 0; // header type
        }

        /// <summary>
        /// Uses the same walk as GetItemViewType but returns the data. A header gets the full list
        /// of its status whether or not the section is visible, a grid gets a page of up to six,
        /// and a row gets a single transfer.
        /// </summary>
        public object GetDataObject(int position, out TransferStatus outStatus)
        {
            int absolute = -1;
            for (int section = 0; section < 4; section++)
            {
                TransferStatus status = GetStatusForSection(section);
                outStatus = status;

                absolute++;
                if (absolute == position)
                {
                    // is header type
                    var transfers = _transfers.Where(x => x.Status == status).ToList();
                    return transfers;
                }

                var transfersForStatus = _transfers.Where(x => x.Status == status).ToList();
                if (transfersForStatus != null && _transferManager.IsSectionVisible(status))
                {
                    int dataSetSize = (status == TransferStatus.Waiting || status == TransferStatus.Done) ? 6 : 1;
                    for (int index = 0; index < transfersForStatus.Count; index += dataSetSize)
                    {
                        absolute++;
                        if (absolute == position)
                        {
                            if (status == TransferStatus.Waiting || status == TransferStatus.Done)
                            {
                                var page = new List<TransferItemExt>();
                                // Copies at most six items starting at index; the last page holds
                                // the remainder, for example items 12 and 13 of 14.
                                for (var i = index; i < transfersForStatus.Count; i++)
                                {
                                    if (i >= index + 6)
                                    {
                                        break;
                                    }
                                    page.Add(transfersForStatus[i]);
                                }
                                return page; // is section type
                            }
                            return transfersForStatus[index]; // is row type
                        }
                    }
                }
            }
            // A position past the end yields null with status All.
            outStatus = TransferStatus.All;
            return null;
        }

        // Create a new View for the specified data element
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View itemView = convertView;
            try
            {
                // Figure out which view type will be used to render this view...
                TransferViewType type = (TransferViewType)GetItemViewType(position);

                // ...so we can tell if convertView can be reused for this view
                // or we need to create a new one because the existing one was
                // being reused by a separate view type.
                if (itemView != null)
                {
                    // A recycled view of another type cannot be rebound, so it is dropped from
                    // tracking, its handlers are detached and a new view is created.
                    TransfersGridView gridView = itemView as TransfersGridView;
                    if (gridView != null && type != TransferViewType.Grid)
                    {
                        // This is a view that was being used by a separate view type. It is recycled but from incompatible view type
                        _allGridViews.Remove(gridView);
                        gridView.ViewTapped -= TransfersListAdapter_ViewTapped;
                        gridView.ViewCanceled -= TransfersListAdapter_ViewCanceled;
                        itemView = null;
                    }
                    else
                    {
                        TransfersHeaderView sectionView = itemView as TransfersHeaderView;
                        if (sectionView != null && type != TransferViewType.Header)
                        {
                            // This is a view that was being used by a separate view type. It is recycled but from incompatible view type
                            _allHeaderViews.Remove(sectionView);
                            itemView = null;
                        }
                        else
                        {
                            TransferView rowView = itemView as TransferView;
                            if (rowView != null && type != TransferViewType.Row)
                            {
                                // This is a view that was being used by a separate view type. It is recycled but from incompatible view type
                                _allRowViews.Remove(rowView);
                                rowView.ViewTapped -= TransfersListAdapter_ViewTapped;
                                rowView.ViewCanceled -= TransfersListAdapter_ViewCanceled;
                                itemView = null;
                            }
                        }
                    }
                }

                if (itemView == null)
                {
                    // Otherwise create a brand new one.
                    LayoutInflater layoutInflater = LayoutInflater.From(Context);

                    if (type == TransferViewType.Header)
                    {
                        // Type header
                        itemView = new TransfersHeaderView(Context, _rowWidth);
                        ((TransfersHeaderView)itemView).ViewGroupCanceled += TransfersListAdapter_ViewGroupCanceled;
                        _allHeaderViews.Add((TransfersHeaderView)itemView);
                    }
                    else if (type == TransferViewType.Grid)
                    {
                        // Type grid
                        itemView = new TransfersGridView(Context, _rowHeight);
                        ((TransfersGridView)itemView).ViewTapped += TransfersListAdapter_ViewTapped;
                        ((TransfersGridView)itemView).ViewCanceled += TransfersListAdapter_ViewCanceled;
                        _allGridViews.Add((TransfersGridView)itemView);
                    }
                    else if (type == TransferViewType.Row)
                    {
                        // Type row
                        itemView = new TransferView(Context, _rowHeight);
                        ((TransferView)itemView).ViewTapped += TransfersListAdapter_ViewTapped;
                        ((TransferView)itemView).ViewCanceled += TransfersListAdapter_ViewCanceled;
                        _allRowViews.Add((TransferView)itemView);
                    }
                }

                // Use convertView to setup the values for the current row
                TransferStatus status;
                var data = GetDataObject(position, out status);

                // The app theme is read on each bind, so headers and rows follow a theme change on
                // their next GetView.
                var isAppDarkTheme = Microsoft.Maui.Controls.Application.Current?.RequestedTheme == Microsoft.Maui.ApplicationModel.AppTheme.Dark;

                if (type == TransferViewType.Header)
                {
                    ((TransfersHeaderView)itemView).Setup((List<TransferItemExt>)data, status, _transferManager.IsSectionVisible(status), isAppDarkTheme);
                }
                else if (type == TransferViewType.Grid)
                {
                    ((TransfersGridView)itemView).Clean();
                    ((TransfersGridView)itemView).Setup((List<TransferItemExt>)data);
                }
                else if (type == TransferViewType.Row)
                {
                    ((TransferView)itemView).Clean(false);
                    ((TransferView)itemView).Setup((TransferItemExt)data, isAppDarkTheme);
                }
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("TransfersListAdapter.GetView", ex);
                // On failure the list is asked to rebuild, and whatever view exists so far is
                // returned.
                NotifyDataSetChanged();
            }
            return itemView;
        }

        private void TransfersListAdapter_ViewGroupCanceled(object sender, TransferStatus e)
        {
            ViewGroupCanceled?.Invoke(sender, e);
        }

        private void TransfersListAdapter_ViewCanceled(object sender, TransferItemExt e)
        {
            ViewCanceled?.Invoke(sender, e);
        }

        private void TransfersListAdapter_ViewTapped(object sender, TransferItemExt e)
        {
            ViewTapped?.Invoke(sender, e);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // The manager subscription is removed so its Changed event no longer calls Refresh
                // on this adapter.
                if (_transfers != null)
                {
                    _transferManager.Changed -= OnTransferManagerChanged;
                }
                foreach (var item in _allGridViews)
                {
                    item.ViewTapped -= TransfersListAdapter_ViewTapped;
                    item.ViewCanceled -= TransfersListAdapter_ViewCanceled;
                }
                foreach (var item in _allRowViews)
                {
                    // Row views are also cleaned with true, unlike the false used when rebinding
                    // in GetView.
                    item.Clean(true);
                    item.ViewTapped -= TransfersListAdapter_ViewTapped;
                    item.ViewCanceled -= TransfersListAdapter_ViewCanceled;
                }
                foreach (var item in _allHeaderViews)
                {
                    item.ViewGroupCanceled -= TransfersListAdapter_ViewGroupCanceled;
                }

                _allHeaderViews.Clear();
                _allGridViews.Clear();
                _allRowViews.Clear();
            }
            catch (Exception ex)
            {
                App.Analytics.LogException("TransfersListAdapter.Dipose", ex);
            }

            // Runs after the try block, so the base disposal still happens when releasing handlers
            // fails.
            base.Dispose(disposing);
        }
    }
}
