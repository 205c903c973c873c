/*
 * Account creation body; Newsletter is a plain bool, so it is sent as false when never set, since
 * a bool cannot be null.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Auth
{
    public class RegisterRequest
    {
        [JsonProperty("email")]
        public string? Email { get; set; }

        [JsonProperty("password")]
        public string? Password { get; set; }

        [JsonProperty("newsletter")]
        public bool Newsletter { get; set; }

        [JsonProperty("langCode")]
        public string? LanguageCode { get; set; }
    }
}
