/*
 * Links a tag to a file, with the tag's category and label and an association date kept as a raw
 * long.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class FileTag
    {
        [JsonProperty("tagid")]
        public string TagId { set; get; }

        [JsonProperty("fileid")]
        public string FileId { set; get; }

        [JsonProperty("category")]
        public string Category { set; get; }

        [JsonProperty("label")]
        public string Label { set; get; }

        [JsonProperty("associationDate")]
        public long AssociationDate { set; get; }
    }
}
