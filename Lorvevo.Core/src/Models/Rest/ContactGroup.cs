/*
 * Represents a contact group from the REST API, with the same client-only selection pattern as
 * Contact: Checked is stored through BindableBase and also announces Unchecked.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class ContactGroup : BindableBase
    {
        [JsonProperty("groupid")]
        public string GroupId { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("userid")]
        public string UserId { get; set; }

        /// <summary>
        /// Nullable, so a group whose JSON omits the date keeps null rather than zero.
        /// </summary>
        [JsonProperty("createdDate")]
        public long? CreatedDate { get; set; }

        [JsonProperty("albumAccessRules")]
        public AlbumAccessRights AlbumAccessRules { get; set; }

        [JsonProperty("folderAccessRules")]
        public AlbumAccessRights FolderAccessRules { get; set; }

        [JsonIgnore]
        public bool NewGroup { get; set; }

        /// <summary>
        /// True only when the group is neither checked nor new.
        /// </summary>
        [JsonIgnore]
        public bool Unchecked => !_checked && !NewGroup;

        [JsonIgnore]
        private bool _checked;
        [JsonIgnore]
        public bool Checked
        {
            get => _checked;
            set
            {
                SetProperty(ref _checked, value);
                OnPropertyChanged("Unchecked");
            }
        }
    }
}
