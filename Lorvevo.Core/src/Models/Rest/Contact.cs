/*
 * Describes an address-book contact both as REST JSON and as a bindable list item; the JsonIgnore
 * members exist only on the client, where BindableBase notifications let a view follow the
 * selection state.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class Contact : BindableBase
    {
        [JsonProperty("preferences")]
        public Preferences Preferences { get; set; }

        [JsonProperty("contactid")]
        public string Contactid { get; set; }

        [JsonProperty("firstname")]
        public string Firstname { get; set; }

        [JsonProperty("lastname")]
        public string Lastname { get; set; }

        [JsonProperty("login")]
        public string Login { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("activatePreferences")]
        public bool ActivatePreferences { get; set; }

        [JsonProperty("type")]
        public int Type { get; set; }

        [JsonProperty("createdDate")]
        public long CreatedDate { get; set; }

        [JsonProperty("lastVisitDate")]
        public long LastVisitDate { get; set; }

        [JsonProperty("albumAccessRules")]
        public AlbumAccessRights AlbumAccessRules { get; set; }

        [JsonProperty("folderAccessRules")]
        public AlbumAccessRights FolderAccessRules { get; set; }

        [JsonProperty("accessRules")]
        public ContactAccessRules ContactAccessRules { get; set; }

        /// <summary>
        /// Joins the names and then trims, so a missing part leaves no stray space: Firstname "Ann"
        /// with Lastname null gives "Ann", and both null give an empty string.
        /// </summary>
        [JsonIgnore]
        public string FullName => (Firstname + " " + Lastname).Trim();

        [JsonIgnore]
        public bool IsFromDevice { get; set; } = false;

        [JsonIgnore]
        private bool _checked;
        [JsonIgnore]
        public bool Checked
        {
            get => _checked;
            set
            {
                SetProperty(ref _checked, value);
                // Unchecked is computed from _checked and has no setter, so its change is
                // announced here by hand; this runs on every assignment, even when the value is
                // unchanged.
                OnPropertyChanged("Unchecked");
            }
        }

        /// <summary>
        /// True only for a contact that is neither checked nor new: with Checked false and
        /// NewContact true it is false.
        /// </summary>
        [JsonIgnore]
        public bool Unchecked => !_checked && !NewContact;

        [JsonIgnore]
        public bool NewContact { get; set; }
    }
}
