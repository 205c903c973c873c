/*
 * Describes one file as returned by the REST API: identity, type and mime type, preview status,
 * size, width and disk usage, rotation and rating, several dates kept as raw longs, visibility
 * flags, the access rules, and the public-sharing record.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class FileInfoResponse
    {
        [JsonProperty("accessRules")]
        public AccessRules AccessRules { get; set; }

        [JsonProperty("fileid")]
        public string FileId { get; set; }

        [JsonProperty("lorvevoType")]
        public string LorvevoType { get; set; }

        [JsonProperty("previewStatus")]
        public int PreviewStatus { get; set; }

        [JsonProperty("mimeType")]
        public string MimeType { get; set; }

        [JsonProperty("size")]
        public int Size { get; set; }

        [JsonProperty("width")]
        public int Width { get; set; }

        [JsonProperty("diskUsed")]
        public int DiskUsed { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("rotation")]
        public int Rotation { get; set; }

        [JsonProperty("rating")]
        public int Rating { get; set; }

        [JsonProperty("createdDate")]
        public long CreatedDate { get; set; }

        [JsonProperty("shootingDate")]
        public long ShootingDate { get; set; }

        [JsonProperty("deletedDate")]
        public long DeletedDate { get; set; }

        [JsonProperty("publicationDate")]
        public long PublicationDate { get; set; }

        /// <summary>
        /// Typed as int, so Newtonsoft accepts only a number or numeric string here and throws on
        /// any other value.
        /// </summary>
        [JsonProperty("userid")]
        public int Userid { get; set; }

        [JsonProperty("isNew")]
        public bool IsNew { get; set; }

        [JsonProperty("isPublic")]
        public bool IsPublic { get; set; }

        [JsonProperty("isPrintable")]
        public bool IsPrintable { get; set; }

        /// <summary>
        /// Bound to the key public, which is a C# keyword and so cannot be the property name; it
        /// stays null when the JSON omits it.
        /// </summary>
        [JsonProperty("public")]
        public PublicAlbumFile PublicAlbumFile { get; set; }
    }
}
