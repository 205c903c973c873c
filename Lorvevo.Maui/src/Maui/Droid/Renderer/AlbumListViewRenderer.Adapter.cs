/*
 * Rebuilds the Android album list's adapter from the view model's photos, moving the tap and
 * last-row handlers onto the new adapter.
 */
using Lorvevo.ViewModels;

namespace Lorvevo.Maui.Droid.Renderer
{
    public partial class AlbumListViewRenderer
    {
        // New adapter on the album's rows (first display, reload, dark mode change)
        private void RefreshData(MySpaceAlbumViewModel viewModel)
        {
            if (Control == null || viewModel?.AlbumPhotos == null)
            {
                return;
            }
            // Unhooking first keeps the discarded adapter from calling back into this renderer.
            if (_adapter != null)
            {
                _adapter.PhotoTapped -= Adapter_PhotoTapped;
                _adapter.LastRowAppearing -= Adapter_LastRowAppearing;
            }
            RemoveAdapter();
            _adapter = new AlbumPhotosAdapter(Context, viewModel.AlbumPhotos, Control.Width);
            // The new adapter starts in the view model's current multi-select state, so a rebuild
            // during selection keeps selection mode.
            _adapter.SetMultiSelectMode(viewModel.MultiSelectOn);
            _adapter.PhotoTapped += Adapter_PhotoTapped;
            _adapter.LastRowAppearing += Adapter_LastRowAppearing;
            AssignAdapter();
        }
    }
}
