using Lorvevo.Models.Database;
using System.Threading.Tasks;

namespace Lorvevo.Services
{
    // Rappels locaux de l'utilisateur, lus dans la base (créés au premier appel)
    public class LocalNotificationsService
    {
        public LocalNotifications LocalNotifications { get; private set; }

        public async Task FetchLocalNotifications(string userEmail)
        {
            // Without a database or an email, the previous value stays, which is null before the
            // first fetch.
            if (App.Database == null || string.IsNullOrEmpty(userEmail))
                return;

            LocalNotifications = await App.Database.GetLocalNotifications(userEmail);
        }
    }
}
