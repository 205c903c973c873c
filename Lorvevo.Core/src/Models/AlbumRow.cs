/*
 * Groups the album tiles of one horizontal row and exposes its first three by position.
 */
using System.Collections.Generic;

namespace Lorvevo.Models
{
    public class AlbumRow
    {
        // Chaque item cliquable en horizontal
        public List<AlbumColumn> Columns { get; set; }
        /// <summary>
        /// Null when Columns is null or shorter than the slot; a fourth tile or any later one has
        /// no getter.
        /// </summary>
        public AlbumColumn First { get => (Columns?.Count ?? 0) > 0 ? Columns[0] : null; }
        public AlbumColumn Second { get => (Columns?.Count ?? 0) > 1 ? Columns[1] : null; }
        public AlbumColumn Third { get => (Columns?.Count ?? 0) > 2 ? Columns[2] : null; }

        public AlbumRow()
        {
            Columns = new List<AlbumColumn>();
        }
    }
}
