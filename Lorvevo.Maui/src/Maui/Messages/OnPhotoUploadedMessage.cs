/*
 * Message carrying an uploaded album file with its album id and session id; the values are set
 * only by the constructor.
 */
using Lorvevo.Models.Rest;

namespace Lorvevo.Maui.Messages
{
    // Un fichier vient d'être envoyé dans un album
    public class OnPhotoUploadedMessage
    {
        public string AlbumId { get; private set; }
        public AlbumFile File { get; private set; }
        public string SessionId { get; private set; }

        public OnPhotoUploadedMessage(string albumId, AlbumFile file, string sessionId)
        {
            AlbumId = albumId;
            File = file;
            SessionId = sessionId;
        }
    }
}
