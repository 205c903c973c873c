namespace Lorvevo.Models
{
    // Fichier d'un compte business déjà listé : marqué envoyé ou téléchargé par les transferts
    public class MediaItem
    {
        public string RemoteId { get; set; }
        public string AccountId { get; set; }
        /// <summary>
        /// Both flags are independent; nothing here sets one when the other changes.
        /// </summary>
        public bool IsUploaded { get; set; }
        public bool IsDownloaded { get; set; }
    }
}
