/*
 * Reply holding one token; null when the key is absent.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Auth
{
    public class TokenResponse
    {
        [JsonProperty("token")]
        public string? Token { get; set; }
    }
}
