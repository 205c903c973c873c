/*
 * Summary of a file's comments: how many there are and a numeric last-update date.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class FileComments
    {
        [JsonProperty("count")]
        public int Count { set; get; }

        [JsonProperty("updatedDate")]
        public long UpdatedDate { set; get; }
    }
}
