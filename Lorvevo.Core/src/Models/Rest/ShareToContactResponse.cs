/*
 * Records an album shared with one contact: the album and contact ids, plus the same four
 * permissions as the group variant.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class ShareToContactResponse
    {
        [JsonProperty("albumid")]
        public string AlbumId { get; set; }

        [JsonProperty("contactid")]
        public string ContactId { get; set; }

        [JsonProperty("allowDownload")]
        public bool AllowDownload { get; set; }

        [JsonProperty("allowUpload")]
        public bool AllowUpload { get; set; }

        [JsonProperty("allowPrintOrder")]
        public bool AllowPrintOrder { get; set; }

        [JsonProperty("allowComments")]
        public bool AllowComments { get; set; }
    }
}
