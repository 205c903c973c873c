/*
 * Request body for creating an album: label, parent folder id, sort key and type, and a date and
 * display format passed as plain strings.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class CreateAlbumRequest
    {
        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("folderid")]
        public string Folderid { get; set; }

        [JsonProperty("sortingKey")]
        public string SortingKey { get; set; }

        [JsonProperty("sortingType")]
        public string SortingType { get; set; }

        [JsonProperty("date")]
        public string Date { get; set; }

        [JsonProperty("displayFormat")]
        public string DisplayFormat { get; set; }

        /// <summary>
        /// A plain bool, so it is always sent and is false unless set.
        /// </summary>
        [JsonProperty("watermark")]
        public bool Watermark { get; set; }
    }
}
