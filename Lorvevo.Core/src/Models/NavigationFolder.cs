using System.Collections.Generic;

namespace Lorvevo.Models
{
    public class NavigationFolder
    {
        public string Label { get; private set; }

        public string Id { get; private set; }

        // Chaque rangée d'albums cumulable en vertical
        public List<AlbumRow> AlbumRows { get; set; }

        // Chaque rangée de dossiers cumulable en vertical
        public List<FolderRow> FolderRows { get; set; }

        /// <summary>
        /// AlbumRows and FolderRows are not created here and stay null until assigned.
        /// </summary>
        public NavigationFolder(string label, string id)
        {
            Label = label;
            Id = id;
        }
    }
}
