/*
 * Login reply read by Newtonsoft; keys absent from the JSON leave strings null and the two int
 * fields zero.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Auth
{
    public class LoginResponse
    {
        [JsonProperty("sessionid")]
        public string? SessionId { get; set; }

        [JsonProperty("sessionType")]
        public int SessionType { get; set; }

        [JsonProperty("spaceName")]
        public string? SpaceName { get; set; }

        [JsonProperty("admin")]
        public int Admin { get; set; }
    }
}
