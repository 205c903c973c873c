/*
 * Request body carrying a new name and caption for a file.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class FileUpdate
    {
        [JsonProperty("name")]
        public string Name { set; get; }

        [JsonProperty("caption")]
        public string Caption { set; get; }
    }
}
