/*
 * Request body for deleting an account: the password, whether to send a confirmation email, and a
 * numeric status.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class DeleteAccountRequest
    {
        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("sendConfirmationEmail")]
        public bool SendConfirmationEmail { get; set; }

        [JsonProperty("status")]
        public int Status { get; set; }
    }
}
