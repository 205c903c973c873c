/*
 * Groups three album files into one row, keeping them in the order passed to the constructor; each
 * slot can be replaced later.
 */
using Lorvevo.Models.Rest;

namespace Lorvevo.Models
{
    public class AlbumPhotosRow
    {
        public AlbumFile First { get; set; }

        public AlbumFile Second { get; set; }

        public AlbumFile Third { get; set; }

        public AlbumPhotosRow(AlbumFile first, AlbumFile second, AlbumFile third)
        {
            this.First = first;
            this.Second = second;
            this.Third = third;
        }
    }
}
