/*
 * Describes a file's public publication: its ids, status, an access counter, creation and
 * publication dates, the public URL, and its own access rules.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class PublicAlbumFile
    {
        [JsonProperty("accessRules")]
        public AccessRules AccessRules { get; set; }

        /// <summary>
        /// The ids here are ints, while FileInfoResponse holds its file id as a string.
        /// </summary>
        [JsonProperty("fileid")]
        public int FileId { get; set; }

        [JsonProperty("albumid")]
        public int AlbumId { get; set; }

        [JsonProperty("publicid")]
        public int PublicId { get; set; }

        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("accessCounter")]
        public int AccessCounter { get; set; }

        [JsonProperty("createdDate")]
        public long CreatedDate { get; set; }

        [JsonProperty("publicationDate")]
        public long PublicationDate { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }
    }
}
