/*
 * Sharing preferences for a contact: whether they may download, order prints, comment or upload,
 * plus two guest-mode flags; any key missing from the JSON reads as false.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class Preferences
    {
        [JsonProperty("allowDownload")]
        public bool AllowDownload { get; set; }

        [JsonProperty("allowPrintOrder")]
        public bool AllowPrintOrder { get; set; }

        [JsonProperty("allowSendComments")]
        public bool AllowSendComments { get; set; }

        [JsonProperty("allowUpload")]
        public bool AllowUpload { get; set; }

        [JsonProperty("guestModeHTML")]
        public bool GuestModeHTML { get; set; }

        [JsonProperty("guestModeTree")]
        public bool GuestModeTree { get; set; }
    }
}
