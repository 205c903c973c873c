namespace Lorvevo.Maui.Droid
{
    // Ligne de photos que le balayage de sélection parcourt
    public interface ISwipableRowView
    {
        /// <summary>
        /// Cells of the row; GalleryRow returns its three cells in order 1, 2, 3.
        /// </summary>
        ISwipablePhotoView[] GetPhotoViews();
    }
}
