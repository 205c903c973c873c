/*
 * Request body that carries only the new caption for an item.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class EditCaptionRequest
    {
        [JsonProperty("caption")]
        public string Caption { get; set; }
    }
}
