/*
 * Analytics contract with three LogEvent overloads: no parameters, one name-value pair, or a
 * string dictionary.
 */
using System.Collections.Generic;

namespace Lorvevo.Services
{
    public interface IFirebaseAnalyticsService
    {
        void LogEvent(string eventId);

        void LogEvent(string eventId, string paramName, string value);

        void LogEvent(string eventId, IDictionary<string,string> parameters);

        void SetUserId(string userId);
    }
}
