/*
 * Groups the folder tiles of one horizontal row and exposes its first four by position.
 */
using System.Collections.Generic;

namespace Lorvevo.Models
{
    public class FolderRow
    {
        // Chaque item cliquable en horizontal
        public List<FolderColumn> Columns { get; set; }
        /// <summary>
        /// Null when Columns is null or too short; for example, a row of three tiles leaves Fourth
        /// null.
        /// </summary>
        public FolderColumn First { get => (Columns?.Count ?? 0) > 0 ? Columns[0] : null; }
        public FolderColumn Second { get => (Columns?.Count ?? 0) > 1 ? Columns[1] : null; }
        public FolderColumn Third { get => (Columns?.Count ?? 0) > 2 ? Columns[2] : null; }
        public FolderColumn Fourth { get => (Columns?.Count ?? 0) > 3 ? Columns[3] : null; }

        public FolderRow()
        {
            Columns = new List<FolderColumn>();
        }
    }
}
