/*
 * Photo references in small, medium and large sizes, held as raw strings and grouped inside
 * Resources.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class Photos
    {
        [JsonProperty("small")]
        public string Small { get; set; }

        [JsonProperty("medium")]
        public string Medium { get; set; }

        [JsonProperty("large")]
        public string Large { get; set; }
    }
}
