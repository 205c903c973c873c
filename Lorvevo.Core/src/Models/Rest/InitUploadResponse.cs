/*
 * Response for an upload: the upload id, the URL to send the data to, a duplicate flag, and the
 * bucket and CDN values.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class InitUploadResponse
    {
        [JsonProperty("uploadid")]
        public string Uploadid { get; set; }

        [JsonProperty("serviceURLForUpload")]
        public string UploadUrl { get; set; }

        [JsonProperty("duplicate")]
        public bool Duplicate { get; set; }

        [JsonProperty("bucket")]
        public string Bucket { get; set; }

        [JsonProperty("cdn")]
        public string Cdn { get; set; }
    }
}
