/*
 * Carries one comment as REST JSON: ids, the author's display name, the text, which travels under
 * the key comment, and a creation date kept as a raw long.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class Comment
    {
        [JsonProperty("commentid")]
        public string CommentId { get; set; }
        [JsonProperty("userid")]
        public string UserId { get; set; }
        [JsonProperty("comment")]
        public string Text { get; set; }
        [JsonProperty("fullName")]
        public string FullName { get; set; }
        [JsonProperty("createdDate")]
        public long CreatedDate { get; set; }
    }
}
