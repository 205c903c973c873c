/*
 * Carries a file name with an upload id, under the same uploadid key that InitUploadResponse
 * reads.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class FileUpdateBinary
    {
        [JsonProperty("filename")]
        public string FileName { set; get; }

        [JsonProperty("uploadid")]
        public string UploadId { set; get; }
    }
}
