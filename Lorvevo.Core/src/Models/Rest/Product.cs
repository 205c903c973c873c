/*
 * Describes a product with its id, type, a default flag, a numeric group id, and its icon and
 * photo resources.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class Product
    {
        [JsonProperty("productid")]
        public string Productid { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("default")]
        public bool Default { get; set; }

        [JsonProperty("groupid")]
        public int Groupid { get; set; }

        [JsonProperty("resources")]
        public Resources Resources { get; set; }
    }
}
