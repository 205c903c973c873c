/*
 * Describes a network member: identity and names, email, country and language codes, status, a
 * private URL in plain and HTML form, a new-content flag, statistics, avatar and cover images, and
 * the linked Contact record.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class Network
    {
        [JsonProperty("avatars")]
        public Avatars Avatars { set; get; }

        [JsonProperty("covers")]
        public Covers Covers { get; set; }

        [JsonProperty("contact")]
        public Contact Contact { get; set; }

        [JsonProperty("userid")]
        public string Userid { get; set; }

        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("spaceName")]
        public string SpaceName { get; set; }

        [JsonProperty("firstname")]
        public string FirstName { get; set; }

        [JsonProperty("lastname")]
        public string LastName { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("countryCode")]
        public string CountryCode { get; set; }

        [JsonProperty("langCode")]
        public string LangCode { get; set; }

        /// <summary>
        /// The property name is lowercase like its key, but JsonProperty fixes the key, so renaming
        /// the property in C# leaves the JSON unchanged.
        /// </summary>
        [JsonProperty("privateURL")]
        public string privateURL { get; set; }

        [JsonProperty("privateURLHtml")]
        public string PrivateURLHtml { get; set; }

        [JsonProperty("hasNew")]
        public bool HasNew { get; set; }

        [JsonProperty("stats")]
        public Stats Stats { get; set; }
    }
}
