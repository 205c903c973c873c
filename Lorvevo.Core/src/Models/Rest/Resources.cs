/*
 * Groups an Icons set and a Photos set; either stays null when the JSON omits it.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class Resources
    {
        [JsonProperty("icons")]
        public Icons Icons { get; set; }

        [JsonProperty("photos")]
        public Photos Photos { get; set; }
    }
}
