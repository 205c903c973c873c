using SQLite;

namespace Lorvevo.Database.Models
{
    // Cache local : empreinte MD5 d'un média de l'appareil
    public class Checksum
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string LocalId { get; set; }
        public string Value { get; set; }
        public string User { get; set; }
    }
}
