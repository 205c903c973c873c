/*
 * Table row marking a user's local item as excluded from sync.
 */
using SQLite;

namespace Lorvevo.Database.Models
{
    public class FileNotToSync
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string LocalId { get; set; }
        public string User { get; set; }
    }
}
