/*
 * Credentials body for a login call; Newtonsoft writes unset properties as JSON null by default.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Auth
{
    public class LoginRequest
    {
        [JsonProperty("login")]
        public string? Login { get; set; }

        [JsonProperty("password")]
        public string? Password { get; set; }

        [JsonProperty("spaceName")]
        public string? SpaceName { get; set; }
    }
}
