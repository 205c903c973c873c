using System.Collections.Generic;

namespace Lorvevo.Models
{
    // Les lignes d'un groupe de la galerie (Key : le titre du groupe)
    public class MediaRowList : List<MediaRow>
    {
        public string Key { get; set; }

        /// <summary>
        /// A group title is required to build one; there is no parameterless constructor.
        /// </summary>
        public MediaRowList(string key)
        {
            Key = key;
        }
    }
}
