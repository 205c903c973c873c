using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class UploadResponse
    {
        /// <summary>
        /// Nullable, so an absent value stays null instead of reading as 0, unlike ErrorCode and
        /// Duplicate.
        /// </summary>
        [JsonProperty("usedSpace")]
        public long? UsedSpace { get; set; }

        [JsonProperty("availableSpace")]
        public long? AvailableSpace { get; set; }

        [JsonProperty("checksum")]
        public string? Checksum { get; set; }

        [JsonProperty("uploadid")]
        public string? Uploadid { get; set; }

        /// <summary>
        /// The key "error" maps here, and it reads as 0 when absent.
        /// </summary>
        [JsonProperty("error")]
        public int ErrorCode { get; set; }

        [JsonProperty("fileid")]
        public string? Fileid { get; set; }

        [JsonProperty("duplicate")]
        public bool Duplicate { get; set; }

        /// <summary>
        /// Correspond à la position du début du chunk dans le fichier source ET au nombre d'octets transmis
        /// </summary>
        [JsonIgnore]
        public long UploadedBytes { get; set; }
    }
}
