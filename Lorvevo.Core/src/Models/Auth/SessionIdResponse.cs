/*
 * Reply holding one session id, read from key sessionid.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Auth
{

    public class SessionIdResponse
    {
        [JsonProperty("sessionid")]
        public string? SessionId { get; set; }
    }
}
