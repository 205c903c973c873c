using Lorvevo.Core.Resources;
using Lorvevo.Models.Database;

namespace Lorvevo.Models
{
    public partial class Album
    {
        // Nouveau dossier de sauvegarde pour cet album de l'appareil : photos et vidéos, vers le dossier "Outbox", sans tri
        public SyncFolder ToSyncFolder()
        {
            // UserEmail is null when no user prefs are loaded; LocalId reuses the device album Id,
            // and AlbumType is stored as its int value.
            return new SyncFolder
            {
                LocalId = Id,
                Name = Name,
                AlbumType = (int)AlbumType,
                UserEmail = App.CurrentUserPrefs?.UserEmail,
                PhotosOn = true,
                VideosOn = true,
                Destination = CommonStrings.folder_outbox,
                OrganizationMethod = (int)Lorvevo.ViewModels.OrganizationMethodEnum.None
            };
        }
    }
}
