/*
 * Reply with total space used, held as long to exceed int range.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class StorageResponse
    {
        [JsonProperty("totalSpaceUsed")]
        public long TotalSpaceUsed { get; set; }
    }
}
