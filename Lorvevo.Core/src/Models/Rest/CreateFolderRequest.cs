/*
 * Request body for creating a folder; it carries only the label.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class CreateFolderRequest
    {
        [JsonProperty("label")]
        public string Label { get; set; }
    }
}
