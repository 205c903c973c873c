/*
 * Wraps a single string under the JSON key data.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class ExchangeData
    {
        [JsonProperty("data")]
        public string Data { get; set; }
    }
}
