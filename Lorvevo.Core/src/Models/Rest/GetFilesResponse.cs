/*
 * One page of album files with its offset, limit, total and page counts; unlike ListOf, it has no
 * first, last, prev or next entries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Lorvevo.Models.Rest
{
    public class GetFilesResponse
    {
        [JsonProperty("offset")]
        public int Offset { get; set; }

        [JsonProperty("limit")]
        public int Limit { get; set; }

        [JsonProperty("totalCount")]
        public int TotalCount { get; set; }

        [JsonProperty("pageCount")]
        public int PageCount { get; set; }

        [JsonProperty("list")]
        public List<AlbumFile> List { get; set; }
    }
}
