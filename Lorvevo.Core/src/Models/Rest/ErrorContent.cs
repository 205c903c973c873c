/*
 * Error payload with a numeric internal code, a message meant for the end user, and a separate
 * internal message.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class ErrorContent
    {
        [JsonProperty("internalCode")]
        public int InternalCode { get; set; }

        [JsonProperty("endUserMessage")]
        public string EndUserMessage { get; set; }

        [JsonProperty("internalMessage")]
        public string InternalMessage { get; set; }
    }
}
