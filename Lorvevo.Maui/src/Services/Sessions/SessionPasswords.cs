/*
 * Keeps one guest password per session id in a process-wide concurrent dictionary, so sessions can
 * be written from several threads without a lock.
 */
using System.Collections.Concurrent;

namespace Lorvevo.Services.Sessions
{
    // Mots de passe des sessions invitées, par session
    public static class SessionPasswords
    {
        public const string PublicShareMediaPasswordSentinel = "__public_share__";

        private static readonly ConcurrentDictionary<string, string> _guestPasswords = new ConcurrentDictionary<string, string>();

        public static void SetGuestPassword(string sessionId, string password)
        {
            // The indexer adds or overwrites, so setting a session again replaces its earlier
            // password.
            _guestPasswords[sessionId] = password;
        }
    }
}
