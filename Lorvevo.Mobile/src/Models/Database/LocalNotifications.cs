using SQLite;

namespace Lorvevo.Models.Database
{
    // Rappels locaux d'un utilisateur
    public class LocalNotifications
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string UserEmail { get; set; }

        public LocalNotifications()
        {
        }

        public LocalNotifications(string userEmail)
        {
            UserEmail = userEmail;
        }
    }
}
