/*
 * Describes one folder from the REST API: its id, label and parent id, numeric creation, update
 * and child-visit dates, flags for children and new content, and its access rules.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class FolderDetail
    {
        [JsonProperty("folderid")]
        public string FolderId { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("parentid")]
        public string ParentId { get; set; }

        [JsonProperty("createdDate")]
        public long CreatedDate { get; set; }

        [JsonProperty("updatedDate")]
        public long UpdatedDate { get; set; }

        [JsonProperty("childLastVisitDate")]
        public long ChildLastVisitDate { get; set; }

        [JsonProperty("hasChild")]
        public bool HasChild { get; set; }

        [JsonProperty("hasNew")]
        public bool HasNew { get; set; }

        [JsonProperty("accessRules")]
        public AccessRules AccessRules { get; set; }
    }
}
