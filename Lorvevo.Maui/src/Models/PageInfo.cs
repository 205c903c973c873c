using Lorvevo.Services;

namespace Lorvevo.Models
{
    public enum SortBy
    {
        /// <summary>
        /// This is the only sort key. GetUserTags sends sort=name whatever this holds.
        /// </summary>
        label
    }

    // Pagination et tri d'une liste demandée au serveur
    public class PageInfo
    {
        public int Offset { get; set; }
        public int Size { get; set; }
        public SortBy SortBy { get; set; }
        public SortDirection SortDirection { get; set; }
    }
}
