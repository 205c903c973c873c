/*
 * Account profile reply mapped from JSON with Newtonsoft, sharing most keys with RegisterResponse
 * and adding avatars, firstname and lastname. Avatars and Covers are nested objects deserialized
 * from their own JSON objects. Missing keys leave strings and objects null, and numbers and bools
 * zero or false.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class UserInfoResponse
    {
        [JsonProperty("avatars")]
        public Avatars? Avatars { get; set; }

        [JsonProperty("covers")]
        public Covers? Covers { get; set; }

        [JsonProperty("spaceName")]
        public string? SpaceName { get; set; }

        [JsonProperty("countryCode")]
        public string? CountryCode { get; set; }

        /// <summary>
        /// Held as int here, while RegisterResponse uses long for the same dateCreated key.
        /// </summary>
        [JsonProperty("dateCreated")]
        public int DateCreated { get; set; }

        [JsonProperty("privateURL")]
        public string? PrivateURL { get; set; }

        [JsonProperty("privateURLHtml")]
        public string? PrivateURLHtml { get; set; }

        [JsonProperty("userid")]
        public string? UserId { get; set; }

        [JsonProperty("firstname")]
        public string? FirstName { get; set; }

        [JsonProperty("lastname")]
        public string? LastName { get; set; }

        /// <summary>
        /// Status, subscriptionid and userType are raw ints with no enum mapping here.
        /// </summary>
        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("subscriptionid")]
        public int SubscriptionId { get; set; }

        [JsonProperty("email")]
        public string? Email { get; set; }

        [JsonProperty("organisation")]
        public bool Organisation { get; set; }

        /// <summary>
        /// Also int, against long for dateLastVisit in RegisterResponse.
        /// </summary>
        [JsonProperty("dateLastVisit")]
        public int DateLastVisit { get; set; }

        [JsonProperty("langCode")]
        public string? LangCode { get; set; }

        [JsonProperty("newsletter")]
        public bool Newsletter { get; set; }

        [JsonProperty("userType")]
        public int UserType { get; set; }

        [JsonProperty("privateURLFlash")]
        public string? PrivateURLFlash { get; set; }
    }
}
