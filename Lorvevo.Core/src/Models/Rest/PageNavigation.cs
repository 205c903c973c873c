/*
 * An offset and limit pair that ListOf uses to point at another page.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class PageNavigation
    {
        [JsonProperty("offset")]
        public int Offset { set; get; }

        [JsonProperty("limit")]
        public int Limit { set; get; }
    }
}
