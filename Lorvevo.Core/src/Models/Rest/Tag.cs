/*
 * Tag model; dates are longs here while Sound keeps its dates as strings, so the two are read
 * differently.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest;

public class Tag
{
    [JsonProperty("tagid")]
    public string? TagId { get; set; }

    [JsonProperty("category")]
    public string? Category { get; set; }

    [JsonProperty("label")]
    public string? Label { get; set; }

    [JsonProperty("createdDate")]
    public long CreatedDate { get; set; }

    [JsonProperty("updatedDate")]
    public long UpdatedDate { get; set; }
}
