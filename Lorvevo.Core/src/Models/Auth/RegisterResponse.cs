/*
 * Reply to account creation, mapped field by field from JSON keys with Newtonsoft. Covers comes
 * from the Rest models namespace, which is why that using is needed. Strings stay null when a key
 * is missing, while numeric and bool fields fall back to zero or false, so a missing key cannot be
 * told apart from a real zero.
 */
using Newtonsoft.Json;
using Lorvevo.Models.Rest;

namespace Lorvevo.Models.Auth
{
    public class RegisterResponse
    {
        [JsonProperty("covers")]
        public Covers? Covers { get; set; }

        [JsonProperty("spaceName")]
        public string? SpaceName { get; set; }

        [JsonProperty("countryCode")]
        public string? CountryCode { get; set; }

        /// <summary>
        /// Held as long, unlike the int used for the same key in UserInfoResponse.
        /// </summary>
        [JsonProperty("dateCreated")]
        public long DateCreated { get; set; }

        [JsonProperty("privateURL")]
        public string? PrivateURL { get; set; }

        [JsonProperty("privateURLHtml")]
        public string? PrivateURLHtml { get; set; }

        [JsonProperty("userid")]
        public string? UserId { get; set; }

        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("subscriptionid")]
        public int SubscriptionId { get; set; }

        [JsonProperty("email")]
        public string? Email { get; set; }

        [JsonProperty("organisation")]
        public bool Organisation { get; set; }

        [JsonProperty("dateLastVisit")]
        public long DateLastVisit { get; set; }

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
