/*
 * Request body for sharing with a contact: the subject and message, four permission flags, and
 * whether to send a copy.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class ShareToContactRequest
    {
        [JsonProperty("subject")]
        public string Subject { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// Every flag is a plain bool, so each is always sent and is false unless set.
        /// </summary>
        [JsonProperty("allowDownload")]
        public bool AllowDownload { get; set; }

        [JsonProperty("allowUpload")]
        public bool AllowUpload { get; set; }

        [JsonProperty("allowPrintOrder")]
        public bool AllowPrintOrder { get; set; }

        [JsonProperty("allowComments")]
        public bool AllowComments { get; set; }

        [JsonProperty("copy")]
        public bool Copy { get; set; }
    }
}
