using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class InitUploadResponse
    {
        [JsonProperty("uploadid")]
        public string Uploadid { get; set; }

        [JsonProperty("serviceURLForUpload")]
        public string UploadUrl { get; set; }
    }
}
