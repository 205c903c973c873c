/*
 * Request body holding only a session id, under key sessionid.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Auth
{

    public class TokenRequest
    {
        [JsonProperty("sessionid")]
        public string? SessionId { get; set; }
    }
}
