/*
 * Request body with one integer status, serialized under key status.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest;

public class UpdateNetworkRequest
{

    [JsonProperty("status")]
    public int Status { get; set; }

}
