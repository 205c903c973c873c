/*
 * Holds cover image references in four sizes plus a default, each a string exactly as the API
 * returns it; a size that is not sent stays null.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class Covers
    {
        [JsonProperty("tiny")]
        public string Tiny { get; set; }

        [JsonProperty("small")]
        public string Small { get; set; }

        [JsonProperty("medium")]
        public string Medium { get; set; }

        [JsonProperty("large")]
        public string Large { get; set; }

        [JsonProperty("default")]
        public string Default { get; set; }
    }
}
