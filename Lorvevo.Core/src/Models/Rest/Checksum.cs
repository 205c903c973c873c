/*
 * Holds a checksum record for a file as REST JSON; JsonProperty binds each property to its wire
 * key, so ChecksumStr travels as checksum.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class Checksum
    {
        [JsonProperty("fileid")]
        public string FileId { set; get; }

        [JsonProperty("type")]
        public string Type { set; get; }

        [JsonProperty("checksum")]
        public string ChecksumStr { set; get; }

        [JsonProperty("createdDate")]
        public long CreatedDate { set; get; }

        [JsonProperty("updatedDate")]
        public long UpdatedDate { set; get; }
    }
}
