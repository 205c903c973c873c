/*
 * Holds the URL strings for a file's renditions: image sizes from tiny to large, the original, a
 * default, and video at four resolutions.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class Links
    {
        [JsonProperty("tiny")]
        public string Tiny { get; set; }

        [JsonProperty("small")]
        public string Small { get; set; }

        [JsonProperty("medium")]
        public string Medium { get; set; }

        [JsonProperty("large")]
        public string Large { get; set; }

        [JsonProperty("original")]
        public string Original { get; set; }

        [JsonProperty("default")]
        public string Default { get; set; }

        /// <summary>
        /// Any rendition missing from the JSON stays null, so a caller choosing a video resolution
        /// must check the one it picks.
        /// </summary>
        [JsonProperty("video240p")]
        public string Video240p { get; set; }

        [JsonProperty("video480p")]
        public string Video480p { get; set; }

        [JsonProperty("video720p")]
        public string Video720p { get; set; }

        [JsonProperty("video1080p")]
        public string Video1080p { get; set; }
    }
}
