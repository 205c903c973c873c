/*
 * Request body for an email: subject, message, and whether to send a copy.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class SendEmailRequest
    {
        [JsonProperty("subject")]
        public string Subject { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("copy")]
        public bool Copy { get; set; }
    }
}
