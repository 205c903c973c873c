/*
 * Generic page envelope for API lists: the paging numbers, navigation entries for the first, last,
 * previous and next pages, and the items deserialized as type T.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Lorvevo.Models.Rest
{
    public class ListOf<T>
    {
        [JsonProperty("offset")]
        public int Offset { set; get; }

        [JsonProperty("limit")]
        public int Limit { set; get; }

        [JsonProperty("totalCount")]
        public int TotalCount { set; get; }

        [JsonProperty("pageCount")]
        public int PageCount { set; get; }

        /// <summary>
        /// Each navigation entry is a PageNavigation offset and limit pair; any entry missing from
        /// the JSON stays null.
        /// </summary>
        [JsonProperty("first")]
        public PageNavigation First { set; get; }

        [JsonProperty("last")]
        public PageNavigation Last { set; get; }

        [JsonProperty("prev")]
        public PageNavigation Prev{ set; get; }

        [JsonProperty("next")]
        public PageNavigation Next { set; get; }

        [JsonProperty("list")]
        public List<T> List { set; get; }
    }
}
