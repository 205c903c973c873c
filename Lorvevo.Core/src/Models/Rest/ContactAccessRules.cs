/*
 * Lists the album and file actions a contact may perform, as five booleans read from a contact's
 * accessRules object; any key absent from the JSON leaves its flag false.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class ContactAccessRules
    {
        [JsonProperty("allowCreateAlbum")]
        public bool AllowCreateAlbum { set; get; }

        [JsonProperty("allowDeleteAlbum")]
        public bool AllowDeleteAlbum { set; get; }

        [JsonProperty("allowDeleteFile")]
        public bool AllowDeleteFile { set; get; }

        [JsonProperty("allowEditFileCaption")]
        public bool AllowEditFileCaption { set; get; }

        [JsonProperty("allowUpdateAlbum")]
        public bool AllowUpdateAlbum { set; get; }
    }
}
