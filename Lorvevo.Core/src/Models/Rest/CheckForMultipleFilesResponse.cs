/*
 * JSON reply whose "list" field carries the returned album files.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class CheckForMultipleFilesResponse
    {
        [JsonProperty("list")]
        public List<AlbumFile> List { get; set; }
    }
}
