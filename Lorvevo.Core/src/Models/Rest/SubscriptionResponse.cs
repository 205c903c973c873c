/*
 * Subscription reply; StorageType and SubscriptionType are enums, which Newtonsoft reads from
 * either numbers or member names.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class SubscriptionResponse
    {
        [JsonProperty("diskSpace")]
        public long DiskSpace { get; set; }

        [JsonProperty("storageType")]
        public StorageType StorageType { get; set; }

        [JsonProperty("subscriptionType")]
        public SubscriptionType SubscriptionType { get; set; }

    }
}
