/*
 * Describes a session: its id, a numeric session type, the space name, an admin value, the user's
 * details, and the actor's access rules.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class SessionInfo
    {
        [JsonProperty("sessionid")]
        public string SessionId { get; set; }

        [JsonProperty("sessionType")]
        public int SessionType { get; set; }

        [JsonProperty("spaceName")]
        public string SpaceName { get; set; }

        [JsonProperty("admin")]
        public int Admin { get; set; }

        [JsonProperty("user")]
        public UserInfoResponse User { get; set; }

        [JsonProperty("accessRules")]
        public ActorAccessRules AccessRules { get; set; }
    }
}
