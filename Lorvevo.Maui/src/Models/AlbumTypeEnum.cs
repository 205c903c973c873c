namespace Lorvevo.Models
{
    // Ordre d'affichage des albums de l'appareil
    public enum AlbumTypeEnum
    {
        /// <summary>
        /// Sorting by this value puts AllPhotos first and SystemAlbum last.
        /// </summary>
        AllPhotos,
        Device,
        UserAlbum,
        SystemAlbum
    }
}
