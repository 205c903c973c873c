/*
 * Read-only view of one member's space access, filled once through the constructor. It has two
 * derived properties for display: an image source built from the avatar address, and a localized
 * count of shared albums that uses the singular string for 0 or 1 and the plural above 1.
 */
using Lorvevo.Core.Resources;
using Microsoft.Maui.Controls;

namespace Lorvevo.Models
{
    // Accès à l'espace d'un membre du réseau
    public class SpaceAccess
    {
        public string Avatar { get; private set; }
        public string SpaceName { get; private set; }
        public string Email { get; private set; }
        public string PrivateUrl { get; private set; }
        public string FirstName { get; private set; }
        public string LastName { get; private set; }
        public int AlbumsCount { get; private set; }
        public string ContactId { get; private set; }

        /// <summary>
        /// Null when Avatar is null or empty. Otherwise Avatar must be an absolute URI, since
        /// System.Uri throws on a relative or malformed string, and each read builds a new source.
        /// </summary>
        public ImageSource AvatarSource => string.IsNullOrEmpty(Avatar) ? null : ImageSource.FromUri(new System.Uri(Avatar));

        // "1 album partagé", "3 albums partagés"
        public string AlbumsShared => $"{AlbumsCount} {(AlbumsCount > 1 ? CommonStrings.my_network_albums_shared : CommonStrings.my_network_album_shared)}";

        /// <summary>
        /// The setters are private, so these arguments are the only way the values get in.
        /// </summary>
        public SpaceAccess(string avatar, string spaceName, string email, string privateUrl, string firstName, string lastName, int albumsCount, string contactId)
        {
            Avatar = avatar;
            SpaceName = spaceName;
            Email = email;
            PrivateUrl = privateUrl;
            FirstName = firstName;
            LastName = lastName;
            AlbumsCount = albumsCount;
            ContactId = contactId;
        }
    }
}
