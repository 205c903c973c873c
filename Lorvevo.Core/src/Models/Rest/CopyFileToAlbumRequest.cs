/*
 * Request body naming a file and a target album for a copy, with the session id sent inside the
 * JSON.
 */
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class CopyFileToAlbumRequest
    {
        [JsonProperty("fileid")]
        public string FileId { get; set; }

        [JsonProperty("albumid")]
        public string AlbumId { get; set; }

        [JsonProperty("sessionid")]
        public string Sessionid { get; set; }
    }
}
