/*
 * A ListView subtype that adds no behavior of its own.
 */
namespace Lorvevo.Views.CustomViews
{
    public class GalleryListView : ListView
    {
        public GalleryListView()
        {
        }
    }
}
