/*
 * Plain settable record of one contact or group entry: its id, label, email, group flag and album
 * access rights.
 */
using Lorvevo.Models.Rest;

namespace Lorvevo.Models
{
    public class ContactItem
    {
        public string Id { get; set; }

        public bool IsGroup { get; set; }

        public string Label { get; set; }

        public string Email { get; set; }

        public AlbumAccessRights AccessRights { get; set; }
    }
}
