/*
 * Holds a display name, source URL, media type and loaded flag for one media item.
 */
using Lorvevo.Models.Database;

namespace Lorvevo.Models
{
    public class ChromecastMedia
    {
        public string DisplayName { get; set; }

        public string SourceURL { get; set; }

        public MediaType MediaType { get; set; }

        public bool Loaded { get; set; }
    }
}
