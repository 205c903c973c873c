/*
 * Request body holding only a token, serialized under key token.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Auth
{
    public class SessionIdRequest
    {
        [JsonProperty("token")]
        public string? Token { get; set; }
    }
}
