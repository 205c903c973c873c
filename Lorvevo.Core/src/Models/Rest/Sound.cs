/*
 * Two JSON models for a sound: Sound carries metadata and a SoundLinks object whose Default
 * property holds a link string.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest;

public class Sound
{
    [JsonProperty("soundid")]
    public string? SoundId { get; set; }

    [JsonProperty("name")]
    public string? Name { get; set; }

    [JsonProperty("mimeType")]
    public string? MimeType { get; set; }

    [JsonProperty("size")]
    public int Size { get; set; }

    [JsonProperty("volume")]
    public int Volume { get; set; }

    [JsonProperty("createdDate")]
    public string? CreatedDate { get; set; }

    [JsonProperty("updatedDate")]
    public string? UpdatedDate { get; set; }

    [JsonProperty("links")]
    public SoundLinks? Links { get; set; }
}

public class SoundLinks
{
    /// <summary>
    /// Maps the JSON key default; C# names the property Default since default is a keyword.
    /// </summary>
    [JsonProperty("default")]
    public string? Default { get; set; }
}
