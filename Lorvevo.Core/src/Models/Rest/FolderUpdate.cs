/*
 * Request body for changing a folder: a label, a reference id and a move value, all sent as
 * strings.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class FolderUpdate
    {
        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("referenceid")]
        public string ReferenceId { get; set; }

        [JsonProperty("move")]
        public string Move { get; set; }
    }
}
