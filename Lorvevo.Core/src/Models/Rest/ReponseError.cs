/*
 * Wraps an ErrorContent under the JSON key error.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class ReponseError
    {
        [JsonProperty("error")]
        public ErrorContent Error { get; set; }
    }
}
