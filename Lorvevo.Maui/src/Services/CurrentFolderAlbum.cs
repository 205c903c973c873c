/*
 * Plain data holder pairing a folder with an album's name and identifier.
 */
namespace Lorvevo.Services
{
    class CurrentFolderAlbum
    {
        public string Folder;
        public string AlbumName;
        public string AlbumId;
    }
}
