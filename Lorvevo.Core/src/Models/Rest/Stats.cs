/*
 * Album count and hasNew flag read from JSON; the empty constructor adds no logic.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class Stats
    {
        public Stats()
        {
        }

        [JsonProperty("albums")]
        public int Albums { get; set; }

        [JsonProperty("hasNew")]
        public bool HasNew { get; set; }
    }
}
