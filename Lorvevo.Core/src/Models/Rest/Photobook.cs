/*
 * Holds one photobook record for Newtonsoft.Json, which binds each property to the JSON key named
 * in its JsonProperty attribute.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class Photobook
    {
        [JsonProperty("userPhotobookid")]
        public string UserPhotobookid { get; set; }

        [JsonProperty("status")]
        public int Status { get; set; }

        /// <summary>
        /// Both dates are kept as raw strings, so their format is never parsed or checked here.
        /// </summary>
        [JsonProperty("createdDate")]
        public string CreatedDate { get; set; }

        [JsonProperty("updatedDate")]
        public string UpdatedDate { get; set; }

        [JsonProperty("subPhotobookid")]
        public int SubPhotobookid { get; set; }

        [JsonProperty("albumid")]
        public string Albumid { get; set; }

        [JsonProperty("userid")]
        public string Userid { get; set; }

        [JsonProperty("resources")]
        public Resources Resources { get; set; }

        [JsonProperty("product")]
        public Product Product { get; set; }
    }
}
