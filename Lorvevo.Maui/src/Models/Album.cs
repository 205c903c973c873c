/*
 * Holds one album's display name, item count, kind, identifier and an untyped platform object;
 * only Count can be changed after construction.
 */
namespace Lorvevo.Models
{
    public partial class Album
    {
        public string Name { get; private set; }

        public string NameWithCount
        {
            get
            {
                // Built on each read, so a later change to Count shows at once; a Name of "Trips"
                // with Count 4 gives "Trips (4)".
                return $"{Name} ({Count})";
            }
        }

        public object NativeType { get; private set; }

        public AlbumTypeEnum AlbumType { get; private set; }

        public string Id { get; private set; }

        public int Count { get; set; }

        public Album(string name, int count, object nativeType, AlbumTypeEnum albumType, string id)
        {
            this.Name = name;
            this.NativeType = nativeType;
            this.AlbumType = albumType;
            this.Id = id;
            this.Count = count;
        }
    }
}
