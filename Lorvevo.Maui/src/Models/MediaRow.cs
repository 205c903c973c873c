using System.Collections.Generic;

namespace Lorvevo.Models
{
    // Une ligne de la grille de la galerie, ou l'en-tête d'un groupe quand Title est renseigné
    public class MediaRow : List<Media>
    {
        public string Title { get; set; }

        /// <summary>
        /// Returns the row itself, not a copy, so changes made through Items change the row.
        /// </summary>
        public List<Media> Items => this;
    }
}
